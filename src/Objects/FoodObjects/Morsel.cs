/*
 * Defines small carryable foods that a Sim eats whole, plus a mummy-snack variant. At startup
 * Morsel registers three interactions: eat from the world, pick up, and eat from inventory. Both
 * eat interactions share one routine. It puts the item in the Sim's hand or carry, then calls the
 * subclass hooks in order (test, pre-consumption, post-consumption) around the eat animation, then
 * destroys the item. MummySnacks fills those hooks: mummies gain hunger and a meal buff, and other
 * Sims gain none and become nauseous.
 */
using System;
using Sims3.SimIFace;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Rewards;


namespace Sims3.Gameplay.Objects.FoodObjects
{
	public class MummySnacks : Morsel, IAdventureRewards
	{
		public static bool ShowTombMummyTNS = true;
		[Tunable, TunableComment("The amount of hunger gained when a mummy eats a snack.")]
		private static float kMummySnackHungerGainMummy = 25;
		[Tunable, TunableComment("The amount of hunger gained when a Sim eats a snack.")]
		private static float kMummySnackHungerGainSim = 0;
		[Tunable, TunableComment("The strength of the 'good meal' buff given to a mummy after eating a mummy snack.")]
		private static int kMummySnackGoodMealBuffStrength = 25;
		[Tunable, TunableComment("The duration of the 'good meal' buff given to a mummy after eating a mummy snack.")]
		private static float kMummySnackGoodMealBuffDuration = 120;

		#region IAdventureRewards
		public AdventureRewardNames RewardType
		{
			get { return AdventureRewardNames.MummySnacks; }
		}
		#endregion

		public override bool EatMorselTest(Sim sim, bool bIsAutonomous)
		{
			// Autonomy may pick a snack only for a mummy that is not a robot. Player-directed
			// eating is allowed for any Sim.
			if (bIsAutonomous)
			{
				if (!sim.SimDescription.IsMummy || sim.SimDescription.IsRobot)
				{
					return false;
				}
			}
			return true;
		}

		public override void PreConsumptionBehavior(Sim sim, InteractionInstance ii, out bool checkForStuffed)
		{
			// Only mummies are checked for the Stuffed buff afterwards, so other Sims never get
			// Stuffed from a snack.
			checkForStuffed = sim.SimDescription.IsMummy;
		}

		public override void PostConsumptionBehavior(Sim sim)
		{
			float hungerGain;

			if (sim.SimDescription.IsMummy)
			{
				hungerGain = kMummySnackHungerGainMummy;
				sim.BuffManager.AddElement(BuffNames.Meal, kMummySnackGoodMealBuffStrength, kMummySnackGoodMealBuffDuration, Origin.FromMummySnacks);
			}
			else
			{
				hungerGain = kMummySnackHungerGainSim;
				// Non-mummies get Nauseous and no Meal buff. With default tuning their hunger does
				// not change.
				sim.BuffManager.AddElement(BuffNames.Nauseous, Origin.FromMummySnacks);
			}

			sim.Motives.ChangeValue(CommodityKind.Hunger, hungerGain);

			Sims3.Gameplay.EventSystem.EventTracker.SendEvent(Sims3.Gameplay.EventSystem.EventTypeId.kAteMummySnack, sim, this);
			sim.SimDescription.TombStats.IncrementMummySnacksEaten();
		}
	}

	public abstract class Morsel : GameObject, ICarryable
	{
		/// <summary>
		/// Substring(6) drops the leading "Sims3." and the dots become slashes, giving
		/// "Gameplay/Objects/FoodObjects/Morsel".
		/// </summary>
		private static readonly string sLocalizationKey = "Sims3.Gameplay.Objects.FoodObjects".Substring(6).Replace('.', '/') + "/Morsel";
		
