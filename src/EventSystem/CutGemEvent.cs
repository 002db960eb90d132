/*
 * Describes a gem being cut by a Sim, with the gem as the event's target. The event keeps the
 * cut's name, an untyped cut data object and whether a machine did the cut. The shorter
 * constructor fixes the machine flag to false, and the detailed text adds only the cut name.
 */
using System.Text;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.EventSystem
{
	public class CutGemEvent : Event
	{
		string mCutName;
		/// <summary>
		/// Stored as a plain object, so readers must cast it back to the type the raiser used.
		/// </summary>
		object mCutData;
		bool mCutWithMachine;
		public string CutName
		{
			get
			{
				return this.mCutName;
			}
		}
		public object CutDataAsObject
		{
			get
			{
				return this.mCutData;
			}
		}
		public bool CutWithMachine
		{
			get
			{
				return this.mCutWithMachine;
			}
		}
		protected CutGemEvent()
		{
			return;
		}
		public CutGemEvent(EventTypeId id, Sim actor, IGameObject gem, object cut, string cutName) : base(id, actor, gem)
		{
			this.mCutData = cut;
			this.mCutName = cutName;
			this.mCutWithMachine = false;
		}
		public CutGemEvent(EventTypeId id, Sim actor, IGameObject gem, object cut, string cutName, bool cutWithMachine) : base(id, actor, gem)
		{
			this.mCutData = cut;
			this.mCutName = cutName;
			this.mCutWithMachine = cutWithMachine;
		}
		protected override void ToDetailedStringInternal(StringBuilder builder)
		{
			if (builder == null)
			{
				return;
			}
			base.ToDetailedStringInternal(builder);
			builder.AppendLine(string.Format("CutName: {0}", this.mCutName));
			return;
		}

	}
}
