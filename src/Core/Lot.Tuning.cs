/*
 * Holds one part of the Lot class: the persisted per-lot state container, a helper that schedules
 * a location-based opportunity, the tunable constants for venue detection, autonomy, routing, rent
 * and neighbor chores, and a per-lot registry of trigger-volume callbacks. The first
 * AddTriggerVolumeCallback starts a repeating alarm on the lot's AlarmManager. On each tick,
 * RunTriggerVolumeCallbacks tests the positions of the sims on the lot against each registered
 * footprint and calls the matching callbacks. RemoveTriggerVolumeCallback deletes that alarm once
 * the list is empty. CreateMapTag chooses a map tag class for a sim by walking through the lot's
 * kinds in a fixed order.
 */
using System;
using System.Collections.Generic;

using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Island;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.Scenarios;
using Sims3.Gameplay.Socializing;

namespace Sims3.Gameplay.Core
{
    public partial class Lot : GameObject, IMetaObject, ICanHaveInvalidObjectId, ISupportMapTags, IObjectUI, IExportableContent
    {
        /// <summary>
        /// Persistable container for per-lot state. Several fields start at sentinel values rather
        /// than zero: int.MaxValue for the displayed level, -1 for the cached cost, and
        /// DateAndTime.Invalid for the prank and leaves times.
        /// </summary>
        [Persistable]
        private class SavedData
        {
            public DateAndTime mTimeOfLastBuildBuy = new DateAndTime();

            public DateAndTime mTimeOfLastVisit = new DateAndTime();

            public int mLastDisplayedLevel = int.MaxValue;

            public List<ReactionBroadcaster> mReactions = new List<ReactionBroadcaster>();

            public List<ReactionBroadcaster> mBroadcastersWithSims = new List<ReactionBroadcaster>();

            public AlarmManager mAlarmManager;

            public PuddleManager mPuddleManager;

            public FireManager mFireManager;

            public TombRoomManager mTombRoomManager;

            public LaundryManager mLaundryManager;

            public ResortManager mResortManager;

            public OpportunityHelper mOpportunityHelper;

            public List<int> mPublicResidentialRooms = new List<int>();

            public List<int> mHiddenRooms = new List<int>();

            public List<int> mSkippedLevels = new List<int>();

            public Scenario mMoveInScenario;

            public SimDescription mLastDiedSim;

            public int mNumDeathsOnLot;

            public bool mShouldBlockAutomousInstrumentUsage;

            public bool mHasVirtualResidentialSlots;

            public Dictionary<ObjectGuid, object> mDoorsToVirtualResidentDictionary = new Dictionary<ObjectGuid, object>();

            /// <summary>
            /// Starts as Invalid rather than a real time. Prank checks using kPrankCooldownHours
            /// therefore have no earlier prank to measure the cooldown from.
            /// </summary>
            public DateAndTime mLastTimePranked = DateAndTime.Invalid;

            /// <summary>
            /// -1 marks the cost as not yet computed, since a real cached value would not be
            /// negative.
            /// </summary>
            public int mCachedCost = -1;

            public List<Gig> mScheduledGigs = new List<Gig>();

            public DateAndTime mNextLeavesUpdateTime = DateAndTime.Invalid;

            public ObjectGuid mHouseboatParent = ObjectGuid.InvalidObjectGuid;

            public Sim mProprietor;

            public EggHuntController mEggHuntController;
        }

        /// <summary>
        /// Stores a sim and an opportunity so that a later call with no arguments can add the
        /// opportunity to that sim right away. Both flags are passed as true.
        /// </summary>
        private class AddOpportunityHelper
        {
            private Sim mSim;
            private OpportunityNames mOpportunity;

            public AddOpportunityHelper(Sim sim, OpportunityNames op)
            {
                mSim = sim;
                mOpportunity = op;
            }

            public void TryAddOpportunity()
            {
                mSim.OpportunityManager.AddOpportunityNow(mOpportunity, true, true);
            }
        }

        [Persistable]
        private partial class OpportunityHelper
        {
            /// <summary>
            /// Schedules one location-based opportunity on a lot. The constructor sets a one-shot
            /// activation alarm, activation sets a timeout alarm of mLength hours, and
            /// CancelOpportunity removes both alarms and deactivates.
            /// </summary>
            public OpportunityNames OpportunityType;

