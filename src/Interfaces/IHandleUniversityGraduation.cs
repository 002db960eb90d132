/*
 * Tracks graduation: it adds a Sim with a degree and returns a bool, registers foreign visitors by
 * MiniSimDescription and local ones by SimDescription, and answers visitor and graduating checks.
 */
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IHandleUniversityGraduation
	{
		bool AddSimToGraduationList(SimDescription simDesc, AcademicDegree degree);

		void AddForeignVisitor(MiniSimDescription miniSimDesc);

		void AddLocalVisitor(SimDescription simDesc);

		bool IsVisitor(SimDescription simDesc);

		bool IsVisitor(MiniSimDescription simDesc);

		bool IsSimGraduating(SimDescription simDesc);
	}
}
