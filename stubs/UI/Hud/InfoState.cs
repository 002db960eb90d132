// Stand-in for the engine UI's HUD info panels (which panel the HUD shows).
namespace Sims3.UI.Hud
{
    public enum InfoState
    {
        None,
        MotivePanel,
        Inventory,
        Ambition,
        Occupation,
        FirstOpportunity,
        LiveModels
    }
}
