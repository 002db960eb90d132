/*
 * Keeps one sim's visas, one per foreign world, together with visit and day counters for three
 * worlds. ParseData builds static templates from XML into sDictionary. AddElement clones a
 * template for this sim the first time a world is needed, so ParseData must have run or AddElement
 * returns null. Point updates go through UpdateVisaPoints, which raises VisaLevelChanged and an
 * EventTracker event when the visa reports a level change. ExportContent and ImportContent save
 * the counters and each visa as a child stream keyed by kHashVisaGuid XOR the world value.
 */
namespace Sims3.Gameplay.Visa
{
  using System;
  using System.Collections.Generic;
  using Sims3.Gameplay.Actors;
  using Sims3.Gameplay.Autonomy;
  using Sims3.Gameplay.CAS;
  using Sims3.Gameplay.EventSystem;
  using Sims3.Gameplay.Interactions;
  using Sims3.Gameplay.Interfaces;
  using Sims3.Gameplay.Utilities;
  using Sims3.SimIFace;
  using Sims3.SimIFace.CustomContent;
  using Sims3.UI;
  using Sims3.UI.Hud;

	[Persistable]
	public class VisaManager : GenericManager<WorldName, Visa, Visa>, IExportableContent
	{
		// Needs to match resource
		private const string sLocalizationKey = "Gameplay/Visa/VisaManager";

		[Persistable(false)]
		public delegate void VisaLevelChangedCallback(WorldName worldName, int newLevel);

		/// <summary>
		/// Indexed by visa level 0..3 through GetMaxTripDuration; with the shown values level 0
		/// allows 3 days and level 3 allows 15.
		/// </summary>
		[Tunable]
		[TunableComment("Range:  ints  Description:  Max days sims can stay at location")]
		static int[] kVisaLevelTripIncrease = {3, 7, 9, 15};

		/// <summary>
		/// Serves twice: as the property key for a visa's world id inside its child stream, and as
		/// the XOR base for that child's key.
		/// </summary>
		private const uint kHashVisaGuid = 3810958809u;
		private const uint kHashNOfVisas  = 1782054617u;
		private const uint kHashVisitsToChina = 143051175u;
		private const uint kHashVisitsToEgypt = 143051178u;
		private const uint kHashVisitsToFrance = 143051182u;
		private const uint kHashDaysSpentInChina = 143051185u;
		private const uint kHashDaysSpentInEgypt = 143051188u;
		private const uint kHashDaysSpentInFrance = 143051192u;
		private const uint kHashLastTimeOnVacation = 143051209u;		

		/// <summary>
		/// Owner of these visas; it stays null with the parameterless constructor. Its IsFemale is
		/// read for localized names, its CreatedSim for the level-change event, and it becomes
		/// VisaOwner on import.
		/// </summary>
		SimDescription mSimDescription;

		int mVisitsToChina;
		int mVisitsToEgypt;
		int mVisitsToFrance;

		int mDaysSpentInChina;
		int mDaysSpentInEgypt;
		int mDaysSpentInFrance;

		/// <summary>
		/// Elapsed calendar day recorded by UpdateDaysSpentInWorld for worlds other than the three
		/// counted ones.
		/// </summary>
		int mLastTimeOnVacation;

		///  Events
		public event VisaManager.VisaLevelChangedCallback VisaLevelChanged;

