/*
 * Makes an object glow for a limited time after Sands of Understanding. The constructor starts a
 * positive or negative effect chosen by the owner, sets an alarm for kGlowHours, and queues a
 * one-shot task that calls the owner's glow callback. When the alarm fires, MaxGlowDurationReached
 * stops the alarm and effect and removes the component. Dispose does the same cleanup, and a
 * repeated cleanup call does nothing.
 */
using System;

using Sims3.SimIFace;

using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.ObjectComponents
{
    public class SandsOfUnderstandingComponent : DynamicObjectComponent
    {
        public override System.Type BaseType
        {
            get { return typeof( SandsOfUnderstandingComponent ); }
        }

        private SandsOfUnderstandingComponent()
        {
        }

        /// <summary>
        /// Read as Sim hours by the alarm in the constructor; for example, 8.0 ends the glow eight
        /// game hours after the component is created.
        /// </summary>
        [ TunableComment( "Number of Sim hours that objects remain glowing from Sands of Understanding.  " +
                          "Implemented as a float so can be tuned as an integer or decimal value." ) ]
        [ Tunable ]
        public static float kGlowHours = 8.0f;
        
        private static string kVfxNamePositive = "ep1SandsObjectPos";
        private static string kVfxNameNegative = "ep1SandsObjectNeg";

        public delegate void OnGlowCallback();

        private AlarmHandle mAlarm = AlarmHandle.kInvalidHandle;
        private VisualEffect mVfx = null;

        public SandsOfUnderstandingComponent( GameObject o )
            : base( o )
        {
            ISandsOfUnderstandingable asou = Owner as ISandsOfUnderstandingable;
            // The owner's ShouldUnderstandingGlowBePositive result picks the effect: true uses
            // kVfxNamePositive, false uses kVfxNameNegative.
            mVfx = VisualEffect.Create( asou.ShouldUnderstandingGlowBePositive() ? kVfxNamePositive : kVfxNameNegative );
            mVfx.ParentTo( Owner, Slot.Pos );
            mVfx.Start();

            // DeleteOnReset makes the alarm go away when the owner is reset, so after a reset the
            // glow is not ended by this alarm.
            mAlarm = Owner.AddAlarm( kGlowHours, TimeUnit.Hours, MaxGlowDurationReached,
                    "Rubble Pile Sands of Understanding", AlarmType.DeleteOnReset );
            
            // The glow callback runs later on a simulator task, after the constructor has
            // returned, not inside construction.
            Simulator.AddObject( new OneShotFunctionTask( new Function( DoCallback ) ) );
        }

        private void DoCallback()
        {
            ISandsOfUnderstandingable asou = Owner as ISandsOfUnderstandingable;
            // An owner that does not implement the interface, or returns a null callback, gets no
            // call.
            if (asou == null)
            {
                return;
            }

            OnGlowCallback cb = asou.GetOnGlowCallback();
            if (cb != null)
            {
                cb();
            }            
        }

        public override void Dispose()
        {
            KillAlarm();
            KillVfx();

            base.Dispose();
        }

        private void KillAlarm()
        {
            Owner.RemoveAlarm( mAlarm );
            // Setting the handle back to invalid means the field no longer refers to an alarm that
            // was removed.
            mAlarm = AlarmHandle.kInvalidHandle;
        }

        private void KillVfx()
        {
            // The null check makes a second KillVfx call do nothing, so running both
            // MaxGlowDurationReached and Dispose stops and disposes the effect only once.
            if ( mVfx != null )
            {
                mVfx.Stop();
                mVfx.Dispose();
                mVfx = null;
            }
        }

        private void MaxGlowDurationReached()
        {
            // The alarm and effect are stopped before the component takes itself off the owner.
            KillAlarm();
            KillVfx();
            Owner.RemoveComponent<SandsOfUnderstandingComponent>();
        }
    }
}
