/*
 * Runs a masquerade-ball kind of house party that adds two party-score bonuses and influence-skill
 * rewards to the base party. When the party starts, OnHappening checks the lot for the tuned
 * objects and rewards the host and each created guest Sim with influence experience. It also
 * stores the host's total liking toward the guest list in mSocializingScore. OnOver later adds up
 * the same liking again and pays a bonus only if the total rose above that stored value, so
 * OnHappening must run before OnOver for the comparison to mean anything.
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
	public class MasqueradeBall : HouseParty
	{
        /// <summary>
        /// Total of the host's liking toward each listed guest, taken in OnHappening and compared
        /// in OnOver. It stays 0 if OnHappening never ran, and then any positive final total earns
        /// the bonus.
        /// </summary>
        private float mSocializingScore = 0;

		public override PartyParams GetParams()
		{
			return MasqueradeBall.kMasqueradeBallParams;
		}

		public static PartyParams MasqueradeBallParams
		{
			get
			{
				return MasqueradeBall.kMasqueradeBallParams;
			}
		}

        public MasqueradeBall()
        {
        }

		public MasqueradeBall(Lot lot, Sim host, List<SimDescription> guests, OutfitCategories clothingStyle, DateAndTime startTime) : base(lot, host, guests, clothingStyle, startTime)
		{
		}

		/// <summary>
		/// The host's SimDescription is passed as the only argument to the localized GoPrepare
		/// string.
		/// </summary>
		public override string GetPrepareForHousePartyMessage()
		{
			return Localization.LocalizeString("Gameplay/Situations/MasqueradeBall:GoPrepare", new object[] { this.Host.SimDescription });
		}

		public override CommodityKind BeAtHostedSituationMotive(Sim sim)
		{
			return CommodityKind.BeAtMasqueradeBall;
		}

        /// <summary>
        /// Guests with no relationship to the host add nothing. The bonus scales the whole final
        /// total, not the gain. With a stored total of 50 and a final total of 80, the default
        /// multiplier gives 80 * 2 = 160 points, while a final total of 50 or less gives nothing.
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
        /// Hosting and attending each have their own tunable for each of the three influence
        /// skills, so the two roles can be rewarded differently. All six default to 10.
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
            // itemsFound counts each required name at most once, so several matching objects for
            // one entry still add only 1. The count reaches the array length only when every entry
            // has a match. An empty list gives 0 == 0 and grants the bonus with no objects at all.
            bool[] itemsFound = new bool[kObjectsNeededForParty.Length];
            GameObject[] objectArray = this.Lot.GetObjects<GameObject>();
            foreach (GameObject objectFound in objectArray)
            {
                if (objectFound != null)
                {
                    // The inner loop runs over every entry, so if a name appears twice in the
                    // list, one matching object marks both.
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
            // Because the total is reset first, calling OnHappening again does not add onto an old
            // total. The same loop gives attending influence, but only to guests with a created
            // Sim; a guest who exists only as a description gets none.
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

            // The base party logic runs only after the lot check, the rewards and the stored
            // total.
            base.OnHappening();
		}

		public override void OnSimGoingHome(Sim sim)
		{
			// Interactions that belong to this situation are removed before the base going-home
			// handling for the Sim.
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
				return Party.PartyType.MasqueradeBall;
			}
		}

		/// <summary>
		/// Always returns true, so this check bars no Sim from throwing the party.
		/// </summary>
		public static bool CanSimThrowMasqueradeBall(Sim sim)
		{
			return true;
		}

		/// <summary>
		/// Sends home each Sim on the actor's home lot that passes IsSimValidForLeaving, except
		/// those listed in simsToNotSendHome. A null list exempts nobody.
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
						// A guest's visit is marked AskedToLeave before the Sim is ordered home,
						// running, at the Sim's force-push priority.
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
		/// Does nothing after load.
		/// </summary>
		public static void PostLoadFixup()
		{
		}

		/// <summary>
		/// Returned by both GetParams and MasqueradeBallParams.
		/// </summary>
		[Tunable]
		[TunableComment("Tunable party parameters")]
		private static PartyParams kMasqueradeBallParams = new PartyParams();

        /// <summary>
        /// Each entry is compared with ObjectInstanceName by exact, case-sensitive string equality.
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
        /// Applied in OnOver to the final liking total, not to its increase over the stored total.
        /// </summary>
        [Tunable]
        [TunableComment("Party Score bonus for overall LTR increase with guests from socializing (multiplier)")]
        private static float kSocializingScoreBonusMultiplier = 2f;
	}
}
