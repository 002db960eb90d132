// Stand-in for the engine UI's partner kinds of a family tree link.
namespace Sims3.UI.CAS
{
    public enum PartnerType
    {
        None,
        Spouse,
        Engaged,
        Dating,
        SignificantOther,
        RomanticPartner
    }
}
