/*
 * Adds debug menu interactions to the terrain that act on the clicked point: dropping or decaying
 * leaves, starting a fire, spawning the most recent mini sim description, and several route and
 * road tests under a "Motion Tech" submenu. Values flow between interactions through static
 * fields: SetDebugPath fills RunDebugPath.Start and End, and SetDebugCSVPath fills
 * RunDebugCSV.Path, so a setter has to run before its runner does anything useful.
 * TriggerServiceCar does no work of its own; it builds a RideServiceCar with its own hit and puts
 * it next in the actor's queue. SetLeaves and DEBUG_RouteDistPref each turn one definition into
 * several menu entries through AddInteractions, and Run reads the chosen option back from the
 * definition instance it was created from.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Moving;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Entertainment;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Pools;
using Sims3.UI;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Misc;
using Sims3.UI.Hud;
using Sims3.Gameplay.Locations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Services;

namespace Sims3.Gameplay.Core
{
    public partial class Terrain : GameObject, ICanHaveInvalidObjectId
    {
        #region NEW

        public partial class SetBurnt : ImmediateInteractionGameObjectHit<IActor, IGameObject>
        {
            private partial class Definition : ActorlessInteractionDefinition<IActor, IGameObject, SetBurnt>
            {
                /// <summary>
                /// Rejects any click that did not land on terrain, then defers to the base test, so
                /// SetBurnt is offered only on ground hits.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (parameters.Hit.mType != GameObjectHitType.Terrain)
                    {
                        return InteractionTestResult.GenericFail;
                    }
                    return base.Test(ref parameters, ref greyedOutTooltipCallback);
                }
                /// <summary>
                /// The actor-level check always passes, so the terrain-hit test above is the only
                /// condition this definition adds.
                /// </summary>
                protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Offers two entries that change leaves on the whole lot under the click: one drops leaves
        /// from trees and the other decays them.
        /// </summary>
        public class SetLeaves : ImmediateInteractionGameObjectHit<IActor, IGameObject>
        {
            /// <summary>
            /// Built with the parameterless constructor, so its mAddLeaves is false; the entries
            /// the player sees are the two fresh Definitions that AddInteractions creates.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new SetLeaves.Definition();

            /// <summary>
            /// Branches on the flag of the definition instance this interaction came from, so each
            /// entry runs the branch it was built with. Both branches take the lot ID and pass the
            /// same 0.25 value.
            /// </summary>
            protected override bool Run()
            {
                LotLocation lotLocation = default(LotLocation);
                World.GetLotLocation(base.Hit.mPoint, ref lotLocation);
                // The lot is taken from LotManager.GetLotAtPoint, not from the lotLocation filled
                // on the line above.
                ulong lotId = LotManager.GetLotAtPoint(base.Hit.mPoint).LotId;
                // The `as` cast expects the definition to be a SetLeaves.Definition, which is the
                // only definition type declared for this interaction.
                SetLeaves.Definition definition = this.InteractionDefinition as SetLeaves.Definition;
                if (definition.AddLeaves)
                {
                    World.DropLeavesFromTrees(lotId, 0.25f);
                }
                else
                {
                    World.DecayLeaves(lotId, 0.25f);
                }
                return true;
            }
            [DoesntRequireTuning]
            private class Definition : ActorlessInteractionDefinition<IActor, IGameObject, SetLeaves>
            {
                /// <summary>
                /// True selects DropLeavesFromTrees and false selects DecayLeaves. Only the private
                /// constructor sets it.
                /// </summary>
                private bool mAddLeaves;

                public bool AddLeaves
                {
                    get
                    {
                        return this.mAddLeaves;
                    }
                }

                /// <summary>
                /// Leaves mAddLeaves at its default of false; Singleton uses this constructor.
                /// </summary>
                public Definition()
                {
                }

                /// <summary>
                /// Private constructor, so only AddInteractions inside this class creates the
                /// flagged variants.
                /// </summary>
                private Definition(bool hasLeaves)
                {
                    this.mAddLeaves = hasLeaves;
                }

                /// <summary>
                /// Adds two pairs on the same target: one built with true, shown as "Drop Leaves
                /// Off Trees", and one built with false, shown as "Remove Leave From Tile".
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, IActor actor, IGameObject target, List<InteractionObjectPair> results)
                {
                    results.Add(new InteractionObjectPair(new SetLeaves.Definition(true), target));
                    results.Add(new InteractionObjectPair(new SetLeaves.Definition(false), target));
                }

                protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
                {
                    if (mAddLeaves)
                    {
                        return "Drop Leaves Off Trees";
                    }
                    return "Remove Leave From Tile";
                }

                /// <summary>
                /// Groups both leaf entries under a single "DEBUG: Leaves..." submenu.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { "DEBUG: Leaves..." };
                }

                /// <summary>
                /// The same terrain-only hit filter as SetBurnt, applied before the base test.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (parameters.Hit.mType != GameObjectHitType.Terrain)
                    {
                        return InteractionTestResult.GenericFail;
                    }
                    return base.Test(ref parameters, ref greyedOutTooltipCallback);
                }

                /// <summary>
                /// Passes only when GameUtils.IsInstalled reports ProductVersion.EP8; otherwise
                /// both leaf entries fail their test.
                /// </summary>
                protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return GameUtils.IsInstalled(ProductVersion.EP8);
                }
            }
        }

        /// <summary>
        /// Starts a fire at the exact clicked point.
        /// </summary>
        public class AddFire : ImmediateInteractionGameObjectHit<IActor, IGameObject>
        {
            public static readonly InteractionDefinition Singleton = new AddFire.Definition();

            protected override bool Run()
            {
                // Passes the hit point straight to FireManager.AddFire; Run reports success
                // whatever that call does.
                FireManager.AddFire(base.Hit.mPoint);
                return true;
            }

            [DoesntRequireTuning]
            private class Definition : ActorlessInteractionDefinition<IActor, IGameObject, AddFire>
            {
                protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
                {
                    return "DEBUG: Add Fire";
                }

                /// <summary>
                /// Fire can only be added where the click landed on terrain.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (parameters.Hit.mType != GameObjectHitType.Terrain)
                    {
                        return InteractionTestResult.GenericFail;
                    }
                    return base.Test(ref parameters, ref greyedOutTooltipCallback);
                }

                protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Turns the most recent mini sim description into a full sim and places that sim at the
        /// clicked point.
        /// </summary>
        public class AddLastMiniSimDescription : ImmediateInteractionGameObjectHit<IActor, IGameObject>
        {
            public static readonly InteractionDefinition Singleton = new AddLastMiniSimDescription.Definition();

            protected override bool Run()
            {
                // Looks up the description whose ID GetLastMSDID returns; if none is found, Run
                // returns false before it changes anything.
                MiniSimDescription miniSimDescription = MiniSimDescription.Find(MiniSimDescription.GetLastMSDID());
                if (miniSimDescription == null)
                {
                    return false;
                }
                // If unpacking gives no SimDescription, Run also returns false, and the mini
                // description's Instantiated flag stays untouched.
                SimDescription simDescription = miniSimDescription.UnpackSim();
                if (simDescription == null)
                {
                    return false;
                }
                // Creates the tourist household first so that Household.TouristHousehold exists
                // when the unpacked sim is added to it on the next line.
                Household.CreateTouristHousehold();
                Household.TouristHousehold.AddTemporary(simDescription);
                // Marks the mini description as instantiated before the full sim is created at the
                // hit point.
                miniSimDescription.Instantiated = true;
                simDescription.Instantiate(base.Hit.mPoint);
                return true;
            }
            /// <summary>
            /// Unlike the definitions above, this one overrides no hit-type test and no menu path,
            /// so only the base checks apply and the entry has no submenu.
            /// </summary>
            [DoesntRequireTuning]
            private class Definition : ActorlessInteractionDefinition<IActor, IGameObject, AddLastMiniSimDescription>
            {
                protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
                {
                    return "DEBUG: Add Last MSD";
                }
                protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Asks for a start and an end position in two text dialogs and stores them for
        /// RunDebugPath.
        /// </summary>
        private class SetDebugPath : TerrainInteraction
        {
            #region Member Methods

            protected override bool Run()
            {
                List<float> start;
                string input;
                // Each prompt repeats until ParseCommaSeperatedFloat accepts the text. An entry
                // such as "1.5,0,-3" is meant to give three floats.
                do
                {
                    input = StringInputDialog.Show("Enter Path Start...", "Enter a position, with elements separate by commas", "");
                } while (false == ParserFunctions.ParseCommaSeperatedFloat(input, out start));

                List<float> end;
                do
                {
                    input = StringInputDialog.Show("Enter Path End...", "Enter a position, with elements separate by commas", "");
                } while (false == ParserFunctions.ParseCommaSeperatedFloat(input, out end));

                // Even after a successful parse, a null list ends Run with false and leaves the
                // stored endpoints as they were.
                if (null == start || null == end)
                    return false;

                // Only three-component positions are accepted. "1,2" or "1,2,3,4" returns false,
                // and neither endpoint is updated.
                if (start.Count != 3 || end.Count != 3)
                    return false;

                // Writes into RunDebugPath's static fields, which keep these values until the next
                // successful Set; RunDebugPath reads nothing else.
                RunDebugPath.Start.Set(start[0], start[1], start[2]);
                RunDebugPath.End.Set(end[0], end[1], end[2]);

                return true;
            }

            #endregion

            #region Inner Classes

            /// <summary>
            /// Always available. It shares the "Motion Tech / Debug Path" submenu with the other
            /// three path interactions.
            /// </summary>
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Terrain, SetDebugPath>
            {
                #region Member Methods

                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim a, Terrain target, InteractionObjectPair iop)
                {
                    return "Set";
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { "Motion Tech . . . ", "Debug Path . . . " };
                }

                #endregion
            }

            #endregion

            public static readonly InteractionDefinition Singleton = new SetDebugPath.Definition();
        }

        /// <summary>
        /// Teleports the sim to the stored start and routes it to the stored end.
        /// </summary>
        private class RunDebugPath : TerrainInteraction
        {
            #region Static

            /// <summary>
            /// Both start as Vector3.Invalid, which Run treats as "not yet set" until SetDebugPath
            /// assigns them.
            /// </summary>
            public static Vector3 Start = Vector3.Invalid;
            public static Vector3 End = Vector3.Invalid;

            #endregion

            #region Member Methods

            protected override bool Run()
            {
                // If either endpoint is still unset, Run shows a system message on the actor and
                // returns false without moving the sim.
                if (Start == Vector3.Invalid || End == Vector3.Invalid)
                {
                    StyledNotification.Format fail = new StyledNotification.Format(
                                                                                   "A debug path must have been set before running this interaction."
                                                                                   , Actor.ObjectId
                                                                                   , StyledNotification.NotificationStyle.kSystemMessage);
                    StyledNotification.Show(fail);
                    return false;
                }

                // Teleport comes first, so the route is planned from Start and not from wherever
                // the sim was standing.
                Teleport(Actor, Start);

                Route route = Actor.CreateRoute();
                // If CreateRoute returns null, nothing moves, but Run still returns true.
                if (null != route)
                {
                    // Turns precise sloping on and sets DoNotPause to false before planning, so
                    // these options apply to the plan made to End.
                    route.SetOption(Route.RouteOption.DoPreciseSloping, true);
                    route.SetOption2(Route.RouteOption2.DoNotPause, false);
                    route.PlanToPoint(End);
                    // The result of DoRoute is ignored; true only means the teleport and the route
                    // attempt were made.
                    Actor.DoRoute(route);
                }

                return true;
            }

            #endregion

            #region Inner Classes

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Terrain, RunDebugPath>
            {
                #region Member Methods

                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim a, Terrain target, InteractionObjectPair iop)
                {
                    return "Execute";
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { "Motion Tech . . . ", "Debug Path . . . " };
                }

                #endregion
            }

            #endregion

            public static readonly InteractionDefinition Singleton = new RunDebugPath.Definition();
        }

        /// <summary>
        /// Lets the player change the resource name that RunDebugCSV loads.
        /// </summary>
        private class SetDebugCSVPath : TerrainInteraction
        {
            #region Member Methods

            protected override bool Run()
            {
                // The dialog is prefilled with the current RunDebugCSV.Path, which starts as
                // "route". Whatever the dialog returns replaces it, with no check.
                RunDebugCSV.Path = StringInputDialog.Show("Enter XML file name...", "Make sure the file is in your local path, enter name without extension", RunDebugCSV.Path);

                return true;
            }

            #endregion

            #region Inner Classes

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Terrain, SetDebugCSVPath>
            {
                #region Member Methods

                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim a, Terrain target, InteractionObjectPair iop)
                {
                    return "SetCSV";
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { "Motion Tech . . . ", "Debug Path . . . " };
                }

                #endregion
            }

            #endregion

            public static readonly InteractionDefinition Singleton = new SetDebugCSVPath.Definition();
        }

        /// <summary>
        /// Replays a list of start and end pairs read from an XML resource, one teleport and route
        /// per line.
        /// </summary>
        private class RunDebugCSV : TerrainInteraction
        {
            #region Static

            /// <summary>
            /// Used as a resource name and not as a disk path: ParseLines builds the key with
            /// ResourceKey.CreateXMLKey(path, 0).
            /// </summary>
            public static string Path = "route";

            #endregion

            #region Member Methods

            /// <summary>
            /// Take a csv file and return the parsed lines.
            /// </summary>
            /// <param name="path">The path of where to find a XML file.</param>
            /// <returns>A list of lines from the XML file.</returns>
            public List<string> ParseLines(string path)
            {
                // Any exception while loading or reading ends parsing, and the lines gathered so
                // far are returned, so a missing resource gives an empty list instead of throwing.
                List<string> lines = new List<string>();

                try
                {
                    string xml = Simulator.LoadXMLString(ResourceKey.CreateXMLKey(path, 0));

                    using (StringReader string_reader = new StringReader(xml))
                    {
                        string line;
                        while ((line = string_reader.ReadLine()) != null)
                        {
                            // Skips only lines whose very first characters are "#" or "//"; an
                            // indented comment line is kept and later fails the float parse.
                            if (!(line.StartsWith("#")) && !(line.StartsWith("//")))
                                lines.Add(line);
                        }
                    }
                }
                catch (Exception)
                { }

                return lines;
            }

            /// <summary>
            /// Each kept line must parse as at least six comma-separated floats. Lines that fail to
            /// parse or are shorter are skipped silently, and values after the sixth are ignored.
            /// </summary>
            protected override bool Run()
            {
                List<string> lines = ParseLines(Path);

                foreach (string line in lines)
                {
                    List<float> pathValues;
                    if (ParserFunctions.ParseCommaSeperatedFloat(line, out pathValues) && 6 <= pathValues.Count)
                    {
                        // The exit reason is checked once per valid line, before any teleport, so
                        // cancelling stops the replay at the next line and not in the middle of a
                        // route.
                        if (true == Actor.HasExitReason())
                            break;

                        // The first three values are the start and the next three the end.
                        // "1,0,2,10,0,5" gives start (1,0,2) and end (10,0,5).
                        Vector3 start = new Vector3(pathValues[0], pathValues[1], pathValues[2]);
                        Vector3 end = new Vector3(pathValues[3], pathValues[4], pathValues[5]);

                        // A start equal to Vector3.Empty skips the teleport, so the sim routes
                        // from where the previous line left it.
                        if (Vector3.Empty != start)
                            Teleport(Actor, start);

                        // An end equal to Vector3.Empty skips routing, so that line only
                        // teleports.
                        if (Vector3.Empty != end)
                        {
                            // Uses the same route options as RunDebugPath; a null route skips the
                            // move for this line only.
                            Route route = Actor.CreateRoute();
                            if (null != route)
                            {
                                route.SetOption(Route.RouteOption.DoPreciseSloping, true);
                                route.SetOption2(Route.RouteOption2.DoNotPause, false);
                                route.PlanToPoint(end);
                                Actor.DoRoute(route);
                            }
                        }
                    }
                }

                // Returns true even when the resource gave no usable lines.
                return true;
            }

            #endregion

            #region Inner Classes

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Terrain, RunDebugCSV>
            {
                #region Member Methods

                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim a, Terrain target, InteractionObjectPair iop)
                {
                    return "Run CSV";
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { "Motion Tech . . . ", "Debug Path . . . " };
                }

                #endregion
            }

            #endregion

            public static readonly InteractionDefinition Singleton = new RunDebugCSV.Definition();
        }

        /// <summary>
        /// Schedules a RideServiceCar for the actor, using the same target and hit as this
        /// interaction.
        /// </summary>
        private class TriggerServiceCar : ImmediateInteraction<Sim, Terrain>
        {
            public static readonly InteractionDefinition Singleton = new TriggerServiceCar.Definition();
            #region Member Variables

            /// <summary>
            /// The hit is copied in Init so that Run can pass it on unchanged to the queued
            /// interaction.
            /// </summary>
            protected GameObjectHit mHit;

            #endregion

            #region Overrides

            /// <summary>
            /// base.Init runs first, then the hit is stored from the same parameters.
            /// </summary>
            public override void Init(ref InteractionInstanceParameters parameters)
            {
                base.Init(ref parameters);

                mHit = parameters.Hit;
            }

            /// <summary>
            /// Builds new parameters that reuse this interaction's actor, priority,
            /// CancellableByPlayer setting and stored hit, with false for the remaining flag.
            /// </summary>
            protected override bool Run()
            {
                InteractionInstanceParameters parameters = new InteractionInstanceParameters(
                                                                                      new InteractionObjectPair(RideServiceCar.Singleton, Target)
                                                                                    , Actor
                                                                                    , mPriority
                                                                                    , false
                                                                                    , CancellableByPlayer
                                                                                    , mHit
                                                                                    );

                // The instance comes from RideServiceCar.Singleton, so RideServiceCar's definition
                // and its always-true test apply.
                RideServiceCar serviceCar = RideServiceCar.Singleton.CreateInstanceFromParameters(ref parameters) as RideServiceCar;

                // AddNext places the ride next in the actor's queue instead of running it now;
                // this immediate interaction only does the scheduling.
                Actor.InteractionQueue.AddNext(serviceCar);

                return true;
            }

            #endregion

            #region Inner Classes

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Terrain, TriggerServiceCar>
            {
                #region Member Methods

                protected override string GetInteractionName(Sim a, Terrain target, InteractionObjectPair iop)
                {
                    return "DEBUG: Trigger Service Car";
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { "Motion Tech . . . " };
                }

                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                #endregion
            }

            #endregion
        }

        /// <summary>
        /// Calls a taxi to the sim's current lot, boards the sim, drives to the sim's home lot and
        /// lets the sim out.
        /// </summary>
        private class RideServiceCar : TerrainInteraction
        {
            #region Static

            public static readonly InteractionDefinition Singleton = new RideServiceCar.Definition();

            #endregion

            #region Member Methods

            /// <summary>
            /// Shows the text as a positive game notification tied to the actor.
            /// </summary>
            private void ShowMessage(string message)
            {
                StyledNotification.Format fail = new StyledNotification.Format(
                                                                               message
                                                                             , Actor.ObjectId
                                                                             , StyledNotification.NotificationStyle.kGameMessagePositive);
                StyledNotification.Show(fail);
            }

            /// <summary>
            /// The steps run in order: spawn a taxi with a driver, take a street parking spot on
            /// the current lot, place the taxi there, route the sim in, follow with the camera,
            /// free the spot, drive home, get out.
            /// </summary>
            protected override bool Run()
            {
                Lot lot = Actor.LotCurrent;

                // Always requests the Taxi car type, and the result is cast to Taxi for the
                // taxi-specific calls below.
                CarNpcManager.NpcCars type = CarNpcManager.NpcCars.Taxi;
                Taxi taxi = CarNpcManager.Singleton.CreateNpcCarWithDriver(type) as Taxi;

                Matrix44 transform = default(Matrix44);
                // GetParkingSpotForCar fills transform, which is then read for the taxi's
                // placement.
                lot.StreetParking.GetParkingSpotForCar(taxi, ref transform);
                // The spot's position and forward (at) vectors set where the taxi appears and
                // which way it faces, with the actor passed in as well.
                taxi.PlaceAt(transform.pos.V3, transform.at.V3, Actor);
                taxi.RouteToAndGetIn(Actor, false);
                Camera.FollowSelectedSim();
                // The spot is released only after the sim has boarded and before the drive starts,
                // so it stays taken while the taxi waits.
                lot.StreetParking.FreeParkingSpotForCar(taxi);
                // The destination is Actor.LotHome, whatever lot the ride started on.
                CarNpcManager.Singleton.DriveToLotInCar(taxi, taxi.Driver, Actor.LotHome, false);
                taxi.GetOut(Actor);

                return true;
            }

            #endregion

            #region Inner Classes

            /// <summary>
            /// Has no GetPath override, so this entry has no submenu path.
            /// </summary>
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Terrain, RideServiceCar>
            {
                #region Member Methods

                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim a, Terrain target, InteractionObjectPair iop)
                {
                    return "DEBUG: Ride Service Car";
                }

                #endregion
            }

            #endregion
        }

        /// <summary>
        /// Draws markers at road positions found near the clicked point.
        /// </summary>
        private class FindPlacesOnRoad : ImmediateInteraction<Sim, Terrain>
        {
            public static readonly InteractionDefinition Singleton = new FindPlacesOnRoad.Definition();
            #region Member Variables

            /// <summary>
            /// Stored in Init from the hit so that Run can search around it.
            /// </summary>
            protected Vector3 mHitPos;

            #endregion

            #region Overrides

            public override void Init(ref InteractionInstanceParameters parameters)
            {
                base.Init(ref parameters);

                mHitPos = parameters.Hit.mPoint;
            }

            protected override bool Run()
            {
                Vector3[] destPoints;
                Quaternion[] orientations;

                // Searches from mHitPos with arguments 5 and 5f and null for the first two; if the
                // search returns false, nothing is drawn.
                if (World.FindPlacesOnRoad(null, null, mHitPos, FindPlaceOnRoadOption.eDefaultOptions, (uint)5, 5f, out destPoints, out orientations))
                {
                    for (int i = 0; i < destPoints.Length; i++)
                    {
                        Vector3 posStreet = destPoints[i];
                        // Each marker is raised 0.1 above the returned point. A circle of radius
                        // 0.1 and a line are drawn, each with a timed value of 5.
                        posStreet.y += 0.1f;
                        DebugDraw.DrawCircleTimed(posStreet, 0.1f, Color.Preset.Blue, 5f);
                        // Rotating UnitZ by a quaternion's matrix keeps its length, so each line
                        // points one unit along that spot's orientation.
                        DebugDraw.DrawLineTimed(posStreet, posStreet + orientations[i].ToMatrix().TransformVector(Vector3.UnitZ), Color.Preset.Blue, 5f);

                    }
                }

                return true;
            }

            #endregion

            #region Inner Classes

            /// <summary>
            /// Actorless definition with an always-true test, placed in the "Motion Tech" submenu.
            /// </summary>
            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, Terrain, FindPlacesOnRoad>
            {
                #region Member Methods

                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim a, Terrain target, InteractionObjectPair iop)
                {
                    return "DEBUG: Find Places On Road";
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { "Motion Tech . . . " };
                }

                #endregion
            }

            #endregion
        }

        /// <summary>
        /// Looks up the lot at the clicked point and asks for its pond representative positions.
        /// </summary>
        private class PondsRepresentativePositions : ImmediateInteraction<Sim, Terrain>
        {
            public static readonly InteractionDefinition Singleton = new PondsRepresentativePositions.Definition();
            #region Member Variables

            protected Vector3 mHitPos;

            #endregion

            #region Overrides

            public override void Init(ref InteractionInstanceParameters parameters)
            {
                base.Init(ref parameters);

                mHitPos = parameters.Hit.mPoint;
            }

            protected override bool Run()
            {
                LotLocation lotLocation = new LotLocation();
                // Here the lot ID is the return value of World.GetLotLocation, whereas SetLeaves
                // takes it from LotManager.GetLotAtPoint.
                ulong lotId = World.GetLotLocation(mHitPos, ref lotLocation);

                Vector3[] positions;
                World.FindPondRepresentativePositions(lotId, out positions);

                return true;
            }

            #endregion

            #region Inner Classes

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, Terrain, PondsRepresentativePositions>
            {
                #region Member Methods

                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim a, Terrain target, InteractionObjectPair iop)
                {
                    return "DEBUG: Find ponds representative positions";
                }

                #endregion
            }

            #endregion
        }

        /// <summary>
        /// Tests appending legs to a route while the sim is walking it.
        /// </summary>
        private class DEBUG_RouteAppendTest : Interaction<Sim, Terrain>
        {
            public static readonly InteractionDefinition Singleton = new DEBUG_RouteAppendTest.Definition();
            protected Vector3 mHitPos;

            public override void Init(ref InteractionInstanceParameters parameters)
            {
                base.Init(ref parameters);
                mHitPos = parameters.Hit.mPoint;
            }

            /// <summary>
            /// Plans a route to the click and registers RouteAppendCallback for RouteStart events
            /// under the SegmentComplete condition before starting the route. Run's result is the
            /// result of DoRoute.
            /// </summary>
            protected override bool Run()
            {
                Route route = Actor.CreateRoute();
                route.PlanToPoint(mHitPos);
                route.RegisterCallback(new RouteCallback(RouteAppendCallback), RouteCallbackType.RouteStart, new RouteCallbackCondition(RouteCallbackConditions.SegmentComplete));

                return Actor.DoRoute(route);
            }

            /// <summary>
            /// Appends a leg when the route has no last segment, when the event's Data2 equals the
            /// last segment index, or when less than 2.5 remains.
            /// </summary>
            protected void RouteAppendCallback(Route r, RouteEvent re)
            {
                if (r.LastSegment == 0 || re.Data2 == r.LastSegment || (r.GetDistanceRemaining() < 2.5f))
                {
                    // The new leg is planned from the current destination to a point within radius
                    // 5 of that destination, using the last segment's end direction and 45.
                    Route route = Actor.CreateRoute();

                    Vector3 dir;
                    r.GetSegmentEndDirection(r.LastSegment, out dir);
                    route.PlanToPointRadiusFromPoint(r.PlanResult.mDestination, r.PlanResult.mDestination, 5f, dir, 45f, RouteOrientationPreference.None, 0uL, null);
                    // Each append extends r, so later events on the longer route can meet the
                    // condition again and add more legs.
                    r.Append(route);
                }
            }

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Terrain, DEBUG_RouteAppendTest>
            {
                protected override string GetInteractionName(Sim a, Terrain target, InteractionObjectPair iop)
                {
                    return "DEBUG_RouteAppendTest";
                }

                /// <summary>
                /// Places the entry in the "Motion Tech" submenu; its test always passes.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    return new string[]
        {
          "Motion Tech . . . "
        };
                }

                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        private partial class DEBUG_RouteDistPref : Interaction<Sim, Terrain>
        {
            /// <summary>
            /// Singleton uses the parameterless constructor, so its DistancePreference is the
            /// enum's default value; the menu entries come from AddInteractions.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new DEBUG_RouteDistPref.Definition();
            protected Vector3 mHitPos;

            /// <summary>
            /// The click is saved in Init because Run plans around it.
            /// </summary>
            public override void Init(ref InteractionInstanceParameters parameters)
            {
                base.Init(ref parameters);
                mHitPos = parameters.Hit.mPoint;
            }

            /// <summary>
            /// Reads the preference from the definition this instance came from and plans to a
            /// point between 1 and 10 from the click, so each menu entry tests one preference.
            /// </summary>
            protected override bool Run()
            {
                RouteDistancePreference distPref = (this.InteractionDefinition as DEBUG_RouteDistPref.Definition).DistancePreference;
                Route route = Actor.CreateRoute();
                route.PlanToPointRadialRange(mHitPos, 1f, 10.0f, distPref, RouteOrientationPreference.None, 0uL, null);
                return Actor.DoRoute(route);
            }

            [DoesntRequireTuning]
            private sealed partial class Definition : InteractionDefinition<Sim, Terrain, DEBUG_RouteDistPref>
            {
                /// <summary>
                /// Public field set by the constructor below; the parameterless constructor leaves
                /// it at the enum default.
                /// </summary>
                public RouteDistancePreference DistancePreference;

                public Definition()
                {
                }

                public Definition(RouteDistancePreference distPref)
                {
                    this.DistancePreference = distPref;
                }

                protected override string GetInteractionName(Sim a, Terrain target, InteractionObjectPair iop)
                {
                    // The entry is named after the enum value, so each preference shows up under
                    // its own name.
                    return this.DistancePreference.ToString();
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[]
          {
            "Motion Tech . . . ",
            "Route Dist Pref . . ."
          };
                }

                /// <summary>
                /// Adds one pair per RouteDistancePreference value, each with its own Definition,
                /// so every enum member becomes a menu entry under "Route Dist Pref".
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Terrain target, List<InteractionObjectPair> results)
                {
                    Array values = Enum.GetValues(typeof(RouteDistancePreference));
                    foreach (RouteDistancePreference rdp in values)
                    {
                        InteractionObjectPair pair = new InteractionObjectPair(new DEBUG_RouteDistPref.Definition(rdp), target);
                        results.Add(pair);
                    }
                }
            }
        }

        #endregion
    }
}
