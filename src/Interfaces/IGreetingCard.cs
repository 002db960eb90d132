/*
 * Interface with settable owner last name and thumbnail name strings and a read-only picture
 * ResourceKey.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    public interface IGreetingCard
    {
        string OwnerLastName { get; set; }
        string ThumbnailName { get; set; }
        ResourceKey PictureKey { get; }
    }
}
