/*
 * Awards the Philanthropist time statue to an active-household Sim older than a teen who has both
 * won the lottery and donated a running total of at least kRequiredAmountDonated to plan the
 * future. Two listeners feed shared state: OnWonLotto records winners in mLottoWinners, and
 * OnDonated adds to per-Sim totals in mAmountsDonated. Each handler checks the other's data before
 * calling MakeSimBreakTheRecord, so the two conditions can be met in either order.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.Dialogs;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.TimeTravel
{
    public class PhilanthropistRecordData : TimeStatueRecordData
    {
        [Tunable]
        public static string kTimeStatueIconPngName = "Time_Almanac_Statue04";

        [Tunable]
        public static string kTimeStatueImagePngName = "Time_Almanac_Statue04";

        [Tunable]
        [TunableComment("A Sim must donate this much to get this time statue.  They can donate over several interactions, doesn't have to be all at the same time")]
        public static int kRequiredAmountDonated = 10000;

        /// <summary>
        /// Both collections must exist before the listeners are added, since each handler reads the
        /// other's collection.
        /// </summary>
        public PhilanthropistRecordData()
        {
            mType = TimeStatueType.Philanthropist;
            mStatueIcon = ResourceKey.CreatePNGKey(kTimeStatueIconPngName, ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame));
            mStatueImage = ResourceKey.CreatePNGKey(kTimeStatueImagePngName, ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame));
            mLottoWinners = new List<ulong>();
            mAmountsDonated = new Dictionary<ulong, int>();
        }

        public override void AddEventListeners()
        {
            mDonatedMoneyListener = EventTracker.AddListener(EventTypeId.kDonatedToPlanTheFuture, OnDonated);
            mWonLottoListener = EventTracker.AddListener(EventTypeId.kWinLotto, OnWonLotto);
        }

        public override void RemoveEventListeners()
        {
            EventTracker.RemoveListener(mDonatedMoneyListener);
            mDonatedMoneyListener = null;
            EventTracker.RemoveListener(mWonLottoListener);
            mWonLottoListener = null;
        }

        /// <summary>
        /// Adds the event's increment to the donor's running total. It then awards the statue if
        /// the total meets the threshold and the donor is a recorded lottery winner older than a
        /// teen. Donors outside the active household and the current holder are skipped and their
        /// donations are not counted. For example, donations of 6000 and then 4000 reach 10000,
        /// which meets the default threshold on the second donation.
        /// </summary>
        public ListenerAction OnDonated(Event e)
        {
            IncrementalEvent incrementalEvent = e as IncrementalEvent;
            Sim actorSim = e.Actor as Sim;
            if (!(actorSim == null || actorSim.SimDescription.SimDescriptionId == mRecordHolderId || !actorSim.IsInActiveHousehold))
            {
                int amountDonated = 0;
                bool isValueInDictionary = mAmountsDonated.TryGetValue(actorSim.SimDescription.SimDescriptionId, out amountDonated);
                if (isValueInDictionary)
                {
                    // The increment is cast to int before it is added, so any fractional part is
                    // dropped.
                    amountDonated += (int)incrementalEvent.Increment;
                    mAmountsDonated[actorSim.SimDescription.SimDescriptionId] = amountDonated;
                }
                else
                {
                    amountDonated = (int)incrementalEvent.Increment;
                    mAmountsDonated.Add(actorSim.SimDescription.SimDescriptionId, amountDonated);
                }
                if (amountDonated >= kRequiredAmountDonated)
                {
                    if (!actorSim.SimDescription.TeenOrBelow)
                    {
                        if (mLottoWinners.Contains(actorSim.SimDescription.SimDescriptionId))
                        {
                            MakeSimBreakTheRecord(actorSim);
                        }
                    }
                }
            }
            return ListenerAction.Keep;
        }

        /// <summary>
        /// Records the Sim as a lottery winner, at most once per Sim, and then awards the statue if
        /// their recorded donations already reach the threshold. Winners outside the active
        /// household are not recorded, so OnDonated can never complete the award for them.
        /// </summary>
        public ListenerAction OnWonLotto(Event e)
        {
            Sim actorSim = e.Actor as Sim;
            if (!(actorSim == null || !actorSim.IsInActiveHousehold))
            {
                ulong simId = actorSim.SimDescription.SimDescriptionId;
                if (!mLottoWinners.Contains(simId))
                {
                    mLottoWinners.Add(simId);
                }
                int donationAmount = 0;
                // A winner with no recorded donations is only remembered here; OnDonated completes
                // the check once their total is large enough.
                if (mAmountsDonated.TryGetValue(simId, out donationAmount)) 
                {
                    if (!actorSim.SimDescription.TeenOrBelow)
                    {
                        if (donationAmount >= kRequiredAmountDonated)
                        {
                            MakeSimBreakTheRecord(actorSim);
                        }
                    }
                }
            }
            return ListenerAction.Keep;
        }

        public override string GetStatueRequirements()
        {
            // GetCurrentRecordHolderDescription may first create a random holder. That holder's
            // home world is resolved to a display caption, which becomes the second format
            // argument after the required amount.
            WorldFileMetadata requirements = new WorldFileMetadata();
            requirements.mWorldFile = GetCurrentRecordHolderDescription().HomeWorld.ToString();
            Responder.Instance.MainMenuModel.GetWorldFileDetails(ref requirements);
            return Localization.LocalizeString(kStringKeyPrefix + mType.ToString() + "Reqs", new Object[]
            {
                kRequiredAmountDonated,
                requirements.mCaption
            });
        }

        private EventListener mWonLottoListener;

        private EventListener mDonatedMoneyListener;

        /// <summary>
        /// SimDescriptionIds of active-household lottery winners, with no duplicates.
        /// </summary>
        private List<ulong> mLottoWinners;

        /// <summary>
        /// Running donation totals, keyed by the donor's SimDescriptionId.
        /// </summary>
        private Dictionary<ulong, int> mAmountsDonated;
    }
}
