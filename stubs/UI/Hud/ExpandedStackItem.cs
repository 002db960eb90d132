// Stand-in for the engine UI's entry of an expanded inventory stack: one object of the stack and whether it is in use.
using Sims3.SimIFace;

namespace Sims3.UI.Hud
{
    public struct ExpandedStackItem
    {
        public ObjectGuid Guid;
        public bool InUse;
    }
}
