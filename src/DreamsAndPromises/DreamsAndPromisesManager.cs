/*
 * Keeps each sim's wishes and promises. Static loaders build shared tables of node primitives and
 * dream trees from XML resources or the tuning cache, and one manager per sim holds the active
 * nodes that listen for game events. When nodes complete, Update tests and weights their child
 * instances, picks at most one candidate per completion event to offer, and sends repeatable nodes
 * to a sleeping list; PartialUpdate does the same for nodes queued through AddCompletedNode.
 * Promises live in a five-slot array whose slot 0 is the lifetime wish, and only the active sim's
 * manager pushes changes to the UI model. Listeners drop nodes whose subject goes away, and
 * PostWorldStartup runs OnLoadFixup to rebuild unsaved state and re-activate trees whose hash
 * changed.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Visa;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Careers;
using Sims3.UI;
using Sims3.UI.Controller;

namespace Sims3.Gameplay.DreamsAndPromises
{
    /// <summary>
    /// Saved with the game. As an IPersistPostLoad it supplies PersistPostLoad, which rekeys the
    /// subject map once loading has filled the fields.
    /// </summary>
    [Persistable]
    public class DreamsAndPromisesManager : IPersistPostLoad
    {
	    #region Variables
        /// <summary>
        /// Prefix for this class's localized strings; LocalizeString appends a colon and the entry
        /// name, so "DreamFailureTNS" is looked up as this key followed by ":DreamFailureTNS".
        /// </summary>
        private const string sLocalizationKey = "Gameplay/DreamsAndPromises/DreamsAndPromisesManager";
        /// <summary>
        /// Cache key for the parsed primitive list; ParseNodePrimitives and the hot-install path
        /// save under it and LoadCachedPrimitives reads it, so all three must use the same key.
        /// </summary>
        private const string sCachedPrimitivesKey = "DreamsAndPromisesPrimitives";
        /// <summary>
        /// Cache key for the parsed tree list, shared in the same way by ParseDreamTrees, the
        /// hot-install path and LoadCachedTrees.
        /// </summary>
        private const string sCachedTreesKey = "DreamsAndPromisesTrees";
        /// <summary>
        /// Maps a subject to the dream nodes that must go when that subject goes. AddActiveNode
        /// files sim, pet and out-of-world subjects under their boxed sim-description id and object
        /// subjects under the GameObject; a boxed ulong compares by value, so a freshly boxed id
        /// finds the same entry. ObjectDestroyedDelegate consumes entries and RemoveActiveNode
        /// unfiles nodes.
        /// </summary>
        private Dictionary<object, List<ActiveDreamNode> > mPotentialRemovalNodes = new Dictionary<object, List<ActiveDreamNode> >();
        /// <summary>
        /// Length of mPromiseNodes: slot 0 is reserved for the major (lifetime) wish and slots 1 to
        /// 4 hold regular promises, so at most four regular dreams can be promised.
        /// </summary>
        public const int kMaxNumPromisedDreams = 5;
        /// <summary>
        /// RefreshDisplayedDreams and Refresh stop after this many candidates, so at most three
        /// dreams from mDreamNodes are shown at once.
        /// </summary>
        private const int kMaxNumDisplayedDreams = 3;
        /// <summary>
        /// NeedsUpdate turns true once this many game minutes separate the current clock from
        /// mLastUpdateTime.
        /// </summary>
        private const float kMaxTimeBeforeUpdate = 30;//minutes

        /// <summary>
        /// Prototype id that ParseNodeInstance treats as a timer: such instances become
        /// TimerNodeInstance and need no entry in sNodePrimitves.
        /// </summary>
        public const uint kTimerPrimitiveId = 0xEA0A948;

        private const string sFulfillPromiseAudioEffect = "sting_dream_fullfill";
        private const string sFulfillLifetimeDreamAudioEffect = "sting_lifetime_wish_success";
        private const string sFailDreamAudioEffect = "sting_dream_fail";
        
        /// <summary>
        /// Tree id given to instances that belong to no tree, such as the default instance built by
        /// SetupDefaultNodeInstance and cloned for one-off dreams.
        /// </summary>
        public const ulong kInvalidTreeId = 0x0;

        /// <summary>
        /// Slot index of the lifetime wish in mPromiseNodes; the methods below index slot 0
        /// directly rather than through this constant.
        /// </summary>
        public const int kMajorWishIndex = 0;

        [Persistable(false)] //Would store this but need to save before the death event gets processed
        EventListener mRetestVisibleNodesListener;
        [Persistable(false)]
        EventListener mObjectDestroyedListener;
        [Persistable(false)]
        EventListener mSimdescriptionDestroyedListener;
        [Persistable(false)]
        EventListener mChildTakenBySocialWorkerListener;

        /// <summary>
        /// Registered once in PreWorldStartup; each time the selected sim changes it queues a full
        /// update and forced UI refresh on the newly active manager.
        /// </summary>
        private static EventListener sSwitchSimEventListener;

        /// <summary>
        /// Every loaded primitive by id. ParseNodePrimitives replaces the dictionary; the
        /// hot-install path adds to it or swaps in newer versions.
        /// </summary>
        public static Dictionary<uint, DreamNodePrimitive> sNodePrimitves = new Dictionary<uint, DreamNodePrimitive>();
        /// <summary>
        /// Every loaded tree by tree id; ParseDreamTrees replaces it unless the cache supplies the
        /// trees, and the hot-install path adds to it.
        /// </summary>
        private static Dictionary<ulong, DreamTree> sDreamTrees = new Dictionary<ulong, DreamTree>();
        
        /// <summary>
        /// Tree hashes as recorded at the last save. PostWorldStartup compares them with the hashes
        /// just loaded to decide which trees to re-activate, then rewrites the table;
        /// PostWorldShutdown clears it.
        /// </summary>
        [PersistableStatic]
        private static Dictionary<ulong, uint> sSavedTreeHashes = null;
        /// <summary>
        /// Makes the hash comparison in PostWorldStartup run only on its first call in a session;
        /// later calls pass an empty refresh set.
        /// </summary>
        public static bool sTreesRefreshedThisSession = false;

        /// <summary>
        /// Major wishes by primitive id, filled by SetupMajorDreams from the direct children of the
        /// feeder tree roots; lifetime wishes and CAS matching read from it.
        /// </summary>
        public static Dictionary<uint, DreamNodeInstance> sMajorWishes = new Dictionary<uint, DreamNodeInstance>();

        /// <summary>
        /// When set, the next update ends with a full Refresh of the UI and clears the flag;
        /// SetToUpdate and PromiseDream set it.
        /// </summary>
        private bool mShouldRefreshOnUpdate = false;
        /// <summary>
        /// While false, Update only runs PartialUpdate; SetToUpdate(true, ...) sets it and the next
        /// Update clears it before doing the full pass.
        /// </summary>
        private bool mFullUpdate = false;
        /// <summary>
        /// Asks the next full update to retest shown and promised dreams; set by the retest event
        /// listener and cleared by RetestVisibleNodes.
        /// </summary>
        private bool mSouldRetestVisibleNodes = false;

        /*
         * Tunables
         */
        [Tunable]
        [TunableComment("The max number of major wish matches to send to CAS.")]
        public static int kMaxMajorWishMatches = 5;

        [TunableComment("The happiness points multiplier applied to completing linked dreams. Range: float > 1.0")]
        [Tunable]
        public static float kLinkedDreamHappinessMultiplier = 1.5f;

        /// <summary>
        /// Applied in ParseNodeInstance, which multiplies each instance's FulfillmentScore by this
        /// value when the instance is built.
        /// </summary>
        [Tunable]
        [TunableComment("All wishes get this multiplier applied to their fulfillment.  Generally used for scaling them all globally. Range: float > 1.0")]
        public static float kLifetimeHappinessGlobalWishMultiplier = 10.0f;

        [Tunable]
        [TunableComment("The mood value the sim gets from getting the very fulfilled buff.")]
        public static int kVeryFulfilledMoodValue = 50;

        [TunableComment("The duration of the very fulfilled buff.")]
        [Tunable]
        public static float kVeryFulfilledDuration = 240.0f; //4 hours

        [Tunable]
        [TunableComment("Multiplier applied to fulfilled buff amount and duration if the sim has completed his lifetime wish. Range: float > 1.0")]
        public static float kFulfilledMultiplier = 2.5f;

        [TunableComment("Range:  True/False  Description:  Whether or not the missing icon assert is enabled")]
        [Tunable]
        public static bool kEnableMissingIconAssert = false;

        [Tunable]
        [TunableComment("Multiplier for the buff WishMaster")]
        public static float kWishMasterMultiple = 2.0f;
        
        /// <summary>
        /// The sim this manager serves; set by the constructor and used for node creation, tests,
        /// notifications and the lifetime wish.
        /// </summary>
        private Sim mActor;
        /// <summary>
        /// Game-clock minutes at the last full update; Update subtracts it from the current time to
        /// get the delta handed to each node, and NeedsUpdate measures the 30-minute window from
        /// it.
        /// </summary>
        private float mLastUpdateTime;
        /// <summary>
        /// Handle of the repeating retest alarm; kInvalidHandle means none is scheduled, which
        /// PostWorldShutdown checks before removing it.
        /// </summary>
        static AlarmHandle sRetestVisibleNodesAlarm = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Period, in game hours, of the alarm set in PostWorldStartup. Each firing broadcasts
        /// kDnPRetestVisibleNodes, so every manager retests its shown and promised dreams on its
        /// next full update.
        /// </summary>
        [TunableComment("Description:  Retests the Visible nodes every n hours")]
        [Tunable]
        private static float kHoursBetweenRetestingVisibleNodes = 2.0f;

        /// <summary>
        /// The lifetime wish node. While the wish is unfinished it is the node promised in slot 0;
        /// once completed, TryAddLifetimeWish stores a recreated node here without promising it.
        /// </summary>
        public ActiveDreamNode LifetimeWishNode;

        /// <summary>
        /// Tree ids whose roots' direct children are the major wishes. SetupForNewSim never
        /// activates these trees and PostWorldStartup never checks their hashes.
        /// </summary>
        private static ulong[] kCasFeederTreeIds = new ulong[] {369518873282916243,
            1059179760129252031,
            1059179760129252028,
            1059179760129252029,
            1059179760129252027,
            1059179760129252024,
            1059179760129252025,
            1059179760129252023,
            14101727368243704509,
            4968824857407620875
        };//trees directly parented to the CAS feeders.

        /// <summary>
        /// Trees with child and teen lifetime goals. SetupForNewSim activates them only for sims
        /// below young adult without a lifetime wish, ScoreChildren refuses their major wishes once
        /// a lifetime wish exists, and TryAddLifetimeWish kills their nodes.
        /// </summary>
        private static ulong[] kChildAndTeenLifetimeTreeIds = new ulong[] {6560706980630587829,
            2669842195145818440,
            2669839996122562002,
            2669846593192331268
        };

        /// <summary>
        /// Owner tree ids tested by IsMLCrisisDream and IsTeenMoodSwingDream; promise changes to
        /// crisis dreams make MidlifeCrisisManager recompute the crisis type.
        /// </summary>
        private static ulong kMLCrisisTreeId = 4562143359473857698;

        private static ulong kTeenMoodSwingTreeId = 3240166570347016575;

        /// <summary>
        /// Owner tree ids tested by the four seasonal IsXHolidayDream checks and cleared by the
        /// matching Cancel methods.
        /// </summary>
        private static ulong kSummerHolidayTreeId = 6582869695222400973;
        private static ulong kWinterHolidayTreeId = 17676921816548877885;
        private static ulong kSpringHolidayTreeId = 13375973484612536565;
        private static ulong kFallHolidayTreeId = 17436264907756394781;
        

        /// <summary>
        /// Feeder trees that were found in sDreamTrees; rebuilt by SetupMajorDreams.
        /// </summary>
        private static List<DreamTree> sCasFeederTrees = null;

        /// <summary>
        /// Every node currently listening for events, dreams and timers alike. Additions go through
        /// AddActiveNode and removals through RemoveActiveNode so the reference list and subject
        /// map stay in step.
        /// </summary>
        private List<ActiveNodeBase> mActiveNodes = new List<ActiveNodeBase>();
        /// <summary>
        /// Groups active nodes by tree instance so ScoreChildren can refuse a second copy of a node
        /// that is already active for the same subject. It is not saved; OnLoadFixup rebuilds it
        /// from mActiveNodes.
        /// </summary>
        [Persistable(false)]
        private Dictionary<NodeReference, List<ActiveNodeBase> > mReferenceList = new Dictionary<NodeReference, List<ActiveNodeBase> >();
        /// <summary>
        /// Completions queued by AddCompletedNode. PartialUpdate processes and clears it; a full
        /// Update removes from it each node it completes itself.
        /// </summary>
        private List<ActiveDreamNode> mCompletedNodes = new List<ActiveDreamNode>();
        /// <summary>
        /// Candidate visible dreams picked by SelectDreamsToDisplay; Refresh shows the first three
        /// after sorting by TimeActive, highest first.
        /// </summary>
        private List<ActiveDreamNode> mDreamNodes = new List<ActiveDreamNode>();
        /// <summary>
        /// The candidates currently shown in the UI, at most kMaxNumDisplayedDreams; always a
        /// subset of what has been in mDreamNodes.
        /// </summary>
        private List<ActiveDreamNode> mDisplayedDreamNodes = new List<ActiveDreamNode>();
        /// <summary>
        /// Promise slots: index 0 holds the major wish and 1 to 4 regular promises; an empty slot
        /// is null.
        /// </summary>
        private ActiveDreamNode[] mPromiseNodes = new ActiveDreamNode[kMaxNumPromisedDreams];
        /// <summary>
        /// Completed repeatable dreams waiting out TimeBetweenRepeats; each full Update ticks them
        /// and returns them to mActiveNodes when UpdateSleeping reports true.
        /// </summary>
        List<ActiveDreamNode> mSleepingNodes = new List<ActiveDreamNode>();

        /// <summary>
        /// Scoring history grouped by completion event, written by ScoreChildren only when the
        /// SaveDnPHistory switch is set and dumped by Export.
        /// </summary>
        Dictionary<Event, HistoryNode> mNodeHistory = new Dictionary<Event, HistoryNode>();

        [Persistable(false)]
        Queue<CompletedDreamInfo> mPendingRewards = new Queue<CompletedDreamInfo>();
        /// <summary>
        /// One queued reward: the points shown in the headline and whether the lifetime-wish sound
        /// plays.
        /// </summary>
        public struct CompletedDreamInfo
        {
            public bool WasLifetimeDream;
            public float RewardValue;
        }

        [Persistable(false)]
        VisualEffect mRewardEffect = null;

        #region Duplicate Reference Data

        /// <summary>
        /// Identity of a node by primitive, tree and instance ids, the key of mReferenceList. Two
        /// nodes created from the same tree instance get equal keys even when their subjects
        /// differ, which is how duplicates are grouped.
        /// </summary>
        private class NodeReference
        {
            uint PrimitiveId;
            ulong TreeId;
            uint InstanceId;

            public NodeReference(ActiveNodeBase node)
            {
                PrimitiveId = node.PrimitiveId;
                TreeId = node.OwnerTreeId;
                InstanceId = node.InstanceId;
            }

            public override int GetHashCode()
            {
                // XOR of the three field hashes; equal keys always hash equally, as Equals
                // requires, and any collisions are settled by Equals.
                return PrimitiveId.GetHashCode() ^ TreeId.GetHashCode() ^ InstanceId.GetHashCode();
            }

            public override bool Equals(object obj)
            {
                NodeReference reference = obj as NodeReference;
                if(reference != null)
                    return PrimitiveId == reference.PrimitiveId && TreeId == reference.TreeId && InstanceId == reference.InstanceId;

                return false;
            }
        }

        /// <summary>
        /// Appends the node to the bucket for its key, creating the bucket on first use; one bucket
        /// can hold several nodes with different subjects.
        /// </summary>
        private void AddToReferenceList(ActiveNodeBase newNode)
        {
            NodeReference key = new NodeReference(newNode);
            List<ActiveNodeBase> nodeList;
            if(!mReferenceList.TryGetValue(key, out nodeList))
            {
                nodeList = new List<ActiveNodeBase>();
                mReferenceList.Add(key, nodeList);
            }
            nodeList.Add(newNode);
        }

        /// <summary>
        /// Removes this exact node; once a bucket is empty its key is dropped, so no empty lists
        /// linger.
        /// </summary>
        private void RemoveFromReferenceList(ActiveNodeBase newNode)
        {
            NodeReference key = new NodeReference(newNode);
            List<ActiveNodeBase> nodeList;
            if(mReferenceList.TryGetValue(key, out nodeList))
            {
                if(nodeList.Remove(newNode) && nodeList.Count == 0)
                    mReferenceList.Remove(key);
            }
        }

        /// <summary>
        /// True when an active node built from the same tree instance already exists with a Subject
        /// equal under ==; the same instance with a different subject counts as not active.
        /// </summary>
        private bool IsNodeAlreadyActive(ActiveNodeBase node)
        {

            NodeReference key = new NodeReference(node);
            List<ActiveNodeBase> nodeList;
            if(mReferenceList.TryGetValue(key, out nodeList))
            {
                foreach (ActiveNodeBase ref_node in nodeList)
                {
                    if (node.Subject == ref_node.Subject)
                        return true;
                }
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Returns the list itself typed as ICollection, not a copy.
        /// </summary>
        public ICollection<ActiveNodeBase> ActiveNodes
        {
            get { return mActiveNodes; }
        }
        
        public IEnumerable<ActiveDreamNode> SleepingNodes
        {
            get { return mSleepingNodes; }
        }

        /// <summary>
        /// Manager of Sim.ActiveActor, or null when no sim is active. Most UI calls in this class
        /// fire only when the manager equals this value.
        /// </summary>
        public static DreamsAndPromisesManager ActiveDreamsAndPromisesManager
        {
            get
            {
                if (Sim.ActiveActor != null)
                    return Sim.ActiveActor.DreamsAndPromisesManager;
                return null;
            }
        }

        public Sim Actor
        {
            get { return mActor; }
        }

        /// <summary>
        /// True once 30 game minutes have passed since the last full update, or while this manager
        /// is queued in sNeedToUpdateList.
        /// </summary>
        public bool NeedsUpdate
        {
            get { return (SimClock.ElapsedTime(TimeUnit.Minutes) - mLastUpdateTime >= kMaxTimeBeforeUpdate) || sNeedToUpdateList.Contains(this);}
        }

        /// <summary>
        /// Managers that asked for an update through SetToUpdate; SetToUpdate adds a manager at
        /// most once.
        /// </summary>
        public static List<DreamsAndPromisesManager> sNeedToUpdateList = new List<DreamsAndPromisesManager>();
        /// <summary>
        /// Turned on by the AssertOnRetestingDnPNodes switch in ParseDreamsAndPromises.
        /// </summary>
        public static bool sAssertWhenRetestingRemovesNodes = false;
        public static bool sAssertOnReferenceListProblems = false;

        #endregion

        /// <summary>
        /// Prepends this class's localization prefix so callers pass only the entry name.
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Linear search of the ten feeder ids; Array.IndexOf returns -1 for a miss.
        /// </summary>
        public static bool IsCasFeederTree(ulong treeId)
        {
            return Array.IndexOf(kCasFeederTreeIds, treeId) >= 0;
        }
        public static bool IsChildAndTeenLifetimeTree(ulong treeId)
        {
            return Array.IndexOf(kChildAndTeenLifetimeTreeIds, treeId) >= 0;
        }
        /// <summary>
        /// Registers the static listener for sim selection changes; the handle is kept in
        /// sSwitchSimEventListener.
        /// </summary>
        public static void PreWorldStartup()
        {
            sSwitchSimEventListener = EventTracker.AddListener(EventTypeId.kEventSimSelected, OnSelectedSimChanged);
        }

        public static void PreWorldShutdown()
        {
            //Remove static references to nodes.
            ActiveNodeBase.NodeSubject.PruneCache();
        }

        /// <summary>
        /// Repeating alarm callback; the broadcast event reaches every manager's
        /// SetToRetestNodesOnNextUpdate.
        /// </summary>
        static void RetestNodesAlarmCallback()
        {
            EventTracker.SendEvent(EventTypeId.kDnPRetestVisibleNodes);
        }

        /// <summary>
        /// A newly selected sim gets a full update and forced UI refresh so the panel shows its
        /// wishes; returning Keep leaves the listener registered.
        /// </summary>
        static ListenerAction OnSelectedSimChanged(Event e)
        {
            if(ActiveDreamsAndPromisesManager != null)
                ActiveDreamsAndPromisesManager.SetToUpdate(true, true);
            return ListenerAction.Keep;
        }

        /// <summary>
        /// Only raises the flag and queues a full update; the retest itself happens in
        /// RetestVisibleNodes during that update.
        /// </summary>
        public ListenerAction SetToRetestNodesOnNextUpdate(Event e)
        {
            mSouldRetestVisibleNodes = true;
            SetToUpdate(true, false);
            return ListenerAction.Keep;
        }

        /// <summary>
        /// When a child is taken by the social worker, fails the actor's nodes from the four listed
        /// trees whose subject is that child; nodes about the child from other trees are left
        /// alone.
        /// </summary>
        ListenerAction ChildTakenBySocialWorkerCallback(Event e)
        {
            // Owner tree ids whose nodes are failed; the trailing notes give the age each tree
            // concerns.
            ulong[] idsToFail = new ulong[] { 13278830765380689789, //ten
                                              556925676188524974,   //teen
                                              418218285870389475,   //child
                                              1598595854461485554}; //infant sims born from teens.

            Sim targetSim = e.TargetObject as Sim;
            if(targetSim != null)
            {
                ulong targetSimDescId = targetSim.SimDescription.SimDescriptionId;
                
                // Killed nodes stay in mActiveNodes and CancelDream only edits mDreamNodes and
                // mDisplayedDreamNodes, so this enumeration is not disturbed.
                foreach(ActiveNodeBase node in mActiveNodes)
                {
                    // One-off nodes are skipped; only nodes whose sim subject has the child's
                    // description id qualify, and the inner loop stops at the first matching tree.
                    if(!node.IsOneOffNode && node.Subject.mType == DreamNodePrimitive.InputSubjectType.Sim && node.Subject.mSimDescriptionId == targetSimDescId)
                    {
                        for(int i = 0; i < idsToFail.Length; i++)
                        {
                            if(node.GetNodeInstance().OwnerTreeId == idsToFail[i])
                            {
                                node.KillNode();
                                ActiveDreamNode node_as_dream_node = node as ActiveDreamNode;
                                if (node_as_dream_node != null)
                                    CancelDream(node_as_dream_node);
                                break;
                            }
                        }
                    }
                }

                // Walks backwards so RemoveAt never shifts entries still to be visited.
                for (int i = mSleepingNodes.Count - 1; i >= 0; i--)
                {
                    if (mSleepingNodes[i].Subject.mType == DreamNodePrimitive.InputSubjectType.Sim && mSleepingNodes[i].Subject.mSimDescriptionId == targetSimDescId)
                    {
                        for (int j = 0; j < idsToFail.Length; j++)
                        {
                            if (mSleepingNodes[i].GetNodeInstance().OwnerTreeId == idsToFail[j])
                            {
                                mSleepingNodes[i].KillNode();
                                mSleepingNodes.RemoveAt(i);
                                break;
                            }
                        }
                    }
                }

            }
            return ListenerAction.Keep;
        }

        /// <summary>
        /// Handles both object disposal and kDnPSubjectDestroyed by reducing the event to a key of
        /// mPotentialRemovalNodes, then removing the dreams filed under it and reporting any that
        /// were promised.
        /// </summary>
        ListenerAction ObjectDestroyedDelegate(Event e)
        {
            bool foundBrokenWish = false;
            bool wasDead = false;
            // Null unless the event is a DnPSubjectDestroyedEvent; the disposal branch never uses
            // it.
            DnPSubjectDestroyedEvent eve = e as DnPSubjectDestroyedEvent;

            object ukey = null;

            if (e.Id == EventTypeId.kEventObjectDisposed)
            {
                GameObject gameObject = e.TargetObject as GameObject;
                if (gameObject != null)
                {
                    Sim asSim = gameObject as Sim;
                    // A dead sim that is not a playable ghost is keyed by its SimDescription and
                    // flagged dead, so nodes that stay valid after their subject's death survive.
                    if (asSim != null && asSim.SimDescription.DeathStyle != SimDescription.DeathType.None && !asSim.SimDescription.IsPlayableGhost)
                    {
                        ukey = asSim.SimDescription;
                        wasDead = true;
                    }

                    // Any other disposed object, including a living sim, is keyed by the object
                    // itself, matching object subjects in the map.
                    if (ukey == null)
                        ukey = gameObject;
                }
            }
            else if(eve != null)
            {
                if (eve.WasSimDescriptionDestroyed && eve.SimDescription != null)
                {
                    // The description is going away, so only its id can still find the nodes filed
                    // under it.
                    ukey = eve.SimDescription.SimDescriptionId; //SimDescipriton not longer in memory, not going to be able to use it to find the nodes.
                }
                else if (eve.SimDescription != null)
                {
                    // A dead sim whose description survives is keyed by description id and flagged
                    // dead.
                    if (eve.SimDescription.DeathStyle != SimDescription.DeathType.None && !eve.SimDescription.IsPlayableGhost)
                    {
                        ukey = eve.SimDescription.SimDescriptionId;
                        wasDead = true;
                    }
                }
                else if (eve.GameObject != null)
                {
                    // Without a description the object itself is the key.
                    ukey = eve.GameObject;
                }
            }
            
           
            

            if (ukey != null)
            {
                List<ActiveDreamNode> nodes;
                if (mPotentialRemovalNodes.TryGetValue(ukey, out nodes))
                {
                    foreach (ActiveDreamNode node in nodes)
                    {
                        // When the subject died, nodes valid after death stay; for any other
                        // removal every filed node goes.
                        if (!wasDead || !node.IsValidAfterSubjectDeath())
                        {
                            // The slot is checked first because RemoveActiveNode also clears
                            // promise slots through BreakPromise, after which this could no longer
                            // tell whether the dream was promised.
                            bool wasPromised = RemoveDisplayedPromiseNode(node);
                            // false stops RemoveActiveNode from editing the list being enumerated
                            // here; the whole map entry is removed after the loop.
                            RemoveActiveNode(node, false);
                            // Also dropped from the sleeping list in case it was waiting to
                            // repeat.
                            mSleepingNodes.Remove(node);

                            if (wasPromised)
                            {
                                foundBrokenWish = true;
                                // The failure notice names the subject, so it is only shown when
                                // the event carried a description.
                                if(eve != null && eve.SimDescription != null)
                                    mActor.ShowTNSIfSelectable(LocalizeString(eve.SimDescription.IsFemale, "DreamFailureTNS", eve.SimDescription), StyledNotification.NotificationStyle.kSystemMessage);
                                if (this == ActiveDreamsAndPromisesManager && DreamsAndPromisesModel.Singleton != null)
                                    DreamsAndPromisesModel.Singleton.FireBreakPromise(node);

                                if (IsMLCrisisDream(node))
                                    MidlifeCrisisManager.UpdateCrisisType(mActor.SimDescription);
                            }
                        }
                    }
                    // Removed once handled, so a second event for the same subject finds nothing
                    // to do.
                    mPotentialRemovalNodes.Remove(ukey);
                }
                
                // One failure sound per event, and only for the active sim's manager.
                if (foundBrokenWish && this == ActiveDreamsAndPromisesManager)
                {
                    Audio.StartSound(sFailDreamAudioEffect);
                }
            }
            return ListenerAction.Keep;
        }

        #region Loading
        //Static entry points for loading sim. Called by Sim constructors
        public static void CreateFromExportData(Sim actor, DnPExportData data)
        {
            // Builds a manager from export data. A completed lifetime wish is recreated unpromised
            // by TryAddLifetimeWish; otherwise LifetimeWishNode takes slot 0 as it stands after
            // SetupFromExport.
            actor.SetDreamsAndPromisesManager(new DreamsAndPromisesManager(actor));
            actor.DreamsAndPromisesManager.SetupFromExport(data);
            if(actor.SimDescription.HasCompletedLifetimeWish)
            {
                actor.DreamsAndPromisesManager.TryAddLifetimeWish();
            }
            else
            {
                actor.DreamsAndPromisesManager.LifetimeWishNode = actor.DreamsAndPromisesManager.mPromiseNodes[0];
            }
        }

        /// <summary>
        /// Creates the manager for a new sim and activates its starting trees and lifetime wish.
        /// </summary>
        public static void CreateAndIntitForSim(Sim actor)
        {
            actor.SetDreamsAndPromisesManager(new DreamsAndPromisesManager(actor));
            actor.DreamsAndPromisesManager.SetupForNewSim();
        }
        #endregion

        #region Lifecycle
        /// <summary>
        /// Returns null for an unknown tree id.
        /// </summary>
        public static DreamTree GetTree(ulong id)
        {
            DreamTree tree = null;
            sDreamTrees.TryGetValue(id, out tree);
            return tree;
        }

        public static DreamNodePrimitive GetPrimitive(uint id)
        {
            DreamNodePrimitive prim = null;
            sNodePrimitves.TryGetValue(id, out prim);
            return prim;
        }

        /// <summary>
        /// Null when the tree is unknown; otherwise whatever the tree's GetNode returns for the
        /// instance id.
        /// </summary>
        public static DreamNodeInstanceBase GetNodeInstance(uint instanceId, ulong treeId)
        {
            DreamTree tree = null;
            if(sDreamTrees.TryGetValue(treeId, out tree))
            {
                return tree.GetNode(instanceId);
            }
            return null;
        }

        /// <summary>
        /// Creates a manager with no actor and no listeners; OnLoadFixup is what registers
        /// listeners on a loaded manager.
        /// </summary>
        private DreamsAndPromisesManager() { }

        /// <summary>
        /// Registers the four per-manager listeners. They are marked not persisted, so OnLoadFixup
        /// registers them again after a load, and ClearMemberListeners removes them.
        /// </summary>
        private DreamsAndPromisesManager(Sim actor)
        {
            mObjectDestroyedListener = EventTracker.AddListener(EventTypeId.kEventObjectDisposed, ObjectDestroyedDelegate);
            mSimdescriptionDestroyedListener = EventTracker.AddListener(EventTypeId.kDnPSubjectDestroyed, ObjectDestroyedDelegate);
            mChildTakenBySocialWorkerListener = EventTracker.AddListener(EventTypeId.kChildTakenBySocialWorker, ChildTakenBySocialWorkerCallback);
            mRetestVisibleNodesListener = EventTracker.AddListener(EventTypeId.kDnPRetestVisibleNodes, SetToRetestNodesOnNextUpdate);

            // Starts the 30-minute update window at creation time.
            mLastUpdateTime = SimClock.ElapsedTime(TimeUnit.Minutes);
            mActor = actor;
        }

        /// <summary>
        /// Restores nodes from an export: active dreams are registered and given their exported
        /// state, sleeping ones are restored, and promise parents are wired last, once all nodes
        /// exist.
        /// </summary>
        private void SetupFromExport(DnPExportData data)
        {
            // Pairs of (node, promise-slot index) resolved after every active node has been
            // created.
            List<Pair<ActiveNodeBase, int>> promiseNodes = new List<Pair<ActiveNodeBase, int>>();

            if(data.ActiveDreams != null)
            {
                foreach (DreamExport exp in data.ActiveDreams)
                {
                    ActiveNodeBase node = exp.CreateNode(Actor, true);
                    if (node != null)
                    {
                        // Registers the node in the active list, reference list and subject map
                        // before its own exported state is applied.
                        AddActiveNode(node);
                        node.SetupFromExport(exp);
                        // -1 marks a node without a promise parent.
                        if (exp.PromiseParentIndex != -1)
                            promiseNodes.Add(new Pair<ActiveNodeBase, int>(node, exp.PromiseParentIndex));
                    }
                }
            }

            if (data.SleepingDreams != null)
            {
                foreach (DreamExport exp in data.SleepingDreams)
                {
                    ActiveDreamNode node = exp.CreateNode(Actor, false) as ActiveDreamNode;
                    if (node != null)
                    {
                        mSleepingNodes.Add(node);
                        node.SetupFromExport(exp);
                    }
                }
            }
            
            //Add promises
            if (mPromiseNodes != null)
            {
                foreach (Pair<ActiveNodeBase, int> pair in promiseNodes)
                {
                    // PromiseParent becomes whatever occupies that slot now, which may be null.
                    pair.First.PromiseParent = mPromiseNodes[pair.Second];
                }
            }
            // Queues a full update and a forced UI refresh for the restored state.
            SetToUpdate(true, true);
        }

        /// <summary>
        /// Activates every tree except the feeders for a fresh sim, gives young adults and older a
        /// random lifetime wish, and promises it.
        /// </summary>
        private void SetupForNewSim()
        {
            foreach (DreamTree tree in sDreamTrees.Values)
            {
                if (!IsCasFeederTree(tree.Id))
                {
                    // Child and teen lifetime trees are added only for a sim below young adult
                    // with no lifetime wish; for example a teen with LifetimeWish 0 gets them and
                    // a young adult never does.
                    if (!IsChildAndTeenLifetimeTree(tree.Id) || (!Actor.SimDescription.YoungAdultOrAbove && Actor.SimDescription.LifetimeWish == 0))
                    {
                        AddActiveNode(tree.ActivateTreeForSim(Actor));
                    }
                }
            }

            // Sims with IsEP11Bot set are left without a random lifetime wish.
            if(Actor.SimDescription.YoungAdultOrAbove && !Actor.SimDescription.HasLifetimeWish && !Actor.IsEP11Bot)
            {
                Actor.SimDescription.LifetimeWish = ChooseRandomLifetimeWish();
            }

            // Promises either the wish picked just above or one the description already carried.
            if (Actor.SimDescription.HasLifetimeWish)
            {
                TryAddLifetimeWish();
            }

            SetToUpdate(true, true);
        }
        #endregion

        #region Audio
        /// <summary>
        /// The lifetime sound plays for any sim; the regular promise sound only for the active sim.
        /// </summary>
        public void PlayCompletedPromiseAudio(bool isLifetimeDream)
        {
            if (isLifetimeDream)
            {
                Audio.StartSound(sFulfillLifetimeDreamAudioEffect);
            }
            else
            {
                if (this == ActiveDreamsAndPromisesManager)
                    Audio.StartSound(sFulfillPromiseAudioEffect);
            }
        }
        #endregion

        /// <summary>
        /// True unless the id is one of six listed primitive ids; for those, a completed repeatable
        /// node is removed instead of being reset or put to sleep.
        /// </summary>
        private bool IsNotSpecialCaseNode(uint id)
        {
            return id != 0x97170609 &&
                   id != 0xE8EE42FB &&
                   id != 0x0C133A3C &&
                   id != 0x0C133A3D &&
                   id != 0x0C133A3E &&
                   id != 0x0C133A3F;
        }

        #region Dream Processing
        /// <summary>
        /// A full update runs only after SetToUpdate(true, ...); otherwise only queued completions
        /// are handled. The full pass ticks nodes, retests, scores children of completions, chooses
        /// dreams to show, removes timed-out nodes, wakes sleepers, finishes completions, expires
        /// shown dreams and updates the UI.
        /// </summary>
        public void Update() //Called in Sim.Update, each sim gets this called every frame, even if they are off lot.
        {
            if(!mFullUpdate)
            {
                PartialUpdate();
                return;
            }

            mFullUpdate = false;

            // Game-clock minutes; deltaTime is the gap since the last full update, for example 45
            // when the last ran at minute 600 and now is 645.
            float curTime = SimClock.ElapsedTime(TimeUnit.Minutes);
            float deltaTime = curTime - mLastUpdateTime;
            mLastUpdateTime = curTime;

            // One candidate list per completion event, so a single event offers at most one new
            // dream from its pooled candidates.
            Dictionary<Event, List<ScoredNode> > completedNodes = new Dictionary<Event, List<ScoredNode> >();
            List<ActiveNodeBase> removalList = new List<ActiveNodeBase>();
            List<ActiveNodeBase> completedList = new List<ActiveNodeBase>();

            foreach (ActiveNodeBase node in mActiveNodes)
            {
                // Nodes are only collected here, since removing them would change mActiveNodes
                // while it is enumerated.
                ActiveNodeBase.UpdateStatus status = node.Update(deltaTime);
                if (status == ActiveNodeBase.UpdateStatus.TimedOut)
                {
                    removalList.Add(node);
                }
                else if (status == ActiveNodeBase.UpdateStatus.Completed)
                {
                    ActiveDreamNode dreamNode = node as ActiveDreamNode;
                    if (dreamNode != null)
                    {
                        // The group is created once per event even when several nodes completed on
                        // the same event.
                        if (dreamNode.CompletionEvent != null && !completedNodes.ContainsKey(dreamNode.CompletionEvent))
                            completedNodes.Add(dreamNode.CompletionEvent, new List<ScoredNode>());
                    }

                    completedList.Add(node);
                }
            }

            // Retesting may add further nodes to either list.
            RetestVisibleNodes(removalList, completedList);

            foreach (ActiveNodeBase node in completedList)
            {
                // Children are offered only when the node has no promise parent or that parent is
                // neither broken nor complete.
                if (node.PromiseParent == null || (!node.PromiseParent.WasPromisedAndBroken && !node.PromiseParent.IsComplete))
                {
                    ActiveDreamNode dreamNode = node as ActiveDreamNode;

                    List<ScoredNode> eventList;
                    // Nodes without a registered event, such as timers or retest completions, get
                    // their own list under a newly created kEventNone Event.
                    if (dreamNode == null || dreamNode.CompletionEvent == null || !completedNodes.TryGetValue(dreamNode.CompletionEvent, out eventList))
                    {
                        eventList = new List<ScoredNode>();
                        completedNodes.Add(new Event(Sims3.Gameplay.EventSystem.EventTypeId.kEventNone), eventList);
                    }

                    if (dreamNode != null)
                    {
                        // Cleared from the queue PartialUpdate reads, so the same completion is
                        // not processed twice.
                        RemoveCompletedNode(dreamNode);
                    }
                    // Only non-promise-link children are scored on completion; promise-link
                    // children are scored when the dream is promised.
                    eventList.AddRange(ScoreChildren(node, completedNodes, false, node.GetNonPromiseLinkChildren()));
                }
            }
            // Picks at most one visible dream per group and removes unpicked leaves.
            bool dreamsAltered = SelectDreamsToDisplay(completedNodes);

            foreach (ActiveNodeBase node in removalList)
            {
                // Removal also hides the dream and breaks any promise it held.
                RemoveActiveNode(node);
                dreamsAltered = true;
            }

            List<ActiveDreamNode> sleepingTransitionList = new List<ActiveDreamNode>();
            // Sleepers wake before the completion loop below adds this update's completions, so a
            // node put to sleep now is not woken in the same update.
            foreach (ActiveDreamNode node in mSleepingNodes)
            {
                if (node.UpdateSleeping(deltaTime))
                {
                    node.Reset(true);
                    // Re-added straight to the active list and reference list rather than through
                    // AddActiveNode.
                    mActiveNodes.Add(node);
                    AddToReferenceList(node);
                    sleepingTransitionList.Add(node);
                }
            }

            foreach (ActiveDreamNode node in sleepingTransitionList)
            {
                // Removed after the loop because the list cannot change while it is enumerated.
                mSleepingNodes.Remove(node);
            }

            foreach (ActiveNodeBase node in completedList)
            {
                ActiveDreamNode dreamNode = node as ActiveDreamNode;
                ActiveTimerNode timerNode = node as ActiveTimerNode;
                bool shouldRemove = true;

                if (dreamNode != null)
                {
                    dreamNode.OnCompletion();
                    // Repeatable nodes come back unless they are one of the special ids or were
                    // debug-completed with kNoDecay.
                    if (dreamNode.IsRepeatable && IsNotSpecialCaseNode(dreamNode.NodeInstance.PrimitiveId) && (dreamNode.DebugCompleteFlags & ActiveDreamNode.DebugCompleteReasons.kNoDecay) == ActiveDreamNode.DebugCompleteReasons.kNone)
                    {
                        // With no wait between repeats the node is hidden and reset in place and
                        // stays active.
                        if (dreamNode.NodeInstance.TimeBetweenRepeats <= 0)
                        {
                            CancelDream(dreamNode);
                            dreamNode.Reset(true);
                            shouldRemove = false; //The removal gets called on a promise already. Trying again causes ref list errors.
                        }
                        else
                        {
                            // A positive wait resets the node and parks it in mSleepingNodes; the
                            // RemoveActiveNode below takes it out of the active list meanwhile.
                            dreamNode.Reset(false);
                            mSleepingNodes.Add(dreamNode);
                        }
                    }
                }

                if (timerNode != null && !timerNode.IsComplete) //timer nodes don't actually complete. they keep ticking.
                    shouldRemove = false;
                if(shouldRemove)
                    RemoveActiveNode(node);
            }

            List<ActiveDreamNode> timedOutDreams = new List<ActiveDreamNode>();

            // Candidates active longer than their instance's DisplayTime are dropped from the
            // candidate list and the UI, for example TimeActive 121 against DisplayTime 120.
            foreach (ActiveDreamNode dreamNode in mDreamNodes)
            {
                if (dreamNode.TimeActive > dreamNode.NodeInstance.DisplayTime)
                    timedOutDreams.Add(dreamNode);
            }

            foreach (ActiveDreamNode dreamNode in timedOutDreams)
            {
                if (mDisplayedDreamNodes.Remove(dreamNode) && this == ActiveDreamsAndPromisesManager)
                {
                    if (DreamsAndPromisesModel.Singleton != null)
                        DreamsAndPromisesModel.Singleton.FireRemoveDream(dreamNode);
                }
                mDreamNodes.Remove(dreamNode);
            }

            // Only the active sim's manager pushes new dreams to the UI.
            if (dreamsAltered && this == ActiveDreamsAndPromisesManager && DreamsAndPromisesModel.Singleton != null)
                RefreshDisplayedDreams();

            // A forced refresh runs last, after every list change above.
            if(mShouldRefreshOnUpdate)
            {
                mShouldRefreshOnUpdate = false;
                Refresh();
            }
        }

        /// <summary>
        /// Mirrors the completion half of Update for the queued nodes: it does not tick nodes,
        /// retest, wake sleepers or expire shown dreams.
        /// </summary>
        private void PartialUpdate() //This should only happen when story progressions readjusts the day time. At this time we can't played audio and all events relating to moving a sim between lots is turned off. So all nodes will be completed.
        {
            Dictionary<Event, List<ScoredNode> > completedNodes = new Dictionary<Event, List<ScoredNode> >();
            // The first pass creates one group per distinct completion event so the second pass
            // can file children into them.
            foreach (ActiveDreamNode node in mCompletedNodes)
            {
                if (node.CompletionEvent != null && !completedNodes.ContainsKey(node.CompletionEvent))
                    completedNodes.Add(node.CompletionEvent, new List<ScoredNode>());
            }

            foreach (ActiveDreamNode node in mCompletedNodes)
            {
                if (node.PromiseParent == null || (!node.PromiseParent.WasPromisedAndBroken && !node.PromiseParent.IsComplete))
                {
                    List<ScoredNode> eventList;
                    if (node.CompletionEvent == null || !completedNodes.TryGetValue(node.CompletionEvent, out eventList))
                    {
                        eventList = new List<ScoredNode>();
                        completedNodes.Add(new Event(Sims3.Gameplay.EventSystem.EventTypeId.kEventNone), eventList);
                    }

                    // Children are scored under the same promise-parent rule as Update.
                    eventList.AddRange(ScoreChildren(node, completedNodes, false, node.GetNonPromiseLinkChildren()));
                }
            }

            bool dreamsAltered = this.SelectDreamsToDisplay(completedNodes);

            // Same repeat handling as Update: reset in place, sleep, or remove.
            foreach (ActiveDreamNode node in mCompletedNodes)
            {
                bool shouldRemove = true;
                node.OnCompletion();
                if (node.IsRepeatable && IsNotSpecialCaseNode(node.NodeInstance.PrimitiveId) && (node.DebugCompleteFlags & ActiveDreamNode.DebugCompleteReasons.kNoDecay) == ActiveDreamNode.DebugCompleteReasons.kNone)
                {
                    if (node.NodeInstance.TimeBetweenRepeats <= 0)
                    {
                        CancelDream(node);
                        node.Reset(true);
                        shouldRemove = false;
                    }
                    else
                    {
                        node.Reset(false);
                        mSleepingNodes.Add(node);
                    }
                }

                if (shouldRemove)
                    RemoveActiveNode(node);
            }

            if (dreamsAltered && this == ActiveDreamsAndPromisesManager && DreamsAndPromisesModel.Singleton != null)
                RefreshDisplayedDreams();

            if (mShouldRefreshOnUpdate)
            {
                mShouldRefreshOnUpdate = false;
                Refresh();
            }

            mCompletedNodes.Clear(); //this list is used because if a sim completes a node, it then satisfies another dream, which means you can't remove the node out right because it changes the list you are iterating over.
        }

        /// <summary>
        /// Runs only in the sim's home world and only when a retest was requested; the flag is
        /// cleared either way, so a request raised away from home is dropped.
        /// </summary>
        private void RetestVisibleNodes(List<ActiveNodeBase> timeoutList, List<ActiveNodeBase> completedList)
        {
            if (SimIFace.GameUtils.GetCurrentWorld() == Actor.SimDescription.HomeWorld && mSouldRetestVisibleNodes)
            {
                //PromisedNodes
                for (int i = 1; i < mPromiseNodes.Length; i++)
                {
                    RetestNode(mPromiseNodes[i], i, timeoutList, completedList);
                }

                // Iterates a copy because RetestNode may call CancelDream, which removes from
                // mDreamNodes.
                List<ActiveDreamNode> dreams = new List<ActiveDreamNode>(mDreamNodes);
                foreach (ActiveDreamNode node in dreams)
                {
                    RetestNode(node, -1, timeoutList, completedList);
                }
            }
            mSouldRetestVisibleNodes = false;
        }

        /// <summary>
        /// Re-runs Test on a shown or promised dream that is not complete and not already in this
        /// update's completed or timed-out lists.
        /// </summary>
        private void RetestNode(ActiveDreamNode node, int i, List<ActiveNodeBase> timeoutList, List<ActiveNodeBase> completedList)
        {
            if(node != null && !node.IsComplete && !completedList.Contains(node) && !timeoutList.Contains(node))
            {
                ActiveNodeBase.CheckResult result = node.Test();
                // An auto-satisfied dream counts as completed and is debug-flagged, so
                // ScoreChildren gives its visible children no weight.
                if (result == ActiveNodeBase.CheckResult.kAutoSatisfy)
                {
                    node.SetDebugComplete(ActiveDreamNode.DebugCompleteReasons.kGeneral);
                    completedList.Add(node);
                }
                else if (result == ActiveNodeBase.CheckResult.kBecomeActiveButNonVisible)
                {
                    // Still valid but no longer visible: hidden from the UI while the node keeps
                    // listening.
                    CancelDream(node);
                }
                else if (result == ActiveNodeBase.CheckResult.kThrowAway || result == ActiveNodeBase.CheckResult.kNotSupported)
                {
                    // No longer valid or supported: removed together with the timed-out nodes.
                    timeoutList.Add(node);
                }
            }
            
        }

        /// <summary>
        /// For each group, draws weighted random candidates until one is accepted or the group is
        /// empty. Returns true when a dream was added to mDreamNodes.
        /// </summary>
        private bool SelectDreamsToDisplay(Dictionary<Event, List<ScoredNode> > completedNodes)
        {
            bool dreamsAltered = false;
            foreach (List<ScoredNode> eventGroup in completedNodes.Values)
            {
                bool nodeFound = false;
                while (eventGroup.Count > 0 && !nodeFound)
                {
                    ScoredNode scoredNode = RandomUtil.GetWeightedRandomObjectFromList(eventGroup.ToArray()) as ScoredNode;

                    nodeFound = true;
                    // Marked before the checks and unmarked below if rejected.
                    scoredNode.WasSelected = true;

                    // A null node is accepted as the pick, which ends the group without showing
                    // anything.
                    if (!scoredNode.Node.IsNullNode)
                    {
                        ActiveDreamNode dreamNode = scoredNode.Node as ActiveDreamNode;
                        // Only a visible dream whose test returned kBecomeActive can be shown, and
                        // only when nothing equivalent is already promised or shown.
                        if (dreamNode != null && dreamNode.IsVisible && scoredNode.CheckResult == ActiveNodeBase.CheckResult.kBecomeActive)
                        {
                            if (NodeIsAlreadyDisplayed(scoredNode.Node, false) == false)
                            {
                                // While the intro tutorial runs only one-off dreams may be added.
                                if (!IntroTutorial.IsRunning || dreamNode.IsOneOffNode)
                                {
                                    dreamsAltered = true;
                                    mDreamNodes.Add(dreamNode);
                                    // nodeFound is true here, so continue leaves the while loop.
                                    continue;
                                }
                            }
                        }

                        scoredNode.WasSelected = false;
                        nodeFound = false;
                        // Rejected picks leave the group, so the cleanup loop below never sees
                        // them.
                        eventGroup.Remove(scoredNode); // we don't want to choose this node again.
                    }
                }

                // Unpicked candidates without children have nothing left to lead to and are
                // removed; those with children stay active.
                foreach (ScoredNode node in eventGroup)
                {
                    if (!node.WasSelected && node.Node.Children.Count <= 0)
                        RemoveActiveNode(node.Node);
                }
            }

            return dreamsAltered;
        }

        /// <summary>
        /// True if an equivalent dream is already promised or shown, ignoring comparisons with the
        /// node's own parent. With onlyTest false it also drops an exact match from the candidates
        /// so the new node can take its place, and still returns false.
        /// </summary>
        public bool NodeIsAlreadyDisplayed(ActiveNodeBase nodeBase, bool onlyTest)
        {
            ActiveDreamNode node = nodeBase as ActiveDreamNode;
            if(node == null)
                return false;
            DreamNodeInstance nodeInstance = node.NodeInstance;

            foreach(ActiveDreamNode refNode in mPromiseNodes)
            {
                // Comparison with its parent is skipped, so a child may appear beside the dream
                // that spawned it.
                if (refNode != null && nodeInstance.ParentInstanceId != refNode.NodeInstance.NodeId)
                {
                    ActiveDreamNode.EquivalentType result = node.IsNodeEquivalent(refNode);
                    if (result != ActiveDreamNode.EquivalentType.kNotEquivalent)
                        return true;
                }
            }

            foreach (ActiveDreamNode refNode in mDisplayedDreamNodes)
            {
                if (nodeInstance.ParentInstanceId != refNode.NodeInstance.NodeId)
                {
                    ActiveDreamNode.EquivalentType result = node.IsNodeEquivalent(refNode);
                    if (result != ActiveDreamNode.EquivalentType.kNotEquivalent)
                        return true;
                }
            }

            // Only during selection: an exact match among candidates is dropped, while a match of
            // children is left in place.
            if(!onlyTest)
            {
                ActiveDreamNode replaceNode = null;
                foreach (ActiveDreamNode refNode in mDreamNodes)
                {
                    if (nodeInstance.ParentInstanceId != refNode.NodeInstance.NodeId)
                    {
                        ActiveDreamNode.EquivalentType result = node.IsNodeEquivalent(refNode);
                        if (result == ActiveDreamNode.EquivalentType.kExactMatch)
                        {
                            // replace if just a matching node.  Don't replace match of children
                            replaceNode = refNode;
                            break;
                        }
                    }
                }

                if (replaceNode != null)
                {
                    mDreamNodes.Remove(replaceNode);
                }
            }
            return false;
        }

        /// <summary>
        /// Collects first, then removes, because RemoveActiveNode edits mDreamNodes and
        /// mDisplayedDreamNodes. Promise slots are included only when asked.
        /// </summary>
        public void CancelMidlifeCrisisDreams(bool includePromised)
        {
            List<ActiveDreamNode> dreamsToRemove = new List<ActiveDreamNode>();
            foreach(ActiveDreamNode node in mDreamNodes)
            {
                if (node != null && IsMLCrisisDream(node))
                    dreamsToRemove.Add(node);
            }

            foreach (ActiveDreamNode node in mDisplayedDreamNodes)
            {
                if (node != null && IsMLCrisisDream(node))
                    dreamsToRemove.Add(node);
            }

            if(includePromised)
            {
                foreach (ActiveDreamNode node in mPromiseNodes)
                {
                    if (node != null && IsMLCrisisDream(node))
                        dreamsToRemove.Add(node);
                }
            }

            foreach (ActiveDreamNode node in dreamsToRemove)
            {
                RemoveActiveNode(node);
            }
        }

        /// <summary>
        /// Same pattern for the teen mood swing tree; the list is created only on the first match,
        /// and nothing is done when none is found.
        /// </summary>
        public void CancelTeenMoodSwingDreams(bool includePromised)
        {
            List<ActiveDreamNode> dreamsToRemove = null;
            foreach (ActiveDreamNode node in mDreamNodes)
            {
                if (node != null && IsTeenMoodSwingDream(node))
                {
                    if (dreamsToRemove == null)
                        dreamsToRemove = new List<ActiveDreamNode>();
                    dreamsToRemove.Add(node);
                }
            }

            foreach (ActiveDreamNode node in mDisplayedDreamNodes)
            {
                if (node != null && IsTeenMoodSwingDream(node))
                {
                    if (dreamsToRemove == null)
                        dreamsToRemove = new List<ActiveDreamNode>();
                    dreamsToRemove.Add(node);
                }
            }

            if (includePromised)
            {
                foreach (ActiveDreamNode node in mPromiseNodes)
                {
                    if (node != null && IsTeenMoodSwingDream(node))
                    {
                        if (dreamsToRemove == null)
                            dreamsToRemove = new List<ActiveDreamNode>();
                        dreamsToRemove.Add(node);
                    }
                }
            }

            if (dreamsToRemove == null)
                return;
            foreach (ActiveDreamNode node in dreamsToRemove)
            {
                RemoveActiveNode(node);
            }
        }

        /// <summary>
        /// Removes summer holiday dreams from candidates, shown dreams and promise slots, with no
        /// option to keep promised ones.
        /// </summary>
        public void CancelSummerHolidayDreams()
        {
            List<ActiveDreamNode> dreamsToRemove = null;
            foreach (ActiveDreamNode node in mDreamNodes)
            {
                if (node != null && IsSummerHolidayDream(node))
                {
                    if (dreamsToRemove == null)
                        dreamsToRemove = new List<ActiveDreamNode>();
                    dreamsToRemove.Add(node);
                }
            }

            foreach (ActiveDreamNode node in mDisplayedDreamNodes)
            {
                if (node != null && IsSummerHolidayDream(node))
                {
                    if (dreamsToRemove == null)
                        dreamsToRemove = new List<ActiveDreamNode>();
                    dreamsToRemove.Add(node);
                }
            }


            foreach (ActiveDreamNode node in mPromiseNodes)
            {
                if (node != null && IsSummerHolidayDream(node))
                {
                    if (dreamsToRemove == null)
                        dreamsToRemove = new List<ActiveDreamNode>();
                    dreamsToRemove.Add(node);
                }
            }

            if (dreamsToRemove == null)
                return;
            foreach (ActiveDreamNode node in dreamsToRemove)
            {
                RemoveActiveNode(node);
            }
        }

        /// <summary>
        /// Same as the summer method, for the winter holiday tree.
        /// </summary>
        public void CancelWinterHolidayDreams()
        {
            List<ActiveDreamNode> dreamsToRemove = null;
            foreach (ActiveDreamNode node in mDreamNodes)
            {
                if (node != null && IsWinterHolidayDream(node))
                {
                    if (dreamsToRemove == null)
                        dreamsToRemove = new List<ActiveDreamNode>();
                    dreamsToRemove.Add(node);
                }
            }

            foreach (ActiveDreamNode node in mDisplayedDreamNodes)
            {
                if (node != null && IsWinterHolidayDream(node))
                {
                    if (dreamsToRemove == null)
                        dreamsToRemove = new List<ActiveDreamNode>();
                    dreamsToRemove.Add(node);
                }
            }
         
            foreach (ActiveDreamNode node in mPromiseNodes)
            {
                if (node != null && IsWinterHolidayDream(node))
                {
                    if (dreamsToRemove == null)
                        dreamsToRemove = new List<ActiveDreamNode>();
                    dreamsToRemove.Add(node);
                }
            }

            if (dreamsToRemove == null)
                return;
            foreach (ActiveDreamNode node in dreamsToRemove)
            {
                RemoveActiveNode(node);
            }
        }

        /// <summary>
        /// Same as the summer method, for the spring holiday tree.
        /// </summary>
        public void CancelSpringHolidayDreams()
        {
            List<ActiveDreamNode> dreamsToRemove = null;
            foreach (ActiveDreamNode node in mDreamNodes)
            {
                if (node != null && IsSpringHolidayDream(node))
                {
                    if (dreamsToRemove == null)
                        dreamsToRemove = new List<ActiveDreamNode>();
                    dreamsToRemove.Add(node);
                }
            }

            foreach (ActiveDreamNode node in mDisplayedDreamNodes)
            {
                if (node != null && IsSpringHolidayDream(node))
                {
                    if (dreamsToRemove == null)
                        dreamsToRemove = new List<ActiveDreamNode>();
                    dreamsToRemove.Add(node);
                }
            }

            foreach (ActiveDreamNode node in mPromiseNodes)
            {
                if (node != null && IsSpringHolidayDream(node))
                {
                    if (dreamsToRemove == null)
                        dreamsToRemove = new List<ActiveDreamNode>();
                    dreamsToRemove.Add(node);
                }
            }

            if (dreamsToRemove == null)
                return;
            foreach (ActiveDreamNode node in dreamsToRemove)
            {
                RemoveActiveNode(node);
            }
        }

        /// <summary>
        /// Same as the summer method, for the fall holiday tree.
        /// </summary>
        public void CancelFallHolidayDreams()
        {
            List<ActiveDreamNode> dreamsToRemove = null;
            foreach (ActiveDreamNode node in mDreamNodes)
            {
                if (node != null && IsFallHolidayDream(node))
                {
                    if (dreamsToRemove == null)
                        dreamsToRemove = new List<ActiveDreamNode>();
                    dreamsToRemove.Add(node);
                }
            }

            foreach (ActiveDreamNode node in mDisplayedDreamNodes)
            {
                if (node != null && IsFallHolidayDream(node))
                {
                    if (dreamsToRemove == null)
                        dreamsToRemove = new List<ActiveDreamNode>();
                    dreamsToRemove.Add(node);
                }
            }

            foreach (ActiveDreamNode node in mPromiseNodes)
            {
                if (node != null && IsFallHolidayDream(node))
                {
                    if (dreamsToRemove == null)
                        dreamsToRemove = new List<ActiveDreamNode>();
                    dreamsToRemove.Add(node);
                }
            }

            if (dreamsToRemove == null)
                return;
            foreach (ActiveDreamNode node in dreamsToRemove)
            {
                RemoveActiveNode(node);
            }
        }

        /// <summary>
        /// Creates and tests nodes for the given child instances, activates those that may matter
        /// later and returns the visible candidates that earned weight. Auto-satisfied children
        /// complete at once: their own children are scored recursively and added as a new group to
        /// completedNodes, so callers must not be enumerating that dictionary.
        /// </summary>
        private List<ScoredNode> ScoreChildren(ActiveNodeBase completedNode, Dictionary<Event, List<ScoredNode> > completedNodes, bool IsAPromiseLink, List<DreamNodeInstanceBase> childrenToScore)
        {
            List<ScoredNode> scoredNodes = new List<ScoredNode>();
            // Killed nodes and empty child lists produce no candidates.
            if (completedNode.WasKilled || childrenToScore.Count <= 0)
                return scoredNodes;

            bool showChildren;
            // One-off nodes and the intro tutorial never offer follow-ups. Otherwise a roll
            // against NextDreamSelectionProbability, a percentage, decides, for example 25 gives a one-in-four
            // chance.
            if (completedNode.IsOneOffNode || IntroTutorial.IsRunning)
            {
                showChildren = false;
            }
            else
            {
                showChildren = RandomUtil.RandomChance(completedNode.GetNodeInstance().NextDreamSelectionProbability);
            }

            List<ScoredNode> childNodes = new List<ScoredNode>();
            foreach (DreamNodeInstanceBase nodeInst in childrenToScore)
            {
                // Each candidate is created with the completed node as its parent node.
                ActiveNodeBase node = nodeInst.CreateNode(Actor, completedNode, false);
                if (node != null)
                {
                    ActiveNodeBase.CheckResult result;
                    // A copy of an already active node is discarded without being tested.
                    if (IsNodeAlreadyActive(node))
                    {
                        result = ActiveNodeBase.CheckResult.kThrowAway;
                    }
                    else
                    {
                        result = node.Test();
                    }

                    #region Can't have a major dream if you are a child or a teen and have a lifetime wish.
                    ActiveDreamNode dreamNode = node as ActiveDreamNode;
                    // A sim that already has a lifetime wish cannot get a major wish from a child
                    // or teen lifetime tree.
                    if (dreamNode != null && dreamNode.IsMajorWish && IsChildAndTeenLifetimeTree(dreamNode.NodeInstance.OwnerTreeId) && Actor.SimDescription.LifetimeWish != 0u)
                    {
                        result = ActiveNodeBase.CheckResult.kThrowAway;
                    }
                    #endregion

                    ScoredNode scoredNode = new ScoredNode(result, node);
                    
                    // Promise-link children point back at the promised dream, so Update can check
                    // whether that promise broke or finished before offering their own children.
                    if (IsAPromiseLink)
                    {
                        ActiveDreamNode dreamParent = completedNode as ActiveDreamNode;
                        if (dreamParent != null)
                        {
                            node.PromiseParent = dreamParent;
                        }
                    }

                    switch (result)
                    {
                        case ActiveNodeBase.CheckResult.kBecomeActive:
                            // Weight is computed only for visible dreams whose parent completed
                            // without debug flags, when the showChildren roll passed and the
                            // current interaction does not exclude this dream; otherwise Weight
                            // stays 0.
                            if (dreamNode != null && completedNode.DebugCompleteFlags == ActiveNodeBase.DebugCompleteReasons.kNone && dreamNode.IsVisible)
                            {
                                if (showChildren)
                                {
                                    if (Actor.CurrentInteraction == null || !Actor.CurrentInteraction.ExcludedDreams.Contains((DreamNames)dreamNode.NodeInstance.PrimitiveId))
                                        scoredNode.SetTotalWeight(node.CalculateAdvertisement(completedNode, out scoredNode.AdWeight, out scoredNode.LifetimeWeight, out scoredNode.weightData));
                                }
                            }

                            // Only weighted candidates are returned for selection.
                            if (scoredNode.Weight > 0)
                                scoredNodes.Add(scoredNode);

                            // Activated when it can be offered or has children that may follow; a
                            // weightless leaf is not kept.
                            if (!node.IsNullNode && (scoredNode.Weight > 0 || scoredNode.Node.Children.Count > 0))
                            {
                                node.ActivateListener();
                                AddActiveNode(node);
                            }
                            break;
                        case ActiveNodeBase.CheckResult.kBecomeActiveButNonVisible:
                            // Hidden nodes are kept only as a path to their children.
                            if (!node.IsNullNode && !IsNodeAlreadyActive(node) && node.Children.Count > 0) //We only want to add these kind of nodes if they have children.
                            {
                                node.ActivateListener();
                                AddActiveNode(node);
                            }
                            break;
                        case ActiveNodeBase.CheckResult.kAutoSatisfy:
                            // Treated as fired: stop listening and score its children as if it had
                            // completed.
                            node.RemoveListenerFromTracker();
                            List<ScoredNode> nodes = ScoreChildren(node, completedNodes, false, node.GetNonPromiseLinkChildren());
                            completedNodes.Add(new Event(Sims3.Gameplay.EventSystem.EventTypeId.kEventNone), nodes);
                            break;
                        case ActiveNodeBase.CheckResult.kThrowAway:
                        case ActiveNodeBase.CheckResult.kNotSupported:
                            // Discarded nodes stop listening and are not kept.
                            node.RemoveListenerFromTracker();
                            break;
                    }

                    if (sSaveHistory)
                        childNodes.Add(scoredNode);
                }
            }

            // History records the completed node, the roll, its subject and every child with its
            // score.
            if (sSaveHistory)
            {
                CompletedNode history = new CompletedNode();
                history.Node = completedNode;
                history.ShowChildren = showChildren;
                history.CompletionSubject = null;
                history.WasDebugComplete = completedNode.DebugCompleteFlags != ActiveNodeBase.DebugCompleteReasons.kNone;

                ActiveDreamNode complete_dream = completedNode as ActiveDreamNode;
                if(complete_dream != null && complete_dream.NodeInstance.SubjectType != DreamNodePrimitive.InputSubjectType.None)
                {
                    history.CompletionSubject = complete_dream.Subject;
                }

                foreach (ScoredNode node in childNodes)
                    history.Children.Add(node);

                List<CompletedNode> nodes;
                // History is grouped by completion event, using a new kEventNone Event when the
                // node has none.
                if (completedNode.CompletionEvent == null || !mNodeHistory.ContainsKey(completedNode.CompletionEvent))
                {
                    Event id = (completedNode.CompletionEvent != null) ? completedNode.CompletionEvent : new Event(EventTypeId.kEventNone);
                    HistoryNode newNode = new HistoryNode(Actor);
                    nodes = newNode.nodes;
                    mNodeHistory.Add(id, newNode);
                }
                else
                {
                    nodes = mNodeHistory[completedNode.CompletionEvent].nodes;
                }

                nodes.Add(history);
            }

            return scoredNodes;
        }

        /// <summary>
        /// Registers a node in the active list and reference list, files dreams with a matching
        /// sim, pet or object subject in the subject map, then calls UpdateLink with the actor.
        /// </summary>
        private void AddActiveNode(ActiveNodeBase node)
        {
            mActiveNodes.Add(node);
            AddToReferenceList(node);

            ActiveDreamNode dreamNode = node as ActiveDreamNode;
            if (dreamNode != null)
            {
                object key = null;
                // Filed only when the subject's type equals the type the instance asks for; for
                // example an instance wanting a Sim with a Sim subject is filed under that sim's
                // description id.
                if ((dreamNode.NodeInstance.SubjectType == DreamNodePrimitive.InputSubjectType.Sim && dreamNode.Subject.mType == DreamNodePrimitive.InputSubjectType.Sim)          ||
                   (dreamNode.NodeInstance.SubjectType == DreamNodePrimitive.InputSubjectType.Pet && dreamNode.Subject.mType == DreamNodePrimitive.InputSubjectType.Pet)          ||
                   (dreamNode.NodeInstance.SubjectType == DreamNodePrimitive.InputSubjectType.SimOrPet && dreamNode.Subject.mType == DreamNodePrimitive.InputSubjectType.SimOrPet) ||
                   (dreamNode.NodeInstance.SubjectType == DreamNodePrimitive.InputSubjectType.OutOfWorldSim && dreamNode.Subject.mType == DreamNodePrimitive.InputSubjectType.OutOfWorldSim)) 
                {
                    // A boxed ulong, which the dictionary compares by value.
                    key = dreamNode.Subject.mSimDescriptionId;
                }
                else if ((dreamNode.NodeInstance.SubjectType == DreamNodePrimitive.InputSubjectType.Object && dreamNode.Subject.mType == DreamNodePrimitive.InputSubjectType.Object))
                {
                    key = dreamNode.Subject.mObject;
                }

                if (key != null)
                {
                    List<ActiveDreamNode> nodeList;
                    if(mPotentialRemovalNodes.TryGetValue(key, out nodeList))
                    {
                        nodeList.Add(dreamNode);
                    }
                    else
                    {
                        nodeList = new List<ActiveDreamNode>();
                        nodeList.Add(dreamNode);
                        mPotentialRemovalNodes.Add(key, nodeList);
                    }
                }
            }

            node.UpdateLink(mActor);
        }

        private void AddActiveNode(List<ActiveNodeBase> nodes)
        {
            foreach (ActiveNodeBase node in nodes)
                AddActiveNode(node);
        }

        public void RemoveActiveNode(ActiveNodeBase node)
        {
            RemoveActiveNode(node, true);
        }

        /// <summary>
        /// Undoes AddActiveNode: drops the node from the active list and reference list, stops its
        /// listener, hides it, breaks any promise and, when asked, unfiles it from the subject map.
        /// List.Remove on a missing node changes nothing.
        /// </summary>
        private void RemoveActiveNode(ActiveNodeBase node, bool removeFromPotentialRemovalList)
        {
            mActiveNodes.Remove(node);
            RemoveFromReferenceList(node);

            node.RemoveListenerFromTracker();
            ActiveDreamNode dreamNode = node as ActiveDreamNode;
            if (dreamNode != null)
            {
                CancelDream(dreamNode);
                BreakPromise(dreamNode);

                if (removeFromPotentialRemovalList)
                {
                    object key = null;
                    // Keyed on the subject's own type: sim, out-of-world sim, pet and sim-or-pet
                    // all use the description id.
                    if (dreamNode.Subject.mType == DreamNodePrimitive.InputSubjectType.Sim || dreamNode.Subject.mType == DreamNodePrimitive.InputSubjectType.OutOfWorldSim ||
                        dreamNode.Subject.mType == DreamNodePrimitive.InputSubjectType.Pet || dreamNode.Subject.mType == DreamNodePrimitive.InputSubjectType.SimOrPet)
                    {
                        key = dreamNode.Subject.mSimDescriptionId;
                        
                    }
                    else if (dreamNode.Subject.mType == DreamNodePrimitive.InputSubjectType.Object)
                    {
                        key = dreamNode.Subject.mObject;
                    }

                    List<ActiveDreamNode> nodeList;
                    if(key != null && mPotentialRemovalNodes.TryGetValue(key, out nodeList))
                    {
                        nodeList.Remove(dreamNode);
                        // Empty buckets are removed from the map.
                        if(nodeList.Count == 0)
                            mPotentialRemovalNodes.Remove(key);
                    }
                }
            }
        }

        /// <summary>
        /// List.Sort comparison ordering by TimeActive, highest first; values 5, 2 and 9 come out
        /// as 9, 5, 2.
        /// </summary>
        public static int SortDisplayedDreams(ActiveDreamNode a, ActiveDreamNode b)
        {
            return b.TimeActive.CompareTo(a.TimeActive);
        }

        /// <summary>
        /// Shows any of the first three sorted candidates not yet shown. Unlike Refresh it never
        /// hides dreams already shown.
        /// </summary>
        public void RefreshDisplayedDreams()
        {
            if (this == ActiveDreamsAndPromisesManager)
            {
                mDreamNodes.Sort(SortDisplayedDreams);
                int count = 0;
                foreach (ActiveDreamNode node in mDreamNodes)
                {
                    if (!mDisplayedDreamNodes.Contains(node))
                    {
                        mDisplayedDreamNodes.Add(node);
                        if (DreamsAndPromisesModel.Singleton != null)
                            DreamsAndPromisesModel.Singleton.FireAddDream(node);
                    }

                    // Shown and newly added dreams count alike, so only the first
                    // kMaxNumDisplayedDreams of the sorted list are considered.
                    count++;
                    if (count >= kMaxNumDisplayedDreams)
                        break;
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole UI state for the active sim: copies the promise slots, re-derives the
        /// shown dreams as the top three candidates and sends both in one FireRefreshAll call.
        /// </summary>
        public void Refresh()
        {
            if (this == ActiveDreamsAndPromisesManager)
            {
                // Five entries; slots that are empty or have no instance stay null.
                Sims3.UI.Hud.IDreamAndPromise[] promises = new Sims3.UI.Hud.IDreamAndPromise[kMaxNumPromisedDreams];
                for(int i = 0; i < kMaxNumPromisedDreams; i++)
                {
                    if(mPromiseNodes[i] != null && mPromiseNodes[i].NodeInstance != null)
                        promises[i] = mPromiseNodes[i];
                }

                mDisplayedDreamNodes.Clear();
                mDreamNodes.Sort(SortDisplayedDreams);
                List<Sims3.UI.Hud.IDreamAndPromise> dreams = new List<Sims3.UI.Hud.IDreamAndPromise>();
                int count = 0;
                foreach (ActiveDreamNode node in mDreamNodes)
                {
                    dreams.Add(node);
                    mDisplayedDreamNodes.Add(node);
                    count++;
                    if (count >= kMaxNumDisplayedDreams)
                        break;
                }

                if (DreamsAndPromisesModel.Singleton != null)
                {
                    DreamsAndPromisesModel.Singleton.FireRefreshAll(promises, dreams, true);
                }
            }
        }

        /// <summary>
        /// Hides a dream by removing it from the shown and candidate lists; the UI is told only
        /// when it had been shown and this is the active sim. The node itself stays active.
        /// </summary>
        public void CancelDream(ActiveDreamNode node)
        {
            if(mDisplayedDreamNodes.Remove(node))
            {
                if (this == ActiveDreamsAndPromisesManager && DreamsAndPromisesModel.Singleton != null)
                    DreamsAndPromisesModel.Singleton.FireRemoveDream(node);
            }
            mDreamNodes.Remove(node);
        }

        /// <summary>
        /// Moves a dream into a promise slot and scores its promise-link children. Returns true
        /// whenever the promise count is below five, even if no regular slot was free; returns
        /// false only when full.
        /// </summary>
        public bool PromiseDream(ActiveDreamNode node, bool firePromiseCallback)
        {
            if(firePromiseCallback && !mDisplayedDreamNodes.Contains(node))
                mShouldRefreshOnUpdate = true;//When promising a dream in the sim info panel the mDisplayedDreamNodes don't contain that wish, thus the update will actually update the UI that we want to happen later.

            // NumPromisedDreams counts slot 0 according to whether the sim has an unfinished
            // lifetime wish.
            if (NumPromisedDreams() < kMaxNumPromisedDreams)
            {
                // Major wishes overwrite slot 0; other dreams take the first empty slot from 1 to
                // 4.
                if(AddDisplayedPromiseNode(node))
                {
                    mDreamNodes.Remove(node);
                    mDisplayedDreamNodes.Remove(node);
                    if (this == ActiveDreamsAndPromisesManager)
                    {
                        if(firePromiseCallback && DreamsAndPromisesModel.Singleton != null)
                            DreamsAndPromisesModel.Singleton.FirePromiseDream(node);
                    }
                    node.PromiseDream();
                    // Broadcasts the promise to event listeners.
                    EventTracker.SendEvent(new DreamEvent(EventTypeId.kPromisedDreamCompleted, node, false));

                    List<DreamNodeInstanceBase> children = node.GetPromiseLinkChildren(); //This can't be combined with the SelectDreams call below otherwise if 1 node is already active and the second isn't then nothing gets selected. 
                    if (children.Count > 0)
                    {
                        Dictionary<Event, List<ScoredNode>> completedNodes = new Dictionary<Event, List<ScoredNode>>();
                        List<ScoredNode> scoredNodes = new List<ScoredNode>();
                        completedNodes.Add(new Event(Sims3.Gameplay.EventSystem.EventTypeId.kEventNone), scoredNodes);
                        // IsAPromiseLink true sets each child's PromiseParent to this dream; the
                        // children form one group of their own.
                        List<ScoredNode> childNodes = ScoreChildren(node, completedNodes, true, children);
                        scoredNodes.AddRange(childNodes);

                        bool dreamsChanged = SelectDreamsToDisplay(completedNodes);
                        if (dreamsChanged)
                            RefreshDisplayedDreams();
                    }

                    // The tutorial is told which primitive was promised.
                    IntroTutorial.DreamPromised(node.NodeInstance.PrimitiveId);

                    if (IsMLCrisisDream(node))
                        MidlifeCrisisManager.UpdateCrisisType(mActor.SimDescription);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// The node's promise is broken and its slot cleared; the crisis type is recomputed only
        /// when a slot was freed for a crisis dream. The UI break notice is sent for any node
        /// passed in, slotted or not.
        /// </summary>
        public void BreakPromise(ActiveDreamNode node)
        {
            node.BreakPromise();
            if (RemoveDisplayedPromiseNode(node) && IsMLCrisisDream(node))
                MidlifeCrisisManager.UpdateCrisisType(mActor.SimDescription);
            if (this == ActiveDreamsAndPromisesManager && DreamsAndPromisesModel.Singleton != null)
                DreamsAndPromisesModel.Singleton.FireBreakPromise(node);
        }

        /// <summary>
        /// Careers named by the listed primitive in promised and shown dreams; each dream adds its
        /// career, so a career can appear more than once.
        /// </summary>
        public List<OccupationNames> GetCareerDreams()
        {
            List<OccupationNames> careers = new List<OccupationNames>();
            foreach (ActiveDreamNode node in mPromiseNodes)
            {
                //3772114438 == "Get hired for $p"
                if (node != null && node.NodeInstance.PrimitiveId == 3772114438 && node.Subject.mType == DreamNodePrimitive.InputSubjectType.Career)
                {
                    OccupationNames careerName = (OccupationNames)(node.Subject.EnumValue);
                    careers.Add(careerName);
                }
            }

            foreach (ActiveDreamNode node in mDisplayedDreamNodes)
            {
                if (node.NodeInstance.PrimitiveId == 3772114438 && node.Subject.mType == DreamNodePrimitive.InputSubjectType.Career)
                {
                    OccupationNames careerName = (OccupationNames)(node.Subject.EnumValue);
                    careers.Add(careerName);
                }
            }

            return careers;
        }

        /// <summary>
        /// With includeNonVisibleNodes true, searches every active dream node; otherwise only
        /// promise slots and shown dreams.
        /// </summary>
        public bool SimHasDream(DreamNames dreamId, bool includeNonVisibleNodes)
        {
            if (includeNonVisibleNodes)
            {
                foreach (ActiveNodeBase node in mActiveNodes)
                {
                    ActiveDreamNode dreamNode = node as ActiveDreamNode;
                    if (dreamNode != null && dreamNode.NodeInstance.PrimitiveId == (uint)dreamId)
                        return true;
                }
            }
            else
            {
                foreach (ActiveDreamNode node in mPromiseNodes)
                {
                    if (node != null && node.NodeInstance.PrimitiveId == (uint)dreamId)
                        return true;
                }

                foreach (ActiveDreamNode node in mDisplayedDreamNodes)
                {
                    if (node.NodeInstance.PrimitiveId == (uint)dreamId)
                        return true;
                }
            }


            return false;
        }

        /// <summary>
        /// Matches the primitive and compares the subject object by reference.
        /// </summary>
        public bool ObjectSatisfiesADream(GameObject obj, DreamNames dreamId, bool includeNonVisibleDreams)
        {
            if (includeNonVisibleDreams)
            {
                foreach (ActiveNodeBase node in mActiveNodes)
                {
                    if (node.GetNodeInstance().PrimitiveId == (uint)dreamId && node.Subject.mObject == obj)
                        return true;
                }
            }
            else
            {
                foreach (ActiveNodeBase node in mDisplayedDreamNodes)
                {
                    if (node.GetNodeInstance().PrimitiveId == (uint)dreamId && node.Subject.mObject == obj)
                        return true;
                }

                foreach (ActiveNodeBase node in mPromiseNodes)
                {
                    if (node != null && node.GetNodeInstance().PrimitiveId == (uint)dreamId && node.Subject.mObject == obj)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Any node whose subject object is obj, whatever its primitive.
        /// </summary>
        public bool ObjectSatisfiesAnyDream(GameObject obj, bool includeNonVisibleDreams)
        {
            if (includeNonVisibleDreams)
            {
                foreach (ActiveNodeBase node in mActiveNodes)
                {
                    if (node.Subject.mObject == obj)
                        return true;
                }
            }
            else
            {
                foreach (ActiveNodeBase node in mDisplayedDreamNodes)
                {
                    if (node.Subject.mObject == obj)
                        return true;
                }

                foreach (ActiveNodeBase node in mPromiseNodes)
                {
                    if (node != null && node.Subject.mObject == obj)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Collects subject objects of matching dreams that are not one-off, skipping nodes with no
        /// object; an object can appear more than once.
        /// </summary>
        public List<GameObject> GetSubjectsOfDream(DreamNames dreamId, bool includeNonVisibleDreams)
        {
            List<GameObject> objects = new List<GameObject>();

            if (includeNonVisibleDreams)
            {
                foreach (ActiveNodeBase node in mActiveNodes)
                {
                    DreamNodeInstanceBase instance = node.GetNodeInstance();
                    if (instance != null && !node.IsOneOffNode && instance.PrimitiveId == (uint)dreamId)
                    {
                        GameObject obj = node.Subject.mObject;
                        if (obj != null)
                            objects.Add(obj);
                    }
                }
            }
            else
            {
                foreach (ActiveNodeBase node in mDisplayedDreamNodes)
                {
                    DreamNodeInstanceBase instance = node.GetNodeInstance();
                    if (instance != null && !node.IsOneOffNode && instance.PrimitiveId == (uint)dreamId)
                    {
                        GameObject obj = node.Subject.mObject;
                        if (obj != null)
                            objects.Add(obj);
                    }
                }

                foreach (ActiveNodeBase node in mPromiseNodes)
                {
                    if (node != null && !node.IsOneOffNode)
                    {
                        DreamNodeInstanceBase instance = node.GetNodeInstance();
                        if (instance != null && instance.PrimitiveId == (uint)dreamId)
                        {
                            GameObject obj = node.Subject.mObject;
                            if (obj != null)
                                objects.Add(obj);
                        }
                    }
                }
            }

            return objects;
        }

        /// <summary>
        /// Searches only the promise slots, the lifetime slot included.
        /// </summary>
        public bool IsDreamPromised(DreamNames dreamId)
        {
            foreach (ActiveDreamNode node in mPromiseNodes)
            {
                if (node != null && node.NodeInstance.PrimitiveId == (uint)dreamId)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the array itself, so writes through it change the slots directly.
        /// </summary>
        public ActiveDreamNode[] GetPromisedNodes()
        {
            return mPromiseNodes;
        }
#endregion

        /// <summary>
        /// The order matters: tree parsing looks up primitives, major wishes need trees, linked
        /// wishes need major wishes, equivalent nodes need primitives, and the store merge needs
        /// the maps built by ParseMiscData. The hot-install handler is attached last.
        /// </summary>
        public static void ParseDreamsAndPromises()
        {
            if(CommandLine.FindSwitch("SaveDnPHistory") != null)
            {
                sSaveHistory = true;
            }

            if (CommandLine.FindSwitch("AssertOnRetestingDnPNodes") != null)
            {
                sAssertWhenRetestingRemovesNodes = true;
            }

            ParseNodePrimitives();
            ParseDreamTrees();
            SetupMajorDreams();
            ParseLinkedWishes();
            ParseDefaultIcons();
            ParseMiscData();
            MergeEquivalentNodesWithStore();

            UIManager.NewHotInstallStoreDreamAndPromisesData += LoadHotInstallNewlyAddedDnpData;
        }

        /// <summary>
        /// Handles content installed while running. Store primitives are always re-read, with a
        /// newer version replacing an older one, and merged into the equivalence maps; then only
        /// tree resources among the keys are parsed and added, and the caches are rewritten.
        /// </summary>
        public static void LoadHotInstallNewlyAddedDnpData(ResourceKey[] keys)
        {
            //---------Start must always reload these---------------
            ResourceKey dnpNodesKey = new ResourceKey(ResourceUtils.HashString64("DreamsAndPromisesNodes_store"), 0xBC7CE2BF, ResourceUtils.kStoreGroupId);
            XmlDbData storeDnpNodeData = XmlDbData.ReadData(dnpNodesKey, false);
            if (storeDnpNodeData != null)
            {
                List<DreamNodePrimitive> listToAddTo = new List<DreamNodePrimitive>();
                // Seeds the cache list with every loaded primitive so the saved cache stays
                // complete.
                foreach (KeyValuePair<uint, DreamNodePrimitive> pair in sNodePrimitves)
                {
                    listToAddTo.Add(pair.Value);
                }
                
                ParseNodePrimitivesFromXmlDbData(storeDnpNodeData, ref listToAddTo, true);

                if (CacheManager.IsCachingEnabled)
                {
                    CacheManager.SaveTuningData(sCachedPrimitivesKey, listToAddTo);
                }

                MergeEquivalentNodesWithStore();
            }
            //---------End must always reload these-------------

            List<DreamTree> cacheToAddAdded = new List<DreamTree>();
            foreach (KeyValuePair<ulong, DreamTree> pair in sDreamTrees)
            {
                cacheToAddAdded.Add(pair.Value);
            }

            Dictionary<string, XmlElement> treeDefaults = ParseDefaults();

            bool someKeyWasTreeKey = false;
            foreach (ResourceKey key in keys)
            {
                // Only keys with the tree type id that ParseDreamTrees also searches for are
                // parsed; sDreamTrees.Add throws if a tree id is already loaded.
                if (key.TypeId == 0x0604ABDA)
                {
                    ParseDreamTreeByKey(key, treeDefaults, ref cacheToAddAdded);
                    someKeyWasTreeKey = true;
                }
            }

            // The tree cache is rewritten only when at least one tree key was present.
            if (CacheManager.IsCachingEnabled)
            {
                if (someKeyWasTreeKey)
                {
                    CacheManager.SaveTuningData(sCachedTreesKey, cacheToAddAdded);
                }
            }
        }

        /// <summary>
        /// Reads the MiscDnPData tables; when the data is missing the maps keep their current
        /// contents.
        /// </summary>
        private static void ParseMiscData()
        {
            XmlDbData nodeData = XmlDbData.ReadData("MiscDnPData");
            if (nodeData != null)
            {
                ParseEquivalentNodes(nodeData);
                ParseSpecialValidityNodes(nodeData);
            }
        }

        /// <summary>
        /// Fills two sets of primitive ids from one table; Dictionary.Add throws if a primitive
        /// repeats with the same flag set.
        /// </summary>
        private static void ParseSpecialValidityNodes(XmlDbData xmlData)
        {
            XmlDbTable specialInstancesTable = xmlData.Tables["SpecialValidityNodes"];
            if (specialInstancesTable != null)
            {
                sValidAfterDeathNodes = new Dictionary<uint, bool>();
                sValidWhileInBoardingSchool = new Dictionary<uint, bool>();
                foreach (XmlDbRow row in specialInstancesTable.Rows)
                {
                    uint node = row.GetUInt("Primitives");
                    if(row.GetBool("IsValidAfterDeath") == true)
                    {
                        sValidAfterDeathNodes.Add(node, true);
                    }

                    if(row.GetBool("IsValidInBoardingSchool") == true)
                    {
                        sValidWhileInBoardingSchool.Add(node, true);
                    }
                }
            }
        }

        /// <summary>
        /// Folds primitives that carry a group name into the equivalence maps. A new group gets its
        /// own list, and a primitive already mapped elsewhere is moved out of its old list; a known
        /// group gains the primitive if missing. For example, primitive 7 in new group G while 7
        /// maps to [3, 7] leaves [3] and maps both 7 and G to [7].
        /// </summary>
        private static void MergeEquivalentNodesWithStore()
        {
            if (sEquivalentNodeMap == null || sEquivalentNodeMapByGroup == null)
                return;
            foreach (KeyValuePair<uint, DreamNodePrimitive> pair in sNodePrimitves)
            {
                DreamNodePrimitive prim = pair.Value;
                string groupName = prim.GroupName;
                // Rows read without store data get an empty group name, so they never take part.
                if (!string.IsNullOrEmpty(groupName))
                {
                    uint primitiveId = prim.Id;

                    if (!sEquivalentNodeMapByGroup.ContainsKey(groupName))
                    {
                        List<uint> nodeList = new List<uint>();
                        nodeList.Add(primitiveId);
                        // The primitive leaves its old shared list before being remapped.
                        if (sEquivalentNodeMap.ContainsKey(primitiveId))
                        {
                            sEquivalentNodeMap[primitiveId].Remove(primitiveId);
                            sEquivalentNodeMap[primitiveId] = nodeList;
                        }
                        else
                        {
                            sEquivalentNodeMap.Add(primitiveId, nodeList);
                        }
                        sEquivalentNodeMapByGroup.Add(groupName, nodeList);
                    }
                    else if (!sEquivalentNodeMapByGroup[groupName].Contains(primitiveId))
                    {
                        sEquivalentNodeMapByGroup[groupName].Add(primitiveId);
                        if (!sEquivalentNodeMap.ContainsKey(primitiveId))
                        {
                            sEquivalentNodeMap.Add(primitiveId, sEquivalentNodeMapByGroup[groupName]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rows come in runs: a row with a GroupName starts a new list and following rows without
        /// one join it. Every member of a run maps to the same List instance, so looking up any
        /// member yields the whole group. Unknown primitives are skipped, and the first row must
        /// name a group, since until then there is no list to join.
        /// </summary>
        private static void ParseEquivalentNodes(XmlDbData csvData)
        {
            XmlDbTable equivalentNodesTable = csvData.Tables["EquivalentNodes"];
            if (equivalentNodesTable != null)
            {
                sEquivalentNodeMap = new Dictionary<uint, List<uint> >();
                sEquivalentNodeMapByGroup = new Dictionary<string, List<uint> >();

                string groupName = null;
                List<uint> nodeList = null;
                foreach (XmlDbRow row in equivalentNodesTable.Rows)
                {
                    string tempGroupName = row.GetString("GroupName");
                    // A blank group name continues the current run.
                    if (!string.IsNullOrEmpty(tempGroupName))
                    {
                        groupName = tempGroupName;
                        nodeList = new List<uint>();
                    }

                    uint primitive = row.GetUInt("Primitives");
                    if (sNodePrimitves.ContainsKey(primitive))
                    {
                        nodeList.Add(primitive);
                        // Dictionary.Add throws if a primitive is listed twice.
                        sEquivalentNodeMap.Add(primitive, nodeList);
                        // The group is registered by the first known primitive of its run; a run
                        // with no known primitives registers nothing.
                        if(!sEquivalentNodeMapByGroup.ContainsKey(groupName))
                        {
                            sEquivalentNodeMapByGroup.Add(groupName, nodeList);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Default primary icon per subject type, filled by ParseDefaultIcons.
        /// </summary>
        public static Dictionary<DreamNodePrimitive.InputSubjectType, string> sDefaultPrimaryIcons = new Dictionary<DreamNodePrimitive.InputSubjectType,string>();
        /// <summary>
        /// Default secondary icon per number, filled by ParseDefaultIcons.
        /// </summary>
        public static Dictionary<int, string> sDefaultSecondaryIcons = new Dictionary<int,string>();
        /// <summary>
        /// Largest NumberValue read; it starts at int.MinValue and stays there when the table has
        /// no rows.
        /// </summary>
        public static int sManySecondaryIconKey = int.MinValue;
        /// <summary>
        /// Primitive id to the shared list of primitives equivalent to it.
        /// </summary>
        public static Dictionary<uint, List<uint> > sEquivalentNodeMap = new Dictionary<uint, List<uint> >();
        /// <summary>
        /// Group name to the same shared lists as sEquivalentNodeMap.
        /// </summary>
        public static Dictionary<string, List<uint> > sEquivalentNodeMapByGroup = new Dictionary<string, List<uint> >();
        /// <summary>
        /// Primitives marked valid after their subject's death; every value is true.
        /// </summary>
        public static Dictionary<uint, bool> sValidAfterDeathNodes = new Dictionary<uint, bool>();
        public static Dictionary<uint, bool> sValidWhileInBoardingSchool = new Dictionary<uint, bool>();

        /// <summary>
        /// Reads both icon tables from DnPDefaultIcons. Rows with an unparsable subject type are
        /// skipped, and Add throws on a repeated subject type or number.
        /// </summary>
        public static void ParseDefaultIcons()
        {
            sDefaultPrimaryIcons = new Dictionary<DreamNodePrimitive.InputSubjectType, string>();

            //Primary dynamic icons.
            XmlDbData nodeData = XmlDbData.ReadData("DnPDefaultIcons");
            XmlDbTable primaryIconTable = nodeData.Tables["PrimaryDynamicIcons"];

            foreach (XmlDbRow row in primaryIconTable.Rows)
            {
                string subjectTypeString = row.GetString("SubjectType");

                DreamNodePrimitive.InputSubjectType subject;
                if (!ParserFunctions.TryParseEnum<DreamNodePrimitive.InputSubjectType>(subjectTypeString, out subject, DreamNodePrimitive.InputSubjectType.None))
                    continue;

                string newIcon = row.GetString("IconName");

                sDefaultPrimaryIcons.Add(subject, newIcon);
            }

            //Secondary dynamic icons.
            sDefaultSecondaryIcons = new Dictionary<int, string>();
            XmlDbTable secondaryIconTable = nodeData.Tables["SecondaryDynamicIcons"];

            foreach (XmlDbRow row in secondaryIconTable.Rows)
            {
                // A row without a number is keyed by int.MinValue.
                int keyNumber = row.GetInt("NumberValue", int.MinValue);
                if (keyNumber > sManySecondaryIconKey)
                    sManySecondaryIconKey = keyNumber;

                string newIcon = row.GetString("IconName");
                
                sDefaultSecondaryIcons.Add(keyNumber, newIcon);
            }
        }

        /// <summary>
        /// Parses one tree resource: header fields, then its instance nodes in two passes. Returns
        /// false without registering the tree when its required product is not installed; otherwise
        /// the tree is added to sDreamTrees and the cache list.
        /// </summary>
        private static bool ParseDreamTreeByKey(ResourceKey key, Dictionary<string, XmlElement> instanceDefults, ref List<DreamTree> cacheTrees)
        {
            XmlDocument doc = new XmlDocument();
            doc = Simulator.LoadFromResourceKey(key);

            string name = "Tree was not saved with a name";
            XmlElement element = doc["DreamTree"]["Name"];
            if (element != null)
                name = element.InnerText;

            uint hash = 0;
            element = doc["DreamTree"]["TreeHash"];
            // uint.Parse throws on a malformed hash.
            if(element != null)
                hash = uint.Parse(element.InnerText);

            ProductVersion version = ProductVersion.Unknown;
            element = doc["DreamTree"]["RequiredProductVersions"];
            if (element != null)
                ParserFunctions.TryParseEnum<ProductVersion>(element.InnerText, out version, ProductVersion.Unknown);

            element = doc["DreamTree"]["SpeciesAvailablilty"];
            CASAGSAvailabilityFlags availability = CASAGSAvailabilityFlags.None;
            // Space-separated species names OR'd into flags; for example "Human Dog" sets
            // ChildAdult_All and Dog_All, and unknown names add nothing.
            if (element != null)
            {
                string[] strippedList = element.InnerText.Split(' ');
                foreach (string specie in strippedList)
                {
                    switch (specie)
                    {
                        case "Human":
                            availability |= CASAGSAvailabilityFlags.ChildAdult_All;
                            break;
                        case "Horse":
                            availability |= CASAGSAvailabilityFlags.Horse_All;
                            break;
                        case "Cat":
                            availability |= CASAGSAvailabilityFlags.Cat_All;
                            break;
                        case "Dog":
                            availability |= CASAGSAvailabilityFlags.Dog_All;
                            break;
                        case "LittleDog":
                            availability |= CASAGSAvailabilityFlags.LittleDog_All;
                            break;
                    }
                }
            }

            // Checked before registration, so an uninstalled tree leaves no trace.
            if (!GameUtils.IsInstalled(version))
                return false;

            //These next two are ignored during loading. If this is set and it is a robot sim, the tree will not be initiated, or fixed up when a load occurs.
            bool startWithRobot = false;
            element = doc["DreamTree"]["AvailableToRobot"];
            if (element != null)
                startWithRobot = bool.Parse(element.InnerText);

            DreamTree newTree = new DreamTree(key.InstanceId, name, hash, version, availability, startWithRobot);
            sDreamTrees.Add(newTree.Id, newTree);
            cacheTrees.Add(newTree);

            XmlNodeList nodeElements = doc.GetElementsByTagName("InstanceNode");
            Dictionary<string, XmlElement> treeAttributes = new Dictionary<string, XmlElement>();

            // First pass: gather each node's child elements by name and build its instance; nodes
            // with an unknown primitive return null and are left out.
            foreach (XmlNode node in nodeElements)
            {
                treeAttributes.Clear();
                foreach (XmlNode child in node.ChildNodes)
                {
                    if (child.NodeType == XmlNodeType.Element)
                    {
                        // A repeated element name keeps the last one.
                        treeAttributes[child.Name] = (XmlElement) child;
                    }
                }

                DreamNodeInstanceBase newInstance = ParseNodeInstance(treeAttributes, instanceDefults, newTree.Id, newTree.Name, false);
                if(newInstance != null)
                    newTree.AddNode(newInstance);
            }

            // Second pass links parents once every instance exists, so a child may precede its
            // parent in the file. Non-root nodes whose parent is missing or uint.MaxValue stay
            // unlinked; the root gets parent 0 and becomes the tree root.
            foreach (XmlNode node in nodeElements)
            {
                uint id = uint.Parse(node["Id"].InnerText);
                DreamNodeInstanceBase instance = newTree.GetNode(id);
                if (instance != null)
                {
                    if (!instance.IsRootNode)
                    {
                        uint parentId = uint.Parse(node["ParentId"].InnerText);
                        if (parentId != uint.MaxValue)
                        {
                            DreamNodeInstanceBase parentInstance = newTree.GetNode(parentId);
                            if (parentInstance != null)
                            {
                                parentInstance.AddChild(instance);
                                instance.SetParent(parentId);
                            }
                        }
                    }
                    else
                    {
                        instance.SetParent(0);
                        newTree.SetRoot(instance.NodeId);
                    }
                }
            }
            // Runs only after every parent link is in place.
            newTree.SetupStartTree();
            return true;
        }

        /// <summary>
        /// Builds the default instance first, then takes trees from the cache or, failing that,
        /// parses every tree resource and saves the result to the cache.
        /// </summary>
        private static void ParseDreamTrees()
        {
            Dictionary<string, XmlElement> instanceDefults = ParseDefaults();
            SetupDefaultNodeInstance(instanceDefults);
            // A cache hit skips parsing; LoadCachedTrees adds to the existing dictionary.
            if (CacheManager.IsCachingEnabled && LoadCachedTrees())
            {
                return; //Don't need to continue if the cache works.
            }
            
            sDreamTrees = new Dictionary<ulong, DreamTree>();
            List<DreamTree> cacheTrees = new List<DreamTree>();

            // Every resource of this type id is parsed as a tree.
            KeySearch treeSearch = new KeySearch(0x0604ABDA);
            
            uint[] trees = new uint[2];
            foreach (ResourceKey key in treeSearch)
            {
                trees[0]++;
                if (ParseDreamTreeByKey(key, instanceDefults, ref cacheTrees))
                    trees[1]++;
            }

            if (CacheManager.IsCachingEnabled)
            {
                CacheManager.SaveTuningData(sCachedTreesKey, cacheTrees);
            }
        }

        /// <summary>
        /// Major wishes are the direct children of each feeder tree's root that are
        /// DreamNodeInstance with an installed product; Add throws if two feeder roots share a wish
        /// primitive.
        /// </summary>
        private static void SetupMajorDreams()
        {
            sMajorWishes = new Dictionary<uint, DreamNodeInstance>();
            sCasFeederTrees = new List<DreamTree>();
            foreach (ulong id in kCasFeederTreeIds)
            {
                DreamTree tree;
                if(sDreamTrees.TryGetValue(id, out tree))
                {
                    sCasFeederTrees.Add(tree);
                    foreach (DreamNodeInstanceBase instance in tree.Root.Children)
                    {
                        if (instance is DreamNodeInstance && GameUtils.IsInstalled(instance.Primitive.RequiredProductVersions))
                            sMajorWishes.Add(instance.PrimitiveId, instance as DreamNodeInstance);
                    }
                }
            }
        }

        private static bool sSaveHistory = false;

        /// <summary>
        /// Returns false when the cache holds no tree list; Add throws on repeated tree ids.
        /// </summary>
        private static bool LoadCachedTrees()
        {
            object cachedData = CacheManager.LoadTuningData(sCachedTreesKey);
            List<DreamTree> cacheTrees = cachedData as List<DreamTree>;
            if (cacheTrees != null)
            {
                foreach (DreamTree tree in cacheTrees)
                    sDreamTrees.Add(tree.Id, tree);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds one instance from a node's elements, using the defaults for any element the node
        /// lacks; each key must exist in one of them, since .InnerText is read directly. Timer
        /// prototypes give a TimerNodeInstance, unknown prototypes null, and others a
        /// DreamNodeInstance or SocialNodeInstance.
        /// </summary>
        private static DreamNodeInstanceBase ParseNodeInstance(Dictionary<string, XmlElement> nodeElements, Dictionary<string, XmlElement> instanceDefults, ulong treeId, string treeName, bool parsingDefault)
        {
            uint id, prototypeId;
            // The default instance has no Id or PrototypeId elements, so fixed values are used
            // instead.
            if(parsingDefault)
            {
                id = 0xDEADBEEF;
                prototypeId = 0;
            }
            else
            {
                id = uint.Parse(nodeElements["Id"].InnerText);
                prototypeId = uint.Parse(nodeElements["PrototypeId"].InnerText);
            }

            float nextDreamSelectionProb = float.Parse(GetElement("NextDreamSelectionProbability", nodeElements, instanceDefults).InnerText);
            bool inPromisedTree = bool.Parse(GetElement("PromiseConnection", nodeElements, instanceDefults).InnerText);
            bool isRoot = bool.Parse(GetElement("IsRoot", nodeElements, instanceDefults).InnerText);

            // Timer instances read only the timer fields and need no primitive.
            if (prototypeId == kTimerPrimitiveId)
            {
                bool satisfyOnStart = bool.Parse(GetElement("SatisfyOnStart", nodeElements, instanceDefults).InnerText);
                int numberSatisfies = int.Parse(GetElement("NumberSatisfies", nodeElements, instanceDefults).InnerText);
                float timeBetweenSatisfies = float.Parse(GetElement("TimeBetweenSatisfies", nodeElements, instanceDefults).InnerText);
                SimClock.ConvertToTicks(timeBetweenSatisfies, TimeUnit.Hours);

                TimerNodeInstance timerInst = new TimerNodeInstance(id, treeId, inPromisedTree, satisfyOnStart, numberSatisfies, timeBetweenSatisfies, nextDreamSelectionProb, isRoot);
                return timerInst;
            }
            else
            {
                DreamNodePrimitive prim = null;

                // The default parse has no primitive to look up.
                if (!parsingDefault && !sNodePrimitves.TryGetValue(prototypeId, out prim))
                    return null;

                DreamNodeInstance.ConstructorData data = new DreamNodeInstance.ConstructorData();
                data.ownerTree = treeId;
                data.id = id;
                data.primitiveId = prototypeId;
                data.visible = bool.Parse(GetElement("DreamVisible", nodeElements, instanceDefults).InnerText);
                data.repeatable = bool.Parse(GetElement("Repeatable", nodeElements, instanceDefults).InnerText);
                data.promiseLink = inPromisedTree;

                // Each true ZeroCheck element adds its exclusion flag; AgeZeroCheck and
                // MoodZeroCheck true give kAgeZeroCheckExcluded | kMoodZeroCheckExcluded.
                data.zeroCheckExclusionFlags = DreamNodeInstance.ZeroCheckExclusionFlags.None;
                if(bool.Parse(GetElement("AgeZeroCheck", nodeElements, instanceDefults).InnerText))
                {
                    data.zeroCheckExclusionFlags |= DreamNodeInstance.ZeroCheckExclusionFlags.kAgeZeroCheckExcluded;
                }
                if (bool.Parse(GetElement("RelationshipZeroCheck", nodeElements, instanceDefults).InnerText))
                {
                    data.zeroCheckExclusionFlags |= DreamNodeInstance.ZeroCheckExclusionFlags.kRelationshipZeroCheckExcluded;
                }
                if (bool.Parse(GetElement("MoodZeroCheck", nodeElements, instanceDefults).InnerText))
                {
                    data.zeroCheckExclusionFlags |= DreamNodeInstance.ZeroCheckExclusionFlags.kMoodZeroCheckExcluded;
                }
                if (bool.Parse(GetElement("SkillsZeroCheck", nodeElements, instanceDefults).InnerText))
                {
                    data.zeroCheckExclusionFlags |= DreamNodeInstance.ZeroCheckExclusionFlags.kSkillsZeroCheckExcluded;
                }
                if (bool.Parse(GetElement("CareersZeroCheck", nodeElements, instanceDefults).InnerText))
                {
                    data.zeroCheckExclusionFlags |= DreamNodeInstance.ZeroCheckExclusionFlags.kCareersZeroCheckExcluded;
                }
                if (bool.Parse(GetElement("TraitsZeroCheck", nodeElements, instanceDefults).InnerText))
                {
                    data.zeroCheckExclusionFlags |= DreamNodeInstance.ZeroCheckExclusionFlags.kTraitsZeroCheckExcluded;
                }

                data.ageWeight = float.Parse(GetElement("AgeWeight", nodeElements, instanceDefults).InnerText);
                data.traitsWeight = float.Parse(GetElement("TraitsWeight", nodeElements, instanceDefults).InnerText);
                data.relationshipWeight = float.Parse(GetElement("RelationshipWeight", nodeElements, instanceDefults).InnerText);
                data.moodWeight = float.Parse(GetElement("MoodWeight", nodeElements, instanceDefults).InnerText);
                data.careersWeight = float.Parse(GetElement("CareersWeight", nodeElements, instanceDefults).InnerText);
                data.skillsWeight = float.Parse(GetElement("SkillsWeight", nodeElements, instanceDefults).InnerText);

                XmlNodeList ages = GetElement("AgeGroups", nodeElements, instanceDefults).ChildNodes;
                data.ageFlags = CASAgeGenderFlags.None;

                // Age names are OR'd together; an unparsable name contributes None.
                foreach(XmlNode ageNode in ages)
                {
                    string age = ageNode.InnerText;
                    CASAgeGenderFlags ageFlags = CASAgeGenderFlags.None;
                    ParserFunctions.TryParseEnum(age, out ageFlags, CASAgeGenderFlags.None);
                    data.ageFlags |= ageFlags;
                }

                DreamNodeInstance.TraitInfo trait;
                XmlNodeList traits = GetElement("Traits", nodeElements, instanceDefults).ChildNodes;
                data.traits = new List<DreamNodeInstance.TraitInfo>();
                // Each Traits child needs Trait, Excluded and Required elements; an unknown trait
                // name becomes TraitNames.Unknown.
                foreach (XmlNode traitNode in traits)
                {
                    string trate = traitNode["Trait"].InnerText;
                    ParserFunctions.TryParseEnum<TraitNames>(trate, out trait.Trait, TraitNames.Unknown);
                    trait.Excluded = bool.Parse(traitNode["Excluded"].InnerText);
                    trait.Required = bool.Parse(traitNode["Required"].InnerText);
                    data.traits.Add(trait);
                }

                data.minTraitsReqired = uint.Parse(GetElement("MinTraitsMatch", nodeElements, instanceDefults).InnerText);

                data.inheritSkill = bool.Parse(GetElement("InheritSkill", nodeElements, instanceDefults).InnerText);
                XmlNodeList skills = GetElement("Skills", nodeElements, instanceDefults).ChildNodes;
                data.skills = new List<SkillNames>();
                foreach (XmlNode skillNode in skills)
                {
                    string skill = skillNode.InnerText;
                    SkillNames skillName;
                    ParserFunctions.TryParseEnum<SkillNames>(skill, out skillName, SkillNames.None);
                    data.skills.Add(skillName);
                }

                data.minSkill = int.Parse(GetElement("MinSkills", nodeElements, instanceDefults).InnerText);
                data.maxSkill = int.Parse(GetElement("MaxSkills", nodeElements, instanceDefults).InnerText);

                data.inheritCareer = bool.Parse(GetElement("InheritCareer", nodeElements, instanceDefults).InnerText);
                XmlNodeList careers = GetElement("Careers", nodeElements, instanceDefults).ChildNodes;
                data.careers = new List<OccupationNames>();
                foreach (XmlNode careerNode in careers)
                {
                    string career = careerNode.InnerText;
                    OccupationNames careerName;
                    ParserFunctions.TryParseEnum<OccupationNames>(career, out careerName, OccupationNames.Undefined);
                    data.careers.Add(careerName);
                }

                data.minCareer = int.Parse(GetElement("MinCareers", nodeElements, instanceDefults).InnerText);
                data.maxCareer = int.Parse(GetElement("MaxCareers", nodeElements, instanceDefults).InnerText);

                XmlNodeList moods = GetElement("MoodFlavors", nodeElements, instanceDefults).ChildNodes;
                data.moodFlavors = new List<MoodFlavor>();
                foreach (XmlNode moodNode in moods)
                {
                    string mood = moodNode.InnerText;
                    MoodFlavor Mood;
                    ParserFunctions.TryParseEnum<MoodFlavor>(mood, out Mood, MoodFlavor.Angry);
                    data.moodFlavors.Add(Mood);
                }

                data.minMood = int.Parse(GetElement("MinMood", nodeElements, instanceDefults).InnerText);
                data.maxMood = int.Parse(GetElement("MaxMood", nodeElements, instanceDefults).InnerText);

                XmlNodeList relationships = GetElement("Relationships", nodeElements, instanceDefults).ChildNodes;
                data.relationships = new List<LongTermRelationshipTypes>();
                foreach (XmlNode relationNode in relationships)
                {
                    data.relationships.Add(Relationship.GetLtrEnumValue(relationNode.InnerText));
                }

                data.minRelationship = int.Parse(GetElement("MinRelationship", nodeElements, instanceDefults).InnerText);
                data.maxRelationship = int.Parse(GetElement("MaxRelationship", nodeElements, instanceDefults).InnerText);

                data.displayTime = float.Parse(GetElement("DisplayTime", nodeElements, instanceDefults).InnerText);
                data.satisfyTime = float.Parse(GetElement("SatisfactionTime", nodeElements, instanceDefults).InnerText);
                data.repeatTime = float.Parse(GetElement("RepeatableTimeout", nodeElements, instanceDefults).InnerText);
                data.timeBetweenRepeats = float.Parse(GetElement("TimeBetweenRepeats", nodeElements, instanceDefults).InnerText);
                data.minAdvertisement = float.Parse(GetElement("MinAdvertisement", nodeElements, instanceDefults).InnerText);
                data.maxAdvertisement = float.Parse(GetElement("MaxAdvertisement", nodeElements, instanceDefults).InnerText);
                // Scaled here by the global multiplier; a FulfillmentScore of 50 with the default
                // multiplier of 10 becomes 500.
                data.fulfillment = float.Parse(GetElement("FulfillmentScore", nodeElements, instanceDefults).InnerText) * kLifetimeHappinessGlobalWishMultiplier;
                data.inheritsSubject = bool.Parse(GetElement("InheritSubject", nodeElements, instanceDefults).InnerText);
                data.inputSubject = GetElement("InputSubject", nodeElements, instanceDefults).InnerText;
                data.inputNumber = int.Parse(GetElement("InputNumber", nodeElements, instanceDefults).InnerText);
                data.nextDreamSelectionProbability = nextDreamSelectionProb;

                // Each override reads its StringKey child element.
                data.localizationDescriptionKeyOverride = GetElement("LocalizationKeyDescriptionOverride", nodeElements, instanceDefults)["StringKey"].InnerText;
                data.localizationGenericNameKeyOverride = GetElement("LocalizationKeyGenericOverride", nodeElements, instanceDefults)["StringKey"].InnerText;
                data.localizationMaleNameKeyOverride = GetElement("LocalizationKeyMaleOverride", nodeElements, instanceDefults)["StringKey"].InnerText;
                data.localizationFemaleNameKeyOverride = GetElement("LocalizationKeyFemaleOverride", nodeElements, instanceDefults)["StringKey"].InnerText;

                data.potentialStartNode = bool.Parse(GetElement("PotentialStartNode", nodeElements, instanceDefults).InnerText);

                DreamNodeInstance instance;

                // The default instance and instances of social primitives become
                // SocialNodeInstance, which also reads SocialRole.
                if (parsingDefault || (prim != null && prim.IsSocialPrimitive))
                {
                    instance = new SocialNodeInstance(data, GetElement("SocialRole", nodeElements, instanceDefults).InnerText, isRoot);
                }
                else
                {
                    instance = new DreamNodeInstance(data, isRoot);
                }

                return instance;
            }
        }

        /// <summary>
        /// Parsed from the defaults alone; CloneDefault copies it for one-off dreams.
        /// </summary>
        private static void SetupDefaultNodeInstance(Dictionary<string, XmlElement> instanceDefults)
        {
            Dictionary<string, XmlElement> empty = new Dictionary<string, XmlElement>();
            DreamNodeInstanceBase.sDefault = ParseNodeInstance(empty, instanceDefults, kInvalidTreeId, "One off instance, not in a tree", true) as SocialNodeInstance;
        }

        /// <summary>
        /// Maps each top-level element of the NodeDefaults document by name; a repeated name keeps
        /// the last.
        /// </summary>
        private static Dictionary<string, XmlElement> ParseDefaults()
        {
            XmlDocument doc = Simulator.LoadXML("NodeDefaults");
            XmlNodeList nodes = doc.DocumentElement.ChildNodes;

            Dictionary<string, XmlElement> nodeElements = new Dictionary<string,XmlElement>();

            nodeElements.Clear();
            foreach (XmlNode node in nodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    nodeElements[node.Name] = (XmlElement) node;
                }
            }
            return nodeElements;
        }

        /// <summary>
        /// The node's own element wins over the default; null when neither has the key.
        /// </summary>
        private static XmlElement GetElement(string key, Dictionary<string, XmlElement> nodeElements, Dictionary<string, XmlElement> defaults)
        {
            XmlElement element = null;
            if (!nodeElements.TryGetValue(key, out element))
            {
                defaults.TryGetValue(key, out element);
            }
            return element;
        }

        /// <summary>
        /// Returns false when the cache holds no primitive list; Add throws on repeated ids.
        /// </summary>
        private static bool LoadCachedPrimitives()
        {
            object cachedData = CacheManager.LoadTuningData(sCachedPrimitivesKey);
            List<DreamNodePrimitive> cachedPrimitives = cachedData as List<DreamNodePrimitive>;
            if (cachedPrimitives != null)
            {
                foreach (DreamNodePrimitive primitive in cachedPrimitives)
                {
                    sNodePrimitves.Add(primitive.Id, primitive);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds a primitive per row. Check, feedback, potential-start and count-text functions
        /// are bound by name to static methods of a type found by reflection; names that do not
        /// bind give null, and check and feedback then fall back to default or social default
        /// functions. A repeated id keeps the higher version.
        /// </summary>
        private static void ParseNodePrimitivesFromXmlDbData(XmlDbData nodeData, ref List<DreamNodePrimitive> cachePrimitives, bool isStore)
        {
            // false makes Type.GetType return null rather than throw when the type is not found.
            Type delegateType = Type.GetType("Sims3.Gameplay.Objects.DreamsAndPromises.DreamsAndPromisesDelegateFunctions,Sims3GameplayObjects", false);
            Dictionary<string, XmlElement> nodeElements = new Dictionary<string, XmlElement>();

            XmlDbTable nodeTable = nodeData.Tables["Primitives"];

            foreach (XmlDbRow row in nodeTable.Rows)
            {
                uint id = row.GetUInt("Id");
                string name = row.GetString("Name");

                ProductVersion requiredProduct;
                row.TryGetEnum<ProductVersion>("RequiredProductVersions", out requiredProduct, ProductVersion.Unknown);
                // Rows with an unknown or uninstalled product are skipped, so a row without
                // RequiredProductVersions never loads.
                if ((requiredProduct == ProductVersion.Unknown) || (GameUtils.IsInstalled(requiredProduct) == false))
                {
                    continue;
                }
                
                string category = row.GetString("Category");

                bool isSocial = row.GetBool("IsSocialPrimitive");
                bool canHaveNumber = row.GetBool("AcceptsNumber");

                // Only store rows carry a version and group name; other rows use 0 and an empty
                // name, so a store row with a higher version replaces them.
                double version = 0;
                string groupName = "";
                if (isStore)
                {
                    version = row.GetFloat("Version");
                    groupName = row.GetString("GroupName");
                }

                // Social primitives default to the social-complete event and others to none; a
                // TriggerEvent value overrides either.
                EventTypeId eventID = (isSocial) ? EventTypeId.kSocialInteractionComplete : EventTypeId.kEventNone;

                string nodeEvent = row.GetString("TriggerEvent");
                if (!string.IsNullOrEmpty(nodeEvent))
                {
                    ParserFunctions.TryParseEnum<EventTypeId>(nodeEvent, out eventID, EventTypeId.kEventNone);
                }

                CASAGSAvailabilityFlags agSpecies = CASAGSAvailabilityFlags.None;
                string species = row.GetString("SpeciesAvailability");
                if (!string.IsNullOrEmpty(species))
                {
                    agSpecies = ParserFunctions.ParseAllowableAgeSpecies(species);
                }

                bool isThirdParty = row.GetBool("SatisfiableByThirdParty");
                bool isVacationWorld = row.GetBool("IsValidInVacationWorld");

                DreamNodePrimitive.InputSubjectType type;
                row.TryGetEnum<DreamNodePrimitive.InputSubjectType>("SubjectType", out type, DreamNodePrimitive.InputSubjectType.None);

                string primaryIcon = row.GetString("PrimaryIcon");
                string secondaryIcon = row.GetString("SecondaryIcon");
                string potentialStart = row.GetString("PotentialStartFunction");
                DreamsAndPromisesPotentialStartCheckFunctionDelegate potentialStartDelegate = null;
                if(!string.IsNullOrEmpty(potentialStart))
                {
                    // With throwOnBindFailure false, CreateDelegate returns null when no matching
                    // method exists.
                    potentialStartDelegate = Delegate.CreateDelegate(typeof(DreamsAndPromisesPotentialStartCheckFunctionDelegate), delegateType, potentialStart, false, false) as DreamsAndPromisesPotentialStartCheckFunctionDelegate;
                }

                string countText = row.GetString("CountTextFunction");
                DreamsAndPromisesCountTextFunctionDelegate countTextDelegate = null;
                if (!string.IsNullOrEmpty(countText))
                {
                    countTextDelegate = Delegate.CreateDelegate(typeof(DreamsAndPromisesCountTextFunctionDelegate), delegateType, countText, false, false) as DreamsAndPromisesCountTextFunctionDelegate;
                }

                string defaultFeedback = (isSocial) ? "SocialFeedBackFunction" : "DefaultFeedbackFunction";
                string feedback = row.GetString("FeedbackFunction");
                DreamsAndPromisesFeedbackFunctionDelegate feedbackDelegate = null;
                if (!string.IsNullOrEmpty(feedback))
                {
                    feedbackDelegate = Delegate.CreateDelegate(typeof(DreamsAndPromisesFeedbackFunctionDelegate), delegateType, feedback, false, false) as DreamsAndPromisesFeedbackFunctionDelegate;
                }

                // No bound feedback function: the default for the primitive's kind is bound
                // instead.
                if (feedbackDelegate == null)
                    feedbackDelegate = Delegate.CreateDelegate(typeof(DreamsAndPromisesFeedbackFunctionDelegate), delegateType, defaultFeedback, false, false) as DreamsAndPromisesFeedbackFunctionDelegate;

                string defaultCheck = (isSocial) ? "SocialCheckFunction" : "DefaultCheckFunction";
                string check = row.GetString("CheckFunction");
                DreamsAndPromisesCheckFunctionDelegate checkDelegate = null;
                if (!string.IsNullOrEmpty(check))
                {
                    checkDelegate = Delegate.CreateDelegate(typeof(DreamsAndPromisesCheckFunctionDelegate), delegateType, check, false, false) as DreamsAndPromisesCheckFunctionDelegate;
                }

                if (checkDelegate == null)
                    checkDelegate = Delegate.CreateDelegate(typeof(DreamsAndPromisesCheckFunctionDelegate), delegateType, defaultCheck, false, false) as DreamsAndPromisesCheckFunctionDelegate;

                DreamNodePrimitive node = new DreamNodePrimitive(id, eventID, type, canHaveNumber, feedbackDelegate, checkDelegate, potentialStartDelegate, countTextDelegate, name, category, primaryIcon, secondaryIcon, isSocial, isThirdParty, isVacationWorld, agSpecies, requiredProduct, version, groupName);

                // For a repeated id the higher DnpVersion wins and also replaces the old entry in
                // the cache list, for example version 0 replaced by 1.5; an equal or lower version
                // is ignored.
                if (sNodePrimitves.ContainsKey(id))
                {
                    DreamNodePrimitive old_primitive = sNodePrimitves[id];
                    if (old_primitive.DnpVersion < node.DnpVersion)
                    {
                        sNodePrimitves[id] = node;
                        foreach (DreamNodePrimitive prim in cachePrimitives)
                        {
                            if (prim.Id == node.Id)
                            {
                                cachePrimitives.Remove(prim);
                                break;
                            }
                        }
                        cachePrimitives.Add(node);
                    }
                }
                else
                {
                    sNodePrimitves.Add(id, node);
                    cachePrimitives.Add(node);
                }
            }
        }

        /// <summary>
        /// Resets the primitive table, then loads from cache or else from the base table followed
        /// by store data, and saves the merged list.
        /// </summary>
        private static void ParseNodePrimitives()
        {
            sNodePrimitves = new Dictionary<uint, DreamNodePrimitive>();
            List<DreamNodePrimitive> cachePrimitives = new List<DreamNodePrimitive>();
            if (CacheManager.IsCachingEnabled && LoadCachedPrimitives())
            {
                return; //Don't need to continue if the cache works.
            }

            // Base data is read first so store rows, parsed after it, can override by version.
            XmlDbData nodeData = XmlDbData.ReadData("DreamsAndPromisesNodes");
            if (nodeData != null)
            {
                ParseNodePrimitivesFromXmlDbData(nodeData, ref cachePrimitives, false);
            }

            //store data.
            uint groupId = 0x01000000;
            // Store primitives come from a separate resource key built from the hashed name.
            ResourceKey storeNodeKey = new ResourceKey(ResourceUtils.HashString64("DreamsAndPromisesNodes_store"), 0xBC7CE2BF, groupId);
            XmlDbData storeNodeData = XmlDbData.ReadData(storeNodeKey, false);
            if (storeNodeData != null)
            {
                ParseNodePrimitivesFromXmlDbData(storeNodeData, ref cachePrimitives, true);
            }

            if (CacheManager.IsCachingEnabled)
            {
                CacheManager.SaveTuningData(sCachedPrimitivesKey, cachePrimitives);
            }
        }

        /// <summary>
        /// Turns each primitive name into an identifier: lower case, $n becomes num, other $ become
        /// "var ", * becomes "major_dream_", separators become underscores and other punctuation is
        /// dropped. For example "Have $n Friends" becomes "have_num_friends".
        /// </summary>
        public static void OutputPrimitives()
        {
            List<string> unsortedListings = new List<string>();
            List<string> unsortedIds = new List<string>();

            foreach(DreamNodePrimitive prim in sNodePrimitves.Values)
            {
                string enumeration = prim.Name.ToLower();
                enumeration = enumeration.Replace("$n", "num");
                enumeration = enumeration.Replace("$", "var ");
                enumeration = enumeration.Replace(",", "");
                enumeration = enumeration.Replace("'", "");
                enumeration = enumeration.Replace(":", "");
                enumeration = enumeration.Replace("!", "");
                enumeration = enumeration.Replace("(", "");
                enumeration = enumeration.Replace(")", "");
                enumeration = enumeration.Replace("<", "");
                enumeration = enumeration.Replace(">", "");
                enumeration = enumeration.Replace("\"", "");
                enumeration = enumeration.Replace(" ", "_");
                enumeration = enumeration.Replace("-", "_");
                enumeration = enumeration.Replace("/", "_");
                enumeration = enumeration.Replace(".", "_");
                enumeration = enumeration.Replace("?", "");
                enumeration = enumeration.Replace("&", "_and_");
                enumeration = enumeration.Replace("*", "major_dream_");

                // Clashing identifiers get trailing underscores, so a second "have_num_friends"
                // becomes "have_num_friends_".
                while(unsortedIds.Contains(enumeration))
                {
                    enumeration += "_";
                }

                

                unsortedIds.Add(enumeration);

                // Hex id padded to eight digits, such as 0x0000abcd.
                string Id = String.Format("0x{0:x8}", prim.Id);

                unsortedListings.Add(enumeration + " = " + Id + ",");
            }
            unsortedListings.Sort();
        }

        /// <summary>
        /// Major wish primitive id to the helper dreams linked to it.
        /// </summary>
        private static Dictionary<uint, List<LinkedWishInfo> > sLinkedWishes = new Dictionary<uint,List<LinkedWishInfo> >();
        /// <summary>
        /// Each row pairs a major wish with a helper primitive, an optional subject and an optional
        /// number. Rows whose major wish is not loaded or whose helper primitive is unknown are
        /// skipped. Dream names are parsed once and cached.
        /// </summary>
        private static void ParseLinkedWishes()
        {
            sLinkedWishes = new Dictionary<uint, List<LinkedWishInfo> >();
            XmlDbData nodeData = XmlDbData.ReadData("LinkedWishes");

            XmlDbTable nodeTable = nodeData.Tables["Wishes"];

            DreamNames wishId;
            DreamNodeInstance major_instance = null;
            List<LinkedWishInfo> list;


            Dictionary<string, DreamNames> enum_cache = new Dictionary<string, DreamNames>(300);
            foreach (XmlDbRow row in nodeTable.Rows)
            {
                string dreamIdValue = row.GetString("DreamId");
                // An unparsable name falls back to DreamNames.none and is cached as such.
                if (!enum_cache.TryGetValue(dreamIdValue, out wishId))
                {
                    ParserFunctions.TryParseEnum<DreamNames>(dreamIdValue, out wishId, DreamNames.none);
                    enum_cache.Add(dreamIdValue, wishId);
                }

                uint dreamId = (uint)wishId;

                // Only rows naming a loaded major wish are kept.
                if(dreamId != 0 && sMajorWishes.TryGetValue(dreamId, out major_instance))
                {
                    if (!sLinkedWishes.TryGetValue(major_instance.PrimitiveId, out list) || list == null)
                    {
                        list = new List<LinkedWishInfo>();
                        sLinkedWishes.Add(major_instance.PrimitiveId, list);
                    }

                    string wishValue = row.GetString("PrimitiveId");
                    if (!enum_cache.TryGetValue(wishValue, out wishId))
                    {
                        ParserFunctions.TryParseEnum<DreamNames>(wishValue, out wishId, DreamNames.none);
                        enum_cache.Add(wishValue, wishId);
                    }

                    // The helper must be a loaded primitive, which LinkedWishInfo then reads.
                    if (sNodePrimitves.ContainsKey((uint)wishId))
                    {
                        uint primId = (uint)wishId;
                        string subject = row.GetString("Subject");
                        int number = row.GetInt("Number", int.MinValue);

                        list.Add(new LinkedWishInfo(primId, subject, number));
                    }
                }
            }

            enum_cache = null;
        }

        /// <summary>
        /// A helper rule: primitive, optional subject parsed by the primitive's subject type, and a
        /// number where int.MinValue means any.
        /// </summary>
        private struct LinkedWishInfo
        {
            public uint PrimitiveId;
            public ActiveNodeBase.NodeSubject Subject;
            public int Number;

            /// <summary>
            /// Reads prim.SubjectType when a subject is given, so the primitive must be loaded;
            /// ParseLinkedWishes checks that.
            /// </summary>
            public LinkedWishInfo(uint primitiveId, string subject, int number)
            {
                DreamNodePrimitive prim;
                sNodePrimitves.TryGetValue(primitiveId, out prim);

                PrimitiveId = primitiveId;
                
                Number = number;
                Subject = ActiveNodeBase.NodeSubject.Create();

                // An empty subject, a failed parse or a subject type not listed below leaves the
                // empty subject, which IsHelperDream treats as matching any subject.
                if (!string.IsNullOrEmpty(subject))
                {
                    switch (prim.SubjectType)
                    {
                        case DreamNodePrimitive.InputSubjectType.Career:
                            OccupationNames career;
                            if (ParserFunctions.TryParseEnum<OccupationNames>(subject, out career, OccupationNames.Undefined))
                                Subject = ActiveNodeBase.NodeSubject.Create(prim.SubjectType, (ulong)career);
                            break;
                        case DreamNodePrimitive.InputSubjectType.Quality:
                            Quality quality;
                            if (ParserFunctions.TryParseEnum<Quality>(subject, out quality, Quality.Neutral))
                                Subject = ActiveNodeBase.NodeSubject.Create(prim.SubjectType, QualityHelper.GetQualityAsUlong(quality));
                            break;
                        case DreamNodePrimitive.InputSubjectType.Fish:
                            Sims3.Gameplay.Objects.Fishing.FishType fish;
                            if (ParserFunctions.TryParseEnum<Sims3.Gameplay.Objects.Fishing.FishType>(subject, out fish, Sims3.Gameplay.Objects.Fishing.FishType.None))
                                Subject = ActiveNodeBase.NodeSubject.Create(prim.SubjectType, (ulong)fish);
                            break;
                        case DreamNodePrimitive.InputSubjectType.Skill:
                            SkillNames skill;
                            if (ParserFunctions.TryParseEnum<SkillNames>(subject, out skill, SkillNames.None))
                                Subject = ActiveNodeBase.NodeSubject.Create(prim.SubjectType, (ulong)skill);
                            break;
                        case DreamNodePrimitive.InputSubjectType.Trick:
                            PerformanceTricks trick;
                            if (ParserFunctions.TryParseEnum<PerformanceTricks>(subject, out trick, PerformanceTricks.ArtisticHandStand))
                                Subject = ActiveNodeBase.NodeSubject.Create(prim.SubjectType, (ulong)trick);
                            break;
                        case DreamNodePrimitive.InputSubjectType.Song:
                            ActiveCareer.ActiveCareers.SingerSongType song;
                            if (ParserFunctions.TryParseEnum<ActiveCareer.ActiveCareers.SingerSongType>(subject, out song, ActiveCareer.ActiveCareers.SingerSongType.ThreeChordRock))
                                Subject = ActiveNodeBase.NodeSubject.Create(prim.SubjectType, (ulong)song);
                            break;
                        case DreamNodePrimitive.InputSubjectType.JobType:
                            JobId jobType;
                            if (ParserFunctions.TryParseEnum<JobId>(subject, out jobType, JobId.Invalid))
                                Subject = ActiveNodeBase.NodeSubject.Create(prim.SubjectType, (ulong)jobType);
                            break;
                        case DreamNodePrimitive.InputSubjectType.MagicFateBallQuestion:
                            FateBallQuestion question;
                            if (ParserFunctions.TryParseEnum<FateBallQuestion>(subject, out question, FateBallQuestion.Heads))
                                Subject = ActiveNodeBase.NodeSubject.Create(prim.SubjectType, (ulong)question);
                            break;
                        case DreamNodePrimitive.InputSubjectType.OccultType:
                            OccultTypesAll occultType;
                            if (ParserFunctions.TryParseEnum<OccultTypesAll>(subject, out occultType, OccultTypesAll.Vampire))
                                Subject = ActiveNodeBase.NodeSubject.Create(prim.SubjectType, (ulong)occultType);
                            break;
                        case DreamNodePrimitive.InputSubjectType.TraitChip:
                            TraitChipName traitChip;
                            if (ParserFunctions.TryParseEnum<TraitChipName>(subject, out traitChip, TraitChipName.Undefined))
                                Subject = ActiveNodeBase.NodeSubject.Create(prim.SubjectType, (ulong)traitChip);
                            break;
                        case DreamNodePrimitive.InputSubjectType.TimeStatue:
                            TimeTravel.TimeStatueType stat;
                            if (ParserFunctions.TryParseEnum<TimeTravel.TimeStatueType>(subject, out stat, TimeTravel.TimeStatueType.TimeKeeper))
                                Subject = ActiveNodeBase.NodeSubject.Create(prim.SubjectType, (ulong)stat);
                            break;
                        case DreamNodePrimitive.InputSubjectType.Harvestable:
                        case DreamNodePrimitive.InputSubjectType.Meal:
                        case DreamNodePrimitive.InputSubjectType.ObjectCategory:
                        case DreamNodePrimitive.InputSubjectType.Plantable:
                        case DreamNodePrimitive.InputSubjectType.AlchemyObject:
                        case DreamNodePrimitive.InputSubjectType.GemCutObject:
                        case DreamNodePrimitive.InputSubjectType.DreamTheme:
                            // These subject types keep the raw string as the subject.
                            Subject = ActiveNodeBase.NodeSubject.Create(prim.SubjectType, subject);
                            break;
                        case DreamNodePrimitive.InputSubjectType.ImprovedProtestType:
                            ImprovedProtestSituationType protestSituationType;
                            if (ParserFunctions.TryParseEnum<ImprovedProtestSituationType>(subject, out protestSituationType, (ImprovedProtestSituationType)0))
                                Subject = ActiveNodeBase.NodeSubject.Create(prim.SubjectType, protestSituationType);
                            break;
                        case DreamNodePrimitive.InputSubjectType.Soda:
                            Objects.FoodObjects.Soda.SodaType type;
                            if (ParserFunctions.TryParseEnum<Objects.FoodObjects.Soda.SodaType>(subject, out type, Objects.FoodObjects.Soda.SodaType.Invalid))
                                Subject = ActiveNodeBase.NodeSubject.Create(prim.SubjectType, (ulong)type);
                            break;
						case DreamNodePrimitive.InputSubjectType.CandyBar:
                            Objects.FoodObjects.CandyBar.CandyBarType soda;
                            if (ParserFunctions.TryParseEnum<Objects.FoodObjects.CandyBar.CandyBarType>(subject, out soda, Objects.FoodObjects.CandyBar.CandyBarType.CandyBarPack))
                                Subject = ActiveNodeBase.NodeSubject.Create(prim.SubjectType, (ulong)soda);
                            break;
                    }
                }

            }
        }

        /// <summary>
        /// True when the node's primitive is linked to the major wish and either the link has no
        /// subject, or the subjects are equivalent and the number is unrestricted or equals the
        /// instance's InputNumber; a link number of 3 matches only an instance whose InputNumber is
        /// 3.
        /// </summary>
        public static bool IsHelperDream(ActiveDreamNode node, uint majorDreamPrimitiveId)
        {
            DreamNodeInstance instance = node.NodeInstance;
            List<LinkedWishInfo> sList = null;

            if (sLinkedWishes.TryGetValue(majorDreamPrimitiveId, out sList))
            {
                foreach (LinkedWishInfo info in sList)
                {
                    if (info.PrimitiveId == instance.PrimitiveId)
                    {
                        if (info.Subject.mType == DreamNodePrimitive.InputSubjectType.None)
                            return true;

                        if (info.Subject.IsEquivalent(node.Subject))
                        {
                            if (info.Number == int.MinValue || info.Number == instance.InputNumber)
                                return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Membership is decided by the node's owner tree id alone.
        /// </summary>
        public static bool IsMLCrisisDream(ActiveDreamNode node)
        {
            if (node.OwnerTreeId == kMLCrisisTreeId)
                return true;
            return false;
        }

        public static bool IsTeenMoodSwingDream(ActiveDreamNode node)
        {
            if (node.OwnerTreeId == kTeenMoodSwingTreeId)
                return true;
            return false;
        }

        public static bool IsSummerHolidayDream(ActiveDreamNode node)
        {
            if (node.OwnerTreeId == kSummerHolidayTreeId)
                return true;
            return false;
        }

        public static bool IsWinterHolidayDream(ActiveDreamNode node)
        {
            if (node.OwnerTreeId == kWinterHolidayTreeId)
                return true;
            return false;
        }

        public static bool IsSpringHolidayDream(ActiveDreamNode node)
        {
            if (node.OwnerTreeId == kSpringHolidayTreeId)
                return true;
            return false;
        }

        public static bool IsFallHolidayDream(ActiveDreamNode node)
        {
            if (node.OwnerTreeId == kFallHolidayTreeId)
                return true;
            return false;
        }

        /// <summary>
        /// Picks up to kMaxMajorWishMatches major wishes: drops those failing the node test or a
        /// required or excluded trait, buckets the rest by trait matches, takes at random from the
        /// highest bucket down, then fills from wishes with no matches. With 5: one wish matching 3
        /// traits, two matching 2 and three matching none give the 3, both 2s, then two of the
        /// three.
        /// </summary>
        public static List<Sims3.UI.Hud.IInitialMajorWish> GetTopMajorDreamMatches(SimDescription sim)
        {
            List<Sims3.UI.Hud.IInitialMajorWish> topInstances = new List<Sims3.UI.Hud.IInitialMajorWish>();

            Dictionary<int, List<DreamNodeInstance> > sValidInstances = new Dictionary<int,List<DreamNodeInstance> >();
            int maxTraitsExcluded = 0;

            List<DreamNodeInstanceBase> remainingWishes = new List<DreamNodeInstanceBase>();
            foreach (DreamNodeInstance instance in sMajorWishes.Values)
            {
                remainingWishes.Add(instance);

                // The node test needs an instantiated sim; without one the test is skipped.
                if(sim.CreatedSim != null)
                {
                    ActiveNodeBase testingNode = instance.CreateDebugNodeForTesting(sim.CreatedSim, null);
                    ActiveNodeBase.CheckResult result = testingNode.Test();
                    if (result == ActiveNodeBase.CheckResult.kThrowAway ||
                        result == ActiveNodeBase.CheckResult.kBecomeActiveButNonVisible ||
                        result == ActiveNodeBase.CheckResult.kNotSupported)
                    {
                        remainingWishes.Remove(instance);
                        continue;
                    }
                }

                bool wasBad = false;
                foreach (DreamNodeInstance.TraitInfo trait in instance.TraitsList)
                {
                    bool hasTrait = sim.TraitManager.HasElement(trait.Trait);
                    // Holding an excluded trait or lacking a required one rules the wish out
                    // entirely.
                    if ((trait.Excluded && hasTrait == true) || (trait.Required && hasTrait == false))
                    {
                        remainingWishes.Remove(instance);
                        wasBad = true;
                        break;
                    }
                }
                if (wasBad)
                    continue;

                int numTraitsExcl = instance.GetNumTraitMatchesForMajorDream(sim);
                // Wishes with no matches stay in remainingWishes for the final fill.
                if (numTraitsExcl > 0)
                {
                    List<DreamNodeInstance> newList;
                    if (!sValidInstances.TryGetValue(numTraitsExcl, out newList))
                    {
                        newList = new List<DreamNodeInstance>();
                        sValidInstances.Add(numTraitsExcl, newList);
                    }

                    if (numTraitsExcl > maxTraitsExcluded)
                        maxTraitsExcluded = numTraitsExcl;

                    newList.Add(instance);
                    remainingWishes.Remove(instance);
                }
            }

            // Buckets are drained from the highest match count down to 1, stopping once the limit
            // is reached.
            for (int i = maxTraitsExcluded; i >= 1; i--)
            {
                List<DreamNodeInstance> newList;
                if (sValidInstances.TryGetValue(i, out newList))
                {
                    while (newList.Count > 0 && topInstances.Count < kMaxMajorWishMatches)
                    {
                        DreamNodeInstance randomInstance = RandomUtil.GetRandomObjectFromList<DreamNodeInstance>(newList);
                        topInstances.Add(randomInstance);
                        newList.Remove(randomInstance);
                    }
                }
            }

            // Random fill from the unmatched wishes until the limit or the list runs out.
            if(remainingWishes.Count > 0 && topInstances.Count < kMaxMajorWishMatches)
            {
                for (int i = topInstances.Count; i < kMaxMajorWishMatches; i++)
                {
                    int index = RandomUtil.GetInt(remainingWishes.Count - 1);
                    topInstances.Add(remainingWishes[index] as DreamNodeInstance);
                    remainingWishes.RemoveAt(index);
                    if (remainingWishes.Count <= 0)
                        break;
                }
            }

            return topInstances;
        }

        /// <summary>
        /// Every major wish that passes the node test; without an instantiated sim nothing is
        /// filtered out.
        /// </summary>
        public static List<Sims3.UI.Hud.IInitialMajorWish> GetAllMajorDreamMatches(SimDescription sim)
        {
            List<Sims3.UI.Hud.IInitialMajorWish> topInstances = new List<Sims3.UI.Hud.IInitialMajorWish>();
            foreach (DreamNodeInstance instance in sMajorWishes.Values)
            {
                if (sim.CreatedSim != null)
                {
                    ActiveNodeBase testingNode = instance.CreateDebugNodeForTesting(sim.CreatedSim, null);
                    ActiveNodeBase.CheckResult result = testingNode.Test();
                    if (result == ActiveNodeBase.CheckResult.kThrowAway ||
                        result == ActiveNodeBase.CheckResult.kBecomeActiveButNonVisible ||
                        result == ActiveNodeBase.CheckResult.kNotSupported)
                    {
                        continue;
                    }
                }

                topInstances.Add(instance);
            }

            return topInstances;
        }

        /// <summary>
        /// Gives each household member that has a manager its lifetime wish.
        /// </summary>
        public static void TryAddLifetimeWishToHousehold(Household household)
        {
            foreach (Sim pSim in household.AllActors)
            {
                if (pSim.DreamsAndPromisesManager != null)
                {
                    pSim.DreamsAndPromisesManager.TryAddLifetimeWish();
                }
            }
        }

        /// <summary>
        /// Null for ids that are not major wishes.
        /// </summary>
        public static Sims3.UI.Hud.IInitialMajorWish GetMajorDream(uint primitiveId)
        {
            DreamNodeInstance instance = null;
            if (sMajorWishes.TryGetValue(primitiveId, out instance))
                return instance;

            return null;
        }

        /// <summary>
        /// A completed wish is only recreated and stored in LifetimeWishNode. An unfinished one
        /// replaces slot 0, is promised, tested for immediate completion and ends the child and
        /// teen lifetime tree nodes. An unknown id on an unfinished wish is replaced by a random
        /// choice and tried again.
        /// </summary>
        public void TryAddLifetimeWish()
        {
            uint primitiveId = mActor.SimDescription.LifetimeWish;
            DreamNodeInstance instanceToAdd = null;

            if(sMajorWishes.TryGetValue(primitiveId, out instanceToAdd))
            {
                // Whether the wish is still unfinished is passed as CreateNode's third argument.
                ActiveDreamNode node = instanceToAdd.CreateNode(mActor, null, !Actor.SimDescription.HasCompletedLifetimeWish) as ActiveDreamNode;
                if (node != null)
                {
                    EventTracker.SendEvent(new DreamEvent(EventTypeId.kPromisedLifetimeDream, node, false));
                    if(Actor.SimDescription.HasCompletedLifetimeWish)
                    {
                        LifetimeWishNode = node;
                        return;
                    }

                    // The previous slot-0 node is broken and removed before the new one is
                    // promised.
                    RemoveExistingLifetimeWish();

                    AddActiveNode(node);
                    // false sends no UI promise callback; Refresh at the end updates the UI
                    // instead.
                    PromiseDream(node, false);

                    ActiveNodeBase.CheckResult result = node.Test();
                    // A wish already met is flagged complete and a full update is queued to
                    // process it.
                    if (result == ActiveNodeBase.CheckResult.kMajorDreamComplete)
                    {
                        node.RemoveListenerFromTracker();
                        node.SetDebugComplete(ActiveDreamNode.DebugCompleteReasons.kGeneral);

                        SetToUpdate(true, false);
                    }

                    OnLifetimeWishChanged();
                    LifetimeWishNode = node;

                    // KillNode leaves nodes in mActiveNodes and CancelDream touches only the dream
                    // lists, so this enumeration is not disturbed.
                    foreach (ActiveNodeBase activeNode in mActiveNodes)
                    {
                        if (!activeNode.IsOneOffNode && IsChildAndTeenLifetimeTree(activeNode.GetNodeInstance().OwnerTreeId))
                        {
                            activeNode.KillNode();
                            ActiveDreamNode dreamNode = activeNode as ActiveDreamNode;
                            if (dreamNode != null)
                                CancelDream(dreamNode);
                        }
                    }

                    // Backwards so RemoveAt never shifts unvisited entries.
                    for (int i = mSleepingNodes.Count - 1; i >= 0; i--)
                    {
                        if (IsChildAndTeenLifetimeTree(mSleepingNodes[i].GetNodeInstance().OwnerTreeId))
                        {
                            mSleepingNodes[i].KillNode();
                            mSleepingNodes.RemoveAt(i);
                        }
                    }

                    Refresh();
                }
            }
            else if(!Actor.SimDescription.HasCompletedLifetimeWish)
            {
                // Picks a replacement through ChooseRandomLifetimeWish and runs this method again
                // with it.
                Actor.SimDescription.LifetimeWish = ChooseRandomLifetimeWish();
                TryAddLifetimeWish();
            }
        }

        /// <summary>
        /// Breaks the slot-0 promise, empties the slot and removes the node.
        /// </summary>
        public void RemoveExistingLifetimeWish()
        {
            ActiveDreamNode oldNode = mPromiseNodes[0];
            if (oldNode != null)
            {
                oldNode.BreakPromise();
                mPromiseNodes[0] = null;
                RemoveActiveNode(oldNode);
            }
        }

        /// <summary>
        /// A random pick from the top matches, or 0 when none qualify.
        /// </summary>
        public uint ChooseRandomLifetimeWish()
        {
            List<Sims3.UI.Hud.IInitialMajorWish> topMatches = GetTopMajorDreamMatches(mActor.SimDescription);
            if (topMatches.Count > 0)
            {
                Sims3.UI.Hud.IInitialMajorWish chosenInstance = RandomUtil.GetRandomObjectFromList<Sims3.UI.Hud.IInitialMajorWish>(topMatches);
                return chosenInstance.PrimitiveId;
            }

            return 0;
        }

        /// <summary>
        /// Re-links every active node to the actor, then refreshes the UI.
        /// </summary>
        public void OnLifetimeWishChanged()
        {
            foreach (ActiveNodeBase node in mActiveNodes)
            {
                node.UpdateLink(mActor);
            }
            Refresh();
        }

        /// <summary>
        /// Queues a reward; the effect starts only when none is running, otherwise EffectCallback
        /// plays the reward after the current one finishes.
        /// </summary>
        public void PopRewardEffect(float value, bool wasMajorDream)
        {
            CompletedDreamInfo info;
            info.RewardValue = value;
            info.WasLifetimeDream = wasMajorDream;

            mPendingRewards.Enqueue(info);

            if (mRewardEffect == null)
                StartRewardEffect();
        }

        /// <summary>
        /// Creates and attaches the effect, then subscribes to the static finish event, which fires
        /// for every effect; EffectCallback filters by object id.
        /// </summary>
        private void StartRewardEffect()
        {
            mRewardEffect = VisualEffect.Create("lifetimeHappinessFx");
            VisualEffect.OnEffectFinishedEventHandler += EffectCallback;
            Actor.ParentHeadlineFx(mRewardEffect);

            PlayRewardEffect();
        }

        /// <summary>
        /// Shows the next queued reward: text from the amount, effect restarted, sound played. A
        /// reward must be queued, since Dequeue throws on an empty queue.
        /// </summary>
        private void PlayRewardEffect()
        {
            // Without an effect, StartRewardEffect creates one and calls back into this method.
            if(mRewardEffect == null && mPendingRewards.Count > 0)
            {
                StartRewardEffect();
                return;
            }
            CompletedDreamInfo info = mPendingRewards.Dequeue();
            mRewardEffect.Stop();
            string value = Localization.LocalizeString("Ui/Tooltip/HUD/SimDisplay/Wish:LifetimePointsAmount", info.RewardValue);
            mRewardEffect.SetEffectHeadlineTextureOverride(value);

            mRewardEffect.Start(VisualEffect.TransitionType.FadeIn, true);
            PlayCompletedPromiseAudio(info.WasLifetimeDream);
        }

        /// <summary>
        /// When this manager's effect finishes, plays the next queued reward, or unsubscribes and
        /// clears the effect once the queue is empty.
        /// </summary>
        private void EffectCallback(object sender, EventArgs e)
        {
            // A callback arriving after the effect was cleared only unsubscribes.
            if(mRewardEffect == null)
            {
                VisualEffect.OnEffectFinishedEventHandler -= EffectCallback;
                return;
            }

            VisualEffect.EffectFinishedEventArgs args = e as VisualEffect.EffectFinishedEventArgs;
            if (args != null)
            {
                if (args.ObjectId == mRewardEffect.ObjectId) // check to see if it is our effect
                {
                    // The effect is reused for the next reward instead of being recreated.
                    if(mPendingRewards.Count > 0)
                    {
                        PlayRewardEffect();
                        return;
                    }

                    VisualEffect.OnEffectFinishedEventHandler -= EffectCallback;
                    mRewardEffect.Stop();
                    mRewardEffect = null;
                }
            }
        }

        #region Listeners
        /// <summary>
        /// Stops every active node listening without removing any node.
        /// </summary>
        internal void ClearActiveNodeListeners()
        {
            foreach (ActiveNodeBase node in mActiveNodes)
            {
                node.RemoveListenerFromTracker();
            }
        }

        /// <summary>
        /// Unregisters the four listeners added by the constructor or OnLoadFixup.
        /// </summary>
        public void ClearMemberListeners()
        {
            EventTracker.RemoveListener(mRetestVisibleNodesListener);
            EventTracker.RemoveListener(mObjectDestroyedListener);
            EventTracker.RemoveListener(mSimdescriptionDestroyedListener);
            EventTracker.RemoveListener(mChildTakenBySocialWorkerListener);
        }
        #endregion

        #region Exporting
        /// <summary>
        /// Writes the time as day of week, hour, minute and raw ticks.
        /// </summary>
        public static void DnPExportTime(CustomXmlWriter writer, DateAndTime time)
        {
		    writer.WriteStartElement("Time");
		    writer.WriteElementString("Day", time.DayOfWeek.ToString());
		    writer.WriteElementString("Hour", ((int)time.Hour).ToString());
		    writer.WriteElementString("Minute", ((int)time.Minute).ToString());
		    writer.WriteElementString("ElapsedTicks", time.Ticks.ToString());
		    writer.WriteEndElement();//time
        }

        /// <summary>
        /// Writes an XML dump of this manager when the simulator reports a non-zero file size:
        /// time, actor, displayed nodes, every active node and the scoring history. The file name
        /// is returned either way.
        /// </summary>
        public string Export()
        {
            uint fileSize = 0;
            string outputFile = Simulator.CreateDnPExportFile(ref fileSize);

            // A zero size means nothing is written.
            if (fileSize != 0)
            {
                CustomXmlWriter writer = new CustomXmlWriter(fileSize);
                writer.WriteStartDocument();

                writer.WriteStartElement("DnPExport");
                
                DnPExportTime(writer, SimClock.CurrentTime());

                Actor.DnPExport(writer);

                // Displayed nodes are written only for the active sim, since that section reads
                // the UI model.
                if(this == ActiveDreamsAndPromisesManager)
                {
                    ExportDisplayedNodes(writer);
                }

                writer.WriteStartElement("ActiveNodes");
                foreach(ActiveNodeBase node in mActiveNodes)
                {
                    node.DnPExport(writer);
                }
                writer.WriteEndElement();

                writer.WriteStartElement("History");
                foreach(HistoryNode node in mNodeHistory.Values)
                {
                    node.DnPExport(writer);
                }
                writer.WriteEndElement();

                writer.WriteEndElement();//DnPExport

                writer.WriteEndDocument();

                StyledNotification.Format format = new StyledNotification.Format("DnP Export written to " + outputFile, Actor.ObjectId, StyledNotification.NotificationStyle.kDebugAlert);
                StyledNotification.Show(format);
            }
            return outputFile;
        }

        /// <summary>
        /// Writes the shown dreams and promise slots as the game holds them, then as the UI model
        /// reports them, so the two can be compared. DreamsAndPromisesModel.Singleton must exist.
        /// </summary>
        void ExportDisplayedNodes(CustomXmlWriter writer)
        {
            writer.WriteStartElement("DisplayedNodes");
            writer.WriteStartElement("GamePlay");
            writer.WriteStartElement("Dreams");
            foreach(ActiveDreamNode dream in mDisplayedDreamNodes)
            {
                dream.DnPExport(writer);
            }
            writer.WriteEndElement();
            writer.WriteStartElement("Promises");
            for(int i = 0; i < mPromiseNodes.Length; i++)
            {
                writer.WriteStartElement("Promise" + i);
                // Empty slots are written as the literal "Null".
                if(mPromiseNodes[i] == null)
                {
                    writer.WriteElementString("Node", "Null");
                }
                else
                {
                    mPromiseNodes[i].DnPExport(writer);
                }
                writer.WriteEndElement();//PromiseX
            }
            writer.WriteEndElement();//Promisess
            writer.WriteEndElement();//GamePlay
            writer.WriteStartElement("UI");
            Sims3.UI.Hud.IDreamAndPromise[] exportPromises;
            List<Sims3.UI.Hud.IDreamAndPromise> exportDreams;
            // Reads back what the UI currently holds.
            DreamsAndPromisesModel.Singleton.GetUIData(out exportPromises, out exportDreams);
            writer.WriteStartElement("Dreams");
            foreach(Sims3.UI.Hud.IDreamAndPromise dream in exportDreams)
            {
                ((ActiveDreamNode)dream).DnPExport(writer);
            }
            writer.WriteEndElement();
            writer.WriteStartElement("Promises");
            for(int i = 0; i < exportPromises.Length; i++)
            {
                writer.WriteStartElement("Promise" + i);
                
                ActiveDreamNode node = exportPromises[i] as ActiveDreamNode;

                if(node == null)
                {
                    writer.WriteElementString("Node", "Null");
                }
                else
                {
                    node.DnPExport(writer);
                }
                writer.WriteEndElement();//PromiseX
            }
            writer.WriteEndElement();//Promisess
            writer.WriteEndElement();//UI

            writer.WriteEndElement();//DisplayedNodes
        }
        #endregion

        #region OnLoadFixup
        /// <summary>
        /// Predicate passed to RemoveAll.
        /// </summary>
        private static bool IsNull(ActiveNodeBase node)
        {
            return (node == null);
        }

        /// <summary>
        /// Rebuilds unsaved state after a load: listeners, node validity against the loaded trees,
        /// the reference list, and activation of refreshed trees. A sim left with no active nodes
        /// is set up as new.
        /// </summary>
        public void OnLoadFixup(Dictionary<ulong, ulong> refreshTrees)
        {
            mObjectDestroyedListener = EventTracker.AddListener(EventTypeId.kEventObjectDisposed, ObjectDestroyedDelegate);
            mSimdescriptionDestroyedListener = EventTracker.AddListener(EventTypeId.kDnPSubjectDestroyed, ObjectDestroyedDelegate);
            mChildTakenBySocialWorkerListener = EventTracker.AddListener(EventTypeId.kChildTakenBySocialWorker, ChildTakenBySocialWorkerCallback);
            mRetestVisibleNodesListener = EventTracker.AddListener(EventTypeId.kDnPRetestVisibleNodes, SetToRetestNodesOnNextUpdate);

            // Null entries go first so the checks below can dereference every node.
            mActiveNodes.RemoveAll(IsNull);
            mDreamNodes.RemoveAll(IsNull);
            mDisplayedDreamNodes.RemoveAll(IsNull);
            mSleepingNodes.RemoveAll(IsNull);

            for (int i = mSleepingNodes.Count-1; i >= 0; i--) //Trees loaded from save. Remove nodes that no longer exist.
            {
                ActiveDreamNode node = mSleepingNodes[i];
                // Drops nodes whose instance vanished, whose tree is being refreshed, whose
                // non-timer instance lost its primitive, or which the install does not support.
                if (node.GetNodeInstance() == null || refreshTrees.ContainsKey(node.GetNodeInstance().OwnerTreeId) || (!node.IsTimerNode && node.GetNodeInstance().Primitive == null) || !node.IsSupportedWithCurrentInstall)
                {
                    mSleepingNodes.Remove(node);
                }
            }

            for (int i = mActiveNodes.Count - 1; i >= 0; i--) //Trees loaded from save. Remove nodes that no longer exist.
            {
                ActiveNodeBase node = mActiveNodes[i];
                // Same tests; removed nodes also leave the dream lists and promise slots.
                if (node.GetNodeInstance() == null || refreshTrees.ContainsKey(node.GetNodeInstance().OwnerTreeId) || (!node.IsTimerNode && node.GetNodeInstance().Primitive == null) || !node.IsSupportedWithCurrentInstall)
                {
                    mActiveNodes.RemoveAt(i);
                    node.RemoveListenerFromTracker();
                    ActiveDreamNode dreamNode = node as ActiveDreamNode;
					if (dreamNode != null)
					{
						mDreamNodes.Remove(dreamNode);
                        mDisplayedDreamNodes.Remove(dreamNode);
                        RemoveDisplayedPromiseNode(dreamNode);
					}
                }
            }
            // Promise slots may have changed above, so the crisis type is recomputed.
            MidlifeCrisisManager.UpdateCrisisType(mActor.SimDescription);
            // Rebuilt from mActiveNodes since it is not saved.
            mReferenceList = new Dictionary<NodeReference, List<ActiveNodeBase> >();

            foreach (ActiveNodeBase node in mActiveNodes)
            {
                node.OnLoadFixup();
                AddToReferenceList(node);
            }

            //Add these only after loading the other one. This way we can search for duplicates
            foreach (ulong treeId in refreshTrees.Keys)
            {
                // Keys come from sDreamTrees in PostWorldStartup, so the indexer finds each one.
                AddActiveNode(sDreamTrees[treeId].ActivateTreeForSim(Actor));
            }

            // An empty list after fixup means the sim has nothing left, so it is set up like a new
            // sim.
            if (mActiveNodes.Count == 0)
            {
                SetupForNewSim();
            }
        }

        /// <summary>
        /// Outside edit-in-game mode, asks for a new lifetime wish for any active-household sim
        /// whose unfinished wish the install does not support.
        /// </summary>
        public static void ValidateLifetimeWishes()
        {
            if (Sims3.SimIFace.Environment.HasEditInGameModeSwitch == false && Household.ActiveHousehold != null)//not to be used in test world, disable during migration through CAS
            {
                foreach (Sim sim in Household.ActiveHousehold.AllActors)
                {
                    if (sim.DreamsAndPromisesManager != null && sim.DreamsAndPromisesManager.LifetimeWishNode != null && !sim.SimDescription.HasCompletedLifetimeWish)
                    {
                        if (!sim.DreamsAndPromisesManager.LifetimeWishNode.IsSupportedWithCurrentInstall)
                            UI.HudModel.ShowLifetimeWishDialog(0, sim, false);
                    }
                }
            }

        }
        #endregion

        #region Util
        /// <summary>
        /// Returns false only for a regular dream when slots 1 to 4 are all taken.
        /// </summary>
        private bool AddDisplayedPromiseNode(ActiveDreamNode node)
        {
            if (node.IsMajorWish)
            {
                mPromiseNodes[0] = node;
                return true;
            }
            else
            {
                for (int i = 1; i < kMaxNumPromisedDreams; i++)
                {
                    if (mPromiseNodes[i] == null)
                    {
                        mPromiseNodes[i] = node;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Clears the first slot holding this node and reports whether one did; null returns false.
        /// </summary>
        public bool RemoveDisplayedPromiseNode(ActiveDreamNode node)
        {
            if (node != null)
            {
                for (int i = 0; i < kMaxNumPromisedDreams; i++)
                {
                    if (mPromiseNodes[i] == node)
                    {
                        mPromiseNodes[i] = null;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Counts slot 0 as taken whenever the sim has no unfinished lifetime wish, otherwise only
        /// when filled. An unfinished wish in slot 0 with three regular promises gives 4; no wish
        /// and four regular promises give 5, so PromiseDream refuses.
        /// </summary>
        public int NumPromisedDreams()
        {
            int ret = (!mActor.SimDescription.HasCompletedLifetimeWish && mActor.SimDescription.LifetimeWish != 0) ? 0 : 1;
            for (int i = ret; i < kMaxNumPromisedDreams; i++)
            {
                if (mPromiseNodes[i] != null)
                    ret++;
            }
            return ret;
        }
        #endregion

        /// <summary>
        /// Schedules the retest alarm, works out once per session which non-feeder trees are new or
        /// changed, runs OnLoadFixup on every sim with a manager, records the current hashes and
        /// refreshes the active sim's UI. A saved hash of 10 against a loaded 12 marks that tree;
        /// with no saved table every non-feeder tree is marked.
        /// </summary>
        public static void PostWorldStartup()
        {
            sRetestVisibleNodesAlarm = AlarmManager.Global.AddAlarmRepeating(kHoursBetweenRetestingVisibleNodes, TimeUnit.Hours,
                new AlarmTimerCallback(RetestNodesAlarmCallback), kHoursBetweenRetestingVisibleNodes, TimeUnit.Hours,
                "DnPManager Retest VisibleNodesAlarm", AlarmType.NeverPersisted, null);

            // Stays empty after the first call of a session, so later calls fix up without
            // re-activating trees.
            Dictionary<ulong, ulong> treesToRefresh = new Dictionary<ulong, ulong>();
            if (sTreesRefreshedThisSession == false)
            {
                sTreesRefreshedThisSession = true;
                foreach (DreamTree tree in sDreamTrees.Values)
                {
                    if (!IsCasFeederTree(tree.Id))
                    {
                        uint hashValue;
                        if(sSavedTreeHashes == null || !sSavedTreeHashes.TryGetValue(tree.Id, out hashValue))
                        {
                            treesToRefresh.Add(tree.Id, tree.Id);
                        }
                        else
                        {
                            if(hashValue != tree.Hash)
                            {
                                treesToRefresh.Add(tree.Id, tree.Id);
                            }
                        }
                    }
                }
            }

            /*
             * Loop to fix up any trees that have been made or updated since last saving. Create a hash value on load and compare to see if it changed.
             */

            foreach (Sim sim in LotManager.Actors)
            {    
                if (sim.DreamsAndPromisesManager != null)
                {
                    sim.DreamsAndPromisesManager.OnLoadFixup(treesToRefresh);
                }
            }

            // Replaced wholesale with every loaded tree's hash, feeders included.
            sSavedTreeHashes = new Dictionary<ulong, uint>();
            foreach (DreamTree tree in sDreamTrees.Values)
            {
                sSavedTreeHashes.Add(tree.Id, tree.Hash);
            }
            
            DreamsAndPromisesManager activeManager = ActiveDreamsAndPromisesManager;
            if(activeManager != null)
                activeManager.Refresh();
        }

        /// <summary>
        /// Clears the hash table and cancels the alarm if one is scheduled.
        /// </summary>
        public static void PostWorldShutdown()
        {
            sSavedTreeHashes = null;

            if (sRetestVisibleNodesAlarm != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.Global.RemoveAlarm(sRetestVisibleNodesAlarm);
                sRetestVisibleNodesAlarm = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// Registers a ready one-off dream, adds it to the candidates and shows it if it falls
        /// within the first three.
        /// </summary>
        public ActiveDreamNode AddOneOffDream(ActiveDreamNode node)
        {
            AddActiveNode(node);
            mDreamNodes.Add(node);
            RefreshDisplayedDreams();

            return node;
        }

        /// <summary>
        /// One-off dream with an empty subject, input number 0 and the default social action.
        /// </summary>
        public ActiveDreamNode AddOneOffDream(DreamNames dream, float fulfillment)
        {
            ActiveDreamNode node = CreateOneOffDream((uint)dream, 0, fulfillment, ActiveNodeBase.NodeSubject.Create(), SocialNodeInstance.SocialAction.DefaultSocial);
            AddOneOffDream(node);

            return node;
        }

        public ActiveDreamNode CreateOneOffDream(uint id, int inputNumber, float fulfillment, ActiveNodeBase.NodeSubject subject, SocialNodeInstance.SocialAction socialAction)
        {
            return CreateOneOffDream(mActor, id, inputNumber, fulfillment, subject, socialAction);
        }

        /// <summary>
        /// Clones the default instance for the primitive and creates an active node marked one-off
        /// with the given subject; the id must name a loaded primitive.
        /// </summary>
        public static ActiveDreamNode CreateOneOffDream(Sim actor, uint id, int inputNumber, float fulfillment, ActiveNodeBase.NodeSubject subject, SocialNodeInstance.SocialAction socialAction)
        {
            SocialNodeInstance clonedNode = CreateOneOffDreamInstance(id, inputNumber, fulfillment, socialAction);
            ActiveDreamNode node = clonedNode.CreateNode(actor, null, true) as ActiveDreamNode;
            node.IsOneOffNode = true;
            node.SetSubject(subject);
            return node;
        }

        /// <summary>
        /// Null when the primitive is not loaded; otherwise a clone of the default instance with
        /// fulfillment, number and action set.
        /// </summary>
        public static SocialNodeInstance CreateOneOffDreamInstance(uint id, int inputNumber, float fulfillment, SocialNodeInstance.SocialAction socialAction)
        {
            DreamNodePrimitive primitive;
            if (!sNodePrimitves.TryGetValue(id, out primitive))
                return null;

            SocialNodeInstance clonedNode = DreamNodeInstanceBase.CloneDefault(primitive);
            clonedNode.Fulfillment = fulfillment;
            clonedNode.InputNumber = inputNumber;
            clonedNode.Action = socialAction;

            return clonedNode;
        }

        /// <summary>
        /// Like CreateOneOffDream but passes false as CreateNode's third argument and returns null
        /// for an unknown id.
        /// </summary>
        public ActiveDreamNode DebugCreateOneOffDream(uint id, int inputNumber, float fulfillment, ActiveNodeBase.NodeSubject subject, SocialNodeInstance.SocialAction socialAction)
        {
            DreamNodePrimitive primitive;
            if (!sNodePrimitves.TryGetValue(id, out primitive))
                return null;

            SocialNodeInstance clonedNode = DreamNodeInstanceBase.CloneDefault(primitive);
            clonedNode.Fulfillment = fulfillment;
            clonedNode.InputNumber = inputNumber;
            clonedNode.Action = socialAction;

            ActiveDreamNode node = clonedNode.CreateNode(mActor, null, false) as ActiveDreamNode;
            node.IsOneOffNode = true;
            node.SetSubject(subject);

            return node;
        }

        /// <summary>
        /// Unless told to skip it, auto-satisfy or major completion counts as satisfied,
        /// kBecomeActive goes on to the feedback function, and any other result fails.
        /// </summary>
        public static bool RunFeedbackFunction(ActiveDreamNode node, Event e, bool ignoreCheckFunction)
        {
            //Node.Test() calls this check function from within it. So this is preventative if you want to call custom feedback function on a node.
            if (!ignoreCheckFunction)
            {
                ActiveNodeBase.CheckResult result = node.RunCheckFunction();
                if (result == ActiveNodeBase.CheckResult.kAutoSatisfy || result == ActiveNodeBase.CheckResult.kMajorDreamComplete)
                    return true;
                else if (result != ActiveNodeBase.CheckResult.kBecomeActive)
                    return false;
            }

            return node.RunStandaloneFeedbackFunction(e);
        }

        /// <summary>
        /// Set of primitive ids used by at least one visible instance in any loaded tree; every
        /// value is true.
        /// </summary>
        public static Dictionary<uint, bool> GetVisibleDreamList()
        {
            Dictionary<uint, bool> dreamList = new Dictionary<uint, bool>();

            foreach (DreamTree tree in sDreamTrees.Values)
            {
                foreach (DreamNodeInstanceBase instance in tree.Nodes)
                {
                    if (instance.IsVisible && !dreamList.ContainsKey(instance.PrimitiveId))
                    {
                        dreamList.Add(instance.PrimitiveId, true);
                    }
                }
            }
            return dreamList;
        }

        /// <summary>
        /// Primary icon keys of shown and promised dreams, skipping invalid thumbnails.
        /// </summary>
        public List<object> GetIconsForBalloon()
        {
            List<object> icons = new List<object>();
            
            foreach(ActiveNodeBase active in mDisplayedDreamNodes)
            {
                ActiveDreamNode dream = active as ActiveDreamNode;
                if(dream != null)
                {
                    ThumbnailKey key = dream.PrimaryIcon;
                    if(key != ThumbnailKey.kInvalidThumbnailKey)
                        icons.Add(key.mDescKey);
                }
            }

            foreach(ActiveDreamNode dream in mPromiseNodes)
            {
                if(dream != null)
                {
                    ThumbnailKey key = dream.PrimaryIcon;
                    if(key != ThumbnailKey.kInvalidThumbnailKey)
                        icons.Add(key.mDescKey);
                }
            }

            return icons;
        }

        /// <summary>
        /// Calls ResetDnP on every member of the active household, which must exist.
        /// </summary>
        public static void ResetSelectableFamilyDnP()
        {
            foreach (Sim sim in Household.ActiveHousehold.AllActors)
            {
                if (sim != null)
                {
                    sim.ResetDnP();
                }
            }
        }

        /// <summary>
        /// Either flag is only ever turned on here and cleared by Update; the manager joins
        /// sNeedToUpdateList at most once.
        /// </summary>
        public void SetToUpdate(bool fullUpdate, bool forceFullRefresh)
        {
            if (fullUpdate)
                mFullUpdate = true;
            if (forceFullRefresh)
                mShouldRefreshOnUpdate = true;
            
            if (!sNeedToUpdateList.Contains(this))
            {
                sNeedToUpdateList.Add(this);
            }
        }

        /// <summary>
        /// Checks the UI against game state: same array length, slots 1 to 4 identical by
        /// reference, and shown dreams equal as multisets both ways. [A, B] against [B, A] passes;
        /// [A, A] against [A, B] fails.
        /// </summary>
        public bool VerifyUI(Sims3.UI.Hud.IDreamAndPromise[] promises, List<Sims3.UI.Hud.IDreamAndPromise> dreams)
        {
            if(promises.Length != mPromiseNodes.Length)
                return false;

            // Slot 0 is not compared.
            for(int i = 1; i < mPromiseNodes.Length; i++)
            {
                if(promises[i] != mPromiseNodes[i])
                    return false;
            }

            if(dreams.Count != mDisplayedDreamNodes.Count)
                return false;

            List<Sims3.UI.Hud.IDreamAndPromise> tempList = new List<Sims3.UI.Hud.IDreamAndPromise>(dreams);
            foreach(ActiveDreamNode node in mDisplayedDreamNodes)
            {
                if(!tempList.Remove(node))
                    return false;
            }

            if(tempList.Count != 0)
                return false;

            List<ActiveDreamNode> tempList2 = new List<ActiveDreamNode>(mDisplayedDreamNodes);
            
            foreach(Sims3.UI.Hud.IDreamAndPromise dream in dreams)
            {
                ActiveDreamNode node = dream as ActiveDreamNode;
                if(!tempList2.Remove(node))
                    return false;
            }

            if(tempList2.Count != 0)
                return false;

            return true;
        }

        /// <summary>
        /// True if any of six listed dreams is promised or shown.
        /// </summary>
        public bool HasDreamToLearnAboutSomeoneBeingRich()
        {
            if (SimHasDream(DreamNames.find_out_if_var_sim_is_rich_or_not, false) ||
                  SimHasDream(DreamNames.have_num_rich_friends, false) ||
                  SimHasDream(DreamNames.learn_var_sim_is_not_rich, false) ||
                  SimHasDream(DreamNames.learn_var_sim_is_rich, false) ||
                  SimHasDream(DreamNames.major_dream_marry_a_rich_sim_and_see_their_ghost, false) ||
                  SimHasDream(DreamNames.marry_a_rich_sim, false))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Queues a completion for the next update; PartialUpdate processes it, or a full Update
        /// that completes the node removes it.
        /// </summary>
        public void AddCompletedNode(ActiveDreamNode node)
        {
            mCompletedNodes.Add(node);
        }

        /// <summary>
        /// Returns whether the node was queued.
        /// </summary>
        private bool RemoveCompletedNode(ActiveDreamNode node)
        {
            return mCompletedNodes.Remove(node);
        }

        /// <summary>
        /// Rekeys SimDescription keys in mPotentialRemovalNodes to their ids, matching the keys
        /// AddActiveNode uses. Keys are gathered first because the dictionary cannot change while
        /// enumerated; Add throws if the id is already a key.
        /// </summary>
        public void PersistPostLoad()
        {
            //Going to store the sims as their sim description. If sim is spawned again after loading, store reference to the new sim and associate that to the original sim description.

            List<SimDescription> foundSims = new List<SimDescription>();

            foreach(object key in mPotentialRemovalNodes.Keys)
            {
                SimDescription simkey = key as SimDescription;
                if(simkey != null)
                {
                    foundSims.Add(simkey);
                }
            }

            foreach(SimDescription description in foundSims)
            {
                List<ActiveDreamNode> nodes = mPotentialRemovalNodes[description];
                mPotentialRemovalNodes.Remove(description);
                mPotentialRemovalNodes.Add(description.SimDescriptionId, nodes);
            }
        }

        #region Debug

        /// <summary>
        /// Slot index of the node, or -1 when it is not promised.
        /// </summary>
        internal int GetPromiseIndex(ActiveNodeBase n)
        {
            for (int i = 0; i < mPromiseNodes.Length; i++)
            {
                if (n == mPromiseNodes[i])
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// True when the node is currently shown.
        /// </summary>
        internal bool IsDreamInUiStagingArea(ActiveNodeBase n)
        {
            ActiveDreamNode node = n as ActiveDreamNode;
            return node != null && mDisplayedDreamNodes.Contains(node);
        }

        /// <summary>
        /// Writes a slot directly, without the checks PromiseDream makes.
        /// </summary>
        internal void DebugSetPromise(int i, ActiveDreamNode activeDreamNode)
        {
            mPromiseNodes[i] = activeDreamNode;
        }

        /// <summary>
        /// Adds a candidate without activating or deduplicating it.
        /// </summary>
        internal void DebugSetAsVisibleDream(ActiveDreamNode activeDreamNode)
        {
            mDreamNodes.Add(activeDreamNode);
        }

        #endregion

        /// <summary>
        /// A candidate child with its test result and advertisement weight; as IWeightable it feeds
        /// the weighted pick in SelectDreamsToDisplay, which sets WasSelected. The weight parts are
        /// kept for the debug export.
        /// </summary>
        public class ScoredNode : IWeightable
        {
            private ActiveNodeBase mNode;
            private float mTotalWeight;
            private ActiveNodeBase.CheckResult mCheckResult;
            public float LifetimeWeight;
            public float AdWeight;
            public bool WasSelected;
            public ActiveDreamNode.WeightData weightData = new ActiveDreamNode.WeightData();

            public ScoredNode(ActiveNodeBase.CheckResult result, ActiveNodeBase node)
            {
                mCheckResult = result;
                mNode = node;
            }

            /// <summary>
            /// Weight stays 0 until ScoreChildren sets it, which keeps the node out of selection.
            /// </summary>
            public void SetTotalWeight(float value)
            {
                mTotalWeight = value;
            }

            public float Weight
            {
                get { return mTotalWeight; }
            }

            public ActiveNodeBase Node
            {
                get { return mNode; }
            }

            public ActiveNodeBase.CheckResult CheckResult
            {
                get { return mCheckResult; }
            }

            /// <summary>
            /// Writes the result, weights, component scores and whether the node was chosen,
            /// followed by the node itself.
            /// </summary>
            internal void DnPExport(CustomXmlWriter writer)
            {
                writer.WriteStartElement("ScoredNode");
                writer.WriteElementString("CheckResult", mCheckResult.ToString());
                writer.WriteStartElement("Advertisment");
                writer.WriteElementString("LifetimeWeight", LifetimeWeight.ToString());
                writer.WriteElementString("AdvertismentWeight", AdWeight.ToString());
                writer.WriteElementString("FinalScore", mTotalWeight.ToString());
                writer.WriteStartElement("ComponentScores");
                writer.WriteElementString("Skill", weightData.SkillScore.ToString());
                writer.WriteElementString("Age", weightData.AgeScore.ToString());
                writer.WriteElementString("Career", weightData.CareerScore.ToString());
                writer.WriteElementString("Trait", weightData.TraitScore.ToString());
                writer.WriteElementString("Mood", weightData.MoodScore.ToString());
                writer.WriteElementString("Relationship", weightData.RelationshipScore.ToString());
                writer.WriteEndElement();//ComponentScores
                writer.WriteEndElement();//Advertisment
                writer.WriteElementString("WasSelected", WasSelected.ToString());
                mNode.DnPExport(writer);
                writer.WriteEndElement();//ScoredNode
            }
        }

    }
}
