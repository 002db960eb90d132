// Stand-in for the engine UI's view of a skill shown in the skill journal.
namespace Sims3.UI.Hud
{
    public interface ISkillJournalEntry
    {
        int SkillGuid { get; }
        int SkillLevel { get; }
        int MaxSkillLevel { get; }
    }
}
