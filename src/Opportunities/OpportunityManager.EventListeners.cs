/*
 * Builds the event listeners that track an opportunity's goals, plus the lists of target objects
 * and lots those goals point at. SetupOneListener turns one event description into a listener. It
 * checks specific event IDs first, then the generic listener type, and falls back to a plain
 * DelegateListener. For interaction-success goals it calls FindValidTargets, which draws candidate
 * objects and lots (through GetTargetsFromLot) and then adds effects and private-eye map tags for
 * them. SetupOneListener only returns the listener; registering it is left to the caller.
 * SetupTimeout and SetupLoss, by contrast, create their listeners, attach them to the opportunity
 * and register them with EventTracker.
 */
namespace Sims3.Gameplay.Opportunities
{
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.ActiveCareer;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.ActorSystems;
    using Sims3.Gameplay.Careers;
    using Sims3.Gameplay.Controllers;
    using Sims3.Gameplay.Core;
    using Sims3.Gameplay.DreamsAndPromises;
    using Sims3.Gameplay.EventSystem;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.MapTags;
    using Sims3.Gameplay.ObjectComponents;
    using Sims3.Gameplay.Objects;
    using Sims3.Gameplay.Objects.Decorations;
    using Sims3.Gameplay.Objects.FoodObjects;
    using Sims3.Gameplay.Objects.Gardening;
    using Sims3.Gameplay.Objects.HobbiesSkills;
    using Sims3.Gameplay.Objects.Misc;
    using Sims3.Gameplay.Skills;
    using Sims3.Gameplay.Socializing;
    using Sims3.Gameplay.Tutorial;
    using Sims3.Gameplay.UI;
    using Sims3.Gameplay.Utilities;
    using Sims3.SimIFace;
    using Sims3.UI;
    using System;
    using System.Collections.Generic;

