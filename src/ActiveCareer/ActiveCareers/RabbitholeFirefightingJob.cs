/*
 * Runs a firefighter job in which responders travel to a lot and then spend timed work inside a
 * rabbit hole instead of fighting visible fires. RespondToEmegency routes the responding Sim to
 * the job lot, either on foot or by driving a fire engine with the initial firefighters as
 * passengers, and then asks the job to push its on-lot interaction. For this job that interaction
 * is RabbitholeRescue. While it runs, the rabbit hole offers only that interaction, and the
 * original list is put back when the task completes or is cleaned up. The rescue's timed stage
 * comes from a random duration, shortened by athletic skill. Its loop shows the start and update
 * notifications once each.
 */
using System;
using Sims3.SimIFace;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using StateMachineClient = Sims3.SimIFace.StateMachineClient;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
    /// <summary>
    /// Job whose rescue task happens inside the lot's rabbit hole; the rescue interaction reads its
    /// timing and notification keys from the shared fields below.
    /// </summary>
    public class RabbitholeFirefightingJob : FireFightingJob
    {
        const string kEpicScienceRescueFx = "ep2sciencelab";
        const string kEpicHospitalRescueFx = "ep2hospital";
        const string kEpicCriminalRescueFx = "ep2criminal";

        /// <summary>
        /// Copy of the rabbit hole's interactions taken before they are replaced, so
        /// RestoreInteraction can add them back; null outside a running rescue task.
        /// </summary>
        List<InteractionObjectPair> mInteractions;
        /// <summary>
        /// Localization key for the start notification; set by SetupRabbitholeResuceTns and cleared
        /// after its first display so it shows once.
        /// </summary>
        string mStartTnsKey;
        string mUpdateTnsKey;
        /// <summary>
        /// Rescue length used for the timed stage; zero means not yet rolled, which
        /// SetInRabbitholeDuration relies on.
        /// </summary>
        public float mInRabbitholeDuration;

        /// <summary>
        /// Worked example: at skill 10 the duration is cut by 10 × 0.10 / 10 = 10 percent, so 60
        /// minutes becomes 54.
        /// </summary>
        [Tunable, TunableComment("Range:  float  Description:  Max percent to take off total time based on sims athletic skill. GPE default: .10f")]
        static float kAthleticSkillPercentOf = .10f;

        /// <summary>
        /// Effect started for the epic rescues and stopped in CleanUpJob.
        /// </summary>
        VisualEffect mRabbitholeEffect = null;

        // Required by reflection.
        RabbitholeFirefightingJob()
        {
        }

        internal RabbitholeFirefightingJob(JobCreationSpec spec)
            : base(spec)
        {
        }

        /// <summary>
        /// Handles only the rabbit hole rescue task and returns false for any other id. The
        /// duration is rolled first so the rescue stage can read it. The interactions are copied
        /// before being removed, otherwise they could not be restored.
        /// </summary>
        protected override bool SetupTask(TaskId taskId)
        {
            switch (taskId)
            {
                case TaskId.RabbitholeRescue:
                    SetInRabbitholeDuration();
                    mInteractions = new List<InteractionObjectPair>(RabbitHole.Interactions);
                    RabbitHole.RemoveAllInteractions();
                    RabbitHole.AddInteraction(RabbitholeRescue.Singleton);
                    return SetupRabbitholeRescue();
            }
            return false;
        }

        /// <summary>
        /// Base handling runs first; only the rescue task changes the rabbit hole, so other tasks
        /// return without restoring.
        /// </summary>
        public override void OnTaskComplete(TaskId taskId, GameObject target)
        {
            base.OnTaskComplete(taskId, target);

            if (taskId != TaskId.RabbitholeRescue) 
            { 
                return; 
            }

            // Restore the rabbit hole to it's original state. 
            RestoreInteraction();
        }

        public override bool SetupTasks()
        {
            // The notification keys are chosen after the base setup, and the base result is
            // returned unchanged.
            bool value = base.SetupTasks();

            SetupRabbitholeResuceTns();

            return value;
        }
        protected override void CleanupTask(TaskId taskId)
        {
            base.CleanupTask(taskId);
            switch (taskId)
            {
                case TaskId.RabbitholeRescue:
                    // Restore the rabbit hole to it's original state.
                    RestoreInteraction();
                    break;
            }
        }

        /// <summary>
        /// Undoes SetupTask: removes the rescue interaction, re-adds the saved list and drops the
        /// saved reference.
        /// </summary>
        void RestoreInteraction()
        {
            RabbitHole.RemoveInteractionByType(RabbitholeRescue.Singleton);
            RabbitHole.AddInteractionList(mInteractions);
            mInteractions = null;
        }

        /// <summary>
        /// Stops and releases the epic effect if one was started; jobs without an effect skip this.
        /// </summary>
        protected override void CleanUpJob()
        {
            base.CleanUpJob();

            if (mRabbitholeEffect != null)
            {
                mRabbitholeEffect.Stop();
                mRabbitholeEffect = null;
            }
        }

        /// <summary>
        /// The driver's rescue is pushed as a continuation of the current interaction. Each
        /// passenger gets its own rescue queued next, so everyone who arrived enters the rabbit
        /// hole.
        /// </summary>
        internal override void PushOnLotInteraction(Sim Actor, Sim[] passengers)
        {
            InteractionInstance instance = RabbitholeRescue.Singleton.CreateInstance(RabbitHole, Actor, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), false, true);
            Actor.InteractionQueue.PushAsContinuation(instance, false);

            if (passengers != null)
            {
                foreach (Sim passenger in passengers)
                {
                    instance = RabbitholeRescue.Singleton.CreateInstance(RabbitHole, passenger, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), false, true);
                    passenger.InteractionQueue.AddNext(instance);
                }
            }
        }

        public override void OnLoadFixup()
        {
            base.OnLoadFixup();

            // After a load the rabbit hole is set again to offer only the rescue when this job was
            // already set up.
            if (HasBeenSetup)
            {
                RabbitHole.RemoveAllInteractions();
                RabbitHole.AddInteraction(RabbitholeRescue.Singleton);
            }
        }

        /// <summary>
        /// Rolls the duration only while it is zero, so a value that is already set is kept. When
        /// there is no static data it stays zero.
        /// </summary>
        internal void SetInRabbitholeDuration()
        {
            if (mInRabbitholeDuration == 0)
            {
                JobStaticData data = this.Specification.JobStaticData;
                if (data != null)
                {
                    int[] durationMinMax = data.RabbitHoleDurationMinMax;
                    // Picks an integer between the two entries of the job's configured range.
                    mInRabbitholeDuration = RandomUtil.GetInt(durationMinMax[0], durationMinMax[1]);
                }
            }
        }

        /// <summary>
        /// Shows the start notification localized for the Sim's gender, then clears the key so
        /// later calls do nothing.
        /// </summary>
        internal void ShowStartTns(Sim s)
        {
            if (string.IsNullOrEmpty(mStartTnsKey))
            {
                return;
            }
            string text = Sims3.Gameplay.Utilities.Localization.LocalizeString(s.IsFemale, mStartTnsKey, new object[0]);
            Occupation.ShowOccupationTNS(text, s, false, false);
            mStartTnsKey = null;
        }

        /// <summary>
        /// Same once-only pattern as ShowStartTns, for the midpoint update notification.
        /// </summary>
        internal void ShowUpdateTns(Sim s)
        {
            if (string.IsNullOrEmpty(mUpdateTnsKey))
            {
                return;
            }
            string text = Sims3.Gameplay.Utilities.Localization.LocalizeString(s.IsFemale, mUpdateTnsKey, new object[0]);
            Occupation.ShowOccupationTNS(text, s, false, false);
            mUpdateTnsKey = null;
        }

        /// <summary>
        /// Chooses notification text by job id. The generic rescue picks a random entry, and the
        /// three epic rescues use fixed entries 0, 1 and 2. Any other id leaves both keys null, so
        /// no notifications appear.
        /// </summary>
        void SetupRabbitholeResuceTns()
        {
            RabbitholeTnsInfo info = null;
            switch (Id)
            {
                case JobId.GenericRabbitholeRescue:
                    info = RandomUtil.GetRandomObjectFromList(ActiveFireFighter.sRabbitholeRescueTnsInfo);
                    break;

                case JobId.EpicScienceRescue:
                    info = ActiveFireFighter.sEpicRabbitholeRescueTnsInfo[0];
                    break;

                case JobId.EpicHospitalRescue:
                    info = ActiveFireFighter.sEpicRabbitholeRescueTnsInfo[1];
                    break;

                case JobId.EpicCriminalRescue:
                    info = ActiveFireFighter.sEpicRabbitholeRescueTnsInfo[2];
                    break;
            }

            if (info != null)
            {
                mStartTnsKey = info.StartTns;
                // The update key is the base key with a random index appended, which picks one of
                // the available update variants.
                mUpdateTnsKey = info.UpdateTnsKey + RandomUtil.GetInt(info.NumUpdateTns - 1);
            }
        }

        /// <summary>
        /// Only the three epic jobs get an effect, placed at the rabbit hole's position and
        /// orientation. Other jobs leave the name empty, create no effect, and still report
        /// success.
        /// </summary>
        bool SetupRabbitholeRescue()
        {
            string rabbitholeEffect = "";
            switch (Id)
            {
                case JobId.EpicScienceRescue: //Lab rescue
                    rabbitholeEffect = kEpicScienceRescueFx;
                    break;
                case JobId.EpicHospitalRescue:
                    rabbitholeEffect = kEpicHospitalRescueFx;
                    break;
                case JobId.EpicCriminalRescue:
                    rabbitholeEffect = kEpicCriminalRescueFx;
                    break;
            }

            if (rabbitholeEffect != "")
            {
                RabbitHole rabbitHole = RabbitHole;
                mRabbitholeEffect = VisualEffect.Create(rabbitholeEffect);
                mRabbitholeEffect.SetPosAndOrient(rabbitHole.Position, rabbitHole.ForwardVector, rabbitHole.UpVector);
                mRabbitholeEffect.Start();
            }

            return true;
        }

        /// <summary>
        /// Called from each loop tick with the elapsed time. Nothing shows before
        /// kTimeBeforeShowingStartTns. After that the start notification appears, and the update
        /// follows at half of the remaining duration. Example: duration 60 gives (60 - 5) / 2 =
        /// 27.5, so the update shows from 27.5 on. Because the keys are cleared, each notification
        /// appears once.
        /// </summary>
        public void UpdateRabbitholeProgress(Sim s, float currentDuration)
        {
            if (currentDuration >= RabbitholeRescue.kTimeBeforeShowingStartTns)
            {
                ShowStartTns(s);

                float durationPerformed = (mInRabbitholeDuration - RabbitholeRescue.kTimeBeforeShowingStartTns) / 2;
                if (currentDuration >= durationPerformed)
                {
                    ShowUpdateTns(s);
                }
            }
        }

        /// <summary>
        /// Shortens the active timed stage by the Sim's athletic level. Example: duration 60 at
        /// level 5 gives 60 - 60 × 0.10 × 5 / 10 = 57. Level 0 keeps the full duration.
        /// </summary>
        public void UpdateCompletionTime(Sim s, InteractionInstance inst)
        {
            int skillLevel = s.SkillManager.GetSkillLevel(SkillNames.Athletic);
            float temp = mInRabbitholeDuration;
            if (skillLevel > 0)
            {
                // subtract off a percentage of the time based on sim's athletic skill.
                temp -= mInRabbitholeDuration * kAthleticSkillPercentOf * skillLevel / 10f;
            }
            TimedStage ourTimedStage = inst.ActiveStage as TimedStage;
            ourTimedStage.ResetCompletionTime(temp);
        }

    }



    /// <summary>
    /// Sends a firefighter to the emergency lot, on foot or by fire engine, and hands off to the
    /// job's on-lot interaction on arrival.
    /// </summary>
    internal sealed class RespondToEmegency : Interaction<Sim, Lot>, ITakeSimToWorkLocation
    {
        [DoesntRequireTuning]
        sealed class Definition : InteractionDefinition<Sim, Lot, RespondToEmegency>, IUsableDuringFire
        {
            protected override string GetInteractionName(Sim a, Lot target, InteractionObjectPair interaction)
            {
                return Localization.LocalizeString("Gameplay/Excel/JobsAndTasks/Jobs:RespondToEmergency", new object[0]);
            }

            /// <summary>
            /// Available to any Sim whose occupation is ActiveFireFighter; no other condition is
            /// checked.
            /// </summary>
            protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                ActiveFireFighter career = a.Occupation as ActiveFireFighter;
                if (career == null)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Set through ITakeSimToWorkLocation to mark that this interaction is taking the Sim to
        /// work.
        /// </summary>
        bool mbTakingSimToWorkLocation = false;

        public static readonly InteractionDefinition Singleton = new Definition();

        public void SetTakingSimToWork()
        {
            mbTakingSimToWorkLocation = true;
        }

        public bool IsTakingSimToWork()
        {
            return mbTakingSimToWorkLocation;
        }

        public override ThumbnailKey GetIconKey()
        {
            return new ThumbnailKey(new ResourceKey(ActiveFireFighter.kIconNameHash, 0x2F7D0004, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP2)), ThumbnailSize.Medium);
        }

        /// <summary>
        /// Fails when the Sim is not a firefighter or has no firefighting job, and then nothing has
        /// been changed. After those checks the outfit is made ready and the lot is greeted before
        /// routing.
        /// </summary>
        protected override bool Run()
        {
            ActiveFireFighter career = Actor.Occupation as ActiveFireFighter;
            if (career == null)
            {
                return false;
            }

            FireFightingJob currentJob = career.CurrentJob as FireFightingJob; // We need the extra references so don't blindly cast.
            if (currentJob == null)
            {
                return false;
            }

            // Now make any last minute adjustments.
            career.EnsureSimHasOccupationOutfit();

            Actor.GreetSimOnLot(Target);

            // A route that must reach the goal is planned to the lot; no paths means the lot is
            // unreachable and the response fails.
            Route r = Actor.CreateRoute();
            r.SetOption(Route.RouteOption.MustReachGoal, true);
            Target.PlanToLot(r);
            uint numPaths = r.GetNumPaths();
            if (numPaths == 0)
            {
                return false;
            }
            bool submerged = false;
            uint sname;
            // Scans for a path of one particular type. If one is found, sname keeps its index, and
            // the engine's placement and fallback destination are read from that path.
            for (sname = 0; sname < numPaths; sname++)
            {
                PathData pathData = r.GetPathData(sname);
                if (pathData.PathType == (PathType)4027457938L)
                {
                    submerged = true;
                    break;
                }
            }

            Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToFightFire);

            // The response callback is removed before travel starts, whichever travel mode
            // follows.
            career.RemoveRespondToEmergencyCallback();

            if (!submerged)
            {
                // We can directly walk the Sim---no vehicle needed.
                if (Actor.DoRoute(r))
                {
                    OnArrivalOfLot(currentJob, null);
                    return true;
                }
                else
                {
                    return false;
                }
            }

            // Reuses the career's engine by taking it out of the Sim's inventory. If the removal
            // fails, a new community engine is created instead.
            FireEngine fireEngine = career.GetVehicle(true) as FireEngine;
            if (fireEngine != null && Actor.Inventory.Contains(fireEngine))
            {
                if (!Actor.Inventory.TryToRemove(fireEngine))
                {
                    fireEngine = null;
                }
            }
            if (fireEngine == null)
            {
                fireEngine = GlobalFunctions.CreateObjectOutOfWorld("carFireEngine", ProductVersion.EP2, null, null) as FireEngine;
                fireEngine.CommunityVehicle = true;
            }

            // From here the Sim is committed to driving, so the player can no longer cancel.
            CancellableByPlayer = false;

            // Records the engine on the career; it is reset to invalid if the drive fails below.
            career.mEmergencyVehicleGuid = fireEngine.ObjectId;

            Vector3 position = new Vector3();
            r.GetPathStartPoint(sname, ref position);
            Vector3 forward = new Vector3();
            r.GetPathStartDirection(sname, ref forward);
            fireEngine.PlaceAt(position, forward, Actor);

            // Passengers are the job's initial firefighters. Those already responding, already
            // queued as passengers, or sitting in a vehicle are skipped. Each one who does get
            // GetInCar queued has its own response callback removed.
            List<Sim> followers = new List<Sim>();
            if (currentJob != null && currentJob.InitialFirefighters != null)
            {
                followers.AddRange(currentJob.InitialFirefighters);
            }

            foreach (Sim sim in followers)
            {
                if (!sim.InteractionQueue.HasInteractionOfType(Singleton) && !sim.InteractionQueue.HasInteractionOfType(GetInCarPassenger.Singleton) && !(sim.Posture is SittingInVehicle))
                {
                    InteractionInstance inter = GetInCar.FirefighterSingleton.CreateInstance(fireEngine, sim, GetPriority(), false, true);
                    if (sim.InteractionQueue.AddNext(inter))
                    {
                        ActiveFireFighter fireFighter = sim.Occupation as ActiveFireFighter;
                        if (fireFighter != null)
                        {
                            fireFighter.RemoveRespondToEmergencyCallback();
                        }
                    }
                }
            }

            // The driver sprints to the engine and gets in; the walk style request is cleared
            // afterwards.
            RequestWalkStyle(Sim.WalkStyle.FastRun);
            fireEngine.RouteToAndGetIn(Actor, true);
            ClearRequestedWalkStyles();

            // Waits one tick at a time until no follower still has GetInCar in its queue, so the
            // engine does not leave before boarding finishes.
            while (followers.Count > 0)
            {
                Simulator.Sleep(0u);
                bool bInVehicle = false;
                foreach (Sim followerSim in followers)
                {
                    if (followerSim.InteractionQueue.HasInteractionOfType(GetInCar.FirefighterSingleton))
                    {
                        bInVehicle = true;
                        break;
                    }
                }

                if (!bInVehicle)
                {
                    break;
                }
            }

            // The driver joins the follower list so the whole group is validated together.
            followers.Add(Actor);
            Lot.ValidateFollowers(followers);

            fireEngine.StartSiren();

            // The parking spot is freed whether or not the drive succeeded.
            bool arrived = CarNpcManager.Singleton.DriveToLotInCar(fireEngine, Actor, Target, false);
            if (Target.StreetParking != null) Target.StreetParking.FreeParkingSpotForCar(fireEngine);
            if (!arrived)
            {
                // If the Sim stopped being a firefighter during the drive, everyone gets out and
                // the response fails without a retry.
                if (!(Actor.Occupation is ActiveFireFighter))
                {
                    Lot.ValidateFollowers(followers);

                    Sim[] occupants = fireEngine.Passengers;
                    fireEngine.GetOut(fireEngine.Occupants);
                    fireEngine.StopSiren();
                    fireEngine.OnRouteFinished(null, false, false);
                    return false;
                }

                // Fallback drive straight to the end point of the chosen path, with street parking
                // turned off.
                Route rTmp = fireEngine.CarRoutingComponent.CreateRoute();
                rTmp.SetOption(Route.RouteOption.UseStreetParking, false);

                Vector3 posTmp = new Vector3();
                r.GetPathEndPoint(sname, ref posTmp);

                RoutePlanResult result = rTmp.PlanToPointRadialRange(posTmp, 0.0f, -1f);
                if (result.Succeeded())
                {
                    arrived = fireEngine.DoRoute(rTmp);
                }
            }

            // Still not there: occupants get out, the siren stops, the career's vehicle record is
            // cleared and the response fails.
            if (!arrived)
            {
                Lot.ValidateFollowers(followers);

                fireEngine.StopSiren();
                fireEngine.GetOut(fireEngine.Occupants);
                career.mEmergencyVehicleGuid = ObjectGuid.InvalidObjectGuid;
                fireEngine.OnRouteFinished(null, false, false);

                return false;
            }

            Lot.ValidateFollowers(followers);

            // Passengers are read before the occupants get out and are then handed to the job's
            // on-lot interaction.
            Sim[] place = fireEngine.Passengers;
            fireEngine.GetOut(fireEngine.Occupants);
            fireEngine.StopSiren();
            OnArrivalOfLot(currentJob, place);
            return true;
        }

        /// <summary>
        /// Picks the floor level to show when the responders arrive, then pushes the job's on-lot
        /// interaction for the driver and passengers.
        /// </summary>
        void OnArrivalOfLot(FireFightingJob job, Sim[] passangers)
        {
            Lot lot = Target;
            int levelToDisplayForSim = LotManager.GetBestLevelToDisplayForSim(Actor, lot);
            // On a residential lot with fires, the chosen level stays as it is if any fire is at
            // or below it. Otherwise the lowest fire level wins, starting from 5. Example: display
            // level 0 with fires on 2 and 1 gives 1.
            if (lot.IsResidentialLot)
            {
                Fire[] fires = lot.GetObjects<Fire>();
                if (fires != null && fires.Length > 0)
                {
                    int result = 5;
                    foreach (Fire fireFighter in fires)
                    {
                        int level = fireFighter.Level;
                        if (level <= levelToDisplayForSim)
                        {
                            result = levelToDisplayForSim;
                            break;
                        }
                        if (level < result)
                        {
                            result = level;
                        }
                    }
                    levelToDisplayForSim = result;
                }
            }

            lot.SetDisplayLevel(levelToDisplayForSim);

            job.PushOnLotInteraction(Actor, passangers);
        }
    }
}

