/*
 * Byte-sized axes for pet trait reinforcement; many pair opposite traits on one axis.
 */
namespace Sims3.Gameplay.ActorSystems
{
	public enum TraitReinforcementAxis : byte
	{
		Undefined,
		Loyal,
		Hunter,
		Playful,
		Adventerous_Skittish,
		Aggressive_Friendly,
		Hyper_Lazy,
		Destructive_NonDestructive,
		Piggy_Neat,
		LikesSwimming_Hydrophobic,
		Noisy_Quiet,
		Ornery_Gentle,
		Agile_HatesJumping,
		Nervous_Brave,
		Fast_Lazy,
		Gentle_Mean,
		/// <summary>
		/// None and Undefined are both 0.
		/// </summary>
		None = Undefined
	}
}
