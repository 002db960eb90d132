/*
 * Adapts a shopping rabbit hole to IMapTagPickerInfo so a map-tag picker can list it as a store.
 * Identity, lot name, address and description are read from the store's proxy object, while
 * NonProxyObjectGuid and the thumbnail use the store itself. Lot id, cost and the flag members
 * return fixed values. The store and its proxy with a current lot must be present when these
 * getters are read.
 */
using Sims3.SimIFace;
using Sims3.UI;

using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;

namespace Sims3.Gameplay.UI
{
    public class MapTagPickerStoreInfo : IMapTagPickerInfo
    {
        private ShoppingRabbitHole mStore;

        public MapTagPickerStoreInfo(ShoppingRabbitHole store)
        {
            this.mStore = store;
        }

        #region IMapTagPickerInfo Members
        public MapTagType TagType
        {
            get { return MapTagType.Store; }
        }

        public ObjectGuid ObjectGuid
        {
            // Returns the proxy's id, while NonProxyObjectGuid gives the store's own id, so the
            // two values differ.
            get { return mStore.RabbitHoleProxy.ObjectId; }
        }

        public ObjectGuid NonProxyObjectGuid
        {
            get { return mStore.ObjectId; }
        }

        public ulong LotId
        {
            get { return 0; }
        }

        public Vector3 Position
        {
            get { return Vector3.Invalid; }
        }

        public string HoverText
        {
            get { return mStore.CatalogName; }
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
            get { return string.Empty; }
        }

        public string LotName
        {
            // Name and address come from the lot the proxy currently stands on.
            get { return mStore.RabbitHoleProxy.LotCurrent.Name; }
        }

        public string LotAddress
        {
            get { return mStore.RabbitHoleProxy.LotCurrent.Address; }
        }

        public string Hours
        {
            // The Hours slot shows the store's map-tag description text rather than a separate
            // hours value.
            get { return mStore.RabbitHoleMapTagDescriptionText; }
        }

        public ThumbnailKey Thumbnail
        {
            get { return new ThumbnailKey(mStore.ObjectId, 0, ThumbnailSize.ExtraLarge); }
        }

        public string Description
        {
            get { return mStore.RabbitHoleProxy.CatalogName; }
        }

        public int Cost
        {
            get { return 0; }
        }
        #endregion
    }
}
