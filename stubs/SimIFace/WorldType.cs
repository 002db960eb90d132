// Stand-in for the engine's WorldType: the kinds of worlds (home, vacation, university, future...).
namespace Sims3.SimIFace
{
    public enum WorldType
    {
        Undefined = 0,
        Vacation = 1,
        Base = 2,
        Future = 3,
        University = 4,
        OtherUserCreatedWorld = 5,
        Rainbow = 6,
        Downtown = 7,
        AdventureWorld = Vacation,
        Downloaded = 9,
        UniversityWorld = 10,
        Foreign = 11,
        TwistedManor = 12,
        VacationCastaway = 13,
        MyWorlds = 14,
        FutureWorld = 15,
        TSOArchive = 16,
        SimCity = 17,
        CivicPlaza = 18,
        PreMadePetVariant = 19,
        FoundWorld = 20,
        GlassTower = 21,
        Normal = 22,
        Neighborhood = 23
    }
}
