/*
 * A transformation buff that changes no outfit. Instead it attaches a flight effect to the sim and
 * watches the sim's mood. The outfit overrides do nothing, and generating the outfit simply calls
 * ApplyEffects. ApplyEffects starts the effect and a repeating alarm that checks mood every
 * kMoodCheckFrequency sim minutes, removing the buff once mood drops below
 * kMinimumMoodValueToAvoidRegularFailure. RemoveEffects stops the effect and removes the alarm.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.ActorSystems
{
    public class FlightOfFelicity : BuffTransformation
    {
        public FlightOfFelicity(Buff.BuffData info) : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceFlightOfFelicity(null, this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        #region Buff
        /// <summary>
        /// The interval between mood checks, in sim minutes, used for the repeating alarm.
        /// </summary>
        [Tunable, TunableComment("Length in minutes before trying to check for mood level. Default 10 minutes, Keeping this high so game performance is not adversely affected")]
        static float kMoodCheckFrequency = 10f;

        /// <summary>
        /// The mood threshold. Mood strictly below this value ends the buff, and a mood equal to it
        /// does not.
        /// </summary>
        [Tunable, TunableComment("Minimum mood necessary to avoid failure. Range: (-100, 100). Initial GPE Default: -20.")]
        static int kMinimumMoodValueToAvoidRegularFailure = -20;

        public class BuffInstanceFlightOfFelicity : BuffTransformation.BuffTransformationInstance
        {
            public VisualEffect mFlightEffect;
            /// <summary>
            /// kInvalidHandle means no mood alarm is scheduled for this instance.
            /// </summary>
            public AlarmHandle mMoodAlarm = AlarmHandle.kInvalidHandle;

            public BuffInstanceFlightOfFelicity()
            {
            }

            public BuffInstanceFlightOfFelicity(CASUtils.SwapReadyCallback outfitReadyCallback, Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(outfitReadyCallback, buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                return new BuffInstanceFlightOfFelicity(OutfitReadyCallback, mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            public override void GenerateAndApplyTransformOutfit()
            {
                // With no outfit to build, this path goes straight to the flight effect and the
                // mood alarm.
                ApplyEffects(TargetSim.CreatedSim, this);
            }

            public override bool GenerateTransformOutfit(SimOutfit currentOutfit)
            {
                // Returning false reports that no transformed outfit was generated.
                return false;
            }

            public override void ApplyTransformedOutfitSwap()
            {
            }

            public override void CancelTransformedOutfitSwap()
            {
            }

            protected override void ApplyEffects(Sim actor, BuffInstance bi)
            {
                // The effect is attached to TargetSim.CreatedSim rather than to the actor
                // argument. A failed create skips only the effect, and the alarm is still added.
                mFlightEffect = VisualEffect.Create("ep7SimFairyFelicityBuff_main");
                if (mFlightEffect != null)
                {
                    mFlightEffect.ParentTo(TargetSim.CreatedSim, Sim.FXJoints.Pelvis);
                    mFlightEffect.Start();
                }

                AddMoodAlarm();

                base.ApplyEffects(actor, bi);
            }

            public override void RemoveEffects(Sim actor, BuffInstance bi)
            {
                if (mFlightEffect != null)
                {
                    // The effect is stopped before it is disposed, and the handle is cleared so a
                    // later remove does nothing.
                    mFlightEffect.Stop();
                    mFlightEffect.Dispose();
                    mFlightEffect = null;
                }

                RemoveMoodAlarm();

                base.RemoveEffects(actor, bi);
            }

            /// <summary>
            /// Does nothing when no alarm is scheduled, so it can be called more than once.
            /// </summary>
            public void RemoveMoodAlarm()
            {
                if (this.mMoodAlarm != AlarmHandle.kInvalidHandle)
                {
                    AlarmManager.Global.RemoveAlarm(this.mMoodAlarm);
                    this.mMoodAlarm = AlarmHandle.kInvalidHandle;
                }
            }

            public void AddMoodAlarm()
            {
                // The guard keeps a repeated apply from scheduling a second alarm.
                if (this.mMoodAlarm == AlarmHandle.kInvalidHandle)
                {
                    // The alarm is owned by the sim and marked NeverPersisted, so it is not saved.
                    // It comes back only when ApplyEffects runs again.
                    this.mMoodAlarm = TargetSim.CreatedSim.AddAlarmRepeating(FlightOfFelicity.kMoodCheckFrequency, TimeUnit.Minutes, new AlarmTimerCallback(CheckIfMoodLost), "Flight of Felicity Alarm", AlarmType.NeverPersisted);
                }
            }

            private void CheckIfMoodLost()
            {
                // Example: with the threshold at -20, a mood of -25 removes the buff and a mood of
                // -20 keeps it.
                if (TargetSim.CreatedSim.MoodManager.MoodValue < kMinimumMoodValueToAvoidRegularFailure)
                {
                    TargetSim.CreatedSim.BuffManager.RemoveElement(BuffNames.FlightOfFelicity);
                }
            }

        }
        #endregion
    }
}
