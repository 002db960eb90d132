/*
 * Keeps a saved map from each sim description id to the guid of the sleeping bag that sim owns,
 * and shows a notice when the active household leaves one of its bags behind on a lot. When EP4 is
 * installed, Startup registers a listener that drops a sim's entry when its description is
 * disposed, then prunes entries that no longer resolve. Otherwise it removes the listener and
 * clears the map. UpdateOwnership and RemoveSleepingBagFromOwnershipMap write the map and
 * TryGetOwnedSleepingBag reads it. Every removal goes through RemoveSimOwnershipInternal, which
 * sets the map back to null once it is empty, so every reader must treat a null map as having no
 * owners.
 */
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.Objects
{
	[Persistable(false)]
	public static class SleepingBagUtil
	{
		public static void Startup()
		{
			if (GameUtils.IsInstalled(ProductVersion.EP4))
			{
				SleepingBagUtil.sSimDescriptionDisposedListener = EventTracker.AddListener(EventTypeId.kSimDescriptionDisposed, new ProcessEventDelegate(SleepingBagUtil.OnSimDescriptionDisposed));
				List<ulong> list = null;
				if (SleepingBagUtil.sSleepingBagOwnershipMap != null)
				{
					foreach (KeyValuePair<ulong, ObjectGuid> keyValuePair in SleepingBagUtil.sSleepingBagOwnershipMap)
					{
						ulong key = keyValuePair.Key;
						// An entry is stale if neither the sim nor its mini description, or the bag,
						// can be found any longer; stale keys are collected first because the dictionary
						// cannot be modified while it is being enumerated.
						if ((SimDescription.Find(key) == null && MiniSimDescription.Find(key) == null) || GlobalFunctions.ConvertGuidToObject<ISleepingBag>(keyValuePair.Value) == null)
						{
							if (list == null)
							{
								list = new List<ulong>();
							}
							list.Add(key);
						}
					}
					if (list != null)
					{
						foreach (ulong simDescriptionId in list)
						{
							SleepingBagUtil.RemoveSimOwnershipInternal(simDescriptionId);
						}
					}
				}
			}
			else
			{
				// Without the expansion, the listener is removed and all saved ownership is
				// discarded, so none of it carries forward.
				SleepingBagUtil.Shutdown();
				SleepingBagUtil.sSleepingBagOwnershipMap = null;
			}
		}

		public static void Shutdown()
		{
			if (SleepingBagUtil.sSimDescriptionDisposedListener != null)
			{
				EventTracker.RemoveListener(SleepingBagUtil.sSimDescriptionDisposedListener);
				SleepingBagUtil.sSimDescriptionDisposedListener = null;
			}
		}

		/// <summary>
		/// Returning Keep leaves the listener registered for every later disposal event.
		/// </summary>
		private static ListenerAction OnSimDescriptionDisposed(Event e)
		{
			SimDescriptionEvent simDescriptionEvent = e as SimDescriptionEvent;
			if (simDescriptionEvent != null)
			{
				SleepingBagUtil.RemoveSimOwnershipInternal(simDescriptionEvent.SimDescription.SimDescriptionId);
			}
			return ListenerAction.Keep;
		}

		public static void RemoveSleepingBagFromOwnershipMap(ObjectGuid objectId)
		{
			if (SleepingBagUtil.sSleepingBagOwnershipMap == null || objectId == ObjectGuid.InvalidObjectGuid)
			{
				return;
			}
			List<ulong> list = null;
			// A bag can be owned by several sims, so all keys that point at it are gathered before
			// any are removed. For example, if sims 5 and 7 both map to bag G, both entries go.
			foreach (KeyValuePair<ulong, ObjectGuid> keyValuePair in SleepingBagUtil.sSleepingBagOwnershipMap)
			{
				if (keyValuePair.Value == objectId)
				{
					if (list == null)
					{
						list = new List<ulong>();
					}
					list.Add(keyValuePair.Key);
				}
			}
			if (list != null)
			{
				foreach (ulong simDescriptionId in list)
				{
					SleepingBagUtil.RemoveSimOwnershipInternal(simDescriptionId);
				}
			}
		}

		public static void UpdateOwnership(ulong simDescriptionId, ObjectGuid newBagId)
		{
			SleepingBagUtil.CreateOwnershipMapIfNecessary();
			ObjectGuid objectGuid;
			// Assigning the bag a sim already owns is a no-op.
			if (SleepingBagUtil.sSleepingBagOwnershipMap.TryGetValue(simDescriptionId, out objectGuid) && objectGuid == newBagId)
			{
				return;
			}
			SleepingBagUtil.RemoveSimOwnershipInternal(simDescriptionId);
			// The map is created again because the removal just above sets it to null if that was
			// its only entry. For example, with {5: A}, UpdateOwnership(5, B) empties the map to
			// null, recreates it, and adds {5: B}.
			SleepingBagUtil.CreateOwnershipMapIfNecessary();
			SleepingBagUtil.sSleepingBagOwnershipMap.Add(simDescriptionId, newBagId);
		}

		public static bool TryGetOwnedSleepingBag(ulong simDescriptionId, out ISleepingBag sleepingBag)
		{
			ObjectGuid obj;
			if (SleepingBagUtil.sSleepingBagOwnershipMap == null || !SleepingBagUtil.sSleepingBagOwnershipMap.TryGetValue(simDescriptionId, out obj))
			{
				sleepingBag = null;
				return false;
			}
			// An entry whose guid no longer resolves to a bag yields false, but the entry itself
			// is left in the map.
			sleepingBag = GlobalFunctions.ConvertGuidToObject<ISleepingBag>(obj);
			return sleepingBag != null;
		}

		public static void ShowReminderForLeavingSleepingBag(Sim sim, Lot oldLot)
		{
			if (sim == null)
			{
				return;
			}
			bool flag = false;
			// No reminder is given while any active household sim is still on the lot being left.
			foreach (Sim sim2 in Household.ActiveHousehold.Sims)
			{
				if (sim2.LotCurrent == oldLot)
				{
					return;
				}
			}
			foreach (ISleepingBag sleepingBag in oldLot.GetObjects<ISleepingBag>())
			{
				ulong num;
				// A bag counts only if it is out in the world and the id it reports for its
				// placement belongs to a member of the active household.
				if (!sleepingBag.InInventory && sleepingBag.WasPlacedOutsideHomeLot(out num))
				{
					foreach (SimDescription simDescription in Household.ActiveHousehold.SimDescriptions)
					{
						if (simDescription.SimDescriptionId == num)
						{
							flag = true;
							break;
						}
					}
				}
			}
			if (flag)
			{
				DateAndTime dateAndTime = SimClock.CurrentTime();
				// Cooldown check: with the default of 3, a notice shown at 10:00 blocks further
				// notices until more than three hours have passed, that is, after 13:00.
				if (SimClock.ElapsedTime(TimeUnit.Hours, SleepingBagUtil.sLastTimeTnsWasShown, dateAndTime) > (float)SleepingBagUtil.kHoursBeforeReminderForBagLeftBehind)
				{
					sim.ShowTNSIfSelectable(Localization.LocalizeString("Gameplay/Objects/Beds/SleepingBag:LeftBehind", new object[0]), StyledNotification.NotificationStyle.kGameMessageNegative);
					SleepingBagUtil.sLastTimeTnsWasShown = dateAndTime;
				}
			}
		}

		private static void RemoveSimOwnershipInternal(ulong simDescriptionId)
		{
			if (SleepingBagUtil.sSleepingBagOwnershipMap == null)
			{
				return;
			}
			// Remove returns false for an unknown id, so the map is only emptied to null after a
			// real removal.
			if (SleepingBagUtil.sSleepingBagOwnershipMap.Remove(simDescriptionId) && SleepingBagUtil.sSleepingBagOwnershipMap.Count == 0)
			{
				SleepingBagUtil.sSleepingBagOwnershipMap = null;
			}
		}

		private static void CreateOwnershipMapIfNecessary()
		{
			if (SleepingBagUtil.sSleepingBagOwnershipMap == null)
			{
				SleepingBagUtil.sSleepingBagOwnershipMap = new Dictionary<ulong, ObjectGuid>();
			}
		}

		public static bool TryPutInvisiblyInWorld(Sim actor, ISleepingBag sleepingBag, ref Vector3 position, Vector3 forward, bool addToWorld)
		{
			// Searches near the given position using every strategy, allowing off-lot and sloped
			// spots, and writes the chosen spot back through position and forward. If no spot is
			// found, the bag is left untouched and false is returned.
			if (GlobalFunctions.FindGoodLocationNearby(sleepingBag, ref position, ref forward, 0f, SleepingBagUtil.kPlaceFromInventoryFglStrategies, SleepingBagUtil.kPlaceFromInventoryFglFlags))
			{
				sleepingBag.SetPosition(position);
				sleepingBag.SetForward(forward);
				if (addToWorld)
				{
					sleepingBag.AddToWorld();
				}
				// Zero opacity keeps the bag in place but invisible. When addToWorld is false, the
				// caller must add the bag to the world itself.
				sleepingBag.SetOpacity(0f, 0f);
				return true;
			}
			return false;
		}

		private const FindGoodLocationBooleans kPlaceFromInventoryFglFlags = (FindGoodLocationBooleans.AllowOffLot | FindGoodLocationBooleans.AllowOnSlopes);

		private const GlobalFunctions.FindGoodLocationStrategies kPlaceFromInventoryFglStrategies = GlobalFunctions.FindGoodLocationStrategies.All;

		/// <summary>
		/// Only this field carries PersistableStatic, so the listener and the last-notice time
		/// start fresh on each load.
		/// </summary>
		[PersistableStatic]
		private static Dictionary<ulong, ObjectGuid> sSleepingBagOwnershipMap = null;

		private static EventListener sSimDescriptionDisposedListener = null;

		private static DateAndTime sLastTimeTnsWasShown = default(DateAndTime);

		[Tunable]
		[TunableComment("Range:  0 - 100  Description:  Cooldown time for leaving sleeping bags behind")]
		private static int kHoursBeforeReminderForBagLeftBehind = 3;
	}
}
