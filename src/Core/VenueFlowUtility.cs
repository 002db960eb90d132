using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.UI;

namespace Sims3.Gameplay.Core
{
	/// <summary>
	/// Provides base functionality for turning venues on and off at their scheduled times.
	/// This class starts alarms to run at the times venues scheduled open and close while opening and closing them.  
	/// A venue is identified by a lot that has an object of type MetaAutonomyVenueType that matches the 
	/// MetaAutonomyVenueType of this VenueFlowHelper.
	/// 
	/// Extending classes can override methods to add extra logic, such as specific lighting and sound control.
	/// These events will occur every day of the week.
	/// </summary>
	public class VenueFlowUtility : IAlarmOwner
	{
		private const string kLocalizationKey = "Gameplay/Core/VenueFlowUtility";

		protected MetaAutonomyTuning mData;
		protected AlarmHandle mVenueOpenAlarm = AlarmHandle.kInvalidHandle;
		protected AlarmHandle mVenueCloseAlarm = AlarmHandle.kInvalidHandle;
		protected AlarmHandle mVenueStaggeredExitAlarm = AlarmHandle.kInvalidHandle;
		protected AlarmHandle mRemindVenueGuestsToLeave = AlarmHandle.kInvalidHandle;
		protected AlarmHandle mRemindVenueNpcGuestsToLeave = AlarmHandle.kInvalidHandle;
		protected AlarmHandle mExtendedClosingTimeAlarm = AlarmHandle.kInvalidHandle;

		[Tunable]
		[TunableComment("Range:  0+  Description:  How often the exit venue alarm repeats for pushing guests to leave a closed venue (in mins).")]
		private static float kExitVenueAlarmRepeatTime = Skills.Bartending.ExitVenueAlarmRepeatTime;

		[Tunable]
		[TunableComment("Range:  0+  Description:  Time in hours before a venue opens when the visit lot option is not greyed out")]
		private static float kTimeBeforeVenueOpenWhenAllowedToVisit = Skills.Bartending.kTimeBeforeVenueOpenWhenAllowedToVisit;

		[Tunable]
		[TunableComment("Range:  0+  Description: Chance that an NPC will choose to immediately go home when the venue closes. Be aware that sims might be pushed to leave multiple times")]
		private static float kChanceNPCImmediatelyGoesHomeAfterVenueCloses = Skills.Bartending.kChanceNPCImmediatelyGoesHomeAfterVenueCloses;

		[Tunable]
		[TunableComment("Range:  0+  Description:  The time delta, in Sim hours, before closing when NPC Sims will start going home")]
		private static float kStaggeredExitTimeDelta = Skills.Bartending.StaggeredExitTimeDelta;

		[Tunable]
		[TunableComment("Range:  0+  Description:  The time interval, in Sim minutes, when we will try to send NPC Sims home when close to closing time")]
		private static float kStaggeredExitTimeInterval = Skills.Bartending.StaggeredExitTimeInterval;

		[Tunable]
		[TunableComment("Range:  0+  Description:  The chance that an NPC Sim will go home when close to closing time")]
		private static float kStaggeredExitChance = Skills.Bartending.StaggeredExitChance;

		[Tunable]
		[TunableComment("Range:  0+  Description:  The time at which, even with parties going on, venues will close")]
		private static float kTimeOfPartyEnd = Skills.Bartending.TimeOfPartyEnd;

