/*
 * Runs the babysitter service NPC: a static instance managed by Create and Destroy, plus static
 * helpers that decide moment to moment what a hired babysitter should do. CheckForBabySitting is
 * the entry point. It gathers the lot's household sims, plus daycare children when a daycare
 * workday is running, and checks whether the worker's current interaction involves a child. It may
 * cancel that interaction for a better autonomous action aimed at a child. It then calls
 * AttendToNeedsOfSim for each child at home, which can queue cooking through
 * PushPrepareFoodInteraction or a chat. The remaining overrides set up the hired sim's traits,
 * properties and motives and the situation it runs in, and the tunable fields are exposed through
 * read-only static properties.
 */
using System;
using System.Collections.Generic;

using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.Gameplay.CAS;

namespace Sims3.Gameplay.Services
{
    /// <summary>
    /// Cleaning-service interface plus Service base; the static sBabysitter field holds the
    /// instance returned by Instance.
    /// </summary>
    public class Babysitter : Service, IAmCleaningService
    {
        // Methods
        public Babysitter()
        {
            // Every construction overwrites the static, so Instance reports the most recently
            // built babysitter.
            sBabysitter = this;
        }

        // Methods
        public static void Create()
        {
            // Keeps the service alive only in worlds that allow babysitters; otherwise any
            // existing instance is torn down.
            if (ServiceNPCSpecifications.ValidForCurrentWorld(ServiceType.Babysitter))
            {
                if (sBabysitter == null)
                {
                    sBabysitter = new Babysitter();
                }
                else
                {
                    // An existing instance, such as one restored from a save, is repaired rather
                    // than replaced.
                    sBabysitter.PostLoadFixup();
                }
                return;
            }
            DestroyBabySitter();
        }

        // Methods
        public static void Destroy()
        {
            DestroyBabySitter();
        }

        // Methods
        private static void DestroyBabySitter()
        {
            Service.Destroy(sBabysitter);
            // Clearing the static makes Instance return null and lets the next Create build a
            // fresh instance.
            sBabysitter = null;
        }

        // Methods
        private static string LocalizeString(string name, params object[] parameters)
        {
            // Prefixes the key with the service's table path, e.g. "Foo" is looked up as
            // "Gameplay/Services/Babysitter:Foo".
            return Localization.LocalizeString("Gameplay/Services/Babysitter:" + name, parameters);
        }

        // Properties
        public static Babysitter Instance
        {
            get
            {
                return sBabysitter;
            }
        }

        // Methods
        public static bool CheckForBabySitting(Sim Worker)
        {
            // Uses a throwaway id with no room requirement, so the repeated-interaction rule below
            // never fires from this overload.
            ulong lastInteractionId = 0;
            return CheckForBabySitting(Worker, false, ref lastInteractionId);
        }

