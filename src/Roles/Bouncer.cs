/*
 * Keeps a Sim stationed at the velvet-rope object that gave it this role. StartRole tags the Sim
 * with a bouncer topic, stops it reacting on its own and registers the object's role interaction.
 * SimulateRole sends the Sim back to the object's lot, moves it out of hidden rooms and swaps
 * low-priority or unrelated activity for watching the door. EndRole undoes that setup and sends
 * the Sim home if the role was active.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Roles
{
    public class Bouncer : Role
    {
        #region Constructors

        private Bouncer()
        { }
        public Bouncer(RoleData data, SimDescription s, IRoleGiver roleGiver)
            : base(data, s, roleGiver)
        {
        }

        #endregion Constructors

        #region Methods

        #region Properties

        public override string CareerTitleKey
        {
            get
            {
                return "Gameplay/Objects/Miscellaneous/VelvetRopes:BouncerRoleName";
            }
        }
        public override string TooltipTitleKey
        {
            get
            {
                return CareerTitleKey;
            }
        }

        #endregion Properties

        public override void SimulateRole(float minPassed)
        {
            if (IsActive)
            {
                Sim sim = mSim.CreatedSim;

                if (sim != null && RoleGivingObject != null)
                {
                    // When the Sim is on another lot, only the role-starting interaction is
                    // pushed; the remaining checks wait until the Sim shares the object's lot.
                    if (sim.LotCurrent != ((IGameObject)RoleGivingObject).LotCurrent)
                    {
                        RoleGivingObject.PushRoleStartingInteraction(sim);
                    }
                    else
                    {
                        // A Sim standing in a hidden room is snapped to the object's first
                        // containment slot.
                        if (sim.LotCurrent.IsRoomHidden(sim.RoomId))
                        {
                            sim.SetPosition((IGameObject)RoleGivingObject, Slot.ContainmentSlot_0);
                        }

                        InteractionInstance interaction = sim.CurrentInteraction;
                        // Work above user-directed priority, or work already targeting the role
                        // object, is left alone; anything else is cancelled and replaced by
                        // watching the door.
                        if (interaction == null || (interaction.GetPriority().Level <= InteractionPriorityLevel.UserDirected && interaction.Target != RoleGivingObject))
                        {
                            sim.InteractionQueue.CancelAllInteractions();
                            (RoleGivingObject as IVelvetRopes).PushWatchDoor(sim, new InteractionPriority(InteractionPriorityLevel.Autonomous));
                        }
                    }
                }
            }
        }

        protected override void StartRole()
        {
            base.StartRole();
            Sim sim = mSim.CreatedSim;
            if (sim != null)
            {
                ActiveTopic.AddToSim(sim, "Bouncer Role");
                sim.CanIndividualSimReact = false;
                mRoleGivingObject.AddRoleGivingInteraction(sim);
            }
        }

        protected override void EndRole()
        {
            Sim sim = mSim.CreatedSim;
            // IsActive is read before base.EndRole runs, so the go-home decision uses the state
            // the role had when ending began.
            bool active = IsActive;
            mRoleGivingObject.RemoveRoleGivingInteraction(sim);
            base.EndRole();
            if (sim != null)
            {
                ActiveTopic.RemoveTopicFromSim(sim, "Bouncer Role");
                sim.CanIndividualSimReact = true;
                if (active)
                {
                    Sim.MakeSimGoHome(sim, false, new InteractionPriority(InteractionPriorityLevel.High));
                }
            }
        }

        #endregion Methods
    }
}
