/*
 * Extends the seasonal anniversary to a married couple. A daily alarm at hour 8 checks both sims.
 * On the anniversary day it shows a notification with the anniversary number, gives both sims the
 * AnniversaryTime buff and sends kWeddingAnniversary for each. The check removes its alarm when
 * the pair has no relationship or is no longer spouses, and in the latter case also clears the
 * relationship's WeddingAnniversary.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Seasons
{
	public class WeddingAnniversary : Anniversary
	{
        #region Variables
        public SimDescription SimA;

		public SimDescription SimB;

		/// <summary>
		/// Set at construction and used only to skip the day right after the wedding.
		/// </summary>
		private DateAndTime mTimeWhenMarried;

		[Tunable]
		[TunableComment("Romantic social multiplier for two sims when they have the AnniversaryTime buff.")]
		public static float kWeddingAnniversaryRomanticSocialMultiplier = 2f;
        #endregion
        #region Methods
        public WeddingAnniversary(Season season, int daysElapsed) : base(season, daysElapsed)
		{
			mTimeWhenMarried = SimClock.CurrentTime();
		}
		public WeddingAnniversary()
		{
		}
		public override void CreateAlarm()
		{
			if (AnniversaryAlarm == AlarmHandle.kInvalidHandle)
			{
				AnniversaryAlarm = AlarmManager.Global.AddAlarmDay(8f, DaysOfTheWeek.All, CheckForWeddingAnniversary, "Wedding AnniversaryAlarm", AlarmType.NeverPersisted, null);
			}
		}
		public void CheckForWeddingAnniversary()
		{
			Sim createdSim = SimA.CreatedSim;
			Sim createdSim2 = SimB.CreatedSim;
			// A dead or uninstantiated sim skips this day but keeps the alarm, so the check
			// resumes once both sims are in the world.
			if (SimA.IsDead || SimB.IsDead || createdSim == null || createdSim2 == null)
			{
				return;
			}
			Relationship relationship = Relationship.Get(createdSim, createdSim2, false);
			if (relationship == null)
			{
				AlarmManager.Global.RemoveAlarm(AnniversaryAlarm);
				return;
			}
			if (relationship.LTR.CurrentLTR != LongTermRelationshipTypes.Spouse)
			{
				AlarmManager.Global.RemoveAlarm(AnniversaryAlarm);
				relationship.WeddingAnniversary = null;
				return;
			}
			// Without this guard, a couple married earlier on the same day would match the season
			// and day at the hour-8 check and celebrate at once.
			if (SimClock.ElapsedTime(TimeUnit.Days, mTimeWhenMarried) <= 1.0)
			{
				return;
			}
			// Unlike the base class's callback, this one does not consult ShouldCelebrate. Each
			// true result increments AnniversaryCount, which the notification shows.
			if (!CheckForAnniversary())
			{
				return;
			}
            createdSim.ShowTNSAndPlayStingIfSelectable("sting_wedding_anniversary", TNSNames.WeddingAnniversaryTNS, createdSim, createdSim2, null, null, createdSim.IsFemale, createdSim2.IsFemale, new object[]
            {
                createdSim,
                createdSim2,
                AnniversaryCount
            });
			createdSim.BuffManager.AddElement(BuffNames.AnniversaryTime, Origin.FromBeingAnniversary);
			createdSim2.BuffManager.AddElement(BuffNames.AnniversaryTime, Origin.FromBeingAnniversary);
			EventTracker.SendEvent(EventTypeId.kWeddingAnniversary, createdSim);
			EventTracker.SendEvent(EventTypeId.kWeddingAnniversary, createdSim2);
		}
        #endregion
    }
}
