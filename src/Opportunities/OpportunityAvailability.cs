/*
 * Byte-sized values running from Undefined (0), the default, to kAvailableForContact (9).
 */
namespace Sims3.Gameplay.Opportunities;

public enum OpportunityAvailability : byte
{
	Undefined,
	JobBoard,
	Phone,
	JobBoardAndPhone,
	Standard,
	Now,
	Future,
	LessMoney,
	OutsideOfSchool,
	kAvailableForContact
}
