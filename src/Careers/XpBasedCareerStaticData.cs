/*
 * Builds up static career data in layers through constructors alone; nothing is computed.
 * XpBasedCareerStaticData adds display icons, localization keys, responsibility lists and an XP
 * multiplier limit on top of the occupation lookup tables. ActiveCareerStaticData adds capability
 * flags, socialization and retirement keys, a pay value and a work icon. Each constructor passes
 * the shared dictionaries down to its base and stores the rest. SkillContribution holds two
 * per-skill float arrays whose lengths come from the occupation and skill level maxima.
 */
using System;
using System.Collections.Generic;

using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.ActiveCareer;

using Sims3.SimIFace;
using Sims3.SimIFace.CAS;


namespace Sims3.Gameplay.Careers
{
	/// <summary>
	/// This class handles the Metadata-driven static data which defines the limited xp career.
	/// </summary>
	public class XpBasedCareerStaticData : OccupationStaticData
	{
		#region Attributes

		public readonly int HighestLevel;
		public readonly string SpeechBalloonIcon;
		public readonly string HeadlineIcon;
		public readonly string DreamsAndPromisesIcon;
		public readonly string CareerDescriptionLocalizationKey;
		public readonly string CareerOfferLocalizationKey;
		/// <summary>
		/// These three lists are stored by reference. Readonly stops reassignment, not edits to the
		/// list contents.
		/// </summary>
		public readonly List<string> CareerResponsibilityLocalizationKeys;
		public readonly List<string> CareerResponsibilityShortLocalizationKeys;
		public readonly List<string> CareerResponsibilityIcons;
		public readonly float XpGainMultiplierFromSkillContributionMax;
		/// <summary>
		/// Unlike the other fields, this is neither readonly nor set by a constructor, so it stays
		/// null until some other code assigns it.
		/// </summary>
		public Sims3.Gameplay.ActiveCareer.SkillContribution[] SkillContributions;

		#endregion Attributes

		#region Constructors

		/// <summary>
		/// The constructor is internal, so only code in the same assembly can build this type
		/// directly. The base constructor takes the maps in job, task, level, trackedAs order,
		/// which differs from this parameter list, and the base call reorders them.
		/// </summary>
		internal XpBasedCareerStaticData(int highestLevel,
										string speechBalloonIcon,
										string headlineIcon,
										string dreamsAndPromisesIcon,
										string careerDescriptionLocalizationKey,
										string careerOfferLocalizationKey,
										List<string> careerResponsibilityLocalizationKeys,
										List<string> careerResponsibilityShortLocalizationKeys,
										List<string> careerResponsibilityIcons,
										float xpGainMultiplierContributionMax,
										Dictionary<int, OccupationLevelStaticData> levelStaticDataMap,
										Dictionary<uint, JobStaticData> jobStaticDataMap,
										Dictionary<uint, TaskStaticData> taskStaticDataMap,
										Dictionary<string, TrackedAsStaticData> trackedAsStaticDataMap)
			: base(jobStaticDataMap, taskStaticDataMap, levelStaticDataMap, trackedAsStaticDataMap)
		{
			HighestLevel = highestLevel;
			SpeechBalloonIcon = speechBalloonIcon;
			HeadlineIcon = headlineIcon;
			DreamsAndPromisesIcon = dreamsAndPromisesIcon;
			CareerDescriptionLocalizationKey = careerDescriptionLocalizationKey;
			CareerOfferLocalizationKey = careerOfferLocalizationKey;
			CareerResponsibilityLocalizationKeys = careerResponsibilityLocalizationKeys;
			CareerResponsibilityShortLocalizationKeys = careerResponsibilityShortLocalizationKeys;
			CareerResponsibilityIcons = careerResponsibilityIcons;
			XpGainMultiplierFromSkillContributionMax = xpGainMultiplierContributionMax;
		}
		#endregion Constructors
	}
}


namespace Sims3.Gameplay.ActiveCareer
{
	/// <summary>
	/// This TunableClass defines the static data for an Limited XP career.
	/// </summary>
	public class ActiveCareerStaticData : Sims3.Gameplay.Careers.XpBasedCareerStaticData
	{
		#region Attributes

