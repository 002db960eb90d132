// Stand-in for the engine UI's view of a trait (or trait chip) shown in trait pickers.
using Sims3.SimIFace.CAS;

namespace Sims3.UI
{
    public interface ITraitEntryInfo
    {
        ulong TraitGuid { get; }
        string TraitNameInfo { get; }
        bool TraitValidForAgeSpecies(CASAGSAvailabilityFlags ageSpecies);
    }
}
