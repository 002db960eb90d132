/*
 * Builds the static data for every active career and plain occupation from three spreadsheets, and
 * gives active careers their shared runtime behaviour. Parsing groups raw rows by career and turns
 * the jobs, tasks and tracked-as sheets into per-career dictionaries. It then creates each active
 * career through reflection, stores its static data in Occupation.sOccupationStaticDataMap and
 * registers it with CareerManager; skill contributions, careers with no active-career class and
 * inappropriate-action data are layered on afterwards, in that order. At runtime the instance
 * members read that map for the current level to get work times (with separate downtown values),
 * work-day and weekly-stipend alarms, pension earnings, per-day customer assessments and uniform
 * resource keys. The static map and sTemporaryJobMap are the state shared between parsing steps,
 * and the whole parse runs only while the map is still null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.ActiveCareer
{
    /// <summary>
    /// Base for careers whose level, job and task data come from the spreadsheets parsed below. A
    /// concrete subclass is named in the FullClassName column and needs a public constructor taking
    /// OccupationNames, because parsing builds each career by invoking exactly that constructor. It
    /// must also implement IsActiveCareerAvailable.
    /// </summary>
    public abstract class ActiveCareer : XpBasedCareer
    {
        /// <summary>
        /// Job map of the one occupation whose parent-job tasks are being resolved at the end of
        /// GenerateOccupationToJobStaticDataMap. GetTasks looks parents up only here, so the map is
        /// set before that loop and reset to null after it; while it is null, GetTasks returns an
        /// empty list for every job.
        /// </summary>
        static Dictionary<uint, JobStaticData> sTemporaryJobMap = null;

        public bool AutoPushPerformJobOnAcquire;
        public bool AutoPushPerformJob;

        /// <summary>
        /// Per-work-day record of which sims have been assessed, keyed by SimDescriptionId, with
        /// the assessment's success as the value. AssessSim creates it on first use. It is dropped
        /// at the end of each work day and when the job is left, so HasSimBeenAssessed reports
        /// false again after either.
        /// </summary>
        PairedListDictionary<ulong, bool> mSimsAssessed;
        /// <summary>
        /// Running total of pay counted toward the pension. PayOwnerSim adds to it only for pay
        /// types listed in kPayTypesThatCountTowardsPensionEarnings, and PensionAmount divides it
        /// by the days employed.
        /// </summary>
        int mLifetimeEarningsForPensionCalculation;

        public ActiveCareer()
        {
        }

        /// <summary>
        /// Signature looked up through reflection during parsing: the career value from the
        /// ActiveCareers row is the single argument passed to it, so subclasses keep a constructor
        /// of this exact shape.
        /// </summary>
        public ActiveCareer(OccupationNames guid)
            : base(guid)
        {
        }

        #region Constants
        /// <summary>
        /// Spreadsheet names passed to XmlDbData.ReadData. All three, and every tab named further
        /// down, must load; otherwise the public parse returns without building anything.
        /// </summary>
        const string kActiveCareerSpreadsheet = "ActiveCareers";
        const string kJobsAndTasksSpreadsheet = "JobsAndTasks";
        const string kOccupationLevelJobsSpreadsheet = "OccupationLevelsAndJobs";

        /// <summary>
        /// Localization key prefixes. Keys are built by plain concatenation with a cell value, so a
        /// Title cell of Foo becomes Gameplay/Excel/ActiveCareers/CareerLevels:Foo.
        /// </summary>
        public const string kLocalizationPathActiveCareerLevels = "Gameplay/Excel/ActiveCareers/CareerLevels:";
        const string kLocalizationPathActiveCareers = "Gameplay/Excel/ActiveCareers/ActiveCareers:";
        const string kLocalizationPathCaughtForInappropriateActionsTns = "Gameplay/Excel/ActiveCareers/InappropriateActions:";
        /// <summary>
        /// The fired-for-inappropriate-behaviour key points into the OccupationLevelsAndJobs
        /// occupations path, unlike the scolding key above, which uses the ActiveCareers
        /// InappropriateActions path.
        /// </summary>
        const string kLocalizationPathFireForInappropriateActionsTns = "Gameplay/Excel/OccupationLevelsAndJobs/Occupations:";

        /// <summary>
        /// First part of a uniform resource name. The full name is this prefix, then a gender
        /// letter from kActiveCareerUniformPrefixGender, then an age prefix from
        /// kActiveCareerUniformPrefixAges, then the level's base name.
        /// </summary>
        const string kActiveCareerUniformPrefix = "activeCareer_";

        const string kOccupationLevelJobsTabName = "Jobs";

        const string kOccupationsTabName = "Occupations";
        const string kOccupationColumnName = "Occupation";
        const string kOccupationTextFiredForInappropriateBehavior = "Inappropriate_Text";

        /// <summary>
        /// Active Career attributes.
        /// </summary>
        const string kActiveCareerSkuName = "SKU";
        /// <summary>
        /// Columns of the ActiveCareers tab. Boolean columns count as true only when the cell is
        /// exactly the lowercase string x; anything else, including an empty cell, is false.
        /// </summary>
        const string kActiveCareerTabName = "ActiveCareers";
        const string kActiveCareerColumnName = "ActiveCareer";
        const string kActiveCareerAgeFlags = "AgeFlags";
        const string kActiveCareerSolicitCustomers = "Can_Solicit_Customers";
        const string kActiveCareerSoclicitJobs = "Can_Solicit_Job";
        const string kActiveCareerUsesJobTracker = "Can_Use_Job_Tracker";
        const string kActiveCareerJoinCareerUsingInteractions = "Can_Join_Career_Using_Gameplay_Interactions";
        const string kActiveCareerEmployer = "Has_Employer";
        const string kActiveCareerCanRetire = "Can_Retire";
        const string kActiveCareerHasOpenHours = "Has_Open_Hours";
        const string kActiveCareerOvermaxPercentage = "Overmax_Percent_Pay_Increase";
        const string kActiveCareerSpeechBalloon = "Speech_Balloon_Image";
        const string kActiveCareerHeadlineIcon = "Headline_Icon";
        const string kActiveCareerWorkIcon = "Work_Icon";
        const string kActiveCareerDreamsAndPromisesIcon = "Wishes_Icon";
        const string kActiveCareerXpGainMultiplierContributionMax = "XP_Gain_Multiplier_Contribution_Max";
        const string kActiveCareerSocializationTextTopLevel = "SocializationTopLevel_Text";
        const string kActiveCareerSocializationTextAssessNeeds = "AssessNeeds_Text";
        const string kActiveCareerSocializationTextSolicitJob = "SolicitJob_Text";
        const string kActiveCareerTextDescription = "Description_Text";
        const string kActiveCareerTextOffer = "Offer_Text";
        const string kActiveCareerTextRetirement = "Retirement_Text";
        const string kActiveCareerHighestLevel = "Highest_Level";

        /// <summary>
        /// This is the name of the class that contains the implementation unique to this Active Career. It doesn't have to
        /// literally be the classname. In the case that there is code collisions from trying to read each code only type we 
        /// can use a Custom name.
        /// </summary>
        const string kActiveCareerClassName = "FullClassName";
        /// <summary>
        /// Upper bound on the numbered responsibility columns (suffixes 1 to 4) read per career.
        /// Reading stops at the first empty column, so entries after a gap are never seen.
        /// </summary>
        const int kActiveCareerNumberOfResponsibilities = 4;

        /// <summary>
        /// Skills contributions attribute.
        /// </summary>
        const string kSkillContributionTabName = "SkillContributions";
        /// <summary>
        /// Columns of the SkillContributions tab. Each row sets one skill's values for one
        /// occupation level and one skill level.
        /// </summary>
        const string kSkillContributionOccupationName = "Occupation";
        const string kSkillContributionSkillName = "Skill";
        const string kSkillContributionSkillLevel = "Skill_Level";
        const string kSkillContributionOccupationLevel = "Occupation_Level";
        const string kSkillContributionSkillGainToXp = "SkillGain_To_XP";
        const string kSkillContributionXpGainMultiplierContribution = "XP_Gain_Multiplier_Contribution";

        /// <summary>
        /// Career level attributes.
        /// </summary>
        const string kCareerLevelTabName = "CareerLevels";
        /// <summary>
        /// Columns of the CareerLevels tab. Level is also matched against the Level column of the
        /// OccupationLevelsAndJobs Jobs tab, which joins each career level to its random-job row.
        /// </summary>
        const string kCareerLevel = "Level";
        const string kCareerLevelTitle = "Title";
        const string kCareerLevelStipend = "Stipend";              // Xml Unit: Simoleons
        const string kCareerLevelTaskCashMultipler = "Task_Cash_Multiplier";  // Multiplier for cash when task is converted to money
        /// <summary>
        /// When these cells are missing, parsing uses 1 for the low end and 100 for the high end.
        /// </summary>
        const string kCareerLevelJobXpLowEnd = "Job_XP_Low_End";        
        const string kCareerLevelJobXpHighEnd = "Job_XP_High_End";
        const string kCareerLevelPerfectJobXp = "Daily_Perfect_Job_Bonus_XP";
        const string kCareerLevelGoalXp = "Goal_XP";               // Xml Unit: Experience Points (XP)
        /// <summary>
        /// The random-job columns are read from the OccupationLevelsAndJobs row for the level, not
        /// from the CareerLevels row. Each job or count list and its Tickets list are parallel
        /// comma-separated lists of equal length.
        /// </summary>
        const string kCareerLevelRandomJob = "Random_Job";
        const string kCareerLevelRandomJobTickets = "Random_Job_Tickets";
        const string kCareerLevelRandomJobSpawnCounts = "Num_Random_Job_Spawn_Per_Day";
        const string kCareerLevelRandomJobSpawnCountTickets = "Num_Random_Job_Spawn_Per_Day_Tickets";
        const string kCareerLevelRandomJobCooldownDays = "Random_Spawn_Job_Cooldown_Day";
        const string kCareerLevelRandomJobTurnRecurringChance = "Chance_Success_With_Random_Turns_Regular";
        const string kCareerLevelRandomJobSpawnDurationFromStart = "Random_Job_Spawn_Duration_From_Start_Time";
        const string kCareerLevelRandomJobSpawnDurationCap = "Random_Job_Spawn_Duration_Cap";
        const string kCareerLevelRequiredInOffice = "Required_In_Office";
        const string kCareerLevelReward = "Reward";      // String
        const string kCareerLevelRewardText = "Reward_Text";      // String
        const string kCareerLevelDaysToWork = "Days_To_Work";
        /// <summary>
        /// Sim hours on a 24-hour clock. Each time has a downtown counterpart that replaces it
        /// whenever the current world is downtown.
        /// </summary>
        const string kCareerLevelWakeupTime = "Wakeup_Time"; // Xml Unit: Sim Hours
        const string kCareerLevelStartTime = "Start_Time"; // Xml Unit: Sim Hours
        const string kCareerLevelDayLength = "Day_Length"; // Xml Unit: Sim Hours
        const string kCareerLevelDowntownWakeupTime = "Downtown_Wakeup_Time";   // Xml Unit: Sim Hours
        const string kCareerLevelDowntownStartTime = "Downtown_Start_Time";     // Xml Unit: Sim Hours
        const string kCareerLevelDowntownDayLength = "Downtown_Day_Length";     // Xml Unit: Sim Hours
        const string kCareerLevelDescription = "Description";
        const string kCareerLevelUniform = "Uniform";
        const string kJobNotificationType = "Job_Notification_Type";

        /// <summary>
        /// Job attributes.
        /// </summary>
        const string kJobTabName = "Jobs";
        /// <summary>
        /// Columns of the Jobs tab. A row with a value in the ActiveCareer column starts a new job.
        /// Following rows with that column empty continue the job, and each may add one more parent
        /// and one more task.
        /// </summary>
        const string kJobId = "Job_Id";
        const string kJobTitle = "Job_Title";
        const string kJobHoursAvailable = "Hours_Available";
        const string kJobDaysAvailable = "Days_Available";
        const string kJobStartTime = "Start_Time";
        const string kJobBudget = "Budget";        
        const string kJobPayoutCash = "Payout_Cash";
        const string kJobPayoutXp = "Payout_XP";
        /// <summary>
        /// Holds a single JobId per row, so a job with several parents lists them on continuation
        /// rows. Parent tasks are placed ahead of the job's own tasks.
        /// </summary>
        const string kJobParents = "Parent_Job_Ids";
        const string kJobTask = "Task_Id";
        const string kJobTaskLowerBound = "Task_Lower_Bound";
        const string kJobTaskUpperBound = "Task_Upper_Bound";
        const string kJobMapTagText = "Map_Tag_Text";
        const string kJobMapTagIcon = "Map_Tag_Icon";
        const string kJobMapTagShowInOffHours = "Show_Map_Tag_In_Off_Hours";
        /// <summary>
        /// Names a JobDestinaitonType. Destination_Arguments is then read according to that type:
        /// commercial lot subtypes, a rabbit hole type with minimum and maximum durations, or a
        /// list of rabbit hole types.
        /// </summary>
        const string kJobValidDestination = "Valid_Destination";
        const string kJobDestinationArguments = "Destination_Arguments";
        const string kJobInteractionName = "Job_InteractionName";
        const string kJobIntroductionKey = "Job_IntroductionKey";
        const string kJobIntroductionWithSimKey = "Job_IntroductionWithSimKey";
        const string kJobCompletionTNS = "Job_CompletionTNS";
        const string kMusicClipName = "Music";

        /// <summary>
        /// Task attributes.
        /// </summary>
        const string kTaskTabName = "Tasks";
        /// <summary>
        /// Columns of the Tasks tab. Tasks are keyed per occupation by TaskId, and the Tracked_As
        /// string is stored with each task.
        /// </summary>
        const string kTaskId = "Task_Id";
        const string kTaskTrackedAs = "Tracked_As";
        const string kTaskXp = "Experience";
        const string kTaskCash = "Cash";

        /// <summary>
        /// Tracked As To Task Mapping attributes.
        /// </summary>
        const string kTrackedAsMappingsTabName = "TrackedAsMappings";
        /// <summary>
        /// Columns of the TrackedAsMappings tab. The Tracked_As_ID string is the key within each
        /// occupation's map.
        /// </summary>
        const string kTrackedAsOccupation = "Occupation";
        const string kTrackedAsID = "Tracked_As_ID";
        const string kTrackedAsType = "Type";
        const string kTrackedAsTextSingular = "Singular";
        const string kTrackedAsTextPlural = "Plural";

        /// <summary>
        /// Inappropriate Action attributes.
        /// </summary>
        const string kInappropriateActionsTabName = "InappropriateActions";
        /// <summary>
        /// Columns of the InappropriateActions tab. Entries are keyed by event type, and the
        /// scolding key gets the InappropriateActions localization prefix.
        /// </summary>
        const string kInappropriateActionsEventTypeId = "EventTypeId";
        const string kInappropriateActionsPriority = "Priority";
        const string kInappropriateActionsScoldingTnsLocalizationKey = "ScoldingTNS";
        #endregion

        #region Static Parsing
        /// <summary>
        /// Entry point for all career static data. Nine tables across three spreadsheets are
        /// fetched first. If any spreadsheet or tab is absent, the method returns before creating
        /// the map, leaving Occupation.sOccupationStaticDataMap null.
        /// </summary>
        public static void ParseActiveCareers()
        {
            XmlDbData xmlDbData = XmlDbData.ReadData(kActiveCareerSpreadsheet);
            if (xmlDbData == null || xmlDbData.Tables == null)
            {
                return;
            }

            XmlDbTable activeCareerTable;
            if (!xmlDbData.Tables.TryGetValue(kActiveCareerTabName, out activeCareerTable))
            {
                return;
            }

            XmlDbTable activeCareerSkillContributionTable;
            if (!xmlDbData.Tables.TryGetValue(kSkillContributionTabName, out activeCareerSkillContributionTable))
            {
                return;
            }

            XmlDbTable activeCareerLevelTable;
            if (!xmlDbData.Tables.TryGetValue(kCareerLevelTabName, out activeCareerLevelTable))
            {
                return;
            }

            XmlDbTable inappropriateActionsTable;
            if (!xmlDbData.Tables.TryGetValue(kInappropriateActionsTabName, out inappropriateActionsTable))
            {
                return;
            }

            XmlDbData jobXmlDbData = XmlDbData.ReadData(kJobsAndTasksSpreadsheet);
            if (jobXmlDbData == null || jobXmlDbData.Tables == null)
            {
                return;
            }

            XmlDbTable activeCareerJobsTable;
            if (!jobXmlDbData.Tables.TryGetValue(kJobTabName, out activeCareerJobsTable))
            {
                return;
            }

            XmlDbTable tasksTable;
            if (!jobXmlDbData.Tables.TryGetValue(kTaskTabName, out tasksTable))
            {
                return;
            }

            XmlDbTable trackedAsMappingsTable;
            if (!jobXmlDbData.Tables.TryGetValue(kTrackedAsMappingsTabName, out trackedAsMappingsTable))
            {
                return;
            }

            XmlDbData occupationXmlDbData = XmlDbData.ReadData(kOccupationLevelJobsSpreadsheet);
            if (occupationXmlDbData == null || occupationXmlDbData.Tables == null)
            {
                return;
            }

            XmlDbTable occupationTable;
            if (!occupationXmlDbData.Tables.TryGetValue(kOccupationsTabName, out occupationTable))
            {
                return;
            }

            XmlDbTable occupationLevelJobsTable;
            if (!occupationXmlDbData.Tables.TryGetValue(kOccupationLevelJobsTabName, out occupationLevelJobsTable))
            {
                return;
            }

            // A map that already exists means this load has run, so the whole parse is skipped.
            // The map is created only after every table has been found, so the later steps use it
            // without null checks.
            if (Occupation.sOccupationStaticDataMap != null)
            {
                return;
            }
            Occupation.sOccupationStaticDataMap = new Dictionary<ulong, OccupationStaticData>();

            // This process goes like this:
            // First Parse the data sheets so we have Dictionaries containing this data in a sorted format for processing later.
            Dictionary<ulong, System.Collections.Generic.List<XmlDbRow>> activeCareerLevelXmlDataMap = GenerateCareerToCareerLevelXmlDataMap(activeCareerLevelTable, kActiveCareerColumnName, kActiveCareerSpreadsheet);
            // The first two maps hold raw rows grouped by career; the last three hold parsed job,
            // task and tracked-as data per career. All are keyed by the career cast to ulong, the
            // same key the static data map uses.
            Dictionary<ulong, System.Collections.Generic.List<XmlDbRow>> occupationXmlDataMap = GenerateCareerToCareerLevelXmlDataMap(occupationLevelJobsTable, kOccupationColumnName, kOccupationLevelJobsSpreadsheet);
            Dictionary<ulong, System.Collections.Generic.Dictionary<uint, JobStaticData>> jobXmlDataMap = GenerateOccupationToJobStaticDataMap(activeCareerJobsTable);
            Dictionary<ulong, System.Collections.Generic.Dictionary<uint, TaskStaticData>> taskXmlDataMap = GenerateOccupationToTaskStaticDataMap(tasksTable);
            Dictionary<ulong, System.Collections.Generic.Dictionary<string, TrackedAsStaticData>> trackedAsMappingsXmlDataMap = GenerateTrackedAsMappingsStaticDataMap(trackedAsMappingsTable);

            // Order matters. Active careers are registered first, and skill contributions then
            // attach to their static data. Occupations without an active-career class fill in the
            // careers still missing. The fired-for-inappropriate key is applied last so it reaches
            // entries from both earlier steps.
            ParseActiveCareers(activeCareerTable, activeCareerLevelXmlDataMap, occupationXmlDataMap, jobXmlDataMap, taskXmlDataMap, trackedAsMappingsXmlDataMap);
            ParseSkillContributions(activeCareerSkillContributionTable);
            ParseRemainingOccupationJobs(occupationXmlDataMap, jobXmlDataMap, taskXmlDataMap, trackedAsMappingsXmlDataMap);
            ParseRemainingOccupationStaticData(inappropriateActionsTable, occupationTable);
        }

        /// <summary>
        /// Builds one ActiveCareerStaticData per usable ActiveCareers row. A row is used only when
        /// its SKU parses and is installed, its career parses, no earlier row registered that
        /// career, the career has rows in CareerLevels, and its FullClassName resolves to a type.
        /// </summary>
        static void ParseActiveCareers(XmlDbTable activeCareerTable, Dictionary<ulong, System.Collections.Generic.List<XmlDbRow>> careerToCareerLevelXmlDataMap, Dictionary<ulong, System.Collections.Generic.List<XmlDbRow>> occupationToLevelJobXmlDataMap, Dictionary<ulong, System.Collections.Generic.Dictionary<uint, JobStaticData>> occupationToJobStaticDataMap, Dictionary<ulong, System.Collections.Generic.Dictionary<uint, TaskStaticData>> occupationToTaskStaticDataMap, Dictionary<ulong, System.Collections.Generic.Dictionary<string, TrackedAsStaticData>> occupationToTrackedAsMappingsStaticDataMap)
        {
            // Loop through the rows, first grab all the data we don't need to do any "post-processing" on, then use that to create OccupationLevelStaticData.
            foreach (XmlDbRow row in activeCareerTable.Rows)
            {
                ProductVersion requiredSku;
                if (!row.TryGetEnum(kActiveCareerSkuName, out requiredSku, ProductVersion.Undefined))
                {
                    continue;
                }

                // Careers from products that are not installed are skipped entirely, so they never
                // enter the static map or CareerManager.
                if (!GameUtils.IsInstalled(requiredSku))
                {
                    continue;
                }

                OccupationNames career;
                if (!row.TryGetEnum(kActiveCareerColumnName, out career, OccupationNames.Undefined))
                {
                    continue;                   
                }

                // Duplicate rows for one career are ignored; the first installed row wins.
                if (Sims3.Gameplay.Careers.Occupation.sOccupationStaticDataMap.ContainsKey((ulong)career))
                {
                    continue;
                }

                CASAgeGenderFlags ageFlags = 0x0;
                // A missing AgeFlags cell reads as -1 and leaves ageFlags at 0, with no age or
                // gender flag set.
                int ageFlagsInt = row.GetInt(kActiveCareerAgeFlags, -1);
                if (ageFlagsInt != -1)
                {
                    ageFlags = (CASAgeGenderFlags)ageFlagsInt;
                }

                bool canSolicitCustomers = row.GetString(kActiveCareerSolicitCustomers) == "x";
                bool canSolicitJobs = row.GetString(kActiveCareerSoclicitJobs) == "x";
                bool usesJobTracker = row.GetString(kActiveCareerUsesJobTracker) == "x";
                bool canJoinCareerUsingInteractions = row.GetString(kActiveCareerJoinCareerUsingInteractions) == "x";
                bool hasEmployer = row.GetString(kActiveCareerEmployer) == "x";
                bool canRetire = row.GetString(kActiveCareerCanRetire) == "x";
                bool hasOpenHours = row.GetString(kActiveCareerHasOpenHours) == "x";
                // Negative or missing overmax percentages fall back to 0. A cell of -5 and an
                // empty cell (read as -1) both give 0.
                float overmaxPercentage = 0;
                float incomingOverMaxPercentage = row.GetFloat(kActiveCareerOvermaxPercentage, -1);
                if (incomingOverMaxPercentage >= 0)
                {
                    overmaxPercentage = incomingOverMaxPercentage;
                }
                // Highest_Level defaults to 0. ParseSkillContributions later sizes its per-level
                // data from this value and ignores occupation levels above it.
                int highestLevel = row.GetInt(kActiveCareerHighestLevel, 0);
                
                string speechBalloon = row.GetString(kActiveCareerSpeechBalloon);
                string headlineIcon = row.GetString(kActiveCareerHeadlineIcon);
                string workIcon = row.GetString(kActiveCareerWorkIcon);
                string dreamsAndPromisesIcon = row.GetString(kActiveCareerDreamsAndPromisesIcon);

                // Each text cell becomes a localization key by prefixing the ActiveCareers path.
                string overviewTextLocalizationKey = kLocalizationPathActiveCareers + row.GetString(kActiveCareerSocializationTextTopLevel);
                string assessNeedsTextLocalizationKey = kLocalizationPathActiveCareers + row.GetString(kActiveCareerSocializationTextAssessNeeds);
                string solicitJobTextLocalizationKey = kLocalizationPathActiveCareers + row.GetString(kActiveCareerSocializationTextSolicitJob);
                string descriptionTextLocalizationKey = kLocalizationPathActiveCareers + row.GetString(kActiveCareerTextDescription);
                string offerTextLocalizationKey = kLocalizationPathActiveCareers + row.GetString(kActiveCareerTextOffer);
                string retirementTextLocalizationKey = kLocalizationPathActiveCareers + row.GetString(kActiveCareerTextRetirement);

                // Collects responsibility keys in column order. With _1 and _2 filled, _3 empty
                // and _4 filled, the list holds two keys because the loop breaks at _3. The
                // short-text and icon lists below follow the same rule, so their lengths can
                // differ from this one.
                List<string> responsibilitiesTextLocalizationKeys = new List<string>();
                for (int i = 1; i <= kActiveCareerNumberOfResponsibilities; i++)
                {
                    string responsibility = row.GetString("Career_Responsibility_" + i);
                    if (string.IsNullOrEmpty(responsibility))
                    {
                        break;
                    }

                    responsibilitiesTextLocalizationKeys.Add(kLocalizationPathActiveCareers + responsibility);
                }

                List<string> responsibilitiesTextShortLocalizationKeys = new List<string>();
                for (int i = 1; i <= kActiveCareerNumberOfResponsibilities; i++)
                {
                    string responsibility = row.GetString("Career_Responsibility_Short_" + i);
                    if (string.IsNullOrEmpty(responsibility))
                    {
                        break;
                    }

                    responsibilitiesTextShortLocalizationKeys.Add(kLocalizationPathActiveCareers + responsibility);
                }

                // Icons are stored as the raw cell strings, without a localization prefix.
                List<string> responsibilitiesIcons = new List<string>();
                for (int i = 1; i <= kActiveCareerNumberOfResponsibilities; i++)
                {
                    string responsibilityIcon = row.GetString("Career_Responsibility_Icon_" + i);
                    if (string.IsNullOrEmpty(responsibilityIcon))
                    {
                        break;
                    }

                    responsibilitiesIcons.Add(responsibilityIcon);
                }

                float xpMultiplierContributionMax = row.GetFloat(kActiveCareerXpGainMultiplierContributionMax);            

                // Get the OccupationLevelJob information from the OccupationLevels and Jobs spreadsheet.
                List<XmlDbRow> occupationLevelsXml;
                // Left null when the career has no rows in the OccupationLevelsAndJobs sheet;
                // level parsing then leaves the random-job data empty.
                occupationToLevelJobXmlDataMap.TryGetValue((ulong)career, out occupationLevelsXml);

                // Get the Xml data for the career levels, convert into static data then store away.
                List<XmlDbRow> activeCareerLevelsXml;
                // A career with no CareerLevels rows gets no static data and no occupation object.
                if (careerToCareerLevelXmlDataMap.TryGetValue((ulong)career, out activeCareerLevelsXml))
                {
                    Dictionary<int, OccupationLevelStaticData> levelStaticDataMap = GenerateCareerLevelToStaticLevelDataMap(career, activeCareerLevelsXml, occupationLevelsXml);
                    Dictionary<uint, JobStaticData> jobStaticDataMap;
                    // Careers missing from the job, task or tracked-as sheets get empty
                    // dictionaries, so the stored static data holds no null maps for these three.
                    if (!occupationToJobStaticDataMap.TryGetValue((ulong)career, out jobStaticDataMap))
                    {
                        jobStaticDataMap = new Dictionary<uint, JobStaticData>();
                    }

                    Dictionary<uint, TaskStaticData> taskStaticDataMap;
                    if (!occupationToTaskStaticDataMap.TryGetValue((ulong)career, out taskStaticDataMap))
                    {
                        taskStaticDataMap = new Dictionary<uint, TaskStaticData>();
                    }

                    Dictionary<string, TrackedAsStaticData> trackedAsMappingsStaticDataMap;
                    if (!occupationToTrackedAsMappingsStaticDataMap.TryGetValue((ulong)career, out trackedAsMappingsStaticDataMap))
                    {
                        trackedAsMappingsStaticDataMap = new Dictionary<string, TrackedAsStaticData>();
                    }

                    // Use reflection to instantiate an object bound to the specific class.
                    Type classInstance = row.GetClassType(kActiveCareerClassName);

                    // A FullClassName that does not resolve leaves classInstance null, and the
                    // career is skipped without registering anything.
                    if (classInstance != null)
                    {
                        // Finds the public constructor that takes a single OccupationNames and
                        // invokes it with the parsed career value.
                        Type[] constructor = { typeof(OccupationNames) };
                        ConstructorInfo c = classInstance.GetConstructor(constructor);
                        object[] oc = new object[1];
                        oc[0] = career;
                        // The we use the constructor and instantiate our object.
                        ActiveCareer occupation = (ActiveCareer)c.Invoke(oc);

                        // Only a constructed instance leads to registration. Static data, the
                        // CareerManager entry and any career-specific data are added together
                        // below.
                        if (occupation != null)
                        {
                            ActiveCareerStaticData staticCareerData = new ActiveCareerStaticData(ageFlags, 
                                canSolicitCustomers, 
                                canSolicitJobs, 
                                usesJobTracker,
                                canJoinCareerUsingInteractions,
                                hasEmployer, 
                                canRetire, 
                                hasOpenHours, 
                                highestLevel, 
                                overmaxPercentage, 
                                speechBalloon, 
                                headlineIcon, 
                                workIcon, 
                                dreamsAndPromisesIcon, 
                                overviewTextLocalizationKey, 
                                assessNeedsTextLocalizationKey, 
                                solicitJobTextLocalizationKey, 
                                descriptionTextLocalizationKey, 
                                offerTextLocalizationKey,
                                retirementTextLocalizationKey,
                                responsibilitiesTextLocalizationKeys,
                                responsibilitiesTextShortLocalizationKeys,
                                responsibilitiesIcons,
                                xpMultiplierContributionMax, 
                                levelStaticDataMap, 
                                jobStaticDataMap, 
                                taskStaticDataMap,
                                trackedAsMappingsStaticDataMap);

                            // The static data goes into the map before the occupation is handed to
                            // CareerManager and before the career-specific parse, so both steps
                            // run with this career's entry already present. Add would throw on a
                            // duplicate key, which the ContainsKey check at the start of the loop
                            // rules out.
                            Occupation.sOccupationStaticDataMap.Add((ulong)career, staticCareerData);

                            // Static Occupation generation based off of the static data we've brought in.
                            CareerManager.AddStaticOccupation(occupation);
                            ParseActiveCareerSpecificStaticData(career);
                        }
                    }
                }                
            }
        }

        /// <summary>
        /// Runs extra static parsing for the four careers that have it; every other career needs
        /// nothing more. It runs once per career, right after that career's static data has been
        /// stored.
        /// </summary>
        static void ParseActiveCareerSpecificStaticData(OccupationNames activeCareer)
        {
            switch (activeCareer)
            {
                case OccupationNames.Daycare:
                    Daycare.ParseStaticData();
                    break;
                case OccupationNames.Firefighter:
                    ActiveFireFighter.ParseStaticData();
                    break;
                case OccupationNames.InteriorDesigner:
                    InteriorDesigner.ParseStaticData();
                    break;
                case OccupationNames.SingerCareer:
                    SingerCareer.GetSingAGramGifts();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Gathers one SkillContribution per skill for each career, then attaches them as an array
        /// to the career's static data. Each row fills two slots: SkillPointToXp at the occupation
        /// level minus 1, and XpMultiplierContribution at the skill level. For example, a row with
        /// Skill_Level 3, Occupation_Level 2 and SkillGain_To_XP 0.5 sets SkillPointToXp[1] to 0.5
        /// and XpMultiplierContribution[3] to the row's multiplier.
        /// </summary>
        static void ParseSkillContributions(XmlDbTable activeCareerSkillContributionTable)
        {
            Dictionary<OccupationNames, List<SkillContribution>> occupationToSkillContribution = new Dictionary<OccupationNames, List<SkillContribution>>();

            foreach (XmlDbRow skillContributionRow in activeCareerSkillContributionTable.Rows)
            {
                OccupationNames career = skillContributionRow.GetEnum(kSkillContributionOccupationName, OccupationNames.Undefined);
                SkillNames skillName = skillContributionRow.GetEnum(kSkillContributionSkillName, SkillNames.None); 
                int skillLevel = skillContributionRow.GetInt(kSkillContributionSkillLevel, -1);
                int maxSkillLevel = SkillManager.GetMaximumSupportedSkillLevel(skillName);
                int occupationLevel = skillContributionRow.GetInt(kSkillContributionOccupationLevel, -1);
                // Rows for careers that did not get ActiveCareerStaticData in the previous step
                // are skipped, including plain occupations and uninstalled careers.
                ActiveCareerStaticData activeCareerStaticData = GetActiveCareerStaticData(career);
                if (activeCareerStaticData == null)
                {
                    continue;
                }

                int highestOccupationLevel = activeCareerStaticData.HighestLevel;
                float skillGainToXp = skillContributionRow.GetFloat(kSkillContributionSkillGainToXp);
                float xpGainMultiplierContribution = skillContributionRow.GetFloat(kSkillContributionXpGainMultiplierContribution);

                // A row counts only with a known career, a known skill and a skill level from 0 up
                // to the skill's supported maximum. A missing Skill_Level reads as -1 and fails
                // this test.
                if (career != OccupationNames.Undefined &&
                    skillName != SkillNames.None &&
                    skillLevel >= 0 &&
                    skillLevel <= maxSkillLevel)
                {
                    List<SkillContribution> skillContributions;
                    if (!occupationToSkillContribution.TryGetValue(career, out skillContributions))
                    {
                        skillContributions = new List<SkillContribution>();
                        occupationToSkillContribution[career] = skillContributions;
                    }

                    // Find the correct skill contribution within our list.
                    SkillContribution contribution = null;
                    // Rows for the same skill merge into one SkillContribution, found by a linear
                    // search of the career's list. The first row for a skill creates it, sized
                    // from the career's highest level and the skill's maximum level.
                    foreach (SkillContribution skillContribution in skillContributions)
                    {
                        if (skillContribution.SkillName == skillName)
                        {
                            contribution = skillContribution;
                            break;
                        }
                    }

                    // If we didn't find it then add it in.
                    if (contribution == null)
                    {
                        contribution = new SkillContribution(skillName, highestOccupationLevel, maxSkillLevel);
                        skillContributions.Add(contribution);
                    }

                    // Occupation levels are 1-based in the sheet and 0-based in the array. A level
                    // outside 1 to HighestLevel, or a missing one read as -1, leaves
                    // SkillPointToXp untouched, while the multiplier below is still stored.
                    if (occupationLevel > 0 && occupationLevel <= highestOccupationLevel)
                    {
                        contribution.SkillPointToXp[occupationLevel - 1] = skillGainToXp;
                    }
                    contribution.XpMultiplierContribution[skillLevel] = xpGainMultiplierContribution;
                }
            }

            // We are done processing
            OccupationStaticData staticOccupationData;
            XpBasedCareerStaticData staticXPCareerData;
            // Careers with at least one valid row get their SkillContributions replaced by the
            // collected array; other careers keep what they had. Entries whose static data is not
            // XpBasedCareerStaticData are left alone.
            foreach (KeyValuePair<OccupationNames, List<SkillContribution>> pair in occupationToSkillContribution)
            {
                if (Occupation.sOccupationStaticDataMap.TryGetValue((ulong)pair.Key, out staticOccupationData))
                {
                    // If we found a matching Occupation we then need to cast the OccupationStaticData as XpBasedCareerStaticData;
                    if ((staticXPCareerData =  staticOccupationData as XpBasedCareerStaticData)  != null )
                    {
                        staticXPCareerData.SkillContributions = pair.Value.ToArray();
                    }
                }
                              
            }
        }

        /// <summary>
        /// Groups rows by the career named in columnName, keeping sheet order within each group.
        /// Rows whose career cell does not parse are dropped. The same helper serves both the
        /// CareerLevels tab and the OccupationLevelsAndJobs Jobs tab.
        /// </summary>
        static Dictionary<ulong, System.Collections.Generic.List<XmlDbRow>> GenerateCareerToCareerLevelXmlDataMap(XmlDbTable careerLevelTable, string columnName, string spreadsheetName)
        {
            Dictionary<ulong, System.Collections.Generic.List<XmlDbRow>> careerToCareerLevelXmlDataMap = new Dictionary<ulong, System.Collections.Generic.List<XmlDbRow>>();

            foreach (XmlDbRow row in careerLevelTable.Rows)
            {
                OccupationNames career;
                if (!row.TryGetEnum(columnName, out career, OccupationNames.Undefined))
                {
                    continue;                   
                }

                // Check if we've already got some
                System.Collections.Generic.List<XmlDbRow> careerLevelXmlList;
                if (careerToCareerLevelXmlDataMap.TryGetValue((ulong)career, out careerLevelXmlList))
                {
                    careerLevelXmlList.Add(row);
                }
                else
                {
                    // If not make it
                    System.Collections.Generic.List<XmlDbRow> newXmlList = new System.Collections.Generic.List<XmlDbRow>();
                    newXmlList.Add(row);
                    careerToCareerLevelXmlDataMap.Add((ulong)career, newXmlList);
                }
            }

            return careerToCareerLevelXmlDataMap;
        }

        /// <summary>
        /// Turns one career's CareerLevels rows into a level-keyed map of
        /// ActiveCareerLevelStaticData. Random-job data comes from the OccupationLevelsAndJobs row
        /// with the same Level.
        /// </summary>
        static Dictionary<int, OccupationLevelStaticData> GenerateCareerLevelToStaticLevelDataMap(OccupationNames career, System.Collections.Generic.List<XmlDbRow> careerLevelRows, System.Collections.Generic.List<XmlDbRow> occupationLevelsXml)
        {
            // Works on a copy because matched rows are removed below, and the caller's list is
            // also passed on to ParseRemainingOccupationJobs.
            System.Collections.Generic.List<XmlDbRow> tempOccupationLevelsXml = occupationLevelsXml != null ? new System.Collections.Generic.List<XmlDbRow>(occupationLevelsXml) : null;

            Dictionary<int, OccupationLevelStaticData> levelStaticDataList = new Dictionary<int, OccupationLevelStaticData>();
            foreach (XmlDbRow row in careerLevelRows)
            {
                // Levels must be positive. Missing levels read as -1 and are skipped along with 0,
                // and a level seen twice keeps its first row.
                int careerLevel = row.GetInt(kCareerLevel, -1);
                if (careerLevel <= 0)
                {
                    continue;
                }

                if (levelStaticDataList.ContainsKey(careerLevel))
                {
                    continue;
                }

                string levelTitleLocalizationKey = kLocalizationPathActiveCareerLevels + row.GetString(kCareerLevelTitle);
                string descriptionLocalizationKey = kLocalizationPathActiveCareerLevels + row.GetString(kCareerLevelDescription);

                // Missing numeric cells fall back to -1, except the job XP range, which falls back
                // to 1 and 100.
                int stipend = row.GetInt(kCareerLevelStipend, -1);
                float taskCashMultiplier = row.GetFloat(kCareerLevelTaskCashMultipler, -1);
                int perfectJobXp = row.GetInt(kCareerLevelPerfectJobXp, -1);
                int goalXp = row.GetInt(kCareerLevelGoalXp, -1);
                int jobXpLowEnd = row.GetInt(kCareerLevelJobXpLowEnd, 1);
                int jobXpHighEnd = row.GetInt(kCareerLevelJobXpHighEnd, 100);
                bool requiredInOffice = row.GetString(kCareerLevelRequiredInOffice) == "x";

                DaysOfTheWeek daysToWork = ParserFunctions.ParseDayListToEnum(row.GetString(kCareerLevelDaysToWork));

                float wakeupTime = row.GetFloat(kCareerLevelWakeupTime, -1);
                float startTime = row.GetFloat(kCareerLevelStartTime, -1);
                float dayLength = row.GetFloat(kCareerLevelDayLength, -1);
                float downtownWakeupTime = row.GetFloat(kCareerLevelDowntownWakeupTime, -1);
                float downtownStartTime = row.GetFloat(kCareerLevelDowntownStartTime, -1);
                float downtownDayLength = row.GetFloat(kCareerLevelDowntownDayLength, -1);
                JobNotificationType jobWorkNotificationType;
                // None is the default passed for a missing or unparseable notification type.
                row.TryGetEnum(kJobNotificationType, out jobWorkNotificationType, JobNotificationType.None);

                // The Reward cell is a comma-separated list of Type:Value pairs. An entry that
                // does not split into exactly two parts is skipped, and so is one whose type does
                // not parse. For A:1,B the entry B is skipped, and A:1 is kept if A parses as an
                // XpBasedCareerRewardType.
                List<string> rewardStringList = row.GetStringList(kCareerLevelReward, ',');
                List<XpBasedCareerReward> uniqueRewardList = null;
                foreach (string reward in rewardStringList)
                {
                    string[] rewardArray = reward.Split(new char[] { ':' });
                    if (rewardArray != null && rewardArray.Length == 2)
                    {
                        if (uniqueRewardList == null)
                        {
                            uniqueRewardList = new List<XpBasedCareerReward>();
                        }

                        XpBasedCareerRewardType rewardType;
                        if (ParserFunctions.TryParseEnum(rewardArray[0], out rewardType, XpBasedCareerRewardType.CareerPromotion))
                        {
                            XpBasedCareerReward uniqueReward = new XpBasedCareerReward(rewardType, rewardArray[1]);
                            uniqueRewardList.Add(uniqueReward);
                        }
                    }
                }

                // Stays null only when no entry had two parts. If every two-part entry had an
                // unparseable type, the list exists but is empty, giving a zero-length array.
                XpBasedCareerReward[] uniqueRewardArray = null;

                if(uniqueRewardList != null)
                {
                    uniqueRewardArray = uniqueRewardList.ToArray();
                }

                string rewardText = row.GetString(kCareerLevelRewardText);
                // An empty Reward_Text gives an empty key rather than a bare path prefix.
                string rewardTextLocalizationKey = string.IsNullOrEmpty(rewardText) ? string.Empty : kLocalizationPathActiveCareerLevels + rewardText;

                // The raw Uniform cell, which may carry a product after a comma, is stored as is;
                // GetUniformBaseNameForLevel splits it when a uniform key is needed.
                string uniformString = row.GetString(kCareerLevelUniform);
                string resourceName;
                ProductVersion product;
                TryParseUniformNameAndProduct(uniformString, out resourceName, out product);

                // Random-job data defaults to null arrays and zero times. A level keeps these
                // values when no OccupationLevelsAndJobs row has the same Level.
                JobId[] randomJobs = null;
                int[] randomJobWeights = null;
                float randomJobCooldowmTime = 0;
                float randomJobSpawnDurationFromStartTime = 0;
                float randomJobSpawnDurationCap = 0;

                int[] randomJobCounts = null;
                int[] randomJobCountWeights = null;

                XmlDbRow occupationLevelJobRow = null;
                if (tempOccupationLevelsXml != null)
                {
                    // Need to pull in random Job information here and add it in.
                    // We are using the careerLevel to search here for the correct info.
                    foreach (XmlDbRow xmlRow in tempOccupationLevelsXml)
                    {
                        // The first row whose Level equals this career level supplies the
                        // random-job data.
                        int level = xmlRow.GetInt(kCareerLevel, -1);
                        if (level != -1 && level == careerLevel)
                        {
                            occupationLevelJobRow = xmlRow;

                            ParseRandomJobInformation(career, careerLevel, xmlRow, ref randomJobs, ref randomJobWeights, ref randomJobCooldowmTime, ref randomJobSpawnDurationFromStartTime, ref randomJobSpawnDurationCap, ref randomJobCounts, ref randomJobCountWeights);
                            break;
                        }
                    }
                }

                if (occupationLevelJobRow != null)
                {
                    // Removing the matched row from the copy shortens the search for the remaining
                    // levels; the caller's list is unaffected.
                    tempOccupationLevelsXml.Remove(occupationLevelJobRow);
                }

                ActiveCareerLevelStaticData levelStaticData = new ActiveCareerLevelStaticData(levelTitleLocalizationKey,
                    descriptionLocalizationKey,
                    stipend,
                    taskCashMultiplier,
                    jobXpLowEnd,
                    jobXpHighEnd,
                    perfectJobXp,
                    goalXp,
                    requiredInOffice,
                    daysToWork,
                    uniqueRewardArray,
                    rewardTextLocalizationKey,
                    wakeupTime,
                    startTime,
                    dayLength, 
                    downtownWakeupTime,
                    downtownStartTime,
                    downtownDayLength,
                    uniformString,
                    randomJobs,
                    randomJobWeights,
                    randomJobCounts,
                    randomJobCountWeights, 
                    randomJobCooldowmTime,
                    randomJobSpawnDurationFromStartTime,
                    randomJobSpawnDurationCap,
                    jobWorkNotificationType);
                levelStaticDataList.Add(careerLevel, levelStaticData);
            }

            return levelStaticDataList;
        }

        /// <summary>
        /// Splits a uniform cell into a resource name and a product. Without a comma, the whole
        /// input is the name, the product is EP2 and the result is true. With exactly one comma,
        /// Base,EP2 gives Base and EP2, and the result says whether the product part parsed. With
        /// two or more commas it returns false, leaving the whole input as the name and EP2 as the
        /// product.
        /// </summary>
        public static bool TryParseUniformNameAndProduct(string input, out string resourceName, out ProductVersion product)
        {
            resourceName = input;
            product = ProductVersion.EP2;

            if (!input.Contains(","))
            {
                return true;
            }

            string[] splitUniformString = input.Split(new char[] { ',' });
                    
            if (splitUniformString.Length != 2)
            {
                return false;
            }

            resourceName = splitUniformString[0];

            return (ParserFunctions.TryParseEnum(splitUniformString[1], out product, ProductVersion.Undefined));
        }

        /// <summary>
        /// Fills all random-job outputs for one level from an OccupationLevelsAndJobs row. The job
        /// and count lists each come back null when their cells are missing, fail to parse or
        /// differ in length from their tickets list. The three time values are read directly.
        /// </summary>
        static void ParseRandomJobInformation(OccupationNames career,
            int level,
            XmlDbRow occupationLevelJobRow, 
            ref JobId[] randomCustomerJobs, 
            ref int[] randomCustomerJobWeights, 
            ref float randomJobCooldownTime,
            ref float randomJobSpawnDurationFromStartTime, 
            ref float randomJobSpawnDurationCap, 
            ref int[] randomJobCounts, 
            ref int[] randomJobCountWeights)
        {
            ParseJobsAndWeights(career, occupationLevelJobRow, level, kCareerLevelRandomJob, kCareerLevelRandomJobTickets, out randomCustomerJobs, out randomCustomerJobWeights);
            ParseRandomJobCountAndWeights(career, occupationLevelJobRow, level, out randomJobCounts, out randomJobCountWeights);

            randomJobCooldownTime = occupationLevelJobRow.GetFloat(kCareerLevelRandomJobCooldownDays);
            randomJobSpawnDurationFromStartTime = occupationLevelJobRow.GetFloat(kCareerLevelRandomJobSpawnDurationFromStart);
            randomJobSpawnDurationCap = occupationLevelJobRow.GetFloat(kCareerLevelRandomJobSpawnDurationCap);
        }

        /// <summary>
        /// Parses two parallel comma-separated columns into jobs and weights. Both outputs stay
        /// null on any failure: a missing or unparseable cell, or lists of different lengths. Jobs
        /// recorded as not installed for this career are removed together with their weights. For
        /// jobs A,B,C with weights 1,2,3 and B not installed, the result is A,C with 1,3.
        /// </summary>
        static void ParseJobsAndWeights(OccupationNames career, XmlDbRow row, int level, string jobColumnName, string weightColumnName, out JobId[] jobs, out int[] jobWeights)
        {
            jobs = null;
            jobWeights = null;

            // First the Jobs List
            string randomJobList = row.GetString(jobColumnName);
            System.Collections.Generic.List<JobId> randomJobs;
            if (randomJobList == null || !ParserFunctions.TryParseCommaSeparatedList(randomJobList, out randomJobs, JobId.Invalid))
            {
                return;
            }

            // Then the weights list
            string randomJobWeightList = row.GetString(weightColumnName);
            if (randomJobWeightList == null)
            {
                return;
            }

            System.Collections.Generic.List<int> randomJobWeightsList;
            if (!ParserFunctions.ParseCommaSeperatedInt(randomJobWeightList, out randomJobWeightsList))
            {
                return;
            }

            // Sanity check that the lists are the same size.
            if (randomJobs.Count != randomJobWeightsList.Count)
            {
                return;
            }

            // Drop the jobs whose content isn't installed.
            if (Occupation.sValidJobsNotInstalled != null)
            {
                int index = 0;
                // The index advances only when nothing is removed, because RemoveAt shifts the
                // next element into the current slot.
                while (index < randomJobs.Count)
                {
                    // The not-installed list is filled while the Jobs tab is parsed, and that
                    // happens before any level data is built.
                    if (Occupation.sValidJobsNotInstalled.Contains(new KeyValuePair<OccupationNames, JobId>(career, randomJobs[index])))
                    {
                        randomJobs.RemoveAt(index);
                        randomJobWeightsList.RemoveAt(index);
                    }
                    else
                    {
                        index++;
                    }
                }
            }

            jobs = randomJobs.ToArray();
            jobWeights = randomJobWeightsList.ToArray();
        }

        /// <summary>
        /// Same pattern as ParseJobsAndWeights, applied to the per-day spawn counts and their
        /// tickets. Both outputs stay null unless both columns parse as integer lists of equal
        /// length. No install filtering applies to counts.
        /// </summary>
        static void ParseRandomJobCountAndWeights(OccupationNames career, XmlDbRow row, int level, out int[] counts, out int[] countWeights)
        {
            counts = null;
            countWeights = null;

            // First the Job count list
            string randomJobList = row.GetString(kCareerLevelRandomJobSpawnCounts);
            System.Collections.Generic.List<int> randomJobCounts;
            if (randomJobList == null || !ParserFunctions.ParseCommaSeperatedInt(randomJobList, out randomJobCounts))
            {
                return;
            }

            // Then the weights list
            string randomJobCountWeightList = row.GetString(kCareerLevelRandomJobSpawnCountTickets);
            if (randomJobCountWeightList == null)
            {
                return;
            }

            System.Collections.Generic.List<int> randomJobCountWeightsList;
            if (!ParserFunctions.ParseCommaSeperatedInt(randomJobCountWeightList, out randomJobCountWeightsList))
            {
                return;
            }

            // Sanity check that the lists are the same size.
            if (randomJobCounts.Count != randomJobCountWeightsList.Count)
            {
                return;
            }

            counts = randomJobCounts.ToArray();
            countWeights = randomJobCountWeightsList.ToArray();
        }

        /// <summary>
        /// Turns the Jobs tab into per-career maps of JobStaticData. Rows are read as a stream: a
        /// row naming a career starts a job and flushes the previous job's accumulated values
        /// through AddNewJob, and continuation rows add parents and tasks to the current job. A
        /// malformed row makes the method return the map built so far, skipping the parent-task
        /// resolution at the end.
        /// </summary>
        static Dictionary<ulong, Dictionary<uint, JobStaticData>> GenerateOccupationToJobStaticDataMap(XmlDbTable jobsTable)
        {
            Dictionary<ulong, System.Collections.Generic.Dictionary<uint, JobStaticData>> occupationToJobDataMap = new Dictionary<ulong, System.Collections.Generic.Dictionary<uint, JobStaticData>>();

            // temporary data containers
            bool firstJob = true;
            // Accumulators for the job being read. AddNewJob consumes them and resets them when
            // the next job starts.
            bool foundJob = false;
            string jobTitle = string.Empty;
            int jobHoursAvailable = 0;
            DaysOfTheWeek jobDaysAvailable = DaysOfTheWeek.All;
            float jobStartTime = -1;
            int jobBudget = 0;
            int jobCashPayout = 0;
            float jobXpPayout = 0;
            System.Collections.Generic.List<JobId> parentsList = null;
            System.Collections.Generic.List<TaskCreationStaticData> tasksList = null;
            string mapTagText = null;
            string mapTagIcon = null;
            bool mapTagShowInOffHours = false;
            // Id and career of the job being accumulated. When a new start row arrives they still
            // describe the previous job, which is the one that gets flushed.
            JobId lastJob = JobId.Invalid;
            JobDestinaitonType jobDestinationType = JobDestinaitonType.Invalid;
            CommercialLotSubType[] commercialLotTypes = null;
            RabbitHoleType jobRabbitholeType = RabbitHoleType.None;
            RabbitHoleType[] jobRabbitholeTypes = null;
            int[] rabbitholeTypeTimeInformation = null;
            OccupationNames activeCareer = OccupationNames.Undefined;
            OccupationNames lastCareer = OccupationNames.Undefined;
            JobCooldownDefinition[] jobCooldownDefinitions = null;
            string jobInteractionName = null;
            string jobIntroductionKey = null;
            string jobIntroductionWithSimKey = null;
            TNSNames tnsID = TNSNames.Invalid;
            string musicClipName = null;

            // Parse all the cooldown substrings
            List<string> cooldownColumnNames = new List<string>();
            List<CooldownSpecificity> cooldownSpecificities = new List<CooldownSpecificity>();
            // Every column named Cooldown_ plus a suffix becomes a cooldown kind. The suffix after
            // the nine-character prefix has its underscores turned into commas and is parsed as a
            // CooldownSpecificity, so Cooldown_A_B is parsed from A,B. One unparseable cooldown
            // column ends the parse with an empty map.
            foreach(string jobColumnName in jobsTable.DefaultRow.ColumnNames)
            {
                if(jobColumnName.StartsWith("Cooldown_"))
                {
                    string columnSuffix = jobColumnName.Substring(9).Replace('_', ',');
                    CooldownSpecificity parsedSpecificity;
                    if(!ParserFunctions.TryParseEnum<CooldownSpecificity>(columnSuffix, out parsedSpecificity, CooldownSpecificity.None))
                    {
                        return occupationToJobDataMap;
                    }
                    else
                    {
                        cooldownColumnNames.Add(jobColumnName);
                        cooldownSpecificities.Add(parsedSpecificity);
                    }
                }
            }
            int numCooldownColumns = cooldownColumnNames.Count;

            // now iterate through all the rows and create the jobs
            foreach(XmlDbRow row in jobsTable.Rows)
            {
                // A parsable career cell marks a start row. Every start row except the first
                // flushes the previous job under the previous career: tempActiveCareer ends up
                // equal to lastCareer before lastCareer is updated, whether or not the career
                // changed.
                if (row.TryGetEnum(kActiveCareerColumnName, out activeCareer, OccupationNames.Undefined))
                {
                    foundJob = true;
                    OccupationNames tempActiveCareer = activeCareer;
                    if (activeCareer != lastCareer)
                    {
                        tempActiveCareer = lastCareer;
                    }
                    lastCareer = activeCareer;
                    // The first start row has nothing to flush. Later ones call AddNewJob with
                    // lastJob, which still holds the previous job's id at this point.
                    if (firstJob)
                    {
                        firstJob = false;
                    }
                    else
                    {
                        // we need to add the stuff we've got up to this point into the Dictionary.
                        AddNewJob(
                            occupationToJobDataMap,
                            ref jobHoursAvailable,
                            ref jobDaysAvailable,
                            ref jobStartTime,
                            ref jobBudget,
                            ref jobCashPayout,
                            ref jobXpPayout,
                            ref parentsList,
                            ref tasksList,
                            ref mapTagText,
                            ref mapTagIcon,
                            ref mapTagShowInOffHours,
                            lastJob,
                            tempActiveCareer,
                            ref jobDestinationType,
                            ref commercialLotTypes,
                            ref jobRabbitholeType,
                            ref rabbitholeTypeTimeInformation,
                            ref jobRabbitholeTypes,
                            ref jobTitle,
                            jobCooldownDefinitions,
                            ref jobInteractionName,
                            ref jobIntroductionKey,
                            ref jobIntroductionWithSimKey,
                            ref tnsID,
                            ref musicClipName);
                    }
                }
                else if (foundJob)
                {
                    // We've already found a job and this is a continuation of that.
                    foundJob = false;
                }
                else
                {
                    // If we don't have an active career defined but do have a title then something is wrong.
                    string occupation = row.GetString(kActiveCareerColumnName);
                    // foundJob is true only while the current row is a start row, so the branch
                    // above clears it on the first continuation row and later continuation rows
                    // land here. An empty career cell is a normal continuation row; a non-empty
                    // one that failed to parse ends parsing.
                    if (!String.IsNullOrEmpty(occupation))
                    {
                        return occupationToJobDataMap;
                    }
                }

                // Continued job
                if (foundJob)
                {
                    // First section looking for required information.
                    if (!row.TryGetEnum(kJobId, out lastJob, JobId.Invalid))
                    {
                        // Everything from here to the parents section applies only to start rows.
                        // A start row without a valid Job_Id ends parsing.
                        return occupationToJobDataMap;
                    }

                    // Jobs whose content is not installed or registered are recorded in
                    // Occupation.sValidJobsNotInstalled, which ParseJobsAndWeights later uses to
                    // drop them from random-job lists, and the row is skipped.
                    if (!row.IsInstalled("SKU_Installed") || !row.IsRegistered("SKU_Registered"))
                    {
                        if (Occupation.sValidJobsNotInstalled == null)
                        {
                            Occupation.sValidJobsNotInstalled = new List<KeyValuePair<OccupationNames, JobId>>();
                        }

                        Occupation.sValidJobsNotInstalled.Add(new KeyValuePair<OccupationNames, JobId>(activeCareer, lastJob));
                        continue;
                    }

                    jobTitle = row.GetString(kJobTitle);
                    jobHoursAvailable = row.GetInt(kJobHoursAvailable, 0);

                    // Parse the bit-shifted days available
                    jobDaysAvailable = ParserFunctions.ParseDayListToEnum(row.GetString(kJobDaysAvailable));
                    jobStartTime = row.GetFloat(kJobStartTime, -1f);
                    jobBudget = row.GetInt(kJobBudget, 0);
                    jobCashPayout = row.GetInt(kJobPayoutCash, 0);
                    // Payout_XP is read as an integer and stored in the float accumulator.
                    jobXpPayout = row.GetInt(kJobPayoutXp, 0);


                    // Optional data
                    mapTagText = row.GetString(kJobMapTagText);
                    mapTagIcon = row.GetString(kJobMapTagIcon);
                    // Same x marker rule as the ActiveCareers booleans.
                    mapTagShowInOffHours = ( row.GetString(kJobMapTagShowInOffHours) == "x" ? true : false );
                    jobInteractionName = row.GetString(kJobInteractionName);
                    jobIntroductionKey = row.GetString(kJobIntroductionKey);
                    jobIntroductionWithSimKey = row.GetString(kJobIntroductionWithSimKey);
                    row.TryGetEnum(kJobCompletionTNS, out tnsID, TNSNames.Invalid);
                    musicClipName = row.GetString(kMusicClipName);


                    // If the job has a specified destination lot we need to parse out the various components.
                    string jobDestinationString = row.GetString(kJobValidDestination);
                    bool invalidDestination = false;
                    // Destination parsing runs only when Valid_Destination has text. Any failure
                    // inside it sets invalidDestination.
                    if(!string.IsNullOrEmpty(jobDestinationString))
                    {
                        if(!row.TryGetEnum(kJobValidDestination, out jobDestinationType, JobDestinaitonType.Invalid))
                        {
                            invalidDestination = true;
                        }

                        switch(jobDestinationType)
                        {
                            // Commercial destinations take an optional comma-separated list of lot
                            // subtypes. An empty argument cell leaves the subtype list unset and
                            // is not an error.
                            case JobDestinaitonType.Commercial:
                            case JobDestinaitonType.ResidentialAndCommercial:
                                string commercialDestinationArguments = row.GetString(kJobDestinationArguments);
                                if(string.IsNullOrEmpty(commercialDestinationArguments))
                                {
                                    break;
                                }

                                System.Collections.Generic.List<CommercialLotSubType> commercialTypeList;
                                if(ParserFunctions.TryParseCommaSeparatedList(commercialDestinationArguments, out commercialTypeList, CommercialLotSubType.kLotSubTypeNone))
                                {
                                    commercialLotTypes = commercialTypeList.ToArray();
                                }
                                else
                                {
                                    invalidDestination = true;
                                }                                
                                break;
                            // Rabbit hole destinations need exactly three arguments: a
                            // RabbitHoleType, a minimum duration and a maximum duration. Durations
                            // that do not parse become -1. For X,30,60, with X a RabbitHoleType
                            // name, the type X and the pair 30 and 60 are stored.
                            case JobDestinaitonType.RabbitHole:
                                System.Collections.Generic.List<string> rabbitholeArgumentsList = row.GetStringList(kJobDestinationArguments, ',');
                                if(rabbitholeArgumentsList == null || rabbitholeArgumentsList.Count != 3)
                                {
                                    invalidDestination = true;
                                    break;
                                }

                                if(ParserFunctions.TryParseEnum<RabbitHoleType>(rabbitholeArgumentsList[0], out jobRabbitholeType, RabbitHoleType.None))
                                {
                                    int minDuration = ParserFunctions.ParseInt(rabbitholeArgumentsList[1], -1);
                                    int maxDuration = ParserFunctions.ParseInt(rabbitholeArgumentsList[2], -1);
                                    rabbitholeTypeTimeInformation = new int[2] {minDuration, maxDuration};
                                }
                                else
                                {
                                    invalidDestination = true;
                                }
                                break;
                            // A rabbit hole lot destination takes an optional list of rabbit hole
                            // types; an empty cell is allowed.
                            case JobDestinaitonType.RabbitHoleLot:
                                string rabbitholeDestinationArguments = row.GetString(kJobDestinationArguments);
                                if (!string.IsNullOrEmpty(rabbitholeDestinationArguments))
                                {
                                    System.Collections.Generic.List<RabbitHoleType> rabbitTypeList;
                                    if (ParserFunctions.TryParseCommaSeparatedList<RabbitHoleType>(rabbitholeDestinationArguments, out rabbitTypeList, RabbitHoleType.None))
                                    {
                                        jobRabbitholeTypes = rabbitTypeList.ToArray();
                                    }
                                    else
                                    {
                                        invalidDestination = true;
                                    }
                                }
                                break;
                            default:
                                // no-op
                                break;
                        }
                    }

                    // Parse the potential cooldown data
                    jobCooldownDefinitions = null;
                    // Builds one JobCooldownDefinition per cooldown column with a non-zero value,
                    // pairing the column's parsed specificity with that value. When no column
                    // qualifies, the job keeps a null array.
                    System.Collections.Generic.List<JobCooldownDefinition> jobCooldownDefinitionsList = new List<JobCooldownDefinition>(numCooldownColumns);
                    for (int i = 0; i < numCooldownColumns; ++i)
                    {
                        int cooldownDuration = row.GetInt(cooldownColumnNames[i]);
                        if(cooldownDuration != 0)
                        {
                            jobCooldownDefinitionsList.Add(new JobCooldownDefinition(cooldownSpecificities[i], cooldownDuration));
                        }
                    }
                    if(jobCooldownDefinitionsList.Count > 0)
                    {
                        jobCooldownDefinitions = jobCooldownDefinitionsList.ToArray();
                    }

                    // A row with an invalid destination skips its own parent and task cells. The
                    // fields already read stay in the accumulators and are flushed with the job
                    // later.
                    if (invalidDestination)
                    {
                        continue;
                    }
                }

                // This part runs for start and continuation rows alike. Each row can name one
                // parent job, and an unparseable parent ends parsing with the map built so far.
                string jobParentsString = row.GetString(kJobParents);
                if (!string.IsNullOrEmpty(jobParentsString))
                {
                    JobId parentJobId;
                    if (row.TryGetEnum(kJobParents, out parentJobId, JobId.Invalid))
                    {
                        if (parentsList == null)
                        {
                            parentsList = new System.Collections.Generic.List<JobId>();
                        }

                        parentsList.Add(parentJobId);
                    }
                    else
                    {
                        return occupationToJobDataMap;
                    }
                }

                // Each row can add one task with its lower and upper bounds, and the list is
                // created on the first task. An unparseable task id ends parsing.
                string jobTaskString = row.GetString(kJobTask);
                if (!string.IsNullOrEmpty(jobTaskString))
                {
                    TaskId task;
                    if (!row.TryGetEnum(kJobTask, out task, TaskId.Invalid))
                    {
                        return occupationToJobDataMap;
                    }

                    if (tasksList == null)
                    {
                        tasksList = new System.Collections.Generic.List<TaskCreationStaticData>();
                    }

                    int lowerBound = row.GetInt(kJobTaskLowerBound);
                    int upperBound = row.GetInt(kJobTaskUpperBound);

                    TaskCreationStaticData temporaryTaskData = new TaskCreationStaticData(task, lowerBound, upperBound);
                    tasksList.Add(temporaryTaskData);
                }
            }

            // Flushes the last job, since no later start row is left to flush it.
            AddNewJob(occupationToJobDataMap,
                ref jobHoursAvailable,
                ref jobDaysAvailable,
                ref jobStartTime,
                ref jobBudget,
                ref jobCashPayout,
                ref jobXpPayout,
                ref parentsList,
                ref tasksList, 
                ref mapTagText,
                ref mapTagIcon,
                ref mapTagShowInOffHours,
                lastJob,
                lastCareer,
                ref jobDestinationType,
                ref commercialLotTypes,
                ref jobRabbitholeType,
                ref rabbitholeTypeTimeInformation,
                ref jobRabbitholeTypes,
                ref jobTitle,
                jobCooldownDefinitions,
                ref jobInteractionName,
                ref jobIntroductionKey, 
                ref jobIntroductionWithSimKey,
                ref tnsID, 
                ref musicClipName);

            // Once we are done with this we need to go through the dictionary and create the TasksList for Jobs with parent Ids.
            foreach (ulong careerId in occupationToJobDataMap.Keys)
            {
                // Parent lookups stay within one career: the career's job map is published in
                // sTemporaryJobMap before its jobs are resolved. Each job's Tasks becomes its
                // parents' tasks, recursively and in parent order, followed by its own. For job C
                // with parent P, P's task t1 and C's task t2 give C the array t1, t2. Parent links
                // must not form a cycle, as GetTasks recurses without tracking visited jobs.
                Dictionary<uint, JobStaticData> jobListByOccupation = occupationToJobDataMap[careerId];
                sTemporaryJobMap = jobListByOccupation;
                foreach (uint jobKey in jobListByOccupation.Keys)
                {
                    JobStaticData jobData = jobListByOccupation[jobKey];

                    System.Collections.Generic.List<TaskCreationStaticData> tasks = GetTasks((JobId)jobKey);
                    jobData.Tasks = tasks.ToArray();

                }
            }

            // Cleared so that later GetTasks calls find no map and return empty lists.
            sTemporaryJobMap = null;

            return occupationToJobDataMap;
        }

        /// <summary>
        /// Wraps the accumulated values into a JobStaticData and files it under its career. Within
        /// a career, the first job with a given id wins and later ones are dropped. The ref
        /// arguments let this method reset the caller's accumulators for the next job.
        /// </summary>
        static void AddNewJob(Dictionary<ulong, Dictionary<uint, JobStaticData>> careerToJobStaticDataMap, ref int hoursAvailable, 
            ref DaysOfTheWeek daysAvailable, 
            ref float jobStartTime, 
            ref int budget,
            ref int cash,
            ref float experience, 
            ref System.Collections.Generic.List<JobId> parents,
            ref System.Collections.Generic.List<TaskCreationStaticData> tasks,
            ref string mapTagText,
            ref string mapTagIcon,
            ref bool mapTagShowInOffHours,
            JobId jobId, 
            OccupationNames activeCareer,
            ref JobDestinaitonType destinationType,
            ref CommercialLotSubType[] commercialLotSubTypes,
            ref RabbitHoleType rabbitholeType,
            ref int[] durationMinMax,
            ref RabbitHoleType[] rabbitholeTypes,
            ref string jobTitle,
            JobCooldownDefinition[] jobCooldownDefinitions,
            ref string jobInteractionName,
            ref string jobIntroductionKey,
            ref string jobIntroductionWithSimKey,
            ref TNSNames tnsID,
            ref string musicClipName)
        {
            // Parent ids become an array, or stay null. The job's own task list is passed in here;
            // parent tasks are merged only at the end of GenerateOccupationToJobStaticDataMap.
            JobStaticData jobStaticData = new JobStaticData(hoursAvailable, daysAvailable, jobStartTime, budget, cash, experience, (parents == null ? null : parents.ToArray()), tasks, 
                mapTagText, mapTagIcon, mapTagShowInOffHours, destinationType, commercialLotSubTypes, rabbitholeType, durationMinMax, rabbitholeTypes, jobTitle, jobCooldownDefinitions,
                jobInteractionName, jobIntroductionKey, jobIntroductionWithSimKey, tnsID, musicClipName);

            // See if the Career Job map exists.
            Dictionary<uint, JobStaticData> careerJobMap;
            // Adds to an existing career map, or creates one for a career seen for the first time.
            if (careerToJobStaticDataMap.TryGetValue((ulong)activeCareer, out careerJobMap))
            {
                if (!careerJobMap.ContainsKey((uint)jobId))
                {
                    careerJobMap.Add((uint)jobId, jobStaticData);
                }
            }
            else
            {
                // If if it doesn't exist we need to create it before we add the staticData.
                Dictionary<uint, JobStaticData> newCareerJobMap = new Dictionary<uint, JobStaticData>();
                newCareerJobMap.Add((uint)jobId, jobStaticData);
                careerToJobStaticDataMap.Add((ulong)activeCareer, newCareerJobMap);
            }
                   
            // Reset state for the next time
            hoursAvailable = 0;
            daysAvailable = DaysOfTheWeek.All;
            jobStartTime = -1;
            cash = 0;
            experience = 0;
            parents = null;
            tasks = null;
            mapTagText = null;
            mapTagIcon = null;
            mapTagShowInOffHours = false;

            destinationType = JobDestinaitonType.Invalid;
            commercialLotSubTypes = null;
            rabbitholeType = RabbitHoleType.None;
            durationMinMax = null;
            rabbitholeTypes = null;
            musicClipName = null;

            jobInteractionName = null;
            jobIntroductionKey = null;
            jobIntroductionWithSimKey = null;

            tnsID = TNSNames.Invalid;
        }

        /// <summary>
        /// Returns a new list holding the tasks of the job's parents, recursively and in order,
        /// followed by the job's own basic tasks. An unknown job id, or any call while
        /// sTemporaryJobMap is null, gives an empty list.
        /// </summary>
        static System.Collections.Generic.List<TaskCreationStaticData> GetTasks(JobId job)
        {
            System.Collections.Generic.List<TaskCreationStaticData> tasks = new System.Collections.Generic.List<TaskCreationStaticData>();
            JobStaticData jobStaticData;
            if (sTemporaryJobMap != null && sTemporaryJobMap.TryGetValue((uint)job, out jobStaticData))
            {
                // Recurse
                JobId[] parentJobs = jobStaticData.ParentJobIds;
                if (parentJobs != null)
                {
                    for (int i = 0; i < parentJobs.Length; i++)
                    {
                        // Parents are resolved depth first, so a grandparent's tasks come before
                        // its child's, which come before the job's own.
                        System.Collections.Generic.List<TaskCreationStaticData> taskList = GetTasks(parentJobs[i]);
                        tasks.AddRange(taskList);
                    }

                    return AddTemporaryTasks(tasks, jobStaticData.BasicTaskList);
                }
                else
                {
                    return AddTemporaryTasks(tasks, jobStaticData.BasicTaskList);
                }
            }

            return tasks;
        }

        /// <summary>
        /// Appends temporaryTasks to tasks when both are non-null and returns tasks, so a job with
        /// no basic tasks adds nothing.
        /// </summary>
        static System.Collections.Generic.List<TaskCreationStaticData> AddTemporaryTasks(System.Collections.Generic.List<TaskCreationStaticData> tasks, System.Collections.Generic.List<TaskCreationStaticData> temporaryTasks)
        {
            if (tasks != null && temporaryTasks != null)
            {
                tasks.AddRange(temporaryTasks);
            }
            return tasks;
        }

        /// <summary>
        /// Creates plain OccupationStaticData for careers in the OccupationLevelsAndJobs sheet that
        /// the active-career step did not register. A career is added only when it has at least one
        /// row with a Level and has entries in all three of the job, task and tracked-as maps.
        /// </summary>
        static void ParseRemainingOccupationJobs(Dictionary<ulong, System.Collections.Generic.List<XmlDbRow>> occupationLevelJobSpreadsheetXmlData, Dictionary<ulong, System.Collections.Generic.Dictionary<uint, JobStaticData>> careerToJobStaticDataMap, Dictionary<ulong,Dictionary<uint,TaskStaticData>> careerToTaskStaticDataMap, Dictionary<ulong,Dictionary<string,TrackedAsStaticData>> careerToTrackedAsStaticDataMap)
        {
            // This is the case where we DON'T have an Active Career Implemented, but still need to create ourselves 
            // some occupations based off things in the spread sheet.
            if (occupationLevelJobSpreadsheetXmlData == null)
            {
                return;
            }

            // These are the jobs that exist that AREN'T Active Careers.
            foreach (KeyValuePair<ulong, System.Collections.Generic.List<XmlDbRow>> xmlDataPair in occupationLevelJobSpreadsheetXmlData)
            {
                ulong career = xmlDataPair.Key;

                // If we've already got some, then we're done
                if (Occupation.sOccupationStaticDataMap != null && Occupation.sOccupationStaticDataMap.ContainsKey(career))
                {
                    continue;
                }

                // Create the OccupationLevelStaticData
                Dictionary<int, OccupationLevelStaticData> levelStaticDataMap = null;
                // Any Level other than -1 is accepted here, including 0, unlike the active-career
                // path, which requires a positive level. Each Level may appear only once per
                // career, because Dictionary.Add rejects a duplicate key.
                foreach (XmlDbRow occpuationJobLevelRow in xmlDataPair.Value)
                {
                    JobId[] randomJobs = null;
                    int[] randomJobWeights = null;
                    float randomJobCooldowmTime = 0;
                    float randomJobSpawnDurationFromStartTime = 0;
                    float randomJobSpawnDurationCap = 0;

                    int[] randomJobCounts = null;
                    int[] randomJobCountWeights = null;

                    // Check to see if we've got a level we can process here.
                    int level = occpuationJobLevelRow.GetInt(kCareerLevel, -1);
                    if (level != -1)
                    {
                        ParseRandomJobInformation((OccupationNames)career, level, occpuationJobLevelRow, ref randomJobs, ref randomJobWeights, ref randomJobCooldowmTime, ref randomJobSpawnDurationFromStartTime, ref randomJobSpawnDurationCap, ref randomJobCounts, ref randomJobCountWeights);
                        OccupationLevelStaticData occupationLevelStaticData = new OccupationLevelStaticData(randomJobs, randomJobWeights, randomJobCounts, randomJobCountWeights, randomJobCooldowmTime, randomJobSpawnDurationFromStartTime, randomJobSpawnDurationCap);
                        if (levelStaticDataMap == null)
                        {
                            levelStaticDataMap = new Dictionary<int, OccupationLevelStaticData>();
                        }

                        levelStaticDataMap.Add(level, occupationLevelStaticData);
                    }
                }               

                Dictionary<uint, JobStaticData> jobStaticDataMap;
                Dictionary<uint, TaskStaticData> taskStaticDataMap;
                Dictionary<string, TrackedAsStaticData> trackedAsMappingsStaticDataMap;

                if (levelStaticDataMap != null && careerToJobStaticDataMap.TryGetValue(career, out jobStaticDataMap) && careerToTaskStaticDataMap.TryGetValue(career, out taskStaticDataMap) && careerToTrackedAsStaticDataMap.TryGetValue(career, out trackedAsMappingsStaticDataMap))
                {
                    if (Occupation.sOccupationStaticDataMap == null)
                    {
                        Occupation.sOccupationStaticDataMap = new Dictionary<ulong, OccupationStaticData>();
                    }

                    OccupationStaticData staticOccupationData = new OccupationStaticData(jobStaticDataMap, taskStaticDataMap, levelStaticDataMap, trackedAsMappingsStaticDataMap);
                    Occupation.sOccupationStaticDataMap.Add(career, staticOccupationData);
                }
            }
        }

        /// <summary>
        /// Sets the fired-for-inappropriate-behaviour key on each occupation. Rows that are invalid
        /// or unregistered are skipped, and the inappropriate-action map is then built.
        /// </summary>
        static void ParseRemainingOccupationStaticData(XmlDbTable inappropriateActionsTable, XmlDbTable occupationsTable)
        {
            // Go through the Occupations and grab all the TNS information out.
            foreach (XmlDbRow occupationRow in occupationsTable.Rows)
            {
                OccupationNames occupation;
                if (!occupationRow.TryGetEnum(kOccupationColumnName, out occupation, OccupationNames.Undefined))
                {
                    continue;
                }

                OccupationStaticData staticData;
                if (!Occupation.sOccupationStaticDataMap.TryGetValue((ulong)occupation, out staticData))
                {
                    continue;
                }

                // The key is the OccupationLevelsAndJobs occupations path plus the row's
                // Inappropriate_Text cell. It is set on active careers and plain occupations
                // alike.
                staticData.FiredForInappropriateBehaviorLocalizationKey = kLocalizationPathFireForInappropriateActionsTns + occupationRow.GetString(kOccupationTextFiredForInappropriateBehavior);
            }

            // Parse all the inappropriate actions
            Occupation.sInappropriateActionStaticDataMap = GenerateInappropriateActionsStaticDataMap(inappropriateActionsTable);
        }                

        /// <summary>
        /// Builds per-occupation task maps from the Tasks tab. Parsing stops at the first row whose
        /// occupation or task id does not parse and returns what was built, so later rows are not
        /// read. Within an occupation, the first row for a task id wins. Experience and cash
        /// default to 0 when missing.
        /// </summary>
        static Dictionary<ulong, Dictionary<uint, TaskStaticData>> GenerateOccupationToTaskStaticDataMap(XmlDbTable tasksTable)
        {
            Dictionary<ulong, System.Collections.Generic.Dictionary<uint, TaskStaticData>> occupationToTaskDataMap = new Dictionary<ulong, System.Collections.Generic.Dictionary<uint, TaskStaticData>>();

            foreach (XmlDbRow row in tasksTable.Rows)
            {
                OccupationNames occupation;
                // The occupation is read from the ActiveCareer column, the same column name the
                // Jobs tab uses.
                if (!row.TryGetEnum(kActiveCareerColumnName, out occupation, OccupationNames.Undefined))
                {
                    return occupationToTaskDataMap;
                }

                TaskId task;
                if (!row.TryGetEnum(kTaskId, out task, TaskId.Invalid))
                {
                    return occupationToTaskDataMap;
                }

                float experience = row.GetFloat(kTaskXp, 0);
                int cash = row.GetInt(kTaskCash, 0);
                string trackedAs = row.GetString(kTaskTrackedAs);

                TaskStaticData taskStaticData = new TaskStaticData(experience, cash, trackedAs);

                Dictionary<uint, TaskStaticData> taskMap;
                if (occupationToTaskDataMap.TryGetValue((ulong)occupation, out taskMap))
                {
                    // If we've already parsed it continue on, don't do do a duplicate add.
                    if (taskMap.ContainsKey((uint)task))
                    {
                        continue;
                    }

                    taskMap.Add((uint)task, taskStaticData);
                }
                else
                {
                    Dictionary<uint, TaskStaticData> newTaskMap = new Dictionary<uint, TaskStaticData>();
                    newTaskMap.Add((uint)task, taskStaticData);
                    occupationToTaskDataMap.Add((ulong)occupation, newTaskMap);
                }
            }

            return occupationToTaskDataMap;
        }

        /// <summary>
        /// Builds per-occupation tracked-as maps keyed by the Tracked_As_ID string. Parsing stops
        /// at the first row whose occupation or type does not parse and returns what was built. A
        /// repeated id within an occupation keeps its first row.
        /// </summary>
        static Dictionary<ulong, Dictionary<string, TrackedAsStaticData>> GenerateTrackedAsMappingsStaticDataMap(XmlDbTable trackedAsTable)
        {
            Dictionary<ulong, System.Collections.Generic.Dictionary<string, TrackedAsStaticData>> occupationToTrackedAsDataMap = new Dictionary<ulong, System.Collections.Generic.Dictionary<string, TrackedAsStaticData>>();

            foreach (XmlDbRow row in trackedAsTable.Rows)
            {
                OccupationNames occupation;
                if (!row.TryGetEnum(kTrackedAsOccupation, out occupation, OccupationNames.Undefined))
                {
                    return occupationToTrackedAsDataMap;
                }

                string id = row.GetString(kTrackedAsID);

                TaskTrackedAsTypes trackedAsType;
                if (!row.TryGetEnum(kTrackedAsType, out trackedAsType, TaskTrackedAsTypes.CheckMark))
                {
                    return occupationToTrackedAsDataMap;
                }

                string textSingular = row.GetString(kTrackedAsTextSingular);
                string textPlural = row.GetString(kTrackedAsTextPlural);

                TrackedAsStaticData trackedAsStaticData = new TrackedAsStaticData(trackedAsType, textSingular, textPlural);

                Dictionary<string, TrackedAsStaticData> trackedAsMap;
                if (occupationToTrackedAsDataMap.TryGetValue((ulong)occupation, out trackedAsMap))
                {
                    // If we've already got one we don't need to do anything.
                    if (!trackedAsMap.ContainsKey(id))
                    {
                        trackedAsMap.Add(id, trackedAsStaticData);
                    }
                    
                }
                else
                {
                    // We need to create the category map and set it.
                    Dictionary<string, TrackedAsStaticData> newTrackedAsMap = new Dictionary<string, TrackedAsStaticData>();
                    newTrackedAsMap.Add(id, trackedAsStaticData);
                    occupationToTrackedAsDataMap.Add((ulong)occupation, newTrackedAsMap);
                }
            }

            return occupationToTrackedAsDataMap;
        }

        /// <summary>
        /// Builds the event-keyed map of inappropriate actions. Parsing stops at the first row
        /// whose event type does not parse. Each event type may appear only once, since Add rejects
        /// a duplicate key.
        /// </summary>
        static Dictionary<uint, InappropriateActionStaticData> GenerateInappropriateActionsStaticDataMap(XmlDbTable inappropriateActionsTable)
        {
            Dictionary<uint, InappropriateActionStaticData> inappropriateActionsStaticDataMap = new Dictionary<uint, InappropriateActionStaticData>();

            foreach (XmlDbRow row in inappropriateActionsTable.Rows)
            {
                Sims3.Gameplay.EventSystem.EventTypeId eventTypeId;
                if (!row.TryGetEnum(kInappropriateActionsEventTypeId, out eventTypeId, Sims3.Gameplay.EventSystem.EventTypeId.kEventNone))
                {
                    return inappropriateActionsStaticDataMap;
                }

                int priority = row.GetInt(kInappropriateActionsPriority);

                string scoldingTnsLocalizationKey = kLocalizationPathCaughtForInappropriateActionsTns + row.GetString(kInappropriateActionsScoldingTnsLocalizationKey);

                inappropriateActionsStaticDataMap.Add((uint)eventTypeId, new InappropriateActionStaticData(eventTypeId, priority, scoldingTnsLocalizationKey));
            }

            return inappropriateActionsStaticDataMap;
        }
        #endregion

        #region Convenience Methods
        /// <summary>
        /// Implemented by each concrete career.
        /// </summary>
        public abstract bool IsActiveCareerAvailable();

        /// <summary>
        /// Returns false for a null sim, for Undefined, for a career with no parsed static data
        /// (including when parsing has not run), for the sim's current career and for a non-human
        /// sim. Any parsed occupation passes the static-data test, not only active careers.
        /// </summary>
        public static bool CanAddActiveCareer(SimDescription simDescription, OccupationNames activeCareer)
        {
            if (simDescription == null || activeCareer == OccupationNames.Undefined || Occupation.sOccupationStaticDataMap == null || !Occupation.sOccupationStaticDataMap.ContainsKey((ulong)activeCareer))
            {
                return false;
            }

            // Can't add the career the sim already has.
            Occupation currentOccupation = simDescription.Occupation;
            if (currentOccupation != null && currentOccupation.mCareerGuid == activeCareer)
            {
                return false;
            }

            if (!simDescription.IsHuman)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns null when the map is missing, the occupation is absent, or its entry is plain
        /// OccupationStaticData, as created for careers without an active-career class.
        /// </summary>
        public static ActiveCareerStaticData GetActiveCareerStaticData(OccupationNames occupation)
        {
            OccupationStaticData staticData;
            if (Occupation.sOccupationStaticDataMap != null && Occupation.sOccupationStaticDataMap.TryGetValue((ulong)occupation, out staticData))
            {
                return staticData as ActiveCareerStaticData;
            }

            return null;
        }

        public static bool JoinActiveCareer(Sim simAcquiringActiveCareer, OccupationNames occupation)
        {
            // Passes the career through AcquireOccupationParameters and returns whether the sim
            // acquired it.
            AcquireOccupationParameters param = new AcquireOccupationParameters(occupation, true, true);
            return simAcquiringActiveCareer.AcquireOccupation(param);
        }

        /// <summary>
        /// Shows the career selection UI with CareerManager's static occupation for this career as
        /// the only entry. Returns false without showing anything when CareerManager has no such
        /// occupation.
        /// </summary>
        public static bool OfferActiveCareer(Sim sim, OccupationNames activeCareer)
        {
            Occupation staticOccupation = CareerManager.GetStaticOccupation(activeCareer);
            if (staticOccupation != null)
            {
                List<IOccupationEntry> occupationEntries = new List<IOccupationEntry>(1);
                occupationEntries.Add((IOccupationEntry)staticOccupation);
                CareerSelectionModel.Singleton.ShowActiveCareerSelection(sim, sim.ObjectId, occupationEntries);
                return true;
            }

            return false;
        }

        public static bool ActiveCareerInstalled
        {
            get
            {
                // True when GameUtils reports the product version given by this numeric literal as
                // installed.
                if (GameUtils.IsInstalled((ProductVersion)1460392u))
                {
                    return true;
                }
                return false;
            }
        }

        public static bool ActiveCareerShowGeneralLesson
        {
            get
            {
                // Reports whether GameUtils treats the product version given by this literal as
                // installed.
                return GameUtils.IsInstalled((ProductVersion)264232u);
            }
        }

        /// <summary>
        /// Prefixes sLocalizationKey and a colon, so WeeklyStipendHeadlineEffectCaption resolves as
        /// Gameplay/ActiveCareer/ActiveCareer:WeeklyStipendHeadlineEffectCaption.
        /// </summary>
        static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        protected override string RetirementStingName
        {
            get
            {
                return kActiveCareerRetirementStingName;
            }
        }

        const string kActiveCareerRetirementStingName = "sting_retirement";

        /// <summary>
        /// Age prefixes are indexed 0 for teen, 1 for young adult and adult, and 2 for elder;
        /// gender letters are indexed 0 for female and 1 for male, matching the index mapping in
        /// GetUniformKeyForLevel. AddAnyUniformsForCurrentLevelToWardrobe walks all six
        /// combinations.
        /// </summary>
        readonly string[] kActiveCareerUniformPrefixAges = new string[] { "t_", "a_", "e_" };
        readonly string[] kActiveCareerUniformPrefixGender = new string[] { "f", "m" };
        #endregion

        #region HeadlineEffects
        /// <summary>
        /// Hides the base constant with new. It is the texture slot that the headline effects below
        /// fill with the career icon.
        /// </summary>
        public new const int kHeadlineTextureOverrideIndex = 3;

        const string sLocalizationKey = "Gameplay/ActiveCareer/ActiveCareer";
        public const string kEffectStipend = "ep2ActiveCareerJobStipend";

        /// <summary>
        /// Shows the stipend headline with the career's headline icon and a localized caption
        /// carrying the amount. Nothing is shown for careers without ActiveCareerStaticData.
        /// </summary>
        public static void ShowWeeklyStipendEffect(Sim sim, OccupationNames occupation, int amount)
        {
            ActiveCareerStaticData occupationData = GetActiveCareerStaticData(occupation);
            if (occupationData == null)
            {
                return;
            }
            
            ShowHeadlineEffect(sim, occupationData.HeadlineIcon, LocalizeString("WeeklyStipendHeadlineEffectCaption", amount));
        }

        /// <summary>
        /// Creates the stipend effect, puts the icon's 64-bit hash into the override slot and the
        /// caption into the headline text, attaches it to the sim and plays it once. The headline
        /// cheat flag suppresses it entirely.
        /// </summary>
        public static void ShowHeadlineEffect(Sim sim, string icon, string caption)
        {
            if (Cheats.sHeadlineEffectsHidden)
            {
                return;
            }

            VisualEffect effect = VisualEffect.Create(kEffectStipend);
            effect.SetEffectTextureOverride(ResourceUtils.HashString64(icon), kHeadlineTextureOverrideIndex, 0);
            effect.SetEffectHeadlineTextureOverride(caption);

            sim.ParentHeadlineFx(effect);

            effect.SubmitOneShotEffect(VisualEffect.TransitionType.NONE);
        }

        const string kCoworkerTitle = "Gameplay/Excel/Careers/Business:Coworker";

        /// <summary>
        /// Picks a star count from the share of the XP range gained and plays the matching effect.
        /// total is xpGained divided by highEndXP minus lowEndXP, so 50 XP over a range of 0 to 100
        /// gives 0.5.
        /// </summary>
        public static void ShowJobCompletionXpEffect(Sim sim, string icon, float xpGained, int lowEndXP, int highEndXP, int moneyEarned)
        {
            if (Cheats.sHeadlineEffectsHidden)
            {
                return;
            }

            // We add 1 because we always have a star for completing the job (if we complete it).
            bool jobPaysMoney = moneyEarned > 0;
            // One star is always given, and each kJobCompletionXPGainScale threshold that total
            // exceeds adds another. The loop stops at the first threshold that total does not
            // exceed, so exceeding the first two thresholds but not the third gives 3 stars.
            int numStars = 1;
            float total = (float)xpGained / (float)(highEndXP - lowEndXP);

            // Determine number of stars from bucketing using percentage.
            int i;
            for (i = 0; i < kJobCompletionXPGainScale.Length; ++i)
            {
                if (total <= kJobCompletionXPGainScale[i])
                {
                    break;
                }
                ++numStars;
            }

            // Jobs that paid money use the ep2ActiveCareerStar effects and show the money amount
            // as headline text. Unpaid jobs use the activeCareerJobAndStar effects with no text.
            string effectName = "activeCareerJobAndStar" + numStars;
            if (jobPaysMoney)
            {
                // these are the EP 2 specific effects
                effectName = "ep2ActiveCareerStar" + numStars;
            }

            VisualEffect effect = VisualEffect.Create(effectName);
            effect.SetEffectTextureOverride(ResourceUtils.HashString64(icon), kHeadlineTextureOverrideIndex, 0);
            if (jobPaysMoney)
            {
                effect.SetEffectHeadlineTextureOverride(Localization.LocalizeString("Ui/Global/Money:Money", moneyEarned));
            }
            sim.ParentHeadlineFx(effect);
            effect.SubmitOneShotEffect(VisualEffect.TransitionType.NONE);
        }

        public static void ShowXpEffect(Sim sim, string icon, int numStars)
        {
            // Clamps to 1 through 5, so the name is one of activeCareerJobAndStar1 to
            // activeCareerJobAndStar5; a request for 7 shows 5 stars. Unlike the other headline
            // helpers here, this one does not check the headline cheat flag itself.
            numStars = MathUtils.Clamp(numStars, 1, 5);
            string effectName = "activeCareerJobAndStar" + numStars;

            VisualEffect effect = VisualEffect.Create(effectName);
            effect.SetEffectTextureOverride(ResourceUtils.HashString64(icon), kHeadlineTextureOverrideIndex, 0);

            sim.ParentHeadlineFx(effect);
            effect.SubmitOneShotEffect(VisualEffect.TransitionType.NONE);
        }

        /// <summary>
        /// Pays cash straight to the sim's funds. When the sim has an occupation, the amount is
        /// also added to MoneyEarnedDuringWorkDay, raises the self-employment event and shows a
        /// headline with the amount as text. It bypasses PayOwnerSim, so this money does not count
        /// toward the pension total.
        /// </summary>
        public static void PaySimForNonJobWork(Sim sim, int cash)
        {
            sim.ModifyFunds(cash);

            if (sim.Occupation != null)
            {
                // add it to the total amount earned for this work day
                sim.Occupation.MoneyEarnedDuringWorkDay += cash;

                // This is used for things like the self-employment reward.
                EventTracker.SendEvent(new IncrementalEvent(EventTypeId.kEarnedMoneyFromSelfEployment, sim, null, (float)cash));

                // Show the headline for it.
                ActiveCareerStaticData occupationData = Occupation.GetOccupationStaticData(sim.Occupation.Guid) as ActiveCareerStaticData;
                if (occupationData != null)
                {
                    ActiveCareer.ShowHeadlineEffect(sim, occupationData.HeadlineIcon, cash.ToString());
                }
            }
        }

        [Tunable]
        [TunableComment("If the sim's job times out but you are on the same lot, we increase the timeout by these many hours. Positive float. Initial GPE default: 2f.")]
        public static float kTemporaryTimeoutIncreaseForJob = 2f;

        [TunableComment("How many Sim minutes the Sim's cell phone will ring when losing a random customer. Initial GPE default: 15f.")]
        [Tunable]
        public static float kLostCustomerCallTimeOut = 15f;
        #endregion

        #region Interactions
        /// <summary>
        /// Builds the go-to-job interaction for the current job, or for a random visible job when
        /// none is current; the job passed on may be null when none is available.
        /// GetInteractionToTakeSimToWork falls back to an office visit when the result is null.
        /// </summary>
        public Interactions.InteractionInstance CreateGoToActiveCareerJobInteraction(Callback onStartup, Callback onCompleted, Callback onFailed)
        {
            Job currentOrRandomJob = GetCurrentOrRandomActiveJob();
            return CreateGoToActiveCareerJobInteraction(currentOrRandomJob, onStartup, onCompleted, onFailed);
        }

        public Interactions.InteractionInstance CreateGoToActiveCareerJobInteraction()
        {
            Job currentOrRandomJob = GetCurrentOrRandomActiveJob();
            return CreateGoToActiveCareerJobInteraction(currentOrRandomJob);
        }

        /// <summary>
        /// Prefers the current job; otherwise picks a uniformly random visible job. Returns null if
        /// the list is null or empty.
        /// </summary>
        public Job GetCurrentOrRandomActiveJob()
        {
            Job job = CurrentJob;
            if (job == null)
            {
                List<Job> jobs = PlayerVisibleJobs;
                if (jobs == null || jobs.Count == 0)
                {
                    return null;
                }

                int randomIndex = RandomUtil.GetInt(0, jobs.Count - 1);
                job = jobs[randomIndex];
            }

            return job;
        }

        #endregion

        /// <summary>
        /// Lot subtype the career works from. The base returns none, which makes
        /// GetNearestLotForActiveCareer return null and ActiveCareerLotID 0; subclasses override it
        /// to get a work lot.
        /// </summary>
        public virtual CommercialLotSubType RequiredLotType
        {
            get
            {
                return CommercialLotSubType.kLotSubTypeNone;
            }
        }

        /// <summary>
        /// Walks every non-special household and calls RepairLocation on each member's active
        /// career; sims without an active career are passed over.
        /// </summary>
        public static void FixUpActiveCareers()
        {
            foreach (Household h in Household.sHouseholdList)
            {
                if (h.IsSpecialHousehold)
                {
                    continue;
                }

                foreach (SimDescription sim in h.AllSimDescriptions)
                {
                    ActiveCareer ac = sim.OccupationAsActiveCareer;
                    if (ac != null)
                    {
                        ac.RepairLocation();
                    }
                }
            }
        }

        /// <summary>
        /// Steps forward one day at a time until it reaches a day in the current level's work days.
        /// With work days Monday and Wednesday and currentDay Monday, Tuesday is skipped and
        /// Wednesday returned. If no other day qualifies, the walk wraps around and returns
        /// currentDay.
        /// </summary>
        protected DaysOfTheWeek GetNextWorkDay(DaysOfTheWeek currentDay)
        {
            XpBasedCareerLevelStaticData levelData = GetCurrentLevelStaticDataForXpBasedCareer();
            DaysOfTheWeek day = SimClock.DayAfter(currentDay);
            while ((levelData.DaysOfWeekToWork & day) == 0)
            {
                day = SimClock.DayAfter(day);
                if (day == currentDay)
                {
                    return currentDay;
                }
            }

            return day;
        }

        #region Private Methods
        /// <summary>
        /// Removes job-creation and stipend alarms; the work-day start and end alarms are not
        /// touched here.
        /// </summary>
        void UnregisterAlarms()
        {
            RemoveJobCreationAlarms();
            RemoveWeeklyStipendAlarm();
        }

        void RemoveWeeklyStipendAlarm()
        {
            // The handle is reset after removal so no stale handle is kept.
            AlarmManager.Global.RemoveAlarm(mWeeklyStipendAlarm);
            this.mWeeklyStipendAlarm = AlarmHandle.kInvalidHandle;
        }

        /// <summary>
        /// Lot id of the nearest qualifying lot, or 0 when there is none.
        /// </summary>
        ulong GetNearestLotIdForActiveCareer()
        {
            Lot lot = GetNearestLotForActiveCareer();
            if (lot == null)
            {
                return 0;
            }
            else
            {
                return lot.LotId;
            }
        }

        /// <summary>
        /// Finds the commercial lot of RequiredLotType closest to the active household's home lot,
        /// not the career owner's. Returns null when the career needs no lot type, there is no
        /// active household, or no lot of that type exists. The first lot sets the baseline and
        /// only a strictly smaller distance replaces it, so ties keep the earlier lot.
        /// </summary>
        public Lot GetNearestLotForActiveCareer()
        {
            Lot result = null;

            if (RequiredLotType != CommercialLotSubType.kLotSubTypeNone)
            {
                if (Household.ActiveHousehold != null)
                {
                    Lot lot = Household.ActiveHousehold.LotHome;

                    float lowestDistance = float.MaxValue;

                    List<Lot> commercialLots = LotManager.GetCommercialLots(RequiredLotType);
                    if (commercialLots != null)
                    {
                        float distance;
                        foreach (Lot l in commercialLots)
                        {
                            if (result == null)
                            {
                                result = l;

                                lowestDistance = lot.GetDistanceToObject(l);
                            }
                            else
                            {
                                distance = lot.GetDistanceToObject(l);
                                if (distance < lowestDistance)
                                {
                                    result = l;
                                    lowestDistance = distance;
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }
        #endregion

        #region Overrides
        public override void Cleanup()
        {
            base.Cleanup();
            UnregisterAlarms();
        }

        public override Sims3.Gameplay.Careers.Occupation Clone()
        {
            // MemberwiseClone is shallow, so the clone shares reference fields such as
            // mSimsAssessed with this instance until one of them replaces the reference.
            Sims3.Gameplay.ActiveCareer.ActiveCareer clone = (Sims3.Gameplay.ActiveCareer.ActiveCareer)this.MemberwiseClone();
            return clone;
        }

        public override float StartTime
        {
            get
            {
                // Uses the current level's start time, or its downtown counterpart in a downtown
                // world. Falls back to the base value when the level has no
                // ActiveCareerLevelStaticData.
                ActiveCareerLevelStaticData staticData = GetCurrentLevelStaticDataForActiveCareer();

                if(staticData != null)
                {
                    if (GameUtils.IsDowntownWorld())
                    {
                        return staticData.DowntownStartTime;
                    }

                    return staticData.StartTime;
                }
                
                return base.StartTime;
            }
        }

        public override float FinishTime
        {
            get
            {
                ActiveCareerLevelStaticData staticData = GetCurrentLevelStaticDataForActiveCareer();

                if (staticData != null)
                {
                    if (GameUtils.IsDowntownWorld())
                    {
                        return (staticData.DowntownStartTime + staticData.DowntownDayLength) % 24.0f;
                    }

                    // The finish time wraps past midnight with modulo 24: a start of 20 and a day
                    // length of 8 give 28 % 24 = 4. The downtown branch above wraps the same way.
                    return (staticData.StartTime + staticData.DayLength) % 24.0f;
                }

                return base.FinishTime;
            }
        }

        #region Active Career Occupation overrides
        public override bool OnLoadFixup(bool isQuitCareer)
        {
            // Returns false when the base load step fails. On vacation the career is treated as
            // inactive; in the future world the result depends only on AvailableInFutureWorld. For
            // an active career that is not being quit, the work-day and stipend alarms are
            // scheduled again, since they are never persisted, and the current job runs its own
            // load step. True is returned even when the alarms were skipped.
            bool baseFixed = base.OnLoadFixup(isQuitCareer);
            if (!baseFixed)
            {
                return false;
            }

            bool valid = !GameUtils.IsOnVacation() && !GameUtils.IsFutureWorld();

            if (GameUtils.IsFutureWorld())
            {
                valid = this.AvailableInFutureWorld;
            }

            if (!isQuitCareer)
            {
                if (valid)
                {
                    OnSetupWorkDayAlarms(false);

                    SetupWeeklyStipendAlarm();

                    // Need to check & make sure the current job data is still valid.
                    if (CurrentJob != null)
                    {
                        CurrentJob.OnLoadFixup();
                    }
                }
            }

            return true;
        }

        public override void OnOwnerBecameSelectable()
        {
            base.OnOwnerBecameSelectable();
            OwnerBecameSelectableCleanup();
        }

        protected void OwnerBecameSelectableCleanup()
        {
            SetupWeeklyStipendAlarm();
            // Passes false so existing job-creation alarms are kept when the work-day alarms are
            // rebuilt.
            OnSetupWorkDayAlarms(false);
        }

        public override void OnOwnerBecameUnselectable()
        {
            base.OnOwnerBecameUnselectable();
            OwnerUnselectableCleanup();
        }

        protected void OwnerUnselectableCleanup()
        {
            // Runs the work-day end handler right away, so the day's end-of-work handling happens
            // when the owner stops being selectable. It then removes the stipend alarm and calls
            // CleanUpAlarmHandles.
            RegularWorkDayEndAlarmHandler();
            RemoveWeeklyStipendAlarm();
            CleanUpAlarmHandles();
        }
        #endregion

        public override float WakeupTime
        {
            get
            {
                // Same downtown choice as StartTime, but falls back to 0 rather than the base
                // value when level data is missing.
                ActiveCareerLevelStaticData staticData = GetCurrentLevelStaticDataForActiveCareer();

                if (staticData != null)
                {
                    if (GameUtils.IsDowntownWorld())
                    {
                        return staticData.DowntownWakeupTime;
                    }

                    return staticData.WakeupTime;
                }

                return 0;
            }
        }

        public override bool UsesJobTracker
        {
            get
            {
                // Reads the Can_Use_Job_Tracker flag parsed from the career's ActiveCareers row.
                return GetOccupationStaticDataForActiveCareer().UsesJobTracker;
            }
        }

        public override string GetHoursUntilWorkString()
        {
            // Open-hours careers always report open hours. Otherwise the text says the sim is on
            // the job during a work hour, or else how long until work starts.
            if (HasOpenHours)
            {
                return Localization.LocalizeString("Ui/Caption/Hud/CareerPanel:OpenHours");
            }

            if (IsWorkHour(SimClock.CurrentTime()))
            {
                return Localization.LocalizeString("Ui/Caption/Hud/CareerPanel:OnTheJob");
            }

            return Localization.LocalizeString("Ui/Caption/Hud/CareerPanel:StartsIn", GetHoursUntilWorkStringRaw());
        }        

        public override InteractionInstance GetInteractionToTakeSimToWork()
        {
            // Prefers an interaction that goes to the current or a random job. Only if that gives
            // nothing and the current level requires the office does it fall back to visiting the
            // nearest career lot, which also needs an instantiated owner sim. Otherwise null is
            // returned.
            InteractionInstance interaction = CreateGoToActiveCareerJobInteraction();
            if (interaction == null)
            {
                ActiveCareerLevelStaticData data = GetCurrentLevelStaticDataForActiveCareer();
                if (data != null)
                {
                    if (data.RequiredInOffice)
                    {
                        Lot lot = LotManager.GetLot(ActiveCareerLotID);
                        if (lot != null)
                        {
                            Sim sim = OwnerSim;
                            if (sim != null)
                            {
                                interaction = VisitCommunityLot.Singleton.CreateInstance(lot, sim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
                            }
                        }
                    }
                }
            }

            return interaction;

        }

        public override Sims3.Gameplay.Abstracts.GameObject OfficeLocation
        {
            get
            {
                // The office is the nearest lot of the required type, and only for levels marked
                // Required_In_Office; null otherwise.
                ActiveCareerLevelStaticData data = GetCurrentLevelStaticDataForActiveCareer();
                if (data == null)
                {
                    return null;
                }

                if (data.RequiredInOffice)
                {
                    Lot lot = GetNearestLotForActiveCareer();
                    return lot;
                }

                return null;                
            }
        }

        public override bool CanTeleportToWork()
        {
            // Teleporting is allowed exactly when the current level requires the office.
            ActiveCareerLevelStaticData data = GetCurrentLevelStaticDataForActiveCareer();
            if (data == null)
            {
                return false;
            }

            return data.RequiredInOffice;
        }

        public override string GetCurLevelCoworkerTitle(SimDescription coworker)
        {
            // Every coworker gets the same localized Coworker title, whoever the sim is.
            return Localization.LocalizeString(kCoworkerTitle);
        }

        public override bool IsAllowedToWork()
        {
            // Any work hour on a work day allows work; outside those hours the base class decides.
            if (IsWorkDay && IsWorkHour(SimClock.CurrentTime()))
            {
                return true;
            }
            return base.IsAllowedToWork();
        }

        /// <summary>
        /// Rebuilds the work-day alarms from the current level's schedule. Existing start, end and
        /// two-hour handles are removed first, so repeated calls do not stack alarms. The alarms
        /// are never persisted, which is why the load and selection paths call this again.
        /// </summary>
        protected override void OnSetupWorkDayAlarms(bool removeJobCreationAlarms)
        {
            AlarmManager globalAlarmManager = AlarmManager.Global;

            // First remove all the alarms that already exist.
            globalAlarmManager.RemoveAlarm(mRegularWorkDayStartHandle);
            globalAlarmManager.RemoveAlarm(mRegularWorkDayEndHandle);
            globalAlarmManager.RemoveAlarm(mRegularWorkDayTwoHoursBeforeStartHandle);

            if (removeJobCreationAlarms)
            {
                RemoveJobCreationAlarms();
            }
            // Get the hour and day of week.
            DaysOfTheWeek days = this.DaysOfWeekToWork;

            float startTime = this.StartTime;

            // The start alarm fires at StartTime on each work day.
            mRegularWorkDayStartHandle = globalAlarmManager.AddAlarmDay(startTime, days, RegularWorkDayStartAlarmHandler, "ActiveCareer: Work day start", AlarmType.NeverPersisted, OwnerDescription);

            SetupTwoHourBeforeStartHandle();

            // For the end day alarm - it is one day after the start time of the day when the end time is on the next day
            DaysOfTheWeek daysForEnd = DaysOfTheWeek.None;;
            float endTime = this.FinishTime;
            // When the shift ends past midnight, the end alarm moves to the following days. A
            // Friday shift from 20 with length 8 ends at 4, so the end alarm is set for Saturday
            // at 4. Equal start and finish times also take the next-day branch.
            if (endTime > startTime)
            {
                daysForEnd = days;
            }
            else
            {
                List<DaysOfTheWeek> prevDays = new List<DaysOfTheWeek>();
                foreach (DaysOfTheWeek day in ParserFunctions.ParseDayFlagFieldToDayList (days))
                {
                    prevDays.Add(SimClock.DayAfter(day));
                }
                daysForEnd = ParserFunctions.ParseListOfDaysToFlagEnum(prevDays);
            }
            mRegularWorkDayEndHandle = globalAlarmManager.AddAlarmDay(endTime, daysForEnd, RegularWorkDayEndAlarmHandler, "ActiveCareer: Work day end", AlarmType.NeverPersisted, OwnerDescription);
        }

        protected override void RegularWorkDayTwoHourBeforeStartAlarmHandler()
        {
            // Replaces the base two-hour warning with a single call to TryGiveDayOffForHoliday.
            TryGiveDayOffForHoliday();
        }

        protected override void RegularWorkDayEndAlarmHandler()
        {
            // Runs the base end-of-day handling, then forgets the day's assessed sims. When the
            // career uses the job tracker and no job is still active, the level's perfect-job
            // bonus XP is granted and a five-star effect is shown. Finally, a current job on a lot
            // the sim has left has its location cleared.
            base.RegularWorkDayEndAlarmHandler();

            if (mSimsAssessed != null)
            {
                mSimsAssessed.Clear();
                mSimsAssessed = null;
            }

            Sim sim = OwnerSim;
            // See if we've already got Jobs for the day.
            if (NumActiveJobs == 0 && UsesJobTracker)
            {
                // Bonus if we got to try to run our jobs, but didn't get any customers.
                ActiveCareerLevelStaticData activeCareerLevelStaticData = GetCurrentLevelStaticDataForActiveCareer();
                if (activeCareerLevelStaticData != null)
                {
                    // The bonus needs level data; the five-star effect also needs an instantiated
                    // sim and headline effects not hidden by the cheat flag.
                    UpdateXp (activeCareerLevelStaticData.DailyPerfectJobBonusExperience);
                    if (!Cheats.sHeadlineEffectsHidden && sim != null)
                    {
                        ActiveCareerStaticData activeCareerData = Occupation.GetOccupationStaticData(this.Guid) as ActiveCareerStaticData;
                        ShowXpEffect(sim, activeCareerData.HeadlineIcon, 5);
                    }
                }

                
            }

            // If the sim has left the lot & we haven't finished the job (we should have from our idle behavior) 
            // make sure we cleanup the job properly here.
            Job currentJob = CurrentJob;
            if (currentJob != null)
            {
                // The location is cleared only when the sim is known and away from the job's lot;
                // a sim still on that lot keeps the job.
                if (sim != null && currentJob.Lot != sim.LotCurrent)
                {
                    ClearCurrentJobLocationIfNecessary();
                }
            }
        }

        protected override void OnLevelUp()
        {
            // Start and finish times come from the level's static data, so a level change can
            // change the schedule; alarms and outfit are refreshed for the new level.
            base.OnLevelUp();

            // Alarm changes due to Customer management
            SetupWorkDayAlarms();

            SetOccupationOutfitForCurrentLevel();
        }

        public override void LeaveJob(bool showTNS, Career.LeaveJobReason reason)
        {
            base.LeaveJob(showTNS, reason);
            LeaveJobNow(reason);
        }

        protected override void LeaveJobNow(Career.LeaveJobReason reason)
        {
            // Clears what this class keeps while employed: job-creation and stipend alarms, the
            // current job location, the assessment record, the career's map tags and any active
            // career opportunity. Map tags and the opportunity are touched only when the owner sim
            // is instantiated.
            base.LeaveJobNow(reason);
            UnregisterAlarms();
            Sim sim = OwnerDescription.CreatedSim;
            this.mCurrentJobLocation = null;
            mSimsAssessed = null;

            if (sim != null)
            {
                MapTagManager mapTagManager = sim.MapTagManager;
                if (mapTagManager != null)
                {
                    mapTagManager.DisableMapTagsForActiveCareer();
                }

                OpportunityManager om = sim.OpportunityManager;
                if (om != null)
                {
                    Opportunity opp = om.GetActiveOpportunity(OpportunityCategory.Career);
                    if (opp != null)
                    {
                        om.CancelOpportunity(opp.Guid);
                    }
                }
            }
        }

        public override void SetAttributesForNewJob(Sims3.Gameplay.Careers.CareerLocation location, ulong lotId, bool bRequestFromCharacterImport)
        {
            // A new job starts with work-day alarms, the weekly stipend alarm and the current
            // level's outfit.
            base.SetAttributesForNewJob(location, lotId, bRequestFromCharacterImport);
            // set the active career job stuff
            SetupWorkDayAlarms();
            SetupWeeklyStipendAlarm();

            SetOccupationOutfitForCurrentLevel();
        }

        public override string RetirementText
        {
            get
            {
                // Returns the localization key, not localized text, or null when there is no
                // static data.
                ActiveCareerStaticData data = GetOccupationStaticDataForActiveCareer();
                if (data != null)
                {
                    return data.RetirementTextLocalizationKey;
                }
                return null;
            }
        }

        public override DaysOfTheWeek PensionPayDays
        {
            get
            {
                // The pension is paid on the same day as the weekly stipend.
                return kWeeklyStipendDayOfTheWeek;
            }
        }

        public override int PensionAmount()
        {
            // Average earnings per day over the career, times kPensionIncomePerDayMultiplier. A
            // career that has not ended (zero ticks for the leave date) is measured up to now.
            // With 7000 in counted earnings over 14 days the average is 500, giving a pension of
            // 5000 at the default multiplier of 10.
            DateAndTime careerEndTime = mDateLeftOccupation;
            if (careerEndTime.Ticks == 0)
            {
                careerEndTime = SimClock.CurrentTime();
            }
            
            float avgEarningsPerDay  = mLifetimeEarningsForPensionCalculation / SimClock.ElapsedTime(TimeUnit.Days, mDateHired, careerEndTime);

            return (int)(kPensionIncomePerDayMultiplier * avgEarningsPerDay);
        }

        #region Weekly Stipend
        [TunableComment("The hour at which we provide the weekly stipend for active careers. Range: (0, 24). Initial GPE default: 12f.")]
        [Tunable]
        public static float kWeeklyStipendHour = 12.0f;

        [TunableComment("The day when we provide the weekly stipend. Valid values: Enum DaysOfTheWeek. Initial GPE default: Sunday.")]
        [Tunable]
        public static DaysOfTheWeek kWeeklyStipendDayOfTheWeek = DaysOfTheWeek.Sunday;

        /// <summary>
        /// Not saved with the game. SetupWeeklyStipendAlarm creates it again on load, on hire and
        /// when the owner becomes selectable.
        /// </summary>
        [Persistable(false)]
        AlarmHandle mWeeklyStipendAlarm = AlarmHandle.kInvalidHandle;

        [Tunable]
        [TunableComment("Multiplier used to calculate the retirement stipend. This number is multiplied by the average earnings-per-day achieved over the lifetime of the career.")]
        public static float kPensionIncomePerDayMultiplier = 10.0f;

        [Tunable]
        [TunableComment("Types of pay that count towards the total used for calculating the weekly pension. (Each is an element from the GotPaidEvent.PayType enum.)")]
        public static GotPaidEvent.PayType[] kPayTypesThatCountTowardsPensionEarnings = new GotPaidEvent.PayType[] { 
            GotPaidEvent.PayType.kCareerNormalPay,
            GotPaidEvent.PayType.kCareerBonus,
            GotPaidEvent.PayType.kCareerVacationPay
        };

        void SetupWeeklyStipendAlarm()
        {
            // Removes any existing stipend alarm first so only one is scheduled at a time, then
            // sets a new one for kWeeklyStipendHour on kWeeklyStipendDayOfTheWeek.
            AlarmManager.Global.RemoveAlarm(mWeeklyStipendAlarm);

            mWeeklyStipendAlarm = AlarmManager.Global.AddAlarmDay(kWeeklyStipendHour, kWeeklyStipendDayOfTheWeek, WeeklyStipendAlarmCallback, "Active Career: Weekly stipend.", AlarmType.NeverPersisted, OwnerDescription);
        }

        void WeeklyStipendAlarmCallback()
        {
            // Pays the stipend when the alarm fires. Nothing happens on vacation, in a future
            // world the career is not available in, within 24 hours of being hired, or when the
            // stipend is zero or less. Payment also needs an active household and
            // ShouldShowNotification, so it is skipped together with the notification.
            if (GameUtils.IsOnVacation() || (GameUtils.IsFutureWorld() && !this.AvailableInFutureWorld))
            {
                return;
            }

            // Don't play TNS if we just hired the sim
            if (SimClock.ElapsedTime(TimeUnit.Hours, mDateHired) < 24.0f)
            {
                return;
            }

            if (PayPerHourOrStipend <= 0.0f)
            {
                return;
            }

            Household hunted = Household.ActiveHousehold;

            if (hunted != null && ShouldShowNotification())
            {
                // The stipend is truncated to an int, so 350.7 pays 350. Paying it as
                // kCareerNormalPay counts it toward the pension.
                int stipend = (int)PayPerHourOrStipend;

                PayOwnerSim(stipend, GotPaidEvent.PayType.kCareerNormalPay);

                OwnerSim.ShowTNSIfSelectable(TNSNames.PayWeeklyStipendForActiveCareer, null, null, null, OwnerDescription.IsFemale, OwnerDescription.IsFemale, OwnerDescription, stipend);
                   
                ShowWeeklyStipendEffect(OwnerSim, Guid, stipend);
            }
        }

        public override void PayOwnerSim(int amount, GotPaidEvent.PayType payType)
        {
            // Adds every payment to the day's earnings. With an instantiated owner sim it also
            // raises the self-employment event. When this is still the owner's current occupation,
            // pay of a listed type is added to the pension total: a kCareerBonus of 200 adds 200,
            // while an unlisted pay type adds nothing.
            base.PayOwnerSim(amount, payType);
            MoneyEarnedDuringWorkDay += amount;

            if (OwnerSim != null)
            {
                // This is used for things like the self-employment reward.
                EventTracker.SendEvent(new IncrementalEvent(EventTypeId.kEarnedMoneyFromSelfEployment, OwnerSim, null, amount));

                // If this is an active career, track it for the purposes of determining the pension value
                // Only care about certain pay types
                if (this == OwnerSim.Occupation)
                {
                    foreach (var x in kPayTypesThatCountTowardsPensionEarnings)
                    {
                        if (payType == x)
                        {
                            mLifetimeEarningsForPensionCalculation += amount;
                            break;
                        }
                    }
                }
            }
        }
        #endregion

        #region Socialization
        public string SocializationTextTopLevel
        {
            get
            {
                // The three socialization texts are localized from keys parsed from the
                // ActiveCareers row; each returns null when there is no static data.
                ActiveCareerStaticData data = GetOccupationStaticDataForActiveCareer();
                if (data != null)
                {
                    return Localization.LocalizeString(data.CareerSocializationTopLevelLocalizationKey);
                }
                return null;
            }
        }

        public string SocializationTextAssessNeeds
        {
            get
            {
                ActiveCareerStaticData data = GetOccupationStaticDataForActiveCareer();
                if (data != null)
                {
                    return Localization.LocalizeString(data.CareerSocializationAssessNeedsLocalizationKey);
                }
                return null;
            }
        }

        public string SocializationTextSolicitJob
        {
            get
            {
                ActiveCareerStaticData data = GetOccupationStaticDataForActiveCareer();
                if (data != null)
                {
                    return Localization.LocalizeString(data.CareerSocializationSolicitJobLocalizationKey);
                }
                return null;
            }
        }

        public void AssessSim(Sim sim, bool success)
        {
            // Records the first assessment result for a sim for this work day, and later calls for
            // the same sim are ignored. A failure followed by a success therefore stays recorded
            // as a failure.
            ulong simId = sim.SimDescription.SimDescriptionId;

            if (mSimsAssessed == null)
            {
                mSimsAssessed = new PairedListDictionary<ulong, bool>();
            }

            if(!mSimsAssessed.ContainsKey(simId))
            {
                mSimsAssessed.Add(simId, success);
            }
        }

        public bool HasSimBeenAssessed(Sim sim, bool checkForSuccess)
        {
            // With checkForSuccess the stored result is returned; without it, any record counts. A
            // sim with no record, including any sim after the record is dropped at day end, gives
            // false.
            ulong simId = sim.SimDescription.SimDescriptionId;
            bool assessed;
            if (mSimsAssessed != null && mSimsAssessed.TryGetValue(simId, out assessed))
            {
                if (checkForSuccess)
                    return assessed;

                return true;
            }

            return false;
        }

        public virtual bool CanSimBeSolicited(Sim sim)
        {
            // A sim can be solicited only when it exists, the career allows soliciting jobs, a
            // random job can be created for it, and it is not in a Stylist.MakeoverSituation.
            if (sim == null || sim.HasBeenDestroyed)
            {
                return false;
            }

            ActiveCareerStaticData data = GetOccupationStaticDataForActiveCareer();
            if (data == null || !data.CanSolicitJobs)
            {
                return false;
            }

            if (!CanCreateRandomJobForCustomer(sim))
            {
                return false;
            }

            foreach (Autonomy.Situation situation in sim.Autonomy.SituationComponent.Situations)
            {
                if (situation is Sims3.Gameplay.ActiveCareer.ActiveCareers.Stylist.MakeoverSituation)
                {
                    return false;
                }
            }

            return true;
        }
        #endregion

        public override Sims3.SimIFace.ResourceKey GetWorkOutfitForToday(CASAgeGenderFlags age, CASAgeGenderFlags gender)
        {
            // Returns the owner's first career outfit whatever age and gender are passed in, or an
            // invalid key when there is none.
            SimOutfit outfit = this.OwnerDescription.GetOutfit(OutfitCategories.Career, 0);
            if (outfit != null)
            {
                return outfit.Key;
            }
            else
            {
                return ResourceKey.kInvalidResourceKey;
            }
        }

        #region Uniform Handling
        public override bool TryGetUniformForCurrentLevel(out SimOutfit uniform)
        {
            // These overloads fill in the owner's age and gender and the current level, and end in
            // TryGetUniformForLevel.
            return this.TryGetUniformForCurrentLevel(this.OwnerDescription.Age, this.OwnerDescription.Gender, out uniform);
        }

        public bool TryGetUniformForLevel(out SimOutfit uniform, int level)
        {
            return this.TryGetUniformForLevel(this.OwnerDescription.Age, this.OwnerDescription.Gender, out uniform, level);
        }

        public override bool TryGetUniformForCurrentLevel(CASAgeGenderFlags age, CASAgeGenderFlags gender, out SimOutfit uniform)
        {
            return TryGetUniformForLevel(age, gender, out uniform, this.Level);
        }

        public bool TryGetUniformForLevel(CASAgeGenderFlags age, CASAgeGenderFlags gender, out SimOutfit uniform, int level)
        {
            // An invalid key returns false with a null uniform; otherwise the result is whether an
            // outfit could be generated from the key.
            ResourceKey key = GetUniformKeyForLevel(age, gender, level);
            if (key == ResourceKey.kInvalidResourceKey)
            {
                uniform = null;
                return false;
            }
            else
            {
                return OutfitUtils.TryGenerateSimOutfit(key, out uniform);
            }
        }

        public ResourceKey GetUniformKeyForLevel(int level)
        {
            return GetUniformKeyForLevel(OwnerDescription.Age, OwnerDescription.Gender, level);
        }

        /// <summary>
        /// Builds the uniform key for a level, falling back to lower levels until one has a uniform
        /// name. If level 4 has none and level 3 has Base, Base is used with level 3's product.
        /// Teens, young adults, adults and elders are supported, and any other age gives an invalid
        /// key. Any gender other than female uses the male letter.
        /// </summary>
        public ResourceKey GetUniformKeyForLevel(CASAgeGenderFlags age, CASAgeGenderFlags gender, int level)
        {
            ProductVersion product;
            string uniformName = null;
            while (true)
            {
                uniformName = GetUniformBaseNameForLevel(level, out product);
                // level is decremented after each lookup. The loop ends on the first non-empty
                // name or after trying level 1, so a level of 0 or less gets one attempt.
                level--;

                if ((!String.IsNullOrEmpty(uniformName)) || level <= 0)
                {
                    break;
                }
            }

            if (String.IsNullOrEmpty(uniformName))
            {
                return ResourceKey.kInvalidResourceKey;
            }

            StringBuilder sb = new StringBuilder(uniformName);

            int ageIndex = -1;
            int genderIndex = gender == CASAgeGenderFlags.Female ? 0 : 1;

            switch (age)
            {
                case CASAgeGenderFlags.Teen:
                    ageIndex = 0;
                    break;

                case CASAgeGenderFlags.YoungAdult:
                case CASAgeGenderFlags.Adult:
                    ageIndex = 1;
                    break;

                case CASAgeGenderFlags.Elder:
                    ageIndex = 2;
                    break;

                default:
                    return ResourceKey.kInvalidResourceKey;
            }

            // Each Insert goes to the front, so the pieces end up in reverse order of these calls:
            // a female adult with base Base yields activeCareer_fa_Base.
            sb.Insert(0, kActiveCareerUniformPrefixAges[ageIndex]);
            sb.Insert(0, kActiveCareerUniformPrefixGender[genderIndex]);
            sb.Insert(0, kActiveCareerUniformPrefix);

            string flattenedName = sb.ToString();
            return OutfitUtils.GenerateSimOutfitKey(flattenedName, product);
        }

        /// <summary>
        /// Virtual so a career can supply its own base name. The product starts as EP2. Returns
        /// null when the level has no ActiveCareerLevelStaticData, or when its Uniform cell has
        /// more than one comma or an unparseable product.
        /// </summary>
        public virtual string GetUniformBaseNameForLevel(int level, out ProductVersion product)
        {
            product = ProductVersion.EP2;

            ActiveCareerLevelStaticData data = GetLevelStaticDataForActiveCareer(level);
            if (data == null)
            {
                return null;
            }

            string templateName;
            if (TryParseUniformNameAndProduct(data.Uniform, out templateName, out product))
            {
                return templateName;
            }
            else
            {
                return null;
            }
        }

        public override void AddAnyUniformsForCurrentLevelToWardrobe()
        {
            // Adds the current level's uniform to the household wardrobe in all six gender and age
            // variants, using the same name layout as GetUniformKeyForLevel. Unlike that method it
            // does not fall back to lower levels. It does nothing without a household or a base
            // name.
            Household h = OwnerDescription.Household;
            if (h == null)
            {
                return;
            }

            ProductVersion product;
            string baseKey = GetUniformBaseNameForLevel(Level, out product);
            if (String.IsNullOrEmpty(baseKey))
            {
                return;
            }

            for (int genderIndex = 0; genderIndex < kActiveCareerUniformPrefixGender.Length; genderIndex++)
            {
                for (int ageIndex = 0; ageIndex < kActiveCareerUniformPrefixAges.Length; ageIndex++)
                {
                    StringBuilder sb = new StringBuilder(baseKey);
                    sb.Insert(0, kActiveCareerUniformPrefixAges[ageIndex]);
                    sb.Insert(0, kActiveCareerUniformPrefixGender[genderIndex]);
                    sb.Insert(0, kActiveCareerUniformPrefix);

                    // The outfit key's group comes from the product parsed from the Uniform cell.
                    uint group = ResourceUtils.ProductVersionToGroupId(product);
                    h.AddOutfitToWardrobe(ResourceKey.CreateOutfitKey(sb.ToString(), group));
                }
            }
        }
        #endregion

        public override bool CanSimTransferToThisOccupation(int level, string branchName)
        { 
            // Transfers are accepted only into level 1, and only when the static data defines a
            // level 1; the branch name plays no part.
            ActiveCareerStaticData staticCareerData = GetOccupationStaticDataForActiveCareer();

            if (staticCareerData != null && staticCareerData.LevelStaticDataMap.ContainsKey(level) && level == 1)
            {
                return true;
            }

            return false;
        }

        public override void DoTransferOfOccupation(SimDescription owner, string branch, int level)
        {
            // Transfers by acquiring this career's guid for the given owner.
            AcquireOccupationParameters param = new AcquireOccupationParameters(this.Guid, false, true);
            owner.AcquireOccupation(param);
        }
        #endregion

        #region HUD Convenience Methods
        public override string CareerOfferInfo 
        {
            get
            {
                // Returns the offer localization key, or an empty string for careers without
                // ActiveCareerStaticData.
                ActiveCareerStaticData activeCareerStaticData = GetOccupationStaticData() as ActiveCareerStaticData;
                if (activeCareerStaticData != null)
                {
                    return activeCareerStaticData.CareerOfferLocalizationKey;
                }

                return string.Empty;
            }
        }

        public override string CareerEntryTitle 
        {
            get
            {
                ActiveCareerLevelStaticData levelData = GetLevelStaticData(Level) as ActiveCareerLevelStaticData;
                if (levelData != null)
                {
                    return levelData.LevelTitle;
                }

                return string.Empty;
            }
        }

        public override string CareerOfferWorkDays
        {
            get
            {
                // Formats the current level's work-day flags as text.
                ActiveCareerLevelStaticData levelData = GetLevelStaticData(Level) as ActiveCareerLevelStaticData;
                if (levelData != null)
                {
                    return ParserFunctions.ParseDaysFlagFieldToString(levelData.DaysOfWeekToWork);
                }

                return string.Empty;
            }
        }

        public override string CareerOfferWorkHours
        {
            get
            {
                // Shows the start and end hours with the end wrapped at 24, so a start of 22 with
                // length 4 ends at 2. Downtown worlds use the downtown times.
                ActiveCareerLevelStaticData levelData = GetLevelStaticData(Level) as ActiveCareerLevelStaticData;
                if (levelData != null)
                {
                    if (GameUtils.IsDowntownWorld())
                    {
                        return SimClockUtils.GetText(levelData.DowntownStartTime) + " - " + SimClockUtils.GetText((levelData.DowntownStartTime + levelData.DowntownDayLength) % 24);
                    }
                    else
                    {
                        return SimClockUtils.GetText(levelData.StartTime) + " - " + SimClockUtils.GetText((levelData.StartTime + levelData.DayLength) % 24);
                    }
                }

                return string.Empty;
            }
        }

        public override bool HasOpenHours
        {
            get
            {
                // False when the career has no ActiveCareerStaticData.
                ActiveCareerStaticData activeCareerStaticData = GetOccupationStaticData() as ActiveCareerStaticData;

                return activeCareerStaticData != null ? activeCareerStaticData.HasOpenHours : false;
            }
        }

        public override float CareerOfferPayPerHour
        {
            get
            {
                // The offer's pay figure is the level's weekly stipend, not an hourly wage.
                ActiveCareerLevelStaticData levelData = GetLevelStaticData(Level) as ActiveCareerLevelStaticData;
                if (levelData != null)
                {
                    return levelData.WeeklyStipend;
                }

                return 0;
            }
        }

        public override ulong ActiveCareerLotID
        {
            get
            {
                // Recomputed on every read by searching for the nearest lot; 0 when there is none.
                return GetNearestLotIdForActiveCareer();
            }
        }

        public override string CareerIcon
        {
            get
            {
                // This and HasEmployer read static data looked up by CareerGuid and use it without
                // a null check.
                ActiveCareerStaticData occupationData = GetActiveCareerStaticData((OccupationNames)CareerGuid);
                return occupationData.WorkIcon;
            }
        }

        public override bool HasEmployer
        {
            get
            {
                ActiveCareerStaticData occupationData = GetActiveCareerStaticData((OccupationNames)CareerGuid);
                return occupationData.HasEmployer;
            }
        }

        public override string GetHoursTillWork
        {
            get
            {
                return GetHoursUntilWorkString();
            }
        }
        #endregion
    }
}
