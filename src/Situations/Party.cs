/*
 * Defines the shared base for party situations and the static helpers the game uses to plan and
 * query parties. ChoosePartyStartTime, ChoosePartyLocation and ChooseGuests produce a time, a lot
 * and a guest list, which feed the constructor. The constructor records the invited count and
 * dress code, moves the shared latest-party timestamp forward and sends invitation events for each
 * guest. The query helpers walk the situations on a Sim's autonomy component to find parties where
 * that Sim is host, guest or other host. Scoring, outcomes and the special-failure notice are left
 * abstract for each party kind.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Interactions;
using Sims3.UI.Hud;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Collections;

namespace Sims3.Gameplay.Situations
{
    public abstract class Party : HostedSituation, IParty
    {
        /// <summary>
        /// kDisastrous has the same underlying value as kBadParty, so the two compare equal and a
        /// switch cannot list both.
        /// </summary>
        public enum PartyOutcomes
        {
            kBadParty,
            kNeutralParty,
            kGoodParty,
            kAmazingParty,
            kKillerParty,
            kRagingParty,
            kDisastrous = kBadParty
        }

        public enum SpecialPartyOutcome
        {
            kNoSpecialFailures,
            kSpecialConditionsFulfilled,
            kSpecialConditionsFailed
        }

        /// <summary>
        /// Members take their position as their value, so inserting a member in the middle shifts
        /// the value of every member after it.
        /// </summary>
        public enum PartyType
        {
            None,
            BachelorParty,
            SlumberParty,
            WeddingParty,
            TeenParty,
            Funeral,
            NpcParty,
            HouseParty,
            PoolParty,
            FeastParty,
            CostumeParty,
            GiftGivingParty,
            NpcPoolParty,
            NpcCostumeParty,
            NpcHouseParty,
            NpcFeastParty,
            JuiceKeggerParty,
            TailgatingParty,
            Bonfire,
            VideoGameLan,
            MasqueradeBall,
            VictoryParty,
            NPCJuiceKeggerParty,
            NPCTailgatingParty,
            NPCBonfire,
            NPCVideoGameLan,
            NPCMasqueradeBall,
            NPCVictoryParty
        }

        /// <summary>
        /// Prefixes the key with the same text held in sLocalizationKey, so "Foo" resolves to
        /// "Gameplay/Situations/Party:Foo".
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/Situations/Party:" + name, parameters);
        }

        private const string sLocalizationKey = "Gameplay/Situations/Party";


        /// <summary>
        /// Hours are fractional values on a 24-hour clock; ChoosePartyStartTime draws between the
        /// two entries and rounds to the half hour.
        /// </summary>
        [TunableComment("Reasonable range in start time for a weekday party (in 24 hour units; [min, max])")]
        [Tunable]
        private static float[] kWeekdayPartyStartHour = new float[2] { 18f, 20f };

        [TunableComment("Reasonable range in start time for a weekend party (in 24 hour units; [min, max])")]
        [Tunable]
        private static float[] kWeekendPartyStartHour = new float[2] { 12f, 20f };

        [TunableComment("A party must be scheduled at least this many number of days in advance")]
        [Tunable]
        private static float kPartyLeadTimeDays = 1f;

        /// <summary>
        /// Applied again on each extra weekday, so every further day of delay needs another
        /// successful roll.
        /// </summary>
        [Tunable]
        [TunableComment("Range: [0, 100] Chance of pushing out the start date for the party by a day if it isn't scheduled for a weekend")]
        private static float kChanceOfAddingADayIfNotWeekend = 75f;

        [TunableComment("Range: [0, 100] Chance of hosting this party off-lot")]
        [Tunable]
        private static float kChanceOfHostingOffLot = 20f;

        /// <summary>
        /// Entry 0 is the minimum and entry 1 the maximum; GetMaxNumberOfGuestsAllowed also reports
        /// entry 1.
        /// </summary>
        [TunableComment("How many guests should be invited to the party [min, max]")]
        [Tunable]
        private static int[] kNumInvitedGuests = new int[2] { 3, 8 };

        [TunableComment("How long before the start of a party should a lot be rented")]
        [Tunable]
        private static float kHoursToStartRentBeforePartyStart = 2f;

        [Tunable]
        [TunableComment("Range: percentage increase to scoring multiplier (0 to 10). How much more (as a multiplier) the interaction will score if it is in the same room as the host during a party")]
        private static float kScoringMultiplierForNearHostAtParty = 2f;

        /// <summary>
        /// Marked PersistableStatic. The constructor moves it forward to each later start time, so
        /// it can hold a future time while a party is still pending.
        /// </summary>
        [PersistableStatic]
        private static DateAndTime sLatestPartyTime;

        /// <summary>
        /// Checked by PartyAnimalAllowedToCheer; a party returning false blocks cheering even for
        /// the host.
        /// </summary>
        public abstract bool AllowPartyAnimalCheer { get; }

        public static float HoursToStartRentBeforePartyStart
        {
            get
            {
                return kHoursToStartRentBeforePartyStart;
            }
        }

        public static float ScoringMultiplierForNearHostAtParty
        {
            get
            {
                return kScoringMultiplierForNearHostAtParty;
            }
        }

        public abstract bool IsGreatParty { get; }

        public abstract PartyType TypeOfParty { get; }

        /// <summary>
        /// Set from the guest list handed to the constructor and not changed later in the code
        /// shown.
        /// </summary>
        private int NumberOfInvitedGuests;

        private readonly OutfitCategories ClothingStyle;

        public Party()
        {
        }

        /// <summary>
        /// Passes a Sim with either the PartyAnimal trait or the Blizzard buff; the Sim must also
        /// be host, guest or other host of a started party that allows the cheer.
        /// </summary>
        public static bool PartyAnimalAllowedToCheer(Sim actor)
        {
            if (actor.TraitManager.HasElement(TraitNames.PartyAnimal) || actor.BuffManager.HasElement(BuffNames.Blizzard))
            {
                using (IEnumerator<Situation> enumerator = actor.Autonomy.SituationComponent.Situations.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        Situation situation = enumerator.Current;
                        Party party = situation as Party;
                        if (party != null && party.AllowPartyAnimalCheer && party.Started && (party.Host == actor || party.Guests.Contains(actor) || party.OtherHosts.Contains(actor)))
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Exits every Party on the lot, whatever its subclass, and does nothing when the lot is
        /// null.
        /// </summary>
        public static void CancelAllHouseParties(Lot lot)
        {
            if (lot == null)
            {
                return;
            }
            // Loops over a copy so the loop is unaffected if Exit changes the shared situation
            // list.
            List<Situation> list = new List<Situation>(Situation.sAllSituations);
            foreach (Situation item in list)
            {
                Party party = item as Party;
                if (party != null && party.Lot == lot)
                {
                    party.Exit();
                }
            }
        }

        /// <summary>
        /// Resets the timestamp to now, so DaysSinceLatestParty returns 0 until time passes.
        /// </summary>
        public static void ClearLatestPartyTime()
        {
            sLatestPartyTime = SimClock.CurrentTime();
        }

        /// <summary>
        /// Returns 0 rather than a negative value while the latest timestamp is in the future, as
        /// it is while a scheduled party has not yet begun.
        /// </summary>
        public static float DaysSinceLatestParty()
        {
            DateAndTime dateAndTime = SimClock.CurrentTime();
            if (dateAndTime < sLatestPartyTime)
            {
                return 0f;
            }
            float result = SimClock.ConvertFromTicks(dateAndTime.Ticks - sLatestPartyTime.Ticks, TimeUnit.Days);
            return result;
        }

        /// <summary>
        /// Example: if the call comes Thursday at 14:00 with a lead of one day, the time becomes
        /// Friday 14:00.
        /// </summary>
        public static DateAndTime ChoosePartyStartTime()
        {
            DateAndTime result = SimClock.CurrentTime();
            result = SimClock.Add(result, TimeUnit.Days, kPartyLeadTimeDays);
            DaysOfTheWeek dayOfWeek;
            // Each pass on a weekday either stops at once or adds one day. A 75% roll on Friday
            // moves the time to Saturday, where the loop ends.
            for (dayOfWeek = result.DayOfWeek; dayOfWeek != DaysOfTheWeek.Saturday && dayOfWeek != DaysOfTheWeek.Sunday; dayOfWeek = result.DayOfWeek)
            {
                if (!RandomUtil.RandomChance(kChanceOfAddingADayIfNotWeekend))
                {
                    break;
                }
                result = SimClock.Add(result, TimeUnit.Days, 1f);
            }
            // Taken from the loop's last day, so a weekday that stopped the loop gets the weekday
            // hour range.
            bool flag = dayOfWeek == DaysOfTheWeek.Saturday || dayOfWeek == DaysOfTheWeek.Sunday;
            float[] array = flag ? kWeekendPartyStartHour : kWeekdayPartyStartHour;
            float num = RandomUtil.GetFloat(array[0], array[1]);
            // Rounds to the nearest half hour: a draw of 15.3 gives round(30.6)=31, and 31/2 =
            // 15.5.
            num = (float)Math.Round(num * 2f) / 2f;
            // Used as the current hour of day, so adding the difference moves to the chosen hour
            // on the same calendar day. From Saturday 14:00, 15.5 - 14 adds 1.5 hours to give
            // 15:30; a chosen 12.0 would move back two hours.
            float num2 = SimClock.ConvertFromTicks(result.Ticks, TimeUnit.Hours) % 24f;
            result = SimClock.Add(result, TimeUnit.Hours, num - num2);
            // The half-minute offset makes the result fall just after the rounded mark, as in
            // 15:30:30.
            result = SimClock.Add(result, TimeUnit.Minutes, 0.5f);
            return result;
        }

        /// <summary>
        /// Falls back to the host's home lot when the off-lot roll fails or no lot is rentable. A
        /// rental that does not go through also gives the home lot.
        /// </summary>
        public static Lot ChoosePartyLocation(Sim host, DateAndTime time, List<SimDescription> guests)
        {
            if (RandomUtil.RandomChance(kChanceOfHostingOffLot))
            {
                List<Lot> list = new List<Lot>();
                Lot lot = null;
                foreach (Lot allLot in LotManager.AllLots)
                {
                    if (allLot.IsRentable)
                    {
                        list.Add(allLot);
                    }
                }
                if (list.Count > 0)
                {
                    lot = RandomUtil.GetRandomObjectFromList(list);
                    // RentScheduler receives the start time and guests. When it succeeds, the
                    // rented lot is returned as the party venue.
                    if (!RentScheduler.Instance.RentLot(lot, host, time, guests, false))
                    {
                        return host.LotHome;
                    }
                    return lot;
                }
            }
            return host.LotHome;
        }

        /// <summary>
        /// Draws a target count from the tuned range, then picks weighted by liking without
        /// repeats, so one Sim can never be invited twice.
        /// </summary>
        public static List<Sim> ChooseGuests(SimDescription host)
        {
            int num = RandomUtil.GetInt(kNumInvitedGuests[0], kNumInvitedGuests[1]);
            List<Sim> list = new List<Sim>();
            List<float> list2 = new List<float>();
            Relationship[] relationships = Relationship.GetRelationships(host);
            for (int i = 0; i < relationships.Length; i++)
            {
                Relationship relationship = relationships[i];
                SimDescription otherSimDescription = relationship.GetOtherSimDescription(host);
                // Only Sims with a created Sim and positive liking join the pool, each weighted by
                // its liking value.
                if (CanInviteToParty(host, otherSimDescription) && otherSimDescription.CreatedSim != null && relationship.LTR.Liking > 0f)
                {
                    list.Add(otherSimDescription.CreatedSim);
                    list2.Add(relationship.LTR.Liking);
                }
            }
            Sim activeActor = Sim.ActiveActor;
            if (activeActor != null)
            {
                // Members of the active household are added with a fixed weight of 1 if not
                // already pooled. Against a friend with liking 50, one of them has about a 1-in-51
                // chance on the first pick.
                foreach (SimDescription simDescription in activeActor.Household.SimDescriptions)
                {
                    if (simDescription.CreatedSim != null && !list.Contains(simDescription.CreatedSim) && CanInviteToParty(host, simDescription))
                    {
                        list.Add(simDescription.CreatedSim);
                        list2.Add(1f);
                    }
                }
            }
            List<Sim> list3 = new List<Sim>();
            int index;
            // Stops early when the pool empties, so the list can be shorter than the drawn count.
            for (; num > 0 && list.Count > 0; num--)
            {
                index = RandomUtil.GetWeightedIndex(list2.ToArray());
                list3.Add(list[index]);
                list.RemoveAt(index);
                // Both lists are trimmed at the same index to keep each Sim next to its weight.
                list2.RemoveAt(index);
            }
            // Shuffles the picks so the order does not reveal who was drawn first.
            RandomUtil.RandomizeListOfObjects(list3);
            return list3;
        }

        /// <summary>
        /// Rejects guests whose socials are hidden. An adult host may invite a child or teen only
        /// if they are blood related and older than a toddler.
        /// </summary>
        public static bool CanInviteToParty(SimDescription host, SimDescription guest)
        {
            if (!guest.ShowSocialsOnSim)
            {
                return false;
            }
            if (host.YoungAdultOrAbove && !guest.YoungAdultOrAbove)
            {
                if (guest.ToddlerOrBelow)
                {
                    return false;
                }
                // Returns before the household check, so a related child in the host's own
                // household passes while an adult housemate does not.
                return guest.Genealogy.IsBloodRelated(host.Genealogy);
            }
            if (host.Household == guest.Household)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reports Started for the first Party in the Sim's situations, whether the Sim hosts it or
        /// not; with no party it returns false.
        /// </summary>
        public static bool IsPartyStarted(Sim actor)
        {
            using (IEnumerator<Situation> enumerator = actor.Autonomy.SituationComponent.Situations.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Situation situation = enumerator.Current;
                    Party party = situation as Party;
                    if (party != null)
                    {
                        bool started = party.Started;
                        return started;
                    }
                }
                
            }
            return false;
        }

        /// <summary>
        /// True only for a party this Sim hosts that has not started.
        /// </summary>
        public static bool IsPreparingParty(Sim actor)
        {
            using (IEnumerator<Situation> enumerator = actor.Autonomy.SituationComponent.Situations.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Situation situation = enumerator.Current;
                    Party party = situation as Party;
                    if (party != null && !party.Started && party.Host == actor)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Reads the count of the first party this Sim hosts; a Sim who only attends gets 0.
        /// </summary>
        public static int GetNumberOfInvitedGuests(Sim actor)
        {
            using (IEnumerator<Situation> enumerator = actor.Autonomy.SituationComponent.Situations.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Situation situation = enumerator.Current;
                    Party party = situation as Party;
                    if (party != null && party.Host == actor)
                    {
                        return party.NumberOfInvitedGuests;
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Returns null for a guest, since only a party hosted by this Sim matches; a null Sim also
        /// returns null.
        /// </summary>
        public static Party GetPartyForSim(Sim actor)
        {
            if (actor == null)
            {
                return null;
            }
            using (IEnumerator<Situation> enumerator = actor.Autonomy.SituationComponent.Situations.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Situation situation = enumerator.Current;
                    Party party = situation as Party;
                    if (party != null && party.Host == actor)
                    {
                        return party;
                    }
                }
                return null;
            }
        }

        public static int GetMaxNumberOfGuestsAllowed()
        {
            return kNumInvitedGuests[1];
        }

        /// <summary>
        /// Matches a hosted party whether or not it has started.
        /// </summary>
        public static bool IsHostAtAParty(Sim actor)
        {
            using (IEnumerator<Situation> enumerator = actor.Autonomy.SituationComponent.Situations.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Situation situation = enumerator.Current;
                    Party party = situation as Party;
                    if (party != null && party.Host == actor)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True for any Party in the Sim's situations without checking the Sim's role in it.
        /// </summary>
        public static bool IsGuestOrHostAtAParty(Sim actor)
        {
            using (IEnumerator<Situation> enumerator = actor.Autonomy.SituationComponent.Situations.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Situation situation = enumerator.Current;
                    Party party = situation as Party;
                    if (party != null)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Prefers a party held on the lot the Sim is on now. Otherwise it returns the last party
        /// found, or null when there is none.
        /// </summary>
        public static Party GetIsGuestOrHostAtAParty(Sim actor)
        {
            Party result = null;
            using (IEnumerator<Situation> enumerator = actor.Autonomy.SituationComponent.Situations.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Situation situation = enumerator.Current;
                    Party party = situation as Party;
                    if (party != null)
                    {
                        if (party.Lot == actor.LotCurrent)
                        {
                            return party;
                        }
                        result = party;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Matches only the guest list, so a host or other host gets null.
        /// </summary>
        public static Party GetPartyIAmGuestAt(Sim actor)
        {
            using (IEnumerator<Situation> enumerator = actor.Autonomy.SituationComponent.Situations.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Situation situation = enumerator.Current;
                    Party party = situation as Party;
                    if (party != null && party.Guests.Contains(actor))
                    {
                        return party;
                    }
                }
                return null;
            }
        }

        public static bool IsGuestAtAParty(Sim actor)
        {
            return GetPartyIAmGuestAt(actor) != null;
        }

        public static bool IsInvolvedInAnyTypeOfParty(Sim actor)
        {
            return IsInvolvedInAnyTypeOfParty(actor, false);
        }

        /// <summary>
        /// With mustHaveStarted false, parties still waiting to begin also count.
        /// </summary>
        public static bool IsInvolvedInAnyTypeOfParty(Sim actor, bool mustHaveStarted)
        {
            using (IEnumerator<Situation> enumerator = actor.Autonomy.SituationComponent.Situations.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Situation situation = enumerator.Current;
                    Party party = situation as Party;
                    if (party != null && ((!mustHaveStarted || party.Started) && (party.Host == actor || party.Guests.Contains(actor) || party.OtherHosts.Contains(actor))))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Guards on a null Autonomy and then returns an empty list, unlike the other lookups that
        /// read Autonomy directly.
        /// </summary>
        public static List<Party> GetPartiesSimIsInvolvedWith(Sim actor)
        {
            List<Party> list = new List<Party>();
            if (actor.Autonomy != null)
            {
                using (IEnumerator<Situation> enumerator = actor.Autonomy.SituationComponent.Situations.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        Situation situation = enumerator.Current;
                        Party party = situation as Party;
                        if (party != null && (party.Host == actor || party.Guests.Contains(actor) || party.OtherHosts.Contains(actor)))
                        {
                            list.Add(party);
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// On a nightlife venue any pair is allowed. Elsewhere the target must take part in a party
        /// the actor is involved with.
        /// </summary>
        public static bool IsPartyInteractionAllowed(Sim actor, Sim target)
        {
            if (Bartending.IsVenueNightlifeVenue(target.LotCurrent.GetMetaAutonomyType))
            {
                return true;
            }
            List<Party> partiesSimIsInvolvedWith = GetPartiesSimIsInvolvedWith(actor);
            foreach (Party item in partiesSimIsInvolvedWith)
            {
                List<Sim> list = item.AllParticipants();
                if (list.Contains(target))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Compares lots by LotId rather than by reference.
        /// </summary>
        public static bool IsSimInvolvedWithAPartyOnThisLot(Sim sim, Lot lot)
        {
            if (IsInvolvedInAnyTypeOfParty(sim))
            {
                List<Party> partiesSimIsInvolvedWith = GetPartiesSimIsInvolvedWith(sim);
                foreach (Party item in partiesSimIsInvolvedWith)
                {
                    if (item.Lot.LotId == lot.LotId)
                    {

                        return true;
                    }

                }

            }
            return false;
        }

        /// <summary>
        /// Keeps sLatestPartyTime at the latest start time seen, so an earlier party does not move
        /// it back.
        /// </summary>
        public Party(Lot lot, Sim host, List<SimDescription> guests, OutfitCategories clothingStyle, DateAndTime startTime)
            : base(lot, host, guests, startTime)
        {
            if (startTime > sLatestPartyTime)
            {
                sLatestPartyTime = startTime;
            }
            NumberOfInvitedGuests = guests.Count;
            ClothingStyle = clothingStyle;
            List<SimDescription> list = null;
            if (host.Occupation != null && host.Occupation.Coworkers != null)
            {
                list = host.Occupation.Coworkers;
            }
            // Sends the invited-to-party and invited-over events for each guest, plus an extra
            // coworker event when the host has coworkers that include that guest.
            foreach (SimDescription guestDescription in GuestDescriptions)
            {
                EventTracker.SendEvent(new PartyEvent(EventTypeId.kInvitedSimToParty, host, guestDescription, this));
                if (list != null && list.Contains(guestDescription))
                {
                    EventTracker.SendEvent(new PartyEvent(EventTypeId.kInvitedCoworkerToParty, host, guestDescription, this));
                }
                EventTracker.SendEvent(new SimDescriptionTargetEvent(EventTypeId.kInvitedSimOver, host, guestDescription));
            }
        }

        public virtual int GetNumberOfInvitedGuests()
        {
            return NumberOfInvitedGuests;
        }

        public virtual OutfitCategories GetClothingStyle()
        {
            return ClothingStyle;
        }

        /// <summary>
        /// True only when the given style differs from the party's and the party's style suits the
        /// Sim's age. A Sim who cannot wear the party style is never judged wrongly dressed.
        /// </summary>
        public virtual bool IsClothingStyleInappropriate(Sim sim, OutfitCategories clothingStyle)
        {
            return clothingStyle != ClothingStyle && sim.AcceptableClothingCategoryForAge(ClothingStyle);
        }

        /// <summary>
        /// Does nothing here, so bonus points count only for subclasses that override it.
        /// </summary>
        public virtual void AddBonusPointsToPartyScore(float bonusPoints)
        {
        }

        /// <summary>
        /// Each party kind decides how to rate the party as a whole, and GetPartyOutcomeForSim
        /// rates it for a single Sim.
        /// </summary>
        public abstract PartyOutcomes GetPartyOutcome();

        public abstract PartyOutcomes GetPartyOutcomeForSim(Sim sim);

        public abstract void ShowSpecialFailureTNS();

        /// <summary>
        /// kNoSpecialFailures is the value for a party without special conditions.
        /// </summary>
        public abstract SpecialPartyOutcome GetSpecialPartyOutcome();
    }
}
