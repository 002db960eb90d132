/*
 * Models the Sim holding a pet, the counterpart of BeingCarriedPetPosture. Its Container is the
 * carried pet, and unlike the pet's posture it allows routing, normal socials and idle logic. Idle
 * keeps both actors of the state machine in the carry animation. ExitPostureViaCurrentInteraction
 * drops the social boost and pops the pet's posture before the holder's. OnReset and OnExitPosture
 * dispose the state machine, which AnimateInteractionWithCarriedPet relies on.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.ActorSystems
{
    public class CarryingPetPosture : Posture
    {
        private CarryingPetPosture() { }

        public CarryingPetPosture(Actors.Sim parent, Actors.Sim pet, StateMachineClient smc)
            : base(smc)
        {
            CarriedPet = pet;
            Parent = parent;
        }

        public override bool PerformIdleLogic
        {
            get { return true; }
        }

        public override bool AllowsReactionOverlay()
        {
            return true;
        }

        public override bool AllowsNormalSocials()
        {
            return true;
        }

        public override bool AllowsRouting()
        {
            return true;
        }

        /// <summary>
        /// AddSocialBoost passes this value as the short-term desire for the holder to socialize
        /// with the pet.
        /// </summary>
        [Tunable, TunableComment("Range: positive decimals  Description: the bonus to give interactions with the pet a Sim is carrying.")]
        private static float CarriedPetAutonomyBoost = 100.0f;

        public Sim CarriedPet;

        public Sim Parent;

        protected override void PopulateInteractions()
        {
            return;
        }

        public override Interfaces.IGameObject Container
        {
            get { return CarriedPet; }
        }

        public override string Name
        {
            get { return Localization.LocalizeString(CarriedPet.IsFemale, "Gameplay/Actors/Postures:CarryingPet", new object[] { CarriedPet }); }
        }

        public override bool Satisfies(PreconditionOptions options, Interfaces.IGameObject target, Autonomy.CommodityKind requiredCheck)
        {
            // Any check passes while the holder's head interaction is a Sim.PutDownPet; otherwise
            // the base posture decides.
            var head = Parent.InteractionQueue.GetHeadInteraction();
            if (head is Sim.PutDownPet)
            {
                return true;
            }

            return base.Satisfies(options, target, requiredCheck);
        }

        public override float Satisfaction(Autonomy.CommodityKind condition, Interfaces.IGameObject target)
        {
            // Scores 1 for CarryingPet, for IsTarget only when the target is the carried pet, and
            // for IsSim when the target is any Sim; other conditions score 0.
            switch (condition)
            {
                case Autonomy.CommodityKind.CarryingPet:
                    return 1.0f;
                case Autonomy.CommodityKind.IsTarget:
                    if (target == this.Container)
                    {
                        return 1.0f;
                    }

                    break;
                case Autonomy.CommodityKind.IsSim:
                    if (target is Sim)
                    {
                        return 1.0f;
                    }

                    break;
            }

            return 0.0f;
        }

        public override Interactions.InteractionInstance GetStandingTransition()
        {
            // Like the pet's version, returns null while a put-down already heads the holder's
            // queue. Otherwise the Sim.PutDownPet is built with CarriedPet and Parent in the
            // reverse order of BeingCarriedPetPosture's, with the head's priority or UserDirected.
            Interactions.InteractionInstance head = Parent.InteractionQueue.GetHeadInteraction();
            if (head is Sim.PutDownPet)
            {
                return null;
            }

            Interactions.InteractionPriority priority = head != null ? head.GetPriority() :
                              new Interactions.InteractionPriority(Sims3.Gameplay.Interactions.InteractionPriorityLevel.UserDirected);
            bool cancellableByPlayer = head != null ? head.CancellableByPlayer : true;

            return Sim.PutDownPet.Singleton.CreateInstance(CarriedPet, Parent, priority, false, cancellableByPlayer);
        }

        public override BridgeOrigin Idle()
        {
            base.Idle();

            // Requests Carry for actors x and y, then IdleX and IdleY, in that order, and returns
            // a bridge origin at the Carry state.
            CurrentStateMachine.RequestState(false, "x", "Carry");
            CurrentStateMachine.RequestState(true, "y", "Carry");
            CurrentStateMachine.RequestState(false, "x", "IdleX");
            CurrentStateMachine.RequestState(true, "y", "IdleY");
            return new BridgeOrigin(CurrentStateMachine, null, true, new string[] { "Carry" });
        }

        public override void Shoo(bool @yield, List<Sim> shooedSims)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override ScriptPosture GetSacsPostureParameter()
        {
            return ScriptPosture.Sit;
        }

        public override Posture OnReset(IGameObject objectBeingReset)
        {
            // Resets the pet's posture first and stores the result, which is null for
            // BeingCarriedPetPosture, then disposes the state machine; returning null leaves the
            // holder with no posture either.
            if (CarriedPet != null)
            {
                if (CarriedPet.Posture != null)
                {
                    CarriedPet.Posture = CarriedPet.Posture.OnReset(objectBeingReset);
                }
            }
            if (CurrentStateMachine != null)
            {
                CurrentStateMachine.Dispose();
                CurrentStateMachine = null;
            }
            return null;
        }

        public override void OnExitPosture()
        {
            if (CarriedPet != null)
            {
                if (CarriedPet.Posture != null)
                {
                    CarriedPet.Posture.Satisfies(Autonomy.CommodityKind.BeingCarried, Parent);
                }
            }
            // Once the state machine is disposed and nulled, AnimateInteractionWithCarriedPet can
            // no longer be used.
            if (CurrentStateMachine != null)
            {
                CurrentStateMachine.Dispose();
                CurrentStateMachine = null;
            }
            base.OnExitPosture();
        }

        public void AddSocialBoost()
        {
            // The boost lasts until RemoveSocialBoost, which ExitPostureViaCurrentInteraction
            // calls.
            Parent.SocialComponent.AddShortTermDesireToSocializeWith(CarriedPet, CarriedPetAutonomyBoost);
        }

        public void RemoveSocialBoost()
        {
            Parent.SocialComponent.RemoveShortTermDesireToSocializeWith(CarriedPet);
        }

        public void ExitPostureViaCurrentInteraction()
        {
            // Runs the teardown in order: social boost, then the pet's posture, then the holder's.
            RemoveSocialBoost();

            CarriedPet.PopPosture(); //pop the being carried posture off the pet
            Parent.PopPosture(); //pop the carrying pet posture off the parent
        }

        //Puts the pet down at a specified object.
        public void SnapPetToTarget(IGameObject target)
        {
            // Detaches the pet from its holder before moving it to the target's position and
            // facing.
            CarriedPet.UnParent();
            CarriedPet.SetPosition(target.Position);
            CarriedPet.SetForward(target.ForwardVector);
        }

        public void ExitPostureViaCurrentInteraction(IGameObject target)
        {
            // Pops both postures before snapping, so the pet is already released from its holder
            // when it is moved.
            ExitPostureViaCurrentInteraction();
            SnapPetToTarget(target);
        }

        internal void AnimateInteractionWithCarriedPet(string stateName)
        {
            // Only actor x gets the new state, and CurrentStateMachine must still exist, which
            // holds only before OnExitPosture or OnReset.
            CurrentStateMachine.RequestState("x", stateName);
        }
    }
}
