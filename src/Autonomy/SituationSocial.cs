/*
 * Defines a social interaction definition that overrides CalculateScore so its autonomous score
 * comes straight from the Autonomy instance's object-interaction scoring.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ActiveCareer;

namespace Sims3.Gameplay.Autonomy
{
	public class SituationSocial : SocialInteractionA
	{
		[DoesntRequireTuningAttribute]
		public class Definition : SocialInteractionA.Definition
		{
			public Definition(string name, string[] path, ActiveTopic topic, bool initialGreet) : base(name, path, topic, initialGreet)
			{
			}

			/// <summary>
			/// Every pair is scored the same way as an ordinary object interaction.
			/// </summary>
			public override float CalculateScore(InteractionObjectPair interactionObjectPair, Autonomy autonomy)
            {
                return autonomy.CalculateScoreForObjectInteraction(interactionObjectPair);
            }

            public Definition()
            {
            }
		}
	}
}
