/*
 * Reports tip income a Sim earned at a DJ booth under a caller-chosen id, and appends that income
 * to the base detailed text.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.EventSystem
{
	public class EarnTipsWithDJBoothEvent : Event
	{
		public int mIncome;
		private EarnTipsWithDJBoothEvent()
		{
			return;
		}
		public EarnTipsWithDJBoothEvent(EventTypeId id, Sim Actor, int income) : base(id, Actor)
		{
			this.mIncome = income;
		}
		protected override void ToDetailedStringInternal(System.Text.StringBuilder builder)
		{
			// A null builder returns early without writing the base text either.
			if (builder == null)
			{
				return;
			}
			base.ToDetailedStringInternal(builder);
			builder.AppendLine(string.Format("Income: {0}", this.mIncome.ToString()));
		}

	}
}
