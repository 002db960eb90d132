/*
 * Lets the player have a Sim already in a conversation beckon another known Sim into it. The test
 * rejects autonomous use, young or hidden targets, strangers, targets already present, cross-lot
 * or cross-level divers, ungreeted residential visits, proprietors and Sims the general social
 * check forbids. When run, it faces the target and plays the call-over animation. It then queues a
 * Chat social on the target with the same priority, autonomy and cancellability, returning at once
 * without waiting for the chat.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Roles;

namespace Sims3.Gameplay.Socializing
{
    public class InviteToJoinConversation : Interaction<Sim, Sim>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        /// <summary>
        /// The start-interaction override is implemented with an empty body.
        /// </summary>
        private sealed class Definition : InteractionDefinition<Sim, Sim, InviteToJoinConversation>, IOverrideStartInteractionBehavior
        {
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (isAutonomous)
                {
                    return false;
                }
                if (target.SimDescription.ToddlerOrBelow)
                {
                    return false;
                }
                if (!target.SimDescription.ShowSocialsOnSim)
                {
                    return false;
                }
                if (Relationship.AreStrangers(a, target))
                {
                    return false;
                }
                // Needs an ongoing conversation for the actor, and one the target isn't yet part
                // of.
                if ((a.SocialComponent.Conversation == null) || a.SocialComponent.Conversation.ContainsSim(target))
                {
                    return false;
                }
                // Only when that expansion is installed, the target must be allowed to socialize
                // with the conversation's current member list.
                if ((Sims3.SimIFace.GameUtils.IsInstalled(ProductVersion.EP4) && !OccultImaginaryFriend.CanSimSocializeWithListOfSims(target, a.SocialComponent.Conversation.Members)))
                {
                    return false;
                }
                // On a diving lot the target must share the actor's lot and level.
                if (a.LotCurrent.IsDivingLot && ((target.LotCurrent != a.LotCurrent) || (a.Level != target.Level)))
                {
                    return false;
                }
                // On a residential lot, Sims from different homes pass only if one of them is in a
                // visit situation on a greeted lot.
                if (((target.LotCurrent.IsResidentialLot && (a.LotHome != target.LotHome)) && (!a.Autonomy.SituationComponent.InSituationOfType(typeof(VisitSituation)) || !a.IsOnAGreetedLot)) && (!target.Autonomy.SituationComponent.InSituationOfType(typeof(VisitSituation)) || !target.IsOnAGreetedLot))
                {
                    return false;
                }
                if (!InteractionDefinitionUtilities.IsPass(SocialInteractionA.Definition.CanSocializeWith(null, a, target, isAutonomous, ref greyedOutTooltipCallback)))
                {
                    return false;
                }

                // Either Sim holding an active proprietor role blocks the invite.
                if ((a.SimDescription.HasActiveRole && a.SimDescription.AssignedRole.Type == Role.RoleType.Proprietor) ||
                    (target.SimDescription.HasActiveRole && target.SimDescription.AssignedRole.Type == Role.RoleType.Proprietor))
                {
                    return false;
                }

                return true;
            }
            public void StartInteraction(Sim actor, IGameObject target)
            {
            }
        }

        private StateMachineClient GetStateMachine()
        {
            StateMachineClient stateMachineClient = StateMachineClient.Acquire(Simulator.CurrentTask, "social_callOver");
            if (stateMachineClient != null)
            {
                stateMachineClient.SetActor("x", Actor);
                stateMachineClient.EnterState("x", "Enter");
            }
            return stateMachineClient;
        }

        protected override bool Run()
        {
            // Set before routing so the actor is synchronized with the target it is about to face.
            Actor.SynchronizationTarget = Target;

            if (!Actor.RouteTurnToFace(Target.Position))
            {
                return false;
            }

            StateMachineClient stateMachineClient = GetStateMachine();
            stateMachineClient.RequestState(true, "x", "Exit");

            // A Chat social definition is built fresh on each run rather than reused.
            SocialInteractionA.Definition definition = new SocialInteractionA.Definition("Chat", new string[0], null, false);

            InteractionInstance interactionInstance = definition.CreateInstance(Actor, Target, GetPriority(), Autonomous, base.CancellableByPlayer);

            Target.InteractionQueue.Add(interactionInstance);

            // Returns true once the chat is queued, whether or not the target later runs it.
            return true;
        }
    }
}
