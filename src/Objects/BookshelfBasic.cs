using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects
{
	/// <summary>
	/// A plain bookshelf, stocked with the starting books of the bookshelf's own tuning.
	/// </summary>
	public class BookshelfBasic : Bookshelf
	{
		[Tunable, TunableComment("Stocking of a plain bookshelf.")]
		private static Tuning kTuning = new Tuning();

		public override Tuning BookshelfTuning
		{
			get { return kTuning; }
		}
	}
}
