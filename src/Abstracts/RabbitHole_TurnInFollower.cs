/*
 * Lets a follower sim join a leader's turn-in inside the same rabbit hole. The definition holds a
 * reference to the leader's interaction. The follower waits on the leader's HasStarted flag and
 * then stays for a fixed time. If its stay ends early, it asks the leader to cancel the whole
 * group.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.CAS;
using Sims3.UI;

namespace Sims3.Gameplay.Abstracts
{
    public abstract partial class RabbitHole
    {
        public class TurnInAtRabbitHoleFollower : RabbitHoleInteraction<Sim, RabbitHole>, ITakeSimToWorkLocation
        {
            /// <summary>
            /// The leader's WaitForFollowers looks for this definition in each follower's queue.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            private bool mbTakeSimToWorkLocation;

            private float mTimeToWaitInside;

            /// <summary>
            /// Copies the wait time, which the stage built in ConfigureInteraction reads, and sets
            /// the work-location flag when the target type is a gig.
            /// </summary>
            public override void Init(ref InteractionInstanceParameters parameters)
            {
                base.Init(ref parameters);
                Definition definition = parameters.InteractionDefinition as Definition;
                mTimeToWaitInside = definition.TimeToWaitInside;
                mbTakeSimToWorkLocation = definition.OpportunityTargetType == OpportunityTargetTypes.RabbitHoleForGig;
            }

            public override void ConfigureInteraction()
            {
                base.ConfigureInteraction();
                // The stage completes once the follower has waited inside for the given time;
                // an exit reason, such as a cancel from the leader, ends it earlier.
                TimedStage timedStage = new TimedStage(GetInteractionName(), mTimeToWaitInside);
                Stages = new List<Stage>(new Stage[1] { timedStage });
                ActiveStage = timedStage;
            }

            /// <summary>
            /// The leader fills this in with the opportunity's target interaction name and length.
            /// The parameterless form used for Singleton leaves ParentInteraction null.
            /// </summary>
            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, RabbitHole, TurnInAtRabbitHoleFollower>, IOverridesVisualType
            {
                public TurnInAtRabbitHole ParentInteraction;

                public string OpportunityInteractionName;

                public float TimeToWaitInside;

                public OpportunityTargetTypes OpportunityTargetType;

                public Definition()
                {
                }

                public Definition(TurnInAtRabbitHole parentRabbitHoleInteraction, string interactionName, float timeToWaitInside, OpportunityTargetTypes type)
                {
                    ParentInteraction = parentRabbitHoleInteraction;
                    OpportunityInteractionName = interactionName;
                    TimeToWaitInside = timeToWaitInside;
                    OpportunityTargetType = type;
                }

                protected override string GetInteractionName(Sim actor, RabbitHole target, InteractionObjectPair iop)
                {
                    return OpportunityInteractionName;
                }

                protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Always passes; the opportunity is tested on the leader's definition instead.
                    return true;
                }

                public InteractionVisualTypes GetVisualType
                {
                    get
                    {
                        return InteractionVisualTypes.Opportunity;
                    }
                }
            }

            protected override bool InRabbitHole()
            {
                Definition definition = InteractionDefinition as Definition;
                // Polls once per tick until the leader has seen every follower inside, or until
                // this follower gets an exit reason, such as one given by
                // CancelOnActorAndFollowers.
                while (!definition.ParentInteraction.HasStarted && !Actor.HasExitReason())
                {
                    Simulator.Sleep(0u);
                }

                StartStages();

                BeginCommodityUpdates();
                bool result = DoLoop(ExitReason.Default);
                EndCommodityUpdates(result);

                // A full stay reports completion for this follower alone. Any other ending is
                // passed to the leader, so the leader and the other followers stop too.
                if (Actor.HasExitReason(ExitReason.StageComplete))
                {
                    TurnInAtRabbitHole.SendCompletionEvent(Actor, Target, definition.OpportunityTargetType);
                }
                else
                {
                    definition.ParentInteraction.CancelOnActorAndFollowers(Actor.ExitReason);
                }

                return result;
            }

            public void SetTakingSimToWork()
            {
                mbTakeSimToWorkLocation = true;
            }

            public bool IsTakingSimToWork()
            {
                return mbTakeSimToWorkLocation;
            }
        }
    }
}
