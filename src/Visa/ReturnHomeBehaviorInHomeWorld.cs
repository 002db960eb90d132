using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Services;
using static Sims3.Gameplay.Academics.CollegeGraduation;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;

using static Sims3.Gameplay.Visa.TravelUtil;


namespace Sims3.Gameplay.Visa
{
    /// <summary>
    /// Encapsulates behavior concerning returning home within the home world
    /// after travelling: driving home in a car, arriving in a moving van,
    /// or arriving through the departure time portal.
    /// 
    /// Also places Sims that departed early back on their home lot.
    /// </summary>
    public static class ReturnHomeBehaviorInHomeWorld
    {
        /// <summary>
        /// Invalid while no return-home alarm is pending; SetupReturnHomeBehavior only schedules a
        /// new one in that state, and TriggerReturnHomeSequence resets it even if it throws.
        /// </summary>
        private static AlarmHandle mRideInCarAlarm = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Same rule as mRideInCarAlarm, for the degree-update alarm scheduled only on return from
        /// University.
        /// </summary>
        private static AlarmHandle mDegreeUpdatesAlarm = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// The world the travelers are returning from.
        /// </summary>
        private static WorldType mReturningFromWorld = (WorldType) (-1);

        /// <summary>
        /// The world the travelers are returning from.
        /// </summary>
        public static WorldType ReturningFromWorld
        {
            get
            {
                return mReturningFromWorld;
            }
        }

        /// <summary>
        /// Limits the number of attempts at finding a location for each Sim
        /// that departed early.
        /// </summary>
        private const int kMaximumNumberOfAttempts = 10;

        /// <summary>
        /// The Sims returning home together. The first one leads and the
        /// others follow.
        /// </summary>
        private static List<SimDescription> mCarTravelers = null;

        /// <summary>
        /// Saved here for later reference during TriggerReturnHomeSequence.
        /// </summary>
        private static List<SimDescription> mEarlyDepartureSims = null;

        /// <summary>
        /// Sets up the alarms that start the return home sequence.
        /// </summary>
        /// <param name="carTravelers"></param>
        /// <param name="earlyDepartureSims"></param>
        public static void SetupReturnHomeBehavior(List<SimDescription> carTravelers, 
            List<SimDescription> earlyDepartureSims)
        {
            // Captured before the alarm fires, because SetupReturnHomeInteractions reads this
            // field one minute later instead of GameStates.
            mReturningFromWorld = GameStates.ReturningFromWorld;

            if (carTravelers != null && carTravelers.Count > 0)
            {
                // While an alarm is pending, a second call keeps the first traveler and
                // early-departure lists; the new ones are ignored, though mReturningFromWorld is
                // still overwritten.
                if (mRideInCarAlarm == AlarmHandle.kInvalidHandle)
                {
                    mCarTravelers = carTravelers;

                    mEarlyDepartureSims = earlyDepartureSims;

                    // Persisted alarm so the sequence still runs if the game is saved and loaded
                    // within the minute; the first traveler is the alarm's owner.
                    mRideInCarAlarm = AlarmManager.Global.AddAlarm(
                        1f, TimeUnit.Minutes,
                        TriggerReturnHomeSequence,
                        "Travelers return home", 
                        AlarmType.AlwaysPersisted, mCarTravelers[0]);
                }

                // Checks GameStates directly rather than mReturningFromWorld, which
                // TriggerReturnHomeSequence may already have reset to -1.
                if (GameStates.ReturningFromWorld == WorldType.University && 
                    (mDegreeUpdatesAlarm == AlarmHandle.kInvalidHandle))
                {
                    mDegreeUpdatesAlarm = AlarmManager.Global.AddAlarm(
                        1f, TimeUnit.Minutes,
                        TriggerDegreeUpdates, 
                        "SetupDegreeBonuses Alarm",
                        AlarmType.AlwaysPersisted, mCarTravelers[0]);
                }
            }
        }

