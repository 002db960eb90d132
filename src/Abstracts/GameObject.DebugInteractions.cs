/*
 * Holds shared static tuning and bookkeeping for game objects, along with cheat-menu interactions
 * that act on one target object. ResetInformation tracks a reset pass: objects wait in a pending
 * set and move to a done set keyed by ObjectId, so no object is queued twice. Every debug
 * interaction except DEBUG_NonImmediateReset is immediate. Its definition supplies a menu label
 * and a path under the cheat object menu, and Run makes one call on the target or shows an effect
 * on the actor. Definitions carrying a flag add two menu entries through AddInteractions, and Run
 * reads the flag back by casting InteractionDefinition.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Abstracts
{
    public abstract partial class GameObject : ScriptObject, IObjectUI
    {
        /// <summary>
        /// The PersistableStatic attribute marks this list for the game's persistence of static
        /// state, unlike the plain static caches below it.
        /// </summary>
        [PersistableStatic]
        private static List<OneShotFunctionData> sOneShotFunctionList = new List<OneShotFunctionData>();
        private static Dictionary<Type, Pair<Type, int>> sComponentVersionCache = new Dictionary<Type, Pair<Type, int>>();
        public static float sFundsDeltaInBuildBuy = 0f;
        protected static BuildBuyRestrictionMode sBuildBuyRestrictionMode = BuildBuyRestrictionMode.RestrictNone;

        [Tunable, TunableComment("The length of time (in Sim minutes) that a Sim will not autonomously consider an object after he (or someone else) has failed to interact with it")]
        private static float kBlockingTimeToTestOut = 1f;

        [Tunable, TunableComment("The length of time (in Sim minutes) that a Sim will lower the score of autonomous interactions on the object after he (or someone else) has failed to interact with it. This should be longer than kBlockingTimeToTestOut")]
        private static float kBlockingTimeToLowerScore = 30f;

        /// <summary>
        /// Starts as null rather than as an empty list.
        /// </summary>
        private static List<GameObject> sDeleteObjectsPostWorldLoad = null;

        [Tunable]
        private static LookAtTuning sBaseLookAtTuning = new LookAtTuning();

        [Tunable]
        private static float kRouteSpeed = 0.25f;

        /// <summary>
        /// Worked example: a candidate scoring 50 drops to 50 * 0.2 = 10 while the object is in
        /// use, and to 0 if this is tuned to 0.
        /// </summary>
        [Tunable, TunableComment("When object is in use, autonomy will multiply the score to pick this object by this factor. Positive float between 0 (do not pick object in use) and 1 (object in use should not effect autonomy).")]
        public static float kAutonomyMultiplierForObjectSelectionWhenInUse = 0.2f;

        /// <summary>
        /// Worked example: with the default of 2, a score of 50 on a multi-actor object becomes
        /// 100, which pulls Sims toward sharing it.
        /// </summary>
        [Tunable, TunableComment("When object supports more than one actor, this is the multiplier on the autonomy score to encourage people to act together.")]
        public static float kAutonomyMultiplierForJoiningInWithOthers = 2f;

        /// <summary>
        /// Worked example: a score of 50 falls to 50 * 0.1 = 5 when a disliked Sim is using the
        /// object.
        /// </summary>
        [Tunable, TunableComment("When object being used by a sim who the actor dislikes, autonomy will multiply the score to pick this object by this factor. This should be significantly less than 1")]
        public static float kAutonomyMultiplierForJoiningInWithDislikedSim = 0.1f;

        /// <summary>
        /// Worked example: a score of 50 becomes 45 while someone is routing to an unused object,
        /// so the penalty is much milder than the in-use factor of 0.2.
        /// </summary>
        [Tunable, TunableComment("When someone is routing to the object and the object is not in use, autonomy will multiply the score to pick this object by this factor. Positive float between 0 (do not consider object) and 1 (someone routing to the object should not effect autonomy). Initial GPE Default: 0.90f")]
        public static float kAutonomyMultiplierForObjectSelectionWhenSomeSimIsRouting = 0.9f;

        [Tunable, TunableComment("Number of real-time seconds that objects will fade in/out over.")]
        public static float kGlobalObjectFadeTime = 1f;

        [Tunable, TunableComment("Percentage of intial value an object depreciates once purchased (0-1).")]
        public static float kInitialDepreciation = 0.15f;

        [Tunable, TunableComment("Percentage of intial value an object depreciates once purchased (0-1).")]
        public static float kInitialStoreDepreciation = 0.25f;

        [Tunable, TunableComment("Percentage of intial value an object depreciates each day (0-1).")]
        public static float kDailyDepreciation = 0.1f;

        [Tunable, TunableComment("Maximum percentage of intial value an object can have due to depreciation (0-1).")]
        public static float kDepreciationLimit = 0.4f;

        [Tunable, TunableComment("The marginal value a stolen object has over this threshold is multiplied by kStolenObjectPriceAttenuation")]
        public static int kStolenObjectPriceAttenuationThreshold = 100;

        /// <summary>
        /// Worked example from these two tunables: a stolen object worth 300 keeps the first 100,
        /// plus 0.1 of the 200 above it, for 120 in all.
        /// </summary>
        [Tunable, TunableComment("Multiplier on the portion of the value of a stolen object over the threshold [0-1].")]
        public static float kStolenObjectPriceAttenuation = 0.1f;

        [Tunable, TunableComment("Positive float - vertical distance, such that (if indoors) objects whose bounding boxes come within this vertical distance of the floor above are counted as clipping the ceiling.")]
        public static float kCeilingClipThreshold = 0.05f;

        private static IGameObject sPreviousHandToolMovementParent = null;
        private static Slot sPreviousHandToolMovementSlot = default(Slot);

        /// <summary>
        /// Bookkeeping for one reset pass. mPendingObjects holds objects queued but not yet reset.
        /// mResetObjects records objects already reset, keyed by ObjectId. Both dictionaries serve
        /// as sets: only their keys matter, and each value written is true.
        /// </summary>
        protected class ResetInformation
        {
            /// <summary>
            /// Keyed by ObjectGuid, not by object reference, so membership is decided by the
            /// object's id.
            /// </summary>
            private Dictionary<ObjectGuid, bool> mResetObjects = new Dictionary<ObjectGuid, bool>();

            private Dictionary<GameObject, bool> mPendingObjects = new Dictionary<GameObject, bool>();

            public bool HasPendingObjects
            {
                get
                {
                    // Stays true until every queued object has passed through SetObjectAsReset,
                    // the only member that removes pending entries.
                    return this.mPendingObjects.Count > 0;
                }
            }

            public GameObject NextPendingObject
            {
                get
                {
                    // Returns the first key in the dictionary's enumeration order, which is not a
                    // promised insertion order. Call it only while HasPendingObjects is true, so
                    // that MoveNext has an element to land on.
                    IEnumerator<GameObject> enumerator = this.mPendingObjects.Keys.GetEnumerator();
                    enumerator.MoveNext();
                    return enumerator.Current;
                }
            }

            public void AddObjectToReset(GameObject obj)
            {
                // A simulating object is not queued. It is passed to its own SetObjectToReset
                // together with this information object, so it resets through that path instead.
                if (obj.IsSimulating)
                {
                    obj.SetObjectToReset(this);
                    return;
                }
                // Objects already reset in this pass are ignored. Because the indexer assignment
                // overwrites, adding the same pending object twice still leaves a single entry.
                if (!this.mResetObjects.ContainsKey(obj.ObjectId))
                {
                    this.mPendingObjects[obj] = true;
                }
            }

            public bool HasReset(GameObject obj)
            {
                return this.mResetObjects.ContainsKey(obj.ObjectId);
            }

            /// <summary>
            /// The object leaves the pending set and enters the done set in one step. After this,
            /// AddObjectToReset ignores it and HasReset returns true.
            /// </summary>
            public void SetObjectAsReset(GameObject obj)
            {
                this.mPendingObjects.Remove(obj);
                this.mResetObjects[obj.ObjectId] = true;
            }
        }



        /// <summary>
        /// Worked example from the tunable's own rule: a Comfy score of 10 gives 1.0 + 10 * 0.05 =
        /// 1.5 as the sitting multiplier.
        /// </summary>
        [Tunable, TunableComment("For global 'Sit' interaction to make Sims more likely to autonomously choose to sit on objects with higher Comfy scores.  Each point of Comfy score that a sittable object has is multiplied by this value, and that is added to 1.0 to get the sitting multiplier due to Comfy.")]
        private static float kSitAdditionalPercentPerComfyPoint = 0.05f;

        /// <summary>
        /// Holder for one tunable float, so an environment score can be carried as a tuning object.
        /// </summary>
        public class EnvironmentMotive
        {
            [TunableComment("Range: Any float value.  Description:  Each game object can define an environment score to contribute to the room environment score when Sims are in it.  It is expected that fancier, pretty objects will give a positive Environment score while dirty, ugly objects will give a negative Environment score.  The score contribution is defined by this tunable.")]
            public float EnvironmentScore;
        }

        [Tunable, TunableComment("Number of days until a kleptomaniac swiped object is respawned.")]
        private static float kKleptoRespawnTimeDays = 5f;
        /// <summary>
        /// Built with no values set, so its EnvironmentScore starts at the float default of 0.
        /// </summary>
        private static GameObject.EnvironmentMotive kEnvironmentTuning = new GameObject.EnvironmentMotive();



        /// <summary>
        /// Persistable tuning for a run-around path: a target total length, split into sub paths
        /// whose length and turn angle are bounded by these fields.
        /// </summary>
        [PersistableAttribute]
        public class RunAroundPathLengthTuning
        {
            [TunableCommentAttribute("The target total length of the run around path in meters.")]
            public float fTotalLengthTarget = 15f;
            [TunableCommentAttribute("The minimum length of a sub path in meters.")]
            public float fSubPathLengthMin = 3f;
            [TunableCommentAttribute("The maximum length of a sub path in meters.")]
            public float fSubPathLengthMax = 5f;
            [TunableCommentAttribute("The maximum angle deviation of a sub path in degrees.")]
            public float fSubPathDirectionChangeConeAngleDegrees = 120f;

            /// <summary>
            /// Returns the sub path bounds, with the maximum adjusted so the target length needs no
            /// more than 20 sub paths. The minimum is always returned unchanged. For the defaults
            /// (15, 3, 5), ceil(15 / 5) = 3, so 3 and 5 come back as they are. For a total of 200
            /// with max 5, ceil(40) exceeds 20, so max becomes 200 / 20 + 0.5 = 10.5.
            /// </summary>
            public void GetValidatedSubPathLengths(out float subPathLengthMin, out float subPathLengthMax)
            {
                float fTotalLengthTarget = this.fTotalLengthTarget;
                subPathLengthMin = this.fSubPathLengthMin;
                subPathLengthMax = this.fSubPathLengthMax;
                // The float quotient is widened to double for Math.Ceiling. A max of 0 gives an
                // infinite quotient, which also exceeds 20 and triggers the recalculation.
                if (Math.Ceiling((double)(fTotalLengthTarget / subPathLengthMax)) > 20.0)
                {
                    // The extra half metre makes total / newMax strictly less than 20, so its
                    // ceiling cannot exceed 20.
                    float num = 0.5f;
                    float num2 = fTotalLengthTarget / 20f + num;
                    subPathLengthMax = num2;
                }
                // Runs after the cap, so the minimum wins. For example, total 100, min 6, max 4:
                // the cap sets max to 5.5, and this step then raises it to 6.
                if (subPathLengthMax < subPathLengthMin)
                {
                    subPathLengthMax = subPathLengthMin;
                }
            }
        }

        [Tunable, TunableComment("Range:  1 - ???  Description:  Radius in meters a Sim looks for an object to run a common interaction on.")]
        private static float kRadiusForCommonInteractionObjects = 10f;

        /// <summary>
        /// Shared base for actorless cheat definitions. It places the entry at Cheats.ObjectPath
        /// and passes every test, so subclasses only need to supply a name, or override these
        /// members to use a submenu or a narrower test.
        /// </summary>
        protected abstract class DebugInteractionDefinition<TInteraction> : ActorlessInteractionDefinition<IActor, IGameObject, TInteraction> where TInteraction : InteractionInstance, IImmediateInteraction, new()
        {
            public override string[] GetPath(bool isFemale)
            {
                return Core.Cheats.ObjectPath;
            }

            /// <summary>
            /// Returns true with no check of target type or autonomy, so the entry is offered for
            /// any actor and target this definition is paired with.
            /// </summary>
            protected override bool Test(IActor actor, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }

        /// <summary>
        /// Immediate cheat that calls the target's SetObjectToReset with no ResetInformation
        /// argument.
        /// </summary>
        protected class DEBUG_Reset : ImmediateInteraction<IActor, IGameObject>
        {
            public static readonly InteractionDefinition Singleton = new DEBUG_Reset.Definition();

            [DoesntRequireTuning]
            private sealed class Definition : DebugInteractionDefinition<GameObject.DEBUG_Reset>
            {
                protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
                {
                    return "Reset";
                }
            }

            protected override bool Run()
            {
                base.Target.SetObjectToReset();
                return true;
            }
        }

        /// <summary>
        /// A full Interaction rather than an immediate one, so it is queued and run as a normal
        /// interaction. It does not use DebugInteractionDefinition: it builds its own localized
        /// path and test.
        /// </summary>
        protected class DEBUG_NonImmediateReset : Interaction<IActor, IGameObject>
        {
            public static readonly InteractionDefinition Singleton = new DEBUG_NonImmediateReset.Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<IActor, IGameObject, GameObject.DEBUG_NonImmediateReset>
            {
                protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
                {
                    return "Force Non-Immediate Reset";
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[]
					{
						Cheats.LocalizeString("ObjectPath", new object[0])
					};
                }

                protected override bool Test(IActor actor, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // The entry is offered only while the target is simulating.
                    return ((GameObject)target).IsSimulating;
                }
            }

            protected override bool Run()
            {
                base.Target.SetObjectToReset();
                return true;
            }
        }

        /// <summary>
        /// Cheat whose Run never returns normally. It always throws, so choosing it sends an
        /// ApplicationException through the interaction failure handling.
        /// </summary>
        protected class DEBUG_ForceObjectError : ImmediateInteraction<IActor, IGameObject>
        {
            public static readonly InteractionDefinition Singleton = new DEBUG_ForceObjectError.Definition();

            [DoesntRequireTuning]
            private sealed class Definition : DebugInteractionDefinition<GameObject.DEBUG_ForceObjectError>
            {
                protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
                {
                    return "Force Error";
                }
            }

            protected override bool Run()
            {
                throw new ApplicationException("Intentional Reset Exception");
            }
        }

        protected class DEBUG_ResetTexture : ImmediateInteraction<IActor, IGameObject>
        {
            public static readonly InteractionDefinition Singleton = new DEBUG_ResetTexture.Definition();

            [DoesntRequireTuning]
            private sealed class Definition : DebugInteractionDefinition<GameObject.DEBUG_ResetTexture>
            {
                /// <summary>
                /// False for the "This Object" entry and true for the "All" entry. Run reads it
                /// through ResetAll.
                /// </summary>
                private bool mResetAll;

                public bool ResetAll
                {
                    get
                    {
                        return this.mResetAll;
                    }
                }
                /// <summary>
                /// Used by Singleton, which leaves mResetAll false. The private constructor below
                /// creates the two flagged entries.
                /// </summary>
                public Definition()
                {
                }

                private Definition(bool resetAll)
                {
                    this.mResetAll = resetAll;
                }

                /// <summary>
                /// Replaces the single registered entry with two menu entries on the same target:
                /// the current object only (false) and every object of its type (true).
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, IActor actor, IGameObject target, List<InteractionObjectPair> results)
                {
                    results.Add(new InteractionObjectPair(new DEBUG_ResetTexture.Definition(false), target));
                    results.Add(new InteractionObjectPair(new DEBUG_ResetTexture.Definition(true), target));
                }

                protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
                {
                    if (this.mResetAll)
                    {
                        // Type.ToString gives the namespace-qualified type name, so the label
                        // reads like "All Sims3.Gameplay.Abstracts.…" rather than a short name.
                        return "All " + target.GetType().ToString();
                    }
                    return "This Object";
                }

                public override string[] GetPath(bool isFemale)
                {
                    // Both entries appear under a "Reset Textures..." submenu inside the localized
                    // object path.
                    return new string[]
					{
						Cheats.LocalizeString("ObjectPath", new object[0]),
						"Reset Textures..."
					};
                }
            }

            protected override bool Run()
            {
                // Casting to this Definition works because the entries that reach Run are the ones
                // created in AddInteractions. The flag is passed straight through as the reset-all
                // argument.
                CASUtils.ResetTexture(base.Target.ObjectId, ((GameObject.DEBUG_ResetTexture.Definition)base.InteractionDefinition).ResetAll);
                return true;
            }
        }

        private sealed class DEBUG_ShowDropShadow : ImmediateInteraction<IActor, IGameObject>
        {
            public static readonly InteractionDefinition Singleton = new DEBUG_ShowDropShadow.Definition();

            [DoesntRequireTuning]
            private sealed class Definition : DebugInteractionDefinition<GameObject.DEBUG_ShowDropShadow>
            {
                private bool mIsEnable;

                public bool IsEnable
                {
                    get
                    {
                        return this.mIsEnable;
                    }
                }

                public Definition()
                {
                }

                private Definition(bool isEnable)
                {
                    this.mIsEnable = isEnable;
                }

                /// <summary>
                /// Adds two entries, the true one first, so "Enable" is listed before "Disable".
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, IActor actor, IGameObject target, List<InteractionObjectPair> results)
                {
                    results.Add(new InteractionObjectPair(new DEBUG_ShowDropShadow.Definition(true), target));
                    results.Add(new InteractionObjectPair(new DEBUG_ShowDropShadow.Definition(false), target));
                }

                protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
                {
                    if (this.mIsEnable)
                    {
                        return "Enable";
                    }
                    return "Disable";
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[]
					{
						Cheats.LocalizeString("ObjectPath", new object[0]),
						"Drop Shadow..."
					};
                }
            }

            protected override bool Run()
            {
                // Sends the chosen flag for this object's id only. Other objects are unaffected.
                Sims3.SimIFace.Objects.EnableDropShadow(base.Target.ObjectId, ((GameObject.DEBUG_ShowDropShadow.Definition)base.InteractionDefinition).IsEnable);
                return true;
            }
        }

        protected sealed class DEBUG_ShowHeadline : ImmediateInteraction<IActor, IGameObject>
        {
            public static readonly InteractionDefinition Singleton = new DEBUG_ShowHeadline.Definition();

            /// <summary>
            /// Unlike the actorless base, this definition is typed on Sim and GameObject, so its
            /// test and name receive those types directly.
            /// </summary>
            [DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<Sim, GameObject, GameObject.DEBUG_ShowHeadline>
            {
                protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair interaction)
                {
                    return "Show Headline";
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[]
					{
						Cheats.LocalizeString("ObjectPath", new object[0])
					};
                }

                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                // Builds a speech-balloon effect on the acting Sim's headline and replaces its
                // texture with the target's localized name as text.
                VisualEffect visualEffect = VisualEffect.Create("speechBalloonThumbnailNeutralFx");
                (base.Actor as Sim).ParentHeadlineFx(visualEffect);
                visualEffect.SetEffectHeadlineTextureOverride(base.Target.GetLocalizedName());
                // Submitted as a one-shot effect, so it is not kept or stopped by this
                // interaction. Run then sleeps the script briefly before returning true.
                visualEffect.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
                Simulator.Sleep(100u);
                return true;
            }
        }

        protected sealed class DEBUG_ShowThumbnail : ImmediateInteraction<IActor, IGameObject>
        {
            public static readonly InteractionDefinition Singleton = new DEBUG_ShowThumbnail.Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<Sim, GameObject, GameObject.DEBUG_ShowThumbnail>
            {
                protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair interaction)
                {
                    return "Show Thumbnail";
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[]
					{
						Cheats.LocalizeString("ObjectPath", new object[0])
					};
                }

                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                // The branch depends on whether the actor is a Sim. Sims get a thought balloon
                // through their ThoughtBalloonManager. Other actors get a raw effect attached to a
                // joint.
                Sim sim = base.Actor as Sim;
                if (sim != null)
                {
                    // Pairs the target's thumbnail key with the low icon of a random balloon
                    // chosen for this Sim, shown as a low-priority speech balloon.
                    Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonManager.DoubleBalloonData doubleBalloonData = new Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonManager.DoubleBalloonData(base.Target.GetThoughtBalloonThumbnailKey(), Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonManager.GetRandomBalloon(sim).LowIcon);
                    doubleBalloonData.BalloonType = Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonTypes.kSpeechBalloon;
                    doubleBalloonData.mPriority = Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonPriority.Low;
                    sim.ThoughtBalloonManager.ShowBalloon(doubleBalloonData);
                }
                else
                {
                    // Fallback for non-Sim actors: the effect is parented at the HatGrip joint and
                    // shows a small thumbnail built from the target's ObjectId.
                    VisualEffect visualEffect = VisualEffect.Create("speechBalloonThumbnailNeutralFx");
                    visualEffect.ParentTo(base.Actor, Sim.FXJoints.HatGrip);
                    visualEffect.SetEffectThumbnailTextureOverride(new ThumbnailKey(base.Target.ObjectId, 0, ThumbnailSize.Small), 0);
                    visualEffect.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
                }
                return true;
            }
        }

        protected sealed class DEBUG_TestLineOfSight : ImmediateInteraction<IActor, IGameObject>
        {
            public static readonly InteractionDefinition Singleton = new DEBUG_TestLineOfSight.Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<Sim, GameObject, GameObject.DEBUG_TestLineOfSight>
            {
                protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair interaction)
                {
                    return "Test Line-of-Sight";
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[]
					{
						Cheats.LocalizeString("ObjectPath", new object[0])
					};
                }

                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                Sim sim = base.Actor as Sim;
                // Shows nothing, and still returns true, when the actor is not a Sim or has no
                // balloon manager.
                if (sim != null && sim.ThoughtBalloonManager != null)
                {
                    Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonManager.BalloonData balloonData = new Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonManager.BalloonData(base.Target.GetThoughtBalloonThumbnailKey());
                    balloonData.BalloonType = Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonTypes.kSpeechBalloon;
                    balloonData.mPriority = Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonPriority.Low;
                    // The balloon shows the target's thumbnail, and the axis encodes the result:
                    // kLike when the Sim can see the target, kDislike when it cannot.
                    if (sim.CanSeeObject(base.Target))
                    {
                        balloonData.LowAxis = Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonAxis.kLike;
                    }
                    else
                    {
                        balloonData.LowAxis = Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonAxis.kDislike;
                    }
                    sim.ThoughtBalloonManager.ShowBalloon(balloonData);
                }
                return true;
            }
        }

        protected sealed class DEBUG_SetOwnerLot : ImmediateInteraction<IActor, IGameObject>
        {
            public static readonly InteractionDefinition Singleton = new DEBUG_SetOwnerLot.Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<IActor, IGameObject, GameObject.DEBUG_SetOwnerLot>
            {
                /// <summary>
                /// The label depends on the current owner lot, so it describes what Run will do:
                /// assign a lot when none is set, or clear it otherwise.
                /// </summary>
                protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
                {
                    if (target.GetOwnerLot() == null)
                    {
                        return "Set Lot Owner: Active Sim's Lot";
                    }
                    return "Set Lot Owner: Null";
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[]
					{
						Cheats.LocalizeString("ObjectPath", new object[0])
					};
                }

                protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Actors are excluded, so the toggle is offered only on non-actor objects.
                    return !(target is IActor);
                }
            }

            protected override bool Run()
            {
                // Toggles the owner. An unowned target gets the acting actor's LotHome, and any
                // owned target is reset to null.
                if (base.Target.GetOwnerLot() == null)
                {
                    base.Target.SetOwnerLot(base.Actor.LotHome);
                }
                else
                {
                    base.Target.SetOwnerLot(null);
                }
                return true;
            }
        }

        private sealed class DEBUG_AddDiscourageRegion : ImmediateInteraction<IActor, IGameObject>
        {
            public static readonly InteractionDefinition Singleton = new DEBUG_AddDiscourageRegion.Definition();

            [DoesntRequireTuning]
            private sealed class Definition : DebugInteractionDefinition<GameObject.DEBUG_AddDiscourageRegion>
            {
                protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
                {
                    return "Add Discourage Region";
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[]
					{
						Cheats.LocalizeString("ObjectPath", new object[0]),
						"MoTech..."
					};
                }

                /// <summary>
                /// Like the owner-lot cheat, this is offered only for targets that are not actors.
                /// </summary>
                protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return !(target is IActor);
                }
            }

            /// <summary>
            /// Builds a four-point discourage footprint around the target's floor position: two
            /// side vectors to each side and one forward vector ahead and behind. With unit
            /// vectors, position (0,0,0), side (1,0,0) and forward (0,0,1), the points are
            /// (-2,0,0), (0,0,1), (2,0,0) and (0,0,-1), a diamond 4 wide and 2 deep.
            /// </summary>
            protected override bool Run()
            {
                Vector3 vector = base.Target.ForwardVector;
                Vector3 sideVector = (base.Target as GameObject).SideVector;
                Vector3 vector2 = base.Target.PositionOnFloor;
                Vector3[] array = new Vector3[4];
                array[0] = vector2 - sideVector - sideVector;
                // Each point's height is reset to the floor position's y, so the footprint stays
                // flat even when the object's vectors have a vertical part.
                array[0].y = vector2.y;
                array[1] = vector2 + vector;
                array[1].y = vector2.y;
                array[2] = vector2 + sideVector + sideVector;
                array[2].y = vector2.y;
                array[3] = vector2 - vector;
                array[3].y = vector2.y;
                for (int i = 0; i < 4; i++)
                {
                    // Marks each corner with a small timed debug circle, so the region can be
                    // checked by eye before routing uses it.
                    DebugDraw.DrawCircleTimed(array[i], 0.1f, new Color(0xFF8080FF), 5f);
                }
                // Registered under the target's raw ObjectId value, the same key
                // DEBUG_RemoveDiscourageRegion passes to remove it. The call's result becomes the
                // interaction's result.
                return Route.AddDiscourageFootprint(base.Target.ObjectId.Value, array, false, false);
            }
        }

        private sealed partial class DEBUG_RemoveDiscourageRegion : ImmediateInteraction<IActor, IGameObject>
        {
            public static readonly InteractionDefinition Singleton = new DEBUG_RemoveDiscourageRegion.Definition();

            protected override bool Run()
            {
                // Removes the footprint registered under this target's ObjectId value, returning
                // the route call's result.
                return Route.RemoveDiscourageFootprint(base.Target.ObjectId.Value);
            }
        }
    }
}
