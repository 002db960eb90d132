/*
 * Runs a victory-party kind of house party that scores, rewards and ends the same way as the
 * masquerade ball, with its own tunables and its own party type and motive. At party start,
 * OnHappening grants an object bonus when every tuned object name is found on the lot and gives
 * influence experience to the host and to created guests. It then stores the host's total liking
 * toward the guests. OnOver adds up that liking again and adds a bonus only if it grew, so
 * OnHappening must come first.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.UI;
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.Situations
{
	public class VictoryParty : HouseParty
	{
        /// <summary>
        /// The host's total liking toward the listed guests, stored by OnHappening. It stays 0 when
        /// OnHappening has not run, so any positive total at the end then counts as a rise.
        /// </summary>
        private float mSocializingScore = 0;

		public override PartyParams GetParams()
		{
			return VictoryParty.kVictoryPartyParams;
		}

		public static PartyParams VictoryPartyParams
		{
			get
			{
				return VictoryParty.kVictoryPartyParams;
			}
		}

        public VictoryParty()
        {
        }

		public VictoryParty(Lot lot, Sim host, List<SimDescription> guests, OutfitCategories clothingStyle, DateAndTime startTime) : base(lot, host, guests, clothingStyle, startTime)
		{
		}

		public override string GetPrepareForHousePartyMessage()
		{
			// The localized GoPrepare message takes the host's SimDescription as its argument.
			return Localization.LocalizeString("Gameplay/Situations/VictoryParty:GoPrepare", new object[] { this.Host.SimDescription });
		}

		public override CommodityKind BeAtHostedSituationMotive(Sim sim)
		{
			return CommodityKind.BeAtVictoryParty;
		}

        /// <summary>
        /// A guest without a relationship to the host contributes 0. When the end total beats the
        /// stored one, the bonus is the full end total times the multiplier. A stored 30 and an end
        /// total of 45 give 45 * 2 = 90 points; an end total of 30 gives none.
        /// </summary>
        public override void OnOver()
        {
            //Check social scores and add bonuses accordingly
            float socializingScore = 0;
            foreach (SimDescription guest in this.GuestDescriptions)
            {
                Relationship relationship = Relationship.Get(this.Host.SimDescription, guest, false);
                if (relationship != null)
                {
                    socializingScore += relationship.LTR.Liking;
                }
            }
            if (socializingScore > mSocializingScore)
            {
                float points = socializingScore * kSocializingScoreBonusMultiplier;
                AddBonusPointsToPartyScore(points);
            }
        }

        /// <summary>
        /// The host and attendees use separate tunables for the socialite, nerd and rebel influence
        /// skills, all defaulting to 10.
        /// </summary>
        public static void AddSocialInfluence(Sim sim, bool host)
        {
            if (host)
            {
                //Add Influnce Skill
                InfluenceSkill.RewardInfluenceSkillExp(sim, SkillNames.InfluenceSocialite, kSkillIncreaseSocialite);
                InfluenceSkill.RewardInfluenceSkillExp(sim, SkillNames.InfluenceNerd, kSkillIncreaseNerd);
                InfluenceSkill.RewardInfluenceSkillExp(sim, SkillNames.InfluenceRebel, kSkillIncreaseRebel);
            }
            else
            {
                //Add Influnce Skill
                InfluenceSkill.RewardInfluenceSkillExp(sim, SkillNames.InfluenceSocialite, kSkillIncreaseSocialiteAttending);
                InfluenceSkill.RewardInfluenceSkillExp(sim, SkillNames.InfluenceNerd, kSkillIncreaseNerdAttending);
                InfluenceSkill.RewardInfluenceSkillExp(sim, SkillNames.InfluenceRebel, kSkillIncreaseRebelAttending);
            }
        }

		public override void OnHappening()
		{
            //Check for objects
            int objectsRequirementsMet = 0;
            // Flags stop one required name from being counted twice when several objects share it.
            // The bonus needs a count equal to the list length, so an empty list always earns it.
            bool[] itemsFound = new bool[kObjectsNeededForParty.Length];
            GameObject[] objectArray = this.Lot.GetObjects<GameObject>();
            foreach (GameObject objectFound in objectArray)
            {
                if (objectFound != null)
                {
                    // Every entry is checked for each object, so a name listed twice is satisfied
                    // by a single object.
                    for (int i = 0; i < kObjectsNeededForParty.Length; i++)
                    {
                        if (objectFound.ObjectInstanceName == kObjectsNeededForParty[i] && !itemsFound[i])
                        {
                            itemsFound[i] = true;
                            objectsRequirementsMet++;
                        }
                    }
                }
            }
            if (objectsRequirementsMet == kObjectsNeededForParty.Length)
            {
                AddBonusPointsToPartyScore(kObjectsOnLotBonus);
            }

            //Add Social Influence
            AddSocialInfluence(this.Host, true);

            //Find socializing score for the party
            mSocializingScore = 0;
            // The reset above stops repeat calls from stacking. Attending influence goes only to
            // guests whose CreatedSim is set.
            foreach (SimDescription guest in this.GuestDescriptions)
            {
                Relationship relationship = Relationship.Get(this.Host.SimDescription, guest, false);
                if (relationship != null)
                {
                    mSocializingScore += relationship.LTR.Liking;
                }

                if (guest.CreatedSim != null)
                {
                    AddSocialInfluence(guest.CreatedSim, false);
                }
            }
            // Base party behaviour runs after this class's checks, rewards and stored total.
            base.OnHappening();
		}

		public override void OnSimGoingHome(Sim sim)
		{
			// Interactions tied to this situation are cleared before the base class handles the
			// departing Sim.
			this.RemoveAllInteractionsFromThisSituation();
			base.OnSimGoingHome(sim);
		}

		public override void OnGuestHasArrived(Sim sim)
		{
			base.OnGuestHasArrived(sim);
		}

		public override Party.PartyType TypeOfParty
		{
			get
			{
				return Party.PartyType.VictoryParty;
			}
		}

		/// <summary>
		/// Returns true for every Sim, so this check blocks nobody.
		/// </summary>
		public static bool CanSimThrowVictoryParty(Sim sim)
		{
			return true;
		}

		/// <summary>
		/// Walks every Sim on the actor's home lot that IsSimValidForLeaving accepts and sends each
		/// one home unless simsToNotSendHome contains it. A null list sends all of them.
		/// </summary>
		public static void MakeEveryoneGoHome(Sim actor, List<Sim> simsToNotSendHome)
		{
			VisitSituation visitSituation;
			foreach (Sim sim in actor.LotHome.GetSims())
			{
				if (SocialCallback.IsSimValidForLeaving(sim))
				{
					if (simsToNotSendHome == null || !simsToNotSendHome.Contains(sim))
					{
						// Visiting guests have their leave reason set to AskedToLeave, and then
						// every chosen Sim is made to run home at its force-push priority.
						visitSituation = VisitSituation.FindVisitSituationInvolvingGuest(sim);
						if (visitSituation != null)
						{
							visitSituation.Reason = VisitSituation.GuestLeaveReason.AskedToLeave;
						}
						Sim.MakeSimGoHome(sim, false, sim.ForcePushPriority(), Sim.WalkStyle.Run, null, null, null);
					}
				}
			}
		}

		/// <summary>
		/// Performs no work after a load.
		/// </summary>
		public static void PostLoadFixup()
		{
		}

		/// <summary>
		/// Shared by GetParams and the static VictoryPartyParams property.
		/// </summary>
		[Tunable]
		[TunableComment("Tunable party parameters")]
		private static PartyParams kVictoryPartyParams = new PartyParams();

        /// <summary>
        /// Names must equal an object's ObjectInstanceName exactly, including case.
        /// </summary>
        [Tunable]
        [TunableComment("Medator Instance Names (comma separated) of the items needed to be on lot to increase party score for this type of party.")]
        private static string[] kObjectsNeededForParty = new string[] { "chair" };

        [Tunable]
        [TunableComment("Party Score increase for having needed items on lot.")]
        private static float kObjectsOnLotBonus = 10f;

        [Tunable]
        [TunableComment("Skill increase for throwing the party (Nerd)")]
        private static float kSkillIncreaseNerd = 10f;

        [Tunable]
        [TunableComment("Skill increase for throwing the party (Socialite)")]
        private static float kSkillIncreaseSocialite = 10f;

        [Tunable]
        [TunableComment("Skill increase for throwing the party (Rebel)")]
        private static float kSkillIncreaseRebel = 10f;

        [Tunable]
        [TunableComment("Skill increase for attending the party (Nerd)")]
        private static float kSkillIncreaseNerdAttending = 10f;

        [Tunable]
        [TunableComment("Skill increase for attending the party (Socialite)")]
        private static float kSkillIncreaseSocialiteAttending = 10f;

        [Tunable]
        [TunableComment("Skill increase for attending the party (Rebel)")]
        private static float kSkillIncreaseRebelAttending = 10f;

        /// <summary>
        /// Multiplies the end-of-party liking total in OnOver, not the gain over the stored total.
        /// </summary>
        [Tunable]
        [TunableComment("Party Score bonus for overall LTR increase with guests from socializing (multiplier)")]
        private static float kSocializingScoreBonusMultiplier = 2f;

	}
}
