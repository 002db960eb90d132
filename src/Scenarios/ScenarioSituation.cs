/*
 * Runs the visit of a scenario's service sim as a chain of child states. RouteToLot brings the
 * worker to the lot and hands over to OfferHelp, which asks the player and then moves to Fixing or
 * LeaveLot. Fixing delegates to the subclass through InitFixing and CleanupFixing.
 * HangAroundBeforeLeaving shows a done message, waits kHoursToHangAroundBeforeLeaving hours on an
 * alarm, then says goodbye and leaves. mScenario ties the visit to the scenario that asked for it.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Scenarios
{
    // The service sim a move-in scenario sends: it comes to the lot, offers its help, works on
    // the lot's trouble (the subclass's fixing) until the subclass says it is done, hangs around
    // a while and leaves.
    public abstract class ScenarioSituation : ServiceSituation
    {
        [Tunable, TunableComment("Hours the scenario service sim stays after finishing before it leaves")]
        public static float kHoursToHangAroundBeforeLeaving = 1f;

        protected Scenario mScenario;

        protected ScenarioSituation()
        {
        }

        protected ScenarioSituation(Service service, Lot lot, Sim worker, Scenario scenario)
            : base(service, lot, worker, 0)
        {
            mScenario = scenario;
            // The role and outfit are set before the first state, so the worker already holds its
            // role when routing starts.
            worker.AssignRole(this);
            ScheduleSwitchWorkerToServiceOutfit();
            SetState(new RouteToLot<ScenarioSituation, OfferHelp>(this));
        }

        // Question, yes answer, no answer.
        protected abstract string[] WantHelpDialog();

        protected abstract void InitFixing();

        protected abstract void CleanupFixing();

        public override void EndService()
        {
            RestoreMotives();
            Worker.Service = null;
            // Motives are restored and the worker's service link is cleared before Exit.
            // mDestroyWorkerOnExit is set to false first, so Exit sees the new value.
            mDestroyWorkerOnExit = false;
            Exit();
        }

        public override void SetToLeave()
        {
            SetState(new LeaveLot<ScenarioSituation>(this));
        }

        public class OfferHelp : ChildSituation<ScenarioSituation>
        {
            private OfferHelp()
            {
            }

            public OfferHelp(ScenarioSituation parent)
                : base(parent)
            {
            }

            public override void Init(ScenarioSituation parent)
            {
                string[] text = parent.WantHelpDialog();
                // The dialog texts come from the subclass as the question followed by the two
                // answers. A true result starts Fixing, and anything else sends the worker off the
                // lot.
                if (TwoButtonDialog.Show(text[0], text[1], text[2]))
                {
                    parent.SetState(new Fixing(parent));
                }
                else
                {
                    parent.SetState(new LeaveLot<ScenarioSituation>(parent));
                }
            }
        }

        public class Fixing : ChildSituation<ScenarioSituation>
        {
            private Fixing()
            {
            }

            public Fixing(ScenarioSituation parent)
                : base(parent)
            {
            }

            public override void Init(ScenarioSituation parent)
            {
                // The subclass starts its work when this state is entered and undoes it in
                // CleanUp, before the base cleanup, whichever state follows.
                parent.InitFixing();
            }

            protected override void CleanUp()
            {
                Parent.CleanupFixing();
                base.CleanUp();
            }
        }

        public class HangAroundBeforeLeaving : ChildSituation<ScenarioSituation>
        {
            private string mDoneText;
            private string mLeavingText;
            private AlarmHandle mAlarmHandle = AlarmHandle.kInvalidHandle;

            private HangAroundBeforeLeaving()
            {
            }

            public HangAroundBeforeLeaving(ScenarioSituation parent, string doneText, string leavingText)
                : base(parent)
            {
                mDoneText = doneText;
                mLeavingText = leavingText;
            }

            public override void Init(ScenarioSituation parent)
            {
                StyledNotification.Show(new StyledNotification.Format(mDoneText, parent.Worker.ObjectId, StyledNotification.NotificationStyle.kSimTalking));
                // The alarm is tied to the worker, and its handle is kept so CleanUp can remove it
                // if the state ends before the wait is over. This stops TimeToLeave from running
                // after a later state has taken over.
                mAlarmHandle = AlarmManager.AddAlarm(kHoursToHangAroundBeforeLeaving, TimeUnit.Hours, TimeToLeave, "Scenario service sim waiting to leave", AlarmType.DeleteOnReset, parent.Worker);
            }

            private void TimeToLeave()
            {
                StyledNotification.Show(new StyledNotification.Format(mLeavingText, Parent.Worker.ObjectId, StyledNotification.NotificationStyle.kSimTalking));
                Parent.SetState(new LeaveLot<ScenarioSituation>(Parent));
            }

            protected override void CleanUp()
            {
                AlarmManager.RemoveAlarm(mAlarmHandle);
                base.CleanUp();
            }
        }
    }
}
