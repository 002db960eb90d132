/*
 * Makes a Sim older than a teen flicker out of existence at random while the buff lasts, and kills
 * the Sim when the buff times out. OnAddition stores the Sim on the instance and starts an alarm.
 * Each firing of DoBlink rolls a chance to queue the BlinkExist animation and then re-arms itself,
 * so the loop runs until Dispose, called from OnRemoval, removes the alarm. On timeout every
 * queued interaction is cancelled, and DeathFromTravelSickness plays a fade-out animation and then
 * kills the Sim. Timings and the blink chance come from the tunables at the bottom.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffDoIEvenExist : Buff
    {
        public BuffDoIEvenExist(BuffData info)
            : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceDoIEvenExist(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            BuffInstanceDoIEvenExist bidoiexist = bi as BuffInstanceDoIEvenExist;

            if (bidoiexist != null)
            {
                bidoiexist.mSim = bm.Actor;
                // The delay is GetFloat of the range width plus the minimum. With the defaults of
                // 10 and 20, it falls between 10 and 20 Sim minutes.
                bidoiexist.mBlinkAlarm = bidoiexist.mSim.AddAlarm(RandomUtil.GetFloat(MaxTimeBeforeBlinking - MinTimeBeforeBlinking) + MinTimeBeforeBlinking, TimeUnit.Minutes, new AlarmTimerCallback(bidoiexist.DoBlink), "Buff Blinking In And Out Of Existence: Time until next blink", AlarmType.DeleteOnReset);
            }
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            // Delegates to the instance so that the pending blink alarm is removed and the
            // blinking stops rescheduling.
            bi.Dispose(bm);
        }

        public class BuffInstanceDoIEvenExist : BuffInstance
        {
            public Sim mSim;
            /// <summary>
            /// Holds kInvalidHandle while no alarm is pending. Dispose checks it, so a second call
            /// does nothing.
            /// </summary>
            public AlarmHandle mBlinkAlarm = AlarmHandle.kInvalidHandle;
            private BuffInstanceDoIEvenExist() { }
            public BuffInstanceDoIEvenExist(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                // The copy keeps the Sim but starts with no blink alarm of its own.
                return new BuffInstanceDoIEvenExist(mBuff, mBuffGuid, mEffectValue, mTimeoutCount)
                {
                    mSim = mSim
                };
            }

            public override void Dispose(BuffManager bm)
            {
                if (mBlinkAlarm != AlarmHandle.kInvalidHandle)
                {
                    bm.Actor.RemoveAlarm(mBlinkAlarm);
                    mBlinkAlarm = AlarmHandle.kInvalidHandle;
                }
            }

            /// <summary>
            /// This is the alarm callback, so it runs once per scheduled delay. It only makes the
            /// Sim blink when the tuned percentage chance succeeds, 50 by default.
            /// </summary>
            public void DoBlink()
            {
                if (RandomUtil.RandomChance(PercentageChanceOfBlinking))
                {
                    mSim.InteractionQueue.AddNext(BlinkExist.Singleton.CreateInstance(mSim, mSim, new InteractionPriority(InteractionPriorityLevel.Autonomous), true, true));
                }

                // The old alarm is removed before a new one with a fresh random delay is stored,
                // so only one blink alarm is tracked and Dispose can remove it.
                mSim.RemoveAlarm(mBlinkAlarm);
                mBlinkAlarm = mSim.AddAlarm(RandomUtil.GetFloat(MaxTimeBeforeBlinking - MinTimeBeforeBlinking) + MinTimeBeforeBlinking, TimeUnit.Minutes, new AlarmTimerCallback(DoBlink), "Buff Blinking In And Out Of Existence: Time until next blink", AlarmType.DeleteOnReset);

            }
        }

        public override void OnTimeout(BuffManager bm, BuffInstance bi, OnTimeoutReasons reason)
        {
            // Clearing the queue first lets the death interaction start without waiting behind the
            // Sim's current actions.
            bm.Actor.InteractionQueue.CancelAllInteractions();
            bm.Actor.InteractionQueue.AddNext(DeathFromTravelSickness.Singleton.CreateInstance(bm.Actor, bm.Actor, new InteractionPriority(InteractionPriorityLevel.MaxDeath), false, false));            
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // Teens, children, toddlers and babies never receive this buff, which also keeps them
            // out of the timeout death.
            if (bm.Actor.SimDescription.TeenOrBelow)
            {
                return false;
            }

            return base.ShouldAdd(bm, axisEffected, moodValue);
        }

        /// <summary>
        /// This animation plays on each successful blink. Script events from the BlinkingInAndOut
        /// state machine drive the fade: event 101 hides the Sim and event 102 shows it again.
        /// </summary>
        public class BlinkExist : Interaction<Sim, Sim>
        {
            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                StandardEntry();
                EnterStateMachine("BlinkingInAndOut", "Enter", "x");
                // The handlers are persistent rather than one-shot, so they stay registered for
                // the whole DoIExist animation.
                AddPersistentScriptEventHandler(101u, new SacsEventHandler(FadeOut));
                AddPersistentScriptEventHandler(102u, new SacsEventHandler(FadeIn));
                AnimateSim("DoIExist");
                StandardExit();
                return true;
            }

            private void FadeOut(StateMachineClient smc, IEvent evt)
            {
                Actor.SetOpacity(0f, BuffDoIEvenExist.FadeOutTime);
            }

            private void FadeIn(StateMachineClient smc, IEvent evt)
            {
                Actor.FadeIn(true, BuffDoIEvenExist.FadeInTime);
            }

            public override void Cleanup()
            {
                // Forces full visibility at once, so a Sim interrupted between the fade-out and
                // fade-in events is not left invisible.
                Actor.FadeIn(true, 0f);
                base.Cleanup();
            }

            [DoesntRequireTuning]
            private sealed class Definition : SoloSimInteractionDefinition<BlinkExist>,
                                               ISoloInteractionDefinition
            {
                private const string sLocalizationKey = "Gameplay/ActorSystems/BuffDoIEvenExist";

                private static string LocalizeString(string name, params object[] parameters)
                {
                    return Localization.LocalizeString("Gameplay/ActorSystems/BuffDoIEvenExist:" + name, parameters);
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return LocalizeString("BlinkingInAndOut", new object[0]);
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Always passes; the buff itself decides when the interaction is queued.
                    return (true);
                }
            }
        }

        public class DeathFromTravelSickness : Interaction<Sim, Sim>
        {
            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Plays the deathExit animation in the same state machine and fades the Sim out over
            /// 1.5 seconds on event 103. It kills the Sim with the Causality death type only after
            /// StandardExit.
            /// </summary>
            protected override bool Run()
            {
                StandardEntry();
                EnterStateMachine("BlinkingInAndOut", "Enter", "x");

                AddPersistentScriptEventHandler(103u, new SacsEventHandler(FadeOutDie));

                AnimateSim("deathExit");

                StandardExit();

                Actor.Kill(SimDescription.DeathType.Causality);

                return true;
            }

            private void FadeOutDie(StateMachineClient smc, IEvent evt)
            {
                Actor.SetOpacity(0f, 1.5f);
            }

            [DoesntRequireTuning]
            private sealed class Definition : SoloSimInteractionDefinition<DeathFromTravelSickness>,
                                               ISoloInteractionDefinition
            {
                private const string sLocalizationKey = "Gameplay/ActorSystems/BuffDoIEvenExist";

                private static string LocalizeString(string name, params object[] parameters)
                {
                    return Localization.LocalizeString("Gameplay/ActorSystems/BuffDoIEvenExist:" + name, parameters);
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return LocalizeString("DeathFromTravelSickness", new object[0]);
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return (true);
                }
            }
        }

        /// <summary>
        /// Each blink delay is this minimum plus a random share of the gap up to
        /// kMaxTimeBeforeBlinking.
        /// </summary>
        [Tunable, TunableComment("Range: Sim minutes.  Description:  Min time before possibly blinking - QRT.")]
        private static float kMinTimeBeforeBlinking = 10f;

        public static float MinTimeBeforeBlinking
        {
            get { return kMinTimeBeforeBlinking; }
        }

        [Tunable, TunableComment("Range: Sim minutes.  Description:  Max time before possibly blinking - QRT.")]
        private static float kMaxTimeBeforeBlinking = 20f;

        public static float MaxTimeBeforeBlinking
        {
            get { return kMaxTimeBeforeBlinking; }
        }

        /// <summary>
        /// Passed straight to RandomChance as a percentage, so 50 means about half of the alarm
        /// firings queue a blink.
        /// </summary>
        [Tunable, TunableComment("Percentage: 0-100 Description:  Percentage chance of blinking - QRT.")]
        private static float kPercentageChanceOfBlinking = 50f;

        public static float PercentageChanceOfBlinking
        {
            get { return kPercentageChanceOfBlinking; }
        }

        /// <summary>
        /// Used as the duration of the opacity fade to zero in BlinkExist; kFadeInTime is the
        /// matching fade back.
        /// </summary>
        [Tunable, TunableComment("Range: seconds:  time it takes to fade out sim - QRT.")]
        private static float kFadeOutTime = .30f;

        public static float FadeOutTime
        {
            get { return kFadeOutTime; }
        }

        [Tunable, TunableComment("Range: seconds:  time it takes to fade in sim - QRT.")]
        private static float kFadeInTime = .30f;

        public static float FadeInTime
        {
            get { return kFadeInTime; }
        }
    }
}
