/*
 * A placeable prop for performance careers. Sims can perform one of three fire-ring tricks on it,
 * each unlocked by career level, and its owner can pick the flame color. PerformOn routes the sim
 * to the ring, turns on a pathing footprint, swaps the geometry state and plays the trick
 * animation, rolling for failure at fixed intervals. Animation script events 101 and 102 start and
 * stop the fire effect, whose color is read from the mFireColor field that SetFireColor writes.
 * Success or failure adjusts the performance meter, grants XP only on a stage, and sends a
 * kPerformedTrick event. Cleanup, DoReset and OnStartup each turn the footprint off and put back a
 * stand geometry state.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Opportunities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Objects.Misc
{
    public class GiantRingOfFire : GenericPerformanceObject, 
        IPlaceableObject, IHasRouteRadius, IFireOrSmokeEmittingObject
    {
        #region LocalStrings
        /// <summary>
        /// Substring(6) drops the leading "Sims3." and the dots become slashes, giving
        /// "Gameplay/Objects/PerformanceObjects/GiantRingOfFire". The new modifier hides the
        /// inherited key of the same name.
        /// </summary>
        new static readonly  string sLocalizationKey = @"Sims3.Gameplay.Objects.PerformanceObjects".Substring(6).Replace('.', '/') + @"/GiantRingOfFire";
        /// <summary>
        /// Joins the key and the entry name with a colon, so "PerformTrick" becomes
        /// ".../GiantRingOfFire:PerformTrick".
        /// </summary>
        public static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }
        #endregion
        
        #region Tricks
		      /// <summary>
		      /// Trick1 to Trick3 double as indexes into kTrickUnlockLevel, and the menu loops run
		      /// from 0 up to Count, exclusive. Count must therefore match the number of tricks and
		      /// that array's length. None is never produced by those loops.
		      /// </summary>
		      public enum Trick
        {
            None	= -1,
            Trick1	= 0,
            Trick2	= 1,
            Trick3	= 2,
            Count 	= 3,
        }
        #endregion

        #region Fire Type
        /// <summary>
        /// Read only by StartFireCallback when a trick lights the ring, so a change takes effect
        /// the next time the fire starts.
        /// </summary>
        public GiantRingOfFire.FireColor CurrentFireColor
        {
            get
            {
                return mFireColor;
            }
            set
            {
                mFireColor = value;
            }
        }

        public enum FireColor : byte
        {
            Normal, Blue, Green, Purple
        }
        #endregion

        /// <summary>
        /// Starts as Normal and is not touched by DoReset, so a chosen color survives a reset.
        /// </summary>
        FireColor mFireColor = FireColor.Normal;
        
        #region Gameplay Constants
        /// <summary>
        /// Total length in sim minutes of the trick loop in Run.
        /// </summary>
        [Tunable]
        [TunableComment("Time to do the performance interaction")]
        static float kTimeToPerform = 10f;

        /// <summary>
        /// Length of each DoTimedLoop chunk in Run, with a failure roll after each chunk. With the
        /// defaults of 10 and 5, the loop runs two 5-minute chunks and rolls twice.
        /// </summary>
        [TunableComment("Chance of failure occurrence check: Format in minutes the times where animation can fail")]
        [Tunable]
        static float kPossibleFailureOccurrence = 5f;

        /// <summary>
        /// Used only once a failure has been rolled: with this probability the sim plays
        /// CaughtFireEmbarassed, otherwise Stumble.
        /// </summary>
        [TunableComment("Change of Catching Fire")] [Tunable]
        static float kChanceOfCatchingFire = 0.1f;

        /// <summary>
        /// Granted only when the trick is not cut short and the sim's career has a
        /// StagePerformingOn.
        /// </summary>
        [Tunable]
        [TunableComment("Experience earned for performing a ring of fire trick on stage")]
        public static float kXPforTrick = 10f;

        /// <summary>
        /// Granted on a rolled failure, again only while StagePerformingOn is set.
        /// </summary>
        [TunableComment("Experience earned for failing a ring of fire trick on stage")]
        [Tunable]
        public static float kXPforFailingTrick = 5;

        /// <summary>
        /// Indexed by the Trick value and compared with the career Level using &gt;=. With the
        /// defaults, a level 9 career unlocks Trick1 and Trick2.
        /// </summary>
        [Tunable]
        [TunableComment("Performance Level at which trick 1, 2 and 3 is unlocked respectively")]
        public static int[] kTrickUnlockLevel = new int[]
        {
            8,
            9,
            10
        };

        /// <summary>
        /// Passed negated to PerformanceMeter.AddPerformanceProgress when a trick fails.
        /// </summary>
        [Tunable]
        [TunableComment("Penalty to performance meter for failure. Range 0 - 1")]
        static float kFailPMPenalty = 0.1f;

        /// <summary>
        /// Added to the performance meter only on the path where the trick loop ends without a
        /// failure and DoTimedLoop last returned true.
        /// </summary>
        [TunableComment("Performance meter bonus on success. Range 0 - 1")]
        [Tunable]
        static float kSuccessPMBonus = 0.1f;

        #endregion
        #region Local methods

        /// <summary>
        /// Returns the ring to its idle state before the base reset: it clears the stage setup
        /// flag, turns off the pathing footprint, stops any fire and restores the "matWithStand"
        /// geometry.
        /// </summary>
        protected override void DoReset(ResetInformation resetInformation)
        {
            PendingStageSetup = false;
            DisableFootprint(FootprintPathingHash);
            StopFireFX();
            SetGeometryState("matWithStand");
            base.DoReset(resetInformation);
        }

        /// <summary>
        /// Hash of the footprint shape that Run enables. It is disabled at startup, on reset, at
        /// the end of a completed trick and in Cleanup.
        /// </summary>
        static uint FootprintPathingHash = ResourceUtils.HashString32("ringOfFire_ftp_pathingToggleShape");

        #endregion

        #region FX displaying whether it's lit or not

        /// <summary>
        /// Null whenever no fire is showing. StopFireFX stops and disposes it.
        /// </summary>
        VisualEffect mLitFireFX;

        /// <summary>
        /// True only while an effect object exists and reports that it has started.
        /// </summary>
        public bool IsEmittingSmokeOrFire
        {
            get
            {
                return mLitFireFX != null && mLitFireFX.HasEffectStarted();
            }
        }

        /// <summary>
        /// Creates the named effect, parents it to the FX slot, starts it and raises
        /// kFireOrSmokeEmission. If Create returns null, nothing is started and no event is sent.
        /// </summary>
        void StartFireFX(string fxName)
        {
            mLitFireFX = VisualEffect.Create(fxName);
            if (mLitFireFX != null)
            {
                mLitFireFX.ParentTo(this, Slot.FXParent);
                mLitFireFX.Start();
                EventTracker.SendEvent(EventTypeId.kFireOrSmokeEmission, null, this);
            }           
        }

        /// <summary>
        /// Stops and disposes the effect and sets the field to null, so IsEmittingSmokeOrFire turns
        /// false and further calls do nothing.
        /// </summary>
        protected void StopFireFX()
        {
            if (mLitFireFX != null)
            {
                mLitFireFX.Stop();
                mLitFireFX.Dispose();
                mLitFireFX = null;
            }
        }
        #endregion

        #region Performance Interaction (Trick 1, 2 and 3)

        /// <summary>
        /// The trick interaction. Its Definition carries the chosen trick, and Run drives the
        /// animation, the failure rolls and the rewards.
        /// </summary>
        public sealed class PerformOn : Interaction<Sim, GiantRingOfFire>
        {
            #region Failure Constants
            /// <summary>
            /// Indexed by the sim's PerformanceArtist skill level, with eleven entries for levels 0
            /// to 10. For example, level 3 gives 0.12.
            /// </summary>
            [Tunable]
            [TunableComment("Chance of Failure Per Level. 0.0f to 1.0f where 1.0 is 100 percent failure")]
            static float[] ChanceOfFailure = new float[]
            {
                0.20f,
                0.19f,
                0.15f,
                0.12f,
                0.11f,
                0.09f,
                0.05f,
                0.04f,
                0.03f,
                0.01f,
                0.0f,			
            };

            /// <summary>
            /// Multipliers stack with the unlucky one: a level 0 sim who is both clumsy and unlucky
            /// gets 0.20 × 1.2 × 1.2 = 0.288 before heckling is added.
            /// </summary>
            [Tunable]
            [TunableComment("Clumsy Trait multiplier to the chance of failure")]
            static float kClumsyFailureMultiplier = 1.2f;
            
            [TunableComment("Unlucky Trait multiplier to the chance of failure")]
            [Tunable]
            static float kUnluckyFailureMultiplier = 1.2f;
            #endregion

            /// <summary>
            /// Default definition registered in OnStartup. Its AddInteractions expands into one
            /// definition per unlocked trick.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            public sealed class Definition : InteractionDefinition<Sim, GiantRingOfFire, PerformOn>, IUsableDuringShow
            {
                /// <summary>
                /// Read by Run and GetIconKey to choose the animation and icon. Defaults to Trick1
                /// when no trick is given.
                /// </summary>
                public Trick mSelectedTrick = Trick.Trick1;
                public Trick SelectedTrick { get { return mSelectedTrick; } }

                /// <summary>
                /// Empty means GetInteractionName falls back to the generic "PerformTrick" string.
                /// </summary>
                string mNameKey = string.Empty;

                public Definition() { }
                public Definition(string Key, Trick performTrick)
                {
                    mNameKey = Key;
                    mSelectedTrick = performTrick;
                }
                /// <summary>
                /// Maps the career's trick values onto this ring. For any other value the fields
                /// keep their defaults: an empty key and Trick1.
                /// </summary>
                public Definition(PerformanceTricks performTrick)
                {
                    switch (performTrick)
                    {
                        case PerformanceTricks.GiantRingOfFire_Trick1:
                            mNameKey = Trick.Trick1.ToString();
                            mSelectedTrick = Trick.Trick1;
                            break;
                        case PerformanceTricks.GiantRingOfFire_Trick2:
                            mNameKey = Trick.Trick2.ToString();
                            mSelectedTrick = Trick.Trick2;
                            break;
                        case PerformanceTricks.GiantRingOfFire_Trick3:
                            mNameKey = Trick.Trick3.ToString();
                            mSelectedTrick = Trick.Trick3;
                            break;
                    }
                }

                /// <summary>
                /// Returns nothing for sims without a performance career. Otherwise it adds one
                /// definition per trick whose unlock level the career has reached, keyed by the
                /// enum name, such as "Trick2".
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, GiantRingOfFire target,
                    List<InteractionObjectPair> results)
                {
                    if (actor.OccupationAsPerformanceCareer == null)
                    {
                        return;
                    }

                    for (int i = 0, trickMax = (int) Trick.Count; i < trickMax; i++)
					          {
                        if (actor.OccupationAsPerformanceCareer.Level >= kTrickUnlockLevel[i])
                        {
                            Trick trick = (Trick) i;
                            results.Add(new InteractionObjectPair(new PerformOn.Definition(trick.ToString(), trick), target));
                        }
					          }
                }

                /// <summary>
                /// Needs a PerformanceArtistCareer specifically, not just any performance career,
                /// before delegating to CommonStageTest.
                /// </summary>
                protected override bool Test(Sim a, GiantRingOfFire target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    PerformanceArtistCareer performanceArtistCareer = a.Occupation as PerformanceArtistCareer;
                    if (performanceArtistCareer == null)
                    {
                        return false;
                    }

                    return CommonStageTest(a, target);
                }

                /// <summary>
                /// Groups every trick under one "PerformTrick…" submenu.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { GiantRingOfFire.LocalizeString("PerformTrick") + Localization.Ellipsis };
                }

                protected override string GetInteractionName(Sim actor, GiantRingOfFire target, InteractionObjectPair iop)
                {
                    if (mNameKey != string.Empty)
                    {
                        return GiantRingOfFire.LocalizeString(mNameKey);
                    }
                    else
                    {
                        return GiantRingOfFire.LocalizeString("PerformTrick");
                    }
                }
            }
            #region Failure FX
            /// <summary>
            /// Registered on script event 301 only after a failure is rolled while on a stage. It
            /// posts the failure show effect to that stage.
            /// </summary>
            void StartFailStageEffect(StateMachineClient sender, IEvent evt)
            {
                PerformanceCareer performanceCareer = Actor.Occupation as PerformanceCareer;
                ShowEventType showEvent = ShowEventType.kShowEffectFailure;

                if ((performanceCareer == null) || (performanceCareer.StagePerformingOn == null))
                {
                    return;
                }
                performanceCareer.StagePerformingOn.PostEvent(showEvent);
            }
            #endregion

            #region Animation Callbacks
            /// <summary>
            /// Handler for script event 101, raised by the trick animation. It picks the fire
            /// effect by the ring's color, using the base flame for any unlisted value, and posts
            /// kShowEffect6 to the stage if there is one.
            /// </summary>
            public void StartFireCallback(StateMachineClient sender, IEvent evt)
            {
                switch (Target.CurrentFireColor)
                {
                    case FireColor.Normal:
                        Target.StartFireFX("ep6FireRingBase_main");
                        break;
                    case FireColor.Blue:
                        Target.StartFireFX("ep6FireRingBlue_main");
                        break;
                    case FireColor.Green:
                        Target.StartFireFX("ep6FireRingGreen_main");
                        break;
                    case FireColor.Purple:
                        Target.StartFireFX("ep6FireRingPurple_main");
                        break;
                    default:
                        Target.StartFireFX("ep6FireRingBase_main");
                        break;
                }

                PerformanceArtistCareer performanceArtistCareer = Actor.Occupation as PerformanceArtistCareer;
                if ((performanceArtistCareer != null) && (performanceArtistCareer.StagePerformingOn != null))
                    performanceArtistCareer.StagePerformingOn.PostEvent(ShowEventType.kShowEffect6);
            }

            /// <summary>
            /// Handler for script event 102, which puts the flame out.
            /// </summary>
            public void StopFireCallback(StateMachineClient sender, IEvent evt)
            {
                Target.StopFireFX();
            }
            #endregion

            #region Icons
            /// <summary>
            /// Picks a large PNG icon from the EP7 group by the chosen trick and falls back to the
            /// base icon for any other value.
            /// </summary>
            public override ThumbnailKey GetIconKey()
            {
                ThumbnailKey icon = ThumbnailKey.kInvalidThumbnailKey;

                GiantRingOfFire.Trick trickToPerform = (InteractionDefinition as PerformOn.Definition).mSelectedTrick;

                switch (trickToPerform)
                {
                    case Trick.Trick1:
                        icon = new ThumbnailKey(ResourceKey.CreatePNGKey("w_perform_giant_ring_fire", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7)), ThumbnailSize.Large);
                        break;
                    case Trick.Trick2:
                        icon = new ThumbnailKey(ResourceKey.CreatePNGKey("w_fiery_faceplant", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7)), ThumbnailSize.Large);
                        break;
                    case Trick.Trick3:
                        icon = new ThumbnailKey(ResourceKey.CreatePNGKey("w_flaming_fliptease", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7)), ThumbnailSize.Large);
                        break;
                    default:
                        icon = base.GetIconKey();
                        break;
                }                

                return icon;
            }
            #endregion


            /// <summary>
            /// Returns false only when routing fails. A rolled failure returns true, and a run that
            /// does not fail returns the last DoTimedLoop result.
            /// </summary>
            protected override bool Run()
            {
                // Starts true so that if kTimeToPerform is zero or less the loop never runs and
                // the success path still applies.
                bool performWasCanceled = true;
                GiantRingOfFire.Trick trickToPerform = (InteractionDefinition as PerformOn.Definition).mSelectedTrick;
                // A failed route leaves early, before the footprint or geometry is touched.
                bool routeOkay = Actor.RouteToSlot(Target, Slot.RoutingSlot_0);
                if (!routeOkay)  return false;
                
                Target.EnableFootprint(FootprintPathingHash);
                
                // Set true only when the actor was not already using the ring and so entered
                // through the default StandardEntry. Both exit paths use it to choose the matching
                // StandardExit form.
                bool alreadyUsingPrimaryInteraction = false;
                if (Target.IsActorUsingMe(Actor))
                {
                    StandardEntry(false);
                }
                else
                {
                    StandardEntry();
                    alreadyUsingPrimaryInteraction = true;
                }
                BeginCommodityUpdates();



                // The one-shot handlers for events 101 and 102 must be registered before
                // AnimateSim plays the trick, or the fire would not start or stop.
                EnterStateMachine("GiantRingOfFire", "EnterPerformOn", "x");
                SetActor("ringoffire", Target);
                AddOneShotScriptEventHandler(101u, StartFireCallback);
                AddOneShotScriptEventHandler(102u, StopFireCallback);


                // Picks the stand-free geometry variant: "WithoutStand" during a show,
                // "matWithoutStand" otherwise. Cleanup later restores the matching stand variant.
                if (Actor.OccupationAsPerformanceCareer.IsPerformingAShow)
                {
                    Target.SetGeometryState("WithoutStand");
                }
                else
                {
                    Target.SetGeometryState("matWithoutStand");
                }

                // Tells the stage, if any, that the trick has begun by posting kShowEffect5.
                PerformanceArtistCareer performanceArtistCareer = Actor.Occupation as PerformanceArtistCareer;
                if (performanceArtistCareer.StagePerformingOn != null)
                {
                    performanceArtistCareer.StagePerformingOn.PostEvent(ShowEventType.kShowEffect5);
                }


                // Career-level trick value sent with kPerformedTrick at either exit.
                PerformanceTricks performanceTricks = PerformanceTricks.GiantRingOfFire_Trick1;
                switch (trickToPerform)
                {
                    case Trick.Trick1:
                        AnimateSim("Trick1");
                        performanceTricks = PerformanceTricks.GiantRingOfFire_Trick1;
                        break;
                    case Trick.Trick2:
                        AnimateSim("Trick2");
                        performanceTricks = PerformanceTricks.GiantRingOfFire_Trick2;
                        break;
                    case Trick.Trick3:
                        AnimateSim("Trick3");
                        performanceTricks = PerformanceTricks.GiantRingOfFire_Trick3;
                        break;
                }

                // Each pass waits one chunk and then rolls for failure. The loop ends when the
                // elapsed time reaches kTimeToPerform, when DoTimedLoop returns false, or on a
                // failed roll.
                DateAndTime stanceTime = SimClock.CurrentTime();
                while (SimClock.ElapsedTime(TimeUnit.Minutes, stanceTime) < kTimeToPerform)
                {
                    float chanceFailed;
                    float time;
                    time = SimClock.ElapsedTime(TimeUnit.Minutes, stanceTime);
                    // Clamps the last chunk to the time left. For example, after 7 of 10 minutes
                    // with a 5-minute chunk, it waits only 3.
                    if (kPossibleFailureOccurrence > kTimeToPerform - time)
                    {
                        performWasCanceled = DoTimedLoop(kTimeToPerform - time, ExitReason.Default);
                    }
                    else
                    {
                        performWasCanceled = DoTimedLoop(kPossibleFailureOccurrence, ExitReason.Default);
                    }

                    if (!performWasCanceled)
                    {
                        break;
                    }

                    // The skill level indexes ChanceOfFailure. A sim with the BornToDoThis buff
                    // skips the roll entirely and cannot fail.
                    int level = Actor.SkillManager.GetSkillLevel(SkillNames.PerformanceArtist);
                    if (!Actor.BuffManager.HasElement(BuffNames.BornToDoThis))
                    {
                        chanceFailed = ChanceOfFailure[level];
                        if (Actor.TraitManager.HasElement(TraitNames.Clumsy))
                        {
                            chanceFailed *= kClumsyFailureMultiplier;
                        }
                        if (Actor.TraitManager.HasElement(TraitNames.Unlucky))
                        {
                            chanceFailed *= kUnluckyFailureMultiplier;
                        }

                        // The career's ChanceOfHeckleFail is added after the trait multipliers.
                        // For example, 0.12 + 0.05 rolls at 0.17.
                        if (RandomUtil.RandomChance01(chanceFailed + Actor.OccupationAsPerformanceCareer.ChanceOfHeckleFail))
                        {
                            
                            // The stage failure handler is hooked before the failure animation so
                            // that animation's event 301 reaches it.
                            if(Actor.OccupationAsPerformanceCareer.StagePerformingOn != null)
                                AddOneShotScriptEventHandler(301u, StartFailStageEffect);

                            if (RandomUtil.RandomChance01(kChanceOfCatchingFire) )
                            {
                                AnimateSim("CaughtFireEmbarassed");
                            }
                            else
                            {
                                AnimateSim("Stumble");
                            }
                           

                            // The Embarrassed buff is added only if absent, so repeat failures do
                            // not stack or refresh it.
                            if (!Actor.BuffManager.HasElement(BuffNames.Embarrassed))
                            {
                                Actor.BuffManager.AddElement(BuffNames.Embarrassed, PerformanceCareer.kEmbarrassedBuffAffect, PerformanceCareer.kEmbarrassedBuffDuration, Origin.FromPublicFailure);
                            }
                            PerformanceArtistCareer careerForGettingXP = Actor.Occupation as PerformanceArtistCareer;
                            if(careerForGettingXP.StagePerformingOn != null)
                                careerForGettingXP.UpdateXp(kXPforFailingTrick);

                            // The failure path applies the meter penalty, exits and reports the
                            // trick as unsuccessful. It does not disable the footprint itself and
                            // leaves that to Cleanup.
                            PerformanceMeter.AddPerformanceProgress(Actor, -kFailPMPenalty, GiantRingOfFire.GetPerformanceTricksFromRingofFireTrickType(trickToPerform), Autonomous);
                            EndCommodityUpdates(performWasCanceled);
                            if (alreadyUsingPrimaryInteraction)
                            {
                                StandardExit();
                            }
                            else
                            {
                                StandardExit(false, false);
                            }
                            EventTracker.SendEvent(new PerformanceCareerEvent(EventTypeId.kPerformedTrick, Actor, performanceTricks, false));
                            return true;
                        }
                    }
                }
                // Reached when no roll failed, either after the full duration or on cancellation.
                AnimateSim("ClimbOutAndExit");
                // The bonus and the clearing XP below depend on the last DoTimedLoop result being
                // true.
                if (performWasCanceled)
                {
                    PerformanceMeter.AddPerformanceProgress(Actor, kSuccessPMBonus, GiantRingOfFire.GetPerformanceTricksFromRingofFireTrickType(trickToPerform), Autonomous);
                }
                
                PerformanceArtistCareer careerForXPAwardForClearing = Actor.Occupation as PerformanceArtistCareer;
                if(performWasCanceled && careerForXPAwardForClearing.StagePerformingOn != null)
                    careerForXPAwardForClearing.UpdateXp(kXPforTrick);

                EndCommodityUpdates(performWasCanceled);
                if (alreadyUsingPrimaryInteraction)
                {
                    StandardExit();
                }
                else
                {
                    StandardExit(false, false);
                }
                // Turns the footprint off on the non-failure path and reports the trick as
                // successful, even when the bonus was skipped.
                Target.DisableFootprint(FootprintPathingHash);
                EventTracker.SendEvent(new PerformanceCareerEvent(EventTypeId.kPerformedTrick, Actor, performanceTricks, true));
                return performWasCanceled;
            }

            /// <summary>
            /// Undoes Run's setup: restores the stand geometry for the show or mat context, turns
            /// the footprint off and stops any fire still burning.
            /// </summary>
            public override void Cleanup()
            {
                if (Actor.OccupationAsPerformanceCareer.IsPerformingAShow)
                {
                    Target.SetGeometryState("withStand");
                }
                else
                {
                    Target.SetGeometryState("matWithStand");
                }

                Target.DisableFootprint(FootprintPathingHash);
                Target.StopFireFX();
                base.Cleanup();
            }
        }
        #endregion
        #region Pyro Interaction (Button the fire color)
        /// <summary>
        /// Immediate menu action that stores a flame color on the ring for later tricks.
        /// </summary>
        sealed class SetFireColor : ImmediateInteraction<Sim, GiantRingOfFire>
        {
            public static readonly InteractionDefinition Singleton = new SetFireColor.Definition();

            sealed class Definition : ImmediateInteractionDefinition<Sim, GiantRingOfFire, SetFireColor>, IUsableDuringShow
            {
                public string MenuText = string.Empty;
                public string[] MenuPath = null;
                /// <summary>
                /// The color that Run copies into CurrentFireColor.
                /// </summary>
                public FireColor FireColor;

                public Definition()
                {
                }

                /// <summary>
                /// text is both the localization suffix and the "Normal" test in
                /// GetInteractionName. path is wrapped into a one-element array.
                /// </summary>
                public Definition(string text, string path, FireColor color)
                {
                    MenuText = text;
                    MenuPath = new string[] { path };
                    FireColor = color;
                }

                /// <summary>
                /// Reuses the StarLight "Set Color" string as the submenu title for every color
                /// choice.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { Localization.LocalizeString("Gameplay/Objects/Lighting/StarLight/SetColor:InteractionName") + Localization.Ellipsis };
                }

                /// <summary>
                /// Offers every color except the current one, so three entries appear for a
                /// performance-career sim.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, GiantRingOfFire target, List<InteractionObjectPair> results)
                {
                    if (actor.OccupationAsPerformanceCareer == null)
                        return;

                    if (target.CurrentFireColor != FireColor.Normal)
                    {
                        results.Add(new InteractionObjectPair(new GiantRingOfFire.SetFireColor.Definition("Normal", "ChangeColor", FireColor.Normal), iop.Target)); 
                    }
                    if (target.CurrentFireColor != FireColor.Blue)
                    {
                        results.Add(new InteractionObjectPair(new GiantRingOfFire.SetFireColor.Definition("Blue", "ChangeColor", FireColor.Blue), iop.Target));
                    }
                    if (target.CurrentFireColor != FireColor.Green)
                    {
                        results.Add(new InteractionObjectPair(new GiantRingOfFire.SetFireColor.Definition("Green", "ChangeColor", FireColor.Green), iop.Target));
                    }
                    if (target.CurrentFireColor != FireColor.Purple)
                    {
                        results.Add(new InteractionObjectPair(new GiantRingOfFire.SetFireColor.Definition("Purple", "ChangeColor", FireColor.Purple), iop.Target));
                    }
                }

                /// <summary>
                /// "Normal" uses the fireplace string. Other colors append MenuText to the
                /// StarLight key, for example "Gameplay/Objects/Lighting/StarLight:Blue".
                /// </summary>
                protected override string GetInteractionName(Sim a, GiantRingOfFire target, InteractionObjectPair interaction)
                {
                    if (MenuText == "Normal")
                        return Localization.LocalizeString("Gameplay/Objects/Fireplaces/Fireplace/ChangeFireColor:Normal");
                    else
                        return Localization.LocalizeString("Gameplay/Objects/Lighting/StarLight:" + MenuText);
                }

                /// <summary>
                /// Only the owning sim, with a performance career, can change the color, and only
                /// while the ring is not in use.
                /// </summary>
                protected override bool Test(Sim a, GiantRingOfFire target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a.OccupationAsPerformanceCareer == null)
                        return false;

                    if (target.SimOwner != a.SimDescription)
                        return false;

                    if (target.InUse == true)
                        return false;

                    return true;
                }
            }

            /// <summary>
            /// Copies the definition's color onto the ring and always reports success.
            /// </summary>
            protected override bool Run()
            {
                bool returnVal = true;

                Definition definition = InteractionDefinition as Definition;

                Target.CurrentFireColor = definition.FireColor;

                return returnVal;
            }
        }
        #endregion

        #region object Overrides
        #region Element Overrides
        /// <summary>
        /// Builds trick entries from the owner's instantiated sim rather than from whoever asks. It
        /// returns an empty list when there is no owner, the owner has no created sim, or the owner
        /// has no performance career. The unlock rule is the same as in AddInteractions.
        /// </summary>
        public override List<InteractionObjectPair> GetAllProxyInteractions(IGameObject target)
        {
            List<InteractionObjectPair> results = new List<InteractionObjectPair>();
            Sim owner = SimOwner != null ? SimOwner.CreatedSim : null;
            if (owner == null || owner.OccupationAsPerformanceCareer == null)
            {
                return results;
            }
           
            for (int i = 0, trickMax = (int)Trick.Count; i < trickMax; i++)
            {
                if (SimOwner.CreatedSim.OccupationAsPerformanceCareer.Level >= kTrickUnlockLevel[i])
                {
                    Trick trick = (Trick)i;
                    results.Add(new InteractionObjectPair(new PerformOn.Definition(trick.ToString(), trick), this));
                }
            }
            
            return results;
        }
        #endregion
        #region GameObject Overrides
        /// <summary>
        /// Starts with the footprint off and the mat-and-stand look, then registers both
        /// interaction singletons.
        /// </summary>
        public override void OnStartup()
        {
            base.OnStartup();
            DisableFootprint(FootprintPathingHash);
            SetGeometryState("matWithStand");
            AddInteraction(PerformOn.Singleton);
            AddInteraction(SetFireColor.Singleton);
        }

        /// <summary>
        /// Routing radius for carrying: 2 once placed, 0.5 otherwise.
        /// </summary>
        public override float CarryRouteToObjectRadius
        {
            get
            {
                if (Placed)
                {
                    return 2f;
                }
                return 0.5f;
            }
        }
        /// <summary>
        /// The sim who places the ring becomes its owner, which SetFireColor's Test and the proxy
        /// interactions depend on. The geometry then matches whether a show is running.
        /// </summary>
        public override void PostPlacedBehavior(Sim actor)
        {
            SimOwner = actor.SimDescription;
            base.PostPlacedBehavior(actor);
            if (actor.OccupationAsPerformanceCareer != null && actor.OccupationAsPerformanceCareer.IsPerformingAShow)
            {
                SetGeometryState("withStand");
            }
            else
            {
                SetGeometryState("matWithStand");
            }
        }
        #endregion
        #region Sim Overrides
        /// <summary>
        /// Only records the owner; the geometry is left as it is.
        /// </summary>
        public override void AddedToShowStage(Sim actor)
        {
            SimOwner = actor.SimDescription;
        }

        public override GenericPerformanceObject.kPerformerType PerformerType
        {
            get { return GenericPerformanceObject.kPerformerType.PerformanceArtist; }

        }
        #endregion
        #endregion

        #region Ring of Fire Trick to Performance Trick Translator
        /// <summary>
        /// Maps a ring trick to the career's trick value. None, Count or any other value yields the
        /// out-of-range value -1, built with an unchecked cast.
        /// </summary>
        public static PerformanceTricks GetPerformanceTricksFromRingofFireTrickType(GiantRingOfFire.Trick trick)
        {
            PerformanceTricks perf = unchecked((PerformanceTricks)(-1));

            switch (trick)
            {
                case Trick.Trick1:
                    perf = PerformanceTricks.GiantRingOfFire_Trick1;
                    break;
                case Trick.Trick2:
                    perf = PerformanceTricks.GiantRingOfFire_Trick2;
                    break;
                case Trick.Trick3:
                    perf = PerformanceTricks.GiantRingOfFire_Trick3;
                    break;
                default:
                    break;
            }

            return perf;
        }
        #endregion
    }
}
