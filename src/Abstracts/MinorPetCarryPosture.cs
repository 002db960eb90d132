/*
 * Describes a Sim holding a minor pet: it reports what the hold satisfies, supplies idle animation
 * and names the way back to standing. The carrier and pet passed to the public constructor are
 * what the behavioral members read. Idle blocks the carrier's unique idle animations for non-bird
 * pets, and OnExitPosture lifts that block before the base exit runs.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Abstracts
{
	public class MinorPetCarryPosture : Posture
	{
		private MinorPetCarryPosture() { }
		public MinorPetCarryPosture(Sim carrier, MinorPet pet, StateMachineClient smc) : base(smc)
		{
			mCarrier = carrier;
			mPet = pet;
		}

		public override bool AllowsReactionOverlay()
		{
			return true;
		}

		public override bool AllowsNormalSocials()
		{
			return true;
		}

		public override bool AllowsRouting()
		{
			// Routing while carrying depends only on the carrier's age: toddlers and older may
			// move.
			return mCarrier.SimDescription.ToddlerOrAbove;
		}

		public override bool PerformIdleLogic
		{
			get
			{
				return true;
			}
		}

		protected override void PopulateInteractions()
		{
		}

		public override IGameObject Container
		{
			get
			{
				return mPet;
			}
		}

		public override string Name
		{
			get
			{
				return Localization.LocalizeString("Gameplay/Objects/MinorPets:CarryName", new object[]
				{
					mPet.GetLocalizedName()
				});
			}
		}

		public override float Satisfaction(CommodityKind condition, IGameObject target)
		{
			CommodityKind commodityKind = condition;
			// Scores 1 for the child-carrying kinds, for carrying when the target is null or this
			// pet, and for being the target when the target is the pet; every other case scores 0.
			switch (commodityKind)
			{
			case CommodityKind.CarryingChild:
			case CommodityKind.MayCarryChild:
				return 1f;
			case CommodityKind.CarryingObject:
				if (target == null || target == mPet)
				{
					return 1f;
				}
				break;
			case CommodityKind.IsTarget:
				if (target == this.Container)
				{
					return 1f;
				}
				break;
			}
			return 0f;
		}

		public override InteractionInstance GetStandingTransition()
		{
			// Going back to standing means putting the pet into the carrier's inventory, at the
			// carrier's inherited priority.
			return MinorPet.PutInInventory.Singleton.CreateInstance(mPet, mCarrier, mCarrier.InheritedPriority(), false, true);
		}

		public override BridgeOrigin Idle()
		{
			base.Idle();
			// Birds request idle states for actors x and bird on the carry state machine and
			// return a bridge at the Carry state; other pets reuse the carrier's standing idle
			// with unique idles blocked.
			if (mPet.SpeciesType == PetSpeciesType.Bird)
			{
				CurrentStateMachine.RequestState(false, "x", "IdleX");
				CurrentStateMachine.RequestState(true, "bird", "IdleBird");
				return new BridgeOrigin(CurrentStateMachine, null, true, new string[]
				{
					"Carry"
				});
			}
			mCarrier.IdleManager.DisallowUniqueIdleAnimations = true;
			return mCarrier.Standing.Idle();
		}

		public override SimIFace.Enums.ScriptPosture GetSacsPostureParameter()
		{
			return SimIFace.Enums.ScriptPosture.Children;
		}

		public override void Shoo(bool yield, List<Sim> shooedSims)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public override Posture OnReset(IGameObject objectBeingReset)
		{
			return null;
		}

		public override void OnExitPosture()
		{
			mCarrier.IdleManager.DisallowUniqueIdleAnimations = false;
			base.OnExitPosture();
		}

		private Sim mCarrier;

		private MinorPet mPet;
	}
}
