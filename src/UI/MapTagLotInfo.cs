/*
 * Wraps a Lot so a map-tag picker can read its tag type, identity, names, thumbnail and price
 * through IMapTagPickerInfo. Every constructor chains to the two-argument one, which sets the
 * defaults before each overload applies its own flag or hover-text override. Those fields then
 * decide what HoverText and Cost return at read time. MovingToPortMapTagPickerLotInfo keeps the
 * lot data but replaces Cost with a fixed figure.
 */
using Sims3.SimIFace;
using Sims3.UI;

using Sims3.Gameplay.Core;
using RealEstate=Sims3.Gameplay.RealEstate;

namespace Sims3.Gameplay.UI
{
    public class MapTagPickerLotInfo : IMapTagPickerInfo
    {
        /// <summary>
        /// May be null; the guarded getters then fall back to empty strings or the invalid GUID.
        /// </summary>
        private Lot mLot;
        private MapTagType mType;
        /// <summary>
        /// When set, Cost reports the rent fee, and this takes priority over
        /// mbUseRealEstateResortCost.
        /// </summary>
        private bool mbShowRentalCost;
        private bool mbUseRealEstateResortCost;
        /// <summary>
        /// Non-empty text here replaces the hover text derived from the lot. The base constructor
        /// sets it to empty, so only the string overload turns it on.
        /// </summary>
        private string mMapTagHoverTextOverride;

        public MapTagPickerLotInfo(Lot lot, MapTagType type, bool showRentalCost)
            : this(lot, type)
        {
            mbShowRentalCost = showRentalCost;
        }

        public MapTagPickerLotInfo(Lot lot, MapTagType type, bool showRentalCost, bool useRealEstateResortCost)
            : this(lot, type)
        {
            mbShowRentalCost = showRentalCost;
            mbUseRealEstateResortCost = useRealEstateResortCost;
        }

        public MapTagPickerLotInfo(Lot lot, MapTagType type, string mapTagTextOverride)
            : this(lot, type)
        {
            mMapTagHoverTextOverride = mapTagTextOverride;
        }

        /// <summary>
        /// Every other constructor chains here. This body runs first, so their later assignments
        /// override these defaults. mbUseRealEstateResortCost keeps its default of false.
        /// </summary>
        public MapTagPickerLotInfo(Lot lot, MapTagType type)
        {
            mLot = lot;
            mType = type;
            mbShowRentalCost = false;         
            mMapTagHoverTextOverride = string.Empty;
        }

        public Lot Lot
        {
            get { return mLot; }
        }

        #region IMapTagPickerInfo Members
        public MapTagType TagType
        {
            get { return mType; }
        }

        public ObjectGuid ObjectGuid
        {
            get
            {
                if (mLot != null)
                {
                    return mLot.ObjectId;
                }

                return ObjectGuid.InvalidObjectGuid;
            }
        }

        /// <summary>
        /// Same value as ObjectGuid, including the invalid GUID when no lot is set.
        /// </summary>
        public ObjectGuid NonProxyObjectGuid
        {
            get { return this.ObjectGuid; }
        }

        public ulong LotId
        {
            get 
            {
                return mLot.LotId;
            }
        }

        public Vector3 Position
        {
            get { return Vector3.Invalid; }
        }

        public string HoverText
        {
            get 
            {
                string hoverText = "";

                // Choice order is the override first, then a residential lot's name, otherwise the
                // venue name. With no lot and no override the result stays empty.
                if (!string.IsNullOrEmpty(mMapTagHoverTextOverride))
                {
                    hoverText = mMapTagHoverTextOverride;
                }
                else if (mLot != null)
                {
                    if (mLot.IsResidentialLot)
                    {
                        hoverText = mLot.Name;
                    }
                    else
                    {
                        hoverText = mLot.GetMetaAutonomyVenueName();
                    }
                }

                return hoverText;
            }
        }

        public float RelationshipLevel
        {
            get { return 0.0f; }
        }

        public bool AlwaysShow
        {
            get { return false; }
        }

        public bool IsSimOnHomeLot
        {
            get { return false; }
        }

        public bool SimsAtHomeOnLot
        {
            get { return false; }
        }

        public string HouseholdName
        {
            get
            {
                if (mLot != null && mLot.Household != null)
                {
                    return mLot.Household.Name;
                }

                return string.Empty;
            }
        }

        public string LotName
        {
            get
            {
                if (mLot != null)
                {
                    return mLot.Name;
                }

                return string.Empty;
            }
        }

        public string LotAddress
        {
            get
            {
                if (mLot != null)
                {
                    return mLot.Address;
                }

                return string.Empty;
            }
        }

        public string Hours
        {
            get { return string.Empty; }
        }

        public ThumbnailKey Thumbnail
        {
            get
            {
                // The lot id is the instance part of the key, so each lot maps to its own
                // thumbnail resource of the fixed type shown.
                ResourceKey lotThumbnail = new ResourceKey(mLot.LotId, 0x436FEE4C, 0);
                return new ThumbnailKey(lotThumbnail, ThumbnailSize.ExtraLarge);
            }
        }

        public string Description
        {
            get { return mLot.Description; }
        }

        public virtual int Cost
        {
            get 
            {
                // Rental is checked first: with both flags true, the rent fee is returned. With
                // neither flag set, the lot's own Cost is used.
                if (mbShowRentalCost)
                {
                    return RentScheduler.GetRentalFee(mLot);
                }
                else if (mbUseRealEstateResortCost)
                {
                    // The price comes from real estate data, priced as if the lot were a golf
                    // course resort venue.
                    int cost = RealEstate.RealEstateData.GetVenuePurchaseCost(mLot, CommercialLotSubType.kEP8_GolfCourseResortVenue);
                    return cost;
                }

                return mLot.Cost;
            }
        }

        #endregion
    }

    /// <summary>
    /// Lot picker entry whose Cost is a fixed houseboat price given at construction, used in place
    /// of the rent, resort or lot cost. Every other member behaves as in the base class, with both
    /// cost flags false.
    /// </summary>
    public class MovingToPortMapTagPickerLotInfo : MapTagPickerLotInfo
    {
        private int mCostOfHouseboat;

        public MovingToPortMapTagPickerLotInfo(Lot lot, MapTagType type, float costOfHouseboat) : base(lot, type)
        {
            // The cast truncates toward zero, so 1499.9 becomes 1499.
            mCostOfHouseboat = (int)costOfHouseboat;
        }
        
        public override int Cost
        {
            get
            {
                return mCostOfHouseboat;
            }
        }
    }
}
