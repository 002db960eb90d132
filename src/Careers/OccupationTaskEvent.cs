/*
 * An event that carries the id of an occupation task and whether that task was undone, on top of
 * the sim and target held by the base Event. Its detailed string adds both values on one
 * tab-separated line after the base text, and does nothing when the builder is null.
 */
using System.Text;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Careers
{
	public class OccupationTaskEvent : Event
	{
		private TaskId mTaskId;

		private bool mbUndone;

		public TaskId TaskId => mTaskId;

		public bool Undone => mbUndone;

		protected OccupationTaskEvent()
		{
		}

		public OccupationTaskEvent(EventTypeId id, Sim sim, TaskId taskId, GameObject target, bool undone)
			: base(id, sim, target)
		{
			mTaskId = taskId;
			mbUndone = undone;
		}

		protected override void ToDetailedStringInternal(StringBuilder builder)
		{
			if (builder != null)
			{
				base.ToDetailedStringInternal(builder);
				builder.AppendLine(string.Format("TaskId: {0}\tUndone: {1}", mTaskId.ToString(), mbUndone.ToString()));
			}
		}
	}
}
