/*
 * Presents a rabbit hole as a map tag on the game-entry map. Left clicks and focus changes go to
 * GameEntryMaptagManager with MaptagTypes.RabbitHole and the rabbit hole's ObjectId value in place
 * of a lot id, while LotId itself returns 0. Apart from the hover text, the guid, the target, and
 * the fixed RabbitHole tag type with its colour, every property returns a constant value.
 */
namespace Sims3.Gameplay
{
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.MapTags;
    using Sims3.SimIFace;
    using Sims3.UI;
    using Sims3.UI.GameEntry;
    using System.Collections.Generic;

    public class GameEntryRabbitHoleMaptag : IMapTag
    {
        private RabbitHole mRabbitHole;

        /// <summary>
        /// Accepts null. HoverText, ObjectGuid and Target tolerate a null rabbit hole, and both
        /// event paths are skipped while Target is null.
        /// </summary>
        public GameEntryRabbitHoleMaptag(RabbitHole rabbitHole)
        {
            this.mRabbitHole = rabbitHole;
        }

        /// <summary>
        /// Only left clicks are handled, and only while a rabbit hole is held. The mouse position
        /// is mapped to the screen through the source window's parent.
        /// </summary>
        public void ClickedOn(UIMouseEventArgs eventArgs)
        {
            if ((this.Target != null) && (eventArgs.MouseKey == MouseKeys.kMouseLeft))
            {
                this.RabbitHoleSelected(eventArgs.SourceWindow.Parent.WindowToScreen(eventArgs.MousePosition));
            }
        }

        /// <summary>
        /// Sends focus changes keyed by the rabbit hole's object id value, and sends nothing while
        /// Target is null.
        /// </summary>
        public void MouseFocusChanged(bool hasFocus)
        {
            if (this.Target != null)
            {
                GameEntryMaptagManager.Instance.FireMapTagFocused(this.mRabbitHole.ObjectId.Value, MaptagTypes.RabbitHole, hasFocus);
            }
        }

        /// <summary>
        /// This tag has no locked state, so every accepted click reaches the manager, keyed by the
        /// rabbit hole's object id value.
        /// </summary>
        private void RabbitHoleSelected(Vector2 mouseClickScreen)
        {
            GameEntryMaptagManager.Instance.FireMapTagSelected(this.mRabbitHole.ObjectId.Value, MaptagTypes.RabbitHole, mouseClickScreen);
        }

        public bool AlwaysShow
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

        public MapTagFilterType FilterType
        {
            get
            {
                return MapTagFilterType.LocationOrAptMailbox;
            }
        }

        /// <summary>
        /// Uses the rabbit hole's localized name, or an empty string when no rabbit hole is held.
        /// </summary>
        public string HoverText
        {
            get
            {
                string str = "";
                if (this.mRabbitHole != null)
                {
                    str = this.mRabbitHole.GetLocalizedName();
                }
                return str;
            }
        }

        public string Hours
        {
            get
            {
                return string.Empty;
            }
        }

        public string HouseholdName
        {
            get
            {
                return string.Empty;
            }
        }

        public bool IsActive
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

        public string LotAddress
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Always 0; the selection and focus events carry the object id value instead.
        /// </summary>
        public ulong LotId
        {
            get
            {
                return 0L;
            }
        }

        public string LotName
        {
            get
            {
                return string.Empty;
            }
        }

        public ObjectGuid ObjectGuid
        {
            get
            {
                if (this.mRabbitHole != null)
                {
                    return this.mRabbitHole.ObjectId;
                }
                return ObjectGuid.InvalidObjectGuid;
            }
        }

        /// <summary>
        /// Returns Vector3.Invalid even when a rabbit hole is held, and UsesCustomPosition is
        /// false.
        /// </summary>
        public Vector3 Position
        {
            get
            {
                return Vector3.Invalid;
            }
        }

        public float RelationshipLevel
        {
            get
            {
                return 0f;
            }
        }

        public Color ShadeColor
        {
            get
            {
                return MapTag.GetShadeColor(this.TagType);
            }
        }

        public List<ObjectGuid> SimsAtHomeOnLot
        {
            get
            {
                return null;
            }
        }

        public List<ObjectGuid> SimsInside
        {
            get
            {
                return null;
            }
        }

        public bool ShouldShowActiveSimPlumbob
        {
            get
            {
                return false;
            }
        }

        public bool ShowDiveLotGlow
        {
            get
            {
                return false;
            }
        }

        public bool ShowHotSpotGlow
        {
            get
            {
                return false;
            }
        }

        public GameObject Target
        {
            get
            {
                return this.mRabbitHole;
            }
        }

        /// <summary>
        /// Fixed to RabbitHole, which also determines ShadeColor.
        /// </summary>
        public MapTagType TagType
        {
            get
            {
                return MapTagType.RabbitHole;
            }
        }

        public bool UsesCustomPosition
        {
            get
            {
                return false;
            }
        }
    }
}
