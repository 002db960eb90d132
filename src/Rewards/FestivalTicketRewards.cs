/*
 * Loads festival ticket reward definitions from the "FestivalTicketRewards" XML data into a static
 * dictionary keyed by name, and creates reward objects from that dictionary.
 * ParseFestivalTicketRewards reads the data and hands it to ParseFestivalTicketRewardData. That
 * method keeps only rows whose product version is installed and builds one
 * FestivalTicketRewardInfo per row, with a thumbnail, a ticket cost and a season mask.
 * CreateReward looks an entry up by that key and creates the object out of the world. The
 * dictionary is shared static state, so parsing has to run before CreateReward can find anything.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Environment;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CAS;
using Enums = Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Rewards
{
	public class FestivalTicketRewards
	{
		public class FestivalTicketRewardInfo
		{
	        public string MedatorName;
			public string LocName;
			public string Description;
			public ThumbnailKey ThumbKey;
	        public int TicketCost;
	        /// <summary>
	        /// Bitwise OR of every season listed in the row's Season column, or 0 when that column
	        /// does not parse.
	        /// </summary>
	        public Enums.Season SeasonAvailable;
	        public ProductVersion ProdVersion;
		}

	    public static Dictionary<string, FestivalTicketRewardInfo> sFestivalTicketRewardList = new Dictionary<string, FestivalTicketRewardInfo>();

		public FestivalTicketRewards()
		{
		}

		public static void ParseFestivalTicketRewards()
		{
			XmlDbData data = XmlDbData.ReadData("FestivalTicketRewards");
	        ParseFestivalTicketRewardData(data);
		}

	    public static void ParseFestivalTicketRewardData(XmlDbData rewardData)
	    {
            XmlDbTable rTreasureRewardDataTable;
            rewardData.Tables.TryGetValue("RewardData", out rTreasureRewardDataTable);

	        foreach (XmlDbRow festivalRewardData in rTreasureRewardDataTable.Rows)
	        {
	            ProductVersion productVersion;
	            // A missing or unreadable ProductVersion column falls back to Undefined, and that
	            // value then goes through the same IsInstalled check as any other.
	            festivalRewardData.TryGetEnum<ProductVersion>("ProductVersion", out productVersion, ProductVersion.Undefined);

                if (GameUtils.IsInstalled(productVersion))
                {
                    // build reward dictionary
                    FestivalTicketRewardInfo festivalTicketRewardInfo = new FestivalTicketRewardInfo();
                    festivalTicketRewardInfo.ProdVersion = productVersion;
                    festivalTicketRewardInfo.MedatorName = festivalRewardData.GetString("MedatorName");
                    festivalTicketRewardInfo.LocName = festivalRewardData.GetString("LocName");
                    festivalTicketRewardInfo.Description = festivalRewardData.GetString("Description");

                    // The thumbnail comes from the Build/Buy product found through a key built
                    // from the reward's name and product version, not from a column of its own.
                    ResourceKey productKey = GlobalFunctions.CreateProductKey(festivalTicketRewardInfo.MedatorName, productVersion);
                    BuildBuyProduct bBProduct = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.Object, productKey);
                    festivalTicketRewardInfo.ThumbKey = new ThumbnailKey(bBProduct.ProductResourceKey, ThumbnailSize.Small);

                    festivalTicketRewardInfo.TicketCost = festivalRewardData.GetInt("TicketCost");

                    List<Enums.Season> seasons = new List<Enums.Season>();
                    Enums.Season season = 0;
                    // A value such as "Spring,Fall" is split and OR-ed together to give Spring |
                    // Fall, starting from 0, so a Season column that fails to parse leaves the
                    // mask at 0.
                    if (ParserFunctions.TryParseCommaSeparatedList<Enums.Season>(festivalRewardData["Season"], out seasons, Enums.Season.Spring))
                    {
                        foreach (Enums.Season seasonToAdd in seasons)
                        {
                            season = season | seasonToAdd;
                        }
                    }

                    festivalTicketRewardInfo.SeasonAvailable = season;

                    // Dictionary.Add throws on a duplicate key, so two rows with the same
                    // MedatorName, or a second parse, fail here.
                    sFestivalTicketRewardList.Add(festivalTicketRewardInfo.MedatorName, festivalTicketRewardInfo);
                }
	        }
	    }

	    /// <summary>
	    /// Returns null when the name is not in the dictionary or the stored name is empty;
	    /// otherwise it creates the object out of the world, and the "as" cast yields null if the
	    /// result is not a GameObject.
	    /// </summary>
	    public static GameObject CreateReward(string name)
	    {
	        FestivalTicketRewardInfo festivalTicketRewardInfo;
	        if (!sFestivalTicketRewardList.TryGetValue(name, out festivalTicketRewardInfo))
	        {
	            return null;
	        }
	        if (!String.IsNullOrEmpty(festivalTicketRewardInfo.MedatorName))
	        {
	            return GlobalFunctions.CreateObjectOutOfWorld(festivalTicketRewardInfo.MedatorName, festivalTicketRewardInfo.ProdVersion) as GameObject;
	        }
	        return null;
	    }
	}
}