    public partial class OpportunityManager : GenericManager<OpportunityNames, Opportunity, Opportunity>
    {
        /// <summary>
        /// Chooses the listener class from eventInfo and fills its filter from mGuid, mData and the
        /// opportunity's objects. The order of the branches matters: event-ID cases come before the
        /// listener-type cases, so a specific event never reaches the generic count, total or
        /// string handling. The result is null whenever a needed piece is missing: an unparsable
        /// buff count, no Book setup object, an unknown adventure key, no Lot target, no available
        /// drinks, an info of the wrong class, or a party target without a home lot.
        /// </summary>
        private EventListener SetupOneListener(Sim Actor, Opportunity toAdd, Opportunity.OpportunitySharedData.EventInfo eventInfo, OpportunityPropagateInfo prevTarget)
        {
            // Events without their own delegate fall back to Opportunity.DefaultDelegate, so
            // eventDelegate is never null below.
            ProcessEventDelegate eventDelegate = eventInfo.mEventDelegate ?? new ProcessEventDelegate(Opportunity.DefaultDelegate);
            EventListener listener = null;
            // mGuid is a general payload whose meaning depends on the event: an enum value to
            // match, a count, a total amount, or bit flags.
            if (eventInfo.mEventId == EventTypeId.kSkillLevelUp)
            {
                listener = new GuidListener<SkillNames>(eventInfo.mEventId, eventDelegate, Actor, (SkillNames) eventInfo.mGuid);
            }
            else if (eventInfo.mEventId == EventTypeId.kEventCareerHired)
            {
                OccupationNames occupation = (OccupationNames) eventInfo.mGuid;
                // OccupationNames.Any filters on no occupation, so hiring into any career fires
                // the listener.
                if (occupation != OccupationNames.Any)
                {
                    listener = new GuidListener<OccupationNames>(eventInfo.mEventId, eventDelegate, Actor, occupation);
                }
                else
                {
                    listener = new DelegateListener(eventInfo.mEventId, eventDelegate, Actor);
                }
            }
            else if (eventInfo.mEventId == EventTypeId.kEventSimMovedToLotOfType)
            {
                // mGuid goes through uint before it becomes the CommercialLotSubType enum.
                listener = new GuidListener<CommercialLotSubType>(eventInfo.mEventId, eventDelegate, Actor, (CommercialLotSubType) ((uint) eventInfo.mGuid));
            }
            else if (eventInfo.mEventId == EventTypeId.kGotBuff)
            {
                // Empty mData means "got this buff once". A number such as "3" becomes a
                // CountListenerGuid that waits for the buff three times. Non-numeric text leaves
                // the listener null.
                if (string.IsNullOrEmpty(eventInfo.mData))
                {
                    listener = new GuidListener<BuffNames>(eventInfo.mEventId, eventDelegate, Actor, (BuffNames) eventInfo.mGuid);
                }
                else
                {
                    int count = 0;
                    if (int.TryParse(eventInfo.mData, out count))
                    {
                        listener = new CountListenerGuid<BuffNames>(eventInfo.mEventId, eventDelegate, Actor, (BuffNames) eventInfo.mGuid, count);
                    }
                }
            }
            else if (eventInfo.mEventId == EventTypeId.kRelationshipLTRChanged)
            {
                // mData carries the long-term relationship name. The listener filters on the
                // opportunity's TargetObject reaching that relationship type.
                Sims3.UI.Controller.LongTermRelationshipTypes ltrEnumValue = Relationship.GetLtrEnumValue(eventInfo.mData);
                listener = new RelationshipEventListener(eventInfo.mEventId, eventDelegate, Actor, toAdd.TargetObject, ltrEnumValue, true);
            }
            else if (eventInfo.mEventId == EventTypeId.kWroteBookOfGenre)
            {
                Sims3.Gameplay.Objects.BookData.BookGenres bookGenres = BookData.BookGenres.None;
                // If mData doesn't parse as a genre, the genre stays BookGenres.None.
                ParserFunctions.TryParseEnum<Sims3.Gameplay.Objects.BookData.BookGenres>(eventInfo.mData, out bookGenres, BookData.BookGenres.None);
                listener = new WroteBookOfGenreEventListener(eventInfo.mEventId, eventDelegate, Actor, bookGenres);
            }
            else if (eventInfo.mEventId == EventTypeId.kReadBook)
            {
                // Reading goals need the opportunity's setup object to be a Book; the listener
                // then matches on that book's Data.
                Book setupObject = toAdd.SetupObject as Book;
                if (setupObject != null)
                {
                    listener = new ReadBookListener(eventInfo.mEventId, eventDelegate, Actor, setupObject.Data);
                }
            }
            else if (eventInfo.mEventId == EventTypeId.kSimEnterSpecificTombRoom)
            {
                ulong tombMarkerLotId = TombRoomManager.GetTombMarkerLotId(eventInfo.mData);
                // Tomb-room and lot-entry events match on the mData string itself and bind to no
                // target object.
                listener = new StringListener(eventInfo.mEventId, eventDelegate, Actor, null, eventInfo.mData);
            }
            else if ((eventInfo.mEventId == EventTypeId.kSimEnterTombRoomOnSpecificLot) || (eventInfo.mEventId == EventTypeId.kSimEnterSpecificLot))
            {
                Lot lot = LotManager.FindLotWithAddressLocalizationKey(eventInfo.mData);
                listener = new StringListener(eventInfo.mEventId, eventDelegate, Actor, null, eventInfo.mData);
            }
            else if (eventInfo.mEventId == EventTypeId.kSimTookPhotograph)
            {
                ulong sourceSimID = 0UL;
                // mGuid is used as bit flags here. Bit 1 ties the photo to the SourceObject sim
                // and bit 2 to the TargetObject sim, so mGuid 3 sets both IDs and mGuid 2 only the
                // target's. An ID whose bit is clear stays 0.
                if ((eventInfo.mGuid & 1L) != 0UL)
                {
                    sourceSimID = (toAdd.SourceObject as Sim).SimDescription.SimDescriptionId;
                }
                ulong targetSimID = 0UL;
                if ((eventInfo.mGuid & 2L) != 0UL)
                {
                    targetSimID = (toAdd.TargetObject as Sim).SimDescription.SimDescriptionId;
                }
                listener = new PhotoListener(eventInfo.mEventId, eventDelegate, Actor, null, eventInfo.mData, sourceSimID, targetSimID);
            }
            else if (eventInfo.mEventId == EventTypeId.kTombObjectTrigger)
            {
                ObjectGuid triggerGuid;
                // mData is a key into AdventureKeys, which maps it to an object guid. A missing
                // key or an object that no longer exists yields no listener.
                if (AdventureComponent.AdventureKeys.TryGetValue(eventInfo.mData, out triggerGuid))
                {
                    GameObject gameObject = GlobalFunctions.ConvertGuidToObject<GameObject>(triggerGuid);
                    if (gameObject != null)
                    {
                        if (sDoValidation)
                        {
                            IKeystonePanel panel = gameObject as IKeystonePanel;
                            if ((panel != null) && !string.IsNullOrEmpty(panel.Name))
                            {
                                string name = panel.Name;
                                string setupObjectData = toAdd.SetupObjectData;
                            }
                        }
                        // The trigger listener has no actor filter and is bound to the trigger
                        // object itself. AddAdventureFx links effects on that object to this
                        // listener.
                        listener = new DelegateListener(EventTypeId.kTombObjectTrigger, eventDelegate, null, gameObject);
                        toAdd.AddAdventureFx(listener, gameObject);
                    }
                }
            }
            else if (eventInfo.mEventId == EventTypeId.kUniqueObjectTaken)
            {
                UniqueObjectKey requiredObject = (UniqueObjectKey) eventInfo.mGuid;
                listener = new UniqueObjectTakenLister(Actor, requiredObject);
            }
            else if (eventInfo.mEventId == EventTypeId.kInventoryObjectAdded)
            {
                // The inventory listener is bound to the opportunity's actor and its setup object,
                // not to the Actor parameter.
                listener = new DelegateListener(EventTypeId.kInventoryObjectAdded, eventDelegate, toAdd.Actor, toAdd.SetupObject);
                ObjectGuid spawnerGuid;
                // Only treasure-inventory destinations add effects, and only when
                // SetupObjectTreasureSpawner resolves to an existing spawner object.
                if (((listener != null) && (toAdd.DestinationInventoryType == Opportunity.OpportunitySharedData.DestinationInventoryType.TreasureInventory)) && AdventureComponent.AdventureKeys.TryGetValue(toAdd.SetupObjectTreasureSpawner, out spawnerGuid))
                {
                    GameObject spawner = spawnerGuid.ObjectFromId<GameObject>();
                    if (spawner != null)
                    {
                        toAdd.AddAdventureFx(listener, spawner);
                    }
                }
            }
            else if ((eventInfo.mEventId == EventTypeId.kSimMeditatedAtLot) || (eventInfo.mEventId == EventTypeId.kSimBrokeBoulderOnLot))
            {
                // As a totaled listener, mGuid is the total needed on the lot named by mData;
                // otherwise a single matching event on that lot is enough.
                if (eventInfo.mListenerType == Opportunity.OpportunitySharedData.ListenerType.TotaledListener)
                {
                    if (sDoValidation)
                    {
                        Lot lot = LotManager.FindLotWithAddressLocalizationKey(eventInfo.mData);
                    }
                    listener = new TotaledStringListener(eventInfo.mEventId, eventDelegate, toAdd.Actor, null, (float) eventInfo.mGuid, eventInfo.mData);
                }
                else
                {
                    if (sDoValidation)
                    {
                        Lot lot = LotManager.FindLotWithAddressLocalizationKey(eventInfo.mData);
                    }
                    listener = new StringListener(eventInfo.mEventId, eventDelegate, toAdd.Actor, null, eventInfo.mData);
                }
            }
            else if (((eventInfo.mEventId == EventTypeId.kSimDanced) || (eventInfo.mEventId == EventTypeId.kSimPerformedAtGig)) || (eventInfo.mEventId == EventTypeId.kWorkedAsBartender))
            {
                // Time-on-lot goals need the TargetObject to be a Lot. mGuid is the total to
                // accumulate on that lot's id.
                Lot targetLot = toAdd.TargetObject as Lot;
                if (targetLot != null)
                {
                    listener = new TotaledTimeOnLotListener(eventInfo.mEventId, eventDelegate, toAdd.Actor, null, (float) eventInfo.mGuid, targetLot.LotId);
                }
            }
            else if (eventInfo.mEventId == EventTypeId.kSimOrderedDrinkFromBar)
            {
                // mGuid picks a Lot.MetaAutonomyType, and one available drink is chosen at random
                // as the name to match. With three drinks available, any one of them may be picked
                // each time the opportunity is set up; with none, there is no listener.
                List<Bartending.DrinkData> availableDrinks = new List<Bartending.DrinkData>(Bartending.GetAvailableDrinks(toAdd.Actor, (Lot.MetaAutonomyType) eventInfo.mGuid));
                if (availableDrinks.Count > 0)
                {
                    Bartending.DrinkData randomObjectFromList = RandomUtil.GetRandomObjectFromList<Bartending.DrinkData>(availableDrinks);
                    listener = new StringListener(eventInfo.mEventId, eventDelegate, toAdd.Actor, toAdd.TargetObject, randomObjectFromList.Name);
                }
            }
            else if (eventInfo.mEventId == EventTypeId.kObjectMovedToTreasureComponent)
            {
                ObjectGuid treasureGuid;
                if (AdventureComponent.AdventureKeys.TryGetValue(eventInfo.mData, out treasureGuid))
                {
                    GameObject go = treasureGuid.ObjectFromId<GameObject>();
                    // All four must be present: the resolved object, its inventory, its treasure
                    // component and the opportunity's setup object.
                    if (((go != null) && (go.Inventory != null)) && ((go.TreasureComponent != null) && (toAdd.SetupObject != null)))
                    {
                        listener = new StringListener(EventTypeId.kObjectMovedToTreasureComponent, eventDelegate, null, toAdd.SetupObject, eventInfo.mData);
                        toAdd.AddAdventureFx(listener, go);
                    }
                }
            }
            else if (eventInfo.mEventId == EventTypeId.kSimEnteredVacationWorld)
            {
                // mGuid is narrowed through int before it becomes the WorldName enum.
                listener = new GuidListener<WorldName>(eventInfo.mEventId, eventDelegate, Actor, (WorldName) ((int) eventInfo.mGuid));
            }
            else if (eventInfo.mEventId == EventTypeId.kSimReturnedFromVacationWorld)
            {
                listener = new DelegateListener(EventTypeId.kSimReturnedFromVacationWorld, eventDelegate, Actor, null);
            }
            else if (eventInfo.mEventId == EventTypeId.kInteractionSuccess)
            {
                // kInteractionSuccess is handled only when eventInfo is an
                // InteractionCompleteEventInfo; any other info leaves the listener null.
                Opportunity.OpportunitySharedData.InteractionCompleteEventInfo info = eventInfo as Opportunity.OpportunitySharedData.InteractionCompleteEventInfo;
                if (info != null)
                {
                    // How many completions are needed is drawn at random from
                    // mMinRandTimes..mMaxRandTimes. The same number sets both the count of targets
                    // to find and the listener's NumRequired.
                    int numRequired = RandomUtil.GetInt(info.mMinRandTimes, info.mMaxRandTimes);
                    List<IGameObject> targets = new List<IGameObject>();
                    // With mOnlyOnTargetLot set, the TargetObject is the only target and no search
                    // takes place.
                    if (info.mOnlyOnTargetLot)
                    {
                        targets.Add(toAdd.TargetObject);
                    }
                    else
                    {
                        // The last argument becomes lotsOnly. When the interaction's type is
                        // strictly Lot, the search collects whole lots and never objects on them.
                        FindValidTargets(Actor, toAdd, info, numRequired, targets, Opportunity.OpportunitySharedData.InteractionCompleteEventInfo.IsTypeStrictlyOfTypeForInteraction(info.mInteractionDefinitionType, typeof(Lot)));
                    }
                    // The stakeout info is a subclass of the interaction info, so it gets the
                    // extra stakeout fields on top of the shared targets and count.
                    Opportunity.OpportunitySharedData.StakeoutInteractionCompleteEventInfo stakeoutInfo = eventInfo as Opportunity.OpportunitySharedData.StakeoutInteractionCompleteEventInfo;
                    if (stakeoutInfo != null)
                    {
                        StakeoutInteractionCompleteListener stakeoutListener = new StakeoutInteractionCompleteListener(eventInfo.mEventId, new ProcessEventDelegate(toAdd.InteractionCompleteDelegate), this.mActor, targets, info.mInteractionDefinitionType, new Void_Delegate_GameObject(toAdd.TargetRemovedFromListCallback)) {
                            NumRequired = numRequired
                        };
                        // mForcePrevTarget pins the stakeout to the sim carried over from the
                        // previous opportunity. It is ignored when there is no prevTarget or
                        // prevTarget isn't a sim.
                        if (stakeoutInfo.mForcePrevTarget && (prevTarget != null))
                        {
                            Sim prevSim = prevTarget.Obj as Sim;
                            if (prevSim != null)
                            {
                                stakeoutListener.mRequiredSimID = prevSim.SimDescription.SimDescriptionId;
                            }
                        }
                        stakeoutListener.mOccupationName = stakeoutInfo.mRequiredOccupation;
                        stakeoutListener.mStakeoutResult = stakeoutInfo.mResult;
                        listener = stakeoutListener;
                    }
                    else
                    {
                        // The non-stakeout listener copies the target-matching flags from the info
                        // so it can judge completions the same way the target search did.
                        listener = new OpportunityInteractionCompleteListener(eventInfo.mEventId, new ProcessEventDelegate(toAdd.InteractionCompleteDelegate), this.mActor, targets, info.mInteractionDefinitionType, new Void_Delegate_GameObject(toAdd.TargetRemovedFromListCallback)) { NumRequired = numRequired, mAnyTargetValid = info.mAnyTargetValid, mOnlyMainMatters = info.mOnlyMainMatters, mOnlyOnTargetLot = info.mOnlyOnTargetLot };
                    }
                }
            }
            else if (eventInfo.mEventId == EventTypeId.kUseAlchemyObject)
            {
                // The alchemy listener takes the raw mData string and mGuid as its own filter
                // values.
                listener = new UsedAlchemyObjectListener(Actor, eventInfo.mData, eventInfo.mGuid);
            }
            else if ((eventInfo.mEventId == EventTypeId.kVisitedRabbitHole) && (eventInfo is Opportunity.OpportunitySharedData.RequresSourceSimInRHEventInfo))
            {
                // kVisitedRabbitHole gets this listener only for RequresSourceSimInRHEventInfo.
                // Other rabbit-hole infos fall through to the listener-type branches below.
                listener = new DelegateListener(eventInfo.mEventId, eventDelegate, Actor, GetTargetForEvent(toAdd, eventInfo));
            }
            else if (eventInfo.mListenerType == Opportunity.OpportunitySharedData.ListenerType.CountListener)
            {
                // Generic count: mGuid is the number of events needed, so mGuid 5 waits for five
                // matching events on the chosen target.
                listener = new CountListener(eventInfo.mEventId, eventDelegate, Actor, GetTargetForEvent(toAdd, eventInfo), (int) eventInfo.mGuid, false);
            }
            else if (eventInfo.mListenerType == Opportunity.OpportunitySharedData.ListenerType.CountListenerDistinct)
            {
                // kDeliveredToSim also keys the distinct count on the opportunity's Guid. This is
                // why the later kDeliveredToSim branch only handles infos that aren't
                // CountListenerDistinct.
                if (eventInfo.mEventId == EventTypeId.kDeliveredToSim)
                {
                    listener = new CountListenerDistinctWithGuid<OpportunityNames>(eventInfo.mEventId, eventDelegate, Actor, (int) eventInfo.mGuid, toAdd.Guid);
                }
                else
                {
                    listener = new CountListenerDistinct(eventInfo.mEventId, eventDelegate, Actor, (int) eventInfo.mGuid);
                }
            }
            else if (eventInfo.mListenerType == Opportunity.OpportunitySharedData.ListenerType.TotaledListener)
            {
                // Totaled listeners read mGuid as a float amount. The one-shot form below differs
                // only by its trailing true.
                listener = new Sims3.Gameplay.EventSystem.TotaledListener(eventInfo.mEventId, eventDelegate, Actor, GetTargetForEvent(toAdd, eventInfo), (float) eventInfo.mGuid);
            }
            else if (eventInfo.mListenerType == Opportunity.OpportunitySharedData.ListenerType.TotaledListenerOneShot)
            {
                listener = new Sims3.Gameplay.EventSystem.TotaledListener(eventInfo.mEventId, eventDelegate, Actor, GetTargetForEvent(toAdd, eventInfo), (float) eventInfo.mGuid, true);
            }
            else if (eventInfo.mListenerType == Opportunity.OpportunitySharedData.ListenerType.StringListener)
            {
                listener = new StringListener(eventInfo.mEventId, eventDelegate, Actor, GetTargetForEvent(toAdd, eventInfo), eventInfo.mData);
            }
            else if (eventInfo.mListenerType == Opportunity.OpportunitySharedData.ListenerType.PartyListener)
            {
                // A party goal needs the target to be a Sim with a home lot; the listener watches
                // that lot's id. Otherwise no listener is made.
                ulong lotId = 0UL;
                if (toAdd.TargetObject is Sim)
                {
                    Sim targetObject = toAdd.TargetObject as Sim;
                    if (targetObject.LotHome != null)
                    {
                        lotId = targetObject.LotHome.LotId;
                        listener = new PartyListener(eventInfo.mEventId, eventDelegate, toAdd.Actor, GetTargetForEvent(toAdd, eventInfo), lotId);
                    }
                }
            }
            else if (eventInfo.mListenerType == Opportunity.OpportunitySharedData.ListenerType.ElapsedTimeListener)
            {
                // An elapsed-time goal takes no delegate; mGuid is the time to wait.
                listener = new ElapsedTimePassedListener(eventInfo.mEventId, Actor, (float) eventInfo.mGuid);
            }
            else if (eventInfo.mEventId == EventTypeId.kRepairedObject)
            {
                // Repairs are matched on the target object only, with no actor filter.
                listener = new DelegateListener(eventInfo.mEventId, eventDelegate, null, GetTargetForEvent(toAdd, eventInfo));
            }
            else if (eventInfo.mEventId == EventTypeId.kDeliveredToSim)
            {
                // Reached only when kDeliveredToSim isn't a CountListenerDistinct. The delivery is
                // then matched against this opportunity's Guid.
                listener = new GuidListener<OpportunityNames>(eventInfo.mEventId, eventDelegate, Actor, GetTargetForEvent(toAdd, eventInfo), toAdd.Guid);
            }
            else
            {
                // Every remaining event gets a plain delegate listener on the actor and the
                // event's target.
                listener = new DelegateListener(eventInfo.mEventId, eventDelegate, Actor, GetTargetForEvent(toAdd, eventInfo));
            }
            return listener;
        }

