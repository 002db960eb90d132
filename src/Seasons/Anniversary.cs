/*
 * Tracks a yearly anniversary as a season plus a day count within that season, and decides each
 * day whether today is that day. CreateAlarm registers a daily callback that calls
 * CheckForAnniversary until ShouldCelebrate is set. A true result sets ShouldCelebrate and
 * increments AnniversaryCount. The alarm handle is not saved, so CreateAlarm has to run again to
 * restore the daily check.
 */
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Seasons
{
	[Persistable()]
	public class Anniversary
    {
        #region Variables
        public Season AnniversarySeason;

		public int DaysElapsed;

		public int AnniversaryCount;

		public bool ShouldCelebrate;

        /// <summary>
        /// Left out of saving, and the alarm itself is NeverPersisted. Starting from the invalid
        /// handle is how CreateAlarm knows a new alarm is needed.
        /// </summary>
        [PersistableAttribute(false)]
        public AlarmHandle AnniversaryAlarm = AlarmHandle.kInvalidHandle;
        #endregion

        #region Methods
        public Anniversary(Season season, int daysElapsed)
        {
            AnniversarySeason = season;
            DaysElapsed = daysElapsed;
            AnniversaryCount = 0;
            ShouldCelebrate = false;
        }
        public Anniversary()
        {
        }
        public virtual void CreateAlarm()
        {
            if (AnniversaryAlarm == AlarmHandle.kInvalidHandle)
            {
                AnniversaryAlarm = AlarmManager.Global.AddAlarmDay(0.1f, DaysOfTheWeek.All, CheckForWorkAnniversary, "Work AnniversaryAlarm", AlarmType.NeverPersisted, null);
            }
        }
        private void CheckForWorkAnniversary()
        {
            // Once a celebration is flagged, the daily check stops counting until ShouldCelebrate
            // is cleared, so AnniversaryCount is not bumped again.
            if (ShouldCelebrate)
            {
                return;
            }
            CheckForAnniversary();
        }
        public bool CheckForAnniversary()
        {
            Season currentSeason = SeasonsManager.CurrentSeason;
            bool flag = currentSeason == AnniversarySeason;
            int num = (int)SeasonsManager.DaysElapsed;
            bool flag2 = false;
            // If the anniversary's season is switched off, the day falls on the first day (num 0)
            // of the next enabled season.
            if (!SeasonsManager.GetSeasonEnabled(AnniversarySeason))
            {
                Season nextEnabledSeason = SeasonsManager.GetNextEnabledSeason(AnniversarySeason);
                if (nextEnabledSeason == currentSeason && num == 0)
                {
                    flag2 = true;
                }
            }
            // Handles dates past the season's end. With DaysElapsed 10 and a 7-day season the day
            // can never match exactly, and 7 - num < 1 only holds once num reaches 7 or more.
            if (flag)
            {
                uint seasonLength = SeasonsManager.GetSeasonLength(currentSeason);
                if ((long)(ulong)seasonLength < DaysElapsed && (long)(ulong)seasonLength - num < 1L)
                {
                    flag2 = true;
                }
            }
            // Otherwise only an exact match of season and day counts.
            if (!flag2 && (!flag || DaysElapsed != num))
            {
                return false;
            }
            ShouldCelebrate = true;
            AnniversaryCount++;
            return true;
        }
        #endregion
    }
}
