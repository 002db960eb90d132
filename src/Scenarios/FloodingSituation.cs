/*
 * Tracks a repair visit on a lot. InitFixing gives the worker a repair motive and starts a
 * repeating alarm. Each time the alarm fires, CheckIfEverythingRepaired searches the lot. Once the
 * search finds nothing, the situation moves to a hang-around state before the worker leaves.
 * CleanupFixing undoes both setup steps, so it should follow InitFixing.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Miscellaneous;

namespace Sims3.Gameplay.Scenarios
{
    public class FloodingSituation : ScenarioSituation
    {
        const string sLocalizationKey = "Gameplay/Scenarios/Flooding";
        /// <summary>
        /// Joins the key prefix and the name with a colon, so "AllClean" becomes
        /// "Gameplay/Scenarios/Flooding:AllClean". Any parameters are passed through to the
        /// localizer unchanged.
        /// </summary>
        static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Stays the invalid handle until InitFixing stores the repeating alarm; CleanupFixing
        /// passes this handle to RemoveAlarm.
        /// </summary>
        AlarmHandle mHandle = AlarmHandle.kInvalidHandle;

        // Constructors
        public FloodingSituation()
            : base()
        {
        }
        public FloodingSituation(Service service, Lot lot, Sim worker, Scenario scenario)
            : base(service, lot, worker, scenario)
        {
        }

        protected override string[] WantHelpDialog()
        {
            // The order matters: prompt text first, then the yes label, then the no label.
            return new string[]  { 
          LocalizeString("WantHelp"), 
          LocalizeString("Yes"), 
          LocalizeString("No") };
        }

        protected override void InitFixing()
        {
            // The motive is created before it is set as the work motive; CleanupFixing removes it
            // and resets the work motive to None.
            Worker.Autonomy.Motives.CreateMotive(CommodityKind.BeRepairman);
            Worker.WorkMotive = CommodityKind.BeRepairman;
            // Repeats every Repairman.CheckTime minutes, first firing after one interval; it is persisted
            // so the checks survive a save and load.
            mHandle = Worker.AddAlarmRepeating(Repairman.CheckTime,
                                                    TimeUnit.Minutes,
                                                    new AlarmTimerCallback(CheckIfEverythingRepaired), Repairman.CheckTime,
                                                    TimeUnit.Minutes, 
                                                    "Time for repairman to check if everything is repaired", 
                                                    AlarmType.AlwaysPersisted);
        }

        protected override void CleanupFixing()
        {
            Worker.Autonomy.Motives.RemoveMotive(CommodityKind.BeRepairman);
            Worker.WorkMotive = CommodityKind.None;
            AlarmManager.RemoveAlarm(mHandle);
        }

        void CheckIfEverythingRepaired()
        {
            // A null result means the lot search found nothing; otherwise nothing happens and the
            // alarm fires again after the next interval.
            GameObject found = Lot.FindBrokenObject();
            if (found == null)
            {
                // Changing state ends the fixing phase, which is where the motive and alarm
                // cleanup belongs; the two localized strings are handed to the new state.
                SetState(new HangAroundBeforeLeaving(this, LocalizeString("AllClean"), LocalizeString("Leaving")));
            }
        }
    }
}
