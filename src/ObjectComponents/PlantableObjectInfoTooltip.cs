/*
 * Fills the tooltip for a plantable object from a layout: icon, name, quality, rarity, fertilizer
 * and emotional-charge rows. Every constructor goes through Update and passes empty strings,
 * white, Neutral and false for the parts it lacks. Update keeps a running height change as it
 * fills each row. A filled row adds whatever it grew by after AutoSize; an empty row subtracts its
 * height, and in most cases its top offset, and is moved up by that amount. At the end the window
 * height changes by the total.
 */
namespace Sims3.Gameplay.ObjectComponents
{
    using Sims3.Gameplay.Objects;
    using Sims3.Gameplay.Objects.Gardening;
    using Sims3.Gameplay.Utilities;
    using Sims3.SimIFace;
    using Sims3.UI;

    public class PlantableObjectInfoTooltip : Tooltip
    {
        #region Members

        private const string kLayoutName = "PlantableObjectInfoTooltip";
        private const int kTooltipWinExportID = 1;
        /// <summary>
        /// Control IDs of the layout's child windows; each member after the first takes the next
        /// value.
        /// </summary>
        private enum ControlID : int
        {
            kNameID = 98642432,
            kQualityID,
            kRarityID,
            kIconID,
            kFertilizerID,
            kEmotionChargeID
        }

        #endregion // Members

        #region Constructors

        public PlantableObjectInfoTooltip(ThumbnailKey thumbKey, string localizedName)
            : base(kLayoutName, kTooltipWinExportID)
        {
            // Name and icon only; the empty rarity and quality strings make both rows collapse in
            // Update.
            Update(thumbKey, localizedName, string.Empty, string.Empty, Color.White, null, CrystalPlant.ChargeTypes.Neutral, false);
        }

        public PlantableObjectInfoTooltip(ThumbnailKey thumbKey, string localizedName, PlantRarity rarity)
            : base(kLayoutName, kTooltipWinExportID)
        {
            Update(thumbKey, localizedName, Plant.GetRarityTooltipText(rarity), string.Empty, Color.White, null, CrystalPlant.ChargeTypes.Neutral, false);
        }

        public PlantableObjectInfoTooltip(ThumbnailKey thumbKey, string localizedName, PlantRarity rarity,
            CrystalPlant.ChargeTypes chargeType, bool showCharge)
            : base(kLayoutName, kTooltipWinExportID)
        {
            Update(thumbKey, localizedName, Plant.GetRarityTooltipText(rarity), string.Empty, Color.White, null, chargeType, showCharge);
        }

        public PlantableObjectInfoTooltip(ThumbnailKey thumbKey, string localizedName, Quality quality, PlantRarity rarity, string fertilizerStrength)
            : base(kLayoutName, kTooltipWinExportID)
        {
            // The quality colour comes from QualityHelper.sQualityToTooltipColorHash, keyed by the
            // quality passed in.
            Update(thumbKey, localizedName, Plant.GetRarityTooltipText(rarity), Plant.GetQualityTooltipText(quality),
                QualityHelper.sQualityToTooltipColorHash[quality], fertilizerStrength, CrystalPlant.ChargeTypes.Neutral, false);
        }

        public PlantableObjectInfoTooltip(ThumbnailKey thumbKey, string localizedName, Quality quality, PlantRarity rarity,
            string fertilizerStrength, CrystalPlant.ChargeTypes chargeType, bool showCharge)
            : base(kLayoutName, kTooltipWinExportID)
        {
            Update(thumbKey, localizedName, Plant.GetRarityTooltipText(rarity), Plant.GetQualityTooltipText(quality),
                QualityHelper.sQualityToTooltipColorHash[quality], fertilizerStrength, chargeType, showCharge);
        }
        #endregion // Constructors

        #region Methods

