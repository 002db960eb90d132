/*
 * Byte enum with Info (0), the default, Target (1) and Source (2).
 */
namespace Sims3.Gameplay.Opportunities;

public enum OpportunityCompletionTNSType : byte
{
	Info,
	Target,
	Source
}
