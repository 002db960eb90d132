/*
 * Loads per-venue real-estate tuning from the "Venues" table of the "RealEstate" XML data into a
 * static dictionary keyed by commercial lot subtype. It answers purchase cost, weekly income and
 * upgrade requirement queries from that dictionary. ParseData must run first; until it does, the
 * lookups return -1, an empty list or Nonexistant. CalulateVenueLotLevel combines the lot's value
 * thresholds with its required object counts to rate a venue.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.RealEstate
{
	public static class RealEstateData
	{
		/// <summary>
		/// WeeklyIncomes is indexed by venue level, UpgradeValues[i] is the lot value needed for
		/// level i, and UpgradeObjects[i] lists category name and count pairs needed for level i.
		/// </summary>
		private struct VenueData
		{
			public CommercialLotSubType LotType;

			public int BaseCost;

			public int[] WeeklyIncomes;

			public int[] UpgradeValues;

			public const int kNumUpgradeLevels = 3;

			public List<Pair<string, int>>[] UpgradeObjects;
		}

		private static Dictionary<CommercialLotSubType, VenueData> sDictionary = new Dictionary<CommercialLotSubType, VenueData>();

		public static void ParseData()
		{
			// A new dictionary is made on each parse; within one parse a VenueType may be accepted
			// once only, since Dictionary.Add throws on a repeat key.
			sDictionary = new Dictionary<CommercialLotSubType, VenueData>();
			XmlDbData xmlDbData = XmlDbData.ReadData("RealEstate");
			XmlDbTable xmlDbTable = xmlDbData.Tables["Venues"];
			foreach (XmlDbRow row in xmlDbTable.Rows)
			{
				VenueData data = new VenueData();
				row.TryGetEnum("VenueType", out data.LotType, CommercialLotSubType.kNone);
				// Rows whose VenueType matches no known community lot type are skipped.
				Sims3.Gameplay.Core.Lot.CommercialSubTypeData commercialSubTypeData = Sims3.Gameplay.Core.Lot.sCommnunityTypeData.Find(delegate(Sims3.Gameplay.Core.Lot.CommercialSubTypeData stuff)
				{
					return data.LotType == stuff.CommercialLotSubType;
				});
				if (commercialSubTypeData == null)
				{
					continue;
				}
				data.BaseCost = row.GetInt("BaseCost");
				List<int> val = default(List<int>);
				if (ParserFunctions.ParseCommaSeperatedInt(row.GetString("WeeklyIncomes"), out val))
				{
					_ = val.Count;
				}
				// One entry for each value in the comma-separated column, e.g. "100,200,300" gives
				// three weekly incomes.
				data.WeeklyIncomes = val.ToArray();
				List<int> val2 = default(List<int>);
				if (ParserFunctions.ParseCommaSeperatedInt(row.GetString("UpgradeValues"), out val2))
				{
					_ = val2.Count;
				}
				data.UpgradeValues = val2.ToArray();
				bool flag = true;
				// Exactly three levels, read from the columns RequiredObjectsLevel1 to
				// RequiredObjectsLevel3; an empty column leaves that level with no required
				// objects.
				data.UpgradeObjects = new List<Pair<string, int>>[3];
				for (int i = 0; i < 3; i++)
				{
					data.UpgradeObjects[i] = new List<Pair<string, int>>();
					string text = "RequiredObjectsLevel" + (i + 1);
					string @string = row.GetString(text);
					if (string.IsNullOrEmpty(@string))
					{
						continue;
					}
					// Entries are separated by '|' and each is "category,count", e.g.
					// "Chair,4|Table,2" gives two pairs. Entries that do not split into exactly
					// two parts are skipped.
					string[] array = @string.Split(new char[1] { '|' }, StringSplitOptions.RemoveEmptyEntries);
					string[] array2 = array;
					foreach (string text2 in array2)
					{
						if (!ParserFunctions.ParseCommaSeparatedString(text2, out var array3) || array3.Length != 2)
						{
							continue;
						}
						Pair<string, int> pair = new Pair<string, int>(array3[0], int.Parse(array3[1]));
						// A category that ObjectCategoryInfo does not know clears the flag and
						// stops both loops, so the whole venue is left out of the dictionary.
						if (Sims3.Gameplay.Objects.ObjectCategoryInfo.GetObjectCategoryInfo(pair.First) != null)
						{
							data.UpgradeObjects[i].Add(pair);
							continue;
						}
						GameUtils.AreAllEPsAndSPsInstalled();
						flag = false;
						break;
					}
					if (!flag)
					{
						break;
					}
				}
				if (flag)
				{
					sDictionary.Add(data.LotType, data);
				}
			}
		}

		public static bool IsPurchaseableVenue(Sims3.Gameplay.Core.Lot l)
		{
			if (l == null)
			{
				return false;
			}
			return l.IsPurchaseableVenue;
		}

		public static bool IsPurchaseablePrivateLot(Sims3.Gameplay.Core.Lot l)
		{
			if (l == null)
			{
				return false;
			}
			return !l.IsWorldLot && l.IsResidentialLot && l.ResidentialLotSubType != ResidentialLotSubType.kIsOpenLot && l.Household == null;
		}

		public static bool IsPurchasableType(CommercialLotSubType type)
		{
			return sDictionary.ContainsKey(type);
		}

		/// <summary>
		/// Community lots are priced as venues, which returns -1 for an unlisted subtype; other
		/// lots cost their own Cost.
		/// </summary>
		public static int GetPurchaseCost(Sims3.Gameplay.Core.Lot l)
		{
			if (l.IsCommunityLot)
			{
				return GetVenuePurchaseCost(l);
			}
			return l.Cost;
		}

		public static int GetVenuePurchaseCost(Sims3.Gameplay.Core.Lot l, CommercialLotSubType type)
		{
			// A free resort costs 0 before any lookup is made.
			if (l.ResortManager != null && l.ResortManager.IsFree)
			{
				return 0;
			}
			if (sDictionary.TryGetValue(type, out var value))
			{
				int num = value.BaseCost + l.Cost;
				// The 950 surcharge applies only when a lot is priced as kEpPartnerParadise_A
				// without already being that type, e.g. BaseCost 1000 plus Cost 5000 gives 6000,
				// or 6950 with the surcharge.
				if (l.CommercialLotSubType != type && type == CommercialLotSubType.kEpPartnerParadise_A)
				{
					return num + 950;
				}
				return num;
			}
			return -1;
		}

		public static int GetVenuePurchaseCost(Sims3.Gameplay.Core.Lot l)
		{
			return GetVenuePurchaseCost(l, l.CommercialLotSubType);
		}

		public static int GetVenueBaseCost(Sims3.Gameplay.Core.Lot l)
		{
			if (sDictionary.TryGetValue(l.CommercialLotSubType, out var value))
			{
				return value.BaseCost;
			}
			return -1;
		}

		public static int GetVenueWeeklyPayout(PropertyData.Venue venueData)
		{
			if (sDictionary.TryGetValue(venueData.LotType, out var value))
			{
				// The venue level is used directly as an index into the weekly incomes.
				return value.WeeklyIncomes[(int)venueData.VenueLevel];
			}
			return -1;
		}

		public static int GetLotRequiredValueForLevel(CommercialLotSubType type, int level)
		{
			if (sDictionary.TryGetValue(type, out var value) && level < value.UpgradeValues.Length)
			{
				return value.UpgradeValues[level];
			}
			return -1;
		}

		public static List<Pair<string, int>> GetLotRequiredObjectsForLevel(CommercialLotSubType type, int level)
		{
			// Returns a copy, so callers can change it without touching the tuning.
			if (sDictionary.TryGetValue(type, out var value) && level < value.UpgradeValues.Length)
			{
				return new List<Pair<string, int>>(value.UpgradeObjects[level]);
			}
			return new List<Pair<string, int>>();
		}

		public static RealEstateVenueLevels CalulateVenueLotLevel(Sims3.Gameplay.Core.Lot lot)
		{
			RealEstateVenueLevels realEstateVenueLevels = RealEstateVenueLevels.Nonexistant;
			if (sDictionary.TryGetValue(lot.CommercialLotSubType, out var value))
			{
				// Finds the highest level whose value threshold lot.Cost meets, or -1 if none;
				// e.g. thresholds {10000, 25000, 50000} with cost 30000 give 1.
				int num = -1;
				int cost = lot.Cost;
				while (num + 1 < value.UpgradeValues.Length && cost >= value.UpgradeValues[num + 1])
				{
					num++;
				}
				int num2;
				// Checks the required objects for levels 0 up to the value level and stops at the
				// first level that lacks them, leaving num2 one below it. If every level passes,
				// num2 ends equal to num.
				for (num2 = -1; num2 < num; num2++)
				{
					bool hasAllObjects = true;
					foreach (Pair<string, int> item in value.UpgradeObjects[num2 + 1])
					{
						if (!Sims3.Gameplay.Objects.ObjectCategoryInfo.DoesLotHaveGivenNumberOfObjectsInCategory(lot, item.First, item.Second))
						{
							hasAllObjects = false;
							break;
						}
					}
					if (!hasAllObjects)
					{
						break;
					}
				}
				// The level is the lower of the value level and the object level, e.g. value level
				// 1 with level 1 objects missing gives min(1, 0) = 0.
				realEstateVenueLevels = (RealEstateVenueLevels)Math.Min(num, num2);
			}
			return realEstateVenueLevels;
		}
	}
}
