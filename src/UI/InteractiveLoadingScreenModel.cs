/*
 * Rebuilds the interactive loading screen list from the MasterList spreadsheet. Each Sheet1 row
 * names a layout, product version, store world and a second spreadsheet, and that spreadsheet's
 * rows become findable objects with button ids, localized text and points. The finished entries
 * are stored in LoadingScreenController.sInteractiveLoadScreens.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.SimIFace;

namespace Sims3.Gameplay.UI
{
	public class InteractiveLoadingScreenModel
	{
		public static void ParseInteractiveLoadingData()
		{
			XmlDbData loadScreenDescData = XmlDbData.ReadData("MasterList");

	        XmlDbTable table = null;
	        // If MasterList or its Sheet1 table is missing, the existing list is left untouched
	        // rather than cleared.
	        if (loadScreenDescData != null 
	         && loadScreenDescData.Tables.TryGetValue("Sheet1", out table) 
	         && table != null)
	        {
				LoadingScreenController.sInteractiveLoadScreens = new List<InteractiveLoadingData>();

	            foreach (var row in table.Rows)
				{
		            InteractiveLoadingData loadScreenData = new InteractiveLoadingData();
		            loadScreenData.mLayoutName = row.GetString("LayoutName");
		            string productVersion = row.GetString("ProductVersion");
		            // A missing or unparsable ProductVersion cell falls back to BaseGame.
		            loadScreenData.mProductVersion = row.GetEnum<ProductVersion>("ProductVersion", ProductVersion.BaseGame);
		            loadScreenData.mStoreWorldName = row.GetString("StoreWorld");
		            loadScreenData.mFindables = new List<FindableObject>();

					XmlDbData ilsData = XmlDbData.ReadData(row.GetString("SpreadsheetFilename"));
					// An entry is kept only when its spreadsheet loads; if that spreadsheet lacks
					// Sheet1, the entry is still added with no findables.
					if (ilsData != null)
					{
						XmlDbTable ilsTable = null;
				        if (ilsData.Tables.TryGetValue("Sheet1", out ilsTable) 
				         && ilsTable != null)
				        {
							foreach (var ilsRow in ilsTable.Rows)
			                {
								FindableObject findable = new FindableObject();
								//parse comma separated ids
								string[] idTextPair;
								// When ControlID does not parse, mButtonIds is left unassigned;
								// otherwise a value with three comma-separated entries yields a
								// three-element array, each entry read as hex.
								if(ParserFunctions.ParseCommaSeparatedString(ilsRow.GetString("ControlID"), out idTextPair))
								{
									findable.mButtonIds = new ulong[idTextPair.Length];
									for(int i = 0; i < idTextPair.Length; i++)
									{
										findable.mButtonIds[i] = ParserFunctions.ParseHex(idTextPair[i]);
									}
								}

								const string mainTextKey = "MainText";
								const string additionalTextKey = "AdditionalText";
								
								string mainText = ilsRow.GetString(mainTextKey);
								string additionalText = ilsRow.GetString(additionalTextKey);
								findable.mLocalizedFindText = Localization.LocalizeString(mainText, Localization.LocalizeString(additionalText));

								findable.mPointValue = ilsRow.GetInt("Points");

								loadScreenData.mFindables.Add(findable);
			                }
						}

						LoadingScreenController.sInteractiveLoadScreens.Add(loadScreenData);
					}
	            }
	        }
		}
	}
}