        /// <summary>
        /// Fills targets for an interaction goal in order of preference until it holds
        /// numTimesRequired items. The order is: the TargetObject itself, matching objects on the
        /// target lot, objects on the target sim's household home, the sim's home lot, the rabbit
        /// hole's lot, and finally random other lots. It then adds effects and map tags for
        /// everything found. It may return with fewer targets than required once the candidates run
        /// out.
        /// </summary>
        private static void FindValidTargets(Sim Actor, Opportunity toAdd, Opportunity.OpportunitySharedData.InteractionCompleteEventInfo intei, int numTimesRequired, List<IGameObject> targets, bool lotsOnly)
        {
            // When any target is valid, the list is just the TargetObject (if any) and the search
            // is skipped.
            if (!intei.mAnyTargetValid)
            {
                if (Opportunity.OpportunitySharedData.InteractionCompleteEventInfo.IsObjectOfTypeForInteraction(intei.mInteractionDefinitionType, toAdd.TargetObject))
                {
                    targets.Add(toAdd.TargetObject);
                }
                if (!lotsOnly && (targets.Count < numTimesRequired))
                {
                    // Objects on the target lot are only searched when lotsOnly is false.
                    Lot targetLot = toAdd.TargetObject as Lot;
                    if (targetLot != null)
                    {
                        GetTargetsFromLot(intei, numTimesRequired, targets, targetLot);
                    }
                }
                if (targets.Count < numTimesRequired)
                {
                    Sim sim = toAdd.TargetObject as Sim;
                    if (!lotsOnly && ((sim != null) && (sim.Household != null)))
                    {
                        if (sim.Household.LotHome != null)
                        {
                            GetTargetsFromLot(intei, numTimesRequired, targets, sim.Household.LotHome);
                        }
                    }
                    // The home lot and the rabbit hole's lot are added as whole lots when the
                    // interaction accepts a lot.
                    if ((sim != null) && Opportunity.OpportunitySharedData.InteractionCompleteEventInfo.IsObjectOfTypeForInteraction(intei.mInteractionDefinitionType, sim.LotHome))
                    {
                        targets.Add(sim.LotHome);
                    }
                    if ((toAdd.TargetObject is RabbitHole) && Opportunity.OpportunitySharedData.InteractionCompleteEventInfo.IsObjectOfTypeForInteraction(intei.mInteractionDefinitionType, toAdd.TargetObject.LotCurrent))
                    {
                        targets.Add(toAdd.TargetObject.LotCurrent);
                    }
                    if (targets.Count < numTimesRequired)
                    {
                        // The candidate pool excludes None_Apartment lots, the target sim's home
                        // and the actor's home. For SnoopForClues it also excludes residential
                        // lots.
                        List<Lot> list = new List<Lot>();
                        foreach (Lot lot in LotManager.AllLots)
                        {
                            if (lot.LotType != LotType.None_Apartment)
                            {
                                if ((sim == null) || (sim.LotHome != lot))
                                {
                                    if (Actor.LotHome != lot)
                                    {
                                        if ((intei.mInteractionDefinitionType != Sims3.Gameplay.ActiveCareer.ActiveCareers.PrivateEyeInteractions.SnoopForClues.Singleton.GetType()) || !lot.IsResidentialLot)
                                        {
                                            list.Add(lot);
                                        }
                                    }
                                }
                            }
                        }
                        // Lots are drawn at random without replacement. A lot that suits the
                        // interaction is added itself, unless it is a world lot or already listed.
                        // Otherwise its matching objects are used, unless lotsOnly. The loop stops
                        // when the count is met or the pool is empty.
                        while ((targets.Count < numTimesRequired) && (list.Count != 0))
                        {
                            Lot randomObjectFromList = RandomUtil.GetRandomObjectFromList<Lot>(list);
                            if (Opportunity.OpportunitySharedData.InteractionCompleteEventInfo.IsObjectOfTypeForInteraction(intei.mInteractionDefinitionType, randomObjectFromList))
                            {
                                if (!randomObjectFromList.IsWorldLot && !targets.Contains(randomObjectFromList))
                                {
                                    targets.Add(randomObjectFromList);
                                }
                            }
                            else if (!lotsOnly)
                            {
                                GetTargetsFromLot(intei, numTimesRequired, targets, randomObjectFromList);
                            }
                            list.Remove(randomObjectFromList);
                        }
                    }
                }
            }
            else if (toAdd.TargetObject != null)
            {
                targets.Add(toAdd.TargetObject);
            }
            // Lots get a map tag directly. Other objects get effects unless mNoEffects is set,
            // plus a tag on their current lot when the display type is SpecialTargetedLot. Terrain
            // gets neither.
            List<PrivateEyeCaseMaptag> mapTags = new List<PrivateEyeCaseMaptag>();
            foreach (GameObject target in targets)
            {
                if (!(target is Terrain))
                {
                    if (target is Lot)
                    {
                        PrivateEyeCaseMaptag item = new PrivateEyeCaseMaptag(target, Actor);
                        // The tag returned by AddPrivateEyeCaseTag is the one kept, and the
                        // Contains check keeps this list free of repeats.
                        item = Actor.MapTagManager.AddPrivateEyeCaseTag(item);
                        if (!mapTags.Contains(item))
                        {
                            mapTags.Add(item);
                        }
                    }
                    else
                    {
                        if (!intei.mNoEffects)
                        {
                            toAdd.AddOpportunityFx(target);
                        }
                        if (toAdd.MapTagDisplayType == Opportunity.OpportunitySharedData.MapTagOppDisplayType.SpecialTargetedLot)
                        {
                            PrivateEyeCaseMaptag lotTag = new PrivateEyeCaseMaptag(target.LotCurrent, Actor);
                            lotTag = Actor.MapTagManager.AddPrivateEyeCaseTag(lotTag);
                            if (!mapTags.Contains(lotTag))
                            {
                                mapTags.Add(lotTag);
                            }
                        }
                    }
                }
            }
            // The collected tags are appended to the opportunity's list rather than replacing it.
            toAdd.MapTagTargetsList.AddRange(mapTags);
        }

