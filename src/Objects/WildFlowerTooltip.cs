/*
 * Builds the tooltip for a wildflower from a layout, filling in the image, name, value and rarity
 * controls and resizing the window to fit. Each shown text control is auto-sized, and its growth
 * beyond its original height is added to extraHeight. A text control left empty is moved up, and
 * its height is taken off. The background's final height is therefore its original height plus the
 * net change. The rarity line is also coloured by mapping the plant rarity to an item quality.
 */
using System;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.UI;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects
{
    public class WildFlowerTooltip : Tooltip
    {
        private const string kLayoutName = "InsectTooltip";

        private const int kTooltipWinExportID = 1;

        private enum ControlID : int
        {
            kNameID = 0x05E12A00,
            kRarityID = 0x05E12A01,
            kValueID = 0x05E12A02,
            kImageID = 0x05E12A03,
        }

        public WildFlowerTooltip(ThumbnailKey thumbKey, Wildflower flower)
          : base(kLayoutName, kTooltipWinExportID)
        {
            // Without a window from the layout there are no controls to fill, so the tooltip stays
            // empty.
            if (mTooltipWindow == null)
            {
                // mTooltipWindow is part of Tooltip
                return;
            }

            // Child lookups search the whole tree; a control that is missing or of another type is
            // skipped and adds nothing to the size change.
            Window imgArea = mTooltipWindow.GetChildByID((uint)ControlID.kImageID, true) as Window;
            if (imgArea != null)
            {
                (imgArea.Drawable as ImageDrawable).Image = UIUtils.GetUIImageFromThumbnailKey(thumbKey);
                // Forces a redraw so the new image shows.
                imgArea.Invalidate();
            }

            // Let's resize. We don't know how many lines of text we'll have.
            float extraHeight = 0f;

            // Let's deal with the name.
            Text nameText = mTooltipWindow.GetChildByID((uint)ControlID.kNameID, true) as Text;
            if (nameText != null)
            {
                nameText.Caption = flower.LocalizedName;
                // The name's area may grow but never shrinks, because a smaller auto-size result
                // is undone; for example, a height that goes from 20 to 34 adds 14.
                Rect origArea = nameText.Area;
                nameText.AutoSize(true);
                Rect newArea = nameText.Area;
                if (newArea.Height > origArea.Height)
                {
                    extraHeight += nameText.Area.Height - origArea.Height;
                }
                else
                {
                    // Keep the original bigger area.
                    nameText.Area = origArea;
                }
            }

            // Let's deal with the value.
            float textHeight = 0;
            float diffHeight = 0;
            bool usedValueText = false;
            Text valueText = mTooltipWindow.GetChildByID((uint)ControlID.kValueID, true) as Text;
            if(valueText != null)
            {
                Rect origArea = valueText.Area;

                // textHeight is shared with the rarity section, which sets it again before using
                // it.
                textHeight = origArea.Height;
                valueText.Caption = Localization.LocalizeString("Gameplay/Objects/Wildflower/Tooltip:Value", flower.Cost);

                // The cost is put into a localized string, and an empty result is treated as
                // having no value line.
                if (!string.IsNullOrEmpty(valueText.Caption))
                {
                    valueText.AutoSize(true);
                    Rect newArea = valueText.Area;
                    // Unlike the name, the value keeps its auto-sized area even when that area is
                    // smaller.
                    if (newArea.Height > textHeight)
                    {
                        extraHeight += valueText.Area.Height - textHeight;
                    }

                    // This flag decides below whether the rarity line also gives up its top
                    // offset.
                    usedValueText = true;
                }
                else
                {
                    // A dropped value line gives up both its height and its top offset, and it
                    // moves up by that sum; for example, a height of 18 at y 4 takes 22 off
                    // extraHeight.
                    diffHeight = origArea.Height + valueText.Area.TopLeft.y;
                    extraHeight -= diffHeight;
                    valueText.Position = new Vector2(valueText.Position.x, valueText.Position.y - diffHeight);
                }               
            }

            // Let's deal with the rarity.
            Text rarityText = mTooltipWindow.GetChildByID((uint)ControlID.kRarityID, true) as Text;
            if (rarityText != null)
            {
                // The rarity comes from the static flower data, indexed by the flower's type.
                PlantRarity rarity = Wildflower.sWildflowerData[flower.TypeOfWildFlower].Rarity;             
                Rect origArea = rarityText.Area;

                textHeight = origArea.Height;

                rarityText.Caption = Plant.GetRarityTooltipText(rarity);

                if (!string.IsNullOrEmpty(rarityText.Caption))
                {
                    // The colour is set only when there is rarity text to show.
                    rarityText.TextColor = GetWildFlowerRarityColor(rarity);
                    rarityText.AutoSize(true);
                    Rect newArea = rarityText.Area;
                    if (newArea.Height > textHeight)
                    {
                        extraHeight += rarityText.Area.Height - textHeight;
                    }
                }
                else
                {
                    // The rarity's top offset is taken off only when the value line was also
                    // dropped; after a shown value only the rarity height goes (as in
                    // InsectTooltip and MinorPetTooltip).
                    diffHeight = origArea.Height + (usedValueText ? 0f : rarityText.Area.TopLeft.y);
                    extraHeight -= diffHeight;
                    rarityText.Position = new Vector2(rarityText.Position.x, rarityText.Position.y - diffHeight);
                }
            }
            

            // Let's resize the background.
            Rect bkgArea = mTooltipWindow.Area;
            // For example, a name that grew by 14 and a dropped value line of 22 shrink the
            // background by 8 overall.
            bkgArea.Height += extraHeight;
            mTooltipWindow.Area = bkgArea;
        }


        private Color GetWildFlowerRarityColor(PlantRarity rarity)
        {
            // Convert rarity to quality.
            Quality quality;

            // Any rarity not listed falls through to VeryNice, the same as Common.
            switch (rarity)
            {
                case PlantRarity.Uncommon:
                    quality = Quality.Excellent;
                    break;
                case PlantRarity.Rare:
                    quality = Quality.Outstanding;
                    break;
                case PlantRarity.Special:
                    quality = Quality.Perfect;
                    break;
                case PlantRarity.Common:
                default:
                    quality = Quality.VeryNice;
                    break;
            }

            // The colour comes from the shared quality-to-colour table, looked up by the mapped
            // quality.
            return QualityHelper.sQualityToTooltipColorHash[quality];
        }
    }

}
