/*
 * A debug interaction that shows a paused dialog saying whether the clicked lot is empty or
 * occupied. Init resolves mLot from the hit id. Run reports a lot as empty only when the world
 * reports no content and the lot also reports no objects.
 */
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Autonomy;
using Sims3.UI;

namespace Sims3.Gameplay.Core
{
	class IsLotEmpty : ImmediateInteraction<Sim, GameObject>
	{
		public static readonly InteractionDefinition Singleton = new Definition();

		[DoesntRequireTuning]
		private sealed class Definition : ActorlessInteractionDefinition<Sim, GameObject, IsLotEmpty>
		{
			protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair iop)
			{
				return "DEBUG: Is Lot Empty";
			}

			protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return true;
			}
		}

		public override void Init(ref InteractionInstanceParameters parameters)
		{
			base.Init(ref parameters);

			mLot = LotManager.GetLot(parameters.Hit.mId);
		}

		protected override bool Run()
		{
			if (mLot != null)
			{
				ILocalizationModel model = Responder.Instance.LocalizationModel;
				// Both checks must agree; either one seeing content makes the lot read as
				// occupied.
				bool empty = (World.LotIsEmpty(mLot.LotId) && mLot.IsLotEmptyFromObjects());
				string status = (empty) ? "Gameplay/Debug:LotStatusEmpty" : "Gameplay/Debug:LotStatusOccupied";
				// The status text is localized first and then inserted as the argument of the
				// description string.
				string message = model.LocalizeString("Gameplay/Debug:LotStatusDesc", new object[] { model.LocalizeString(status) });
				SimpleMessageDialog.Show(model.LocalizeString("Gameplay/Debug:LotStatusHeader"), message, ModalDialog.PauseMode.Pause);
				return true;
			}
			// Without a lot, no dialog is shown and the interaction returns false.
			return false;
		}

		protected Lot mLot;
	}
}
