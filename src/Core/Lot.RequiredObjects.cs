/*
 * Tracks which households and sims belong to a lot, either as the real resident household or in
 * virtual slots. It also keeps the lot's required service objects and its cached metrics up to
 * date as occupants change. The move-in and move-out methods update the virtual lists, each
 * occupant's link back to the lot, and the lot's mailbox, and Bulldoze calls the list forms of
 * VirtualMoveOut on the lot's own lists. EnsureLotObjects picks counts of mailboxes, trash cans,
 * post boxes, helms and front desks from the lot type, then creates, removes or re-places objects,
 * passing each placed object into the next placement search as the one to avoid. Bed and food
 * counts stay cached until MakeLotMetricsDirty marks them stale, and the room walkers score which
 * room a front door should serve.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Objects.Island;
using Sims3.Gameplay.Controllers;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.Gameplay;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;

namespace Sims3.Gameplay.Core
{
    public partial class Lot : GameObject, IMetaObject, ICanHaveInvalidObjectId, ISupportMapTags, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
    {
        /// <summary>
        /// Adds one household to a virtual slot on a non-world lot; world lots are ignored. The
        /// list is created on first use, and List.Add does not check for duplicates, so adding the
        /// same household twice stores two entries while VirtualMoveOut removes one per call. A
        /// null household is still stored but gets no link back to the lot.
        /// </summary>
        public void VirtualMoveIn(Household household)
        {
            if (!IsWorldLot)
            {
                if (mVirtualSlotHouseholds == null)
                {
                    mVirtualSlotHouseholds = new List<Household>();
                }
                mVirtualSlotHouseholds.Add(household);
                if (household != null)
                {
                    household.SetVirtualLot(this);
                }
                // The single-household form passes true to the mailbox's MoveIn, while the list
                // form passes false for each household.
                Mailbox mailbox = FindMailbox();
                if (mailbox != null)
                {
                    mailbox.MoveIn(household, true);
                }
            }
        }
        /// <summary>
        /// Does the same as the single form for several households, but looks the mailbox up once
        /// before the loop and reuses it for every household.
        /// </summary>
        public void VirtualMoveIn(List<Household> households)
        {
            if (!IsWorldLot)
            {
                if (mVirtualSlotHouseholds == null)
                {
                    mVirtualSlotHouseholds = new List<Household>();
                }
                Mailbox postBox = FindMailbox();
                foreach (Household household in households)
                {
                    mVirtualSlotHouseholds.Add(household);
                    if (household != null)
                    {
                        household.SetVirtualLot(this);
                    }
                    if (postBox != null)
                    {
                        postBox.MoveIn(household, false);
                    }
                }
            }
        }
        /// <summary>
        /// Adds one sim description to a virtual slot; unlike the household forms, no mailbox is
        /// involved. World lots are left unchanged, and nulls are stored without a link back to the
        /// lot.
        /// </summary>
        public void VirtualMoveIn(SimDescription simDesc)
        {
            if (!IsWorldLot)
            {
                if (mVirtualSlotSims == null)
                {
                    mVirtualSlotSims = new List<SimDescription>();
                }
                mVirtualSlotSims.Add(simDesc);
                if (simDesc != null)
                {
                    simDesc.SetVirtualLot(this);
                }
            }
        }
        /// <summary>
        /// List form of the sim description overload; every element is appended in order,
        /// duplicates included.
        /// </summary>
        public void VirtualMoveIn(List<SimDescription> simDescs)
        {
            if (!IsWorldLot)
            {
                if (mVirtualSlotSims == null)
                {
                    mVirtualSlotSims = new List<SimDescription>();
                }
                foreach (SimDescription simDesc in simDescs)
                {
                    mVirtualSlotSims.Add(simDesc);
                    if (simDesc != null)
                    {
                        simDesc.SetVirtualLot(this);
                    }
                }
            }
        }
        /// <summary>
        /// Requests a babysitter when household members are at home but all of them are children or
        /// younger. Example: two children at home and both adults away gives counts of 2 and 0, so
        /// a request is made and true is returned; with one adult at home nothing is requested. It
        /// also returns false when the lot has no household or no babysitter service instance
        /// exists.
        /// </summary>
        public bool CheckIfLotNeedsBabysitter()
        {
            if (Household == null)
            {
                return false;
            }

            // numChildrenAlone counts every child at home; whether an adult is also present is
            // decided only after the loop.
            int numChildrenAlone = 0;
            int numAdultsAtHome = 0;

            foreach (Sim sim in Household.Sims)
            {
                if (sim.IsAtHome)
                {
                    if (sim.SimDescription.ChildOrBelow)
                    {
                        numChildrenAlone++;
                    }
                    else
                    {
                        numAdultsAtHome++;
                    }
                }
            }

            if ((numChildrenAlone > 0) && (numAdultsAtHome == 0))
            {
                Babysitter babysitter = Babysitter.Instance;
                if (babysitter != null)
                {
                    babysitter.MakeServiceRequest(this, true, ObjectGuid.InvalidObjectGuid, true);
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Detaches the lot's real household and returns it, or returns null when the given
        /// household is not the lot's current household. Unselect hooks, the mailbox, house parties
        /// and holiday lights are all handled before mHousehold is cleared.
        /// </summary>
        public Household MoveOut(Household household)
        {
            Household householdMovedOut = null;
            if (household == mHousehold)
            {
                if (household == Household.ActiveHousehold)
                {
                    OnBecameUnselected();
                }

                Mailbox mailbox = this.FindMailbox();
                if (mailbox != null)
                {
                    mailbox.MoveOut(mHousehold);
                }

                Party.CancelAllHouseParties(this);

                TryTurnOffHolidayHouseLights();

                // Move the Household out
                householdMovedOut = mHousehold;
                householdMovedOut.SetLot(null);

                // Must do this before clearing the household from the lot
                householdMovedOut.UpdateSharedInventories(this, false);

                // Clear out our data
                mHousehold = null;

                // Work with the MoveOut added to the lot for gated rooms
                Service.OnMoveOut(this);
            }

            // Runs whether or not a household actually moved out.
            UpdatePlayerNeighbors();
            return householdMovedOut;
        }
        /// <summary>
        /// Detaches one household from a virtual slot; a household not in the list is ignored, so a
        /// second call for the same household does nothing unless it was added twice. It also
        /// clears the household's NPC door, its mailbox registration and the service move-out hook.
        /// </summary>
        public void VirtualMoveOut(Household household)
        {
            if ((mVirtualSlotHouseholds != null) && mVirtualSlotHouseholds.Contains(household))
            {
                household.SetVirtualLot(null);
                mVirtualSlotHouseholds.Remove(household);
                ClearNPCDoor(household);

                Mailbox mailbox = FindMailbox();
                if (mailbox != null)
                {
                    mailbox.MoveOut(household);
                }

                // Work with the MoveOut added to the lot for gated rooms
                Service.OnMoveOut(this);
            }
        }
        public void VirtualMoveOut(List<Household> households)
        {
            // Iterates a copy because Bulldoze passes mVirtualSlotHouseholds itself, and removing
            // from a List while enumerating it would throw InvalidOperationException.
            List<Household> tempList = new List<Household>(households);
            Mailbox cachedMailbox = FindMailbox();

            foreach (Household household in tempList)
            {
                // Membership is rechecked for each household, so entries not in the slot list are
                // skipped; Service.OnMoveOut runs once per removed household, not once per call.
                if ((mVirtualSlotHouseholds != null) && mVirtualSlotHouseholds.Contains(household))
                {
                    household.SetVirtualLot(null);
                    mVirtualSlotHouseholds.Remove(household);
                    ClearNPCDoor(household);

                    if (cachedMailbox != null)
                    {
                        cachedMailbox.MoveOut(household);
                    }

                    //Work with the MoveOut added to the lot for gated rooms
                    Service.OnMoveOut(this);
                }
            }
        }
        /// <summary>
        /// Sim description counterpart of VirtualMoveOut; single sims have no mailbox step.
        /// </summary>
        public void VirtualMoveOut(SimDescription simDesc)
        {
            if ((mVirtualSlotSims != null) && mVirtualSlotSims.Contains(simDesc))
            {
                simDesc.SetVirtualLot(null);
                mVirtualSlotSims.Remove(simDesc);
                ClearNPCDoor(simDesc);

                // Work with the MoveOut added to the lot for gated rooms
                Service.OnMoveOut(this);
            }
        }
        public void VirtualMoveOut(List<SimDescription> simDescs)
        {
            // Copied for the same reason as the household list: Bulldoze passes mVirtualSlotSims
            // directly.
            List<SimDescription> tempList = new List<SimDescription>(simDescs);

            foreach (SimDescription simDesc in tempList)
            {
                if ((mVirtualSlotSims != null) && mVirtualSlotSims.Contains(simDesc))
                {
                    simDesc.SetVirtualLot(null);
                    mVirtualSlotSims.Remove(simDesc);
                    ClearNPCDoor(simDesc);

                    // Work with the MoveOut added to the lot for gated rooms
                    Service.OnMoveOut(this);
                }
            }
        }
        /// <summary>
        /// True only when the lot has a resort manager that is not closed and the sim is either
        /// checked in, or is selectable and their household's real estate manager finds a venue
        /// property for this lot. Because of short-circuit evaluation, sim.Household is reached
        /// only for selectable sims.
        /// </summary>
        public bool IsCheckedInResort(Sim sim)
        {
            ResortManager manager = ResortManager;
            return (manager != null) &&
                !manager.Closed &&
                (manager.IsCheckedIn(sim) || (sim.IsSelectable && (sim.Household.RealEstateManager.FindVenueProperty(this) != null)));
        }
        public bool IsStayInResortVIP(Sim sim)
        {
            if (!IsCheckedInResort(sim))
            {
                return false;
            }
            // An assigned VIP group id of zero means no group, so only checked-in sims with a
            // nonzero id count as VIP.
            if (ResortManager.GetAssignedVIPGroupId(sim) == 0L)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Forwards selection changes to every buildable shell on the lot; MoveOut calls the
        /// unselected hook when the active household leaves.
        /// </summary>
        public void OnBecameUnselected()
        {
            foreach (BuildableShell shell in BuildableShells)
            {
                shell.OnLotBecameUnselected();
            }
        }
        public void OnBecameSelected()
        {
            foreach (BuildableShell shell in BuildableShells)
            {
                shell.OnLotBecameSelected();
            }
        }
        /// <summary>
        /// Creates a stereo out of the world, tries to place it on lot terrain facing away from a
        /// wall, and only then adds it to the world. If placement fails the object is removed
        /// again. If placement succeeds but no ZombieDanceTimeOut instance exists, the stereo stays
        /// on the lot playing rock music, but the dance is not started and the stereo is not
        /// registered.
        /// </summary>
        public void AddZombieDanceStereo()
        {
            IZombieDanceTarget zombieDanceStereo = null;

            zombieDanceStereo = GlobalFunctions.CreateObjectOutOfWorld("StereoCheapContemporary") as IZombieDanceTarget;

            if (zombieDanceStereo != null)
            {
                RandomObjectPlacementParams p = new RandomObjectPlacementParams(false, true);
                p.FglParams.BooleanConstraints = FindGoodLocationBooleans.FacingAwayFromWall | FindGoodLocationBooleans.FullOrientation;
                p.ValidTypes = TerrainType.LotTerrain;
                bool success = GlobalFunctions.PlaceObjectOnLot(zombieDanceStereo, this, p);

                if (success)
                {
                    zombieDanceStereo.AddToWorld();
                    zombieDanceStereo.SwitchMusic(FavoriteMusicType.Rock, null);

                    if (ZombieDanceTimeOut.Instance() != null)
                    {
                        zombieDanceStereo.StartZombieDance();
                        ZombieDanceTimeOut.Instance().SetStereoOnTheLot(LotId, zombieDanceStereo.ObjectId);
                    }
                }
                else
                {
                    zombieDanceStereo.RemoveFromWorld();
                }
            }
        }

        /// <summary>
        /// Both colour setters pass the lot id straight to the World calls; nothing is stored on
        /// the lot object.
        /// </summary>
        public void SetHighlightColor(float red, float green, float blue)
        {
            World.LotSetHighlightColor(mLotId, red, green, blue);
        }
        public void SetHolidayHouseLightsColor(bool bEnable, bool bMultiColored, ushort lightsType, float red, float green, float blue)
        {
            World.LotSetHolidayHouseLights(mLotId, bEnable, bMultiColored, lightsType, red, green, blue);
        }
        public bool AreHolidayHouseLightsEnabled
        {
            get
            {
                return World.LotAreHolidayHouseLightsEnabled(mLotId);
            }
        }
        /// <summary>
        /// Lights are switched off only when the engine reports them enabled, but custom colours
        /// recorded for the lot are cleared in every case. MoveOut calls this when a household
        /// leaves.
        /// </summary>
        public void TryTurnOffHolidayHouseLights()
        {
            if (AreHolidayHouseLightsEnabled)
            {
                SetHolidayHouseLightsColor(false, false, 0, 0, 0, 0);
            }

            HolidayHouseLights.ClearCustomLightColorsForLot(LotId);
        }
        /// <summary>
        /// Returns cached bed and food figures and recomputes them only after MakeLotMetricsDirty
        /// has flagged the cache. BedCount sums sleeping spots rather than bed objects: a bed with
        /// two spots and one with one spot give 3. The caller's struct receives copies of the three
        /// counts; the Dirty flag is not copied.
        /// </summary>
        public void GetLotMetrics(ref LotMetrics metrics)
        {
            if (mLotMetrics.Dirty == true)
            {
                mLotMetrics.BedCount = 0;
                mLotMetrics.HasBotBed = false;
                foreach (IBed bed in GetObjects<IBed>())
                {
#pragma warning disable 252

                    if (bed is IBotBed)
                    {
                        mLotMetrics.HasBotBed = true;
                    }
#pragma warning restore 252
                    mLotMetrics.BedCount += bed.NumberOfSpots();
                }

                // FridgeCount counts every IProducesFood object, not only fridges.
                mLotMetrics.FridgeCount = (int)CountObjects<IProducesFood>();

                mLotMetrics.Dirty = false;
            }

            metrics.BedCount = mLotMetrics.BedCount;
            metrics.HasBotBed = mLotMetrics.HasBotBed;
            metrics.FridgeCount = mLotMetrics.FridgeCount;
        }
        /// <summary>
        /// Defaults to not requiring a bot bed.
        /// </summary>
        public bool CanSupportPopulation(int numSims)
        {
            return CanSupportPopulation(numSims, false);
        }
        /// <summary>
        /// Needs at least one food-producing object and at least one sleeping spot per sim.
        /// Example: four sims with three spots fails even with a fridge, while zero sims passes
        /// whenever a food object exists. With requireBotBed set, the lot must also hold a bot bed.
        /// </summary>
        public bool CanSupportPopulation(int numSims, bool requireBotBed)
        {
            LotMetrics metrics = new LotMetrics();
            GetLotMetrics(ref metrics);

            if ((metrics.FridgeCount > 0) && (metrics.BedCount >= numSims))
            {
                if (!requireBotBed || metrics.HasBotBed)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Decides whether a sim may visit a gated lot. A lot with no electronic gate returns
        /// false, and the liking threshold comes from the first gate only, ignoring any others.
        /// </summary>
        public bool CanVisitCelebrityLot(Sim sim)
        {
            IElectronicGate[] gates = GetObjects<IElectronicGate>();
            if (gates.Length == 0)
            {
                return false;
            }
            float friendLikingThreshold = gates[0].MinVisitRelationship;
            SimDescription currentSim = sim.SimDescription;
            // If the sim's job is at this lot and it is currently a work hour, the relationship
            // test is skipped, so any resident at home who is older than a child is enough.
            bool checkWorkingHours = true;
            Occupation currentJob = sim.Occupation;
            if (((currentJob != null) && currentJob.HasJobAtLot(this)) && (currentJob.IsWorkHour(SimClock.CurrentTime()) ==
                 true))
            {
                checkWorkingHours = false;
            }
            // Otherwise a resident counts only when at home, older than a child, and liking the
            // visitor strictly above the threshold; a liking equal to the threshold fails. If no
            // resident qualifies, for example when nobody is home, the result is false.
            foreach (Sim homeSim in Household.AllActors)
            {
                SimDescription otherSim = homeSim.SimDescription;
                if (!homeSim.IsAtHome || otherSim.ChildOrBelow)
                {
                    continue;
                }
                if (checkWorkingHours)
                {
                    Relationship LTR = homeSim.GetRelationship(currentSim, false);
                    if ((LTR == null) || (LTR.LTR.Liking <= friendLikingThreshold))
                    {
                        continue;
                    }
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Marks the cache stale; the next GetLotMetrics call, whether direct or through
        /// CanSupportPopulation, recounts beds and food objects.
        /// </summary>
        public void MakeLotMetricsDirty()
        {
            mLotMetrics.Dirty = true;
        }
        /// <summary>
        /// Runs the default EnsureLotObjects, with no placement recheck, on every non-world lot
        /// known to LotManager.
        /// </summary>
        public static void EnsureAllLotObjects()
        {
            foreach (Lot lot in LotManager.AllLots)
            {
                if (!lot.IsWorldLot)
                {
                    lot.EnsureLotObjects();
                }
            }
        }
        /// <summary>
        /// Used as the mailbox filter, so post boxes are neither counted nor removed as mailboxes.
        /// </summary>
        bool IsNotPostBox(IGameObject obj)
        {
            return !(obj is IPostBox);
        }
        public void EnsureLotObjects()
        {
            EnsureLotObjects(false, false);
        }
        public void EnsureLotObjects(bool bRecheckPlacement)
        {
            EnsureLotObjects(bRecheckPlacement, false);
        }
        /// <summary>
        /// Chooses how many mailboxes, trash cans, post boxes and front desks the lot should have,
        /// then brings the lot to those counts. A count of zero means any existing objects of that
        /// kind are destroyed; commercial subtypes not listed below, parks included, end up with
        /// none.
        /// </summary>
        public void EnsureLotObjects(bool bRecheckPlacement, bool duringLotImport)
        {
            uint desiredMailboxCount, desiredPostBoxCount, desiredTrashcanCount;
            uint numResortFrontDesks = 0;
            switch (LotType)
            {
                case LotType.Commercial:
                    desiredMailboxCount = 0;
                    desiredTrashcanCount = 0;
                    desiredPostBoxCount = 0;
                    switch (CommercialLotSubType)
                    {
                        case CommercialLotSubType.MiscLotSubType_Park:
                        default:
                            break;
                        case CommercialLotSubType.RetailLotSubType_CafeOrPub:
                        case CommercialLotSubType.RetailLotSubType_Bench:
                        case CommercialLotSubType.RetailLotSubType_Fountain:
                        case CommercialLotSubType.RetailLotSubType_Statue:
                            desiredMailboxCount = 0;
                            desiredTrashcanCount = 1;
                            desiredPostBoxCount = 1;
                            break;
                        case CommercialLotSubType.MiscLotSubType_ISL_Homestead:
                            desiredMailboxCount = 1;
                            desiredTrashcanCount = 1;
                            desiredPostBoxCount = 0;
                            break;
                        case CommercialLotSubType.MiscLotSubType_ISL_Resort:
                            desiredMailboxCount = 0;
                            desiredPostBoxCount = 0;
                            desiredTrashcanCount = 1;
                            // uint.MaxValue is a marker that the inner overload turns into 1
                            // without removing extra desks: a lot with no desk gets one created,
                            // and existing desks are kept.
                            numResortFrontDesks = uint.MaxValue;  // 0 or 1
                            break;
                    }
                    break;
                case LotType.Residential:
                    desiredMailboxCount = 1;
                    desiredTrashcanCount = 1;
                    desiredPostBoxCount = 0;
                    break;
                // City lots and any other lot types return without touching the lot.
                case LotType.City:
                default:
                    // Bail.  We don't want to put Mailboxes on any other kind of Lot for fear of unexpected side effects elsewhere in the code
                    return;
            }

            IGameObject lastPlacedObject = null;
            string instanceNameMailbox = "MailboxColonial";
            ProductVersion version = ProductVersion.BaseGame;
            string instanceNameTrashcan = "TrashcanOutdoor";
            string instanceNamePostBox = IsDormitoryLot ? "jobBoardDorms" : "PostBoxJobBoard";

            uint desiredHouseboatMailboxCount = 0;
            uint desiredHouseboatTrashcanCount = 0;
            bool houseboatLot = false;
            // On a houseboat lot with EP10 installed, the trash-can count moves to the houseboat
            // trash can, one helm is wanted, and the mailbox keeps its count but uses the
            // houseboat model from that product version.
            if (IsHouseboatLot() && GameUtils.IsInstalled(ProductVersion.EP10))
            {
                houseboatLot = true;
                desiredHouseboatMailboxCount = 1;
                instanceNameMailbox = "MailboxHouseboat";
                version = ProductVersion.EP10;
                desiredHouseboatTrashcanCount = desiredTrashcanCount;
                desiredTrashcanCount = 0;
            }
            else if (GameUtils.IsFutureWorld())
            {
                instanceNameMailbox = "MailboxFuture";
                instanceNameTrashcan = "trashcanOutdoorFuture";
            }

            // Each call returns the last object it placed, or the object it was given if it placed
            // none, and that object's id is passed as the object to avoid in the next placement
            // search.
            lastPlacedObject = EnsureHouseboatJigOnLot(houseboatLot);
            lastPlacedObject = EnsureLotObjects(typeof(IMailbox), desiredMailboxCount, instanceNameMailbox,
                                        lastPlacedObject, new QueriesTestFn(IsNotPostBox),
                                        bRecheckPlacement, version, false);

            lastPlacedObject = EnsureLotObjects(typeof(IResidentialTrashCan), desiredTrashcanCount, instanceNameTrashcan,
                                        lastPlacedObject, null, bRecheckPlacement, false);

            lastPlacedObject = EnsureLotObjects(typeof(IResidentialHouseboatTrashCan), desiredHouseboatTrashcanCount,
                                        "TrashcanIndoorModernHouseboat", lastPlacedObject, null, bRecheckPlacement, ProductVersion.EP10, false);

            lastPlacedObject = EnsureLotObjects(typeof(IHelm), desiredHouseboatMailboxCount, "Helm", lastPlacedObject,
                                        null, bRecheckPlacement, ProductVersion.EP10, false);

            lastPlacedObject = EnsureLotObjects(typeof(IPostBox), desiredPostBoxCount, instanceNamePostBox,
                                        lastPlacedObject, null, bRecheckPlacement, false);

            // Only the front desk call forwards duringLotImport; in the inner overload that flag
            // skips creation and removal, and it keeps the placement recheck running even when the
            // desired count is zero.
            lastPlacedObject = EnsureLotObjects(typeof(IResortFrontDesk), numResortFrontDesks, "FrontDesk",
                             lastPlacedObject, null, bRecheckPlacement, ProductVersion.EP10, duringLotImport);

            // The seasonal lot marker is ensured only for one commercial subtype, and its result
            // is not passed on to any later call.
            if (LotType == LotType.Commercial && CommercialLotSubType == CommercialLotSubType.RetailLotSubType_KarenKlaxton)
            {
                EnsureLotObjects(typeof(SeasonalLotMarker), 1, "SeasonalLotMarker",
                             lastPlacedObject, null, bRecheckPlacement, false);
            }
        }
        /// <summary>
        /// Overload that forwards with ProductVersion.BaseGame.
        /// </summary>
        IGameObject EnsureLotObjects(Type type, uint desiredCount, string instanceName, IGameObject lastPlacedObject,
                              QueriesTestFn testFn, bool bRecheckPlacement, bool duringBlotPlacement)
        {
            return EnsureLotObjects(type, desiredCount, instanceName,
                                    lastPlacedObject, testFn,
                                    bRecheckPlacement, ProductVersion.BaseGame, duringBlotPlacement);
        }
        /// <summary>
        /// Brings the number of objects of the given type that pass testFn to desiredCount. First,
        /// when bRecheckPlacement is set, each misplaced object is moved to a new spot, or
        /// destroyed if none is found. Then surplus objects are destroyed in list order and missing
        /// ones are created; both steps are skipped while duringLotPlacement is set. Returns the
        /// last object created, or lastPlacedObject unchanged.
        /// </summary>
        IGameObject EnsureLotObjects(Type type, uint desiredCount, string instanceName, IGameObject lastPlacedObject,
                              QueriesTestFn testFn, bool bRecheckPlacement, ProductVersion version, bool duringLotPlacement)
        {
            IGameObject obj;
            uint existingCount = CountObjects(type, testFn);

            if (bRecheckPlacement && existingCount > 0)
            {
                if (desiredCount > 0 || duringLotPlacement)
                {
                    List<IGameObject> objects = GetObjects(type, testFn);

                    foreach (IGameObject mailbox in objects)
                    {
                        // Objects whose current position fails the engine's placement test are
                        // relocated; destroyed ones are subtracted from existingCount so the later
                        // steps work from the true count.
                        if (!World.TestObjectPlacement(mailbox.ObjectId, 0, mailbox.Position))
                        {
                            Vector3 position = Vector3.Invalid;
                            Quaternion rotation = Quaternion.Identity;
                            bool success = World.FindGoodLocationForSpecialLotObject(mailbox.ObjectId.Value, ObjectGuid.InvalidObjectGuid.Value, LotId, ref position, ref rotation);
                            if (success == false)
                            {
                                mailbox.Destroy();
                                existingCount--;
                            }
                            else
                            {
                                mailbox.SetPosition(position);
                                mailbox.SetRotation(Quaternion.GetAngle(rotation));
                            }
                        }
                    }
                }
            }

            // Example: three existing and one desired leaves two to destroy; after the loop
            // existingCount is 0, and adding desiredCount back gives 1.
            if (existingCount > desiredCount && !duringLotPlacement)
            {
                List<IGameObject> objects = GetObjects(type, testFn);
                // While the loop runs, existingCount holds the number of objects still to destroy
                // rather than the number present; desiredCount is added back after it.
                existingCount -= desiredCount;
                foreach (IGameObject someObject in objects)
                {
                    if (existingCount == 0)
                    {
                        break;
                    }
                    someObject.Destroy();
                    existingCount--;
                }
                existingCount += desiredCount;
            }
            else if (desiredCount == uint.MaxValue)
            {
                // Reached only when no surplus was removed; the marker becomes 1, so at most one
                // object is created and any already present are kept.
                desiredCount = 1;
            }

            if (existingCount < desiredCount && !duringLotPlacement)
            {
                // Stops at the first object the engine cannot place and destroys it, so fewer than
                // desiredCount objects may exist afterwards; each placed object becomes the one to
                // avoid for the next.
                for (; existingCount < desiredCount; existingCount++)
                {
                    obj = GlobalFunctions.CreateObjectOutOfWorld(instanceName, version);

                    ObjectGuid guidToAvoid = ObjectGuid.InvalidObjectGuid;
                    if (lastPlacedObject != null)
                    {
                        guidToAvoid = lastPlacedObject.ObjectId;
                    }

                    Vector3 position = Vector3.Invalid;
                    Quaternion rotation = Quaternion.Identity;
                    bool success = World.FindGoodLocationForSpecialLotObject(obj.ObjectId.Value, guidToAvoid.Value, LotId, ref position, ref rotation);
                    if (success == false)
                    {
                        obj.Destroy();
                        break;
                    }
                    obj.SetPosition(position);
                    obj.SetRotation(Quaternion.GetAngle(rotation));

                    obj.AddToWorld();
                    lastPlacedObject = obj;
                }
            }

            return lastPlacedObject;
        }
        /// <summary>
        /// Passes false for bForceIncludeSpawners, so qualifying spawners are preserved.
        /// </summary>
        public void Bulldoze(bool bAllowDestruction, bool bRestartLotRenderer)
        {
            Bulldoze(bAllowDestruction, bRestartLotRenderer, false);
        }
        /// <summary>
        /// Passes true, so required lot objects are ensured again after bulldozing unless the
        /// bulldoze leaves the lot empty.
        /// </summary>
        public void Bulldoze(bool bAllowDestruction, bool bRestartLotRenderer, bool bForceIncludeSpawners)
        {
            Bulldoze(bAllowDestruction, bRestartLotRenderer, bForceIncludeSpawners, true);
        }
        /// <summary>
        /// Bulldozes the lot through the engine while keeping qualifying spawners, then resets lot
        /// state. Seasonal lot markers are destroyed first in every case.
        /// </summary>
        public void Bulldoze(bool bAllowDestruction, bool bRestartLotRenderer, bool bForceIncludeSpawners, bool bAllowEnsureObjects)
        {
            foreach (SeasonalLotMarker lotMarker in GetObjects<SeasonalLotMarker>())
            {
                lotMarker.Destroy();
            }

            // First we need to move all the spawners off the lot as we don't actually destroy them
            List<SpawnerBase> spawners = null;
            Vector3[] positions = null;
            // Spawners that stay after a bulldoze and sit on level zero or above are moved out of
            // the world during the engine call, then put back at their saved positions;
            // positions[i] pairs with spawners[i].
            if (!bForceIncludeSpawners)
            {
                spawners = GetObjects<SpawnerBase>(ShouldKeepSpawnerAfterBulldoze);
                positions = new Vector3[spawners.Count];
                for (int i = 0; i < spawners.Count; i++)
                {
                    positions[i] = spawners[i].Position;
                    spawners[i].SetPosition(Vector3.OutOfWorld);
                }
            }

            RealEstateManager.OnLotBulldozed(this);
            // Emptiness is sampled before the engine bulldoze and only when destruction is
            // allowed, so bLotIsEmpty describes the lot as it was before clearing.
            bool bLotIsEmpty = bAllowDestruction && World.LotIsEmpty(LotId);
            World.BulldozeLot(LotId, bAllowDestruction, bRestartLotRenderer);

            if (spawners != null)
            {
                for (int i = 0; i < spawners.Count; i++)
                {
                    spawners[i].SetPosition(positions[i]);
                }
            }

            if (mSavedData.mOpportunityHelper != null)
            {
                mSavedData.mOpportunityHelper.CancelOpportunity();
            }

            // Virtual occupants are removed only for destructive bulldozes; these calls pass the
            // lot's own lists, which the list overloads copy before iterating.
            if (bAllowDestruction)
            {
                if ((mVirtualSlotHouseholds != null) && (mVirtualSlotHouseholds.Count > 0))
                {
                    VirtualMoveOut(mVirtualSlotHouseholds);
                }
                if ((mVirtualSlotSims != null) && (mVirtualSlotSims.Count > 0))
                {
                    VirtualMoveOut(mVirtualSlotSims);
                }
            }

            mImportedDoorList = null;
            mImportedResidentList = null;
            mImportedDoorIsHouseholdList = null;

            // Community lots have their commercial subtype reset to a fixed value.
            if (IsCommunityLot)
            {
                CommercialLotSubType = CommercialLotSubType.RetailLotSubType_CybrusLot;
            }

            // The empty-lot branch destroys the houseboat and removes hot spots or dead zones.
            // Every other case, including every non-destructive bulldoze, notifies occupations,
            // ensures lot objects again if allowed, and blanks the name and description.
            if (bLotIsEmpty)
            {
                // We aren't going to destroy the pool ourselves, so we have to tell the houseboat it was destroyed out-of-band
                if (IsHouseboatLot())
                {
                    Houseboat houseboat = GetHouseboat();
                    if (houseboat != null)
                    {
                        houseboat.Destroy();
                    }
                }

                Autonomy.MetaAutonomyManager.RemoveHotSpotsOrDeadZoneIfNecessary(this);
            }
            else
            {
                Occupation.OnBulldozeLot(this);
                if (bAllowEnsureObjects)
                {
                    EnsureLotObjects();
                }
                // Clear out old information about the lot
                Name = "";
                Description = "";
            }
        }
        /// <summary>
        /// Default bulldoze: no destruction, renderer restarted, spawners preserved, lot objects
        /// ensured again.
        /// </summary>
        public void Bulldoze()
        {
            Bulldoze(false, true);
        }
        /// <summary>
        /// Keeps only spawners flagged to stay that are at level zero or above.
        /// </summary>
        bool ShouldKeepSpawnerAfterBulldoze(SpawnerBase spawner)
        {
            return spawner.StaysAfterBulldoze && (spawner.Level >= 0);
        }
        /// <summary>
        /// Depth-first search from the given room through doors. It returns true as soon as a
        /// door's adjoining room is 0, which this code treats as outside. A door leads further only
        /// if every Room-definition connection it reports is 0. roomsChecked prevents revisits, so
        /// the search returns false once no new rooms remain.
        /// </summary>
        bool IsRoomConnectedToWorldDirectlyOrByOutdoorOnlyDoors(int placementRoomId)
        {
            Stack<int> stack = new Stack<int>();
            List<int> roomsChecked = new List<int>();

            stack.Push(placementRoomId);
            roomsChecked.Add(placementRoomId);

            while (stack.Count > 0)
            {
                int roomToCheck = stack.Pop();
                List<Door> doors = GetObjectsInRoom<Door>(roomToCheck);
                foreach (Door door in doors)
                {
                    int secondaryRoomId = door.GetAdjoiningRoom(roomToCheck, eRoomDefinition.Outside);
                    if (secondaryRoomId == 0)
                    {
                        return true;
                    }
                    else if (!roomsChecked.Contains(secondaryRoomId))
                    {
                        int[] roomConnections = door.GetRoomConnections(eRoomDefinition.Room);

                        bool bOutdoorOnlyDoor = true;
                        // The loop stops at the first nonzero connection; an empty connection
                        // array leaves the door treated as outdoor-only.
                        for (int i = 0; bOutdoorOnlyDoor && i < roomConnections.Length; i++)
                        {
                            bOutdoorOnlyDoor = bOutdoorOnlyDoor && roomConnections[i] == 0;
                        }

                        if (bOutdoorOnlyDoor)
                        {
                            stack.Push(secondaryRoomId);
                            roomsChecked.Add(secondaryRoomId);
                        }
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Returns the room on the inside of a door, or kInvalidRoomId. Both connection arrays need
        /// at least two entries. With outside connections {0, 5} the result is 5. With {3, 5} it
        /// returns 5 only if the door's first Room-definition connection is 0 and room 3 reaches
        /// outside through outdoor-only doors; the mirrored check may instead return 3.
        /// </summary>
        public int GetRoomConnectedToOutside(Door door)
        {
            if (door != null)
            {
                int[] roomConnections = door.GetRoomConnections(eRoomDefinition.Outside);
                int[] structureConnections = door.GetRoomConnections(eRoomDefinition.Room);
                if (roomConnections.Length >= 2 && structureConnections.Length >= 2)
                {
                    // direct connection: one side of the door is outside, the other is not
                    if (roomConnections[0] == 0)
                    {
                        return roomConnections[1];
                    }
                    else if (roomConnections[1] == 0)
                    {
                        return roomConnections[0];
                    }
                    // door opens/connects to another room that may also open onto the outside
                    else if (structureConnections[0] == 0 && IsRoomConnectedToWorldDirectlyOrByOutdoorOnlyDoors(roomConnections[0]))
                    {
                        return roomConnections[1];
                    }
                    else if (structureConnections[1] == 0 && IsRoomConnectedToWorldDirectlyOrByOutdoorOnlyDoors(roomConnections[1]))
                    {
                        return roomConnections[0];
                    }
                }
            }

            return kInvalidRoomId;
        }
        /// <summary>
        /// Scores a room as the front-door room; lower is better and float.MaxValue means unusable.
        /// The starting room and the rooms connected to it are walked until the summed tile
        /// quadrants reach kFrontRoomTotalQuadrantCount or no rooms remain.
        /// </summary>
        public float ValidateRoomForFrontDoor(int roomId, int level)
        {
            const float roomNotSuitable = float.MaxValue;

            //bail if invalid room, or foyer(0) and no electronic gates
            if (roomId == kInvalidRoomId || (roomId == 0 && (Queries.CountObjects<IElectronicGate>(this, roomId) == 0))) return roomNotSuitable;

            // If all three weights are zero, every valid room scores 0, which also avoids dividing
            // by zero below.
            float totalDesireWeight = kFrontRoomInitialRoomDesiredWeight + kFrontRoomTotalWeight + kFrontRoomConnectedWeight;
            if (totalDesireWeight == 0)
                return 0.0f;

            Dictionary<int, uint> checkedRooms = new Dictionary<int, uint>();
            Stack<int> roomsToCheck = new Stack<int>();

            roomsToCheck.Push(roomId);

            uint totalQuadrantCount = 0;
            uint initialQuadrantCount = 0;
            int connectedRoomCount = 0;
            // Rooms are marked checked only when popped, so a room reachable from two rooms
            // visited before it is popped can be pushed, counted and sized twice.
            while ((totalQuadrantCount < kFrontRoomTotalQuadrantCount) && roomsToCheck.Count > 0)
            {
                int roomToCheck = roomsToCheck.Pop();
                EnvironmentRoomInfo info = World.GetInformationAboutRoom(mLotId, roomToCheck);
                uint numRoomQuadrants = info.roomData.sizeInTileQuadrants;
                totalQuadrantCount += numRoomQuadrants;

                // Only the starting room is recorded here: if it has no valid neighbours, the walk
                // ends with connectedRoomCount still 0.
                if (connectedRoomCount == 0)
                {
                    initialQuadrantCount = numRoomQuadrants;
                }

                checkedRooms[roomToCheck] = numRoomQuadrants;

                int[] connectedRooms = World.GetConnectedRooms(mLotId, roomToCheck, level);
                for (int i = 0, count = connectedRooms.Length; i < count; i++)
                {
                    int connectedRoomId = connectedRooms[i];
                    // Neighbour ids of 0 are skipped, so the walk never passes through room 0 and
                    // room 0 adds nothing to the counts.
                    if (connectedRoomId == kInvalidRoomId || connectedRoomId == 0) continue; //ignore invalid rooms and foyer

                    if (!checkedRooms.ContainsKey(connectedRoomId))
                    {
                        connectedRoomCount++;
                        roomsToCheck.Push(connectedRoomId);
                    }
                }
            }

            // A walked area that is too small or too few connected rooms rejects the room, as does
            // any toilet, urinal, bathtub or shower in the starting room.
            if ((totalQuadrantCount < kFrontRoomMinTotalQuadrantCount) || (connectedRoomCount < kFrontRoomMinConnectedRoomCount))
            {
                return roomNotSuitable;
            }

            if ((Queries.CountObjects<IToiletOrUrinal>(this, roomId) > 0)   ||
                (Queries.CountObjects<IBathtub>(this, roomId) > 0)          ||
                (Queries.CountObjects<IShower>(this, roomId) > 0)
                )
            {
                return roomNotSuitable;
            }

            // Each ratio is capped at 1 and is 0 when its target constant is 0, then scaled by its
            // weight.
            float percentDesiredInitialQuadrantCount = kFrontRoomInitialRoomDesiredQuadrantCount != 0 ? Math.Min(((float)initialQuadrantCount / kFrontRoomInitialRoomDesiredQuadrantCount), 1.0f) : 0;
            percentDesiredInitialQuadrantCount *= kFrontRoomInitialRoomDesiredWeight;

            float percentCheckedQuadrantCount = kFrontRoomTotalQuadrantCount != 0 ? Math.Min(((float)totalQuadrantCount / kFrontRoomTotalQuadrantCount), 1.0f) : 0;
            percentCheckedQuadrantCount *= kFrontRoomTotalWeight;

            float percentConnectedRoomCount = kFrontRoomDesiredConnectedRoomCount != 0 ? Math.Min(((float)connectedRoomCount / kFrontRoomDesiredConnectedRoomCount), 1.0f) : 0;
            percentConnectedRoomCount *= kFrontRoomConnectedWeight;

            // Suitability is the weighted average of the capped ratios, mapped linearly so that 1
            // gives -W and 0 gives +W, where W is kFrontRoomSuitabilityWeight. Example: with
            // weights 1, 1, 1 and ratios 0.5, 1, 1, suitability is 2.5/3 ≈ 0.83; with W = 10 the
            // score is -10 + 0.17 × 20 ≈ -6.7.
            float suitability = (percentDesiredInitialQuadrantCount + percentCheckedQuadrantCount + percentConnectedRoomCount) / totalDesireWeight;
            return (-kFrontRoomSuitabilityWeight) + (1.0f - suitability) * (2.0f * kFrontRoomSuitabilityWeight);
        }
    }
}