            private Lot mLot;

            /// <summary>
            /// Kept next to mLot so that the Lot property can look the lot up again through
            /// LotManager when the cached reference is null.
            /// </summary>
            private ulong mLotId;

            /// <summary>
            /// Length of the active period in sim hours, because ActivateOpportunity schedules the
            /// timeout with TimeUnit.Hours.
            /// </summary>
            private float mLength;

            /// <summary>
            /// Both handles start invalid. CancelOpportunity sets them back to invalid after
            /// removing the alarms, so a second cancel removes nothing new.
            /// </summary>
            private AlarmHandle mActivateOpportunityAlarm = AlarmHandle.kInvalidHandle;

            private AlarmHandle mDeactivateOpportunityAlarm = AlarmHandle.kInvalidHandle;

            private bool mActive;

            /// <summary>
            /// Lazily resolves the lot from mLotId and caches it. If LotManager.GetLot returns
            /// null, mLot stays null and the next access tries the lookup again.
            /// </summary>
            public Lot Lot
            {
                get
                {
                    if (mLot != null)
                    {
                        return mLot;
                    }
                    Lot lot = LotManager.GetLot(mLotId);
                    mLot = lot;
                    return mLot;
                }
            }

            public bool Active
            {
                get { return mActive; }
            }

            private OpportunityHelper()
            { }

            /// <summary>
            /// The lot must be non-null, because its AlarmManager is used directly. The activation
            /// alarm fires once, at startTime on startDay, and is AlwaysPersisted so it survives
            /// saving.
            /// </summary>
            public OpportunityHelper(Lot lot, OpportunityNames op, DaysOfTheWeek startDay, float startTime, float length)
            {
                mLot = lot;
                mLotId = (lot != null ? lot.LotId : 0);
                OpportunityType = op;
                mLength = length;
                mActivateOpportunityAlarm = lot.AlarmManager.AddAlarmDayNonRepeating(startTime, startDay, new AlarmTimerCallback(ActivateOpportunity), "Activate location based opportunity", AlarmType.AlwaysPersisted, null);
            }

            /// <summary>
            /// Each actor in the active household that has an OpportunityManager gets the
            /// location-based opportunity for this lot. If there is no active household, the helper
            /// is still marked active. The timeout is then scheduled relative to now; for example,
            /// with mLength = 4 the opportunity times out 4 sim hours after activation.
            /// </summary>
            private void ActivateOpportunity()
            {
                mActive = true;
                if (Household.ActiveHousehold != null)
                {
                    foreach (Sim actor in Household.ActiveHousehold.AllActors)
                    {
                        if (actor.OpportunityManager != null)
                        {
                            actor.OpportunityManager.SetupLocationBasedOpportunity(Lot);
                        }
                    }
                }
                mDeactivateOpportunityAlarm = Lot.AlarmManager.AddAlarm(mLength, TimeUnit.Hours, new AlarmTimerCallback(OpportunityTimedOut), "Deactive location-based opportunity", AlarmType.AlwaysPersisted, null);
            }

            /// <summary>
            /// Removes both alarms whether or not they have fired yet, clears the handles, and then
            /// deactivates the opportunity.
            /// </summary>
            public void CancelOpportunity()
            {
                Lot.AlarmManager.RemoveAlarm(mActivateOpportunityAlarm);
                mActivateOpportunityAlarm = AlarmHandle.kInvalidHandle;
                Lot.AlarmManager.RemoveAlarm(mDeactivateOpportunityAlarm);
                mDeactivateOpportunityAlarm = AlarmHandle.kInvalidHandle;
                DeactivateOpportunity();
            }
        }

        /// <summary>
        /// Not saved with the game and starts at 0. Any lot ID stored here lasts only for the
        /// current session.
        /// </summary>
        [Persistable(false)]
        private static ulong sBuildBuyOnThisLotCheatLotID = 0;

