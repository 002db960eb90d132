/*
 * Defines debug and test interactions that a player can start by clicking the terrain. Most
 * classes pair an interaction with a nested Definition and expose it as a static Singleton. Each
 * Definition supplies the menu name and a Test, and most of those Tests return true. Run then
 * reads the clicked point or lot id from Hit and calls into another game system: routing, the
 * camera, carpools, lot visibility, street parking, land connectivity, lot cleanup, meteors, sound
 * arrays, NPC visits or gig scheduling. The classes share no state with each other; only
 * DisplayStreetParking keeps one static flag across runs.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.DynamicChallenges;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Core
{
    public partial class Terrain : GameObject, ICanHaveInvalidObjectId
    {
        #region Debug Interactions
        private partial class DEBUG_RouteDistPref : Interaction<Sim, Terrain>
        {

            private sealed partial class Definition : InteractionDefinition<Sim, Terrain, DEBUG_RouteDistPref>
            {
                /// <summary>
                /// The test never filters, so this entry is offered for any sim on any terrain
                /// target.
                /// </summary>
                protected override bool Test(Sim a, Terrain target, bool isAutonomous,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Builds a submenu with one entry per walk style, then routes the actor to the clicked
        /// spot using the chosen style.
        /// </summary>
        private sealed class GoHereInStyle : TerrainInteraction
        {
            #region Singleton
            /// <summary>
            /// The singleton is built with the parameterless constructor, so its style is the
            /// enum's default value; the entries the player actually sees come from
            /// AddInteractions.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Terrain, GoHereInStyle>
            {
                /// <summary>
                /// Holds the style that Run applies; each menu entry gets its own Definition
                /// instance carrying one style.
                /// </summary>
                private Sim.WalkStyle mSelectedWalkStyle;

                public Sim.WalkStyle SelectedWalkStyle
                {
                    get { return mSelectedWalkStyle; }
                }

                public Definition() { }

                /// <summary>
                /// Used only by AddInteractions to stamp a Definition with a single walk style.
                /// </summary>
                private Definition(Sim.WalkStyle walkStyle)
                {
                    mSelectedWalkStyle = walkStyle;
                }

                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                /// <summary>
                /// The entry label is the enum member name, so each submenu item reads as its walk
                /// style.
                /// </summary>
                public override string GetInteractionName(ref InteractionInstanceParameters parameters)
                {
                    return mSelectedWalkStyle.ToString();
                }

                /// <summary>
                /// Groups every per-style entry under one debug submenu instead of listing them at
                /// the top level.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { "Debug: Go Here in Style..." };
                }

                /// <summary>
                /// Iterates every value of Sim.WalkStyle and adds a pair that targets the same
                /// terrain, so the submenu length equals the enum's member count.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Terrain target, List<InteractionObjectPair> results)
                {
                    foreach (Sim.WalkStyle walkStyle in Enum.GetValues(typeof(Sim.WalkStyle)))
                    {
                        results.Add(new InteractionObjectPair(new Definition(walkStyle), target));
                    }
                }
            }
            #endregion
            /// <summary>
            /// The style is requested before the route is planned, so the walk that follows already
            /// uses it.
            /// </summary>
            protected override bool Run()
            {
                // The cast works because every pair this class offers is built from its own
                // Definition type.
                RequestWalkStyle((InteractionDefinition as Definition).SelectedWalkStyle);

                Route route = Actor.CreateRoute();
                // Destination comes from the TerrainInteraction base and is the clicked point.
                route.PlanToPoint(Destination);

                // The interaction succeeds or fails with the route; a route that cannot be
                // completed makes Run return false.
                return Actor.DoRoute(route);
            }
        }

        /// <summary>
        /// Shakes the camera once, with no dependence on the actor or the clicked target.
        /// </summary>
        private class DEBUG_CameraShake : InteractionGameObjectHit<Sim, Terrain>
        {
            #region Singleton
            public static readonly InteractionDefinition Singleton = new Definition();
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, GameObject, DEBUG_CameraShake>
            {
                protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair iop)
                {
                    return "DEBUG_CameraShake";
                }

                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
            #endregion
            protected override bool Run()
            {
                CameraController.Shake();
                return true;
            }
        }

        /// <summary>
        /// Schedules a debug carpool for the active sim's work or school, regardless of where the
        /// player clicked.
        /// </summary>
        private class DEBUG_Carpool : InteractionGameObjectHit<Sim, Terrain>
        {
            #region Singleton
            public static readonly InteractionDefinition Singleton = new Definition();
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, GameObject, DEBUG_Carpool>
            {
                protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair iop)
                {
                    return "DEBUG_CarpoolToWork";
                }

                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
            #endregion
            protected override bool Run()
            {
                // Reads the globally active sim rather than this interaction's Actor, so the
                // result does not depend on which sim ran it.
                Sim playerSim = Sim.ActiveActor;
                if (playerSim != null)
                {
                    // A career takes precedence: the school carpool is scheduled only when the sim
                    // has no career occupation.
                    if (playerSim.OccupationAsCareer != null)
                    {
                        playerSim.OccupationAsCareer.ScheduleCarpoolDebug();
                    }
                    else if (playerSim.School != null)
                    {
                        playerSim.School.ScheduleCarpoolDebug();
                    }
                }
                // Always reports success, even when the sim has neither a career nor a school and
                // nothing is scheduled.
                return true;
            }
        }

        /// <summary>
        /// Spawns five one-shot carpools with different vehicle models between the active sim's
        /// current lot and the clicked lot, so several car types can be viewed at once.
        /// </summary>
        private class DEBUG_Carpools : InteractionGameObjectHit<Sim, Terrain>
        {
            #region Singleton
            public static readonly InteractionDefinition Singleton = new Definition();
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, GameObject, DEBUG_Carpools>
            {
                protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair iop)
                {
                    return "DEBUG_Carpools";
                }

                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
            #endregion
            protected override bool Run()
            {
                // The clicked object's id is looked up as a lot id; a click that does not resolve
                // to a lot leaves startLot null and nothing is created.
                Lot startLot = LotManager.GetLot(this.Hit.mId);

                // Both an active sim and a clicked lot are needed, and the active sim must also be
                // on a lot.
                if ((Sim.ActiveActor != null) && (startLot != null))
                {
                    Lot travelLot = Sim.ActiveActor.LotCurrent;

                    if (travelLot != null)
                    {
                        // One tuning object is shared by all five carpools, so they share the same
                        // drop-off time.
                        CarpoolManager.CarpoolTuning tun = new CarpoolManager.CarpoolTuning();
                        // The drop-off is set to the next whole hour after the current hour; for
                        // example, at 14:40 Hour is 14 and TimeOfDropOff becomes 15.0.
                        tun.TimeOfDropOff = SimClock.CurrentTime().Hour + 1.0f;

                        // Each call passes the same rider delegate, tuning, lots and tag; only the
                        // vehicle model changes between the five calls.
                        CarpoolManager.CarpoolData.CreateOneShotCarpool(
                            CarNpcManager.NpcCars.CarUsed2, new RiderListDelegate(MyRiderListDelegate),
                            tun, travelLot, startLot, null, "DEBUG_Carpools");

                        CarpoolManager.CarpoolData.CreateOneShotCarpool(
                            CarNpcManager.NpcCars.CarBusSchool, new RiderListDelegate(MyRiderListDelegate),
                            tun, travelLot, startLot, null, "DEBUG_Carpools");                      
                       
                        CarpoolManager.CarpoolData.CreateOneShotCarpool(
                            CarNpcManager.NpcCars.CarVan4door, new RiderListDelegate(MyRiderListDelegate),
                            tun, travelLot, startLot, null, "DEBUG_Carpools");

                        CarpoolManager.CarpoolData.CreateOneShotCarpool(
                            CarNpcManager.NpcCars.Limo, new RiderListDelegate(MyRiderListDelegate),
                            tun, travelLot, startLot, null, "DEBUG_Carpools");

                        CarpoolManager.CarpoolData.CreateOneShotCarpool(
                            CarNpcManager.NpcCars.CarExpensive2, new RiderListDelegate(MyRiderListDelegate),
                            tun, travelLot, startLot, null, "DEBUG_Carpools");
                    }
                }

                return true;
            }

            /// <summary>
            /// Supplies riders for every carpool above and ignores its three parameters: it returns
            /// every sim currently on the active sim's lot.
            /// </summary>
            private List<Sim> MyRiderListDelegate(Lot startLot, Lot destLot, bool bCheckCurrentLot)
            {
                Lot currentLot = Sim.ActiveActor.LotCurrent;

                if (currentLot != null)
                {
                    // A new list is returned on each call, so no carpool shares or changes
                    // another's rider list.
                    return new List<Sim>(currentLot.GetSims());
                }

                // When the active sim is on no lot, the carpool gets an empty rider list instead
                // of null.
                return new List<Sim>(); 
            }
        }

        /// <summary>
        /// Hides the clicked lot; a click that does not resolve to a lot leaves it unchanged and
        /// still returns true.
        /// </summary>
        private class DEBUG_LotVisibilityOff : InteractionGameObjectHit<Sim, Terrain>
        {
            #region Singleton
            public static readonly InteractionDefinition Singleton = new Definition();
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, GameObject, DEBUG_LotVisibilityOff>
            {
                protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair iop)
                {
                    return "DEBUG_LotVisibilityOff";
                }

                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
            #endregion
            protected override bool Run()
            {
                Lot lot = LotManager.GetLot(Hit.mId);

                if (lot != null)
                {
                    // The first argument is the visibility state; the second is passed as false
                    // here and by the matching On interaction.
                    lot.SetVisibility(false, false);
                }

                return true;
            }
        }

        /// <summary>
        /// Counterpart to the Off interaction: makes the clicked lot visible again with the same
        /// second argument.
        /// </summary>
        private class DEBUG_LotVisibilityOn : InteractionGameObjectHit<Sim, Terrain>
        {
            #region Singleton
            public static readonly InteractionDefinition Singleton = new Definition();
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, GameObject, DEBUG_LotVisibilityOn>
            {
                protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair iop)
                {
                    return "DEBUG_LotVisibilityOn";
                }

                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
            #endregion
            protected override bool Run()
            {
                Lot lot = LotManager.GetLot(Hit.mId);

                if (lot != null)
                {
                    lot.SetVisibility(true, false);
                }

                return true;
            }
        }

        /// <summary>
        /// Draws the street-parking debug overlay for the clicked lot, optionally rebuilding its
        /// StreetParking first.
        /// </summary>
        private class DisplayStreetParking : InteractionGameObjectHit<Sim, Terrain>
        {
            #region Singleton
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Terrain, DisplayStreetParking>
            {
                protected override string GetInteractionName(Sim a, Terrain target, InteractionObjectPair iop)
                {
                    return "DEBUG: Display Street Parking";
                }

                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
            #endregion

            /// <summary>
            /// Static, so its value is shared by every run of this interaction; while false, Run
            /// only draws existing street parking and never creates any.
            /// </summary>
            private static bool sCreate = false;

            protected override bool Run()
            {
	            Lot lot = LotManager.GetLot(Hit.mId);
	            // Returning false here marks the interaction as failed when the click does not
	            // resolve to a lot.
	            if (lot == null)
	            {
		            return false;
	            }

                if (sCreate)
                {
	                Vector3 position;
	                // The position falls back in order: the lot's main entrance, then its first
	                // entry point, then the lot's own position.
	                if (!World.GetLotMainEntranceLocation(Hit.mId, out position))
	                {
		                Vector3[] entryPoints = lot.LotEntryPnts;
		                // An empty entry-point array falls through to the lot position, so
		                // position is always assigned before use.
		                if (entryPoints.Length > 0)
		                {
			                position = entryPoints[0];
		                }
		                else
		                {
			                position = lot.Position;
		                }
	                }

                    // Replaces whatever street parking the lot had with a new one at the chosen
                    // position.
                    lot.StreetParking = new StreetParking(position);
                }

                // Nothing is drawn for a lot that has no street parking and was not rebuilt above.
                if (lot.StreetParking != null)
                {
                    lot.StreetParking.DebugDrawTimed();
                }

                return true;
            }
        }

        private class DEBUG_ArePointsConnectedByLand : InteractionGameObjectHit<Sim, Terrain>
        {
            #region Singleton
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Terrain, DEBUG_ArePointsConnectedByLand>
            {
                protected override string GetInteractionName(Sim a, Terrain target, InteractionObjectPair iop)
                {
                    return "DEBUG: Are points connected by land?";
                }

                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
            #endregion

            protected override bool Run()
            {
                // Compares the clicked point with the actor's current position, not with any lot.
                bool connectedByLand = Terrain.ArePointsConnectedByLand(Hit.mPoint, Actor.Position);

                // Shows the YES or NO answer as a debug-style notification rather than in a log.
                StyledNotification.Format format = new StyledNotification.Format("Points connected by land? " + (connectedByLand ? "YES" : "NO"),
                    StyledNotification.NotificationStyle.kDebugAlert);
                StyledNotification.Show(format);

                return true;
            }
        }

        /// <summary>
        /// Runs the lot's magical cleanup on the lot under the clicked point.
        /// </summary>
        private sealed class DEBUGRunLotMagicalCleanUp : InteractionGameObjectHit<Sim, Terrain>
        {
            #region Singleton
            public static readonly InteractionDefinition Singleton = new Definition();
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Terrain, DEBUGRunLotMagicalCleanUp>
            {
                protected override string GetInteractionName(Sim a, Terrain target, InteractionObjectPair interaction)
                {
                    return "DEBUG: Run Lot Magical CleanUp";
                }

                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
            #endregion
            protected override bool Run()
            {
                // Looks the lot up by world position, unlike the visibility interactions, which
                // look it up by the hit object's id.
                Lot lot = LotManager.GetLotAtPoint(Hit.mPoint);
                if (lot != null)
                {
                    // The flag passed to MagicallyCleanUp is always true in this interaction.
                    lot.MagicallyCleanUp(true);
                }
                return true;
            }
        }

        /// <summary>
        /// Starts a meteor event at the clicked point; it is an immediate, actorless interaction,
        /// so no sim has to walk anywhere.
        /// </summary>
        public class TriggerMeteor : ImmediateInteractionGameObjectHit<Sim, Terrain>
        {
            #region Singleton
            public static readonly InteractionDefinition Singleton = new Definition();
            [DoesntRequireTuning]
            private class Definition : ActorlessInteractionDefinition<Sim, Terrain, TriggerMeteor>
            {
                protected override string GetInteractionName(Sim a, Terrain target, InteractionObjectPair interaction)
                {
                    return Localization.LocalizeString("Gameplay/Core/Terrain:DebugTriggerMeteor", new object[0]);
                }

                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // The entry appears only when GameUtils.IsInstalled reports
                    // ProductVersion.EP3.
                    return GameUtils.IsInstalled(ProductVersion.EP3);
                }
            }
            #endregion
            protected override bool Run()
            {
                Meteor.TriggerMeteorEvent(Hit.mPoint);
                return true;
            }
        }

        /// <summary>
        /// Starts a meteor shower event centred on the clicked point, as an immediate, actorless
        /// interaction.
        /// </summary>
        public class TriggerMeteorShower : ImmediateInteractionGameObjectHit<Sim, Terrain>
        {
            #region Singleton
            public static readonly InteractionDefinition Singleton = new Definition();
            [DoesntRequireTuning]
            private class Definition : ActorlessInteractionDefinition<Sim, Terrain, TriggerMeteorShower>
            {
                protected override string GetInteractionName(Sim a, Terrain target, InteractionObjectPair interaction)
                {
                    return Localization.LocalizeString("Gameplay/Core/Terrain:DebugTriggerMeteor", new object[0]);
                }

                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // The entry appears only when GameUtils.IsInstalled reports
                    // ProductVersion.EP11.
                    return GameUtils.IsInstalled(ProductVersion.EP11);
                }
            }
            #endregion
            protected override bool Run()
            {
                MeteorShower.TriggerMeteorShowerEvent(Hit.mPoint);
                return true;
            }
        }

        /// <summary>
        /// Creates two objects at the clicked spot and plays a two-part sound array, one sound
        /// attached to each object.
        /// </summary>
        private sealed class SoundArrayTest : ImmediateInteractionGameObjectHit<IActor, IGameObject>
        {
            #region Singleton
            public static readonly InteractionDefinition Singleton = new Definition();
            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<IActor, IGameObject, SoundArrayTest>
            {
                protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
                {
                    return "SoundArrayTest";
                }

                protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
            #endregion
            protected override bool Run()
            {
                // The first object is created at the clicked point and is passed that same point
                // as its last argument.
                IGameObject bassObject = GlobalFunctions.CreateObject("musicalInstrumentGuitar", Hit.mPoint, 0, Hit.mPoint);
                // The second object is offset by half a unit on both the x and z axes, so the two
                // sounds play from separate positions.
                Vector3 vector = (Hit.mPoint + new Vector3(0.5f, 0, 0.5f));
                IGameObject drumObject = GlobalFunctions.CreateObject("musicalInstrumentGuitar", vector, 0, Hit.mPoint);
                // Array order pairs each sound name with the object whose id is written into the
                // same slot.
                SoundSpec[] arraySpec = new SoundSpec[2] { new SoundSpec(), new SoundSpec() };
                arraySpec[0].Name = "band_bass_jam_break_a";
                arraySpec[0].ObjectId = bassObject.ObjectId.Value;
                arraySpec[1].Name = "band_drums_jam_break_a";
                arraySpec[1].ObjectId = drumObject.ObjectId.Value;
                // The array starts playing as soon as it is built; Run keeps no reference to it or
                // to the created objects.
                SoundArray array = new SoundArray("TestArray", arraySpec);
                array.Start();
                return true;
            }
        }

        /// <summary>
        /// Picks a random household that is not the active one and queues one of its at-home sims
        /// to visit the clicked lot.
        /// </summary>
        private sealed class PushRandomNpcToVisitLot : ImmediateInteractionGameObjectHit<IActor, IGameObject>
        {
            #region Singleton
            public static readonly InteractionDefinition Singleton = new Definition();
            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<IActor, IGameObject, PushRandomNpcToVisitLot>
            {
                protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
                {
                    return Localization.LocalizeString("Gameplay/Core/Terrain:DebugPushRandomNpcToVisitLot", new object[0]);
                }

                /// <summary>
                /// Filters the menu by the clicked point before the base test runs: points with no
                /// lot, or on the world lot, are rejected.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    Lot lot = LotManager.GetLotAtPoint(parameters.Hit.mPoint);

                    if (lot == null)
                    {
                        return InteractionTestResult.Def_TestFailed;
                    }

                    // The world lot is excluded, so the entry appears only over a real residential
                    // or community lot.
                    if (lot.IsWorldLot)
                    {
                        return InteractionTestResult.Def_TestFailed;
                    }

                    // Only clicks that pass both lot checks go on to the base test, which in turn
                    // calls the override below.
                    return base.Test(ref parameters, ref greyedOutTooltipCallback);
                }

                protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
            #endregion
            protected override bool Run()
            {
                // Run dereferences the lot without a null check and so depends on the Test above
                // having already rejected points with no lot.
                Lot lot = LotManager.GetLotAtPoint(Hit.mPoint);

                // Shuffles a copy of the household list, which leaves the global list in its
                // original order while randomizing which household is tried first.
                List<Household> allHouseHolds = new List<Household>(Household.sHouseholdList);
                RandomUtil.RandomizeListOfObjects(allHouseHolds);

                foreach (Household houseHold in allHouseHolds)
                {
                    // Only households that are not active and have a home lot are considered.
                    if (!houseHold.IsActive)
                    {
                        if (houseHold.LotHome != null)
                        {
                            foreach (Sim sim in houseHold.Sims)
                            {
                                // The first sim that is at home in the first qualifying household
                                // is chosen; the remaining households are never examined.
                                if (sim.IsAtHome)
                                {
                                    InteractionDefinition interaction;

                                    // Community lots get the community-visit interaction and all
                                    // other lots the ordinary visit interaction.
                                    if (lot.IsCommunityLot)
                                    {
                                        interaction = VisitCommunityLot.Singleton;
                                    }
                                    else
                                    {
                                        interaction = VisitLot.Singleton;
                                    }

                                    // The visit is created at critical NPC priority and queued to
                                    // run next, ahead of anything else the sim was going to do.
                                    InteractionInstance instance = interaction.CreateInstance(
                                        lot, sim, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), true, false);
                                    sim.InteractionQueue.AddNext(instance);
                                    // Stops after a single sim, so each run sends at most one
                                    // visitor.
                                    return true;
                                }
                            }
                        }
                    }
                }

                // False means no non-active household had an at-home sim to send.
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Schedules a performance-career gig for the selected sim at the clicked lot, starting
        /// shortly after the current time.
        /// </summary>
        public class ScheduleGigTonight : ImmediateInteractionGameObjectHit<IActor, IGameObject>
        {
            #region Singleton
            public static readonly InteractionDefinition Singleton = new Definition();
            [DoesntRequireTuning]
            private class Definition : ActorlessInteractionDefinition<IActor, IGameObject, ScheduleGigTonight>
            {
                protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
                {
                    return "DEBUG: Schedule Gig Tonight";
                }

                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Only ground hits of type GroundFineLevel pass; any other kind of click fails
                    // before the base test runs.
                    if(parameters.Hit.mType != GameObjectHitType.GroundFineLevel)
                    {
                        return InteractionTestResult.GenericFail;
                    }

                    return base.Test (ref parameters, ref greyedOutTooltipCallback);
                }

                protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
            #endregion
            protected override bool Run()
            {
                // When the click is on no lot, or the selected sim has no performance career, Run
                // does nothing and still returns true.
                Lot lot = LotManager.GetLotAtPoint(this.Hit.mPoint);

                if (lot != null)
                {
                    if(PlumbBob.SelectedActor != null && PlumbBob.SelectedActor.OccupationAsPerformanceCareer != null)
                    {
                        bool success = false;

                        PerformanceCareer career = PlumbBob.SelectedActor.OccupationAsPerformanceCareer;
                       
                        // get the job id associated to the lot sub type.
                        CommercialLotSubType lotSubType = LotManager.GetLot(lot.LotId).CommercialLotSubType;
                        // GigPark is the fallback job when no job in the career lists the lot's
                        // commercial sub type.
                        JobId jobId = JobId.GigPark;
                        // Scans every job in the career's static data for one that lists the
                        // clicked lot's commercial sub type.
                        foreach (KeyValuePair<uint,JobStaticData> entry in career.GetOccupationStaticData().JobStaticDataMap)
                        {
                            if(entry.Value.CommercialLotSubTypes != null)
                            {
                                foreach (CommercialLotSubType subType in entry.Value.CommercialLotSubTypes)
                                {
                                    if(subType == lotSubType)
                                    {
                                        jobId = (JobId)entry.Key;
                                        // The break leaves only the inner loop, so a later job
                                        // that also lists the sub type overwrites jobId; the last
                                        // match in map order wins.
                                        break;
                                    }
                                }
                            }
                        }

                        // The map key is cast to JobId here, which ties the spec to the job chosen
                        // above.
                        JobCreationSpec gigSpec = new JobCreationSpec(career, jobId);
                        
                        gigSpec.mLot = LotManager.GetLot(lot.LotId);
                        // The destination type is copied from the chosen job's static data, so it
                        // follows whichever job was matched or the fallback.
                        gigSpec.mJobDestinationType = gigSpec.JobStaticData.DestinationType;
                        // The gig offers a four-hour window.
                        gigSpec.mHoursAvailable = 4;
                        // The start is two hours and five minutes from now; for example, a request
                        // at 18:00 schedules the gig for 20:05.
                        gigSpec.mStartTime = new DateAndTime(SimClock.CurrentTicks + SimClock.ConvertToTicks(2f, TimeUnit.Hours) + SimClock.ConvertToTicks(5f, TimeUnit.Minutes));

                        Job job;

                        // The second argument is passed as false; the created job comes back
                        // through the out parameter.
                        success = career.CreateGigFromSpec(gigSpec, false, out job);

                        if (success && job != null)
                        {
                            // The job out-parameter is used only when creation handed back a job.
                            job.MapTagEnabled = true;

                            // This runs only for a created gig, and the method then returns the
                            // success result rather than true.
                            career.SetCurrentJobLocation(gigSpec.mLot);
                        }

                        // Returns the creation result, so a failed gig creation marks the
                        // interaction as failed.
                        return success;
                    }
                }

                return true;
            }
        }

        public partial class DEBUG_RemoveDebugChallenges : ImmediateInteractionGameObjectHit<IActor, IGameObject>
        {
            #region Singleton
            public static readonly InteractionDefinition Singleton = new Definition();
            #endregion
            /// <summary>
            /// Asks the dynamic challenge manager to remove its debug challenge; the clicked target
            /// and actor play no part.
            /// </summary>
            protected override bool Run()
            {
                DynamicChallengeManager.Instance.RemoveDebugChallenge();
                return true;
            }
        }
    }
}
