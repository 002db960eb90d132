/*
 * Runs a house party whose success depends on a bonfire on the lot. When the party starts,
 * OnHappening scores each bonfire present, grants influence skill to the host and guests, records
 * the host's total liking toward the guests, and starts a repeating check. That check adds score
 * while a bonfire burns and clears pending alarms. When no bonfire burns or none exists, it
 * instead arms a one-shot alarm. An unlit bonfire leads to complaint balloons and then a second
 * alarm that sends guests home, while a missing bonfire sends them home as soon as its alarm
 * fires. OnOver compares liking again for a socializing bonus and removes all alarms.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.UI;
using Sims3.Gameplay;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Roles;

namespace Sims3.Gameplay.Situations
{
    public class BonfireParty : HouseParty
    {
        [Tunable, TunableComment("Tunable party parameters")]
        private static PartyParams kBonfireParams = new PartyParams();

        [Tunable, TunableComment("Party Score increase for having needed items on lot.")]
        private static float kObjectsOnLotBonus = 1;

        [Tunable, TunableComment("Skill increase for throwing the party (Nerd)")]
        private static float kSkillIncreaseNerd = 10;
        [Tunable, TunableComment("Skill increase for throwing the party (Socialite)")]
        private static float kSkillIncreaseSocialite = 10;
        [Tunable, TunableComment("Skill increase for throwing the party (Rebel)")]
        private static float kSkillIncreaseRebel = 10;
        [Tunable, TunableComment("Skill increase for attending the party (Nerd)")]
        private static float kSkillIncreaseNerdAttending = 10;
        [Tunable, TunableComment("Skill increase for attending the party (Socialite)")]
        private static float kSkillIncreaseSocialiteAttending = 10;
        [Tunable, TunableComment("Skill increase for attending the party (Rebel)")]
        private static float kSkillIncreaseRebelAttending = 10;

        [Tunable, TunableComment("Party Score bonus for overall LTR increase with guests from socializing (multiplier)")]
        private static float kSocializingScoreBonusMultiplier = 2;
        [Tunable, TunableComment("Range:  0 - 100  Description:  Time in hours for check that bonfire is burning")]
        private static float kHoursForBonfireOutCheck = 0.5f;
        [Tunable, TunableComment("Range: 0 - 100 Time in hours until Sims start to complain about bonfire being out")]
        private static float kTimeUntilSimsComplainAboutBonfireOut = 1f;
        [Tunable, TunableComment("Range: 0 - 100 Time in hours until Sims start to leave if the bonfire is out")]
        private static float kTimeUntilSimsLeaveWhenBonfireOut = 1f;
        [Tunable, TunableComment("Range: 0 - x Party score to add / subtract while the bonfire is burning (small)")]
        private static float kSmallBonfirePartyScoreModifier = 1;
        [Tunable, TunableComment("Range: 0 - x Party score to add / subtract while the bonfire is burning (medium)")]
        private static float kMediumBonfirePartyScoreModifier = 1;
        [Tunable, TunableComment("Range: 0 - x Party score to add / subtract while the bonfire is burning (large)")]
        private static float kLargeBonfirePartyScoreModifier = 1;

        /// <summary>
        /// Host's summed liking toward the guests when the party starts; OnOver compares the end
        /// total against it.
        /// </summary>
        private float mSocializingScore = 0;

        /// <summary>
        /// Repeating bonfire check started in OnHappening and removed in OnOver. The other two
        /// alarms are one-shot, and an invalid handle marks them as not pending.
        /// </summary>
        private AlarmHandle mCheckBonfireAlarm = AlarmHandle.kInvalidHandle;
        private AlarmHandle mBonfireOutAlarm = AlarmHandle.kInvalidHandle;
        private AlarmHandle mBonfireOutSimsLeaveAlarm = AlarmHandle.kInvalidHandle;

        public BonfireParty()
        {
        }
        public BonfireParty(Lot lot, Sim host, List<SimDescription> guests,
            OutfitCategories clothingStyle, DateAndTime startTime) : base(lot, host, guests, clothingStyle, startTime)
        {
        }

        public override PartyParams GetParams()
        {
            return kBonfireParams;
        }
        public static PartyParams BonfireParams
        {
            get
            {
                return kBonfireParams;
            }
        }

         /// <summary>
         /// Runs when the leave alarm fires: notifies via the host if selectable and sends everyone
         /// on the host's home lot home.
         /// </summary>
         private void BonfireOutSimsLeave()
        {
            Host.ShowTNSIfSelectable(TNSNames.BonfirePartySimsLeavingDueToBonfireOutTNS, null, Host, new object[] { Host });
            MakeEveryoneGoHome(Host, null);
        }

        /// <summary>
        /// Each Sim on the host's home lot has a coin-flip chance, about one in two, to show the
        /// bonfire-out balloon.
        /// </summary>
        private void BonfireOutReaction()
        {
            // Grab Sims from Lot of Party
            foreach (Sim sim in Host.LotHome.GetSims())
            {
                if (RandomUtil.CoinFlip())
                {
                    ThoughtBalloonManager.BalloonData bd = new ThoughtBalloonManager.BalloonData("ep9_balloon_bonfireout");
                    sim.ThoughtBalloonManager.ShowBalloon(bd);
                }
            }

            // set that the sims are going to leave if the bonfire is not renewed in time
            if( mBonfireOutSimsLeaveAlarm == AlarmHandle.kInvalidHandle)
            {            
                // Only one leave alarm is armed at a time. A later check that finds a burning
                // bonfire removes it through CleanupBonfireAlarms.
                mBonfireOutSimsLeaveAlarm = AlarmManager.AddAlarm(kTimeUntilSimsLeaveWhenBonfireOut, TimeUnit.Hours, BonfireOutSimsLeave, "Bonfire Out Sims Leave", AlarmType.DeleteOnReset, this);
            }
        }

        /// <summary>
        /// Used when the lot has no bonfire at all, so guests leave as soon as the complaint delay
        /// passes, without a balloon stage.
        /// </summary>
        private void NoBonfireReaction()
        {
            Host.ShowTNSIfSelectable(TNSNames.BonfirePartySimsLeavingDueToNoBonfireTNS, null, Host, new object[] { Host });
            MakeEveryoneGoHome(Host, null);
        }

        /// <summary>
        /// Keeps track of the bonfire state during the party, along with notifications and
        /// messages if the bonfire is not lit.
        /// </summary>
        private void CheckForBonfireOut()
        {
            bool bonfireFound = false;
            // Is there a bonfire on the Lot?
            IBonfire[] bonfires = Queries.GetObjects<IBonfire>(Lot);

            // at least one bonfire on the lot
            if (bonfires.Length > 0)
            {
                bonfireFound = true;
            }

            if( bonfireFound )
            {
                bool bonfireBurning = false;
                int bonfireStrength = 0;

                // find if at least one bonfire is burning
                for( int i=0; i < bonfires.Length; i++ )
                {
                    // When several bonfires burn, the state of the last burning one in the array
                    // sets the score modifier.
                    if(bonfires[i].IsBonfireBurning())
                    {
                        bonfireStrength = bonfires[i].GetBonfireState();
                        bonfireBurning = true;
                    }
                }

                if( !bonfireBurning )
                {
                    // set that someone complains after a while
                    if(mBonfireOutAlarm == AlarmHandle.kInvalidHandle)
                    {
                        // The complaint alarm is armed only once, so repeated checks while the
                        // fire stays out do not restart its timer.
                        mBonfireOutAlarm = AlarmManager.AddAlarm(kTimeUntilSimsComplainAboutBonfireOut, TimeUnit.Hours, BonfireOutReaction, "Bonfire Out Reaction", AlarmType.DeleteOnReset, this);
                    }
                }
                else
                {
                    // adjust score based upon strength of bonfire
                    float modifier = 0.0f;
                    // States 1, 2 and 3 pick the small, medium and large modifiers; any other
                    // state leaves the modifier at 0. With default tuning, each half-hour check
                    // with a burning bonfire adds 1 point.
                    switch (bonfireStrength)
                    {
                        case 1:
                            modifier = kSmallBonfirePartyScoreModifier;
                            break;
                        case 2:
                            modifier = kMediumBonfirePartyScoreModifier;
                            break;
                        case 3:
                            modifier = kLargeBonfirePartyScoreModifier;
                            break;
                    }

                    AddBonusPointsToPartyScore(modifier);

                    // make sure the alarms are cleared, since at least one bonfire is burning on the lot
                    CleanupBonfireAlarms();
                }
            }
            else
            {
                // no bonfires on the lot, start reaction timer
                if( mBonfireOutAlarm == AlarmHandle.kInvalidHandle )
                {
                    mBonfireOutAlarm = AlarmManager.AddAlarm(kTimeUntilSimsComplainAboutBonfireOut, TimeUnit.Hours, NoBonfireReaction, "No Bonfire Reaction", AlarmType.DeleteOnReset, this);
                }
            }
        }

        /// <summary>
        /// Cancels the complaint and leave alarms only; the repeating check alarm is removed
        /// separately in OnOver.
        /// </summary>
        public void CleanupBonfireAlarms()
        {
            if(mBonfireOutAlarm != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.RemoveAlarm(mBonfireOutAlarm);
                mBonfireOutAlarm = AlarmHandle.kInvalidHandle;
            }

            if(mBonfireOutSimsLeaveAlarm != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.RemoveAlarm(mBonfireOutSimsLeaveAlarm);
                mBonfireOutSimsLeaveAlarm = AlarmHandle.kInvalidHandle;
            }
        }

        public override string GetPrepareForHousePartyMessage()
        {
            return Localization.LocalizeString("Gameplay/Situations/BonfireParty:GoPrepare", Host.SimDescription);
        }

        public override CommodityKind BeAtHostedSituationMotive(Sim sim)
        {
            return CommodityKind.BeAtBonfire;
        }

        /// <summary>
        /// Liking is summed again over the same guest list. When it rose above the starting total,
        /// the bonus is the whole end total times the multiplier, not just the gain. Example:
        /// totals of 30 at the start and 40 at the end give 40 * 2 = 80 points.
        /// </summary>
        public override void OnOver()
        {
            float socializingScore = 0;

            foreach (SimDescription guest in GuestDescriptions)
            {
                // Guests for whom no relationship is returned add nothing to the total.
                Relationship relation = Relationship.Get(Host.SimDescription, guest, false);

                if (relation != null)
                {
                    socializingScore += relation.LTR.Liking;
                }
            }

            // Change in LTR liking
            if (socializingScore > mSocializingScore)
            {
                float bonus = socializingScore * kSocializingScoreBonusMultiplier;
                AddBonusPointsToPartyScore(bonus);
            }

            // clear alarms
            CleanupBonfireAlarms();

            // clean up check for bonfire state
            if( mCheckBonfireAlarm != AlarmHandle.kInvalidHandle )
            {
                AlarmManager.RemoveAlarm(mCheckBonfireAlarm);
                mCheckBonfireAlarm = AlarmHandle.kInvalidHandle;
            }            
        }

        /// <summary>
        /// Host and attendee rewards use separate tunables for each of the three influence skills.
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
        /// Called when the Situation begins.
        /// </summary>
        public override void OnHappening()
        {
            // Example: two bonfires with the default bonus of 1 add 2 points. A lot with none adds
            // nothing here, and the repeating check later handles the missing bonfire.
            uint matches = Queries.CountObjects<IBonfire>(Lot);
            if (matches >= 1u)
            {
                AddBonusPointsToPartyScore(kObjectsOnLotBonus * matches);
            }

            // Influence Skills (host)
            AddSocialInfluence(Host, true);

            // Reset before summing so the starting total covers only this party's guests.
            mSocializingScore = 0;

            foreach (SimDescription guest in GuestDescriptions)
            {
                Relationship relation = Relationship.Get(Host.SimDescription, guest, false);

                if (relation != null)
                {
                    mSocializingScore += relation.LTR.Liking;
                }

                // Influence Skills (guests)
                if (guest.CreatedSim != null)
                {
                    AddSocialInfluence(guest.CreatedSim, false);
                }
            }

            // checking if bonfire is out or not
            mCheckBonfireAlarm = AlarmManager.AddAlarmRepeating(kHoursForBonfireOutCheck, TimeUnit.Hours,
                                    CheckForBonfireOut, kHoursForBonfireOutCheck, TimeUnit.Hours, "Check if bonfire is out",
                                            AlarmType.AlwaysPersisted, this);

            // The base handling runs last, after the bonfire bonus, influence rewards, liking
            // total and repeating check are in place. The check first runs after
            // kHoursForBonfireOutCheck and then repeats at that interval.
            base.OnHappening();
        }

        /// <summary>
        /// Called when a guest has left.
        /// </summary>
        /// <param name="sim">The Sim that has left.</param>
        public override void OnSimGoingHome(Sim sim)
        {
            // This situation's interactions are removed from the leaving guest first; the base
            // class then handles the departure.
            RemoveAllInteractionsFromThisSituation();
            base.OnSimGoingHome(sim);
        }

        public override void OnGuestHasArrived(Sim sim)
        {
            base.OnGuestHasArrived(sim);
        }

        public override Party.PartyType TypeOfParty
        {
            get { return Party.PartyType.Bonfire; }
        }

        /// <summary>
        /// Every Sim passes; there is no condition on throwing a bonfire party.
        /// </summary>
        public static bool CanSimThrowBonfire(Sim sim)
        {
            return true;
        }

        /// <summary>
        /// Sends home each Sim on the actor's home lot that is valid for leaving and not in the
        /// exclusion list, which may be null. A guest's visit situation, if any, records
        /// AskedToLeave before the Sim is made to run home.
        /// </summary>
        public static void MakeEveryoneGoHome(Sim actor, List<Sim> simsToNotSendHome)
        {
            foreach (Sim sim in actor.LotHome.GetSims())
            {
                if (SocialCallback.IsSimValidForLeaving(sim))
                {
                    if (simsToNotSendHome != null && simsToNotSendHome.Contains(sim))
                    {
                        continue;
                    }
                    VisitSituation situation = VisitSituation.FindVisitSituationInvolvingGuest(sim);
                    if (situation != null)
                    {
                        situation.Reason = VisitSituation.GuestLeaveReason.AskedToLeave;
                    }
                    Sim.MakeSimGoHome(sim, false, sim.ForcePushPriority(), Sim.WalkStyle.Run, null, null, null);
                }
            }
        }

        /// <summary>
        /// Has nothing to repair after loading.
        /// </summary>
        public static void PostLoadFixup()
        {
        }

    }
}
