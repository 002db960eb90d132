// Stand-in for the engine UI's adventure journal: the views of the pages and lines the gameplay fills it with.
using System.Collections.Generic;

namespace Sims3.UI.Hud
{
    public static class AdventureJournalDialog
    {
        public interface IAdventureTrackedStat
        {
            string Description { get; }
            string Value { get; }
        }

        public interface IAdventureJournalTombStatsPageInfo
        {
        }

        public interface IAdventureJournalRelicPageInfo
        {
        }

        public interface IAdventureJournalRelicInfo
        {
        }

        public interface IAdventureJournalRelicCollection
        {
            List<IAdventureJournalRelicInfo> Relics { get; }
        }

        public interface IAdventureJournalRelicCollectionPageInfo
        {
        }
    }
}
