/*
 * Runs a firefighter's visit to clean up after a fire. InitFixing gives the worker a scenario work
 * motive and starts two persisted alarms: a repeating ash-pile check and a one-shot time limit.
 * The situation moves to HangAroundBeforeLeaving when enough ash piles are gone or when the time
 * limit runs out. CleanupFixing removes the motive and both alarms.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Scenarios
{
    public class FireDamageSituation : ScenarioSituation
    {
        private const string sLocalizationKey = "Gameplay/Scenarios/FireDamage";
        /// <summary>
        /// Keys take the form prefix, colon, name; for example "Yes" becomes
        /// "Gameplay/Scenarios/FireDamage:Yes".
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/Scenarios/FireDamage" + ":" + name, parameters);
        }

        AlarmHandle mHandle = AlarmHandle.kInvalidHandle;
        AlarmHandle mTimeHandle = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// -1 means no baseline has been taken yet; the first alarm tick replaces it with the
        /// current ash-pile count.
        /// </summary>
        int mInitialAshPileCount = -1;

        public FireDamageSituation()
        {
        }

        public FireDamageSituation(Service service, Lot lot, Sim worker, Scenario scenario)
            : base(service, lot, worker, scenario)
        {
        }

        protected override string[] WantHelpDialog()
        {
            // The question text comes first, followed by the Yes and No choice labels.
            string[] choices = 
            { 
                LocalizeString("WantHelp"),
                LocalizeString("Yes"), 
                LocalizeString("No")
            };

            return choices;
        }

        protected override void InitFixing()
        {
            Worker.Motives.CreateMotive(CommodityKind.BeScenarioFirefighter);
            Worker.WorkMotive = CommodityKind.BeScenarioFirefighter;
            (Service as Firefighter).ValidServiceMotives.Add(CommodityKind.BeScenarioFirefighter);

            // The first check and the repeat interval reuse the maid and repairman check times, in
            // minutes.
            mHandle = Worker.AddAlarmRepeating(Maid.CheckTime, TimeUnit.Minutes, CheckIfEverythingCleaned, 
                Repairman.CheckTime, TimeUnit.Minutes, "Time for repairman to check if everything is repaired", AlarmType.AlwaysPersisted);
            mTimeHandle = Worker.AddAlarm(FireDamage.kTimeToHelp, TimeUnit.Hours, TimeToLeave, "Max Time to Help", AlarmType.AlwaysPersisted);
        }

        protected override void CleanupFixing()
        {
            Worker.Motives.RemoveMotive(CommodityKind.BeScenarioFirefighter);
            Worker.WorkMotive = CommodityKind.None;

            Worker.RemoveAlarm(mHandle);
            Worker.RemoveAlarm( mTimeHandle );
        }

        private void TimeToLeave()
        {
            // The one-shot alarm has already fired, so its stored handle is reset to the invalid
            // value.
            mTimeHandle = AlarmHandle.kInvalidHandle;
            SetState(new HangAroundBeforeLeaving(this, LocalizeString("AllClean"), LocalizeString("Leaving")));
        }

        private void CheckIfEverythingCleaned()
        {
            int count = (int)Queries.CountObjects<AshPile>(Lot);
            if (mInitialAshPileCount == -1) {
                mInitialAshPileCount = count;
            }

            // The baseline is the count at the first check, not when fixing began. With 10 piles
            // at that check and kAshPilesToClean of 4, the switch happens once 6 or fewer remain.
            if (count + FireDamage.kAshPilesToClean <= mInitialAshPileCount)
            {
                SetState(new HangAroundBeforeLeaving(this, LocalizeString("AllClean"), LocalizeString("Leaving")));
            }
        }
    }
}
