/*
 * Loads store set-object definitions from the SetObjects_store spreadsheet into a static table
 * keyed by SetID, then answers whether a set is complete in a room, on a lot, or across the world.
 * A set is complete when the number of distinct set-object IDs found matches the row's quantity
 * exactly. Bonus queries then return buffs, skill multipliers, occupation multipliers,
 * relationship multipliers or lifetime happiness from complete sets. Every completion check that
 * succeeds also triggers a notification that is shown once per device, and lifetime happiness is
 * likewise granted once per set through DeviceConfig flags. A hot install re-reads the sheet but
 * never replaces an existing entry.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.UI.Controller;
using System.Collections.Generic;

using System;
namespace Sims3.Gameplay.StoreSystems
{
	[Persistable(false)]
	public static class SetObjectHelper
	{
		/// <summary>
		/// World is only handled by IsSetComplete; the bonus switches ignore it.
		/// </summary>
		public enum LocationType : short
		{
			Room = 0,
			Lot = 1,
			World = 2
		}

		public enum AddRemove : short
		{
			Add = 0,
			Remove = 1
		}

		[Persistable(false)]
		internal class SetObject
		{
			internal uint Id;

			internal uint Quantity;

			internal string TnsSetComplete;

			internal string SfxSetComplete;

			internal BuffNames BuffRoom;

			internal BuffNames BuffLot;

			internal PairedListDictionary<SkillNames, float> SkillEffects;

			internal float LTRMultiplier;

			internal PairedListDictionary<OccupationNames, float> OccupationEffects;

			internal uint LifetimeHappynessGain;
		}

		private static readonly string sLocalizationKey = "Gameplay/Excel/SetObjects/SetObjectList";

		private const string kSetObjectsSpreadsheet = "SetObjects_store";

		private const string kTabNameSetDefinition = "SetDefinition";

		private const string kColumnSetID = "SetID";

		private const string kColumnQuantityOfObjects = "QuantityOfObjects";

		private const string kColumnTNSSetComplete = "TNSSetComplete";

		private const string kColumnSFXSetComplete = "SFXSetComplete";

		private const string kColumnBuffRoom = "BuffRoom";

		private const string kColumnBuffLot = "BuffLot";

		private const string kColumnSkillName = "SkillName";

		private const string kColumnSkillGain = "SkillGainMultiplier";

		private const string kColumnLTR = "LTRLikingMultiplier";

		private const string kColumnOccupation = "Occupation";

		private const string kColumnOccupationMultiplier = "OccupationPerformanceMultiplier";

		private const string kColumnLifetimeHappyness = "LifetimeHappinessPointsGain";

		/// <summary>
		/// Stays null until a valid row has been parsed, and every query returns false or a neutral
		/// value until then.
		/// </summary>
		internal static Dictionary<uint, SetObject> sSetObjectStaticData = null;

		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}

		/// <summary>
		/// The per-text DeviceConfig flag is saved immediately, so the notification and sound play
		/// at most once per device for each set's text, even across sessions.
		/// </summary>
		private static void ShowTNS(string setTNSText, string setSFXSound)
		{
			string text = "SetObjectTns" + setTNSText;
			if (0 == DeviceConfig.GetProperty(text, 0))
			{
				DeviceConfig.SetProperty(text, 1);
				DeviceConfig.SaveOptions();
				StyledNotification.Format notification = new StyledNotification.Format(LocalizeString(setTNSText), StyledNotification.NotificationStyle.kSystemMessage);
				Sims3.UI.StyledNotification.Show(notification);
				Audio.StartSound(setSFXSound);
			}
		}

		/// <summary>
		/// Room returns the room buff and skill effects, Lot returns the lot buff and occupation
		/// effects. For World the method still returns true but leaves the buff Undefined and both
		/// dictionaries null. The set's completeness is not checked here.
		/// </summary>
		public static bool TryGetBonusForSpecificSet(LocationType locationType, uint setIdentifier, out BuffNames buffFromSetObject, out PairedListDictionary<SkillNames, float> skillsToModify, out PairedListDictionary<OccupationNames, float> occupationBonus)
		{
			buffFromSetObject = BuffNames.Undefined;
			skillsToModify = null;
			occupationBonus = null;
			if (sSetObjectStaticData == null)
			{
				return false;
			}
			SetObject value;
			if (!sSetObjectStaticData.TryGetValue(setIdentifier, out value))
			{
				return false;
			}
			switch (locationType)
			{
			case LocationType.Room:
				buffFromSetObject = value.BuffRoom;
				skillsToModify = value.SkillEffects;
				break;
			case LocationType.Lot:
				buffFromSetObject = value.BuffLot;
				occupationBonus = value.OccupationEffects;
				break;
			}
			return true;
		}

		/// <summary>
		/// Returns the gain only on the first call per set ID, because the device flag is then set
		/// to 1. Later calls and unknown sets return 0.
		/// </summary>
		public static uint GetLifetimeHappynesForSet(uint setIdentifier)
		{
			SetObject value;
			if (sSetObjectStaticData != null && sSetObjectStaticData.TryGetValue(setIdentifier, out value))
			{
				string text = "SetLifetimeBonus" + setIdentifier;
				if (0 == DeviceConfig.GetProperty(text, 0))
				{
					DeviceConfig.SetProperty(text, 1);
					DeviceConfig.SaveOptions();
					return value.LifetimeHappynessGain;
				}
			}
			return 0u;
		}

		/// <summary>
		/// Multiplies the multipliers of every set complete in the room: sets with 1.5 and 2 give
		/// 3.0. With no complete set the result stays 1 and the method still returns true. Each
		/// check may show a completion notification.
		/// </summary>
		public static bool TryGetLTRBonusForSets(Lot currentLot, int roomId, out float ltrMultiplier)
		{
			ltrMultiplier = 1f;
			if (sSetObjectStaticData == null)
			{
				return false;
			}
			foreach (KeyValuePair<uint, SetObject> sSetObjectStaticDatum in sSetObjectStaticData)
			{
				if (IsSetComplete(sSetObjectStaticDatum.Key, 0u, LocationType.Room, currentLot, roomId))
				{
					ltrMultiplier *= sSetObjectStaticDatum.Value.LTRMultiplier;
				}
			}
			return true;
		}

		/// <summary>
		/// Merges the bonuses of every set complete at the location into lists created on demand.
		/// It returns false only when nothing at all was collected.
		/// </summary>
		public static bool TryGetBuffsForSetLocation(LocationType locType, Lot currentLot, int roomId, out List<BuffNames> buffFromSetObject, out PairedListDictionary<SkillNames, float> skillsToModify, out PairedListDictionary<OccupationNames, float> occupationsToModify)
		{
			skillsToModify = null;
			occupationsToModify = null;
			buffFromSetObject = null;
			if (sSetObjectStaticData == null)
			{
				return false;
			}
			foreach (KeyValuePair<uint, SetObject> sSetObjectStaticDatum in sSetObjectStaticData)
			{
				if (!IsSetComplete(sSetObjectStaticDatum.Key, 0u, locType, currentLot, roomId))
				{
					continue;
				}
				BuffNames buffNames = BuffNames.Undefined;
				PairedListDictionary<SkillNames, float> pairedListDictionary = null;
				PairedListDictionary<OccupationNames, float> pairedListDictionary2 = null;
				SetObject value = sSetObjectStaticDatum.Value;
				switch (locType)
				{
				case LocationType.Room:
					pairedListDictionary = value.SkillEffects;
					buffNames = value.BuffRoom;
					break;
				case LocationType.Lot:
					pairedListDictionary2 = value.OccupationEffects;
					buffNames = value.BuffLot;
					break;
				}
				if (buffNames != BuffNames.Undefined)
				{
					if (buffFromSetObject == null)
					{
						buffFromSetObject = new List<BuffNames>();
					}
					buffFromSetObject.Add(buffNames);
				}
				if (pairedListDictionary != null)
				{
					if (skillsToModify == null)
					{
						skillsToModify = new PairedListDictionary<SkillNames, float>();
					}
					foreach (KeyValuePair<SkillNames, float> item in pairedListDictionary)
					{
						skillsToModify.Add(item.Key, item.Value);
					}
				}
				if (pairedListDictionary2 != null)
				{
					if (occupationsToModify == null)
					{
						occupationsToModify = new PairedListDictionary<OccupationNames, float>();
					}
					foreach (KeyValuePair<OccupationNames, float> item2 in pairedListDictionary2)
					{
						occupationsToModify.Add(item2.Key, item2.Value);
					}
				}
			}
			if (occupationsToModify == null && skillsToModify == null && buffFromSetObject == null)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// A nonzero objectIdentifier is counted in advance, as if that object were already
		/// present. Found objects are deduplicated by ID. Example: Quantity 3, two matching objects
		/// in the room plus objectIdentifier 7 gives 3, so the set is complete. Four found objects
		/// would not match and return false.
		/// </summary>
		public static bool IsSetComplete(uint setIdentifier, uint objectIdentifier, LocationType locType, Lot currentLot, int roomId)
		{
			SetObject value = null;
			if (sSetObjectStaticData == null)
			{
				return false;
			}
			if (!sSetObjectStaticData.TryGetValue(setIdentifier, out value))
			{
				return false;
			}
			List<ISetObject> list = null;
			switch (locType)
			{
			case LocationType.Room:
				list = currentLot.GetObjectsInRoom<ISetObject>(roomId);
				break;
			case LocationType.Lot:
				list = new List<ISetObject>();
				list.AddRange(Queries.GetObjects<ISetObject>(currentLot));
				break;
			case LocationType.World:
				// The list is only created once a lot has objects, so if no lot has any it stays
				// null and the check fails.
				foreach (Lot allLot in LotManager.AllLots)
				{
					ISetObject[] objects = Queries.GetObjects<ISetObject>(allLot);
					if (objects.Length > 0)
					{
						if (list == null)
						{
							list = new List<ISetObject>();
						}
						list.AddRange(objects);
					}
				}
				break;
			}
			if (list == null)
			{
				return false;
			}
			List<uint> list2 = new List<uint>();
			if (objectIdentifier != 0)
			{
				list2.Add(objectIdentifier);
			}
			uint id = value.Id;
			foreach (ISetObject item in list)
			{
				uint iD = item.ID;
				if (item.SetObjectID == id && !list2.Contains(iD))
				{
					list2.Add(iD);
				}
			}
			// Exact equality, so holding more objects than the quantity means the set does not
			// count as complete.
			if ((long)list2.Count == value.Quantity)
			{
				ShowTNS(value.TnsSetComplete, value.SfxSetComplete);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Parses now and subscribes to hot-install notices so store data added later is also
		/// loaded.
		/// </summary>
		public static void CreateSetObjectTable()
		{
			ParseSetObjectsSpreadsheet();
			UIManager.NewHotInstallStoreSetObjectsData += LoadNewlyAddedSetObjectRecords;
		}

		/// <summary>
		/// The keys are ignored; the whole sheet is parsed again.
		/// </summary>
		public static void LoadNewlyAddedSetObjectRecords(ResourceKey[] keys)
		{
			ParseSetObjectsSpreadsheet();
		}

		public static void ParseSetObjectsSpreadsheet()
		{
			ResourceKey spreadsheetKey = new ResourceKey(ResourceUtils.HashString64(kSetObjectsSpreadsheet), 3843051617u, ResourceUtils.kStoreGroupId);
			XmlDbData xmlDbData = XmlDbData.ReadData(spreadsheetKey, false);
			if (xmlDbData == null || xmlDbData.Tables == null)
			{
				return;
			}
			XmlDbTable table;
			if (!xmlDbData.Tables.TryGetValue(kTabNameSetDefinition, out table))
			{
				return;
			}
			foreach (XmlDbRow row in table.Rows)
			{
				uint uInt = row.GetUInt(kColumnSetID, 0u);
				// Rows without a SetID or quantity are skipped, since a zero quantity could never
				// be matched by a nonempty count.
				if (uInt == 0)
				{
					continue;
				}
				uint uInt2 = row.GetUInt(kColumnQuantityOfObjects, 0u);
				if (uInt2 == 0)
				{
					continue;
				}
				SetObject setObject = new SetObject();
				setObject.Id = uInt;
				setObject.Quantity = uInt2;
				setObject.TnsSetComplete = row.GetString(kColumnTNSSetComplete);
				setObject.SfxSetComplete = row.GetString(kColumnSFXSetComplete);
				// The row is dropped unless both buffs, the skill list and the skill floats all
				// parse. Each skill is paired with the float at the same index, and None entries
				// are skipped.
				if (BuffManager.sBuffEnumValues.TryParseValue(row.GetString(kColumnBuffRoom), out setObject.BuffRoom, BuffNames.Undefined) && BuffManager.sBuffEnumValues.TryParseValue(row.GetString(kColumnBuffLot), out setObject.BuffLot, BuffNames.Undefined) && SkillManager.sSkillEnumValues.TryParseSuperSetEnumCommaSeparatedList(row.GetString(kColumnSkillName), out List<SkillNames> skillList, SkillNames.None) && ParserFunctions.ParseCommaSeperatedFloat(row.GetString(kColumnSkillGain), out List<float> parsedList))
				{
					PairedListDictionary<SkillNames, float> skillEffects = new PairedListDictionary<SkillNames, float>();
					for (int i = 0; i < skillList.Count; i++)
					{
						if (skillList[i] != SkillNames.None)
						{
							skillEffects.Add(skillList[i], parsedList[i]);
						}
					}
					setObject.SkillEffects = skillEffects;
					setObject.LTRMultiplier = row.GetFloat(kColumnLTR, 1f);
					// Occupation columns must parse as well, or the entire set is discarded.
					// Entries with a negative multiplier or Undefined occupation are left out.
					if (ParserFunctions.TryParseCommaSeparatedList(row.GetString(kColumnOccupation), out List<OccupationNames> list, OccupationNames.Undefined) && ParserFunctions.ParseCommaSeperatedFloat(row.GetString(kColumnOccupationMultiplier), out List<float> parsedList2))
					{
						PairedListDictionary<OccupationNames, float> occupationEffects = new PairedListDictionary<OccupationNames, float>();
						for (int j = 0; j < list.Count; j++)
						{
							if (!(parsedList2[j] < 0f) && list[j] != OccupationNames.Undefined)
							{
								occupationEffects.Add(list[j], parsedList2[j]);
							}
						}
						setObject.OccupationEffects = occupationEffects;
						setObject.LifetimeHappynessGain = row.GetUInt(kColumnLifetimeHappyness, 0u);
						if (sSetObjectStaticData == null)
						{
							sSetObjectStaticData = new Dictionary<uint, SetObject>();
						}
						// The first definition of an ID wins; reparsing on hot install adds only
						// new IDs and never refreshes existing ones.
						if (!sSetObjectStaticData.ContainsKey(uInt))
						{
							sSetObjectStaticData.Add(uInt, setObject);
						}
					}
				}
			}
		}
	}
}
