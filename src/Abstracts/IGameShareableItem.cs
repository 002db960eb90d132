using Sims3.SimIFace;

namespace Sims3.Gameplay.Abstracts
{
    // Something a player shares with friends online, such as a holiday greeting card: what it is
    // called, its picture and who it goes to.
    public interface IGameShareableItem
    {
        uint Id { get; }
        string Title { get; }
        string Description { get; }
        ResourceKey Image { get; }
        // The online ids of the friends it is shared with.
        ulong[] CrossroadsFriends { get; }
    }
}
