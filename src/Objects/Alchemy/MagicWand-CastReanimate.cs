/*
 * Raises a dead sim from an Urnstone as a permanent zombie with a wand spell. The definition
 * checks the witch trait, a wand and a Spellcasting level of at least kSpellLevels[10]. It also
 * requires the urn to still hold a sim that is not a child or younger, not a pet and not dying.
 * Run routes to the urn, plays the FireIceBlast animation, drains magic fatigue and rolls for
 * success, then epic failure. On success GhostSpawn brings the dead sim out invisible at the urn,
 * and OnSpellSuccess turns it into a PermaZombie, boosts friendship, queues a linked BeReanimated
 * and plays a joint climb-out. ShowZombie makes the sim visible at animation event 201.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Objects.Alchemy
{
    public abstract partial class MagicWand
    {
        public sealed class CastReanimate : Interaction<Sim, Urnstone>
        {
            private sealed class Definition : InteractionDefinition<Sim, Urnstone, CastReanimate>, IOverridesVisualType, IHasTraitIcon, IHasMenuPathIcon
            {
                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { MagicWand.LocalizeString(isFemale, "CastSpell", new object[0]) +
                        Localization.Ellipsis };
                }

                protected override bool Test(Sim actor, Urnstone target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!actor.HasTrait(TraitNames.WitchHiddenTrait))
                    {
                        return false;
                    }

                    if (!MagicWand.HasWand(actor))
                    {
                        return false;
                    }

                    // Reanimation needs Spellcasting of at least kSpellLevels[10].
                    if (actor.SkillManager.GetSkillLevel(SkillNames.Spellcasting) < kSpellLevels[10])
                    {
                        return false;
                    }

                    Urnstone urn = target;
                    if (urn == null)
                    {
                        return false;
                    }

                    // A missing description and a child-or-younger sim fail with a tooltip, while
                    // a pet or a sim whose instantiated copy is dying fail without one.
                    if (urn.DeadSimsDescription == null)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/ActorSystems/OccultWitch:SimMovedOn", new object[0]));
                        return false;
                    }
                    else if (urn.DeadSimsDescription.ChildOrBelow)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/ActorSystems/OccultWitch:ReviveDead", new object[0]));
                        return false;
                    }
                    else if (urn.DeadSimsDescription.IsPet)
                    {
                        return false;
                    }
                    else if (urn.DeadSimsDescription.CreatedSim != null && urn.DeadSimsDescription.CreatedSim.IsDying())
                    {
                        return false;
                    }

                    return true;
                }

                public InteractionVisualTypes GetVisualType
                {
                    get { return InteractionVisualTypes.Trait; }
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

            public static readonly InteractionDefinition Singleton = new Definition();

            [Tunable]
            [TunableComment("Amount that this spell drains from motives.  Range: 0-200")]
            private static float kMotiveDrain = 30.0f;

            [Tunable]
            [TunableComment("The radius to route to before casting the spell. 0.0+")]
            private static float kRoutingDistance = 2f;

            [Tunable]
            [TunableComment("Amount that Friendly STC will be increased between the caster and the reanimated Sim.  This will increase LTR as well.")]
            private static float kRelationshipBoostWithZombie = 20f;

            private MagicWand mWand;
            private VisualEffect mSpellEffect;
            /// <summary>
            /// Smoke at the grave, created only on success and disposed in Cleanup.
            /// </summary>
            public VisualEffect mSmokeEffect;

            public override ThumbnailKey GetIconKey()
            {
                return new ThumbnailKey(ResourceKey.CreatePNGKey("w_cast_spell", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7)), ThumbnailSize.Large);
            }
            protected override bool Run()
            {
                bool castSucceeded = false;

                // Ensures the skill exists so the cast below yields a skill object for choosing
                // the wand and for the roll.
                Actor.SkillManager.AddElement(SkillNames.Spellcasting);

                SpellcastingSkill skill = Actor.SkillManager.GetElement(SkillNames.Spellcasting) as SpellcastingSkill;

                mWand = MagicWand.GetWandToUse(Actor, skill);

                if (mWand == null)
                {
                    return false;
                }

                mWand.PrepareForUse(Actor);

                // There is no inventory case: the caster always routes to the urn, and failing
                // that ends the interaction before StandardEntry.
                if (!Actor.RouteToPointRadius(Target.Position, kRoutingDistance))
                {
                    return false;
                }

                StandardEntry();
                BeginCommodityUpdates();
                // Reuses the FireIceBlast state machine; the success path later replaces it with
                // the climb-out state machine.
                EnterStateMachine("FireIceBlast", "Enter", "x");

                if (mWand is MagicHands)
                {
                    SetParameter("noWand", true);
                }
                else
                {
                    SetParameter("noWand", false);
                }

                SetActor("wand", mWand);
                SetParameter("isSkilled", skill.SkillLevel >= kExpertLevel);

                // Animation events 101, 102 and 103 each start their wand effect at most once.
                AddOneShotScriptEventHandler(101, ShowSuccessVfx);
                AddOneShotScriptEventHandler(102, ShowFailVfx);
                AddOneShotScriptEventHandler(103, ShowEpicFailVfx);

                // Fatigue is drained before the roll, so failed casts cost the same.
                DrainMotives();

                // Epic failure is rolled only after the success roll misses; a success chance of
                // 0.7 and an epic-fail chance of 0.2 give 0.3 × 0.2 = 0.06 overall.
                if (RandomUtil.RandomChance(mWand.SuccessChance(Actor, SpellType.Reanimate, skill.SkillLevel)))
                {
                    castSucceeded = true;
                    AnimateSim("SuccessIdle");
                    AnimateSim("Success");
                    OnSpellSuccess();
                }
                else if (RandomUtil.RandomChance(mWand.EpicFailChance(Actor)))
                {
                    castSucceeded = false;
                    AnimateSim("EpicFail");
                    OnSpellEpicFailure();
                }
                else
                {
                    castSucceeded = false;
                    AnimateSim("Fail");
                }

                // Sent for every outcome that reached the animation.
                EventTracker.SendEvent(EventTypeId.kCastSpell, Actor);

                EndCommodityUpdates(castSucceeded);
                StandardExit();

                return castSucceeded;
            }

            private void DrainMotives()
            {
                mWand.DrainMotive(Actor, CommodityKind.MagicFatigue, -kMotiveDrain);
            }

            /// <summary>
            /// Whether the revival steps run is decided by Target.MyGhost after GhostSpawn. When it
            /// is null, only the two events at the end are sent, with a null sim.
            /// </summary>
            private void OnSpellSuccess()
            {
                GhostSpawn();
                Sim sim = Target.MyGhost;

                if (sim != null)
                {
                    // The grave smoke is kept in mSmokeEffect so Cleanup can stop it.
                    mSmokeEffect = VisualEffect.Create("ep7WandReAnimationGrave_main");
                    mSmokeEffect.SetPosAndOrient(Target.Position, Target.ForwardVector, new Vector3(0, 1, 0));
                    mSmokeEffect.Start();

                    // The ghost becomes a sim again and gets the PermaZombie buff, with the spell
                    // as its origin.
                    Target.GhostToSim(sim, false, false);
                    sim.BuffManager.AddElement(BuffNames.PermaZombie, Origin.FromSpell);

                    // Friendly STC and LTR between caster and zombie are raised by
                    // kRelationshipBoostWithZombie, which is 20 with the default tunable.
                    Relationship relationship = Relationship.Get(Actor, sim, true);
                    relationship.UpdateSTCAndLTR(Actor, sim, CommodityTypes.Friendly, kRelationshipBoostWithZombie);

                    // BeReanimated is queued next on the zombie at CriticalNPCBehavior priority
                    // and linked back to this cast, so it is the zombie's next interaction.
                    MagicWand.BeReanimated instance = MagicWand.BeReanimated.Singleton.CreateInstance(sim, sim,
                        new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, false) as MagicWand.BeReanimated;

                    instance.LinkedInteractionInstance = this;
                    sim.InteractionQueue.AddNext(instance);

                    // mCurrentStateMachine is replaced by a ReanimationClimbOut machine acquired
                    // on the zombie as x. The caster then joins as y, and both play Exit together.
                    mCurrentStateMachine = StateMachineClient.Acquire(sim, "ReanimationClimbOut", AnimationPriority.kAPCriticalNpcIdle);
                    mCurrentStateMachine.SetActor("x", sim);
                    mCurrentStateMachine.EnterState("x", "Enter");

                    SetActorAndEnter("y", Actor, "Enter");

                    // Event 201 makes the zombie visible; until then it stays at the zero opacity
                    // GhostSpawn gave it.
                    AddOneShotScriptEventHandler(201, ShowZombie);
                    AnimateJoinSims("Exit");
                }

                EventTracker.SendEvent(EventTypeId.kCastReanimation, Actor, sim);
                EventTracker.SendEvent(EventTypeId.kZombieMaster, Actor, sim);
            }

            private void OnSpellEpicFailure()
            {
                // An epic failure gives the caster the Zombie buff instead.
                Actor.BuffManager.AddElement(BuffNames.Zombie, Origin.FromSpell);
            }

            private void ShowSuccessVfx(StateMachineClient sender, IEvent evt)
            {
                mSpellEffect = VisualEffect.Create("ep7WandReAnimation_main");
                mSpellEffect.ParentTo(mWand, Slot.Handfx_RH);
                mSpellEffect.Start();
            }

            private void ShowFailVfx(StateMachineClient sender, IEvent evt)
            {
                mSpellEffect = VisualEffect.Create("ep7WandFail_main");
                mSpellEffect.ParentTo(mWand, Slot.Handfx_RH);
                mSpellEffect.Start();
            }

            private void ShowEpicFailVfx(StateMachineClient sender, IEvent evt)
            {
                mSpellEffect = VisualEffect.Create("ep7WandReAnimationCriticalFail_main");
                mSpellEffect.ParentTo(mWand, Slot.Handfx_RH);
                mSpellEffect.Start();
            }

            /// <summary>
            /// Releases the wand, then stops and disposes both effects; either may be null
            /// depending on how far Run got.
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

                //Clean up dustcloud vfx too if it should exist.
                if (mSmokeEffect != null)
                {
                    mSmokeEffect.Stop();
                    mSmokeEffect.Dispose();
                    mSmokeEffect = null;
                }

                base.Cleanup();
            }

            /// <summary>
            /// Puts the urn's dead sim in the world at the urn, invisible. Returns false only when
            /// the urn or its description is missing.
            /// </summary>
            private bool GhostSpawn()
            {
                Urnstone urn = Target;
                if (urn != null && urn.DeadSimsDescription != null)
                {
                    Sim ghost;
                    // With no ghost yet, the description joins the NPC household and is
                    // instantiated at the origin, then moved to the urn below.
                    if (urn.MyGhost == null)
                    {
                        Household.NpcHousehold.Add(urn.DeadSimsDescription);
                        ghost = urn.DeadSimsDescription.Instantiate(Vector3.Zero);
                    }
                    else
                    {
                        // An existing ghost has all interactions cancelled, and this waits tick by
                        // tick until its queue is empty before repositioning it.
                        ghost = urn.MyGhost;
                        ghost.InteractionQueue.CancelAllInteractions();
                        while (ghost.InteractionQueue.Count > 0)
                        {
                            Simulator.Sleep(1u);
                        }
                    }
                    // Opacity 0 hides the sim right away until ShowZombie sets it back to 1.
                    ghost.SetOpacity(0f, 0f);
                    // The sim is greeted on the urn's lot before being placed at the urn, facing
                    // the urn's forward direction.
                    ghost.GreetSimOnLot(Target.LotCurrent);
                    ghost.SetPosition(urn.Position);
                    ghost.SetForward(urn.ForwardVector);
                    return true;
                }
                return false;
            }

            private void ShowZombie(StateMachineClient sender, IEvent evt)
            {
                Target.MyGhost.SetOpacity(1f, 0f);
            }
        }

        /// <summary>
        /// Occupies the revived sim: Test always passes, and Run stays in DoLoop with
        /// ExitReason.Default, then ends its commodity updates as successful and always returns
        /// true.
        /// </summary>
        private sealed class BeReanimated : Interaction<Sim, Sim>
        {
            public sealed class Definition : SoloSimInteractionDefinition<BeReanimated>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                StandardEntry();
                BeginCommodityUpdates();

                DoLoop(ExitReason.Default);

                EndCommodityUpdates(true);
                StandardExit();
                return true;
            }
        }
    }
}
