namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.Interactions;
	using Sims3.Gameplay.Objects;
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// A day spa contract that picks random interactions, optionally discounted by a Coupon, and
	/// converts an interaction definition to and from an index and level pair for export and
	/// import.
	/// </summary>
	[Persistable]
	public interface IDaySpa
	{
		InteractionDefinition GetRandomInteraction();

		InteractionDefinition GetRandomDiscountedInteraction(Coupon coupon);

		void GetExportData(InteractionDefinition def, out int index, out int level);

		InteractionDefinition GetImportInteraction(int index, int level);
	}
}
