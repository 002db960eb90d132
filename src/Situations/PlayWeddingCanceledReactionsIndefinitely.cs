/*
 * Keeps a sim reacting to another sim with emotional animations until the interaction gets a
 * default exit reason. The reaction set is picked once, from the relationship and the Evil trait.
 * Random members of that set are then played, each after a short random pause.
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
    public class PlayWeddingCanceledReactionsIndefinitely : Interaction<Sim, Sim>
    {
        public sealed class Definition : InteractionDefinition<Sim, Sim, PlayWeddingCanceledReactionsIndefinitely>
        {
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }

        public static readonly InteractionDefinition Singleton = new Definition();

        private static ReactionTypes[] sUpsetReactions = { ReactionTypes.Cry, ReactionTypes.Angry, ReactionTypes.FreakOut };
        private static ReactionTypes[] sNotUpsetReactions = { ReactionTypes.EvilLaugh, ReactionTypes.PointLaugh };
		
        protected override bool Run()
        {
			Actor.RouteTurnToFace(Target.Position);

			Relationship relationship = Relationship.Get(Actor, Target, true);
			// A sim counts as upset only with a positive long-term relationship and no Evil trait.
			// An Evil sim, or any sim without a positive relationship, draws from the laughing
			// reactions instead.
			bool upset = relationship.LTR.IsPositive && !Actor.TraitManager.HasElement(TraitNames.Evil);
			ReactionTypes[] chosenSet = (upset)? sUpsetReactions : sNotUpsetReactions;

			// The do-while plays at least one reaction before the exit reason is checked, and the
			// chosen set is not re-picked on later passes.
			do 
			{
				uint sleepSeconds = (uint)RandomUtil.GetInt(5);
				Simulator.Sleep(sleepSeconds);

				int reactionIndex = RandomUtil.GetInt(chosenSet.Length - 1);
				ReactionTypes reaction = chosenSet[reactionIndex];

					Actor.PlayReaction(reaction, ReactionSpeed.ImmediateWithoutOverlay);

			} while (!Actor.HasExitReason(ExitReason.Default));

            return true;
        }
    }
}
