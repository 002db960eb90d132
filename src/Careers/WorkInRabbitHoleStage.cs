/*
 * Runs the work or school day as a time-of-day stage, but while the sim is at work before the
 * shift starts its caption reads as waiting instead of showing the finish time.
 */
using Sims3.SimIFace;

using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ChildAndTeenUpdates;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.UI;
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.Careers
{
    public class WorkInRabbitHoleStage : TimeOfDayStage
    {
        Career mJobOrSchool;

        private WorkInRabbitHoleStage() { }

        public WorkInRabbitHoleStage(string name, float timeOfCompletion, float maxDurationInHours, Career jobOrSchool)
            : base(name, timeOfCompletion, maxDurationInHours)
        {
            mJobOrSchool = jobOrSchool;
        }

        public override string Name
        {
            get
            {
                // Without a current level there is no finish time, so a fixed caption is returned.
                if (mJobOrSchool.CurLevel == null)
                {
                    return "Career Data Not Loaded";
                }

                DateAndTime now = SimClock.CurrentTime();
                float startTime = mJobOrSchool.StartTime;
                float endTime = mJobOrSchool.CurLevel.FinishTime();
                // Start 9, end 17, hour 7: 7 < 9 and 17 > 9, so waiting. For an overnight shift,
                // start 22 and end 6: hour 20 gives waiting, since 20 > 6. Hour 3 fails both tests
                // and keeps the normal name.
                if (now.Hour < startTime && 
                    (endTime > startTime || now.Hour > endTime))
                {
                    // A sim who is not at work yet falls through to the base name.
                    if (mJobOrSchool.IsAtWork)
                    {
                        if (mJobOrSchool is School)
                        {
                            return WorkInRabbitHole.LocalizeString("WaitingToStartSchool");

                        }
                        else
                        {
                            return WorkInRabbitHole.LocalizeString("WaitingToStartWork");

                        }
                    }
                }
                return base.Name;
            }
        }
    }
}
