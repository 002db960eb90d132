/*
 * Declares nested types and tuning data for the interior designer's Renovation job: enums for
 * where an object came from, what happened to it and how the final report reads, tunable score
 * weights, an Action record for a tracked object, a Requirement that counts progress on one task,
 * and a per-room RoomScore. An Action is built for each object change and passed to
 * Requirement.ActionTaken, which uses CouldBeSatisfiedBy to decide whether the object counts.
 * Bought or placed objects count only when a later Moved action carries the same Action instance.
 * Room and pool edits go through separate add and remove methods instead. Every counted change
 * calls back into the active renovation's FireModelUpdated, and crossing the satisfied threshold
 * calls Occupation.SimCompletedTask or SimUncompletedTask for the renovation's Sim.
 */
using System;
using System.Runtime.CompilerServices;
using System.Reflection;
using Sims3.UI;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Abstracts;
using Sims3.UI.Controller;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.UI.InteriorDesigner;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.UI;
using Sims3.SimIFace.BuildBuy;


namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
    public partial class InteriorDesigner : PortfolioActiveCareer
    {
        public partial class Renovation : Job, IRenovationModel
        {
            #region Instance Classes

            /// <summary>
            /// Where a tracked object came from. Requirement.ActionTaken ignores Existed objects
            /// for Created, Sold and Moved actions, and Action.SignificantlyChanged treats only
            /// Existed objects as possibly unchanged.
            /// </summary>
            public enum Origin
            {
                Bought,
                Existed,
                Owned
            }

            /// <summary>
            /// Kinds of change reported for an object. Requirement.ActionTaken splits them into
            /// changes that start a pending match (Created, RemovedFromFamilyInventory), changes
            /// that undo one (Sold, PlacedInFamilyInventory), the change that confirms it (Moved),
            /// and Grabbed, which it ignores.
            /// </summary>
            public enum ActionType
            {
                Created,
                Grabbed,
                Moved,
                Sold,
                RemovedFromFamilyInventory,
                PlacedInFamilyInventory
            }

            /// <summary>
            /// Invalid is the first member, so a default or unset ReportTone reads as Invalid
            /// rather than as any real tone.
            /// </summary>
            public enum ReportTone
            {
                Invalid,
                Bad,
                Neutral,
                Great
            }

            #region Reflection Stuff

            /// <summary>
            /// Three XP multipliers, one per review tone. With the defaults a bad review gives a
            /// fifth of the base XP, a neutral one the base, and a good one 20 percent more.
            /// </summary>
            [TunableComment("Score Tuning (bad review)")]
            [Tunable]
            public static float kBadReviewXPMultiplier = 0.2f;

            [TunableComment("Score Tuning (neutral review)")]
            [Tunable]
            public static float kNeutralReviewXPMultiplier = 1f;

            [TunableComment("Score Tuning (good review)")]
            [Tunable]
            public static float kGoodReviewXPMultiplier = 1.2f;

            /// <summary>
            /// Four event ids treated as invalidating for any renovation. All of them concern a Sim
            /// dying, being disposed, moving away or changing household.
            /// </summary>
            private static readonly EventTypeId[] kUniversalInvalidatingEvents = new EventTypeId[]
			{
				EventTypeId.kSimDied,
				EventTypeId.kSimDescriptionDisposed,
				EventTypeId.kSimMovedAwayFromTown,
				EventTypeId.kMovedHousehold
			};

            #region Tunables

            /// <summary>
            /// The report score starts from this value before metric points are added or deducted.
            /// </summary>
            [Tunable]
            [TunableComment("Metric Tuning: Final Report: The base report score.")]
            public static float kReportStartingScore = 0f;

            [TunableComment("Metric Tuning: Final Report: If the Sim scores below this number of metric poiints, the review will be Negative.")]
            [Tunable]
            public static float kReportToneThresholdBad = 0f;

            [TunableComment("Metric Tuning: Final Report: If the Sim scores above this number of metric poiints, the review will be Great.")]
            [Tunable]
            public static float kReportToneThresholdGreat = 1000f;

            /// <summary>
            /// Holds six ascending thresholds. kReportBonusAmount below also has six entries, one
            /// for each threshold.
            /// </summary>
            [TunableComment("Metric Tuning: Final Report: If the Sim scores above this number of metric poiints, the Bonus will be awarded.")]
            [Tunable]
            public static float[] kReportThresholdToGetBonus = { 100f, 500f, 1500f, 3000f, 6000f, 10000f };

            /// <summary>
            /// Six Simoleon amounts, one for each entry of kReportThresholdToGetBonus.
            /// </summary>
            [Tunable]
            [TunableComment("Metric Tuning: Final Report: number of Simoleons to award if the player earns a Bonus.")]
            public static int[] kReportBonusAmount = { 50, 100, 250, 500, 1000, 10000 };

            /// <summary>
            /// With the default 0.1, an object that would earn 100 points if bought earns 10 when
            /// it only existed and was moved.
            /// </summary>
            [Tunable]
            [TunableComment("Metric Tuning: General: multiplier applied to points awarded for objects the player moved but didn't actually buy.")]
            public static float kMetricExistingObjectMultiplier = 0.1f;

            [Tunable]
            [TunableComment("Metric Tuning: Snob: Metric Points deducted per Simoleon not spent.")]
            public static float kMetricSnobPointsDeductedPerUnspentSimoleon = 0.1f;

            [Tunable]
            [TunableComment("Metric Tuning: Frugal: Metric Points awarded per Simoleon not spent.")]
            public static float kMetricFrugalPointsAwardedPerUnspentSimoleon = 0.1f;

            [Tunable]
            [TunableComment("Metric Tuning: Evil & Hates the Outdoors: Metric Points awarded per room with no windows.")]
            public static float kMetricEvilPointsAwardedPerWindowlessRoom = 100f;

            [TunableComment("Metric Tuning: LovesTheOutdoors: Metric Points awarded per windows.")]
            [Tunable]
            public static float kMetricLovesTheOutdoorsPointsAwardedPerWindow = 10f;

            [Tunable]
            [TunableComment("Metric Tuning: Artistic: Metric Points awarded per point of look at interestingness.")]
            public static float kMetricArtisticPointsAwardedPerLookAtPoint = 0.1f;

            [TunableComment("Metric Tuning: Bookworm: Metric Points awarded per bookshelf.")]
            [Tunable]
            public static float kMetricBookwormPointsAwardedPerBookshelf = 10f;

            [TunableComment("Metric Tuning: Workaholic: Metric Points awarded per desk.")]
            [Tunable]
            public static float kMetricWorkaholicPointsAwardedPerDesk = 10f;

            [TunableComment("Metric Tuning: Workaholic: Metric Points awarded per computer.")]
            [Tunable]
            public static float kMetricWorkaholicPointsAwardedPerComputer = 10f;

            [TunableComment("Metric Tuning: PartyAnimal: Metric Points awarded per bar, nectar rack, buffet table, or similar object.")]
            [Tunable]
            public static float kMetricPartyAnimalPointsAwardedPerBar = 10f;

            [TunableComment("Metric Tuning: PartyAnimal: Metric Points awarded per stereo (excluding cheap ones).")]
            [Tunable]
            public static float kMetricPartyAnimalPointsAwardedPerNonCheapStereo = 10f;

            [TunableComment("Metric Tuning: Virtuoso: Metric Points awarded per guitar.")]
            [Tunable]
            public static float kMetricVirtuosoPointsAwardedPerGuitar = 10f;

            [TunableComment("Metric Tuning: Virtuoso: Metric Points awarded per stereo.")]
            [Tunable]
            public static float kMetricVirtuosoPointsAwardedPerStereo = 10f;

            [Tunable]
            [TunableComment("Metric Tuning: Technophobe: Metric Points deducted per electronic device.")]
            public static float kMetricTechnophobePointsDeductedPerElectronicDevice = 10f;

            [TunableComment("Metric Tuning: CantStandArt: Metric Points deducted per artwork.")]
            [Tunable]
            public static float kMetricCantStandArtPointsDeductedPerArtwork = 10f;

            [TunableComment("Metric Tuning: CouchPotato: Metric Points awarded per point of comfy.")]
            [Tunable]
            public static float kMetricCouchPotatoPointsAwardedPerComfyPoint = 1f;

            [TunableComment("Metric Tuning: NaturalCook: Metric Points added per non-cheap food prep object.")]
            [Tunable]
            public static float kMetricNaturalCookPointsAwardedPerNonCheapFoodPrepObject = 50f;

            [TunableComment("Metric Tuning: NaturalCook: Metric Points added per non-cheap cooking appliance.")]
            [Tunable]
            public static float kMetricNaturalCookPointsAwardedPerNonCheapCookingAppliance = 100f;

            [TunableComment("Metric Tuning: ComputerWhiz: Metric Points added per non-cheap computer.")]
            [Tunable]
            public static float kMetricComputerWhizPointsAwardedPerNonCheapComputer = 10f;

            [TunableComment("Metric Tuning: EasilyImpressed: Average metric points awarded, regardless of renovation content.")]
            [Tunable]
            public static float kMetricEasilyImpressedAverageAward = 1000f;

            [Tunable]
            [TunableComment("Metric Tuning: Special Items: Metric points awarded per plant.")]
            public static float kMetricSpecialItemsPointsAwardedPerPlant = 100f;

            [TunableComment("Metric Tuning: Special Items: Metric points awarded per rug.")]
            [Tunable]
            public static float kMetricSpecialItemsPointsAwardedPerRug = 10f;

            [Tunable]
            [TunableComment("Metric Tuning: Special Items: Metric points awarded per home-made object.")]
            public static float kMetricSpecialItemsPointsAwardedPerHomeMadeObject = 100f;

            [Tunable]
            [TunableComment("Metric Tuning: Special Items: Metric points awarded per home-made objects' look at point.")]
            public static float kMetricSpecialItemsPointsAwardedPerHomeMadeObjectLookAtInterestingnesForClient = 10f;

            [Tunable]
            [TunableComment("Metric Tuning: Special Items: Metric points awarded per home-made object whose subject is the client.")]
            public static float kMetricSpecialItemsPointsAwardedPerSubjectOfClient = 100f;

            [TunableComment("Metric Tuning: Special Items: Metric points awarded per home-made object whose subject is a member of the client's household.")]
            [Tunable]
            public static float kMetricSpecialItemsPointsAwardedPerSubjectInHousehold = 100f;

            [Tunable]
            [TunableComment("Metric Tuning: Special Items: Metric points awarded per home-made object whose subject is the partner of the client.")]
            public static float kMetricSpecialItemsPointsAwardedPerSubjectOfClientsPartner = 100f;

            [TunableComment("Metric Tuning: Special Items: Metric points awarded per home-made object whose subject is the partner another member of the client's household.")]
            [Tunable]
            public static float kMetricSpecialItemsPointsAwardedPerSubjectOfHouseholdMemberPartner = 100f;

            [Tunable]
            [TunableComment("Metric Tuning: Environment Score: Metric Points deducted per unit of decreased environment score.")]
            public static float kMetricEnvironmentScoreReductionPenalty = 10f;

            [TunableComment("Metric Tuning: Environment Score: Metric Points deducted per unlit room.")]
            [Tunable]
            public static float kMetricEnvironmentScoreUnlitRoomPenalty = 100f;

            [Tunable]
            [TunableComment("Metric Tuning: Environment Score: Metric Points deducted per undecorated.")]
            public static float kMetricEnvironmentScoreUndecoratedRoomPenalty = 100f;

            [TunableComment("Metric Tuning: Room Type: Metric Points deducted for each unsatisfied object requirement.")]
            [Tunable]
            public static float kMetricRoomTypePointsDeductedPerMissingObject = 100f;

            [TunableComment("Metric Tuning: ObjectSlots: Metric Points deducted for each blocked slot.")]
            [Tunable]
            public static float kMetricObjectSlotsPointsDeductedPerSlotObstructed = 100f;

            [Tunable]
            [TunableComment("Metric Tuning: ObjectSlots: Metric Points deducted for object with at least one blocked slot.")]
            public static float kMetricObjectSlotsPointsDeductedPerObjectWithObstructedSlots = 100f;

            [Tunable]
            [TunableComment("Metric Tuning: ObjectSlots: Metric Points deducted for object on an unroutable surface.")]
            public static float kMetricObjectSlotsPointsDeductedPerObjectOnUnroutableSurface = 500f;

            [TunableComment("Metric Tuning: Routability: Metric Points deducted for each unroutable object.")]
            [Tunable]
            public static float kMetricRoutabilityPointsDeductedPerUnreachableObject = 1000f;

            [Tunable]
            [TunableComment("Metric Tuning: Career Level: Metric Points awarded based on player's career level.")]
            public static float kMetricRoutabilityRouteRadiusScalingFactor = 1f;

            /// <summary>
            /// Has eleven entries, so it covers career levels 0 through 10 when indexed by level.
            /// </summary>
            [Tunable]
            [TunableComment("Metric Tuning: Career Level: Metric Points awarded based on player's career level.")]
            public static float[] kMetricDesignerLevelPointsAwardedPerCareerLevel = { 0f, 10f, 20f, 30f, 400f, 500f, 600f, 700f, 8000f, 9000f, 100000f };

            [TunableComment("Metric Tuning: Broken Objects: Metric Points deducted for each broken object placed by the player.")]
            [Tunable]
            public static float kMetricBrokenObjectsPointsDeductedPerBrokenObject = 500f;

            [TunableComment("Metric Tuning: Dirty Objects: Metric Points deducted for each Dirty object placed by the player.")]
            [Tunable]
            public static float kMetricDirtyObjectsPointsDeductedPerDirtyObject = 500f;

            /// <summary>
            /// Each of these two arrays has four entries. Once a count reaches 3, every later count
            /// gets the last value, 125.
            /// </summary>
            [TunableComment("Metric Tuning: Discuss Renovation: Metric Points awarded for discussing renovation with client, indexed by number of interviews completed. Capped at final value.")]
            [Tunable]
            public static float[] kMetricDiscussRenovationPointsAwardedForDiscussingWithClient = { 0f, 50f, 100f, 125f };

            [Tunable]
            [TunableComment("Metric Tuning: Take Measurements: Metric Points awarded for taking measurements of objects, indexed by number of objects or measurement cycles completed. Capped at final value.")]
            public static float[] kMetricTakeMeasurementsPointsAwardedForTakingMeasurements = { 0f, 50f, 100f, 125f };

            #endregion

            /// <summary>
            /// Maps a trait to the method that scores a renovation for that trait. It starts empty
            /// here.
            /// </summary>
            private static PairedListDictionary<TraitNames, MethodInfo> sTraitMetricMethods = new PairedListDictionary<TraitNames, MethodInfo>();

            #endregion

            /// <summary>
            /// Records one change to one object during a renovation. It holds the object, its
            /// origin, the kind of change, its share of the score, and the pose it had when first
            /// seen, which is used to tell whether an existing object really moved.
            /// </summary>
            [Persistable]
            public class Action
            {
                /// <summary>
                /// Always read through the Item property, so the stored object is replaced by its
                /// canonical form before use.
                /// </summary>
                private GameObject mItem;
                /// <summary>
                /// Cached cast of mItem. It is null when the object does not take part in
                /// renovation canonicalization.
                /// </summary>
                private IInteriorDesignerAwareObject mItemIdao;
                public Origin Origin;
                public ActionType Change;
                public float ScoreContribution;
                /// <summary>
                /// The position and forward vector captured in the constructor. They are the
                /// baseline SignificantlyChanged compares against.
                /// </summary>
                private Vector3 mOriginalPosition;
                private Vector3 mOriginalForward;
                public Vector3 LastKnownPosition;

                /// <summary>
                /// Each read canonicalizes first. Writing the property also refreshes the cached
                /// interface cast, so the two fields stay paired.
                /// </summary>
                public GameObject Item
                {
                    get
                    {
                        // Runs on every get, so a caller always sees the object that currently
                        // stands for this item, not the one first stored.
                        CanonicalizeItem();
                        return mItem;
                    }
                    set
                    {
                        mItem = value;
                        // Leaves mItemIdao null for plain objects, which makes later
                        // CanonicalizeItem calls do nothing.
                        mItemIdao = mItem as IInteriorDesignerAwareObject;
                    }
                }

                /// <summary>
                /// Swaps mItem for the object's canonical counterpart and recasts it. If the
                /// canonical object is not itself designer-aware, the cast becomes null and
                /// canonicalization stops for good.
                /// </summary>
                public void CanonicalizeItem()
                {
                    if (mItemIdao != null)
                    {
                        // Recasting after the swap lets a chain of canonical objects be followed
                        // one step per call.
                        mItem = mItemIdao.GetCanonicalObjectForRenovation();
                        mItemIdao = mItem as IInteriorDesignerAwareObject;
                    }
                }

                /// <summary>
                /// Parameterless constructor for persistence; game code uses the three-argument
                /// constructor.
                /// </summary>
                private Action() { /* Private for serialization only! */ }

                /// <summary>
                /// Assigns through the Item property, so the captured pose below is read from the
                /// canonicalized object, not necessarily from the one passed in.
                /// </summary>
                public Action(GameObject item, Origin origin, ActionType change)
                {
                    Item = item;
                    Origin = origin;
                    Change = change;

                    // Captured once at construction and never updated. Later moves are measured
                    // against this first pose.
                    mOriginalPosition = Item.Position;
                    mOriginalForward = Item.ForwardVector;
                }

                /// <summary>
                /// True for any Bought or Owned object. An Existed object counts only if its
                /// position or facing is no longer similar to the captured pose, so an existing
                /// object picked up and set back down in place does not count.
                /// </summary>
                public bool SignificantlyChanged
                {
                    get
                    {
                        if (Origin != Origin.Existed)
                            return true;
                        else
                        {
                            Vector3 currentPosition = Item.Position;

                            // IsSimilarTo allows small differences, so tiny drift from re-placing
                            // does not register as a move. A rotation alone is enough to return
                            // true.
                            if (!currentPosition.IsSimilarTo(mOriginalPosition) || !Item.ForwardVector.IsSimilarTo(mOriginalForward))
                                return true;
                        }
                        return false;
                    }
                }
            }

            /// <summary>
            /// Tracks one renovation task: how many instances are required (mTaskCount), how many
            /// are currently counted (mCompleted), and, for object tasks, which object type fulfils
            /// it. It also serves as the UI model for the task's label and completion state.
            /// </summary>
            [Persistable]
            private class Requirement : IRequirementModel
            {
                /// <summary>
                /// Bit masks tested against an object's BuySubCategoryFlags in CouldBeSatisfiedBy.
                /// kSculptureOrMasksFlags covers more than one bit, so any one of them matches.
                /// </summary>
                private const ulong kOutdoorLightsFlag = 8388608ul;
                private const ulong kFloralFlag = 2147483648ul;
                private const ulong kSculptureOrMasksFlags = 805306368ul;
                private const ulong kPaintingsFlag = 1073741824ul;

                /// <summary>
                /// mTaskCount starts at 0 and grows through IncrementTaskCount. mCompleted can go
                /// above mTaskCount when extra items are added, and below zero after removals.
                /// </summary>
                private TaskId mTaskId;
                private Type mType;
                private int mTaskCount;
                private int mCompleted;
                /// <summary>
                /// The object-arrival Action waiting for its confirming Moved action. It is not
                /// persisted, so a match in progress does not survive a save and load.
                /// </summary>
                [Persistable(false)]
                private Action mPendingAction;

                #region Construction and Init

                /// <summary>
                /// Parameterless constructor for persistence.
                /// </summary>
                private Requirement() { /* Private for serialization only! */ }

                /// <summary>
                /// mType is set only for plain object tasks. Room and pool tasks and the special
                /// object tasks leave it null, and CouldBeSatisfiedBy returns before reading it for
                /// those tasks.
                /// </summary>
                public Requirement(TaskId id)
                {
                    mTaskId = id;

                    // The special tasks are matched by flags or interfaces, not by a single type,
                    // so no type lookup is done for them.
                    if (IsObjectTask && !IsSpecialObjectTask)
                    {
                        mType = InteriorDesigner.GetTypeForTask(mTaskId);
                    }
                }

                #endregion

                #region Accessors

                public TaskId TaskId
                {
                    get { return mTaskId; }
                }

                /// <summary>
                /// NewRoom, NewPool and EnlargePool are met by build actions through RoomAdded and
                /// the Pool methods, not by placing objects. Every other task counts as an object
                /// task.
                /// </summary>
                public bool IsObjectTask
                {
                    get
                    {
                        switch (TaskId)
                        {
                            case TaskId.NewRoom:
                            case TaskId.NewPool:
                            case TaskId.EnlargePool:
                                return false;
                            default:
                                return true;
                        }
                    }
                }

                /// <summary>
                /// Tasks whose match in CouldBeSatisfiedBy uses buy-category flags or several
                /// interfaces instead of mType.
                /// </summary>
                public bool IsSpecialObjectTask
                {
                    get
                    {
                        switch (TaskId)
                        {
                            case TaskId.Flora:
                            case TaskId.LightOutdoor:
                            case TaskId.ShowerOrTub:
                                return true;
                        }
                        return false;
                    }
                }

                /// <summary>
                /// Called once per required instance, so a task needing two objects has this called
                /// twice. Until it is called, Satisfied is already true because 0 &gt;= 0.
                /// </summary>
                public void IncrementTaskCount()
                {
                    mTaskCount++;
                }

                /// <summary>
                /// How far progress is past the requirement. With 3 completed of 2 required it is
                /// 1. It is negative while the task is short, for example -2 with nothing done of 2
                /// required.
                /// </summary>
                public int OverkillAmount
                {
                    get
                    {
                        return mCompleted - mTaskCount;
                    }
                }

                #endregion
                #region Item Matching

                /// <summary>
                /// Two-step matching: an arriving object only becomes pending, and it is counted
                /// when the same Action object later comes back as Moved. Removals cancel a pending
                /// arrival if there is one, and otherwise take away one completed instance. Only
                /// actions this requirement could be satisfied by change its state or fire a model
                /// update.
                /// </summary>
                public void ActionTaken(Action action)
                {
                    bool shouldRemove, shouldAdd;

                    // Chooses whether the action starts a pending arrival (add), undoes one
                    // (remove), or may confirm one (neither).
                    switch (action.Change)
                    {
                        // Objects already on the lot are not counted when created, sold or moved,
                        // so only new work counts toward the task.
                        case ActionType.Created:
                            if (action.Origin == Origin.Existed)
                                return;
                            shouldRemove = false;
                            shouldAdd = true;
                            break;
                        // Unlike Created, this case does not check Origin, so an Existed object
                        // taken from family inventory still becomes pending.
                        case ActionType.RemovedFromFamilyInventory:
                            shouldRemove = false;
                            shouldAdd = true;
                            break;
                        // Selling an object that was already on the lot is ignored, just as it is
                        // not counted when it is created or moved.
                        case ActionType.Sold:
                            if (action.Origin == Origin.Existed)
                                return;
                            shouldRemove = true;
                            shouldAdd = false;
                            break;
                        case ActionType.PlacedInFamilyInventory:
                            shouldRemove = true;
                            shouldAdd = false;
                            break;
                        // Picking an object up does nothing. Only its later placement as Moved
                        // matters.
                        case ActionType.Grabbed:
                            return;
                        // A Moved action that is not pending falls through both flags and can only
                        // confirm a pending match in the branch below.
                        case ActionType.Moved:
                            if (action.Origin == Origin.Existed)
                                return;
                            shouldRemove = false;
                            shouldAdd = false;
                            break;
                        default:
                            return;
                    }

                    // Non-matching objects return without firing an update. Matching ones fire one
                    // even if nothing changed, for example a Moved action that is not the pending
                    // one.
                    if (CouldBeSatisfiedBy(action))
                    {
                        // Only the latest arrival is pending. A second matching arrival replaces
                        // the first before it is confirmed.
                        if (shouldAdd)
                            mPendingAction = action;
						else if (shouldRemove)
						{
							// A pending arrival was never counted, so removing it only clears it.
							// Otherwise one counted instance is taken away. For example, with 2
							// required and 2 counted, removing one leaves 1 and reports the task
							// as uncompleted.
							if (mPendingAction == null)
							{
								mCompleted--;
								if (!Satisfied)
									Occupation.SimUncompletedTask(ActiveRenovation.mSim, mTaskId);
							}
							// A removal clears any pending arrival, even when the removed object
							// is not the one pending.
							mPendingAction = null;
						}
						else if (mPendingAction == action)
						{
							// Confirms the pending arrival only when the Moved action is that same
							// Action instance. The completion call runs before the increment
							// whenever the task is still short, so with 2 required it fires at 0
							// and again at 1, but not at 2.
							if (!Satisfied)
								Occupation.SimCompletedTask(ActiveRenovation.mSim, mTaskId);
							mCompleted++;
							mPendingAction = null;
						}

						// Runs for every matching action so the UI label and checkmark stay
						// current.
						ActiveRenovation.FireModelUpdated();
                    }
                }
                
                /// <summary>
                /// The checks run in order. Flag and interface tests decide the special tasks;
                /// sculptures and paintings get flag tests that may return early; beds exclude
                /// tents; everything else falls through to a type test against mType.
                /// </summary>
                public bool CouldBeSatisfiedBy(Action action)
                {
                    if (!IsObjectTask) return false;
                    // Special tasks return here, before mType, which is null for them, is read.
                    if (TaskId == TaskId.LightOutdoor)
                        return (action.Item.BuySubCategoryFlags & kOutdoorLightsFlag) != 0;
                    if (TaskId == TaskId.ShowerOrTub)
                        return action.Item is IShower || action.Item is IBathtub;
                    if (TaskId == TaskId.Flora)
                        return action.Item is IFlora || (action.Item.BuySubCategoryFlags & kFloralFlag) != 0;
                    // Floral items never count as sculpture, even if they carry sculpture flags.
                    // An item with no sculpture component and no sculpture flags is not rejected
                    // here; it goes on to the mType test.
                    if (TaskId == TaskId.Sculpture)
                    {
                        if ((action.Item.BuySubCategoryFlags & kFloralFlag) != 0)
                            return false;
                        if (action.Item.SculptureComponent != null)
                            return true;
                        if ((action.Item.BuySubCategoryFlags & kSculptureOrMasksFlags) != 0)
                            return true;
                    }
                    // A painting flag is enough to match. Without it, a painting task still falls
                    // through to the mType test.
                    if (TaskId == TaskId.Painting && (action.Item.BuySubCategoryFlags & kPaintingsFlag) != 0)
                        return true;
                    // Tents implement IBed but do not count as beds, so they are rejected before
                    // the type test would accept them.
                    if (TaskId == TaskId.BedDouble || TaskId == TaskId.Bed || TaskId == TaskId.BedSingle) {
                        IBed bed = action.Item as IBed;
                        if(bed != null && bed.IsTent) {
                            return false; // Tent
                        }
                    }
                    // Matches when the item's runtime type is mType or derives from or implements
                    // it.
                    return mType.IsAssignableFrom(action.Item.GetType());
                }

                /// <summary>
                /// Only a NewRoom requirement reacts. The completion call fires only when this
                /// increment crosses into Satisfied, for example 0 to 1 of 1. Rooms added past that
                /// raise mCompleted silently.
                /// </summary>
                public void RoomAdded() {
                    if (TaskId == TaskId.NewRoom)
                    {
                        // Checking before and after the increment fires the completion call once,
                        // at the crossing. ActionTaken instead calls it before the increment.
                        if (!Satisfied)
                        {
                            mCompleted++;
                            if (Satisfied)
                                Occupation.SimCompletedTask(ActiveRenovation.mSim, mTaskId);
                        }
                        else {
                            mCompleted++;
                        }
                        ActiveRenovation.FireModelUpdated();
                    }
                }

                /// <summary>
                /// Mirror of RoomAdded. The uncompleted call fires only when a decrement drops the
                /// requirement from satisfied to unsatisfied, so removing a room that was extra,
                /// such as 2 of 1 going to 1, stays silent.
                /// </summary>
                public void RoomRemoved()
                {
                    if (TaskId == TaskId.NewRoom)
                    {
                        if (Satisfied)
                        {
                            mCompleted--;
                            if (!Satisfied)
                                Occupation.SimUncompletedTask(ActiveRenovation.mSim, mTaskId);
                        }
                        else {
                            mCompleted--;
                        }
                        ActiveRenovation.FireModelUpdated();
                    }
                }

                /// <summary>
                /// Same crossing logic as RoomAdded, for the NewPool task.
                /// </summary>
                internal void PoolAdded()
                {
                    if (TaskId == TaskId.NewPool)
                    {
                        if (!Satisfied)
                        {
                            mCompleted++;
                            if (Satisfied)
                                Occupation.SimCompletedTask(ActiveRenovation.mSim, mTaskId);
                        }
                        else
                        {
                            mCompleted++;
                        }
                        ActiveRenovation.FireModelUpdated();
                    }
                }

                /// <summary>
                /// Same logic as RoomRemoved, for the NewPool task.
                /// </summary>
                internal void PoolRemoved()
                {
                    if (TaskId == TaskId.NewPool)
                    {
                        if (Satisfied)
                        {
                            mCompleted--;
                            if (!Satisfied)
                                Occupation.SimUncompletedTask(ActiveRenovation.mSim, mTaskId);
                        }
                        else
                        {
                            mCompleted--;
                        }
                        ActiveRenovation.FireModelUpdated();
                    }
                }
                /// <summary>
                /// Counts an enlargement toward EnlargePool, firing the completion call only when
                /// the count crosses into Satisfied.
                /// </summary>
                internal void PoolEnlarged()
                {
                    if (TaskId == TaskId.EnlargePool)
                    {
                        if (!Satisfied)
                        {
                            mCompleted++;
                            if (Satisfied)
                                Occupation.SimCompletedTask(ActiveRenovation.mSim, mTaskId);
                        }
                        else
                        {
                            mCompleted++;
                        }
                        ActiveRenovation.FireModelUpdated();
                    }
                }

                /// <summary>
                /// Undoes PoolEnlarged for the EnlargePool task, not for NewPool. It fires the
                /// uncompleted call only on the drop out of Satisfied.
                /// </summary>
                internal void PoolShrunk()
                {
                    if (TaskId == TaskId.EnlargePool)
                    {
                        if (Satisfied)
                        {
                            mCompleted--;
                            if (!Satisfied)
                                Occupation.SimUncompletedTask(ActiveRenovation.mSim, mTaskId);
                        }
                        else
                        {
                            mCompleted--;
                        }
                        ActiveRenovation.FireModelUpdated();
                    }
                }

                #endregion

                #region IRequirementModel

                /// <summary>
                /// Requirements have no thumbnail, so the UI gets the invalid key.
                /// </summary>
                public ThumbnailKey Thumbnail
                {
                    get { return ThumbnailKey.kInvalidThumbnailKey; }
                }

                /// <summary>
                /// A single-instance task shows just its localized name. A multi-instance task uses
                /// the plural name and adds a completion count.
                /// </summary>
                public String Label
                {
                    get
                    {
                        // The plural form is used whenever mTaskCount is not 1, including 0.
                        String label = Occupation.LocalizeTrackedAsString(OccupationNames.InteriorDesigner, mTaskId, mTaskCount != 1);
                        if (mTaskCount == 1)
                            return label;

                        // Clamped so the display stays between 0 and the required count. With 3 of
                        // 2 done it shows 2 of 2; with -1 it shows 0 of 2.
                        int which = MathUtils.Clamp(mCompleted, 0, mTaskCount);
                        return InteriorDesigner.LocalizeString(null, "TaskWithCompletionCount", label, which, mTaskCount);
                    }
                }

                /// <summary>
                /// The same localized name as Label, but never with a completion count.
                /// </summary>
                public String LabelForTns
                {
                    get
                    {
                        return Occupation.LocalizeTrackedAsString(OccupationNames.InteriorDesigner, mTaskId, mTaskCount != 1);
                    }
                }

                /// <summary>
                /// True once counted instances reach the required number, so overshoot still counts
                /// as satisfied.
                /// </summary>
                public Boolean Satisfied
                {
                    get
                    {
                        return mCompleted >= mTaskCount;
                    }
                }

                #endregion
            }

            /// <summary>
            /// Per-room results: environment score, whether the room is lit, and whether it is
            /// decorated. Validity is stored inverted so that default(RoomScore) is valid.
            /// </summary>
            private struct RoomScore
            {
                /// <summary>
                /// Left false in a default struct, so a zeroed RoomScore reports IsValid as true.
                /// </summary>
                private Boolean mbInvalid;
                public Single EnvironmentScore;
                public Boolean IsLit;
                public Boolean IsDecorated;

                public Boolean IsValid
                {
                    get { return !mbInvalid; }
                }

                /// <summary>
                /// Private, so the static instances below are the only ones created with an
                /// explicit validity. Other code can still get a valid, zeroed value from
                /// default(RoomScore).
                /// </summary>
                private RoomScore(Boolean isValid)
                {
                    mbInvalid = !isValid;
                    EnvironmentScore = 0;
                    IsLit = false;
                    IsDecorated = false;
                }

                /// <summary>
                /// Both start zeroed and unlit. Only the validity flag differs. Because RoomScore
                /// is a struct, reading either field hands out a copy.
                /// </summary>
                public static RoomScore EmptyRoomScore = new RoomScore(true);
                public static RoomScore InvalidRoomScore = new RoomScore(false);
            }

            #endregion
        }
    }
}
