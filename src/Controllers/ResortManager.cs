using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Insect;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Scenarios;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.GameEntry;
using Sims3.UI.Resort;
using Sims3.Gameplay.Objects.Island;

namespace Sims3.Gameplay.Controllers
{
    /// <summary>
    /// Per-lot resort controller. The static alarms registered in Startup are all created as
    /// NeverPersisted, so they depend on Startup running each session. The two per-instance alarm
    /// handles are released in Dispose.
    /// </summary>
    [Persistable]
    public class ResortManager : IDisposable
    {
        #region Resort manager static data objects
        /// <summary>
        /// Entry i is the lowest mCurrentRating that counts as i stars. GetCurrentStarRating counts
        /// how many entries the rating reaches and subtracts one. GetCurrentHalfStarRating also
        /// grants a half star at the midpoint between neighbours: 300 sits halfway between 200 and
        /// 400 and gives half-star value 3, which is 1.5 stars. Six entries give half-star values
        /// from 0 to 10.
        /// </summary>
        [TunableComment("Threshold for different star ratings, starting at 0 star")]
        [Tunable]
        private static float[] kStarThresholds = { 0.0f, 200.0f, 400.0f, 600.0f, 800.0f, 1000.0f };
        /// <summary>
        /// Indexed by GetCurrentStarRating, so it needs as many entries as kStarThresholds. When
        /// UpdateRating runs with noLimit false it caps one day's rise of mCurrentRating at this
        /// amount: aiming for 500 from 300, the rating only reaches 334.
        /// </summary>
        [TunableComment("Max upward speed *per day* for different current star ratings, starting at 0 star")]
        [Tunable]
        private static float[] kMaxUpwardSpeed = { 34.0f, 34.0f, 34.0f, 34.0f, 34.0f, 34.0f };
        /// <summary>
        /// Negative caps on one day's fall, indexed like kMaxUpwardSpeed. Aiming for 0 from 300,
        /// the rating only drops to 232 in one update.
        /// </summary>
        [Tunable]
        [TunableComment("Max downward speed *per day* for different current star ratings, starting at 0 star")]
        private static float[] kMaxDownwardSpeed = { -68.0f, -68.0f, -68.0f, -68.0f, -68.0f, -68.0f };
        /// <summary>
        /// Compared in DoUpdate with each owning household's DaysSinceUpdate. That counter rises
        /// once per daily update, so with 3 an active owner is paid every third day.
        /// </summary>
        [Tunable]
        [TunableComment("Days between upkeep")]
        private static int kDaysBetweenUpkeep = 3;
        /// <summary>
        /// Divided by the maximum occupancy to get the score multiplier used throughout scoring,
        /// capped at 1. A 20-guest resort gets 0.5, so it must own twice the objects to meet each
        /// required count, and each object score counts half.
        /// </summary>
        [TunableComment("Occupancy at which objects give 100% score, i.e. if Occupancy is 2x this number, hotel will need twice the objects to get full score")]
        [Tunable]
        private static float kFullScoringOccupancy = 10.0f;
        /// <summary>
        /// Indexed by the Pricing enum in GetPricePerRoom. A smaller fraction means a higher price:
        /// expenses of 1200 over 20 rooms are 60 per room, which becomes about 85.7 at Low, 100 at
        /// Medium and 120 at High.
        /// </summary>
        [TunableComment("[Range: 0 - 1] percent capacity required for resort to break even at low, medium, and high pricing")]
        [Tunable]
        private static float[] kPricingPercentOfBreakEven = { 0.7f, 0.6f, 0.5f };
        /// <summary>
        /// Expected room price for each whole star count. GetCurrentOccupancy interpolates between
        /// neighbouring entries by how far mCurrentRating has moved toward the next star threshold.
        /// </summary>
        [Tunable]
        [TunableComment("50 percent capacity pricing at 6 star points (0 to 5)")]
        private static float[] kHalfCapacityPricing = { 50.0f, 100.0f, 200.0f, 300.0f, 400.0f, 500.0f };
        /// <summary>
        /// Random swing added to the occupancy fraction, between minus and plus this value.
        /// Worst-case estimates subtract the full amount instead of rolling.
        /// </summary>
        [TunableComment("occupancy fluctuation")]
        [Tunable]
        private static float kOccupancyFluctuation = 0.05f;
        /// <summary>
        /// Floor for the occupancy fraction after every adjustment. It is also the fraction reached
        /// once the price ratio passes kMinPercentPrice.
        /// </summary>
        [Tunable]
        [TunableComment("Minimum occupancy percent")]
        private static float kMinOccupancy = 0.1f;
        /// <summary>
        /// Between a price ratio of 1.0 and this value, occupancy falls linearly from 0.5 down to
        /// kMinOccupancy.
        /// </summary>
        [Tunable]
        [TunableComment("percent of expected price that it reaches min occupancy.  Should be > 1.0f")]
        private static float kMinPercentPrice = 3.0f;
        /// <summary>
        /// Below this price ratio the resort fills completely. Between it and 1.0, occupancy falls
        /// linearly from 1.0 to 0.5.
        /// </summary>
        [Tunable]
        [TunableComment("percent of expected price that it reaches 100 percent capacity.  Should be < 1.0f")]
        private static float kMaxPercentPrice = 0.8f;
        /// <summary>
        /// Added to BrokenDirtyScore for each broken object that UpdateSingleAmentityObject finds;
        /// UpdateRating subtracts that total from the score.
        /// </summary>
        [Tunable]
        [TunableComment("score penalty per broken object")]
        private static float kBrokenPenalty = 5.0f;
        /// <summary>
        /// Added for each object whose CleanableComponent reports NeedsToBeCleaned. An object that
        /// is both broken and dirty costs both penalties.
        /// </summary>
        [TunableComment("score penalty per dirty object")]
        [Tunable]
        private static float kDirtyPenalty = 5.0f;
        /// <summary>
        /// Compared with the gym object count times the occupancy ratio, so a 20-guest resort needs
        /// 10 gym objects to earn kGymBonus.
        /// </summary>
        [TunableComment("gym objects required at default occupancy")]
        [Tunable]
        private static float kGymObjectsRequired = 5.0f;
        /// <summary>
        /// Added to the raw score once, however far the gym count goes past the requirement.
        /// </summary>
        [Tunable]
        [TunableComment("gym bonus")]
        private static uint kGymBonus = 50;
        /// <summary>
        /// Scaled the same way as the gym requirement. Pool objects only earn kPoolObjectBonus when
        /// the lot also has at least one pool lane.
        /// </summary>
        [TunableComment("pool objects required at default occupancy")]
        [Tunable]
        private static float kPoolObjectsRequired = 3.0f;
        /// <summary>
        /// Flat bonus, added once when both the pool object count and the pool lane condition hold.
        /// </summary>
        [TunableComment("Pool object bonus")]
        [Tunable]
        private static uint kPoolObjectBonus = 50;
        /// <summary>
        /// Paintings and sculptures, counted in UpdateSingleAmentityObject and scaled by the
        /// occupancy ratio. Meeting the count alone earns nothing: the average environment score
        /// must also reach kAverageEnvironmentScoreRequired.
        /// </summary>
        [TunableComment("art objects required at default occupancy")]
        [Tunable]
        private static float kArtObjectsRequired = 3.0f;
        /// <summary>
        /// The average is the summed GetEnvironmentScore for the active actor divided by the art
        /// count. It stays 0 when there was no active actor during the tally, because the objects
        /// are still counted but add no score.
        /// </summary>
        [Tunable]
        [TunableComment("average environment score required to get a positive outcome")]
        private static float kAverageEnvironmentScoreRequired = 50.0f;
        [TunableComment("art bonus")]
        [Tunable]
        private static uint kArtBonus = 100;
        /// <summary>
        /// Compared with the landscaping count times the occupancy ratio. Objects count by
        /// GetNumSpeedTree, so one placed object can add several.
        /// </summary>
        [TunableComment("Landscaping object required")]
        [Tunable]
        private static float kLandscapingObjectRequired = 10.0f;
        /// <summary>
        /// Second, higher landscaping threshold. It only swaps the plain landscaping bullet for the
        /// luxuriant one; the score bonus is the same.
        /// </summary>
        [TunableComment("Luxuriant landscaping objects ")]
        [Tunable]
        private static float kLuxuriantLandscapingObjects = 25.0f;
        [Tunable]
        [TunableComment("Landscaping bonus")]
        private static uint kLandscapingBonus = 100;
        /// <summary>
        /// Hour given to AddAlarmDay in Startup for DailyUpdate, which runs the payout, rating and
        /// review pass on every resort lot.
        /// </summary>
        [TunableComment("Hour of the day to do the upkeep/payout")]
        [Tunable]
        private static float kUpkeepTime = 8.0f;
        /// <summary>
        /// Its length sets the number of maintenance levels: the constructor makes one worker count
        /// per entry, and GetExpenses multiplies each wage by the matching count.
        /// </summary>
        [Tunable]
        [TunableComment("Per period wages for maintenance workers (first to last)")]
        public static float[] kMaintenanceWages = { 50.0f, 100.0f, 200.0f };
        /// <summary>
        /// Score per hired worker at each level. UpdateRating adds score times count for every
        /// level, and ResortDegradationCallback sums the same products to pick its maintenance
        /// level.
        /// </summary>
        [Tunable]
        [TunableComment("Scoring per maintenance worker")]
        private static float[] kMaintenanceScoring = { 50.0f, 100.0f, 200.0f };
        /// <summary>
        /// Bounds on that summed worker score. A sum of 0 gives level 0, below the first entry
        /// level 1, below the second level 2, otherwise level 3. One Low and one Medium worker sum
        /// to 150, below 300, so level 1.
        /// </summary>
        [Tunable]
        [TunableComment("Maintenance level threshold (Low, Medium, High)")]
        private static float[] kMaintenanceThreshold = { 300.0f, 500.0f, 600.0f };
        [TunableComment("Max number of maintenance type personnel")]
        [Tunable]
        public static int kMaxMaintenanceWorkers = 3;
        /// <summary>
        /// Repeat interval, in hours, for HourlyCheck, which expires check-ins and dispatches
        /// maintenance.
        /// </summary>
        [TunableComment("Interval between maintenance checks (in hours)")]
        [Tunable]
        private static float kIntervalBetweenMaintenanceChecks = 1f;
        /// <summary>
        /// Chance from 0 to 1 for each level, passed to RandomChance01 in HourlyCheck before a
        /// maintenance request is made. Index 0 is the Low service, 2 the High one.
        /// </summary>
        [TunableComment("Odds that maintenance worker instantiates and heads out to work, low to high 0-1")]
        [Tunable]
        private static float[] kMaintenanceChance = { 0.7f, 0.8f, 1.0f };
        /// <summary>
        /// ReviewData.UpdateAge returns true once the age is above this value. With 3, a review
        /// survives three daily updates and is dropped on the fourth.
        /// </summary>
        [Tunable]
        [TunableComment("Max Age of Reviews")]
        private static uint kMaxReviewAge = 3;
        /// <summary>
        /// The number of new reviews per update is RandomUtil.GetInt(max - min) + min in
        /// UpdateRating. Generation also stops early once every bullet pool is empty.
        /// </summary>
        [TunableComment("Min new reviews per day")]
        [Tunable]
        private static int kMinNewReviews = 1;
        [Tunable]
        [TunableComment("Max new reviews per day")]
        private static int kMaxNewReviews = 3;
        /// <summary>
        /// ReviewData.AddPoint reports the review full once it holds this many points, which ends
        /// bullet picking for that review.
        /// </summary>
        [Tunable]
        [TunableComment("Max review bullets")]
        private static uint kMaxReviewBullets = 3;
        /// <summary>
        /// Chance per pick that a default-mode review uses the highest-scoring object's High text.
        /// Gendered reviews from MakeResortReviews take that text whenever any is left, without
        /// this roll.
        /// </summary>
        [Tunable]
        [TunableComment("Odds of bullet referencing best scoring object")]
        private static float kBestObjectOdds = 0.05f;
        /// <summary>
        /// Same as kBestObjectOdds, for the lowest-scoring object's Low text.
        /// </summary>
        [TunableComment("Odds of bullet referencing worst scoring object")]
        [Tunable]
        private static float kWorstObjectOdds = 0.05f;

        /// <summary>
        /// The base strings below are localization key prefixes, each paired with a count.
        /// AddBulletPoint turns the count into the variant indices 1 to count that reviews draw
        /// from, so a count of 0 keeps the bullet out of every review.
        /// </summary>
        [TunableComment("No Gym base string")]
        [Tunable]
        private static string kNoGymString = "Ui/Caption/ResortReviewDialog:NoGym";
        [TunableComment("No Gym string count")]
        [Tunable]
        private static uint kNoGymCount = 1;
        [TunableComment("Gym base string")]
        [Tunable]
        private static string kGymString = "Ui/Caption/ResortReviewDialog:Gym";
        [Tunable]
        [TunableComment("Gym string count")]
        private static uint kGymCount = 1;
        [Tunable]
        [TunableComment("Boasted base string")]
        private static string kBoastedString = "Ui/Caption/ResortReviewDialog:Boasted";
        [TunableComment("Boasted string count")]
        [Tunable]
        private static uint kBoastedCount = 1;
        /// <summary>
        /// mBoastCount is compared with this in UpdateRating and reset to 0 after each daily rating
        /// update, so boasts only count for the day they happen.
        /// </summary>
        [TunableComment("The number of boasts per day, at which a review could use kBoastedString")]
        [Tunable]
        private static uint kBoastedCountPerDay = 1;

        [Tunable]
        [TunableComment("No Art base string")]
        private static string kNoArtString = "Ui/Caption/ResortReviewDialog:NoArt";
        [TunableComment("No Art string count")]
        [Tunable]
        private static uint kNoArtCount = 1;
        [TunableComment("Art base string")]
        [Tunable]
        private static string kArtString = "Ui/Caption/ResortReviewDialog:Art";
        [Tunable]
        [TunableComment("Art string count")]
        private static uint kArtCount = 1;

        [TunableComment("Not enough landscaping string")]
        [Tunable]
        private static string kNotEnoughLandscapingString = "Ui/Caption/ResortReviewDialog:NotEnoughLandscaping";
        [Tunable]
        [TunableComment("Not enough landscaping count")]
        private static uint kNotEnoughLandscapingCount = 1;
        [Tunable]
        [TunableComment("Landscaping string")]
        private static string kLandscapingString = "Ui/Caption/ResortReviewDialog:Landscaping";
        [TunableComment("Landscaping count")]
        [Tunable]
        private static uint kLandscapingCount = 1;
        [TunableComment("Luxuriant landscaping string")]
        [Tunable]
        private static string kLuxuriantLandscapingString = "Ui/Caption/ResortReviewDialog:LuxuriantLandscaping";
        [Tunable]
        [TunableComment("Luxuriant landscaping count")]
        private static uint kLuxuriantLandscapingCount = 1;

        [Tunable]
        [TunableComment("No Pool base string")]
        private static string kNoPoolString = "Ui/Caption/ResortReviewDialog:NoPool";
        [Tunable]
        [TunableComment("No Pool string count")]
        private static uint kNoPoolCount = 1;
        [Tunable]
        [TunableComment("Pool base string")]
        private static string kPoolSpaceString = "Ui/Caption/ResortReviewDialog:Pool";
        [TunableComment("Pool string count")]
        [Tunable]
        private static uint kPoolSpaceCount = 1;

        /// <summary>
        /// Compared with BrokenDirtyScore, which grows by 5 per broken or dirty object at default
        /// tuning. Four such faults reach 20 and bring the broken-dirty bullet and the dirty
        /// thought balloon.
        /// </summary>
        [TunableComment("Threshold above which can get broken/dirty reviews")]
        [Tunable]
        private static float kBrokenDirtyThreshold = 20.0f;
        /// <summary>
        /// With default penalties, a BrokenDirtyScore below 5 means no broken or dirty object was
        /// counted. Scores from 5 up to the broken threshold give neither bullet.
        /// </summary>
        [Tunable]
        [TunableComment("Threshold below which can get nice/clean review")]
        private static float kNiceCleanThreshold = 5.0f;
        [Tunable]
        [TunableComment("Broken & Dirty string")]
        private static string kBrokenDirtyString = "Ui/Caption/ResortReviewDialog:BrokenDirty";
        [Tunable]
        [TunableComment("Broken & Dirty string count")]
        private static uint kBrokenDirtyCount = 1;
        [Tunable]
        [TunableComment("Nice & Clean string")]
        private static string kNiceCleanString = "Ui/Caption/ResortReviewDialog/Clean";
        /// <summary>
        /// Ten variants, so the clean pool holds indices 1 to 10 and several reviews can each
        /// mention cleanliness with different text.
        /// </summary>
        [TunableComment("Nice & Clean string count")]
        [Tunable]
        private static uint kNiceCleanCount = 10;

        [TunableComment("Missing Amenity Type Base string")]
        [Tunable]
        private static string kMissingAmenityBase = "Ui/Caption/ResortReviewDialog/MissingAmenity:";
        /// <summary>
        /// Indexed by the numeric ResortObjectType value. UpdateRating checks the index against the
        /// array length, so types past the end get no missing-amenity bullet, and a 0 entry
        /// suppresses that type's bullet. Entry 0 is also read directly for the no-buffet bullet.
        /// </summary>
        [TunableComment("Missing Amenity Type Base count")]
        [Tunable]
        private static uint[] kMissingAmenityBaseCount = { 0, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0, 1, 0, 0 };

        [TunableComment("Insufficient Amenity Type Base string")]
        [Tunable]
        private static string kInsufficientAmenityBase = "Ui/Caption/ResortReviewDialog/InsufficientAmenity:";
        /// <summary>
        /// A new uint array is filled with zeros, so until tuning fills it in, AddBulletPoint skips
        /// every insufficient-amenity bullet.
        /// </summary>
        [TunableComment("Insufficient Amenity Type Base count")]
        [Tunable]
        private static uint[] kInsufficientAmenityBaseCount = new uint[17];

        [Tunable]
        [TunableComment("Sufficient Amenity Type Base string")]
        private static string kSufficientAmenityBase = "Ui/Caption/ResortReviewDialog/SufficientAmenity:"; 
        /// <summary>
        /// Also all zeros by default, so sufficient-amenity bullets are skipped unless tuned.
        /// </summary>
        [TunableComment("Sufficient Amenity Type Base count")]
        [Tunable]
        private static uint[] kSufficientAmenityBaseCount = new uint[17];

        [Tunable]
        [TunableComment("Bargain price string")]
        private static string kBargainPriceString = "Ui/Caption/ResortReviewDialog/BargainPrice:"; 
        [TunableComment("Bargain price string count")]
        [Tunable]
        private static uint kBargainPriceCount = 1;

        [Tunable]
        [TunableComment("Fair price string")]
        private static string kFairPriceString = "Ui/Caption/ResortReviewDialog/FairPrice:"; 
        [TunableComment("Fair price string count")]
        [Tunable]
        private static uint kFairPriceCount = 1;

        [Tunable]
        [TunableComment("Expensive price string")]
        private static string kExpensivePriceString = "Ui/Caption/ResortReviewDialog/ExpensivePrice:"; 
        [Tunable]
        [TunableComment("Expensive price string count")]
        private static uint kExpensivePriceCount = 1;

        [TunableComment("Roach infestation string")]
        [Tunable]
        private static string kRoachInfestationString = "Ui/Caption/ResortReviewDialog/Roachinfestation:";
        [TunableComment("Roach infestation count")]
        [Tunable]
        private static uint kRoachInfestationStringCount = 1;
        /// <summary>
        /// Subtracted once per ScenarioRoach object on the lot: three roach spawners cost 15
        /// points.
        /// </summary>
        [TunableComment("Roach infestation penalty")]
        [Tunable]
        private static int kRoachInfestationPenaltyPerSpawner = 5; 
        /// <summary>
        /// The test is strictly greater than, so with 0 a single roach spawner already enables the
        /// infestation bullet.
        /// </summary>
        [TunableComment("Threshold above which people starts to complain about roaches")]
        [Tunable]
        private static int kNumRoachesThreshold = 0;
        /// <summary>
        /// The garbage bullet needs at least this many TrashPile objects, while the garbage penalty
        /// applies from the first pile.
        /// </summary>
        [TunableComment("Threshold above which people starts to complain about garbage pile")]
        [Tunable]
        private static int kNumGarbagePilesThreshold = 5;
        [Tunable]
        [TunableComment("Garbage pile string")]
        private static string kGarbagePileString = "Ui/Caption/ResortReviewDialog/GarbagePile:";
        [TunableComment("Garbage pile count")]
        [Tunable]
        private static uint kGarbagePileStringCount = 1;
        /// <summary>
        /// Two points per pile, so a lot at the kMaxNumGarbages cap of 20 piles loses 40.
        /// </summary>
        [Tunable]
        [TunableComment("Garbage pile penalty")]
        private static int kGarbagePenaltyPerPile = 2; 
        /// <summary>
        /// Each meal hour gets its own daily alarm in Startup, and all three call SendNPCsToFeed.
        /// </summary>
        [Tunable]
        [TunableComment("Hour of the day to send NPCs to breakfast.")]
        private static float kBreakfastTime = 8.0f;
        [Tunable]
        [TunableComment("Hour of the day to send NPCs to lunch.")]
        private static float kLunchTime = 12.0f;
        [Tunable]
        [TunableComment("Hour of the day to send NPCs to dinner.")]
        private static float kDinnerTime = 18.0f;
        /// <summary>
        /// Rolled once per daily update in WeddingArchUpdate, and only when the resort is open, not
        /// flagged bankrupt and has at least one wedding arch.
        /// </summary>
        [TunableComment("Range: 0-1.0; Chance per day that there will be an NPC wedding if there is an arch on the resort.")]
        [Tunable]
        private static float kNPCWeddingChance = 0.25f;
        /// <summary>
        /// SetNPCWedding picks the alarm hour with RandomUtil.GetInt between this and the latest
        /// hour.
        /// </summary>
        [Tunable]
        [TunableComment("Range: 0-24; Earliest hour that an NPC wedding will be pushed.")]
        private static int kNPCWeddingEarliestHourOfDay = 8;
        /// <summary>
        /// WeddingCallback keeps retrying every 30 minutes while the hour of the day is below this
        /// value, then gives up for the day.
        /// </summary>
        [Tunable]
        [TunableComment("Range: 0-24; Latest hour that an NPC wedding will be pushed.")]
        private static int kNPCWeddingLatestHourOfDay = 14;
        /// <summary>
        /// TryHaveWedding fills the party up to this size: first from blood relatives of either
        /// spouse, then from any young adult or older townie. It stops early when no candidate is
        /// left.
        /// </summary>
        [TunableComment("Default: 4; Number of sims that will be created to watch the NPC wedding.")]
        [Tunable]
        private static int kNPCWeddingPartySize = 4;

