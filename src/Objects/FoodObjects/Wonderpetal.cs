/*
 * Defines the Wonderpetal herb, with a nausea multiplier starting at 2 and a study rate bump, and
 * computes a school effort multiplier from the academic class buff tables. SchoolEffortMultiplier
 * finds HerbWonderpetal's position in kBuffsThatModifyAcademic once, caches it in
 * sWonderpetalIndex, and reads the matching entry of kBuffMultipliers.
 */
using System;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.SimIFace;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Academics;

namespace Sims3.Gameplay.Objects.FoodObjects
{
    public class Wonderpetal : Herb
    {
        [Tunable, TunableComment("Range: Float.  Description: Chance of Nausea multiplier when ingesting Wonderpetal.")]
        private static float kNauseaMultiplier = 2f;

        public static float sNauseaMultiplier
        {
            get { return kNauseaMultiplier; }
        }


        [Tunable, TunableComment("Range: Float.  Description: Study rate increase for Sims with Wonderpetal moodlet.")]
        private static float kStudyRateBump = .10f;

        public static float StudyRateBump
        {
            get { return kStudyRateBump; }
        }

        public static float SchoolEffortMultiplier
        {
            get 
            {
                // -2 means not yet searched and -1 means searched but not found, so the scan runs
                // only once and later changes to sHerbBuff or the buff list are not picked up.
                if (sWonderpetalIndex == -2)
                {
                    sWonderpetalIndex = -1;
                    int index = -1;
                    foreach (BuffNames buff in AcademicCourse.AttendUniversityClassInRabbitHole.kBuffsThatModifyAcademic)
                    {
                        index++;
                        if (buff == sHerbBuff) { sWonderpetalIndex = index; break; }
                    }
                }
                // Returns 1 plus the matched entry, so an entry of 0.2 gives 1.2, and returns
                // exactly 1 when the buff is not listed.
                return 1f + ((sWonderpetalIndex>=0) ? AcademicCourse.AttendUniversityClassInRabbitHole.kBuffMultipliers[sWonderpetalIndex] : 0f);

            }
        }

        public static BuffNames sHerbBuff = BuffNames.HerbWonderpetal;
        protected override BuffNames HerbBuff
        {
            get { return sHerbBuff; }
        }

        protected override float NauseaChanceMultiplier
        {
            get { return kNauseaMultiplier; }
        }

        /// <summary>
        /// Starts at the not-yet-searched value -2.
        /// </summary>
        private static int sWonderpetalIndex = -2;
    }
}
