/*
 * Map tag that marks a rabbit hole, storing the rabbit hole and tag type given at construction and
 * answering the IMapTag queries from them. Lot name, address and hover text are read from the
 * rabbit hole when one is set. Most other members return fixed values, such as a zero lot id, an
 * invalid position, empty strings or null lists. The tag passes every filter, is always shown and
 * has a high fixed priority, while clicks and focus changes do nothing.
 */
namespace Sims3.Gameplay.Careers
{
    using Sims3.Gameplay.Abstracts;
    using Sims3.SimIFace;
    using Sims3.UI;
    using Sims3.UI.Controller;
    using System.Collections.Generic;

    public class CareerSelectionLotMaptag : IMapTag
    {
        /// <summary>
        /// The marked building; when null, the name, address and hover text getters fall back to
        /// empty strings.
        /// </summary>
        private RabbitHole mRabbitHole;
        private MapTagType mType;

        public CareerSelectionLotMaptag(RabbitHole rabbithole, MapTagType type)
        {
            mRabbitHole = rabbithole;
            mType = type;
        }

        // Properties
        public GameObject Target
        {
            get
            {
                return mRabbitHole;
            }
        }

        public MapTagType TagType
        {
            get
            {
                return mType;
            }
        }

        public MapTagFilterType FilterType
        {
            get
            {
                // Reports the All filter, so the tag's visibility does not depend on the chosen
                // map filter.
                return MapTagFilterType.All;
            }
        }

        public ulong LotId
        {
            get
            {
                // Returns zero rather than the rabbit hole's lot id.
                return 0;
            }
        }

        public Sims3.SimIFace.Vector3 Position
        {
            get
            {
                // Reports Vector3.Invalid instead of a world position.
                return Sims3.SimIFace.Vector3.Invalid;
            }
        }

        public string HouseholdName
        {
            get
            {
                return string.Empty;
            }
        }

        public string LotName
        {
            get
            {
                if (mRabbitHole != null)
                {
                    // The name comes from the lot the rabbit hole currently sits on.
                    return mRabbitHole.LotCurrent.Name;
                }

                return string.Empty;
            }
        }

        public string LotAddress
        {
            get
            {
                if (mRabbitHole != null)
                {
                    return mRabbitHole.LotCurrent.Address;
                }

                return string.Empty;
            }
        }

        public string HoverText
        {
            get
            {
                if (mRabbitHole != null)
                {
                    return mRabbitHole.ToTooltipString();
                }

                return string.Empty;
            }
        }

        public ObjectGuid ObjectGuid
        {
            get
            {
                return mRabbitHole.ObjectId;
            }
        }

        public string OpportunityTarget
        {
            get
            {
                return string.Empty;
            }
        }

        public float RelationshipLevel
        {
            get
            {
                return 0;
            }
        }

        public float Priority
        {
            get
            {
                // Fixed at 1000 for every instance, whatever its tag type.
                return 1000;
            }
        }

        public bool AlwaysShow
        {
            get
            {
                return true;
            }
        }

        public bool IsSimInContainer
        {
            get
            {
                return false;
            }
        }

        public bool IsSimInRabbithole
        {
            get
            {
                return false;
            }
        }

        public List<ObjectGuid> SimsAtHomeOnLot
        {
            get
            {
                // Returns null rather than an empty list, so callers iterating it must check
                // first.
                return null;
            }
        }

        public string Hours
        {
            get
            {
                return string.Empty;
            }
        }

        public bool ShouldShowActiveSimPlumbob
        {
            get
            {
                return false;
            }
        }

        public bool ContainsNonActiveHouseholdSims
        {
            get
            {
                return false;
            }
        }

        // Methods
        public void ClickedOn(UIMouseEventArgs eventArgs)
        {
        }

        /// <summary>
        /// Focus changes are ignored, just as clicks are in ClickedOn.
        /// </summary>
        public void MouseFocusChanged(bool hasFocus)
        {
        }

        public List<ObjectGuid> SimsInside
        {
            get
            {
                return null;
            }
        }
    }
}
