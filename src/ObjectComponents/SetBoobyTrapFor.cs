/*
 * Lets a Sim set a trap on an object and then call over another Sim chosen from a picker so that
 * Sim walks into it. Run works in two passes on the same instance: the first queues the object's
 * set-trap interaction and this instance again as continuations, and the second, after the trap is
 * armed, makes the chosen Sim take the object's trap-for interaction. The second pass also reacts
 * if the victim is an unwilling target, then runs the prankster away and plays a giggle.
 * mHasBeenPushed is what tells the two passes apart.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ChildAndTeenUpdates;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.UI;

using ObjectPicker = Sims3.UI.ObjectPicker;
namespace Sims3.Gameplay.ObjectComponents
{
  internal sealed class SetBoobyTrapFor : Interaction<Sim, IBoobyTrap>
  {
    [Tunable]
    [TunableComment("The min distance the prankster will route from the object after calling over the target Sim.")]
    private static float kMinWanderDistance = 1f;
    [TunableComment("The max distance the prankster will route from the object after calling over the target Sim.")]
    [Tunable]
    private static float kMaxWanderDistance = 3f;
    /// <summary>
    /// Set after the first pass queues the continuations; it lets the second pass skip the queuing
    /// and pass Test.
    /// </summary>
    private bool mHasBeenPushed;
    public static readonly InteractionDefinition Singleton = new Definition();

    public override bool Test()
    {
      GreyedOutTooltipCallback greyedOutTooltipCallback = null;
      // On the second pass the trap is already armed, so SetTrapTest would fail; mHasBeenPushed
      // keeps the queued instance valid.
      return Target.BoobyTrapComponent.SetTrapTest(Actor, Target, ref greyedOutTooltipCallback) || this.mHasBeenPushed;
    }

    protected override bool Run()
    {
      // First pass: with no armed trap, queue the set-trap interaction and this instance, then end
      // so they can run.
      if (!Target.BoobyTrapComponent.TrapSet && !this.mHasBeenPushed)
      {
        InteractionInstance setTrapInteraction = Target.GetSetTrapInteraction(Actor);
        if (setTrapInteraction == null)
          return false;
        Actor.InteractionQueue.PushAsContinuation(this, false);
        Actor.InteractionQueue.PushAsContinuation(setTrapInteraction, false);
        this.mHasBeenPushed = true;
        return true;
      }
      // If the queued set-trap attempt failed, the trap is still unarmed and the second pass stops
      // here.
      if (!Target.BoobyTrapComponent.TrapSet)
        return false;
      Sim selectedObject = GetSelectedObject() as Sim;
      // The chosen Sim must be on the same lot as the object.
      if (selectedObject == null || selectedObject.LotCurrent != Target.LotCurrent)
        return false;
      string name;
      Punishment punishmentManagerFromSim = Punishment.GetPunishmentManagerFromSim(Actor);
      // The victim's scold reaction depends on relationship and age: a parent of the prankster
      // uses Punishment Scold, a child victim Argue, anyone else Yell At.
      if (selectedObject.Genealogy.Children.Contains(Actor.Genealogy))
        name = "Punishment Scold";
      else
        name = selectedObject.SimDescription.Child ? "Argue" : "Yell At";
      // A victim already under PrankedNegative does not come over; instead they react at once, or
      // the prankster's punishment manager logs the deviant behavior.
      if (selectedObject.BuffManager.HasElement(BuffNames.PrankedNegative))
      {
        if (punishmentManagerFromSim == null)
          Sim.ForceSocial(selectedObject, Actor, name, InteractionPriorityLevel.High, false);
        else
          Punishment.ApplyDeviantBehaviorToSim(Actor, Punishment.DeviantBehaviorType.SetupBoobyTrap);
        return true;
      }
      InteractionInstance trapForInteraction = Target.GetSetTrapForInteraction(selectedObject);
      // If the victim's queue refuses the trap-for interaction, the pass ends quietly with no
      // call-over.
      if (trapForInteraction != null && !selectedObject.InteractionQueue.Add(trapForInteraction))
        return true;
      // Victims without any positive-prank trait react with the scold social or a punishment
      // entry, but the call-over still plays.
      if (!selectedObject.TraitManager.HasAnyElement(Target.BoobyTrapComponent.TrapTuning.PositivePrankTraits))
      {
        if (punishmentManagerFromSim == null)
          Sim.ForceSocial(selectedObject, Actor, name, InteractionPriorityLevel.High, false);
        else
          Punishment.ApplyDeviantBehaviorToSim(Actor, Punishment.DeviantBehaviorType.SetupBoobyTrap);
      }
      string clipName = Actor.SimDescription.Child ? "c_soc_callOver_x" : "a_soc_callOver_x";
      Actor.PlaySoloAnimation(clipName, true);
      RequestWalkStyle(Sim.WalkStyle.Run);
      // After the call-over, the prankster runs 1 to 3 meters away, preferring farther spots, then
      // turns to face the object to watch.
      Actor.Wander(SetBoobyTrapFor.kMinWanderDistance, SetBoobyTrapFor.kMaxWanderDistance, RouteDistancePreference.PreferFartherLocations, [Target.RoomId], false);
      UnrequestWalkStyle(Sim.WalkStyle.Run);
      Actor.RouteTurnToFace(Target.Position);
      EnterStateMachine("DoorbellDitch", "Enter", "x");
      AnimateSim("Giggle");
      AnimateSim("Exit");
      return true;
    }

    private sealed class Definition : InteractionDefinition<Sim, IBoobyTrap, SetBoobyTrapFor>
    {
      protected override bool Test(
        Sim a,
        IBoobyTrap target,
        bool isAutonomous,
        ref GreyedOutTooltipCallback greyedOutTooltipCallback)
      {
        return target.BoobyTrapComponent != null && target.BoobyTrapComponent.SetTrapTest(a, target, ref greyedOutTooltipCallback);
      }

      public override void PopulatePieMenuPicker(
        ref InteractionInstanceParameters parameters,
        out List<ObjectPicker.TabInfo> listObjs,
        out List<ObjectPicker.HeaderInfo> headers,
        out int NumSelectableRows)
      {
        // One Sim may be picked, from Sims on the object's lot that pass CanSimBeTrapped.
        NumSelectableRows = 1;
        IBoobyTrap target = parameters.Target as IBoobyTrap;
        PopulateSimPicker(ref parameters, out listObjs, out headers, target.LotCurrent.GetSims(target.BoobyTrapComponent.CanSimBeTrapped), false);
      }
    }
  }
}
