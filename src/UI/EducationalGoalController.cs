/*
 * Declares VisitorsChangedCallback, a delegate with no parameters and no return value.
 */
namespace Sims3.Gameplay.UI
{
	public delegate void VisitorsChangedCallback();
}
