/*
 * Makes a Sim older than a toddler vomit a rainbow from time to time while the buff lasts. Adding
 * the buff stores the Sim on the instance and starts a randomly timed alarm. Each time the alarm
 * fires, DoVomitRainbow may queue VomitRainbow and then schedules the next alarm, until Dispose
 * removes it when the buff is removed. VomitRainbow walks the Sim to a nearby spot marked by a
 * temporary object and then plays the rainbow animation.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffWretchingRainbows : Buff
    {
        #region BuffInstance

        public class BuffInstanceWretchingRainbows : BuffInstance
        {
            /// <summary>
            /// Set by OnAddition and used by DoVomitRainbow to queue interactions and manage
            /// alarms; Clone copies it, but not the alarm handle.
            /// </summary>
            public Sim mSim;
            public AlarmHandle mVomitAlarm = AlarmHandle.kInvalidHandle;

            #region BuffInstance Overrides

            private BuffInstanceWretchingRainbows()
            {
            }

            public BuffInstanceWretchingRainbows(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                return new BuffInstanceWretchingRainbows(mBuff, mBuffGuid, mEffectValue, mTimeoutCount) { mSim=this.mSim};
            }

            public override void Dispose(BuffManager bm)
            {
                if (mVomitAlarm != AlarmHandle.kInvalidHandle)
                {
                    bm.Actor.RemoveAlarm(mVomitAlarm);
                    mVomitAlarm = AlarmHandle.kInvalidHandle;
                }
            }

            public void DoVomitRainbow()
            {
                // With the default of 50 percent, about half of the firings queue VomitRainbow as
                // the next interaction at autonomous priority.
                if (RandomUtil.RandomChance(PercentageChanceOfVomitingARainbow))
                    mSim.InteractionQueue.AddNext(VomitRainbow.Singleton.CreateInstance(mSim, mSim,
                        new InteractionPriority(InteractionPriorityLevel.Autonomous), true, true));
                // The old alarm is removed first, so each instance has only one live vomit alarm.
                mSim.RemoveAlarm(mVomitAlarm);
                // The delay is GetFloat(max - min) + min; the defaults of 10 and 20 give 10 plus a
                // random part of up to 10 Sim minutes.
                mVomitAlarm = mSim.AddAlarm(RandomUtil.GetFloat(MaxTimeBeforeVomitingARainbow - MinTimeBeforeVomitingARainbow) + MinTimeBeforeVomitingARainbow,
                    TimeUnit.Minutes, new AlarmTimerCallback(DoVomitRainbow), "Buff Wretching Rainbows: Time until next vomit rainbow", AlarmType.DeleteOnReset);
            }
            #endregion
        }
        #endregion

        #region TunableValues

        /// <summary>
        /// Min and max bound the random delay between chances, and the percentage goes to
        /// RandomChance each time the alarm fires.
        /// </summary>
        [TunableComment("Range: Sim minutes.  Description:  Min time before possibly wretching a rainbow - KTM.")]
        [Tunable]
        static private float kMinTimeBeforeVomitingARainbow = 10;
        [TunableComment("Range: Sim minutes.  Description:  Max time before possibly wretching a rainbow - KTM.")]
        [Tunable]
        static private float kMaxTimeBeforeVomitingARainbow = 20;
        [TunableComment("Percentage: 0-100 Description:  Percentage chance of wretching a rainbow - KTM.")]
        [Tunable]
        static private float kPercentageChanceOfVomitingARainbow = 50;
        #endregion

        #region VomitRainbow
        public class VomitRainbow : Interaction<Sim, Sim>
        {
            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                StandardEntry();
                // A ReservedTile object is placed at a good location near the Sim to mark the
                // target spot. If none can be placed, the interaction exits and returns false.
                World.FindGoodLocationParams fglp = new World.FindGoodLocationParams(Actor.Position);
                IGameObject rtile = GlobalFunctions.CreateAtGoodLocation("ReservedTile", null, fglp);
                if (rtile==null)
                {
                    StandardExit();
                    return false;
                }
                Route route = Actor.CreateRoute();
                // The tile is excluded from route planning so the Sim can route onto its position,
                // and a radial range of 0 to 0 targets that exact point.
                route.AddObjectToIgnoreForRoute(rtile.ObjectId);
                route.PlanToPointRadialRange(rtile, rtile.Position, 0f, 0f);
                Actor.DoRoute(route);
                // The tile is destroyed whether or not the route succeeded, since it only marked
                // the destination.
                rtile.Destroy();
                EnterStateMachine("VomitRainbow", "Enter", "x");
                AnimateSim("Exit");
                StandardExit();
                return true;
            }

            [DoesntRequireTuning]
            private sealed class Definition : SoloSimInteractionDefinition<VomitRainbow>, ISoloInteractionDefinition
            {
                private const string sLocalizationKey = "Gameplay/ActorSystems/BuffWretchingRainbows";
                private static string LocalizeString(string name, params object[] parameters)
                {
                    return Localization.LocalizeString("Gameplay/ActorSystems/BuffWretchingRainbows:" + name, parameters);
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return LocalizeString("VomitRainbow", new object[0]);
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Passes only when the Sim targets itself, and only for autonomous runs; a run
                    // that is not autonomous fails.
                    if (a == target)
                        return isAutonomous;
                    return false;
                }
            }
        }
        #endregion

        #region Buff Overrides

        public BuffWretchingRainbows(Buff.BuffData info)
            : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceWretchingRainbows(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            BuffInstanceWretchingRainbows biwr = bi as BuffInstanceWretchingRainbows;
            if (biwr != null)
            {
                biwr.mSim = bm.Actor;
                // Starts the first alarm; every later alarm is scheduled by DoVomitRainbow.
                biwr.mVomitAlarm = biwr.mSim.AddAlarm(RandomUtil.GetFloat(MaxTimeBeforeVomitingARainbow - MinTimeBeforeVomitingARainbow) + MinTimeBeforeVomitingARainbow,
                    TimeUnit.Minutes, new AlarmTimerCallback(biwr.DoVomitRainbow), "Buff Wretching Rainbows: Time until next vomit rainbow", AlarmType.DeleteOnReset);
            }
        }

        /// <summary>
        /// Toddlers and younger never get this buff; all other Sims go on to the base checks.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if (bm.Actor.SimDescription.ToddlerOrBelow)
                return false;
            return base.ShouldAdd(bm, axisEffected, moodValue);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            bi.Dispose(bm);
        }

        public static float MinTimeBeforeVomitingARainbow
        {
            get { return kMinTimeBeforeVomitingARainbow; }
        }

        public static float MaxTimeBeforeVomitingARainbow
        {
            get { return kMaxTimeBeforeVomitingARainbow; }
        }

        public static float PercentageChanceOfVomitingARainbow
        {
            get { return kPercentageChanceOfVomitingARainbow; }
        }
        #endregion
    }
}
