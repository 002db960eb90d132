/*
 * Builds a static registry of object categories from the "ObjectCategoryData" XML table, keyed by
 * category key; each category holds one or more game object types, an icon key, a vacation flag
 * and combined product-version flags. ParseObjectCategories must run before any lookup: it
 * replaces the registry, merges rows that repeat a key into one entry, then drops categories whose
 * version flags share no bit with the installed product flags. Callers then test objects for
 * membership by type assignability, or count a category's objects on a lot by summing per-type
 * queries.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects
{
	public class ObjectCategoryInfo
	{
		public string Key 
		{
			get
			{
				return mKey;
			}
		}
		public IEnumerable<Type> Types 
		{
			get
			{
				return mTypes;
			}
		}
		public ResourceKey DreamsAndPromisesIconKey 
		{
			get
			{
				return mDreamsAndPromisesIconKey;
			}
		}
		public bool IsValidWishOnVacation 
		{
			get
			{
				return mIsValidWishOnVacation;
			}
		}
		public ProductVersion ValidProductVersions 
		{
			get
			{
				return mValidProductVersions;
			}
		}

		private const string kLocalizationKey = "Gameplay/Excel/ObjectCategoryData/Categories:";
		/// <summary>
		/// Replaced wholesale by ParseObjectCategories; until that runs it is empty, so lookups
		/// return null and lot counts return 0.
		/// </summary>
		static Dictionary<string, ObjectCategoryInfo> sObjectCategories = new Dictionary<string, ObjectCategoryInfo>();
		private string mKey;
		private List<Type> mTypes = new List<Type>();
		private ResourceKey mDreamsAndPromisesIconKey;
		private bool mIsValidWishOnVacation;
		private ProductVersion mValidProductVersions;

		public static IEnumerable<string> AllCategoryKeys 
		{
			get
			{
				return sObjectCategories.Keys;
			}
		}

		public static IEnumerable<ObjectCategoryInfo> AllObjectCategories 
		{
			get
			{
				return sObjectCategories.Values;
			}
		}

		public ObjectCategoryInfo(string key, ResourceKey iconKey, bool isValidWishOnVacation)
		{
			mKey = key;
			mDreamsAndPromisesIconKey = iconKey;
			mIsValidWishOnVacation = isValidWishOnVacation;
		}

		public void AddType(Type t)
		{
			mTypes.Add(t);
		}

		public void AddProductVersion(ProductVersion version)
		{
			// Flags accumulate with OR, so each row of a category adds its versions; for example,
			// rows listing BaseGame and one other version leave both bits set.
			mValidProductVersions |= version;
		}

		public string GetLocalizedName()
		{
			return StringTable.GetLocalizedString(kLocalizationKey + mKey);
		}

		/// <summary>
		/// The object's runtime type only has to be assignable to one registered type, so
		/// subclasses also match; a null object or an empty type list gives false.
		/// </summary>
		public bool IsObjectInCategory(GameObject obj)
		{
			if (null != obj)
			{
				foreach (Type type in mTypes)
				{
					if (Reflection.IsTypeAssignableFrom(type, obj.GetType()))
					{
						return true;
					}
				}
			}
			return false;
		}

		public static ObjectCategoryInfo GetObjectCategoryInfo(string key)
		{
			ObjectCategoryInfo result;
			// When the key is missing, TryGetValue leaves result null, so callers get null rather
			// than an exception.
			sObjectCategories.TryGetValue(key, out result);
			return result;
		}

		public static bool DoesLotHaveGivenNumberOfObjectsInCategory(Lot l, string category, int num)
		{
			// An unknown or removed category counts as 0, so a num of 0 or below is still met.
			return ObjectCategoryInfo.NumberOfCategoryOnLot(l, category) >= num;
		}

		public static int NumberOfCategoryOnLot(Lot l, string category)
		{
			ObjectCategoryInfo objectCategoryInfo = ObjectCategoryInfo.GetObjectCategoryInfo(category);
			if (null == l || null == objectCategoryInfo)
			{
				return 0;
			}
			int num = 0;
			foreach (Type type in objectCategoryInfo.Types)
			{
				num += (int)Queries.CountObjects(type, l.LotId);
			}
			return num;
		}

		public static void ParseObjectCategories()
		{
			sObjectCategories = new Dictionary<string, ObjectCategoryInfo>();
			XmlDbData xmlDbData = XmlDbData.ReadData("ObjectCategoryData");
			XmlDbTable xmlDbTable = xmlDbData.Tables["Categories"];
			foreach (XmlDbRow xmlDbRow in xmlDbTable.Rows)
			{
				string @string = xmlDbRow.GetString("Key");
				ObjectCategoryInfo objectCategoryInfo = null;
				// Only the first row for a key supplies the icon, the vacation flag and the
				// instance requirement; later rows only add types and versions through
				// AddRowToEntry.
				if (!sObjectCategories.TryGetValue(@string, out objectCategoryInfo))
				{
					string string2 = xmlDbRow.GetString("DreamsAndPromisesIcon");
					bool @bool = xmlDbRow.GetBool("AllowOnVacation");
					ProductVersion productVersion = ObjectCategoryInfo.ParseProductVersions(xmlDbRow);
					string string3 = xmlDbRow.GetString("RequiredMedatorInstance");
					// A named required instance that maps to a zero GUID skips the row without
					// registering the key, so a later row with the same key would create the entry
					// instead.
					if (!string.IsNullOrEmpty(string3) && NameGuidMap.GetGuidByName(string3) == 0uL)
					{
						continue;
					}
					int num = MathUtils.CountBits((uint)productVersion);
					ResourceKey resourceKey;
					// The icon uses the group of the row's product version only when exactly one
					// version bit is set; zero or several bits, or the "placeholder" icon name,
					// fall back to the base-game group.
					if (1 == num && string2 != "placeholder")
					{
						resourceKey = ResourceKey.CreatePNGKey(string2, ResourceUtils.ProductVersionToGroupId(productVersion));
					}
					else
					{
						resourceKey = ResourceKey.CreatePNGKey(string2, ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame));
					}
					objectCategoryInfo = new ObjectCategoryInfo(@string, resourceKey, @bool);
					Type type = ObjectCategoryInfo.ParseType(xmlDbRow);
					// When the class can't be resolved the category is still added, but without
					// this row's type or versions; unless a later row adds versions, its flags
					// stay 0 and RemoveInvalidCategories drops it.
					if (null != type)
					{
						objectCategoryInfo.AddType(type);
						objectCategoryInfo.AddProductVersion(productVersion);
					}
					sObjectCategories.Add(@string, objectCategoryInfo);
				}
				else
				{
					ObjectCategoryInfo.AddRowToEntry(objectCategoryInfo, xmlDbRow);
				}
			}
			// Runs after the loop because a key's versions are only complete once all of its rows
			// are merged.
			ObjectCategoryInfo.RemoveInvalidCategories();
		}

		private static void AddRowToEntry(ObjectCategoryInfo info, XmlDbRow row)
		{
			Type type = ObjectCategoryInfo.ParseType(row);
			if (null != type)
			{
				info.AddType(type);
				ProductVersion productVersion = ObjectCategoryInfo.ParseProductVersions(row);
				info.AddProductVersion(productVersion);
			}
		}

		private static Type ParseType(XmlDbRow row)
		{
			string @string = row.GetString("ClassName");
			// Tries the name as written first, then qualified with the named assembly.
			Type type = Type.GetType(@string);
			if (null == type)
			{
				type = Type.GetType(@string + ",Sims3GameplayObjects");
			}
			return type;
		}

		public static ProductVersion ParseProductVersions(XmlDbRow row)
		{
			ProductVersion productVersion = (ProductVersion)0;
			List<string> stringList = row.GetStringList("CodeVersion", '|');
			foreach (string value in stringList)
			{
				ProductVersion productVersion2;
				// An entry that fails to parse yields 0 and adds nothing to the mask.
				ParserFunctions.TryParseEnum<ProductVersion>(value, out productVersion2, (ProductVersion)0);
				productVersion |= productVersion2;
			}
			return productVersion;
		}

		private static void RemoveInvalidCategories()
		{
			// Keys are gathered first and removed afterwards, because removing from a Dictionary
			// while enumerating its keys throws.
			List<string> list = new List<string>();
			uint productFlags = SimIFace.GameUtils.GetProductFlags();
			foreach (string text in sObjectCategories.Keys)
			{
				if ((productFlags & (uint)sObjectCategories[text].mValidProductVersions) == 0u)
				{
					list.Add(text);
				}
			}
			foreach (string key in list)
			{
				sObjectCategories.Remove(key);
			}
		}
	}
}
