/*
 * Specializes a house party for lots with a pool. The host and arriving guests on the lot are
 * pushed into swimwear, departing sims go back into everyday clothes, and non-selectable guests
 * are sent home by time, mood or the host's death. A listener from the full constructor watches
 * selectable-sim deaths and flags the host's death, which CheckIfGuestsNeedToGoHome reads. CleanUp
 * unregisters that listener before the base cleanup.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.Situations
{
    public class PoolParty : HouseParty
    {
        /// <summary>
        /// Only set by the full constructor. A party built with the parameterless constructor has
        /// no host-death listener, so mHostDied stays false.
        /// </summary>
        EventListener mOnHostDiedListener;

        [Tunable, TunableComment("Range:  0 - 24  Description:  Hour to go Home")]
        static int kHourToGoHome = 0x13;

        bool mHostDied;

        public PoolParty()
        {
        }

        public PoolParty(Lot lot, Sim host, List<SimDescription> guests, OutfitCategories clothingStyle, DateAndTime startTime) : base(lot, host, guests, clothingStyle, startTime)
        {
            mOnHostDiedListener = EventTracker.AddListener(EventTypeId.kSelectableSimDied, OnHostDiedDelegate);
        }

        protected override void CleanUp()
        {
            if (mOnHostDiedListener != null)
            {
                EventTracker.RemoveListener(mOnHostDiedListener);
                mOnHostDiedListener = null;
            }

            base.CleanUp();
        }

        public override CommodityKind BeAtHostedSituationMotive(Sim sim)
        {
            return CommodityKind.BeAtPoolParty;
        }

        public override void OnGuestHasArrived(Sim sim)
        {
            base.OnGuestHasArrived(sim);
            PutOnSwimOutfit(sim);
        }

        public override void OnHappening()
        {
            base.OnHappening();
            PutOnSwimOutfit(Host);
        }

        public override void OnSimGoingHome(Sim sim)
        {
            sim.PushSwitchToOutfitInteraction(Sim.ClothesChangeReason.GoingOffLot, OutfitCategories.Everyday);
            base.OnSimGoingHome(sim);
        }

        protected override void CheckIfGuestsNeedToGoHome()
        {
            List<Sim> simsToFinish = new List<Sim>();

            foreach (Sim sim in this.Guests)
            {
                // Selectable sims are skipped and never sent home by this check.
                if (!sim.IsSelectable)
                {
                    DateAndTime time = SimClock.CurrentTime();
                    // A guest leaves if the day of week differs from StartTime's, at any hour, or
                    // once the hour reaches kHourToGoHome. For example, a party starting Saturday
                    // 14:00 releases guests at Saturday 19:00, or at any time on Sunday.
                    if ((time.DayOfWeek != this.StartTime.DayOfWeek) || (time.Hour >= kHourToGoHome))
                    {
                        this.AddSimToGoHome(sim, simsToFinish);
                    }
                    else if (mHostDied || sim.MoodManager.IsInNegativeMood)
                    {
                        this.AddSimToGoHome(sim, simsToFinish);
                    }
                }
            }
            // Sims are gathered first and sent home only after the foreach over Guests has
            // finished, so that collection is not being walked while guests are released.
            for (int j = 0; j < simsToFinish.Count; j++)
            {
                this.MakeGuestGoHome(simsToFinish[j]);
            }
        }

        public override string GetPrepareForHousePartyMessage()
        {
            return Localization.LocalizeString(Host.IsFemale, "Gameplay/Situations/PoolParty:GoPrepare", new object[] { Host.SimDescription });
        }

        public override Party.PartyType TypeOfParty
        {
            get
            {
                return Party.PartyType.PoolParty;
            }
        }

        public static bool CanSimThrowPoolParty(Sim s, Lot targetLot)
        {
            if (s == null) 
                return false;
            if (targetLot == null) 
                return false;
            if (targetLot.GetSwimmingPoolCount() == 0) 
                return false;

            return true;
        }

        private void PutOnSwimOutfit(Sim sim)
        {
            if (sim.CurrentOutfitCategory != OutfitCategories.Swimwear)
            {
                // The host changes wherever it is; anyone else changes only if IsPoolPartyGuest
                // accepts them.
                if ((Host == sim) || this.IsPoolPartyGuest(sim))
                {
                    sim.PushSwitchToOutfitInteraction(Sim.ClothesChangeReason.GoingToSwim, OutfitCategories.Swimwear);
                }
            }
        }

        private bool IsPoolPartyGuest(Sim sim)
        {
            SimDescription sd = sim.SimDescription;
            // Accepts any sim with a valid description who is on the party lot, without consulting
            // the guest list.
            return (((sd != null) && sd.IsValid) && (sim.LotCurrent == Lot));
        }

        private ListenerAction OnHostDiedDelegate(Event e)
        {
            SimDescriptionEvent event2 = e as SimDescriptionEvent;
            if (event2 != null)
            {
				// Returning Remove unregisters the listener once the host's death is recorded.
				// Deaths of other sims keep it listening.
				if (Host.SimDescription == event2.SimDescription) 
				{
                    mHostDied = true;
                    return ListenerAction.Remove;
                }
            }
            return ListenerAction.Keep;
        }
    }
}
