/*
 * A house party that places a gift pile near the lot's entrance and pushes the pile's add-gift
 * interaction on each arriving guest. The host can call everyone to open the gifts, or opening is
 * forced after a tunable time. Preparation makes the first attempt to create the pile. If that
 * fails, the first guest arrival retries, and a second failure sets a flag that stops any further
 * attempts. Two flags drive the greyed-out reasons in the call-to-open check: one for opening
 * having started and one for opening having been forced. Cleanup fades out and destroys the pile.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Situations
{
    public class GiftGivingParty : HouseParty
    {
        private const string kLocalizationKey = "Gameplay/Situations/GiftGivingParty:";

        /// <summary>
        /// Compared against whole minutes elapsed since StartTime, and only when
        /// CheckIfGuestsNeedToGoHome runs. Opening is therefore forced at the first check at or
        /// after 120 minutes: a party started at 6:00 is forced at a check at 8:00.
        /// </summary>
        [Tunable]
        [TunableComment("The number of sim minutes, since the party started, to force everyone to open gifts if the host never called people to open gifts")]
        private static float kTimeBeforeForcingToOpenGifts = 120f;

        /// <summary>
        /// Replaces the base liking change only while a pile exists with NumGiftsLeft above zero
        /// and the guest's visit ended as AskedToLeave.
        /// </summary>
        [TunableComment("Float, LTR Liking penalty that occurs when a sim is asked to leave before the gifts have been opened. This overrides the normal liking change for the party.")]
        [Tunable]
        private static float kKickOutGuestEarlyPenalty = -20f;

        /// <summary>
        /// Set once by StartOpeningGifts; it guards against recounting presents and blocks both
        /// forced opening and the host's call.
        /// </summary>
        private bool mStartedOpeningGifts;

        /// <summary>
        /// Set only on the forced path, so CanCallToOpenGifts greys out with the "WaitedTooLong"
        /// reason rather than "AlreadyCalledToOpen".
        /// </summary>
        private bool mWaitedTooLongToCallToOpen;

        /// <summary>
        /// Null before creation, after any failed creation attempt, and after CleanUp; every use
        /// checks it first.
        /// </summary>
        private IGiftPile mGiftPile;

        /// <summary>
        /// Set after the second failed creation attempt, so no later guest arrival retries or
        /// repeats the final failure message.
        /// </summary>
        private bool mGiftPileFailed;

        /// <summary>
        /// Both overloads prefix the name with the situation's key; the bool overload picks the
        /// gendered variant of the string.
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/Situations/GiftGivingParty:" + name, parameters);
        }

        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, "Gameplay/Situations/GiftGivingParty:" + name, parameters);
        }

        private GiftGivingParty()
        {
        }

        public GiftGivingParty(Lot lot, Sim host, List<SimDescription> guests, OutfitCategories clothingStyle, DateAndTime startTime)
            : base(lot, host, guests, clothingStyle, startTime)
        {
        }

        public override PartyType TypeOfParty
        {
            get
            {
                return PartyType.GiftGivingParty;
            }
        }

        public override string GetPrepareForHousePartyMessage()
        {
            return LocalizeString(Host.IsFemale, "GoPrepare", Host.SimDescription);
        }

        public override void OnPreparation()
        {
            base.OnPreparation();
            // On failure mGiftPileFailed stays false and mGiftPile is null, so the next guest
            // arrival makes one more attempt.
            if (!TryCreateAndPlaceGiftPile())
            {
                Host.ShowTNSIfSelectable(LocalizeString("GiftFailTryAgain"), StyledNotification.NotificationStyle.kSystemMessage, ObjectGuid.InvalidObjectGuid, ObjectGuid.InvalidObjectGuid);
            }
        }

        public override void OnGuestHasArrived(Sim sim)
        {
            base.OnGuestHasArrived(sim);
            // Retries only while no final failure has been recorded and no pile exists; after a
            // success mGiftPile is set and this is skipped.
            if (!mGiftPileFailed && mGiftPile == null && !TryCreateAndPlaceGiftPile())
            {
                Host.ShowTNSIfSelectable(LocalizeString("GiftFailFinal"), StyledNotification.NotificationStyle.kSystemMessage, ObjectGuid.InvalidObjectGuid, ObjectGuid.InvalidObjectGuid);
                mGiftPileFailed = true;
            }
            // Also runs for the guest whose arrival just created the pile.
            if (mGiftPile != null)
            {
                ForceSituationSpecificInteraction(mGiftPile, sim, mGiftPile.AddGiftDefinition, null, null, null);
            }
        }

        protected override void CheckIfGuestsNeedToGoHome()
        {
            base.CheckIfGuestsNeedToGoHome();
            // StartOpeningGifts runs before the pile's own call, so the present count is already
            // reset and the flag is set. The flag keeps later checks from reaching this branch
            // again.
            if (mGiftPile != null && !mStartedOpeningGifts && SimClock.ElapsedTime(TimeUnit.Minutes, StartTime) >= kTimeBeforeForcingToOpenGifts)
            {
                mWaitedTooLongToCallToOpen = true;
                StartOpeningGifts();
                mGiftPile.StartOpeningGifts(null);
            }
        }

        protected override float GetLikingChange(Sim sim)
        {
            // NumGiftsLeft above zero means unopened gifts remain; once they are all opened, the
            // base liking change applies again.
            if (mGiftPile != null && mGiftPile.NumGiftsLeft > 0)
            {
                VisitSituation visitSituation = VisitSituation.FindVisitSituationInvolvingGuest(sim);
                if (visitSituation != null && visitSituation.Reason == VisitSituation.GuestLeaveReason.AskedToLeave)
                {
                    return kKickOutGuestEarlyPenalty;
                }
            }
            return base.GetLikingChange(sim);
        }

        protected override void CleanUp()
        {
            // Nulling the field makes later checks, such as GetLikingChange, behave as if no pile
            // existed.
            if (mGiftPile != null)
            {
                mGiftPile.FadeOut();
                mGiftPile.Destroy();
                mGiftPile = null;
            }
            base.CleanUp();
        }

        private bool TryCreateAndPlaceGiftPile()
        {
            // Created out of the world, so it can be positioned before AddToWorld makes it
            // visible.
            mGiftPile = GlobalFunctions.CreateObjectOutOfWorld("giftPartyPileLarge", (ProductVersion)0x8000) as IGiftPile;
            if (mGiftPile == null)
            {
                return false;
            }
            Door door;
            // Lots with virtual residential slots use the apartment door; all other lots use the
            // front door.
            if (Lot.HasVirtualResidentialSlots)
            {
                door = Lot.FindApartmentDoor();
            }
            else
            {
                door = Lot.GetFrontDoor(default(eFrontDoorType));
            }
            // Finds the first routing slot of the door that lies in the door's adjoining room on
            // side 0, and uses its position as the search start. If no slot matches, the search
            // starts from Vector3.Zero.
            int adjoiningRoom = door.GetAdjoiningRoom(0);
            Vector3 position = Vector3.Zero;
            Slot[] routingSlots = door.GetRoutingSlots();
            foreach (Slot slot in routingSlots)
            {
                if (door.GetRoomIdOfSlot(slot) == adjoiningRoom)
                {
                    position = door.GetPositionOfSlot(slot);
                    break;
                }
            }
            Vector3 forward = Vector3.UnitX;
            GlobalFunctions.FindGoodLocationStrategies strategies = GlobalFunctions.FindGoodLocationStrategies.Indoors;
            // Adjusts position and forward in place, searching indoors; on failure the unplaced
            // pile is destroyed and the method reports failure.
            if (!GlobalFunctions.FindGoodLocationNearby(mGiftPile, ref position, ref forward, strategies, false))
            {
                mGiftPile.Destroy();
                mGiftPile = null;
                return false;
            }
            // Copies the lot's sims into a new list and walks it backwards, so removing entries
            // neither alters the lot's collection nor skips an element.
            List<Sim> list = new List<Sim>(Lot.GetSims());
            for (int num = list.Count - 1; num >= 0; num--)
            {
                Sim sim = list[num];
                if (!sim.IsSelectable)
                {
                    list.Remove(sim);
                }
            }
            // The initial present count equals the number of selectable sims on the lot; three
            // selectable sims give 3. StartOpeningGifts overwrites this count later.
            mGiftPile.SetPresentCount(list.Count, true);
            mGiftPile.SetPosition(position);
            mGiftPile.SetForward(forward);
            mGiftPile.AddToWorld();
            mGiftPile.FadeIn();
            return true;
        }

        /// <summary>
        /// Resets the present count to one per host plus one per guest: with 1 other host and 5
        /// guests, 1 + 1 + 5 = 7. It does nothing once opening has started or when there is no
        /// pile.
        /// </summary>
        public void StartOpeningGifts()
        {
            if (mGiftPile != null && !mStartedOpeningGifts)
            {
                mStartedOpeningGifts = true;
                int num = 1;
                if (OtherHosts != null)
                {
                    num += OtherHosts.Count;
                }
                num += Guests.Count;
                mGiftPile.SetPresentCount(num, false);
            }
        }

        /// <summary>
        /// The first two failures return without a tooltip. The others set a greyed-out reason,
        /// checked in order: not started, forced already, called already.
        /// </summary>
        public bool CanCallToOpenGifts(Sim a, ref GreyedOutTooltipCallback greyedOutTooltip)
        {
            if (mGiftPile == null)
            {
                return false;
            }
            if (a != Host && !OtherHosts.Contains(a))
            {
                return false;
            }
            if (!Started)
            {
                greyedOutTooltip = InteractionInstance.CreateTooltipCallback(LocalizeString(Host.IsFemale, "NotStartedYet"));
                return false;
            }
            if (mWaitedTooLongToCallToOpen)
            {
                greyedOutTooltip = InteractionInstance.CreateTooltipCallback(LocalizeString(Host.IsFemale, "WaitedTooLong"));
                return false;
            }
            if (mStartedOpeningGifts)
            {
                greyedOutTooltip = InteractionInstance.CreateTooltipCallback(LocalizeString(Host.IsFemale, "AlreadyCalledToOpen"));
                return false;
            }
            return true;
        }
    }
}
