/*
 * Describes a lot offered for job selection as a map tag. Subclasses supply the lot name, address,
 * hover text and object guid, and the constructor fixes the tag type, from which the shade color
 * is looked up. Every other map-tag member returns a fixed default: always shown and active, no
 * sims, no custom position, no glow, and inert click and focus handlers.
 */
using Sims3.UI;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.Gameplay.MapTags;

namespace Sims3.Gameplay.Careers
{
    /// <summary>
    /// Represents a lot open for employment on the MapView.
    /// </summary>
    public abstract class CareerSelectionMapTag : IMapTag
    {
        /// <summary>
        /// Assigned only by the constructor and read by both TagType and ShadeColor, so those two
        /// always agree.
        /// </summary>
        private MapTagType mType;

        public abstract string LotName { get; }
        public abstract string LotAddress { get; }
        public abstract string HoverText { get; }
        public abstract Sims3.SimIFace.ObjectGuid ObjectGuid { get; }

        public MapTagType TagType { get { return mType; } }

        public Color ShadeColor 
        {
            get { return MapTag.GetShadeColor(mType); }
        }


        public MapTagFilterType FilterType 
        {
            get {return ((MapTagFilterType)(-1));}
        }

        /// <summary>
        /// Returns 0 unless a subclass overrides it; Position likewise falls back to
        /// Vector3.Invalid.
        /// </summary>
        public virtual ulong LotId
        {
            get { return 0; }
        }

        public bool UsesCustomPosition
        {
            get { return false; }
        }

        public virtual Vector3 Position
        {
            get { return Vector3.Invalid; }
        }

        public string HouseholdName
        {
            get { return string.Empty; }
        }

        public float RelationshipLevel
        {
            get { return 0; }
        }

        public bool AlwaysShow
        {
            get { return true; }
        }

        public bool IsSimInContainer
        {
            get { return false; }
        }

        public bool IsSimInRabbithole
        {
            get { return false; }
        }

        /// <summary>
        /// Returns null rather than an empty list, so callers must check before iterating;
        /// SimsInside does the same.
        /// </summary>
        public List<Sims3.SimIFace.ObjectGuid> SimsAtHomeOnLot
        {
            get { return null; }
        }

        public string Hours
        {
            get { return string.Empty; }
        }

        public bool ShouldShowActiveSimPlumbob
        {
            get { return false; }
        }

        public bool ContainsNonActiveHouseholdSims
        {
            get { return false; }
        }

        /// <summary>
        /// These handlers are empty and not virtual, so subclasses cannot react to clicks or focus
        /// changes through them.
        /// </summary>
        public void ClickedOn(UIMouseEventArgs eventArgs)
        {
        }
        public void MouseFocusChanged(bool hasFocus)
        {
        }

        public List<Sims3.SimIFace.ObjectGuid> SimsInside
        {
            get { return null; }
        }

        public bool IsActive 
        {
            get { return true; }
        }

        public bool ShowHotSpotGlow 
        {
            get { return false; }
        }

        public bool ShowDiveLotGlow
        {
            get { return false; }
        }


        public CareerSelectionMapTag(MapTagType type)
        {
            mType = type;
        }
    }
}
