// Stand-in for the engine UI's CAS persona: a named preset of traits a player can start a sim from.
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI.CAS
{
    public class PersonaInfo
    {
        public string mName;
        public string mDescription;
        public List<ITraitEntryInfo> mTraits;
        public ResourceKey mIconKey;

        public PersonaInfo(string name, string description, List<ITraitEntryInfo> traits, ResourceKey iconKey)
        {
            mName = name;
            mDescription = description;
            mTraits = traits;
            mIconKey = iconKey;
        }
    }
}
