/*
 * Makes a Sim older than a teen fade out and back in at random while the buff lasts. Adding the
 * buff stores the Sim on the instance and starts a randomly timed alarm. Each time the alarm
 * fires, DoBlink may queue the Blink interaction and then replaces itself with a new alarm, so the
 * chain continues until Dispose removes it when the buff is removed. Blink plays a short animation
 * whose script events drive the fade-out and fade-in. When the buff times out, the DoIEvenExist
 * buff is added.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffBlinkingInAndOutOfExistence : Buff
    {
        #region BuffInstance

        public class BuffInstanceBlinkingInAndOutOfExistence : BuffInstance
        {
            /// <summary>
            /// Set by OnAddition and used by DoBlink to queue interactions and manage alarms; Clone
            /// copies it, but not the alarm handle.
            /// </summary>
            public Sim mSim;
            public AlarmHandle mBlinkAlarm = AlarmHandle.kInvalidHandle;

            #region BuffInstance Overrides

            private BuffInstanceBlinkingInAndOutOfExistence()
            {
            }

            public BuffInstanceBlinkingInAndOutOfExistence(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                return new BuffInstanceBlinkingInAndOutOfExistence(mBuff, mBuffGuid, mEffectValue, mTimeoutCount) { mSim = this.mSim };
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
            /// With the default of 50 percent, about half of the alarm firings queue a Blink as the
            /// Sim's next interaction at autonomous priority.
            /// </summary>
            public void DoBlink()
            {
                if (RandomUtil.RandomChance(PercentageChanceOfBlinking))
                    mSim.InteractionQueue.AddNext(Blink.Singleton.CreateInstance(mSim, mSim,
                        new InteractionPriority(InteractionPriorityLevel.Autonomous), true, true));
                // The old alarm is removed before the next one is scheduled, so each instance has
                // only one live blink alarm.
                mSim.RemoveAlarm(mBlinkAlarm);
                // The delay is GetFloat(max - min) + min. With the defaults of 10 and 20 this is
                // GetFloat(10) + 10, which gives 10 plus a random part of up to 10 Sim minutes.
                mBlinkAlarm = mSim.AddAlarm(RandomUtil.GetFloat(MaxTimeBeforeBlinking - MinTimeBeforeBlinking) + MinTimeBeforeBlinking,
                    TimeUnit.Minutes, new AlarmTimerCallback(DoBlink), "Buff Blinking In And Out Of Existence: Time until next blink", AlarmType.DeleteOnReset);
            }
            #endregion
        }
        #endregion

        #region TunableValues

        /// <summary>
        /// Min and max bound the random delay between blink chances. The percentage goes to
        /// RandomChance on each alarm, and the two fade times are the seconds passed to the opacity
        /// calls in Blink.
        /// </summary>
        [TunableComment("Range: Sim minutes.  Description:  Min time before possibly blinking - KTM.")]
        [Tunable]
        static private float kMinTimeBeforeBlinking = 10;
        [TunableComment("Range: Sim minutes.  Description:  Max time before possibly blinking - KTM.")]
        [Tunable]
        static private float kMaxTimeBeforeBlinking = 20;
        [TunableComment("Percentage: 0-100 Description:  Percentage chance of blinking - KTM.")]
        [Tunable]
        static private float kPercentageChanceOfBlinking = 50;
        [TunableComment("Range: seconds:  time it takes to fade out sim - KTM.")]
        [Tunable]
        static private float kFadeOutTime = .3f;
        [TunableComment("Range: seconds:  time it takes to fade in sim - KTM.")]
        [Tunable]
        static private float kFadeInTime = .3f;
        #endregion

        #region Blink
        public class Blink : Interaction<Sim, Sim>
        {
            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Handler for script event 101: drops the Sim's opacity to zero over FadeOutTime.
            /// </summary>
            private void FadeOut(StateMachineClient smc, IEvent evt)
            {
                this.Actor.SetOpacity(0f, BuffBlinkingInAndOutOfExistence.FadeOutTime);
            }

            /// <summary>
            /// Handler for script event 102: fades the Sim back in over FadeInTime.
            /// </summary>
            private void FadeIn(StateMachineClient smc, IEvent evt)
            {
                this.Actor.FadeIn(true, BuffBlinkingInAndOutOfExistence.FadeInTime);
            }

            [DoesntRequireTuning]
            private sealed class Definition : SoloSimInteractionDefinition<Blink>, ISoloInteractionDefinition
            {
                private const string sLocalizationKey = "Gameplay/ActorSystems/BuffBlinkingInAndOutOfExistence";
                private static string LocalizeString(string name, params object[] parameters)
                {
                    // Builds the full key by joining the localization path and the entry name with
                    // a colon, for example the path followed by ":BlinkingInAndOut".
                    return Localization.LocalizeString("Gameplay/ActorSystems/BuffBlinkingInAndOutOfExistence:" + name, parameters);
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return LocalizeString("BlinkingInAndOut", new object[0]);
                }

                /// <summary>
                /// Always passes; whether a Sim blinks is decided by the buff's alarm and DoBlink.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                StandardEntry();
                EnterStateMachine("BlinkingInAndOut", "Enter", "x");
                // The handlers are registered before the Exit animation plays, so events 101 and
                // 102 raised during that animation reach FadeOut and FadeIn.
                base.AddPersistentScriptEventHandler(101u, new SacsEventHandler(FadeOut));
                base.AddPersistentScriptEventHandler(102u, new SacsEventHandler(FadeIn));
                AnimateSim("Exit");
                StandardExit();
                return true;
            }

            /// <summary>
            /// Restores full opacity at once, so a Blink that is cut short between the two events
            /// does not leave the Sim invisible.
            /// </summary>
            public override void Cleanup()
            {
                Actor.FadeIn(true, 0f);
                base.Cleanup();
            }
        }
        #endregion

        #region Buff Overrides

        public BuffBlinkingInAndOutOfExistence(Buff.BuffData info)
            : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceBlinkingInAndOutOfExistence(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // If the cast fails, the instance gets no Sim and no alarm, so DoBlink is never
            // scheduled.
            BuffInstanceBlinkingInAndOutOfExistence biwr = bi as BuffInstanceBlinkingInAndOutOfExistence;
            if (biwr != null)
            {
                biwr.mSim = bm.Actor;
                biwr.mBlinkAlarm = biwr.mSim.AddAlarm(RandomUtil.GetFloat(MaxTimeBeforeBlinking - MinTimeBeforeBlinking) + MinTimeBeforeBlinking,
                    TimeUnit.Minutes, new AlarmTimerCallback(biwr.DoBlink), "Buff Blinking In And Out Of Existence: Time until next blink", AlarmType.DeleteOnReset);
            }
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            bi.Dispose(bm);
        }

        public override void OnTimeout(BuffManager bm, BuffInstance bi, Buff.OnTimeoutReasons reason)
        {
            bm.Actor.BuffManager.AddElement(BuffNames.DoIEvenExist, Origin.FromTimePortal);
        }

        /// <summary>
        /// Teens and younger never get this buff; all other Sims go on to the base checks.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if (bm.Actor.SimDescription.TeenOrBelow)
                return false;
            return base.ShouldAdd(bm, axisEffected, moodValue);
        }

        public static float MinTimeBeforeBlinking
        {
            get { return kMinTimeBeforeBlinking; }
        }

        public static float MaxTimeBeforeBlinking
        {
            get { return kMaxTimeBeforeBlinking; }
        }

        public static float PercentageChanceOfBlinking
        {
            get { return kPercentageChanceOfBlinking; }
        }

        public static float FadeOutTime
        {
            get { return kFadeOutTime; }
        }

        public static float FadeInTime
        {
            get { return kFadeInTime; }
        }
        #endregion
    }
}
