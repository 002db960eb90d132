// Stand-in for the engine's HouseboatInfo and HouseboatUtils: the catalogue of houseboat hull sizes (deck size in tiles,
// price, catalog instance, slots a gangway docks and a driver leads at) and the size that fits a lot.
using System;
using Sims3.SimIFace.CAS;

namespace Sims3.SimIFace.Enums
{
    public class HouseboatInfo
    {
        public HouseboatSize Size;
        public int Width;
        public int Height;
        public int Price;
        public string MedatorInstance;
        public ProductVersion ProductVersion = ProductVersion.EP10;
        public Slot DockingSlot = Slot.RoutingSlot_0;
        public Slot LeadSlot = Slot.RoutingSlot_1;
        public CASAgeGenderFlags Species = CASAgeGenderFlags.Horse;
    }

    public static class HouseboatUtils
    {
        public const int kPricePerTile = 100;

        private static readonly HouseboatSize[] sSizes = new HouseboatSize[]
        {
            HouseboatSize.Small, HouseboatSize.Medium, HouseboatSize.Size6x20, HouseboatSize.Size6x20CurvedBow,
            HouseboatSize.Size8x18CurvedBow, HouseboatSize.Large
        };

        public static HouseboatInfo GetInfo(HouseboatSize size)
        {
            HouseboatInfo info = new HouseboatInfo();
            info.Size = size;
            switch (size)
            {
                case HouseboatSize.Small: info.Width = 6; info.Height = 12; break;
                case HouseboatSize.Medium: info.Width = 6; info.Height = 16; break;
                case HouseboatSize.Size6x20:
                case HouseboatSize.Size6x20CurvedBow: info.Width = 6; info.Height = 20; break;
                case HouseboatSize.Size8x18CurvedBow: info.Width = 8; info.Height = 18; break;
                case HouseboatSize.Large: info.Width = 8; info.Height = 20; break;
            }
            info.Price = info.Width * info.Height * kPricePerTile;
            info.MedatorInstance = "houseboat" + size;
            return info;
        }

        // The largest hull whose deck fits in the given width and depth.
        public static HouseboatSize GetHouseboatSizeForLot(float width, float depth)
        {
            HouseboatSize best = HouseboatSize.None;
            int bestArea = 0;
            foreach (HouseboatSize size in sSizes)
            {
                HouseboatInfo info = GetInfo(size);
                int area = info.Width * info.Height;
                if (info.Width <= Math.Min(width, depth) && info.Height <= Math.Max(width, depth) && area > bestArea)
                {
                    best = size;
                    bestArea = area;
                }
            }
            return best;
        }
    }
}
