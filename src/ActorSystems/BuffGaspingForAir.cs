/*
 * Implements a scuba-diving buff that drowns the sim when it runs out, unless the sim can't be
 * killed. While the buff is active, each timeout update may queue a hidden gasp idle, spaced a
 * random number of sim minutes apart. That idle may push an end-dive interaction. It then shows a
 * thought balloon and plays a gasp animation, with the bubble effects paused around both. Adding
 * the buff removes the two other breathing buffs and creates the BreatheFreely motive. Removing it
 * with time still left sends an almost-died event.
 */
using System;
using Sims3.UI;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.SimIFace;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Scuba;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffGaspingForAir : Buff
	{
		public BuffGaspingForAir(Buff.BuffData info) : base(info)
		{
		}

        public class BuffInstanceGaspingForAir : BuffInstance
        {
            /// <summary>
            /// Set through SetTargetSim. OnTimeOutUpdated reads it through TargetSim.CreatedSim, so
            /// it must be set before timeout updates arrive.
            /// </summary>
            private SimDescription mTargetSim;
            /// <summary>
            /// Tick at which the next gasp idle may be queued. It starts at 0, so the first timeout
            /// update after creation schedules an idle at once.
            /// </summary>
            private long mTargetIdleTickCount;

            public BuffInstanceGaspingForAir()
            {
            }
            public BuffInstanceGaspingForAir(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) 
                : base (buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override void SetTargetSim(SimDescription targetSim)
            {
                mTargetSim = targetSim;
            }
            public override BuffInstance Clone()
            {
                // Only the base buff values carry over, so the copy starts with no target and with
                // the idle tick at 0.
                return new BuffInstanceGaspingForAir(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }
            public override SimDescription TargetSim
            {
                get { return mTargetSim; }
            }
            public override void OnTimeOutUpdated()
            {
                // Later updates do nothing until the scheduled tick passes. Example: with the 5
                // and 10 minute tunables and a random 7.3, the next check fires 7.3 sim minutes
                // from now.
                if (SimClock.CurrentTicks > mTargetIdleTickCount)
                {
                    mTargetIdleTickCount = SimClock.CurrentTicks
                        + SimClock.ConvertToTicks(RandomUtil.GetFloat(kIdleMinDelay, kIdleMaxDelay), TimeUnit.Minutes);

                    Sim actor = TargetSim.CreatedSim;

                    // If the sim isn't instantiated, the schedule still advances; only the idle is
                    // skipped.
                    if (actor != null)
                    {
                        // Keeps gasp idles from stacking in the queue when updates come faster
                        // than the idle finishes.
                        if ( false == actor.InteractionQueue.HasInteractionOfType(GaspForAirIdle.Singleton))
                        {
                            InteractionInstance idle
                                = GaspForAirIdle.Singleton.CreateInstance(actor, actor,
                                new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior)
                                , false, false);
                            // Hidden, so the idle isn't shown to the player as a queued action.
                            idle.Hidden = true;
                            actor.InteractionQueue.AddNext(idle);
                        }
                    }
                }
            }

            public sealed class GaspForAirIdle : Interaction<Sim, Sim>
            {
                public static readonly InteractionDefinition Singleton = new Definition();

                private sealed class Definition : InteractionDefinition<Sim, Sim, GaspForAirIdle>, IScubaDivingInteractionDefinition
                {
                    protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                    {
                        // Offered only while the actor is in the ScubaDiving posture.
                        return a.Posture is ScubaDiving;
                    }
                }

                protected override bool Run()
                {
                    // At the default of 0.5, about every other gasp also queues an end-dive at
                    // UserDirected priority ahead of other actions. The gasp still plays this run.
                    if (RandomUtil.RandomChance01(kChanceToSurface))
                    {
                        Actor.InteractionQueue.AddNext(EndScubaDive.Singleton.CreateInstance(Actor, Actor, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true));
                    }

                    ScubaDiving posture = Actor.Posture as ScubaDiving;

                    if (posture != null)
                    {
                        // Bubbles are stopped for the balloon and animation, then restarted once
                        // the animation returns.
                        posture.StopBubbleEffects();

                        ResourceKey key = ResourceKey.CreatePNGKey("moodlet_gaspingforair", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP9));
                        ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData(new ThumbnailKey(key, ThumbnailSize.Medium));
                        balloonData.BalloonType = ThoughtBalloonTypes.kThoughtBalloon;
                        balloonData.mPriority = ThoughtBalloonPriority.Extreme_ShowInSkewer;
                        balloonData.mCoolDown = ThoughtBalloonCooldown.None;
                        balloonData.Duration = ThoughtBalloonDuration.Medium;
                        Actor.ThoughtBalloonManager.ShowBalloon(balloonData);

                        Actor.PlaySoloAnimation("a_scubaDiving_gaspForAir_x", true, ProductVersion.EP9);

                        posture.StartBubbleEffects();

                        return true;
                    }
                    // Fails when the actor is no longer diving, so nothing is shown or played.
                    return false;
                }
            }
        }

        #region Tunables


        [Tunable]
        [TunableComment("Unit: Sim Minutes; Min time between playing GaspingForAir idle")]
        public static float kIdleMinDelay = 5f;
        [Tunable]
        [TunableComment("Unit: Sim Minutes; Max time between playing GaspingForAir idle")]
        public static float kIdleMaxDelay = 10f;
        [Tunable]
        [TunableComment("Range: 0-1.0; Chance that the surface interaction is pushed on a sim after they play the GaspingForAir idle")]
        public static float kChanceToSurface = .50f;
        #endregion

        #region Overrides
        public override void  OnTimeout(BuffManager bm, BuffInstance bi, Buff.OnTimeoutReasons reason)
        {
            Sim sim = bm.Actor;
            
            // Kill only runs when CanBeKilled allows it, but base.OnTimeout runs either way.
            if (sim.CanBeKilled())
            {
                sim.Kill(Sims3.Gameplay.CAS.SimDescription.DeathType.ScubaDrown);
            }

            base.OnTimeout(bm, bi, reason);

        }
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            base.OnRemoval(bm, bi);

            // A positive timeout count means the buff was removed before it ran out, so the sim
            // survived the gasping.
            if (bi.mTimeoutCount > 0)
            {
                EventTracker.SendEvent(EventTypeId.kAlmostDied, bm.Actor);
            }
        }
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            base.OnAddition(bm, bi, travelReaddition);

            // Clears the other breathing states so only this one stays on the sim.
            bm.RemoveElement(BuffNames.BreathingComfortably);
            bm.RemoveElement(BuffNames.BreathingShallowly);

            bm.Actor.Motives.CreateMotive(CommodityKind.BreatheFreely);

        }
        public override BuffInstance CreateBuffInstance()
        {
            // Uses the custom instance type so the per-instance target and idle timer exist.
            BuffInstanceGaspingForAir buff = new BuffInstanceGaspingForAir(this, BuffGuid, EffectValue, TimeoutSimMinutes);

            return buff;
        }
        #endregion

    }
}
