// Stand-in for the engine UI's view of a relationship between two sims, live or not.
using Sims3.UI.Controller;

namespace Sims3.UI.CAS
{
    public interface IMiniRelationship
    {
        LongTermRelationshipTypes CurrentLTR { get; }
        float CurrentLTRLiking { get; }
        bool IsPetRelationship { get; }
        bool IsPetToPetRelationship { get; }
        bool AreAttracted { get; }
        float RomanceVisibilityPoints { get; }
        bool AreRomantic();
        bool WasRomantic();
        bool AreFriends();
        bool AreEnemies();
        bool AreRoommates();
        int KnownTraitsCount(IMiniSimDescription s);
        bool KnownTraitsContains(IMiniSimDescription s, ulong traitName);
        bool HasInteractionBitSet(ulong bit);
        ulong GetOtherSimDescriptionId(IMiniSimDescription d);
        string GetDebugTextForRomanceVisibility(ulong simDescriptionId);
        void SetRomanceToCheating(ulong cheaterSimDescriptionId);
        bool TryGetActiveRomanceStartTime(out long startTime);
        void CleanSlate(ulong simDescriptionId);
    }
}
