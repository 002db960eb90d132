/*
 * Runs a chat between two Sims sitting in the same seating group, as a pair of linked instances.
 * The instance the player starts is the master. It checks both seats and queues a non-master copy
 * on the other Sim, then synchronises with it. Once both reach Started, the master starts the
 * social and drives the SeatingCuddle animation with both Sims and both seat hosts. Both instances
 * then loop with commodity updates, update the relationship and request ExitSitting if a state
 * machine exists.
 */
namespace Sims3.Gameplay.Objects.Seating
{
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.Autonomy;
    using Sims3.Gameplay.CAS;
    using Sims3.Gameplay.Interactions;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.ObjectComponents;
    using Sims3.Gameplay.Objects;
    using Sims3.Gameplay.Socializing;
    using Sims3.Gameplay.StoryProgression;
    using Sims3.SimIFace;
    using Sims3.SimIFace.CAS;

    internal sealed class SeatedChat : Interaction<Sim, Sim>
    {
        /// <summary>
        /// Counts the look-at reactions already fired; LoopDel compares it with the loop lifetime
        /// divided by 5.
        /// </summary>
        int LoopCount;
        // Fields
        private bool IsMaster = true;

        // Methods
        private sealed class Definition : InteractionDefinition<Sim, Sim, SeatedChat>
        {
            // Methods
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (a == target)
                {
                    return false;
                }
                IHasSeatingGroup container = a.Posture.Container as IHasSeatingGroup;
                // Both Sims must have a seat in the actor's seating group. An actor not in a
                // seating group fails.
                if ((container != null) && (container.SeatingGroup[a] != null))
                {
                    return (container.SeatingGroup[target] != null);
                }
                return false;
            }
        }

        // Static Fields
        public static readonly InteractionDefinition Singleton = new SeatedChat.Definition();

        // Methods
        private void LoopDel(StateMachineClient smc, LoopData loopData)
        {
            // One look-at round is due per 5 units of lifetime. At 12.7 the integer part 12 gives
            // 2, so if LoopCount is 1 it becomes 2 and both Sims look. The count rises by at most
            // one per callback, so a jump in lifetime is caught up over later callbacks.
            int lifeTime = (int)loopData.mLifeTime;
            int num = lifeTime / 5;
            if (num > this.LoopCount)
            {
                this.LoopCount++;
                // Each Sim reacts toward the other with a 90 look-at using torso bones.
                base.Actor.LookAtManager.ConsiderReactionLookAt(base.Target, 90, LookAtJointFilter.TorsoBones);
                base.Target.LookAtManager.ConsiderReactionLookAt(base.Actor, 90, LookAtJointFilter.TorsoBones);
            }
        }

        protected override bool Run()
        {
            if (this.IsMaster)
            {
                IHasSeatingGroup container = base.Actor.Posture.Container as IHasSeatingGroup;
                Seat seat = container.SeatingGroup[base.Actor];
                Seat targetSeat = container.SeatingGroup[base.Target];
                // The seats are looked up again because they can change between Test and Run.
                if ((seat == null) || (targetSeat == null))
                {
                    base.Actor.AddExitReason(ExitReason.FailedToStart);
                    return false;
                }
                base.Actor.SynchronizationRole = Sim.SyncRole.Initiator;
                base.Actor.SynchronizationLevel = Sim.SyncLevel.Started;
                base.Actor.SynchronizationTarget = base.Target;
                // The copy is queued on the target, with the initiator as its target, so both
                // sides run this same method. IsMaster false sends it down the receiver path.
                SeatedChat chatInstance = (SeatedChat)Singleton.CreateInstance(base.Actor, base.Target, GetPriority(), false, CancellableByPlayer);
                chatInstance.IsMaster = false;
                chatInstance.LinkedInteractionInstance = this;
                base.Target.InteractionQueue.Add(chatInstance);
                // The master waits up to 15 for the target to reach Started and ends with TimedOut
                // if it does not.
                if (!base.Actor.WaitForSynchronizationLevelWithSim(base.Target, Sim.SyncLevel.Started, 15f))
                {
                    base.Actor.AddExitReason(ExitReason.TimedOut);
                    return false;
                }
                this.StartSocial("Chat");
                this.InitiateSocialUI(base.Actor, base.Target);
                bool mirrored = false;
                // Walks Left links from the target's seat. IsMirrored is set only when the actor's
                // seat is reached along that chain.
                for (Seat current = targetSeat; current != null; current = current.Left)
                {
                    if (current == seat)
                    {
                        mirrored = true;
                        break;
                    }
                }
                // Both Sims are put in living-chair posture and their overlays stopped before the
                // SeatingCuddle machine takes them.
                Seat.EnsureLivingChairPosture(base.Actor);
                Seat.EnsureLivingChairPosture(base.Target);
                base.Actor.OverlayComponent.StopAllOverlays();
                base.Target.OverlayComponent.StopAllOverlays();
                this.EnterStateMachine("SeatingCuddle", "EnterSitting", "x", "y");
                this.mCurrentStateMachine.EnterState("y", "EnterSitting");
                this.mCurrentStateMachine.EnterState("SeatX", "EnterSitting");
                this.mCurrentStateMachine.EnterState("SeatY", "EnterSitting");
                // The seat hosts and their IK suffixes are bound as SeatX and SeatY so the
                // animation can place each Sim on its own seat.
                this.SetActor("SeatX", seat.Host);
                this.SetParameter("SuffixX", seat.IKSuffix);
                this.SetActor("SeatY", targetSeat.Host);
                this.SetParameter("SuffixY", targetSeat.IKSuffix);
                this.SetParameter("IsMirrored", mirrored);
                // Chat is requested for all four actors, and only the last request passes true.
                this.mCurrentStateMachine.RequestState(false, "x", "Chat");
                this.mCurrentStateMachine.RequestState(false, "SeatX", "Chat");
                this.mCurrentStateMachine.RequestState(false, "SeatY", "Chat");
                this.mCurrentStateMachine.RequestState(true, "y", "Chat");
                base.Actor.ClearSynchronizationData();
            }
            else
            {
                base.Actor.SynchronizationRole = Sim.SyncRole.Receiver;
                base.Actor.SynchronizationLevel = Sim.SyncLevel.Started;
                base.Actor.SynchronizationTarget = base.Target;
                // The receiver waits with no time limit until the master side reaches Completed.
                base.Actor.WaitForSynchronizationLevelWithSim(base.Target, Sim.SyncLevel.Completed, float.MaxValue);
            }
            BeginCommodityUpdates();
            // LoopDel runs on each loop pass, and the commodity updates bracket the whole loop.
            bool success = DoLoop(ExitReason.Default, LoopDel, null);
            EndCommodityUpdates(success);
            Relationship.UpdateRelationshipForGroupTalk(base.Actor.SimDescription, base.Target.SimDescription);
            // This method enters the state machine only on the master path, so the null check
            // covers an instance that never entered one.
            if (this.mCurrentStateMachine != null)
            {
                this.mCurrentStateMachine.RequestState(null, "ExitSitting");
            }
            return true;
        }
    }
}
