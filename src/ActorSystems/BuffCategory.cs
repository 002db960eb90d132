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
		Misc
	}
}
