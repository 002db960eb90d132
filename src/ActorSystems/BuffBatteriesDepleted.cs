/*
 * Forces a robot Sim into a timed shutdown when its batteries run out. Adding the buff clears the
 * Sim's queue and pushes ForcedPowerDown at high priority. That interaction loops a shutdown
 * animation, adds the ForcedShutdown buff and flags the robot occult as shut down until
 * CheckToWake ends the loop. The buff instance keeps a Sim ID and an alarm handle, and
 * DoForceShutdown can queue the same interaction later by finding the Sim from that ID. Removing
 * the buff disposes the instance, which cancels any pending alarm.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffBatteriesDepleted : Buff
    {
        #region Buff Instance
        public class BuffInstanceBatteriesDepleted : BuffInstance
        {
            /// <summary>
            /// ID that DoForceShutdown uses to find the Sim again; Clone copies it, but the clone
            /// starts with an invalid alarm handle.
            /// </summary>
            public ulong mSimID;
            public AlarmHandle mForceShutdownAlarm = AlarmHandle.kInvalidHandle;
            #region BuffInstance Overrides

            public BuffInstanceBatteriesDepleted()
            {
            }

            public BuffInstanceBatteriesDepleted(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                return new BuffInstanceBatteriesDepleted(mBuff, mBuffGuid, mEffectValue, mTimeoutCount) { mSimID = this.mSimID };
            }

            /// <summary>
            /// Cancels a pending alarm on the owning Sim and resets the handle, so a second Dispose
            /// call does nothing.
            /// </summary>
            public override void Dispose(BuffManager bm)
            {
                if (mForceShutdownAlarm != AlarmHandle.kInvalidHandle)
                {
                    bm.Actor.RemoveAlarm(mForceShutdownAlarm);
                    mForceShutdownAlarm = AlarmHandle.kInvalidHandle;
                }
            }

            /// <summary>
            /// Looks the Sim up by mSimID; if there is no description or no instantiated Sim,
            /// nothing is queued and the alarm is kept. Otherwise the shutdown is queued, skipping
            /// duplicates, and the alarm is removed so it cannot fire again.
            /// </summary>
            public void DoForceShutdown()
            {
                SimDescription sd = SimDescription.Find(this.mSimID);
                if (sd != null)
                    if (sd.CreatedSim != null)
                    {
                        Sim actor = sd.CreatedSim;
                        actor.InteractionQueue.AddAfterCheckingForDuplicates(BuffBatteriesDepleted.ForcedPowerDown.Singleton.CreateInstance(actor, actor, new InteractionPriority(InteractionPriorityLevel.High), true, false));
                        actor.RemoveAlarm(mForceShutdownAlarm);
                        mForceShutdownAlarm = AlarmHandle.kInvalidHandle;
                    }
            }
            #endregion
        }
        #endregion

        #region ForcedPowerDown
        public class ForcedPowerDown : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            [TunableComment("Description:  During a forced shutdown, how long should the robot remain powered down.")]
            [Tunable]
            private static float kTimeToStayShutDown = 120;

            private sealed class Definition : InteractionDefinition<Sim, Sim, ForcedPowerDown>
            {
                /// <summary>
                /// Fails while the Sim's current interaction already satisfies battery power.
                /// Otherwise it passes only for Sims whose description has IsEP11Bot set.
                /// </summary>
                protected override bool Test(Sim Actor, Sim Target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (Actor.CurrentInteraction != null && Actor.CurrentInteraction.SatisfiesCommodity(CommodityKind.BatteryPower))
                        return false;
                    if (Actor.SimDescription.IsEP11Bot)
                        return true;
                    return false;
                }
            }

            protected override bool Run()
            {
                StandardEntry();
                EnterStateMachine("Shutdown", "Enter", "x");
                AnimateSim("ShutdownLoop");
                BeginCommodityUpdates();
                Actor.BuffManager.AddElement(BuffNames.ForcedShutdown, Origin.FromBeingShutdown);
                // The lookup gives null for a Sim without the robot occult; the shut-down flag is
                // then skipped both before and after the loop.
                OccultRobot occultRobot = Actor.OccultManager.GetOccultType(Sims3.UI.Hud.OccultTypes.Robot) as OccultRobot;
                if (occultRobot != null)
                    occultRobot.SetShutDown(true);
                // DoLoop keeps the shutdown loop running and calls CheckToWake on each pass. Its
                // result goes to EndCommodityUpdates and is also the interaction's return value.
                bool success = DoLoop(ExitReason.Default, new InsideLoopFunction(CheckToWake), mCurrentStateMachine);
                if (occultRobot != null)
                    occultRobot.SetShutDown(false);
                EndCommodityUpdates(success);
                AnimateSim("Exit");
                StandardExit();
                return success;
            }

            /// <summary>
            /// Adds ExitReason.Finished once the loop's lifetime exceeds kTimeToStayShutDown, which
            /// stops DoLoop. With the default of 120, a pass at 121 ends the loop, while a pass at
            /// exactly 120 does not.
            /// </summary>
            private void CheckToWake(StateMachineClient smc, InteractionInstance.LoopData ld)
            {
                if (ld.mLifeTime > kTimeToStayShutDown)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }
            }
        }
        #endregion

        #region Buff Overrides

        public BuffBatteriesDepleted(Buff.BuffData info)
            : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // Every queued interaction is dropped first so the forced shutdown runs next instead
            // of waiting behind them.
            bm.Actor.InteractionQueue.CancelAllInteractions();
            bm.Actor.InteractionQueue.AddAfterCheckingForDuplicates(ForcedPowerDown.Singleton.CreateInstance(bm.Actor, bm.Actor, new InteractionPriority(InteractionPriorityLevel.High), true, false));
        }

        public override IdleAnimationPriority GetDistressIdlePriority(float timeoutCount)
        {
            return IdleAnimationPriority.DistressHigh;
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceBatteriesDepleted(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            bi.Dispose(bm);
        }
        #endregion
    }
}
