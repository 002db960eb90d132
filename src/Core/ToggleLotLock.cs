/*
 * Toggles whether build/buy is enabled on the clicked lot. Init resolves mLot from the hit id. Run
 * flips the flag, or does nothing when no lot was found.
 */
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Autonomy;

namespace Sims3.Gameplay.Core
{
	internal class ToggleLotLock : ImmediateInteraction<Sim, GameObject>
	{
		public static readonly InteractionDefinition Singleton = new Definition();

		const string sLocalizationKey = "Gameplay/Core/ToggleLotLock";

		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}

		[DoesntRequireTuning]
		private sealed class Definition : ActorlessInteractionDefinition<Sim, GameObject, ToggleLotLock>
		{
			protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair iop)
			{
				return ToggleLotLock.LocalizeString("InteractionName", new object[0]);
			}

			protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// Test always returns true, so the entry is offered for any target.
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
				// Running it twice restores the original state, because each run inverts the
				// current value.
				mLot.BuildBuyEnabledOnLot = !mLot.BuildBuyEnabledOnLot;
			}
			// Returns true even when no lot was resolved.
			return true;
		}

		private Lot mLot;
	}
}
