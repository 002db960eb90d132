/*
 * Makes a Sim giggle at random intervals while the buff lasts. Adding it removes the cloudy,
 * lightning magnet and not-so-healthy-glow buffs, stores the Sim on the instance and starts an
 * alarm. Each firing of DoGiggle rolls a chance to queue the Giggle interaction, then re-arms
 * itself with a new random delay. This repeats until removal disposes the instance and clears the
 * alarm. The Giggle interaction only plays a short animation.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.Objects.Decorations;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffGiddy : Buff
    {
        public BuffGiddy(BuffData info)
            : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceGiddy(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // Keeps the weather-style buffs apart: each of cloudy, giddy and lightning magnet
            // removes the others when it is added.
            bm.RemoveElement(BuffNames.Cloudy);
            bm.RemoveElement(BuffNames.LightningMagnet);
            bm.RemoveElement(BuffNames.NotSoHealthyGlow);

            BuffInstanceGiddy bigiddy = bi as BuffInstanceGiddy;

            // The cast fails only if the manager passed some other instance type, and in that case
            // no alarm is started.
            if (bigiddy != null)
            {
                bigiddy.mSim = bm.Actor;
                // Uses the same delay formula as the blinking buff, the minimum plus a random
                // share of the gap. With the defaults that is between 10 and 20 Sim minutes.
                bigiddy.mGiggleAlarm = bigiddy.mSim.AddAlarm(RandomUtil.GetFloat(MaxTimeBeforeGiggling - MinTimeBeforeGiggling) + MinTimeBeforeGiggling, TimeUnit.Minutes, new AlarmTimerCallback(bigiddy.DoGiggle), "Buff Giddy: Time until next giggle", AlarmType.DeleteOnReset);
            }
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            // Disposing the instance is what removes the giggle alarm; without it DoGiggle would
            // keep rescheduling.
            bi.Dispose(bm);
        }

        public class BuffInstanceGiddy : BuffInstance
        {
            public Sim mSim;
            public AlarmHandle mGiggleAlarm = AlarmHandle.kInvalidHandle;

            private BuffInstanceGiddy() { }
            public BuffInstanceGiddy(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                // The copy keeps the Sim but not the alarm handle, which starts invalid.
                return new BuffInstanceGiddy(mBuff, mBuffGuid, mEffectValue, mTimeoutCount)
                {
                    mSim = mSim
                };
            }

            public override void Dispose(BuffManager bm)
            {
                // Only a live handle is removed, and resetting it afterwards makes repeated
                // Dispose calls harmless.
                if (mGiggleAlarm != AlarmHandle.kInvalidHandle)
                {
                    bm.Actor.RemoveAlarm(mGiggleAlarm);
                    mGiggleAlarm = AlarmHandle.kInvalidHandle;
                }
            }

            public void DoGiggle()
            {
                // With the default 50 percent, roughly half of the alarm firings queue a giggle.
                if (RandomUtil.RandomChance(PercentageChanceOfGiggling))
                {
                    mSim.InteractionQueue.AddNext(Giggle.Singleton.CreateInstance(mSim, mSim, new InteractionPriority(InteractionPriorityLevel.Autonomous), true, false));
                }

                // Replaces the fired alarm with a new one, so mGiggleAlarm names the pending alarm
                // that Dispose must remove.
                mSim.RemoveAlarm(mGiggleAlarm);
                mGiggleAlarm = mSim.AddAlarm(RandomUtil.GetFloat(MaxTimeBeforeGiggling - MinTimeBeforeGiggling) + MinTimeBeforeGiggling, TimeUnit.Minutes, new AlarmTimerCallback(DoGiggle), "Buff Giddy: Time until next giggle", AlarmType.DeleteOnReset);

            }
        }

        public class Giggle : Interaction<Sim, Sim>
        {
            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Plays the GiddyGiggle state machine from Enter to Exit with no script events.
            /// </summary>
            protected override bool Run()
            {
                StandardEntry();
                EnterStateMachine("GiddyGiggle", "Enter", "x");
                AnimateSim("Exit");
                StandardExit();
                return true;
            }

            [DoesntRequireTuning]
            private sealed class Definition : SoloSimInteractionDefinition<Giggle>,
                                               ISoloInteractionDefinition
            {
                private const string sLocalizationKey = "Gameplay/ActorSystems/BuffGiddy";

                private static string LocalizeString(string name, params object[] parameters)
                {
                    return Localization.LocalizeString("Gameplay/ActorSystems/BuffGiddy:" + name, parameters);
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return LocalizeString("Giggle", new object[0]);
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Only a Sim targeting itself autonomously passes, which matches how DoGiggle
                    // queues it.
                    if (a == target)
                    {
                        return isAutonomous;
                    }

                    return false;
                }
            }
        }

        /// <summary>
        /// Lower bound of the giggle delay in Sim minutes; kMaxTimeBeforeGiggling is the upper
        /// bound.
        /// </summary>
        [Tunable, TunableComment("Range: Sim minutes.  Description:  Min time before possibly giggling - QRT.")]
        private static float kMinTimeBeforeGiggling = 10f;

        public static float MinTimeBeforeGiggling
        {
            get { return kMinTimeBeforeGiggling; }
        }

        [Tunable, TunableComment("Range: Sim minutes.  Description:  Max time before possibly giggling - QRT.")]
        private static float kMaxTimeBeforeGiggling = 20f;

        public static float MaxTimeBeforeGiggling
        {
            get { return kMaxTimeBeforeGiggling; }
        }

        /// <summary>
        /// Read by DoGiggle as a 0 to 100 chance per alarm firing.
        /// </summary>
        [Tunable, TunableComment("Percentage: 0-100 Description:  Percentage chance of giggling - QRT.")]
        private static float kPercentageChanceOfGiggling = 50f;

        public static float PercentageChanceOfGiggling
        {
            get { return kPercentageChanceOfGiggling; }
        }
    }
}
