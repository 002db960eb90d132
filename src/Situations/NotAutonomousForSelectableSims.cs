/*
 * Adds two checks to the inherited situation social test. Autonomous use by a selectable sim
 * fails, and so does any use by a sim whose posture is SittingInBoat. In every other case the
 * result comes from the base test.
 */
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.Situations
{
    public class NotAutonomousForSelectableSims : SituationSocial.Definition
    {
        public NotAutonomousForSelectableSims()
        {
        }

        public NotAutonomousForSelectableSims(string name, string[] path, ActiveTopic activeTopic, bool initialGreet) : base(name, path, activeTopic, initialGreet)
        {
        }

        public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            Sim actor = parameters.Actor as Sim;
            // A selectable sim directed by the player passes this check and still goes on to the
            // boat and base checks.
            if (actor.IsSelectable && parameters.Autonomous)
            {
                return InteractionTestResult.GenericFail;
            }
			if (actor.Posture is SittingInBoat)
			{
				return InteractionTestResult.GenericFail;
			}
            return base.Test(ref parameters, ref greyedOutTooltipCallback);
        }
    }
}
