/*
 * Implements an emotion-charged crystal plant. A Sim's Charge interaction adds Emotional Power
 * Units (EPUs) of one emotion. ModifyEPUs clamps the level, sets or clears the type, restarts the
 * decay alarm and sets the charge cooldown, then refreshes the plant material and the charge of
 * flowers in its containment slots. A timed alarm removes EPUs until the plant falls back to
 * Neutral, and Neutralize clears it at once. Flowers harvested while the level is high enough
 * inherit the charge, and a plant grown from a charged flower starts fully charged.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.ThoughtBalloons;
#endregion

namespace Sims3.Gameplay.Objects.Gardening
{
    /// <summary>
    /// Harvest plant whose flowers can carry an emotion charge; the EPU level and charge type are
    /// changed only inside ModifyEPUs and NeutralizeEPUs.
    /// </summary>
    public class CrystalPlant : HarvestPlant
    {
        /// <summary>
        /// Current charge in EPUs, kept between 0 and kEPUFullCharge by ModifyEPUs, where a level
        /// of 0 always comes with the Neutral type.
        /// </summary>
        private float mCurrentEPULevel;
        /// <summary>
        /// Time before which the plant cannot be charged again; CooldownTime reports the hours
        /// until it, and a positive value means the Sim must still wait.
        /// </summary>
        private DateAndTime mChargeCooldownTime;
        
        #region Tunables
        [Tunable]
        [TunableComment("Range: Float.  Description: Emotional Power Units needed to be at a full charge.")]
        public static float kEPUFullCharge = 5f;

        [Tunable]
        [TunableComment("Range: Float.  Description: Emotional Power Units needed in order to charge flowers.")]
        public static float kEPUFlowerCharge = 4f;

        [Tunable]
        [TunableComment("Range: Float.  Description: Hours of cooldown needed before plant can be charged again.")]
        public static float kChargeCooldown = 2f;

        [Tunable]
        [TunableComment("Range: Float.  Description: Hours before the Crystal Plant starts to lose its charge.")]
        public static float kLostChargeTime = 4f;


        /// <summary>
        /// Added to the level each time the decay alarm fires. With the defaults a full plant loses
        /// 1 EPU every 4 hours and reaches Neutral after five firings, 20 hours later.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Negative Float.  Description: EPUs lost when Lost Charge Callback executes.")]
        public static float kLostChargeEPU = -1f;
        #endregion

        /// <summary>
        /// The integer values index the Charge arrays (states, icons, VFX names, EPU amounts),
        /// which hold four entries in this order. Neutral must therefore stay last, and a new type
        /// needs an entry in each array.
        /// </summary>
        public enum ChargeTypes
        {
            Kindness,
            Laughter,
            Love,
            Rage,
            Neutral
        }
        /// <summary>
        /// Type of the stored charge; once it is not Neutral, ModifyEPUs ignores changes of any
        /// other type until the level drops to zero.
        /// </summary>
        private ChargeTypes mCurrentChargeType = ChargeTypes.Neutral;
       
        /// <summary>
        /// Handle of the pending decay alarm, or kInvalidHandle when none is scheduled.
        /// </summary>
        private AlarmHandle mReduceChargeAlarmHandle;
        /// <summary>
        /// Resolves to Gameplay/Objects/Gardening/CrystalPlant: Substring(6) drops the leading
        /// "Sims3." and the dots become slashes. It must be declared before kChargePieMenuPath,
        /// because static initializers run in textual order and that path already calls
        /// LocalizeString.
        /// </summary>
        private static string sLocalizationKey = "Sims3.Gameplay.Objects.Gardening".Substring(6).Replace('.', '/')+"/CrystalPlant";
        
        /// <summary>
        /// Shared pie menu path, so Neutralize and every Charge entry appear under one ChargeWith
        /// submenu.
        /// </summary>
        static string[] kChargePieMenuPath = new string[] { LocalizeString("ChargeWith") + Localization.Ellipsis };
        public static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }
        public static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }
        #region Interactions
        /// <summary>
        /// Immediate menu action that empties the plant's charge, with no routing or animation.
        /// </summary>
        public sealed class Neutralize : ImmediateInteraction<Sim, CrystalPlant>
        {
            [DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<Sim, CrystalPlant, Neutralize>
            {
                protected override bool Test(Sim actor, CrystalPlant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Dead or wilted plants offer no Neutralize entry; otherwise it only shows
                    // when there is a charge to clear.
                    if (!target.Alive || target.GetHealth() == PlantHealth.Wilted) {
                        return false;
                    }
                    return (target.mCurrentChargeType != ChargeTypes.Neutral);
                }

                protected override string GetInteractionName(Sim actor, CrystalPlant target, InteractionObjectPair interaction)
                {
                    return LocalizeString("Neutralize");
                }

                public override string[] GetPath(bool isFemale)
                {
                    return CrystalPlant.kChargePieMenuPath;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                Target.NeutralizeEPUs();
                return true;
            }
        }
        /// <summary>
        /// Routes a Sim to the plant and loops an emotion animation with thought balloons for
        /// kLoopDuration minutes. The emotion's EPUs are added only if the loop ends normally.
        /// </summary>
        public sealed class Charge : Plant.ChainableGardeningInteraction<CrystalPlant>
        {
            [Tunable]
            [TunableComment("Range: Float.  Description: Minutes the Sim should spend in the looping portion of this interaction.")]
            public static float kLoopDuration = 10f;

            [Tunable]
            [TunableComment("Range: Float.  Description: Minutes balloon icons for the plant remain visible.")]
            private static float kTimeIntervalBetweenLoops = 2f;

            [Tunable]
            [TunableComment("Range: Floats.  Description: Emotional Power Units applied from this charge [Kindess, Laughter, Love, Rage].")]
            public static float[] kEPUPerCharge = new float[]{1f, 1f, 1f, 1f};

            [Tunable]
            [TunableComment("Input: Strings.  Description: Names of balloon icons that will appear during Kindness charge.")]
            static string[] kKindIcons = new string[]{"balloon_bff", "balloon_moodlet_newFriend"};
            
            [Tunable]
            [TunableComment("Input: Strings.  Description: Names of balloon icons that will appear during Kindness charge.")]
            static string[] kLaughIcons = new string[]{"balloon_clown", "balloon_moodlet_sawGreatPlay"};

            [Tunable]
            [TunableComment("Input: Strings.  Description: Names of balloon icons that will appear during Kindness charge.")]
            static string[] kLoveIcons = new string[]{"balloon_heart", "balloon_moodlet_great_kisser"};

            [Tunable]
            [TunableComment("Input: Strings.  Description: Names of balloon icons that will appear during Kindness charge.")]
            static string[] kRageIcons = new string[]{"balloon_moodlet_offended", "balloon_boxinggloves"};

            static string[] kChargeStates = new string[]{"ChargeKind","ChargeLaugh","ChargeLove","ChargeRage"};
            static Slot[] kRoutingSlots = new Slot[]{Slot.ContainmentSlot_0,Slot.ContainmentSlot_1,Slot.ContainmentSlot_2,Slot.ContainmentSlot_3};
            static string[][] kThoughtIcons = new string[][]{kKindIcons,kLaughIcons,kLoveIcons,kRageIcons};

            /// <summary>
            /// Fractions of a full charge at which the glow effect moves to states 0, 1 and 2. With
            /// kEPUFullCharge at 5, 1 EPU gives 0.2 and state 0, 3 EPU give 0.6 and state 1, and 5
            /// EPU give 1 and state 2. Below 0.75 EPU no effect is shown.
            /// </summary>
            static float[] kChargeStateValues = new float[]{0.15f, 0.45f, 1f};
            static string[] kVFXNames = new string[]{"ep11PlantCrystalGreen_main", "ep11PlantCrystalBlue_main", "ep11PlantCrystalPink_main", "ep11PlantCrystalRed_main"};
            static Slot kVFXSlot = Slots.Hash("_FX_talk");
            
            private sealed class Definition : InteractionDefinition<Sim, CrystalPlant, Charge>
            {
                /// <summary>
                /// Set for AutoSetSingleton, where Run takes the emotion from the plant's current
                /// charge instead of mType.
                /// </summary>
                public bool mSetByPlant;
                public ChargeTypes mType = ChargeTypes.Neutral;

                public Definition()
                {
                }

                public Definition(bool setByPlant)
                {
                    mSetByPlant = setByPlant;
                }

                public Definition(ChargeTypes type)
                {
                    mType = type;
                }

                /// <summary>
                /// Checks run in order. Dead, wilted and seed-stage plants are hidden; an active
                /// cooldown or a full charge then greys the entry out with a reason. The cooldown
                /// is shown in whole minutes, so 1.5 hours left reads as 90.
                /// </summary>
                protected override bool Test(Sim actor, CrystalPlant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    float coolDownTime = target.CooldownTime();

                    if (!target.Alive || target.GetHealth() == PlantHealth.Wilted) {
                        return false;
                    }
                    if (target.GrowthState == PlantGrowthState.Seed) {
                        return false;
                    }
                    if (coolDownTime > 0)
                    {
                        String message = LocalizeString(actor.IsFemale, "NeedCoolDown", (int)(coolDownTime * 60));
                        greyedOutTooltipCallback = CreateTooltipCallback(message);
                        return false;
                    }
                    if (target.FullyCharged())
                    {
                        String message = LocalizeString(actor.IsFemale, "AtFullCharge");
                        greyedOutTooltipCallback = CreateTooltipCallback(message);
                        return false;
                    }
                    return true;
                }

                /// <summary>
                /// A charged plant accepts only its own emotion, so a single entry of that type is
                /// offered. A Neutral plant lists one entry for each of the four emotions and skips
                /// Neutral.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, CrystalPlant target, List<InteractionObjectPair> results)
                {
                    Definition interaction;
                    if (target.mCurrentChargeType != ChargeTypes.Neutral) {
                        interaction = new Definition(target.mCurrentChargeType);
                        results.Add(new InteractionObjectPair(interaction, target));
                        return;
                    }
                    foreach (ChargeTypes chargeType in Enum.GetValues(typeof(ChargeTypes)))
                    {
                        if (chargeType != ChargeTypes.Neutral) {
                            interaction = new Definition(chargeType);
                            results.Add(new InteractionObjectPair(interaction, target));
                        }
                    }
                }

                public override string[] GetPath(bool isFemale)
                {
                    return CrystalPlant.kChargePieMenuPath;
                }

                protected override string GetInteractionName(Sim actor, CrystalPlant target, InteractionObjectPair iop)
                {
                    return LocalizeString("Charge" + mType.ToString());
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();
            public static readonly InteractionDefinition AutoSetSingleton = new Definition(true);

            ChargeTypes mActiveCharge = ChargeTypes.Neutral;
            ThoughtBalloonManager mThoughtBalloonManager;
            int mNextIcon = -1; 
            VisualEffect mVFX;

            public override string GetInteractionName()
            {
                Definition def = InteractionDefinition as Definition;
                string type = Localization.LocalizeString("Gameplay/Objects/Gardening/CrystalPlant:Charge" + def.mType.ToString());
                return Localization.LocalizeString("Gameplay/Objects/Gardening/CrystalPlant:ChargeWithEmotion", new object[] {type});
            }

            protected override bool Run()
            {
                if (!Target.RouteSimToMeAndCheckInUse(Actor)) {
                    return false;
                }

                Definition def = InteractionDefinition as Definition;
                // Autonomous Sims keep an existing charge type, or pick one at random when the
                // plant is Neutral.
                if (Autonomous)
                {
                    if (Target.mCurrentChargeType != ChargeTypes.Neutral) {
                        def.mType = Target.mCurrentChargeType;
                    }
                    else {
                        def.mType = (ChargeTypes)(RandomUtil.GetInt(3));
                    }
                }
                // A Neutral result means there is nothing to charge, for example AutoSetSingleton
                // on an uncharged plant, so the interaction stops before entering the state
                // machine.
                mActiveCharge = (def.mSetByPlant)?Target.mCurrentChargeType:def.mType;
                
                if (mActiveCharge == ChargeTypes.Neutral) {
                    return false;
                }

                StandardEntry();
                BeginCommodityUpdates();
                int chargeIndex = ((int)mActiveCharge);
                EnterStateMachine("crystalplant", "Enter", "x", "crystalPlant");

                mThoughtBalloonManager = new ThoughtBalloonManager(Target);
                
                // Picks the starting icon from this emotion's list; MyLoop advances it after each
                // balloon.
                mNextIcon = RandomUtil.GetInt(kThoughtIcons[chargeIndex].Length - 1);

                int vfxState = -1;
                // The effect is created here only when the plant already holds at least the lowest
                // threshold; otherwise it may be created after charging, below.
                float gem = Target.mCurrentEPULevel/kEPUFullCharge;
                if (gem >= kChargeStateValues[0]) {
                    if(gem >= kChargeStateValues[2]) {
                        vfxState = 2;
                    }
                    else if(gem >= kChargeStateValues[1]) {
                        vfxState = 1;
                    }
                    else {
                        vfxState = 0;
                    }
                    mVFX = VisualEffect.Create(kVFXNames[chargeIndex]);
                    mVFX.SetUseBoneParenting(true);
                    mVFX.ParentTo(Target, kVFXSlot);
                    mVFX.Start();
                    mVFX.SetState(vfxState);
                }
                AnimateSimNoYield(kChargeStates[chargeIndex]);
                // DoLoop returns true only when MyLoop ends it with ExitReason.Finished; a
                // cancelled charge adds no EPUs and sends no event.
                bool finished = DoLoop(ExitReason.Default, MyLoop, null, kTimeIntervalBetweenLoops);

                if (finished) {
                    // ModifyEPUs ignores this amount if the plant has meanwhile taken a different
                    // charge type.
                    Target.ModifyEPUs(kEPUPerCharge[chargeIndex], mActiveCharge);
                    int newVFXState = -1;
                    gem = Target.mCurrentEPULevel/kEPUFullCharge;
                    if (gem >= kChargeStateValues[2]) {
                        newVFXState = 2;
                    }
                    else if (gem >= kChargeStateValues[1]) {
                        newVFXState = 1;
                    }
                    else if (gem >= kChargeStateValues[0]) {
                        newVFXState = 0;
                    }
                    // Only a threshold crossing changes the effect. Starting from 0 EPU, one
                    // charge of 1 gives 0.2, so the state goes from -1 to 0: the effect is created
                    // and set to 0. The Sim then waits one balloon interval so the change is seen
                    // before Exit.
                    if (vfxState != newVFXState)
                    {
                        if (mVFX==null) {
                            mVFX = VisualEffect.Create(kVFXNames[chargeIndex]);
                            mVFX.SetUseBoneParenting(true);
                            mVFX.ParentTo(Target, kVFXSlot);
                            mVFX.Start();

                        }
                        mVFX.SetState(newVFXState);
                        Simulator.Sleep((uint)SimClock.ConvertToTicks(kTimeIntervalBetweenLoops, TimeUnit.Minutes));
                    }
                }
                
                AnimateSim("Exit");

                EndCommodityUpdates(finished);
                StandardExit();
                // Records the time spent through SetEmotionalChargeTimeSpent so garden-tending
                // tracking counts it.
                Plant.UpdateTendGardenTimeSpent(this, SetEmotionalChargeTimeSpent);
                if(mThoughtBalloonManager != null) {
                    mThoughtBalloonManager.Dispose();
                    mThoughtBalloonManager = null;
                }
                
                if (finished) {
                    switch (mActiveCharge) {
                        case ChargeTypes.Kindness:
                            EventTracker.SendEvent(EventTypeId.kChargedPlantKindness, Actor);
                            break;
                        case ChargeTypes.Rage:
                            EventTracker.SendEvent(EventTypeId.kChargedPlantRage, Actor);
                            break;
                        case ChargeTypes.Laughter:
                            EventTracker.SendEvent(EventTypeId.kChargedPlantLaughter, Actor);
                            break;
                        case ChargeTypes.Love:
                            EventTracker.SendEvent(EventTypeId.kChargedPlantLove, Actor);
                            break;
                    }
                }

                return true;
            }

            /// <summary>
            /// Run never stops or disposes the glow effect, so it ends here. The balloon manager is
            /// also released here if Run did not already do so.
            /// </summary>
            public override void Cleanup()
            {
                if (mVFX != null) {
                    mVFX.Stop();
                    mVFX.Dispose();
                }
                if (mThoughtBalloonManager != null) {
                    mThoughtBalloonManager.Dispose();
                    mThoughtBalloonManager = null;
                }
                base.Cleanup();
            }

            /// <summary>
            /// Called each loop interval. Once the loop has lived longer than kLoopDuration, it
            /// finishes the interaction; otherwise it shows the current icon as a speech balloon
            /// lasting one interval.
            /// </summary>
            void MyLoop(StateMachineClient smc, LoopData data)
            {
                if (data.mLifeTime > kLoopDuration) {
                    Actor.AddExitReason(ExitReason.Finished);
                    return;
                }

                if (mThoughtBalloonManager != null) {
                    mThoughtBalloonManager.Update(data.mDeltaTime);
                    int activeChargeIndex = (int)mActiveCharge;
                    ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData(kThoughtIcons[activeChargeIndex][mNextIcon]);
                    balloonData.mDuration = kTimeIntervalBetweenLoops;
                    balloonData.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
                    balloonData.mCoolDown = ThoughtBalloonCooldown.None;
                    mThoughtBalloonManager.ShowBalloon(balloonData);
                
                    // Steps forward by a random amount and wraps around the icon list; with two
                    // icons the step is GetInt(1, 1), so the index alternates between 0 and 1.
                    mNextIcon = (mNextIcon + RandomUtil.GetInt(1, kThoughtIcons[activeChargeIndex].Length-1)) % kThoughtIcons[activeChargeIndex].Length;
                }
            }
            
            public static void SetEmotionalChargeTimeSpent(Plant.ITendGarden tendGardenInteraction, float timeSpent)
            {
                tendGardenInteraction.EmotionalChargeTimeSpent = timeSpent;
            }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// The cooldown starts at the current time so a new plant can be charged at once. A plant
        /// grown from a charged CrystalFlower starts full of that emotion, which through ModifyEPUs
        /// also starts decay and a two-hour cooldown.
        /// </summary>
        public override void OnCreation()
        {
            base.OnCreation();
            mChargeCooldownTime = SimClock.CurrentTime();
            CrystalFlower crystalFlower = Seed as CrystalFlower;
            if (crystalFlower != null && crystalFlower.ChargeType != ChargeTypes.Neutral) {
                ModifyEPUs(kEPUFullCharge, crystalFlower.ChargeType);
            }
        }

        public override void OnStartup()
        {
            base.OnStartup();
            AddInteraction(CrystalPlant.Neutralize.Singleton);
            AddInteraction(CrystalPlant.Charge.Singleton);
        }

        /// <summary>
        /// Both reset and dispose drop the decay alarm, so it cannot call back on an object that is
        /// no longer valid. Reset then arms it again while charge remains.
        /// </summary>
        protected override void DoReset(ResetInformation resetInformation)
        {
            base.DoReset(resetInformation);
            Cleanup();
            // The countdown restarts at the full kLostChargeTime, not at whatever time was left
            // before the reset.
            if (mCurrentEPULevel > 0f) {
                StartReduceChargeAlarm(kLostChargeTime);
            }
        }

        public override void Dispose()
        {
            Cleanup();
            base.Dispose();
        }

        #endregion  
         
        #region Alarms
        /// <summary>
        /// Clearing first keeps at most one decay alarm pending, so every charge change pushes the
        /// next loss a full interval away.
        /// </summary>
        private void StartReduceChargeAlarm(float hours)
        {
            ClearReduceChargeAlarm();
            mReduceChargeAlarmHandle = AddAlarm(hours, TimeUnit.Hours, ReduceChargeCallback, "ReduceChargeAlarm", AlarmType.DeleteOnReset);
        }

        private void ClearReduceChargeAlarm()
        {
            if (mReduceChargeAlarmHandle != AlarmHandle.kInvalidHandle) {
                RemoveAlarm(mReduceChargeAlarmHandle);
                mReduceChargeAlarmHandle = AlarmHandle.kInvalidHandle;
            }
        } 

        /// <summary>
        /// The handle is dropped first because the alarm has already fired; ModifyEPUs then
        /// schedules a new one unless the level reaches zero. Because decay goes through
        /// ModifyEPUs, each loss also restarts the two-hour charge cooldown.
        /// </summary>
        private void ReduceChargeCallback()
        {
            mReduceChargeAlarmHandle = AlarmHandle.kInvalidHandle;
            ModifyEPUs(kLostChargeEPU, mCurrentChargeType);
        }
        #endregion

        public void Cleanup()
        {
            ClearReduceChargeAlarm();
        }
        
        #region Plant Override 
        /// <summary>
        /// A harvested flower inherits the plant's emotion only at kEPUFlowerCharge or above. The
        /// harvest event for the plant's type is sent whenever the type is not Neutral, even when
        /// the flower stays uncharged. A result that is not a CrystalFlower yields null.
        /// </summary>
        public override IGameObject CreateHarvestableAndParentToSelf(Slot slotToParentTo)
        {
            CrystalFlower crystalFlower = base.CreateHarvestableAndParentToSelf(slotToParentTo) as CrystalFlower;
            if (crystalFlower == null) {
                return null;
            }
            if (ShouldChargeFlower()) {
                    crystalFlower.ChargeType = mCurrentChargeType;
            }
            switch(mCurrentChargeType) {
                case ChargeTypes.Kindness:
                    EventTracker.SendEvent(EventTypeId.kHarvestPlantKindness);
                break;
                 case ChargeTypes.Rage:
                    EventTracker.SendEvent(EventTypeId.kHarvestPlantRage);
                break;
                case ChargeTypes.Laughter:
                    EventTracker.SendEvent(EventTypeId.kHarvestPlantLaughter);
                break;
                case ChargeTypes.Love:
                    EventTracker.SendEvent(EventTypeId.kHarvestPlantLove);
                break;
                default: break;
            }
            return crystalFlower;
        }

        /// <summary>
        /// Only crystal flowers may go into the plant's slots; anything else is refused before the
        /// base checks run.
        /// </summary>
        public override bool HandToolAllowPlacementInSlot(IGameObject objectToPlaceInSlot, Slot slot, AdditionalSlotPlacementCheckResults checks)
        {
            if (!(objectToPlaceInSlot is CrystalFlower)) {
                return false;
            }
            return base.HandToolAllowPlacementInSlot(objectToPlaceInSlot, slot, checks);
        }

        public override void PostHarvest()
        {
            base.PostHarvest();
        }

        /// <summary>
        /// Dormant plants and a non-positive yield produce nothing. Otherwise flowers fill the
        /// empty containment slots and the plant's visual effect starts.
        /// </summary>
        public override void CreateHarvestables()
        {
            if (mDormant) {
                return;
            }

            int yield = GetYield();
            if (yield <= 0) {
                return;
            }

            List<Slot> emptyContainmentSlots = new List<Slot>();
            GetEmptyContainmentSlots(ref emptyContainmentSlots);
            CreateHarvestablesLoop(yield, ref emptyContainmentSlots);
            StartVFX();
        }
        #endregion  

        #region IGameObject Implementation
        public string CustomCarryGraphName
        {
            get { return "GenericSwipe"; }
        }
        public string CustomCarryGraphObjectName
        {
            get { return "object"; }
        }
        /// <summary>
        /// Putting the held plant down sends it into the Sim's inventory, with the caller's failure
        /// callback attached.
        /// </summary>
        public InteractionInstance PutDownHeldObject(Sim actor, Callback onFailureCallback)
        {
            return PutInInventory.Singleton.CreateInstanceWithCallbacks(this, actor, actor.InheritedPriority(), false, true, null, null, onFailureCallback);
        }
        public ProductVersion CarryProductVersion
        {
            get
            {
                return ProductVersion.EP11;
            }
        }
        #endregion  

        #region Charging Implementation

        /// <summary>
        /// Unlike Charge's Test, this requires an existing non-Neutral charge, so it only allows
        /// continuing the plant's current emotion. The cooldown must be over and the level below
        /// full, and plants that are not CrystalPlants fail.
        /// </summary>
        public static bool EmotionChargeTest(Plant plant, Sim sim)
        {
            if (!plant.Alive || plant.GetHealth() == PlantHealth.Wilted) {
                return false;
            }
            CrystalPlant cPlant = plant as CrystalPlant;
            if (cPlant == null) {
                return false;
            }
            return (cPlant.mCurrentChargeType != ChargeTypes.Neutral && cPlant.CooldownTime() <= 0f && !cPlant.FullyCharged());
        }

        public float GetChargeDuration(Sim sim)
        {
            return CrystalPlant.Charge.kLoopDuration;
        }
        
        /// <summary>
        /// A delta of another type is dropped while the plant holds a charge. The sum is clamped,
        /// so 4.5 plus 1 gives exactly 5, which FullyCharged's equality test relies on. Reaching 0
        /// returns the plant to Neutral without a new alarm. Any other result sets the type,
        /// restarts the decay alarm and moves the cooldown to two hours from now.
        /// </summary>
        private void ModifyEPUs(float epuDelta, ChargeTypes type)
        {
            if (mCurrentChargeType != ChargeTypes.Neutral && type != mCurrentChargeType) {
                return;
            }
            mCurrentEPULevel = MathUtils.Clamp(mCurrentEPULevel + epuDelta, 0f, kEPUFullCharge);
            if (mCurrentEPULevel == 0f) {
                mCurrentChargeType = ChargeTypes.Neutral;
            }
            else {
                mCurrentChargeType = type;
                StartReduceChargeAlarm(kLostChargeTime);
                mChargeCooldownTime = SimClock.CurrentTime();
                mChargeCooldownTime.Ticks += SimClock.ConvertToTicks(kChargeCooldown, TimeUnit.Hours);
            }
            UpdateChargeVisuals();
            // At or above kEPUFlowerCharge, every flower already in the slots takes the current
            // type.
            if (ShouldChargeFlower()) {
                List<CrystalFlower> containedCrystalFlowers = this.GetContainedObjectList<CrystalFlower>(GetContainmentSlots());
                foreach (CrystalFlower cFlower in containedCrystalFlowers) {
                    if (cFlower != null) {
                        cFlower.ChargeType = mCurrentChargeType;
                    }
                }
            }
        }
        
        /// <summary>
        /// Neutral is ignored, because ModifyEPUs would otherwise store a full level with the
        /// Neutral type on an uncharged plant.
        /// </summary>
        public void SetToFullCharge(ChargeTypes type)
        {
            if (type == ChargeTypes.Neutral) {
                return;
            }
            ModifyEPUs(kEPUFullCharge, type);
        }

        private float CooldownTime()
        {
            return SimClock.HoursUntil(mChargeCooldownTime);
        }

        private bool ShouldChargeFlower()
        {
            return (mCurrentEPULevel >= kEPUFlowerCharge);
        }
        private bool FullyCharged()
        {
            return (mCurrentEPULevel == kEPUFullCharge);
        }

        /// <summary>
        /// Clears the charge directly, bypassing ModifyEPUs, and sets the cooldown to now so the
        /// plant can be charged again at once. UpdateChargeVisuals then removes the charge from
        /// held flowers.
        /// </summary>
        private void NeutralizeEPUs()
        {
            mCurrentEPULevel = 0f;
            mCurrentChargeType = ChargeTypes.Neutral;
            mChargeCooldownTime = SimClock.CurrentTime();
            UpdateChargeVisuals();
        }

        /// <summary>
        /// The material name is the type plus "Half" at or below half of a full charge: 2.5 EPU of
        /// Love gives LoveHalf, 3 gives Love, and an empty plant gives NeutralHalf. Dead or wilted
        /// plants keep their current material. Held flowers lose their charge only when the plant
        /// is Neutral.
        /// </summary>
        private void UpdateChargeVisuals()
        {
            if (Alive && GetHealth() != PlantHealth.Wilted) {
                bool halfCharge = mCurrentEPULevel <= (kEPUFullCharge/2f);
                SetMaterial(mCurrentChargeType.ToString() + (halfCharge?"Half":""));
                List<CrystalFlower> containedCrystalFlowers = (List<CrystalFlower>)this.GetContainedObjectList<CrystalFlower>(GetContainmentSlots());
                foreach (CrystalFlower cFlower in containedCrystalFlowers) {
                    if (cFlower != null && cFlower.ChargeType != ChargeTypes.Neutral && mCurrentChargeType == ChargeTypes.Neutral) {
                        cFlower.ChargeType = ChargeTypes.Neutral;
                    }
                }
            }
        }
        /// <summary>
        /// Uses the same naming as UpdateChargeVisuals, so the healthy material also reflects the
        /// type and level of the charge.
        /// </summary>
        public override string GetHealthyMaterialStateName()
        {
            bool halfCharge = mCurrentEPULevel <= (kEPUFullCharge/2f);
            string materialState = mCurrentChargeType.ToString() + (halfCharge?"Half":"");
            return materialState;
        }
        #endregion  
        
        #region Static Helper Funcitons
        /// <summary>
        /// Shows the charge type and level as a whole percentage, so 3 EPU give 60. Plants that are
        /// not CrystalPlants get an empty string.
        /// </summary>
        public static string GetEmotionalChargeTooltipText(Plant plant)
        {
            CrystalPlant cPlant = plant as CrystalPlant;
            if (cPlant == null) {
                return "";
            }
            int chargePercent = (int)((cPlant.mCurrentEPULevel/kEPUFullCharge) * 100);
            string chargeType = LocalizeString("Charge" + cPlant.mCurrentChargeType, new object[]{});
            return LocalizeString( "ChargeToolTip", new object[]{chargeType, chargePercent});
        }
        #endregion  
    }
}
