/*
 * Turns a Sim into a lightning target while the buff lasts. Adding it removes the cloudy, giddy
 * and not-so-healthy-glow buffs, stores the Sim on the instance and starts an alarm on a fixed
 * interval. Each firing of DoLightning queues the Lightning interaction when a chance roll
 * succeeds and the Sim is outdoors, then re-arms the alarm until removal disposes the instance.
 * The strike plays an effect, a thunder sound and an animation, shakes the camera and runs the pet
 * startle check. On an animation event it adds the charged-with-disaster and singed buffs.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Queries=Sims3.Gameplay.Queries;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.TimeTravel;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffLightningMagnet : Buff
    {

        public class BuffInstanceLightningMagnet : BuffInstance
        {
            public Sim mSim;
            /// <summary>
            /// Stays kInvalidHandle until OnAddition schedules the first bolt, and goes back to it
            /// in Dispose.
            /// </summary>
            public AlarmHandle mLightningAlarm = AlarmHandle.kInvalidHandle;

            public BuffInstanceLightningMagnet() { }
            public BuffInstanceLightningMagnet(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                // The copy keeps the Sim but starts without an alarm.
                return new BuffInstanceLightningMagnet(mBuff, mBuffGuid, mEffectValue, mTimeoutCount)
                {
                    mSim = mSim
                };
            }

            public override void Dispose(BuffManager bm)
            {
                if (mLightningAlarm != AlarmHandle.kInvalidHandle)
                {
                    bm.Actor.RemoveAlarm(mLightningAlarm);
                    mLightningAlarm = AlarmHandle.kInvalidHandle;
                }
            }

            public void DoLightning()
            {
                // Both conditions must hold. With the default 10 percent and a 30-minute interval,
                // an outdoor Sim is struck on about one check in ten, roughly once every five Sim
                // hours.
                if (RandomUtil.RandomChance(ChanceOfBeingHitByLightning) && mSim.RoomId == 0)   // Room not zero means sim is inside
                {
                    mSim.InteractionQueue.AddNext(Lightning.Singleton.CreateInstance(mSim, mSim, new InteractionPriority(InteractionPriorityLevel.Autonomous), true, false));
                }

                mSim.RemoveAlarm(mLightningAlarm);
                // Unlike the giddy and blinking buffs, the interval here is fixed rather than
                // random.
                mLightningAlarm = mSim.AddAlarm(TimeTilNextBolt, TimeUnit.Minutes, new AlarmTimerCallback(DoLightning), "Buff Lightning Magnet: Time until next bolt", AlarmType.DeleteOnReset);

            }
        }

        public BuffLightningMagnet(BuffData info) : 
            base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceLightningMagnet(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // Same exclusivity as BuffCloudy and BuffGiddy: adding this buff removes those two
            // along with the not-so-healthy glow.
            bm.RemoveElement(BuffNames.Cloudy);
            bm.RemoveElement(BuffNames.Giddy);
            bm.RemoveElement(BuffNames.NotSoHealthyGlow);

            BuffInstanceLightningMagnet biLightning = bi as BuffInstanceLightningMagnet;
            if (biLightning != null)
            {
                biLightning.mSim = bm.Actor;
                // The first bolt check happens TimeTilNextBolt Sim minutes after the buff is
                // added, not immediately.
                biLightning.mLightningAlarm = biLightning.mSim.AddAlarm(TimeTilNextBolt, TimeUnit.Minutes, new AlarmTimerCallback(biLightning.DoLightning), "Buff Lightning Magnet: Time until next bolt", AlarmType.DeleteOnReset);
            }
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            // Removes the bolt alarm through the instance's Dispose.
            bi.Dispose(bm);
        }

        public class Lightning : Interaction<Sim, Sim>
        {
            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            public VisualEffect LightningFx;

            protected override bool Run()
            {
                StandardEntry();

                // The dystopia world gets its own strike effect and thunder sound; every other
                // world uses the default pair.
                if (CauseEffectService.IsDystopiaWorld)
                {
                    LightningFx = VisualEffect.Create("ep11LightningHit_main");
                }
                else
                {
                    LightningFx = VisualEffect.Create("ep8LightningHit");
                }

                // The effect is placed at the Sim's position at the start of the interaction and
                // fired once, so it does not follow the Sim.
                LightningFx.SetPosAndOrient(Actor.Position, Vector3.UnitX, Vector3.UnitY);
                LightningFx.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);

                if (CauseEffectService.IsDystopiaWorld)
                {
                    Audio.StartSound("thunder_future", Actor.Position);
                }
                else
                {
                    Audio.StartSound("thunder_near", Actor.Position);
                }
                
                EnterStateMachine("LightningMagnet", "Enter", "x");
                // Event 747 from the LightningMagnet animation adds the buffs, so they land at the
                // moment of the strike rather than when the interaction starts. As a one-shot
                // handler it runs at most once per strike.
                AddOneShotScriptEventHandler(747u, new SacsEventHandler(SingeSim));
                AnimateSim("Exit");
                // The camera shake and the pet startle check run after the animation has finished.
                CameraController.Shake(kLightningSimCameraShakeIntensity, kLightningSimCameraShakeDuration);
                PetStartleBehavior.CheckForStartle(Actor, StartleType.Lightning);
                StandardExit();

                return true;
            }

            public void SingeSim(StateMachineClient sender, IEvent evt)
            {
                // BuffChargedWithDisaster.ShouldAdd rejects toddlers and younger, so a toddler
                // struck here does not receive that buff.
                Actor.BuffManager.AddElement(BuffNames.ChargedWithDisaster, Origin.FromLightning);
                Actor.BuffManager.AddElement(BuffNames.Singed, Origin.FromLightning);
            }
            

            [DoesntRequireTuning]
            private sealed class Definition : SoloSimInteractionDefinition<Lightning>,
                                               ISoloInteractionDefinition
            {
                private const string sLocalizationKey = "Gameplay/ActorSystems/BuffLightningMagnet";

                private static string LocalizeString(string name, params object[] parameters)
                {
                    return Localization.LocalizeString("Gameplay/ActorSystems/BuffLightningMagnet:" + name, parameters);
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return LocalizeString("Lightning", new object[0]);
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Passes only for a Sim targeting itself autonomously, which is how
                    // DoLightning queues it.
                    if (a == target)
                    {
                        return isAutonomous;

                    }

                    return false;
                }
            }
        }

        /// <summary>
        /// Fixed delay in Sim minutes between bolt checks, used both for the first alarm and for
        /// every re-arm.
        /// </summary>
        [Tunable, TunableComment("Range: Sim minutes:  How often in sim minutes Sim will get hit by lightning - QRT.")]
        private static float kTimeTilNextBolt = 30f;

        public static float TimeTilNextBolt
        {
            get { return kTimeTilNextBolt; }
        }

        /// <summary>
        /// Percent chance per check, on a 0 to 100 scale, applied only while RoomId is zero.
        /// </summary>
        [Tunable, TunableComment("Range: float - percentage chance of a sim being hit by lightning while outside - QRT")]
        private static float kChanceOfBeingHitByLightning = 10f;

        public static float ChanceOfBeingHitByLightning
        {
            get { return kChanceOfBeingHitByLightning; }
        }

        /// <summary>
        /// Passed with kLightningSimCameraShakeDuration to CameraController.Shake after each
        /// strike.
        /// </summary>
        [Tunable, TunableComment("Range: float 0-1. Description:  When lightning strikes a sim, camera will shake with this intensity - QRT")]
        private static float kLightningSimCameraShakeIntensity = .3f;

        [Tunable, TunableComment("Range: positive floats in sim minutes. Description:  When lightning strikes a sim, the camera will shake for this duration. - QRT")]
        private static float kLightningSimCameraShakeDuration = 2f;
    }
}
