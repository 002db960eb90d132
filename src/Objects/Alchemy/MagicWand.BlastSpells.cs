/*
 * Defines five wand spell interactions, each a nested CastSpell subclass. Four are Sim-to-Sim: a
 * love charm, a sunlight charm, a pestilence curse and a fire blast. The fifth, the ice blast,
 * shares their pattern. Each has a Definition whose Test gates the menu entry on a spellcasting
 * skill threshold from MagicWand.kSpellLevels and its own target checks, then defers to
 * CastSpell.CommonSpellTests. The overrides feed the base CastSpell flow with a spell type,
 * animation state name and effect names, plus hooks for motive drain, success and epic failure.
 * The fire and ice blasts also act inside the effect callbacks. The fire blast keeps an
 * outfit-switch helper and a catch-on-fire roll across its preparation and effect steps.
 */
using System;
using Sims3;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.UI;

namespace Sims3.Gameplay.Objects.Alchemy
{
    public abstract partial class MagicWand : GameObject, 
        ICarryableUseGenericSwipe, INonPurgeableFromNPCInventory 
    {
        public sealed partial class CastLoveCharm : CastSpell
        {
            /// <summary>
            /// Shared definition instance that registers this interaction; every menu entry for the
            /// love charm is built from it.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Builds the menu entry, shown under the charm submenu with the spellcasting trait
            /// icon.
            /// </summary>
            public class Definition : InteractionDefinition<Sim, Sim, CastLoveCharm>, IOverridesVisualType, 
                                      IHasTraitIcon, IHasMenuPathIcon
            {
                /// <summary>
                /// Returns a one-level menu path, so the spell appears under a localized "Cast
                /// Charm..." submenu rather than at the top level.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    return new string[1]
                    {
                        MagicWand.LocalizeString(isFemale, "CastCharm")+Localization.Ellipsis
                    };
                }

                /// <summary>
                /// Fails silently, with no tooltip, when the caster's spellcasting level is below
                /// the level stored at index 1 of kSpellLevels. Otherwise the shared spell checks
                /// decide and may set the greyed-out tooltip.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback 
                                                                                        greyedOutTooltipCallback)
                {
                    if (a.SkillManager.GetSkillLevel(SkillNames.Spellcasting) < MagicWand.kSpellLevels[1])
                    {
                        return false;
                    }
                    return MagicWand.CastSpell.CommonSpellTests(a, target, isAutonomous, ref greyedOutTooltipCallback);
                }

                /// <summary>
                /// Makes the menu show this interaction with the trait visual style instead of the
                /// default one.
                /// </summary>
                public InteractionVisualTypes GetVisualType
                {
                    get
                    {
                        return InteractionVisualTypes.Trait;
                    }
                }

                /// <summary>
                /// Both icon methods return the same PNG key from the EP7 resource group, so the
                /// trait icon and the menu path icon match.
                /// </summary>
                public ResourceKey GetTraitIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(
                        ProductVersion.EP7));
                }

                public ResourceKey GetPathIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(
                        ProductVersion.EP7));
                }
            }

            /// <summary>
            /// Tunable that is kept within 0-200. This class declares no DrainMotives override of
            /// its own to read it.
            /// </summary>
            [Tunable, TunableComment("Amount that this spell drains from motives.  Range: 0-200")]
            private static float kMotiveDrain = 10.0f;

            /// <summary>
            /// Applies the charm: the target gains ImminentRomance. Both the generic charm event
            /// and the love-charm event are sent so listeners for either fire, and the cast counts
            /// as light magic when the caster has a SpellcastingSkill instance.
            /// </summary>
            protected override void OnSpellSuccess()
            {
                Target.BuffManager.AddElement(BuffNames.ImminentRomance, Origin.FromSpell);
                EventTracker.SendEvent(EventTypeId.kCastCharm, Actor, Target);
                EventTracker.SendEvent(EventTypeId.kCastLoveCharm, Actor, Target);

                // The skill lookup is cast with "as", so a missing or differently typed skill
                // element yields null and the light-magic credit is skipped rather than throwing.
                SpellcastingSkill spellCasting = Actor.SkillManager.GetElement(SkillNames.Spellcasting) as 
                                                                                    SpellcastingSkill;
                if (spellCasting != null)
                {
                    spellCasting.UsedLightMagicSpell(Actor, Target);
                }
            }

            /// <summary>
            /// On an epic failure the charm backfires onto the target with ImminentNemesis. The
            /// caster receives no buff here.
            /// </summary>
            protected override void OnSpellEpicFailure()
            {
                Target.BuffManager.AddElement(BuffNames.ImminentNemesis, Origin.FromSpell);
            }
        }

        /// <summary>
        /// Sunlight charm: warms and cures the target. Its Test does not reject the caster as
        /// target, so it can be self-cast.
        /// </summary>
        public sealed class CastSunlightCharm : CastSpell
        {
            /// <summary>
            /// Shared definition instance that registers the sunlight charm interaction.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Menu definition for the sunlight charm, placed under the same charm submenu as the
            /// love charm.
            /// </summary>
            public class Definition : InteractionDefinition<Sim, Sim, CastSunlightCharm>, IOverridesVisualType, 
                                      IHasTraitIcon, IHasMenuPathIcon
            {
                /// <summary>
                /// Same "Cast Charm..." submenu path as the love charm, so both charms are grouped
                /// together in the pie menu.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    return new string[1]
                    {
                        MagicWand.LocalizeString(isFemale, "CastCharm")+Localization.Ellipsis
                    };
                }

                /// <summary>
                /// Requires the skill level at index 2 of kSpellLevels; below it the option is
                /// hidden without a tooltip.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback 
                                                                                        greyedOutTooltipCallback)
                {
                    if (a.SkillManager.GetSkillLevel(SkillNames.Spellcasting) < MagicWand.kSpellLevels[2])
                    {
                        return false;
                    }
                    return MagicWand.CastSpell.CommonSpellTests(a, target, isAutonomous, ref greyedOutTooltipCallback);
                }

                /// <summary>
                /// Trait visual style for the menu entry, matching the other spells in this file.
                /// </summary>
                public InteractionVisualTypes GetVisualType
                {
                    get
                    {
                        return InteractionVisualTypes.Trait;
                    }
                }

                /// <summary>
                /// Same EP7 spellcasting talent icon as every other spell here.
                /// </summary>
                public ResourceKey GetTraitIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(
                        ProductVersion.EP7));
                }

                /// <summary>
                /// Path icon identical to the trait icon.
                /// </summary>
                public ResourceKey GetPathIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(
                        ProductVersion.EP7));
                }
            }

            /// <summary>
            /// Identifies the spell to the base class as SunlightCharm.
            /// </summary>
            protected override SpellType TypeOfSpell
            {
                get
                {
                    return SpellType.SunlightCharm;
                }
            }

            /// <summary>
            /// Name of the animation state the base class uses for this spell.
            /// </summary>
            protected override string JazzStateName
            {
                get
                {
                    return "Sunlight";
                }
            }

            /// <summary>
            /// Chooses between two success effects: the self variant when the caster targets
            /// themself, otherwise the variant aimed at another Sim.
            /// </summary>
            protected override string SuccessVfxName
            {
                get
                {
                    if (Actor == Target)
                    {
                        return "ep7WandSpellSunSelf_main";
                    }
                    return "ep7WandSpellSun_main";
                }
            }

            protected override string EpicFailVfxName
            {
                get
                {
                    return "ep7WandSpellSunFail_main";
                }
            }

            protected override string HitVfxName
            {
                get
                {
                    return "ep7WandSpellSunHit_main";
                }
            }

            [Tunable, TunableComment("Amount that this spell drains from motives.  Range: 0-200")]
            internal static float kMotiveDrain = 20.0f;

            /// <summary>
            /// Passes the tunable negated to the wand's drain on MagicFatigue, so the default 20 is
            /// sent as -20.
            /// </summary>
            protected override void DrainMotives()
            {
                mWand.DrainMotive(Actor, CommodityKind.MagicFatigue, -kMotiveDrain);
            }

            /// <summary>
            /// Cures cold and grants warmth. The healer event is checked first, so it reflects the
            /// target's buffs before the cure, and it fires only if the target had any of
            /// kCurableBuffs.
            /// </summary>
            protected override void OnSpellSuccess()
            {
                if (Target.BuffManager.HasAnyElement(kCurableBuffs))
                {
                    EventTracker.SendEvent(EventTypeId.kMysticHealer, Actor, Target);
                }
                // BathedInSunlight is added, then FrozenSolid and SoCold are removed, undoing the
                // ice blast's effects.
                Target.BuffManager.AddElement(BuffNames.BathedInSunlight, Origin.FromSpell);
                Target.BuffManager.RemoveElement(BuffNames.FrozenSolid);
                Target.BuffManager.RemoveElement(BuffNames.SoCold);

                // Both the generic charm event and the sunlight-specific event are sent, like the
                // love charm does.
                EventTracker.SendEvent(EventTypeId.kCastCharm, Actor, Target);
                EventTracker.SendEvent(EventTypeId.kCastSunlightCharm, Actor, Target);

                // Counts as light magic for the caster's skill when a SpellcastingSkill is
                // present.
                SpellcastingSkill spellCasting = Actor.SkillManager.GetElement(SkillNames.Spellcasting) as 
                                                                                    SpellcastingSkill;
                if (spellCasting != null)
                {
                    spellCasting.UsedLightMagicSpell(Actor, Target);
                }
            }

            /// <summary>
            /// An epic failure dazes the caster rather than affecting the target.
            /// </summary>
            protected override void OnSpellEpicFailure()
            {
                Actor.BuffManager.AddElement(BuffNames.Dazed, Origin.FromSpell);
            }
        }

        /// <summary>
        /// Pestilence curse: makes another Sim sick and transfers fun from target to caster. Its
        /// Test forbids self-targeting.
        /// </summary>
        public sealed class CastPestilenceCurse : CastSpell
        {
            /// <summary>
            /// Shared definition instance that registers the pestilence curse interaction.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Menu definition for the curse, listed under a separate curse submenu.
            /// </summary>
            public class Definition : InteractionDefinition<Sim, Sim, CastPestilenceCurse>, IOverridesVisualType, 
                                       IHasTraitIcon, IHasMenuPathIcon
            {
                /// <summary>
                /// Curses go under a "Cast Curse..." submenu, apart from the charm submenu.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    return new string[1]
                    {
                        MagicWand.LocalizeString(isFemale, "CastCurse")+Localization.Ellipsis
                    };
                }

                /// <summary>
                /// Hidden for self-casts, below the skill level at index 3 of kSpellLevels, or when
                /// the target already has SickAndTired, so the curse cannot be stacked. Only then
                /// are the shared tests run.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback 
                                                                                        greyedOutTooltipCallback)
                {
                    if (a == target)
                    {
                        return false;
                    }
                    if (a.SkillManager.GetSkillLevel(SkillNames.Spellcasting) < MagicWand.kSpellLevels[3])
                    {
                        return false;
                    }
                    if (target.BuffManager.HasElement(BuffNames.SickAndTired))
                    {
                        return false;
                    }
                    return MagicWand.CastSpell.CommonSpellTests(a, target, isAutonomous, ref greyedOutTooltipCallback);
                }

                /// <summary>
                /// Trait visual style for the curse's menu entry.
                /// </summary>
                public InteractionVisualTypes GetVisualType
                {
                    get
                    {
                        return InteractionVisualTypes.Trait;
                    }
                }

                /// <summary>
                /// Same EP7 talent icon as the other spells.
                /// </summary>
                public ResourceKey GetTraitIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(
                        ProductVersion.EP7));
                }

                /// <summary>
                /// Path icon matches the trait icon.
                /// </summary>
                public ResourceKey GetPathIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(
                        ProductVersion.EP7));
                }
            }

            /// <summary>
            /// Identifies the spell as PestilenceCurse to the base class.
            /// </summary>
            protected override SpellType TypeOfSpell
            {
                get
                {
                    return SpellType.PestilenceCurse;
                }
            }

            /// <summary>
            /// Animation state name used for this curse.
            /// </summary>
            protected override string JazzStateName
            {
                get
                {
                    return "Pestilence";
                }
            }

            /// <summary>
            /// Effect played when the curse succeeds.
            /// </summary>
            protected override string SuccessVfxName
            {
                get
                {
                    return "ep7WandSpellPestilence_main";
                }
            }

            /// <summary>
            /// Effect played on an epic failure.
            /// </summary>
            protected override string EpicFailVfxName
            {
                get
                {
                    return "ep7WandSpellPestilenceFail_main";
                }
            }

            /// <summary>
            /// Effect played where the curse hits its target.
            /// </summary>
            protected override string HitVfxName
            {
                get
                {
                    return "ep7WandSpellPestilenceHit_main";
                }
            }

            /// <summary>
            /// Tunable; the same value is used both for the fatigue drain and for the fun transfer
            /// on success.
            /// </summary>
            [Tunable, TunableComment("Amount that this spell drains from motives.  Range: 0-200")]
            private static float kMotiveDrain = 30.0f;

            /// <summary>
            /// Sends the default 30 as -30 to the wand's MagicFatigue drain.
            /// </summary>
            protected override void DrainMotives()
            {
                mWand.DrainMotive(Actor, CommodityKind.MagicFatigue, -kMotiveDrain);
            }

            /// <summary>
            /// Applies SickAndTired to the target, then moves fun between the pair. With the
            /// default 30 the caster gains 30 fun and the target loses 30.
            /// </summary>
            protected override void OnSpellSuccess()
            {
                Target.BuffManager.AddElement(BuffNames.SickAndTired, Origin.FromSpell);
                Actor.Motives.ChangeValue(CommodityKind.Fun, kMotiveDrain);
                Target.Motives.ChangeValue(CommodityKind.Fun, -kMotiveDrain);

                // Only the curse-specific event is sent; the charm events are not.
                EventTracker.SendEvent(EventTypeId.kCastPestilenceCurse, Actor, Target);

                // Counts as dark magic for the caster's skill, unlike the two charms, which count
                // as light magic.
                SpellcastingSkill spellCasting = Actor.SkillManager.GetElement(SkillNames.Spellcasting) as 
                                                                                    SpellcastingSkill;
                if (spellCasting != null)
                {
                    spellCasting.UsedDarkMagicSpell(Actor, Target);
                }
            }

            /// <summary>
            /// An epic failure turns the curse on the caster, who gets SickAndTired.
            /// </summary>
            protected override void OnSpellEpicFailure()
            {
                Actor.BuffManager.AddElement(BuffNames.SickAndTired, Origin.FromSpell);
            }
        }

        /// <summary>
        /// Fire blast: singes the target, or on a successful roll sets them on fire and later
        /// queues a self-extinguish. It also implements IOutfitChangeInteraction so it can hold an
        /// outfit switch.
        /// </summary>
        public sealed class CastFireBlast : CastSpell, IOutfitChangeInteraction
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// Outfit switch to the singed outfit. It is prepared before the animation and either
            /// kept or aborted once the success effect runs.
            /// </summary>
            private Sim.SwitchOutfitHelper mSwitchOutfitHelper;
            /// <summary>
            /// Result of the catch-on-fire roll. It is rolled only when the cast succeeded, and it
            /// decides between the on-fire branch and the singed branch.
            /// </summary>
            private bool mDoesTargetSimCatchOnFire;

            /// <summary>
            /// Replacing the helper disposes the previous one first. Assigning the same instance
            /// again is a no-op, so a helper is never disposed while still stored.
            /// </summary>
            public Sim.SwitchOutfitHelper SwitchOutfitHelper
            {
                set
                {
                    if (mSwitchOutfitHelper == value)
                    {
                        return;
                    }
                    if (mSwitchOutfitHelper != null)
                    {
                        mSwitchOutfitHelper.Dispose();
                    }
                    mSwitchOutfitHelper = value;
                }

                get
                {
                    return mSwitchOutfitHelper;
                }
            }

            /// <summary>
            /// Menu definition for the fire blast under the general spell submenu.
            /// </summary>
            public class Definition : InteractionDefinition<Sim, Sim, CastFireBlast>, IOverridesVisualType, 
                                       IHasTraitIcon, IHasMenuPathIcon
            {
                /// <summary>
                /// Blasts go under a "Cast Spell..." submenu, separate from charms and curses.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    return new string[1]
                    {
                        MagicWand.LocalizeString(isFemale, "CastSpell")+Localization.Ellipsis
                    };
                }

                /// <summary>
                /// Hidden for self-casts, below the skill level at index 4 of kSpellLevels, or when
                /// the target is already Singed or SingedElectricity. A pregnant target is also
                /// refused, but with a localized tooltip explaining why, unlike the silent checks.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback 
                                                                                        greyedOutTooltipCallback)
                {
                    if (a==target)
                    {
                        return false;
                    }
                    if (a.SkillManager.GetSkillLevel(SkillNames.Spellcasting) < MagicWand.kSpellLevels[4])
                    {
                        return false;
                    }
                    if (target.BuffManager.HasAnyElement(BuffNames.Singed,BuffNames.SingedElectricity))
                    {
                        return false;
                    }
                    if (target.SimDescription.IsPregnant)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(
                            Localization.LocalizeString(target.IsFemale, "Gameplay/Actors/Sim:PregnantFailure", 
                            new object[0]));
                        return false;
                    }
                    return MagicWand.CastSpell.CommonSpellTests(a, target, isAutonomous, ref greyedOutTooltipCallback);
                }

                /// <summary>
                /// Trait visual style for the fire blast's menu entry.
                /// </summary>
                public InteractionVisualTypes GetVisualType
                {
                    get
                    {
                        return InteractionVisualTypes.Trait;
                    }
                }

                /// <summary>
                /// Same EP7 talent icon as the other spells.
                /// </summary>
                public ResourceKey GetTraitIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(
                        ProductVersion.EP7));
                }

                /// <summary>
                /// Path icon matches the trait icon.
                /// </summary>
                public ResourceKey GetPathIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(
                        ProductVersion.EP7));
                }
            }

            /// <summary>
            /// Tunable used for both the fatigue drain and the fun the caster gains on success.
            /// </summary>
            [Tunable, TunableComment("Amount that this spell drains from motives.  Range: 0-200")]
            internal static float kMotiveDrain = 20.0f;

            /// <summary>
            /// Percent chance in the 0-100 range; with the default 10, about one successful blast
            /// in ten sets the target on fire instead of singeing them.
            /// </summary>
            [Tunable, TunableComment("Chance of the target catching On Fire when the spell succeeds, 0-100")]
            private static float kCatchOnFireChance = 10.0f;

            /// <summary>
            /// Game minutes between the target catching fire and the alarm that makes them try to
            /// put themself out.
            /// </summary>
            [Tunable, TunableComment("Delay time for the sim to do put self out interaction")]
            private static float kPutSelfOutDelay = 10.0f;

            /// <summary>
            /// Identifies the spell as FireBlast to the base class.
            /// </summary>
            protected override SpellType TypeOfSpell
            {
                get
                {
                    return SpellType.FireBlast;
                }
            }

            /// <summary>
            /// Shares the "Blast" animation state with the ice blast.
            /// </summary>
            protected override string JazzStateName
            {
                get
                {
                    return "Blast";
                }
            }

            /// <summary>
            /// Effect played when the blast succeeds.
            /// </summary>
            protected override string SuccessVfxName
            {
                get
                {
                    return "ep7WandSpellFire_main";
                }
            }

            /// <summary>
            /// Effect played on an epic failure.
            /// </summary>
            protected override string EpicFailVfxName
            {
                get
                {
                    return "ep7WandSpellFireFail_main";
                }
            }

            /// <summary>
            /// Effect played where the blast hits.
            /// </summary>
            protected override string HitVfxName
            {
                get
                {
                    return "ep7WandSpellFireHit_main";
                }
            }

            /// <summary>
            /// Sends the default 20 as -20 to the wand's MagicFatigue drain.
            /// </summary>
            protected override void DrainMotives()
            {
                mWand.DrainMotive(Actor, CommodityKind.MagicFatigue, -kMotiveDrain);
            }

            /// <summary>
            /// Prepares the singed outfit before the animation plays, using the success and
            /// epic-failure flags already set on the instance.
            /// </summary>
            protected override bool AdditionalInteractionPreparation()
            {
                // The catch-on-fire roll is made only on success; otherwise the field keeps its
                // prior value.
                if (mSpellCastingSucceeded)
                {
                    mDoesTargetSimCatchOnFire = RandomUtil.RandomChance(kCatchOnFireChance);
                }
                // The outfit is prepared in every case except a success where the target catches
                // fire. On an epic failure the caster is singed instead of the target. In any
                // other case, including an ordinary failure, the target's outfit is prepared.
                if (!mDoesTargetSimCatchOnFire || mSpellCastingEpiclyFailed)
                {
                    Sim sim = Target;
                    if (mSpellCastingEpiclyFailed)
                    {
                        sim = Actor;
                    }
                    // Sets up the singed outfit on the chosen Sim before the switch helper is
                    // created for the Singed category, index 0.
                    BuffSinged.SetupSingedOutfit(sim);
                    SwitchOutfitHelper = new Sim.SwitchOutfitHelper(sim, OutfitCategories.Singed, 0);
                    SwitchOutfitHelper.Start();
                    // Starts the switch and waits on it, so the outfit is ready before the base
                    // preparation runs and the animation begins.
                    SwitchOutfitHelper.Wait(false);
                }
                return base.AdditionalInteractionPreparation();
            }

            /// <summary>
            /// Success bookkeeping: the caster gains fun equal to kMotiveDrain, and the blast event
            /// plus a fire-or-smoke emission event with no target are sent. Cold buffs are cleared
            /// from the target.
            /// </summary>
            protected override void OnSpellSuccess()
            {
                Actor.Motives.ChangeValue(CommodityKind.Fun, kMotiveDrain);
                EventTracker.SendEvent(EventTypeId.kCastFireBlast, Actor, Target);
                EventTracker.SendEvent(EventTypeId.kFireOrSmokeEmission, Actor, null);
                Target.BuffManager.RemoveElement(BuffNames.FrozenSolid);
                Target.BuffManager.RemoveElement(BuffNames.SoCold);
            }

            /// <summary>
            /// Empty by design; the epic-failure consequence is applied in ShowEpicFailVfx, in step
            /// with the effect.
            /// </summary>
            protected override void OnSpellEpicFailure()
            {
            }

            /// <summary>
            /// Applies the visible result when the success effect fires, so buffs change in step
            /// with the animation rather than when the success bookkeeping runs.
            /// </summary>
            protected override void ShowSuccessVfx(StateMachineClient sender, IEvent evt)
            {
                base.ShowSuccessVfx(sender, evt);
                Target.BuffManager.RemoveElement(BuffNames.FrozenSolid);
                Target.BuffManager.RemoveElement(BuffNames.SoCold);
                // On a fire roll the target gets OnFire, and a persisted global alarm, tied to the
                // target, is scheduled kPutSelfOutDelay minutes later to make them deal with it.
                if (mDoesTargetSimCatchOnFire)
                {
                    Target.BuffManager.AddElement(BuffNames.OnFire, Origin.FromSpell);
                    AlarmManager.Global.AddAlarm(kPutSelfOutDelay, TimeUnit.Minutes, new AlarmTimerCallback(
                                                    PutSelfOutAlarm), "Put self out alarm", 
                                                    AlarmType.AlwaysPersisted, Target);
                }
                else if (!Target.BuffManager.AddElement(BuffNames.Singed, Origin.FromSpell))
                {
                    SwitchOutfitHelper.Abort();
                    SwitchOutfitHelper.Dispose();
                    mSwitchOutfitHelper = null;
                }
            }

            /// <summary>
            /// An epic failure singes the caster when the failure effect plays, matching the caster
            /// outfit chosen during preparation.
            /// </summary>
            protected override void ShowEpicFailVfx(StateMachineClient sender, IEvent evt)
            {
                base.ShowEpicFailVfx(sender, evt);
                Actor.BuffManager.AddElement(BuffNames.Singed, Origin.FromSpell);
            }

            /// <summary>
            /// Alarm callback that makes a burning target try to put themself out. It does nothing
            /// if the queue already holds an interaction satisfying ExtinguishSelf, so repeated
            /// alarms don't stack.
            /// </summary>
            private void PutSelfOutAlarm()
            {
                if (Target.InteractionQueue.GetInteractionSatisfying(CommodityKind.ExtinguishSelf) == null)
                {
                    // Looks for the best ExtinguishSelf action on the target's current lot first,
                    // then falls back to their home lot.
                    InteractionInstance interactionInstance = Target.Autonomy.FindBestActionForCommodityOnLot(
                                                                            CommodityKind.ExtinguishSelf, 
                                                                            Target.LotCurrent, 
                                                                            AutonomySearchType.StayInLot);
                    if (interactionInstance == null)
                    {
                        interactionInstance = Target.Autonomy.FindBestActionForCommodityOnLot(
                                                CommodityKind.ExtinguishSelf, Target.LotHome, 
                                                AutonomySearchType.StayInLot);
                    }
                    // When no autonomous option is found on either lot, a BeExtinguished
                    // interaction is built directly with Fire priority level 10. It is marked as a
                    // self put-out with no extinguishing instance, so the target handles it alone.
                    if (interactionInstance == null)
                    {
                        Sim.BeExtinguished beExtinguished = Sim.BeExtinguished.Singleton.CreateInstance(Target, 
                                                                Target, new InteractionPriority(
                                                                InteractionPriorityLevel.Fire, 10f), false, false) 
                                                                as Sim.BeExtinguished;
                        beExtinguished.ExtinguishInst = null;
                        beExtinguished.SelfPutOut = true;
                        beExtinguished.BeingPutOut = true;
                        interactionInstance = beExtinguished;
                    }
                    // AddNext places the chosen interaction right after the current one rather
                    // than at the end of the queue.
                    Target.InteractionQueue.AddNext(interactionInstance);
                }
            }
        }

        public sealed partial class CastIceBlast : CastSpell
        {
            /// <summary>
            /// Shared definition instance that registers the ice blast interaction.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            public partial class Definition : InteractionDefinition<Sim, Sim, CastIceBlast>, IUsableDuringFire, 
                                       IOverridesVisualType, IHasTraitIcon, IHasMenuPathIcon
            {
                /// <summary>
                /// Same "Cast Spell..." submenu path as the fire blast.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    return new string[1]
                    {
                        MagicWand.LocalizeString(isFemale, "CastSpell")+Localization.Ellipsis
                    };
                }

                /// <summary>
                /// Hidden for self-casts, below the skill level at index 5 of kSpellLevels, or when
                /// the target is already SoCold. A FrozenSolid target is not refused by this check.
                /// A pregnant target is refused with a localized tooltip.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback 
                                                                                        greyedOutTooltipCallback)
                {
                    if (a == target)
                    {
                        return false;
                    }
                    if (a.SkillManager.GetSkillLevel(SkillNames.Spellcasting) < MagicWand.kSpellLevels[5])
                    {
                        return false;
                    }
                    if (target.BuffManager.HasElement(BuffNames.SoCold))
                    {
                        return false;
                    }
                    if (target.SimDescription.IsPregnant)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(
                                                        target.IsFemale, "Gameplay/Actors/Sim:PregnantFailure", 
                                                        new object[0]));
                        return false;
                    }
                    return MagicWand.CastSpell.CommonSpellTests(a, target, isAutonomous, ref greyedOutTooltipCallback);
                }

                /// <summary>
                /// Trait visual style for the ice blast's menu entry.
                /// </summary>
                public InteractionVisualTypes GetVisualType
                {
                    get
                    {
                        return InteractionVisualTypes.Trait;
                    }
                }
            }

            /// <summary>
            /// Tunable used for both the fatigue drain and the fun the caster gains on success.
            /// </summary>
            [Tunable, TunableComment("Amount that this spell drains from motives.  Range: 0-200")]
            internal static float kMotiveDrain = 20.0f;

            /// <summary>
            /// Percent chance in the 0-100 range; with the default 10, about one successful blast
            /// in ten freezes the target solid instead of just chilling them.
            /// </summary>
            [Tunable, TunableComment("Chance of the target getting Frozen Solid when the spell succeeds, 0-100")]
            private static float kFreezeSolidChance = 10.0f;

            /// <summary>
            /// Identifies the spell as IceBlast to the base class.
            /// </summary>
            protected override SpellType TypeOfSpell
            {
                get
                {
                    return SpellType.IceBlast;
                }
            }

            /// <summary>
            /// Shares the "Blast" animation state with the fire blast.
            /// </summary>
            protected override string JazzStateName
            {
                get
                {
                    return "Blast";
                }
            }

            /// <summary>
            /// Effect played when the blast succeeds.
            /// </summary>
            protected override string SuccessVfxName
            {
                get
                {
                    return "ep7WandSpellIce_main";
                }
            }

            /// <summary>
            /// Effect played on an epic failure.
            /// </summary>
            protected override string EpicFailVfxName
            {
                get
                {
                    return "ep7WandSpellIceFail_main";
                }
            }

            /// <summary>
            /// Effect played where the blast hits.
            /// </summary>
            protected override string HitVfxName
            {
                get
                {
                    return "ep7WandSpellIceSnowHit_main";
                }
            }

            /// <summary>
            /// Raises priority before base initialization so that the base sees the raised value.
            /// Casting at a burning Sim runs at Fire priority level 10, the same level the forced
            /// self-extinguish uses.
            /// </summary>
            public override void Init(ref InteractionInstanceParameters parameters)
            {
                Sim sim = parameters.Target as Sim;
                if ((sim != null) && sim.BuffManager.HasElement(BuffNames.OnFire))
                {
                    parameters.Priority = new InteractionPriority(InteractionPriorityLevel.Fire, 10f);
                }
                base.Init(ref parameters);
            }

            /// <summary>
            /// Sends the default 20 as -20 to the wand's MagicFatigue drain.
            /// </summary>
            protected override void DrainMotives()
            {
                mWand.DrainMotive(Actor, CommodityKind.MagicFatigue, -kMotiveDrain);
            }

            /// <summary>
            /// The caster gains fun equal to kMotiveDrain and the ice blast event is sent. Buffs on
            /// the target are applied later, in ShowSuccessVfx.
            /// </summary>
            protected override void OnSpellSuccess()
            {
                Actor.Motives.ChangeValue(CommodityKind.Fun, kMotiveDrain);
                EventTracker.SendEvent(EventTypeId.kCastIceBlast, Actor, Target);
            }

            /// <summary>
            /// An epic failure chills the caster with SoCold.
            /// </summary>
            protected override void OnSpellEpicFailure()
            {
                Actor.BuffManager.AddElement(BuffNames.SoCold, Origin.FromSpell);
            }

            /// <summary>
            /// When the success effect fires, the ice puts out fire and clears Singed. A frozen
            /// roll adds FrozenSolid and sends the frozen event; otherwise the target only gets
            /// SoCold, which also hides the spell for that target afterwards.
            /// </summary>
            protected override void ShowSuccessVfx(StateMachineClient sender, IEvent evt)
            {
                base.ShowSuccessVfx(sender, evt);
                Target.BuffManager.RemoveElement(BuffNames.OnFire);
                Target.BuffManager.RemoveElement(BuffNames.Singed);
                if (RandomUtil.RandomChance(kFreezeSolidChance))
                {
                    Target.BuffManager.AddElement(BuffNames.FrozenSolid, Origin.FromSpell);
                    EventTracker.SendEvent(EventTypeId.kFrozenSolid, Target);
                }
                else
                {
                    Target.BuffManager.AddElement(BuffNames.SoCold, Origin.FromSpell);
                }
            }
        }
    }
}
