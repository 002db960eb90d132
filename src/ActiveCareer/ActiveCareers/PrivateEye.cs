/*
 * Runs the private eye active career: it tops up police station staff, scores stakeouts and report
 * writing, keeps time-limited blackmail windows per target Sim, hands out a capped daily set of
 * case opportunities, and saves its counters. Stakeout results come into FinishStakeout, which can
 * add to ReportsToWrite; UpdateReport then works that backlog down, paying and granting XP each
 * time a report reaches 100 progress. A single alarm handle links OnStartup, OnSetupWorkDayAlarms,
 * ScheduleOpportunityCall and PlaceOpportunityCall, so that one recurring opportunity phone call
 * is pending at a time. GetCaseHelper uses mAvailableJobs, mTakenJobs, mIndexOfLastChosen and
 * mJobSelectionDay to hold the state for one game day's case board.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.StoryProgression;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI.Hud;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Controllers;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
    /// <summary>
    /// Defines the Private Eye Career
    /// </summary>
    public class PrivateEye : ActiveCareer
    {
        #region Tunable Variables
        /// <summary>
        /// Target headcount for every career location at every police station.
        /// EnsureLawEnforcementWorkers only adds workers up to this number and never removes any.
        /// </summary>
        [Tunable, TunableComment("Number of workers to force the law enforcement career to have when you have a private eye")]
        static int kNumLawEnforcementWorkersToForce = 3;
        [Tunable, TunableComment("Money received for finishing a stakeout report")]
        static int kAmountPerStakeoutReport = 50;
        /// <summary>
        /// ReportProgress counts from 0 to 100. At the default of 2 per minute, one report takes 50
        /// minutes of deltaTime passed into UpdateReport.
        /// </summary>
        [Tunable, TunableComment("Progress (out of 100) that is done per minute on stakeout reports")]
        static float kProgressPerMinuteStakeoutReport = 2;
        /// <summary>
        /// Lower bound given to RandomUtil.GetInt in ScheduleOpportunityCall when it picks how many
        /// days ahead the next opportunity call goes.
        /// </summary>
        [Tunable, TunableComment("The minimum number of days between opportunity calls.")]
        static int kMinDaysToOpportunity = 0;
        [Tunable, TunableComment("The maximum number of days between opportunity calls.")]
        static int kMaxDaysToOpportunity = 1;
        /// <summary>
        /// FinishStakeout uses this for every result except Fail. At the defaults a failed stakeout
        /// (20) gives more XP than a successful one (15).
        /// </summary>
        [Tunable, TunableComment("experience gained for doing a successful stakeout (either deter crime or witness crime, but not fail).  This is on top of experience for completing any opportunity.")]
        static float kXPForSuccessfulStakeoutDeterOrWitness = 15;
        [Tunable, TunableComment("experience gained for doing a failed stakeout.  This is on top of experience for completing any opportunity.")]
        static float kXPForFailedStakeout = 20;
        [Tunable, TunableComment("experience gained for finishing to write a report after a stakeout.")]
        static float kXPforFinishingStakeoutReport = 15;
        [Tunable, TunableComment("Range: Number of objects.  Description:  Number of objects a Private Eye Sim is allowed to swipe per day.")]
        public static int kPrivateEyeTraitObjectsStealPerDay = 5;
        /// <summary>
        /// Window used by both RemoveExpiredBlackmailOpportunities and
        /// HasBlackmailOpportunityWithSim. A timestamp 47 hours old still counts; one 49 hours old
        /// does not.
        /// </summary>
        [Tunable, TunableComment("Range: Time in hours Description: Length of time that the blackmail interaction will be available after a successful garbage search.")]
        static float kBlackmailAllowedDurationInHours = 48;
        [Tunable, TunableComment("Range: Description: .")]
        public static float kBlackmailBaseChanceSuccess = .5f;
        /// <summary>
        /// Each modifier table holds 11 entries.
        /// </summary>
        [Tunable, TunableComment("Range: Description: Multiplier for chance of success while blackmailing per level of logic.")]
        public static float[] kBlackmailChanceModifierPerLogicLevel = new float[] { .1f, .2f, .4f, .6f, .8f, 1f, 1.2f, 1.3f, 1.4f, 1.5f, 1.6f };
        [Tunable, TunableComment("Range: Description: Multiplier for chance of success while blackmailing per level of Private Eye.")]
        public static float[] kBlackmailChanceModifierPerPrivateEyeLevel = new float[] { .1f, .2f, .4f, .6f, .8f, 1f, 1.2f, 1.3f, 1.4f, 1.5f, 1.6f };
        [Tunable, TunableComment("Range: Description: .")]
        public static float kBlackmailMinAmount = 100;
        [Tunable, TunableComment("Range: Description: .")]
        public static float kBlackmailMaxAmount = 500;
        /// <summary>
        /// Caps the cases taken per day (mTakenJobs) and also the cases offered plus taken before
        /// GetCaseHelper stops drawing new random ones.
        /// </summary>
        [Tunable, TunableComment("Range: Integer.  Description:  Number of unique opportunities the job board gives per day.")]
        public static int kOpportunitiesPerDay = 5;
        #endregion
        /// <summary>
        /// Puts the class key and a colon in front of the entry name, so "NoCasesCheckAgain" is
        /// looked up as "Gameplay/ActiveCareer/ActiveCareers/PrivateEye:NoCasesCheckAgain".
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/ActiveCareer/ActiveCareers/PrivateEye:" + name, parameters);
        }
        private const string sLocalizationKey = "Gameplay/ActiveCareer/ActiveCareers/PrivateEye";
        /// <summary>
        /// Set by StoreSimForLater and resolved by GetStoredSim. It is not written by
        /// ExportContent.
        /// </summary>
        private ulong mStoredSimDescriptionID;
        private int mStakeoutsDone;
        /// <summary>
        /// Maps a target's SimDescriptionId to the time AddOrUpdateBlackmailTimer last stamped it.
        /// Each key appears at most once, because the old entry is removed before a new one is
        /// added.
        /// </summary>
        public PairedListDictionary<ulong, DateAndTime> mPossibleBlackmailOpportunities = new PairedListDictionary<ulong, DateAndTime>();
        const string kPrivateEyeTopicName = "Private Eye Topic";

        /// <summary>
        /// Property keys for ExportContent and ImportContent. Each one pairs with a single counter,
        /// and the same key must be used on both sides.
        /// </summary>
        private const UInt32 kGUIDStakeoutsDone = 0x97FD571;
        private const UInt32 kGUIDReportsToWrite = 0x97FD576;
        private const UInt32 kGUIDCasesCompleted = 0x97FD579;

        /// <summary>
        /// Goes up by one for each WitnessCrime stakeout and down by one for each report
        /// UpdateReport finishes. ReportProgress is the 0 to 100 progress on the current report and
        /// is not exported.
        /// </summary>
        public int ReportsToWrite = 0;
        public float ReportProgress = 0;

        private int mCasesCompleted = 0;

        public int PrivateEyeLastObjectStolenDay;
        public int PrivateEyeObjectsStolenToday;

        /// <summary>
        /// Case opportunities offered today but not yet taken. The list is also passed to
        /// GetRandomOpportunityForSim as the exclusion list, so the same case is not drawn twice in
        /// a day.
        /// </summary>
        List<OpportunityNames> mAvailableJobs = new List<OpportunityNames>();

        /// <summary>
        /// Cases taken today. GetCaseHelper refuses further cases once this holds
        /// kOpportunitiesPerDay entries.
        /// </summary>
        List<OpportunityNames> mTakenJobs = new List<OpportunityNames>();

        // used to prefer the jobs after jobs available other days
        int mIndexOfLastChosen = -1;

        /// <summary>
        /// Start of the current case board day. The default value has Ticks of 0, which
        /// GetCaseHelper treats as "never set" and answers with a reset.
        /// </summary>
        DateAndTime mJobSelectionDay;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public PrivateEye()
        {
        }

        /// <summary>
        /// Creates Private Eye Career
        /// </summary>
        /// <param name="guid"> Occupation of Private Eye Career</param>
        public PrivateEye(OccupationNames guid)
            : base(guid)
        {
        }

        /// <summary>
        /// Called at startup to perform tasks specific to the occupation.
        /// </summary>
        public override void OnStartup()
        {
            // Schedules only when no alarm is pending, so repeated startups do not pile up
            // opportunity alarms.
            if (mOpportunitiesAlarmHandle == AlarmHandle.kInvalidHandle)
            {
                ScheduleOpportunityCall();
            }
            base.OnStartup();
        }

        /// <summary>
        /// Called when the player is about to go to work in the career. 
        /// Helps us set up alarms that are specific to this career.
        /// </summary>
        /// <param name="removeJobCreationAlarms">Whether job creation alarms should be removed.</param>
        protected override void OnSetupWorkDayAlarms(bool removeJobCreationAlarms)
        {
            base.OnSetupWorkDayAlarms(removeJobCreationAlarms);
            // Same guard as OnStartup. If an earlier schedule was skipped because OwnerSim or its
            // OpportunityManager was null, it is retried here.
            if (mOpportunitiesAlarmHandle == AlarmHandle.kInvalidHandle)
            {
                ScheduleOpportunityCall();
            }
        }

        /// <summary>
        /// Replaces the base work-day-start handler without calling it. The only thing done at
        /// work-day start is UpdateDaysOff.
        /// </summary>
        protected override void RegularWorkDayStartAlarmHandler()
        {
            UpdateDaysOff();
        }

        public override void SetAttributesForNewJob(CareerLocation location, ulong lotId, bool bRequestFromCharacterImport)
        {
            base.SetAttributesForNewJob(location, lotId, bRequestFromCharacterImport);
            // Runs after the base job setup, so that taking the job also makes sure every police
            // station location has staff.
            EnsureLawEnforcementWorkers();
        }

        /// <summary>
        /// Whether this active career is available for Sims to quit into
        /// </summary>
        /// <returns>
        /// <b>true</b> if valid, <b>false</b> otherwise.
        /// </returns>
        public override bool IsActiveCareerAvailable()
        {
            return true;
        }

        public override void AddUnforgettableActiveTopics()
        {
            // Adds the career's conversation topic to the owner. LeaveJobNow removes the same
            // topic name.
            ActiveTopic.AddToSim(OwnerSim, PrivateEye.kPrivateEyeTopicName);
        }

        protected override void LeaveJobNow(Career.LeaveJobReason reason)
        {
            // The base leave logic runs first. If there is no instantiated owner Sim, the method
            // returns and neither the topic nor the tools are removed.
            base.LeaveJobNow(reason);
            Sim tempOwnerSim = OwnerSim;
            if (tempOwnerSim == null)
            {
                return;
            }
            ActiveTopic.RemoveTopicFromSim(tempOwnerSim, kPrivateEyeTopicName);
            Inventory ownerInventory = tempOwnerSim.Inventory;

            if (ownerInventory != null)
            {
                // Removes every magnifying glass and every dusting kit by force, not just one of
                // each, so duplicates are cleared as well.
                List<IGameObject> removeList = ownerInventory.FindAllOfType(typeof(IMagnifyingGlass));
                foreach (IGameObject obj in removeList)
                {
                    ownerInventory.RemoveByForce(obj);
                }
                removeList = ownerInventory.FindAllOfType(typeof(IDustingKit));
                foreach (IGameObject obj in removeList)
                {
                    ownerInventory.RemoveByForce(obj);
                }
            }
        }

        public override bool OnRejoiningQuitCareer()
        {
            // The base result is ignored, and this method returns true whenever it completes.
            base.OnRejoiningQuitCareer();
            Sim tempOwnerSim = OwnerSim;
            if (tempOwnerSim != null)
            {
                Inventory ownerInventory = tempOwnerSim.Inventory;
                if (ownerInventory != null)
                {
                    // Gives back only the tools the current level earns and only when none is
                    // held. For example, a Sim at level 4 gets a magnifying glass but no dusting
                    // kit, and from level 5 up gets both.
                    if (mLevel > 2 && !ownerInventory.ContainsType(typeof(IMagnifyingGlass), 1))
                    {
                        AddObjectToInventory("magnifyingGlass", ProductVersion.EP2, ownerInventory);
                    }
                    if (mLevel > 4 && !ownerInventory.ContainsType(typeof(IDustingKit), 1))
                    {
                        AddObjectToInventory("dustKit", ProductVersion.EP2, ownerInventory);
                    }
                }

            }
            return true;
        }

        private void AddObjectToInventory(string instanceName, ProductVersion version, Inventory inventory)
        {
            // Creation can return null or a FailureObject. Either one is dropped before anything
            // is added. The result of TryToAdd is not checked.
            IGameObject obj = GlobalFunctions.CreateObjectOutOfWorld(instanceName, version);
            if (obj == null || obj is FailureObject)
            {
                return;
            }
            inventory.TryToAdd(obj);
        }

        public override bool MissingWork
        {
            get
            {
                // This career never reports the Sim as missing work.
                return false;
            }
        }

        public void EnsureLawEnforcementWorkers()
        {
            IList<IPoliceStation> allPoliceStations = Queries.GetObjects<IPoliceStation>();
            foreach (IPoliceStation policeStation in allPoliceStations)
            {
                // Each police station is cast to RabbitHole so its CareerLocations can be read,
                // and every location of every station is checked.
                ICollection<CareerLocation> carLocationCollection = (policeStation as RabbitHole).CareerLocations.Values;
                foreach (CareerLocation carLoc in carLocationCollection)
                {
                    // For example, a location with 1 worker and the default target of 3 asks for 2
                    // more. A location already at or above 3 gets nothing.
                    int numToAdd = kNumLawEnforcementWorkersToForce - carLoc.Workers.Count;
                    if (numToAdd > 0)
                    {
                        // Add up to three coworkers, but get as many as we can
                        FindAndAddFirstCoworker(carLoc, numToAdd);
                    }
                }
            }
        }

        /// <summary>
        /// Fills staff in two passes: first from Sims who already exist, then from a newly created
        /// household for whatever is still missing. It returns true when the full count was added.
        /// EnsureLawEnforcementWorkers ignores that return value.
        /// </summary>
        private bool FindAndAddFirstCoworker(CareerLocation location, int numToAdd)
        {
            List<SimDescription> candidates = new List<SimDescription>();
            foreach (Household household in Household.sHouseholdList)
            {
                // Special and active households are skipped, so the player's own Sims are never
                // drafted. Only young adults or older with no occupation qualify.
                if (household.IsSpecialHousehold || household.IsActive)
                {
                    continue;
                }

                foreach (SimDescription simDesc in household.SimDescriptions)
                {
                    if (simDesc.YoungAdultOrAbove && simDesc.CareerManager.Occupation == null)
                    {
                        candidates.Add(simDesc);
                    }
                }
            }

            numToAdd = AddNCoworkersToLocation(candidates, location, numToAdd);
            if (numToAdd == 0)
            {
                return true;
            }

            // If we still dont have enough coworkers, create enough new sims to make up the difference
            CreateHousehold createHousehold = StoryProgressionService.CreateAction(new StoryProgressionService.StoryActionCreationParams("Create Household")) as CreateHousehold;
            if (createHousehold != null && createHousehold.IsValid())
            {
                createHousehold.Execute();
                Household household = Household.Find(createHousehold.HouseholdId);
                if (household != null)
                {
                    candidates.Clear();
                    foreach (SimDescription simDesc in household.SimDescriptions)
                    {
                        // Members of the new household are not checked for an existing occupation;
                        // only the age check applies.
                        if (simDesc.YoungAdultOrAbove)
                        {
                            candidates.Add(simDesc);
                        }
                    }

                    numToAdd = AddNCoworkersToLocation(candidates, location, numToAdd);
                    if (numToAdd == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the shortfall that is left. Every drawn candidate is removed from the list, so
        /// the loop runs at most candidateCoworkers.Count times. For example, with 3 candidates, a
        /// need of 2 and the first one rejected, the remaining two are tried and the result is 0
        /// only if both acquire the occupation.
        /// </summary>
        private int AddNCoworkersToLocation(List<SimDescription> candidateCoworkers, CareerLocation location, int numToAdd)
        {
            // pick random candidates until we get valid coworkers
            while (candidateCoworkers.Count > 0 && numToAdd > 0)
            {
                SimDescription coworker = RandomUtil.GetRandomObjectFromList<SimDescription>(candidateCoworkers);
                // A candidate is removed from the list once drawn, whether the career rejects it or
                // acquiring the occupation succeeded or not.
                if (location.Career.ShouldConsiderAsCoworker(coworker))
                {
                    AcquireOccupationParameters param = new AcquireOccupationParameters(location, false, true);
                    if (coworker.AcquireOccupation(param))
                    {
                        numToAdd--;
                    }
                }
                candidateCoworkers.Remove(coworker);
            }
            return numToAdd;
        }

        internal void StoreSimForLater(ulong simIDToStore)
        {
            mStoredSimDescriptionID = simIDToStore;
        }

        public Sim GetStoredSim()
        {
            // Returns null when no description matches the stored id; otherwise it returns
            // whatever the description's CreatedSim holds.
            SimDescription simDesc = SimDescription.Find(mStoredSimDescriptionID);
            if (simDesc != null)
            {
                return simDesc.CreatedSim;
            }
            else
            {
                return null;
            }
        }

        public void FinishStakeout(PrivateEyeInteractions.StakeoutResult result)
        {
            // Every result other than Fail gets the success XP, so deterring and witnessing a
            // crime are scored the same way.
            EventTracker.SendEvent(EventTypeId.kStakeoutCompleted, OwnerSim);
            float experience = result == PrivateEyeInteractions.StakeoutResult.Fail ? kXPForFailedStakeout : kXPForSuccessfulStakeoutDeterOrWitness;
            this.UpdateXp(experience);
            Occupation occ = OwnerDescription.Occupation;
            // The floating XP effect needs the occupation, its active career static data and the
            // current level data. If any of these is missing, the XP still applies but the effect
            // is not shown.
            if (occ != null)
            {
                ActiveCareerStaticData data = Occupation.GetOccupationStaticData(occ.Guid) as ActiveCareerStaticData;
                if (data != null)
                {
                    ActiveCareerLevelStaticData level = occ.GetCurrentLevelStaticDataForActiveCareer();
                    if (level != null)
                    {
                        ActiveCareer.ShowJobCompletionXpEffect(OwnerSim, data.HeadlineIcon, experience, level.JobExperienceLowEnd, level.JobExperienceHighEnd, 0);
                    }
                }
            }
            mStakeoutsDone++;
            // Only a witnessed crime creates a report to write.
            if (result == PrivateEyeInteractions.StakeoutResult.WitnessCrime)
            {
                ReportsToWrite++;
            }
        }

        /// <summary>
        /// Advancing the report progress.
        /// </summary>
        /// <param name="deltaTime">The time elapsed since last update.</param>
        /// <returns>Returns true when the report has been finished.</returns>
        public bool UpdateReport(float deltaTime)
        {
            // deltaTime is in minutes, so at 2 per minute a 10 minute update adds 20. The progress
            // meter takes a fraction, which is why the value is scaled by 0.01.
            ReportProgress += kProgressPerMinuteStakeoutReport * deltaTime;
            ProgressMeter.UpdateProgressMeter(OwnerDescription.CreatedSim, ReportProgress * 0.01f, ProgressMeter.GlowType.Strong);
            // Any overshoot is dropped. For example, 98 plus 4 reaches 102, the report completes,
            // and progress goes back to 0 instead of carrying 2 into the next report.
            if (ReportProgress >= 100)
            {
                UpdateXp(kXPforFinishingStakeoutReport);

                if (OwnerSim != null)
                {
                    OwnerSim.ShowTNSIfSelectable(TNSNames.StakeoutWritenReportComplete, OwnerSim, null, null, OwnerSim.IsFemale, OwnerSim.IsFemale, new object[0]);
                }
                EventTracker.SendEvent(EventTypeId.kReportWritten, OwnerSim);
                // One finished report gives the XP, the notification, the kReportWritten event,
                // one less report owed and a normal career payment of kAmountPerStakeoutReport.
                ReportsToWrite--;
                ReportProgress = 0;

                PayOwnerSim(kAmountPerStakeoutReport, GotPaidEvent.PayType.kCareerNormalPay);
                return true;
            }
            return false;
        }

        private void RemoveExpiredBlackmailOpportunities()
        {
            // Expired keys are collected first and removed afterward, because the dictionary is
            // being enumerated in the first loop.
            List<ulong> removeList = new List<ulong>();
            foreach (KeyValuePair<ulong,DateAndTime> occurences in mPossibleBlackmailOpportunities)
            {
                // The test is strictly greater than, so an entry exactly
                // kBlackmailAllowedDurationInHours old survives pruning.
                if (SimClock.ElapsedTime(TimeUnit.Hours, occurences.Value) > kBlackmailAllowedDurationInHours)
                {
                    removeList.Add(occurences.Key);
                }
            }
            foreach (ulong removeID in removeList)
            {
                mPossibleBlackmailOpportunities.Remove(removeID);
            }
        }

        public void RemoveSpecificBlackmailOpportunity(Sim target)
        {
            // Does nothing when the target has no entry.
            ulong tempID = target.SimDescription.SimDescriptionId;
            if (mPossibleBlackmailOpportunities.ContainsKey(tempID))
            {
                mPossibleBlackmailOpportunities.Remove(tempID);
            }
        }

        public void AddOrUpdateBlackmailTimer(Sim targetSim)
        {
            ulong tempID = targetSim.SimDescription.SimDescriptionId;
            // Removing before adding refreshes the timestamp of a target that already has an entry
            // and keeps it to one entry.
            if (mPossibleBlackmailOpportunities.ContainsKey(tempID))
            {
                mPossibleBlackmailOpportunities.Remove(tempID);
            }
            mPossibleBlackmailOpportunities.Add(tempID, SimClock.CurrentTime());

            // fun way to keep all the lists semi-fresh
            RemoveExpiredBlackmailOpportunities();
        }

        public bool HasBlackmailOpportunityWithSim(Sim targetSim)
        {
            ulong id = targetSim.SimDescription.SimDescriptionId;
            DateAndTime blackmailTime;

            // An entry can still be present after its window has passed if nothing has pruned it
            // yet. The elapsed time check below is what decides.
            if (mPossibleBlackmailOpportunities.ContainsKey(id))
            {
                mPossibleBlackmailOpportunities.TryGetValue(id, out blackmailTime);
            }
            else
            {
                return false;
            }

            // Uses less than, so at exactly the window length this returns false even though
            // RemoveExpiredBlackmailOpportunities would keep the entry.
            if (SimClock.ElapsedTime(TimeUnit.Hours, blackmailTime) < kBlackmailAllowedDurationInHours)
            {
                return true;
            }
            return false;
        }

        public static void SwitchToWorkOutfit(Sim actor)
        {
            if (actor != null)
            {
                Occupation currentOccupation = actor.Occupation;
                // Changes into the career outfit only when the actor's occupation is PrivateEye.
                // Null actors and other occupations are ignored.
                if (currentOccupation != null && currentOccupation.Guid == OccupationNames.PrivateEye)
                {
                    actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToWork, OutfitCategories.Career);
                }
            }
        }

        /// <summary>
        /// Hands the actor one case from a daily board: a fresh random case while fewer than
        /// kOpportunitiesPerDay have been offered, otherwise an offered case in round robin order.
        /// It shows a notification when nothing can be given.
        /// </summary>
        public void GetCaseHelper(Sim Actor)
        {
            // if it is a new day, reset our list of available jobs to try
            if (mJobSelectionDay.Ticks == 0 || SimClock.CurrentDayOfWeek != mJobSelectionDay.DayOfWeek
                || SimClock.ElapsedTime(TimeUnit.Days, mJobSelectionDay) >= 1)
            {
                mAvailableJobs.Clear();
                mTakenJobs.Clear();
                mJobSelectionDay = SimClock.CurrentTime();
            }

            // Cases are handed out only for a player-directed interaction and when a modal dialog
            // may open. Autonomous calls still reset the day but give nothing.
            if (Actor.CurrentInteraction != null && !Actor.CurrentInteraction.Autonomous
                && UIUtils.IsOkayToStartModalDialog())
            {
                OpportunityNames selectedJob = OpportunityNames.Undefined;
                if (mTakenJobs.Count >= kOpportunitiesPerDay)
                {
                    // max opportunities for the day taken
                    Actor.ShowTNSIfSelectable(LocalizeString("NoCasesCheckAgain"), StyledNotification.NotificationStyle.kSystemMessageNoSound);
                    return;
                }

                // If fewer than kOpportunitiesPerDay cases were offered, try for a new one
                bool newRandomJobFound = false;
                // For example, with the default of 5, 3 offered plus 1 taken is 4, so one new
                // random case is tried.
                if (mAvailableJobs.Count + mTakenJobs.Count < kOpportunitiesPerDay)
                {
                    Opportunity opportunity = OpportunityManager.GetRandomOpportunityForSim(Actor, OpportunityAvailability.Now,
                        mAvailableJobs, OpportunityCategory.Career);
                    if (opportunity != null)
                    {
                        // The drawn case is recorded as offered even if AddOpportunityNow fails.
                        // In that case newRandomJobFound is still true, so no fallback case is
                        // tried on this call.
                        mAvailableJobs.Add(opportunity.Guid);
                        mIndexOfLastChosen = mAvailableJobs.Count - 1;
                        if (Actor.OpportunityManager.AddOpportunityNow(opportunity.Guid, true, false))
                        {
                            selectedJob = opportunity.Guid;
                        }
                        newRandomJobFound = true;
                    }
                }

                if (!newRandomJobFound)
                {
                    // otherwise, prefer jobs after jobs not available other days
                    OpportunityNames guidToGet = OpportunityNames.Undefined;

                    int size = mAvailableJobs.Count;
                    if (size > 0)
                    {
                        // The size check above prevents a modulo by zero. Scanning starts just
                        // after the last chosen index; for example, with 3 jobs and
                        // mIndexOfLastChosen 1, it checks indexes 2, 0 and then 1.
                        int index = (mIndexOfLastChosen + 1) % size;
                        for (int i=0; i < mAvailableJobs.Count; i++)
                        {
                            int realIndex = (i+index)%size;
                            OpportunityNames guid = mAvailableJobs[realIndex];
                            if (Actor.OpportunityManager.IsOpportunityAvailable(guid))
                            {
                                guidToGet = guid;
                                mIndexOfLastChosen = realIndex;
                                break;
                            }
                        }
                    }

                    if (guidToGet != OpportunityNames.Undefined)
                    {
                        if (Actor.OpportunityManager.AddOpportunityNow(guidToGet, true, false))
                        {
                            selectedJob = guidToGet;
                        }
                    }
                    else
                    {
                        Actor.ShowTNSIfSelectable(LocalizeString("NoCasesCheckAgain"),
                                     StyledNotification.NotificationStyle.kGameMessagePositive,
                                     ObjectGuid.InvalidObjectGuid, Actor.ObjectId);
                    }
                }

                // if we found a new opportunity
                if (selectedJob != OpportunityNames.Undefined)
                {
                    // Once a case is handed out, the index returns to 0 and the case moves from
                    // the offered list to the taken list, which counts toward the daily cap.
                    mIndexOfLastChosen = 0;
                    mAvailableJobs.Remove(selectedJob);
                    mTakenJobs.Add(selectedJob);
                }
            }
        }

        internal void CaseCompleted()
        {
            // Reads the lifetime wish flag before the solved-case event. The case sting then plays
            // only if that event did not complete the wish.
            bool hadWish = OwnerDescription.HasCompletedLifetimeWish;
            EventTracker.SendEvent(EventTypeId.kSolvedCase, OwnerSim);
            if (hadWish == OwnerDescription.HasCompletedLifetimeWish)
            {
                Audio.StartSound("sting_pi_case_complete");
            }
            mCasesCompleted++;
            // Queues a user-priority celebration as the owner's next interaction if the queue
            // allows it.
            InteractionInstance inter = PrivateEyeInteractions.CelebrateCaseClosed.Singleton.CreateInstance(OwnerSim, OwnerSim,
                new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
            OwnerSim.InteractionQueue.AddNextIfPossible(inter);
        }

        #region opportunity call
        private void ScheduleOpportunityCall()
        {
            // Does nothing if there is no owner Sim or it has no OpportunityManager. The handle
            // then stays invalid, so a later OnStartup or OnSetupWorkDayAlarms retries.
            if (OwnerSim != null && OwnerSim.OpportunityManager != null)
            {
                // Any pending alarm is removed first, so only one opportunity alarm exists at a
                // time.
                if (mOpportunitiesAlarmHandle != AlarmHandle.kInvalidHandle)
                {
                    OwnerSim.RemoveAlarm(mOpportunitiesAlarmHandle);
                    mOpportunitiesAlarmHandle = AlarmHandle.kInvalidHandle;
                }
                int daysToOpportunity = RandomUtil.GetInt(kMinDaysToOpportunity, kMaxDaysToOpportunity);
                // Get how many game minutes from now should the alarm goes off
                float alarmTimeInGameMins = OpportunityManager.GetMinutesFromNowToPlaceOpportunityCall(daysToOpportunity);

                // Add alarm
                mOpportunitiesAlarmHandle = OwnerSim.AddAlarm(alarmTimeInGameMins, TimeUnit.Minutes, PlaceOpportunityCall, "Private Eye: Opportunity alarm", AlarmType.AlwaysPersisted);
            }
        }

        /// <summary>
        /// Called from mOpportunitiesAlarmHandle.  Pops up a phone call for an opportunity for the Sim
        /// </summary>
        private void PlaceOpportunityCall()
        {
            // The alarm has fired, so its handle is cleared first. If the Sim is not selectable or
            // no longer a PrivateEye, the method returns without rescheduling, and the invalid
            // handle lets the startup or work-day paths schedule again.
            mOpportunitiesAlarmHandle = AlarmHandle.kInvalidHandle;
            if (!OwnerSim.IsSelectable || !(OwnerSim.Occupation is PrivateEye))
            {
                return;
            }
            // Calls only when the Sim has no career opportunity already and the manager allows a
            // career phone call now. Otherwise it just reschedules.
            if (!OwnerSim.HasOpportunity(OpportunityCategory.Career) && OpportunityManager.IsAllowedToPlaceOpportunityPhoneCall(OpportunityCategory.Career))
            {
                Opportunity opportunity = OpportunityManager.GetRandomOpportunityForSim(OwnerSim, OpportunityAvailability.Future,
                    new List<OpportunityNames>(), OpportunityCategory.Career);

                if (opportunity != null)
                {
                    PhoneService.PlaceCall(new OpportunityCall(OwnerSim, opportunity.Guid), OpportunityManager.PhoneCallTimeout);
                }
                else
                {
                    // When no future opportunity can be drawn, the manager's last career
                    // opportunity record is cleared.
                    OwnerSim.OpportunityManager.ClearLastOpportunity(OpportunityCategory.Career);
                }
            }

            // Reschedules on every path that gets past the selectable and occupation check, so the
            // calls keep recurring.
            ScheduleOpportunityCall();
        }
        #endregion
        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            // Writes the three counters under their keys before the base content. ImportContent
            // reads the same keys and uses 0 when a key is missing.
            writer.WriteInt32(kGUIDStakeoutsDone, mStakeoutsDone);
            writer.WriteInt32(kGUIDReportsToWrite, ReportsToWrite);
            writer.WriteInt32(kGUIDCasesCompleted, mCasesCompleted);

            return base.ExportContent(resKeyTable, objIdTable, writer);
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            reader.ReadInt32(kGUIDStakeoutsDone, out mStakeoutsDone, 0);
            reader.ReadInt32(kGUIDReportsToWrite, out ReportsToWrite, 0);
            reader.ReadInt32(kGUIDCasesCompleted, out mCasesCompleted, 0);

            return base.ImportContent(resKeyTable, objIdTable, reader);
        }

        // used to alarm for opportunities
        AlarmHandle mOpportunitiesAlarmHandle = AlarmHandle.kInvalidHandle;
    }
}
