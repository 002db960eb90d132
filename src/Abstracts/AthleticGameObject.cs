/*
 * Implements the shared workout and training behaviour for exercise objects, with subclasses
 * supplying animation, sound, fitness bookkeeping and tuning through the abstract and virtual
 * hooks at the end of the class. A Sim uses the object through WorkOut, whose generic definition
 * expands into cardio and/or strength menu entries depending on the subclass flags. Its Run waits
 * in the object's line, changes outfit, routes to the object, drives the subclass state machine
 * and runs a loop that reports workout time, while fatigue and skill progress stages are shown in
 * the queue. A second Sim with enough Athletic skill can stand beside the exerciser through
 * TrainSim, which raises the trainee's skill and body shape gain while the trainee keeps working
 * out. QueueUpTrainSim queues both halves at once: a workout for a chosen Sim and a trainer
 * interaction already aimed at that Sim.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using EventTypeId = Sims3.Gameplay.EventSystem.EventTypeId;

namespace Sims3.Gameplay.Abstracts
{
    /// <summary>
    /// An object that can count "gym time" for Fitness nuts and Body Builders.
    /// </summary>
    public abstract class AthleticGameObject : GameObject, IPetGuardable
    {
        /// <summary>
        /// Per-object-type values that subclasses hand out through AthleticTuning; WorkOut reads
        /// them for pumped timing, fatigue scaling and the Athletic trait's fun rate, and TrainSim
        /// reads the look-at threshold.
        /// </summary>
        public class Tuning
        {
            /// <summary>
            /// Passed to the trainer's LookAtManager in TrainSim.Run while the trainer waits and
            /// trains.
            /// </summary>
            [TunableComment("Range: 0 to 100. Only objects of lookat interestingness above this value will be looked at while training sims")]
            public int kLookAtThresholdForTrain = 50;
            /// <summary>
            /// Checked in WorkOut.Run only when the actor has the Athletic trait.
            /// </summary>
            [TunableComment("Type: bool.  Description:  If a sim has Athletic skill, this object will prompt a Trait tip.")]
            public bool CanTriggerAthleticTraitTip;
            /// <summary>
            /// Example: at 0.05 and Athletic level 6, the fatigue multiplier starts from 1 - 0.05 *
            /// 6 = 0.7; at level 20 or above it would go negative and is clamped to 0.
            /// </summary>
            [TunableComment("Range: 0.0f to 0.1f.  Description: As you use athletic game objects, your Sim has an increase in the Fatigue motive.  As your Sim gains Athletic skill, your Sim will be less fatigued.  This tunable is the fatigue gain percentage decrease per athletic skill level.")]
            public float DelayFatiguePercentagePerAthleticSkillLevel = 0.05f;
            /// <summary>
            /// Used in WorkOut.Run as the Fun commodity multiplier in place of 1 when the actor has
            /// the Athletic trait, so the default doubles the Fun rate.
            /// </summary>
            [TunableComment("Range: Non-negative float.  Description:  Sims with the Athletic trait will distress at a faster rate than normal Sims while using athletic game objects.  This tunable is the multiplier to the normal destress rate.")]
            public float AthleticTraitDestressMultiplier = 2f;
            /// <summary>
            /// Delay of the one-shot alarm set in WorkOut.Run; when it fires, AddPumped still
            /// checks AthleticLevelToAddPumped.
            /// </summary>
            [TunableComment("Range: Positive floats.  Description: Number of Sim minutes in the 'Work Out' interaction in order to get the 'Pumped' buff.")]
            public float MinsToAddPumped = 60f;
            [TunableComment("Range: Positive integers.  Description:  Minimum Athletic skill level at which to get the 'Pumped' buff.")]
            public int AthleticLevelToAddPumped = 3;
        }

        #region Workout Interaction

        /// <summary>
        /// The exercise interaction itself. ConfigureInteraction sets tones and builds the progress
        /// stages before Run; Run performs the workout loop; Cleanup undoes alarms, jig, outfit
        /// helper and buff pausing even if Run stopped early.
        /// </summary>
        public class WorkOut : Interaction<Sim, AthleticGameObject>
        {
            /// <summary>
            /// Generic definition whose AddInteractions produces the concrete cardio and strength
            /// entries; its Test is shared by both subclasses.
            /// </summary>
            public class Definition : InteractionDefinition<Sim, AthleticGameObject, WorkOut>, IWakesLightSleeper
            {
                /// <summary>
                /// Returned from GetPath. Null from the parameterless constructor and an empty
                /// array when AddInteractions decides no submenu is needed, so the entry appears at
                /// the top level.
                /// </summary>
                public string[] MenuPath;

                public Definition()
                {
                }

                public Definition(string[] menuPath)
                {
                    MenuPath = menuPath;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return MenuPath;
                }

                /// <summary>
                /// Checks run in order and the first failing one decides: paparazzi are hidden with
                /// no tooltip, Fatigued Sims are greyed with the object's own greyed name, Couch
                /// Potatoes below the mood threshold are greyed with a gendered tooltip, and only
                /// then the subclass test runs.
                /// </summary>
                protected override bool Test(Sim a, AthleticGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    GreyedOutTooltipCallback callback = null;
                    if (RolePaparazzi.IsSimPaparazzi(a))
                    {
                        return false;
                    }
                    if (a.BuffManager.HasElement(BuffNames.Fatigued))
                    {
                        greyedOutTooltipCallback = callback ?? new GreyedOutTooltipCallback(() => target.GreyedInteractionName(a));
                        return false;
                    }
                    if (a.TraitManager.HasElement(TraitNames.CouchPotato) && (a.MoodManager.MoodValue < TraitTuning.CouchPotatoMoodForWorkOut))
                    {
                        if (a.IsFemale)
                        {
                            greyedOutTooltipCallback = CouchPotatoTraitGreyedTooltipFemale;
                        }
                        else
                        {
                            greyedOutTooltipCallback = CouchPotatoTraitGreyedTooltipMale;
                        }
                        return false;
                    }
                    return target.ObjectSpecificTestConditions(a, isAutonomous);
                }

                /// <summary>
                /// Male and female variants exist because the tooltip callback takes no arguments,
                /// so gender is fixed by choosing the method.
                /// </summary>
                private string CouchPotatoTraitGreyedTooltipMale()
                {
                    return LocalizeString(false, "CouchPotatoTraitGreyedTooltip", new object[0]);
                }

                private string CouchPotatoTraitGreyedTooltipFemale()
                {
                    return LocalizeString(true, "CouchPotatoTraitGreyedTooltip", new object[0]);
                }

                /// <summary>
                /// Example: an object with both Cardio and Strength gives a teen two entries under
                /// a "Workout" submenu; a child gets only the cardio entry with an empty path,
                /// since strength is teen or above and the submenu is built only for teens or
                /// above.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, AthleticGameObject target, List<InteractionObjectPair> results)
                {
                    string[] menu = (target.CardioAndStrength && actor.SimDescription.TeenOrAbove) ? new string[] { LocalizeString(actor.IsFemale, "Workout", new object[0]) } : new string[0];
                    if (target.Cardio)
                    {
                        results.Add(new InteractionObjectPair(new CardioDefinition(menu), target));
                    }
                    if (target.Strength)
                    {
                        if (actor.SimDescription.TeenOrAbove)
                        {
                            results.Add(new InteractionObjectPair(new StrengthDefinition(menu), target));
                        }
                    }
                }
            }

            /// <summary>
            /// Naming comes from the subclass's GetWorkoutCardioName; the marker interface lets
            /// other code recognise cardio workouts.
            /// </summary>
            public class CardioDefinition : Definition, ICardioInteractionDefinition
            {
                public CardioDefinition()
                {
                }

                public CardioDefinition(string[] menuPath) : base(menuPath)
                {
                }

                /// <summary>
                /// The base GetWorkoutCardioName returns an empty string, so subclasses offering
                /// cardio are expected to override it.
                /// </summary>
                protected override string GetInteractionName(Sim actor, AthleticGameObject target, InteractionObjectPair iop)
                {
                    return target.GetWorkoutCardioName(actor);
                }
            }

            public class StrengthDefinition : Definition, IStrengthInteractionDefinition
            {
                public StrengthDefinition()
                {
                }

                public StrengthDefinition(string[] menuPath) : base(menuPath)
                {
                }

                protected override string GetInteractionName(Sim actor, AthleticGameObject target, InteractionObjectPair iop)
                {
                    return target.GetWorkoutStrengthName(actor);
                }

                /// <summary>
                /// Repeats the age check so strength instances created directly from
                /// StrengthSingleton, as QueueUpTrainSim does, cannot be run by children either.
                /// </summary>
                protected override bool Test(Sim a, AthleticGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!a.SimDescription.TeenOrAbove)
                    {
                        return false;
                    }
                    return base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback);
                }
            }

            /// <summary>
            /// One-shot global alarm owned by the actor that grants Pumped; removed in Cleanup.
            /// </summary>
            private AlarmHandle mPumpedAlarm;
            /// <summary>
            /// Repeating alarm on the target that refreshes the stage display; it removes itself
            /// once the interaction leaves the queue.
            /// </summary>
            private AlarmHandle mStagesAlarm;
            /// <summary>
            /// Null when no fatigue stage applies, which switches DisplayAthleticStages to an
            /// indefinite leading stage.
            /// </summary>
            private Stage mFatigueStage;
            private SkillStage mSkillStage;
            private Skills.Athletic mAthleticSkill;
            private Sim.SwitchOutfitHelper mSwitchOutfitHelper;
            /// <summary>
            /// Object returned by SimRouteToAthleticObject; destroyed in Cleanup when set.
            /// </summary>
            private IGameObject mWorkoutJig;
            /// <summary>
            /// Zero Ticks means no workout is in progress, which Cleanup uses to decide whether
            /// WorkoutFinished still has to run.
            /// </summary>
            private Sims3.Gameplay.Utilities.DateAndTime mWorkoutStartTime;
            /// <summary>
            /// Number of animation switches done so far, compared against the loop lifetime in
            /// WorkOutLoop.
            /// </summary>
            private int mAnimLoopCounter = 0;
            /// <summary>
            /// Singleton expands through AddInteractions; CardioSingleton and StrengthSingleton are
            /// used to create instances directly when a workout is queued for another Sim.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();
            public static readonly CardioDefinition CardioSingleton = new CardioDefinition();
            public static readonly StrengthDefinition StrengthSingleton = new StrengthDefinition();
            private const string sLocalizationKey = "Gameplay/Abstracts/AthleticGameObject/WorkOut";

            /// <summary>
            /// Prefixes the entry name with the WorkOut localization key; each interaction class
            /// has its own copy with its own key.
            /// </summary>
            private static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, "Gameplay/Abstracts/AthleticGameObject/WorkOut:" + name, parameters);
            }

            public static string GetFatigueStageName(bool isFemale)
            {
                return LocalizeString(isFemale, "WorkOutFatigueStage", new object[0]);
            }

            public Stage FatigueStage
            {
                get
                {
                    return this.mFatigueStage;
                }
            }

            public Stage SkillStage
            {
                get
                {
                    return this.mSkillStage;
                }
            }

            /// <summary>
            /// Handed to NoSweatTone through SetTones so that tone can stop hygiene loss while it
            /// is selected.
            /// </summary>
            protected void HygienePauseFunction()
            {
                DisableMotiveDelta(CommodityKind.Hygiene);
            }

            /// <summary>
            /// Counterpart of HygienePauseFunction, re-enabling hygiene loss when NoSweatTone stops
            /// being current.
            /// </summary>
            protected void HygieneResumeFunction()
            {
                EnableMotiveDelta(CommodityKind.Hygiene);
            }

            /// <summary>
            /// Runs once when mPumpedAlarm fires. Example with default tuning: a level 2 Sim still
            /// working out at 60 minutes gets nothing and, since the alarm does not repeat, no
            /// later retry happens. The buff is added paused and stays paused until Cleanup
            /// unpauses it.
            /// </summary>
            protected void AddPumped()
            {
                if (this.mAthleticSkill.SkillLevel >= this.Target.AthleticTuning.AthleticLevelToAddPumped)
                {
                    Actor.BuffManager.AddElementPaused(BuffNames.Pumped, Origin.FromExercise);
                }
            }

            /// <summary>
            /// Called every minute by mStagesAlarm. When the actor is gone or the interaction has
            /// left the queue, it removes its own alarm instead of updating, so a cancelled workout
            /// stops refreshing.
            /// </summary>
            protected void CalculateAthleticStages()
            {
                if (((this.Actor == null) || this.Actor.HasBeenDestroyed) || ((this.Actor.InteractionQueue == null) || !this.Actor.InteractionQueue.HasInteraction(this)))
                {
                    this.Target.RemoveAlarm(this.mStagesAlarm);
                }
                else
                {
                    this.DisplayAthleticStages();
                }
            }

            /// <summary>
            /// Rebuilds the queue's progress stages. The fatigue rate is the base fatigue update
            /// times GetFatigueMultiplier, then scaled by GoodPacing or shifted by QuickBurst; a
            /// new stage is built only when that rate differs from the current stage's expected
            /// rate. The skill stage is shown only below max level, and beside fatigue only when it
            /// would finish first.
            /// </summary>
            protected void DisplayAthleticStages()
            {
                // Saved so the user's chosen stage survives the rebuild when it is still in the
                // new list.
                Stage activeStage = this.ActiveStage;
                if (this.mSkillStage != null)
                {
                    // Refreshes the skill completion estimate with its own expected rate.
                    this.mSkillStage.UpdateTimeOfCompletion(this.mSkillStage.ExpectedRateOfChange, this.Actor);
                }
                if (this.mFatigueStage != null)
                {
                    float commodityUpdate = base.GetCommodityUpdate(CommodityKind.Fatigue) * this.GetFatigueMultiplier();
                    if (this.CurrentTone is Skills.Athletic.GoodPacingTone)
                    {
                        commodityUpdate *= Skills.Athletic.GoodPacingFatigueMultiplier;
                    }
                    else if (this.CurrentTone is Skills.Athletic.QuickBurstTone)
                    {
                        commodityUpdate += Skills.Athletic.QuickBurstFatigueDelta;
                    }
                    // Relies on mFatigueStage being a BuffStage, which both the base
                    // ConfigureFatigueStage and this method produce.
                    if (commodityUpdate != (this.mFatigueStage as BuffStage).ExpectedRateOfChange)
                    {
                        this.mFatigueStage = new BuffStage(GetFatigueStageName(this.Actor.IsFemale), CommodityKind.Fatigue, BuffNames.Fatigued, DeltaStage.Direction.Negative, true, this.Actor, commodityUpdate, true, true);
                    }
                }
                List<Stage> stages;
                if (this.mFatigueStage != null)
                {
                    stages = new List<Stage>(new Stage[] { this.mFatigueStage });
                    if (((this.mAthleticSkill.SkillLevel < this.mAthleticSkill.NonPersistableData.MaxSkillLevel) && (this.mSkillStage != null)) && (this.mSkillStage.TimeRemaining(this) < this.mFatigueStage.TimeRemaining(this)))
                    {
                        stages.Add(this.mSkillStage);
                    }
                }
                else
                {
                    // Used when there is no fatigue stage, such as for vampires or a Body Builder
                    // on strength, so the workout still shows a leading stage that never
                    // completes.
                    stages = new List<Stage>(new Stage[] { new IndefiniteStage(this.GetInteractionName(), true) });
                    if ((this.mAthleticSkill.SkillLevel < this.mAthleticSkill.NonPersistableData.MaxSkillLevel) && (this.mSkillStage != null))
                    {
                        stages.Add(this.mSkillStage);
                    }
                }
                this.Stages = stages;
                // If the previous active stage was replaced, the list's default active stage is
                // kept instead.
                if (stages.Contains(activeStage))
                {
                    this.ActiveStage = activeStage;
                }
            }

            /// <summary>
            /// Runs before Run. Sets the tones with the hygiene callbacks, makes sure the actor has
            /// the Athletic skill, creates the skill stage for teens or above and the fatigue stage
            /// for non-vampires, shows them, then starts the per-minute refresh alarm.
            /// </summary>
            public override void ConfigureInteraction()
            {
                Skills.Athletic.HygienePauseCallback pause = new Skills.Athletic.HygienePauseCallback(HygienePauseFunction);
                Skills.Athletic.HygieneResumeCallback resume = new Skills.Athletic.HygieneResumeCallback(HygieneResumeFunction);
                this.Target.SetTones(this, pause, resume);
                if (this.mAthleticSkill == null)
                {
                    // AddElement is used to obtain the skill; its result is also relied on by
                    // GetFatigueMultiplier and AddPumped.
                    this.mAthleticSkill = (this.Actor.SkillManager.AddElement(SkillNames.Athletic) as Gameplay.Skills.Athletic);
                }
                if (this.Actor.SimDescription.TeenOrAbove)
                {
                    this.mSkillStage = new SkillStage(LocalizeString(this.Actor.IsFemale, "SkillStage", new object[0]), SkillNames.Athletic, this.Actor, base.GetCommodityUpdate(CommodityKind.SkillAthletic), true, true);
                }
                if (!this.Actor.SimDescription.IsVampire)
                {
                    this.mFatigueStage = this.Target.ConfigureFatigueStage(this.Actor, this.mAthleticSkill, this.Target, this);
                }
                this.DisplayAthleticStages();
                // First fires after one minute and then every minute; DeleteOnReset drops it when
                // the world resets.
                this.mStagesAlarm = this.Target.AddAlarmRepeating(1f, TimeUnit.Minutes, new AlarmTimerCallback(this.CalculateAthleticStages), 1f, TimeUnit.Minutes, "Work Out: Athletic Game Object", AlarmType.DeleteOnReset);
            }

            public override string DefaultToneText
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Skills/Athletic:NeutralTone", new object[0]);
                }
            }

            public override string DefaultToneDescription
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Skills/Athletic:NeutralToneDescription", new object[0]);
                }
            }

            /// <summary>
            /// Called on every pass of DoLoop in Run. A Fatigued actor gets a Finished exit reason,
            /// which ends the loop. Workout time is reported as kWorkedOut for every workout plus a
            /// strength or cardio event depending on the definition.
            /// </summary>
            public void WorkOutLoop(StateMachineClient smc, Sims3.Gameplay.Interactions.InteractionInstance.LoopData ld)
            {
                if (this.Actor.BuffManager.HasElement(BuffNames.Fatigued))
                {
                    this.Actor.AddExitReason(ExitReason.Finished);
                }
                // Example with the default 30: at lifetime 65 the quotient is 2, so if the counter
                // is 1 one switch happens and the counter becomes 2; each pass advances at most
                // one step.
                if ((int)(ld.mLifeTime / this.Target.SwitchAnimationLoopTime()) > this.mAnimLoopCounter)
                {
                    this.mAnimLoopCounter++;
                    this.Target.SwitchWorkoutAnimation(this.mCurrentStateMachine);
                }
                // Lets the subclass update animation parameters on every pass.
                this.Target.WorkOutLoopParameters(smc, this.Actor);
                EventTracker.SendEvent(new TimePassedEvent(EventTypeId.kWorkedOut, Actor, Target, ld.mDeltaTime));
                if (this.InteractionDefinition is StrengthDefinition)
                {
                    EventTracker.SendEvent(new TimePassedEvent(EventTypeId.kStrengthTimeAdded, Actor, Target, ld.mDeltaTime));
                }
                if (this.InteractionDefinition is CardioDefinition)
                {
                    EventTracker.SendEvent(new TimePassedEvent(EventTypeId.kCardioTimeAdded, Actor, Target, ld.mDeltaTime));
                }
            }

            /// <summary>
            /// Excludes workout dreams from being offered while this interaction runs, adding the
            /// strength or cardio one to match the definition.
            /// </summary>
            protected override void AddExcludedDreams(ICollection<DreamNames> excludedDreams)
            {
                base.AddExcludedDreams(excludedDreams);
                excludedDreams.Add(DreamNames.workout);
                if (this.InteractionDefinition is StrengthDefinition)
                {
                    excludedDreams.Add(DreamNames.do_a_strength_workout);
                }
                if (this.InteractionDefinition is CardioDefinition)
                {
                    excludedDreams.Add(DreamNames.do_a_cardio_workout);
                }
            }

            /// <summary>
            /// Example: a strength workout by a Body Builder, or a cardio workout by a Fitness Nut,
            /// returns 0 before traits; otherwise level 10 at 0.05 gives 0.5. Athletic and
            /// LycanthropyHuman trait multipliers then scale that value, so a 0 stays 0.
            /// </summary>
            public float GetFatigueMultiplier()
            {
                float multiplier = 1f;
                if (this.InteractionDefinition is StrengthDefinition)
                {
                    if (this.mAthleticSkill.IsBodyBuilder())
                    {
                        multiplier = 0f;
                    }
                    else
                    {
                        multiplier = 1f - (this.Target.AthleticTuning.DelayFatiguePercentagePerAthleticSkillLevel * this.mAthleticSkill.SkillLevel);
                        if (multiplier <= 0f)
                        {
                            multiplier = 0f;
                        }
                    }
                }
                else if (this.mAthleticSkill.IsFitnessNut())
                {
                    multiplier = 0f;
                }
                else
                {
                    multiplier = 1f - (this.Target.AthleticTuning.DelayFatiguePercentagePerAthleticSkillLevel * this.mAthleticSkill.SkillLevel);
                    if (multiplier <= 0f)
                    {
                        multiplier = 0f;
                    }
                }
                if (this.Actor.TraitManager.HasElement(TraitNames.Athletic))
                {
                    multiplier *= TraitTuning.AthleticTraitSimFatigueMultiplier;
                }
                if (this.Actor.TraitManager.HasElement(TraitNames.LycanthropyHuman))
                {
                    multiplier *= TraitTuning.LycanthropyHumanTraitSimFatigueMultiplier;
                }
                return multiplier;
            }

            /// <summary>
            /// Order: wait in line, start the outfit change, route, enter, start the state machine
            /// and hooks, begin commodity updates and stages, loop, then release the trainer,
            /// finish fitness bookkeeping and exit. Returns the loop's success.
            /// </summary>
            protected override bool Run()
            {
                // Waits up to kTimeToWaitToEvict minutes and may evict a lower priority user;
                // failing returns before any outfit change starts.
                if (this.Target.ShouldWaitInLine && !this.Target.Line.WaitForTurn(this, SimQueue.WaitBehavior.DefaultEvict, ExitReason.Default, kTimeToWaitToEvict))
                {
                    return false;
                }
                // Started before routing so the clothes change can be prepared during the walk;
                // Wait after StandardEntry blocks until it is done.
                this.mSwitchOutfitHelper = new Sim.SwitchOutfitHelper(this.Actor, Sim.ClothesChangeReason.GoingToWorkOut);
                this.mSwitchOutfitHelper.Start();
                IGameObject workoutJig;
                bool routed = this.Target.SimRouteToAthleticObject(this.Actor, out workoutJig);
                // Stored before checking the route result so Cleanup can destroy a jig even when
                // routing failed.
                this.mWorkoutJig = workoutJig;
                if (!routed)
                {
                    return false;
                }
                base.StandardEntry();
                this.mSwitchOutfitHelper.Wait(true);
                // WillChange tells the subclass whether the outfit spin animation is needed.
                this.mCurrentStateMachine = this.Target.EnterStateMachineAndInitParameters(this.Actor, this.mSwitchOutfitHelper.WillChange);
                // From here on the per-minute stage refresh set up in ConfigureInteraction no
                // longer runs.
                this.Target.RemoveAlarm(this.mStagesAlarm);
                this.mSwitchOutfitHelper.AddScriptEventHandler(this);
                // Makes sure mAthleticSkill is set before GetFatigueMultiplier and AddPumped read
                // it.
                if (this.mAthleticSkill == null)
                {
                    this.mAthleticSkill = (this.Actor.SkillManager.AddElement(SkillNames.Athletic) as Gameplay.Skills.Athletic);
                }
                this.Target.SetMaterialState(this.Actor);
                // Subclass sound hooks are tied to one-shot animation script events so sound
                // starts and stops with the animation.
                base.AddOneShotScriptEventHandler(0x3e9, new SacsEventHandler(this.Target.StartWorkoutSound));
                base.AddOneShotScriptEventHandler(0x3ea, new SacsEventHandler(this.Target.EndWorkoutSound));
                this.mCurrentStateMachine.RequestState("x", this.Target.JazzStateName(this.Actor, this.InteractionDefinition));
                // Sends kFellOnTreadmill for the actor when the animation raises that script
                // event.
                this.mCurrentStateMachine.AddOneShotScriptEventHandler(0x385, AnimationEventHelper.Create(EventTypeId.kFellOnTreadmill, this.Actor));
                // Tied to the actor and removed in Cleanup, so it fires only if the workout lasts
                // MinsToAddPumped minutes.
                this.mPumpedAlarm = AlarmManager.Global.AddAlarm(this.Target.AthleticTuning.MinsToAddPumped, TimeUnit.Minutes, new AlarmTimerCallback(this.AddPumped), "AthleticGameObject: Pumped", AlarmType.DeleteOnReset, this.Actor);
                // Computed once here; later tone changes only affect the displayed fatigue stage,
                // not this multiplier.
                float fatigueMultiplier = this.GetFatigueMultiplier();
                float delta = 1f;
                if (this.Actor.TraitManager.HasElement(TraitNames.Athletic))
                {
                    delta = this.Target.AthleticTuning.AthleticTraitDestressMultiplier;
                    if (this.Target.AthleticTuning.CanTriggerAthleticTraitTip)
                    {
                        TraitTipsManager.ShowTraitTip(13271263770231521664ul, this.Actor);
                    }
                }
                base.BeginCommodityUpdate(CommodityKind.Fun, delta);
                base.BeginCommodityUpdate(CommodityKind.Fatigue, fatigueMultiplier);
                base.BeginCommodityUpdates();
                // Covers NoSweatTone already being current when the loop begins.
                if (this.CurrentTone is Skills.Athletic.NoSweatTone)
                {
                    DisableMotiveDelta(CommodityKind.Hygiene);
                }
                // Stage estimates are then reset with the actual commodity rates now that the
                // updates have begun.
                this.StartStages();
                BuffStage fatigueStage = this.FatigueStage as BuffStage;
                if (fatigueStage != null)
                {
                    fatigueStage.ResetEstimatedRateOfChange(base.GetCommodityUpdate(CommodityKind.Fatigue), this.Actor);
                }
                SkillStage skillStage = this.SkillStage as SkillStage;
                if (skillStage != null)
                {
                    skillStage.UpdateTimeOfCompletion(base.GetCommodityUpdate(CommodityKind.SkillAthletic), this.Actor);
                }
                this.Actor.InteractionQueue.FireQueueChanged();
                // Set just before StartFitness, so Cleanup calls WorkoutFinished only when
                // StartFitness has run.
                this.mWorkoutStartTime = SimClock.CurrentTime();
                this.Target.StartFitness(this);
                // Disabled for the loop and enabled again after it, and again in Cleanup in case
                // Run stopped in between.
                this.Actor.SimRoutingComponent.DisableDynamicFootprint();
                bool succeeded = base.DoLoop(ExitReason.Default, new InteractionInstance.InsideLoopFunction(this.WorkOutLoop), this.mCurrentStateMachine);
                // A trainer whose head interaction is TrainSim is told to finish when the workout
                // ends; TrainSimDelegate would also stop once the trainee left WorkOut.
                Sim trainer = this.Target.OtherActor(this.Actor);
                if ((trainer != null) && (trainer.InteractionQueue.GetHeadInteraction() is TrainSim))
                {
                    trainer.AddExitReason(ExitReason.Finished);
                }
                this.WorkoutFinished();
                this.Actor.SimRoutingComponent.EnableDynamicFootprint();
                this.Target.RequestWorkOutExit(this.mCurrentStateMachine);
                // Commodity updates end after the exit animation is requested, using the loop's
                // success.
                base.EndCommodityUpdates(succeeded);
                base.StandardExit(true);
                return succeeded;
            }

            /// <summary>
            /// Example: a 90 minute workout passes 1.5 hours to StopFitness and the
            /// kStoppedWorkingOut event. Zeroing Ticks keeps Cleanup from reporting the same
            /// workout twice.
            /// </summary>
            private void WorkoutFinished()
            {
                float hoursPassed = SimClock.ElapsedTime(TimeUnit.Hours, this.mWorkoutStartTime);
                this.mWorkoutStartTime.Ticks = 0L;
                this.Target.StopFitness(this, hoursPassed);
                EventTracker.SendEvent(new IncrementalEvent(EventTypeId.kStoppedWorkingOut, Actor, Target, hoursPassed));
            }

            /// <summary>
            /// Runs after Run and also when Run stopped early, so every step checks its own state:
            /// the unfinished workout flag, whether StandardEntry was reached, and whether each
            /// field is set.
            /// </summary>
            public override void Cleanup()
            {
                if (this.mWorkoutStartTime.Ticks != 0L)
                {
                    this.WorkoutFinished();
                }
                // Object hooks run only when the object still exists and the interaction got past
                // StandardEntry, since before that nothing object-specific was started.
                if (((this.Target != null) && !this.Target.HasBeenDestroyed) && base.StandardEntryCalled)
                {
                    this.Target.ObjectSpecificPostConditions(this.Actor);
                    this.Target.EndWorkoutSound(null, null);
                    this.Target.ObjectSpecificWorkOutCleanup(this.Actor);
                }
                AlarmManager.Global.RemoveAlarm(this.mPumpedAlarm);
                if (this.mWorkoutJig != null)
                {
                    this.mWorkoutJig.Destroy();
                    this.mWorkoutJig = null;
                }
                if (this.mSwitchOutfitHelper != null)
                {
                    this.mSwitchOutfitHelper.Dispose();
                    this.mSwitchOutfitHelper = null;
                }
                // Unpausing Pumped lets a buff granted during the workout start acting once it is
                // over.
                if (((this.Actor != null) && !this.Actor.HasBeenDestroyed) && base.StandardEntryCalled)
                {
                    this.Actor.BuffManager.UnpauseBuff(BuffNames.Pumped);
                    this.Actor.SimRoutingComponent.EnableDynamicFootprint();
                    this.Actor.LookAtManager.EnableLookAts();
                }
                base.Cleanup();
            }
        }

        #endregion

        #region TrainSim

        /// <summary>
        /// This interaction on a sim aggregates with the train interaction on the exercise machine
        /// for the exercising sim
        /// </summary>
        public class TrainSim : Interaction<Sim, AthleticGameObject>
        {
            /// <summary>
            /// Added to every athletic object in OnStartup.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Naming and availability for the trainer; QueueTrainSim derives from it and replaces
            /// the test.
            /// </summary>
            protected class Definition : InteractionDefinition<Sim, AthleticGameObject, TrainSim>
            {
                /// <summary>
                /// Names the Sim currently using the object, or fills an empty name when nobody is
                /// on it.
                /// </summary>
                protected override string GetInteractionName(Sim a, AthleticGameObject target, InteractionObjectPair interaction)
                {
                    Sim sim = target.OtherActor(a);
                    if (sim != null)
                    {
                        return LocalizeString(a.IsFemale, "InteractionName", new object[] { sim.SimDescription.FirstName });
                    }
                    return LocalizeString(a.IsFemale, "InteractionName", new object[] { "" });
                }

                /// <summary>
                /// Offered only when the object can train, the actor has at least
                /// AthleticSkillLevelGate Athletic skill, and someone other than the actor, not a
                /// paparazzo, is using the object; with nobody on it, the entry is hidden.
                /// </summary>
                protected override bool Test(Sim a, AthleticGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (RolePaparazzi.IsSimPaparazzi(a))
                    {
                        return false;
                    }
                    if (!target.CanObjectTrainSim())
                    {
                        return false;
                    }
                    if (a.SkillManager.GetSkillLevel(SkillNames.Athletic) < AthleticSkillLevelGate)
                    {
                        return false;
                    }
                    Sim sim = target.OtherActor(a);
                    if (sim != null)
                    {
                        return !RolePaparazzi.IsSimPaparazzi(sim);
                    }
                    return false;
                }
            }

            /// <summary>
            /// Both route searches in FindRouteForTrainer use this inner radius and
            /// kFarDistanceFromAthleticObject as the outer radius.
            /// </summary>
            private static readonly float kNearDistanceFromAthleticObject = 1.25f;
            private static readonly float kFarDistanceFromAthleticObject = 1.6f;
            /// <summary>
            /// Applied as multiplier minus 1 added to the trainee's skill gain modifier, so the
            /// default 2 adds 1 and the same amount is subtracted after the loop.
            /// </summary>
            [Tunable, TunableComment("Range: Positive floats.  Description:  When a Sim trains another Sim, the trained Sim's athletic skill rate increase will go up by the multiplier dictated by this tunable.")]
            private static float kAthleticSkillMultiplierOfTrainedSim = 2f;
            /// <summary>
            /// Applied the same way to the trainee's body shape delta multiplier: 2 adds 1 for the
            /// training and removes it afterwards.
            /// </summary>
            [Tunable, TunableComment("Range: Positive floats.  Description:  When a Sim trains another Sim, the trained Sim's body shape rate change will go up by the multiplier dictated by this tunable.")]
            private static float kBodyShapeMultiplierOfTrainedSim = 2f;
            /// <summary>
            /// Checked by both TrainSim and QueueUpTrainSim tests through AthleticSkillLevelGate.
            /// </summary>
            [Tunable, TunableComment("Range: Positive integers.  Description:  Athletic skill level at which this interaction is available to be used on other Sims.")]
            private static int kAthleticSkillLevelGate = 6;
            /// <summary>
            /// Counted from the start of the waiting loop in Run; past this the trainer gives up.
            /// </summary>
            [Tunable, TunableComment("Range: Positive integers.  Description:  Time in Sim minutes that the training Sim will stand around and wait (after routing) for the trainee Sim.")]
            private static int kTimeToWaitForTrainee = 60;
            /// <summary>
            /// Measured in loop lifetime units in TrainSimDelegate; each step of this size earns
            /// one relationship increase.
            /// </summary>
            [TunableComment("Time between relationship increases."), Tunable]
            private static int kTimeBetweenRelationshipIncrease = 5;
            [Tunable, TunableComment("Amount of relationship increase")]
            private static int kRelationshipIncrease = 1;

            /// <summary>
            /// Set by QueueUpTrainSim before queuing, or defaulted in Run to whoever is using the
            /// object.
            /// </summary>
            public Sim Trainee;
            private Sim.SwitchOutfitHelper mSwitchOutfitHelper;
            /// <summary>
            /// Number of relationship increases already granted, compared with the loop lifetime in
            /// TrainSimDelegate.
            /// </summary>
            private int mRelationshipIncreases;

            private const string sLocalizationKey = "Gameplay/Abstracts/AthleticGameObject/TrainSim";

            private static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, "Gameplay/Abstracts/AthleticGameObject/TrainSim:" + name, parameters);
            }

            public static int AthleticSkillLevelGate
            {
                get
                {
                    return kAthleticSkillLevelGate;
                }
            }

            /// <summary>
            /// Prefers the chosen trainee's name, then the object's current user, then an empty
            /// name.
            /// </summary>
            public override string GetInteractionName()
            {
                if (this.Trainee != null)
                {
                    return LocalizeString(this.Actor.IsFemale, "InteractionName", new object[] { this.Trainee.SimDescription.FirstName });
                }
                Sim sim = this.Target.OtherActor(this.Actor);
                if (sim != null)
                {
                    return LocalizeString(this.Actor.IsFemale, "InteractionName", new object[] { sim.SimDescription.FirstName });
                }
                return LocalizeString(this.Actor.IsFemale, "InteractionName", new object[] { "" });
            }

            /// <summary>
            /// You are the trainer.  other act is the trainee.  if trainee moves off the exercise machine, you can't train person
            /// </summary>
            private void TrainSimDelegate(StateMachineClient smc, Sims3.Gameplay.Interactions.InteractionInstance.LoopData loopData)
            {
                if (!(this.Trainee.CurrentInteraction is WorkOut))
                {
                    this.Actor.AddExitReason(ExitReason.Finished);
                }
                EventTracker.SendEvent(new TimePassedEvent(Sims3.Gameplay.EventSystem.EventTypeId.kTrainedSim, Actor, Target.OtherActor(Actor), loopData.mDeltaTime));
                int lifeTime = (int)loopData.mLifeTime;
                if (lifeTime / kTimeBetweenRelationshipIncrease > this.mRelationshipIncreases)
                {
                    this.mRelationshipIncreases++;
                    if (this.Trainee != null)
                    {
                        Relationship relationship = Sims3.Gameplay.Socializing.Relationship.Get(this.Actor, this.Trainee, true);
                        relationship.LTR.UpdateLiking(kRelationshipIncrease);
                        relationship.UpdateSTCFromOutsideConversation(this.Actor, this.Trainee, CommodityTypes.Friendly, kRelationshipIncrease);
                    }
                }
            }

            /// <summary>
            /// Returns false on any route failure, timeout, lot change or trainee that stopped
            /// working out; otherwise returns the training loop's success.
            /// </summary>
            protected override bool Run()
            {
                Route route;
                Sim sim = this.Target.OtherActor(this.Actor);
                if (this.Trainee == null)
                {
                    this.Trainee = sim;
                }
                // Routes close to the object only when the trainee is not already on it; if the
                // trainee is already there the trainer goes straight to the waiting loop.
                if ((sim == null) || (sim != this.Trainee))
                {
                    route = this.Actor.CreateRoute();
                    route.SetOption(Route.RouteOption.PreferCheckerBoard, true);
                    route.PlanToPointRadialRange(this.Target.Position, 0.5f, 2f, RouteDistancePreference.PreferShortest, RouteOrientationPreference.TowardsObject, this.Target.LotCurrent.LotId, new int[] { this.Target.RoomId });
                    if (!this.Actor.DoRoute(route))
                    {
                        return false;
                    }
                }
                this.Actor.LookAtManager.SetInteractionLookAtThreshold(this.Target.AthleticTuning.kLookAtThresholdForTrain);
                bool waiting = true;
                bool idling = false;
                float currentMinutes = SimClock.ElapsedTime(TimeUnit.Minutes);
                Sim otherActor = null;
                // Loops until the trainee is using the object, the actor gets an exit reason,
                // kTimeToWaitForTrainee minutes pass, or the trainee is on another lot. Idle is
                // started only once.
                while (waiting && !this.Actor.WaitForExitReason(Sim.kWaitForExitReasonDefaultTime, ExitReason.Default))
                {
                    if (!idling)
                    {
                        this.Actor.LoopIdle();
                        idling = true;
                    }
                    otherActor = this.Target.OtherActor(this.Actor);
                    if ((otherActor != null) && (otherActor == this.Trainee))
                    {
                        waiting = false;
                    }
                    else if ((SimClock.ElapsedTime(TimeUnit.Minutes) - currentMinutes) > kTimeToWaitForTrainee)
                    {
                        this.Actor.AddExitReason(ExitReason.Finished);
                        return false;
                    }
                    else if (this.Trainee.LotCurrent != this.Actor.LotCurrent)
                    {
                        this.Actor.AddExitReason(ExitReason.Finished);
                        return false;
                    }
                }
                // Final spot beside the object; no route means a route failure animation and no
                // training.
                route = this.FindRouteForTrainer();
                if (route == null)
                {
                    this.Actor.PlayRouteFailure();
                    return false;
                }
                this.mSwitchOutfitHelper = new Sim.SwitchOutfitHelper(this.Actor, Sim.ClothesChangeReason.GoingToWorkOut);
                this.mSwitchOutfitHelper.Start();
                if (!this.Actor.DoRoute(route))
                {
                    return false;
                }
                this.mSwitchOutfitHelper.Wait(true);
                // The trainee may have stopped while the trainer walked and changed, so this is
                // checked again before entering.
                if (!(this.Trainee.CurrentInteraction is WorkOut))
                {
                    return false;
                }
                base.StandardEntry();
                base.EnterStateMachine("TrainSim", "Enter", "x");
                base.SetParameter("IsCurrentOutfitAthletic", !this.mSwitchOutfitHelper.WillChange);
                this.mSwitchOutfitHelper.AddScriptEventHandler(this);
                // The boost is added only after entering and removed right after the loop, keeping
                // the add and subtract paired.
                otherActor.SkillManager.AddToSkillGainModifier(SkillNames.Athletic, kAthleticSkillMultiplierOfTrainedSim - 1f);
                otherActor.SimDescription.UpdateShapeDeltaMultiplier(kBodyShapeMultiplierOfTrainedSim - 1f);
                base.AnimateSim("TrainSim");
                base.BeginCommodityUpdates();
                bool success = base.DoLoop(ExitReason.Default, new InteractionInstance.InsideLoopFunction(this.TrainSimDelegate), this.mCurrentStateMachine);
                otherActor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Athletic, kAthleticSkillMultiplierOfTrainedSim - 1f);
                otherActor.SimDescription.UpdateShapeDeltaMultiplier(-(kBodyShapeMultiplierOfTrainedSim - 1f));
                base.AnimateSim("Exit");
                base.EndCommodityUpdates(success);
                base.StandardExit();
                return success;
            }

            public override void Cleanup()
            {
                if (this.mSwitchOutfitHelper != null)
                {
                    this.mSwitchOutfitHelper.Dispose();
                    this.mSwitchOutfitHelper = null;
                }
                base.Cleanup();
            }

            /// <summary>
            /// Plans one route around the object's side vector and one around its opposite, both at
            /// the same radial range. The shorter successful one is chosen, ties go to the second,
            /// and null means neither succeeded.
            /// </summary>
            private Route FindRouteForTrainer()
            {
                Route nearRoute = this.Actor.CreateRoute();
                nearRoute.SetOption(Route.RouteOption.PreferCheckerBoard, false);
                RoutePlanResult nearResult = nearRoute.PlanToPointRadialRange(this.Target.Position, kNearDistanceFromAthleticObject, kFarDistanceFromAthleticObject, this.Target.SideVector, 30f, RouteDistancePreference.PreferShortest, RouteOrientationPreference.TowardsObject, this.Target.LotCurrent.LotId, new int[] { this.Target.RoomId });
                Route farRoute = this.Actor.CreateRoute();
                farRoute.SetOption(Route.RouteOption.PreferCheckerBoard, false);
                RoutePlanResult farResult = farRoute.PlanToPointRadialRange(this.Target.Position, kNearDistanceFromAthleticObject, kFarDistanceFromAthleticObject, -this.Target.SideVector, 30f, RouteDistancePreference.PreferShortest, RouteOrientationPreference.TowardsObject, this.Target.LotCurrent.LotId, new int[] { this.Target.RoomId });
                Route chosenRoute = null;
                if (nearResult.Succeeded() && farResult.Succeeded())
                {
                    if (nearResult.mDistanceTotal < farResult.mDistanceTotal)
                    {
                        chosenRoute = nearRoute;
                    }
                    else
                    {
                        chosenRoute = farRoute;
                    }
                }
                else if (nearResult.Succeeded())
                {
                    chosenRoute = nearRoute;
                }
                else if (farResult.Succeeded())
                {
                    chosenRoute = farRoute;
                }
                return chosenRoute;
            }
        }

        /// <summary>
        /// Trainer interaction used by QueueUpTrainSim; its test always passes, so a queued trainer
        /// is not filtered by the checks done when QueueUpTrainSim was offered.
        /// </summary>
        protected class QueueTrainSim : TrainSim
        {
            public QueueTrainSim()
            {
            }

            public static readonly InteractionDefinition Singleton = new QueueDefinition();

            protected class QueueDefinition : AthleticGameObject.TrainSim.Definition
            {
                protected override bool Test(Sim a, AthleticGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        #endregion

        #region QueueUpTrainSim

        /// <summary>
        /// Immediate interaction that lets the player choose another Sim to train on this object
        /// and then queues the workout and the training together.
        /// </summary>
        public class QueueUpTrainSim : ImmediateInteraction<Sim, AthleticGameObject>
        {
            /// <summary>
            /// Each instance carries the chosen Sim and its menu text, built one per candidate in
            /// AddInteractions.
            /// </summary>
            public sealed class Definition : ImmediateInteractionDefinition<Sim, AthleticGameObject, QueueUpTrainSim>
            {
                public string MenuText = string.Empty;
                public string[] MenuPath;
                public Sim TrainableSim;

                public Definition()
                {
                }

                public Definition(string menuText, string[] menuPath, Sim trainableSim)
                {
                    MenuText = menuText;
                    MenuPath = menuPath;
                    TrainableSim = trainableSim;
                }

                public Definition(Sim trainableSim)
                {
                    this.TrainableSim = trainableSim;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return MenuPath;
                }

                /// <summary>
                /// Example: on a lot with the actor, a teen and a child, only the teen gets an
                /// entry, named by first name under the TrainSimMenuText submenu; Sims with a
                /// Service are skipped.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, AthleticGameObject target, List<InteractionObjectPair> results)
                {
                    foreach (Sim sim in actor.LotCurrent.GetSims())
                    {
                        if (actor != sim)
                        {
                            if (sim.SimDescription.TeenOrAbove)
                            {
                                if (sim.Service == null)
                                {
                                    results.Add(new InteractionObjectPair(new Definition(sim.SimDescription.FirstName, new string[] { LocalizeString(actor.IsFemale, "TrainSimMenuText", new object[0]) }, sim), iop.Target));
                                }
                            }
                        }
                    }
                }

                protected override string GetInteractionName(Sim a, AthleticGameObject target, InteractionObjectPair interaction)
                {
                    return MenuText;
                }

                /// <summary>
                /// Offered only to the player, only when the object is free, the object can train
                /// and the actor passes the skill gate; finally a workout instance for the chosen
                /// Sim is tested, strength when the object has no cardio and cardio otherwise.
                /// </summary>
                protected override bool Test(Sim a, AthleticGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!target.CanObjectTrainSim())
                    {
                        return false;
                    }
                    if (a.SkillManager.GetSkillLevel(SkillNames.Athletic) < TrainSim.AthleticSkillLevelGate)
                    {
                        return false;
                    }
                    if ((target.ActorsUsingMe.Count > 0) || isAutonomous)
                    {
                        return false;
                    }
                    if (!target.Cardio)
                    {
                        return WorkOut.StrengthSingleton.CreateInstance(target, this.TrainableSim, a.InheritedPriority(), false, true).Test();
                    }
                    return WorkOut.CardioSingleton.CreateInstance(target, this.TrainableSim, a.InheritedPriority(), false, true).Test();
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            private const string sLocalizationKey = "Gameplay/Abstracts/AthleticGameObject/QueueUpTrainSim";

            private static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, "Gameplay/Abstracts/AthleticGameObject/QueueUpTrainSim:" + name, parameters);
            }

            /// <summary>
            /// Queues the trainee's workout, cardio when the object offers it and strength
            /// otherwise, at the actor's inherited priority, then queues a QueueTrainSim with
            /// Trainee already set. With no chosen Sim nothing is queued.
            /// </summary>
            protected override bool Run()
            {
                Sim trainableSim = (this.InteractionDefinition as Definition).TrainableSim;
                if (trainableSim != null)
                {
                    if (this.Target.Cardio)
                    {
                        trainableSim.InteractionQueue.Add(WorkOut.CardioSingleton.CreateInstance(this.Target, trainableSim, this.Actor.InheritedPriority(), false, true));
                    }
                    else
                    {
                        trainableSim.InteractionQueue.Add(WorkOut.StrengthSingleton.CreateInstance(this.Target, trainableSim, this.Actor.InheritedPriority(), false, true));
                    }
                    TrainSim trainSim = QueueTrainSim.Singleton.CreateInstance(this.Target, this.Actor, this.Actor.InheritedPriority(), false, true) as TrainSim;
                    trainSim.Trainee = trainableSim;
                    this.Actor.InteractionQueue.Add(trainSim);
                    return true;
                }
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Exposed through PumpedBuffAthleticSkillMultiplier.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats.  Description:  When a Sim gains the 'Pumped' buff, he/she gains athletic skill at an increased rate determined by this tunable multiplier.")]
        private static float kPumpedBuffAthleticSkillMultiplier = 1.3f;
        [Tunable, TunableComment("Range: Positive floats.  Description:  When a Sim gains the 'Pumped' buff, he/she gains cardio and muscular shape changes at an increased rate determined by this tunable multiplier.")]
        private static float kPumpedBuffFitnessShapeMultiplier = 1.5f;
        /// <summary>
        /// Read by WorkOut.Run when waiting in the object's line.
        /// </summary>
        [Tunable, TunableComment("Time to wait to evict a lower priority Sim from this object, in Sim minutes")]
        public static float kTimeToWaitToEvict = 15f;
        [TunableComment("Range:  Percentage chance under 1.0f.  Description:  Chance that a Sim idles when transitioning between workout interactions."), Tunable]
        public static float kChanceToIdleOnWorkoutBench = 0.1f;
        [TunableComment("Range:  Percentage chance under 1.0f.  Description:  Chance that a Sim idles when transitioning between workout interactions."), Tunable]
        public static float kChanceToIdleOnChinUpBar = 0.1f;
        /// <summary>
        /// Line of Sims waiting for the object, exposed through SimLine; WorkOut.Run waits on it
        /// when ShouldWaitInLine is true.
        /// </summary>
        public SimQueue Line = new SimQueue(SimQueue.WaitLocation.HangAroundNearObject, 2);

        public AthleticGameObject()
        {
        }

        /// <summary>
        /// Registers the trainer and queue interactions on every athletic object.
        /// </summary>
        public override void OnStartup()
        {
            this.AddInteraction(TrainSim.Singleton);
            this.AddInteraction(QueueUpTrainSim.Singleton);
            this.AddInteraction(Sim.FreakOutAtObject.Singleton);
        }

        /// <summary>
        /// Name of the animation state WorkOut.Run requests after entering, chosen per actor and
        /// definition.
        /// </summary>
        protected abstract string JazzStateName(Sim actor, InteractionDefinition definition);
        protected virtual string GetWorkoutStrengthName(Sim actor)
        {
            return "";
        }

        protected virtual string GetWorkoutCardioName(Sim actor)
        {
            return "";
        }

        /// <summary>
        /// Text used for the greyed tooltip when the actor is Fatigued.
        /// </summary>
        protected abstract string GreyedInteractionName(Sim actor);
        /// <summary>
        /// Called whenever WorkOutLoop crosses a SwitchAnimationLoopTime boundary; empty by
        /// default.
        /// </summary>
        protected virtual void SwitchWorkoutAnimation(StateMachineClient currentStateMachine)
        {
        }

        /// <summary>
        /// Loop lifetime between animation switches in WorkOutLoop.
        /// </summary>
        protected virtual float SwitchAnimationLoopTime()
        {
            return 30f;
        }

        /// <summary>
        /// Returns null, meaning no fatigue stage, for a Body Builder on strength or a Fitness Nut
        /// on cardio. Otherwise the rate is the fatigue update times the same clamped skill and
        /// trait multiplier as GetFatigueMultiplier, e.g. 0.05 at level 4 gives 0.8 before traits.
        /// </summary>
        protected virtual Stage ConfigureFatigueStage(Sim actor, Skills.Athletic athleticSkill, AthleticGameObject target, InteractionInstance inst)
        {
            if (athleticSkill != null)
            {
                if (inst.InteractionDefinition is WorkOut.StrengthDefinition)
                {
                    if (athleticSkill.IsBodyBuilder())
                    {
                        return null;
                    }
                }
                else if (athleticSkill.IsFitnessNut())
                {
                    return null;
                }
            }
            float multiplier = 1f;
            multiplier = 1f - (target.AthleticTuning.DelayFatiguePercentagePerAthleticSkillLevel * athleticSkill.SkillLevel);
            if (multiplier <= 0f)
            {
                multiplier = 0f;
            }
            if (actor.TraitManager.HasElement(TraitNames.Athletic))
            {
                multiplier *= TraitTuning.AthleticTraitSimFatigueMultiplier;
            }
            if (actor.TraitManager.HasElement(TraitNames.LycanthropyHuman))
            {
                multiplier *= TraitTuning.LycanthropyHumanTraitSimFatigueMultiplier;
            }
            float rate = inst.GetCommodityUpdate(CommodityKind.Fatigue) * multiplier;
            return new BuffStage(WorkOut.GetFatigueStageName(actor.IsFemale), CommodityKind.Fatigue, BuffNames.Fatigued, DeltaStage.Direction.Negative, true, actor, rate, true, true);
        }

        protected virtual void SetMaterialState(Sim actor)
        {
        }

        public override SimQueue SimLine
        {
            get
            {
                return this.Line;
            }
        }

        public static float PumpedBuffAthleticSkillMultiplier
        {
            get
            {
                return kPumpedBuffAthleticSkillMultiplier;
            }
        }

        public static float PumpedBuffFitnessShapeMultiplier
        {
            get
            {
                return kPumpedBuffFitnessShapeMultiplier;
            }
        }

        public bool CardioAndStrength
        {
            get
            {
                return (this.Cardio && this.Strength);
            }
        }

        public virtual bool CanObjectTrainSim()
        {
            return true;
        }

        /// <summary>
        /// Routes the actor to the object's slot and fails with ObjectInUse if someone took it
        /// meanwhile; the base version creates no jig.
        /// </summary>
        protected virtual bool SimRouteToAthleticObject(Sim actor, out IGameObject workoutJig)
        {
            workoutJig = null;
            if (!actor.RouteToSlot(this, (Slot)0x31229A4Cu))
            {
                return false;
            }
            if (this.InUse)
            {
                actor.AddExitReason(ExitReason.ObjectInUse);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Acquires the subclass's state machine, binds the actor and this object, enters the Enter
        /// state and tells the animation whether an outfit change is needed.
        /// </summary>
        protected virtual StateMachineClient EnterStateMachineAndInitParameters(Sim actor, bool needClothingSpin)
        {
            StateMachineClient client = StateMachineClient.Acquire(actor, this.StateMachineName);
            client.SetActor("x", actor);
            client.SetActor(this.StateMachineTargetName, this);
            client.EnterState("x", "Enter");
            client.SetParameter("IsCurrentOutfitAthletic", !needClothingSpin);
            return client;
        }

        /// <summary>
        /// Called at the end of WorkOut.Run after the loop.
        /// </summary>
        protected virtual void RequestWorkOutExit(StateMachineClient smc)
        {
            smc.RequestState("x", "Exit");
        }

        protected abstract string StateMachineName { get; }
        protected abstract string StateMachineTargetName { get; }
        /// <summary>
        /// At least one of Cardio and Strength must be overridden to true for WorkOut to offer any
        /// entry.
        /// </summary>
        public virtual bool Cardio
        {
            get
            {
                return false;
            }
        }

        public virtual bool Strength
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// When false, WorkOut.Run skips waiting in Line.
        /// </summary>
        protected virtual bool ShouldWaitInLine
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Last check in the WorkOut test after the shared fatigue and trait checks.
        /// </summary>
        protected virtual bool ObjectSpecificTestConditions(Sim actor, bool isAutonomous)
        {
            return true;
        }

        protected virtual void ObjectSpecificWorkOutCleanup(Sim actor)
        {
        }

        protected virtual void StartWorkoutSound(StateMachineClient sender, IEvent evt)
        {
        }

        protected virtual void EndWorkoutSound(StateMachineClient sender, IEvent evt)
        {
        }

        protected virtual void ObjectSpecificPostConditions(Sim actor)
        {
        }

        protected virtual void WorkOutLoopParameters(StateMachineClient smc, Sim actor)
        {
        }

        /// <summary>
        /// Called just before the workout loop, paired with StopFitness, which receives the hours
        /// spent.
        /// </summary>
        protected abstract void StartFitness(InteractionInstance instance);
        protected abstract void StopFitness(InteractionInstance instance, float hoursPassed);

        public abstract Tuning AthleticTuning { get; }

        /// <summary>
        /// Offers four tones; NoSweatTone receives the hygiene callbacks so it can pause and resume
        /// hygiene loss.
        /// </summary>
        public virtual void SetTones(InteractionInstance inter, Skills.Athletic.HygienePauseCallback hygienePauseCallback, Skills.Athletic.HygieneResumeCallback hygieneResumeCallback)
        {
            List<Tone> tones = new List<Tone>();
            tones.Add(new Skills.Athletic.GoodPacingTone());
            tones.Add(new Skills.Athletic.NoSweatTone(hygienePauseCallback, hygieneResumeCallback));
            tones.Add(new Skills.Athletic.PushSelfTone());
            tones.Add(new Skills.Athletic.QuickBurstTone());
            inter.SetAvailableTones(tones);
        }
    }
}