        private void Update(ThumbnailKey thumbKey, string localizedName, string rarityString, string qualityString, Color qualityTextColor, string fertilizerStrength
                             , CrystalPlant.ChargeTypes chargeType, bool showEmotionalCharge)
        {
            // Without a tooltip window nothing is filled and the size is left unchanged.
            if (this.mTooltipWindow == null)
            {
                return;
            }

            // verticalSize holds the net height change over all rows; nameHeight is reused to hold
            // each row's height before AutoSize.
            float verticalSize = 0;
            float nameHeight = 0;

            // Set the icon image.
            Window window = this.mTooltipWindow.GetChildByID((uint)PlantableObjectInfoTooltip.ControlID.kIconID, true) as Window;
            (window.Drawable as ImageDrawable).Image = UIUtils.GetUIImageFromThumbnailKey(thumbKey);
            // The icon window is invalidated after its image changes.
            window.Invalidate();

            // Update name text.
            Text text = this.mTooltipWindow.GetChildByID((uint)PlantableObjectInfoTooltip.ControlID.kNameID, true) as Text;
            text.Caption = localizedName;


            // True only when both rarity and quality are empty; it decides whether the empty
            // quality row also removes its top offset.
            bool shouldDisplayMoreInfo = (rarityString == string.Empty) && (string.Empty == qualityString);

            // Update quality text.
            Text qualityText = this.mTooltipWindow.GetChildByID((uint)PlantableObjectInfoTooltip.ControlID.kQualityID, true) as Text;
            qualityText.Caption = qualityString;
            qualityText.TextColor = qualityTextColor;

            if (qualityString != string.Empty)
            {
                // Adjust the size of the tooltip to accomadate the quality description.
                nameHeight = qualityText.Area.Height;
                qualityText.AutoSize(true);
                if (qualityText.Area.Height > nameHeight)
                {
                    // Only growth counts: a row 16 high that AutoSize grows to 32 adds 16, while a
                    // row that shrinks adds nothing.
                    verticalSize += qualityText.Area.Height - nameHeight;
                }
            }
            else
            {
               // An empty quality row removes its height, plus its top offset only when rarity is
               // empty too. With height 20 at top 5, that is 20 when there is rarity text and 25
               // without.
               float emptyheight = qualityText.Area.Height + ( shouldDisplayMoreInfo ? qualityText.Area.TopLeft.y : 0.0f);
               verticalSize -= emptyheight ;
               qualityText.Position = new Vector2(qualityText.Position.x, qualityText.Position.y - emptyheight);
            }

            // Update rarity text.
            Text rarityText = this.mTooltipWindow.GetChildByID((uint)PlantableObjectInfoTooltip.ControlID.kRarityID, true) as Text;
            rarityText.Caption = rarityString;
            if (rarityString != string.Empty)
            {
                // Adjust the size of the tooltip to accomadate the rarity description.
                nameHeight = rarityText.Area.Height;
                rarityText.AutoSize(true);
                if (rarityText.Area.Height > nameHeight)
                {
                    verticalSize += rarityText.Area.Height - nameHeight;
                }

            }
            else
            {
                // An empty rarity row always removes both its height and its top offset.
                float emptyheight = rarityText.Area.Height + rarityText.Area.TopLeft.y ;
                verticalSize -= emptyheight;
                rarityText.Position = new Vector2(rarityText.Position.x, rarityText.Position.y - emptyheight);

            }

            // Update fertilizer text.
            Text fertilizerText = this.mTooltipWindow.GetChildByID((uint)PlantableObjectInfoTooltip.ControlID.kFertilizerID, true) as Text;
            // Fertilizer text appears only for a non-null, non-empty strength, inserted into the
            // localized heading.
            if (false == string.IsNullOrEmpty(fertilizerStrength))
            {
                fertilizerText.Caption = Localization.LocalizeString("Ui/Tooltip/IngredientTooltip:FertilizerHeading",
                    new object[] { fertilizerStrength });

                nameHeight = fertilizerText.Area.Height;
                fertilizerText.AutoSize(true);

                if (fertilizerText.Area.Height > nameHeight)
                {
                    verticalSize += fertilizerText.Area.Height - nameHeight;
                }
            }
            else
            {
                fertilizerText.Caption = string.Empty;

                float emptyheight = fertilizerText.Area.Height + fertilizerText.Area.TopLeft.y;
                verticalSize -= emptyheight;
                fertilizerText.Position = new Vector2(fertilizerText.Position.x, fertilizerText.Position.y - emptyheight );

            }

            // Update emotional charge text.
            Text emotionalCharge = this.mTooltipWindow.GetChildByID((uint)PlantableObjectInfoTooltip.ControlID.kEmotionChargeID, true) as Text;
            // The charge row is looked up and, when found, filled only if showEmotionalCharge is
            // set; otherwise it collapses like the other empty rows.
            if (emotionalCharge != null)
            {
                if (showEmotionalCharge)
                {
                    emotionalCharge.Caption = CrystalFlower.GetEmotionalChargeTooltipText(chargeType);

                    nameHeight = emotionalCharge.Area.Height;
                    emotionalCharge.AutoSize(true);

                    if (emotionalCharge.Area.Height > nameHeight)
                    {
                        verticalSize += emotionalCharge.Area.Height - nameHeight;
                    }
                }
                else
                {
                    emotionalCharge.Caption = string.Empty;

                    float emptyheight = emotionalCharge.Area.Height + emotionalCharge.Area.TopLeft.y;
                    verticalSize -= emptyheight;
                    emotionalCharge.Position = new Vector2(emotionalCharge.Position.x, emotionalCharge.Position.y - emptyheight);
                }
            }

            // Adjust the window size.
            Rect area = this.mTooltipWindow.Area;
            // The area is copied, changed and assigned back. A negative total shrinks the window;
            // for example, collapsing rows that remove 20 and 25 gives -45.
            area.Height += verticalSize;

            this.mTooltipWindow.Area = area;
        }

        #endregion
    }
}
