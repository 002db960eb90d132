/*
 * On a new game, reads the world's CharacterImport XML into per-tab tables and rewrites the Sims
 * and households already in the world to match it. PostWorldInitializerStartup drives the
 * sequence: SetupXmlTables loads the tabs, the Gather methods pair each spreadsheet row with an
 * existing SimDescription or Household by its stored id and dispose of whatever is left unmatched,
 * the Reset methods wipe per-Sim state, and the Set methods apply households, academics, traits,
 * skills, careers, relationships, occult data and other attributes. All working state lives in
 * static dictionaries that each step reads from earlier ones, so the call order matters, and
 * ClearAllDictionaries drops them at the end. CharacterImportMode flags decide whether the reset
 * half, the set half or both run.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.PetSystems;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.WorldBuilderUtil
{
	/// <summary>
	/// Character import mode - this determines whether we should perform the actual import, reset the current set of characters, or both.
	///
	/// The character data is refreshed from the XML every time a new game is started. Channging the character import mode at
	/// runtime (eg: from ResetInformation to None, or from None to SetGameplayInformation) will not refresh the data. Instead, it will 
	/// go into effect only during the next startup.
	/// </summary>
	[Flags]
	internal enum CharacterImportMode : uint
	{
		/// <summary>
		/// If set, only reset the world specific attributes (if any).
		/// </summary>
		ResetInformation			= 0x01,

		/// <summary>
		/// If set, perform the actual character import.
		/// </summary>
		SetGameplayInformation		= 0x02,

		/// <summary>
		/// Do not perform any import, just startup the game as usual.
		/// </summary>
		None						= 0x00
	};

	/// <summary>
	/// Imports the world's characters (households, Sims, relationships, careers and occults) from the CharacterImport XML when a new game starts.
	/// </summary>
	internal static class CharacterImportOnGameLoad
	{
		#region Private static member variables and constants

		internal const string kStart = "Start...";
		internal const string kEnd = "End...";
		/// <summary>
		/// The comma splits the Traits list and each skill's name,level pair; the space splits one
		/// skill pair from the next, as parsed in SetSimTraits and SetSimSkills.
		/// </summary>
		private const char kCommaSeparator = ',';										// Used between multiple valued strings.
		private const char kWhitespaceSeparator = ' ';									// Used between multiple valued strings.
		private const string kSummary = "CharacterImportSummary";						// UI factory.
		/// <summary>
		/// Used both as the XML resource name checked in PostWorldInitializerStartup and as the
		/// data name read in SetupXmlTables.
		/// </summary>
		internal const string kCharacterImport = "CharacterImport";						// XML name.
		private const string kPerformInitialSetup = "Initial Setup";					// Scenario.
		private const string kSimDescriptionCount = "Sim Description Count. ";			// Logging.
		private const string kOutfitsCategories = "Sim Description Outfits. ";			// Logging.
		private const string kCharacterImportFileName = kCharacterImport;				// Logging.
		private const string kFailure = "Character Import Failed. Sadness!!!";			// Logging.
		private const string kSuccess = "Character Import Succeeded. Happiness!!!";		// Logging.
		private const string kResetWorldSpecificAttributes = "Reset World Specific Attributes";
		private const string kResetSimAndSimDescriptionAttributes = "Reset Sim and SimDescription Attributes";

		// Sim columns.
		private const string kSimDescriptionId = "SimDescriptionId";
		/// <summary>
		/// The per-Sim key shared by every tab: it keys sSimDictionaryKeyedOnSpreadsheetId, the
		/// supernatural and academics lookups, and it also names the per-Sim columns of the
		/// Relationships tab.
		/// </summary>
		private const string kSimSpreadsheetUniqueId = "SpreadSheetUniqueID";
		private const string kSimFirstName = "FirstName";
		private const string kSimLastName = "LastName";
		private const string kSimTraits = "Traits";
		private const string kSimSkills = "Skills";
		private const string kSimCareerName = "CareerName";
		private const string kSimCareerLevel = "CareerLevel";
		private const string kSimCareerLocation = "CareerLocation";
		private const string kSimCareerBranch = "CareerBranch";
		private const string kSimCareerPerformance = "CareerPerformance";
		private const string kSimCareerRetired = "HasRetired";
		private const string kSimCareerStartAge = "AgeWhenStartedJob";
		private const string kSimPreferredRole = "PreferredRole";
		private const string kSimCelebrityLevel = "CelebrityLevel";
		private const string kSimOccultType = "OccultType";
		private const string kSimFitness = "Fitness";
		private const string kSimWeight = "Weight";
		private const string kSimGenderPreference = "GenderPreference";
		private const string kSimZodiacSign = "Sign";
		/// <summary>
		/// Gender preference cells are lowercased before they are compared with these values.
		/// </summary>
		private const string kSimMaleGenderPreference = "m";
		private const string kSimFemaleGenderPreference = "f";
		private const string kSimNeutralGenderPreference = "n";
		private const string kSimDescriptionDescription = "Description";
		private const string kSimPercentagePregnant = "PercentagePregnant";
		private const string kSimPregnancyPartner = "PregnancyPartner";
		private const string kSimPercentageAgeStateComplete = "PercentageAgeStateComplete";
		private const string kSimLifetimeWish = "LifetimeWish";
		private const CASAgeGenderFlags kSimCareerValidSchoolAges = CASAgeGenderFlags.Child | CASAgeGenderFlags.Teen;
		private const CASAgeGenderFlags kSimCareerValidJobAges = CASAgeGenderFlags.Teen | CASAgeGenderFlags.YoungAdult | CASAgeGenderFlags.Adult | CASAgeGenderFlags.Elder;

		// Household columns.
		private const string kHouseholdId = "HouseholdId";
		private const string kHouseholdName = "HouseholdName";
		private const string kHouseholdBiography = "HouseholdBio";
		private const string kHouseholdFunds = "Funds";

		// Genealogy values.
		private const string kRelationshipChildOf = "childof";
		/// <summary>
		/// Genealogy cells are lowercased before matching, so these lowercase spellings accept any
		/// case in the sheet.
		/// </summary>
		private const string kRelationshipParentOf = "parentof";
		private const string kRelationshipSpouseOf = "spouseof";
		private const string kRelationshipSiblingOf = "siblingof";
		private const string kRelationshipBoyfriendOf = "boyfriendof";
		private const string kRelationshipGirlfriendOf = "girlfriendof";
		private const string kRelationshipFianceeOf = "fianceeof";

		// Supernatural data columns.
		private const string kOccultType = "OccultType";
		private const string kFairyWingColor_R = "FairyWingColor_R";
		private const string kFairyWingColor_G = "FairyWingColor_G";
		private const string kFairyWingColor_B = "FairyWingColor_B";
		private const string kFairyWingType = "FairyWingType";
		private const string kGhostDeathType = "GhostDeathType";
		private const string kTransformedOutfitName = "TransformedOutfitName";
		private const string kTransformedOutfitProductVersion = "TransformedOutfitProdVersion";
		/// <summary>
		/// Array sizes for the mermaid colour arrays; each colour reads three integer channel
		/// columns named in the constants below.
		/// </summary>
		private const int kNumberOfMermaidScalesColors = 4;
		private const int kNumberOfMermaidBraTopColors = 3;
		private const string kMermaidScalesColor1_R = "Scales1R";
		private const string kMermaidScalesColor1_G = "Scales1G";
		private const string kMermaidScalesColor1_B = "Scales1B";
		private const string kMermaidScalesColor2_R = "Scales2R";
		private const string kMermaidScalesColor2_G = "Scales2G";
		private const string kMermaidScalesColor2_B = "Scales2B";
		private const string kMermaidScalesColor3_R = "Scales3R";
		private const string kMermaidScalesColor3_G = "Scales3G";
		private const string kMermaidScalesColor3_B = "Scales3B";
		private const string kMermaidScalesColor4_R = "Scales4R";
		private const string kMermaidScalesColor4_G = "Scales4G";
		private const string kMermaidScalesColor4_B = "Scales4B";
		private const string kMermaidBraTopColor1_R = "BraTop1R";
		private const string kMermaidBraTopColor1_G = "BraTop1G";
		private const string kMermaidBraTopColor1_B = "BraTop1B";
		private const string kMermaidBraTopColor2_R = "BraTop2R";
		private const string kMermaidBraTopColor2_G = "BraTop2G";
		private const string kMermaidBraTopColor2_B = "BraTop2B";
		private const string kMermaidBraTopColor3_R = "BraTop3R";
		private const string kMermaidBraTopColor3_G = "BraTop3G";
		private const string kMermaidBraTopColor3_B = "BraTop3B";
		private const string kRobotOutfitName = "RobotOutfitName";
		private const string kRobotNumTraitChipSlots = "NumTraitChipSlots";
		private const string kRobotTraitChip = "TraitChip";
		/// <summary>
		/// Caps how many TraitChipN columns are read, with N running from 1 to this value, whatever
		/// slot count the chip manager reports.
		/// </summary>
		private const int kRobotChipSlotColumns = 7;

		// Academics columns.
		private const string kAcademicDegreeName = "AcademicDegreeName";
		private const string kNumberOfCreditsEarned = "NumberOfCreditsEarned";
		private const string kGPA = "GPA";
		private const string kIsValedictorian = "IsValedictorian";
		private const string kIsLastDegreeStudied = "IsLastDegreeStudied";
		private const string kCoursesPerDay = "CoursesPerDay";

		/// <summary>
		/// Character import runs in three different modes:
		/// (1) Reset So-and-So parameters, or (2) Set So-and-So parameters, or (3) Both of the above.
		/// </summary>
		internal static CharacterImportMode sCharacterImportMode = CharacterImportMode.ResetInformation | CharacterImportMode.SetGameplayInformation;
		/// <summary>
		/// Tests the flag bit rather than equality, so each property stays true when both modes are
		/// set.
		/// </summary>
		private static bool ResetInformationMode { get { return (0 != (sCharacterImportMode & CharacterImportMode.ResetInformation)); } }
		private static bool SetGameplayInformationMode { get { return (0 != (sCharacterImportMode & CharacterImportMode.SetGameplayInformation)); } }

		private static OutfitCategories[] kBasicOutfitCategories = new OutfitCategories[] {
			OutfitCategories.Everyday, OutfitCategories.Formalwear, OutfitCategories.Sleepwear,
			OutfitCategories.Swimwear, OutfitCategories.Athletic, OutfitCategories.Career };

		/// <summary>
		/// Raised for the duration of PostWorldInitializerStartup and lowered in its finally block,
		/// so InProgress reads true only while that method runs.
		/// </summary>
		private static bool sbIsCharacterImportOnGameLoadInProgress = false;					// Flag: "Command" implementation is not thread-safe - despite the API.
		public static bool InProgress { get { return sbIsCharacterImportOnGameLoadInProgress; } }	// Read-only property.

		/// <summary>
		/// Tabs whose rows describe individual Sims; both gathering and attribute setting walk them
		/// in this order, and an absent tab is skipped.
		/// </summary>
		private static SpreadsheetTab[] kSimSpecificTabs = new SpreadsheetTab[] { SpreadsheetTab.Sims, SpreadsheetTab.ServiceNPCSims, SpreadsheetTab.TownieSims, SpreadsheetTab.DeadSims, SpreadsheetTab.PetPoolSims };

		// This will get set when the XML document is read out as a data table.
		private static Dictionary<short, XmlDbTable> sImportDataTable;

		// This dictionary will get populated with households that exist in the world. This is used to recycle household IDs.
		private static Dictionary<ulong, Household> sHouseholdDictionary;

		// This dictionary will get populated with SimDescriptionAttributes. This is used to recycle Sim description IDs.
		private static Dictionary<string, SimDescriptionAttributes> sSimDictionaryKeyedOnSpreadsheetId;

		// This dictionary keeps track of which households were successfully recreated. Only if a household is successfully
		// recreated can data for the Sims, pets, Genealogy, etc. be stored safely.
		public static Dictionary<Household, bool> sGhostSetupHouseholds;

		// This dictionary keeps track of occult data for supernatural data sims.
		public static Dictionary<string, XmlDbRow> sSupernaturalDataDictionary;

		// This dictionary contains all the SimDescriptions that already exist in the world. As this dictionary is combed through,
		// compatible descriptions get entered into sSimDictionaryKeyedOnSpreadsheetId and removed from this map. Leftover items
		// in this dictionary get disposed and removed.
		private static Dictionary<ulong, SimDescription> sSimDescriptionMapInWorld;

		#endregion

		#region Private APIs

		#region Importing XML to XmlDbTable

		/// <summary>
		/// Every SpreadsheetTab value except Invalid must appear as a table named exactly like the
		/// enum value, except PetPoolSims, SupernaturalData and Academics, which may be absent. A
		/// missing required tab returns false with sImportDataTable partly filled. Tables are keyed
		/// by the tab's enum value cast to short, which is how every later lookup finds them. Also
		/// returns false when the XML or its table set can't be read.
		/// </summary>
		internal static bool SetupXmlTables()
		{
			XmlDbData xmlDbData = XmlDbData.ReadData(kCharacterImport);
			if (xmlDbData != null && xmlDbData.Tables != null)
			{
				sImportDataTable = new Dictionary<short, XmlDbTable>();
				foreach (object obj in Enum.GetValues(typeof(SpreadsheetTab)))
				{
					SpreadsheetTab table = (SpreadsheetTab)obj;
					if (table != SpreadsheetTab.Invalid)
					{
						string name = table.ToString();
						XmlDbTable xmlDbTable;
						if (xmlDbData.Tables.TryGetValue(name, out xmlDbTable))
						{
							sImportDataTable[(short)table] = xmlDbTable;
						}
						else if ((table == SpreadsheetTab.PetPoolSims) || (table == SpreadsheetTab.SupernaturalData) || (table == SpreadsheetTab.Academics))
						{
							// With service and townie pets, this may be a "normal" condition.
							// Therefore, we don't raise a red flag for this condition.
						}
						else
						{
							// But for other tables if we can't find the Sheet name
							// in our xml file, then this indicates that something is
							// wrong - either the gameplay data didn't change (and we're going to crash),
							// or there's an error somewhere in the farther reaches of this call sequence.
							return false;
						}
					}
				}
				return true;
			}
			return false;
		}

		#endregion

		#region Setting up Sim and Household objects prior to make actual changes

		/// <summary>
		/// Pairs rows with world objects in a fixed order: Sims first, then households, then
		/// relationship rows, which look Sims up in the dictionary the first step builds. Requires
		/// SetupXmlTables to have succeeded, since each step reads sImportDataTable.
		/// </summary>
		internal static void PerformInitialSetupAndVerifyConsistency()
		{
			GatherSimDescriptionsAndDisposeCruft();
			GatherHouseholdsAndDisposeCruft();
			GatherRelationshipsAndGenealogy();

			// At this point, we're ready to set the attributes.
		}

		/// <summary>
		/// Builds sSimDictionaryKeyedOnSpreadsheetId from the Sim tabs, then disposes every world
		/// SimDescription that no row claimed; pets are first removed from the pet pool so it keeps
		/// no ids of disposed descriptions. The world map is reused if RemapSimDescriptionIds
		/// already built it, and it is nulled at the end so the next call reads the world afresh.
		/// Also reached from ApplyPlumbotOutfits; in both cases sImportDataTable must already be
		/// set.
		/// </summary>
		private static void GatherSimDescriptionsAndDisposeCruft()
		{
			if (sSimDescriptionMapInWorld == null)
			{
				PopulateDescriptionsInWorldMap(SimDescription.GetSimDescriptionsInWorld());
			}

			sSimDictionaryKeyedOnSpreadsheetId = new Dictionary<string, SimDescriptionAttributes>();
			for (int i = 0; i < kSimSpecificTabs.Length; i++)
			{
				XmlDbTable xmlDbTable;
				SpreadsheetTab tab = kSimSpecificTabs[i];
				if (sImportDataTable.TryGetValue((short)tab, out xmlDbTable))
				{
					PopulateSimDescriptionDictionary(xmlDbTable, sSimDescriptionMapInWorld);
				}
			}

			// Get rid of remaining clutter.
			foreach (SimDescription sd in sSimDescriptionMapInWorld.Values)
			{
				if (sd.IsPet)
				{
					PetPoolManager.RemoveIdFromPool(sd.SimDescriptionId);
				}
				sd.Dispose();
			}
			sSimDescriptionMapInWorld = null;
		}

		/// <summary>
		/// Keys each description by the id it had before MakeUniqueId, because that is the id the
		/// spreadsheet's SimDescriptionId column refers to. If MakeUniqueId changes a pet's id, the
		/// pet pool is told the new one so its entry still resolves. Every description is also
		/// stamped with the current world as its home world.
		/// </summary>
		private static void PopulateDescriptionsInWorldMap(List<SimDescription> simDescriptionsInWorld)
		{
			sSimDescriptionMapInWorld = new Dictionary<ulong, SimDescription>();
			WorldName currentWorld = GameUtils.GetCurrentWorld();
			foreach (SimDescription sd in simDescriptionsInWorld)
			{
				ulong key = sd.SimDescriptionId;
				sSimDescriptionMapInWorld[key] = sd;
				sd.MakeUniqueId();
				sd.HomeWorld = currentWorld;
				if (key != sd.SimDescriptionId)
				{
					if (sd.IsPet)
					{
						PetPoolManager.UpdateSimDescriptionId(key, sd.SimDescriptionId);
					}
				}
			}
		}

		/// <summary>
		/// Claims at most one world description per spreadsheet id: the first row whose
		/// SimDescriptionId matches a valid description wins, and that description leaves the world
		/// map so it survives the disposal pass. Rows with no match, an invalid description or an
		/// already claimed spreadsheet id are skipped. For example, two rows sharing a spreadsheet
		/// id but pointing at ids 10 and 11 claim 10, and 11 stays in the map to be disposed.
		/// </summary>
		private static void PopulateSimDescriptionDictionary(XmlDbTable table, Dictionary<ulong, SimDescription> simDescriptionMapInWorld)
		{
			if (table != null && simDescriptionMapInWorld != null)
			{
				List<XmlDbRow> rows = table.Rows;
				foreach (XmlDbRow row in rows)
				{
					ulong key = row.GetUlong(kSimDescriptionId);
					SimDescription existingSimDescription = null;
					if (simDescriptionMapInWorld.TryGetValue(key, out existingSimDescription))
					{
						if (existingSimDescription.IsValidDescription)
						{
							String spreadsheetId = row.GetString(kSimSpreadsheetUniqueId);
							// Make sure we assign only one corresponding Sim description to the internal ID
							SimDescriptionAttributes existingAttributes;
							if (!sSimDictionaryKeyedOnSpreadsheetId.TryGetValue(spreadsheetId, out existingAttributes))
							{
								// Passing null leaves RelationshipAndGenealogy empty until
								// GatherRelationshipsAndGenealogy fills it.
								SimDescriptionAttributes simDescAttributes = new SimDescriptionAttributes(existingSimDescription, null);
								sSimDictionaryKeyedOnSpreadsheetId[spreadsheetId] = simDescAttributes;
								simDescriptionMapInWorld.Remove(key);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Chooses candidate households, lets PopulateHouseholdDictionary take out those named in
		/// the Households tab, and destroys what remains unless it is special or a travel
		/// household.
		/// </summary>
		private static void GatherHouseholdsAndDisposeCruft()
		{
			Dictionary<ulong, Household> householdsInWorld = new Dictionary<ulong, Household>();
			List<Household> householdList = Household.sHouseholdList;
			foreach (Household household in householdList)
			{
				// In edit-in-game mode a household whose first Sim has WorldBuilderDeath set is
				// never a candidate, so it is neither matched nor destroyed.
				if (Sims3.SimIFace.Environment.HasEditInGameModeSwitch)
				{
					List<Sim> Sims = household.Sims;
					if ((Sims.Count > 0) && (Sims[0].WorldBuilderDeath != null))
					{
						// Do nothing to the ghost household
					}
					else
					{
						householdsInWorld[household.HouseholdId] = household;
					}
				}
				else
				{
					// Outside that mode, households listed in sGhostSetupHouseholds become
					// candidates only if they are service NPC households; every other household is
					// a candidate.
					if ((sGhostSetupHouseholds != null) && sGhostSetupHouseholds.ContainsKey(household))
					{
						if (household.IsServiceNpcHousehold)
						{
							householdsInWorld[household.HouseholdId] = household;
						}
					}
					else
					{
						householdsInWorld[household.HouseholdId] = household;
					}
				}
			}

			PopulateHouseholdDictionary(householdsInWorld);

			// Get rid of the remaining non-special, non-traveler households: no more worlds (exchange student's world) and no moer foreign visitors.
			foreach (Household household in householdsInWorld.Values)
			{
				if (!household.IsSpecialHousehold && !household.IsTravelHousehold)
				{
					household.Destroy();
				}
			}
		}

		/// <summary>
		/// Moves each household whose id appears in the Households tab from the candidate map into
		/// sHouseholdDictionary, so it escapes destruction and receives attributes later. The
		/// Households tab is always present here, since SetupXmlTables returns false without it.
		/// </summary>
		private static void PopulateHouseholdDictionary(Dictionary<ulong, Household> householdsInWorld)
		{
			// Get mermaid house data from the imported world so that the house doesn't move
			bool bIsImportMermaidData = false;
			WorldName currentWorld = GameUtils.GetCurrentWorld();
			// The mermaid swap is considered only with ProductVersion.EP10 installed and
			// WorldName.BelladonnaCove loaded, and at most once, because the flag is cleared after
			// the first match.
			if (GameUtils.IsInstalled(ProductVersion.EP10))
			{
				if (currentWorld == WorldName.BelladonnaCove)
				{
					bIsImportMermaidData = true;
				}
			}

			XmlDbTable xmlDbTable;
			if (sImportDataTable.TryGetValue((short)SpreadsheetTab.Households, out xmlDbTable))
			{
				sHouseholdDictionary = new Dictionary<ulong, Household>();
				foreach (XmlDbRow row in xmlDbTable.Rows)
				{
					ulong key = row.GetUlong(kHouseholdId);
					Household existingHousehold;
					if (householdsInWorld.TryGetValue(key, out existingHousehold))
					{
						sHouseholdDictionary[key] = existingHousehold;
						householdsInWorld.Remove(key);

						// Check if it's mermaid data to be imported
						if ((bIsImportMermaidData == true) && 
							(existingHousehold.Name == "Mermaids") &&
							(key == 39))
						{
							// Yes, this is a mermaid house imported from some other world
							// Remove the one in this game world
							if (Household.MermaidHousehold != null)
							{
								// Taking the current mermaid household out of the candidates keeps
								// it out of the destroy loop in GatherHouseholdsAndDisposeCruft,
								// while SetMermaidHousehold then points the game at the matched
								// household.
								householdsInWorld.Remove(Household.MermaidHousehold.HouseholdId);
							}
							Household.SetMermaidHousehold(existingHousehold);
							bIsImportMermaidData = false; // don't repeat
						}
					}
				}
			}
		}

		/// <summary>
		/// Relationships rows come in pairs per Sim: the first holds long-term relationship states
		/// and the second genealogy words, each in a column named by the other Sim's spreadsheet
		/// id. Both rows are stored on the Sim named in the first row. With 7 rows, pairs (0,1),
		/// (2,3) and (4,5) are used and row 6 is ignored; a pair whose Sim was not claimed is
		/// dropped.
		/// </summary>
		private static void GatherRelationshipsAndGenealogy()
		{
			XmlDbTable xmlDbTable;
			if (sImportDataTable.TryGetValue((short)SpreadsheetTab.Relationships, out xmlDbTable))
			{
				List<XmlDbRow> rows = xmlDbTable.Rows;
				// Super stupid - but the problem is that the row order is determined by the order of the Sims as in this tab.
				// And to get Genealogy correct, we first need to plough through all Sims and then revisit each of them again.
				// For now, we'll just go for an alternate set of rows. 
				for (int i = 0; i + 1 < rows.Count; i += 2)
				{
					SimDescriptionAttributes simDescAttr;
					String simXSpreadsheetId = rows[i].GetString(kSimSpreadsheetUniqueId);
					if (simXSpreadsheetId != null)
					{
						if (sSimDictionaryKeyedOnSpreadsheetId.TryGetValue(simXSpreadsheetId, out simDescAttr))
						{
							simDescAttr.RelationshipAndGenealogy = new XmlDbRow[2] { rows[i], rows[i + 1] };
						}
					}
				}
			}
		}

		/// <summary>
		/// Indexes SupernaturalData rows by spreadsheet id, skipping rows without one; the
		/// dictionary stays null when the tab is absent. Dictionary.Add throws on a repeated id,
		/// and within PostWorldInitializerStartup that exception reaches its catch block.
		/// </summary>
		private static void GatherSupernaturalData()
		{
			XmlDbTable xmlDbTable;
			if (sImportDataTable.TryGetValue((short)SpreadsheetTab.SupernaturalData, out xmlDbTable))
			{
				sSupernaturalDataDictionary = new Dictionary<string, XmlDbRow>();
				foreach (XmlDbRow row in xmlDbTable.Rows)
				{
					String spreadsheetId = row.GetString(kSimSpreadsheetUniqueId);
					if (spreadsheetId != null)
					{
						sSupernaturalDataDictionary.Add(spreadsheetId, row);
					}
				}
			}
		}

		/// <summary>
		/// Adds one degree per Academics row to the matched Sim's degree manager, with credits and
		/// GPA from the row (0 when empty) and the valedictorian flag. A row becomes the last
		/// studied degree, with its courses per day stored as enrollment data, when its own flag
		/// says so or when the Sim has no last studied degree yet. For example, a Sim's first row
		/// flagged false still becomes last studied, and a later flagged row replaces it. Must run
		/// before SetSimDescriptionAttributes, because EnrollSimInAcademicCareer reads the
		/// enrollment data set here.
		/// </summary>
		private static void SetAcademicsData()
		{
			XmlDbTable xmlDbTable;
			if (sImportDataTable.TryGetValue((short)SpreadsheetTab.Academics, out xmlDbTable))
			{
				foreach (XmlDbRow row in xmlDbTable.Rows)
				{
					String spreadsheetId = row.GetString(kSimSpreadsheetUniqueId);
					if (spreadsheetId != null)
					{
						SimDescriptionAttributes simDescAttributes;
						if (sSimDictionaryKeyedOnSpreadsheetId.TryGetValue(spreadsheetId, out simDescAttributes))
						{
							CareerManager careerManager = simDescAttributes.SimDescription.CareerManager;
							if (careerManager != null)
							{
								AcademicDegreeManager degreeManager = careerManager.DegreeManager;
								if (degreeManager != null)
								{
									// Add a degree.
									AcademicDegreeNames enumValue = AcademicDegreeNames.Undefined;
									if (row.TryGetEnum(kAcademicDegreeName, out enumValue, AcademicDegreeNames.Undefined) && (enumValue != AcademicDegreeNames.Undefined))
									{
										int credits = row.GetInt(kNumberOfCreditsEarned, 0);
										AcademicDegree academicDegree = degreeManager.AddNewDegree(enumValue, credits);
										float gpa = row.GetFloat(kGPA, 0f);
										academicDegree.SetGpa(gpa);

										// Valedictorian.
										bool bIsValedictorian = row.GetBool(kIsValedictorian);
										if (bIsValedictorian)
										{
											academicDegree.SetValedictorian();
										}

										// Last studied degree and courses per day.
										bool bIsLastDegreeStudied = row.GetBool(kIsLastDegreeStudied);
										if (degreeManager.LastStudiedDegree == AcademicDegreeNames.Undefined)
										{
											bIsLastDegreeStudied = true;
										}
										if (bIsLastDegreeStudied)
										{
											degreeManager.SetLastStudiedDegree(enumValue);
										}
										uint coursesPerDay = row.GetUInt(kCoursesPerDay, (uint)0);
										if (bIsLastDegreeStudied)
										{
											degreeManager.SetEnrollmentData(enumValue, coursesPerDay);
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Enrolls in the degree and course load stored by SetAcademicsData, falling back to a
		/// random degree from a fixed enum range and a random course load when none was stored. It
		/// then promotes careerLevel - 1 times, so level 3 means two PromoteSim calls and level 0
		/// or 1 means none. The promotions run whatever the enrollment returned; the return value
		/// only reports the enrollment.
		/// </summary>
		private static bool EnrollSimInAcademicCareer(SimDescription simDescription, int careerLevel)
		{
			CareerManager careerManager = simDescription.CareerManager;
			if (careerManager == null)
			{
				return false;
			}
			AcademicDegreeManager degreeManager = careerManager.DegreeManager;
			if (degreeManager == null)
			{
				return false;
			}
			AcademicDegreeNames degreeName = degreeManager.EnrollmentAcademicDegreeName;
			if (degreeName == AcademicDegreeNames.Undefined)
			{
				degreeName = (AcademicDegreeNames)RandomUtil.GetInt(1, 6);
			}
			uint coursesPerDay = degreeManager.EnrollmentCouseLoad;
			if (coursesPerDay == 0)
			{
				coursesPerDay = AcademicCareer.ChooseRandomCoursesPerDay();
			}
			bool enrollmentSuccessful = AcademicCareer.EnrollSimInAcademicCareer(simDescription, degreeName, coursesPerDay);
			for (int level = 1; level < careerLevel; ++level)
			{
				simDescription.Occupation.PromoteSim();
			}
			return enrollmentSuccessful;
		}
		#endregion

		#region Clearing dictionaries

		/// <summary>
		/// Drops the per-run lookup state; sSimDescriptionMapInWorld is not touched here because
		/// GatherSimDescriptionsAndDisposeCruft nulls it itself.
		/// </summary>
		internal static void ClearAllDictionaries()
		{
			sImportDataTable = null;
			sHouseholdDictionary = null;
			sSimDictionaryKeyedOnSpreadsheetId = null;
			sGhostSetupHouseholds = null;
			if (sSupernaturalDataDictionary != null)
			{
				sSupernaturalDataDictionary.Clear();
				sSupernaturalDataDictionary = null;
			}
		}

		#endregion

		#region Resetting world and Sim attributes

		/// <summary>
		/// Only in reset mode, clears relationships game-wide and resets the count of same-sex
		/// gender preference. It runs before SetSimDescriptionAttributes writes any relationship,
		/// so imported relationships are not wiped.
		/// </summary>
		private static void ResetWorldSpecificAttributes()
		{
			if (ResetInformationMode)
			{
				// Wipe out stale world-specific Sim relationships.
				Relationship.ClearRelationships();
				SimDescription.ResetUserDirectedCountOfSameSexGenderPreference();
			}
		}

		/// <summary>
		/// For every claimed Sim, resets the description, and the live Sim too when one has been
		/// created; unclaimed descriptions were already disposed.
		/// </summary>
		private static void ResetSimAndSimDescriptionAttributes()
		{
			if (ResetInformationMode)
			{
				foreach (SimDescriptionAttributes sdA in sSimDictionaryKeyedOnSpreadsheetId.Values)
				{
					SimDescription simDescription = sdA.SimDescription;
					ResetSpecificSimDescriptionAttributes(simDescription);
					Sim actor = simDescription.CreatedSim;
					if (actor != null)
					{
						ResetSimAttributes(actor);
					}
				}
			}
		}

		/// <summary>
		/// Wipes description state the import may set again: lifetime happiness statistics,
		/// pregnancy, charisma statistics, gender preference, special flags, genealogy and lifetime
		/// wish. Age-state progress is rewound to 0; SetMiscellaneousSimDescriptionAttributes may
		/// later set it from the row.
		/// </summary>
		private static void ResetSpecificSimDescriptionAttributes(SimDescription simDescription)
		{
			if (!ResetInformationMode || simDescription == null)
			{
				return;
			}
			simDescription.ResetLifetimeHappinessStatistics();
			simDescription.ClearPregnancyData();
			simDescription.CharismaStats.ResetTrackedStatistics();
			simDescription.SetNeutralGenderPreference();
			simDescription.ClearSpecialFlags();
			simDescription.Genealogy.ClearAllGenealogyInformation();
			AgingManager.Singleton.DEBUG_SetSimAge(simDescription, 0f);
			simDescription.LifetimeWish = (uint)DreamNames.none;
		}

		/// <summary>
		/// Removes every buff and empties the inventory but keeps a diploma. If the diploma can't
		/// be taken out first, the reference is dropped, so it is destroyed with the rest and not
		/// added back.
		/// </summary>
		private static void ResetSimAttributes(Sim actor)
		{
			if (ResetInformationMode && actor != null)
			{
				actor.BuffManager.RemoveAllElements();
				Diploma diploma = actor.Inventory.Find<Diploma>();
				if ((diploma != null) && !actor.Inventory.TryToRemove(diploma))
				{
					diploma = null;
				}
				actor.Inventory.DestroyItems();
				if (diploma != null)
				{
					actor.Inventory.TryToAdd(diploma);
				}
			}
		}

		/// <summary>
		/// Cancels queued interactions of every Sim in the world; it is the last step, after all
		/// attributes are applied.
		/// </summary>
		private static void ResetInteractionQueue()
		{
			List<Sim> Sims = new List<Sim>(Queries.GetObjects<Sim>());
			foreach (Sim sim in Sims)
			{
				sim.InteractionQueue.CancelAllInteractions();
			}
		}

		#endregion

		#region Remapping Sim description Ids for creating a new game

		/// <summary>
		/// On a new game only, builds sSimDescriptionMapInWorld ahead of the import so
		/// GatherSimDescriptionsAndDisposeCruft reuses it. When GameStates.TravelerIds is set, Sims
		/// of travel households are left out, so they are neither matched to rows nor disposed, and
		/// MakeUniqueId is not run on them.
		/// </summary>
		public static void RemapSimDescriptionIds()
		{
			if (!GameStates.IsNewGame)
			{
				return;
			}
			List<SimDescription> simDescriptionsInWorld = SimDescription.GetSimDescriptionsInWorld();
			if (GameStates.TravelerIds != null)
			{
				int index = 0;
				// The index advances only when nothing is removed, since RemoveAt shifts the next
				// element into the current slot.
				while (index < simDescriptionsInWorld.Count)
				{
					if ((simDescriptionsInWorld[index].Household != null) && simDescriptionsInWorld[index].Household.IsTravelHousehold)
					{
						simDescriptionsInWorld.RemoveAt(index);
					}
					else
					{
						index++;
					}
				}
			}
			PopulateDescriptionsInWorldMap(simDescriptionsInWorld);
		}

		#endregion

		#region Setting character information
		/// <summary>
		/// To be called after the world is initialized.
		/// </summary>
		public static void PostWorldInitializerStartup()
		{
			// Raised before the try so the finally block always lowers it, including on the early
			// returns below.
			sbIsCharacterImportOnGameLoadInProgress = true;      // Not thread-safe, but in 'good enough' shape.

			try
			{
				// With no CharacterImport resource, or when the game is not new, the method
				// returns without the service and townie housing pass or ClearAllDictionaries;
				// only the finally block runs.
				if (!World.ResourceExists(ResourceKey.CreateXMLKey(kCharacterImport, 0)))
				{
					return;
				}
				WorldName currentWorld = GameUtils.GetCurrentWorld();
				if (!GameStates.IsNewGame)
				{
					return;
				}
				// The order is required: claiming precedes resets, resets precede sets, households
				// sit in sHouseholdDictionary before SetHouseholdAttributes, supernatural rows and
				// academic enrollment data are ready before SetSimDescriptionAttributes reads
				// them, and EnsureRelationshipsBetweenFamilyMembers runs after it so it only fills
				// pairs the import left without a relationship. If SetupXmlTables fails none of
				// these run, but housing and clearing below still do.
				if (SetupXmlTables())
				{
					PerformInitialSetupAndVerifyConsistency();
					ResetSimAndSimDescriptionAttributes();
					ResetWorldSpecificAttributes();
					SetHouseholdAttributes();
					GatherSupernaturalData();
					SetAcademicsData();
					SetSimDescriptionAttributes(currentWorld);
					EnsureRelationshipsBetweenFamilyMembers();
					ResetInteractionQueue();
				}
				Household.FindSuitableServiceAndTownieAccomodations();
				ClearAllDictionaries();
			}
			catch (Exception)
			{
				// Any exception from the import is swallowed after the same housing pass and
				// clearing as the normal path, so loading goes on with whatever state the import
				// reached.
				Household.FindSuitableServiceAndTownieAccomodations();
				ClearAllDictionaries();
			}
			finally
			{
				sbIsCharacterImportOnGameLoadInProgress = false;
			}
		}

		/// <summary>
		/// Gives every pair of Sims in each non-special household at least an Acquaintance
		/// relationship. Pairs are visited once with i &lt; j, so 4 Sims give 6 pairs; a pair that
		/// already has a relationship, such as one set from the spreadsheet, is left as it is.
		/// </summary>
		private static void EnsureRelationshipsBetweenFamilyMembers()
		{
			List<Household> householdList = Household.sHouseholdList;
			if (householdList == null)
			{
				return;
			}
			foreach (Household household in householdList)
			{
				if (household.IsSpecialHousehold)
				{
					continue;
				}
				List<Sim> allSims = household.AllActors;
				if (allSims == null)
				{
					continue;
				}
				int numOfSims = allSims.Count;
				for (int i = 0; i < numOfSims; ++i)
				{
					for (int j = i + 1; j < numOfSims; ++j)
					{
						Sim a = allSims[i];
						Sim b = allSims[j];
						Relationship rel = Relationship.Get(a, b, false);
						if (rel == null)
						{
							rel = Relationship.Get(a, b, true);
							rel.ForceChangeState(LongTermRelationshipTypes.Acquaintance);
						}
					}
				}
			}
		}

		/// <summary>
		/// In set mode, for each Households row matched in sHouseholdDictionary, sets the funds,
		/// replaces name and biography only when the row has non-empty text, and empties the shared
		/// family inventory. Rows whose household id was not matched are skipped.
		/// </summary>
		private static void SetHouseholdAttributes()
		{
			if (!SetGameplayInformationMode)
			{
				return;
			}
			XmlDbTable xmlDbTable;
			if (!sImportDataTable.TryGetValue((short)SpreadsheetTab.Households, out xmlDbTable))
			{
				return;
			}
			foreach (XmlDbRow row in xmlDbTable.Rows)
			{
				ulong householdId = row.GetUlong(kHouseholdId);
				Household household;
				if (sHouseholdDictionary.TryGetValue(householdId, out household))
				{
					int funds = row.GetInt(kHouseholdFunds);
					household.SetFamilyFunds(funds);
					String name = row.GetString(kHouseholdName);
					if (!String.IsNullOrEmpty(name))
					{
						household.Name = name;
					}
					String biography = row.GetString(kHouseholdBiography);
					if (!String.IsNullOrEmpty(biography))
					{
						household.BioText = biography;
					}
					SharedFamilyInventory fi = household.SharedFamilyInventory;
					if ((fi != null) && (fi.Inventory != null))
					{
						fi.Inventory.DestroyItems();
					}
				}
			}
		}

		/// <summary>
		/// Applies per-Sim attributes tab by tab in kSimSpecificTabs order, skipping absent tabs.
		/// </summary>
		private static void SetSimDescriptionAttributes(WorldName world)
		{
			for (int i = 0; i < kSimSpecificTabs.Length; i++)
			{
				XmlDbTable xmlDbTable;
				SpreadsheetTab tab = kSimSpecificTabs[i];
				if (sImportDataTable.TryGetValue((short)tab, out xmlDbTable))
				{
					SetSimDescriptionAttributesForTable(xmlDbTable, world);
				}
			}
		}

		/// <summary>
		/// For each row whose spreadsheet id was claimed, applies attributes in a fixed order; the
		/// career wardrobe is cleared before SetSimCareer can give a new job. The relationship pass
		/// reads the whole claimed-Sim dictionary, so it reaches Sims from every tab, not only this
		/// one. Rows with unclaimed ids are skipped.
		/// </summary>
		private static void SetSimDescriptionAttributesForTable(XmlDbTable table, WorldName world)
		{
			if (table == null)
			{
				return;
			}
			foreach (XmlDbRow row in table.Rows)
			{
				String spreadsheetId = row.GetString(kSimSpreadsheetUniqueId);

				SimDescriptionAttributes simDescAttr;
				if (sSimDictionaryKeyedOnSpreadsheetId.TryGetValue(spreadsheetId, out simDescAttr))
				{
					SimDescription simDescription = simDescAttr.SimDescription;

					// Every single Sim gets a new work wardrobe, immediately.
					simDescription.ClearOutfits(OutfitCategories.Career, true);

					// Set names (First, last, Bio) and Relationship and Genealogy information.
					SetSimNameAndBiography(row, spreadsheetId, simDescription);
					SetSimRelationshipAndGenealogy(spreadsheetId, simDescription);

					SetSimTraits(row, spreadsheetId, simDescription, world);
					SetSimSkills(row, spreadsheetId, simDescription);
					SetSimCareer(row, spreadsheetId, simDescription);
					SetSimCelebrityStatus(row, spreadsheetId, simDescription);

					XmlDbRow supernaturalRow = null;
					if (sSupernaturalDataDictionary != null)
					{
						sSupernaturalDataDictionary.TryGetValue(spreadsheetId, out supernaturalRow);
					}
					// A SupernaturalData row takes precedence over the row's own OccultType
					// column; only Sims without one go through SetSimOccult.
					if (supernaturalRow != null)
					{
						SetSimSupernaturalData(simDescription, supernaturalRow);
					}
					else
					{
						SetSimOccult(row, spreadsheetId, simDescription);
					}

					// Runs after traits, career and occult data have been applied to the Sim.
					MetaAutonomyManager.UpdatePreferredVenuesForSim(simDescription.CreatedSim);

					SetMiscellaneousSimDescriptionAttributes(row, simDescription);

					Sim createdSim = simDescription.CreatedSim;
					if (createdSim != null)
					{
						// The diploma kept by ResetSimAttributes is renamed to the Sim's full name
						// as just set from the row.
						Diploma diploma = createdSim.Inventory.Find<Diploma>();
						if (diploma != null)
						{
							diploma.UpdateName(createdSim.FullName);
						}
					}

					// Do this as the last thing, after all of the Sim's attributes are set.
					SetInitialObjectsInInventory(simDescription);
				}
			}
		}

		/// <summary>
		/// Applies simX's relationship rows against every other claimed Sim and stores how many
		/// results were Friend, GoodFriend or BestFriend as simX's FriendSims. Because every
		/// claimed Sim is processed in turn, a pair is visited from both sides, each side reading
		/// its own cells. Example: Friend with A, BestFriend with B and a romantic state with C
		/// gives FriendSims = 2.
		/// </summary>
		private static void SetSimRelationshipAndGenealogy(String simXSpreadsheetId, SimDescription simX)
		{
			if (simXSpreadsheetId == null || simX == null)
			{
				return;
			}
			if (SetGameplayInformationMode)
			{
				SimDescriptionAttributes simXAttr;
				if (!sSimDictionaryKeyedOnSpreadsheetId.TryGetValue(simXSpreadsheetId, out simXAttr))
				{
					return;
				}

				// Iterate through all Sim descriptions again.
				int friends = 0;
				foreach (String simYSpreadsheetId in sSimDictionaryKeyedOnSpreadsheetId.Keys)
				{
					SimDescription simY = sSimDictionaryKeyedOnSpreadsheetId[simYSpreadsheetId].SimDescription;
					if (simX != simY) // don't try to create a relationship for themselves
					{
						SetRelationshipAndGenealogyForTwoSims(simX, simY, simYSpreadsheetId, simXAttr.RelationshipAndGenealogy, ref friends);
					}
				}
				simX.CharismaStats.FriendSims = friends;
			}
		}

		/// <summary>
		/// rows[0] holds relationship states and rows[1] genealogy words, both read from the column
		/// named by simY's spreadsheet id; a Sim with no stored pair returns here. Default and
		/// Stranger create no relationship; any other state is forced, and a romantic state while
		/// on vacation also updates romance visibility. Genealogy is applied independently of the
		/// state, so a family link is written even between strangers.
		/// </summary>
		private static void SetRelationshipAndGenealogyForTwoSims(SimDescription simX, SimDescription simY, String simYSpreadsheetId, XmlDbRow[] rows, ref int friends)
		{
			if (!SetGameplayInformationMode || simX == null || simY == null || rows == null)
			{
				return;
			}
			LongTermRelationshipTypes ltrenum = Relationship.GetLtrEnumValue(rows[0].GetString(simYSpreadsheetId));
			String genealogyStr = rows[1].GetString(simYSpreadsheetId);
			if ((ltrenum != LongTermRelationshipTypes.Default) && (ltrenum != LongTermRelationshipTypes.Stranger))
			{
				Relationship rel = Relationship.Get(simX, simY, true);
				rel.ForceChangeState(ltrenum);
				LTRData ltrData = LTRData.Get(ltrenum);
				if ((ltrData != null) && (ltrData.IsRomantic) && (GameUtils.IsOnVacation()))
				{
					rel.UpdateRomanceVisibilityForBrandNewRomance();
				}
				switch (ltrenum)
				{
					case LongTermRelationshipTypes.Friend:
					case LongTermRelationshipTypes.GoodFriend:
					case LongTermRelationshipTypes.BestFriend:
						friends++;
						break;
				}
			}

			// Perform Genealogy as a separate pass. This may seem superfluous, but Genealogy is the only 
			// Sim description specific attribute whose non-existence may create problems.
			// It is the only attribute that can't be reasonably default-initialized.
			if (!String.IsNullOrEmpty(genealogyStr))
			{
				// Unrecognized words match no case and change nothing.
				genealogyStr = genealogyStr.ToLower();
				switch (genealogyStr)
				{
					case kRelationshipChildOf:
						// Done. We need to assign children independently because we don't necessarily know
						// anything about the birth parent at the first pass.
						break;

					case kRelationshipParentOf:
						// A human and pet pair gets an interaction bit on their relationship
						// instead of a genealogy link; same-kind pairs become parent and child.
						if ((simX.IsPet && simY.IsHuman)
							|| (simX.IsHuman && simY.IsPet))
						{
							Relationship rel = Relationship.Get(simX, simY, true);
							rel.LTR.AddInteractionBit(LongTermRelationship.InteractionBits.HumanParentPetRel);
						}
						else
						{
							simX.Genealogy.AddChild(simY.Genealogy);
						}
						break;

					case kRelationshipSpouseOf:
						simX.Genealogy.Marry(simY.Genealogy);
						break;

					case kRelationshipSiblingOf:
						// Sims of different species get the litter-mates bit instead of sibling
						// genealogy.
						if (simX.Species != simY.Species)
						{
							Relationship rel = Relationship.Get(simX, simY, true);
							rel.LTR.AddInteractionBit(LongTermRelationship.InteractionBits.AreLitterMates);
						}
						else
						{
							simX.Genealogy.AddSibling(simY.Genealogy);
						}
						break;

					case kRelationshipBoyfriendOf:
					case kRelationshipGirlfriendOf:
						simX.Genealogy.Dating(simY.Genealogy);
						break;

					case kRelationshipFianceeOf:
						simX.Genealogy.Engage(simY.Genealogy);
						break;
				}
			}
		}

		/// <summary>
		/// Returns at once when the Sim already has supernatural data or the OccultType cell
		/// doesn't parse, so a Sim is set up from at most one row. Otherwise adds supernatural data
		/// of that type, fills type-specific fields, and registers the occult type with the occult
		/// manager, except for Ghost and types with no case here.
		/// </summary>
		private static void SetSimSupernaturalData(SimDescription simDescription, XmlDbRow row)
		{
			if (simDescription.SupernaturalData != null)
			{
				return;
			}

			OccultTypes occultType = OccultTypes.None;
			ProductVersion prodVer = ProductVersion.BaseGame;
			bool addOccultType = true;

			if (!row.TryGetEnum(kOccultType, out occultType, OccultTypes.None))
			{
				return;
			}
			simDescription.AddSupernaturalData(occultType);

			switch (occultType)
			{
				case OccultTypes.Ghost:
					{
						// Ghosts are made playable through the urnstone with the death style from
						// the row (None if unparsed) instead of registering an occult type.
						addOccultType = false;

						SimDescription.DeathType deathType = SimDescription.DeathType.None;
						row.TryGetEnum(kGhostDeathType, out deathType, SimDescription.DeathType.None);
						simDescription.SetDeathStyle(deathType, true);

						Urnstone.SimToPlayableGhost(simDescription.CreatedSim, true);
						break;
					}

				case OccultTypes.Fairy:
					{
						CASFairyData fairyData = simDescription.SupernaturalData as CASFairyData;
						if (fairyData == null)
						{
							break;
						}
						// Wing colour channels are read as floats, unlike the integer mermaid
						// channels.
						Vector3 wingColor = new Vector3(
							row.GetFloat(kFairyWingColor_R),
							row.GetFloat(kFairyWingColor_G),
							row.GetFloat(kFairyWingColor_B));
						WingTypes wingType = WingTypes.Default;
						row.TryGetEnum(kFairyWingType, out wingType, WingTypes.Default);
						fairyData.WingColor = wingColor;
						fairyData.WingType = wingType;
						break;
					}

				case OccultTypes.Werewolf:
					{
						// The product-version cell only gates this branch; the key is always built
						// with ProductVersion.EP7, and an outfit that isn't valid is not added.
						if (!row.TryGetEnum(kTransformedOutfitProductVersion, out prodVer, ProductVersion.BaseGame))
						{
							break;
						}
						String outfitName = row.GetString(kTransformedOutfitName); // The outfit name if empty will use default outfit
						ResourceKey outfitKey = ResourceKey.CreateOutfitKeyFromProductVersion(outfitName, ProductVersion.EP7);
						SimOutfit outfit = new SimOutfit(outfitKey);
						if (!outfit.IsValid)
						{
							break;
						}
						simDescription.AddOutfit(outfit, OutfitCategories.Supernatural);

						break;
					}

				case OccultTypes.Mermaid:
					{
						CASMermaidData mermaidData = simDescription.SupernaturalData as CASMermaidData;
						if (mermaidData == null)
						{
							break;
						}
						// Fresh arrays replace any existing colours: four scale colours and three
						// bra-top colours, each from three integer channel columns.
						mermaidData.ScalesColors = new Color[kNumberOfMermaidScalesColors];
						mermaidData.ScalesColors[0] = new Color(
							row.GetInt(kMermaidScalesColor1_R),
							row.GetInt(kMermaidScalesColor1_G),
							row.GetInt(kMermaidScalesColor1_B));
						mermaidData.ScalesColors[1] = new Color(
							row.GetInt(kMermaidScalesColor2_R),
							row.GetInt(kMermaidScalesColor2_G),
							row.GetInt(kMermaidScalesColor2_B));
						mermaidData.ScalesColors[2] = new Color(
							row.GetInt(kMermaidScalesColor3_R),
							row.GetInt(kMermaidScalesColor3_G),
							row.GetInt(kMermaidScalesColor3_B));
						mermaidData.ScalesColors[3] = new Color(
							row.GetInt(kMermaidScalesColor4_R),
							row.GetInt(kMermaidScalesColor4_G),
							row.GetInt(kMermaidScalesColor4_B));
						mermaidData.BraTopColors = new Color[kNumberOfMermaidBraTopColors];
						mermaidData.BraTopColors[0] = new Color(
							row.GetInt(kMermaidBraTopColor1_R),
							row.GetInt(kMermaidBraTopColor1_G),
							row.GetInt(kMermaidBraTopColor1_B));
						mermaidData.BraTopColors[1] = new Color(
							row.GetInt(kMermaidBraTopColor2_R),
							row.GetInt(kMermaidBraTopColor2_G),
							row.GetInt(kMermaidBraTopColor2_B));
						mermaidData.BraTopColors[2] = new Color(
							row.GetInt(kMermaidBraTopColor3_R),
							row.GetInt(kMermaidBraTopColor3_G),
							row.GetInt(kMermaidBraTopColor3_B));
						break;
					}

				case OccultTypes.Robot:
					{
						CASRobotData robotData = simDescription.SupernaturalData as CASRobotData;
						if (robotData == null)
						{
							break;
						}
						robotData.CustomOutfitName = row.GetString(kRobotOutfitName);

						// Visible traits are collected first so TraitManager.List isn't modified
						// while being enumerated; hidden traits are kept.
						List<TraitNames> allTraits = new List<TraitNames>();
						foreach (Trait trait in simDescription.TraitManager.List)
						{
							if (!trait.IsHidden)
							{
								allTraits.Add(trait.Guid);
							}
						}
						foreach (TraitNames traitNames in allTraits)
						{
							simDescription.TraitManager.RemoveElement(traitNames);
						}

						// A new manager is initialised; an existing one has its chips cleaned up,
						// so either way the chips come only from this row.
						TraitChipManager tcMgr = simDescription.TraitChipManager;
						if (tcMgr == null)
						{
							simDescription.TraitChipManager = new TraitChipManager(simDescription);
							tcMgr = simDescription.TraitChipManager;
							tcMgr.InitializeTraitChips();
						}
						else
						{
							tcMgr.CleanupTraitChips();
						}
						int numSlots = row.GetInt(kRobotNumTraitChipSlots);
						tcMgr.UpgradeNumTraitChips(numSlots);

						// The loop uses the manager's slot count after the upgrade, capped at
						// kRobotChipSlotColumns. Slot i reads column TraitChip(i+1): with 9 slots
						// reported, only TraitChip1 to TraitChip7 are read, into slots 0 to 6.
						// Empty, unparsed or Undefined names leave the slot empty.
						numSlots = tcMgr.NumTraitSlots;
						if (numSlots > kRobotChipSlotColumns)
						{
							numSlots = kRobotChipSlotColumns;
						}
						for (int i = 0; i < numSlots; ++i)
						{
							int slotNumber = i + 1;
							String traitChipColName = kRobotTraitChip + slotNumber.ToString();
							String chipName = row.GetString(traitChipColName);
							if (!String.IsNullOrEmpty(chipName))
							{
								TraitChipName traitChipName;
								if (ParserFunctions.TryParseEnum(chipName, out traitChipName, TraitChipName.Undefined, true))
								{
									if (traitChipName != TraitChipName.Undefined)
									{
										TraitChip traitChip = TraitChipManager.CreateTraitChip(traitChipName);
										if (traitChip != null)
										{
											tcMgr.AddTraitChip(traitChip, i);
										}
									}
								}
							}
						}
						break;
					}

				case OccultTypes.Witch:
				case OccultTypes.Vampire:
					{
						break;
					}

				default:
					{
						addOccultType = false;
						break;
					}
			}

			if (addOccultType)
			{
				// Assume we're newly-assigning this.
				simDescription.OccultManager.AddOccultType(occultType, false, false, true);
			}
		}

		/// <summary>
		/// Rebuilds the claimed-Sim and supernatural dictionaries, then for each Robot row with a
		/// claimed Sim and a valid outfit key, clears all outfits and adds the robot outfit. Robot
		/// supernatural data exists only around AddRobotOutfit and is removed again. Needs
		/// sImportDataTable loaded, and it disposes unclaimed world descriptions just as the full
		/// import does.
		/// </summary>
		public static void ApplyPlumbotOutfits()
		{
			GatherSimDescriptionsAndDisposeCruft();
			GatherSupernaturalData();
			if (sSupernaturalDataDictionary == null)
			{
				return;
			}

			foreach (String simSpreadsheetId in sSupernaturalDataDictionary.Keys)
			{
				XmlDbRow row = sSupernaturalDataDictionary[simSpreadsheetId];
				OccultTypes occultType = OccultTypes.None;
				if (!row.TryGetEnum(kOccultType, out occultType, OccultTypes.None))
				{
					continue;
				}
				if (occultType != OccultTypes.Robot)
				{
					continue;
				}
				SimDescriptionAttributes simDescAttr;
				if (!sSimDictionaryKeyedOnSpreadsheetId.TryGetValue(simSpreadsheetId, out simDescAttr))
				{
					continue;
				}
				String outfitName = row.GetString(kRobotOutfitName);
				ResourceKey outfitKey = OccultRobot.GetRobotOutfitKey(outfitName);
				SimOutfit outfit = new SimOutfit(outfitKey);
				if (!outfit.IsValid)
				{
					continue;
				}
				SimDescription simDescription = simDescAttr.SimDescription;
				simDescription.ClearOutfits(true);
				simDescription.AddSupernaturalData(OccultTypes.Robot);
				OccultRobot.AddRobotOutfit(simDescription, outfitKey);
				simDescription.RemoveSupernaturalData();
			}
		}

		/// <summary>
		/// Reset mode clears trait data and all traits, then refreshes motive tunings. Set mode
		/// adds each listed trait: traits with no CAS group go in hidden, visible traits go in
		/// normally, and names that don't parse or aren't in the trait dictionary are skipped.
		/// After the world's culture-specific trait and OnTraitAddition, each trait commodity the
		/// Sim has no motive for gets one created.
		/// </summary>
		private static void SetSimTraits(XmlDbRow row, string spreadsheetId, SimDescription simDescription, WorldName world)
		{
			if (row == null || spreadsheetId == null || simDescription == null)
			{
				return;
			}
			Sim actor = simDescription.CreatedSim;
			TraitManager traitManager = simDescription.TraitManager;

			if (ResetInformationMode)
			{
				if (actor != null)
				{
					traitManager.ClearTraitData(actor);
				}
				traitManager.RemoveAllElements();
				if (actor != null)
				{
					actor.UpdateMotiveTunings();
				}
			}

			if (SetGameplayInformationMode)
			{
				TraitNames localeSpecificTrait = Genetics.GetCultureSpecificTrait(world);
				List<String> traitStringList = row.GetStringList(kSimTraits, kCommaSeparator);
				foreach (String traitString in traitStringList)
				{
					TraitNames traitName;
					if (ParserFunctions.TryParseEnum(traitString, out traitName, TraitNames.Unknown))
					{
						Trait trait = TraitManager.GetTraitFromDictionary(traitName);
						if ((trait != null) && (trait.CasGroup == Sims3.UI.CAS.TraitGroup.None))
						{
							traitManager.AddHiddenElement(traitName);
						}
						else if ((trait != null) && (trait.IsVisible))
						{
							traitManager.AddElement(traitName);
						}
					}
				}
				SetLocaleSpecificTraits(simDescription, localeSpecificTrait);
				traitManager.OnTraitAddition();
				if ((actor != null) && (actor.Autonomy != null))
				{
					Motives motives = actor.Autonomy.Motives;
					InteractionScorer scorer = actor.Autonomy.InteractionScorer;
					foreach (Trait trait2 in traitManager.List)
					{
						CommodityKind commodityKind = trait2.Commodity;
						// A commodity of 0 means the trait has none.
						if ((commodityKind != 0) && !motives.HasMotive(commodityKind))
						{
							motives.CreateMotive(actor, scorer, commodityKind);
						}
					}
				}
			}
		}

		/// <summary>
		/// Unknown means the world has no culture-specific trait, and nothing is added.
		/// </summary>
		private static void SetLocaleSpecificTraits(SimDescription simDescription, TraitNames localeSpecificTrait)
		{
			if ((simDescription != null))
			{
				if (SetGameplayInformationMode)
				{
					if (localeSpecificTrait != TraitNames.Unknown)
					{
						simDescription.TraitManager.AddHiddenElement(localeSpecificTrait);
					}
				}
			}
		}

		/// <summary>
		/// The cell holds space-separated name,level pairs; for example "Cooking,5 Logic,3" adds
		/// Cooking and Logic and forces levels 5 and 3. Tokens that don't split into exactly two
		/// parts, like "Cooking" or an empty token from a double space, are skipped, and a level
		/// that doesn't parse becomes 0.
		/// </summary>
		private static void SetSimSkills(XmlDbRow row, string spreadsheetId, SimDescription simDescription)
		{
			if (row == null || spreadsheetId == null || simDescription == null)
			{
				return;
			}
			if (ResetInformationMode)
			{
				simDescription.SkillManager.RemoveAllElements();
			}
			if (SetGameplayInformationMode)
			{
				String skillStr = row.GetString(kSimSkills);
				if (String.IsNullOrEmpty(skillStr))
				{
					return;
				}
				//Format: Skill1,Level1[space]Skill2,Level2
				String[] splitBySpace = skillStr.Split(kWhitespaceSeparator);
				foreach (String skillToLevelString in splitBySpace)
				{
					String[] splitBySeparator = skillToLevelString.Split(kCommaSeparator);
					if (splitBySeparator.Length == 2)
					{
						SkillNames skillName;
						if (ParserFunctions.TryParseEnum(splitBySeparator[0], out skillName, SkillNames.None))
						{
							int skillLevel;
							Int32.TryParse(splitBySeparator[1], out skillLevel);
							Skill skill = simDescription.SkillManager.AddElement(skillName);
							if (skill != null)
							{
								skill.ForceSkillLevelUp(skillLevel);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Reset mode leaves the current occupation and clears the quit-career history. In set mode
		/// a parsable PreferredRole other than None registers the Sim for that role and ends the
		/// method, so no career is applied.
		/// </summary>
		private static void SetSimCareer(XmlDbRow row, string spreadsheetId, SimDescription simDescription)
		{
			if (row == null || spreadsheetId == null || simDescription == null)
			{
				return;
			}
			if (ResetInformationMode)
			{
				if (simDescription.CareerManager.Occupation != null)
				{
					simDescription.CareerManager.Occupation.LeaveJob(false, Career.LeaveJobReason.kDebug);
				}
				simDescription.CareerManager.QuitCareers.Clear();
			}
			if (SetGameplayInformationMode)
			{
				if (row.Exists(kSimPreferredRole))
				{
					Role.RoleType preferredRole = Role.RoleType.None;
					String preferred_role = row.GetString(kSimPreferredRole);
					if (!String.IsNullOrEmpty(preferred_role) && ParserFunctions.TryParseEnum(preferred_role, out preferredRole, Role.RoleType.None) && preferredRole != Role.RoleType.None)
					{
						RoleManager.AddPreferredSim(preferredRole, simDescription.SimDescriptionId);
						return;
					}
				}

				String careerName = row.GetString(kSimCareerName);
				// A child counts as invalid for any career other than SchoolElementary and a teen
				// for any other than SchoolHigh, an empty name included.
				bool bIsSimTeen = simDescription.Teen;
				bool bIsSimChild = simDescription.Child;
				bool bIsInvalidChildCareer = bIsSimChild && (careerName != "SchoolElementary");
				bool bIsInvalidTeenCareer = bIsSimTeen && (careerName != "SchoolHigh");

				// Children and teens must always be enrolled in a school. If the spreadsheet
				// doesn't name their school, assign one first and then go on with any other
				// career the spreadsheet gives them.
				if (String.IsNullOrEmpty(careerName) || bIsInvalidTeenCareer || bIsInvalidChildCareer)
				{
					// Adults with no career name stop here. Children and teens get a random
					// location of their school only outside base-type worlds and only when their
					// household has a home lot. Example: a teen with CareerName Business is
					// assigned high school, then goes on to Business below, where a full-time
					// career ends the method.
					if (!bIsSimChild && !bIsSimTeen)
					{
						return;
					}
					if (GameUtils.GetCurrentWorldType() == WorldType.Base)
					{
						return;
					}
					Household espouseHousehold = simDescription.Household;
					if (espouseHousehold == null || espouseHousehold.LotHome == null)
					{
						return;
					}

					Career injectCareer;
					if (bIsSimChild)
					{
						injectCareer = CareerManager.GetStaticCareer(OccupationNames.SchoolElementary);
					}
					else
					{
						injectCareer = CareerManager.GetStaticCareer(OccupationNames.SchoolHigh);
					}

					CareerLocation injectLocation = null;
					if ((injectCareer.Locations == null) || (injectCareer.Locations.Count < 1))
					{
						return;
					}
					injectLocation = RandomUtil.GetRandomObjectFromList<CareerLocation>(injectCareer.Locations.ToArray());

					School school = injectCareer as School;
					if (school != null)
					{
						simDescription.AssignSchool(injectLocation, true);
					}
					else
					{
						return;
					}

					if (String.IsNullOrEmpty(careerName))
					{
						return; // don't want to keep going, we're done here
					}
				}

				OccupationNames careerNames;
				// A name that doesn't parse does nothing. An occupation that isn't a Career is a
				// metajob: performance careers are acquired and promoted careerLevel - 1 times,
				// the academic career goes through EnrollSimInAcademicCareer, and any other
				// metajob is ignored.
				if (ParserFunctions.TryParseEnum(careerName, out careerNames, OccupationNames.Undefined))
				{
					int careerLevel = row.GetInt(kSimCareerLevel);
					Occupation staticOccupation = CareerManager.GetStaticOccupation(careerNames);
					Career staticCareer = staticOccupation as Career; // null if we're dealing with a metajob
					if ((staticOccupation != null) && (staticCareer == null))
					{
						// Metajob. Usually occult jobs, iron chef, or Sim show judge.
						if (CareerManager.IsPerformanceCareer(careerNames))
						{
							AcquireOccupationParameters aOPM = new AcquireOccupationParameters(careerNames, false, true);
							aOPM.CharacterImportRequest = true;
							aOPM.GiftPromotionAwards = true;
							simDescription.AcquireOccupation(aOPM);
							for (int i = 1; i < careerLevel; ++i)
							{
								simDescription.Occupation.PromoteSim();
							}
						}
						else if (careerNames == OccupationNames.AcademicCareer)
						{
							EnrollSimInAcademicCareer(simDescription, careerLevel);
						}
					}
					else if (staticCareer != null && staticCareer.Locations.Count > 0)
					  {
						// It is a career.
						CareerLocation careerLocation = RandomUtil.GetRandomObjectFromList<CareerLocation>(staticCareer.Locations.ToArray());
						String careerBranch = row.GetString(kSimCareerBranch);
						// The level object is looked up by the row's branch name and level number,
						// and becomes the jump-start level for a regular career.
						CareerLevel injectCareerLevel = staticCareer.CareerLevels[careerBranch][careerLevel];
						School school = staticCareer as School;
						if (school != null)
						{
							simDescription.AssignSchool(careerLocation, true);
						}
						else
						{
							// Teens take only part-time careers; a full-time one ends the method
							// with no career attributes.
							if (bIsSimTeen && !staticCareer.IsPartTime)
							{
								return;
							}
							AcquireOccupationParameters aOP = new AcquireOccupationParameters(careerLocation, false, true);
							aOP.CharacterImportRequest = true;
							aOP.JumpStartJob = true;
							aOP.GiftPromotionAwards = true;
							aOP.JumpStartLevel = injectCareerLevel;
							simDescription.AcquireOccupation(aOP);
							}
						// Runs for schools and for newly acquired jobs; the flag tells
						// SetSimCareerAttributes whether to read the school slot or the career
						// slot.
						SetSimCareerAttributes(row, spreadsheetId, simDescription, staticCareer, school == null ? false : true);

					}
				}
			}
		}

		/// <summary>
		/// Sets performance to exactly the row value by resetting before adding, records the age
		/// when the job started if it parses, and retires the Sim when HasRetired is 1, the start
		/// age is not Elder and the career is not a school. Returns early when the chosen slot of
		/// the career manager is empty.
		/// </summary>
		private static void SetSimCareerAttributes(XmlDbRow row, string spreadsheetId, SimDescription simDescription, Career staticCareer, bool isSchool)
		{
			if (row == null || spreadsheetId == null || simDescription == null || staticCareer == null)
			{
				return;
			}
			if (!SetGameplayInformationMode)
			{
				return;
			}
			Career career = isSchool ? simDescription.CareerManager.School : simDescription.CareerManager.OccupationAsCareer;
			if (career == null)
			{
				return;
			}
			career.ResetPerformance();
			float currentCareerPerformance = row.GetFloat(kSimCareerPerformance);
			career.AddPerformance(currentCareerPerformance);

			CASAgeGenderFlags careerStartLifetimeAge = CASAgeGenderFlags.None;
			String ageWhenStartedJobStr = row.GetString(kSimCareerStartAge);
			if (ParserFunctions.TryParseEnum(ageWhenStartedJobStr, out careerStartLifetimeAge, CASAgeGenderFlags.None))
			{
				career.DebugSetAgeWhenJobFirstStarted(careerStartLifetimeAge);
			}
			bool retired = row.GetInt(kSimCareerRetired) == 1;
			if (retired && (careerStartLifetimeAge != CASAgeGenderFlags.Elder) && !isSchool)
			{
				career.Retire();
			}
		}

		/// <summary>
		/// Reset mode removes celebrity status. Set mode applies the level only when the column
		/// exists, the Sim can be a celebrity, ProductVersion.EP3 is installed, the level isn't 0,
		/// and the level is a key of CelebrityUtil.sCelebrityLevelData.
		/// </summary>
		private static void SetSimCelebrityStatus(XmlDbRow row, string spreadsheetId, SimDescription simDescription)
		{
			if (row == null || spreadsheetId == null || simDescription == null)
			{
				return;
			}
			CelebrityManager celebManager = simDescription.CelebrityManager;
			if (ResetInformationMode)
			{
				celebManager.RemoveCelebrityStatus();
			}
			if (SetGameplayInformationMode)
			{
				if (!row.Exists(kSimCelebrityLevel))
				{
					return;
				}
				if (!simDescription.CanBeCelebrity || !GameUtils.IsInstalled(ProductVersion.EP3))
				{
					return;
				}
				uint celebrityLevel = row.GetUInt(kSimCelebrityLevel);
				if (celebrityLevel == 0)
				{
					return;
				}
				if (CelebrityUtil.sCelebrityLevelData == null)
				{
					return;
				}
				if (!CelebrityUtil.sCelebrityLevelData.ContainsKey(celebrityLevel))
				{
					return;
				}
				celebManager.ForceSetLevel(celebrityLevel);
			}
		}

		/// <summary>
		/// Does nothing when the row has no OccultType column. Reset mode removes every occult type
		/// except None; set mode adds the parsed type when the cell is non-empty.
		/// </summary>
		private static void SetSimOccult(XmlDbRow row, string spreadsheetId, SimDescription simDescription)
		{
			if (row == null || spreadsheetId == null || simDescription == null)
			{
				return;
			}
			if (!row.Exists(kOccultType))
			{
				return;
			}
			OccultManager occultManager = simDescription.OccultManager;

			// ResetInformationMode
			//-----------------------
			if (ResetInformationMode)
			{
				foreach (OccultTypes occultType in Enum.GetValues(typeof(OccultTypes)))
				{
					if (occultType == OccultTypes.None)
					{
						continue;
					}
					occultManager.RemoveOccultType(occultType);
				}
			}

			// SetGameplayInformationMode
			//-----------------------------
			if (SetGameplayInformationMode)
			{
				if (!row.GetIsNonEmpty(kOccultType))
				{
					return;
				}
				OccultTypes occultType = OccultTypes.None;
				if (!row.TryGetEnum(kOccultType, out occultType, OccultTypes.None))
				{
					return;
				}
				// Assume we're newly-assigning this.
				occultManager.AddOccultType(occultType, true, false, false);
			}
		}

		/// <summary>
		/// Names and biography are replaced only by non-empty cells. For pets that are dead, stray,
		/// wild horses, adoptable, or horses in the buy-sell or stallion pools, an empty last name
		/// or biography blanks the existing value instead of keeping it.
		/// </summary>
		private static void SetSimNameAndBiography(XmlDbRow row, string spreadsheetId, SimDescription simDescription)
		{
			if (row == null || spreadsheetId == null || simDescription == null)
			{
				return;
			}
			String firstName = row.GetString(kSimFirstName);
			String lastName = row.GetString(kSimLastName);

			if (!String.IsNullOrEmpty(firstName))
			{
				simDescription.FirstName = firstName;
			}

			bool shouldBeOverwritten = simDescription.IsPet
				&& ((simDescription.DeathStyle != SimDescription.DeathType.None)
					|| simDescription.IsStray
					|| WildHorses.IsWildHorse(simDescription)
					|| PetAdoption.IsAdoptablePet(simDescription)
					|| PetAdoption.IsHorseInPetPool(simDescription, PetPoolType.BuySellHorse)
					|| PetAdoption.IsHorseInPetPool(simDescription, PetPoolType.Stallion));

			if (String.IsNullOrEmpty(lastName))
			{
				if (shouldBeOverwritten)
				{
					simDescription.LastName = String.Empty;
				}
			}
			else
			{
				simDescription.LastName = lastName;
			}

			String biography = row.GetString(kSimDescriptionDescription);
			if (String.IsNullOrEmpty(biography))
			{
				if (shouldBeOverwritten)
				{
					simDescription.Bio = String.Empty;
				}
			}
			else
			{
				simDescription.Bio = biography;
			}
		}

		/// <summary>
		/// Applies optional cells in set mode, each behind its own range or lookup check, so an
		/// empty or out-of-range value leaves that attribute as it was.
		/// </summary>
		private static void SetMiscellaneousSimDescriptionAttributes(XmlDbRow row, SimDescription simDescription)
		{
			if (row == null || simDescription == null)
			{
				return;
			}
			if (!SetGameplayInformationMode)
			{
				return;
			}

			// Lifetime Want.
			DreamNames lifetimeWish;
			row.TryGetEnum<DreamNames>(kSimLifetimeWish, out lifetimeWish, DreamNames.none);
			// Only a wish found in DreamsAndPromisesManager.sMajorWishes is accepted.
			if ((lifetimeWish != DreamNames.none) && (DreamsAndPromisesManager.sMajorWishes.ContainsKey((uint)lifetimeWish)))
			{
				simDescription.LifetimeWish = (uint)lifetimeWish;
			}

			// Defaults to -1 so an empty cell fails the 0 <= p < 100 check; 100 itself is rejected
			// too.
			float percentAgeStateComplete = row.GetFloat(kSimPercentageAgeStateComplete, -1f);
			if ((percentAgeStateComplete >= 0f) && (percentAgeStateComplete < 100f))
			{
				AgingManager.Singleton.DEBUG_SetSimAge(simDescription, percentAgeStateComplete);
			}

			// Fitness and weight have to be set together.
			float fitness = row.GetFloat(kSimFitness);
			float weight = row.GetFloat(kSimWeight);
			if ((fitness != (-100f)) && (weight != (-100f))) // -100 is used for not auto genned attributes not existing
			{
				// Fitness must lie in 0..1 and weight in -1..1, or neither is applied.
				if ((fitness >= 0f) && (fitness <= 1f))
				{
					if ((weight >= -1f) && (weight <= 1f))
					{
						simDescription.ForceSetBodyShape(weight, fitness);
					}
				}
			}

			String genderPreference = row.GetString(kSimGenderPreference);
			// Lowercased so M and F match too; n or any other value leaves the neutral preference
			// set during the reset.
			String lower = genderPreference.ToLower();
			if (lower != null)
			{
				switch (lower)
				{
					case kSimMaleGenderPreference:
						simDescription.InternalIncreaseGenderPreferenceMale();
						break;

					case kSimFemaleGenderPreference:
						simDescription.InternalIncreaseGenderPreferenceFemale();
						break;

					case kSimNeutralGenderPreference:
						break;
				}
			}

			// Zodiac Sign.
			Zodiac zodiac;
			if (row.Exists(kSimZodiacSign))
			{
				zodiac = simDescription.Zodiac;
				String zodiacStr = row.GetString(kSimZodiacSign);
				// The Sim's current sign is the default, so a cell that doesn't parse keeps it.
				if (ParserFunctions.TryParseEnum(zodiacStr, out zodiac, zodiac))
				{
					simDescription.Zodiac = zodiac;
				}
			}

			float percentagePregnant = row.GetFloat(kSimPercentagePregnant);
			// Pregnancy starts only for 0 < p <= 99, with a claimed partner and created Sims on
			// both sides. The starting hour is kHoursOfPregnancy times p / 100, truncated: 25
			// percent gives a quarter of the full term, rounded down.
			if ((percentagePregnant > 0) && (percentagePregnant <= 99f))
			{
				String spreadsheetId = row.GetString(kSimPregnancyPartner);
				if (!String.IsNullOrEmpty(spreadsheetId) && sSimDictionaryKeyedOnSpreadsheetId.ContainsKey(spreadsheetId))
				{
					SimDescription partnerSimDescription = sSimDictionaryKeyedOnSpreadsheetId[spreadsheetId].SimDescription;
					Sim sim = simDescription.CreatedSim;
					Sim partnerSim = partnerSimDescription.CreatedSim;
					if ((sim != null) && (partnerSim != null))
					{
						Pregnancy.Start(sim, partnerSim);
						int hoursOfPregnancy = (int)(Pregnancy.kHoursOfPregnancy * (percentagePregnant * 0.01f));
						simDescription.Pregnancy.SetHourOfPregnancy(hoursOfPregnancy);
						simDescription.Pregnancy.Continue(sim, false);
					}
				}
			}

			// Clears protection on the matching mini description when one exists.
			MiniSimDescription mini = MiniSimDescription.Find(simDescription.SimDescriptionId);
			if (mini != null)
			{
				mini.ClearAllProtection();
			}
		}

		/// <summary>
		/// Gives the created Sim its initial objects; a description without a created Sim gets
		/// nothing.
		/// </summary>
		private static void SetInitialObjectsInInventory(SimDescription simDescription)
		{
			if (!SetGameplayInformationMode)
			{
				return;
			}
			if (simDescription == null)
			{
				return;
			}
			Sim actor = simDescription.CreatedSim;
			if (actor != null)
			{
				actor.AddInitialObjects(true);
			}
		}

		#endregion

		#endregion
	}
}