		[Tunable]
		[TunableComment("Range:  0+  Description:  The interval, in Sim minutes, at which we check if a party has ended")]
		private static float kPartyEndCheckInterval = Skills.Bartending.PartyEndCheckInterval;

		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString("Gameplay/Core/VenueFlowUtility:" + name, parameters);
		}

		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, "Gameplay/Core/VenueFlowUtility:" + name, parameters);
		}

		private static List<VenueFlowUtility> sVenueHelpers = new List<VenueFlowUtility>();

		#region Management
		/// <summary>
		/// Creates helpers for all venues.
		/// </summary>
		public static void Startup()
		{
			MetaAutonomyTuning data;
			foreach (MetaAutonomyVenueType type in Enum.GetValues(typeof(MetaAutonomyVenueType)))
			{
				data = MetaAutonomyManager.GetTuning(type);
				if (data != null && data.HasHours())
				{
					// Create helper even in cases where it might not be necessary to get the alarms set.
					AddNewHelperToVenueHelpersList(new VenueFlowUtility(data));
				}
			}
		}

		/// <summary>
		/// Add a new venue helper to the internal list so it will show up as a venue in the game.
		/// </summary>
		/// <param name="helper">Helper to add.</param>
		public static void AddNewHelperToVenueHelpersList(VenueFlowUtility helper)
		{
			sVenueHelpers.Add(helper);
		}

		/// <summary>
		/// Shuts down all venue helpers.
		/// </summary>
		public static void Shutdown()
		{
			// Clearing the list does not remove the alarms registered by each helper.
			sVenueHelpers.Clear();
		}
		#endregion

		/// <summary>
		/// Constructor for VenueFlowHelper.
		/// </summary>
		/// <param name="data">Data containing venue information.</param>
		public VenueFlowUtility(MetaAutonomyTuning data)
		{
			mData = data;

			Initialize();
		}

		/// <summary>
		/// Initializes the venue.
		/// </summary>
		public virtual void Initialize()
		{
			if (DoesDataHaveHours())
			{
				float open = GetHourOpenFromData();
				float close = GetHourClosedFromData();

				// NeverPersisted alarms are not saved, so Initialize must set them up again on
				// every startup.
				mVenueOpenAlarm = AlarmManager.Global.AddAlarmDay(open, DaysOfTheWeek.All, OnOpen, "Venue - Open Venue", AlarmType.NeverPersisted, this);
				mVenueCloseAlarm = AlarmManager.Global.AddAlarmDay(close, DaysOfTheWeek.All, OnClose, "Venue - Close Venue", AlarmType.NeverPersisted, this);

				float staggeredExitTime = close - kStaggeredExitTimeDelta;
				// Wraps a closing time near midnight back into the 0-24 range. Example: close 1.0
				// with a 2-hour delta gives -1.0, stored as 23.0.
				staggeredExitTime = (staggeredExitTime < 0) ? staggeredExitTime + 24.0f : staggeredExitTime;

				mVenueStaggeredExitAlarm = AlarmManager.Global.AddAlarmDay(staggeredExitTime, DaysOfTheWeek.All, OnBeginStaggeredExit, "Venue - Start Staggered Exit", AlarmType.NeverPersisted, this);

				// Alarms only fire at their next scheduled hour, so a helper created while the
				// venue should already be open or closed has to apply that state now. Otherwise
				// the lot would stay in its load-time state until the next open or close alarm.
				if (SimClock.IsTimeBetweenTimes(open, close))
				{
					OnOpen();

					// The unwrapped value can be negative here, unlike the alarm time above, so it
					// is passed as computed.
					if (SimClock.IsTimeBetweenTimes(close - kStaggeredExitTimeDelta, close))
					{
						OnBeginStaggeredExit();
					}
				} 
				else
				{
					OnClose();
				}
			}
		}

		/// <summary>
		/// Define if data has required info.
		/// </summary>
		/// <returns>True if data is properly defined.</returns>
		protected virtual bool DoesDataHaveHours()
		{
			return mData.HasHours();
		}

		/// <summary>
		/// Gets the hour that the venue opens.
		/// </summary>
		/// <returns>An hour from 0.0f to 24.0f indicating the time the venue opens.</returns>
		protected virtual float GetHourOpenFromData()
		{
			return mData.HourOpen;
		}

		/// <summary>
		/// Gets the hour that the venue closes.
		/// </summary>
		/// <returns>An hour from 0.0f to 24.0f indicating the time the venue closes.</returns>
		protected virtual float GetHourClosedFromData()
		{
			return mData.HourClose;
		}

		protected virtual void OnBeginStaggeredExit()
		{
			mRemindVenueNpcGuestsToLeave = AlarmManager.Global.AddAlarmRepeating(0, TimeUnit.Minutes, 
				RemindVenueNpcGuestsToLeave, kStaggeredExitTimeInterval, TimeUnit.Minutes, 
				"Venue - Remind NPCs to leave", AlarmType.NeverPersisted, this);
		}

		/// <summary>
		/// Called when a venue closes.
		/// </summary>
		protected virtual void OnClose()
		{
			// remove the extended closing time alarm if we have one
			AlarmManager.Global.RemoveAlarm(mExtendedClosingTimeAlarm);
			mExtendedClosingTimeAlarm = AlarmHandle.kInvalidHandle;

			// now start whatever time-based events we use
			bool hasShownTns = false;
			foreach (Lot lot in LotManager.AllLots)
			{
				if (lot.GetMetaAutonomyVenueType() == mData.Type)
				{
					bool isRequested;
					if ( !IsClosingTimeExtended(lot, out isRequested))
					{
						string tnsText = "VenueClosing";
						if (isRequested)
						{
							tnsText = "VenueClosingExtended";
						}

						hasShownTns = Close(lot, hasShownTns, tnsText);
					}
					else
					{
						// While a party keeps a lot open, OnClose schedules itself again every
						// kPartyEndCheckInterval minutes. It repeats until IsClosingTimeExtended
						// is false and the lot is finally closed. Only one such alarm is
						// scheduled, however many lots are extended.
						if (mExtendedClosingTimeAlarm == AlarmHandle.kInvalidHandle)
							mExtendedClosingTimeAlarm = AlarmManager.Global.AddAlarm(kPartyEndCheckInterval, TimeUnit.Minutes, OnClose,
								"Venue - Extended Closing Time", AlarmType.NeverPersisted, this);
					}
				}
			}

			// Closing replaces the staggered NPC nudging with the stricter reminder below, which
			// targets every actor.
			AlarmManager.Global.RemoveAlarm(mRemindVenueNpcGuestsToLeave);
			mRemindVenueNpcGuestsToLeave = AlarmHandle.kInvalidHandle;

			// An initial delay of 0 makes the first reminder run at once. The reminder stops
			// itself once no Sim needs pushing out.
			AlarmManager.Global.RemoveAlarm(mRemindVenueGuestsToLeave);
			mRemindVenueGuestsToLeave = AlarmManager.Global.AddAlarmRepeating(0, TimeUnit.Minutes,
				RemindVenueGuestsToLeave, kExitVenueAlarmRepeatTime, TimeUnit.Minutes, 
				"Remind venue guests to leave", AlarmType.NeverPersisted, this);
		}
		   
		/// <summary>
		/// Called when a venue opens.
		/// </summary>
		protected virtual void OnOpen()
		{
			// Guests who are still being told to leave from the last closing must stop being
			// pushed once the venue opens again.
			AlarmManager.Global.RemoveAlarm(mRemindVenueGuestsToLeave);

			foreach (Lot lot in LotManager.AllLots)
			{
				if (lot.GetMetaAutonomyVenueType() == mData.Type)
				{
					TurnOnAllLightsOnLot(lot);

                    if ( lot.VenueAmbienceManager != null )
                        lot.VenueAmbienceManager.StartSounds();

					lot.RefreshObjectCacheUsers();
				}
			}
		}

		/// <summary>
		/// Iterates through all objects checking for LightGameObject and turns their light on.
		/// </summary>
		/// <param name="lot">Lot to turn lights objects on.</param>
		protected static void TurnOnAllLightsOnLot(Lot lot)
		{
			List<LightGameObject> lightObjects = new List<LightGameObject>(Queries.GetObjects<LightGameObject>(lot));
			foreach (LightGameObject lightObj in lightObjects)
			{
				// Outdoor lights are left alone. Only indoor lights follow the venue hours.
				if (!lightObj.IsOutside)
				{
					lightObj.SwitchLight(true, false);
				}
			}
		}

		/// <summary>
		/// Iterates through all objects checking for LightGameObject and turns their light off.
		/// </summary>
		/// <param name="lot">Lot to turn off light objects on.</param>
		protected static void TurnOffAllLightsOnLot(Lot lot)
		{
			List<LightGameObject> lightObjects = new List<LightGameObject>(Queries.GetObjects<LightGameObject>(lot));
			foreach (LightGameObject lightObj in lightObjects)
			{
			    // Indoor only, matching TurnOnAllLightsOnLot, so outdoor lights are never switched
			    // off by closing.
			    if (!lightObj.IsOutside)
				{
					lightObj.SwitchLight(false, false);
				}
			}
		}
		/// <summary>
		/// Returns true if it's after this venue's closing time, and in the time slot given up until kTimeOfPartyEnd.
		/// </summary>
		/// <param name="lot">Lot for the venue.</param>
		/// <returns>True if it's after this venue's closing time, and in the time slot given up until kTimeOfPartyEnd.</returns>
		protected virtual bool IsClosingTimeExtended(Lot lot)
		{
			bool isRequested;
			return IsClosingTimeExtended(lot, out isRequested);
		}

		/// <summary>
		/// Returns true if there's a party happening in the venue and the time is after this venue's closing time and before kTimeOfPartyEnd
		/// </summary>
		/// <param name="lot">Lot for the venue.</param>
		/// <param name="isRequested">True if this venue's closing time was extended by having a requested party</param>
		/// <returns>True if there's a party happening in the venue and it's after this venue's closing time and before kTimeOfPartyEnd.</returns>
		protected virtual bool IsClosingTimeExtended(Lot lot, out bool isRequested)
		{
			isRequested = false;
			
			// if there's a party and we are after closing time, then keep the venue open for TOOL PARTIES ONLY!
			List<BachelorParty> parties = Situation.GetSituations<BachelorParty>();
			foreach (BachelorParty party in parties)
			{
				// Only a started BachelorParty on this exact lot extends the closing time. Other
				// situations never do.
				if (party.Lot == lot && party.Started)
				{
					isRequested = true;
					// The window starts at HourOpen, not at closing, so the whole span from
					// opening up to kTimeOfPartyEnd counts as extended. isRequested is set to true
					// even when the time check fails, so the closing message changes to the
					// extended version.
					return SimClock.IsTimeBetweenTimes(mData.HourOpen, kTimeOfPartyEnd);
				}
			}

			return false;
		}


		/// <summary>
		/// Iterates through all objects checking for IDisturbingElectronicObject and turns them off.
		/// </summary>
		/// <param name="lot">Lot to deactivate the music objects on.</param>
		protected static void TurnOffAllMusicOnLot(Lot lot)
		{
			List<IDisturbingElectronicObject> musicObjects = new List<IDisturbingElectronicObject>(Queries.GetObjects<IDisturbingElectronicObject>(lot));
			foreach (IDisturbingElectronicObject musicObj in musicObjects)
			{
				musicObj.TurnOff();
			}
		}

		/// <summary>
		/// Close the venue and cancel visitor interactions.
		/// </summary>
		/// <param name="lot">Lot of venue to close.</param>
		/// <param name="hasShownTns">True if a TNS notification has already been shown.</param>
		/// <param name="tnsMessage">Message to show in the notification.</param>
		/// <returns>True if notification has been shown.</returns>
		protected virtual bool Close(Lot lot, bool hasShownTns, string tnsMessage)
		{
			TurnOffAllLightsOnLot(lot);
			TurnOffAllMusicOnLot(lot);

            if ( lot.VenueAmbienceManager != null )
                lot.VenueAmbienceManager.StopSounds() ;

			// Object caches are refreshed after lights, music and sounds change, so users see the
			// closed state.
			lot.RefreshObjectCacheUsers();

			List<Sim> peopleOnLot = lot.GetSims();
			foreach (Sim Sim in peopleOnLot)
			{
				if (IsSimInsideVenue(Sim, lot))
				{
					Sim.InteractionQueue.CancelAllInteractions();

					if (!hasShownTns && Sim.IsSelectable)
					{
						hasShownTns = true;
						ShowVenueTnsMessage(Sim, LocalizeString(tnsMessage), lot);
					}
				}
			}

			// clean up any show controller object (usefull if party is requested during a show)
			List<IShowController> showControllers = new List<IShowController>(lot.GetObjects<IShowController>());
			foreach (IShowController showController in showControllers)
			{
                showController.PostShowCleanUp();
			}

			// cleanup any show floor
			List<IShowFloor> showFloorObjs = new List<IShowFloor>(lot.GetObjects<IShowFloor>());
			foreach(IShowFloor showFloorObj in showFloorObjs)
			{
				showFloorObj.ResetShowFloor();
                showFloorObj.SetupShowFloorWithSittingLocations();
			}

		    return hasShownTns;
		}


		/// <summary>
		/// The actual work of pushing visitors to leave after the venue has closed.
		/// </summary>
		protected virtual void RemindVenueGuestsToLeave()
		{
			bool foundSimToPushOutOfVenue = false;
			foreach (Lot lot in LotManager.AllLots)
			{
				if (lot.GetMetaAutonomyVenueType() == mData.Type)
				{
					// An extended lot still counts as found, so the reminder alarm keeps repeating
					// through the party and clears the lot after it ends.
					if (IsClosingTimeExtended(lot))
					{
						foundSimToPushOutOfVenue = true;
						continue;
					}

					List<Sim> peopleOnLot = lot.GetAllActors();
					foreach (Sim Sim in peopleOnLot)
					{
						if (MakeSimLeaveVenueIfNecessary(Sim, lot))
						{
							foundSimToPushOutOfVenue = true;
						}
					}
				}
			}

			// This only happens when no lot of this type has a Sim inside or a party running.
			if (!foundSimToPushOutOfVenue)
			{
				// we don't need to do this alarm anymore
				AlarmManager.Global.RemoveAlarm(mRemindVenueGuestsToLeave);
			}
		}

		/// <summary>
		/// As closing time approaches, push NPC Sims to leave grounds
		/// </summary>
		protected virtual void RemindVenueNpcGuestsToLeave()
		{
			foreach (Lot lot in LotManager.AllLots)
			{
				if (lot.GetMetaAutonomyVenueType() == mData.Type)
				{
					if (IsClosingTimeExtended(lot)) {
						continue;
					}
					List<Sim> peopleOnLot = lot.GetSims();
					foreach (Sim Sim in peopleOnLot)
					{

						// Sims that are selectable, in a conversation or holding an active role
						// are never nudged early. Each eligible NPC rolls kStaggeredExitChance
						// again on every interval, so the chance of leaving adds up over time.
						if (Sim.IsNPC && (Sim.Conversation == null)
							&& !Sim.SimDescription.HasActiveRole 
							&& RandomUtil.RandomChance01(kStaggeredExitChance))
						{
							MakeSimLeaveVenueIfNecessary(Sim, lot);
						}
					}
				}
			}
		}

		/// <summary>
		/// Forces at  Sim to leave.
		/// </summary>
		/// <param name="sim">Sim to force to leave.</param>
		/// <param name="lot">The venue lot.</param>
		/// <returns>True if the sim has left.</returns>
		public static bool MakeSimLeaveVenueIfNecessary(Sim sim, Lot lot)
		{
			if (IsSimInsideVenue(sim, lot))
			{
				// only want to do allow "selectable" Sims to be able to not go home immediately after the venue closes
				bool seedKillInteraction = (!sim.IsSelectable && RandomUtil.RandomChance(kChanceNPCImmediatelyGoesHomeAfterVenueCloses));
				return VisitSituation.MakeSimExitToYard(lot, sim, seedKillInteraction);
			}

			return false;
		}

		/// <summary>
		/// Show a TNS notification for a Sim at this venue.
		/// </summary>
		/// <param name="tnsText">Text to show in the TNS.</param>
		protected virtual void ShowTnsMessage(string tnsText)
		{
			foreach (Lot lot in LotManager.AllLots)
			{
				if (lot.GetMetaAutonomyVenueType() == mData.Type)
				{
					// See if an household Sim is currently here
					List<Sim> Sims = Household.ActiveHousehold.Sims;
					foreach (Sim sim in Sims)
					{
						if (sim.LotCurrent == lot)
						{
							ShowVenueTnsMessage(sim, tnsText, lot);
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Determines if this Sim is inside the building.
		/// </summary>
		/// <param name="sim">The Sim.</param>
		/// <param name="lot">The lot.</param>
		/// <returns>True if the sim is inside the venue.</returns>
		protected static bool IsSimInsideVenue(Sim sim, Lot lot)
		{
			// A Sim counts as inside when it is indoors. It also counts when it stands outdoors on
			// a different level from the default front door, such as a rooftop. With no front
			// door, an outdoor Sim is never treated as inside.
			if (!sim.IsOutside)
			{
				return true;
			}

			Door frontDoor = lot.GetFrontDoor(eFrontDoorType.kDefault);
			if (frontDoor != null)
			{
				return frontDoor.Level != sim.Level;
			}

			return false;
		}

		/// <summary>
		/// Shows a notification over the head of a given Sim.
		/// </summary>
		/// <param name="actor">The Sim to show the TNS above.</param>
		/// <param name="localizedString">The TNS message.</param>
		/// <param name="lot">Lot of venue..</param>
		public static void ShowVenueTnsMessage(Sim actor, string localizedString, Lot lot)
		{
			ObjectGuid ownerObjId = ObjectGuid.InvalidObjectGuid;
			StyledNotification.NotificationStyle ownerNotification = StyledNotification.NotificationStyle.kSimTalking;

			// An owner portrait is only looked up when ProductVersion.EP3 is installed. Otherwise
			// the Sim-talking style with no owner is used.
			if (GameUtils.IsInstalled(ProductVersion.EP3))
			{
				List<IShowController> showControllers = new List<IShowController>(lot.GetObjects<IShowController>());

				foreach (IShowController showController in showControllers)
				{
					if (showController != null && showController.OwnerProprietor != null)
					{
						ownerObjId = showController.OwnerProprietor.ObjectId;
						ownerNotification = StyledNotification.NotificationStyle.kGameMessagPositiveWithHouseholdImage;
						break;
					}
				}
			}

			actor.ShowTNSIfSelectable(localizedString, ownerNotification, ownerObjId, ObjectGuid.InvalidObjectGuid);
		}
	}
}
