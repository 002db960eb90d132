/*
 * Keeps a static registry of lots, indexed by lot id and also held in a list in the order they
 * arrive. Lots enter it when the engine passes each one to AddObjectResourceCallback, or through a
 * rescan of the engine's object table that runs when the registry is empty or a lookup misses.
 * Most query helpers walk AllLots, skip the world lot, and then filter by community status,
 * autonomy type, distance or a caller's predicate. A separate active-lot slot can be locked so
 * that ordinary sets are ignored. Entering and leaving build/buy mode update a mode flag and lot
 * and raise events. The remaining methods use sims and the active household to cycle the selected
 * sim, adjust game speed, set display levels and replan routes.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Utilities;
using Sims3.UI;

namespace Sims3.Gameplay.Core
{
    /// <summary>
    /// Every member is static, so all callers share one registry, one active lot and one build/buy
    /// state.
    /// </summary>
    public class LotManager
    {
        [Tunable, TunableComment("Chance (percent) that a teen learns of the teen hangout when chatting with another teen")]
        public static float kChanceToLearnTeenHangoutWhenChatting = 10f;
        /// <summary>
        /// Used by FindPlaceOutsideLot as the distance past a corner, measured along the horizontal
        /// direction from the lot's position to that corner.
        /// </summary>
        [Tunable, TunableComment("How far outside a lot's corner FindPlaceOutsideLot puts its point")]
        public static float kDistanceOutsideLot = 5f;

        /// <summary>
        /// SetWallsViewMode stores any uint without checking it against these three values;
        /// sWallsViewMode starts at kWallsUp.
        /// </summary>
        public const uint kWallsUp = 300u;
        public const uint kWallsCutaway = 301u;
        public const uint kWallsDown = 302u;

        /// <summary>
        /// sLots and sAllLots are kept in step: AddObjectResourceCallback adds to both only for a
        /// new id, and RemoveLot removes from both. Queries that take the first match return the
        /// earliest-registered lot because of the list's order. So do nearest and farthest searches
        /// on ties, because they use strict comparisons.
        /// </summary>
        private static Dictionary<ulong, Lot> sLots = new Dictionary<ulong, Lot>();
        private static List<Lot> sAllLots = new List<Lot>();
        /// <summary>
        /// Holds the most recent lot reported with IsWorldLot; it can be null until such a lot is
        /// registered.
        /// </summary>
        private static Lot sWorldLot;
        private static Lot sActiveLot;
        /// <summary>
        /// While true, SetActiveLot ignores calls that are not forced; RemoveLot clears it when it
        /// removes the active lot.
        /// </summary>
        private static bool sActiveLotLocked;
        private static uint sWallsViewMode = kWallsUp;
        private static Ocean sOcean;

        public static bool sIsBuildBuyModeOn;
        public static Lot sActiveBuildBuyLot;
        public static bool sWorldHasDiveLots;
        public static bool sDebugShowLotLocalizationKeys;
        public static bool sAlwaysAllowUserToMoveObjects;
        public static bool DisplayLotTooltip = true;
        public static List<AlarmManager> sDebugDestroyedAlarmManagers;
        public static Lot FocusLot;

        public static event VoidEventHandler EnteringBuildBuyMode;
        public static event VoidEventHandler ExitingBuildBuyMode;

        // The engine hands each lot it loads to the gameplay through here.
        public static void AddObjectResourceCallback(Lot lot)
        {
            // A null lot is ignored, so DiscoverLots and the engine callback can pass anything
            // without checks.
            if (lot == null)
            {
                return;
            }
            // This runs before the duplicate check, so handing in the world lot again still
            // refreshes sWorldLot.
            if (lot.IsWorldLot)
            {
                sWorldLot = lot;
            }
            // When an id is already present, the lot stored first is kept and the later one is not
            // added to either collection.
            if (!sLots.ContainsKey(lot.LotId))
            {
                sLots[lot.LotId] = lot;
                sAllLots.Add(lot);
            }
        }

        public static void RemoveLot(Lot lot)
        {
            if (lot == null)
            {
                return;
            }
            sLots.Remove(lot.LotId);
            sAllLots.Remove(lot);
            if (sWorldLot == lot)
            {
                sWorldLot = null;
            }
            // Removing the active lot also drops the lock, so the next unforced SetActiveLot is
            // not silently ignored.
            if (sActiveLot == lot)
            {
                sActiveLot = null;
                sActiveLotLocked = false;
            }
        }

        // Lots the engine has made but not handed in yet are picked up from its object table.
        private static void DiscoverLots()
        {
            // Rescans every lot that is not destroyed. The duplicate check in
            // AddObjectResourceCallback means only lots not yet registered are added.
            foreach (Lot lot in Queries.GetObjects<Lot>())
            {
                if (!lot.HasBeenDestroyed)
                {
                    AddObjectResourceCallback(lot);
                }
            }
        }

        public static Dictionary<ulong, Lot>.ValueCollection Lots
        {
            get
            {
                // Discovery runs only while the registry is empty; after that, new lots appear
                // only when handed in or when a GetLot miss triggers a rescan.
                if (sAllLots.Count == 0)
                {
                    DiscoverLots();
                }
                // Returns the dictionary's live value view, so it reflects later additions and
                // removals.
                return sLots.Values;
            }
        }

        public static List<Lot> AllLots
        {
            get
            {
                if (sAllLots.Count == 0)
                {
                    DiscoverLots();
                }
                // Returns the registry's own list rather than a copy, so any change a caller makes
                // to it changes the registry.
                return sAllLots;
            }
        }

        public static List<Lot> AllLotsWithoutCommonExceptions
        {
            get
            {
                List<Lot> lots = new List<Lot>();
                foreach (Lot lot in AllLots)
                {
                    // Builds a new list on each read, leaving out the world lot and houseboat
                    // lots.
                    if (!lot.IsWorldLot && !lot.IsHouseboatLot())
                    {
                        lots.Add(lot);
                    }
                }
                return lots;
            }
        }

        // Every sim instantiated in the world.
        public static List<Sim> Actors
        {
            // Scans the engine's object table and builds a new list on every read, skipping
            // destroyed sims.
            get
            {
                List<Sim> actors = new List<Sim>();
                foreach (Sim sim in Queries.GetObjects<Sim>())
                {
                    if (!sim.HasBeenDestroyed)
                    {
                        actors.Add(sim);
                    }
                }
                return actors;
            }
        }

        public static Lot ActiveLot
        {
            get { return sActiveLot; }
            // Goes through the unforced path, so assignments made while the lot is locked are
            // dropped without notice.
            set { SetActiveLot(value, false); }
        }

        public static bool ActiveLotLocked
        {
            get { return sActiveLotLocked; }
        }

        public static Ocean OceanObject
        {
            get
            {
                // Caches the first Ocean found and queries again only when none is cached or the
                // cached one is destroyed. When the world has no ocean, this returns null and
                // repeats the query on every read.
                if (sOcean == null || sOcean.HasBeenDestroyed)
                {
                    Ocean[] oceans = Queries.GetObjects<Ocean>();
                    sOcean = oceans.Length > 0 ? oceans[0] : null;
                }
                return sOcean;
            }
        }

        public static Lot TeenHangout
        {
            get
            {
                foreach (Lot lot in AllLots)
                {
                    // Returns the first Hangout-type lot in registration order, or null if there
                    // is none.
                    if (!lot.IsWorldLot && lot.GetMetaAutonomyType == Lot.MetaAutonomyType.Hangout)
                    {
                        return lot;
                    }
                }
                return null;
            }
        }

        public static Lot GetLot(ulong lotId)
        {
            Lot lot;
            // On a miss, runs a full rescan and then looks up once more; the result is still null
            // when no lot has that id.
            if (!sLots.TryGetValue(lotId, out lot))
            {
                DiscoverLots();
                sLots.TryGetValue(lotId, out lot);
            }
            return lot;
        }

        public static Lot GetWorldLot()
        {
            // Rescans while no world lot is known. The result is still null if the scan finds
            // none.
            if (sWorldLot == null)
            {
                DiscoverLots();
            }
            return sWorldLot;
        }

        public static ObjectGuid GetLotObjectGuid(ulong lotId)
        {
            Lot lot = GetLot(lotId);
            // An unknown id yields InvalidObjectGuid instead of null.
            return lot != null ? lot.ObjectId : ObjectGuid.InvalidObjectGuid;
        }

        public static bool IsPointOnLot(Lot lot, Vector3 point)
        {
            // The lot must not be null, since Corners is read without a check. The corners are
            // taken as an ordered outline in the x-z plane, and y is ignored.
            Corners corners = lot.Corners;
            if (corners == null)
            {
                return false;
            }
            float sign = 0f;
            for (int i = 0; i < 4; i++)
            {
                Vector3 a = corners[i];
                Vector3 b = corners[(i + 1) % 4];
                // This is the 2D cross product of edge a→b with a→point; its sign tells which side
                // of the edge the point lies on. Take corners (0,0),(10,0),(10,10),(0,10) as
                // (x,z). The point (5,5) gives 50 on every edge, so it is inside. The point (15,5)
                // gives 50 on the first edge and −50 on the second, so it is outside.
                float cross = (b.x - a.x) * (point.z - a.z) - (b.z - a.z) * (point.x - a.x);
                if (cross == 0f)
                {
                    // A zero cross product means the point lies on that edge's line. Skipping it
                    // counts edge points as on the lot.
                    continue;
                }
                if (sign == 0f)
                {
                    sign = cross;
                }
                else if ((sign > 0f) != (cross > 0f))
                {
                    return false;
                }
            }
            return true;
        }

        public static Lot GetLotAtPoint(Vector3 point)
        {
            foreach (Lot lot in AllLots)
            {
                if (!lot.IsWorldLot && IsPointOnLot(lot, point))
                {
                    return lot;
                }
            }
            // When no other lot contains the point, this returns the cached world lot, which may
            // be null.
            return sWorldLot;
        }

        public static List<Lot> GetCommercialLots(CommercialLotSubType subType)
        {
            // Wraps the single sub-type in a list and reuses the list overload.
            List<CommercialLotSubType> subTypes = new List<CommercialLotSubType>();
            subTypes.Add(subType);
            return GetCommercialLots(subTypes);
        }

        public static List<Lot> GetCommercialLots(List<CommercialLotSubType> subTypes)
        {
            List<Lot> lots = new List<Lot>();
            foreach (Lot lot in AllLots)
            {
                // Only community lots are matched, whatever sub-types are passed in.
                if (!lot.IsWorldLot && lot.IsCommunityLot && subTypes.Contains(lot.CommercialLotSubType))
                {
                    lots.Add(lot);
                }
            }
            return lots;
        }

        public static List<Lot> GetAllCommunityLots()
        {
            List<Lot> lots = new List<Lot>();
            foreach (Lot lot in AllLots)
            {
                if (!lot.IsWorldLot && lot.IsCommunityLot)
                {
                    lots.Add(lot);
                }
            }
            return lots;
        }

        public static List<Lot> FindAllLotsOfType(Lot.MetaAutonomyType type)
        {
            List<Lot> lots = new List<Lot>();
            foreach (Lot lot in AllLots)
            {
                if (!lot.IsWorldLot && lot.GetMetaAutonomyType == type)
                {
                    lots.Add(lot);
                }
            }
            return lots;
        }

        public static Lot FindLotWithAddressLocalizationKey(string key)
        {
            foreach (Lot lot in AllLots)
            {
                // Uses string value equality, so a null key matches lots whose key is null.
                if (!lot.IsWorldLot && lot.AddressLocalizationKey == key)
                {
                    return lot;
                }
            }
            return null;
        }

        public static Lot GetBaseCampLot()
        {
            foreach (Lot lot in AllLots)
            {
                // Lots flagged as future base camps are left out here and found by
                // GetBaseCampLotFuture instead.
                if (!lot.IsWorldLot && lot.IsBaseCampLotType && !lot.IsFutureBaseCampLotType)
                {
                    return lot;
                }
            }
            return null;
        }

        public static Lot GetBaseCampLotFuture()
        {
            foreach (Lot lot in AllLots)
            {
                if (!lot.IsWorldLot && lot.IsFutureBaseCampLotType)
                {
                    return lot;
                }
            }
            return null;
        }

        public static List<Lot> LotsWithinRadialRange(Vector2 center, float radius)
        {
            List<Lot> lots = new List<Lot>();
            float radiusSqr = radius * radius;
            foreach (Lot lot in AllLots)
            {
                if (lot.IsWorldLot)
                {
                    continue;
                }
                Vector3 pos = lot.Position;
                float dx = pos.x - center.x;
                // The Vector2's y component is compared against the lot's z, so this measures on
                // the ground plane.
                float dz = pos.z - center.y;
                // Compares squared distances from the lot's position, and the boundary is
                // inclusive. With center (0,0) and radius 10, a lot at x 6, z 8 gives 36+64=100,
                // which is not above 100, so it is included. A negative radius squares to the same
                // range as its positive value.
                if (dx * dx + dz * dz <= radiusSqr)
                {
                    lots.Add(lot);
                }
            }
            return lots;
        }

        public static Lot GetNearestLot(Vector3 position)
        {
            return GetNearestLot(position, null, false);
        }

        public static Lot GetNearestLot(Vector3 position, List<Lot> excludedLots, bool excludeHouseboatLots)
        {
            Lot nearest = null;
            float best = float.MaxValue;
            foreach (Lot lot in AllLots)
            {
                if (lot.IsWorldLot || (excludedLots != null && excludedLots.Contains(lot)) || (excludeHouseboatLots && lot.IsHouseboatLot()))
                {
                    continue;
                }
                // The squared distance includes the height difference. Because of the strict
                // comparison, the first lot at the best distance wins. The result is null when
                // every lot is excluded.
                float distance = (lot.Position - position).LengthSqr();
                if (distance < best)
                {
                    best = distance;
                    nearest = lot;
                }
            }
            return nearest;
        }

        public static Lot GetNearestLot(Vector3 position, out Vector3 corner, bool includeResidentialLots, bool includeCommunityLots, TerrainType terrainTypes, sbyte[] levels)
        {
            // When no lot qualifies, corner stays at the input position and the method returns
            // null.
            corner = position;
            Lot nearest = null;
            float best = float.MaxValue;
            foreach (Lot lot in AllLots)
            {
                if (lot.IsWorldLot || (!includeResidentialLots && lot.IsResidentialLot) || (!includeCommunityLots && lot.IsCommunityLot))
                {
                    continue;
                }
                Vector3 lotCorner;
                // The lot's GetClosestCornerToPoint supplies both the distance used for ranking
                // and the corner reported to the caller.
                float distance = lot.GetClosestCornerToPoint(position, out lotCorner);
                if (distance < best)
                {
                    best = distance;
                    nearest = lot;
                    corner = lotCorner;
                }
            }
            if (levels != null && levels.Length > 0)
            {
                // Only the first element of levels is written, and always with 0.
                levels[0] = 0;
            }
            return nearest;
        }

        public static Lot GetFarthestLot(Lot lot)
        {
            return GetFarthestLot(lot, null, false);
        }

        public static Lot GetFarthestLot(Lot fromLot, Sim sim, bool skipSimHome)
        {
            // A null fromLot measures from the world origin.
            Vector3 from = (fromLot != null) ? fromLot.Position : Vector3.Zero;
            Lot farthest = null;
            // Starting at −1 lets a lot at distance 0 still be chosen.
            float best = -1f;
            foreach (Lot lot in AllLots)
            {
                // The sim's home is skipped only when skipSimHome is set and a sim is given.
                // Houseboat lots and fromLot are always skipped.
                if (lot.IsWorldLot || lot == fromLot || lot.IsHouseboatLot() || (skipSimHome && sim != null && lot == sim.LotHome))
                {
                    continue;
                }
                float distance = (lot.Position - from).LengthSqr();
                if (distance > best)
                {
                    best = distance;
                    farthest = lot;
                }
            }
            return farthest;
        }

        public static Lot SelectRandomLot(Predicate<Lot> test)
        {
            List<Lot> lots = new List<Lot>();
            foreach (Lot lot in AllLots)
            {
                if (!lot.IsWorldLot && (test == null || test(lot)))
                {
                    lots.Add(lot);
                }
            }
            // A null test accepts every lot except the world lot. The result is null when nothing
            // qualifies.
            return lots.Count > 0 ? RandomUtil.GetRandomObjectFromList(lots) : null;
        }

        public static Lot SelectRandomLotForNPCMoveIn(Predicate<Lot> test)
        {
            return SelectRandomLot(delegate (Lot lot)
            {
                // Requires an empty residential lot that is not a houseboat, then applies the
                // caller's test. SelectRandomLot already removes the world lot.
                return lot.IsResidentialLot && lot.Household == null && !lot.IsHouseboatLot() && (test == null || test(lot));
            });
        }

        public static bool FindPlaceOutsideLot(Lot lot, ref uint attempt, ref Vector3 position)
        {
            if (lot == null || lot.IsWorldLot || lot.Corners == null)
            {
                return false;
            }
            // attempt picks the corner as attempt mod 4, so callers passing the same variable
            // again get successive corners. For example, 5 picks corner 1 and leaves attempt at 6.
            // Wrapping past uint.MaxValue continues the 3→0 cycle, because 2^32 is a multiple of
            // 4.
            Vector3 corner = lot.Corners[(int)(attempt % 4)];
            Vector3 outward = corner - lot.Position;
            outward.y = 0f;
            // If a corner coincides with the lot position, the direction stays zero and the result
            // is the corner itself.
            if (outward.LengthSqr() > 0f)
            {
                outward.Normalize();
            }
            position = corner + outward * kDistanceOutsideLot;
            attempt++;
            return true;
        }

        public static bool RoomIdIsOutside(int roomId)
        {
            // Room id 0 counts as outdoors.
            return roomId == 0;
        }

        public static bool LightingRoomIdIsOutside(Vector3 position)
        {
            return RoomIdIsOutside(World.GetRoomId(position));
        }

        public static void SetActiveLot(Lot lot, bool force)
        {
            // A forced set ignores the lock and leaves it in place.
            if (sActiveLotLocked && !force)
            {
                return;
            }
            sActiveLot = lot;
        }

        public static void LockActiveLot(Lot lot)
        {
            // Sets and locks in one step, replacing any lot that was already locked.
            sActiveLot = lot;
            sActiveLotLocked = true;
        }

        public static void UnlockActiveLot()
        {
            // The active lot is left unchanged; only later unforced sets take effect again.
            sActiveLotLocked = false;
        }

        public static Lot GetBuildBuyLot(Sim sim)
        {
            if (sim == null)
            {
                // Without a sim, falls back to the current build/buy lot and then to the active
                // lot. With a sim, uses its home, or else its current lot, which may be null.
                return sActiveBuildBuyLot ?? sActiveLot;
            }
            if (sim.LotHome != null)
            {
                return sim.LotHome;
            }
            return sim.LotCurrent;
        }

        public static void EnterBuildBuyMode(Lot lot, bool fromGameEntry)
        {
            // The flag and lot are set before the event is raised, so handlers see the new mode.
            sActiveBuildBuyLot = lot;
            sIsBuildBuyModeOn = true;
            // On game entry the active lot is left alone; otherwise it is forced past any lock. A
            // null lot still turns the mode on.
            if (lot != null && !fromGameEntry)
            {
                SetActiveLot(lot, true);
            }
            if (EnteringBuildBuyMode != null)
            {
                EnteringBuildBuyMode();
            }
        }

        public static void ExitBuildBuyMode()
        {
            // Handlers run while the mode flag and build/buy lot are still set. Purchases are
            // processed after that, and the state is cleared last.
            if (ExitingBuildBuyMode != null)
            {
                ExitingBuildBuyMode();
            }
            GameObject.DepreciateNewPurchasesAndSendBoughtEvent();
            sIsBuildBuyModeOn = false;
            sActiveBuildBuyLot = null;
        }

        public static bool FamilyFundsCanBeCharged(Lot lot, Household household)
        {
            // Null arguments fall back to the build/buy lot and the active household. The result
            // is true only when that lot belongs to that household.
            if (lot == null)
            {
                lot = sActiveBuildBuyLot;
            }
            if (household == null)
            {
                household = Household.ActiveHousehold;
            }
            return lot != null && household != null && lot.Household == household;
        }

        public static void SetWallsViewMode(uint mode)
        {
            sWallsViewMode = mode;
        }

        public static uint GetWallsViewMode()
        {
            return sWallsViewMode;
        }

        public static void SetAutoGameSpeed()
        {
            Sims3.SimIFace.Gameflow.GameSpeed speed = Gameflow.CurrentGameSpeed;
            // Any speed other than Normal or Paused is reset to Normal, so a paused game stays
            // paused.
            if (speed != Sims3.SimIFace.Gameflow.GameSpeed.Normal && speed != Sims3.SimIFace.Gameflow.GameSpeed.Paused)
            {
                Gameflow.SetGameSpeed(Sims3.SimIFace.Gameflow.GameSpeed.Normal, Gameflow.SetGameSpeedContext.Gameplay);
            }
        }

        public static void SetAutoGameSpeed(ServiceType service)
        {
            Household household = Household.ActiveHousehold;
            // Acts only when the active household's home is the active lot.
            if (household != null && household.LotHome != null && household.LotHome == sActiveLot)
            {
                SetAutoGameSpeed();
            }
        }

        public static void SelectNextSim()
        {
            SelectNextSim(false);
        }

        public static void SelectNextSim(bool force)
        {
            Household household = Household.ActiveHousehold;
            if (household == null)
            {
                return;
            }
            Sim current = PlumbBob.SelectedActor;
            // Works on a copy of the household's sims, so selection changes during the loop cannot
            // disturb the iteration.
            List<Sim> sims = new List<Sim>(household.Sims);
            // The start index is −1 when nothing is selected or the selected sim is not in this
            // household, so the search begins at index 0.
            int start = (current != null) ? sims.IndexOf(current) : -1;
            for (int i = 1; i <= sims.Count; i++)
            {
                // Adding Count keeps the index non-negative before the modulo. With 3 sims and the
                // current one at index 2, the loop visits 0, 1 and then 2, which is skipped as
                // current. An empty household never enters the loop, so there is no modulo by
                // zero.
                Sim sim = sims[(start + i + sims.Count) % sims.Count];
                if (sim != current && sim.IsSelectable && !sim.HasBeenDestroyed)
                {
                    if (force)
                    {
                        PlumbBob.ForceSelectActor(sim);
                    }
                    else
                    {
                        PlumbBob.SelectActor(sim);
                    }
                    return;
                }
            }
        }

        public static void ShowTeenHangoutTNS(SimDescription informer)
        {
            Lot hangout = TeenHangout;
            if (hangout == null || informer == null)
            {
                return;
            }
            // Chooses the string form by the informer's sex and fills it with the informer and the
            // hangout's name.
            string text = Localization.LocalizeString(informer.IsFemale, "Gameplay/Core/LotManager:TeenHangoutTNS", new object[] { informer, hangout.Name });
            StyledNotification.Show(new StyledNotification.Format(text, StyledNotification.NotificationStyle.kGameMessagePositive));
        }

        public static void OnMovedInVacationWorld(Lot oldLotHome, Lot newLotHome)
        {
            // Moves the active lot to the new home only if it was the old home or unset, and
            // forces past the lock.
            if (sActiveLot == oldLotHome || sActiveLot == null)
            {
                SetActiveLot(newLotHome, true);
            }
        }

        public static int GetBestLevelToDisplayForSim(Sim sim, Lot lot)
        {
            // Returns the sim's level only when the sim stands on that lot; otherwise it returns
            // ground level 0.
            if (sim != null && lot != null && sim.LotCurrent == lot)
            {
                return sim.Level;
            }
            return 0;
        }

        public static void SetBestDisplayLevelForSim(Sim sim)
        {
            Lot lot = (sim != null) ? sim.LotCurrent : null;
            // Null and world lots are skipped. Since the lot is the sim's current lot, this sets
            // the sim's own level.
            if (lot != null && !lot.IsWorldLot)
            {
                lot.SetDisplayLevel(GetBestLevelToDisplayForSim(sim, lot));
            }
        }

        public static void LotChangeDisplayLevel(Lot lot, bool goingUp)
        {
            if (lot != null)
            {
                World.LotChangeDisplayLevel(lot.LotId, goingUp);
            }
        }

        public static void PlaceObjectOnLot(GameObject obj, ObjectGuid id)
        {
            if (obj == null)
            {
                return;
            }
            // The target is the first lot containing the object's position, or else the world lot;
            // nothing happens if even that is null.
            Lot lot = GetLotAtPoint(obj.Position);
            if (lot != null)
            {
                // A ref argument must be a variable of exactly the parameter's type, so the object
                // is first copied into an IGameObject local. Anything written back to that local
                // is discarded.
                IGameObject scriptObject = obj;
                lot.AddObjectToLot(ref scriptObject, id);
            }
        }

        public static void RemoveRoomLookAtAndValidate(GameObject obj, Lot lot, int roomId)
        {
            if (lot != null && obj != null)
            {
                lot.RemoveRoomLookAt(obj, roomId);
            }
        }

        public static void TurnOffDisturbingElectronics(Lot lot, int roomId)
        {
            if (lot == null)
            {
                return;
            }
            // Turns off only the objects the query returns for this lot and room.
            foreach (IDisturbingElectronicObject obj in Queries.GetObjects<IDisturbingElectronicObject>(lot, roomId))
            {
                obj.TurnOff();
            }
        }

        public static void ForceReplanOfAllSimRoutes()
        {
            foreach (Sim sim in Actors)
            {
                // Sims with no routing component or no current route are skipped.
                Route route = (sim.RoutingComponent != null) ? sim.RoutingComponent.GetCurrentRoute() : null;
                if (route != null)
                {
                    route.Replan();
                }
            }
        }
    }
}