        /// <summary>
        /// Called one minute after the return home behavior was set up.
        /// </summary>
        private static void TriggerReturnHomeSequence()
        {
            try
            {
                // Placement and interaction pushing come before the speed change and motive reset,
                // so travelers are on the lot when the game resumes at normal speed.
                SetupReturnHomeInteractions();

                ScatterEarlyDepartureSim();

                Gameflow.SetGameSpeed(Sims3.SimIFace.Gameflow.GameSpeed.Normal, 
                    Gameflow.SetGameSpeedContext.Gameplay);

                if (PlumbBob.SelectedActor != null)
                {
                    Services.GrimReaperSituation.CheckForAbandonedChildren(
                        PlumbBob.SelectedActor.Household);

                    foreach (Sim sim in Household.ActiveHousehold.AllActors)
                    {
                        sim.Motives.SetMotivesToTimedDefaultsAndRemoveBuffs(true);
                    }
                }
            }
            finally
            {
                // Cleared in finally so an exception does not leave a stale handle that would
                // block every later return home.
                mRideInCarAlarm = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// Called one minute after the return home behavior was set up when
        /// returning from university.
        /// </summary>
        private static void TriggerDegreeUpdates()
        {
            try
            {
                // Runs over the whole active household, not only the travelers, so every member
                // gets bonuses and a pending graduation.
                foreach (Sim actor in Household.ActiveHousehold.AllActors)
                {
                    // Fix degree bonuses if supposed to have bonuses.
                    Career career = actor.OccupationAsCareer;
                    if (career != null)
                    {
                        career.UpdateCareerBonusesForDegree();
                    }

                    AcademicDegreeManager degreeManager = actor.CareerManager.DegreeManager;
                    if (degreeManager != null)
                    {
                        AcademicDegree degree = degreeManager.GetElement(
                            degreeManager.LastStudiedDegree);

                        // The resume notification appears for any completed degree; graduation is
                        // queued only once, while rewards are not yet granted.
                        if (degree != null && degree.IsDegreeCompleted)
                        {
                            Career.ShowUploadResumeTns(actor);

                            if (!degree.IsRewardsGranted)
                            {
                                GraduateInPlace graduate = GraduateInPlace.Singleton.
                                    CreateInstance(actor, actor, new InteractionPriority(
                                    InteractionPriorityLevel.High), false, false)
                                        as GraduateInPlace;
                                // AddNext puts graduation ahead of whatever the Sim already has
                                // queued.
                                actor.InteractionQueue.AddNext(graduate);
                            }
                        }
                    }
                }
            }
            finally
            {
                // Reset in finally for the same reason as the car alarm: a throw must not block
                // later scheduling.
                mDegreeUpdatesAlarm = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// Handles people returning home in the home world.
        /// Pushes the arrival interaction on the departure time portal, or creates
        /// the driving home interaction or the moving van arrival route interaction.
        /// </summary>
        private static void SetupReturnHomeInteractions()
        {
            Household toAddMoney = Household.ActiveHousehold;
            // Without a household home lot there is nothing to route to; mReturningFromWorld is
            // left unchanged in this case.
            if (toAddMoney == null || toAddMoney.LotHome == null)
            {
                return;
            }

            if (mReturningFromWorld == WorldType.Future)
            {
                ITimePortal portal = TimeTravel.CauseEffectService.GetInstance().
                   GetDepartureTimePortal() as ITimePortal;
                // A null portal falls through and returns without pushing anything; only a failed
                // push returns early. Either way mReturningFromWorld is not reset on this path.
                if (portal != null && (!portal.PushArriveInteraction(mCarTravelers)))
                {
                    return;
                }
            }
            else
            {
                // Travelers start on the lot farthest from home so the drive or van arrival is
                // visible.
                Lot lotFarthest = LotManager.GetFarthestLot(
                    toAddMoney.LotHome);

                if (lotFarthest == null)
                {
                    return;
                }

                List<Sim> followers = new List<Sim>();

                Sim primarySim = null;
                Vector3 startingPosition = Vector3.Invalid;

                for (int i = 0; i < mCarTravelers.Count; i++)
                {
                    Sim sim = mCarTravelers[i].CreatedSim;

                    if (mReturningFromWorld == WorldType.University)
                    {
                        ActiveTopic.AddToSim(sim, 
                            "Attended University");
                    }

                    // The first traveler leads; every later one is placed at the same spot and
                    // becomes a follower.
                    if (primarySim == null)
                    {
                        primarySim = sim;

                        // Chosen once, so all followers share the leader's starting position.
                        startingPosition = Service.GetPositionInRandomLot(lotFarthest);

                        // So it does not look like the Sim slowly drives away.
                        primarySim.SetPosition(startingPosition);
                    }
                    else
                    {
                        // So it does not look like the Sim slowly drives away.
                        sim.SetPosition(startingPosition);
                        followers.Add(sim);
                    }
                }

                // Any world other than University arrives by car; University arrives by moving
                // van.
                if (mReturningFromWorld != WorldType.University)
                {
                    SitInCarToReturnHomeWithinHomeWorld drivingHome =
                        SitInCarToReturnHomeWithinHomeWorld.Singleton.CreateInstance(
                        primarySim.LotHome, primarySim, new InteractionPriority(
                        InteractionPriorityLevel.Autonomous, 1f),
                        false, true) as SitInCarToReturnHomeWithinHomeWorld;

                    if (drivingHome != null)
                    {
                        // Followers are assigned before queuing so the leader's interaction starts
                        // with the full group.
                        drivingHome.Followers = followers;
                        primarySim.InteractionQueue.Add(drivingHome);
                    }
                }
                else
                {
                    ArrivalRouteHomeInMovingVanInHomeWorld home =
                        ArrivalRouteHomeInMovingVanInHomeWorld.Singleton.
                        CreateInstance(primarySim.LotHome, primarySim,
                        new InteractionPriority(InteractionPriorityLevel.Autonomous),
                        false, true) as ArrivalRouteHomeInMovingVanInHomeWorld;

                    if (home != null)
                    {
                        home.Followers = followers;

                        primarySim.InteractionQueue.Add(home);
                    }
                }

                // If an exception is thrown the same world type is used on
                // next return home attempt.
                mReturningFromWorld = (WorldType) (-1);
            }

        }

        /// <summary>
        /// Places the Sims that departed early at a routable spot near a random
        /// object on their home lot, or in a safe location if none is found.
        /// </summary>
        private static void ScatterEarlyDepartureSim()
        {
            // Null or empty means no one left early; nothing to place.
            if (mEarlyDepartureSims == null || mEarlyDepartureSims.Count == 0)
            {
                return;
            }

            // All early-departure Sims are assumed to share the first one's home lot.
            Lot lot = mEarlyDepartureSims[0].LotHome;

            // Copied so objects can be removed as they are tried without touching the lot's
            // collection.
            List<GameObject> toRputLocations = new List<GameObject>(
                lot.GetObjects<GameObject>());

            if (toRputLocations.Count == 0)
            {
                return;
            }

            for (int i = 0; i < mEarlyDepartureSims.Count; i++)
            {
                Sim sim = mEarlyDepartureSims[i].CreatedSim;

                Vector3 toRputLocation = Vector3.Invalid;
                int attempts = 0;

                // Stops on a found spot, after 10 tries, or when objects run out. Tried objects
                // are removed from the shared list, so later Sims get fewer candidates.
                while (toRputLocations.Count > 0 && 
                    (attempts < kMaximumNumberOfAttempts && 
                    toRputLocation == Vector3.Invalid))
                {
                    GameObject toRput = RandomUtil.GetRandomObjectFromList(toRputLocations);
                    // Removing the tried object prevents picking the same one twice.
                    toRputLocations.Remove(toRput);

                    attempts++;

                    Vector3 location;
                    Vector3 facing;
                    World.FindGoodLocationParams param = new World.FindGoodLocationParams(
                            toRput.PositionOnFloor);

                    if (GlobalFunctions.FindGoodLocation(sim, param,
                        out location,
                        out facing)
                        &&
                        sim.IsPointInLotSafelyRoutable(lot, location))
                    {
                        toRputLocation = location;
                    }
                }

                // Failing all attempts falls back to the game's safe-location placement.
                if (toRputLocation == Vector3.Invalid)
                {
                    sim.AttemptToPutInSafeLocation(true);
                }
                else
                {
                    sim.SetPosition(toRputLocation);
                }

                ActiveTopic.AddToSim(sim,
                    "Attended University");
            }
        }
    }
}
