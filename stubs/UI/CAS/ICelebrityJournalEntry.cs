// Stand-in for the engine UI's view of a sim's celebrity journal page.
namespace Sims3.UI.CAS
{
    public interface ICelebrityJournalEntry
    {
    }
}