        /// <summary>
        /// Minimum object counts a community lot needs before it is classified as a given venue
        /// kind. A lot at or above the threshold qualifies, so with the default of 10, ten art
        /// objects are enough.
        /// </summary>
        [TunableComment("The min number of arty objects needed on a venue before the game will think it is an art gallery")]
        [Tunable]
        private static int kNumArtObjectsToConstituteAnArtGallery = 10;
        [Tunable]
        [TunableComment("The min number of graveyard objects needed on a venue before the game will think it is graveyard")]
        private static int kNumGraveyardObjectsToConstituteAGraveyard = 4;
        [Tunable]
        [TunableComment("The min number of mausoleums needed on a venue before the game will think it is graveyard")]
        private static int kNumMausoleumsToConstituteAGraveyard = 1;
        [TunableComment("The min number of fishing spots needed on a venue before the game will think it is fishing venue")]
        [Tunable]
        private static int kNumFishingSpotsToConstituteAFishingVenue = 1;
        [Tunable]
        [TunableComment("The min number of beach objects needed on a venue before the game will think it is a beach")]
        private static int kNumBeachObjectsToConstituteABeach = 1;
        [TunableComment("The min number of bookshelfs needed on a venue before the game will think it is a library")]
        [Tunable]
        private static int kNumBookshelfsToConstituteALibrary = 4;
        [Tunable]
        [TunableComment("The min number of gym objects needed on a venue before the game will think it is a gym")]
        private static int kNumGymObjectsToConstituteAGym = 6;
        [Tunable]
        [TunableComment("The min number of park objects needed on a venue before the game will think it is a park")]
        private static int kNumParkObjectsToConstituteAPark = 1;
        [Tunable]
        [TunableComment("The min number of pools needed on a venue before the game will think it is a swimming pool")]
        private static int kNumPoolsToConstituteASwimmingPool = 1;
        /// <summary>
        /// Minimum gap between two autonomous lot visits by the same sim, in days. The default of 3
        /// means a sim waits at least three sim days.
        /// </summary>
        [TunableComment("The min number of days between a sim making consecutive autonomous visits to lots")]
        [Tunable]
        private static float kAutonomousVisitFrequencyInDays = 3f;
        [TunableComment("The angle in degrees around the door vector when routing to the door")]
        [Tunable]
        private static float kConeAngleWhenRoutingToDoor = 110f;
        /// <summary>
        /// Number of ticks an inactive lot waits, given as an unsigned tick count rather than in
        /// sim time.
        /// </summary>
        [TunableComment("The number of ticks that an inactive lot delays.")]
        [Tunable]
        private static uint kInactiveLotSleepTicks = 30;
        /// <summary>
        /// Two separate minimum gaps in hours between autonomous visits: 24 by default for the lot
        /// named as active, 3 for the lot named as NPC.
        /// </summary>
        [TunableComment("Min number of hours between autonomous visits to the player's lot")]
        [Tunable]
        private static float kMinTimeSinceLastVisitForActiveLot = 24f;
        [Tunable]
        [TunableComment("Min number of hours between autonomous visits to the player's lot")]
        private static float kMinTimeSinceLastVisitForNPCLot = 3f;

        [Tunable]
        [TunableComment("The number of park-objects before the park counts as a big park.")]
        private static uint kNumParkObjectsForBigPark = 10;

