/*
 * Runs a video game LAN house party that scores on objects and relationships. On happening it adds
 * a bonus when the lot has at least two game systems and two televisions, rewards influence skill
 * to the host and to each guest who has a created sim, and records the sum of the host's Liking
 * toward the guests. On over it sums Liking again and adds a score bonus if the total rose.
 * MakeEveryoneGoHome sends valid visitors on the actor's home lot home, except those listed.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.UI;

using Sims3.SimIFace.CAS;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Situations
{
	public class VideoGameLANParty : HouseParty
	{
		/// <summary>
		/// Baseline Liking sum recorded in OnHappening and compared against in OnOver.
		/// </summary>
		private float mSocializingScore = 0f;

		[Tunable]
		[TunableComment("Tunable party parameters")]
		private static PartyParams kVideoGameLANPartyParams = new PartyParams();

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

		[Tunable]
		[TunableComment("Party Score bonus for overall LTR increase with guests from socializing (multiplier)")]
		private static float kSocializingScoreBonusMultiplier = 2f;

		/// <summary>
		/// Only read by NumberOfStationsNeededForParty; OnHappening uses its own threshold of 2
		/// systems and 2 televisions.
		/// </summary>
		[Tunable]
		[TunableComment("Number of stations needed for LAN party to be held (1 station = 1 console, 1 tv, 2 chairs)")]
		private static int kNumberLANstations = 2;

		public override PartyParams GetParams()
		{
			return kVideoGameLANPartyParams;
		}

		public static PartyParams VideoGameLANPartyParams
		{
			get
			{
				return kVideoGameLANPartyParams;
			}
		}

		public VideoGameLANParty()
		{ }

		public VideoGameLANParty(Lot lot, Sim host,
			List<SimDescription> guests, OutfitCategories clothingStyle,
			DateAndTime startTime)
			: base(lot, host, guests, clothingStyle, startTime)
		{
		}

		public override string GetPrepareForHousePartyMessage()
		{
			return Localization.LocalizeString("Gameplay/Situations/VideoGameLANParty:GoPrepare", new object[] { Host.SimDescription });
		}

		public override CommodityKind BeAtHostedSituationMotive(Sim sim)
		{
			return CommodityKind.BeAtVideoGameLANParty;
		}

		/// <summary>
		/// Guests with no relationship to the host add nothing to either sum.
		/// </summary>
		public override void OnOver()
		{
			//bonus for LTRs getting better while at this party
			float sumScore = 0f;
			foreach (SimDescription guest in this.GuestDescriptions)
			{
				Relationship rel = Relationship.Get(Host.SimDescription, guest, false);

				if (rel != null)
				{
					sumScore += rel.LTR.Liking;
				}
			}

			if (sumScore > mSocializingScore)
			{
				// The bonus uses the whole final sum, not the gain. Example: baseline 30 and end
				// 40 with multiplier 2 give 80 points; an end of 30 or less gives none.
				float numBonusPoints = sumScore * kSocializingScoreBonusMultiplier;
				AddBonusPointsToPartyScore(numBonusPoints);
			}
		}

		public static int NumberOfStationsNeededForParty()
		{
			return kNumberLANstations;
		}

		/// <summary>
		/// The host flag chooses between the throwing and attending experience tunables for all
		/// three influence skills.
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

		public override void OnHappening()
		{
			uint objCount = Queries.CountObjects<IVideoGameSystem>(Lot);
			uint tvCount = Queries.CountObjects<ITelevision>(Lot);
			// Both counts must reach 2. Example: 3 systems and 2 televisions give 10 × 5 = 50
			// points, while 2 systems and 1 television give none.
			if (objCount >= 2 && tvCount >= 2)
			{
				AddBonusPointsToPartyScore(kObjectsOnLotBonus * (objCount + tvCount));
			}

			AddSocialInfluence(Host, true);

			// Reset before summing so the baseline reflects only this happening.
			mSocializingScore = 0f;

			//score equals the sum of LTRs host has with guests
			foreach (SimDescription guest in this.GuestDescriptions)
			{
				Relationship rel = Relationship.Get(Host.SimDescription, guest, false);

				if (rel != null)
				{
					mSocializingScore += rel.LTR.Liking;
				}

				// Guests without a created sim still count toward the Liking sum but receive no
				// influence.
				if (guest.CreatedSim != null)
				{
					AddSocialInfluence(guest.CreatedSim, false);
				}
			}

			// The base happening logic runs only after the scoring and rewards above.
			base.OnHappening();
		}

		public override void OnSimGoingHome(Sim sim)
		{
			// The situation's interactions are removed before the base going-home handling.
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
				return Party.PartyType.VideoGameLan;
			}
		}

		/// <summary>
		/// Every sim is allowed to throw the party.
		/// </summary>
		public static bool CanSimThrowVideoGameLANParty(Sim sim)
		{
			return true;
		}

		// Send Guest(s) Home after requested to leave
		public static void MakeEveryoneGoHome(Sim actor, List<Sim> simsToNotSendHome)
		{
			// Sims on the actor's home lot are sent home when they pass IsSimValidForLeaving and
			// are not in simsToNotSendHome; a null list excludes nobody.
			foreach (Sim visitor in actor.LotHome.GetSims())
			{
				if (SocialCallback.IsSimValidForLeaving(visitor))
				{
					if (simsToNotSendHome == null || !simsToNotSendHome.Contains(visitor))
					{
						VisitSituation visitSit = VisitSituation.FindVisitSituationInvolvingGuest(visitor);
						if (visitSit != null)
						{
							// Marks the visit as ended by request before the sim is made to run
							// home.
							visitSit.Reason = VisitSituation.GuestLeaveReason.AskedToLeave;
						}
						Sim.MakeSimGoHome(visitor, false, visitor.ForcePushPriority(), Sim.WalkStyle.Run);
					}
				}
			}
		}

		public static void PostLoadFixup()
		{
		}
	}
}
