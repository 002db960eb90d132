/*
 * Listener contract called when its lot becomes active and when it stops being active.
 */
namespace Sims3.Gameplay.Core
{
    public interface IBecameActiveLotListener
    {
        void OnBecameActiveLot();

        void OnBecameInactiveLot();
    }
}
