/*
 * Carries the rider's and the horse's names and sexes plus the competition name, as plain strings
 * and flags rather than object references. It is built through the id-only base constructor.
 */
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.EventSystem
{
	public class EquestrianCompetitionEvent : Event
	{
		public string mRiderName;
		public bool mRiderIsFemale;
		public string mHorseName;
		public bool mHorseIsFemale;
		public string mCompetitionName;
		protected EquestrianCompetitionEvent()
		{
			return;
		}
		public EquestrianCompetitionEvent(EventTypeId id, string riderName, bool riderIsFemale, string horseName, bool horseIsFemale, string competitionName) : base(id)
		{
			this.mRiderName = riderName;
			this.mRiderIsFemale = riderIsFemale;
			this.mHorseName = horseName;
			this.mHorseIsFemale = horseIsFemale;
			this.mCompetitionName = competitionName;
		}
	}
}
