/*
 * Fills a tooltip layout with an icon, name, type name, description and a weight-and-value line.
 * It then grows the tooltip window by however much the description and weight texts grew when
 * auto-sized. Each child control is looked up by ID. The constructor does nothing further if the
 * layout window was not created.
 */
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Abstracts
{
    public class RgmTooltip : Tooltip
    {
        private const string kLayoutName = "RgmTooltip";
        private const int kTooltipWinExportID = 1;
        private enum ControlID : uint
        {
            /// <summary>
            /// Members after kNameID take consecutive values, so each later control ID is kNameID
            /// plus 1 to 4, in declaration order.
            /// </summary>
            kNameID = 98642432U, kDescriptionID, kWeightValueID, kIconID, kTypeNameID
        }

        public RgmTooltip(ThumbnailKey thumbKey, string localizedName, string localizedTypeName, string localizedDescription, float weight, int value)
            : base("RgmTooltip", 1)
        {
          if (mTooltipWindow == null)
            return;

          Window window1 = mTooltipWindow.GetChildByID((uint) ControlID.kIconID, true) as Window;
          Image image = UIManager.GetThumbnailImage(thumbKey);
          ImageDrawable imageDrawable = window1.Drawable as ImageDrawable;
          imageDrawable.Image = image;
          window1.Invalidate();

          Text nameText = mTooltipWindow.GetChildByID((uint) ControlID.kNameID, true) as Text;
          if (nameText != null)
          {
            nameText.Caption = localizedName;
            nameText.AutoSize(true);
          }

          Text typeNameText = mTooltipWindow.GetChildByID((uint) ControlID.kTypeNameID, true) as Text;
          if (typeNameText != null)
            typeNameText.Caption = localizedTypeName;

          // Window area management (resize window if text needs more space)
          float lastAreaHeightDelta = 0;
          // Only growth is summed; a text that shrinks adds nothing, so the window never gets
          // smaller. For example, description height going from 40 to 64 adds 24 and weight
          // staying at 20 adds 0, so the window grows by 24.
          float lastTextAreaHeight = 0;

          Text descriptionText = mTooltipWindow.GetChildByID((uint)ControlID.kDescriptionID, true) as Text;
          if (descriptionText != null)
          {
            // The height is read before the caption changes, so the difference after AutoSize is
            // the growth caused by the new text.
            Rect clone = descriptionText.Area;
            lastTextAreaHeight = clone.Height;
            descriptionText.Caption = localizedDescription;
            descriptionText.AutoSize(true);
            clone = descriptionText.Area;
            if (clone.Height > lastTextAreaHeight)
              lastAreaHeightDelta += descriptionText.Area.Height - lastTextAreaHeight;
          }

          Text weightValueText = mTooltipWindow.GetChildByID((uint)ControlID.kWeightValueID, true) as Text;
          if (weightValueText != null)
          {
            Rect clone = weightValueText.Area;
            lastTextAreaHeight = clone.Height;
            // Weight and value are both passed as format arguments to a single localized string.
            weightValueText.Caption = Localization.LocalizeString("Gameplay/Objects/Spawners:RgmTooltipWeight", weight, value);
            weightValueText.AutoSize(true);
            clone = weightValueText.Area;
            if (clone.Height > lastTextAreaHeight)
              lastAreaHeightDelta += weightValueText.Area.Height - lastTextAreaHeight;
          }

          // The area is copied, changed and assigned back; the new height only takes effect
          // through that assignment.
          Rect clone1 = mTooltipWindow.Area;
          clone1.Height += lastAreaHeightDelta;
          mTooltipWindow.Area = clone1;
        }
    }
}