		/// <summary>
		/// Prefixes the name with the manager's key, e.g. ChinaVisaLevel2 becomes
		/// Gameplay/Visa/VisaManager:ChinaVisaLevel2.
		/// </summary>
		static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, sLocalizationKey+":" + name, parameters);
		}

		public static void ParseData()
		{
			XmlDbData visasData = XmlDbData.ReadData("Visa");
			XmlDbTable visasTable;

			if (visasData.Tables.TryGetValue("VisaLevels", out visasTable))
			{
				foreach (XmlDbRow row in visasTable.Rows)
				{
					WorldName location;

					// Rows whose Location does not parse to a WorldName are skipped.
					if (ParserFunctions.TryParseEnum(row["Location"], out location, WorldName.kInvalid))
					{
						Visa visa = new Visa(location);

						NonPersistableVisaData nonPersistableData = new NonPersistableVisaData();
						visa.NonPersistableData = nonPersistableData;

						int[] pointsForNextLevel = new int[3];
						string[] levelUpStrings = new string[3];

						int pointsForNextLevelCounter = 0;
						// Thresholds are cumulative: columns Level_1=100, Level_2=200, Level_3=300
						// give PointsForNextLevel {100, 300, 600}, and a missing column counts as
						// 0.
						for (int level = 1; level <= 3; level++)
						{
							string colName = "Level_" + level;
							pointsForNextLevelCounter += row.GetInt(colName, 0);
							pointsForNextLevel[level-1] = pointsForNextLevelCounter;
							levelUpStrings[level-1] = "Gameplay/Excel/Visa/VisaLevels:" + row.GetString("TNSText_" + "Level" + level);
						}

						nonPersistableData.PointsForNextLevel = pointsForNextLevel;
						nonPersistableData.LevelUpStrings = levelUpStrings;
						nonPersistableData.Icon = row.GetString("icon");
						nonPersistableData.BaseEffectName = row.GetString("BaseEffectName");

						// Templates are keyed by the world value cast to ulong, the same key the
						// instance methods use.
						sDictionary.Add((ulong)location,  visa);
					}
				}
			}
		}

		public SimDescription SimDescription
		{
			get { return mSimDescription; }
		}

		public int LastTimeOnVacation
		{
			get { return mLastTimeOnVacation; }
		}

		public VisaManager() { } // for setting default values

		public VisaManager(SimDescription simDesc)
		{
			mSimDescription = simDesc;
		}

		/// <summary>
		///  Used on load.
		/// </summary>
		public void OnLoadFixup()
		{
			// Failing visas are collected first and removed in a second loop, so the first loop
			// never changes the collection it is enumerating.
			List<Visa> valuesToDelete = new List<Visa>();

			foreach (Visa visa in List)
			{
				if (!visa.OnLoadFixup())
				{
					valuesToDelete.Add(visa);
				}
			}

			foreach (Visa visa in valuesToDelete)
			{
				RemoveElement(visa.Guid);
			}
		}

		public static Visa GetStaticVisaData(WorldName worldName)
		{
			Visa result = null;
			sDictionary.TryGetValue((ulong)worldName, out result);
			return result;
		}

		protected override void OnRemoved(Visa value)
		{}

		/// <summary>
		/// Returns the sim's existing visa if there is one. Otherwise it clones the static
		/// template, binds the clone to this sim's description and stores it. Returns null when no
		/// template exists for the world.
		/// </summary>
		public Visa AddElement(WorldName guid)
		{
			Visa value = GetElement(guid);

			if (value != null)
			{
				return value;
			}
			else if (sDictionary.TryGetValue((ulong)guid, out value))
			{
				value = value.Clone(SimDescription);
				mValues.Add((ulong)guid, value);
			}

			return value;
		}

		/// <summary>
		/// These wrappers cast the world to ulong, the key type of the base manager.
		/// </summary>
		public bool HasElement(WorldName guid)
		{
			return base.HasElement((ulong)guid);
		}

		public Visa GetElement(WorldName guid)
		{
			return base.GetElement((ulong)guid);
		}

		public void RemoveElement(WorldName guid)
		{
			base.RemoveElement((ulong)guid);
		}

		/// <summary>
		/// Worlds other than China, Egypt and France are ignored.
		/// </summary>
		public void UpdateWorldVisit(WorldName worldName)
		{
			switch (worldName)
			{
				case WorldName.China:
					mVisitsToChina++;
					break;
				case WorldName.Egypt:
					mVisitsToEgypt++;
					break;
				case WorldName.France:
					mVisitsToFrance++;
					break;
			}
		}

		/// <summary>
		/// For any other world the days are not counted; the current elapsed calendar day is stored
		/// in mLastTimeOnVacation instead.
		/// </summary>
		public void UpdateDaysSpentInWorld(WorldName worldName, int days)
		{
			switch (worldName)
			{
				case WorldName.China:
					mDaysSpentInChina += days;
					break;
				case WorldName.Egypt:
					mDaysSpentInEgypt += days;
					break;
				case WorldName.France:
					mDaysSpentInFrance += days;
					break;
				default:
					mLastTimeOnVacation = SimClock.ElapsedCalendarDays();
					break;
			}
		}

		/// <summary>
		/// Any other world reports 0, as in GetDaysSpentInWorld.
		/// </summary>
		public int GetWorldVisits(WorldName worldName)
		{
			switch (worldName)
			{
				case WorldName.China:
					return mVisitsToChina;
				case WorldName.Egypt:
					return mVisitsToEgypt;
				case WorldName.France:
					return mVisitsToFrance;
			}

			return 0;
		}

		public int GetDaysSpentInWorld(WorldName worldName)
		{
			switch (worldName)
			{
				case WorldName.China:
					return mDaysSpentInChina;
				case WorldName.Egypt:
					return mDaysSpentInEgypt;
				case WorldName.France:
					return mDaysSpentInFrance;
			}

			return 0;
		}

		/// <summary>
		/// Level 3 is the top level, matching the three thresholds parsed per visa; a world with no
		/// visa is never at max.
		/// </summary>
		public bool IsMaxVisaLevel(WorldName worldName)
		{
			Visa visa = GetElement(worldName);

			if (visa != null && visa.VisaLevel == 3)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Creates the visa on first points if a template exists. Only when UpdatePoints returns
		/// true are the VisaLevelChanged subscribers notified, followed by the global
		/// kVisaLevelChanged event.
		/// </summary>
		public void UpdateVisaPoints(WorldName worldName, float visaPoints)
		{
			Visa visa = AddElement(worldName);

			if (visa != null && visa.UpdatePoints(visaPoints))
			{
				if (VisaLevelChanged != null)
				{
					VisaLevelChanged(worldName, visa.VisaLevel);
				}

				EventTracker.SendEvent(EventTypeId.kVisaLevelChanged, mSimDescription.CreatedSim);
			}
		}

		public void UpdateVisaPointsOfCurrentWorld(float visaPoints)
		{
			WorldName worldName = GameUtils.GetCurrentWorld();
			UpdateVisaPoints(worldName, visaPoints);
		}

		/// <summary>
		/// Copies the level and points of each visa in the other manager onto a local visa, cloning
		/// the template if needed; local visas missing there are kept. The six counters are
		/// overwritten, not summed, and mLastTimeOnVacation is left unchanged.
		/// </summary>
		public void MergeVisaData(VisaManager visaManager)
		{
			// The problem is we cannot just replace the current visa manager with the old one...

			Visa copyVisa;

			foreach (Visa visa in visaManager.List)
			{
				copyVisa = AddElement(visa.Guid);

				if (copyVisa != null)
				{
					copyVisa.VisaLevel = visa.VisaLevel;
					copyVisa.VisaPoints = visa.VisaPoints;
				}
			}

			// Merge data

			mDaysSpentInChina = visaManager.GetDaysSpentInWorld(WorldName.China);
			mVisitsToChina = visaManager.GetWorldVisits(WorldName.China);

			mDaysSpentInEgypt = visaManager.GetDaysSpentInWorld(WorldName.Egypt);
			mVisitsToEgypt = visaManager.GetWorldVisits(WorldName.Egypt);

			mDaysSpentInFrance = visaManager.GetDaysSpentInWorld(WorldName.France);
			mVisitsToFrance = visaManager.GetWorldVisits(WorldName.France);
		}

		/// <summary>
		/// Clamps the level to the table's 0..3 range first: with the shown values 5 becomes 3 and
		/// gives 15 days, and -1 becomes 0 and gives 3.
		/// </summary>
		public static int GetMaxTripDuration(int visaLevel)
		{
			if (visaLevel < 0)
			{
				visaLevel = 0;
			}
			else if (visaLevel > 3)
			{
				visaLevel = 3;
			}

			return kVisaLevelTripIncrease[visaLevel];
		}

		public int GetMaxTripDuration(WorldName worldName)
		{
			return GetMaxTripDuration(Math.Max(0, GetVisaLevel(worldName)));
		}

		/// <summary>
		/// The key joins world and level, e.g. France at level 2 reads FranceVisaLevel2; any other
		/// world returns an empty string.
		/// </summary>
		public string GetVisaLevelName(WorldName worldName)
		{
			int visaLevel = Math.Max(0, GetVisaLevel(worldName));

			switch(worldName)
			{
				case WorldName.China:
					return LocalizeString(mSimDescription.IsFemale, "ChinaVisaLevel" + visaLevel);
				case WorldName.Egypt:
					return LocalizeString(mSimDescription.IsFemale, "EgyptVisaLevel" + visaLevel);
				case WorldName.France:
					return LocalizeString(mSimDescription.IsFemale, "FranceVisaLevel" + visaLevel);
			}
			return "";
		}

		public string GetVisaLevelDescription(WorldName worldName)
		{
			int visaLevel = Math.Max(0, GetVisaLevel(worldName));

			switch(worldName)
			{
				case WorldName.China:
					return LocalizeString(mSimDescription.IsFemale, "ChinaVisaLevelDescription" + visaLevel);
				case WorldName.Egypt:
					return LocalizeString(mSimDescription.IsFemale, "EgyptVisaLevelDescription" + visaLevel);
				case WorldName.France:
					return LocalizeString(mSimDescription.IsFemale, "FranceVisaLevelDescription" + visaLevel);
			}
			return "";
		}

		/// <summary>
		/// A world without a visa reads as level 0.
		/// </summary>
		public int GetVisaLevel(WorldName worldName)
		{
			Visa visa = GetElement(worldName);

			if (visa != null)
			{
				return visa.VisaLevel;
			}

			return 0;
		}

		/// <summary>
		/// Points are set to the cumulative threshold for the level, so with thresholds {100, 300,
		/// 600} level 2 gets 300 points and level 0 gets 0. The debug interaction clamps level to
		/// 0..3 before calling.
		/// </summary>
		public void SetVisaLevel(WorldName worldName, int level)
		{
			Visa visa = GetElement(worldName);
			if (visa == null)
			{
				visa = AddElement(worldName);
			}

			if (visa != null)
			{
				visa.VisaLevel = level;

				if (level > 0)
				{
					visa.VisaPoints = visa.NonPersistableData.PointsForNextLevel[level-1];
				}
				else
				{
					visa.VisaPoints = 0.0f;
				}
			}
		}

		public float GetVisaPoints(WorldName worldName)
		{
			Visa visa = GetElement(worldName);

			if (visa != null)
			{
				return visa.VisaPoints;
			}

			return 0.0f;
		}

		public float GetVisaProgress(WorldName worldName)
		{
			Visa visa = GetElement(worldName);

			if (visa != null)
			{
				return visa.Progress;
			}

			return 0.0f;
		}

		#region Export Import
		/// <summary>
		/// Writes the seven counters and the visa count, then one child per visa under
		/// kHashVisaGuid XOR its world value. Each child holds the world id and the visa's own
		/// data, and CommitChild closes it before the next child is created.
		/// </summary>
		public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			writer.WriteInt32(kHashVisitsToChina, mVisitsToChina);
			writer.WriteInt32(kHashVisitsToEgypt, mVisitsToEgypt);
			writer.WriteInt32(kHashVisitsToFrance, mVisitsToFrance);
			writer.WriteInt32(kHashDaysSpentInChina, mDaysSpentInChina);
			writer.WriteInt32(kHashDaysSpentInEgypt, mDaysSpentInEgypt);
			writer.WriteInt32(kHashDaysSpentInFrance, mDaysSpentInFrance);
			writer.WriteInt32(kHashLastTimeOnVacation, mLastTimeOnVacation);

			writer.WriteInt32(kHashNOfVisas, mValues.Count);

			foreach (Visa visa in mValues.Values)
			{
				uint guidelements = (uint)visa.Guid;
				uint key = kHashVisaGuid ^ guidelements;
				IPropertyStreamWriter childwriter = writer.CreateChild(key);

				childwriter.WriteUint32(kHashVisaGuid, guidelements);

				visa.ExportContent(resKeyTable, objIdTable, childwriter);

				writer.CommitChild();
			}

			return true;
		}

		/// <summary>
		/// Reads the counters with 0 as default. The stored count only decides whether children are
		/// looked for. The loop tries every WorldName, rebuilding the key the export used, and adds
		/// a visa bound to this sim only when its child has a nonzero id and Visa.ImportContent
		/// succeeds.
		/// </summary>
		public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			reader.ReadInt32(kHashVisitsToChina, out mVisitsToChina, 0);
			reader.ReadInt32(kHashVisitsToEgypt, out mVisitsToEgypt, 0);
			reader.ReadInt32(kHashVisitsToFrance, out mVisitsToFrance, 0);
			reader.ReadInt32(kHashDaysSpentInChina, out mDaysSpentInChina, 0);
			reader.ReadInt32(kHashDaysSpentInEgypt, out mDaysSpentInEgypt, 0);
			reader.ReadInt32(kHashDaysSpentInFrance, out mDaysSpentInFrance, 0);
			reader.ReadInt32(kHashLastTimeOnVacation, out mLastTimeOnVacation, 0);

			int visaCount = 0;
			reader.ReadInt32(kHashNOfVisas, out visaCount, 0);

			if (visaCount > 0)
			{
				foreach (WorldName guid in Enum.GetValues(typeof(WorldName)))
				{
					Visa value = null;

					uint guidelements = (uint)guid;
					uint key = kHashVisaGuid ^ guidelements;

					IPropertyStreamReader childreader = reader.GetChild(key);
					if (childreader != null)
					{
						uint visaID = 0;
						childreader.ReadUint32(kHashVisaGuid, out visaID, 0);

						if (visaID != 0)
						{
							value = new Visa((WorldName)visaID);
						}

						if (value != null && value.ImportContent(resKeyTable, objIdTable, childreader))
						{
							value.VisaOwner = mSimDescription;
							mValues.Add(visaID, value);
						}
					}
				}
			}

			return true;
		}
		#endregion
  }
}
