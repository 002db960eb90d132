/*
 * A cooking interaction that reports whether it is preparing a group serving.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface ICookingInteraction
	{
		bool IsPreparingGroupServing
		{
			get;
		}
	}
}
