/*
 * Lets a sim move its household's home to a private lot that the household holds through real
 * estate. Test greys the entry out when editing the town is not valid for the actor's home lot.
 * Otherwise it offers the entry only in the home world and only for lots the real-estate manager
 * lists as move-to candidates. Run asks the player to confirm with the property's name and moves
 * the home lot only on a yes.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Core
{
	internal class MoveToThisLot : Interaction<Sim, Lot>
	{
		public static readonly InteractionDefinition Singleton = new Definition();

		const string sLocalizationKey = "Gameplay/Core/MoveToThisLot";

		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}

		[DoesntRequireTuning]
		private sealed class Definition : InteractionDefinition<Sim, Lot, MoveToThisLot>, IAllowedOnClosedVenues
		{
			protected override string GetInteractionName(Sim a, Lot target, InteractionObjectPair iop)
			{
				return MoveToThisLot.LocalizeString("InteractionName", new object[0]);
			}

			protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				
				string reason = null;
				// When editing is not allowed, a tooltip explains why the entry is greyed out
				// instead of hiding it.
				if (!InWorldSubState.IsEditTownValid(a.LotHome, ref reason))
				{
					greyedOutTooltipCallback = (() => Localization.LocalizeString(a.IsFemale, "Gameplay/Moving:CannotMoveNow", new object[0]));
					return false;
				}

				// The real-estate manager may be null, so it is checked before its move-to list is
				// read.
				if (a.SimDescription.HomeWorld == GameUtils.GetCurrentWorld()
					&& a.Household.RealEstateManager != null 
					&& a.Household.RealEstateManager.GetPrivateLotMoveToLots().Contains(target))
				{
					return true;
				}
				return false;
			}

			public override string[] GetPath(bool isFemale)
			{
				return new string[]
				{
					Localization.LocalizeString("Gameplay/Core/Lot:RealEstateInteractionsPath", new object[0])
				};
			}
		}

		protected override bool Run()
		{
			// If the lot is not found as a property, Run shows nothing and still returns true.
			PropertyData property = Actor.Household.RealEstateManager.FindProperty(Target);
			if (property != null)
			{
				string text = property.LocalizedName;
				// Unnamed properties fall back to a generic localized name so the prompt always
				// has a name in it.
				if (string.IsNullOrEmpty(text))
				{
					text = Localization.LocalizeString("Ui/Caption/RealEstateDialog:UnnamedLot", new object[0]);
				}
				string prompt = MoveToThisLot.LocalizeString("DialogPrompt", new object[]
				{
					text
				});
				string okCaption = MoveToThisLot.LocalizeString("DialogYes", new object[0]);
				string cancelCaption = MoveToThisLot.LocalizeString("DialogNo", new object[0]);
				// The move runs only when the first (yes) button is chosen; cancelling leaves
				// everything unchanged.
				if (TwoButtonDialog.Show(prompt, okCaption, cancelCaption))
				{
					property.MoveHomeLot(Actor);
				}
			}
			return true;
		}
	}
}
