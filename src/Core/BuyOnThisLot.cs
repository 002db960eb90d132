/*
 * Opens buy mode on a chosen lot. It comes in two forms that differ only in mDebug: a
 * player-facing one and a debug one. The player-facing form is offered only on lots the active
 * household owns through real estate in its home world, excluding resorts, and it is filed under
 * the real-estate menu. The debug form always passes Test and uses the base menu path. Init picks
 * the lot from the hit, and Run flags that lot for build/buy before switching game state.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Core
{
	internal class BuyOnThisLot : ImmediateInteraction<Sim, GameObject>
	{
		/// <summary>
		/// Singleton is the ownership-checked entry; DebugSingleton skips every check in Test.
		/// </summary>
		public static readonly InteractionDefinition Singleton = new Definition(false);

		public static readonly InteractionDefinition DebugSingleton = new Definition(true);

		/// <summary>
		/// Keys are built as prefix, colon, name, so "InteractionName" becomes
		/// "Gameplay/Core/BuyOnThisLot:InteractionName".
		/// </summary>
		const string sLocalizationKey = "Gameplay/Core/BuyOnThisLot";

		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}

		[DoesntRequireTuning]
		private sealed class Definition : ActorlessInteractionDefinition<Sim, GameObject, BuyOnThisLot>, IAllowedOnClosedVenues, IScubaDivingInteractionDefinition
		{
			private bool mDebug = false;

			private Definition()
			{
			}

			public Definition(bool isDebugInteraction)
			{
				mDebug = isDebugInteraction;
			}

			protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair iop)
			{
				return BuyOnThisLot.LocalizeString("InteractionName", new object[0]);
			}

			protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				if (mDebug)
				{
					return true;
				}

				// The check reads the active sim's household, not the actor a, and passes only
				// when the active sim is in its home world and its real-estate manager finds the
				// target as a property.
				Household primaryHousehold = Sim.ActiveActor.Household;
				if (Sim.ActiveActor.SimDescription.HomeWorld == GameUtils.GetCurrentWorld()
					&& primaryHousehold.RealEstateManager.FindProperty(target as Lot) != null)
				{
					Lot lot = target as Lot;
					// An owned resort lot is still refused even though it passed the ownership
					// check.
					if (lot != null && lot.CommercialLotSubType == CommercialLotSubType.kEP10_Resort)
					{
						return false;
					}
					return true;
				}
				return false;
			}

			public override string[] GetPath(bool isFemale)
			{
				if (!mDebug)
				{
					return new string[]
					{
						Localization.LocalizeString("Gameplay/Core/Lot:RealEstateInteractionsPath", new object[0])
					};
				}
				return base.GetPath(isFemale);
			}
		}

		public override void Init(ref InteractionInstanceParameters parameters)
		{
			base.Init(ref parameters);

			// A lot hit is resolved by the hit point and any other hit by its id; if either lookup
			// yields null, the target itself is used when it is a Lot.
			if (parameters.Hit.mType == GameObjectHitType.Lot)
			{
				mLot = LotManager.GetLotAtPoint(parameters.Hit.mPoint);
			}
			else
			{
				mLot = LotManager.GetLot(parameters.Hit.mId);
			}

			if (mLot == null)
			{
				mLot = Target as Lot;
			}
		}

		protected override bool Run()
		{
			// World lots are never opened in buy mode.
			if (mLot != null && !mLot.IsWorldLot)
			{
				// wherever the cheat comes from, this kind of lot should be buy/buildable (BTW go to "Buy" mode instead of "Build" mode)
				mLot.BuildBuyOnThisLotCheatEnabled = true;
				// The flag is set before the transition so that buy mode opens with it already in
				// effect.
				GameStates.TransitionToBuyMode(mLot, null);
			}
			return true;
		}

		protected Lot mLot;
	}
}