namespace Sims3.Gameplay.Objects.Vehicles
{
    /// <summary>
    /// Plain passenger boarding: routes the Sim to the car and gets in, passing false where the
    /// driver's own call in RespondToEmegency passes true.
    /// </summary>
    public class GetInCarPassenger : Interaction<Sim, Car>
    {
        sealed class Definition : InteractionDefinition<Sim, Car, GetInCarPassenger>
        {
            protected override bool Test(Sim a, Car target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }

        public static readonly InteractionDefinition Singleton = new Definition();

        protected override bool Run()
        {
            return Target.RouteToAndGetIn(Actor, false);
        }

        /// <summary>
        /// Cannot be run from inventory.
        /// </summary>
        protected override bool RunFromInventory()
        {
            return false;
        }

    }
}

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
    /// <summary>
    /// Firefighter boarding queued by RespondToEmegency; the driver's wait loop watches for this
    /// type in each follower's queue.
    /// </summary>
    internal sealed class GetInCar : Objects.Vehicles.GetInCarPassenger
    {
        sealed class Definition : InteractionDefinition<Sim, Sims3.Gameplay.Objects.Vehicles.Car, GetInCar>
        {
            protected override bool Test(Sim a, Sims3.Gameplay.Objects.Vehicles.Car target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }

        public static readonly InteractionDefinition FirefighterSingleton = new Definition();

