/*
 * Records which kind of show a Sim saw, raised as kSawShowType with a null target, and appends the
 * show type to the base detailed text.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using System.Text;

namespace Sims3.Gameplay.EventSystem
{
	public class AttendedShowEvent : Event
	{
		public ShowVenue.ShowTypes ShowType;
		protected AttendedShowEvent()
		{
			return;
		}
		public AttendedShowEvent(ShowVenue.ShowTypes showType, Sim sim) : base(EventTypeId.kSawShowType, sim, null)
		{
			this.ShowType = showType;
		}
		protected override void ToDetailedStringInternal(StringBuilder builder)
		{
			// A null builder returns early, so the base text is skipped too.
			if (builder == null)
			{
				return;
			}
			base.ToDetailedStringInternal(builder);
			builder.AppendLine(string.Format("ShowType: {0}", this.ShowType.ToString()));
			return;
		}

	}
}
