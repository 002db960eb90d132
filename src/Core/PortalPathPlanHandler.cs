/*
 * Handler signature that receives PortalPlanEventArgs and returns nothing.
 */
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.Core
{
    public delegate void PortalPathPlanHandler(PortalPlanEventArgs args);
}
