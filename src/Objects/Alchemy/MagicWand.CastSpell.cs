/*
 * Implements spellcasting with a wand: a solo practice action that can also be performed for tips,
 * an abstract two-party cast, the matching passive role for the target, and the good luck and love
 * charm spells. For a cast on another sim, CastSpell.Run queues BeTargetOfSpell on the target and
 * creates a social jig. It then hands that jig to the target and waits until the target's route to
 * side B sets RouteComplete, and only then routes the caster to side A. The success and epic-fail
 * rolls are made before any animation. Animation events 101 to 103 then start the matching
 * effects, and the subclass hooks DrainMotives, OnSpellSuccess and OnSpellEpicFailure apply the
 * outcome. Cleanup destroys the jig, releases the wand and stops any effects that were created.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Pools;
using Sims3.Metadata;
using Sims3.Gameplay.Services;
namespace Sims3.Gameplay.Objects.Alchemy
{
    public abstract partial class MagicWand : GameObject, ICarryable, IBaseCarryable, ICarryableUseGenericSwipe, IPlaceableObject, IHasRouteRadius, INonPurgeableFromNPCInventory, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
    {
        #region PracticeSpellCasting

        public partial class PracticeSpellCasting : 
            Interaction<Sim, Sim>,
            IPersistPostLoad, IPerformForTipsInteraction
        {
            /// <summary>
            /// Menu definition for solo spell practice; the forTips flag switches between plain
            /// practice and casting for tips, which changes the displayed name and where the action
            /// is allowed.
            /// </summary>
            public sealed class Definition : SoloSimInteractionDefinition<PracticeSpellCasting>, IOverridesVisualType, IHasTraitIcon
            {
                /// <summary>
                /// Set only by the constructors and exposed through CastingForTips; the
                /// parameterless constructor leaves it false.
                /// </summary>
                bool mCastingForTips;

                public Definition()
                {
                    mCastingForTips = false;
                }

                public Definition(bool forTips)
                {
                    mCastingForTips = forTips;
                }

                /// <summary>
                /// Rejects a sim without the witch trait, a sim swimming in a pool, or one for
                /// which HasWand is false. Each check returns false without setting a greyed-out
                /// tooltip.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!a.HasTrait(TraitNames.WitchHiddenTrait))
                    {
                        return false;
                    }

                    if (a.Posture is SwimmingInPool)
                    {
                        return false;
                    }

                    if (HasWand(a) == false)
                    {
                        return false;
                    }

                    // Plain practice passes here anywhere; the tips variant also needs the actor
                    // outdoors or on a community lot. For example, tips indoors on a residential
                    // lot fails, while practice there passes.
                    return mCastingForTips == false || (a.IsOutside || a.LotCurrent.IsCommunityLot);
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    // Reads the flag from the pair's own definition, not from this instance, so
                    // each listed variant gets its own label.
                    Definition def = iop.InteractionDefinition as Definition;
                    if (def.CastingForTips)
                    {
                        return LocalizeString(actor.IsFemale, "SpellcastForTips");
                    }
                    else
                    {
                        return LocalizeString(actor.IsFemale, "PracticeSpellcasting");
                    }
                }

                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
                {
                    // Whatever definition this is, only the non-tips variant is offered in the
                    // menu for the target.
                    results.Add(new InteractionObjectPair(new Definition(false), target));
                }

                #region Visual Type

                public InteractionVisualTypes GetVisualType
                {
                    get { return InteractionVisualTypes.Trait; }
                }

                public ResourceKey GetTraitIcon(Sim actor, GameObject target)
                {
                    // Uses the same trait icon as the other spellcasting definitions, looked up in
                    // the EP5 resource group.
                    return ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5));
                }

                public bool CastingForTips
                {
                    get { return mCastingForTips; }
                }
                #endregion
            }
            #region Data
            /// <summary>
            /// Built with the parameterless constructor, so this shared definition is the plain
            /// practice variant.
            /// </summary>
            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Reaction broadcaster settings for sims watching a spellcasting-for-tips performance.
            /// </summary>
            [Tunable, TunableComment("Broadcaster for reacting to Spellcasting for tips.")]
            private static ReactionBroadcasterParams kSpellcastingBroadcasterParams = new ReactionBroadcasterParams();

            /// <summary>
            /// Upper bound, in sim minutes, on how long a performer lingers for final tips after
            /// finishing.
            /// </summary>
            [Tunable, TunableComment("The longest possible time in minutes that a performer sim will wait for final tips when finished performing for tips.")]
            private static float kLongestTimeMinutesPerformerWaitsForTips = 60.0f;


            /// <summary>
            /// Base tip per performer level; GiveTip multiplies it by PerformerLevel before adding
            /// random spread.
            /// </summary>
            [TunableComment("Base Amount of money given per tipper per performer's level")]
            [Tunable]
            private static int kTipMoneyPerLevel = 10;

            /// <summary>
            /// Pool of success effects for practice casts; ShowCastVfx picks one at random on each
            /// successful roll.
            /// </summary>
            private string[] kVfxNames = new string[]
                {
                    "ep7WandPracticeSparkles_main", "ep7WandPracticeSmoke_main", "ep7WandPracticeGlyphs_main",
                    "ep7WandPracticePyrotechnics_main", "ep7WandPracticePrestidigitation_main"
                };

            #endregion

            /// <summary>
            /// Walks the tipper to the tip jar, plays a tip animation, then computes the amount and
            /// moves the money. It returns false when there is no jar or the route fails, and true
            /// once a tip is given.
            /// </summary>
            public bool GiveTip(Sim tipper)
            {
                if (mTipJar == null)
                {
                    return false;
                }

                // The destination is any spot at least 1.25 units from the jar, inside a cone of
                // pi radians about the jar's forward vector. The tipper may face any way, and
                // spots are spaced 0.1 apart so several tippers can line up.
                Route route = tipper.CreateRoute();
                RouteDestinations.RadialRangeDestination destination = new RouteDestinations.RadialRangeDestination();
                destination.mCenterPoint = mTipJar.Position;
                destination.mConeVector = mTipJar.ForwardVector;
                destination.mFacingPreference = RouteOrientationPreference.AnyAngle;
                destination.mfConeAngle = (float)Math.PI;
                destination.mfMinRadius = 1.25f;
                destination.mfPreferredSpacing = 0.1f;
                destination.mTargetObject = mTipJar;
                route.AddDestination(destination);

                route.SetValidRooms(0ul);

                // don't interrupt me!
                route.ExitReasonsInterrupt &= ~(int)ExitReason.MyOtherPartyLeft;

                // Planned only after the destination and the interrupt mask are set, so the plan
                // honours both.
                route.Plan();

                if (tipper.DoRoute(route))
                {
                    tipper.PlaySoloAnimation("a2o_guitar_tip_x", true);

                    // Example: PerformerLevel 5 gives 50. The random spread is 37.5 to 62.5,
                    // truncated to an int, and the extra one below makes it about 38 to 63. At
                    // level 0 the base is 0, so the tip is exactly 1.
                    int tip = (this.PerformerLevel * kTipMoneyPerLevel);
                    tip = (int)RandomUtil.GetDouble(tip * 0.75, tip * 1.25);

                    // add one to make sure not to have a tip of zero
                    tip += 1;

                    // A selectable tipper pays from its own funds. A non-selectable tipper's tip
                    // is credited to Target and added to mTotalTipsReceived, so only those tips
                    // reach the running total.
                    if (tipper.IsSelectable)
                    {
                        tipper.ModifyFunds(-tip);
                    }
                    else
                    {
                        Target.ModifyFunds(tip);
                        mTotalTipsReceived += tip;
                    }

                    // Records the tip amount as an incremental got-tips event for the performing
                    // Actor.
                    EventTracker.SendEvent(
                        new IncrementalEvent(EventTypeId.kGotTips, Actor, null, tip));

                    return true;
                }

                return false;
            }

            /// <summary>
            /// Animation event handler for practice casts. It first stops and disposes any previous
            /// effect, so at most one random effect exists at a time.
            /// </summary>
            private void ShowCastVfx(StateMachineClient sender, IEvent evt)
            {
                if (mRandomEffect != null)
                {
                    mRandomEffect.Stop();
                    mRandomEffect.Dispose();
                    mRandomEffect = null;
                }

                SpellcastingSkill skill = Actor.SkillManager.GetElement(SkillNames.Spellcasting) as SpellcastingSkill;

                // The roll reuses the good luck charm's difficulty at the actor's current
                // spellcasting level. Success plays a random effect at the actor's position,
                // facing its forward direction.
                if (RandomUtil.RandomChance(mWand.SuccessChance(Actor, SpellType.GoodLuckCharm, skill.SkillLevel)))
                {
                    mRandomEffect = VisualEffect.Create(RandomUtil.GetRandomStringFromList(kVfxNames));
                    mRandomEffect.SetPosAndOrient(Actor.Position, Actor.ForwardVector, Vector3.UnitY);
                    mRandomEffect.Start();
                }
                else
                {
                    // On a failed roll the fail effect is attached to the wand's top joint instead
                    // of placed in the world.
                    mRandomEffect = VisualEffect.Create("ep7WandFail_main");
                    mRandomEffect.ParentTo(mWand, MagicWand.kWandTopJoint);
                    mRandomEffect.Start();
                }
            }

            /// <summary>
            /// After a load, a surviving watch broadcaster means a tips performance was running, so
            /// the while-playing interactions are registered again.
            /// </summary>
            public void PersistPostLoad()
            {
                if (mWatchBroadcaster != null)
                {
                    AddWhilePlayingInteractions();
                }
            }
        }
        #endregion

        #region CastSpell
        /// <summary>
        /// Shared flow for every wand spell. Subclasses supply the spell type, animation state,
        /// effect names and the drain, success and epic-failure hooks, and Run orders them.
        /// </summary>
        public abstract class CastSpell : Interaction<Sim, Sim>, IAllowLuckyBuff
        {
            #region Data
            /// <summary>
            /// If the caster waits over 15 minutes within this distance of the jig, it is sent to
            /// walk out to exactly this radius.
            /// </summary>
            private static float kDistanceToForceRouteAway = 2f;

            /// <summary>
            /// Compared squared in Run: a caster more than 5 units (25 squared) from the target
            /// first routes to within 5 of it.
            /// </summary>
            private static float kCloseEnoughToPlaceJig = 5f;
            #endregion

            /// <summary>
            /// Created in Run and destroyed in Cleanup. For two-sim casts the same jig is handed to
            /// the target's BeTargetOfSpell.
            /// </summary>
            private SocialJig mJig;
            protected MagicWand mWand;
            private VisualEffect mSpellEffect;
            private VisualEffect mHitEffect;
            /// <summary>
            /// Both flags are rolled in Run before AdditionalInteractionPreparation, so overrides
            /// and later hooks can read the outcome. The epic flag is rolled only after a failed
            /// success roll.
            /// </summary>
            protected bool mSpellCastingSucceeded = false;
            protected bool mSpellCastingEpiclyFailed = false;

            #region Virtuals
            /// <summary>
            /// Drives SpellLevel's lookup and the haunting curse urn check in Run.
            /// </summary>
            protected abstract SpellType TypeOfSpell { get; }

            /// <summary>
            /// Animation state played between entering the state machine and the Success, Epic or
            /// Fail state.
            /// </summary>
            protected abstract string JazzStateName { get; }

            protected abstract string SuccessVfxName { get; }

            protected abstract string EpicFailVfxName { get; }

            protected abstract string HitVfxName { get; }

            protected abstract void DrainMotives();
            protected abstract void OnSpellSuccess();
            protected abstract void OnSpellEpicFailure();

            /// <summary>
            /// Default difficulty: the entry of kSpellLevels indexed by the spell type's integer
            /// value. It is fed to SuccessChance in Run.
            /// </summary>
            protected virtual int SpellLevel
            {
                get { return kSpellLevels[(int)TypeOfSpell]; }
            }

            /// <summary>
            /// When an override returns false, a roll that came up epic is played as an ordinary
            /// failure instead.
            /// </summary>
            protected virtual bool EpicFailureAllowed()
            {
                return true;
            }

            /// <summary>
            /// Runs after the rolls and before StandardEntry. Returning false makes Run return
            /// false after the jig is already placed, and Cleanup still destroys it.
            /// </summary>
            protected virtual bool AdditionalInteractionPreparation()
            {
                return true;
            }
            #endregion

            /// <summary>
            /// Shared availability test for casting on a sim. Each check returns false at the first
            /// failure without setting a tooltip, and true only if all pass.
            /// </summary>
            internal static bool CommonSpellTests(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (!a.HasTrait(TraitNames.WitchHiddenTrait))
                {
                    return false;
                }

                // can't socialize with bots
                if (target.SimDescription.IsEP11Bot)
                {
                    return false;
                }

                // present posture doesn't allow social
                if (!a.Posture.AllowsNormalSocials())
                {
                    return false;
                }
                // target's posture doesn't allow socials nor targeting
                if (!target.Posture.AllowsNormalSocials())
                {
                    return false;
                }
                // skip social if show socials is toggled off on Sim
                if (!a.SimDescription.ShowSocialsOnSim)
                {
                    return false;
                }
                // skip the checks below is target is a zombie, From SetTargetBy in InteractionSubject.cs
                if (!target.SimDescription.IsZombie)
                {
                    // skip social if show socials is toggled off on target
                    if (!target.SimDescription.ShowSocialsOnSim)
                    {
                        return false;
                    }
                    // skip social if template sim isn't available for socializing, example restuarant
                    if (!target.CanBeSocializedWith)
                    {
                        return false;
                    }
                    // skip social if sim isn't available for socializing, example restuarant
                    if (!a.CanBeSocializedWith)
                    {
                        return false;
                    }
                }

                // target is serving someone else?
                if (SocialComponent.IsInServicePreventingSocialization(target))
                {
                    return false;
                }

                // target is a shopkeeper
                if (target.SimDescription.AssignedRole != null)
                {
                    // Any of these five merchant role types on the target blocks the cast.
                    if (target.SimDescription.AssignedRole.Type == Role.RoleType.LocationMerchant
                        || target.SimDescription.AssignedRole.Type == Role.RoleType.GenericMerchant
                        || target.SimDescription.AssignedRole.Type == Role.RoleType.PetStoreMerchant
                        || target.SimDescription.AssignedRole.Type == Role.RoleType.HobbyShopMerchant
                        || target.SimDescription.AssignedRole.Type == Role.RoleType.PotionShopMerchant)
                    {
                        return false;
                    }
                }

                // target is a grim reaper
                if (target.Service != null && target.Service is GrimReaper)
                {
                    return false;
                }

                // target's current interaction prevents socializing?
                IPreventSocialization preventSocializationOwnerInteraction =
                    target.CurrentInteraction as IPreventSocialization;
                // Only applies when the target's current interaction implements
                // IPreventSocialization; that interaction then decides for this actor and target.
                if (preventSocializationOwnerInteraction != null)
                {
                    if (!preventSocializationOwnerInteraction.SocializationAllowed(a, target))
                    {
                        return false;
                    }
                }

                // can't socialize with children or pets
                if (target.SimDescription.ChildOrBelow || target.SimDescription.IsPet)
                {
                    // Children or younger and pets can never be targeted, whatever the earlier
                    // checks allowed.
                    return false;
                }

                // A wand already in a containment slot is enough. Only when none is slotted does
                // the broader HasWand check decide.
                List<MagicWand> wands = a.GetContainedObjectList<MagicWand>(a.GetContainmentSlots());
                if (wands.Count == 0)
                {
                    if (!HasWand(a))
                    {
                        return false;
                    }
                }

                return true;
            }

            public override ThumbnailKey GetIconKey()
            {
                ResourceKey resourceKey = ResourceKey.CreatePNGKey("w_cast_spell", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5));
                return new ThumbnailKey(resourceKey, ThumbnailSize.Medium);
            }

            /// <summary>
            /// Main flow: pick the wand and queue the target's half, then build and place the jig.
            /// After that it routes both sims, rolls the outcome, animates, applies hooks and
            /// events, and returns whether the spell succeeded.
            /// </summary>
            protected override bool Run()
            {
                bool succeeded = true;

                long timestamp = SimClock.CurrentTicks;
                BeTargetOfSpell targetInteraction = null;

                // The skill element is added before it is read, so GetWandToUse and the rolls get
                // a skill level even for a first-time caster.
                Actor.SkillManager.AddElement(SkillNames.Spellcasting);
                SpellcastingSkill skill = Actor.SkillManager.GetElement(SkillNames.Spellcasting) as SpellcastingSkill;
                mWand = GetWandToUse(Actor, skill);
                if (mWand == null)
                {
                    return false;
                }

                // Paired with FinishUsing in Cleanup, which runs even when Run returns early after
                // this point.
                mWand.PrepareForUse(Actor);

                if (Actor != Target)
                {
                    // The target's half is queued next in its queue and linked back to this
                    // interaction and caster, but only if the caster has no pending exit reason.
                    // The jig is handed over later, once it exists.
                    if (!Actor.HasExitReason())
                    {
                        targetInteraction =
                            BeTargetOfSpell.Singleton.CreateInstance(Actor, Target, GetPriority(), false, false) as BeTargetOfSpell;

                        targetInteraction.LinkedInteractionInstance = this;
                        targetInteraction.Caster = Actor;
                        Target.InteractionQueue.AddNext(targetInteraction);
                    }
                    else
                    {
                        return false;
                    }

                    // Example: at 6 units apart, 36 exceeds 25, so the caster first routes to
                    // within 5 units of the target and gives up if that route fails.
                    if (Actor.GetDistanceToObjectSquared(Target) > kCloseEnoughToPlaceJig * kCloseEnoughToPlaceJig)
                    {
                        if (!Actor.RouteToPointRadius(Target.Position, kCloseEnoughToPlaceJig))
                        {
                            return false;
                        }
                    }

                    // Two-person jig with both sims registered as participants.
                    mJig = GlobalFunctions.CreateObjectOutOfWorld("castSpell_jig", ProductVersion.EP5) as SocialJig;
                    mJig.RegisterParticipants(Actor, Target);
                }
                else
                {
                    // Solo practice jig with no second participant.
                    mJig = GlobalFunctions.CreateObjectOutOfWorld("practiceSpell_jig", ProductVersion.EP5) as SocialJig;
                    if (mJig == null)
                    {
                        return false;
                    }

                    mJig.RegisterParticipants(Actor, null);
                }

                // Zero opacity keeps the jig invisible while it is positioned and used.
                mJig.SetOpacity(0.0f, 0.0f);

                // find a good location to place jig. There's a known flaw with FindGoodLocationNearby, it doesn't
                // take into account props or effects with bounding boxes in the world, and we need to know where
                // to place the jig before we get to it
                Vector3 sourcePos = Actor.Position;
                Vector3 sourceForward = Actor.ForwardVector;
                // Searches near the caster's position and facing for a spot the jig fits; if none
                // is found the cast is abandoned.
                if (!GlobalFunctions.FindGoodLocationNearby(mJig, ref sourcePos, ref sourceForward))
                {
                    return false;
                }

                mJig.SetPosition(sourcePos);
                mJig.SetForward(sourceForward);
                mJig.AddToWorld();

                // The caster waits for the target to reach side B, since the target's Run sets
                // RouteComplete only after its route succeeds. The wait ends early on a default
                // exit reason.
                if (Actor != Target)
                {
                    targetInteraction.Jig = mJig as SocialJigTwoPerson;
                    while (mJig.RouteComplete == false && Actor.HasExitReason(ExitReason.Default) == false)
                    {
                        // After 15 sim minutes of waiting, a caster standing closer than 2 units
                        // to the jig walks out to 2 units so the jig can position it plainly.
                        if (SimClock.ConvertFromTicks(SimClock.CurrentTicks - timestamp, TimeUnit.Minutes) > 15f)
                        {
                            if (Actor.GetDistanceToObject(mJig) < kDistanceToForceRouteAway)
                            {
                                // We're taking a long time, and too close. Go away so that the
                                // jig can position us obviously.
                                Actor.RouteToObjectRadialRange(mJig, kDistanceToForceRouteAway, kDistanceToForceRouteAway);
                            }
                        }

                        // Yields each pass so the target's routing can progress.
                        Simulator.Sleep(0);
                    }
                }

                // Caster takes side A of the jig; on failure Run ends with false and Cleanup
                // tidies up.
                succeeded = Actor.DoRoute(mJig.RouteToJigA(Actor));
                if (!succeeded)
                {
                    return false;
                }

                // Success chance comes from the wand, using this spell's level and the caster's
                // skill level. The epic-fail roll happens only when that roll fails.
                mSpellCastingSucceeded = (RandomUtil.RandomChance(mWand.SuccessChance(Actor, SpellLevel, skill.SkillLevel)));
                if (!mSpellCastingSucceeded)
                {
                    mSpellCastingEpiclyFailed = RandomUtil.RandomChance(mWand.EpicFailChance(Actor));
                }

                succeeded = AdditionalInteractionPreparation();
                if (!succeeded)
                {
                    return false;
                }

                StandardEntry();
                BeginCommodityUpdates();
                // Solo casts use the solo state machine with only actor x; social casts also bind
                // the target as actor y.
                if (Actor == Target)
                {
                    EnterStateMachine("SpellcastingSolo", "Enter", "x");
                }
                else
                {
                    EnterStateMachine("SpellcastingSocial", "Enter", "x");
                    SetActor("y", Target);
                }

                // MagicHands counts as casting without a wand, so the animation takes its no-wand
                // path.
                if (mWand is MagicHands == true)
                {
                    SetParameter("noWand", true);
                }
                else
                {
                    SetParameter("noWand", false);
                }

                SetActor("wand", mWand);
                // Expert casters, at or above kExpertLevel, get the skilled animation variant.
                SetParameter("isSkilled", (skill.SkillLevel >= kExpertLevel));

                // One-shot handlers for the animation's events 101, 102 and 103, which show the
                // success, fail or epic-fail effects as the animation reaches them.
                AddOneShotScriptEventHandler(101u, new SacsEventHandler(ShowSuccessVfx));
                AddOneShotScriptEventHandler(102u, new SacsEventHandler(ShowFailVfx));
                AddOneShotScriptEventHandler(103u, new SacsEventHandler(ShowEpicFailVfx));

                AnimateSim(JazzStateName);

                // Drains after the spell state plays and before the outcome state is chosen.
                DrainMotives();

                // If hunger sits at or below its minimum after the drain, a died-from-casting
                // event is sent. This does not change the outcome below.
                if (Actor.Motives.GetValue(CommodityKind.Hunger) <= Actor.Motives.GetMin(CommodityKind.Hunger))
                {
                    EventTracker.SendEvent(EventTypeId.kDiedFromCastingSpell, Actor);
                }

                // one scenario we have to check here, Haunting Curse spell without a valid urn to trigger a transform
                // in the below successful check
                bool fakeFailCondition = false;
                // Haunting curse counts as failed unless some urnstone holds a dead sim's
                // description and has no ghost yet; the first such urn clears the flag.
                if (TypeOfSpell == SpellType.HauntingCurse)
                {
                    fakeFailCondition = true;

                    // check if the urn exists
                    if (Queries.CountObjects<Urnstone>() > 0u)
                    {
                        foreach (Urnstone urn in Queries.GetObjects<Urnstone>())
                        {
                            if (urn.DeadSimsDescription != null && urn.MyGhost == null)
                            {
                                fakeFailCondition = false;
                                break;
                            }
                        }
                    }
                }

                // Example: a successful roll on a haunting curse with no eligible urn skips both
                // the success and epic branches and falls through to the plain failure with the
                // notice.
                if (mSpellCastingSucceeded == true && !fakeFailCondition)
                {
                    AnimateSim("Success");

                    OnSpellSuccess();
                }
                else if (EpicFailureAllowed() == true && (mSpellCastingEpiclyFailed == true && !fakeFailCondition))
                {
                    // An epic result needs the subclass to allow it, a rolled epic, and no
                    // haunting curse shortfall.
                    succeeded = false;

                    AnimateSim("Epic");

                    OnSpellEpicFailure();
                }
                else
                {
                    // Plain failure covers a failed roll without an epic, an epic the subclass
                    // disallows, and a haunting curse with no eligible urn even after a successful
                    // roll.
                    succeeded = false;

                    AnimateSim("Fail");

                    if (fakeFailCondition == true)
                    {
                        // show a dialog to indicate the player it has to map an urn
                        string msg = Localization.LocalizeString(Actor.IsFemale, "Gameplay/Excel/Notifications/Notifications:NoUrns");
                        // The no-urns notice appears only for the haunting curse case, as a
                        // debug-alert style notification on the caster.
                        StyledNotification.Format notification = new StyledNotification.Format(msg, Actor.ObjectId, StyledNotification.NotificationStyle.kDebugAlert);
                        StyledNotification.Show(notification);
                    }
                }

                // The cast event is sent for every outcome that reaches this point, success or
                // not.
                EventTracker.SendEvent(EventTypeId.kCastSpell, Actor);

                // Commodity updates end with the outcome, so failed and epic-failed casts report
                // false.
                EndCommodityUpdates(succeeded);
                StandardExit();

                return succeeded;
            }

            /// <summary>
            /// Releases everything Run may have created, in any state Run left it: the jig, the
            /// wand's use and both effects. It then defers to the base cleanup.
            /// </summary>
            public override void Cleanup()
            {
                if (mJig != null)
                {
                    mJig.Destroy();
                    mJig = null;
                }

                if (mWand != null)
                {
                    // Matches the PrepareForUse call in Run; skipped when Run ended before a wand
                    // was chosen.
                    mWand.FinishUsing(Actor);
                }

                if (mSpellEffect != null)
                {
                    mSpellEffect.Stop();
                    mSpellEffect.Dispose();
                    mSpellEffect = null;
                }

                if (mHitEffect != null)
                {
                    mHitEffect.Stop();
                    mHitEffect.Dispose();
                    mHitEffect = null;
                }

                base.Cleanup();
            }

            #region Event Handlers
            /// <summary>
            /// On success the spell effect rides the wand tip and the hit effect lands on the
            /// target's pelvis. In a self cast that target is the caster.
            /// </summary>
            protected virtual void ShowSuccessVfx(StateMachineClient sender, IEvent evt)
            {
                mSpellEffect = VisualEffect.Create(SuccessVfxName);
                mSpellEffect.ParentTo(mWand, MagicWand.kWandTopJoint);
                mSpellEffect.Start();

                mHitEffect = VisualEffect.Create(HitVfxName);
                mHitEffect.ParentTo(Target, Sim.FXJoints.Pelvis);
                mHitEffect.Start();
            }

            /// <summary>
            /// Plain failure shows only the shared fail effect on the wand tip, with no hit effect.
            /// </summary>
            protected virtual void ShowFailVfx(StateMachineClient sender, IEvent evt)
            {
                mSpellEffect = VisualEffect.Create("ep7WandFail_main");
                mSpellEffect.ParentTo(mWand, MagicWand.kWandTopJoint);
                mSpellEffect.Start();
            }

            /// <summary>
            /// On an epic failure the effect is placed at the wand tip's current position, not
            /// attached to it, and the hit effect lands on the caster's own pelvis.
            /// </summary>
            protected virtual void ShowEpicFailVfx(StateMachineClient sender, IEvent evt)
            {
                mSpellEffect = VisualEffect.Create(EpicFailVfxName);
                mSpellEffect.SetPosAndOrient(mWand.GetPositionOfSlot(MagicWand.kWandTopJoint), Actor.ForwardVector, Vector3.UnitY);
                mSpellEffect.Start();

                mHitEffect = VisualEffect.Create(HitVfxName);
                mHitEffect.ParentTo(Actor, Sim.FXJoints.Pelvis);
                mHitEffect.Start();
            }
            #endregion
        }
        #endregion

        #region BeTargetOfSpell
        /// <summary>
        /// Passive half of a two-sim cast, run by the target. It is queued only by CastSpell.Run,
        /// which supplies the caster and, later, the jig.
        /// </summary>
        private sealed class BeTargetOfSpell : 
            Interaction<Sim, Sim>,
            IAllowLuckyBuff
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            #region Definition Class
            private sealed class Definition : InteractionDefinition<Sim, Sim, BeTargetOfSpell>, IUsableWhileOnFire, IUsableDuringFire, IZombieAllowedDefinition
            {
                
                /// <summary>
                /// Always passes; CastSpell's own tests decide whether the cast may happen.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
            #endregion

            #region Data
            private Sim mCaster;
            private SocialJigTwoPerson mJig;
            #endregion

            /// <summary>
            /// Write-only; set by CastSpell.Run so a failed route here can cancel the caster.
            /// </summary>
            public Sim Caster
            {
                set { mCaster = value; }
            }

            /// <summary>
            /// Write-only; assigned by the caster only after the jig is placed in the world, so it
            /// stays null until then.
            /// </summary>
            public SocialJigTwoPerson Jig
            {
                set { mJig = value; }
            }

            public override ThumbnailKey GetIconKey()
            {
                ResourceKey resourceKey = ResourceKey.CreatePNGKey("w_cast_spell", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5));
                return new ThumbnailKey(resourceKey, ThumbnailSize.Medium);
            }

            /// <summary>
            /// Waits for the jig, routes to side B, then releases the caster and holds the target
            /// in place until an exit reason arrives.
            /// </summary>
            protected override bool Run()
            {
                // Polls once per tick until the caster assigns the jig, giving up if a default
                // exit reason appears first.
                while (mJig == null)
                {
                    if (Actor.HasExitReason(ExitReason.Default))
                    {
                        return false;
                    }

                    Simulator.Sleep(1u);
                }

                // If the target cannot reach side B, the caster gets a canceled-by-script exit
                // reason and this side ends.
                if (!Actor.DoRoute(mJig.RouteToJigB(Actor)))
                {
                    mCaster.AddExitReason(ExitReason.CanceledByScript);
                    return false;
                }

                // Setting this ends the caster's wait loop in CastSpell.Run, which then routes to
                // side A.
                mJig.RouteComplete = true;

                StandardEntry();
                BeginCommodityUpdates();
                // Loops until a default exit reason, keeping the target in the jig for the
                // caster's animation.
                DoLoop(ExitReason.Default);
                
               //Buff for skeptics
                if(Actor.HasTrait(TraitNames.SupernaturalSkeptic))
                {
                    // Supernatural skeptics get the magical rubbish buff once the loop ends,
                    // whatever the spell's outcome.
                    Actor.BuffManager.AddElement(BuffNames.MagicalRubbish, Origin.FromSpell);
                }

                // Always reports success for the target's commodity updates, regardless of the
                // caster's result.
                EndCommodityUpdates(true);
                StandardExit();

                return true;
            }
        }
        #endregion

        #region CastGoodLuckCharm

        /// <summary>
        /// Good luck charm: gives the target the lucky buff on success and the caster the unlucky
        /// buff on an epic failure.
        /// </summary>
        public sealed class CastGoodLuckCharm : CastSpell, IAllowUnluckyBuff
        {

            #region Nested classes
            public class Definition : InteractionDefinition<Sim, Sim, CastGoodLuckCharm>, IOverridesVisualType, IHasTraitIcon, IHasMenuPathIcon
            {
                public override string[] GetPath(bool isFemale)
                {
                    // Places the entry under a charm submenu whose label ends with an ellipsis.
                    return new string[] { LocalizeString(isFemale, "CastCharm") + Localization.Ellipsis };
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {

                    // Hidden until the caster's spellcasting level reaches this spell's entry in
                    // kSpellLevels; the common social tests follow.
                    if (a.SkillManager.GetSkillLevel(SkillNames.Spellcasting) < kSpellLevels[(int)SpellType.GoodLuckCharm])
                    {
                        return false;
                    }

                    return CastSpell.CommonSpellTests(a, target, isAutonomous, ref greyedOutTooltipCallback);
                }

                #region Visual Type
                public InteractionVisualTypes GetVisualType
                {
                    get { return InteractionVisualTypes.Trait; }
                }

                public ResourceKey GetTraitIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5));
                }

                public ResourceKey GetPathIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5));
                }
                #endregion
            }
            #endregion

            #region DATA

            /// <summary>
            /// Shared definition used to offer this spell.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Negated when passed to DrainMotive for magic fatigue each cast. The stated range is
            /// 0 to 200.
            /// </summary>
            [Tunable]
            [TunableComment("Amount that this spell drains from motives.  Range: 0-200")]
            private static float kMotiveDrain = 10f;

            #endregion

            #region Accessors / Overrides / Mutators

            //Overrides

            #region Base

            #region Accessors / Overrides / Mutators

            //Overrides

            protected override SpellType TypeOfSpell
            {
                // Indexes kSpellLevels through SpellLevel and selects the good luck difficulty for
                // the roll.
                get { return SpellType.GoodLuckCharm; }
            }
            protected override string JazzStateName
            {
                get { return "Good Luck"; }
            }
            protected override string SuccessVfxName
            {
                get
                {
                    // A self cast uses its own success effect; casts on another sim use the
                    // standard one.
                    if (Actor == Target)
                    {
                        return "ep7WandSpellLuckSelf_main";
                    }

                    return "ep7WandSpellLuck_main";
                }
            }
            protected override string EpicFailVfxName
            {
                get { return "ep7WandSpellLuckFail_main"; }
            }
            protected override string HitVfxName
            {
                get { return "ep7WandSpellLuckHit_main"; }
            }

            #endregion

            protected override void DrainMotives()
            {
                // Passes the negated tuning value as the magic fatigue change, through the wand's
                // drain logic.
                mWand.DrainMotive(Actor, CommodityKind.MagicFatigue, -kMotiveDrain);
            }
            protected override void OnSpellSuccess()
            {
                // The buff goes to Target, which is the caster itself in a self cast.
                Target.BuffManager.AddElement(BuffNames.FeelingLucky,Origin.FromSpell);
                EventTracker.SendEvent(EventTypeId.kCastCharm, Actor, Target);
                EventTracker.SendEvent(EventTypeId.kCastGoodLuckCharm, Actor, Target);
                SpellcastingSkill skill = Actor.SkillManager.GetElement(SkillNames.Spellcasting) as SpellcastingSkill;
                // Credits light magic use to the skill when the element is present; the null check
                // skips it otherwise.
                if (skill != null)
                {
                    skill.UsedLightMagicSpell(Actor, Target);
                }
            }
            protected override void OnSpellEpicFailure()
            {
                // The unlucky buff lands on the caster, not the target.
                Actor.BuffManager.AddElement(BuffNames.FeelingUnlucky, Origin.FromSpell);
            }
            #endregion 
            #endregion
        }
        #endregion

        #region CastLoveCharm
        public sealed partial class CastLoveCharm : CastSpell
        {

            #region Accessors / Overrides / Mutators

            //Overrides

            #region Base

            #region Accessors / Overrides / Mutators

            //Overrides

            protected override SpellType TypeOfSpell
            {
                // Selects the love charm entry for SpellLevel's lookup and for the roll in Run.
                get { return SpellType.LoveCharm; }
            }
            protected override string JazzStateName
            {
                get { return "Love Charm"; }
            }
            protected override string SuccessVfxName
            {
                get
                {
                    // Self casts get their own success effect, as with the good luck charm.
                    if (Actor == Target)
                    {
                        return "ep7WandSpellLoveSelf_main";
                    }

                    return "ep7WandSpellLove_main";
                }
            }
            protected override string EpicFailVfxName
            {
                get { return "ep7WandSpellLoveFail_main"; }
            }
            protected override string HitVfxName
            {
                get { return "ep7WandSpellLoveHit_main"; }
            }

            #endregion

            protected override void DrainMotives()
            {
                // Uses the same negated-drain call on magic fatigue as the good luck charm, with
                // this class's kMotiveDrain.
                mWand.DrainMotive(Actor, CommodityKind.MagicFatigue, -kMotiveDrain);
            }
            #endregion 
            #endregion
        }
        #endregion
    }
}
