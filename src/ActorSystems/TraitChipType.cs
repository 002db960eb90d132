namespace Sims3.Gameplay.ActorSystems
{
	/// <summary>
	/// Define the uint64 types for the trait chips.
	/// </summary>
	public enum TraitChipType : ulong
	{
		/// <summary>
		/// MaxTraitChipType is 5, one past Service. New types go before it to keep that true.
		/// </summary>
		Undefined = 0,
		Skill,
		Ability,
		Social,
		Service,
		MaxTraitChipType
	}//TraitChipType
}
