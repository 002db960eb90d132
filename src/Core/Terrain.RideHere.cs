/*
 * Terrain interactions for riding a horse to a clicked spot, wandering off, and walking to a spot
 * with followers. RideHere resolves the horse from whichever Sim started it and offers walk, trot
 * or gallop tones based on the horse and the rider's skill. Each tone requests its walk style on
 * the horse, and on the rider when there is one, and re-plans the horse's route if it is already
 * moving. If the mounted route cannot be planned but the actor can reach the point on foot, Run
 * queues a dismount and a GoHere instead. GoHereWith collects followers, routes the actor with
 * them and may start a grouping situation; GetValidFollowers builds and filters the candidate
 * list.
 */
using System;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ChildAndTeenUpdates;

namespace Sims3.Gameplay.Core
{
    public partial class Terrain : GameObject, ICanHaveInvalidObjectId
    {
        public partial class GoHere : TerrainInteraction
        {
            public partial class GoHereTone : Tone
            {
                /// <summary>
                /// Used as the alarm delay in StartGallopEventAlarm, so the kRunAround event fires
                /// 3 sim minutes after the alarm is (re)started, unless StopGallopEventAlarm runs
                /// first.
                /// </summary>
                [Tunable, TunableComment("Time in sim minutes the gallop tone until you are considered galloping and the gallop event is sent to the dreams and promises system.")]
                private static float kTimeInToneUntilConsideredGalloped = 3f;

                /// <summary>
                /// Ends the tone by releasing its walk style and cancelling any pending gallop
                /// alarm. When no other tone takes over and the actor is in the middle of its own
                /// route (no routing parent) and not on a hoverboard, the current route action is
                /// asked to re-plan. That way the rest of the path uses whatever walk style is now
                /// in effect.
                /// </summary>
                public override void End(InteractionInstance interactionInstance, Tone newTone)
                {
                    interactionInstance.UnrequestWalkStyle(mWalkStyle);
                    StopGallopEventAlarm();
                    if (newTone == null)
                    {
                        GoHere goHere = (GoHere)interactionInstance;
                        if (mActor.RoutingComponent.IsRouting && mActor.RoutingComponent.GetCurrentRouteAction() != null && mActor.RoutingComponent.RoutingParent == null && mActor.SimRoutingComponent.CurrentWalkStyle != Sim.WalkStyle.RideHoverboard && mActor.SimRoutingComponent.CurrentWalkStyle != Sim.WalkStyle.RideHoverboard_Wobbly)
                        {
                            // The re-planned route replaces the interaction's stored route, so
                            // later code works with the updated path.
                            goHere.mRoute = mActor.RoutingComponent.GetCurrentRouteAction().OnWalkStyleChange();
                        }
                    }
                }

                /// <summary>
                /// Any earlier alarm is removed first, so at most one gallop alarm is pending per
                /// tone. The alarm type is AlwaysPersisted.
                /// </summary>
                private void StartGallopEventAlarm()
                {
                    StopGallopEventAlarm();
                    mGallopEventAlarmHandle = mActor.AddAlarm(kTimeInToneUntilConsideredGalloped, TimeUnit.Minutes, SendGallopEvent, "Gallop tone event alarm", AlarmType.AlwaysPersisted);
                }

                /// <summary>
                /// Safe to call more than once: resetting the handle to kInvalidHandle makes a
                /// second call do nothing.
                /// </summary>
                public void StopGallopEventAlarm()
                {
                    if (mGallopEventAlarmHandle != AlarmHandle.kInvalidHandle)
                    {
                        mActor.RemoveAlarm(mGallopEventAlarmHandle);
                        mGallopEventAlarmHandle = AlarmHandle.kInvalidHandle;
                    }
                }

                private void SendGallopEvent()
                {
                    // The actor is passed as both sender and target of the kRunAround event.
                    EventTracker.SendEvent(EventTypeId.kRunAround, mActor, mActor);
                }
            }

