/*
 * Tracks one Sim's working life: the current occupation, a separate school, a retired career with
 * its pension alarm, previously held occupations, boss and coworker links, and per-reward
 * counters. A static registry inherited from GenericManager holds one template per occupation
 * guid. CreateCareerTable fills it from XML, and per-Sim occupations are clones of these
 * templates. AcquireOccupation is the main path for changing jobs: it validates the request,
 * reuses or clones the occupation, asks for confirmations, leaves the old job, configures the new
 * one, and raises events and UI updates. State is saved and loaded through hashed property-stream
 * keys. OnLoadFixup then rebuilds the state that is not persisted and drops entries that fail
 * their own fixup.
 */
using System;
using System.Collections.Generic;

using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Careers
{
    /// <summary>
    /// Persisted as a whole. RetirementPensionAlarm opts out and is re-created in OnLoadFixup.
    /// </summary>
    [Persistable]
    public class CareerManager : GenericManager<OccupationNames, Occupation, Occupation>, IExportableContent
    {
        #region Constants
        /// <summary>
        /// Property ids used by ExportContent and ImportContent. A quit job's child id is
        /// kHashQuitJob plus its index, so a Sim with three quit careers writes children
        /// kHashQuitJob, kHashQuitJob + 1 and kHashQuitJob + 2.
        /// </summary>
        const uint kHashNumQuitJobs = 193877090u;
        const uint kHashCurrentJob = 328958161u;
        const uint kHashQuitJob = 525133737u;
        const uint kHashSchool = 3661816265u;
        const uint kHashRetiredJob = 1798524221u;
        const uint kHashJobGuid = 2921937829u;
        /// <summary>
        /// Ids for the reward counter block. Each reward entry is written as a child keyed by its
        /// position (0, 1, 2, …), and these two ids name the fields inside each child.
        /// </summary>
        const uint kRewardCountDictionarySize = 166125821u;
        const uint kRewardGuid = 166125828u;
        const uint kRewardCount = 166125831u;

        const uint kHashAcademicCareer = 3661816265u;
        #endregion

        /// <summary>
        /// The handle is not saved. OnLoadFixup schedules a fresh alarm whenever a retired career
        /// is present, and RetirementKillPension removes it and resets the handle.
        /// </summary>
        [Persistable(false)]
        public AlarmHandle RetirementPensionAlarm = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// One previously held occupation per guid. AssignJob moves the outgoing job here.
        /// TryGetNewCareer hands back the stored object when the Sim rejoins, so the earlier level
        /// carries over, and the entry stays in the dictionary while it is the current job again.
        /// </summary>
        public Dictionary<OccupationNames, Occupation> QuitCareers = new Dictionary<OccupationNames, Occupation>();

        /// <summary>
        /// The current occupation, which can be any Occupation subtype, including a School. The
        /// typed properties below cast it and yield null when the subtype does not match.
        /// </summary>
        Occupation mJob;
        Occupation mRetiredCareer;
        /// <summary>
        /// Kept apart from mJob so a child or teen can have a school alongside whatever mJob holds.
        /// UpdateCareers, LeaveAllJobs and the selectable hooks handle both.
        /// </summary>
        School mSchool;
        School mGraduatedSchool;
        SimDescription mSimDescription;

        /// <summary>
        /// Used as a set: every stored value is true and only the keys matter. The field is null
        /// whenever the set is empty, because the Clear methods null it after removing the last
        /// key.
        /// </summary>
        Dictionary<Career, bool> mBossOf;
        Dictionary<Occupation, bool> mCoworkerAt;
        /// <summary>
        /// Maps a reward guid to how many times it was earned. The dictionary is created on first
        /// increment or on import, and a missing key reads as 0.
        /// </summary>
        Dictionary<uint, int> mCareerRewardProgress;
        AcademicDegreeManager mDegreeManager;
        /// <summary>
        /// Starts at a point earlier than the moment the manager is created. OnAutographSessionHeld
        /// moves it to the current time.
        /// </summary>
        DateAndTime mLastAutographSession = SimClock.CurrentTime() - new DateAndTime(4, DaysOfTheWeek.Sunday, 0, 0, 0);

        public Career OccupationAsCareer => mJob as Career;

        /// <summary>
        /// Same cast as OccupationAsCareer.
        /// </summary>
        public Career Job => mJob as Career;

        public SkillBasedCareer OccupationAsSkillBasedCareer => mJob as SkillBasedCareer;

        public ActiveCareer.ActiveCareer OccupationAsActiveCareer => mJob as ActiveCareer.ActiveCareer;

        public PerformanceCareer OccupationAsPerformanceCareer => mJob as PerformanceCareer;

        public Occupation Occupation => mJob;

        public AcademicCareer OccupationAsAcademicCareer => mJob as AcademicCareer;

        public School School
        {
            get
            {
                return mSchool;
            }
            set
            {
                mSchool = value;
            }
        }

        public School GraduatedSchool
        {
            get
            {
                return mGraduatedSchool;
            }
            set
            {
                mGraduatedSchool = value;
            }
        }

        /// <summary>
        /// Returns a new list each call, so callers can keep or change it without touching the
        /// shared registry.
        /// </summary>
        public static IEnumerable<Occupation> OccupationList
        {
            get
            {
                return new List<Occupation>(sDictionary.Values);
            }
        }

        /// <summary>
        /// Filters the registry down to Career templates. Occupations of other kinds, such as
        /// non-Career skill-based ones, are left out.
        /// </summary>
        public static IEnumerable<Career> CareerList
        {
            get
            {
                List<Career> list = new List<Career>();
                foreach (Occupation occupation in sDictionary.Values)
                {
                    Career career = occupation as Career;
                    if (career != null)
                    {
                        list.Add(career);
                    }
                }
                return list;
            }
        }

        public static IEnumerable<PerformanceCareer> PerformanceCareerList
        {
            get
            {
                List<PerformanceCareer> list = new List<PerformanceCareer>();
                foreach (Occupation occupation in sDictionary.Values)
                {
                    PerformanceCareer item = occupation as PerformanceCareer;
                    if (item != null)
                    {
                        list.Add(item);
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Same content as OccupationList, built with AddRange instead of the list constructor.
        /// </summary>
        public static IEnumerable<Occupation> CareerAndOccupationList
        {
            get
            {
                List<Occupation> list = new List<Occupation>();
                list.AddRange(sDictionary.Values);
                return list;
            }
        }

        public Occupation RetiredCareer
        {
            get
            {
                return mRetiredCareer;
            }
            set
            {
                mRetiredCareer = value;
            }
        }

        /// <summary>
        /// Lists only the quit careers and never the current job. It is sized up front from the
        /// dictionary count.
        /// </summary>
        public List<IOccupationEntry> CareerHistoryEntries
        {
            get
            {
                List<IOccupationEntry> list = new List<IOccupationEntry>(QuitCareers.Count);
                foreach (Occupation entry in QuitCareers.Values)
                {
                    list.Add(entry);
                }

                return list;
            }
        }

        /// <summary>
        /// Quit careers first, then the current job. The Contains check matters because a rejoined
        /// career is the same object that is still stored in QuitCareers, so without it the job
        /// would appear twice.
        /// </summary>
        public List<Career> AllCareers
        {
            get
            {
                List<Career> list = new List<Career>();

                if (QuitCareers != null)
                {
                    foreach (Occupation occupation in QuitCareers.Values)
                    {
                        Career item = occupation as Career;

                        if (item != null)
                        {
                            list.Add(item);
                        }
                    }
                }

                Career occupationAsCareer = OccupationAsCareer;

                if (occupationAsCareer != null && !list.Contains(occupationAsCareer))
                {
                    list.Add(occupationAsCareer);
                }

                return list;
            }
        }

        /// <summary>
        /// Same merge as AllCareers, restricted to active careers.
        /// </summary>
        public List<ActiveCareer.ActiveCareer> AllActiveCareers
        {
            get
            {
                List<ActiveCareer.ActiveCareer> list = new List<ActiveCareer.ActiveCareer>();

                if (QuitCareers != null)
                {
                    foreach (Occupation occupation in QuitCareers.Values)
                    {
                        ActiveCareer.ActiveCareer item = occupation as ActiveCareer.ActiveCareer;

                        if (item != null)
                        {
                            list.Add(item);
                        }
                    }
                }

                ActiveCareer.ActiveCareer occupationAsActiveCareer = OccupationAsActiveCareer;

                if (occupationAsActiveCareer != null && !list.Contains(occupationAsActiveCareer))
                {
                    list.Add(occupationAsActiveCareer);
                }

                return list;
            }
        }

        /// <summary>
        /// Returns 0 when the Sim has no job at all.
        /// </summary>
        public float CareerHoursTillWork
        {
            get
            {
                if (mJob != null)
                {
                    return Occupation.HoursUntilWork;
                }

                return 0f;
            }
        }

        public DateAndTime LastAutographSession => mLastAutographSession;

        public AcademicDegreeManager DegreeManager => mDegreeManager;

        [Persistable(false)]
        public delegate void CareerUpdatedCallback();

        public delegate void CareerPerformanceCallback(Occupation career, float performanceValue, float metricAve);

        /// <summary>
        /// Multicast delegates built by the custom event accessors below. UpdateCareerUI,
        /// UpdateJobTrackerUI and UpdatePerformanceUI invoke them.
        /// </summary>
        CareerUpdatedCallback mCareerUpdateCallback;
        CareerUpdatedCallback mJobTrackerUpdateCallback;
        CareerPerformanceCallback mJobPerformanceCallback;

        /// <summary>
        /// The explicit accessors store subscribers in the private fields. This lets the Update
        /// methods invoke the fields directly and skip the call when no one has subscribed.
        /// </summary>
        public event CareerUpdatedCallback CareerUpdated
        {
            add
            {
                mCareerUpdateCallback = (CareerUpdatedCallback)Delegate.Combine(mCareerUpdateCallback, value);
            }
            remove
            {
                mCareerUpdateCallback = (CareerUpdatedCallback)Delegate.Remove(mCareerUpdateCallback, value);
            }
        }

        public event CareerUpdatedCallback UpdateJobTracker
        {
            add
            {
                mJobTrackerUpdateCallback = (CareerUpdatedCallback)Delegate.Combine(mJobTrackerUpdateCallback, value);
            }
            remove
            {
                mJobTrackerUpdateCallback = (CareerUpdatedCallback)Delegate.Remove(mJobTrackerUpdateCallback, value);
            }
        }

        public event CareerPerformanceCallback CareerPerformanceChanged
        {
            add
            {
                mJobPerformanceCallback = (CareerPerformanceCallback)Delegate.Combine(mJobPerformanceCallback, value);
            }
            remove
            {
                mJobPerformanceCallback = (CareerPerformanceCallback)Delegate.Remove(mJobPerformanceCallback, value);
            }
        }

        protected CareerManager()
        {
        }

        /// <summary>
        /// The degree manager exists only when EP9 is installed. OnLoadFixup later creates or drops
        /// it so it matches the installed packs.
        /// </summary>
        public CareerManager(SimDescription description)
        {
            mSimDescription = description;
            if (GameUtils.IsInstalled(ProductVersion.EP9))
            {
                mDegreeManager = new AcademicDegreeManager();
            }
        }

        /// <summary>
        /// Returns 0 both when no reward has ever been counted and when this particular guid is
        /// absent.
        /// </summary>
        public int GetRewardCount(uint rewardGuid)
        {
            int value;
            if (mCareerRewardProgress == null || !mCareerRewardProgress.TryGetValue(rewardGuid, out value))
            {
                return 0;
            }
            return value;
        }

        /// <summary>
        /// The first call for a guid stores 1, and every later call adds one. Three calls for the
        /// same guid leave a count of 3.
        /// </summary>
        public void IncrementRewardCount(uint rewardGuid)
        {
            if (mCareerRewardProgress != null && mCareerRewardProgress.ContainsKey(rewardGuid))
            {
                // Reads the current count and writes it back plus one under the same key.
                Dictionary<uint, int> dictionary;
                Dictionary<uint, int> obj = dictionary = mCareerRewardProgress;
                uint key;
                uint key2 = key = rewardGuid;
                int value = dictionary[key];
                obj[key2] = value + 1;
                return;
            }
            if (mCareerRewardProgress == null)
            {
                mCareerRewardProgress = new Dictionary<uint, int>();
            }
            mCareerRewardProgress.Add(rewardGuid, 1);
        }

        /// <summary>
        /// Loads the career XML tables and then the active, medical, skill-based and film data,
        /// each gated by its install check. It must run before any GetStaticOccupation lookup can
        /// succeed.
        /// </summary>
        public static void CreateCareerTable()
        {
            Career.ParseCareerData(XmlDbData.ReadData("Careers"), XmlDbData.ReadData("CareerEvents"));

            if (ActiveCareer.ActiveCareer.ActiveCareerInstalled)
            {
                ActiveCareer.ActiveCareer.ParseActiveCareers();

                if (GameUtils.IsInstalled(ProductVersion.EP2))
                {
                    Medical.ParseStaticData();
                }

                SkillBasedCareer.ParseSkillBasedCareers();

                if (GameUtils.IsInstalled(ProductVersion.EP3))
                {
                    Film.ParseStaticData();
                }
            }
        }

        /// <summary>
        /// Removing a template from the registry triggers no extra cleanup.
        /// </summary>
        protected override void OnRemoved(Occupation value)
        {
        }

        /// <summary>
        /// Casts the enum to ulong because the registry is keyed by ulong, the same key
        /// AddStaticOccupation stores.
        /// </summary>
        public Occupation GetElement(OccupationNames guid)
        {
            return base.GetElement((ulong)guid);
        }

        /// <summary>
        /// Null occupations and those whose guid is Undefined are skipped silently, so they never
        /// enter the registry.
        /// </summary>
        public static void AddStaticOccupation(Occupation career)
        {
            if (career != null)
            {
                OccupationNames guid = career.Guid;

                if (guid != OccupationNames.Undefined)
                {
                    sDictionary.Add((ulong)guid, career);
                }
            }
        }

        /// <summary>
        /// Writes one job's summary for DnPExport. A missing boss is written as the literal "None".
        /// </summary>
        static void ExportCareerSpecificAttributes(CustomXmlWriter writer, Occupation career)
        {
            writer.WriteElementString("Name", career.Guid.ToString());
            writer.WriteElementString("Branch", career.CurLevelBranchName);
            writer.WriteElementString("Level", career.CareerLevel.ToString());
            writer.WriteElementString("Performance", career.Performance.ToString());
            writer.WriteElementString("Boss", (career.Boss != null) ? career.Boss.ToString() : "None");

            CoworkerExporter(writer, career.Coworkers);
        }

        /// <summary>
        /// Writes one "Coworker" element per coworker. With a null or empty list it writes a single
        /// "Coworkers" element, with a different name, holding "None".
        /// </summary>
        static void CoworkerExporter(CustomXmlWriter writer, List<SimDescription> coworkers)
        {
            if (coworkers != null && coworkers.Count > 0)
            {
                foreach (SimDescription current2 in coworkers)
                {
                    writer.WriteElementString("Coworker", current2.FullName);
                }
            }
            else
            {
                writer.WriteElementString("Coworkers", "None");
            }
        }

        /// <summary>
        /// Returns false without changing anything when validation fails, the career can't be
        /// obtained, or the user declines any dialog. Only after every confirmation does it leave
        /// the old job, end any pension, and configure and announce the new one.
        /// </summary>
        public bool AcquireOccupation(AcquireOccupationParameters occupationParameters)
        {
            // Rejects a location-based career with no location, and a request for the current
            // job's own guid unless it is a move to another location.
            if (!ValidateOccupationRequest(occupationParameters))
            {
                return false;
            }

            Sim sim = mSimDescription.CreatedSim;
            bool isActiveSelectableSim = sim?.IsSelectable ?? false;
            bool showUserInterface = occupationParameters.ShowUserInterface;
            bool triggerLessons = occupationParameters.TriggerLessons;
            bool forceAutomaticChange = occupationParameters.ForceAutomaticChange;
            CareerLocation careerLoc = occupationParameters.Location;
            OccupationNames targetJob = occupationParameters.TargetJob;

            // A move between locations of the same career keeps the existing job object. It
            // returns false when the current occupation is not a Career.
            if (IsLocationTransfer(occupationParameters))
            {
                return OccupationAsCareer?.TransferBetweenCareerLocations(careerLoc, showUserInterface) ?? false;
            }

            if (!TryGetNewCareer(targetJob, out Occupation newCareer))
            {
                return false;
            }

            // May turn on JumpStartJob and raise JumpStartLevel before the hire UI sees the
            // parameters.
            AdjustParameters(sim, newCareer, ref occupationParameters);

            string text = string.Empty;
            // The hire dialog appears only when the UI is requested and the Sim is selectable. Any
            // text it returns becomes the job name in the leave-old-career confirmation.
            if (showUserInterface && isActiveSelectableSim && !newCareer.TryDisplayingGetHiredUi(careerLoc, ref occupationParameters, out text))
            {
                return false;
            }

            // The pension confirmation is asked before the old job is left, so declining it keeps
            // the current job.
            if (RetiredCareer != null && RetiredCareer.Guid == newCareer.Guid && (showUserInterface || isActiveSelectableSim) && !Occupation.ShowYesNoCareerOptionDialog(Localization.LocalizeString(mSimDescription.IsFemale, "Gameplay/Careers/Career:ConfirmPensionLoss", mSimDescription, RetiredCareer.CareerName)))
            {
                return false;
            }

            string text2;
            // A School held in mJob is neither confirmed nor left here.
            if (mJob != null && !(mJob is School))
            {
                if (!forceAutomaticChange && (showUserInterface || isActiveSelectableSim))
                {
                    // Falls back to the career's own name when the hire UI supplied no text.
                    text2 = !string.IsNullOrEmpty(text) ? text : newCareer.CareerName;

                    if (!Occupation.ShowYesNoCareerOptionDialog(Localization.LocalizeString(mSimDescription.IsFemale,
                                  "Gameplay/Careers/Career:ConfirmLeavingOldCareer", mSimDescription, text2, mJob.CareerName)))
                    {
                        (newCareer as PerformanceCareer)?.RemoveCareerItems();

                        return false;
                    }

                    // The branch is reached when showUserInterface is set even if no Sim is
                    // instantiated, so sim is checked first.
                    if (sim != null && sim.GetCurrentOutfitCategoryFromOutfitInGameObject() == OutfitCategories.Career)
                    {
                        sim.PushSwitchToOutfitInteraction(Sim.ClothesChangeReason.Force, OutfitCategories.Everyday);
                    }
                }

                // The transfer event needs an instantiated Sim, while LeaveJob runs either way.
                if (sim != null)
                {
                    EventTracker.SendEvent(new TransferCareerEvent(sim, mJob, newCareer));
                }

                // Leaves the old job with the transfer reason and false as the first argument.
                mJob.LeaveJob(false, Career.LeaveJobReason.kTransfered);
            }

            // Taking any job ends the pension. The confirmation dialog, asked earlier, appears only
            // when rejoining the career the Sim retired from.
            if (RetiredCareer != null)
            {
                RetirementKillPension();
            }

            // Only the listed occupations have a lesson, and any other target triggers none.
            if (triggerLessons)
            {
                switch (targetJob)
                {
                    case OccupationNames.PrivateEye:
                        Tutorialette.TriggerLesson(Lessons.PrivateEye, sim);
                        break;
                    case OccupationNames.InteriorDesigner:
                        Tutorialette.TriggerLesson(Lessons.InteriorDesigner, sim);
                        break;
                    case OccupationNames.Stylist:
                        Tutorialette.TriggerLesson(Lessons.Stylist, sim);
                        break;
                    case OccupationNames.Firefighter:
                        Tutorialette.TriggerLesson(Lessons.Firefighter, sim);
                        break;
                    case OccupationNames.Medical:
                        Tutorialette.TriggerLesson(Lessons.ActiveDoctor, sim);
                        break;
                    case OccupationNames.GhostHunter:
                        Tutorialette.TriggerLesson(Lessons.GhostHunter, sim);
                        break;
                    case OccupationNames.Daycare:
                        Tutorialette.TriggerLesson(Lessons.Daycare, sim);
                        break;
                    case OccupationNames.PerformanceArtistCareer:
                        Tutorialette.TriggerLesson(Lessons.PerformanceArtist, sim);
                        break;
                    case OccupationNames.MagicianCareer:
                        Tutorialette.TriggerLesson(Lessons.Magician, sim);
                        break;
                    case OccupationNames.SingerCareer:
                        Tutorialette.TriggerLesson(Lessons.Singer, sim);
                        break;
                }
            }

            // Sent before the new career's owner and attributes are set, and sent even when sim is
            // null.
            EventTracker.SendEvent(EventTypeId.kCareerNewJob, sim);

            newCareer.OwnerDescription = mSimDescription;
            newCareer.mDateHired = SimClock.CurrentTime();

            // A work anniversary is recorded only for a selectable Sim while seasons are enabled.
            if (sim?.IsSelectable == true && SeasonsManager.Enabled)
            {
                newCareer.WorkAnniversary = new Anniversary(SeasonsManager.CurrentSeason, (int)SeasonsManager.DaysElapsed);
            }

            newCareer.mAgeWhenJobFirstStarted = mSimDescription.Age;
            // Applies the location, lot and character-import request from the possibly adjusted
            // parameters.
            newCareer.SetAttributesForNewJob(careerLoc, occupationParameters.LotId, occupationParameters.CharacterImportRequest);

            // All four events are sent after the attributes are set, so listeners see the
            // configured career.
            EventTracker.SendEvent(new CareerEvent(EventTypeId.kEventCareerHired, newCareer));
            EventTracker.SendEvent(new CareerEvent(EventTypeId.kEventCareerChanged, newCareer));
            EventTracker.SendEvent(new CareerEvent(EventTypeId.kCareerDataChanged, newCareer));
            EventTracker.SendEvent(new CareerEvent(EventTypeId.kEventCareerPromoteOrDemote, newCareer));

            newCareer.RefreshMapTagForOccupation();
            UpdateCareerUI();

            if (showUserInterface && isActiveSelectableSim)
            {
                // The notification appears only when there is text for it, while the sound plays
                // whenever the branch runs.
                text2 = newCareer.GetNewOccupationTnsText();

                if (!string.IsNullOrEmpty(text2))
                {
                    newCareer.ShowOccupationTNS(text2);
                }

                Audio.StartSound("sting_career_positive");
            }

            if (occupationParameters.JumpStartJob)
            {
                // Calls through mJob, not newCareer, so it acts on whatever the current job is
                // after SetAttributesForNewJob.
                mJob.JumpStartJob(occupationParameters);
            }

            if (sim?.IsActiveSim == true)
            {
                HudController.SetInfoState(InfoState.Occupation);
            }

            // Decided by the Sim's occupation after the change, not by newCareer. A performance
            // career gets the four topics, and any other occupation has them removed.
            if (sim?.Occupation is PerformanceCareer)
            {
                ActiveTopic.AddToSim(sim, "PerformanceDuel");
                ActiveTopic.AddToSim(sim, "EverHeardOfMe");
                ActiveTopic.AddToSim(sim, "EnthuseAboutUpcomingShow");
                ActiveTopic.AddToSim(sim, "HaveConversationWithSelf");
            }
            else if (sim != null)
            {
                ActiveTopic.RemoveTopicFromSim(sim, "PerformanceDuel");
                ActiveTopic.RemoveTopicFromSim(sim, "EverHeardOfMe");
                ActiveTopic.RemoveTopicFromSim(sim, "EnthuseAboutUpcomingShow");
                ActiveTopic.RemoveTopicFromSim(sim, "HaveConversationWithSelf");
            }

            if (sim != null)
            {
                // Runs last, once the career is configured and announced.
                newCareer.OnAcquireOccupation(sim);
            }

            return true;
        }

        /// <summary>
        /// Example: with a current job guid equal to TargetJob and the same location (or none),
        /// IsLocationTransfer is false, so the request is refused as a no-op.
        /// </summary>
        private bool ValidateOccupationRequest(AcquireOccupationParameters occupationParameters)
        {
            OccupationType occupationType = Occupation.GetOccupationType(occupationParameters.TargetJob);

            if (occupationParameters.Location == null && occupationType == OccupationType.CareerLocation)
            {
                return false;
            }

            if (mJob != null && mJob.Guid == occupationParameters.TargetJob && !IsLocationTransfer(occupationParameters))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Applies only to a Career when EP9 is installed and a Sim exists. It picks the higher of
        /// the rehire level and the boosted starting level, and jumps ahead only when that exceeds
        /// 1.
        /// </summary>
        private void AdjustParameters(Sim sim, Occupation occupation, ref AcquireOccupationParameters occupationParameters)
        {
            Career career = occupation as Career;

            if (sim != null && career != null)
            {
                if (GameUtils.IsInstalled(ProductVersion.EP9))
                {
                    int num1 = -1;
                    int num2 = -1;

                    Occupation occupation2;
                    // Reads the quit history through sim.CareerManager rather than through this
                    // instance.
                    sim.CareerManager.QuitCareers.TryGetValue(occupationParameters.TargetJob, out occupation2);

                    if (occupation2 != null)
                    {
                        // The earlier level is scaled and truncated to an int. For example, if
                        // PercentLevelRehired were 0.5 and the quit level 7, then 0.5 × 7 = 3.5
                        // becomes 3.
                        num2 = (int)(Career.PercentLevelRehired * occupation2.Level);
                    }

                    num1 = Math.Max(num2, num1);
                    num2 = career.CalculateBoostedStartingLevel();
                    num1 = Math.Max(num2, num1);

                    // A result of 1 or below, including the initial -1 when neither source
                    // applies, leaves the parameters unchanged.
                    if (num1 > 1)
                    {
                        occupationParameters.JumpStartJob = true;

                        if (occupationParameters.JumpStartLevel != null)
                        {
                            // A caller-supplied jump-start level is only raised, never lowered. It
                            // is replaced by the "Base" branch entry for num1 when it is lower.
                            if (occupationParameters.JumpStartLevel.Level < num1)
                            {
                                CareerLevel jumpStartLevel = career.CareerLevels["Base"][num1];
                                occupationParameters.JumpStartLevel = jumpStartLevel;
                            }
                        }
                        else
                        {
                            CareerLevel jumpStartLevel = career.CareerLevels["Base"][num1];
                            occupationParameters.JumpStartLevel = jumpStartLevel;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True only when the current job has the same guid as the target location's career and
        /// sits at a different location, and that career is not a School.
        /// </summary>
        private bool IsLocationTransfer(AcquireOccupationParameters occupationParameters)
        {
            CareerLocation careerLocation = occupationParameters.Location;

            return mJob != null &&
                careerLocation != null &&
                !(careerLocation.Career is School) &&
                mJob.Guid == careerLocation.Career.Guid &&
                mJob.CareerLoc != careerLocation;
        }

        /// <summary>
        /// Rejoining reuses the stored quit object, and fails if that object refuses through
        /// OnRejoiningQuitCareer. Otherwise it clones the registry template, so the shared template
        /// is never handed out or changed.
        /// </summary>
        private bool TryGetNewCareer(OccupationNames newJobGuid, out Occupation newCareer)
        {
            if (QuitCareers.TryGetValue(newJobGuid, out newCareer))
            {
                if (!newCareer.OnRejoiningQuitCareer())
                {
                    newCareer = null;
                    return false;
                }
            }
            else
            {
                Occupation staticOccupation = GetStaticOccupation(newJobGuid);

                if (staticOccupation == null)
                {
                    return false;
                }

                newCareer = staticOccupation.Clone();
                newCareer.OwnerDescription = mSimDescription;
            }

            return true;
        }

        /// <summary>
        /// Converts minutes to hours before passing them on: 30 minutes become 0.5. The job and the
        /// school each get the same amount.
        /// </summary>
        public void UpdateCareers(float simMinutesPassed)
        {
            if (Occupation != null)
            {
                Occupation.UpdateCareer(simMinutesPassed / 60.0f);
            }

            if (School != null)
            {
                School.UpdateCareer(simMinutesPassed / 60.0f);
            }
        }

        /// <summary>
        /// Runs over every household's Sims. It leaves careers with no current level, repairs
        /// missing locations, checks pensions, re-enrolls children and teens who lack a located
        /// school, and drops boss or coworker links to careers that are invalid or whose owner
        /// description is invalid. Finally it cleans up invalid loaded occupations and clears that
        /// static list.
        /// </summary>
        public static void FixUpCareersAndCareerLocations()
        {
            foreach (Household current in Household.sHouseholdList)
            {
                foreach (SimDescription current2 in current.SimDescriptions)
                {
                    CareerManager careerManager = current2.CareerManager;

                    if (careerManager != null)
                    {
                        Career occupationAsCareer = careerManager.OccupationAsCareer;

                        if (occupationAsCareer != null)
                        {
                            // A career with no current level is dropped with the debug reason.
                            // Location repair is tried only for careers that do have a level.
                            if (occupationAsCareer.CurLevel == null)
                            {
                                occupationAsCareer.LeaveJob(false, Career.LeaveJobReason.kDebug);
                            }
                            else if (occupationAsCareer.CareerLoc == null)
                            {
                                occupationAsCareer.RepairLocation();
                            }
                        }

                        careerManager.FixRetirementPension();

                        if (current2.Child || current2.Teen)
                        {
                            // Re-enrolls when there is no school, or when the school has no
                            // location. Such a school is left first.
                            if (careerManager.School == null || (careerManager.School != null && careerManager.School.CareerLoc == null))
                            {
                                if (careerManager.School != null)
                                {
                                    careerManager.School.LeaveJob(false, Career.LeaveJobReason.kDebug);
                                }

                                current2.AssignSchool();
                            }
                        }

                        // The local keeps a reference to the dictionary. The enumerator restarts
                        // after each removal because removing a key invalidates an active
                        // Dictionary enumerator. When the last key goes, the manager nulls its
                        // field while this loop keeps enumerating the same, now empty, dictionary,
                        // and MoveNext ends the loop.
                        var mBossOf = careerManager.mBossOf;
                        if (mBossOf != null)
                        {
                            var dictionary = mBossOf.GetEnumerator();
                            while (dictionary.MoveNext())
                            {
                                var keyValuePair = dictionary.Current;
                                var key = keyValuePair.Key;

                                if (!key.IsValid || !key.OwnerDescription.IsValidDescription)
                                {
                                    careerManager.ClearBossOfCareer(key);

                                    if (mBossOf == null)
                                    {
                                        break;
                                    }

                                    dictionary = mBossOf.GetEnumerator();
                                }
                            }
                        }

                        // Same prune-and-restart pattern as the boss set above, applied to
                        // coworker links.
                        var mCoworkerAt = careerManager.mCoworkerAt;
                        if (mCoworkerAt != null)
                        {
                            var dictionary = mCoworkerAt.GetEnumerator();

                            while (dictionary.MoveNext())
                            {
                                var keyValuePair = dictionary.Current;
                                var key = keyValuePair.Key;

                                if (!key.IsValid || !key.OwnerDescription.IsValidDescription)
                                {
                                    careerManager.ClearCoworkerAtOccupation(key);

                                    if (mCoworkerAt == null)
                                    {
                                        break;
                                    }

                                    dictionary = mCoworkerAt.GetEnumerator();
                                }
                            }
                        }
                    }
                }
            }

            if (Occupation.sLoadedOccupations != null)
            {
                bool anyInvalidOccupation = false;

                foreach (Occupation current in Occupation.sLoadedOccupations)
                {
                    if (!current.IsValid)
                    {
                        current.Cleanup();
                        anyInvalidOccupation = true;
                    }
                }
            }

            // Always cleared after the pass, so a later call does not revisit the same loaded
            // occupations.
            Occupation.sLoadedOccupations = null;
        }

        /// <summary>
        /// Clears the event listeners of the Stylist, InteriorDesigner and SingerCareer classes.
        /// </summary>
        public static void CleanUpAnyStaticData()
        {
            Stylist.ClearEventListeners();
            InteriorDesigner.ClearEventListeners();
            SingerCareer.ClearEventListeners();
        }

        /// <summary>
        /// Returns null when the guid has no template.
        /// </summary>
        public static Occupation GetStaticOccupation(ulong guid)
        {
            sDictionary.TryGetValue(guid, out Occupation value);
            return value;
        }

        public static Occupation GetStaticOccupation(OccupationNames guid)
        {
            sDictionary.TryGetValue((ulong)guid, out Occupation value);
            return value;
        }

        /// <summary>
        /// Returns null both when the guid is missing and when the template is not a Career.
        /// </summary>
        public static Career GetStaticCareer(ulong guid)
        {
            Occupation occupation = GetStaticOccupation(guid);
            return occupation as Career;
        }

        public static Career GetStaticCareer(OccupationNames guid)
        {
            Occupation occupation = GetStaticOccupation(guid);
            return occupation as Career;
        }

        public static List<ActiveCareer.ActiveCareer> GetActiveCareers()
        {
            List<ActiveCareer.ActiveCareer> list = new List<ActiveCareer.ActiveCareer>();

            foreach (Occupation occupation in sDictionary.Values)
            {
                ActiveCareer.ActiveCareer item = occupation as ActiveCareer.ActiveCareer;

                if (item != null)
                {
                    list.Add(item);
                }
            }

            return list;
        }

        /// <summary>
        /// Returns true for exactly three names: SingerCareer, MagicianCareer and
        /// PerformanceArtistCareer.
        /// </summary>
        public static bool IsPerformanceCareer(OccupationNames occupation)
        {
            if (occupation != OccupationNames.SingerCareer && occupation != OccupationNames.MagicianCareer)
            {
                return occupation == OccupationNames.PerformanceArtistCareer;
            }

            return true;
        }

        public bool IsBoss
        {
            get
            {
                if (mBossOf != null && mBossOf.Count > 0)
                {
                    return true;
                }

                return false;
            }
        }

        public bool IsCoworker
        {
            get
            {
                if (mCoworkerAt != null && mCoworkerAt.Count > 0)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Idempotent: setting the same career twice leaves one key. The dictionary is created on
        /// first use.
        /// </summary>
        public void SetBossOfCareer(Career career)
        {
            if (mBossOf == null)
            {
                mBossOf = new Dictionary<Career, bool>();
            }

            mBossOf[career] = true;
        }

        /// <summary>
        /// Nulls the dictionary once it is empty, which keeps IsBoss and the null checks elsewhere
        /// consistent.
        /// </summary>
        public void ClearBossOfCareer(Career career)
        {
            if (mBossOf != null)
            {
                mBossOf.Remove(career);

                if (mBossOf.Count == 0)
                {
                    mBossOf = null;
                }
            }
        }

        public void SetCoworkerAtOccupation(Occupation occupation)
        {
            if (mCoworkerAt == null)
            {
                mCoworkerAt = new Dictionary<Occupation, bool>();
            }

            mCoworkerAt[occupation] = true;
        }

        public void ClearCoworkerAtOccupation(Occupation occupation)
        {
            if (mCoworkerAt != null)
            {
                mCoworkerAt.Remove(occupation);

                if (mCoworkerAt.Count == 0)
                {
                    mCoworkerAt = null;
                }
            }
        }

        /// <summary>
        /// Drops every coworker link at once. It only clears the local record, and the occupations'
        /// own coworker lists are not touched.
        /// </summary>
        public void ClearCoworkerAt()
        {
            if (mCoworkerAt != null)
            {
                mCoworkerAt.Clear();
                mCoworkerAt = null;
            }
        }

        /// <summary>
        /// Returns false when the occupation belongs to another Sim. Null is accepted and leaves
        /// the Sim without a job. The outgoing job is archived, the Sim's venues, lessons and
        /// topics are updated, and boss or coworker links at other locations are released.
        /// </summary>
        public bool AssignJob(Occupation c)
        {
            if (c != null && c.OwnerDescription != mSimDescription)
            {
                return false;
            }

            if (mJob != null)
            {
                // An existing entry under the same guid is overwritten, which also covers academic
                // careers. A new entry is added only for non-academic jobs.
                if (QuitCareers.ContainsKey(mJob.Guid))
                {
                    QuitCareers[mJob.Guid] = mJob;
                }
                else if (!mJob.IsAcademicCareer)
                {
                    QuitCareers.Add(mJob.Guid, mJob);
                }
            }

            mJob = c;

            Sim sim = mSimDescription.CreatedSim;
            if (c != null && sim != null)
            {
                // Venue preferences are not recalculated while a character import on game load is
                // running.
                if (!CharacterImportOnGameLoad.InProgress)
                {
                    MetaAutonomyManager.UpdatePreferredVenuesForSim(sim);
                }

                if (c.Guid != OccupationNames.AcademicCareer)
                {
                    if (c is PartTimeJob)
                    {
                        Tutorialette.TriggerLesson(Lessons.PartTimeJobs, sim);
                    }
                    else
                    {
                        Tutorialette.TriggerLesson(Lessons.JobProgression, sim);
                    }
                }

                // mJob is c at this point, so this tests the new job.
                if (!mJob.IsAcademicCareer)
                {
                    ActiveTopic.AddToSim(sim, "New Job");
                }

                c.AddUnforgettableActiveTopics();
            }

            if (mBossOf != null)
            {
                // The keys are copied first so the loop is unaffected if SetBoss or RemoveCoworker
                // changes the dictionary. The Sim stops being boss of any career at a different
                // location, or of every career when c is null.
                var keys = new List<Career>(mBossOf.Keys);

                foreach (Career key in keys)
                {
                    if (c == null || c.CareerLoc != key.CareerLoc)
                    {
                        key.SetBoss(null);
                    }
                }
            }

            if (mCoworkerAt != null)
            {
                var keys = new List<Occupation>(mCoworkerAt.Keys);

                foreach (var key in keys)
                {
                    if (c == null || c.CareerLoc != key.CareerLoc)
                    {
                        key.RemoveCoworker(mSimDescription);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns false for a school owned by another Sim. A non-null school replaces the current
        /// one after leaving it with the debug reason. A null school leaves mSchool as it is and
        /// only removes the Sim from every coworker occupation.
        /// </summary>
        public bool AssignSchool(School school)
        {
            if (school == null || school.OwnerDescription == mSimDescription)
            {
                if (school != null)
                {
                    if (mSchool != null)
                    {
                        mSchool.LeaveJob(false, Career.LeaveJobReason.kDebug);
                    }

                    mSchool = school;
                }
                else if (mCoworkerAt != null)
                {
                    var keys = new List<Occupation>(mCoworkerAt.Keys);

                    foreach (var key in keys)
                    {
                        // school is always null in this branch, so every key is processed.
                        if (school == null || school.CareerLoc != key.CareerLoc)
                        {
                            key.RemoveCoworker(mSimDescription);
                        }
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Leaves the job and the school with the same reason and also ends any pension.
        /// </summary>
        public void LeaveAllJobs(Career.LeaveJobReason leaveJobReason)
        {
            if (Occupation != null)
            {
                Occupation.LeaveJob(false, leaveJobReason);
            }

            if (School != null)
            {
                School.LeaveJob(false, leaveJobReason);
            }

            if (RetiredCareer != null)
            {
                RetirementKillPension();
            }
        }

        /// <summary>
        /// Write order and ids: the current job, the quit count, each quit job at kHashQuitJob plus
        /// its index, the school, the retired career, then the reward count and one child per
        /// reward. ImportContent reads the same ids back.
        /// </summary>
        public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            ExportJobContent(Occupation, kHashCurrentJob, resKeyTable, objIdTable, writer);

            writer.WriteUint32(kHashNumQuitJobs, (uint)QuitCareers.Values.Count);

            uint key = 0u;

            foreach (Occupation current in QuitCareers.Values)
            {
                ExportJobContent(current, kHashQuitJob + key, resKeyTable, objIdTable, writer);
                key++;
            }

            ExportJobContent(School, kHashSchool, resKeyTable, objIdTable, writer);
            ExportJobContent(RetiredCareer, kHashRetiredJob, resKeyTable, objIdTable, writer);

            if (mCareerRewardProgress != null)
            {
                writer.WriteInt32(kRewardCountDictionarySize, mCareerRewardProgress.Count);
                key = 0u;

                foreach (var careerRewardPair in mCareerRewardProgress)
                {
                    // Reward children are numbered from 0 in enumeration order. Import reads the
                    // same numbers, up to the stored count.
                    IPropertyStreamWriter child = writer.CreateChild(key++);
                    child.WriteUint32(kRewardGuid, careerRewardPair.Key);
                    child.WriteInt32(kRewardCount, careerRewardPair.Value);
                    writer.CommitChild();
                }
            }

            return true;
        }


        /// <summary>
        /// Every slot gets a child, even when empty. A null job writes a guid of 0 and no job
        /// content.
        /// </summary>
        private static void ExportJobContent(Occupation job, uint childId, ResKeyTable resKeytable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            IPropertyStreamWriter child = writer.CreateChild(childId);

            if (job == null)
            {
                child.WriteUint64(kHashJobGuid, 0u);
            }
            else
            {
                child.WriteUint64(kHashJobGuid, (ulong)job.Guid);
                job.ExportContent(resKeytable, objIdTable, child);
            }

            writer.CommitChild();
        }

        /// <summary>
        /// Rebuilds the state written by ExportContent. Quit jobs are stored by guid, so two
        /// entries with the same guid keep the later one. A school slot that does not import as a
        /// School becomes null.
        /// </summary>
        public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            mJob = ImportJobContent(kHashCurrentJob, resKeyTable, objIdTable, reader);
            reader.ReadUint32(kHashNumQuitJobs, out uint num, 0u);

            for (uint num2 = 0u; num2 < num; num2 += 1u)
            {
                Occupation job = ImportJobContent(kHashQuitJob + num2, resKeyTable, objIdTable, reader);

                if (job != null)
                {
                    QuitCareers[job.Guid] = job;
                }
            }

            mSchool = ImportJobContent(kHashSchool, resKeyTable, objIdTable, reader) as School;
            mRetiredCareer = ImportJobContent(kHashRetiredJob, resKeyTable, objIdTable, reader);

            reader.ReadInt32(kRewardCountDictionarySize, out int num4, 0);
            for (uint num5 = 0u; num5 < num4; num5 += 1u)
            {
                IPropertyStreamReader child = reader.GetChild(num5);

                if (child != null)
                {
                    child.ReadUint32(kRewardGuid, out uint key, 0u);
                    child.ReadInt32(kRewardCount, out int value, 0);

                    // Entries with a zero guid or a zero count are skipped. A guid repeated in the
                    // stream would make Dictionary.Add throw.
                    if (key != 0u && value != 0)
                    {
                        if (mCareerRewardProgress == null)
                        {
                            mCareerRewardProgress = new Dictionary<uint, int>();
                        }

                        mCareerRewardProgress.Add(key, value);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Yields null when the child is missing, the guid is not a defined OccupationNames value
        /// or is Undefined, or there is no template. Otherwise it clones the template, sets the
        /// owner before importing, and lets the clone read its own content.
        /// </summary>
        private Occupation ImportJobContent(uint key, ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            Occupation result = null;
            IPropertyStreamReader child = reader.GetChild(key);

            if (child != null)
            {
                child.ReadUint64(kHashJobGuid, out ulong num, 0uL);

                if (Enum.IsDefined(typeof(OccupationNames), num))
                {
                    OccupationNames occupationGuid = (OccupationNames)num;
                    if (occupationGuid != OccupationNames.Undefined)
                    {
                        Occupation staticOccupation = GetStaticOccupation(occupationGuid);

                        if (staticOccupation != null)
                        {
                            result = staticOccupation.Clone();
                            result.OwnerDescription = mSimDescription;
                            result.ImportContent(resKeyTable, objIdTable, child);
                        }
                    }
                }
            }

            return result;
        }

        public void UpdateCareerUI()
        {
            if (mCareerUpdateCallback != null)
            {
                mCareerUpdateCallback();
            }
        }

        public void UpdateJobTrackerUI()
        {
            if (mJobTrackerUpdateCallback != null)
            {
                mJobTrackerUpdateCallback();
            }
        }

        /// <summary>
        /// Averages the current level's metric values for a Career. For example, metrics of 10, 20
        /// and 60 give 30. Non-Career occupations report 0. An empty metric list divides 0 by 0,
        /// which yields NaN for a float.
        /// </summary>
        public void UpdatePerformanceUI(Occupation occupation)
        {
            float metricAve = 0f;
            Career career = occupation as Career;

            if (career != null)
            {
                foreach (PerfMetric metric in career.CurLevel.Metrics)
                {
                    metricAve += metric.CalcMetric(career);
                }

                metricAve /= career.CurLevel.Metrics.Count;
            }

            if (mJobPerformanceCallback != null)
            {
                mJobPerformanceCallback(occupation, occupation.Performance, metricAve);
            }
        }

        /// <summary>
        /// A retired Career left with no level loses its pension.
        /// </summary>
        void FixRetirementPension()
        {
            Career career = RetiredCareer as Career;

            if (career != null && career.CurLevel == null)
            {
                RetirementKillPension();
            }
        }

        /// <summary>
        /// Removes the alarm, resets the handle so OnLoadFixup does not remove it again, and
        /// forgets the retired career.
        /// </summary>
        public void RetirementKillPension()
        {
            AlarmManager.Global.RemoveAlarm(RetirementPensionAlarm);
            RetirementPensionAlarm = AlarmHandle.kInvalidHandle;
            RetiredCareer = null;
        }

        /// <summary>
        /// After load, it drops a job whose fixup fails (with cleanup), drops a failed school
        /// without cleanup, and leaves a school that doesn't match the Sim's age. It reschedules
        /// the pension alarm, prunes quit careers that fail fixup, matches the degree manager to
        /// EP9, and finally starts the career on an instantiated Sim.
        /// </summary>
        public void OnLoadFixup()
        {
            if (Occupation != null && !Occupation.OnLoadFixup(false))
            {
                mJob.Cleanup();
                mJob = null;
            }

            if (School != null)
            {
                if (!School.OnLoadFixup(false))
                {
                    mSchool = null;
                }

                // After a failed fixup mSchool is already null here, so neither type test matches.
                if (School is SchoolElementary && !mSimDescription.Child)
                {
                    School.LeaveJob(false, Career.LeaveJobReason.kDebug);
                }
                else if (School is SchoolHigh && !mSimDescription.Teen)
                {
                    School.LeaveJob(Career.LeaveJobReason.kDebug);
                }
            }

            if (RetiredCareer != null)
            {
                RetiredCareer.OnLoadFixup(true);

                // Any existing alarm is removed first so only one pension alarm is active.
                if (RetirementPensionAlarm != AlarmHandle.kInvalidHandle)
                {
                    AlarmManager.Global.RemoveAlarm(RetirementPensionAlarm);
                }

                // The alarm is NeverPersisted and uses the retired career's pay days and callback.
                // That is why it is rebuilt on every load.
                RetirementPensionAlarm = AlarmManager.Global.AddAlarmDay(12f, RetiredCareer.PensionPayDays, RetiredCareer.RetirementAlarmCallback, "Retirement Pension Alarm", AlarmType.NeverPersisted, mSimDescription);
            }

            if (QuitCareers == null)
            {
                QuitCareers = new Dictionary<OccupationNames, Occupation>();
            }

            if (QuitCareers.Count > 0)
            {
                // Failed guids are collected and removed after the loop because a dictionary
                // cannot change during enumeration.
                List<OccupationNames> cleanupCareers = new List<OccupationNames>();

                foreach (Occupation occupation in QuitCareers.Values)
                {
                    if (!occupation.OnLoadFixup(true))
                    {
                        cleanupCareers.Add(occupation.Guid);
                    }
                }

                foreach (OccupationNames jobGuid in cleanupCareers)
                {
                    QuitCareers.Remove(jobGuid);
                }
            }

            if (GameUtils.IsInstalled(ProductVersion.EP9))
            {
                if (DegreeManager == null)
                {
                    mDegreeManager = new AcademicDegreeManager();
                }
                else
                {
                    mDegreeManager.OnLoadFixup();
                }
            }
            else
            {
                mDegreeManager = null;
            }

            if (mSimDescription.CreatedSim != null)
            {
                mSimDescription.CreatedSim.CareerOnStartup();
            }
        }

        /// <summary>
        /// Writes a Career element holding Job (with any QuitJob children) and School elements.
        /// "Retired" is written as True whenever there is at least one quit career.
        /// </summary>
        public void DnPExport(CustomXmlWriter writer)
        {
            writer.WriteStartElement("Career");
            writer.WriteStartElement("Job");

            if (Occupation != null)
            {
                ExportCareerSpecificAttributes(writer, Occupation);
            }

            if (QuitCareers.Count > 0)
            {
                writer.WriteElementString("Retired", "True");

                foreach (Occupation occupation2 in QuitCareers.Values)
                {
                    writer.WriteStartElement("QuitJob");
                    ExportCareerSpecificAttributes(writer, occupation2);
                    writer.WriteEndElement();
                }
            }

            writer.WriteEndElement();
            writer.WriteStartElement("School");

            if (School != null)
            {
                writer.WriteElementString("Name", School.Guid.ToString());
                writer.WriteElementString("Branch", School.CurLevelBranchName);
                writer.WriteElementString("Level", School.CareerLevel.ToString());
                // For a school, the "Performance" element holds the current grade rather than a
                // performance value.
                writer.WriteElementString("Performance", School.CurrentGrade().ToString());
                CoworkerExporter(writer, School.Coworkers);
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        public void OnAutographSessionHeld()
        {
            mLastAutographSession = SimClock.CurrentTime();
        }

        /// <summary>
        /// Checks only quit careers, not the current job. It is true when a stored occupation with
        /// that guid reached at least levelThreshold.
        /// </summary>
        public bool PreviouslySatisfied(OccupationNames career, int levelThreshold)
        {
            foreach (Occupation occupation in QuitCareers.Values)
            {
                if (occupation != null && occupation.Guid == career && occupation.Level >= levelThreshold)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Forwards the selectable change to both the job and the school, whichever exist.
        /// </summary>
        internal void OnOwnerBecameSelectable()
        {
            if (Occupation != null)
            {
                Occupation.OnOwnerBecameSelectable();
            }

            if (School != null)
            {
                School.OnOwnerBecameSelectable();
            }
        }

        internal void OnOwnerBecameUnselectable()
        {
            if (Occupation != null)
            {
                Occupation.OnOwnerBecameUnselectable();
            }

            if (School != null)
            {
                School.OnOwnerBecameUnselectable();
            }
        }
    }
}
