/*
 * Adapts HouseParty to tailgating: it supplies its own tuning, prep message, motive and party
 * type. OnHappening adds a score bonus when every required object name is found on the lot, and
 * gives influence skill XP to the host and to every guest with a live Sim. It also records the
 * host's summed Liking toward the guests in mSocializingScore as a baseline. OnOver sums the same
 * Liking again and, if the total went up, adds a bonus to the party score. MakeEveryoneGoHome
 * sends valid visitors on an actor's home lot away, except those in a given list.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Routing;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Socializing;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;


namespace Sims3.Gameplay.Situations
{
    public class TailgatingParty : HouseParty
    {
        [Tunable, TunableComment("Tunable party parameters")]
        static PartyParams kTailgatingPartyParams = new PartyParams();

        /// <summary>
        /// Names are compared exactly with ObjectInstanceName. Each name counts once however many
        /// copies exist, so with {"chair"} one chair or five both give a count of 1 and earn the
        /// bonus. An empty array always earns it, since 0 == 0.
        /// </summary>
        [Tunable, TunableComment("Medator Instance Names (comma separated) of the items needed to be on lot to increase party score for this type of party.")]
        static string[] kObjectsNeededForParty = new string[] { "chair" };

        [Tunable, TunableComment("Party Score increase for having needed items on lot.")]
        static float kObjectsOnLotBonus = 10f;

        [Tunable, TunableComment("Skill increase for throwing the party (Nerd)")]
        static float kSkillIncreaseNerd = 10f;

        [Tunable, TunableComment("Skill increase for throwing the party (Socialite)")]
        static float kSkillIncreaseSocialite = 10f;

        [Tunable, TunableComment("Skill increase for throwing the party (Rebel)")]
        static float kSkillIncreaseRebel = 10f;

        [Tunable, TunableComment("Skill increase for attending the party (Nerd)")]
        static float kSkillIncreaseNerdAttending = 10f;

        [Tunable, TunableComment("Skill increase for attending the party (Socialite)")]
        static float kSkillIncreaseSocialiteAttending = 10f;

        [Tunable, TunableComment("Skill increase for attending the party (Rebel)")]
        static float kSkillIncreaseRebelAttending = 10f;

        [Tunable, TunableComment("Party Score bonus for overall LTR increase with guests from socializing (multiplier)")]
        static float kSocializingScoreBonusMultiplier = 2f;

        /// <summary>
        /// Baseline Liking total taken in OnHappening and compared in OnOver.
        /// </summary>
        private float mSocializingScore = 0f;

        public override PartyParams GetParams()
        {
            return kTailgatingPartyParams;
        }

        public static PartyParams TailgatingPartyParams
        {
            get { return kTailgatingPartyParams; }
        }

        public TailgatingParty()
            : base()
        {
        }

        public TailgatingParty(Lot lot, Sim host, List<SimDescription> guests, OutfitCategories clothingStyle, DateAndTime startTime)
            : base(lot, host, guests, clothingStyle, startTime)
        {
        }

        public override string GetPrepareForHousePartyMessage()
        {
            return Localization.LocalizeString(
                "Gameplay/Situations/TailgatingParty:GoPrepare",
                new object[1] {
                    Host.SimDescription
                });
        }

        public override CommodityKind BeAtHostedSituationMotive(Sim sim)
        {
            return CommodityKind.BeAtTailgatingParty;
        }

        /// <summary>
        /// The bonus is the full final total times the multiplier, not the gain. For example, a
        /// baseline of 30 and an end total of 40 gives 40 * 2 = 80 points. An end total of 30 or
        /// less gives none.
        /// </summary>
        public override void OnOver()
        {
            float totalLTR = 0f;
            foreach (SimDescription guest in this.GuestDescriptions)
            {
                Relationship relationShip = Relationship.Get(this.Host.SimDescription, guest, false);
                if (relationShip != null)
                {
                    totalLTR += relationShip.LTR.Liking;
                }
            }
            if (totalLTR > this.mSocializingScore)
            {
                float bonusPoints = totalLTR * kSocializingScoreBonusMultiplier;
                this.AddBonusPointsToPartyScore(bonusPoints);
            }
        }

        /// <summary>
        /// The host flag picks the throwing or attending tunables; either way, all three influence
        /// skills are rewarded.
        /// </summary>
        public static void AddSocialInfluence(Sim sim, bool host)
        {
            if (host)
            {
                InfluenceSkill.RewardInfluenceSkillExp(sim, SkillNames.InfluenceSocialite, TailgatingParty.kSkillIncreaseSocialite);
                InfluenceSkill.RewardInfluenceSkillExp(sim, SkillNames.InfluenceNerd, TailgatingParty.kSkillIncreaseNerd);
                InfluenceSkill.RewardInfluenceSkillExp(sim, SkillNames.InfluenceRebel, TailgatingParty.kSkillIncreaseRebel);
            }
            else
            {
                InfluenceSkill.RewardInfluenceSkillExp(sim, SkillNames.InfluenceSocialite, TailgatingParty.kSkillIncreaseSocialiteAttending);
                InfluenceSkill.RewardInfluenceSkillExp(sim, SkillNames.InfluenceNerd, TailgatingParty.kSkillIncreaseNerdAttending);
                InfluenceSkill.RewardInfluenceSkillExp(sim, SkillNames.InfluenceRebel, TailgatingParty.kSkillIncreaseRebelAttending);
            }
        }

        public override void OnHappening()
        {
            int objectCount = 0;
            // Tracks which required names are already found, so duplicate objects do not raise
            // objectCount past the number of names.
            bool[] objectFound = new bool[TailgatingParty.kObjectsNeededForParty.Length];
            GameObject[] allInstancesOnLot = this.Lot.GetObjects<GameObject>();
            foreach (GameObject obj in allInstancesOnLot)
            {
                if (obj != null)
                {
                    for (int i = 0; i < TailgatingParty.kObjectsNeededForParty.Length; i++)
                    {
                        if (!objectFound[i] && obj.ObjectInstanceName == TailgatingParty.kObjectsNeededForParty[i])
                        {
                            objectFound[i] = true;
                            objectCount++;
                        }
                    }
                }
            }
            if (objectCount == TailgatingParty.kObjectsNeededForParty.Length)
            {
                this.AddBonusPointsToPartyScore(TailgatingParty.kObjectsOnLotBonus);
            }

            // The host is rewarded before any guest, and only once per happening.
            AddSocialInfluence(Host, true);

            // The baseline is reset and rebuilt here, so it reflects relationships as the party
            // begins.
            this.mSocializingScore = 0f;
            foreach (SimDescription guest in this.GuestDescriptions)
            {
                Relationship relationShip = Relationship.Get(this.Host.SimDescription, guest, false);
                if (relationShip != null)
                {
                    this.mSocializingScore += relationShip.LTR.Liking;
                }
                // Guests without a live Sim get no skill XP, but their Liking still counts toward
                // the baseline.
                if (guest.CreatedSim != null)
                {
                    AddSocialInfluence(guest.CreatedSim, false);
                }
            }
            // The base happening logic runs only after the bonus, rewards and baseline are done.
            base.OnHappening();
        }

        public override void OnSimGoingHome(Sim sim)
        {
            // This situation's interactions are stripped before the base class handles the Sim
            // leaving.
            this.RemoveAllInteractionsFromThisSituation();
            base.OnSimGoingHome(sim);
        }

        public override void OnGuestHasArrived(Sim sim)
        {
            base.OnGuestHasArrived(sim);
        }

        public override PartyType TypeOfParty
        {
            get
            {
                return PartyType.TailgatingParty;
            }
        }

        /// <summary>
        /// Always returns true, whatever Sim is passed.
        /// </summary>
        public static bool CanSimThrowTailgatingParty(Sim sim)
        {
            return true;
        }

        public static void MakeEveryoneGoHome(Sim actor, List<Sim> simsToNotSendHome)
        {
            // Only Sims on the actor's home lot are considered, and each must pass
            // SocialCallback.IsSimValidForLeaving.
            IEnumerator<Sim> simEn = actor.LotHome.GetSims().GetEnumerator();
            while (simEn.MoveNext())
            {
                Sim visitor = simEn.Current;
                if (SocialCallback.IsSimValidForLeaving(visitor))
                {
                    // A null exclusion list means every valid Sim is sent home.
                    if (simsToNotSendHome == null || !simsToNotSendHome.Contains(visitor))
                    {
                        VisitSituation visit = VisitSituation.FindVisitSituationInvolvingGuest(visitor);
                        if (visit != null)
                        {
                            // The visit's leave reason is set to AskedToLeave before the Sim is
                            // sent home. The Sim then runs there, pushed at its own force-push
                            // priority.
                            visit.Reason = VisitSituation.GuestLeaveReason.AskedToLeave;
                        }
                        Sim.MakeSimGoHome(visitor, false, visitor.ForcePushPriority(), Sim.WalkStyle.Run, null, null, null);
                    }
                }
            }
        }

        public static void PostLoadFixup()
        {
        }
    }
}
