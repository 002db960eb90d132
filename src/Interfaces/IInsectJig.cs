/*
 * Declares an insect-jig contract that extends IHazInsect, so every jig also reports its
 * InsectType, and adds a flag for nanite jigs.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Insect;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IInsectJig : IHazInsect, IGameObject, IScriptObject
    {
        bool IsNaniteJig
        {
            get;
        }
    }
}
