/*
 * Tracks whether an object holds an armed prank trap and who armed it, and handles what happens
 * when a Sim walks into it. The owner ID in TrapSetter is the only state: the set-trap
 * interactions write it, ForceSetTrap and ForceDisableTrap change it directly, and OnTrapTriggered
 * reads it to hand out buffs, events and reactions before clearing it. Each time TrapSetter
 * becomes nonzero, TurnOnTrapFx shows an indicator effect on the owner, and each time it is
 * cleared, TurnOffTrapFx removes it. Static test helpers decide whether a Sim may set a trap, and
 * a scoring function lowers how often some imaginary friends choose to do so.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ObjectComponents
{
  /// <summary>
  /// Component on objects that can be booby-trapped, whose interactions reach it through the
  /// owner's BoobyTrapComponent.
  /// </summary>
  [Version(1)]
  public class BoobyTrapComponent : StaticObjectComponent
  {
    /// <summary>
    /// Per-object settings for the set-trap animation and for who enjoys being pranked; OnLoad can
    /// replace the instance from the script object.
    /// </summary>
    public class BoobyTrapTuning
    {
      [TunableComment("Does the 'set trap' animation loop?.")]
      public bool IsLooping = true;
      [TunableComment("If IsLooping, how long the loop should play in Sim minutes before the trap is set.")]
      public int LoopMinutes = 10;
      [TunableComment("If a Sim has any of these traits, they will receive the positive Pranked buff when they trigger the trap.")]
      public TraitNames[] PositivePrankTraits = [TraitNames.GoodSenseOfHumor, TraitNames.Friendly];
      [TunableComment("Broadcaster for setting a booby trap.  Used to determine if a Sim should get caught.")]
      public ReactionBroadcasterParams SetBoobyTrapBroadcasterParams = new();
    }

    /// <summary>
    /// Read by the set-trap interactions for loop timing and by GivePrankBuffs and SetBoobyTrapFor
    /// for the positive-prank traits.
    /// </summary>
    public BoobyTrapTuning TrapTuning;
    /// <summary>
    /// SimDescriptionId of the Sim who armed the trap; 0 means no trap is set, which is what
    /// TrapSet tests.
    /// </summary>
    public ulong TrapSetter;
    /// <summary>
    /// Indicator effect while the trap is armed; null when none is showing, which keeps
    /// TurnOnTrapFx and TurnOffTrapFx from acting twice.
    /// </summary>
    Sims3.SimIFace.VisualEffect mTrapFx;

    public override Type BaseType => typeof(BoobyTrapComponent);

    public bool TrapSet => TrapSetter != 0UL;

    public BoobyTrapComponent()
    {
    }

    public BoobyTrapComponent(GameObject o, BoobyTrapTuning tuning)
      : base(o) => TrapTuning = tuning;

    /// <summary>
    /// Adds interactions by expansion and owner interface: with EP4, SetBoobyTrapFor for IBoobyTrap
    /// and SetBoobyTrap for IBoobyTrapExtended; with EP7 and IFairyBoobyTrap, the fairy version.
    /// </summary>
    public override void OnStartup()
    {
      if (GameUtils.IsInstalled(ProductVersion.EP4))
      {
        if (Owner is IBoobyTrap)
          Owner.AddInteraction(SetBoobyTrapFor.Singleton);
        if (Owner is IBoobyTrapExtended)
          Owner.AddInteraction(SetBoobyTrap.Singleton);
      }
      if (!GameUtils.IsInstalled(ProductVersion.EP7) || !(Owner is IFairyBoobyTrap))
        return;
      Owner.AddInteraction(FairySetBoobyTrap.Singleton);
      // Fairy traps are set in one pass, so the set-trap interactions reading this tuning skip the
      // timed loop.
      TrapTuning.IsLooping = false;
    }

    public override void AddDebugInteractions(
      List<InteractionDefinition> debugInteractions)
    {
      debugInteractions.Add(DEBUG_ForceSetTrap.Singleton);
      debugInteractions.Add(DEBUG_ForceDisableTrap.Singleton);
    }

    public override void OnLoad()
    {
      // Looks the property up by name on the script object; if it is not there, the tuning given
      // at construction is kept.
      PropertyInfo property = mScriptObject.GetType().GetProperty("BoobyTrapTuning");
      if (property == null)
        return;
      TrapTuning = (BoobyTrapTuning) property.GetGetMethod().Invoke(mScriptObject, null);
    }

    /// <summary>
    /// Disposing disarms the trap and removes its effect so no indicator outlives the component.
    /// </summary>
    public override void Dispose() => ForceDisableTrap();

    /// <summary>
    /// Returns false and sets a localized tooltip while the Sim has the Admonished buff; otherwise
    /// leaves the tooltip alone and returns true.
    /// </summary>
    public static bool SharedPrankOrTrapTest(
      Sim sim,
      ref GreyedOutTooltipCallback greyedOutTooltipCallback)
    {
      if (sim.BuffManager.HasElement(BuffNames.Admonished))
      {
        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(sim.IsFemale, "Gameplay/ObjectComponents/BoobyTrap:CannotPrankWhileAdmonished", [sim]));
        return false;
      }
      return true;
    }

    public static bool IsValidToSetTrapForAnotherSimByThisSim(Sim sim)
    {
      // Requires EP4; with EP7 also installed it is limited to children and teens, and without EP7
      // any Sim qualifies.
      return GameUtils.IsInstalled(ProductVersion.EP4) && (!GameUtils.IsInstalled(ProductVersion.EP7) || sim.SimDescription.Child || sim.SimDescription.Teen);
    }

    /// <summary>
    /// Does nothing if an effect is already showing; picks the fairy effect only when the stored
    /// setter resolves to a fairy.
    /// </summary>
    public void TurnOnTrapFx()
    {
      if (mTrapFx != null)
        return;
      IBoobyTrap owner = Owner as IBoobyTrap;
      SimDescription setter = TrapSetter != 0UL ? SimDescription.Find(TrapSetter) : null;
      mTrapFx = setter == null || !setter.IsFairy ? Sims3.SimIFace.VisualEffect.Create("ep4prankobjectindicator") : Sims3.SimIFace.VisualEffect.Create("ep7FairyTrapBroadcast_main");
      // Owners with no trap effect slot get the effect attached to their transformBone at zero
      // offset; otherwise it is parented to the slot.
      if (owner.TrapFxSlot == Slot.None)
      {
        Vector3 trapFxAttachPosition = Vector3.Zero;
        Vector3 trapFxAttachRotation = Vector3.Zero;
        Slots.AttachToBone(mTrapFx.ObjectId, Owner.ObjectId, ResourceUtils.HashString32("transformBone"), false, ref trapFxAttachPosition, ref trapFxAttachRotation, 0f);
      }
      else
        mTrapFx.ParentTo(Owner, owner.TrapFxSlot);
      mTrapFx.Start();
    }

    public void TurnOffTrapFx()
    {
      if (mTrapFx == null)
        return;
      mTrapFx.Stop();
      mTrapFx.Dispose();
      mTrapFx = null;
    }

    /// <summary>
    /// Victim buff: always negative when the setter is a daycare problem child, otherwise positive
    /// only if the victim has any PositivePrankTraits trait. With a null setter only the victim is
    /// buffed.
    /// </summary>
    public void GivePrankBuffs(Sim prankedSim, Sim trapSetter)
    {
      BuffNames negative;
      if (trapSetter != null && Daycare.IsProblemChildStatic(trapSetter.SimDescription.SimDescriptionId))
      {
        negative = BuffNames.PrankedNegative;
      }
      else
      {
        TraitNames[] names = TrapTuning.PositivePrankTraits;
        negative = prankedSim.TraitManager.HasAnyElement(names) ? BuffNames.PrankedPositive : BuffNames.PrankedNegative;
      }
      Origin prankedBuffOrigin = (Owner as IBoobyTrap).PrankedBuffOrigin;
      prankedSim.BuffManager.AddElement(negative, prankedBuffOrigin);
      if (trapSetter == null)
        return;
      trapSetter.BuffManager.AddElement(BuffNames.SuccessfulPrank, prankedBuffOrigin);
      // Rebellious setters also get FightThePower on top of SuccessfulPrank.
      if (!trapSetter.TraitManager.HasElement(TraitNames.Rebellious))
        return;
      trapSetter.BuffManager.AddElement(BuffNames.FightThePower, prankedBuffOrigin);
    }

    /// <summary>
    /// Blocks Sims a fairy setter has already tricked and children or younger at a mailbox;
    /// otherwise the trap must be armed and the victim must not be its own setter.
    /// </summary>
    public bool CanTriggerTrap(SimDescription potentialVictim)
    {
      SimDescription simDescription = TrapSetter != 0UL ? SimDescription.Find(TrapSetter) : null;
      if (simDescription != null && simDescription.IsFairy && potentialVictim.CreatedSim.BuffManager.HasElement(BuffNames.TrickedByAFairy))
        return false;
      if (Owner != null && Owner is Mailbox && potentialVictim != null && potentialVictim.ChildOrBelow)
        return false;
      return TrapSet && potentialVictim.SimDescriptionId != TrapSetter;
    }

    /// <summary>
    /// The setter may no longer exist, in which case trapSetter is null and only the victim buff is
    /// given.
    /// </summary>
    public void OnTrapTriggered(Sim prankedSim)
    {
      SimDescription simDescription = TrapSetter != 0UL ? SimDescription.Find(TrapSetter) : null;
      Sim trapSetter = simDescription != null ? simDescription.CreatedSim : null;
      GivePrankBuffs(prankedSim, trapSetter);
      if (trapSetter != null)
      {
        if (trapSetter.SimDescription.IsFairy && trapSetter.TraitManager.HasElement(TraitNames.Evil))
          trapSetter.BuffManager.AddElement(BuffNames.FiendishlyDelighted, Origin.FromSettingBoobyTrap);
        EventTracker.SendEvent(EventTypeId.kPrankedASim, trapSetter, prankedSim);
        if (trapSetter.SimDescription.IsFairy)
          EventTracker.SendEvent(EventTypeId.kTrickedByFairy, prankedSim);
        // The scream balloon over the victim shows the setter's thumbnail.
        ThoughtBalloonManager.BalloonData bd = new(trapSetter.GetThumbnailKey())
        {
          mPriority = ThoughtBalloonPriority.Medium,
          mCoolDown = ThoughtBalloonCooldown.Medium,
          BalloonType = ThoughtBalloonTypes.kScreamBalloon
        };
        prankedSim.ThoughtBalloonManager.ShowBalloon(bd);
        // The setter only laughs when both Sims are in the same room.
        if (trapSetter.GetRoomId() == prankedSim.GetRoomId())
          trapSetter.PlayReaction(ReactionTypes.LaughAt, prankedSim, ReactionSpeed.Immediate);
      }
      // The trap fires once: the effect is removed and TrapSetter reset whether or not the setter
      // was found.
      TurnOffTrapFx();
      TrapSetter = 0UL;
    }

    /// <summary>
    /// Arms the trap for the Sim at once, with no animation or tests; used by the debug
    /// interaction.
    /// </summary>
    public void ForceSetTrap(Sim sim)
    {
      TrapSetter = sim.SimDescription.SimDescriptionId;
      TurnOnTrapFx();
    }

    public void ForceDisableTrap()
    {
      TrapSetter = 0UL;
      TurnOffTrapFx();
    }

    public bool SetTrapTest(Sim sim, IBoobyTrap trap, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
    {
      // The object's own check runs first so its tooltip can be kept or overwritten by later
      // checks.
      bool flag = trap.CanSetTrap(sim, ref greyedOutTooltipCallback);
      if (TrapSet)
      {
        // If the trap is already set the answer is false; the object's tooltip is replaced with
        // the set-trap tooltip only when the object's own check passed.
        if (flag)
          greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(trap.SetTrapInteractionTooltip);
        return false;
      }
      // Non-short-circuit & makes the Admonished check run even when the object's check failed, so
      // its tooltip can replace the object's.
      return SharedPrankOrTrapTest(sim, ref greyedOutTooltipCallback) & flag;
    }

    public bool SetFairyTrapTest(
      Sim sim,
      IFairyBoobyTrap trap,
      ref GreyedOutTooltipCallback greyedOutTooltipCallback)
    {
      // Same flow as SetTrapTest but asks the object for its fairy-specific permission.
      bool flag = trap.CanSetFairyTrap(sim, ref greyedOutTooltipCallback);
      if (TrapSet)
      {
        if (flag)
          greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(trap.SetTrapInteractionTooltip);
        return false;
      }
      return SharedPrankOrTrapTest(sim, ref greyedOutTooltipCallback) & flag;
    }

    public bool CanSimBeTrapped(Sim sim)
    {
      // Sims with a Service, and anyone younger than a child, are left out of the victim picker.
      return sim.Service == null && sim.SimDescription.ChildOrAbove;
    }

    /// <summary>
    /// Autonomy score for setting traps: 1 by default.
    /// </summary>
    [ScoringFunction]
    public static float SetBoobyTrapScoringFunction(
      Sim Actor,
      InteractionObjectPair interactionObjectPair)
    {
      float num = 1f;
      OccultImaginaryFriend imaginaryFriend;
      // Only applies to imaginary friends that are not yet real; if their liking toward their
      // owner is under kPrankMinLtr, the score is multiplied by kPrankMinLtrAutonomyMultiplier.
      if (OccultImaginaryFriend.TryGetOccultFromSim(Actor, out imaginaryFriend) && !imaginaryFriend.IsReal)
      {
        SimDescription instance = SimDescription.Find(imaginaryFriend.OwnerSimDescriptionId);
        if (instance != null && Actor.GetRelationship(instance, false) is { } relationship && relationship.LTR.Liking < OccultImaginaryFriend.kPrankMinLtr)
          num *= OccultImaginaryFriend.kPrankMinLtrAutonomyMultiplier;
      }
      return num;
    }
  }
}
