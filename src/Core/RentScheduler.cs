/*
 * Keeps at most one rental record per lot, keyed by lot id, in a singleton held in Instance.
 * RentLot adds a record, whose constructor schedules a persisted alarm for the start time, and
 * charges the host the lot's fee, scaled by kRentalExclusivityMultiplier for exclusive rentals.
 * When the alarm fires, the record sends non-attendees home if access is exclusive, registers
 * attendees as VIPs on velvet ropes and notifies the lot's helm; FreeLot notifies the helm again
 * and drops the record. IsAllowedOnLotNow and InviteToLotNow consult a record only once its start
 * time has passed. Startup creates or reuses the instance and repairs loaded records.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Island;
using Sims3.Gameplay.Situations;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Core
{
    [Persistable]
    public class RentScheduler
    {
        /// <summary>
        /// One lot's rental: who rented it, when it starts, whether access is exclusive, and which
        /// sim description ids may attend.
        /// </summary>
        [Persistable]
        private class RentalInformation
        {
            public ulong LotId;
            public DateAndTime Time;
            public Sim Renter;

            /// <summary>
            /// Values are only ever set to true, so the presence of a key is what counts; a null
            /// dictionary marks a record not built by the public constructor, which OnLoadFixup
            /// frees.
            /// </summary>
            private Dictionary<ulong, bool> mAllowedAttendees;
            private bool mHasExclusiveAccess;

            /// <summary>
            /// Leaves every field at its default, including a null mAllowedAttendees.
            /// </summary>
            private RentalInformation() { }

            /// <summary>
            /// allowedAttendees must not be null; duplicates are harmless because AddAttendee
            /// overwrites by id. The start alarm is set for the hours remaining until time, is
            /// AlwaysPersisted and is owned by the renter.
            /// </summary>
            public RentalInformation(ulong lotId, DateAndTime time, Sim renter, List<SimDescription> allowedAttendees, bool hasExclusiveAccess)
            {
                LotId = lotId;
                Time = time;
                Renter = renter;
                mAllowedAttendees = new Dictionary<ulong, bool>();
                mHasExclusiveAccess = hasExclusiveAccess;

                foreach (SimDescription desc in allowedAttendees)
                {
                    AddAttendee(desc);
                }

                // The renter's household members are always attendees, even when they are missing
                // from allowedAttendees.
                foreach (Sim sim in renter.Household.AllActors)
                {
                    AddAttendee(sim.SimDescription);
                }

                // schedule event
                AlarmManager.Global.AddAlarm(SimClock.HoursUntil(time), TimeUnit.Hours, OnRentalStarted, string.Empty, AlarmType.AlwaysPersisted, renter);
            }

            /// <summary>
            /// A record without an attendee dictionary is discarded: house parties on its lot are
            /// cancelled and FreeLot ends and removes it, which is why the scheduler's OnLoadFixup
            /// iterates a copy.
            /// </summary>
            public void OnLoadFixup()
            {
                if (mAllowedAttendees == null)
                {
                    Party.CancelAllHouseParties(LotManager.GetLot(LotId));
                    RentScheduler.Instance.FreeLot(LotId);
                }
            }

            public void AddAttendee(SimDescription desc)
            {
                mAllowedAttendees[desc.SimDescriptionId] = true;
            }

            public bool IsAllowedAttendee(Sim sim)
            {
                return IsAllowedAttendee(sim.SimDescription);
            }

            /// <summary>
            /// Sims with an active role always pass; otherwise non-exclusive rentals admit everyone
            /// and exclusive ones admit only listed ids, since TryGetValue leaves value false when
            /// the id is missing.
            /// </summary>
            public bool IsAllowedAttendee(SimDescription desc)
            {
                if (desc.HasActiveRole)
                {
                    return true;
                }

                if (mHasExclusiveAccess)
                {
                    bool value;
                    mAllowedAttendees.TryGetValue(desc.SimDescriptionId, out value);
                    return value;
                }
                else
                {
                    return true;
                }
            }

            /// <summary>
            /// Runs from the alarm set in the constructor.
            /// </summary>
            private void OnRentalStarted()
            {
                // A record already freed from the schedule no longer owns the lot.
                RentalInformation current;
                // Returns early if the scheduler is gone, the lot is no longer rented, or the lot
                // now maps to a different record, as when it was freed and rented again before
                // this alarm fired.
                if (RentScheduler.Instance == null || !RentScheduler.Instance.mRentSchedule.TryGetValue(LotId, out current) || current != this)
                {
                    return;
                }

                // Remove all non-guests from the lot
                Lot lot = LotManager.GetLot(LotId);
                if (mHasExclusiveAccess)
                {
                    // Snapshot of the sims on the lot taken before any are sent home; the second
                    // loop also uses it to skip sims already checked.
                    List<Sim> allSims = new List<Sim>();
                    allSims.AddRange(lot.GetSims());

                    foreach (Sim sim in allSims)
                    {
                        // Selectable sims are never sent home, even without an invitation.
                        if (!IsAllowedAttendee(sim) && !sim.IsSelectable)
                        {
                            sim.InteractionQueue.CancelAllInteractions();
                            Sim.MakeSimGoHome(sim, false);
                        }
                    }

                    // Sims in the lot's reference list that were not in the snapshot get the same
                    // check and are also sent home when not admitted.
                    foreach (Sim sim in lot.ReferenceList)
                    {
                        if (!allSims.Contains(sim) && !IsAllowedAttendee(sim) && !sim.IsSelectable)
                        {
                            sim.InteractionQueue.CancelAllInteractions();
                            Sim.MakeSimGoHome(sim, false);
                        }
                    }
                }

                // Add all allowed attendees to velvet ropes
                foreach (IVelvetRopes ropable in lot.GetObjects<IVelvetRopes>())
                {
                    // Every attendee id is added to every velvet rope on the lot, whether or not
                    // access is exclusive.
                    foreach (ulong id in mAllowedAttendees.Keys)
                    {
                        ropable.AddVIPToRope(id);
                    }
                }

                // The helm lookup ignores use restrictions; on a lot without a helm this step is
                // skipped, and OnRentalEnded does the same.
                Helm helm = Helm.GetHelmIgnoringUseRestrictions(lot);
                if (helm != null)
                {
                    helm.OnRentalStarted(Renter);
                }
            }

            /// <summary>
            /// Called by FreeLot before the record is removed; it only notifies the helm and leaves
            /// velvet ropes and sims on the lot alone.
            /// </summary>
            public void OnRentalEnded()
            {
                Lot lot = LotManager.GetLot(LotId);
                Helm helm = Helm.GetHelmIgnoringUseRestrictions(lot);
                if (helm != null)
                {
                    helm.OnRentalEnded(Renter);
                }
            }
        }

        /// <summary>
        /// Saved and loaded as a static; Startup reuses a loaded instance instead of replacing it,
        /// and the static queries treat null as no rentals.
        /// </summary>
        [PersistableStatic]
        public static RentScheduler Instance = null;

        /// <summary>
        /// Keyed by lot id, so a lot holds at most one rental at a time.
        /// </summary>
        private Dictionary<ulong, RentalInformation> mRentSchedule;

        [Tunable, TunableComment("The rent fee for Pools")]
        private static int kRentalFeePool = 300;

        [Tunable, TunableComment("The rent fee for Small Parks")]
        private static int kRentalFeeSmallPark = 200;

        [Tunable, TunableComment("The rent fee for Big Parks")]
        private static int kRentalFeeBigPark = 250;

        [Tunable, TunableComment("The rent fee for Beach Venues")]
        private static int kRentalFeeBeachVenue = 250;

        [Tunable, TunableComment("The rent fee for Fishing Venues")]
        private static int kRentalFeeFishingVenue = 250;

        [Tunable, TunableComment("The rent fee for Art Gallery Venues")]
        private static int kRentalFeeArtGallery = 400;

        [Tunable, TunableComment("The rent fee for Dive Bars")]
        private static int kRentalFeeDiveBar = 250;

        [Tunable, TunableComment("The rent fee for Cocktail Lounges")]
        private static int kRentalFeeCocktailLounge = 750;

        [Tunable, TunableComment("The rent fee for Dance Clubs")]
        private static int kRentalFeeDanceClub = 1250;

        [Tunable, TunableComment("The rent fee for Horse Ranches")]
        private static int kRentalFeeHorseRanch = 1250;

        [Tunable, TunableComment("The rent fee for Dog Parks")]
        private static int kRentalFeeDogPark = 250;

        [Tunable, TunableComment("The rent fee for Cat Jungles")]
        private static int kRentalFeeCatJungle = 250;

        /// <summary>
        /// Applied in RentLot as a float multiply followed by an int cast: a 1250 dance club
        /// becomes 1875, and a fee of 333 would become 499 after 499.5 is truncated.
        /// </summary>
        [Tunable, TunableComment("The rent multiplier when renting a lot exclusively")]
        public static float kRentalExclusivityMultiplier = 1.5f;

        [Tunable, TunableComment("Range:  Cost  Description:  The rent fee for the Private Club")]
        private static int kRentalFeePrivateVenue = 1500;

        [Tunable, TunableComment("The rent fee for Festival Lots")]
        private static int kRentalFeeFestivalLot = 250;

        [Tunable, TunableComment("The rent fee for Recreation Parks")]
        private static int kRentalFeeRecreationPark = 250;

        [Tunable, TunableComment("The rent fee for Bot Emporium")]
        private static int kRentalFeeBotEmporium = 250;

        [Tunable, TunableComment("The rent fee for Cafeteria")]
        private static int kRentalFeeCafeteria = 250;

        [Tunable, TunableComment("The rent fee for Gallery Shop")]
        private static int kRentalFeeGalleryShop = 250;

        [Tunable, TunableComment("The rent fee for Wasteland")]
        private static int kRentalFeeWasteland = 250;

        [Tunable, TunableComment("The rent fee for Futurebar")]
        private static int kRentalFeeFuturebar = 250;

        [Tunable, TunableComment("The rent fee for Future beach")]
        private static int kRentalFeeFuturebeach = 250;

        private RentScheduler()
        {
            mRentSchedule = new Dictionary<ulong, RentalInformation>();
        }

        /// <summary>
        /// Fixup runs whether the instance was just created or already present.
        /// </summary>
        public static void Startup()
        {
            if (Instance == null)
            {
                Instance = new RentScheduler();
            }

            Instance.OnLoadFixup();
        }

        /// <summary>
        /// After this the static queries return their null-instance results and pending start
        /// alarms return early.
        /// </summary>
        public static void Shutdown()
        {
            Instance = null;
        }

        /// <summary>
        /// Iterates a copy because a record's OnLoadFixup can call FreeLot, which removes from
        /// mRentSchedule, and changing a dictionary while enumerating it throws.
        /// </summary>
        public void OnLoadFixup()
        {
            ICollection<RentalInformation> listCopy = new List<RentalInformation>(mRentSchedule.Values);
            foreach (RentalInformation info in listCopy)
            {
                info.OnLoadFixup();
            }
        }

        /// <summary>
        /// Refuses any lot that already has a record, whatever the times. The record is stored
        /// before the fee is charged, and a lot type GetRentalFee does not list is still rented, at
        /// a fee of 0; a pool costs 300, or 450 when exclusive.
        /// </summary>
        public bool RentLot(Lot lot, Sim host, DateAndTime time, List<SimDescription> allowedAttendees, bool hasExclusiveAccess)
        {
            if (mRentSchedule.ContainsKey(lot.LotId))
            {
                return false;
            }
            else
            {
                mRentSchedule[lot.LotId] = new RentalInformation(lot.LotId, time, host, allowedAttendees, hasExclusiveAccess);

                float rentalFee = GetRentalFee(lot);
                if (hasExclusiveAccess)
                {
                    rentalFee *= kRentalExclusivityMultiplier;
                }

                // The fee is taken from the host's funds by passing its negated, truncated value.
                host.ModifyFunds(-(int)rentalFee);
                return true;
            }
        }

        /// <summary>
        /// Unknown lot ids are ignored; for a rented lot the helm hears that the rental ended
        /// before the record is dropped.
        /// </summary>
        public void FreeLot(ulong lotId)
        {
            RentalInformation info;
            if (mRentSchedule.TryGetValue(lotId, out info))
            {
                info.OnRentalEnded();
                mRentSchedule.Remove(lotId);
            }
        }

        /// <summary>
        /// Several lot types share one tunable, for example all four bar types use
        /// kRentalFeeDiveBar, and any unlisted type costs 0. The listed types are the same 28 that
        /// IsRentableMetaAutonomyType accepts, so the two methods must change together.
        /// </summary>
        public static int GetRentalFee(Lot lot)
        {
            switch (lot.GetMetaAutonomyType)
            {
                case Lot.MetaAutonomyType.BigPark:
                    return kRentalFeeBigPark;
                case Lot.MetaAutonomyType.SmallPark:
                    return kRentalFeeSmallPark;
                case Lot.MetaAutonomyType.Pool:
                    return kRentalFeePool;
                case Lot.MetaAutonomyType.BeachVenue:
                    return kRentalFeeBeachVenue;
                case Lot.MetaAutonomyType.FishingVenue:
                    return kRentalFeeFishingVenue;
                case Lot.MetaAutonomyType.ArtGallery:
                    return kRentalFeeArtGallery;
                case Lot.MetaAutonomyType.DiveBarSports:
                case Lot.MetaAutonomyType.DiveBarIrish:
                case Lot.MetaAutonomyType.DiveBarCriminal:
                case Lot.MetaAutonomyType.WerewolfBar:
                    return kRentalFeeDiveBar;
                case Lot.MetaAutonomyType.CocktailLoungeAsian:
                case Lot.MetaAutonomyType.CocktailLoungeVampire:
                case Lot.MetaAutonomyType.CocktailLoungeCelebrity:
                    return kRentalFeeCocktailLounge;
                case Lot.MetaAutonomyType.DanceClubRave:
                case Lot.MetaAutonomyType.DanceClubPool:
                case Lot.MetaAutonomyType.DanceClubLiveMusic:
                    return kRentalFeeDanceClub;
                case Lot.MetaAutonomyType.HorseRanch:
                    return kRentalFeeHorseRanch;
                case Lot.MetaAutonomyType.DogPark:
                    return kRentalFeeDogPark;
                case Lot.MetaAutonomyType.CatJungle:
                    return kRentalFeeCatJungle;
                case Lot.MetaAutonomyType.PrivateVenue:
                    return kRentalFeePrivateVenue;
                case Lot.MetaAutonomyType.FestivalLot:
                    return kRentalFeeFestivalLot;
                case Lot.MetaAutonomyType.RecreationPark:
                    return kRentalFeeRecreationPark;
                case Lot.MetaAutonomyType.FutureBar:
                    return kRentalFeeFuturebar;
                case Lot.MetaAutonomyType.BotEmporium:
                    return kRentalFeeBotEmporium;
                case Lot.MetaAutonomyType.Cafeteria:
                    return kRentalFeeCafeteria;
                case Lot.MetaAutonomyType.GalleryShop:
                    return kRentalFeeGalleryShop;
                case Lot.MetaAutonomyType.Wasteland:
                    return kRentalFeeWasteland;
                case Lot.MetaAutonomyType.DerelictFutureBeach:
                    return kRentalFeeFuturebeach;
                default:
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Returns false when no scheduler instance exists.
        /// </summary>
        public static bool InviteToLotNow(Sim host, SimDescription guest, Lot lot)
        {
            if (Instance != null)
            {
                return Instance.InviteToLot(host, guest, lot, SimClock.CurrentTime());
            }
            return false;
        }

        /// <summary>
        /// Succeeds only for a rented lot, strictly after its start time, and when host is the same
        /// Sim object that rented it; the guest then joins the attendee set.
        /// </summary>
        private bool InviteToLot(Sim host, SimDescription guest, Lot lot, DateAndTime time)
        {
            if (!mRentSchedule.ContainsKey(lot.LotId))
            {
                return false;
            }
            else
            {
                if ((time > mRentSchedule[lot.LotId].Time) && (mRentSchedule[lot.LotId].Renter == host))
                {
                    mRentSchedule[lot.LotId].AddAttendee(guest);
                    return true;
                }
                return false;
            }
        }

        public static bool IsAllowedOnLotNow(Sim actor, Lot lot)
        {
            return IsAllowedOnLotNow(actor.SimDescription, lot);
        }

        /// <summary>
        /// With no scheduler instance every sim is allowed.
        /// </summary>
        public static bool IsAllowedOnLotNow(SimDescription actor, Lot lot)
        {
            if (Instance != null)
            {
                return Instance.IsAllowedOnLot(actor, lot, SimClock.CurrentTime());
            }
            return true;
        }

        /// <summary>
        /// A sim is refused only when the lot is rented, the time is strictly past the start time
        /// and the record does not admit it, so before or exactly at the start time anyone may be
        /// on the lot.
        /// </summary>
        private bool IsAllowedOnLot(SimDescription actor, Lot lot, DateAndTime time)
        {
            if (mRentSchedule.ContainsKey(lot.LotId))
            {
                // We only care about renting once the rental time begins
                if ((time > mRentSchedule[lot.LotId].Time) && (!mRentSchedule[lot.LotId].IsAllowedAttendee(actor)))
                {
                    // Not permitted on this lot
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Accepts exactly the lot types that GetRentalFee gives a tunable fee.
        /// </summary>
        public static bool IsRentableMetaAutonomyType(Lot.MetaAutonomyType metaAutonomyType)
        {
            return (metaAutonomyType == Lot.MetaAutonomyType.Pool || metaAutonomyType == Lot.MetaAutonomyType.SmallPark ||
                metaAutonomyType == Lot.MetaAutonomyType.BigPark || metaAutonomyType == Lot.MetaAutonomyType.FestivalLot ||
                metaAutonomyType == Lot.MetaAutonomyType.BeachVenue || metaAutonomyType == Lot.MetaAutonomyType.FishingVenue ||
                metaAutonomyType == Lot.MetaAutonomyType.ArtGallery || metaAutonomyType == Lot.MetaAutonomyType.DiveBarCriminal ||
                metaAutonomyType == Lot.MetaAutonomyType.DiveBarIrish || metaAutonomyType == Lot.MetaAutonomyType.DiveBarSports ||
                metaAutonomyType == Lot.MetaAutonomyType.CocktailLoungeAsian || metaAutonomyType == Lot.MetaAutonomyType.CocktailLoungeCelebrity ||
                metaAutonomyType == Lot.MetaAutonomyType.CocktailLoungeVampire || metaAutonomyType == Lot.MetaAutonomyType.DanceClubLiveMusic ||
                metaAutonomyType == Lot.MetaAutonomyType.DanceClubPool || metaAutonomyType == Lot.MetaAutonomyType.DanceClubRave ||
                metaAutonomyType == Lot.MetaAutonomyType.HorseRanch || metaAutonomyType == Lot.MetaAutonomyType.DogPark ||
                metaAutonomyType == Lot.MetaAutonomyType.CatJungle || metaAutonomyType == Lot.MetaAutonomyType.WerewolfBar ||
                metaAutonomyType == Lot.MetaAutonomyType.PrivateVenue || metaAutonomyType == Lot.MetaAutonomyType.RecreationPark ||
                metaAutonomyType == Lot.MetaAutonomyType.BotEmporium || metaAutonomyType == Lot.MetaAutonomyType.Cafeteria ||
                metaAutonomyType == Lot.MetaAutonomyType.GalleryShop || metaAutonomyType == Lot.MetaAutonomyType.Wasteland ||
                metaAutonomyType == Lot.MetaAutonomyType.FutureBar || metaAutonomyType == Lot.MetaAutonomyType.DerelictFutureBeach);
        }
    }
}
