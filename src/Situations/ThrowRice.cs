/*
 * Has a sim face another sim, wait a random delay, then play either ThrowOut or Clap on the
 * standing wedding-reaction rig. It holds that reaction until a default exit reason arrives, then
 * waits a second random delay and plays the exit animation.
 */
using System.Xml.Serialization;

using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Utilities;
using Sims3;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Decorations;

using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Situations
{
    internal sealed class ThrowRice : Interaction<Sim, Sim>
    {
        private sealed class Definition : InteractionDefinition<Sim, Sim, ThrowRice>
        {
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }

        public static readonly InteractionDefinition Singleton = new Definition();

        protected override bool Run()
        {
			Actor.RouteTurnToFace(Target.Position);
			
            // A delay drawn from 0 to sWeddingReactionDelayRange staggers guests so they do not
            // all start reacting together.
            DoTimedLoop(RandomUtil.GetFloat( 0, WeddingCeremony.sWeddingReactionDelayRange));
			BeginCommodityUpdates();

			EnterStateMachine("weddingreactions", "Enter", "x");
            SetParameter("seated", false);
			AnimateSim(RandomUtil.CoinFlip() ? "ThrowOut" : "Clap");
			
			bool success = DoLoop(ExitReason.Default);
			
			DoTimedLoop(RandomUtil.GetFloat(0f, WeddingCeremony.sWeddingReactionDelayRange));
			
			AnimateSim("Exit");
			
			// Commodity updates end with the loop's result, which Run also returns.
			EndCommodityUpdates(success);
			return success;
		}
	}
}
