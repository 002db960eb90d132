/*
 * Implements a buff that, as soon as it is added, queues a high-priority interaction for the sim.
 * The interaction shows a shark scream balloon, plays a panic animation, fires an underwater pee
 * effect at the pelvis and fills the Bladder motive. These steps run inside the interaction's
 * commodity updates. The interaction's Test always passes, and it is marked as usable while scuba
 * diving.
 */
using Sims3.UI;
using Sims3.Gameplay;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffWarmWetsuit : Buff
	{
		public BuffWarmWetsuit(Buff.BuffData info) : base(info)
		{
		}

        private sealed class PeeInWetsuit : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Sim, PeeInWetsuit>, IScubaDivingInteractionDefinition
            {
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    // Reuses the gendered bladder-failure interaction name instead of a string of
                    // its own.
                    return Localization.LocalizeString(actor.IsFemale, "Gameplay/Actors/Sim/BladderFailure:InteractionName", new object[0]);
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // No conditions; every request passes.
                    return true;
                }
            }

            protected override bool Run()
            {
                StandardEntry();

                // Commodity updates stay open across the balloon, the animation and the motive
                // change. They end with true before StandardExit.
                BeginCommodityUpdates();

                ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.BalloonData("ep10_balloon_shark_greatwhite");
                data.BalloonType = ThoughtBalloonTypes.kScreamBalloon;
                Actor.ThoughtBalloonManager.ShowBalloon(data);

                Actor.PlaySoloAnimation("a2o_sharks_panicReaction_x", true, ProductVersion.EP9);

                VisualEffect.FireOneShotEffect("ep10UnderwaterPee", Actor, Sim.FXJoints.Pelvis, VisualEffect.TransitionType.Normal);
                // Sets Bladder straight to its maximum instead of raising it by an amount.
                Actor.Motives.SetMax(CommodityKind.Bladder);

                EndCommodityUpdates(true);

                StandardExit();

                return true;
            }
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // Queued next at High priority on every addition. base.OnAddition isn't called.
            bm.Actor.InteractionQueue.AddNext(PeeInWetsuit.Singleton.CreateInstance(bm.Actor, bm.Actor, new InteractionPriority(InteractionPriorityLevel.High), false, false));
        }
	}
}
