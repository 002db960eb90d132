/*
 * Fills a tooltip layout with an insect's thumbnail, name, value and rarity, then resizes the
 * window by the net change in height of those text fields. Name, value and rarity each add their
 * growth to a running heightDelta. An empty value or rarity caption collapses that row upward and
 * subtracts its space instead. SetUserCreated and SetWildCaught append a tag line to the name
 * after construction.
 */
namespace Sims3.Gameplay.Objects.Insect {
    public class InsectTooltip : Sims3.UI.Tooltip {
        private const int kTooltipWinExportID = 1;
        private const string kLayoutName = "InsectTooltip";
        public InsectTooltip(Sims3.SimIFace.ThumbnailKey thumbKey, Sims3.Gameplay.Objects.Insect.InsectData insectData, int insectValue, string insectName) : base(kLayoutName, kTooltipWinExportID) {
            // If the layout failed to load, the constructor returns with nothing filled in, and
            // later calls to SetUserCreated or SetWildCaught would use a null window.
            if (mTooltipWindow == null)
                return;

            Sims3.UI.Window image = mTooltipWindow.GetChildByID((uint)ControlID.kImageID, true) as Sims3.UI.Window;
            if (image != null) {
                (image.Drawable as Sims3.UI.ImageDrawable).Image = Sims3.UI.UIUtils.GetUIImageFromThumbnailKey(thumbKey);
                image.Invalidate();
            }

            float heightDelta = 0f;
            Sims3.UI.Text nameText = mTooltipWindow.GetChildByID((uint)ControlID.kNameID, true) as Sims3.UI.Text;
            if (nameText != null) {
                // With a custom insectName, a species-with-name string from the fishing tables
                // combines the species name and the given name.
                if (string.IsNullOrEmpty(insectName))
                    nameText.Caption = insectData.GetLocalizedName();
                else
                    nameText.Caption = Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Excel/Fishing/Fish:SpeciesWithName", insectData.GetLocalizedName(), insectName);

                Sims3.SimIFace.Rect oldArea = nameText.Area;
                nameText.AutoSize(true);
                // Only growth counts. If AutoSize made the text shorter, the original area is
                // restored so the row keeps its designed size.
                if (nameText.Area.Height > oldArea.Height)
                    heightDelta += nameText.Area.Height - oldArea.Height;
                else
                    nameText.Area = oldArea;
            }

            float oldHeight = 0f;
            float offset = 0f;
            bool valueShown = false;
            Sims3.UI.Text valueText = mTooltipWindow.GetChildByID((uint)ControlID.kValueID, true) as Sims3.UI.Text;
            if (valueText != null) {
                oldHeight = valueText.Area.Height;
                valueText.Caption = Sims3.Gameplay.Utilities.Localization.LocalizeString("Ui/Tooltip/Insects:Value", insectValue);
                // An empty caption hides the value row. The row moves up by its height plus its
                // top offset, and that amount comes off the window height.
                if (!string.IsNullOrEmpty(valueText.Caption)) {
                    valueText.AutoSize(true);
                    if (valueText.Area.Height > oldHeight)
                        heightDelta += valueText.Area.Height - oldHeight;
                    valueShown = true;
                } else {
                    offset = valueText.Area.Height + valueText.Area.TopLeft.y;
                    heightDelta -= offset;
                    valueText.Position = new Sims3.SimIFace.Vector2(valueText.Position.x, valueText.Position.y - offset);
                }
            }

            Sims3.UI.Text rarityText = mTooltipWindow.GetChildByID((uint)ControlID.kRarityID, true) as Sims3.UI.Text;
            if (rarityText != null) {
                oldHeight = rarityText.Area.Height;
                rarityText.Caption = Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Objects/Gardening/Plant:RarityTooltipText", insectData.GetLocalizedRarity());
                if (!string.IsNullOrEmpty(rarityText.Caption)) {
                    rarityText.TextColor = GetInsectRarityColor(insectData.Rarity);
                    rarityText.AutoSize(true);
                    if (rarityText.Area.Height > oldHeight)
                        heightDelta += rarityText.Area.Height - oldHeight;
                } else {
                    // The rarity row removes its top offset only when the value row was not shown,
                    // because a shown value row leaves that gap in place. For example, with the
                    // value shown and an empty rarity of height 16, heightDelta drops by 16.
                    offset = rarityText.Area.Height + (valueShown ? 0f : rarityText.Area.TopLeft.y);
                    heightDelta -= offset;
                    rarityText.Position = new Sims3.SimIFace.Vector2(rarityText.Position.x, rarityText.Position.y - offset);
                }
            }

            // Applies the net change to the window. For example, a name that grew by 14 plus a
            // collapsed rarity row of 16 shrinks the window by 2.
            Sims3.SimIFace.Rect area = mTooltipWindow.Area;
            area.Height += heightDelta;
            mTooltipWindow.Area = area;
        }
        public void SetUserCreated() {
            // Adds a newline and the user-created tag to the name caption. The window height is
            // not recalculated for the extra line.
            Sims3.UI.Text nameText = mTooltipWindow.GetChildByID((uint)ControlID.kNameID, true) as Sims3.UI.Text;
            if (nameText != null) {
                nameText.Caption = nameText.Caption + '\n';
                nameText.Caption += Sims3.Gameplay.Utilities.Localization.LocalizeString("Ui/Caption/Nanite:UserCreatedTag");
            }
        }
        public void SetWildCaught() {
            Sims3.UI.Text nameText = mTooltipWindow.GetChildByID((uint)ControlID.kNameID, true) as Sims3.UI.Text;
            if (nameText != null) {
                nameText.Caption = nameText.Caption + '\n';
                nameText.Caption += Sims3.Gameplay.Utilities.Localization.LocalizeString("Ui/Caption/Nanite:WildCaughtTag");
            }
        }
        /// <summary>
        /// Reuses the quality tooltip colors, one quality level per rarity. Unknown rarities get
        /// the same color as Common.
        /// </summary>
        private Sims3.SimIFace.Color GetInsectRarityColor(Sims3.Gameplay.Objects.Insect.InsectRarity rarity) {
            Quality quality;
            switch (rarity) {
                case Sims3.Gameplay.Objects.Insect.InsectRarity.Common:
                    quality = Quality.VeryNice;
                    break;
                case Sims3.Gameplay.Objects.Insect.InsectRarity.Uncommon:
                    quality = Quality.Excellent;
                    break;
                case Sims3.Gameplay.Objects.Insect.InsectRarity.Rare:
                    quality = Quality.Outstanding;
                    break;
                case Sims3.Gameplay.Objects.Insect.InsectRarity.ExtraordinarilyUnusual:
                    quality = Quality.Perfect;
                    break;
                default:
                    quality = Quality.VeryNice;
                    break;
            }
            return QualityHelper.sQualityToTooltipColorHash[quality];
        }
        /// <summary>
        /// Child control IDs looked up in the tooltip layout.
        /// </summary>
        private enum ControlID : int {
            kNameID = 98642432,
            kRarityID = 98642433,
            kValueID = 98642434,
            kImageID = 98642435,
        }
    }
}