        /// <summary>
        /// Changes into the firefighting outfit and sprints to board. Returns true even when the
        /// base boarding fails.
        /// </summary>
        protected override bool Run()
        {
            Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToFightFire);
            RequestWalkStyle(Sim.WalkStyle.FastRun);
            base.Run();
            ClearRequestedWalkStyles();
            return true;
        }
    }

    /// <summary>
    /// Timed work inside the rabbit hole for RabbitholeFirefightingJob; the player cannot cancel it
    /// once inside.
    /// </summary>
    public class RabbitholeRescue : Sims3.Gameplay.Abstracts.RabbitHole.RabbitHoleInteraction<Sim, Sims3.Gameplay.Abstracts.RabbitHole>
    {
        /// <summary>
        /// Compared with the loop lifetime that UpdateRabbitholeProgress receives.
        /// </summary>
        [Tunable, TunableComment("Range:  float  Description:  Num minutes before showing start tns")]
        public static float kTimeBeforeShowingStartTns = 5f;

        sealed class Definition : InteractionDefinition<Sim, Sims3.Gameplay.Abstracts.RabbitHole, RabbitholeRescue>
        {
            protected override bool Test(Sim a, Sims3.Gameplay.Abstracts.RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }

        public static readonly InteractionDefinition Singleton = new Definition();

