using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Telemetry;
using Sims3.SimIFace;

namespace Sims3.Gameplay.EventSystem
{
	/// <summary>
	/// Carries a vacation telemetry info value under a caller-chosen id, in a public writable
	/// field, through the id-only base constructor.
	/// </summary>
	public class VacationInfoEvent : Event
	{
		public TelemetryStats.VacationTelemetryInfo VacationTelemetryInfo;
		protected VacationInfoEvent()
		{
			return;
		}
		public VacationInfoEvent(EventTypeId id, TelemetryStats.VacationTelemetryInfo vacationTelemetryInfo) : base(id)
		{
			this.VacationTelemetryInfo = vacationTelemetryInfo;
		}

	}
}
