/*
 * Implements a buff that makes a sim break down again and again while it lasts. The time between
 * breakdowns depends on its Maintenence motive. On addition, the buff stores the sim's id, starts
 * five smoke effects on body joints and sets a one-shot alarm. When the alarm fires, DoMalfunction
 * queues the Malfunction interaction and sets the next alarm. The chain goes on until removal,
 * when Dispose removes the alarm and stops and disposes the effects. The Malfunction interaction
 * plays an enter/exit animation, shows a broken-down balloon and sends a broke-down event.
 */
using System;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffMalfunctioning : Buff
    {
        public BuffMalfunctioning(Buff.BuffData info) : base(info)
        {         
        }

        public class BuffInstanceMalfunctioning : BuffInstance
        {
            /// <summary>
            /// Matches the five joints that OnAddition fills, and bounds the cleanup loop in
            /// Dispose.
            /// </summary>
            private static int NUMEFFECTS = 5;


            /// <summary>
            /// Lets DoMalfunction find the sim again through SimDescription.Find, since it is an
            /// alarm callback and receives no BuffManager.
            /// </summary>
            public ulong mSimID = 0x0;
            public AlarmHandle mMalfunctionAlarm = AlarmHandle.kInvalidHandle;
            public VisualEffect[] SmokeEffects = new VisualEffect[NUMEFFECTS];

            public BuffInstanceMalfunctioning()
            {
            }
            public BuffInstanceMalfunctioning(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) 
                : base (buff, buffGuid, effectValue, timeoutCount)
            {
            }
            public override BuffInstance Clone()
            {
                // Only the sim id is copied. The copy has no alarm and no effects until OnAddition
                // sets them up.
                return new BuffInstanceMalfunctioning(mBuff, mBuffGuid, mEffectValue, mTimeoutCount)
                {
                    mSimID = this.mSimID
                };
            }
            public override void Dispose(BuffManager bm)
            {
                // The handle is reset after removal, so calling Dispose twice removes the alarm
                // only once.
                if (mMalfunctionAlarm != AlarmHandle.kInvalidHandle)
                {
                    bm.Actor.RemoveAlarm(mMalfunctionAlarm);
                    mMalfunctionAlarm = AlarmHandle.kInvalidHandle;
                }

                for (int i = 0; i < NUMEFFECTS; i++)
                {
                    // Null slots are skipped, so an instance that was never added can be disposed.
                    if (SmokeEffects[i] != null)
                    {
                        SmokeEffects[i].Stop ();
                        SmokeEffects[i].Dispose ();
                        SmokeEffects[i] = null;
                    }
                }
            }


            public void DoMalfunction()
            {
                SimDescription sd = SimDescription.Find(mSimID);

                // If the sim can't be found or isn't instantiated, no new alarm is set and the
                // malfunction chain stops.
                if ((sd != null) && (sd.CreatedSim != null)) 
                {
                    Sim sim = sd.CreatedSim;

                    // Queued at High priority, unless an equal interaction is already queued.
                    sim.InteractionQueue.AddAfterCheckingForDuplicates(Malfunction.Singleton.CreateInstance(sim, sim, new InteractionPriority(InteractionPriorityLevel.High), true, false));

                    // Clears the alarm that just fired before its handle is replaced below.
                    sim.RemoveAlarm(mMalfunctionAlarm);

                    // Defaults to -80 when motives are unavailable, which gives the 10 minute
                    // low-frequency interval.
                    float maintainanceVal = -80;
                    Motive mainTenence;
                    if (sim.Motives != null)
                    {
                        mainTenence = sim.Motives.GetMotive(CommodityKind.Maintenence);
                        if (mainTenence != null)
                        {
                            maintainanceVal = mainTenence.Value;
                        }
                    }

                    // Maps maintenance to a step count: -100 gives 0, -80 gives 1 and 0 gives 5.
                    // Values below -100 go negative and are clamped to 0 below.
                    float timeTillMalfunction = ((-100 - maintainanceVal) / -20);
                    if (timeTillMalfunction < 0)
                    {
                        timeTillMalfunction = 0;
                    }

                    // Example with 5 and 10: 0 steps gives 5 minutes, 1 step gives 5 - 1×(5 - 10)
                    // = 10, and 5 steps (maintenance 0) gives 30. Better maintenance means rarer
                    // breakdowns.
                    timeTillMalfunction = kMotiveBasedHighFrequency - (timeTillMalfunction * (kMotiveBasedHighFrequency - kMotiveBasedLowFrequency));

                    // Shifts the delay by -half the variance plus a random value up to the
                    // variance. At the default of 2, the delay moves between -1 and +1 minute.
                    timeTillMalfunction += ( (-VarianceTimeBetweenTwitchAndSpark*.5f) + (RandomUtil.GetFloat( VarianceTimeBetweenTwitchAndSpark)));
                    // Re-arms itself with this method as the callback, which keeps the chain going
                    // until Dispose removes the handle.
                    mMalfunctionAlarm = sim.AddAlarm( timeTillMalfunction, TimeUnit.Minutes, DoMalfunction, "Buff Malfunction: Time until next malfunction", AlarmType.DeleteOnReset);
                }
            }
        }



        public class Malfunction : Interaction<Sim, Sim>
        {
            const string sLocalizationKey = "Gameplay/ActorSystems/BuffMalfunctioning/Malfunction";

            public static readonly ISoloInteractionDefinition Singleton = new Definition();
            [DoesntRequireTuning]
            private sealed class Definition : SoloSimInteractionDefinition<Malfunction>, ISoloInteractionDefinition
            {
                const string sLocalizationKey = "Gameplay/ActorSystems/BuffMalfunctioning/Malfunction";

                static string LocalizeString(string name, params object[] parameters)
                {
                    return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return LocalizeString("Malfunction");
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a.CurrentInteraction != null) // Don't interrupt important interactions, like maintenance or recharging.
                    {
                        // Refuses to start while the sim is doing something that restores
                        // maintenance or battery power.
                        if ((a.CurrentInteraction.SatisfiesCommodity(CommodityKind.Maintenence) || (a.CurrentInteraction.SatisfiesCommodity(CommodityKind.BatteryPower))))
                        {
                            return false;
                        }
                    }

                    if (a == target)
                    {
                        // Passes only when the actor targets itself and the request is autonomous.
                        return isAutonomous;
                    }

                    return false;
                }
            }

            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
            }

            protected override bool Run()
            {
                StandardEntry();

                // The state machine is entered in the order Acquire, auto parameter,
                // SetActorAndEnter and "Exit". StandardEntry and StandardExit bracket the whole
                // sequence.
                AcquireStateMachine("Malfunction");

                // Selects the HoverBot variant of the animation when the actor has that trait.
                UseAutoParameter(TraitNames.HoverBot);

                SetActorAndEnter("x", Actor, "Enter");

                ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.BalloonData("ep11_balloon_broken_down_bot");
                if (data != null)
                {
                    data.mPriority = ThoughtBalloonPriority.High;
                    data.BalloonType = ThoughtBalloonTypes.kScreamBalloon;
                    data.LowAxis = ThoughtBalloonAxis.kDislike;
                    Actor.ThoughtBalloonManager.ShowBalloon(data);
                }


                // Sent once per breakdown, between the enter and exit animations.
                EventTracker.SendEvent( EventTypeId.kBrokeDown, Actor);

                AnimateSim("Exit");

                StandardExit();

                return true;
            }

        }

        #region Overrides

        public override void  OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {

            // Instances of another type get no alarm or effects.
            BuffInstanceMalfunctioning bim = bi as BuffInstanceMalfunctioning;

            if (bim != null)
            {
                // Store the needed info
                bim.mSimID = bm.Actor.SimDescription.SimDescriptionId;

                #region Setup the alarm initially.
                // Same timing formula as DoMalfunction. The first breakdown follows the sim's
                // maintenance at the moment of addition.
                float maintainanceVal = -80;
                Motive mainTenence;
                if (bm.Actor.Motives != null)
                {
                    mainTenence = bm.Actor.Motives.GetMotive(CommodityKind.Maintenence);
                    if (mainTenence != null)
                    {
                        maintainanceVal = mainTenence.Value;
                    }
                }

                float timeTillMalfunction = ((-100 - maintainanceVal) / -20);
                if (timeTillMalfunction < 0)
                {
                    timeTillMalfunction = 0;
                }


                timeTillMalfunction = kMotiveBasedHighFrequency - (timeTillMalfunction * (kMotiveBasedHighFrequency - kMotiveBasedLowFrequency));

                timeTillMalfunction += ((-VarianceTimeBetweenTwitchAndSpark * .5f) + (RandomUtil.GetFloat(VarianceTimeBetweenTwitchAndSpark)));
                // Bound to this instance's DoMalfunction, which reads mSimID, so mSimID must be
                // set first.
                bim.mMalfunctionAlarm = bm.Actor.AddAlarm(timeTillMalfunction, TimeUnit.Minutes, bim.DoMalfunction, "Buff Malfunction: Time until next malfunction", AlarmType.DeleteOnReset);
                #endregion

                //Setup the FX
                bim.SmokeEffects[0] = VisualEffect.Create("ep11BuffMalfunction_main");
                bim.SmokeEffects[0].ParentTo(bm.Actor, Sim.FXJoints.LeftForearm);
                bim.SmokeEffects[0].Start();

                bim.SmokeEffects[1] = VisualEffect.Create("ep11BuffMalfunction_main");
                bim.SmokeEffects[1].ParentTo(bm.Actor, Sim.FXJoints.LeftCalf);
                bim.SmokeEffects[1].Start();

                bim.SmokeEffects[2] = VisualEffect.Create("ep11BuffMalfunction_main");
                bim.SmokeEffects[2].ParentTo(bm.Actor, Sim.FXJoints.RightThighFront);
                bim.SmokeEffects[2].Start();

                bim.SmokeEffects[3] = VisualEffect.Create("ep11BuffMalfunction_main");
                bim.SmokeEffects[3].ParentTo(bm.Actor, Sim.FXJoints.Spine2);
                bim.SmokeEffects[3].Start();

                bim.SmokeEffects[4] = VisualEffect.Create("ep11BuffMalfunction_main");
                bim.SmokeEffects[4].ParentTo(bm.Actor, Sim.FXJoints.Head);
                bim.SmokeEffects[4].Start();
            }
        }

        public override BuffInstance CreateBuffInstance()
        {
            BuffInstanceMalfunctioning buff = new BuffInstanceMalfunctioning(this, BuffGuid, EffectValue, TimeoutSimMinutes);

            return buff;
        }
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            // Cleanup is done by the instance's Dispose. base.OnRemoval isn't called here.
            bi.Dispose(bm);
        }
        #endregion
        #region Tunables        
        
        /// <summary>
        /// Read-only accessor for the tunable, used by both timing calculations.
        /// </summary>
        public static float VarianceTimeBetweenTwitchAndSpark
        {
            get { return kVarianceTimeBetweenTwitchAndSpark; }
        }
        [Tunable]
        [TunableComment("Range: Sim minutes.  Description:  random variance added to the malfunction ocurrance")]
        static float kVarianceTimeBetweenTwitchAndSpark = 2f;
        public static float MotiveBasedLowFrequency
        {
            get { return kMotiveBasedLowFrequency; }
        }
        /// <summary>
        /// Interval used at maintenance -80 (one step). Steps above 1 push the interval past this
        /// value.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Sim minutes.  Description:  Frequency of malfunction when maintence motive is at -80")]
        static float kMotiveBasedLowFrequency = 10f;

        public static float MotiveBasedHighFrequency
        {
            get { return kMotiveBasedHighFrequency; }
        }
        /// <summary>
        /// Interval used at maintenance -100 and below (zero steps).
        /// </summary>
        [Tunable]
        [TunableComment("Range: Sim minutes.  Description:  Frequency of malfunction when maintence motive is at -100")]
        static float kMotiveBasedHighFrequency = 5f;
        #endregion
    }
}
