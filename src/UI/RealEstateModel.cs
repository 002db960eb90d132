/*
 * Serves the real estate UI with the active household's owned-property lookups, a list of
 * properties for sale, and selling and buying. Each of these goes through the active household's
 * RealEstateManager. One lazily created instance holds the three event delegates. The static Fire
 * methods raise an event only when the property's owner is that household's manager.
 * GetPropertiesForSale builds ForSaleData snapshots of investable rabbit holes and purchasable
 * lots; each snapshot keeps its rabbit hole or lot so that Buy can later call the matching
 * purchase method for its stored type.
 */
using System.Collections.Generic;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.UI;          
using Sims3.Gameplay.Skills;
using Sims3.Metadata;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Miscellaneous;

namespace Sims3.Gameplay.UI
{
    public class RealEstateModel : IRealEstateModel
    {
        // Note: All of the sell/buy methods/events are only fired if the data being sold/bought is for the Active Household.

        // Singleton Pattern
        private static RealEstateModel sInstance;
        /// <summary>
        /// Created on first access and reused after that; the static Fire methods reach the
        /// subscribed handlers through this instance.
        /// </summary>
        public static RealEstateModel Instance
        {
            get
            {
                if (sInstance == null)
                {
                    sInstance = new RealEstateModel();
                }

                return sInstance;
            }
        }

        // Return null if venue is unowned.
        public IPropertyData GetVenuePropertyData(ulong lotId)
        {
            // Each step can end in null: no active household, no manager, or an id that LotManager
            // cannot resolve all fall through to the final return, as does an unowned venue.
            if (Household.ActiveHousehold != null)
            {
                RealEstateManager manager = Household.ActiveHousehold.RealEstateManager;
                if (manager != null)
                {
                    Lot lot = LotManager.GetLot(lotId);
                    if (lot != null)
                    {
                        return manager.FindVenueProperty(lot);
                    }
                }
            }

            return null;
        }

        // Return null if rabbit hole is unowned.
        public IPropertyData GetRabbitholePropertyData(ObjectGuid objectId)
        {
            if (Household.ActiveHousehold != null)
            {
                RealEstateManager manager = Household.ActiveHousehold.RealEstateManager;
                if (manager != null)
                {
                    // Follows the same null cascade as GetVenuePropertyData, but resolves the id
                    // to a rabbit hole instead of a lot.
                    RabbitHole rabbitHole = objectId.ObjectFromId<RabbitHole>();
                    if (rabbitHole != null)
                    {
                        return manager.FindProperty(rabbitHole);
                    }
                }
            }

            return null;
        }

        public void SellProperty(IPropertyData data)
        {
            // Does nothing when there is no active household or it has no manager; otherwise the
            // sale is handed to the manager.
            if (Household.ActiveHousehold != null)
            {
                RealEstateManager manager = Household.ActiveHousehold.RealEstateManager;
                if (manager != null)
                {
                    manager.SellProperty(data, false);
                }
            }
        }

        public List<IForSalePropertyData> GetPropertiesForSale()
        {
            // A new list is built on each call from two sources, investment rabbit holes first and
            // then lots; cost and ownership flags are fixed when each item is constructed.
            List<IForSalePropertyData> data = new List<IForSalePropertyData>();

            // INVESTMENT PROPERTIES
            List<RabbitHole> rabbitHoles = new List<RabbitHole>(Queries.GetObjects<RabbitHole>());
            foreach (RabbitHole rabbitHole in rabbitHoles)
            {
                // A rabbit hole qualifies only if its tuning allows investment and it is in the
                // world.
                if (rabbitHole.RabbitHoleTuning.kCanInvestHere)
                {
                    if (rabbitHole.InWorld)
                    {
                        // None null == already have partwership
                        PropertyData property = (Household.ActiveHousehold != null) ?
                            Household.ActiveHousehold.RealEstateManager.FindProperty(rabbitHole) : null;

                        // Don't show fully-owned properties as being available for purchase ...
                        if ((property == null) ||
                            (property.PropertyType == RealEstatePropertyType.InvestmentProperty && !property.IsFullOwner))
                        {
                            // A partly owned investment property is listed with the partial-owner
                            // flag, so its cost leaves out the investment fee. Fully owned
                            // investments, and records of any other property type, are skipped.
                            data.Add(new ForSaleData(rabbitHole, property != null));
                        }
                    }
                }
            }

            // VENUES
            foreach (Lot lot in LotManager.AllLots)
            {
                // A lot must be a purchasable venue or a purchasable private lot, must not already
                // be owned by the active household, and must not carry an uncharted island marker;
                // with no active household every qualifying lot is listed.
                if (RealEstateData.IsPurchaseableVenue(lot) ||
                    RealEstateData.IsPurchaseablePrivateLot(lot))
                {
                    // Don't show already owned venues/vacant lots ...
                    if (Household.ActiveHousehold == null ||
                        Household.ActiveHousehold.RealEstateManager.FindProperty(lot) == null)
                    {
                        // Don't show uncharted island marker lots.
                        if (!global::Sims3.Gameplay.Objects.Island.UnchartedIslandMarker.DoesLotHaveUnchartedIslandMarker(lot))
                        {
                            data.Add(new ForSaleData(lot));
                        }
                    }
                }
            }

            return data;
        }

        #region IRealEstateModel Events

