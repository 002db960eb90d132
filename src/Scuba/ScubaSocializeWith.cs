/*
 * Lets two scuba-diving sims socialize, with a diving-specific label and its own autonomy score.
 * The test requires both sims to be in the ScubaDiving posture before the base socialize test
 * runs. The score adds the actor's desire to socialize to the ordinary object-interaction score.
 * That sum is halved when the target is already in a conversation that excludes the actor.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Scuba
{
	public class ScubaSocializeWith : Sim.SocializeWith
	{
		public class ScubaDefinition : Sim.SocializeWith.InteractionTuningDefinition, IOverridesCalculateScore, IScubaDivingInteractionDefinition
		{
			/// <summary>
			/// For example, a desire of 4 plus an interaction score of 6 gives 10. That becomes 5
			/// if the target is talking in a conversation without the actor, and stays 10 if the
			/// target has no conversation.
			/// </summary>
			public float CalculateScore(InteractionObjectPair iop, Autonomy.Autonomy autonomy)
			{
				Sim actor = autonomy.Actor;
				Sim sim = iop.Target as Sim;
				Relationship relationship = Relationship.Get(actor, sim, false);
				float num = actor.SocialComponent.DesireToSocializeWith(sim, relationship);
				ScoreDebugInfo scoreDebugInfo;
				num += autonomy.CalculateScoreForObjectInteraction(iop, out scoreDebugInfo);
				Conversation conversation = sim.Conversation;
				float num2 = 1f;
				if (conversation != null && !conversation.ContainsSim(actor))
				{
					num2 *= 0.5f;
				}
				num *= num2;
				return num;
			}
			protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
			{
				return Localization.LocalizeString("Gameplay/Actors/Postures:Socializing", new object[0]) + " (" + Localization.LocalizeString("Gameplay/Actors/Postures:ScubaDiving", new object[0]) + ")";
			}
			protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return a.Posture is ScubaDiving && target.Posture is ScubaDiving && base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback);
			}
		}
		public static readonly ScubaSocializeWith.ScubaDefinition ScubaSingleton = new ScubaSocializeWith.ScubaDefinition();
	}
}
