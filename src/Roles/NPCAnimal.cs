/*
 * Defines an abstract role that drives a wandering NPC animal between lots and lets other Sims
 * watch it. While the role is active, SimulateRole counts the minutes spent on the current lot.
 * When that time passes a randomly drawn stay length, when no target lot is set, or when the
 * animal is on the world lot, it picks a new lot. The pick is a weighted random choice over
 * ScoreLot results, followed by a go-to-lot interaction, with teleporting as the fallback when
 * routing fails. Being shooed stamps the lot with the current time, so ScoreLot gives it zero
 * weight for a tuned number of days. StartRole and RestoreRoleOnLoad attach the watch, wander and
 * check-out interactions to the animal, and EndRole sends it home and fades it out permanently.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.PetSystems;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Skills;

namespace Sims3.Gameplay.Roles
{
    /// <summary>
    /// Subclasses supply the Tuning instance, the wander walk style and the roaming path length;
    /// ScoreLot is virtual so a subclass can change how lots are weighted.
    /// </summary>
    public abstract class NPCAnimal : Role
    {
        #region Attributes
        /// <summary>
        /// Prefix that LocalizeString joins with ":" and an entry name, so "WatchInteractionName"
        /// is looked up as this prefix followed by ":WatchInteractionName".
        /// </summary>
        private const string sLocalizationKey = "Gameplay/Roles/NPCAnimal";

        /// <summary>
        /// Sim minutes to stay on the current lot, drawn from StayOnLotLength each time a lot is
        /// chosen and compared with the inherited mMinInLot in SimulateRole; it starts at zero, so
        /// before any draw the time test passes as soon as mMinInLot is positive.
        /// </summary>
        private float mLengthToStayOnCurrentLot = 0f;

        /// <summary>
        /// Maps lot id to the time the animal was shooed from it; filled lazily through Lazy.Set,
        /// so it can be null until the first shoo, and ScoreLot deletes entries once they have
        /// expired.
        /// </summary>
        private PairedListDictionary<ulong, DateAndTime> mLotsShooedFrom;

        /// <summary>
        /// Per-subclass values read through NPCAnimalTuning, used for lot scoring, stay length,
        /// watching distances and the watch balloon chance.
        /// </summary>
        public class Tuning
        {
            [TunableComment("Range: positive floats. Minimum distance a sim will route near this npc animal when choosing to watch it.")]
            public float MinDistanceWatchAnimalRoute = 5f;

            [TunableComment("Range: positive floats. Maximum distance a sim will route near this npc animal when choosing to watch it.")]
            public float MaxDistanceWatchAnimalRoute = 10f;

            [TunableComment("List of lot types. Deer will prefer to go to these lots")]
            public CommercialLotSubType[] PreferredCommercialLots = { (CommercialLotSubType)6, (CommercialLotSubType)12 };

            [TunableComment("List of floats. Must be same length as kPreferredCommercialLots. This is relative weights each of the preferred lots have. Ones with higher weight will be visited more often.")]
            public float[] PreferredCommercialLotWeights = { 1f, 0.5f };

            [TunableComment("Range: Positive floats. Overall multiplier applied to commerical lots. Use to score commercial against residential lots.")]
            public float VisitCommercialLotMultiplier = 1f;

            [TunableComment("Range: Positive floats. Overall multiplier applied to residential lots. Use to score commercial against residential lots.")]
            public float VisitResidentialLotMultiplier = 1.5f;

            [TunableComment("Range: Positive floats. Min and Max for how long to stay on a lot (in Sim minutes) before the animal will go to a different lot.")]
            public float[] StayOnLotLength = { 60f, 120f };

            [TunableComment("Range: 1 - 100. Chance the sim that is watching the npc animal will show a thought balloon about nature. Otherwise, the sim will show thoughtballoon of the npc animal")]
            public float ThinkAboutNatureChanceWhileWatching = 50f;

            [TunableComment("Range: positive floats (in days). If the animal was shooed from a lot, this is the number of days that have to elapse before the pet will consider going to that lot again")]
            public float ShooedElapsedDaysBeforeReturning = 3f;
        }
        #endregion

        #region Abstractions
        public abstract Tuning NPCAnimalTuning { get; }
        protected abstract Sim.WalkStyle GetWanderWalkStyle();
        protected abstract GameObject.RunAroundPathLengthTuning RunAroundPathLengthTuning { get; }
        #endregion

        /// <summary>
        /// Clears the sole color debug visualization on any roles.
        /// </summary>
        [Conditional("EA_DEBUGRELEASE"), Conditional("EA_DEBUG")]
        public static void ClearRoleVisualizations()
        {
        }

        /// <summary>
        /// Adds a different color debug visualization to roles based on the role type specified
        /// </summary>
        /// <param name="roleType">The type of role to visualize</param>
        /// <param name="c">Colors in the Color.Preset enum.</param>
        [Conditional("EA_DEBUG"), Conditional("EA_DEBUGRELEASE")]
        static public void VisualizeRole(RoleType roleType, Color.Preset c)
        {
        }

        /// <summary>
        /// Updates newly created roles to be the same color as other roles already in the world
        /// </summary>
        static private void UpdateVisualizationForRoles()
        {
        }

        #region Misc Static Utilities
        public static void PostWorldLoadFixup()
        {
        }

        public static void PostWorldShutdown()
        {
        }

        /// <summary>
        /// Builds the full key from sLocalizationKey and the entry name and passes the gender flag
        /// and parameters through to Localization.LocalizeString.
        /// </summary>
        static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }
        #endregion

        #region Constructors
        public NPCAnimal()
            : base()
        { }

        public NPCAnimal(RoleData data, SimDescription s, IRoleGiver roleGiver)
            : base(data, s, roleGiver)
        { }
        #endregion
        #region Override Methods

        /// <summary>
        /// Returning true lets the role's sim leave its current lot, which the lot-hopping in
        /// SimulateRole relies on.
        /// </summary>
        public override bool AllowToGoToOtherLots()
        {
            return true;
        }


        /// <summary>
        /// Matches the callback shape MakeSimGoHome expects; EndRole passes it as both callbacks,
        /// so the sim is disposed whichever one fires.
        /// </summary>
        private void DestroyOnGoHome(Sim s, float x)
        {
            DisposeNPCAnimalCreatedSim();
        }

        /// <summary>
        /// Removes the Sim owned by this NPCAnimal instance from the world and destroys it permanently
        /// </summary>
        private void DisposeNPCAnimalCreatedSim()
        {
            // CreatedSim is null when the description has no instantiated sim, and in that case
            // nothing is faded.
            Sim createdSim = mSim.CreatedSim;

            if (createdSim != null)
            {
                createdSim.FadeOut(false, true); // false = don't ignore selectable, true = destroy permanently
            }
        }

        /// <summary>
        /// Clearing mIsActive first makes a second call do nothing and stops SimulateRole from
        /// choosing new lots while the animal leaves.
        /// </summary>
        protected override void EndRole()
        {
            if (mIsActive)
            {
                mIsActive = false;

                Sim npc = mSim.CreatedSim;
                if (npc != null)
                {
                    // Cancelling the queue first keeps queued wander, check-out or travel
                    // interactions from running ahead of the go-home request.
                    npc.InteractionQueue.CancelAllInteractions();
                    Sim.MakeSimGoHome(npc, false, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), Sim.WalkStyle.AutoSelect, null, DestroyOnGoHome, DestroyOnGoHome);
                }
            }
        }

        public override bool IsSimGood()
        {
            return true;
        }


        /// <summary>
        /// Called with the sim minutes elapsed; does nothing while the role is inactive, while no
        /// sim is created, or while the sim has no current lot.
        /// </summary>
        public override void SimulateRole(float minPassed)
        {
            if (IsActive)
            {
                Sim sim = mSim.CreatedSim;
                if (sim != null
                    && sim.LotCurrent != null)
                {
                    // While a GoToCommunityLot or GoToLot is running, no minutes are counted and
                    // no new lot is chosen, so an animal already travelling is not sent somewhere
                    // else.
                    bool doingLotTravelInteraction = ((sim.CurrentInteraction is GoToCommunityLot)
                                                    || (sim.CurrentInteraction is GoToLot));

                    if (!doingLotTravelInteraction)
                    {
                        mMinInLot += minPassed;
                        // Example: with a drawn stay of 90 minutes and 30-minute ticks, and
                        // mMinInLot counting from 0 on the lot, the third tick gives 90, which is
                        // not greater than 90, and the fourth gives 120, which triggers a new lot.
                        if (mFulfillingLotId == 0 || (mMinInLot > mLengthToStayOnCurrentLot) || sim.LotCurrent.IsWorldLot)
                        {
                            ChooseAndVisitNewRandomLot();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns a non-negative weight for GetRandomLotToVisit; a result of 0 gives the lot no
        /// weight in the random pick.
        /// </summary>
        protected virtual float ScoreLot(Lot lot)
        {
            float score = 1f;

            // Only the first stray-wildlife gnome found on the lot is consulted; if it disallows
            // this animal, the lot scores 0 before any other rule applies.
            IStrayWildlifeGnome[] gnomes = lot.GetObjects<IStrayWildlifeGnome>();
            if (gnomes != null && gnomes.Length > 0)
            {
                if (gnomes[0].DoesGnomeDisallowWildlifeType(mSim))
                {
                    return 0f;
                }
            }

            DateAndTime time;
            // A recent shoo sets the score to 0, and the later multipliers keep it at 0; an
            // expired entry is removed here, so the map only holds lots still inside the waiting
            // period.
            if (Lazy.TryGetValue(mLotsShooedFrom, lot.LotId, out time))
            {
                if (SimClock.ElapsedTime(TimeUnit.Days, time) <= NPCAnimalTuning.ShooedElapsedDaysBeforeReturning)
                {
                    score = 0f;
                }
                else
                {
                    Lazy.RemoveKey(ref mLotsShooedFrom, lot.LotId);
                }
            }

            if (lot.IsResidentialLot)
            {
                score *= NPCAnimalTuning.VisitResidentialLotMultiplier;
            }
            else
            {
                // The preferred weight applies only to non-residential lots; a subtype missing
                // from the list returns -1 and leaves the score unchanged before the commercial
                // multiplier.
                int prefIndex = Array.IndexOf(NPCAnimalTuning.PreferredCommercialLots, lot.CommercialLotSubType);
                if (prefIndex >= 0)
                {
                    score *= NPCAnimalTuning.PreferredCommercialLotWeights[prefIndex];
                }
                score *= NPCAnimalTuning.VisitCommercialLotMultiplier;
            }

            return score;
        }

        /// <summary>
        /// If no lot is returned, the fulfilling lot, stay length and queue are all left as they
        /// were, so SimulateRole tries again on its next tick.
        /// </summary>
        private void ChooseAndVisitNewRandomLot()
        {
            Lot destination = GetRandomLotToVisit();

            if (destination != null)
            {
                UpdateFulfillingLot(destination.LotId);
                // The stay length is drawn fresh for every destination, so two visits to the same
                // lot can last different times.
                mLengthToStayOnCurrentLot = RandomUtil.GetFloat(NPCAnimalTuning.StayOnLotLength[0], NPCAnimalTuning.StayOnLotLength[1]);
                PushGoToLotInteraction(destination);
            }
        }

        /// <summary>
        /// The shoo time is recorded before the new choice is made, so the lot just left already
        /// scores 0 in that same choice; a null lot records nothing but still moves the animal.
        /// </summary>
        public virtual void OnShooed(Lot lotShooedFrom)
        {
            if (lotShooedFrom != null)
            {
                Lazy.Set(ref mLotsShooedFrom, lotShooedFrom.LotId, SimClock.CurrentTime());
            }

            ChooseAndVisitNewRandomLot();
        }

        /// <summary>
        /// Fallback for a failed route: it queues a teleport at non-critical priority to a point on
        /// the destination lot, next to the mailbox when a residential lot has one.
        /// </summary>
        private void TeleportToLot(Lot destination)
        {
            Sim sim = mSim.CreatedSim;
            if (sim != null)
            {
                Terrain.TeleportMeHere interaction = Terrain.TeleportMeHere.Singleton.CreateInstance(Terrain.Singleton, sim, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), true, false) as Terrain.TeleportMeHere;
                Vector3 pos;
                Vector3 fwd = sim.ForwardVector;

                if (destination.IsResidentialLot)
                {
                    Mailbox mb = destination.FindMailbox();
                    if (mb != null)
                    {
                        pos = mb.Position;
                    }
                    else
                    {
                        pos = Services.Service.GetPositionInRandomLot(destination);
                    }
                }
                else
                {
                    pos = Services.Service.GetPositionInRandomLot(destination);
                }

                // Adjusts both the position and the facing in place to a spot near the chosen
                // point, starting from the sim's current forward vector.
                GlobalFunctions.FindGoodLocationNearby(sim, ref pos, ref fwd);

                interaction.SetAndReserveDestination(pos);
                sim.InteractionQueue.Add(interaction);
            }
        }

        /// <summary>
        /// Used when there is no fulfilling lot to teleport to; if no safe location is found,
        /// nothing is cancelled or queued.
        /// </summary>
        private void TeleportToSafeLocation()
        {
            Sim sim = mSim.CreatedSim;

            if (sim != null)
            {
                Vector3 safePosition;
                Vector3 safeForward;
                bool foundSafeLocation = sim.AttemptToFindSafeLocation(false, out safePosition, out safeForward);

                if (foundSafeLocation)
                {
                    // Cancels everything queued and then teleports at critical priority, so the
                    // move is not delayed behind other interactions.
                    sim.InteractionQueue.CancelAllInteractions();
                    Terrain.TeleportMeHere interaction = Terrain.TeleportMeHere.Singleton.CreateInstance(Terrain.Singleton, sim, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), true, false) as Terrain.TeleportMeHere;
                    interaction.SetAndReserveDestination(safePosition);
                    sim.InteractionQueue.Add(interaction);
                }
            }
        }

        /// <summary>
        /// Failure callback for both travel interactions; only a RouteFailed exit leads to a
        /// teleport, and any other failure leaves the animal where it is.
        /// </summary>
        private void OnGoToLotFailed(Sim sim, float x)
        {
            if (sim.HasExitReason(ExitReason.RouteFailed))
            {
                // FulFillingLot reads the id set by UpdateFulfillingLot just before the travel
                // push, so it normally resolves to the lot the animal failed to reach.
                Lot destination = FulFillingLot;
                if (destination != null)
                {
                    TeleportToLot(destination);
                }
                else // if the fulfilling lot is null then try to just place the wildlifer somewhere
                {
                    TeleportToSafeLocation();
                }
            }
        }

        /// <summary>
        /// Community lots use GoToCommunityLot and all others use GoToLot; these are the two types
        /// SimulateRole treats as travel in progress.
        /// </summary>
        private void PushGoToLotInteraction(Lot destination)
        {
            Sim sim = mSim.CreatedSim;
            if (sim != null)
            {
                InteractionInstance interaction = null;

                if (destination.IsCommunityLot)
                {
                    interaction = GoToCommunityLot.Singleton.CreateInstanceWithCallbacks(
                                   destination,
                                   sim,
                                   new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior),
                                   true, false, //autonomous and cancellable
                                   null, null, OnGoToLotFailed //success and at-destination and fail callbacks
                                 );
                }
                else
                {
                    interaction = GoToLot.Singleton.CreateInstanceWithCallbacks(
                                    destination,
                                    sim,
                                    new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior),
                                    true, false, //autonomous and cancellable,
                                    null, null, OnGoToLotFailed //success/at-destination/failed callbacks
                                 );
                }

                if (interaction != null)
                {
                    sim.InteractionQueue.Add(interaction);
                }
            }
        }

        #endregion



        #region IRole Members

        /// <summary>
        /// Always true for this role and its subclasses.
        /// </summary>
        public override bool IsStoryProgressionProtected
        {
            get { return true; }
        }

        #endregion

        #region WatchNPC


        /// <summary>
        /// Attached to the animal's sim by AddNPCAnimalInteractions, so Actor is the Sim doing the
        /// watching and Target is the animal.
        /// </summary>
        public class WatchNPCAnimal : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Sim, WatchNPCAnimal>
            {
                /// <summary>
                /// Offered only while the target's assigned role is an NPCAnimal.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return (target.SimDescription.AssignedRole is NPCAnimal);
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    // The localized name takes the role's tooltip title, localized for the
                    // target's gender, as its single parameter.
                    return LocalizeString(actor.IsFemale, "WatchInteractionName", new object[1] { Localization.LocalizeString(target.IsFemale, target.SimDescription.AssignedRole.TooltipTitleKey, new object[0]) });
                }
            }

            /// <summary>
            /// Loop delta time accumulated since the last line-of-sight check; it is kept per
            /// interaction instance.
            /// </summary>
            private float mTimeSinceLastLOSCheck = 0f;

            protected override bool Run()
            {
                // The role is read again here because it may have changed between Test and Run.
                NPCAnimal assignedRole = Target.SimDescription.AssignedRole as NPCAnimal;
                if (assignedRole == null)
                {
                    return false;
                }

                Sim actor = Actor;
                Sim target = Target;

                float minDistanceWatchRouteAway = assignedRole.NPCAnimalTuning.MinDistanceWatchAnimalRoute;
                float maxDistanceWatchRouteAway = assignedRole.NPCAnimalTuning.MaxDistanceWatchAnimalRoute;

                // Routes the watcher to somewhere between the tuned minimum and maximum distance
                // from the moving target; a failure returns before StandardEntry, so no commodity
                // updates, skill or event follow.
                if (!actor.RouteToDynamicObjectRadius(target, minDistanceWatchRouteAway, maxDistanceWatchRouteAway, null, new Route.RouteOption[1]))
                {
                    return false;
                }

                StandardEntry();

                if (Actor.IsHuman)
                {
                    // Only human watchers have the WildlifeFriend skill element added.
                    Actor.SkillManager.AddElement(SkillNames.WildlifeFriend);
                }

                BeginCommodityUpdates();

                base.EnterStateMachine("WatchNPCAnimal", "Enter", "x");
                AnimateSim("Watch");

                // DoLoop calls WatchLoop repeatedly until an exit reason is set, and its result
                // decides both the commodity outcome and the return value.
                bool success = base.DoLoop(ExitReason.Default, WatchLoop, mCurrentStateMachine);
                EndCommodityUpdates(success);
                AnimateSim("Exit");

                // The watch event is sent whether the loop succeeded or not.
                EventTracker.SendEvent(EventTypeId.kWatchNPCAnimal, Actor, Target);
                StandardExit();

                return success;
            }

            /// <summary>
            /// Per-tick check: it ends the watch if the role is gone, the target is out of range
            /// or, checked periodically, out of sight; otherwise it keeps a thought balloon
            /// showing.
            /// </summary>
            private void WatchLoop(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                NPCAnimal assignedRole = Target.SimDescription.AssignedRole as NPCAnimal;
                if (assignedRole == null)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                    return;
                }

                float maxWatchDist = assignedRole.NPCAnimalTuning.MaxDistanceWatchAnimalRoute;
                // Squared so it can be compared with GetDistanceToObjectSquared without a square
                // root: the default 10 gives 100, so a watcher 11 away (121) stops watching.
                maxWatchDist *= maxWatchDist;

                mTimeSinceLastLOSCheck += loopData.mDeltaTime;

                if (Actor.GetDistanceToObjectSquared(Target) > maxWatchDist)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                    return;
                }
                else if (mTimeSinceLastLOSCheck >= 2f)
                {

                    // Line of sight is tested only once the accumulated delta reaches 2, and the
                    // timer resets after every test, whether or not the target was visible.
                    if (!Actor.CanSeeObject(Target))
                    {
                        Actor.AddExitReason(ExitReason.Finished);
                    }

                    mTimeSinceLastLOSCheck = 0f;
                }

                // A new balloon is shown only when none is current, so balloons do not replace
                // each other mid-display.
                if (Actor.ThoughtBalloonManager.CurrentBalloon == null)
                {
                    if (RandomUtil.RandomChance(assignedRole.NPCAnimalTuning.ThinkAboutNatureChanceWhileWatching))
                    {
                        Actor.ThoughtBalloonManager.ShowBalloon(ThoughtBalloonManager.GetBalloonData("WatchNPCAnimal", Actor));
                    }
                    else
                    {
                        Actor.ThoughtBalloonManager.ShowBalloon(new ThoughtBalloonManager.BalloonData(Target.GetThumbnailKey()));
                    }
                }
            }
        }

        #endregion
        #region NPCAnimalWander
        /// <summary>
        /// Solo interaction the animal runs on itself; the role supplies the walk style and the
        /// roaming path length, and the result of the walk is returned.
        /// </summary>
        private sealed class NPCAnimalWander : Interaction<Sim, Sim>
        {
            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            private sealed class Definition : SoloSimInteractionDefinition<NPCAnimal.NPCAnimalWander>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                NPCAnimal assignedRole = Actor.SimDescription.AssignedRole as NPCAnimal;
                if (assignedRole == null)
                {
                    return false;
                }

                this.BeginCommodityUpdates();
                bool flag;

                // Walk for a bit                           

                base.RequestWalkStyle(assignedRole.GetWanderWalkStyle());

                flag = true;
                // The roaming path starts from the sim's floor position and current facing, with
                // no fixed end point.
                Route r = Actor.CreateRoamingPath(assignedRole.RunAroundPathLengthTuning, null, 0u, 0u, Actor.PositionOnFloor, Vector3.Invalid, Actor.ForwardVector, Vector3.Invalid);
                flag = Actor.DoRoute(r);

                this.EndCommodityUpdates(flag);
                return flag;
            }
        }

        #endregion
        #region NPCAnimalCheckOutObject        

        /// <summary>
        /// Solo interaction that picks a random object on the fulfilling lot and pushes
        /// NPCAnimalCheckOutObjectInternal on it as a continuation.
        /// </summary>
        private sealed class NPCAnimalCheckOutObject : Interaction<Sim, Sim>
        {
            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            private sealed class Definition : SoloSimInteractionDefinition<NPCAnimal.NPCAnimalCheckOutObject>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    NPCAnimal assignedRole = a.SimDescription.AssignedRole as NPCAnimal;
                    // Run depends on FulFillingLot being non-null, which this test ensures before
                    // the interaction is offered.
                    if (assignedRole == null || assignedRole.FulFillingLot == null)
                    {
                        return false;
                    }

                    return (a.LotCurrent != null);
                }
            }

            protected override bool Run()
            {
                Lot lot = (Actor.SimDescription.AssignedRole as NPCAnimal).FulFillingLot;

                // Only objects in room 0 of the fulfilling lot are considered, and objects in an
                // inventory are filtered out below, so an empty room or one holding only inventory
                // items ends the interaction.
                List<GameObject> gameObjectsList = lot.GetObjectsInRoom<GameObject>(0);
                if (gameObjectsList.Count <= 0)
                {
                    return false;
                }

                List<GameObject> lguiObjs = new List<GameObject>();

                foreach (GameObject obj in gameObjectsList)
                {
                    if (!obj.InInventory)
                    {
                        lguiObjs.Add(obj);
                    }
                }

                if (lguiObjs.Count <= 0)
                {
                    return false;
                }

                GameObject checkOutObject = RandomUtil.GetRandomObjectFromList<GameObject>(lguiObjs);

                if (checkOutObject == null)
                {
                    return false;
                }

                // The pushed interaction takes this interaction's priority, autonomy and
                // cancellability.
                NPCAnimalCheckOutObjectInternal internalInteraction = NPCAnimalCheckOutObjectInternal.Singleton.CreateInstance(checkOutObject, Actor,
                    GetPriority(), base.Autonomous, base.CancellableByPlayer) as NPCAnimalCheckOutObjectInternal;

                // push an interaction to check out the object
                if (internalInteraction == null)
                {
                    return false;
                }

                return TryPushAsContinuation(internalInteraction);
            }
        }

        /// <summary>
        /// Routes next to the target object, shows its thumbnail as a thought balloon, and then
        /// waits for a random time while commodities update.
        /// </summary>
        private sealed class NPCAnimalCheckOutObjectInternal : Interaction<Sim, GameObject>
        {   
            /// <summary>
            /// Defaults of 5 and 10 are the bounds passed to RandomUtil.GetFloat, and the result is
            /// the duration given to DoTimedLoop.
            /// </summary>
            [Tunable, TunableComment("Range: positive floats. Minimum and maximum amount of time the npc animal will spend checking out the object")]
            private static float[] kCheckOutObjectTime = { 5f, 10f };

            /// <summary>
            /// Lower bound for the route radius, used when an object's horizontal footprint is
            /// smaller than this.
            /// </summary>
            [Tunable, TunableComment("Range: positive floats. Minimum radial distance for an npc to route to an object.")]
            public static float kCheckOutObjectRouteMinimumDistance = 0.5f;

            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, GameObject, NPCAnimal.NPCAnimalCheckOutObjectInternal>
            {
                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {                    
                    return true;
                }

                protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString(actor.IsFemale, "Gameplay/Actors/Sim/NPCAnimalCheckOutObject:InteractionName", new object[0]);
                }
            }

            protected override bool Run()
            {           
                if (RouteToObject() == false)
                {
                    return false;
                }

                this.ShowThoughtBalloon();
                StandardEntry();
                this.BeginCommodityUpdates();

                float checkOutObjectTime = RandomUtil.GetFloat(kCheckOutObjectTime[0], kCheckOutObjectTime[1]);
                bool success = DoTimedLoop(checkOutObjectTime);
                this.EndCommodityUpdates(success);

                StandardExit();

                return success;
            }

            bool RouteToObject()
            {
                // The horizontal diagonal of the bounding box sets the radius, with height zeroed
                // out: a 1 by 2 footprint gives about 2.24, while a 0.2 by 0.2 one gives about
                // 0.28 and is raised to 0.5.
                Vector3 distance = Target.BoundingBox.max - Target.BoundingBox.min;
                distance.y = 0f;
                float mininmumRouteInRadius = Math.Max(distance.Length(), kCheckOutObjectRouteMinimumDistance);

                Route route = Actor.CreateRoute();
                route.SetOption((Route.RouteOption)65536, true);
                route.SetOption((Route.RouteOption)8388608, true);
                route.SetOption((Route.RouteOption)512, true);

                //restrict room
                int[] rooms = new int[] { Actor.RoomId, 0 };

                //Actually get within a circle radius of min distance

                RoutePlanResult planResult = route.PlanToPointRadialRange(Target.Position, 0f, mininmumRouteInRadius, (RouteDistancePreference)1, (RouteOrientationPreference)1, Target.LotCurrent.LotId, rooms);

                if (!planResult.Succeeded())
                {
                    return false;
                }

                return Actor.DoRoute(route);
            }

            /// <summary>
            /// Shows the target's thumbnail as a thought balloon; it is called before
            /// StandardEntry, once the route has succeeded.
            /// </summary>
            void ShowThoughtBalloon()
            {
                ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.BalloonData(Target.GetThumbnailKey());
                Actor.ThoughtBalloonManager.ShowBalloon(data);
            }
        }

        #endregion

        #region Install NPCAnimal 


        /// <summary>
        /// Base setup runs first; if no sim is created yet, no interactions are added and no lot is
        /// chosen here.
        /// </summary>
        protected override void StartRole()
        {
            base.StartRole();
            Sim sim = mSim.CreatedSim;

            if (sim != null)
            {
                // Add our NPCAnimal interaction to the sim so that other sims can interact with it
                AddNPCAnimalInteractions();

                // Start the NPCAnimal off doing its own thing
                ChooseAndVisitNewRandomLot();
            }
        }

        /// <summary>
        /// Only re-attaches the interactions after a load; no lot is chosen here, so SimulateRole
        /// picks one once its conditions are met.
        /// </summary>
        protected override void RestoreRoleOnLoad()
        {
            // Add our NPCAnimal interaction to the sim so that other sims can interact with it
            AddNPCAnimalInteractions();
        }

        private void AddNPCAnimalInteractions()
        {
            Sim sim = mSim.CreatedSim;

            if (sim != null)
            {
                // Watch is added so other Sims can run it on this animal, while wander and
                // check-out are added as solo interactions the animal runs on itself.
                sim.AddInteraction(WatchNPCAnimal.Singleton, true);
                sim.AddSoloInteraction(NPCAnimalWander.Singleton);
                sim.AddSoloInteraction(NPCAnimalCheckOutObject.Singleton);               
            }
        }

        protected override void SwitchIntoOutfit()
        {
            // Do nothing. For pets we don't want to switch the outfit.
        }

        /// <summary>
        /// Only an exact match with Female picks FemaleUniform, and any other flag value picks
        /// MaleUniform; an empty list returns kInvalidResourceKey instead of a random outfit.
        /// </summary>
        internal static ResourceKey GetNPCAnimalOutfit(CASAgeGenderFlags gender, RoleData data)
        {
            bool wantsFemaleOutfit = gender == CASAgeGenderFlags.Female;

            List<ResourceKey> outfitList = (wantsFemaleOutfit) ? data.FemaleUniform : data.MaleUniform;

            if (outfitList.Count > 0)
            {
                return RandomUtil.GetRandomObjectFromList<ResourceKey>(outfitList);
            }
            else
            {
                return ResourceKey.kInvalidResourceKey;
            }
        }

        /// <summary>
        /// Returns the first pooled description, in list order, that has no created sim and no
        /// assigned role; returns null if the pool list is null or has no such description.
        /// </summary>
        internal static SimDescription GetNPCAnimalDescription(PetPoolType petPoolType)
        {
            List<SimDescription> list = PetPoolManager.GetPetsByType(petPoolType);

            if (list != null)
            {
                foreach (SimDescription sim in list)
                {

                    if (sim.CreatedSim == null)
                    {
                        if (sim.AssignedRole == null)
                        {
                            return sim;
                        }
                    }
                }
            }

            return null;
        }
        #endregion

        #region Misc
        /// <summary>
        /// Resolved through LotManager on every read, so it follows mFulfillingLotId as
        /// UpdateFulfillingLot changes it.
        /// </summary>
        public Lot FulFillingLot
        {
            get
            {
                return LotManager.GetLot(mFulfillingLotId);
            }
        }
        #endregion

        #region Prepmodel only utils

        /// <summary>
        /// Scores every lot into two parallel lists and makes a weighted random pick; for example,
        /// scores of 1.5, 0.5 and 0 give chances of 75%, 25% and none.
        /// </summary>
        private Lot GetRandomLotToVisit()
        {
            float selectedScore = 0;
            List<float> allScores = new List<float>();
            List<Lot> allLots = new List<Lot>();

            foreach (Lot lot in LotManager.AllLotsWithoutCommonExceptions)
            {
                allScores.Add(ScoreLot(lot));
                allLots.Add(lot);
            }

            Lot lotToVisit = RandomUtil.GetWeightedRandomObjectFromList<Lot>(allScores, allLots, out selectedScore);

            return lotToVisit;
        }
        #endregion
    }
}
