/*
 * Decides, on a holiday day, which seasonal NPC party to throw. OnHolidayDayStarted picks an event
 * type and hour from the current season, listens for that player event and sets a persisted alarm.
 * If the player's event fires first, PlayerScheduledParty cancels the alarm and the NPC party
 * never happens. If the alarm fires first, ScheduleNpcParty removes the listener and starts the
 * season's NPC party two hours later. Both paths go through ClearData, which resets the shared
 * static handles.
 */
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Situations
{
  /// <summary>
  /// Class which determines what kind of seasonal npc party (if any) to schedule.
  /// </summary>
  public abstract class NpcSeasonalPartyManager
  {
    [Tunable, TunableComment( "How many hours from the schedule time of the npc party to actually start the party." )]
    private static float kHoursFromScheduleToStart = 2f;

    /// <summary>
    /// Handle of the pending alarm, or kInvalidHandle when none is pending.
    /// </summary>
    public static AlarmHandle sStartNpcSesonalPartyAlarm = AlarmHandle.kInvalidHandle;
    /// <summary>
    /// Listener for the player's own party event. It is null when nothing is pending.
    /// </summary>
    private static EventListener sPlayerScheduledPartyEvent = null;

    private NpcSeasonalPartyManager()
    { }

    public static void OnHolidayDayStarted()
    {
      EventTypeId partyScheduledEvent = EventTypeId.kEventNone;
      float hour = 0;
      // If the season matches no case, the event stays kEventNone and the hour stays 0.
      switch( SeasonsManager.CurrentSeason )
      {
        case Season.Summer:
          partyScheduledEvent = EventTypeId.kSchedulePoolParty;
          hour = NpcPoolParty.kHourToScheduleNpcPoolParty;
          break;

        case Season.Fall:
          partyScheduledEvent = EventTypeId.kCostumePartyScheduled;
          hour = NpcCostumeParty.kHourToScheduleNpcCostumeParty;
          break;

        case Season.Winter:
          partyScheduledEvent = EventTypeId.kFeastPartyScheduled;
          hour = NpcFeastParty.kHourToScheduleNpcFeastParty;
          break;

        case Season.Spring:
          partyScheduledEvent = EventTypeId.kThrewParty;
          hour = NpcHouseParty.kHourToScheduleNpcHouseParty;
          break;
      }

      // The listener and the alarm are registered together. Whichever callback runs first clears
      // both.
      sPlayerScheduledPartyEvent = EventTracker.AddListener( partyScheduledEvent, PlayerScheduledParty );
      // The season's tunable hour is passed as the alarm's time in hours. AlwaysPersisted keeps it
      // across saves.
      sStartNpcSesonalPartyAlarm = AlarmManager.Global.AddAlarm( hour, TimeUnit.Hours, ScheduleNpcParty, "Schedule Npc Party Alarm", AlarmType.AlwaysPersisted, null );
    }


    private static ListenerAction PlayerScheduledParty( Event e )
    {
      // The alarm is removed here, but the listener is not. Returning Remove lets EventTracker
      // drop the listener itself.
      ClearData( false );
      return ListenerAction.Remove;
    }

    
    private static void ScheduleNpcParty()
    {
      // Passing true removes both the listener and the alarm before any party starts.
      ClearData( true );

      if( SeasonsManager.Enabled )
      {
        Season currentSeason = SeasonsManager.CurrentSeason;
        // For example, with the default 2 hours, an alarm firing at 11 gives a start time of 13.
        DateAndTime startTime = SimClock.Add( SimClock.CurrentTime(), TimeUnit.Hours, kHoursFromScheduleToStart );
        // Each start call's bool result is ignored.
        switch( currentSeason )
        {
          case Season.Summer:
            NpcPoolParty.StartNpcPoolParty( startTime );
            break;

          case Season.Fall:
            NpcCostumeParty.StartNpcCostumeParty( startTime );
            break;

          case Season.Winter:
            NpcFeastParty.StartNpcFeastParty( startTime );
            break;

          case Season.Spring:
            NpcHouseParty.StartNpcHouseParty( startTime );
            break;

          case 0:
            break;
        }
      }
    }

    private static void ClearData( bool removeListener )
    {
      // The alarm is removed even when the callback came from the alarm itself, and the handle is
      // then reset.
      AlarmManager.Global.RemoveAlarm( sStartNpcSesonalPartyAlarm );
      sStartNpcSesonalPartyAlarm = AlarmHandle.kInvalidHandle;
      if( removeListener )
      {
        EventTracker.RemoveListener( sPlayerScheduledPartyEvent );
      }
      
      // The field is cleared on both paths, after any removal.
      sPlayerScheduledPartyEvent = null;
    }
  }
}