		public abstract class EatMorselBase : Interaction<Sim, Morsel>
		{
			/// <summary>
			/// Drink selects the drink state machine and animation instead of the eat ones. The
			/// rest of the flow is the same.
			/// </summary>
			protected bool RunCommon(bool Drink)
			{
				if (!Drink)
				{
					mCurrentStateMachine = Ingredient.GetEatIngredientSMC(Actor, Target);
				}
				else
				{
					mCurrentStateMachine = Ingredient.GetDrinkIngredientSMC(Actor, Target);
				}

				bool isSitting = Actor.Posture.Satisfies(CommodityKind.Sitting, Actor);
				if (isSitting)
				{
					// A seated Sim cannot use the carry system. The item is moved straight from
					// inventory into the right hand, but only if that hand is empty.
					if (Target.InInventory)
					{
						if (Actor.GetObjectInRightHand() != null)
						{
							return false;
						}

						if (!Actor.Inventory.TryToRemove(Target))
						{
							Actor.AddExitReason(ExitReason.FailedToRemoveFromInventory);
							return false;
						}

						if (!Target.ParentToSlot(Actor, Sim.ContainmentSlots.RightHand))
						{
							// If parenting to the hand fails, the item goes back to inventory. If
							// that also fails, it is destroyed rather than left in neither place.
							if (!Actor.Inventory.TryToAdd(Target))
							{
								DestroyObject(Target);
							}
							return false;
						}
						else
						{
							Target.AddToUseList(Actor);
							Sims3.SimIFace.Objects.EnableDropShadow(Target.ObjectId, false);
						}

						this.EnterState("x", "Enter");
						this.AnimateSim("Sitting Inventory Get");
						this.AnimateSim("Exit");
					}
					else
					{
						// A seated Sim targeting an item in the world must stand first. The
						// interaction re-queues itself as a continuation with a standing
						// precondition, and the eating happens on that later run.
						ChildUtils.SetPosturePrecondition(this, CommodityKind.Standing);
						Actor.InteractionQueue.PushAsContinuation(this, false);
						return true;
					}
				}
				else
				{
					if (Target.InInventory)
					{
						// A standing Sim picks the item up through the carry system, from
						// inventory or from the world.
						if (!CarrySystem.PickUpFromSimInventory(Actor, Target))
						{
							return false;
						}
					}
					else if (!CarrySystem.PickUp(Actor, Target))
					{
						return false;
					}
				}

				if (Autonomous)
				{
					// Autonomous runs are raised to user-directed priority. Once entered,
					// CancellableByPlayer set below stops the player from cancelling.
					mPriority = new InteractionPriority(InteractionPriorityLevel.UserDirected);
				}

				StandardEntry(false);

				BeginCommodityUpdates();
				CancellableByPlayer = false;

				// Fullness is sampled before eating, so hunger gained in PostConsumptionBehavior
				// cannot trigger the Stuffed buff on its own.
				bool stuffedBuff = Actor.Motives.IsFullEnoughForStuffedBuff();
				bool checkForStuffed;

				Target.PreConsumptionBehavior(Actor, this, out checkForStuffed);
				// Script event 100 from the animation hides the model partway through, so the food
				// vanishes as it is eaten rather than at the end.
				AddOneShotScriptEventHandler(100, new SacsEventHandler(this.HideMorsel));
				EnterState("x", "Enter");

				if (Drink)
				{
					AnimateSim("Drink");
				}
				else
				{
					AnimateSim("Eat");
				}

				Target.PostConsumptionBehavior(Actor);
				if (checkForStuffed)
				{
					if (stuffedBuff)
					{
						Actor.BuffManager.AddElement(BuffNames.Stuffed, Origin.FromOvereating);
					}
				}

				AnimateSim("Exit");

				// The item is unparented and destroyed after the exit animation. ExitCarry runs
				// only for the standing path, because the seated path never started a carry.
				Target.UnParent();

				EndCommodityUpdates(true);
				StandardExit();

				DestroyObject(Target);
				if (!isSitting)
				{
					CarrySystem.ExitCarry(this.Actor);
				}

				return true;
			}

			protected void HideMorsel(StateMachineClient smc, IEvent evt)
			{
				Target.SetHiddenFlags(Sims3.SimIFace.HiddenFlags.Model);
			}
			/// <summary>
			/// Every eat definition defers its test to the target's EatMorselTest. Each food
			/// subclass therefore decides availability for both eat interactions.
			/// </summary>
			public class DefinitionBase<T> : InteractionDefinition<Sim, Morsel, T> where T : EatMorselBase, new()
			{
				protected override bool Test(Sim a, Morsel target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return target.EatMorselTest(a, isAutonomous);
				}
			}
		}

		public sealed class EatMorsel : EatMorselBase
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			private sealed class Definition : DefinitionBase<EatMorsel>
			{ }

			protected override bool Run()
			{
				return RunCommon(false);
			}
		}

		public sealed class EatMorselInventory : EatMorselBase
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			class Definition : DefinitionBase<EatMorselInventory> { }

			/// <summary>
			/// This variant is registered as an inventory interaction, so the game enters it
			/// through RunFromInventory rather than Run.
			/// </summary>
			protected override bool RunFromInventory()
			{
				return RunCommon(false);
			}
		}

		private sealed class PickUpMorsel : Interaction<Sim, Morsel>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			private sealed class Definition : InteractionDefinition<Sim, Morsel, PickUpMorsel>
			{
				protected override bool Test(Sim a, Morsel target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					ITreasureSpawnableObject spawnedObject = target as ITreasureSpawnableObject;
					// Items still sitting on a treasure spawner cannot be picked up, and neither
					// can items another Sim is using.
					if (spawnedObject != null && spawnedObject.IsOnSpawner)
					{
						return false;
					}
					return !target.InUse;
				}

				public override string GetInteractionName(ref InteractionInstanceParameters parameters)
				{
					return Morsel.LocalizeString("PickUpMorsel", parameters.Target);
				}
			}

			protected override bool Run()
			{
				BeginCommodityUpdates();

				bool success = false;
				// Success needs both steps: picking the item up and then placing the carried item
				// in the Sim's inventory.
				if (CarrySystem.PickUp(Actor, Target))
				{
					if (CarrySystem.PutInSimInventory(Actor))
					{
						success = true;
					}
				}

				EndCommodityUpdates(success);

				return success;
			}
		}

		/// <summary>
		/// Called when an object is being placed in the world for the first time.
		/// At this point, it has already been initialized and had its post layer hooked up.
		/// </summary>
		public override void OnStartup()
		{
			// The item component marks the food as a Sim-inventory item. This lets the
			// inventory-only eat interaction apply once the food is stored.
			AddComponent<Sims3.Gameplay.ObjectComponents.ItemComponent>(Sims3.Gameplay.ObjectComponents.ItemComponent.SimInventoryItem);
			AddInteraction(EatMorsel.Singleton);
			AddInteraction(PickUpMorsel.Singleton);
			AddInventoryInteraction(EatMorselInventory.Singleton);
		}

		public abstract bool EatMorselTest(Sim sim, bool bIsAutonomous);
		public abstract void PreConsumptionBehavior(Sim sim, InteractionInstance ii, out bool checkForStuffed);
		public abstract void PostConsumptionBehavior(Sim sim);

		public float CarryRouteToObjectRadius
		{
			// Fixed route radius a Sim uses when walking up to carry the item.
			get { return 0.7f; }
		}

		public virtual string CarryModelName
		{
			get { return "harvestable"; }
		}

		protected static string LocalizeString(string name, params object[] parameters)
		{
			// Keys take the form "Gameplay/Objects/FoodObjects/Morsel:" plus the name, for example
			// "...Morsel:PickUpMorsel".
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}
	}
}