            public enum DestinationType
            {
                OnTerrain,
                OnRoad,
                OnSeaWater
            }
        }

        /// <summary>
        /// Makes the actor wander using the distance and preference fields, which the code that
        /// creates the instance fills in before it runs.
        /// </summary>
        public class RouteAway : TerrainInteraction, IPushAsContinuationCanFail
        {
            private class Definition : InteractionDefinition<Sim, Terrain, RouteAway>, IUsableWhileOnFire, IUsableDuringFire, IImaginaryFriendAllowedInteractionDefinition
            {
                /// <summary>
                /// No conditions: the interaction is available to any Sim on terrain, including
                /// while on fire or during a fire.
                /// </summary>
                protected override bool Test(Sim s, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_gohere");

            protected bool DestinationIsOnRoad;

            /// <summary>
            /// Minimum wander distance passed to Actor.Wander; stays 0 unless the creator sets it.
            /// </summary>
            public float MinDistance;

            /// <summary>
            /// Maximum wander distance passed to Actor.Wander; stays 0 unless the creator sets it.
            /// </summary>
            public float MaxDistance;

            public bool LimitOutdoors;

            public RouteDistancePreference DistancePreference;

            /// <summary>
            /// Passed to Wander as its last argument, which is true by default.
            /// </summary>
            public bool PlayRouteFail = true;

            public override void Init(ref InteractionInstanceParameters parameters)
            {
                base.Init(ref parameters);
                // Wander picks its own goal, so Destination only records where the actor stood
                // when the instance was initialised.
                Destination = Actor.Position;
            }

            protected override bool Run()
            {
                // The result of Wander is the interaction's success value.
                return Actor.Wander(MinDistance, MaxDistance, LimitOutdoors, DistancePreference, PlayRouteFail);
            }

            public override ThumbnailKey GetIconKey()
            {
                return new ThumbnailKey(new ResourceKey(kIconNameHash, 796721156u, 0u), ThumbnailSize.Medium);
            }
        }

        /// <summary>
        /// Moves a horse and its rider, if any, to a clicked terrain point. The player chooses the
        /// gait through RideHereTone.
        /// </summary>
        public class RideHere : MountedTerrainInteraction
        {
            /// <summary>
            /// One tone per horse gait. Begin and End must use the same horse, rider and style so
            /// that each walk-style request is matched by its release.
            /// </summary>
            public class RideHereTone : Tone
            {
                private Sim mHorse;

                private Sim mRider;

                /// <summary>
                /// Gait this tone applies: PetWalk, PetTrot or PetRun as built by GetTonesForPet.
                /// </summary>
                private Sim.WalkStyle mWalkStyle;

                private RideHereTone()
                {
                }

                /// <summary>
                /// rider may be null when the horse is not being ridden; the walk-style helpers
                /// then change only the horse.
                /// </summary>
                public RideHereTone(Sim horse, Sim rider, Sim.WalkStyle type)
                {
                    mHorse = horse;
                    mRider = rider;
                    mWalkStyle = type;
                }

                public override string Name()
                {
                    // Only the three pet gaits have localized names; any other style shows a fixed
                    // English placeholder.
                    switch (mWalkStyle)
                    {
                        case Sim.WalkStyle.PetWalk:
                            return Localization.LocalizeString("Gameplay/Core/Terrain/GoHere:PetWalk");
                        case Sim.WalkStyle.PetTrot:
                            return Localization.LocalizeString("Gameplay/Core/Terrain/GoHere:PetTrot");
                        case Sim.WalkStyle.PetRun:
                            return Localization.LocalizeString("Gameplay/Core/Terrain/GoHere:PetGallop");
                        default:
                            return "You need to localize any new walkStyle Tone.";
                    }
                }

