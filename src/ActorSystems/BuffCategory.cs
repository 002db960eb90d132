namespace Sims3.Gameplay.ActorSystems
{
	/// <summary>
	/// Byte-backed, so the category fits in one byte.
	/// </summary>
	public enum BuffCategory : byte
	{
		None,
		Social,
		Physical,
		Mental,
		Misc,
		// The category a buff gets when its tuning row names none the game knows.
		Negative
	}
}
