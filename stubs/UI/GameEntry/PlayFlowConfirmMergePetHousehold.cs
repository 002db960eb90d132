// Stand-in for the engine UI's question before an incoming household with pets merges into one in the world; unanswered, no.
using System;
using System.Collections.Generic;

namespace Sims3.UI.GameEntry
{
    public static class PlayFlowConfirmMergePetHousehold
    {
        public static readonly List<KeyValuePair<UIBinInfo, UIBinInfo>> Shown = new List<KeyValuePair<UIBinInfo, UIBinInfo>>();

        public static bool Show(UIBinInfo inWorldHousehold, UIBinInfo incomingHousehold)
        {
            Shown.Add(new KeyValuePair<UIBinInfo, UIBinInfo>(inWorldHousehold, incomingHousehold));
            return false;
        }
    }
}