                public override string Description()
                {
                    // Mirrors Name: localized tooltips exist only for PetWalk, PetTrot and PetRun.
                    switch (mWalkStyle)
                    {
                        case Sim.WalkStyle.PetWalk:
                            return Localization.LocalizeString("Gameplay/Core/Terrain/GoHere:PetWalkTooltip");
                        case Sim.WalkStyle.PetTrot:
                            return Localization.LocalizeString("Gameplay/Core/Terrain/GoHere:PetTrotTooltip");
                        case Sim.WalkStyle.PetRun:
                            return Localization.LocalizeString("Gameplay/Core/Terrain/GoHere:PetGallopTooltip");
                        default:
                            return "You need to localize any new walkStyle Tone descriptions.";
                    }
                }

                /// <summary>
                /// Requests this gait on the horse and rider. If the horse is already following its
                /// own route with a different current style, the route is re-planned so the new
                /// gait applies immediately.
                /// </summary>
                public override void Begin(InteractionInstance interactionInstance)
                {
                    RideHere rideHere = (RideHere)interactionInstance;
                    rideHere.RequestHorseWalkStyle(mHorse, mRider, mWalkStyle);
                    if (mHorse.RoutingComponent.IsRouting && mHorse.RoutingComponent.GetCurrentRouteAction() != null && mHorse.RoutingComponent.RoutingParent == null && mHorse.SimRoutingComponent.CurrentWalkStyle != mWalkStyle)
                    {
                        rideHere.mRoute = mHorse.RoutingComponent.GetCurrentRouteAction().OnWalkStyleChange();
                        // Marks that a tone switch replaced the route during this ride.
                        rideHere.mHasChangedWalkStyle = true;
                    }
                }

                /// <summary>
                /// Releases the gait. Re-planning happens only when no new tone follows, because a
                /// following tone's Begin re-plans on its own.
                /// </summary>
                public override void End(InteractionInstance interactionInstance, Tone newTone)
                {
                    RideHere rideHere = (RideHere)interactionInstance;
                    rideHere.UnrequestHorseWalkStyle(mHorse, mRider, mWalkStyle);
                    if (newTone == null && mHorse.RoutingComponent.IsRouting && mHorse.RoutingComponent.GetCurrentRouteAction() != null && mHorse.RoutingComponent.RoutingParent == null)
                    {
                        rideHere.mRoute = mHorse.RoutingComponent.GetCurrentRouteAction().OnWalkStyleChange();
                    }
                }
            }

            private sealed class Definition : InteractionDefinition<Sim, Terrain, RideHere>
            {
                /// <summary>
                /// True for Singleton; SkipGoHereTestsSingleton passes false to bypass
                /// GoHere.SharedGoHereTests.
                /// </summary>
                private bool mUseGoHereTest = true;

                public Definition()
                {
                }

                public Definition(bool useGoHereTests)
                {
                    mUseGoHereTest = useGoHereTests;
                }

                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Offered only to a Sim that is riding or to a horse that is being ridden.
                    return a.IsInRidingPosture || a.IsInBeingRiddenPosture;
                }

                /// <summary>
                /// Runs the base checks first, then the shared GoHere checks unless this definition
                /// disables them. Any base failure is returned unchanged, keeping its reason.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InteractionTestResult interactionTestResult = base.Test(ref parameters, ref greyedOutTooltipCallback);
                    if (!interactionTestResult.IsPass())
                    {
                        return interactionTestResult;
                    }
                    if (mUseGoHereTest && !GoHere.SharedGoHereTests(ref parameters))
                    {
                        return InteractionTestResult.GenericFail;
                    }
                    return InteractionTestResult.Pass;
                }
            }

            /// <summary>
            /// Default definition; it applies the shared GoHere tests.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Variant for callers that want the ride without the shared GoHere destination checks.
            /// </summary>
            public static readonly InteractionDefinition SkipGoHereTestsSingleton = new Definition(useGoHereTests: false);

            private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_gohere");

            /// <summary>
            /// Route the horse runs. Tone Begin and End can replace it mid-ride with a re-planned
            /// route.
            /// </summary>
            public Route mRoute;

            public bool mHasChangedWalkStyle;

            public Sim mRider;

