namespace Sims3.Gameplay.ObjectComponents
{
	/// <summary>
	/// Three put-down rules for carried objects, with Default as 0.
	/// </summary>
	public enum CarrySystemPutDownRule
	{
		Default,
		PreferOtherSlotsOnSurface,
		NoPut
	}
}