        /// <summary>
        /// Together with the max below, this sets the range of minutes a sim rests outside a rabbit
        /// hole: 15 to 35 by default.
        /// </summary>
        [Tunable]
        [TunableComment("Unit: Sim minutes. The min number of minutes a Sim will wait outside a rabbit hole after being inside.")]
        private static float kMinRestTimeOutsideRabbitHole = 15f;
        [Tunable]
        [TunableComment("Unit: Sim minutes. The max number of minutes a Sim will wait outside a rabbit hole after being inside.")]
        private static float kMaxRestTimeOutsideRabbitHole = 35f;
        /// <summary>
        /// These three chances use a 0 to 100 scale, not 0 to 1. For example, 20 means a
        /// one-in-five chance of bringing household members.
        /// </summary>
        [Tunable]
        [TunableComment("Unit: 0 - 100. The percentage chance of a Sim bringing other members of his household when going to a community lot")]
        private static float kChanceOfBringingOtherPeopleToCommunityLot = 20f;
        [Tunable]
        [TunableComment("Unit: 0 - 100. The percentage chance of a Sim bringing a pet of his household when going to a community lot that allows them")]
        private static float kChanceOfBringingPetsToCommunityLot = 50f;
        [TunableComment("Unit: 0 - 100. The percentage chance of a Sim traveling by car to a venue")]
        [Tunable]
        private static float kChanceOfGoingToCommunityLotByCar = 50f;
        [Tunable]
        [TunableComment("Unit: Sim hours. Amount of time sim will hang around the world lot without getting user directed interactions before going home.")]
        public static float kTimeToWaitForInstructions = 2f;
        /// <summary>
        /// Sim hours, so the default of 0.4 is 24 sim minutes, against 2 hours in a normal mood.
        /// </summary>
        [Tunable]
        [TunableComment("Unit: Sim hours. Amount of time sim will hang around the world lot without getting user directed interactions before going home when in a negative mood.")]
        public static float kTimeToWaitForInstructionsWhenInNegativeMood = 0.4f;
        
