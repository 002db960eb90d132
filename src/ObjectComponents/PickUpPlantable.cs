/*
 * Lets a sim pick up a plantable object, such as a seed or harvested item, lying in the world and
 * put it into their inventory, counting it toward the Collecting skill. The test turns the action
 * down for objects in use, on a treasure spawner, without plant data, of limited availability or
 * that cannot be carried. Pumpkins that are not seeds go through the custom-carryable pickup path
 * and are faded out while carried.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.ObjectComponents
{
	internal sealed class PickUpPlantable : Interaction<Sim, GameObject>
	{
		private sealed class Definition : InteractionDefinition<Sim, GameObject, PickUpPlantable>
		{
			protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair interaction)
			{
				return PickUpPlantable.LocalizeString("PickUpPlantable", new object[0]);
			}

			protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				if (target.InUse)
				{
					return false;
				}
				ITreasureSpawnableObject treasureSpawnableObject = target as ITreasureSpawnableObject;
				if (treasureSpawnableObject != null && treasureSpawnableObject.IsOnSpawner)
				{
					return false;
				}
				PlantableComponent plantable = target.Plantable;
				if (plantable == null)
				{
					return false;
				}
				if (plantable.PlantDef == null)
				{
					return false;
				}
				if (plantable.PlantDef.LimitedAvailability)
				{
					return false;
				}
				if (!CarrySystem.CouldPickUp(target as ICarryable))
				{
					return false;
				}
				return true;
			}
		}

		private const string sLocalizationKey = "Gameplay/ObjectComponents/PickUpPlantable";

		public static readonly InteractionDefinition Singleton = new PickUpPlantable.Definition();

		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(PickUpPlantable.sLocalizationKey + ":" + name, parameters);
		}

		/// <summary>
		/// Non-seed pumpkins are picked up as ICustomCarryable. Everything else must be ICarryable,
		/// or the pickup fails.
		/// </summary>
		private bool CarrySystemPickup(bool castAsCustomCarryable)
		{
			if (castAsCustomCarryable)
			{
				return CarrySystem.PickUp(this.Actor, this.Target as ICustomCarryable);
			}
			ICarryable carryable = this.Target as ICarryable;
			return carryable != null && CarrySystem.PickUp(this.Actor, carryable);
		}

		protected override bool Run()
		{
			Pumpkin pumpkin = this.Target as Pumpkin;
			bool flag = pumpkin != null && !pumpkin.IsSeed;
			if (this.CarrySystemPickup(flag))
			{
				if (flag)
				{
					this.Target.FadeOut(false, false, 0f);
				}
				// On success, the object is moved out of the world and one seed is counted. If the
				// inventory refuses it, the sim sets it down on the floor and the interaction
				// returns false.
				if (CarrySystem.PutInSimInventory(this.Actor))
				{
					this.Target.SetPosition(Vector3.OutOfWorld);
					Collecting collecting = this.Actor.SkillManager.AddElement(SkillNames.Collecting) as Collecting;
					if (collecting != null)
					{
						collecting.IncrementNumberOfSeedsCollected(1);
					}
					return true;
				}
				CarrySystem.PutDownOnFloor(this.Actor);
				if (flag)
				{
					this.Target.FadeIn(false, 0f);
				}
			}
			return false;
		}
	}
}