		/// <summary>
		/// CASAgeGenderFlags is a flags value, so one field can hold several ages at once.
		/// </summary>
		internal readonly CASAgeGenderFlags ValidAges;
		internal readonly bool CanSolicitCustomers;
		internal readonly bool CanSolicitJobs;
		internal readonly bool UsesJobTracker;
		internal readonly bool CanJoinCareerFromComputerOrNewspaper;
		internal readonly bool HasEmployer;
		internal readonly bool CanRetire;
		internal readonly bool HasOpenHours;
		internal readonly float OvermaxPercentagePayIncrease;
		internal readonly string CareerSocializationTopLevelLocalizationKey;
		internal readonly string CareerSocializationAssessNeedsLocalizationKey;
		internal readonly string CareerSocializationSolicitJobLocalizationKey;
		internal readonly string RetirementTextLocalizationKey;
		internal readonly string WorkIcon;

		#endregion Attributes

		#region Constructors

		/// <summary>
		/// Construct one of these, please.
		/// </summary>
		public ActiveCareerStaticData(
			CASAgeGenderFlags ages, 
			bool bCanSolicitCustomers, 
			bool bCanSolicitJobs,
			bool bUsesJobTracker,
			bool bCanJoinCareerFromComputerOrNewspaper,
			bool bHasEmployer,
			bool bCanRetire,
			bool bHasOpenHours,
			int highestLevel,
			float overmaxPercentagePayIncrease,
			String speechBalloonIcon,
			string headlineIcon,
			string workIcon,
			string dreamsAndPromisesIcon,
			string careerSocializationTopLevelLocalizationKey,
			string careerSocializationAssessNeedsLocalizationKey,
			string careerSocializationSolicitJobLocalizationKey,
			string careerDescriptionLocalizationKey,
			string careerOfferLocalizationKey,
			string retirementTextLocalizationKey,
			List<string> careerResponsibilityLocalizationKeys,
			List<string> careerResponsibilityShortLocalizationKeys,
			List<string> careerResponsibilityIcons,
			float xpGainMultiplierContributionMax,
			Dictionary<int, OccupationLevelStaticData> levelStaticDataMap,
			Dictionary<uint, JobStaticData> jobStaticDataMap,
			Dictionary<uint, TaskStaticData> taskStaticDataMap,
			Dictionary<string, TrackedAsStaticData> trackedAsMappingsStaticDataMap)
			: base(highestLevel,speechBalloonIcon,headlineIcon,dreamsAndPromisesIcon,careerDescriptionLocalizationKey,careerOfferLocalizationKey,careerResponsibilityLocalizationKeys,careerResponsibilityShortLocalizationKeys,careerResponsibilityIcons,xpGainMultiplierContributionMax,levelStaticDataMap,jobStaticDataMap,taskStaticDataMap,trackedAsMappingsStaticDataMap)
		{
			// The positional parameter order must match callers exactly. For example, workIcon
			// sits between headlineIcon and dreamsAndPromisesIcon in the list, yet it is stored
			// last and not passed to the base.
			ValidAges = ages;
			CanSolicitCustomers = bCanSolicitCustomers;
			CanSolicitJobs = bCanSolicitJobs;
			UsesJobTracker = bUsesJobTracker;
			CanJoinCareerFromComputerOrNewspaper = bCanJoinCareerFromComputerOrNewspaper;
			HasEmployer = bHasEmployer;
			CanRetire = bCanRetire;
			HasOpenHours = bHasOpenHours;
			OvermaxPercentagePayIncrease = overmaxPercentagePayIncrease;
			CareerSocializationTopLevelLocalizationKey = careerSocializationTopLevelLocalizationKey;
			CareerSocializationAssessNeedsLocalizationKey = careerSocializationAssessNeedsLocalizationKey;
			CareerSocializationSolicitJobLocalizationKey = careerSocializationSolicitJobLocalizationKey;
			RetirementTextLocalizationKey = retirementTextLocalizationKey;
			WorkIcon = workIcon;
		}

		#endregion Constructors
	}


	[Persistable(false)]
	public class SkillContribution
	{
		internal SkillNames SkillName;
		internal float[] SkillPointToXp;
		internal float[] XpMultiplierContribution;

		/// <summary>
		/// SkillPointToXp has maxOccupationLevel slots (0 to max−1), and XpMultiplierContribution
		/// has maxSkillLevel+1 slots (0 to max inclusive). With both maxima at 10, that gives 10
		/// and 11 zero-filled floats. A negative length makes array creation throw
		/// OverflowException.
		/// </summary>
		internal SkillContribution(SkillNames skillName, int maxOccupationLevel, int maxSkillLevel)
		{
			this.SkillName = skillName;
			SkillPointToXp = new float[maxOccupationLevel];
			XpMultiplierContribution = new float[maxSkillLevel+1];
		}
	}
}
