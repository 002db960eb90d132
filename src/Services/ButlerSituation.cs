/*
 * Runs a live-in butler working on a household's lot, built on the babysitter situation so it
 * shares its state machine. A weekly repeating alarm charges a prorated wage, and when the
 * household cannot pay, the butler fires himself. Cooking works by swapping into the nested
 * ButlerCook child state: it pushes a prepare-food interaction, checks progress on a two-minute
 * repeating alarm, and calls CompleteCooking to return the parent to ParentsAreStillHome. The
 * butler also quits when any young adult or older household member's liking falls below a
 * threshold, and every exit path first gives up the bed he owns on this lot.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;

namespace Sims3.Gameplay.Services
{
    public class ButlerSituation : BabysitterSituationBase
    {
        /// <summary>
        /// Child state active only while the butler cooks; it ends by calling
        /// Parent.CompleteCooking, which replaces it with ParentsAreStillHome.
        /// </summary>
        public class ButlerCook : ChildSituation<ButlerSituation>
        {
            AlarmHandle mReturnToCookingAlarm;

            /// <summary>
            /// Number of hungry household members counted when cooking began; ContinueCooking
            /// finishes once the lot holds at least this much food.
            /// </summary>
            int mNumSimsToCookFor;

            /// <summary>
            /// Updated whenever the worker is seen cooking; if it grows older than
            /// Butler.TimeBeforeRestartCooking, cooking is pushed again.
            /// </summary>
            float mTimeLastDidCookingRelatedAction;

            private ButlerCook()
            {
            }

            public ButlerCook(ButlerSituation parent)
                : base(parent)
            {
            }

            public override void OnReset(Sim s)
            {
                base.OnReset(s);
                // After a reset the cooking state is abandoned so the butler does not stay stuck
                // in it.
                Parent.CompleteCooking();
            }

            public override void Init(ButlerSituation parent)
            {
                // The progress check starts at once and repeats every 2 game minutes. It is tied
                // to the worker and deleted on reset, and CleanUp removes it when the state ends.
                if (BeginCooking())
                {
                    mReturnToCookingAlarm = AlarmManager.AddAlarmRepeating(0f, TimeUnit.Minutes, (AlarmTimerCallback)delegate
                    {
                        ContinueCooking();
                    }, 2f, TimeUnit.Minutes, "Alarm to push Butler back to cooking", AlarmType.DeleteOnReset, parent.Worker);
                }
                else
                {
                    // Nothing could be pushed, or the worker is already cooking, so the state ends
                    // at once.
                    Parent.CompleteCooking();
                }
            }

            bool BeginCooking()
            {
                // A cooking interaction already in progress makes this return false, and Init then
                // ends the state without pushing a second meal.
                if (Parent.Worker.CurrentInteraction is ICookingInteraction)
                {
                    return false;
                }
                List<Sim> list = Babysitter.ValidHungryHouseholdMembers(Parent.Worker);
                mNumSimsToCookFor = list.Count;
                Recipe.MealQuantity qty = Recipe.MealQuantity.Single;
                Recipe.MealDestination fin = Recipe.MealDestination.SurfaceOnly;
                // A single hungry sim, or none, gets one serving on a surface; two or more get a
                // group meal with a call to eat.
                if (mNumSimsToCookFor > 1)
                {
                    qty = Recipe.MealQuantity.Group;
                    fin = Recipe.MealDestination.SurfaceAndCallToMeal;
                }
                // The butler is added to the candidates, so with no hungry sims the meal is pushed
                // for the butler himself.
                list.Add(Parent.Worker);
                if (Babysitter.PushPrepareFoodInteraction(Parent.Worker, RandomUtil.GetRandomObjectFromList(list), null, qty, fin))
                {
                    mTimeLastDidCookingRelatedAction = SimClock.ElapsedTime(TimeUnit.Minutes);
                    return true;
                }
                return false;
            }

            void ContinueCooking()
            {
                InteractionInstance currentInteraction = Parent.Worker.CurrentInteraction;
                // An idle worker with queued interactions is about to start one, so this tick
                // waits instead of judging progress.
                if (currentInteraction == null && Parent.Worker.InteractionQueue.Count > 0)
                {
                    return;
                }
                if (currentInteraction is ICookingInteraction)
                {
                    mTimeLastDidCookingRelatedAction = SimClock.ElapsedTime(TimeUnit.Minutes);
                }
                // Completing only swaps the parent state, so this tick stops here.
                if (Babysitter.NumFoodOnLot(Parent.Worker, Quality.Neutral) >= mNumSimsToCookFor)
                {
                    Parent.CompleteCooking();
                    return;
                }
                // Copied to a local so the field is not passed by reference.
                float lastCookingAction = mTimeLastDidCookingRelatedAction;
                if (SimClock.ElapsedTimeInMinutes(ref lastCookingAction) >= Butler.TimeBeforeRestartCooking)
                {
                    BeginCooking();
                }
            }

            protected override void CleanUp()
            {
                AlarmManager.RemoveAlarm(mReturnToCookingAlarm);
                base.CleanUp();
            }
        }

        float mTimeLastCooked;

        /// <summary>
        /// Calendar day of the last successful payment; CostTotal prorates the wage from it.
        /// </summary>
        int mDateLastPaid;

        /// <summary>
        /// Repeating weekly alarm owned by the worker, removed in EndService.
        /// </summary>
        AlarmHandle mPayButlerAlarm = AlarmHandle.kInvalidHandle;

        public ButlerSituation()
        {
        }

        public ButlerSituation(Service service, Lot lot, Sim worker, int cost)
            : base(service, lot, worker, cost)
        {
            mDateLastPaid = SimClock.ElapsedCalendarDays();
        }

        public override string NotEnoughFundsMessage()
        {
            return "Gameplay/Services/Butler:NotEnoughFunds";
        }

        public override bool RequireBeInSameRoom
        {
            get
            {
                return false;
            }
        }

        public override bool IsLiveInService
        {
            get
            {
                return true;
            }
        }

        void UnsetButlerBed()
        {
            // Only a bed on this lot is released; a bed owned on another lot is left alone.
            if (Worker.Bed is IBed bed && bed.LotCurrent == Lot)
            {
                bed.RelinquishOwnership(Worker, null);
            }
        }

        void PayButler()
        {
            // The date moves forward only when the charge succeeds; a failed charge already
            // started the butler's self-firing.
            if (ChargeForServiceWhileActive())
            {
                mDateLastPaid = SimClock.ElapsedCalendarDays();
            }
        }

        public int NumDaysSinceLastPayment()
        {
            // Never returns less than 1, so a same-day charge still bills one day.
            int num = SimClock.ElapsedCalendarDays() - mDateLastPaid;
            if (num <= 0)
            {
                return 1;
            }
            return num;
        }

        public override void OnArriveOnLot()
        {
            Tutorialette.TriggerLesson(Lessons.Butler, null);
            mDateLastPaid = SimClock.ElapsedCalendarDays();
            // The payment date is reset on arrival and the first charge falls one week later.
            mPayButlerAlarm = AlarmManager.AddAlarmRepeating(1f, TimeUnit.Weeks, PayButler, 1f, TimeUnit.Weeks, "Butler weekly payment Alarm", AlarmType.AlwaysPersisted, Worker);
        }

        public override float DelayBeforeArriving()
        {
            return Butler.DelayBeforeArriving;
        }

        public override int CostTotal()
        {
            // Integer proration of a weekly cost: Cost 700 over 7 days gives 700, over 3 days
            // gives 300. Cost 5 over 1 day gives 0, and nothing is charged.
            return Cost * NumDaysSinceLastPayment() / 7;
        }

        public bool ChargeForServiceWhileActive()
        {
            int num = CostTotal();
            if (num > 0)
            {
                if (Lot.Household.FamilyFunds < num)
                {
                    // Passing the worker as the firer takes the self-termination branch of
                    // SetToFire.
                    SetToFire(Worker, Worker);
                    return false;
                }
                Lot.Household.ModifyFamilyFunds(-num);
                string text = Localization.LocalizeString("Gameplay/Services/WeeklyPayment:Butler", num);
                StyledNotification.Show(new StyledNotification.Format(text, Worker.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive));
            }
            return true;
        }

        public override void SetToLeave()
        {
            UnsetButlerBed();
            base.SetToLeave();
        }

        public override void SetToJobDone()
        {
            UnsetButlerBed();
            base.SetToJobDone();
        }

        public override void SetToFire(Sim serviceSim, Sim firer)
        {
            UnsetButlerBed();
            // Worker equal to firer means the butler quits on his own: the fired event and leaving
            // message are sent, and he is put into LeaveLot before being fired from the service.
            if (serviceSim == firer)
            {
                EventTracker.SendEvent(EventTypeId.kServiceNPCFired, firer, serviceSim);
                NPCLeavingMessage(LeavingReason.NPCSelfTerminated);
                SetState(new LeaveLot<BabysitterSituationBase>(this));
                Service.FireSim(Worker);
            }
            else
            {
                base.SetToFire(serviceSim, firer);
            }
        }

        public override void EndService()
        {
            Worker.RemoveAlarm(mPayButlerAlarm);
            base.EndService();
        }

        public override bool ServiceTerminated()
        {
            Household household = Lot.Household;
            if (household == null)
            {
                // A lot without a household ends the service at once.
                return true;
            }
            foreach (Sim sim in household.Sims)
            {
                // Only young adult and older members count toward the quit check.
                if (!sim.SimDescription.YoungAdultOrAbove)
                {
                    continue;
                }
                // The true argument creates the relationship if it is missing, so the Liking read
                // below always has an object.
                Relationship relationship = Relationship.Get(Worker, sim, true);
                // A single qualifying member below Butler.RelationshipLevelForQuit is enough to
                // make the butler quit.
                if (relationship.LTR.Liking < Butler.RelationshipLevelForQuit)
                {
                    SetToFire(Worker, Worker);
                    return true;
                }
            }
            return false;
        }

        public bool CanAttendToSim(Sim sim)
        {
            return sim.IsAtHome;
        }

        protected override bool IsInteractionBetterThanCurrent(InteractionInstance ii)
        {
            // Only an autonomous current interaction can be replaced, and only by one scoring
            // considerably higher.
            if (ii.ScoreIsConsiderablyHigher(Worker.CurrentInteraction.GetPriority().Value) && Worker.CurrentInteraction.Autonomous)
            {
                return true;
            }
            return false;
        }

        protected bool ShouldCountSimAsHungry(Sim sim)
        {
            return true;
        }

        protected override bool ShouldStartPreparingFoodFor(Sim sim)
        {
            Motive motive = sim.Motives.GetMotive(CommodityKind.Hunger);
            // Cooking starts only for a sim whose hunger is at or below the threshold and still
            // falling. That sim must be awake or due to wake within
            // Butler.TimeCanStartCookBeforeSimWakes hours.
            if (motive != null && motive.Value <= Butler.MinHungerBeforeStartCooking && motive.Decay < 0f)
            {
                if (!sim.IsSleeping)
                {
                    return true;
                }
                if (sim.HoursUntilWakeupTime <= Butler.TimeCanStartCookBeforeSimWakes)
                {
                    return true;
                }
            }
            return false;
        }

        public void CompleteCooking()
        {
            mTimeLastCooked = SimClock.ElapsedTime(TimeUnit.Minutes);
            ParentsReturn();
        }

        public bool PrepareFood(bool checkForElapsedTime)
        {
            if (Worker.IsSleeping)
            {
                return false;
            }
            // Passing false skips the cooldown since the last completed cooking session.
            bool flag = !checkForElapsedTime;
            if (checkForElapsedTime)
            {
                float lastMinutesActive = mTimeLastCooked;
                flag = SimClock.ElapsedTimeInMinutes(ref lastMinutesActive) >= Butler.TimeBetweenSuccessfulCookingSessions;
            }
            // A ButlerCook state already running is never restarted.
            if (flag && !(Child is ButlerCook))
            {
                SetState(new ButlerCook(this));
                return true;
            }
            return false;
        }

        public override void ParentsReturn()
        {
            SetState(new ParentsAreStillHome(this));
        }

        public override void FreezeMotives()
        {
            Worker.Autonomy.Motives.MaxEverything();
            // Every motive is maxed, then all decay is frozen except Energy and Hygiene, so the
            // butler still tires and gets dirty.
            Worker.Autonomy.Motives.FreezeDecayEverythingExcept(CommodityKind.Energy, CommodityKind.Hygiene);
        }

        public override void SetMotivesAndCommodities()
        {
            Worker.Motives.MaxEverything();
            // Besides the butler commodity, the babysitting, child-care, maid and cleaning
            // commodities are created, so the butler also does those jobs.
            Worker.WorkMotive = CommodityKind.BeButler;
            Worker.Motives.CreateMotive(CommodityKind.LookAfterBabyOrToddler);
            Worker.Motives.CreateMotive(CommodityKind.BeButler);
            Worker.Motives.CreateMotive(CommodityKind.BeMaid);
            Worker.Motives.CreateMotive(CommodityKind.LookAfterChild);
            Worker.Motives.CreateMotive(CommodityKind.BabysitterClean);
        }
    }
}
