/*
 * A debug interaction on any game object that stores the household living on the clicked lot into
 * the household bin. Init finds the lot from the pick's hit id, not from the target object. Run
 * does nothing when that lot is missing or has no household. The test blocks only Ensorcelled
 * Sims.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.Core
{
	internal class MoveHouseholdOut : ImmediateInteraction<Sim, GameObject>
	{
		[DoesntRequireTuning]
		private sealed class Definition : ActorlessInteractionDefinition<Sim, GameObject, MoveHouseholdOut>
		{
			protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair iop)
			{
				return "DEBUG: Move Household Out";
			}

			protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				if (a != null && a.BuffManager != null && a.BuffManager.HasElement(Sims3.Gameplay.ActorSystems.BuffNames.Ensorcelled))
				{
					return false;
				}
				return true;
			}
		}

		public static readonly InteractionDefinition Singleton = new Definition();

		/// <summary>
		/// Filled once in Init and read by Run. It can stay null when the hit id matches no lot.
		/// </summary>
		protected Lot mLot;

		public override void Init(ref InteractionInstanceParameters parameters)
		{
			base.Init(ref parameters);
			// The lot comes from the pick's hit id, so which household is stored depends on where
			// the click landed.
			mLot = LotManager.GetLot(parameters.Hit.mId);
		}

		protected override bool Run()
		{
			// A null lot or an unoccupied one still returns success, with nothing changed.
			if (mLot != null && mLot.Household != null)
			{
				Bin.Singleton.StoreHousehold(mLot.Household);
			}
			return true;
		}
	}
}
