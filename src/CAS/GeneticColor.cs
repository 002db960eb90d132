/*
 * Holds a base color and a dye color for a persisted character part, with a flag that picks which
 * of the two ActiveColor reads and writes.
 */
using Sims3.SimIFace;
using Sims3.UI.CAS;

namespace Sims3.Gameplay.CAS
{
	// Wrapper around a genetic color with support for dye
	[Persistable]
	public class GeneticColor : IGeneticColor
	{
		public Color Genetic;
		public Color Dye;
		public bool UseDye;

		public GeneticColor()
		{
		}
		public GeneticColor(GeneticColor source)
		{
			Genetic = source.Genetic;
			Dye = source.Dye;
			UseDye = source.UseDye;
		}

		public Color BaseColor
		{
			get { return Genetic; }
			set { Genetic = value; }
		}
		public Color DyeColor
		{
			get { return Dye; }
			set { Dye = value; }
		}
		public bool UseDyeColor
		{
			get { return UseDye; }
			set { UseDye = value; }
		}
		public Color ActiveColor
		{
			// Switching UseDye does not clear the other color, so switching back restores it.
			get { return (UseDye ? Dye : Genetic); }
			set { if (UseDye) Dye = value; else Genetic = value; }
		}
	}
}
