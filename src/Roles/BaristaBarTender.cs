/*
 * Keeps a sim tending a bar object while its role is active. StartRole adds the role-giving
 * interaction to the sim. Each SimulateRole tick either sends the sim to the object's lot or swaps
 * unrelated low-priority activity for autonomous bar tending. EndRole removes that interaction
 * and, if the role was active, clears the sim's queue and sends them home.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Controllers;

namespace Sims3.Gameplay.Roles
{
    public class BaristaBarTender : Role
    {
        public BaristaBarTender() { }
        public BaristaBarTender(RoleData data, SimDescription s, IRoleGiver roleGiver) : base(data, s, roleGiver)
        { }

        public override void SimulateRole(float minPassed)
        {
            if (IsActive)
            {
                if (mSim.CreatedSim != null && RoleGivingObject != null)
                {
                    // While the sim is on another lot, the starting interaction is pushed again on
                    // every tick until they arrive.
                    if (mSim.CreatedSim.LotCurrent != RoleGivingObject.LotCurrent)
                        RoleGivingObject.PushRoleStartingInteraction(mSim.CreatedSim);
                    else
                    {
                        InteractionInstance x = mSim.CreatedSim.CurrentInteraction;
                        // Only an idle sim, or one doing something off the bar at or below
                        // user-directed priority, is redirected; higher priorities are left alone.
                        if (x == null || (x.GetPriority().Level <= InteractionPriorityLevel.UserDirected 
                            && x.Target != RoleGivingObject))
                        {
                            mSim.CreatedSim.InteractionQueue.CancelAllInteractions();
                            (RoleGivingObject as IBaristaBar).PushTendBar(mSim.CreatedSim, new InteractionPriority(InteractionPriorityLevel.Autonomous));
                        }
                    }
                }
            }
        }

        protected override void EndRole()
        {
            // Read before base.EndRole so the cleanup below uses the state the role ended from.
            bool wasActive = IsActive;
            if (mSim.CreatedSim != null)
                RoleGivingObject.RemoveRoleGivingInteraction(mSim.CreatedSim);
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
