/*
 * Defines a starving buff for pets. It puts the Sim into a distress idle and warns any rider,
 * arming a throw alarm on the riding posture. It then starts a repeating alarm that lowers liking
 * between a target Sim and each child-or-older member of that target's household. The alarm handle
 * lives on the buff's own instance type, which CreateBuffInstance supplies. OnRemoval always
 * removes the alarm. Dispose removes it only while the handle is still valid.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.ActorSystems
{
    #region Starving Pet - Buff
    public class BuffStarvingPet : Buff
    {
        /// <summary>
        /// Minutes between liking hits. With the defaults, a member loses 20 liking per Sim hour:
        /// two 30-minute ticks at -10.
        /// </summary>
        [Tunable]
        [TunableComment("How often pet takes an LTR hit in Sim minutes")]
         private static float kTimeIntervalForLTRLoss = 30f;
          [Tunable]
          [TunableComment("Amount of LTR pet loses with each household member at each interval")]
        private static float kLTRLossPerTimeInterval = -10f;

        public BuffStarvingPet(BuffData info)
            : base(info)
        {
        }

        /// <summary>
        /// Required, since OnAddition and OnRemoval cast the instance to this type and call its
        /// alarm methods.
        /// </summary>
        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceStarvingPet(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            Sim actor = bm.Actor;
            actor.IdleManager.ScheduleIdle(bi.GetDistressIdlePriority(), bi);
            // The failure sting plays only for selectable Sims whose description is child or
            // younger.
            if (actor.IsSelectable && actor.SimDescription.ChildOrBelow)
            {
                Audio.StartObjectSound(actor.ObjectId, "sting_motive_failure", false);
            }
            TraitFunctions.SearchForUnrelatedEvilSimToTriggerLaugh(bm.Actor);
            // When the Sim is being ridden, the rider gets a localized warning if selectable, and
            // the posture arms a throw alarm that OnRemoval later removes.
            BeingRiddenPosture beingRiddenPosture = actor.BeingRiddenPosture;
            if (beingRiddenPosture != null)
            {
                Sim rider = beingRiddenPosture.Rider;
                string str = BeingRiddenPosture.LocalizeString(rider.IsFemale, "StarvingThrowWarning", new object[] { actor, rider });
                rider.ShowTNSIfSelectable(str, StyledNotification.NotificationStyle.kGameMessageNegative, rider.ObjectId, actor.ObjectId);
                beingRiddenPosture.AddThrowAlarm();
            }
            // The cast relies on CreateBuffInstance having produced this instance type.
            BuffInstanceStarvingPet bisp = (bi as BuffInstanceStarvingPet);
            bisp.AddLTRAlarm(bm);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            Sim actor = bm.Actor;
            if (actor.BeingRiddenPosture != null)
            {
                actor.BeingRiddenPosture.RemoveThrowAlarm();
            }
            BuffInstanceStarvingPet bisp = (bi as BuffInstanceStarvingPet);
            // RemoveLTRAlarm leaves the handle invalid, so the later Dispose check skips a second
            // removal.
            bisp.RemoveLTRAlarm(bm);
        }

        /// <summary>
        /// Reports DistressHigh regardless of the remaining timeout.
        /// </summary>
        public override IdleAnimationPriority GetDistressIdlePriority(float timeoutCount)
        {
            return IdleAnimationPriority.DistressHigh;
        }

        public class BuffInstanceStarvingPet : BuffInstance
        {
            public BuffInstanceStarvingPet()
            {
            }

            public BuffInstanceStarvingPet(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            /// <summary>
            /// Clone copies neither the target nor the alarm handle, so a copy starts without both.
            /// </summary>
            public override BuffInstance Clone()
            {
                return new BuffInstanceStarvingPet(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            /// <summary>
            /// The validity check avoids removing the alarm again once OnRemoval has already
            /// cleared it.
            /// </summary>
            public override void Dispose(BuffManager bm)
            {
                if (LTRLossAlarmHandle != AlarmHandle.kInvalidHandle)
                {
                    RemoveLTRAlarm(bm);
                }
                base.Dispose(bm);
            }

            /// <summary>
            /// Stores the target for the alarm callback; until it is set, each tick does nothing.
            /// </summary>
            public override void SetTargetSim(SimDescription targetSim)
            {
                mTargetSim = targetSim;
            }

            public override SimDescription TargetSim
            {
                get
                {
                    return mTargetSim;
                }
            }

            public void AddLTRAlarm(BuffManager bm)
            {
                // Repeats every kTimeIntervalForLTRLoss minutes with the always-persisted alarm
                // type; the handle is kept for later removal.
                LTRLossAlarmHandle = bm.Actor.AddAlarmRepeating(kTimeIntervalForLTRLoss, TimeUnit.Minutes, LTRAlarmCallback, "Alarm StarvingPet LTR loss", AlarmType.AlwaysPersisted);
            }

            public void RemoveLTRAlarm(BuffManager bm)
            {
                bm.Actor.RemoveAlarm(LTRLossAlarmHandle);
                LTRLossAlarmHandle = AlarmHandle.kInvalidHandle;
            }

            /// <summary>
            /// Each tick walks the target's household and applies the negative liking change
            /// between the target and every member who is a child or older; babies and toddlers are
            /// skipped.
            /// </summary>
            public void LTRAlarmCallback()
            {
                if (mTargetSim != null && mTargetSim.Household != null)
                {
                    foreach (SimDescription householdMember in mTargetSim.Household.SimDescriptions)
                    {
                        if (householdMember.ChildOrAbove)
                        {
                            LongTermRelationship.UpdateLiking(mTargetSim, householdMember, kLTRLossPerTimeInterval);
                        }
                    }
                }
            }

            /// <summary>
            /// Starts invalid; only AddLTRAlarm gives it a live handle.
            /// </summary>
            public AlarmHandle LTRLossAlarmHandle = AlarmHandle.kInvalidHandle;

            private SimDescription mTargetSim;
        }
    }
    #endregion
}