            /// <summary>
            /// Tones are always built for the horse. When the actor is the rider, the horse is
            /// taken from its riding posture's container, and the tones are set before base.Init
            /// runs. The interaction's priority is then lowered.
            /// </summary>
            public override void Init(ref InteractionInstanceParameters parameters)
            {
                Sim sim = parameters.Actor as Sim;
                if (sim.IsInRidingPosture)
                {
                    sim = sim.Posture.Container as Sim;
                }
                Tone[] tonesForPet = GetTonesForPet(sim);
                SetAvailableTones(tonesForPet);
                base.Init(ref parameters);
                LowerPriority();
            }

            public override ThumbnailKey GetIconKey()
            {
                return new ThumbnailKey(new ResourceKey(kIconNameHash, 796721156u, 0u), ThumbnailSize.Medium);
            }

            /// <summary>
            /// Plans a mounted route to within 2 units of Destination and has the horse run it
            /// under the active tone. If that plan fails but the actor alone can reach Destination,
            /// it queues a dismount plus a GoHere and returns false without riding. Mounted sync
            /// and the tone are cleaned up on every path that gets past StartMountedSync.
            /// </summary>
            protected override bool Run()
            {
                if (!StartMountedSync())
                {
                    return false;
                }
                Sim sim = Actor;
                // When the actor is the rider, its parent is the horse; the horse is the one that
                // routes.
                if (sim.Parent is Sim)
                {
                    sim = sim.Parent as Sim;
                }
                Sim rider = null;
                if (sim.Posture is BeingRiddenPosture)
                {
                    rider = (sim.Posture as BeingRiddenPosture).Container as Sim;
                }
                // AutoSelect is the baseline request; the gait tone activated next adds its own
                // request on top of it.
                RequestHorseWalkStyle(sim, rider, Sim.WalkStyle.AutoSelect);
                ActivateTone();
                mRoute = sim.CreateRoute();
                mRoute.ExecutionFromNonSimTaskIsSafe = true;
                mRoute.SetOption(Route.RouteOption.DoLines, true);
                mRoute.SetOption(Route.RouteOption.AudibleForSims, true);
                mRoute.SetOption(Route.RouteOption.UseCheckpoints, true);
                // Any point from 0 to 2 units around the clicked spot is accepted, with candidate
                // points spaced 0.15 apart.
                RouteDestinations.RadialRangeDestination radialRangeDestination = new RouteDestinations.RadialRangeDestination();
                radialRangeDestination.mCenterPoint = Destination;
                radialRangeDestination.mfMinRadius = 0f;
                radialRangeDestination.mfMaxRadius = 2f;
                radialRangeDestination.mfPreferredSpacing = 0.15f;
                radialRangeDestination.ScoreFunctionWeights[2u] = 1f;
                mRoute.AddDestination(radialRangeDestination);
                mRoute.Plan();
                // Stays true unless the on-foot fallback is queued; it decides whether the mounted
                // route is attempted.
                bool canRoute = true;
                if (!mRoute.PlanResult.Succeeded())
                {
                    // The tone's walk-style requests are released before the fallback interactions
                    // are queued.
                    DeactivateTone();
                    // The plan is made for Actor itself rather than the horse, to test whether the
                    // point is reachable without riding.
                    Route route = Actor.CreateRoute();
                    route.PlanToPoint(Destination);
                    if (route.PlanResult.Succeeded())
                    {
                        // The follow-up GoHere is cancellable by the player and keeps the clicked
                        // spot as an off-road destination.
                        GoHere goHere = GoHere.GetSingleton(Actor, Destination).CreateInstance(Terrain.Singleton, Actor, GetPriority(), false, true) as GoHere;
                        // Passing false marks the clicked spot as not on a road.
                        goHere.SetDestination(Destination, false);
                        Actor.InteractionQueue.AddNext(goHere);
                        // The dismount targets the horse and is queued after the GoHere, both with
                        // AddNext, so the two run ahead of other queued work.
                        Sim.Dismount dismount = Sim.Dismount.Singleton.CreateInstance(sim, Actor, GetPriority(), false, true) as Sim.Dismount;
                        dismount.NextInteraction = this;
                        Actor.InteractionQueue.AddNext(dismount);
                        canRoute = false;
                    }
                }
                // The && short-circuits: once the fallback is queued, DoRoute is never called and
                // Run returns false. If both plans failed, canRoute is still true and DoRoute is
                // attempted with the failed mounted plan.
                bool result = canRoute && sim.DoRoute(mRoute);
                DeactivateTone();
                StopMountedSync();
                return result;
            }

