/*
 * Holds the nested helper types of the partial Lot class. OpportunityHelper ends a lot's location
 * opportunity and notifies the player when it expires. The LotSubTypeData classes read lot
 * sub-type metadata from XML rows, including which worlds and world types allow each sub-type.
 * ObjectCache groups a lot's objects by room and carries a version counter. Two comparators order
 * lots, one by distance and one by count. A persistable helper removes or resets sims after a
 * houseboat is uninstalled. WorldLot is a Lot whose object queries draw on the global object set,
 * keeping non-sim objects and only those sims whose current lot is the world lot.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;

namespace Sims3.Gameplay.Core
{
    public partial class Lot : GameObject, IMetaObject, ICanHaveInvalidObjectId, ISupportMapTags, IGameObject,
        IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
    {
        private partial class OpportunityHelper
        {
            /// <summary>
            /// First checks whether any active-household sim currently holds a special opportunity
            /// with this helper's Guid. If one does, an expiry notification is shown. Deactivation
            /// happens in both cases.
            /// </summary>
            private void OpportunityTimedOut()
            {
                bool receivedOpportunity = false;
                if (null != Household.ActiveHousehold)
                {
                    foreach (Sim sim in Household.ActiveHousehold.AllActors)
                    {
                        if (null != sim.OpportunityManager)
                        {
                            Opportunity opportunity =
                                sim.OpportunityManager.GetActiveOpportunity(OpportunityCategory.Special);
                            if (null != opportunity && opportunity.Guid == OpportunityType)
                            {
                                receivedOpportunity = true;
                                // Stopping at the first match means at most one notification is
                                // shown, however many sims hold the opportunity.
                                break;
                            }
                        }
                    }
                }

                if (receivedOpportunity)
                {
                    // The opportunity's name comes from its static definition, not from the sim's
                    // instance.
                    Opportunity staticOpportunity = OpportunityManager.GetStaticOpportunity(OpportunityType);
                    StyledNotification.Format format = new StyledNotification.Format(
                        Localization.LocalizeString("Core/Lot/Opportunity:Expired", staticOpportunity.Name),
                        StyledNotification.NotificationStyle.kSimTalking);
                    StyledNotification.Show(format);
                }

                DeactivateOpportunity();
            }

            /// <summary>
            /// Tears down the location-based opportunity for each active-household sim, then strips
            /// the DoLocationOpportunity motive from every sim on the lot. Only after that does it
            /// clear mActive and ask the lot to destroy this opportunity.
            /// </summary>
            private void DeactivateOpportunity()
            {
                if (null != Household.ActiveHousehold)
                {
                    foreach (Sim sim in Household.ActiveHousehold.AllActors)
                    {
                        if (null != sim.OpportunityManager)
                        {
                            sim.OpportunityManager.TearDownLocationBasedOpportunity(Lot);
                        }
                    }
                }

                foreach (Sim sim2 in Lot.GetSims())
                {
                    sim2.Motives.RemoveMotive(CommodityKind.DoLocationOpportunity);
                }

                mActive = false;
                Lot.DestroyOpportunity();
            }
        }

        public delegate void TriggerVolumeCallback(Sim actor);

        /// <summary>
        /// Base class for sub-type metadata, built from one database row. Subclasses set
        /// LocalizationStringKey.
        /// </summary>
        public abstract class LotSubTypeData
        {
            public string LocalizationStringKey;
            public bool IsVisible;
            public List<WorldType> WorldTypeAllowed;
            public List<WorldName> WorldAllowed;

            public LotSubTypeData(XmlDbRow row)
            {
                // WorldAllowed has three states. A WorldName of "None" gives an empty list, so
                // IsAllowedWorld denies every world. A row that parses to no entries gives null,
                // which allows every world. Otherwise the parsed list is used.
                if (row.GetString("WorldName") == "None")
                {
                    WorldAllowed = new List<WorldName>();
                }
                else
                {
                    ParserFunctions.TryParseCommaSeparatedList(row["WorldName"], out WorldAllowed, WorldName.Undefined);
                    if (WorldAllowed.Count == 0)
                    {
                        WorldAllowed = null;
                    }
                }

                // WorldType has no "None" case. IsAllowWorldType treats both null and an empty
                // list as allowing every type.
                ParserFunctions.TryParseCommaSeparatedList(row["WorldType"], out WorldTypeAllowed,
                    WorldType.Undefined);
                IsVisible = row.GetBool("Visible");
            }

            /// <summary>
            /// Unlike IsAllowWorldType, an empty list here means no world is allowed; only null
            /// means all are allowed.
            /// </summary>
            public bool IsAllowedWorld(WorldName worldName)
            {
                if (WorldAllowed == null)
                {
                    return true;
                }

                return WorldAllowed.Contains(worldName);
            }

            public bool IsAllowWorldType(WorldType type)
            {
                if (WorldTypeAllowed == null || WorldTypeAllowed.Count == 0)
                {
                    return true;
                }

                return WorldTypeAllowed.Contains(type);
            }
        }

        public class CommercialSubTypeData : LotSubTypeData
        {
            public CommercialLotSubType CommercialLotSubType;
            public bool AutoPlaceable;
            public bool HouseboatValid;
            public bool CanWorkOutOn;

            /// <summary>
            /// Only the localization key and CanWorkOutOn are read here. CommercialLotSubType,
            /// AutoPlaceable and HouseboatValid keep their default values unless set elsewhere.
            /// </summary>
            public CommercialSubTypeData(XmlDbRow row) : base(row)
            {
                LocalizationStringKey = "Gameplay/Excel/Venues/CommuntiyTypes:" + row["LocalizedNameKey"];
                CanWorkOutOn = row.GetBool("CanWorkOutOn");
            }
        }

        public class ResidentialSubTypeData : LotSubTypeData
        {
            public ResidentialLotSubType ResidentialLotSubType;

            public ResidentialSubTypeData(XmlDbRow row) : base(row)
            {
                LocalizationStringKey = "Gameplay/Excel/Venues/ResidentialTypes:" + row["LocalizedNameKey"];
            }
        }

        /// <summary>
        /// A non-generic interface, so caches for different T can be held side by side. The generic
        /// method lets callers ask for a typed list.
        /// </summary>
        private interface IObjectCache
        {
            List<T> GetObjectsInRoom<T>(int roomId) where T : class, IGameObject;
            void Refresh();
            void RefreshUsers();
            int Version { get; }
        }

        /// <summary>
        /// Caches a lot's objects of type T by room id. An object that connects rooms through a
        /// portal is listed under every room it connects.
        /// </summary>
        private class ObjectCache<T> : IObjectCache where T : class, IGameObject
        {
            private Dictionary<int, List<T>> mObjectCache;
            private Lot mLotOwner;
            /// <summary>
            /// Incremented by every Refresh and every RefreshUsers call, so holders can compare
            /// versions to detect a change.
            /// </summary>
            private int mVersion;

            public int Version => mVersion;

            public ObjectCache(Lot owner)
            {
                mObjectCache = new Dictionary<int, List<T>>();
                mLotOwner = owner;
                mVersion = 0;
                // The cache is filled on construction, so a new cache already has version 1 (0,
                // then incremented by Refresh).
                Refresh();
            }

            public void RefreshUsers()
            {
                mVersion++;
            }

            public void Refresh()
            {
                // Rebuilds from scratch each time, so objects that have left the lot or changed
                // rooms are dropped.
                mObjectCache.Clear();
                foreach (T obj in mLotOwner.GetObjects<T>())
                {
                    IPortalConnectionObject portalConnectedObj = obj as IPortalConnectionObject;
                    if (portalConnectedObj != null)
                    {
                        foreach (int roomId in portalConnectedObj.GetRoomConnections())
                        {
                            AddObjectToRoom(obj, roomId);
                        }
                    }
                    else
                    {
                        AddObjectToRoom(obj, obj.RoomId);
                    }
                }

                mVersion++;
            }

            private void AddObjectToRoom(T obj, int roomId)
            {
                // A room's list is created the first time an object lands in that room.
                if (!mObjectCache.ContainsKey(roomId))
                {
                    mObjectCache.Add(roomId, new List<T>());
                }

                mObjectCache[roomId].Add(obj);
            }

            public List<U> GetObjectsInRoom<U>(int roomId) where U : class, IGameObject
            {
                // The `as` cast succeeds only when U is exactly T, because List<T> is not
                // covariant. Then the cache's own list is returned, and changing it changes the
                // cache. For any other U, or a room with no entry, a new empty list is returned.
                return GetObjectsInRoom(roomId) as List<U> ?? new List<U>();
            }

            private List<T> GetObjectsInRoom(int roomId)
            {
                // A room with no entry yields null, which the caller above turns into an empty
                // list.
                mObjectCache.TryGetValue(roomId, out var value);
                return value;
            }
        }

        public struct LotMetrics
        {
            public int BedCount;
            public int FridgeCount;
            public bool Dirty;

            public bool HasBotBed;

            /// <summary>
            /// Every field starts at zero or false except Dirty, which the caller chooses.
            /// </summary>
            public LotMetrics(bool dirty)
            {
                BedCount = 0;
                FridgeCount = 0;
                Dirty = dirty;
                HasBotBed = false;
            }
        }

        /// <summary>
        /// Sorts lots by ascending Distance.
        /// </summary>
        public class NearbyLot : IComparable<NearbyLot>
        {
            public readonly Lot Lot;
            public readonly float Distance;

            public NearbyLot(Lot lot, float distance)
            {
                Lot = lot;
                Distance = distance;
            }

            /// <summary>
            /// For example, with this at 5 and other at 10 the result is -1, so the nearer lot
            /// sorts first. Equal distances return 0.
            /// </summary>
            public int CompareTo(NearbyLot other)
            {
                if (other.Distance > Distance)
                {
                    return -1;
                }

                if (other.Distance < Distance)
                {
                    return 1;
                }

                return 0;
            }
        }

        /// <summary>
        /// Saved with the game, it records the sim ids and the household id needed to clean up
        /// after a houseboat is uninstalled.
        /// </summary>
        [Persistable]
        internal class HouseboatUninstallHelper
        {
            internal List<ulong> Sims;
            internal ulong HouseholdId;

            internal HouseboatUninstallHelper()
            {
            }

            /// <summary>
            /// Yields the simulator thread once before starting and again after each created sim is
            /// handled. Ids without a description or a created sim are skipped.
            /// </summary>
            internal void DoHouseboatUninstallBehavior()
            {
                Simulator.Sleep(0u);
                foreach (ulong id in Sims)
                {
                    var desc = SimDescription.Find(id);

                    if (null != desc)
                    {
                        var sim = desc.CreatedSim;
                        if (null != sim)
                        {
                            var currentLot = sim.LotCurrent;
                            if (null != currentLot)
                            {
                                currentLot.LotId.ToString();
                                var _ = currentLot.Name;
                            }

                            // NPC sims of the recorded household are destroyed. Every other sim
                            // that has been created is reset in place.
                            if (sim.IsNPC && null != sim.Household && sim.Household.HouseholdId == HouseholdId)
                            {
                                sim.Destroy();
                            }
                            else
                            {
                                sim.SetObjectToReset();
                            }

                            Simulator.Sleep(0u);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sorts lots by descending mCount. With this at 3 and other at 7, 7.CompareTo(3) is 1, so
        /// the lot with the higher count comes first.
        /// </summary>
        public class LotComparator : IComparable
        {
            internal Lot mLot;
            internal uint mCount;

            internal LotComparator(Lot l, uint count)
            {
                mLot = l;
                mCount = count;
            }

            public int CompareTo(object obj)
            {
                LotComparator otherLot = obj as LotComparator;
                return otherLot.mCount.CompareTo(mCount);
            }
        }

        public delegate bool OnAllowedInRoomCheck(int srcRoom, Sim sim);

        private delegate bool QueriesTestFn(IGameObject obj);

        public delegate bool RouteRandomNPCSimsToLotTest(Sim sim, Lot lot);

        /// <summary>
        /// None is first, so it is the default value of 0.
        /// </summary>
        public enum MetaAutonomyType
        {
            None,
            Residential,
            BigPark,
            SmallPark,
            Pool,
            Graveyard,
            Library,
            Gym,
            ArtGallery,
            FishingVenue,
            BeachVenue,
            MiscellaneousExpectingPeople,
            MiscellaneousEmpty,
            Dojo,
            Market,
            ChineseGarden,
            Nectary,
            MarketSmall,
            BaseCamp,
            ConsignmentStore,
            Laundromat,
            Salon,
            FireStation,
            Junkyard,
            JunkyardNoVisitors,
            Hangout,
            DiveBarSports,
            DiveBarIrish,
            DiveBarCriminal,
            CocktailLoungeAsian,
            CocktailLoungeVampire,
            CocktailLoungeCelebrity,
            DanceClubRave,
            DanceClubPool,
            DanceClubLiveMusic,
            HorseRanch,
            DogPark,
            CatJungle,
            PetStore,
            EquestrianCenter,
            Bistro,
            PerformanceClub,
            PrivateVenue,
            BigShow,
            PotionShopConsignmentStore,
            WerewolfBar,
            Mausoleum,
            Arboretum,
            GypsyCaravan,
            VaultOfAntiquity,
            FestivalLot,
            Dormitory,
            Fraternity,
            Sorority,
            StudentUnion,
            RebelHangout,
            UniversityHangout,
            NerdShop,
            Arcade,
            CoffeeShop,
            GroupSciencePark,
            Resort,
            Diving,
            Port,
            BaseCampFuture,
            BotEmporium,
            CommunityLivingCenter,
            Cafeteria,
            GalleryShop,
            RecreationPark,
            Wasteland,
            FutureBar,
            ServoBotArena,
            StellarObservatory,
            DerelictFutureBeach
        }
    }

    public class WorldLot : Lot
    {
        public override bool IsWorldLot
        {
            get { return true; }
        }

        /// <summary>
        /// The world lot uses ulong.MaxValue as its lot id.
        /// </summary>
        public WorldLot() : base(ulong.MaxValue)
        {
        }

        /// <summary>
        /// Walks every global object of type T. Non-sim objects are always counted, but a sim is
        /// counted only if its current lot is this world lot.
        /// </summary>
        public override uint CountObjects<T>()
        {
            uint num = 0u;
            foreach (T val in Queries.GetGlobalObjects<T>())
            {
                Sim sim = val as Sim;
                if (sim == null || sim.LotCurrent == this)
                {
                    num += 1u;
                }
            }

            return num;
        }

        /// <summary>
        /// Uses the same filter as CountObjects and returns the matches as a new array.
        /// </summary>
        public override T[] GetObjects<T>()
        {
            List<T> list = new List<T>();
            foreach (T val in Queries.GetGlobalObjects<T>())
            {
                Sim sim = val as Sim;
                if (sim == null || sim.LotCurrent == this)
                {
                    list.Add(val);
                }
            }

            return list.ToArray();
        }
    }
}
