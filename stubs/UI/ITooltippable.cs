// Stand-in for the engine UI's tooltip source: a thing under the mouse that can make its own tooltip.
using Sims3.SimIFace;

namespace Sims3.UI
{
    public interface ITooltippable
    {
        ulong ShouldShowTooltip(Vector2 mousePosition, WindowBase mousedOverWindow);
        Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition);
        void NotifyTooltipHidden();
    }
}
