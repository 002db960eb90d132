using System;

using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Electronics;

namespace Sims3.Gameplay.ActorSystems
{

	/// <summary>
	/// A trait chip component and the data that goes with it.
	/// </summary>	
	public struct TraitChipCompnent
	{
		/// <summary>
		/// The component type.
		/// </summary>
		public TraitChipComponentType mType;

		/// <summary>
		/// The name of the component.
		/// </summary>
		public String mName;

		/// <summary>
		/// The count of how many times this component is needed to assemble this chip type.
		/// </summary>
		public UInt32 mCount;

		/// <summary>
		/// The type of crystal component this is.
		/// </summary>
		public CrystalPlant.ChargeTypes mCrystalChargeType;
	}//TraitChipCompnent

	/// <summary>
	/// Define the chip component types.
	/// </summary>
	public enum TraitChipComponentType : ulong
	{
		/// <summary>
		/// Undefined is 0, so a zero-initialized TraitChipCompnent has this type, a null mName and
		/// an mCount of 0. Members count up from there: Metal is 1, TraitChip is 6.
		/// </summary>
		Undefined,
		Metal,
		Gem,
		Nanite,
		Crystal,
		BlankChip,
		TraitChip,
		Chip = TraitChip,
		Totem
	}//TraitChipComponentType
}
