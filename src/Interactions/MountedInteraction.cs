/*
 * Runs an interaction where a rider and a mount act as one synchronized pair. The public overloads
 * of StartMountedSync narrow down to the private one, which queues a linked slave interaction on
 * the other Sim, starts the sync, and then drives both Sims through the "HorsebackRiding" state
 * machine, with the actor as "x" and the other Sim as "y", ending in the "Mounted" state. The
 * other Sim is always found by GetSyncTarget from the actor's riding or being-ridden posture.
 * StopMountedSync finishes the linked interaction, copies this exit reason to it and waits for the
 * sync to end. EnterRiderState and AnimateWithRider work on the state machine acquired at start.
 */
namespace Sims3.Gameplay.Interactions
{
    using Sims3.Gameplay;
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.Utilities;
    using Sims3.SimIFace;
    using System;

    public class MountedInteraction : InteractionGameObjectHit<Sim, GameObject>, IOverrideGetSlaveInteractionName
    {
        protected bool StartMountedSync()
        {
            return this.StartMountedSync(Sim.MountedSlaveInteraction.Singleton);
        }

        protected bool StartMountedSync(InteractionDefinition slaveDefinition)
        {
            return this.StartMountedSync(null as GameObject, slaveDefinition);
        }

        protected bool StartMountedSync(GameObject target, InteractionDefinition slaveDefinition)
        {
            Sim syncTarget = this.GetSyncTarget();
            // With no explicit target, the slave interaction targets this actor; it copies this
            // interaction's priority, autonomy and cancellability, and its Hidden flag is copied
            // on the next line.
            InteractionInstance slaveInstance = slaveDefinition.CreateInstance((target == null)
                ? this.Actor
                : target, syncTarget, base.GetPriority(), base.Autonomous, base.CancellableByPlayer);
            slaveInstance.Hidden = base.Hidden;
            return this.StartMountedSync(syncTarget, slaveInstance);
        }

        private bool StartMountedSync(Sim syncTarget, InteractionInstance slaveInstance)
        {
            // The linking and sync steps run when the actor is human or a sync target exists.
            if (this.Actor.IsHuman || (syncTarget != null))
            {
                InteractionInstance headInteraction = syncTarget.InteractionQueue.GetHeadInteraction();
                // If the other Sim is already running GiveFreeRein, that interaction is linked to
                // this one and the new slave instance is not queued.
                if (headInteraction is Sim.GiveFreeRein)
                {
                    headInteraction.LinkedInteractionInstance = this;
                }
                else
                {
                    slaveInstance.LinkedInteractionInstance = this;
                    // AddNext puts the slave right after the other Sim's current interaction; if
                    // that fails, sync never starts and the subclass hook below is not called.
                    if (!syncTarget.InteractionQueue.AddNext(slaveInstance))
                    {
                        return false;
                    }
                    this.OnSlaveInteractionAddedToSyncTarget(slaveInstance);
                }

                if (!base.SafeToSync())
                {
                    return false;
                }

                if (!base.StartSync(true))
                {
                    return false;
                }
            }

            // The actor's bridge origin is used by default; for a non-human actor with a target,
            // the target's origin is used instead. Whichever origin is used is cleared on its Sim
            // before MakeRequest is called.
            BridgeOrigin origin = this.Actor.BridgeOrigin;
            if (this.Actor.IsHuman)
            {
                base.mCurrentStateMachine = this.Actor.Posture.CurrentStateMachine;
                this.Actor.BridgeOrigin = null;
            }
            else if (syncTarget != null)
            {
                base.mCurrentStateMachine = syncTarget.Posture.CurrentStateMachine;
                origin = syncTarget.BridgeOrigin;
                syncTarget.BridgeOrigin = null;
            }
            else
            {
                // With no target, the actor stands in as its own sync target, so the "y" setup
                // below is skipped.
                syncTarget = this.Actor;
            }

            if (origin != null)
            {
                origin.MakeRequest();
            }

            // The acquired state machine replaces whatever was assigned from a posture above; "x"
            // is always the actor.
            base.mCurrentStateMachine = StateMachineClient.Acquire(this.Actor, "HorsebackRiding", (AnimationPriority)(-2));
            base.mCurrentStateMachine.SetActor("x", this.Actor);
            base.mCurrentStateMachine.EnterState("x", "Enter Mounted");
            if (syncTarget != this.Actor)
            {
                base.mCurrentStateMachine.SetActor("y", syncTarget);
                base.mCurrentStateMachine.EnterState("y", "Enter Mounted");
            }

            base.mCurrentStateMachine.RequestState("x", "Mounted");
            return true;
        }

        protected bool StopMountedSync()
        {
            base.FinishLinkedInteraction(true);
            base.CopyExitReasonToLinkedInteraction();
            return base.WaitForSyncComplete();
        }

        public override Sim GetSyncTarget()
        {
            // Null when the actor is in neither posture or the posture container is not a Sim.
            if (this.Actor.IsInRidingPosture || this.Actor.IsInBeingRiddenPosture)
            {
                return (this.Actor.Posture.Container as Sim);
            }
            return null;
        }

        protected bool EnterRiderState(string stateName)
        {
            // "y" is the slot StartMountedSync gives to the other Sim.
            return this.EnterRiderState(stateName, "y");
        }

        protected bool EnterRiderState(string stateName, string actorName)
        {
            Sim syncTarget = this.GetSyncTarget();
            // Fails without a sync target or before a state machine exists, so call it only after
            // StartMountedSync has succeeded.
            if ((syncTarget != null) && (base.mCurrentStateMachine != null))
            {
                base.mCurrentStateMachine.SetActor(actorName, syncTarget);
                base.mCurrentStateMachine.EnterState(actorName, stateName);
                return true;
            }
            return false;
        }

        protected void AnimateWithRider(string stateName, bool hasRider)
        {
            // AnimateJoinSims animates both joined Sims; AnimateSim animates only the actor.
            if (hasRider)
            {
                base.AnimateJoinSims(stateName);
            }
            else
            {
                base.AnimateSim(stateName);
            }
        }

        public virtual string GetSlaveInteractionName()
        {
            Type targetType = InteractionDefinitionUtilities.GetTargetType(base.InteractionDefinition);
            string interactionLocalizationKey = InteractionDefinitionUtilities.GetInteractionLocalizationKey(targetType, base.InteractionObjectPair);
            // The interaction-name part of the localization key is replaced by
            // ":MountedSlaveInteractionName", and the string is localized with the actor and the
            // sync target as parameters.
            interactionLocalizationKey = interactionLocalizationKey.Replace(InteractionDefinitionUtilities.kInteractionNameConstant, ":MountedSlaveInteractionName");
            return Localization.LocalizeString(interactionLocalizationKey, new object[] { this.Actor, this.GetSyncTarget() });
        }

        /// <summary>
        /// Runs only after the slave is queued on the sync target, not on the GiveFreeRein path.
        /// </summary>
        protected virtual void OnSlaveInteractionAddedToSyncTarget(InteractionInstance slaveInstance)
        {
        }
    }
}
