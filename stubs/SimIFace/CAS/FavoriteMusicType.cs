// Stand-in for the engine's CAS FavoriteMusicType: the music genres a sim can favour.
namespace Sims3.SimIFace.CAS
{
    public enum FavoriteMusicType
    {
        kNone = 0,
        NONE = 1,
        None = 2,
        Random = 3,
        Pop = 4,
        HipHop = 5,
        Mixed = 6,
        Classical = 7,
        Rock = 8,
        kDefault = 9,
        Club = 10,
        RB = 11
    }
}
