/*
 * A chair contract with two checks: one for an unparented sit and one for a parented scoot-back.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface IChairScootable
	{
		void UnparentedSitCheck();

		void ParentedScootBackCheck();
	}
}