        /// <summary>
        /// Scales linearly with level. With the default of 100, a door on level 2 gets 200 added
        /// and a door on level 0 gets nothing.
        /// </summary>
        [TunableComment("While finding the front door, any door at level x will have an additional weight of this tunable times x. Positive float. Constraint > 1. Initial GPE default 100f.")]
        [Tunable]
        public static float kWeightForConsideringFrontDoorOnHigherFloors = 100f;
        /// <summary>
        /// Multiplies a gate's suitability. With the default of 0.1, a gate scored 5 counts as 0.5.
        /// </summary>
        [Tunable]
        [TunableComment("While finding the front door, any electronic gate will their suitability multiplied by this value.")]
        public static float kWeightForConsideringElectronicGates = 0.1f;
        /// <summary>
        /// Radial routing band around the mailbox. Walking sims aim for 0 to 1 away, while the
        /// horse pair below widens the outer limit to 5.
        /// </summary>
        [TunableComment("Min Distance to use when radial routing to the mailbox on a lot.")]
        [Tunable]
        public static float kMailboxRouteMin = 0f;
        [TunableComment("Max Distance to use when radial routing to the mailbox on a lot.")]
        [Tunable]
        public static float kMailboxRouteMax = 1f;
        [Tunable]
        [TunableComment("Min Distance to use when radial routing with horse to the mailbox on a lot.")]
        public static float kMailboxHorseRouteMin = 0f;
        [TunableComment("Max Distance to use when radial routing with horse to the mailbox on a lot.")]
        [Tunable]
        public static float kMailboxHorseRouteMax = 5f;
        /// <summary>
        /// The three weights and the quadrant and room counts that follow feed front-door
        /// suitability. Room sizes are in quadrants: 64 is the minimum total, 600 the maximum
        /// total, and 150 the preferred size for the first room.
        /// </summary>
        [TunableComment("Pct [0...1] weight given to the inital room size.  Used in front door suitability.")]
        [Tunable]
        public static float kFrontRoomInitialRoomDesiredWeight = 1f;
        [Tunable]
        [TunableComment("Pct [0...1] weight given to the total size of all rooms.  Used in front door suitability.")]
        public static float kFrontRoomTotalWeight = 1f;
        [TunableComment("Pct [0...1] weight given to the number of connected rooms.  Used in front door suitability.")]
        [Tunable]
        public static float kFrontRoomConnectedWeight = 1f;
        [TunableComment("Max total size of all connected rooms, in quadrants.  Used in front door suitability.")]
        [Tunable]
        public static uint kFrontRoomTotalQuadrantCount = 600;
        [TunableComment("Min total size of all connected rooms, in quadrants.  Used in front door suitability.")]
        [Tunable]
        public static uint kFrontRoomMinTotalQuadrantCount = 64;
        [Tunable]
        [TunableComment("Min number of connected rooms.  Used in front door suitability.")]
        public static uint kFrontRoomMinConnectedRoomCount = 0;
        [TunableComment("Prefer initial rooms of at least this size, in quadrants.  Used in front door suitability.")]
        [Tunable]
        public static float kFrontRoomInitialRoomDesiredQuadrantCount = 150f;
        [Tunable]
        [TunableComment("Prefer front rooms connected to at least this many other rooms.  Used in front door suitability.")]
        public static float kFrontRoomDesiredConnectedRoomCount = 3f;
        /// <summary>
        /// Blends room suitability against mailbox distance on a 0 to 1 scale. The default of 0.75
        /// leans mostly on the room, while 1 would ignore distance.
        /// </summary>
        [TunableComment("Weighting given to suitability of a front room over distance of door to mailbox.  [0...1], where a value of 1 can override distance completely.")]
        [Tunable]
        public static float kFrontRoomSuitabilityWeight = 0.75f;
        /// <summary>
        /// Each array holds localized lot-name keys for one world. Lots whose names match are
        /// excluded from front-door routing targets, and new entries must use the same key form as
        /// the defaults.
        /// </summary>
        [TunableComment("Range: Lot Name Array Description:  The names of the lots in China that we don't want sims to choose the front door as their location to route to when going to this lot.")]
        [Tunable]
        private static string[] kLotNamesDontRouteToFrontDoorChina = new string[] { "EP01/World/China/LotName:ShangSimlaMarket" };
        [Tunable]
        [TunableComment("Range: Lot Name Array Description:  The names of the lots in Egypt that we don't want sims to choose the front door as their location to route to when going to this lot.")]
        private static string[] kLotNamesDontRouteToFrontDoorEgypt = new string[] { "EP01/World/Egypt/LotName:AlSimharaMarket" };
        [TunableComment("Range: Lot Name Array Description:  The names of the lots in France that we don't want sims to choose the front door as their location to route to when going to this lot.")]
        [Tunable]
        private static string[] kLotNamesDontRouteToFrontDoorFrance = new string[] { "EP01/World/France/LotName:LeCimetiereDesSims" };
        /// <summary>
        /// Sim hours that must pass after mLastTimePranked before the lot can be pranked again.
        /// </summary>
        [Tunable]
        [TunableComment("The number of hours that must pass before a lot can be pranked again.")]
        public static float kPrankCooldownHours = 24f;
        [TunableComment("The amount that Enchant House improves the environment score")]
        [Tunable]
        public static float kEnchantmentEnvironmentBoost = 10f;
        /// <summary>
        /// The effect lasts 240 sim minutes and is checked every 5 minutes, which gives about 48
        /// checks. Each check spawns kNumEnchantmentEffectsToSpawn effects.
        /// </summary>
        [TunableComment("The duration of the Enchant House effects, in Sim minutes")]
        [Tunable]
        public static float kEnchantmentDuration = 240f;
        [Tunable]
        [TunableComment("The duration between updates to check to see if the Enchant House effect is over")]
        public static float kCheckEnchantmentInterval = 5f;
        [Tunable]
        [TunableComment("The number of effects to spawn on each interval.")]
        public static int kNumEnchantmentEffectsToSpawn = 10;
        /// <summary>
        /// Zombies start dancing once this count is reached on the lot. The lot is searched every
        /// kSearchForZombieInterval sim minutes.
        /// </summary>
        [TunableComment("The number of Zombies on the lot before they start dancing")]
        [Tunable]
        public static int kNumZombiesToDance = 3;
        [Tunable]
        [TunableComment("Time interval between searching for zombie on the lot, in sim minutes")]
        public static float kSearchForZombieInterval = 3f;
        /// <summary>
        /// Outdoor-style venue types whose meta-autonomy score is reduced in rain or hail.
        /// </summary>
        [Tunable]
        [TunableComment("Venue types that should penalize the meta-autonomy score when it's raining or hailing.")]
        public static MetaAutonomyVenueType[] kMetaAutonomyVenueTypesToPenalizeScoreInRainOrHail = new MetaAutonomyVenueType[]
												{
													MetaAutonomyVenueType.WinterFestival,
													MetaAutonomyVenueType.SpringFestival,
													MetaAutonomyVenueType.SummerFestival,
													MetaAutonomyVenueType.FallFestival,
													MetaAutonomyVenueType.BigPark,
													MetaAutonomyVenueType.SmallPark,
													MetaAutonomyVenueType.BeachVenue,
													MetaAutonomyVenueType.FishingVenue,
													MetaAutonomyVenueType.DogPark,
													MetaAutonomyVenueType.CatJungle,
													MetaAutonomyVenueType.Pool
												};
        /// <summary>
        /// Applied last, after all other scoring. With the default of 0.1, a score of 50 becomes 5.
        /// </summary>
        [TunableComment("For venues affected by kMetaAutonomyVenueTypesToPenalizeScoreInRainOrHail, what the score should be multiplied by after all other calculations.")]
        [Tunable]
        public static float kkMetaAutonomyPenaltyScoreMultiplier = 0.1f;
        /// <summary>
        /// Weekly rent is this value times the lot's cost, where cost covers the empty lot plus all
        /// its objects. For example, a lot worth 20000 pays 2000 per week.
        /// </summary>
        [Tunable]
        [TunableComment("Range: (0.0-1.0) This value is multiplied by the cost of a lot (meaning cost of the empty lot and the value of all objects on the lot) to get the rent amount charged per week while living in an apartment lot.")]
        public static float kApartmentLotRentMultiplier = 0.1f;
        /// <summary>
        /// Triples the meta-autonomy score of a resort the sim is already checked into, so the sim
        /// is pulled back to it.
        /// </summary>
        [TunableComment("Meta autonomy multiplier to go to a resort where you are already checked in (for when you had to leave it for whatever reason)")]
        [Tunable]
        public static float kMetaAutonomyMultiplierAtCheckedInResort = 3f;

