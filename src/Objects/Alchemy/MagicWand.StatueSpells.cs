/*
 * Spell interactions for wands: a witch-only terrain restoration spell, a failed cast for Sims who
 * lack the witch trait, and spells cast on Sims frozen into statues. CastSpellOnStatue.Run drives
 * a shared flow. It picks a wand, routes to the frozen Sim and drains motives. It then rolls
 * success, epic failure or plain failure and plays the matching "FireIceBlast" state. Script
 * events 101, 102 and 103 raised during those animations start the matching effect callbacks, and
 * Cleanup releases the wand and effect. The two concrete statue spells only supply tuning names
 * and outcome hooks. SpellcastingDuel here declares the state a two-Sim duel keeps.
 */
using System.Collections.Generic;

using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Visa;
using Sims3.SimIFace;
using Sims3.Gameplay;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Services;
using Sims3.UI;

namespace Sims3.Gameplay.Objects.Alchemy
{
    public abstract partial class MagicWand : GameObject, ICarryable
    {
        public sealed partial class CastRestoration : TerrainInteraction, ICannotStartInPool
        {
            private sealed partial class Definition : InteractionDefinition<Sim, Terrain, CastRestoration>, IOverridesVisualType, IHasTraitIcon, IHasMenuPathIcon
            {
                /// <summary>
                /// Hides restoration unless the actor has WitchHiddenTrait, passes HasWand, and has
                /// a Spellcasting level of at least the value at index 12 of kSpellLevels. Each
                /// check returns false without setting a greyed-out tooltip.
                /// </summary>
                protected override bool Test(Sim actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!actor.HasTrait(TraitNames.WitchHiddenTrait))
                    {
                        return false;
                    }
                    if (!HasWand(actor))
                    {
                        return false;
                    }
                    if (actor.SkillManager.GetSkillLevel(SkillNames.Spellcasting) < kSpellLevels[12])
                    {
                        return false;
                    }
                    return true;
                }

