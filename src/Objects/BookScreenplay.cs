/*
 * A written book that can never be sold. It is created out of world on the "BookWritten" object
 * under this type and bound to the given data.
 */
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;


namespace Sims3.Gameplay.Objects
{
	public class BookScreenplay : BookWritten
	{
		public override bool CanBeSold()
		{
			return false;
		}

		public static BookScreenplay CreateScreenplayOutOfWorld(BookWrittenData data)
		{
			BookScreenplay bookScreenplay = GlobalFunctions.CreateObjectOutOfWorld("BookWritten", ProductVersion.BaseGame, "Sims3.Gameplay.Objects.BookScreenplay") as BookScreenplay;
			bookScreenplay.InitBookCommon(data);
			return bookScreenplay;
		}
	}
}
