/*
 * Loads NPC role settings from the "RoleData" table of the "NpcRoles" XML data and answers lookups
 * of those settings by role and world. Parse first calls ParseDefaults, which builds one entry per
 * role from rows that have neither a world name nor a world type. Each remaining row then starts
 * from a copy of its role's defaults and overrides only the columns it contains. Entries go into
 * two static tables: sData, keyed by world name with defaults under WorldName.Undefined, and
 * sWorldTypeData, keyed by world type. Parse must run before any GetData call, because sData is
 * created there.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Sims3.SimIFace;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.Gameplay.RealEstate;

namespace Sims3.Gameplay.Roles
{
	public class RoleData
	{
		#region ConstructorData struct

		/// <summary>
		/// Raw values for one role as read from a table row. Because this is a struct, the
		/// TryGetValue in Parse returns a copy, so overriding fields for one world row leaves the
		/// stored default untouched.
		/// </summary>
		public struct ConstructorData
		{
			public WorldName World;
			public Role.RoleType Type;
			/// <summary>
			/// These three counts are chosen between by the Number property according to the
			/// processor level.
			/// </summary>
			public int MaxSpecCount;
			public int MidSpecCount;
			public int MinSpecCount;
			/// <summary>
			/// StartTime and EndTime are read as pairs at the same index; IsValidTimeForRole walks
			/// StartTime and reads EndTime[i], so EndTime must be at least as long.
			/// </summary>
			public float[] StartTime;
			public float[] EndTime;
			public CASAGSAvailabilityFlags AgeSpecies;
			public bool CanBeCelebrity;
			public bool CanBeEnsorceled;
			/// <summary>
			/// Uniform names are strings here; the RoleData constructor turns each one into an
			/// outfit ResourceKey.
			/// </summary>
			public string[] MaleUniform;
			public string[] FemaleUniform;
			public string[] MaleUniformElder;
			public string[] FemaleUniformElder;
			public bool UseServobot;
			public bool UseHoverbot;
			public string[] FutureWorldMaleUniform;
			public string[] FutureWorldFemaleUniform;
			public string[] FutureWorldMaleUniformElder;
			public string[] FutureWorldFemaleUniformElder;
			#region Sims 3 Base, SP10
			public List<CommodityKind> Motives;
			#endregion
			public Role.RoleFillFrom FillRollFrom;
			public ProductVersion ValidProductVersion;
			#region Sims 3 Base, SP10
			public List<CommodityKind> MotivesToFreeze;
			#endregion
		}

		#endregion

		#region Private Member Vars

		/// <summary>
		/// The constructor copies these from a ConstructorData, and the instance exposes them only
		/// through getters.
		/// </summary>
		WorldName mWorld;
		Role.RoleType mType;
		int mMaxSpecCount;
		int mMidSpeCount;
		int mMinSpecCount;
		float[] mStartTime;
		float[] mEndTime;
		CASAGSAvailabilityFlags mAgeSpecies;
		bool mCanBeCelebrity;
		bool mCanBeEnsorceled;
		/// <summary>
		/// The uniform lists start empty, so a null name array in the ConstructorData leaves an
		/// empty list rather than null.
		/// </summary>
		List<ResourceKey> mMaleUniform = new List<ResourceKey>();
		List<ResourceKey> mFemaleUniform = new List<ResourceKey>();
		List<ResourceKey> mMaleUniformElder = new List<ResourceKey>();
		List<ResourceKey> mFemaleUniformElder = new List<ResourceKey>();
		bool mUseServobot;
		bool mUseHoverbot;
		/// <summary>
		/// Keys in the FutureWorld lists are always built with ProductVersion.FutureWorld, whatever
		/// mValidProductVersion holds.
		/// </summary>
		List<ResourceKey> mFutureWorldMaleUniform = new List<ResourceKey>();
		List<ResourceKey> mFutureWorldFemaleUniform = new List<ResourceKey>();
		List<ResourceKey> mFutureWorldMaleUniformElder = new List<ResourceKey>();
		List<ResourceKey> mFutureWorldFemaleUniformElder = new List<ResourceKey>();
		#region Sims 3 Base, SP10
		List<CommodityKind> mMotives;
		#endregion
		Role.RoleFillFrom mFillRollFrom;
		ProductVersion mValidProductVersion;
		#region Sims 3 Base, SP10
		List<CommodityKind> mMotivesToFreeze;
		#endregion

		/// <summary>
		/// Holds world-specific entries and, under WorldName.Undefined, the per-role defaults.
		/// Parse replaces it with a new dictionary.
		/// </summary>
		static Dictionary<WorldName, Dictionary<Role.RoleType, RoleData>> sData;
		/// <summary>
		/// Created lazily by AddWorldTypeData and stays null if no row has a world type, which is
		/// why GetData checks it for null.
		/// </summary>
		static Dictionary<WorldType, Dictionary<Role.RoleType, RoleData>> sWorldTypeData;

		#endregion

		#region Constructors

		/// <summary>
		/// Copies scalar values directly and converts uniform name arrays to outfit keys.
		/// </summary>
		public RoleData(RoleData.ConstructorData cd)
		{
			mWorld = cd.World;
			mType = cd.Type;
			mMaxSpecCount = cd.MaxSpecCount;
			mMidSpeCount = cd.MidSpecCount;
			mMinSpecCount = cd.MinSpecCount;
			mStartTime = cd.StartTime;
			mEndTime = cd.EndTime;
			mAgeSpecies = cd.AgeSpecies;
			mCanBeCelebrity = cd.CanBeCelebrity;
			mCanBeEnsorceled = cd.CanBeEnsorceled;
			// Assigned before the uniform loops because those loops pass mValidProductVersion when
			// building each key.
			mValidProductVersion = cd.ValidProductVersion;

			if (cd.MaleUniform != null)
			{
				foreach (string s in cd.MaleUniform)
				{
					mMaleUniform.Add(ResourceKey.CreateOutfitKeyFromProductVersion(s, mValidProductVersion));
				}
			}

			if (cd.FemaleUniform != null)
			{
				foreach (string s in cd.FemaleUniform)
				{
					mFemaleUniform.Add(ResourceKey.CreateOutfitKeyFromProductVersion(s, mValidProductVersion));
				}
			}

			if (cd.FemaleUniformElder != null)
			{
				foreach (string s in cd.FemaleUniformElder)
				{
					mFemaleUniformElder.Add(ResourceKey.CreateOutfitKeyFromProductVersion(s, mValidProductVersion));
				}
			}

			if (cd.MaleUniformElder != null)
			{
				foreach (string s in cd.MaleUniformElder)
				{
					mMaleUniformElder.Add(ResourceKey.CreateOutfitKeyFromProductVersion(s, mValidProductVersion));
				}
			}

			mUseServobot = cd.UseServobot;
			mUseHoverbot = cd.UseHoverbot;

			if (cd.FutureWorldMaleUniform != null)
			{
				foreach (string s in cd.FutureWorldMaleUniform)
				{
					mFutureWorldMaleUniform.Add(ResourceKey.CreateOutfitKeyFromProductVersion(s, ProductVersion.FutureWorld));
				}
			}

			if (cd.FutureWorldFemaleUniform != null)
			{
				foreach (string s in cd.FutureWorldFemaleUniform)
				{
					mFutureWorldFemaleUniform.Add(ResourceKey.CreateOutfitKeyFromProductVersion(s, ProductVersion.FutureWorld));
				}
			}

			if (cd.FutureWorldMaleUniformElder != null)
			{
				foreach (string s in cd.FutureWorldMaleUniformElder)
				{
					mFutureWorldMaleUniformElder.Add(ResourceKey.CreateOutfitKeyFromProductVersion(s, ProductVersion.FutureWorld));
				}
			}

			if (cd.FutureWorldFemaleUniformElder != null)
			{
				foreach (string s in cd.FutureWorldFemaleUniformElder)
				{
					mFutureWorldFemaleUniformElder.Add(ResourceKey.CreateOutfitKeyFromProductVersion(s, ProductVersion.FutureWorld));
				}
			}

			#region Sims 3 Base, SP10
			// Builds a new list from cd.Motives, so later changes to the ConstructorData list do
			// not reach this object; the List constructor throws on a null source, so cd.Motives
			// must be set.
			mMotives = new List<CommodityKind>(cd.Motives);
			#endregion
			mFillRollFrom = cd.FillRollFrom;
			#region Sims 3 Base, SP10
			// Same copying rule as for Motives: cd.MotivesToFreeze must not be null.
			mMotivesToFreeze = new List<CommodityKind>(cd.MotivesToFreeze);
			#endregion
		}
		#endregion

		#region Public Properties

		public Role.RoleType Type
		{
			get { return mType; }
		}

		public WorldName World
		{
			get { return mWorld; }
		}

		public float[] StartTime
		{
			get { return mStartTime; }
		}

		public float[] EndTime
		{
			get { return mEndTime; }
		}

		public CASAGSAvailabilityFlags AvailableAgeSpecies
		{
			get { return mAgeSpecies; }
		}

		public bool CanBeCelebrity
		{
			get { return mCanBeCelebrity; }
		}

		public bool CanBeEnsorceled
		{
			get { return mCanBeEnsorceled; }
		}

		/// <summary>
		/// Returns the stored list itself, so a caller that changes it changes this role's data for
		/// every later reader.
		/// </summary>
		public List<ResourceKey> MaleUniform
		{
			get { return mMaleUniform; }
		}

		public List<ResourceKey> FemaleUniform
		{
			get { return mFemaleUniform; }
		}

		public List<ResourceKey> MaleUniformElder
		{
			get { return mMaleUniformElder; }
		}

		public List<ResourceKey> FemaleUniformElder
		{
			get { return mFemaleUniformElder; }
		}

		public bool UseServobot
		{
			get { return mUseServobot; }
		}

		public bool UseHoverbot
		{
			get { return mUseHoverbot; }
		}

		public List<ResourceKey> FutureWorldMaleUniform
		{
			get { return mFutureWorldMaleUniform; }
		}

		public List<ResourceKey> FutureWorldFemaleUniform
		{
			get { return mFutureWorldFemaleUniform; }
		}

		public List<ResourceKey> FutureWorldMaleUniformElder
		{
			get { return mFutureWorldMaleUniformElder; }
		}

		public List<ResourceKey> FutureWorldFemaleUniformElder
		{
			get { return mFutureWorldFemaleUniformElder; }
		}

		#region Sims 3 Base, SP10
		/// <summary>
		/// Exposed as IEnumerable, but the object behind it is the same list this instance holds.
		/// </summary>
		public IEnumerable<CommodityKind> Motives
		{
			get { return mMotives; }
		}
		#endregion

		#region Sims 3 Base, SP10
		public IEnumerable<CommodityKind> MotivesToFreeze
		{
			get { return mMotivesToFreeze; }
		}
		#endregion

		public Role.RoleFillFrom FillRoleFrom
		{
			get { return mFillRollFrom; }
		}

		public ProductVersion ValidProductVersion
		{
			get { return mValidProductVersion; }
		}

		/// <summary>
		/// Returns the number of NPC based on the processor level.
		/// </summary>
		public int Number
		{
			get
			{
				// Example: an Intermediate level returns the mid count; Maximum and AboveMaximum
				// share the max count, and Minimum or any other level gets the min count.
				DeviceConfig.ProcessorLevel level = DeviceConfig.GetProcessorLevel();
				switch (level)
				{
					case DeviceConfig.ProcessorLevel.Maximum:
					case DeviceConfig.ProcessorLevel.AboveMaximum:
						return mMaxSpecCount;
					case DeviceConfig.ProcessorLevel.Intermediate:
						return mMidSpeCount;
					case DeviceConfig.ProcessorLevel.Minimum:
					default:
						return mMinSpecCount;
				}
			}
		}
		#endregion

		#region Public Static Methods
		/// <summary>
		/// Checks the current hour against each start and end pair in turn. Example: StartTime {8,
		/// 18} and EndTime {12, 22} at hour 19.5 fail the first pair and match the second, so the
		/// result is true. Empty arrays give false.
		/// </summary>
		public bool IsValidTimeForRole()
		{
			float time = SimClock.HoursPassedOfDay;
			for (int i = 0; i < mStartTime.Length; i++)
			{
				if (SimClock.IsTimeBetweenTimes(time, mStartTime[i], mEndTime[i]))
				{
					return true;
				}
			}
			return false;
		}
		#endregion

		#region Parser
		/// <summary>
		/// Rebuilds the lookup tables from the XML data. Defaults must be parsed before the world
		/// rows, because each world row copies its role's default values.
		/// </summary>
		public static void Parse()
		{
			sData = new Dictionary<WorldName, Dictionary<Role.RoleType, RoleData>>();
			XmlDbData xmlDbData = XmlDbData.ReadData("NpcRoles");
			XmlDbTable dataTable = xmlDbData.Tables["RoleData"];
			//
			// Parse the default values for each role. The defaults have no
			// world name and no world type.
			//
			Dictionary<Role.RoleType, ConstructorData> defaults = ParseDefaults(dataTable);
			//
			// Parse the world-specific values for each role. These default to
			// the values defined by the default role.
			//
			foreach (XmlDbRow row in dataTable.Rows)
			{
				WorldName worldName;
				WorldType worldType;
				// A missing column leaves the value at Undefined, and that is what marks a row as
				// a default row.
				row.TryGetEnum<WorldType>("WorldType", out worldType, WorldType.Undefined);
				row.TryGetEnum<WorldName>("WorldName", out worldName, WorldName.Undefined);
				// Default rows were already stored by ParseDefaults, so this pass skips them.
				if (worldName == WorldName.Undefined && worldType == WorldType.Undefined)
					continue;
				// First, get the default values for this role. We'll use them
				// as the starting point...
				Role.RoleType type;
				row.TryGetEnum<Sims3.Gameplay.Roles.Role.RoleType>("RoleType", out type, Sims3.Gameplay.Roles.Role.RoleType.None);
				ConstructorData cd;
				// If the role has no default, cd stays zero-initialized with null arrays and
				// lists, and only this row's columns supply values.
				defaults.TryGetValue(type, out cd);
				cd.World = worldName;
				cd.Type = type;
				#region Properties We Can Parse
				// Set to false when StartTime or EndTime does not parse; the whole row is then
				// dropped, and other columns still parsed do not matter.
				bool addToData = true;
				// Only columns present in the row are visited, so any column left out keeps the
				// value taken from the defaults.
				foreach (string name in row.ColumnNames)
				{
					switch (name)
					{
						case ("WorldName"):
						case ("WorldType"):
						case ("RoleType"):
							break;
						case ("NumInMaxSpec"):
							cd.MaxSpecCount = row.GetInt(name);
							break;
						case ("NumInMidSpec"):
							cd.MidSpecCount = row.GetInt(name);
							break;
						case ("NumInMinSpec"):
							cd.MinSpecCount = row.GetInt(name);
							break;
						case ("StartTime"):
							List<float> list;
							if (ParserFunctions.ParseCommaSeperatedFloat(row[name], out list))
							{
								cd.StartTime = list.ToArray();
							}
							else
							{
								addToData = false;
							}
							break;
						case ("EndTime"):
							List<float> list2;
							if (ParserFunctions.ParseCommaSeperatedFloat(row[name], out list2))
							{
								cd.EndTime = list2.ToArray();
							}
							else
							{
								addToData = false;
							}
							break;
						case ("AvailableAgeSpecies"):
							cd.AgeSpecies = ParserFunctions.ParseAllowableAgeSpecies(row, name);
							break;
						case ("CanBeCelebrity"):
							cd.CanBeCelebrity = row.GetBool(name);
							break;
						case ("CanBeEnsorceled"):
							cd.CanBeEnsorceled = row.GetBool(name);
							break;
						case ("UniformMale"):
							ParserFunctions.ParseCommaSeparatedString(row[name], out cd.MaleUniform);
							break;
						case ("UniformFemale"):
							ParserFunctions.ParseCommaSeparatedString(row[name], out cd.FemaleUniform);
							break;
						#region Sims 3 Base, SP10
						case ("MotivesAdded"):
                            string motives = row.GetString(name);
							ParserFunctions.TryParseCommaSeparatedList<CommodityKind>(motives, out cd.Motives, CommodityKind.None);
							break;
						#endregion
						case ("RoleFillFrom"):
							row.TryGetEnum<Role.RoleFillFrom>(name, out cd.FillRollFrom, Role.RoleFillFrom.None);
							break;
						case ("CodeVersion"):
							// The column name is spelled out here instead of using name; the two
							// are equal in this branch.
							row.TryGetEnum<Sims3.SimIFace.ProductVersion>("CodeVersion", out cd.ValidProductVersion, Sims3.SimIFace.ProductVersion.BaseGame);
							break;
						#region Sims 3 Base, SP10
						case ("MotivesToFreeze"):
                            string molistlist = row.GetString(name);
							ParserFunctions.TryParseCommaSeparatedList<CommodityKind>(molistlist, out cd.MotivesToFreeze, CommodityKind.None);
							break;
						#endregion
						case ("UniformMaleElder"):
							ParserFunctions.ParseCommaSeparatedString(row[name], out cd.MaleUniformElder);
							break;
						case ("UniformFemaleElder"):
							ParserFunctions.ParseCommaSeparatedString(row[name], out cd.FemaleUniformElder);
							break;
						case ("UseServobot"):
							cd.UseServobot = row.GetBool(name);
							break;
						case ("UseHoverbot"):
							cd.UseHoverbot = row.GetBool(name);
							break;
						case ("FutureWorldUniformMale"):
							ParserFunctions.ParseCommaSeparatedString(row[name], out cd.FutureWorldMaleUniform);
							break;
						case ("FutureWorldUniformFemale"):
							ParserFunctions.ParseCommaSeparatedString(row[name], out cd.FutureWorldFemaleUniform);
							break;
						case ("FutureWorldUniformMaleElder"):
							ParserFunctions.ParseCommaSeparatedString(row[name], out cd.FutureWorldMaleUniformElder);
							break;
						case ("FutureWorldUniformFemaleElder"):
							ParserFunctions.ParseCommaSeparatedString(row[name], out cd.FutureWorldFemaleUniformElder);
							break;
					}
				}
				if (addToData == true)
				{
					RoleData roleData = new RoleData(cd);
					// A row that names a world type is stored only under that type, even if it
					// also names a world.
					if (worldType != WorldType.Undefined)
					{
						AddWorldTypeData(worldType, roleData);
					}
					else
					{
						AddData(roleData);
					}
				}
				#endregion
			}
		}

		/// <summary>
		/// Reads each default row into one shared ConstructorData and stores it both in the
		/// returned map and in sData under WorldName.Undefined. Every field is assigned again on
		/// each pass, so nothing carries over from the row before.
		/// </summary>
		private static Dictionary<Role.RoleType, ConstructorData> ParseDefaults(XmlDbTable table)
		{
			Dictionary<Role.RoleType, ConstructorData> result = new Dictionary<Role.RoleType, ConstructorData>();
			ConstructorData cd = new ConstructorData();
			foreach (XmlDbRow row in table.Rows)
			{
				row.TryGetEnum<WorldName>("WorldName", out cd.World, WorldName.Undefined);
				if (cd.World != WorldName.Undefined)
					continue;
				WorldType type;
				row.TryGetEnum<WorldType>("WorldType", out type, WorldType.Undefined);
				if (type != WorldType.Undefined)
					continue;
				row.TryGetEnum<Role.RoleType>("RoleType", out cd.Type, Role.RoleType.None);
				// Once a default exists for a role, later default rows for that role are skipped,
				// so the first row wins and the Add calls below never see a duplicate key.
				if (GetData(cd.Type, cd.World) != null)
					continue;
				// A missing count column gives 0.
				cd.MaxSpecCount = row.GetInt("NumInMaxSpec", 0);
				cd.MidSpecCount = row.GetInt("NumInMidSpec", 0);
				cd.MinSpecCount = row.GetInt("NumInMinSpec", 0);
				List<float> list;
				if (ParserFunctions.ParseCommaSeperatedFloat(row["StartTime"], out list))
				{
					cd.StartTime = list.ToArray();
				}
				else
				{
					// A default row whose StartTime or EndTime does not parse is skipped, so that
					// role gets no default, and its world rows start from an empty
					// ConstructorData.
					continue;
				}
				List<float> list2;
				if (ParserFunctions.ParseCommaSeperatedFloat(row["EndTime"], out list2))
				{
					cd.EndTime = list2.ToArray();
				}
				else
				{
					continue;
				}
				cd.AgeSpecies = ParserFunctions.ParseAllowableAgeSpecies(row, "AvailableAgeSpecies");
				cd.CanBeCelebrity = row.GetBool("CanBeCelebrity");
				cd.CanBeEnsorceled = row.GetBool("CanBeEnsorceled");
				ParserFunctions.ParseCommaSeparatedString(row["UniformMale"], out cd.MaleUniform);
				ParserFunctions.ParseCommaSeparatedString(row["UniformFemale"], out cd.FemaleUniform);
				ParserFunctions.ParseCommaSeparatedString(row["UniformMaleElder"], out cd.MaleUniformElder);
				ParserFunctions.ParseCommaSeparatedString(row["UniformFemaleElder"], out cd.FemaleUniformElder);
				cd.UseServobot = row.GetBool("UseServobot");
				cd.UseHoverbot = row.GetBool("UseHoverbot");
				ParserFunctions.ParseCommaSeparatedString(row["FutureWorldUniformMale"], out cd.FutureWorldMaleUniform);
				ParserFunctions.ParseCommaSeparatedString(row["FutureWorldUniformFemale"], out cd.FutureWorldFemaleUniform);
				ParserFunctions.ParseCommaSeparatedString(row["FutureWorldUniformMaleElder"], out cd.FutureWorldMaleUniformElder);
				ParserFunctions.ParseCommaSeparatedString(row["FutureWorldUniformFemaleElder"], out cd.FutureWorldFemaleUniformElder);
				#region Sims 3 Base, SP10
				string motives = row.GetString("MotivesAdded");
				ParserFunctions.TryParseCommaSeparatedList<CommodityKind>(motives, out cd.Motives, CommodityKind.None);
				row.TryGetEnum<Role.RoleFillFrom>("RoleFillFrom", out cd.FillRollFrom, Role.RoleFillFrom.None);
				row.TryGetEnum<Sims3.SimIFace.ProductVersion>("CodeVersion", out cd.ValidProductVersion, Sims3.SimIFace.ProductVersion.BaseGame);
				string molist = row.GetString("MotivesToFreeze");
				ParserFunctions.TryParseCommaSeparatedList<CommodityKind>(molist, out cd.MotivesToFreeze, CommodityKind.None);
				#endregion

				// Adding the struct stores a copy, so reusing cd for the next row does not change
				// this entry.
				result.Add(cd.Type, cd);
				AddData(new RoleData(cd));
			}
			return result;
		}



		/// <summary>
		/// Looks up the exact world first and then the type of that world; it returns null when
		/// neither holds the role. Defaults are found only when world is WorldName.Undefined.
		/// </summary>
		public static RoleData GetData(Role.RoleType type, WorldName world)
		{
			Dictionary<Role.RoleType, RoleData> dict;
			if (sData.TryGetValue(world, out dict))
			{
				RoleData data;
				if (dict.TryGetValue(type, out data))
					return data;
			}
			// Example: a world with no rows of its own but whose world type has a row for this
			// role gets that world-type entry.
			if (sWorldTypeData != null && sWorldTypeData.TryGetValue(GameUtils.GetWorldType(world), out dict))
			{
				RoleData data;
				if (dict.TryGetValue(type, out data))
					return data;
			}
			return null;
		}

		public static RoleData GetData(Role.RoleType type, WorldName world, bool returnDefaultIfNull)
		{
			RoleData data = GetData(type, world);
			// With returnDefaultIfNull set, a miss falls back to the default entry stored under
			// WorldName.Undefined, which may itself be null.
			return ((data != null) || !returnDefaultIfNull) ? data : GetData(type, WorldName.Undefined);
		}

		public static RoleData GetDataForCurrentWorld(Role.RoleType type, bool returnDefaultIfNull)
		{
			return GetData(type, GameUtils.GetCurrentWorld(), returnDefaultIfNull);
		}

		/// <summary>
		/// Returns one entry per role in Role.RoleTypes that resolves for the world and whose
		/// product version is installed. A Tourist role also passes when EP9 is installed.
		/// </summary>
		public static List<RoleData> GetRolesForWorld(WorldName world, bool includeDefaults)
		{
			List<RoleData> list = new List<RoleData>();
			foreach (Role.RoleType role in Role.RoleTypes)
			{
				RoleData data = GetData(role, world, includeDefaults);
				if ((data != null) && (GameUtils.IsInstalled(data.ValidProductVersion) || ((role == Role.RoleType.Tourist) && GameUtils.IsInstalled(ProductVersion.EP9))))
				{
					list.Add(data);
				}
			}
			return list;
		}
		#endregion
		#region Private Static Methods

		/// <summary>
		/// Files an entry under its world, creating that world's dictionary on first use. A second
		/// entry for the same world and role makes Dictionary.Add throw.
		/// </summary>
		private static void AddData(RoleData r)
		{
			Dictionary<Role.RoleType, RoleData> dict;
			if (!sData.TryGetValue(r.World, out dict))
			{
				dict = new Dictionary<Role.RoleType, RoleData>();
				sData.Add(r.World, dict);
			}
			dict.Add(r.Type, r);
		}

		/// <summary>
		/// Works like AddData but keys by world type, and creates sWorldTypeData itself on first
		/// use.
		/// </summary>
		private static void AddWorldTypeData(WorldType type, RoleData r)
		{
			if (sWorldTypeData == null)
			{
				sWorldTypeData = new Dictionary<WorldType, Dictionary<Role.RoleType, RoleData>>();
			}
			Dictionary<Role.RoleType, RoleData> dict;
			if (!sWorldTypeData.TryGetValue(type, out dict))
			{
				dict = new Dictionary<Role.RoleType, RoleData>();
				sWorldTypeData.Add(type, dict);
			}
			dict.Add(r.Type, r);
		}
		#endregion
	}
}