            /// <summary>
            /// Replaces only another RideHere, either directly or through its linked instance, and
            /// only at exactly equal priority. For example, a new ride click at the same priority
            /// replaces the current one, while a GoHere never does.
            /// </summary>
            public override bool ShouldReplace(InteractionInstance interaction)
            {
                bool isRideHere = interaction is RideHere || interaction.LinkedInteractionInstance is RideHere;
                return isRideHere && interaction.GetPriority().CompareTo(GetPriority()) == 0;
            }

            /// <summary>
            /// The horse always gets the requested style. The rider gets the matching riding style
            /// only for PetWalk, PetTrot or PetRun, so AutoSelect or any other style affects the
            /// horse alone.
            /// </summary>
            public void RequestHorseWalkStyle(Sim horse, Sim rider, Sim.WalkStyle walkStyle)
            {
                RequestWalkStyle(horse, walkStyle);
                if (rider != null)
                {
                    switch (walkStyle)
                    {
                        case Sim.WalkStyle.PetWalk:
                            RequestWalkStyle(rider, Sim.WalkStyle.RideHorseWalk);
                            break;
                        case Sim.WalkStyle.PetTrot:
                            RequestWalkStyle(rider, Sim.WalkStyle.RideHorseTrot);
                            break;
                        case Sim.WalkStyle.PetRun:
                            RequestWalkStyle(rider, Sim.WalkStyle.RideHorseRun);
                            break;
                    }
                }
            }

            /// <summary>
            /// Mirror of RequestHorseWalkStyle. It must be called with the same arguments so the
            /// horse's and rider's requests are both released.
            /// </summary>
            public void UnrequestHorseWalkStyle(Sim horse, Sim rider, Sim.WalkStyle walkStyle)
            {
                UnrequestWalkStyle(horse, walkStyle);
                if (rider != null)
                {
                    switch (walkStyle)
                    {
                        case Sim.WalkStyle.PetWalk:
                            UnrequestWalkStyle(rider, Sim.WalkStyle.RideHorseWalk);
                            break;
                        case Sim.WalkStyle.PetTrot:
                            UnrequestWalkStyle(rider, Sim.WalkStyle.RideHorseTrot);
                            break;
                        case Sim.WalkStyle.PetRun:
                            UnrequestWalkStyle(rider, Sim.WalkStyle.RideHorseRun);
                            break;
                    }
                }
            }

            /// <summary>
            /// An unridden horse gets all three gaits with a null rider. A ridden horse always gets
            /// walk, and gets trot and gallop only if it is a unicorn or the rider's riding skill
            /// allows them. For example, a rider whose skill allows trot but not gallop on an
            /// ordinary horse gets walk and trot.
            /// </summary>
            public static Tone[] GetTonesForPet(Sim horse)
            {
                List<Tone> list = new List<Tone>();
                SimDescription simDescription = horse.SimDescription;
                if (!(horse.Posture is BeingRiddenPosture beingRiddenPosture))
                {
                    list.Add(new RideHereTone(horse, null, Sim.WalkStyle.PetWalk));
                    list.Add(new RideHereTone(horse, null, Sim.WalkStyle.PetTrot));
                    list.Add(new RideHereTone(horse, null, Sim.WalkStyle.PetRun));
                    return list.ToArray();
                }
                Sim rider = beingRiddenPosture.Rider;
                list.Add(new RideHereTone(horse, rider, Sim.WalkStyle.PetWalk));
                SimDescription riderDescription = rider.SimDescription;
                if (simDescription.IsUnicorn || RidingSkill.CanHorseBeingRiddenTrot(riderDescription))
                {
                    list.Add(new RideHereTone(horse, rider, Sim.WalkStyle.PetTrot));
                }
                if (simDescription.IsUnicorn || RidingSkill.CanHorseBeingRiddenGallop(riderDescription))
                {
                    list.Add(new RideHereTone(horse, rider, Sim.WalkStyle.PetRun));
                }
                return list.ToArray();
            }
        }

