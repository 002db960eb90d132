/*
 * Implements the pestilence plague, a disease whose coughing fits start after a delay and then
 * repeat. OnAddition binds the instance to its sim, zeroes the tracked energy and hygiene, and
 * sets a one-shot onset alarm. That alarm calls AdvancePlagueStage, which arms the first
 * coughing-fit alarm; each DoCoughingFit then queues a CoughingFit and re-arms itself.
 * BuffSickAndTired starts and stops the fly-swarm effect and broadcaster stored on this instance.
 * OnRemoval cancels a pending onset alarm, grants Immunity and disposes the instance, which stops
 * the coughing alarm, effect and broadcaster.
 */
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffPestilencePlague : Buff
    {
        public class BuffInstancePestilencePlague : BuffInstance
        {
            /// <summary>
            /// The sim the alarm callbacks act on. OnAddition sets it, and Clone carries it over.
            /// </summary>
            public Sim mPlaguedSim = null;
            public VisualEffect mEffect = null;
            public ReactionBroadcaster mDisgustBroadcaster = null;
            /// <summary>
            /// Last hygiene and energy values reported to
            /// BuffSickAndTired.CheckForStartStopFlySwarmEffect. That method compares them with the
            /// fly-swarm limits.
            /// </summary>
            public int currentHygiene;
            public int currentEnergy;
            /// <summary>
            /// Handle of the pending coughing-fit alarm. kInvalidHandle means no alarm is armed,
            /// and Dispose checks for it before removing anything.
            /// </summary>
            public AlarmHandle mCoughingFitAlarm = AlarmHandle.kInvalidHandle;
            /// <summary>
            /// Handle of the one-shot onset alarm set in OnAddition. OnRemoval cancels it if it is
            /// still recorded.
            /// </summary>
            public AlarmHandle mStageAdvanceAlarmHandle = AlarmHandle.kInvalidHandle;

            public BuffInstancePestilencePlague()
            { }

            public BuffInstancePestilencePlague(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                // The copy gets the constructor values and the plagued sim. Its alarm handles,
                // tracked motives, effect and broadcaster start at their field defaults.
                return new BuffInstancePestilencePlague(mBuff, mBuffGuid, mEffectValue, mTimeoutCount)
                { mPlaguedSim = mPlaguedSim };
            }

            /// <summary>
            /// Frees what the instance owns and resets each field to its empty value, so a second
            /// call finds nothing left to free.
            /// </summary>
            public override void Dispose(BuffManager bm)
            {
                if (mCoughingFitAlarm != AlarmHandle.kInvalidHandle)
                {
                    bm.Actor.RemoveAlarm(mCoughingFitAlarm);
                    mCoughingFitAlarm = AlarmHandle.kInvalidHandle;
                }

                if (mEffect != null)
                {
                    mEffect.Stop();
                    mEffect.Dispose();
                    mEffect = null;
                }

                if (mDisgustBroadcaster != null)
                {
                    mDisgustBroadcaster.Dispose();
                    mDisgustBroadcaster = null;
                }
            }

            /// <summary>
            /// Runs once from the onset alarm and only schedules the first fit. The fits themselves
            /// come from DoCoughingFit.
            /// </summary>
            public void AdvancePlagueStage()
            {
                // The delay is a random amount up to Max minus Min, added to Min. With the
                // defaults 60 and 180, that gives roughly 60 to 180 sim minutes until the next
                // fit.
                mCoughingFitAlarm = mPlaguedSim.AddAlarm(RandomUtil.GetFloat(MaxTimeBetweenCoughingFits - MinTimeBetweenCoughingFits)
                                                         + MinTimeBetweenCoughingFits, TimeUnit.Minutes,
                                                         DoCoughingFit, "Buff Pestilence: Time until next coughing fit",
                                                         AlarmType.DeleteOnReset);
            }

            public void DoCoughingFit()
            {
                // Queues the fit at high priority next on the sim. The new alarm goes into the
                // same field, so Dispose cancels the latest one, and fits keep coming until then.
                mPlaguedSim.InteractionQueue.AddNext(CoughingFit.Singleton.CreateInstance(mPlaguedSim, mPlaguedSim, new InteractionPriority(InteractionPriorityLevel.High), true, false));
                mCoughingFitAlarm = mPlaguedSim.AddAlarm(RandomUtil.GetFloat(MaxTimeBetweenCoughingFits - MinTimeBetweenCoughingFits)
                                                         + MinTimeBetweenCoughingFits, TimeUnit.Minutes,
                                                         DoCoughingFit, "Buff Pestilence: Time until next coughing fit",
                                                         AlarmType.DeleteOnReset); 
            }
        }

        /// <summary>
        /// The default of 1440 sim minutes is one sim day between catching the plague and the first
        /// scheduled fit.
        /// </summary>
        [Tunable, TunableComment("Range: Sim minutes.  Description:  Number of Sim minutes before coughing fits begin with this buff.")]
        static float kTimeTilCoughingFits = 1440f;

        public static float TimeTilCoughingFits
        {
            get { return kTimeTilCoughingFits; }
        }

        [Tunable, TunableComment("Range: Sim minutes.  Description:  Min time between coughing fits once they begin.")]
        static float kMinTimeBetweenCoughingFits = 60f;

        public static float MinTimeBetweenCoughingFits
        {
            get { return kMinTimeBetweenCoughingFits; }
        }

        [Tunable, TunableComment("Range: Sim minutes.  Description:  Max time between coughing fits once they begin.")]
        static float kMaxTimeBetweenCoughingFits = 180f;

        public static float MaxTimeBetweenCoughingFits
        {
            get { return kMaxTimeBetweenCoughingFits; }
        }

        [Tunable, TunableComment("Range: Negative floats.  Description:  Extra energy motive decay per hour for sims with Pestilence Plague buff.")]
        static float kExtraEnergyMotiveDecayPerHour = -20f;

        public static float ExtraEnergyMotiveDecayPerHour
        {
            get { return kExtraEnergyMotiveDecayPerHour; }
        }

        [Tunable, TunableComment("Range: Negative floats.  Description:  Extra Hygiene motive decay per hour for sims with Pestilence Plague buff.")]
        static float kExtraHygieneMotiveDecayPerHour = -20f;

        public static float ExtraHygieneMotiveDecayPerHour
        {
            get { return kExtraHygieneMotiveDecayPerHour; }
        }

        /// <summary>
        /// The coughing interaction used both by this buff and by BuffSickAndTired.OnAddition.
        /// </summary>
        public class CoughingFit : Interaction<Sim, Sim>
        {
            [DoesntRequireTuning]
            private sealed class Definition : SoloSimInteractionDefinition<CoughingFit>, ISoloInteractionDefinition
            {
                const string sLocalizationKey = "Gameplay/ActorSystems/BuffPestilencePlague/CoughingFit";
                static string LocalizeString(string name, params object[] parameters)
                {
                    // The key is the prefix, a colon and the name. For example, the interaction
                    // name is looked up as ".../CoughingFit:CoughingFit".
                    return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return LocalizeString("CoughingFit");
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // The test passes only when the sim targets itself and the request is
                    // autonomous. Any other target, or a user-directed request, fails.
                    if (a == target)
                    {
                        return isAutonomous;
                    }

                    return false;
                }
            }

            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            const string sLocalizationKey = "Gameplay/ActorSystems/BuffPestilencePlague/CoughingFit";
            static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
            }

            protected override bool Run()
            {
                this.StandardEntry();
                // The disgust broadcaster lives only as long as the cough animation. It is created
                // before the state machine is entered and disposed after the Exit state, so nearby
                // sims can react only during the fit.
                ReactionBroadcaster fDisgustBroadcaster = new ReactionBroadcaster(Actor, BuffSickAndTired.DisgustSimsBroadcasterParams, BuffSickAndTired.DisgustSims);
                this.EnterStateMachine("CoughingFit", "Enter", "x");
                this.AnimateSim("Exit");
                fDisgustBroadcaster.Dispose();
                this.StandardExit();
                return true;
            }
        }

        public BuffPestilencePlague(Buff.BuffData info)
            : base(info)
        { }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            BuffInstancePestilencePlague bipp = bi as BuffInstancePestilencePlague;

            if (bipp != null)
            {
                // The alarm callbacks use mPlaguedSim, so it is set before the onset alarm below
                // is created.
                bipp.mPlaguedSim = bm.Actor;
                
                // Reset the tracked motive values
                bipp.currentEnergy = 0;
                // Starting from 0 means a motive that has not been reported yet counts as 0. That
                // is above the default fly-swarm limits of -30.
                bipp.currentHygiene = 0;

                // One-shot onset alarm. Its handle is kept so that OnRemoval can cancel it before
                // the coughing stage begins.
                bipp.mStageAdvanceAlarmHandle = bm.Actor.AddAlarm(TimeTilCoughingFits, TimeUnit.Minutes, bipp.AdvancePlagueStage,
                                                                  "Buff Pestilence: Advance to coughing fits", 
                                                                  AlarmType.DeleteOnReset);
            }
        }         

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            return base.ShouldAdd(bm, axisEffected, moodValue);
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstancePestilencePlague(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            BuffInstancePestilencePlague bipp = bi as BuffInstancePestilencePlague;

            // Cancels a still-recorded onset alarm so AdvancePlagueStage cannot arm fits after the
            // buff is gone.
            if ((bipp != null) && (bipp.mStageAdvanceAlarmHandle != AlarmHandle.kInvalidHandle))
            {
                bm.Actor.RemoveAlarm(bipp.mStageAdvanceAlarmHandle);
                bipp.mStageAdvanceAlarmHandle = AlarmHandle.kInvalidHandle;
            }
            // Recovering leaves the sim with Immunity, which BuffSickAndTired.ShouldAdd checks
            // before adding that buff again.
            bm.AddElement(BuffNames.Immunity, Origin.FromPestilenceCurse);
            // Dispose removes the coughing alarm, the fly swarm and the broadcaster.
            bi.Dispose(bm);
        }
    }
}
