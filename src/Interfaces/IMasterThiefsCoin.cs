/*
 * Declares a coin contract that reports the additional ancient coins received as a float.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IMasterThiefsCoin : IGameObject, IScriptObject
    {
        float AdditionalAncientCoinsReceived
        {
            get;
        }
    }
}
