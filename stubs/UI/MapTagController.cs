// Stand-in for the engine UI's map tag controller: the script object that owns the map view's tags, with the per-type display
// data the gameplay reads from its spreadsheet.
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI
{
    public class MapTagController : Task
    {
        public struct MapTagData
        {
            public MapTagType TagType;
            public MapTagFilterType FilterType;
            public uint ShadeColor;
            public UIImage Icon;
            public float AllowedBoundsOutside;
            public bool OverrideAllowedBounds;
            public float MinCamDistance;
            public float MaxCamDistance;
            public float CamZoomValue;
            public float CamPitchValue;
            public bool ShowStarBurstBackground;
        }

        public static Dictionary<MapTagType, MapTagData> sSpreadsheetData = new Dictionary<MapTagType, MapTagData>();

        private static MapTagController sInstance;

        public MapTagController()
        {
            sInstance = this;
        }

        public static MapTagController Instance
        {
            get { return sInstance; }
        }

        public bool MapTagsActive { get; set; } = true;

        public static void SetMapTagData(Dictionary<MapTagType, MapTagData> data)
        {
            sSpreadsheetData = new Dictionary<MapTagType, MapTagData>(data);
        }

        public override void Simulate()
        {
        }

        public override void Dispose()
        {
            if (sInstance == this)
            {
                sInstance = null;
            }
            base.Dispose();
        }
    }
}