        RabbitholeFirefightingJob mJob = null;

        /// <summary>
        /// Builds one timed stage lasting the job's rolled duration. Without a firefighter
        /// occupation or a rabbit hole job, the stages are left unchanged.
        /// </summary>
        public override void ConfigureInteraction()
        {
            ActiveFireFighter career = Actor.Occupation as ActiveFireFighter;
            if (career == null)
            {
                return;
            }

            RabbitholeFirefightingJob currentJob = career.CurrentJob as RabbitholeFirefightingJob;
            if (currentJob == null)
            {
                return;
            }

            TimedStage stage = new TimedStage(GetInteractionName(), currentJob.mInRabbitholeDuration, false, true, true);
            Stages = new List<Stage>(new Stage[] { stage});
        }

        /// <summary>
        /// The Sim changes into the work outfit before routing into the building.
        /// </summary>
        protected override bool RouteNearEntranceAndIntoBuilding(bool canUseCar, Route.RouteMetaType routeMetaType)
        {
            Actor.Occupation.EnsureSimHasOccupationOutfit();
            return base.RouteNearEntranceAndIntoBuilding(canUseCar, routeMetaType);
        }

        /// <summary>
        /// Inside the rabbit hole: looks up the job, shortens the stage by athletic skill, then
        /// loops until the stage completes. Task completion is reported only on success, but the
        /// method returns true either way.
        /// </summary>
        protected override bool InRabbitHole()
        {
            CancellableByPlayer = false;
            ActiveFireFighter career = Actor.Occupation as ActiveFireFighter;
            if (career == null)
            {
                return false;
            }

            mJob = career.CurrentJob as RabbitholeFirefightingJob;
            if (mJob == null)
            {
                return false;
            }

            mJob.UpdateCompletionTime(Actor, this);

            BeginCommodityUpdates();
            StartStages();

            bool succeeded = DoLoop(ExitReason.Finished, LoopDel, null);

            EndCommodityUpdates(succeeded);

            if (succeeded)
            {
                Occupation.SimCompletedTask(Actor, TaskId.RabbitholeRescue, null);
            }

            return true;
        }

        /// <summary>
        /// Each tick passes the elapsed lifetime to the job for notifications and adds the Finished
        /// exit reason once the stage is done, which ends DoLoop.
        /// </summary>
        void LoopDel(StateMachineClient smc, LoopData ld)
        {
            mJob.UpdateRabbitholeProgress(Actor, ld.mLifeTime);

            Stage ourStage = ActiveStage;
            if (ourStage.IsComplete(this))
            {
                Actor.AddExitReason(ExitReason.Finished);
            }
        }

        public override ThumbnailKey GetIconKey()
        {
            return new ThumbnailKey(new ResourceKey(ActiveFireFighter.kIconNameHash, 0x2F7D0004, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP2)), ThumbnailSize.Medium);
        }
    }
}
