/*
 * Declares an invention contract, extending ICraft, that records who invented the object, what
 * kind of invention it is and its instance name. It also reports whether the object is a master
 * invention and the cost multiplier tied to that status.
 */
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IInvention : ICraft, IGameObject, IScriptObject
    {
        SimDescription Inventor
        {
            get;
        }

        InventionType InventionType
        {
            get;
        }

        string ObjectInstanceName
        {
            get;
        }

        bool IsMasterInvention
        {
            get;
        }

        float CostMultiplierIfMasterInvention
        {
            get;
        }
    }
}
