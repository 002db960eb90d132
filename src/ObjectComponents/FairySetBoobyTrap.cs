/*
 * Fairy version of setting a booby trap, which may fail on a random roll that gets less likely as
 * the fairy's FairyMagic skill rises. Run mirrors the base interaction: it gets the object's state
 * machine, calls PreSetTrap, sets the trap (with an optional timed loop), calls PostSetTrap, and
 * on success stores the actor as TrapSetter and turns on the effect. A failed roll plays the
 * object's fail-setting animation instead and leaves the trap unarmed.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ObjectComponents
{
  public sealed class FairySetBoobyTrap : SetBoobyTrap
  {
    /// <summary>
    /// Base failure percentage that every non-exempt fairy attempt starts from.
    /// </summary>
    [Tunable]
    [TunableComment("Range [float]:  0.0 - 100.0  Description:  The chance that the fairy trapping will fail.")]
    static float kChanceForFailure = 10f;
    /// <summary>
    /// Extra failure percentage indexed by FairyMagic level 0 to 10. For example, level 3 adds 7 to
    /// the base 10, giving 17, while level 10 adds 0.
    /// </summary>
    [Tunable]
    [TunableComment("Range [float]:  0.0 - 100.0  Description:  Additional Chance for fairy trapping failure based on fairy skill in addition to kChanceForFailure")]
    static float[] kChanceForFailureFairySkill = [
        10f,
        9f,
        8f,
        7f,
        6f,
        5f,
        4f,
        3f,
        2f,
        1f,
        0.0f
    ];
    public new static readonly InteractionDefinition Singleton = new Definition();

    protected override bool Run()
    {
      bool flag1 = false;
      bool flag2 = true;
      // A child fairy setting a trap on a mailbox skips the failure roll and cannot fail this way.
      if (Actor.SimDescription.Child && Target is Mailbox)
        flag2 = false;
      if (flag2)
      {
        int skillLevel = Actor.SkillManager.GetSkillLevel(SkillNames.FairyMagic);
        float fairyLevelBonus = FairySetBoobyTrap.kChanceForFailure;
        // Levels outside 0 to 10 add nothing, leaving only the base chance.
        if (skillLevel >= 0 && skillLevel <= 10)
          fairyLevelBonus += FairySetBoobyTrap.kChanceForFailureFairySkill[skillLevel];
        if (RandomUtil.RandomChance(fairyLevelBonus))
          flag1 = true;
      }
      bool flag3 = false;
      mCurrentStateMachine = Target.GetSetTrapStateMachine(Actor);
      bool trapSuccess = false;
      if (Target.PreSetTrap(Actor, mCurrentStateMachine))
      {
        OccultFairy.AdjustAuraPowerMultiplier(Actor, this);
        BeginCommodityUpdates();
        // On a failed roll the object plays its fail animation and both success flags stay false,
        // so the trap is not armed.
        if (flag1)
        {
          if (Target is IFairyBoobyTrap target)
            target.FailSettingTrap(Actor, mCurrentStateMachine);
          trapSuccess = flag3 = false;
        }
        else if (Target.BoobyTrapComponent.TrapTuning.IsLooping)
        {
          // When looping, success depends on the timed loop finishing, while flag3 keeps the
          // SetTrap result separately.
          flag3 = Target.SetTrap(Actor, mCurrentStateMachine);
          trapSuccess = DoTimedLoop(Target.BoobyTrapComponent.TrapTuning.LoopMinutes);
        }
        else
          trapSuccess = flag3 = Target.SetTrap(Actor, mCurrentStateMachine);
        EndCommodityUpdates(trapSuccess);
        Target.PostSetTrap(Actor, mCurrentStateMachine);
      }
      if (trapSuccess)
      {
        Target.BoobyTrapComponent.TrapSetter = Actor.SimDescription.SimDescriptionId;
        Target.BoobyTrapComponent.TurnOnTrapFx();
        Actor.Play3dStingIfSelectable("sting_boobytrap_set");
        EventTracker.SendEvent(EventTypeId.kSetBoobyTrap, Actor);
        // The fairy-specific event needs SetTrap itself to have succeeded, not just the loop.
        if (flag3)
          EventTracker.SendEvent(EventTypeId.kFairySetBoobyTrap, Actor);
        Actor.WaitForExitReason(1f, ExitReason.Default);
        Actor.Wander(1f, 2f, false, RouteDistancePreference.PreferNearbyLocation, false);
      }
      return trapSuccess;
    }

    public FairySetBoobyTrap()
    {
    }

    private sealed class Definition : InteractionDefinition<Sim, IFairyBoobyTrap, FairySetBoobyTrap>, IImaginaryFriendAllowedInteractionDefinition
    {
      protected override bool Test(
        Sim a,
        IFairyBoobyTrap target,
        bool isAutonomous,
        ref GreyedOutTooltipCallback greyedOutTooltipCallback)
      {
        // Needs a fairy actor without the FairyAuraFailure buff and an object with a trap
        // component; the component's fairy test then decides.
        return a.SimDescription.IsFairy && !a.BuffManager.HasElement(BuffNames.FairyAuraFailure) && target.BoobyTrapComponent is { } ? target.BoobyTrapComponent.SetFairyTrapTest(a, target, ref greyedOutTooltipCallback) : false;
      }

      public override string GetInteractionName(
        ref InteractionInstanceParameters parameters)
      {
        return Localization.LocalizeString("Gameplay/Objects/Core/Fairy:SetBoobyTrap");
      }
    }
  }
}
