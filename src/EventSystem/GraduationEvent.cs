/*
 * Reports a graduation as kGraduated, carrying the grade and the valedictorian flag.
 */
using static Sims3.Gameplay.Careers.School;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.EventSystem
{
	public class GraduationEvent : Event
	{
		/// <summary>
		/// Stays Grade.None when the protected constructor is used.
		/// </summary>
		public Grade Grade = Grade.None;
		public bool Valedictorian;
		protected GraduationEvent()
		{
			return;
		}
		public GraduationEvent(IActor a, Grade grade, bool valedictorian) : base(EventTypeId.kGraduated, a)
		{
			this.Grade = grade;
			this.Valedictorian = valedictorian;
		}

	}
}
