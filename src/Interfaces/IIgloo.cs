using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IIgloo : IShelterObject, IGameObject, IScriptObject
    {
        /// <summary>
        /// Complete, melted and the build-animation choice together describe the igloo's building
        /// state.
        /// </summary>
        bool IsComplete
        {
            get;
        }

        bool IsMelted
        {
            get;
        }

        bool UseLowBuildAnims
        {
            get;
        }

        /// <summary>
        /// Advances building progress by the given percent; the result reports whether completion
        /// changed.
        /// </summary>
        bool UpdateCompletion(float percent);

        /// <summary>
        /// Call to update the state for the current status of the igloo.  Callee must be certain that the igloo is not currently locked for update.
        /// </summary>
        void UpdateIglooState();
    }
}
