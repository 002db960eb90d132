/*
 * Keeps a sim working at the object that gave it this role. On each simulation pass an active
 * waiter who is away from the giver's lot is sent back with the giver's role-starting interaction.
 * One already on the lot is made to wait tables, but only when idle or busy with low-priority work
 * aimed at something other than the giver. StartRole adds the giver's interaction to the sim and
 * EndRole removes it, then clears the queue and sends the sim home if the role had been active.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Roles
{
    public class CafeteriaWaiter : Role
    {
        public CafeteriaWaiter()
        {
        }

        public CafeteriaWaiter(RoleData data, SimDescription s, IRoleGiver roleGiver)
            : base(data, s, roleGiver)
        {
        }

        public override void SimulateRole(float minPassed)
        {
            if (IsActive)
            {
                Sim sim = mSim.CreatedSim;
                if ((sim != null) && (RoleGivingObject != null))
                {
                    if (sim.LotCurrent != RoleGivingObject.LotCurrent)
                    {
                        RoleGivingObject.PushRoleStartingInteraction(sim);
                    }
                    else
                    {
                        InteractionInstance interaction = sim.CurrentInteraction;
                        // The sim is taken over only when it has no current interaction, or when
                        // that interaction's priority level, cast to int, is 2 or lower and it
                        // targets something other than the giver; otherwise its current work
                        // continues.
                        if ((interaction == null) || (((((int) interaction.GetPriority().Level) <= 2) && 
                            (interaction.Target != RoleGivingObject))))
                        {
                            // The queue is cleared before pushing so no earlier interactions stay
                            // ahead of the wait-tables interaction.
                            sim.InteractionQueue.CancelAllInteractions();
                            (RoleGivingObject as IFutureFoodSynthesizer).PushWaitTables(sim,
                                new InteractionPriority(InteractionPriorityLevel.Autonomous));
                        }
                    }
                }
            }
        }

        protected override void EndRole()
        {
            // Read before base.EndRole runs, so the later check reflects whether the role was
            // active when ending began.
            bool wasActive = IsActive;

            if (mSim.CreatedSim != null)
            {
                RoleGivingObject.RemoveRoleGivingInteraction(mSim.CreatedSim);
            }

            base.EndRole();

            Sim sim = mSim.CreatedSim;
            if (wasActive && sim != null)
            {
                sim.InteractionQueue.CancelAllInteractions();

                Sim.MakeSimGoHome(sim, false);
            }
        }

        protected override void StartRole()
        {
            base.StartRole();

            if (mSim.CreatedSim != null)
            {
                mRoleGivingObject.AddRoleGivingInteraction(mSim.CreatedSim);
            }
        }
    }
}
