/*
 * Plans and runs routes for a Sim and decides how it moves. Walk-style requests are reference
 * counts kept in a list sorted by the kWalkStylePriorities table, so the active style is the
 * highest-priority style whose count is above zero. DoRoute wraps the base routing with route-fail
 * reactions, mid-route pushes by other Sims and timed push immunity. SetRouteOptions and the
 * static AboutToPlanRouteCallback and PostPlanRouteCallback hooks, which SimStartup registers, set
 * options before planning and splice subway, hover-train and houseboat legs into plans afterwards.
 * Other helpers route to free object parts, lead groups of followers through a GoHereWith
 * situation, and drive horse racing skill gain and plant-sim walking effects.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Island;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.PetSystems;
using Sims3.Gameplay.Pools;
using static Sims3.Gameplay.Pools.Ocean;
using Sims3.Gameplay.Routing;
using Sims3.Gameplay.Scuba;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.RouteDestinations;
using Sims3.SimIFace.Weather;
using Sims3.UI;
using Sims3.Gameplay.CAS;

using Sims3.Gameplay.ObjectComponents;

namespace Sims3.Gameplay.Actors
{
    [Sims3.Gameplay.Abstracts.Version(2)]
    public class SimRoutingComponent : RoutingComponent
    {
        /// <summary>
        /// Marked Persistable. It carries the part list and the preferred part into the
        /// segment-complete callback that PlanToUnusedPart registers on a route's first pass.
        /// </summary>
        [Persistable]
        private class RouteToUnusedPartHelper
        {
            public List<PartData> parts;
            public PartData preferredPart;

            /// <summary>
            /// Replans the same route to the parts with lastSegment set to true. Parts that became
            /// busy while the Sim walked are skipped, and no further callback is registered. The
            /// alreadyClose output is discarded.
            /// </summary>
            public void RouteToUnusedPartLastSegmentCallback(Route r, RouteEvent re)
            {
                bool dontCare;
                SimRoutingComponent.PlanToUnusedPart(r, parts, preferredPart, true, out dontCare);
            }
        }

        #region Attributes
        /// <summary>
        /// Effect and bone names used by the horse gallop and plant-sim walking effects further
        /// down.
        /// </summary>
        private const string kHorseGallopFxName = "ep5HorseGallop";
        private const string kWorldOffBoneName = "world_offset";
        private const string kPlantSimWalkingFxName = "ep9PlantSimWalking_main";

        #region Generic routing attributes
        [Tunable]
        [TunableComment("Description: The minimum frequency (in cycles) at which sims may try to replan while standing and waiting")]
        private static int kAvoidanceReplanCheckFrequencyMin = 2;
        [TunableComment("Description: The maximum frequency (in cycles) at which sims may try to replan while standing and waiting")]
        [Tunable]
        private static int kAvoidanceReplanCheckFrequencyMax = 3;

        [TunableComment("Description: The minimum check offset (in cycles) at which sims may try to replan while standing and waiting")]
        private static int kAvoidanceReplanCheckOffsetMin = 0;
        [TunableComment("Description: The maximum check offset (in cycles) at which sims may try to replan while standing and waiting")]
        [Tunable]
        private static int kAvoidanceReplanCheckOffsetMax = 2;

        /// <summary>
        /// Exposed only through DefaultStandAndWaitDuration. The wait after a mid-route push
        /// instead draws uniformly between the minimum and maximum below, so between 1.5 and 5
        /// minutes with the defaults.
        /// </summary>
        [Tunable]
        [TunableComment("Description: The length of time in sim minutes for which a sim will stand stopped, attempting to resolve obstacles.")]
        private static float kDefaultStandAndWaitDuration = 50f;

        [Tunable]
        [TunableComment("Description: The minimum length of time a sim will stand and wait after being pushed")]
        private static float kMinimumPostPushStandAndWaitDuration = 1.5f;

        [TunableComment("Description: The maximum length of time a sim will stand and wait after being pushed")]
        [Tunable]
        private static float kMaximumPostPushStandAndWaitDuration = 5f;

        /// <summary>
        /// The parameterless StartPushImmunity uses this value. DoRoute uses the route-start and
        /// emergency get-away durations instead.
        /// </summary>
        [Tunable]
        [TunableComment("Description: The default length of time in sim minutes for which a sim, once triggered, will be immune to pushing.")]
        private static float kDefaultImmuneToPushesDuration = 15f;

        [TunableComment("Description: The length of time in sim minutes for which a sim will be immune to pushing when starting an 'emergency get-away' route.")]
        [Tunable]
        private static float kOnEmergencyGetAwayRouteStartedImmuneToPushesDuration = 30f;
        
        [Tunable]
        [TunableComment("Description: The length of time in sim minutes for which a sim, upon starting a normal route, will be immune to pushing.")]
        private static float kOnRouteStartedImmuneToPushesDuration = 5f;
        
        /// <summary>
        /// Copied into mfIgnoreAllObstaclesDuration by the parameterless StartIgnoringObstacles,
        /// and used as that field's starting value.
        /// </summary>
        [TunableComment("Description: The length of time in sim minutes for which a sim, once triggered, will ignore all obstacles along his path.")]
        [Tunable]
        private static float kIgnoreAllObstaclesDuration = 30f;

        [Tunable]
        [TunableComment("Description: The length of time in sim minutes for which a sim will ignore all obstacles along his path, if there are obstacles present when he finishes a portal.")]
        private static float kEndOfPortalInvicibilityDuration = 5f;

        [Tunable]
        [TunableComment("Description: The routing distance at which Sims will attempt to push Sims away from the route destination.  The distance is in meters (along the route, not straight line distance).")]
        private static float kPushSimsCheckDistance = 8f;

        /// <summary>
        /// BePushed starts from these Sim defaults. It raises them, and never lowers them, for
        /// adult horses, deer, foals and adult full-size dogs.
        /// </summary>
        [TunableComment("Description: The min distance away to which pushed sims (and smaller animals) will route.  The distance is in meters.")]
        [Tunable]
        private static float kPushSimsAwayDistanceMin = 0.6f;

        [TunableComment("Description: The min distance away to which pushed sims (and smaller animals) will route from a footprint.  The distance is in meters.")]
        [Tunable]
        private static float kPushSimsAwayDistanceFromFootprintMin = 1.25f;

        [Tunable]
        [TunableComment("Description: The max distance away to which pushed sims (and smaller animals) will route.  The distance is in meters.")]
        private static float kPushSimsAwayDistanceMax = 2.5f;

        [TunableComment("Description: The min distance away to which pushed horses will route.  The distance is in meters.")]
        [Tunable]
        private static float kPushHorsesAwayDistanceMin = 2.0f;

        [TunableComment("Description: The max distance away to which pushed horses will route.  The distance is in meters.")]
        [Tunable]
        private static float kPushHorsesAwayDistanceMax = 4.0f;

        [Tunable]
        [TunableComment("Description: The min distance away to which pushed foals will route.  The distance is in meters.")]
        private static float kPushFoalsAwayDistanceMin = 2.0f;

        [Tunable]
        [TunableComment("Description: The max distance away to which pushed foals will route.  The distance is in meters.")]
        private static float kPushFoalsAwayDistanceMax = 4.0f;

        [TunableComment("Description: The min distance away to which pushed large dogs will route.  The distance is in meters.")]
        [Tunable]
        private static float kPushDogsAwayDistanceMin = 1.5f;

        [TunableComment("Description: The max distance away to which pushed large dogs will route.  The distance is in meters.")]
        [Tunable]
        private static float kPushDogsAwayDistanceMax = 3.0f;
        
        [TunableComment("Description: The total number of minutes a sim will wait for other sims to get out of the way when trying to push them.")]
        [Tunable]
        private static float kTotalSimMinutesToWaitForSimsToBePushed = 15.0f;

        /// <summary>
        /// CheckAndUpdateRouteForStations uses this margin twice. It rejects station pairs whose
        /// two straight-line walking legs exceed the route length plus this distance. It keeps the
        /// station route only when the route is shorter than the original by more than this
        /// distance.
        /// </summary>
        [Tunable]
        [TunableComment("Approximate distance (in as the bird flies meters) that the route must save in order for the sim to choose using the subway.")]
        private static float kDistanceMustSaveInOrderToUseSubway = 10f;
        
        /// <summary>
        /// Applies only to non-selectable Sims. With 0.75, about one planning pass in four skips
        /// the station check, unless the current interaction is a hover-train station interaction.
        /// </summary>
        [TunableComment("Chance an NPC will consider using the subway on their route. 0-1")]
        [Tunable]
        private static float kNPCSubwayUseChance = 0.75f;

        /// <summary>
        /// Indexed 0 to 2 by GetMetersGalloped. Each speed is multiplied by the riding callback
        /// interval to get the meters covered in one callback.
        /// </summary>
        [Tunable]
        [TunableComment("Speed in meters per sim minutes for each gallopping speed [Gallop, GallopFaster, GallopFastest]")]
        private static float[] kHorseGallopingSpeed = new float[] { 10.188f, 11.914f, 14.137f };

        /// <summary>
        /// Skill gain rate that OnHorseRoutingCallback starts when the horse gallops without being
        /// in a BeingRiddenPosture.
        /// </summary>
        [TunableComment("Amount to increase racing skill when not ridden")]
        [Tunable]
        private static float kHorseRacingSkillGainWhileGallopingUnRidden = 10;

        /// <summary>
        /// Position sets priority, and index 0 wins. WalkStyleComparer maps each style to its index
        /// and sorts mWalkStyleRequests, so UpdateWalkStyle, scanning from the end, meets the
        /// lowest index first. Any style that is requested must appear here, because both the
        /// comparer and the request table are keyed by this list.
        /// </summary>
        [Tunable]
        [TunableComment("This list defines the precedence that the various walk styles take over each other. Please have a GPE review your changes.  Please have SwimInPool at the top of the list.")]
        private static readonly Sim.WalkStyle[] kWalkStylePriorities =
            new Sim.WalkStyle[] {
                #region Boating walk styles
                Sim.WalkStyle.SpeedboatWaterskiExpertB,
                Sim.WalkStyle.SpeedboatWaterskiTerribleB,
                Sim.WalkStyle.BoatWindSurfBoard,
                Sim.WalkStyle.BoatWindSurfBoardFail,
                Sim.WalkStyle.BoatWindSurfBoardTrick1,
                Sim.WalkStyle.BoatWindSurfBoardTrick2,
                Sim.WalkStyle.BoatWindSurfBoardTrick3,
                Sim.WalkStyle.BoatWindSurfBoardTrick4,
                Sim.WalkStyle.Sailboat,
                Sim.WalkStyle.HouseboatObjectRun,
                Sim.WalkStyle.HouseboatObjectWalk,
                Sim.WalkStyle.RowboatDriverLeft,
                Sim.WalkStyle.RowboatDriverRight,
                Sim.WalkStyle.RowboatSingleDriver,
                Sim.WalkStyle.Jetski,
                Sim.WalkStyle.JetskiFast,
                Sim.WalkStyle.Speedboat,
                Sim.WalkStyle.SpeedboatFast,
                Sim.WalkStyle.SpeedboatWaterski,
                Sim.WalkStyle.SpeedboatWaterskiFast,
                Sim.WalkStyle.SpeedboatWaterskiExpert,
                Sim.WalkStyle.SpeedboatWaterskiTerrible,
                Sim.WalkStyle.SpeedboatWaterskiFall,
                #endregion

                #region Roller Skating
                Sim.WalkStyle.RollerSkateBackward,
                Sim.WalkStyle.RollerSkate,
                Sim.WalkStyle.RollerSkateSlowPostStumble2,
                Sim.WalkStyle.RollerSkateSlowPostStumble,
                Sim.WalkStyle.RollerSkateSlow,
                #endregion
               
                #region Ice Skating
                Sim.WalkStyle.IceSkateBackward,
                Sim.WalkStyle.IceSkate,
                Sim.WalkStyle.IceSkateSlowPostStumble2,
                Sim.WalkStyle.IceSkateSlowPostStumble,
                Sim.WalkStyle.IceSkateSlow,
                #endregion

                #region Pond
                Sim.WalkStyle.CautiousWalkPondPostStumble,
                Sim.WalkStyle.CautiousWalkPond,
                #endregion

                #region Water walk styles
                Sim.WalkStyle.MermaidSwim,
                Sim.WalkStyle.LifeguardSwim,
                Sim.WalkStyle.Snorkel,
                Sim.WalkStyle.RescuedSwim,
                Sim.WalkStyle.SwimInPool,

                Sim.WalkStyle.RunWade,
                Sim.WalkStyle.Wade,
                #endregion
                
                #region Animal unicorn
                Sim.WalkStyle.UnicornGallopFastest,
                Sim.WalkStyle.UnicornGallopFaster,
                Sim.WalkStyle.UnicornRun,
                #endregion

                #region Animal perk
                Sim.WalkStyle.PetStumbleRun,
                Sim.WalkStyle.PetStumbleWalk,
                #endregion

                #region Animal walk styles
                Sim.WalkStyle.PetGallopFastest,
                Sim.WalkStyle.PetGallopFaster,
                Sim.WalkStyle.CatStalk,
                Sim.WalkStyle.DogBallWalk,
                Sim.WalkStyle.StartleWalk,
                Sim.WalkStyle.StartleTrot,
                Sim.WalkStyle.StartleRun,

                Sim.WalkStyle.PetRun,
                Sim.WalkStyle.PetTrot,
                Sim.WalkStyle.PetWalk,
                Sim.WalkStyle.AdultSimWalksDog,
                #endregion

                #region Being ridden walk styles
                Sim.WalkStyle.RideHorseGallopFastestUnstable,
                Sim.WalkStyle.RideHorseGallopFasterUnstable,
                Sim.WalkStyle.RideHorseRunUnstable,
                Sim.WalkStyle.RideHorseTrotUnstable,
                Sim.WalkStyle.RideHorseWalkUnstable,

                Sim.WalkStyle.RideHorseGallopFastest,
                Sim.WalkStyle.RideHorseGallopFaster,
                Sim.WalkStyle.RideHorseRun,
                Sim.WalkStyle.RideHorseTrot,
                Sim.WalkStyle.RideHorseWalk,

                Sim.WalkStyle.Crawl,
                
                Sim.WalkStyle.RideHoverboard,

                Sim.WalkStyle.RideHoverboard_Wobbly,

                Sim.WalkStyle.TombMummyWalk,
                #endregion
               
                #region Generic Sim walk styles

                Sim.WalkStyle.MummyWalk,

                Sim.WalkStyle.ImaginaryFriendsRun,
                Sim.WalkStyle.ImaginaryFriendsWalk,
               
                Sim.WalkStyle.VampireRun,

                Sim.WalkStyle.GenieRun,

                Sim.WalkStyle.WerewolfRun,
                Sim.WalkStyle.FairyRun,

                Sim.WalkStyle.ZombieFastWalk,
                
                Sim.WalkStyle.FrankenSimRun,
                Sim.WalkStyle.FrankenSimWalk,
                
                Sim.WalkStyle.FireFighterWalk,
                Sim.WalkStyle.StreakerRun,
                
                Sim.WalkStyle.RobotBipedRun,
                Sim.WalkStyle.RobotHoverRun,
                Sim.WalkStyle.RobotBipedWalk,
                Sim.WalkStyle.RobotHoverWalk,

                Sim.WalkStyle.WonderlandSimRun,
                Sim.WalkStyle.WonderlandSimWalk,
               
                Sim.WalkStyle.GhostWalk,
                
                Sim.WalkStyle.DeathWalk,

                Sim.WalkStyle.OnFire,

                Sim.WalkStyle.MeanChasedRun,
                Sim.WalkStyle.PlayChasedRun,
                Sim.WalkStyle.PlayChaseRun,

                //Backpack run/walk is above all NPC-only walk styles as it has a 100% chance
                Sim.WalkStyle.BackpackRun,
                Sim.WalkStyle.BackpackWalk,

                // Southern gentlemen super limps are above angry stomp so that they may limp while angry
                Sim.WalkStyle.SouthernGentleman,

                Sim.WalkStyle.ElderCaneWalk,
                Sim.WalkStyle.ElderWalk,
                Sim.WalkStyle.ElderCaneRun,

                Sim.WalkStyle.LifeguardRun,

                Sim.WalkStyle.ForceWalk,
                Sim.WalkStyle.ForceRun,

                Sim.WalkStyle.Pregnant,

                Sim.WalkStyle.FastRun,
                Sim.WalkStyle.Run,

                Sim.WalkStyle.FastJog,
                Sim.WalkStyle.Jog,

                Sim.WalkStyle.Sneak,
                Sim.WalkStyle.Stomp,

                Sim.WalkStyle.StrideOfPrideWalk,
                Sim.WalkStyle.MascotWalk,
                Sim.WalkStyle.WalkOfShameWalk,

                //This has a priority that's lower than many other walkstyles so that it won't repeatedly be selected.
                Sim.WalkStyle.FastWalk,

                Sim.WalkStyle.WalkFall,

                Sim.WalkStyle.WalkTrip,

                Sim.WalkStyle.Walk,

                Sim.WalkStyle.WerewolfWalk,

                Sim.WalkStyle.ZombieWalk,

                #region Costume Walk Styles
                Sim.WalkStyle.Dinosaur,
                Sim.WalkStyle.Astronaut,
                Sim.WalkStyle.Prince,
                Sim.WalkStyle.Princess,
                #endregion

                Sim.WalkStyle.BirdFlyAround,
                Sim.WalkStyle.MermaidDive,
                Sim.WalkStyle.ScubaDive,
                

                Sim.WalkStyle.AutoSelect,
                #endregion
                
            };
        #endregion

        /// <summary>
        /// Radius in meters for CanBePreferredLeader. A follower with a usable car takes the lead
        /// only within 8 m of the preferred leader, that is when the squared distance is under 64.
        /// </summary>
        static float kRangeForGoHereWithFollowerBeingLeader = 8;
        #endregion

        #region Route algorithms

        /// <summary>
        /// Persistable bookkeeping for a caller that requests walk styles on several Sims. It
        /// remembers what it requested for each Sim, so each style adds at most one reference to
        /// that Sim's count and is released exactly once.
        /// </summary>
        [Persistable]
        public class WalkStyleRequestHelper
        {
            //We track which requests we have made so the Sim's walk styles don't get out of whack in the event of a Lifetime Happiness Resetter.
            Gameplay.Utilities.PairedListDictionary<Sim, List<Sim.WalkStyle>> mWalkStyleRequests = new Gameplay.Utilities.PairedListDictionary<Sim, List<Sim.WalkStyle>>();

            /// <summary>
            /// Call this when you want to unrequest all walk styles and reset your WalkStyleRequestHelper.
            /// </summary>
            public void Clear()
            {
                // Releases every style this helper requested on every Sim before dropping the
                // records. Each Sim's counts therefore return to what they would be without this
                // helper.
                foreach (KeyValuePair<Sim, List<Sim.WalkStyle>> request in mWalkStyleRequests)
                {
                    foreach (Sim.WalkStyle walkStyle in request.Value)
                    {
                        request.Key.UnrequestWalkStyle(walkStyle);
                    }
                }
                mWalkStyleRequests.Clear();
            }
            /// <summary>
            /// Releases everything this helper holds for the Sim first, so afterwards this helper
            /// contributes only this one style to that Sim.
            /// </summary>
            public void ReplaceAllRequests(Sim sim, Sim.WalkStyle walkStyle)
            {
                UnrequestAll(sim);
                Request(sim, walkStyle);
            }

            public void Request(Sim sim, Sim.WalkStyle walkStyle)
            {
                List<Sim.WalkStyle> requestedWalkStyles;
                // The per-Sim list is created on the first request for that Sim.
                if (!mWalkStyleRequests.TryGetValue(sim, out requestedWalkStyles))
                {
                    //Create a new list of the requested walk styles.
                    requestedWalkStyles = new List<Sim.WalkStyle>();
                    mWalkStyleRequests.Add(sim, requestedWalkStyles);
                }

                //Make sure to only request the walk style once so it only has on reference count.
                if (!requestedWalkStyles.Contains(walkStyle))
                {
                    requestedWalkStyles.Add(walkStyle);
                    sim.RequestWalkStyle(walkStyle);
                }
            }

            /// <summary>
            /// Calls UnrequestWalkStyle only when this helper actually holds the style. Repeated or
            /// stray unrequests therefore cannot lower counts that belong to other requesters.
            /// </summary>
            public void Unrequest(Sim sim, Sim.WalkStyle walkStyle)
            {
                List<Sim.WalkStyle> requestedWalkStyles;
                if (mWalkStyleRequests.TryGetValue(sim, out requestedWalkStyles))
                {
                    if (requestedWalkStyles.Remove(walkStyle))
                    {
                        sim.UnrequestWalkStyle(walkStyle);
                    }
                }
            }

            /// <summary>
            /// Leaves the emptied list in the dictionary, and later requests reuse it.
            /// </summary>
            public void UnrequestAll(Sim sim)
            {
                List<Sim.WalkStyle> requestedWalkStyles;
                if (mWalkStyleRequests.TryGetValue(sim, out requestedWalkStyles))
                {
                    foreach (Sim.WalkStyle walkStyle in requestedWalkStyles)
                    {
                        sim.UnrequestWalkStyle(walkStyle);
                    }
                    requestedWalkStyles.Clear();
                }
            }
        }

        #region WalkStyleComparer
        /// <summary>
        /// Orders walk styles by reversed index in kWalkStylePriorities. A SortedList using this
        /// comparer puts AutoSelect, the last table entry, first and the top-priority style last.
        /// </summary>
        private class WalkStyleComparer : Comparer<Sim.WalkStyle>
        {
            private static readonly IDictionary<Sim.WalkStyle, int> sPriorities = new Dictionary<Sim.WalkStyle, int>();

            public static readonly IComparer<Sim.WalkStyle> Singleton = new WalkStyleComparer();

            /// <summary>
            /// Builds the style-to-index map once. A style listed twice would keep its later index.
            /// </summary>
            static WalkStyleComparer()
            {
                for (int i = 0; i < kWalkStylePriorities.Length; i++)
                {
                    sPriorities[kWalkStylePriorities[i]] = i;
                }
            }

            /// <summary>
            /// Returns index(y) minus index(x), which is negative when x has the larger index.
            /// Example: Compare(Run, Walk) is index(Walk) minus index(Run), which is positive
            /// because Run is listed earlier, so Run sorts after Walk. A style missing from the
            /// table throws from the dictionary indexer.
            /// </summary>
            public override int Compare(Sim.WalkStyle x, Sim.WalkStyle y)
            {
                return sPriorities[y] - sPriorities[x];
            }
        }
        #endregion
        #endregion

        #region BePushed
        /// <summary>
        /// Interaction that moves the actor out of the pusher's way. It plans a push route around
        /// the actor's own position and runs it without route-fail reactions. It may then take the
        /// actor out of its conversation, and finally it signals OnInteractionEnded.
        /// </summary>
        public class BePushed : Interaction<Sim, Sim>, IRouteFromInventoryOrSelfWithoutCarrying
        {
            public delegate void InteractionEndedDelegate();

            public static readonly InteractionDefinition Singleton = new Definition();

            public InteractionEndedDelegate OnInteractionEnded;
            public Sim Pusher;
            /// <summary>
            /// These start at the Sim tunables. A caller may set larger values, and Run raises them
            /// further for some species.
            /// </summary>
            public float PushAwayDistanceMin = SimRoutingComponent.kPushSimsAwayDistanceMin;
            public float PushAwayDistanceMax = SimRoutingComponent.kPushSimsAwayDistanceMax;

            protected override bool Run()
            {
                float minDistance = PushAwayDistanceMin;
                float maxDistance = PushAwayDistanceMax;

                // Species floors: each configured minimum and maximum is raised to the horse, foal
                // or dog tunable when it is smaller. Example: the defaults 0.6 and 2.5 become 2.0
                // and 4.0 for an adult horse or a deer, while a caller-set minimum of 3.0 stays
                // 3.0.
                if ((Actor.IsHorse && Actor.SimDescription.AdultOrAbove) || Actor.IsDeer)
                {
                    if (minDistance < SimRoutingComponent.kPushHorsesAwayDistanceMin)
                    {
                        minDistance = SimRoutingComponent.kPushHorsesAwayDistanceMin;
                    }
                    if (maxDistance < SimRoutingComponent.kPushHorsesAwayDistanceMax)
                    {
                        maxDistance = SimRoutingComponent.kPushHorsesAwayDistanceMax;
                    }
                }
                else if (Actor.IsFoal)
                {
                    if (minDistance < SimRoutingComponent.kPushFoalsAwayDistanceMin)
                    {
                        minDistance = SimRoutingComponent.kPushFoalsAwayDistanceMin;
                    }
                    if (maxDistance < SimRoutingComponent.kPushFoalsAwayDistanceMax)
                    {
                        maxDistance = SimRoutingComponent.kPushFoalsAwayDistanceMax;
                    }
                }
                else if (Actor.IsFullSizeDog && Actor.SimDescription.AdultOrAbove)
                {
                    if (minDistance < SimRoutingComponent.kPushDogsAwayDistanceMin)
                    {
                        minDistance = SimRoutingComponent.kPushDogsAwayDistanceMin;
                    }
                    if (maxDistance < SimRoutingComponent.kPushDogsAwayDistanceMax)
                    {
                        maxDistance = SimRoutingComponent.kPushDogsAwayDistanceMax;
                    }
                }

                // PlanRouteForPush plans at once. If that plan failed, DoRoute takes its failure
                // path.
                Route pushRoute = SimRoutingComponent.PlanRouteForPush(Actor, Pusher, minDistance, maxDistance);
                // Stops DoRoute from playing route-fail reactions or walking to a fallback point
                // when the push plan fails.
                pushRoute.DoRouteFail = false;
                bool succeeded = Actor.DoRoute(pushRoute);

                // Leave the conversation if we were pushed too far away from the other members.
                Conversation conversation = Actor.Conversation;
                // Averages the positions of the other members. If the actor ended farther than
                // ConversationExitRadius from that center, it leaves the conversation. Squared
                // lengths are compared so no square root is needed.
                if (conversation != null)
                {
                    Vector3 center = Vector3.Zero;
                    int count = 0;
                    foreach (Sim member in conversation.Members)
                    {
                        if (member != Actor)
                        {
                            center += member.Position;
                            count++;
                        }
                    }
                    center /= count;

                    Vector3 offset = Actor.Position - center;
                    if (offset.LengthSqr() > Conversation.ConversationExitRadius * Conversation.ConversationExitRadius)
                    {
                        Actor.SocialComponent.LeaveConversation();
                    }
                }

                // Raised whether or not the route succeeded.
                if (OnInteractionEnded != null)
                {
                    OnInteractionEnded();
                }

                return succeeded;
            }

            /// <summary>
            /// Test always returns true and StartInteraction is empty, so the push runs whatever
            /// the actor's state. The marker interfaces let the interaction run while the actor is
            /// on fire or during a fire.
            /// </summary>
            private class Definition : InteractionDefinition<Sim, Sim, BePushed>, IUsableWhileOnFire, IUsableDuringFire, IOverrideStartInteractionBehavior
            {
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair interaction)
                {
                    return Localization.LocalizeString(actor.IsFemale, "Gameplay/Actors/Sim/BePushed:InteractionName");
                }

                protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                public void StartInteraction(Sim actor, IGameObject target)
                {
                }
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Vehicle code raises the car events through the Trigger methods below. OnReset clears the
        /// car and hover-train subscribers.
        /// </summary>
        public delegate void CarSequenceEvent(Gameplay.Actors.Sim sim);

        public event CarSequenceEvent OnCarSequenceStarted;
        public event CarSequenceEvent OnPreCarFollowRoute;
        public event CarSequenceEvent OnCarSequenceFinished;
        public event CarSequenceEvent OnAllSimsEnteredCar;

        public delegate void BoatSequenceEvent(Gameplay.Actors.Sim sim);

        public event BoatSequenceEvent OnPreBoatFollowRoute;
        public event BoatSequenceEvent OnBoatSequenceFinished;

        public delegate void HoverTrainSequenceEvent(Gameplay.Actors.Sim sim);

        public event HoverTrainSequenceEvent OnPreHoverTrainFollowRoute;
        public event HoverTrainSequenceEvent OnHoverTrainSequenceFinished;

        private delegate void PushCompletedDelegate(Sim s);
        #endregion

        #region Fields
        /// <summary>
        /// Set through UsingStroller. While it is true, DoSingleRoute runs
        /// GetOutOfStrollerRouteAction after the base route.
        /// </summary>
        bool mbUsingStroller;
        /// <summary>
        /// Re-entry guard for OnAboutToStartFollowingRoute, so ModifyRouteForSpecies is not started
        /// again while it is already running.
        /// </summary>
        bool mbModifyingRouteForSpecies = false;

        /// <summary>
        /// Cast from the owning object in the constructor. It is null when the owner is not a Sim.
        /// </summary>
        private Sim mOwnerSim;

        /// <summary>
        /// Object whose exit routing slot footprint is locked by LockExitRoutingSlot.
        /// FreeExitRoutingSlot clears it.
        /// </summary>
        private IScriptProxy RouteCurrentObject;
        public Slot RoutePlannedExitSlot;

        public ObjectGuid LastStairsUsedGuid;
        /// <summary>
        /// DoRoute reads these two fields after routing to play a route-fail reaction at
        /// RouteFailureTurnJigBlocker, and then resets both.
        /// </summary>
        public bool HasRouteFailureFromTurnJig;
        public ObjectGuid RouteFailureTurnJigBlocker = ObjectGuid.InvalidObjectGuid;

        /// <summary>
        /// AboutToPlanRouteCallback clears this list before each plan. After a LockedRoom failure,
        /// DoRouteFailureBehavior reads it to choose a door to walk to.
        /// </summary>
        public List<Door> LockedDoorsDuringPlan = new List<Door>();

        /// <summary>
        /// Nonzero while a galloping skill gain is running. It holds the rate so that StopSkillGain
        /// stops exactly that gain.
        /// </summary>
        private float mRoutingRacingSkillGain;

        /// <summary>
        /// Request count for each walk style, sorted by WalkStyleComparer. A count of zero means
        /// the style is not requested.
        /// </summary>
        private SortedList<Sim.WalkStyle, int> mWalkStyleRequests;
        #endregion

        #region Constructors
        public SimRoutingComponent()
        {
        }

        /// <summary>
        /// A non-Sim owner leaves mOwnerSim null.
        /// </summary>
        public SimRoutingComponent(GameObject o) : base(o)
        {
            mOwnerSim = o as Sim;
        }
        #endregion

        #region Startup
        /// <summary>
        /// Subscribes the static pre-plan and post-plan handlers on Route, and SimShutdown removes
        /// them. Calls should be paired, because each call to SimStartup adds another subscription.
        /// </summary>
        public static void SimStartup()
        {
            Route.AboutToPlanCallback += new Route.AboutToPlanDelegate(AboutToPlanRouteCallback);
            Route.PostPlanCallback += new Route.PostPlanDelegate(PostPlanRouteCallback);
        }

        public static void SimShutdown()
        {
            Route.AboutToPlanCallback -= new Route.AboutToPlanDelegate(AboutToPlanRouteCallback);
            Route.PostPlanCallback -= new Route.PostPlanDelegate(PostPlanRouteCallback);
        }

        /// <summary>
        /// Resolves a Sim from a raw object id and returns the handle of the route its current
        /// action is following, or the route that action interrupted. Returns 0 when no Sim is
        /// found or the action is of neither kind.
        /// </summary>
        private static uint GetCurrentInactiveRoute(ulong objId)
        {
            ObjectGuid simId = new ObjectGuid(objId);
            Sim sim = simId.ObjectFromId<Sim>();
            if (sim != null)
            {
                RouteAction currentAction = sim.SimRoutingComponent.GetCurrentRouteAction();
                if (currentAction is FollowRouteAction)
                {
                    return (currentAction as FollowRouteAction).RouteToBeFollowed.Handle;
                }
                if (currentAction is RouteInterruptAction)
                {
                    return (currentAction as RouteInterruptAction).InterruptedRoute.Handle;
                }
            }
            return 0;
        }
        #endregion

        #region Overrides
        public override void OnStartup()
        {
            // Order matters here: the request table must exist before UpdateWalkStyle reads it.
            InitializeWalkStylePriorities();
            UpdateWalkStyle();

            // A Sim whose posture container is a tent bed keeps its footprint off, and so does a
            // Sim that is already routing.
            bool inTent = false;
            if (mOwnerSim != null && mOwnerSim.Posture != null)
            {
                IBed bed = mOwnerSim.Posture.Container as IBed;
                inTent = bed != null && bed.IsTent;
            }

            if (!IsRouting && !inTent)
            {
                EnableDynamicFootprint();
            }

            // Removing the handler before adding it keeps a single subscription if OnStartup runs
            // more than once. HasTravelingEventCallback guards the traveling callback the same
            // way.
            if (mOwnerSim != null && mOwnerSim.IsHorse)
            {
                if(!HasTravelingEventCallback(OnHorseRoutingCallback))
                {
                    AddTravellingEventCallback(OnHorseRoutingCallback, BeingRiddenPosture.kRidingCallbackTime);
                }
                OnRouteActionsFinished -= OnHorseDoneRoutingCallback;
                OnRouteActionsFinished += OnHorseDoneRoutingCallback;
            }
        }
        /// <summary>
        /// Undoes the horse and plant-sim subscriptions and stops any running plant walking effect
        /// before the base class disposes.
        /// </summary>
        public override void Dispose()
        {
            if (mOwnerSim != null && mOwnerSim.IsHorse)
            {
                OnRouteActionsFinished -= OnHorseDoneRoutingCallback;
            }

            if (mOwnerSim != null && mOwnerSim.SimDescription.IsPlantSim)
            {
                OnRouteActionsFinished -= OnPlantSimFinishRouteCallback;
            }

            if (mPlantSimWalkingEffect != null)
            {
                mPlantSimWalkingEffect.Stop(VisualEffect.TransitionType.HardTransition);
                mPlantSimWalkingEffect.Dispose();
                mPlantSimWalkingEffect = null;
            }

            base.Dispose();
        }
        
        #region Scripting Interface

        #region PushImmunity
        /// <summary>
        /// Timer state for ShouldIgnoreAllObstacles that is not persisted. The start time means
        /// something only while mbIgnoreAllObstaclesStartTimeValid is true.
        /// </summary>
        [Persistable(false)]
        float mfIgnoreAllObstaclesDuration = kIgnoreAllObstaclesDuration;

        [Persistable(false)]
        DateAndTime mIgnoreAllObstaclesStartTime;
        
        [Persistable(false)]
        bool mbIgnoreAllObstaclesStartTimeValid = false;

        /// <summary>
        /// Set through DisallowBeingPushed. When true, CanBePushedShared returns false. OnReset
        /// clears it.
        /// </summary>
        bool mbDisallowBeingPushed = false;

        /// <summary>
        /// When true, ShouldIgnoreAllObstacles returns true whatever the timer says. OnReset clears
        /// it.
        /// </summary>
        bool mbIgnoreAllObstaclesOverride = false;

        bool mbAllowPausingToLetOtherSimsPass = true;
        #endregion
        #endregion

        #endregion

        /// <summary>
        /// True while a route lead-in overlay that DoSingleRoute started is playing.
        /// OnOverlaysEnded clears it, and DoSingleRoute waits on it.
        /// </summary>
        bool mbRouteLeadInPlaying = false;
        /// <summary>
        /// Plant-sim walking effect. It is created while the Sim walks and is stopped and disposed
        /// when the route finishes, the Sim sits, rides or swims, the occult effects are removed,
        /// or the component is disposed.
        /// </summary>
        Sims3.SimIFace.VisualEffect mPlantSimWalkingEffect;       

        #region CarSequencesEvents
        /// <summary>
        /// Decided by posture alone: true while the Sim sits in a vehicle.
        /// </summary>
        public bool IsInCarSequence()
        {
            return OwnerSim.Posture is SittingInVehicle;
        }

        /// <summary>
        /// Each Trigger method raises its event with the owner Sim, and only when there are
        /// subscribers.
        /// </summary>
        public void TriggerOnCarSequenceStartedEvent()
        {
            if (OnCarSequenceStarted != null)
            {
                OnCarSequenceStarted(OwnerSim);
            }
        }

        public void TriggerOnPreCarFollowRouteEvent()
        {
            if (OnPreCarFollowRoute != null)
            {
                OnPreCarFollowRoute(OwnerSim);
            }
        }

        public void TriggerOnCarSequenceFinishedEvent()
        {
            if (OnCarSequenceFinished != null)
            {
                OnCarSequenceFinished(OwnerSim);
            }
        }

        public void TriggerOnAllSimsEnteredCarEvent()
        {
            if(OnAllSimsEnteredCar != null)
            {
                OnAllSimsEnteredCar(OwnerSim);
            }
        }
        #endregion

        #region BoatSequenceEvents
        public bool IsInBoatSequence()
        {
            return OwnerSim.Posture is SittingInBoat;
        }

        public void TriggerOnPreBoatFollowRouteEvent()
        {
            if (OnPreBoatFollowRoute != null)
            {
                OnPreBoatFollowRoute(OwnerSim);
            }
        }
       
        public void TriggerOnBoatSequenceFinishedEvent()
        {
            if (OnBoatSequenceFinished != null)
            {
                OnBoatSequenceFinished(OwnerSim);
            }
        }
        #endregion

        #region HoverTrainSequenceEvents
        public void TriggerOnPreHoverTrainFollowRouteEvent()
        {
            if (OnPreHoverTrainFollowRoute != null)
            {
                OnPreHoverTrainFollowRoute(OwnerSim);
            }
        }

        public void TriggerOnHoverTrainSequenceFinishedEvent()
        {
            if (OnHoverTrainSequenceFinished != null)
            {
                OnHoverTrainSequenceFinished(OwnerSim);
            }
        }
        #endregion

        #region Dynamic Footprint Attributes

        /// <summary>
        /// Push immunity timer used by CanBePushed, not persisted. The start time counts only while
        /// mbPushImmunityStartTimeValid is true.
        /// </summary>
        [Persistable(false)]
        bool mbPushImmunityStartTimeValid = false;
        
        [Persistable(false)]
        float mfPushImmunityDuration = 15;

        [Persistable(false)]
        DateAndTime mPushImmunityStartTime;

        /// <summary>
        /// RequestMidRoutePush sets this flag and the DoRoute loop consumes it by calling
        /// MidRouteBePushed. mbCurrentlyInPush is true while that push route runs.
        /// </summary>
        bool mbPushRequested = false;
        
        bool mbCurrentlyInPush = false;
        
        /// <summary>
        /// Pusher and radii stored by RequestMidRoutePush for the next MidRouteBePushed.
        /// </summary>
        Sim mPusherSim = null;

        float mfMinPushRadius = 2.0f;
        
        float mfMaxPushRadius = 5.0f;
        #endregion

        public bool UsingStroller
        {
            get { return mbUsingStroller; }
            set { mbUsingStroller = value; }
        }

        #region Scripting Interface
        public bool DisallowBeingPushed
        {
            get
            {
                return mbDisallowBeingPushed;
            }
            set
            {
                mbDisallowBeingPushed = value;
            }
        }

        /// <summary>
        /// The getter has a side effect: once the timer has run longer than
        /// mfIgnoreAllObstaclesDuration, it clears the valid flag. The setter sets only the
        /// override, not the timer.
        /// </summary>
        public bool ShouldIgnoreAllObstacles
        {
            get
            {
                if (mbIgnoreAllObstaclesOverride)
                {
                    return true;
                }
                else
                {
                    if (mbIgnoreAllObstaclesStartTimeValid)
                    {
                        //Check the duration of time.
                        float fDuration = SimClock.ElapsedTime(TimeUnit.Minutes, mIgnoreAllObstaclesStartTime);

                        // Example: a timer started for 30 minutes and read 31 minutes later
                        // returns false and stops the timer. Read at 29 minutes, it returns true.
                        if (fDuration > mfIgnoreAllObstaclesDuration)
                        {
                            mbIgnoreAllObstaclesStartTimeValid = false;
                            return false;
                        }

                        //We are still checking the duration.
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            set
            {
                mbIgnoreAllObstaclesOverride = value;
            }
        }

        public bool AllowPausingToLetOtherSimsPass
        {
            get
            {
                return mbAllowPausingToLetOtherSimsPass;
            }
            set
            {
                mbAllowPausingToLetOtherSimsPass = value;
            }
        }

        /// <summary>
        /// Null for a non-Sim owner.
        /// </summary>
        public Sim OwnerSim
        {
            get
            {
                return mOwnerSim;
            }
        }
        #endregion

        #region Do Route and Related Functions
        #region Walk Styles


        #region Add-On Walk Styles
        /// <summary>
        /// Result of UpdateWalkStyle: the highest-priority requested style, or AutoSelect when
        /// nothing is requested.
        /// </summary>
        private Sim.WalkStyle mSimWalkStyle;

        public Sim.WalkStyle SimWalkStyle
        {
            get
            {
                return mSimWalkStyle;
            }
            set
            {
                this.mSimWalkStyle = value;
            }
        }

        /// <summary>
        /// Reads the style actually being animated from the first route action's steering adaptor.
        /// When no route is being followed it falls back to Walk for non-pets and PetWalk for pets.
        /// This can differ from SimWalkStyle, which is the requested style.
        /// </summary>
        public Sim.WalkStyle CurrentWalkStyle
        {
            get
            {
                // if we have not actually started moving yet, we don't know
                // what our walk style is 
                if (mRouteActions.Count > 0)
                {
                    FollowRouteAction frm = mRouteActions[0] as FollowRouteAction;
                    if (frm != null && frm.SteeringAdaptor != null)
                    {
                        return SimWalkStyleRules.GetWalkStyleForLocomotionState(frm.SteeringAdaptor.GetWalkStyleNameHash());
                    }
                }
                if (!mOwnerSim.IsPet)
                {
                    return Sim.WalkStyle.Walk;
                }

                return Sim.WalkStyle.PetWalk;
            }
        }
        #endregion
        #endregion
        #region Attribute Accessors
        /// <summary>
        /// Read-only accessors that expose the tunables above to other classes.
        /// </summary>
        public static int AvoidanceReplanCheckFrequencyMin
        {
            get { return kAvoidanceReplanCheckFrequencyMin;  }
        }

        public static int AvoidanceReplanCheckFrequencyMax
        {
            get { return kAvoidanceReplanCheckFrequencyMax; }
        }

        public static int AvoidanceReplanCheckOffsetMin
        {
            get { return kAvoidanceReplanCheckOffsetMin; }
        }

        public static int AvoidanceReplanCheckOffsetMax
        {
            get { return kAvoidanceReplanCheckOffsetMax; }
        }

        public static float DefaultStandAndWaitDuration
        {
            get { return kDefaultStandAndWaitDuration; }
        }

        public static float MinimumPostPushStandAndWaitDuration
        {
            get { return kMinimumPostPushStandAndWaitDuration; }
        }

        public static float MaximumPostPushStandAndWaitDuration
        {
            get { return kMaximumPostPushStandAndWaitDuration; }
        }
        
        public static float DefaultImmuneToPushesDuration
        {
            get { return kDefaultImmuneToPushesDuration; }
        }

        public static float OnEmergencyGetAwayRouteStartedImmuneToPushesDuration
        {
            get { return kOnEmergencyGetAwayRouteStartedImmuneToPushesDuration; }
        }
        
        public static float OnRouteStartedImmuneToPushesDuration
        {
            get { return kOnRouteStartedImmuneToPushesDuration; }
        }
        
        public static float DefaultIgnoreAllObstaclesDuration
        {
            get { return kIgnoreAllObstaclesDuration; }
        }

        public static float EndOfPortalInvicibilityDuration
        {
            get { return kEndOfPortalInvicibilityDuration; }
        }
       
        public static float PushSimsCheckDistance
        {
            get { return kPushSimsCheckDistance; }
        }

        public static float PushSimsAwayDistanceMin
        {
            get { return kPushSimsAwayDistanceMin; }
        }

        public static float PushSimsAwayDistanceFromFootprintMin
        {
            get { return kPushSimsAwayDistanceFromFootprintMin; }
        }

        public static float PushSimsAwayDistanceMax
        {
            get { return kPushSimsAwayDistanceMax; }
        }

        public static float PushHorsesAwayDistanceMin
        {
            get { return kPushHorsesAwayDistanceMin; }
        }

        public static float PushHorsesAwayDistanceMax
        {
            get { return kPushHorsesAwayDistanceMax; }
        }

        public static float PushFoalsAwayDistanceMin
        {
            get { return kPushFoalsAwayDistanceMin; }
        }

        public static float PushFoalsAwayDistanceMax
        {
            get { return kPushFoalsAwayDistanceMax; }
        }

        public static float PushDogsAwayDistanceMin
        {
            get { return kPushDogsAwayDistanceMin; }
        }

        public static float PushDogsAwayDistanceMax
        {
            get { return kPushDogsAwayDistanceMax; }
        }

        public static float TotalSimMinutesToWaitForSimsToBePushed
        {
            get { return kTotalSimMinutesToWaitForSimsToBePushed; }
        }

        public static float DistanceMustSaveInOrderToUseSubway
        {
            get { return kDistanceMustSaveInOrderToUseSubway; }
        }

        public static float NPCSubwayUseChance
        {
            get { return kNPCSubwayUseChance; }
        }
        #endregion

        #region Walk Style Request / Unrequest Functions
        /// <summary>
        /// Take a collection of walk styles and populate mWalkStyleRequests with them
        /// </summary>
        /// <example>
        /// mWalkStyleRequests[Sim.WalkStyle.SomeWalkStyle] = 0;
        /// </example>
        void InitializeWalkStylePriorities()
        {
            // On the first run, the table is built with every listed style at zero.
            if (mWalkStyleRequests == null)
            {
                mWalkStyleRequests = new SortedList<Sim.WalkStyle, int>(WalkStyleComparer.Singleton);
                foreach (Sim.WalkStyle walkStyle in kWalkStylePriorities)
                {
                    mWalkStyleRequests.Add(walkStyle, 0);
                }
            }
            else
            {
                // An existing table, such as a loaded one, is rebuilt with the current comparer
                // and keeps its counts. Any style listed in kWalkStylePriorities but missing from
                // the table is then added at zero.
                mWalkStyleRequests = new SortedList<Sim.WalkStyle, int>(mWalkStyleRequests, WalkStyleComparer.Singleton);
                foreach (Sim.WalkStyle walkStyle in kWalkStylePriorities)
                {
                    if (!mWalkStyleRequests.ContainsKey(walkStyle))
                    {
                        mWalkStyleRequests.Add(walkStyle, 0);
                    }
                }
            }
        }

        /// <summary>
        /// This is called when an object wants to increment its walk style request count for
        /// this walk style
        /// </summary>
        /// <param name="walkStyle">The walk style to requst</param>
        public void RequestWalkStyle(Sim.WalkStyle walkStyle)
        {
            // Counts are reference counts, so two requests need two unrequests. The style must be
            // in the table, or the indexer throws.
            ++mWalkStyleRequests[walkStyle];
            UpdateWalkStyle();
        }

        /// <summary>
        /// This is called when an object wants to decrement its walk style request
        /// count for this walk style
        /// </summary>
        /// <param name="walkStyle">The walk style to unrequest</param>
        public void UnrequestWalkStyle(Sim.WalkStyle walkStyle)
        {
            // Clamped at zero, so extra unrequests leave the style at zero instead of building up
            // a debt.
            mWalkStyleRequests[walkStyle] = Math.Max(0, mWalkStyleRequests[walkStyle] - 1);
            UpdateWalkStyle();
        }

        /// <summary>
        /// Quickly verify that a sim has a requested walk style
        /// </summary>
        /// <param name="walkStyle"></param>
        /// <returns></returns>
        public bool IsWalkStyleRequested(Sim.WalkStyle walkStyle)
        {
            // Throws for a style that is not in the table, like the other accessors.
            return mWalkStyleRequests[walkStyle] > 0;
        }
        /// <summary>
        /// Clear this walkstyle out of the dictionary
        /// </summary>
        /// <param name="walkStyle">Walkstyle to clear</param>
        public void ClearWalkStyle(Sim.WalkStyle walkStyle)
        {
            // Drops every outstanding request for this style at once, whatever the count.
            mWalkStyleRequests[walkStyle] = 0;
            UpdateWalkStyle();
        }
        /// <summary>
        /// Update the sim's active walkstyle - this is called automatically
        /// whenever ClearWalkStyle(), UnrequestWalkStyle(), RequestWalkStyle is called
        /// </summary>
        public void UpdateWalkStyle()
        {
            // Scans from the last entry, which is the highest priority under WalkStyleComparer.
            // Example: with Walk at 1 request and Run at 2, Run is met first and becomes
            // mSimWalkStyle.
            for (int i = mWalkStyleRequests.Count - 1; i >= 0; i--)
            {
                // we are alway of the highest priority walk style that is requested
                if (mWalkStyleRequests.Values[i] > 0)
                {
                    mSimWalkStyle = mWalkStyleRequests.Keys[i];
                    return;
                }
            }
            mSimWalkStyle = Sim.WalkStyle.AutoSelect;
        }
        #endregion

        #region Dynamic Footprint Helper Functions
        /// <summary>
        /// False when no footprint has been created yet.
        /// </summary>
        public bool IsDynamicFootprintEnabled()
        {
            return mDynamicFootprint != null && mDynamicFootprint.Enabled;
        }

        /// <summary>
        /// Creates the footprint on first use, bound to mOwnerSim.
        /// </summary>
        public void EnableDynamicFootprint()
        {
            if (mDynamicFootprint == null)
            {
                mDynamicFootprint = new DynamicSimFootprint(mOwnerSim);
            }
            mDynamicFootprint.Enabled = true;
        }

        public void DisableDynamicFootprint()
        {
            if (mDynamicFootprint != null)
            {
                mDynamicFootprint.Enabled = false;
            }
        }

        /// <summary>
        /// Switching an enabled footprint off and on refreshes it. A disabled footprint stays
        /// disabled, though it is created if missing.
        /// </summary>
        public void ForceUpdateDynamicFootprint()
        {
            if (mDynamicFootprint == null)
            {
                mDynamicFootprint = new DynamicSimFootprint(mOwnerSim);
            }
            if (mDynamicFootprint.Enabled)
            {
                mDynamicFootprint.Enabled = false;
                mDynamicFootprint.Enabled = true;
            }
        }

        DynamicSimFootprint mDynamicFootprint = null;
        /// <summary>
        /// Save-and-restore state for the PreUpdateDynamicFootprint and PostUpdateDynamicFootprint
        /// pair. The pair must be called in order and not nested, because a second Pre call would
        /// overwrite the saved state.
        /// </summary>
        bool mbInUpdate = false;
        bool mbLastEnabledState = false;

        /// <summary>
        /// Turns the footprint off for the update and remembers whether it was on, so
        /// PostUpdateDynamicFootprint can restore that state.
        /// </summary>
        public void PreUpdateDynamicFootprint()
        {
            mbInUpdate = true;
            if (mDynamicFootprint != null)
            {
                mbLastEnabledState = mDynamicFootprint.Enabled;
                mDynamicFootprint.Enabled = false;
            }
        }

        public void PostUpdateDynamicFootprint()
        {
            mbInUpdate = false;
            if (mDynamicFootprint != null)
            {
                mDynamicFootprint.Enabled = mbLastEnabledState;
            }
        }
        #endregion

        #region PushImmunity
        /// <summary>
        /// Starts the obstacle-ignoring timer from now with the default tunable of 30 minutes.
        /// Starting again overwrites any running timer.
        /// </summary>
        public void StartIgnoringObstacles()
        {
            mIgnoreAllObstaclesStartTime = SimClock.CurrentTime();
            mfIgnoreAllObstaclesDuration = DefaultIgnoreAllObstaclesDuration;
            mbIgnoreAllObstaclesStartTimeValid = true;
        }

        public void StartIgnoringObstacles(float durationInSimMinutes)
        {
            mIgnoreAllObstaclesStartTime = SimClock.CurrentTime();
            mfIgnoreAllObstaclesDuration = durationInSimMinutes;
            mbIgnoreAllObstaclesStartTimeValid = true;
        }

        /// <summary>
        /// Stops only the timer. An override set through ShouldIgnoreAllObstacles stays in force.
        /// </summary>
        public void StopIgnoringObstacles()
        {
            mbIgnoreAllObstaclesStartTimeValid = false;
        }

        public void StartPushImmunity()
        {
            StartPushImmunity(DefaultImmuneToPushesDuration);
        }

        /// <summary>
        /// Restarts the immunity window from now. A shorter duration replaces a longer one that is
        /// still running.
        /// </summary>
        public void StartPushImmunity(float fDuration)
        {
            mPushImmunityStartTime = SimClock.CurrentTime();
            mbPushImmunityStartTimeValid = true;
            mfPushImmunityDuration = fDuration;
        }

        public void StopPushImmunity()
        {
            mbPushImmunityStartTimeValid = false;
        }
        #endregion

        #region Route functions
        /// <summary>
        /// True from RequestMidRoutePush until the push finishes or ClearPush runs.
        /// </summary>
        public bool IsInvolvedInPush
        {
            get { return ((mbPushRequested == true) || (mbCurrentlyInPush == true)); }
        }

        /// <summary>
        /// Combines the shared checks with timed immunity, an ongoing push and obstacle ignoring.
        /// Like ShouldIgnoreAllObstacles, the getter clears an expired immunity timer. Example:
        /// immunity started for 5 minutes and checked after 6 has ended, so the Sim can be pushed
        /// if nothing else prevents it.
        /// </summary>
        public bool CanBePushed
        {
            get
            {
                if (!CanBePushedShared)
                {
                    return false;
                }
                bool bIsCurrentlyImmuneByTime = false;

                if (mbPushImmunityStartTimeValid)
                {
                    //Check the duration of time.
                    float fDuration = SimClock.ElapsedTime(TimeUnit.Minutes, mPushImmunityStartTime);

                    if (fDuration > mfPushImmunityDuration)
                    {
                        mbPushImmunityStartTimeValid = false;
                    }
                    else
                    {
                        bIsCurrentlyImmuneByTime = true;
                    }
                }


                return (bIsCurrentlyImmuneByTime == false && IsInvolvedInPush == false && ShouldIgnoreAllObstacles == false);
            }
        }

        /// <summary>
        /// Checks shared by CanBePushed and CanBePushedWithWait. The Sim must not be destroyed,
        /// running or galloping as a pet, in a routing chain that cannot be traced back, seated in
        /// a vehicle or boat, or attached to a routing parent, and pushing must not be disallowed.
        /// </summary>
        private bool CanBePushedShared
        {
            get
            {
                if (mOwnerSim.HasBeenDestroyed == true)
                {
                    return false;
                }

                if ((mOwnerSim.SimRoutingComponent.CurrentWalkStyle == Sim.WalkStyle.PetRun) ||
                    (mOwnerSim.SimRoutingComponent.CurrentWalkStyle == Sim.WalkStyle.PetGallopFaster) ||
                    (mOwnerSim.SimRoutingComponent.CurrentWalkStyle == Sim.WalkStyle.PetGallopFastest))
                {
                    return false;
                }

                // When the owner has a Sim as its routing parent, the slave chain check runs on
                // that parent instead.
                Sim simToConsidered = mOwnerSim;

                if (simToConsidered.RoutingComponent != null)
                {
                    if (simToConsidered.RoutingComponent.RoutingParent is Sim)
                    {
                        simToConsidered = (simToConsidered.RoutingComponent.RoutingParent as Sim);
                    }
                }

                // IsSlaveRoute fills the slave list and reports through the flag whether the chain
                // back to an independent router is broken. Only that broken case blocks a push
                // here.
                List<GameObject> slaves = new List<GameObject>();
                bool bCouldNotCompletePathBackAndHasSlaves = false;

                if (simToConsidered != null &&
                     simToConsidered.IsRouting &&
                     IsSlaveRoute(simToConsidered, ref slaves, ref bCouldNotCompletePathBackAndHasSlaves, null))
                {
                    // Only return that we can't be pushed if the chain of slaves can't be followed all the way 
                    // back to an object that doesn't depend on another object for routing.
                    if (bCouldNotCompletePathBackAndHasSlaves == true)
                    {
                        return false;
                    }
                }

                if (mOwnerSim.Posture is SittingInVehicle || mOwnerSim.Posture is SittingInBoat)
                {
                    return false;
                }

                // Any routing parent blocks a push, even when the chain check above passed.
                if (mOwnerSim.RoutingComponent.RoutingParent != null)
                {
                    return false;
                }

                if (DisallowBeingPushed == true)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Same as CanBePushed without the timed immunity check, so a Sim still inside its immunity
        /// window qualifies.
        /// </summary>
        public bool CanBePushedWithWait
        {
            get
            {
                if (CanBePushedShared == false)
                {
                    return false;
                }

                return (IsInvolvedInPush == false && ShouldIgnoreAllObstacles == false);
            }
        }

        /// <summary>
        /// Accepted only while the Sim is routing and pushable; otherwise it returns false and
        /// changes nothing. The push itself runs later inside the DoRoute loop.
        /// </summary>
        public bool RequestMidRoutePush(Sim pusher, float fMinRadius, float fMaxRadius)
        {
            if (IsRouting == true && CanBePushed == true)
            {
                mbPushRequested = true;
                mbCurrentlyInPush = false;
                mPusherSim = pusher;
                mfMinPushRadius = fMinRadius;
                mfMaxPushRadius = fMaxRadius;
                // Causes the Sim to stop at the current position and decompose the current route
                // into a queue ready to be unwound when we are finished getting pushed out of the way.
                mOwnerSim.AddExitReason(ExitReason.MidRoutePushRequested);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Plans a route, without running it, that moves the pushee a short way within its current
        /// room. Three radial destinations cover both sides and the full circle. The two side
        /// destinations have weight 5, so the planner favors a sideways step.
        /// </summary>
        static Route PlanRouteForPush(Sim pushee, Sim pusher, float fMinRadius, float fMaxRadius)
        {
            Route txr = pushee.CreateRoute();
            txr.ClearDestinationList();

            // Restricts the destinations to the pushee's current lot and room.
            txr.SetValidRooms(pushee.LotCurrent.LotId, new int[] { pushee.RoomId });

            // Choose an angular arc to the side of, opposite side of and all around the pushee.
            // Try all 3 arcs in the wider area between the min distance and the max distance.

            txr.SetOption(Route.RouteOption.ExecutionFromNonSimTaskAllowed, true);
            // Lets the push route itself ask Sims standing at its end to move.
            txr.SetOption(Route.RouteOption.GeneratePushRequestIfStaticExists, true);

            const float kDegreesFor45Degrees = 45f;
            float kRadiansFor45Degrees = MathUtils.Degree2Radian(kDegreesFor45Degrees);
            const float kPreferredSpacing = 0.2f;

            RadialRangeDestination rrdFront = new RadialRangeDestination();
            rrdFront.Weight = 5f;
            rrdFront.mCenterPoint = pushee.Position;
            rrdFront.mfMinRadius = fMinRadius;
            rrdFront.mfMaxRadius = fMaxRadius;
            // The preferred radius is the midpoint: a minimum of 0.6 and a maximum of 2.5 give
            // 1.55 m.
            rrdFront.mfPreferredRadius = (fMinRadius + fMaxRadius) * 0.5f;
            rrdFront.mConeVector = pushee.SideVector;
            // Each side destination is a 45-degree cone around the side vector. The back one uses
            // the negated side vector, so together they cover both sides.
            rrdFront.mfConeAngle = kRadiansFor45Degrees;
            rrdFront.mfPreferredSpacing = kPreferredSpacing;
            rrdFront.ScoreFunctionWeights[0] = 1.5f;
            rrdFront.ScoreFunctionWeights[6] = 0.1f;

            RadialRangeDestination rrdBack = new RadialRangeDestination();
            rrdBack.Weight = 5f;
            rrdBack.mCenterPoint = pushee.Position;
            rrdBack.mfMinRadius = fMinRadius;
            rrdBack.mfMaxRadius = fMaxRadius;
            rrdBack.mfPreferredRadius = (fMinRadius + fMaxRadius) * 0.5f;
            rrdBack.mConeVector = pushee.SideVector * -1;
            rrdBack.mfConeAngle = kRadiansFor45Degrees;
            rrdBack.mfPreferredSpacing = kPreferredSpacing;
            rrdBack.ScoreFunctionWeights[0] = 1.5f;
            rrdBack.ScoreFunctionWeights[6] = 0.1f;

            // The full-circle fallback has no cone and keeps its default weight.
            RadialRangeDestination rrdMiddle = new RadialRangeDestination();
            rrdMiddle.mCenterPoint = pushee.Position;
            rrdMiddle.mfMinRadius = fMinRadius;
            rrdMiddle.mfMaxRadius = fMaxRadius;
            rrdMiddle.mfPreferredRadius = (fMinRadius + fMaxRadius) * 0.5f;
            rrdMiddle.mfPreferredSpacing = kPreferredSpacing;
            rrdMiddle.ScoreFunctionWeights[0] = 1.5f;
            rrdMiddle.ScoreFunctionWeights[6] = 0.1f;

            txr.AddDestination(rrdFront);
            txr.AddDestination(rrdBack);
            txr.AddDestination(rrdMiddle);

            txr.Plan();

            return txr;
        }

        /// <summary>
        /// Cancels a requested or running push by removing the exit reason and resetting both
        /// flags. The stored pusher and radii are left unchanged.
        /// </summary>
        public void ClearPush()
        {
            mOwnerSim.RemoveExitReason(ExitReason.MidRoutePushRequested);            
            mbPushRequested = false;
            mbCurrentlyInPush = false;
        }
        
        /// <summary>
        /// Runs the push route requested earlier, then stands in place for a random 1.5 to 5
        /// minutes. The finally block always restarts the default push immunity and clears both
        /// push flags.
        /// </summary>
        bool MidRouteBePushed(bool oldRouteExecutionFromNonSimTaskIsSafe)
        {
            bool bResult = false;

            try
            {

                mbCurrentlyInPush = true;

                // The exit reason has already stopped the route, and removing it lets the push
                // route run.
                mOwnerSim.RemoveExitReason(ExitReason.MidRoutePushRequested);

                Route txr = PlanRouteForPush(mOwnerSim, mPusherSim, mfMinPushRadius, mfMaxPushRadius);
                // The push route takes over the interrupted route's setting for running outside
                // the Sim's own task.
                txr.ExecutionFromNonSimTaskIsSafe = oldRouteExecutionFromNonSimTaskIsSafe;
                // Overlays are off for the push route.
                bResult = DoSingleRoute(txr, false);

                // Stand and wait for a bit after being pushed.
                new StandAndWaitController()
                {
                    Duration = RandomUtil.GetFloat(MinimumPostPushStandAndWaitDuration, MaximumPostPushStandAndWaitDuration)
                }.Run(OwnerSim);
            }
            finally
            {
                StartPushImmunity();

                mbPushRequested = false;
                mbCurrentlyInPush = false;
            }

            return bResult;
        }
        #endregion


        #region Other Routing Overrides
        /// <summary>
        /// After the base reset, clears the car and hover-train event subscribers, the
        /// ignore-obstacles override and the disallow-push flag.
        /// </summary>
        public override void OnReset()
        {
            base.OnReset();

            OnCarSequenceStarted = null;
            OnCarSequenceFinished = null;

            OnPreCarFollowRoute = null;
            OnAllSimsEnteredCar = null;

            mbIgnoreAllObstaclesOverride = false;
            mbDisallowBeingPushed = false;

            OnPreHoverTrainFollowRoute = null;
            OnHoverTrainSequenceFinished = null;
        }
        #endregion

        /// <summary>
        /// Same lookup as CurrentWalkStyle, except it falls back to Walk for pets too when no route
        /// is being followed.
        /// </summary>
        public Sim.WalkStyle GetWalkStyle()
        {
            Sim.WalkStyle eWalkStyle = Sim.WalkStyle.Walk;

            if (mRouteActions.Count > 0)
            {

                FollowRouteAction frm = mRouteActions[0] as FollowRouteAction;
                if (frm != null && frm.SteeringAdaptor != null)
                {
                    
                    uint stateNameKey = frm.SteeringAdaptor.GetWalkStyleNameHash();

                    eWalkStyle = SimWalkStyleRules.GetWalkStyleForLocomotionState(stateNameKey);
                }
            }

            return eWalkStyle;
        }
        #endregion

        #region Overlays

        #region Don't need overlays
        /// <summary>
        /// Only PlantSim gets routing effects: a finish callback that stops the effect and a
        /// traveling callback that starts it. Removing before adding, and the
        /// HasTravelingEventCallback check, keep a single subscription of each.
        /// </summary>
        public void SetUpOccultWalkingEffects(Sims3.UI.Hud.OccultTypes occultType)
        {
            switch (occultType)
            {
                case Sims3.UI.Hud.OccultTypes.PlantSim:
                    {
                        OnRouteActionsFinished -= OnPlantSimFinishRouteCallback;
                        OnRouteActionsFinished += OnPlantSimFinishRouteCallback;

                        if (!HasTravelingEventCallback(OnPlantSimRoutingCallback))
                        {
                            AddTravellingEventCallback(OnPlantSimRoutingCallback, OccultPlantSim.kRountingCallbackTime);
                        }
                    }
                    break;
                default:
                    break;
            }
           
        }

        /// <summary>
        /// Undoes SetUpOccultWalkingEffects for PlantSim and hard-stops the effect if it is
        /// showing.
        /// </summary>
        public void RemoveOccultWalkingEffects(Sims3.UI.Hud.OccultTypes occultTypes)
        {
            switch (occultTypes)
            {
                case Sims3.UI.Hud.OccultTypes.PlantSim:
                    {
                        OnRouteActionsFinished -= OnPlantSimFinishRouteCallback;
                        RemoveTravellingEventCallback(OnPlantSimRoutingCallback);

                        if (mPlantSimWalkingEffect != null)
                        {
                            mPlantSimWalkingEffect.Stop(VisualEffect.TransitionType.HardTransition);
                            mPlantSimWalkingEffect.Dispose();
                            mPlantSimWalkingEffect = null;
                        }

                    }
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region Obsolete Overlays

        /// <summary>
        /// DoSingleRoute registers this and OnRouteFinished at a segment near the end of the route
        /// and at its end, so lead-in overlays and facial idles stop before arrival.
        /// </summary>
        void OnAboutToFinishRoute(Route r, RouteEvent re)
        {
            CleanupOverlays();
        }

        void OnRouteFinished(Route r, RouteEvent re)
        {
            CleanupOverlays();
        }

        /// <summary>
        /// Fires a gallop puff at the hoof named by the animation event. It fires only when the
        /// seasons pack is missing, seasons are off, or the terrain weather is Normal.
        /// </summary>
        void HorseDeerRoutingEffectsCallback(Route route, RouteEvent routeEvent)
        {
            if (!GameUtils.IsInstalled(ProductVersion.EP8) || !SeasonsManager.Enabled || WeatherControl.Settings.WeatherTerrain == WeatherTerrainType.Normal)
            {
                // A slot of 0 means the event was not a hoof event, and no effect is fired.
                Slot slot = 0;

                switch (routeEvent.Data)
                {
                    case (uint)HorseRoutingEvents.RightMid2: //RIGHT_MID_2
                        slot = Sim.FXJoints.RightMid2;
                        break;
                    case (uint)HorseRoutingEvents.LeftMid2: //LEFT_MID_2
                        slot = Sim.FXJoints.LeftMid2;
                        break;
                    case (uint)HorseRoutingEvents.RightToe2: //RIGHT_TOE_2
                        slot = Sim.FXJoints.RightToe2;
                        break;
                    case (uint)HorseRoutingEvents.LeftToe2: //LEFT_TOE_2
                        slot = Sim.FXJoints.LeftToe2;
                        break;
                    default:
                        break;
                }

                if (slot != 0)
                {
                    VisualEffect.FireOneShotEffect(kHorseGallopFxName, mOwnerSim, slot, VisualEffect.TransitionType.HardTransition);
                }
            }
        }

        /// <summary>
        /// Turns the deep-snow effects for puppies and kittens off or on from the route's snow pose
        /// events. Other event types are ignored.
        /// </summary>
        private void PuppyKittenSnowLevelCallback(Route route, RouteEvent routeEvent)
        {
            if (routeEvent.EventType == RouteEvent.tEventType.WasInDeepSnowOffSimPose)
            {
                mOwnerSim.DeepSnowEffectManager.StopAllDeepSnowEffects(false);
            }
            else if (routeEvent.EventType == RouteEvent.tEventType.WasInDeepSnowOnSimPose)
            {
                mOwnerSim.DeepSnowEffectManager.PlayDeepSnowEffect(true, true);
            }
        }

        /// <summary>
        /// Overlays are stopped only when a lead-in was started, but the facial idle is always
        /// stopped.
        /// </summary>
        void CleanupOverlays()
        {
            if (mbRouteLeadInPlaying)
            {
                mOwnerSim.OverlayComponent.StopAllOverlays();
            }
            mOwnerSim.IdleManager.StopFacialIdle(true);
        }

        /// <summary>
        /// Unsubscribes itself once the lead-in overlay ends, which also ends DoSingleRoute's wait
        /// loop.
        /// </summary>
        void OnOverlaysEnded()
        {
            if (mbRouteLeadInPlaying)
            {
                mbRouteLeadInPlaying = false;
                mOwnerSim.OverlayComponent.OverlaysEnded -= OnOverlaysEnded;
            }
        }
        #endregion

        #region Obsolete Use of RouteFail

        /// <summary>
        /// Builds a fallback route for a failed plan. It first tries near the blocker object when
        /// that object is valid and IgnoreMyBlocker is set, and otherwise near the blocker
        /// location. It returns null when the location is zero. The failed route object itself is
        /// reused and replanned.
        /// </summary>
        private Route GetRouteFailPath(Route r)
        {
            Route failPath = null;
            ObjectGuid blocker = new ObjectGuid(r.PlanResult.mBlockerObjectId);
            IGameObject obj = GameObject.GetObject(blocker);
            if (blocker.IsValid && r.GetOption(Route.RouteOption.IgnoreMyBlocker) && obj != null)
            {
                failPath = GetRouteFailPathNearObject(r, obj);
            }

            // Also taken when the object-based attempt was made but did not plan.
            if (failPath == null || !failPath.PlanResult.Succeeded())
            {
                Vector3 routeFailLocation = r.PlanResult.mBlockerLocation;
                if (routeFailLocation.IsSimilarTo(Vector3.Zero))
                {
                    failPath = null;
                }
                else
                {
                    failPath = GetRouteFailPathToLocation(r, r.PlanResult.mBlockerLocation);
                }
            }
           
            return failPath;
        }

        /// <summary>
        /// Replans r to between 1 and 3 m from the object's floor position, within the object's lot
        /// and room, ignoring routing slots. Route-fail reactions are off for this fallback.
        /// </summary>
        private Route GetRouteFailPathNearObject(Route r, IGameObject obj)
        {
            r.SetOption(Route.RouteOption.IgnoreRoutingSlots, true);
            r.PlanToPointRadialRange(obj, obj.PositionOnFloor, 1.0f, 3f, RouteDistancePreference.StraightPathPreferred, RouteOrientationPreference.CenterPoint, obj.LotCurrent.LotId, new int[] { obj.RoomId });
            
            r.DoRouteFail = false;
            return r;
        }

        /// <summary>
        /// Returns null when the blocker location is on no lot or on the world lot. Otherwise it
        /// replans r to within 1 m of that location.
        /// </summary>
        private Route GetRouteFailPathToLocation(Route r, Vector3 location)
        {
            LotLocation lotLocation = LotLocation.Invalid;
            ulong lotId = World.GetLotLocation(location, ref lotLocation);
            Lot routeFailLot = LotManager.GetLot(lotId);
            if (routeFailLot == null || routeFailLot.IsWorldLot)
            {
                return null;
            }

            r.PlanToPointRadius(location, 1.0f, RouteOrientationPreference.NoPreference, lotId, null);
            r.DoRouteFail = false;
            return r;           
        }

        /// <summary>
        /// A route-fail reaction needs the Sim not to be cancelled externally and to be on screen
        /// enough for high-detail simulation. Selectable Sims always react. Other Sims react only
        /// when the blocker is not a Sim, and a null blocker counts as not a Sim.
        /// </summary>
        private bool ShouldPlayRouteFail(GameObject obj)
        {
            if ((!mOwnerSim.HasExitReason(ExitReason.CancelExternal)) && (mOwnerSim.Autonomy.IsSufficientlyOnScreenForHighLODSimulation))
            {
                if ((mOwnerSim.IsSelectable) ||
                    ((!mOwnerSim.IsSelectable) && !(obj is Sim)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns whether the reaction played. DoRouteFailForDoor uses this to decide on the VIP
        /// notification.
        /// </summary>
        public bool PlayRouteFailureIfAppropriate(GameObject obj)
        {
            if (ShouldPlayRouteFail(obj))
            {
                mOwnerSim.PlayRouteFailure(obj);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reacts to a failed plan. For LockedRoom failures it walks to a locked door, or returns a
        /// pet to one. Otherwise it tries a fallback route, then a route to the destination lot,
        /// then a turn toward the blocker, and finally plays the route-fail reaction. It does
        /// nothing unless the route wants route-fail behavior and the frequency check allows it.
        /// </summary>
        void DoRouteFailureBehavior(Route r)
        {
            if (!r.DoRouteFail || !(mOwnerSim.CheckPlayRouteFailFrequency()))
            {
                return;
            }

            if (r.PlanResult.mType == RoutePlanResultType.LockedRoom)
            {
                Door closestDoor = null;
                // Large starting value so that any door found is closer.
                float closestDistanceSqr = 100000.0f;

                LotLocation unusedLotLocation = LotLocation.Invalid;
                // The destination's room on its lot decides which locked doors lead into it.
                ulong lotId = World.GetLotLocation(r.GetApproximateOriginalDestination(), ref unusedLotLocation);
                Lot lot = LotManager.GetLot(lotId);

                if (lot != null)
                {
                    foreach (Door locked in LockedDoorsDuringPlan)
                    {
                        int[] roomConnections = locked.GetRoomConnections();
                        // A door qualifies when either of its two rooms is the destination room.
                        // The nearest qualifying door is chosen.
                        if (roomConnections[0] == unusedLotLocation.mRoom ||
                           roomConnections[1] == unusedLotLocation.mRoom)
                        {
                            float distanceSqr = (mOwnerSim.Position - locked.Position).LengthSqr();
                            if (distanceSqr < closestDistanceSqr)
                            {
                                closestDistanceSqr = distanceSqr;
                                closestDoor = locked;
                            }
                        }
                    }
                }

                if (closestDoor != null)
                {
                    //it is a pet, we don't want them to push doors open
                    if (mOwnerSim.SimDescription.IsPet)
                    {
                        DoPetRouteFailForDoor(r, closestDoor);
                        return;
                    }

                    // A door route that plans ends the handling. Otherwise the search widens to
                    // every locked door.
                    if (DoRouteFailForDoor(r, closestDoor))
                    {
                        return;
                    }
                }

                // No usable door leads into the destination room, so fall back to the closest locked door overall.
                closestDoor = null;
                closestDistanceSqr = 100000.0f;
                foreach (Door locked in LockedDoorsDuringPlan)
                {
                    float distanceSqr = (mOwnerSim.Position - locked.Position).LengthSqr();
                    if (distanceSqr < closestDistanceSqr)
                    {
                        closestDistanceSqr = distanceSqr;
                        closestDoor = locked;
                    }
                }

                if (closestDoor != null)
                {
                    if (mOwnerSim.SimDescription.IsPet)
                    {
                        DoPetRouteFailForDoor(r, closestDoor);
                        return;
                    }

                    if (DoRouteFailForDoor(r, closestDoor))
                    {
                        return;
                    }

                    // When no door route works, the nearest locked door becomes the recorded
                    // blocker, so the generic fallback below aims at it.
                    RoutePlanResult lockedResult = r.PlanResult;
                    lockedResult.mBlockerObjectId = closestDoor.ObjectId.mValue;
                    lockedResult.mBlockerLocation = closestDoor.Position;
                    r.PlanResult = lockedResult;
                }
            }

            ulong blockerObjectId = r.PlanResult.mBlockerObjectId;
            Vector3 blockerPosition = r.PlanResult.mBlockerLocation;
            Vector3 approxDestination = r.GetApproximateOriginalDestination();

            ObjectGuid failBlocker = new ObjectGuid(blockerObjectId);
            Vector3 failBlockerPosition = blockerPosition;
            // GetRouteFailPath replans r itself, so failRoute is r or null.
            Route failRoute = GetRouteFailPath(r);
            if (failRoute != null)
            {
                RoutePlanResult result = failRoute.PlanResult;
                // If the first fallback did not plan, a second attempt starts from the fallback
                // route. The blocker id and position kept are those of the original failure.
                if (!result.Succeeded())
                {
                    failBlocker = ObjectGuid.InvalidObjectGuid;
                    failBlockerPosition = Vector3.Zero;
                    if (failRoute.PlanResult.mBlockerObjectId != 0)
                    {
                        failBlocker = new ObjectGuid(blockerObjectId);
                    }

                    if (failRoute.PlanResult.mBlockerLocation != Vector3.Zero)
                    {
                        failBlockerPosition = blockerPosition;
                    }

                    failRoute = GetRouteFailPath(failRoute);
                    if (failRoute != null && !failRoute.PlanResult.Succeeded())
                    {
                        failBlocker = ObjectGuid.InvalidObjectGuid;
                        failBlockerPosition = Vector3.Zero;
                        if (failRoute.PlanResult.mBlockerObjectId != 0)
                        {
                            failBlocker = new ObjectGuid(blockerObjectId);
                        }

                        if (failRoute.PlanResult.mBlockerLocation != Vector3.Zero)
                        {
                            failBlockerPosition = blockerPosition;
                        }
                    }
                    else
                    {
                        failBlocker = new ObjectGuid(blockerObjectId);
                        failBlockerPosition = blockerPosition;
                    }
                }
            }

            // While the blocker object still exists, its floor position replaces the recorded
            // location.
            if (failBlocker != ObjectGuid.InvalidObjectGuid)
            {
                GameObject failBlocked = failBlocker.ObjectFromId<GameObject>();
                if (failBlocked != null)
                {
                    failBlockerPosition = failBlocked.PositionOnFloor;
                }
            }

            // First choice: walk the fallback route with overlays allowed.
            if (failRoute != null && failRoute.PlanResult.Succeeded())
            {
                DoSingleRoute(failRoute, true);
            }
            else
            {
                Lot lotAtPoint = LotManager.GetLotAtPoint(approxDestination);

                Lot secondLot = null;
                if (failBlockerPosition != Vector3.Invalid && !failBlockerPosition.IsSimilarTo(Vector3.Zero))
                {
                    secondLot = LotManager.GetLotAtPoint(failBlockerPosition);
                }

                // When the blocker lies on a different lot from the destination, the Sim walks
                // toward the destination lot instead.
                if (secondLot != null && lotAtPoint != null && secondLot != lotAtPoint)
                {
                    Route fail3 = mOwnerSim.CreateRoute();
                    fail3.ExecutionFromNonSimTaskIsSafe = r.ExecutionFromNonSimTaskIsSafe;
                    lotAtPoint.PlanToLot(fail3);
                    RoutePlanResult result2 = fail3.PlanResult;
                    if (result2.Succeeded())
                    {
                        DoSingleRoute(fail3, true);
                    }
                }
                else if (Terrain.CanTurnInPlace(r, mOwnerSim))
                {
                    // Otherwise, if the Sim can turn in place, it turns to face the blocker, or
                    // the destination when there is no usable blocker position.
                    Route fail4;
                    if ((failBlockerPosition != Vector3.Invalid) && !failBlockerPosition.IsSimilarTo(Vector3.Zero))
                    {
                        fail4 = mOwnerSim.CreateRouteTurnToFace(failBlockerPosition);
                    }
                    else
                    {
                        fail4 = mOwnerSim.CreateRouteTurnToFace(approxDestination);
                    }

                    if (fail4 != null)
                    {
                        fail4.ExecutionFromNonSimTaskIsSafe = r.ExecutionFromNonSimTaskIsSafe;
                        if (fail4.PlanResult.Succeeded())
                        {
                            DoSingleRoute(fail4, false);
                        }
                    }
                }
            }

            // Played after any fallback movement. The blocker may be null.
            GameObject roback = failBlocker.ObjectFromId<GameObject>();
            PlayRouteFailureIfAppropriate(roback);
        }
        #region Package Route

        /// <summary>
        /// Walks to just outside a locked door on either side and returns true when that route
        /// planned. The route r is cleared and replanned in place.
        /// </summary>
        private bool DoRouteFailForDoor(Route r, Door door)
        {
            // Route-fail is turned off so DoSingleRoute plays no second reaction if an object
            // state changes during the door route.
            r.DoRouteFail = false;
            r.ClearDestinationList();

            List<Slot> slots = door.GetRoutingSlotsOnSide(CommonDoor.tSide.Front);
            if (slots.Count > 0)
            {
                RadialRangeDestination rrd = new RadialRangeDestination();
                rrd.mCenterPoint = door.GetPositionOfSlot(slots[0]);
                rrd.mfMinRadius = 1;
                // Each side centers on the first routing slot on that side and opens a cone of
                // MathUtils.kPi along the door's forward vector for the front, or its reverse for
                // the back.
                rrd.mfMaxRadius = -1;
                rrd.mConeVector = door.ForwardVector;
                rrd.mfConeAngle = MathUtils.kPi;
                r.AddDestination(rrd);
            }

            List<Slot> backslots = door.GetRoutingSlotsOnSide(CommonDoor.tSide.Back);
            if (backslots.Count > 0)
            {
                RadialRangeDestination rrd = new RadialRangeDestination();
                rrd.mCenterPoint = door.GetPositionOfSlot(backslots[0]);
                rrd.mfMinRadius = 1;
                rrd.mfMaxRadius = -1;
                rrd.mConeVector = -door.ForwardVector;
                rrd.mfConeAngle = MathUtils.kPi;
                r.AddDestination(rrd);
            }

            r.Plan();

            if (r.PlanResult.Succeeded())
            {
                DoSingleRoute(r, true);
                if (PlayRouteFailureIfAppropriate(door) == true)
                {
                    Lot lot = door.LotCurrent;
                    if (lot != null && lot.ResortManager != null)
                    {
                        // A nonzero suite id means the door belongs to a VIP suite, and a
                        // selectable Sim gets a no-access notification.
                        ulong suiteID = lot.ResortManager.GetVIPIdContiansDoor(door.ObjectId);


                        if (suiteID != 0)
                        {
                            mOwnerSim.ShowTNSIfSelectable(Localization.LocalizeString("Gameplay/Objects/Miscellaneous/ResortFrontDesk:NoAccessToTheVIPRoom"),
                            StyledNotification.NotificationStyle.kSystemMessage, mOwnerSim.ObjectId);
                        
                        }
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        private void DoPetRouteFailForDoor(Route r, Door door)
        {
            // Only want to do the "return to routefail position" stuff. The
            // actual routing, wandering, chatting, door scratching around, etc
            // is the callers responsibility.

            r.DoRouteFail = false;

            // Horses aim at points 0.325 m behind the door's upgrade slots, along each slot's
            // forward direction. The front point is tried first, and the rear only when the front
            // fails to plan. Other pets plan straight to the upgrade slots.
            if (mOwnerSim.IsHorse)
            {
                Vector3 frontRoutingPosition = door.GetSlotPosition(Door.RoutingSlots.Upgrade_Front) + 
                    (door.GetForwardOfSlot(Door.RoutingSlots.Upgrade_Front) * -0.325f);
                
                Vector3 backRoutingPosition = door.GetSlotPosition(Door.RoutingSlots.Upgrade_Rear) +
                    (door.GetForwardOfSlot(Door.RoutingSlots.Upgrade_Rear) * -0.325f);

                PointDestination pd = new PointDestination();
                pd.mPoint = frontRoutingPosition;
                pd.mFacingDirection = door.GetForwardOfSlot(Door.RoutingSlots.Upgrade_Front);
                r.AddDestination(pd);
                
                r.Plan();
                if (r.PlanResult.Succeeded() == false)
                {
                    r.ClearDestinationList();

                    pd.mPoint = backRoutingPosition;
                    pd.mFacingDirection = door.GetForwardOfSlot(Door.RoutingSlots.Upgrade_Rear);
                    
                    r.AddDestination(pd);
                    r.Plan();            
                }
            }
            else
            {
                r.PlanToSlot(door, Door.UpgradeRoutingSlots);
            }

            // Runs even if the last plan failed. Its result decides whether the pet's door
            // reaction plays.
            bool success = DoSingleRoute(r, true);

            if (ShouldPlayRouteFail(door))
            {
                ThumbnailKey routefail = mOwnerSim.GetRouteFailThumbnailKey(door);
                mOwnerSim.PlayRouteFailThoughtBalloon(routefail);
                if (success)
                {
                    mOwnerSim.PlayPetDoorReact(door);
                }

                // Hands r to the door so it can route the pet away after the reaction.
                door.RouteSimAwayFromDoor(mOwnerSim,r);
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Runs a planned route with push handling. A failed plan triggers the route-fail behavior
        /// and adds the RouteFailed exit reason. Otherwise it registers the Sim on the destination
        /// object, raises its fade priority, and loops: handle a pending push, run the route, and
        /// if a Sim stands at the end, push it or replan. The finally block undoes the per-route
        /// state even if an exception is thrown.
        /// </summary>
        public override bool DoRoute(Route r)
        {
            bool rr;
            RoutePlanResult result = r.PlanResult;
            if (!result.Succeeded())
            {
                DoRouteFailureBehavior(r);
                mOwnerSim.AddExitReason(ExitReason.RouteFailed);
                return false;
            }
            rr = false;
            // The Sim stays in the destination's routing reference list while it routes.
            // PlanToUnusedPart reads such lists to see who is approaching a part.
            IGameObject destObj = r.DestObj as IGameObject;
            try
            {
                if (destObj != null)
                {
                    destObj.AddToRoutingReferenceList(mOwnerSim);
                    mOwnerSim.LookAtManager.SetRoutingLookAt(destObj as GameObject);
                }
                // Ignoring obstacles never carries over into a new route.
                mbIgnoreAllObstaclesStartTimeValid = false;
                // Fade priority by importance: the active Sim gets 100003, the active household
                // 100002 and everyone else 100001. The finally block restores 100000.
                if (mOwnerSim.IsActiveSim == true)
                {
                    Route.SetFadePriority(mOwnerSim.ObjectId, 100003);
                }
                else if (mOwnerSim.IsInActiveHousehold == true)
                {
                    Route.SetFadePriority(mOwnerSim.ObjectId, 100002);
                }
                else
                {
                    Route.SetFadePriority(mOwnerSim.ObjectId, 100001);
                }

                // Sim found standing at the route's end, if any. It receives the final route-fail
                // reaction.
                ObjectGuid obstructingSim = ObjectGuid.InvalidObjectGuid;
                bool needsGetAwayRoute = false;
                // Repeats until the route ends with no pending push and a clear end point, or
                // until the Sim has to get away.
                while (true)
                {
                    rr = false;
                    // A pending push is handled before running. The Sim is pushed and the route
                    // replanned from the new position, unless the Sim sits in a vehicle or boat or
                    // has a routing parent, in which case the request is dropped. Either way the
                    // loop starts over.
                    if (mbPushRequested)
                    {
                        if (!(mOwnerSim.Posture is SittingInVehicle) && !(mOwnerSim.Posture is SittingInBoat) && mOwnerSim.RoutingComponent.RoutingParent == null)
                        {
                            MidRouteBePushed(r.ExecutionFromNonSimTaskIsSafe);
                            r.Replan();
                        }
                        else
                        {
                            mbPushRequested = false;
                        }
                        continue;
                    }

                    // Each attempt begins with a short immunity window, so other Sims do not push
                    // this one just as it starts moving.
                    StartPushImmunity(OnRouteStartedImmuneToPushesDuration);
                    rr = DoSingleRoute(r, true);
                    // A run counts as a success only if the plan is still valid afterwards,
                    // because the route can be replanned while it runs.
                    rr &= r.PlanResult.Succeeded();
                    // A push requested mid-route stopped the route. The loop pushes the Sim,
                    // replans and resumes.
                    if (mbPushRequested)
                    {
                        continue;
                    }

                    // End-point obstruction handling applies only when the route asks for push
                    // requests. SetRouteOptions turns that option on by default.
                    if (!r.GetOption(Route.RouteOption.GeneratePushRequestIfStaticExists))
                    {
                        break;
                    }
                    obstructingSim = r.IsPointObstructedBySim(mOwnerSim.PositionOnFloor);
                    if (obstructingSim == ObjectGuid.InvalidObjectGuid)
                    {
                        break;
                    }
                    ObjectGuid interactionTargetId = ObjectGuid.InvalidObjectGuid;
                    if (((mOwnerSim.InteractionQueue != null) && (mOwnerSim.InteractionQueue.RunningInteraction != null)) && (mOwnerSim.InteractionQueue.RunningInteraction.Target != null))
                    {
                        interactionTargetId = mOwnerSim.InteractionQueue.RunningInteraction.Target.ObjectId;
                    }
                    // Ending on the Sim being interacted with is allowed. Otherwise, a true result
                    // from PushSims with a 0.5 m radius ends the loop.
                    if (obstructingSim == interactionTargetId || PushSims(mOwnerSim.PositionOnFloor, 0.5f, false))
                    {
                        break;
                    }
                    // Running the replan off the Sim's task is allowed for this one call, and the
                    // previous setting is restored right after.
                    bool curExecutionStatus = r.GetOption(Route.RouteOption.ExecutionFromNonSimTaskAllowed);
                    r.SetOption(Route.RouteOption.ExecutionFromNonSimTaskAllowed, true);
                    r.Replan();
                    r.SetOption(Route.RouteOption.ExecutionFromNonSimTaskAllowed, curExecutionStatus);
                    RoutePlanResult result4 = r.PlanResult;
                    // If the replan failed or a Sim still stands there, the loop stops and an
                    // emergency get-away follows. If the replan succeeded and the spot is clear,
                    // the loop runs the new route.
                    if (!result4.Succeeded() || r.IsPointObstructedBySim(mOwnerSim.PositionOnFloor) != ObjectGuid.InvalidObjectGuid)
                    {
                        needsGetAwayRoute = true;
                        break;
                    }
                }

                // The get-away always counts as a failure and gets a longer push immunity. The
                // blocking Sim receives the route-fail reaction when the route wants one.
                if (needsGetAwayRoute)
                {
                    // We are still standing on another Sim, so get out of the way.
                    StartPushImmunity(OnEmergencyGetAwayRouteStartedImmuneToPushesDuration);
                    Route getAwayRoute = PlanRouteForPush(mOwnerSim, null, PushSimsAwayDistanceMin, PushSimsAwayDistanceMax);
                    DoSingleRoute(getAwayRoute, false);
                    rr = false;
                    if (r.DoRouteFail)
                    {
                        Sim blockingSim = obstructingSim.ObjectFromId<Sim>();
                        PlayRouteFailureIfAppropriate(blockingSim);
                    }
                }
                else if (HasRouteFailureFromTurnJig && r.DoRouteFail)
                {
                    // Uses the blocker recorded by the turn jig failure.
                    GameObject turnJigBlocker = GameObject.GetObject(RouteFailureTurnJigBlocker);
                    PlayRouteFailureIfAppropriate(turnJigBlocker);
                }
            }
            finally
            {
                if (destObj != null)
                {
                    destObj.RemoveFromRoutingReferenceList(mOwnerSim);
                }
                // Both timers are invalidated so that neither immunity nor obstacle ignoring
                // outlasts the route.
                mbIgnoreAllObstaclesStartTimeValid = false;
                mbPushImmunityStartTimeValid = false;
                Route.SetFadePriority(mOwnerSim.ObjectId, 100000);
                mOwnerSim.LookAtManager.SetRoutingLookAt(null);
            }

            // Turn jig failure state belongs to one route and is cleared before returning.
            RouteFailureTurnJigBlocker = ObjectGuid.InvalidObjectGuid;
            HasRouteFailureFromTurnJig = false;
            return rr;
        }
        /// <summary>
        /// Runs one route through the base component. It adds optional lead-in overlays and a
        /// facial reaction on longer routes, hoof and snow callbacks for some species, a bounded
        /// wait for the lead-in to end, the stroller exit, and overlay cleanup. A route that
        /// succeeds while the ObjectStateChanged exit reason is set is reported as a failure.
        /// </summary>
        private bool DoSingleRoute(Route r, bool bAllowOverlays)
        {
            mbRouteLeadInPlaying = false;
            // Overlays only on routes longer than the idle distance tuning that do not opt out.
            if (bAllowOverlays
                && (r.GetDistanceRemaining() > TraitTuning.RouteDistanceForIdle) 
                && (!r.GetOption(Route.RouteOption.NoRouteLeadInFromOverlay)))
            {
                // A lead-in also needs empty hands and a tuned random chance. Callbacks stop the
                // overlays at a segment near the end and when the route ends.
                if (!mOwnerSim.IsHoldingAnything() && 
                    RandomUtil.RandomChance01(TraitTuning.ChanceForRouteLeadIn))
                {
                    mOwnerSim.OverlayComponent.UpdateInteractionFreeParts(AwarenessLevel.High);
                    uint segment = r.GetSegmentAtDistanceBeforeEnd(SimScriptAdaptor.DistanceToStopOverlay, true);
                    r.RegisterCallback(new RouteCallback(OnAboutToFinishRoute), 
                        RouteCallbackType.ScriptIntervention,
                        RouteCallbackConditions.EnteringSegment(segment));
                    r.RegisterCallback(new RouteCallback(OnRouteFinished), RouteCallbackType.ScriptIntervention, RouteCallbackConditions.Ended);

                    mbRouteLeadInPlaying = mOwnerSim.IdleManager.PlayRouteLeadIn();
                    if (mbRouteLeadInPlaying)
                    {
                        mOwnerSim.OverlayComponent.OverlaysEnded += OnOverlaysEnded;
                    }
                }

                // Humans get a facial reaction on every long route, with or without a lead-in.
                if (mOwnerSim.IsHuman)
                {    
                    mOwnerSim.OverlayComponent.PlayReaction(ReactionTypes.FacialAutoSelect);
                }
            }

            if (mOwnerSim.IsHorse || mOwnerSim.IsDeer)
            {           
                r.RegisterCallback(new RouteCallback(HorseDeerRoutingEffectsCallback), RouteCallbackType.ScriptCallback, RouteCallbackConditions.AnimationTriggeredEvent);
            }
            else if (mOwnerSim.IsPuppy || mOwnerSim.IsKitten)
            {

                // Snow callbacks are registered only while seasons are enabled.
                if (SeasonsManager.Enabled)
                {
                    r.RegisterCallback(new RouteCallback(PuppyKittenSnowLevelCallback), RouteCallbackType.AnimationEvents, RouteCallbackConditions.InDeepSnow);
                    r.RegisterCallback(new RouteCallback(PuppyKittenSnowLevelCallback), RouteCallbackType.AnimationEvents, RouteCallbackConditions.InShallowSnow);
                }
            }

            bool result = false;

            try
            {
                result = base.DoRoute(r);

                float maxWaitTime = SimScriptAdaptor.MaxMinutesToWaitForRouteLeadIn;
                DateAndTime askRouteTime = SimClock.CurrentTime();
                // Yields to the simulator until the lead-in ends or MaxMinutesToWaitForRouteLeadIn
                // passes, so the next action does not start in the middle of the overlay.
                while (mbRouteLeadInPlaying && (SimClock.ElapsedTime(TimeUnit.Minutes, askRouteTime) < maxWaitTime))
                {
                    Simulator.Sleep(0);
                }

                if (mbUsingStroller == true)
                {
                    GetOutOfStrollerRouteAction pra = new GetOutOfStrollerRouteAction(mOwnerSim, r);
                    //If we used the stroller for this route, make sure he's no longer pushing the stroller.
                    pra.PerformAction();
                }
            }
            finally
            {
                // Stops a lead-in that is still playing because the wait timed out or the route
                // threw.
                if(mbRouteLeadInPlaying)
                {
                    mbRouteLeadInPlaying = false;
                    mOwnerSim.OverlayComponent.OverlaysEnded -= OnOverlaysEnded;
                    mOwnerSim.OverlayComponent.StopAllOverlays();
                }

                mOwnerSim.IdleManager.StopFacialIdle(true);

                if (mbUsingStroller == true)
                {
                    GetOutOfStrollerRouteAction pra = new GetOutOfStrollerRouteAction(mOwnerSim, r);
                    //If we used the stroller for this route, make sure he's no longer pushing the stroller.
                    pra.PerformAction();
                }
            }

            // An object state change during the route turns success into failure. With route-fail
            // on, the reaction refers to the current interaction's target when there is one.
            if (result
                && mOwnerSim.HasExitReason(ExitReason.ObjectStateChanged))
            {
                if (r.DoRouteFail)
                {
                    InteractionInstance currInteraction = mOwnerSim.CurrentInteraction;
                    if (currInteraction != null && currInteraction.Target != null)
                    {
                        mOwnerSim.PlayRouteFailure(currInteraction.Target.GetThoughtBalloonThumbnailKey());
                    }
                    else
                    {
                        mOwnerSim.PlayRouteFailure();
                    }
                }

                return false;
            }
            return result;
        }
        #endregion

        #region Other public routing functions

        /// <summary>
        /// The route uses the Sim's own description flags and the standard options from
        /// SetRouteOptions.
        /// </summary>
        public override Route CreateRoute()
        {

            Route r = null;
            uint simDescFlags = OwnerSim.SimDescription.SimFlags;
            r = Route.Create(Owner.Proxy, simDescFlags);
            SetRouteOptions(r, simDescFlags);
            return r;
        }

        /// <summary>
        /// Same as CreateRoute, but uses the caller's age and gender flags instead of the Sim's.
        /// </summary>
        public Route CreateRoute(CASAgeGenderFlags ageGenderFlags)
        {
            Route r = null;
            uint simDescFlags = (uint)ageGenderFlags;
            r = Route.Create(Owner.Proxy, simDescFlags);
            SetRouteOptions(r, simDescFlags);
            return r;
        }

        public Route CreateRouteAsAdult()
        {
            Route r = null;
            uint simDescFlags = OwnerSim.SimDescription.SimFlags;

            // Replace the age flags with the adult age flag.
            simDescFlags &= ~((uint)(CASAgeGenderFlags.AgeMask));
            // Example: for a child, the flags keep their gender and species bits, but the age bits
            // are replaced by Adult before the route is created. SetRouteOptions also sees the
            // adult flags.
            simDescFlags |= (uint)(CASAgeGenderFlags.Adult);
            r = Route.Create(Owner.Proxy, simDescFlags);
            SetRouteOptions(r, simDescFlags);
            return r;
        }

        /// <summary>
        /// True only while a FollowRouteAction is current and its route allows reactions at the
        /// end.
        /// </summary>
        public bool CheckCanPlayReactionAtEndOfRoute()
        {
            FollowRouteAction frm = GetCurrentRouteAction() as FollowRouteAction;
            return (frm != null && frm.RouteToBeFollowed != null && frm.RouteToBeFollowed.CanPlayReactionsAtEndOfRoute);
        }
        /// <summary>
        /// Gets the route options for the current route and returns them as a pair
        /// with the default route options removed.
        /// </summary>
        /// <returns></returns>
        public Route.RouteOptionPair GetRouteOptions()
        {
            // Builds, from the Sim's current state, the subset of options that SetRouteOptions
            // would add beyond the defaults. It reads no existing route.
            Route.RouteOptionPair routeOptions = new Route.RouteOptionPair(
                Route.RouteOption.None,
                Route.RouteOption2.None);
            
            // See SetRouteOptions.
            AddRouteOption(ref routeOptions, Route.RouteOption.AvoidNonFriendlyNPCs);
            AddRouteOption(ref routeOptions, Route.RouteOption.RequireObjectAccessibility);
            if (OwnerSim.Parent is Car)
            {
                AddRouteOption(ref routeOptions, Route.RouteOption.FollowerIsVehicle);
            }
            else if (OwnerSim.Parent is IBoat)
            {
                routeOptions.mOptions2 |= (Route.RouteOption2.FollowerIsBoat);
                routeOptions.mOptions2 |= (Route.RouteOption2.FollowerUsesTurnHelperFootprint);
            }
            if (OwnerSim.CanDriveOrCallTaxi())
            {
                AddRouteOption(ref routeOptions, Route.RouteOption.AllowUseTaxi);
            }
            if (SimSatisfiesSpecialConditions())
            {
                AddRouteOption(ref routeOptions, Route.RouteOption.RoutingIsTopLevelOfRoleSituation);
                AddRouteOption(ref routeOptions, Route.RouteOption.RoutingIsPartOfIncorporealRoleSituation);
            }
            if (OwnerSim.IsHorse && OwnerSim.IsInBeingRiddenPosture)
            {
                AddRouteOption(ref routeOptions, Route.RouteOption.IsRideable);
            }
            if (OwnerSim.HasGhostBuff && !(OwnerSim.Parent is IBoat))
            {
                AddRouteOption(ref routeOptions, Route.RouteOption.AllowGhostMovement);
            }
            if (OwnerSim.IsPet && !OwnerSim.IsInBeingRiddenPosture)
            {
                AddRouteOption(ref routeOptions, Route.RouteOption.IsRouteObjectOffLotAllowed);
            }

            return routeOptions;
        }

        /// <summary>
        /// AllowUseTaxi is left out for NPCs in the future world. Every other option is OR-ed in.
        /// </summary>
        private void AddRouteOption(ref Route.RouteOptionPair flags, Route.RouteOption option)
        {
            if((option == Route.RouteOption.AllowUseTaxi) && 
                (GameUtils.GetCurrentWorld() == WorldName.FutureWorld && OwnerSim.IsNPC))
            {
                return;
            }

            flags.mOptions |= option;
        }

        /// <summary>
        /// Applies the standard option set to a new route. Later blocks override earlier ones for
        /// the same option, so order matters: for example, wild animals set
        /// RouteObjectShouldBeEdgeRadial back to false after the EP10 block set it. The whole
        /// method is skipped when the current interaction supplies custom route options.
        /// </summary>
        void SetRouteOptions(Route r, uint ageGenderFlags)
        {
            SimDescription description = OwnerSim.SimDescription;
            Sims3.Gameplay.ActorSystems.Posture posture = OwnerSim.Posture;

            // With custom-option interactions, the route stays as Route.Create made it, with no
            // interrupt mask or room limits from below.
            if (OwnerSim.CurrentInteraction is IHasCustomRouteOptions)
            {
                return;
            }

            r.SetOption(Route.RouteOption.FollowerIsVehicle, OwnerSim.Parent is Vehicle && !(OwnerSim.Parent is IBoat));
            // Taxis are allowed from child age up. The leading-horse case below, AddRouteOption
            // and AboutToPlanRouteCallback can turn this off again.
            r.SetOption(Route.RouteOption.AllowUseTaxi, description.ChildOrAbove);
            r.SetOption(Route.RouteOption.RequireTargetAccessibility, false);
            r.SetOption(Route.RouteOption.AvoidNonFriendlyNPCs, true);
            r.SetOption(Route.RouteOption.RequireObjectAccessibility, true);
            r.SetOption(Route.RouteOption.IgnoreMyBlocker, true);

            r.SetOption(Route.RouteOption.ChooseLowestCostRouteToDestinationTag, false);
            r.SetOption(Route.RouteOption.IgnoreRoomsAdjacentToTargetLot, false);

            r.SetOption(Route.RouteOption.MustMeetTransitionInterruptionRequirements, true);
            r.SetOption(Route.RouteOption.GeneratePushRequestIfStaticExists, true);
            r.SetOption(Route.RouteOption.MustFollowActionNodeLocations, true);

            bool followerIsBoat = false;
            // Boat and mermaid options apply only when the EP10 pack is installed.
            if (GameUtils.IsInstalled(ProductVersion.EP10))
            {
                IBoat parentAsBoat = OwnerSim.Parent as IBoat;
                if (parentAsBoat != null)
                {
                    followerIsBoat = true;
                    // A Sim inside a boat plans as that boat. The boat's proxy becomes the
                    // follower, with the boat's species and footprint options, and the Sim itself
                    // is ignored as an obstacle.
                    r.Follower = parentAsBoat.Proxy;
                    r.FollowerAgeGenderSpecies = (uint)(parentAsBoat.GetBoatSpecies());
                    r.SetOption2(Route.RouteOption2.RouteObjectShouldBeEdgeRadial, true);
                    r.SetOption2(Route.RouteOption2.FollowerIsBoat, true);
                    r.SetOption2(Route.RouteOption2.FollowerUsesTurnHelperFootprint, true);
                    r.SetOption(Route.RouteOption.FollowerIsMedium, true);
                    r.AddObjectToIgnoreForRoute(OwnerSim.ObjectId);
                }


                // Mermaid case: everyone grouped with the Sim is a teen-or-older mermaid. Carrying
                // postures and the GoHereWith situation are checked only outside that case.
                bool newMermaid = OccultMermaid.IsEveryOneGroupedWithMeATeenOrAboveMermaid(OwnerSim);

                bool carryingYoungPet = false;
                if (!newMermaid)
                {
                    carryingYoungPet = (posture is CarryingChildPosture || posture is CarryingPetPosture ||
                        OwnerSim.Autonomy.SituationComponent.InSituationOfType(typeof(GoHereWithSituation)));
                }

                // teenOrAbove starts from ChildOrAbove and is then narrowed. It requires no scuba
                // posture, no CPR or fake injury at the head of the queue, no grim reaper service
                // and no riding. In the mermaid case it ends up false, because carryingYoungPet
                // stays false there.
                bool teenOrAbove = description.ChildOrAbove;

                teenOrAbove = teenOrAbove && !(posture is ScubaDiving)
                                          && !(OwnerSim.InteractionQueue.GetHeadInteraction() is Lifeguard.GiveCPR)
                                          && !(OwnerSim.InteractionQueue.GetHeadInteraction() is Lifeguard.FakeInjury)
                                          && !(description.CreatedByService is GrimReaper)
                                          && (!newMermaid || carryingYoungPet);

                teenOrAbove = teenOrAbove && !(posture is BeingRiddenPosture) && !(posture is RidingPosture);

                // Edge-radial routing is used for human children and older who are not carrying a
                // child or pet. Everyone else may route with any age and species.
                bool onlyAdultTeenRouting = description.ChildOrAbove && description.IsHuman;
                onlyAdultTeenRouting = onlyAdultTeenRouting
                                       && !(posture is CarryingChildPosture) && !(posture is CarryingPetPosture);
                r.SetOption(Route.RouteOption.UseEdgeRadialRouting, onlyAdultTeenRouting);
                r.SetOption2(Route.RouteOption2.AllowAnyAgeAndSpecies, !onlyAdultTeenRouting);
                // A boat follower is always edge-radial. Otherwise the narrowed teenOrAbove flag
                // decides.
                r.SetOption2(Route.RouteOption2.RouteObjectShouldBeEdgeRadial,
                    parentAsBoat != null ? true : teenOrAbove);

                // Mermaid groups that also qualify for edge-radial routing may route through
                // intermediate lot route objects. Otherwise PreferOffMapTargets follows the
                // lifeguard rescue-swim check.
                if (newMermaid && onlyAdultTeenRouting != false)
                {
                    r.SetOption2(Route.RouteOption2.AllowIntermediateLotRouteObjectRouting, true);
                }
                else
                {
                    r.SetOption2(Route.RouteOption2.PreferOffMapTargets, Lifeguard.ShouldUseRescueSwimWade(OwnerSim));
                }
            }

            // With subway consideration on, PostPlanRouteCallback tries station routes after each
            // plan.
            if (GameUtils.IsInstalled(ProductVersion.EP3))
            {
                r.SetOption(Route.RouteOption.ConsiderSubwayRouting, true);
            }

            // Hover-train routing is considered only in the future world.
            if (GameUtils.IsInstalled(ProductVersion.EP11))
            {
                if (GameUtils.IsFutureWorld())
                {
                    r.SetOption2(Route.RouteOption2.ConsiderHoverTrainRouting, true);
                }
            }

            if ((GameUtils.IsInstalled(ProductVersion.EP5)))
            {
                // Wild animals, strays, unicorns and wild horses override the edge-radial and
                // species options set above.
                if (OwnerSim.IsWildAnimal || OwnerSim.IsStray || OwnerSim.IsUnicorn || WildHorses.IsWildHorse(OwnerSim))
                {
                    r.SetOption2(Route.RouteOption2.RouteObjectShouldBeEdgeRadial, false);
                    r.SetOption2(Route.RouteOption2.AllowAnyAgeAndSpecies, true);
                }
                
            }

            // Repo men and social workers that need special routing get role-situation options.
            // GetRouteOptions mirrors this.
            if (SimSatisfiesSpecialConditions())
            {
                r.SetOption(Route.RouteOption.RoutingIsTopLevelOfRoleSituation, true);
                r.SetOption(Route.RouteOption.RoutingIsPartOfIncorporealRoleSituation, true);
            }

            // Ghost routing
            if (OwnerSim.HasGhostBuff && !followerIsBoat)
            {
                r.SetOption(Route.RouteOption.AllowGhostMovement, true);
            }

            // A Sim carrying a child, with a stroller available on its lot, gets
            // BackupLotLocation. AboutToPlanRouteCallback then makes replans prefer routes in the
            // route's lot location.
            if (GameUtils.IsInstalled(ProductVersion.EP4) && (OwnerSim.CarryingChildPosture != null))
            {
                Stroller stroller = Stroller.GetStroller(OwnerSim, OwnerSim.LotCurrent);
                if (stroller != null)
                {
                    r.SetOption(Route.RouteOption.BackupLotLocation, true);
                }
            }

            // These route options depend on what the Sim is doing, so we can't make the default for these 
            // route options true.
            if (OwnerSim.IsHuman)
            {
                // Swimming in the ocean, or wading with the Wade style, turns edge-radial routing
                // on. Pool swimming and other pond postures leave it as set above.
                SwimmingInPool swimmingInPool = (posture as SwimmingInPool);
                if (swimmingInPool != null)
                {
                    if (swimmingInPool.ContainerIsOcean == true)
                    {
                        r.SetOption(Route.RouteOption.UseEdgeRadialRouting, true);
                    }
                }
                else
                {
                    PondAndOceanRoutingPosture wadingInPond = (posture as PondAndOceanRoutingPosture);
                    if (wadingInPond != null)
                    {
                        if (wadingInPond.WalkStyleToUse == Sim.WalkStyle.Wade)
                        {
                            r.SetOption(Route.RouteOption.UseEdgeRadialRouting, true);
                        }
                    }
                }
            }

            if (GameUtils.IsInstalled(ProductVersion.EP8))
            {
                // An owned, usable UFO vehicle turns on the special far-away go-here option.
                Vehicle ownedVehicle = OwnerSim.GetOwnedAndUsableVehicle(OwnerSim.LotHome, false, false, false, true);
                CarUFO ownedUFOVehicle = ownedVehicle as CarUFO;
                if (ownedUFOVehicle != null) // do we have an ufo available
                {
                    r.SetOption(Route.RouteOption.NPCShouldUseSpecialFarAwayGoHere, true);
                }
                // While ponds are frozen, standing human children and older get pond-freeze checks
                // during routing. The posture chain is walked through PreviousPosture, and any
                // posture with no Standing satisfaction cancels the check.
                if (OwnerSim.IsHuman && OwnerSim.SimDescription.ChildOrAbove && PondManager.ArePondsFrozen())
                {
                    bool walkingOutside = true;
                    Sims3.Gameplay.ActorSystems.Posture nextPosture = posture;
                    while (nextPosture != null)
                    {
                        if (nextPosture.Satisfaction(CommodityKind.Standing, null) <= 0)
                        {
                            walkingOutside = false;
                            break;
                        }
                        nextPosture = nextPosture.PreviousPosture;
                    }

                    if (walkingOutside)
                    {
                        r.SetOption(Route.RouteOption.CheckRatePondFreezeWhileRouting, true);
                    }
                }
            }

            // Sets which exit reasons interrupt the route, using the fixed mask as written.
            r.ExitReasonsInterrupt = ~0x564000;
            // When either of the two lowest age and gender bits is set and the Sim is on a real
            // lot, the route is limited to that lot's rooms by passing a null room list.
            bool doNotEnter = !(0 == (ageGenderFlags & (3)));
            if (doNotEnter && !OwnerSim.LotCurrent.IsWorldLot)
            {
                r.SetValidRooms(OwnerSim.LotCurrent.LotId, null);
            }
            // Adult horses that are not ghosts lead edge-radially. Horses, deer and adult
            // full-size dogs that are not ghosts use the medium follower size.
            if (OwnerSim.IsHorse && OwnerSim.SimDescription.AdultOrAbove && !OwnerSim.SimDescription.IsGhost)
            {
                r.SetOption(Route.RouteOption.LeadingObjectIsEdgeRadial, true);
            }
            if (OwnerSim.IsHorse || OwnerSim.IsDeer ||
                (OwnerSim.IsFullSizeDog && OwnerSim.SimDescription.AdultOrAbove))
            {
                if (!OwnerSim.SimDescription.IsGhost)
                {
                    r.SetOption(Route.RouteOption.FollowerIsMedium, true);
                }
            }
            if (OwnerSim.IsHorse && OwnerSim.IsInBeingRiddenPosture)
            {
                r.SetOption(Route.RouteOption.IsRideable, true);
            }
            // Leading a horse means no taxis, an edge-radial leading object, and the target's
            // dynamic footprint ignored.
            if (posture is LeadingHorsePosture)
            {
                r.SetOption(Route.RouteOption.AllowUseTaxi, false);
                r.SetOption(Route.RouteOption.LeadingObjectIsEdgeRadial, true);
                r.SetOption(Route.RouteOption.IgnoreTargetDynamicFootprint, true);
            }
            if (OwnerSim.IsPet && !OwnerSim.IsInBeingRiddenPosture)
            {
                r.SetOption(Route.RouteOption.IsRouteObjectOffLotAllowed, true);
            }

        }
        /// <summary>
        /// Repo men and social workers report their own NeedsSpecialRouting. Every other Sim
        /// returns false.
        /// </summary>
        bool SimSatisfiesSpecialConditions()
        {
            Repoman repoman = OwnerSim.Service as Repoman;
            if (repoman != null)
            {
                return repoman.NeedsSpecialRouting;
            }
            SocialWorkerChildAbuse virtualInvestigator = OwnerSim.Service as SocialWorkerChildAbuse;
            if (virtualInvestigator != null)
            {
                return virtualInvestigator.NeedsSpecialRouting;
            }
            return false;
        }

        #region Routing with IGameObject Destination

        /// <summary>
        /// The overloads without the flag pass false for ignorePetFaceCheck.
        /// </summary>
        public bool RouteToSlotAndCheckInUse(IGameObject destObj, Slot slotName)
        {
            return RouteToSlotAndCheckInUse(destObj, slotName, false);
        }
        /// <summary>
        /// Fails when the line check or the route fails. After arriving, an object already in use
        /// adds ObjectInUse and fails, even when this Sim is the one using it.
        /// </summary>
        public bool RouteToSlotAndCheckInUse(IGameObject destObj, Slot slotName, bool ignorePetFaceCheck)
        {
            if (!PreRouteCheckForLine(destObj))
            {
                return false;
            }

            if (!RouteToSlot(destObj, slotName, ignorePetFaceCheck))
            {
                return false;
            }

            if (destObj.InUse)
            {
                OwnerSim.AddExitReason(ExitReason.ObjectInUse);
                return false;
            }

            return true;
        }

        public bool RouteToSlotList(IGameObject destObj, Slot[] slots, out int slotIndex)
        {
            return RouteToSlotList(destObj, slots, out slotIndex, false);
        }
        /// <summary>
        /// slotIndex is -1 when the line check rejects. Otherwise RouteToSlot sets it.
        /// </summary>
        public bool RouteToSlotList(IGameObject destObj, Slot[] slots, out int slotIndex, bool ignorePetFaceCheck)
        {
            if (!PreRouteCheckForLine(destObj))
            {
                slotIndex = -1;
                return false;
            }

            if (!RouteToSlot(destObj, slots, out slotIndex, ignorePetFaceCheck))
            {
                return false;
            }

            return true;
        }

        public bool RouteToSlotListAndCheckInUse(IGameObject destObj, Slot[] slots, out int slotIndex)
        {
            return RouteToSlotListAndCheckInUse(destObj, slots, out slotIndex, false);
        }
        /// <summary>
        /// Unlike the single-slot version, an object that only this Sim is using does not fail the
        /// call.
        /// </summary>
        public bool RouteToSlotListAndCheckInUse(IGameObject destObj, Slot[] slots, out int slotIndex, bool ignorePetFaceCheck)
        {
            if (!RouteToSlotList(destObj, slots, out slotIndex, ignorePetFaceCheck))
            {
                return false;
            }

            // Only check if the object is in use if we do not own the routing reference (for example we are playing an idle nearby).
            if (destObj.InUse && !destObj.IsActorUsingMe(OwnerSim))
            {
                OwnerSim.AddExitReason(ExitReason.ObjectInUse);
                return false;
            }

            return true;
        }
        public bool RouteToSlotListAndCheckInUse(IGameObject destObj, Slot[] slots, out Slot slot)
        {
            return RouteToSlotListAndCheckInUse(destObj, slots, out slot, false);
        }
        /// <summary>
        /// Maps the index back to a slot, or 0 when the index is out of range, such as -1 after a
        /// rejected line check. The line check also runs again inside the int overload.
        /// </summary>
        public bool RouteToSlotListAndCheckInUse(IGameObject destObj, Slot[] slots, out Slot slot, bool ignorePetFaceCheck)
        {
            if (!PreRouteCheckForLine(destObj))
            {
                slot = (Slot)0;
                return false;
            }

            int slotIndex;
            bool retVal = RouteToSlotListAndCheckInUse(destObj, slots, out slotIndex, ignorePetFaceCheck);
            if (slotIndex >= 0 && slotIndex < slots.Length)
            {
                slot = slots[slotIndex];
            }
            else
            {
                slot = (Slot)0;
            }
            return retVal;
        }

        /// <summary>
        /// Only a Sim whose current interaction targets destObj is checked. If the object's line is
        /// not empty for it, ObjectInUse is added and false returned. Objects without a line always
        /// pass.
        /// </summary>
        public bool PreRouteCheckForLine(IGameObject destObj)
        {
            if (destObj.SimLine != null)
            {
                InteractionInstance ii = OwnerSim.CurrentInteraction;
                if (ii != null && ii.Target == destObj)
                {
                    if (!destObj.SimLine.RouteAndOnlyUseIfLineIsEmpty(ii, ExitReason.Default))
                    {
                        // The Line is not empty, we should not be running this interaction...
                        OwnerSim.AddExitReason(ExitReason.ObjectInUse);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The in-use check runs only after a successful route. A failed route returns false
        /// unchanged.
        /// </summary>
        public bool RouteToObjectRadiusAndCheckInUse(IGameObject destObj, float radius)
        {
            bool rrc = RouteToObjectRadius(destObj, radius);
            if (rrc)
            {
                if (destObj.InUse)
                {
                    OwnerSim.AddExitReason(ExitReason.ObjectInUse);
                    return false;
                }
            }
            return rrc;
        }

        public bool RouteToObjectRadialRangeAndCheckInUse(IGameObject destObj, float minRadius, float maxRadius)
        {
            bool rrc = RouteToObjectRadialRange(destObj, minRadius, maxRadius);
            if (rrc)
            {
                if (destObj.InUse)
                {
                    OwnerSim.AddExitReason(ExitReason.ObjectInUse);
                    return false;
                }
            }
            return rrc;
        }

        #endregion

        /// <summary>
        /// Pushes a RouteAway continuation built by CreateRouteAway onto this Sim's queue.
        /// </summary>
        public void RouteAway(float minDist, float maxDist, bool limitOutdoors, InteractionPriority priority, bool isAutonomous, bool isCancellable,
            bool hidden, RouteDistancePreference distancePreference)
        {
            Terrain.RouteAway ra = CreateRouteAway(minDist, maxDist, limitOutdoors, priority, isAutonomous, isCancellable, hidden, distancePreference);
            this.OwnerSim.InteractionQueue.PushAsContinuation(ra, isCancellable);
        }

        /// <summary>
        /// Creates a terrain RouteAway interaction for this Sim with the given distance range and
        /// flags, without queuing it.
        /// </summary>
        public Terrain.RouteAway CreateRouteAway(float minDist, float maxDist, bool limitOutdoors, InteractionPriority priority, bool isAutonomous, bool isCancellable, 
            bool hidden, RouteDistancePreference distancePreference)
        {
            Terrain.RouteAway rra = Terrain.RouteAway.Singleton.CreateInstance(Terrain.Singleton, this.OwnerSim, priority, isAutonomous, isCancellable) as Terrain.RouteAway;
            rra.DistancePreference = distancePreference;
            rra.Hidden = hidden;
            rra.MinDistance = minDist;
            rra.MaxDistance = maxDist;
            rra.LimitOutdoors = limitOutdoors;
            return rra;
        }

        /// <summary>
        /// Routes to whichever part of a multi-part object is free, retrying up to 5 times when the
        /// part reached is taken. The first try plans to every part and registers the last-segment
        /// replan; later tries skip busy parts. It outputs the slot and part reached and whether
        /// the Sim got close, and returns true only when it routed to a free part.
        /// </summary>
        public bool RouteToUnusedPart(List<PartData> parts, PartData preferredPart,
            bool ignoreSlotObstruction, out Sims3.SimIFace.Slot slotRoutedTo, out PartData partRoutedTo, out bool reachedObject)
        {
            // Starts true so the first PlanToUnusedPart call gets lastSegment false. It is set
            // false inside the loop, so retries get lastSegment true.
            bool planSucceeded = true;
            partRoutedTo = null;

            Route r;
            bool routeSucceeded, unmatchedPart, matchedPartsInUse, petBlockingPart;

            uint numTries = 0;

            do
            {
                r = CreateRoute();
                if (ignoreSlotObstruction == true)
                {
                    r.SetOption(Route.RouteOption.IgnoreSlotForObstructionCheck, true);
                    r.SetOption(Route.RouteOption.CheckRoutingFootprints, false);
                }
                // Part routes are planned at the normal follower size.
                r.SetOption(Route.RouteOption.FollowerIsMedium, false);


                SimRoutingComponent.PlanToUnusedPart(r, parts, preferredPart, !planSucceeded, out reachedObject);

                r.Plan();

                routeSucceeded = DoRoute(r);

                unmatchedPart = false;
                matchedPartsInUse = false;
                planSucceeded = false;
                petBlockingPart = false;
                // Hash of the slot the planner chose. 0 means the route did not end on a part
                // slot.
                slotRoutedTo = (Slot)r.PlanResult.mDestSlotNameHash;

                if (routeSucceeded)
                {
                    // Assumed taken until a matching free part is found.
                    matchedPartsInUse = true;

                    foreach (PartData p in parts)
                    {
                        bool matchedSlot = false;
                        for (int i = 0; i < p.RoutingSlot.Length; i++)
                        {
                            if(p.RoutingSlot[i] == slotRoutedTo)
                            {
                                // A part matches when one of its routing slots has the chosen hash
                                // and that slot's position, for this Sim's age, gender and
                                // species, lies within about 3 mm of the route's end (a squared
                                // distance below 0.00001).
                                Vector3 routeTargetPosition = p.RouteTarget.GetPositionOfSlot(p.RoutingSlot[i], mOwnerSim.SimDescription.AgeGenderSpecies, false);

                                Vector3 vectorToDestObjFromDest = routeTargetPosition - r.PlanResult.mDestination;
                                float distanceSqrd = vectorToDestObjFromDest * vectorToDestObjFromDest;
                                if (distanceSqrd < 0.00001f)
                                {
                                    partRoutedTo = p;
                                    matchedSlot = true;
                                    break;
                                }
                            }
                        }

                        if (matchedSlot)
                        {
                            if (!p.InUse)
                            {
                                matchedPartsInUse = false;
                                break;
                            }
                            // A pet in the matched part triggers the special route-fail below.
                            if (p.ContainedSim != null && p.ContainedSim.IsPet)
                            {
                                petBlockingPart = true;
                            }
                        }
                        else
                        {
                            // A part that did not match means other parts remain, which allows a
                            // retry.
                            unmatchedPart = true;
                        }
                    }
                }
                // Retries only when some part did not match and the matched part was in use, for 5
                // tries at most.
                numTries++;
            } while (unmatchedPart && matchedPartsInUse && numTries < 5);

            // A true reachedObject from the last plan is kept. Otherwise it becomes whether the
            // route succeeded.
            reachedObject = reachedObject ? true : routeSucceeded;

            // Two failing cases, since && binds tighter than ||: the route succeeded but ended on
            // no part slot, or the object was reached while a pet holds the part.
            if (slotRoutedTo == 0 && routeSucceeded || reachedObject && petBlockingPart)
            {
                // The balloon and animation play only when the frequency check allows, but
                // RouteFailed is added either way.
                if (mOwnerSim.CheckAndUpdatePlayRouteFailFrequency())
                {
                    ThumbnailKey thumbnailKey = ThumbnailKey.kInvalidThumbnailKey;
                    // The balloon shows an occupant's thumbnail, unless any part is free, in which
                    // case it is a plain route-fail balloon.
                    bool anyFreePart = false;
                    foreach (PartData p in parts)
                    {
                        if (p.InUse == false)
                        {
                            anyFreePart = true;
                        }
                        // An occupant still in the container's posture, or in its list of users,
                        // supplies the thumbnail. Otherwise the part's stale occupant is cleared.
                        if ((p.ContainedSim != null) && (p.Container != null))
                        {
                            if ((p.ContainedSim.HasBeenDestroyed == false) &&
                                  ((p.ContainedSim.Posture != null && p.ContainedSim.Posture.Container == p.Container) ||
                                  (p.Container.ActorsUsingMe.Contains(p.ContainedSim))))
                            {
                                thumbnailKey = p.ContainedSim.GetThoughtBalloonThumbnailKey();
                                continue;
                            }

                            // This Sim must have gotten out some other way....
                            p.SetContainedSim(null, p.Container.PartComponent);
                        }
                    }
                    if (anyFreePart)
                    {
                        thumbnailKey = ThumbnailKey.kInvalidThumbnailKey;
                    }
                    ThoughtBalloonManager.BalloonData bd = null;
                    if (thumbnailKey != ThumbnailKey.kInvalidThumbnailKey)
                    {
                        bd = new ThoughtBalloonManager.DoubleBalloonData("t_balloon_routefail", thumbnailKey);
                    }
                    else
                    {
                        bd = new ThoughtBalloonManager.BalloonData("t_balloon_routefail");
                    }
                    if (bd != null)
                    {
                        bd.LowAxis = ThoughtBalloonAxis.kDislike;
                        bd.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
                        bd.mPriority = ThoughtBalloonPriority.High;
                        mOwnerSim.ThoughtBalloonManager.ShowBalloon(bd);
                    }
                    // The route-fail animation plays only for children and older.
                    if (mOwnerSim.SimDescription.ChildOrAbove)
                    {
                        StateMachineClient smc = StateMachineClient.Acquire(mOwnerSim, "routeFail");
                        smc.SetActor("x", mOwnerSim);
                        smc.EnterState("x", "RouteFail");
                    }
                }
                mOwnerSim.AddExitReason(ExitReason.RouteFailed);
                return false;
            }
            else
            {
                // True only when the Sim routed and the matched part was free.
                return routeSucceeded && !matchedPartsInUse;
            }
        }

        /// <summary>
        /// Fills r with one slot-array destination per part, plus a low-weight turn destination
        /// around the first part's container while the follower is still far away. Weights: busy 0,
        /// approached by another Sim 250, preferred 1000, others 500. When lastSegment is false,
        /// busy parts are still added and a callback replans when the segment completes.
        /// alreadyClose tells whether the follower is within the turn radius.
        /// </summary>
        public static void PlanToUnusedPart(Route r, List<PartData> parts,
            PartData preferredPart, bool lastSegment, out bool alreadyClose)
        {
            r.ClearDestinationList();
            // Stays Invalid when no part is added, and then no turn destination is added.
            Vector3 targetPoint = Vector3.Invalid;
            float maxSizeSqrd = 0;
            foreach (PartData p in parts)
            {
                if (lastSegment && p.InUse)
                {
                    continue;
                }
                // Every routing slot of the part has weight 1. The tag is the part's hash code.
                SlotArrayDestination sa = new SlotArrayDestination();
                SlotArrayDestination.SlotTarget[] sltr = new SlotArrayDestination.SlotTarget[p.RoutingSlot.Length];
                for (int i = 0; i < p.RoutingSlot.Length; i++)
                {
                    sltr[i] = new SlotArrayDestination.SlotTarget();
                    sltr[i].mSlot = p.RoutingSlot[i];
                    sltr[i].mWeight = 1;
                }
                sa.mSlotTargets = sltr;
                sa.mTargetObject = p.RouteTarget;
                sa.Tag = (uint)(p.GetHashCode());
                sa.mAgeGenderSpecies = r.FollowerAgeGenderSpecies;

                // Horizontal size only: y is dropped from the bounding box diagonal, and the
                // largest squared size over all parts is kept.
                Vector3 size = p.Container.BoundingBox.max - p.Container.BoundingBox.min;
                size.y = 0;
                maxSizeSqrd = Math.Max(maxSizeSqrd, size.LengthSqr());

                bool anotherTargetIsAlreadyApproachingThis = false;
                // Looks for Sims in the container's routing reference list, which DoRoute fills,
                // whose current sub-path route ends at one of this part's slots.
                if (p.InUse == false && p.Container.RoutingReferenceList != null)
                {
                    foreach (Sim rr in p.Container.RoutingReferenceList)
                    {
                        // For any Sim in the routing list for the object....
                        if (rr.RoutingComponent != null)
                        {
                            // See if their route targets the part and not the object....
                            RouteAction currentAction = rr.RoutingComponent.GetCurrentRouteAction();
                            FollowSubPathRouteAction fspa = currentAction as FollowSubPathRouteAction;
                            if (fspa != null)
                            {
                                Route otherRoute = fspa.RouteToBeFollowed;
                                if (otherRoute != null)
                                {
                                    RoutePlanResult otherResult = otherRoute.PlanResult;
                                    foreach (Slot s in p.RoutingSlot)
                                    {
                                        if ((uint)s == otherResult.mDestSlotNameHash)
                                        {
                                            anotherTargetIsAlreadyApproachingThis = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            if (anotherTargetIsAlreadyApproachingThis)
                            {
                                break;
                            }
                        }
                    }
                }

                // Example: two free parts, one preferred and one being approached by another Sim,
                // get 1000 and 250, so the planner favors the preferred part.
                if (p.InUse)
                {
                    sa.Weight = 0;
                }
                else if (anotherTargetIsAlreadyApproachingThis)
                {
                    sa.Weight = 250;
                }
                else if (p == preferredPart)
                {
                    sa.Weight = 1000;
                }
                else
                {
                    sa.Weight = 500;
                }
                r.AddDestination(sa);

                if (targetPoint == Vector3.Invalid)
                {
                    targetPoint = p.Container.Position;
                }
            }

            // Example: a largest footprint of 2 m by 2 m has a diagonal of about 2.83 m and a half
            // of 1.41 m, so minRadius is max(3, 2.41) = 3 m.
            float sizeMetersOver2 = (float)Math.Sqrt(maxSizeSqrd) / 2;

            float minRadius = Math.Max(3, sizeMetersOver2 + 1);

            // Distance from the follower to the first part's container. The follower's target must
            // be a Sim.
            float distSqrd = (targetPoint - ((Sim)r.Follower.Target).Position).LengthSqr();
            // Close means within minRadius, so within 3 m in the example above.
            alreadyClose = distSqrd <= minRadius * minRadius;

            // Only while still far: a ring from half the size out to minRadius, facing the center.
            // Its tiny weight lets the real part slots win whenever they are reachable.
            if (!alreadyClose && targetPoint != Vector3.Invalid)
            {
                RadialRangeDestination rrdTurn = new RadialRangeDestination();
                rrdTurn.mCenterPoint = targetPoint;
                rrdTurn.mFacingPreference = RouteOrientationPreference.CenterPoint;
                rrdTurn.mfMaxRadius = minRadius;
                rrdTurn.mfMinRadius = sizeMetersOver2;
                rrdTurn.ScoreFunctionWeights[2] = 1;
                rrdTurn.Weight = 0.001f;
                rrdTurn.mTargetObject = r.DestObj;
                r.AddDestination(rrdTurn);
            }

            // The replan on segment completion drops parts that other Sims took while this one
            // walked.
            if (!lastSegment)
            {
                RouteToUnusedPartHelper helper = new RouteToUnusedPartHelper();
                helper.parts = parts;
                helper.preferredPart = preferredPart;

                // We are not doing the last segment, so replan to the unused parts once this segment completes.
                r.RegisterCallback(new RouteCallback(helper.RouteToUnusedPartLastSegmentCallback), RouteCallbackType.ScriptIntervention,
                    RouteCallbackConditions.SegmentComplete);
            }
        }


        public void RequestRouteInterruptAction(RouteInterruptActionCallback callback,
            StopMode stopMode)
        {
            RequestRouteInterruptAction(callback, stopMode, true);
        }
        /// <summary>
        /// Does nothing when the callback is null or no route action is running. Otherwise it
        /// inserts the interrupt right after the current action.
        /// </summary>
        public void RequestRouteInterruptAction(RouteInterruptActionCallback callback,
            StopMode stopMode, bool callStop)
        {
            if (callback == null)
            {
                return;
            }
            if (mRouteActions.Count == 0)
            {
                return;
            }
            RouteInterruptAction itr = new RouteInterruptAction(OwnerSim, callback, stopMode, callStop);
            InsertRouteActionNext(itr);
        }

        /// <summary>
        /// DoRouteWithFollowers clears this while its GoHereWith interaction runs and restores it
        /// in its finally block. It is read through AllowBikes.
        /// </summary>
        bool mbAllowBikes = true;

        public bool AllowBikes
        {
            get { return mbAllowBikes; }
        }

        /// <summary>
        /// Routes this sim and then has all members of the collection follow.
        /// </summary>
        /// <param name="r">Route that the sim traverses.  The followers do not need
        /// to do the same route.</param>
        /// <param name="followers">The collection of Sims that should follow the routing
        /// Sim.</param>
        /// <returns>True if the leading Sim succeeds in his route.</returns>
        public bool DoRouteWithFollowers(Route r, List<Sim> followers, GoHereWithSituation.OnFailBehavior failBehavior, Vector3 teleportLocation)
        {
            // Without followers this is an ordinary DoRoute.
            if (followers == null || followers.Count == 0)
            {
                return DoRoute(r);
            }
            
            // Returns false when the Sim is already in a GoHereWith situation.
            if(OwnerSim.Autonomy.SituationComponent.InSituationOfType(typeof(GoHereWithSituation)) == true)
            {
                // for now, only allow one situation to exist at a time....
                return false;
            }

            // A failed plan is retried once while ignoring the mount of a riding Sim. The mount is
            // ignored only for that replan.
            bool bPlanSucceeded = r.PlanResult.Succeeded();
            if (!bPlanSucceeded)
            {
                // Try again ignoring the mount the Sim is riding.
                if (OwnerSim.RidingPosture != null)
                {
                    ObjectGuid mountID = OwnerSim.RidingPosture.Mount.ObjectId;
                    r.AddObjectToIgnoreForRoute(mountID);
                    r.Replan();
                    r.RemoveObjectToIgnoreForRoute(mountID);
                    bPlanSucceeded = r.PlanResult.Succeeded();
                }
            }
            
            if (bPlanSucceeded)
            {
                bool bResults = false;

                // Uses the priority inherited from the Sim's current interaction.
                InteractionPriority priority = OwnerSim.InheritedPriority();
                InteractionInstance ownerInteraction;
                // slaveInteraction is the leader's GoHereWith interaction. ownerInteraction is
                // non-null only when someone else leads, and then it routes this Sim to that
                // leader.
                InteractionInstance slaveInteraction = CreateGoHereWithInteractionInstance(r, followers, priority, true, out ownerInteraction, failBehavior, teleportLocation);

                try
                {
                    // Stop bikes...
                    mbAllowBikes = false;

                    // When another Sim leads, the leader interaction is queued on that Sim and
                    // this Sim runs ownerInteraction. Otherwise this Sim runs the leader
                    // interaction itself.
                    if (ownerInteraction != null)
                    {
                        slaveInteraction.InstanceActor.InteractionQueue.Add(slaveInteraction);
                    }
                    else
                    {
                        ownerInteraction = slaveInteraction;
                    }

                    // Needs a current interaction. It is marked as part of the go-here situation,
                    // and the interaction that runs joins its group.
                    InteractionInstance pifl = OwnerSim.CurrentInteraction;
                    pifl.PartOfGoHereSituation = true;
                    ownerInteraction.GroupId = pifl.GroupId;

                    bResults = ownerInteraction.RunInteractionWithoutCleanup();
                    // Success also requires the leader not to have the RouteFailed exit reason.
                    bResults = bResults && (!slaveInteraction.InstanceActor.HasExitReason(ExitReason.RouteFailed));
                }
                finally
                {
                    mbAllowBikes = true;

                    // The interaction this Sim ran is cleaned up even if running it threw.
                    ownerInteraction.Cleanup();
                }

                return bResults;
            }
            else
            {
                // A rider whose own route failed plays the route-fail reaction directly, when the
                // frequency allows, instead of going through DoRoute's failure handling.
                if (OwnerSim.IsInRidingPosture && r.Follower.Target == OwnerSim && r.DoRouteFail && mOwnerSim.CheckPlayRouteFailFrequency())
                {
                    PlayRouteFailureIfAppropriate(null);
                    return false;
                }

                return DoRoute(r);
            }
        }

        /// <summary>
        /// Queues the GoHereWith as continuations instead of running it, at user-directed priority.
        /// Returns false only when the route has no valid plan.
        /// </summary>
        public bool PushGoHereWithAsContinuation(Route r, List<Sim> followers, InteractionPriority priority, bool cancellableByPlayer)
        {
            if (r.PlanResult.Succeeded())
            {
                InteractionInstance ownerInteraction;
                InteractionInstance slaveInteraction = CreateGoHereWithInteractionInstance(r, 
                    followers, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, 
                    out ownerInteraction, GoHereWithSituation.OnFailBehavior.None, Vector3.Invalid);

                if (ownerInteraction != null)
                {
                    this.OwnerSim.InteractionQueue.PushAsContinuation(ownerInteraction, true);
                    slaveInteraction.InstanceActor.InteractionQueue.PushAsContinuation(slaveInteraction, true);
                }
                else
                {
                    this.OwnerSim.InteractionQueue.PushAsContinuation(slaveInteraction, false);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the leader's GoHereWith interaction and its situation. If GetProperLeader picks a
        /// follower, that follower leads on a copy of the route replanned for them, this Sim
        /// becomes a follower, and ownerInteraction routes this Sim to them.
        /// </summary>
        private InteractionInstance CreateGoHereWithInteractionInstance(Route r, List<Sim> followers, InteractionPriority priority,
            bool cancellableByPlayer, out InteractionInstance ownerInteraction, GoHereWithSituation.OnFailBehavior failureBehavior, 
            Vector3 teleportLocation)
        {
            Sim firstFollower = GetProperLeader(OwnerSim, followers);
            InteractionInstanceParameters psp = new InteractionInstanceParameters(
                new InteractionObjectPair(LeaderGoHereWith.Singleton, Terrain.Singleton),
                firstFollower, priority, false, cancellableByPlayer);

            LeaderGoHereWith psfl = LeaderGoHereWith.Singleton.CreateInstanceFromParameters(ref psp) as LeaderGoHereWith;
            psfl.SetOwner(OwnerSim);
            psfl.OnFailBehavior = failureBehavior;
            // An explicit teleport location wins. Otherwise the Teleport failure behavior
            // teleports to the route's destination.
            if (teleportLocation != Vector3.Invalid)
            {
                psfl.TeleportDestination = teleportLocation;
            }
            else if (failureBehavior == GoHereWithSituation.OnFailBehavior.Teleport)
            {
                psfl.TeleportDestination = r.GetDestPoint();
            }

            // Create a sitch w/ sim being first leader to follow all followers, and route to first follower
            if (firstFollower != OwnerSim)
            {
                // Works on a copy, so the caller's list is not changed.
                followers = new List<Sim>(followers);
                
                // Remove the firstFollower since he is no longer the preferred leader and the preferredLeader sim
                // will be added back to the followers list by the GoHereWithSituation constructor!
                followers.Remove(firstFollower);
                
                // The copy keeps the interrupt mask, takes the new leader's species options and
                // follower, and is replanned for that leader.
                Route firstFollowerRoute = r.ShallowCopy();
                firstFollowerRoute.ExitReasonsInterrupt = r.ExitReasonsInterrupt;
                UpdateRoutingOptionsFromLeader(firstFollower, firstFollowerRoute);
                firstFollowerRoute.Follower = firstFollower.Proxy;
                firstFollowerRoute.Replan();
                psfl.SetRouteToFollow(firstFollowerRoute);
            }
            else
            {
                psfl.SetRouteToFollow(r);
            }

            psfl.SetFollowers(followers);
            // The situation is created only after the followers are set.
            psfl.CreateSituation();

            // If the Sim running GoHereWith is not the us (the default routing Sim), then route this Sim to the new preferred leader in a new 
            // slave interaction.  
            if (firstFollower != OwnerSim)
            {
                SlaveLeaderGoHereWith.Definition routeWaitSlave = new SlaveLeaderGoHereWith.Definition(psfl.Situation);
                ownerInteraction = routeWaitSlave.CreateInstance(Terrain.Singleton, OwnerSim, priority,
                    false, cancellableByPlayer);
            }
            else
            {
                ownerInteraction = null;
            }

            return psfl;
        }

        /// <summary>
        /// Resets the species options a copied route needs for its new leader: horse and adult dog
        /// sizes, no taxi for horses, off-lot route objects for pets, and the UFO option for human
        /// children and older.
        /// </summary>
        void UpdateRoutingOptionsFromLeader(Sim newLeader, Route r)
        {
            bool newLeaderIsHorse = newLeader.IsHorse;
            bool newLeaderIsDog = newLeader.IsFullSizeDog && newLeader.SimDescription.AdultOrAbove;
            r.SetOption(Route.RouteOption.LeadingObjectIsEdgeRadial, newLeaderIsHorse && newLeader.SimDescription.AdultOrAbove);
            r.SetOption(Route.RouteOption.FollowerIsMedium, newLeaderIsHorse || newLeaderIsDog);
            r.SetOption(Route.RouteOption.AllowUseTaxi, !newLeaderIsHorse);
            r.SetOption(Route.RouteOption.IsRouteObjectOffLotAllowed, newLeader.IsPet);

            if (newLeader.IsHuman && newLeader.SimDescription.ChildOrAbove)
            {
                Vehicle ownedVehicle = newLeader.GetOwnedAndUsableVehicle(OwnerSim.LotHome, false, false, false, true);
                r.SetOption(Route.RouteOption.NPCShouldUseSpecialFarAwayGoHere, ownedVehicle != null && ownedVehicle is CarUFO);
            }
        }

        /// <summary>
        /// Chooses who leads a group. A horse keeps the lead unless cats or dogs follow and a
        /// teen-or-older human is present. Otherwise the order is: a follower with a nearby car,
        /// then a teen-or-older human preferred leader, then any teen-or-older human follower, then
        /// the preferred leader. Vehicles fetched for these checks are destroyed when flagged
        /// DestroyOnRelease.
        /// </summary>
        public Sim GetProperLeader(Sim preferredLeader, List<Sim> followers)
        {
            if (preferredLeader.IsHorse)
            {
                bool needAdultTeenHumanLeader = false;
                List<Sim> allowedHumanLeaders = null;

                // Species None is treated as human here.
                foreach (Sim sim in followers)
                {
                    switch (sim.SimDescription.Species)
                    {
                        case CASAgeGenderFlags.Cat:
                        case CASAgeGenderFlags.Dog:
                        case CASAgeGenderFlags.LittleDog:
                            needAdultTeenHumanLeader = true;
                            break;

                        case CASAgeGenderFlags.None:
                        case CASAgeGenderFlags.Human:
                            if (sim.SimDescription.TeenOrAbove)
                            {
                                Lazy.Add(ref allowedHumanLeaders, sim);
                            }
                            break;
                    }
                }

                if (needAdultTeenHumanLeader && allowedHumanLeaders != null)
                {
                    // Among eligible humans, the first that cannot ride this horse is chosen, then
                    // one with a nearby car, otherwise a random one.
                    foreach (Sim sim in allowedHumanLeaders)
                    {
                        if (!GoHereWithSituation.RiderCanRideHorse(sim, preferredLeader))
                        {
                            return sim;
                        }
                    }

                    foreach (Sim sim in allowedHumanLeaders)
                    {
                        if (CanBePreferredLeader(preferredLeader, sim))
                        {
                            return sim;
                        }
                    }
                    return RandomUtil.GetRandomObjectFromList(allowedHumanLeaders);
                }
                else
                {
                    return preferredLeader;
                }
            }

            // A hover-train station interaction keeps the current leader.
            if (preferredLeader.CurrentInteraction is IHoverTrainStationInteraction)
            {
                return preferredLeader;
            }

            // A preferred leader with a usable car keeps the lead.
            Vehicle preferredVehicle = preferredLeader.GetOwnedAndUsableVehicle(preferredLeader.LotCurrent);
            if (preferredVehicle != null && preferredVehicle is Car)
            {
                if (preferredVehicle.DestroyOnRelease)
                {
                    preferredVehicle.Destroy();
                    preferredVehicle = null;
                }
                return preferredLeader;
            }

            if (preferredVehicle != null && preferredVehicle.DestroyOnRelease)
            {
                preferredVehicle.Destroy();
                preferredVehicle = null;
            }

            // A follower takes the lead when CanBePreferredLeader finds it has a car within 8 m of
            // the preferred leader.
            foreach (Sim sim in followers)
            {
                if (CanBePreferredLeader(preferredLeader, sim))
                {
                    return sim;
                }
            }

            if (preferredLeader.IsHuman && preferredLeader.SimDescription.TeenOrAbove)
            {
                return preferredLeader;
            }

            foreach (Sim sim in followers)
            {
                if (sim.IsHuman && sim.SimDescription.TeenOrAbove)
                {
                    return sim;
                }
            }

            return preferredLeader;
        }

        /// <summary>
        /// True when the candidate owns a usable car within 8 m of the preferred leader. Example: 7
        /// m gives 49, which is under 64 and qualifies, while 9 m gives 81 and does not. Temporary
        /// vehicles are destroyed either way.
        /// </summary>
        private bool CanBePreferredLeader(Sim preferredLeader, Sim candidate)
        {
            Vehicle vehicle = candidate.GetOwnedAndUsableVehicle(candidate.LotCurrent);
            if (vehicle is Car)
            {
                float distSqr = (preferredLeader.Position - candidate.Position).LengthSqr();
                if (distSqr < (kRangeForGoHereWithFollowerBeingLeader * kRangeForGoHereWithFollowerBeingLeader))
                {
                    if (vehicle.DestroyOnRelease)
                    {
                        vehicle.Destroy();
                        vehicle = null;
                    }

                    return true;
                }
            }

            if (vehicle != null && vehicle.DestroyOnRelease)
            {
                vehicle.Destroy();
                vehicle = null;
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Needs a live proxy. It enables the object's footprint for the slot and adds an exit lock
        /// keyed by this Sim's id. Pair each call with FreeExitRoutingSlot.
        /// </summary>
        public void LockExitRoutingSlot(IGameObject obj, Slot slotName)
        {
            if (obj != null && obj.Proxy != null && obj.Proxy.ObjectId != ObjectGuid.InvalidObjectGuid)
            {
                RouteCurrentObject = obj.Proxy;
                RoutePlannedExitSlot = slotName;
                World.ObjectEnableFootprint(RouteCurrentObject.ObjectId, (uint)RoutePlannedExitSlot, true);
                RoutingFootprintLocking.AddLockKey(RouteCurrentObject.ObjectId, RoutingFootprintLocking.LockType.Exit, Owner.ObjectId.mValue);
            }
        }

        /// <summary>
        /// The lock is undone only if the object still exists, but the stored object and slot are
        /// cleared in every case.
        /// </summary>
        public void FreeExitRoutingSlot()
        {
            if (RouteCurrentObject != null && RouteCurrentObject.Target != null && RouteCurrentObject.Target.Proxy.ObjectId !=
                ObjectGuid.InvalidObjectGuid)
            {
                World.ObjectEnableFootprint(RouteCurrentObject.ObjectId, (uint)RoutePlannedExitSlot, false);
                RoutingFootprintLocking.RemoveLockKey(RouteCurrentObject.ObjectId,
                    RoutingFootprintLocking.LockType.Exit, Owner.ObjectId.mValue);
            }

            RouteCurrentObject = null;
            RoutePlannedExitSlot = (Slot)0;
        }

        /// <summary>
        /// When an interaction ends, the lock is released if the object is gone, is no longer used
        /// by this Sim, or already holds the Sim in its posture.
        /// </summary>
        public void OnInteractionEnded(bool success)
        {
            if (RouteCurrentObject != null)
            {
                IGameObject parent = RouteCurrentObject.Target as IGameObject;
                if (parent == null || !parent.IsActorUsingMe(OwnerSim) || (OwnerSim.Posture != null && OwnerSim.Posture.Container == parent))
                {
                    FreeExitRoutingSlot();
                }
            }
        }

        /// <summary>
        /// Route-finish handler for plant sims: hard-stops and disposes the walking effect.
        /// </summary>
        public void OnPlantSimFinishRouteCallback(GameObject routingObject, bool routeSuccess)
        {
            if (mPlantSimWalkingEffect != null)
            {
                mPlantSimWalkingEffect.Stop(VisualEffect.TransitionType.HardTransition);
                mPlantSimWalkingEffect.Dispose();
                mPlantSimWalkingEffect = null;
            }
        }



        public delegate void OnAboutToStartFollowingRouteDelegate(GameObject routingObject);

        public event OnAboutToStartFollowingRouteDelegate OnAboutToStartRoute;

        /// <summary>
        /// Before a route is followed: applies species route changes behind the re-entry guard,
        /// starts ghost and fairy running sounds, restores full opacity for a Sim hidden for low
        /// autonomy (except imaginary friends), and raises OnAboutToStartRoute.
        /// </summary>
        protected override void OnAboutToStartFollowingRoute(Route r)
        {
            // Modify the route for species
            if (!mbModifyingRouteForSpecies)
            {
                try
                {
                    mbModifyingRouteForSpecies = true;
                    Sims3.Gameplay.Core.Terrain.ModifyRouteForSpecies(r, OwnerSim);
                }
                finally
                {
                    mbModifyingRouteForSpecies = false;
                }
            }

            if (OwnerSim.SimDescription.IsGhost)
            {
                Audio.StartObjectSound(OwnerSim.ObjectId, "ghost_locomotion", false);
            }
            if (OwnerSim.SimDescription.IsFairy)
            {
                if (SimWalkStyle == Sim.WalkStyle.FairyRun || SimWalkStyle == Sim.WalkStyle.Run)
                {
                    Audio.StartObjectSound(OwnerSim.ObjectId, "fairy_run_loco", false);
                }
            }
            if (OwnerSim.WasHiddenForLowAutonomy && !OwnerSim.SimDescription.IsImaginaryFriend)
            {
                OwnerSim.SetOpacity(1f, 0.2f);
                OwnerSim.WasHiddenForLowAutonomy = false;
            }
            if (OnAboutToStartRoute != null)
            {
                OnAboutToStartRoute(OwnerSim);
            }
        }

        #region VFX and Details

        //Routing VFX.

        void OnPlantSimRoutingCallback(RouteEvent evt, Sim.WalkStyle walkStyle)
        {
            // Stops the effect softly while the Sim sits in a car, rides or swims. Otherwise it
            // starts the effect once for the listed walk styles, and other styles leave a running
            // effect alone.
            if (mOwnerSim != null)
            {
                if (mOwnerSim.SimDescription.IsPlantSim)
                {
                    if (OwnerSim.Posture.Satisfies(CommodityKind.SittingInCar, null) || 
                        OwnerSim.Posture.Satisfies(CommodityKind.Riding, null) ||
                        OwnerSim.Posture.Satisfies(CommodityKind.SwimmingInPool, null))
                    {
                            if (mPlantSimWalkingEffect != null)
                            {
                                mPlantSimWalkingEffect.Stop(VisualEffect.TransitionType.SoftTransition);
                                mPlantSimWalkingEffect.Dispose();
                                mPlantSimWalkingEffect = null;
                            }

                    }
                    else if (OwnerSim.SimDescription.IsPlantSim)
                    {
                        switch (walkStyle)
                        { 
                            case Sim.WalkStyle.AutoSelect:
                            case Sim.WalkStyle.Run:
                            case Sim.WalkStyle.Walk:
                            case Sim.WalkStyle.FastWalk:
                            case Sim.WalkStyle.FastJog:
                            case Sim.WalkStyle.StreakerRun:
                            case Sim.WalkStyle.Crawl:
                            
                                // Created once and parented to the world offset bone, and later
                                // callbacks reuse it.
                                if (mPlantSimWalkingEffect == null)
                                {
                                    mPlantSimWalkingEffect = VisualEffect.Create(kPlantSimWalkingFxName);
                                    mPlantSimWalkingEffect.SetUseBoneParenting(true);
                                    mPlantSimWalkingEffect.ParentTo(mOwnerSim, Slots.Hash(kWorldOffBoneName));
                                    mPlantSimWalkingEffect.Start(VisualEffect.TransitionType.HardTransition);
                                }
                                break;

                            default:
                                break;
                        }
                    }
                }
            }
        }

        public void StopPlantSimRoutingVFX()
        {
            if (mPlantSimWalkingEffect != null)
            {
                mPlantSimWalkingEffect.Stop(VisualEffect.TransitionType.SoftTransition);
                mPlantSimWalkingEffect.Dispose();
                mPlantSimWalkingEffect = null;
            }
        }

        /// <summary>
        /// Runs on each traveling callback. While the walk style counts as galloping, it starts
        /// racing skill gain once, at the ridden or unridden rate and not under skill fatigue, and
        /// adds this tick's meters, credited to the rider if there is one. A non-gallop tick stops
        /// the gain.
        /// </summary>
        void OnHorseRoutingCallback(RouteEvent evt, Sim.WalkStyle walkstyle)
        {
            if (Array.IndexOf(BeingRiddenPosture.kHorseWalkStylesThatCountAsGalloping, walkstyle) >= 0)
            {
                // AddElement returns the racing skill, adding it first if needed.
                Racing skill = mOwnerSim.SkillManager.AddElement(SkillNames.Racing) as Racing;
                if (skill != null)
                {
                    BeingRiddenPosture p = mOwnerSim.Posture as BeingRiddenPosture;
                    Sim rider = null;
                    bool showSkillMeter = mOwnerSim.SkillManager.SkillMeter != null;
                    if (p != null)
                    {
                        rider = p.Container as Sim;
                        // The zero check makes the gain start only once per gallop.
                        if (!mOwnerSim.BuffManager.HasElement(BuffNames.PetSkillFatigue) && mRoutingRacingSkillGain == 0)
                        {
                            skill.StartSkillGain(BeingRiddenPosture.kHorseRacingSkillGainWhileGalloping, false, showSkillMeter);
                            mRoutingRacingSkillGain = BeingRiddenPosture.kHorseRacingSkillGainWhileGalloping;
                        }
                    }
                    else if (!mOwnerSim.BuffManager.HasElement(BuffNames.PetSkillFatigue) && mRoutingRacingSkillGain == 0)
                    {
                        skill.StartSkillGain(kHorseRacingSkillGainWhileGallopingUnRidden, false, showSkillMeter);
                        mRoutingRacingSkillGain = kHorseRacingSkillGainWhileGallopingUnRidden;
                    }
                    skill.AddGallopDistance((rider != null ? rider.SimDescription : null), GetMetersGalloped(walkstyle));
                }
            }
            else
            {
                //This will double check that they are indeed no longer galloping.
                OnHorseDoneRoutingCallback(OwnerSim, true);
            }
        }

        /// <summary>
        /// Stops the running gain at the rate it started with and hides the meter. Does nothing
        /// when no gain is running.
        /// </summary>
        void OnHorseDoneRoutingCallback(GameObject routingObject, bool routeSuccess)
        {
            if (mRoutingRacingSkillGain != 0)
            {
                mOwnerSim.SkillManager.StopSkillGain(SkillNames.Racing,
                    mRoutingRacingSkillGain);
                mOwnerSim.SkillManager.HideSkillMeter();
                mRoutingRacingSkillGain = 0;
            }
        }
        /// <summary>
        /// Meters per tick are the tier's speed times the riding callback interval. Example:
        /// PetGallopFaster at 11.914 m per minute over a 0.5-minute interval adds 5.957 m. Other
        /// styles add 0.
        /// </summary>
        float GetMetersGalloped(Sim.WalkStyle walkStyle)
        {
            switch (walkStyle)
            {
                case Sim.WalkStyle.PetRun:
                case Sim.WalkStyle.UnicornRun:
                    return kHorseGallopingSpeed[0] * BeingRiddenPosture.kRidingCallbackTime;
                case Sim.WalkStyle.PetGallopFaster:
                case Sim.WalkStyle.UnicornGallopFaster:
                    return kHorseGallopingSpeed[1] * BeingRiddenPosture.kRidingCallbackTime;
                case Sim.WalkStyle.PetGallopFastest:
                case Sim.WalkStyle.UnicornGallopFastest:
                    return kHorseGallopingSpeed[2] * BeingRiddenPosture.kRidingCallbackTime;
            }
            return 0;
        }
        #endregion

        #region Custom Avoidance
        /// <summary>
        /// Runs before every plan with the route, the plan type name and the destination point. For
        /// a Sim follower it resets locked-door tracking, sets the vehicle, service, ghost, boat
        /// and taxi options, rebuilds forbidden doors for closed venues and ungreeted residential
        /// lots, ignores fires for fire-immune Sims, and applies the species pre-modification. Boat
        /// and vehicle followers only get their follower-type options.
        /// </summary>
        public static void AboutToPlanRouteCallback(Route r, string routeType, Vector3 point)
        {
            if (r.Follower != null)
            {
                Sim sim = r.Follower.Target as Sim;
                IBoat boat = r.Follower.Target as IBoat;
                Vehicle vehicle = r.Follower.Target as Vehicle;

                if (sim != null)
                {
                    sim.SimRoutingComponent.LockedDoorsDuringPlan.Clear();

                    // Set again on each plan, since the routing parent may have changed after the
                    // route was created.
                    if (sim.RoutingComponent.RoutingParent is Vehicle && !(sim.RoutingComponent.RoutingParent is IBoat))
                    {
                        r.SetOption(Route.RouteOption.FollowerIsVehicle, true);
                    }
                    else
                    {
                        r.SetOption(Route.RouteOption.FollowerIsVehicle, false);
                    }

                    // Destination lot of the planning point. DestLot is null when the point lies
                    // on no known lot.
                    LotLocation lotLocation = LotLocation.Invalid;
                    ulong DestLotID = World.GetLotLocation(point, ref lotLocation);

                    Lot currentLot = sim.LotCurrent;
                    Lot DestLot = LotManager.GetLot(DestLotID);

                    if (sim.SimDescription.IsServicePerson)
                    {
                        r.SetOption(Route.RouteOption.IsMovingIntoServiceSituation, true);
                    }

                    // Ghosts other than toddlers get ghost movement only where
                    // CouldUseGhostRouting allows it.
                    if (sim.SimDescription.IsGhost && sim.SimDescription.Age != CASAgeGenderFlags.Toddler)
                    {
                        if (CouldUseGhostRouting(sim, currentLot, DestLot))
                        {
                            r.SetOption(Route.RouteOption.AllowGhostMovement, true);
                        }
                        else
                        {
                            r.SetOption(Route.RouteOption.AllowGhostMovement, false);
                        }
                    }

                    // Dynamic Footprints get treated differently based on where/how they are routing.
                    IBoat boatRoutingParent = sim.RoutingComponent.RoutingParent as IBoat;
                    // A Sim in a boat plans as a boat and never with ghost movement, overriding
                    // the ghost choice above.
                    if (boatRoutingParent != null)
                    {
                        // Routing in a boat
                        r.SetOption2(Route.RouteOption2.FollowerIsBoat, true);
                        r.SetOption2(Route.RouteOption2.FollowerUsesTurnHelperFootprint, boatRoutingParent.UsesTurnHelperFootprint());
                        r.SetOption(Route.RouteOption.AllowGhostMovement, false);
                    }
                    else
                    {
                        r.SetOption2(Route.RouteOption2.FollowerIsBoat, false);
                    }


                    // Non-selectable Sims in the future world never take taxis, and neither does a
                    // Sim always on an active hoverboard.
                    if (GameUtils.GetCurrentWorld() == WorldName.FutureWorld && !sim.IsSelectable)
                    {
                        r.SetOption(Route.RouteOption.AllowUseTaxi, false);
                    }

                    Hoverboard activeHoverboard = sim.GetActiveHoverboard();
                    if (activeHoverboard != null && activeHoverboard.UsingHoverboardAlways)
                    {
                        r.SetOption(Route.RouteOption.AllowUseTaxi, false);
                    }

                    // The forbidden door list is rebuilt on each plan unless the Sim is flagged to
                    // keep it.
                    if (!sim.FlagIsSet(Sim.SimFlags.IgnoreClearingForbiddenPortals))
                    {
                        r.ClearForbiddenPortalList();
                    }

                    Lot VisitedLot = currentLot;
                    Route.RouteMetaType routeMetaType = r.GetRouteMetaType();
                    bool directionInside = false;

                    #region Enter a vacant public venue
                    // stayInside: the Sim is in a public residential room and the route stays on
                    // the same lot.
                    bool stayInside = (VisitedLot == DestLot) && (sim.IsInPublicResidentialRoom);
                    // Inside and Within routes skip the direction check. Any other route type
                    // counts as entering when the Sim's position is not inside.
                    switch (routeMetaType)
                    {
                        case Route.RouteMetaType.Inside:
                        case Route.RouteMetaType.Within:
                            break;

                        default:
                            directionInside = !GlobalFunctions.IsInside(sim.Position.x, sim.Position.y, sim.Position.z, 0);
                            break;
                    }

                    // A non-residential venue that is not open counts as closed, unless the
                    // current or transition interaction is allowed on closed venues.
                    bool lotIsClosed = !VisitedLot.IsResidentialLot && !VisitedLot.IsOpenVenue();
                    if (lotIsClosed)
                    {
                        if (sim.CurrentInteraction != null && sim.CurrentInteraction.InteractionDefinition is IAllowedOnClosedVenues)
                        {
                            lotIsClosed = false;
                        }
                        else if (sim.InteractionQueue.TransitionInteraction != null && sim.InteractionQueue.TransitionInteraction.InteractionDefinition is IAllowedOnClosedVenues)
                        {
                            lotIsClosed = false;
                        }
                    }

                    if (directionInside || stayInside)
                    {
                        if (VisitedLot != null)
                        {
                            // Applies on a closed venue, or on another household's residential
                            // lot, unless the route ignores greeted status. On a residential lot,
                            // doors are blocked only while the Sim is not greeted.
                            if (lotIsClosed || (VisitedLot.IsResidentialLot && !VisitedLot.IsResidentialOwnedBy(sim)))
                            {
                                if (!r.IgnoreGreetedStatusOnLot)
                                {
                                    if (lotIsClosed || !sim.IsGreetedOnLot(VisitedLot))
                                    {
                                        foreach (CommonDoor door in VisitedLot.GetObjects<CommonDoor>())
                                        {
                                            IElectronicGate gate = door as IElectronicGate;
                                            if (gate == null || !gate.IsOpen)
                                            {
                                                // Blocks closed doors and gates that are front doors
                                                // outside public residential rooms and are not
                                                // sliding bookcases.
                                                if (!(door is IAmNotAFrontDoor) && !door.IsInPublicResidentialRoom && !(door is ISlidingBookcase))
                                                {
                                                    r.AddObjectToForbiddenPortalList(door.ObjectId);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    #endregion
                    #region Other restrictions
                    // Heading to another household's residential lot where the Sim is not greeted
                    // blocks its front doors the same way, except that sliding bookcases are not
                    // exempt here.
                    VisitedLot = DestLot;
                    if (VisitedLot != null && currentLot != DestLot && VisitedLot.IsResidentialLot && !VisitedLot.IsResidentialOwnedBy(sim)
                        && !r.IgnoreGreetedStatusOnLot && !sim.IsGreetedOnLot(VisitedLot))
                    {
                        foreach (CommonDoor door in VisitedLot.GetObjects<CommonDoor>())
                        {
                            IElectronicGate gate = door as IElectronicGate;
                            if (gate == null || !gate.IsOpen)
                            {
                                if (!(door is IAmNotAFrontDoor) && !door.IsInPublicResidentialRoom)
                                {
                                    r.AddObjectToForbiddenPortalList(door.ObjectId);
                                }
                            }
                        }
                    }
                    #endregion

                    #region Fire handling
                    // Daredevils, fire-immune Sims, Sims with the blizzard buff, Sims on fire,
                    // ghosts and the grim reaper route through fires on the current and
                    // destination lots.
                    if (sim.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.Daredevil, TraitNames.ImmuneToFire })
                        || sim.BuffManager.HasElement(BuffNames.Blizzard)
                        || FirefighterSituation.IsSimOnFire(sim) 
                        || sim.SimDescription.IsGhost
                        || (sim.Service is GrimReaper))
                    {
                        if(currentLot != null && !currentLot.IsWorldLot)
                        {
                            foreach (Fire fire in currentLot.GetObjects<Fire>())
                            {
                                r.AddObjectToIgnoreForRoute(fire.ObjectId);
                            }
                        }
                        if(currentLot != DestLot && DestLot != null && !DestLot.IsWorldLot)
                        {
                            foreach (Fire fire in DestLot.GetObjects<Fire>())
                            {
                                r.AddObjectToIgnoreForRoute(fire.ObjectId);
                            }
                        }
                    }
                    #endregion

                    #region Organize Route
                    // On replans with BackupLotLocation, routes in the route's lot location are
                    // preferred. PostPlanRouteCallback turns that preference off again after
                    // planning.
                    if (routeType == "Replan" || routeType == "ReplanFromPoint")
                    {
                        if (r.GetOption(Route.RouteOption.BackupLotLocation))
                        {
                            r.SetOption(Route.RouteOption.GivePreferenceToRoutesInRouteLotLocation, true);
                        }
                    }
                    #endregion

                    #region Sim Profiling callback
                    // Optional profiling hook.
                    if (RoutingComponent.sPrePlanProfileCallback != null)
                    {
                        RoutingComponent.sPrePlanProfileCallback(r, point, sim, "walk", currentLot, DestLot);
                    }
                    #endregion

                    Terrain.PreModifyRouteForSpecies(r, sim);
                }
                else if (boat != null)
                {
                    r.SetOption2(Route.RouteOption2.FollowerIsBoat, true);
                    r.SetOption2(Route.RouteOption2.FollowerUsesTurnHelperFootprint, boat.UsesTurnHelperFootprint());
                }
                else if (vehicle != null)
                {
                    r.SetOption(Route.RouteOption.FollowerIsVehicle, true);
                }
            }

        }

        /// <summary>
        /// Blocks ghost movement on lots with tomb rooms or virtual residential slots, for an
        /// active firefighter whose job lot is the current or destination lot, and for rider, mount
        /// or led-horse pairs that are not both ghosts. currentLot must not be null.
        /// </summary>
        static bool CouldUseGhostRouting(Sim sim, Lot currentLot, Lot destinationLot)
        {
            // never use ghost routing inside a tomb room
            if (currentLot.TombRoomManager != null && currentLot.TombRoomManager.HasAnyTombRooms())
            {
                return false;
            }
            else if (currentLot.HasVirtualResidentialSlots || (destinationLot != null &&
                destinationLot.HasVirtualResidentialSlots))
            {
                return false;
            }
            else if (destinationLot != null && destinationLot.TombRoomManager != null &&
                destinationLot.TombRoomManager.HasAnyTombRooms())
            {
                return false;
            }
            else if (sim.IsActiveFirefighter)
            {
                Job job = sim.Occupation.CurrentJob;
                if (job != null)
                {
                    Lot lot = job.Lot;
                    if (lot == currentLot || lot == destinationLot)
                    {
                        return false;
                    }
                }
            }

            BeingRiddenPosture beingRiddenPosture = sim.BeingRiddenPosture;
            if (beingRiddenPosture != null && !beingRiddenPosture.Rider.IsGhostOrHasGhostBuff)
            {
                return false;
            }

            RidingPosture ridingPosture = sim.RidingPosture;
            if (ridingPosture != null && !ridingPosture.Mount.SimDescription.IsGhost)
            {
                return false;
            }

            LeadingHorsePosture leadingHorsePosture = sim.Posture as LeadingHorsePosture;
            if (leadingHorsePosture != null && !leadingHorsePosture.Horse.SimDescription.IsGhost)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// After each plan for a Sim or boat follower, in this order: houseboat handling, station
        /// routing when subway or hover-train routing is considered, turning off the replan-only
        /// lot preference, and the profiling hook.
        /// </summary>
        public static void PostPlanRouteCallback(Route r, string routeType, string result)
        {
            if (r.Follower != null)
            {
                Sim sim = r.Follower.Target as Sim;
                IBoat boat = r.Follower.Target as IBoat;
                if (sim != null || boat != null)
                {
                    CheckAndUpdateForHouseboats(r);

                    if (r.GetOption(Route.RouteOption.ConsiderSubwayRouting) ||
                        r.GetOption2(Route.RouteOption2.ConsiderHoverTrainRouting))
                    {
                        CheckAndUpdateRouteForStations(r);
                    }


                    if (routeType == "Replan" || routeType == "ReplanFromPoint")
                    {
                        if (r.GetOption(Route.RouteOption.BackupLotLocation))
                        {
                            r.SetOption(Route.RouteOption.GivePreferenceToRoutesInRouteLotLocation, false);
                        }
                    }

                    if (RoutingComponent.sPostPlanProfileCallback != null)
                    {
                        RoutingComponent.sPostPlanProfileCallback(r, routeType, result);
                    }
                }
            }
        }

        /// <summary>
        /// Tries to shorten a successful route by riding between stations. Ghosts are skipped, as
        /// are Sims with a usable vehicle unless in a hover-train station interaction, and NPCs by
        /// chance. It walks to the station nearest the start and replans r from the exit of the
        /// station nearest the destination. The result is kept only if it saves more than the tuned
        /// distance; otherwise r is replanned from the start.
        /// </summary>
        static void CheckAndUpdateRouteForStations(Route r)
        {
            if (r.PlanResult.Succeeded() == false)
            {
                // if there is no route already, don't bother
                return;
            }

            Sim sim = r.Follower.Target as Sim;

            if (sim == null)
            {
                // if no Sim, don't bother
                return;
            }

            if (sim.IsGhostOrHasGhostBuff == true)
            {
                // if its a ghost, no cabs, no driving or mopeds, and don't bother with the check
                return;
            }

            // subwayCheck forces station use: it skips the vehicle check, the NPC chance, the
            // straight-line rejection and the savings test.
            bool subwayCheck = sim.CurrentInteraction is IHoverTrainStationInteraction;
            if(!subwayCheck)
            {
                Vehicle vehicleUsable = sim.GetOwnedAndUsableVehicle(sim.LotCurrent);
                if (vehicleUsable != null)
                {
                    // if the Sim has a vehicle that they could have used, 
                    // don't give them the subway after all.
                    if (vehicleUsable.DestroyOnRelease)
                    {
                        // Vehicles fetched only for this check are destroyed when flagged
                        // DestroyOnRelease.
                        vehicleUsable.Destroy();
                        vehicleUsable = null;
                    }
                    return;
                }
            }

            

            if (sim.IsSelectable == false && RandomUtil.RandomChance01(NPCSubwayUseChance) == false && !subwayCheck)
            {
                // NPC's don't take subway to work every time, lets be realistic....
                return;
            }

            LotLocation srcLoc = LotLocation.Invalid;
            LotLocation destLoc = LotLocation.Invalid;

            Vector3 srcPos = r.GetCurrentStartPoint();
            Vector3 destPos = r.GetDestPoint();

            ulong srcLotId = World.GetLotLocation(srcPos, ref srcLoc);
            ulong destLotId = World.GetLotLocation(destPos, ref destLoc);

            // A lot id of ulong.MaxValue stops the check, as does a route that starts and ends on
            // the same nonzero lot. Routes on the world lot, id 0, go on.
            if (srcLotId == ulong.MaxValue || destLotId == ulong.MaxValue ||
                // if at source or destination of route, don't bother.
                srcLotId == destLotId && srcLotId != 0)
            {
                return;
            }


            float routeDistSimple = r.GetDistanceRemaining();

            IStation bestInRangeStation = null;
            float bestInRangeStationDistance = float.MaxValue;
            IStation bestStation = null;
            float bestStationDistance = float.MaxValue;

            // Stations are chosen by straight-line distance: bestInRangeStation is nearest the
            // start and bestStation nearest the destination.
            foreach (IStation station in Queries.GetObjects<IStation>())
            {
                Vector3 distvec = station.Position - srcPos;
                if (distvec.Length() < bestInRangeStationDistance)
                {
                    bestInRangeStationDistance = distvec.Length();
                    bestInRangeStation = station;
                }
                Vector3 destvec = station.Position - destPos;
                if (destvec.Length() < bestStationDistance)
                {
                    bestStationDistance = destvec.Length();
                    bestStation = station;
                }
            }



            // Rejects when either station is missing, both are the same, or the two walking legs
            // alone exceed the route plus the margin. Example: a 60 m route with legs of 40 m and
            // 35 m gives 75, which is over 70, so no station is used.
            if (bestInRangeStation == null || bestStation == null ||
                bestInRangeStation == bestStation ||
                (bestInRangeStationDistance + bestStationDistance > routeDistSimple + DistanceMustSaveInOrderToUseSubway && !subwayCheck))
            {
                return;
            }

            // The entry route copies r's taxi and lot-location options but never considers
            // stations itself, so PostPlanRouteCallback does not come back here when it is
            // planned.
            Route subwayEntryStartRoute = sim.CreateRoute();
            subwayEntryStartRoute.SetOption(Route.RouteOption.ConsiderSubwayRouting, false);
            subwayEntryStartRoute.SetOption2(Route.RouteOption2.ConsiderHoverTrainRouting, false);
            subwayEntryStartRoute.SetOption(Route.RouteOption.AllowUseTaxi, r.GetOption(Route.RouteOption.AllowUseTaxi));
            subwayEntryStartRoute.SetOption(Route.RouteOption.BackupLotLocation, r.GetOption(Route.RouteOption.BackupLotLocation));
            subwayEntryStartRoute.SetOption(Route.RouteOption.GivePreferenceToRoutesInRouteLotLocation, r.GetOption(Route.RouteOption.GivePreferenceToRoutesInRouteLotLocation));
            subwayEntryStartRoute.SetOption(Route.RouteOption.StayInRouteLotLocation, r.GetOption(Route.RouteOption.StayInRouteLotLocation));

            Slot entrySlot = bestInRangeStation.RouteEnterEndSlot;
            if (entrySlot == 0)
            {
                // if bad slot, forget the subway
                return;
            }

            // The entry footprint is ignored so that the walk can reach the slot.
            GameObject entryFootprint = bestInRangeStation.RoutingSlotEnterFootprint;
            if (entryFootprint != null)
            {
                subwayEntryStartRoute.AddObjectToIgnoreForRoute(entryFootprint.ObjectId);
            }
            RoutePlanResult entryPlan = subwayEntryStartRoute.PlanToSlot(bestInRangeStation, entrySlot);
            if (entryPlan.Succeeded() == false)
            {
                // if we can't find a path for the first part, forget the subway
                return;
            }

            Slot exitSlot = bestStation.RouteExitBeginSlot;
            Vector3 exitPos = bestStation.GetSlotPosition(exitSlot);
            GameObject exitFootprint = bestStation.RoutingSlotExitFootprint;
            if (exitFootprint != null)
            {
                r.AddObjectToIgnoreForRoute(exitFootprint.ObjectId);
            }

            // Station options are turned off on r so this replan does not look for stations again.
            // They are turned back on only on success.
            r.SetOption(Route.RouteOption.ConsiderSubwayRouting, false);
            r.SetOption2(Route.RouteOption2.ConsiderHoverTrainRouting, false);

            // r now plans from the exit station to the destination, and on failure it is restored
            // by replanning from the start. Example of the test below: a 120 m route, a 20 m entry
            // walk and a 30 m exit walk total 50, which is under 110, so the station route is
            // kept.
            RoutePlanResult exitPlan = r.ReplanFromPoint(exitPos);
            if (exitPlan.Succeeded() == false)
            {
                // if we can't find a path for the second part, forget the subway
                r.ReplanFromPoint(srcPos);

                return;
            }

            // route saves enough distance to consider subway use
            if (subwayCheck || subwayEntryStartRoute.GetDistanceRemaining() + r.GetDistanceRemaining() < routeDistSimple - DistanceMustSaveInOrderToUseSubway)
            {
                // Hover-train stations add a straight hover sub-path from the entry slot to the
                // exit slot. After this neither route may be replanned.
                if (bestInRangeStation is IHoverTrainStation)
                {
                    r.ReplanAllowed = false;

                    // The hover train travels straight from the entry station to the exit station.
                    Route hoverTrainRoute = sim.CreateRoute();
                    List<Vector3> hybridPoints = new List<Vector3>();
                    hybridPoints.Add(bestInRangeStation.GetSlotPosition(bestInRangeStation.RouteEnterEndSlot));
                    hybridPoints.Add(bestStation.GetSlotPosition(bestStation.RouteExitBeginSlot));

                    hoverTrainRoute.InsertCustomPathAtIndex(0, hybridPoints.ToArray(), false, true, PathType.Hover);
                    hoverTrainRoute.ReplanAllowed = false;

                    RoutePlanResult hoverTrainResult = hoverTrainRoute.PlanResult;
                    // The custom path has no plan of its own, so its result is marked Succeeded by
                    // hand. The path data records the exit station and the hover path type.
                    hoverTrainResult.mType = RoutePlanResultType.Succeeded;
                    hoverTrainRoute.PlanResult = hoverTrainResult;

                    PathData hoverTrainPath = hoverTrainRoute.GetPathData(0);
                    hoverTrainPath.ObjectId = bestStation.ObjectId;
                    hoverTrainPath.PathType = PathType.Hover;
                    hoverTrainRoute.SetPathData(ref hoverTrainPath);

                    r.InsertRouteSubPathsAtIndex(0, hoverTrainRoute);
                }

                // Inserted last at index 0, so the final order is the entry walk, the hover path
                // if any, then the walk from the exit station.
                r.InsertRouteSubPathsAtIndex(0, subwayEntryStartRoute);

                r.SetOption(Route.RouteOption.ConsiderSubwayRouting, true);
                r.SetOption2(Route.RouteOption2.ConsiderHoverTrainRouting, true);
            }
            else
            {
                // route savings are not enough, restore things
                r.ReplanFromPoint(srcPos);
            }
        }

        /// <summary>
        /// Splices boarding or leaving a houseboat into a plan that crosses between a houseboat lot
        /// and another lot. Routes already marked with a gangway state are fixed up instead. It
        /// chooses gangway, ladder or small boat from the houseboat's status and the Sim, and
        /// guards against re-entry by depth and by route handle.
        /// </summary>
        static void CheckAndUpdateForHouseboats(Route r)
        {
            Route.GangwayRouteState state = r.GetGangwayRouteState();
            if (state != Route.GangwayRouteState.None)
            {
                FixupGangwayRoutePlan(r, state);
                return;
            }

            LotLocation srcLoc = LotLocation.Invalid;
            LotLocation destLoc = LotLocation.Invalid;

            GameObject routingObject = r.Follower.Target as GameObject;
            Sim sim = routingObject as Sim;

            // Falls back to the follower's position, and to the approximate destination, when the
            // plan points are invalid.
            Vector3 srcPos = r.GetPlanStartPoint();
            if (srcPos == Vector3.Invalid)
            {
                srcPos = routingObject.Position;
            }
 
            Vector3 destPos = r.GetDestPoint();
            if (destPos == Vector3.Invalid)
            {
                destPos = r.GetApproximateOriginalDestination();
            }
 
            ulong srcLotId = World.GetLotLocation(srcPos, ref srcLoc);
            ulong destLotId = World.GetLotLocation(destPos, ref destLoc);
            if (srcLotId == destLotId)
            {
                // same lot, don't need to check houseboats
                return;
            }

            // Lot id 0 means the world lot.
            Lot srcLot = (srcLotId == 0) ? LotManager.GetWorldLot() : LotManager.GetLot(srcLotId);
            Lot destLot = (destLotId == 0) ? LotManager.GetWorldLot() : LotManager.GetLot(destLotId);

            if (srcLot == null || destLot == null)
            {
                return;
            }

            bool srcIsHouseboatLot = srcLot.IsHouseboatLot();
            bool destIsHouseboatLot = destLot.IsHouseboatLot();

            if (!srcIsHouseboatLot && !destIsHouseboatLot)
            {
                // no houseboats involved, don't bother
                return;
            }

            // A Sim that is being ridden is not routed onto or off a houseboat.
            if (sim != null && sim.Posture is BeingRiddenPosture)
            {
                // riding an animal, don't get on to a houseboat
                return;
            }
 
            // which of the lots is the houseboat?
            Lot houseboatLot = srcIsHouseboatLot ? srcLot : destLot;
            Houseboat houseboat = houseboatLot.GetHouseboat();
            if (houseboat == null)
            {
                return;
            }

            HouseboatJig jig = houseboat.GetHouseboatJig();
            if (jig == null)
            {
                return;
            }

            // Nesting limit: with more than 10 houseboat splices in progress, no further one
            // starts.
            if (Houseboat.sHouseboatStackDepth > 10)
            {
                return;
            }

            // Registration fails when this route handle is already being handled for this
            // houseboat. Otherwise the handle stays registered until the splice below is done.
            if (!Houseboat.RegisterHouseboatRoute(r.RouteHandle, houseboat.ObjectId))
            {
                // Route handle already found, we are recursing...
                return;
            }

            // The depth counter and the registration are undone after the splice.
            Houseboat.sHouseboatStackDepth++;

            // Leaving: by gangway when docked, by ladder for a Sim whose running interaction
            // forces getting out into water, and otherwise by boat.
            if (srcIsHouseboatLot)
            {
                if (CanUseGangway(sim,houseboat))
                {
                    ExitHouseboatThroughGangway(routingObject, r, houseboatLot, houseboat, jig, false);
                }
                else if (CanUseLadder(sim) && SimShouldEnterWaterThroughLadder(sim))
                {
                    ExitHouseboatThroughLadder(routingObject, r, houseboatLot, houseboat, jig);
                }
                else
                {
                    ExitHouseboatThroughBoat(routingObject, r, houseboatLot, houseboat, jig);
                }
            }
            else
            {
                // Arriving: by gangway when docked (for a boat follower, its driver may qualify),
                // by ladder for a swimming Sim while the houseboat is stationary at sea, and
                // otherwise by boat.
                Boat boat = routingObject as Boat;
                if (CanUseGangway(sim, houseboat) || (boat != null && CanUseGangway(boat.Driver, houseboat)))
                {
                    EnterHouseboatThroughGangway(srcPos, routingObject, r, houseboatLot, houseboat, jig, false);
                }
                else if (CanUseLadder(sim) 
                    && houseboat.CurrentStatus == Houseboat.Status.StationaryAtSea
                    && sim != null
                    && sim.Posture is SwimmingInPool)
                {
                    EnterHouseboatThroughLadder(srcPos, routingObject, r, houseboatLot, houseboat, jig);
                }
                else 
                {
                    EnterHouseboatThroughBoat(srcPos, routingObject, r, houseboatLot, houseboat, jig);
                }
            }

            Houseboat.sHouseboatStackDepth--;
            Houseboat.UnregisterHouseboatRoute(r.RouteHandle, houseboat.ObjectId);
        }

        /// <summary>
        /// A gangway needs a docked houseboat and a Sim that is not a horse. A null Sim, as for a
        /// boat follower, cannot use it directly.
        /// </summary>
        static bool CanUseGangway(Sim sim, Houseboat houseboat)
        {
            if (houseboat.CurrentStatus != Houseboat.Status.Docked)
            {
                return false;
            }

            if (sim == null || sim.IsHorse)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Ladders are only for Sims that are not pets and are not riding.
        /// </summary>
        public static bool CanUseLadder(Sim sim)
        {
            if (sim == null || sim.IsPet)
            {
                return false;
            }

            if (sim.Posture is RidingPosture)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True only when the running interaction is marked as forcing the Sim out into water.
        /// </summary>
        public static bool SimShouldEnterWaterThroughLadder(Sim s)
        {
            InteractionInstance ii = s.InteractionQueue.RunningInteraction;
            if (ii is ITransitionForcesGetOutIntoWater)
            {
                return true;
            }
            return false;


        }

        /// <summary>
        /// For routes the planner marked as using a gangway: finds the gangway, houseboat, lot and
        /// jig, clears the state, and redoes the exit or entry splice from the follower's current
        /// position.
        /// </summary>
        private static void FixupGangwayRoutePlan(Route r, Route.GangwayRouteState state)
        {
            GameObject routingObject = r.Follower.Target as GameObject;

            if (routingObject == null)
            {
                return;
            }

            ObjectGuid gangwayId = r.GetGangwayRouteObjectId();
            Gangway gangway = gangwayId.ObjectFromId<Gangway>();
            if (gangway == null)
            {
                return;
            }

            Houseboat houseboat = gangway.GetHouseboat();
            if (houseboat == null)
            {
                return;
            }

            Lot houseboatLot = houseboat.GetHouseboatLot();
            if (houseboatLot == null)
            {
                return;
            }

            HouseboatJig jig = houseboat.GetHouseboatJig();
            if (jig == null)
            {
                return;
            }

            r.ClearGangwayRouteState();
            switch (state)
            {
                case Route.GangwayRouteState.Exit:
                    ExitHouseboatThroughGangway(routingObject, r, houseboatLot, houseboat, jig, true);
                    break;

                case Route.GangwayRouteState.Entry:
                    EnterHouseboatThroughGangway(routingObject.Position, routingObject, r, houseboatLot, houseboat, jig, true);
                    break;
            }
        }

        /// <summary>
        /// Builds a prefix route: walk to the jig's main landing slot on the boat (skipped in a
        /// fixup), pass the jig portal, then follow a straight ghost path from the landing's
        /// displayed position to the gangway hookup slot. r is replanned from the gangway and the
        /// prefix is inserted in front of it.
        /// </summary>
        private static bool ExitHouseboatThroughGangway(GameObject routingObject, Route r, Lot houseboatLot, Houseboat houseboat,
            HouseboatJig houseboatJig, bool fromFixup)
        {
            Gangway gangway = houseboat.GetPortGangway();
            if (gangway == null)
            {
                return false;
            }

            Sims3.SimIFace.Route houseboatRoute = routingObject.CreateRoute();
            houseboatRoute.AddObjectToIgnoreForRoute(houseboatJig.ObjectId);

            Vector3 lotEntryPos;
            if (fromFixup)
            {
                lotEntryPos = routingObject.Position;
            }
            else
            {
                // Route to slot on jig
                Vector3 mainLandingJigSlotPos = houseboatJig.GetSlotPosition(Slot.MainLandSlot);
                RoutePlanResult jigResult = houseboatRoute.PlanToPoint(mainLandingJigSlotPos);
                if (!jigResult.Succeeded())
                {
                    return false;
                }

                // Splits the last 5 m off as a separate segment before the portal.
                houseboatRoute.CreateSegmentAtDistanceBeforeEndOfRoute(5f);
                houseboatRoute.InsertPortalSubPathAtIndex(houseboatRoute.GetNumPaths(), houseboatJig.ObjectId);

                // Converts the jig slot to its displayed houseboat position, which is where the
                // ghost path starts.
                World.GetWorldToHouseboatDisplayPosition(houseboatLot.LotId, mainLandingJigSlotPos, out lotEntryPos);
            }

            // Route to gangway
            Vector3 gangwayPos = gangway.GetPositionOfSlot(Slot.SquawkHookUp);
            Vector3[] exitPath = new Vector3[2];
            exitPath[0] = lotEntryPos;
            exitPath[1] = gangwayPos;

            houseboatRoute.InsertCustomPathAtIndex(houseboatRoute.GetNumPaths(), exitPath, false, true, PathType.Ghost);

            // r ignores the jig as an obstacle.
            r.AddObjectToIgnoreForRoute(houseboatJig.ObjectId);
            r.ReplanFromPoint(gangwayPos);
            r.InsertRouteSubPathsAtIndex(0, houseboatRoute);

            // After the insert, r restarts at its first path and the prefix route's own paths are
            // cleared.
            r.ResetCurrentPath();
            houseboatRoute.ClearPaths();

            // The gangway's segment callback is registered only when r's replan succeeded. The
            // method still returns true otherwise.
            if (r.PlanResult.Succeeded())
            {
                r.RegisterCallback(new RouteCallback(gangway.ExitHouseboatRouteCallback),
                    RouteCallbackType.ScriptCallback,
                    RouteCallbackConditions.SegmentComplete);

                if (fromFixup)
                {
                    gangway.FixupExitRoute(r);
                }
            }

            return true;
        }

        /// <summary>
        /// Reverse of the exit: walk from startPos to the gangway hookup slot (skipped in a fixup),
        /// follow a straight ghost path to the jig landing's displayed position, then pass the jig
        /// portal. r is replanned from the jig landing and the prefix is inserted in front of it.
        /// </summary>
        private static bool EnterHouseboatThroughGangway(Vector3 startPos, GameObject routingObject, Route r, Lot houseboatLot, Houseboat houseboat,
            HouseboatJig houseboatJig, bool fromFixup)
        {
            Gangway gangway = houseboat.GetPortGangway();
            if (gangway == null)
            {
                return false;
            }

            Sims3.SimIFace.Route houseboatRoute = routingObject.CreateRoute();

            Vector3 gangwayLanding;
            Vector3 gangwayErosion = houseboat.Position;   // center of houseboat
            // When land connects the start to the houseboat's center, edge-radial routing is
            // turned off for the walk.
            if (Sims3.Gameplay.Core.Terrain.ArePointsConnectedByLand(startPos, gangwayErosion))
            {
                houseboatRoute.SetOption(Route.RouteOption.UseEdgeRadialRouting, false);
                houseboatRoute.SetOption2(Route.RouteOption2.RouteObjectShouldBeEdgeRadial, false);
            }

            if (fromFixup)
            {
                gangwayLanding = routingObject.Position;
            }
            else
            {
                gangwayLanding = gangway.GetPositionOfSlot(Slot.SquawkHookUp);
                RoutePlanResult gangwayResult = houseboatRoute.PlanToPointFromPoint(startPos, gangwayLanding);
                if (!gangwayResult.Succeeded())
                {
                    return false;
                }

                houseboatRoute.CreateSegmentAtDistanceBeforeEndOfRoute(5f);
            }

            // Route to jig
            Vector3 mainLandingJigSlotPos = houseboatJig.GetSlotPosition(Slot.MainLandSlot);
            Vector3 endOfBridgePos;
            World.GetWorldToHouseboatDisplayPosition(houseboatLot.LotId, mainLandingJigSlotPos, out endOfBridgePos);

            Vector3[] enterPath = new Vector3[2];
            enterPath[0] = gangwayLanding;
            enterPath[1] = endOfBridgePos;

            houseboatRoute.InsertCustomPathAtIndex(houseboatRoute.GetNumPaths(), enterPath, false, true, PathType.Ghost);

            houseboatRoute.InsertPortalSubPathAtIndex(houseboatRoute.GetNumPaths(), houseboatJig.ObjectId);

            r.AddObjectToIgnoreForRoute(houseboatJig.ObjectId);
            r.ReplanFromPoint(mainLandingJigSlotPos);
            r.InsertRouteSubPathsAtIndex(0, houseboatRoute);

            r.ResetCurrentPath();
            houseboatRoute.ClearPaths();

            if (r.PlanResult.Succeeded())
            {
                r.RegisterCallback(new RouteCallback(gangway.EnterHouseboatRouteCallback),
                    RouteCallbackType.ScriptCallback,
                    RouteCallbackConditions.SegmentComplete);

                if (fromFixup)
                {
                    gangway.FixupEnterRoute(r);
                }
            }

            return true;
        }

        /// <summary>
        /// Walks to the jig landing slot, follows a ghost path to the porthole slot ending faced
        /// outward, then passes the houseboat portal. r continues from the houseboat's hookup slot.
        /// </summary>
        private static bool ExitHouseboatThroughLadder(GameObject routingObject, Route r, Lot houseboatLot, Houseboat houseboat,
            HouseboatJig houseboatJig)
        {
            Sims3.SimIFace.Route houseboatRoute = routingObject.CreateRoute();
            houseboatRoute.AddObjectToIgnoreForRoute(houseboatJig.ObjectId);

            // Route to slot on jig
            Vector3 mainLadderSlotPos = houseboatJig.GetSlotPosition(Slot.MainLandSlot);
            RoutePlanResult jigResult = houseboatRoute.PlanToPoint(mainLadderSlotPos);
            if (!jigResult.Succeeded())
            {
                return false;
            }

            Vector3 mainPortholePos = houseboatJig.GetSlotPosition(Slot.MainPortholeSlot);

            Vector3[] exitPath = new Vector3[2];
            exitPath[0] = mainLadderSlotPos;
            exitPath[1] = mainPortholePos;

            houseboatRoute.InsertCustomPathAtIndex(houseboatRoute.GetNumPaths(), exitPath, false, true, PathType.Ghost);

            // Routes must finish facing outward
            Vector3 forward = (mainPortholePos - mainLadderSlotPos).Normalize();
            // The end orientation faces from the ladder slot toward the porthole.
            Matrix44 orientation = MathHelpers.MakeMatrix44FromForwardVector(forward);
            houseboatRoute.SetPathEndOrientation(houseboatRoute.GetNumPaths() - 1, orientation);


            houseboatRoute.InsertPortalSubPathAtIndex(houseboatRoute.GetNumPaths(), houseboat.ObjectId);

            Vector3 squawkPos = houseboat.GetPositionOfSlot(Slot.SquawkHookUp);

            r.AddObjectToIgnoreForRoute(houseboatJig.ObjectId);
            r.ReplanFromPoint(squawkPos);
            r.InsertRouteSubPathsAtIndex(0, houseboatRoute);

            r.ResetCurrentPath();
            houseboatRoute.ClearPaths();

            return true;
        }

        /// <summary>
        /// Plans from startPos to the houseboat's hookup slot and passes the houseboat portal. r
        /// continues from the jig landing slot.
        /// </summary>
        private static bool EnterHouseboatThroughLadder(Vector3 startPos, GameObject routingObject, Route r, Lot houseboatLot, Houseboat houseboat,
            HouseboatJig houseboatJig)
        {
            Sims3.SimIFace.Route houseboatRoute = routingObject.CreateRoute();

            if (!houseboatRoute.PlanToSlotFromPoint(startPos, houseboat, Slot.SquawkHookUp).Succeeded())
            {
                return false;
            }

            houseboatRoute.InsertPortalSubPathAtIndex(houseboatRoute.GetNumPaths(), houseboat.ObjectId);

            Vector3 ladderSlotPos = houseboatJig.GetPositionOfSlot(Slot.MainLandSlot);

            r.AddObjectToIgnoreForRoute(houseboatJig.ObjectId);
            r.ReplanFromPoint(ladderSlotPos);
            r.InsertRouteSubPathsAtIndex(0, houseboatRoute);

            r.ResetCurrentPath();
            houseboatRoute.ClearPaths();

            return true;
        }

        /// <summary>
        /// Uses the houseboat's get-in-boat route for the Sim, then its portal. r continues from
        /// the hookup slot without edge-radial routing.
        /// </summary>
        private static bool ExitHouseboatThroughBoat(GameObject routingObject, Route r, Lot houseboatLot, Houseboat houseboat,
            HouseboatJig houseboatJig)
        {
            Sims3.SimIFace.Route houseboatRoute = houseboat.CreateGetInBoatRoute(routingObject as Sim);
            if (houseboatRoute == null || !houseboatRoute.PlanResult.Succeeded())
            {
                return false;
            }

            houseboatRoute.InsertPortalSubPathAtIndex(houseboatRoute.GetNumPaths(), houseboat.ObjectId);

            r.SetOption(Route.RouteOption.UseEdgeRadialRouting, false);

            Vector3 landPos = houseboat.GetPositionOfSlot(Slot.SquawkHookUp);

            r.ReplanFromPoint(landPos);
            r.InsertRouteSubPathsAtIndex(0, houseboatRoute);

            r.ResetCurrentPath();
            houseboatRoute.ClearPaths();

            return true;
        }

        /// <summary>
        /// When the follower is farther than the maximum boat radius from the hookup slot, it first
        /// plans to a ring in front of that slot with land-water transitions allowed. It then
        /// passes the houseboat portal, and r continues from the jig landing with water transitions
        /// off.
        /// </summary>
        private static bool EnterHouseboatThroughBoat(Vector3 startPos, GameObject routingObject, Route r, Lot houseboatLot, Houseboat houseboat,
            HouseboatJig houseboatJig)
        {
            Sims3.SimIFace.Route houseboatRoute = routingObject.CreateRoute();

            Vector3 mainLandPos = houseboat.GetPositionOfSlot(Slot.SquawkHookUp);
            if ((mainLandPos - routingObject.Position).LengthSqr() > Houseboat.kBoatToHouseboatMaxRadius * Houseboat.kBoatToHouseboatMaxRadius)
            {
                houseboatRoute.SetOption(Route.RouteOption.IgnoreTargetFootprint, true);
                houseboatRoute.SetOption(Route.RouteOption.CheckObjectLineOfSight, true);
                houseboatRoute.SetOption(Route.RouteOption.IgnoreRoutingSlots, false);
                houseboatRoute.SetOption(Route.RouteOption.GeneratePushRequestIfStaticExists, true);
                houseboatRoute.SetOption2(Route.RouteOption2.RouteObjectShouldBeEdgeRadial, true);
                houseboatRoute.SetOption2(Route.RouteOption2.AllowLandToWaterTransition, true);
                houseboatRoute.SetOption2(Route.RouteOption2.AllowWaterToLandTransition, true);
                houseboatRoute.SetOption2(Route.RouteOption2.AllowAnyAgeAndSpecies, false);
                // Transitions within water are allowed only when both points lie in the same body
                // of water.
                if (World.ArePointsInSameBodyOfWater(routingObject.Position, mainLandPos))
                {
                    houseboatRoute.SetOption2(Route.RouteOption2.AllowWthinWaterTransition, true);
                }

                // The ring spans the boat minimum to maximum radius, in a cone of
                // MathUtils.kPiOver2 around the reverse of the slot's forward vector.
                RadialRangeDestination rrdTurn = new RadialRangeDestination();
                rrdTurn.mCenterPoint = mainLandPos;
                rrdTurn.mfMinRadius = Houseboat.kBoatToHouseboatMinRadius;
                rrdTurn.mfMaxRadius = Houseboat.kBoatToHouseboatMaxRadius;
                rrdTurn.mfPreferredSpacing = 0.15f;
                rrdTurn.ScoreFunctionWeights[2] = 1f;
                rrdTurn.mConeVector = -houseboat.GetForwardOfSlot(Slot.SquawkHookUp);
                rrdTurn.mfConeAngle = MathUtils.kPiOver2;
                houseboatRoute.AddDestination(rrdTurn);

                // Planned from startPos, not from the follower's current position.
                RoutePlanResult boatResult = houseboatRoute.PlanFromPoint(startPos);

                if (!boatResult.Succeeded())
                {
                    return false;
                }
            }

            houseboatRoute.InsertPortalSubPathAtIndex(houseboatRoute.GetNumPaths(), houseboat.ObjectId);

            Vector3 endLandPos = houseboatJig.GetPositionOfSlot(Slot.MainLandSlot);

            r.AddObjectToIgnoreForRoute(houseboatJig.ObjectId);
            r.SetOption(Route.RouteOption.UseEdgeRadialRouting, false);
            r.SetOption2(Route.RouteOption2.RouteObjectShouldBeEdgeRadial, false);
            r.SetOption2(Route.RouteOption2.AllowWaterToLandTransition, false);
            r.SetOption2(Route.RouteOption2.AllowAnyAgeAndSpecies, true);
            r.SetOption2(Route.RouteOption2.AllowLandToWaterTransition, false);
            r.ReplanFromPoint(endLandPos);
            r.InsertRouteSubPathsAtIndex(0, houseboatRoute);

            r.ResetCurrentPath();
            houseboatRoute.ClearPaths();

            return true;
        }

 
        #endregion
    }
}