        /// <summary>
        /// Collects the lot's objects that suit the interaction, then moves random ones into
        /// targets, without replacement, until targets reaches numTimesRequired or the pool is
        /// empty. For example, with one target already present, three required and five matches, it
        /// adds two. It doesn't check for objects already in targets.
        /// </summary>
        private static void GetTargetsFromLot(Opportunity.OpportunitySharedData.InteractionCompleteEventInfo intei, int numTimesRequired, List<IGameObject> targets, Lot ownerLot)
        {
            GameObject[] objects = ownerLot.GetObjects<GameObject>();
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject obj in objects)
            {
                if (Opportunity.OpportunitySharedData.InteractionCompleteEventInfo.IsObjectOfTypeForInteraction(intei.mInteractionDefinitionType, obj))
                {
                    list.Add(obj);
                }
            }
            while ((targets.Count < numTimesRequired) && (list.Count != 0))
            {
                GameObject randomObjectFromList = RandomUtil.GetRandomObjectFromList<GameObject>(list);
                targets.Add(randomObjectFromList);
                list.Remove(randomObjectFromList);
            }
        }

        /// <summary>
        /// Builds the timeout listener from Timeout and TimeoutData with the flag true. When one is
        /// made, it is stored on the opportunity and registered with EventTracker; a null listener
        /// is skipped.
        /// </summary>
        private void SetupTimeout(Opportunity toAdd)
        {
            EventListener listener = CreateTimeoutListener(toAdd, toAdd.Timeout, toAdd.TimeoutData, true);
            if (listener != null)
            {
                toAdd.AddTimeoutListener(listener);
                EventTracker.AddListener(listener);
            }
        }

        /// <summary>
        /// Same as SetupTimeout, but reads Loss and LossData, passes false, and stores the listener
        /// as the opportunity's loss listener.
        /// </summary>
        private void SetupLoss(Opportunity toAdd)
        {
            EventListener listener = CreateTimeoutListener(toAdd, toAdd.Loss, toAdd.LossData, false);
            if (listener != null)
            {
                toAdd.AddLossListener(listener);
                EventTracker.AddListener(listener);
            }
        }
    }
}
