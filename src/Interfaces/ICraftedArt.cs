/*
 * An art piece that gives its artist's SimDescription and lists the SimDescriptions of its
 * subjects.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.CAS;
	using Sims3.SimIFace;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface ICraftedArt
	{
		SimDescription Artist
		{
			get;
		}

		List<SimDescription> GetSubjectSims();
	}
}
