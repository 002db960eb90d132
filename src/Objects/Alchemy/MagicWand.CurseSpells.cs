/*
 * Defines the curse and charm spell interactions of the wand: toad transformation, haunting curse,
 * motive charm and motive curse, plus the icon methods of the ice blast definition. Each spell
 * class names its spell type, animation state and effects, drains the caster's MagicFatigue, and
 * applies separate outcomes for success and epic failure. Its nested Definition decides through
 * Test whether the spell shows in the menu, and supplies the menu path, visual type and icons.
 * Toadify adds a transformation buff to the target on success or to the caster on epic failure,
 * waits in a loop until the outfit callback fires, and then swaps the outfit in its effect
 * handlers. Motive charm definitions are built per motive by AddInteractions; each carries a
 * motive and a level, which the running spell reads back by casting InteractionDefinition.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.Gameplay.ActorSystems;
using static Sims3.Gameplay.ActorSystems.BuffTransformation;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Miscellaneous;
using static Sims3.Gameplay.Queries;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Objects.Alchemy
{
    public abstract partial class MagicWand

    {


        /// <summary>
        /// I'm an ice blast
        /// </summary>
        public sealed partial class CastIceBlast : CastSpell
        {
            public partial class Definition : InteractionDefinition<Sim, Sim, CastIceBlast>, IUsableDuringFire, IOverridesVisualType, IHasTraitIcon, IHasMenuPathIcon
            {
                /// <summary>
                /// Builds the key of the spellcasting talent PNG in the group for the EP7 product
                /// version. GetPathIcon below returns the same key, so the menu path and the entry
                /// show one icon.
                /// </summary>
                public Sims3.SimIFace.ResourceKey GetTraitIcon(Sim actor, GameObject target)
                {

                    return SimIFace.ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }
                public Sims3.SimIFace.ResourceKey GetPathIcon(Sim actor, GameObject target)
                {
                    return Sims3.SimIFace.ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }
            }
        }

        /// <summary>
        /// I'm a toad
        /// </summary>
        public sealed class CastToadify : CastSpell
        {
            /// <summary>
            /// Used twice: negated as the MagicFatigue drain, and as the size of the caster's Fun
            /// change, which is +50 on success and -50 on epic failure with the default value.
            /// </summary>
            [Tunable]
            [TunableComment("Amount that this spell drains from motives.  Range: 0-200")]
            private static float kMotiveDrain = 50;
            /// <summary>
            /// Shared parameterless definition instance that stands for this interaction.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new CastToadify.Definition();
            /// <summary>
            /// Stays null unless preparation found a ToadSim transformation instance on the target
            /// or the caster. Both effect handlers check it before they swap the outfit.
            /// </summary>
            private Sims3.Gameplay.ActorSystems.BuffTransformation.BuffTransformationInstance mTransformationBuffInst;
            /// <summary>
            /// Set only by OutfitIsReadyDelegate. IdleUntilOutfitIsReady polls it to end the wait
            /// loop.
            /// </summary>
            private bool mOutfitReady = false;

            protected override SpellType TypeOfSpell
            {
                get { return SpellType.Toadify; }
            }

            /// <summary>
            /// State name in the spell's animation state machine.
            /// </summary>
            protected override string JazzStateName
            {
                get { return "Toadify"; }
            }

            protected override string SuccessVfxName
            {
                get { return "ep7WandSpellToad_main"; }
            }

            protected override string EpicFailVfxName
            {
                get { return "ep7WandSpellToadFail_main"; }
            }

            protected override string HitVfxName
            {
                get { return "ep7BuffSim2ToadCover_main"; }
            }

            /// <summary>
            /// Passes a negative amount for MagicFatigue. With the default value this is -50.
            /// </summary>
            protected override void DrainMotives()
            {
                mWand.DrainMotive(Actor, CommodityKind.MagicFatigue, -kMotiveDrain);
            }

            protected override void OnSpellSuccess()
            {
                // The caster gains Fun for a successful toad curse. OnSpellEpicFailure takes the
                // same amount away.
                Actor.Motives.ChangeValue(CommodityKind.Fun, kMotiveDrain);

                EventTracker.SendEvent(EventTypeId.kCastToadify, Actor, Target);

                // The as cast gives null when the element is not a SpellcastingSkill. The null
                // check then skips the dark-magic credit.
                SpellcastingSkill spellcasting = Actor.SkillManager.GetElement(SkillNames.Spellcasting) as SpellcastingSkill;
                if (spellcasting != null)
                {
                    spellcasting.UsedDarkMagicSpell(Actor, Target);
                }
            }

            protected override void OnSpellEpicFailure()
            {
                Actor.Motives.ChangeValue(CommodityKind.Fun, -kMotiveDrain);
            }

            /// <summary>
            /// Chooses who becomes a toad: the target on success, the caster on epic failure, and
            /// nobody otherwise. If no buff instance was found, it returns true at once with no
            /// wait. Otherwise it blocks until the outfit is ready. It returns false only when the
            /// caster was canceled during that wait, and in that case it calls off the pending
            /// outfit swap.
            /// </summary>
            protected override bool AdditionalInteractionPreparation()
            {
                bool r = true;

                if (mSpellCastingSucceeded)
                {
                    // OutfitIsReadyDelegate is passed as the callback. It only sets mOutfitReady,
                    // which ends the loop below.
                    Target.BuffManager.AddTransformationElement(BuffNames.ToadSim, Origin.FromSpell, OutfitIsReadyDelegate);
                    // The as cast gives null if the buff is missing or is not a transformation
                    // instance. In that case the wait and the later outfit swap are both skipped.
                    mTransformationBuffInst = (Target.BuffManager.GetElement(BuffNames.ToadSim) as BuffTransformationInstance);
                }
                else if (mSpellCastingEpiclyFailed)
                {
                    Actor.BuffManager.AddTransformationElement(BuffNames.ToadSim, Origin.FromSpell, OutfitIsReadyDelegate);
                    mTransformationBuffInst = (Actor.BuffManager.GetElement(BuffNames.ToadSim) as BuffTransformationInstance);
                }

                if (mTransformationBuffInst != null)
                {
                    // Runs IdleUntilOutfitIsReady on each pass until an exit reason appears.
                    // Either StageComplete from the callback or a cancel ends the loop.
                    DoLoop(ExitReason.Default, IdleUntilOutfitIsReady, mCurrentStateMachine);
                    // A Canceled exit reason means the player stopped the interaction while it
                    // waited. The spell then reports failure to prepare.
                    r = (!Actor.HasExitReason(ExitReason.Canceled));

                    if (!r)
                    {
                        mTransformationBuffInst.CancelTransformedOutfitSwap();
                    }

                    // Clears StageComplete, and any cancel, so that the reason used to end the
                    // wait does not also stop the later stages of this interaction.
                    Actor.ClearExitReasons();
                }

                return r;
            }

            /// <summary>
            /// Callback given to AddTransformationElement. It sets the flag and does nothing else.
            /// </summary>
            private void OutfitIsReadyDelegate()
            {
                mOutfitReady = true;
            }

            /// <summary>
            /// Loop body for DoLoop. It adds StageComplete once the outfit is ready. Until then it
            /// does nothing, so the loop keeps idling.
            /// </summary>
            private void IdleUntilOutfitIsReady(StateMachineClient smc, Sims3.Gameplay.Interactions.InteractionInstance.LoopData loopData)
            {
                if (mOutfitReady)
                {
                    Actor.AddExitReason(ExitReason.StageComplete);
                }
            }

            /// <summary>
            /// Swaps the outfit inside the success effect handler, after the base effect, so the
            /// change appears with the effect. The instance already points at whoever received the
            /// buff.
            /// </summary>
            protected override void ShowSuccessVfx(StateMachineClient sender, IEvent evt)
            {
                base.ShowSuccessVfx(sender, evt);

                if (mTransformationBuffInst != null)
                {
                    mTransformationBuffInst.ApplyTransformedOutfitSwap();
                }
            }

            /// <summary>
            /// The same swap in the epic failure handler. Here the instance belongs to the caster,
            /// since preparation gave the buff to the caster.
            /// </summary>
            protected override void ShowEpicFailVfx(StateMachineClient sender, IEvent evt)
            {
                base.ShowEpicFailVfx(sender, evt);

                if (mTransformationBuffInst != null)
                {
                    mTransformationBuffInst.ApplyTransformedOutfitSwap();
                }
            }

            public class Definition : InteractionDefinition<Sim, Sim, CastToadify>, IOverridesVisualType, IHasTraitIcon, IHasMenuPathIcon
            {
                /// <summary>
                /// Puts the spell under a localized "CastCurse" submenu followed by an ellipsis.
                /// The haunting curse uses the same submenu.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { LocalizeString(isFemale, "CastCurse") + Sims3.Gameplay.Utilities.Localization.Ellipsis };
                }

                /// <summary>
                /// Rejects in this order: self-cast, Spellcasting skill below kSpellLevels[6],
                /// failing CommonSpellTests, target already a toad, occult or ghost target,
                /// pregnant target, and a Grim Reaper target. Only the occult or ghost case and the
                /// Grim Reaper case set their own tooltip. The other cases keep whatever tooltip
                /// CommonSpellTests left.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Both locals start null on every call, so each check below creates its lambda
                    // whenever that rejection happens.
                    GreyedOutTooltipCallback immuneToSpell = null;
                    GreyedOutTooltipCallback onlyCastOnSimsGreyedOutTooltipCallback = null;

                    if (a == target) return false;
                    if (a.SkillManager.GetSkillLevel(SkillNames.Spellcasting) < kSpellLevels[6]) return false;

                    if (!CommonSpellTests(a, target, isAutonomous, ref greyedOutTooltipCallback)) return false;

                    // A Sim who already has the ToadSim buff cannot be toadified a second time.
                    if (target.BuffManager.HasElement(BuffNames.ToadSim))
                    {
                        return false;
                    }

                    // OccultManager is null-checked before use. Any occult type, or a ghost, makes
                    // the target immune and shows the "ImmuneToSpell" tooltip.
                    if (((target.OccultManager != null) && target.OccultManager.HasAnyOccultType()) || target.SimDescription.IsGhost)
                    {
                        if (immuneToSpell == null)
                        {
                            immuneToSpell = () => LocalizeString(a.IsFemale, "ImmuneToSpell");
                        }
                        greyedOutTooltipCallback = immuneToSpell;
                        return false;
                    }

                    // Pregnant targets are refused with no tooltip of their own.
                    if ((target.BuffManager != null) && target.BuffManager.HasElement(BuffNames.Pregnant))
                    {
                        return false;
                    }

                    // A Sim serving as the Grim Reaper gets the same "ImmuneToSpell" text as
                    // occult targets.
                    if ((target.Service != null) && (target.Service is GrimReaper))
                    {
                        if (onlyCastOnSimsGreyedOutTooltipCallback == null)
                        {
                            onlyCastOnSimsGreyedOutTooltipCallback = () => LocalizeString(a.IsFemale, "ImmuneToSpell");
                        }
                        greyedOutTooltipCallback = onlyCastOnSimsGreyedOutTooltipCallback;
                        return false;
                    }

                    return true;
                }

                /// <summary>
                /// Shows the entry with the Trait visual type, which goes with the trait icon
                /// below.
                /// </summary>
                public Sims3.Gameplay.Interactions.InteractionVisualTypes GetVisualType
                {
                    get { return Sims3.Gameplay.Interactions.InteractionVisualTypes.Trait; }
                }
                public Sims3.SimIFace.ResourceKey GetTraitIcon(Sim actor, GameObject target)
                {

                    return SimIFace.ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }
                public Sims3.SimIFace.ResourceKey GetPathIcon(Sim actor, GameObject target)
                {
                    return Sims3.SimIFace.ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }
            }
        }

        /// <summary>
        /// I'm a haunting curse
        /// </summary>
        public sealed class CastHauntingCurse : CastSpell
        {
            /// <summary>
            /// Negated as the MagicFatigue drain. With the default value the caster loses 40.
            /// </summary>
            [Tunable]
            [TunableComment("Amount that this spell drains from motives.  Range: 0-200")]
            private static float kMotiveDrain = 40;

            public static readonly InteractionDefinition Singleton = new CastHauntingCurse.Definition();

            protected override SpellType TypeOfSpell
            {
                get { return SpellType.HauntingCurse; }
            }

            protected override string JazzStateName
            {
                get { return "Haunting"; }
            }

            protected override string SuccessVfxName
            {
                get { return "ep7WandSpellHaunting_main"; }
            }

            protected override string EpicFailVfxName
            {
                get { return "ep7WandSpellHauntingFail_main"; }
            }

            protected override string HitVfxName
            {
                get { return "ep7WandSpellHauntingHit_main"; }
            }

            protected override void DrainMotives()
            {
                mWand.DrainMotive(Actor, CommodityKind.MagicFatigue, -kMotiveDrain);
            }

            protected override void OnSpellSuccess()
            {
                // Success only adds the Haunted buff to the target. The caster's own motives are
                // changed only by DrainMotives.
                Target.BuffManager.AddElement(BuffNames.Haunted, Origin.FromSpell);

                EventTracker.SendEvent(EventTypeId.kCastHauntingCurse, Actor, Target);

                SpellcastingSkill spellcasting = Actor.SkillManager.GetElement(SkillNames.Spellcasting) as SpellcastingSkill;
                if (spellcasting != null)
                {
                    spellcasting.UsedDarkMagicSpell(Actor, Target);
                }
            }

            /// <summary>
            /// Epic failure is lethal to the caster. It kills the caster with the HauntingCurse
            /// death type, creates a haunted magic gnome on the caster's home lot, and then sends
            /// the died-from-casting event.
            /// </summary>
            protected override void OnSpellEpicFailure()
            {
                Actor.Kill(SimDescription.DeathType.HauntingCurse);

                Lot lot = Actor.LotHome;
                RandomObjectPlacementParams placement = new RandomObjectPlacementParams(true, true);

                GlobalFunctions.CreateObjectOnLot("magicGnomeHaunted", ProductVersion.EP7, null, lot, placement, true);

                EventTracker.SendEvent(EventTypeId.kDiedFromCastingSpell, Actor);
            }

            /// <summary>
            /// Returns false for a pregnant caster and true otherwise. Because the epic failure
            /// path above kills the caster, this keeps that outcome away from pregnant Sims.
            /// </summary>
            protected override bool EpicFailureAllowed()
            {
                SimDescription simDesc = Actor.SimDescription;
                if (simDesc.IsPregnant)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

            public class Definition : InteractionDefinition<Sim, Sim, CastHauntingCurse>, IOverridesVisualType, IHasTraitIcon, IHasMenuPathIcon
            {
                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { LocalizeString(isFemale, "CastCurse") + Sims3.Gameplay.Utilities.Localization.Ellipsis };
                }

                /// <summary>
                /// Needs a different Sim as the target and Spellcasting skill at least
                /// kSpellLevels[7], then defers to CommonSpellTests. Unlike Toadify it has no
                /// occult, ghost, pregnancy or Grim Reaper checks.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a == target) return false;
                    if (a.SkillManager.GetSkillLevel(SkillNames.Spellcasting) < kSpellLevels[7]) return false;
                    return (CommonSpellTests(a, target, isAutonomous, ref greyedOutTooltipCallback));
                }

                public Sims3.Gameplay.Interactions.InteractionVisualTypes GetVisualType
                {
                    get { return Sims3.Gameplay.Interactions.InteractionVisualTypes.Trait; }
                }
                public Sims3.SimIFace.ResourceKey GetTraitIcon(Sim actor, GameObject target)
                {

                    return SimIFace.ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }
                public Sims3.SimIFace.ResourceKey GetPathIcon(Sim actor, GameObject target)
                {
                    return Sims3.SimIFace.ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }
            }
        }

        /// <summary>
        /// I'm a motive charm
        /// </summary>
        public sealed class CastMotiveCharm : CastSpell
        {
            /// <summary>
            /// Negated as the MagicFatigue drain. With the default value each charm costs 15.
            /// </summary>
            [Tunable]
            [TunableComment("Amount that this spell drains from motives.  Range: 0-200")]
            private static float kMotiveDrain = 15;

            public static readonly InteractionDefinition Singleton = new CastMotiveCharm.Definition();

            protected override SpellType TypeOfSpell
            {
                get { return SpellType.MotiveCharm; }
            }

            protected override string JazzStateName
            {
                get { return "Motive Charm"; } 
            }

            /// <summary>
            /// Test does not reject self-casts for the charm, so the success effect has a self
            /// variant, chosen when Actor equals Target.
            /// </summary>
            protected override string SuccessVfxName
            {
                get
                {
                    if (Actor == Target)
                    {
                        return "ep7WandMotiveSelf_main";
                    }
                    else
                    {
                        return "ep7WandMotive_main";
                    }
                }
            }

            protected override string EpicFailVfxName
            {
                get { return "ep7WandMotiveCriticalFail_main"; }
            }

            protected override string HitVfxName
            {
                get { return "ep7WandMotiveHit_main"; }
            }

            /// <summary>
            /// Read from the definition that started the spell. Per-motive definitions store their
            /// unlock level here. The Singleton's parameterless constructor leaves it at 0.
            /// </summary>
            protected override int SpellLevel
            {
                get { return ((MagicWand.CastMotiveCharm.Definition)InteractionDefinition).mSpellLevel; }
            }

            protected override void DrainMotives()
            {
                mWand.DrainMotive(Actor, CommodityKind.MagicFatigue, -kMotiveDrain);
            }

            protected override void OnSpellSuccess()
            {
                // Success fills the chosen motive of the target to its maximum.
                Target.Motives.SetMax(((MagicWand.CastMotiveCharm.Definition)InteractionDefinition).mMotiveAffected);

                EventTracker.SendEvent(EventTypeId.kCastCharm, Actor, Target);

                SpellcastingSkill spellcasting = Actor.SkillManager.GetElement(SkillNames.Spellcasting) as SpellcastingSkill;
                if (spellcasting != null)
                {
                    // Charms earn light-magic credit, while the curses in this file earn
                    // dark-magic credit.
                    spellcasting.UsedLightMagicSpell(Actor, Target);
                }
            }

            /// <summary>
            /// A failed charm hurts the target, not the caster. Hunger is set to kMotiveCurseLevel
            /// and the hunger distress animation plays. Energy is set to -100, the target is made
            /// exhausted and a pass-out is queued. Any other motive is set to -100.
            /// </summary>
            protected override void OnSpellEpicFailure()
            {
                CommodityKind motive = ((MagicWand.CastMotiveCharm.Definition)InteractionDefinition).mMotiveAffected;
                if (motive == CommodityKind.Hunger)
                {
                    Target.Motives.SetValue(((MagicWand.CastMotiveCharm.Definition)InteractionDefinition).mMotiveAffected, kMotiveCurseLevel);
                    Target.PlaySoloAnimation("a_motDistress_hunger_x", true);
                }
                else if (motive == CommodityKind.Energy)
                {
                    Target.Motives.SetValue(((MagicWand.CastMotiveCharm.Definition)InteractionDefinition).mMotiveAffected, -100);
                    Target.Motives.SetExhausted();
                    // Creates a PassOut with the target as both its actor and its target, at this
                    // interaction's priority and autonomy. IgnoreExhaustedBuff is set to true
                    // before it is pushed as a continuation on the target's queue.
                    BuffExhausted.PassOut passOut = (Sims3.Gameplay.ActorSystems.BuffExhausted.PassOut.Singleton.CreateInstance(Target, Target, GetPriority(), base.Autonomous, false) as BuffExhausted.PassOut);
                    passOut.IgnoreExhaustedBuff = true;
                    Target.InteractionQueue.PushAsContinuation(passOut, true);
                }
                else
                {
                    Target.Motives.SetValue(((MagicWand.CastMotiveCharm.Definition)InteractionDefinition).mMotiveAffected, -100);
                }
            }

            public class Definition : InteractionDefinition<Sim, Sim, CastMotiveCharm>, IOverridesVisualType, IHasTraitIcon, IHasMenuPathIcon
            {
                /// <summary>
                /// The motive this entry acts on, and the skill level that unlocked it. Both are
                /// read back by the spell through a cast of InteractionDefinition.
                /// </summary>
                public CommodityKind mMotiveAffected;
                public int mSpellLevel;

                public Definition()
                {
                }

                /// <summary>
                /// Used by AddInteractions to make one menu entry per motive.
                /// </summary>
                public Definition(CommodityKind motive, int level)
                {
                    this.mMotiveAffected = motive;
                    this.mSpellLevel = level;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { LocalizeString(isFemale, "CastCharm") + Sims3.Gameplay.Utilities.Localization.Ellipsis };
                }

                /// <summary>
                /// The name key is the enum name plus "Charm", so Bladder gives "BladderCharm". It
                /// uses the actor's gender for localization.
                /// </summary>
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, this.mMotiveAffected.ToString() + "Charm", new object[0]);
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return CommonSpellTests(a, target, isAutonomous, ref greyedOutTooltipCallback);
                }

                /// <summary>
                /// Adds one entry for each motive the caster's skill has unlocked. The index of
                /// kMotiveCharmUnlockLevels sets the motive: 1 hunger, 0 bladder, 2 energy, 5
                /// social, 3 hygiene, 4 fun. Entries are added in that order. Each entry stores its
                /// unlock level as its spell level. A caster whose skill is below every threshold
                /// gets no charm entries.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
                {
                    int spellcastingSkill = actor.SkillManager.GetSkillLevel(SkillNames.Spellcasting);

                    if (spellcastingSkill >= kMotiveCharmUnlockLevels[1])
                    {
                        // Vampire targets are offered VampireThirst in place of Hunger, at the
                        // same unlock level.
                        if (((SimDescription)target.SimDescription).IsVampire)
                        {
                            results.Add(new InteractionObjectPair(new Definition(CommodityKind.VampireThirst, kMotiveCharmUnlockLevels[1]), target));
                        }
                        else
                        {
                            results.Add(new InteractionObjectPair(new Definition(CommodityKind.Hunger, kMotiveCharmUnlockLevels[1]), target));
                        }
                    }

                    if (spellcastingSkill >= kMotiveCharmUnlockLevels[0])
                    {
                        results.Add(new InteractionObjectPair(new Definition(CommodityKind.Bladder, kMotiveCharmUnlockLevels[0]), target));
                    }
                    if (spellcastingSkill >= kMotiveCharmUnlockLevels[2])
                    {
                        results.Add(new InteractionObjectPair(new Definition(CommodityKind.Energy, kMotiveCharmUnlockLevels[2]), target));
                    }
                    if (spellcastingSkill >= kMotiveCharmUnlockLevels[5])
                    {
                        results.Add(new InteractionObjectPair(new Definition(CommodityKind.Social, kMotiveCharmUnlockLevels[5]), target));
                    }
                    if (spellcastingSkill >= kMotiveCharmUnlockLevels[3])
                    {
                        results.Add(new InteractionObjectPair(new Definition(CommodityKind.Hygiene, kMotiveCharmUnlockLevels[3]), target));
                    }
                    if (spellcastingSkill >= kMotiveCharmUnlockLevels[4])
                    {
                        results.Add(new InteractionObjectPair(new Definition(CommodityKind.Fun, kMotiveCharmUnlockLevels[4]), target));
                    }
                }

                public Sims3.Gameplay.Interactions.InteractionVisualTypes GetVisualType
                {
                    get { return Sims3.Gameplay.Interactions.InteractionVisualTypes.Trait; }
                }
                public Sims3.SimIFace.ResourceKey GetTraitIcon(Sim actor, GameObject target)
                {

                    return SimIFace.ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }
                public Sims3.SimIFace.ResourceKey GetPathIcon(Sim actor, GameObject target)
                {
                    return Sims3.SimIFace.ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }
            }
        }

        /// <summary>
        /// I'm a motive curse
        /// </summary>
        public sealed partial class CastMotiveCurse : CastSpell
        {
            /// <summary>
            /// Negated as the MagicFatigue drain. With the default value each curse costs 15.
            /// </summary>
            [Tunable]
            [TunableComment("Amount that this spell drains from motives.  Range: 0-200")]
            private static float kMotiveDrain = 15;

            public static readonly InteractionDefinition Singleton = new CastMotiveCurse.Definition();

            protected override SpellType TypeOfSpell
            {
                get { return SpellType.MotiveCurse; }
            }

            protected override string JazzStateName
            {
                get { return "Motive Curse"; } 
            }

            protected override string SuccessVfxName
            {
                get { return "ep7WandMotiveNeg_main"; }
            }

            protected override string EpicFailVfxName
            {
                get { return "ep7WandMotiveNegCriticalFail_main"; }
            }

            protected override string HitVfxName
            {
                get { return "ep7WandMotiveNegHit_main"; }
            }

            protected override int SpellLevel
            {
                // Taken from the per-motive definition in the same way as the charm's spell level.
                get { return ((MagicWand.CastMotiveCurse.Definition)InteractionDefinition).mSpellLevel; }
            }

            protected override void DrainMotives()
            {
                mWand.DrainMotive(Actor, CommodityKind.MagicFatigue, -kMotiveDrain);
            }

            /// <summary>
            /// Success drops the chosen motive of the target. Hunger goes to kMotiveCurseLevel with
            /// the distress animation. Energy goes to -100, the target is made exhausted and passes
            /// out. Other motives go to -100. Dark-magic credit then follows. Unlike the other
            /// spells here, no EventTracker event is sent.
            /// </summary>
            protected override void OnSpellSuccess()
            {
                CommodityKind motive = ((MagicWand.CastMotiveCurse.Definition)InteractionDefinition).mMotiveAffected;
                if (motive == CommodityKind.Hunger)
                {
                    Target.Motives.SetValue(((MagicWand.CastMotiveCurse.Definition)InteractionDefinition).mMotiveAffected, kMotiveCurseLevel);
                    Target.PlaySoloAnimation("a_motDistress_hunger_x", true);
                }
                else if (motive == CommodityKind.Energy)
                {
                    Target.Motives.SetValue(((MagicWand.CastMotiveCurse.Definition)InteractionDefinition).mMotiveAffected, -100);
                    Target.Motives.SetExhausted();
                    // The pass-out is built with the target on both sides and ignores the
                    // exhausted buff, as in the charm's failure path.
                    BuffExhausted.PassOut passOut = (Sims3.Gameplay.ActorSystems.BuffExhausted.PassOut.Singleton.CreateInstance(Target, Target, GetPriority(), base.Autonomous, false) as BuffExhausted.PassOut);
                    passOut.IgnoreExhaustedBuff = true;
                    Target.InteractionQueue.PushAsContinuation(passOut, true);
                }
                else
                {
                    Target.Motives.SetValue(((MagicWand.CastMotiveCurse.Definition)InteractionDefinition).mMotiveAffected, -100);
                }

                SpellcastingSkill spellcasting = Actor.SkillManager.GetElement(SkillNames.Spellcasting) as SpellcastingSkill;
                if (spellcasting != null)
                {
                    spellcasting.UsedDarkMagicSpell(Actor, Target);
                }
            }

            /// <summary>
            /// Epic failure turns the same motive drop back on the caster, including the caster's
            /// own pass-out for Energy. No skill credit is given.
            /// </summary>
            protected override void OnSpellEpicFailure()
            {
                CommodityKind motive = ((MagicWand.CastMotiveCurse.Definition)InteractionDefinition).mMotiveAffected;
                if (motive == CommodityKind.Hunger)
                {
                    Actor.Motives.SetValue(((MagicWand.CastMotiveCurse.Definition)InteractionDefinition).mMotiveAffected, kMotiveCurseLevel);
                    Actor.PlaySoloAnimation("a_motDistress_hunger_x", true);
                }
                else if (motive == CommodityKind.Energy)
                {
                    Actor.Motives.SetValue(((MagicWand.CastMotiveCurse.Definition)InteractionDefinition).mMotiveAffected, -100);
                    Actor.Motives.SetExhausted();
                    // The caster is both the actor and the target of this pass-out, and it is
                    // queued on the caster's interaction queue.
                    BuffExhausted.PassOut passOut = (Sims3.Gameplay.ActorSystems.BuffExhausted.PassOut.Singleton.CreateInstance(Actor, Actor, GetPriority(), base.Autonomous, false) as BuffExhausted.PassOut);
                    passOut.IgnoreExhaustedBuff = true;
                    Actor.InteractionQueue.PushAsContinuation(passOut, true);
                }
                else
                {
                    Actor.Motives.SetValue(((MagicWand.CastMotiveCurse.Definition)InteractionDefinition).mMotiveAffected, -100);
                }
            }

            public partial class Definition : InteractionDefinition<Sim, Sim, CastMotiveCurse>, IOverridesVisualType, IHasTraitIcon, IHasMenuPathIcon
            {
                /// <summary>
                /// Read by SpellLevel and by both outcome hooks through a cast of
                /// InteractionDefinition. The parameterless constructor leaves both fields at their
                /// default values.
                /// </summary>
                public CommodityKind mMotiveAffected;
                public int mSpellLevel;

                public Definition()
                {
                }
            }
        }
    }
}
