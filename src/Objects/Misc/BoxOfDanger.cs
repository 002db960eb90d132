/*
 * Runs the stage magic tricks "The Human Statue" and "Watery Grave" on a box object for Sims in
 * the magician career. BoxOfDanger supplies one DoTrick interaction per trick and owns the statue
 * object, the cement-block geometry state and the smoke effect. DoTrick.Run routes the Sim to the
 * box, drives the "BoxOfDanger" animation state machine and calls RunTrick once through DoLoop.
 * RunTrick rolls success, failure or a deadly epic failure, then applies XP, the performance
 * meter, buffs or death. Animation script events call back into the pose-capture methods, which
 * turn the Sim's mesh into a stone statue; a static queue makes these captures run one Sim at a
 * time.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.Gameplay.CelebritySystem;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI.CAS;

namespace Sims3.Gameplay.Objects.Misc
{
    /// <summary>
    /// The box keeps at most one statue at a time in mStatue; every new trick and every reset
    /// removes the old one first.
    /// </summary>
    public class BoxOfDanger : BoxOfMagic
    {
        /// <summary>
        /// The values 0 and 1 are the two tricks and double as indexes into
        /// DoTrick.mMaterialStates; Count (2) selects the "Default" material, and None (-1) means
        /// "pick one at random" in CreateInstance.
        /// </summary>
        public enum Trick { None = -1, TheHumanStatue, WateryGrave, Count }

        /// <summary>
        /// XP is added to the MagicianCareer on a plain success; an epic failure grants none.
        /// </summary>
        [Tunable, TunableComment("Range: 0 - infinity, Description: # of XP Points they earn when the successfully pull of a trick")]        
        private static float kXptoGrantonSuccess = 10f;
        [Tunable, TunableComment("Range: 0 - infinity, Description: # of XP Points they earn when fail a trick")]
        private static float kXptoGrantonFail = 10f;
        /// <summary>
        /// Indexed by the Sim's Magic skill level, so it needs one entry for each level 0 to 10; at
        /// skill 4 the base fail chance is 35 percent.
        /// </summary>
        [Tunable, TunableComment("Chance to Fail Watery Grave based off of skill level. Skill 0-10")]
        protected static float[] kChanceToFailPerformingWateryGrave = new float[11] { 55, 50, 45, 40, 35, 30, 25, 20, 15, 10, 5 };
        [Tunable, TunableComment("Chance to Fail Human Statue based off of skill level. Skill 0-10")]
        protected static float[] kChanceToFailPerformingHumanStatue = new float[11] { 55, 50, 45, 40, 35, 30, 25, 20, 15, 10, 5 };
        /// <summary>
        /// This is rolled only after a regular failure has already been rolled, so at base tuning
        /// the overall chance is the fail chance times 5 percent, for example 40% x 5% = 2%.
        /// </summary>
        [Tunable, TunableComment("Range: 0 - 100, Description: Percent Chance to epic fail while inside regular fail")]
        private static float kChanceToEpicFail = 5;
        /// <summary>
        /// Both level gates are compared with the career level in Test, and the Watery Grave gate
        /// again in CreateInstance; at 0 no level is blocked.
        /// </summary>
        [Tunable, TunableComment("Level Watery Grave becomes available")]
        public static float kLevelForWateryGrave = 0;
        [Tunable, TunableComment("Level Human Statue becomes available")]
        public static float kLevelForHumanStatue = 0;
        [Tunable, TunableComment("Time it takes for Human Statue / Watery Grave Ghost to fade in.")]
        public static float kGhostFadeInTime = 30;
        /// <summary>
        /// Subtracted from the fail percentage in RunTrick before it is clamped to 0 to 100.
        /// </summary>
        [Tunable, TunableComment("Increased chance of success for Sims that have Daredevil trait, applied to all Box of Danger interactions, 0-100")]
        public static float kDaredevilSuccessBoost = 25f;
        /// <summary>
        /// The fail boost is added to the Watery Grave fail roll only, but the death boost is added
        /// to the epic-fail roll of either trick whenever the Sim is hydrophobic.
        /// </summary>
        [Tunable, TunableComment("Increased chance of failure when Hydrophobic Sims do the Watery Grave interaction, 0-100")]
        public static float kHydrophobicFailChanceBoost = 25f;
        [Tunable, TunableComment("Increased chance of epic failure (death) when Hydrophobic Sims do the Watery Grave interaction, 0-100")]
        public static float kHydrophobicDeathChanceBoost = 25f;
        /// <summary>
        /// The increase values are added to the performance meter on success; the decrease values
        /// are stored positive and negated when passed to the meter on failure.
        /// </summary>
        [Tunable, TunableComment("Performance Meter Increase On Success Swords of Destiny")]
        protected static float kPerformanceMeterIncreaseOnSuccessWateryGrave = 10;
        [Tunable, TunableComment("Performance Meter Increase On Success Vanishing Sim")]
        protected static float kPerformanceMeterIncreaseOnSuccessTheHumanStatue = 10;
        [Tunable, TunableComment("Performance Meter Decrease On Success Swords of Destiny *POSITIVE*")]
        protected static float kPerformanceMeterDecreaseOnFailWateryGrave = 10;
        [Tunable, TunableComment("Performance Meter Decrease On Success Vanishing Sim *POSITIVE*")]
        protected static float kPerformanceMeterDecreaseOnFailTheHumanStatue = 10;

        /// <summary>
        /// The hash names the footprint that Run enables to push Sims off the box area and that
        /// Cleanup disables.
        /// </summary>
        public static uint sFootprintPathingHash = ResourceUtils.HashString32("boxOfDanger_ftp_pathingToggle");
        /// <summary>
        /// The key works out to "Gameplay/Objects/PerformanceObjects/BoxOfDanger": Substring(6)
        /// drops "Sims3." and each dot becomes a slash.
        /// </summary>
        private static readonly string sLocalizationKey = "Sims3.Gameplay.Objects.PerformanceObjects".Substring(6).Replace('.', '/') + "/BoxOfDanger";

        /// <summary>
        /// Builds the full key as "&lt;base&gt;:&lt;name&gt;", so every trick name, path and menu
        /// label is looked up under the same base.
        /// </summary>
        public static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Static, so the line is shared by every box and every DoTrick; a Sim must reach the head
        /// before its pose is captured, which makes captures happen one at a time.
        /// </summary>
        [Persistable]
        private static Queue<Sim> mStatueLine = new Queue<Sim>();

        /// <summary>
        /// Built out of world when a Human Statue trick starts, then given a model and placed in
        /// the world by the pose-capture methods.
        /// </summary>
        private GameObject mStatue;
        /// <summary>
        /// Set when the cement block geometry is shown, so CleanUpStatue knows to hide the block at
        /// once instead of fading the statue.
        /// </summary>
        public bool mCementBlock;
        private VisualEffect mVFX;

        /// <summary>
        /// Loops over the two real trick values and returns one DoTrick pair for each, labelled by
        /// the trick's enum name and grouped under the "PerformTrick" path.
        /// </summary>
        public override List<InteractionObjectPair> GetAllProxyInteractions(IGameObject target)
        {
            List<InteractionObjectPair> results = new List<InteractionObjectPair>();
            Trick trick;
            for (int i = (int)Trick.TheHumanStatue; i <= (int)Trick.WateryGrave; i++)
            {
                trick = (Trick)i;
                results.Add(new InteractionObjectPair(new DoTrick.Definition(trick.ToString(), trick, "PerformTrick"), this));
            }
            return results;
        }

        /// <summary>
        /// Removing the handler before adding it keeps a single subscription even if startup runs
        /// more than once on the same object.
        /// </summary>
        public override void OnStartup()
        {
            base.OnStartup();
            AddInteraction(DoTrick.Singleton);
            ItemComp.OnAddToInventoryEvent -= LocalOnAddToInventoryEvent;
            ItemComp.OnAddToInventoryEvent += LocalOnAddToInventoryEvent;
        }

        /// <summary>
        /// Any running smoke is stopped first, so mVFX only ever holds the newest effect.
        /// </summary>
        private void FireSmokeVfx()
        {
            CleanUpSmokeVFX();
            mVFX = VisualEffect.Create("ep6BODStatueSmoke_main");
            mVFX.ParentTo(this, Slot.AtFx);
            mVFX.Start();
        }

        /// <summary>
        /// Putting the box into an inventory takes down any statue left standing beside it.
        /// </summary>
        private void LocalOnAddToInventoryEvent(IGameObject gnome, Inventory inventory)
        {
            CleanUpStatue();
        }

        /// <summary>
        /// Resets of both kinds go through ResetObject before the base class runs.
        /// </summary>
        protected override void DoReset(ResetInformation resetInformation)
        {
            PendingStageSetup = false;
            ResetObject();
            base.DoReset(resetInformation);
        }

        public override void Destroy()
        {
            ResetObject();
            base.Destroy();
        }

        /// <summary>
        /// Unlike CleanUpStatue this destroys the statue without fading and also empties the shared
        /// statue line, dropping the entries of Sims at other boxes as well.
        /// </summary>
        private void ResetObject()
        {
            // Clean up anything and reset all to default position;
            mStatueLine.Clear();
            if (mStatue != null)
            {
                mStatue.Destroy();
                mStatue = null;
            }
            SetGeometryState("cementBlockInvisible");
            CleanUpSmokeVFX();
            mCementBlock = false;
        }

        /// <summary>
        /// With the cement block showing, the statue and the block vanish at once; otherwise the
        /// statue fades out. The 10-tick sleep gives the fade time to play before the statue is
        /// destroyed.
        /// </summary>
        private void CleanUpStatue()
        {
            if (mStatue != null)
            {
                if (mCementBlock)
                {
                    mStatue.SetOpacity(0f, 0f);
                    SetGeometryState("cementBlockInvisible");
                    mCementBlock = false;
                }
                else
                {
                    mStatue.FadeOut();
                }
                Simulator.Sleep(10);
                mStatue.Destroy();
                mStatue = null;
            }
        }

        /// <summary>
        /// Stopping and dropping the reference lets a later FireSmokeVfx start clean.
        /// </summary>
        private void CleanUpSmokeVFX()
        {
            if (mVFX != null)
            {
                mVFX.Stop();
                mVFX = null;
            }
        }

        /// <summary>
        /// One instance runs one trick for one Sim; mFailed and mEpicFailed are written by RunTrick
        /// and read by Run, the pose-capture methods and Cleanup.
        /// </summary>
        public class DoTrick : Interaction<Sim, BoxOfDanger>
        {
            /// <summary>
            /// A definition carries a fixed trick, its menu label key and its menu path; the
            /// parameterless one is the Singleton and leaves the trick as None.
            /// </summary>
            public sealed class Definition : InteractionDefinition<Sim, BoxOfDanger, DoTrick>, IUsableDuringShow
            {
                public string Path
                {
                    get
                    {
                        return mPath;
                    }
                }
                public Trick CurrentTrick
                {
                    get
                    {
                        return mTrick;
                    }
                }

                /// <summary>
                /// An empty mKeyName makes GetInteractionName return an empty string, as with the
                /// parameterless constructor.
                /// </summary>
                private string mKeyName = String.Empty;
                private string mPath = String.Empty;
                private Trick mTrick = Trick.None;

                public Definition()
                {
                    mTrick = Trick.None;
                }

                public Definition(string keyName, Trick trick, string path)
                {
                    mKeyName = keyName;
                    mTrick = trick;
                    mPath = path;
                }

                /// <summary>
                /// Maps the career's PerformanceTricks value to a Trick; any other value leaves the
                /// trick as None and the key name empty.
                /// </summary>
                public Definition(PerformanceTricks performTrick)
                {
                    switch (performTrick)
                    {
                        case PerformanceTricks.HumanStatue:
                            mKeyName = Trick.TheHumanStatue.ToString();
                            mTrick = Trick.TheHumanStatue;
                            mPath = "PerformTrick";
                            break;
                        case PerformanceTricks.WateryGrave:
                            mKeyName = Trick.WateryGrave.ToString();
                            mTrick = Trick.WateryGrave;
                            mPath = "PerformTrick";
                            break;
                    }
                }

                /// <summary>
                /// Returns a single menu level, the localized path text with an ellipsis added.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { BoxOfDanger.LocalizeString(mPath, new object[0]) + Localization.Ellipsis };
                }

                protected override string GetInteractionName( Sim actor,  BoxOfDanger target,  InteractionObjectPair iop)
                {
                    if (mKeyName != String.Empty)
                    {
                        return BoxOfDanger.LocalizeString(mKeyName, new object[0]);
                    }
                    return String.Empty;
                }

                /// <summary>
                /// Sims without a MagicianCareer get no pairs; magicians get one per trick, built
                /// the same way as in GetAllProxyInteractions.
                /// </summary>
                protected override void AddInteractions( InteractionObjectPair iop,  Sim actor,  BoxOfDanger target,  List<InteractionObjectPair> results)
                {
                    MagicianCareer magician = actor.Occupation as MagicianCareer;
                    if (magician != null)
                    {
                        Trick trick;
                        for (int i = (int)Trick.TheHumanStatue; i <= (int)Trick.WateryGrave; i++)
                        {
                            trick = (Trick)i;
                            results.Add(new InteractionObjectPair(new DoTrick.Definition(trick.ToString(), trick, "PerformTrick"), target));
                        }
                    }
                }
                
                /// <summary>
                /// The Sim needs a MagicianCareer whose level meets the gate of the chosen trick; a
                /// None trick skips both level checks. The box must also be out of any inventory,
                /// not destroyed, and must pass the shared stage test.
                /// </summary>
                protected override bool Test( Sim a,  BoxOfDanger target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    MagicianCareer career = a.Occupation as MagicianCareer;

                    if (career == null)
                    {
                        return false;
                    }
                    if (mTrick == Trick.WateryGrave && career.Level < kLevelForWateryGrave)
                    {
                        return false;
                    }
                    else if (mTrick == Trick.TheHumanStatue && career.Level < kLevelForHumanStatue)
                    {
                        return false;
                    }

                    return !target.InInventory && !target.HasBeenDestroyed && GenericPerformanceObject.CommonStageTest(a, target);
                }

                /// <summary>
                /// Picks the trick for the new instance: the definition's own, or a random one of
                /// the two when it is None.
                /// </summary>
                protected override InteractionInstance CreateInstance( ref InteractionInstanceParameters parameters)
                {
                    DoTrick instance = new DoTrick();
                    if (mTrick == Trick.None)
                    {
                        instance.mCurrentTrick = (Trick)RandomUtil.GetInt((int)Trick.TheHumanStatue, (int)Trick.WateryGrave);
                    }
                    else
                    {
                        instance.mCurrentTrick = mTrick;
                    }

                    // Even a picked or random Watery Grave becomes The Human Statue when the
                    // career level is below the Watery Grave gate; Sims outside the career keep
                    // the chosen trick.
                    MagicianCareer career = parameters.Actor.SimDescription.Occupation as MagicianCareer;
                    if (career != null &&
                        career.Level < kLevelForWateryGrave &&
                        instance.mCurrentTrick == Trick.WateryGrave)
                    {
                        instance.mCurrentTrick = Trick.TheHumanStatue;
                    }

                    instance.Init(ref parameters);
                    return instance;
                }
            }

            /// <summary>
            /// Registered by OnStartup; its trick is None, so running it picks a trick at random.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// At most one of these ends up true: an epic failure clears mFailed. Both false means
            /// success.
            /// </summary>
            protected bool mEpicFailed;
            protected bool mFailed;

            /// <summary>
            /// Only set by LowLODPose: a temporary copy of the actor used to build the statue mesh,
            /// removed again by CleanupLODSim.
            /// </summary>
            public Sim mLODModelSim;
            public SimDescription mLODDescSim;
            
            private Trick mCurrentTrick = Trick.None;
            /// <summary>
            /// Indexed by Trick: TheHumanStatue (0) gives "Cement", WateryGrave (1) gives "Water"
            /// and Count (2) gives "Default".
            /// </summary>
            private string[] mMaterialStates = new string[3] { "Cement", "Water", "Default" };

            public override string GetInteractionName()
            {
                return LocalizeString(mCurrentTrick.ToString(), new object[0]);
            }

            /// <summary>
            /// Each trick gets its own small icon; any other value falls back to the base icon.
            /// </summary>
            public override ThumbnailKey GetIconKey()
            {
                ThumbnailKey key = ThumbnailKey.kInvalidThumbnailKey;
                switch (mCurrentTrick)
                {
                    case Trick.TheHumanStatue:
                        key = new ThumbnailKey(ResourceKey.CreatePNGKey("w_box_of_danger_buried_alive", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP6)), ThumbnailSize.Small);
                        break;
                    case Trick.WateryGrave:
                        key = new ThumbnailKey(ResourceKey.CreatePNGKey("w_box_of_danger_watery_grave", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP6)), ThumbnailSize.Small);
                        break;
                    default:
                        key = base.GetIconKey();
                        break;
                }
                return key;
            }

            /// <summary>
            /// Clears any old statue, routes to slot 0, sets up the state machine and runs RunTrick
            /// once through DoLoop, then restores the box and reports the trick. The return value
            /// is mFailed.
            /// </summary>
            protected override bool Run()
            {
                // Clean up anything and reset all to default position;
                if (Target.mStatue != null)
                {
                    // A statue left by an earlier trick gets a puff of smoke and is removed before
                    // this one starts.
                    Target.FireSmokeVfx();
                    Target.CleanUpStatue();
                }

                // Returns before any state machine or footprint setup when routing fails.
                if (!Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_0))
                {
                    // we failed to route
                    return false;
                }

                // The statue object exists out of world from here; the capture handlers give it a
                // model and place it.
                if (mCurrentTrick == Trick.TheHumanStatue)
                {
                    Target.mStatue = GlobalFunctions.CreateObjectOutOfWorld("HumanStatueBuff") as GameObject;
                }

                // negative reaction if hydrophobic
                if (mCurrentTrick == Trick.WateryGrave && Actor.HasTrait(TraitNames.Hydrophobic))
                {
                    // The Hydrophobic buff is added paused; Cleanup unpauses it once the trick
                    // ends.
                    Actor.PlayReaction(ReactionTypes.WhyMe, Target, ThoughtBalloonAxis.kDislike, ReactionSpeed.ImmediateWithoutOverlay);
                    Actor.BuffManager.AddElementPaused(BuffNames.Hydrophobic, Origin.FromBoxOfDanger);
                }

                // The box must be set as an actor of the state machine before any AnimateSim call
                // in RunTrick.
                EnterStateMachine("BoxOfDanger", "Enter", "x");
                SetActor("boxOfDanger", Target);
                Target.EnableFootprintAndPushSims(BoxOfDanger.sFootprintPathingHash, Actor, false);
                StandardEntry();
                StartStages();

                BeginCommodityUpdates();
                // The box takes the trick's look, cement or water, for the length of the trick.
                Target.SetMaterial(mMaterialStates[(int)mCurrentTrick]);
                // DoLoop calls RunTrick; its result decides whether commodity updates are ended as
                // added and whether the trick event is sent.
                bool commoditiesAdded = DoLoop(ExitReason.Default, RunTrick, mCurrentStateMachine);
                // Frankenstein Sims get a short-out pushed after Watery Grave whatever the result.
                if (Actor.SimDescription.IsFrankenstein && mCurrentTrick == Trick.WateryGrave)
                {
                    OccultFrankenstein.PushFrankensteinShortOut(Actor);
                }
                // After an epic failure the box keeps the trick's cement or water look; otherwise
                // it returns to "Default".
                if (!mEpicFailed)
                {
                    Target.SetMaterial(mMaterialStates[(int)Trick.Count]);
                }
                EndCommodityUpdates(commoditiesAdded);

                StandardExit();

                // For The Human Statue the statue is cleared unless the Sim died off stage, so the
                // statue stays at the box after an off-stage death; smoke plays only when the
                // trick did not fail.
                if (mCurrentTrick == Trick.TheHumanStatue)
                {
                    MagicianCareer career = Actor.Occupation as MagicianCareer;
                    if (!mEpicFailed || career.StagePerformingOn != null)
                    {
                        if (!mFailed)
                        {
                            Target.FireSmokeVfx();
                        }
                        Target.CleanUpStatue();
                    }
                }

                // Clears the Finished exit reason that RunTrick added to end the loop.
                Actor.ClearExitReasons();

                // The trick event goes out only when DoLoop reported commodities added; its
                // success flag is true only when neither failure flag is set.
                if (commoditiesAdded)
                {
                    if (mCurrentTrick == Trick.WateryGrave)
                    {
                        EventTracker.SendEvent(new PerformanceCareerEvent(EventTypeId.kPerformedTrick, Actor, PerformanceTricks.WateryGrave, !mFailed && !mEpicFailed));
                    }
                    else if (mCurrentTrick == Trick.TheHumanStatue)
                    {
                        EventTracker.SendEvent(new PerformanceCareerEvent(EventTypeId.kPerformedTrick, Actor, PerformanceTricks.HumanStatue, !mFailed && !mEpicFailed));
                    }                    
                }

                return mFailed;
            }

            /// <summary>
            /// Registers the animation script-event handlers, plays the enter and trick states,
            /// rolls the result, then plays the matching exit and applies its rewards or penalties.
            /// </summary>
            private void RunTrick(StateMachineClient smc, InteractionInstance.LoopData ld)
            {
                // Each handler is one-shot and fires when the animation raises that event number,
                // so the statue capture, the cement block, the stage effects and visibility follow
                // the animation's timing.
                AddOneShotScriptEventHandler(103u, PoseCapture);
                AddOneShotScriptEventHandler(110u, ChangeGeoState);
                AddOneShotScriptEventHandler(201u, SuccessStageEvent);
                AddOneShotScriptEventHandler(301u, FailStageEvent);
                AddOneShotScriptEventHandler(401u, SetSimInvisible);
                AddOneShotScriptEventHandler(402u, SetSimVisible);

                AnimateSim("Enter");
                AnimateSim(mCurrentTrick.ToString());

                // The BornToDoThis buff skips every roll, so the trick always succeeds.
                if (Actor.BuffManager.HasElement(BuffNames.BornToDoThis))
                {
                    mFailed = false;
                }
                else
                {
                    // Fail chance in percent. Example: Watery Grave at Magic skill 3 is 40, plus
                    // 25 for hydrophobic is 65, minus 25 for daredevil is 40, plus the heckle
                    // chance.
                    float num = 0;

                    // Try to fail them now at the start of the interaction
                    if (mCurrentTrick == Trick.WateryGrave)
                    {
                        // The Magic skill level indexes the table directly, so the Sim is expected
                        // to have the Magic skill.
                        num = kChanceToFailPerformingWateryGrave[Actor.SkillManager.GetElement(SkillNames.Magic).SkillLevel];
                        if (Actor.HasTrait(TraitNames.Hydrophobic))
                        {
                            num += kHydrophobicFailChanceBoost;
                        }
                    }
                    if (mCurrentTrick == Trick.TheHumanStatue)
                    {
                        num = kChanceToFailPerformingHumanStatue[Actor.SkillManager.GetElement(SkillNames.Magic).SkillLevel];
                    }
                    if (Actor.HasTrait(TraitNames.Daredevil))
                    {
                        num -= kDaredevilSuccessBoost;
                    }
                    if (Actor.HasTrait(TraitNames.NaturalBornPerformer))
                    {
                        num -= TraitTuning.kNaturalBornPerformerReducedChanceToFailWhilePerforming;
                    }
                    // Heckling raises the fail chance for both tricks; the result is clamped so
                    // the roll always gets a value from 0 to 100.
                    num += Actor.OccupationAsPerformanceCareer.ChanceOfHeckleFail;
                    num = MathUtils.Clamp(num, 0, 100);
                    if (RandomUtil.RandomChance(num))
                    {
                        mFailed = true;
                        // Example: base 5 plus 0 heckle chance plus 25 for hydrophobic gives a 30
                        // percent chance that the failure turns deadly.
                        float epicFailChance = kChanceToEpicFail + Actor.OccupationAsPerformanceCareer.ChanceOfHeckleFail;
                        if (Actor.HasTrait(TraitNames.Hydrophobic))
                        {
                            epicFailChance += kHydrophobicDeathChanceBoost;
                        }
                        epicFailChance = MathUtils.Clamp(epicFailChance, 0, 100);
                        // Death is possible only when the Sim owns the box and has not already
                        // died in some other way; an epic failure replaces the plain failure.
                        if (Target.SimOwner == Actor.SimDescription && Actor.SimDescription.DeathStyle == SimDescription.DeathType.None && RandomUtil.RandomChance(epicFailChance))
                        {
                            mFailed = false;
                            mEpicFailed = true;
                            if (Passport.Passport.IsHostedPassportSim(Actor))
                            {
                                Actor.SimDescription.mShowResult = PASSPORTFINISHTYPE.PASSPORTFINISHTYPE_DIED;
                            }
                        }
                    }
                }

                // Commodity updates end here, before the exit animation; Run ends them again after
                // DoLoop returns.
                EndCommodityUpdates(true);
                // Adding ExitReason.Finished ends the DoLoop started in Run; Run later clears exit
                // reasons.
                Actor.AddExitReason(ExitReason.Finished);

                float increaseOnSuccess = 0f;
                float decreaseOnFail = 0f;
                // Starts as a value that is no PerformanceTricks entry, and keeps it only if the
                // trick is neither of the two.
                PerformanceTricks performanceTrick = (PerformanceTricks)(-1);

                switch (mCurrentTrick)
                {
                    case Trick.WateryGrave:
                        increaseOnSuccess = kPerformanceMeterIncreaseOnSuccessWateryGrave;
                        decreaseOnFail = kPerformanceMeterDecreaseOnFailWateryGrave;
                        performanceTrick = PerformanceTricks.WateryGrave;
                        break;
                    case Trick.TheHumanStatue:
                        increaseOnSuccess = kPerformanceMeterIncreaseOnSuccessTheHumanStatue;
                        decreaseOnFail = kPerformanceMeterDecreaseOnFailTheHumanStatue;
                        performanceTrick = PerformanceTricks.HumanStatue;
                        break;
                }

                // Plain failure: the meter drops by the trick's amount, the fail exit plays, fail
                // XP is granted and the Sim is embarrassed.
                if (mFailed)
                {
                    PerformanceMeter.AddPerformanceProgress(Actor, -decreaseOnFail, performanceTrick, Autonomous);
                    AnimateSim(mCurrentTrick + "FailExit");
                    MagicianCareer career = Actor.Occupation as MagicianCareer;
                    career.UpdateXp(kXptoGrantonFail);
                    Actor.BuffManager.AddElement(BuffNames.Embarrassed, PerformanceCareer.kEmbarrassedBuffAffect, PerformanceCareer.kEmbarrassedBuffDuration, Origin.FromPublicFailure);
                    return;
                }

                // The Sim is hidden before the death animation plays.
                if (mEpicFailed)
                {
                    // Death loop.
                    Actor.SetOpacity(0f, 0f);
                    AnimateSim(mCurrentTrick + "Death");
                    MagicianCareer career = Actor.Occupation as MagicianCareer;
                    // On stage the Sim is not killed now: it becomes a ghost and is handed to the
                    // stage as SimToKillAfterShow. Off stage it dies at once with the trick's
                    // death type.
                    if (career != null && career.StagePerformingOn != null)
                    {
                        // Set up new ghost.
                        Actor.FadeOut(true);
                        if (mCurrentTrick == Trick.TheHumanStatue)
                        {
                            Actor.SimDescription.SetDeathStyle(SimDescription.DeathType.HumanStatue, false);
                        }
                        else
                        {
                            Actor.SimDescription.SetDeathStyle(SimDescription.DeathType.WateryGrave, false);
                        }
                        // The death style just set becomes the ghost state; bots get a fixed state
                        // instead.
                        uint ghostState = (uint)Actor.SimDescription.DeathStyle;
                        if (!Actor.SimDescription.IsEP11Bot)
                        {
                            World.ObjectSetGhostState(Actor.ObjectId, ghostState, (uint)Actor.SimDescription.AgeGenderSpecies);
                        }
                        else
                        {
                            World.ObjectSetGhostState(Actor.ObjectId, 0x17u, (uint)Actor.SimDescription.AgeGenderSpecies);
                        }
                        career.StagePerformingOn.SimToKillAfterShow = Actor;
                        Actor.SimDescription.ShowSocialsOnSim = false;
                        // The ghost does not act on its own or take socials, and loses all buffs,
                        // until the stage deals with it after the show.
                        Actor.Autonomy.IncrementAutonomyDisabled();
                        Actor.BuffManager.RemoveAllElements();
                        if (mCurrentTrick == Trick.WateryGrave)
                        {
                            AnimateSim("DeathExit");
                        }
                        Actor.FadeIn(true);
                    }
                    else
                    {
                        if (mCurrentTrick == Trick.TheHumanStatue)
                        {
                            Actor.Kill(SimDescription.DeathType.HumanStatue);
                        }
                        else
                        {
                            Actor.Kill(SimDescription.DeathType.WateryGrave);
                        }
                    }
                    return;
                }

                // Success
                MagicianCareer successCareer = Actor.Occupation as MagicianCareer;
                // Success grants XP, plays the success exit and raises the performance meter by
                // the trick's amount.
                successCareer.UpdateXp(kXptoGrantonSuccess);
                AnimateSim(mCurrentTrick + "SuccessExit");
                PerformanceMeter.AddPerformanceProgress(Actor, increaseOnSuccess, performanceTrick, Autonomous);
            }

            /// <summary>
            /// Chooses the capture method from the device's SimQuality option: a low setting builds
            /// a copy of the Sim, any other setting captures the actor's own mesh.
            /// </summary>
            private void PoseCapture(StateMachineClient sender, IEvent evt)
            {
                uint simQuality = 0;
                DeviceConfig.GetOption("SimQuality", out simQuality);
                if (simQuality == (uint)DeviceLevel.Low)
                {
                    LowLODPose();
                }
                else
                {
                    HighLODPose();
                }
            }

            /// <summary>
            /// Waits its turn in the shared line, builds a temporary copy of the actor, waits for
            /// its sculpture build, captures its mesh into the statue and places the statue at the
            /// box.
            /// </summary>
            public void LowLODPose()
            {
                // The Sim is added to the back and waits until it reaches the head; it is added
                // again if something removed its entry, such as ResetObject clearing the line.
                mStatueLine.Enqueue(Actor);

                while (mStatueLine.Peek() != Actor)
                {
                    Simulator.Sleep(1);

                    // Code to protect us from ourselves in code above!
                    if (!mStatueLine.Contains(Actor))
                    {
                        mStatueLine.Enqueue(Actor);
                    }
                }

                // With no statue or no occupation the Sim is made visible and the box is reset;
                // ResetObject empties the line, so no entry is left behind.
                if (Target.mStatue == null || Actor.Occupation == null)
                {
                    Actor.SetOpacity(1f, 0f);
                    Target.ResetObject();
                    return;
                }

                bool hack = false;

                ModelGrab grab = null;

                // Instantiate the Low LOD Sim
                mLODDescSim = new SimDescription(Actor.SimDescription);
                // Every failure after this point goes through StatueFailed so the copy and its
                // household entry are removed.
                if (mLODDescSim == null)
                {
                    StatueFailed();
                    return;
                }

                // The copy lives in the NPC household only while the statue is built;
                // CleanupLODSim takes it out again.
                Household.NpcHousehold.AddTemporary(mLODDescSim);

                mLODModelSim = mLODDescSim.Instantiate(Actor.Position, mLODDescSim.DefaultOutfitKey, true, true);
                if (mLODModelSim == null)
                {
                    StatueFailed();
                    return;
                }

                // The copy is kept invisible; only its captured mesh is used.
                mLODModelSim.SetOpacity(0f, 0);

                // The sculpture build runs as its own simulator task; the loop below waits on it.
                SimBuilderTaskSculpture builder = new SimBuilderTaskSculpture(Actor.SimDescription, mLODModelSim.ObjectId, 1);
                Simulator.AddObject(builder);
                // The wait is bounded to 5 minutes of game time; when that passes, hack is set and
                // the capture is abandoned.
                long start = SimClock.CurrentTicks;
                long end = start + SimClock.ConvertToTicks(5, TimeUnit.Minutes);
                while (!builder.CreatingEnded)
                {
                    if (start >= end)
                    {
                        hack = true;
                        break;
                    }
                    Simulator.Sleep(1);
                    start = SimClock.CurrentTicks;
                }
                builder.Stop();

                // The mesh is captured only when the build finished in time and reports Done;
                // otherwise the statue is abandoned.
                if (!hack && builder.Done)
                {
                    if (!hack)
                    {
                        ResourceKey key = World.CaptureMeshForSculpture(mLODModelSim.ObjectId);
                        if (key == ResourceKey.kInvalidResourceKey)
                        {
                            StatueFailed();
                            return;
                        }

                        grab = new ModelGrab(key);
                        Target.mStatue.SetModel(key);
                    }
                }
                else
                {
                    StatueFailed();
                    return;
                }

                // The copy is passed as the sculpture's model Sim, so the statue keeps a reference
                // to it.
                Target.mStatue.AddComponent<SculptureComponent>(new object[0]);
                Target.mStatue.SculptureComponent.SetSculptureInfo(Actor, SculptureComponent.SculptureMaterial.Stone, 0f, SculptingSkill.SculptureQuality.Normal, mLODModelSim);
                Target.mStatue.SculptureComponent.MedatorInstanceName = "HumanStatueBuff";
                Target.mStatue.SculptureComponent.SetModelGrab(grab);

                // A successful trick puts the statue on the box itself; a failed one puts it at
                // the box's first routing slot, where the Sim stood.
                if (!mFailed && !mEpicFailed)
                {
                    Target.mStatue.SetPosition(Target.Position);
                    Target.mStatue.SetForward(Target.ForwardVector);
                }
                else
                {
                    Slot slot = Target.GetRoutingSlots()[0];
                    Target.mStatue.SetPosition(Target.GetPositionOfSlot(slot));
                    Target.mStatue.SetForward(Target.GetForwardOfSlot(slot));
                }

                Target.mStatue.AddToWorld();
                Target.mStatue.SetOpacity(1f, 0f);
                // The real Sim is hidden so only the statue shows in its place.
                Actor.SetOpacity(0f, 0f);

                MagicianCareer career = Actor.Occupation as MagicianCareer;
                if (mEpicFailed && career != null && career.StagePerformingOn == null)
                {
                    Actor.SetOpacity(0f, 0f);
                }

                // Dequeue your Sim when you are done!
                if (mStatueLine.Contains(Actor))
                {
                    // This Sim reached the head before capturing, so Dequeue takes off the front
                    // entry.
                    mStatueLine.Dequeue();
                }
            }

            /// <summary>
            /// Captures the actor's own mesh instead of a copy, after the same wait in the shared
            /// line.
            /// </summary>
            public void HighLODPose()
            {
                mStatueLine.Enqueue(Actor);

                while (mStatueLine.Peek() != Actor)
                {
                    Simulator.Sleep(1);

                    // Code to protect us from ourselves in code above!
                    if (!mStatueLine.Contains(Actor))
                    {
                        mStatueLine.Enqueue(Actor);
                    }
                }

                if (Target.mStatue == null || Actor.Occupation == null)
                {
                    Actor.SetOpacity(1f, 0f);
                    Target.ResetObject();
                    return;
                }

                ObjectGuid actorId = Actor.ObjectId;
                ResourceKey key = ResourceKey.kInvalidResourceKey;

                // Tries the capture up to 10 times, sleeping one tick before each try, and keeps
                // the first valid key.
                for (int i = 0; i < 10; i++)
                {
                    Simulator.Sleep(1);
                    key = World.CaptureMeshForSculpture(actorId);
                    if (key != ResourceKey.kInvalidResourceKey)
                    {
                        break;
                    }
                }

                // The statue and occupation are checked again because the sleeps let other code
                // run, which may have reset the box.
                if (key == ResourceKey.kInvalidResourceKey || Target.mStatue == null || Actor.Occupation == null)
                {
                    Actor.SetOpacity(1f, 0f);
                    Target.ResetObject();
                    return;
                }

                Target.mStatue.SetModel(key);
                ModelGrab grab = new ModelGrab(key);
                Target.mStatue.AddComponent<SculptureComponent>(new object[0]);
                SculptingSkill.SculptureQuality quality = SculptingSkill.SculptureQuality.Normal;
                // Unlike the low path, the actor itself is recorded as the sculpture's model Sim.
                Target.mStatue.SculptureComponent.SetSculptureInfo(Actor, SculptureComponent.SculptureMaterial.Stone, 10f, quality, Actor);
                Target.mStatue.SculptureComponent.SetModelGrab(grab);

                // The statue always stands at the first routing slot here, whatever the result.
                Slot routingSlot = Target.GetRoutingSlots()[0];
                Target.mStatue.SetPosition(Target.GetPositionOfSlot(routingSlot));
                Target.mStatue.SetForward(Target.GetForwardOfSlot(routingSlot));                
                Target.mStatue.AddToWorld();
                Target.mStatue.SetOpacity(1f, 0f);

                // After an epic failure off stage the Sim stays hidden so only the statue remains.
                MagicianCareer career = Actor.Occupation as MagicianCareer;
                if (mEpicFailed && career != null && career.StagePerformingOn == null)
                {
                    Actor.SetOpacity(0f, 0f);
                }

                // Dequeue your Sim when you are done!
                if (mStatueLine.Contains(Actor))
                {
                    mStatueLine.Dequeue();
                }
            }

            /// <summary>
            /// Undoes a half-built low path: removes the copy, shows the Sim again and resets the
            /// box, which also empties the shared line.
            /// </summary>
            public void StatueFailed()
            {
                CleanupLODSim();
                Actor.SetOpacity(1f, 0f);
                Target.ResetObject();
            }

            /// <summary>
            /// Each step checks for null and the fields are cleared, so calling it again, as
            /// Cleanup does, changes nothing.
            /// </summary>
            public void CleanupLODSim()
            {
                if (mLODDescSim != null && Household.NpcHousehold.Contains(mLODDescSim))
                {
                    Household.NpcHousehold.RemoveTemporary(mLODDescSim);
                }
                if (mLODModelSim != null)
                {
                    mLODModelSim.Destroy();
                    mLODModelSim = null;
                }
                if (mLODDescSim != null)
                {
                    mLODDescSim.Dispose();
                    mLODDescSim = null;
                }
            }

            /// <summary>
            /// The cement block shown here is hidden again by CleanUpStatue or ResetObject.
            /// </summary>
            private void ChangeGeoState(StateMachineClient sender, IEvent evt)
            {
                Target.SetGeometryState("cementBlockVisable");
                Target.mCementBlock = true;
            }

            /// <summary>
            /// Stage effects are posted only while the magician performs on a stage; the handler
            /// does nothing otherwise.
            /// </summary>
            private void SuccessStageEvent(StateMachineClient sender, IEvent evt)
            {
                MagicianCareer career = Actor.Occupation as MagicianCareer;
                if (career == null || career.StagePerformingOn == null)
                {
                    return;
                }
                career.StagePerformingOn.PostEvent(ShowEventType.kShowEffect2);
            }

            private void FailStageEvent(StateMachineClient sender, IEvent evt)
            {
                MagicianCareer career = Actor.Occupation as MagicianCareer;
                if (career == null || career.StagePerformingOn == null)
                {
                    return;
                }
                career.StagePerformingOn.PostEvent(ShowEventType.kShowEffectFailure);
            }

            /// <summary>
            /// The two visibility handlers let the animation hide and show the Sim; Cleanup
            /// restores visibility unless the trick ended in death.
            /// </summary>
            private void SetSimInvisible(StateMachineClient sender, IEvent evt)
            {
                Actor.SetOpacity(0f, 0f);
            }
            private void SetSimVisible(StateMachineClient sender, IEvent evt)
            {
                Actor.SetOpacity(1f, 0f);
            }

            /// <summary>
            /// Runs when the interaction ends, by any path: releases the low-path copy, leaves the
            /// shared line, restores the Sim and the box and stops the smoke.
            /// </summary>
            public override void Cleanup()
            {
                CleanupLODSim();
                // Removes this Sim from the queue wherever it stands, keeping the others in order.
                if (mStatueLine.Contains(Actor))
                {
                    List<Sim> remaining = new List<Sim>(mStatueLine);
                    remaining.Remove(Actor);
                    mStatueLine = new Queue<Sim>(remaining);
                }
                // After an epic failure the Sim's opacity is left to the ghost or death handling.
                if (Actor != null && !mEpicFailed)
                {
                    Actor.SetOpacity(1f, 0f);
                }
                Target.DisableFootprint(BoxOfDanger.sFootprintPathingHash);
                // Resumes the Hydrophobic buff that Run added paused for Watery Grave.
                if (Actor.BuffManager.HasElement(BuffNames.Hydrophobic))
                {
                    Actor.BuffManager.UnpauseBuff(BuffNames.Hydrophobic);
                }
                if (Target.mVFX != null)
                {
                    Target.mVFX.Stop();
                }
                base.Cleanup();
            }
        }
    }
}
