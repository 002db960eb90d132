/*
 * Two kinds of entity: a game object (0) or a visual effect (1).
 */
namespace Sims3.Gameplay.Utilities
{
	public enum ScreenGrabEntityType
	{
		GameObject,
		VisualEffect
	}
}
