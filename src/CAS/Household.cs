/*
 * Keeps a household's members, split into humans and pets, plus a separate list of temporary
 * members who count for lookup but not for capacity. It also keeps a global registry of households
 * and the shared static households. Moving a member goes through Add and Remove: the member leaves
 * its old household first, then joins, then listeners get the HouseholdSimsChanged event. Capacity
 * checks count a pregnancy as one extra member of the mother's species and compare the totals
 * against the tunable caps. Household ids come from a static counter that ImportContent moves past
 * any imported id. Export and import cover only the id, name, bio, funds and unpaid bills.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.CAS
{
    [Persistable]
    public partial class Household : IExportableContent, IAlarmOwner, IScriptLogic
    {
        /// <summary>
        /// Raised by FireSimsChanged. On an add, oldHousehold is the household the member came
        /// from, or null. On a remove, it is this household.
        /// </summary>
        public delegate void HouseholdSimsChangedCallback(HouseholdEvent householdEvent, IActor member, Household oldHousehold);

        [Tunable, TunableComment("Most humans a household may hold")]
        public static int kMaxNumSims = 8;
        [Tunable, TunableComment("Most pets a household may hold")]
        public static int kMaxNumPets = 6;
        [Tunable, TunableComment("Most members, humans and pets together, a household may hold")]
        public static int kMaxHouseholdSize = 10;
        [Tunable, TunableComment("Funds at and above which a household counts as rich")]
        public static int kRichFamilyFunds = 100000;
        [Tunable, TunableComment("Funds a new household starts with")]
        public static int kInitialFamilyFunds = 20000;
        [Tunable, TunableComment("Funds a household is raised to when it has less")]
        public static int kMinimumFamilyFunds = 0;

        /// <summary>
        /// Create fills this list unless it is told not to, and Find searches only this list, so a
        /// household made with addToHouseholdList false cannot be found by Find.
        /// </summary>
        [PersistableStatic]
        public static List<Household> sHouseholdList = new List<Household>();
        /// <summary>
        /// Created on first use by AddOldIdToDescription and dropped by
        /// CleanupOldIdToNewSimDescriptionMap, so it is null between those calls.
        /// </summary>
        public static Dictionary<ulong, SimDescription> sOldIdToNewSimDescriptionMap;
        public static Dictionary<ulong, DivingLotMapTag.DiveLotMapTagData> sHighlightedDiveLots;
        public static List<ulong> mDirtyNameSimIds = new List<ulong>();
        public static bool IsTravelImport;

        /// <summary>
        /// The constructor hands out ids counting up from this base plus one.
        /// </summary>
        private const ulong kHouseholdIdBase = 0x4800000000000000UL;
        [PersistableStatic]
        private static ulong sNextHouseholdId = kHouseholdIdBase + 1;
        [PersistableStatic]
        private static Household sActiveHousehold;
        [PersistableStatic]
        private static Household sNpcHousehold;
        [PersistableStatic]
        private static Household sPetHousehold;
        [PersistableStatic]
        private static Household sMermaidHousehold;
        [PersistableStatic]
        private static Household sAlienHousehold;
        [PersistableStatic]
        private static Household sTouristHousehold;
        [PersistableStatic]
        private static Household sServobotHousehold;
        [PersistableStatic]
        private static Household sPreviousTravelerHousehold;
        private static RoommateManager sRoommateManager;

        private ulong mHouseholdId;
        private string mName;
        private string mBioText = string.Empty;
        private int mFamilyFunds;
        private Lot mLotHome;
        private Lot mVirtualLotHome;
        private bool mHasBeenDestroyed;
        private bool mIsSpecial;
        private bool mIsServiceNpc;
        private bool mIsPetHousehold;
        private bool mIsAlienHousehold;
        private bool mIsTouristHousehold;
        private bool mIsTravelHousehold;
        private bool mIsFutureDescendantHousehold;
        /// <summary>
        /// Permanent members only. NumMembers, IsFull and every capacity check count these lists
        /// and nothing else.
        /// </summary>
        private readonly Members mMembers = new Members();
        /// <summary>
        /// Visitors. Contains, FindMember and AllSimDescriptions include them, but no count or
        /// capacity check does.
        /// </summary>
        private readonly List<SimDescription> mTemporaryMembers = new List<SimDescription>();
        private SharedFamilyInventory mSharedFamilyInventory;
        private SharedFridgeInventory mSharedFridgeInventory;
        private RealEstateManager mRealEstateManager;
        private readonly Dictionary<Lot, CaregiverRoutingMonitor> mCaregiverRoutingMonitors = new Dictionary<Lot, CaregiverRoutingMonitor>();
        private readonly Dictionary<Lot, List<ObjectGuid>> mGreetedLots = new Dictionary<Lot, List<ObjectGuid>>();
        private readonly Dictionary<int, uint> mMoneySaved = new Dictionary<int, uint>();
        private readonly List<ulong> mCompletedOpportunities = new List<ulong>();

        /// <summary>
        /// The cast keeps the low 32 bits of the id. For the first id, base plus one, the result is
        /// 1.
        /// </summary>
        public uint mHouseholdTelemetryId;
        public int UnpaidBills;
        public int DelinquentFunds;
        public bool AutoBabysitter;
        public bool OwnedMapToTheStars;
        public string DoorbellSound;
        public UniqueObjectKey UniqueObjectsObtained;
        public DateAndTime LastChildFieldTripRequestDate = DateAndTime.Invalid;
        public DateAndTime LastTeenFieldTripRequestDate = DateAndTime.Invalid;
        public List<ResourceKey> Wardrobe = new List<ResourceKey>();
        public List<ResourceKey> ServiceUniforms = new List<ResourceKey>();
        public List<GameObject> ComeAndSeeOutOfWorldObjects = new List<GameObject>();

        public event HouseholdSimsChangedCallback HouseholdSimsChanged;

        /// <summary>
        /// A thin wrapper around one description. The Members indexer makes a new one on every
        /// access.
        /// </summary>
        public class Member
        {
            public SimDescription mSimDescription;

            public Member(SimDescription desc)
            {
                mSimDescription = desc;
            }
        }

        public class Members
        {
            public Member this[int index]
            {
                // Indexes the combined list, so humans come first and pets follow. With 3 humans,
                // index 3 is the first pet.
                get { return new Member(AllSimDescriptionList[index]); }
            }

            public readonly List<SimDescription> SimDescriptionList = new List<SimDescription>();
            public readonly List<SimDescription> PetSimDescriptionList = new List<SimDescription>();

            /// <summary>
            /// Builds a new list on every call, humans then pets. Changing the result does not
            /// change the household.
            /// </summary>
            public List<SimDescription> AllSimDescriptionList
            {
                get
                {
                    List<SimDescription> all = new List<SimDescription>(SimDescriptionList);
                    all.AddRange(PetSimDescriptionList);
                    return all;
                }
            }

            /// <summary>
            /// Skips members whose CreatedSim is null, so this can be shorter than Count.
            /// </summary>
            public List<Sim> SimList
            {
                get
                {
                    List<Sim> sims = new List<Sim>();
                    foreach (SimDescription desc in AllSimDescriptionList)
                    {
                        if (desc.CreatedSim != null)
                        {
                            sims.Add(desc.CreatedSim);
                        }
                    }
                    return sims;
                }
            }

            public List<Sim> ActorList
            {
                get { return SimList; }
            }

            public int Count
            {
                get { return SimDescriptionList.Count + PetSimDescriptionList.Count; }
            }

            public int PetCount
            {
                get { return PetSimDescriptionList.Count; }
            }

            public SimDescription GetSimDescriptionFromId(ulong id)
            {
                // Searches humans first and falls back to pets. Returns null when neither list has
                // the id.
                SimDescription found = SimDescriptionList.Find(d => d.SimDescriptionId == id);
                return found ?? PetSimDescriptionList.Find(d => d.SimDescriptionId == id);
            }

            public List<SimDescription> GetSimDescriptionsOfType(CASAGSAvailabilityFlags flags)
            {
                // A member matches if any of its flag bits overlaps the requested flags. All of
                // them do not have to match.
                return AllSimDescriptionList.FindAll(d => (d.GetCASAGSAvailabilityFlags() & flags) != CASAGSAvailabilityFlags.None);
            }

            internal void Add(SimDescription desc)
            {
                // Routes the description by IsHuman. A description already in its list is not
                // added a second time.
                List<SimDescription> list = desc.IsHuman ? SimDescriptionList : PetSimDescriptionList;
                if (!list.Contains(desc))
                {
                    list.Add(desc);
                }
            }

            internal bool Remove(SimDescription desc)
            {
                // The non-short-circuit | makes both removals run. The result is true if either
                // list held the description.
                return SimDescriptionList.Remove(desc) | PetSimDescriptionList.Remove(desc);
            }
        }

        /// <summary>
        /// Private so that households are built through Create, which registers them. Every new
        /// household takes the next id and the initial funds.
        /// </summary>
        private Household()
        {
            mHouseholdId = sNextHouseholdId++;
            mHouseholdTelemetryId = (uint)mHouseholdId;
            mFamilyFunds = kInitialFamilyFunds;
            mRealEstateManager = new RealEstateManager(this);
        }

        public static Household Create()
        {
            return Create(true);
        }

        public static Household Create(bool addToHouseholdList)
        {
            Household household = new Household();
            // Registers the household with the simulator, even when it is kept out of
            // sHouseholdList.
            Simulator.AddObject(household);
            if (addToHouseholdList)
            {
                sHouseholdList.Add(household);
            }
            return household;
        }

        public ulong HouseholdId
        {
            get { return mHouseholdId; }
        }

        private IScriptProxy mProxy;

        public IScriptProxy Proxy
        {
            get { return mProxy; }
            set { mProxy = value; }
        }

        public ObjectGuid ObjectId
        {
            // Stays InvalidObjectGuid until a proxy is assigned.
            get { return mProxy != null ? mProxy.ObjectId : ObjectGuid.InvalidObjectGuid; }
        }

        public ScriptExecuteType Init(bool postLoad)
        {
            return ScriptExecuteType.None;
        }

        public void Simulate()
        {
        }

        public void Stop()
        {
        }

        public void OnReset()
        {
        }

        public static Household Find(ulong householdId)
        {
            return sHouseholdList.Find(h => h.mHouseholdId == householdId);
        }

        public string Name
        {
            // A null name stays null. Any other value goes through LocalizeIfKey. NameUnlocalized
            // returns the stored text as it is.
            get { return mName == null ? null : SimDescription.LocalizeIfKey(mName); }
            set { mName = value; }
        }

        public string NameUnlocalized
        {
            get { return mName; }
        }

        public void SetName(string name)
        {
            mName = name;
        }

        public string BioText
        {
            // The stored bio starts as an empty string and is passed through LocalizeIfKey on
            // every read.
            get { return SimDescription.LocalizeIfKey(mBioText); }
            set { mBioText = value; }
        }

        public string BioTextUnlocalized
        {
            get { return mBioText; }
        }

        public override string ToString()
        {
            // Prints the raw name, the id as 16 hex digits, and the number of permanent members
            // with pets included but temporary members left out.
            return string.Format("{0} (0x{1:x16}, {2} members)", mName, mHouseholdId, mMembers.Count);
        }

        // Members
        public Members CurrentMembers
        {
            get { return mMembers; }
        }

        public List<SimDescription> SimDescriptions
        {
            get { return mMembers.SimDescriptionList; }
        }

        public List<SimDescription> PetSimDescriptions
        {
            get { return mMembers.PetSimDescriptionList; }
        }

        public List<SimDescription> AllSimDescriptions
        {
            get
            {
                // This is safe to extend because AllSimDescriptionList returns a new copy.
                // Temporary members are added after the permanent ones.
                List<SimDescription> all = mMembers.AllSimDescriptionList;
                all.AddRange(mTemporaryMembers);
                return all;
            }
        }

        public List<Sim> AllActors
        {
            get { return mMembers.SimList; }
        }

        public List<Sim> Sims
        {
            get
            {
                List<Sim> sims = new List<Sim>();
                foreach (SimDescription desc in mMembers.SimDescriptionList)
                {
                    if (desc.CreatedSim != null)
                    {
                        sims.Add(desc.CreatedSim);
                    }
                }
                return sims;
            }
        }

        public List<Sim> Pets
        {
            get
            {
                List<Sim> pets = new List<Sim>();
                foreach (SimDescription desc in mMembers.PetSimDescriptionList)
                {
                    if (desc.CreatedSim != null)
                    {
                        pets.Add(desc.CreatedSim);
                    }
                }
                return pets;
            }
        }

        public int NumMembers
        {
            get { return mMembers.Count; }
        }

        /// <summary>
        /// Each member with a non-null Pregnancy adds one, whatever its species. For example, 3
        /// members with one pregnant gives 4.
        /// </summary>
        public int NumActorMembersCountingPregnancy
        {
            get
            {
                int count = mMembers.Count;
                foreach (SimDescription desc in mMembers.AllSimDescriptionList)
                {
                    if (desc.Pregnancy != null)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Pregnancies count toward the mother's species. humansOnly removes only pet pregnancies,
        /// and human pregnancies are always counted. Example: 2 humans and a pregnant cat give 2
        /// and 2 with false, and 2 and 1 with true.
        /// </summary>
        public void GetNumberOfSimsAndPets(bool humansOnly, out int numSims, out int numPets)
        {
            numSims = mMembers.SimDescriptionList.Count;
            numPets = mMembers.PetSimDescriptionList.Count;
            foreach (SimDescription desc in mMembers.AllSimDescriptionList)
            {
                if (desc.Pregnancy == null)
                {
                    continue;
                }
                if (desc.IsHuman)
                {
                    numSims++;
                }
                else if (!humansOnly)
                {
                    numPets++;
                }
            }
        }

        public int GetNumberOfKids()
        {
            // Counts humans only. Pets are never included, whatever their age.
            return mMembers.SimDescriptionList.FindAll(d => d.ChildOrBelow).Count;
        }

        public bool IsFull
        {
            get
            {
                int numSims;
                int numPets;
                GetNumberOfSimsAndPets(false, out numSims, out numPets);
                // Checks the human cap and the total cap, with pregnancies included. The pet cap
                // is not checked here. For example, 6 humans and 4 pets make the household full,
                // because the total reaches 10.
                return numSims >= kMaxNumSims || numSims + numPets >= kMaxHouseholdSize;
            }
        }

        public bool Contains(SimDescription desc)
        {
            // Matches by id, then by reference. A different object with the same id is not counted
            // as contained.
            return desc != null && (mMembers.GetSimDescriptionFromId(desc.SimDescriptionId) == desc || mTemporaryMembers.Contains(desc));
        }

        private bool IsMember(SimDescription desc)
        {
            // Checks permanent members only. It does not check for null, so callers must rule out
            // null first.
            return mMembers.GetSimDescriptionFromId(desc.SimDescriptionId) == desc;
        }

        public SimDescription FindMember(ulong simDescriptionId)
        {
            SimDescription found = mMembers.GetSimDescriptionFromId(simDescriptionId);
            // Permanent members win over temporary ones with the same id.
            return found ?? mTemporaryMembers.Find(d => d.SimDescriptionId == simDescriptionId);
        }

        public Sim FindSim(ulong simDescriptionId)
        {
            SimDescription desc = FindMember(simDescriptionId);
            return desc != null ? desc.CreatedSim : null;
        }

        public List<Sim> GetSimsOfType(CASAGSAvailabilityFlags flags)
        {
            List<Sim> sims = new List<Sim>();
            foreach (SimDescription desc in mMembers.GetSimDescriptionsOfType(flags))
            {
                if (desc.CreatedSim != null)
                {
                    sims.Add(desc.CreatedSim);
                }
            }
            return sims;
        }

        public void HasPetsOfType(out bool hasDog, out bool hasHorse, out bool hasCat)
        {
            hasDog = mMembers.PetSimDescriptionList.Exists(d => d.IsADogSpecies);
            hasHorse = mMembers.PetSimDescriptionList.Exists(d => d.IsHorse);
            hasCat = mMembers.PetSimDescriptionList.Exists(d => d.IsCat);
        }

        public bool HasServoBot()
        {
            return mMembers.SimDescriptionList.Exists(d => d.IsEP11Bot);
        }

        public bool HasAnimalExpert()
        {
            return mMembers.SimDescriptionList.Exists(d => d.HasTrait(TraitNames.AnimalLover) || d.HasTrait(TraitNames.DogPerson) || d.HasTrait(TraitNames.CatPerson) || d.HasTrait(TraitNames.Equestrian));
        }

        public Sim GetRandomNonRoommateSim()
        {
            // Only humans with a created Sim can be picked. Returns null when every candidate is
            // an NPC roommate or none exists.
            List<Sim> candidates = Sims.FindAll(s => !RoommateManager.IsNPCRoommate(s));
            return candidates.Count > 0 ? RandomUtil.GetRandomObjectFromList(candidates) : null;
        }

        /// <summary>
        /// The order matters. The member leaves the old household first, which fires that
        /// household's removal event and can destroy it if it is now empty. Then any temporary
        /// entry here is dropped so the member is never listed twice. Only after that is it added,
        /// told about its new household, synced to its mini description and announced.
        /// </summary>
        public void Add(SimDescription desc)
        {
            if (desc == null || IsMember(desc))
            {
                return;
            }
            Household oldHousehold = desc.Household;
            if (oldHousehold != null && oldHousehold != this)
            {
                oldHousehold.Remove(desc);
            }
            mTemporaryMembers.Remove(desc);
            mMembers.Add(desc);
            desc.OnHouseholdChanged(this, false);
            OnMemberChanged(desc, desc.CreatedSim);
            FireSimsChanged(HouseholdEvent.kSimAdded, desc.CreatedSim, oldHousehold);
        }

        /// <summary>
        /// Moves the member without events, OnHouseholdChanged or mini description updates. It
        /// edits the old household's lists directly, so the old household is never destroyed, even
        /// when it becomes empty.
        /// </summary>
        public void AddSilent(SimDescription desc)
        {
            if (desc == null || IsMember(desc))
            {
                return;
            }
            Household oldHousehold = desc.Household;
            if (oldHousehold != null && oldHousehold != this)
            {
                oldHousehold.mMembers.Remove(desc);
                oldHousehold.mTemporaryMembers.Remove(desc);
            }
            mTemporaryMembers.Remove(desc);
            mMembers.Add(desc);
            desc.SetHousehold(this);
        }

        public void AddSim(Sim sim)
        {
            if (sim != null)
            {
                Add(sim.SimDescription);
            }
        }

        /// <summary>
        /// Sets the back-reference only when the description has no household, so a visitor keeps
        /// pointing at its real household.
        /// </summary>
        public void AddTemporary(SimDescription desc)
        {
            if (desc != null && !Contains(desc))
            {
                mTemporaryMembers.Add(desc);
                if (desc.Household == null)
                {
                    desc.SetHousehold(this);
                }
            }
        }

        /// <summary>
        /// Clears the back-reference only if it still points here, so a visitor's real household
        /// link is left alone.
        /// </summary>
        public void RemoveTemporary(SimDescription desc)
        {
            if (mTemporaryMembers.Remove(desc) && desc.Household == this)
            {
                desc.SetHousehold(null);
            }
        }

        public void Remove(SimDescription desc)
        {
            Remove(desc, true);
        }

        /// <summary>
        /// Temporary entries are dropped first. If the description was not a permanent member, the
        /// only other effect is clearing a back-reference that points here.
        /// </summary>
        public void Remove(SimDescription desc, bool destroyIfEmpty)
        {
            if (desc == null)
            {
                return;
            }
            bool wasTemporary = mTemporaryMembers.Remove(desc);
            if (!mMembers.Remove(desc))
            {
                if (wasTemporary && desc.Household == this)
                {
                    desc.SetHousehold(null);
                }
                return;
            }
            // Add calls this before changing the back-reference, so it still points here at that
            // moment and the member is told it has left.
            if (desc.Household == this)
            {
                desc.OnHouseholdChanged(null, false);
            }
            OnMemberChanged(desc, desc.CreatedSim);
            FireSimsChanged(HouseholdEvent.kSimRemoved, desc.CreatedSim, this);
            // Special households and the active household are kept even when they are empty.
            // RemoveSimKeepHousehold turns the destruction off.
            if (destroyIfEmpty && mMembers.Count == 0 && !mIsSpecial && this != sActiveHousehold)
            {
                Destroy();
            }
        }

        public void RemoveSim(Sim sim)
        {
            if (sim != null)
            {
                Remove(sim.SimDescription);
            }
        }

        public void RemoveSimKeepHousehold(SimDescription desc)
        {
            Remove(desc, false);
        }

        public void OnMemberChanged(SimDescription desc, Sim sim)
        {
            // Pushes the current permanent member list, without temporary members, to the mini
            // description that matches the member's id, if one exists.
            MiniSimDescription msd = desc != null ? MiniSimDescription.Find(desc.SimDescriptionId) : null;
            if (msd != null)
            {
                msd.UpdateHouseholdMembers(mMembers.AllSimDescriptionList);
            }
        }

        private void FireSimsChanged(HouseholdEvent householdEvent, IActor member, Household oldHousehold)
        {
            // Handlers run in order, inside the Add or Remove call.
            if (HouseholdSimsChanged != null)
            {
                HouseholdSimsChanged(householdEvent, member, oldHousehold);
            }
        }

        public bool CanAddSpeciesToHousehold(CASAgeGenderFlags species)
        {
            return CanAddSpeciesToHousehold(species, 1, true);
        }

        /// <summary>
        /// Adds count minus one to the matching species so that the strict &lt; tests in
        /// CanSpeciesGetAddedToHousehold allow the last free slot. For example, 5 humans adding 3
        /// passes 7 humans, and 7 &lt; 8 allows it. A pets-only call counts human pregnancies but
        /// not pet pregnancies when countPregnancy is false.
        /// </summary>
        public bool CanAddSpeciesToHousehold(CASAgeGenderFlags species, int count, bool countPregnancy)
        {
            int numSims;
            int numPets;
            GetNumberOfSimsAndPets(!countPregnancy, out numSims, out numPets);
            bool human = species == CASAgeGenderFlags.Human || species == CASAgeGenderFlags.None;
            return CanSpeciesGetAddedToHousehold(species, human ? numSims + count - 1 : numSims, human ? numPets : numPets + count - 1);
        }

        /// <summary>
        /// The total must stay under kMaxHouseholdSize before the species cap is checked. None is
        /// treated as human.
        /// </summary>
        public static bool CanSpeciesGetAddedToHousehold(CASAgeGenderFlags species, int numSims, int numPets)
        {
            if (numSims + numPets >= kMaxHouseholdSize)
            {
                return false;
            }
            if (species == CASAgeGenderFlags.Human || species == CASAgeGenderFlags.None)
            {
                return numSims < kMaxNumSims;
            }
            return numPets < kMaxNumPets;
        }

        public bool CanAddSimDescriptionToHousehold(SimDescription desc)
        {
            return desc != null && !Contains(desc) && CanAddSpeciesToHousehold(desc.Species);
        }

        public static int GetAllowableNumChildren(SimDescription mother, int wanted, int numSims, int numPets)
        {
            // Room is the smaller of the species slots left and the total slots left. Example: a
            // human mother with 7 humans and 1 pet gives min(1, 2) = 1.
            int room = mother.IsHuman ? Math.Min(kMaxNumSims - numSims, kMaxHouseholdSize - numSims - numPets) : Math.Min(kMaxNumPets - numPets, kMaxHouseholdSize - numSims - numPets);
            // The result is clamped between 0 and wanted, so a household already over a cap gets
            // 0, not a negative number.
            return Math.Max(0, Math.Min(wanted, room));
        }

        public bool CanMergeWithHousehold(Household other, bool countPregnancy)
        {
            if (other == null || other == this)
            {
                return false;
            }
            int numSims;
            int numPets;
            int otherSims;
            int otherPets;
            GetNumberOfSimsAndPets(!countPregnancy, out numSims, out numPets);
            other.GetNumberOfSimsAndPets(!countPregnancy, out otherSims, out otherPets);
            // Uses <=, because these are the combined totals after the merge. For example, 5
            // humans plus 3 humans gives 8, which fits.
            return numSims + otherSims <= kMaxNumSims && numPets + otherPets <= kMaxNumPets && numSims + otherSims + numPets + otherPets <= kMaxHouseholdSize;
        }

        public static bool IsValidHousehold(IEnumerable<ISimDescription> members, out string reason)
        {
            int numSims = 0;
            int numPets = 0;
            foreach (ISimDescription member in members)
            {
                if (member.IsHuman)
                {
                    numSims++;
                }
                else
                {
                    numPets++;
                }
            }
            reason = string.Empty;
            // The human message wins. Without pets it is also used when humans alone exceed the
            // total cap.
            if (numSims > kMaxNumSims || (numPets == 0 && numSims > kMaxHouseholdSize))
            {
                reason = Localization.LocalizeString("Ui/Caption/MovingDialog:TooManySims");
                return false;
            }
            // Example: 7 humans and 4 pets pass the human test, but the total of 11 exceeds 10, so
            // the pet message is returned.
            if (numPets > kMaxNumPets || numSims + numPets > kMaxHouseholdSize)
            {
                reason = Localization.LocalizeString("Ui/Caption/MovingDialog:TooManyPets");
                return false;
            }
            // On success, reason is left as an empty string.
            return true;
        }

        public void MarkSimsAsProtected()
        {
            foreach (SimDescription desc in mMembers.AllSimDescriptionList)
            {
                // Protects permanent members only. Temporary members are not marked.
                desc.GetMiniSimForProtection().AddProtection(MiniSimDescription.ProtectionFlag.PartialFromPlayer);
            }
        }

        public static void AddOldIdToDescription(ulong oldId, SimDescription desc)
        {
            if (sOldIdToNewSimDescriptionMap == null)
            {
                sOldIdToNewSimDescriptionMap = new Dictionary<ulong, SimDescription>();
            }
            // A repeated old id overwrites the earlier entry.
            sOldIdToNewSimDescriptionMap[oldId] = desc;
        }

        public static void CleanupOldIdToNewSimDescriptionMap()
        {
            sOldIdToNewSimDescriptionMap = null;
        }

        public static void ClearDirtyNameSimIDs()
        {
            mDirtyNameSimIds.Clear();
        }

        public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            // Writes five tagged fields. Null strings are written as empty ones.
            writer.WriteUint64(0x0C1B0001u, mHouseholdId);
            writer.WriteString(0x0C1B0002u, mName ?? string.Empty);
            writer.WriteString(0x0C1B0003u, mBioText ?? string.Empty);
            writer.WriteInt32(0x0C1B0004u, mFamilyFunds);
            writer.WriteInt32(0x0C1B0005u, UnpaidBills);
            return true;
        }

        public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            ulong id;
            string text;
            int value;
            // A missing or zero id keeps the id the constructor assigned. A nonzero id replaces it
            // and moves the static counter past it. For example, with the counter at base plus 5,
            // importing base plus 9 sets it to base plus 10.
            if (reader.ReadUint64(0x0C1B0001u, out id, 0) && id != 0)
            {
                mHouseholdId = id;
                sNextHouseholdId = Math.Max(sNextHouseholdId, id + 1);
            }
            // Each field is overwritten only when its read succeeds. Otherwise the value from the
            // constructor or the field's default stays.
            if (reader.ReadString(0x0C1B0002u, out text, string.Empty))
            {
                mName = text;
            }
            if (reader.ReadString(0x0C1B0003u, out text, string.Empty))
            {
                mBioText = text;
            }
            if (reader.ReadInt32(0x0C1B0004u, out value, kInitialFamilyFunds))
            {
                mFamilyFunds = value;
            }
            if (reader.ReadInt32(0x0C1B0005u, out value, 0))
            {
                UnpaidBills = value;
            }
            return true;
        }

        /// <summary>
        /// Writes only the name, bio and funds inside one Household element. Null strings become
        /// empty elements.
        /// </summary>
        public void CharacterExport(CustomXmlWriter writer)
        {
            writer.WriteStartElement("Household");
            writer.WriteElementString("Name", mName ?? string.Empty);
            writer.WriteElementString("Bio", mBioText ?? string.Empty);
            writer.WriteElementString("Funds", mFamilyFunds.ToString());
            writer.WriteEndElement();
        }
    }
}