        // Methods
        public static bool CheckForBabySitting(Sim Worker, bool RequireBeInSameRoom, ref ulong lastInteractionId)
        {
            // Returns true when the worker's current work already involves a child of this
            // household or daycare group, or when this call queued or requested a change of
            // action. Returns false when there is nobody to watch.
            List<Sim> extendedHouseholdSims = GetExtendedHouseholdSims(Worker.LotCurrent);
            // A lot with no household, or an empty one, yields an empty list, and there is no
            // babysitting to check.
            if (extendedHouseholdSims.Count <= 0)
            {
                return false;
            }
            bool result = false;
            // Cooking, meaning any interaction that satisfies Hunger, suppresses the feeding and
            // chat pushes and the same-room rule.
            bool preparingFood = false;
            if (Worker.CurrentInteraction != null)
            {
                if (Worker.CurrentInteraction.SatisfiesCommodity(CommodityKind.Hunger))
                {
                    preparingFood = true;
                }
                Sim target = Worker.CurrentInteraction.Target as Sim;
                // Direct interaction with a child in the group counts as babysitting, and the
                // autonomy re-check below is skipped.
                if ((target != null) && (target.SimDescription.ChildOrBelow && extendedHouseholdSims.Contains(target)))
                {
                    result = true;
                }
                else
                {
                    GameObject targetObject = Worker.CurrentInteraction.Target as GameObject;
                    if (targetObject != null)
                    {
                        // Sharing an object with a child in use also counts; the loop keeps going
                        // after a match, which only sets the same flag again.
                        foreach (Sim user in targetObject.ActorsUsingMe)
                        {
                            if (extendedHouseholdSims.Contains(user) && user.SimDescription.ChildOrBelow)
                            {
                                result = true;
                            }
                        }
                    }
                    // Only low-priority work (at or below NonCriticalNPCBehavior) may be
                    // displaced. If autonomy finds a child-targeted action that scores
                    // considerably higher, the current interaction is told to end and the caller
                    // sees true.
                    if (Worker.CurrentInteraction.GetPriority().Level <= InteractionPriorityLevel.NonCriticalNPCBehavior)
                    {
                        InteractionInstance instance = Worker.Autonomy.FindBestAction();
                        if ((instance != null) && IsInteractionBetterThanCurrent(Worker, instance))
                        {
                            Worker.AddExitReason(ExitReason.CanceledByScript);
                            return true;
                        }
                    }
                }
            }
            bool childInSameRoom = false;
            foreach (Sim sim in extendedHouseholdSims)
            {
                // Notes whether any child at home shares the worker's room; the flag feeds only
                // the RequireBeInSameRoom rule.
                if (((sim.IsAtHome && sim.SimDescription.ChildOrBelow) && (sim.RoomId == Worker.RoomId)) && !childInSameRoom)
                {
                    childInSameRoom = true;
                }
                // The first child whose needs cause something to be queued ends the scan. The
                // result flag is passed on so that a worker already busy with a child is not
                // pulled into a chat.
                if ((sim.IsAtHome && sim.SimDescription.ChildOrBelow) && AttendToNeedsOfSim(Worker, sim, result, preparingFood))
                {
                    return true;
                }
            }
            // The same-room rule: an interaction survives one check without a child in the room
            // and is finished on the next check if it is still the same one. For example, a first
            // call stores id 42, and a second call that still sees id 42 adds Finished.
            if (((RequireBeInSameRoom && !childInSameRoom) && !preparingFood) && (Worker.CurrentInteraction != null))
            {
                if (Worker.CurrentInteraction.Id == lastInteractionId)
                {
                    Worker.AddExitReason(ExitReason.Finished);
                }
                // The id is recorded even after Finished is added, so the caller's ref value
                // always tracks the latest interaction seen.
                lastInteractionId = Worker.CurrentInteraction.Id;
            }
            return result;
        }

        // Methods
        public static int NumFoodOnLot(Sim Worker, Quality qualityThreshhold)
        {
            // Adds up servings across edible containers at or above the threshold. For containers
            // holding 3 and 2 servings, with only the first at threshold quality, the count is 3.
            int count = 0;
            List<IFoodContainer> list = new List<IFoodContainer>(Worker.LotCurrent.GetObjects<IFoodContainer>());
            foreach (IFoodContainer container in list)
            {
                if (container.IsEdible() && (container.FoodQuality >= qualityThreshhold))
                {
                    count += container.GetNumServingsLeft();
                }
            }
            return count;
        }

        // Methods
        public static bool AttendToNeedsOfSim(Sim Worker, Sim sim, bool attendingToChild, bool preparingFood)
        {
            // Feeding applies only to children old enough to eat served food, and never while the
            // worker is already cooking.
            if ((!preparingFood && !sim.SimDescription.ToddlerOrBelow) && sim.Motives.IsHungry())
            {
                int foodCount = NumFoodOnLot(Worker, Quality.Neutral);
                int hungryCount = ValidHungryHouseholdMembers(Worker).Count;
                // Cooks only when servings are scarce. With 2 Neutral-or-better servings and 3
                // hungry eligible sims it cooks; with 3 and 3 it does not. If no cooking can be
                // queued, the chat check below still runs.
                if ((foodCount < hungryCount) && PrepareFood(Worker, true))
                {
                    return true;
                }
            }
            // A lonely child gets a chat unless the worker is already with a child, is cooking, or
            // is already in the child's conversation.
            if (((sim.Motives.IsLonely() && !attendingToChild) && !preparingFood) && ((sim.Conversation == null) || !sim.Conversation.ContainsSim(Worker)))
            {
                // The current interaction is told to finish, and the chat goes to the front of the
                // queue one priority step above it.
                Worker.AddExitReason(ExitReason.Finished);
                InteractionPriority priority = new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior, GetNewInteractionPriorityValue(Worker));
                Worker.InteractionQueue.AddNext(new SocialInteractionA.Definition("Chat", new string[0], null, false).CreateInstance(sim, Worker, priority, true, true));
                return true;
            }
            return false;
        }

