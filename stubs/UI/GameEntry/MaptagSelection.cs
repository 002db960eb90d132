// Stand-in for the engine UI's game-entry map callbacks: a map tag was clicked, or gained or lost the mouse focus.
using Sims3.SimIFace;

namespace Sims3.UI.GameEntry
{
    public delegate void MaptagSelection(ulong lotId, MaptagTypes maptagType, Vector2 mouseClickScreen);

    public delegate void MaptagFocused(ulong lotId, MaptagTypes maptagType, bool hasFocus);
}
