/*
 * Models each piece of real estate a household owns as a persistable record holding its value, the
 * money waiting to be collected and the world it belongs to. The abstract base keeps the shared
 * state (type, world, owner, stored value, collectible funds, a cached name) and handles money
 * collection and sale notices. The nested RabbitHole, Venue, VacationHome and PrivateLot types
 * decide how each kind is found, named, valued, paid weekly and upgraded. Weekly payouts add to
 * the collectible funds, and CollectedMoney moves them into a Sim's funds and resets them to zero.
 * A property in another world cannot be resolved live, so its name comes from a copy saved by
 * SaveNameForTravel or taken from a deed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Sims3.SimIFace;
using Sims3.Gameplay.Core;

using Sims3.Gameplay.Actors;
using Sims3.UI;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Locations;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.RealEstate
{
    /// <summary>
    /// Base record for one owned property; subclasses identify their target either by ObjectId
    /// (rabbit holes) or by LotId (lots), and return empty or neutral values when that target
    /// cannot be found in the current world.
    /// </summary>
    [Persistable]
    public abstract class PropertyData : IPropertyData, IDisposable
    {
        /// <summary>
        /// Same prefix that LocalizeString prepends to each key.
        /// </summary>
        private const string sLocalizationKey = "Gameplay/RealEstate/PropertyData";
        /// <summary>
        /// Kind of property; Venue switches it to Resort for resort lots, and the deed factories
        /// set it directly.
        /// </summary>
        private RealEstatePropertyType mPropertyType;
        /// <summary>
        /// Holds -1 until a constructor or deed factory sets the world the property belongs to.
        /// </summary>
        private WorldName mWorld = (WorldName)(-1);
        /// <summary>
        /// Money earned by weekly payouts and not yet collected; CollectedMoney resets it to zero.
        /// </summary>
        private int mCurrentCollectibleFunds;
        /// <summary>
        /// Value invested in or paid for the property; RabbitHole adds the buyout cost on full
        /// ownership, and Venue adds the lot cost separately in StoredValue.
        /// </summary>
        private int mStoredValue;
        /// <summary>
        /// Name shown while the property's world is not the current one; empty until
        /// SaveNameForTravel runs or a deed factory fills it.
        /// </summary>
        private string mStoredLocalizedName = string.Empty;
        private RealEstateManager mOwner;
        /// <summary>
        /// Lot identifier for lot-based properties; RabbitHole returns 0 because it is found by
        /// ObjectId.
        /// </summary>
        public abstract ulong LotId
        {
            get;
        }
        public abstract ObjectGuid ObjectId
        {
            get;
        }
        /// <summary>
        /// Leaves every field at its default so that the deed factories can fill them in directly.
        /// </summary>
        private PropertyData()
        {
        }
        /// <summary>
        /// Records the world that is current at creation time as the property's world.
        /// </summary>
        protected PropertyData(RealEstatePropertyType type, RealEstateManager owner, int storedValue)
        {
            mPropertyType = type;
            mWorld = GameUtils.GetCurrentWorld();
            mStoredValue = storedValue;
            mOwner = owner;
        }
        /// <summary>
        /// Finalizer path passes true so that GC.SuppressFinalize is skipped.
        /// </summary>
        ~PropertyData()
        {
            Dispose(true);
        }
        /// <summary>
        /// Explicit disposal passes false, which makes the base Dispose suppress finalization;
        /// overrides must call base.Dispose to keep that.
        /// </summary>
        public virtual void Dispose()
        {
            Dispose(false);
        }
        protected virtual void Dispose(bool bFromDtor)
        {
            if (bFromDtor == false)
            {
                GC.SuppressFinalize(this);
            }
        }
        public RealEstateManager Owner
        {
            get
            {
                return mOwner;
            }
        }
        public abstract bool UpgradeToFullOwnership();
        /// <summary>
        /// Pays out the whole collectible balance to the collector, reports the same amount to the
        /// event tracker, then zeroes the balance; the event is sent before the reset so it carries
        /// the amount collected, e.g. 250 paid and 250 reported.
        /// </summary>
        public void CollectedMoney(Sim collector)
        {
            collector.ModifyFunds(CurrentCollectibleFunds);
            EventTracker.SendEvent(new IncrementalEvent(EventTypeId.kResortEmpireLifetime, collector, null, (float)CurrentCollectibleFunds));
            mCurrentCollectibleFunds = 0;
        }
        public abstract void WeeklyPayout();
        /// <summary>
        /// Must run while the property's world is still current, because LocalizedName returns the
        /// stored copy once the world changes.
        /// </summary>
        public void SaveNameForTravel()
        {
            mStoredLocalizedName = LocalizedName;
        }
        public abstract void OnExitBuildBuy(Lot l);
        /// <summary>
        /// Only shows the forced-sale notice when asked to and when the owning household is the
        /// active one; subclasses call this after their own sale steps.
        /// </summary>
        public virtual void Sell(bool showForcedSaleTns)
        {
            if (showForcedSaleTns && Owner.OwningHousehold == Household.ActiveHousehold)
            {
                RealEstateManager.ShowRealEstateSystemTns(LocalizeString("AutoSellTns", new object[]
				{
					LocalizedName
				}));
            }
        }
        public WorldName World
        {
            get
            {
                return mWorld;
            }
        }
        /// <summary>
        /// Live name read from the game world; LocalizedName only consults it while the property's
        /// world is current.
        /// </summary>
        protected abstract string BaseLocalizeName
        {
            get;
        }
        /// <summary>
        /// Returns text describing what is still needed to upgrade, or an empty string when there
        /// is nothing to show.
        /// </summary>
        public abstract string UpgradeRequirements();
        public RealEstatePropertyType PropertyType
        {
            get
            {
                return mPropertyType;
            }
        }
        /// <summary>
        /// Virtual so Venue can add its lot cost; TotalValue reads it through this property.
        /// </summary>
        public virtual int StoredValue
        {
            get
            {
                return mStoredValue;
            }
        }
        public int CurrentCollectibleFunds
        {
            get
            {
                return mCurrentCollectibleFunds;
            }
            set
            {
                mCurrentCollectibleFunds = value;
            }
        }
        /// <summary>
        /// Value plus uncollected money, e.g. a stored value of 1000 with 200 waiting gives 1200.
        /// </summary>
        public int TotalValue
        {
            get
            {
                return StoredValue + CurrentCollectibleFunds;
            }
        }
        /// <summary>
        /// In another world the live object cannot be resolved, so the cached name is used instead
        /// of BaseLocalizeName.
        /// </summary>
        public string LocalizedName
        {
            get
            {
                if (World != GameUtils.GetCurrentWorld())
                {
                    return mStoredLocalizedName;
                }
                return BaseLocalizeName;
            }
        }
        public virtual string LocalizedCommercialLotTypeName
        {
            get
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Non-venue properties report subtype 0.
        /// </summary>
        public virtual CommercialLotSubType LotType
        {
            get
            {
                return (CommercialLotSubType)0u;
            }
        }
        public abstract bool IsFullOwner
        {
            get;
        }
        public abstract void SetName(string name);
        public abstract void CollectMoney();
        /// <summary>
        /// Empty here; VacationHome and PrivateLot override it to move the household onto their
        /// lot.
        /// </summary>
        public virtual void MoveHomeLot(Sim actor)
        {
        }
        public virtual void SellHome(Sim actor)
        {
        }
        public abstract RealEstateVenueLevels VenueLevel
        {
            get;
        }
        /// <summary>
        /// Only Venue returns resort data; the rest report null.
        /// </summary>
        public virtual IResortData ResortData
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// Builds the full key from the class prefix and the given name, e.g. "AutoSellTns" becomes
        /// "Gameplay/RealEstate/PropertyData:AutoSellTns".
        /// </summary>
        protected static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/RealEstate/PropertyData:" + name, parameters);
        }
        /// <summary>
        /// Partnership in a rabbit hole building, found by its object id; value and weekly return
        /// come from the building's tuning and grow when ownership becomes full.
        /// </summary>
        public class RabbitHole : PropertyData
        {
            /// <summary>
            /// Identifies the building; LotId is always 0 for this kind.
            /// </summary>
            private ObjectGuid mObjectId;
            /// <summary>
            /// False for a partial investment, true after a buyout.
            /// </summary>
            private bool mIsFullOwner;
            private RabbitHole()
            {
            }
            /// <summary>
            /// A new partnership starts partial, valued at the tuning's invest cost.
            /// </summary>
            public RabbitHole(global::Sims3.Gameplay.Abstracts.RabbitHole rabbitHole, RealEstateManager owner)
                : base(RealEstatePropertyType.RabbitHole, owner, rabbitHole.RabbitHoleTuning.kInvestCost)
            {
                mIsFullOwner = false;
                mObjectId = rabbitHole.ObjectId;
            }
            /// <summary>
            /// Rebuilds a partnership from a deed, keeping the deed's world, ownership state and
            /// funds; returns null when the deed has no rabbit hole.
            /// </summary>
            public static RabbitHole CreateFromDeed(IRabbitHolePartnershipDeed deed, RealEstateManager owner)
            {
                RabbitHole result = null;
                global::Sims3.Gameplay.Abstracts.RabbitHole rabbitHole = deed.RabbitHole;
                if (rabbitHole != null)
                {
                    result = new RabbitHole();
                    result.mPropertyType = RealEstatePropertyType.RabbitHole;
                    result.mWorld = deed.World;
                    result.mOwner = owner;
                    result.mIsFullOwner = deed.IsFullOwner;
                    result.mObjectId = rabbitHole.ObjectId;
                    result.mCurrentCollectibleFunds = deed.CurrentFunds;
                    result.mStoredValue = rabbitHole.RabbitHoleTuning.kInvestCost;
                    // Stored value mirrors UpgradeToFullOwnership: invest cost, plus buyout cost
                    // for a full owner.
                    if (result.IsFullOwner)
                    {
                        result.mStoredValue += rabbitHole.RabbitHoleTuning.kBuyoutCost;
                    }
                }
                return result;
            }
            /// <summary>
            /// Returns null whenever the property's world is not current, which makes the name,
            /// upgrade, payout, rename and collection paths do nothing.
            /// </summary>
            private global::Sims3.Gameplay.Abstracts.RabbitHole GetRabbitHole()
            {
                if (GameUtils.GetCurrentWorld() == World)
                {
                    return ObjectId.ObjectFromId<global::Sims3.Gameplay.Abstracts.RabbitHole>();
                }
                return null;
            }
            public override ObjectGuid ObjectId
            {
                get
                {
                    return mObjectId;
                }
            }
            public override bool IsFullOwner
            {
                get
                {
                    return mIsFullOwner;
                }
            }
            /// <summary>
            /// Catalog name of the live building, or empty when it cannot be resolved.
            /// </summary>
            protected override string BaseLocalizeName
            {
                get
                {
                    global::Sims3.Gameplay.Abstracts.RabbitHole rabbitHole = GetRabbitHole();
                    if (rabbitHole != null)
                    {
                        return rabbitHole.CatalogName;
                    }
                    return string.Empty;
                }
            }
            /// <summary>
            /// Succeeds only while the building can be resolved; adds the buyout cost to the value,
            /// fires the venue-level change (Level1 becomes Level3) and plays a sound.
            /// </summary>
            public override bool UpgradeToFullOwnership()
            {
                global::Sims3.Gameplay.Abstracts.RabbitHole rabbitHole = GetRabbitHole();
                if (rabbitHole != null)
                {
                    mIsFullOwner = true;
                    mStoredValue += rabbitHole.RabbitHoleTuning.kBuyoutCost;
                    RealEstateModel.FirePropertyChangedVenueLevel(this);
                    Audio.StartSound("sting_ownership");
                    return true;
                }
                return false;
            }
            /// <summary>
            /// Full owners earn the buyout return per week, partial owners the investment return;
            /// nothing accrues while the building is in another world.
            /// </summary>
            public override void WeeklyPayout()
            {
                global::Sims3.Gameplay.Abstracts.RabbitHole rabbitHole = GetRabbitHole();
                if (rabbitHole != null)
                {
                    if (IsFullOwner)
                    {
                        mCurrentCollectibleFunds += rabbitHole.RabbitHoleTuning.kBuyoutReturnPerWeek;
                        return;
                    }
                    mCurrentCollectibleFunds += rabbitHole.RabbitHoleTuning.kInvestmentReturnPerWeek;
                }
            }
            public override void SetName(string name)
            {
                global::Sims3.Gameplay.Abstracts.RabbitHole rabbitHole = GetRabbitHole();
                if (rabbitHole != null)
                {
                    rabbitHole.SetOverrideNameString(name);
                }
            }
            /// <summary>
            /// Looks the building up again in the active Sim's household manager and pays out that
            /// record, which may be a different object from this one.
            /// </summary>
            public override void CollectMoney()
            {
                if (CurrentCollectibleFunds > 0)
                {
                    global::Sims3.Gameplay.Abstracts.RabbitHole rabbitHole = GetRabbitHole();
                    if (rabbitHole != null)
                    {
                        Sim activeActor = Sim.ActiveActor;
                        if (activeActor != null)
                        {
                            PropertyData propertyData = activeActor.Household.RealEstateManager.FindProperty(rabbitHole);
                            if (propertyData != null)
                            {
                                propertyData.CollectedMoney(activeActor);
                            }
                        }
                    }
                }
            }
            public override void OnExitBuildBuy(Lot l)
            {
            }
            /// <summary>
            /// Rabbit holes are not tied to a lot id.
            /// </summary>
            public override ulong LotId
            {
                get
                {
                    return 0uL;
                }
            }
            public override string UpgradeRequirements()
            {
                return string.Empty;
            }
            /// <summary>
            /// Partial ownership reports Level1 and full ownership Level3.
            /// </summary>
            public override RealEstateVenueLevels VenueLevel
            {
                get
                {
                    if (!IsFullOwner)
                    {
                        return RealEstateVenueLevels.Level1;
                    }
                    return RealEstateVenueLevels.Level3;
                }
            }
        }
        /// <summary>
        /// Owned community lot; its level comes from RealEstateData and its lot contents, and
        /// resorts take their level from the lot's resort manager.
        /// </summary>
        public class Venue : PropertyData, IPersistPostLoad
        {
            /// <summary>
            /// Key used with LotManager.GetLot for every lookup.
            /// </summary>
            private ulong mLotId;
            private CommercialLotSubType mLotType;
            /// <summary>
            /// Lot cost taken at purchase and refreshed on leaving build/buy; added to the base
            /// cost in StoredValue.
            /// </summary>
            private int mLotCost;
            /// <summary>
            /// Starts at -1 until a constructor computes it; negative values count as offline.
            /// </summary>
            private RealEstateVenueLevels mVenueLevel = (RealEstateVenueLevels)(-1);
            /// <summary>
            /// Used by persistence loading; fields are then restored rather than computed.
            /// </summary>
            private Venue()
            {
            }
            /// <summary>
            /// Base value is passed as 0 and replaced below by the venue base cost for the lot.
            /// </summary>
            public Venue(Lot lot, RealEstateManager owner)
                : base(RealEstatePropertyType.Venue, owner, 0)
            {
                mLotId = lot.LotId;
                mWorld = GameUtils.GetCurrentWorld();
                mLotType = lot.CommercialLotSubType;
                mStoredValue = RealEstateData.GetVenueBaseCost(lot);
                mLotCost = lot.Cost;
                mVenueLevel = RealEstateData.CalulateVenueLotLevel(lot);
                // Resort lots are tracked as Resort properties, which changes how VenueLevel is
                // worked out.
                if (mLotType == CommercialLotSubType.VENUE_RESORT)
                {
                    mPropertyType = RealEstatePropertyType.Resort;
                }
            }
            public override ulong LotId
            {
                get
                {
                    return mLotId;
                }
            }
            public override CommercialLotSubType LotType
            {
                get
                {
                    return mLotType;
                }
            }
            /// <summary>
            /// For a resort with a resort manager the level is Level3 while open and Offline while
            /// closed; otherwise, or when the lot or manager is missing, the saved level is used.
            /// </summary>
            public override RealEstateVenueLevels VenueLevel
            {
                get
                {
                    if (mPropertyType == RealEstatePropertyType.Resort)
                    {
                        Lot lot = LotManager.GetLot(LotId);
                        ResortManager resortManager = lot != null ? lot.ResortManager : null;
                        if (resortManager != null)
                        {
                            if (!resortManager.Closed)
                            {
                                return RealEstateVenueLevels.Level3;
                            }
                            return RealEstateVenueLevels.Offline;
                        }
                    }
                    return mVenueLevel;
                }
            }
            /// <summary>
            /// Online means the level's integer value is zero or more; negative values, such as the
            /// -1 default, are offline.
            /// </summary>
            public bool IsOnline
            {
                get
                {
                    return (int)VenueLevel >= 0;
                }
            }
            /// <summary>
            /// Venue base cost plus current lot cost, e.g. 5000 plus 12000 gives 18000.
            /// </summary>
            public override int StoredValue
            {
                get
                {
                    return mStoredValue + mLotCost;
                }
            }
            protected override string BaseLocalizeName
            {
                get
                {
                    Lot lot = LotManager.GetLot(LotId);
                    if (lot != null)
                    {
                        return lot.Name;
                    }
                    return string.Empty;
                }
            }
            /// <summary>
            /// Offline venues earn nothing for the week.
            /// </summary>
            public override void WeeklyPayout()
            {
                if (IsOnline)
                {
                    mCurrentCollectibleFunds += RealEstateData.GetVenueWeeklyPayout(this);
                }
            }
            /// <summary>
            /// Called after the lot is edited: sells the venue if the lot is no longer purchasable,
            /// otherwise refreshes cost and level and tells the player about level changes.
            /// </summary>
            public override void OnExitBuildBuy(Lot l)
            {
                if (!RealEstateData.IsPurchaseableVenue(l))
                {
                    // Sells with the forced-sale notice and stops, so the level is not
                    // recalculated for a lot no longer owned.
                    Owner.SellProperty(this, true);
                    return;
                }
                mLotCost = l.Cost;
                // The old level must be read before mVenueLevel is replaced, so the comparisons
                // below see the change.
                RealEstateVenueLevels venueLevel = VenueLevel;
                mVenueLevel = RealEstateData.CalulateVenueLotLevel(l);
                // Listeners hear about any change, including going offline, which gets no
                // notification below.
                if (venueLevel != VenueLevel)
                {
                    RealEstateModel.FirePropertyChangedVenueLevel(this);
                }
                if ((int)VenueLevel >= 0)
                {
                    if (venueLevel != VenueLevel)
                    {
                        // Coming online from a negative level wins over the upgrade and downgrade
                        // messages.
                        if ((int)venueLevel < 0)
                        {
                            RealEstateManager.ShowRealEstateSystemTns(PropertyData.LocalizeString("VenueCameOnlineTns", new object[]
							{
								LocalizedName
							}));
                            return;
                        }
                        // Levels are shown one-based, so reaching level 1 reads as level 2 in the
                        // message.
                        if ((int)venueLevel < (int)VenueLevel)
                        {
                            RealEstateManager.ShowRealEstateSystemTns(PropertyData.LocalizeString("VenueLevelUpgradeTns", new object[]
							{
								LocalizedName,
								(int)(VenueLevel + 1)
							}));
                            return;
                        }
                        RealEstateManager.ShowRealEstateSystemTns(PropertyData.LocalizeString("VenueLevelDowngradeTns", new object[]
						{
							LocalizedName,
							(int)(VenueLevel + 1)
						}));
                    }
                }
            }
            /// <summary>
            /// Renames the lot itself; does nothing when the lot cannot be found.
            /// </summary>
            public override void SetName(string name)
            {
                Lot lot = LotManager.GetLot(LotId);
                if (lot != null)
                {
                    lot.Name = name;
                }
            }
            public override string LocalizedCommercialLotTypeName
            {
                get
                {
                    // Uses the first community type entry whose subtype matches this lot's; empty
                    // text when none matches.
                    Lot.CommercialSubTypeData commercialSubTypeData = Lot.sCommnunityTypeData.Find((Lot.CommercialSubTypeData stuff) => LotType == stuff.CommercialLotSubType);
                    if (commercialSubTypeData != null)
                    {
                        return Localization.LocalizeString(commercialSubTypeData.LocalizationStringKey, new object[0]);
                    }
                    return string.Empty;
                }
            }
            /// <summary>
            /// Venues are always fully owned, so there is nothing to upgrade to.
            /// </summary>
            public override bool UpgradeToFullOwnership()
            {
                return true;
            }
            /// <summary>
            /// Needs money waiting and the property's world to be current; pays out the record that
            /// the active Sim's household manager holds for this lot.
            /// </summary>
            public override void CollectMoney()
            {
                if (CurrentCollectibleFunds > 0 && World == GameUtils.GetCurrentWorld())
                {
                    Lot lot = LotManager.GetLot(LotId);
                    if (lot != null)
                    {
                        Sim activeActor = Sim.ActiveActor;
                        if (activeActor != null)
                        {
                            PropertyData propertyData = activeActor.Household.RealEstateManager.FindProperty(lot);
                            if (propertyData != null && propertyData.CurrentCollectibleFunds > 0)
                            {
                                propertyData.CollectedMoney(activeActor);
                            }
                        }
                    }
                }
            }
            public override ObjectGuid ObjectId
            {
                get
                {
                    return ObjectGuid.InvalidObjectGuid;
                }
            }
            public override bool IsFullOwner
            {
                get
                {
                    return true;
                }
            }
            /// <summary>
            /// Level 2 or higher counts as fully upgraded; otherwise lists the lot value and
            /// objects still missing for the next level, or returns an empty string when the lot is
            /// not in the current world.
            /// </summary>
            public override string UpgradeRequirements()
            {
                if ((int)VenueLevel >= 2)
                {
                    return Localization.LocalizeString("Gameplay/RealEstate/PropertyData:VenueFullyUpgraded", new object[0]);
                }
                StringBuilder stringBuilder = new StringBuilder();
                Lot lot = LotManager.GetLot(LotId);
                if (World == GameUtils.GetCurrentWorld() && lot != null)
                {
                    // Target is the next level, e.g. level 0 asks for the level 1 requirements.
                    int num = (int)(VenueLevel + 1);
                    int lotRequiredValueForLevel = RealEstateData.GetLotRequiredValueForLevel(LotType, num);
                    List<Pair<string, int>> lotRequiredObjectsForLevel = RealEstateData.GetLotRequiredObjectsForLevel(LotType, num);
                    stringBuilder.AppendLine(Localization.LocalizeString("Gameplay/RealEstate/PropertyData:VenueUpgradeRequirementsHeader", new object[0]));
                    bool flag = false;
                    // Shows the required value and the shortfall, e.g. a required 20000 against a
                    // lot cost of 15000 shows 20000 and 5000.
                    if (lotRequiredValueForLevel - lot.Cost > 0)
                    {
                        stringBuilder.Append(Localization.LocalizeString("Gameplay/RealEstate/PropertyData:VenueUpgradeRequirementsMoney", new object[]
						{
							lotRequiredValueForLevel,
							lotRequiredValueForLevel - lot.Cost
						}));
                        flag = true;
                    }
                    if (lotRequiredObjectsForLevel.Count > 0)
                    {
                        List<Pair<string, int>> list = new List<Pair<string, int>>();
                        foreach (Pair<string, int> pair in lotRequiredObjectsForLevel)
                        {
                            ObjectCategoryInfo objectCategoryInfo = ObjectCategoryInfo.GetObjectCategoryInfo(pair.First);
                            // Counts objects of this category already on the lot; only categories
                            // still short go into the list, with the number missing, e.g. 3
                            // required and 1 present lists 2.
                            int num2 = ObjectCategoryInfo.NumberOfCategoryOnLot(lot, pair.First);
                            if (pair.Second - num2 > 0)
                            {
                                list.Add(new Pair<string, int>(pair.First, pair.Second - num2));
                            }
                        }
                        if (list.Count > 0)
                        {
                            // The object header is added only after the money line, so a list of
                            // objects alone starts straight after the main header.
                            if (flag)
                            {
                                stringBuilder.Append(LocalizeString("VenueNotOnlineTnsObjectHeader", new object[0]));
                            }
                            foreach (Pair<string, int> current in list)
                            {
                                ObjectCategoryInfo objectCategoryInfo2 = ObjectCategoryInfo.GetObjectCategoryInfo(current.First);
                                stringBuilder.Append(LocalizeString("VenueNotOnlineTnsObjectEntry", new object[]
								{
									objectCategoryInfo2.GetLocalizedName(),
									current.Second
								}));
                            }
                        }
                    }
                }
                return stringBuilder.ToString();
            }
            /// <summary>
            /// Resort data from the lot's resort manager, or null when the lot or manager is
            /// missing.
            /// </summary>
            public override IResortData ResortData
            {
                get
                {
                    Lot lot = LotManager.GetLot(LotId);
                    if (lot != null)
                    {
                        ResortManager resortManager = lot.ResortManager;
                        if (resortManager != null)
                        {
                            return resortManager.GetResortData();
                        }
                    }
                    return null;
                }
            }
            /// <summary>
            /// After loading, a venue whose lot type can no longer be bought is sold without the
            /// forced-sale notice.
            /// </summary>
            public void PersistPostLoad()
            {
                if (!RealEstateData.IsPurchasableType(LotType))
                {
                    Owner.SellProperty(this, false);
                }
            }
        }
        /// <summary>
        /// Owned residential lot valued at its lot cost; it pays nothing weekly and lets the
        /// household move onto it or sell it.
        /// </summary>
        public class VacationHome : PropertyData
        {
            private ulong mLotId;
            /// <summary>
            /// Protected so the deed factory and PrivateLot can build instances without a lot.
            /// </summary>
            protected VacationHome()
            {
            }
            public VacationHome(Lot lot, RealEstateManager owner)
                : base(RealEstatePropertyType.VacationHome, owner, lot.Cost)
            {
                mLotId = lot.LotId;
            }
            /// <summary>
            /// Lets PrivateLot reuse this type with its own property type.
            /// </summary>
            public VacationHome(RealEstatePropertyType type, RealEstateManager owner, Lot lot)
                : base(type, owner, lot.Cost)
            {
                mLotId = lot.LotId;
            }
            /// <summary>
            /// Rebuilds a home from a deed, taking the deed's localized address as the stored name
            /// so LocalizedName still works from another world.
            /// </summary>
            public static VacationHome CreateFromDeed(LocationHomeDeed deed, RealEstateManager owner)
            {
                return new VacationHome
                {
                    mPropertyType = RealEstatePropertyType.VacationHome,
                    mOwner = owner,
                    mWorld = deed.World,
                    mLotId = deed.LotId,
                    mStoredValue = deed.LotValue,
                    mStoredLocalizedName = deed.LocalizedAddress
                };
            }
            public override ulong LotId
            {
                get
                {
                    return mLotId;
                }
            }
            /// <summary>
            /// Uses the lot's address, not its name, as the display name.
            /// </summary>
            protected override string BaseLocalizeName
            {
                get
                {
                    Lot lot = LotManager.GetLot(LotId);
                    if (lot != null)
                    {
                        return lot.Address;
                    }
                    return string.Empty;
                }
            }
            /// <summary>
            /// If the active Sim lives on the lot being sold, the household first moves to the base
            /// camp lot, with a separate lookup for Future worlds, then the base sale notice is
            /// handled.
            /// </summary>
            public override void Sell(bool showForcedSaleTns)
            {
                if (World == GameUtils.GetCurrentWorld())
                {
                    Sim activeActor = Sim.ActiveActor;
                    Lot lot = LotManager.GetLot(LotId);
                    if (lot != null && activeActor.LotHome == lot)
                    {
                        WorldType currentWorldType = GameUtils.GetCurrentWorldType();
                        Lot lot2 = null;
                        WorldType worldType = currentWorldType;
                        if (worldType == WorldType.Future)
                        {
                            lot2 = LotManager.GetBaseCampLotFuture();
                        }
                        else
                        {
                            lot2 = LotManager.GetBaseCampLot();
                        }
                        // Move passes false as the last argument and happens before the notice
                        // telling the player about it.
                        activeActor.Household.RealEstateManager.MoveHomeLot(activeActor, activeActor.LotHome, lot2, false);
                        activeActor.ShowTNSIfSelectable(Localization.LocalizeString("Gameplay/Locations/LocationHomeDeed/Sell:HomeMovedToBaseCamp", new object[]
						{
							activeActor
						}), StyledNotification.NotificationStyle.kGameMessagePositive);
                    }
                }
                base.Sell(showForcedSaleTns);
            }
            public override void WeeklyPayout()
            {
            }
            /// <summary>
            /// Revalues the home at its current lot cost after edits.
            /// </summary>
            public override void OnExitBuildBuy(Lot l)
            {
                mStoredValue = l.Cost;
            }
            public override void SetName(string name)
            {
            }
            public override void CollectMoney()
            {
            }
            public override bool UpgradeToFullOwnership()
            {
                return true;
            }
            public override ObjectGuid ObjectId
            {
                get
                {
                    return ObjectGuid.InvalidObjectGuid;
                }
            }
            public override bool IsFullOwner
            {
                get
                {
                    return true;
                }
            }
            public override string UpgradeRequirements()
            {
                return string.Empty;
            }
            /// <summary>
            /// Homes always report the top level.
            /// </summary>
            public override RealEstateVenueLevels VenueLevel
            {
                get
                {
                    return RealEstateVenueLevels.Level3;
                }
            }
            /// <summary>
            /// Moves the actor's household from its current home onto this lot through the owner;
            /// nothing happens if the lot cannot be found.
            /// </summary>
            public override void MoveHomeLot(Sim actor)
            {
                Lot lotHome = actor.LotHome;
                Lot lot = LotManager.GetLot(LotId);
                if (lot != null)
                {
                    Owner.MoveHomeLot(actor, lotHome, lot, false);
                }
            }
            /// <summary>
            /// Asks for confirmation first; cancelling or a missing lot leaves everything
            /// unchanged.
            /// </summary>
            public override void SellHome(Sim actor)
            {
                if (!AcceptCancelDialog.Show(Localization.LocalizeString("Ui/Caption/HUD/InventoryPanel:SellConfirmation", new object[0])))
                {
                    return;
                }
                Lot lot = LotManager.GetLot(LotId);
                if (lot == null)
                {
                    return;
                }
                Owner.SellProperty(this, false);
                // After the sale, each Sim in the actor's household gets its map tags reset.
                if (actor.Household != null)
                {
                    foreach (Sim current in actor.Household.AllActors)
                    {
                        current.ResetMapTagManager();
                    }
                }
            }
        }
        /// <summary>
        /// Vacation home marked as a private lot; disposal and moving home also keep the lot's
        /// residential subtype and other households' claims consistent.
        /// </summary>
        public class PrivateLot : VacationHome, IDisposable
        {
            private PrivateLot()
            {
            }
            public PrivateLot(Lot lot, RealEstateManager owner)
                : base(RealEstatePropertyType.PrivateLot, owner, lot)
            {
            }
            /// <summary>
            /// Skipped while the owner is purging for travel; otherwise greets household Sims
            /// standing on the lot, removes its map tags, and clears the lot's residential subtype
            /// only when no other household still holds it.
            /// </summary>
            protected override void Dispose(bool bFromDtor)
            {
                if (!Owner.PurgingFromTravel)
                {
                    bool flag = false;
                    Lot lot = LotManager.GetLot(LotId);
                    if (lot != null)
                    {
                        foreach (Sim current in Owner.OwningHousehold.AllActors)
                        {
                            if (current.LotCurrent == lot)
                            {
                                current.GreetSimOnLot(lot);
                            }
                            if (current.MapTagManager != null)
                            {
                                current.MapTagManager.RemoveTag(lot);
                            }
                        }
                        // Stops at the first other household that still holds a property for this
                        // lot.
                        foreach (Household current2 in Household.sHouseholdList)
                        {
                            if (current2 != Owner.OwningHousehold && current2.RealEstateManager != null && current2.RealEstateManager.FindProperty(lot) != null)
                            {
                                flag = true;
                                break;
                            }
                        }
                        if (!flag)
                        {
                            lot.ResidentialLotSubType = (ResidentialLotSubType)0;
                        }
                    }
                }
                // Base disposal still runs, so finalization is suppressed even when purging for
                // travel.
                base.Dispose(bFromDtor);
            }
            public override void SetName(string name)
            {
                Lot lot = LotManager.GetLot(LotId);
                if (lot != null)
                {
                    lot.Name = name;
                }
            }
            /// <summary>
            /// Private lots show the lot name rather than the address.
            /// </summary>
            protected override string BaseLocalizeName
            {
                get
                {
                    Lot lot = LotManager.GetLot(LotId);
                    if (lot != null)
                    {
                        return lot.Name;
                    }
                    return string.Empty;
                }
            }
            /// <summary>
            /// Swaps homes: the current home becomes a new private lot record, this record is
            /// dropped, and other households' claims on the target lot are sold before the move.
            /// </summary>
            public override void MoveHomeLot(Sim actor)
            {
                Lot lotHome = actor.LotHome;
                Lot lot = LotManager.GetLot(LotId);
                if (lot != null)
                {
                    // Adding the new record before removing this one keeps the manager from being
                    // without either record in between.
                    Owner.AddToProperties(new PrivateLot(lotHome, Owner));
                    Owner.RemoveFromProperties(this);
                    // The old home is marked private so it matches the PrivateLot record just
                    // added for it.
                    lotHome.ResidentialLotSubType = ResidentialLotSubType.kIsPrivateLot;
                    foreach (Household current in Household.sHouseholdList)
                    {
                        if (current != Owner.OwningHousehold)
                        {
                            RealEstateManager realEstateManager = current.RealEstateManager;
                            if (realEstateManager != null)
                            {
                                PropertyData propertyData = realEstateManager.FindProperty(lot);
                                if (propertyData != null)
                                {
                                    realEstateManager.SellProperty(propertyData, false);
                                }
                            }
                        }
                    }
                    // Each household Sim gets a moved-houses event and the midlife crisis move
                    // hook.
                    foreach (Sim current2 in actor.Household.Sims)
                    {
                        EventTracker.SendEvent(EventTypeId.kMovedHouses, current2);
                        MidlifeCrisisManager.OnMoved(current2.SimDescription);
                    }
                    // The target lot's subtype is cleared before the move, since it becomes the
                    // household's regular home.
                    lot.ResidentialLotSubType = (ResidentialLotSubType)0;
                    Owner.MoveHomeLot(actor, lotHome, lot, false);
                }
            }
        }
    }
}