        // Methods
        public static bool PrepareFood(Sim Worker, bool checkForElapsedTime)
        {
            // Cooks a single serving onto a surface, with the worker as both cook and recipient
            // and no recipe key.
            return PushPrepareFoodInteraction(Worker, Worker, null, Recipe.MealQuantity.Single, Recipe.MealDestination.SurfaceOnly);
        }

        // Methods
        public static List<Sim> ValidHungryHouseholdMembers(Sim Worker)
        {
            // Counts children who can be attended to (at home, or on a daycare workday) and who
            // are older than toddler and hungry; AttendToNeedsOfSim compares this count against
            // servings.
            List<Sim> list = new List<Sim>();
            List<Sim> extendedHouseholdSims = GetExtendedHouseholdSims(Worker.LotCurrent);
            foreach (Sim sim in extendedHouseholdSims)
            {
                if ((CanAttendToSim(sim) && !sim.SimDescription.ToddlerOrBelow) && ShouldCountSimAsHungry(sim))
                {
                    list.Add(sim);
                }
            }
            return list;
        }

        // Methods
        public static bool ShouldCountSimAsHungry(Sim sim)
        {
            // Single place for the hunger rule used when counting hungry sims.
            return sim.Motives.IsHungry();
        }

        // Methods
        private static float GetNewInteractionPriorityValue(Sim Worker)
        {
            // Gives pushed interactions a value just above the current one. No interaction, or a
            // Zero-level one, gives 1; a current value of 3.5 gives 4.5.
            InteractionPriority currentPriority = new InteractionPriority(InteractionPriorityLevel.Zero, 0f);
            InteractionInstance currentInteraction = Worker.CurrentInteraction;
            if (currentInteraction != null)
            {
                currentPriority = currentInteraction.GetPriority();
            }
            if (currentPriority.Level == InteractionPriorityLevel.Zero)
            {
                return 1f;
            }
            return (currentPriority.Value + 1f);
        }

        // Methods
        private static bool IsInteractionBetterThanCurrent(Sim Worker, InteractionInstance ii)
        {
            // Precondition: the worker has a current interaction, because its priority value is
            // read. Only actions aimed at a child in the group can win.
            Sim target = ii.Target as Sim;
            List<Sim> extendedHouseholdSims = GetExtendedHouseholdSims(Worker.LotCurrent);
            return (((target != null) && (target.SimDescription.ChildOrBelow && extendedHouseholdSims.Contains(target))) && ii.ScoreIsConsiderablyHigher(Worker.CurrentInteraction.GetPriority().Value));
        }

        // Methods
        public static bool CanAttendToSim(Sim sim)
        {
            // A child in a daycare workday counts wherever they are; anyone else must be at home
            // and a child or younger.
            DaycareWorkdaySituation daycareSituationForChild = DaycareSituation.GetDaycareSituationForChild(sim) as DaycareWorkdaySituation;
            if (daycareSituationForChild != null)
            {
                return true;
            }
            return (sim.IsAtHome && sim.SimDescription.ChildOrBelow);
        }

