/*
 * Handles the world-wide side of a household: the static active and special households, queries
 * over sHouseholdList, real and virtual home lots, greeted lots and caregiver monitors, funds and
 * net worth, wardrobe additions, persisted alarms for parent vacations, the social worker and the
 * repo man, and teardown. Special households come from GetSpecial, which re-creates one whose
 * field is null or destroyed, and carry mIsSpecial so the living-in-world and townie queries leave
 * them out. Funds changes flow through SetFamilyFunds, which raises FamilyFundsChanged and then
 * per-sim events. Destroy undoes lot, alarms, shared inventories and list entry, guarded so it
 * runs once.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.CAS
{
    public partial class Household
    {
        // The active household and the special households
        public static Household ActiveHousehold
        {
            // The selected sim's household replaces the cached one on every read, so the value
            // follows the plumb bob; with nothing selected the last cached household is kept,
            // unless it has since been destroyed, in which case null is returned.
            get
            {
                Sim selected = PlumbBob.SelectedActor;
                if (selected != null && selected.Household != null)
                {
                    sActiveHousehold = selected.Household;
                }
                if (sActiveHousehold != null && sActiveHousehold.mHasBeenDestroyed)
                {
                    sActiveHousehold = null;
                }
                return sActiveHousehold;
            }
        }

        public bool IsActive
        {
            get { return this == ActiveHousehold; }
        }

        public void PrepareToBecomeActiveHousehold()
        {
            // Sets the cache directly, so ActiveHousehold returns this household until a selected
            // sim belongs to another one.
            sActiveHousehold = this;
        }

        public static Lot ActiveHouseholdLot
        {
            get
            {
                Household active = ActiveHousehold;
                // Null when there is no active household or it has no home lot.
                return active != null ? active.LotHome : null;
            }
        }

        public static bool IsSomeActiveSimAging
        {
            get
            {
                Household active = ActiveHousehold;
                if (active == null)
                {
                    return false;
                }
                foreach (Sim sim in active.AllActors)
                {
                    // Sims without an aging state are treated as not aging.
                    if (sim.SimDescription.AgingState != null && sim.SimDescription.AgingState.IsAgingInProgress())
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private static Household GetSpecial(ref Household household, string name)
        {
            // A missing or destroyed household is replaced by a fresh one named and flagged as
            // special with zero funds; a live one is returned untouched.
            if (household == null || household.mHasBeenDestroyed)
            {
                household = Create(true);
                household.mName = name;
                household.mIsSpecial = true;
                household.mFamilyFunds = 0;
            }
            return household;
        }

        public static Household NpcHousehold
        {
            get
            {
                Household household = GetSpecial(ref sNpcHousehold, "NPC");
                // Set on every read, so a household GetSpecial has just re-created also carries
                // the flag.
                household.mIsServiceNpc = true;
                return household;
            }
        }

        public static Household PetHousehold
        {
            get
            {
                Household household = GetSpecial(ref sPetHousehold, "Pets");
                household.mIsPetHousehold = true;
                return household;
            }
        }

        public static Household MermaidHousehold
        {
            get { return GetSpecial(ref sMermaidHousehold, "Mermaids"); }
        }

        public static Household AlienHousehold
        {
            get
            {
                Household household = GetSpecial(ref sAlienHousehold, "Aliens");
                household.mIsAlienHousehold = true;
                return household;
            }
        }

        public static Household TouristHousehold
        {
            // Unlike most special households this only reads the field and returns null until
            // CreateTouristHousehold has run.
            get { return sTouristHousehold; }
        }

        public static Household ServobotHousehold
        {
            get { return GetSpecial(ref sServobotHousehold, "Servobots"); }
        }

        public static Household PreviousTravelerHousehold
        {
            // Returns whatever MoveToPreviousTravelerHousehold last stored, or null.
            get { return sPreviousTravelerHousehold; }
        }

        public static void CreateTouristHousehold()
        {
            GetSpecial(ref sTouristHousehold, "Tourists").mIsTouristHousehold = true;
        }

        public static void CreatePetHousehold()
        {
            // Reading PetHousehold is what creates the household through GetSpecial.
            Household household = PetHousehold;
        }

        public static void SetMermaidHousehold(Household household)
        {
            // The given household is kept as is: marked special but with its own name and funds.
            // Passing null clears it, and the next MermaidHousehold read creates a new one.
            sMermaidHousehold = household;
            if (household != null)
            {
                household.mIsSpecial = true;
            }
        }

        public static RoommateManager RoommateManager
        {
            get
            {
                // Created lazily on first access and dropped by ClearStatics.
                if (sRoommateManager == null)
                {
                    sRoommateManager = new RoommateManager();
                }
                return sRoommateManager;
            }
        }

        public static void AddServobotToHouseholdFixup(Sim servobot)
        {
            // Only a servobot not yet in any household is added, so repeated fixups leave an
            // already placed one where it is.
            if (servobot == null || servobot.SimDescription.Household != null)
            {
                return;
            }
            ServobotHousehold.Add(servobot.SimDescription);
        }

        public bool IsSpecialHousehold { get { return mIsSpecial; } }
        public bool IsServiceNpcHousehold { get { return mIsServiceNpc; } }
        public bool IsPetHousehold { get { return mIsPetHousehold; } }
        public bool IsAlienHousehold { get { return mIsAlienHousehold; } }
        public bool IsTouristHousehold { get { return mIsTouristHousehold; } }
        public bool HasBeenDestroyed { get { return mHasBeenDestroyed; } }

        public bool IsTravelHousehold
        {
            get { return mIsTravelHousehold; }
            set { mIsTravelHousehold = value; }
        }

        public bool IsFutureDescendantHousehold
        {
            get { return mIsFutureDescendantHousehold; }
            set { mIsFutureDescendantHousehold = value; }
        }

        // Households and sims of the world
        public static List<SimDescription> EverySimDescription()
        {
            List<SimDescription> list = new List<SimDescription>();
            // Includes every household, special ones too, with all member descriptions of each.
            foreach (Household household in sHouseholdList)
            {
                list.AddRange(household.mMembers.AllSimDescriptionList);
            }
            return list;
        }

        public static List<SimDescription> EveryHumanSimDescription()
        {
            return EverySimDescription().FindAll(d => d.IsHuman);
        }

        public static List<Household> GetHouseholdsLivingInWorld()
        {
            // Living in the world means a real home lot and not special; a virtual lot does not
            // count.
            return sHouseholdList.FindAll(h => h.mLotHome != null && !h.mIsSpecial);
        }

        public static List<Household> GetTownieHouseholds()
        {
            // Townies are the non-special households with no real home lot, including those with
            // only a virtual lot.
            return sHouseholdList.FindAll(h => h.mLotHome == null && !h.mIsSpecial);
        }

        public static List<SimDescription> AllSimsLivingInWorld()
        {
            List<SimDescription> list = new List<SimDescription>();
            foreach (Household household in GetHouseholdsLivingInWorld())
            {
                list.AddRange(household.mMembers.AllSimDescriptionList);
            }
            return list;
        }

        public static List<SimDescription> AllNonGhostSimsLivingInWorld()
        {
            return AllSimsLivingInWorld().FindAll(d => !d.IsGhost);
        }

        public static List<SimDescription> AllTownieSimDescriptions()
        {
            return AllTownieSimDescriptions(null);
        }

        public static List<SimDescription> AllTownieSimDescriptions(Predicate<SimDescription> match)
        {
            List<SimDescription> list = new List<SimDescription>();
            foreach (Household household in GetTownieHouseholds())
            {
                foreach (SimDescription desc in household.mMembers.AllSimDescriptionList)
                {
                    // A null predicate accepts every member, which is how the parameterless
                    // overload returns all townies.
                    if (match == null || match(desc))
                    {
                        list.Add(desc);
                    }
                }
            }
            return list;
        }

        public static void DestroyHouseholdsWithoutGuardians()
        {
            // Iterates a copy because Destroy removes the household from sHouseholdList.
            foreach (Household household in new List<Household>(sHouseholdList))
            {
                if (household.mIsSpecial || household.mMembers.Count == 0)
                {
                    continue;
                }
                // Only SimDescriptionList is checked for a teen or older member, but once none is
                // found every description in AllSimDescriptionList is disposed before the
                // household itself is destroyed.
                if (!household.mMembers.SimDescriptionList.Exists(d => d.TeenOrAbove))
                {
                    foreach (SimDescription desc in household.mMembers.AllSimDescriptionList)
                    {
                        desc.Dispose(true, false, false, false, true);
                    }
                    household.Destroy();
                }
            }
        }

        public static void FindSuitableServiceAndTownieAccomodations()
        {
            FindSuitableServiceAndTownieAccomodations(false);
        }

        public static void FindSuitableServiceAndTownieAccomodations(bool force)
        {
            foreach (Household household in sHouseholdList)
            {
                // Only households without a real lot are touched; without force those that already
                // have a virtual lot keep it. Clearing first means that if no lot qualifies, the
                // members end up with no virtual lot.
                if (household.mLotHome == null && (force || household.mVirtualLotHome == null))
                {
                    household.mVirtualLotHome = null;
                    household.FindSuitableVirtualHome();
                }
            }
        }

        public static void ClearStatics()
        {
            // Resets the static references, so special households and the roommate manager are
            // created afresh on their next access.
            sHouseholdList.Clear();
            sActiveHousehold = null;
            sNpcHousehold = null;
            sPetHousehold = null;
            sMermaidHousehold = null;
            sAlienHousehold = null;
            sTouristHousehold = null;
            sServobotHousehold = null;
            sPreviousTravelerHousehold = null;
            sRoommateManager = null;
            sOldIdToNewSimDescriptionMap = null;
            sHighlightedDiveLots = null;
            mDirtyNameSimIds.Clear();
            IsTravelImport = false;
        }

        public static IScriptObjectGroup GetPersistGroup()
        {
            return LoadSaveManager.GetGlobalObjectGroup();
        }

        // Lots
        public Lot LotHome
        {
            get { return mLotHome; }
        }

        public ulong LotId
        {
            // 0 stands for no home lot.
            get { return mLotHome != null ? mLotHome.LotId : 0; }
        }

        public Lot VirtualLotHome
        {
            get { return mVirtualLotHome; }
        }

        public void SetLot(Lot lot)
        {
            // A real lot overrides any virtual one; setting null keeps the virtual lot as it is.
            mLotHome = lot;
            if (lot != null)
            {
                mVirtualLotHome = null;
            }
        }

        public void SetVirtualLot(Lot lot)
        {
            mVirtualLotHome = lot;
        }

        public void FindSuitableVirtualHome()
        {
            if (mLotHome != null)
            {
                return;
            }
            // The first lot with virtual residential slots wins; if none has them, the current
            // virtual lot is kept and still pushed to every member.
            foreach (Lot lot in LotManager.AllLots)
            {
                if (lot.HasVirtualResidentialSlots)
                {
                    mVirtualLotHome = lot;
                    break;
                }
            }
            foreach (SimDescription desc in mMembers.AllSimDescriptionList)
            {
                desc.SetVirtualLot(mVirtualLotHome);
            }
        }

        public WorldName GetHomeWorld()
        {
            // The first member's home world stands for the household; an empty household falls
            // back to the current world.
            foreach (SimDescription desc in mMembers.AllSimDescriptionList)
            {
                return desc.HomeWorld;
            }
            return GameUtils.GetCurrentWorld();
        }

        public void MoveOut()
        {
            if (mLotHome != null)
            {
                // The lot is told before mLotHome is cleared; the virtual lot is not affected.
                mLotHome.MoveOut(this);
            }
            mLotHome = null;
        }

        public void OnHouseholdEvicted()
        {
            Sims3.Gameplay.Careers.Occupation.OnHouseholdEvicted(this);
        }

        public void UpdateSharedInventories(Lot lot, bool onLoad)
        {
            // Each shared inventory is created once and then kept for later calls.
            if (mSharedFamilyInventory == null)
            {
                mSharedFamilyInventory = SharedFamilyInventory.Create(this);
            }
            if (mSharedFridgeInventory == null)
            {
                mSharedFridgeInventory = SharedFridgeInventory.Create(this);
            }
        }

        public SharedFamilyInventory SharedFamilyInventory
        {
            get { return mSharedFamilyInventory; }
        }

        public SharedFridgeInventory SharedFridgeInventory
        {
            get { return mSharedFridgeInventory; }
        }

        public RealEstateManager RealEstateManager
        {
            get { return mRealEstateManager; }
            set { mRealEstateManager = value; }
        }

        public List<Lot> GreetedLots
        {
            // Returns a new list of the keys, so callers can change it without touching the
            // greeted-lot dictionary.
            get { return new List<Lot>(mGreetedLots.Keys); }
        }

        public bool IsGreetedOnLot(Lot lot, ObjectGuid simId)
        {
            List<ObjectGuid> greeted;
            // An InvalidObjectGuid entry marks the whole household greeted on that lot, so any sim
            // passes; otherwise the sim's own id must be listed. Example: a lot holding only
            // InvalidObjectGuid returns true for every sim.
            return lot != null && mGreetedLots.TryGetValue(lot, out greeted) && (greeted.Contains(ObjectGuid.InvalidObjectGuid) || greeted.Contains(simId));
        }

        public void AddGreetedLotToHousehold(Lot lot, ObjectGuid simId)
        {
            if (lot == null)
            {
                return;
            }
            List<ObjectGuid> greeted;
            // The list for a lot is created on first greeting; adding the same id twice keeps one
            // entry.
            if (!mGreetedLots.TryGetValue(lot, out greeted))
            {
                greeted = new List<ObjectGuid>();
                mGreetedLots[lot] = greeted;
            }
            if (!greeted.Contains(simId))
            {
                greeted.Add(simId);
            }
        }

        public static void CleanupHighlightedDiveLotDictionary()
        {
            if (sHighlightedDiveLots == null)
            {
                return;
            }
            List<ulong> stale = new List<ulong>();
            // Stale keys are gathered first because a Dictionary cannot be changed while it is
            // enumerated; a key is stale when no SimDescription with that id can be found.
            foreach (KeyValuePair<ulong, DivingLotMapTag.DiveLotMapTagData> entry in sHighlightedDiveLots)
            {
                if (SimDescription.Find(entry.Key) == null)
                {
                    stale.Add(entry.Key);
                }
            }
            foreach (ulong id in stale)
            {
                sHighlightedDiveLots.Remove(id);
            }
        }

        public CaregiverRoutingMonitor GetCaregiverRoutingMonitor(Lot lot, bool create)
        {
            CaregiverRoutingMonitor monitor;
            // Returns null when no monitor exists and create is false; with create true a new
            // monitor for this household and lot is stored and returned.
            if (!mCaregiverRoutingMonitors.TryGetValue(lot, out monitor) && create)
            {
                monitor = new CaregiverRoutingMonitor(this, lot);
                mCaregiverRoutingMonitors[lot] = monitor;
            }
            return monitor;
        }

        public void RemoveCaregiverRoutingMonitor(Lot lot)
        {
            mCaregiverRoutingMonitors.Remove(lot);
        }

        public void ClearCaregiverRoutingMonitors()
        {
            mCaregiverRoutingMonitors.Clear();
        }

        // Funds
        public int FamilyFunds
        {
            get { return mFamilyFunds; }
            // Assignment goes through SetFamilyFunds with per-sim events enabled.
            set { SetFamilyFunds(value, true); }
        }

        public void SetFamilyFunds(int funds)
        {
            SetFamilyFunds(funds, true);
        }

        public void SetFamilyFunds(int funds, bool sendEvents)
        {
            int oldFunds = mFamilyFunds;
            mFamilyFunds = funds;
            // Nothing is raised when the value is unchanged. Otherwise FamilyFundsChanged fires
            // first, then, if asked, per-sim events with the difference: going from 500 to 800
            // passes 300.
            if (funds != oldFunds)
            {
                OnFundsChanged(oldFunds, funds);
                if (sendEvents)
                {
                    SendEventsOnFundsChanged(funds - oldFunds);
                }
            }
        }

        public void ModifyFamilyFunds(int amount)
        {
            SetFamilyFunds(mFamilyFunds + amount, true);
        }

        public void SendEventsOnFundsChanged(int delta)
        {
            foreach (Sim sim in AllActors)
            {
                // The old value is rebuilt as current funds minus delta, so this must run after
                // mFamilyFunds is updated; with funds at 800 and delta 300 each event carries 500
                // and 800. One event goes to each instantiated actor.
                EventTracker.SendEvent(new FamilyFundsChangedEvent(sim, mFamilyFunds - delta, mFamilyFunds));
            }
        }

        public void EnsureMinimumFunds()
        {
            // Only funds below kMinimumFamilyFunds are raised to it, and the raise sends the usual
            // events; richer households are left alone.
            if (mFamilyFunds < kMinimumFamilyFunds)
            {
                SetFamilyFunds(kMinimumFamilyFunds, true);
            }
        }

        public void MoneySaved(int reductionIndex, uint saved)
        {
            uint total;
            mMoneySaved.TryGetValue(reductionIndex, out total);
            // Adds to the running total for that index, starting from 0: saving 50 then 30 leaves
            // 80.
            mMoneySaved[reductionIndex] = total + saved;
        }

        public int ComputeNetWorthOfObjectsInHousehold(bool includeInventories)
        {
            int worth = 0;
            if (mLotHome != null)
            {
                foreach (GameObject obj in mLotHome.GetObjects<GameObject>())
                {
                    // Sims on the lot are excluded; every other game object on the home lot adds
                    // its Value.
                    if (!(obj is Sim))
                    {
                        worth += obj.Value;
                    }
                }
            }
            if (includeInventories)
            {
                foreach (Sim sim in AllActors)
                {
                    if (sim.Inventory != null)
                    {
                        // Inventory contents of each instantiated actor are added only when
                        // includeInventories is set.
                        foreach (GameObject obj in sim.Inventory.FindAll<GameObject>(false))
                        {
                            worth += obj.Value;
                        }
                    }
                }
            }
            return worth;
        }

        public int NetWorthOfHouseholdObjects
        {
            get { return ComputeNetWorthOfObjectsInHousehold(true); }
        }

        public int NetWorth()
        {
            // Funds plus object value, then the home lot's cost and all real estate when present.
            // Example: 1000 funds, 500 in objects and a 2000 lot give 3500.
            int worth = mFamilyFunds + ComputeNetWorthOfObjectsInHousehold(true);
            if (mLotHome != null)
            {
                worth += mLotHome.Cost;
            }
            if (mRealEstateManager != null)
            {
                worth += mRealEstateManager.GetValueOfAllProperties();
            }
            return worth;
        }

        public int CalculateTotalWorth()
        {
            return NetWorth();
        }

        // Objects and outfits owned by the household
        public bool HasObtained(UniqueObjectKey key)
        {
            // UniqueObjectKey is used as a flag set; any shared bit counts as obtained.
            return (UniqueObjectsObtained & key) != 0;
        }

        public void AddOutfitToWardrobe(ResourceKey outfitKey)
        {
            // Duplicate outfit keys are ignored, so AddWardrobeToWardrobe merges lists without
            // repeats.
            if (!Wardrobe.Contains(outfitKey))
            {
                Wardrobe.Add(outfitKey);
            }
        }

        public void AddWardrobeToWardrobe(List<ResourceKey> wardrobe)
        {
            foreach (ResourceKey key in wardrobe)
            {
                AddOutfitToWardrobe(key);
            }
        }

        public void AddServiceUniforms(List<ResourceKey> uniforms)
        {
            foreach (ResourceKey key in uniforms)
            {
                // Same duplicate check as the wardrobe, for uniforms.
                if (!ServiceUniforms.Contains(key))
                {
                    ServiceUniforms.Add(key);
                }
            }
        }

        public void RemoveCompletedOpportunity(OpportunityNames guid)
        {
            mCompletedOpportunities.Remove((ulong)guid);
        }

        public void GiveIngredients()
        {
            // Creates shared inventories only for a household with a home lot and no fridge
            // inventory yet.
            if (mSharedFridgeInventory == null && mLotHome != null)
            {
                UpdateSharedInventories(mLotHome, false);
            }
        }

        // Life events of the household
        private AlarmHandle mParentVacationAlarm = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Each alarm handle holds kInvalidHandle while no alarm is pending; RemoveAlarm and the
        /// alarm callbacks restore that value.
        /// </summary>
        private AlarmHandle mSocialWorkerAlarm = AlarmHandle.kInvalidHandle;
        private AlarmHandle mRepomanAlarm = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Marks that the vacation check should be running, so SetupVacationAlarms can re-arm a
        /// missing alarm.
        /// </summary>
        private bool mParentFreeVacationTrigger;

        [Tunable, TunableComment("Hours a sim may stay in distress before the social worker is called")]
        public static float kSocialWorkerHours = 4f;
        [Tunable, TunableComment("Hours before the repo man revisits")]
        public static float kRepomanRevisitHours = 24f;

        private static void RemoveAlarm(ref AlarmHandle handle)
        {
            // Clearing the handle lets later checks see no pending alarm, and a second call does
            // nothing.
            if (handle != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.Global.RemoveAlarm(handle);
                handle = AlarmHandle.kInvalidHandle;
            }
        }

        public void SetParentFreeVacationTrigger(bool showedLastCall, bool acceptedLastCall)
        {
            // Any pending check is replaced, so at most one vacation alarm exists; the delay comes
            // from the two flags passed in.
            RemoveAlarm(ref mParentVacationAlarm);
            mParentFreeVacationTrigger = true;
            float hours = ParentsLeavingTownSituation.NextCheckTime(showedLastCall, acceptedLastCall);
            mParentVacationAlarm = AlarmManager.Global.AddAlarm(hours, TimeUnit.Hours, OnParentVacationAlarm, "Parents free vacation", AlarmType.AlwaysPersisted, null);
        }

        private void OnParentVacationAlarm()
        {
            // The handle is cleared first since the alarm has fired, leaving the method free to
            // schedule a new one.
            mParentVacationAlarm = AlarmHandle.kInvalidHandle;
            List<Sim> teens;
            List<Sim> adults;
            // An inactive household, a check that says not to offer leaving town, or no suitable
            // adults and teens reschedules with both flags false; a dialog that could not be shown
            // reschedules with the first flag true.
            if (!IsActive || !ParentsLeavingTownSituation.ShouldShowOptionOfLeavingTown(this) || !ParentsLeavingTownSituation.TryGetAdultsAndTeens(this, out teens, out adults))
            {
                SetParentFreeVacationTrigger(false, false);
                return;
            }
            if (!ParentsLeavingTownSituation.TryShowingDialogForVacation(this, teens, adults))
            {
                SetParentFreeVacationTrigger(true, false);
            }
        }

        public void ResetParentVacationsTrigger()
        {
            // Turns the trigger off as well as removing the alarm, so SetupVacationAlarms will not
            // re-arm it; RemoveParentsFreeVacationAlarm leaves the trigger on.
            mParentFreeVacationTrigger = false;
            RemoveAlarm(ref mParentVacationAlarm);
        }

        public void RemoveParentsFreeVacationAlarm()
        {
            RemoveAlarm(ref mParentVacationAlarm);
        }

        public void ResetVacationTriggerIfNeeded()
        {
            // Re-arms only when no alarm is pending and no parents-gone situation exists for this
            // household.
            if (mParentVacationAlarm == AlarmHandle.kInvalidHandle && ParentsLeavingTownSituation.FindParentsGoneSituationForHousehold(this) == null)
            {
                SetParentFreeVacationTrigger(false, false);
            }
        }

        public void SetupVacationAlarms()
        {
            // Re-arms a trigger that is on but has no alarm, as after RemoveVacationAlarms.
            if (mParentFreeVacationTrigger && mParentVacationAlarm == AlarmHandle.kInvalidHandle)
            {
                SetParentFreeVacationTrigger(false, false);
            }
        }

        public void RemoveVacationAlarms()
        {
            RemoveAlarm(ref mParentVacationAlarm);
        }

        private Sim mSocialWorkerSim;
        private CommodityKind mSocialWorkerCommodity;

        public void SetSocialWorkerTrigger(Sim sim, CommodityKind commodity)
        {
            // While an alarm is pending further requests are ignored, so the first sim and
            // commodity are the ones checked.
            if (mSocialWorkerAlarm != AlarmHandle.kInvalidHandle)
            {
                return;
            }
            mSocialWorkerSim = sim;
            mSocialWorkerCommodity = commodity;
            mSocialWorkerAlarm = AlarmManager.Global.AddAlarm(kSocialWorkerHours, TimeUnit.Hours, OnSocialWorkerAlarm, "Social worker trigger", AlarmType.AlwaysPersisted, null);
        }

        private void OnSocialWorkerAlarm()
        {
            mSocialWorkerAlarm = AlarmHandle.kInvalidHandle;
            Sim sim = mSocialWorkerSim;
            mSocialWorkerSim = null;
            // Nothing is requested if the sim is gone, has left the household, or the household
            // has no home lot.
            if (sim == null || sim.HasBeenDestroyed || mLotHome == null || sim.Household != this)
            {
                return;
            }
            Motive motive = sim.Motives != null ? sim.Motives.GetMotive(mSocialWorkerCommodity) : null;
            // A motive back at zero or above means the distress ended and no worker is called; a
            // sim without that motive is still reported.
            if (motive != null && motive.Value >= 0f)
            {
                return;
            }
            // Humans get the child abuse social worker, other sims the pet one; an existing
            // request for the lot is not repeated.
            Service worker = sim.IsHuman ? (Service)SocialWorkerChildAbuse.Instance : SocialWorkerPetPutUp.Instance;
            if (worker != null && !worker.IsServiceRequested(mLotHome))
            {
                worker.MakeServiceRequest(mLotHome, true, sim.ObjectId);
            }
        }

        public void ResetSocialWorkerTrigger()
        {
            RemoveAlarm(ref mSocialWorkerAlarm);
            mSocialWorkerSim = null;
        }

        public void SetRepomanRevisitTrigger()
        {
            RemoveAlarm(ref mRepomanAlarm);
            // Rescheduling replaces any pending revisit, so the countdown restarts from now.
            mRepomanAlarm = AlarmManager.Global.AddAlarm(kRepomanRevisitHours, TimeUnit.Hours, OnRepomanAlarm, "Repoman revisit", AlarmType.AlwaysPersisted, null);
        }

        private void OnRepomanAlarm()
        {
            mRepomanAlarm = AlarmHandle.kInvalidHandle;
            Repoman repoman = Repoman.Instance;
            // The repo man is requested only while delinquent funds or unpaid bills remain and no
            // request is open for the lot.
            if (repoman != null && mLotHome != null && (DelinquentFunds > 0 || UnpaidBills > 0) && !repoman.IsServiceRequested(mLotHome))
            {
                repoman.MakeServiceRequest(mLotHome, true, ObjectGuid.InvalidObjectGuid);
            }
        }

        // Travel and teardown
        public void MoveToPreviousTravelerHousehold()
        {
            sPreviousTravelerHousehold = this;
        }

        public void PostImport()
        {
            foreach (SimDescription desc in mMembers.AllSimDescriptionList)
            {
                // Each imported member is fixed up and then told of its household.
                desc.Fixup();
                desc.OnHouseholdChanged(this, false);
            }
        }

        public void CleanupRelationships()
        {
            foreach (SimDescription desc in mMembers.AllSimDescriptionList)
            {
                Sims3.Gameplay.Socializing.Relationship.RemoveSimDescriptionRelationships(desc);
            }
        }

        public void ExterminateHousehold()
        {
            // Each member's mini description is removed and the member disposed; the lists are
            // cleared after the loop rather than during it.
            foreach (SimDescription desc in AllSimDescriptions)
            {
                MiniSimDescription.RemoveMSD(desc.SimDescriptionId);
                desc.Dispose(true, false, true, true, true);
            }
            mMembers.SimDescriptionList.Clear();
            mMembers.PetSimDescriptionList.Clear();
            mTemporaryMembers.Clear();
        }

        public void Destroy()
        {
            if (mHasBeenDestroyed)
            {
                return;
            }
            // Set before anything else so a second call, including one through Dispose, returns at
            // once.
            mHasBeenDestroyed = true;
            MoveOut();
            RemoveAlarm(ref mParentVacationAlarm);
            RemoveAlarm(ref mSocialWorkerAlarm);
            RemoveAlarm(ref mRepomanAlarm);
            if (mSharedFamilyInventory != null)
            {
                mSharedFamilyInventory.Destroy();
                mSharedFamilyInventory = null;
            }
            if (mSharedFridgeInventory != null)
            {
                mSharedFridgeInventory.Destroy();
                mSharedFridgeInventory = null;
            }
            // Dropping the list entry removes the household from the static queries such as
            // EverySimDescription.
            sHouseholdList.Remove(this);
            if (sActiveHousehold == this)
            {
                sActiveHousehold = null;
            }
            if (mProxy != null)
            {
                // The proxy object is destroyed in the simulator last.
                Simulator.DestroyObject(mProxy.ObjectId);
            }
        }

        public void Dispose()
        {
            Destroy();
        }

        public void LogDumpSummary()
        {
            Console.WriteLine(ToString());
        }

        public void LogDumpDetails()
        {
            Console.WriteLine(ToString());
            foreach (SimDescription desc in AllSimDescriptions)
            {
                // One indented line per member with its age and gender.
                Console.WriteLine("  " + desc + " " + desc.Age + " " + desc.Gender);
            }
        }
    }
}
