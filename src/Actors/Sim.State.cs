/*
 * Keeps the per-sim state that the game's systems read and write, and handles adding objects to
 * the sim's inventory, both its own and the household's family inventory. Objects are made out of
 * world by instance name, then offered to the sim's own inventory and next to the shared family
 * inventory; if neither takes one, it is destroyed so no stray object is left behind. Cane,
 * backpack, jetpack and hoverboard are found through the sim's state or inventory, and the Push
 * and Pop methods swap the matching posture in or out. Two private fields carry state between
 * calls: set-object counts, and the hoverboard last ridden, which RestoreUsedHoverboard puts back.
 * The rest are buff helpers, alarm callbacks and animation-event handlers that act on the sim
 * directly.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.ChildAndTeenUpdates;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.StoreSystems;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;

namespace Sims3.Gameplay.Actors
{
    // What the sim holds and carries, the props it walks with (cane, backpack, jetpack,
    // hoverboard), and the small pieces of state that the game's systems keep on it.
    public partial class Sim
    {
        public static float CryingBabyPulseTime = 10f;
        public static float ChildFunMotiveMultiplier = 1.5f;
        public static float ToddlerWalkFallChance = 0.05f;
        public static float ToddlerWalkFallCryChance = 0.5f;
        public static float ToddlerWalkFallCryConsiderTime = 60f;
        public static float ToddlerWalkFallCryMinutes = 5f;
        public static float ToddlerWalkFallMinDistanceToEnd = 1f;
        public static float ToddlerWalkFallMinRouteLength = 3f;
        public static int NumSimsDoingGardening;

        /// <summary>
        /// Set when the hoverboard posture is pushed; RestoreUsedHoverboard reads it to return the
        /// board to the inventory, then clears it.
        /// </summary>
        private Hoverboard mUsedHoverboard;

        public PerformanceMeter PerformanceMeter { get; set; }
        public ProgressMeter ProgressMeter { get; set; }
        public BridgeOrigin BridgeOrigin { get; set; }
        /// <summary>
        /// AddAnxiousToAdvance and AddNeuroticAnxiety reset their handles to kInvalidHandle when
        /// they run, so that value means no alarm is pending.
        /// </summary>
        public AlarmHandle RomanticBuffSTCReset { get; set; }
        public AlarmHandle CryingAlarm { get; set; }
        public AlarmHandle AmbitiousToAdvanceHandle { get; set; }
        public AlarmHandle NeuroticCheckHandle { get; set; }
        /// <summary>
        /// Only this class sets it; OnBecameSelectable and CareerOnStartup schedule an opportunity
        /// call only while it equals kInvalidHandle, so one is not scheduled twice.
        /// </summary>
        public AlarmHandle OpportunitiesAlarmHandle { get; private set; }
        public VisualEffect ColdBreathEffect { get; set; }
        public ReactionBroadcaster DaredevilBroadcaster { get; set; }
        public bool DaredevilPerforming { get; set; }
        public int DaredevilWatchThisTime { get; set; }
        public bool WasHiddenForLowAutonomy { get; set; }
        /// <summary>
        /// Starts true for every sim.
        /// </summary>
        public bool CanIndividualSimReact { get; set; } = true;
        public bool CanBeFired { get; set; }
        public bool IsPlayingAudio { get; set; }
        public string[] CharityName { get; set; }
        public int CharityDay { get; set; }
        public int DonatedToCharityTime { get; set; }
        public DateAndTime LastVisitedSomeone { get; set; }
        public DateAndTime LastAutonomousVisitDate { get; set; }
        public DateAndTime LastHadTeenMoodSwingCheck { get; set; }
        public DateAndTime LastHadTeenMoodSwing { get; set; }
        public DateAndTime WhenArrivedOnLot { get; set; }
        public bool UseUmbrellaNextChancePossible { get; set; }
        public bool UpdateEnvironment { get; set; }
        public Punishment Punishment { get; set; }
        public int ArtViewed { get; set; }
        public bool Heckled { get; set; }
        public bool AddSoreBuff { get; set; }
        public Origin SoreBuffOrigin { get; set; }
        public int KleptomaniacObjectsStolenToday { get; set; }
        public int KleptomaniacLastObjectStolenDay { get; set; }
        /// <summary>
        /// PushDowntrodden adds its buff only while this is above zero, and CancelDowntrodden sets
        /// it back to 0.
        /// </summary>
        public int FailedFlirtsOnLot { get; set; }
        public float TimeOfLastUserDirectedAction { get; set; }
        /// <summary>
        /// True only for human children and teens; toddlers, adults and pets are excluded.
        /// </summary>
        public bool CanSleepDream { get { return IsHuman && (mSimDescription.Child || mSimDescription.Teen); } }
        public bool CanLookBehind { get; set; }
        public bool CanSocializeAtWork { get; set; }
        public bool CanBePunished
        {
            // All four must hold: human, child through teen, and a Punishment object assigned.
            get { return IsHuman && mSimDescription.ChildOrAbove && mSimDescription.TeenOrBelow && Punishment != null; }
        }

        /// <summary>
        /// Starts as an empty list, never null.
        /// </summary>
        public List<Sim> PartyAnimalWooList = new List<Sim>();

        /// <summary>
        /// Builds a new list on each read, so callers can change it freely without touching sim
        /// state.
        /// </summary>
        public List<Sim> BabiesAndToddlersIAmCurrentlyResponsibleFor
        {
            get
            {
                List<Sim> list = new List<Sim>();
                Lot lot = LotCurrent;
                // A sim that is not on a lot, or is younger than a teen, is responsible for no one
                // and gets an empty list.
                if (lot == null || !mSimDescription.TeenOrAbove)
                {
                    return list;
                }
                foreach (Sim sim in lot.GetSims())
                {
                    // A baby or toddler counts when it shares this sim's household, or when it has
                    // any household while this sim is babysitting; a babysitter on a lot with two
                    // toddlers from the client family gets both.
                    if (sim.SimDescription.ToddlerOrBelow && (sim.Household == Household || (sim.Household != null && IsPerformingAnyServiceOfType(ServiceType.Babysitter))))
                    {
                        list.Add(sim);
                    }
                }
                return list;
            }
        }

        public CommodityInteractionMap SimCommodityInteractionMap
        {
            // Null whenever the sim has no posture, so callers must check before using the map.
            get { return Posture != null ? Posture.CommodityInteractionMap : null; }
        }

        public GameObject GetObjectInRightHand()
        {
            // The `as` cast gives null when the right-hand slot holds something that is not a
            // GameObject, not only when it is empty.
            return GetContainedObject(ContainmentSlots.RightHand) as GameObject;
        }

        public GameObject GetObjectInLeftHand()
        {
            return GetContainedObject(ContainmentSlots.LeftHand) as GameObject;
        }

        public IGameObject GetObjectInMouth()
        {
            // Unlike the hand getters this returns the raw IGameObject, without the GameObject
            // filter.
            return GetContainedObject(ContainmentSlots.Mouth);
        }

        public bool IsHoldingAnything()
        {
            // A running carry state machine counts as holding something even when both hand slots
            // are empty.
            return GetObjectInRightHand() != null || GetObjectInLeftHand() != null || CarryStateMachine != null;
        }

        public void ParentToRightHand(IGameObject obj)
        {
            // A null object is ignored rather than parented.
            if (obj != null)
            {
                obj.ParentToSlot(this, ContainmentSlots.RightHand);
            }
        }

        public bool TryAddObjectToInventory(string instanceName)
        {
            // Uses the base-game product version when resolving the instance name.
            return TryAddObjectToInventory(instanceName, ProductVersion.BaseGame);
        }

        // Makes a new object of the named kind straight into the sim's inventory.
        public bool TryAddObjectToInventory(string instanceName, ProductVersion version)
        {
            IGameObject obj = GlobalFunctions.CreateObjectOutOfWorld(instanceName, version);
            // Creation fails for an unknown instance name, and the method then reports false
            // without touching the inventory.
            if (obj == null)
            {
                return false;
            }
            if (!TryAddObjectToInventory(obj))
            {
                // The object was made out of world only to be stored, so it is destroyed when no
                // inventory takes it.
                obj.Destroy();
                return false;
            }
            return true;
        }

        public bool TryAddObjectToInventory(IGameObject obj)
        {
            // Family inventory fallback is allowed by default.
            return TryAddObjectToInventory(obj, true);
        }

        // Whatever does not fit the sim's own inventory goes to the household's family inventory.
        public bool TryAddObjectToInventory(IGameObject obj, bool allowFamilyInventory)
        {
            // With no inventory of its own the sim cannot receive anything, and the family
            // inventory is not tried either.
            if (obj == null || Inventory == null)
            {
                return false;
            }
            if (Inventory.TryToAdd(obj))
            {
                return true;
            }
            // The family inventory is the last resort, and only when the caller allowed it and the
            // household and its shared inventory both exist.
            return allowFamilyInventory && Household != null && Household.SharedFamilyInventory != null
                && Household.SharedFamilyInventory.Inventory.TryToAdd(obj);
        }

        // A sim leaving the world hands its items to someone else in the household.
        public void MoveInventoryItemsToAFamilyMember()
        {
            if (Inventory == null || Household == null)
            {
                return;
            }
            // Every item goes to the first living member in household order who has an inventory,
            // and the method stops there.
            foreach (Sim member in Household.Sims)
            {
                if (member != this && member.Inventory != null && !member.SimDescription.IsGhost)
                {
                    Inventory.MoveObjectsTo(member.Inventory);
                    return;
                }
            }
            // Reached only when no other living member with an inventory exists, such as a
            // single-sim household.
            if (Household.SharedFamilyInventory != null)
            {
                Inventory.MoveObjectsTo(Household.SharedFamilyInventory.Inventory);
            }
        }

        public void SeedNPCInventory(bool forceSeed)
        {
            // Selectable sims are never seeded, and without forceSeed only an empty inventory is
            // filled, so repeated calls add nothing.
            if (IsSelectable || Inventory == null || (!forceSeed && !Inventory.IsEmpty))
            {
                return;
            }
            AddInitialObjects(false);
        }

        // New sims get the everyday items of their age: a phone for teens and up.
        public void AddInitialObjects(bool isNewSim)
        {
            // The phone goes to human children and older, so a child gets the phone but not the
            // special objects below.
            if (IsHuman && mSimDescription.ChildOrAbove)
            {
                GrantCellPhone(isNewSim, false);
            }
            // Special objects need a human teen or older; GrantSpecialObjects adds more checks of
            // its own.
            if (IsHuman && mSimDescription.TeenOrAbove)
            {
                GrantSpecialObjects(isNewSim, false);
            }
        }

        public void GrantCellPhone(bool isNewSim, bool showTns)
        {
            if (Inventory == null)
            {
                return;
            }
            // Any inventory object whose runtime type name begins with "Phone" counts as a phone
            // already, so a second one is never granted.
            foreach (GameObject obj in Inventory.FindAll<GameObject>(false))
            {
                if (obj.GetType().Name.StartsWith("Phone"))
                {
                    return;
                }
            }
            GrantObject("PhoneCell", showTns);
        }

        public void GrantSpecialObjects(bool isNewSim, bool showTns)
        {
            // Only sims with the witch occult type get the wand and broom; others get nothing
            // here.
            if (OccultManager != null && OccultManager.HasOccultType(Sims3.UI.Hud.OccultTypes.Witch))
            {
                GrantMagicWand(showTns);
                GrantWitchTraitBroom(showTns);
            }
        }

        public void GrantMagicWand(bool showTns)
        {
            GrantObject("MagicWand", showTns);
        }

        public void GrantWitchTraitBroom(bool showTns)
        {
            GrantObject("BroomStick", showTns);
        }

        public void GrantFutureObjects(bool showTns)
        {
            GrantObject("Hoverboard", showTns);
        }

        public void GrantTagBag()
        {
            GrantObject("TagBag", false);
        }

        /// <summary>
        /// Same create, add and destroy-on-failure steps as TryAddObjectToInventory, with family
        /// fallback allowed; returns the new object, or null if it could not be made or stored.
        /// </summary>
        private GameObject GrantObject(string instanceName, bool showTns)
        {
            GameObject obj = GlobalFunctions.CreateObjectOutOfWorld(instanceName) as GameObject;
            if (obj == null)
            {
                return null;
            }
            if (!TryAddObjectToInventory(obj))
            {
                obj.Destroy();
                return null;
            }
            // The notification names the received object, and is shown only when the caller asks
            // and the sim is selectable.
            if (showTns)
            {
                ShowTNSIfSelectable(LocalizeString(IsFemale, "ReceivedObject", this, obj.GetLocalizedName()), Sims3.UI.StyledNotification.NotificationStyle.kGameMessagePositive, ObjectId, obj.ObjectId);
            }
            return obj;
        }

        // Sets of matching objects placed together in a room or on a lot give bonuses; the
        // sim keeps which sets it has counted where.
        private Dictionary<uint, int> mSetObjectBonuses = new Dictionary<uint, int>();

        public void ActivateSetObjectBonusesOnPlacement(SetObjectHelper.LocationType location, uint setObjectId, SetObjectHelper.AddRemove option)
        {
            int count;
            // A missing key leaves count at 0, so the first Add stores 1.
            mSetObjectBonuses.TryGetValue(setObjectId, out count);
            count += option == SetObjectHelper.AddRemove.Add ? 1 : -1;
            // Counts never stay at zero or below: removing the last copy, 1 to 0, drops the entry,
            // and a Remove for an id that was never added, 0 to -1, also just removes it.
            if (count <= 0)
            {
                mSetObjectBonuses.Remove(setObjectId);
            }
            else
            {
                mSetObjectBonuses[setObjectId] = count;
            }
        }

        public Cane GetActiveCane()
        {
            // Finding the cane is left to Cane's static lookup for this sim.
            return Cane.GetActiveCaneForActor(this);
        }

        public Backpack GetActiveBackpack()
        {
            // Finding the backpack is left to Backpack's static lookup for this sim.
            return Backpack.GetActiveBackpackForActor(this);
        }

        public Jetpack GetActiveJetpack()
        {
            if (Inventory == null)
            {
                return null;
            }
            // The first jetpack in inventory marked as in use wins; returns null when there is
            // none or no inventory.
            foreach (Jetpack jetpack in Inventory.FindAll<Jetpack>(false))
            {
                if (jetpack.UsingJetpack)
                {
                    return jetpack;
                }
            }
            return null;
        }

        public Hoverboard GetActiveHoverboard()
        {
            if (Inventory == null)
            {
                return null;
            }
            foreach (Hoverboard board in Inventory.FindAll<Hoverboard>(false))
            {
                // Any of the riding flags makes a board active; the on-lot flag counts only on a
                // non-world lot, so that board is not active out in the open world.
                if (board.UsingHoverboard || board.UsingHoverboardAlways || board.UsingHoverboardWhenPossible
                    || (board.UsingHoverboardOnLot && LotCurrent != null && !LotCurrent.IsWorldLot))
                {
                    return board;
                }
            }
            return null;
        }

        // The walking props each have a posture; these put the sim in or out of it as needed.
        public void PushCanePostureIfNecessary()
        {
            Cane cane = GetActiveCane();
            // Pushing only when the posture is not already this type keeps repeated calls from
            // stacking postures or re-acquiring the state machine.
            if (cane != null && !(Posture is Cane.HoldingCanePosture))
            {
                // The new posture gets its own state machine client acquired for this sim under
                // the named animation set.
                Posture = new Cane.HoldingCanePosture(this, cane, StateMachineClient.Acquire(this, "ElderCane"));
            }
        }

        public void PopCanePostureIfNecessary()
        {
            // Pops only when the current posture is the cane posture, so calling this in any other
            // posture does nothing and never pops an unrelated one.
            if (Posture is Cane.HoldingCanePosture)
            {
                PopPosture();
            }
        }

        public void PushBackpackPostureIfNecessary()
        {
            Backpack backpack = GetActiveBackpack();
            // Same guard as the cane: needs an active backpack and not already holding it.
            if (backpack != null && !(Posture is Backpack.HoldingBackpackPosture))
            {
                Posture = new Backpack.HoldingBackpackPosture(this, backpack, StateMachineClient.Acquire(this, "Backpack"));
            }
        }

        public void PopBackpackPostureIfNecessary()
        {
            // Only a backpack posture is popped; any other posture is left alone.
            if (Posture is Backpack.HoldingBackpackPosture)
            {
                PopPosture();
            }
        }

        public void PushJetpackPostureIfNecessary()
        {
            Jetpack jetpack = GetActiveJetpack();
            // Same guard as the cane: needs a jetpack in use and not already wearing it.
            if (jetpack != null && !(Posture is Jetpack.WearingJetpackPosture))
            {
                Posture = new Jetpack.WearingJetpackPosture(this, jetpack, StateMachineClient.Acquire(this, "Jetpack"));
            }
        }

        public void PopJetpackPostureIfNecessary()
        {
            // Only a jetpack posture is popped; any other posture is left alone.
            if (Posture is Jetpack.WearingJetpackPosture)
            {
                PopPosture();
            }
        }

        public void PushHoverboardPostureIfNecessary()
        {
            // This check runs first and returns early when true, so no board is looked up for that
            // route.
            if (ConsumeDisableHoverboardForNextRoute())
            {
                return;
            }
            Hoverboard board = GetActiveHoverboard();
            if (board != null && !(Posture is Hoverboard.RidingHoverboardPosture))
            {
                // The board is remembered before riding so RestoreUsedHoverboard can put it back
                // in the inventory if it has left.
                mUsedHoverboard = board;
                Posture = new Hoverboard.RidingHoverboardPosture(this, board, StateMachineClient.Acquire(this, "Hoverboard"));
            }
        }

        public void PopHoverboardPostureIfNecessary()
        {
            // Only a riding posture is popped; any other posture is left alone.
            if (Posture is Hoverboard.RidingHoverboardPosture)
            {
                PopPosture();
            }
        }

        public void PopHoverboardPostureIfRemainingDistanceIsTooShort()
        {
            // With no routing component or no current route nothing happens.
            Route route = mSimRoutingComponent != null ? mSimRoutingComponent.GetCurrentRoute() : null;
            // Below 3 units remaining the board is put away: 2.5 left pops it, while exactly 3
            // keeps the sim riding.
            if (route != null && route.GetDistanceRemaining() < 3f)
            {
                PopHoverboardPostureIfNecessary();
            }
        }

        public void RestoreUsedHoverboard()
        {
            // The board is added back only if it is no longer in the inventory, and may land in
            // the family inventory through the usual fallback.
            if (mUsedHoverboard != null && Inventory != null && !Inventory.Contains(mUsedHoverboard))
            {
                TryAddObjectToInventory(mUsedHoverboard);
            }
            // Cleared whether or not the add worked, so a second call does nothing.
            mUsedHoverboard = null;
        }

        public void SetPostureIdleBridgeOrigin(BridgeOrigin origin)
        {
            BridgeOrigin = origin;
        }

        public void AddWeddingDayBuff()
        {
            // Adds the wedding-day buff with a wedding origin.
            mBuffManager.AddElement(BuffNames.WeddingDay, Origin.FromWedding);
        }

        public void AddFireplaceAnxiety()
        {
            // Fireplace, stove and sink anxiety differ only in the origin recorded on the buff.
            AddNeuroticAnxiety(Origin.FromCheckingFireplace);
        }

        public void AddStoveAnxiety()
        {
            AddNeuroticAnxiety(Origin.FromCheckingStove);
        }

        public void AddSinkAnxiety()
        {
            AddNeuroticAnxiety(Origin.FromCheckingSink);
        }

        private void AddNeuroticAnxiety(Origin origin)
        {
            // Clearing the handle first marks the neurotic check alarm as spent, so a new one can
            // be set even when no buff is added.
            NeuroticCheckHandle = AlarmHandle.kInvalidHandle;
            // The anxiety buff is added only while the sim is away from home.
            if (!IsAtHome)
            {
                mBuffManager.AddElement(BuffNames.FeelingAnxious, origin);
            }
        }

        public void AddAnxiousToAdvance()
        {
            // Cleared first for the same reason as the neurotic handle; the buff needs an
            // occupation.
            AmbitiousToAdvanceHandle = AlarmHandle.kInvalidHandle;
            if (Occupation != null)
            {
                mBuffManager.AddElement(BuffNames.AnxiousToAdvance, Origin.FromCareer);
            }
        }

        public void PushDowntrodden()
        {
            // Needs at least one failed flirt here, and skips the add when the buff is already on.
            if (FailedFlirtsOnLot > 0 && !mBuffManager.HasElement(BuffNames.Downtrodden))
            {
                mBuffManager.AddElement(BuffNames.Downtrodden, Origin.FromSocialization);
            }
        }

        public void CancelDowntrodden()
        {
            // Resetting the count means PushDowntrodden adds nothing until another flirt fails.
            FailedFlirtsOnLot = 0;
            mBuffManager.RemoveElement(BuffNames.Downtrodden);
        }

        public void AddLaundryBuffOneShot()
        {
            // A one-shot buff added with a laundry origin.
            mBuffManager.AddElement(BuffNames.DirtySurroundings, Origin.FromDoingLaundry);
        }

        public void SpawnClothingPileOneShot()
        {
            // Created at the sim's spot, then moved half a unit ahead: a sim at (0,0,0) facing +x
            // gets the pile at (0.5,0,0).
            GameObject pile = GlobalFunctions.CreateObject("ClothingPileDry", Position, Level, ForwardVector) as GameObject;
            if (pile != null)
            {
                pile.SetPosition(Position + ForwardVector * 0.5f);
            }
        }

        public void AbsentMindedCleanDelegate()
        {
            // Only runs at home, on a lot.
            if (LotCurrent == null || !IsAtHome)
            {
                return;
            }
            // The loop returns on its first pass, so at most one object, the first found needing
            // cleaning, gets a clean interaction, even if creating it fails.
            foreach (GameObject obj in LotCurrent.GetObjects<GameObject>(new Predicate<GameObject>(Lot.DoesObjectNeedCleaning)))
            {
                CleanSomething clean = CleanSomething.Singleton.CreateInstance(obj, this, new InteractionPriority(InteractionPriorityLevel.Autonomous), true, true) as CleanSomething;
                if (clean != null)
                {
                    InteractionQueue.Add(clean);
                }
                return;
            }
        }

        public void AbsentMindedAlarm()
        {
            // Fires once after a random 60 to 240 game minutes and runs AbsentMindedCleanDelegate;
            // the alarm is deleted on reset.
            AddAlarm(RandomUtil.GetFloat(60f, 240f), TimeUnit.Minutes, AbsentMindedCleanDelegate, "Absent-Minded Trait: Cleaning", AlarmType.DeleteOnReset);
        }

        public void NervousPetAlarm()
        {
            // Only pets react, and only on a lot other than their home.
            if (IsPet && LotCurrent != null && LotCurrent != LotHome)
            {
                PlayReaction(ReactionTypes.Scared, ReactionSpeed.NowOrLater);
            }
        }

        public void FadeMeIn()
        {
            FadeIn();
        }

        public void HideSim(StateMachineClient sender, IEvent evt)
        {
            // Animation-event handler: hides the sim completely when the state machine raises the
            // event.
            SetHiddenFlags(HiddenFlags.Everything);
        }

        public void ShowSim(StateMachineClient sender, IEvent evt)
        {
            // Counterpart of HideSim; clears every hidden flag.
            SetHiddenFlags(HiddenFlags.Nothing);
        }

        public void ChooseSeatedIdle(StateMachineClient sender, IEvent evt)
        {
            // Without a sender or idle manager there is nowhere to set the idle, so it returns.
            if (sender == null || mIdleManager == null)
            {
                return;
            }
            string thoughtBalloon;
            bool hidden;
            ProductVersion version;
            string idle = mIdleManager.ChooseSeatedIdle(out thoughtBalloon, false, out hidden, out version);
            // An empty choice leaves the state machine's current DynamicIdle unchanged; otherwise
            // the idle's product version is passed along with it.
            if (!string.IsNullOrEmpty(idle))
            {
                sender.SetParameter("DynamicIdle", idle, version);
            }
        }

        public void OnHandedFoodOrDrink(StateMachineClient sender, IEvent evt)
        {
            GameObject held = GetObjectInRightHand();
            if (held != null)
            {
                // Frees whatever was in the right hand at the moment food or drink is handed over.
                held.UnParent();
            }
        }

        public void OnUnHideToyEventCallback(StateMachineClient sender, IEvent evt)
        {
            GameObject toy = GetObjectInMouth() as GameObject;
            if (toy != null)
            {
                // Makes the object held in the mouth visible again; non-GameObjects and an empty
                // mouth are ignored.
                toy.SetHiddenFlags(HiddenFlags.Nothing);
            }
        }

        public void SingeSimElectrifiedKiss(StateMachineClient sender, IEvent evt)
        {
            // Adds the singed buff to this sim when the kiss animation raises its event.
            mBuffManager.AddElement(BuffNames.SingedElectricity, Origin.FromElectrifiedKiss);
        }

        public void OnPlayLickSimSoundFX(StateMachineClient sender, IEvent evt)
        {
            // Plays the lick sound on this sim's object.
            Audio.StartObjectSound(ObjectId, "pet_lick_sim", false);
        }

        public void OnPlayLickSimSlobberFX1(StateMachineClient sender, IEvent evt)
        {
            // The two slobber handlers differ only in the joint, mouth here and head in the next.
            VisualEffect.FireOneShotEffect("petSlobber", this, FXJoints.Mouth, VisualEffect.TransitionType.SoftTransition);
        }

        public void OnPlayLickSimSlobberFX2(StateMachineClient sender, IEvent evt)
        {
            VisualEffect.FireOneShotEffect("petSlobber", this, FXJoints.Head, VisualEffect.TransitionType.SoftTransition);
        }

        public void OnPlayNuzzleSlobberFXDrool(StateMachineClient sender, IEvent evt)
        {
            // The drool and spit-up handlers use the same transition at the mouth joint and differ
            // only in the effect name.
            VisualEffect.FireOneShotEffect("petDrool", this, FXJoints.Mouth, VisualEffect.TransitionType.SoftTransition);
        }

        public void OnPlayNuzzleSlobberFXSpitUp(StateMachineClient sender, IEvent evt)
        {
            VisualEffect.FireOneShotEffect("petSpitUp", this, FXJoints.Mouth, VisualEffect.TransitionType.SoftTransition);
        }

        public void OnEnterPlayHaveFunWatchBroadcaster(Sim watcher, ReactionBroadcaster broadcaster)
        {
            // The watcher must be another sim able to react at autonomy level One; it then gets an
            // autonomous watch interaction aimed at this sim.
            if (watcher != null && watcher != this && watcher.CanReact(AutonomyLevel.One))
            {
                watcher.InteractionQueue.Add(WatchPlayHaveFun.Singleton.CreateInstance(this, watcher, new InteractionPriority(InteractionPriorityLevel.Autonomous), true, true));
            }
        }

        public void ShowItemsAddFromTravelTNS()
        {
            // Shown only for a selectable sim whose inventory now holds something.
            if (IsSelectable && Inventory != null && !Inventory.IsEmpty)
            {
                ShowTNSIfSelectable(LocalizeString(IsFemale, "ItemsAddedFromTravel", this), Sims3.UI.StyledNotification.NotificationStyle.kGameMessagePositive, ObjectId, ObjectGuid.InvalidObjectGuid);
            }
        }

        // A crying baby pulses: the sims around it hear it and the caregivers come.
        public void CryingBabyInLot()
        {
            // Lot-wide: every eligible sim on the lot gets the buff.
            CryingBabyNotify(false);
        }

        public void CryingBabyInRoom()
        {
            // Room-only: just the eligible sims sharing this sim's room.
            CryingBabyNotify(true);
        }

        private void CryingBabyNotify(bool roomOnly)
        {
            Lot lot = LotCurrent;
            if (lot == null)
            {
                return;
            }
            foreach (Sim sim in lot.GetSims())
            {
                // Skips the crying sim itself and other babies and toddlers, so only older sims
                // get the buff.
                if (sim == this || sim.SimDescription.ToddlerOrBelow || (roomOnly && sim.RoomId != RoomId))
                {
                    continue;
                }
                sim.BuffManager.AddElement(BuffNames.CryingBaby, Origin.FromCryingBaby);
            }
        }

        public void ConsiderStartingClothingReactionBroadcaster()
        {
            // Naked, not skinny dipping, outside, and on a lot that is not the world lot, all at
            // once.
            if (mCurrentOutfitCategory == OutfitCategories.Naked && !IsSkinnyDipping() && IsOutside && LotCurrent != null && !LotCurrent.IsWorldLot)
            {
                // A one-shot Embarrassed reaction started from this sim.
                ReactionInteraction.OneShotReaction(this, 5f, ReactionTypes.Embarrassed, ReactionSpeed.NowOrLater, true, null);
            }
        }

        public void CheckForBeautifulVista(bool hasWindowToOutside, bool isOutside)
        {
            // Needs a view outside, through a window or by being outside, the LovesTheOutdoors
            // trait, and the buff not already on.
            if ((hasWindowToOutside || isOutside) && !mBuffManager.HasElement(BuffNames.BeautifulVista) && HasTrait(TraitNames.LovesTheOutdoors))
            {
                mBuffManager.AddElement(BuffNames.BeautifulVista, Origin.FromView);
            }
        }

        public bool DoesSimHaveTransformationBuff()
        {
            // The buff manager decides what counts as a transformation buff.
            return mBuffManager.HasTransformBuff();
        }

        public void UpdateCelebrity()
        {
            UpdateWalkStyle();
            if (IsSelectable)
            {
                // The walk style is always updated, but map tags are reset only for a selectable
                // sim.
                ResetMapTagManager();
            }
        }

        public void OnBecameSelectable()
        {
            ResetMapTagManager();
            if (mSimDescription.CareerManager != null)
            {
                mSimDescription.CareerManager.OnOwnerBecameSelectable();
            }
            if (mDreamsAndPromisesManager == null && IsHuman && mSimDescription.ChildOrAbove)
            {
                // The dreams manager is made only if missing, and only for human children or
                // older.
                DreamsAndPromisesManager.CreateAndIntitForSim(this);
            }
            // Opportunity calls are scheduled only for young adults and older with an opportunity
            // manager and no call pending.
            if (mOpportunityManager != null && mSimDescription.YoungAdultOrAbove && OpportunitiesAlarmHandle == AlarmHandle.kInvalidHandle)
            {
                ScheduleOpportunityCall();
            }
        }

        public void OnBecameUnselectable()
        {
            if (mMapTagManager != null)
            {
                // Reset before the reference is dropped, so its tags are cleared and not left
                // behind.
                mMapTagManager.Reset();
            }
            mMapTagManager = null;
        }

        public void OnAutonomyLODChanged(bool highLOD)
        {
            if (!highLOD)
            {
                // Only ever set to true here; a return to high LOD does not clear it.
                WasHiddenForLowAutonomy = true;
            }
        }

        public void SetupManagersOnBecomingChild()
        {
            // Unlike OnBecameSelectable, there is no age check here, only that the sim is human.
            if (mDreamsAndPromisesManager == null && IsHuman)
            {
                DreamsAndPromisesManager.CreateAndIntitForSim(this);
            }
        }

        public void SetDefaultGraduatedStateIfNeccessary()
        {
            // Young adults and older still without a graduation type are marked Graduate; an
            // existing type is kept.
            if (mSimDescription.YoungAdultOrAbove && mSimDescription.GraduationType == GraduationType.None)
            {
                mSimDescription.GraduationType = GraduationType.Graduate;
            }
        }

        public void EnsurePassportSimInteractionQueueIsOK()
        {
            if (mInteractionQueue == null)
            {
                // Creates the queue lazily, only when missing.
                mInteractionQueue = new InteractionQueue(this);
            }
        }

        public void QueueIdleLogic()
        {
            // Idles play only when the current posture allows idle logic.
            if (mIdleManager != null && Posture != null && Posture.PerformIdleLogic)
            {
                mIdleManager.PlayNonDistressIdleIfNecessary();
            }
        }

        public void CareerOnStartup()
        {
            // Needs a selectable sim with an occupation and no opportunity call already pending.
            if (IsSelectable && Occupation != null && OpportunitiesAlarmHandle == AlarmHandle.kInvalidHandle)
            {
                ScheduleOpportunityCall();
            }
        }

        public void OnHomeLotChanged(Lot oldLot, Lot newLot)
        {
            if (oldLot != null)
            {
                // The greeting on the old lot is removed before the new one is added, and allowed
                // rooms are recalculated even if both lots are null.
                RemoveSimGreetedOnLot(oldLot);
            }
            if (newLot != null)
            {
                GreetSimOnLot(newLot);
            }
            RecalculateAllowedRooms();
        }

        public void AddCardioAndMuscleDelta(float daysToReachShape)
        {
            // Only the cardio delta is applied, using the given number of days.
            AddCardioDelta(daysToReachShape);
        }

        public void ValidateChildrenState()
        {
            CarryingChildPosture carrying = CarryingChildPosture;
            // If the carried child is gone or destroyed, the sim goes back to the posture it had
            // before carrying.
            if (carrying != null && (carrying.Child == null || carrying.Child.HasBeenDestroyed))
            {
                Posture = carrying.PreviousPosture;
            }
        }
    }
}
