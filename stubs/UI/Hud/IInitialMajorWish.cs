// Stand-in for the engine UI's view of a lifetime wish offered when a sim is made.
namespace Sims3.UI.Hud
{
    public interface IInitialMajorWish
    {
        uint PrimitiveId { get; }
    }
}