        /// <summary>
        /// Meta-autonomy types treated as parks, including festival, pet, horse-ranch and
        /// recreation lots.
        /// </summary>
        public static Lot.MetaAutonomyType[] ParkTypes = new Lot.MetaAutonomyType[] { Lot.MetaAutonomyType.SmallPark, Lot.MetaAutonomyType.BigPark, Lot.MetaAutonomyType.FestivalLot, Lot.MetaAutonomyType.DogPark, Lot.MetaAutonomyType.CatJungle, Lot.MetaAutonomyType.HorseRanch, Lot.MetaAutonomyType.RecreationPark };

        /// <summary>
        /// Shared static lists of subtype data for community and residential lots, not per-lot
        /// instances.
        /// </summary>
        public static List<CommercialSubTypeData> sCommnunityTypeData = new List<CommercialSubTypeData>();
        public static List<ResidentialSubTypeData> sResidentialTypeData = new List<ResidentialSubTypeData>();
        /// <summary>
        /// Neighbor chores each use a check interval and a daily window, all in sim hours. With the
        /// defaults, mail, trash and gardening are checked every hour within the window from 6 to
        /// 22.
        /// </summary>
        [TunableComment("The time-delta(in Sim hours) between checking if the Sim should get his mail")]
        [Tunable]
        private static float kMailCheckTimerIncrease = 1f;
        
        [TunableComment("The earliest time (in Sim hours) at which neighbors will check their mail")]
        [Tunable]
        private static float kMailCheckBeginTime = 6f;
        
        [TunableComment("The latest time (in Sim hours) at which neighbors will check their mail")]
        [Tunable]
        private static float kMailCheckEndTime = 22f;
        [TunableComment("The time-delta(in Sim hours) between checking if the Sim should empty his trash")]
        [Tunable]
        private static float kEmptyTrashTimerIncrease = 1f;
        [Tunable]
        [TunableComment("The earliest time (in Sim hours) at which neighbors will empty their trash")]
        private static float kEmptyTrashBeginTime = 6f;
        [TunableComment("The latest time (in Sim hours) at which neighbors will empty their trash")]
        [Tunable]
        private static float kEmptyTrashEndTime = 22f;
        [Tunable]
        [TunableComment("The time-delta(in Sim hours) between checking if the Sim should garden")]
        private static float kGardenOutsideTimerIncrease = 1f;
        [TunableComment("The earliest time (in Sim hours) at which neighbors will garden")]
        [Tunable]
        private static float kGardenOutsideBeginTime = 6f;
        [TunableComment("The latest time (in Sim hours) at which neighbors will garden")]
        [Tunable]
        private static float kGardenOutsideEndTime = 22f;

