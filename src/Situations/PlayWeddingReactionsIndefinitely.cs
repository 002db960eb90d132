/*
 * Has a sim face another sim and keep playing random wedding reactions, with a short random pause
 * before each, until a default exit reason arrives. There is no mood or trait choice here: every
 * sim draws from the same five reactions, and Run always returns true.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Situations
{
    public class PlayWeddingReactionsIndefinitely : Interaction<Sim, Sim>
    {
        public sealed class Definition : InteractionDefinition<Sim, Sim, PlayWeddingReactionsIndefinitely>
        {
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }

        public static readonly InteractionDefinition Singleton = new Definition();

        private static ReactionTypes[] sWeddingReactions = { ReactionTypes.WeddingClap, ReactionTypes.WeddingCry, ReactionTypes.WeddingHappyLook, ReactionTypes.WeddingThrowOut, ReactionTypes.WeddingWatching };
		
        protected override bool Run()
        {
			Actor.RouteTurnToFace(Target.Position);

			// The body runs at least once, so one reaction plays even if the exit reason is
			// already set on entry.
			do 
			{
				uint sleepSeconds = (uint)RandomUtil.GetInt(5);
				Simulator.Sleep(sleepSeconds);

				int reactionIndex = RandomUtil.GetInt(sWeddingReactions.Length - 1);
				ReactionTypes reaction = sWeddingReactions[reactionIndex];

					Actor.PlayReaction(reaction, ReactionSpeed.ImmediateWithoutOverlay);

			} while (!Actor.HasExitReason(ExitReason.Default));

            return true;
        }
    }
}
