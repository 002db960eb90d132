/*
 * Shell without a door: entry is always allowed, the approach route plans to the shell's lot, and
 * entering routes the Sim to within 4 units of the shell's position.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Abstracts
{
    public class ShellWithoutDoor : Shell
    {
        #region Methods
        public override bool CanRouteInsideShell()
        {
            return true;
        }
        #endregion

        #region Gameplay/Abstracts/Shell
        public override Route GetRouteToShell(Sim actor)
        {
            Route route = actor.CreateRoute();
            LotCurrent.PlanToLot(route);
            return route;
        }
        #endregion
        #region IActor Methods

        public override bool RouteInsideShell(Sim actor)
        {
            Route route = actor.CreateRoute();
            // Radial range from 0 to 4 around the shell; the DoRoute result decides whether entry
            // succeeded.
            route.PlanToPointRadialRange(base.Position, 0f, 4f);
            return actor.DoRoute(route);
        }
        #endregion
    }
}
