/*
 * Interaction in which a Sim arms an extended booby-trap object for themself. Run gets the
 * object's state machine, runs PreSetTrap, then either sets the trap in one step or sets it and
 * plays a timed loop, and finally runs PostSetTrap; only a successful result records the actor as
 * TrapSetter, turns on the indicator effect and sends the set-trap event. A Sim's punishment
 * tracker, if any, is told when the setting starts and stops.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ChildAndTeenUpdates;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ObjectComponents
{
  public class SetBoobyTrap : Interaction<Sim, IBoobyTrapExtended>
  {
    public static readonly InteractionDefinition Singleton = new Definition();

    protected override bool Run()
    {
      mCurrentStateMachine = Target.GetSetTrapStateMachine(Actor);
      bool trapSuccess = false;
      // If PreSetTrap refuses, nothing is played and the interaction returns false.
      if (Target.PreSetTrap(Actor, mCurrentStateMachine))
      {
        BeginCommodityUpdates();
        Punishment punishment = Actor.Punishment;
        if (punishment != null)
          punishment.OnStartSetBoobyTrap();
        // In the looping case the result of SetTrap is ignored; success comes from the loop
        // running its full LoopMinutes.
        if (Target.BoobyTrapComponent.TrapTuning.IsLooping)
        {
          Target.SetTrap(Actor, mCurrentStateMachine);
          trapSuccess = DoTimedLoop(Target.BoobyTrapComponent.TrapTuning.LoopMinutes);
        }
        else
          trapSuccess = Target.SetTrap(Actor, mCurrentStateMachine);
        if (punishment != null)
        {
          // A script cancel during the attempt, for example from the punishment system, counts as
          // failure even if the animation finished.
          if (Actor.HasExitReason(ExitReason.CanceledByScript))
            trapSuccess = false;
          punishment.OnStopSetBoobyTrap();
        }
        EndCommodityUpdates(trapSuccess);
        Target.PostSetTrap(Actor, mCurrentStateMachine);
      }
      if (trapSuccess)
      {
        Target.BoobyTrapComponent.TrapSetter = Actor.SimDescription.SimDescriptionId;
        Target.BoobyTrapComponent.TurnOnTrapFx();
        Actor.Play3dStingIfSelectable("sting_boobytrap_set");
        EventTracker.SendEvent(EventTypeId.kSetBoobyTrap, Actor);
        Actor.Wander(1f, 2f, false, RouteDistancePreference.PreferNearbyLocation, false);
      }
      return trapSuccess;
    }

    /// <summary>
    /// Tells the punishment tracker that setting stopped even if Run never reached its own stop
    /// call.
    /// </summary>
    public override void Cleanup()
    {
      Punishment punishment = Actor.Punishment;
      if (punishment != null)
        punishment.OnStopSetBoobyTrap();
      base.Cleanup();
    }

    public SetBoobyTrap()
    {
    }

    private sealed class Definition : InteractionDefinition<Sim, IBoobyTrapExtended, SetBoobyTrap>, IImaginaryFriendAllowedInteractionDefinition
    {
      protected override bool Test(
        Sim a,
        IBoobyTrapExtended target,
        bool isAutonomous,
        ref GreyedOutTooltipCallback greyedOutTooltipCallback)
      {
        // Without a trap component the test fails; otherwise the component's SetTrapTest decides
        // and supplies the tooltip.
        return target.BoobyTrapComponent != null ? target.BoobyTrapComponent.SetTrapTest(a, target, ref greyedOutTooltipCallback) : a.SimDescription.IsFairy && false;
      }

      public override string GetInteractionName(
        ref InteractionInstanceParameters parameters)
      {
        return (parameters.Target as IBoobyTrapExtended).SetTrapInteractionName;
      }
    }
  }
}
