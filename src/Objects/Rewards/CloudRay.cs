/*
 * Defines a reward object kept in a sim's inventory that lets one sim shoot a rain or snow cloud
 * at another sim on the same lot. The object interaction works in two ways: it runs straight from
 * inventory, or it first pushes PutInInventory and then carries on from inventory. Either way it
 * ends by pushing the ShootCloud social on the chosen sim. ShootCloud picks one of five outcomes
 * and applies relationship, fun and temperature changes. A backfire comes once the ray has been
 * used often enough within a rolling time window. For rain, or for an unhappy reaction to snow, it
 * hands its cloud effect to a PanicAboutCloud interaction that the target runs.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Sims3.UI.ObjectPicker;

namespace Sims3.Gameplay.Objects.Rewards
{    
    /// <summary>
    /// Also reports a carry route radius of 1 through IHasRouteRadius. Its only per-object state is
    /// the usage timestamp list that ShootCloud reads to decide on a backfire.
    /// </summary>
    public class CloudRay : GameObject, IHasRouteRadius
    {
        /// <summary>
        /// Compared with a strict greater-than in PickOutcome: a target at exactly 50 with no
        /// LovesTheCold trait gets the negative snow reaction.
        /// </summary>
        [Tunable]
        [TunableComment("Range - positive floats. Sims with body temp above this level will react positively to being hit with snow cloud.")]
        public static float kTempReactPositiveToSnow = 50f;
        /// <summary>
        /// Each of these five-slot arrays is indexed by the integer value of ShootCloud.Outcome, so
        /// slot order must match the enum order Rain, SnowPositive, SnowNegative, Backfire,
        /// BackfireDie. A slot with zero or more counts as positive social feedback, so both
        /// backfire slots show as positive.
        /// </summary>
        [TunableComment("[Shoot Rain, Snow Positive React, Snow Negative React, Backfire, Backfire Die] LTR gain/loss between sims during shoot cloud social for each respective outcome.")]
        [Tunable]
        public static float[] kLTRGainLoss = new float[]
        {
            -10f,
            10f,
            -10f,
            0f,
            0f
        };
        /// <summary>
        /// For a Frankenstein actor the Backfire slot is negated in Run, so with these values the
        /// actor gains 5 fun instead of losing 5. BackfireDie is not negated.
        /// </summary>
        [Tunable]
        [TunableComment("[Shoot Rain, Snow Positive React, Snow Negative React, Backfire, Backfire Die] Fun gain/loss For Actor as a result of shoot cloud social for each respective outcome.")]
        public static float[] kActorFunGainLoss = new float[]
        {
            5f,
            5f,
            5f,
            -5f,
            -5f
        };
        [TunableComment("[Shoot Rain, Snow Positive React, Snow Negative React, Backfire, Backfire Die] Fun gain/loss For Target as a result of shoot cloud social for each respective outcome.")]
        [Tunable]
        public static float[] kTargetFunGainLoss = new float[]
        {
            -5f,
            5f,
            -5f,
            5f,
            -5f
        };
        /// <summary>
        /// Added to the target's current temperature in OnAnimationEvent, then clamped to the range
        /// kSnowTempDropCap to 100. For example, 30 becomes 10, and -60 would be -80 but is clamped
        /// to -70.
        /// </summary>
        [TunableComment("Range - negative floats. Sims hit with Snow cloud will have their body temp modified by this much but capped at kSnowTempDropCap")]
        [Tunable]
        public static float kTempDropForSnow = -20f;
        [TunableComment("Range - negative floats. Temp cap for sims hit with snow cloud.  Sims hit by cloud will never have their temperature lowered past this number.")]
        [Tunable]
        public static float kSnowTempDropCap = -70f;
        [TunableComment("The path length tuning for sims runing around panicing about the cloud over their head.")]
        [Tunable]
        public static GameObject.RunAroundPathLengthTuning kPanicPathLengthTuning = new GameObject.RunAroundPathLengthTuning();
        /// <summary>
        /// The backfire test in PickOutcome counts the stamps left after pruning against
        /// kTimeWindowOfBackfire, including the use being made now. With 5 and a 4-hour window,
        /// uses at hours 0, 1, 2 and 3 followed by one at 3.5 give a count of 5 and a backfire.
        /// </summary>
        [Tunable]
        [TunableComment("Range: int > 0 Cloud Ray usage number within kTempReactPositiveToSnow hours upon which it will back fire.")]
        private static int kNumUsesForBackFire = 5;
        [TunableComment("Positive Float: If this is the kNumUsesForBackFire'th time sim uses the cloud ray within this number of Sim Hours, It will backfire on the sim.")]
        [Tunable]
        public static float kTimeWindowOfBackfire = 4f;
        /// <summary>
        /// Prefix joined with a short key by LocalizeString, for example the prefix followed by
        /// "ShootRain".
        /// </summary>
        private static readonly string sLocalizationKey = "Gameplay/Objects/Rewards/CloudRay:";

        public CloudRay() { }

        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
        }

        /// <summary>
        /// Stamps are only ever appended with the current time, so the list stays oldest first.
        /// PruneTimeStamps depends on this, because it stops at the first stamp still inside the
        /// window.
        /// </summary>
        private List<DateAndTime> mUsageTimeStamps = new List<DateAndTime>();

        public override void OnCreation()
        {
            base.OnCreation();
            // The ray rests in its "Ground" geometry state. Run switches it to "Prop" while the
            // cloud is being shot, and ShootCloud.Cleanup switches it back.
            SetGeometryState("Ground");
        }

        public override void OnStartup()
        {
            base.OnStartup();
            // Makes the ray an item that fits in a sim's inventory, which the whole shooting path
            // needs, since ShootCloud only looks for the ray in the actor's inventory.
            AddComponent<ItemComponent>(new object[] { ItemComponent.SimInventoryItem });
            AddInteraction(PutInInventory.Singleton);
            // ShootCloudObjectInteraction is registered on the object in the world and again on
            // the inventory item. The world version is handled by its Run, and the inventory
            // version by RunFromInventory.
            AddInteraction(ShootCloudObjectInteraction.Singleton);
            AddInventoryInteraction(ShootCloudObjectInteraction.Singleton);
        }

        public override bool PackForMovingOverride()
        {
            return true;
        }
        public float CarryRouteToObjectRadius
        {
            get
            {
                return 1f;
            }
        }

        /// <summary>
        /// Pruning comes before the add, so the count that PickOutcome reads right after this call
        /// covers only uses inside the window plus the current one.
        /// </summary>
        private void AddTimeStamp()
        {
            PruneTimeStamps();
            mUsageTimeStamps.Add(SimClock.CurrentTime());
        }

        private void PruneTimeStamps()
        {
            // Removes from the front only while the oldest stamp is more than
            // kTimeWindowOfBackfire sim hours old. A stamp exactly at the limit is kept.
            while ((mUsageTimeStamps.Count > 0) && 
                (SimClock.ElapsedTime(TimeUnit.Hours, mUsageTimeStamps[0]) > kTimeWindowOfBackfire))
            {
                mUsageTimeStamps.RemoveAt(0);
            }
        }

        private void ClearTimeStamps()
        {
            // Called when a backfire fires, so counting toward the next backfire starts again from
            // zero.
            mUsageTimeStamps.Clear();
        }

        /// <summary>
        /// The social in which the actor shoots the cloud at the target. It takes the ray from the
        /// actor's inventory, plays the CloudRay state machine, picks an outcome and applies its
        /// effects. The cloud effect is cleaned up either by this instance or by the
        /// PanicAboutCloud it pushes on the target.
        /// </summary>
        public class ShootCloud : SocialInteractionA, IOutfitChangeInteraction
        {
            /// <summary>
            /// The integer values of these members index kOutcomeJazzNames and the three tuning
            /// arrays, so members must not be reordered or inserted without changing all four
            /// arrays.
            /// </summary>
            private enum Outcome
            {
                Rain,
                SnowPositive,
                SnowNegative,
                Backfire,
                BackfireDie
            }
            public static readonly InteractionDefinition Singleton = new ShootCloudDefinition();
            private const string kRainFXName = "ep8CloudRayRain";
            private const string kSnowFXName = "ep8CloudRaySnow";
            /// <summary>
            /// State names in the CloudRay state machine, one per Outcome in enum order. Run passes
            /// the chosen one to AnimateSim.
            /// </summary>
            private static string[] kOutcomeJazzNames = new string[]
            {
                "Shoot Rain",
                "Snow Positive",
                "Snow Negative",
                "Backfire",
                "Backfire Die"
            };
            private CloudRay mCloudRay;
            /// <summary>
            /// Set only by OnAnimationEvent, which handles the snow hit. It is passed on to
            /// PanicAboutCloud, which uses it only for snow.
            /// </summary>
            private float mTargetTemp;
            private VisualEffect mCloudEffect;
            /// <summary>
            /// Set only for the SnowPositive outcome. In that case no PanicAboutCloud takes
            /// ownership of the effect, so Cleanup must stop and dispose it here.
            /// </summary>
            private bool mStopAndDisposeFX;
            private Sim.SwitchOutfitHelper mSwitchOutfitHelper;

            public Sim.SwitchOutfitHelper SwitchOutfitHelper
            {
                get
                {
                    return mSwitchOutfitHelper;
                }
                // Disposes the previous helper whenever a different value is assigned. Cleanup
                // assigns null to release whatever helper is still held.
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
                    return;
                }
            }

            /// <summary>
            /// Builds the variants of the sim-to-sim menu entry. Each instance fixes rain or snow,
            /// whether the inventory check is skipped, and whether the target was holding an
            /// umbrella when the menu was built.
            /// </summary>
            public class ShootCloudDefinition : SocialInteractionA.Definition
            {
                public bool IsRainCloud;
                private bool mIgnoreInventoryCheck;
                private bool mTargetHoldingUmbrella;

                /// <summary>
                /// The parameterless form leaves rain, inventory skipping and umbrella all false.
                /// Singleton is built this way and is never offered directly, because
                /// AddInteractions replaces it with parameterized copies.
                /// </summary>
                public ShootCloudDefinition()
                    : base("ShootCloud", new string[0], null, false)
                {
                }

                public ShootCloudDefinition(bool isRainCloud, bool ignoreInventoryCheck, bool targetHoldingUmbrella)
                    : base("ShootCloud", new string[0], null, false)
                {
                    IsRainCloud = isRainCloud;
                    mIgnoreInventoryCheck = ignoreInventoryCheck;
                    mTargetHoldingUmbrella = targetHoldingUmbrella;
                }

                protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
                {
                    Sims3.Gameplay.Socializing.SocialInteractionA instance = new ShootCloud();
                    instance.Init(ref parameters);
                    return instance;
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // The check is skipped for the definition that RunFromInventory creates, since
                    // that path already started from the ray in the actor's inventory.
                    // ShootCloud.Run still fails if no ray is found.
                    if (!mIgnoreInventoryCheck)
                    {
                        CloudRay cloudRay = a.Inventory.Find<CloudRay>(true);
                        if (cloudRay == null)
                        {
                            return false;
                        }
                    }
                    if (!CanShootSimSim(a, target))
                    {
                        return false;
                    }
                    // The umbrella check runs after CanShootSimSim, which already returns false
                    // for a target holding an umbrella. So the umbrella tooltip only appears
                    // through the stored mTargetHoldingUmbrella flag of the single umbrella
                    // variant.
                    if (mTargetHoldingUmbrella || 
                        target.Posture.Satisfies(CommodityKind.HoldingUmbrella, null))
                    {
                         greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback
                         (LocalizeString(a.IsFemale, "UmbrellaToolTip", new object[0]));
                         return false;
                    }
                    PrecipitationIntensity precipitationIntensity;
                    // Both flags stay false when the seasons system is off. Then neither weather
                    // check below can grey out the interaction.
                    bool flag = SeasonsManager.Enabled && SeasonsManager.IsRaining(out precipitationIntensity);
                    bool flag2 = SeasonsManager.Enabled && SeasonsManager.IsSnowing(out precipitationIntensity);
                    // A rain cloud is refused while it is already raining, and a snow cloud while
                    // it is already snowing. The other kind is still allowed in each case.
                    if (IsRainCloud)
                    {
                        if (flag)
                        {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback
                        (LocalizeString(a.IsFemale, "ShootRainGreyedOutTooltip", new object[0]));
                        return false;
                        }
                    }
                    if (!IsRainCloud)
                    {
                        if (flag2)
                        {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback
                        (LocalizeString(a.IsFemale, "ShootSnowGreyedOutTooltip", new object[0]));
                        return false;
                        }
                    }
                    return true;
                }

                public override string[] GetPath(bool isFemale)
                {
                    // The umbrella variant goes at the top level of the pie menu with no sub-path.
                    // The others sit under the ShootCloud submenu.
                    if (mTargetHoldingUmbrella)
                    {
                    return new string[0];
                    }
                    return new string[]
                    {
                    LocalizeString(isFemale, "ShootCloud", new object[0])
                    };
                }

                protected override string GetInteractionName(Sim s, Sim target, InteractionObjectPair interaction)
                {
                    if (mTargetHoldingUmbrella)
                    {
                        return LocalizeString(s.IsFemale, "ShootCloud", new object[0]);
                    }
                    if (!IsRainCloud)
                    {
                        return LocalizeString(s.IsFemale, "ShootSnow", new object[0]);
                    }
                    return LocalizeString(s.IsFemale, "ShootRain", new object[0]);
                }

                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
                {
                    // A target holding an umbrella gets one entry named ShootCloud, which Test
                    // always greys out with the umbrella tooltip. Otherwise the menu offers a rain
                    // entry and a snow entry.
                    if (target.Posture.Satisfies(CommodityKind.HoldingUmbrella, null))
                    {
                        results.Add(new InteractionObjectPair(new ShootCloudDefinition(true, false, true), iop.Target));
                        return;
                    }
                    results.Add(new InteractionObjectPair(new ShootCloudDefinition(true, false, false), iop.Target));
                    results.Add(new InteractionObjectPair(new ShootCloudDefinition(false, false, false), iop.Target));
                }
            }

            /// <summary>
            /// Shared by the social's Test and by the object interaction's menu and picker, so all
            /// of them agree on which sims can be targets. It rejects the actor itself, children
            /// and younger, ghosts, sims holding an umbrella, sims swimming in a pool, and sims in
            /// a service that blocks socializing.
            /// </summary>
            public static bool CanShootSimSim(Sim actor, Sim target)
            {
                if (actor == target || target.SimDescription.ChildOrBelow || target.SimDescription.IsGhost)
                {
                    return false;
                }
                if (target.Posture.Satisfies(CommodityKind.HoldingUmbrella, null))
                {
                    return false;
                }
                if (target.Posture is SwimmingInPool)
                {
                    return false;
                }
                if (SocialComponent.IsInServicePreventingSocialization(target))
                {
                    return false;
                }
                return true;
            }

            protected override bool Run()
            {
                // The ray is searched for again at run time rather than taken from the definition,
                // so this social works whichever menu pushed it.
                mCloudRay = Actor.Inventory.Find<CloudRay>(true);
                if (mCloudRay == null)
                {
                    return false;
                }
                    mCloudRay.AddToUseList(Actor);
                if (!SafeToSync())
                {
                    return false;
                }
                // Creates the social jig for the two sims out of the world, before
                // BeginSocialInteraction uses it. The target's side runs as a SocialInteractionB
                // named by the GetShotWithCloud string.
                SocialJig = (GlobalFunctions.CreateObjectOutOfWorld("cloudRay_jig", ProductVersion.EP8) as SocialJig);
                if (!BeginSocialInteraction(new SocialInteractionB.Definition(null,
                Localization.LocalizeString(Target.IsFemale, "Gameplay/Excel/Socializing/Action:GetShotWithCloud", new object[0]), false), true, 1f, false))
                {
                    return false;
                }
                // Drops cane, umbrella, backpack and jetpack postures before StandardEntry and the
                // animation, so the actor starts from a plain standing posture.
                Actor.PopCanePostureIfNecessary();
                Umbrella.PopUmbrellaPostureIfNecessary(Actor, false);
                Actor.PopBackpackPostureIfNecessary();
                Actor.PopJetpackPostureIfNecessary();
                StandardEntry(false);
                Actor.LookAtManager.DisableLookAts();
                Target.LookAtManager.DisableLookAts();
                StartSocial("ShootCloud");
                // The state machine and its x, y and CloudRay actors must be set before
                // PickOutcome, which binds the cloud effect to this state machine and registers
                // the snow event handler on it.
                EnterStateMachine("CloudRay", "Enter", "x");
                SetActor("y", Target);
                SetActor("CloudRay", mCloudRay);
                mCloudRay.SetGeometryState("Prop");
                BeginCommodityUpdates();
                // PickOutcome also records the use, can clear the backfire count, and can singe
                // the actor, so it must be called exactly once for each shot.
                CloudRay.ShootCloud.Outcome outcome = PickOutcome();
                int num = (int)outcome;
                string text = kOutcomeJazzNames[num];
                AnimateSim(text);
                EndCommodityUpdates(true);
                float num2 = kLTRGainLoss[num];
                AnimateSim("Exit");
                PushPanicOrDeathIfNeeded(outcome);
                // The current long-term relationship is read before and after the liking change.
                // This lets the social feedback for both sims show a move from one relationship
                // type to another. The positive flag is true when the liking change is zero or
                // more.
                Relationship relationship = Actor.GetRelationship(Target, true);
                LongTermRelationshipTypes currentLTR = relationship.CurrentLTR;
                relationship.LTR.UpdateLiking(num2);
                LongTermRelationshipTypes currentLTR2 = relationship.CurrentLTR;
                SocialComponent.SetSocialFeedback(CommodityTypes.Undefined, Actor, num2 >= 0f, 0, currentLTR, currentLTR2);
                SocialComponent.SetSocialFeedback(CommodityTypes.Undefined, Target, num2 >= 0f, 0, currentLTR, currentLTR2);
                float num3 = kActorFunGainLoss[num];
                if (Actor.SimDescription.IsFrankenstein && outcome == CloudRay.ShootCloud.Outcome.Backfire)
                {
                    num3 = -num3;
                }
                Actor.Motives.ChangeValue(CommodityKind.Fun, num3);
                Target.Motives.ChangeValue(CommodityKind.Fun, kTargetFunGainLoss[num]);
                // Finishing runs in order: the social first, then the events in both directions,
                // then the linked target interaction, then waiting for sync, before StandardExit.
                FinishSocial("ShootCloud", false);
                EventTracker.SendEvent(EventTypeId.kShootCloudAt, Actor, Target);
                EventTracker.SendEvent(EventTypeId.kHitWithCloudBy, Target, Actor);
                FinishLinkedInteraction();
                WaitForSyncComplete();
                StandardExit(false);
                return true;
            }

            /// <summary>
            /// Each piece is guarded because a failed Run can reach Cleanup before StandardEntry,
            /// or before the ray was found. Cleanup always returns the ray to the "Ground" state,
            /// unparented.
            /// </summary>
            public override void Cleanup()
            {
                if (StandardEntryCalled)
                {
                    if (!Actor.HasBeenDestroyed)
                    {
                        Actor.LookAtManager.EnableLookAts();
                    }
                    if (!Target.HasBeenDestroyed)
                    {
                        Target.LookAtManager.EnableLookAts();
                    }
                }
                if (mCloudRay != null)
                {
                    if (mCloudRay.IsActorUsingMe(Actor))
                    {
                        mCloudRay.RemoveFromUseList(Actor);
                    }
                    mCloudRay.UnParent();
                    mCloudRay.SetGeometryState("Ground");
                }
                SwitchOutfitHelper = null;
                // For Rain and SnowNegative the effect has been handed to PanicAboutCloud, which
                // disposes it in its own Cleanup. So this instance only disposes it when
                // mStopAndDisposeFX marks the SnowPositive case.
                if (mStopAndDisposeFX && mCloudEffect != null)
                {
                    mCloudEffect.Stop();
                    mCloudEffect.Dispose();
                    mCloudEffect = null;
                }
                base.Cleanup();
            }

            /// <summary>
            /// Registered only for snow, as a one-shot handler for script event 102. It lowers the
            /// target's temperature by kTempDropForSnow, clamps the result, and keeps the value in
            /// mTargetTemp for PanicAboutCloud.
            /// </summary>
            public void OnAnimationEvent(StateMachineClient sender, IEvent evt)
            {
                mTargetTemp = MathUtils.Clamp(Target.Motives.GetValue(CommodityKind.Temperature) 
                + kTempDropForSnow, kSnowTempDropCap, 100f);
                Target.Motives.SetValue(CommodityKind.Temperature, mTargetTemp);
            }

            /// <summary>
            /// Records the use, then checks for a backfire before the weather kind. A backfire
            /// outcome therefore never creates a cloud effect, whether the chosen definition was
            /// rain or snow.
            /// </summary>
            private CloudRay.ShootCloud.Outcome PickOutcome()
            {
                mCloudRay.AddTimeStamp();
                // Ghost actors never backfire, and their uses still add stamps. A living actor who
                // is already in the Singed outfit at the moment of a backfire dies instead of
                // being singed again.
                if (!Actor.SimDescription.IsGhost && mCloudRay.mUsageTimeStamps.Count >= kNumUsesForBackFire)
                {
                    mCloudRay.ClearTimeStamps();
                    if (Actor.CurrentOutfitCategory == OutfitCategories.Singed)
                    {
                        return CloudRay.ShootCloud.Outcome.BackfireDie;
                    }
                    // Robots are not singed. Instead PushPanicOrDeathIfNeeded gives them the
                    // Energized buff for a Backfire.
                    if (!Actor.SimDescription.IsRobot)
                    {
                        BuffSinged.SingeViaInteraction(this, Origin.FromCloudRayBackfire, mCloudRay);
                    }
                    return CloudRay.ShootCloud.Outcome.Backfire;
                }
                // The InteractionDefinition is expected to be a ShootCloudDefinition here, since
                // only that definition creates this class.
                CloudRay.ShootCloud.ShootCloudDefinition shootCloudDefinition = 
                InteractionDefinition as CloudRay.ShootCloud.ShootCloudDefinition;
                if (shootCloudDefinition.IsRainCloud)
                {
                    mCloudEffect = VisualEffect.Create(kRainFXName);
                    mCloudEffect.ParentTo(Target, Sim.FXJoints.Pelvis);
                    mCurrentStateMachine.SetEffectActor("cloudRayFx", mCloudEffect);
                    return CloudRay.ShootCloud.Outcome.Rain;
                }
                mCloudEffect = VisualEffect.Create(kSnowFXName);
                mCloudEffect.ParentTo(Target, Sim.FXJoints.Pelvis);
                mCurrentStateMachine.SetEffectActor("cloudRayFx", mCloudEffect);
                AddOneShotScriptEventHandler(102u, OnAnimationEvent);
                // The target enjoys the snow if it has the LovesTheCold trait or its temperature
                // is above kTempReactPositiveToSnow. This is read before the animation's event 102
                // lowers it.
                if (Target.TraitManager.HasElement(TraitNames.LovesTheCold) || 
                    Target.Motives.GetValue(CommodityKind.Temperature) > kTempReactPositiveToSnow)
                {
                    return CloudRay.ShootCloud.Outcome.SnowPositive;
                }
                return CloudRay.ShootCloud.Outcome.SnowNegative;
            }

            /// <summary>
            /// Called after the outcome animation has finished. Only Rain and SnowNegative push a
            /// panic. SnowPositive marks the effect for disposal here, Backfire only affects
            /// robots, and BackfireDie electrocutes the actor.
            /// </summary>
            private void PushPanicOrDeathIfNeeded(CloudRay.ShootCloud.Outcome outcome)
            {
                CloudRay.PanicAboutCloud panicAboutCloud = null;
                Outcome outcome2 = outcome;
                switch (outcome2)
                {
                    case CloudRay.ShootCloud.Outcome.Rain:
                    case CloudRay.ShootCloud.Outcome.SnowNegative:
                    {
                        // The panic is a solo interaction, so the target is both its actor and its
                        // target. It runs at high priority and receives the cloud effect, so it
                        // owns stopping and disposing that effect.
                        panicAboutCloud = (CloudRay.PanicAboutCloud.Singleton.CreateInstance(Target, 
                        Target, new InteractionPriority(InteractionPriorityLevel.High), false, false) as CloudRay.PanicAboutCloud);
                        panicAboutCloud.IsRainCloud = (outcome == CloudRay.ShootCloud.Outcome.Rain);
                        panicAboutCloud.TargetTemp = mTargetTemp;
                        panicAboutCloud.CloudEffect = mCloudEffect;
                        break;
                    }
                    case CloudRay.ShootCloud.Outcome.SnowPositive:
                    {
                        mStopAndDisposeFX = true;
                        break;
                    }
                    case CloudRay.ShootCloud.Outcome.Backfire:
                    {
                        if (Actor.SimDescription.IsRobot)
                        {
                           Actor.BuffManager.AddElement(BuffNames.Energized, Origin.FromElectricity);
                        }
                        break;
                    }
                    case CloudRay.ShootCloud.Outcome.BackfireDie:
                    {
                        Actor.Kill(SimDescription.DeathType.Electrocution, Actor, false);
                        break;
                    }
                }
                if (panicAboutCloud != null)
                {
                    // Pushed as a continuation of this interaction onto the target's queue.
                    Target.InteractionQueue.TryPushAsContinuation(this, panicAboutCloud);
                }
            }
        }

        /// <summary>
        /// The object interaction behind the menu on the ray itself. The player picks a sim from a
        /// picker, and the interaction turns that choice into a ShootCloud social pushed on the
        /// actor.
        /// </summary>
        public class ShootCloudObjectInteraction : Interaction<Sim, CloudRay>, IRouteFromInventoryOrSelfWithoutCarrying
        {
            public static readonly InteractionDefinition Singleton = new ShootCloudObjectInteraction.Definition();

            public class Definition : InteractionDefinition<Sim, CloudRay, ShootCloudObjectInteraction>
            {
                /// <summary>
                /// Carried into the ShootCloudDefinition that RunFromInventory builds, so the kind
                /// of cloud picked in this menu decides the kind the social fires.
                /// </summary>
                public bool IsRainCloud;
                private bool mShowNoSimsToolTip;

                public Definition()
                {
                }

                public Definition(bool isRainCloud, bool showToolTip)
                {
                    IsRainCloud = isRainCloud;
                    mShowNoSimsToolTip = showToolTip;
                }

                public override string[] GetPath(bool isFemale)
                {
                    if (mShowNoSimsToolTip)
                    {
                        return new string[0];
                    }
                    return new string[] { LocalizeString(isFemale,  "ShootCloud", new object[0]) };
                }

                protected override string GetInteractionName(Sim actor, CloudRay target, InteractionObjectPair iop)
                {
                    if (mShowNoSimsToolTip)
                    {
                        return LocalizeString(actor.IsFemale,  "ShootCloud", new object[0]);
                    }
                    if (!IsRainCloud)
                    {
                        return LocalizeString(actor.IsFemale,  "ShootSnow", new object[0]);
                    }
                    return LocalizeString(actor.IsFemale,  "ShootRain", new object[0]);
                }

                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, CloudRay target, List<InteractionObjectPair> results)
                {
                    // With no valid target on the lot, one entry is shown, which Test always greys
                    // out with the NoSimsToShoot tooltip. Otherwise a rain entry and a snow entry
                    // are shown.
                    if (!DoesSimExistToShootAt(actor))
                    {
                        results.Add(new InteractionObjectPair(new Definition(true, true), iop.Target));
                        return;
                    }
                    results.Add(new InteractionObjectPair(new Definition(true, false), iop.Target));
                    results.Add(new InteractionObjectPair(new Definition(false, false), iop.Target));
                }

                protected override bool Test(Sim a, CloudRay target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (mShowNoSimsToolTip || !DoesSimExistToShootAt(a))
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback
                        (LocalizeString(a.IsFemale, "NoSimsToShoot", new object[0]));
                        return false;
                    }
                    // The same weather rule as the social's Test: rain is blocked while raining
                    // and snow while snowing, and only when seasons are enabled.
                    PrecipitationIntensity precipitationIntensity;
                    bool flag = SeasonsManager.Enabled && SeasonsManager.IsRaining(out precipitationIntensity);
                    bool flag2 = SeasonsManager.Enabled && SeasonsManager.IsSnowing(out precipitationIntensity);
                    if (IsRainCloud)
                    {
                        if (flag)
                        {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback
                        (LocalizeString(a.IsFemale, "ShootRainGreyedOutTooltip", new object[0]));
                         return false;
                        }
                    }
                    if (!IsRainCloud)
                    {
                        if (flag2)
                        {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback
                        (LocalizeString(a.IsFemale, "ShootSnowGreyedOutTooltip", new object[0]));
                        return false;
                        }
                    }
                    return true;
                }

                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, 
                out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
                {
                    // Exactly one sim can be picked. The list is rebuilt from the actor's current
                    // lot each time the picker opens.
                    NumSelectableRows = 1;
                    List<Sim> simsCanShootAt = GetSimsCanShootAt(parameters.Actor as Sim);
                    PopulateSimPicker(ref parameters, out listObjs, out headers, simsCanShootAt, false);
                }

                /// <summary>
                /// Stops at the first sim on the actor's lot that passes CanShootSimSim. An empty
                /// lot, or one where only the actor is present, gives false.
                /// </summary>
                private static bool DoesSimExistToShootAt(Sim shooter)
                {
                    bool result;
                    foreach (Sim current in shooter.LotCurrent.GetSims())
                    {
                        if (ShootCloud.CanShootSimSim(shooter, current))
                        {
                            result = true;
                            return result;
                        }
                    }
                    result = false;
                    return result;
                }

                private static List<Sim> GetSimsCanShootAt(Sim shooter)
                {
                    List<Sim> list = new List<Sim>();
                    foreach (Sim current in shooter.LotCurrent.GetSims())
                    {
                        if (ShootCloud.CanShootSimSim(shooter, current))
                        {
                            list.Add(current);
                        }
                    }
                    return list;
                }
            }

            /// <summary>
            /// Used when the ray is in the world. It first pushes PutInInventory on the ray, and
            /// OnCompleted then runs the inventory path, so the social always starts with the ray
            /// in the actor's inventory.
            /// </summary>
            protected override bool Run()
            {
                InteractionInstance interactionInstance = PutInInventory.Singleton.CreateInstanceWithCallbacks(Target,
                Actor, GetPriority(), Autonomous, true, null, OnCompleted, null);
                return Actor.InteractionQueue.TryPushAsContinuation(this, interactionInstance);
            }

            /// <summary>
            /// Uses the sim chosen in the picker as the social's target, and the actor who owns the
            /// ray as its actor. It sets ignoreInventoryCheck, so the new social's Test does not
            /// search the inventory. Returns false if nothing was picked.
            /// </summary>
            protected override bool RunFromInventory()
            {
                Sim sim = GetSelectedObject() as Sim;
                if (sim != null)
                {
                    CloudRay.ShootCloudObjectInteraction.Definition definition = 
                    InteractionDefinition as CloudRay.ShootCloudObjectInteraction.Definition;
                    ShootCloud.ShootCloudDefinition definition2 = new CloudRay.ShootCloud.ShootCloudDefinition
                    (definition.IsRainCloud, true, false);
                    InteractionInstance interactionInstance = definition2.CreateInstance(sim, Actor,
                    Actor.InheritedPriority(), false, true);
                    return Actor.InteractionQueue.TryPushAsContinuation(this, interactionInstance);
                }
                return false;
            }

            /// <summary>
            /// The completion callback given to PutInInventory in Run. The float argument is not
            /// used.
            /// </summary>
            public void OnCompleted(Sim s, float x)
            {
                RunFromInventory();
            }
        }
        /// <summary>
        /// A solo interaction on the sim who was hit. It runs the sim around a roaming path with
        /// the OnFire walk style. For snow it pins the temperature at TargetTemp, and for rain it
        /// leaves puddles and then adds the Soaked buff.
        /// </summary>
        public class PanicAboutCloud : Sims3.Gameplay.Interactions.Interaction<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Actors.Sim>, Sims3.Gameplay.Interfaces.IInteractionPreventsRoutingWithUmbrellaSometimes
        {
            /// <summary>
            /// Its Test always passes, so whether it is pushed depends only on ShootCloud's
            /// outcome.
            /// </summary>
            private sealed class Definition : SoloSimInteractionDefinition<PanicAboutCloud>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                public Definition()
                {
                }
            }

            public static readonly ISoloInteractionDefinition Singleton = new PanicAboutCloud.Definition();
            /// <summary>
            /// These three fields are set by ShootCloud.PushPanicOrDeathIfNeeded right after the
            /// instance is created and before it is queued.
            /// </summary>
            public bool IsRainCloud;
            public float TargetTemp;
            public VisualEffect CloudEffect;

            public override string GetInteractionName()
            {
                if (!IsRainCloud)
                {
                    return CloudRay.LocalizeString(Actor.IsFemale, "PanicAboutSnowCloud", new object[0]);
                }
                return CloudRay.LocalizeString(Actor.IsFemale, "PanicAboutRainCloud", new object[0]);
            }

            protected override bool Run()
            {
                StandardEntry();
                if (!IsRainCloud)
                {
                    // For snow, the temperature is set before running, and the route callback sets
                    // it again over and over. This holds it at the value from the hit while the
                    // panic lasts.
                    Actor.Motives.SetValue(CommodityKind.Temperature, TargetTemp);
                }
                BeginCommodityUpdates();
                DoRunAround();
                EndCommodityUpdates(true);
                if (IsRainCloud)
                {
                    // Soaked is added only after the run-around ends, and for rain only.
                    Actor.BuffManager.AddElement(BuffNames.Soaked, Origin.FromRain);
                }
                StandardExit();
                return true;
            }

            public override void Cleanup()
            {
                // Disposes the cloud effect handed over by ShootCloud, so the effect above the
                // target's head stays until this interaction ends.
                if (CloudEffect != null)
                {
                    CloudEffect.Stop();
                    CloudEffect.Dispose();
                    CloudEffect = null;
                }
                base.Cleanup();
            }

            /// <summary>
            /// The finally block always removes the walk-style request and the travelling callback,
            /// even if planning or routing throws. If the path fails to plan, the sim does not
            /// move, and the rest of Run still goes on.
            /// </summary>
            private void DoRunAround()
            {
                try
                {
                    RequestWalkStyle(Sim.WalkStyle.OnFire);
                    // Adds the callback at a 0.5 interval on the sim's routing component. The same
                    // method is removed in the finally block, so the callback only lasts for this
                    // run-around.
                    Actor.RoutingComponent.AddTravellingEventCallback
                    (new RoutingComponent.RouteTravelingEventCallback(PanicRouteCallback), 0.5f);
                    Route route = Actor.CreateRoamingPath(kPanicPathLengthTuning, null, 0uL, 0uL,
                    Actor.PositionOnFloor, Vector3.Invalid, Actor.ForwardVector, Vector3.Invalid);
                    if (route.PlanResult.Succeeded())
                    {
                        Actor.DoRoute(route);
                    }
                }
                finally
                {
                    UnrequestWalkStyle(Sim.WalkStyle.OnFire);
                    Actor.RoutingComponent.RemoveTravellingEventCallback
                    (new RoutingComponent.RouteTravelingEventCallback(PanicRouteCallback));
                }
            }

            /// <summary>
            /// Called again and again while the sim travels. Each call for rain adds a puddle at
            /// the sim's current position. Each call for snow sets the temperature back to
            /// TargetTemp.
            /// </summary>
            private void PanicRouteCallback(RouteEvent re, Sim.WalkStyle walkStyle)
            {
                if (IsRainCloud)
                {
                    PuddleManager.AddPuddle(Actor.Position);
                    return;
                }
                Actor.Motives.SetValue(CommodityKind.Temperature, TargetTemp);
            }

            /// <summary>
            /// Answers false to the umbrella query from
            /// IInteractionPreventsRoutingWithUmbrellaSometimes, whether the cloud is rain or snow.
            /// </summary>
            public bool CanStartUsingUmbrella()
            {
                return false;
            }
        }
    }
}
