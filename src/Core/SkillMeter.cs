/*
 * Drives the floating fluid capsule that shows a sim's progress in one skill, in two modes.
 * StartSkillGain builds a lasting meter whose glow reflects the gain rate and that fires a plus
 * effect on a repeating alarm. ShowChunkGain builds a short-lived meter that animates a lump gain
 * and hides itself after kChunkGrowthTime. Both modes set a blue bone and a green bone whose
 * heights are progress clamped to 0..1 and scaled by kMaxFluidHeight; a gain that spills past a
 * level is split into a move to the top and a delayed second move up from empty. A state machine
 * on the sim plays the meter, and its script events start and stop the glow.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.TuningValues;
using Sims3.SimIFace.Enums;
using Sims3.UI;

namespace Sims3.Gameplay.Core
{
    public class SkillMeter : GameObject, Sims3.Gameplay.Interfaces.INotHauntable, Sims3.Gameplay.Interfaces.IGameObject, Sims3.Gameplay.Interfaces.IScriptObject, Sims3.SimIFace.IScriptLogic, Sims3.SimIFace.IHasScriptProxy, Sims3.Gameplay.Interfaces.IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent, ISkillCallbackUser
    {
        /// <summary>
        /// Gain-rate thresholds for UpdateGainRateGlow: a summed modifier below the first gives no
        /// glow, one above the second gives a strong glow, and anything in between gives a weak
        /// glow.
        /// </summary>
        [Tunable]
        private static float kNoGlowRateModifierUpperLimit = 0.1f;
        [Tunable]
        private static float kStrongGlowRateModifierLowerLimit = 1f;
        /// <summary>
        /// Also the total duration, in minutes, of a chunk animation, shared between the first and
        /// second fluid moves when a gain crosses a level.
        /// </summary>
        [Tunable, TunableComment("Time for the blue fluid to fill in the green fluid for a chunk gain.")]
        private static float kChunkGrowthTime = 1f;
        /// <summary>
        /// Period of the repeating plus-effect alarm; it also delays the first firing by the same
        /// amount.
        /// </summary>
        [Tunable]
        private static float kMinutesPerPlusPlusEffect = 5f;
        /// <summary>
        /// Set only for meters created by StartSkillGain; chunk meters leave it invalid.
        /// </summary>
        private AlarmHandle mPlusPlusAlarm = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Hide alarm on the sim for chunk meters. Dispose removes it unless HideMeter has already
        /// cleared it.
        /// </summary>
        private AlarmHandle mChunkGrowthAlarm = AlarmHandle.kInvalidHandle;
        private Skill mSkillBeingGained;
        private Sim mSim;
        private StateMachineClient mSmc;
        private VisualEffect mGlowFx;
        private VisualEffect mSkillBarFx;
        private GlowType mCurrentGlowType;
        /// <summary>
        /// Second leg of a chunk animation that crosses a level. An alarm runs StartDelayedMove
        /// once the blue fluid has reached the top, and the fluid then refills from empty to
        /// mOffset over mTime.
        /// </summary>
        [Persistable]
        private class SecondBoneMove
        {
            private float mOffset;
            private float mTime;
            private SkillMeter mMeter;

            private SecondBoneMove() { }

            public SecondBoneMove(SkillMeter meter, float offset, float time)
            {
                this.mMeter = meter;
                this.mOffset = offset;
                this.mTime = time;
            }

            public void StartDelayedMove()
            {
                // The skill level is read when the alarm fires. At the maximum level the meter is
                // hidden through the skill manager and no second move is made.
                if (!this.mMeter.FireSkillUpEffectAndHideIfMaxed(this.mMeter.mSkillBeingGained.SkillLevel))
                {
                    this.mMeter.InternalMoveBones(0f, this.mOffset, this.mTime);
                }
            }
        }
        /// <summary>
        /// Non-null only while a split chunk move is pending. SkillLevelUp uses it to skip the
        /// level-up effect once, leaving that effect to StartDelayedMove.
        /// </summary>
        private SecondBoneMove mBoneMoveHelper;
        private enum GlowType
        {
            None,
            Weak,
            Strong
        }
		/// <summary>
		/// Returns an empty string, not null, when no skill is set.
		/// </summary>
		public string SkillBeingGainedName
		{
			get
			{
				if (mSkillBeingGained != null)
				{
					return mSkillBeingGained.Name;
				}
				else
				{
					return "";
				}
			}
		}
        private const string kBlueBoneName = "_capsule_liquid_increases_";
        private const string kGreenBoneName = "_capsule_liquid_twoTone_";
        /// <summary>
        /// Bone height of a full bar; NormalizeProgress maps a fill of 0..1 to 0..0.3.
        /// </summary>
        private const float kMaxFluidHeight = 0.3f;
        /// <summary>
        /// Clamps the value to 0..1 and then scales it: 1.4 becomes 1 and then 0.3, 0.5 becomes
        /// 0.15, and -0.2 becomes 0.
        /// </summary>
        public static void NormalizeProgress(ref float currentProgress, float maxFluidHeight)
        {
            if (currentProgress < 0f)
            {
                currentProgress = 0f;
            }
            else
            {
                if (currentProgress > 1f)
                {
                    currentProgress = 1f;
                }
            }
            currentProgress = currentProgress * maxFluidHeight;
        }
        private static SkillMeter CreateSkillMeter()
        {
            SkillMeter meter = GlobalFunctions.CreateObject("SkillMeter", Sims3.SimIFace.Vector3.OutOfWorld, 1, Sims3.SimIFace.Vector3.UnitZ) as SkillMeter;
            return meter;
        }
        /// <summary>
        /// Creates nothing and returns null when headline effects are hidden, when the sim is an
        /// NPC and showSkillMeterEvenForNpc is false, or when the skill is already maxed.
        /// </summary>
        public static SkillMeter StartSkillGain(Sim sim, Skill skill, float overallModifier, bool showSkillMeterEvenForNpc)
        {
            if (Cheats.sHeadlineEffectsHidden)
            {
                return null;
            }
            if (!showSkillMeterEvenForNpc && sim.IsNPC)
            {
                return null;
            }
            if (skill.SkillLevel != skill.MaxSkillLevel)
            {
                SkillMeter meter = CreateSkillMeter();
                if (meter != null)
                {
                    meter.mSkillBeingGained = skill;
                    meter.mSim = sim;
                    // The glow is chosen before ShowMeter acquires the state machine, so
                    // SwitchGlow only creates the effect here; StartGlow starts it on script event
                    // 100.
                    meter.UpdateGainRateGlow(overallModifier);
                    meter.ShowMeter(true);
                    return meter;
                }
            }
            return null;
        }
        public static void ShowChunkGain(Sim sim, Skill skill, float amount, SkillMeter skillManagerMeter)
        {
            if (!Cheats.sHeadlineEffectsHidden && ((sim != null) && !sim.IsNPC))
            {
                int skillLevel = skill.SkillLevel;
                if (skillLevel != skill.MaxSkillLevel)
                {
                    SkillMeter meter = CreateSkillMeter();
                    if (meter != null)
                    {
                        Animation.DisableForceDiscontinuousOnParenting(meter.ObjectId);
                        meter.mSkillBeingGained = skill;
                        meter.mSim = sim;
                        // A chunk meter always uses the strong glow, which the state machine event
                        // starts just as it does for a lasting meter.
                        meter.mGlowFx = VisualEffect.Create("skillMeterGlowStrong");
                        meter.SetMaterial("liquid2Tone");
                        // Passing false means no repeating plus alarm is set; a single plus effect
                        // fires on the next line instead.
                        meter.ShowMeter(false);
                        VisualEffect.FireOneShotEffect("skillMeterPlusPlusFx", meter, (Slot)0x318a282c, VisualEffect.TransitionType.Normal);
                        int pointsAtPrevLevel = 0;
                        float chunkBarStartY = 0f;
                        // Finds the level whose range the gain ends in and the fill relative to
                        // that level, where a value above 1 means spilling into the next level.
                        // With thresholds 100 and 300 at level 2, 250 points plus 100 gives
                        // (350-100)/200 = 1.25 and the loop stops. Plus 500 gives 3.25 on the
                        // first pass, so the level becomes 3, and with a next threshold of 600 the
                        // fill is (750-300)/300 = 1.5.
                        do
                        {
                            if (skillLevel > 0)
                            {
                                pointsAtPrevLevel = skill.PointsForNextLevel[skillLevel - 1];
                            }
                            chunkBarStartY = ((skill.SkillPoints + amount) - pointsAtPrevLevel) / ((float)(skill.PointsForNextLevel[skillLevel] - pointsAtPrevLevel));
                            if (chunkBarStartY < 2f)
                            {
                                break;
                            }
                            skillLevel++;
                        }
                        while (skillLevel < skill.MaxSkillLevel);
                        // Once the level has advanced, a fill below 1 gets 1 added, so MoveBones
                        // still sees an overflow and splits the move.
                        if ((skillLevel > skill.SkillLevel) && (chunkBarStartY < 1f))
                        {
                            chunkBarStartY++;
                        }
                        // The current progress is the blue start and the computed fill is the
                        // green target.
                        meter.MoveBones(skillLevel, skill.Progress, chunkBarStartY);
                        if (skillManagerMeter != null)
                        {
                            // Shares the pending second move with the lasting meter, so that
                            // meter's SkillLevelUp also skips the level-up effect that
                            // StartDelayedMove will fire.
                            skillManagerMeter.mBoneMoveHelper = meter.mBoneMoveHelper;
                        }
                        // HideMeter runs after kChunkGrowthTime minutes, the full span of both
                        // legs of the animation.
                        meter.mChunkGrowthAlarm = sim.AddAlarm(kChunkGrowthTime, TimeUnit.Minutes, new AlarmTimerCallback(meter.HideMeter), "Hide Chunk Gain Skill Meter", AlarmType.AlwaysPersisted);
                    }
                }
            }
        }
        /// <summary>
        /// base.Dispose runs first. The effects, the state machine (with an Exit request while it
        /// is still valid), the chunk hide alarm and the posture handler are then released in turn.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (mGlowFx != null)
            {
                mGlowFx.Stop();
                mGlowFx.Dispose();
                mGlowFx = null;
            }
            if (mSkillBarFx != null)
            {
                mSkillBarFx.Stop();
                mSkillBarFx.Dispose();
                mSkillBarFx = null;
            }
            if (mSmc != null)
            {
                if (mSmc.IsValid)
                {
                    mSmc.RequestState(false, "SkillMeter", "Exit");
                }
                mSmc.Dispose();
                mSmc = null;
            }
            if (mSim != null)
            {
                if (mChunkGrowthAlarm != AlarmHandle.kInvalidHandle)
                {
                    mSim.RemoveAlarm(mChunkGrowthAlarm);
                    mChunkGrowthAlarm = AlarmHandle.kInvalidHandle;
                }
                mSim.PostureChanged-=new Sim.PostureChangedCallback(UpdateStateMachineParameters);
            }
        }
        /// <summary>
        /// Order matters here. Actors are set and parameters pushed before the state is entered,
        /// the glow handlers are hooked before the Open request, and the bones are placed
        /// afterwards.
        /// </summary>
        private void ShowMeter(bool useAlarmForEffects)
        {
            Animation.CreateTransformController(ObjectId);
            mSmc = StateMachineClient.Acquire(mSim.Proxy.ObjectId, "SkillMeter", AnimationPriority.kAPDefault, false);
            mSmc.SetActor("x", mSim);
            mSmc.SetActor("SkillMeter", this);
            // Subscribed so the seated flag follows posture changes; Dispose unsubscribes it.
            mSim.PostureChanged += new Sim.PostureChangedCallback(UpdateStateMachineParameters);
            UpdateStateMachineParameters();
            mSkillBeingGained.RegisterForSkillLevelUpEvent(new Skill.SkillLevelUpCallback(this.SkillLevelUp), this);
            mSmc.EnterState("SkillMeter", "Enter");
            mSmc.AddOneShotScriptEventHandler(100, new SacsEventHandler(this.StartGlow));
            mSmc.AddOneShotScriptEventHandler(101, new SacsEventHandler(this.StopGlow));
            mSmc.RequestState(false, "SkillMeter", "Open");
            this.UpdateProgress(true);
            if (useAlarmForEffects)
            {
                mPlusPlusAlarm = this.AddAlarmRepeating(kMinutesPerPlusPlusEffect, TimeUnit.Minutes, new AlarmTimerCallback(this.ShowPlusPlus), kMinutesPerPlusPlusEffect, TimeUnit.Minutes, "Plus Plus Alarm", AlarmType.AlwaysPersisted);
            }
        }
        private void UpdateStateMachineParameters()
        {
            if (mSmc != null && mSim != null)
            {
                // True only for a teen in the passenger-side posture when ProductVersion.EP4 is
                // installed; the state machine reads it as EP4TeenSittingInCar.
                bool seated = (GameUtils.IsInstalled(ProductVersion.EP4) && mSim.SimDescription.Teen) &&
                    (mSim.Posture.GetSacsPostureParameter() == ScriptPosture.kScriptPosturePassengerSide);
                mSmc.SetParameter("EP4TeenSittingInCar", seated);
            }
        }
        private void ShowPlusPlus()
        {
            // When the skill manager no longer holds any meter, this meter hides itself on its
            // next tick instead of firing an effect.
            if (this.mSim.SkillManager.SkillMeter == null)
            {
                this.HideMeter();
            }
            else
            {
                switch (mCurrentGlowType)
                {
                    case GlowType.None:
                        break;
                    case GlowType.Weak:
                        VisualEffect.FireOneShotEffect("skillMeterPlusFx", this, (Slot)0x318a282c, VisualEffect.TransitionType.Normal);
                        break;
                    case GlowType.Strong:
                        VisualEffect.FireOneShotEffect("skillMeterPlusPlusFx", this, (Slot)0x318a282c, VisualEffect.TransitionType.Normal);
                        break;
                }
            }
        }
        /// <summary>
        /// Runs once on script event 100, which is where a glow chosen before the state machine
        /// existed gets started.
        /// </summary>
        private void StartGlow(StateMachineClient sender, IEvent evt)
        {
            if (mGlowFx != null)
            {
                mGlowFx.ParentTo(this, (Slot)0x318a282c);
                mGlowFx.Start();
            }
        }
        /// <summary>
        /// Runs once on script event 101 and releases both the glow and the vampire bar effect.
        /// </summary>
        private void StopGlow(StateMachineClient sender, IEvent evt)
        {
            if (mGlowFx != null)
            {
                mGlowFx.Stop();
                mGlowFx.Dispose();
                mGlowFx = null;
            }
            if (mSkillBarFx != null)
            {
                mSkillBarFx.Stop();
                mSkillBarFx.Dispose();
                mSkillBarFx = null;
            }
        }
        public void HideMeter()
        {
            // Cleared first because the chunk alarm is what calls HideMeter, so Dispose must not
            // remove that alarm again. The plus alarm is already invalid for chunk meters.
            mChunkGrowthAlarm = AlarmHandle.kInvalidHandle;
            RemoveAlarm(mPlusPlusAlarm);
            if ((mSmc != null) && mSmc.IsValid)
            {
                mSmc.RequestState(false, "SkillMeter", "Exit");
            }
            // Removes the level-up handler that ShowMeter registered, before the object is
            // destroyed.
            mSkillBeingGained.UnRegisterForSkillLevelUpEvent(new Skill.SkillLevelUpCallback(SkillLevelUp), this);
            Destroy();
        }
        /// <summary>
        /// While a split chunk move is pending, the level-up effect is skipped once and the helper
        /// is cleared; StartDelayedMove fires the effect when the second leg starts.
        /// </summary>
        private void SkillLevelUp(int skillLevel)
        {
            if (mBoneMoveHelper == null)
            {
                FireSkillUpEffectAndHideIfMaxed(skillLevel);
            }
            else
            {
                mBoneMoveHelper = null;
            }
        }
        private bool FireSkillUpEffectAndHideIfMaxed(int skillLevel)
        {
            VisualEffect.FireOneShotEffect("skillMeterGlowGrow", this, (Slot)0x318a282c, VisualEffect.TransitionType.Normal);
            if (skillLevel == mSkillBeingGained.MaxSkillLevel)
            {
                mSim.SkillManager.HideSkillMeter();
                return true;
            }
            return false;
        }
        /// <summary>
        /// A call from ShowMeter skips the vampire bar check, so that effect is only added or
        /// removed on later updates, following the VampiricVigor buff.
        /// </summary>
        public void UpdateProgress(bool fromShowMeter)
        {
            if (!fromShowMeter)
            {
                bool vampireFX = ShouldShowVampireFX();
                if ((mSkillBarFx == null) && vampireFX)
                {
                    mSkillBarFx = VisualEffect.Create("ep3VampireSkillBar");
                    mSkillBarFx.ParentTo(this, (Slot)0x318a282c);
                    mSkillBarFx.Start();
                }
                else if ((mSkillBarFx != null) && !vampireFX)
                {
                    mSkillBarFx.Stop();
                    mSkillBarFx.Dispose();
                    mSkillBarFx = null;
                }
            }
            MoveBones(mSkillBeingGained.Progress);
        }
        /// <summary>
        /// Places both bones at the same height at once, so no two-tone band shows.
        /// </summary>
        private void MoveBones(float barY)
        {
            NormalizeProgress(ref barY, kMaxFluidHeight);
            Vector3 newPosition = new Vector3(0f, barY, 0f);
            Animation.SetBonePosition(ObjectId, kBlueBoneName, newPosition, 0f);
            Animation.SetBonePosition(ObjectId, kGreenBoneName, newPosition, 0f);
        }
        /// <summary>
        /// Example: blue at 0.6, green at 1.25 and kChunkGrowthTime of 1 give a first leg of 1 ×
        /// 0.4 / 0.65 ≈ 0.62 minutes to the top, leaving about 0.38 minutes for the second leg.
        /// </summary>
        private void MoveBones(int skillLevel, float blueBarStartY, float greenBarOffsetY)
        {
            float growthTime = kChunkGrowthTime;
            if (greenBarOffsetY > 1f)
            {
                float barSum = greenBarOffsetY - blueBarStartY;
                float fraction = 1f - blueBarStartY;
                growthTime *= fraction / barSum;
                // Rescales the overflow from the current level's point span to the next level's
                // span. With thresholds 100, 300 and 600 the factor is 200/300, so an overflow of
                // 0.25 becomes about 0.17 of the next bar; from one level below the maximum onward
                // the factor stays 1.
                float skillPointsPercentage = 1;
                if (skillLevel < (mSkillBeingGained.MaxSkillLevel - 1))
                {
                    float pointsForPrevLevel = 0;
                    if (skillLevel != 0)
                    {
                        pointsForPrevLevel = mSkillBeingGained.PointsForNextLevel[skillLevel - 1];
                    }
                    float pointsForCurLevel = mSkillBeingGained.PointsForNextLevel[skillLevel];
                    float pointsForNextLevel = mSkillBeingGained.PointsForNextLevel[skillLevel + 1];
                    skillPointsPercentage = (pointsForCurLevel - pointsForPrevLevel) / (pointsForNextLevel - pointsForCurLevel);
                }
                mBoneMoveHelper = new SecondBoneMove(this, ((greenBarOffsetY - 1f) * skillPointsPercentage), (kChunkGrowthTime - growthTime));
                this.AddAlarm(growthTime, TimeUnit.Minutes, new AlarmTimerCallback(mBoneMoveHelper.StartDelayedMove), "SecondSkillMove", AlarmType.AlwaysPersisted);
                // The first leg stops at a full bar.
                greenBarOffsetY = 1f;
            }
            InternalMoveBones(blueBarStartY, greenBarOffsetY, growthTime);
        }
        /// <summary>
        /// Green jumps to the target and blue to its start at once, then blue rises to green over
        /// growthTime. This order shows the target before the fill catches up.
        /// </summary>
        private void InternalMoveBones(float blueBarStartY, float greenBarOffsetY, float growthTime)
        {
            NormalizeProgress(ref blueBarStartY, kMaxFluidHeight);
            NormalizeProgress(ref greenBarOffsetY, kMaxFluidHeight);
            Vector3 blueBarInitialPosition = new Vector3(0f, blueBarStartY, 0f);
            Vector3 greenBarPosition = new Vector3(0f, greenBarOffsetY, 0f);
            Animation.SetBonePosition(ObjectId, kBlueBoneName, blueBarInitialPosition, 0f);
            Animation.SetBonePosition(ObjectId, kGreenBoneName, greenBarPosition, 0f);
            Animation.SetBonePosition(ObjectId, kBlueBoneName, greenBarPosition, growthTime);
        }
        internal void UpdateGainRateGlow(float overallModifier)
        {
            // Adds the skill manager's modifier for this skill to overallModifier. For example,
            // 0.3 + 0.5 = 0.8 gives a weak glow and 0.6 + 0.5 = 1.1 a strong one; exactly 0.1 or
            // exactly 1 also gives a weak glow because both tests are strict.
            float skillGainModifier = mSkillBeingGained.SkillOwner.SkillManager.GetSkillGainModifier(mSkillBeingGained.Guid);
            float finalSkillGainModifier = skillGainModifier + overallModifier;
            if (finalSkillGainModifier < kNoGlowRateModifierUpperLimit)
            {
                SwitchGlow(GlowType.None);
            }
            else if (finalSkillGainModifier > kStrongGlowRateModifierLowerLimit)
            {
                SwitchGlow(GlowType.Strong);
            }
            else
            {
                SwitchGlow(GlowType.Weak);
            }
        }
        private void SwitchGlow(GlowType newType)
        {
            // Does nothing for the current type, so repeated calls do not restart the effect.
            if (mCurrentGlowType != newType)
            {
                if (mGlowFx != null)
                {
                    mGlowFx.Stop();
                    mGlowFx.Dispose();
                    mGlowFx = null;
                }
                switch (newType)
                {
                    case GlowType.None:
                        break;
                    case GlowType.Weak:
                        mGlowFx = VisualEffect.Create("skillMeterGlowWeak");
                        break;
                    case GlowType.Strong:
                        mGlowFx = VisualEffect.Create("skillMeterGlowStrong");
                        break;
                }
                // Before the state machine exists, the new effect is only created; StartGlow
                // starts it later.
                if ((mGlowFx != null) && (mSmc != null))
                {
                    mGlowFx.ParentTo(this, (Slot)0x318a282c);
                    mGlowFx.Start();
                }
                mCurrentGlowType = newType;
            }
        }
        /// <summary>
        /// Returns a new delegate to the same SkillLevelUp method that ShowMeter registers.
        /// </summary>
        public Skill.SkillLevelUpCallback GetSkillCallback()
        {
            return new Skill.SkillLevelUpCallback(SkillLevelUp);
        }
        /// <summary>
        /// Always refuses to import content for this object.
        /// </summary>
        public override bool ImportContent(Sims3.SimIFace.CustomContent.ResKeyTable resKeyTable, Sims3.SimIFace.CustomContent.ObjectIdTable objIdTable, Sims3.SimIFace.IPropertyStreamReader reader)
        {
            return false;
        }
        /// <summary>
        /// A reset destroys the meter rather than restoring it.
        /// </summary>
        protected override void DoReset(ResetInformation resetInformation)
        {
            Destroy();
        }
        private bool ShouldShowVampireFX()
        {
            return mSim.BuffManager.HasElement(BuffNames.VampiricVigor);
        }
    }
}