        [TunableComment("Range:  0 - 1  Description: If a player-sim moonlights at a resort object for at least this fraction of a shift, then we count that shift as being fully staffed for resort rating.")]
        [Tunable]
        public static float kMoonlightStaffingThreshold = 0.7f;
        /// <summary>
        /// Read by StartWeddingHelper.SetWeddingAlarm. The couple and guests are first sent to exit
        /// a tower, and the ceremony starts this many minutes later.
        /// </summary>
        [Tunable]
        [TunableComment("Default: 30; Number of minutes to wait before pushing the wedding situation after spawning wedding party. Extend this number if the wedding party is having trouble spawning from the resort towers in time for the ceremony.")]
        private static int kNPCWeddingDelay = 30;
        /// <summary>
        /// Lanes per unit of maximum occupancy. A 20-guest resort would need 60 lanes, so for it
        /// the kIncrediblePoolSpaceMaxCap rule, more than 29 lanes, is met first.
        /// </summary>
        [Tunable]
        [TunableComment("If (number of pool lanes) / (number of occupants) is above this value, you have Incredible Pool Space")]
        private static float kIncrediblePoolSpaceThreshold = 3.0f;
        [TunableComment("if number of pool lanes is above this value, you'll get incredible pool space regardless of number of occupants")]
        [Tunable]
        private static int kIncrediblePoolSpaceMaxCap = 29;
        [TunableComment("Resort score bonus for when your resort has Incredible Pool Space")]
        [Tunable]
        private static int kIncrediblePoolSpaceScoreBonus = 20;
        [TunableComment("Resort score penalty for when your resort has Insufficient Pool Space (make this negative)")]
        [Tunable]
        private static int kInsufficientPoolSpaceScorePenalty = -20;
        /// <summary>
        /// Ratios from this value up to kIncrediblePoolSpaceThreshold give the neutral pool bullet.
        /// Positive ratios below it give the insufficient bullet and
        /// kInsufficientPoolSpaceScorePenalty. A lot with no lanes gets neither.
        /// </summary>
        [Tunable]
        [TunableComment("If (number of pool lanes) / (number of occupants) is below this value, you have Insufficient Pool Space")]
        private static float kInsufficientPoolThreshold = 0.6f;

        [Tunable]
        [TunableComment("Pools are insufficient string")]
        private static string kInsufficientPoolString = "Ui/Caption/ResortReviewDialog:InsufficientPool";
        [TunableComment("Pools are insufficient string count ")]
        [Tunable]
        private static uint kInsufficientPoolCount = 1;
        [Tunable]
        [TunableComment("Incredible pool space string")]
        private static string kIncrediblePoolSpaceString = "Ui/Caption/ResortReviewDialog:IncrediblePoolSpace";
        [TunableComment("Incredible pool space string count ")]
        [Tunable]
        private static uint kIncrediblePoolSpaceCount = 1;
        /// <summary>
        /// ThoughtBubbleCheck reschedules itself after a random delay between this value and
        /// kFeedbackMaxBetweenEvents minutes.
        /// </summary>
        [TunableComment("Lower bound of the random interval to spawn a thought bubble feedback. (Sim Minutes)")]
        [Tunable]
        private static float kFeedbacAlarmkMinBetweenEvents = 10;
        [Tunable]
        [TunableComment("Upper bound of the random interval to spawn a thought bubble feedback. (Sim Minutes) ")]
        private static float kFeedbackMaxBetweenEvents = 30;
        /// <summary>
        /// ResortDegradationCheck re-registers itself with this fixed delay after each pass over
        /// all resort lots.
        /// </summary>
        [TunableComment("Maintenance interval to degrade objects, spawn garbage, etc. (Sim Minutes)")]
        [Tunable]
        private static float kMaintenanceInterval = 30;
        /// <summary>
        /// Four entries indexed by the maintenance level from ResortDegradationCallback: 0 for no
        /// workers, up to 3. The per-level tables below use the same index.
        /// </summary>
        [Tunable]
        [TunableComment("Chance for objects to get dirty at different maintenance level (None, Low, Medium, High)")]
        private static float[] kChanceToGetDirty = { 60, 40, 20, 5 };
        [Tunable]
        [TunableComment("Chance for objects to break at different maintenance level (None, Low, Medium, High)")]
        private static float[] kChanceToBreak = { 3.0f, 2, 1, 0 };
        [TunableComment("Chance to spawn garbages at different maintenance level (None, Low, Medium, High)")]
        [Tunable]
        private static float[] kChanceToSpawnGarbage = { 40, 20, 5.0f, 0 };
        /// <summary>
        /// Passed with kSpawnGarbageMax to RandomUtil.GetInt to get how many trash piles to try in
        /// one spawn event. Each attempt can still fail placement.
        /// </summary>
        [Tunable]
        [TunableComment("Lower bound of number of garbage to spawn at different maintenance level (None, Low, Medium, High)")]
        private static int[] kSpawnGarbageMin = { 3, 1, 1, 0 };
        [Tunable]
        [TunableComment("Upper bound of number of garbage to spawn at different maintenance level (None, Low, Medium, High)")]
        private static int[] kSpawnGarbageMax = { 5, 3, 2, 0 };
        /// <summary>
        /// Checked once before a spawn event, so one batch can take the TrashPile count past this
        /// value by up to kSpawnGarbageMax.
        /// </summary>
        [TunableComment("Max number of garbage piles on the resort")]
        [Tunable]
        private static int kMaxNumGarbages = 20;
        /// <summary>
        /// Breaking and dirtying stop only when both counts have reached their caps. While either
        /// is below its cap the pass runs, and each cap is then checked on its own.
        /// </summary>
        [Tunable]
        [TunableComment("Max number of broken objects")]
        private static int kMaxNumBrokenObjects = 5;
        [TunableComment("Max number of dirty objects")]
        [Tunable]
        private static int kMaxNumDirtyObjects = 5;
        [Tunable]
        [TunableComment("Chance to add roaches at different maintenance level (None, Low, Medium, High)")]
        private static float[] kChanceToSpawnRoaches = { 40, 20, 5.0f, 0 };
        [TunableComment("Lower bound of number of roaches to spawn at different maintenance level (None, Low, Medium, High)")]
        [Tunable]
        private static int[] kSpawnRoachesMin = { 3, 1, 1, 0 };
        [Tunable]
        [TunableComment("Upper bound of number of roaches to spawn at different maintenance level (None, Low, Medium, High)")]
        private static int[] kSpawnRoachesMax = { 5, 3, 2, 0 };
        /// <summary>
        /// Rolled for every sim on the lot, guests and staff alike, on each degradation pass. A sim
        /// who already has the Nauseous buff is left alone.
        /// </summary>
        [Tunable]
        [TunableComment("Chance for resort guest to get nauseous buff at different maintenance level (None, Low, Medium, High)")]
        private static float[] kChanceToBecomeNauseous = { 10, 5, 0.0f, 0 };
        /// <summary>
        /// Compared with the ScenarioRoach count before a spawn event. As with garbage, one event
        /// can take the count past the cap.
        /// </summary>
        [TunableComment("Max number of insect spawners on the resort")]
        [Tunable]
        private static int kMaxNumInsectSpawner = 20;
        [TunableComment("Partially In sea string")]
        [Tunable]
        private static string kPartiallyInSeaString = "Ui/Caption/ResortReviewDialog:PartiallyInSea";
        /// <summary>
        /// At 0 the partially-in-sea bullet never enters the pool, but kPartiallyInSeaBoost is
        /// still added to the score.
        /// </summary>
        [TunableComment("Partially In Sea count")]
        [Tunable]
        private static uint kPartiallyInSeaCount = 0;
        /// <summary>
        /// Flat score added when the lot lies partly in the sea, with a matching line in the rating
        /// breakdown.
        /// </summary>
        [Tunable]
        [TunableComment("Partially In Sea boost")]
        private static float kPartiallyInSeaBoost = 10.0f;
        #endregion

        #region Enums
        /// <summary>
        /// Default is used by the daily update. Male and Female are set only while MakeReviews
        /// runs, and in those modes UpdateRating keeps writing reviews until every bullet pool is
        /// used up.
        /// </summary>
        public enum ReviewMode : uint
        {
            Default,
            Male,
            Female
        }
        /// <summary>
        /// The numeric values index kPricingPercentOfBreakEven, so the order has to match that
        /// array.
        /// </summary>
        public enum Pricing : uint
        {
            Low,
            Medium,
            High
        }
        /// <summary>
        /// Produced by GetCurrentOccupancy from the price ratio and turned into a price bullet by
        /// UpdateRating. Expensive gets no bullet while the resort is set to Low pricing.
        /// </summary>
        public enum PriceFeedback : uint
        {
            Bargain,
            Fair,
            Expensive
        }
        #endregion

        #region Resort data class
        /// <summary>
        /// UI-facing snapshot of one resort: rating, capacity, expenses, price, occupancy, revenue
        /// and the stored reviews. Occupancy, expenses and revenue read as 0 while the owning
        /// manager is closed, but the stored values are kept and come back on reopening.
        /// </summary>
        [Persistable]
        public class ResortData : IResortData
        {
            /// <summary>
            /// One generated review: a reviewer name, a rating near the resort's half-star rating,
            /// an age counted in daily updates, and up to kMaxReviewBullets points.
            /// </summary>
            [Persistable]
            public class ReviewData : IResortReviewData
            {
                /// <summary>
                /// One review bullet: a localization base key, the variant index drawn from 1 to
                /// that bullet's count, and whether the reviewer is female.
                /// </summary>
                [Persistable]
                public class ReviewPoint : IResortReviewPoint
                {
                    private string mBaseString;
                    private uint mIndex;
                    private bool mIsFemale;

                    public ReviewPoint()
                    {}
                    public ReviewPoint(string baseString, uint index, bool isFemale)
                    {
                        mBaseString = baseString;
                        mIndex = index;
                        mIsFemale = isFemale;
                    }

                    public string BaseString
                    {
                        get { return mBaseString; }
                    }
                    public uint Index
                    {
                        get { return mIndex; }
                    }
                    public bool IsFemale
                    {
                        get { return mIsFemale; }
                    }
                }

                private int mAge;
                private uint mRating;
                private string mReviewerName;
                private List<ReviewPoint> mReviewPoints;
                private bool mIsFemale;
                
                /// <summary>
                /// Builds a new list of the same point objects on each read, so adding or removing
                /// through it never changes the stored points. Each read also costs a fresh
                /// allocation.
                /// </summary>
                public List<IResortReviewPoint> ReviewPoints
                {
                    get
                    {
                        List<IResortReviewPoint> temp = new List<IResortReviewPoint>();
                        foreach(ReviewPoint r in mReviewPoints)
                        {
                            temp.Add(r);
                        }
                        return temp;
                    }
                }

                public int Age
                {
                    get { return mAge; }
                }
                public uint Rating
                {
                    get { return mRating; }
                }
                public string ReviewerName
                {
                    get { return mReviewerName; }
                }
                private ReviewData()
                {}
                /// <summary>
                /// Picks the reviewer's gender with a coin flip.
                /// </summary>
                public ReviewData(uint rating) : this(rating, RandomUtil.CoinFlip())
                { }
                /// <summary>
                /// Starts from the resort's half-star rating and may move it by one half star for
                /// variety. The reviewer name is built by a localized format from a random given
                /// name of the chosen gender, a random family name and a number from
                /// RandomUtil.GetInt(999) + 1.
                /// </summary>
                public ReviewData(uint rating, bool isFemale)
                {
                    mRating = rating;
                    // Roll 0 lowers the rating by a half star unless it is already 0. Roll 2
                    // raises it unless it is already 10, which is five stars. Any other roll keeps
                    // it.
                    int roll = RandomUtil.GetInt(2);
                    switch (roll)
                    {
                        case 0:
                            if (rating > 0)
                            {
                                mRating = rating - 1;;
                            }
                            break;
                        case 2:
                            if (rating < 10)
                            {
                                mRating = rating + 1;
                            }
                            break;
                    }
                    string randomLetterString = Localization.LocalizeString("Ui/Caption/ReviewDialog/ReviewerName:RandomLetter");
                    string prefixString = Localization.LocalizeString("Ui/Caption/ReviewDialog/ReviewerName:PrefixString");                    
                    mIsFemale = isFemale;
                    // GetRandomGivenName takes a male flag, which is why mIsFemale is negated.
                    string firstName = SimUtils.GetRandomGivenName(!mIsFemale, GameUtils.GetCurrentWorld());
                    string lastName = SimUtils.GetRandomFamilyName(GameUtils.GetCurrentWorld());
                    int lastNumber = RandomUtil.GetInt(999) + 1;
                    mReviewerName = Localization.LocalizeString(
                        "Ui/Caption/ReviewDialog/ReviewerName:Name",
                        prefixString,
                        firstName,
                        lastName,
                        randomLetterString,
                        lastNumber);
                    mAge = 0;
                    mReviewPoints = new List<ReviewPoint>();
                }
                
                /// <summary>
                /// Called once per daily update through ResortData.UpdateReviews; true means the
                /// review has grown too old and should be removed.
                /// </summary>
                public bool UpdateAge()
                {
                    mAge++;
                    return (mAge > kMaxReviewAge);
                }
                /// <summary>
                /// True means the review is now full, which the caller uses to stop adding bullets
                /// to it.
                /// </summary>
                public bool AddPoint(string baseString, uint index)
                {
                    mReviewPoints.Add(new ReviewPoint(baseString, index, mIsFemale));
                    return (mReviewPoints.Count >= kMaxReviewBullets);
                }
            }

            /// <summary>
            /// Cached values. Refresh recomputes them together when an input changes, and GetProfit
            /// and DoUpdate write some of them directly.
            /// </summary>
            uint mRating;
            float mMaxOccupancy;
            uint mCurrentOccupancy;
            float mExpenses;
            int mRevenue;
            float mOldPricePerRoom;
            ResortManager mOwner;

            /// <summary>
            /// Backed by mOldPricePerRoom, which Refresh also compares with the new price to decide
            /// whether to recompute.
            /// </summary>
            public float PricePerRoom
            {
                get { return mOldPricePerRoom; }
                set { mOldPricePerRoom = value; }
            }
            public uint Rating
            {
                get { return mRating; }
                set { mRating = value; }
            }
            public float MaxOccupancy
            {
                get { return mMaxOccupancy; }
                set { mMaxOccupancy = value; }
            }
            /// <summary>
            /// Reads 0 whenever the manager is closed, so a closed resort shows no guests while the
            /// last computed value is kept.
            /// </summary>
            public uint CurrentOccupancy
            {
                get 
				{
                    if(!(mOwner.Closed))
                        return mCurrentOccupancy; 
                    return 0;
                }

                set { mCurrentOccupancy = value; }
            }
            /// <summary>
            /// Reads 0 while closed, like CurrentOccupancy.
            /// </summary>
            public float Expenses
            {
                get 
				{ 

                    if(!mOwner.Closed)
                        return mExpenses;
                    return 0;
                }

                set { mExpenses = value; }
            }
            /// <summary>
            /// Reads 0 while closed; the stored revenue is kept for when the resort reopens.
            /// </summary>
            public int Revenue
            {
                get
                {
                    if (!mOwner.Closed)
                        return mRevenue;
                    return 0;
                }

                set { mRevenue = value; }
            }
            /// <summary>
            /// Name, Description and ChangeName go straight to the lot, so renaming here renames
            /// the lot itself.
            /// </summary>
            public string Name
            {
                get { return mOwner.mOwnerLot.Name; }
            }
            public string Description
            {
                get { return mOwner.mOwnerLot.Description; }
            }
            /// <summary>
            /// Builds a lot thumbnail key from the lot id on every read.
            /// </summary>
            public ThumbnailKey LotThumbnail
            {
                get 
                {
                    ResourceKey lotKey = new ResourceKey(mOwner.mOwnerLot.LotId, (uint)ResourceUtils.ThumbnailTypes.Lot, 0);
                    return new ThumbnailKey(lotKey,ThumbnailSize.ExtraLarge);
                }
            }

            private List<ReviewData> mReviews = new List<ReviewData>();

            private ResortData()
            {}
            /// <summary>
            /// The manager must be fully set up first, because Refresh at once asks it for the
            /// rating, capacity and expenses.
            /// </summary>
            public ResortData(ResortManager manager)
            {
                mOwner = manager;
                Refresh();
            }

            /// <summary>
            /// Ages every stored review and removes those past kMaxReviewAge. The index only moves
            /// on when nothing was removed, because RemoveAt shifts the next review into the
            /// current slot.
            /// </summary>
            public void UpdateReviews()
            {
                int index = 0;
                while (index < mReviews.Count)
                {
                    if (mReviews[index].UpdateAge())
                    {
                        mReviews.RemoveAt(index);
                        continue;
                    }
                    index++;
                }
            }
            /// <summary>
            /// Returns the stored list itself, so UpdateRating and MakeReviews add to and clear the
            /// real review list through it.
            /// </summary>
            public List<ReviewData> GetRawReviews()
            {
                return mReviews;
            }

            /// <summary>
            /// Recomputes rating, capacity, expenses and price. Only when one of them differs from
            /// its cached value does it roll a new occupancy, recompute revenue and rebuild the
            /// amenity tally. Occupancy includes a random swing, so calling Refresh again with
            /// nothing changed keeps the previous roll.
            /// </summary>
            public void Refresh()
            {
                uint halfStarRating = mOwner.GetCurrentHalfStarRating();
                float maxOccupancy = mOwner.GetMaxOccupancy();
                float expenses = mOwner.GetExpenses();
                float pricePerRoom = mOwner.GetPricePerRoom(expenses, maxOccupancy);
                if (mRating != halfStarRating || mMaxOccupancy != maxOccupancy || mExpenses != expenses || pricePerRoom != mOldPricePerRoom)
                {
                    mRating = halfStarRating;
                    mMaxOccupancy = maxOccupancy;
                    mExpenses = expenses;
                    mOldPricePerRoom = pricePerRoom;
                    mCurrentOccupancy = (uint)mOwner.GetCurrentOccupancy(pricePerRoom, maxOccupancy, false);
                    // The price is truncated to an int before multiplying: a price of 99.9 with 14
                    // guests gives 99 * 14 = 1386.
                    mRevenue = (int)pricePerRoom * (int)mCurrentOccupancy;

                    // Keeps mAmenityScoreData in step with the new capacity, since the occupancy
                    // ratio scales every object score.
                    mOwner.UpdateAmentityObjectTotal((int)mMaxOccupancy);
                }
            }
            /// <summary>
            /// Asks the manager for one dialog row per scoring object, per assigned employee and
            /// for the maintenance budget.
            /// </summary>
            public List<ResortExpenseDialog.ExpenseData> GetExpenses()
            {
                List<ResortExpenseDialog.ExpenseData> expenseDatas = new List<ResortExpenseDialog.ExpenseData>();
                mOwner.GetExpenses(expenseDatas);
                return expenseDatas;
            }
            /// <summary>
            /// Copies the review references into a list of the interface type the UI expects.
            /// </summary>
            public List<IResortReviewData> GetReviews()
            {
                List<IResortReviewData> reviews = new List<IResortReviewData>();
                foreach(ReviewData r in mReviews)
                {
                    reviews.Add(r);
                }
                return reviews;
            }
            /// <summary>
            /// Passing a non-null string and a ratings list runs UpdateRating in preview mode. It
            /// fills the score breakdown and debug text but leaves mCurrentRating and the reviews
            /// untouched.
            /// </summary>
            public string GetRatingInfo(List<ResortRatingDialog.RatingData> ratings)
            {
                string infoString = string.Empty;
                mOwner.UpdateRating(mMaxOccupancy, ref infoString, ratings, false);
                return infoString;
            }
            
            public void ChangeName(string newName)
            {
                mOwner.mOwnerLot.Name = newName;
            }
        }
        #endregion

        #region CheckinInformation class

        /// <summary>
        /// One check-in record, stored per sim in mCheckedInSims. The record keeps the ids of the
        /// sims in its group; ExtendStay and the one-day warning walk that list to reach the group
        /// mates' records.
        /// </summary>
        [Persistable]
        private class CheckinInformation
        {
            /// <summary>
            /// Starts invalid and stays invalid for VIP check-ins, so GetAssignedTower returns
            /// InvalidObjectGuid for them.
            /// </summary>
            private ObjectGuid mAssignedTower = ObjectGuid.InvalidObjectGuid;
            private int mDaysCheckedIn;
            private DateAndTime mDateOfCheckin;
            private List<ulong> mSimsInGroup;
            private ulong mAssignedVIPId;
            /// <summary>
            /// Set by TryDoWarningTNS so a group is warned at most once per stay. ExtendStay clears
            /// it so the new end date gets its own warning.
            /// </summary>
            public bool HasGottenOneDayWarning;

            public ObjectGuid AssignedTower
            {
                get { return mAssignedTower;  }
                set { mAssignedTower = value; }
            }
            public ulong AssignedVIPId
            {
                get { return mAssignedVIPId; }
                set { mAssignedVIPId = value; }
            }
            public List<ulong> SimsInGroup
            {
                get { return mSimsInGroup; }
            }

