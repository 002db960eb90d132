/*
 * Carries a Sim's academic details on an event: a degree, its degree name, credits earned and a
 * grade. Each constructor fills only what its arguments supply. The five-argument constructor
 * chains to the degree constructor first and then adds the credits and the grade.
 */
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.EventSystem
{
	public class AcademicEvent : Event
	{
		public AcademicDegree mDegree;
		public AcademicDegreeNames mDegreeName;
		/// <summary>
		/// Left at -1 unless a credit count was passed in, so -1 means no credits were given.
		/// </summary>
		public int mCreditsEarned = -1;
		public AcademicsUtility.AcademicGrade mGrade;
		protected AcademicEvent()
		{
			return;
		}
		public AcademicEvent(EventTypeId id, Sim actor, AcademicDegree degree) : base(id, actor)
		{
			this.mDegree = degree;
			// A null degree leaves mDegreeName at its enum default.
			if (this.mDegree != null)
			{
				this.mDegreeName = this.mDegree.AcademicDegreeName;
			}
		}
		public AcademicEvent(EventTypeId id, Sim actor, AcademicDegreeNames degreeName) : base(id, actor)
		{
			this.mDegreeName = degreeName;
		}
		public AcademicEvent(EventTypeId id, Sim actor, AcademicDegree degree, int credits, AcademicsUtility.AcademicGrade grade) : this(id, actor, degree)
		{
			this.mCreditsEarned = credits;
			this.mGrade = grade;
		}
		public AcademicEvent(EventTypeId id, Sim actor, AcademicsUtility.AcademicGrade grade) : base(id, actor)
		{
			this.mGrade = grade;
		}
	}
}
