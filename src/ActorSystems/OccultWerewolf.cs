/*
 * Implements the werewolf occult for a sim, along with the werewolf interactions nested inside it.
 * When the occult is added, it gives the sim a hidden trait, the Lycanthropy skill and a werewolf
 * outfit, and it takes them away again on removal. A moonrise listener and a set of alarms drive
 * the full-moon cycle. On a full-moon night a repeating check forces the transformation or makes
 * FeralChange non-expiring, and sunrise clears FeralChange and the alarms. The nested interactions
 * share state through the OccultWerewolf record, which saves the voice pitch when the sim changes
 * form and restores it when the sim changes back. Alarm handles are reset to kInvalidHandle
 * whenever an alarm is removed, so later code can test whether an alarm is live.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Insect;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.ActorSystems
{
    /// <summary>
    /// Per-sim werewolf occult record, looked up through the sim's OccultManager. It holds the
    /// owning sim, the alarm and listener handles, and the voice pitch saved while the sim is in
    /// werewolf form.
    /// </summary>
    public class OccultWerewolf : OccultBaseClass
    {
        #region Tunables
        [Tunable, TunableComment("This is a a chance of sniff over scratch.  .5 = 50/50 chance.  .7 means 70% chance of sniff, 30% chance of Scratch")]
        public static float kChanceOfSniff = 0.6f;

        [Tunable, TunableComment("This is For Dreams and Promises Only.  The number of Sims Converted to complete the werewolf Lifetime Wish.  (This needs to be changed in loc as well)")]
        public static int kWerewolfLifetimeConverts = 5;

        [TunableComment("Athletic Skill Gain Rate while practice fighting")]
        [Tunable]
        public static float kAthleticGainRateFromPracticeFight = 5.0f;

        [Tunable, TunableComment("Min Level to be able to curse bite other Sims.")]
        public static int kMinLycanthropyToBite = 5;

        /// <summary>
        /// Used only by TransformationBase on the human-to-werewolf path. Its broadcaster lives
        /// only while the HumanToWerewolf animation plays, then it is ended.
        /// </summary>
        [TunableComment("Broadcaster for reacting to Werewolf Transforming to Werewolf.")]
        [Tunable]
        static ReactionBroadcasterParams kWerewolfBroadcasterParams = new ReactionBroadcasterParams();

        /// <summary>
        /// Also used as the repeat period of the tutorial alarm. The lesson is retried every this
        /// many sim minutes until the tutorial system records it.
        /// </summary>
        [TunableComment("Range:  20-XXX Description: Number of sim minutes before the Werewolf tutorial fires after entering the world. Default = 20")]
        [Tunable]
        public static int kSimMinutesBeforeWerewolfTutorial = 20;

        /// <summary>
        /// Checked with HasAnyElement, so holding any one listed trait spares a sim the Terrified
        /// buff. This applies both on transformation and in TerrifyingHowl.
        /// </summary>
        [Tunable]
        [TunableComment("Array of Traits that TerrifyingHowl will ignore")]
        public static TraitNames[] kIgnoreTraitsForTerrified = { TraitNames.LycanthropyHuman };

        #endregion

        #region Interactions
        /// <summary>
        /// Shared run logic for both transformation directions. The direction comes from whether
        /// the Werewolf buff is present when Run starts, not from the subclass. Subclasses only set
        /// mHungerHitAmount before calling base.Run.
        /// </summary>
        public abstract class TransformationBase : Interaction<Sim, Sim>
        {
            #region Attributes
            /// <summary>
            /// Ceiling for hunger after the transformation: hunger is lowered to this value but
            /// never raised. With a ceiling of -50, hunger 30 becomes -50, while hunger -70 stays
            /// -70.
            /// </summary>
            protected float mHungerHitAmount;
            /// <summary>
            /// When true, ApplyWerewolfFormEffects removes and re-adds FeralChange, so the buff
            /// restarts with a transformation origin.
            /// </summary>
            protected bool mFeralChange = false;
            /// <summary>
            /// Set only when this run added the Werewolf transformation buff. It stays null on
            /// werewolf-to-human runs, and the null checks below skip the outfit swap calls in that
            /// case.
            /// </summary>
            protected BuffTransformation.BuffTransformationInstance mTransformationBuffInst = null;
            /// <summary>
            /// Set by OutfitIsReadyDelegate once the buff manager reports the transformed outfit
            /// ready, and polled by IdleUntilOutfitIsReady.
            /// </summary>
            protected bool mOutfitReady = false;
            #endregion
            #region Code
            protected override bool Run()
            {
                // The jetpack and robot-form handling runs before StandardEntry, and only when
                // EP11 is installed. Both are gone before the Transformation state machine is
                // entered.
                if (GameUtils.IsInstalled(ProductVersion.EP11))
                {
                    // werwolf + robot != goodtimes, so we just remove the robot frame
                    Jetpack jetpack = Actor.GetActiveJetpack();
                    if (jetpack != null)
                    {
                        jetpack.UsingJetpack = false;
                        Actor.PopJetpackPostureIfNecessary();
                    }

                    if (((Actor.BuffManager != null)) && (Actor.BuffManager.HasElement(BuffNames.RobotForm)))
                    {
                        // Event 747 raised by the BotFanTransform animation calls
                        // RemoveRobotFormForWerewolf, so RobotForm is removed partway through that
                        // animation.
                        EnterStateMachine("BotFanTransform", "Enter", "x");
                        AddSynchronousOneShotScriptEventHandler(747u, new SacsEventHandler(RemoveRobotFormForWerewolf));
                        AnimateSim("Animate");
                        AnimateSim("Exit");
                    }
                }

                StandardEntry();
                BeginCommodityUpdates();
                // The direction is captured here: a present Werewolf buff means werewolf-to-human,
                // an absent one means human-to-werewolf. The captured value chooses the animation
                // later, so the buff being removed during the animation cannot change the branch.
                bool isWerewolf = Actor.BuffManager.HasElement(BuffNames.Werewolf);
                if (isWerewolf == false)
                {
                    // OutfitIsReadyDelegate is passed as the callback that marks the outfit ready.
                    // If the buff cannot be added, commodity updates and the standard entry are
                    // closed before returning false, so nothing is left open.
                    if (Actor.BuffManager.AddTransformationElement(BuffNames.Werewolf, Origin.FromWerewolfTransformation, OutfitIsReadyDelegate) == false)
                    {
                        EndCommodityUpdates(false);
                        StandardExit();
                        return false;
                    }
                    else
                    {
                        mTransformationBuffInst = Actor.BuffManager.GetElement(BuffNames.Werewolf) as BuffTransformation.BuffTransformationInstance;
                        // Idles until IdleUntilOutfitIsReady adds StageComplete. Any other exit
                        // reason, such as a cancel, also ends the wait.
                        this.DoLoop(ExitReason.Default, this.IdleUntilOutfitIsReady, mCurrentStateMachine);
                    }
                }

                // A sim canceled while waiting skips the animation, and the else branch cancels
                // the pending outfit swap. Otherwise the full transformation animation plays.
                if (Actor.HasExitReason(ExitReason.Canceled) == false)
                {
                    EnterStateMachine("Transformation", "Enter", "x");
                    // Both event handlers are registered before either animation plays. Each one
                    // runs only if the played state raises its event number.
                    AddSynchronousOneShotScriptEventHandler(100u, new SacsEventHandler(ApplyWerewolfFormEffects));
                    AddSynchronousOneShotScriptEventHandler(101u, new SacsEventHandler(RemoveWerewolfFormEffects));
                    ReactionBroadcaster broadcaster = null;

                    if (isWerewolf)
                    {
                        AnimateSim("WerewolfToHuman");
                    }
                    else
                    {
                        // The broadcaster exists only around HumanToWerewolf, so nearby sims react
                        // to the change into a werewolf and not to the change back.
                        broadcaster = new ReactionBroadcaster(Actor, OccultWerewolf.kWerewolfBroadcasterParams, AddTerrifiedBuff);
                        AnimateSim("HumanToWerewolf");
                        EventTracker.SendEvent(EventTypeId.kTransformation, Actor);
                    }

                    if (broadcaster != null)
                    {
                        broadcaster.EndBroadcast();
                        broadcaster = null;
                    }

                    // Applies in both directions, using the ceiling the subclass set before
                    // base.Run.
                    float currentHunger = Actor.Motives.GetValue(CommodityKind.Hunger);
                    if (currentHunger > mHungerHitAmount)
                    {
                        Actor.Motives.SetValue(CommodityKind.Hunger, mHungerHitAmount);
                    }

                    AnimateSim("Exit");
                }
                else if (mTransformationBuffInst != null)
                {
                    // Reached only after a cancel on a run that added the buff. It undoes the
                    // outfit swap queued by AddTransformationElement.
                    mTransformationBuffInst.CancelTransformedOutfitSwap();
                }

                // Canceled runs still clean up and return true. Only a failed buff add returns
                // false.
                EndCommodityUpdates(true);
                StandardExit();
                return true;
            }

            #region Loop Callbacks
            private void RemoveRobotFormForWerewolf(StateMachineClient smc, IEvent evt)
            {
                Actor.BuffManager.RemoveElement(BuffNames.RobotForm);
            }

            /// <summary>
            /// Loop callback. Adding StageComplete once the outfit flag is set ends the DoLoop, so
            /// Run can go on to the animation.
            /// </summary>
            private void IdleUntilOutfitIsReady(StateMachineClient smc, Interaction<Sim,Sim>.LoopData loopData)
            {
                if (mOutfitReady)
                {
                    Actor.AddExitReason(ExitReason.StageComplete);
                }
            }

            private void AddTerrifiedBuff(Sim s, ReactionBroadcaster rb)
            {
                // Does sim have any traits that negate being terrified?
                if (s.TraitManager.HasAnyElement(OccultWerewolf.kIgnoreTraitsForTerrified)) return;

                s.BuffManager.AddElement(BuffNames.Terrified, Origin.FromWerewolfTransformation);
            }

            /// <summary>
            /// Runs on animation event 100. Singed is removed together with a switch back to the
            /// previous outfit, and both happen before the transformed outfit swap is applied.
            /// </summary>
            private void ApplyWerewolfFormEffects(StateMachineClient smc, IEvent evt)
            {
                if (Actor.BuffManager.HasElement(BuffNames.Singed))
                {
                    Actor.BuffManager.RemoveElement(BuffNames.Singed);
                    Actor.SwitchToPreviousOutfitWithoutSpin();
                }

                if (mTransformationBuffInst != null)
                {
                    mTransformationBuffInst.ApplyTransformedOutfitSwap();
                }

                // FeralChange is removed before it is re-added, so an existing instance is
                // replaced by a fresh one with the transformation origin.
                if (mFeralChange == true)
                {
                    if (Actor.BuffManager.HasElement(BuffNames.FeralChange))
                    {
                        Actor.BuffManager.RemoveElement(BuffNames.FeralChange);
                    }
                    Actor.BuffManager.AddElement(BuffNames.FeralChange, Origin.FromWerewolfTransformation);
                }

                // The pitch is stored on the OccultWerewolf record, not on this interaction. That
                // lets a later TransformationToHuman, which is a separate instance, restore it in
                // RemoveWerewolfFormEffects.
                OccultWerewolf oc = Actor.OccultManager.GetOccultType(OccultTypes.Werewolf) as OccultWerewolf;
                oc.mOriginalVoicePitchModifier = Actor.SimDescription.VoicePitchModifier;
                Actor.SimDescription.VoicePitchModifier = 0.0f;
            }

            /// <summary>
            /// Runs on event 101 during WerewolfToHuman. It drops the Werewolf buff, adds
            /// WhatJustHappened, and restores the pitch saved by ApplyWerewolfFormEffects.
            /// </summary>
            private void RemoveWerewolfFormEffects(StateMachineClient smc, IEvent evt)
            {
                Actor.BuffManager.RemoveElement(BuffNames.Werewolf);
                Actor.BuffManager.AddElement(BuffNames.WhatJustHappened, Origin.FromWerewolfTransformation);

                OccultWerewolf oc = Actor.OccultManager.GetOccultType(OccultTypes.Werewolf) as OccultWerewolf;
                Actor.SimDescription.VoicePitchModifier = oc.mOriginalVoicePitchModifier;
            }

            /// <summary>
            /// Passed to AddTransformationElement as the outfit-ready callback.
            /// </summary>
            private void OutfitIsReadyDelegate()
            {
                mOutfitReady = true;
            }
            #endregion
            #endregion
        }

        /// <summary>
        /// Human-to-werewolf entry point. ForceTransformation also queues it, with FeralChange set.
        /// </summary>
        public sealed class TransformationToWerewolf : TransformationBase
        {
            #region Tunables
            [TunableComment("Unit: commodity (-100 to 100) The amount your hunger motive will drop to upon TransformationBase, unless already below that value.")]
            [Tunable]
            static float kHungerMotiveMaxOnTransform = -50.0f;
            #endregion

            #region Attributes
            /// <summary>
            /// Set by ForceTransformation before the interaction is queued, and read by the base
            /// Run through mFeralChange.
            /// </summary>
            public bool FeralChange
            {
                set { mFeralChange = value; }
                get { return mFeralChange; }
            }
            #endregion

            #region Code
            /// <summary>
            /// After a successful base run, adds FeralChange with a mood-modifier origin when feral
            /// was requested but the buff is absent. It also removes WhatJustHappened. Nothing
            /// extra happens after a failed run.
            /// </summary>
            protected override bool Run()
            {
                mHungerHitAmount = kHungerMotiveMaxOnTransform;
                bool result = base.Run();

                if (result)
                {
                    if ((mFeralChange == true) && (Actor.BuffManager.HasElement(BuffNames.FeralChange) == false))
                    {
                        Actor.BuffManager.AddElement(BuffNames.FeralChange, Origin.FromMoodModifier);
                    }

                    Actor.BuffManager.RemoveElement(BuffNames.WhatJustHappened);
                }

                return result;
            }
            #endregion
            #region Definitions
            public readonly static ISoloInteractionDefinition Singleton = new Definition();
            public sealed class Definition : SoloSimInteractionDefinition<TransformationToWerewolf>, IOverridesVisualType, IHasTraitIcon, IHasMenuPathIcon
            {
                /// <summary>
                /// Exposes the protected Test to outside callers, with the same arguments and
                /// result.
                /// </summary>
                public bool PublicTest(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return Test(a, target, isAutonomous, ref greyedOutTooltipCallback);
                }

                /// <summary>
                /// Offered only to werewolf-occult sims that are not already in the Werewolf buff.
                /// Pregnant sims see a greyed-out tooltip, while swimming sims are hidden without
                /// one.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if ((a != null) && (a.Posture is SwimmingInPool))
                    {
                        return false;
                    }
                    if (a.SimDescription.IsWerewolf == false || a.BuffManager.HasElement(BuffNames.Werewolf))
                    {
                        return false;
                    }

                    if (a.SimDescription.IsPregnant)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Gameplay/ActorSystems/OccultWerewolf:CannotTranformWhilePregnant", new object[] { }));
                        return false;
                    }

                    if (a.Posture.Satisfies(CommodityKind.SwimmingInPool, null))
                    {
                        return false;
                    }

                    return true;
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return OccultWerewolf.LocalizeString(actor.IsFemale, "TransformToWerewolf", new object[] { actor });
                }

                /// <summary>
                /// The menu path is the localized WerewolfPath folder plus an ellipsis. It is
                /// shared by the interactions grouped under the werewolf menu.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { OccultWerewolf.LocalizeString(isFemale, OccultWerewolf.sWerewolfInteractionPath) + Localization.Ellipsis };
                }

                public InteractionVisualTypes GetVisualType
                {
                    get { return InteractionVisualTypes.Trait; }
                }

                /// <summary>
                /// The trait icon and the menu path icon are the same EP7 PNG key.
                /// </summary>
                public Sims3.SimIFace.ResourceKey GetTraitIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_LyncanthropyWerewolf_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }

                public Sims3.SimIFace.ResourceKey GetPathIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_LyncanthropyWerewolf_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }
            }
            #endregion
        }

        /// <summary>
        /// Reverse direction. It runs the same base Run, whose branch is chosen by the Werewolf
        /// buff already being present.
        /// </summary>
        public sealed class TransformationToHuman : TransformationBase
        {
            #region Tunables
            [TunableComment("Unit: commodity (-100 to 100) The amount your hunger motive will drop to upon TransformationBase, unless already below that value.")]
            [Tunable]
            static float kHungerMotiveMaxOnTransform = -50.0f;
            #endregion

            #region Code
            /// <summary>
            /// Sets the hunger ceiling and delegates. Unlike TransformationToWerewolf, it does
            /// nothing after the base run.
            /// </summary>
            protected override bool Run()
            {
                mHungerHitAmount = kHungerMotiveMaxOnTransform;

                return base.Run();
            }
            #endregion
            #region Definitions
            public readonly static ISoloInteractionDefinition Singleton = new Definition();
            public sealed class Definition : SoloSimInteractionDefinition<TransformationToHuman>, IOverridesVisualType, IHasTraitIcon, IHasMenuPathIcon
            {
                public bool PublicTest(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return Test(a, target, isAutonomous, ref greyedOutTooltipCallback);
                }

                /// <summary>
                /// Requires the werewolf occult and the Werewolf buff. A feral sim is greyed out
                /// with a tooltip, so it cannot change back while FeralChange lasts; on a full moon
                /// that lasts until OnSunriseCallback removes it.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if ((a.SimDescription.IsWerewolf == false) || (a.BuffManager.HasElement(BuffNames.Werewolf) == false))
                    {
                        return false;
                    }

                    if (a.BuffManager.HasElement(BuffNames.FeralChange))
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Gameplay/ActorSystems/OccultWerewolf:CannotTranformWhileFeral", new object[] { }));
                        return false;
                    }

                    if (a.Posture.Satisfies(CommodityKind.SwimmingInPool, null))
                    {
                        return false;
                    }

                    return true;
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return OccultWerewolf.LocalizeString(actor.IsFemale, "TransformToHuman", new object[] { actor });
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { OccultWerewolf.LocalizeString(isFemale, OccultWerewolf.sWerewolfInteractionPath) + Localization.Ellipsis };
                }

                public InteractionVisualTypes GetVisualType
                {
                    get { return InteractionVisualTypes.Trait; }
                }

                public Sims3.SimIFace.ResourceKey GetTraitIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_LyncanthropyWerewolf_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }

                public Sims3.SimIFace.ResourceKey GetPathIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_LyncanthropyWerewolf_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }
            }
            #endregion
        }

        /// <summary>
        /// Solo howl. A howl that is not a reaction broadcasts to nearby sims, which may queue
        /// their own howl marked IsReaction; reaction howls broadcast nothing, so a chain never
        /// goes past one step.
        /// </summary>
        public sealed class HowlAtTheMoon : Interaction<Sim, Sim>
        {
            #region Tunables
            /// <summary>
            /// Indexed by Lycanthropy skill level, with eleven entries for levels 0 through 10,
            /// read as percent chances. At level 4 the entry is 40, a 40% chance of SuccessExit; at
            /// level 0 the chance is 0.
            /// </summary>
            [Tunable]
            [TunableComment("Chance to successfully howl at moon level 0 - 10")]
            static float[] kChanceToSuccessfullyHowl = { 0.0f, 10.0f, 20.0f, 30.0f, 40.0f, 50.0f, 60.0f, 70.0f, 80.0f, 90.0f, 95.0f };

            [TunableAttribute]
            [TunableComment("Parameters for the broadcaster associated with Howling at the Moon")]
            static ReactionBroadcasterParams kHowlWithMeReactionParams = new ReactionBroadcasterParams();

            [TunableAttribute]
            [TunableComment("Range:  0 - 100  Description:  The chance that a werewolf will react to the howl and participate.")]
            static float kChanceToHowlWith = 25.0f;
            #endregion

            #region Attributes
            /// <summary>
            /// True for howls queued by PushHowlAtTheMoon. Such a howl creates no broadcaster of
            /// its own.
            /// </summary>
            public bool IsReaction = false;
            #endregion
            #region Code

            /// <summary>
            /// Returns false before StandardEntry when the sim lacks the Lycanthropy skill, because
            /// the skill level indexes the chance table.
            /// </summary>
            protected override bool Run()
            {
                if (Actor.SkillManager.HasElement(SkillNames.Lycanthropy) == false)
                {
                    return false;
                }

                int lycanthropyLevel = Actor.SkillManager.GetSkillLevel(SkillNames.Lycanthropy);

                StandardEntry();
                BeginCommodityUpdates();
                ReactionBroadcaster broadcaster = null;

                if (IsReaction == false)
                {
                    broadcaster = new ReactionBroadcaster(Actor, kHowlWithMeReactionParams, PushHowlAtTheMoon);
                }

                EnterStateMachine("HowlAtTheMoon", "Enter", "x");

                // Success and failure differ only in the exit animation. The kHowlAtMoon event is
                // sent either way.
                if (RandomUtil.RandomChance(kChanceToSuccessfullyHowl[lycanthropyLevel]))
                {
                    AnimateSim("SuccessExit");
                }
                else
                {
                    AnimateSim("FailExit");
                }

                EventTracker.SendEvent(EventTypeId.kHowlAtMoon, Actor);

                // Early LI does not have sound, so checking lot type just to be safe
                if (Actor.LotCurrent.IsWorldLot == false)
                {
                    // For each other sim on the lot that sleeps in the same room, the front
                    // interaction is canceled unless the sim has HeavySleeper. Sims in other rooms
                    // are not affected.
                    foreach (Sim sim in Actor.LotCurrent.GetSims())
                    {
                        if (sim == Actor) continue;

                        if (Lot.AreInSameRoom(sim, Actor) && sim.IsSleeping)
                        {
                            if (sim.TraitManager.HasElement(TraitNames.HeavySleeper) == false)
                            {
                                // interrupt me
                                sim.InteractionQueue.CancelNthInteraction(0, false, ExitReason.CanceledByScript);
                            }
                        }
                    }
                }

                // The broadcaster spans the animation and the wake-up pass, then ends.
                if (broadcaster != null)
                {
                    broadcaster.EndBroadcast();
                    broadcaster = null;
                }

                EndCommodityUpdates(true);
                StandardExit();
                return true;
            }

            /// <summary>
            /// Broadcaster callback. It skips sims already queued to howl, then rolls
            /// kChanceToHowlWith, so the default of 25 gives a 25% chance. The howl is created with
            /// the reacting sim as both actor and target, at NonCriticalNPCBehavior priority, and
            /// added next in that sim's queue.
            /// </summary>
            public static void PushHowlAtTheMoon(Sim sim, ReactionBroadcaster broadcaster)
            {
                if ((sim.InteractionQueue.HasInteractionOfType(HowlAtTheMoon.Singleton as InteractionDefinition)) || (RandomUtil.RandomChance(OccultWerewolf.HowlAtTheMoon.kChanceToHowlWith) == false))
                {
                    return;
                }

                OccultWerewolf.HowlAtTheMoon hawtm = HowlAtTheMoon.Singleton.CreateInstance(sim, sim,
                    new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), false, true) as OccultWerewolf.HowlAtTheMoon;
                hawtm.IsReaction = true;
                sim.InteractionQueue.AddNext(hawtm);
            }
            #endregion
            #region Definitions
            public readonly static ISoloInteractionDefinition Singleton = new Definition();
            private sealed class Definition : SoloSimInteractionDefinition<HowlAtTheMoon>, IOverridesVisualType, IHasTraitIcon, IHasMenuPathIcon
            {
                /// <summary>
                /// Requires the LycanthropyHuman trait. Child and older sims must also be in
                /// werewolf form, while younger sims skip that check. The howl is offered only at
                /// night; in daytime a sim in werewolf form sees a WrongTime tooltip and other sims
                /// are just hidden.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if ((a != null) && (a.Posture is SwimmingInPool))
                    {
                        return false;
                    }
                    if (a.TraitManager.HasElement(TraitNames.LycanthropyHuman) == false)
                    {
                        return false;
                    }

                    if (a.SimDescription.ChildOrAbove)
                    {
                        if (a.BuffManager.HasElement(BuffNames.Werewolf) == false)
                        {
                            return false;
                        }
                    }

                    if (a.Posture.Satisfies(CommodityKind.SwimmingInPool, null))
                    {
                        return false;
                    }

                    if (SimClock.IsNightTime())
                    {
                        return true;
                    }

                    if (a.BuffManager.HasElement(BuffNames.Werewolf))
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(OccultWerewolf.LocalizeString("WrongTime", new object[] { a }));
                        return false;
                    }

                    return false;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { OccultWerewolf.LocalizeString(isFemale, OccultWerewolf.sWerewolfInteractionPath) + Localization.Ellipsis };
                }

                public InteractionVisualTypes GetVisualType
                {
                    get { return InteractionVisualTypes.Trait; }
                }

                public Sims3.SimIFace.ResourceKey GetTraitIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_LyncanthropyWerewolf_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }

                public Sims3.SimIFace.ResourceKey GetPathIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_LyncanthropyWerewolf_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }
            }
            #endregion
        }

        /// <summary>
        /// Routes the werewolf next to an object and loops a scratch animation for a random
        /// duration. While it loops, breakage is added at intervals until the object breaks or the
        /// time runs out, and nearby sims may be pushed to ask the werewolf to stop.
        /// </summary>
        public sealed class WerewolfScratchObject : Interaction<Sim, GameObject>
        {
            #region Tunables
            [Tunable]
            [TunableComment("Range: Positive Float. Description: Min distance away from scratched object that teen/adult/elder werewolves will route to.")]
            static float kAdultWerewolfScratchMinRoutingDistance = 1.0f;

            [Tunable]
            [TunableComment("Range: Positive Float. Description: Min distance away from scratched object that child werewolves will route to.")]
            static float kChildWerewolfScratchMinRoutingDistance = 0.5f;

            /// <summary>
            /// [min, max] passed to GetFloat. With both at 5, breakage first updates once the loop
            /// has run for just over 5 minutes.
            /// </summary>
            [Tunable]
            [TunableComment("Range in sim minutes before breakage is updated for the object.  Randomly selected between these two values.")]
            static float[] kWaitTimeBeforeUpdatingBreakage = { 5.0f, 5.0f };

            /// <summary>
            /// [min, max] re-rolled after each breakage update and added to the loop lifetime at
            /// that update.
            /// </summary>
            [Tunable]
            [TunableComment("Range in sim minutes between updating breakage.  Randomly selected after each breakage update.")]
            static float[] kTimeBetweenUpdatingBreakage = { 5.0f, 5.0f };

            /// <summary>
            /// Test checks these traits whether the interaction is autonomous or directed by the
            /// player.
            /// </summary>
            [Tunable]
            [TunableComment("Traits that disallow autonomous scratching.")]
            static TraitNames[] kNoScratchTraits = { TraitNames.Neat };

            [Tunable]
            [TunableComment("[Min,Max] Num Sim Mins Normal amount of time a werewolf will scratch this object for. Actual will be randomly picked between the 2")]
            static int[] kScratchTimeMinMax = { 25, 30 };

            [Tunable]
            [TunableComment("Broadcaster for nearby sims to push on AskToBehave interaction.")]
            static ReactionBroadcasterParams kAskToBehaveBroadcasterParams = new ReactionBroadcasterParams();

            [Tunable]
            [TunableComment("Range: 0.0 - 100.0. Description: Chance that a sim within broadcaster range of scratching werewolf will ask werewolf to behave.")]
            static float kChanceToAskToBehave = 50.0f;
            #endregion

            #region Attributes
            /// <summary>
            /// Loop lifetime, in sim minutes, that must pass before any breakage update.
            /// </summary>
            private float mStartBreakageTime;
            /// <summary>
            /// Loop lifetime at which the next breakage update may happen. It starts at 0, so the
            /// first update comes as soon as mStartBreakageTime is passed.
            /// </summary>
            private float mUpdateBreakageTime;
            /// <summary>
            /// Chosen scratch duration in sim minutes. A value of 0 turns off the time limit in
            /// ScratchLoopCallback.
            /// </summary>
            private int mPlayTime;

            public static ReactionBroadcasterParams AskToBehaveBroadcasterParams
            {
                get { return kAskToBehaveBroadcasterParams; }
            }

            public static float ChanceToAskToBehave
            {
                get { return kChanceToAskToBehave; }
            }
            #endregion
            #region Code
            /// <summary>
            /// Broadcaster callback. With ChanceToAskToBehave percent, it queues Sim.AskToStop next
            /// for the reacting sim, with the scratching werewolf (the broadcasting object) as the
            /// target and High priority.
            /// </summary>
            public static void PushAskToBehave(Sim sim, ReactionBroadcaster broadcaster)
            {
                if (RandomUtil.RandomChance(ChanceToAskToBehave))
                {
                    sim.InteractionQueue.AddNext(Sim.AskToStop.DerivedSingleton.CreateInstance(broadcaster.BroadcastingObject, sim,
                        new InteractionPriority(InteractionPriorityLevel.High), false, true));
                }
            }

            /// <summary>
            /// First plans a probe route to within 0.5 of the target, only to learn the direction
            /// the sim will approach from. It then sizes the real stopping radius from the object's
            /// footprint along that direction.
            /// </summary>
            protected override bool Run()
            {
                bool turnsAndFaces = true;
                // Full bounding-box extents. Objects implementing
                // IOverridePetScratchRoutingBehavior supply their own extents and can turn off the
                // turn-to-face step.
                Vector3 minBoundingVector = Target.BoundingBox.max - Target.BoundingBox.min;

                IOverridePetScratchRoutingBehavior scratchOverride = Target as IOverridePetScratchRoutingBehavior;
                if (scratchOverride != null)
                {
                    minBoundingVector = scratchOverride.BoundingVector;
                    turnsAndFaces = scratchOverride.ShouldTurnToFace;
                }

                minBoundingVector.y = 0.0f; // Remove vertical component, sims don't jump for bookcases

                // This route is planned but never run. The start point of its last path gives the
                // approach point.
                Route scratchRoute = Actor.CreateRoute();
                scratchRoute.SetOption(Route.RouteOption.DoLineOfSightCheck, true);
                scratchRoute.SetOption(Route.RouteOption.AllowPrimaryDestinationOutside, true);
                scratchRoute.PlanToPointRadius(Target, Target.Position, 0.5f, RouteOrientationPreference.ToObject, Target.LotCurrent.LotId, new int[]{ Target.RoomId });

                // get last point of route before plan time
                Vector3 routeStartPoint = Actor.Position;
                // With no paths, the sim's current position is used as the approach point.
                uint numPaths = scratchRoute.GetNumPaths();

                if (numPaths > 0)
                {
                    scratchRoute.GetPathStartPoint(numPaths - 1, ref routeStartPoint);
                }

                // calculate linear displacement vector and normalize it
                Vector3 forwardDisplacement = routeStartPoint - Target.Position;

                if (forwardDisplacement != Vector3.Zero)
                {
                    forwardDisplacement.Normalize();
                }

                // The object's forward and side axes are combined with the approach direction. A
                // zero forwardVector selects the x extent and a zero sideVector selects the z
                // extent, so approaching straight along one axis uses the extent across it.
                Vector3 forwardVector = Target.ForwardVector * forwardDisplacement * forwardDisplacement;
                Vector3 sideVector = Target.SideVector * forwardDisplacement * forwardDisplacement;

                // determine exact routing value to calculate offsets with
                float routeDistance = 0.0f;
                if (forwardVector == Vector3.Zero)
                {
                    routeDistance = minBoundingVector.x;
                }
                else if (sideVector == Vector3.Zero)
                {
                    routeDistance = minBoundingVector.z;
                }
                else
                {

                    // need to figure out which extent the dot product is along now
                    float slope = minBoundingVector.x / minBoundingVector.z;
                    float forwardVectorLength = forwardVector.Length();
                    float sideVectorLength = sideVector.Length();
                    float checkVal = forwardVectorLength * slope;

                    if (checkVal > sideVectorLength)
                    {
                        routeDistance = minBoundingVector.z / forwardVectorLength;
                    }
                    else
                    {
                        routeDistance = minBoundingVector.x / sideVectorLength;
                    }

                }

                float werewolfScratchMinRoutingDistance;

                // Only a Child gets the smaller margin; every other age uses the adult value.
                if (Actor.SimDescription.Age == CASAgeGenderFlags.Child)
                {
                    werewolfScratchMinRoutingDistance = kChildWerewolfScratchMinRoutingDistance;
                }
                else
                {
                    werewolfScratchMinRoutingDistance = kAdultWerewolfScratchMinRoutingDistance;
                }

                // Half the extent plus the age margin. A routeDistance of 2 gives 2 / 2 + 1.0 =
                // 2.0 for an adult and 1.5 for a child.
                float routingDistance = (routeDistance / 2.0f) + werewolfScratchMinRoutingDistance;

                Route route = Actor.CreateRoute();
                route.SetOption(Route.RouteOption.DoLineOfSightCheck, true);
                route.SetOption(Route.RouteOption.AllowPrimaryDestinationOutside, true);
                // The real route goes to a ring of that radius around the target, within the
                // target's lot and room. Failing it ends the interaction before StandardEntry.
                route.PlanToPointRadius(Target, Target.Position, routingDistance, RouteOrientationPreference.ToObject, Target.LotCurrent.LotId, new int[]{ Target.RoomId });

                if (!Actor.DoRoute(route))
                {
                    return false;
                }

                // Tries to face the target and line up parallel first, then falls back to plain
                // facing. If both fail, the interaction ends.
                if (turnsAndFaces == true)
                {
                    if (!Actor.RouteTurnToFaceAndBeParallel(Target))
                    {
                        if (!Actor.RouteTurnToFace(Target.Position))
                        {
                            return false;
                        }
                    }
                }

                // Checked after routing, so a band instrument that came into use while the sim was
                // routing stops the scratch.
                if (Target is IBandInstrument && Target.InUse)
                {
                    return false;
                }

                // Duration and first-breakage delay are both rolled once per run, from their
                // tunable pairs.
                mPlayTime = RandomUtil.GetInt(kScratchTimeMinMax[0], kScratchTimeMinMax[1]);
                mStartBreakageTime = RandomUtil.GetFloat(kWaitTimeBeforeUpdatingBreakage[0], kWaitTimeBeforeUpdatingBreakage[1]);

                StandardEntry();
                EnterStateMachine("WerewolfScratchObject", "Enter", "x");
                Actor.SetSacsDefaultParameters(mCurrentStateMachine, "x");

                // The broadcaster lives for the loop only and is disposed right after it, whatever
                // the loop result.
                ReactionBroadcaster broadcaster = new ReactionBroadcaster(Actor, AskToBehaveBroadcasterParams, PushAskToBehave);

                AnimateSim("ScratchLoop");

                BeginCommodityUpdates();
                // The loop result becomes the return value. The exit animation and the
                // kWerewolfScratchFurniture event happen whether the loop finished or was cut
                // short.
                bool result = DoLoop(ExitReason.Default, ScratchLoopCallback, mCurrentStateMachine, 1.0f);
                broadcaster.Dispose();
                EndCommodityUpdates(result);

                AnimateSim("Exit");

                EventTracker.SendEvent(EventTypeId.kWerewolfScratchFurniture, Actor);
                StandardExit();
                return result;
            }

            /// <summary>
            /// ld.mLifeTime is the time the loop has run. With the 5 and 5 defaults and mPlayTime
            /// 27, breakage updates at about 5, 10, 15, 20 and 25 minutes, and the loop ends after
            /// 27 with Finished unless the object breaks first and adds Default.
            /// </summary>
            public void ScratchLoopCallback(StateMachineClient smc, InteractionInstance.LoopData ld)
            {
                if ((ld.mLifeTime > mStartBreakageTime) && (ld.mLifeTime > mUpdateBreakageTime))
                {
                    // Ok, time to make the object break
                    RepairableComponent repairable = Target.Repairable;

                    if (repairable != null)
                    {
                        repairable.UpdateBreakage(Actor);
                        // we need to force this update because we don't check objects in use nor to we check breakage rate.
                        repairable.ForceIncrementBreaks();
                        if (repairable.Broken)
                        {
                            Actor.AddExitReason(ExitReason.Default);
                        }
                    }
                    // update mUpdateBreakageTime so that we know we've already update the breakage
                    mUpdateBreakageTime = ld.mLifeTime + RandomUtil.GetFloat(kTimeBetweenUpdatingBreakage[0], kTimeBetweenUpdatingBreakage[1]);
                }

                if ((mPlayTime != 0) && (ld.mLifeTime > mPlayTime))
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }
            }
            #endregion
            #region Definitions
            public readonly static InteractionDefinition Singleton = new Definition();
            private sealed class Definition : InteractionDefinition<Sim, GameObject, WerewolfScratchObject>, IHasTraitIcon, IOverridesVisualType, IHasMenuPathIcon
            {
                /// <summary>
                /// Non-toddlers need the LycanthropyWerewolf trait, while toddlers skip that trait
                /// check. The target must have a Repairable of the Scratched type that is not
                /// already broken.
                /// </summary>
                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if ((a.SimDescription.Age != CASAgeGenderFlags.Toddler)
                        && (a.TraitManager.HasElement(TraitNames.LycanthropyWerewolf) == false))
                    {
                        return false;
                    }

                    RepairableComponent Repairable = target.Repairable;
                    if (Repairable == null)
                    {
                        return false;
                    }

                    if (Repairable.ObjectRepairableType != RepairableComponent.RepairableType.Scratched)
                    {
                        return false;
                    }

                    if (Repairable.Broken)
                    {
                        return false;
                    }

                    for (int i = 0; i < kNoScratchTraits.Length; i++)
                    {
                        if (a.TraitManager.HasElement(kNoScratchTraits[i]))
                        {
                            return false;
                        }
                    }
                    // Also excluded are aquariums, stairs, raised objects, objects in a pool, pet
                    // beds in use, objects used by any actor, and kicked-over gnomes.
                    if (target.CheckObjectPlacement(UserToolUtils.BuildBuyProductType.Aquarium) ||
                        target.CheckObjectPlacement(UserToolUtils.BuildBuyProductType.AllStairs))
                    {
                        return false;
                    }

                    if (target.HeightAboveFloor > 0.0f)
                    {
                        return false;
                    }

                    if (World.IsInPool(target.Position))
                    {
                        return false;
                    }

                    if ((target is IPetBed) && target.InUse)
                    {
                        return false;
                    }

                    if (target.ActorsUsingMe.Count > 0)
                    {
                        return false;
                    }

                    IAmGnome gnome = target as IAmGnome;
                    if (gnome != null && gnome.KickedOver == true)
                    {
                        return false;
                    }

                    return true;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { OccultWerewolf.LocalizeString(isFemale, OccultWerewolf.sWerewolfInteractionPath) + Localization.Ellipsis };
                }

                public InteractionVisualTypes GetVisualType
                {
                    get { return InteractionVisualTypes.Trait; }
                }

                public Sims3.SimIFace.ResourceKey GetTraitIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_LyncanthropyWerewolf_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }

                public Sims3.SimIFace.ResourceKey GetPathIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_LyncanthropyWerewolf_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }
            }
            #endregion
        }

        /// <summary>
        /// Plays one scratch animation. Then, with kChanceToFindInsect percent, it puts a common
        /// insect in a terrarium into the inventory; if the inventory refuses it, the terrarium is
        /// destroyed and no loose object remains.
        /// </summary>
        public sealed class ScratchGround : Interaction<Sim, Sim>
        {
            #region Tunables
            [Tunable]
            [TunableComment("Range: 0-100; Chance a child will find an insect while scratching the ground.")]
            static float kChanceToFindInsect = 10.0f;
            #endregion

            #region Code
            protected override bool Run()
            {
                StandardEntry();
                BeginCommodityUpdates();

                EnterStateMachine("ScratchGround", "Enter", "x");
                AnimateSim("Exit");

                if (RandomUtil.RandomChance(kChanceToFindInsect))
                {
                    InsectType insect = InsectData.GetRandomInsect(InsectRarity.Common, null);
                    IHazInsect terrarium = Terrain.WerewolfHuntTerrain.CreateTerrarium(insect);
                    if (terrarium != null)
                    {
                        if (Actor.Inventory.TryToAdd(terrarium))
                        {
                            Actor.ShowTNSIfSelectable(TNSNames.PracticeHuntFoundInsectTNS, Actor, terrarium, Actor);
                        }
                        else
                        {
                            terrarium.Destroy();
                        }
                    }
                }

                EndCommodityUpdates(true);
                StandardExit();
                return true;
            }
            #endregion
            #region Definitions
            public readonly static ISoloInteractionDefinition Singleton = new Definition();
            private sealed class Definition : SoloSimInteractionDefinition<ScratchGround>, IOverridesVisualType, IHasTraitIcon
            {
                /// <summary>
                /// Offered to any sim with the werewolf occult, in either form. No age check is
                /// made here.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.OccultManager.HasOccultType(OccultTypes.Werewolf);
                }

                public InteractionVisualTypes GetVisualType
                {
                    get { return InteractionVisualTypes.Trait; }
                }

                public Sims3.SimIFace.ResourceKey GetTraitIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_LyncanthropyWerewolf_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }
            }
            #endregion
        }

        /// <summary>
        /// Only queues a solo WerewolfHuntTerrain next, with the actor as leader. Run returns
        /// whether that add succeeded.
        /// </summary>
        public sealed class WerewolfHunt : Interaction<Sim, Sim>
        {
            #region Code
            protected override bool Run()
            {
                Terrain.WerewolfHuntTerrain terrain = Terrain.WerewolfHuntTerrain.Singleton.CreateInstance(Terrain.Singleton, Actor, Actor.InheritedPriority(), false, true) as Terrain.WerewolfHuntTerrain;
                terrain.Leader = Actor;
                terrain.HuntAlone = true;
                return Actor.InteractionQueue.AddNext(terrain);
            }
            #endregion
            #region Definitions
            public readonly static ISoloInteractionDefinition Singleton = new Definition();
            private sealed class Definition : SoloSimInteractionDefinition<WerewolfHunt>, IOverridesVisualType, IHasTraitIcon
            {
                #region Methods
                /// <summary>
                /// Autonomy only: for werewolves with the LycanthropyWerewolf trait it returns
                /// isAutonomous, so it never passes the test when the player picks it.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a.SimDescription.IsWerewolf && a.TraitManager.HasElement(TraitNames.LycanthropyWerewolf))
                    {
                        return isAutonomous;
                    }
                    return false;
                }

                public InteractionVisualTypes GetVisualType
                {
                    get { return InteractionVisualTypes.Trait; }
                }

                public Sims3.SimIFace.ResourceKey GetTraitIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_LyncanthropyWerewolf_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }
                #endregion
            }
            #endregion
        }

        /// <summary>
        /// Pair interaction. The primary instance creates a hidden two-person jig and queues a
        /// linked secondary instance on the target; both sims route to their spots and transform if
        /// needed. The primary waits for the secondary's RouteComplete, runs the timed fight,
        /// raises liking and ends the secondary with Finished, while the secondary just loops until
        /// then.
        /// </summary>
        public sealed class PracticeFight : Interaction<Sim, Sim>
        {
            #region Attributes
            /// <summary>
            /// Created by the primary and handed to the secondary through Jig. Cleanup on each
            /// instance destroys the jig that instance references.
            /// </summary>
            private SocialJigTwoPerson mJig;
            /// <summary>
            /// Set once this instance has routed and, if needed, transformed. The primary polls the
            /// secondary's flag.
            /// </summary>
            private bool mRouteComplete;
            /// <summary>
            /// Defaults to true. Only the secondary created inside Run sets it false.
            /// </summary>
            private bool mPrimarySim = true;

            public SocialJigTwoPerson Jig
            {
                set { mJig = value; }
                get { return mJig; }
            }

            public bool RouteComplete
            {
                set { mRouteComplete = value; }
                get { return mRouteComplete; }
            }

            public bool PrimarySim
            {
                set { mPrimarySim = value; }
                get { return mPrimarySim; }
            }
            #endregion

            #region Tunables
            /// <summary>
            /// Minimum Liking from actor toward target that Test requires.
            /// </summary>
            [Tunable]
            [TunableComment("LTR Gate")]
            static float kLTRGate = 50.0f;

            /// <summary>
            /// Liking the primary adds toward the target after the fight.
            /// </summary>
            [Tunable]
            [TunableComment("LTR Gain after interaction.")]
            static float kLTRGainAmount = 5.0f;

            [TunableComment("Duration of Fight in Sim Minutes")]
            [Tunable]
            static float kDurationOfFight = 10.0f;
            #endregion
            #region Code
            protected override bool Run()
            {
                // Stays null on the secondary; only the primary uses it.
                OccultWerewolf.PracticeFight secondarySimProxiedInteraction = null;

                if (PrimarySim)
                {
                    // The jig is invisible, with opacity 0, and starts at the actor's position. If
                    // that spot fails placement, a nearby spot is searched, and the position and
                    // forward found there are applied.
                    mJig = GlobalFunctions.CreateObjectOutOfWorld("SocialJigTwoPerson") as SocialJigTwoPerson;
                    Vector3 position = Actor.Position;
                    Vector3 forward = Actor.ForwardVector;
                    mJig.SetOpacity(0.0f, 0.0f);
                    mJig.SetPosition(position);
                    mJig.SetForward(forward);
                    mJig.AddToWorld();

                    if (!World.TestObjectPlacement(mJig.ObjectId, TestObjectPlacementBooleans.Default, position))
                    {
                        if (!GlobalFunctions.FindGoodLocationNearby(mJig, ref position, ref forward))
                        {
                            return false;
                        }
                        mJig.SetPosition(position);
                        mJig.SetForward(forward);
                    }

                    mJig.RegisterParticipants(Actor, Target);
                    // CreateInstance takes the target first, so in this instance the target sim is
                    // the Actor and the primary sim is the Target. PrimarySim false sends it into
                    // the else branch when it runs on the target's queue.
                    secondarySimProxiedInteraction = PracticeFight.Singleton.CreateInstance(Actor, Target, this.GetPriority(), Autonomous, true) as OccultWerewolf.PracticeFight;
                    secondarySimProxiedInteraction.PrimarySim = false;
                    secondarySimProxiedInteraction.Jig = mJig;
                    secondarySimProxiedInteraction.LinkedInteractionInstance = this;

                    // run secondarySimProxiedInteraction on other sim
                    if (!Target.InteractionQueue.AddNext(secondarySimProxiedInteraction))
                    {
                        return false;
                    }

                    // The primary takes jig spot A; the secondary later takes spot B.
                    if (!Actor.DoRoute(mJig.RouteToJigA(Actor)))
                    {
                        return false;
                    }

                    // If not yet in werewolf form after routing, the primary transforms in place.
                    // ApplyWerewolfFormEffects adds the Werewolf buff on event 100, so there is no
                    // outfit-ready wait as in TransformationBase.
                    if (!Actor.BuffManager.HasElement(BuffNames.Werewolf))
                    {
                        EnterStateMachine("Transformation", "Enter", "x");
                        AddSynchronousOneShotScriptEventHandler(100u, new SacsEventHandler(ApplyWerewolfFormEffects));
                        AnimateSim("HumanToWerewolf");
                        EventTracker.SendEvent(EventTypeId.kTransformation, Actor);
                        AnimateSim("Exit");
                    }
                }
                else
                {
                    // A human secondary first routes to its own temporary jig to play the
                    // transformation. That jig is destroyed on every path out of this block.
                    if (!Actor.BuffManager.HasElement(BuffNames.Werewolf))
                    {
                        SocialJigTwoPerson transformJig = GlobalFunctions.CreateObjectOutOfWorld("SocialJigTwoPerson") as SocialJigTwoPerson;
                        Vector3 position = Actor.Position;
                        Vector3 forward = Actor.ForwardVector;

                        if (!GlobalFunctions.FindGoodLocationNearby(transformJig, ref position, ref forward))
                        {
                            transformJig.Destroy();
                            return false;
                        }

                        transformJig.SetOpacity(0.0f, 0.0f);
                        transformJig.SetPosition(position);
                        transformJig.SetForward(forward);
                        transformJig.AddToWorld();
                        transformJig.RegisterParticipants(Actor, null);

                        if (!Actor.DoRoute(transformJig.RouteToJigA(Actor)))
                        {
                            transformJig.Destroy();
                            return false;
                        }

                        EnterStateMachine("Transformation", "Enter", "x");
                        AddSynchronousOneShotScriptEventHandler(100u, new SacsEventHandler(ApplyWerewolfFormEffects));
                        AnimateSim("HumanToWerewolf");
                        EventTracker.SendEvent(EventTypeId.kTransformation, Actor);
                        AnimateSim("Exit");
                        transformJig.Destroy();
                    }

                    // The secondary then routes to spot B of the shared jig.
                    if (!Actor.DoRoute(this.mJig.RouteToJigB(Actor)))
                    {
                        return false;
                    }
                }

                // Signals readiness to the partner. LoopIdle keeps the sim idling during the wait.
                mRouteComplete = true;
                Actor.LoopIdle();

                if (PrimarySim)
                {
                    // The primary sleeps one tick at a time while the secondary is still queued,
                    // has not finished routing, and the primary has no exit reason. If the wait
                    // ends for any reason other than a finished route, the primary returns false.
                    while (Target.InteractionQueue.HasInteraction(secondarySimProxiedInteraction) && !secondarySimProxiedInteraction.RouteComplete && !Actor.HasExitReason())
                    {
                        Simulator.Sleep(1u);
                    }
                    if (!Target.InteractionQueue.HasInteraction(secondarySimProxiedInteraction) || Actor.HasExitReason() || !secondarySimProxiedInteraction.RouteComplete)
                    {
                        return false;
                    }
                }

                StandardEntry();
                BeginCommodityUpdates();

                bool result = false;

                if (PrimarySim)
                {
                    EnterStateMachine("PracticeFight", "Enter", "x");
                    // Binds the target as actor y of the primary's PracticeFight state machine, so
                    // both sims animate from it.
                    SetActor("y", Target);
                    AnimateSim("Fight");

                    // Lasts kDurationOfFight sim minutes unless an exit reason cuts it short.
                    result = DoTimedLoop(kDurationOfFight);
                    AnimateSim("Exit");

                    // The relationship is fetched with create set to true here, while Test already
                    // required an existing one with enough Liking.
                    Relationship rel = Actor.GetRelationship(Target, true);
                    rel.LTR.UpdateLikingAndShowLikingVFX(kLTRGainAmount, Actor, Target);

                    // Adding Finished ends the secondary's DoLoop, which lets the secondary
                    // finish.
                    Target.AddExitReason(ExitReason.Finished);
                }
                else
                {
                    // The secondary loops until an exit reason arrives, normally the Finished
                    // added by the primary.
                    result = DoLoop(ExitReason.Default);
                }

                EndCommodityUpdates(result);
                StandardExit();
                return result;
            }

            /// <summary>
            /// Unlike TransformationBase, adds the Werewolf buff directly with Origin.None. It does
            /// not change voice pitch or swap outfits.
            /// </summary>
            private void ApplyWerewolfFormEffects(StateMachineClient smc, IEvent evt)
            {
                if (Actor.BuffManager.HasElement(BuffNames.WhatJustHappened))
                {
                    Actor.BuffManager.RemoveElement(BuffNames.WhatJustHappened);
                }
                if (Actor.BuffManager.HasElement(BuffNames.Singed))
                {
                    Actor.BuffManager.RemoveElement(BuffNames.Singed);
                    Actor.SwitchToPreviousOutfitWithoutSpin();
                }

                Actor.BuffManager.AddElement(BuffNames.Werewolf, Origin.None);
            }
            #endregion
            #region Definitions
            /// <summary>
            /// Each instance destroys the jig it references and clears its own field before the
            /// base cleanup.
            /// </summary>
            public override void Cleanup()
            {
                if (mJig != null)
                {
                    mJig.Destroy();
                    mJig = null;
                }
                base.Cleanup();
            }

            public readonly static InteractionDefinition Singleton = new Definition();
            private sealed class Definition : InteractionDefinition<Sim, Sim, PracticeFight>, IOverridesVisualType, IHasTraitIcon
            {
                /// <summary>
                /// Both sims must be older than child, not pregnant, socializable, showing socials,
                /// and werewolves. The actor's Liking toward the target must be at least kLTRGate,
                /// and a missing relationship fails the test.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a.SimDescription.ChildOrBelow || target.SimDescription.ChildOrBelow || target.SimDescription.IsPregnant || a.SimDescription.IsPregnant)
                    {
                        return false;
                    }

                    if ((!a.CanBeSocializedWith) || (!target.CanBeSocializedWith))
                    {
                        return false;
                    }

                    if (!a.SimDescription.ShowSocialsOnSim || !target.SimDescription.ShowSocialsOnSim)
                    {
                        return false;
                    }

                    Relationship rel = a.GetRelationship(target, false);

                    // Both sim are werewolves, and the LTR requirement is met
                    return ((a.SimDescription.IsWerewolf) && (target.SimDescription.IsWerewolf)
                        && ((rel != null) && (rel.LTR.Liking >= kLTRGate)));
                }

                /// <summary>
                /// Listed under the Friendly social category, not the werewolf menu path.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    string pathName = Localization.LocalizeString("Gameplay/Excel/Socializing/CommodityDefinition:Friendly", new object[0]);
                    return new string[] { pathName };
                }

                public InteractionVisualTypes GetVisualType
                {
                    get { return InteractionVisualTypes.Trait; }
                }

                public Sims3.SimIFace.ResourceKey GetTraitIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_LyncanthropyWerewolf_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }
            }
            #endregion
        }

        /// <summary>
        /// Howl animation whose broadcaster gives nearby sims Terrified unless they hold an ignored
        /// trait. Test offers it only to WerewolfAlphaDog sims in werewolf form.
        /// </summary>
        public sealed class TerrifyingHowl : Interaction<Sim, Sim>
        {
            #region Tunables
            [Tunable]
            [TunableComment("Parameters for the broadcaster associated with Howling at the Moon")]
            static ReactionBroadcasterParams kTerrifyingHowlReactionParams = new ReactionBroadcasterParams();
            #endregion

            #region Code
            protected override bool Run()
            {
                StandardEntry();
                BeginCommodityUpdates();

                // The broadcaster spans only the SuccessExit animation.
                ReactionBroadcaster broadcaster = new ReactionBroadcaster(Actor, kTerrifyingHowlReactionParams, ReactToTerrifyingHowl);

                EnterStateMachine("HowlAtTheMoon", "Enter", "x");
                AnimateSim("SuccessExit");

                if (broadcaster != null)
                {
                    broadcaster.EndBroadcast();
                    broadcaster = null;
                }

                EndCommodityUpdates(true);
                StandardExit();
                return true;
            }

            public static void ReactToTerrifyingHowl(Sim sim, ReactionBroadcaster broadcaster)
            {
                // Does sim have any traits that negate being terrified?
                if (sim.TraitManager.HasAnyElement(OccultWerewolf.kIgnoreTraitsForTerrified)) return;

                sim.BuffManager.AddElement(BuffNames.Terrified, Origin.None);
            }
            #endregion
            #region Definitions
            public readonly static ISoloInteractionDefinition Singleton = new Definition();
            private sealed class Definition : SoloSimInteractionDefinition<TerrifyingHowl>, IHasTraitIcon, IOverridesVisualType, IHasMenuPathIcon
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a.TraitManager.HasElement(TraitNames.WerewolfAlphaDog))
                    {
                        if (a.BuffManager.HasElement(BuffNames.Werewolf))
                        {
                            return true;
                        }
                    }

                    return false;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { OccultWerewolf.LocalizeString(isFemale, OccultWerewolf.sWerewolfInteractionPath) + Localization.Ellipsis };
                }

                public InteractionVisualTypes GetVisualType
                {
                    get { return InteractionVisualTypes.Trait; }
                }

                public Sims3.SimIFace.ResourceKey GetTraitIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_LyncanthropyWerewolf_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }

                public Sims3.SimIFace.ResourceKey GetPathIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_LyncanthropyWerewolf_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }
            }
            #endregion
        }
        #endregion

        #region Attributes
        /// <summary>
        /// Written by ApplyWerewolfFormEffects and read back on the return to human form.
        /// </summary>
        public float mOriginalVoicePitchModifier;

        /// <summary>
        /// The instantiated sim, or null while the description has no created sim. It is set in
        /// OnAddition and FixUpOccult, and the alarm and listener handlers work through it.
        /// </summary>
        Sim mOwningSim;

        /// <summary>
        /// Moonrise listener handle, removed in OnRemoval.
        /// </summary>
        private EventListener mEventLunarCycleEvent;

        /// <summary>
        /// Exposed through ConvertedSims; nothing in this class changes it.
        /// </summary>
        private int mConvertedSims;

        /// <summary>
        /// Repeating full-moon check. It is live from a full-moon moonrise, or from setup at night,
        /// until the sim is in form, the moon is no longer full, or sunrise comes; kInvalidHandle
        /// means it is not scheduled.
        /// </summary>
        AlarmHandle mWerewolfFullMoonAlarm = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Interval in sim minutes for the repeating full-moon check.
        /// </summary>
        static float sCheckFullMoonInterval = 5.0f;

        /// <summary>
        /// Daily sunrise alarm, removed by its own callback after the first sunrise.
        /// </summary>
        AlarmHandle mWerewolfSunriseAlarm = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Repeating tutorial alarm, removed once the lesson has been triggered.
        /// </summary>
        AlarmHandle mWerewolfTutorialAlarm = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Prefix for both LocalizeString overloads. A key is built as prefix + ":" + name.
        /// </summary>
        private static readonly string sLocalizationKey = "Gameplay/ActorSystems/OccultWerewolf";

        #endregion

        #region Properties
        public int ConvertedSims
        {
            get { return mConvertedSims; }
            set { mConvertedSims = value; }
        }
        #endregion
        #region Methods
        public OccultWerewolf()
        {

        }

        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Requires EP7 to be installed in addition to the base class rules.
        /// </summary>
        public override bool CanAdd(SimDescription simDes, bool fromRestore)
        {
            return GameUtils.IsInstalled(ProductVersion.EP7) && base.CanAdd(simDes, fromRestore);
        }

        /// <summary>
        /// Builds the age prefix, the gender prefix, "OccultOutfit_Werewolf_" and a variant number
        /// from RandomUtil.GetInt(1, 5). Each call can pick a different variant.
        /// </summary>
        public static string GetWerewolfOutfitName(CASAgeGenderFlags ageFlags, CASAgeGenderFlags genderFlags)
        {
            // Should we add the underwear?  Probably not because
            // 1. It would have to be the same for all genders and ages except baby
            // 2. This would also add the option to key off of the random underwear from CAS
            return string.Format("{0}{1}OccultOutfit_Werewolf_{2}", OutfitUtils.GetAgePrefix(ageFlags, true), OutfitUtils.GetGenderPrefix(genderFlags), RandomUtil.GetInt(1, 5));
        }

        public static SimOutfit GetNewWerewolfOutfit(CASAgeGenderFlags ageFlags, CASAgeGenderFlags genderFlags)
        {
            // Relies on the ordering of the age flag values, so Baby and Toddler fall below Child
            // and get null.
            if (ageFlags < CASAgeGenderFlags.Child)
            {
                return null;
            }

            string werewolfOutfitName = GetWerewolfOutfitName(ageFlags, genderFlags);

            ResourceKey outfitKey = ResourceKey.CreateOutfitKeyFromProductVersion(werewolfOutfitName, ProductVersion.EP7);

            SimOutfit outfit = new SimOutfit(outfitKey);
            return outfit;
        }

        /// <summary>
        /// Does nothing without EP7. Otherwise it records the created sim, makes sure the hidden
        /// trait and the skill exist, adds an outfit when needed, and sets up the sim if it is
        /// already instantiated.
        /// </summary>
        public override void OnAddition(SimDescription simDes, bool addOutfit, bool isReward, bool fromRestore)
        {
            if (!GameUtils.IsInstalled(ProductVersion.EP7))
            {
                return;
            }

            mOwningSim = simDes.CreatedSim;

            // Add associated trait and skill
            bool success = false;

            // The trait is added hidden only when missing, and the skill is created only when
            // absent, so adding the occult again does not duplicate them.
            success = simDes.TraitManager.HasElement(TraitNames.LycanthropyHuman);

            if (!success)
            {
                success = simDes.TraitManager.AddHiddenElement(TraitNames.LycanthropyHuman);
            }

            Skill lycanthropy = simDes.SkillManager.GetElement(SkillNames.Lycanthropy);

            if (lycanthropy == null)
            {
                lycanthropy = simDes.SkillManager.AddElement(SkillNames.Lycanthropy);
            }

            success = (lycanthropy != null);

            // Setup outfit
            int numberOfWerewolfOutfits = simDes.GetOutfitCount(OutfitCategories.Werewolf);
            bool shouldAddOutfit = true;

            // With an existing werewolf outfit, a new one is added only for an instantiated sim
            // whose BuffManager is present and reports a transform buff. Without any werewolf
            // outfit, one is added for a child or older.
            if (numberOfWerewolfOutfits > 0)
            {
                // We already have a werewolf outfit, so only want to add a new one if the sim is already in one.
                // If we are not instantiated, we can't be in one because the werewolf buff can only be given to actual sims.
                if ((mOwningSim == null) || ((mOwningSim != null) && (mOwningSim.BuffManager != null) && (mOwningSim.BuffManager.HasTransformBuff() == false)))
                {
                    shouldAddOutfit = false;
                }
            }

            if (shouldAddOutfit && simDes.ChildOrAbove)
            {
                SimOutfit outfit = GetNewWerewolfOutfit(simDes.Age, simDes.Gender);

                if (outfit != null)
                {
                    simDes.AddOutfit(outfit, OutfitCategories.Werewolf, 0);
                }
            }

            // Only an instantiated sim gets the facade, topic and lesson at this point.
            if (mOwningSim != null)
            {
                this.SetupInstantiatedSim(mOwningSim);
            }
        }

        /// <summary>
        /// Toddlers and older get the Facade visual override, which OnRemoval sets back to None.
        /// Every non-null sim gets the Werewolf topic and the lesson trigger.
        /// </summary>
        public override void SetupInstantiatedSim(Sim owningSim)
        {
            base.SetupInstantiatedSim(owningSim);

            // Setup this Sim to look like other Sims instead of "barkboy"
            if (owningSim != null)
            {
                if (owningSim.SimDescription.ToddlerOrAbove)
                {
                    World.ObjectSetVisualOverride(owningSim.ObjectId, eVisualOverrideTypes.Facade, null);
                }

                // Add the Topic for everyone
                ActiveTopic.AddToSim(owningSim, "Werewolf Topic");

                // Add the lesson, the tutorial system handles making certain this only triggers once
                Tutorialette.TriggerLesson(Lessons.WerewolfTransformation, owningSim);
            }
        }

        /// <summary>
        /// Resets all three handles to kInvalidHandle without removing any alarm, then registers
        /// the moonrise listener. When it is already night, the full-moon check starts at once
        /// rather than waiting for a moonrise event, and OnFullMoon removes itself if the moon is
        /// not full.
        /// </summary>
        public override void SetupSimHandlers()
        {
            base.SetupSimHandlers();

            if (mOwningSim != null)
            {
                mWerewolfFullMoonAlarm = AlarmHandle.kInvalidHandle;
                mWerewolfSunriseAlarm = AlarmHandle.kInvalidHandle;
                mWerewolfTutorialAlarm = AlarmHandle.kInvalidHandle;

                mEventLunarCycleEvent = EventTracker.AddListener(EventTypeId.kMoonRise, OnMoonRiseEvent);

                // If active sim and the tutorial has not yet gone off, create an alarm to trigger the tutorial
                if (mOwningSim.IsActiveSim && !Tutorialette.HasLessonBeenTriggered(Lessons.WerewolfTransformation))
                {
                    mWerewolfTutorialAlarm = mOwningSim.AddAlarmRepeating((float)kSimMinutesBeforeWerewolfTutorial, TimeUnit.Minutes, WerewolfTutorialCallback,
                        "WerewolfTutorialAlarm", AlarmType.NeverPersisted);
                }

                if (SimClock.IsNightTime())
                {
                    mWerewolfFullMoonAlarm = mOwningSim.AddAlarmRepeating(sCheckFullMoonInterval, TimeUnit.Minutes, OnFullMoon, mOwningSim.Name + "'s Werewolf Alarm - FullMoon", AlarmType.NeverPersisted);
                }

                // Added whenever there is an owning sim. OnSunriseCallback removes it after its
                // first run.
                mWerewolfSunriseAlarm = mOwningSim.AddAlarmDay(World.GetSunriseTime(), DaysOfTheWeek.All, OnSunriseCallback, mOwningSim.FullName + "'s Werewolf Alarm - Sunrise", AlarmType.NeverPersisted);
            }
        }

        /// <summary>
        /// For an instantiated sim, undoes the setup: the full-moon alarm, the listener, every
        /// queued interaction, the FeralChange, HungryLikeTheWolf and transform buffs, the facade,
        /// the topic and the motive. Werewolf outfits and the hidden trait are removed even when no
        /// sim is instantiated.
        /// </summary>
        public override void OnRemoval(SimDescription simDes)
        {
            Sim sim = simDes.CreatedSim;

            if (sim != null)
            {
                if (mWerewolfFullMoonAlarm != AlarmHandle.kInvalidHandle)
                {
                    sim.RemoveAlarm(mWerewolfFullMoonAlarm);
                    mWerewolfFullMoonAlarm = AlarmHandle.kInvalidHandle;
                }

                if (mEventLunarCycleEvent != null)
                {
                    EventTracker.RemoveListener(mEventLunarCycleEvent);
                }

                if (sim.InteractionQueue != null)
                {
                    sim.InteractionQueue.CancelAllInteractions();
                }

                if (sim.BuffManager.HasElement(BuffNames.FeralChange))
                {
                    sim.BuffManager.RemoveElement(BuffNames.FeralChange);
                }

                if (sim.BuffManager.HasElement(BuffNames.HungryLikeTheWolf))
                {
                    sim.BuffManager.RemoveElement(BuffNames.HungryLikeTheWolf);
                }
                
                // Removes by the guid of TransformBuff, not by a fixed buff name, so whichever
                // transformation buff is active goes.
                if (sim.BuffManager.HasTransformBuff())
                {
                    sim.BuffManager.RemoveElement(sim.BuffManager.TransformBuff.BuffGuid);
                }

                // We should reset the face to normal here.  We should all be on the same page.
                World.ObjectSetVisualOverride(sim.ObjectId, eVisualOverrideTypes.None, null);
                ActiveTopic.RemoveTopicFromSim(sim, "Werewolf Topic");
                sim.Motives.RemoveMotive(CommodityKind.TraitLycanthropyHuman);
            }

            simDes.RemoveOutfits(OutfitCategories.Werewolf, true);
            simDes.TraitManager.RemoveElement(TraitNames.LycanthropyHuman);
        }

        public override OccultTypes ClassOccultType
        {
            get { return OccultTypes.Werewolf; }
        }

        public override void UpdateSimOccultInfo(ref SimInfo.SimOccultInfo info)
        {
            info.OccultType = ClassOccultType;
            info.OccultProductVersion = ProductVersion.EP7;
            info.ShowGenderIcon = true;
        }

        /// <summary>
        /// Only refreshes mOwningSim from the description's created sim.
        /// </summary>
        public override void FixUpOccult(SimDescription simDescription)
        {
            mOwningSim = simDescription.CreatedSim;
        }
        #endregion

        /// <summary>
        /// Fires every kSimMinutesBeforeWerewolfTutorial minutes and triggers the lesson for the
        /// selected sim. Once the tutorial system reports the lesson triggered, the alarm is
        /// removed through the selected sim and its handle reset.
        /// </summary>
        private void WerewolfTutorialCallback()
        {
            Tutorialette.TriggerLesson(Lessons.WerewolfTransformation, PlumbBob.SelectedActor);

            // Kill the alarm if the tutorial has gone off
            if (Tutorialette.HasLessonBeenTriggered(Lessons.WerewolfTransformation))
            {
                PlumbBob.SelectedActor.RemoveAlarm(mWerewolfTutorialAlarm);
                mWerewolfTutorialAlarm = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// Localization name of the werewolf menu folder used by the GetPath overrides.
        /// </summary>
        private static string sWerewolfInteractionPath = "WerewolfPath";

        /// <summary>
        /// Queues a feral TransformationToWerewolf next, at CriticalNPCBehavior priority. It
        /// refuses with false when there is no werewolf occult, a transformation or KillSim is
        /// already queued, or the sim is in form with WhatJustHappened, and also when the
        /// interaction's Test fails. It returns true after AddNext.
        /// </summary>
        public static bool ForceTransformation(Sim Actor)
        {
            #region Check Preconditions
            if (Actor == null || Actor.OccultManager == null || !Actor.OccultManager.HasOccultType(OccultTypes.Werewolf))
            {
                return false;
            }

            // if werewolf, abort
            InteractionDefinition toWerewolfSingleton = OccultWerewolf.TransformationToWerewolf.Singleton as InteractionDefinition;
            if (Actor.InteractionQueue.HasInteractionOfType(toWerewolfSingleton))
            {
                return false;
            }

            // if currently dying, abort
            if (Actor.InteractionQueue.HasInteractionOfType(Urnstone.KillSim.Singleton))
            {
                return false;
            }

            // if already werewolf and already in feral buff, then abort
            if (Actor.BuffManager.HasElement(BuffNames.Werewolf) && Actor.BuffManager.HasElement(BuffNames.WhatJustHappened))
            {
                return false;
            }
            #endregion

            // create interaction
            OccultWerewolf.TransformationToWerewolf interaction = OccultWerewolf.TransformationToWerewolf.Singleton.CreateInstance(Actor, Actor,
                new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, false) as OccultWerewolf.TransformationToWerewolf;

            // The definition's checks still apply, such as not already in the Werewolf buff, not
            // pregnant and not swimming.
            if (interaction.Test() == false)
            {
                return false;
            }

            // Set so that a transformation forced through here ends with FeralChange.
            interaction.FeralChange = true;
            Actor.InteractionQueue.AddNext(interaction);
            return true;
        }

        /// <summary>
        /// Queues TransformationToHuman next when the sim is in werewolf form and not feral. It
        /// returns false when a precondition fails; once they pass, it returns true whether or not
        /// Test passed and the interaction was queued.
        /// </summary>
        public static bool ForceHumanformation(Sim Actor)
        {
            #region Check Structural Preconditions
            if (Actor == null || Actor.OccultManager == null || !Actor.OccultManager.HasOccultType(OccultTypes.Werewolf))
            {
                return false;
            }

            // if already human, abort
            InteractionDefinition toHumanSingleton = OccultWerewolf.TransformationToHuman.Singleton as InteractionDefinition;
            if (Actor.InteractionQueue.HasInteractionOfType(toHumanSingleton))
            {
                return false;
            }
            #endregion

            #region Check Behavioral Preconditions
            // Passes only when the sim has Werewolf and lacks FeralChange.
            if (!(Actor.BuffManager.HasElement(BuffNames.Werewolf) && !Actor.BuffManager.HasElement(BuffNames.FeralChange)))
            {
                return false;
            }
            #endregion

            // create interaction
            OccultWerewolf.TransformationToHuman interaction = OccultWerewolf.TransformationToHuman.Singleton.CreateInstance(Actor, Actor,
                new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, false) as OccultWerewolf.TransformationToHuman;

            if (interaction.Test() == true)
            {
                Actor.InteractionQueue.AddNext(interaction);
            }

            return true;
        }
        #region alarms
        /// <summary>
        /// Ends the full-moon night. It removes FeralChange, which OnFullMoon made non-expiring,
        /// then removes the full-moon and sunrise alarms, so each sunrise alarm fires once.
        /// </summary>
        private void OnSunriseCallback()
        {
            if (mOwningSim != null)
            {
                mOwningSim.BuffManager.RemoveElement(BuffNames.FeralChange);

                if (mWerewolfFullMoonAlarm != AlarmHandle.kInvalidHandle)
                {
                    mOwningSim.RemoveAlarm(mWerewolfFullMoonAlarm);
                    mWerewolfFullMoonAlarm = AlarmHandle.kInvalidHandle;
                }

                if (mWerewolfSunriseAlarm != AlarmHandle.kInvalidHandle)
                {
                    mOwningSim.RemoveAlarm(mWerewolfSunriseAlarm);
                    mWerewolfSunriseAlarm = AlarmHandle.kInvalidHandle;
                }
            }
        }

        /// <summary>
        /// Always keeps the listener. Events are ignored for a missing sim or one that is toddler
        /// or younger. On a full-moon phase it starts the repeating check and the sunrise alarm if
        /// they are not already scheduled; other phases change nothing.
        /// </summary>
        private ListenerAction OnMoonRiseEvent(Event e)
        {
            if (mOwningSim == null)
            {
                return ListenerAction.Keep;
            }

            if (mOwningSim.SimDescription.ToddlerOrBelow)
            {
                return ListenerAction.Keep; // Ignore event, another moonrise is coming
            }

            LunarCycleEvent lunarCycleEvent = e as LunarCycleEvent;

            if (lunarCycleEvent != null)
            {
                if (lunarCycleEvent.mLunarPhase == Sims3.Gameplay.Controllers.LunarCycleManager.LunarPhase.kFullMoon)
                {
                    if (mWerewolfFullMoonAlarm == AlarmHandle.kInvalidHandle)
                    {
                        // Start the full moon alarm
                        mWerewolfFullMoonAlarm = mOwningSim.AddAlarmRepeating(sCheckFullMoonInterval, TimeUnit.Minutes, OnFullMoon, mOwningSim.Name + "'s Werewolf Alarm - FullMoon", AlarmType.NeverPersisted);
                    }

                    if (mWerewolfSunriseAlarm == AlarmHandle.kInvalidHandle)
                    {
                        mWerewolfSunriseAlarm = mOwningSim.AddAlarmDay(World.GetSunriseTime(), DaysOfTheWeek.All, OnSunriseCallback, mOwningSim.FullName + "'s Werewolf Alarm - Sunrise", AlarmType.NeverPersisted);
                    }
                }
            }

            return ListenerAction.Keep;
        }

        /// <summary>
        /// Runs every sCheckFullMoonInterval minutes. Once the phase is no longer full it removes
        /// itself. Otherwise, unless a TransformationToWerewolf is queued, a sim in form gets a
        /// lasting FeralChange and a sunrise alarm, and the check stops; a human sim is forced to
        /// transform, and the check keeps running so a refused attempt is retried on the next tick.
        /// </summary>
        private void OnFullMoon()
        {
            if ((Sims3.Gameplay.Controllers.LunarCycleManager.LunarPhase)World.GetLunarPhase() != Sims3.Gameplay.Controllers.LunarCycleManager.LunarPhase.kFullMoon)
            {
                mOwningSim.RemoveAlarm(mWerewolfFullMoonAlarm);
                mWerewolfFullMoonAlarm = AlarmHandle.kInvalidHandle;
                return;
            }

            InteractionDefinition toWerewolfSingleton = OccultWerewolf.TransformationToWerewolf.Singleton as InteractionDefinition;
            if ((mOwningSim.InteractionQueue != null) && (mOwningSim.InteractionQueue.HasInteractionOfType(toWerewolfSingleton) == false))
            {
                if (mOwningSim.BuffManager.HasElement(BuffNames.Werewolf))
                {
                    if (mOwningSim.BuffManager.HasElement(BuffNames.FeralChange))
                    {
                        BuffInstance instance = mOwningSim.BuffManager.GetElement(BuffNames.FeralChange);
                        // The existing buff gets the same timeout and origin that a new one is
                        // given in the else branch. OnSunriseCallback later removes it.
                        instance.TimeoutCount = -1.0f;
                        instance.mBuffOrigin = Origin.FromFullMoon;
                    }
                    else
                    {
                        mOwningSim.BuffManager.AddElement(BuffNames.FeralChange, -1.0f, Origin.FromFullMoon);
                    }

                    if (mWerewolfSunriseAlarm == AlarmHandle.kInvalidHandle)
                    {
                        mWerewolfSunriseAlarm = mOwningSim.AddAlarmDay(World.GetSunriseTime(), DaysOfTheWeek.All,
                            OnSunriseCallback, mOwningSim.FullName + "'s Werewolf Alarm - Sunrise", AlarmType.NeverPersisted);
                    }

                    mOwningSim.RemoveAlarm(mWerewolfFullMoonAlarm);
                    mWerewolfFullMoonAlarm = AlarmHandle.kInvalidHandle;
                }
                else
                {
                    // Sim is not a werewolf, so make their werewolf
                    if (ForceTransformation(mOwningSim))
                    {
                        // Sent only when ForceTransformation queued the interaction, not when the
                        // transformation completes.
                        EventTracker.SendEvent(EventTypeId.kFullMoonTransformation, mOwningSim);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Overload that keeps the ghost, werewolf and pregnancy checks active.
        /// </summary>
        public static bool CanBecomeWerewolf(SimDescription simDes, bool forImmediateChange)
        {
            return CanBecomeWerewolf(simDes, forImmediateChange, false);
        }

        /// <summary>
        /// Mummies, genies, robots, imaginary friends, witches, fairies and vampires always get
        /// false. Ghosts, existing werewolves and pregnant sims get false unless
        /// ignoreWerewolfCheck is set. With forImmediateChange, teens and younger are refused. A
        /// pregnant adult with both flags true returns true.
        /// </summary>
        public static bool CanBecomeWerewolf(SimDescription simDes, bool forImmediateChange, bool ignoreWerewolfCheck)
        {
            if (simDes.IsGhost && !ignoreWerewolfCheck)
            {
                return false;
            }

            if (simDes.IsMummy || simDes.IsGenie || simDes.IsRobot || simDes.IsImaginaryFriend ||
                simDes.IsWitch || simDes.IsFairy || simDes.IsVampire || (simDes.IsWerewolf && !ignoreWerewolfCheck) || 
                (simDes.IsPregnant && !ignoreWerewolfCheck))
            {
                return false;
            }

            if (forImmediateChange && simDes.TeenOrBelow)
            {
                return false;
            }

            return true;
        }
    }
}
