/*
 * Builds a tooltip for a scientific sample by loading a layout and filling its child controls from
 * the sample: the icon from a thumbnail key, the catalog name, a creator line and the subject
 * text. Controls are found by the numeric IDs in the private enum, and the autosize controller
 * runs last so the window fits the text already set.
 */
using Sims3.UI;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Metadata;

namespace Sims3.Gameplay.Objects
{
    public class ScientificSampleTooltip : Tooltip
    {
        public ScientificSampleTooltip(ThumbnailKey thumbKey, ScientificSample sample)
            : base("ScientificSampleTooltip", kTooltipWinExportID)
        {
            // If the base constructor produced no window, none of the child controls exist, so the
            // constructor stops and nothing is filled in.
            if (mTooltipWindow == null)
            {
                return;
            }

            Window iconWindowPtr = mTooltipWindow.GetChildByID((uint) ControlID.SampleIcon, true) as Window;
            (iconWindowPtr.Drawable as ImageDrawable).Image = UIUtils.GetUIImageFromThumbnailKey(thumbKey);
            iconWindowPtr.Invalidate();

            Text sampleCaption = mTooltipWindow.GetChildByID((uint) ControlID.SampleType, true) as Text;
            sampleCaption.Caption = sample.CatalogName;

            Text samplerCaption = mTooltipWindow.GetChildByID((uint) ControlID.SamplerNameText, true) as Text;
            // A sample with no creator gets the "UnknownCreator" string with no arguments;
            // otherwise the creator is passed as the argument to "SamplerCaption".
            samplerCaption.Caption = (sample.Creator == null ? 
                ScientificSample.LocalizeString("UnknownCreator", new object[0]) : 
                ScientificSample.LocalizeString("SamplerCaption", new object[] {sample.Creator}));

            string dateString = string.Empty;

            Text subjectCaption = mTooltipWindow.GetChildByID((uint) ControlID.SampleSubject, true) as Text;
            subjectCaption.Caption = sample.Subject.GetSubjectString();

            AutosizeBaseController autoSizeController = mTooltipWindow.GetChildByID((uint) ControlID.AutoSizeController, true) as
                AutosizeBaseController;
            // Runs only after every caption has been assigned, so the sizing measures the final
            // text.
            autoSizeController.AutosizeFields();
        }

        /// <summary>
        /// Child control IDs within the tooltip layout, cast to uint for GetChildByID.
        /// </summary>
        private enum ControlID : uint
        {
            SampleIcon = 0xe9f53fd,
            SampleType = 0x5e12a00,
            SampleSubject = 0xe9f5129,
            SamplerNameText = 0xe9f50c4,
            AutoSizeController = 0xef12ed0,
        }

        private const string kLayoutName = "ScientificSampleTooltip";

        private const int kTooltipWinExportID = 1;
    }
}
