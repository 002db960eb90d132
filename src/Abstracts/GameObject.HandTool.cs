/*
 * Gives game objects shared component accessors, lists of the Sims that refer to or use them,
 * tooltip text and environment scoring, and the hooks the Hand Tool calls while the player picks
 * up, moves, slots, drops and places objects. The public ...Base methods run checks or bookkeeping
 * common to all objects around a matching virtual method, so subclasses that override the virtual
 * method add to the shared rules instead of replacing them. Pickup, placement, slotting and
 * drag-drop checks all read the static restriction mode, the active build-buy lot and the active
 * Sim. Pickup and placement also keep static build-buy state: a map of picked-up objects, a list
 * of new purchases and the previous movement parent, which pickup resets before movement reads it.
 */
#region Using declarations
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.StoreSystems;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
#endregion

namespace Sims3.Gameplay.Abstracts
{
    public abstract partial class GameObject : ScriptObject, IGameObject, IObjectUI, IExportableContent
    {
        #region Components

        /// <summary>
        /// Each accessor in this region calls GetComponent on every read and keeps no cache, so a
        /// component added or removed later shows up at once; the value is null when the object
        /// lacks that component, which is why callers below test it before use.
        /// </summary>
        public RoutingComponent RoutingComponent
        {
            get
            {
                return GetComponent<RoutingComponent>();
            }
        }

        public OverlayComponent OverlayComponent
        {
            get
            {
                return GetComponent<OverlayComponent>();
            }
        }

        public NameComponent NameComponent
        {
            get
            {
                return GetComponent<NameComponent>();
            }
        }

        public PlantableComponent Plantable
        {
            get
            {
                return GetComponent<PlantableComponent>();
            }
        }

        public FertilizerComponent FertilizerComp
        {
            get
            {
                return GetComponent<FertilizerComponent>();
            }
        }

        public PartComponent PartComponent
        {
            get
            {
                // Falls back to the sittable component when there is no plain part component; the
                // assignment compiles, so SittableComponent is a kind of PartComponent and seats
                // are reached through the same accessor.
                PartComponent part = GetComponent<PartComponent>();
                if (part == null)
                {
                    part = GetComponent<SittableComponent>();
                }
                return part;
            }
        }

        public PortalComponent PortalComponent
        {
            get
            {
                return GetComponent<PortalComponent>();
            }
        }

        public ComeAndSeeComponent ComeAndSee
        {
            get
            {
                return GetComponent<ComeAndSeeComponent>();
            }
        }

        public HarvestableComponent HarvestableComponent
        {
            get
            {
                return GetComponent<HarvestableComponent>();
            }
        }

        public UpgradableComponent UpgradableComponent
        {
            get
            {
                return GetComponent<UpgradableComponent>();
            }
        }

        public ObjectOwnerComponent ObjectOwnerComponent
        {
            get
            {
                return GetComponent<ObjectOwnerComponent>();
            }
        }

        public ScienceComponent ScienceComponent
        {
            get
            {
                return GetComponent<ScienceComponent>();
            }
        }

        public SandsOfUnderstandingComponent SandsOfUnderstandingComponent
        {
            get
            {
                return GetComponent<SandsOfUnderstandingComponent>();
            }
        }

        public AdventureFXComponent AdventureFXComponent
        {
            get
            {
                return GetComponent<AdventureFXComponent>();
            }
        }

        public OpportunitySetupObjectComponent OpportunitySetupObjectComponent
        {
            get
            {
                return GetComponent<OpportunitySetupObjectComponent>();
            }
        }

        public MaintenanceComponent MaintenenceComponent
        {
            get
            {
                return GetComponent<MaintenanceComponent>();
            }
        }

        public BoobyTrapComponent BoobyTrapComponent
        {
            get
            {
                return GetComponent<BoobyTrapComponent>();
            }
        }

        public CatHuntingComponent CatHuntingComponent
        {
            get
            {
                return GetComponent<CatHuntingComponent>();
            }
        }

        public ResortStaffedObjectComponent ResortStaffedObjectComponent
        {
            get
            {
                return GetComponent<ResortStaffedObjectComponent>();
            }
        }
        #endregion Components

        #region Member Methods/Properties.
        public uint GetNumSpeedTree()
        {
            return World.GetNumSpeedTree(ObjectId);
        }

        //these are objects that reference me...
        public void AddToReferenceList(Sim actor)
        {
            // Uses List.Add, so the same Sim can appear more than once if it is added twice;
            // GetUniqueReferenceList exists to collapse those repeats.
            mReferenceList.Add(actor);
        }

        public void RemoveFromReferenceList(Sim actor)
        {
            // List.Remove drops only the first matching entry, so a Sim added twice stays listed
            // until it is removed twice; removing a Sim that is not listed does nothing.
            mReferenceList.Remove(actor);
        }

