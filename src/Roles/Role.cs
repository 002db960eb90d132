/*
 * Represents an NPC role held by one sim and drives that role through a daily schedule.
 * RoleManager-style callers build a role through CreateRole, which picks the subclass for the
 * RoleType. The constructor links the sim, registers daily start/end alarms and prepares a
 * uniform, and CreateRole then calls StartRole once right away. Start alarms defer StartRole
 * through a one-shot simulator object, while end alarms call EndRole directly. RemoveSimFromRole
 * is the full teardown: it ends the role, drops alarms and outfits and unlinks the sim, giver and
 * manager.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;
using Sims3.Gameplay;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using static Sims3.Gameplay.Skills.Bartending;
using static Sims3.Gameplay.Skills.Styling;
using static Sims3.Gameplay.Skills.Tattooing;

namespace Sims3.Gameplay.Roles
{
    [Persistable]
    public class Role : IAlarmOwner
    {
        /// <summary>
        /// Looked up on every access from the role type and the world captured at construction, so
        /// a role keeps reading its original world's data; OnLoadFixUp treats a null result as a
        /// reason to drop the role.
        /// </summary>
        public RoleData Data => RoleData.GetData(mType, mWorld, true);

        public bool IsActive => mIsActive;

        public RoleType Type => mType;

        public IRoleGiver RoleGivingObject => mRoleGivingObject;

        public Sim SimInRole => mSim.CreatedSim;

        /// <summary>
        /// True only while a deferred start is queued and its simulator object still has a valid
        /// id.
        /// </summary>
        public bool IsTryingToStartRole
        {
            get
            {
                if (mStartRoleOneShot != null)
                {
                    return mStartRoleOneShot.ObjectId.IsValid;
                }
                return false;
            }
        }

        /// <summary>
        /// Load hook for a persisted field named mStartAlarm: a valid handle is merged into
        /// mAlarmHandles (allocating the list if needed) so RemoveAlarms can still remove it; an
        /// invalid handle is ignored.
        /// </summary>
        [LoadField("mStartAlarm")]
        private void LoadFieldStartAlarmHandle(AlarmHandle startAlarm)
        {
            if (startAlarm != AlarmHandle.kInvalidHandle)
            {
                Lazy.Add(ref mAlarmHandles, startAlarm);
            }
        }

        /// <summary>
        /// Same as the start handler, for a persisted field named mEndAlarm.
        /// </summary>
        [LoadField("mEndAlarm")]
        private void LoadFieldEndAlarmHandle(AlarmHandle endAlarm)
        {
            if (endAlarm != AlarmHandle.kInvalidHandle)
            {
                Lazy.Add(ref mAlarmHandles, endAlarm);
            }
        }

        public virtual string CareerTitleKey => null;

        public virtual string TooltipTitleKey => null;

        /// <summary>
        /// Tells StartRole and EndRole whether to apply story progression protection;
        /// mIsStoryProgressionProtected records whether it is currently applied.
        /// </summary>
        public virtual bool IsStoryProgressionProtected => false;

        public enum RoleFillFrom
        {
            None,
            Residents,
            Townies,
            PeopleWhoDontLiveInThisWorld,
            CustomCreatedSim
        }

        public enum RoleType
        {
            None = 0,
            Tourist = 140790009,
            Explorer = 140790010,
            LocationMerchant = 140790011,
            SpecialMerchant = 140790012,
            TattooArtist = 140790013,
            Stylist = 140790014,
            GenericMerchant = 140790015,
            Bartender = 140790016,
            Paparazzi = 140790017,
            Bouncer = 140790018,
            Pianist = 172329157,
            Deer = 201876620,
            PetStoreMerchant = 209840865,
            Raccoon = 201876628,
            Proprietor = 198933463,
            KissingBoothAttendantFemale = 218737203,
            KissingBoothAttendantMale = 218737204,
            ConcessionsStandMerchant = 224015883,
            PotionShopMerchant = 230743240,
            BaristaBarTender = 241533374,
            UniversityMascot = 246624153,
            HobbyShopMerchant = 246634757,
            CafeteriaWaiter = 262097558,
            FutureHobo = 263292014,
            BotShopMerchant = 262097559,
            TimeTraveler = 266934599,
            kNone = None
        }

        /// <summary>
        /// Lists every RoleType value except None (and its alias kNone), 26 entries.
        /// </summary>
        public static RoleType[] RoleTypes = new RoleType[]
        {
            RoleType.Tourist,
            RoleType.Explorer,
            RoleType.LocationMerchant,
            RoleType.SpecialMerchant,
            RoleType.TattooArtist,
            RoleType.Stylist,
            RoleType.GenericMerchant,
            RoleType.Bartender,
            RoleType.Paparazzi,
            RoleType.Bouncer,
            RoleType.Pianist,
            RoleType.Deer,
            RoleType.Raccoon,
            RoleType.PetStoreMerchant,
            RoleType.Proprietor,
            RoleType.KissingBoothAttendantFemale,
            RoleType.KissingBoothAttendantMale,
            RoleType.ConcessionsStandMerchant,
            RoleType.PotionShopMerchant,
            RoleType.BaristaBarTender,
            RoleType.UniversityMascot,
            RoleType.HobbyShopMerchant,
            RoleType.CafeteriaWaiter,
            RoleType.BotShopMerchant,
            RoleType.FutureHobo,
            RoleType.TimeTraveler
        };

        /// <summary>
        /// Set only after protection was really added, so protection is neither added twice nor
        /// removed when never added.
        /// </summary>
        private bool mIsStoryProgressionProtected;

        protected WorldName mWorld;

        protected RoleType mType;

        protected SimDescription mSim;

        protected IRoleGiver mRoleGivingObject;

        protected ulong mFulfillingLotId;

        protected float mMinInLot;

        protected bool mIsActive;

        /// <summary>
        /// Holds start and end alarm handles in pairs; stays null when no alarm was ever created.
        /// </summary>
        private List<AlarmHandle> mAlarmHandles;

        /// <summary>
        /// Non-null while a StartRole call is queued in the simulator; StartRoleAlarmHandler uses
        /// it to avoid queuing a second one.
        /// </summary>
        private OneShotFunction mStartRoleOneShot;

        private SimOutfit mOutfit;

        /// <summary>
        /// Index of the role outfit within the sim's Special outfits, used to switch into it or
        /// remove it.
        /// </summary>
        private int mOutfitIndex;

        protected Role()
        {
        }

        /// <summary>
        /// The AssignedRole back-link is set before alarms are created. mWorld is captured first
        /// because Data, used by SetupAlarms and UniformKey, depends on it.
        /// </summary>
        public Role(RoleData data, SimDescription s, IRoleGiver roleGiver)
        {
            mWorld = GameUtils.GetCurrentWorld();
            mType = data.Type;
            mSim = s;
            mRoleGivingObject = roleGiver;
            mSim.AssignedRole = this;
            SetupAlarms();
            ValidateAndSetupOutfit();
        }

        /// <summary>
        /// Rejects a sim with an invalid description, a service sim, a nonzero DeathStyle, a
        /// playable ghost, no household, or a special household unless it is the tourist or
        /// servobot one. It also rejects the active household, a sim with an occupation, an
        /// uncontactable sim, or an instantiated sim whose situations forbid roles.
        /// </summary>
        public static bool IsSimValidForAnyRole(SimDescription s)
        {
            if (!s.IsValidDescription)
            {
                return false;
            }
            if (s.IsServicePerson)
            {
                return false;
            }
            if (s.DeathStyle != 0)
            {
                return false;
            }
            if (s.IsPlayableGhost)
            {
                return false;
            }
            if (s.Household == null)
            {
                return false;
            }
            if (s.Household.IsSpecialHousehold && !s.Household.IsTouristHousehold && !s.Household.IsServobotHousehold)
            {
                return false;
            }
            if (s.Household.IsActive)
            {
                return false;
            }
            if (s.Occupation != null)
            {
                return false;
            }
            if (!s.Contactable)
            {
                return false;
            }
            if (s.CreatedSim != null && !s.CreatedSim.Autonomy.SituationComponent.InSituationsThatAllowRoles())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The mini-description variant also rejects a sim that already has an assigned role, a
        /// check the full-description variant does not make.
        /// </summary>
        public static bool IsSimValidForAnyRole(MiniSimDescription s)
        {
            if (s.IsServicePerson)
            {
                return false;
            }
            if (s.IsDead)
            {
                return false;
            }
            if (s.IsPlayableGhost)
            {
                return false;
            }
            if (!s.IsContactable)
            {
                return false;
            }
            if (s.HasAssignedRole)
            {
                return false;
            }
            return true;
        }

        public virtual bool IsSimGood()
        {
            return IsSimGoodForRole(mSim, Data, mRoleGivingObject);
        }

        /// <summary>
        /// Rejects an unfit sim before the role-specific common test runs.
        /// </summary>
        public static bool IsSimGoodForRole(MiniSimDescription msd, RoleData data, IRoleGiver roleGiver)
        {
            if (!IsSimValidForAnyRole(msd) || !IsSimGoodForRoleCommonTest(msd, data, roleGiver))
            {
                return false;
            }
            return true;
        }

        public static bool IsSimGoodForRole(SimDescription s, RoleData data, IRoleGiver roleGiver)
        {
            if (!IsSimValidForAnyRole(s))
            {
                return false;
            }
            if (!IsSimGoodForRoleCommonTest(s, data, roleGiver))
            {
                return false;
            }
            // Only the full-description path can see occult types, so this Proprietor rule is not
            // applied to mini descriptions.
            if (data.Type == RoleType.Proprietor && s.OccultManager.HasAnyOccultType())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shared by both description types. It checks celebrity permission, age/species fit, the
        /// world the sim comes from, and any custom test from the role giver.
        /// </summary>
        private static bool IsSimGoodForRoleCommonTest(IMiniSimDescription desc, RoleData data, IRoleGiver roleGiver)
        {
            WorldName simHomeWorld = desc.HomeWorld;
            bool simIsCelebrity = desc.IsCelebrity;
            if (!data.CanBeCelebrity && simIsCelebrity)
            {
                return false;
            }
            // The sim's age and species are turned into availability flags; any overlap with the
            // role's allowed flags passes.
            CASAGSAvailabilityFlags availableAGSProductsFlags = CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(desc.Age | desc.Species);
            if ((availableAGSProductsFlags & data.AvailableAgeSpecies) == CASAGSAvailabilityFlags.None)
            {
                return false;
            }
            // An uninstantiated sim due to age up on instantiation must also fit the role at its
            // next age. For example, a sim whose current age fits but whose next older age is
            // outside AvailableAgeSpecies is rejected.
            if (desc is SimDescription s && s.CreatedSim == null && s.WillAgeUpOnInstantiation)
            {
                CASAgeGenderFlags agingTarget = AgingState.GetNextOlderAge(desc.Age, desc.Species);
                CASAGSAvailabilityFlags targetAGSProductsFlags = CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(agingTarget | desc.Species);
                if ((targetAGSProductsFlags & data.AvailableAgeSpecies) == CASAGSAvailabilityFlags.None)
                {
                    return false;
                }
            }
            // Sims filling this kind of role must come from the Stranger home world or a world of
            // type FoundWorld, and never from the current world.
            if (data.FillRoleFrom == RoleFillFrom.PeopleWhoDontLiveInThisWorld)
            {
                if (simHomeWorld != WorldName.Stranger && GameUtils.GetWorldType(simHomeWorld) != WorldType.FoundWorld)
                {
                    return false;
                }
                if (simHomeWorld == GameUtils.GetCurrentWorld())
                {
                    return false;
                }
            }
            else if (data.FillRoleFrom == RoleFillFrom.CustomCreatedSim)
            {
                return false;
            }
            // A giver that implements the custom test gets the final say.
            if (roleGiver is IRoleGiverCustomIsSimGoodTest customIsSimGoodRoleGiver && !customIsSimGoodRoleGiver.IsSimGoodForRole(desc))
            {
                return false;
            }
            return true;
        }

        public virtual bool TestForUserDirectedOnly()
        {
            return true;
        }

        /// <summary>
        /// Builds daily alarms that fire on every day of the week. An extended giver supplies one
        /// start/end pair and the method returns there. Otherwise each index of Data.StartTime is
        /// paired with Data.EndTime at the same index.
        /// </summary>
        private void SetupAlarms()
        {
            if (mRoleGivingObject is IRoleGiverExtended roleGiverEx)
            {
                roleGiverEx.GetRoleTimes(out float startTime, out float endTime);
                Lazy.Allocate(ref mAlarmHandles);
                var startAlarm = AlarmManager.Global.AddAlarmDay(startTime, DaysOfTheWeek.All, StartRoleAlarmHandler, "Start NPC Role alarm", AlarmType.AlwaysPersisted, this);
                // Only the start alarm is marked as yielding; its handler just queues work.
                AlarmManager.Global.AlarmWillYield(startAlarm);
                mAlarmHandles.Add(startAlarm);
                mAlarmHandles.Add(AlarmManager.Global.AddAlarmDay(endTime, DaysOfTheWeek.All, EndRole, "End NPC Role alarm", AlarmType.AlwaysPersisted, this));
                return;
            }
            int numStartTimes = Data.StartTime.Length;
            for (int s = 0; s < numStartTimes; s++)
            {
                float startTime = Data.StartTime[s];
                float endTime = Data.EndTime[s];
                // A pair with equal times is skipped. For example, StartTime {8, 14} with EndTime
                // {12, 14} gives alarms only for index 0, so two handles are stored.
                if (startTime != endTime)
                {
                    Lazy.Allocate(ref mAlarmHandles);
                    var startAlarm = AlarmManager.Global.AddAlarmDay(startTime, DaysOfTheWeek.All, StartRoleAlarmHandler, "Start NPC Role alarm index: " + s, AlarmType.AlwaysPersisted, this);
                    AlarmManager.Global.AlarmWillYield(startAlarm);
                    mAlarmHandles.Add(startAlarm);
                    mAlarmHandles.Add(AlarmManager.Global.AddAlarmDay(endTime, DaysOfTheWeek.All, EndRole, "End NPC Role alarm index: " + s, AlarmType.AlwaysPersisted, this));
                }
            }
        }

        /// <summary>
        /// Queues StartRole as a one-shot simulator object instead of running it inside the alarm
        /// callback. The null check keeps an overlapping alarm from queuing a second start.
        /// </summary>
        private void StartRoleAlarmHandler()
        {
            if (mStartRoleOneShot == null)
            {
                mStartRoleOneShot = new OneShotFunction(StartRoleWrapper);
                Simulator.AddObject(mStartRoleOneShot);
            }
        }

        /// <summary>
        /// The finally block clears the pending marker even if StartRole throws, so the next start
        /// alarm can queue again.
        /// </summary>
        private void StartRoleWrapper()
        {
            try
            {
                StartRole();
            }
            finally
            {
                mStartRoleOneShot = null;
            }
        }

        /// <summary>
        /// Removes every stored alarm and destroys any queued start, so StartRole cannot run after
        /// the role is torn down.
        /// </summary>
        private void RemoveAlarms()
        {
            if (mAlarmHandles != null)
            {
                foreach (AlarmHandle handle in mAlarmHandles)
                {
                    AlarmManager.Global.RemoveAlarm(handle);
                }
                mAlarmHandles.Clear();
                mAlarmHandles = null;
            }
            if (mStartRoleOneShot != null)
            {
                Simulator.DestroyObject(mStartRoleOneShot.ObjectId);
                mStartRoleOneShot = null;
            }
        }

        /// <summary>
        /// Removes the role outfit at the remembered Special index, except for sims flagged
        /// IsEP11Bot, and always forgets the outfit.
        /// </summary>
        protected void InvalidateOutfit()
        {
            if (mOutfit != null && !mSim.IsEP11Bot)
            {
                mSim.RemoveOutfit(OutfitCategories.Special, mOutfitIndex, true);
            }
            mOutfit = null;
        }

        /// <summary>
        /// Keeps an existing valid outfit. Sims flagged IsEP11Bot never get one. Otherwise a new
        /// outfit is built from UniformKey when a key exists.
        /// </summary>
        private void ValidateAndSetupOutfit()
        {
            if (mOutfit != null)
            {
                if (mOutfit.IsValid)
                {
                    return;
                }
            }
            if (mSim.IsEP11Bot)
            {
                return;
            }
            ResourceKey uniformKey = UniformKey();
            if (uniformKey != ResourceKey.kInvalidResourceKey)
            {
                mOutfit = OutfitUtils.CreateOutfitForSim(mSim, uniformKey, OutfitCategories.Special, true);
                // The outfit is taken to be the last Special outfit after creation, so its index
                // is count minus one.
                mOutfitIndex = mSim.GetOutfitCount(OutfitCategories.Special) - 1;
            }
        }

        private void ProtectSimFromStoryProgression()
        {
            // Needs an instantiated sim. When there is none, nothing is added and the flag stays
            // false, so a later call can still protect.
            if (SimInRole == null || mIsStoryProgressionProtected)
            {
                return;
            }
            MiniSimDescription miniSim = mSim.GetMiniSimForProtection();
            miniSim.AddProtection(MiniSimDescription.ProtectionFlag.FullFromOccupationJob);
            mIsStoryProgressionProtected = true;
        }

        private void UnprotectSimFromStoryProgression()
        {
            // Skipped during game shutdown as well as when no protection was applied.
            if (SimInRole == null || !mIsStoryProgressionProtected || GameStates.IsGameShuttingDown)
            {
                return;
            }
            MiniSimDescription miniSim = mSim.GetMiniSimForProtection();
            miniSim.RemoveProtection(MiniSimDescription.ProtectionFlag.FullFromOccupationJob);
            mIsStoryProgressionProtected = false;
        }

        /// <summary>
        /// Called after loading. The role is removed when its data is gone, the product it needs is
        /// not installed, or its giver's object id is no longer valid. Otherwise subclasses get to
        /// restore state.
        /// </summary>
        public void OnLoadFixUp()
        {
            if (Data == null || !GameUtils.IsInstalled(Data.ValidProductVersion))
            {
                RemoveSimFromRole();
                return;
            }
            if (mRoleGivingObject != null)
            {
                if (!mRoleGivingObject.ObjectId.IsValid)
                {
                    RemoveSimFromRole();
                    return;
                }
            }
            RestoreRoleOnLoad();
        }

        /// <summary>
        /// By default only re-adds the giver's role interaction to the instantiated sim.
        /// </summary>
        protected virtual void RestoreRoleOnLoad()
        {
            if (mRoleGivingObject != null)
            {
                mRoleGivingObject.AddRoleGivingInteraction(mSim.CreatedSim);
            }
        }

        /// <summary>
        /// Begins the role. It returns early if the role is already active, the description is
        /// invalid, or the giver exists but is not in the world. It instantiates the sim on a
        /// random lot if needed, dresses it, sets motives, then sends it to work.
        /// </summary>
        protected virtual void StartRole()
        {
            if (mIsActive)
            {
                return;
            }
            if (!mSim.IsValidDescription)
            {
                return;
            }
            if (RoleGivingObject != null && !RoleGivingObject.InWorld)
            {
                return;
            }
            // The outfit is prepared before instantiation because it is added to the description,
            // not to the created sim.
            ValidateAndSetupOutfit();
            if (mSim.CreatedSim == null)
            {
                Lot lot = LotManager.SelectRandomLotForNPCMoveIn(null);
                mSim.Instantiate(lot);
            }
            SwitchIntoOutfit();
            // mIsActive is set only when a created sim exists, so a failed instantiation leaves
            // the role inactive and a later start alarm retries.
            if (mSim.CreatedSim != null)
            {
                IEnumerable<CommodityKind> motives = Data.Motives;
                foreach (CommodityKind commodity in motives)
                {
                    mSim.CreatedSim.Motives.CreateMotive(commodity);
                }
                // Frozen motives are filled to max with decay turned off; EndRole's RestoreDecays
                // undoes the decay change.
                motives = Data.MotivesToFreeze;
                foreach (CommodityKind commodity in motives)
                {
                    mSim.CreatedSim.Motives.SetMax(commodity);
                    mSim.CreatedSim.Motives.SetDecay(commodity, false);
                }
                mIsActive = true;
                // A sim that is off any lot, or on a non-community lot, is queued at high priority
                // to go to a lot that satisfies its role.
                if (mSim.CreatedSim.LotCurrent == null || !mSim.CreatedSim.LotCurrent.IsCommunityLot)
                {
                    mSim.CreatedSim.InteractionQueue.Add(Sim.GoToLotThatSatisfiesMyRole.Singleton.CreateInstance(mSim.CreatedSim, mSim.CreatedSim, new InteractionPriority(InteractionPriorityLevel.High), true, true));
                }
                if (IsStoryProgressionProtected)
                {
                    ProtectSimFromStoryProgression();
                }
                if (RoleGivingObject != null)
                {
                    RoleGivingObject.PushRoleStartingInteraction(mSim.CreatedSim);
                }
            }
        }

        /// <summary>
        /// Cancels all queued interactions first, then switches to the role outfit when one exists
        /// and the sim is not flagged IsEP11Bot.
        /// </summary>
        protected virtual void SwitchIntoOutfit()
        {
            Sim sim = mSim.CreatedSim;
            if (sim != null)
            {
                sim.InteractionQueue.CancelAllInteractions();
                if (mOutfit != null)
                {
                    if (sim.SimDescription != null)
                    {
                        if (!sim.SimDescription.IsEP11Bot)
                        {
                            sim.SwitchToOutfitWithoutSpin(OutfitCategories.Special, mOutfitIndex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Undoes StartRole only when active. It removes the motives the role created, switches
        /// back to Everyday only if a role outfit was used, restores motive decay and lifts
        /// protection. mIsActive is cleared first, so repeated calls do nothing.
        /// </summary>
        protected virtual void EndRole()
        {
            if (mIsActive)
            {
                mIsActive = false;
                if (mSim.CreatedSim != null)
                {
                    IEnumerable<CommodityKind> motives = Data.Motives;
                    foreach (CommodityKind commodity in motives)
                    {
                        mSim.CreatedSim.Motives.RemoveMotive(commodity);
                    }
                    if (mOutfit != null)
                    {
                        mSim.CreatedSim.InteractionQueue.CancelAllInteractions();
                        mSim.CreatedSim.SwitchToOutfitWithoutSpin(OutfitCategories.Everyday);
                    }
                    mSim.CreatedSim.Motives.RestoreDecays();
                    if (IsStoryProgressionProtected)
                    {
                        UnprotectSimFromStoryProgression();
                    }
                }
            }
        }

        /// <summary>
        /// Full teardown. EndRole runs first, while the sim link and alarms still exist. Then all
        /// alarms and any queued start are removed, the sim is unlinked and loses every Special
        /// outfit, the giver forgets this role, and the manager drops it.
        /// </summary>
        public void RemoveSimFromRole()
        {
            EndRole();
            RemoveAlarms();
            if (mSim != null)
            {
                mSim.AssignedRole = null;
                mSim.RemoveOutfits(OutfitCategories.Special, true);
            }
            mOutfit = null;
            if (RoleGivingObject != null)
            {
                RoleGivingObject.CurrentRole = null;
            }
            if (RoleManager.sRoleManager != null)
            {
                RoleManager.sRoleManager.RemoveRole(this);
            }
        }

        /// <summary>
        /// Hook for subclasses; the base role does nothing with elapsed minutes.
        /// </summary>
        public virtual void SimulateRole(float minPassed)
        {
        }

        public void UpdateFulfillingLot(ulong lotID)
        {
            // Zero and ulong.MaxValue are ignored as lot ids. A real id replaces the fulfilling
            // lot and resets the minutes counted in it to zero.
            if (lotID != ulong.MaxValue && lotID != 0)
            {
                mFulfillingLotId = lotID;
                mMinInLot = 0f;
            }
        }

        public virtual bool AllowToGoToOtherLots()
        {
            return false;
        }

        /// <summary>
        /// Picks the uniform list by future world or not, then by female or male, then by elder or
        /// not. With more than one key a random key is chosen. With one key that key is returned.
        /// With none, or with no sim or data, the invalid key is returned and no outfit is made.
        /// </summary>
        protected virtual ResourceKey UniformKey()
        {
            if (mSim != null && Data != null)
            {
                List<ResourceKey> uniforms;
                if (GameUtils.IsFutureWorld())
                {
                    uniforms = mSim.IsFemale ? (mSim.Elder ? Data.FutureWorldFemaleUniformElder : Data.FutureWorldFemaleUniform) : (mSim.Elder ? Data.FutureWorldMaleUniformElder : Data.FutureWorldMaleUniform);
                }
                else
                {
                    uniforms = mSim.IsFemale ? (mSim.Elder ? Data.FemaleUniformElder : Data.FemaleUniform) : (mSim.Elder ? Data.MaleUniformElder : Data.MaleUniform);
                }
                if (uniforms.Count > 1)
                {
                    return RandomUtil.GetRandomObjectFromList(uniforms);
                }
                if (uniforms.Count > 0)
                {
                    return uniforms[0];
                }
            }
            return ResourceKey.kInvalidResourceKey;
        }

        /// <summary>
        /// Only Deer, Raccoon and TimeTraveler roles supply their own description; every other type
        /// returns null.
        /// </summary>
        internal static SimDescription GetCustomRoleSimDescription(RoleData data)
        {
            switch (data.Type)
            {
                case RoleType.Deer:
                    return Deer.GetDeerSimDescription();
                case RoleType.Raccoon:
                    return Raccoon.GetRaccoonSimDescription();
                case RoleType.TimeTraveler:
                    return TimeTravelerRole.GetTimeTravelerSimDescription();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Factory that maps a role type to its class. Several merchant types share
        /// RoleLocationMerchant, both kissing booth types share KissingBoothAttendant, and any
        /// unlisted type, None included, gets a plain Role.
        /// </summary>
        internal static Role CreateRole(RoleData data, SimDescription s, IRoleGiver roleGiver)
        {
            Role result = null;
            RoleType type = data.Type;
            switch (type)
            {
                case RoleType.Tourist:
                    result = new RoleTourist(data, s, roleGiver);
                    break;
                case RoleType.Explorer:
                    result = new RoleExplorer(data, s, roleGiver);
                    break;
                case RoleType.LocationMerchant:
                case RoleType.GenericMerchant:
                case RoleType.PetStoreMerchant:
                case RoleType.PotionShopMerchant:
                case RoleType.HobbyShopMerchant:
                case RoleType.BotShopMerchant:
                    result = new RoleLocationMerchant(data, s, roleGiver);
                    break;
                case RoleType.ConcessionsStandMerchant:
                    result = new RoleConcessionsStandMerchant(data, s, roleGiver);
                    break;
                case RoleType.SpecialMerchant:
                    result = new RoleSpecialMerchant(data, s, roleGiver);
                    break;
                case RoleType.TattooArtist:
                    result = new TattooArtist(data, s, roleGiver);
                    break;
                case RoleType.Stylist:
                    result = new StylistRole(data, s, roleGiver);
                    break;
                case RoleType.Bartender:
                    result = new Bartender(data, s, roleGiver);
                    break;
                case RoleType.Paparazzi:
                    result = new RolePaparazzi(data, s, roleGiver);
                    break;
                case RoleType.Bouncer:
                    result = new Bouncer(data, s, roleGiver);
                    break;
                case RoleType.Pianist:
                    result = new Pianist(data, s, roleGiver);
                    break;
                case RoleType.Deer:
                    result = new Deer(data, s, roleGiver);
                    break;
                case RoleType.Raccoon:
                    result = new Raccoon(data, s, roleGiver);
                    break;
                case RoleType.Proprietor:
                    result = new Proprietor(data, s, roleGiver);
                    break;
                case RoleType.KissingBoothAttendantFemale:
                case RoleType.KissingBoothAttendantMale:
                    result = new KissingBoothAttendant(data, s, roleGiver);
                    break;
                case RoleType.BaristaBarTender:
                    result = new BaristaBarTender(data, s, roleGiver);
                    break;
                case RoleType.UniversityMascot:
                    result = new UniversityMascotRole(data, s, roleGiver);
                    break;
                case RoleType.CafeteriaWaiter:
                    result = new CafeteriaWaiter(data, s, roleGiver);
                    break;
                case RoleType.FutureHobo:
                    result = new FutureHobo(data, s, roleGiver);
                    break;
                case RoleType.TimeTraveler:
                    result = new TimeTravelerRole(data, s, roleGiver);
                    break;
                default:
                    result = new Role(data, s, roleGiver);
                    break;
            }
            // The start is attempted right away regardless of the alarm schedule; StartRole's own
            // guards decide whether anything happens.
            result.StartRole();
            return result;
        }
    }
}