            private CheckinInformation()
            { }
            /// <summary>
            /// Tower check-in: the record has no VIP room id.
            /// </summary>
            public CheckinInformation(int days, ObjectGuid assignedTower, List<ulong> simsInGroup)
            {
                mAssignedVIPId = 0;
                mDaysCheckedIn = days;
                mAssignedTower = assignedTower;
                mDateOfCheckin = SimClock.CurrentTime();
                mSimsInGroup = simsInGroup;
                UpdateDaysOff();
            }
            /// <summary>
            /// VIP check-in: the record points at a VIP room group instead of a tower.
            /// </summary>
            public CheckinInformation(int days, ulong assignedVIPId, List<ulong> simsInGroup)
            {
                mAssignedVIPId = assignedVIPId;
                mDaysCheckedIn = days;
                mAssignedTower = ObjectGuid.InvalidObjectGuid;
                mDateOfCheckin = SimClock.CurrentTime();
                mSimsInGroup = simsInGroup;
                UpdateDaysOff();
            }
            /// <summary>
            /// Adds days to the booked length, still measured from the original check-in time, then
            /// grants the extra vacation hours to the group.
            /// </summary>
            public void ExtendStay(int days)
            {
                mDaysCheckedIn += days;
                HasGottenOneDayWarning = false;
                UpdateDaysOff();
            }
            /// <summary>
            /// Makes each group member's job and school allow time off for the hours left in the
            /// stay. Booked for 3 days with 10 hours gone, that is 72 - 10 = 62 hours. Missing
            /// sims, career managers, jobs or schools are skipped.
            /// </summary>
            private void UpdateDaysOff()
            {
                float elapsedTime = SimClock.ElapsedTime(TimeUnit.Hours, mDateOfCheckin);
                float maxHoursCanCheckin = (float)mDaysCheckedIn*24;
                float extraHours = maxHoursCanCheckin - elapsedTime;
                foreach (ulong simId in mSimsInGroup)
                {
                    SimDescription sim = SimDescription.Find(simId);
                    if (sim != null)
                    {
                        CareerManager manager = sim.CareerManager;
                        if (manager != null)
                        {
                            Occupation occupation = manager.Occupation;
                            if (occupation != null)
                            {
                                occupation.EnsureVacationDays(extraHours);
                            }
                            School school = manager.School;
                            if (school != null)
                            {
                                school.EnsureVacationDays(extraHours);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Returns true once more days have passed since check-in than were booked. The warning
            /// flag is written only after the first full day, and set true when one day or less
            /// remains: booked 3 days with 2.2 gone leaves 0.8, so the flag is set. Otherwise the
            /// flag keeps its value, so callers reset it before each call.
            /// </summary>
            public bool HasCheckinExpired(ref bool shouldDoOneDayWarning)
            {
                float days = SimClock.ElapsedTime(TimeUnit.Days, mDateOfCheckin);
                float maxDaysCanCheckin = (float)mDaysCheckedIn;
                if (days > maxDaysCanCheckin)
                {
                    shouldDoOneDayWarning = false;
                    return true;
                }
                if( days > 1.0f)
                {
                    shouldDoOneDayWarning = (maxDaysCanCheckin - days) <= 1.0f;
                }
                return false;
            }

            /// <summary>
            /// Check-in time plus the booked days. Extensions are included because they raise the
            /// stored day count.
            /// </summary>
            public DateAndTime CheckOutDateAndTime()
            {
                DateAndTime time = SimClock.Add(mDateOfCheckin, TimeUnit.Days, mDaysCheckedIn);
                return time;
            }
        }

        #endregion

        #region Resort manager event

        /// <summary>
        /// Event that carries a half-star rating. DoUpdate sends one with kResortRatingUpdated and
        /// one with kResortEmpireLifetime to each sim of the active household when that household
        /// owns the resort.
        /// </summary>
        public class UpdateRatingEvent : Event
        {
            private uint mHalfStarRating;
            private UpdateRatingEvent() 
            {}

            public UpdateRatingEvent(Sim s, uint halfStarRating)
                : base(EventTypeId.kResortRatingUpdated, s)
            {
                mHalfStarRating = halfStarRating;
            }
            public UpdateRatingEvent(EventTypeId id, Sim s, uint halfStarRating)
                : base(id, s)
            {
                mHalfStarRating = halfStarRating;
            }

            public uint HalfStarRating
            {
                get { return mHalfStarRating; }
            }
        }

        #endregion

        #region VIP Door related

        /// <summary>
        /// A VIP room, kept as a group of door objects under one generated group id.
        /// SimDescriptionId is the VIP who holds the room, with 0 meaning the room is free, and
        /// GuestIds lists extra sims allowed in.
        /// </summary>
        [Persistable]
        public class VIPRoomData
        {
            private ulong mGroupId;
            private ulong mSimDescriptionId;
            private List<ObjectGuid> mDoors = new List<ObjectGuid>();
            private List<ulong> mGuestDescriptionId = new List<ulong>();

            /// <summary>
            /// Used by FindVIPRoomData when it creates a group for a requested id; the caller then
            /// overwrites the generated id.
            /// </summary>
            public VIPRoomData()
            {
                mGroupId = DownloadContent.GenerateGUID();
                mSimDescriptionId = 0;
                mDoors = new List<ObjectGuid>();
            }
            /// <summary>
            /// Starts a new group around its first door.
            /// </summary>
            public VIPRoomData(ulong ownerDescriptionId, ObjectGuid doorId)
            {
                mGroupId = DownloadContent.GenerateGUID();
                mSimDescriptionId = ownerDescriptionId;
                mDoors = new List<ObjectGuid>();
                mDoors.Add(doorId);
            }
            /// <summary>
            /// Used when loading: keeps the saved group id, and the doors are added afterwards.
            /// </summary>
            public VIPRoomData(ulong ownerDescriptionId, ulong groupId)
            {
                mGroupId = groupId;
                mSimDescriptionId = ownerDescriptionId;
                mDoors = new List<ObjectGuid>();
            }
            public ulong GroupId
            {
                get { return mGroupId; }
                set { mGroupId = value; }
            }
            public ulong SimDescriptionId
            {
                get { return mSimDescriptionId; }
                set { mSimDescriptionId = value; }
            }
            public List<ObjectGuid> DoorIds
            {
                get { return mDoors; }
            }
            public List<ulong> GuestIds
            {
                get { return mGuestDescriptionId; }
            }
            /// <summary>
            /// Ignores duplicates, so a guest appears at most once in the list.
            /// </summary>
            public void AddGuest(ulong simDescriptionId)
            {
                if (!mGuestDescriptionId.Contains(simDescriptionId))
                {
                    mGuestDescriptionId.Add(simDescriptionId);
                }
            }
            public bool IsGuest(ulong simDescriptionId)
            {
                return mGuestDescriptionId.Contains(simDescriptionId);
            }
            public void RemoveGuest(ulong simDescriptionId)
            {
                mGuestDescriptionId.Remove(simDescriptionId);
            }
            public void ClearGuestList()
            {
                mGuestDescriptionId.Clear();
            }
        }

        #endregion

        #region Property writer/reader

        /// <summary>
        /// Writes the VIP rooms in this order: an Int32 placeholder of 0, the Int32 group count,
        /// then for each group its UInt64 group id, UInt64 VIP id, Int32 door count and one Int32
        /// per door. Doors are stored as indices into objIdTable so the reader can map them back to
        /// objects; the reader has to follow the same order.
        /// </summary>
        public class ResortManagerPropertyStreamWriter : PropertyStreamWriter
        {
            public bool Export(ResKeyTable resKeyTable, ObjectIdTable objIdTable, List<VIPRoomData> vipRoomDataList)
            {
                // This shouldn't ever be true as the calling code checks this before calling this
                // function, but just in case we check again.
                if (vipRoomDataList == null)
                {
                    return false;
                }

                // It is ok that we always write 0 for the door count; we no longer use it.
                Int32 unused = 0;
                mStream.Write(unused);

                Int32 vipDoorLocationCount = vipRoomDataList.Count;
                mStream.Write(vipDoorLocationCount);

                foreach (VIPRoomData data in vipRoomDataList)
                {
                    mStream.Write(data.GroupId);
                    mStream.Write(data.SimDescriptionId);

                    Int32 doorCount = data.DoorIds.Count;
                    mStream.Write(doorCount);

                    foreach (ObjectGuid doorId in data.DoorIds)
                    {
                        // AddId returns the door's slot in the shared object id table, which is
                        // what gets written.
                        int doorIndex = objIdTable.AddId(doorId);
                        mStream.Write(doorIndex);
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Reads the layout written by ResortManagerPropertyStreamWriter into a fresh list. Doors
        /// that no longer resolve to a CommonDoor are dropped, and a group left with no doors is
        /// thrown away.
        /// </summary>
        public class ResortManagerPropertyStreamReader : PropertyStreamReader
        {
            public bool Import(ResKeyTable resKeyTable, ObjectIdTable objIdTable, out List<VIPRoomData> vipRoomDataList)
            {
                vipRoomDataList = new List<VIPRoomData>();

                if (mStream == null)
                {
                    return false;
                }

                int unused = mStream.ReadInt32();

                // A positive leading value stops the read before any group is read; the writer
                // always puts 0 there.
                if (unused > 0)
                {
                    return false;
                }

                int vipDoorLocationCount = mStream.ReadInt32();

                if (vipDoorLocationCount > 0)
                {
                    for (int i = 0; i < vipDoorLocationCount; i++)
                    {
                        ulong groupId = mStream.ReadUInt64();
                        ulong descriptionId = mStream.ReadUInt64();

                        VIPRoomData vipData = new VIPRoomData(descriptionId, groupId);

                        int doorCount = mStream.ReadInt32();

                        if (doorCount > 0)
                        {
                            for (int j = 0; j < doorCount; j++)
                            {
                                int doorIndex = mStream.ReadInt32();
                                // The table maps the stored index back to an object id, and
                                // GetObject gives null when that id is not a live CommonDoor.
                                CommonDoor door = GameObject.GetObject<CommonDoor>(objIdTable[doorIndex]);

                                if (door != null)
                                {
                                    vipData.DoorIds.Add(door.ObjectId);
                                }
                            }
                        }

                        // Only add the record if it has valid door data; otherwise throw the record away
                        if (vipData.DoorIds.Count > 0)
                        {
                            vipRoomDataList.Add(vipData);
                        }
                    }
                }
                return false;
            }
        }

        #endregion

        #region Persistable struct helper
        /// <summary>
        /// Counter kept in a class so DoUpdate can change DaysSinceUpdate through a dictionary
        /// value while iterating; a struct value read from KeyValuePair.Value could not be changed
        /// in place.
        /// </summary>
        [Persistable]
        private class HouseholdUpdateCount
        {
            public int DaysSinceUpdate;

            public HouseholdUpdateCount() { }
        }

        /// <summary>
        /// Tally rebuilt by UpdateAmentityObjectTotal and read by UpdateRating,
        /// CalculateObjectFeedback and the thought-balloon callback. It is a struct kept in a
        /// field, so the methods change the members of mAmenityScoreData directly rather than a
        /// copy.
        /// </summary>
        public struct AmenityScoreData
        {
            public float NumGymObjects;
            public float NumPoolObjects;
            public int NumPoolLanes;
            public Dictionary<ResortObjectType, Dictionary<IResortScoreObject, float>> ScoreObjects;   // The ResortObjectType, then every object of type X to it's corresponding overall score. 
            /// <summary>
            /// UpdateAmentityObjectTotal sets HighestScore to float.MinValue and LowestScore to
            /// float.MaxValue, so the first scoring object sets both trackers.
            /// </summary>
            public IResortScoreObject HighestScoreObject;
            public float HighestScore;
            public IResortScoreObject LowestScoreObject;
            public float LowestScore;
            /// <summary>
            /// Summed only while an active actor exists, but NumArtObjects always counts, so the
            /// average can be pulled down by art that added no score.
            /// </summary>
            public float TotalArtObjectEnvironmentScore;
            public int NumArtObjects;
            public int NumLandscapingObjects;
            /// <summary>
            /// Sum of kBrokenPenalty and kDirtyPenalty over every object on the lot, not just
            /// scoring objects.
            /// </summary>
            public float BrokenDirtyScore;
        }
        /// <summary>
        /// Pair of balloon icon names; AddThoughtBubble passes the secondary icon first and the
        /// primary second to DoubleBalloonData.
        /// </summary>
        public struct BubbleFeedbackData
        {
            public string PrimaryIcon;
            public string SecondaryIcon;
        }
        #endregion


        /// <summary>
        /// Not saved, so after loading no wedding is pending. While it holds a valid handle,
        /// SetNPCWedding schedules nothing new.
        /// </summary>
        [Persistable(false)]
        private AlarmHandle mWeddingArchAlarm = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Raw rating score compared with kStarThresholds. UpdateRating moves it toward the
        /// computed score, within the daily caps unless noLimit is set.
        /// </summary>
        private float mCurrentRating = 0.0f;
        private Lot mOwnerLot;
        private ResortData mResortData;
        /// <summary>
        /// Raised by IncrementBoastCount and reset after each daily rating update.
        /// </summary>
        private uint mBoastCount;
        /// <summary>
        /// The Closed getter reports true when either mClosed or mInoperative is set, but
        /// DailyUpdate and HourlyCheck test mClosed alone.
        /// </summary>
        private bool mClosed = false;
        private bool mBankruptcy = false;
        /// <summary>
        /// ScoreObjects stays null until the first tally creates it; code that reads it runs
        /// UpdateAmentityObjectTotal first.
        /// </summary>
        private AmenityScoreData mAmenityScoreData = new AmenityScoreData();
        /// <summary>
        /// Stays Default except while MakeReviews runs.
        /// </summary>
        private ReviewMode mReviewMode;

        public float CurrentRating
        {
            get { return mCurrentRating; }
            set { mCurrentRating = value; }
        }
        public ResortData GetResortData()
        {
            return mResortData;
        }

        /// <summary>
        /// Returns the live list of worker counts per level, index 0 to 2 for Low, Medium and High,
        /// so changing an element changes wages, scoring and dispatch at once.
        /// </summary>
        public List<int> MaintenanceCounts
        {
            get { return mMaintenaceWorkers; }
        }

        public bool Inoperative
        {
            set { mInoperative = value;  }
        }

        /// <summary>
        /// Any lot that is not a resort reads as closed.
        /// </summary>
        public bool Closed
        {
            get 
            {
                if(mOwnerLot.CommercialLotSubType != CommercialLotSubType.kEP10_Resort)
                {
                    return true;
                }

                return mClosed || mInoperative; 
            }
            // Setting true empties the check-in table, evicts every VIP, relocks doors through
            // RefreshVIPRooms and sends home every sim on the lot except resort staff. Setting
            // false also clears mInoperative, so it reopens a resort that had been marked
            // inoperative.
            set
            {
                mClosed = value;
                if (mClosed)
                {
                    mCheckedInSims.Clear();

                    // EvictVIP only changes each group's fields, so VIPRooms itself is not changed
                    // during this loop; RefreshVIPRooms afterwards removes groups with no doors
                    // left.
                    foreach (VIPRoomData roomData in VIPRooms)
                    {
                        EvictVIP(roomData.GroupId);
                    }
                    RefreshVIPRooms();

                    foreach (Sim sim in mOwnerLot.GetSims())
                    {
                        if (!IsResortWorker(sim))
                        {
                            Sim.MakeSimGoHome(sim, true);
                        }
                    }
                }
                else
                {
                    mInoperative = value;
                }

                // Tells the real-estate model so the active household's property view shows the
                // new state. Skipped when the active household does not list the lot as a venue
                // property.
                if (Household.ActiveHousehold != null)
                {
                    PropertyData data = Household.ActiveHousehold.RealEstateManager.FindVenueProperty(mOwnerLot);

                    if (data != null)
                    {
                        RealEstateModel.FirePropertyChangedVenueLevel(data);
                    }
                }
            }
        }
        public bool IsBankrupt
        {
            get { return mBankruptcy; }
            set { mBankruptcy = value; }
        }
        public Pricing Price
        {
            get { return mPrice; }
            set { mPrice = value; }
        }
        /// <summary>
        /// Public list of VIP door groups. Groups are added by CreateNewVIPDoorGroup or by
        /// FindVIPRoomData with create set, and removed once their last door is gone.
        /// </summary>
        public List<VIPRoomData> VIPRooms = new List<VIPRoomData>();
        private List<int> mMaintenaceWorkers = new List<int>();
        private bool mInoperative = false;
        [Persistable]        
        private AlarmHandle mBubbleFeedbackAlarm = AlarmHandle.kInvalidHandle;
        [Persistable]
        private AlarmHandle mResortMaintenanceAlarm = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Keyed by SimDescriptionId. A sim has at most one record, because CheckInSim removes the
        /// old one before adding the new.
        /// </summary>
        private Dictionary<ulong, CheckinInformation> mCheckedInSims = new Dictionary<ulong, CheckinInformation>();
        /// <summary>
        /// Owning households and the days since their last payout. PurchaseLot adds entries, and
        /// DoUpdate removes a household once it is destroyed or no longer lists this lot as a venue
        /// property.
        /// </summary>
        private Dictionary<Household, HouseholdUpdateCount> mDaysSinceUpdatePerHousehold = new Dictionary<Household, HouseholdUpdateCount>();
        private Pricing mPrice;
        /// <summary>
        /// The revenue notification kept open so its button can close it; cleared when it closes.
        /// </summary>
        private StyledNotification mTNSCollectFundMessage;
        /// <summary>
        /// Starts at -1 and is changed only by SetAssignedUniformIndexForAll.
        /// </summary>
        private int mAssignedUniformIndex = -1;
        public int AssignedUniformIndex
        {
            get { return mAssignedUniformIndex;  }
        }
        private bool mIsFree;

        /// <summary>
        /// Compared with the lot id in SetFreeness.
        /// </summary>
        [Tunable]
        [TunableComment("Free lot Id")]
        public static ulong kFreeLotId = 644859535197899088ul;

        public bool IsFree
        {
            get { return mIsFree; }
        }

        private ResortManager()
        { }
        /// <summary>
        /// A lot with no tower objects starts inoperative. One worker count slot is made per wage
        /// level, and ResortData is built last because its constructor calls back into this manager
        /// for its first values.
        /// </summary>
        public ResortManager(Lot lot)
        {
            mOwnerLot = lot;
            if (mOwnerLot.GetObjects<IResortTower>().Length == 0)
            {
                mInoperative = true;
            }
            mClosed = false;
            for (int i = 0; i < kMaintenanceWages.Length; i++)
            {
                mMaintenaceWorkers.Add(0);
            }
            mResortData = new ResortData(this);
        }

        /// <summary>
        /// Registers every global resort alarm: the daily upkeep, an hourly check-in and
        /// maintenance pass, three meal alarms, and the first runs of the self-rescheduling
        /// thought-balloon and degradation loops. Each of these callbacks walks the resort lots and
        /// creates a manager for any lot that lacks one.
        /// </summary>
        public static void Startup()
        {            
            AlarmManager.Global.AddAlarmDay(kUpkeepTime, DaysOfTheWeek.All, DailyUpdate, "Resort Profits Alarm", AlarmType.NeverPersisted, null);
            AlarmManager.Global.AddAlarmRepeating(0f, TimeUnit.Hours, HourlyCheck, kIntervalBetweenMaintenanceChecks, TimeUnit.Hours, "ResortHourlyAlarm", AlarmType.NeverPersisted, null);
            AlarmManager.Global.AddAlarmDay(kBreakfastTime, DaysOfTheWeek.All, SendNPCsToFeed, "Resort Breakfast Alarm", AlarmType.NeverPersisted, null);
            AlarmManager.Global.AddAlarmDay(kLunchTime, DaysOfTheWeek.All, SendNPCsToFeed, "Resort Lunch Alarm", AlarmType.NeverPersisted, null);
            AlarmManager.Global.AddAlarmDay(kDinnerTime, DaysOfTheWeek.All, SendNPCsToFeed, "Resort Dinner Alarm", AlarmType.NeverPersisted, null);
            AlarmManager.Global.AddAlarm(5.0f, TimeUnit.Minutes, ThoughtBubbleCheck, "Resort thought bubble feedback Alarm Static", AlarmType.NeverPersisted, null);
            AlarmHandle handle = AlarmManager.Global.AddAlarm(kMaintenanceInterval, TimeUnit.Minutes, ResortDegradationCheck, "Resort Maintenance degradation callback static", AlarmType.NeverPersisted, null);
            // The degradation pass calls Simulator.Sleep while spawning objects, and its alarm is
            // marked with AlarmWillYield to match.
            AlarmManager.Global.AlarmWillYield(handle);
        }

        /// <summary>
        /// Releases only the two per-instance alarms; the global alarms from Startup stay
        /// registered.
        /// </summary>
        public void Dispose()
        {
            AlarmManager.Global.RemoveAlarm(mBubbleFeedbackAlarm);
            AlarmManager.Global.RemoveAlarm(mResortMaintenanceAlarm);
        }

        /// <summary>
        /// True only for the kFreeLotId lot in the MtDiablo world; PurchaseLot clears it again.
        /// </summary>
        public void SetFreeness()
        {
            WorldName currentWorld = GameUtils.GetCurrentWorld();
            this.mIsFree = (currentWorld == WorldName.MtDiablo) && (this.mOwnerLot.LotId == kFreeLotId);
        }

        /// <summary>
        /// Stores the index and pushes it to the worker of each staffed scoring object, then to all
        /// three maintenance services for this lot. A service whose Instance is null is skipped.
        /// </summary>
        public void SetAssignedUniformIndexForAll(int index)
        {
            mAssignedUniformIndex = index;
            IResortScoreObject[] scoreObjects = mOwnerLot.GetObjects<IResortScoreObject>();
            foreach (IResortScoreObject obj in scoreObjects)
            {
                ResortStaffedObjectComponent staffedObject = obj.ResortStaffedObjectComponent;
                if (staffedObject != null)
                {
                    ResortWorker worker = staffedObject.GetService();
                    if (worker != null)
                    {
                        worker.SetAssignedWorkerUniformForObject(obj.ObjectId, index, false);
                    }
                }
            }
            ulong lotId = mOwnerLot.LotId;
            if (ResortMaintenanceLow.Instance != null)
            {
                ResortMaintenanceLow.Instance.SetAssignedWorkerUniformIndexForAllOnLot(lotId, index);
            }
            if (ResortMaintenanceMedium.Instance != null)
            {
                ResortMaintenanceMedium.Instance.SetAssignedWorkerUniformIndexForAllOnLot(lotId, index);
            }
            if (ResortMaintenanceHigh.Instance != null)
            {
                ResortMaintenanceHigh.Instance.SetAssignedWorkerUniformIndexForAllOnLot(lotId, index);
            }
        }

        public void IncrementBoastCount()
        {
            this.mBoastCount++;
        }

        /// <summary>
        /// Worst-case profit estimate that writes nothing to ResortData. Moonlighting adjustments
        /// lower the expense figure used to set the price, but the full expenses are still
        /// subtracted. With expenses of 1200, 200 of moonlighting, 20 capacity and Medium pricing,
        /// the price is 1000 / 20 / 0.6, truncated to 83, so profit is 83 times the worst-case
        /// occupancy minus 1200.
        /// </summary>
        public float GetProfitability()
        {
            float maxOccupancy = GetMaxOccupancy();
            float expenses = GetExpenses();
            float moonlighting = 0;
            IResortStaffedObject[] objects = mOwnerLot.GetObjects<IResortStaffedObject>();
            foreach (IResortStaffedObject obj in objects)
            {
                moonlighting += obj.MoonlightingAdjustment;
            }
            int pricePerRoom = (int)GetPricePerRoom(expenses-moonlighting, maxOccupancy);
            int occupancy = GetCurrentOccupancy(pricePerRoom, maxOccupancy, true);
            float profit = pricePerRoom * occupancy - expenses;
            return profit;
        }

        /// <summary>
        /// Asks the player to rename the resort, clears the free flag, and registers the buying
        /// household for payouts, or resets its day counter if it is already registered.
        /// </summary>
        public void PurchaseLot(Household household)
        {
            // The rename dialog is shown directly only from a context that can yield; otherwise it
            // is queued as a one-shot task.
            if (Simulator.CheckYieldingContext(false))
            {
                RenameTask();
            }
            else
            {
                Simulator.AddObject(new OneShotFunctionTask(RenameTask));
            }
            mIsFree = false;
            if (!mDaysSinceUpdatePerHousehold.ContainsKey(household))
            {
                mDaysSinceUpdatePerHousehold.Add(household, new HouseholdUpdateCount());
                return;
            }
            mDaysSinceUpdatePerHousehold[household].DaysSinceUpdate = 0;
        }

        /// <summary>
        /// Falls back to a localized default name when the lot has none; whatever the dialog
        /// returns becomes the lot's name.
        /// </summary>
        private void RenameTask()
        {
            string title = Localization.LocalizeString("Ui/Tooltip/ResortReviewDialog:Rename");
            string description = Localization.LocalizeString("Ui/Tooltip/ResortReviewDialog:RenameDescription");
            string defaultText = mResortData.Name;
            if (string.IsNullOrEmpty(defaultText))
            {
                defaultText = Localization.LocalizeString("Ui/Tooltip/ResortReviewDialog:DefaultName");
            }
            defaultText = StringInputDialog.Show(title, description, defaultText, 30, StringInputDialog.Validation.Name);
            mResortData.ChangeName(defaultText);
        }

        /// <summary>
        /// Staff are sims whose Service is a ResortMaintenance or a ResortWorker.
        /// </summary>
        public static bool IsResortWorker(Sim sim)
        {
            return ((sim.Service is ResortMaintenance) || (sim.Service is ResortWorker));
        }

        /// <summary>
        /// Rebuilds the active lot's reviews with reviewers of one gender. Nothing happens when
        /// there is no active lot or it has no manager.
        /// </summary>
        public static void MakeResortReviews(bool isFemale)
        {
            Lot lot = LotManager.ActiveLot;
            if (lot != null)
            {
                ResortManager manager = lot.ResortManager;
                if (manager != null)
                {
                    manager.MakeReviews(isFemale);
                }
            }
        }

        public void RefreshResortData()
        {
            mResortData.Refresh();
        }

        /// <summary>
        /// Clears every stored review, then runs UpdateRating with noLimit, which sets
        /// mCurrentRating straight to the computed score and writes reviews in gendered mode. The
        /// mode goes back to Default afterwards so daily updates are unaffected.
        /// </summary>
        private void MakeReviews(bool isFemale)
        {
            if (isFemale)
            {
                mReviewMode = ReviewMode.Female;
            }
            else
            {
                mReviewMode = ReviewMode.Male;
            }
            ResortData temp = GetResortData();
            temp.GetRawReviews().Clear();
            UpdateRating();
            mReviewMode = ReviewMode.Default;
        }

        /// <summary>
        /// Collects expired ids first and removes them after the loop, because the dictionary
        /// cannot change while it is being enumerated. At most one sim is warned per pass: the
        /// first instantiated, selectable sim whose record needs the one-day warning.
        /// </summary>
        private void UpdateCheckins()
        {
            bool doOneDayWarning = false;
            Sim toBeWarned = null;
            List<ulong> simsInGroupWarned = null;
            List<ulong> simsToRemove = new List<ulong>();
            foreach (KeyValuePair<ulong, CheckinInformation> data in mCheckedInSims)
            {
                // Reset for every record, because HasCheckinExpired only writes the flag in some
                // cases.
                doOneDayWarning = false;
                if (data.Value.HasCheckinExpired(ref doOneDayWarning))
                {
                    simsToRemove.Add(data.Key);
                }
                if ((toBeWarned == null) && doOneDayWarning)
                {
                    // SimDescription.Find can return null for a removed Sim.
                    SimDescription simDesc = SimDescription.Find(data.Key);
                    Sim sim = (simDesc != null) ? simDesc.CreatedSim : null;
                    if ((sim != null) && sim.IsSelectable)
                    {
                        toBeWarned = sim;
                        simsInGroupWarned = data.Value.SimsInGroup;
                    }
                }
            }
            if (toBeWarned != null)
            {
                TryDoWarningTNS(toBeWarned, simsInGroupWarned);
            }
            // For each expired sim: drop the record, evict any VIP room they hold, then notify
            // them if selectable or send them home if they are still on this lot, and remove the
            // VIP topic.
            foreach (ulong simId in simsToRemove)
            {
                mCheckedInSims.Remove(simId);
                VIPRoomData data = FindVIPRoomDataBySimId(simId);
                if ((data != null) && (data.GroupId != 0))
                {
                    EvictVIP(data.GroupId);
                }

                SimDescription description = SimDescription.Find(simId);
                if (description != null)
                {
                    Sim sim = description.CreatedSim;
                    if (sim != null)
                    {
                        if (sim.IsSelectable)
                        {
                            sim.ShowTNSIfSelectable(TNSNames.NoLongerCheckedInResort, null, sim, new object[]
                            {
                                sim,
                                mOwnerLot.Name
                            });
                        }
                        else if (sim.LotCurrent == mOwnerLot)
                        {
                            Sim.MakeSimGoHome(sim, true);
                        }

                        // Sims will become overwhelming hostile when the resort closes down if we 
                        // don't remove the topic here.
                        ActiveTopic.RemoveTopicFromSim(sim, "VIP Topic");
                    }
                }
            }
        }
        /// <summary>
        /// Skips the warning when any group mate's record already has HasGottenOneDayWarning, so a
        /// party is warned once. Only the warned sim's own record is flagged.
        /// </summary>
        private void TryDoWarningTNS(Sim simToWarn, List<ulong> simsInGroupWarned)
        {
            bool shouldDoWarning = true;
            CheckinInformation info;
            foreach (ulong simId in simsInGroupWarned)
            {
                if (mCheckedInSims.TryGetValue(simId, out info))
                {
                    if (info.HasGottenOneDayWarning)
                    {
                        shouldDoWarning = false;
                        break;
                    }
                }
            }
            if (shouldDoWarning)
            {
                simToWarn.ShowTNSIfSelectable(Sims3.Gameplay.Actors.TNSNames.ResortOneDayWarning);
                if (mCheckedInSims.TryGetValue(simToWarn.SimDescription.SimDescriptionId, out info))
                {
                    info.HasGottenOneDayWarning = true;
                }
            }
        }

        /// <summary>
        /// Checks only whether a record exists; expiry is handled by the hourly UpdateCheckins.
        /// </summary>
        public bool IsCheckedIn(Sim sim)
        {
            return mCheckedInSims.ContainsKey(sim.SimDescription.SimDescriptionId);
        }
        /// <summary>
        /// Returns DateAndTime.Invalid for a sim without a record.
        /// </summary>
        public DateAndTime GetCheckOutDateAndTime(Sim sim)
        {
            CheckinInformation info = null;
            if (!mCheckedInSims.TryGetValue(sim.SimDescription.SimDescriptionId, out info))
            {
                return DateAndTime.Invalid;
            }
            return info.CheckOutDateAndTime();
        }
        /// <summary>
        /// Does nothing for a sim without a record, and likewise for UpdateAssignedVIPRoom.
        /// </summary>
        public void UpdateAssignedTower(Sim sim, ObjectGuid assignedTower)
        {
            CheckinInformation info = null;
            if (mCheckedInSims.TryGetValue(sim.SimDescription.SimDescriptionId, out info))
            {
                info.AssignedTower = assignedTower;
            }
        }
        public void UpdateAssignedVIPRoom(Sim sim, ulong vipGroupId)
        {
            CheckinInformation info = null;
            if (mCheckedInSims.TryGetValue(sim.SimDescription.SimDescriptionId, out info))
            {
                info.AssignedVIPId = vipGroupId;
            }
        }
        /// <summary>
        /// InvalidObjectGuid when the sim has no record or was checked in to a VIP room.
        /// </summary>
        public ObjectGuid GetAssignedTower(Sim sim)
        {
            CheckinInformation info = null;
            if (mCheckedInSims.TryGetValue(sim.SimDescription.SimDescriptionId, out info))
            {
                return info.AssignedTower;
            }
            return ObjectGuid.InvalidObjectGuid;
        }
        /// <summary>
        /// 0 means the sim has no record or no VIP group.
        /// </summary>
        public ulong GetAssignedVIPGroupId(Sim sim)
        {
            CheckinInformation info = null;
            if (mCheckedInSims.TryGetValue(sim.SimDescription.SimDescriptionId, out info))
            {
                return info.AssignedVIPId;
            }
            return 0;
        }
        /// <summary>
        /// Does nothing for an unknown group, and ignores a door that is already listed.
        /// </summary>
        public void AddDoorToVIPRoom(ObjectGuid doorId, ulong groupId)
        {
            VIPRoomData data = FindVIPRoomData(groupId);
            if (data == null)
            {
                return;
            }

            if (!data.DoorIds.Exists(delegate (ObjectGuid objectId) { return objectId == doorId; } ))
            {
                data.DoorIds.Add(doorId);
            }
        }
        /// <summary>
        /// Removes the door from the first group that lists it and drops that group once it has no
        /// doors. An unknown door changes nothing.
        /// </summary>
        public void RemoveDoorFromVIPRoom(ObjectGuid doorId)
        {
            int groupIndex = -1;
            int doorIndex;

            for (int groupIter = 0; groupIter < VIPRooms.Count; groupIter++)
            {
                List<ObjectGuid> doorIds = VIPRooms[groupIter].DoorIds;

                doorIndex = doorIds.FindIndex(delegate(ObjectGuid objectId) { return objectId == doorId; } );

                if (doorIndex != -1)
                {
                    VIPRooms[groupIter].DoorIds.RemoveAt(doorIndex);
                    groupIndex = groupIter;
                    break;
                }
            }
            if (groupIndex >= 0)
            {
                if (VIPRooms[groupIndex].DoorIds.Count <= 0)
                {
                    VIPRooms.RemoveAt(groupIndex);
                }
            }
        }
        /// <summary>
        /// Returns the first group with no VIP assigned, or 0 when every room is taken; groups are
        /// checked in the order they were added.
        /// </summary>
        public ulong GetOneAvailableVIPRoom()
        {
            ulong retValue = 0;
            foreach (VIPRoomData data in VIPRooms)
            {
                if (data.SimDescriptionId == 0)
                {
                    retValue = data.GroupId;
                    break;
                }
            }
            return retValue;
        }
        /// <summary>
        /// Returns the id of the first group containing the door, or 0 when none does.
        /// </summary>
        public ulong GetVIPIdContiansDoor(ObjectGuid doorId)
        {
            ulong returnValue = 0;
            foreach (VIPRoomData data in VIPRooms)
            {
                List<ObjectGuid> doorIds = data.DoorIds;

                if (doorIds.Exists(delegate(ObjectGuid doorObjectId) { return doorObjectId == doorId; } ))
                {
                    returnValue = data.GroupId;
                    break;
                }
            }
            return returnValue;
        }
        /// <summary>
        /// The new group gets a freshly generated id and this door as its only member.
        /// </summary>
        public ulong CreateNewVIPDoorGroup(ulong SimDescriptionId, ObjectGuid doorId)
        {
            VIPRoomData data = new VIPRoomData(SimDescriptionId, doorId);
            VIPRooms.Add(data);
            return data.GroupId;
        }
        /// <summary>
        /// When nothing matches and createIfNotFound is set, a doorless group with the requested id
        /// is added; RefreshVIPRooms removes it again unless a door is added first.
        /// </summary>
        public VIPRoomData FindVIPRoomData(ulong groupId, bool createIfNotFound)
        {
            VIPRoomData retValue = VIPRooms.Find(delegate(VIPRoomData groupData) { return groupData.GroupId == groupId; } );

            if (retValue == null)
            {
                if (createIfNotFound)
                {
                    retValue = new VIPRoomData();
                    retValue.GroupId = groupId;
                    VIPRooms.Add(retValue);
                }
            }
            return retValue;
        }
        public VIPRoomData FindVIPRoomData(ulong groupId)
        {
            VIPRoomData retValue = FindVIPRoomData(groupId, false);
            return retValue;
        }
        /// <summary>
        /// Two-step lookup: door to group id, then group id to group.
        /// </summary>
        public VIPRoomData FindVIPRoomData(ObjectGuid doorId)
        {
            return FindVIPRoomData(GetVIPIdContiansDoor(doorId));
        }
        /// <summary>
        /// Returns the first group whose VIP matches the id, or null.
        /// </summary>
        public VIPRoomData FindVIPRoomDataBySimId(ulong simDescriptionId)
        {
            VIPRoomData retValue = VIPRooms.Find(delegate(VIPRoomData groupData) { return groupData.SimDescriptionId == simDescriptionId; } );
            return retValue;
        }
        /// <summary>
        /// Reapplies each room's lock owner. A VIP who cannot be found, has no instantiated sim or
        /// is not checked in counts as absent: the guest list is cleared and the doors are locked
        /// with no owner. Doors that no longer exist are dropped, and groups left with none are
        /// removed.
        /// </summary>
        public void RefreshVIPRooms()
        {
            if (VIPRooms.Count > 0)
            {
                // Iterates a copy because groups may be removed from VIPRooms inside the loop.
                foreach (VIPRoomData data in new List<VIPRoomData>(VIPRooms))
                {
                    ulong simDescriptionId = data.SimDescriptionId;
                    SimDescription simDescription = null;

                    if (simDescriptionId != 0)
                    {
                        simDescription = SimDescription.Find(simDescriptionId);
                    }

                    // make sure that any VIP that is not checked in does not get room credit or cause the room to be locked after they have checked out
                    if (simDescription != null)
                    {
                        if ((simDescription.CreatedSim == null) || !IsCheckedIn(simDescription.CreatedSim))
                        {
                            simDescription = null;
                        }
                    }

                    if (simDescription == null)
                    {
                        data.ClearGuestList();
                    }

                    int doorIndex = 0;
                    // The index only moves on for a kept door, since RemoveAt shifts the next door
                    // into the current slot.
                    while (doorIndex < data.DoorIds.Count)
                    {
                        CommonDoor door = data.DoorIds[doorIndex].ObjectFromId<CommonDoor>();
                        if (door != null)
                        {
                            door.SetLockTypeAndOwner(CommonDoor.tLock.VIPRoom, simDescription);
                            doorIndex++;
                        }
                        else
                        {
                            data.DoorIds.RemoveAt(doorIndex);
                        }
                    }
                    if (data.DoorIds.Count <= 0)
                    {
                        VIPRooms.Remove(data);
                    }
                }
            }
        }
        /// <summary>
        /// Replaces any existing record: the sim's id is first removed from its old group mates'
        /// lists, then a new record with the given group and length is added and kStayedAtResort is
        /// sent.
        /// </summary>
        public void CheckInSim(Sim sim, int days, ObjectGuid assignedTower, List<Sim> simsInGroup)
        {
            ulong simDescriptionId = sim.SimDescription.SimDescriptionId;
            CheckinInformation info;
            if (mCheckedInSims.TryGetValue(simDescriptionId, out info))
            {
                foreach (ulong groupId in info.SimsInGroup)
                {
                    if (groupId != simDescriptionId)
                    {
                        CheckinInformation groupInfo;
                        if (mCheckedInSims.TryGetValue(groupId, out groupInfo))
                        {
                            groupInfo.SimsInGroup.Remove(simDescriptionId);
                        }
                    }
                }
                mCheckedInSims.Remove(simDescriptionId);
            }
            List<ulong> simsInGroupIds = new List<ulong>();
            foreach (Sim simInGroup in simsInGroup)
            {
                simsInGroupIds.Add(simInGroup.SimDescription.SimDescriptionId);
            }
            mCheckedInSims.Add(simDescriptionId, new CheckinInformation(days, assignedTower, simsInGroupIds));

            EventTracker.SendEvent(EventTypeId.kStayedAtResort, sim);
        }
        /// <summary>
        /// Same as the tower overload, but records a VIP group id and gives the sim the VIP Topic,
        /// which UpdateCheckins removes at expiry.
        /// </summary>
        public void CheckInSim(Sim sim, int days, ulong vipGroupId, List<Sim> simsInGroup)
        {
            ulong simDescriptionId = sim.SimDescription.SimDescriptionId;
            CheckinInformation info;
            if (mCheckedInSims.TryGetValue(simDescriptionId, out info))
            {
                foreach (ulong groupId in info.SimsInGroup)
                {
                    if (groupId != simDescriptionId)
                    {
                        CheckinInformation groupInfo;
                        if (mCheckedInSims.TryGetValue(groupId, out groupInfo))
                        {
                            groupInfo.SimsInGroup.Remove(simDescriptionId);
                        }
                    }
                }
                mCheckedInSims.Remove(simDescriptionId);
            }
            List<ulong> simsInGroupIds = new List<ulong>();
            foreach (Sim simInGroup in simsInGroup)
            {
                simsInGroupIds.Add(simInGroup.SimDescription.SimDescriptionId);
            }
            ActiveTopic.AddToSim(sim, "VIP Topic");
            mCheckedInSims.Add(simDescriptionId, new CheckinInformation(days, vipGroupId, simsInGroupIds));

            EventTracker.SendEvent(EventTypeId.kStayedAtResort, sim);
        }
        /// <summary>
        /// A VIP room holder evicts the whole room, while a guest of a VIP room is only taken off
        /// its guest list. Nothing happens for a null sim or a sim without a record.
        /// </summary>
        public void CheckOutSim(Sim sim)
        {
            if (sim == null)
            {
                return;
            }
            CheckinInformation info = null;
            if (mCheckedInSims.TryGetValue(sim.SimDescription.SimDescriptionId, out info))
            {
                VIPRoomData data = FindVIPRoomDataBySimId(sim.SimDescription.SimDescriptionId);
                if (data != null)
                {
                    EvictVIP(data.GroupId);
                }
                else if (info.AssignedVIPId != 0)
                {
                    data = FindVIPRoomData(info.AssignedVIPId);
                    if (data != null)
                    {
                        data.RemoveGuest(sim.SimDescription.SimDescriptionId);
                    }
                }
                if (sim.IsSelectable)
                {
                    sim.ShowTNSIfSelectable(TNSNames.NoLongerCheckedInResort, null, sim, new object[]
                    {
                        sim, 
                        mOwnerLot.Name
                    });
                }
                mCheckedInSims.Remove(sim.SimDescription.SimDescriptionId);
                // Runs after the record is removed, so RefreshVIPRooms treats the departed VIP as
                // absent and relocks the doors with no owner.
                RefreshVIPRooms();
            }
        }

        /// <summary>
        /// Frees the room: clears the holder, resets AssignedVIPId on guests still pointing at this
        /// group, empties the guest list, unlocks the doors with no owner, and makes every actor on
        /// the lot check whether it may stay where it is.
        /// </summary>
        public void EvictVIP(ulong vipGroupId)
        {
            VIPRoomData data = FindVIPRoomData(vipGroupId);
            if (data != null)
            {
                data.SimDescriptionId = 0;

                foreach (ulong guestId in data.GuestIds)
                {
                    CheckinInformation info = null;
                    if (mCheckedInSims.TryGetValue(guestId, out info))
                    {
                        if (info.AssignedVIPId == vipGroupId)
                        {
                            info.AssignedVIPId = 0;
                        }
                    }
                }
                data.ClearGuestList();

                foreach (ObjectGuid doorId in data.DoorIds)
                {
                    CommonDoor door = doorId.ObjectFromId<CommonDoor>();
                    if (door != null)
                    {
                        door.SetLockTypeAndOwner(CommonDoor.tLock.VIPRoom, null);
                    }
                }

                List<Sim> simsOnLot = mOwnerLot.GetAllActors();

                foreach (Sim sim in simsOnLot)
                {
                    ForceSimToLeaveInaccessibleRoom(sim);
                }
            }
        }


        /// <summary>
        /// Recomputes the sim's allowed rooms. A sim who is not dying is sent outside when it may
        /// not enter the lobby or cannot plan a route to within 3 units of the main front desk.
        /// GoOutside ignores door locks and teleports if routing fails, so a sim shut in a locked
        /// room still gets out.
        /// </summary>
        public void ForceSimToLeaveInaccessibleRoom(Sim sim)
        {
            sim.RecalculateAllowedRooms();
            bool forceSimToLeaveLot = false;

            if (!sim.IsDying())
            {
                if (!sim.IsAllowedInRoom((int)ResortRooms.kLobby))
                {
                    // Force sims to exit room
                    forceSimToLeaveLot = true;
                }
                else
                {
                    // Check if main desk is in a locked room
                    IResortFrontDesk[] deskObjects = mOwnerLot.GetObjects<IResortFrontDesk>();
                    IResortFrontDesk mainDesk = null;                    
                    foreach (IResortFrontDesk frontDesk in deskObjects)
                    {
                        if (frontDesk.IsMainDesk)
                        {
                            mainDesk = frontDesk;
                            break;
                        }
                    }
                    // Can't route to main desk, sim will be in locked room, immediate removal from that room
                    if (mainDesk != null)
                    {
                        Route route = sim.CreateRoute();
                        RoutePlanResult planResult = route.PlanToPointRadius(mainDesk.Position, 3);
                        if (!planResult.Succeeded())
                        {
                            forceSimToLeaveLot = true;
                        }
                    }
                }
            }
            if (forceSimToLeaveLot)
            {
                sim.InteractionQueue.CancelAllInteractions();
                GoOutside goOutside = GoOutside.Singleton.CreateInstance(mOwnerLot, sim, new InteractionPriority(InteractionPriorityLevel.RequiredNPCBehavior), false, false) as GoOutside;
                goOutside.IgnoreDoorLocks = true;
                goOutside.TeleportIfFailRouting = true;
                sim.InteractionQueue.AddNext(goOutside);
            }
        }

        /// <summary>
        /// Extends the sim's record and every group mate's record, and returns how many were
        /// extended; 0 when the sim is not checked in.
        /// </summary>
        public int ExtendStay(Sim sim, int daysToAdd)
        {
            int updatedRooms = 0;
            CheckinInformation info;
            ulong simDescriptionId = sim.SimDescription.SimDescriptionId;
            if (mCheckedInSims.TryGetValue(simDescriptionId, out info))
            {
                info.ExtendStay(daysToAdd);
                updatedRooms++;
                // The foreach reads info.SimsInGroup once before looping, so reusing info for the
                // group mates below does not change which list is walked.
                foreach (ulong groupId in info.SimsInGroup)
                {
                    if (groupId != simDescriptionId)
                    {
                        if (mCheckedInSims.TryGetValue(groupId, out info))
                        {
                            updatedRooms++;
                            info.ExtendStay(daysToAdd);
                        }
                    }
                }
            }
            return updatedRooms;
        }

        /// <summary>
        /// Gives the group to the VIP, locks its doors to that VIP while dropping doors that no
        /// longer exist, and adds the other listed sims as guests. An unknown group id changes
        /// nothing.
        /// </summary>
        public void UpdateVIPCheckIn(Sim sim, ulong vipGroupId, List<Sim> guestSims)
        {
            VIPRoomData data = VIPRooms.Find(delegate(VIPRoomData groupData) { return groupData.GroupId == vipGroupId; } );

            if (data != null)
            {
                data.SimDescriptionId = sim.SimDescription.SimDescriptionId;
                int i = 0;
                while (i < data.DoorIds.Count)
                {
                    CommonDoor door = data.DoorIds[i].ObjectFromId<CommonDoor>();
                    if (door != null)
                    {
                        door.SetLockTypeAndOwner(CommonDoor.tLock.VIPRoom, sim.SimDescription);
                        i++;
                    }
                    else
                    {
                        data.DoorIds.RemoveAt(i);
                    }
                }
                if (guestSims != null)
                {
                    foreach (Sim newGuestSim in guestSims)
                    {
                        if (newGuestSim != sim)
                        {
                            data.AddGuest(newGuestSim.SimDescription.SimDescriptionId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Plays the amenity-plus effect on a new object when it helps the rating: a scoring object
        /// whose type is not yet serving full capacity, or a gym, pool, art or landscaping object
        /// while the scaled count is at or under its requirement. Art needs in addition an average
        /// environment score below the required average. The tally is rebuilt from the lot's
        /// current objects before any test.
        /// </summary>
        public void CalculateObjectFeedback(IGameObject newGameObject)
        {
            float maxOccupancy = GetMaxOccupancy();
            bool bonusApplied = false;
            float occupancyPercent = 1.0f;
            if (maxOccupancy > 0)
            {
                occupancyPercent = kFullScoringOccupancy / maxOccupancy;
            }
            if (occupancyPercent > 1.0f)
            {
                occupancyPercent = 1.0f;
            }

            UpdateAmentityObjectTotal(maxOccupancy);

            if (newGameObject is IResortScoreObject)
            {
                if (!(newGameObject is IBuildableFountain))
                {
                    float justNewlyAddedObjectScore = (newGameObject as IResortScoreObject).Score;
                    Dictionary<IResortScoreObject, float> singleTypeScoreObjects;
                    if (mAmenityScoreData.ScoreObjects.TryGetValue((newGameObject as IResortScoreObject).ObjectType, out singleTypeScoreObjects))
                    {
                        // Adds up how many sims the other objects of the same type serve: two
                        // objects serving 4 each give 8, which is below a capacity of 20, so the
                        // new object counts as helping.
                        float context = 0;
                        foreach (KeyValuePair<IResortScoreObject, float> amenityObject in singleTypeScoreObjects)
                        {
                            if(amenityObject.Key != newGameObject)
                                context+=amenityObject.Key.SimsServed;
                        }

                        // Capacity is truncated to a whole number before comparing.
                        if (context < (uint)maxOccupancy)
                        {
                            bonusApplied = true;
                        }
                    }
                }
            }

            if (newGameObject is IGymObject)
            {
                if (mAmenityScoreData.NumGymObjects * occupancyPercent <= kGymObjectsRequired)
                {
                    bonusApplied = true;
                }
            }

            if (newGameObject is IResortPoolObject)
            {
                if (mAmenityScoreData.NumPoolObjects * occupancyPercent <= kPoolObjectsRequired)
                {
                    bonusApplied = true;
                }
            }

            if ((newGameObject is ISculpture)
             || (newGameObject is IPainting))
            {                
                if (mAmenityScoreData.NumArtObjects * occupancyPercent <= kArtObjectsRequired)
                {
                    // Art counts as helping only while the current average is below
                    // kAverageEnvironmentScoreRequired.
                    float averageEnvironmentScore = (mAmenityScoreData.TotalArtObjectEnvironmentScore / mAmenityScoreData.NumArtObjects);
                    if (averageEnvironmentScore < kAverageEnvironmentScoreRequired)
                    {
                        bonusApplied = true;
                    }
                }
            }

            GameObject gameObject = newGameObject as GameObject;
            if (gameObject != null)
            {
                BuildableObjectCategory landscapingObjectBuildCategoryFlags = BuildableObjectCategory.kLandscapeAndGrass;
                landscapingObjectBuildCategoryFlags |= BuildableObjectCategory.kHedges;
                landscapingObjectBuildCategoryFlags |= BuildableObjectCategory.kTree;
                // Build category flags are masked with the landscape, hedge and tree categories;
                // any overlap marks the object as landscaping.
                if ((((BuildableObjectCategory)gameObject.BuildCategoryFlags & landscapingObjectBuildCategoryFlags) != BuildableObjectCategory.kNone) && (mAmenityScoreData.NumLandscapingObjects * occupancyPercent <= kLandscapingObjectRequired))
                {
                    bonusApplied = true;
                }
            }

            if (bonusApplied)
            {
                VisualEffect effect = VisualEffect.Create("ep10ResortAmenitiesPlus1");
                effect.SetPosAndOrient(newGameObject.Position, newGameObject.ForwardVector, newGameObject.UpVector);
                effect.SetNeverHide(true);
                effect.SubmitOneShotEffect(VisualEffect.TransitionType.JustPlayPosAndStop);
            }
        }
        /// <summary>
        /// Adds one object to mAmenityScoreData: broken and dirty penalties, the best and worst
        /// scoring objects, the set of counted scoring objects per type, and counters for gym, art,
        /// pool, pool-lane and landscaping items. It only adds, so it relies on
        /// UpdateAmentityObjectTotal having reset the tally.
        /// </summary>
        public void UpdateSingleAmentityObject(IGameObject gameObject, float maxOccupancy)
        {
            float occupancyPercent = 1.0f;
            if (maxOccupancy > 0)
            {
                occupancyPercent = kFullScoringOccupancy / maxOccupancy;
            }
            if (occupancyPercent > 1.0f)
            {
                occupancyPercent = 1.0f;
            }

            float score = 0;
            RepairableComponent repairableComponent = gameObject.Repairable;
            if (repairableComponent != null)
            {
                if (repairableComponent.Broken)
                {
                    mAmenityScoreData.BrokenDirtyScore += kBrokenPenalty;
                }
            }
            CleanableComponent cleanableComponent = gameObject.Cleanable;
            if (cleanableComponent != null)
            {
                if (cleanableComponent.NeedsToBeCleaned)
                {
                    mAmenityScoreData.BrokenDirtyScore += kDirtyPenalty;
                }
            }

            if (gameObject is IResortScoreObject)
            {
                if (!(gameObject is IBuildableFountain))
                {
                    // Scores are scaled by the occupancy ratio: a 60-point object on a 20-guest
                    // resort counts as 30.
                    score += (gameObject as IResortScoreObject).Score * occupancyPercent;
                    if (score > mAmenityScoreData.HighestScore)
                    {
                        mAmenityScoreData.HighestScore = score;
                        mAmenityScoreData.HighestScoreObject = gameObject as IResortScoreObject;
                    }
                    if (score < mAmenityScoreData.LowestScore)
                    {
                        mAmenityScoreData.LowestScore = score;
                        mAmenityScoreData.LowestScoreObject = gameObject as IResortScoreObject;
                    }

                    if (mAmenityScoreData.ScoreObjects == null)
                    {
                        mAmenityScoreData.ScoreObjects = new Dictionary<ResortObjectType, Dictionary<IResortScoreObject, float>>();
                    }

                    Dictionary<IResortScoreObject, float> singleTypeScoreObjects;

                    if (!mAmenityScoreData.ScoreObjects.TryGetValue((gameObject as IResortScoreObject).ObjectType, out singleTypeScoreObjects))
                    {
                        singleTypeScoreObjects = new Dictionary<IResortScoreObject, float>();
                        mAmenityScoreData.ScoreObjects.Add((gameObject as IResortScoreObject).ObjectType, singleTypeScoreObjects);
                    }

                    // An object seen twice keeps its higher score.
                    if (singleTypeScoreObjects.ContainsKey((gameObject as IResortScoreObject)))
                    {
                        if (singleTypeScoreObjects[(gameObject as IResortScoreObject)] < score)
                        {
                            singleTypeScoreObjects[(gameObject as IResortScoreObject)] = score;
                        }
                    }
                    else
                    {
                        // A new object competes with its type's current set. The kept objects'
                        // SimsServed total is compared with capacity: the new object is added when
                        // the total is below capacity or it is not the lowest scorer, and when the
                        // total is above capacity the lowest is removed first. With capacity 20
                        // and kept scores 30 and 40 serving 25, a new 50 replaces the 30, while a
                        // new 20 is skipped.
                        IResortScoreObject lowestObject = gameObject as IResortScoreObject;
                        float lowestScore = score;
                        uint context = 0;
                        foreach (KeyValuePair<IResortScoreObject, float> amenityObject in singleTypeScoreObjects)
                        {
                            if (amenityObject.Value < lowestScore)
                            {
                                lowestObject = amenityObject.Key;
                                lowestScore = amenityObject.Value;
                            }
                            context += amenityObject.Key.SimsServed;
                        }
                        if ((context < (uint)maxOccupancy) || (lowestObject != gameObject as IResortScoreObject))
                        {
                            if (context > (uint)maxOccupancy)
                            {
                                singleTypeScoreObjects.Remove(lowestObject);
                            }
                            singleTypeScoreObjects.Add(gameObject as IResortScoreObject, score);
                        }
                    }
                }
            }

            if (gameObject is IGymObject)
            {
                mAmenityScoreData.NumGymObjects++;
            }

            if ((gameObject is ISculpture)
                || (gameObject is IPainting))
            {
                GameObject theObject = gameObject as GameObject;
                // The environment score is taken from the active actor's point of view and skipped
                // when there is none, but the art count still rises.
                if (Sim.ActiveActor != null)
                {
                    mAmenityScoreData.TotalArtObjectEnvironmentScore += theObject.GetEnvironmentScore(Sim.ActiveActor);
                }

                mAmenityScoreData.NumArtObjects++;
                if (mAmenityScoreData.NumArtObjects * occupancyPercent <= kArtObjectsRequired)
                {
                    float averageEnvironmentScore = (mAmenityScoreData.TotalArtObjectEnvironmentScore / mAmenityScoreData.NumArtObjects);
                }
            }
            if (gameObject is IResortPoolObject)
            {
                mAmenityScoreData.NumPoolObjects++;
            }
            // Pools add their lane count; fountains are left out.
            if (gameObject is Pool)
            {
                if (!(gameObject is IBuildableFountain))
                {
                    mAmenityScoreData.NumPoolLanes += (int)(gameObject as Pool).PoolPortalComponent.GetNumLanes();
                }
            }

            GameObject theGameObject = gameObject as GameObject;
            if (theGameObject != null)
            {
                BuildableObjectCategory landscapingObjectBuildCategoryFlags = BuildableObjectCategory.kLandscapeAndGrass;
                landscapingObjectBuildCategoryFlags |= BuildableObjectCategory.kHedges;
                landscapingObjectBuildCategoryFlags |= BuildableObjectCategory.kTree;
                if (((BuildableObjectCategory)theGameObject.BuildCategoryFlags & landscapingObjectBuildCategoryFlags) != BuildableObjectCategory.kNone) 
                {                    
                    // Landscaping counts trees through GetNumSpeedTree rather than one per object.
                    mAmenityScoreData.NumLandscapingObjects += (int)theGameObject.GetNumSpeedTree();
                }
            }            
        }
        /// <summary>
        /// Resets every counter and the best and worst trackers, then runs each object on the lot
        /// through UpdateSingleAmentityObject. The thought-balloon callback reads whatever the last
        /// run left.
        /// </summary>
        public void UpdateAmentityObjectTotal(float maxOccupancy)
        {
            mAmenityScoreData.NumGymObjects = 0;
            mAmenityScoreData.NumPoolObjects = 0;
            mAmenityScoreData.NumPoolLanes = 0;
            if (mAmenityScoreData.ScoreObjects == null)
            {
                mAmenityScoreData.ScoreObjects = new Dictionary<ResortObjectType, Dictionary<IResortScoreObject, float>>();
            }
            else
            {
                mAmenityScoreData.ScoreObjects.Clear();
            }
            mAmenityScoreData.HighestScoreObject = null;
            mAmenityScoreData.HighestScore = float.MinValue;
            mAmenityScoreData.LowestScoreObject = null;
            mAmenityScoreData.LowestScore = float.MaxValue;
            mAmenityScoreData.TotalArtObjectEnvironmentScore = 0;
            mAmenityScoreData.NumArtObjects = 0;
            mAmenityScoreData.BrokenDirtyScore = 0;
            mAmenityScoreData.NumLandscapingObjects = 0;

            IGameObject[] gameObjects = mOwnerLot.GetObjects<IGameObject>();
            foreach (IGameObject gameObject in gameObjects)
            {
                UpdateSingleAmentityObject(gameObject, maxOccupancy);
            }
        }

        private float GetExpenses()
        {
            return GetExpenses(null);
        }
        /// <summary>
        /// Adds up the upkeep and employee cost of every scoring object except fountains, plus
        /// maintenance wages times worker counts. With a list it also builds dialog rows: an
        /// assigned employee gets a row of its own, an unassigned employee's cost is folded into
        /// its object's row, and inactive pools get no row but are still counted in the total.
        /// </summary>
        private float GetExpenses(List<ResortExpenseDialog.ExpenseData> expenseDatas)
        {
            float expenses = 0;
            foreach (IResortScoreObject scoreObject in mOwnerLot.GetObjects<IResortScoreObject>())
            {
                if (scoreObject is IBuildableFountain)
                {
                    continue;
                }
                float upkeepCost = scoreObject.UpkeepCost;
                float employeeCost = 0;
                expenses += upkeepCost;
                ResortStaffedObjectComponent staffedObject = scoreObject.ResortStaffedObjectComponent;
                if (staffedObject != null)
                {
                    employeeCost = staffedObject.EmployeeCost;
                }
                expenses += employeeCost;

                if (expenseDatas != null)
                {
                    // An object counts as active when it scores or costs anything.
                    bool isActiveObject = (scoreObject.Score != 0) || (upkeepCost + employeeCost != 0);
                    string typeName = Localization.LocalizeString("Ui/Caption/ResortExpenseDialog:" + scoreObject.ObjectType.ToString());
                    string employeeTypeName = Localization.LocalizeString("Ui/Caption/ResortExpenseDialog:Employee" + scoreObject.ObjectType.ToString());
                    string objectName = scoreObject.GetLocalizedName();
                    ObjectGuid objectId = scoreObject.ObjectId;
                    ResortExpenseDialog.ExpenseType expenseType = ResortExpenseDialog.ExpenseType.Object;
                    if (scoreObject.ObjectType == ResortObjectType.Pool)
                    {
                        objectName = typeName;
                        if (!isActiveObject)
                        {
                            continue;
                        }
                    }
                    if (staffedObject != null)
                    {
                        SimDescription employee = staffedObject.AssignedSimDescription;
                        if (employee != null)
                        {
                            expenseDatas.Add(new ResortExpenseDialog.ExpenseData(employee.FullName, employee.GetThumbnailKey(ThumbnailSize.Small, 0), employeeTypeName, employeeCost, employeeCost != 0, objectId, ResortExpenseDialog.ExpenseType.Employee));
                        }
                        else
                        {
                            upkeepCost += employeeCost;
                            expenseType = ResortExpenseDialog.ExpenseType.ObjectWithEmployee;
                        }
                    }
                    expenseDatas.Add(new ResortExpenseDialog.ExpenseData(objectName, scoreObject.GetThumbnailKey(), typeName, upkeepCost, isActiveObject, objectId, expenseType));
                }
            }

            int level = 0;
            float maintenanceCost = 0;
            // Worker counts run in step with kMaintenanceWages: one Low and two High workers cost
            // 50 + 2 * 200 = 450.
            foreach (float wage in kMaintenanceWages)
            {
                maintenanceCost += wage * mMaintenaceWorkers[level++];
            }
            if (expenseDatas != null)
            {
                bool hasMaintenance = maintenanceCost != 0;
                string maintenanceType = Localization.LocalizeString("Ui/Caption/ResortExpenseDialog:Maintenance");
                string maintenanceName = Localization.LocalizeString("Ui/Caption/ResortExpenseDialog:MaintenanceName");
                IResortFrontDesk[] desks = mOwnerLot.GetObjects<IResortFrontDesk>();
                // The maintenance row is tied to the first front desk and left out when there is
                // none; its cost stays in the total.
                if (desks.Length > 0)
                {
                    expenseDatas.Add(new ResortExpenseDialog.ExpenseData(maintenanceName, mOwnerLot.GetThumbnailKey(), maintenanceType, maintenanceCost, hasMaintenance, desks[0].ObjectId, ResortExpenseDialog.ExpenseType.Maintenance));
                }
            }
            return expenses + maintenanceCost;
        }

        /// <summary>
        /// Sum of tower capacities plus 1 per single bed and 2 per double bed. Beds only count when
        /// the towers give a nonzero total, so a lot without towers has 0 capacity. Towers holding
        /// 16 with two single beds and one double bed give 20.
        /// </summary>
        private float GetMaxOccupancy()
        {
            float maxOccupancy = 0;
            foreach (IResortTower tower in mOwnerLot.GetObjects<IResortTower>())
            {
                maxOccupancy += tower.MaxOccupancy;
            }
            if (maxOccupancy != 0)
            {
                maxOccupancy += mOwnerLot.GetObjects<IBedSingle>().Length;
                maxOccupancy += mOwnerLot.GetObjects<IBedDouble>().Length * 2;
            }
            return maxOccupancy;
        }

        /// <summary>
        /// Works out this period's profit and stores expenses, price, occupancy and revenue in
        /// ResortData. Moonlighting lowers the cost used to set the price, revenue uses the
        /// truncated price, and a positive profit is multiplied by kMogulIncomeMultiplier when any
        /// member of the household has the HotelMogul trait.
        /// </summary>
        private float GetProfit(Household household, float maxCapacity)
        {
            float expenses = GetExpenses();
            mResortData.Expenses = (int)expenses;
            float moonlighting = 0;
            foreach (IResortStaffedObject obj in mOwnerLot.GetObjects<IResortStaffedObject>())
            {
                moonlighting += obj.MoonlightingAdjustment;
            }
            float pricePerRoom = GetPricePerRoom(expenses - moonlighting, maxCapacity);
            int roundedPrice = (int)pricePerRoom;
            mResortData.PricePerRoom = pricePerRoom;
            int occupancy = GetCurrentOccupancy(pricePerRoom, maxCapacity, false);
            mResortData.CurrentOccupancy = (uint)occupancy;
            mResortData.Revenue = roundedPrice * occupancy;
            float profit = roundedPrice * occupancy - expenses;
            if (HouseholdHasHotelMogul(household) && (profit > 0))
            {
                profit *= TraitTuning.kMogulIncomeMultiplier;
            }
            return profit;
        }

        /// <summary>
        /// Break-even price per room divided by the pricing fraction: 1200 of expenses over 20
        /// capacity at Medium is 60 / 0.6 = 100.
        /// </summary>
        private float GetPricePerRoom(float expenses, float capacity)
        {
            return expenses / capacity / kPricingPercentOfBreakEven[(int)mPrice];
        }

        private int GetCurrentOccupancy(float pricePerRoom, float maxCapacity, bool worstCase)
        {
            PriceFeedback priceFeedback;
            return GetCurrentOccupancy(pricePerRoom, maxCapacity, worstCase, out priceFeedback);
        }
        /// <summary>
        /// Compares the price with the expected price for the current rating and turns the ratio
        /// into an occupancy fraction, then into a guest count. At rating 300, which is one star,
        /// the expected price is 100 + (200 - 100) * 0.5 = 150. A price of 135 is ratio 0.9, Fair,
        /// fraction 0.75, which for 20 capacity is 15 guests before the fluctuation.
        /// </summary>
        private int GetCurrentOccupancy(float pricePerRoom, float maxCapacity, bool worstCase, out PriceFeedback priceFeedback)
        {
            int starRating = GetCurrentStarRating();
            float expectedPrice = 0;
            // At five stars there is no next threshold, so the top price is used as it is.
            if (starRating == 5)
            {
                expectedPrice = kHalfCapacityPricing[5];
            }
            else
            {
                float progress = (mCurrentRating - kStarThresholds[starRating]) / (kStarThresholds[starRating + 1] - kStarThresholds[starRating]);
                expectedPrice = (kHalfCapacityPricing[starRating + 1] - kHalfCapacityPricing[starRating]) * progress + kHalfCapacityPricing[starRating];
            }
            float pricePercent = pricePerRoom / expectedPrice;
            float occupancyPercent = 0.5f;
            // A bargain returns full capacity at once, skipping the fluctuation and the clamps.
            if (pricePercent < kMaxPercentPrice)
            {
                priceFeedback = PriceFeedback.Bargain;
                return (int)maxCapacity;
            }
            if (pricePercent < 1.0f)
            {
                priceFeedback = PriceFeedback.Fair;
                // Linear from 1.0 at ratio kMaxPercentPrice down to 0.5 at ratio 1.0.
                float fairRatio = (pricePercent - kMaxPercentPrice) / (1.0f - kMaxPercentPrice);
                occupancyPercent = 1.0f - 0.5f * fairRatio;
            }
            else if (pricePercent > kMinPercentPrice)
            {
                priceFeedback = PriceFeedback.Expensive;
                occupancyPercent = kMinOccupancy;
            }
            else
            {
                priceFeedback = PriceFeedback.Expensive;
                // Linear from 0.5 at ratio 1.0 down to kMinOccupancy at ratio kMinPercentPrice:
                // ratio 2.0 gives 0.4 * 0.5 + 0.1 = 0.3.
                float expensiveRatio = 1.0f - (pricePercent - 1.0f) / (kMinPercentPrice - 1.0f);
                occupancyPercent = (0.5f - kMinOccupancy) * expensiveRatio + kMinOccupancy;
            }
            // The worst case subtracts the whole swing; otherwise a random amount within plus or
            // minus the swing is added.
            if (worstCase)
            {
                occupancyPercent -= kOccupancyFluctuation;
            }
            else
            {
                occupancyPercent = occupancyPercent + RandomUtil.GetFloat(2.0f * kOccupancyFluctuation) - kOccupancyFluctuation;
            }
            if (occupancyPercent > 1.0f)
            {
                occupancyPercent = 1.0f;
            }
            if (occupancyPercent < kMinOccupancy)
            {
                occupancyPercent = kMinOccupancy;
            }
            // The guest count is truncated, not rounded.
            return (int)(occupancyPercent * maxCapacity);
        }

        /// <summary>
        /// Sets mCurrentRating straight to the computed score and writes reviews.
        /// </summary>
        public void UpdateRating()
        {
            float maxOccupancy = GetMaxOccupancy();
            UpdateRating(maxOccupancy, true);
        }
        /// <summary>
        /// noLimit false applies the kMaxUpwardSpeed and kMaxDownwardSpeed caps; DoUpdate calls it
        /// this way.
        /// </summary>
        private void UpdateRating(float maxCapacity, bool noLimit)
        {
            string infoString = null;
            UpdateRating(maxCapacity, ref infoString, null, noLimit);
        }
        /// <summary>
        /// Builds the amenity score and the review bullet pools in one pass. With ratings null it
        /// is a real update: mCurrentRating moves toward the score and new reviews are written.
        /// With a ratings list it only fills the breakdown for the rating dialog. A non-null
        /// infoString also receives debug text.
        /// </summary>
        private void UpdateRating(float maxCapacity, ref string infoString, List<ResortRatingDialog.RatingData> ratings, bool noLimit)
        {
            float expenses = GetExpenses();
            int pricePerRoom = (int)GetPricePerRoom(expenses, maxCapacity);
            float occupancyPercent = 1.0f;
            if (maxCapacity != 0)
            {
                occupancyPercent = kFullScoringOccupancy / maxCapacity;
                if (occupancyPercent > 1.0f)
                {
                    occupancyPercent = 1.0f;
                }
            }
            // Get Ratings
            UpdateAmentityObjectTotal(maxCapacity);
            // Starts from the scaled scores of the kept scoring objects; each nonzero one gets a
            // line in the breakdown.
            float score = 0;
            
            foreach (KeyValuePair<ResortObjectType, Dictionary<IResortScoreObject, float>> amenityObject in mAmenityScoreData.ScoreObjects)
            {
                foreach (KeyValuePair<IResortScoreObject, float> sObject in amenityObject.Value)
                {
                    float thisObjectScore = sObject.Value;
                    score += thisObjectScore;

                    if ((ratings != null) && (thisObjectScore != 0))
                    {
                        GameObject gameObject = sObject.Key as GameObject;
                        if (gameObject != null)
                        {
                            ratings.Add(new ResortRatingDialog.RatingData(gameObject.CatalogName, gameObject.GetThumbnailKey(), thisObjectScore));
                        }
                    }
                }
            }

            // Figure out how to generate review bullets list
            Dictionary<string, List<uint>> reviewBullets = new Dictionary<string,List<uint>>();

            // Each bullet pool maps a base key to the variant indices still free; AddBulletPoint
            // ignores a key that is already present.
            if (mBoastCount >= kBoastedCountPerDay)
            {
                AddBulletPoint(kBoastedString, kBoastedCount, reviewBullets);
            }
            
            // Meeting the scaled gym count earns the bonus and the gym bullet; otherwise the
            // no-gym bullet is offered.
            if (mAmenityScoreData.NumGymObjects * occupancyPercent >= kGymObjectsRequired)
            {
                if (ratings != null)
                {
                    ratings.Add(new ResortRatingDialog.RatingData("has gym", mOwnerLot.GetThumbnailKey(), kGymBonus));
                }
                score += kGymBonus;
                AddBulletPoint(kGymString, kGymCount, reviewBullets);
            }
            else
            {
                AddBulletPoint(kNoGymString, kNoGymCount, reviewBullets);
            }

            // Art needs both enough objects and a high enough average environment score. Enough
            // objects with a low average gives neither bullet nor bonus.
            if (mAmenityScoreData.NumArtObjects * occupancyPercent >= kArtObjectsRequired)
            {
                float averageEnvironmentScore = (mAmenityScoreData.TotalArtObjectEnvironmentScore / mAmenityScoreData.NumArtObjects);
                if (averageEnvironmentScore >= kAverageEnvironmentScoreRequired)
                {
                    if (ratings != null)
                    {
                        ratings.Add(new ResortRatingDialog.RatingData("has art", mOwnerLot.GetThumbnailKey(), kArtBonus));
                    }
                    score += kArtBonus;
                    AddBulletPoint(kArtString, kArtCount, reviewBullets);
                }
            }
            else
            {
                AddBulletPoint(kNoArtString, kNoArtCount, reviewBullets);
            }

            // The same scaled count decides both the landscaping bonus and which landscaping
            // bullet is offered.
            float landscapingObjects = mAmenityScoreData.NumLandscapingObjects * occupancyPercent;
            if (landscapingObjects >= kLandscapingObjectRequired)
            {
                if (ratings != null)
                {
                    ratings.Add(new ResortRatingDialog.RatingData("has landscaping objects", mOwnerLot.GetThumbnailKey(), kLandscapingBonus));
                }
                score += kLandscapingBonus;
                if (landscapingObjects >= kLuxuriantLandscapingObjects)
                {
                    AddBulletPoint(kLuxuriantLandscapingString, kLuxuriantLandscapingCount, reviewBullets);
                }
                else
                {
                    AddBulletPoint(kLandscapingString, kLandscapingCount, reviewBullets);
                }
            }
            else
            {
                AddBulletPoint(kNotEnoughLandscapingString, kNotEnoughLandscapingCount, reviewBullets);
            }

            // The pool object bonus needs both pool objects and real lanes. The no-pool bullet
            // is added when there are no pool objects.
            if ((mAmenityScoreData.NumPoolObjects > 0) && (mAmenityScoreData.NumPoolLanes > 0))
            {
                // The bonus uses the scaled pool object count, like the other amenities; lots with
                // pool objects but no lanes get neither bonus nor no-pool bullet.
                if (mAmenityScoreData.NumPoolObjects * occupancyPercent >= kPoolObjectsRequired)
                {
                    if (ratings != null)
                    {
                        ratings.Add(new ResortRatingDialog.RatingData("has pool objects", mOwnerLot.GetThumbnailKey(), kPoolObjectBonus));
                    }
                    score += kPoolObjectBonus;
                }
            }
            else if (mAmenityScoreData.NumPoolObjects == 0)
            {
                AddBulletPoint(kNoPoolString, kNoPoolCount, reviewBullets);
            }

            // The boost applies even when kPartiallyInSeaCount keeps the bullet out.
            if (mOwnerLot.IsPartiallyInSea)
            {
                AddBulletPoint(kPartiallyInSeaString, kPartiallyInSeaCount, reviewBullets);
                score += kPartiallyInSeaBoost;

                if (ratings != null)
                {
                 ratings.Add(new ResortRatingDialog.RatingData("Partially In sea", mOwnerLot.GetThumbnailKey(), kPartiallyInSeaBoost));
                }
            }

            // Uses the worst-case occupancy, so the price bullet does not depend on the random
            // swing.
            PriceFeedback priceFeedback = PriceFeedback.Fair;
            int currentOccupancy = GetCurrentOccupancy(pricePerRoom, maxCapacity, true, out priceFeedback);
            switch (priceFeedback)
            {
            case PriceFeedback.Bargain:
                AddBulletPoint(kBargainPriceString, kBargainPriceCount, reviewBullets);
                break;
            case PriceFeedback.Fair:
                AddBulletPoint(kFairPriceString, kFairPriceCount, reviewBullets);
                break;
            case PriceFeedback.Expensive:
                // Low pricing never gets the expensive bullet, even when the price ratio says
                // Expensive.
                if (mPrice != Pricing.Low)
                {
                    AddBulletPoint(kExpensivePriceString, kExpensivePriceCount, reviewBullets);
                }
                break;
            }

            // Lanes divided by capacity: 12 lanes for 20 guests is 0.6, the neutral pool bullet,
            // while 10 lanes is 0.5, which brings the insufficient bullet and a 20-point penalty.
            if (maxCapacity > 0)
            {
                float poolLanesPerPerson = (mAmenityScoreData.NumPoolLanes / maxCapacity);
                if ((poolLanesPerPerson >= kIncrediblePoolSpaceThreshold) || (mAmenityScoreData.NumPoolLanes > kIncrediblePoolSpaceMaxCap))
                {
                    AddBulletPoint(kIncrediblePoolSpaceString, kIncrediblePoolSpaceCount, reviewBullets);
                    if (ratings != null)
                    {
                        ratings.Add(new ResortRatingDialog.RatingData("incredible pool", mOwnerLot.GetThumbnailKey(), kIncrediblePoolSpaceScoreBonus));
                    }
                    score += kIncrediblePoolSpaceScoreBonus;
                }
                else if ((poolLanesPerPerson >= kInsufficientPoolThreshold) && (poolLanesPerPerson <= kIncrediblePoolSpaceThreshold))
                {
                    AddBulletPoint(kPoolSpaceString, kPoolSpaceCount, reviewBullets);
                }
                else if ((poolLanesPerPerson > 0) && (poolLanesPerPerson < kInsufficientPoolThreshold))
                {
                    AddBulletPoint(kInsufficientPoolString, kInsufficientPoolCount, reviewBullets);
                    if (ratings != null)
                    {
                        ratings.Add(new ResortRatingDialog.RatingData("insufficient pool", mOwnerLot.GetThumbnailKey(), kInsufficientPoolSpaceScorePenalty));
                    }
                    score += kInsufficientPoolSpaceScorePenalty;
                }
            }
            else
            {
                // With zero capacity, any pool lane counts as incredible pool space for the score,
                // with no bullet.
                if (mAmenityScoreData.NumPoolLanes > 0)
                {
                    if (ratings != null)
                    {
                        ratings.Add(new ResortRatingDialog.RatingData("incredible pool", mOwnerLot.GetThumbnailKey(), kIncrediblePoolSpaceScoreBonus));
                    }
                    score += kIncrediblePoolSpaceScoreBonus;
                }
            }

            // The penalty is subtracted from the score but shown in the breakdown as a positive
            // amount.
            score -= mAmenityScoreData.BrokenDirtyScore;
            if (ratings != null)
            {
                ratings.Add(new ResortRatingDialog.RatingData("Broken/Dirty Objects", mOwnerLot.GetThumbnailKey(), mAmenityScoreData.BrokenDirtyScore));
            }
            
            // Broken and dirty bullets exclude each other; scores between the two thresholds give
            // neither.
            if (mAmenityScoreData.BrokenDirtyScore >= kBrokenDirtyThreshold)
            {
                AddBulletPoint(kBrokenDirtyString, kBrokenDirtyCount, reviewBullets);
            }
            else if (mAmenityScoreData.BrokenDirtyScore < kNiceCleanThreshold)
            {
                AddBulletPoint(kNiceCleanString, kNiceCleanCount, reviewBullets);
            }

            // Each level adds its score times its worker count. The breakdown labels read
            // Maintenance1 to Maintenance3 because level is incremented before the label is built.
            int level = 0;
            foreach (float levelScore in kMaintenanceScoring)
            {
                float sStatus = levelScore * mMaintenaceWorkers[level++];
                if (ratings != null)
                {
                    ratings.Add(new ResortRatingDialog.RatingData("Maintenance" + level.ToString(), mOwnerLot.GetThumbnailKey(), sStatus));
                }
                score += sStatus;
            }

            // Each roach spawner and each trash pile costs its penalty; the breakdown shows these
            // as negative amounts.
            ScenarioRoach[] roaches = mOwnerLot.GetObjects<ScenarioRoach>();
            int numRoaches = roaches.Length;
            int numGarbagePile = mOwnerLot.GetObjects<TrashPile>().Length;
            int numRoachPenalty = numRoaches * kRoachInfestationPenaltyPerSpawner;
            int numGarbagePenalty = numGarbagePile * kGarbagePenaltyPerPile;
            if (ratings != null)
            {
                if (numRoachPenalty != 0)
                {
                    ratings.Add(new ResortRatingDialog.RatingData("Roaches", mOwnerLot.GetThumbnailKey(), (-numRoachPenalty)));
                }
                if (numGarbagePenalty != 0)
                {
                    ratings.Add(new ResortRatingDialog.RatingData("GarbagePiles", mOwnerLot.GetThumbnailKey(), (-numGarbagePenalty)));
                }
            }
            // The roach bullet is offered only when the roach count is above the threshold.
            if (numRoaches > kNumRoachesThreshold)
            {
                // Spawners, not individual insects, are what is counted here.
                AddBulletPoint(kRoachInfestationString, kRoachInfestationStringCount, reviewBullets);
            }
            // Piles below the threshold still cost points but bring no bullet.
            if (numGarbagePile >= kNumGarbagePilesThreshold)
            {
                AddBulletPoint(kGarbagePileString, kGarbagePileStringCount, reviewBullets);
            }
            score -= numRoachPenalty + numGarbagePenalty;

            // The score never goes below zero.
            score = System.Math.Max(0, score);

            // Only a caller that passes a non-null string gets debug text; the daily update passes
            // null.
            if (infoString != null)
            {
                infoString = "Expenses: " + expenses.ToString();
                infoString += "\nScoreMod: " + occupancyPercent.ToString();
                infoString += "\nPrice Per Room: " + pricePerRoom.ToString();
                infoString += "\nCurrent Occupancy: " + currentOccupancy.ToString();
                infoString += "\nScore: " + score.ToString();
            }

            if (ratings == null)
            {
                if (!noLimit)
                {
                        // The star count that picks the speed cap is read before the rating
                        // changes: moving from 300 toward 500, the one-star cap of 34 gives 334.
                        int currentStarRating = GetCurrentStarRating();
                    float maxMonthlyScoreChange = score - mCurrentRating;
                    if (maxMonthlyScoreChange > 0.0f)
                    {
                        maxMonthlyScoreChange = System.Math.Min(maxMonthlyScoreChange, kMaxUpwardSpeed[currentStarRating]);
                    }
                    else
                    {
                        maxMonthlyScoreChange = System.Math.Max(maxMonthlyScoreChange, kMaxDownwardSpeed[currentStarRating]);
                    }
                    mCurrentRating += maxMonthlyScoreChange;
                }
                else
                {
                    // No daily limit: MakeReviews and the public UpdateRating jump straight to the
                    // score.
                    mCurrentRating = score;
                }

                Dictionary<IResortScoreObject, float> checkIfObjectTypeExist;
                Dictionary<string, List<uint>> maximumScoringObjectBullets = null;
                Dictionary<string, List<uint>> minimumScoringObjectBullets = null;

                // Only tables whose type is not ResortBuffet_None count. Without one, every buffet
                // type is skipped below and a single missing-buffet bullet is offered instead.
                bool hasTable = mOwnerLot.GetObjects<IResortBuffetTable>(new Predicate<IResortBuffetTable>(IsActive)).Count > 0;

                if(!hasTable)
                {
                    AddBulletPoint(kMissingAmenityBase + "ResortBuffet_None", kMissingAmenityBaseCount[0], reviewBullets);
                }

                // Walks every ResortObjectType. A type with kept objects offers each object's
                // review text, High for the best object, Low for the worst and Medium for the
                // rest, plus a sufficient or insufficient bullet depending on whether their
                // SimsServed total reaches capacity. A type with no kept objects offers its
                // missing-amenity bullet.
                foreach (ResortObjectType scoreObjectType in Enum.GetValues(typeof(ResortObjectType)))
                {
                    if(!hasTable)
                    {
                        switch(scoreObjectType)
                        {
                        case ResortObjectType.ResortBuffet_None:
                        case ResortObjectType.ResortBuffet_Breakfast:
                        case ResortObjectType.ResortBuffet_Lunch:
                        case ResortObjectType.ResortBuffet_Dinner:
                        case ResortObjectType.ResortBuffet_Sushi:
                        case ResortObjectType.ResortBuffet_DimSum:
                        case ResortObjectType.ResortBuffet_Vegetarian:
                        case ResortObjectType.ResortBuffet_Dessert:
                        case ResortObjectType.ResortBuffet_Kid:
                            continue;
                        }
                    }
                    if (mAmenityScoreData.ScoreObjects.TryGetValue(scoreObjectType, out checkIfObjectTypeExist))
                    {
                        uint context = 0;
                        foreach (IResortScoreObject sObject in checkIfObjectTypeExist.Keys)
                        {
                            string review = null;
                            uint counts = 0;
                            if (sObject == mAmenityScoreData.HighestScoreObject)
                            {
                                if (sObject.GetReviewText(ResortReviewQuality.High, ref review, ref counts))
                                {
                                    // The best and worst objects get pools of their own so reviews
                                    // can draw them with separate odds.
                                    maximumScoringObjectBullets = new Dictionary<string, List<uint>>();
                                    AddBulletPoint(review, counts, maximumScoringObjectBullets);
                                }
                            }
                            else if (sObject == mAmenityScoreData.LowestScoreObject)
                            {
                                if (sObject.GetReviewText(ResortReviewQuality.Low, ref review, ref counts))
                                {
                                    minimumScoringObjectBullets = new Dictionary<string, List<uint>>();
                                    AddBulletPoint(review, counts, minimumScoringObjectBullets);
                                }
                            }
                            else
                            {
                                if (sObject.GetReviewText(ResortReviewQuality.Medium, ref review, ref counts))
                                {
                                    AddBulletPoint(review, counts, reviewBullets);
                                }
                            }

                            context += sObject.SimsServed;
                        }

                        // Capacity is met when the kept objects of this type serve at least as
                        // many sims as the resort can hold.
                        if ((float)context < maxCapacity)
                        {
                            if (kInsufficientAmenityBaseCount.Length > (uint)scoreObjectType)
                            {
                                AddBulletPoint(kInsufficientAmenityBase + scoreObjectType.ToString(), kInsufficientAmenityBaseCount[(uint)scoreObjectType], reviewBullets);
                            }
                        }
                        else
                        {
                            if (kSufficientAmenityBaseCount.Length > (uint)scoreObjectType)
                            {
                                AddBulletPoint(kSufficientAmenityBase + scoreObjectType.ToString(), kSufficientAmenityBaseCount[(uint)scoreObjectType], reviewBullets);
                            }
                        }
                    }
                    else if ((scoreObjectType != ResortObjectType.ResortBuffet_None) && (kMissingAmenityBaseCount.Length > (uint)scoreObjectType))
                    {
                        AddBulletPoint(kMissingAmenityBase + scoreObjectType.ToString(), kMissingAmenityBaseCount[(uint)scoreObjectType], reviewBullets);
                    }
                }

                // Removes from the pools every bullet variant a stored review already uses, so new
                // reviews avoid texts still on show. A pool whose last index goes is dropped.
                foreach (IResortReviewData resortReview in mResortData.GetReviews())
                {
                    foreach (IResortReviewPoint point in resortReview.ReviewPoints)
                    {
                        List<uint> indices;
                        if ((maximumScoringObjectBullets != null) && maximumScoringObjectBullets.TryGetValue(point.BaseString, out indices))
                        {
                            indices.Remove(point.Index);
                            if (indices.Count == 0)
                            {
                                maximumScoringObjectBullets = null;
                            }
                        }
                        if ((minimumScoringObjectBullets != null) && minimumScoringObjectBullets.TryGetValue(point.BaseString, out indices))
                        {
                            indices.Remove(point.Index);
                            if (indices.Count == 0)
                            {
                                minimumScoringObjectBullets = null;
                            }
                        }
                        if ((reviewBullets != null) && reviewBullets.TryGetValue(point.BaseString, out indices))
                        {
                            indices.Remove(point.Index);
                            if (indices.Count == 0)
                            {
                                reviewBullets.Remove(point.BaseString);
                                if (reviewBullets.Count == 0)
                                {
                                    reviewBullets = null;
                                }
                            }
                        }
                    }
                }

                // Review count drawn from GetInt(max - min) + min. In gendered mode the loop
                // instead runs until every pool is empty.
                int newReviewCount = RandomUtil.GetInt(kMaxNewReviews - kMinNewReviews) + kMinNewReviews;
                while ((newReviewCount > 0) || (mReviewMode != ReviewMode.Default))
                {
                    ResortData.ReviewData reviewData = null;
                    switch (mReviewMode)
                    {
                    case ReviewMode.Female:
                        reviewData = new ResortData.ReviewData(GetCurrentHalfStarRating(), true);
                        break;
                    case ReviewMode.Male:
                        reviewData = new ResortData.ReviewData(GetCurrentHalfStarRating(), false);
                        break;
                    default:
                        reviewData = new ResortData.ReviewData(GetCurrentHalfStarRating());
                        break;
                    }

                    bool foundGoodObject = false;
                    bool foundBadObject = false;

                    // Shallow copy: it has its own keys but shares the index lists with
                    // reviewBullets. Taking an index here also takes it from the shared pool, and
                    // removing the key from the copy stops one review using the same base text
                    // twice.
                    Dictionary<string, List<uint>> workingCopy = (reviewBullets == null) ? null : new Dictionary<string, List<uint>>(reviewBullets);
                    while (true)
                    {                        
                        // In gendered mode the best-object text is taken whenever any index is
                        // left. In default mode it is taken only on a kBestObjectOdds roll and at
                        // most once per review.
                        if ((maximumScoringObjectBullets != null) && ((!foundGoodObject && RandomUtil.RandomChance01(kBestObjectOdds)) || (mReviewMode != ReviewMode.Default)))
                        {
                            string review = RandomUtil.GetRandomObjectFromList(new List<string>(maximumScoringObjectBullets.Keys));
                            List<uint> indices = maximumScoringObjectBullets[review];
                            uint index = RandomUtil.GetRandomObjectFromList(indices);
                            indices.Remove(index);
                            if (indices.Count == 0)
                            {
                                maximumScoringObjectBullets = null;
                            }

                            if (reviewData.AddPoint(review, index))
                            {
                                break;
                            }
                            foundGoodObject = true;
                            continue;
                        }
                        // Same rule for the worst object's text, with kWorstObjectOdds.
                        if ((minimumScoringObjectBullets != null) && ((!foundBadObject && RandomUtil.RandomChance01(kWorstObjectOdds)) || (mReviewMode != ReviewMode.Default)))
                        {
                            string review = RandomUtil.GetRandomObjectFromList(new List<string>(minimumScoringObjectBullets.Keys));
                            List<uint> indices = minimumScoringObjectBullets[review];
                            uint index = RandomUtil.GetRandomObjectFromList(indices);
                            indices.Remove(index);
                            if (indices.Count == 0)
                            {
                                minimumScoringObjectBullets = null;
                            }

                            if (reviewData.AddPoint(review, index))
                            {
                                break;
                            }
                            foundBadObject = true;
                            continue;
                        }
                        // When the copy is empty, this review ends even if it is not full.
                        if (workingCopy == null)
                        {
                            break;
                        }

                        string outString = RandomUtil.GetRandomObjectFromList(new List<string>(workingCopy.Keys));
                        List<uint> index2 = workingCopy[outString];
                        uint outFloat = RandomUtil.GetRandomObjectFromList(index2);
                        index2.Remove(outFloat);
                        workingCopy.Remove(outString);
                        if (workingCopy.Count == 0)
                        {
                            workingCopy = null;
                        }
                        // When a shared list empties, its key leaves reviewBullets too, so later
                        // reviews cannot draw from it.
                        if (index2.Count == 0)
                        {
                            reviewBullets.Remove(outString);
                            if (reviewBullets.Count == 0)
                            {
                                reviewBullets = null;
                            }
                        }

                        if (reviewData.AddPoint(outString, outFloat))
                        {
                            break;
                        }
                    }
                    // Reviews that got no points are discarded.
                    newReviewCount--;
                    if (reviewData.ReviewPoints.Count > 0)
                    {
                        mResortData.GetRawReviews().Add(reviewData);
                    }
                    // Stops once every pool is empty; in gendered mode this is the only way out of
                    // the loop.
                    if ((maximumScoringObjectBullets == null) && (minimumScoringObjectBullets == null) && (workingCopy == null))
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Buffet tables whose type is ResortBuffet_None, or that are not scoring objects, do not
        /// count as having a buffet.
        /// </summary>
        static private bool IsActive(IResortBuffetTable table)
        {
            IResortScoreObject score = table as IResortScoreObject;
            return (score != null) && (score.ObjectType != ResortObjectType.ResortBuffet_None);
        }
        /// <summary>
        /// False for a null household or one with no HotelMogul member.
        /// </summary>
        private bool HouseholdHasHotelMogul(Household toCheck)
        {
            bool hasHotelMogul = false;
            if (toCheck != null)
            {
                foreach (Sim sim in toCheck.Sims)
                {
                    if (sim.TraitManager.HasElement(TraitNames.HotelMogul))
                    {
                        hasHotelMogul = true;
                        break;
                    }
                }
            }
            return hasHotelMogul;
        }
        /// <summary>
        /// Counts the thresholds reached in order and subtracts one for the zero-star base: 500
        /// reaches 0, 200 and 400, giving 2 stars.
        /// </summary>
        private int GetCurrentStarRating()
        {
            int retValue = 0;
            foreach (float threshold in kStarThresholds)
            {
                if (mCurrentRating >= threshold)
                {
                    retValue++;
                }
                else
                {
                    break;
                }
            }
            // 0 star base
            retValue--;
            return retValue;
        }
        /// <summary>
        /// Two half stars per threshold reached, plus one when the rating is at least halfway to
        /// the next threshold, minus two for the base. 500 reaches 0, 200 and 400 for 6, then meets
        /// the midpoint 500 between 400 and 600 for 7, giving 5, which is two and a half stars.
        /// </summary>
        private uint GetCurrentHalfStarRating()
        {
            uint retValue = 0;
            for (int i = 0; i < (kStarThresholds.Length); i++)
            {
                float thresh = kStarThresholds[i];
                if (mCurrentRating >= thresh)
                {
                    retValue += 2;
                    continue;
                }
                else if (mCurrentRating >= ((thresh + kStarThresholds[i - 1]) / 2))
                {
                    retValue++;
                    break;
                }
                break;
            }
            retValue -= 2;
            return retValue;
        }
        /// <summary>
        /// Adds the key with indices 1 to indexCount, so a count of 3 gives 1, 2 and 3. A zero
        /// count or a key already present leaves the pool unchanged.
        /// </summary>
        private void AddBulletPoint(string baseString, uint indexCount, Dictionary<string, List<uint>> bullets)
        {
            if ((indexCount > 0) && (!bullets.ContainsKey(baseString)))
            {
                List<uint> lst = new List<uint>();
                for (uint i = 1; i <= (uint)indexCount; i++)
                {
                    lst.Add(i);
                }
                bullets.Add(baseString, lst);
            }
        }
        /// <summary>
        /// At each meal alarm, on every resort lot with buffet tables, groups sims that have a
        /// hunger motive and are neither selectable nor staff by household. Tables are shuffled,
        /// and each goes to one random household whose members are all pushed to eat there. It
        /// stops once every household has a table, so extra tables stay unused and extra households
        /// are not pushed.
        /// </summary>
        private static void SendNPCsToFeed()
        {
            List<Lot> lots = LotManager.GetCommercialLots(CommercialLotSubType.kEP10_Resort);
            if (lots == null)
            {
                return;
            }
            foreach (Lot lot in lots)
            {
                ResortManager manager = lot.ResortManager;
                if (manager == null)
                {
                    manager = new ResortManager(lot);
                    lot.ResortManager = manager;
                }
                // Get resort buffets
                List<IResortBuffetTable> tables = new List<IResortBuffetTable>(lot.GetObjects<IResortBuffetTable>());
                if (tables.Count == 0)
                {
                    continue;
                }

                Dictionary<Household, List<Sim>> mapOfAHungryHouseholds = new Dictionary<Household, List<Sim>>();
                foreach (Sim sim in lot.GetSims())
                {
                    // Get non-Servicemen, hungry people
                    if (sim.IsSelectable || sim.Service is ResortWorker || sim.Service is ResortMaintenance || !sim.Motives.HasMotive(CommodityKind.Hunger))
                    {
                        continue;
                    }

                    if (mapOfAHungryHouseholds.ContainsKey(sim.Household))
                    {
                        mapOfAHungryHouseholds[sim.Household].Add(sim);
                    }
                    else
                    {
                        mapOfAHungryHouseholds.Add(sim.Household, new List<Sim>(new Sim[] { sim }));
                    }
                }
                if (mapOfAHungryHouseholds.Count == 0)
                {
                    continue;
                }
                // Households are removed as they are picked, so no household gets two tables.
                List<Household> availableHouseholds = new List<Household>(mapOfAHungryHouseholds.Keys);
                RandomUtil.RandomizeListOfObjects(tables);
                foreach (IResortBuffetTable table in tables)
                {
                    // Get a random household, and then push the table
                    Household houseHold = RandomUtil.GetRandomObjectFromList(availableHouseholds);
                    availableHouseholds.Remove(houseHold);
                    List<Sim> sims = new List<Sim>();
                    if (mapOfAHungryHouseholds.TryGetValue(houseHold, out sims))
                    {
                        foreach (Sim simInNeed in sims)
                        {
                            table.PushSimToEat(simInNeed);
                        }
                    }

                    if (availableHouseholds.Count == 0)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// One pass on an open, controllable resort: picks a maintenance level from the hired
        /// workers, may break one object and dirty one, may spawn a batch of trash piles and of
        /// roach spawners, and may give sims on the lot the Nauseous buff. Fewer or cheaper workers
        /// mean a lower level, and the lower levels carry the higher chances in the tables.
        /// </summary>
        private void ResortDegradationCallback()
        {
            if (Closed)
            {
                return;
            }
            if (!mOwnerLot.IsControllable)
            {
                return;
            }
            
            // Worker multiplier score
            float workerScore = 0;
            // Reads three levels, matching kMaintenanceScoring and the worker count list.
            for (int i = 0; i < 3; i++)
            {
                workerScore += kMaintenanceScoring[i] * mMaintenaceWorkers[i];
            }
            int level = 0;
            if (workerScore == 0)
            {
                level = 0;
            }
            else if (workerScore < kMaintenanceThreshold[0])
            {
                level = 1;
            }
            else if (workerScore < kMaintenanceThreshold[1])
            {
                level = 2;
            }
            else
            {
                level = 3;
            }

            // Count dirty and broken object
            int numDirtyObjects = 0;
            int numBrokenObjects = 0;
            GameObject[] gameObjects = mOwnerLot.GetObjects<GameObject>();
            foreach (GameObject obj in gameObjects)
            {
                RepairableComponent repairableComponent = obj.Repairable;
                if (repairableComponent != null)
                {
                    if (repairableComponent.Broken)
                    {
                        numBrokenObjects++;
                    }
                }
                CleanableComponent cleanableComponent = obj.Cleanable;
                if (cleanableComponent != null)
                {
                    if (cleanableComponent.VisuallyDirty)
                    {
                        numDirtyObjects++;
                    }
                }
            }
            // At most one object breaks and one gets dirty per pass: each flag turns off after its
            // first success, and the loop ends once both are off.
            if ((numBrokenObjects < kMaxNumBrokenObjects) || (numDirtyObjects < kMaxNumDirtyObjects))
            {
                // Try to break and make dirty objects,               
                bool forwardOn = true;
                bool forwardOnAgain = true;
                foreach (GameObject obj in this.mOwnerLot.GetObjects<GameObject>())
                {
                    if (!obj.InUse && obj.InWorld)
                    {                        
                        if(numBrokenObjects < kMaxNumBrokenObjects && forwardOn)
                        {
                            RepairableComponent repairableComponent = obj.Repairable;
                            if (repairableComponent != null)
                            {
                                // Only objects that are not in use, are in the world, can be
                                // repaired by a handyman, are not already broken and have not been
                                // upgraded to unbreakable can break.
                                if (RandomUtil.RandomChance(kChanceToBreak[level]) && !repairableComponent.Broken && repairableComponent.CanBeRepairedByHandyman())
                                {
                                    if (obj.Upgradable == null || !obj.Upgradable.Unbreakable)
                                    {
                                        repairableComponent.BreakObject();
                                        numBrokenObjects++;
                                        forwardOn = false;
                                    }
                                }
                            }
                        }

                        if (numDirtyObjects < kMaxNumDirtyObjects)
                        {
                            if (forwardOnAgain && RandomUtil.RandomChance(kChanceToGetDirty[level]) && (obj.IsCleanable))
                            {
                                CleanableComponent cleanableComponent = obj.Cleanable;
                                cleanableComponent.ForceDirty();
                                numDirtyObjects++;
                                forwardOnAgain = false;
                            }
                        }
                    }
                    if (!forwardOn && !forwardOnAgain)
                    {
                        break;
                    }
                }
            }
            int roaches = mOwnerLot.GetObjects<ScenarioRoach>().Length;
            int garbages = mOwnerLot.GetObjects<TrashPile>().Length;
            // The cap is checked once before the batch; each pile in the batch may still fail
            // placement.
            if ((garbages < kMaxNumGarbages) && RandomUtil.RandomChance(kChanceToSpawnGarbage[level]))
            {
                int numGarbagesToBeSpawned = RandomUtil.GetInt(kSpawnGarbageMin[level], kSpawnGarbageMax[level]);
                for (int i = 0; i < numGarbagesToBeSpawned; i++)
                {
                    // Sleeps between spawns, which is why the degradation alarm is registered with
                    // AlarmWillYield.
                    Simulator.Sleep(1);
                    Vector3 position = mOwnerLot.GetRandomPosition(true, true);
                    Vector3 forward = mOwnerLot.ForwardVector;
                    TrashPile trashPile = GlobalFunctions.CreateObjectOutOfWorld("TrashPileIndoor") as TrashPile;
                    if (trashPile == null)
                    {
                        continue;
                    }
                    // Placement is limited to floor spots inside the lot. A pile that cannot be
                    // placed, or would stand where sims cannot route, is destroyed.
                    World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(position);
                    fglParams.BooleanConstraints = FindGoodLocationBooleans.Position_OnFloor | FindGoodLocationBooleans.Position_InsideLotBounds;
                    if (!GlobalFunctions.FindGoodLocation(trashPile, fglParams, out position, out forward))
                    {
                        trashPile.Destroy();
                        continue;
                    }
                    if (!World.IsSimRoutable(position.x, position.z))
                    {
                         trashPile.Destroy();
                         continue;
                    }
                    trashPile.SetPosition(position);
                    trashPile.SetForward(forward);
                    // Added invisible, then faded in.
                    trashPile.SetOpacity(0f, 0f);
                    trashPile.AddToWorld();
                    trashPile.FadeIn(false);
                }
            }
            if ((roaches < kMaxNumInsectSpawner) && RandomUtil.RandomChance(kChanceToSpawnRoaches[level]))
            {
                IGameObject insectSpawner = null;
                int roachesToBeSpawned = RandomUtil.GetInt(kSpawnRoachesMin[level], kSpawnRoachesMax[level]);
                for (int i = 0; i < roachesToBeSpawned; i++)
                {
                    Simulator.Sleep(1);
                    Vector3 position = mOwnerLot.GetRandomPosition(true, true);
                    Vector3 forwardVector = mOwnerLot.ForwardVector;
                    InsectInitParameters param = new InsectInitParameters(InsectType.BeetleCockroach);
                    // Created out of the world as a cockroach ScenarioRoach jig, then placed under
                    // the same rules as the trash piles.
                    insectSpawner = GlobalFunctions.CreateObject("InsectJig", Vector3.OutOfWorld, 0, Vector3.UnitZ, "Sims3.Gameplay.Scenarios.ScenarioRoach", param);
                    if (insectSpawner == null)
                    {
                        continue;
                    }
                    World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(position);
                    fglParams.BooleanConstraints = FindGoodLocationBooleans.Position_OnFloor | FindGoodLocationBooleans.Position_InsideLotBounds;
                    if (!GlobalFunctions.FindGoodLocation(insectSpawner, fglParams, out position, out forwardVector))
                    {
                        insectSpawner.Destroy();
                        continue;
                    }
                    if (!World.IsSimRoutable(position.x, position.z))
                    {
                        insectSpawner.Destroy();
                        continue;
                    }
                    insectSpawner.SetPosition(position);
                    insectSpawner.SetForward(forwardVector);
                    insectSpawner.SetOpacity(0f, 0f);
                    insectSpawner.AddToWorld();
                    insectSpawner.FadeIn(false);
                }
            }
            foreach (Sim sim in mOwnerLot.GetSims())
            {
                if(RandomUtil.RandomChance(kChanceToBecomeNauseous[level]))
                {
                    if(!sim.BuffManager.HasElement(BuffNames.Nauseous))
                    {
                        sim.BuffManager.AddElement(BuffNames.Nauseous, Origin.FromDirtyResort);
                    }
                }
            }
        }

        /// <summary>
        /// Used by HourlyCheck as one of the signs that maintenance is needed.
        /// </summary>
        private int GetInsectsOrGarbageCount()
        {
            int roaches = mOwnerLot.GetObjects<ScenarioRoach>().Length;
            int garbages = mOwnerLot.GetObjects<TrashPile>().Length;
            return garbages + roaches;
        }

        /// <summary>
        /// Collects each applicable icon pair from the cached tally, the lot's capacity and its
        /// current roach and trash counts, then shows one at random over a random guest. Unlike
        /// UpdateRating it does not rebuild mAmenityScoreData, so object counts are those of the
        /// last tally.
        /// </summary>
        private void ThoughtBubbleFeedbackAlarmCallback()
        {
            if (!mOwnerLot.IsControllable)
            {
                return;
            }
            List<BubbleFeedbackData> feedbacks = new List<BubbleFeedbackData>();
            float expenses = GetExpenses();
            float moonlighting = 0;
            foreach (IResortStaffedObject obj in mOwnerLot.GetObjects<IResortStaffedObject>())
            {
                moonlighting += obj.MoonlightingAdjustment;
            }
            float maxOccupancy = GetMaxOccupancy();
            GetPricePerRoom(expenses - moonlighting, maxOccupancy);
            float occupancyPercent = 1.0f;
            if (maxOccupancy != 0)
            {
                occupancyPercent = kFullScoringOccupancy / maxOccupancy;
                if (occupancyPercent > 1.0f)
                {
                    occupancyPercent = 1.0f;
                }
            }

            BubbleFeedbackData feedback;
            if (mAmenityScoreData.NumGymObjects * occupancyPercent >= kGymObjectsRequired)
            {
                feedback.PrimaryIcon = "balloon_weight";
                feedback.SecondaryIcon = "ep10_balloon_thumbsup";
                feedbacks.Add(feedback);
            }
            else if (mAmenityScoreData.NumGymObjects == 0)
            {
                feedback.PrimaryIcon = "balloon_weight";
                feedback.SecondaryIcon = "balloon_question";
                feedbacks.Add(feedback);
            }

            if (mAmenityScoreData.NumArtObjects * occupancyPercent >= kArtObjectsRequired)
            {
                float averageEnvironmentScore = (mAmenityScoreData.TotalArtObjectEnvironmentScore / mAmenityScoreData.NumArtObjects);
                if (averageEnvironmentScore >= kAverageEnvironmentScoreRequired)
                {
                    feedback.PrimaryIcon = "balloon_moodlet_beautifullyDecorated";
                    feedback.SecondaryIcon = "ep10_balloon_thumbsup";
                    feedbacks.Add(feedback);
                }
            }
            else if (mAmenityScoreData.NumArtObjects == 0)
            {
                feedback.PrimaryIcon = "balloon_moodlet_beautifullyDecorated";
                feedback.SecondaryIcon = "balloon_question";
                feedbacks.Add(feedback);
            }

            if (maxOccupancy > 0)
            {
                float poolLanesPerPerson = (mAmenityScoreData.NumPoolLanes / maxOccupancy);
                if ((poolLanesPerPerson >= kIncrediblePoolSpaceThreshold) || (mAmenityScoreData.NumPoolLanes > kIncrediblePoolSpaceMaxCap))
                {
                    feedback.PrimaryIcon = "balloon_swimmingpool";
                    feedback.SecondaryIcon = "ep10_balloon_thumbsup";
                    feedbacks.Add(feedback);
                }
                else if (poolLanesPerPerson <= kInsufficientPoolThreshold)
                {
                    feedback.PrimaryIcon = "balloon_swimmingpool";
                    feedback.SecondaryIcon = "ep10_balloon_thumbsdown";
                    feedbacks.Add(feedback);
                }
            }

            if (mAmenityScoreData.BrokenDirtyScore >= kBrokenDirtyThreshold)
            {
                feedback.PrimaryIcon = "ep10_balloon_resort";
                feedback.SecondaryIcon = "ep10_balloon_dirty";
                feedbacks.Add(feedback);
            }
            else if (mAmenityScoreData.BrokenDirtyScore < kNiceCleanThreshold)
            {
                feedback.PrimaryIcon = "ep10_balloon_resort";
                feedback.SecondaryIcon = "ep10_balloon_clean";
                feedbacks.Add(feedback);
            }

            ScenarioRoach[] roaches = mOwnerLot.GetObjects<ScenarioRoach>();
            int numRoaches = roaches.Length;
            int numGarbagePile = mOwnerLot.GetObjects<TrashPile>().Length;
            if (numRoaches > 0)
            {
                feedback.PrimaryIcon = "balloon_beetles";
                feedback.SecondaryIcon = "balloon_moodlet_upset";
                feedbacks.Add(feedback);
            }
            if (numGarbagePile > 0)
            {
                feedback.PrimaryIcon = "balloon_moodlet_vileSurroundings";
                feedback.SecondaryIcon = "balloon_moodlet_upset";
                feedbacks.Add(feedback);
            }

            if (feedbacks.Count > 0)
            {
                BubbleFeedbackData chosen = RandomUtil.GetRandomObjectFromList(feedbacks);
                AddThoughtBubble(mOwnerLot, chosen.PrimaryIcon, chosen.SecondaryIcon);
            }
        }

        /// <summary>
        /// Guests are sims on the lot who are not staff and whose household does not list this lot
        /// as a venue property. Nothing is shown on a non-resort lot or when no guest is present.
        /// </summary>
        private void AddThoughtBubble(Lot targetLot, string primaryIcon, string secondaryIcon)
        {
            if ((targetLot == null) || (targetLot.CommercialLotSubType != CommercialLotSubType.kEP10_Resort))
            {
                return;
            }
            ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.DoubleBalloonData(secondaryIcon, primaryIcon);
            balloonData.HighAxis = ThoughtBalloonAxis.kNeutral;
            Sim guest = null;
            List<Sim> guests = targetLot.GetSims(new Predicate<Sim>(delegate(Sim currSim)
            {
                if (IsResortWorker(currSim) || ((currSim.Household != null) && (currSim.Household.RealEstateManager.FindVenueProperty(mOwnerLot) != null)))
                {
                    return false;
                }
                return true;
            }));
            if ((guests != null) && (guests.Count > 0))
            {
                guest = RandomUtil.GetRandomObjectFromList(guests);
            }
            if (guest != null)
            {
                guest.ThoughtBalloonManager.ShowBalloon(balloonData);
            }
        }

        // Static methods
        private static void ThoughtBubbleCheck()
        {
            // Runs the balloon check on every resort lot, creating managers where missing. It then
            // re-registers itself after a random delay, 10 to 30 minutes at default tuning, which
            // keeps alive the loop Startup began.
            List<Lot> lots = LotManager.GetCommercialLots(CommercialLotSubType.kEP10_Resort);
            if (lots != null)
            {
                foreach (Lot lot in lots)
                {
                    ResortManager manager = lot.ResortManager;
                    if (manager == null)
                    {
                        manager = new ResortManager(lot);
                        lot.ResortManager = manager;
                    }
                    manager.ThoughtBubbleFeedbackAlarmCallback();
                }
            }
            float randTime = RandomUtil.GetFloat(kFeedbacAlarmkMinBetweenEvents, kFeedbackMaxBetweenEvents);
            AlarmManager.Global.AddAlarm(randTime, TimeUnit.Minutes, ThoughtBubbleCheck, "Resort thought bubble feedback Alarm Static", AlarmType.NeverPersisted, null);
        }
        /// <summary>
        /// Runs degradation on every resort lot, creating managers where missing, then re-registers
        /// itself as a yielding alarm every kMaintenanceInterval minutes.
        /// </summary>
        private static void ResortDegradationCheck()
        {
            List<Lot> lots = LotManager.GetCommercialLots(CommercialLotSubType.kEP10_Resort);
            if (lots != null)
            {
                foreach (Lot lot in lots)
                {
                    ResortManager manager = lot.ResortManager;
                    if (manager == null)
                    {
                        manager = new ResortManager(lot);
                        lot.ResortManager = manager;
                    }
                    manager.ResortDegradationCallback();
                }
            }
            AlarmHandle handle = AlarmManager.Global.AddAlarm(kMaintenanceInterval, TimeUnit.Minutes, ResortDegradationCheck, "Resort Maintenance degradation callback static", AlarmType.NeverPersisted, null);
            AlarmManager.Global.AlarmWillYield(handle);
        }
        /// <summary>
        /// Closes the revenue notification and collects the funds through a one-shot task instead
        /// of inside the button handler.
        /// </summary>
        private void OnCollectFundBtnClicked()
        {
            if (mTNSCollectFundMessage != null)
            {
                mTNSCollectFundMessage.CloseNow();
            }
            Simulator.AddObject(new OneShotFunctionTask(CollectFund));
        }
        /// <summary>
        /// Cleared when the notification closes, so the button handler will not close a message
        /// that is already gone.
        /// </summary>
        private void OnCloseCollectFundTNS()
        {
            this.mTNSCollectFundMessage = null;
        }
        /// <summary>
        /// Collects through the active household's property record for this lot.
        /// </summary>
        private void CollectFund()
        {
            PropertyData data = Household.ActiveHousehold.RealEstateManager.FindProperty(this.mOwnerLot);
            data.CollectMoney();
        }

        /// <summary>
        /// For every resort lot it first expires check-ins. Then, if the active household owns the
        /// lot or a selectable sim is on it, and mClosed is false, it dispatches maintenance. Off
        /// the active lot, one request goes out when anything needs cleaning or repair and no
        /// worker is assigned yet. On the active lot, workers are requested per level according to
        /// the number of issues.
        /// </summary>
        private static void HourlyCheck()
        {
            List<Lot> lots = LotManager.GetCommercialLots(CommercialLotSubType.kEP10_Resort);
            if (lots == null)
            {
                return;
            }
            foreach (Lot lot in lots)
            {
                ResortManager manager = lot.ResortManager;
                if (manager == null)
                {
                    manager = new ResortManager(lot);
                    lot.ResortManager = manager;
                }
                manager.UpdateCheckins();

                bool foundSelectableSim = false;
                if((Household.ActiveHousehold != null) && (Household.ActiveHousehold.RealEstateManager.FindProperty(lot) != null))
                {
                    foundSelectableSim = true;
                }
                else
                {
                    foreach (Sim sim in lot.GetSims())
                    {
                        if (sim.IsSelectable)
                        {
                            foundSelectableSim = true;
                            break;
                        }
                    }
                }

                if(foundSelectableSim && (manager.mClosed == false))
                {
                    if (LotManager.ActiveLot != lot)
                    {
                        // Lot is not active
                        bool needsCleaning = lot.FindObjectToClean() != null;
                        bool isGarbageOrRoaches = manager.GetInsectsOrGarbageCount() != 0;
                        if ((needsCleaning || lot.HasCleanAllAblePuddlesOrBurntTiles() || lot.HasUnmadeBed()) || (lot.FindBrokenObject() != null) || isGarbageOrRoaches)
                        {
                            if (!ResortMaintenanceHigh.Instance.IsAnySimAssignedToLot(lot) && !ResortMaintenanceMedium.Instance.IsAnySimAssignedToLot(lot) && !ResortMaintenanceLow.Instance.IsAnySimAssignedToLot(lot))
                            {
                                // Walks the levels with a running total of worker counts and asks
                                // for the first level whose total reaches rand and whose chance
                                // roll passes; a failed roll passes on to the next level. With
                                // counts 1, 0 and 2 and rand 2, the totals after Low and Medium
                                // are both 1 and fall short, and High's 3 reaches it.
                                int rand = RandomUtil.GetInt(2) + 1;
                                List<int> counts = manager.MaintenanceCounts;
                                int cursor = 0;
                                int totalCount = counts.Count;
                                for (int i = 0; i < totalCount; i++)
                                {
                                    cursor += counts[i];
                                    if((rand <= cursor) && RandomUtil.RandomChance01(kMaintenanceChance[i]))
                                    {
                                        switch(i)
                                        {
                                            case 0:
                                                ResortMaintenanceLow.Instance.MakeServiceRequest(lot, true, ObjectGuid.InvalidObjectGuid);
                                                break;
                                            case 1:
                                                ResortMaintenanceMedium.Instance.MakeServiceRequest(lot, true, ObjectGuid.InvalidObjectGuid);
                                                break;
                                            case 2:
                                                ResortMaintenanceHigh.Instance.MakeServiceRequest(lot, true, ObjectGuid.InvalidObjectGuid);
                                                break;
                                        }
                                        break;
                                    }
                                }
                            }
                        }

                    }
                    else
                    {
                        // Lot is active
                        int activeIssues = 0;
                        if (World.GetPuddles(lot.LotId, LotLocation.Invalid).Length > 0)
                        {
                            activeIssues++;
                        }
                        if (World.GetBurntTiles(lot.LotId, LotLocation.Invalid).Length > 0)
                        {
                            activeIssues++;
                        }
                        activeIssues += manager.GetInsectsOrGarbageCount();
                        IGameObject[] gameObjects = lot.GetObjects<IGameObject>();
                        foreach (IGameObject obj in gameObjects)
                        {
                            if (Lot.DoesObjectNeedCleaning(obj))
                            {
                                activeIssues++;
                            }
                            else if ((obj is IBed) && !(obj as IBed).IsMade())
                            {
                                activeIssues++;
                            }
                            else if (obj.IsRepairable)
                            {
                                RepairableComponent repairableComponent = obj.Repairable;
                                if (repairableComponent != null)
                                {
                                    if (repairableComponent.Broken)
                                    {
                                        activeIssues++;
                                    }
                                }
                            }
                            if (activeIssues >= 3)
                            {
                                break;
                            }
                        }

                        List<int> counts = manager.MaintenanceCounts;
                        // From High down to Low, each level sends up to the smaller of the issue
                        // count and its workers, each passing its chance roll. Issues left over go
                        // to the next lower level, and a level that sends nobody has its service
                        // cleared for the lot. With 3 issues, one High and two Low workers, High
                        // sends 1 at the default chance of 1.0, Medium none, and Low up to 2.
                        for (int i = 2; i >= 0; i--)
                        {
                            int maxWorkers = Math.Min(activeIssues, counts[i]);
                            int successCount = 0;
                            for (int j = 0; j < maxWorkers; j++)
                            {
                                if (RandomUtil.RandomChance01(kMaintenanceChance[i]))
                                {
                                    successCount++;
                                }
                            }
                            ResortMaintenance service = null;
                            switch (i)
                            {
                                case 0:
                                    service = ResortMaintenanceLow.Instance;
                                    break;
                                case 1:
                                    service = ResortMaintenanceMedium.Instance;
                                    break;
                                case 2:
                                default:
                                    service = ResortMaintenanceHigh.Instance;
                                    break;
                            }
                            if (successCount > 0)
                            {
                                service.MakeServiceRequest(lot, true, ObjectGuid.InvalidObjectGuid, true, successCount);
                            }
                            else
                            {
                                service.ClearServiceForLot(lot);
                            }
                            activeIssues -= successCount;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Walks every lot. Resort community lots age their reviews and, unless mClosed is set, run
        /// DoUpdate; every other lot has its ResortManager set to null.
        /// </summary>
        private static void DailyUpdate()
        {
            System.Collections.ICollection allLots = LotManager.AllLots;
            if (allLots == null)
            {
                return;
            }
            foreach (Lot lot in allLots)
            {
                if (lot.IsCommunityLot && (lot.CommercialLotSubType == CommercialLotSubType.kEP10_Resort))
                {
                    ResortManager manager = lot.ResortManager;
                    if (manager == null)
                    {
                        manager = new ResortManager(lot);
                        lot.ResortManager = manager;
                    }
                    ResortData data = manager.GetResortData();
                    data.UpdateReviews();
                    if(!manager.mClosed)
                        manager.DoUpdate();
                }
                else
                {
                    lot.ResortManager = null;
                }
            }
        }

        /// <summary>
        /// Daily upkeep for one open resort. It advances each owning household's day counter and
        /// pays out the active one every kDaysBetweenUpkeep days, handling losses through the
        /// bankruptcy flag. Then it updates the rating with the daily cap, clears boasts, sends
        /// rating events and any five-star award, prunes stale households, resets moonlighting data
        /// and may roll for a wedding.
        /// </summary>
        private void DoUpdate()
        {
            Household activeHousehold = Household.ActiveHousehold;
            List<Household> markedForRemoval = new List<Household>();
            float maxOccupancy = this.GetMaxOccupancy();
            this.mResortData.MaxOccupancy = maxOccupancy;
            
            foreach (KeyValuePair<Household, HouseholdUpdateCount> data in mDaysSinceUpdatePerHousehold)
            {
                Household household = data.Key;                
                if (household.HasBeenDestroyed)
                {
                    markedForRemoval.Add(household);
                    continue;
                }
                PropertyData property = household.RealEstateManager.FindVenueProperty(mOwnerLot);
                if (property == null)
                {
                    markedForRemoval.Add(household);
                    continue;
                }
                data.Value.DaysSinceUpdate++;
                // A resort with no capacity closes, and the update ends here for the day, skipping
                // the rating, events and wedding roll.
                if (maxOccupancy == 0f)
                {
                    if (household.IsActive)
                    {
                        NotificationSystem.Format format = new NotificationSystem.Format();
                        format.mTarget = mOwnerLot;
                        NotificationSystem.Show(format, TNSNames.ResortNoTowerError, new object[] { this.mOwnerLot.Name });
                    }
                    this.mClosed = true;
                    return;
                }
                
                // Only the active household is paid. Other households keep their counter at the
                // threshold, so they are paid on the first update in which they are active.
                if (data.Value.DaysSinceUpdate >= kDaysBetweenUpkeep)
                {
                    if (household.IsActive)
                    {
                        data.Value.DaysSinceUpdate = 0;

                        float profit = GetProfit(household, maxOccupancy);
                        NotificationSystem.Format format = new NotificationSystem.Format();
                        format.mTarget = mOwnerLot;
                        // Two losses in a row close the resort: the first sets mBankruptcy and
                        // warns, the second closes it. A profitable payout clears the flag.
                        if (profit < 0f)
                        {
                            if (mBankruptcy)
                            {
                                mClosed = true;
                                NotificationSystem.Show(format, TNSNames.ResortBankruptError, new object[] { this.mOwnerLot.Name, (int)-profit });
                            }
                            else
                            {
                                mBankruptcy = true;
                                NotificationSystem.Show(format, TNSNames.ResortUnprofitableError, new object[] { this.mOwnerLot.Name, (int)-profit });
                            }
                        }
                        else
                        {
                            mBankruptcy = false;
                            
                            PropertyData fundsProperty = household.RealEstateManager.FindProperty(mOwnerLot);
                            // Profit goes into the property's collectible funds; the notification
                            // button collects it.
                            fundsProperty.CurrentCollectibleFunds += (int)profit;
                            this.mTNSCollectFundMessage = NotificationSystem.Show(TNSNames.ResortRevenue, null, null, new StyledNotification.ButtonPressed(this.OnCollectFundBtnClicked), null, new bool[] { false }, false, null, new object[]
							{
								this.mOwnerLot.Name, 
								(int)profit
							});
                            // Removes the handler before adding it, so it is attached only once.
                            this.mTNSCollectFundMessage.Closed -= new Notification.NotificationClosedEventHandler(this.OnCloseCollectFundTNS);
                            this.mTNSCollectFundMessage.Closed += new Notification.NotificationClosedEventHandler(this.OnCloseCollectFundTNS);
                        }
                    }
                    else
                    {
                        data.Value.DaysSinceUpdate = ResortManager.kDaysBetweenUpkeep;
                    }
                }
            }


            // Runs after the payouts, so this day's boasts still feed the bullets before
            // mBoastCount is cleared.
            UpdateRating(maxOccupancy, false);
            mBoastCount = 0;

            mResortData.Rating = GetCurrentHalfStarRating();
            // Events and awards go only to the active household, and only when it owns this resort
            // as a venue.
            if (activeHousehold.RealEstateManager.FindVenueProperty(mOwnerLot) != null)
            {
                foreach (Sim sim in activeHousehold.Sims)
                {
                    EventTracker.SendEvent(new UpdateRatingEvent(sim, mResortData.Rating));
                    EventTracker.SendEvent(new UpdateRatingEvent(EventTypeId.kResortEmpireLifetime, sim, mResortData.Rating));
                }
                // Award the player for reaching 5 stars
                if (mResortData.Rating >= 10)
                {
                    // Queued as a task; GiveFirstTimeFiveStarAwards grants the award at most once
                    // per household.
                    Simulator.AddObject(new OneShotFunctionTask(GiveFirstTimeFiveStarAwards));
                }
            }

            foreach (Household removeExpired in markedForRemoval)
            {
                mDaysSinceUpdatePerHousehold.Remove(removeExpired);
            }

            // Moonlighting data on every staffed object is reset after the day's payout and rating
            // have used it.
            IResortScoreObject[] scoreObjects = mOwnerLot.GetObjects<IResortScoreObject>();
            foreach (IResortScoreObject scoreObject in scoreObjects)
            {
                ResortStaffedObjectComponent staffedObject = scoreObject.ResortStaffedObjectComponent;
                if (staffedObject != null)
                {
                    staffedObject.ResetMoonlightingData();
                }
            }

            WeddingArchUpdate();
        }

        /// <summary>
        /// Shows the dialog and sets the flag only when a modal dialog may open, the household has
        /// not yet been awarded, and discovering the resort-mogul island marker succeeds.
        /// </summary>
        public static void GiveFirstTimeFiveStarAwards()
        {
            Household household = Household.ActiveHousehold;
            if (UIUtils.IsOkayToStartModalDialog() && !household.RealEstateManager.WasGivenFiveStarResortAwards && UnchartedIslandMarker.DiscoverByType(household, UnchartedIslandMarker.DiscoveryType.ResortMogul))
            {
                string title = Localization.LocalizeString("Ui/Caption/ResortMogulDialog:ResortMogulTitle");
                string text = Localization.LocalizeString("Ui/Caption/ResortMogulDialog:ResortMogulText");
                SimpleMessageDialog.Show(title, text, ModalDialog.PauseMode.Silent);
                household.RealEstateManager.WasGivenFiveStarResortAwards = true;
            }
        }

        #region WeddingArch

        /// <summary>
        /// Nothing happens on a closed resort, on one flagged bankrupt, or on a lot without a
        /// wedding arch.
        /// </summary>
        private void WeddingArchUpdate()
        {
            if (mClosed || mBankruptcy)
            {
                return;
            }
            IWeddingArch[] result = mOwnerLot.GetObjects<IWeddingArch>();
            if (result.Length == 0)
            {
                return;
            }
            if (RandomUtil.RandomChance01(kNPCWeddingChance))
            {
                SetNPCWedding();
            }
        }

        private void SetNPCWedding()
        {
            // Only one wedding is pending at a time. The handle is cleared after a successful
            // wedding or when the day's retries run out.
            if (mWeddingArchAlarm == AlarmHandle.kInvalidHandle)
            {
                // Schedules one alarm for today at a random hour between the earliest and latest
                // wedding hours, marked as yielding.
                mWeddingArchAlarm = AlarmManager.Global.AddAlarmDayNonRepeating(RandomUtil.GetInt(kNPCWeddingEarliestHourOfDay, kNPCWeddingLatestHourOfDay), SimClock.CurrentDayOfWeek, WeddingCallback, "Resort Arch Alarm", AlarmType.NeverPersisted, null);
                AlarmManager.Global.AlarmWillYield(mWeddingArchAlarm);
            }
        }

        /// <summary>
        /// On failure it retries every 30 minutes until the latest hour; after that the handle is
        /// cleared so a later day can schedule again.
        /// </summary>
        private void WeddingCallback()
        {
            if(TryHaveWedding())
            {
                mWeddingArchAlarm = AlarmHandle.kInvalidHandle;
            }
            else
            {
                if (SimClock.HoursPassedOfDay < kNPCWeddingLatestHourOfDay)
                {
                    mWeddingArchAlarm = AlarmManager.Global.AddAlarm(30, TimeUnit.Minutes, WeddingCallback, "Wedding Alarm retry", AlarmType.NeverPersisted, null);
                }
                else
                {
                    mWeddingArchAlarm = AlarmHandle.kInvalidHandle;
                }
            }
        }

        /// <summary>
        /// Holds a fixed sim so a blood-relation test can be passed as a predicate to RemoveAll and
        /// AllTownieSimDescriptions; the sim never counts as its own relative.
        /// </summary>
        private class IsBloodRelationHelper
        {
            private SimDescription mSimToCheckAgainst;
            private IsBloodRelationHelper()
            { }

            public IsBloodRelationHelper(SimDescription simToCheckAgainst)
            {
                mSimToCheckAgainst = simToCheckAgainst;
            }

            public bool IsBloodRelated(SimDescription sd)
            {
                return (sd != mSimToCheckAgainst) && mSimToCheckAgainst.Genealogy.IsBloodRelated(sd.Genealogy);

            }
        }

        /// <summary>
        /// Needs an arch not in use and at least one tower. Picks a random eligible townie, and as
        /// the other spouse either that townie's partner or a random eligible townie who is not a
        /// blood relative. Both are spawned in formalwear or switched to it. The party is filled
        /// from relatives of either spouse, then from any young adult or older townie. A couple who
        /// are not partners is made engaged, and everyone exits a random tower before the delayed
        /// ceremony.
        /// </summary>
        private bool TryHaveWedding()
        {
            List<IWeddingArch> unusedWeddingArches = mOwnerLot.GetObjects<IWeddingArch>(new Predicate<IWeddingArch>(ResortManager.IsNotInUse));
            if (unusedWeddingArches.Count > 0)
            {
                IResortTower[] towers = mOwnerLot.GetObjects<IResortTower>();
                if ((towers != null) && (towers.Length > 0))
                {
                    IWeddingArch theChosenArch = RandomUtil.GetRandomObjectFromList(unusedWeddingArches);


                    List<SimDescription> allTownies = Household.AllTownieSimDescriptions(new Predicate<SimDescription>(ResortManager.CanBeWedAtResort));

                    Sim spouse1 = null;
                    Sim spouse2 = null;

                    SimDescription aSim = null;
                    SimDescription bSim = null;
                    SimDescription nextSD = null;
                    List<SimDescription> notInLateralIncest = new List<SimDescription>();
                    List<Sim> weddingParty = new List<Sim>();
                    if (allTownies.Count > 0)
                    {
                        aSim = RandomUtil.GetRandomObjectFromList(allTownies);
                        allTownies.Remove(aSim);

                        IsBloodRelationHelper helper = new IsBloodRelationHelper(aSim);
                        // Removing the first spouse's blood relatives keeps them from being picked
                        // as the other spouse; they stay on the party list.
                        allTownies.RemoveAll(helper.IsBloodRelated);

                        notInLateralIncest.AddRange(Household.AllTownieSimDescriptions(helper.IsBloodRelated));
                    }
                    else
                    {
                        return false;
                    }
                    // An existing partner is used even if not in the eligible list.
                    if (aSim.Partner != null)
                    {
                        bSim = aSim.Partner;
                    }
                    if (bSim == null)
                    {
                        if (allTownies.Count > 0)
                        {
                            bSim = RandomUtil.GetRandomObjectFromList(allTownies);

                        }
                        else
                        {
                            return false;
                        }
                    }

                    IsBloodRelationHelper helper2 = new IsBloodRelationHelper(bSim);
                    notInLateralIncest.AddRange(Household.AllTownieSimDescriptions(helper2.IsBloodRelated));

                    if (aSim.CreatedSim == null)
                    {
                        spouse1 = InstantiateWithFormalwear(aSim);
                    }
                    else
                    {
                        spouse1 = aSim.CreatedSim;
                        spouse1.SwitchToOutfitWithoutSpin(OutfitCategories.Formal);
                    }

                    if (bSim.CreatedSim == null)
                    {
                        spouse2 = InstantiateWithFormalwear(bSim);
                    }
                    else
                    {
                        spouse2 = bSim.CreatedSim;
                        spouse2.SwitchToOutfitWithoutSpin(OutfitCategories.Formal);
                    }

                    while (weddingParty.Count < kNPCWeddingPartySize)
                    {
                        nextSD = null;
                        if (notInLateralIncest.Count > 0)
                        {
                            nextSD = RandomUtil.GetRandomObjectFromList(notInLateralIncest);
                            notInLateralIncest.Remove(nextSD);
                        }
                        else
                        {
                            // The fallback pool leaves out both spouses and sims already in the
                            // party.
                            List<SimDescription> sds = Household.AllTownieSimDescriptions(IsYoungAdultOrOlder);

                            foreach(Sim existing in weddingParty)
                            {
                                sds.Remove(existing.SimDescription);
                            }
                            sds.Remove(spouse1.SimDescription);
                            sds.Remove(spouse2.SimDescription);

                            if (sds.Count > 0)
                            {
                                nextSD = RandomUtil.GetRandomObjectFromList(sds);
                            }
                        }
                        if (nextSD == null)
                        {
                            break;
                        }

                        if (nextSD.CreatedSim == null)
                        {
                            InstantiateWithFormalwear(nextSD);
                        }
                        else
                        {
                            nextSD.CreatedSim.SwitchToOutfitWithoutSpin(OutfitCategories.Formal);
                        }
                        weddingParty.Add(nextSD.CreatedSim);
                    }

                    // A couple who are already partners keep their relationship state; others are
                    // forced to engaged with a random proposer.
                    Relationship relationship = aSim.GetRelationship(bSim, true);
                    if (aSim.Partner != bSim)
                    {
                        relationship.ForceChangeState(LongTermRelationshipTypes.kEngaged);
                        relationship.ProposerDesc = RandomUtil.CoinFlip() ? aSim : bSim;
                    }

                    IResortTower aTower = RandomUtil.GetRandomObjectFromList(towers);

                    InteractionDefinition definition = aTower.GetExitTowerSkipWaitDefinition();
                    spouse1.InteractionQueue.CancelAllInteractions();
                    spouse2.InteractionQueue.CancelAllInteractions();
                    StartWeddingHelper helper3 = new StartWeddingHelper(spouse1, spouse2, weddingParty, this.mOwnerLot, theChosenArch);
                    spouse1.InteractionQueue.Add(definition.CreateInstance(aTower, spouse1, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, false));
                    spouse2.InteractionQueue.Add(definition.CreateInstance(aTower, spouse2, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, false));
                    foreach (Sim sim in weddingParty)
                    {
                        sim.InteractionQueue.CancelAllInteractions();
                        aTower = RandomUtil.GetRandomObjectFromList(towers);
                        definition = aTower.GetExitTowerSkipWaitDefinition();
                        sim.InteractionQueue.Add(definition.CreateInstance(aTower, sim, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, false));
                    }
                    helper3.SetWeddingAlarm();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Spawns the sim out of the world in its first formal outfit, or with kInvalidResourceKey
        /// when it has none.
        /// </summary>
        private Sim InstantiateWithFormalwear(SimDescription simDesc)
        {
            SimOutfit outfit = simDesc.GetOutfit(OutfitCategories.Formal, 0);
            ResourceKey key = ResourceKey.kInvalidResourceKey;
            if (outfit != null)
            {
                key = outfit.Key;
            }
            return simDesc.Instantiate(Vector3.OutOfWorld, key);
        }


        static private bool IsNotInUse(IWeddingArch arch)
        {
            return !(arch as IGameObject).InUse;
        }

        static bool CanBeWedAtResort(SimDescription simDesc)
        {
            return ResortManager.CanBeWedAtResort(simDesc, true);
        }

        /// <summary>
        /// Eligible sims are human, young adult or older, not pregnant, have no active role and are
        /// not service sims, and a partner must meet the same rules. The partner is checked with
        /// checkPartner false so the check does not turn back to the first sim.
        /// </summary>
        static bool CanBeWedAtResort(SimDescription simDesc, bool checkPartner)
        {
            if (simDesc == null)
            {
                return false;
            }

            bool partnerLegible = ((!checkPartner) || (simDesc.Partner == null)) || ResortManager.CanBeWedAtResort(simDesc.Partner, false);
            bool isYoungAdultorOlder = simDesc.YoungAdultOrAbove;
            bool isLooseHuman = (!simDesc.HasActiveRole && !simDesc.IsServicePerson);
            bool isntPregnant = !simDesc.IsPregnant;

            return (isntPregnant && isYoungAdultorOlder && partnerLegible && isLooseHuman && simDesc.IsHuman);
        }

        /// <summary>
        /// Used as the predicate for the fallback wedding guest pool.
        /// </summary>
        static bool IsYoungAdultOrOlder(SimDescription simDesc)
        {
            return simDesc.YoungAdultOrAbove;
        }


        /// <summary>
        /// Holds the couple, party, lot and arch by SimDescription across the delay, so the sims
        /// are looked up again when the alarm fires and the ceremony starts only if everything is
        /// still there.
        /// </summary>
        [Persistable]
        private class StartWeddingHelper
        {
            private SimDescription mSpouse1;
            private SimDescription mSpouse2;
            private List<SimDescription> mWeddingParty;
            private Lot mLot;
            private IWeddingArch mArch;
            private AlarmHandle mWeddingHandle = AlarmHandle.kInvalidHandle;
            private StartWeddingHelper()
            { }
            public StartWeddingHelper(Sim spouse1, Sim spouse2, List<Sim> audience, Lot lot, IWeddingArch arch)
            {
                mSpouse1 = spouse1.SimDescription;
                mSpouse2 = spouse2.SimDescription;
                mWeddingParty = new List<SimDescription>();
                foreach (Sim party in audience)
                {
                    mWeddingParty.Add(party.SimDescription);
                }
                mLot = lot;
                mArch = arch;
            }
            private void StartWedding()
            {
                if (!IsValid())
                {
                    return;
                }

                List<Sim> actualSims = new List<Sim>();
                foreach(SimDescription sd in mWeddingParty)
                {
                    actualSims.Add(sd.CreatedSim);
                }
                new WeddingCeremony(mSpouse1.CreatedSim, mSpouse2.CreatedSim, actualSims, mLot, mArch);
            }
            /// <summary>
            /// Drops party members who no longer have a sim, then requires the arch to exist, both
            /// spouses to have sims and the lot to still have a resort manager.
            /// </summary>
            private bool IsValid()
            {
                int i = 0;
                while (i < mWeddingParty.Count)
                {
                    if (mWeddingParty[i].CreatedSim == null)
                    {
                        mWeddingParty.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }
                return !mArch.HasBeenDestroyed && (mSpouse1.CreatedSim != null) && (mSpouse2.CreatedSim != null) && (mLot.ResortManager != null);
            }
            /// <summary>
            /// AlwaysPersisted, unlike every other resort alarm in the class.
            /// </summary>
            public void SetWeddingAlarm()
            {
                mWeddingHandle = AlarmManager.Global.AddAlarm(kNPCWeddingDelay, TimeUnit.Minutes, StartWedding, "Begin NPC Wedding", AlarmType.AlwaysPersisted, null);
            }
        }

        #endregion
    }
}
