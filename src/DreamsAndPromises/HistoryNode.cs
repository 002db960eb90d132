/*
 * Pairs a sim snapshot and the game time, both taken at construction, with a list of completed
 * nodes, and writes all three inside one HistoryNode element.
 */
namespace Sims3.Gameplay.DreamsAndPromises
{
	using System.Collections.Generic;
	using Sims3.Gameplay.Actors;
	using Sims3.Gameplay.Utilities;

	public class HistoryNode
	{
		private SimSnapshot snapShot;

		private DateAndTime mTime;

		public List<CompletedNode> nodes = new List<CompletedNode>();

		public HistoryNode(Sim s)
		{
			snapShot = new SimSnapshot(s);
			mTime = SimClock.CurrentTime();
		}

		public void DnPExport(CustomXmlWriter writer)
		{
			writer.WriteStartElement("HistoryNode");
			DreamsAndPromisesManager.DnPExportTime(writer, mTime);
			snapShot.DnPExport(writer);
			// Nodes are written in list order after the time and snapshot.
			foreach (CompletedNode current in nodes)
			{
				current.DnPExport(writer);
			}
			writer.WriteEndElement();
		}
	}
}
