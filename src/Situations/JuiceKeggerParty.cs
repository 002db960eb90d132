/*
 * Runs a juice-keg house party on top of WildParty, with a police-raid roll and keg checks driven
 * by game alarms. OnHappening scores the kegs on the lot, gives influence skill to the host and to
 * guests who are present, records the host's total liking for the guests, and starts two alarms.
 * The police alarm rolls a chance on each firing; when the roll succeeds it phones the host and
 * schedules a police situation. The repeating keg alarm reacts to a missing or empty keg by
 * sending everyone home. OnOver compares the liking total with the recorded one, gives a bonus,
 * and removes every alarm.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Interfaces;
using Sims3.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Situations;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Situations
{
    #region Juice Keg Party Class
    /// <summary>
    /// Party situation whose guests can end it early with BreakUpParty, and which can be cut short
    /// by the police or by a missing or empty keg.
    /// </summary>
    public class JuiceKeggerParty : WildParty
    {
        #region Private Fields

        /// <summary>
        /// Set in OnHappening and used by ChanceForPoliceToArrive to measure how many hours the
        /// party has been running.
        /// </summary>
        DateAndTime mPartyStartTime = new DateAndTime();
        /// <summary>
        /// One-shot police check alarm. MakePoliceShowUp sets it again after each failed roll and
        /// sets it to invalid once the roll succeeds.
        /// </summary>
        AlarmHandle mPoliceCheckAlarm = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Pending police arrival, scheduled only after a successful roll. PoliceArrives clears it
        /// when it fires.
        /// </summary>
        AlarmHandle mPoliceComingAlarm = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Repeating keg check started in OnHappening. Only OnOver removes it.
        /// </summary>
        AlarmHandle mCheckKegAlarm = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Holds either the empty-keg or the no-keg reaction alarm, so only one of the two can be
        /// pending. It stays set after firing until CleanupKegAlarms clears it.
        /// </summary>
        AlarmHandle mEmptyKegAlarm = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Scheduled once by EmptyKegReaction. Clearing it lets a later empty-keg reaction schedule
        /// it again.
        /// </summary>
        AlarmHandle mEmptyKegSimsLeaveAlarm = AlarmHandle.kInvalidHandle;

        #endregion

        #region Tuning

        /// <summary>
        /// Tunable party parameters
        /// </summary>
        [Tunable] [TunableComment("Tunable party parameters")]
        static PartyParams kJuiceKeggerPartyParams = new PartyParams();
               
        /// <summary>
        /// Party Score increase for having needed items on lot.
        /// </summary>
        [Tunable] [TunableComment("Party Score increase for having needed items on lot.")]
        static float kObjectsOnLotBonus = 1f;
        /// <summary>
        /// Skill increase for throwing the party (Nerd)
        /// </summary>
        [Tunable] [TunableComment("Skill increase for throwing the party (Nerd)")]
        static float kSkillIncreaseNerd = 10;
        /// <summary>
        /// Skill increase for throwing the party (Socialite)
        /// </summary>
        [Tunable] [TunableComment("Skill increase for throwing the party (Socialite)")]
        static float kSkillIncreaseSocialite = 10;
        /// <summary>
        /// Skill increase for throwing the party (Rebel)
        /// </summary>
        [Tunable] [TunableComment("Skill increase for throwing the party (Rebel)")]
        static float kSkillIncreaseRebel = 10;


        /// <summary>
        /// Skill increase for attending the party (Nerd)
        /// </summary>
        [Tunable] [TunableComment("Skill increase for attending the party (Nerd)")]
        static float kSkillIncreaseNerdAttending = 10;
        /// <summary>
        /// Skill increase for attending the party (Socialite)
        /// </summary>
        [Tunable] [TunableComment("Skill increase for attending the party (Socialite)")]
        static float kSkillIncreaseSocialiteAttending = 10;
        /// <summary>
        /// Skill increase for attending the party (Rebel)
        /// </summary>
        [Tunable] [TunableComment("Skill increase for attending the party (Rebel)")]
        static float kSkillIncreaseRebelAttending = 10;


        /// <summary>
        /// Party Score bonus for overall LTR increase with guests from socializing (multiplier)
        /// </summary>
        [Tunable] [TunableComment("Party Score bonus for overall LTR increase with guests from socializing (multiplier)")]
        static float kSocializingScoreBonusMultiplier = 2f;

        
        
        /// <summary>
        /// Range:  0 - 100  Description:  Time in hours for check on police arrival
        /// </summary>
        [Tunable] [TunableComment("Range:  0 - 100  Description:  Time in hours for check on police arrival")]
        static float kHoursForPoliceRecurringCheck = 1f;
        /// <summary>
        /// Range:  0 - x  Description:  Min and max amount of hours in a party to have full chance for police to come
        /// </summary>
        [Tunable] [TunableComment("Range:  0 - x  Description:  Min and max amount of hours in a party to have full chance for police to come")]
        static int[] kMinMaxHoursForJuiceKeggerParty = { 0, 7 };
        /// <summary>
        /// Range:  0 - x Description:  Min and max amount of people in a party to have full chance for police to come
        /// </summary>
        [Tunable] [TunableComment("Range:  0 - x Description:  Min and max amount of people in a party to have full chance for police to come")]
        static int[] kMinMaxPeopleForJuiceKeggerParty = { 0, 10 };
        /// <summary>
        /// Timeout of police call / friend calls in minutes
        /// </summary>
        [Tunable] [TunableComment("Timeout of police call / friend calls in minutes")]
        public static float kPhoneCallTimeout = 20f;
        /// <summary>
        /// Range:  0 - 100  Description:  Time in hours after the TNS for the police to go to the lot
        /// </summary>
        [Tunable] [TunableComment("Range:  0 - 100  Description:  Time in hours after the TNS for the police to go to the lot")]
        static float kHoursAfterCheckForPoliceArrival = .5F;
        /// <summary>
        /// Array of floats: [basechance, length, people]  Description:  Weights for People in the party and Length of the party for Police Chance calculation. Should not be zero.
        /// </summary>
        [Tunable] [TunableComment("Array of floats: [basechance, length, people]  Description:  Weights for People in the party and Length of the party for Police Chance calculation. Should not be zero.")]
        static float[] kPoliceChanceCalculationWeights = { 2f, 1f, 1f };
        /// <summary>
        /// Base Chance for police to arrive
        /// </summary>
        [Tunable] [TunableComment("Base Chance for police to arrive")]
        static float kPoliceBaseChance = .2f;
        /// <summary>
        /// Chance cop will join the party
        /// </summary>
        [Tunable] [TunableComment("Chance cop will join the party")]
        static float kPoliceJoinPartyChance = 50f;


        /// <summary>
        /// Range:  0 - 100  Description:  Time in hours for check that juice keg has juice
        /// </summary>
        [Tunable] [TunableComment("Range:  0 - 100  Description:  Time in hours for check that juice keg has juice")]
        static float kHoursForJuiceKegCheck = .5F;
        /// <summary>
        /// Range:  0 - 100  Description:  % chance that each object may break while party is on
        /// </summary>
        [Tunable] [TunableComment("Range:  0 - 100  Description:  % chance that each object may break while party is on")]
        public static float kPercentageMultiplierForObjectsBreaking = 10f;
        /// <summary>
        /// Range: 0 - 100
        /// Time in hours until Sims start to complain about keg being out of juice
        /// </summary>
        [Tunable] [TunableComment("Range: 0 - 100 Time in hours until Sims start to complain about keg being out of juice")]
        static float kTimeUntilSimsComplainAboutNoJuice = 1f;
        /// <summary>
        /// Range: 0 - 100
        /// Time in hours until Sims start to leave if the keg is out of juice
        /// </summary>
        [Tunable] [TunableComment("Range: 0 - 100 Time in hours until Sims start to leave if the keg is out of juice")]
        static float kTimeUntilSimsLeaveWhenNoJuice = 1f;

        #endregion

        /// <summary>
        /// Warning call placed to the host when the police roll succeeds, before the police
        /// situation actually starts.
        /// </summary>
        class PoliceWarningPhoneCall : SimPhoneCall
        {
            protected PoliceWarningPhoneCall() { }

            public PoliceWarningPhoneCall(Sim sim)
                : base(sim)
            { }

            /// <summary>
            /// When answered, shows the police-coming notice for the callee, who is also passed as
            /// the notice's token.
            /// </summary>
            protected override void OnAnswered()
            {
                TargetSim.ShowTNSIfSelectable(TNSNames.JuiceKeggerPartyPoliceComingTNS, null, TargetSim, new object[] { TargetSim });
            }

            /// <summary>
            /// Reports the call as a chat rather than another answer type.
            /// </summary>
            public override PhoneCall.AnswerType GetAnswerType()
            {
                return PhoneCall.AnswerType.Chat;
            }
        }

        /// <summary>
        /// Interaction for breaking up the party.
        /// </summary>
        public class BreakUpParty : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Shared definition that OnGuestHasArrived attaches to the host and teen co-hosts for
            /// each arriving guest.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Routes the actor toward the target and plays the break-up animation, then sends home
            /// every sim on the party's lot. The lot comes from the JuiceKeggerParty the target is
            /// part of.
            /// </summary>
            protected override bool Run()
            {
                // Brings the actor to within a radius of 1 of the target before the animation.
                Actor.RouteToDynamicObjectRadius(Target, 1f, null, null);

                // StandardEntry here is paired with StandardExit at the end, and the commodity
                // updates are bracketed inside that pair.
                StandardEntry(false);

                BeginCommodityUpdates();

                JuiceKeggerParty party = this.Target.GetSituationOfType<JuiceKeggerParty>();
                Lot lot = party.Lot;

                Actor.PlaySoloAnimation("a_party_breakParty_x", ProductVersion.EP9);

                // No exclusion list is passed, so every sim on the lot that passes the leaving
                // check is sent home, including the actor and host if they pass it.
                JuiceKeggerParty.MakeEveryoneGoHome(Actor, lot, null);

                EndCommodityUpdates(true);

                StandardExit(false);
                return true;
            }

            private sealed class Definition : InteractionDefinition<Sim, Sim, BreakUpParty>
            {
                /// <summary>
                /// Always available. Who can see the interaction is controlled by which sims it is
                /// added to in OnGuestHasArrived.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Returns the single static tunable instance, which JuiceKeggerPartyParams also exposes
        /// without needing a party object.
        /// </summary>
        public override PartyParams GetParams()
        {
            return kJuiceKeggerPartyParams;
        }

        public static PartyParams JuiceKeggerPartyParams
        {
            get
            {
                return kJuiceKeggerPartyParams;
            }
        }

        #region Constructors

        public JuiceKeggerParty() : base() { }
        /// <summary>
        /// Passes all setup to WildParty. No alarm or score starts until OnHappening.
        /// </summary>
        public JuiceKeggerParty(Lot lot, Sim host, List<SimDescription> guests, Sims3.SimIFace.CAS.OutfitCategories clothingStyle, DateAndTime startTime)
            : base(lot, host, guests, clothingStyle, startTime)
        {
        }

        #endregion

        #region Party Happenings

        /// <summary>
        /// The host's summed liking toward the guests when the party starts, rebuilt in OnHappening
        /// and compared in OnOver.
        /// </summary>
        float mSocializingScore = 0f;

        /// <summary>
        /// Both flags are set at the same moment as the police warning call and are never cleared
        /// in this class.
        /// </summary>
        public bool PoliceHasBeenCalled = false;
        public bool CanBreakUpParty = false;

        /// <summary>
        /// Alarm callback for the recurring check. It never forces the police, so each firing is a
        /// fresh random roll.
        /// </summary>
        private void CheckForPolice()
        {
            MakePoliceShowUp(false);
        }

        public float ChanceCopWillJoinParty()
        {
            return kPoliceJoinPartyChance;
        }

        /// <summary>
        /// With force true the roll is ignored, but the chance is still computed. On success it
        /// places the warning call, sets the flags, and schedules PoliceArrives after
        /// kHoursAfterCheckForPoliceArrival. On failure it schedules another check after
        /// kHoursForPoliceRecurringCheck, so checks continue until one succeeds or the alarms are
        /// removed.
        /// </summary>
        public void MakePoliceShowUp(bool force)
        {
            JuiceKeggerParty party = this;
            float chance = this.ChanceForPoliceToArrive(party);
            // RandomChance01 takes the computed value as a 0–1 probability.
            if (force || RandomUtil.RandomChance01(chance))
            {
                PoliceHasBeenCalled = true;
                PhoneService.PlaceCall(new PoliceWarningPhoneCall(Host), kPhoneCallTimeout);
                CanBreakUpParty = true;
                // Stops the recurring check after a success. Only the arrival alarm remains.
                mPoliceCheckAlarm = AlarmHandle.kInvalidHandle;
                mPoliceComingAlarm = AlarmManager.AddAlarm(kHoursAfterCheckForPoliceArrival, TimeUnit.Hours, new AlarmTimerCallback(this.PoliceArrives), "Police Arrives", AlarmType.AlwaysPersisted, this);
            }
            else
            {
                mPoliceCheckAlarm = AlarmManager.AddAlarm(kHoursForPoliceRecurringCheck, TimeUnit.Hours, new AlarmTimerCallback(this.CheckForPolice), "Check for police to arrive", AlarmType.AlwaysPersisted, this);
            }
        }

        /// <summary>
        /// Clears its own handle first so RemovePoliceAlarms does not try to remove the alarm that
        /// is firing. It then starts the police situation and drops any remaining check alarm.
        /// </summary>
        private void PoliceArrives()
        {
            mPoliceComingAlarm = AlarmHandle.kInvalidHandle;
            PoliceBreakJuiceKeggerPartySituation.Create(Lot, Host);
            RemovePoliceAlarms();
        }

        /// <summary>
        /// Weighted average of the base chance, a party-length score and a guest-count score. With
        /// weights {2,1,1}, base 0.2, 3.5 hours on a 0–7 range (0.5) and 5 guests on a 0–10 range
        /// (0.5), the result is (0.4+0.5+0.5)/4 = 0.35.
        /// </summary>
        private float ChanceForPoliceToArrive(JuiceKeggerParty party)
        {
            // A null party gives a zero chance, so the roll fails unless it is forced.
            if (party == null) return 0;

            float hoursPassed = SimClock.ElapsedTime(TimeUnit.Hours, mPartyStartTime, SimClock.CurrentTime());
            // Counts the party's Guests list, not the sims currently on the lot.
            float people = party.Guests.Count;
            float hoursScore = MathHelpers.LinearInterpolate(kMinMaxHoursForJuiceKeggerParty[0], kMinMaxHoursForJuiceKeggerParty[1], 0f, 1f, hoursPassed);
            float peopleScore = MathHelpers.LinearInterpolate(kMinMaxPeopleForJuiceKeggerParty[0], kMinMaxPeopleForJuiceKeggerParty[1], 0f, 1f, people);

            float[] array = kPoliceChanceCalculationWeights;

            // The divisor is the sum of the three weights, so the result stays within the range of
            // the three scores.
            float chance = ((array[0] * kPoliceBaseChance) + (array[1] * hoursScore) + (array[2] * peopleScore)) / (array[0] + array[1] + array[2]);

            return chance;
        }

        /// <summary>
        /// Removes whichever police alarms are still pending and resets both handles, so calling it
        /// twice is harmless.
        /// </summary>
        private void RemovePoliceAlarms()
        {
            if (mPoliceComingAlarm != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.RemoveAlarm(mPoliceComingAlarm);
                mPoliceComingAlarm = AlarmHandle.kInvalidHandle;
            }

            if (mPoliceCheckAlarm != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.RemoveAlarm(mPoliceCheckAlarm);
                mPoliceCheckAlarm = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// Fires kTimeUntilSimsLeaveWhenNoJuice hours after the empty-keg reaction, unless a refill
        /// has cleared it first. It then notifies the host and sends everyone home.
        /// </summary>
        private void EmptyKegSimsLeave()
        {
            Host.ShowTNSIfSelectable(TNSNames.JuiceKeggerSimsLeavingDueToEmptyKegTNS, null, Host, new object[] { Host });
            MakeEveryoneGoHome(Host, Lot, null);
        }

        /// <summary>
        /// Each sim on the lot has a coin-flip chance of showing the empty-keg balloon. The leave
        /// alarm is scheduled only if none is pending. mEmptyKegAlarm is not reset here, so no new
        /// reaction is scheduled until CleanupKegAlarms runs.
        /// </summary>
        private void EmptyKegReaction()
        {
            foreach (Sim sim in Lot.GetSims())
            {
                if (RandomUtil.CoinFlip())
                {
                    ThoughtBalloonManager.BalloonData balloon = new ThoughtBalloonManager.BalloonData("ep9_balloon_emptyjuicekeg");
                    sim.ThoughtBalloonManager.ShowBalloon(balloon);
                }
            }

            if (mEmptyKegSimsLeaveAlarm == AlarmHandle.kInvalidHandle)
            {
                mEmptyKegSimsLeaveAlarm = AlarmManager.AddAlarm(kTimeUntilSimsLeaveWhenNoJuice, TimeUnit.Hours, new AlarmTimerCallback(this.EmptyKegSimsLeave), "Empty Keg Sims Leave", AlarmType.DeleteOnReset, this);
            }
        }

        /// <summary>
        /// Fires when no keg was on the lot at a check. There is no second stage: the host is
        /// notified and everyone is sent home at once.
        /// </summary>
        private void NoKegReaction()
        {
            Host.ShowTNSIfSelectable(TNSNames.JuiceKeggerSimsLeavingDueToNoKegTNS, null, Host, new object[] { Host });
            MakeEveryoneGoHome(Host, Lot, null);
        }

        /// <summary>
        /// Runs on each firing of the repeating keg alarm and handles three cases. With no keg on
        /// the lot it schedules the no-keg reaction. When every keg is empty it schedules the
        /// empty-keg reaction. When any keg has juice it cancels pending reactions. Because both
        /// reactions share mEmptyKegAlarm, a pending one blocks the other from being scheduled.
        /// </summary>
        private void CheckForJuiceKegEmpty()
        {
            bool hasKeg = false;
            IJuiceKeg[] list = Queries.GetObjects<IJuiceKeg>(Lot);
            if (list.Length > 0)
            {
                hasKeg = true;
            }

            if (hasKeg)
            {
                bool hasJuice = false;
                // hasJuice becomes true if at least one keg is not empty. Scanning the remaining
                // kegs does not change that result.
                for (int i = 0; i < list.Length; i++)
                {
                    if (!list[i].IsKegEmpty())
                    {
                        hasJuice = true;
                    }
                }

                if (!hasJuice)
                {
                    if (mEmptyKegAlarm == AlarmHandle.kInvalidHandle)
                    {
                        mEmptyKegAlarm = AlarmManager.AddAlarm(kTimeUntilSimsComplainAboutNoJuice, TimeUnit.Hours, new AlarmTimerCallback(this.EmptyKegReaction), "Empty Keg Reaction", AlarmType.DeleteOnReset, this);
                    }
                }
                else
                {
                    // A refilled or added keg cancels both the pending reaction and the pending
                    // leave alarm, so the countdown starts over the next time the kegs run dry.
                    CleanupKegAlarms();
                }
            }
            else
            {
                if (mEmptyKegAlarm == AlarmHandle.kInvalidHandle)
                {
                    mEmptyKegAlarm = AlarmManager.AddAlarm(kTimeUntilSimsComplainAboutNoJuice, TimeUnit.Hours, new AlarmTimerCallback(this.NoKegReaction), "No Keg Reaction", AlarmType.DeleteOnReset, this);
                }
            }
        }

        /// <summary>
        /// Public so the party end and a refill can both reset the keg countdowns. Resetting the
        /// handles lets CheckForJuiceKegEmpty schedule new reactions.
        /// </summary>
        public void CleanupKegAlarms()
        {
            if (mEmptyKegAlarm != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.RemoveAlarm(mEmptyKegAlarm);
                mEmptyKegAlarm = AlarmHandle.kInvalidHandle;
            }

            if (mEmptyKegSimsLeaveAlarm != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.RemoveAlarm(mEmptyKegSimsLeaveAlarm);
                mEmptyKegSimsLeaveAlarm = AlarmHandle.kInvalidHandle;
            }
        }

        public override string GetPrepareForHousePartyMessage()
        {
            // Localized prompt with the host's SimDescription as its token.
            return Localization.LocalizeString("Gameplay/Situations/JuiceKeggerParty:GoPrepare", new Object[] { this.Host.SimDescription });
        }

        /// <summary>
        /// Every sim gets the same motive for being at this party.
        /// </summary>
        public override CommodityKind BeAtHostedSituationMotive(Sim sim)
        {
            return CommodityKind.BeAtJuiceKeggerParty;
        }

        /// <summary>
        /// Sums the host's liking toward the same guest list again. If the sum grew since
        /// OnHappening, the bonus is the whole new total times kSocializingScoreBonusMultiplier,
        /// not the increase. For example, a start of 40 and an end of 55 with multiplier 2 gives
        /// 110 points. Guests with no relationship add nothing.
        /// </summary>
        public override void OnOver()
        {
            float totalLiking = 0f;
            Relationship r;
            foreach (SimDescription sim in GuestDescriptions)
            {
                if (sim != null)
                {
                    r = Relationship.Get(Host.SimDescription, sim, false);

                    if (r != null)
                    {
                        totalLiking += r.LTR.Liking;
                    }
                }
            }

            if (totalLiking > mSocializingScore)
            {
                float bonusPoints = totalLiking * kSocializingScoreBonusMultiplier;

                this.AddBonusPointsToPartyScore(bonusPoints);
            }

            // Only the host's topic is removed here. Guests lose theirs in OnSimGoingHome.
            ActiveTopic.RemoveTopicFromSim(Host, "Juiced Party");
            CleanupKegAlarms();
            RemovePoliceAlarms();
            // Keg alarms are removed on party end so no reaction fires after the party is over.
            // The police alarms are removed here as well.
            if (mCheckKegAlarm != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.RemoveAlarm(mCheckKegAlarm);
                mCheckKegAlarm = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// Awards the Socialite, Nerd and Rebel influence skills, using the hosting tunables when
        /// host is true and the attending tunables otherwise.
        /// </summary>
        public static void AddSocialInfluence(Sim sim, bool host)
        {
            if (host)
            {
                InfluenceSkill.RewardInfluenceSkillExp(sim, SkillNames.InfluenceSocialite, kSkillIncreaseSocialite);
                InfluenceSkill.RewardInfluenceSkillExp(sim, SkillNames.InfluenceNerd, kSkillIncreaseNerd);
                InfluenceSkill.RewardInfluenceSkillExp(sim, SkillNames.InfluenceRebel, kSkillIncreaseRebel);
            }
            else
            {
                InfluenceSkill.RewardInfluenceSkillExp(sim, SkillNames.InfluenceSocialite, kSkillIncreaseSocialiteAttending);
                InfluenceSkill.RewardInfluenceSkillExp(sim, SkillNames.InfluenceNerd, kSkillIncreaseNerdAttending);
                InfluenceSkill.RewardInfluenceSkillExp(sim, SkillNames.InfluenceRebel, kSkillIncreaseRebelAttending);
            }
        }

        /// <summary>
        /// Order matters here. mSocializingScore is reset before it is summed, and mPartyStartTime
        /// is set before the police alarm so elapsed hours count from this call. Guests who are not
        /// instantiated get no influence. The keg check first fires after kHoursForJuiceKegCheck
        /// hours and then repeats at that interval. WildParty's own handling runs last.
        /// </summary>
        public override void OnHappening()
        {
            uint kegCount = Queries.CountObjects<IJuiceKeg>(Lot);
            if (kegCount >= 1)
            {
                // One bonus per keg, for example 2 kegs with a bonus of 1 add 2 points. No keg
                // adds nothing here.
                AddBonusPointsToPartyScore(kObjectsOnLotBonus * (float)kegCount);
            }

            AddSocialInfluence(Host, true);
            mSocializingScore = 0f;
            Relationship r;
            foreach (SimDescription sim in GuestDescriptions)
            {
                if (sim != null)
                {
                    r = Relationship.Get(Host.SimDescription, sim, false);

                    if (r != null)
                    {
                        mSocializingScore += r.LTR.Liking;
                    }

                    if (sim.CreatedSim != null)
                    {
                        AddSocialInfluence(sim.CreatedSim, false);
                    }
                }
            }

            mPartyStartTime = SimClock.CurrentTime();
            mPoliceCheckAlarm = AlarmManager.AddAlarm(kHoursForPoliceRecurringCheck, TimeUnit.Hours, new AlarmTimerCallback(this.CheckForPolice), "Check for police to arrive", AlarmType.AlwaysPersisted, this);
            mCheckKegAlarm = AlarmManager.AddAlarmRepeating(kHoursForJuiceKegCheck, TimeUnit.Hours, new AlarmTimerCallback(this.CheckForJuiceKegEmpty), kHoursForJuiceKegCheck, TimeUnit.Hours, "Check if juice keg is empty", AlarmType.AlwaysPersisted, this);

            // The topic is given only to a juiced or super-juiced host, and OnOver removes it.
            if (Host.BuffManager.HasElement(BuffNames.Juiced) || Host.BuffManager.HasElement(BuffNames.SuperJuiced))
            {
                ActiveTopic.AddToSim(Host, "Juiced Party");
            }

            base.OnHappening();
        }

        #endregion

        #region Guest Arrivals and Departures

        /// <summary>
        /// Removes the interactions this situation added and the sim's juiced topic before
        /// WildParty handles the departure.
        /// </summary>
        public override void OnSimGoingHome(Sim sim)
        {
            RemoveAllInteractionsFromThisSituation();
            ActiveTopic.RemoveTopicFromSim(sim, "Juiced Party");
            base.OnSimGoingHome(sim);
        }

        /// <summary>
        /// Each arriving guest gets BreakUpParty on the host and on each teen co-host. Co-hosts who
        /// are not teens are skipped. The last argument is the definition's nested type name.
        /// </summary>
        public override void OnGuestHasArrived(Sim sim)
        {
            AddSituationSpecificInteraction(sim, Host, BreakUpParty.Singleton, null, null, null, "Sims3.Gameplay.Situations.JuiceKeggerParty+BreakUpParty+Definition");
            foreach (Sim sim2 in OtherHosts)
             {
                 if (sim2.SimDescription.Teen)
                 {
                     AddSituationSpecificInteraction(sim, sim2, BreakUpParty.Singleton, null, null, null, "Sims3.Gameplay.Situations.JuiceKeggerParty+BreakUpParty+Definition");
                 }
             }

            // Guests receive the topic only if they arrive juiced or super-juiced.
            if (sim.BuffManager.HasElement(BuffNames.Juiced) || sim.BuffManager.HasElement(BuffNames.SuperJuiced))
            {
                ActiveTopic.AddToSim(sim, "Juiced Party");
            }

            base.OnGuestHasArrived(sim);
        }

        #endregion

        public override PartyType TypeOfParty
        {
            get
            {
                return PartyType.JuiceKeggerParty;
            }
        }

        /// <summary>
        /// No requirement is checked, so every sim qualifies.
        /// </summary>
        public static bool CanSimThrowJuiceKeggerParty(Sim sim)
        {
            return true;
        }

        /// <summary>
        /// Sends home each sim on the lot that passes the leaving check and is not in
        /// simsToNotSendHome. A null list excludes nobody. Each such sim's visit is marked as asked
        /// to leave when one exists, and the sim runs home with forced priority and gets the
        /// crashed-party buff.
        /// </summary>
        public static void MakeEveryoneGoHome(Sim actor, Lot lot, List<Sim> simsToNotSendHome)
        {
            foreach (Sim sim in lot.GetSims())
            {
                if (SocialCallback.IsSimValidForLeaving(sim))
                {
                    if (simsToNotSendHome == null || !simsToNotSendHome.Contains(sim))
                    {
                        VisitSituation situation = VisitSituation.FindVisitSituationInvolvingGuest(sim);
                        if (situation != null)
                        {
                            situation.Reason = VisitSituation.GuestLeaveReason.AskedToLeave;
                        }
                        Sim.MakeSimGoHome(sim, false, sim.ForcePushPriority(), Sim.WalkStyle.Run, null, null, null);
                        sim.BuffManager.AddElement(BuffNames.CrashedParty, Origin.FromParty);
                    }
                }
            }
        }
    }
    #endregion
}