        /// <summary>
        /// Household or lot IDs stored as raw ulong values and shared across all lots.
        /// </summary>
        public static List<ulong> PlayerNeighbors = new List<ulong>();

        /// <summary>
        /// Count of player-neighbor households. It has no Tunable attribute, so it stays at 3
        /// unless the code changes it.
        /// </summary>
        private static int kNumPlayerNeighborHouseholds = 3;

        /// <summary>
        /// Pairs a game object and a footprint hash with the callback that runs for each sim inside
        /// that footprint.
        /// </summary>
        private class TriggerVolumeInfo
        {
            public Sims3.Gameplay.Abstracts.GameObject GameObject;
            public uint Footprint;
            public TriggerVolumeCallback TriggerVolumeCallback;
        }

        public bool IsPortLot()
        {
            return CommercialLotSubType == CommercialLotSubType.SubType_Port;
        }
        /// <summary>
        /// Returns false when the lot has no gangway. It is true only when a gangway exists and no
        /// houseboat is attached to it.
        /// </summary>
        public bool IsUnoccupiedPortLot()
        {
            Gangway gangway = GetGangway();
            if (gangway == null)
            {
                return false;
            }
            return (gangway.GetHouseboat() == null);
        }

        /// <summary>
        /// Appends without checking for duplicates, so registering the same pair twice makes it
        /// fire twice. Only the first registration starts the repeating alarm, and later ones reuse
        /// that handle.
        /// </summary>
        public void AddTriggerVolumeCallback(GameObject gameObject, uint footprintHash, TriggerVolumeCallback triggerVolumeCallback)
        {
            TriggerVolumeInfo triggerVolumeInfo = new TriggerVolumeInfo();
            triggerVolumeInfo.GameObject = gameObject;
            triggerVolumeInfo.Footprint = footprintHash;
            triggerVolumeInfo.TriggerVolumeCallback = triggerVolumeCallback;
            mTriggerVolumeCallbacks.Add(triggerVolumeInfo);
            if (mTriggerVolumeAlarmHandle == AlarmHandle.kInvalidHandle)
            {
                SetupTriggerVolumeTimer();
            }
        }

        /// <summary>
        /// Removes only the first entry that matches both the object and the callback, so a
        /// duplicate needs one call per copy. The alarm is deleted whenever the list is empty after
        /// the call, even if nothing matched.
        /// </summary>
        public void RemoveTriggerVolumeCallback(GameObject gameObject, TriggerVolumeCallback triggerVolumeCallback)
        {
            for (int i = 0; i < mTriggerVolumeCallbacks.Count; i++)
            {
                if (mTriggerVolumeCallbacks[i].GameObject == gameObject && mTriggerVolumeCallbacks[i].TriggerVolumeCallback == triggerVolumeCallback)
                {
                    mTriggerVolumeCallbacks.RemoveAt(i);
                    break;
                }
            }
            if (mTriggerVolumeCallbacks.Count == 0)
            {
                DeleteTriggerVolumeTimer();
            }
        }

        /// <summary>
        /// Returns early when there are no sims or no callbacks. Sims and callbacks are copied to
        /// arrays first, so a callback that changes either list does not disturb the loops.
        /// </summary>
        public void RunTriggerVolumeCallbacks()
        {
            int simCount = mSims.Count;
            if (simCount == 0 || mTriggerVolumeCallbacks.Count == 0)
            {
                return;
            }
            // Builds an array of raw object ID values that runs parallel to simArray. The world
            // query returns positions in this array, and each position indexes straight back into
            // simArray.
            Sim[] simArray = mSims.ToArray();
            ulong[] simArrayLong = new ulong[simCount];
            for (int i = 0; i < simCount; i++)
            {
                simArrayLong[i] = simArray[i].ObjectId.mValue;
            }
            TriggerVolumeInfo[] triggerVolumeCallbackArray = mTriggerVolumeCallbacks.ToArray();
            foreach (TriggerVolumeInfo triggerVolumeInfo in triggerVolumeCallbackArray)
            {
                ObjectGuid objectId = triggerVolumeInfo.GameObject.ObjectId;
                int[] results = null;
                // Results hold the indices of sims inside the footprint. For sims A, B and C with
                // results {2}, only C is passed to the callback. A sim inside several footprints
                // triggers each matching callback.
                if (World.ObjectFootprintContainsPoints(objectId, triggerVolumeInfo.Footprint, simArrayLong, ref results))
                {
                    int resultCount = results.Length;
                    for (int index = 0; index < resultCount; index++)
                    {
                        TriggerVolumeCallback triggerVolumeCallback = triggerVolumeInfo.TriggerVolumeCallback;
                        Sim sim = simArray[results[index]];
                        triggerVolumeCallback(sim);
                    }
                }
            }
        }

