/*
 * Three reaction strengths, Low (0), Medium (1) and High (2), which compare by that numeric order.
 */
namespace Sims3.Gameplay.Objects.ScriptedReactions;

public enum ScriptedReactionLevel
{
	Low,
	Medium,
	High
}
