// Stand-in for the engine's ResidentialLotSubType: the kinds of residential lots.
namespace Sims3.SimIFace
{
    public enum ResidentialLotSubType
    {
        kUndefined = 0,
        kGenericPrivateLot = 1,
        kLotInvalid = 2,
        kVactionHome = 3,
        eVacation = 4,
        kPassport_Rentable = 5,
        kIsPrivateLot = 6,
        kOwnedLot = 7,
        kOlympicVillage = 8,
        kApartmentLot = 9,
        kRabbitHole = 10,
        kApartment = 11,
        kResidentialUndefined = 12,
        kStarterHome = 13,
        kSmall_Apartment = 14,
        kDorm = 15,
        kApartmentLotSubType = 16,
        kVacationLot = 17,
        kIsOpenLot = 18,
        kReservedForPlayerPlusRelatives = 19,
        kReservedForPlayer = 20,
        kGenericLotSubType = 21,
        kInvalid = 22
    }
}