        // Methods
        public static bool PushPrepareFoodInteraction(Sim Worker, Sim simToCookFor, string recipeKey, Recipe.MealQuantity quantity, Recipe.MealDestination destination)
        {
            // Uses the food-prep object nearest the worker on the current lot; with none on the
            // lot, nothing is queued and false is returned.
            List<IFoodPrepObject> stoveList = new List<IFoodPrepObject>(Worker.LotCurrent.GetObjects<IFoodPrepObject>());
            IFoodPrepObject closestObject = GlobalFunctions.GetClosestObject<IFoodPrepObject>(stoveList, Worker);
            if (closestObject != null)
            {
                InteractionInstance instance = closestObject.CreatePrepareFoodInteraction(Worker, simToCookFor, recipeKey, true, quantity, destination);
                if (instance != null)
                {
                    // Non-critical NPC level, one step above the current value, so the meal
                    // outranks what the worker is doing now.
                    instance.SetPriority(new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior, GetNewInteractionPriorityValue(Worker)));
                    // True is returned once an instance was created and offered to the queue.
                    Worker.InteractionQueue.AddAfterCheckingForDuplicates(instance);
                    return true;
                }
            }
            return false;
        }

        // Properties
        public override ServiceType ServiceType
        {
            get
            {
                return ServiceType.Babysitter;
            }
        }

        // Methods
        public override bool NPCIsAutomaticallyGreeted(Sim sim)
        {
            // Sims tied to a daycare situation are not auto-greeted on arrival.
            DaycareSituation daycareSituationForSim = DaycareSituation.GetDaycareSituationForSim(sim);
            return (daycareSituationForSim == null);
        }

        // Methods
        protected override bool NeedsAssignment(Lot lot)
        {
            // A lot needs a babysitter only when one was requested and none is assigned yet.
            return (IsServiceRequested(lot) && !IsAnySimAssignedToLot(lot));
        }

        // Methods
        protected override ServiceSituation InternalCreateSituation(Lot assignedLot, Sim createdSim, int cost, ObjectGuid requestingSim)
        {
            // The hired sim is marked as fireable before its situation is built.
            createdSim.CanBeFired = true;
            return new BabysitterSituation(this, assignedLot, createdSim, cost);
        }

        // Methods
        protected override void SetServiceNPCProperties(SimDescription simDescription)
        {
            simDescription.CanBeKilledOnJob = false;
            simDescription.Marryable = true;
            simDescription.Contactable = true;
        }

        // Properties
        public override List<CommodityKind> ServiceMotives
        {
            get
            {
                // A new list is built on each read, so callers may change it without affecting
                // later reads.
                return new List<CommodityKind>(new CommodityKind[] {
                CommodityKind.LookAfterBabyOrToddler, 
                CommodityKind.LookAfterChild, 
                CommodityKind.BabysitterClean
            });
            }
        }

        // Methods
        protected override void SetTraits(SimDescription simDescription)
        {
            // Family Oriented is always given, plus two different traits from the four. Removing
            // each pick prevents a repeat: if Slob is drawn first, the second draw comes from the
            // other three.
            simDescription.TraitManager.AddElement(TraitNames.FamilyOriented);
            List<TraitNames> traits = new List<TraitNames>(new TraitNames[] { TraitNames.Flirty, TraitNames.Kleptomaniac, TraitNames.Slob, TraitNames.Charismatic });
            for (int i = 0; i < 2; i++)
            {
                TraitNames trait = RandomUtil.GetRandomObjectFromList<TraitNames>(traits);
                simDescription.TraitManager.AddElement(trait);
                traits.Remove(trait);
            }
        }

        // Methods
        public override string GetServiceTopic(Sim serviceSim)
        {
            return "Babysitter Service";
        }

        // Methods
        public override bool CanRequestServiceFromPhone(Lot lot)
        {
            // The phone offers the service only when the lot's group holds at least one child or
            // younger.
            return ChildrenExist(lot);
        }

        // Methods
        public static List<Sim> GetExtendedHouseholdSims(Lot lot)
        {
            Household household = lot.Household;
            if (household == null)
            {
                // A lot with no household gives a new empty list, so callers can iterate without
                // null checks.
                return new List<Sim>();
            }
            DaycareWorkdaySituation daycareWorkdaySituationForLot = DaycareWorkdaySituation.GetDaycareWorkdaySituationForLot(lot);
            if (daycareWorkdaySituationForLot != null)
            {
                // On a daycare workday the household list is copied before the daycare children
                // are appended, so household.Sims is left as it was.
                List<Sim> list = new List<Sim>(household.Sims);
                list.AddRange(daycareWorkdaySituationForLot.ChildSims);
                return list;
            }
            // Otherwise household.Sims is passed back as is; callers here only read it.
            return household.Sims;
        }

        // Methods
        public static bool ChildrenExist(Lot lot)
        {
            // Returns true at the first child or younger found; an empty group gives false.
            List<Sim> extendedHouseholdSims = GetExtendedHouseholdSims(lot);
            foreach (Sim sim in extendedHouseholdSims)
            {
                if (sim.SimDescription.ChildOrBelow)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Saved record of whether a babysitter is active on the lot and which sim it is.
        /// </summary>
        [Persistable]
        public class BabysitterInformation
        {
            // Fields
            public bool BabysitterActiveOnLot;
            /// <summary>
            /// Starts as the invalid id until a babysitter is recorded.
            /// </summary>
            public ObjectGuid currentBabysitter = ObjectGuid.InvalidObjectGuid;
        }

        // Fields
        [Tunable, TunableComment("End time for babysitter to leave (in 24 hours)")]
        private static int kEndTime = 23;
        [TunableComment("Min time a babysitter will stay (in 24 hours)"), Tunable]
        private static int kMinBabysittingTime = 3;
        private const string sLocalizationKey = "Gameplay/Services/Babysitter";
        /// <summary>
        /// Backing field for Instance, written by the constructor and Create and cleared by
        /// DestroyBabySitter.
        /// </summary>
        private static Babysitter sBabysitter;
        [Tunable, TunableComment("Range:  Autonomy score.  Description:  How much base score an interaction will score if it is more than 0 score if a babysitter would use the same object as a child.")]
        private static float kUseObjectWithChildBaseScore = 5f;
        [Tunable, TunableComment("Range:  Autonomy score.  Description:  How much base score an interaction will score if it is more than 0 score and it is on an object in the same room as a child.")]
        private static float kUseObjectInSameRoomAsChildBaseScore = 5f;
        [TunableComment("Range:  Scoring multiplier.  Description:  How much additionally a baby sitter wants to use objects that a child is using."), Tunable]
        private static float kUseObjectWithChildMultiplier = 2f;
        [Tunable, TunableComment("Range:  Sim minutes.  Description:  How often a babysitter should check for a child or below - if the babysitter does the same interaction for twice the length and doesn't see the child, then add an exit reason!")]
        private static float kBabysitterCheckForChildTime = 10f;
        [Tunable, TunableComment("Range:  Scoring multiplier.  Description:  How much additionally a baby sitter wants to use objects in the same room as a child.")]
        private static float kUseObjectInSameRoomAsChildMultiplier = 2f;
        [Tunable, TunableComment("How important socializing with the baby is (between 0 and 1) when the baby's social motive is maxed")]
        private static float kSocializingScoringFactor = 0.001f;
        /// <summary>
        /// Shared service tuning handed to the base class through the Tuning override.
        /// </summary>
        [Tunable]
        private static ServiceTuning kServiceTuning = new ServiceTuning();
        [Tunable, TunableComment("Time after which babysitter should leave if a parent is home (hours)")]
        private static float kParentsHomeWaitTime = 0.5f;
        [Tunable, TunableComment("Time parents have to be gone after which babysitter will leave should they again return (hours)")]
        private static float kParentsAwayForRealTime = 0.5f;
        [TunableComment("Length of time (in hours) that babysitter waits before routing to lot"), Tunable]
        private static float kDelayBeforeArriving = 0.5f;
        [TunableComment("Length of time (in minutes) that babysitter takes to drive to lot"), Tunable]
        private static float kDriveTime = 5f;

        // Properties
        public static int EndTime
        {
            // Read-only static accessors let other code read the tunables without being able to
            // change them.
            get
            {
                return kEndTime;
            }
        }

        // Properties
        public static int MinBabysittingTime
        {
            get
            {
                return kMinBabysittingTime;
            }
        }

        // Properties
        public static float UseObjectWithChildBaseScore
        {
            get
            {
                return kUseObjectWithChildBaseScore;
            }
        }

        // Properties
        public static float UseObjectInSameRoomAsChildBaseScore
        {
            get
            {
                return kUseObjectInSameRoomAsChildBaseScore;
            }
        }

        // Properties
        public static float UseObjectWithChildMultiplier
        {
            get
            {
                return kUseObjectWithChildMultiplier;
            }
        }

        // Properties
        public static float BabysitterCheckForChildTime
        {
            get
            {
                return kBabysitterCheckForChildTime;
            }
        }

        // Properties
        public static float UseObjectInSameRoomAsChildMultiplier
        {
            get
            {
                return kUseObjectInSameRoomAsChildMultiplier;
            }
        }

        // Properties
        public static float SocializingScoringFactor
        {
            get
            {
                return kSocializingScoringFactor;
            }
        }

        // Properties
        protected override ServiceTuning Tuning
        {
            // The base Service reads its tuning through this override, so every babysitter shares
            // kServiceTuning.
            get
            {
                return kServiceTuning;
            }
        }

        // Properties
        public static float ParentsHomeWaitTime
        {
            get
            {
                return kParentsHomeWaitTime;
            }
        }

        // Properties
        public static float ParentsAwayForRealTime
        {
            get
            {
                return kParentsAwayForRealTime;
            }
        }

        // Properties
        public static float DelayBeforeArriving
        {
            get
            {
                return kDelayBeforeArriving;
            }
        }

        // Properties
        public static float DriveTime
        {
            get
            {
                return kDriveTime;
            }
        }
    }
}
