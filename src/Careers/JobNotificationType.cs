/*
 * Short-backed notification modes; ShowNewJobTns is an alias carrying Always's value, 2.
 */
using Sims3.Gameplay.Careers;

namespace Sims3.Gameplay.Careers
{
	public enum JobNotificationType : short
	{
		None,
        IfOnlyOne,
		Always,
		ShowNewJobTns = Always
	}
}
