// Stand-in for the engine's TelemetryGroupId: the groups telemetry events are filed under.
namespace Sims3.SimIFace
{
    public enum TelemetryGroupId
    {
        Invalid = 0,
        kResidency = 1,
        kFRED = 2,
        kInteractions = 3,
        kMiscTimes = 4,
        kHousehold = 5,
        kBuildMode = 6,
        Audio = 7,
        kCareers = 8,
        MainMenu = 9,
        kSims = 10,
        kOptions = 11,
        kSyst = 12,
        kActions = 13,
        kMiscInstalledPacks = 14,
        kSkills = 15,
        kMisc = 16
    }
}
