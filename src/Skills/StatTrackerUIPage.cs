using System.Collections.Generic;
using System.Xml.Serialization;

using Sims3.UI.Hud;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Skills
{
    /// <summary>
    /// The base object for a UI page showing stats
    /// </summary>
    public abstract class StatTrackerUIPage
    {
        /// <summary>
        /// Protected constructor that prepares the stat tracker for the UI
        /// </summary>
        protected StatTrackerUIPage(StatTracker stats)
        {
            mStatTracker = stats;
            // InitForUI runs once here, before any page member can be read, so both list getters
            // see a prepared tracker. A null tracker fails on this call.
            mStatTracker.InitForUI();
        }

        /// <summary>
        /// The tracked stats
        /// </summary>
        public List<AdventureJournalDialog.IAdventureTrackedStat> Stats
        {
            get
            {
                // Returns the tracker's own list, not a copy, so changes made through the page
                // reach the tracker.
                return mStatTracker.TrackedStats;
            }
        }

        /// <summary>
        /// The lifetime opportunities
        /// </summary>
        public List<ILifetimeOpportunity> LifetimeOpportunities
        {
            get
            {
                return mStatTracker.LifetimeOppportunities;
            }
        }

        /// <summary>
        /// The stat tracker backing this page
        /// </summary>
        protected StatTracker mStatTracker;
    }
}
