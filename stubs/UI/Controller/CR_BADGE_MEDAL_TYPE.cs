// Stand-in for the engine UI's challenge badge medal kinds.
namespace Sims3.UI.Controller
{
    public enum CR_BADGE_MEDAL_TYPE
    {
        CR_BADGE_MEDAL_NONE,
        CR_BADGE_MEDAL_SILVER,
        CR_BADGE_MEDAL_PLATINUM,
        CR_BADGE_MEDAL_GOLD,
        CR_BADGE_MEDAL_BRONZE
    }
}