        /// <summary>
        /// First fires after kMinutesPerTriggerVolumeCheck minutes and then repeats at the same
        /// interval. It is NeverPersisted, so the alarm is not saved with the game.
        /// </summary>
        private void SetupTriggerVolumeTimer()
        {
            mTriggerVolumeAlarmHandle = AlarmManager.AddAlarmRepeating(kMinutesPerTriggerVolumeCheck, TimeUnit.Minutes, new AlarmTimerCallback(RunTriggerVolumeCallbacks), kMinutesPerTriggerVolumeCheck, TimeUnit.Minutes, "Trigger Volume Alarm", AlarmType.NeverPersisted, null);
        }

        /// <summary>
        /// The handle is reset after removal because AddTriggerVolumeCallback uses an invalid
        /// handle to decide whether to start a new alarm.
        /// </summary>
        private void DeleteTriggerVolumeTimer()
        {
            AlarmManager.RemoveAlarm(mTriggerVolumeAlarmHandle);
            mTriggerVolumeAlarmHandle = AlarmHandle.kInvalidHandle;
        }

        /// <summary>
        /// Checks run in a fixed order and the first match wins. A sim's home lot always gets the
        /// home tag, and community lots are handled before any residential kind. For example, an
        /// apartment with an NPC party on it gets the party tag, not the apartment tag.
        /// </summary>
        public MapTag CreateMapTag(Sim simOwner)
        {
            if (this == simOwner.LotHome)
            {
                return new HomeLotMapTag(this, simOwner);
            }
            if (IsCommunityLot)
            {
                if (CommercialLotSubType == CommercialLotSubType.SubType_DivingLot)
                {
                    return new DivingLotMapTag(this, simOwner);
                }
                else
                {
                    // Miscellaneous venue types with no objects at all get no tag, and the method
                    // returns null. Every other community lot gets a venue tag.
                    switch (GetMetaAutonomyType)
                    {
                        case MetaAutonomyType.MiscellaneousExpectingPeople:
                        case MetaAutonomyType.MiscellaneousEmpty:
                            if (CountObjects<GameObject>() == 0)
                            {
                                return null;
                            }
                            break;
                    }
                    return new VenueMapTag(this, simOwner);
                }
            }

            if (IsReservedForPlayer)
            {
                return new OwnedLocationLotMapTag(this, simOwner);
            }
            // Only reached for non-home, non-community lots that are not reserved for the player.
            NpcParty party = NpcParty.TryGetNpcPartyOnLot(this);
            if (party != null)
            {
                return new NpcPartyMapTag(party, simOwner);
            }

            if (IsDormitoryLot)
            {
                return new DormitoryMapTag(this, simOwner);
            }
            if (IsApartmentLot)
            {
                return new ApartmentMapTag(this, simOwner);
            }

            if (IsFutureDescendantLot)
            {
                return new DescendantMapTag(this, simOwner);
            }
            // A residential lot with the rabbit-hole subtype shares the owned-location tag with
            // player-reserved lots. Any residential lot left over gets the neighbor tag.
            if (ResidentialLotSubType == ResidentialLotSubType.kRabbitHole)
            {
                return new OwnedLocationLotMapTag(this, simOwner);
            }
            else
            {
                return new NeighborLotMapTag(this, simOwner);
            }
        }

    }
}
