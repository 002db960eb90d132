namespace Sims3.Gameplay.Opportunities;

/// <summary>
/// Byte-sized, so any added kinds must stay within 0 to 255.
/// </summary>
public enum AdventureMapTagTargetType : byte
{
	None,
	AdventureKey,
	LotAddressKey,
	// No override: the map tag points at the opportunity's usual target.
	Default = None
}
