using System;
using System.Collections.Generic;
using Sims3.UI;

namespace Sims3.Gameplay.OnlineGiftingSystem
{
    // Orders giftable objects by name, so that the gift list reads alphabetically.
    public class OnlineGiftComparer : IComparer<OnlineGiftingObject>
    {
        public int Compare(OnlineGiftingObject x, OnlineGiftingObject y)
        {
            return string.Compare(x.mObjectName, y.mObjectName, StringComparison.CurrentCulture);
        }
    }
}
