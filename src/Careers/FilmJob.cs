/*
 * Runs the film career's jobs and the rabbit hole interactions that carry some of them out.
 * FilmJob creates a promote or audition situation and picks the rabbit hole notification keys in
 * SetupTasks. It chooses the interaction that takes the Sim to work, refuses to start bar
 * promotions while the bar is shut, sends film events when a job is completed, and queues the Sim
 * back to work. FilmRabbitholeJob and PickUpFoodAtRabbitholeJob both get their timed stage length
 * from FilmJob.GetInRabbitholeDuration. That value is rolled once and cached, so every caller gets
 * the same length. CostumeData maps stored outfit names to resource keys, falling back from elder
 * to adult outfits.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.ObjectComponents;

namespace Sims3.Gameplay.Careers
{
    /// <summary>
    /// Provides functions needed for the various career oriented film jobs that a sim can take.
    /// </summary>
    public class FilmJob : Job
    {
        public FilmJob()
	        : base()
        {}

        /// <summary>
        /// Constructor for the FilmJob class.
        /// </summary>
        /// <param name="spec">The JobCreationSpec that was created for the job.</param>
        public FilmJob(JobCreationSpec spec)
            : base(spec)
        {
        }

        /// <summary>
        /// Accepts the five film task ids listed and rejects any other id by returning false; no
        /// per-task setup work is done here.
        /// </summary>
        protected override bool SetupTask(TaskId taskId)
        {
            switch (taskId)
            {
                case TaskId.PickUpFood:
                case TaskId.PromoteMovie:
                case TaskId.FilmRabbitHoleJob:
                case TaskId.ShootBRoll:
                case TaskId.HoldAudition:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Every case is empty, so the situation step below runs whichever task is being cleaned
        /// up. Cleaning up any one task therefore ends the promote or audition situation for the
        /// whole job.
        /// </summary>
        protected override void CleanupTask(TaskId taskId)
        {
            switch (taskId)
            {
                case TaskId.PickUpFood:
                    break;
                case TaskId.PromoteMovie:
                    break;
                case TaskId.FilmRabbitHoleJob:
                    break;
                case TaskId.ShootBRoll:
                    break;
                case TaskId.HoldAudition:
                    break;
                default:
                    break;
            }

            // The null check and the reset to null make Exit run at most once, even when several
            // tasks are cleaned up.
            if (mSituation != null)
            {
                mSituation.Exit();
                mSituation = null;
            }
        }

        public override bool SetupTasks()
        {
            // The base setup runs first, so PendingTasks.Count is read after it has run and is
            // then handed to the situation as its task count.
            bool baseTasks = base.SetupTasks();

            // This is the only place mStartTnsKey and mUpdateTnsKey are set, so it must run before
            // ShowStartTns or ShowUpdateTns.
            SetupRabbitholeJobTns();

            if (Id == JobId.PromoteNewMovie || Id == JobId.PromoteNewMovieBars)
            {
                // The last argument is true only for PromoteNewMovieBars, so a single situation
                // type covers both promote variants. The situation is created whatever
                // base.SetupTasks returned.
                mSituation = PromoteMovieSituation.Create(Occupation.OwnerDescription.CreatedSim, Specification.mLot, PendingTasks.Count, Id == JobId.PromoteNewMovieBars);
            }
            else if (Id == JobId.HoldAudition)
            {
                mSituation = HoldAuditionSituation.Create(Occupation.OwnerDescription.CreatedSim, Specification.mLot, PendingTasks.Count);
            }

            return baseTasks;
        }

        public override void GetInteractionDefinitionAndTargetToGoToWork(out InteractionDefinition definition, out GameObject target)
        {
            // Promotion, B-roll and audition jobs use the base way of going to work. The research
            // and food jobs get their own rabbit hole interaction, and any other id falls through
            // to ResearchActingAtRabbitholeJob. Each definition carries this job so its Test can
            // match the Sim's occupation.
            switch (Id)
            {
                // Filming related tasks, location is self
                case JobId.PromoteNewMovie:
                case JobId.ShootBRollFootage:
                case JobId.PromoteNewMovieBars:
                case JobId.HoldAudition:
                    base.GetInteractionDefinitionAndTargetToGoToWork(out definition, out target);
                    break;
                // At rabbithole doing the jobs
                case JobId.ResearchCompetingFilm:
                    definition = new ResearchFilmAtRabbitholeJob.Definition(this);
                    target = RabbitHole;
                    break;
                case JobId.PickUpFoodForShoot:
                    definition = new PickUpFoodAtRabbitholeJob.Definition(this);
                    target = RabbitHole;
                    break;
                default:
                    definition = new ResearchActingAtRabbitholeJob.Definition(this);
                    target = RabbitHole;
                    break;
            }
        }

        public override void OnTaskComplete(TaskId taskId, GameObject target)
        {
            // The base completion logic runs first, and only a PromoteMovie task then refreshes
            // the owner's job tracker UI.
            base.OnTaskComplete(taskId, target);

            switch (taskId)
            {
                case TaskId.PromoteMovie:
                    {
                        this.Occupation.OwnerDescription.CareerManager.UpdateJobTrackerUI();
                    }
                    break;
                default:
                    break;
            }
        }

        protected override void OnCompletion()
        {
            base.OnCompletion();

            // Only the two promote ids and ShootBRollFootage send an event; other job ids send
            // nothing.
            switch (Id)
            {
                case JobId.PromoteNewMovie:
                case JobId.PromoteNewMovieBars:
                    EventTracker.SendEvent(EventTypeId.kPromotedNewMovie, Occupation.OwnerDescription.CreatedSim);
                    break;
                case JobId.ShootBRollFootage:
                    EventTracker.SendEvent(EventTypeId.kShotBRollFootage, Occupation.OwnerDescription.CreatedSim);
                    break;
            }

            // Take the Sim back to work if they are not done for the day
            if (Occupation.ShouldBeAtWork() && !Occupation.IsSimGoingToWork())
            {
                // This is reached only when the occupation says the Sim should be at work and is
                // not already heading there. A null interaction leaves the queue untouched;
                // otherwise it is added as the Sim's next interaction.
                InteractionInstance goBackToWork = Occupation.GetInteractionToTakeSimToWork();
                if (goBackToWork != null)
                {
                    Actor.InteractionQueue.AddNext(goBackToWork);
                }
            }
        }

        /// <summary>
        /// Only promote jobs are checked, and only when the shared venue tests fail for this lot.
        /// If the lot reports operating hours and the current hour is not between them, a
        /// notification is shown and the job is not pushed. For example, hours of 18 to 23 at hour
        /// 15 block the push. In every other case the base push runs.
        /// </summary>
        protected override void PushPerformJob()
        {
            if (Id == JobId.PromoteNewMovie || Id == JobId.PromoteNewMovieBars)
            {
                GreyedOutTooltipCallback greyedOutTooltipCallback = null;
                if (!VisitCommunityLot.SharedVisitVenueTests(this.Actor, this.Lot, ref greyedOutTooltipCallback))
                {
                    // Both hours start at 0 and are filled by TryGetHoursOfOperation. When it
                    // returns false, the hour check is skipped and the job is pushed normally.
                    float num = 0f;
                    float num2 = 0f;
                    if (Bartending.TryGetHoursOfOperation(Lot, ref num, ref num2))
                    {
                        DateAndTime time = SimClock.CurrentTime();
                        float hour = time.Hour;
                        if (!SimClock.IsTimeBetweenTimes(hour, num, num2))
                        {
                            string nameText = this.Lot.Name;
                            // An empty lot name picks the notification variant without a nickname.
                            // The opening hour num and the Sim are passed as text parameters in
                            // both cases.
                            TNSNames localizationKey = (!string.IsNullOrEmpty(nameText)) ? TNSNames.DailyNotification_BarNotOpen : TNSNames.DailyNotification_BarNotOpenNoNickname;
                            NotificationSystem.Show(localizationKey, null, null, null, null, new bool[] { Actor.IsFemale }, false, null, new object[]
							{
								nameText, 
								num, 
								Actor.SimDescription
							});
                            return;
                        }
                    }
                }
            }
            base.PushPerformJob();
        }


        #region Rabbithole Job Tns

        /// <summary>
        /// These names are keys into Film.sRabbitholeJobTnsInfo, used as the generic fallback and
        /// for the competing film research job.
        /// </summary>
        private const string kGenericRabbitHoleName = "Generic";
        private const string kResearchFilmName = "ResearchFilm";

        /// <summary>
        /// Localization keys for the start and mid-job notifications, filled by
        /// SetupRabbitholeJobTns.
        /// </summary>
        private string mStartTnsKey;
        private string mUpdateTnsKey;

        /// <summary>
        /// ResearchCompetingFilm always uses the research film entry. Other jobs use the entry
        /// named by RabbitHole.ToString() when one exists, and otherwise the generic entry.
        /// </summary>
        private void SetupRabbitholeJobTns()
        {
            RabbitholeTnsInfo rabbitholeJobInfo = null;
            if (Id == JobId.ResearchCompetingFilm)
            {
                rabbitholeJobInfo = Film.sRabbitholeJobTnsInfo[kResearchFilmName];
            }
            else if ((RabbitHole != null) &&
                Film.sRabbitholeJobTnsInfo.ContainsKey(RabbitHole.ToString()))
            {
                rabbitholeJobInfo = Film.sRabbitholeJobTnsInfo[RabbitHole.ToString()];
            }
            if (rabbitholeJobInfo == null)
            {
                rabbitholeJobInfo = Film.sRabbitholeJobTnsInfo[kGenericRabbitHoleName];
            }

            if (rabbitholeJobInfo != null)
            {
                mStartTnsKey = rabbitholeJobInfo.StartTns;
                // The update key is the entry's UpdateTnsKey with a random number appended, using
                // NumUpdateTns - 1 as the bound; with NumUpdateTns of 3 the bound is 2. It is
                // picked once per setup, so one job always shows the same update text.
                mUpdateTnsKey = rabbitholeJobInfo.UpdateTnsKey + RandomUtil.GetInt(rabbitholeJobInfo.NumUpdateTns - 1);
            }
        }

        #endregion Rabbithole Job Tns

        #region work

        /// <summary>
        /// Holds the promote or audition situation made in SetupTasks until CleanupTask exits it.
        /// </summary>
        private Situation mSituation = null;

        /// <summary>
        /// A JobDuration of 0 means no length has been rolled yet; GetInRabbitholeDuration fills it
        /// on first use.
        /// </summary>
        public float JobDuration;
        public float JobTimeLeft;


        /// <summary>
        /// The first call picks a random int between the two RabbitHoleDurationMinMax values and
        /// caches it. Later calls return the same value, so ConfigureInteraction and InRabbitHole
        /// agree on the length. If the static data is null the result stays 0, and InRabbitHole
        /// then returns false.
        /// </summary>
        internal float GetInRabbitholeDuration()
        {
            if (JobDuration == 0)
            {
                JobStaticData data = Specification.JobStaticData;
                if (data != null)
                {
                    int[] range = data.RabbitHoleDurationMinMax;
                    JobDuration = RandomUtil.GetInt(range[0], range[1]);
                }
            }
            return JobDuration;
        }

        #region Rabbithole Job Tns
        /// <summary>
        /// Localizes the start key with the Sim as its parameter and shows it through the
        /// occupation's notification call.
        /// </summary>
        internal void ShowStartTns(Sim s)
        {
            string tns = Localization.LocalizeString(s.IsFemale, mStartTnsKey, new object[] { s });
            Occupation.ShowOccupationTNS(tns, s, false, false);
        }

        internal void ShowUpdateTns(Sim s)
        {
            string tns = Localization.LocalizeString(s.IsFemale, mUpdateTnsKey, new object[] { s });
            Occupation.ShowOccupationTNS(tns, s, false, false);
        }
        #endregion Rabbithole Job Tns

        #endregion work
    }

    /// <summary>
    /// A base interaction class for film rabbit hole jobs.
    /// </summary>
    /// <typeparam name="TInteraction">The type of interaction this class is representing.</typeparam>
    public class FilmRabbitholeJob<TInteraction> : RabbitHole.RabbitHoleInteraction<Sim, RabbitHole>, ITakeSimToWorkLocation where TInteraction : InteractionInstance, new()
    {
        #region Definition

        /// <summary>
        /// Definition shared by the film rabbit hole interactions. It hides the base BaseDefinition
        /// and keeps the job that created it.
        /// </summary>
        public new class BaseDefinition : InteractionDefinition<Sim, RabbitHole, TInteraction>
        {
            public BaseDefinition() : base()
            {
                // Nothing
            }

            public BaseDefinition(Job job)
                : base()
            {
                mJob = job;
            }

            /// <summary>
            /// Passes only when a job was supplied and that job's Occupation is the same object as
            /// the actor's. Any other Sim, or a definition built without a job, fails.
            /// </summary>
            protected override bool Test(Sim actor, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (mJob == null) return false;
                // 'Job' is useless if this isn't the right occupation
                if (mJob.Occupation == actor.Occupation) return true;
                return false;
            }

            public Job mJob;
        }


        #endregion

        #region Ards_Ofs

        /// <summary>
        /// Set through ITakeSimToWorkLocation; nothing in this class sets it back to false.
        /// </summary>
        private bool mbTakingSimToWorkLocation = false;
        public void SetTakingSimToWork()
        {
            mbTakingSimToWorkLocation = true;
        }

        public bool IsTakingSimToWork()
        {
            return mbTakingSimToWorkLocation;
        }

        #endregion

        /// <summary>
        /// Filled in InRabbitHole from the definition's job, and used by LoopDel for notifications.
        /// </summary>
        protected FilmJob mJob;

        /// <summary>
        /// Loop lifetime that must pass before either notification is shown.
        /// </summary>
        private const float kTimeBeforeShowingStartTns = 5;

        #region Interaction

        /// <summary>
        /// Replaces the stages with one timed stage whose length is the job's cached duration. If
        /// the occupation is not Film or the job is not a FilmJob, the stages are left unchanged.
        /// </summary>
        public override void ConfigureInteraction()
        {
            Film film = Actor.Occupation as Film;
            if (film != null)
            {
                FilmJob filmJob = (this.InteractionDefinition as BaseDefinition).mJob as FilmJob;
                if (filmJob != null)
                {
                    TimedStage main = new TimedStage(GetInteractionName(), filmJob.GetInRabbitholeDuration(), false, true, true);
                    base.Stages = new List<Stage>(new Stage[] { main });
                }
            }
        }

        /// <summary>
        /// Each flag is cleared after its notification is shown, so each notification appears at
        /// most once per interaction.
        /// </summary>
        private bool mbShowStartTns = true;
        private bool mbShowUpdateTns = true;
        private float mTimeToShowUpdateTns;

        /// <summary>
        /// Stages are configured here if that has not happened yet. A missing Film occupation, a
        /// missing FilmJob or a zero duration ends the interaction with false.
        /// </summary>
        protected override bool InRabbitHole()
        {
            if (mStages == null)
            {
                ConfigureInteraction();
            }

            Film film = Actor.Occupation as Film;
            if (film == null) return false;

            mJob = (this.InteractionDefinition as BaseDefinition).mJob as FilmJob;
            if (mJob == null) return false;

            float timerTillEndOfJob = mJob.GetInRabbitholeDuration();
            if (timerTillEndOfJob == 0) return false;
            // The update notification point is halfway through the time after the start delay. For
            // a duration of 90, (90 - 5) / 2 = 42.5.
            mTimeToShowUpdateTns = (timerTillEndOfJob - kTimeBeforeShowingStartTns) / 2;

            BeginCommodityUpdates();
            StartStages();
            // Loops until LoopDel adds the Finished exit reason. Only a successful loop reports
            // the FilmRabbitHoleJob task to the occupation.
            bool wasSuccessful = DoLoop(ExitReason.Finished, new InsideLoopFunction(LoopDel), null);
            EndCommodityUpdates(wasSuccessful);
            if (wasSuccessful)
            {
                Occupation.SimCompletedTask(Actor, TaskId.FilmRabbitHoleJob, null);
            }
            return wasSuccessful;
        }

        /// <summary>
        /// Ends the loop once the active stage is complete. From a lifetime of 5 on, the start
        /// notification shows once, then the update notification shows once the lifetime reaches
        /// mTimeToShowUpdateTns. For a duration of 10 that point is 2.5, so both notifications
        /// appear on the same tick at 5.
        /// </summary>
        private void LoopDel(StateMachineClient smc, InteractionInstance.LoopData ld)
        {
            Stage st = ActiveStage;
            if (st.IsComplete(this))
            {
                Actor.AddExitReason(ExitReason.Finished);
                return;
            }

            float timerTillEnd = ld.mLifeTime;
            if (timerTillEnd >= kTimeBeforeShowingStartTns)
            {
                if (mbShowStartTns)
                {
                    mJob.ShowStartTns(Actor);
                    mbShowStartTns = false;
                }

                if (mbShowUpdateTns &&
                    timerTillEnd >= mTimeToShowUpdateTns)
                {
                    mJob.ShowUpdateTns(Actor);
                   mbShowUpdateTns = false;
                }
            }
        }

        #endregion
    }

    public class ResearchActingAtRabbitholeJob : FilmRabbitholeJob<ResearchActingAtRabbitholeJob>
    {
        #region Interaction

        /// <summary>
        /// A Sim whose occupation is not Film returns false without entering the rabbit hole.
        /// </summary>
        protected override bool Run()
        {
            Film film = Actor.Occupation as Film;
            if (film == null) return false;

            // Change to a different outfit
            List<OccupationNames> otherCareers;
            // For each career location of the rabbit hole, the list names every other occupation
            // except Any and Undefined. It is passed to GetRandomCareerOutfit with Film's outfit
            // level range. The first valid outfit becomes the work costume and the loop stops. If
            // none is valid, the Sim keeps the current clothes.
            foreach (CareerLocation cLoc in Target.CareerLocations.Values)
            {
                otherCareers = new List<OccupationNames>();
                foreach (OccupationNames oName in Enum.GetValues(typeof(OccupationNames)))
                {
                    if ((oName != cLoc.Career.Guid) &&
                        (oName != OccupationNames.Any) &&
                        (oName != OccupationNames.Undefined))
                    {
                        otherCareers.Add(oName);
                    }
                }

                Sims3.SimIFace.CAS.SimOutfit outfit = Career.GetRandomCareerOutfit(Film.kIconicRabbitHoleCareerLevelOutfitRange[0], Film.kIconicRabbitHoleCareerLevelOutfitRange[1], Actor.SimDescription, otherCareers);
                if (outfit.IsValid)
                {
                    film.UpdateWorkCostume(outfit);

                    // A Sim already in the Career category switches out first, so the forced
                    // switch below re-enters Career after the costume is updated.
                    if (Actor.CurrentOutfitCategory == Sims3.SimIFace.CAS.OutfitCategories.Career)
                    {
                        Actor.SwitchToPreviousOutfitWithSpin();
                    }

                    Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.Force, Sims3.SimIFace.CAS.OutfitCategories.Career);
                    break;
                }
            }

            return base.Run();
        }

        #endregion

        /// <summary>
        /// Forwards to BaseDefinition so the occupation check applies to this interaction.
        /// </summary>
        public sealed class Definition : FilmRabbitholeJob<ResearchActingAtRabbitholeJob>.BaseDefinition
        {
            public Definition() : base() { }
            public Definition(Job job)
                : base(job)
            { }
        }
    }

    /// <summary>
    /// Adds no behaviour of its own: the generic timed stay, notifications and task completion all
    /// apply.
    /// </summary>
    public class ResearchFilmAtRabbitholeJob : FilmRabbitholeJob<ResearchFilmAtRabbitholeJob>
    {
        public sealed class Definition : FilmRabbitholeJob<ResearchFilmAtRabbitholeJob>.BaseDefinition
        {
            public Definition() : base() { }
            public Definition(Job job)
                : base(job)
            { }
        }
    }

    /// <summary>
    /// Timed stay for the food pickup job without the start or update notifications. The PickUpFood
    /// task is reported only after the Sim has routed back to the Film office.
    /// </summary>
    public  class PickUpFoodAtRabbitholeJob : RabbitHole.RabbitHoleInteraction<Sim, RabbitHole>, ITakeSimToWorkLocation
    {
        public sealed class Definition : InteractionDefinition<Sim, RabbitHole, PickUpFoodAtRabbitholeJob>
        {
            private Definition()
            { }
            public Definition(Job job)
            {
                mJob =  job;
            }

            /// <summary>
            /// Same rule as the shared definition: the job must exist and belong to the actor's own
            /// occupation object.
            /// </summary>
            protected override bool Test(Sim actor, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (mJob == null) return false;
                // 'Job' is useless if this isn't the right occupation
                if (mJob.Occupation == actor.Occupation) return true;
                return false;
            }

            public Job mJob;
        }

        private bool mbTakingSimToWorkLocation = false;
        public void SetTakingSimToWork()
        {
            mbTakingSimToWorkLocation = true;
        }

        public bool IsTakingSimToWork()
        {
            return mbTakingSimToWorkLocation;
        }

        protected FilmJob mJob;

        public override void ConfigureInteraction()
        {
            Film film = Actor.Occupation as Film;
            if (film != null)
            {
                FilmJob filmJob = (this.InteractionDefinition as PickUpFoodAtRabbitholeJob.Definition).mJob as FilmJob;
                if (filmJob != null)
                {
                    TimedStage main = new TimedStage(GetInteractionName(), filmJob.GetInRabbitholeDuration(), false, true, true);
                    base.Stages = new List<Stage>(new Stage[] { main });
                }
            }
        }

        /// <summary>
        /// After a completed stay, the Sim routes to a random enter slot of the office rabbit hole
        /// within kRoutingDistanceToDoor, or failing that to its lot. If both routes fail, false is
        /// returned and the task is not reported. On success the task is reported and the
        /// take-to-work interaction is pushed as a continuation.
        /// </summary>
        protected override bool Run()
        {
            bool completed = base.Run();
            if (completed)
            {
                Film film = Actor.Occupation as Film;
                if (film != null)
                {
                    // If the office is not a RabbitHole, the stay's result is returned without
                    // reporting the task.
                    RabbitHole targetLot = film.OfficeLocation as RabbitHole;
                    if (targetLot != null)
                    {
                        Slot entrySlot = RandomUtil.GetRandomObjectFromList(targetLot.EnterSlots);
                        if (!Actor.RouteToPointRadialRange(targetLot.GetPositionOfSlot(entrySlot), kRoutingDistanceToDoor[0], kRoutingDistanceToDoor[1])
                            && !Actor.RouteToLot(targetLot.LotCurrent.LotId))
                        {
                            return false;
                        }

                        Occupation.SimCompletedTask(Actor, TaskId.PickUpFood, null);

                        InteractionInstance interaction = film.GetInteractionToTakeSimToWork();
                        if (interaction != null)
                        {
                            Actor.InteractionQueue.PushAsContinuation(interaction, true);
                        }
                    }
                }
            }

            return completed;
        }

        /// <summary>
        /// Unlike the film version, this does not report a task here; it runs a plain timed loop of
        /// the cached duration.
        /// </summary>
        protected override bool InRabbitHole()
        {
            if (mStages == null)
            {
                ConfigureInteraction();
            }

            Film film = Actor.Occupation as Film;
            if (film == null) return false;

            mJob = (this.InteractionDefinition as PickUpFoodAtRabbitholeJob.Definition).mJob as FilmJob;
            if (mJob == null) return false;

            float timerTillEndOfJob = mJob.GetInRabbitholeDuration();
            if (timerTillEndOfJob == 0) return false;

            BeginCommodityUpdates();
            StartStages();
            bool wasSuccessful = DoTimedLoop(timerTillEndOfJob);
            EndCommodityUpdates(wasSuccessful);
            return wasSuccessful;
        }

        /// <summary>
        /// The first value is the nearest and the second the farthest distance passed to
        /// RouteToPointRadialRange.
        /// </summary>
        [Tunable, TunableComment("Distance to the rabbit hole door the sim has to route to before the job is completed.")]
        private static float[] kRoutingDistanceToDoor = new float[] { 1f, 4f };
    }

    /// <summary>
    /// Outfit names and a notification key for one film costume; this class is marked not
    /// persistable.
    /// </summary>
    [Persistable(false)]
    public class CostumeData
    {
        // Data for outfit to display.
        public readonly ProductVersion CostumeProductVersion;
        public readonly string CostumeMale = string.Empty;
        public readonly string CostumeFemale = string.Empty;
        public readonly string CostumeMaleElder = string.Empty;
        public readonly string CostumeFemaleElder = string.Empty;
        public readonly string CostumeTNSKey = string.Empty;

        public CostumeData(ProductVersion version, string male, string female, string maleElder, string femaleElder, string tnsKey)
        {
            CostumeProductVersion = version;
            CostumeMale = male;
            CostumeFemale = female;
            CostumeMaleElder = maleElder;
            CostumeFemaleElder = femaleElder;
            CostumeTNSKey = tnsKey;
        }

        /// <summary>
        /// A null or empty outfit name gives kInvalidResourceKey instead of building a key.
        /// </summary>
        public static ResourceKey GetResourceKey(string outfit, ProductVersion version)
        {
            if (!string.IsNullOrEmpty(outfit))
            {
                return ResourceKey.CreateOutfitKeyFromProductVersion(outfit, version);
            }
            return ResourceKey.kInvalidResourceKey;
        }

        /// <summary>
        /// A gender of exactly Male uses the male names; any other value uses the female names. An
        /// age of exactly Elder tries the elder name first and falls back when it gives an invalid
        /// key. For example, a female elder with an empty CostumeFemaleElder gets the CostumeFemale
        /// key.
        /// </summary>
        public ResourceKey GetCareerCostumeKey(Sims3.SimIFace.CAS.CASAgeGenderFlags age, Sims3.SimIFace.CAS.CASAgeGenderFlags gender)
        {
            ResourceKey outfitKey = ResourceKey.kInvalidResourceKey;
            if (gender == Sims3.SimIFace.CAS.CASAgeGenderFlags.Male)
            {
                if (age == Sims3.SimIFace.CAS.CASAgeGenderFlags.Elder)
                {
                    outfitKey = GetResourceKey(CostumeMaleElder, CostumeProductVersion);
                }

                if (outfitKey == ResourceKey.kInvalidResourceKey)
                {
                    outfitKey = GetResourceKey(CostumeMale, CostumeProductVersion);
                }
            }
            else
            {
                if (age == Sims3.SimIFace.CAS.CASAgeGenderFlags.Elder)
                {
                    outfitKey = GetResourceKey(CostumeFemaleElder, CostumeProductVersion);
                }

                if (outfitKey == ResourceKey.kInvalidResourceKey)
                {
                    outfitKey = GetResourceKey(CostumeFemale, CostumeProductVersion);
                }
            }

            return outfitKey;
        }

        /// <summary>
        /// With no key, this returns false and empty text; otherwise the key is looked up under the
        /// film career costume table with the Sim as parameter.
        /// </summary>
        public bool GetLocalizedCostumeTNSText(Sim sim, out string text)
        {
            if (string.IsNullOrEmpty(CostumeTNSKey))
            {
                text = string.Empty;
                return false;
            }

            text = Localization.LocalizeString(sim.IsFemale, "Gameplay/Excel/CareerCostumes/Film:" +  CostumeTNSKey, sim);
            return true;
        }
    }
}
