/*
 * Holds per-Sim lists of tracked adventure stats and lifetime opportunities, plus a list of flags
 * recording which opportunities have already had their completion notice shown. InitForUI replaces
 * both lists with empty ones, both at construction and after load, and subclasses can override it
 * to fill them. Only the flag list is exported and imported; the two lists are rebuilt by
 * PersistPostLoad. TestForNewLifetimeOpp matches the flags to the opportunities by index and
 * notifies the selectable owner once for each newly completed opportunity.
 */
using Sims3.Gameplay;
using System.Collections.Generic;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using static Sims3.UI.Hud.AdventureJournalDialog;
using Sims3.UI.Hud;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Skills
{
    [Persistable]
    public abstract class StatTracker : IExportableContent, IPersistPostLoad
    {
        #region Export Guids

        /// <summary>
        /// This is the property key under which the shown-notice flags are stored as a bool array.
        /// </summary>
        private const uint kLifetimeOppsShownKey = 0x8B509E9;

        #endregion // Export Guids
        
        #region Properties

        protected SimDescription mOwner;

        protected List<IAdventureTrackedStat> mStats;
        public List<IAdventureTrackedStat> TrackedStats
        {
            get { return mStats; }
        }

        protected List<ILifetimeOpportunity> mLifetimeOppportunities;
        public List<ILifetimeOpportunity> LifetimeOppportunities
        {
            get { return mLifetimeOppportunities; }
        }

        /// <summary>
        /// Tracks which lifetime opportunity notifications have already been shown
        /// </summary>
        private List<bool> mLifetimeOppsShown;

        #endregion // Properties

        #region C'tors

        protected StatTracker() { }

        /// <summary>
        /// C'Tor
        /// </summary>
        public StatTracker(SimDescription owner)
        {
            // mOwner is set before InitForUI is called. InitForUI is virtual, so a subclass
            // override runs here, before the subclass constructor's own body.
            mOwner = owner;

            // Initialize the stats
            InitForUI();
        }

        #endregion // C'tors

        #region Methods

        /// <summary>
        /// Allows subclasses to call InitForUI when resuming from persistence and when instantiating from scratch.
        /// </summary>
        public virtual void InitForUI()
        {
            // This discards any existing entries. Callers that fill these lists must do so after
            // this call.
            mStats = new List<IAdventureTrackedStat>();
            mLifetimeOppportunities = new List<ILifetimeOpportunity>();
        }

        #region IExportableContent Members

        public virtual bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            // The flags stay null until TestForNewLifetimeOpp runs for a selectable owner or an
            // import supplies them. While they are null, nothing is written under the key.
            if (mLifetimeOppsShown != null)
            {
                writer.WriteBool(kLifetimeOppsShownKey, mLifetimeOppsShown.ToArray());
            }

            return true;
        }

        public virtual bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool[] lifetimeOppsShown;
            reader.ReadBool(kLifetimeOppsShownKey, out lifetimeOppsShown);
            // A zero-length array leaves mLifetimeOppsShown as it was, which is null on a fresh
            // object.
            if (lifetimeOppsShown.Length > 0)
            {
                mLifetimeOppsShown = new List<bool>(lifetimeOppsShown);
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Sets the owner of the tracker
        /// </summary>
        public void SetSimDescription(SimDescription simDescription)
        {
            mOwner = simDescription;
        }

        public bool TestForNewLifetimeOpp()
        {
            bool oppMetJustNow = false;

            Sim owner = mOwner.CreatedSim;
            // This requires mOwner to be set. An owner that is not instantiated or not selectable
            // gets false back, and the flags are left untouched.
            if (owner != null && owner.IsSelectable)
            {
                List<ILifetimeOpportunity> opps = mLifetimeOppportunities;
                int count = opps.Count;
                // The flags are resized to match the opportunity count by index. With 3 flags and
                // 5 opportunities, two false flags are appended; with 5 flags and 3 opportunities,
                // RemoveRange(3, 2) drops the last two.
                if (mLifetimeOppsShown == null)
                {
                    mLifetimeOppsShown = new List<bool>(count);
                    for (int i = 0; i < count; i++)
                    {
                        mLifetimeOppsShown.Add(false);
                    }
                }
                else
                {
                    int temp = mLifetimeOppsShown.Count;
                    if (temp < count)
                    {
                        for (int i = temp; i < count; i++)
                        {
                            mLifetimeOppsShown.Add(false);
                        }
                    }
                    else if (temp > count)
                    {
                        mLifetimeOppsShown.RemoveRange(count, (temp - count));
                    }
                }

                for (int i = 0; i < count; i++)
                {
                    // Once a flag is true it stays true and is exported, so a completed
                    // opportunity is announced only once, even across loads. Because flags match
                    // by position, reordering the opportunity list would move them onto other
                    // entries.
                    if (!mLifetimeOppsShown[i] && (opps[i] as ILifetimeOpportunity).Completed)
                    {
                        mLifetimeOppsShown[i] = true;
                        owner.ShowTNSAndPlayStingIfSelectable(opps[i].AchievedDescription, StyledNotification.NotificationStyle.kGameMessageSuccess,
                            ObjectGuid.InvalidObjectGuid, owner.ObjectId, "sting_lifetime_opp_success");
                        oppMetJustNow = true;
                    }
                }
            }
            // Returns true if at least one notice was shown during this call.
            return oppMetJustNow;
        }

        public void PersistPostLoad()
        {
            // The stats and opportunity lists are not exported, so they are rebuilt here after
            // loading.
            InitForUI();
        }

        #endregion // Methods
    }
}
