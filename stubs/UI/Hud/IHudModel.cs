// Stand-in for the engine UI's HUD model: what the heads-up display asks the gameplay.
using Sims3.SimIFace;
using Sims3.UI.CAS;

namespace Sims3.UI.Hud
{
    /// <summary>
    /// Declares what the HUD asks of gameplay, such as funds, game speed, thumbnails and sim info,
    /// plus an event with no arguments.
    /// </summary>
    public delegate void AutonomousInteractionCancelledFromUIHandler();

    public interface IHudModel
    {
        Gameflow.GameSpeed CurrentGameSpeed { get; set; }
        BuildBuyDayNightMode BuildBuyDayNightMode { get; set; }
        int HouseholdFunds { get; }
        IInventory FamilyInventory { get; }
        int CurrentTripDay { get; }
        ISimDescription TalkedToSimDesc { get; }
        SimInfo GetSimInfo(ObjectGuid simId);
        void UpdateSimInfo(SimInfo info);
        ThumbnailKey GetThumbnailForGameObject(ObjectGuid objectId);
        ThumbnailKey GetThumbnailForGameObject(ObjectGuid objectId, ThumbnailSize size, int thumbIndex);
        string LocationName(WorldName world, bool shortName);
        bool IsRobotMoodEnabled(ulong simDescriptionId);
        string GetRobotCurrentQualityLevelString(int qualityLevel);
        bool CheckForEmergency(ref string emergencyLocKey);
        void CloseSecondaryInventory();
        void SendSkewerNotfication(SkewerNotificationType type, ObjectGuid simId, bool show);
        void OnLunarUpdate();
        IBotCompetitionInteractionInstance GetCurrentBotCompetitionInteraction();

        event AutonomousInteractionCancelledFromUIHandler AutonomousInteractionCancelledFromUI;
    }
}
