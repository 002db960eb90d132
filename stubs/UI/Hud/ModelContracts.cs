// Stand-in for the engine UI's HUD-side contracts that gameplay objects fulfil, and the callbacks HUD panels listen to.
using System;
using System.Collections.Generic;

namespace Sims3.UI.Hud
{
    public interface IBuff
    {
    }

    public interface INpcPartyMapTag
    {
    }

    public delegate void InventoryChangedCallback();

    public delegate void IVisitorMoodFlavorDelegate(IVisitor visitor);
}
