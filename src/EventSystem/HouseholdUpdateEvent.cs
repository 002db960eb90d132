/*
 * Raises a household-level event with a null actor and target, and keeps the Household itself in a
 * public field.
 */
using System.Text;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;

namespace Sims3.Gameplay.EventSystem
{
	public class HouseholdUpdateEvent : Event
	{
		public Household Household;
		protected HouseholdUpdateEvent()
		{
			return;
		}
		public HouseholdUpdateEvent(EventTypeId id, Household household) : base(id, null, null)
		{
			this.Household = household;
		}
		protected override void ToDetailedStringInternal(StringBuilder builder)
		{
			if (builder == null)
			{
				return;
			}
			base.ToDetailedStringInternal(builder);
			// A null household adds nothing beyond the base text. Otherwise one HouseholdSim line
			// is written per Sim, so an empty household also adds none.
			if (this.Household != null)
			{
				foreach (Sim sim in this.Household.Sims)
				{
					builder.AppendLine(string.Format("HouseholdSim: {0}", sim.ToString()));
				}
			}
			return;
		}

	}
}
