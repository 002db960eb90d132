/*
 * Runs a tourist NPC role that passes IsSimGood only while it is active and the sim is not from
 * kAdventuringWorlds. In a foreign world it hooks KillSim to GameStates.PreReturnHome, so the role
 * is dropped and a tourist-household sim is packed up before the return home. EndRole unhooks
 * KillSim and sends a tourist-household sim home before the base role ends.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Roles;
using Sims3.SimIFace;
using Sims3.UI.Hud;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Roles
{
    public class RoleTourist : Role
    {
        private const WorldName kAdventuringWorlds = (WorldName)255197482;

        private RoleTourist()
            : base() { }

        public RoleTourist(RoleData data, SimDescription s, IRoleGiver roleGiver) :
            base(data, s, roleGiver)
        {
        }


        protected override void StartRole()
        {
            base.StartRole();
            // Subscribed only in foreign worlds; the unconditional removal in EndRole has no
            // effect when no handler was added.
            if (GameUtils.GetCurrentWorldType() == WorldType.Foreign)
                GameStates.PreReturnHome += KillSim;

        }

        public override bool TestForUserDirectedOnly()
        {
            return false;
        }


        protected override void EndRole()
        {
            GameStates.PreReturnHome -= KillSim;
            Sim sim = mSim.CreatedSim;
            if (sim != null)
            {
                // Only tourist-household sims are sent home. The queue is cleared first so the
                // go-home interaction does not wait behind other actions.
                if (mSim.Household != null && mSim.Household.IsTouristHousehold)
                {
                    sim.InteractionQueue.CancelAllInteractions();
                    Sim.MakeSimGoHome(sim, false, new InteractionPriority(InteractionPriorityLevel.RequiredNPCBehavior));
                }
            }
            base.EndRole();

        }



        private void KillSim()
        {
            RemoveSimFromRole();
            if (mSim != null && mSim.Household != null && mSim.Household.IsTouristHousehold)
                mSim.PackUpToMiniSimDescription();
        }


        public override bool IsSimGood()
        {
            // Unlike RoleExplorer, this also requires the role to be active.
            return (IsActive && mSim.HomeWorld != kAdventuringWorlds && base.IsSimGood());
        }

        public override string TooltipTitleKey
        {
            get { return "Gameplay/Roles/RoleTourist:Tourist"; }
        }
    }
}