        //these are objects that reference me...
        public List<Sim> ReferenceList
        {
            get
            {
                return mReferenceList;
            }
        }

        /// <summary>
        /// Builds a new list that keeps the first occurrence of each Sim in its original order; for
        /// a reference list of A, B, A the result is A, B. The Contains check makes the cost grow
        /// with the square of the list length.
        /// </summary>
        public List<Sim> GetUniqueReferenceList()
        {
            List<Sim> results = new List<Sim>();
            foreach (Sim reference in mReferenceList)
            {
                if (!results.Contains(reference))
                {
                    results.Add(reference);
                }
            }
            return results;
        }

        public int GetNumUniqueReferences()
        {
            return GetUniqueReferenceList().Count;
        }

        /// <summary>
        /// True as soon as any referencing Sim is selectable; an empty list gives false.
        /// </summary>
        public bool IsSelectableSimInReferenceList()
        {
            foreach (Sim actor in mReferenceList)
            {
                if (actor.IsSelectable)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Records the Sim as a user and then lets a science component, if present, react to the
        /// new user; overrides should keep this call so both steps still run.
        /// </summary>
        public virtual void AddToUseList(Sim a)
        {
            mActorsUsingMe.Add(a);

            ScienceComponent sci = ScienceComponent;
            if (sci != null)
            {
                sci.OnAddToUseList(a);
            }
        }

        public virtual void RemoveFromUseList(Sim a)
        {
            // Also takes the Sim out of the SimLine queue when the object has one, so a Sim that
            // stops using the object does not keep its place in line.
            mActorsUsingMe.Remove(a);

            ScienceComponent sci = ScienceComponent;
            if (sci != null)
            {
                sci.OnRemoveFromUseList(a);
            }

            if (this.SimLine != null)
            {
                this.SimLine.RemoveFromQueue(a);
            }
        }

        /// <summary>
        /// Empties the list without notifying the science component or the SimLine, unlike
        /// RemoveFromUseList.
        /// </summary>
        public virtual void ClearUseList()
        {
            mActorsUsingMe.Clear();
        }

        // these are actors that one of my interactions is using
        public List<Sim> ActorsUsingMe
        {
            get
            {
                return mActorsUsingMe;
            }
        }

        /// <summary>
        /// Builds a fresh list on each read, one description per user in the same order, so editing
        /// the result does not change the users.
        /// </summary>
        public List<SimDescription> ActorsUsingMeAsSimDescriptions
        {
            get
            {
                List<SimDescription> result = new List<SimDescription>();
                foreach (Sim actor in ActorsUsingMe)
                {
                    result.Add(actor.SimDescription);
                }

                return result;
            }
        }

        public bool IsActorUsingMe(Sim a)
        {
            return mActorsUsingMe.Contains(a);
        }

        /// <summary>
        /// Returns the first user that is not the given Sim, or null when no such user exists; with
        /// users A and B, passing A returns B.
        /// </summary>
        public Sim OtherActor(Sim me)
        {
            foreach (Sim a in mActorsUsingMe)
            {
                if (a != me) return a;
            }
            return null;
        }

        public List<Sim> GetReferrersUsersAndContainedActors()
        {
            return GetReferrersUsersAndContainedActors(null);
        }

        /// <summary>
        /// Gathers referrers, routing referrers, users and Sims held in containment slots,
        /// recursing into contained non-Sim objects. The dictionary serves as a set so a Sim found
        /// several ways appears once, and the skipped actor is removed only after the whole gather,
        /// so it is excluded even when found in a nested object.
        /// </summary>
        public List<Sim> GetReferrersUsersAndContainedActors(Sim actorToSkip)
        {
            Dictionary<Sim, bool> set = new Dictionary<Sim, bool>();

            AddReferrersUsersAndContainedActors(set, this);

            if (actorToSkip != null)
            {
                set.Remove(actorToSkip);
            }

            return new List<Sim>(set.Keys);
        }

        private static void AddReferrersUsersAndContainedActors(Dictionary<Sim, bool> set, GameObject obj)
        {
            foreach (Sim actor in obj.ReferenceList)
            {
                set[actor] = true;
            }
            if (obj.RoutingReferenceList != null)
            {
                foreach (Sim actor in obj.RoutingReferenceList)
                {
                    set[actor] = true;
                }
            }

            foreach (Sim actor in obj.ActorsUsingMe)
            {
                set[actor] = true;
            }

            // A contained Sim is added directly and not searched further; any other contained
            // object is searched recursively with the same rules, so Sims held by nested objects
            // are found too.
            foreach (GameObject o in obj.GetContainedObjectList<IGameObject>(obj.GetContainmentSlots()))
            {
                Sim s = o as Sim;
                if (s == null)
                {
                    AddReferrersUsersAndContainedActors(set, o);
                }
                else
                {
                    set[s] = true;
                }
            }
        }
        #endregion

        #region Tooltip
        /// <summary>
        /// Reads the static debug flag that ToTooltipString checks; ToggleToStringDebugOutput flips
        /// it for every object at once.
        /// </summary>
        public static bool IsDebugTooltipString()
        {
            return sDebugTooltipString;
        }

        public static void ToggleToStringDebugOutput()
        {
            sDebugTooltipString = !sDebugTooltipString;
        }

        public virtual string ToTooltipString()
        {
            // In debug mode the text shows the object id as 16 hex digits, the resource key, the
            // class name, ToString, the lot id (0 when the object has no current lot), the level,
            // the room id and the value.
            if (GameObject.sDebugTooltipString)
            {
                string result = string.Format("{0:x16},{1:s}={2:s}, {3:s}, LotId: {4:x16}, Level: {5:d}, RoomId:{6:d}, Value: ${7:d}",
                    Proxy.ObjectId.Value, GetResourceKey(), GetClassName(), this.ToString(), (LotCurrent != null ? LotCurrent.LotId : 0),
                    this.Level, this.RoomId, this.Value);
                return result;
            }
            else
            {
                // Outside debug mode an owner component, when present, builds the text from the
                // catalog name; otherwise the catalog name is shown as is.
                ObjectOwnerComponent component = ObjectOwnerComponent;
                if (component != null)
                {
                    return component.ToTooltipString(CatalogName);
                }
                else
                {
                    return CatalogName;
                }
            }
        }

        public virtual ulong ShouldShowTooltip(Vector2 mousePosition, WindowBase mousedOverWindow)
        {
            // Returns 0 while the pie menu is open and the object id otherwise.
            if (PieMenu.IsVisible())
            {
                return 0;
            }
            return Proxy.ObjectId.Value;
        }

        public virtual Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
        {
            // Fires the hover handler with the scene window's last mouse-move pick, then returns
            // null, so no tooltip object is built here.
            TriggerOnHover();

            return null;
        }

        public void TriggerOnHover()
        {
            SceneMgrWindow win = UIManager.GetSceneWindow();
            OnHover(win.GetPreviousMouseMovePickArgs().mMouseEvent, win.GetPreviousMouseMovePickArgs().AsGameObjectHit());
        }

        public void NotifyTooltipHidden()
        {
        }

        public virtual bool UseDefaultTiming(ref float startTime, ref float timeoutTime, ref float transitionTime)
        {
            bool result = true;

            if (!result)
            {
                startTime = TooltipManager.TOOLTIP_DEFAULT_START_TIME;
                timeoutTime = TooltipManager.TOOLTIP_DEFAULT_TIMEOUT_TIME;
                transitionTime = TooltipManager.TOOLTIP_DEFAULT_TRANSITION_TIME;
            }

            return result;
        }

        #endregion Tooltips

        #region Environment Score
        /// <summary>
        /// Scores the object for the given Sim: a sculpture component supplies its own score;
        /// otherwise dirt and breakage add penalties. Char adds a penalty in both cases. An object
        /// found neither dirty, broken nor charred, and without a sculpture, gets the flat tuning
        /// score instead, and the Snob multiplier and any science boost are applied last.
        /// </summary>
        public virtual float GetEnvironmentScore(Sim mSim)
        {
            float environmentScore = 0.0f;
            bool clean = true;//true unless the object is broken or dirty
            if (SculptureComponent == null)
            {
                //Handle dirty/clean logic
                CleanableComponent cleanableComponent = Cleanable;
                if (cleanableComponent != null && cleanableComponent.VisuallyDirty)
                {
                    // Marking the object unclean here keeps the flat clean score from overwriting
                    // the dirt result later, so even a Slob's 0 stands rather than being replaced.
                    clean = false;
                    //Get the object's dirty value and attribute it to the sim
                    float environmentScoreDirty = (cleanableComponent.VisualDirtyState == CleanableComponent.DirtyState.Dirty) ? EnvironmentScore.DirtyEnvironmentScore : EnvironmentScore.VeryDirtyEnvironmentScore;

                    //Check if Slob or Neat sim
                    if (mSim.TraitManager.HasElement(TraitNames.Slob))
                    {
                        environmentScore = 0;
                    }
                    else if (mSim.TraitManager.HasElement(TraitNames.Neat))
                    {
                        // Neat Sims feel dirt more strongly; if the dirty score were -2 and the
                        // scalar 1.5, the result would be -3 before any breakage or char penalty
                        // is added.
                        environmentScore = environmentScoreDirty * EnvironmentScore.NeatTraitDirtyPenaltyScalar;
                    }
                    else
                    {
                        environmentScore = environmentScoreDirty;
                    }
                }

                //Handle broken logic
                RepairableComponent repairableComponent = Repairable;
                if (repairableComponent != null && repairableComponent.Broken)
                {
                    clean = false;
                    // Added to any dirt score already set, so a dirty and broken object carries
                    // both penalties.
                    environmentScore += EnvironmentScore.BrokenPenalty;
                }
            }
            else
            {
                environmentScore = SculptureComponent.GetEnvironmentScore(mSim);
                // Clearing the flag keeps the sculpture's own score from being replaced by the
                // flat clean score.
                clean = false;
            }

            if (Charred)
            {
                clean = false;
                environmentScore += EnvironmentScore.CharredPenalty;
            }
            if (clean)
            {
                // Replaces the score rather than adding to it; this only happens when no dirt,
                // breakage, char or sculpture was found.
                environmentScore = EnvironmentTuning.EnvironmentScore;
            }
            if (mSim.HasTrait(TraitNames.Snob) == true)
            {
                // The multiplier runs after the penalties and the clean score are settled, so it
                // scales whichever value was chosen; the science boost after it is added unscaled.
                environmentScore *= TraitTuning.SnobTraitEnvironmentScoreMultiplier;
            }
            ScienceComponent c = ScienceComponent;
            if (c != null)
            {
                environmentScore += c.EnvironmentScoreBoost;
            }
            return environmentScore;
        }
        #endregion Environment Score

        #region Hand Tool
        protected virtual bool HandToolRestrictInteractions()
        {
            // Any restriction mode other than RestrictNone blocks user pickup, placement and
            // drag-drop for every object, before any per-object rule runs.
            return (GameObject.sBuildBuyRestrictionMode != BuildBuyRestrictionMode.RestrictNone);
        }

        public static bool IsBuildBuyRestrictedForStageSetup()
        {
            return (GameObject.sBuildBuyRestrictionMode == BuildBuyRestrictionMode.RestrictShowStage);
        }

        public bool HandToolAllowIntersectionBase(IGameObject objectToIntersect, Matrix44 testMatrix, bool bThisObjectShifted)
        {
            return HandToolAllowIntersection(objectToIntersect, testMatrix, bThisObjectShifted);
        }

        public virtual bool HandToolAllowIntersection(IGameObject objectToIntersect, Matrix44 testMatrix, bool bThisObjectShifted)
        {
            return false;
        }

        protected virtual bool HandToolAllowUserPickupOnCommunityLot()
        {
            return false;
        }

        protected virtual bool HandToolAllowPickupOnOtherResidentialLots()
        {
            return false;
        }

        public void DisableHandToolUserPickup()
        {
            // Pickup is blocked while this count is above zero, so each DisableHandToolUserPickup
            // needs a matching EnableHandToolUserPickup before the object can be picked up again.
            mHandToolUserPickupRequestCount++;
        }

        public void EnableHandToolUserPickup()
        {
            // The guard ignores an enable with no pending disable, so the count never drops below
            // zero.
            if (mHandToolUserPickupRequestCount > 0)
            {
                mHandToolUserPickupRequestCount--;
            }
        }

        /// <summary>
        /// Checks run in order and the first refusal wins: global restriction, pending disable
        /// requests, play flow, edit town (decided by the controller), video capture and in-use
        /// state, then lot rules when the object is not on the active build-buy lot, harvestable
        /// and unfinished-sculpture cases, and finally build-buy or live-drag rules. Most paths
        /// that allow pickup end by asking the virtual HandToolAllowUserPickup.
        /// </summary>
        public bool HandToolAllowUserPickupBase()
        {
            if (HandToolRestrictInteractions())
            {
                return false;
            }

            if (mHandToolUserPickupRequestCount != 0)
            {
                return false;
            }
            else if (GameStates.IsPlayFlowState)
            {
                return false;
            }
            else if (GameStates.IsEditTownState)
            {
                return Sims3.UI.GameEntry.EditTownController.CanPickupObjectInNeighborhoodPloppablesMode(Product);
            }
            else if (VideoGrabHelper.InUse)
            {
                return false;
            }
            else if (!IsSafeToDelete())
            {
                return false;
            }
            else if ((LotManager.sActiveBuildBuyLot == null) || (LotManager.sActiveBuildBuyLot != LotCurrent))
            {
                // On community or world lots, or when the object sits in an inventory, an active
                // Sim whose home lot is not the object's owner lot may pick it up only if the
                // inventory allows removal or both community-lot and per-object overrides agree.
                if (LotCurrent.IsCommunityLot || LotCurrent.IsWorldLot || ((ItemComp != null) && (ItemComp.InventoryParent != null)))
                {
                    if ((Sim.ActiveActor != null) && (Sim.ActiveActor.LotHome != mOwnerLot))
                    {
                        bool allowedFromInventory = false;
                        if ((ItemComp != null) && (ItemComp.InventoryParent != null))
                        {
                            ITreasureChest chest = ItemComp.InventoryParent.Owner as ITreasureChest;
                            if (chest != null)
                            {
                                allowedFromInventory = chest.CanItemsBeRemovedFromInventory();
                            }
                            //fixing the Live drag issue of picking up inventory items from objects on the comunity lot
                            if (ItemComp.InventoryParent.Owner is ILiveDragOutOfMyInventoryAvailableOnCommunityLot)
                            {
                                allowedFromInventory = true;
                            }
                        }
                        if (!allowedFromInventory && ((!HandToolAllowUserPickupOnCommunityLot()) || (!HandToolAllowUserPickup())))
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    if ((Sim.ActiveActor != null) && (!LotCurrent.CanSimTreatAsHome(Sim.ActiveActor)))
                    {
                        // On a residential lot the active Sim cannot treat as home, the per-type
                        // override decides alone and the later checks are skipped.
                        return HandToolAllowPickupOnOtherResidentialLots();
                    }
                }
            }

            if (HarvestableComponent != null) // do not allow pickup of ready to harvest resource object
            {
                return false;
            }

            if (SculptureComponent != null)
            {
                ISculptingStation station = Parent as ISculptingStation;
                if (station != null && station.HasFinishedSculpture() == false)
                {
                    return false;
                }
            }

            // In build-buy the virtual override decides. Outside it, pickup needs live dragging
            // enabled, and the flag below stays true only when no referencing Sim's head
            // interaction targets this object while it is in the world; otherwise the method falls
            // through to false.
            if (LotManager.sIsBuildBuyModeOn && GameStates.IsBuildBuyLikeState)
            {
                return HandToolAllowUserPickup();
            }
            else
            {
                if (IsLiveDraggingEnabled())
                {
                    bool isBeingUsed = true;

                    foreach (Sim actor in mReferenceList)
                    {
                        InteractionInstance interaction = actor.InteractionQueue.GetHeadInteraction();
                        if ((interaction != null) && (interaction.Target == this) && InWorld)
                        {
                            isBeingUsed = false;
                        }
                    }

                    if (isBeingUsed)
                    {
                        return HandToolAllowUserPickup();
                    }
                }
            }

            return false;
        }

        public bool IsSafeToDelete()
        {
            // Requires no use count, no in-use flag and no contained object in use; all three must
            // hold.
            return ((UseCount <= 0) && (!InUse) && (!ContainsObjectInUse()));
        }

        public virtual bool HandToolAllowUserPickup()
        {
            return true;
        }

        /// <summary>
        /// Off the active build-buy lot, placement is refused on world lots and on residential lots
        /// the active Sim cannot treat as home, unless the object implements IPlaceableObject and
        /// allows placement on other residential lots. Community lots and the active lot go
        /// straight to the virtual check.
        /// </summary>
        public bool HandToolAllowPlacementBase(ref string errorStr)
        {
            if (HandToolRestrictInteractions())
            {
                return false;
            }

            if ((LotManager.sActiveBuildBuyLot == null) || (LotManager.sActiveBuildBuyLot != LotCurrent))
            {
                if (LotCurrent.IsResidentialLot)
                {
                    if ((Sim.ActiveActor != null) && (!LotCurrent.CanSimTreatAsHome(Sim.ActiveActor)))
                    {
                        IPlaceableObject tempIPO = this as IPlaceableObject;
                        if ((tempIPO == null) || (!tempIPO.CanBePlacedOnOtherResidentialLots))
                        {
                            return false;
                        }
                    }
                }
                else if (LotCurrent.IsWorldLot)
                {
                    return false;
                }
            }

            bool result = HandToolAllowPlacement(ref errorStr);

            return result;
        }

        public virtual bool HandToolAllowPlacement(ref string errorStr)
        {
            return true;
        }

        /// <summary>
        /// Lot, tomb or hidden room, and stack-height rules apply only in build-buy-like states or
        /// when the object being slotted is the top object being live-dragged; the virtual slot
        /// check runs only if those pass.
        /// </summary>
        public SlotPlacementCheckResults HandToolAllowPlacementInSlotBase(IGameObject objectToPlaceInSlot, Slot slot)
        {
            AdditionalSlotPlacementCheckResults checks = new AdditionalSlotPlacementCheckResults();

            bool isLegal = true;

            if (GameStates.IsBuildBuyLikeState || (objectToPlaceInSlot == LiveDragHelperModel.Singleton.TopDraggedObject))
            {
                // This allows things to be placed in slots on invalid objects when buying.  That just can't be allowed.
                if ((LotManager.sActiveBuildBuyLot == null) || (LotManager.sActiveBuildBuyLot != LotCurrent))
                {
                    if (LotCurrent.IsResidentialLot)
                    {
                        if ((Sim.ActiveActor != null) && (!LotCurrent.CanSimTreatAsHome(Sim.ActiveActor)))
                        {
                            isLegal = false;
                        }
                    }
                    else if (LotCurrent.IsWorldLot)
                    {
                        isLegal = false;
                    }

                    if (TombRoomManager.IsObjectInATombOrHiddenRoom(this))
                    {
                        isLegal = false;
                    }
                }

                if (isLegal)
                {
                    // Check if we are trying to stack too many things and make it fail
                    // if so.
                    int stackHeight = GetParentDepth() + 2 + ((GameObject)objectToPlaceInSlot).GetChildHeight();
                    if (stackHeight > kMaximumStackHeight)
                    {
                        isLegal = false;
                    }
                }
            }

            if (isLegal)
            {
                // The override receives the checks object so it can add result flags, which are
                // merged below.
                isLegal = HandToolAllowPlacementInSlot(objectToPlaceInSlot, slot, checks);
            }

            SlotPlacementCheckResults results =
                  (isLegal ? SlotPlacementCheckResults.PlacementIsLegal : SlotPlacementCheckResults.PlacementIsIllegal);

            // Flags set by the override are combined with the legal or illegal bit; if an earlier
            // rule already refused, the override never ran and only the default flags are merged.
            results |= checks.GetResults();

            return results;
        }

        /// <summary>
        /// Overriding this method to be true allows live-dragging one thing into another thing, for things like
        /// putting the victrola into a china cabinet, or an higher-balls knickknack in an DecorativeVideoCabinet, etc.
        /// </summary>
        public virtual bool HandToolAllowPlacementInSlot(IGameObject objectToPlaceInSlot, Slot slot, AdditionalSlotPlacementCheckResults checks)
        {
            return true;
        }

        /// <summary>
        /// Lets the object being slotted veto the parent it goes into, as the counterpart of
        /// HandToolAllowPlacementInSlotBase on the parent side.
        /// </summary>
        public bool HandToolChildAllowPlacementInSlotBase(IGameObject objectWithSlot, Slot slot)
        {
            return HandToolChildAllowPlacementInSlot(objectWithSlot, slot);
        }

        public virtual bool HandToolChildAllowPlacementInSlot(IGameObject objectWithSlot, Slot slot)
        {
            return true;
        }

        /// <summary>
        /// Decides whether the dragged object may be dropped onto this one. Off the active
        /// build-buy lot, an object in a tomb or hidden room on its own owner lot refuses. An
        /// inventory drop is judged by who owns the inventory, and any other drop goes to the
        /// virtual HandToolAllowDragDrop, which refuses by default.
        /// </summary>
        public bool HandToolAllowDragDropBase()
        {
            if (HandToolRestrictInteractions())
            {
                return false;
            }

            if ((LotManager.sActiveBuildBuyLot == null) || (LotManager.sActiveBuildBuyLot != LotCurrent))
            {
                if (GetOwnerLot() == LotCurrent)
                    if (TombRoomManager.IsObjectInATombOrHiddenRoom(this))
                        return false;
            }

            GameObject draggedObject = LiveDragHelperModel.Singleton.TopDraggedObject as GameObject;
            // The inventory route needs a dragged object other than this one that is either
            // outside an inventory or referenced by no Sim, an inventory that can take it, and an
            // inventory component that accepts live drags.
            if ((draggedObject != null) && (draggedObject != this)
                    && ((!draggedObject.InInventory) || (draggedObject.mReferenceList.Count == 0))
                    && (Inventory != null) && Inventory.CanAdd(draggedObject) && InventoryComp != null && InventoryComp.AcceptsLiveDragObjects)
            {
                Sim simOwner = Inventory.Owner as Sim;
                if (simOwner != null)
                {
                    // A Sim's inventory accepts the drop only when that Sim is selectable; other
                    // owners qualify when they stand on the active household's lot or are a shared
                    // fridge owned by that household.
                    return simOwner.IsSelectable;
                }
                if (Inventory.Owner != null && Inventory.Owner.LotCurrent != null && Inventory.Owner.LotCurrent.Household == Household.ActiveHousehold)
                {
                    return true;
                }
                //fixing the hole for placing food from account fridge to the lot fridge in live drag mode.
                if (Inventory.Owner != null && Inventory.Owner is SharedFridgeInventory && (Inventory.Owner as SharedFridgeInventory).OwnerHousehold == Household.ActiveHousehold)
                {
                    return true;
                }
                else return false;
            }

            return HandToolAllowDragDrop(draggedObject);
        }

        public virtual bool HandToolAllowDragDrop(IGameObject objectToDrop)
        {
            return false;
        }

        public IGameObject HandToolGetObjectToAttachBase()
        {
            return HandToolGetObjectToAttach();
        }

        /// <summary>
        /// Called when live-dragging starts to determine what should be dragged, by default it's the object itself.
        /// Overriding the method can allows one to live-drag something else instead of the object,
        /// such as the tent for an avalanche tent, the dokumearu family portrait, etc.
        /// </summary>
        public virtual IGameObject HandToolGetObjectToAttach()
        {
            return this;
        }

        public void HandToolLetScriptRotateObjectBase()
        {
            HandToolLetScriptRotateObject();
        }

        /// <summary>
        /// Called by the Sim's Hand Tool so that the game object can choose which model to use given the specified
        /// (and likely user-controlled) position. The position might later be modified by the opposite surface
        /// alignment code.
        /// </summary>
        public void HandToolLetScriptChangeModelBase(Vector3 testPosition)
        {
            HandToolLetScriptChangeModel(testPosition);
        }

        /// <summary>
        /// Called by the Sim's Hand Tool so that the game object can choose which model to use given the specified
        /// (and likely user-controlled) position. The position might later be modified by the opposite surface
        /// alignment code.
        /// </summary>
        public virtual void HandToolLetScriptChangeModel(Vector3 testPosition)
        {
        }

        public virtual void HandToolLetScriptRotateObject()
        {
        }

        public void OnHandToolWallAdjacencyChangedBase(WallAdjacencyFlags flags)
        {
            OnHandToolWallAdjacencyChanged(flags);
        }

        /// <summary>
        /// Called by the Sim's Hand Tool to notify the object that the world around it has changed in such
        /// a way as to affect which model should be displayed (for example, removing an adjacent wall
        /// or door).
        /// </summary>
        public virtual void OnHandToolWallAdjacencyChanged(WallAdjacencyFlags flags)
        {
        }

        /// <summary>
        /// Runs the movement hook first, then tells the previously recorded parent that the object
        /// moved out of its slot, but only when that parent differs from the current one, and
        /// clears the record so the notice is sent once.
        /// </summary>
        public void OnHandToolMovementBase()
        {
            OnHandToolMovement();

            if (sPreviousHandToolMovementParent != null && sPreviousHandToolMovementParent != Parent)
            {
                sPreviousHandToolMovementParent.OnHandToolMovementFromSlotBase(this, sPreviousHandToolMovementSlot);
                sPreviousHandToolMovementParent = null;
            }
        }

        public virtual void OnHandToolMovement()
        {
        }
        /// <summary>
        /// This method is called when something invalid occurs while
        /// moving an object, such a intersection and invalid placement.
        /// It is necessary to round up floating objects, since the game
        /// does not call the traditional floating methods while moving an object.
        /// </summary>
        public void OnHandToolInvalidMovementBase()
        {
            OnHandToolInvalidMovement();
        }

        public virtual void OnHandToolInvalidMovement()
        {
        }

        /// <summary>
        /// Clears the previous-movement parent and slot first, so a parent recorded before this
        /// pickup is never notified by later movement.
        /// </summary>
        public void OnHandToolPickupBase(ePickupTypeHandTool pickupType)
        {
            sPreviousHandToolMovementParent = null;
            sPreviousHandToolMovementSlot = 0;

            // The per-type hook runs before the portal component and the build-buy bookkeeping, so
            // overrides see the object before it is marked as a purchase.
            OnHandToolPickup(pickupType);

            PortalComponent portal = PortalComponent;
            if (portal != null)
            {
                portal.OnHandToolPickup(pickupType);
            }

            // Purchase tracking runs only in build-buy mode when the previous in-world state was
            // not edit town; the map and list are created on first use.
            if ((LotManager.sIsBuildBuyModeOn) && (GameStates.PrevInWorldStateId != InWorldState.SubState.EditTown))
            {
                if (sObjectsPickedUpInBuildBuy == null)
                {
                    sObjectsPickedUpInBuildBuy = new Dictionary<GameObject, GameObject>();
                }
                // Once you pick up an object not bought and place it, then pick it
                // up again, it will appear as if you are moving it, meaning the pickupType == kPickupIntoInventory.
                // To counteract this, we check the picked up object list (which is cleared at the end of each BB session).
                if ((pickupType == ePickupTypeHandTool.kPickupIntoInventory) || (pickupType == ePickupTypeHandTool.kPickupToShowBuyList))
                {
                    // An inventory or buy-list pickup of an object not yet in the picked-up map is
                    // treated as a new purchase; any other pickup type records the object in the
                    // map, so a later pickup that reports inventory type is not counted as a
                    // purchase again.
                    if (!sObjectsPickedUpInBuildBuy.ContainsKey(this))
                    {
                        if (sNewPurchases == null)
                        {
                            sNewPurchases = new List<GameObject>();
                        }

                        SetFlags(FlagField.JustPurchased, true);
                        sNewPurchases.Add(this);
                    }
                }
                else
                {
                    if (!sObjectsPickedUpInBuildBuy.ContainsKey(this))
                    {
                        sObjectsPickedUpInBuildBuy.Add(this, this);
                    }
                }

                // Removes the object's set-object bonus while it is held; OnHandToolPlacementBase
                // adds it back under the same mode and state check.
                TriggerSetObjectBonus(SetObjectHelper.AddRemove.Remove);
            }
        }

        public virtual void OnHandToolPickup(ePickupTypeHandTool pickupType)
        {
            // For inventory or buy-list pickups, attaches a come-and-see component unless bit 2048
            // of RoomTypeFlags is set.
            if (pickupType == ePickupTypeHandTool.kPickupIntoInventory || pickupType == ePickupTypeHandTool.kPickupToShowBuyList)
            {
                if ((RoomTypeFlags & 2048u) == 0)
                    ComeAndSeeComponent.AddComeAndSeeComponent(this, ComeAndSeeType.AddedFromCatalog);
            }
        }

        public void OnHandToolChildUnslottedBase(IGameObject objectRemovedFromSlot, Slot slot)
        {
            OnHandToolChildUnslotted(objectRemovedFromSlot, slot);
        }

        public virtual void OnHandToolChildUnslotted(IGameObject objectRemovedFromSlot, Slot slot)
        {
        }

        public void OnHandToolUnslottedBase(IGameObject objectSlottedInto, Slot slot)
        {
            OnHandToolUnslotted(objectSlottedInto, slot);
        }

        public virtual void OnHandToolUnslotted(IGameObject objectSlottedInto, Slot slot)
        {
        }

        /// <summary>
        /// Placement first notifies the portal component, turns on the drop shadow and reports
        /// placed sculptures, then runs the per-type hook, restores the set bonus and settles
        /// purchase feedback.
        /// </summary>
        public void OnHandToolPlacementBase()
        {
            if (PortalComponent != null)
            {
                PortalComponent.OnHandToolPlacement();
            }

            SimIFace.Objects.EnableDropShadow(ObjectId, true);

            if (SculptureComponent != null)
            {
                EventTracker.SendEvent(EventTypeId.kPlacedSculpture, Sim.ActiveActor, this);
            }

            if (this is IReduceBills)
            {
                // The device setting key joins a fixed prefix with the type's full name, so the
                // placement notification appears once per object type on this device; the setting
                // is saved before the notification is shown.
                string tryThis = "BillTns" + GetType().FullName;
                if (DeviceConfig.GetProperty(tryThis, 0) == 0)
                {
                    DeviceConfig.SetProperty(tryThis, 1);
                    DeviceConfig.SaveOptions();

                    IReduceBills itemWithTNS = this as IReduceBills;
                    StyledNotification.Format format = new StyledNotification.Format(itemWithTNS.TnsTextWhenPlaced(),
                        this.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
                    StyledNotification.Show(format);
                }
            }

            OnHandToolPlacement();

            if ((LotManager.sIsBuildBuyModeOn) && (GameStates.PrevInWorldStateId != InWorldState.SubState.EditTown))
            {
                TriggerSetObjectBonus(SetObjectHelper.AddRemove.Add);
            }
            // Requires the installed-product check, build-buy mode, a controllable lot with a
            // resort manager and the JustPurchased flag from pickup. The flag is cleared before
            // feedback is computed, so each purchase is reported only once.
            if (GameUtils.IsInstalled(ProductVersion.EP10) && (LotManager.sIsBuildBuyModeOn && LotCurrent.IsControllable
                && LotCurrent.ResortManager != null && HasFlags(FlagField.JustPurchased)))
            {
                SetFlags(FlagField.JustPurchased, false);
                LotCurrent.ResortManager.CalculateObjectFeedback(this);
            }
        }

        public virtual void OnHandToolPlacement()
        {
        }

        /// <summary>
        /// The terrain hook runs before the general placement steps, so terrain-specific work is
        /// done when the shared placement bookkeeping starts.
        /// </summary>
        public void OnHandToolPlacementOnTerrainBase()
        {
            OnHandToolPlacementOnTerrain();
            OnHandToolPlacementBase();
        }
        #endregion Hand Tool
    }
}