        public partial class GoHereWith : GoHere, ISyncViaGroupId
        {
            [Tunable]
            [TunableComment("The distance from the center of the Sims current lot at which \"Go Here With\" becomes available if the Sim is on a lot.  Otherwise kGoHereWithOffLotAvailableDistance is used.")]
            private static float kGoHereWithOnLotAvailableDistance = 30f;

            [Tunable]
            [TunableComment("The distance from the center of the Sim at which \"Go Here With\" becomes available if the Sim is on the world lot. Otherwise kGoHereWithOnLotAvailableDistance is used.")]
            public static float kGoHereWithOffLotAvailableDistance = 10f;

            /// <summary>
            /// Applied only to candidates on a different lot from the actor. Candidates on the same
            /// lot are kept at any distance.
            /// </summary>
            [Tunable]
            [TunableComment("The max distance from the actor to the target sims to be eligible for Go Here With.")]
            public static float kMaxDistanceForGoHereWith = 20f;

            /// <summary>
            /// Non-household Sims join the candidate list only when the actor's liking for them is
            /// above this value, per GetRelationshipsWithLikingAbove.
            /// </summary>
            [TunableComment("The minimum amount of liking you can have to do GoHereWith with someone not in your family.")]
            [Tunable]
            public static float kLikingValueToBeEligibleForGoHereWith = 20f;

            /// <summary>
            /// GoHereDefinition supplies the tests and naming for the group version of GoHere.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new GoHereDefinition();

            private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_goheregroup");

            /// <summary>
            /// If the actor is in a grouping situation with participants, the followers are those
            /// participants minus the actor, and the player's selection is ignored. Otherwise the
            /// selected objects are used, and a null selection gives an empty list.
            /// </summary>
            public static List<Sim> GetFollowersFromSelectedObjects(Sim actor, List<object> selectedObjects)
            {
                List<Sim> list = new List<Sim>();
                GroupingSituation situationOfType = actor.GetSituationOfType<GroupingSituation>();
                if (situationOfType == null || situationOfType.Participants == null)
                {
                    list = new List<Sim>();
                    if (selectedObjects != null)
                    {
                        foreach (object selectedObject in selectedObjects)
                        {
                            list.Add(selectedObject as Sim);
                        }
                        return list;
                    }
                    return list;
                }
                list = new List<Sim>(situationOfType.Participants);
                list.Remove(actor);
                return list;
            }

            public override ThumbnailKey GetIconKey()
            {
                return new ThumbnailKey(new ResourceKey(kIconNameHash, 796721156u, 0u), ThumbnailSize.Medium);
            }

            public override bool ShouldReplace(InteractionInstance interaction)
            {
                // Always false, so an incoming interaction never replaces a GoHereWith through
                // this check.
                return false;
            }

