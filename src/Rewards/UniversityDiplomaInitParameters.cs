/*
 * Init parameters for a university diploma: they pass the school name and sim to the base with no
 * school grade, and carry the degree that diploma creation reads.
 */
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;
using static Sims3.Gameplay.Careers.School;

namespace Sims3.Gameplay.Rewards
{
	public class UniversityDiplomaInitParameters : DiplomaInitParameters
	{
		private AcademicDegree mDegree;

		public AcademicDegree Degree
		{
			get { return mDegree; }
		}

		protected UniversityDiplomaInitParameters()
			: base()
		{
		}

		public UniversityDiplomaInitParameters(string schoolName, Sim sim, AcademicDegree degree)
			: base(schoolName, School.Grade.None, sim)
		{
			mDegree = degree;
		}
	}
}
