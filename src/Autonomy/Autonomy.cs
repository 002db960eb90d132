/*
 * Runs one Sim's autonomous decision making. It gathers interaction-object pairs from the chosen
 * lot, the Sim's inventory, other Sims, situations, solo interactions and meta objects such as
 * lots. Each pair is scored through the InteractionScorer and its tradeoff, the scores are pooled
 * in BestScores, one candidate is picked with some randomness, and the result is either queued or
 * used to replace a running interaction after a probability test. A pooled hash table records
 * which pairs the current search has already scored, so each pair is scored once. Every search
 * sets a search type and flags first and clears them afterwards. A nested search during the long
 * meta-autonomy pass marks that pass as interrupted, and the pass then stops at its next yield and
 * drops its results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.ChildAndTeenUpdates;
using Sims3.Gameplay.PetSystems;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Scuba;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.UI;

namespace Sims3.Gameplay.Autonomy
{
	/// <summary>
	/// Each Sim owns one instance. Fields marked Persistable(false) hold caches and per-search
	/// state that the code recomputes while running, such as the high-LOD flag and the go-home meta
	/// pairs.
	/// </summary>
	[Persistable]
	public class Autonomy : IAutonomy
	{
		/// <summary>
		/// Plain record of one sample: a time, how many Sims were counted and how many of them had
		/// encouraged traits. It only stores the values passed to its constructor.
		/// </summary>
		public class VenueCount
		{
			public DateAndTime Time;
			public int NumSims;
			public int NumSimsWithEncouragedTraits;

			public VenueCount(DateAndTime time, int numSims, int numSimsWithEncouragedTraits)
			{
				Time = time;
				NumSims = numSims;
				NumSimsWithEncouragedTraits = numSimsWithEncouragedTraits;
			}
		}

		/// <summary>
		/// Pooled hash set of InteractionObjectPair with 109 chained buckets. Tables are recycled
		/// through sTableCache and nodes through the shared free list sNodeCache, so repeated
		/// searches allocate little. A table must be handed back through Free, which also returns
		/// its nodes to the shared list.
		/// </summary>
		private class InteractionCheckTable
		{
			/// <summary>
			/// Chain link that stores the pair's hash code, so lookups can compare hashes before
			/// calling Equals.
			/// </summary>
			private class Node
			{
				public Node Next;
				public InteractionObjectPair Iop;
				public int HashCode;
			}

			/// <summary>
			/// The constructor, Clear and TryAdd use the literal 109 rather than this constant, so
			/// changing the bucket count means changing all three places.
			/// </summary>
			private const int kHashTableSize = 109;
			/// <summary>
			/// Singly linked free list shared by every table. Clear pushes nodes onto it and TryAdd
			/// pops nodes from it.
			/// </summary>
			private static Node sNodeCache;
			private Node[] mTable;
			/// <summary>
			/// Stack of freed tables. Allocate takes from the end, so the most recently freed table
			/// is reused first.
			/// </summary>
			private static ArrayList sTableCache = new ArrayList();

			/// <summary>
			/// Returns a cached empty table when one exists, otherwise a new one.
			/// </summary>
			public static InteractionCheckTable Allocate()
			{
				if (sTableCache.Count == 0)
				{
					return new InteractionCheckTable();
				}
				int num = sTableCache.Count - 1;
				InteractionCheckTable result = (InteractionCheckTable)sTableCache[num];
				sTableCache.RemoveAt(num);
				return result;
			}

			/// <summary>
			/// Clears the table before caching it, so a reused table starts empty and its nodes
			/// return to the free list.
			/// </summary>
			public static void Free(InteractionCheckTable table)
			{
				table.Clear();
				sTableCache.Add(table);
			}

			protected InteractionCheckTable()
			{
				mTable = new Node[109];
			}

			/// <summary>
			/// Unlinks every chain and pushes each node onto the shared free list. Iop is nulled so
			/// pooled nodes do not keep interaction pairs alive between searches.
			/// </summary>
			public void Clear()
			{
				for (int i = 0; i < 109; i++)
				{
					Node node = mTable[i];
					mTable[i] = null;
					while (node != null)
					{
						Node next = node.Next;
						node.Next = sNodeCache;
						sNodeCache = node;
						node.Iop = null;
						node = next;
					}
				}
			}

			/// <summary>
			/// Returns false when an equal pair is already present. Otherwise it inserts the pair
			/// at the head of its bucket and returns true, which is how
			/// CalculateScoreAndAddToCandidates scores each pair only once per search.
			/// </summary>
			public bool TryAdd(InteractionObjectPair iop)
			{
				int hashKey = iop.GetHashCode();
				// Masking with int.MaxValue clears the sign bit, so negative hash codes still land
				// in a bucket from 0 to 108. For example, a hash of -5 becomes 2147483643, which
				// is bucket 87, and a hash of 230 lands in bucket 12.
				int num = (hashKey & int.MaxValue) % 109;
				Node node = mTable[num];
				while (node != null)
				{
					// The stored hash is compared first, so Equals runs only for likely matches.
					if (node.HashCode == hashKey && node.Iop.Equals(iop))
					{
						return false;
					}
					node = node.Next;
				}
				// Takes a node from the shared free list, creating a new node only when the list
				// is empty.
				if (sNodeCache == null)
				{
					sNodeCache = new Node();
				}
				node = sNodeCache;
				sNodeCache = node.Next;
				node.Next = mTable[num];
				node.Iop = iop;
				node.HashCode = hashKey;
				mTable[num] = node;
				return true;
			}
		}

		/// <summary>
		/// Outcome of YieldIfPossible: keep scoring, stop because another search ran while this one
		/// was yielded, or stop because the Sim was destroyed.
		/// </summary>
		private enum YieldResult
		{
			Continue,
			SearchInterrupted,
			ActorDestroyed
		}

		private const int kObjectsToScorePerTick = 5;

		private const float kObjectsScoreTimePerTick = 1f;

		private const float kSimMinutesBetweenUpdatesForNonActiveSims = 1f;

		/// <summary>
		/// Same span as the literal 60 in IsSufficientlyOnScreenForHighLODSimulation, which reuses
		/// its last answer for that many simulator ticks.
		/// </summary>
		private const int kTickFrequencyForRecomputingHighLODSimulation = 60;

		/// <summary>
		/// Compared with the current long-term relationship in the Pet Groom and Nuzzle modifiers
		/// when both Sims are cats.
		/// </summary>
		private const LongTermRelationshipTypes kCatMateLongTermRelationship = (LongTermRelationshipTypes)17;

		/// <summary>
		/// When seasons are enabled and the current weather equals kRainWeather or kHailWeather,
		/// CalculateScoreForObjectInteraction applies its precipitation penalties during Autonomy
		/// searches.
		/// </summary>
		private const Weather kRainWeather = (Weather)3;

		private const Weather kHailWeather = (Weather)5;

		/// <summary>
		/// Handles for the global alarms. The Remove methods cancel the alarm and reset the handle
		/// to kInvalidHandle.
		/// </summary>
		private static AlarmHandle sOnceADayAlarm;

		private static AlarmHandle sOnceAnHourAlarm;

		/// <summary>
		/// World-time stopwatch shared by all instances. The meta-autonomy pass restarts it and
		/// checks it before yielding.
		/// </summary>
		private static StopWatch sUpdateTimer = StopWatch.Create(StopWatch.TickStyles.WorldTime);

		/// <summary>
		/// SetAutonomyLevel appends a CheckType.All entry with threshold 0 to this list.
		/// </summary>
		public static List<CheckWhat> sAllChecks = new List<CheckWhat>();

		public static bool DisableMoodContributors = false;

		/// <summary>
		/// Global list of meta objects that every Sim's meta-autonomy scores. AddPublicMetaObject
		/// keeps it free of duplicates, and the daily and hourly alarms update each entry.
		/// </summary>
		private static List<IMetaObject> sPublicMetaObjects = new List<IMetaObject>();

		[Tunable]
		[TunableComment("Range: -100 to 100. The Energy value below which they will want to go to sleep (but at a reduced intensity). From this level to sleepy, the Sim will consider sleeping even if they don't have a sleepy moddlet.")]
		public static float kEnergyThresholdBelowWhichTheyWantToSleepWhenSleepyDuringTheirBedTime = -60f;

		[TunableComment("Range: desire intensity. The score for going to sleep during bed-time when the Sim has not actually got a debuff on him, but should sleep anyway.")]
		[Tunable]
		public static float kDesireToGoToSleepWhenSleepy = 400f;

		[Tunable]
		[TunableComment("Range: 0 - 1. How LTR score is converted into a scoring increase when deciding whether to sit next to people I know (a multiplier of 0.1 means that an LTR score of 100 (the max) would turn into an increase of 10")]
		public static float kAutonomyLTRToScoreMultiplier = 0.2f;

		[TunableComment("Range: 0 - 1. How much bubbled-up ads compare to real ads. This should be less than 1 to reflect the fact that going somewhere else takes a long time. (It takes an hour plus the time lost getting to where we currently are plus the time to do the interaction (typically one hour). So the total time lost by the interaction is 3 hours rather than 1, so the multiplier should be no higher than 0.33 to reflect this)")]
		[Tunable]
		public static float kBubbledUpAutonomyMultiplier = 0.1f;

		[Tunable]
		[TunableComment("Range: Sim hours. The number of hours a Sim has to have been staying at the lot after which bubbled-up scores are maxed")]
		public static float kHoursAfterWhichBubbledUpScoreIsMax = 3f;

		[TunableComment("Range: 0 - 1. Multiplier to discourage sims from choosing to do homework when outside")]
		[Tunable]
		private static float kHomeworkScoringMultiplierWhenOutside = 0.01f;

		[Tunable]
		[TunableComment("Positive multiplier to encourage admonished children (a daycare interaction) to do their homework")]
		private static float kHomeworkScoringMultiplierWhenAdmonished = 1.5f;

		[TunableComment("Range: 0 - 1. Multiplier to discourage sims from choosing to talk to sims who are already doing something")]
		[Tunable]
		private static float kChooseSimToSocializeWithMultiplierWhenAlreadyDoingSomething = 0.1f;

		[Tunable]
		[TunableComment("Max distance in meters for closest lot to consider when running autonomy on the world lot")]
		private static float kDistanceThresholdForClosestLot = 20f;

		[TunableComment("Time (in Sim hours) after which Sims will exit fun and stress interactions when running meta-autonomy")]
		[Tunable]
		private static float kTimeoutForFunOrStressInteractions = 3f;

		[Tunable]
		[TunableComment("FunExit is not considered until the interaction has been running for this long (in Sim hours)")]
		private static float kInteractionTimeBeforeConsideringFunExit = 2.4f;

		[Tunable]
		[TunableComment("Float (-100 to 100) Hunger value below which sims will autonomously go home")]
		private static float kHungerThresholdForGoingHome = 5f;

		[Tunable]
		[TunableComment("Float (-100 to 100) Energy value below which sims will autonomously go home")]
		private static float kEnergyThresholdForGoingHome = -5f;

		[TunableComment("Float (-100 to 100) Bladder value below which sims will autonomously go home")]
		[Tunable]
		private static float kBladderThresholdForGoingHome = -60f;

		[Tunable]
		[TunableComment("Float (-100 to 0) Sim temperature value below which sims will autonomously go home from being too cold")]
		private static float kSimTemperatureColdThresholdForGoingHome = -60f;

		[TunableComment("Float (0 to 100) Sim temperature value above which sims will autonomously go home from being too hot")]
		[Tunable]
		private static float kSimTemperatureHotThresholdForGoingHome = 60f;

		[Tunable]
		[TunableComment("Float (0.5 - 1) representing what proportion of top-scoring interactions will be considered when running FindBestObject")]
		private static float kProportionOfTopScore = 0.8f;

		[TunableComment("Unit: Sim Minutes. After this period of time, low LOD Sims will exit out of any interaction (during the day)")]
		[Tunable]
		private static float kMaxTimeForLowLODInteractionDuringTheDay = 420f;

		[TunableComment("Unit: Sim Minutes. After this period of time, low LOD Sims will exit out of any interaction (during the night)")]
		[Tunable]
		private static float kMaxTimeForLowLODInteractionDuringTheNight = 120f;

		[TunableComment("Unit: Sim hours. What counts as the beginning of the day for low LOD sims when considering how long before exiting out")]
		[Tunable]
		private static float kLowLODBeginDayTime = 4f;

		[TunableComment("Unit: Sim hours. What counts as the end of the day for low LOD sims when considering how long before exiting out")]
		[Tunable]
		private static float kLowLODEndDayTime = 22f;

		[TunableComment("Range: Float > 0. Description: Autonomy multiplier for romantic socials if sim has Loins Burning Buff.")]
		[Tunable]
		public static float kLoinsBurningAdvMultiplier = 5f;

		[Tunable]
		[TunableComment("Range: Float between 0 & 1. Description: Autonomy multiplier for romantic socials if sim has Loins Freezing Buff.")]
		public static float kLoinsFreezingAdvMultiplier = 0.2f;

		[Tunable]
		[TunableComment("Positive float.  The small LTR Liking bonus given to Sims with Loins Burning buff if Action data is romantic. Increases chance of accepting romantic socials")]
		public static float kLoinsBurningSocialLikingBonus = 10f;

		[TunableComment("Positive int.  The small Mood bonus given to Sims with Loins Burning buff if Action data is romantic. Increases chance of accepting romantic socials")]
		[Tunable]
		public static int kLoinsBurningSocialMoodBonus = 10;

		[Tunable]
		[TunableComment("Negative float.  The small LTR Liking bonus given to Sims with Loins Freezing buff if Action data is romantic. Decreases chance of accepting romantic socials")]
		public static float kLoinsFreezingSocialLikingBonus = -10f;

		[TunableComment("Negatvie int.  The small Mood bonus given to Sims with Loins Freezing buff if Action data is romantic. Decreases chance of accepting romantic socials")]
		[Tunable]
		public static int kLoinsFreezingSocialMoodBonus = -10;

		/// <summary>
		/// Scales the exponent of the interruption probability in
		/// ConsiderPerformingAutonomousAction. Larger values make an autonomous head interaction
		/// easier to replace.
		/// </summary>
		[Tunable]
		private static float kInterruptabilityFactor = 0.1f;

		/// <summary>
		/// Read only through MinInterruptabilityRatio.
		/// </summary>
		[Tunable]
		private static float kMinInterruptabilityRatio = 2f;

		/// <summary>
		/// Each constructor reads this to turn the local-autonomy radius display on, using
		/// MaxDistanceForLocalAutonomy, or off, using 0.
		/// </summary>
		[Tunable]
		private static bool kShowLocalAutonomyRadius = false;

		[Tunable]
		private static float kMaxDistanceForLocalAutonomy = 15f;

		[TunableComment("Amount of randomness in choosing an interaction to do.  Range: 0 -> 1 (0 means no randomness, 1 means scoring is irrelevant")]
		[Tunable]
		private static float kRandomness = 0.15f;

		[Tunable]
		[TunableComment("Range: Sim minutes. The min number of minutes that the Sim thinks the interaction can take")]
		private static float kMinWalkTime = 0.05f;

		[TunableComment("Frequency (in minutes) of running autonomy if fully on-screen")]
		[Tunable]
		private static float kAutonomyDelayNormal = 5f;

		[Tunable]
		[TunableComment("Frequency (in minutes) of running autonomy after user-cancellation")]
		private static float kAutonomyDelayAfterUserCancellation = 2f;

		[Tunable]
		[TunableComment("Frequency (in minutes) of running autonomy during socializing (keep this long because the user will be reading the many social options)")]
		private static float kAutonomyDelayDuringSocializing = 7f;

		[Tunable]
		[TunableComment("Frequency (in minutes) of running autonomy while either being ridden (as a horse) or riding a horse (as a sim)")]
		private static float kAutonomyDelayWhileMounted = 10f;

		[TunableComment("modifier for lowering score of interactions leaving private area/going to public area over private area when going to a lot")]
		[Tunable]
		private static float kAutonomyPublicAreaPenaltyMultiplier = 0.5f;

		[Tunable]
		[TunableComment("multiplier to prefer seated socials when one of the sims is seated")]
		private static float kPreferSeatedSocialsMultiplier = 1.1f;

		[Tunable]
		[TunableComment("The advertising multiplier for vampires on objects that are outside during daylight hours.")]
		private static float kVampireDaylightOutdoorMultiplier = 0.25f;

		[Tunable]
		[TunableComment("Range: positive floats. Multiplier applied for interactions marked AllowEvenIfNotAllowedInRoomAutonomous if the actor is not allowed in the room of the target")]
		private static float kAllowEvenIfNotAllowedInRoomAutonomousMultiplier = 0.1f;

		[TunableComment("Range: positive floats. Multiplier applied to socials that will result in a Sim dismounting its horse.")]
		[Tunable]
		private static float kSocialThatWillCauseDismountMultiplier = 0f;

		/// <summary>
		/// Maps a method name to its delegate. FindAllScoringFunctions fills it, and a name whose
		/// delegate could not be created maps to null.
		/// </summary>
		private static Dictionary<string, ScoringFunctionDelegate> sScoringFunctions = new Dictionary<string, ScoringFunctionDelegate>();

		[Tunable]
		[TunableComment("Min time (in Sim hours) to display trait")]
		private static float kMinTimeToDisplayTrait = 0.3f;

		/// <summary>
		/// Set only inside ScoreAllInteractionsForInspectionWindow. It lets RunAutonomy score even
		/// when the queue is busy, and it stops the meta pass from yielding.
		/// </summary>
		private bool IsRunningAutonomyForInspectionWindow = false;

		/// <summary>
		/// Makes ShouldRunLocalAutonomy return true regardless of restrictions or LOD. The
		/// commodity searches set it for their duration.
		/// </summary>
		private bool mForceRunLocalAutonomy = false;

		/// <summary>
		/// Makes local autonomy score solo interactions for any commodity. It is set only during
		/// the fallback pass of AutoSolveCommodity.
		/// </summary>
		private bool mForceScoreSoloInteractions = false;

		/// <summary>
		/// Written as a side effect of reading ShouldRunLocalAutonomy, so it holds that property's
		/// last answer.
		/// </summary>
		public bool IsRunningLocalAutonomy = false;

		/// <summary>
		/// Tick of the last LOD recomputation. Starting at long.MinValue means the first read
		/// always recomputes.
		/// </summary>
		[Persistable(false)]
		private long mLODCheckTick = long.MinValue;

		[Persistable(false)]
		private Lot mOldLotHome;

		/// <summary>
		/// Cached meta pairs aimed at the home lot. They are rebuilt when LotHome differs from
		/// mOldLotHome. A Sim without a home gets only a GoHome pair, aimed at the world lot.
		/// </summary>
		[Persistable(false)]
		private InteractionObjectPair mMetaInteractionGoHome;

		[Persistable(false)]
		private InteractionObjectPair mMetaInteractionStayHome;

		[Persistable(false)]
		private InteractionObjectPair mMetaInteractionGoOutToYard;

		/// <summary>
		/// Candidate pool for the current search. ClearScoring empties it before and after each
		/// search.
		/// </summary>
		private BestScores mBestScores = new BestScores();

		/// <summary>
		/// Set by SetTimeInteractionQueueBecameEmpty. It feeds the time term of the interruption
		/// probability.
		/// </summary>
		private DateAndTime mTimeInteractionQueueBecameEmpty = new DateAndTime(0, 0);

		private string mName;

		private Sim mActor;

		private Motives mMotives;

		private InteractionScorer mInteractionScorer;

		private SituationComponent mSituationComponent;

		/// <summary>
		/// Kept in step with mLotIDsKnownAbout by AddLotKnownAbout. OnLoadFixup rebuilds this list
		/// from the IDs.
		/// </summary>
		private List<IMetaObject> mLotsKnownAbout = new List<IMetaObject>();

		private List<ulong> mLotIDsKnownAbout = new List<ulong>();

		[Persistable(false)]
		private bool mbHighLOD;

		public bool AllowedToRunMetaAutonomy = true;

		/// <summary>
		/// Nesting count: every IncrementAutonomyDisabled needs a matching
		/// DecrementAutonomyDisabled. Autonomy stays disabled while the count is above zero, and a
		/// decrement never takes it below zero.
		/// </summary>
		private int mAutonomyDisabledCount;

		/// <summary>
		/// The search type, the flags and the interrupted marker are the state that SetSearchType,
		/// ClearSearchType and YieldIfPossible share.
		/// </summary>
		private AutonomySearchType mCurrentSearchType;

		private InteractionFlags mCurrentSearchFlags;

		private bool mAutonomySearchWasInterrupted;

		/// <summary>
		/// Records the pairs already scored in the current search. It is allocated when a search
		/// starts and returned to the pool by ClearScoring or RemoveReferences.
		/// </summary>
		[Persistable(false)]
		private InteractionCheckTable mHasBeenScored;

		[Persistable(false)]
		public bool InAutonomyManagerQueue;

		[Persistable(false)]
		public Dictionary<IMetaObject, bool> PreferredVenues = new Dictionary<IMetaObject, bool>();

		/// <summary>
		/// When set, local autonomy and the insane path use this lot instead of the Sim's current
		/// lot. FindBestActionForCommodityOnLot sets it and resets it around its search.
		/// </summary>
		private Lot mOverriddenLocalAutonomyLot;

		/// <summary>
		/// When true, the final choice uses zero randomness, so the top candidate is picked.
		/// </summary>
		private bool mPrioritizeDistance;

		/// <summary>
		/// When set, chosen candidates are created with this value's actor, priority level, search
		/// type and flags, and keep only their own score.
		/// </summary>
		public InteractionInstanceParameters? OverrideInteractionParameters;

		/// <summary>
		/// Elapsed-minutes timestamp of the last Update that advanced motives. A value of 0 means
		/// the timestamp has not started yet.
		/// </summary>
		internal float mLastTime;

		/// <summary>
		/// One-shot permission for RunAutonomy to choose while the queue is not empty. It is reset
		/// the moment it is used.
		/// </summary>
		public bool OverrideCurrentInteraction;

		/// <summary>
		/// These flags are a per-search cache filled by CacheValuesToOptimizeTestFunctions for
		/// interaction tests to read. UpdateCacheIfNeeded refreshes them when no search-wide cache
		/// is active.
		/// </summary>
		public bool IsOnFire;

		public bool BabyIsComing;

		public bool IsNeat;

		public bool IsGuestAtAParty;

		public bool IsFireOnLot;

		public bool IsActorInTombRoom;

		public bool IsActorScubaDiving;

		private Sims3.Gameplay.Situations.GroupingSituation ActorsGroupSituation;

		/// <summary>
		/// Household members of the currently selected Sim, or null when no Sim is selected.
		/// </summary>
		public List<ulong> CachedSimHouseholdMembers;

		/// <summary>
		/// True while a search has already filled the cached flags. UpdateCacheIfNeeded then leaves
		/// them alone.
		/// </summary>
		private bool mUseCachedValues;

		private TraitNames mTraitToDisplay;

		/// <summary>
		/// Elapsed Sim hours at the last non-Unknown assignment to TraitToDisplay.
		/// TryToSetTraitToDisplay uses it to limit how often the trait changes.
		/// </summary>
		private float mTimeLastUpdatedTraitToDisplay;

		public Sim Actor
		{
			get
			{
				return mActor;
			}
		}

		public Motives Motives
		{
			get
			{
				return mMotives;
			}
		}

		public InteractionScorer InteractionScorer
		{
			get
			{
				return mInteractionScorer;
			}
		}

		public SituationComponent SituationComponent
		{
			get
			{
				return mSituationComponent;
			}
		}

		/// <summary>
		/// Minutes since the stored time. Before the first SetTimeInteractionQueueBecameEmpty the
		/// stored time is DateAndTime(0, 0).
		/// </summary>
		public float TimeSinceInteractionQueueBecameEmpty
		{
			get
			{
				return SimClock.ElapsedTime(TimeUnit.Minutes, mTimeInteractionQueueBecameEmpty);
			}
		}

		public void SetTimeInteractionQueueBecameEmpty()
		{
			mTimeInteractionQueueBecameEmpty = SimClock.CurrentTime();
		}

		public static float MinInterruptabilityRatio
		{
			get
			{
				return kMinInterruptabilityRatio;
			}
		}

		public static float InterruptabilityFactor
		{
			get
			{
				return kInterruptabilityFactor;
			}
		}

		public static float MaxDistanceForLocalAutonomy
		{
			get
			{
				return kMaxDistanceForLocalAutonomy;
			}
		}

		/// <summary>
		/// Reading this property also updates IsRunningLocalAutonomy. The force flag wins first,
		/// then restrictions and the disabled count, and finally the high-LOD test decides.
		/// </summary>
		public bool ShouldRunLocalAutonomy
		{
			get
			{
				if (mForceRunLocalAutonomy)
				{
					IsRunningLocalAutonomy = true;
					return true;
				}
				if (!CanRunLocalAutonomy())
				{
					IsRunningLocalAutonomy = false;
					return false;
				}
				IsRunningLocalAutonomy = IsSufficientlyOnScreenForHighLODSimulation;
				return IsRunningLocalAutonomy;
			}
		}

		/// <summary>
		/// Decides whether the Sim gets full local simulation. The answer is true for the active
		/// household, for an active lot, for sharing a non-world lot with the active Sim, for being
		/// a guest of a started hosted situation whose host is selectable, for daycare, for resort
		/// workers, or for being visible on screen while outdoors or roomless.
		/// </summary>
		public bool IsSufficientlyOnScreenForHighLODSimulation
		{
			get
			{
				long num = Simulator.TicksElapsed();
				// The answer is cached for 60 ticks: a check made at tick 1000 is reused through
				// tick 1060.
				if (num <= mLODCheckTick + 60)
				{
					return mbHighLOD;
				}
				mLODCheckTick = num;
				Sim activeActor = Sim.ActiveActor;
				// With no active Sim, every path ends in low LOD.
				if (activeActor != null)
				{
					if (mActor.Household == activeActor.Household)
					{
						SetIsHighAutonomyLOD(true);
						return true;
					}
					Lot lotCurrent = mActor.LotCurrent;
					if (lotCurrent != null)
					{
						if (lotCurrent.IsActive)
						{
							SetIsHighAutonomyLOD(true);
							return true;
						}
						if (!lotCurrent.IsWorldLot && lotCurrent == activeActor.LotCurrent)
						{
							SetIsHighAutonomyLOD(true);
							return true;
						}
						foreach (Situation situation in SituationComponent.Situations)
						{
							HostedSituation hostedSituation = situation as HostedSituation;
							if (hostedSituation != null && hostedSituation.Host.IsSelectable && hostedSituation.Guests.Contains(mActor) && hostedSituation.Started)
							{
								SetIsHighAutonomyLOD(true);
								return true;
							}
						}
						if (DaycareSituation.GetDaycareSituationForChild(mActor) != null)
						{
							SetIsHighAutonomyLOD(true);
							return true;
						}
						if (ResortManager.IsResortWorker(mActor))
						{
							SetIsHighAutonomyLOD(true);
							return true;
						}
					}
					// Room ids -1 and 0, or being outside, are the only cases where being on
					// screen counts by itself. A Sim inside a real room needs one of the earlier
					// reasons.
					if (mActor.RoomId == -1 || mActor.RoomId == 0 || mActor.IsOutside)
					{
						if (World.IsObjectOnScreen(mActor.ObjectId))
						{
							SetIsHighAutonomyLOD(true);
							return true;
						}
					}
				}
				SetIsHighAutonomyLOD(false);
				return false;
			}
		}

		/// <summary>
		/// Calls OnAutonomyLODChanged only when the value actually changes, so repeated reads of
		/// the getter do not notify the Sim again.
		/// </summary>
		public void SetIsHighAutonomyLOD(bool highLOD)
		{
			if (mbHighLOD != highLOD)
			{
				mbHighLOD = highLOD;
				mActor.OnAutonomyLODChanged(highLOD);
			}
		}

		public bool GetCachedHighLODValue
		{
			get
			{
				return mbHighLOD;
			}
		}

		/// <summary>
		/// Alias of IsSufficientlyOnScreenForHighLODSimulation, with the same 60-tick caching.
		/// </summary>
		public bool IsRunningHighLODSimulation
		{
			get
			{
				return IsSufficientlyOnScreenForHighLODSimulation;
			}
		}

		/// <summary>
		/// Leaves every reference null. OnLoadFixup creates any scorer, situation component or
		/// motives that are still missing.
		/// </summary>
		public Autonomy()
		{
		}

		public Autonomy(string name, Sim actor)
		{
			// The radius display is a global setting, so each new instance resets it.
			if (kShowLocalAutonomyRadius)
			{
				GameUtils.UpdateLocalAutonomyRadiusDisplay(MaxDistanceForLocalAutonomy);
			}
			else
			{
				GameUtils.UpdateLocalAutonomyRadiusDisplay(0f);
			}
			mName = name;
			mActor = actor;
			mInteractionScorer = new InteractionScorer(mName, mActor);
			mSituationComponent = new SituationComponent(mActor);
			// Motives receive the same scorer, so motive desires and interaction scoring share one
			// InteractionScorer.
			mMotives = new Motives(mActor, mInteractionScorer);
			mLastTime = SimClock.ElapsedTime(TimeUnit.Minutes);
			OverrideInteractionParameters = null;
		}

		/// <summary>
		/// Requires that autonomy is not disabled by the counter and that AutonomyRestrictions
		/// allows local autonomy for this Sim.
		/// </summary>
		public bool CanRunLocalAutonomy()
		{
			if (AutonomyDisabled)
			{
				return false;
			}
			return AutonomyRestrictions.IsLocalAutonomyEnabled(mActor);
		}

		/// <summary>
		/// Entry point for a normal autonomy tick. A low-LOD Sim is brought up to date with Update
		/// first, so motives, buffs and mood reflect the time passed before scoring. If that update
		/// destroys the Sim, the method clears the search type and stops.
		/// </summary>
		private bool RunAutonomy(bool addToQueue)
		{
			SetSearchType(AutonomySearchType.Autonomy);
			if (!IsRunningHighLODSimulation)
			{
				Update();
				if (mActor.HasBeenDestroyed)
				{
					ClearSearchType(AutonomySearchType.Autonomy);
					return false;
				}
			}
			bool result = RunAutonomy(CommodityKind.None, addToQueue);
			ClearSearchType(AutonomySearchType.Autonomy);
			return result;
		}

		/// <summary>
		/// Core decision step. It returns true when something was queued, the insane path fired, or
		/// the Sim was sent home, and false when the Sim is busy, the search was interrupted, or
		/// nothing was queued.
		/// </summary>
		private bool RunAutonomy(CommodityKind c, bool addToQueue)
		{
			bool metaAutonomy = true;
			// A busy queue blocks the search unless the inspection window is scoring or
			// OverrideCurrentInteraction is set. That override is consumed here and also turns
			// meta autonomy off for this run.
			if (mActor.InteractionQueue.GetHeadInteraction() != null && !IsRunningAutonomyForInspectionWindow)
			{
				if (!OverrideCurrentInteraction)
				{
					return false;
				}
				OverrideCurrentInteraction = false;
				metaAutonomy = false;
			}
			// Any leftover candidates are dropped before a fresh dedup table is taken.
			ClearScoring();
			mHasBeenScored = InteractionCheckTable.Allocate();
			AddDecisionSnapshot();
			// An insane Sim may act on a random passing interaction instead of a scored one. When
			// that path succeeds, the normal scoring is skipped.
			if (mActor.HasTrait(TraitNames.Insane) && TestInsaneAutonomy(c, addToQueue))
			{
				return true;
			}
			// Socials are scored only while the Sim is in a conversation and local autonomy runs.
			if (mActor.Conversation != null && ShouldRunLocalAutonomy)
			{
				mActor.SocialComponent.ScoreSocialsOnSims();
			}
			bool considerExitingConversation = false;
			if (mActor.Conversation != null)
			{
				string balloonKey = null;
				considerExitingConversation = mActor.ShouldConsiderExitingConversation(ref balloonKey);
				if (considerExitingConversation && balloonKey != null)
				{
					ThoughtBalloonManager.BalloonData balloonData = ThoughtBalloonManager.GetBalloonData(balloonKey, mActor);
					balloonData.mPriority = ThoughtBalloonPriority.High;
					balloonData.Duration = ThoughtBalloonDuration.Medium;
					balloonData.mCoolDown = ThoughtBalloonCooldown.Medium;
					mActor.ThoughtBalloonManager.ShowBalloon(balloonData);
				}
				// Without local autonomy no socials were scored, so leaving the conversation is
				// always considered and object scoring goes ahead.
				if (!ShouldRunLocalAutonomy)
				{
					considerExitingConversation = true;
				}
			}
			// A Sim staying in its conversation skips object scoring, so only the socials scored
			// above compete. Any interruption or destruction reported by the meta pass drops all
			// scores.
			if ((mActor.Conversation == null || considerExitingConversation) && ScoreInteractionsOnObjects(c, metaAutonomy) != YieldResult.Continue)
			{
				ClearScoring();
				return false;
			}
			InteractionInstance bestInteraction = AssignProbabilitiesAndChooseInteraction();
			// A sim finding nothing to do in a conversation in which no one has spoken for a while leaves it.
			if (bestInteraction == null && mActor.IsConversationSilent)
			{
				mActor.SocialComponent.LeaveConversation();
			}
			bool result = false;
			if (addToQueue)
			{
				result = ConsiderPerformingAutonomousAction(bestInteraction);
			}
			ClearScoring();
			// An NPC that chose nothing while on a lot, has no service role, is not selectable,
			// and is not in a situation that rules out meta autonomy is sent home instead.
			if (!mActor.HasBeenDestroyed && addToQueue && bestInteraction == null && mActor.LotCurrent != null && mActor.Service == null && !mActor.IsSelectable && !mActor.IsSimInSituationWhichRulesOutMetaAutonomy)
			{
				Sim.MakeSimGoHome(mActor, false);
				return true;
			}
			return result;
		}

		/// <summary>
		/// Adds a pick-up candidate for each of the Sim's toddler-or-younger children who is
		/// outside at home, standing, and not held by any routing reference. It runs only for a Sim
		/// who is at home, indoors, and not running local autonomy.
		/// </summary>
		private void ConsiderBringingToddlersInside()
		{
			if (!mActor.IsAtHome || mActor.IsOutside || ShouldRunLocalAutonomy)
			{
				return;
			}
			foreach (Genealogy child in mActor.SimDescription.Genealogy.Children)
			{
				if (child.SimDescription == null || child.SimDescription.CreatedSim == null || !child.SimDescription.ToddlerOrBelow)
				{
					continue;
				}
				Sim toddler = child.SimDescription.CreatedSim;
				if (toddler != null && toddler.IsAtHome && toddler.IsOutside && (toddler.RoutingReferenceList == null || toddler.RoutingReferenceList.Count == 0) && toddler.Posture is Sim.StandingPosture)
				{
					CalculateScoreAndAddToCandidates(new InteractionObjectPair(Sims3.Gameplay.ActorSystems.Children.PickUpChildOutside.Singleton, toddler));
				}
			}
		}

		/// <summary>
		/// Same rule as for toddlers, applied to puppies and kittens of the Sim's household.
		/// </summary>
		private void ConsiderBringingPetsInside()
		{
			if (!mActor.IsAtHome || mActor.IsOutside || ShouldRunLocalAutonomy)
			{
				return;
			}
			foreach (Sim pet in mActor.Household.Pets)
			{
				if (pet != null && (pet.SimDescription.IsPuppy || pet.SimDescription.IsKitten) && pet.IsAtHome && pet.IsOutside && pet.Posture is Sim.StandingPosture && (pet.RoutingReferenceList == null || pet.RoutingReferenceList.Count == 0))
				{
					CalculateScoreAndAddToCandidates(new InteractionObjectPair(Sim.BringPuppyOrKittenInside.Singleton, pet));
				}
			}
		}

		/// <summary>
		/// Tries up to TraitTuning.InsaneTraitChancesToTestRandomInteraction random pairs from the
		/// lot map and the inventory map. The first pair that passes its test is used without any
		/// scoring. It returns true on a pass even when addToQueue is false.
		/// </summary>
		private bool TestInsaneAutonomy(CommodityKind c, bool addToQueue)
		{
			// Only an idle Sim with no debuff, no conversation and local autonomy running takes
			// this path.
			if (mActor.Conversation != null || mActor.BuffManager.HasDebuff() || !mActor.InteractionQueue.IsInteractionQueueEmpty() || !ShouldRunLocalAutonomy)
			{
				return false;
			}
			List<InteractionObjectPair> candidates = new List<InteractionObjectPair>();
			Lot lot = mActor.LotCurrent;
			if (mOverriddenLocalAutonomyLot != null)
			{
				lot = mOverriddenLocalAutonomyLot;
			}
			if (lot != null)
			{
				foreach (List<InteractionObjectPair> interactions in lot.Map.Interactions)
				{
					candidates.AddRange(interactions);
				}
			}
			foreach (List<InteractionObjectPair> interactions in mActor.Inventory.CommodityInteractionMap.Interactions)
			{
				candidates.AddRange(interactions);
			}
			int attempts = 0;
			mUseCachedValues = true;
			try
			{
				CacheValuesToOptimizeTestFunctions(mActor);
				// Each attempt removes its pick from the candidates, so no pair is tried twice.
				while (attempts < TraitTuning.InsaneTraitChancesToTestRandomInteraction && candidates.Count > 0)
				{
					InteractionObjectPair iop = RandomUtil.GetRandomObjectFromList(candidates);
					InteractionInstanceParameters parameters = new InteractionInstanceParameters(iop, mActor, new InteractionPriority(InteractionPriorityLevel.Autonomous), true, true);
					GreyedOutTooltipCallback greyedOutTooltipCallback = null;
					try
					{
						if (IUtil.IsPass(iop.InteractionDefinition.Test(ref parameters, ref greyedOutTooltipCallback)))
						{
							if (addToQueue)
							{
								ConsiderPerformingAutonomousAction(iop.InteractionDefinition.CreateInstanceFromParameters(ref parameters));
							}
							return true;
						}
					}
					catch (ResetException)
					{
						throw;
					}
					catch (Exception)
					{
						lot.Map.RemoveInteractionForObject(iop);
						mActor.Inventory.CommodityInteractionMap.RemoveInteractionForObject(iop);
					}
					attempts++;
					candidates.Remove(iop);
				}
			}
			finally
			{
				mUseCachedValues = false;
			}
			return false;
		}

		/// <summary>
		/// Empties the candidate pool and returns the dedup table to the pool. Every search calls
		/// it before starting and after choosing.
		/// </summary>
		private void ClearScoring()
		{
			mBestScores.Clear();
			if (mHasBeenScored != null)
			{
				InteractionCheckTable.Free(mHasBeenScored);
				mHasBeenScored = null;
			}
		}

		/// <summary>
		/// Like ClearScoring, but asks BestScores to drop its references instead of clearing it. It
		/// is used when objects on a lot are being cleared.
		/// </summary>
		private void RemoveReferences()
		{
			mBestScores.RemoveReferences();
			if (mHasBeenScored != null)
			{
				InteractionCheckTable.Free(mHasBeenScored);
				mHasBeenScored = null;
			}
		}

		/// <summary>
		/// With CommodityKind.None, every commodity the Sim currently wants is scored. Otherwise
		/// only the interactions listed for c are scored.
		/// </summary>
		private void ScoreInteractions(CommodityInteractionMap commodityInteractionMap, CommodityKind c)
		{
			if (commodityInteractionMap == null)
			{
				return;
			}
			if (c == CommodityKind.None)
			{
				ScoreInteractions(commodityInteractionMap);
				return;
			}
			ScoreInteractionsForCommodity(commodityInteractionMap, c);
		}

		/// <summary>
		/// The same commodity can be reached from both loops. The dedup table keeps a pair from
		/// being scored twice.
		/// </summary>
		private void ScoreInteractions(CommodityInteractionMap commodityInteractionMap)
		{
			if (commodityInteractionMap == null)
			{
				return;
			}
			foreach (KeyValuePair<int, float> useValue in mInteractionScorer.UseValues)
			{
				if (useValue.Value > 0f)
				{
					ScoreInteractionsForCommodity(commodityInteractionMap, (CommodityKind)useValue.Key);
				}
			}
			// A desire is scored while its value is below its MaxY. Energy is also scored above
			// MaxY at bedtime when ConsiderSleepingEvenWhenNotSleepy allows it.
			foreach (Desire desire in mInteractionScorer.mDesires)
			{
				float desireValue = mInteractionScorer.GetDesireValue(desire);
				if (desireValue < desire.MaxY)
				{
					ScoreInteractionsForCommodity(commodityInteractionMap, desire.Commodity);
				}
				else if (desire.Commodity == CommodityKind.Energy && ConsiderSleepingEvenWhenNotSleepy())
				{
					ScoreInteractionsForCommodity(commodityInteractionMap, desire.Commodity);
				}
			}
		}

		/// <summary>
		/// True only during the Sim's bed time and at or below the energy threshold. With the
		/// default of -60, an energy of -70 qualifies and -50 does not.
		/// </summary>
		public bool ConsiderSleepingEvenWhenNotSleepy()
		{
			if (mActor.IsTimeForBed)
			{
				float energy = Commodities.GetValue(mActor, CommodityKind.Energy);
				return energy <= kEnergyThresholdBelowWhichTheyWantToSleepWhenSleepyDuringTheirBedTime;
			}
			return false;
		}

		private void ScoreInteractionsForCommodity(CommodityInteractionMap commodityInteractionMap, CommodityKind c)
		{
			List<InteractionObjectPair> interactions = commodityInteractionMap.InteractionsForCommodity(c);
			if (interactions == null)
			{
				return;
			}
			int index = 0;
			// The index advances only after a successful score. On an exception the pair is
			// removed from the map and the same index is read again, so the loop moves on only
			// once the list has shrunk.
			while (index < interactions.Count)
			{
				InteractionObjectPair iop = interactions[index];
				try
				{
					CalculateScoreAndAddToCandidates(iop);
					index++;
				}
				catch (ResetException)
				{
					throw;
				}
				catch (Exception)
				{
					commodityInteractionMap.RemoveInteractionForObject(iop);
				}
			}
		}

		/// <summary>
		/// Picks from the pool using Randomness, or zero randomness when distance is prioritized.
		/// The candidate's score becomes the priority value of the new instance. Returns null when
		/// the pool has nothing to choose.
		/// </summary>
		public InteractionInstance AssignProbabilitiesAndChooseInteraction()
		{
			DecisionSnapshot snapshot = null;
			float randomness = Randomness;
			if (mPrioritizeDistance)
			{
				randomness = 0f;
			}
			InteractionCandidate candidate = mBestScores.ChooseInteraction(randomness, snapshot);
			if (candidate == null)
			{
				return null;
			}
			InteractionInstanceParameters creationParams;
			GetCreationParameters(candidate.InteractionObjectPair, candidate.InteractionScore, out creationParams, InteractionPriorityLevel.Autonomous);
			return candidate.CreateInstance(ref creationParams);
		}

		/// <summary>
		/// Allocates the dedup table on demand, so the method also works outside a search that
		/// prepared one. A pair that was already scored is ignored.
		/// </summary>
		public void CalculateScoreAndAddToCandidates(InteractionObjectPair iop)
		{
			if (mHasBeenScored == null)
			{
				mHasBeenScored = InteractionCheckTable.Allocate();
			}
			if (mHasBeenScored.TryAdd(iop))
			{
				float score = CalculateScore(iop);
				mBestScores.Add(iop, score);
			}
		}

		/// <summary>
		/// Adds the values of situation and lot checks that apply to this actor and target. It
		/// returns 0 when the tradeoff satisfies one of the actor's service motives.
		/// </summary>
		public float ComputeCheckScore(List<CheckWhat> interactionChecks, ScoreDebugInfo tradeoffScore, Tradeoff tradeoff, Sim actor, IGameObject target)
		{
			if (actor.Service != null)
			{
				foreach (CommodityKind serviceMotive in actor.Service.ServiceMotives)
				{
					if (tradeoff.SatisfiesCommodity(serviceMotive))
					{
						return 0f;
					}
				}
			}
			float score = 0f;
			foreach (Situation situation in actor.Autonomy.SituationComponent.Situations)
			{
				// Each situation is walked together with its chain of Child situations. Each level
				// can hold per-actor checks grouped by check type.
				for (Situation current = situation; current != null; current = current.Child)
				{
					Hashtable checksByType = current.Checks[actor] as Hashtable;
					if (checksByType == null)
					{
						continue;
					}
					foreach (CheckWhat checkWhat in interactionChecks)
					{
						ArrayList checks = checksByType[checkWhat.mType] as ArrayList;
						if (checks == null)
						{
							continue;
						}
						foreach (Check check in checks)
						{
							// A check counts when it passes its test and its threshold does not
							// exceed the requested threshold. A request at 0.5 accepts checks at
							// 0.5 or lower.
							if (check.Test(actor, target) && checkWhat.mThreshold - check.mThreshold >= 0f)
							{
								CommodityChange change = check.CommodityChange;
								score += actor.Autonomy.InteractionScorer.HowMuchCommodityChangeIsValued(change.Commodity, change.GetActualChange(), TradeoffSide.kOutput, change);
							}
						}
					}
				}
			}
			// Lot checks are tested first and then matched against every requested type, so one
			// lot check can add once per matching request.
			if (actor.LotCurrent != null)
			{
				foreach (Check check in actor.LotCurrent.Checks)
				{
					if (!check.Test(actor, target))
					{
						continue;
					}
					foreach (CheckWhat checkWhat in interactionChecks)
					{
						if (checkWhat.mType == check.mType && checkWhat.mThreshold - check.mThreshold >= 0f)
						{
							CommodityChange change = check.CommodityChange;
							score += actor.Autonomy.InteractionScorer.HowMuchCommodityChangeIsValued(change.Commodity, change.GetActualChange(), TradeoffSide.kOutput, change);
						}
					}
				}
			}
			return score;
		}

		/// <summary>
		/// Delegates to the pair's TestAndCalculateScore with the current search type and flags.
		/// </summary>
		public float CalculateScore(InteractionObjectPair iop)
		{
			return iop.TestAndCalculateScore(this, CurrentSearchType, GetInteractionFlagsForCurrentSearch());
		}

		public float CalculateScore(InteractionObjectPair iop, AutonomySearchType autonomySearchType, InteractionFlags flags)
		{
			return iop.TestAndCalculateScore(this, autonomySearchType, flags);
		}

		/// <summary>
		/// Scores one social for this actor and its target Sim. It starts from
		/// SocialComponent.SocialScore and then applies holiday, buff, trait, posture, relationship
		/// and date multipliers. Some blocking cases return a fixed value early.
		/// </summary>
		public float CalculateScoreForSocial(SocialInteractionA.Definition social, InteractionObjectPair iop)
		{
			SocialInteractionA.Definition definition = iop.InteractionDefinition as SocialInteractionA.Definition;
			// An initial greeting that fails its own test scores 0 before any other work is done.
			if (definition.IsInitialGreeting)
			{
				InteractionInstanceParameters parameters = new InteractionInstanceParameters(iop, mActor, new InteractionPriority(InteractionPriorityLevel.Autonomous), true, true);
				GreyedOutTooltipCallback greyedOutTooltipCallback = null;
				if (!IUtil.IsPass(iop.InteractionDefinition.Test(ref parameters, ref greyedOutTooltipCallback)))
				{
					return 0f;
				}
			}
			Sim target = iop.Target as Sim;
			Relationship relationship = Relationship.Get(mActor, target, false);
			bool targetIsPet = target.IsPet;
			float score = Actor.SocialComponent.SocialScore(target, relationship, social.ActionKey, social.Topic);
			ActionData actionData = ActionData.Get(social.ActionKey);
			if ((actionData.IntendedCommodityString == CommodityTypes.Friendly || actionData.IntendedCommodityString == CommodityTypes.Funny) && targetIsPet && target.TraitManager.HasElement(TraitNames.BelovedPet))
			{
				score *= TraitTuning.BelovedPetAdvertisingMultiplier;
			}
			HolidayManager holidayManager = HolidayManager.Instance;
			if (actionData.IntendedCommodityString == CommodityTypes.Friendly)
			{
				if (mActor.BuffManager.HasElement(BuffNames.FeelingFestive))
				{
					score *= HolidayManager.kFeelingFestiveAdvMultiplier;
				}
				if (holidayManager != null && holidayManager.IsWinterHoliday)
				{
					score *= HolidayManager.kWinterHolidayAdvMultiplier;
				}
			}
			if (actionData.IntendedCommodityString == CommodityTypes.Amorous)
			{
				if (holidayManager != null && holidayManager.IsSpringHoliday)
				{
					score *= HolidayManager.kSpringHolidayAdvMultiplier;
				}
				if (Actor.BuffManager.HasElement(BuffNames.LoinsBurning))
				{
					score *= kLoinsBurningAdvMultiplier;
				}
				if (Actor.BuffManager.HasElement(BuffNames.LoinsFreezing))
				{
					score *= kLoinsFreezingAdvMultiplier;
				}
			}
			// Each coloured feeling buff multiplies the score only when the social's intended
			// commodity matches the buff's bias commodity.
			if (mActor.BuffManager.HasElement(BuffNames.FeelingGreen))
			{
				BuffFeelingGreen.BuffInstanceFeelingGreen feelingGreen = mActor.BuffManager.GetElement(BuffNames.FeelingGreen) as BuffFeelingGreen.BuffInstanceFeelingGreen;
				if (feelingGreen != null && actionData.IntendedCommodityString == feelingGreen.GetBiasCommodityType())
				{
					score *= feelingGreen.GetSocialMultiplier();
				}
			}
			if (mActor.BuffManager.HasElement(BuffNames.FeelingPink))
			{
				BuffFeelingPink.BuffInstanceFeelingPink feelingPink = mActor.BuffManager.GetElement(BuffNames.FeelingPink) as BuffFeelingPink.BuffInstanceFeelingPink;
				if (feelingPink != null && actionData.IntendedCommodityString == feelingPink.GetBiasCommodityType())
				{
					score *= feelingPink.GetSocialMultiplier();
				}
			}
			if (mActor.BuffManager.HasElement(BuffNames.FeelingRed))
			{
				BuffFeelingRed.BuffInstanceFeelingRed feelingRed = mActor.BuffManager.GetElement(BuffNames.FeelingRed) as BuffFeelingRed.BuffInstanceFeelingRed;
				if (feelingRed != null && actionData.IntendedCommodityString == feelingRed.GetBiasCommodityType())
				{
					score *= feelingRed.GetSocialMultiplier();
				}
			}
			if (mActor.BuffManager.HasElement(BuffNames.FeelingYellow))
			{
				BuffFeelingYellow.BuffInstanceFeelingYellow feelingYellow = mActor.BuffManager.GetElement(BuffNames.FeelingYellow) as BuffFeelingYellow.BuffInstanceFeelingYellow;
				if (feelingYellow != null && actionData.IntendedCommodityString == feelingYellow.GetBiasCommodityType())
				{
					score *= feelingYellow.GetSocialMultiplier();
				}
			}
			// A horse in a box stall may only do stall-allowed socials, unless it has a lonely or
			// desolate pet buff. A horse target in a stall only accepts stall-allowed socials.
			if (mActor.IsHorse && mActor.Posture is IInBoxStallPosture && !mActor.BuffManager.HasAnyElement(new BuffNames[] { BuffNames.LonelyPet, BuffNames.DesolatePet }) && !(social is IBoxStallAllowedInteractionDefinition))
			{
				return 0f;
			}
			if (target.IsHorse && target.Posture is IInBoxStallPosture && !(social is IBoxStallAllowedInteractionDefinition))
			{
				return 0f;
			}
			// A social involving a mounted Sim returns the dismount tunable itself, not a product,
			// unless it is Friendly and allows carrying a child. The actor riding the target is
			// the exception to the first condition.
			if (((mActor.IsInRidingPosture && !mActor.IsRiding(target)) || target.IsInRidingPosture) && (actionData.IntendedCommodityString != CommodityTypes.Friendly || !actionData.AllowCarryChild))
			{
				return kSocialThatWillCauseDismountMultiplier;
			}
			if (target.IsInBeingRiddenPosture && target.Posture.Container == Actor && !actionData.SocialCanBeDoneToMounedHorse)
			{
				return kSocialThatWillCauseDismountMultiplier;
			}
			TraitManager traitManager = Actor.TraitManager;
			// A FamilyOriented actor favours targets in its own household or close enough in
			// genealogy to rule out romance.
			if (traitManager.HasElement(TraitNames.FamilyOriented) && target != null && (target.Household.Contains(Actor.SimDescription) || target.Genealogy.IsSufficientlyRelatedToRuleOutRomance(mActor.Genealogy)))
			{
				score *= TraitTuning.FamilyOrientedTraitAdvertisingMultiplier;
			}
			if (traitManager.HasElement(TraitNames.IndependentPet))
			{
				score *= TraitTuning.IndependentPetTraitSocialAdvertisingMultiplier;
			}
			// Holds the favourite human, so the ShyPet and LoyalPet branches look it up at most
			// once.
			Sim favoriteSim = null;
			if (traitManager.HasElement(TraitNames.ShyPet))
			{
				if (targetIsPet)
				{
					score *= TraitTuning.ShyPetTraitSocialAdvertisingMultiplier;
				}
				else
				{
					favoriteSim = Relationship.GetBFFOrSimWithHighestLikingForPet(Actor);
					if (favoriteSim == target)
					{
						score *= TraitTuning.ShyPetTraitSocialAdvertisingMultiplierForFavoriteHuman;
					}
				}
			}
			if (!targetIsPet && Actor.IsADogSpecies && traitManager.HasElement(TraitNames.LoyalPet))
			{
				if (favoriteSim == null)
				{
					favoriteSim = Relationship.GetBFFOrSimWithHighestLikingForPet(Actor);
				}
				if (favoriteSim == target)
				{
					score *= TraitTuning.LoyalDogTraitAdvertisingMultiplierForFavoriteSim;
				}
			}
			if (mActor.IsHorse && target.IsHuman && WildHorses.IsWildHorse(mActor))
			{
				score *= WildHorses.GetWildHorseSocialMultiplier(mActor, target);
			}
			// Action keys are compared as exact strings, and at most one of these four modifiers
			// applies.
			if (social.ActionKey == "Feed Treat")
			{
				score *= CalculateScoreModifierForFeedTreatSocial(Actor, target);
			}
			else if (social.ActionKey == "Pet Groom")
			{
				score *= CalculateScoreModifierForPetGroomSocial(Actor, target);
			}
			else if (social.ActionKey == "Mark Sim")
			{
				score *= CalculateScoreModifierForMarkSimSocial(Actor, target);
			}
			else if (social.ActionKey == "Nuzzle")
			{
				score *= CalculateScoreModifierForNuzzleSocial(Actor, target);
			}
			// A scoring function applies here only when it is not limited to one commodity.
			if (iop.Tuning.ScoringFunction != null && iop.Tuning.ScoringFunctionOnlyAppliesToSpecificCommodity == CommodityKind.None)
			{
				score *= iop.Tuning.ScoringFunction(mActor, iop);
			}
			if (iop.InteractionDefinition is SeatedSocialInteractionA)
			{
				score *= kPreferSeatedSocialsMultiplier;
			}
			if (social.ActionKey == "Tell About Betrayers Other Relationship" && SocialTest.CanActorTellTargetAboutTargetsIgnoranceOfBetrayal(mActor, target))
			{
				score *= RomanceVisibilityState.kSocialMultiplierToTellAboutBetrayersOtherRelationship;
			}
			// Romantic boosts need an existing relationship. They stack for active romance
			// visibility, a shared romantic date, both Sims having the anniversary buff, and
			// attraction.
			if (relationship != null && actionData.IsRomantic)
			{
				RomanceVisibilityState romanceVisibilityState = relationship.RomanceVisibilityState;
				if (romanceVisibilityState != null && romanceVisibilityState.IsActive)
				{
					score *= RomanceVisibilityState.kIncreasedRomanticSocialMultiplier;
				}
				Sims3.Gameplay.Situations.GroupingSituation groupingSituation = mActor.GetSituationOfType<Sims3.Gameplay.Situations.GroupingSituation>();
				if (groupingSituation != null && groupingSituation.RomanticGrouping && groupingSituation.AreBothSimsInDate(mActor, target))
				{
					score *= Sims3.Gameplay.Situations.GroupingSituation.kDateRomanticSocialMultiplier;
				}
				if (mActor.BuffManager.HasElement(BuffNames.AnniversaryTime) && target.BuffManager.HasElement(BuffNames.AnniversaryTime))
				{
					score *= WeddingAnniversary.kWeddingAnniversaryRomanticSocialMultiplier;
				}
				if (relationship.AreAttracted)
				{
					score *= Relationship.kAttractedRomanticSocialChanceMultiplier;
				}
			}
			return score;
		}

		/// <summary>
		/// Interpolates the pet's hunger between the motive range and the score range. The pet is
		/// the actor when the actor is a pet, and the target otherwise.
		/// </summary>
		private float CalculateScoreModifierForFeedTreatSocial(Sim actor, Sim target)
		{
			Sim pet = actor.IsPet ? actor : target;
			float hunger = pet.Motives.GetValue(CommodityKind.Hunger);
			return MathHelpers.LinearInterpolate(SocialCallback.kFeedTreatSocialMultiplierMotiveRange[0], SocialCallback.kFeedTreatSocialMultiplierMotiveRange[1], SocialCallback.kFeedTreatSocialMultiplierScoreRange[0], SocialCallback.kFeedTreatSocialMultiplierScoreRange[1], hunger);
		}

		/// <summary>
		/// Adult-or-older targets are scored on hygiene, younger ones on social. Two cats whose
		/// relationship matches kCatMateLongTermRelationship get an extra multiplier.
		/// </summary>
		private float CalculateScoreModifierForPetGroomSocial(Sim actor, Sim target)
		{
			float multiplier = 1f;
			if (target.SimDescription.AdultOrAbove)
			{
				float hygiene = target.Motives.GetValue(CommodityKind.Hygiene);
				multiplier = MathHelpers.LinearInterpolate(PetSocialTunables.kPetGroomSocialMultiplierMotiveRangeHygiene[0], PetSocialTunables.kPetGroomSocialMultiplierMotiveRangeHygiene[1], PetSocialTunables.kPetGroomSocialMultiplierScoreRangeHygiene[0], PetSocialTunables.kPetGroomSocialMultiplierScoreRangeHygiene[1], hygiene);
			}
			else
			{
				float social = target.Motives.GetValue(CommodityKind.Social);
				multiplier = MathHelpers.LinearInterpolate(PetSocialTunables.kPetGroomSocialMultiplierMotiveRangeSocial[0], PetSocialTunables.kPetGroomSocialMultiplierMotiveRangeSocial[1], PetSocialTunables.kPetGroomSocialMultiplierScoreRangeSocial[0], PetSocialTunables.kPetGroomSocialMultiplierScoreRangeSocial[1], social);
			}
			if (actor.IsCat && target.IsCat)
			{
				Relationship relationship = Relationship.Get(actor, target, false);
				if (relationship != null && relationship.LTR.CurrentLTR == kCatMateLongTermRelationship)
				{
					multiplier *= PetSocialTunables.kPetGroomCatMateScoringMultiplier;
				}
			}
			return multiplier;
		}

		/// <summary>
		/// Returns 1 unless both Sims are cats with the kCatMateLongTermRelationship relationship.
		/// </summary>
		private float CalculateScoreModifierForNuzzleSocial(Sim actor, Sim target)
		{
			float multiplier = 1f;
			if (actor.IsCat && target.IsCat)
			{
				Relationship relationship = Relationship.Get(actor, target, false);
				if (relationship != null && relationship.LTR.CurrentLTR == kCatMateLongTermRelationship)
				{
					multiplier *= PetSocialTunables.kNuzzleCatMateScoringMultiplier;
				}
			}
			return multiplier;
		}

		/// <summary>
		/// Only the pet's BFF gets the special multiplier. Every other target gets 1.
		/// </summary>
		private float CalculateScoreModifierForMarkSimSocial(Sim actor, Sim target)
		{
			if (Relationship.GetBFFForPet(actor) == target)
			{
				return PetSocialTunables.kMarkSimSocialMultiplierForBFF;
			}
			return 1f;
		}

		public float CalculateScoreForObjectInteraction(InteractionObjectPair iop)
		{
			ScoreDebugInfo tradeoffScore;
			return CalculateScoreForObjectInteraction(iop, out tradeoffScore);
		}

		/// <summary>
		/// Scores an object interaction. The tradeoff score is multiplied by a factor built from
		/// traits, party, group, service, posture, weather, snubs and room access, check values are
		/// added, and the interaction modifier and in-use multiplier scale the total. Returns 0
		/// when the pair has no tradeoff.
		/// </summary>
		public float CalculateScoreForObjectInteraction(InteractionObjectPair iop, out ScoreDebugInfo tradeoffScore)
		{
			tradeoffScore = null;
			Tradeoff tradeoff = iop.Tradeoff;
			if (tradeoff == null)
			{
				AddSnapshotScore(iop, "[No tradeoff] " + iop.InteractionDefinition.ToString(), iop.Target.ToString());
				return 0f;
			}
			// The scoring function's result goes to GetScore together with the commodity it is
			// limited to. When it is not limited, it is also multiplied into the general
			// multiplier further down.
			float scoringFunctionMultiplier = 1f;
			if (iop.Tuning.ScoringFunction != null)
			{
				scoringFunctionMultiplier = iop.Tuning.ScoringFunction(mActor, iop);
			}
			CommodityKind metaAdCommodity = CommodityKind.None;
			float metaAdScore = 0f;
			IMetaInteractionDefinition metaInteractionDefinition = iop.InteractionDefinition as IMetaInteractionDefinition;
			if (metaInteractionDefinition != null)
			{
				metaAdScore = metaInteractionDefinition.MetaAdScore(mActor, iop.Target, mInteractionScorer, ref metaAdCommodity);
			}
			// In a grouping situation the group's leader is passed to GetScore in place of this
			// Sim, while this Sim's scorer is still used.
			Sim scoringSim = null;
			if (ActorsGroupSituation != null)
			{
				scoringSim = ActorsGroupSituation.Leader;
			}
			if (scoringSim == null)
			{
				scoringSim = mActor;
			}
			float score = tradeoff.GetScore(scoringSim, mInteractionScorer, iop.Target, iop, metaAdScore, out tradeoffScore, scoringFunctionMultiplier, iop.Tuning.ScoringFunctionOnlyAppliesToSpecificCommodity);
			// The first factors add to or subtract from 1, and the later ones multiply. For
			// example, LovesTheOutdoors with a bonus of 0.5 gives 1.5 before the blocking score
			// and the later factors scale it.
			float multiplier = 1f;
			IGameObject target = iop.Target;
			Sim targetSim = iop.Target as Sim;
			bool targetIsOutside = target.IsOutside;
			if (targetIsOutside)
			{
				if (mActor.TraitManager.HasElement(TraitNames.HatesOutdoors))
				{
					multiplier -= TraitTuning.HatesOutdoorsTraitAdvertisingMultiplier;
				}
				else if (mActor.TraitManager.HasElement(TraitNames.LovesTheOutdoors))
				{
					multiplier += TraitTuning.LovesOutdoorsTraitAdvertisingMultiplier;
				}
			}
			if (mActor.IsADogSpecies && mActor.TraitManager.HasElement(TraitNames.LoyalPet) && Actor != targetSim)
			{
				Sim favoriteSim = Relationship.GetBFFOrSimWithHighestLikingForPet(mActor);
				if (favoriteSim != null)
				{
					if (targetSim == favoriteSim)
					{
						multiplier *= TraitTuning.LoyalDogTraitAdvertisingMultiplierForFavoriteSim;
					}
					else if (favoriteSim.LotCurrent == Actor.LotCurrent && favoriteSim.RoomId == target.RoomId)
					{
						multiplier *= TraitTuning.LoyalDogTraitAdvertisingMultiplier;
					}
				}
			}
			// A Loner gains when the target shares a room with its bed and loses for each other
			// Sim in the actor's room on the target's lot. With a per-Sim value of 0.2, a cap of
			// 0.5 and three Sims, it loses min(0.6, 0.5), which is 0.5. The result is clamped at
			// 0.
			if (mActor.TraitManager.HasElement(TraitNames.Loner))
			{
				if (mActor.Bed != null && mActor.Bed.LotCurrent == target.LotCurrent && mActor.Bed.RoomId == target.RoomId)
				{
					multiplier += TraitTuning.LonerTraitAdvertisingMultiplier;
				}
				int numSimsInRoom = 0;
				if (target.LotCurrent != null)
				{
					foreach (Sim sim in iop.Target.LotCurrent.GetAllActors())
					{
						if (sim != mActor && sim.RoomId == mActor.RoomId)
						{
							numSimsInRoom++;
						}
					}
				}
				multiplier -= Math.Min(numSimsInRoom * TraitTuning.LonerTraitAdvertisingMultiplierForSims, TraitTuning.LonerTraitAdvertisingMultiplierForSimsMax);
				multiplier = Math.Max(0f, multiplier);
			}
			if (IsGuestAtAParty)
			{
				Party party = Party.GetPartyIAmGuestAt(mActor);
				if (party != null)
				{
					Sim host = party.Host;
					if (mActor.LotCurrent == host.LotCurrent && target.RoomId == host.RoomId)
					{
						multiplier += Party.ScoringMultiplierForNearHostAtParty;
					}
				}
			}
			if (ActorsGroupSituation != null && (tradeoff.SatisfiesCommodity(CommodityKind.Fun) || tradeoff.SatisfiesCommodity(CommodityKind.Social)))
			{
				multiplier += Sims3.Gameplay.Situations.GroupingSituation.kScoringMulitplierForGroup;
			}
			// A teen gets the BFF bonus once, as soon as any user of the target is a BFF.
			if (mActor.SimDescription.Teen && (iop.Target as GameObject).ActorsUsingMe.Count > 0)
			{
				foreach (IActor user in (target as GameObject).ActorsUsingMe)
				{
					Relationship relationship = Relationship.Get(user as Sim, mActor, false);
					if (relationship != null && (relationship.LTR.LTRInteractionBits & LongTermRelationship.InteractionBits.BFF) != 0)
					{
						multiplier += SocialComponent.BFFAutonomyMultiplier;
						break;
					}
				}
			}
			// Service roles adjust the raw score rather than the multiplier, so the multiplier
			// computed later still scales these changes.
			if (mActor.Service != null)
			{
				if (mActor.Service.ServiceType == ServiceType.Babysitter)
				{
					GameObject targetObject = target as GameObject;
					if (targetObject.ActorsUsingMe.Count > 0)
					{
						foreach (IActor user in targetObject.ActorsUsingMe)
						{
							Sim userSim = user as Sim;
							if (userSim != null && userSim.Service == null && userSim.SimDescription.ChildOrBelow && score != 0f)
							{
								// The multiplier applies once per child user, so two child users
								// apply it twice. A score of 0 stays 0.
								score *= Babysitter.UseObjectInSameRoomAsChildMultiplier;
							}
						}
					}
					// Adds the base score for each child of the lot's household who is in the
					// target's room while the babysitter is elsewhere. Look-after-baby
					// interactions are excluded.
					Household household = mActor.LotCurrent.Household;
					if (household != null && !iop.Tradeoff.SatisfiesCommodity(CommodityKind.LookAfterBabyOrToddler))
					{
						foreach (Sim sim in household.Sims)
						{
							if (mActor.RoomId != sim.RoomId && sim.SimDescription.ChildOrBelow && sim.RoomId == target.RoomId && score != 0f)
							{
								score += Babysitter.UseObjectInSameRoomAsChildBaseScore;
							}
						}
					}
				}
				else if (mActor.Service.ServiceType == ServiceType.Butler && !(target is IBed))
				{
					int roomId = iop.Target.RoomId;
					Household household = mActor.LotCurrent.Household;
					if (household != null)
					{
						foreach (Sim sim in household.Sims)
						{
							if (sim.IsSleeping && sim.RoomId == roomId)
							{
								score *= Butler.UseObjectInSameRoomAsSleeperMultiplier;
							}
						}
					}
				}
			}
			if (iop.Tuning.ScoringFunction != null && iop.Tuning.ScoringFunctionOnlyAppliesToSpecificCommodity == CommodityKind.None)
			{
				multiplier *= scoringFunctionMultiplier;
			}
			if (target != null)
			{
				multiplier *= target.GetBlockingScore();
			}
			if (target.IsInPublicResidentialRoom && (target.LotCurrent != mActor.LotCurrent || !mActor.IsInPublicResidentialRoom))
			{
				multiplier *= AutonomyPublicAreaPenaltyMultiplier;
			}
			// Every posture in the chain, the current one first and then each PreviousPosture,
			// contributes its own multiplier.
			for (Posture posture = mActor.Posture; posture != null; posture = posture.PreviousPosture)
			{
				multiplier *= posture.GetAutonomyScoreMultiplierForInteraction(mActor, target, iop.Tuning.PosturePreconditions);
			}
			if (targetIsOutside && mActor.SimDescription.IsVampire && !SimClock.IsNightTime())
			{
				multiplier *= kVampireDaylightOutdoorMultiplier;
			}
			// A Sim in a box stall cannot be the target unless the interaction is stall-allowed,
			// or the Sim is targeting itself during a BuffAutoSolve search.
			if (targetSim != null && targetSim.Posture is IInBoxStallPosture && !(iop.InteractionDefinition is IBoxStallAllowedInteractionDefinition) && (mActor != targetSim || mCurrentSearchType != AutonomySearchType.BuffAutoSolve))
			{
				return 0f;
			}
			// Each snub target within the limiter distance of the interaction's target applies the
			// penalty once more.
			if (mActor.mSnubManager != null && mActor.mSnubManager.ListOfSnubTargets != null)
			{
				foreach (ulong snubTargetId in mActor.mSnubManager.ListOfSnubTargets)
				{
					SimDescription snubTarget = SimDescription.Find(snubTargetId);
					if (snubTarget == null || snubTarget.CreatedSim == null)
					{
						continue;
					}
					Vector3 offset = iop.Target.Position - snubTarget.CreatedSim.Position;
					if (offset.LengthSqr() <= SnubManager.kAutonomousInteractionLimiterDistanceSqr)
					{
						multiplier *= SnubManager.kAutonomousInteractionLimiterMultiplier;
					}
				}
			}
			if (iop.Tuning.Availability.HasFlags(Availability.FlagField.AllowEvenIfNotAllowedInRoomAutonomous) && !mActor.IsAllowedInRoom(iop.Target.RoomId))
			{
				multiplier *= kAllowEvenIfNotAllowedInRoomAutonomousMultiplier;
			}
			// Precipitation penalties apply only during plain Autonomy searches. They hit outdoor,
			// unsheltered, non-Sim targets and items in the actor's own inventory while the actor
			// is unsheltered.
			bool isRainingOrHailing = SeasonsManager.Enabled && (SeasonsManager.CurrentWeather == kRainWeather || SeasonsManager.CurrentWeather == kHailWeather);
			if (isRainingOrHailing && mCurrentSearchType == AutonomySearchType.Autonomy)
			{
				if (targetIsOutside && targetSim == null && !SeasonsManager.IsShelteredFromPrecipitation(target, iop.InteractionDefinition.CreateInstance(target, Actor, new InteractionPriority(InteractionPriorityLevel.Autonomous), true, true)))
				{
					multiplier *= SeasonsManager.kRainHailObjectAutonomyScoringMultiplier;
				}
				if (target.InInventory)
				{
					ItemComponent itemComponent = target.ItemComp;
					Inventory inventory = mActor.Inventory;
					if (itemComponent != null && inventory != null && itemComponent.InventoryParent == inventory && !SeasonsManager.IsShelteredFromPrecipitation(mActor))
					{
						// Items that must not be used outside in rain force the multiplier to 0,
						// discarding every earlier factor.
						if (target is IDontUseAutonomouslyOutsideInRainObject)
						{
							multiplier = 0f;
						}
						else
						{
							multiplier *= SeasonsManager.kRainHailObjectAutonomyScoringMultiplier;
						}
					}
				}
			}
			score *= multiplier;
			float checkScore = 0f;
			// Check values are skipped while the current interaction is the imaginary friend's
			// house cleaning.
			if (!(Actor.CurrentInteraction is OccultImaginaryFriend.ImaginaryFriendCleanHouse))
			{
				checkScore = ComputeCheckScore(iop.Checks, tradeoffScore, tradeoff, mActor, iop.Target);
			}
			// The check score is added after the multiplier, so it is not scaled by it. The
			// interaction modifier and the in-use multiplier then scale the whole total.
			float totalScore = score + checkScore;
			if (mInteractionScorer.InteractionModifier != null)
			{
				totalScore *= mInteractionScorer.InteractionModifier(iop);
			}
			totalScore *= target.GetInUseAutonomyMultiplier(mActor);
			return totalScore;
		}

		/// <summary>
		/// Returns the disliked-Sim multiplier as soon as any user has liking of -10 or lower
		/// toward the actor. Otherwise, including for an empty list or null users, it returns the
		/// normal joining multiplier.
		/// </summary>
		public static float GetJoiningInAutonomyMultiplier(Sim actor, List<Sim> actorsUsingMe)
		{
			foreach (Sim sim in actorsUsingMe)
			{
				if (sim == null)
				{
					continue;
				}
				Relationship relationship = Relationship.Get(actor, sim, false);
				if (relationship != null && relationship.LTR.Liking <= -10f)
				{
					return GameObject.kAutonomyMultiplierForJoiningInWithDislikedSim;
				}
			}
			return GameObject.kAutonomyMultiplierForJoiningInWithOthers;
		}

		private void AddSnapshotScore(InteractionObjectPair iop, string tradeoff, string targetObject)
		{
		}

		public void AddSnapshotScore(InteractionObjectPair iop, ScoreDebugInfo tradeoffScore)
		{
		}

		/// <summary>
		/// Reads the "autonomy" command-line switch. Edit-in-game mode forces it to "off". Each
		/// call also appends one CheckType.All entry with threshold 0 to sAllChecks.
		/// </summary>
		public static void SetAutonomyLevel()
		{
			string text = CommandLine.FindSwitch("autonomy");
			if (Sims3.SimIFace.Environment.HasEditInGameModeSwitch)
			{
				text = "off";
			}
			SetAutonomy(text);
			sAllChecks.Add(new CheckWhat(CheckType.All, 0f));
		}

		public static void SetAutonomy(string level)
		{
			AutonomyRestrictions.SetLevel(level);
		}

		/// <summary>
		/// Returns the visible Sims that have motive c at or below the threshold. With
		/// restrictToActiveLot, only Sims on the active lot are returned.
		/// </summary>
		public static List<Sim> FindSimsWithMotiveBelow(CommodityKind c, float threshold, bool restrictToActiveLot)
		{
			List<Sim> list = new List<Sim>();
			foreach (Sim visibleActor in Sim.VisibleActors)
			{
				if (!visibleActor.Motives.HasMotive(c))
				{
					continue;
				}
				if (restrictToActiveLot && !visibleActor.LotCurrent.IsActive)
				{
					continue;
				}
				float value = visibleActor.Motives.GetValue(c);
				if (value <= threshold)
				{
					list.Add(visibleActor);
				}
			}
			return list;
		}

		/// <summary>
		/// Only drops the known-lots list. Other references stay in place.
		/// </summary>
		public void Dispose()
		{
			mLotsKnownAbout = null;
		}

		public static void AddOnceADayAlarm()
		{
			// The first firing comes at 0.1 hours past the next midnight. At 18.0 the delay is 6.1
			// hours, after which the alarm repeats daily.
			sOnceADayAlarm = AlarmManager.Global.AddAlarmRepeating(24.1f - SimClock.HoursPassedOfDay, TimeUnit.Hours, OnceADayCallback, 1f, TimeUnit.Days, "AutomomyManager.OnceADayAlarm", AlarmType.NeverPersisted, null);
		}

		/// <summary>
		/// Daily housekeeping. It gives the MagicalRubbish buff to supernatural skeptics on
		/// full-moon days, rerolls each public meta object's daily random chance, purges distant
		/// genealogy and old life events, tops up household funds, and resets lot preferences and
		/// the limit on opportunity phone calls.
		/// </summary>
		private static void OnceADayCallback()
		{
			foreach (Sim lotActor in LotManager.Actors)
			{
				if (lotActor.HasTrait(TraitNames.SupernaturalSkeptic) && SimClock.IsFullMoon())
				{
					lotActor.BuffManager.AddElement(BuffNames.MagicalRubbish, Origin.None);
				}
			}
			foreach (IMetaObject metaObject in sPublicMetaObjects)
			{
				metaObject.SetRandomChanceThatChangesOnceADay();
			}
			SimDescription.PurgeDistantGenealogyRelations();
			List<Household> sHouseholdList = Household.sHouseholdList;
			if (sHouseholdList != null)
			{
				foreach (Household item in sHouseholdList)
				{
					item.EnsureMinimumFunds();
				}
			}
			MetaAutonomyManager.DecidePlayersLotPreferences();
			OpportunityManager.ResetOpportunityPhoneCallDailyLimit();
			LifeEventManager.PurgeLifeEvents();
		}

		public static void RemoveOnceADayAlarm()
		{
			AlarmManager.Global.RemoveAlarm(sOnceADayAlarm);
			sOnceADayAlarm = AlarmHandle.kInvalidHandle;
		}

		public static void AddOnceAnHourAlarm()
		{
			// The first delay is one hour minus (HoursPassedOfDay - Hours24). For example, 13.25
			// and 13 give 0.75 hours, after which the alarm repeats hourly.
			float timeUntilBeginning = 1f - (SimClock.HoursPassedOfDay - SimClock.Hours24);
			sOnceAnHourAlarm = AlarmManager.Global.AddAlarmRepeating(timeUntilBeginning, TimeUnit.Hours, OnceAnHourCallback, 1f, TimeUnit.Hours, "AutomomyManager.OnceAnHourAlarm", AlarmType.NeverPersisted, null);
		}

		/// <summary>
		/// Rolls each Sim's hourly route-fail counter into LastNumRouteFailsPerHour and resets it.
		/// It then refreshes venue counts and the total desired number of Sims.
		/// </summary>
		private static void OnceAnHourCallback()
		{
			foreach (Sim lotActor in LotManager.Actors)
			{
				lotActor.LogDebugOutput(lotActor.Name, "RouteFails", "Num Route Fails / Hour", lotActor.NumRouteFailsPerHour.ToString(), "SMN");
				lotActor.LastNumRouteFailsPerHour = lotActor.NumRouteFailsPerHour;
				lotActor.NumRouteFailsPerHour = 0;
			}
			foreach (IMetaObject metaObject in sPublicMetaObjects)
			{
				metaObject.UpdateVenueCount();
			}
			MetaAutonomyManager.CalculateTotalDesiredNumSims();
		}

		public static void RemoveOnceAnHourAlarm()
		{
			AlarmManager.Global.RemoveAlarm(sOnceAnHourAlarm);
			sOnceAnHourAlarm = AlarmHandle.kInvalidHandle;
		}

		/// <summary>
		/// Repairs an instance after loading. It removes null situations, fills any missing name,
		/// actor, scorer, situation component or motives, and rebuilds the known-lots list.
		/// </summary>
		public void OnLoadFixup(string name, Sim actor)
		{
			// Null situations are removed before anything else reads the list.
			while (mSituationComponent != null && mSituationComponent.Situations.Contains(null))
			{
				mSituationComponent.Situations.Remove(null);
			}
			if (mName == null)
			{
				mName = name;
			}
			if (mActor == null)
			{
				mActor = actor;
			}
			if (mInteractionScorer == null)
			{
				mInteractionScorer = new InteractionScorer(mName, mActor);
			}
			if (mSituationComponent == null)
			{
				mSituationComponent = new SituationComponent(mActor);
			}
			if (mMotives == null)
			{
				mMotives = new Motives(mActor, mInteractionScorer);
			}
			mMotives.OnLoadFixup();
			mInteractionScorer.OnLoadFixup(mName);
			if (mInteractionScorer.Actor == null)
			{
				mInteractionScorer.Actor = actor;
			}
			// Lots are rebuilt from the saved IDs, and IDs with no lot are skipped. Player
			// neighbours are added to the lot list only, without recording their IDs.
			mLotsKnownAbout.Clear();
			foreach (ulong item in mLotIDsKnownAbout)
			{
				Lot lot = LotManager.GetLot(item);
				if (lot != null)
				{
					mLotsKnownAbout.Add(lot);
				}
			}
			foreach (ulong playerNeighbor in Lot.PlayerNeighbors)
			{
				Lot lot2 = LotManager.GetLot(playerNeighbor);
				if (lot2 != null)
				{
					mLotsKnownAbout.Add(lot2);
				}
			}
		}

		/// <summary>
		/// Runs a full autonomy tick that may queue the chosen interaction.
		/// </summary>
		public void TryFindBestAction()
		{
			RunAutonomy(true);
		}

		/// <summary>
		/// Generic search without meta autonomy. The result is returned, not queued.
		/// </summary>
		public InteractionInstance FindBestAction()
		{
			SetSearchType(AutonomySearchType.Generic);
			InteractionInstance result = FindBestAction(CommodityKind.None, false);
			ClearSearchType(AutonomySearchType.Generic);
			return result;
		}

		/// <summary>
		/// Scores only socials toward one target and returns the chosen instance, or null. The
		/// cache is filled with the target as the reference object, so IsFireOnLot reflects the
		/// target's lot.
		/// </summary>
		public InteractionInstance FindBestSocial(Sim target)
		{
			ClearScoring();
			SetSearchType(AutonomySearchType.FindBestSocial);
			mHasBeenScored = InteractionCheckTable.Allocate();
			AddDecisionSnapshot();
			try
			{
				mUseCachedValues = true;
				CacheValuesToOptimizeTestFunctions(target);
				mActor.SocialComponent.ScoreSocialsOnSims(target);
			}
			finally
			{
				mUseCachedValues = false;
			}
			InteractionInstance result = AssignProbabilitiesAndChooseInteraction();
			ClearSearchType(AutonomySearchType.FindBestSocial);
			ClearScoring();
			return result;
		}

		/// <summary>
		/// Finds and queues an action for commodity c. Meta autonomy is included only while the Sim
		/// is in motive distress. If the first, autonomous pass finds nothing and
		/// enableAutonomousSoloFallback is set, a second pass with user-directed flags also scores
		/// solo interactions. Returns whether the queue accepted the result.
		/// </summary>
		public bool AutoSolveCommodity(CommodityKind c, bool enableAutonomousSoloFallback)
		{
			bool isInMotiveDistress = mActor.Motives.InMotiveDistress;
			mForceRunLocalAutonomy = true;
			SetSearchType(AutonomySearchType.BuffAutoSolve, InteractionFlags.Autonomous);
			InteractionInstance interactionInstance = FindBestAction(c, isInMotiveDistress);
			ClearSearchType(AutonomySearchType.BuffAutoSolve);
			mForceRunLocalAutonomy = false;
			if (interactionInstance == null && enableAutonomousSoloFallback)
			{
				try
				{
					mForceRunLocalAutonomy = true;
					mForceScoreSoloInteractions = true;
					SetSearchType(AutonomySearchType.BuffAutoSolve, InteractionFlags.UserDirected);
					interactionInstance = FindBestAction(c, isInMotiveDistress);
					ClearSearchType(AutonomySearchType.BuffAutoSolve);
				}
				finally
				{
					mForceRunLocalAutonomy = false;
					mForceScoreSoloInteractions = false;
				}
			}
			if (interactionInstance != null)
			{
				// BreatheFreely actions get High priority, and all others get UserDirected.
				if (c == CommodityKind.BreatheFreely)
				{
					interactionInstance.SetPriority(InteractionPriorityLevel.High);
				}
				else
				{
					interactionInstance.SetPriority(InteractionPriorityLevel.UserDirected);
				}
				return mActor.InteractionQueue.Add(interactionInstance);
			}
			return false;
		}

		/// <summary>
		/// Forces local autonomy and gives c a use value of 1 for the duration of the search.
		/// </summary>
		public List<InteractionInstance> FindActionsForCommodity(CommodityKind c, int numToFind, AutonomySearchType searchType)
		{
			mForceRunLocalAutonomy = true;
			List<InteractionInstance> result = FindActionsForCommodity(c, 1f, numToFind, searchType);
			mForceRunLocalAutonomy = false;
			return result;
		}

		/// <summary>
		/// The use value of c is raised for the search and restored afterwards, so other
		/// commodities keep their usual weight. Zero-scored candidates are allowed back, up to
		/// numToFind.
		/// </summary>
		private List<InteractionInstance> FindActionsForCommodity(CommodityKind c, float value, int numToFind, AutonomySearchType searchType)
		{
			SetSearchType(searchType);
			float useValue = InteractionScorer.GetUseValue(c);
			InteractionScorer.UpdateUseValue(c, value);
			List<InteractionInstance> result = FindActions(c, false, numToFind);
			InteractionScorer.SetUseValue(c, useValue);
			mInteractionScorer.AddSnapshot();
			ClearSearchType(searchType);
			return result;
		}

		public InteractionInstance FindBestActionForCommodityOnLot(CommodityKind commodity, Lot lot, AutonomySearchType searchType)
		{
			return FindBestActionForCommodityOnLot(commodity, lot, true, searchType, GetDefaultSearchFlags(searchType));
		}

		public InteractionInstance FindBestActionForCommodityOnLot(CommodityKind commodity, Lot lot, AutonomySearchType searchType, InteractionFlags flags)
		{
			return FindBestActionForCommodityOnLot(commodity, lot, true, searchType, flags);
		}

		public InteractionInstance FindBestActionForCommodityOnLot(CommodityKind commodity, Lot lot, bool prioritizeDistance, AutonomySearchType searchType)
		{
			return FindBestActionForCommodityOnLot(commodity, lot, prioritizeDistance, searchType, GetDefaultSearchFlags(searchType));
		}

		/// <summary>
		/// Restricts local scoring to the given lot and can remove randomness. Both overrides are
		/// reset after the search.
		/// </summary>
		public InteractionInstance FindBestActionForCommodityOnLot(CommodityKind commodity, Lot lot, bool prioritizeDistance, AutonomySearchType searchType, InteractionFlags flags)
		{
			mPrioritizeDistance = prioritizeDistance;
			mOverriddenLocalAutonomyLot = lot;
			InteractionInstance result = FindBestActionForCommodity(commodity, searchType, flags);
			mOverriddenLocalAutonomyLot = null;
			mPrioritizeDistance = false;
			return result;
		}

		public InteractionInstance FindBestActionForCommodity(CommodityKind c, AutonomySearchType searchType)
		{
			return FindBestActionForCommodity(c, searchType, GetDefaultSearchFlags(searchType));
		}

		/// <summary>
		/// Forces local autonomy and gives c a use value of 1 while searching, without meta
		/// autonomy. The previous use value is restored afterwards.
		/// </summary>
		public InteractionInstance FindBestActionForCommodity(CommodityKind c, AutonomySearchType searchType, InteractionFlags flags)
		{
			mForceRunLocalAutonomy = true;
			SetSearchType(searchType, flags);
			float useValue = InteractionScorer.GetUseValue(c);
			InteractionScorer.UpdateUseValue(c, 1f);
			InteractionInstance result = FindBestAction(c, false);
			InteractionScorer.SetUseValue(c, useValue);
			mInteractionScorer.AddSnapshot();
			ClearSearchType(searchType);
			mForceRunLocalAutonomy = false;
			return result;
		}

		/// <summary>
		/// Reacts to an event with an interaction and an optional overlay. A reaction is considered
		/// when scoring is not required, or when its score beats the current interaction's priority
		/// value. For example, a score of 30 against a current value of 20 is considered.
		/// </summary>
		public void RespondToEvent(InteractionObjectPair i, Overlay o, bool exclusive, bool requiresScoring, InteractionFlags flags)
		{
			bool flag = false;
			// Reactions always carry the Immediate flag.
			flags = (flags | InteractionFlags.Immediate);
			float num = 0f;
			// Scoring only happens when local autonomy is allowed. Otherwise the score stays 0 and
			// a reaction that requires scoring is never tried.
			if (CanRunLocalAutonomy() && i != null && requiresScoring)
			{
				num = CalculateScore(i, AutonomySearchType.None, flags);
			}
			bool flag2 = false;
			if (!requiresScoring)
			{
				flag2 = true;
			}
			if (num > 0f)
			{
				InteractionInstance currentInteraction = mActor.InteractionQueue.GetCurrentInteraction();
				float num2 = (currentInteraction == null) ? 0f : currentInteraction.GetPriority().Value;
				if (num > num2)
				{
					flag2 = true;
				}
			}
			if (flag2)
			{
				// The reaction's priority level is NonCriticalNPCBehavior, with the computed score
				// as its value.
				InteractionInstanceParameters parameters = new InteractionInstanceParameters(i, mActor, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior, num), CurrentSearchType, flags);
				InteractionInstance reaction = i.InteractionDefinition.CreateInstanceFromParameters(ref parameters);
				flag = ConsiderPerformingReaction(reaction, requiresScoring);
			}
			// The overlay plays when no reaction was performed, or when the reaction is not
			// exclusive.
			if (o != null && (!flag || !exclusive))
			{
				mActor.OverlayComponent.RequestOverlay(new OverlayInstance(o, mActor));
			}
		}

		public void RespondToEvent(InteractionObjectPair i, InteractionFlags flags)
		{
			RespondToEvent(i, null, false, true, flags);
		}

		/// <summary>
		/// Scores everything without queueing, so the inspection window can show the results.
		/// </summary>
		public void ScoreAllInteractionsForInspectionWindow()
		{
			IsRunningAutonomyForInspectionWindow = true;
			RunAutonomy(false);
			IsRunningAutonomyForInspectionWindow = false;
		}

		public void ClearReferencesToObjects(Lot lot)
		{
			mInteractionScorer.ClearDecisionSnapshots();
			RemoveReferences();
		}

		public override string ToString()
		{
			if (mActor != null)
			{
				return mActor.ToString();
			}
			return mName;
		}

		/// <summary>
		/// Advances motives, buffs, mood, skills, careers, relationships, opportunities, balloons
		/// and map tags by the minutes elapsed since the last update, then sends the heartbeat
		/// events.
		/// </summary>
		public void Update()
		{
			// A zero timestamp is started now, so the first call measures no time.
			if (mLastTime == 0f)
			{
				mLastTime = SimClock.ElapsedTime(TimeUnit.Minutes);
			}
			bool isActiveSim = mActor.IsActiveSim;
			float num = mLastTime;
			float num2 = SimClock.ElapsedTimeInMinutes(ref mLastTime);
			// The elapsed-time call can move mLastTime, so the saved value is put back when the
			// update is skipped. A non-active Sim with only 0.5 minutes elapsed keeps those
			// minutes for the next call.
			if (num2 < 0f || (!isActiveSim && num2 < 1f))
			{
				mLastTime = num;
				return;
			}
			mActor.Motives.UpdateMotives(num2, mActor);
			// Motive updates can destroy the Sim. Nothing else is updated after that.
			if (mActor.HasBeenDestroyed)
			{
				return;
			}
			mActor.BuffManager.UpdateBuffs(num2);
			mActor.MoodManager.UpdateMood(num2, isActiveSim);
			mActor.SkillManager.UpdateSkills(num2);
			mActor.CareerManager.UpdateCareers(num2);
			mActor.SocialComponent.UpdateRelationships(num2);
			if (mActor.OpportunityManager != null)
			{
				mActor.OpportunityManager.UpdateOpportunities();
			}
			if (mActor.ThoughtBalloonManager != null && mActor.ThoughtBalloonManager.NeedsToUpdate)
			{
				mActor.ThoughtBalloonManager.Update(num2);
			}
			if (Actor.MapTagManager != null)
			{
				mActor.MapTagManager.Update(num2);
			}
			EventTracker.SendEvent(EventTypeId.kSimHeartbeat, mActor);
			EventTracker.SendEvent(EventTypeId.kDnPSynchronizeEvent, mActor);
			if (Actor.DreamsAndPromisesManager != null && Actor.DreamsAndPromisesManager.NeedsUpdate)
			{
				Actor.DreamsAndPromisesManager.SetToUpdate(true, false);
			}
		}

		/// <summary>
		/// Override parameters keep their own actor, level, search type and flags and take only the
		/// candidate's score. Otherwise the actor, the requested level and the current search
		/// settings are used.
		/// </summary>
		private void GetCreationParameters(InteractionObjectPair i, float score, out InteractionInstanceParameters creationParams, InteractionPriorityLevel priorityLevel)
		{
			if (OverrideInteractionParameters.HasValue)
			{
				InteractionInstanceParameters value = OverrideInteractionParameters.Value;
				creationParams = new InteractionInstanceParameters(i, value.Actor, new InteractionPriority(value.Priority.Level, score), value.AutonomySearchType, value.Flags);
				return;
			}
			InteractionFlags interactionFlagsForCurrentSearch = GetInteractionFlagsForCurrentSearch();
			creationParams = new InteractionInstanceParameters(i, mActor, new InteractionPriority(priorityLevel, score), CurrentSearchType, interactionFlagsForCurrentSearch);
		}

		/// <summary>
		/// Rejects a reaction that duplicates a queued target and definition, or that fails its
		/// test. With no current interaction, or when scoring is not required, the reaction is
		/// performed. Otherwise it needs an autonomous-or-lower current interaction and a
		/// considerably higher score.
		/// </summary>
		private bool ConsiderPerformingReaction(InteractionInstance reaction, bool requiresScoring)
		{
			if (reaction != null)
			{
				foreach (InteractionInstance interaction in mActor.InteractionQueue.InteractionList)
				{
					if (reaction.Target == interaction.Target && reaction.InteractionDefinition == interaction.InteractionDefinition)
					{
						return false;
					}
				}
				if (!reaction.Test())
				{
					return false;
				}
				bool flag = false;
				InteractionInstance currentInteraction = mActor.InteractionQueue.GetCurrentInteraction();
				if (currentInteraction != null)
				{
					if (!requiresScoring)
					{
						flag = true;
					}
					else if (currentInteraction.GetPriority().Level <= InteractionPriorityLevel.Autonomous && reaction.ScoreIsConsiderablyHigher(currentInteraction.GetPriority().Value))
					{
						flag = true;
					}
				}
				else
				{
					flag = true;
				}
				if (flag)
				{
					PerformInteraction(reaction, true);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Queues the best interaction when the queue is empty. An existing head is replaced only
		/// if it is autonomous, at autonomous priority or lower, and scored considerably lower, and
		/// then only by chance.
		/// </summary>
		private bool ConsiderPerformingAutonomousAction(InteractionInstance bestInteraction)
		{
			if (bestInteraction != null)
			{
				InteractionInstance headInteraction = mActor.InteractionQueue.GetHeadInteraction();
				if (headInteraction != null)
				{
					if (headInteraction.Autonomous && headInteraction.GetPriority().Level <= InteractionPriorityLevel.Autonomous && bestInteraction.ScoreIsConsiderablyHigher(headInteraction.GetPriority().Value))
					{
						// A head interaction with priority value 0 is always replaced.
						if (headInteraction.GetPriority().Value == 0f)
						{
							PerformInteraction(bestInteraction, false);
							return true;
						}
						float timeSinceInteractionQueueBecameEmpty = TimeSinceInteractionQueueBecameEmpty;
						// p = 1 - exp(-factor * minutesIdle * best / head). With a factor of 0.1,
						// 10 idle minutes, and scores of 50 against 25, the exponent is -2 and p
						// is about 0.865.
						double num = 1.0 - Math.Exp((double)(-InterruptabilityFactor * timeSinceInteractionQueueBecameEmpty * bestInteraction.GetPriority().Value / headInteraction.GetPriority().Value));
						double num2 = RandomGen.NextDouble();
						if (num2 < num)
						{
							PerformInteraction(bestInteraction, false);
							return true;
						}
					}
				}
				else
				{
					PerformInteraction(bestInteraction, false);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Immediate interactions run as a simulator task. Reactions interrupt the current
		/// interaction. Everything else is added to the queue.
		/// </summary>
		private void PerformInteraction(InteractionInstance interactionInstance, bool isReaction)
		{
			mInteractionScorer.AddSnapshot();
			if (interactionInstance is IImmediateInteraction)
			{
				Simulator.AddObject(new ImmediateInteractionTask(mActor, interactionInstance));
			}
			else if (isReaction)
			{
				mActor.InterruptWithNewInteraction(interactionInstance);
			}
			else
			{
				UseThisInteraction(interactionInstance);
			}
		}

		private void UseThisInteraction(InteractionInstance bestInteraction)
		{
			mActor.InteractionQueue.Add(bestInteraction);
		}

		private void AddDecisionSnapshot()
		{
		}

		/// <summary>
		/// One-shot search that returns the best instance, or null, without queueing it. The cached
		/// top dragged object is cleared afterwards.
		/// </summary>
		private InteractionInstance FindBestAction(CommodityKind c, bool metaAutonomy)
		{
			ClearScoring();
			mHasBeenScored = InteractionCheckTable.Allocate();
			AddDecisionSnapshot();
			ScoreInteractionsOnObjects(c, metaAutonomy);
			InteractionInstance result = AssignProbabilitiesAndChooseInteraction();
			ClearScoring();
			LiveDragHelperModel.ClearCachedTopDraggedObject();
			return result;
		}

		/// <summary>
		/// Like FindBestAction, but returns up to numToFind instances. Zero scores are allowed only
		/// while scoring.
		/// </summary>
		private List<InteractionInstance> FindActions(CommodityKind c, bool metaAutonomy, int numToFind)
		{
			ClearScoring();
			mHasBeenScored = InteractionCheckTable.Allocate();
			AddDecisionSnapshot();
			mBestScores.AllowZeroScore = true;
			ScoreInteractionsOnObjects(c, metaAutonomy);
			mBestScores.AllowZeroScore = false;
			List<InteractionCandidate> list = mBestScores.ChooseInteractions(numToFind);
			List<InteractionInstance> list2 = new List<InteractionInstance>();
			foreach (InteractionCandidate item in list)
			{
				InteractionInstanceParameters creationParams;
				GetCreationParameters(item.InteractionObjectPair, item.InteractionScore, out creationParams, InteractionPriorityLevel.Autonomous);
				list2.Add(item.CreateInstance(ref creationParams));
			}
			ClearScoring();
			return list2;
		}

		/// <summary>
		/// Local scoring runs when ShouldRunLocalAutonomy allows it, and meta scoring runs when
		/// requested. Only the meta pass can report an interruption. The cache flag is cleared even
		/// if scoring throws.
		/// </summary>
		private YieldResult ScoreInteractionsOnObjects(CommodityKind c, bool metaAutonomy)
		{
			YieldResult result = YieldResult.Continue;
			mUseCachedValues = true;
			try
			{
				CacheValuesToOptimizeTestFunctions(mActor);
				if (ShouldRunLocalAutonomy)
				{
					ScoreInteractionsForLocalAutonomy(c);
				}
				if (metaAutonomy)
				{
					result = ScoreInteractionsForMetaAutonomy(c);
				}
			}
			finally
			{
				mUseCachedValues = false;
			}
			return result;
		}

		/// <summary>
		/// Precomputes actor state that interaction tests read many times per search. The fire flag
		/// is true only when the reference object's lot has a fire and the Sim is near its source.
		/// </summary>
		private void CacheValuesToOptimizeTestFunctions(IGameObject obj)
		{
			IsOnFire = FirefighterSituation.IsSimOnFire(mActor);
			BabyIsComing = mActor.BuffManager.HasElement(BuffNames.BabyIsComing);
			IsNeat = mActor.TraitManager.HasElement(TraitNames.Neat);
			IsGuestAtAParty = Party.IsGuestAtAParty(mActor);
			ActorsGroupSituation = mActor.GetSituationOfType<Sims3.Gameplay.Situations.GroupingSituation>();
			IsActorScubaDiving = mActor.Posture is ScubaDiving;
			Lot lot = (obj != null) ? obj.LotCurrent : null;
			if (lot != null && lot.IsFireOnLot())
			{
				IsFireOnLot = lot.FireManager.IsSimNearSource(mActor);
			}
			else
			{
				IsFireOnLot = false;
			}
			IsActorInTombRoom = TombRoomManager.IsObjectInATombRoom(mActor);
			CachedSimHouseholdMembers = ((PlumbBob.SelectedActor != null) ? PlumbBob.SelectedActor.SimDescription.HouseholdMembers : null);
		}

		/// <summary>
		/// Lets callers outside a search refresh the cached flags. During a search the search-wide
		/// values are kept.
		/// </summary>
		public void UpdateCacheIfNeeded(IGameObject obj)
		{
			if (!mUseCachedValues)
			{
				CacheValuesToOptimizeTestFunctions(obj);
			}
		}

		public bool IsCacheActive()
		{
			return mUseCachedValues;
		}

		/// <summary>
		/// Scores the chosen lot's map, the Sim's own map and, on a real or overridden lot, every
		/// other Sim's map on it. It then scores the inventory, situations and solo interactions as
		/// the rules below allow.
		/// </summary>
		private void ScoreInteractionsForLocalAutonomy(CommodityKind c)
		{
			Lot lot = mActor.LotCurrent;
			if (mOverriddenLocalAutonomyLot != null)
			{
				lot = mOverriddenLocalAutonomyLot;
			}
			else if (lot.IsWorldLot)
			{
				lot = FindClosestLotForLocalAutonomy();
			}
			if (lot != null)
			{
				ScoreInteractions(lot.Map, c);
				ScoreInteractions(mActor.SimCommodityInteractionMap, c);
				if (!lot.IsWorldLot || mOverriddenLocalAutonomyLot != null)
				{
					IEnumerable<Sim> objects = lot.GetObjects<Sim>();
					foreach (Sim item in objects)
					{
						if (item != mActor)
						{
							ScoreInteractions(item.SimCommodityInteractionMap, c);
						}
					}
				}
			}
			bool flag = true;
			// An NPC standing on the world lot skips its inventory.
			if (mActor.IsNPC && mActor.LotCurrent.IsWorldLot)
			{
				flag = false;
			}
			if (flag)
			{
				ScoreInteractions(mActor.Inventory.CommodityInteractionMap, c);
			}
			if (c == CommodityKind.None)
			{
				ScoreInteractionsForSituations();
			}
			// Solo interactions are scored for a general search, for AlienBrainPower, or when
			// forced.
			if (c == CommodityKind.None || c == CommodityKind.AlienBrainPower || mForceScoreSoloInteractions)
			{
				ScoreSoloSimInteractions(c);
			}
		}

		/// <summary>
		/// Returns the nearest public or known lot that is strictly closer than
		/// kDistanceThresholdForClosestLot, or null.
		/// </summary>
		private Lot FindClosestLotForLocalAutonomy()
		{
			Lot result = null;
			float num = float.MaxValue;
			List<IMetaObject> list = new List<IMetaObject>(sPublicMetaObjects);
			list.AddRange(mLotsKnownAbout);
			foreach (IMetaObject item in list)
			{
				Lot lot = item as Lot;
				if (lot != null)
				{
					float distanceToObject = mActor.GetDistanceToObject(lot);
					if (distanceToObject < kDistanceThresholdForClosestLot && distanceToObject < num)
					{
						num = distanceToObject;
						result = lot;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// With a commodity set, only solo pairs whose tradeoff satisfies it are scored.
		/// </summary>
		private void ScoreSoloSimInteractions(CommodityKind c)
		{
			foreach (InteractionObjectPair soloInteraction in mActor.SoloInteractions)
			{
				if (c == CommodityKind.None || (soloInteraction.Tradeoff != null && soloInteraction.Tradeoff.SatisfiesCommodity(c)))
				{
					CalculateScoreAndAddToCandidates(soloInteraction);
				}
			}
		}

		/// <summary>
		/// Scores the situation-specific interactions offered by each living Sim in each of this
		/// Sim's situations.
		/// </summary>
		private void ScoreInteractionsForSituations()
		{
			foreach (Situation situation in mSituationComponent.Situations)
			{
				foreach (Sim item in situation.SimsWithInteractions)
				{
					if (!item.HasBeenDestroyed)
					{
						List<InteractionObjectPair> situationSpecificInteractionsForActor = item.GetSituationSpecificInteractionsForActor(mActor);
						if (situationSpecificInteractionsForActor == null)
						{
							continue;
						}
						foreach (InteractionObjectPair item2 in situationSpecificInteractionsForActor)
						{
							CalculateScoreAndAddToCandidates(item2);
						}
					}
				}
			}
		}

		private bool CanRunFullMetaAutonomy()
		{
			return AutonomyRestrictions.IsMetaAutonomyEnabled(mActor);
		}

		/// <summary>
		/// Meta autonomy needs the instance-level permission, autonomy not to be disabled, and no
		/// situation that rules it out.
		/// </summary>
		private bool CanRunAnyMetaAutonomy()
		{
			if (!AllowedToRunMetaAutonomy)
			{
				return false;
			}
			if (AutonomyDisabled)
			{
				return false;
			}
			if (mActor.IsSimInSituationWhichRulesOutMetaAutonomy)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Scores meta ads, such as visiting public and known lots, then adds the home-related ones
		/// when local autonomy is allowed: the current lot, the home lot, the career location and
		/// the go-home pairs. It yields to the simulator during the scan and returns early if the
		/// search was interrupted or the Sim was destroyed.
		/// </summary>
		private YieldResult ScoreInteractionsForMetaAutonomy(CommodityKind c)
		{
			YieldResult result = YieldResult.Continue;
			if (CanRunAnyMetaAutonomy())
			{
				Sim.CalculateNumSimsAtHomeOrGoingHome();
				int num = 0;
				sUpdateTimer.Restart();
				if (CanRunFullMetaAutonomy())
				{
					// The loop walks a copy, so changes to either list while it yields do not
					// disturb the enumeration.
					List<IMetaObject> list = new List<IMetaObject>(sPublicMetaObjects);
					list.AddRange(mLotsKnownAbout);
					foreach (IMetaObject item in list)
					{
						if (!item.HasBeenDestroyed)
						{
							ScoreInteractionsForMetaObject(item, c);
							num++;
							// A yield is tried only on every fifth scored object, and only after
							// more than 1 has passed on the stopwatch. The inspection window never
							// yields.
							if (!IsRunningAutonomyForInspectionWindow && num % 5 == 0 && sUpdateTimer.GetElapsedTimeFloat() > 1f)
							{
								result = YieldIfPossible();
								if (result != YieldResult.Continue)
								{
									return result;
								}
								sUpdateTimer.Restart();
							}
						}
					}
				}
				// Toddler and pet pick-ups are considered even when full meta autonomy is off.
				ConsiderBringingToddlersInside();
				ConsiderBringingPetsInside();
				if (CanRunLocalAutonomy())
				{
					if (mActor.LotCurrent != null)
					{
						ScoreInteractionsForMetaObject(mActor.LotCurrent, c);
						num++;
						if (!IsRunningAutonomyForInspectionWindow && num % 5 == 0 && sUpdateTimer.GetElapsedTimeFloat() > 1f)
						{
							result = YieldIfPossible();
							if (result != YieldResult.Continue)
							{
								return result;
							}
							sUpdateTimer.Restart();
						}
					}
					if (mActor.LotCurrent != mActor.LotHome && mActor.LotHome != null)
					{
						ScoreInteractionsForMetaObject(mActor.LotHome, c);
						num++;
						if (!IsRunningAutonomyForInspectionWindow && num % 5 == 0 && sUpdateTimer.GetElapsedTimeFloat() > 1f)
						{
							result = YieldIfPossible();
							if (result != YieldResult.Continue)
							{
								return result;
							}
							sUpdateTimer.Restart();
						}
					}
					if (mActor.CareerLocation != null)
					{
						ScoreInteractionsForMetaObject(mActor.CareerLocation, c);
						num++;
						if (!IsRunningAutonomyForInspectionWindow && num % 5 == 0 && sUpdateTimer.GetElapsedTimeFloat() > 1f)
						{
							result = YieldIfPossible();
							if (result != YieldResult.Continue)
							{
								return result;
							}
							sUpdateTimer.Restart();
						}
					}
					// The home pairs are rebuilt only when the home lot changes. A Sim with no
					// home and no cached pair gets the virtual-home pair on the world lot.
					if (mActor.LotHome != mOldLotHome)
					{
						mOldLotHome = mActor.LotHome;
						if (mActor.LotHome != null)
						{
							mMetaInteractionGoHome = new InteractionObjectPair(GoHome.Singleton, mActor.LotHome);
							mMetaInteractionStayHome = new InteractionObjectPair(StayHome.Singleton, mActor.LotHome);
							mMetaInteractionGoOutToYard = new InteractionObjectPair(GoOutToYard.Singleton, mActor.LotHome);
						}
						else
						{
							mMetaInteractionGoHome = new InteractionObjectPair(Sim.GoToVirtualHomeMeta.Singleton, LotManager.GetWorldLot());
						}
					}
					else if (mMetaInteractionGoHome == null)
					{
						mMetaInteractionGoHome = new InteractionObjectPair(Sim.GoToVirtualHomeMeta.Singleton, LotManager.GetWorldLot());
					}
					CalculateScoreAndAddToCandidates(mMetaInteractionGoHome);
					if (mActor.LotHome != null)
					{
						CalculateScoreAndAddToCandidates(mMetaInteractionStayHome);
						CalculateScoreAndAddToCandidates(mMetaInteractionGoOutToYard);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Scores a meta object's ads that have a tradeoff and serve commodity c. An ad that does
		/// not satisfy c through its tradeoff can still qualify through MetaAdSatisfiesCommodity on
		/// its target lot.
		/// </summary>
		private void ScoreInteractionsForMetaObject(IMetaObject metaObject, CommodityKind c)
		{
			ArrayList metaAds = metaObject.MetaAds;
			for (int i = 0; i < metaAds.Count; i++)
			{
				InteractionObjectPair interactionObjectPair = metaAds[i] as InteractionObjectPair;
				if (interactionObjectPair.Tradeoff == null)
				{
					continue;
				}
				CommodityKind commodityKind = c;
				bool flag = commodityKind == CommodityKind.None || interactionObjectPair.Tradeoff.SatisfiesCommodity(commodityKind);
				if (!flag)
				{
					IMetaInteractionDefinition metaInteractionDefinition = interactionObjectPair.InteractionDefinition as IMetaInteractionDefinition;
					if (metaInteractionDefinition != null)
					{
						flag = metaInteractionDefinition.MetaAdSatisfiesCommodity(interactionObjectPair.Target as Lot, commodityKind);
					}
				}
				if (flag)
				{
					CalculateScoreAndAddToCandidates(interactionObjectPair);
				}
			}
		}

		public static float GetDesiredNumSimsForMetaObject(IMetaObject venue, MetaAutonomyTuning tuning, float hours24)
		{
			return GetDesiredNumSimsForMetaObject(venue, tuning, hours24, false);
		}

		/// <summary>
		/// Scales the tuning's desired count by the share of required Sims currently present,
		/// capped at 1. A desire of 6 with 40 of 80 Sims present gives 3. Returns 0 with no tuning.
		/// </summary>
		public static float GetDesiredNumSimsForMetaObject(IMetaObject venue, MetaAutonomyTuning tuning, float hours24, bool bConsiderPlayersCommunityLotPreference)
		{
			if (tuning == null)
			{
				return 0f;
			}
			float num = tuning.DesiredNumSims(venue, hours24, bConsiderPlayersCommunityLotPreference);
			int count = LotManager.Actors.Count;
			float num2 = Math.Min(1f, (float)count / MetaAutonomyManager.GetTotalSimsRequired(hours24));
			return num * num2;
		}

		/// <summary>
		/// Scores a venue by how far it is below its desired headcount.
		/// </summary>
		public static float ScoreMetaObject(float randomChanceThatChangesOnceADay, float currentNumSims, float desiredNumSims, float intensity)
		{
			// Full or overfull venues score 0. This also avoids dividing by zero when both counts
			// are 0.
			if (currentNumSims >= desiredNumSims)
			{
				return 0f;
			}
			float num = desiredNumSims - currentNumSims;
			// With less than one Sim missing, the daily random chance decides all or nothing: a
			// gap of 0.4 returns the full intensity when the chance is 0.3, and 0 when the chance
			// is 0.5.
			if (num < 1f)
			{
				float num2 = randomChanceThatChangesOnceADay;
				if (num > num2)
				{
					return intensity;
				}
				return 0f;
			}
			// The score is proportional to the missing share: 2 present out of 6 desired with
			// intensity 10 gives (4 / 6) * 10, about 6.67.
			float num3 = (desiredNumSims - currentNumSims) / desiredNumSims;
			return num3 * intensity;
		}

		private bool ShouldPerformMetaAutonomy()
		{
			return true;
		}

		/// <summary>
		/// Lots are de-duplicated by ID, and both known-lot lists grow together. A null lot is
		/// ignored.
		/// </summary>
		public void AddLotKnownAbout(Lot lot)
		{
			if (lot != null)
			{
				ulong lotId = lot.LotId;
				if (!mLotIDsKnownAbout.Contains(lotId))
				{
					mLotsKnownAbout.Add(lot);
					mLotIDsKnownAbout.Add(lotId);
				}
			}
		}

		public static void AddPublicMetaObject(IMetaObject metaObject)
		{
			if (!sPublicMetaObjects.Contains(metaObject))
			{
				sPublicMetaObjects.Add(metaObject);
			}
		}

		public static void InitializeStatics()
		{
			Sim.sMotiveVersionNumber = 0;
		}

		/// <summary>
		/// Empties the public meta-object list.
		/// </summary>
		public static void ClearStatics()
		{
			sPublicMetaObjects.Clear();
		}

		public static void RemovePublicMetaObject(IMetaObject metaObject)
		{
			sPublicMetaObjects.Remove(metaObject);
		}

		public bool AutonomyDisabled
		{
			get
			{
				return mAutonomyDisabledCount > 0;
			}
		}

		public void IncrementAutonomyDisabled()
		{
			mAutonomyDisabledCount++;
		}

		public void DecrementAutonomyDisabled()
		{
			if (mAutonomyDisabledCount > 0)
			{
				mAutonomyDisabledCount--;
			}
		}

		public AutonomySearchType CurrentSearchType
		{
			get
			{
				return mCurrentSearchType;
			}
		}

		/// <summary>
		/// None maps to no flags, PieMenuChoices to user-directed flags, and every other type,
		/// Autonomy included, to autonomous flags.
		/// </summary>
		private static InteractionFlags GetDefaultSearchFlags(AutonomySearchType searchType)
		{
			switch (searchType)
			{
			case AutonomySearchType.None:
				return InteractionFlags.None;
			case AutonomySearchType.PieMenuChoices:
				return InteractionFlags.UserDirected;
			default:
				return InteractionFlags.Autonomous;
			}
		}

		private void SetSearchType(AutonomySearchType searchType)
		{
			SetSearchType(searchType, GetDefaultSearchFlags(searchType));
		}

		/// <summary>
		/// A new search type replaces only types ordered at or below Autonomy, so a nested
		/// non-autonomy search leaves the outer one in place. Replacing Autonomy marks it as
		/// interrupted, because the nested search clears the shared candidate pool.
		/// </summary>
		private void SetSearchType(AutonomySearchType searchType, InteractionFlags flags)
		{
			if (mCurrentSearchType <= AutonomySearchType.Autonomy)
			{
				if (mCurrentSearchType == AutonomySearchType.Autonomy)
				{
					mAutonomySearchWasInterrupted = true;
				}
				mCurrentSearchType = searchType;
				mCurrentSearchFlags = flags;
			}
		}

		/// <summary>
		/// Has effect only for the current type. An interrupted autonomy search is restored,
		/// otherwise the state returns to None, and the flags go back to that type's defaults.
		/// </summary>
		private void ClearSearchType(AutonomySearchType searchType)
		{
			if (searchType == mCurrentSearchType)
			{
				if (mAutonomySearchWasInterrupted)
				{
					mCurrentSearchType = AutonomySearchType.Autonomy;
				}
				else
				{
					mCurrentSearchType = AutonomySearchType.None;
				}
				mCurrentSearchFlags = GetDefaultSearchFlags(mCurrentSearchType);
			}
		}

		/// <summary>
		/// After a reset, a search type above Autonomy is cleared, so a later search is not blocked
		/// by it.
		/// </summary>
		public void OnReset()
		{
			if (mCurrentSearchType > AutonomySearchType.Autonomy)
			{
				ClearSearchType(mCurrentSearchType);
			}
		}

		/// <summary>
		/// With no search running, the default flags for Autonomy are returned.
		/// </summary>
		public InteractionFlags GetInteractionFlagsForCurrentSearch()
		{
			InteractionFlags result = mCurrentSearchFlags;
			if (mCurrentSearchType == AutonomySearchType.None)
			{
				result = GetDefaultSearchFlags(AutonomySearchType.Autonomy);
			}
			return result;
		}

		/// <summary>
		/// Yields only during Autonomy searches. Other search types always continue.
		/// </summary>
		private YieldResult YieldIfPossible()
		{
			if (CurrentSearchType != AutonomySearchType.Autonomy)
			{
				return YieldResult.Continue;
			}
			if (Simulator.CheckYieldingContext(false))
			{
				Simulator.Sleep(0u);
			}
			// The interrupted flag is consumed here, so only the first yield after a nested search
			// reports it.
			if (mAutonomySearchWasInterrupted)
			{
				mAutonomySearchWasInterrupted = false;
				return YieldResult.SearchInterrupted;
			}
			if (mActor.HasBeenDestroyed)
			{
				return YieldResult.ActorDestroyed;
			}
			return YieldResult.Continue;
		}

		public bool OverriddenPrioritizeDistance
		{
			get
			{
				return mPrioritizeDistance;
			}
		}

		public static IEnumerable<IMetaObject> PublicMetaObjects
		{
			get
			{
				return sPublicMetaObjects;
			}
		}

		public static float ChooseSimToSocializeWithMultiplierWhenAlreadyDoingSomething
		{
			get
			{
				return kChooseSimToSocializeWithMultiplierWhenAlreadyDoingSomething;
			}
		}

		public static float TimeoutForFunOrStressInteractions
		{
			get
			{
				return kTimeoutForFunOrStressInteractions;
			}
		}

		public static float InteractionTimeBeforeConsideringFunExit
		{
			get
			{
				return kInteractionTimeBeforeConsideringFunExit;
			}
		}

		public static float HungerThresholdForGoingHome
		{
			get
			{
				return kHungerThresholdForGoingHome;
			}
		}

		public static float EnergyThresholdForGoingHome
		{
			get
			{
				return kEnergyThresholdForGoingHome;
			}
		}

		public static float BladderThresholdForGoingHome
		{
			get
			{
				return kBladderThresholdForGoingHome;
			}
		}

		public static float SimTemperatureColdThresholdForGoingHome
		{
			get
			{
				return kSimTemperatureColdThresholdForGoingHome;
			}
		}

		public static float SimTemperatureHotThresholdForGoingHome
		{
			get
			{
				return kSimTemperatureHotThresholdForGoingHome;
			}
		}

		public static float ProportionOfTopScore
		{
			get
			{
				return kProportionOfTopScore;
			}
		}

		public static float MaxTimeForLowLODInteractionDuringTheDay
		{
			get
			{
				return kMaxTimeForLowLODInteractionDuringTheDay;
			}
		}

		public static float MaxTimeForLowLODInteractionDuringTheNight
		{
			get
			{
				return kMaxTimeForLowLODInteractionDuringTheNight;
			}
		}

		public static float LowLODBeginDayTime
		{
			get
			{
				return kLowLODBeginDayTime;
			}
		}

		public static float LowLODEndDayTime
		{
			get
			{
				return kLowLODEndDayTime;
			}
		}

		/// <summary>
		/// The setter changes the shared tunable, so it affects every Sim.
		/// </summary>
		public static float Randomness
		{
			get
			{
				return kRandomness;
			}
			set
			{
				kRandomness = value;
			}
		}

		public static float MinWalkTime
		{
			get
			{
				return kMinWalkTime;
			}
		}

		public static float AutonomyDelayNormal
		{
			get
			{
				return kAutonomyDelayNormal;
			}
		}

		public static float AutonomyDelayAfterUserCancellation
		{
			get
			{
				return kAutonomyDelayAfterUserCancellation;
			}
		}

		public static float AutonomyDelayDuringSocializing
		{
			get
			{
				return kAutonomyDelayDuringSocializing;
			}
		}

		public static float AutonomyDelayWhileMounted
		{
			get
			{
				return kAutonomyDelayWhileMounted;
			}
		}

		public static float AutonomyPublicAreaPenaltyMultiplier
		{
			get
			{
				return kAutonomyPublicAreaPenaltyMultiplier;
			}
		}

		public static void Assert(bool exp, string e)
		{
		}

		public static void AssertFail(string e)
		{
		}

		/// <summary>
		/// Checks the tuning's availability rules in a fixed order: age and species, world, motive,
		/// traits, skill, career, buffs, lot access, inventory, tomb rooms, mood and occult. It
		/// returns the first failure or Pass.
		/// </summary>
		public InteractionTestResult CheckAvailability(bool autonomous, Availability availability, InteractionObjectPair iop)
		{
			CASAGSAvailabilityFlags actorAvailabilityFlags = CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(mActor.SimDescription.Age | mActor.SimDescription.Species);
			// Every age and species bit of the actor must be in the allowed flags. An actor whose
			// combined bits are not all present fails.
			if ((actorAvailabilityFlags & availability.AgeSpeciesAvailabilityFlags) != actorAvailabilityFlags)
			{
				return InteractionTestResult.Tuning_Age;
			}
			// Allow passes if either the world type or the world name is listed. Disallow fails if
			// either one is listed.
			if (availability.WorldRestrictionType == WorldRestrictionType.Allow)
			{
				if (!availability.WorldRestrictionWorldTypes.Contains(GameUtils.GetCurrentWorldType()) && !availability.WorldRestrictionWorldNames.Contains(GameUtils.GetCurrentWorld()))
				{
					return InteractionTestResult.Tuning_World;
				}
			}
			else if (availability.WorldRestrictionType == WorldRestrictionType.Disallow && (availability.WorldRestrictionWorldTypes.Contains(GameUtils.GetCurrentWorldType()) || availability.WorldRestrictionWorldNames.Contains(GameUtils.GetCurrentWorld())))
			{
				return InteractionTestResult.Tuning_World;
			}
			// With MotiveBelowCheck, a motive above the threshold fails. Without it, a motive
			// below the threshold fails.
			if (availability.MotiveThresholdType != CommodityKind.None)
			{
				float value = Motives.GetValue(availability.MotiveThresholdType);
				if (availability.HasFlags(Availability.FlagField.MotiveBelowCheck))
				{
					if (value > availability.MotiveThresholdValue)
					{
						return InteractionTestResult.Tuning_MotiveTooHigh;
					}
				}
				else if (value < availability.MotiveThresholdValue)
				{
					return InteractionTestResult.Tuning_MotiveTooLow;
				}
			}
			// Excluding traits apply only to autonomous use, or always for EP11Bot Sims.
			if (autonomous || mActor.SimDescription.IsEP11Bot)
			{
				if (availability.ExcludingTraits != null)
				{
					foreach (TraitNames excludingTrait in availability.ExcludingTraits)
					{
						if (mActor.TraitManager.HasElement(excludingTrait))
						{
							return InteractionTestResult.Tuning_HasTrait;
						}
					}
				}
			}
			// A robot counts only bot-specific required traits, and a non-robot only the others. A
			// robot fails unless it has one listed bot trait. A non-robot fails only when the list
			// has a non-bot trait and it has none of those.
			if (availability.RequiredTraits != null)
			{
				bool flag = mActor.HasTrait(TraitNames.RobotHiddenTrait);
				bool flag2 = false;
				bool flag3 = false;
				foreach (TraitNames requiredTrait in availability.RequiredTraits)
				{
					bool flag4 = ActionData.IsBotSpecificTrait(requiredTrait);
					if (flag4 && flag)
					{
						flag3 |= mActor.TraitManager.HasElement(requiredTrait);
					}
					else if (!flag4 && !flag)
					{
						flag2 = true;
						flag3 |= mActor.TraitManager.HasElement(requiredTrait);
					}
				}
				if ((flag2 || flag) && !flag3)
				{
					return InteractionTestResult.Tuning_MissingTrait;
				}
			}
			if (availability.SkillThresholdType != SkillNames.None && mActor.SkillManager.GetSkillLevel(availability.SkillThresholdType) < availability.SkillThresholdValue)
			{
				return InteractionTestResult.Tuning_SkillTooLow;
			}
			// A past career that satisfies the requirement, when IncludePastCareers is set, skips
			// the current-career checks.
			if (availability.CareerThresholdType != OccupationNames.Undefined)
			{
				bool flag5 = true;
				if (availability.HasFlags(Availability.FlagField.IncludePastCareers) && mActor.CareerManager.PreviouslySatisfied(availability.CareerThresholdType, availability.CareerThresholdValue))
				{
					flag5 = false;
				}
				if (flag5)
				{
					if (mActor.Occupation == null)
					{
						return InteractionTestResult.Tuning_NoCareer;
					}
					if (mActor.Occupation.Guid != availability.CareerThresholdType)
					{
						return InteractionTestResult.Tuning_WrongCareer;
					}
					if (mActor.Occupation.HighestLevelAchieved < availability.CareerThresholdValue)
					{
						return InteractionTestResult.Tuning_CareerLevelTooLow;
					}
				}
			}
			if (availability.ExcludingBuffs != null)
			{
				foreach (BuffNames excludingBuff in availability.ExcludingBuffs)
				{
					if (mActor.BuffManager.HasElement(excludingBuff))
					{
						return InteractionTestResult.Tuning_HasBuff;
					}
				}
			}
			// Having any one of the required buffs is enough.
			if (availability.RequiredBuffs != null)
			{
				bool flag6 = false;
				foreach (BuffNames requiredBuff in availability.RequiredBuffs)
				{
					if (mActor.BuffManager.HasElement(requiredBuff))
					{
						flag6 = true;
						break;
					}
				}
				if (!flag6)
				{
					return InteractionTestResult.Tuning_MissingBuff;
				}
			}
			// Solo interactions are judged by the actor's current lot, and others by the target's
			// owner lot.
			Lot lot = iop.Target.GetOwnerLot();
			if (iop.InteractionDefinition is ISoloInteractionDefinition)
			{
				lot = mActor.LotCurrent;
			}
			DaycareSituation daycareSituationForSim = DaycareSituation.GetDaycareSituationForSim(mActor);
			// The lot rules are skipped on the actor's own residential lot and on the lot of the
			// actor's daycare situation. Otherwise they are checked against the target's current
			// lot.
			if ((lot == null || !lot.IsResidentialOwnedBy(Actor)) && (daycareSituationForSim == null || daycareSituationForSim.Lot != lot))
			{
				bool flag7 = CheckAvailabilityOnLot(iop, availability, iop.Target.LotCurrent, autonomous);
				if (!flag7)
				{
					return InteractionTestResult.Tuning_LotAvailability;
				}
			}
			if (availability.HasFlags(Availability.FlagField.DisallowedFromInventory) && mActor.Inventory.Contains(iop.Target))
			{
				return InteractionTestResult.Tuning_InInventory;
			}
			// Autonomous use is blocked when either the actor or the target is in a tomb room,
			// except during posture transitions or when the tuning allows it.
			if (CurrentSearchType != AutonomySearchType.PostureTransition && autonomous && !availability.HasFlags(Availability.FlagField.AllowInTombRoomAutonomous) && (IsActorInTombRoom || TombRoomManager.IsObjectInATombRoom(iop.Target)))
			{
				return InteractionTestResult.Tuning_AutonomousDisableInTombRoom;
			}
			// Both bad-mood cases compare against MoodStrongNegativeValue. The threshold cases use
			// the tuning's own value.
			switch (availability.MoodThresholdType)
			{
			case MoodThresholdType.TrueOnlyIfMoodAboveBad:
				if (mActor.MoodManager.MoodValue < MoodManager.MoodStrongNegativeValue)
				{
					return InteractionTestResult.Tuning_MoodIsBad;
				}
				break;
			case MoodThresholdType.TrueOnlyIfMoodBelowBad:
				if (mActor.MoodManager.MoodValue > MoodManager.MoodStrongNegativeValue)
				{
					return InteractionTestResult.Tuning_MoodIsNotBad;
				}
				break;
			case MoodThresholdType.TrueOnlyIfMoodAboveThreshold:
				if (mActor.MoodManager.MoodValue < availability.MoodThresholdValue)
				{
					return InteractionTestResult.Tuning_MoodTooLow;
				}
				break;
			case MoodThresholdType.TrueOnlyIfMoodBelowThreshold:
				if (mActor.MoodManager.MoodValue > availability.MoodThresholdValue)
				{
					return InteractionTestResult.Tuning_MoodTooHigh;
				}
				break;
			}
			if (availability.OccultRestrictionType != OccultRestrictionType.None)
			{
				if (availability.HasFlags(Availability.FlagField.OccultRestrictionsHumanDisallowed) && mActor.CurrentOccultType == Sims3.UI.Hud.OccultTypes.None && availability.OccultRestrictionType == OccultRestrictionType.Inclusive)
				{
					return InteractionTestResult.Tuning_OccultTypeNotAllowed;
				}
				if (!availability.HasFlags(Availability.FlagField.OccultRestrictionsHumanDisallowed) && mActor.CurrentOccultType == Sims3.UI.Hud.OccultTypes.None && availability.OccultRestrictionType == OccultRestrictionType.Exclusive)
				{
					return InteractionTestResult.Tuning_OccultTypeNotAllowed;
				}
				// Inclusive requires the actor's occult types to be a subset of the allowed ones.
				// With Vampire and Fairy allowed, a Vampire passes and a Vampire-Werewolf fails.
				if ((availability.OccultRestrictions != (availability.OccultRestrictions | mActor.OccultManager.CurrentOccultTypes)) && availability.OccultRestrictionType == OccultRestrictionType.Inclusive)
				{
					return InteractionTestResult.Tuning_OccultTypeNotAllowed;
				}
				// Exclusive fails on any overlap between the actor's occult types and the listed
				// ones.
				if ((availability.OccultRestrictions & mActor.OccultManager.CurrentOccultTypes) != 0 && availability.OccultRestrictionType == OccultRestrictionType.Exclusive)
				{
					return InteractionTestResult.Tuning_OccultTypeNotAllowed;
				}
			}
			return InteractionTestResult.Pass;
		}

		/// <summary>
		/// Decides whether the actor may use the target on the given lot. A null lot, the actor's
		/// home lot, or a lot whose ID is ulong.MaxValue passes once the closed-venue, room and
		/// stray checks pass.
		/// </summary>
		private bool CheckAvailabilityOnLot(InteractionObjectPair iop, Availability availability, Lot lot, bool autonomous)
		{
			if (lot != null)
			{
				// Closed community venues block targets, except those at level int.MaxValue,
				// outdoor targets on level 0, and definitions marked IAllowedOnClosedVenues.
				if (lot.IsCommunityLot && iop.Target.Level != int.MaxValue && (iop.Target.Level != 0 || !iop.Target.IsOutside) && !lot.IsOpenVenue() && iop.InteractionDefinition as IAllowedOnClosedVenues == null)
				{
					return false;
				}
				InteractionDefinition interactionDefinition = iop.InteractionDefinition;
				if (autonomous && !availability.HasFlags(Availability.FlagField.AllowEvenIfNotAllowedInRoomAutonomous) && !(interactionDefinition is IIgnoreIsAllowedInRoomCheck))
				{
					Sim sim = mActor;
					int roomId = iop.Target.RoomId;
					ulong lotId = lot.LotId;
					// For these definitions the target Sim is checked for access to the actor's
					// room and lot, instead of the actor for the target's room.
					if (interactionDefinition is IUseTargetForAutonomousIsAllowedInRoomCheck)
					{
						Sim sim2 = iop.Target as Sim;
						if (sim2 != null)
						{
							sim = sim2;
							roomId = mActor.RoomId;
							lotId = mActor.LotCurrent.LotId;
						}
					}
					if (!sim.IsAllowedInRoom(lotId, roomId))
					{
						return false;
					}
				}
				// An ungreeted stray may only use targets in room 0.
				if (mActor.IsStray && !mActor.IsGreetedOnLot(lot) && iop.Target.RoomId != 0)
				{
					return false;
				}
				// On a foreign lot the allow flags are tried in order. The last rule admits an
				// actor who is inside that lot and not in a public residential room.
				if (lot.LotId != ulong.MaxValue && lot != mActor.LotHome)
				{
					if (availability.HasFlags(Availability.FlagField.AllowOnAllLots))
					{
						return true;
					}
					if (autonomous)
					{
						if (availability.HasFlags(Availability.FlagField.AllowNonGreetedSimsIfObjectOutsideAutonomous) && iop.Target.IsOutside)
						{
							return true;
						}
					}
					else if (availability.HasFlags(Availability.FlagField.AllowNonGreetedSimsIfObjectOutsideUserDirected) && iop.Target.IsOutside)
					{
						return true;
					}
					if (availability.HasFlags(Availability.FlagField.AllowGreetedSims))
					{
						if (mActor.Household != null && lot.IsResidentialLot && mActor.IsGreetedOnLot(lot))
						{
							return true;
						}
						if (iop.Target.IsInPublicResidentialRoom)
						{
							return true;
						}
					}
					if (availability.HasFlags(Availability.FlagField.AllowOnCommunityLots) && lot != null && lot.IsCommunityLot)
					{
						return true;
					}
					if (mActor.LotCurrent == lot && !mActor.IsOutside && !mActor.IsInPublicResidentialRoom)
					{
						return true;
					}
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Pairs with no tuning pass.
		/// </summary>
		public bool CheckAvailabilityOnLot(InteractionObjectPair iop, Lot lot, bool isAutonomous)
		{
			if (iop.Tuning == null)
			{
				return true;
			}
			return CheckAvailabilityOnLot(iop, iop.Tuning.Availability, lot, isAutonomous);
		}

		/// <summary>
		/// Weather, stress and pregnancy checks that may also set a greyed-out tooltip explaining
		/// the failure.
		/// </summary>
		public InteractionTestResult CheckAvailabilityTooltip(InteractionDefinition definition, IGameObject target, Availability availability, InteractionInstanceParameters parameters, Tradeoff tradeoff, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (SeasonsManager.Enabled && target is IDisallowInteractionsInHeavySnow && SeasonsManager.CurrentSnowLevel == SnowLevel.Deep && !SeasonsManager.IsShelteredFromPrecipitation(target))
			{
				greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Sim.LocalizeString(false, "InteractionDisabledHeavySnow"));
				return InteractionTestResult.Special_HeavySnow;
			}
			// A positive SnowLevelValue needs at least that much snow, and a negative one needs
			// less than its absolute value. With 2 and a current level of 1 the check fails as too
			// thin; with -2 and 3 it fails as too thick.
			if (availability.SnowLevelValue != 0)
			{
				// Snow counts only when seasons are enabled and the spot is unsheltered. The spot
				// is the hit point when that point is valid, and the target otherwise.
				SnowLevel snowLevel = SnowLevel.None;
				if (SeasonsManager.Enabled)
				{
					Vector3 mPoint = parameters.Hit.mPoint;
					if (mPoint != Vector3.Empty && mPoint != Vector3.Invalid && mPoint != Vector3.OutOfWorld)
					{
						if (!SeasonsManager.IsShelteredFromPrecipitation(mPoint))
						{
							snowLevel = SeasonsManager.CurrentSnowLevel;
						}
					}
					else if (!SeasonsManager.IsShelteredFromPrecipitation(target))
					{
						snowLevel = SeasonsManager.CurrentSnowLevel;
					}
				}
				SnowLevel snowLevel2 = (SnowLevel)Math.Abs(availability.SnowLevelValue);
				bool flag = true;
				if (availability.SnowLevelValue > 0)
				{
					if (snowLevel < snowLevel2)
					{
						// When there is no snow at all, the check still fails but no tooltip is
						// set.
						if (snowLevel != SnowLevel.None)
						{
							greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Sim.LocalizeString(false, "InteractionDisabledSnowLevelTooThin"));
						}
						flag = false;
					}
				}
				else if (snowLevel >= snowLevel2)
				{
					if (snowLevel != SnowLevel.None)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Sim.LocalizeString(false, "InteractionDisabledSnowLevelTooThick"));
					}
					flag = false;
				}
				if (!flag)
				{
					return InteractionTestResult.Tuning_SnowLevel;
				}
			}
			// A stress-exit interaction fails when the Sim is stressed by mood or motives, while
			// the queue is empty or headed by another stress exit. A Neat Sim cleaning is exempt.
			if (tradeoff.StressExit && (Actor.InteractionQueue.Count == 0 || (Actor.InteractionQueue.GetHeadInteraction().InteractionObjectPair.Tradeoff != null && Actor.InteractionQueue.GetHeadInteraction().InteractionObjectPair.Tradeoff.StressExit)) && (!IsNeat || !(definition is CleanableComponent.ICleaningInteractionDefinition)) && (mActor.MoodManager.StressInteractionTest(ref greyedOutTooltipCallback) || mActor.Motives.StressInteractionTest(ref greyedOutTooltipCallback, tradeoff)))
			{
				return InteractionTestResult.Tuning_TooStressed;
			}
			if (availability.HasFlags(Availability.FlagField.DisallowedIfPregnant) && mActor.SimDescription.IsVisuallyPregnant)
			{
				greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/Actors/Sim:PregnantFailure"));
				return InteractionTestResult.Tuning_Pregnant;
			}
			return InteractionTestResult.Pass;
		}

		/// <summary>
		/// Returns null for an empty name or an unknown name.
		/// </summary>
		public static ScoringFunctionDelegate GetScoringFunction(string functionName)
		{
			ScoringFunctionDelegate value;
			if (functionName != "" && sScoringFunctions.TryGetValue(functionName, out value))
			{
				return value;
			}
			return null;
		}

		/// <summary>
		/// Scans only assemblies marked with TunableAttribute for static methods carrying
		/// ScoringFunctionAttribute and registers each under its method name. A later method with
		/// the same name replaces the earlier one. An assembly whose types cannot be loaded raises
		/// an ApplicationException.
		/// </summary>
		public static void FindAllScoringFunctions()
		{
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			Assembly[] array = assemblies;
			foreach (Assembly assembly in array)
			{
				if (assembly.GetCustomAttributes(typeof(TunableAttribute), true).Length == 0)
				{
					continue;
				}
				string name = new AssemblyName(assembly.FullName).Name;
				Type[] array2 = null;
				try
				{
					array2 = assembly.GetTypes();
				}
				catch (Exception)
				{
					throw new ApplicationException("FindAllScoringFunctions: GetTypes failed for '" + name + "' - this assembly may be dependent on another that was not loaded");
				}
				Type[] array3 = array2;
				foreach (Type type in array3)
				{
					MethodInfo[] methods = type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
					MethodInfo[] array4 = methods;
					foreach (MethodInfo methodInfo in array4)
					{
						if (methodInfo.GetCustomAttributes(typeof(ScoringFunctionAttribute), true).Length <= 0)
						{
							continue;
						}
						string name2 = methodInfo.Name;
						ScoringFunctionDelegate scoringFunctionDelegate = null;
						try
						{
							// A method whose signature does not fit the delegate is still
							// registered, but with a null delegate.
							Delegate obj = Delegate.CreateDelegate(typeof(ScoringFunctionDelegate), methodInfo);
							scoringFunctionDelegate = (obj as ScoringFunctionDelegate);
						}
						catch
						{
						}
						sScoringFunctions[name2] = scoringFunctionDelegate;
					}
				}
			}
		}

		/// <summary>
		/// Multiplies 1 by the outside and admonished factors. Outside and admonished together
		/// gives 0.01 * 1.5 = 0.015.
		/// </summary>
		[ScoringFunctionAttribute]
		public static float HomeworkScoringFunction(Sim actor, InteractionObjectPair iop)
		{
			float num = 1f;
			if (actor.IsOutside)
			{
				num *= kHomeworkScoringMultiplierWhenOutside;
			}
			if (actor.BuffManager.HasElement(BuffNames.Admonished))
			{
				num *= kHomeworkScoringMultiplierWhenAdmonished;
			}
			return num;
		}

		/// <summary>
		/// Starts from the dance target's multiplier. Party animals, Sims with the Blizzard buff
		/// and party guests keep it; everyone else gets a tenth of it.
		/// </summary>
		[ScoringFunctionAttribute]
		public static float HowMuchFunIsDancing(Sim actor, InteractionObjectPair iop)
		{
			float num = 1f;
			IDanceable danceable = iop.Target as IDanceable;
			if (danceable != null)
			{
				num *= danceable.GetDanceMotiveMultiplier();
			}
			if (actor.TraitManager.HasElement(TraitNames.PartyAnimal) || actor.BuffManager.HasElement(BuffNames.Blizzard))
			{
				return num;
			}
			if (Party.GetPartyIAmGuestAt(actor) != null)
			{
				return num;
			}
			return 0.1f * num;
		}

		/// <summary>
		/// Averages over the chair's references and users, counting a base of 1: (1 + 2 * sum of
		/// multipliers) / (1 + count). Two Sims at 0.5 each give (1 + 2) / 3 = 1, and an empty
		/// chair gives 1.
		/// </summary>
		public static float SittingOnChairMultiplier(GameObject chair, Sim actor)
		{
			float num = 1f;
			float num2 = 1f;
			foreach (Sim item in chair.ReferenceList)
			{
				float num3 = actor.SocialComponent.SocializeWithMultiplier(item, Relationship.Get(actor, item, false));
				num += 2f * num3;
				num2 += 1f;
			}
			foreach (Sim item2 in chair.ActorsUsingMe)
			{
				float num4 = actor.SocialComponent.SocializeWithMultiplier(item2, Relationship.Get(actor, item2, false));
				num += 2f * num4;
				num2 += 1f;
			}
			float result = num / num2;
			return result;
		}

		/// <summary>
		/// Household membership and a non-stranger relationship, with its LTR score plus liking,
		/// add up. The sum is capped at 100 and scaled, so the default 0.2 gives at most 20. Self
		/// gives 0.
		/// </summary>
		public static float GetScoreIncreaseForPeopleIKnow(Sim actor, Sim sim)
		{
			if (actor == sim)
			{
				return 0f;
			}
			float num = 0f;
			if (sim.Household == actor.Household)
			{
				num += LTRData.Get(LongTermRelationshipTypes.IMHousehold).Score;
			}
			Relationship relationship = Relationship.Get(actor, sim, false);
			if (relationship != null && relationship.LTR.CurrentLTR != LongTermRelationshipTypes.Stranger)
			{
				float num2 = LTRData.Get(relationship.LTR.CurrentLTR).Score;
				num2 += relationship.LTR.Liking;
				num += num2;
			}
			num = Math.Min(100f, num);
			return num * kAutonomyLTRToScoreMultiplier;
		}

		public void UpdateMotivesWhenTuningsChange()
		{
			mInteractionScorer.UpdateDesiresWhenTuningsChange();
			Motives.UpdateWhenTuningsChange();
		}

		/// <summary>
		/// Removes every desire from the scorer, always taking index 0, then builds fresh motives
		/// on the same scorer.
		/// </summary>
		public void RecreateAllMotives()
		{
			while (mInteractionScorer.mDesires.Count > 0)
			{
				Desire desire = mInteractionScorer.mDesires[0] as Desire;
				mInteractionScorer.RemoveDesire(desire);
			}
			mMotives = new Motives(mActor, mInteractionScorer);
			Motives.CreateMotives(mActor, mInteractionScorer);
		}

		/// <summary>
		/// Setting a trait stamps the time and raises a mood change. Setting Unknown clears the
		/// trait without touching the timestamp. The SimDescription is updated either way.
		/// </summary>
		public TraitNames TraitToDisplay
		{
			get
			{
				return mTraitToDisplay;
			}
			set
			{
				mTraitToDisplay = value;
				if (mTraitToDisplay != TraitNames.Unknown)
				{
					mTimeLastUpdatedTraitToDisplay = SimClock.ElapsedTime(TimeUnit.Hours);
					Actor.MoodManager.TriggerMoodChanged();
				}
				SimDescription simDescription = Actor.SimDescription;
				if (simDescription != null)
				{
					simDescription.UpdateTraitToDisplay(mTraitToDisplay);
				}
			}
		}

		/// <summary>
		/// Plays a one-shot headline effect over the Sim showing the trait's name.
		/// </summary>
		private void SetTraitHeadline(TraitNames trait)
		{
			VisualEffect visualEffect = VisualEffect.Create("traitSplash");
			Actor.ParentHeadlineFx(visualEffect);
			Trait traitFromDictionary = TraitManager.GetTraitFromDictionary(trait);
			string text = traitFromDictionary.TraitName(Actor);
			visualEffect.SetEffectHeadlineTextureOverride(text);
			visualEffect.SubmitOneShotEffect(VisualEffect.TransitionType.HardTransition);
		}

		/// <summary>
		/// Only selectable Sims get a displayed trait.
		/// </summary>
		public void AssignTraitDeterminingLastDecision(InteractionObjectPair iop)
		{
			if (Actor.IsSelectable)
			{
				AssignDeterminingTraitBasedOnOutputs(iop);
				if (iop.InteractionDefinition is IAssignsTraitDeterminingLastDecision)
				{
					(iop.InteractionDefinition as IAssignsTraitDeterminingLastDecision).AssignTraitDeterminingLastDecision(Actor, iop.Target as Sim);
				}
			}
		}

		/// <summary>
		/// Picks the trait linked to the output commodity with the highest positive score. On ties
		/// the earlier output wins, and with no positive score nothing changes.
		/// </summary>
		private void AssignDeterminingTraitBasedOnOutputs(InteractionObjectPair iop)
		{
			if (iop.Tradeoff != null)
			{
				float num = 0f;
				TraitNames traitNames = TraitNames.Unknown;
				foreach (CommodityChange mOutput in iop.Tradeoff.mOutputs)
				{
					TraitNames traitFromCommodity = Trait.GetTraitFromCommodity(mOutput.Commodity);
					if (traitFromCommodity != TraitNames.Unknown)
					{
						float num2 = InteractionScorer.ScoreCommodityChange(mOutput, TradeoffSide.kOutput);
						if (num2 > num)
						{
							traitNames = traitFromCommodity;
							num = num2;
						}
					}
				}
				if (traitNames != TraitNames.Unknown)
				{
					TryToSetTraitToDisplay(traitNames);
				}
			}
		}

		public void SetRandomTraitToDisplay()
		{
			Trait randomElement = mActor.TraitManager.GetRandomElement();
			if (randomElement != null)
			{
				TryToSetTraitToDisplay(randomElement.Guid);
			}
		}

		/// <summary>
		/// An empty slot is filled at once. Otherwise the trait changes only after
		/// kMinTimeToDisplayTrait hours; the default of 0.3 hours is 18 Sim minutes.
		/// </summary>
		public void TryToSetTraitToDisplay(TraitNames trait)
		{
			if (TraitToDisplay == TraitNames.Unknown)
			{
				TraitToDisplay = trait;
				return;
			}
			float num = SimClock.ElapsedTime(TimeUnit.Hours) - mTimeLastUpdatedTraitToDisplay;
			if (num >= kMinTimeToDisplayTrait)
			{
				TraitToDisplay = trait;
			}
		}
	}
}
