/*
 * Runs the game's top-level flow: one instance builds an engine state machine holding the main
 * menu, startup, in-world, quit, reload, travel, edit-other-world and move states, and the static
 * members reach it through sSingleton to request state changes or query the current in-world
 * sub-state. Three static records carry intent across a world change: sTravelData for vacations,
 * sEditOtherWorldData for editing another town, and sMovingWorldData for moving house to another
 * world. Each trip starts by filling a record and queuing a one-shot task (SwitchWorlds,
 * EditOtherTownSwitchWorlds or MoveToWorld) that saves, sets sLoadFileName and requests the next
 * state. After the target world loads, ImportTravellingHousehold, OnArrivalAtVacationWorld and
 * PostTravelingFixUp read the same records back to merge households, relationships, buffs and
 * inventories. The constructor must have run before any static member that dereferences sSingleton
 * is called.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Sims3;
using Sims3.Gameplay;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.ChildAndTeenUpdates;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Moving;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.PetSystems;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Environment;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Island;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Visa;

namespace Sims3.Gameplay
{
    public class GameStates
    {
        /// <summary>
        /// Each destination has a world-file name and a save-file name; SetupLoadFileName picks a
        /// pair by destination, and GetLoadFileName prefers the save name, falling back to the bare
        /// world file when no valid save exists.
        /// </summary>
        const string kChinaWorldName = "China.world";
        const string kChinaSaveName = "China_0x0859db4c";
        const string kEgyptWorldName = "Egypt.world";
        const string kEgyptSaveName = "Egypt_0x0859db48";
        const string kFranceWorldName = "France.world";
        const string kFranceSaveName = "France_0x0859db50";
        const string kUniversityWorldName = "Sims University.world";
        const string kUniversitySaveName = "Sims University_0x0e41c954";
        const string kFutureWorldName = "Oasis Landing.world";
        const string kFutureSaveName = "Oasis Landing_0x0f36012a";

        /// <summary>
        /// Created by the first EditWorld call that is not a return, and dropped by
        /// ClearTravelStatics or by NullEditTownDataDataIfEditingOriginalStartingWorld once the
        /// player is back in the starting world; the code reads it again after the destination
        /// world loads.
        /// </summary>
        [PersistableStatic(true)]
        public static EditOtherWorldData sEditOtherWorldData;

        /// <summary>
        /// Non-null for a whole vacation: TravelToVacationWorld creates it in StartVacation,
        /// OnArrivalAtVacationWorld moves it to OnVacation, ReturnFromVacationWorld moves it to
        /// EndVacation, and PostTravelingFixUp drops it only after an EndVacation import.
        /// </summary>
        [PersistableStatic(true)]
        private static TravelData sTravelData;

        /// <summary>
        /// Created by MoveToNewWorld with the household, season settings and tick offset;
        /// SetupPostMoveData applies it in the new world and ClearMovingData or the main-menu reset
        /// drops it.
        /// </summary>
        [PersistableStatic(true)]
        private static MovingWorldData sMovingWorldData;

        /// <summary>
        /// Snapshot of the world files found by the last UpdateInstalledWorldList;
        /// HasNewWorldBeenInstalled compares a fresh search against it.
        /// </summary>
        [PersistableStatic(true)]
        public static List<string> sInstalledWorldList = new List<string>();

        /// <summary>
        /// Running total of ticks carried over by world moves; each SetupPostMoveData adds that
        /// move's mTicksToAdvance, and only the main-menu reset sets it back to 0.
        /// </summary>
        [PersistableStatic(true)]
        private static long sPriorWorldTicksPlayed = 0;

        /// <summary>
        /// One-shot request read by SetupLoadFileName: when set and the destination is the future
        /// world, the bare world file is loaded instead of its save, and the flag is cleared in the
        /// same step.
        /// </summary>
        [PersistableStatic(true)]
        private static bool sResetTheFuture = false;

        /// <summary>
        /// Created in the constructor with Startup as its first state and registered with
        /// StateMachineManager; GotoState queues transitions on it.
        /// </summary>
        Sims3.SimIFace.StateMachine mStateMachine;

        /// <summary>
        /// Kept beside the machine so sub-state queries can reach the in-world state without
        /// casting CurState; on consoles it may be the instance ConsoleHost supplies.
        /// </summary>
        private InWorldState mInWorldState;

        /// <summary>
        /// Set by the constructor; most static members dereference it directly, so a GameStates
        /// must exist before they are called.
        /// </summary>
        private static GameStates sSingleton = null;

        private static bool sbIsPerfTestRunning = false;
        private static string sLoadFileName = null;
        private static bool sIsNewGame = true;
        /// <summary>
        /// Flag used as a lock for interaction-driven state changes: the Wait methods set it once
        /// it is clear, and ReleaseInteractionStateChangeSemaphore clears it.
        /// </summary>
        private static bool sInteractionStateChangeActive = false;
        private static bool sForceStateChange = true;
        /// <summary>
        /// The two metadata fields are filled by the TransitionToGameStateToInWorld and reload
        /// overloads; after any of them exactly one of the two is non-null.
        /// </summary>
        private static SaveGameMetadata sSaveGameMetadata = null;
        private static WorldFileMetadata sWorldFileMetadata = null;
        /// <summary>
        /// Sub-state to enter once in world; PostTravelingFixUp may replace it with PlayFlow when
        /// the returning household has no sims left to select.
        /// </summary>
        private static InWorldState.SubState sStartupState = InWorldState.SubState.LiveMode;
        /// <summary>
        /// The value -1 means no vacation is being returned from; ReturnFromVacationWorld sets the
        /// vacation world's type and the EndVacation import resets it to -1.
        /// </summary>
        private static WorldType sReturningFromWorld = (WorldType)(-1);
        /// <summary>
        /// True while a trip is between worlds: set on departure and on return, cleared on arrival
        /// at the vacation world and after the EndVacation fix-up. IsTravelling exposes it and
        /// IsIdTravelling depends on it.
        /// </summary>
        private static bool sIsChangingWorlds;
        /// <summary>
        /// Set by MoveToNewWorld and through the IsMovingWorlds property; the move record itself
        /// lives in sMovingWorldData.
        /// </summary>
        private static bool sIsMovingWorlds;
        private static bool sWorldMoveRequested = false;
        private static bool sIsAFreshGame = false;
        /// <summary>
        /// Filled by PostTravelingFixUp with a random household member when the selected sim died
        /// on the trip and had to be deselected.
        /// </summary>
        public static Sim sNextSimToSelect = null;
        /// <summary>
        /// Fallback household used by ReturnFromVacationWorld and SwitchWorlds when no household is
        /// active; both switch tasks clear it before requesting their next state.
        /// </summary>
        public static Household sOldActiveHousehold = null;

        public static bool sAlwaysAllowBuildBuy = false;

        /// <summary>
        /// Set as soon as a quit is requested; every TransitionTo* mode change except shopping
        /// returns at once while it is true, so no sub-state switch starts under a pending quit.
        /// </summary>
        internal static bool mQuitting = false;
        /// <summary>
        /// Marks that the quit task passed its checks; a second quit task sees it and backs off
        /// instead of showing another dialog.
        /// </summary>
        internal static bool mQuittingTaskStarted = false;
        /// <summary>
        /// Nesting count from DisableQuit and EnableQuit; any value above zero makes the quit task
        /// give up.
        /// </summary>
        private static int mQuitDisableCount = 0;

        /// <summary>
        /// TravelComplete fires at the start of PostTravelingFixUp and PreReturnHome fires in
        /// ReturnFromVacationWorld before the household is reset; ClearTravelStatics drops every
        /// handler of both.
        /// </summary>
        public static event TravelCallback TravelComplete;
        public static event TravelCallback PreReturnHome;

        public static WorldType ReturningFromWorld
        {
            get
            {
                return sReturningFromWorld;
            }
            set
            {
                sReturningFromWorld = value;
            }
        }

        #region TravelQuery Functions

        public static bool HasTravelData { get { return sTravelData != null; } }
        /// <summary>
        /// True only when neither a trip nor a town edit is recorded.
        /// </summary>
        public static bool AreEditTownAndTravelDataBothNull { get { return (sTravelData == null && sEditOtherWorldData == null); } }

        /// <summary>
        /// The stored name carries the hex world suffix, as GetCurrentWorldName(true) built it in
        /// EditWorld.
        /// </summary>
        public static string WorldIStartedEditingInName { get { if (sEditOtherWorldData != null) {return sEditOtherWorldData.mWorldIStartedEditingInName; } return null; } }
        public static string LoadFileName { get { return sLoadFileName; } set { sLoadFileName = value; } }
        public static string MovingWorldName { get { if (sMovingWorldData == null) { return null; } return sMovingWorldData.mDestWorld; } }
        /// <summary>
        /// Reads 0 when no move is recorded, otherwise the export-bin id MoveToWorld got for the
        /// household.
        /// </summary>
        public static ulong MovingBinID { get { if (sMovingWorldData != null) { return sMovingWorldData.binExportId; } return 0; } }
        public static bool WasMovingWorldSaved { get { return sMovingWorldData.mGameSaved; } }

        public static bool IsPerfTestRunning { get { return sbIsPerfTestRunning; } set { sbIsPerfTestRunning = value; } }

        public static bool IsTravelling { get { return sIsChangingWorlds; } }
        /// <summary>
        /// Writes are dropped when no move is recorded, and reads are false then.
        /// </summary>
        public static bool ReturningHomeFromMove { get { return (sMovingWorldData != null) && (sMovingWorldData.mReturned); } set { if (sMovingWorldData != null) { sMovingWorldData.mReturned = value; } } }
        public static bool IsMovingWorlds { get { return sIsMovingWorlds; } set { sIsMovingWorlds = value; } }
        public static long PriorWorldTicksPlayed { get { return sPriorWorldTicksPlayed; } }

        public static bool ShouldResetTheFuture { get { return sResetTheFuture; } set { sResetTheFuture = value; } }
        public static bool WorldMoveRequested { get { return sWorldMoveRequested; } set { sWorldMoveRequested = value; } }

        /// <summary>
        /// True only between TravelToVacationWorld and OnArrivalAtVacationWorld, while the trip is
        /// still in StartVacation.
        /// </summary>
        public static bool IsStartingVacation { get { return ((sTravelData != null) && (sTravelData.mState == TravelData.TravelState.StartVacation)); } }
        
        public static bool IsEditingOtherTown { get { return (sEditOtherWorldData != null); } }

        public static bool IsOnVacation { get { return ((sTravelData != null) && (sTravelData.mState == TravelData.TravelState.OnVacation)); } }

        public static Household TravelHousehold { get { if (sTravelData != null) { return sTravelData.mTravelHouse; } return null; } }

        /// <summary>
        /// Any recorded trip counts as a selected family; otherwise the answer is what EditWorld
        /// recorded, which was whether a sim was active when the edit started.
        /// </summary>
        public static bool HasAFamilyBeenSeclectedAtHome
        {
            get
            {
                return ((sTravelData != null) || ((sEditOtherWorldData != null) && sEditOtherWorldData.mHasAFamilyBeenSelectedAtHome));
            }
        }

        /// <summary>
        /// Like the other trip-backed properties below, this reads false without a trip and drops
        /// the write then; ImportTravellingHousehold checks it at EndVacation to queue a notice of
        /// the added items.
        /// </summary>
        public static bool ItemsAddedToTraveller
        {
            get { return ((sTravelData != null) && (sTravelData.mbItemsAddedToInventory)); }
            set { if (sTravelData != null) { sTravelData.mbItemsAddedToInventory = value; } }
        }

        public static List<ulong> TravelerIds
        {
            // Returns the stored list itself, so a caller that edits it changes which sims
            // IsIdTravelling accepts.
            get { if (sTravelData == null) { return null; } return sTravelData.mTravelerIds; }
            set { if (sTravelData != null) { sTravelData.mTravelerIds = value; } }
        }

        public static int CurrentDayOfTrip
        {
            // Day 1 is set on arrival and OnTripDayOver advances it each midnight until it reaches
            // TripLength.
            get { if (sTravelData != null) { return sTravelData.mCurrentDayOfTrip; } return 0; }
            set { sTravelData.mCurrentDayOfTrip = value; }
        }

        public static int TripLength
        {
            get { if (sTravelData == null) { return 0; } return sTravelData.mTripLength; }
            set { if (sTravelData != null) { sTravelData.mTripLength = value; } }
        }

        public static float NumberAgingYearsElapsed
        {
            // Aging years recorded at departure; 0 when AgingManager reported its -1 sentinel or
            // when no trip is recorded.
            get { if (sTravelData == null) { return 0.0f; } return sTravelData.mNumberAgingYearsElapsed; }
        }
        public static string HomeworldMetadataName
        {
            // The home world file name without extension or hex suffix, from
            // GetCurrentWorldName(false) at departure; empty when no trip.
            get { if (sTravelData != null) { return sTravelData.mHomeWorldMetadataName; } return ""; }
        }

        public static PairedListDictionary<ulong, int> SimsToOwedWeddingGifts
        {
            // Sim id to gift count, consumed and cleared by GiveWeddingGiftsIfOwed once the
            // household is home.
            get { if (sTravelData == null) { return null; } return sTravelData.mSimsToOwedWeddingGifts; }
            set { if (sTravelData != null) { sTravelData.mSimsToOwedWeddingGifts = value; } }
        }

        public static DateAndTime TimeInHomeworld
        {
            // The home clock captured at departure; without a trip it is simply the current time.
            get { if (sTravelData != null) { return sTravelData.mTimeInHomeworld; } return SimClock.CurrentTime(); }
        }

        public static int NumHouseholdMembersNotInWorldCountingPregnant
        {
            // Counts household members absent from the current world: each early departure counts
            // 1, plus 1 more when its mini description is pregnant, then the human and pet
            // left-behind counters from ImportTravellingHousehold are added. For example, two
            // early departures with one pregnant give 3, plus one human and one pet left behind
            // gives 5.
            get
            {
                int numberOfSims = 0;
                if (sTravelData == null)
                {
                    return numberOfSims;
                }

                // Early-departure ids exist only after ReturnFromVacationWorld converts the
                // early-departure sims, so during the trip this part adds nothing.
                if (sTravelData.mEarlyDepartureIds != null)
                {
                    foreach (ulong simId in sTravelData.mEarlyDepartureIds)
                    {
                        MiniSimDescription miniSimDesc = MiniSimDescription.Find(simId);
                        if (miniSimDesc != null && miniSimDesc.IsPregnant)
                        {
                            numberOfSims++;
                        }
                        numberOfSims++;
                    }
                }

                numberOfSims += sTravelData.mNumLeftBehindPlusPregnancy + sTravelData.mNumPetsLeftBehindPlusPregnancy;
                return numberOfSims;
            }
        }

        // Convenience method so as to get a count of only the human sim count and the pet sim count...
        public static void GetNumHouseholdMembersSimsAndPetsNotInWorldCountingPregnant(out int simCount, out int petCount)
        {
            // Same total as NumHouseholdMembersNotInWorldCountingPregnant, split in two: every
            // early departure lands in simCount whatever its species, and petCount takes only the
            // pet left-behind counter. With the example above, simCount is 4 and petCount is 1.
            simCount = petCount = 0;
            if (sTravelData == null)
            {
                return;
            }

            if (sTravelData.mEarlyDepartureIds != null)
            {
                foreach (ulong simId in sTravelData.mEarlyDepartureIds)
                {
                    MiniSimDescription miniSimDesc = MiniSimDescription.Find(simId);
                    if (miniSimDesc != null && miniSimDesc.IsPregnant)
                    {
                        simCount++;
                    }
                    simCount++;
                }
            }

            simCount += sTravelData.mNumLeftBehindPlusPregnancy;
            petCount = sTravelData.mNumPetsLeftBehindPlusPregnancy;
            return;
        }

        // Used by AppState to determine which sims of a travelling Household are travelling.
        public static bool IsIdTravelling(ulong id)
        {
            // Reads true only while sIsChangingWorlds is set, so during the departure and return
            // switches and the import; once OnArrivalAtVacationWorld clears it, even travellers
            // read false.
            return (IsTravelling && sTravelData.mTravelerIds.Contains(id));
        }

        // used by AppState to determine where we are heading to.
        public static WorldName DestinationEditWorld
        {
            // The value -1 stands for no destination; StartLoadingScreen tests
            // DestinationTravelWorld against it before building the travelling screen.
            get { if (sEditOtherWorldData == null) { return (WorldName)(-1); } return sEditOtherWorldData.mDestWorld;}
        }
        public static WorldName DestinationTravelWorld
        {
            get { if (sTravelData == null) { return (WorldName)(-1); } return sTravelData.mDestWorld; }
        }

        // Used by AppState to determine if what to do about creating the loading screen.
        public static bool TravellingHome
        {
            // True from the moment ReturnFromVacationWorld marks EndVacation until
            // PostTravelingFixUp drops the trip.
            get { if (sTravelData == null) { return false; } return (sTravelData.mState == TravelData.TravelState.EndVacation); }
        }

        public static bool EnteredInWorldStateFromTravelling
        {
            // Dereferences sSingleton, so it needs the constructor to have run; it is false before
            // the in-world state exists.
            get { return (sSingleton.mInWorldState != null) && sSingleton.mInWorldState.EnteredFromTravelling; }
        }

        /// <summary>
        /// Linear search of the early-departure sims by description id; false without a trip or
        /// without early departures.
        /// </summary>
        public static bool IsEarlyDepartureSim(ulong simDescId)
        {
            if (sTravelData != null && sTravelData.mEarlyDepartures != null)
            {
                foreach (Sim sim in sTravelData.mEarlyDepartures)
                {
                    if (sim.SimDescription.SimDescriptionId == simDescId)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// While another town is being edited this returns null even if the trip has early
        /// departures; otherwise it returns the matching sim's description.
        /// </summary>
        public static SimDescription GetEarlyDepatureSim(ulong simDescId)
        {
            if (IsEditingOtherTown)
            {
                return null;
            }

            if (sTravelData != null && sTravelData.mEarlyDepartures != null)
            {
                foreach (Sim sim in sTravelData.mEarlyDepartures)
                {
                    if (sim.SimDescription.SimDescriptionId == simDescId)
                    {
                        return sim.SimDescription;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the stored list itself, so callers see later additions and their own edits
        /// change trip state.
        /// </summary>
        public static List<Sim> GetEarlyDepartureSims()
        {
            if (sTravelData == null) { return null; }
            return sTravelData.mEarlyDepartures;
        }

        /// <summary>
        /// Creates the list on first use; without a trip the sim is not recorded at all.
        /// </summary>
        public static void AddEarlyDepartureSim(Sim sim)
        {
            if (sTravelData != null)
            {
                if (sTravelData.mEarlyDepartures == null)
                {
                    sTravelData.mEarlyDepartures = new List<Sim>();
                }
                sTravelData.mEarlyDepartures.Add(sim);
            }
        }

        /// <summary>
        /// Telemetry is recorded first, then the return starts in the same call.
        /// </summary>
        public static void UpdateTelemetryAndTriggerTravelBackToHomeWorld()
        {
            TravelUtil.UpdateVacationTelemetry();
            ReturnFromVacationWorld();
        }

        /// <summary>
        /// Only early departures whose household is the NPC household are fixed up and taken out of
        /// it; the early-departure list itself is left as it was.
        /// </summary>
        public static void CleanupEarlyDepatures()
        {
            if (sTravelData != null && sTravelData.mEarlyDepartures != null)
            {
                foreach (Sim sim in sTravelData.mEarlyDepartures)
                {
                    if (sim.Household == Household.NpcHousehold)
                    {
                        sim.SimDescription.Fixup();
                        Household.NpcHousehold.RemoveSim(sim);
                    }
                }
            }
        }

        #endregion

        public static void ClearStaticsOnReturnToMainMenu()
        {
            // Turning MainMenuLoading on first marks the static-persistence system as loading the
            // main menu before the many static resets below run.
            PersistStatic.MainMenuLoading = true;
            // Trip and edit records and move data go first, so later resets run with no trip
            // recorded.
            ClearTravelStatics();
            ClearMovingData();
            MiniSimDescription.Clear();
            LoadSaveManager.ResetSaveLocation();
            EditTownModel.ClearPlaceLotsWizardFlags();
            Occupation.ClearJobCooldowns();
            InteriorDesigner.ClearPendingJobDataStatics();
            CelebrityManager.PlayerHasObtainedCelebrityStatus = 0;
            School.ResetStatics();
            Secrets.ResetStatics();
            ParentsLeavingTownSituation.ResetStatics();
            PlayDateManager.ClearStatics();
            // Types from the objects assembly are looked up by name at run time; the
            // null-conditional chain skips the call when the type or member is not found, so a
            // missing type never throws here.
            Type.GetType("Sims3.Gameplay.Objects.Environment.MagicGnome, Sims3GameplayObjects")?.GetMethod("ClearSpawnToddlerAlarm", BindingFlags.Static | BindingFlags.Public)?.Invoke(null, new object[0]);
            // Same lookup pattern, setting a public static counter on that type back to 0.
            Type.GetType("Sims3.Gameplay.Objects.Electronics.DataDisc, Sims3GameplayObjects")?.GetField("sDataDiscCount", BindingFlags.Static | BindingFlags.Public)?.SetValue(null, 0);
            SleepDreamManager.ClearStatics();
            Punishment.ClearStatics();
            ScavengerManager.ClearStatics();
            HealthManager.ClearStatics();
            StrayPets.sLastActiveHouseholdVisit = DateAndTime.Invalid;
            DaycareToddlerTransportSituation.ClearStatics();
            FacePaintingBooth.ClearAlarmStatic();
            ZombieDanceTimeOut.ClearStatics();
            HolidayManager.PostWorldShutdown();
            AlienUtils.sAlienAbductionHelper = null;
            OnlineDatingManager.ClearStatics();
            AcademicCareer.ClearStatics();
            MascotIntroSituation.ClearStatics();
            UnchartedIslandMarker.ClearStatics();
            Household.ClearStatics();
            // Cleared here so the next game starts with an empty snapshot until
            // UpdateInstalledWorldList runs.
            sInstalledWorldList.Clear();
            sPriorWorldTicksPlayed = 0;
            sResetTheFuture = false;
            Type.GetType("Sims3.Gameplay.Objects.Miscellaneous.TimePortal, Sims3GameplayObjects")?.GetMethod("ClearStatics", BindingFlags.Static | BindingFlags.Public)?.Invoke(null, new object[0]);
            Type.GetType("Sims3.Gameplay.Objects.Electronics.HoloComputer, Sims3GameplayObjects")?.GetMethod("ClearStatics", BindingFlags.Static | BindingFlags.Public)?.Invoke(null, new object[0]);
            Type.GetType("Sims3.Gameplay.Objects.Miscellaneous.Sims4VideoWallProgram, Sims3GameplayObjects")?.GetMethod("ClearStatics", BindingFlags.Static | BindingFlags.Public)?.Invoke(null, new object[0]);
            FutureDescendantService.ClearStaticMembers();
            CauseEffectService.ClearStaticMembers();
        }

        /// <summary>
        /// Drops the trip and town-edit records, every travel event handler and the pending
        /// selection; move data is left alone and is cleared separately by ClearMovingData.
        /// </summary>
        public static void ClearTravelStatics()
        {
            sTravelData = null;
            sIsChangingWorlds = false;
            sEditOtherWorldData = null;
            TravelComplete = null;
            PreReturnHome = null;
            sNextSimToSelect = null;
            sOldActiveHousehold = null;
            TravelUtil.PlayerMadeTravelRequest = false;
        }

        /// <summary>
        /// Applies the move record in the new world. Nothing happens without a record; the
        /// furniture notice shows only on a first arrival, not when ReturningHomeFromMove has been
        /// set.
        /// </summary>
        public static void SetupPostMoveData()
        {
            if (sMovingWorldData != null)
            {
                if (sMovingWorldData.mFurniturePacked && !sMovingWorldData.mReturned)
                {
                    PlumbBob.SelectedActor.ShowTNSIfSelectable(TNSNames.FurnitureMovedToFamilyInventory);
                }

                // The descendant service is torn down and rebuilt so it matches the world just
                // moved into.
                FutureDescendantService descendantService = FutureDescendantService.GetInstance();
                if (descendantService != null)
                {
                    descendantService.CleanUpFutureDescendantService(true);
                    descendantService.InitializeFutureDescendantService();
                }

                // Season and weather arrays are indexed in Enum.GetValues order, the same order
                // MoveToNewWorld used when filling them, so index k always names the same season
                // or weather.
                if (SeasonsManager.Enabled)
                {
                    int kk = 0;
                    foreach (Season seasoni in Enum.GetValues(typeof(Season)))
                    {
                        SeasonsManager.SetSeasonLength(seasoni, sMovingWorldData.mSeasonLength[kk]);
                        SeasonsManager.SetSeasonEnabled(seasoni, sMovingWorldData.mSeasonEnabled[kk]);
                        kk++;
                    }
                    kk = 0;
                    foreach (Weather weatheri in Enum.GetValues(typeof(Weather)))
                    {
                        SeasonsManager.SetWeatherEnabled(weatheri, sMovingWorldData.mWeatherEnabled[kk]);
                        kk++;
                    }
                    Sims3.Gameplay.UI.Responder.Instance.OptionsModel.IsCelcius = sMovingWorldData.mIsCelcius;

                    // When the saved current season is disabled in the new settings, the next
                    // enabled season after it is forced instead.
                    if (SeasonsManager.GetSeasonEnabled(sMovingWorldData.mCurrentSeason))
                    {
                        SeasonsManager.ForceRequestSeason(sMovingWorldData.mCurrentSeason);
                    }
                    else
                    {
                        SeasonsManager.ForceRequestSeason(SeasonsManager.GetNextEnabledSeason(sMovingWorldData.mCurrentSeason));
                    }
                }

                // Example: two moves of 1000 and 500 ticks leave sPriorWorldTicksPlayed at 1500
                // until the next main-menu reset.
                sPriorWorldTicksPlayed += sMovingWorldData.mTicksToAdvance;
            }
        }

        public static void ClearMovingData()
        {
            sMovingWorldData = null;
        }

        /// <summary>
        /// Builds the flow state machine and makes this instance the one the static members use.
        /// The state objects are added once here; GotoState only switches between them by id.
        /// </summary>
        public GameStates()
        {
            sSingleton = this;
            // A fresh instance starts with no file queued to load.
            sLoadFileName = null;

            mStateMachine = Sims3.SimIFace.StateMachine.Create((int)GameState.Startup, "Sims3");
            mStateMachine.AddState(new MainMenuState());
            mStateMachine.AddState(new ToInWorldState());
            mInWorldState = null;
            // Consoles may supply their own in-world state; if none comes back or the cast fails,
            // the default InWorldState is used.
            if (Sims3.SimIFace.Environment.HasConsoleFeatures)
            {
                mInWorldState = ConsoleHost.NewInWorldState() as InWorldState;
            }
            if (mInWorldState == null)
            {
                mInWorldState = new InWorldState();
            }
            // Added from the field so the same object answers both the machine and the sub-state
            // queries.
            mStateMachine.AddState(mInWorldState);
            mStateMachine.AddState(new LeaveInWorldState());
            mStateMachine.AddState(new ToMainMenuState());
            mStateMachine.AddState(new StartupState());
            mStateMachine.AddState(new QuitState());
            mStateMachine.AddState(new InWorldToQuitState());
            mStateMachine.AddState(new ReloadWorldState());
            mStateMachine.AddState(new TravelDepartureState());
            mStateMachine.AddState(new TravelArrivalState());
            mStateMachine.AddState(new EditOtherWorldState());
            mStateMachine.AddState(new MoveOtherWorldState());
            mStateMachine.AddState(new ReturnFromMoveWorldState());

            // Registered with the manager so the machine's transitions get driven.
            StateMachineManager.AddMachine(mStateMachine);
        }

        internal static bool IsCurrentlySwitchingSubStates
        {
            get
            {
                // Only while the machine is in world does the in-world state's switching flag
                // count.
                return ((sSingleton.mStateMachine.CurState is InWorldState) &&
                        sSingleton.mInWorldState.IsCurrentlySwitchingSubStates);
            }
        }
        internal static bool IsInMainMenuState
        {
            get
            {
                return (sSingleton.mStateMachine.CurState is MainMenuState);
            }
        }
        /// <summary>
        /// Does nothing outside the in-world state.
        /// </summary>
        public static void RestoreUIVisibility()
        {
            if (sSingleton.mStateMachine.CurState is InWorldState)
            {
                sSingleton.mInWorldState.RestoreUIVisibility();
            }
        }
        public static bool IsInWorld()
        {
            return (sSingleton.mStateMachine.CurState is InWorldState);
        }
        /// <summary>
        /// Returns null outside the in-world state, which every sub-state test below treats as not
        /// in that mode.
        /// </summary>
        public static InWorldSubState GetInWorldSubState()
        {
            if (sSingleton.mStateMachine.CurState is InWorldState)
            {
                return sSingleton.mInWorldState.CurrentSubState;
            }
            return null;
        }

        public static bool IsCasState
        {
            get
            {
                // The CAS, collar, tack, surgery, mermaid and bot sub-states all count as
                // create-a-sim modes for quitting and return logic.
                InWorldSubState inWorldSubState = GameStates.GetInWorldSubState();
                if (inWorldSubState != null)
                {
                    switch ((InWorldState.SubState)inWorldSubState.StateId)
                    {
                        case InWorldState.SubState.CASDresserMode:
                        case InWorldState.SubState.CASFullMode:
                        case InWorldState.SubState.CASMirrorMode:
                        case InWorldState.SubState.CASTattooMode:
                        case InWorldState.SubState.CASStylistMode:
                        case InWorldState.SubState.CASTackMode:
                        case InWorldState.SubState.CASCollarMode:
                        case InWorldState.SubState.CASSurgeryFaceMode:
                        case InWorldState.SubState.CASSurgeryBodyMode:
                        case InWorldState.SubState.CASMermaidMode:
                        case InWorldState.SubState.CABotMode:
                        case InWorldState.SubState.CABEditMode:
                            return true;
                    }
                }
                return false;
            }
        }
        public static bool IsLiveState
        {
            get
            {
                if (GameStates.GetInWorldSubState() == null)
                {
                    // Each of these tests compares the raw sub-state id against a fixed value and
                    // answers false outside the in-world state.
                    return false;
                }
                return (GameStates.GetInWorldSubState().StateId == 0);
            }
        }

        public static bool IsBuildState
        {
            get
            {
                if (GameStates.GetInWorldSubState() == null)
                {
                    return false;
                }
                return (GameStates.GetInWorldSubState().StateId == 1);
            }
        }

        public static bool IsBuyState
        {
            get
            {
                if (GameStates.GetInWorldSubState() == null)
                {
                    return false;
                }
                return (GameStates.GetInWorldSubState().StateId == 2);
            }
        }

        public static bool IsBlueprintState
        {
            get
            {
                if (GameStates.GetInWorldSubState() == null)
                {
                    return false;
                }
                return (GameStates.GetInWorldSubState().StateId == 16);
            }
        }

        public static bool IsBuildBuyLikeState
        {
            // Build, buy and blueprint all count as build-buy-like; the quit task uses this to
            // show the exit-without-saving prompt.
            get
            {
                if (GameStates.GetInWorldSubState() == null)
                {
                    return false;
                }
                switch ((InWorldState.SubState)GameStates.GetInWorldSubState().StateId)
                {
                    case InWorldState.SubState.BuildMode:
                    case InWorldState.SubState.BuyMode:
                    case InWorldState.SubState.BlueprintMode:
                        return true;
                }
                return false;
            }
        }

        public static bool IsPlayFlowState
        {
            get
            {
                if (GetInWorldSubState() == null)
                {
                    return false;
                }
                return (GetInWorldSubState().StateId == 15);
            }
        }

        public static bool IsEditTownState
        {
            get
            {
                if (GetInWorldSubState() == null)
                {
                    return false;
                }
                return (GetInWorldSubState().StateId == 14);
            }
        }

        public static bool IsGameShuttingDown
        {
            get
            {
                // Quitting from in world, leaving the world and reloading count as shutting down;
                // going to the main menu is added only by IsWorldShuttingDown.
                StateMachineState curState = sSingleton.mStateMachine.CurState;
                return ((curState is InWorldToQuitState) ||
                        (curState is LeaveInWorldState) ||
                        (curState is ReloadWorldState));
            }
        }

        public static bool IsWorldShuttingDown
        {
            get
            {
                StateMachineState curState = sSingleton.mStateMachine.CurState;
                return (IsGameShuttingDown || (curState is ToMainMenuState));
            }
        }

        public static InWorldState.SubState PrevInWorldStateId
        {
            get
            {
                // Falls back to None when there is no singleton or in-world state, so
                // ReturnFromCAS then takes its live-mode default.
                InWorldState.SubState prevStateId = InWorldState.SubState.None;

                if ((sSingleton != null) && (sSingleton.mInWorldState != null))
                {
                    prevStateId = sSingleton.mInWorldState.PrevStateId;
                }

                return prevStateId;
            }
        }

        public static InWorldState.SubState NextInWorldStateId
        {
            get
            {
                InWorldState.SubState nextStateId = InWorldState.SubState.None;

                if ((sSingleton != null) && (sSingleton.mInWorldState != null))
                {
                    nextStateId = sSingleton.mInWorldState.NextSubState;
                }

                return nextStateId;
            }
        }

        public static bool EnableBuildMode
        {
            // Write-only; dropped when the singleton or in-world state is missing.
            set
            {
                if ((sSingleton != null) && (sSingleton.mInWorldState != null))
                {
                    sSingleton.mInWorldState.EnableBuildMode = value;
                }
            }
        }

        public static bool EnableBuyMode
        {
            set
            {
                if ((sSingleton != null) && (sSingleton.mInWorldState != null))
                {
                    sSingleton.mInWorldState.EnableBuyMode = value;
                }
            }
        }

        public static bool WillExitInWorldState
        {
            get
            {
                if (sSingleton != null)
                {
                    // In edit town the answer comes from the save prompt; otherwise from the
                    // in-world state's WillExit, and true when there is no singleton.
                    if (sSingleton.mInWorldState.CurrentSubState.StateId == (int)InWorldState.SubState.EditTown)
                    {
                        // If we are in edit town, prompt the user to see if they want to save their changes before exiting.
                        return InWorldState.PromptedSave();
                    }

                    if (sSingleton.mInWorldState != null)
                    {
                        return sSingleton.mInWorldState.WillExit;
                    }
                }

                return true;
            }
        }

        public static bool IsNewGame
        {
            // Set by the TransitionToGameStateToInWorld overloads: false when loading a save, true
            // when starting from a world file. ImportTravellingHousehold branches on it.
            get
            {
                return sIsNewGame;
            }
            set
            {
                sIsNewGame = value;
            }
        }

        public static bool IsAFreshGame
        {
            // Fresh-game flag, true only after the world-file overload.
            get
            {
                return sIsAFreshGame;
            }
            set
            {
                sIsAFreshGame = value;
            }
        }

        public static bool ForceStateChange
        {
            get
            {
                return sForceStateChange;
            }
            set
            {
                sForceStateChange = value;
            }
        }

        internal static SaveGameMetadata SaveGameMetadata
        {
            get
            {
                return sSaveGameMetadata;
            }
        }

        internal static WorldFileMetadata WorldFileMetadata
        {
            get
            {
                return sWorldFileMetadata;
            }
        }

        public static InWorldState.SubState StartupState
        {
            get
            {
                return sStartupState;
            }
        }

        public void Shutdown()
        {
            // Shuts the whole machine down; call only when flow is ending.
            mStateMachine.Shutdown();
        }

        internal static void GotoState(GameState gameState)
        {
            // Queues the next state id on the machine; HasPendingState reports it until the
            // machine takes it.
            sSingleton.mStateMachine.SetNextState((int)gameState);
        }

        internal static bool HasPendingState()
        {
            // Safe before construction: false when there is no singleton or machine, otherwise
            // true while a queued state id is not -1.
            return (sSingleton != null) && (sSingleton.mStateMachine != null) && (sSingleton.mStateMachine.PendingStateId != -1);
        }

        public static bool WaitForInteractionStateChangeSemaphore(Sim sim, ExitReason exitReasons)
        {
            // Sleeps one tick per loop until the flag clears or the sim gets one of the exit
            // reasons. Returns false when it stopped because of an exit reason; on true the caller
            // owns the flag and must call ReleaseInteractionStateChangeSemaphore.
            while ((sInteractionStateChangeActive == true) &&
                   !sim.HasExitReason(exitReasons))
            {
                Sims3.SimIFace.Simulator.Sleep(1);
            }
            if (sInteractionStateChangeActive == true)
            {
                return false;
            }

            sInteractionStateChangeActive = true;
            return true;
        }

        public static bool WaitForInteractionStateChangeSemaphore()
        {
            // Waits with no way out until the flag clears, then takes it; every true return needs
            // a matching release.
            while (sInteractionStateChangeActive == true)
            {
                Sims3.SimIFace.Simulator.Sleep(1);
            }
            if (sInteractionStateChangeActive == true)
            {
                return false;
            }

            sInteractionStateChangeActive = true;
            return true;
        }

        public static void ReleaseInteractionStateChangeSemaphore()
        {
            // Clears the flag unconditionally, so only the caller that took it should release it.
            sInteractionStateChangeActive = false;
        }

        public static bool InteractionStateChangeActive
        {
            get
            {
                return sInteractionStateChangeActive;
            }
        }

        public static void TransitionToGameStateStartupApp()
        {
            // Despite the name, this queues the ToMainMenu state.
            GameStates.GotoState(GameState.ToMainMenu);
        }

        public static void TransitionToGameStateToInWorld(string filename, SaveGameMetadata metadata, InWorldState.SubState startupState, bool force)
        {
            // Loading a saved game: not a new or fresh game, save metadata kept and world metadata
            // cleared, so state code can tell which kind of load it is.
            sLoadFileName = filename;
            sIsNewGame = false;
            sForceStateChange = force;
            sSaveGameMetadata = metadata;
            sWorldFileMetadata = null;
            sStartupState = startupState;
            sIsAFreshGame = false;

            // A trip in progress enters through TravelArrival instead of the normal ToInWorld
            // path.
            if (IsTravelling)
            { 
                GotoState(GameState.TravelArrival);
            }
            else
            {
                GotoState(GameState.ToInWorld);
            }
        }

        public static void TransitionToGameStateToInWorld(string filename, WorldFileMetadata metadata, InWorldState.SubState startupState, bool force)
        {
            // Starting from a world file: marks a new and fresh game and keeps only the world
            // metadata.
            sLoadFileName = filename;
            sIsNewGame = true;
            sForceStateChange = force;
            sWorldFileMetadata = metadata;
            sSaveGameMetadata = null;
            sStartupState = startupState;
            sIsAFreshGame = true;

            if (IsTravelling)
            {
                GotoState(GameState.TravelArrival);
            }
            else
            {
                GotoState(GameState.ToInWorld);
            }
        }

        public static void TransitionToGameStateReloadWorld(string filename, SaveGameMetadata metadata, InWorldState.SubState startupState, bool force)
        {
            // Sets the same fields as a save load, then queues ReloadWorld instead of entering the
            // world.
            sLoadFileName = filename;
            sIsNewGame = false;
            sForceStateChange = force;
            sSaveGameMetadata = metadata;
            sWorldFileMetadata = null;
            sStartupState = startupState;
            sIsAFreshGame = false;

            GotoState(GameState.ReloadWorld);
        }

        public static void TransitionToLeaveInWorld()
        {
            GotoState(GameState.LeaveInWorld);
        }

        public static void TransitionToLoadMovingSave()
        {
            // Queues the state that brings a moved household back into its saved game.
            GotoState(GameState.ReturnMoveOtherWorld);
        }

        public static void TransitionToGameStateQuit()
        {
            // The flag is raised right away so mode changes stop, while the checks and dialogs run
            // later in their own task.
            mQuitting = true;
            Simulator.AddObject(new OneShotFunctionTask(TransitionToGameStateQuitTask));
        }

        public static void TransitionToGameStateQuitNoCheck()
        {
            // Skips every prompt: in world it goes through InWorldToQuit, from anywhere else
            // straight to Quit.
            if (sSingleton.mStateMachine.CurStateId == (int)GameState.InWorld)
            {
                GotoState(GameState.InWorldToQuit);
            }
            else
            {
                GotoState(GameState.Quit);
            }
        }

        /// <summary>
        /// Each DisableQuit needs one EnableQuit. The count is clamped at 0, so for example two
        /// disables and three enables leave 0 instead of -1, and the next disable blocks quitting
        /// again.
        /// </summary>
        public static void DisableQuit() { mQuitDisableCount++; }
        public static void EnableQuit()
        { 
            if (--mQuitDisableCount < 0)
            {
                mQuitDisableCount = 0;
            }
        }
        public static bool QuitDisabled { get { return (mQuitDisableCount > 0); } }

        private static void TransitionToGameStateQuitTask()
        {
            // When a quit task already runs, quitting is disabled, the game is shutting down or a
            // mini load is running, this task backs off; mQuitting stays true only if another task
            // is already handling the quit.
            if (mQuittingTaskStarted || mQuitDisableCount > 0 || IsGameShuttingDown || MiniLoad.Loading)
            {
                mQuitting = mQuittingTaskStarted;
                return;
            }
            // In create-a-sim, a missing top state, a busy UI or a loading screen cancels the
            // request; the player can ask again.
            if ((IsCasState) && (CASController.Singleton != null))
            {
                if ((CASController.Singleton.CurrentState.mTopState == CASTopState.None) || (CASController.Singleton.UiBusy) || (Sims3.UI.CAS.LoadScreen.Loading()))
                {
                    mQuitting = false;
                    return;
                }
            }

            // Marked before any dialog shows, so a second request that arrives while the dialog is
            // open backs off instead of stacking another.
            mQuittingTaskStarted = true;
            if (sSingleton.mStateMachine.CurStateId == (int)GameState.InWorld)
            {
                if (sSingleton.mInWorldState != null)
                {
                    // A sub-state switch or a trip in progress cancels the quit and resets both
                    // flags.
                    if ((sSingleton.mInWorldState.IsCurrentlySwitchingSubStates) || (IsTravelling))
                    {
                        mQuittingTaskStarted = false;
                        mQuitting = false;
                        return;
                    }
                }

                // In CAS or build/buy the prompt is exit without saving.
                if (IsCasState || IsBuildBuyLikeState)
                {
                    string caption = Localization.LocalizeString("Ui/Caption/QuitDialog:PromptNoSave");
                    string exit = Localization.LocalizeString("Ui/Caption/Global:Exit");
                    string cancel = Localization.LocalizeString("Ui/Caption/QuitDialog:Cancel");

                    if (TwoButtonDialog.Show(caption, exit, cancel))
                    {
                        GameStates.GotoState(GameState.InWorldToQuit);
                    }
                }
                else if ((IntroTutorial.IsRunning == false) ||
                         (IntroTutorial.AreYouExitingTutorial() == true))
                {
                    // A world hosting a visiting sim asks first; declining cancels the quit, and
                    // accepting sends the visitor home before the normal save prompt.
                    if (Sims3.UI.Responder.Instance.PassportModel.WorldIsCurrentlyHostingASimViaPassport())
                    {
                        string hostQuitTitle = Sims3.UI.Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/Passport:VerifyQuitWhileHosting");
                        string yes = Sims3.UI.Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/Passport:Yes");
                        string no = Sims3.UI.Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/Passport:No");

                        if (!TwoButtonDialog.Show(hostQuitTitle, yes, no))
                        {
                            mQuitting = false;
                            mQuittingTaskStarted = false;
                            return;
                        }
                        else
                        {
                            Sims3.UI.Responder.Instance.PassportModel.SendSimHomeImmediately();
                        }
                    }
                    // The in-world save-or-quit prompt decides; a false answer just leaves the
                    // player in world.
                    if (InWorldState.PromptedQuit())
                    {
                        GameStates.GotoState(GameState.InWorldToQuit);
                    }
                }
            }
            else if (sSingleton.mStateMachine.CurStateId == (int)GameState.MainMenu)
            {
                /// The check for installation of add-ons which require restart should 
                /// not waste the users time asking whether they want to exit, should
                /// just do it and let the user restart the game right away. Otherwise
                /// the exit prompt could get in the way of the add-on installation
                /// restart prompt.
                string ccInstall = CommandLine.FindSwitch("ccinstall");
                string ccUninstall = CommandLine.FindSwitch("ccuninstall");
                // Either install switch on the command line forces the quit without the
                // confirmation dialog.
                bool mustRestartAfterExit = (ccInstall != null || ccUninstall != null) ? true : false;

                if (mustRestartAfterExit ||
                    AcceptCancelDialog.Show(Localization.LocalizeString("Gameplay/Gameflow:QuitSims3DialogTitle")))
                {
                    GotoState(GameState.Quit);
                }
            }
            // Both flags reset on every path that reaches here, including cancelled dialogs, so a
            // later quit request starts clean.
            mQuitting = false;
            mQuittingTaskStarted = false;
        }

        internal static void TransitionToReturnState()
        {
            // Does nothing outside the in-world state.
            if (sSingleton.mStateMachine.CurStateId == (int)GameState.InWorld)
            {
                sSingleton.mInWorldState.GotoReturnState();
            }
        }

        internal static InWorldState.SubState ReturnState
        {
            get
            {
                // Returns None outside the in-world state or when the current state is not an
                // InWorldState.
                if (sSingleton.mStateMachine.CurStateId == (int)GameState.InWorld)
                {
                    InWorldState inWorldState = sSingleton.mStateMachine.CurState as InWorldState;
                    if (inWorldState != null)
                    {
                        return inWorldState.ReturnState;
                    }
                }

                return InWorldState.SubState.None;
            }
        }

        public static InWorldState.SubState GetCurrentSubState()
        {
            // Returns the in-world state's return sub-state, the same value as ReturnState, not
            // the active sub-state.
            return ReturnState;
        }

        public static void TransitionToLiveMode()
        {
            // This and the mode transitions below are ignored while a quit is pending.
            if (mQuitting) { return; }

            if (sSingleton.mStateMachine.CurStateId == (int)GameState.InWorld)
            {
                sSingleton.mInWorldState.GotoLiveMode();
            }
        }

        public static void TransitionToPlayFlow()
        {
            if (mQuitting) { return; }

            // Checks only that play flow is enabled, not that the machine is in world, so it
            // relies on mInWorldState existing.
            if (PlayFlowModel.PlayFlowEnabled)
            {
                sSingleton.mInWorldState.GotoPlayFlow();
            }
        }

        public static void ReturnFromCAS()
        {
            // Where create-a-sim returns depends on the sub-state it came from: edit town and play
            // flow unlock game speed and go back there, and everything else shows the CAS exit
            // loading screen and returns to live mode.
            switch (PrevInWorldStateId)
            {
                case InWorldState.SubState.EditTown:
                    Gameflow.UnlockGameSpeed();
                    // With edit town disabled, no transition is made from here at all.
                    if (EditTownController.EditTownEnabled)
                    {
                        TransitionToEditTown();
                    }
                    break;
                case InWorldState.SubState.PlayFlow:
                    Gameflow.UnlockGameSpeed();
                    TransitionToPlayFlow();
                    break;
                default:
                    CASExitLoadScreen.Show(true);
                    TransitionToLiveMode();
                    break;
            }
        }

        public static void TransitionToEditTown()
        {
            if (mQuitting) { return; }

            // No in-world check here, unlike the build and buy variants, so it needs mInWorldState
            // to exist.
            sSingleton.mInWorldState.GotoEditTown();
        }
        public static bool ExplorerInitBuildMode(WindowBase win)
        {
            // Always returns false after requesting build mode.
            TransitionToBuildMode();
            return false;
        }
        public static void TransitionToBuildMode()
        {
            if (mQuitting) { return; }

            if (sSingleton.mStateMachine.CurStateId == (int)GameState.InWorld)
            {
                // Null lot and arguments let the in-world state choose its own target.
                sSingleton.mInWorldState.GotoBuildMode(null, null);
            }
         
        }
        public static void TransitionToBuildMode(Lot lot, EventArgs optionalArgs)
        {
            if (mQuitting) { return; }

            if (sSingleton.mStateMachine.CurStateId == (int)GameState.InWorld)
            {
                sSingleton.mInWorldState.GotoBuildMode(lot, optionalArgs);
            }
        }
        public static void TransitionToBlueprintMode(Lot lot, bool isBuyMode)
        {
            if (mQuitting) { return; }

            if (sSingleton.mStateMachine.CurStateId == (int)GameState.InWorld)
            {
                sSingleton.mInWorldState.GotoBlueprintMode(lot, isBuyMode);
            }
        }

        public static bool ExplorerInitBuyMode(WindowBase win)
        {
            // Always returns false after requesting buy mode.
            TransitionToBuyMode();
            return false;
        }

        public static void TransitionToBuyMode()
        {
            if (mQuitting) { return; }

            if (sSingleton.mStateMachine.CurStateId == (int)GameState.InWorld)
            { 
                sSingleton.mInWorldState.GotoBuyMode(null, null);
            }
        }

        public static void TransitionToBuyMode(Lot lot, EventArgs optionalArgs)
        {
            if (mQuitting) { return; }

            if (sSingleton.mStateMachine.CurStateId == (int)GameState.InWorld)
            {
                sSingleton.mInWorldState.GotoBuyMode(lot, optionalArgs);
            }
        }

        public static void TransitionToShoppingMode(Dictionary<string, List<IShoppingUIItem>> storeItemDictionary,            
                                                    List<IShoppingUIRecipe> recipeList, 
                                                    ShoppingRabbitHole.ShoppingFinished finishedCallback, 
                                                    ShoppingRabbitHole.CreateSellableCallback createSellableCallback,
                                                    Sim curCustomer, Inventory inventory,
                                                    List<IShopItem> loadedShoppingCart,
                                                    List<string> savedCart, IShopItem couponItem, bool sortedByDefault)
        {
            // Unlike the other mode changes, shopping is not blocked by a pending quit; only the
            // in-world check applies.
            if (sSingleton.mStateMachine.CurStateId == (int)GameState.InWorld)
            {
                sSingleton.mInWorldState.GotoShoppingMode(storeItemDictionary, recipeList, finishedCallback, createSellableCallback, curCustomer, inventory, loadedShoppingCart, savedCart, couponItem, sortedByDefault);
            }
        }

        public static void TransitionToCASMode()
        {
            // Each create-a-sim entry below has the same guards, quit pending and not in world,
            // and differs only in the sub-state handed to GotoCASMode.
            if (mQuitting) { return; }

            if (sSingleton.mStateMachine.CurStateId == (int)GameState.InWorld)
            {
                sSingleton.mInWorldState.GotoCASMode(InWorldState.SubState.CASFullMode);
            }
        }
        public static void TransitionToCASDresserMode()
        {
            if (mQuitting) { return; }

            if (sSingleton.mStateMachine.CurStateId == (int)GameState.InWorld)
            {
                sSingleton.mInWorldState.GotoCASMode(InWorldState.SubState.CASDresserMode);
            }
        }

        public static void TransitionToCASMirrorMode()
        {
            if (mQuitting) { return; }

            if (sSingleton.mStateMachine.CurStateId == (int)GameState.InWorld)
            {
                sSingleton.mInWorldState.GotoCASMode(InWorldState.SubState.CASMirrorMode);
            }
        }

        public static void TransitionToCASTattooMode()
        {
            if (mQuitting) { return; }

            if (sSingleton.mStateMachine.CurStateId == (int)GameState.InWorld)
            {
                sSingleton.mInWorldState.GotoCASMode(InWorldState.SubState.CASTattooMode);
            }
        }

        public static void TransitionToCASStylistMode()
        {
            if (mQuitting) { return; }

            if (sSingleton.mStateMachine.CurStateId == (int)GameState.InWorld)
            {
                sSingleton.mInWorldState.GotoCASMode(InWorldState.SubState.CASStylistMode);
            }
        }
        public static void TransitionToCASTackMode()
        {
            if (mQuitting) { return; }

            if (sSingleton.mStateMachine.CurStateId == (int)GameState.InWorld)
            {
                sSingleton.mInWorldState.GotoCASMode(InWorldState.SubState.CASTackMode);
            }
        }
        public static void TransitionToCASCollarMode()
        {
            if (mQuitting) { return; }

            if (sSingleton.mStateMachine.CurStateId == (int)GameState.InWorld)
            {
                sSingleton.mInWorldState.GotoCASMode(InWorldState.SubState.CASCollarMode);
            }
        }

        public static void TransitionToCASSurgeryFaceMode()
        {
            if (mQuitting) { return; }

            if (sSingleton.mStateMachine.CurStateId == (int)GameState.InWorld)
            {
                sSingleton.mInWorldState.GotoCASMode(InWorldState.SubState.CASSurgeryFaceMode);
            }
        }
        public static void TransitionToCASSurgeryBodyMode()
        {
            if (mQuitting) { return; }

            if (sSingleton.mStateMachine.CurStateId == (int)GameState.InWorld)
            {
                sSingleton.mInWorldState.GotoCASMode(InWorldState.SubState.CASSurgeryBodyMode);
            }
        }
        public static void TransitionToCASMermaidMode()
        {
            if (mQuitting) { return; }

            if (sSingleton.mStateMachine.CurStateId == (int)GameState.InWorld)
            {
                sSingleton.mInWorldState.GotoCASMode(InWorldState.SubState.CASMermaidMode);
            }
        }
        public static void TransitionToCABotMode(bool edit)
        {
            if (mQuitting) { return; }

            if (sSingleton.mStateMachine.CurStateId == (int)GameState.InWorld)
            {
                // The edit flag picks the bot edit sub-state instead of the bot creation one.
                if (edit)
                {
                    sSingleton.mInWorldState.GotoCASMode(InWorldState.SubState.CABEditMode);
                }
                else
                {
                    sSingleton.mInWorldState.GotoCASMode(InWorldState.SubState.CABotMode);
                }
            }
        }

        public static void ForwardTrigger(WindowBase sender, UITriggerEventArgs eventArgs)
        {
            // Forwards the trigger to the in-world state without any state check.
            sSingleton.mInWorldState.ForwardTrigger(sender, eventArgs);
        }

        internal static void NullEditTownDataDataIfEditingOriginalStartingWorld()
        {
            if ( sEditOtherWorldData != null )
            {
                // Both sides use the hex-suffixed form, so the record is dropped only when the
                // current world is the exact one the edit started in.
                if (GetCurrentWorldName(true) == sEditOtherWorldData.mWorldIStartedEditingInName)
                {
                    sEditOtherWorldData = null;
                }
            }
        }

        internal static bool PostZoomFunction(Function function, float delay)
        {
            // Delegates to the in-world state; needs the singleton to exist.
            return sSingleton.mInWorldState.PostZoomFunction(function, delay);
        }

        internal static void AddUrnstonePendingRemovals(Inventory inventory)
        {
            // Every urnstone in the inventory is queued for removal and taken out of the
            // inventory; the list is created on first use, sized by this inventory's count.
            // Requires a trip record.
            List<Urnstone> urns = inventory.FindAll<Urnstone>(false);
            foreach (Urnstone urn in urns)
            {
                if (sTravelData.mPendingRemovals == null)
                {
                    sTravelData.mPendingRemovals = new List<Urnstone>(urns.Count);
                }
                sTravelData.mPendingRemovals.Add(urn);
                inventory.RemoveByForce(urn);
            }
        }

        internal static void AddUrnstonePendingAdditions(Inventory inventory)
        {
            // The whole urn list is recorded per inventory; inventories without urns are skipped.
            List<Urnstone> urns = inventory.FindAll<Urnstone>(false);
            if (urns.Count > 0)
            {
                if (sTravelData.mPendingAdditions == null)
                {
                    sTravelData.mPendingAdditions = new PairedListDictionary<Inventory, List<Urnstone>>();
                }
                sTravelData.mPendingAdditions.Add(inventory, urns);
            }
        }

        internal static void ApplyInventoryUrnstoneMerging()
        {
            // Each travel urn in a pending addition is matched to a removed background urn by dead
            // sim id; on a match the background urn takes the travel information and replaces the
            // travel urn in that inventory. Removed urns left unmatched are destroyed, and both
            // queues are cleared.
            if (sTravelData.mPendingRemovals != null)
            {
                if (sTravelData.mPendingAdditions != null)
                {
                    foreach (KeyValuePair<Inventory, List<Urnstone>> addition in sTravelData.mPendingAdditions)
                    {
                        foreach (Urnstone travelUrn in addition.Value)
                        {
                            // Travel urns without a dead sim description cannot be matched and
                            // stay in their inventory.
                            if (travelUrn.DeadSimsDescription == null)
                            {
                                continue;
                            }

                            foreach (Urnstone backgroundUrn in sTravelData.mPendingRemovals)
                            {
                                if (backgroundUrn.DeadSimsDescription != null && backgroundUrn.DeadSimsDescription.SimDescriptionId == travelUrn.DeadSimsDescription.SimDescriptionId)
                                {
                                    backgroundUrn.MergeTravelInformation(travelUrn);
                                    addition.Key.RemoveByForce(travelUrn);
                                    // The travel description is disposed only when it is a
                                    // separate object, so a description shared with the background
                                    // urn survives.
                                    if (backgroundUrn.DeadSimsDescription != travelUrn.DeadSimsDescription)
                                    {
                                        travelUrn.DeadSimsDescription.Dispose(false, true, false);
                                    }
                                    travelUrn.DeadSimsDescription = null;
                                    travelUrn.Destroy();
                                    addition.Key.TryToAdd(backgroundUrn);
                                    // The matched urn leaves the removal list, so it is not
                                    // destroyed below; the break follows at once because the list
                                    // being enumerated has just changed.
                                    sTravelData.mPendingRemovals.Remove(backgroundUrn);
                                    break;
                                }
                            }
                        }
                    }
                }

                // What is left here are removed urns no travel urn claimed, for example two
                // removed urns with one match leave one to destroy.
                foreach (Urnstone urn in sTravelData.mPendingRemovals)
                {
                    urn.Destroy();
                }
            }

            // Both queues are dropped whether or not any merge ran.
            sTravelData.mPendingRemovals = null;
            sTravelData.mPendingAdditions = null;
        }

        public static bool HasNewWorldBeenInstalled()
        {
            bool newWorldFound = false;
            WorldFileSearch search = new WorldFileSearch(0);
            // Checks every file found; a world that is no longer present is not noticed, only one
            // missing from the stored list counts.
            foreach (string worldFile in search)
            {
                if (!sInstalledWorldList.Contains(worldFile))
                {
                    newWorldFound = true;
                }
            }
            return newWorldFound;
        }

        public static void UpdateInstalledWorldList()
        {
            WorldFileSearch search = new WorldFileSearch(0);
            // Replaces the snapshot with the current search results.
            sInstalledWorldList.Clear();
            foreach (string worldFile in search)
            {
                sInstalledWorldList.Add(worldFile);
            }
        }

        public static bool FindValidAdultSim(ref Sim sim)
        {
            // When the given sim is young adult or older it is kept; otherwise the first such
            // member of its household replaces it through the ref. On false the ref is unchanged.
            if (sim.SimDescription.YoungAdultOrAbove)
            {
                return true;
            }

            foreach (Sim member in sim.Household.AllActors)
            {
                if (member.SimDescription.YoungAdultOrAbove)
                {
                    sim = member;
                    return true;
                }
            }
            return false;
        }

        #region Travel

        public static void EditWorld(WorldName worldToEdit, bool returnToLiveMode)
        {
            // A return to live mode only flips the state of the record an earlier EditWorld
            // created.
            if (!returnToLiveMode)
            {
                // Only the first edit in a chain builds the record, so later hops between worlds
                // keep the original start world, save and family flag.
                if (sEditOtherWorldData == null)
                {
                    sEditOtherWorldData = new EditOtherWorldData();
                    sEditOtherWorldData.mWorldIStartedEditingInName = GetCurrentWorldName(true);
                    sEditOtherWorldData.mHasAFamilyBeenSelectedAtHome = ((sTravelData != null) || (Sim.ActiveActor != null));
                    // During a trip the trip's save name is used, because sLoadFileName then names
                    // the vacation file.
                    sEditOtherWorldData.mSaveName = (sTravelData != null) ? sTravelData.mSaveName : sLoadFileName;
                    sEditOtherWorldData.mHomeWorldName = (sTravelData != null) ? sTravelData.mHomeWorld : GetCurrentWorldName(true);
                    sEditOtherWorldData.mOrigWorld = GameUtils.GetCurrentWorld();
                    // A game started from a world file has a world name as its load name, so a
                    // placeholder save name is used instead.
                    if (sEditOtherWorldData.mSaveName.Contains(".world"))
                    {
                        sEditOtherWorldData.mSaveName = "NotSet.sims3";
                    }
                }

                // -1 as the destination means editing the home world.
                sEditOtherWorldData.mState = (worldToEdit == (WorldName)(-1)) ? EditOtherWorldData.EditOtherWorldState.EditHomeWorld : EditOtherWorldData.EditOtherWorldState.EditOtherWorld;
                sEditOtherWorldData.mDestWorld = worldToEdit;
            }
            else
            {
                sEditOtherWorldData.mState = GameStates.EditOtherWorldData.EditOtherWorldState.ReturnToLiveMode;
            }


            // The switch runs later in its own task, which saves, sets the load file and queues
            // EditOtherWorld.
            OneShotFunctionTask task = new OneShotFunctionTask(EditOtherTownSwitchWorlds);
            Simulator.AddObject(task);
        }

        public static string GetCurrentWorldName(bool useHexExtension)
        {
            // Builds the name from the world file name: for a file Town.world and a current world
            // value of 26, true gives Town_0x1a and false gives Town.
            string returnString = World.GetWorldFileName();
            if (useHexExtension)
            {
                string ext = "_0x" + GameUtils.GetCurrentWorld().ToString("x");
                return returnString.Replace(".world", ext); 
            }

            return returnString.Replace(".world", "");
        }

        private static void StopOperationsThatCannotTravel()
        {
            // Recording, picture taking, open tool windows, service sims and role bots are all
            // ended before any world switch.
            StopVideoRecordingIfNecessary();
            StopSnappingPicturesIfNeccessary();
            UserToolUtils.OnClose();
            Service.DestroyAllServiceSimsBeforeSwitchingWorlds();
            RoleManager.DestroyAllRoleBotsBeforeSwitchingWorlds();
        }

        #region AllSwitchWorldActions

        /// <summary>
        /// Starts a vacation: the trip record is filled from the current world and household, then
        /// SwitchWorlds runs later as a task to save and queue TravelDeparture. The trip is marked
        /// as changing worlds here, so IsIdTravelling answers true for the travellers during the
        /// switch.
        /// </summary>
        public static void TravelToVacationWorld(WorldName newWorldName, List<ulong> travelerIds, int tripLength, int numDaysSinceLastInDestWorld)
        {
            StopOperationsThatCannotTravel();

            sTravelData = new TravelData();
            sIsChangingWorlds = true;
            sTravelData.mState = TravelData.TravelState.StartVacation;
            sTravelData.mTravelerIds = travelerIds;
            sTravelData.mHomeWorld = GetCurrentWorldName(true);
            sTravelData.mHomeWorldMetadataName = GetCurrentWorldName(false);
            sTravelData.mDestWorld = newWorldName;
            sTravelData.mTripLength = tripLength;
            sTravelData.mCurrentDayOfTrip = 0;
            sTravelData.mTimeInHomeworld = SimClock.CurrentTime();
            
            // Cache the name of all lots...
            sTravelData.mRealEstateManager = Household.ActiveHousehold.RealEstateManager;
            sTravelData.mRealEstateManager.SavePropertyNamesForTravel();

            // Kept for TravelUtil.SpecialStoryProgression, which gets it once the household
            // arrives.
            sTravelData.mNumDaysSinceLastInDestWorld = numDaysSinceLastInDestWorld;

            // The future world needs its cause-effect pre-load step and descendant household specs
            // built before the current world is saved.
            if (sTravelData.mDestWorld == WorldName.FutureWorld)
            {
                CauseEffectService.GetInstance().PreFutureWorldLoadProcess();
                FutureDescendantService serv = FutureDescendantService.GetInstance();
                serv.BuildDescendantHouseholdSpecs();                
            }

            // -1 from AgingManager is recorded as 0 years.
            if (AgingManager.NumberAgingYearsElapsed != -1.0f)
            {
                sTravelData.mNumberAgingYearsElapsed = AgingManager.NumberAgingYearsElapsed;
            }
            else
            {
                sTravelData.mNumberAgingYearsElapsed = 0.0f;
            }

            OneShotFunctionTask task = new OneShotFunctionTask(SwitchWorlds);
            Simulator.AddObject(task);
        }

        /// <summary>
        /// Starts a move to another world: the record holds the household, save and furniture
        /// choices and, when seasons are on, the season and weather settings; MoveToWorld then runs
        /// as a task.
        /// </summary>
        public static void MoveToNewWorld(string newWorldName, List<ulong> travelerIds, bool wasGameSaved, bool packFurniture)
        {
            StopOperationsThatCannotTravel();

            sMovingWorldData = new MovingWorldData();
            sIsMovingWorlds = true;
            sMovingWorldData.mDestWorld = newWorldName;

            sMovingWorldData.mTravelHouse = Household.ActiveHousehold;
            sMovingWorldData.mGameSaved = wasGameSaved;
            sMovingWorldData.mFurniturePacked = packFurniture;

            if ( SeasonsManager.Enabled )
            {
                sMovingWorldData.mCurrentSeason = SeasonsManager.CurrentSeason;
                int kk = 0;
                // Captured in Enum.GetValues order, which SetupPostMoveData replays in the same
                // order.
                foreach(Season seasoni in Enum.GetValues(typeof(Season)))
                {
                    sMovingWorldData.mSeasonEnabled[kk] = SeasonsManager.GetSeasonEnabled(seasoni);
                    sMovingWorldData.mSeasonLength[kk] = SeasonsManager.GetSeasonLength(seasoni);
                    kk++;
                }
                kk = 0;
                foreach(Weather weatheri in Enum.GetValues(typeof(Weather)))
                {
                    sMovingWorldData.mWeatherEnabled[kk] = SeasonsManager.IsWeatherEnabled(weatheri);
                    kk++;
                }
                sMovingWorldData.mIsCelcius = Sims3.Gameplay.UI.Responder.Instance.OptionsModel.IsCelcius;                
            }
            // The current tick count less the ticks since hour 0 of today; SetupPostMoveData adds
            // it to sPriorWorldTicksPlayed.
            sMovingWorldData.mTicksToAdvance = SimClock.CurrentTicks - SimClock.TicksSinceHourOfDay(0.0f);

            OneShotFunctionTask task = new OneShotFunctionTask(MoveToWorld);
            Simulator.AddObject(task);
        }

        /// <summary>
        /// Starts the trip home: shows the loading screen, resets the household's sims, folds early
        /// departures back in, handles tent and dorm cleanup, marks EndVacation and queues
        /// SwitchWorlds. The player-request flag is raised for the duration and cleared in the
        /// finally block on every exit.
        /// </summary>
        public static void ReturnFromVacationWorld()
        {
            try
            {
                bool returningHome = true;
                StartLoadingScreen(returningHome);

                // Yields one tick only when the caller's context allows sleeping.
                if (Simulator.CheckYieldingContext(false))
                {
                    Simulator.Sleep(1);
                }

                // A shutdown that started meanwhile abandons the return; the finally block still
                // clears the request flag.
                if (IsGameShuttingDown) { return; }

                ReturningFromWorld = GameUtils.GetCurrentWorldType();

                Visa.TravelUtil.PlayerMadeTravelRequest = true;

                // Handlers run before any household changes, so they still see the vacation state.
                if (PreReturnHome != null)
                {
                    PreReturnHome();
                }

                CopyPhotosToInventory();

                StopOperationsThatCannotTravel();

                // Falls back to the household saved before it was deactivated; at least one of the
                // two must be set.
                Household currentHousehold = Household.ActiveHousehold ?? sOldActiveHousehold;
                currentHousehold.RemoveVacationAlarms();
                // The trip's day alarm goes before the world left is saved: a later visit there counts its own days.
                AlarmManager.Global.RemoveAlarm(sTravelData.mTripDayAlarm);
                sTravelData.mTripDayAlarm = AlarmHandle.kInvalidHandle;

                // Roommates that are NPCs get no returned event and are not reset.
                foreach (Sim sim in currentHousehold.AllActors)
                {
                    if (Household.RoommateManager.IsNPCRoommate(sim)) // skip roommates
                        continue;

                    EventTracker.SendEvent(new Visa.TravelUtil.TravelEvent(EventTypeId.kReturnedFromVacation, sim, null,
                        sTravelData.mDestWorld, sTravelData.mCurrentDayOfTrip));

                    sim.SetObjectToReset();
                }

                // Early departures become ids for the member counts and rejoin the household, so
                // they are exported and imported with everyone else.
                if (sTravelData.mEarlyDepartures != null)
                {
                    sTravelData.mEarlyDepartureIds = new List<ulong>(sTravelData.mEarlyDepartures.Count);

                    foreach (Sim sim in sTravelData.mEarlyDepartures)
                    {
                        sTravelData.mEarlyDepartureIds.Add(sim.SimDescription.SimDescriptionId);
                        currentHousehold.AddSim(sim);
                    }
                    sTravelData.mEarlyDepartures = null;
                }

                // A trip that somehow lost its real-estate manager takes the household's, then
                // property names are saved again for the return.
                if (sTravelData.mRealEstateManager == null)
                {
                    sTravelData.mRealEstateManager = currentHousehold.RealEstateManager;
                }
                sTravelData.mRealEstateManager.SavePropertyNamesForTravel();

                // The first sim stands for the household when checking ownership; tents it owns
                // end up in that sim's inventory, either moved from another inventory or picked up
                // from the lot.
                if (ReturningFromWorld == WorldType.AdventureWorld)
                {
                    Sim vacSim = null;
                    if (currentHousehold.Sims.Count > 0)
                    {
                        vacSim = currentHousehold.Sims[0];
                    }
                    if (vacSim != null)
                    {
                        // If the current vacation world home was a tent, then make sure it goes into the vacationing Sims inventory here...
                        foreach (IBed bed in Sims3.Gameplay.Queries.GetObjects<IBed>())
                        {
                            if (bed.IsTentOwnedByHousehold(vacSim.Household))
                            {
                                if (bed.InInventory)
                                {
                                    if (vacSim.Inventory.Contains(bed) == false)
                                    {
                                        vacSim.Inventory.TryToMove(bed);
                                    }
                                }
                                else
                                {
                                    vacSim.Inventory.TryToAdd(bed);
                                }
                            }
                        }
                    }
                }

                // Returning from the university world moves the household out of its lot there and
                // stops roommate intake.
                if (ReturningFromWorld == WorldType.University)
                {
                    Lot lot = LotManager.GetLot(currentHousehold.LotId);
                    if (lot != null)
                    {
                        lot.MoveOut(currentHousehold);
                    }
                    
                    Household.RoommateManager.StopAcceptingRoommates(true);
                }

                // SwitchWorlds reads EndVacation to run the return path instead of the departure
                // one.
                sIsChangingWorlds = true;
                sTravelData.mState = TravelData.TravelState.EndVacation;

                OneShotFunctionTask task = new OneShotFunctionTask(SwitchWorlds);
                Simulator.AddObject(task);
            }
            finally
            {
                Visa.TravelUtil.PlayerMadeTravelRequest = false;
            }
        }

        private static void GiveWeddingGiftsIfOwed()
        {
            if ((sTravelData != null) && (sTravelData.mSimsToOwedWeddingGifts != null))
            {
                foreach (KeyValuePair<ulong, int> simAndGifts in sTravelData.mSimsToOwedWeddingGifts)
                {
                    SimDescription sim = SimDescription.Find(simAndGifts.Key);
                    if (sim == null)
                    {
                        continue;
                    }

                    Sim instSim = sim.CreatedSim;
                    if (instSim == null)
                    {
                        continue;
                    }

                    // The just-married buff is added only to hold the gift creation and is removed
                    // again when the sim did not already have it.
                    bool reinstateJustMarriedTempBuff = false;

                    // fake it to make it
                    if (!instSim.BuffManager.HasElement(BuffNames.JustMarried))
                    {
                        instSim.BuffManager.AddElement(BuffNames.JustMarried, Origin.FromSocialization);
                        reinstateJustMarriedTempBuff = true;
                    }

                    BuffJustMarried.BuffInstanceJustMarried justMarriedElement = instSim.BuffManager.GetElement(BuffNames.JustMarried) as BuffJustMarried.BuffInstanceJustMarried;

                    if (justMarriedElement != null)
                    {
                        justMarriedElement.CreateGiftsMissedDuringVacation(simAndGifts.Value);

                        if (reinstateJustMarriedTempBuff)
                        {
                            instSim.BuffManager.RemoveElement(BuffNames.JustMarried);
                        }
                    }
                }

                sTravelData.mSimsToOwedWeddingGifts = null;
            }
        }

        public static void StopVideoRecordingIfNecessary()
        {
            // Stops only an active recording.
            if (Sims3.SimIFace.VideoRecording.VideoRecorder.Status == Sims3.SimIFace.VideoRecording.Status.Recording)
            {
                Sims3.SimIFace.VideoRecording.VideoRecorder.Stop();
            }
        }

        public static void StopSnappingPicturesIfNeccessary()
        {
            if (ScreenGrabController.InProgress)
            {
                ScreenGrabController.Cancel();
            }
        }

        private static void EnsureNoModalDialogsUp()
        {
            // The hook catches OK/Cancel dialogs on the top window while waiting; the loop then
            // sleeps until no modal window or screen grab remains, and the hook is removed
            // afterwards.
            WindowBase wb = UIManager.GetUITopWindow();
            uint hook = wb.AddModalTriggerHook("OKCancelDialog", TriggerActivationMode.OnEntry, 16);

            Simulator.Sleep(0);
            while (UIManager.GetModalWindow() != null || ScreenGrabController.InProgress)
            {
                Simulator.Sleep(0);
            }
            wb.RemoveTriggerHook(hook);
        }

        public static void StartLoadingScreen(bool isReturningHome)
        {
            try
            {
                // Marked as not loading the main menu before anything else so the travel
                // transition is not treated as one.
                PersistStatic.MainMenuLoading = false;
                EnsureNoModalDialogsUp();

                GameUtils.EnableSceneDraw(false);

                // Only a trip with a destination gets the travelling screen; otherwise just scene
                // drawing is turned off.
                if (DestinationTravelWorld != (WorldName) (-1))
                {
                    string toPlaceName = Sims3.Gameplay.UI.Responder.Instance.HudModel.LocationName(DestinationTravelWorld, true);
                    // On the way home the screen is labelled with the stored home world name
                    // instead of the localized destination name.
                    if (isReturningHome)
                    {
                        toPlaceName = sTravelData.mHomeWorld;
                    }

                    // The first-visit flag needs the cause-effect service to exist and report zero
                    // trips to the future.
                    bool isFirstTimeTravellingToFutureWorld = DestinationTravelWorld == WorldName.FutureWorld &&
                                                              (CauseEffectService.GetInstance() != null &&
                                                               CauseEffectService.GetInstance().GetTimesTraveledToFuture() == 0);
                    LoadingScreenController.LoadTravellingLoadingScreen(toPlaceName, DestinationTravelWorld, isReturningHome, isFirstTimeTravellingToFutureWorld);
                }

                Simulator.Sleep(0);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shared by departure and return: captures traveller relationships, buffs, opportunities
        /// and phone settings, then saves and picks the next load file for the current direction.
        /// Whatever happens inside, it ends by clearing sOldActiveHousehold and queuing
        /// TravelDeparture, unless the destination is unknown on departure.
        /// </summary>
        private static void SwitchWorlds()
        {
            try
            {
                // ReturnFromVacationWorld has already shown the screen; a departure shows it here.
                if (!LoadingScreenController.IsLayoutLoaded())
                {
                    StartLoadingScreen(false);
                }
                
                Household sStoredHouseholdForCapturingBackround = null;
                SimDescription[] sims = null;

                int numSims = sTravelData.mTravelerIds.Count;
                sims = new SimDescription[numSims];
                sStoredHouseholdForCapturingBackround = Household.ActiveHousehold ?? sOldActiveHousehold;
                // Entries stay null for traveller ids the household no longer has; later loops
                // skip those.
                for (int i = 0; (i < numSims); i++)
                {
                    sims[i] = sStoredHouseholdForCapturingBackround.FindMember(sTravelData.mTravelerIds[i]);
                }

                // capture relationships between all travelling sims
                if (numSims > 1)
                {
                    sTravelData.mTravelingRelationships = new List<TravelRelationship>();
                    for (int i = 0; i < numSims; i++)
                    {
                        TravelRelationship travelRel;
                        travelRel.simXId = sTravelData.mTravelerIds[i];
                        travelRel.simyIds = new List<ulong>();
                        travelRel.rels = new List<Relationship>();

                        for (int j = 0; j < numSims; j++)
                        {
                            if (j == i)
                            {
                                continue;
                            }

                            if ((sims[i] == null) || (sims[j] == null))
                            {
                                continue;
                            }

                            Relationship rel = Relationship.Get(sims[i], sims[j], false);
                            if (rel != null)
                            {
                                travelRel.simyIds.Add(sTravelData.mTravelerIds[j]);
                                travelRel.rels.Add(rel);
                            }
                        }
                        sTravelData.mTravelingRelationships.Add(travelRel);
                    }
                }

                CameraController.DisableObjectFollow();

                // Store steps only reach sims IsIdTravelling accepts, which holds because
                // sIsChangingWorlds is set on both departure and return.
                StoreHouseholdBuffsForTravel(sStoredHouseholdForCapturingBackround);
                StoreOpportunitiesForTravel(sStoredHouseholdForCapturingBackround);
                
                StashHousehold(sTravelData.mStache, sStoredHouseholdForCapturingBackround);

                // Departure only: pet urnstones are left at home, the routing cache is set up,
                // travellers are reset and the home game is saved before the destination file is
                // chosen.
                if (sTravelData.mState == TravelData.TravelState.StartVacation)
                {
                    LeavePetUrnstonesAtHome(sStoredHouseholdForCapturingBackround);

                    // Setup the pathfinding cache to reduce time on backgrounding sims...
                    sIsPointSafelyRoutable = new Sim.IsPointSafelyRoutable(Household.ActiveHousehold.LotHome, sims[0].CreatedSim);
                    sIsPointSafelyRoutable.SetLimit(5);
                    Sim.sIsPointSafelyRoutable = sIsPointSafelyRoutable;

                    // The cache is cleared again when the trip's arrival fix-up raises
                    // TravelComplete.
                    TravelComplete += new TravelCallback(ClearRoutablePointCache);

                    // Each traveller still in the world is reset before the save.
                    for (int i = 0; i < sims.Length; i++)
                    {
                        if (sims[i] != null)
                        {
                            Sim displaceSim = sims[i].CreatedSim;
                            if (displaceSim != null)
                            {
                                displaceSim.SetObjectToReset();
                            }
                        }
                    }

                    Simulator.Sleep(0);

                    // -------Finally, write out the data and affect the transition----- //
                    LoadSaveManager.eLoadSaveErrorCode miniLoadResult =
                        (LoadSaveManager.eLoadSaveErrorCode)LoadSaveManager.SaveTravel();

                    // The save name is kept before SetupLoadFileName overwrites sLoadFileName with
                    // the destination file.
                    sTravelData.mSaveName = sLoadFileName;

                    // An unmapped destination abandons the trip: the record is dropped and no
                    // longer changing worlds, and the task returns without queuing
                    // TravelDeparture.
                    if (!SetupLoadFileName(true))
                    {
                        PersistStatic.MainMenuLoading = true;
                        sTravelData = null;
                        sIsChangingWorlds = false;
                        return;
                    }

                    // Save metadata for the destination file is written with the active
                    // household's details when there is one; otherwise an empty entry is created
                    // below if none exists yet.
                    Household travelHousehold = Household.ActiveHousehold;
                    if (travelHousehold != null)
                    {
                        string selectedWorld = HomeworldMetadataName;
                        Sims3.UI.UIManager.SetSaveGameMetadata(sLoadFileName, travelHousehold.Name, travelHousehold.BioText, selectedWorld, travelHousehold.HouseholdId, travelHousehold.LotId, true);
                    }
                    
                    string otherWorldName = "";
                    Sims3.UI.UIImage tempImage = new Sims3.UI.UIImage(0);
                    if (Sims3.UI.UIManager.GetSaveGameMetadata(sLoadFileName, ref otherWorldName, ref tempImage, ref tempImage) == false)
                    {
                        Sims3.UI.UIManager.SetSaveGameMetadata(sLoadFileName, "", "", "", 0, 0, true);
                    }
                    
                }

                // Both directions export mini descriptions and the travelling household for the
                // next world to import.
                MiniSimDescription.AddMiniSims();
                Bin.ExportHouseholdForTravel(sStoredHouseholdForCapturingBackround);

                // Return only: the household goes back to its previous traveller household, sims
                // away from home lots are sent home, the vacation world is saved and the home save
                // becomes the load file.
                if (sTravelData.mState == TravelData.TravelState.EndVacation)
                {
                    sStoredHouseholdForCapturingBackround.MoveToPreviousTravelerHousehold();

                    foreach ( SimDescription demoSim in Household.AllSimsLivingInWorld())
                    {
                        if (demoSim.CreatedSim == null)
                        { 
                            continue; 
                        }

                        if (demoSim.CreatedSim.LotHome != demoSim.CreatedSim.LotCurrent)
                        { 
                            demoSim.CreatedSim.SetToResetAndSendHome();
                        }
                    }

                    Simulator.Sleep(0);

                    LoadSaveManager.eLoadSaveErrorCode miniLoadResult =
                        (LoadSaveManager.eLoadSaveErrorCode)LoadSaveManager.SaveTravel();

                    // The same placeholder EditWorld uses when the save name is really a world
                    // file name.
                    if (sTravelData.mSaveName.Contains(".world"))
                    {
                        sTravelData.mSaveName = "NotSet.sims3";
                    }

                    // Example: a save name of MyGame:Town with home world Home_0x1a gives
                    // MyGame:Home_0x1a.
                    SetLoadFileName(sTravelData.mHomeWorld, true);
                }
            }
            catch (Exception)
            {
            }
            // Reached after swallowed exceptions too, so the state change is requested even when a
            // step above failed.
            sOldActiveHousehold = null;
            GameStates.GotoState(GameState.TravelDeparture);
        }



        /// <summary>
        /// Packs furniture if asked, exports the household to the bin and records the export id,
        /// then queues MoveOtherWorld; failures are swallowed and the state is requested anyway.
        /// </summary>
        private static void MoveToWorld()
        {
            try
            {
                PersistStatic.MainMenuLoading = false;
                EnsureNoModalDialogsUp();
                GameUtils.EnableSceneDraw(false);

                WorldFileMetadata move = new WorldFileMetadata();
                move.mWorldFile = sMovingWorldData.mDestWorld;

                // The destination world's details fill the metadata used by the new-game loading
                // screen.
                Sims3.UI.Responder.Instance.MainMenuModel.GetWorldFileDetails(ref move);
                LoadingScreenController.LoadNewGameLoadingScreen(move);
                Simulator.Sleep(0);

                CameraController.DisableObjectFollow();

                bool packFurniture = sMovingWorldData.mFurniturePacked;

                Lot currentLot = sMovingWorldData.mTravelHouse.LotHome;
                Dictionary<ObjectGuid, ObjectGuid> guidChainMapping = null;
                // Furniture is packed only when requested and the household has a home lot.
                if (packFurniture && currentLot != null)
                {
                    GameplayMovingModel.PackFurniture(currentLot, sMovingWorldData.mTravelHouse, ref guidChainMapping);
                }

                string exportedHousehold = Bin.Singleton.ExportHousehold(
                    sMovingWorldData.mTravelHouse, false, packFurniture);

                // A failed export leaves binExportId at its default, so MovingBinID reads 0.
                if (exportedHousehold != null)
                {
                    ulong exportId = BinModel.Singleton.AddToExportBin(exportedHousehold);
                    sMovingWorldData.binExportId = exportId;
                }
            } 
            catch (Exception)
            {
            }
            sOldActiveHousehold = null;
            GotoState(GameState.MoveOtherWorld);
        }

        #endregion

        #region Support Routines

        /// <summary>
        /// The routing cache built for a departure, kept so ClearRoutablePointCache can tell
        /// whether the global one is still ours.
        /// </summary>
        private static Sim.IsPointSafelyRoutable sIsPointSafelyRoutable;
        private static void ClearRoutablePointCache()
        {
            // The global is cleared only when it still points at this cache, so a cache set by
            // other code survives.
            if (Sim.sIsPointSafelyRoutable == sIsPointSafelyRoutable)
            {
                Sim.sIsPointSafelyRoutable = null;
            }
            sIsPointSafelyRoutable = null;
        }

        /// <summary>
        /// Runs a town-edit switch: early departures with queued interactions are reset, a loading
        /// screen is chosen, the world is saved and the load file is set by edit state before
        /// EditOtherWorld is queued. An unmapped edit destination drops the edit record and returns
        /// without a state change.
        /// </summary>
        private static void EditOtherTownSwitchWorlds()
        {
            try
            {
                PersistStatic.MainMenuLoading = false;

                WorldName destWorld = DestinationEditWorld;

                // A return to live mode goes back to the world the edit chain started from.
                if (sEditOtherWorldData.mState == EditOtherWorldData.EditOtherWorldState.ReturnToLiveMode)
                {
                    destWorld = sEditOtherWorldData.mOrigWorld;
                }

                if (sTravelData != null && sTravelData.mEarlyDepartures != null)
                {
                    List<Sim> sims = new List<Sim>();
                    int i = 0;
                    // The index advances only when the current sim stays, because removing one
                    // shifts the next into its slot. For example with A busy and B idle: A is
                    // removed at 0, then B is checked at 0 and kept.
                    while (sTravelData.mEarlyDepartures.Count > i)
                    {
                        Sim sim = sTravelData.mEarlyDepartures[i];
                        if (sim.InteractionQueue != null && sim.InteractionQueue.Count > 0)
                        {
                            sTravelData.mEarlyDepartures.Remove(sim);
                            sims.Add(sim);
                            sim.SetObjectToReset();
                        }
                        else
                        {
                            i++;
                        }
                    }

                    // One tick lets the resets apply before the busy sims are put back in the list
                    // and taken out of the world.
                    Simulator.Sleep(0);

                    foreach (Sim sim in sims)
                    {
                        sTravelData.mEarlyDepartures.Add(sim);
                        sim.RemoveFromWorld();
                    }
                }


                EnsureNoModalDialogsUp();
                GameUtils.EnableSceneDraw(false);
                // The listed vacation destinations get their localized name and the current return
                // flag; every other destination gets a blank name and is treated as returning
                // home.
                switch (destWorld)
                {
                    case WorldName.ShangriLa:
                    case WorldName.BelladonnaCove:
                    case WorldName.Angkor:
                    case WorldName.UniversityCity:
                    case WorldName.FutureWorld:
                        {
                            string planetName = Sims3.Gameplay.UI.Responder.Instance.HudModel.LocationName(destWorld, true);
                            LoadingScreenController.LoadTravellingLoadingScreen(planetName, destWorld, TravellingHome, false);
                        }
                        break;
                    default:
                        LoadingScreenController.LoadTravellingLoadingScreen("", destWorld, true, false);
                        break;
                }

                Simulator.Sleep(0);
                CameraController.DisableObjectFollow();
                MiniSimDescription.AddMiniSims();

                // -------Finally, write out the data and affect the transition----- //

                LoadSaveManager.eLoadSaveErrorCode miniLoadResult =
                    (LoadSaveManager.eLoadSaveErrorCode)LoadSaveManager.SaveTravel();

                // Caregiver routing monitors of the trip household are cleared when a trip is in
                // progress.
                if (sTravelData != null && sTravelData.mTravelHouse != null)
                {
                    sTravelData.mTravelHouse.ClearCaregiverRoutingMonitors();
                }

                // Another world gets its mapped save or world file; a home-world edit or a return
                // loads the home or starting world name joined to the edit's save name.
                if (sEditOtherWorldData.mState == EditOtherWorldData.EditOtherWorldState.EditOtherWorld)
                {
                    if (!SetupLoadFileName(false))
                    {
                        PersistStatic.MainMenuLoading = true;
                        sEditOtherWorldData = null;
                        return;
                    }
                }
                else
                {
                    string hack;
                    if (sEditOtherWorldData.mState == EditOtherWorldData.EditOtherWorldState.EditHomeWorld)
                    {
                        hack = sEditOtherWorldData.mHomeWorldName;
                    }
                    else
                    {
                        hack = sEditOtherWorldData.mWorldIStartedEditingInName;
                    }

                    SetLoadFileName(hack, false);
                }
     
                string otherWorldName = "";
                Sims3.UI.UIImage tempImage = new Sims3.UI.UIImage(0);
                // Creates save metadata for the chosen file only when none exists, from the active
                // household when there is one.
                if (Sims3.UI.UIManager.GetSaveGameMetadata(sLoadFileName, ref otherWorldName,ref tempImage, ref tempImage ) == false )
                {
                    Household travelHousehold = Household.ActiveHousehold;
                    if (travelHousehold != null)
                    {
                        string selectedWorld = HomeworldMetadataName;
                        Sims3.UI.UIManager.SetSaveGameMetadata(sLoadFileName, travelHousehold.Name, travelHousehold.BioText, selectedWorld, travelHousehold.HouseholdId, travelHousehold.LotId, true);
                    }
                    else
                    {
                        Sims3.UI.UIManager.SetSaveGameMetadata(sLoadFileName, "", "", "", 0, 0, true);
                    }
                }
            }
            catch (Exception)
            {
            }

            GotoState(GameState.EditOtherWorld);
        }

        private static void StoreHouseholdBuffsForTravel(Household household)
        {
            // Only travellers get their buffs stored; sims staying behind keep theirs.
            foreach (Sim sim in household.AllActors)
            {
                if (IsIdTravelling(sim.SimDescription.SimDescriptionId))
                {
                    sim.BuffManager.StoreBuffsForTravel(sim.SimDescription);
                }
            }
        }

        private static void StoreOpportunitiesForTravel(Household household)
        {
            foreach (Sim sim in household.AllActors)
            {
                if ((sim.OpportunityManager != null) && (IsIdTravelling(sim.SimDescription.SimDescriptionId)))
                {
                    sim.OpportunityManager.StoreOpportunitiesForTravel();
                }
            }
        }

        private static void StashHousehold(StacheManager stache, Household household)
        {
            // Phone settings are stored per traveller under keys prefixed by the sim id; for
            // example sim 123 gets 123PhoneSkin, 123BrokenState and 123RingTone. Each key is typed
            // by the value it holds.
            if (stache == null || household == null) { return; }

            foreach (Sim sim in household.AllActors)
            {
                if (IsIdTravelling(sim.SimDescription.SimDescriptionId))
                { 
                    string prefix = sim.SimDescription.SimDescriptionId.ToString();
                    IPhone GP = sim.Inventory.Find<IPhone>();

                    // Smart phones store skin and broken state; cell phones store the ringtone, so
                    // one phone can contribute all three.
                    IPhoneSmart nature = GP as IPhoneSmart;
                    if (nature != null)
                    {
                        ulong key;
                        key = StacheManager.CreateKey<PhoneSkins>(prefix + "PhoneSkin");
                        stache.SetItem(key, nature.GetPhoneSkin());

                        key = StacheManager.CreateKey<bool>(prefix + "BrokenState");
                        stache.SetItem(key, nature.IsBroken);
                    }

                    IPhoneCell cell = GP as IPhoneCell;
                    if (cell != null)
                    {
                        ulong key = StacheManager.CreateKey<uint>(prefix + "RingTone");
                        stache.SetItem(key, cell.GetRingtone());
                    }
                }
            }
        }

        private static void UnstashHousehold(StacheManager stache, Household household)
        {
            // Mirror of StashHousehold: only keys present in the stash are applied, so a phone
            // with no stored value keeps its current one.
            if (stache == null || household == null) { return; }

            foreach (Sim sim in household.AllActors)
            {
                if (IsIdTravelling(sim.SimDescription.SimDescriptionId))
                {
                    string prefix = sim.SimDescription.SimDescriptionId.ToString();
                    IPhone GP = sim.Inventory.Find<IPhone>();

                    IPhoneSmart nature = GP as IPhoneSmart;
                    if (nature != null)
                    {
                        ulong key;
                        key = StacheManager.CreateKey<PhoneSkins>(prefix + "PhoneSkin");

                        if (stache.HasItem(key))
                        {
                            PhoneSkins skin = (PhoneSkins)stache.GetItem(key);
                            nature.SetPhoneSkin(skin);
                        }

                        key = StacheManager.CreateKey<bool>(prefix + "BrokenState");
                        if (stache.HasItem(key))
                        {
                            bool broken = (bool)stache.GetItem(key);
                            nature.IsBroken = broken;
                        }
                    }

                    IPhoneCell cell = GP as IPhoneCell;
                    if (cell != null)
                    {
                        ulong key = StacheManager.CreateKey<uint>(prefix + "RingTone");
                        if (stache.HasItem(key))
                        {
                            uint ring = (uint)stache.GetItem(key);
                            // The ringtone is restored without playing it.
                            cell.SetRingtoneWithoutAudio(ring);
                        }
                    }
                }
            }
        }

        public static void CopyPhotosToInventory()
        {
            // Only when that product is installed, photos on each present household member's smart
            // phone move into the sim's own inventory.
            if (GameUtils.IsInstalled(ProductVersion.EP6))
            {
                foreach (SimDescription sim in TravelHousehold.AllSimDescriptions)
                {
                    Sim instantiatedSim = sim.CreatedSim;
                    if (instantiatedSim != null)
                    {
                        IPhoneSmart phone = instantiatedSim.Inventory.Find<IPhoneSmart>();
                        if (phone != null)
                        {
                            List<IPhotograph> photos = phone.Inventory.FindAll<IPhotograph>(false);
                            foreach (IPhotograph photo in photos)
                            {
                                instantiatedSim.Inventory.TryToMove(photo);
                            }
                        }
                    }
                }
            }
        }

        private static void LeavePetUrnstonesAtHome(Household household)
        {
            // Only when that product is installed: pet urnstones carried by human members or kept
            // in the shared family inventory are placed near the mailbox, or near the lot origin
            // when there is none.
            if (GameUtils.IsInstalled(ProductVersion.EP9))
            {
                Lot lot = household.LotHome;
                Mailbox mailbox = lot.FindMailbox();
                Vector3 pos, fwd;

                if (mailbox != null)
                {
                    pos = mailbox.Position;
                    fwd = mailbox.ForwardVector;
                }
                else
                {
                    pos = lot.Position;
                    fwd = lot.ForwardVector;
                }

                foreach (SimDescription sim in household.AllSimDescriptions)
                {
                    Sim instantiatedSim = sim.CreatedSim;
                    if ((instantiatedSim == null) || (instantiatedSim.IsHuman == false))
                        continue;

                    Inventory simInventory = instantiatedSim.Inventory;
                    List<Urnstone> SimUrns = simInventory.FindAll<Urnstone>(false);

                    foreach (Urnstone urn in SimUrns)
                    {
                        // pos and fwd are passed by ref, so each placed urn's spot becomes the
                        // search start for the next one.
                        PlaceUrnstoneAtHome(urn, simInventory, "Couldn't place urnstone from sim's inventory on lot", ref pos, ref fwd);
                    }
                }

                Inventory inventory = (household.SharedFamilyInventory != null) ? household.SharedFamilyInventory.Inventory : null;
                if ((inventory != null) && (!inventory.IsEmpty))
                {
                    List<Urnstone> familyUrns = inventory.FindAll<Urnstone>(false);
                    foreach (Urnstone urn in familyUrns)
                    {
                        PlaceUrnstoneAtHome(urn, inventory, "Couldn't place urnstone from shared family inventory on lot", ref pos, ref fwd);
                    }
                }
            }
        }

        private static void PlaceUrnstoneAtHome(Urnstone urn, Inventory inventory, string failMessage, ref Vector3 pos, ref Vector3 fwd)
        {
            // Only urns holding a pet are placed; other urns stay where they are.
            if (urn.DeadSimsDescription != null && urn.DeadSimsDescription.IsPet)
            {
                inventory.RemoveByForce(urn);
                // If no spot is found the urn is put back into the inventory.
                if (GlobalFunctions.FindGoodLocationNearby(urn, ref pos, ref fwd))
                {
                    urn.SetPosition(pos);
                    urn.SetForward(fwd);
                    urn.AddToWorld();
                }
                else
                {
                    inventory.TryToAdd(urn);
                }
            }
        }

        private static bool SetupLoadFileName(bool useTravelData)
        {
            // The destination comes from the trip or the edit record; two destinations that share
            // files map to the same pair. Returns false, leaving sLoadFileName unchanged, when the
            // destination has no mapping.
            WorldName toWorldName = useTravelData ? sTravelData.mDestWorld : sEditOtherWorldData.mDestWorld;
            switch (toWorldName)
            {
                case WorldName.China:
                case WorldName.ShangriLa:
                    GetLoadFileName(kChinaWorldName, kChinaSaveName, useTravelData);
                    break;
                case WorldName.Egypt:
                case WorldName.Angkor:
                    GetLoadFileName(kEgyptWorldName, kEgyptSaveName, useTravelData);
                    break;
                case WorldName.France:
                case WorldName.BelladonnaCove:
                    GetLoadFileName(kFranceWorldName, kFranceSaveName, useTravelData);
                    break;
                case WorldName.University:
                case WorldName.UniversityCity:
                    GetLoadFileName(kUniversityWorldName, kUniversitySaveName, useTravelData);
                    break;
                case WorldName.FutureWorld:

                    // A pending reset loads the bare future world file and consumes the request;
                    // otherwise the future save is tried like the other destinations.
                    if (ShouldResetTheFuture)
                    {
                        sLoadFileName = kFutureWorldName;
                        ShouldResetTheFuture = false;
                    }
                    else
                    {
                        GetLoadFileName(kFutureWorldName, kFutureSaveName, useTravelData);
                    }
                    break;
                default:
                    return false;
            }
            return true;
        }

        private static void GetLoadFileName(string worldName, string saveName, bool useTravelData)
        {
            // Tries the save-name form first and falls back to the bare world file when that save
            // is not valid.
            SetLoadFileName(saveName, useTravelData);
            if (GameUtils.IsValidSavegame(sLoadFileName) == false)
            {
                sLoadFileName = worldName;
            }
        }

        private static void SetLoadFileName(string worldName, bool useTravelData)
        {
            // Keeps the part of the trip or edit save name before the first colon and appends the
            // given name. For example MyGame:Old with Bar gives MyGame:Bar, and MyGame with no
            // colon gives MyGame:Bar.
            string sourceName = useTravelData ? sTravelData.mSaveName : sEditOtherWorldData.mSaveName;
            int index = sourceName.IndexOf(':');
            if (index != -1)
            {
                sLoadFileName = sourceName.Substring(0, index) + ":" + worldName;
            }
            else
            {
                sLoadFileName = sourceName + ":" + worldName;
            }
        }

        /// <summary>
        /// Imports the household exported by SwitchWorlds into the world just loaded and merges it
        /// into local descriptions, by trip state. On departure, stay-behinds are counted and
        /// discarded while travellers are imported; on return, each traveller merges into its home
        /// description, late fixes are queued for PostTravelingFixUp and the import household is
        /// destroyed. Any exception is swallowed.
        /// </summary>
        public static void ImportTravellingHousehold()
        {
            try
            {
                Sims3.Gameplay.CAS.Household.IsTravelImport = true;
                // Every traveller starts out counted as dead; the return branch removes each one
                // it imports, so ids left over are travellers who did not come back alive.
                sTravelData.mDeadSims = new List<ulong>(sTravelData.mTravelerIds);
                HouseholdContents hc;
                // The travel-import flag is lowered in the finally block so a failed import does
                // not leave it set.
                try
                {
                    hc = Bin.ImportHouseholdForTravel();
                }
                finally
                {
                    Sims3.Gameplay.CAS.Household.IsTravelImport = false;
                }
                
                Household importedHousehold = hc.Household;

                // Mini-sims merged into households are removed from travel households and their data is stored
                // in the active household, so mark them as instantiated here.
                foreach (SimDescription desc in importedHousehold.AllSimDescriptions)
                {
                    MiniSimDescription miniSimDesc = MiniSimDescription.Find(desc.SimDescriptionId);
                    if (miniSimDesc != null)
                    {
                        miniSimDesc.Instantiated = true;
                    }
                }

                // Only loaded saves have existing descriptions to reconcile; a fresh world has
                // none.
                if (IsNewGame == false)
                {
                    List<SimDescription> sims_NeedingHomeWorldReset = new List<SimDescription>();

                    WorldName curWorld = GameUtils.GetCurrentWorld();
                    foreach (SimDescription desc in Household.EverySimDescription())
                    {
                        MiniSimDescription miniSimDesc = MiniSimDescription.Find(desc.SimDescriptionId);
                        if (miniSimDesc != null)
                        {
                            // On departure, local sims whose home world now differs from their
                            // mini record and who belong to this world are moved out of their
                            // household after this loop.
                            if ((sTravelData.mState == TravelData.TravelState.StartVacation) &&
                                (miniSimDesc.HomeWorld != desc.HomeWorld) && (desc.HomeWorld == curWorld))
                            {
                                sims_NeedingHomeWorldReset.Add(desc);
                            }

                            // Non-travellers with a mini record count as instantiated here;
                            // travellers are settled later.
                            if (!sTravelData.mTravelerIds.Contains(desc.SimDescriptionId))
                            {
                                miniSimDesc.Instantiated = true;
                            }
                        }
                    }

                    Urnstone[] urnArray = Sims3.Gameplay.Queries.GetObjects<Urnstone>();
                    foreach (Urnstone urnObject in urnArray)
                    {
                        urnObject.UpdateInstantiatedField();
                    }

                    // Each such sim is destroyed if present, with a tick after each, then moved
                    // into the previous traveller household as temporary.
                    foreach (SimDescription desc in sims_NeedingHomeWorldReset)
                    {
                        if (desc.CreatedSim != null)
                        {
                            desc.CreatedSim.Destroy();
                            Simulator.Sleep(0);
                        }

                        desc.Household.Remove(desc);
                        Sims3.Gameplay.CAS.Household.PreviousTravelerHousehold.AddTemporary(desc);
                    }
                }

                // Walks hc.Inventories in step with the imported descriptions: one slot per
                // description in import order, then one for the shared family inventory. Starting
                // at -1 makes the first increment land on slot 0.
                int inventoryIndex = -1;

                switch (sTravelData.mState)
                {
                    case TravelData.TravelState.StartVacation:
                        {
                            sTravelData.mTravelHouse = importedHousehold;

                            // Hide all members of the household that is not travelling...
                            List<SimDescription> toSort = new List<SimDescription>();
                            int i = 0;
                            // The index advances only when the description stays in the list;
                            // removing one shifts the next into slot i. inventoryIndex advances
                            // every pass, so it still matches import order.
                            while (i < importedHousehold.AllSimDescriptions.Count)
                            {
                                inventoryIndex++;
                                SimDescription simDescription = importedHousehold.AllSimDescriptions[i];

                                // Handle Sims who do not leave for vacation...
                                if (!IsIdTravelling(simDescription.SimDescriptionId))
                                {
                                    // A human stay-behind counts 1, plus 1 when pregnant; pets go
                                    // to their own counter the same way. For example a pregnant
                                    // pet adds 2 to the pet counter.
                                    if (simDescription.IsHuman == true)
                                    {
                                        sTravelData.mNumLeftBehindPlusPregnancy++;
                                        if (simDescription.Pregnancy != null)
                                        {
                                            sTravelData.mNumLeftBehindPlusPregnancy++;
                                        }
                                    }
                                    else
                                    {
                                        sTravelData.mNumPetsLeftBehindPlusPregnancy += 1;
                                        if (simDescription.Pregnancy != null)
                                        {
                                            sTravelData.mNumPetsLeftBehindPlusPregnancy++;
                                        }
                                    }

                                    importedHousehold.RemoveSimKeepHousehold(simDescription);
                                    simDescription.Dispose();
                                }
                                else
                                {
                                    ulong inventoryId = hc.Inventories[inventoryIndex];
                                    // When the traveller already exists locally in the previous
                                    // traveller household, that original takes the trip data, is
                                    // imported in its place and the imported copy is disposed.
                                    if (Household.PreviousTravelerHousehold != null)
                                    {
                                        SimDescription original = Household.PreviousTravelerHousehold.FindMember(simDescription.SimDescriptionId);
                                        if (original != null)
                                        {
                                            original.Fixup();

                                            original.MergeTravelInformation(simDescription);
                                            Bin.ImportSim(original, Vector3.OutOfWorld, inventoryId);

                                            // Reload persistent buffs from this travel session and
                                            // remerge them, finally always remove the sim that we copied from.
                                            original.CreatedSim.BuffManager.LoadBuffsFromTravel(simDescription);
                                            original.MergePregnancyInformation(simDescription);
                                            importedHousehold.RemoveSimKeepHousehold(simDescription);
                                            simDescription.DisposeTravelImportedSimDesc();

                                            toSort.Add(original);
                                            GhostSetup(original);
                                            // No increment here because the imported copy was just
                                            // removed from the list.
                                            continue;
                                        }
                                    }
                                    Bin.ImportSim(simDescription, Vector3.OutOfWorld, inventoryId);
                                    GhostSetup(simDescription);
                                    i++;
                                }
                            }
                            ++inventoryIndex; // skip inventory for the shared family inventory...
                            // After the sim loop inventoryIndex pointed at the last sim's slot;
                            // the increment above moves it to the shared family inventory slot.
                            Bin.ImportHouseholdInventories(hc, importedHousehold, (uint)inventoryIndex,false);

                            // Originals move from the previous traveller household into the
                            // imported one quietly and are told of the household change.
                            foreach (SimDescription simd in toSort)
                            {
                                Household.PreviousTravelerHousehold.RemoveSimKeepHousehold(simd);
                                importedHousehold.AddSilent(simd);
                                simd.OnHouseholdChanged(importedHousehold, false);
                            }

                            VacationArrival(importedHousehold);
                            // Members of the previous traveller household without a mini record
                            // are removed and disposed.
                            if (Household.PreviousTravelerHousehold != null)
                            {
                                List<SimDescription> NotInMinisimList = null;

                                List<SimDescription> allActiveSims = new List<SimDescription>(Household.PreviousTravelerHousehold.AllSimDescriptions);
                                foreach (SimDescription sim in allActiveSims)
                                {
                                    MiniSimDescription miniSimDescription = MiniSimDescription.Find(sim.SimDescriptionId);
                                    if (miniSimDescription == null)
                                    {
                                        if (NotInMinisimList == null) { NotInMinisimList = new List<SimDescription>(); }
                                        NotInMinisimList.Add(sim);
                                    }
                                }

                                if (NotInMinisimList != null)
                                {
                                    foreach (SimDescription simd in NotInMinisimList)
                                    {
                                        Household.PreviousTravelerHousehold.RemoveSimKeepHousehold(simd);
                                        simd.Dispose(false, false, false);
                                    }
                                }
                            }
                            break;
                        }
                    case TravelData.TravelState.EndVacation:
                        {
                            // tmpSim ends the loop holding the last imported sim's local
                            // description; its household is used for the funds step below.
                            SimDescription tmpSim = null;
                            List<SimDescription> sims_NeedingFixup = new List<SimDescription>();
                            List<SimDescription> sims_NeedingEarlyReturnHome = null;

                            foreach (SimDescription desc in importedHousehold.AllSimDescriptions)
                            {
                                sTravelData.mDeadSims.Remove(desc.SimDescriptionId);
                                
                                inventoryIndex++;
                                tmpSim = SimDescription.Find(desc.SimDescriptionId);
                                // A change of age, gender or species between the local and
                                // imported descriptions means the sim aged up while away.
                                bool aged = desc.AgeGenderSpecies != tmpSim.AgeGenderSpecies;

                                Sim inWorldSim = tmpSim.CreatedSim;
                                // A description with no sim in the world is instantiated out of
                                // the world and queued for the temporary-household move below.
                                if (inWorldSim == null)
                                {
                                    if (sTravelData.mSimDescriptionNeedPostFixUp == null)
                                    {
                                        sTravelData.mSimDescriptionNeedPostFixUp = new List<SimDescription>();
                                    }
                                    sTravelData.mSimDescriptionNeedPostFixUp.Add(tmpSim);
                                    tmpSim.Instantiate(Vector3.OutOfWorld);
                                    inWorldSim = tmpSim.CreatedSim;
                                }
                                else
                                {
                                    // An aged sim is destroyed and queued with its position,
                                    // inventory slot and selection so PostTravelingFixUp can
                                    // rebuild it; inWorldSim becomes null, so the import and buff
                                    // steps below are skipped for it.
                                    if (aged)
                                    {
                                        // Backgrounded aged up Sims are recreated from scratch, so the Sim desc data is combined
                                        // into the background sim and the one from the travel data is deleted...
                                        if (sTravelData.mSimDescriptionAgedUpFixUp == null)
                                        {
                                            sTravelData.mSimDescriptionAgedUpFixUp = new List<SimRefreshData>();
                                        }

                                        sTravelData.mSimDescriptionAgedUpFixUp.Add(
                                            new SimRefreshData(tmpSim, desc, hc.Inventories[inventoryIndex], 
                                                               inWorldSim.Position, (Sim.ActiveActor == inWorldSim)));

                                        inWorldSim.Destroy();
                                        inWorldSim = null;
                                        
                                        tmpSim.CreatedSim = null;
                                    }
                                    else if (inWorldSim.Household.IsTouristHousehold)
                                    {
                                        if (sTravelData.mSimDescriptionNeedPostFixUp == null)
                                        {
                                            sTravelData.mSimDescriptionNeedPostFixUp = new List<SimDescription>();
                                        }
                                        sTravelData.mSimDescriptionNeedPostFixUp.Add(tmpSim);
                                    }

                                    tmpSim.MergeTravelInformation(desc);

                                    // Reload persistent buffs from this travel session and remerge them....
                                    if (inWorldSim != null)
                                    {
                                        inWorldSim.BuffManager.LoadBuffsFromTravel(desc);
                                        // The days away were lived abroad: the sim's time at home runs from now, not from
                                        // when it left, else its first update takes them at once and times out these buffs.
                                        inWorldSim.Autonomy.mLastTime = 0f;
                                    }

                                    tmpSim.MergePregnancyInformation(desc);

                                    // Returning from an adventure world adds the went-to-location
                                    // buff naming the destination.
                                    if ((inWorldSim != null) && (ReturningFromWorld == WorldType.AdventureWorld))
                                    {
                                        inWorldSim.BuffManager.AddElement(BuffNames.WentToLocation, Origin.FromVisitingLocation);
                                        BuffWentToLocation.BuffInstanceWentToLocation wtlBuff = inWorldSim.BuffManager.GetElement(BuffNames.WentToLocation) as BuffWentToLocation.BuffInstanceWentToLocation;
                                        if (wtlBuff != null)
                                        {
                                            wtlBuff.SetVacationWorldName(sTravelData.mDestWorld);
                                        }
                                    }
                                }
                                
                                if (inWorldSim != null)
                                {
                                    ulong inventoryId = hc.Inventories[inventoryIndex];
                                    Bin.ImportSim(tmpSim, Vector3.OutOfWorld, inventoryId);
                                }

                                // Early departures go through the early-return branch of the
                                // return-home setup; everyone else through the normal fix-up.
                                if ((sTravelData.mEarlyDepartureIds != null) && sTravelData.mEarlyDepartureIds.Contains(tmpSim.SimDescriptionId))
                                {
                                    if (sims_NeedingEarlyReturnHome == null)
                                    {
                                        sims_NeedingEarlyReturnHome = new List<SimDescription>();
                                    }

                                    sims_NeedingEarlyReturnHome.Add(tmpSim);
                                }
                                else
                                {
                                    sims_NeedingFixup.Add(tmpSim);
                                }

                                // Returning from the university world records today's elapsed
                                // calendar day as the last time at university.
                                if (ReturningFromWorld == WorldType.University)
                                {
                                    if (tmpSim.CareerManager != null)
                                    {
                                        AcademicDegreeManager mana = tmpSim.CareerManager.DegreeManager;
                                        if (mana != null)
                                        {
                                            mana.LastTimeAtUniversity = SimClock.ElapsedCalendarDays();
                                        }
                                    }
                                }

                            }

                            Simulator.Sleep(0);

                            // drop in all sims 
                            importedHousehold.RealEstateManager = sTravelData.mRealEstateManager;
                            ReturnHomeBehaviorInHomeWorld.SetupReturnHomeBehavior(sims_NeedingFixup, sims_NeedingEarlyReturnHome);

                            // These descriptions leave their household and join the active one as
                            // temporary; PostTravelingFixUp turns them into full members.
                            if (sTravelData.mSimDescriptionNeedPostFixUp != null)
                            {
                                Household currentHousehold = Household.ActiveHousehold;
                                foreach (SimDescription simd in sTravelData.mSimDescriptionNeedPostFixUp)
                                {
                                    simd.Household.RemoveSimKeepHousehold(simd);
                                    currentHousehold.AddTemporary(simd);
                                }
                            }


                            // Points past the last sim's slot, at the shared family inventory.
                            inventoryIndex++;

                            if (tmpSim != null)
                            {
                                // Funds or items left in the home shared inventory are destroyed
                                // before the imported inventory is brought in, so nothing from
                                // before the trip stays in it.
                                Household hold = tmpSim.Household;

                                // Remove any uncollected funds from that world...
                                hold.SharedFamilyInventory.Inventory.DestroyItems();

                                Simulator.Sleep(0);

                                // Import the Funds that were collected first...
                                Bin.ImportHouseholdInventories(hc, hold, (uint) inventoryIndex, false );

                                // Household-level trip data merges into the local household.
                                tmpSim.Household.MergeTravelData(importedHousehold);
                            }

                            // Each pass disposes the first description; the loop expects each
                            // Dispose to take it out of the list.
                            while (importedHousehold.AllSimDescriptions.Count > 0)
                            {
                                importedHousehold.AllSimDescriptions[0].Dispose(false);
                            }
                            
                            importedHousehold.Destroy();

                            // The return import has used it; -1 restores the no-return value.
                            ReturningFromWorld = (WorldType)(-1);

                            break;
                        }
                }
               

                // After a return that added items, a persisted two-minute alarm on the active sim
                // shows the notice.
                if ((sTravelData.mState == TravelData.TravelState.EndVacation) && (sTravelData.mbItemsAddedToInventory))
                {
                    Sim actor = Sim.ActiveActor;
                    if (actor != null)
                    {
                        actor.AddAlarm(2.0f, TimeUnit.Minutes, new AlarmTimerCallback(actor.ShowItemsAddFromTravelTNS), 
                            "Display TNS of Added Items", AlarmType.AlwaysPersisted);
                    }
                }
                PersistStatic.MainMenuLoading = true;
                Tutorialette.ResetTutorialetteCoolDownTimer();

                if (TravelHousehold != null)
                {
                    // A small household thumbnail is regenerated for the travel household.
                    ThumbnailManager.GenerateHouseholdThumbnail(TravelHousehold.HouseholdId, TravelHousehold.HouseholdId,
                        ThumbnailSizeMask.Small);
                }
            }
            catch (Exception)
            {
            }
        }

        private static void GhostSetup(SimDescription desc)
        {
            // If the Sim that just traveled is dead then set the Sim up as a ghost here.
            if (desc.DeathStyle != SimDescription.DeathType.None)
            {
                Sim simSetAsGhost = desc.CreatedSim;
                Urnstone grave = Urnstone.FindGhostsGrave(simSetAsGhost);
                if (grave != null)
                {
                    grave.GhostSetup(simSetAsGhost, true);
                }
            }
        }

        public static void PostLoadEditTownFixup()
        {
            // After an edit-town load every local description and every dead sim with a grave but
            // no sim in the world count as instantiated in the mini records.
            foreach (SimDescription desc in Household.EverySimDescription())
            {
                MiniSimDescription miniSimDesc = MiniSimDescription.Find(desc.SimDescriptionId);
                if (miniSimDesc != null)
                {
                    miniSimDesc.Instantiated = true;
                }
            }
            Urnstone[] urnObjects = Sims3.Gameplay.Queries.GetObjects<Urnstone>();
            foreach (Urnstone urnObject in urnObjects)
            {
                if ((urnObject.DeadSimsDescription != null) && (urnObject.DeadSimsDescription.CreatedSim == null))
                {
                    MiniSimDescription miniDesc = MiniSimDescription.Find(urnObject.DeadSimsDescription.SimDescriptionId);
                    if (miniDesc != null)
                    {
                        miniDesc.Instantiated = true;
                    }
                }
            }
        }

        /// <summary>
        /// Runs after arrival in either direction: raises TravelComplete, merges background changes
        /// from mini records, unpacks children born while away and, on return, rebuilds aged sims,
        /// relationships, deaths and selection. Returns descriptions whose death state changed for
        /// the caller to clean up. The stash is always emptied; the trip record is dropped only
        /// after a return.
        /// </summary>
        public static List<SimDescription> PostTravelingFixUp()
        {
            List<SimDescription> ghostsToCleanup = new List<SimDescription>();
            try
            {
                if (TravelComplete != null)
                {
                    // Handlers, including ClearRoutablePointCache when it was added on departure,
                    // run before any merging.
                    TravelComplete();
                }

                // complete any relationships we began building while leaving this world....
                foreach (SimDescription desc in Household.EverySimDescription())
                {
                    MiniSimDescription miniSimDesc = MiniSimDescription.Find(desc.SimDescriptionId);
                    if (miniSimDesc != null)
                    {
                        // Travellers are skipped because their data came with the import; others
                        // take what their mini record gathered, and a changed death style marks
                        // them for ghost cleanup.
                        if (!sTravelData.mTravelerIds.Contains(desc.SimDescriptionId))
                        {
                            desc.MergeTravelInformation(miniSimDesc);

                            if (miniSimDesc.mDeathStyle != desc.DeathStyle)
                            {
                                ghostsToCleanup.Add(desc);
                            }
                        }
                    }
                }

                // Unpack children needing fix up into the household of their mother or of another household member...
                foreach (MiniSimDescription miniSimDesc in MiniSimDescription.GetChildrenNeedFixUp())
                {
                    // The mother is used unless she is missing or a traveller; then the first
                    // household member that still exists is used. Children with no home found stay
                    // packed.
                    SimDescription parentFound = SimDescription.Find(miniSimDesc.mMotherDescId);
                    if ((parentFound == null) || (sTravelData.mTravelerIds.Contains(miniSimDesc.mMotherDescId)))
                    {
                        if ((miniSimDesc.HouseholdMembers != null) && (miniSimDesc.HouseholdMembers.Count > 0))
                        {
                            foreach (ulong sdId in miniSimDesc.HouseholdMembers)
                            {
                                parentFound = SimDescription.Find(sdId);
                                if (parentFound != null)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    
                    if ((parentFound != null) && (parentFound.Household != null))
                    {
                        SimDescription child = miniSimDesc.UnpackSim();
                    
                        if (child != null)
                        {
                            parentFound.Household.Add(child);

                            miniSimDesc.Instantiated = true;

                            child.MergeTravelInformation(miniSimDesc);
                            if (miniSimDesc.mDeathStyle != child.DeathStyle)
                            {
                                ghostsToCleanup.Add(child);
                            }
                            else if ((child.CreatedSim == null) && (child.LotHome != null))
                            {
                                Sim sim = child.InstantiateOffScreen(child.LotHome);
                                Sim.MakeSimGoHome(sim, false);
                            }

                            miniSimDesc.mMotherDescId = 0;
                        }
                    }
                }

                if (sTravelData.mState == TravelData.TravelState.EndVacation)
                {
                    // Fix up SimDescriptions that were imported into a tourist household...
                    if (sTravelData.mSimDescriptionNeedPostFixUp != null)
                    {
                        // The temporary memberships set during import become full ones.
                        Household currentHousehold = Household.ActiveHousehold;
                        foreach (SimDescription simd in sTravelData.mSimDescriptionNeedPostFixUp)
                        {
                            currentHousehold.RemoveTemporary(simd);
                            currentHousehold.Add(simd);
                        }
                    }

                    if (sTravelData.mSimDescriptionAgedUpFixUp != null)
                    {
                        // Aged sims destroyed during import are created again at their saved
                        // position with their saved inventory, get their outfit and buffs back,
                        // and are reselected when they had been selected; the imported copy is
                        // then disposed.
                        foreach (SimRefreshData travelingSim in sTravelData.mSimDescriptionAgedUpFixUp)
                        {
                            Sim sim = travelingSim.mInWorldDesc.CreatedSim;
                            if (sim == null)
                            {
                                Bin.ImportSim(travelingSim.mInWorldDesc, travelingSim.mPosition, travelingSim.mInventoryId);

                                sim = travelingSim.mInWorldDesc.CreatedSim;
                                sim.SwitchToOutfitWithoutSpin(sim.CurrentOutfitCategory);

                                sim.BuffManager.LoadBuffsFromTravel(travelingSim.mImportedDesc);

                                if (travelingSim.mIsSelected)
                                {
                                    PlumbBob.SelectActor(sim);
                                }
                            }
                            travelingSim.mImportedDesc.DisposeTravelImportedSimDesc();
                        }

                        sTravelData.mSimDescriptionAgedUpFixUp.Clear();
                    }

                    // Non-travellers in the active household take background changes from mini
                    // records; every member with a mini record is marked instantiated.
                    foreach (SimDescription simDesc in Household.ActiveHousehold.AllSimDescriptions)
                    {
                        ulong id = simDesc.SimDescriptionId;
                        // copy all background relationships to sim Description in currently active household.
                        MiniSimDescription miniSimDesc = MiniSimDescription.Find(id);
                        if (miniSimDesc != null)
                        {
                            if (!sTravelData.mTravelerIds.Contains(id))
                            {
                                simDesc.MergeTravelInformation(miniSimDesc);
                            }
                            miniSimDesc.Instantiated = true;
                        }
                    }

                    if (sTravelData.mTravelingRelationships != null)
                    {
                        // Relationships captured between travellers before departure are copied
                        // back onto the home descriptions.
                        foreach (TravelRelationship travelRel in sTravelData.mTravelingRelationships)
                        {
                            SimDescription sim1 = Household.ActiveHousehold.FindMember(travelRel.simXId);
                            for (int i = 0; i < travelRel.simyIds.Count; i++)
                            {
                                SimDescription sim2 = Household.ActiveHousehold.FindMember(travelRel.simyIds[i]);
                                Relationship rel = Relationship.Get(sim1, sim2, true);
                                rel.CopyRelationship(travelRel.rels[i]);
                            }
                        }
                        sTravelData.mTravelingRelationships.Clear();
                        sTravelData.mTravelingRelationships = null;
                    }

                    // Add any combined mourning time here
                    float numDaysRemaining = 0.0f;
                    foreach (Sim sim in Household.ActiveHousehold.AllActors)
                    {
                        SimDescription simDesc = sim.SimDescription;
                        ulong id = simDesc.SimDescriptionId;
                        if (!sTravelData.mTravelerIds.Contains(id))
                            continue;
                        if (sTravelData.mDeadSims.Contains(id))
                            continue;

                        BuffInstance mourning = sim.BuffManager.GetElement(BuffNames.Mourning);
                        if ((mourning != null) && (mourning.TimeoutCount > numDaysRemaining))
                        {
                            numDaysRemaining = mourning.TimeoutCount;
                        }

                        BuffHeartBroken.BuffInstanceHeartBroken heartBroken =
                            sim.BuffManager.GetElement(BuffNames.HeartBroken) as BuffHeartBroken.BuffInstanceHeartBroken;

                        if ((heartBroken != null) && 
                            (heartBroken.BuffOrigin == Origin.FromWitnessingDeath) &&
                            (heartBroken.TimeoutCount > numDaysRemaining))
                        {
                            numDaysRemaining = heartBroken.TimeoutCount;
                        }

                        MiniSimDescription miniSimDescription = MiniSimDescription.Find(id);
                        if (miniSimDescription != null)
                        {
                            foreach (MiniRelationship miniRel in miniSimDescription.MiniRelationships)
                            {
                                SimDescription otherSimDesc = SimDescription.Find(miniRel.SimDescriptionId);
                                if (otherSimDesc != null)
                                {
                                    // Known partners get romance visibility merged; an unknown
                                    // romantic partner from another home world without a start
                                    // time gets the current time.
                                    Relationship rel = Relationship.GetUnsafely(simDesc, otherSimDesc);
                                    RomanceVisibilityState.MergeTravelInformationOnTravelBackHome(miniRel, rel);
                                }
                                else if ((miniRel.RomanceState != RomanceVisibilityStateType.None) && (miniRel.RomanceStartTime.Ticks == 0))
                                {
                                    // romantic partner from another home world without a start time...
                                    MiniSimDescription otherMiniSimDesc = MiniSimDescription.Find(miniRel.SimDescriptionId);
                                    if ((otherMiniSimDesc != null) && (otherMiniSimDesc.HomeWorld != miniSimDescription.HomeWorld))
                                    {
                                        miniRel.RomanceStartTime = SimClock.CurrentTime();
                                    }
                                }
                            }
                        }
                    }
                    
                    Household stateManagedHousehold = null;
                    // Each traveller still in the dead list is deselected if selected, removed
                    // from its household, and disposed when it has no grave.
                    foreach (ulong simId in sTravelData.mDeadSims) 
                    {
                        SimDescription sim = SimDescription.Find(simId);
                        if (sim != null)
                        {
                            MidlifeCrisisManager.OnSimDied(sim);
                            if ((sim.CreatedSim != null) && (Sim.ActiveActor == sim.CreatedSim))
                            {
                                stateManagedHousehold = Household.ActiveHousehold;
                                PlumbBob.ForceSelectActor(null);
                            }

                            // Death relationships are finalized when someone is grieving or when
                            // every traveller died.
                            if ((numDaysRemaining != 0) || (sTravelData.mTravelerIds.Count == sTravelData.mDeadSims.Count))
                            {
                                Urnstone.FinalizeSimDeathRelationships(sim, numDaysRemaining);
                            }

                            sim.Household.Remove(sim);
                            if (Urnstone.FindGhostsGrave(sim) == null)
                            {
                                sim.Dispose();
                            }
                        }
                    }

                    // The deselected household gets a random member to select next, or play flow
                    // when it has no actors.
                    if (stateManagedHousehold != null)
                    {
                        List<Sim> sims = stateManagedHousehold.AllActors;
                        if (sims.Count > 0)
                        {
                            sNextSimToSelect = RandomUtil.GetRandomObjectFromList<Sim>(sims);
                        }
                        else
                        {
                            sStartupState = InWorldState.SubState.PlayFlow;
                        }
                    }

                    Household curHousehold = Household.ActiveHousehold ?? stateManagedHousehold;
                    if (curHousehold != null)
                    {
                        // Phone settings come back from the stash, and each returning traveller
                        // still in the household gets the returned event; the dead ones get none.
                        UnstashHousehold(sTravelData.mStache, curHousehold);
                        foreach (ulong simId in sTravelData.mTravelerIds)
                        {
                            SimDescription toUpdate = curHousehold.FindMember(simId);
                            if ((toUpdate != null) || (sTravelData.mDeadSims != null && sTravelData.mDeadSims.Contains(simId)))
                            {
                                if ((toUpdate != null) && (toUpdate.CreatedSim != null))
                                {
                                    EventTracker.SendEvent(EventTypeId.kSimReturnedFromVacationWorld, toUpdate.CreatedSim);
                                }
                            }
                        }

                        // Abandoned children are checked only when the household still has actors.
                        if ( curHousehold.AllActors.Count > 0 )
                        { 
                            GrimReaperSituation.CheckForAbandonedChildren(curHousehold);
                        }

                        foreach (Sim actor in curHousehold.AllActors)
                        {
                            // skip roommates...
                            if (Household.RoommateManager.IsNPCRoommate(actor)) continue;
                            actor.OnBecameSelectable();
                        }
                    }

                    // --- deal with wedding gifts ---
                    GiveWeddingGiftsIfOwed();                    
                }            
            }
            catch (Exception)
            {
            }

            // The stash empties after both arrivals, so a later return stashes afresh.
            sTravelData.mStache.RemoveAllItems();
            
            if (sTravelData.mState == TravelData.TravelState.EndVacation)
            {
                sTravelData = null;
                sIsChangingWorlds = false;
            }
            return ghostsToCleanup;
        }

        /// <summary>
        /// Arrival-side household setup: visa visits are recorded for the current world, present
        /// sims become selectable, phone settings are restored, and the real-estate manager and
        /// vacation alarms are put back.
        /// </summary>
        private static void VacationArrival(Household travelHouse)
        {
            WorldName currentWorldName = GameUtils.GetCurrentWorld();
            foreach (SimDescription desc in travelHouse.AllSimDescriptions)
            {
                desc.VisaManager.UpdateWorldVisit(currentWorldName);
                Sim sim = desc.CreatedSim;
                if (sim != null)
                {
                    sim.OnBecameSelectable();
                }
            }

            UnstashHousehold(sTravelData.mStache, travelHouse);
            travelHouse.RealEstateManager = sTravelData.mRealEstateManager;
            travelHouse.SetupVacationAlarms();
        }

        public static void OnArrivalAtVacationWorld()
        {
            // Finishes arrival at the vacation world: restores traveller relationships, places
            // sims at their vacation home, runs future-world steps, resets game speed, sends
            // entered events and starts the trip clock. Any exception is swallowed.
            try
            {
                int numSims = sTravelData.mTravelHouse.AllSimDescriptions.Count;

                // Relationships are looked up by id here; an id missing from the household makes
                // the lookup throw and ends this method early.
                Dictionary<ulong, SimDescription> descriptions = new Dictionary<ulong, SimDescription>();
                for (int i = 0; i < numSims; i++)
                {
                    SimDescription sim = sTravelData.mTravelHouse.AllSimDescriptions[i];
                    descriptions.Add(sim.SimDescriptionId, sim);
                }

                if (sTravelData.mTravelingRelationships != null)
                {
                    foreach (TravelRelationship travelRel in sTravelData.mTravelingRelationships)
                    {
                        SimDescription sim1 = descriptions[travelRel.simXId];
                        for (int i = 0; i < travelRel.simyIds.Count; i++)
                        {
                            SimDescription sim2 = descriptions[travelRel.simyIds[i]];
                            Relationship rel = Relationship.Get(sim1, sim2, true);
                            rel.CopyRelationship(travelRel.rels[i]);
                        }
                    }
                    sTravelData.mTravelingRelationships.Clear();
                }

                // Select a Sim to set the camera by
                Sim simToSelect = null;

                // Placement may choose the sim to select; without one the selection stays as it
                // is.
                TravelUtil.LocateHomeAndPlaceSimsAtVacationWorld(sTravelData.mTravelHouse, ref simToSelect);

                if (simToSelect != null)
                {
                    PlumbBob.ForceSelectActor(simToSelect);
                }

                if (GameUtils.IsFutureWorld())
                {
                    FutureDescendantService fsd = FutureDescendantService.GetInstance();
                    fsd.PostFutureWorldLoadProcess();

                    CauseEffectService cause = CauseEffectService.GetInstance();
                    cause.PostFutureWorldLoadProcess();
                }

                Gameflow.SetGameSpeed(Sims3.SimIFace.Gameflow.GameSpeed.Normal, Gameflow.SetGameSpeedContext.Gameplay);

                if (Household.ActiveHousehold != null)
                {
                    foreach (Sim sim in Household.ActiveHousehold.AllActors)
                    {
                        EventTracker.SendEvent(new GuidEvent<WorldName>(EventTypeId.kSimEnteredVacationWorld, sim, GameUtils.GetCurrentWorld()));
                    }
                }

                TravelUtil.SpecialStoryProgression(sTravelData.mNumDaysSinceLastInDestWorld);

                // The switch is over: IsIdTravelling now reads false and the trip counts as on
                // vacation, starting on day 1.
                sIsChangingWorlds = false;
                sTravelData.mState = TravelData.TravelState.OnVacation;
                sTravelData.mCurrentDayOfTrip = 1;
                // A trip with a length gets a daily alarm; an older alarm is removed first so only
                // one runs.
                if (sTravelData.mTripLength > 0)
                {
                    AlarmManager.Global.RemoveAlarm(sTravelData.mTripDayAlarm);
                    sTravelData.mTripDayAlarm = AlarmManager.Global.AddAlarmDay(0f, DaysOfTheWeek.All, OnTripDayOver, "Trip day", AlarmType.AlwaysPersisted, null);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// At each midnight abroad the trip counts a day; once its days are spent the household goes
        /// home, the students at the term's end with their grades.
        /// </summary>
        private static void OnTripDayOver()
        {
            // Ignored when no vacation is active or no household is active, for example while a
            // return is already under way.
            if (!IsOnVacation || Household.ActiveHousehold == null)
            {
                return;
            }
            // The day the trip ends on is its last: the days spent abroad are its length.
            if (sTravelData.mCurrentDayOfTrip < sTravelData.mTripLength)
            {
                sTravelData.mCurrentDayOfTrip++;
                return;
            }
            // In the university world, each academic sim that is not an NPC roommate completes its
            // term and goes home with the others.
            if (GameUtils.IsUniversityWorld())
            {
                List<Sim> students = new List<Sim>();
                foreach (Sim sim in Household.ActiveHousehold.AllActors)
                {
                    if (sim.OccupationAsAcademicCareer != null && !Household.RoommateManager.IsNPCRoommate(sim))
                    {
                        sim.OccupationAsAcademicCareer.OnTermCompleted();
                        students.Add(sim);
                    }
                }
                TravelUtil.TriggerTravelHomeFromUniversity(students, null);
                return;
            }
            // Elsewhere the selected sim, or the first household actor, starts the household's
            // return.
            Sim actor = PlumbBob.SelectedActor ?? Household.ActiveHousehold.AllActors[0];
            TravelUtil.TriggerTravelToHomeWorld(actor, true, null);
        }

        #endregion

        #endregion

        /// <summary>
        /// Interaction that sends one sim home before the rest of the trip. The sim joins the early
        /// departures, stores its opportunities and buffs, leaves the household, walks off and
        /// fades out; ReturnFromVacationWorld later folds it back in. When it is the household's
        /// only sim, the whole household returns instead.
        /// </summary>
        internal sealed class PerformEarlyDepartureToHomeWorld : Interaction<Sim, Sim>
        {
            private const string kWaveAnimationName = "a_react_waveA_standing_x";

            private sealed class Definition : InteractionDefinition<Sim, Sim, PerformEarlyDepartureToHomeWorld>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Offered only for selectable sims.
                    return a.IsSelectable;
                }

                public override string GetInteractionName(ref InteractionInstanceParameters parameters)
                {
                    return Localization.LocalizeString("Gameplay/Objects/Electronics/Phone/CallReturnHome:InteractionName");
                }
            }

            public Lot DestinationLot;

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // The sim leaves any grouping situation first.
                GroupingSituation groupingSituation = Actor.GetSituationOfType<GroupingSituation>();
                if ( groupingSituation != null )
                {
                    // make sure we are not in a grouping situation... (ie, Volunteer, Tour, etc.)
                    groupingSituation.LeaveGroup(Actor);
                }

                Actor.PlaySoloAnimation(kWaveAnimationName, true);
                EventTracker.SendEvent(new TravelUtil.TravelEvent(EventTypeId.kReturnedFromVacation, Actor, null,
                                       GameStates.sTravelData.mDestWorld, GameStates.sTravelData.mCurrentDayOfTrip));

                // A lone sim ends the trip for the whole household instead of departing early.
                if (Actor.Household.Sims.Count == 1)
                {
                    // was the only Sim in the household.
                    GameStates.UpdateTelemetryAndTriggerTravelBackToHomeWorld();
                    return true;
                }

                if (GameStates.sTravelData.mEarlyDepartures == null)
                {
                    GameStates.sTravelData.mEarlyDepartures = new List<Sim>();
                }
                GameStates.sTravelData.mEarlyDepartures.Add(Actor);
                // When the active sim leaves, selection moves on before it leaves the household.
                if (Actor.IsActiveSim)
                {
                    LotManager.SelectNextSim();
                }

                // Export data is built for the sim's dreams and promises while it still has them;
                // the manager is nulled after it leaves the household.
                Actor.SimDescription.DnPExportData = new DnPExportData(Actor.SimDescription);

                // store sim's opportunities for travel.
                if (Actor.OpportunityManager != null)
                {
                    Actor.OpportunityManager.StoreOpportunitiesForTravel();
                }
                // store this sim's persistent, short-term buffs for travel.
                if (Actor.BuffManager != null)
                {
                    Actor.BuffManager.StoreBuffsForTravel(Actor.SimDescription);
                }

                Actor.Household.RemoveSim(Actor);
                Actor.NullDnPManager();

                // Disable autonomy and the pie menu for the walk...
                Actor.Motives.FreezeDecayEverythingExcept();
                // Motive decay is frozen and autonomy disabled so the walk off is not interrupted.
                Actor.Autonomy.IncrementAutonomyDisabled();

                // The pie menu is blocked during the walk and restored in the finally block, even
                // when routing or fading fails.
                Actor.DisablePieMenuOnSim = true;
                try
                {
                    if (DestinationLot != null)
                    {
                        Route route = Actor.CreateRoute();
                        // A failed route does not play the route-fail reaction; the sim fades out
                        // wherever it stopped.
                        route.DoRouteFail = false;
                        DestinationLot.PlanToLot(route);
                        Actor.DoRoute(route);
                    }

                    Actor.FadeOut(true, false, 1f);
                }
                finally
                {
                    Actor.DisablePieMenuOnSim = false;
                }

                return true;
            }

            public override void Cleanup()
            {
                // After the base cleanup, the sim leaves the world and its map tags are removed
                // from every remaining active member.
                base.Cleanup();

                if (Actor != null)
                {
                    Actor.RemoveFromWorld();

                    if (Household.ActiveHousehold != null)
                    {
                        foreach (Sim member in Household.ActiveHousehold.AllActors)
                        {
                            if (member.MapTagManager != null)
                            {
                                member.MapTagManager.RemoveTag(Actor);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Signature of the TravelComplete and PreReturnHome events.
        /// </summary>
        public delegate void TravelCallback();

        #region OwnedEditWorldData
        /// <summary>
        /// Town-edit record. The start world name is hex-suffixed; mSaveName may be the placeholder
        /// when the edit began from a world file; mOrigWorld is where a return to live mode goes.
        /// </summary>
        [Persistable]
        public class EditOtherWorldData
        {
            public enum EditOtherWorldState
            {
                EditOtherWorld = 0,
                EditHomeWorld = 1,
                ReturnToLiveMode = 2,
            }
            public string mWorldIStartedEditingInName;

            public string mHomeWorldName;
            public WorldName mDestWorld;
            public EditOtherWorldState mState;
            public bool mHasAFamilyBeenSelectedAtHome;

            public string mSaveName;
            public WorldName mOrigWorld; 
        }
        #endregion

        #region OwnedTravelData
        /// <summary>
        /// Per-trip record used across both world switches. Some fields are filled before
        /// departure, some during the vacation, and the fix-up lists only while returning.
        /// </summary>
        [Persistable]
        private class TravelData
        {
            public string mHomeWorld;
            public string mHomeWorldMetadataName;
            /// <summary>
            /// Holds phone settings between StashHousehold and UnstashHousehold; emptied at the end
            /// of each PostTravelingFixUp.
            /// </summary>
            public StacheManager mStache = new StacheManager();
            public WorldName mDestWorld;
            public CauseEffectWorldState mCauseEffectWorldState = CauseEffectWorldState.None;
            public string mSaveName;
            public enum TravelState
            {
                StartVacation = 0,
                OnVacation = 1,
                EndVacation = 2,
            }
            public TravelState mState;
            public List<ulong> mTravelerIds;
            public List<ulong> mEarlyDepartureIds;
            public int mCurrentDayOfTrip;
            public int mTripLength;
            /// <summary>
            /// Daily alarm that OnArrivalAtVacationWorld starts and ReturnFromVacationWorld
            /// removes.
            /// </summary>
            public AlarmHandle mTripDayAlarm;
            /// <summary>
            /// Live sims during the vacation; ReturnFromVacationWorld turns them into
            /// mEarlyDepartureIds and nulls this list.
            /// </summary>
            public List<Sim> mEarlyDepartures;
            public Household mTravelHouse;
            public List<TravelRelationship> mTravelingRelationships; // capture all new relationships made while in a temporary world
            public bool mbItemsAddedToInventory;
            public float mNumberAgingYearsElapsed;
            public int mNumDaysSinceLastInDestWorld = -1; // remember last time sim was in vacation world we travelled to

            /// <summary>
            /// Counters filled on departure import: 1 per stay-behind plus 1 when pregnant, humans
            /// and pets separately.
            /// </summary>
            public int mNumLeftBehindPlusPregnancy;
            public int mNumPetsLeftBehindPlusPregnancy;

            // Pending Inventory Urnstone merges...
            public List<Urnstone> mPendingRemovals; // the background urn/final urn
            public PairedListDictionary<Inventory, List<Urnstone>> mPendingAdditions; // non final/travel urn

            public PairedListDictionary<ulong, int> mSimsToOwedWeddingGifts;
            public DateAndTime mTimeInHomeworld; // for calculating wedding gifts

            // used when returning from travel to our active world.
            public List<SimDescription> mSimDescriptionNeedPostFixUp;
            /// <summary>
            /// Aged sims destroyed during the return import, rebuilt in PostTravelingFixUp.
            /// </summary>
            public List<SimRefreshData> mSimDescriptionAgedUpFixUp;
            /// <summary>
            /// Starts as all traveller ids; the return import removes each one it finds alive.
            /// </summary>
            public List<ulong> mDeadSims;

            public RealEstateManager mRealEstateManager;
        }
        #endregion
        #region Moving Worlds
        /// <summary>
        /// Holds what the return import needs to rebuild an aged sim later: the local and imported
        /// descriptions, its inventory slot, position and whether it was selected.
        /// </summary>
        public class SimRefreshData
        {
            public SimDescription mInWorldDesc;
            public SimDescription mImportedDesc;
            public ulong mInventoryId;
            public Vector3 mPosition;
            public bool mIsSelected;

            public SimRefreshData(SimDescription inWorldDesc, SimDescription importedDesc, ulong inventory, Vector3 position, bool isSelected)
            {
                mInWorldDesc = inWorldDesc;
                mImportedDesc = importedDesc;
                mInventoryId = inventory;
                mPosition = position;
                mIsSelected = isSelected;
            }
        }

        /// <summary>
        /// Move record. Season and weather arrays are sized by enum counts and filled in
        /// Enum.GetValues order on both sides of the move.
        /// </summary>
        [Persistable]
        private class MovingWorldData
        {
            /// <summary>
            /// A world file name, unlike the WorldName values the trip and edit records use.
            /// </summary>
            public string mDestWorld;
            public Household mTravelHouse;
            public ulong binExportId;
            public bool mGameSaved;
            public bool mFurniturePacked;
            public bool mIsCelcius, mReturned;
            public Season mCurrentSeason = Season.Spring;
            public bool[] mSeasonEnabled = new bool[Enum.GetValues(typeof(Season)).Length];
            public uint[] mSeasonLength = new uint[Enum.GetValues(typeof(Season)).Length];
            public bool[] mWeatherEnabled = new bool[Enum.GetValues(typeof(Weather)).Length];
            public long mTicksToAdvance;
        }

        /// <summary>
        /// One traveller's relationships with the other travellers; simyIds and rels run in
        /// parallel, so entry i of each belongs together.
        /// </summary>
        private struct TravelRelationship
        {
            public ulong simXId; // the key of the "primary" Sim
            public List<ulong> simyIds; // All the Sims the "primary" Sim is connected to.
            public List<Relationship> rels; // and the corresponding relationship...
        }

        #endregion
    }
}
