/*
 * Tracks inventory and game events for an opportunity, builds its localized text, and picks the
 * objects and interactions it offers. Inventory callbacks set mInventoryChanged and tell the
 * tracker UI about changes made for the active sim. LocalizeOpportunityString collects the target,
 * the time window, the relationship requirement, a count or total, and any fish, ingredient or
 * recipe parsed from shared data, and passes them to one localization call. Update is called
 * repeatedly: it tracks the map-tag disabled state and the target time window, clears FX for
 * completed listeners, and can push a GetCaught interaction. Static completion delegates send
 * events to the actor's active opportunity of one category. Collectible and interaction helpers
 * test world objects and interaction definitions against the required items and the
 * interaction-complete listeners.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI.CAS;
using System.Linq;

namespace Sims3.Gameplay.Opportunities
{
    public partial class Opportunity : IHasGuid<OpportunityNames>, IPersistPostLoad
    {
        /// <summary>
        /// Unsubscribes InventoryEventCallback from the destination inventory; if
        /// mDestinationInventory is null it does nothing, including for cameras.
        /// </summary>
        private void RemoveInventoryEventCallbacks()
        {
            if (mDestinationInventory != null)
            {
                mDestinationInventory.EventCallback -= InventoryEventCallback;

                // For camera destinations, every camera held in the inventory has its own
                // inventory, so the handler is removed from each of those too. Removing a handler
                // that was never added is a no-op for C# events, so this is harmless for cameras
                // that were never hooked.
                if (DestinationInventoryType == Opportunity.OpportunitySharedData.DestinationInventoryType.CameraInventory)
                {
                    List<ICamera> cameras = DestinationInventory.FindAll<ICamera>(false, Inventory.ObjectHasInventory);

                    foreach (ICamera camera in cameras)
                    {
                        camera.Inventory.EventCallback -= InventoryEventCallback;
                    }
                }
            }
        }

        /// <summary>
        /// Callback to signal that something in a destination inventory has changed
        /// </summary>
        /// <param name="stackNumber">stack whose count was modified</param>
        /// <param name="inventoryEvent">event type that triggered the callback</param>
        /// <param name="obj">object that triggered this callback. If the callback is on an inventory this will be a stack.</param>
        public void InventoryEventCallback(uint stackNumber, InventoryEvent inventoryEvent, IGameObject obj)
        {
            // Only stack count changes count: stacks added to, removed from, created or deleted.
            // All other inventory events are ignored and leave the flag unchanged.
            if (inventoryEvent == InventoryEvent.kStackAddedTo ||
                inventoryEvent == InventoryEvent.kStackRemovedFrom ||
                inventoryEvent == InventoryEvent.kStackCreated ||
                inventoryEvent == InventoryEvent.kStackDeleted)
            {
                // The flag is set for any actor, but the tracker model is told only when this
                // opportunity belongs to the active sim, so other sims' changes cause no UI
                // refresh.
                mInventoryChanged = true;

                if (Actor == Sim.ActiveActor)
                {
                    OpportunityTrackerModel.FireOpportunitiesChanged();
                }
            }
        }

        /// <summary>
        /// Works out the target for the text. TargetObject wins when set. Otherwise the suspended
        /// sim is used if there is one, and CustomTarget if not. The exception is a CustomTarget
        /// that is a Recipe: then the target stays null. For example, with TargetObject null, no
        /// suspended sim and a Recipe as CustomTarget, the target argument passed on is null.
        /// </summary>
        String LocalizeOpportunityString(String key)
        {
            Object target = TargetObject;

            if (TargetObject == null && !(CustomTarget is Recipe))
            {
                target = (mSuspendedSim == null ? CustomTarget : mSuspendedSim);
            }

            // A required-item count is passed only when exactly one count exists; an empty list or
            // several counts pass 0.
            List<int> itemsRequired = TargetInteractionNumberItemsRequiredList();

            // The gender flags are, in order, actor, target and source. A null actor, or an object
            // that is not an INameProxy, counts as not female. The source argument falls back to
            // CustomSource when SourceObject is null.
            return Localization.LocalizeString(
                new bool[] { Actor != null ? Actor.IsFemale : false, IsObjectFemale(target), IsObjectFemale(SourceObject) },
                key,
                target,
                Actor,
                GetTargetName(),
                TargetInteractionStartAbsoluteTime,
                TargetInteractionEndAbsoluteTime,
                String.Empty,
                CustomTarget,
                RelationshipRequirement(),
                OpportunityDateAndTime,
                itemsRequired.Count == 1 ? itemsRequired[0] : 0,
                Total(),
                SetupObject,
                TotalAsTime(),
                FishRequired,
                IngredientRequired,
                RecipeRequired,
                SourceObject ?? CustomSource,
                this);
        }

        /// <summary>
        /// Returns true only for an INameProxy that reports female; null and any other type return
        /// false.
        /// </summary>
        public static bool IsObjectFemale(object targetParam)
        {
            INameProxy name = targetParam as INameProxy;

            return name != null && name.IsFemale;
        }

        #region AbsoluteTimes
        /// <summary>
        /// Wraps the shared start and end times in the token types used by localization; the end
        /// uses AbsoluteTimeEnd rather than AbsoluteTime.
        /// </summary>
        AbsoluteTime TargetInteractionStartAbsoluteTime
        {
            get
            {
                return new AbsoluteTime(mSharedData.mTargetInteractionStartTime);
            }
        }

        AbsoluteTimeEnd TargetInteractionEndAbsoluteTime
        {
            get
            {
                return new AbsoluteTimeEnd(mSharedData.mTargetInteractionEndTime);
            }
        }

        RelativeTime TargetInteractionRelativeTime
        {
            get
            {
                return new RelativeTime(mSharedData.mTargetInteractionLength);
            }
        }
        #endregion

        /// <summary>
        /// Returns an LTRType for the first event of type kRelationshipLTRChanged, or null when
        /// EventList is null or has no such event. Actor.IsFemale is read without a null check, so
        /// Actor must be set whenever a matching event exists.
        /// </summary>
        LTRType RelationshipRequirement()
        {
            if (EventList == null)
            {
                return null;
            }

            foreach (Opportunity.OpportunitySharedData.EventInfo eventInfo in EventList)
            {
                if (eventInfo.mEventId == EventTypeId.kRelationshipLTRChanged)
                {
                    // Because `as` binds tighter than `??`, this is (TargetObject as Sim) ??
                    // (SourceObject as Sim). A sim target is preferred over a sim source.
                    Sim simTarget = TargetObject as Sim ?? SourceObject as Sim;

                    if (simTarget != null)
                    {
                        return new LTRType(eventInfo.mData, Actor.IsFemale, simTarget.IsFemale);
                    }
                    else if (mSuspendedSim != null)
                    {
                        // With no sim target or source, the suspended sim supplies the other
                        // gender. With none of the three, the other gender is treated as not
                        // female.
                        return new LTRType(eventInfo.mData, Actor.IsFemale, mSuspendedSim.IsFemale);
                    }
                    else
                    {
                        return new LTRType(eventInfo.mData, Actor.IsFemale, false);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Multiplies Total() by 60 before wrapping it. For example, a total of 2 gives
        /// RelativeTime(120).
        /// </summary>
        private RelativeTime TotalAsTime()
        {
            return new RelativeTime(Total() * 60);
        }

        /// <summary>
        /// Takes the count or total from the first source that has one. First comes the mGuid of
        /// the first totaled or count listener event, converted to float. Next comes the first
        /// required item whose data parses as a number. Last is mCountOrTotal. A null EventList
        /// returns 0 at once and skips the later fallbacks.
        /// </summary>
        private float Total()
        {
            if (EventList == null) return 0.0f;

            foreach (Opportunity.OpportunitySharedData.EventInfo eventInfo in EventList)
            {
                if (eventInfo.mListenerType == Opportunity.OpportunitySharedData.ListenerType.TotaledListener ||
                    eventInfo.mListenerType == Opportunity.OpportunitySharedData.ListenerType.TotaledListenerOneShot
                    || eventInfo.mListenerType == Opportunity.OpportunitySharedData.ListenerType.CountListener
                    || eventInfo.mListenerType == Opportunity.OpportunitySharedData.ListenerType.CountListenerDistinct)
                {
                    return eventInfo.mGuid;
                }
            }

            if (mSharedData.mRequiredItems != null)
            {
                foreach (Opportunity.OpportunitySharedData.RequiredItem ri in mSharedData.mRequiredItems)
                {
                    float total = 0.0f;
                    // Items whose data is not a plain number, such as a comma list, fail to parse
                    // and are skipped. The loop then moves on to the next item, and in the end to
                    // mCountOrTotal.
                    if (float.TryParse(ri.mTargetInteractionItemData, out total))
                    {
                        return total;
                    }
                }
            }

            return mSharedData.mCountOrTotal;
        }

        /// <summary>
        /// Returns the FishData of the first fish-type required item that names a known FishType in
        /// its first comma field. Items that fail any step are skipped rather than ending the
        /// search. The result is null if none match or there are no required items.
        /// </summary>
        FishData FishRequired
        {
            get
            {
                if (mSharedData.mRequiredItems == null)
                {
                    return null;
                }

                foreach (OpportunitySharedData.RequiredItem ri in mSharedData.mRequiredItems)
                {
                    if (OpportunitySharedData.GetItemTypeFromOpportunityTargetInteractionItemType(ri.mTargetInteractionItemRequiredType) == OpportunityManager.sFishType)
                    {
                        String[] fishData = null;
                        // fishData[0] is read only after parsing succeeds.
                        if (ParserFunctions.ParseCommaSeparatedString(ri.mTargetInteractionItemData, out fishData, false))
                        {
                            FishType fishType = FishType.None;
                            // "Any" is rejected explicitly, so wildcard fish entries never resolve
                            // to specific data. Names that don't parse as a FishType, or that have
                            // no entry in Fish.sFishData, fall through to the next item.
                            if (fishData[0] != "Any" &&
                                ParserFunctions.TryParseEnum<FishType>(fishData[0], out fishType, FishType.None))
                            {
                                FishData data = null;
                                if (Fish.sFishData.TryGetValue(fishType, out data))
                                {
                                    return data;
                                }
                            }
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Same search as FishRequired, applied to ingredient-type items. The first comma field is
        /// looked up as a key in IngredientData.NameToDataMap, and the first hit wins.
        /// </summary>
        IngredientData IngredientRequired
        {
            get
            {
                if (mSharedData.mRequiredItems == null)
                {
                    return null;
                }

                foreach (OpportunitySharedData.RequiredItem ri in mSharedData.mRequiredItems)
                {
                    if (OpportunitySharedData.GetItemTypeFromOpportunityTargetInteractionItemType(ri.mTargetInteractionItemRequiredType) == OpportunityManager.sIngredientType)
                    {
                        String[] data = null;

                        if (ParserFunctions.ParseCommaSeparatedString(ri.mTargetInteractionItemData, out data, false))
                        {
                            IngredientData ingredientData = null;
                            if (IngredientData.NameToDataMap.TryGetValue(data[0], out ingredientData))
                            {
                                return ingredientData;
                            }
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Same search for recipes. Any of the three food item types (any, group or single)
        /// qualifies, and the first comma field is looked up in Recipe.NameToRecipeHash.
        /// </summary>
        Recipe RecipeRequired
        {
            get
            {
                if (mSharedData.mRequiredItems == null)
                {
                    return null;
                }

                foreach (OpportunitySharedData.RequiredItem ri in this.mSharedData.mRequiredItems)
                {
                    Type itemType = OpportunitySharedData.GetItemTypeFromOpportunityTargetInteractionItemType(ri.mTargetInteractionItemRequiredType);

                    if (itemType == OpportunityManager.sFoodAnyType ||
                        itemType == OpportunityManager.sFoodGroupType ||
                        itemType == OpportunityManager.sFoodSingleType)
                    {
                        String[] data = null;
                        if (ParserFunctions.ParseCommaSeparatedString(ri.mTargetInteractionItemData, out data, false))
                        {
                            Recipe recipeData = null;
                            if (Recipe.NameToRecipeHash.TryGetValue(data[0], out recipeData))
                            {
                                return recipeData;
                            }
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// This determines if the map tag for this opportunity should be disabled.
        /// Currently it only applies when the target is a sim and the partial
        /// deliver test fails for that sim.
        /// </summary>
        public bool ShouldShowMaptagDisabled
        {
            // Only sim targets can be disabled. The tag is disabled when the partial deliver test
            // fails for the actor and that sim. The greyed-out tooltip the test may fill is thrown
            // away.
            get
            {
                Sim simtarget = TargetObject as Sim;

                if (simtarget != null)
                {

                    Sims3.SimIFace.GreyedOutTooltipCallback mTooltip = null;

                    return !DeliverOpportunityBase.DeliverOpportunityPartialTest(Actor, simtarget, this, ref mTooltip);
                }

                return false;
            }
        }

        /// <summary>
        /// Finds reward text by following redirects in order. First comes the mShowRewardForOpp
        /// opportunity, then this data's own win rewards list. Last, for quietly triggered
        /// opportunities, it follows the opportunity their completion triggers, recursively. If
        /// nothing applies, including null sharedData, it returns RewardTextOnly with no rewards
        /// list.
        /// </summary>
        public static string GetRewardText(Opportunity.OpportunitySharedData sharedData, Sim actor, GameObject targetObject, GameObject sourceObject)
        {
            if (sharedData != null)
            {
                if (sharedData.mShowRewardForOpp != OpportunityNames.Undefined)
                {
                    // If the redirect opportunity can't be found, the method continues with this
                    // opportunity's own data instead of failing.
                    Opportunity rewardOpp = OpportunityManager.GetStaticOpportunity(sharedData.mShowRewardForOpp);
                    if (rewardOpp != null)
                    {
                        return GetRewardText(rewardOpp.SharedData, actor, targetObject, sourceObject);
                    }
                }

                if (sharedData.mWinRewardsList != null)
                {
                    return RewardsManager.RewardTextOnly(sharedData.mWinRewardsList, actor, targetObject);
                }

                if (sharedData.HasFlags(Opportunity.OpportunitySharedData.FlagField.TriggerQuietly))
                {
                    OpportunityNames triggeredName = sharedData.mCompletionTriggerOpportunity;
                    if (triggeredName != OpportunityNames.Undefined)
                    {
                        Opportunity triggeredOpp = OpportunityManager.GetStaticOpportunity(triggeredName);
                        if (triggeredOpp != null)
                        {
                            // Example: A triggers B quietly, and B's target type is
                            // PreviousSource. B's text is then built with A's source object as its
                            // target, which matches the target B would receive.
                            if (triggeredOpp.SharedData.mTargetType == OpportunityTargetTypes.PreviousSource)
                            {
                                targetObject = sourceObject;
                            }
                            return GetRewardText(triggeredOpp.SharedData, actor, targetObject, sourceObject);
                        }
                    }
                }
            }

            return RewardsManager.RewardTextOnly(null, actor, targetObject);
        }

        /// <summary>
        /// Location and Social both map to Special; any type not listed maps to None.
        /// </summary>
        public static OpportunityCategory OpportunityTypeAsCategory(OpportunityType type)
        {
            switch (type)
            {
                case OpportunityType.Career:
                    return OpportunityCategory.Career;
                case OpportunityType.Skill:
                    return OpportunityCategory.Skill;
                case OpportunityType.Location:
                case OpportunityType.Social:
                    return OpportunityCategory.Special;
                case OpportunityType.AdventureChina:
                    return OpportunityCategory.AdventureChina;
                case OpportunityType.AdventureEgypt:
                    return OpportunityCategory.AdventureEgypt;
                case OpportunityType.AdventureFrance:
                    return OpportunityCategory.AdventureFrance;
                case OpportunityType.SocialGroup:
                    return OpportunityCategory.SocialGroup;
                case OpportunityType.DayJob:
                    return OpportunityCategory.DayJob;
                case OpportunityType.Dare:
                    return OpportunityCategory.Dare;
                default:
                    return OpportunityCategory.None;
            }
        }

        public void Update()
        {
            // Only refresh the map tag when the disabled state actually changes
            bool shouldDisableMap = ShouldShowMaptagDisabled;

            // The new state is cached even when this actor is not the active sim or there is no
            // target. A later switch to this sim therefore triggers no refresh until the state
            // changes again.
            if (shouldDisableMap != mShouldShowMaptagDisabledOnLastUpdate)
            {
                mShouldShowMaptagDisabledOnLastUpdate = shouldDisableMap;

                if (Actor == Sim.ActiveActor &&
                    Sim.ActiveActor.MapTagManager != null &&
                    TargetObject != null)
                {
                    Sim.ActiveActor.MapTagManager.RefreshTag(TargetObject);
                }
            }

            // mbUpdateTrackerCalled makes the notification fire on each edge only: once when the
            // clock enters the target interaction window, and once when it leaves. Calls made
            // inside or outside the window send nothing more.
            if (SimClock.IsTimeBetweenTimes(TargetInteractionStartTime, TargetInteractionEndTime))
            {
                if (!mbUpdateTrackerCalled)
                {
                    OpportunityTrackerModel.FireOpportunitiesChanged();
                    mbUpdateTrackerCalled = true;
                }
            }
            else if (mbUpdateTrackerCalled)
            {
                OpportunityTrackerModel.FireOpportunitiesChanged();
                mbUpdateTrackerCalled = false;
            }

            // Adventure FX belongs to individual listeners; it is removed once its listener is
            // completed. Listeners without FX entries are left untouched.
            foreach (EventListener listener in mListenerList)
            {
                if (listener.IsCompleted && mAdventureFxDictionary.ContainsKey(listener))
                {
                    RemoveAdventureFx(listener);
                }
            }

            // For completion events that need the source sim in a rabbit hole, a GetCaught
            // interaction is pushed on the source sim. This happens only when the source is a Sim,
            // the target is a RabbitHole, and ShouldPushOnSim allows it. Whether it is pushed
            // again on later calls depends entirely on ShouldPushOnSim.
            if (CompletionEvent is OpportunitySharedData.RequresSourceSimInRHEventInfo)
            {
                Sim source = SourceObject as Sim;
                RabbitHole rabbitHole = TargetObject as RabbitHole;

                if (source != null && rabbitHole != null && RabbitHole.GetCaught.ShouldPushOnSim(source, rabbitHole))
                {
                    // The interaction is created with RequiredNPCBehavior priority and placed next
                    // in the source sim's queue.
                    RabbitHole.GetCaught getCaught = RabbitHole.GetCaught.Definition.Singleton.CreateInstance(rabbitHole, source, new InteractionPriority(InteractionPriorityLevel.RequiredNPCBehavior), true, true) as RabbitHole.GetCaught;

                    if (getCaught != null)
                    {
                        // Links the interaction back to this opportunity before it is queued.
                        getCaught.AssociatedOpportunity = this;

                        source.InteractionQueue.AddNext(getCaught);
                    }
                }
            }
        }

        /// <summary>
        /// Default event delegate. This is provided for completing an opportunity
        /// without any processing of the event by Opportunity class.
        /// </summary>
        /// <returns>By default, this delegate always removes itself.</returns>
        public static ListenerAction DefaultDelegate(Event e)
        {
            return ListenerAction.Remove;
        }

        /// <summary>
        /// A delegate that just runs ProcessCompletionEventDelegate using an opportunity category
        /// of career. Used to simplify using ProcessCompletionEventDelegate outside of Opportunity class.
        /// </summary>
        public static ListenerAction ProcessCompletionEventDelegateCareer(Event e)
        {
            return ProcessCompletionEventDelegate(OpportunityCategory.Career, e);
        }

        /// <summary>
        /// A delegate that just runs ProcessCompletionEventDelegate using an opportunity category
        /// of skill. Used to simplify using ProcessCompletionEventDelegate outside of Opportunity class.
        /// </summary>
        public static ListenerAction ProcessCompletionEventDelegateSkill(Event e)
        {
            return ProcessCompletionEventDelegate(OpportunityCategory.Skill, e);
        }

        /// <summary>
        /// A delegate that just runs ProcessCompletionEventDelegate using an opportunity category
        /// of special. Used to simplify using ProcessCompletionEventDelegate outside of Opportunity class.
        /// </summary>
        public static ListenerAction ProcessCompletionEventDelegateSpecial(Event e)
        {
            return ProcessCompletionEventDelegate(OpportunityCategory.Special, e);
        }

        /// <summary>
        /// A delegate that just runs ProcessCompletionEventDelegate using an opportunity category
        /// of Adventure China. Used to simplify using ProcessCompletionEventDelegate outside of Opportunity class.
        /// </summary>
        public static ListenerAction ProcessCompletionEventDelegateAdventureChina(Event e)
        {
            return ProcessCompletionEventDelegate(OpportunityCategory.AdventureChina, e);
        }

        /// <summary>
        /// A delegate that just runs ProcessCompletionEventDelegate using an opportunity category
        /// of Adventure Egypt. Used to simplify using ProcessCompletionEventDelegate outside of Opportunity class.
        /// </summary>
        public static ListenerAction ProcessCompletionEventDelegateAdventureEgypt(Event e)
        {
            return ProcessCompletionEventDelegate(OpportunityCategory.AdventureEgypt, e);
        }

        /// <summary>
        /// A delegate that just runs ProcessCompletionEventDelegate using an opportunity category
        /// of Adventure France. Used to simplify using ProcessCompletionEventDelegate outside of Opportunity class.
        /// </summary>
        public static ListenerAction ProcessCompletionEventDelegateAdventureFrance(Event e)
        {
            return ProcessCompletionEventDelegate(OpportunityCategory.AdventureFrance, e);
        }

        /// <summary>
        /// A delegate that just runs ProcessCompletionEventDelegate using an opportunity category
        /// of social group. Used to simplify using ProcessCompletionEventDelegate outside of Opportunity class.
        /// </summary>
        public static ListenerAction ProcessCompletionEventDelegateSocialGroup(Event e)
        {
            return ProcessCompletionEventDelegate(OpportunityCategory.SocialGroup, e);
        }

        /// <summary>
        /// A delegate that just runs ProcessCompletionEventDelegate using an opportunity category
        /// of Day Job. Used to simplify using ProcessCompletionEventDelegate outside of Opportunity class.
        /// </summary>
        public static ListenerAction ProcessCompletionEventDelegateDayJob(Event e)
        {
            return ProcessCompletionEventDelegate(OpportunityCategory.DayJob, e);
        }

        /// <summary>
        /// A delegate that just runs ProcessCompletionEventDelegate using an opportunity category
        /// of dare. Used to simplify using ProcessCompletionEventDelegate outside of Opportunity class.
        /// </summary>
        public static ListenerAction ProcessCompletionEventDelegateDare(Event e)
        {
            return ProcessCompletionEventDelegate(OpportunityCategory.Dare, e);
        }

        /// <summary>
        /// Generic delegate to process an event and check if a completion event has occurred by
        /// testing the active opportunity of the given category for the event's actor.
        /// </summary>
        /// <param name="e">Event to process that might contain the opportunity completion event</param>
        /// <param name="category">The category of the opportunity being processed</param>
        private static ListenerAction ProcessCompletionEventDelegate(OpportunityCategory category, Event e)
        {
            // The listener is kept whenever the event has no Sim actor, or that sim has no active
            // opportunity of this category. Otherwise the active opportunity decides. If it has no
            // procedural test, IsValid checks its own actor and target, and success removes the
            // listener. If it has one, the delegate is called with the event's sim instead, and
            // true removes the listener.
            Sim actor = e.Actor as Sim;
            if (actor != null && actor.HasOpportunity(category))
            {
                Opportunity currentOpp = actor.OpportunityManager.GetActiveOpportunity(category);
                if (currentOpp.TargetProceduralTestDelegate == null)
                {
                    if (currentOpp.IsValid(currentOpp.Actor, currentOpp.TargetObject, false))
                    {
                        return ListenerAction.Remove;
                    }
                    else
                    {
                        return ListenerAction.Keep;
                    }
                }
                else
                {
                    if (currentOpp.TargetProceduralTestDelegate(actor, currentOpp.TargetObject, currentOpp))
                    {
                        return ListenerAction.Remove;
                    }
                    else
                    {
                        return ListenerAction.Keep;
                    }
                }
            }

            return ListenerAction.Keep;
        }

        /// <summary>
        /// Returns the opportunity's Guid as text.
        /// </summary>
        public override String ToString()
        {
            return Guid.ToString();
        }

        #region Adventures - Getting Collectibles

        /// <summary>
        /// Collects candidate world objects for each required item type: metals, gems, rocks or
        /// insect jigs. Objects are added only once, so two Metal requirements query all metals
        /// twice but list each metal a single time. Each candidate is then kept only if
        /// IsObjectValidForAnAdventureCollectibleMaptag accepts it. With no required items, the
        /// result is empty.
        /// </summary>
        public List<GameObject> CollectiblesForOpp()
        {
            List<IGameObject> potentialCollectibles = new List<IGameObject>();

            if (this.mSharedData.mRequiredItems != null)
            {
                for (int i = 0; i < this.mSharedData.mRequiredItems.Count; i++)
                {
                    OpportunityTargetInteractionItemTypes requiredInteractionItemType = TargetInteractionItemRequiredType(i);

                    if (requiredInteractionItemType == OpportunityTargetInteractionItemTypes.Metal)
                    {
                        ICollection<IMetal> metalCollectibles = Sims3.Gameplay.Queries.GetObjects<IMetal>();
                        foreach (IMetal metal in metalCollectibles)
                        {
                            if (!potentialCollectibles.Contains(metal))
                            {
                                potentialCollectibles.Add(metal);
                            }
                        }
                    }
                    else if (requiredInteractionItemType == OpportunityTargetInteractionItemTypes.Gem)
                    {
                        ICollection<IGem> gemCollectibles = Sims3.Gameplay.Queries.GetObjects<IGem>();
                        foreach (IGem gem in gemCollectibles)
                        {
                            if (!potentialCollectibles.Contains(gem))
                            {
                                potentialCollectibles.Add(gem);
                            }
                        }
                    }
                    else if (requiredInteractionItemType == OpportunityTargetInteractionItemTypes.Rock)
                    {
                        ICollection<IRock> rockCollectibles = Sims3.Gameplay.Queries.GetObjects<IRock>();
                        foreach (IRock rock in rockCollectibles)
                        {
                            if (!potentialCollectibles.Contains(rock))
                            {
                                potentialCollectibles.Add(rock);
                            }
                        }
                    }
                    else if (requiredInteractionItemType == OpportunityTargetInteractionItemTypes.Insect)
                    {
                        ICollection<IInsectJig> insectJigs = Sims3.Gameplay.Queries.GetObjects<IInsectJig>();

                        foreach (IInsectJig jig in insectJigs)
                        {
                            if (!potentialCollectibles.Contains(jig))
                            {
                                potentialCollectibles.Add(jig);
                            }
                        }
                    }
                }
            }

            // Candidates that are not GameObject instances are dropped here, as are those that
            // fail the per-item validity test.
            List<GameObject> list = new List<GameObject>();
            foreach (IGameObject gameObject in potentialCollectibles)
            {
                GameObject obj = gameObject as GameObject;
                if (obj != null && IsObjectValidForAnAdventureCollectibleMaptag(obj))
                {
                    list.Add(obj);
                }
            }
            return list;
        }

        /// <summary>
        /// A collectible qualifies for a map tag only if it is out of any inventory, outdoors and
        /// in the world.
        /// </summary>
        public static bool GeneralAdventureCollectibleMaptagTest(IGameObject obj)
        {
            return !obj.InInventory && obj.IsOutside && obj.InWorld;
        }

        /// <summary>
        /// Returns true for the first required item whose type matches the object's interface and
        /// whose checks pass. With no required items it returns false.
        /// </summary>
        public bool IsObjectValidForAnAdventureCollectibleMaptag(IGameObject obj)
        {
            if (this.mSharedData.mRequiredItems == null)
            {
                return false;
            }

            for (int i = 0; i < this.mSharedData.mRequiredItems.Count; i++)
            {
                ItemTestFunction testFunction = this.mSharedData.mRequiredItems[i].mTargetInteractionItemTestFn;
                OpportunityTargetInteractionItemTypes requiredInteractionItemType = TargetInteractionItemRequiredType(i);

                if (requiredInteractionItemType == OpportunityTargetInteractionItemTypes.Metal)
                {
                    IMetal target = obj as IMetal;
                    // Metal, gem and rock objects must also not have been collected yet. Their
                    // test function receives the required item paired with true.
                    if (target != null && !target.HasBeenCollected && GeneralAdventureCollectibleMaptagTest(target) && (testFunction == null || testFunction(target, new Pair<OpportunitySharedData.RequiredItem, bool>(this.mSharedData.mRequiredItems[i], true))))
                    {
                        return true;
                    }
                }
                else if (requiredInteractionItemType == OpportunityTargetInteractionItemTypes.Gem)
                {
                    IGem target = obj as IGem;
                    if (target != null && !target.HasBeenCollected && GeneralAdventureCollectibleMaptagTest(target) && (testFunction == null || testFunction(target, new Pair<OpportunitySharedData.RequiredItem, bool>(this.mSharedData.mRequiredItems[i], true))))
                    {
                        return true;
                    }
                }
                else if (requiredInteractionItemType == OpportunityTargetInteractionItemTypes.Rock)
                {
                    IRock target = obj as IRock;
                    if (target != null && !target.HasBeenCollected && GeneralAdventureCollectibleMaptagTest(target) && (testFunction == null || testFunction(target, new Pair<OpportunitySharedData.RequiredItem, bool>(this.mSharedData.mRequiredItems[i], true))))
                    {
                        return true;
                    }
                }
                else if (requiredInteractionItemType == OpportunityTargetInteractionItemTypes.Insect)
                {
                    // Insect jigs skip the collected check. Their test function receives a
                    // different pair, this opportunity and the required item, so test functions
                    // for insects must expect that shape.
                    IInsectJig target = obj as IInsectJig;

                    if (target != null && GeneralAdventureCollectibleMaptagTest(target))
                    {
                        if (testFunction == null || testFunction(target, new Pair<Opportunity, OpportunitySharedData.RequiredItem>(this, this.mSharedData.mRequiredItems[i])))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        #endregion

        /// <summary>
        /// This delegate can be used to complete any opportunity where the opportunity
        /// in question has an InteractionCompleteListener as its completion event.
        /// </summary>
        public ListenerAction InteractionCompleteDelegate(Event e)
        {
            // Events that are not InteractionSuccessEvent always keep the listener. A success
            // removes it when the interaction definition's exact runtime type equals the one in
            // any InteractionCompleteEventInfo in EventList or in CompletionEvent. A subclass of
            // that definition type does not match.
            InteractionSuccessEvent successEvent = e as InteractionSuccessEvent;
            if (successEvent != null)
            {
                foreach (Opportunity.OpportunitySharedData.EventInfo info in this.EventList)
                {
                    Opportunity.OpportunitySharedData.InteractionCompleteEventInfo interactionInfo = info as Opportunity.OpportunitySharedData.InteractionCompleteEventInfo;
                    if (interactionInfo != null && successEvent.IOP.InteractionDefinition.GetType() == interactionInfo.mInteractionDefinitionType)
                    {
                        return ListenerAction.Remove;
                    }
                }
                if (CompletionEvent != null)
                {
                    Opportunity.OpportunitySharedData.InteractionCompleteEventInfo completionEventInfo = CompletionEvent as Opportunity.OpportunitySharedData.InteractionCompleteEventInfo;
                    if (completionEventInfo != null && successEvent.IOP.InteractionDefinition.GetType() == completionEventInfo.mInteractionDefinitionType)
                    {
                        return ListenerAction.Remove;
                    }
                }
            }

            return ListenerAction.Keep;
        }

        /// <summary>
        /// Clears the opportunity FX on an object once it leaves the target list.
        /// </summary>
        public void TargetRemovedFromListCallback(GameObject obj)
        {
            RemoveOpportunityFx(obj);
        }

        /// <summary>
        /// Extension point that does nothing by default. GetAllInteractionsForTargetAndActor calls
        /// it on every query, so overrides can add interactions whether or not any listener
        /// matches.
        /// </summary>
        public virtual void AddCustomOpportunityInteraction(Sim actor, IGameObject target, List<InteractionObjectPair> results)
        {

        }

        /// <summary>
        /// Works in two passes. The first decides whether any interaction-complete listener, in
        /// mListenerList or as mCompletionListener, accepts the target. The second adds the
        /// matching interactions. Results gain interactions only when that first pass found a
        /// match, apart from whatever the custom hook adds.
        /// </summary>
        public List<InteractionObjectPair> GetAllInteractionsForTargetAndActor(Sim actor, IGameObject target, List<InteractionObjectPair> results)
        {
            bool found = false;
            foreach (EventListener eventListener in mListenerList)
            {
                OpportunityInteractionCompleteListener interactionListener = eventListener as OpportunityInteractionCompleteListener;
                if (interactionListener != null)
                {
                    if (target is Terrain)
                    {
                        // For a terrain click, the lot under the scene's current pick position is
                        // also tested, so lot-targeted listeners can match clicks on open ground.
                        found |= interactionListener.IsTargetValid(LotManager.GetLotAtPoint(Sims3.UI.UIManager.GetSceneWindow().GetPickArgs().mWorldPos));
                    }
                    found |= interactionListener.IsTargetValid(target);
                    // The loop stops at the first match, but the completion listener below is
                    // still tested; `|=` keeps found true once set.
                    if (found)
                        break;
                }
            }

            if (mCompletionListener != null)
            {
                OpportunityInteractionCompleteListener interactionListener = mCompletionListener as OpportunityInteractionCompleteListener;
                if (interactionListener != null)
                {
                    if (target is Terrain)
                    {
                        found |= interactionListener.IsTargetValid(LotManager.GetLotAtPoint(Sims3.UI.UIManager.GetSceneWindow().GetPickArgs().mWorldPos));
                    }
                    found |= interactionListener.IsTargetValid(target);
                }
            }

            // The custom hook runs before the early return, so its additions are kept even when no
            // listener matched.
            AddCustomOpportunityInteraction(actor, target, results);

            if (!(found))
            {
                return results;
            }

            // Every interaction-complete listener is tested again and adds its own interaction.
            // Listeners that did not cause the match may add theirs too if they accept the target.
            foreach (EventListener eventListener in mListenerList)
            {
                OpportunityInteractionCompleteListener interactionListener = eventListener as OpportunityInteractionCompleteListener;
                if (interactionListener != null)
                {
                    if (target is Terrain)
                    {
                        Lot lot = LotManager.GetLotAtPoint(Sims3.UI.UIManager.GetSceneWindow().GetPickArgs().mWorldPos);
                        TestAndAddInteractionToObject(results, interactionListener, lot);
                    }
                    TestAndAddInteractionToObject(results, interactionListener, target);
                }
            }

            if (mCompletionListener != null)
            {
                OpportunityInteractionCompleteListener interactionListener = mCompletionListener as OpportunityInteractionCompleteListener;
                if (interactionListener != null)
                {
                    if (target is Terrain)
                    {
                        Lot lot = LotManager.GetLotAtPoint(Sims3.UI.UIManager.GetSceneWindow().GetPickArgs().mWorldPos);
                        TestAndAddInteractionToObject(results, interactionListener, lot);
                    }
                    TestAndAddInteractionToObject(results, interactionListener, target);
                }
            }
            return results;
        }

        /// <summary>
        /// Gets the interaction's definition by reflection. It reads the public static Singleton
        /// field on the type that declares the listener's InteractionDefinitionType, so that type
        /// must expose such a field. The pair is added only if the results do not already hold the
        /// same definition and target.
        /// </summary>
        private static void TestAndAddInteractionToObject(List<InteractionObjectPair> results, OpportunityInteractionCompleteListener interactionListener, IGameObject target)
        {
            if (interactionListener.IsTargetValid(target))
            {
                System.Reflection.FieldInfo field = interactionListener.InteractionDefinitionType.DeclaringType.GetField("Singleton", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
                InteractionDefinition definition = field.GetValue(null) as InteractionDefinition;
                InteractionObjectPair pair = new InteractionObjectPair(definition, target);
                if (!ContainsDefAndTarget(results, pair))
                {
                    // Inserting at index 0 puts opportunity interactions ahead of the existing
                    // ones. Among those added here, the last one added ends up first.
                    results.Insert(0, pair);
                }
            }
        }
    }
}
