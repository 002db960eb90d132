/*
 * Writes one completed node to XML: the parent node under Parent, the completion subject, the
 * debug-completion and show-children flags, then each scored child under Children.
 */
namespace Sims3.Gameplay.DreamsAndPromises
{
	using System.Collections.Generic;
	using Sims3.Gameplay.Utilities;

	public class CompletedNode
	{
		public List<DreamsAndPromisesManager.ScoredNode> Children = new List<DreamsAndPromisesManager.ScoredNode>();

		public ActiveNodeBase Node;

		public bool ShowChildren;

		public ActiveNodeBase.NodeSubject CompletionSubject;

		public bool WasDebugComplete;

		public void DnPExport(CustomXmlWriter writer)
		{
			writer.WriteStartElement("CompletedNode");
			writer.WriteStartElement("Parent");
			Node.DnPExport(writer);
			writer.WriteEndElement();
			string name;
			// A null subject is written as the text "null", so the CompletionSubject element is
			// always present.
			if (CompletionSubject == null)
			{
				name = "null";
			}
			else
			{
				name = CompletionSubject.ToString();
			}
			writer.WriteElementString("CompletionSubject", name);
			writer.WriteElementString("WasDebugComplete", WasDebugComplete.ToString());
			writer.WriteElementString("ShowChildren", ShowChildren.ToString());
			// The Children element is written even when the list is empty, giving an empty
			// element.
			writer.WriteStartElement("Children");
			foreach (DreamsAndPromisesManager.ScoredNode current in Children)
			{
				current.DnPExport(writer);
			}
			writer.WriteEndElement();
			writer.WriteEndElement();
		}
	}
}
