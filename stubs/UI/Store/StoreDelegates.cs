// Stand-in for the engine UI's store callbacks: a featured item's purchase result and a failed removal.
using System;
using System.Collections.Generic;

namespace Sims3.UI.Store
{
    public delegate void FeatureItemPurchaseResult(ulong itemId, bool succeeded);

    public delegate void OnFeaturedItemRemoveErrorDelegate(ulong itemId);
}
