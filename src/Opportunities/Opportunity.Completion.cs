/*
 * Ends an opportunity by completing, losing, failing or cancelling it, and answers validity
 * questions about its setup object and listeners. OnCompletion, OnLoss, OnFailed and OnCanceled
 * each give their own rewards, text and sound, then call Cleanup. Cleanup detaches listeners,
 * effects, treasure, target interactions and map tags, and may delete the setup object. When an
 * opportunity is cancelled or failed, Cleanup walks the chain through ClearChainHistory so the sim
 * and the active household lose its completed entries. Every end path finishes by sending an
 * opportunity event and calling Actor.ScheduleOpportunityCall.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.CAS;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.MapTags;

namespace Sims3.Gameplay.Opportunities
{
    public partial class Opportunity : IHasGuid<OpportunityNames>, IPersistPostLoad
    {
        /// <summary>
        /// Shared teardown for every end path. bSuccess chooses which shared-data flag decides
        /// deletion of the setup object. When bSuccess is false, it also controls whether the
        /// chain's completion history is cleared.
        /// </summary>
        public virtual void Cleanup(bool bSuccess)
        {
            RemoveAllIncompleteListeners();
            ClearAllOpportunityFx();
            RemoveInventoryEventCallbacks();
            // A treasure spawner is named by a key string. The key is resolved through
            // AdventureComponent.AdventureKeys, and the treasure is cleared only if the key maps
            // to a live object that has a treasure component.
            if (!string.IsNullOrEmpty(mSharedData.mSetupObjectTreasureSpawner))
            {
                GameObject gameObject;
                ObjectGuid obj;
                if (AdventureComponent.AdventureKeys.TryGetValue(mSharedData.mSetupObjectTreasureSpawner, out obj))
                {
                    gameObject = obj.ObjectFromId<GameObject>();
                    if (gameObject != null && gameObject.TreasureComponent != null)
                    {
                        gameObject.TreasureComponent.ClearTreasure();
                    }
                }
            }
            if (SetupObject != null)
            {
                if (SetupObject.TreasureComponent != null)
                {
                    SetupObject.TreasureComponent.ClearTreasure();
                }
                // On success the setup object is deleted only with DeleteSetupObjectOnCompletion;
                // on failure only with DeleteSetupObjectOnFailure. Otherwise it is left in the
                // world, with only its treasure cleared.
                if ((bSuccess && mSharedData.HasFlags(OpportunitySharedData.FlagField.DeleteSetupObjectOnCompletion)) || (!bSuccess && mSharedData.HasFlags(OpportunitySharedData.FlagField.DeleteSetupObjectOnFailure)))
                {
                    // The object is pulled out of the destination inventory before it is
                    // destroyed. For a camera inventory, the search also covers each camera inside
                    // it and stops at the first camera holding the object.
                    if (DestinationInventory != null)
                    {
                        if (DestinationInventory.Contains(SetupObject))
                        {
                            DestinationInventory.RemoveByForce(SetupObject);
                        }
                        else if (DestinationInventoryType == OpportunitySharedData.DestinationInventoryType.CameraInventory)
                        {
                            List<ICamera> cameraList = DestinationInventory.FindAll<ICamera>(false, new ItemTestFunction(Inventory.ObjectHasInventory));
                            foreach (ICamera camera in cameraList)
                            {
                                if (camera.Inventory.Contains(SetupObject))
                                {
                                    camera.Inventory.RemoveByForce(SetupObject);
                                    break;
                                }
                            }
                        }
                    }
                    SetupObject.SetObjectToReset();
                    SetupObject.Destroy();
                }
            }
            // Target interactions are removed only when the shared data names one, and only for
            // the target types listed. Any other target type needs no removal here.
            if (mSharedData.mTargetInteractionName != null)
            {
                switch (TargetType)
                {
                    case OpportunityTargetTypes.RabbitHole:
                    case OpportunityTargetTypes.RabbitHoleForGig:
                        (TargetObject as RabbitHole).RemoveTurnInAtRabbitHoleInteractionForSim(Actor);
                        break;
                    case OpportunityTargetTypes.RabbitHoleWithUserChosenPet:
                        (TargetObject as RabbitHole).RemoveOpportunityInteractionFromObject<RabbitHole.VisitRabbitHoleWithPet.Definition>(Actor, this);
                        break;
                    case OpportunityTargetTypes.ObjectOnHomeLot:
                        // TargetData holds a type name. If it does not resolve, or the actor has
                        // no home lot, nothing is removed.
                        Type objectType = Type.GetType(TargetData);
                        if ((objectType != null) && (Actor.LotHome != null))
                        {
                            Array objectsList = Queries.GetObjects(objectType, Actor.LotHome);
                            foreach (object obj in objectsList)
                            {
                                IOpportunityObject oppObject = obj as IOpportunityObject;
                                if (oppObject != null)
                                {
                                    oppObject.RemoveOpportunityInteractionForSim(Actor);
                                }
                            }
                            // The same type is also searched in the inventory of every actor in
                            // the household, because carried copies can hold the interaction too.
                            foreach (Sim sim in Actor.Household.AllActors)
                            {
                                List<IGameObject> inventoryObjectsList = sim.Inventory.FindAllOfType(objectType);
                                foreach (IGameObject obj in inventoryObjectsList)
                                {
                                    IOpportunityObject oppObject = obj as IOpportunityObject;
                                    if (oppObject != null)
                                    {
                                        oppObject.RemoveOpportunityInteractionForSim(Actor);
                                    }
                                }
                            }
                        }
                        break;
                }
            }
            // UnlockGenre setup re-locks the genre on every end path, success included. genre
            // starts as None, and None is also the fallback handed to the parse.
            if (mSharedData.mSetupObjectType == OpportunityObjectTypes.UnlockGenre)
            {
                BookData.BookGenres genre = BookData.BookGenres.None;
                ParserFunctions.TryParseEnum<BookData.BookGenres>(SetupObjectData, out genre, BookData.BookGenres.None);
                Writing writingSkill = Actor.SkillManager.GetElement(SkillNames.Writing) as Writing;
                if (writingSkill != null)
                {
                    writingSkill.LockGenre(genre);
                }
            }
            // Adventure effect components are removed from each object recorded in
            // mAdventureFxDictionary that still exists. Objects that no longer resolve are
            // skipped.
            foreach (ObjectGuid og in mAdventureFxDictionary.Values)
            {
                GameObject go = og.ObjectFromId<GameObject>();
                if (go != null)
                {
                    go.RemoveComponent<AdventureFXComponent>();
                }
            }
            // Chain history is cleared only on a non-success end, and only when the game is not
            // travelling. It is also kept when the sim is an early-departure sim or on a free
            // vacation, so history survives those transitions.
            if ((!bSuccess && !GameStates.IsTravelling) && (!GameStates.IsEarlyDepartureSim(Actor.SimDescription.SimDescriptionId) && !ParentsLeavingTownSituation.IsSimOnFreeVacation(Actor.SimDescription.SimDescriptionId)))
            {
                ClearChainHistory(this, Actor);
            }
            // Each private-eye map tag is removed from the actor's manager, and then the list is
            // emptied so a later Cleanup finds nothing to remove.
            foreach (PrivateEyeCaseMaptag pecMapTag in MapTagTargetsList)
            {
                Actor.MapTagManager.RemovePrivateEyeCaseMaptag(pecMapTag);
            }
            MapTagTargetsList.Clear();
        }
        /// <summary>
        /// Removes completed entries of a chain from the sim's history and from the active
        /// household, then returns a guid. For a non-adventure chain it returns the chain's topmost
        /// ancestor. For an adventure chain it returns the guid of the opportunity its forward walk
        /// began from. When s is null, the walks still run but nothing is removed.
        /// </summary>
        public static OpportunityNames ClearChainHistory(Opportunity opp, Sim s)
        {
            // Non-adventure chains walk up mParentOpportunity until a parent does not resolve. For
            // a chain A→B→C, where C's parent is B and B's parent is A, calling this on C removes
            // C, then B, then A, and returns A's guid.
            if ((((opp.OpportunityCategory != OpportunityCategory.AdventureChina) && (opp.OpportunityCategory != OpportunityCategory.AdventureEgypt)) && (opp.OpportunityCategory != OpportunityCategory.AdventureFrance)))
            {
                Opportunity found = opp;
                Opportunity foundTarget = opp;
                while (found != null)
                {
                    if (s != null)
                    {
                        s.SimDescription.OpportunityHistory.RemoveCompletedOpportunity(found.Guid);
                        Household household = Household.ActiveHousehold;
                        if (household != null)
                        {
                            household.RemoveCompletedOpportunity(found.Guid);
                        }
                    }
                    foundTarget = found;
                    found = OpportunityManager.GetStaticOpportunity(found.SharedData.mParentOpportunity);
                }
                return foundTarget.Guid;
            }
            else
            {
                OpportunityTargetTypes originType;
                string origin;
                Opportunity initialSource = opp;
                Opportunity initialTarget = opp;
                // A source or target given as PreviousSource or PreviousTarget is traced back to
                // the opportunity that first supplied it. That lets the world each one requires be
                // compared.
                if (initialSource.mSharedData.mSourceType == OpportunityTargetTypes.PreviousSource || initialSource.mSharedData.mSourceType == OpportunityTargetTypes.PreviousTarget)
                {
                    initialSource = OpportunityManager.FindOriginalSourceOrTarget(opp, opp.mSharedData.mSourceType, out originType, out origin);
                }
                if (initialTarget.mSharedData.mTargetType == OpportunityTargetTypes.PreviousSource || initialTarget.mSharedData.mTargetType == OpportunityTargetTypes.PreviousTarget)
                {
                    initialTarget = OpportunityManager.FindOriginalSourceOrTarget(opp, opp.mSharedData.mTargetType, out originType, out origin);
                }
                // The branch is taken when the original source and target require different
                // worlds, or when this opportunity's target world is set but differs from its
                // category's world.
                if (((initialSource.TargetWorldRequired != initialTarget.TargetWorldRequired) && ((initialTarget.TargetWorldRequired != ((WorldName)(-1))) || (initialTarget.TargetWorldRequired != ((WorldName)(-1))))) || ((opp.TargetWorldRequired != ((WorldName)(-1))) && (opp.RequiredWorldForCategory() != opp.TargetWorldRequired)))
                {
                    //Need to reset based on world, the targets/sources jump worlds
                    // Makes the assumption that the first Opportunity found to match a trigger chain comes from the original chain
                    Opportunity found = opp;
                    // The walk goes up parents until it reaches the original source or target,
                    // then steps one parent further. The recursive call then handles that
                    // ancestor, so the clearing restarts above the world jump.
                    while ((found.Guid != initialSource.Guid) && (found.Guid != initialTarget.Guid))
                    {
                        found = OpportunityManager.GetStaticOpportunity(found.SharedData.mParentOpportunity);
                    }
                    found = OpportunityManager.GetStaticOpportunity(found.SharedData.mParentOpportunity);
                    return ClearChainHistory(found, s);
                }
                else
                {
                    // Otherwise the walk goes forward along mCompletionTriggerOpportunity links
                    // from opp, removing each one until a trigger does not resolve. opp itself is
                    // always the first entry removed.
                    Opportunity found = opp;
                    do
                    {
                        if (s != null)
                        {
                            s.SimDescription.OpportunityHistory.RemoveCompletedOpportunity(found.Guid);
                            Household household = Household.ActiveHousehold;
                            if (household != null)
                            {
                                household.RemoveCompletedOpportunity(found.Guid);
                            }
                        }
                        found = OpportunityManager.GetStaticOpportunity(found.SharedData.mCompletionTriggerOpportunity);
                    }
                    while (found != null);
                    return opp.Guid;
                }
            }
        }
        /// <summary>
        /// Maps the three adventure categories to their worlds. Every other category yields
        /// (WorldName)(-1), the same value ClearChainHistory compares TargetWorldRequired against.
        /// </summary>
        private WorldName RequiredWorldForCategory()
        {
            switch (OpportunityCategory)
            {
                case OpportunityCategory.AdventureChina:
                    return WorldName.China;
                case OpportunityCategory.AdventureEgypt:
                    return WorldName.Egypt;
                case OpportunityCategory.AdventureFrance:
                    return WorldName.France;
            }
            return ((WorldName)(-1));
        }
        /// <summary>
        /// Shows the end notification only when the active sim belongs to the actor's household.
        /// Win uses CompletionText and loss uses SecondaryCompletionText; reward text may be
        /// appended to either.
        /// </summary>
        private void ShowCompletionText(bool opportunityWin, string rewardText)
        {
            if ((Sim.ActiveActor != null) && (Sim.ActiveActor.Household == Actor.Household))
            {
                string completionString = "";
                if (opportunityWin && (CompletionText != string.Empty))
                {
                    completionString = CompletionText;
                }
                else if (!opportunityWin && (SecondaryCompletionText != string.Empty))
                {
                    completionString = SecondaryCompletionText;
                }
                // flag records whether there was authored completion text before reward text is
                // added. The icon choice below depends on that earlier state, not on the final
                // string.
                bool flag = completionString != string.Empty;
                if ((mSharedData.HasFlags(OpportunitySharedData.FlagField.ShowRewardText) && !string.IsNullOrEmpty(rewardText)))
                {
                    string rewardTitle;
                    if (string.IsNullOrEmpty(completionString))
                    {
                        rewardTitle = LocalizeString(Actor.IsFemale, "RewardsTitleNoCompletionText", new object[]
                {
                    Actor, 
                    this.Name
                });
                    }
                    else
                    {
                        rewardTitle = LocalizeString(Actor.IsFemale, "RewardsTitleWithCompletionText", new object[]
                {
                    Actor, 
                    this.Name
                });
                    }
                    // Reward text follows the completion text after a blank line. For example,
                    // completion "Done" and rewards "§50" give "Done", a blank line, the title, a
                    // newline, then "§50". With no completion text, the string starts directly at
                    // the title.
                    completionString = completionString + (string.IsNullOrEmpty(completionString) ? "" : "\n\n") + rewardTitle + "\n" + rewardText;
                }
                if (!string.IsNullOrEmpty(completionString))
                {
                    // By default there is no primary icon, the actor is the secondary icon, and
                    // the style is a system message.
                    ObjectGuid iconId = ObjectGuid.InvalidObjectGuid;
                    ObjectGuid secondaryIconId = Actor.ObjectId;
                    StyledNotification.NotificationStyle notificationStyle = StyledNotification.NotificationStyle.kSystemMessage;
                    // When the completion text uses the appearance-notification background, the
                    // actor becomes the primary icon and the style turns positive. In every other
                    // case the target or source icon is used, but only when that object exists.
                    if (flag && (mSharedData.mAcceptDialogDescriptionBackground == OpportunityDialog.DescriptionBackgroundType.AppearanceNotification))
                    {
                        iconId = Actor.ObjectId;
                        secondaryIconId = ObjectGuid.InvalidObjectGuid;
                        notificationStyle = StyledNotification.NotificationStyle.kGameMessagePositive;
                    }
                    else
                    {
                        switch (CompletionTNSType)
                        {
                            case OpportunityCompletionTNSType.Target:
                                if (TargetObject != null)
                                {
                                    iconId = TargetObject.ObjectId;
                                    notificationStyle = StyledNotification.NotificationStyle.kGameMessagePositive;
                                }
                                break;
                            case OpportunityCompletionTNSType.Source:
                                if (SourceObject != null)
                                {
                                    iconId = SourceObject.ObjectId;
                                    notificationStyle = StyledNotification.NotificationStyle.kGameMessagePositive;
                                }
                                break;
                        }
                    }
                    StyledNotification.Show(new StyledNotification.Format(completionString, iconId, secondaryIconId, notificationStyle) { mTNSCategory = NotificationManager.TNSCategory.Important });
                }
            }
        }
        /// <summary>
        /// Pulls the turn-in items for each required item out of the destination inventory and
        /// returns them without destroying them; OnCompletion destroys them. objectCountStart is
        /// the index of the required item, passed to TargetInteractionItemRequired to pick the type
        /// for that entry.
        /// </summary>
        public List<IGameObject> RemoveTurnInObjectsFromInventory()
        {
            List<IGameObject> objectList = new List<IGameObject>();
            int objectCountStart = 0;
            foreach (OpportunitySharedData.RequiredItem item in this.SharedData.mRequiredItems)
            {
                List<IGameObject> removeList = this.DestinationInventory.RemoveUpToNumberOfType(TargetInteractionItemRequired(objectCountStart), item.mTargetInteractionNumberItemsRequired, item.mTargetInteractionItemTestFn, new Pair<Opportunity, OpportunitySharedData.RequiredItem>(this, item), item.mInventorySortFn, false);
                // If the main inventory held too few and it is a camera inventory, the shortfall
                // is taken from the cameras inside it. For example, if 3 photos are required and
                // the inventory yields 1, the first camera is asked for 2, and the loop stops once
                // 3 are gathered.
                if ((removeList.Count < item.mTargetInteractionNumberItemsRequired) && (this.DestinationInventoryType == OpportunitySharedData.DestinationInventoryType.CameraInventory))
                {
                    List<ICamera> cameraList = this.DestinationInventory.FindAll<ICamera>(false, new ItemTestFunction(Inventory.ObjectHasInventory));
                    foreach (ICamera camera in cameraList)
                    {
                        List<IGameObject> cameraRemoveList = camera.Inventory.RemoveUpToNumberOfType(TargetInteractionItemRequired(objectCountStart), item.mTargetInteractionNumberItemsRequired - removeList.Count, item.mTargetInteractionItemTestFn, new Pair<Opportunity, OpportunitySharedData.RequiredItem>(this, item), item.mInventorySortFn, false);
                        removeList.AddRange(cameraRemoveList);
                        if (removeList.Count >= item.mTargetInteractionNumberItemsRequired)
                        {
                            break;
                        }
                    }
                }
                // For sculptures, the sculpted target object of each removed sculpture is added
                // ahead of the sculptures themselves, so both are returned and later destroyed.
                // Sculptures with no target add nothing.
                if (item.mTargetInteractionItemRequiredType == OpportunityTargetInteractionItemTypes.Sculpture)
                {
                    List<IGameObject> sculptureParts = new List<IGameObject>();
                    foreach (IGameObject obj in removeList)
                    {
                        ISimSculptureBase sculpture = obj as ISimSculptureBase;
                        if (sculpture != null)
                        {
                            IGameObject sculptedObject = sculpture.Target;
                            if (sculptedObject != null)
                            {
                                sculptureParts.Add(sculptedObject);
                            }
                        }
                    }
                    objectList.AddRange(sculptureParts);
                }
                objectList.AddRange(removeList);
                objectCountStart++;
            }
            return objectList;
        }
        /// <summary>
        /// Completes the opportunity. It rolls win or loss, removes turn-in items, tears down
        /// state, runs the delegate, gives rewards and shows text, then reports the follow-up
        /// opportunity through triggerOpportunity.
        /// </summary>
        public virtual void OnCompletion(out OpportunityNames triggerOpportunity)
        {
            if (IsAdventure)
            {
                Audio.StartSound("sting_adv_opp_complete");
            }
            else if (!IsPrivateEyeCase)
            {
                Audio.StartSound("sting_opp_success");
            }
            // A single roll decides both the completion delegate and the rewards list, so the two
            // always agree on win or loss.
            bool opportunityWin = Sims3.Gameplay.Rewards.RewardsManager.CheckForWin(mSharedData.mCompletionWinChance, mSharedData.mModifierList, Actor);
            OpportunityCompletionDelegate completionDelegate = (opportunityWin) ? mSharedData.mWinCompletionDelegate : mSharedData.mLossCompletionDelegate;
            ArrayList rewards = (opportunityWin) ? mSharedData.mWinRewardsList : mSharedData.mLossRewardsList;
            // Inventory callbacks are detached before any turn-in items are pulled out of the
            // inventory below.
            RemoveInventoryEventCallbacks();
            List<IGameObject> proceduralDeletionObjectList = null;
            // Items are removed only when TargetInteractionItemsDeleted is set. A procedural
            // deletion delegate, if present, replaces the standard inventory removal.
            if (mSharedData.HasFlags(OpportunitySharedData.FlagField.TargetInteractionItemsDeleted))
            {
                if (mSharedData.mTargetProceduralDeletionDelegate != null)
                {
                    proceduralDeletionObjectList = mSharedData.mTargetProceduralDeletionDelegate(Actor, TargetObject, this, true);
                }
                else
                {
                    proceduralDeletionObjectList = RemoveTurnInObjectsFromInventory();
                }
            }
            if (proceduralDeletionObjectList != null)
            {
                foreach (IGameObject proceduralObject in proceduralDeletionObjectList)
                {
                    proceduralObject.Destroy();
                }
            }
            // Cleanup runs before the completion delegate and the rewards, so both see the
            // opportunity after its listeners and setup object have been handled. It passes true,
            // so the chain history stays intact.
            RemoveProtection();
            Cleanup(true);
            if (completionDelegate != null)
            {
                completionDelegate(Actor, TargetObject, this);
            }
            string rewardText = string.Empty;
            if (rewards != null)
            {
                // The deletion list is passed to the rewards even though its objects were
                // destroyed above. rewardText is filled by reference and then shown.
                RewardsManager.GiveRewards(rewards, Actor, TargetObject, proceduralDeletionObjectList, this, Origin.FromCompletingOpportunity, ref rewardText);
            }
            ShowCompletionText(opportunityWin, rewardText);
            // A follow-up opportunity is reported only on a win; a loss reports Undefined.
            if (opportunityWin)
            {
                triggerOpportunity = mSharedData.mCompletionTriggerOpportunity; // opportunity to start.
            }
            else
            {
                triggerOpportunity = OpportunityNames.Undefined;
            }

            if (SetupObjectType == OpportunityObjectTypes.Keystone)
            {
                Actor.Household.AddOpenedNamedKeystonePanel(this.SetupObjectData);
            }

            // For a private-eye career opportunity, the case counts as completed only when there
            // is no follow-up. If the chain continues, only the case sting plays.
            PrivateEye privateEyeCareer = Actor.Occupation as PrivateEye;
            if (privateEyeCareer != null && IsCareer)
            {
                if (triggerOpportunity == OpportunityNames.Undefined)
                {
                    privateEyeCareer.CaseCompleted();
                }
                else
                {
                    Audio.StartSound("sting_pi_case");
                }
            }

            // Two events are sent: a completion event, and a tracked event carrying the Completed
            // type.
            EventTracker.SendEvent(new OpportunityEvent(EventTypeId.kOpportunityCompleted, this, OpportunityEventType.Completed));
            EventTracker.SendEvent(new OpportunityEvent(EventTypeId.kOpportunityTracked, this, OpportunityEventType.Completed));
            Actor.ScheduleOpportunityCall();
        }
        /// <summary>
        /// Records whether the current time already lies inside the target interaction window, then
        /// reports acceptance.
        /// </summary>
        public virtual void OnAdded()
        {
            mbUpdateTrackerCalled = SimClock.IsTimeBetweenTimes(TargetInteractionStartTime, TargetInteractionEndTime);

            EventTracker.SendEvent(new OpportunityEvent(EventTypeId.kOpportunityTracked, this, OpportunityEventType.Accepted));
        }
        /// <summary>
        /// Reports the cancel as by player or by game. Protection is removed only when
        /// clearProtected is true. Cleanup(false) applies the failure deletion flag and may clear
        /// chain history.
        /// </summary>
        public virtual void OnCanceled(bool clearProtected, bool canceledByPlayer)
        {
            OpportunityEventType type = OpportunityEventType.CanceledByGame;
            if (canceledByPlayer)
            {
                type = OpportunityEventType.CanceledByPlayer;
            }
            EventTracker.SendEvent(new OpportunityEvent(EventTypeId.kOpportunityTracked, this, type));
            if (clearProtected)
            {
                RemoveProtection();
            }
            Cleanup(false);
            Actor.ScheduleOpportunityCall();
        }
        /// <summary>
        /// Handles a loss. It calls Cleanup(true), so the completion deletion flag applies and
        /// chain history is not cleared. SecondaryCompletionText is shown, or a generic message
        /// when the setup object was deleted and no text is set.
        /// </summary>
        public virtual void OnLoss()
        {
            RemoveProtection();
            Cleanup(true);
            string lossText = SecondaryCompletionText;
            if (string.IsNullOrEmpty(lossText) && (Loss == OpportunitySharedData.TimeoutCondition.SetupObjectDeleted))
            {
                lossText = LocalizeString("GenericObjectLoss", new object[0]);
            }
            if (!string.IsNullOrEmpty(lossText))
            {
                StyledNotification.Format format = new StyledNotification.Format(lossText, ObjectGuid.InvalidObjectGuid, Actor.ObjectId, StyledNotification.NotificationStyle.kSystemMessage);
                StyledNotification.Show(format);
            }
            EventTracker.SendEvent(new OpportunityEvent(EventTypeId.kOpportunityTracked, this, OpportunityEventType.Lost));
            Actor.ScheduleOpportunityCall();
        }
        /// <summary>
        /// Handles a failure. Failure rewards are given, but their text is discarded. FailureText
        /// is then shown whether or not it is empty, after Cleanup(false).
        /// </summary>
        public virtual void OnFailed()
        {
            if (mSharedData.mFailureRewardsList != null)
            {
                string failureText = null;
                RewardsManager.GiveRewards(mSharedData.mFailureRewardsList, Actor, TargetObject, null, this, Origin.FromCompletingOpportunity, ref failureText);
            }
            Audio.StartSound("sting_opp_fail");
            RemoveProtection();
            Cleanup(false);
            StyledNotification.Format format = new StyledNotification.Format(FailureText, ObjectGuid.InvalidObjectGuid, Actor.ObjectId, StyledNotification.NotificationStyle.kSystemMessage);
            StyledNotification.Show(format);
            EventTracker.SendEvent(new OpportunityEvent(EventTypeId.kOpportunityTracked, this, OpportunityEventType.Failed));
            Actor.ScheduleOpportunityCall();
        }
        /// <summary>
        /// Unregisters only listeners that have not completed yet; completed ones are left alone.
        /// mListenerList itself is not cleared, so AlreadyVisitedRabbitHole can still see its
        /// completed entries.
        /// </summary>
        protected virtual void RemoveAllIncompleteListeners()
        {
            foreach (EventListener listener in mListenerList)
            {
                if (!listener.IsCompleted)
                {
                    EventTracker.RemoveListener(listener);
                }
            }
            if (mCompletionListener != null && !mCompletionListener.IsCompleted)
            {
                EventTracker.RemoveListener(mCompletionListener);
            }
            if (mLossListener != null && !mLossListener.IsCompleted)
            {
                EventTracker.RemoveListener(mLossListener);
            }
            if (mTimeoutListener != null && !mTimeoutListener.IsCompleted)
            {
                EventTracker.RemoveListener(mTimeoutListener);
            }

            if (mTargetDeletedListener != null && !mTargetDeletedListener.IsCompleted)
            {
                EventTracker.RemoveListener(mTargetDeletedListener);
            }
        }
        /// <summary>
        /// Builds a new Opportunity from the same mSharedData object.
        /// </summary>
        public virtual Opportunity Clone()
        {
            return new Opportunity(mSharedData);
        }
        /// <summary>
        /// Checks the setup object against SetupObjectCompletionState. None always passes, Repaired
        /// needs a repairable object that is not broken, and HasUpgrade needs a matching upgrade.
        /// Any other state fails.
        /// </summary>
        public bool IsSetupObjectInProperState()
        {
            switch (SetupObjectCompletionState)
            {
                case OpportunityObjectState.None:
                    return true;
                case OpportunityObjectState.Repaired:
                    return ((SetupObject != null) && (SetupObject.Repairable != null) && !SetupObject.Repairable.Broken);
                case OpportunityObjectState.HasUpgrade:
                    Upgrade targetUpgrade = Upgrade.None;
                    // "Any" accepts any current upgrade other than None. Other text must parse as
                    // an Upgrade and match exactly. If it does not parse, the switch breaks and
                    // the method returns true.
                    if (SetupObjectCompletionStateData == "Any")
                    {
                        return ((SetupObject != null) && (SetupObject.Upgradable != null) && (SetupObject.Upgradable.CurrentUpgrade != Upgrade.None));
                    }
                    else if (ParserFunctions.TryParseEnum<Upgrade>(SetupObjectCompletionStateData, out targetUpgrade, 0))
                    {
                        return ((SetupObject != null) && (SetupObject.Upgradable != null) && (SetupObject.Upgradable.CurrentUpgrade == targetUpgrade));
                    }
                    break;
                default:
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Returns true as soon as any completed listener for kVisitedRabbitHole is found. It then
        /// sets the tooltip to ask the sim to go to work, or to school when the sim has one. target
        /// is not read.
        /// </summary>
        public bool AlreadyVisitedRabbitHole(Sim actor, GameObject target, ref GreyedOutTooltipCallback greyedOutTooltip)
        {
            GreyedOutTooltipCallback nonCurrentWorkOrSchoolTooltip = null;
            foreach (EventListener listener in mListenerList)
            {
                if (listener.IsCompleted && (listener.EventId == EventTypeId.kVisitedRabbitHole))
                {
                    if (nonCurrentWorkOrSchoolTooltip == null)
                    {
                        nonCurrentWorkOrSchoolTooltip = delegate
                        {
                            // The delegate captures actor, so the tooltip text is chosen when it
                            // is shown, from the sim's school state at that moment.
                            if (actor.School == null)
                            {
                                return Localization.LocalizeString(actor.IsFemale, "Gameplay/Opportunities:GoToWork", new object[0]);
                            }
                            return Localization.LocalizeString(actor.IsFemale, "Gameplay/Opportunities:GoToSchool", new object[0]);
                        };
                    }
                    greyedOutTooltip = nonCurrentWorkOrSchoolTooltip;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// The overloads below default bCheckTime to true, bCheckAllListeners to false and the
        /// tooltip to null, and forward to the full IsValid.
        /// </summary>
        public bool IsValid(Sim actor, GameObject target)
        {
            GreyedOutTooltipCallback greyedOutTooltip = null;
            return IsValid(actor, target, true, false, ref greyedOutTooltip);
        }
        public bool IsValid(Sim actor, GameObject target, ref GreyedOutTooltipCallback greyedOutTooltip)
        {
            return IsValid(actor, target, true, false, ref greyedOutTooltip);
        }
        public bool IsValid(Sim actor, GameObject target, bool bCheckTime)
        {
            GreyedOutTooltipCallback greyedOutTooltip = null;
            return IsValid(actor, target, bCheckTime, false, ref greyedOutTooltip);
        }
        public bool IsValid(Sim actor, GameObject target, bool bCheckTime, bool bCheckAllListeners)
        {
            GreyedOutTooltipCallback greyedOutTooltip = null;
            return IsValid(actor, target, bCheckTime, bCheckAllListeners, ref greyedOutTooltip);
        }
    }
}
