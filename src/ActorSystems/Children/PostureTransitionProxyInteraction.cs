/*
 * A hidden placeholder interaction that a carrier runs so a posture change such as picking up a
 * child can happen through its preconditions. When it runs, it hands off up to two queued
 * payloads. The actor's payload is pushed as a continuation on the actor, and the target's payload
 * is added to the target's queue. GetSelfPickedUp uses it, filling InteractionToPushOnTarget with
 * the child's suspended head interaction. The definition always passes its test and opts out of
 * special age tests.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems.Children
{
    public class PostureTransitionProxyInteraction : SocialInteraction, IPopCaneAndUmbrellaPostureOnInteractionRouteEnd, IPopCanePostureOnInteractionRouteEnd
    {
        [DoesntRequireTuning]
        private sealed class Definition : InteractionDefinition<Sim, Sim, PostureTransitionProxyInteraction>, IOverridesAgeTests
        {
            #region InteractionDefinition members
            protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
            {
                return "PostureTransitionProxy (Hidden)";
            }

            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
            #endregion

            #region IOverridesAgeTests members
            public SpecialCaseAgeTests GetSpecialCaseAgeTests()
            {
                return SpecialCaseAgeTests.None;
            }
            #endregion
        }

        /// <summary>
        /// Optional. When set, Run pushes it as a continuation of the proxy on the proxy's own
        /// actor.
        /// </summary>
        public InteractionInstance InteractionToPushOnActor;

        /// <summary>
        /// Optional. When set, Run adds it to the Target's queue, and GetInteractionName includes
        /// it.
        /// </summary>
        public InteractionInstance InteractionToPushOnTarget;

        public override void ConfigureInteraction()
        {
            base.ConfigureInteraction();
            this.Hidden = true;
        }

        public override string GetInteractionName()
        {
            // Builds a label like "Push <interaction> on <target> (Hidden)" from the objects'
            // ToString output.
            if (this.InteractionToPushOnTarget != null)
            {
                return string.Concat(new object[]
                {
                    "Push ",
                    this.InteractionToPushOnTarget,
                    " on ",
                    base.Target,
                    " (Hidden)"
                });
            }
            return base.GetInteractionName();
        }

        protected override bool Run()
        {
            if (this.InteractionToPushOnActor != null)
            {
                // Handled before the target payload, so the actor's follow-up is queued as a
                // continuation ahead of the target's hand-off.
                base.Actor.InteractionQueue.PushAsContinuation(this.InteractionToPushOnActor, false);
            }
            if (this.InteractionToPushOnTarget != null)
            {
                // Whether Add succeeds is ignored, and Run reports success either way.
                base.Target.InteractionQueue.Add(this.InteractionToPushOnTarget);
            }
            return true;
        }

        public static readonly InteractionDefinition Singleton = new Definition();
    }
}
