/*
 * Builds the hover tooltip for a minor pet from the InsectTooltip layout, filling its image,
 * species, value and rarity fields. Each text field is auto-sized and any growth is summed into
 * one height delta. An empty value or rarity caption is instead moved up, and its space is
 * subtracted. The tooltip window is resized once by the total at the end.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Abstracts
{
	public class MinorPetTooltip : Tooltip
	{
		private const string kLayoutName = "InsectTooltip";
		private const int kTooltipWinExportID = 1;

		public MinorPetTooltip(ThumbnailKey thumbKey, MinorPet pet) : base("InsectTooltip", 1)
		{
			// Without a loaded layout window, nothing is filled in and the tooltip keeps its
			// default size.
			if (this.mTooltipWindow == null)
			{
				return;
			}
			// The image control (kImageID) shows the picture for the given thumbnail key.
			Window checkKey = (this.mTooltipWindow.GetChildByID(98642435u, true) as Window);
			if (checkKey != null)
			{
				(checkKey.Drawable as ImageDrawable).Image = UIUtils.GetUIImageFromThumbnailKey(thumbKey);
				checkKey.Invalidate();
			}
			float height = 0f;
			Text textText = this.mTooltipWindow.GetChildByID(98642432u, true) as Text;
			if (textText != null)
			{
				textText.Caption = pet.GetLocalizedSpecies(true);
				Rect area = textText.Area;
				// The species caption is auto-sized. Growth from 20 to 36 high adds 16 to the
				// delta, while a shrink restores the original area, so this field never contracts
				// the layout.
				textText.AutoSize(true);
				Rect area2 = textText.Area;
				if (area2.Height > area.Height)
				{
					height += textText.Area.Height - area.Height;
				}
				else
				{
					textText.Area = area;
				}
			}
			float oldHeight = 0f;
			float offset = 0f;
			bool nameCaptionSet = false;
			Text valueText = this.mTooltipWindow.GetChildByID(98642434u, true) as Text;
			if (valueText != null)
			{
				Rect area3 = valueText.Area;
				oldHeight = area3.Height;
				valueText.Caption = Localization.LocalizeString("Gameplay/Abstracts/MinorPet/Tooltip:Value", new object[]
				{
					pet.Cost
				});
				if (!string.IsNullOrEmpty(valueText.Caption))
				{
					valueText.AutoSize(true);
					Rect area4 = valueText.Area;
					if (area4.Height > oldHeight)
					{
						height += valueText.Area.Height - oldHeight;
					}
					nameCaptionSet = true;
				}
				else
				{
					// An empty value caption removes its own height plus its top offset, moving
					// the field up and shrinking the window by that amount.
					Rect area5 = valueText.Area;
					offset = area5.Height + valueText.Area.TopLeft.y;
					height -= offset;
					valueText.Position = new Vector2(valueText.Position.x, valueText.Position.y - offset);
				}
			}
			Text rarityText = this.mTooltipWindow.GetChildByID(98642433u, true) as Text;
			if (rarityText != null)
			{
				Rect area6 = rarityText.Area;
				oldHeight = area6.Height;
				rarityText.Caption = Localization.LocalizeString("Gameplay/Abstracts/MinorPet/Tooltip:Rarity", new object[]
				{
					MinorPet.GetLocalizedPetRarity(pet.Data.Rarity)
				});
				if (!string.IsNullOrEmpty(rarityText.Caption))
				{
					rarityText.TextColor = this.GetMinorPetRarityColor(pet.Data.Rarity);
					rarityText.AutoSize(true);
					Rect area7 = rarityText.Area;
					if (area7.Height > oldHeight)
					{
						height += rarityText.Area.Height - oldHeight;
					}
				}
				else
				{
					Rect area8 = rarityText.Area;
					// The rarity field's top offset is subtracted as well only when the value
					// caption was empty; when a value is shown, just the rarity field's height is
					// removed.
					offset = area8.Height + (nameCaptionSet ? 0f : rarityText.Area.TopLeft.y);
					height -= offset;
					rarityText.Position = new Vector2(rarityText.Position.x, rarityText.Position.y - offset);
				}
			}
			Rect rect = this.mTooltipWindow.Area;
			rect.Height += height;
			this.mTooltipWindow.Area = rect;
		}

		/// <summary>
		/// Maps rarity to a tooltip color through a quality: Common gives VeryNice, Uncommon
		/// Excellent, Rare Outstanding, ExtraordinarilyUnusual Perfect, and any other value falls
		/// back to VeryNice.
		/// </summary>
		private Color GetMinorPetRarityColor(MinorPetRarity rarity)
		{
			MinorPetRarity minorPetRarity = rarity;
			Quality key;
			if (minorPetRarity != MinorPetRarity.Common)
			{
				if (minorPetRarity != MinorPetRarity.Uncommon)
				{
					if (minorPetRarity != MinorPetRarity.Rare)
					{
						if (minorPetRarity != MinorPetRarity.ExtraordinarilyUnusual)
						{
							key = Quality.VeryNice;
						}
						else
						{
							key = Quality.Perfect;
						}
					}
					else
					{
						key = Quality.Outstanding;
					}
				}
				else
				{
					key = Quality.Excellent;
				}
			}
			else
			{
				key = Quality.VeryNice;
			}
			return QualityHelper.sQualityToTooltipColorHash[key];
		}

		/// <summary>
		/// IDs of the layout's controls; the name, rarity and value IDs run consecutively from
		/// kNameID.
		/// </summary>
		private enum ControlID
		{
			kNameID = 98642432,
			kRarityID,
			kValueID,
			kImageID = 98642435
		}
	}
}