            /// <summary>
            /// Plans the same 0 to 2 unit radial destination as RideHere, then routes the actor
            /// with its followers using no special failure behavior. Only after a successful route,
            /// and only if the family has no grouping situation and every pair allows one, is a new
            /// grouping situation started with those followers.
            /// </summary>
            protected override bool RouteActorToDestination()
            {
                List<Sim> followersFromSelectedObjects = GetFollowersFromSelectedObjects(Actor, SelectedObjects);
                Route route = Actor.CreateRoute();
                SetSpecialRouteOptions(route);
                RouteDestinations.RadialRangeDestination radialRangeDestination = new RouteDestinations.RadialRangeDestination();
                radialRangeDestination.mCenterPoint = Destination;
                radialRangeDestination.mfMinRadius = 0f;
                radialRangeDestination.mfMaxRadius = 2f;
                radialRangeDestination.mfPreferredSpacing = 0.15f;
                radialRangeDestination.ScoreFunctionWeights[2u] = 1f;
                route.AddDestination(radialRangeDestination);
                route.Plan();
                bool routed = Actor.SimRoutingComponent.DoRouteWithFollowers(route, followersFromSelectedObjects, GoHereWithSituation.OnFailBehavior.None, Vector3.Invalid);
                if (routed && !GroupingSituation.DoesGroupingSituationExistForFamily(Actor) && AllowGroupingSituation(followersFromSelectedObjects))
                {
                    GroupingSituation.StartGroupingSitatuationWithFollowers(Actor, followersFromSelectedObjects);
                }
                return routed;
            }

            /// <summary>
            /// Pets never start one. Otherwise every pair of Sims is checked once, with the leader
            /// as the first Sim of the pair. For followers A, B, C the checks are actor against A,
            /// B and C, then C against A and B, then B against A. Any failing pair returns false,
            /// and an empty follower list returns true.
            /// </summary>
            private bool AllowGroupingSituation(List<Sim> followers)
            {
                if (Actor.IsPet)
                {
                    return false;
                }
                List<Sim> list = new List<Sim>(followers);
                Sim actor = Actor;
                while (list.Count > 0)
                {
                    foreach (Sim item in list)
                    {
                        if (!GroupingSituation.CanStartGroupingSituation(actor, item))
                        {
                            return false;
                        }
                    }
                    // The last follower becomes the next leader and is removed, so the list
                    // shrinks by one each pass and the loop ends.
                    actor = list[list.Count - 1];
                    list.RemoveAt(list.Count - 1);
                }
                return true;
            }

            /// <summary>
            /// Default overload: allows toddlers and babies.
            /// </summary>
            public static List<Sim> GetValidFollowers(IActor actor)
            {
                return GetValidFollowers(actor, bAllowToddlersAndBabies: true);
            }

            public static List<Sim> GetValidFollowers(IActor actor, bool bAllowToddlersAndBabies)
            {
                return GetValidFollowers(actor, CASAGSAvailabilityFlags.None, bAllowToddlersAndBabies);
            }

            /// <summary>
            /// Forwards with carry posture allowed and the bots named in the last flag allowed.
            /// </summary>
            public static List<Sim> GetValidFollowers(IActor actor, CASAGSAvailabilityFlags disallowedSpecies, bool bAllowToddlersAndBabies)
            {
                return GetValidFollowers(actor, disallowedSpecies, bAllowToddlersAndBabies, disallowCarryPosture: false, bAllowEP11Bots: true);
            }

