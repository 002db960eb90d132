/*
 * Runs a repairman visit as a chain of child states. WaitToRoute waits first, then RouteToLot
 * takes the worker to the lot and starts Fixing. Fixing ends when no broken object remains or a
 * time limit passes. HangAroundBeforeLeaving then repairs everything still broken and sends the
 * worker off with LeaveLot. Dismissal goes straight to LeaveLot, while firing goes through
 * NPCIsFired, which plays a social chosen by the relationship before leaving. Each state creates
 * its own alarms and removes them in CleanUp.
 */
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Objects.Environment;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.UI;

namespace Sims3.Gameplay.Services
{
    public class RepairmanSituation : ServiceSituation
    {
        public RepairmanSituation()
        {
        }
        /// <summary>
        /// Setup order: assign the role, max the motives, freeze all decay (the exception list is
        /// empty), turn meta-autonomy off, set the first state, then schedule the outfit switch.
        /// </summary>
        public RepairmanSituation(Service service, Lot lot, Sim worker, int cost)
            : base(service, lot, worker, cost)
        {
            worker.AssignRole(this);
            this.Worker.Autonomy.Motives.MaxEverything();
            this.Worker.Autonomy.Motives.FreezeDecayEverythingExcept(new CommodityKind[] { });
            this.Worker.Autonomy.AllowedToRunMetaAutonomy = false;
            SetState(new WaitToRoute(this));
            ScheduleSwitchWorkerToServiceOutfit();

        }

        public override string NotEnoughFundsMessage()
        {
            return "Gameplay/Services/Rep:NotEnoughFunds";
        }

        /// <summary>
        /// Dismissal skips the remaining states: it sends the leaving message with NPCDismissed,
        /// then moves to LeaveLot.
        /// </summary>
        public override void SetToLeave()
        {
            NPCLeavingMessage(LeavingReason.NPCDismissed);
            SetState(new LeaveLot<RepairmanSituation>(this));
        }

        /// <summary>
        /// Runs the base firing logic before switching to NPCIsFired, which plays the reaction and
        /// makes the actual FireSim call.
        /// </summary>
        public override void SetToFire(Sim serviceSim, Sim firer)
        {
            base.SetToFire(serviceSim, firer);

            SetState(new NPCIsFired(firer, this));
        }

        /// <summary>
        /// Should only be used to clean up the situation when it is really over. This restores the worker's
        /// motives, clears the worker's service and exits the situation.
        /// </summary>
        public override void EndService()
        {
            RestoreMotives();
            Worker.Service = null;

            // The NPC should not be destroyed when the situation exits.
            mDestroyWorkerOnExit = false;
            Exit();
        }

        public class WaitToRoute : ChildSituation<RepairmanSituation>
        {
            private AlarmHandle mAlarmHandle;

            private WaitToRoute()
            {
            }
            public WaitToRoute(RepairmanSituation parent)
                : base(parent)
            {
            }

            public override void Init(RepairmanSituation parent)
            {
                // The delay is in hours. When the alarm fires, TimeToRoute hands control to
                // RouteToLot, which is given Fixing as the state type to use.
                mAlarmHandle = AlarmManager.AddAlarm(Repairman.DelayBeforeArriving, TimeUnit.Hours,
                    TimeToRoute, "Repairman waiting to route", AlarmType.DeleteOnReset, parent.Worker);
            }

            private void TimeToRoute()
            {
                Parent.SetState(new RouteToLot<RepairmanSituation, Fixing>(Parent));
            }

            protected override void CleanUp()
            {
                AlarmManager.RemoveAlarm(mAlarmHandle);
                base.CleanUp();
            }
        }

        public class Fixing : ChildSituation<RepairmanSituation>
        {
            /// <summary>
            /// Both handles start invalid, so CleanUp only removes alarms that were actually
            /// created.
            /// </summary>
            AlarmHandle mHandle = AlarmHandle.kInvalidHandle;
            AlarmHandle mTimeUpHandle = AlarmHandle.kInvalidHandle;
            private Fixing()
            {
            }
            public Fixing(RepairmanSituation parent)
                : base(parent)
            {
            }

            public override void Init(RepairmanSituation parent)
            {
                // The BeRepairman motive and WorkMotive are set here and undone in CleanUp, so
                // they exist only while fixing.
                parent.Worker.Autonomy.Motives.CreateMotive(CommodityKind.BeRepairman);
                parent.Worker.WorkMotive = CommodityKind.BeRepairman;
                // Repeats every CheckTime minutes, starting after CheckTime minutes. It is
                // AlwaysPersisted, unlike the other alarms in this file, which are deleted on
                // reset.
                mHandle = Parent.Worker.AddAlarmRepeating(Repairman.CheckTime, TimeUnit.Minutes,
                    CheckIfEverythingRepaired, Repairman.CheckTime, TimeUnit.Minutes,
                    "Time for repairman to check if everything is repaired", AlarmType.AlwaysPersisted);
                // Time limit: after MaxFixingTime hours the worker moves on even if objects are
                // still broken.
                mTimeUpHandle = AlarmManager.AddAlarm(Repairman.MaxFixingTime,
                    TimeUnit.Hours, TimeUp, "Repairman leaving fixing after some hours", AlarmType.DeleteOnReset,
                    parent.Worker);
            }

