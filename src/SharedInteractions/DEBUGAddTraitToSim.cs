/*
 * A debug menu interaction on a game object that is not in use: choosing it adds the Workaholic
 * trait to the acting sim.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.SharedInteractions
{
    public class DEBUGAddTraitToSim : ImmediateInteraction<Sim, IGameObject>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

		[DoesntRequireTuning]
		private sealed class Definition : ImmediateInteractionDefinition<Sim, IGameObject, DEBUGAddTraitToSim>
		{
			protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
			{	
				// The label is fixed text and is not localized.
				return "Set Workaholic Trait";
			}
			
			protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// The interaction is greyed out while the target is in use, and it also needs a
				// non-null actor.
				return (!target.InUse && a != null);
			}
		}

        protected override bool Run()
        {
            Actor.TraitManager.AddElement(TraitNames.Workaholic);
            return true;
        }
    }
}
