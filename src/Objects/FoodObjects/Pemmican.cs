/*
 * Defines pemmican, an adventure-reward morsel that robots won't eat autonomously. Eating it adds
 * the Carbed Up buff, forces hunger to its maximum and counts as dried food in the sim's tomb
 * stats.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Rewards;

namespace Sims3.Gameplay.Objects.FoodObjects
{
	public class Pemmican : Morsel, IAdventureRewards
	{
		public Sims3.Gameplay.Rewards.AdventureRewardNames RewardType
		{
			get
			{
				return Sims3.Gameplay.Rewards.AdventureRewardNames.Pemmican;
			}
		}

		public override void OnStartup()
		{
			base.OnStartup();
			this.SetMaterial("Pemmican");
		}

		public override bool EatMorselTest(Sim sim, bool bIsAutonomous)
		{
			// Only autonomous eating by robots is refused; any user-directed request passes.
			return !bIsAutonomous || !sim.SimDescription.IsRobot;
		}

		public override void PreConsumptionBehavior(Sim sim, InteractionInstance ii, out bool checkForStuffed)
		{
			ii.AddMotiveArrow(CommodityKind.Hunger, true);
			checkForStuffed = true;
		}

		public override void PostConsumptionBehavior(Sim sim)
		{
			sim.BuffManager.AddElement(BuffNames.CarbedUp, Origin.FromEatingPemmican);
			sim.Motives.ForceSetMax(CommodityKind.Hunger);
			sim.SimDescription.TombStats.IncrementDriedFoodConsumed();
		}
	}
}