            protected override void CleanUp()
            {
                Parent.Worker.Autonomy.Motives.RemoveMotive(CommodityKind.BeRepairman);
                Parent.Worker.WorkMotive = CommodityKind.None;

                if (mHandle != AlarmHandle.kInvalidHandle)
                {
                    AlarmManager.RemoveAlarm(mHandle);
                }
                if (mTimeUpHandle != AlarmHandle.kInvalidHandle)
                {
                    AlarmManager.RemoveAlarm(mTimeUpHandle);
                }
                base.CleanUp();
            }

            private void CheckIfEverythingRepaired()
            {
                // Leaves Fixing as soon as one check finds no broken object. Otherwise it waits
                // for the next check or the time limit.
                if (Parent.Lot.FindBrokenObject() == null)
                {
                    Parent.SetState(new HangAroundBeforeLeaving(Parent));
                }
            }

            private void TimeUp()
            {
                Parent.SetState(new HangAroundBeforeLeaving(Parent));
            }
        }

        public class HangAroundBeforeLeaving : ChildSituation<RepairmanSituation>
        {
            private AlarmHandle mAlarmHandle;

            private HangAroundBeforeLeaving()
            {
            }
            public HangAroundBeforeLeaving(RepairmanSituation parent)
                : base(parent)
            {
            }

            public override void Init(RepairmanSituation parent)
            {
                mAlarmHandle = AlarmManager.AddAlarm(Repairman.DelayBeforeLeaving, TimeUnit.Hours,
                    TimeToRoute, "Repairman waiting to leave", AlarmType.DeleteOnReset, parent.Worker);
            }

            private void TimeToRoute()
            {
                // Repairs any object still broken, including ones left when Fixing ended on the
                // time limit, before the leaving message and LeaveLot.
                Parent.Lot.RepairAllObjects();
                Parent.NPCLeavingMessage(LeavingReason.NPCJobDone);
                Parent.SetState(new LeaveLot<RepairmanSituation>(Parent));
            }

            protected override void CleanUp()
            {
                AlarmManager.RemoveAlarm(mAlarmHandle);
                base.CleanUp();
            }

            public override void OnSocializedWith(Sim sim)
            {
                // The stay is extended only when less than ExtraWaitTimeAfterSocializing hours
                // remain. Example: with an extra wait of 1 and 0.25 hours left, the alarm is
                // updated with 0.75 hours. With 2 hours left, nothing changes.
                float time = AlarmManager.GetTimeLeft(mAlarmHandle, TimeUnit.Hours);
                if (time < Repairman.ExtraWaitTimeAfterSocializing)
                {
                    float newTime = Repairman.ExtraWaitTimeAfterSocializing - time;
                    AlarmManager.UpdateAlarmTime(mAlarmHandle, newTime, TimeUnit.Hours);
                }
            }
        }

        public class NPCIsFired : ChildSituation<RepairmanSituation>
        {
            Sim mFirer;

            private NPCIsFired()
            {

            }
            public NPCIsFired(Sim firer, RepairmanSituation parent)
                : base(parent)
            {
                mFirer = firer;
            }
            public override void Init(RepairmanSituation parent)
            {
                // The reaction depends on the worker's liking for the firer. A liking of 20 or
                // less gives Insult, and this is checked first. A liking of 50 or more, or a
                // romantic relationship, gives Cry on Shoulder. Anything else gives Chat. Example:
                // liking 35 and not romantic gives Chat, while liking 10 and romantic gives
                // Insult.
                Relationship r = Relationship.Get(parent.Worker, mFirer, true);
                if (r.LTR.Liking <= 20f)
                {
                    SituationSocial.Definition defT = new SituationSocial.Definition("Insult", new string[0], null, false);
                    this.ForceSituationSpecificInteraction(mFirer, parent.Worker, defT, null, OnFinished, OnFinished);
                }
                else if (r.LTR.Liking >= 50f || Sims3.Gameplay.Socializing.LTRData.Get(r.LTR.CurrentLTR).IsRomantic)
                {


                    SituationSocial.Definition defT = new SituationSocial.Definition("Cry on Shoulder", new string[0], null, false);
                    this.ForceSituationSpecificInteraction(mFirer, parent.Worker, defT, null, OnFinished, OnFinished);
                }
                else
                {
                    SituationSocial.Definition defT = new SituationSocial.Definition("Chat", new string[0], null, false);
                    this.ForceSituationSpecificInteraction(mFirer, parent.Worker, defT, null, OnFinished, OnFinished);
                }
            }
            /// <summary>
            /// Passed as both the success and the failure callback, so the worker leaves and is
            /// fired even if the social does not finish. FireSim receives the Sim that the callback
            /// reports.
            /// </summary>
            public void OnFinished(Sim actor, float x)
            {
                Parent.NPCLeavingMessage(LeavingReason.NPCFired);
                Parent.SetState(new LeaveLot<RepairmanSituation>(Parent));
                Parent.Service.FireSim(actor);
            }
        }
    }
}
