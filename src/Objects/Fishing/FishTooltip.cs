/*
 * Builds a fish tooltip from a named layout and fills its child controls by id: thumbnail, name,
 * weight, caught-by text, quality and fertilizer strength, then autosizes it. Each control is
 * searched for recursively and skipped if it is missing or of another type, so a layout without
 * some controls still shows the rest.
 */
using System;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Objects.Fishing
{
    // Tooltip for Fish
    public class FishTooltip : Tooltip
    {
        const string kLayoutName = "FishTooltip";
        /// <summary>
        /// The export id is passed to the base with the layout name to select the window inside
        /// that layout.
        /// </summary>
        const int kTooltipWinExportID = 1;
        enum ControlID
        {
            kNameID = 98642432,
            kQualityID = 98642433,
            kWeightID = 98642434,
            kIconID = 98642435,
            kFertilizerID = 98642436,
            kCaughtByID = 124394398,
            kAutoSizeController = 98642442
        }

        public FishTooltip(ThumbnailKey thumbKey, string localizedName, Quality quality, float weight, string caughtByString, string fertilizerStrength)
            : base(kLayoutName, kTooltipWinExportID)
        {
            // If the base could not create the window, the tooltip stays empty and no controls are
            // filled.
            if (mTooltipWindow == null)
                return;

            // Update the thumbnail icon
            Window thumbnailWindow = mTooltipWindow.GetChildByID((uint)ControlID.kIconID, true) as Window;
            if (thumbnailWindow != null)
            {
                (thumbnailWindow.Drawable as ImageDrawable).Image = UIManager.GetThumbnailImage(thumbKey);
                thumbnailWindow.Invalidate();
            }

            // Update the name
            Text nameText = mTooltipWindow.GetChildByID((uint)ControlID.kNameID, true) as Text;
            if (nameText != null)
            {
                nameText.Caption = localizedName;
            }

            // Update Weight
            Text weightText = mTooltipWindow.GetChildByID((uint)ControlID.kWeightID, true) as Text;
            if (weightText != null)
            {
                // The raw weight is passed as a format argument, so the localized string decides
                // how it is shown.
                weightText.Caption = Localization.LocalizeString("Gameplay/Objects/Fishing:FishWeight", weight);
            }

            // Update Caught by
            Text caughtByText = mTooltipWindow.GetChildByID((uint)ControlID.kCaughtByID, true) as Text;
            if (caughtByText != null)
            {
                caughtByText.Caption = caughtByString;
            }

            // Update the quality
            Text qualityText = mTooltipWindow.GetChildByID((uint)ControlID.kQualityID, true) as Text;
            if (qualityText != null)
            {
                // Color and wording both come from the plant quality helpers, so fish quality
                // looks the same as produce quality.
                qualityText.TextColor = QualityHelper.sQualityToTooltipColorHash[quality];
                qualityText.Caption = Plant.GetQualityTooltipText(quality);
            }

            // Update the fertilizer strength
            Text fertilizerText = mTooltipWindow.GetChildByID((uint)ControlID.kFertilizerID, true) as Text;
            if (fertilizerText != null)
            {
                // A null or empty strength clears the line instead of showing the heading with no
                // value.
                if (String.IsNullOrEmpty(fertilizerStrength))
                {
                    fertilizerText.Caption = String.Empty;
                }
                else
                {
                    fertilizerText.Caption = Localization.LocalizeString("Ui/Tooltip/IngredientTooltip:FertilizerHeading", fertilizerStrength);
                }
            }

            // Autosize the tooltip
            AutosizeBaseController autosize = mTooltipWindow.GetChildByID((uint)ControlID.kAutoSizeController, true) as AutosizeBaseController;
            if (autosize != null)
            {
                // Runs last so the sizing reflects every caption set above.
                autosize.AutosizeFields();
            }
        }
    }
}
