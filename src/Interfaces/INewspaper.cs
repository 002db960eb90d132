using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface INewspaper : IGameObject, IScriptObject
    {
        /// <summary>
        /// MakeOld sets this; old papers are treated as stale.
        /// </summary>
        bool IsOld
        {
            get;
        }

        /// <summary>
        /// Read interaction for the given sim.
        /// </summary>
        InteractionInstance GetReadInteraction(Sim s);

        void MakeOld();

		/// <summary>
		///  Called because we can be added to the sim's inventory after the Sim's done
        ///reading a paper form the world.  If so, add a new interaction to read the paper.
		/// </summary>
        void SetFromReadSomethingInInventory();

		/// <summary>
		/// Push a dog to bring this newspaper to the sim.
		/// </summary>
        void PushBringInNewspaper(Sim dog, Sim simToBringNewspaperTo, InteractionPriority priority, bool autonomous, bool cancellableByPlayer);
    }
}