                /// <summary>
                /// Trait visual type makes the menu entry use the icon that GetTraitIcon returns.
                /// </summary>
                public InteractionVisualTypes GetVisualType
                {
                    get
                    {
                        return InteractionVisualTypes.Trait;
                    }
                }
                /// <summary>
                /// Both the trait icon and the menu-path icon resolve to the same PNG in the EP7
                /// resource group.
                /// </summary>
                public ResourceKey GetTraitIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }
                public ResourceKey GetPathIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }
            }

        }

        /// <summary>
        /// Lets a Sim without the witch trait pick up a wand and attempt a spell. The attempt
        /// always ends in the EpicFail animation, a notification and the Dazed buff. Cleanup then
        /// returns the wand to the actor's inventory.
        /// </summary>
        public sealed class AttemptToCastSpell : Interaction<Sim, MagicWand>
        {
            // Variables
            [Tunable]
            [TunableComment("The radius to route to before casting the spell. 0.0+")]
            private static float kRoutingDistance = 1f;

            #region Variables
            /// <summary>
            /// One-person jig that marks where the Sim stands to cast. It is created out of world
            /// in RunFromInventory, destroyed in Cleanup, and stays null if creation failed.
            /// </summary>
            private Sims3.Gameplay.Core.SocialJigOnePerson mJig = null;
            /// <summary>
            /// Effect started by ShowFailVfx; Cleanup stops and disposes it if it was created.
            /// </summary>
            private VisualEffect mFailVfx;
            #endregion

            #region Initialization
            public static readonly InteractionDefinition Singleton = new Definition();


            private sealed class Definition : InteractionDefinition<Sim, MagicWand, AttemptToCastSpell>
            {

                #region Methods
                /// <summary>
                /// Offered only when the player directs it and the actor lacks WitchHiddenTrait, so
                /// witches never see it alongside their real spells.
                /// </summary>
                protected override bool Test(Sim actor, MagicWand target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (isAutonomous)
                    {
                        return false;
                    }

                    if (actor.HasTrait(TraitNames.WitchHiddenTrait))
                    {
                        return false;
                    }

                    return true;
                }
                #endregion
            }
            #endregion

            #region Run Functions
            /// <summary>
            /// Routes within kRoutingDistance of the wand and plays a pickup swipe. It moves the
            /// wand into the inventory, then continues the same way as a cast started from
            /// inventory. If routing or the inventory add fails, it returns false before any
            /// casting.
            /// </summary>
            protected override bool Run()
            {
                if (!Actor.RouteToObjectRadiusAndCheckInUse(Target, kRoutingDistance))
                {
                    return false;
                }
                Actor.PlaySoloAnimation("a2o_object_genericSwipe_x", true);
                if (!Actor.Inventory.TryToAdd(Target))
                {
                    return false;
                }
                // Clears any ObjectStateChanged exit reason raised while the wand changed hands,
                // so the move into inventory does not end the interaction before RunFromInventory.
                Actor.RemoveExitReason(ExitReason.ObjectStateChanged);
                return RunFromInventory();
            }

            /// <summary>
            /// Takes the wand out of the inventory by force so it can be set as the "wand"
            /// state-machine actor. It places an invisible jig, routes to the jig's SimA slot, then
            /// plays the failed cast.
            /// </summary>
            protected override bool RunFromInventory()
            {
                bool result = false;
                Actor.Inventory.RemoveByForce(Target);

                mJig = GlobalFunctions.CreateObjectOutOfWorld("practiceSpell_jig", ProductVersion.EP7) as SocialJigOnePerson;
                if (mJig == null)
                {
                    return false;
                }
                mJig.RegisterParticipants(Actor, null);
                Vector3 position = Actor.Position;
                Vector3 direction = Actor.ForwardVector;
                // First searches near the actor's current position and facing. If that fails, it
                // falls back to a broader search around the actor that requires a valid route to
                // the spot.
                result = GlobalFunctions.FindGoodLocationNearby(mJig, ref position, ref direction);
                if (!result)
                {
                    World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(Actor.Position);
                    fglParams.BooleanConstraints = FindGoodLocationBooleans.InUniqueWorld | FindGoodLocationBooleans.CallerSimSize | FindGoodLocationBooleans.ValidRouteToGoal;
                    result = GlobalFunctions.FindGoodLocation(mJig, fglParams, out position, out direction);
                }
                if (result)
                {
                    mJig.SetPosition(position);
                    mJig.SetForward(direction);
                    // Zero opacity keeps the jig invisible; it only serves as a routing target.
                    mJig.SetOpacity(0f, 0f);
                    mJig.AddToWorld();
                    Route route = Actor.CreateRoute();
                    // The jig is ignored for routing so its own footprint cannot block the route
                    // to its slot.
                    route.AddObjectToIgnoreForRoute(mJig.ObjectId);
                    // When no plan reaches the slot, the Sim turns toward the jig and plays the
                    // route-failure reaction before giving up.
                    if (!route.PlanToSlot(mJig, SocialJigOnePerson.RoutingSlots.SimA).Succeeded())
                    {
                        Actor.RouteTurnToFace(mJig.Position);
                        Actor.PlayRouteFailure();
                        return false;
                    }
                    else
                        result = Actor.DoRoute(route);
                }

                // Route Finally Complete
                if (!result)
                {
                    return false;
                }

                // From here the outcome is fixed. isSkilled and noWand are both false and the
                // EpicFail state plays regardless of skill.
                StandardEntry();
                BeginCommodityUpdates();
                EnterStateMachine("FireIceBlast", "Enter", "x");
                SetActor("wand", Target);
                // Cleanup sets geometry state "pillowOn" back on the wand.
                Target.SetGeometryState("pillowOff");
                SetParameter("isSkilled", false);
                SetParameter("noWand", false);
                // When the EpicFail animation raises event 103, ShowFailVfx runs once.
                AddOneShotScriptEventHandler(103u, ShowFailVfx);
                AnimateSim("EpicFail");
                // The notification appears only if the actor is selectable.
                Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "NotAWitchTNS", new object[] { Actor })
                    , StyledNotification.NotificationStyle.kSystemMessage
                );

                // result is true at this point because routing succeeded, so commodity updates end
                // as a success and Run returns true even though the cast failed.
                EndCommodityUpdates(result);
                StandardExit();
                return result;
            }

            /// <summary>
            /// Places the sun-fail effect at the wand's visual slot, oriented along the actor's
            /// facing with Y up. It keeps the effect for Cleanup and dazes the caster.
            /// </summary>
            private void ShowFailVfx(StateMachineClient sender, IEvent evt)
            {
                mFailVfx = VisualEffect.Create("ep7WandSpellSunFail_main");
                mFailVfx.SetPosAndOrient(Target.GetPositionOfSlot(Slot.NoneVisualOnly), Actor.ForwardVector, Vector3.UnitY);
                mFailVfx.Start();

                Actor.BuffManager.AddElement(BuffNames.Dazed, Origin.FromSpell);

            }


            /// <summary>
            /// Destroys the jig and stops the effect. It then detaches the wand, moves it out of
            /// the world, restores its geometry state and force-adds it to the actor's inventory.
            /// Unparenting comes first so the wand is not still attached to the Sim when moved.
            /// </summary>
            public override void Cleanup()
            {
                if (mJig != null)
                {
                    mJig.Destroy();
                    mJig = null;
                }

                if (mFailVfx != null)
                {
                    mFailVfx.Stop();
                    mFailVfx.Dispose();
                    mFailVfx = null;
                }

                Target.UnParent();
                Target.SetPosition(Vector3.OutOfWorld);
                Target.SetGeometryState("pillowOn");
                Actor.Inventory.ForceAdd(Target);

                base.Cleanup();
            }

            #endregion
        }

        /// <summary>
        /// Base for spells cast on a Sim frozen into a sculpture. Subclasses provide the spell
        /// type, effect names, motive cost and outcome hooks; Run and Cleanup here do everything
        /// else.
        /// </summary>
        public abstract class CastSpellOnStatue : Interaction<Sim, ISculptureFrozenSim>
        {
            // Variables
            protected MagicWand mWand;
            /// <summary>
            /// Holds the effect started by whichever callback last ran; Cleanup stops and disposes
            /// it.
            /// </summary>
            private VisualEffect mSpellEffect;
            /// <summary>
            /// Radius around the frozen Sim, not the sculpture object, that the caster routes to.
            /// </summary>
            private static float kRangeToCastSpellOn = 2;

            #region Abstract Methods

            /// <summary>
            /// Shared test for statue spells. It rejects a caster targeting a statue of itself, a
            /// non-witch, and a statue with no frozen Sim or one without FrozenSolid. It also
            /// rejects a frozen child, toddler, baby or pet, and a caster with no wand. The null
            /// check on the frozen Sim comes before any member access. isAutonomous and the tooltip
            /// callback are not used.
            /// </summary>
            internal static bool CommonSpellOnTest(Sim a, ISculptureFrozenSim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (a == target.GetFrozenSim())
                {
                    return false;
                }

                if (!a.HasTrait(TraitNames.WitchHiddenTrait))
                {
                    return false;
                }

                if ((target.GetFrozenSim() == null) || !target.GetFrozenSim().BuffManager.HasElement(BuffNames.FrozenSolid))
                {
                    return false;
                }

                if (target.GetFrozenSim().SimDescription.ChildOrBelow ||
                    target.GetFrozenSim().SimDescription.IsPet)
                {
                    return false;
                }

                if (!HasWand(a))
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Spell type passed to SuccessChance, and the effect names used by the success and
            /// epic-fail callbacks.
            /// </summary>
            protected abstract SpellType TypeOfSpell { get; }
            protected abstract string SuccessVfxName { get; }
            protected abstract string EpicFailVfxName { get; }

            /// <summary>
            /// Run calls DrainMotives before the outcome roll, then calls at most one of
            /// OnSpellSuccess or OnSpellEpicFailure; a plain failure calls neither.
            /// </summary>
            protected abstract void DrainMotives();
            protected abstract void OnSpellSuccess();
            protected abstract void OnSpellEpicFailure();

            #endregion

            #region Events, Animations & Visual Effects

            /// <summary>
            /// Virtual so spells can add gameplay effects at the moment the animation signals the
            /// hit. Each effect is parented to the wand's visual slot so it follows the wand.
            /// </summary>
            protected virtual void ShowSuccessVfxCB(StateMachineClient sender, IEvent evt)
            {
                mSpellEffect = VisualEffect.Create(SuccessVfxName);
                mSpellEffect.ParentTo(mWand, Slot.NoneVisualOnly);
                mSpellEffect.Start();
            }

            /// <summary>
            /// A plain failure uses the same effect name for every statue spell.
            /// </summary>
            protected virtual void ShowFailVfxCB(StateMachineClient sender, IEvent evt)
            {
                mSpellEffect= VisualEffect.Create("ep7WandFail_main");
                mSpellEffect.ParentTo(mWand, Slot.NoneVisualOnly);
                mSpellEffect.Start();
            }

            protected virtual void ShowEpicFailVfxCB(StateMachineClient sender, IEvent evt)
            {
                mSpellEffect = VisualEffect.Create(EpicFailVfxName);
                mSpellEffect.ParentTo(mWand, Slot.NoneVisualOnly);
                mSpellEffect.Start();
            }

            #endregion

            #region Overrides

            public override ThumbnailKey GetIconKey()
            {
                return new ThumbnailKey(ResourceKey.CreatePNGKey("w_cast_spell", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7))
                    , ThumbnailSize.Large
                );
            }

            /// <summary>
            /// AddElement runs before GetElement so the Spellcasting skill exists when it is read.
            /// The cast stops without animating if no wand is available or the route fails.
            /// Example: SuccessChance 80 and EpicFailChance 10 give success 80%, epic fail 20% ×
            /// 10% = 2%, and plain fail 18%. Both failures return false, and kCastSpell is sent for
            /// every outcome.
            /// </summary>
            protected override bool Run()
            {
                bool result = true;
                Actor.SkillManager.AddElement(SkillNames.Spellcasting);
                SpellcastingSkill skillSpellcast = Actor.SkillManager.GetElement(SkillNames.Spellcasting) as SpellcastingSkill;
                mWand = GetWandToUse(Actor, skillSpellcast);
                if (mWand == null)
                {
                    return false;
                }
                // Paired with FinishUsing in Cleanup, which runs whenever mWand was set.
                mWand.PrepareForUse(Actor);

                if (!Actor.RouteToObjectRadius(Target.GetFrozenSim(), kRangeToCastSpellOn))
                {
                    return false;
                }

                StandardEntry();
                BeginCommodityUpdates();
                EnterStateMachine("FireIceBlast", "Enter", "x");

                // A MagicHands wand sets noWand so the state machine animates an empty-handed
                // cast.
                if (mWand is MagicHands)
                {
                    SetParameter("noWand", true);
                }
                else
                {
                    SetParameter("noWand", false);
                }

                SetActor("wand", mWand);
                // isSkilled is true once the skill level reaches kExpertLevel.
                SetParameter("isSkilled", (skillSpellcast.SkillLevel >= kExpertLevel));
                AddOneShotScriptEventHandler(101u, ShowSuccessVfxCB);
                AddOneShotScriptEventHandler(102u, ShowFailVfxCB);
                AddOneShotScriptEventHandler(103u, ShowEpicFailVfxCB);
                DrainMotives();
                // The hunger check runs after the drain, so a drain that pushes hunger to its
                // minimum sends kDiedFromCastingSpell; the cast still goes on to its roll.
                if (Actor.Motives.GetValue(CommodityKind.Hunger) <= Actor.Motives.GetMin(CommodityKind.Hunger))
                {
                    EventTracker.SendEvent(EventTypeId.kDiedFromCastingSpell, Actor);
                }
                if (RandomUtil.RandomChance(mWand.SuccessChance(Actor, TypeOfSpell, skillSpellcast.SkillLevel)))
                {
                    // The success animations raise the event that triggers ShowSuccessVfxCB before
                    // OnSpellSuccess runs.
                    AnimateSim("SuccessIdle");
                    AnimateSim("Success");
                    OnSpellSuccess();
                }
                else if (RandomUtil.RandomChance(mWand.EpicFailChance(Actor)))
                {
                    result = false;
                    AnimateSim("EpicFail");
                    OnSpellEpicFailure();
                }
                else
                {
                    result = false;
                    AnimateSim("Fail");
                }
                EventTracker.SendEvent(EventTypeId.kCastSpell, Actor);
                EndCommodityUpdates(result);

                StandardExit();
                return result;
            }

            /// <summary>
            /// Returns the wand via FinishUsing, then stops and disposes any spell effect before
            /// base cleanup.
            /// </summary>
            public override void Cleanup()
            {
                if (mWand != null)
                {
                    mWand.FinishUsing(Actor);
                }

                if (mSpellEffect != null)
                {
                    mSpellEffect.Stop();
                    mSpellEffect.Dispose();
                    mSpellEffect = null;
                }

                base.Cleanup();
            }

            #endregion
        }

        /// <summary>
        /// Fire blast on a statue. Success thaws the frozen Sim and either sets it on fire or
        /// singes it. Epic failure singes the caster through the effect callback.
        /// </summary>
        public class CastFireBlastOnStatue : CastSpellOnStatue
        {
            // Variables
            [Tunable]
            [TunableComment("Chance of the target catching On Fire when the spell succeeds, 0-100")]
            private static float kCatchOnFireChance = 10;

            #region Initializations
            /// <summary>
            /// Hides the base Singleton so this spell registers its own Definition.
            /// </summary>
            public new static readonly InteractionDefinition Singleton = new Definition();

            public new class Definition : InteractionDefinition<Sim, ISculptureFrozenSim, CastFireBlastOnStatue>, IOverridesVisualType, IHasTraitIcon, IHasMenuPathIcon
            {
                /// <summary>
                /// Rejects casters below the level at index 4 of kSpellLevels before running the
                /// shared statue test.
                /// </summary>
                protected override bool Test(Sim a, ISculptureFrozenSim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a.SkillManager.GetSkillLevel(SkillNames.Spellcasting) < kSpellLevels[4])
                    {
                        return false;
                    }
                    return CommonSpellOnTest(a, target, isAutonomous, ref greyedOutTooltipCallback);
                }

                /// <summary>
                /// Nests the entry under a localized "CastSpell" submenu followed by an ellipsis.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { LocalizeString(isFemale, "CastSpell") + Localization.Ellipsis };
                }
                public InteractionVisualTypes GetVisualType
                {
                    get
                    {
                        return InteractionVisualTypes.Trait;
                    }
                }
                public ResourceKey GetTraitIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }
                public ResourceKey GetPathIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }
            }
            #endregion

            #region Overrides

            protected override SpellType TypeOfSpell
            {
                get { return SpellType.FireBlast; }
            }

            protected override string SuccessVfxName
            {
                get { return "ep7WandSpellFire_main"; }
            }

            protected override string EpicFailVfxName
            {
                get { return "ep7WandSpellFireFail_main"; }
            }

            /// <summary>
            /// Reuses the ordinary fire blast's kMotiveDrain. The value is negated before it is
            /// passed to DrainMotive on MagicFatigue.
            /// </summary>
            protected override void DrainMotives()
            {
                mWand.DrainMotive(Actor, CommodityKind.MagicFatigue, -CastFireBlast.kMotiveDrain);
            }

            /// <summary>
            /// Adds Fun equal to the fire blast drain, reports the cast with the frozen Sim as
            /// target, and removes FrozenSolid and SoCold. ShowSuccessVfxCB also removes both
            /// buffs.
            /// </summary>
            protected override void OnSpellSuccess()
            {
                Actor.Motives.ChangeValue(CommodityKind.Fun, CastFireBlast.kMotiveDrain);
                EventTracker.SendEvent(EventTypeId.kCastFireBlast, Actor, Target.GetFrozenSim());
                Target.GetFrozenSim().BuffManager.RemoveElement(BuffNames.FrozenSolid);
                Target.GetFrozenSim().BuffManager.RemoveElement(BuffNames.SoCold);
            }

            /// <summary>
            /// Epic-failure effects for this spell come from ShowEpicFailVfxCB instead.
            /// </summary>
            protected override void OnSpellEpicFailure()
            {
                // Unused.
            }

            /// <summary>
            /// Thaws the target when the animation signals the hit, then rolls kCatchOnFireChance
            /// as a percentage. With the default 10, about one success in ten adds OnFire and the
            /// rest add Singed.
            /// </summary>
            protected override void ShowSuccessVfxCB(StateMachineClient sender, IEvent evt)
            {
                base.ShowSuccessVfxCB(sender, evt);
                Target.GetFrozenSim().BuffManager.RemoveElement(BuffNames.FrozenSolid);
                Target.GetFrozenSim().BuffManager.RemoveElement(BuffNames.SoCold);
                if (RandomUtil.RandomChance(kCatchOnFireChance))
                {
                    Target.GetFrozenSim().BuffManager.AddElement(BuffNames.OnFire, Origin.FromSpell);
                }
                else
                {
                    Target.GetFrozenSim().BuffManager.AddElement(BuffNames.Singed, Origin.FromSpell);
                }
            }

            /// <summary>
            /// Starts the fire-fail effect, then singes the caster.
            /// </summary>
            protected override void ShowEpicFailVfxCB(StateMachineClient sender, IEvent evt)
            {
                base.ShowEpicFailVfxCB(sender, evt);
                Actor.BuffManager.AddElement(BuffNames.Singed, Origin.FromSpell);
            }

            #endregion
        }

        /// <summary>
        /// Sunlight charm on a statue. Success thaws the frozen Sim, bathes it in sunlight and
        /// counts as light magic; epic failure dazes the caster.
        /// </summary>
        public class CastSunlightCharmOnStatue : CastSpellOnStatue
        {
            #region Initializations
            public new static readonly InteractionDefinition Singleton = new Definition();

            public new class Definition : InteractionDefinition<Sim, ISculptureFrozenSim, CastSunlightCharmOnStatue>, IOverridesVisualType, IHasTraitIcon, IHasMenuPathIcon
            {
                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { LocalizeString(isFemale, "CastSpell") + Localization.Ellipsis };
                }
                /// <summary>
                /// Rejects casters below the level at index 2 of kSpellLevels before running the
                /// shared statue test.
                /// </summary>
                protected override bool Test(Sim a, ISculptureFrozenSim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a.SkillManager.GetSkillLevel(SkillNames.Spellcasting) < kSpellLevels[2])
                    {
                        return false;
                    }
                    return CommonSpellOnTest(a, target, isAutonomous, ref greyedOutTooltipCallback);
                }
                public InteractionVisualTypes GetVisualType
                {
                    get
                    {
                        return InteractionVisualTypes.Trait;
                    }
                }
                public ResourceKey GetTraitIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }
                public ResourceKey GetPathIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }
            }
            #endregion

            #region Overrides

            protected override SpellType TypeOfSpell
            {
                get { return SpellType.SunlightCharm; }
            }

            protected override string SuccessVfxName
            {
                get { return "ep7WandSpellSun_main"; }
            }

            protected override string EpicFailVfxName
            {
                get { return "ep7WandSpellSunFail_main"; }
            }

            /// <summary>
            /// Reuses the ordinary sunlight charm's kMotiveDrain, negated before it is passed to
            /// DrainMotive on MagicFatigue.
            /// </summary>
            protected override void DrainMotives()
            {
                mWand.DrainMotive(Actor, CommodityKind.MagicFatigue, -CastSunlightCharm.kMotiveDrain);
            }

            /// <summary>
            /// Adds BathedInSunlight before removing the freeze buffs, and sends both the general
            /// charm event and the sunlight-charm event. The skill is fetched again and
            /// null-checked before UsedLightMagicSpell is credited.
            /// </summary>
            protected override void OnSpellSuccess()
            {
                Target.GetFrozenSim().BuffManager.AddElement(BuffNames.BathedInSunlight, Origin.FromSpell);
                Target.GetFrozenSim().BuffManager.RemoveElement(BuffNames.FrozenSolid);
                Target.GetFrozenSim().BuffManager.RemoveElement(BuffNames.SoCold);
                EventTracker.SendEvent(EventTypeId.kCastCharm, Actor, Target.GetFrozenSim());
                EventTracker.SendEvent(EventTypeId.kCastSunlightCharm, Actor, Target.GetFrozenSim());

                SpellcastingSkill skillSpellcast = Actor.SkillManager.GetElement(SkillNames.Spellcasting) as SpellcastingSkill;
                if (skillSpellcast != null)
                {
                    skillSpellcast.UsedLightMagicSpell(Actor, Target);
                }
            }

            /// <summary>
            /// Only the caster is affected; the statue stays frozen.
            /// </summary>
            protected override void OnSpellEpicFailure()
            {
                Actor.BuffManager.AddElement(BuffNames.Dazed, Origin.FromSpell);
            }

            #endregion
        }

        public sealed partial class SpellcastingDuel : Interaction<Sim, Sim>
        {
            // Variables
            private Sims3.Gameplay.Core.SocialJigTwoPerson mJig = null;
            /// <summary>
            /// Backing fields for the Challenger and Defender properties.
            /// </summary>
            private Sim mChallengerSim;
            private Sim mDefenderSim;
            /// <summary>
            /// Wands held by the two duel participants.
            /// </summary>
            private MagicWand mWandX;
            private MagicWand mWandY;
            /// <summary>
            /// Backing field for IsChallenger; tells which participant's interaction this instance
            /// is.
            /// </summary>
            private bool mIsChallenger;
            /// <summary>
            /// Exposed read-only through RouteComplete; no setter is declared here.
            /// </summary>
            private bool mRouteComplete;
            /// <summary>
            /// Link to the other participant's SpellcastingDuel interaction; null until assigned.
            /// </summary>
            private SpellcastingDuel mInteractionPersonB = null;

            /// <summary>
            /// Round counters for the duel, per side and overall.
            /// </summary>
            private int mTotalRounds;
            private int mNumRoundsX;
            private int mNumRoundsY;
            /// <summary>
            /// Overall outcome, per-round outcomes, and the round being resolved.
            /// </summary>
            private DuelResult mDuelResult;
            private List<RoundResult> mRoundResults;
            private RoundResult mCurrResult;

            /// <summary>
            /// Effects for casting, blocking and hits during the duel.
            /// </summary>
            private VisualEffect mCastingEffect;
            private VisualEffect mBlockingEffect;
            private VisualEffect mHitEffect;

            #region Properties

            /// <summary>
            /// Plain accessors over mChallengerSim, with no validation.
            /// </summary>
            public Sim Challenger
            {
                get
                {
                    return mChallengerSim;
                }
                set
                {
                    mChallengerSim = value;
                }
            }
            /// <summary>
            /// Plain accessors over mDefenderSim.
            /// </summary>
            public Sim Defender
            {
                get
                {
                    return mDefenderSim;
                }
                set
                {
                    mDefenderSim = value;
                }
            }
            /// <summary>
            /// Exposes the two-person jig so the two participants' interactions can share it.
            /// </summary>
            public SocialJigTwoPerson Jig
            {
                get
                {
                    return mJig;
                }
                set
                {
                    mJig = value;
                }
            }
            public bool IsChallenger
            {
                get
                {
                    return mIsChallenger;
                }
                set
                {
                    mIsChallenger = value;
                }
            }
            /// <summary>
            /// Read-only view of mRouteComplete.
            /// </summary>
            public bool RouteComplete
            {
                get
                {
                    return mRouteComplete;
                }
            }
            #endregion
        }

    }
}
