using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Roles
{
    // The hobo of the future world: a Sim in shabby clothes who hangs around the lot the role was
    // given for, like any other role Sim. Only the future world uses the role. Social tests use
    // IsSimFutureHobo to keep such Sims out of some socials.
    public class FutureHobo : Role
    {
        public FutureHobo()
        {
        }

        public FutureHobo(RoleData data, SimDescription s, IRoleGiver roleGiver)
            : base(data, s, roleGiver)
        {
        }

        public static bool IsSimFutureHobo(Sim sim)
        {
            if ((sim == null) || (sim.SimDescription == null))
            {
                return false;
            }
            return sim.SimDescription.AssignedRole is FutureHobo;
        }
    }
}
