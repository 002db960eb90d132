/*
 * Implements two buffs that each play an application animation. Too Spicy queues an animation
 * whose pre-animation callback starts ear smoke and either a mouth flame or steam, sometimes
 * lighting a fire in front of the Sim. Its post-animation callback schedules an alarm that stops
 * those effects, and removal cancels that alarm and disposes any effects still running. Spicy
 * plays its own animation with a one-shot ear effect and raises the Sim's shape-delta multiplier
 * after the animation; removal lowers it by the same amount.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffTooSpicy : Sims3.Gameplay.ActorSystems.Buff
    {
        // -- fairy specific code for Too Spicy buff
        public class BuffInstanceTooSpicy : BuffInstance
        {
            [Tunable]
            [TunableComment("Range: Positive float - Description:  Min time to wait before fx are turned off.")]
            private static float kMinTimeForFx = 5.0f;
            [Tunable]
            [TunableComment("Range: Positive float - Description:  Max time to wait before fx are turned off.")]
            private static float kMaxTimeForFx = 10.0f;
            /// <summary>
            /// Both chances are percentages rolled in turn, and the fire roll happens only after a
            /// flame, so with the defaults of 10 and 10 roughly one application in a hundred lights
            /// a fire.
            /// </summary>
            [Tunable]
            [TunableComment("Range: 0 - 100% - Description:  Percentage chance of breathing fire")]
            private static float kChanceOfBreathingFire = 10.0f;
            [Tunable]
            [TunableComment("Range: 0 - 100% - Description:  Percentage chance of starting a fire from breath")]
            private static float kChanceOfStartingFire = 10.0f;
            /// <summary>
            /// Scales the Sim's forward vector to place the fire; 1 puts it one unit in front, 0
            /// puts it under the Sim.
            /// </summary>
            [Tunable]
            [TunableComment("Range: 0 - x float - Description:  multiplier for distance in front of Sim that catches fire")]
            private static float kDistanceToFire = 1.0f;

            public VisualEffect SmokeEffectEars = null;
            public VisualEffect EffectMouth = null;
            public Sim mOwner = null;
            public AlarmHandle mTurnOffFxAlarm = AlarmHandle.kInvalidHandle;

            // -- alarms
            public void TurnOffFx()
            {
                // The null checks let TurnOffFx and Dispose run in either order, with the second
                // call finding nothing left to stop.
                if (SmokeEffectEars != null)
                {
                    SmokeEffectEars.Stop();
                    SmokeEffectEars.Dispose();
                    SmokeEffectEars = null;
                }
                if (EffectMouth != null)
                {
                    EffectMouth.Stop();
                    EffectMouth.Dispose();
                    EffectMouth = null;
                }
            }

            public void CreateEffectsAndPrepForAnimation(BuffManager bm, BuffInstance bi)
            {
                // Ear smoke always starts; the mouth gets either a flame or steam, never both, so
                // EffectMouth is set on every path.
                SmokeEffectEars = VisualEffect.Create("ep7BuffSpicyEars_main");
                SmokeEffectEars.ParentTo(mOwner, Sim.FXJoints.Head);
                SmokeEffectEars.Start();

                if (RandomUtil.RandomChance(kChanceOfBreathingFire))
                {
                    EffectMouth = VisualEffect.Create("ep7BuffSpicyMouthFlame_main");
                    EffectMouth.ParentTo(mOwner, Sim.FXJoints.Head);
                    EffectMouth.Start();
                    if (RandomUtil.RandomChance(kChanceOfStartingFire))
                    {
                        // Example: standing at (3, 0, 5) facing (0, 0, 1) with distance 1, the
                        // fire is added at (3, 0, 6).
                        Vector3 v = mOwner.PositionOnFloor;
                        Vector3 dir = BuffTooSpicy.BuffInstanceTooSpicy.kDistanceToFire * mOwner.ForwardVector;
                        v = dir + v;
                        FireManager.AddFire(v, true);
                    }
                }
                else
                {
                    EffectMouth = VisualEffect.Create("ep7BuffSpicyMouthSteam_main");
                    EffectMouth.ParentTo(mOwner, Sim.FXJoints.Head);
                    EffectMouth.Start();
                }
            }

            public void SetupAlarms(BuffManager bm, BuffInstance bi)
            {
                // Scheduled from the post-animation callback, so the 5 to 10 minute delay counts
                // from the end of the animation, not from when the buff was added.
                float time = RandomUtil.GetFloat(BuffTooSpicy.BuffInstanceTooSpicy.kMinTimeForFx, BuffTooSpicy.BuffInstanceTooSpicy.kMaxTimeForFx);
                mTurnOffFxAlarm = mOwner.AddAlarm(time, TimeUnit.Minutes, new AlarmTimerCallback(TurnOffFx), "Too Spicy Buff", AlarmType.AlwaysPersisted);
                mOwner.AlarmWillYield(mTurnOffFxAlarm);
            }

            public BuffInstanceTooSpicy() : base() {}
            public BuffInstanceTooSpicy(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount) {}

            public override BuffInstance Clone()
            {
                return new BuffInstanceTooSpicy(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            /// <summary>
            /// Stops the same effects TurnOffFx does, covering removal before the alarm has fired,
            /// then disposes the base.
            /// </summary>
            public override void Dispose(BuffManager bm)
            {
                if (SmokeEffectEars != null)
                {
                    SmokeEffectEars.Stop();
                    SmokeEffectEars.Dispose();
                    SmokeEffectEars = null;
                }
                if (EffectMouth != null)
                {
                    EffectMouth.Stop();
                    EffectMouth.Dispose();
                    EffectMouth = null;
                }
                base.Dispose(bm);
            }
        }

        public BuffTooSpicy(Buff.BuffData info) : base(info) { }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceTooSpicy(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            BuffInstanceTooSpicy btsbi = bi as BuffInstanceTooSpicy;
            btsbi.mOwner = bm.Actor;

            string animName = string.Empty;
            // A Sim whose posture satisfies Sitting gets the seated animation; any other posture
            // gets the standing one.
            if (bm.Actor.Posture.Satisfies(CommodityKind.Sitting, bm.Actor))
            {
                animName = "a_buff_tooSpicy_seated_x";
            }
            else
            {
                animName = "a_buff_tooSpicy_x";
            }

            Buff.PlayBuffApplicationAnimation anim = CreateAnimationInteraction(bm, bi, animName, true, ProductVersion.EP7);
            // Both callbacks are bound to btsbi and read mOwner, which is why the owner is stored
            // before the animation is queued.
            anim.PreAnimationCallback += new PlayBuffApplicationAnimation.AnimInteractionCallback(btsbi.CreateEffectsAndPrepForAnimation);
            anim.PostAnimationCallback += new PlayBuffApplicationAnimation.AnimInteractionCallback(btsbi.SetupAlarms);

            bm.Actor.InteractionQueue.AddNext(anim);
            base.OnAddition(bm, bi, travelReaddition);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            BuffInstanceTooSpicy btsbi = bi as BuffInstanceTooSpicy;
            // Cancels the pending alarm and clears the owner, then Dispose stops any effects still
            // running before base removal.
            btsbi.mOwner.RemoveAlarm(btsbi.mTurnOffFxAlarm);
            btsbi.mTurnOffFxAlarm = AlarmHandle.kInvalidHandle;
            btsbi.mOwner = null;

            btsbi.Dispose(bm);
            base.OnRemoval(bm, bi);
        }
    }

    public class BuffSpicy : Sims3.Gameplay.ActorSystems.Buff
    {
        /// <summary>
        /// Added to the shape-delta multiplier by PostAnimationCallback and subtracted by
        /// OnRemoval, so with the default each application raises it by 0.1 and removal takes 0.1
        /// away.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Positive floats.  Description:  Add some cardio / muscle fitness to the Sim so he will get fitter faster while he is Spicy.")]
        private static float kCardioMuscleIncrease = 0.1f;

        public BuffSpicy(Buff.BuffData info) : base(info)
        {}

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            string animName = string.Empty;
            if (bm.Actor.Posture.Satisfies(CommodityKind.Sitting, bm.Actor))
            {
                animName = "a_buff_spicy_seated_x";
            }
            else
            {
                animName = "a_buff_spicy_x";
            }

            Buff.PlayBuffApplicationAnimation anim = CreateAnimationInteraction(bm, bi, animName, true, ProductVersion.EP7);
            // Spicy keeps no per-instance state, so its callbacks are methods of the buff itself
            // and act through the buff manager's actor.
            anim.PreAnimationCallback += new PlayBuffApplicationAnimation.AnimInteractionCallback(PreAnimationCallback);
            anim.PostAnimationCallback += new PlayBuffApplicationAnimation.AnimInteractionCallback(PostAnimationCallback); 
            bm.Actor.InteractionQueue.AddNext(anim);
            base.OnAddition(bm, bi, travelReaddition);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            // Subtracts the same tunable amount that PostAnimationCallback added.
            bm.Actor.SimDescription.UpdateShapeDeltaMultiplier(-kCardioMuscleIncrease);
            base.OnRemoval(bm, bi);
        }

        private void PreAnimationCallback(BuffManager bm, BuffInstance bi)
        {
            // A one-shot effect with no handle kept, so unlike Too Spicy there is nothing to stop
            // on removal.
            VisualEffect.FireOneShotEffect("ep7BuffSpicyEars_main", bm.Actor, Sim.FXJoints.Head, 0);
        }

        private void PostAnimationCallback(BuffManager bm, BuffInstance bi)
        {
            bm.Actor.SimDescription.UpdateShapeDeltaMultiplier(kCardioMuscleIncrease);
        }
   }
}
