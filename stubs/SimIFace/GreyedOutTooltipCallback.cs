// Stand-in for the engine's GreyedOutTooltipCallback: the delegate that gives the tooltip of a greyed-out pie menu item.
namespace Sims3.SimIFace
{
    public delegate string GreyedOutTooltipCallback();
}
