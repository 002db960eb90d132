/*
 * Declares an image-object contract that reports whether the image is a portrait and of whom, and
 * lets the painting stage be set to its maximum.
 */
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IImageObject : IGameObject, IScriptObject
    {
        bool IsPortrait
        {
            get;
        }

        SimDescription PortraitSubject
        {
            get;
        }

        void SetPaintingStageMax();
    }
}
