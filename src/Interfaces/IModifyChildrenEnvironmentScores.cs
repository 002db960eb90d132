using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    /// <summary>
    /// The interface that denotes this object can modify the environment scores for it's childrenObjects
    /// </summary>
    [Persistable]
    public interface IModifyChildrenEnvironmentScores
    {
        /// <summary>
        /// The function the children will call on their parent to get an environment score modified by this parent
        /// </summary>
        /// <param name="currentEnvironmentScore">The original environment score of the child object</param>
        /// <returns>The modified environment score for the child object</returns>
        float GetModifiedEnvironmentScore(float currentEnvironmentScore);
    }
}
