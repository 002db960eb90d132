/*
 * Debug-menu interaction that arms a booby-trap object for the acting Sim at once, with no
 * animation or timed loop, through BoobyTrapComponent.ForceSetTrap.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ObjectComponents
{
  public class DEBUG_ForceSetTrap : ImmediateInteraction<Sim, IBoobyTrap>
  {
    public static readonly InteractionDefinition Singleton = new Definition();

    protected override bool Run()
    {
      Target.BoobyTrapComponent.ForceSetTrap(Actor);
      return true;
    }

    [DoesntRequireTuning]
    private sealed class Definition : ImmediateInteractionDefinition<Sim, IBoobyTrap, DEBUG_ForceSetTrap>
    {
      protected override string GetInteractionName(
        Sim a,
        IBoobyTrap target,
        InteractionObjectPair interaction)
      {
        return Localization.LocalizeString("Gameplay/ObjectComponents/BoobyTrap:DebugForceSetTrap");
      }

      protected override bool Test(
        Sim a,
        IBoobyTrap target,
        bool isAutonomous,
        ref GreyedOutTooltipCallback greyedOutTooltipCallback)
      {
        // Offered only when the trap is not already armed and the object itself would let this Sim
        // set a trap, and it shows the object's tooltip when refused.
        return !target.BoobyTrapComponent.TrapSet && target.CanSetTrap(a, ref greyedOutTooltipCallback);
      }
    }
  }
}
