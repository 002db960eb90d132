/*
 * A career for adult Sims that requires a minimum socialite influence unlock level to join, counts
 * two kinds of agent actions, keeps those counts across saves, reports cash earned after each
 * shift and gives a sculpture on promotion. Interactions call OnContractNegotiated and
 * OnAnalyzeStatistics, which each send an event and then raise a counter. ExportContent and
 * ImportContent write and read the two counters under matching keys. The nested metric scores job
 * performance from the owner's social networking skill level.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using static Sims3.SimIFace.Simulator;
using Sims3.UI;
using Sims3.UI.Dialogs;
using static Sims3.UI.StyledNotification;
using Sims3.Gameplay.CAS;
namespace Sims3.Gameplay.Careers
{
	public class SportsAgentCareer : Career
	{
		[Tunable]
		[TunableComment("Range: 0-5.  Description: Unlock level of the InfluenceSkillSocialite required to join this career.")]
		private static uint kSocialiteUnlockLevelRequiredToJoin = 5u;

		[Tunable]
		[TunableComment("How much exp to give for writing a sports book.")]
		public static float kExpBoostForBookWriting = 200f;

		private const uint kHashNumberOfContractsNegotiated = 919952654u;

		private const uint kHashNumberOfAnalyzeStatistics = 2521653698u;

		private int mNumberOfContractsNegotiated;

		private int mNumberOfAnalyzeStatistics;

		public int NumberOfContractsNegotiated
		{
			get
			{
				return mNumberOfContractsNegotiated;
			}
		}

		public int NumberOfAnalyzeStatistics
		{
			get
			{
				return mNumberOfAnalyzeStatistics;
			}
		}

		public SportsAgentCareer()
		{
		}

		public SportsAgentCareer(XmlDbRow myRow, XmlDbTable levelTable, XmlDbTable eventDataTable)
			: base(myRow, levelTable, eventDataTable)
		{
		}

		protected override bool ExportContent(IPropertyStreamWriter writer)
		{
			// These keys must equal those read in ImportContent, or the saved counts come back as
			// zero.
			writer.WriteInt32(919952654u, mNumberOfContractsNegotiated);
			writer.WriteInt32(2521653698u, mNumberOfAnalyzeStatistics);
			return true;
		}

		protected override bool ImportContent(IPropertyStreamReader reader)
		{
			// An absent key gives the default of 0, so a stream without these entries starts both
			// counters at zero.
			reader.ReadInt32(919952654u, out mNumberOfContractsNegotiated, 0);
			reader.ReadInt32(2521653698u, out mNumberOfAnalyzeStatistics, 0);
			return true;
		}

		public void OnContractNegotiated(Sim actor, Sim target)
		{
			// The counter has no upper bound and is only changed here, so each call counts exactly
			// one negotiation.
			EventTracker.SendEvent(EventTypeId.kNegotiateContract, actor, target);
			mNumberOfContractsNegotiated++;
		}

		public void OnAnalyzeStatistics(Sim actor, Sim target)
		{
			EventTracker.SendEvent(EventTypeId.kAnalyzeStatistics, actor, target);
			mNumberOfAnalyzeStatistics++;
		}

		/// <summary>
		/// Tries the owner's own inventory first, then the household's shared inventory, and
		/// destroys the new object if neither accepts it. The notice appears only when the owner is
		/// selectable.
		/// </summary>
		private void CreateRewardObjectAndAddToOwnerInventory(string medatorName, ProductVersion version)
		{
			Sim ownerSim = OwnerSim;
			GameObject gameObject = GlobalFunctions.CreateObjectOutOfWorld(medatorName, version, null, null) as GameObject;
			if (ownerSim.Inventory.TryToAdd(gameObject))
			{
				string text = Localization.LocalizeString(ownerSim.IsFemale, "Careers/SportsAgent:RewardObjectOwnerInventory",
					new object[1] { ownerSim });
				ownerSim.ShowTNSIfSelectable(text, NotificationStyle.kSystemMessage);
			}
			else if (ownerSim.Household != null && ownerSim.Household.SharedFamilyInventory.Inventory.TryToAdd(gameObject))
			{
				string text2 = Localization.LocalizeString(ownerSim.IsFemale, "Careers/SportsAgent:RewardObjectHouseholdInventory", new object[1] { ownerSim });
				ownerSim.ShowTNSIfSelectable(text2, NotificationStyle.kSystemMessage);
			}
			else
			{
				gameObject.Destroy();
			}
		}

		public override void FinishWorking()
		{
			base.FinishWorking();
			// The event is sent only when the owner has an instantiated Sim, and it carries
			// TotalCashEarned as its value.
			if (base.OwnerDescription.CreatedSim != null)
			{
				EventTracker.SendEvent(new IncrementalEvent(EventTypeId.kEarnedMoneyAsSportsAgent, base.OwnerDescription.CreatedSim, null, TotalCashEarned));
			}
		}

		/// <summary>
		/// This override and the four after it only call the Career base, so behaviour for these
		/// steps comes entirely from the base class.
		/// </summary>
		public override bool IsMissingWork()
		{
			return base.IsMissingWork();
		}

		public override void OnStartup()
		{
			base.OnStartup();
		}

		public override void OnDispose()
		{
			base.OnDispose();
		}

		protected override void SetLevel(CareerLevel level)
		{
			base.SetLevel(level);
		}

		protected override void OnPromoteDemote(CareerLevel oldLevel, CareerLevel newLevel)
		{
			base.OnPromoteDemote(oldLevel, newLevel);
		}

		protected override void LeaveJobNow(LeaveJobReason reason)
		{
			base.LeaveJobNow(reason);
		}

		public override bool CanAcceptCareer(ObjectGuid simGuid, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// If no Sim matches the guid, the age and skill checks are skipped and only the base
			// class decides.
			Sim sim = GameObject.GetObject<Sim>(simGuid);
			if (sim != null)
			{
				if (sim.SimDescription.TeenOrBelow)
				{
					greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeCareerString(sim.IsFemale, "TooYoungForCareer"));
					return false;
				}
				// Without a skill manager the socialite requirement is not checked.
				if (sim.SkillManager != null)
				{
					InfluenceSkillSocialite skill = sim.SkillManager.GetSkill<InfluenceSkillSocialite>(SkillNames.InfluenceSocialite);
					// A missing skill counts as a failure; for example, unlock level 4 against the
					// default of 5 greys out the option with the socialite tooltip.
					if (skill == null || skill.CurrentUnlockLevel < kSocialiteUnlockLevelRequiredToJoin)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeCareerString(sim.IsFemale, "UnavailableSocialiteUnlock"));
						return false;
					}
				}
			}
			return base.CanAcceptCareer(simGuid, ref greyedOutTooltipCallback);
		}

		protected override void GivePromotionRewardObjects(CareerLevel newLevel)
		{
			string promotionRewardData = newLevel.PromotionRewardData;
			if (string.IsNullOrEmpty(promotionRewardData))
			{
				return;
			}
			string text = promotionRewardData;
			// Only this exact reward string produces an object; any other non-empty value gives
			// nothing.
			if (!(text == "sculptureRewardSportsAgent"))
			{
				return;
			}
			CreateRewardObjectAndAddToOwnerInventory("sculptureRewardSportsAgent", ProductVersion.EP9);
		}

		public class MetricSocialNetworking : PerfMetric
		{
			public MetricSocialNetworking(XmlDbRow row, int metricNumber)
				: base(row, metricNumber)
			{
			}

			/// <summary>
			/// Returns the owner's social networking skill level, or 0 when there is no owner
			/// description or the skill has not been learned.
			/// </summary>
			protected override float FindMetricValue(Career career)
			{
				CAS.SimDescription ownerDescription = career.OwnerDescription;
				if (ownerDescription != null)
				{
					Skill skill = ownerDescription.SkillManager.GetSkill<Skill>(SkillNames.SocialNetworking);
					if (skill != null)
					{
						return skill.SkillLevel;
					}
				}
				return 0f;
			}

			public override string MetricTitle(Career career)
			{
				// The title and description are localized by the owner's gender.
				return Localization.LocalizeString(career.OwnerDescription.IsFemale, "Gameplay/Careers/Metrics:TitleSocialNetworkingSkill");
			}

			public override string MetricDescription(Career career)
			{
				return Localization.LocalizeString(career.OwnerDescription.IsFemale, "Gameplay/Careers/Metrics:DescriptionSocialNetworkingSkill");
			}
		}
	}
}
