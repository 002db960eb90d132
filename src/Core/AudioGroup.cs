/*
 * Uint audio group ids whose values are fixed explicitly rather than by declaration order.
 */
namespace Sims3.Gameplay.Core
{
    public enum AudioGroup : uint
    {
        GamePause = 671786287,
        Ambience = 85412153,
        Sfx = 393239870,
        SfxNoPitch = 1470391838,
        Vox = 543694036
    }
}