        // PropertySold
        private RealEstateDelegate PropertySoldEvent;
        /// <summary>
        /// Handlers attach to the single instance, and FirePropertySold invokes them.
        /// </summary>
        public event RealEstateDelegate PropertySold
        {
            add { PropertySoldEvent += value; }
            remove { PropertySoldEvent -= value; }
        }
        public static void FirePropertySold(PropertyData data)
        {
            // Sales whose owner is not the active household's manager raise nothing, and an event
            // with no subscribers is skipped.
            if (Household.ActiveHousehold == null || Household.ActiveHousehold.RealEstateManager != data.Owner)
                return; // Only fire events for the Active Household.

            if (Instance.PropertySoldEvent != null)
            {
                Instance.PropertySoldEvent(data);
            }
        }

        // PropertyBought
        private RealEstateDelegate PropertyBoughtEvent;
        public event RealEstateDelegate PropertyBought
        {
            add { PropertyBoughtEvent += value; }
            remove { PropertyBoughtEvent -= value; }
        }
        public static void FirePropertyBought(PropertyData data)
        {
            // Same active-household gate as FirePropertySold.
            if (Household.ActiveHousehold == null || Household.ActiveHousehold.RealEstateManager != data.Owner)
                return; // Only fire events for the Active Household.

            if (Instance.PropertyBoughtEvent != null)
            {
                Instance.PropertyBoughtEvent(data);
            }
        }

        // PropertyChangedVenueLevel
        private RealEstateDelegate PropertyChangedVenueLevelEvent;
        public event RealEstateDelegate PropertyChangedVenueLevel
        {
            add { PropertyChangedVenueLevelEvent += value; }
            remove { PropertyChangedVenueLevelEvent -= value; }
        }
        public static void FirePropertyChangedVenueLevel(PropertyData data)
        {
            // Same active-household gate as FirePropertySold.
            if (Household.ActiveHousehold == null || Household.ActiveHousehold.RealEstateManager != data.Owner)
                return; // Only fire events for the Active Household.

            if (Instance.PropertyChangedVenueLevelEvent != null)
            {
                Instance.PropertyChangedVenueLevelEvent(data);
            }
        }
        #endregion

        #region Nested Class: ForSaleProperty
        /// <summary>
        /// A snapshot of one sale offer in which only one of mRabbitHole and mLot is set; Buy uses
        /// that reference together with mType.
        /// </summary>
        private class ForSaleData : IForSalePropertyData
        {
            RabbitHole mRabbitHole;
            Lot mLot;

            string mName;
            RealEstatePropertyType mType;
            int mCost;
            bool mIsAlreadyPartialOwner;

            public ForSaleData(Lot l)
            {
                mRabbitHole = null;
                mLot = l;

                mName = l.Name;

                // Residential lots sell as private lots at the lot's own cost. Other lots use the
                // venue purchase cost, and the Kingsman estate subtype gets its own property type.
                if (l.IsResidentialLot)
                {
                    mType = RealEstatePropertyType.PrivateLot;
    
                    mCost = l.Cost;
                }
                else 
                {
                    if (l.CommercialLotSubType == CommercialLotSubType.kEP11_KingsmanEstate)
                        mType = RealEstatePropertyType.Kingsman;
                    else
                        mType = RealEstatePropertyType.Venue;

                    mCost = RealEstateData.GetVenuePurchaseCost(l);
                }

                // Lots never report partial ownership; that flag is used only by rabbit-hole
                // offers.
                mIsAlreadyPartialOwner = false;
            }

            public ForSaleData(RabbitHole r, bool alreadyPartOwner)
            {
                mRabbitHole = r;
                mLot = null;

                mName = r.CatalogName;
                mType = RealEstatePropertyType.InvestmentProperty;
                mCost = r.RabbitHoleTuning.kBuyoutCost;
                mIsAlreadyPartialOwner = alreadyPartOwner;

                // A new investor pays the buyout plus the investment cost, so a buyout of 10000
                // and an investment cost of 5000 give 15000; an existing partial owner sees only
                // the buyout cost.
                if (alreadyPartOwner == false)
                {
                    // Disclaimer: not exact, since what we purchase is based on the current time of day. But this is (roughly) how it works.
                    mCost += r.RabbitHoleTuning.kInvestCost;
                }
            }

            #region IForSalePropertyData Members

            public string Name
            {
                get { return mName; }
            }

            public RealEstatePropertyType PropertyType
            {
                get { return mType; }
            }

            public int Cost
            {
                get { return mCost; }
            }

            public bool IsAlreadyPartialOwner
            {
                get { return mIsAlreadyPartialOwner; }
            }

            /// <summary>
            /// Chooses the purchase call by the stored type: investment properties buy out the
            /// rabbit hole, venues and the Kingsman estate go through PurchaseVenue, and private
            /// lots go through PurchasePrivateLot. It returns null when there is no active
            /// household or the needed reference is missing; otherwise it returns whatever the
            /// manager returns.
            /// </summary>
            public IPropertyData Buy()
            {
                IPropertyData data = null;
                if (Household.ActiveHousehold != null)
                {
                    if (PropertyType == RealEstatePropertyType.InvestmentProperty)
                    {
                        if (mRabbitHole != null)
                        {
                            data = Household.ActiveHousehold.RealEstateManager.BuyoutRabbithole(mRabbitHole);
                        }
                    }
                    else if (PropertyType == RealEstatePropertyType.Venue || PropertyType == RealEstatePropertyType.Kingsman)
                    { 
                            if(mLot != null)
                            {
                                 data = Household.ActiveHousehold.RealEstateManager.PurchaseVenue(mLot);
                            }
                            
                    }
                    else if (PropertyType == RealEstatePropertyType.PrivateLot)
                    {
                        if (mLot != null)
                        {
                            data = Household.ActiveHousehold.RealEstateManager.PurchasePrivateLot(mLot);
                        }
                    }
                }

                return data;
            }

            #endregion
        }
        #endregion
    }
}