            /// <summary>
            /// Builds candidates from the actor's household, Sims liked above the threshold, and
            /// guests of the actor's holographic projection situation, skipping duplicates. It then
            /// filters the list in place. The result can be empty.
            /// </summary>
            public static List<Sim> GetValidFollowers(IActor actor, CASAGSAvailabilityFlags disallowedSpecies, bool bAllowToddlersAndBabies, bool disallowCarryPosture, bool bAllowEP11Bots)
            {
                List<Sim> list = new List<Sim>(actor.Household.AllActors);
                foreach (Sim item in actor.SocialComponent.GetRelationshipsWithLikingAbove(kLikingValueToBeEligibleForGoHereWith))
                {
                    if (!list.Contains(item))
                    {
                        list.Add(item);
                    }
                }
                if (actor is Sim sim)
                {
                    HolographicProjectionSituation holographicProjectionSituation = HolographicProjectionSituation.TryGetHolographicProjectionSituation(sim);
                    if (holographicProjectionSituation != null)
                    {
                        foreach (Sim guest in holographicProjectionSituation.Guests)
                        {
                            if (!list.Contains(guest))
                            {
                                list.Add(guest);
                            }
                        }
                    }
                }
                // i advances only when a candidate is kept, because RemoveAt shifts the next
                // candidate into slot i.
                for (int i = 0; i < list.Count; )
                {
                    Sim candidate = list[i];
                    // A candidate is dropped if it is the actor, is carrying a child when that is
                    // disallowed, or is in a rabbit hole. It is also dropped if it is on another
                    // lot beyond the max distance, is a toddler or younger when those are
                    // disallowed, or is such a bot when those are disallowed. Further reasons are
                    // being a service Sim, holding a role meant only for user direction, already
                    // being in a grouping situation, being a non-real imaginary friend, being
                    // grounded, or matching the disallowed species flags.
                    if (candidate == actor || (disallowCarryPosture && candidate.Posture is CarryingChildPosture) || candidate.SimInRabbitHolePosture || (candidate.LotCurrent != actor.LotCurrent && actor.GetDistanceToObject(candidate) > kMaxDistanceForGoHereWith) || (!bAllowToddlersAndBabies && candidate.SimDescription.ToddlerOrBelow) || (!bAllowEP11Bots && candidate.SimDescription.IsEP11Bot) || candidate.Service != null || (candidate.SimDescription.HasActiveRole && candidate.SimDescription.AssignedRole.TestForUserDirectedOnly()) || candidate.IsInGroupingSituation() || (OccultImaginaryFriend.TryGetOccultFromSim(candidate, out var occultIF) && !occultIF.IsReal) || Punishment.IsSimGrounded(candidate) || (disallowedSpecies != CASAGSAvailabilityFlags.None && candidate.SimDescription.HasSameCASAGSFlags(disallowedSpecies)))
                    {
                        list.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }
                return list;
            }

            protected partial class BaseInteractionDefinition<TInteraction> : InteractionDefinition<Sim, Terrain, TInteraction> where TInteraction : InteractionInstance, new()
            {
                /// <summary>
                /// Inside a group or date situation the name comes from GroupingSituation by the
                /// actor's gender. A date takes precedence over a pack, and a pack over a plain
                /// group; outside those situations the base name is used.
                /// </summary>
                protected override string GetInteractionName(Sim actor, Terrain target, InteractionObjectPair iop)
                {
                    bool isDate = false;
                    bool isPack = false;
                    string stringIndex = string.Empty;
                    // Called only to fill isPack; its return value is not needed because the
                    // group-or-date check below decides whether a special name is used.
                    actor.IsInGroupOrPackSituation(out isPack);
                    if (actor.IsInGroupOrDateSituation(out isDate))
                    {
                        if (isDate)
                        {
                            stringIndex = "GoHereWithDate";
                        }
                        else if (isPack)
                        {
                            stringIndex = "GoHereWithPack";
                        }
                        else
                        {
                            stringIndex = "GoHereWithGroup";
                        }
                        return GroupingSituation.LocalizeString(actor.IsFemale, stringIndex);
                    }
                    return base.GetInteractionName(actor, target, iop);
                }

                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                /// <summary>
                /// The base result is returned as is if it is not Pass. Otherwise GoWithTest
                /// decides, and a Pass is turned into a failure with the grounded tooltip when the
                /// actor has the Grounded buff.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InteractionTestResult interactionTestResult = base.Test(ref parameters, ref greyedOutTooltipCallback);
                    if (interactionTestResult != InteractionTestResult.Pass)
                    {
                        return interactionTestResult;
                    }
                    interactionTestResult = GoWithTest(ref parameters, ref greyedOutTooltipCallback);
                    if (interactionTestResult == InteractionTestResult.Pass && (parameters.Actor as Sim).BuffManager.HasElement(BuffNames.Grounded))
                    {
                        interactionTestResult = InteractionTestResult.GenericFail;
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(GoHere.LocalizeString("GroundedGoHereWithTooltip"));
                    }
                    return interactionTestResult;
                }
            }
        }
    }
}
