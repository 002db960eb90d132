// Stand-in for the engine UI's real estate property kinds.
namespace Sims3.UI
{
    public enum RealEstatePropertyType
    {
        None,
        Venue,
        VacationHome,
        Resort,
        RabbitHole,
        PrivateLot,
        LotPrivate,
        InvestmentProperty,
        Kingsman,
        LOTTYPE_RENTABLE_UNITTYPE_NPC_HOUSE,
        LOTTYPE_RENTABLE_NPC_RESORT_TOWN,
        Apartment
    }
}
