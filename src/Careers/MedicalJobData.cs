/*
 * Holds the read-only data that describes career jobs and tasks: availability, pay, map tag,
 * destination, rabbit-hole settings, localization keys and cooldowns. JobStaticData also builds
 * localized job title, interaction and map-tag strings by adding the jobs table prefix to its
 * stored names. The task, tracking and inappropriate-action types only pack their constructor
 * arguments into read-only fields. Jobs reach these values through their specification; for
 * example, GenericRabbitHoleJob and MedicalJob draw their stay length from
 * RabbitHoleDurationMinMax.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Careers
{
    #region JobStaicData Class Definition

    /// <summary>
    /// Marked as not persistable, so these objects are kept out of saved data.
    /// </summary>
    [Persistable(false)]
    public class JobStaticData
    {
        public readonly int HoursAvailable;
        public readonly DaysOfTheWeek DaysAvailable;
        public readonly float JobStartTime;
        public readonly int Budget;
        public readonly int PayoutCash;
        public readonly float PayoutExperience;
        public readonly string MapTagText;
        public readonly string MapTagIcon;
        public readonly bool MapTagShowInOffHours;
        public readonly JobDestinaitonType DestinationType;
        public readonly CommercialLotSubType[] CommercialLotSubTypes;
        public readonly RabbitHoleType RabbitHoleType;
        /// <summary>
        /// A two-entry range that both jobs' GetInRabbitholeDuration read as [0] minimum and [1]
        /// maximum stay in the rabbit hole.
        /// </summary>
        public readonly int[] RabbitHoleDurationMinMax;
        public readonly RabbitHoleType[] RabbitHoleTypes;
        public readonly string JobTitle;
        public readonly string JobInteractionName;
        public readonly string JobIntroductionKey;
        public readonly string JobIntroductionWithSimKey;
        public readonly TNSNames JobCompletionTNSID;
        public readonly string MusicClipName;
        public readonly JobId[] ParentJobIds;
        /// <summary>
        /// The only writable field: the constructor sets it to null and stores the passed task list
        /// in BasicTaskList, so Tasks stays null until other code assigns it.
        /// </summary>
        public TaskCreationStaticData[] Tasks;
        public readonly List<TaskCreationStaticData> BasicTaskList;
        public readonly JobCooldownDefinition[] JobCooldownDefinitions;

        /// <summary>
        /// Copies each argument into its matching field without any checks, so null arrays or
        /// strings are stored as given; temporaryTasks becomes BasicTaskList and tnsID becomes
        /// JobCompletionTNSID.
        /// </summary>
        internal JobStaticData(int hoursAvailable, DaysOfTheWeek daysAvailable, float jobStartTime, int budget, int payoutCash, float payoutExperience, JobId[] parentJobIds, List<TaskCreationStaticData> temporaryTasks, string mapTagText, string mapTagIcon, bool mapTagShowInOffHours, JobDestinaitonType destinationType, CommercialLotSubType[] commercialLotSubTypes, RabbitHoleType rabbitHoleType, int[] rabbitHoleDurationMinMax, RabbitHoleType[] rabbitHoleTypes, string jobTitle, JobCooldownDefinition[] jobCooldownDefinitions, string jobInteractionName, string jobIntroductionKey, string jobIntroductionWithSimKey, TNSNames tnsID, string musicClipName)
        {
            HoursAvailable = hoursAvailable;
            DaysAvailable = daysAvailable;
            JobStartTime = jobStartTime;
            Budget = budget;
            PayoutCash = payoutCash;
            PayoutExperience = payoutExperience;
            MapTagText = mapTagText;
            MapTagIcon = mapTagIcon;
            MapTagShowInOffHours = mapTagShowInOffHours;
            ParentJobIds = parentJobIds;
            Tasks = null;
            BasicTaskList = temporaryTasks;
            DestinationType = destinationType;
            CommercialLotSubTypes = commercialLotSubTypes;
            RabbitHoleType = rabbitHoleType;
            RabbitHoleDurationMinMax = rabbitHoleDurationMinMax;
            RabbitHoleTypes = rabbitHoleTypes;
            JobTitle = jobTitle;
            JobCooldownDefinitions = jobCooldownDefinitions;
            JobInteractionName = jobInteractionName;
            JobIntroductionKey = jobIntroductionKey;
            JobIntroductionWithSimKey = jobIntroductionWithSimKey;
            JobCompletionTNSID = tnsID;
            MusicClipName = musicClipName;
        }

        public string LocalizedJobTitle
        {
            get
            {
                return Localization.LocalizeString(GetJobTitleKey());
            }
        }

        public string LocalizedJobInteraction
        {
            get
            {
                // The interaction string is localized with the localized job title as its
                // argument, so a change to the title shows up in both.
                return Localization.LocalizeString("Gameplay/Excel/JobsAndTasks/Jobs:" + JobInteractionName, LocalizedJobTitle);
            }
        }

        /// <summary>
        /// The prefix is followed directly by JobTitle; for a JobTitle of "A" the key is
        /// "Gameplay/Excel/JobsAndTasks/Jobs:A".
        /// </summary>
        public string GetJobTitleKey()
        {
            return "Gameplay/Excel/JobsAndTasks/Jobs:" + JobTitle;
        }

        public string LocalizedMapTagText
        {
            get
            {
                string key;
                // A null or empty map tag falls back to the job title key, so the map shows the
                // job title; any other value is looked up under the same jobs prefix.
                if (string.IsNullOrEmpty(MapTagText))
                {
                    key = GetJobTitleKey();
                }
                else
                {
                    key = "Gameplay/Excel/JobsAndTasks/Jobs:" + MapTagText;
                }
                return Localization.LocalizeString(key);
            }
        }
    }

    #endregion

    #region TaskCreationStaticData Struct Definition

    /// <summary>
    /// Pairs a task id with a lower and an upper bound, all read-only.
    /// </summary>
    public struct TaskCreationStaticData
    {
        public readonly TaskId Id;
        public readonly int LowerBound;
        public readonly int UpperBound;

        internal TaskCreationStaticData(TaskId id, int lowerBound, int upperBound)
        {
            Id = id;
            LowerBound = lowerBound;
            UpperBound = upperBound;
        }
    }

    #endregion

    #region TaskStaticData Struct Definition

    /// <summary>
    /// Per-task experience, cash and tracked-as name, all read-only.
    /// </summary>
    public struct TaskStaticData
    {
        public readonly float Xp;
        public readonly int Cash;
        public readonly string TrackedAs;

        internal TaskStaticData(float xp, int cash, string trackedAs)
        {
            Xp = xp;
            Cash = cash;
            TrackedAs = trackedAs;
        }
    }

    #endregion

    #region TrackedAsStaticData Struct Definition

    /// <summary>
    /// Pairs a tracking type with its singular and plural display text.
    /// </summary>
    public struct TrackedAsStaticData
    {
        public readonly TaskTrackedAsTypes TrackedAsType;
        public readonly string TrackedAsTextSingular;
        public readonly string TrackedAsTextPlural;

        internal TrackedAsStaticData(TaskTrackedAsTypes trackedAsType, string trackedAsTextSingular, string trackedAsTextPlural)
        {
            TrackedAsType = trackedAsType;
            TrackedAsTextSingular = trackedAsTextSingular;
            TrackedAsTextPlural = trackedAsTextPlural;
        }
    }

    #endregion

    /// <summary>
    /// Links an event type to a priority and to the localization key of a scolding notification;
    /// unlike the structs above, it is a class with a public constructor.
    /// </summary>
    public class InappropriateActionStaticData
    {
        public readonly EventTypeId EventTypeId;
        public readonly int Priority;
        public readonly string ScoldingTnsLocalizationKey;

        public InappropriateActionStaticData(EventTypeId eventTypeId, int priority, string scoldingTnsLocalizationKey)
        {
            this.EventTypeId = eventTypeId;
            this.Priority = priority;
            this.ScoldingTnsLocalizationKey = scoldingTnsLocalizationKey;
        }
    }
}
