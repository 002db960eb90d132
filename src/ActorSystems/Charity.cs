using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.ActorSystems
{
	/// <summary>
	/// Parses the data defining the charitable causes for sims. Also contains
	/// helper functions to retrieve causes a Sim can do charity for at any given time
	/// </summary>
	public class Charity
	{
		public static void ParseCharity()
		{
			// The table must be parsed once; calling again appends duplicate keys to both lists.
			ParseCharityData(XmlDbData.ReadData("Charity"));
		}

		public static void ParseCharityData(XmlDbData charityData)
		{
			XmlDbTable table = null;
			// A missing "Sheet1" leaves table null and the loop below throws.
			charityData.Tables.TryGetValue("Sheet1", out table);
			foreach (XmlDbRow charityRow in table.Rows)
			{
				//Need to use a string that the localized version can read to find the corresponding localization string
				string key = "Gameplay/Excel/Charity/Sheet1:" + charityRow.GetString("CharitableCause");
				if (charityRow.GetString("AssociatedTraits") != "")
				{
					List<TraitNames> traitsValues;
					// Entries that fail to parse come back as TraitNames.Unknown and are skipped
					// below.
					ParserFunctions.TryParseCommaSeparatedList<TraitNames>(charityRow.GetString("AssociatedTraits"), out traitsValues, TraitNames.Unknown);
					if (traitsValues != null)
					{
						foreach (TraitNames tnames in traitsValues)
						{
							if (tnames != TraitNames.Unknown)
							{
								if (!CharityList.ContainsKey(tnames))
								{
									CharityList[tnames] = new List<string>();
								}
								CharityList[tnames].Add(key);
							}
						}
					}
				}
				else
				{
					// Causes with no traits go to the generic pool offered to every Sim.
					GenericCharities.Add(key);
				}
			}
		}

		/// <summary>
		/// Looks at both generic chariable actions and the trait specfic actions to get two
		/// chariable causes for a Sim.
		/// </summary>
		/// <param name="actor">The Sim who wants to be charitable</param>
		/// <returns>Two random causes Sim has traits for that they can be charitable for</returns>
		public static string[] GetCharityName(Sim actor)
		{
			// we only want to get a new list every seven sim days (to avoid
			//  toggling)
			if (actor.CharityName == null || SimClock.ElapsedCalendarDays() >= actor.CharityDay + 7
				|| !Localization.HasLocalizationString(actor.CharityName[0]))
			{
				// Copy so removing the first pick below does not alter the shared generic list.
				List<string> charities = new List<string>(GenericCharities);

				if (actor.TraitManager.List != null)
				{
					foreach (Trait iTrait in actor.TraitManager.List)
					{
						if (!CharityList.ContainsKey(iTrait.Guid))
							continue;

						// A cause tied to several of the Sim's traits is added once per trait,
						// raising its odds of being picked.
						charities.AddRange(CharityList[iTrait.Guid]);
					}
				}

				string charity = RandomUtil.GetRandomObjectFromList(charities);
				// Remove drops only the first occurrence, so a duplicated cause can still be
				// picked twice.
				charities.Remove(charity);
				string charity2 = RandomUtil.GetRandomObjectFromList(charities);

				actor.CharityName = new string[] { charity, charity2 };
				// Day 3 stays cached through day 9; day 10 (3 + 7) picks again.
				actor.CharityDay = SimClock.ElapsedCalendarDays();
			}
			return actor.CharityName;
		}

		public static Dictionary<TraitNames, List<string>> CharityList = new Dictionary<TraitNames, List<string>>();
		public static List<string> GenericCharities = new List<string>();
	}

}
