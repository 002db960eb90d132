using System;
using System.Collections.Generic;
using System.Text;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.CAS;

namespace Sims3.Gameplay.WorldBuilderUtil
{
    class CharacterImport
    {
	#region Utilities

	private static List<Household> GetNonGhostOnlyHouseholds()
	{
	    List<Household> nonGhostHouseholds;
	    GetNonGhostSimDescriptions(out nonGhostHouseholds);
	    return nonGhostHouseholds;
	}
				
	/// <summary>
	/// Gather all the normal SimDescriptions from the entire world
	/// </summary>
	private static List<SimDescription> GetNonGhostSimDescriptions()
	{
	    List<Household> nonGhostHouseholds;
	    return GetNonGhostSimDescriptions(out nonGhostHouseholds);
	}

	/// <summary>
	/// Gather all the normal SimDescriptions from the entire world
	/// and determine all the complete households as well (this include *any* Household that contains at
	/// least 1 normal Sim).
	/// </summary>
	private static List<SimDescription> GetNonGhostSimDescriptions(out List<Household> nonGhostHouseholds)
	{
	    List<SimDescription> simDescriptions = new List<SimDescription>();
	    nonGhostHouseholds = new List<Household>();

	    foreach (Household household in Household.sHouseholdList)
	    {
		int ghostCount = 0;
		foreach (SimDescription simDescription in household.CurrentMembers.SimDescriptionList)
		{
	                        
		    // Check if this Sim is dead and don't add it.
		    if (simDescription.CreatedSim != null && simDescription.CreatedSim.WorldBuilderDeath != null)
		    {
			ghostCount++;
		    }
		    else if (!simDescriptions.Contains(simDescription))
		    {
			simDescriptions.Add(simDescription);
		    }
		}

		// Determine if this Household is completely dead (no normal Sims).
		if (ghostCount != household.NumMembers)
		{
		    nonGhostHouseholds.Add(household);
		}
	    }

	    return simDescriptions;
	}

	/// <summary>
	/// Obtains the SimDescriptions from all the ghosts in the world.
	/// </summary>
	private static List<SimDescription> GetGhostSimDescriptions(ImportCallback nullSimDescription, ImportCallback duplicateSimDescription)
	{
	    // Gather the dead Sims in the world.
	    Sim[] ghosts = Queries.GetObjects<Sim>();

	    List<SimDescription> simDescriptions = new List<SimDescription>();
	    foreach (Sim cur in ghosts)
	    {
		if (cur == null)
		    continue;

		// Not a ghost, so we don't have anything to do with this 
		// one in this method.
		if (cur.WorldBuilderDeath == null)
		    continue;

		SimDescription ghost = cur.SimDescription;
		if (ghost == null)
		{
		    if (nullSimDescription != null)
		    {
			// The callbacks receive the grave's object ID and the cause of death when a ghost has
			// no description, or the ID and name when a ghost is seen twice.
			nullSimDescription(cur.WorldBuilderDeath.ClaimedGrave.mValue, cur.WorldBuilderDeath.CauseOfDeath.ToString());
		    }
		}
		else if (simDescriptions.Contains(ghost))
		{
		    if (duplicateSimDescription != null)
		    {
			duplicateSimDescription(ghost.SimDescriptionId, ghost.FullName);
		    }
		}
		else
		{
		    simDescriptions.Add(ghost);
		}
	    }

	    return simDescriptions;
	}
				
	/// <summary>
	/// Setup a number of dictionaries to help us lookup SimDescriptions and other game data
	/// objects.
	/// </summary>
	private static void SetupDictionaries(XmlDbTable simsTable, XmlDbTable deadSimsTable, XmlDbTable townieSimsTable, XmlDbTable serviceNPCTable,
		out Dictionary<ulong, Household> householdDictionary,
		out Dictionary<ulong, SimDescription> descriptionDictionary,
		out Dictionary<string, SimDescription> simDictionary)
	{
	    householdDictionary = new Dictionary<ulong, Household>();
	    descriptionDictionary = new Dictionary<ulong, SimDescription>();
	    simDictionary = new Dictionary<string, SimDescription>();

	    // Gather a complete list of all SimDescriptions in the world.
	    GatherSimDescriptionsInTheWorld(householdDictionary, descriptionDictionary);
				
	    // Now we have a full list of SimDescriptions in the world.

	    // Parse and process the dictionary data ...
	    PopulateSimDescriptionDictionary(simsTable, descriptionDictionary, simDictionary);
	    // The tables are processed in this order, so a spreadsheet ID repeated across tables maps
	    // to the entry from the earlier table.
	    PopulateSimDescriptionDictionary(deadSimsTable, descriptionDictionary, simDictionary);
	    PopulateSimDescriptionDictionary(townieSimsTable, descriptionDictionary, simDictionary);
	    PopulateSimDescriptionDictionary(serviceNPCTable, descriptionDictionary, simDictionary);
	}

	/// <summary>
	/// Gather all SimDescriptions that we currently have in the world.  This means normal sims
	/// and ghosts.
	/// </summary>
	private static void GatherSimDescriptionsInTheWorld(Dictionary<ulong, Household> householdDictionary, Dictionary<ulong, SimDescription> descriptionDictionary)
	{
	    // Gather the normal Sims (spawn via game's MasterController or by moving into a lot manually).
	    List<Household> nonGhostHouseholds;
	    List<SimDescription> simDescriptions = GetNonGhostSimDescriptions(out nonGhostHouseholds);
	    foreach (SimDescription cur in simDescriptions)
	    {
		descriptionDictionary[cur.SimDescriptionId] = cur;
	    }

	    foreach (Household household in nonGhostHouseholds)
	    {
		// Add throws on a repeated household ID. Household IDs in sHouseholdList are expected to
		// be distinct.
		householdDictionary.Add(household.HouseholdId, household);
	    }
				
	    // Gather the ghosts.
	    List<SimDescription> ghostSimDescriptions = GetGhostSimDescriptions(
		NullSimDescription,
		DuplicateDeadSimDescription);
	    foreach (SimDescription cur in ghostSimDescriptions)
	    {
		// A ghost already gathered as a normal Sim keeps its first entry.
		if (!descriptionDictionary.ContainsKey(cur.SimDescriptionId))
		{
		    descriptionDictionary[cur.SimDescriptionId] = cur;
		}
	    }
	}

	/// <summary>
	/// Gather the homeless Sims in the world.  Sims can be homeless because they were instantiated
	/// for some Hit or to deliver a service.  These Sims actually live in an unpowered area and
	/// would never show up while playing the game.  Thus exporting would be incomplete.  By gathering
	/// these and dumping all their info we can complete the picture.
	/// </summary>
	private static List<SimDescription> GatherHomelessSimDescriptionsInTheWorld()
	{
	    // This is a throw-away.
	    Dictionary<ulong, Household> householdDictionary = new Dictionary<ulong, Household>();

	    Dictionary<ulong, SimDescription> simDescriptionDictionary = new Dictionary<ulong, SimDescription>();
	    GatherSimDescriptionsInTheWorld(householdDictionary, simDescriptionDictionary);

	    List<SimDescription> homelessSimDescriptions = new List<SimDescription>();
	    foreach (SimDescription simDescription in simDescriptionDictionary.Values)
	    {
		if (simDescription.LotHome == null)
		{
		    homelessSimDescriptions.Add(simDescription);
		}
	    }

	    return homelessSimDescriptions;
	}

	private static void NullSimDescription(ulong urnstoneObjectId, String deathType)
	{
	}
	private static void DuplicateDeadSimDescription(ulong simDescriptionId, String simName)
	{
	}

	/// <summary>
	/// Populate a dictionary object with data pulled from a given XmlDbTable.  This method can be called
	/// to build a dictionary from any Sims-related XmlDbTable object (e.g. "Sims", "TownieSims", "DeadSims").
	/// </summary>
	private static void PopulateSimDescriptionDictionary(
	    XmlDbTable table,
	    Dictionary<ulong, SimDescription> simDescriptionDictionary,
	    Dictionary<string, SimDescription> simDictionary)
	{
	    SimDescription simDescription;

	    foreach (XmlDbRow row in table.Rows)
	    {
		ulong simDescriptionId = row.GetUlong("SimDescriptionId");
		// Rows whose SimDescriptionId is not in the world are ignored. The first row that maps a
		// spreadsheet ID wins, and later duplicates are ignored.
		if (simDescriptionDictionary.TryGetValue(simDescriptionId, out simDescription))
		{
		    string spreadSheetUniqueId = row.GetString("SpreadSheetUniqueID");
		    if (!simDictionary.ContainsKey(spreadSheetUniqueId))
		    {
			simDictionary.Add(spreadSheetUniqueId, simDescription);
		    }
		}
	    }
	}

	/// <summary>
	/// Parse the given XML file into a number of XmlDbTable objects.  Each XmlDbTable object
	/// contains all the data for that table (Sims, DeadSims, TownieSims, Households, ServiceNPCSims, Relationships).
	/// </summary>
	private static bool SetupTables(string fileName,
	    out XmlDbTable simTable,
	    out XmlDbTable deadSimTable,
	    out XmlDbTable townieSimTable,
	    out XmlDbTable serviceNPCTable,
	    out XmlDbTable relationshipTable,
	    out XmlDbTable householdTable)
	{
	    simTable = null;
	    deadSimTable = null;
	    townieSimTable = null;
	    householdTable = null;
	    serviceNPCTable = null;
	    relationshipTable = null;

	    // Parse the entire XML file into one complete object.
	    XmlDbData xmlData = XmlDbData.ReadData(fileName);
	    if (xmlData == null)
	    {
		return false;
	    }

	    // Key the sections of the file.
	    bool succeeded = true;
	    // Every table is read even after one fails, and the result is true only if all six
	    // sections exist.
	    succeeded &= ReadTable(xmlData, fileName, "Sims", out simTable);
	    succeeded &= ReadTable(xmlData, fileName, "DeadSims", out deadSimTable);
	    succeeded &= ReadTable(xmlData, fileName, "TownieSims", out townieSimTable);
	    succeeded &= ReadTable(xmlData, fileName, "Households", out householdTable);
	    succeeded &= ReadTable(xmlData, fileName, "ServiceNPCSims", out serviceNPCTable);
	    succeeded &= ReadTable(xmlData, fileName, "Relationships", out relationshipTable);

	    return succeeded;
	}

	/// <summary>
	/// Convenience method to parse an XmlDbTable and return an XmlDbTable containing all
	/// the data for the requested table found in a given XmlDbData.
	/// </summary>
	private static bool ReadTable(XmlDbData xmlData, string fileName, string tabName, out XmlDbTable table)
	{
	    xmlData.Tables.TryGetValue(tabName, out table);

	    // Make sure we have a valid table.
	    if (table == null)
	    {
		return false;
	    }

	    return true;
	}

	/// <summary>
	/// Destroy any Sims, their SimDescriptions, and disband any left over households that are no longer needed
	/// (at this time this method is unwieldy and does not handle a few of the cases that we have found when 
	/// we attempted to re-import a huge number of Sims).
	/// </summary>
	private static void PreImportCleanup(Dictionary<string, SimDescription> simDictionary)
	{
	    // Clear all the relationships.
	    Relationship.ClearRelationships();

	    // Find the sims in the world that do NOT have matching 
	    // SimDescriptions in the Sims XML file.
	    List<SimDescription> excessSimDescriptions = new List<SimDescription>();

	    // Gather normal Sims for later removal.
	    List<SimDescription> simDescriptions = GetNonGhostSimDescriptions();
	    foreach (SimDescription cur in simDescriptions)
	    {
		// ContainsValue is a linear scan, so this loop costs time proportional to world Sims times
		// spreadsheet rows.
		if (!simDictionary.ContainsValue(cur))
		{
		    excessSimDescriptions.Add(cur);
		}
	    }

	    // Gather ghosts for later deletion.
	    List<SimDescription> ghosts = GetGhostSimDescriptions(null, null);
	    foreach (SimDescription cur in ghosts)
	    {
		if (!simDictionary.ContainsValue(cur))
		{
		    excessSimDescriptions.Add(cur);
		}
	    }

	    // Remove the excess Sims.
	    foreach (SimDescription cur in excessSimDescriptions)
	    {
		cur.Dispose();
	    }
	}

	/// <summary>
	/// Reset the following game-specific states:
	///     DirectedGenderSame preference count.
	/// </summary>
	private static void ResetGameSpecificAttributes()
	{
	    SimDescription.ResetUserDirectedCountOfSameSexGenderPreference();
	}

	/// <summary>
	/// Clear out all lifetime happiness statistics for instantiated Sims in the world.
	/// </summary>
	private static List<Sim> ResetVisibleSimAttributes(XmlDbTable simTable, Dictionary<string, SimDescription> simDictionary)
	{
	    List<Sim> simsToResetAndReinstantiate = new List<Sim>();
	    SimDescription simDescription;
	    foreach (XmlDbRow cur in simTable.Rows)
	    {
		string spreadSheetUniqueId = cur.GetString("SpreadSheetUniqueID");
		if (simDictionary.TryGetValue(spreadSheetUniqueId, out simDescription))
		{
		    ResetSimDescriptionInformation(simDescription, cur, true); // Set to true if this is a visible sim.

		    // Cache the created Sims that we need to re-instantiate so the game can use the new appearances and
		    // complete body shapes.
		    if (simDescription != null && simDescription.CreatedSim != null)
		    {
			simsToResetAndReinstantiate.Add(simDescription.CreatedSim);
		    }
		}
	    }
	    return simsToResetAndReinstantiate;
	}

	private static void ResetSimDescriptionInformation(SimDescription s, XmlDbRow dr, bool visibleSim)
	{
	    if (s != null && dr != null)
	    {
		// Setup the name.
		string firstName = dr.GetString("FirstName");
		string lastName = dr.GetString("LastName");
		s.FirstName = firstName;
		s.LastName = lastName;

		// Clear their lifetime stats.
		s.ResetLifetimeHappinessStatistics();

		// Clear any pregnancy data.
		s.ClearPregnancyData();

		// Clear the charisma stats.
		s.CharismaStats.ResetTrackedStatistics();

		// Set neutral gender preference.
		s.SetNeutralGenderPreference();

		// Clear any special flags.
		s.ClearSpecialFlags();

		// Reset the age for all non-visible sims (ones we are about to reinstantiate
		// automatically set their age during their import because age ideally is part
		// of the appearance).
		if (!visibleSim)
		{
		    // The age is reset to 0 only for hidden Sims. Visible Sims get their age later from
		    // the PercentageAgeStateComplete cell.
		    AgingManager.Singleton.DEBUG_SetSimAge(s, 0f);
		}
	    }
	    else if (s == null)
	    {
	    }
	    else
	    {
		// This branch produces a string and discards it. It has no effect.
		s.SimDescriptionId.ToString();
	    }
	}	

	/// <summary>
	/// Setup the Sim based on data found in the given Xml file name.
	/// </summary>
	public static bool ImportFromXml(string fileName)
	{
	    // Get the data from the given Xml file.
	    XmlDbTable simTable, deadSimTable, townieSimTable, householdTable, serviceNPCTable, relationshipTable;
	    // The out parameters are passed in a different order than the local declaration lists
	    // them. The names here match SetupTables' signature.
	    if (!SetupTables(fileName, out simTable, out deadSimTable, out townieSimTable, out serviceNPCTable, out relationshipTable, out householdTable))
	    {
		return false;
	    }

	    // Setup all the dictionaries we need.
	    Dictionary<ulong, Household> householdDictionary;
	    Dictionary<ulong, SimDescription> descriptionDictionary;
	    Dictionary<string, SimDescription> simDictionary;
	    SetupDictionaries(simTable, deadSimTable, townieSimTable, serviceNPCTable, out householdDictionary, 
		out descriptionDictionary, out simDictionary);

	    // Get rid of any Sims we are not supposed to have.
	    PreImportCleanup(simDictionary);

	    // Reset any game specific attributes (mostly static variables that reset during a
	    // reload of the game).
	    ResetGameSpecificAttributes();

	    // Reset Sim info and gather instantiated Sims.
	    List<Sim> simsToResetAndReinstantiate = ResetVisibleSimAttributes(simTable, simDictionary);

	    // Setup the household information.
	    SetHouseholdAttributes(householdTable, householdDictionary);

	    // Setup the relationship information.
	    SetRelationships(relationshipTable, simDictionary);

	    // Setup the attributes of each Sim.
	    SetSimAttributes(simTable, householdDictionary, simDictionary);

	    // Setup the attributes of the non-visible Sims (dead Sims and townies).
	    SetNonVisibleSimAttributes(deadSimTable, townieSimTable, serviceNPCTable, simDictionary);

	    // Reset any instantiated visible Sims.
	    foreach (Sim sim in simsToResetAndReinstantiate)
	    {
		sim.InteractionQueue.CancelAllInteractions();
		sim.SetObjectToReset();
	    }

	    // Update the visual sims.
	    Simulator.Sleep(0);

	    // The completion notice is shown by a task about 5 seconds later instead of immediately.
	    OneShotFunctionTask notificationTask = new OneShotFunctionTask(NotificationTask, StopWatch.TickStyles.Seconds, 5f);
	    Simulator.AddObject(notificationTask);
	    return true;
	}

	private static void NotificationTask()
	{
	    StyledNotification.Format notification = new StyledNotification.Format("Character Import is done! Happiness!",
		StyledNotification.NotificationStyle.kGameMessagePositive);
	    StyledNotification.Show(notification);
	}

	/// <summary>
	/// Setups the SimDescription information for all the Sims in the XmlDbTable.  This includes 
	/// the household, traits, skills, job, relationships.
	/// </summary>
	private static void SetSimAttributes(XmlDbTable simTable, Dictionary<ulong, Household> householdDictionary,
	    Dictionary<string, SimDescription> simDictionary)
	{
	    SimDescription simDescription;
	    foreach (XmlDbRow row in simTable.Rows)
	    {
		string spreadSheetUniqueId = row.GetString("SpreadSheetUniqueID");
		if (simDictionary.TryGetValue(spreadSheetUniqueId, out simDescription))
		{
		    // Prepare the Sim for destruction so that they don't return any of their current psychic energy.
		    Sim createdSim = simDescription.CreatedSim;
		    if (createdSim != null)
		    {
			createdSim.BuffManager.ClearElements();
			createdSim.Inventory.DestroyItems();
		    }

		    // Verify that the Sim belongs to the intended household (will change the 
		    // SimDescription's household if it isn't already).
		    VerifySimHousehold(householdDictionary, row, simDescription);

		    // Setup the traits and skills
		    InitialSetMiscellaneousSimDescriptionAttributes(row, simDescription);
		    SetSimTraits(row, spreadSheetUniqueId, simDescription);
		    SetSimSkills(row, spreadSheetUniqueId, simDescription);
		    SetSimCareer(row, spreadSheetUniqueId, simDescription);
		    FinalSetMiscellaneousSimDescriptionAttributes(row, simDescription, simDictionary);

		    // Instantiate the single visible traveler for the lot.
		    if (createdSim != null)
		    {
			// Runs after the career is set up, so the initial objects match the imported state.
			createdSim.AddInitialObjects(true);
		    }
		}
	    }
	}

	/// <summary>
	/// Before we setup this Sim's data, make sure they are in the correct Household.
	/// </summary>
	private static void VerifySimHousehold(Dictionary<ulong, Household> householdDictionary, XmlDbRow dr, SimDescription s)
	{
	    Household household;

	    ulong houseHoldId = dr.GetUlong("HouseHoldId");
	    if (householdDictionary.TryGetValue(houseHoldId, out household))
	    {
		if (s.Household != household)
		{
		    // The Sim is moved only when the row names a household known in the world. An unknown
		    // ID leaves the Sim where it was.
		    s.Household.DebugRemove(s);
		    household.Add(s);
		}
	    }
	}

	private static void SetHouseholdAttributes(XmlDbTable householdTable, Dictionary<ulong, Household> householdDictionary)
	{
	    Household household;
	    foreach (XmlDbRow row in householdTable.Rows)
	    {
		ulong householdId = row.GetUlong("HouseholdId");
		if (householdDictionary.TryGetValue(householdId, out household))
		{
		    int funds = row.GetInt("Funds");
		    household.FamilyFunds = funds;

		    string householdName = row.GetString("HouseholdName");
		    household.Name = householdName;

		    string householdBio = row.GetString("HouseholdBio");
		    household.BioText = householdBio;
		}
	    }
	}

	/// <summary>
	/// Setup the SimDescription data that is NOT the trait, skills, job, or relationships.
	/// </summary>
	private static void InitialSetMiscellaneousSimDescriptionAttributes(XmlDbRow dr, SimDescription s)
	{
	    string firstName = s.FirstName;
	    string lastName = s.LastName;

	    // Ages 
	    float percentageAgeStateComplete = dr.GetFloat("PercentageAgeStateComplete", -1);
	    bool validAge = percentageAgeStateComplete >= 0 && percentageAgeStateComplete <= 99;
	    AgingManager.Singleton.DEBUG_SetSimAge(s, validAge ? percentageAgeStateComplete : 0);

	    // Body Shape
	    float fitness = dr.GetFloat("Fitness", -100);
	    float weight = dr.GetFloat("Weight", -100);

	    // The body shape changes only when both cells are present. If both are present but either
	    // is out of range, the shape is reset to weight 0 and fitness 0.25 instead of being kept.
	    if (fitness != -100 && weight != -100)
	    {
		if (fitness >= 0 && fitness <= 1 && weight >= -1 && weight <= 1)
		{
		    s.ForceSetBodyShape(weight, fitness);
		}
		else
		{
		    // Set defaults for a newly spawned...
		    s.ForceSetBodyShape(0, .25f);
		}
	    }// else nothing.  use whatever was generated at creation

	    // Gender Preference
	    string gender = dr.GetString("GenderPreference");

	    // A missing cell will throw here if GetString returns null. Any value other than "m" or
	    // "f" keeps the neutral preference set earlier in ResetSimDescriptionInformation.
	    string gp = gender.ToLower();
	    switch (gp)
	    {
		case ("n"):
		    break;
		case ("m"):
		    s.InternalIncreaseGenderPreferenceMale();
		    break;
		case ("f"):
		    s.InternalIncreaseGenderPreferenceFemale();
		    break;
	    }

	    // Description
	    string description = dr.GetString("Description");

	    // An empty description keeps the existing bio rather than clearing it.
	    if (String.IsNullOrEmpty(description))
		return;

	    s.Bio = description;
	}

	/// <summary>
	/// Some parts of the process of re-importing Sims relies on the existence of the SimDescription
	/// in our current world.  Thus the major brunt of Sim description creation must wait till after
	/// we've determined which Sims exist in the world and which ones are recently created by this import.
	/// </summary>
	private static void FinalSetMiscellaneousSimDescriptionAttributes(XmlDbRow dr, SimDescription s, Dictionary<string, SimDescription> spreadsheetSimIdDictionary)
	{
	    string firstName = s.FirstName;
	    string lastName = s.LastName;		

	    // Pregnancy
	    float percentagePregnant = dr.GetFloat("PercentagePregnant");
	    // A row without a readable value gets the reader's default. A pregnancy starts only when
	    // the value is within 0 to 99 and both Sims are instantiated.
	    if (percentagePregnant >= 0 && percentagePregnant <= 99)
	    {
		string spreadsheetSimId = dr.GetString("PregnancyPartner");
		bool validPartner = !String.IsNullOrEmpty(spreadsheetSimId) && spreadsheetSimIdDictionary.ContainsKey(spreadsheetSimId);
		if (validPartner)
		{
		    SimDescription partner = spreadsheetSimIdDictionary[spreadsheetSimId];

		    Sim sim = s.CreatedSim;
		    Sim simPartner = partner.CreatedSim;

		    // Pregnancy.Start needs live Sim objects, so a partner that exists only as a
		    // description gets no pregnancy.
		    if (sim != null && simPartner != null)
		    {
			Pregnancy.Start(sim, simPartner);
			// The percentage is scaled to hours and truncated. For example, 50 percent of a
			// 72-hour pregnancy gives hour 36, and 99 percent gives 71.
			int hour = (int)(Pregnancy.kHoursOfPregnancy * (percentagePregnant * .01f));
			s.Pregnancy.SetHourOfPregnancy(hour);

			// This is a special method to set the pregnancy back to continuing even in the case of our
			// ahead of time spawned in pregnancies not showing the bump and reacting to preg hours.
			s.Pregnancy.Continue(sim, false);
		    }
		}
	    }
	}

	/// <summary>
	/// Setup the traits for this Sim.
	/// </summary>
	private static void SetSimTraits(XmlDbRow dr, string uniqueID, SimDescription s)
	{
	    // First clear whatever traits this Sim may have at the moment.
	    s.TraitManager.ClearElements();

	    List<string> traitStrings = dr.GetStringList("Traits", ',');

	    TraitNames traitEnum; // Reusable
	    Trait traitObject;

	    foreach (string cur in traitStrings)
	    {
		if (ParserFunctions.TryParseEnum(cur, out traitEnum, TraitNames.Unknown))
		{
		    // The lookup result is used without a null check, so every trait name that parses must
		    // be present in the trait dictionary.
		    traitObject = TraitManager.GetTraitFromDictionary(traitEnum);

		    // Determine if this trait is HIDDEN / not in the CasGroup (List of traits on means the Sim has selected them in CAS).
		    if (traitObject.CasGroup == TraitGroup.kNone)
		    {
			s.TraitManager.AddHiddenElement(traitEnum);
		    }
		    else if (traitObject.IsVisible)
		    {
			s.TraitManager.AddElement(traitEnum);
		    }
		}
	    }
	}

	/// <summary>
	/// Setup the skill levels for a Sim.
	/// </summary>
	private static void SetSimSkills(XmlDbRow dr, string uniqueID, SimDescription s)
	{
	    // First clear whatever skills this Sim may have at the moment.
	    s.SkillManager.ClearElements();

	    string skillsString = dr.GetString("Skills");
	    if (string.IsNullOrEmpty(skillsString))
		return;

	    string[] skillArray = skillsString.Split(' ');

	    string[] skillTuple;
	    SkillNames parsedEnum;
	    SkillNames skillNameEnum;
	    int skillLevel;
	    Skill skill;
	    foreach(string cur in skillArray)
	    {
		skillTuple = cur.Split(',');
		// Each entry must be "Name,Level", and entries are separated by spaces. For example,
		// "Cooking,5 Painting,3" yields two skills. Malformed entries are skipped.
		if (skillTuple.Length == 2 && ParserFunctions.TryParseEnum(skillTuple[0], out parsedEnum, SkillNames.None))
		{
		    skillNameEnum = parsedEnum;
		    // A level that fails to parse becomes 0, so the skill is still added but at level 0.
		    int.TryParse(skillTuple[1], out skillLevel);

		    // Add the skill and set to the req'd skill level.
		    skill = s.SkillManager.AddElement(skillNameEnum);
		    skill.ForceSkillLevelUp(skillLevel);
		}
	    }
	}

	/// <summary>
	/// Setup the career object for the passed in Sim.
	/// </summary>
	private static void SetSimCareer(XmlDbRow dr, string uniqueID, SimDescription s)
	{
	    // First clear whatever job they may have at the moment.
	    if (s.CareerManager.Job != null)
	    {
		// The current job must be left before AskForJob, because the request fails when the Sim is
		// already employed.
		s.CareerManager.Job.LeaveJob(false, Career.LeaveJobReason.kDebug);
	    }
	    // Clearing the quit list drops the record of earlier careers, so the imported career
	    // starts fresh.
	    s.CareerManager.QuitCareers.Clear();

	    string careerName = dr.GetString("CareerName");
	    if (!string.IsNullOrEmpty(careerName))
	    {
		CareerNames careerNameEnum;
		if (ParserFunctions.TryParseEnum(careerName, out careerNameEnum, CareerNames.Undefined))
		{
		    // First check if 'staticCareer' is a valid career.
		    Career staticCareer = CareerManager.GetStaticCareer((ulong)careerNameEnum);

		    // Then determine which location they should be working at.
		    ulong careerLoc = dr.GetUlong("CareerLocation");
		    RabbitHole rabbitHole = GameObject.GetObject(new Sims3.SimIFace.ObjectGuid(careerLoc)) as RabbitHole;

		    CareerLocation careerLocation = null;
		    // staticCareer is dereferenced without a check. A career name that parses to an enum
		    // with no static career will throw here.
		    foreach (CareerLocation cur in staticCareer.Locations)
		    {
			// Matching on the rabbit hole object chosen by the CareerLocation GUID picks which
			// branch office of the career the Sim works at. An unknown GUID matches nothing, and
			// the career is skipped.
			if (cur.Owner == rabbitHole)
			{
			    careerLocation = cur;
			    break;
			}
		    }
		    if (careerLocation != null)
		    {
			// We need to determine the CareerLevel that we should try to add to the staticCareer.
			string careerBranch = dr.GetString("CareerBranch");
			int careerLevel = dr.GetInt("CareerLevel");
			// The branch and level must both exist in the career's level table, or the lookup
			// throws.
			CareerLevel levelToUse = staticCareer.CareerLevels[careerBranch][careerLevel];

			School schoolEntry = staticCareer as School;
			if (schoolEntry != null)
			{
			    s.AssignSchool(careerLocation, true);
			}
			else
			{
			    // NOTE: If this CareerEntry does not exist or Sim is already employed, 
			    // the this call will simply fail.
			    Career.AskForJob(s, careerLocation, false, levelToUse, true, true);
			}

			SetSimCareerAttributes(dr, uniqueID, s, staticCareer, (schoolEntry != null));
		    }
		}
	    }
	}

	/// <summary>
	/// Modifed from leftovers in WorldBuilder's career loot operation.  This is where we determine
	/// the active/inactive statuses for the different careers the Sim may have held.
	/// </summary>
	private static void SetSimCareerAttributes(XmlDbRow dr, string uniqueID, SimDescription s, Career staticCareer, bool isSchool)
	{
	    // Setup special career information.
	    Career copiedCareer = isSchool ? s.CareerManager.School : s.CareerManager.Job;
	    if (copiedCareer != null)
	    {
		// Zero out the current performance.
		copiedCareer.ResetPerformance();

		// The performance is set absolutely, because it was reset just above before being added.
		float careerPerformance = dr.GetFloat("CareerPerformance");

		// Add the careerPerformance if it is non-zero.
		copiedCareer.AddPerformance(careerPerformance);

		// Set the start time for the career.
		CASAgeGenderFlags age = CASAgeGenderFlags.None;
		string ageWhenStartedRetiredJob = dr.GetString("AgeWhenStartedRetiredJob");
		if (ParserFunctions.TryParseEnum(ageWhenStartedRetiredJob, out age, CASAgeGenderFlags.None))
		{
		    copiedCareer.DebugSetAgeWhenJobFirstStarted(age);
		}

		// Retire the Sim only if they are not elder (otherwise game deletes their stat keyvalue)
		// and the career is not a school.
		bool hasRetired = dr.GetInt("HasRetired") == 1 ? true : false;
		if (hasRetired)
		{
		    // If the age cell did not parse, age stays None, so a retired flag still retires the
		    // Sim.
		    if (age != CASAgeGenderFlags.Elder)
		    {
			if (!isSchool)
			{
			    copiedCareer.Retire();
			}
		    }
		}
	    }
	}

	/// <summary>
	/// Setup the relationship data between the given Sims and their biological parents and
	/// other named relationship sims with a relationship score.
	/// </summary>
	private static void SetRelationships(XmlDbTable relationshipTable, Dictionary<string, SimDescription> simDictionary)
	{
	    // First clear all the genealogy information ...
	    foreach (SimDescription cur in simDictionary.Values)
	    {
		// Genealogy and relationships are cleared for every mapped Sim before any row is applied,
		// so the rows describe the complete set of ties.
		cur.Genealogy.ClearAllGenealogyInformation();
		Relationship.RemoveSimDescriptionRelationships(cur);
	    }

	    // Parse Xml relationship information by accessing row entries in the
	    // XmlDbTable.
	    for (int i = 0; i + 1 < relationshipTable.Rows.Count; i += 2)
	    {
		string spreadSheetID_A = relationshipTable.Rows[i].GetString("ThisSimSpreadSheetID");
		SimDescription simA;
		if (simDictionary.TryGetValue(spreadSheetID_A, out simA))
		{
		    int friends = 0;

		    // Iterate through all the Sims in the spreadsheet.
		    foreach (string spreadSheetKeyB in simDictionary.Keys)
		    {
			SimDescription simB = simDictionary[spreadSheetKeyB];
			if (simA != simB)
			{
			    // Each column of the relationship rows is keyed by another Sim's spreadsheet ID,
			    // so every pair (A, B) is visited from A's row. A link listed on both rows is
			    // applied twice.
			    SetRelationshipAndGenealogy(relationshipTable, i, simA, spreadSheetKeyB, simB, ref friends);
			}
		    }

		    simA.CharismaStats.FriendSims = friends;
		}
	    }
	}

	private static void SetRelationshipAndGenealogy(XmlDbTable relationshipTable, int i, SimDescription simA, string key, SimDescription simB, ref int friends)
	{
	    // Parse relationship strings
	    string relationshipString = relationshipTable.Rows[i].GetString(key);
	    // Reads the row after i, so a row i that is the last row would index past the end. The
	    // loop bound keeps i+1 below the row count.
	    string genealogyString = relationshipTable.Rows[i+1].GetString(key);

	    // Setup the relationship status.
	    if (relationshipString != null && relationshipString.Length > 0 && relationshipString != "Stranger")
	    {
		// Grab a Relationship object.
		Relationship.Get(simA, simB, true).ForceChangeState((Sims3.UI.Controller.LongTermRelationshipTypes)System.Enum.Parse(typeof(Sims3.UI.Controller.LongTermRelationshipTypes), relationshipString));

		// Only these three states count toward FriendSims. The count is per row Sim and replaces
		// the old value.
		if (relationshipString == "Friend" ||
		    relationshipString == "Good Friend" ||
		    relationshipString == "Old Friend")
		{
		    friends++;
		}
	    }

	    if (genealogyString != null && genealogyString.Length > 0)
	    {
		genealogyString = genealogyString.ToLower();

		switch (genealogyString)
		{
		    // Only the parent side creates the link. The matching "childof" entry on the child's
		    // row is skipped so the same parent-child pair is not added twice.
		    case "childof":
			break;
		    case "parentof":
			simA.Genealogy.AddChild(simB.Genealogy);
			break;
		    case "spouseof":
			simA.Genealogy.Marry(simB.Genealogy);
			break;
		    case "siblingof":
			simA.Genealogy.AddSibling(simB.Genealogy);
			break;
		    case "":
			break;
		    default:
			break;
		}
	    }
	}

	/// <summary>
	/// These methods set the SimDescription attributes for all the SimDescriptions that are not instantiated in the game
	/// (e.g. Townies, DeadSims) and they are not actually SimDescriptions (e.g. GraveSites).  This step is required as all
	/// the prep code will need SimDescription data from these Sims in order to properly instantiate and integrate the 
	/// newly created Sims into the game.
	/// </summary>
	private static void SetNonVisibleSimAttributes(XmlDbTable deadSims, XmlDbTable townieSims, XmlDbTable serviceNPCSims, 
	    Dictionary<string, SimDescription> simDictionary)
	{
	    // Setup the Sim description information for potential ghosts, townies, etc.  The
	    // ghosts will be spawned after the basic traits/skills/etc are setup for other Sims
	    // later in the import process.
	    SetNonVisibleSimDescriptionInformation(deadSims, simDictionary);
	    SetNonVisibleSimDescriptionInformation(townieSims, simDictionary);
	    SetNonVisibleSimDescriptionInformation(serviceNPCSims, simDictionary);
	}

	private static void SetNonVisibleSimDescriptionInformation(XmlDbTable table, Dictionary<string, SimDescription> simDictionary)
	{
	    SimDescription simDescription;                
	    foreach (XmlDbRow row in table.Rows)
	    {
		string spreadSheetUniqueId = row.GetString("SpreadSheetUniqueID");
		if (simDictionary.TryGetValue(spreadSheetUniqueId, out simDescription))
		{
		    ResetSimDescriptionInformation(simDescription, row, false); // Set to false as this is not a visible sim.
		}
	    }
	}

	#endregion

	#region Export

	private static void NullSimDescriptionForOutput(ulong urnstoneObjectId, String deathType)
	{
	}
	private static void DuplicateDeadSimDescriptionForOutput(ulong simDescriptionId, String name)
	{            
	}

	/// <summary>
	/// This command scans the world gathering information such as all the 
	/// households, location, traits, etc from all the Sims, Townies, and 
	/// DeadSims in the game.  The user should compare the counts against
	/// the ones listed in the spreadsheet.  The user should make sure the 
	/// updated XML file is compared against the Bak file in your game's 
	/// WorldBackup folder.
	/// </summary>
	public static void OutputInfo(string worldImportXmlFile)
	{
	    uint ghosts = 0;
	    uint urnstones = 0;
	    uint townies = 0;
	    uint serviceNPCs = 0;
	    uint regularDudes = 0;

	    // Gather all the normal SimDescriptions from the world.
	    List<Household> nonGhostHouseholds;
	    Dictionary<ulong, SimDescription> descriptionDictionaryInTheWorld = new Dictionary<ulong, SimDescription>();
	    GatherSimDescriptionsAndLogHouseholdInformation(descriptionDictionaryInTheWorld, out nonGhostHouseholds, out urnstones);

	    LogSimDescriptionInformation(descriptionDictionaryInTheWorld, ref ghosts, ref townies, ref serviceNPCs, ref regularDudes);

	    // Now compare the differences between our descriptionDictionaryInTheWorld and our imported dictionary.
	    CompareSimDescriptionsInWorldVersusImportSpreadsheet(worldImportXmlFile, descriptionDictionaryInTheWorld);

	    // Notify the player to see what's in his log.
	    StyledNotification.Format notification = new StyledNotification.Format("WorldBuilderUtil Info log written to Worldbuilder.log (same directory as your game executables)",
		StyledNotification.NotificationStyle.kGameMessagePositive);
	    StyledNotification.Show(notification);

	    // Export the visible Sims to file.
	    ExportVisibleSimsToFile();

	    // Export the invisible Sims to file.
	    ExportInvisibleSimsToFile((uint)nonGhostHouseholds.Count, (uint)descriptionDictionaryInTheWorld.Count, urnstones, ghosts);
	}

	/// <summary>
	/// Export and compare differences between our current world and the spreadsheet
	/// that we exported and that was used to create the world we now have.
	/// </summary>
	private static bool CompareSimDescriptionsInWorldVersusImportSpreadsheet(string worldImportXmlFile, 
	    Dictionary<ulong, SimDescription> originalDescriptionDictionaryInWorld)
	{
	    if (worldImportXmlFile == null)
		return false;

	    XmlDbTable simTable, deadSimTable, townieSimTable, householdTable, serviceNPCTable, relationshipTable;
	    if (!SetupTables(worldImportXmlFile, out simTable, out deadSimTable, out townieSimTable,
		out serviceNPCTable, out relationshipTable, out householdTable))
	    {
		return false;
	    }

	    // Setup all the dictionaries we need.
	    Dictionary<ulong, SimDescription> tempDescriptionDictionaryInTheWorld = new Dictionary<ulong, SimDescription>(originalDescriptionDictionaryInWorld);
	    Dictionary<ulong, Household> householdDictionary;
	    Dictionary<ulong, SimDescription> descriptionDictionaryInWorldSpreadsheet;
	    Dictionary<string, SimDescription> simDictionary;
	    SetupDictionaries(simTable, deadSimTable, townieSimTable, serviceNPCTable, out householdDictionary,
		out descriptionDictionaryInWorldSpreadsheet, out simDictionary);

	    foreach (string spreadsheetId in simDictionary.Keys)
	    {
		// Sims matched by the spreadsheet are removed from the copy, leaving world Sims with no
		// spreadsheet row. The remainder is not used further.
		if (tempDescriptionDictionaryInTheWorld.ContainsValue(simDictionary[spreadsheetId]))
		{
		    tempDescriptionDictionaryInTheWorld.Remove(simDictionary[spreadsheetId].SimDescriptionId);
		}
	    }

	    return true;
	}

	private static void GatherSimDescriptionsAndLogHouseholdInformation(
	    Dictionary<ulong, SimDescription> descriptionDictionaryInTheWorld,
	    out List<Household> nonGhostHouseholds,
	    out uint urnstones)
	{
	    List<SimDescription> simDescriptions = GetNonGhostSimDescriptions(out nonGhostHouseholds);
	    foreach (SimDescription cur in simDescriptions)
	    {
		if (!descriptionDictionaryInTheWorld.ContainsKey(cur.SimDescriptionId))
		{
		    descriptionDictionaryInTheWorld[cur.SimDescriptionId] = cur;
		}
	    }

	    foreach (Household household in nonGhostHouseholds)
	    {
		// The line is built but never written anywhere.
		StringBuilder builder = new StringBuilder();
		builder.AppendFormat("HouseName: {0,-30}", household.Name);
		builder.AppendFormat("Household ID: {0,-8}", household.HouseholdId);
		builder.AppendFormat("Member Strength: {0,-2}", household.NumMembers);

	        if (household.NameUnlocalized != null)
	        {
		    builder.AppendFormat("Name: {0, -50}", household.NameUnlocalized);
		    builder.AppendFormat("NameLocalized: {0, -5}", Localization.HasLocalizationString(household.NameUnlocalized));
		}
	        if (household.BioTextUnlocalized != null)
	        {
		    builder.AppendFormat("BioText: {0, -60}", household.BioTextUnlocalized);
		    builder.AppendFormat("BioTextLocalized: {0, -5}", Localization.HasLocalizationString(household.BioTextUnlocalized));
		}
	    }

	    urnstones = Queries.CountObjects<Urnstone>();
	    List<SimDescription> ghostSimDescriptions = GetGhostSimDescriptions(
		NullSimDescriptionForOutput,
		DuplicateDeadSimDescriptionForOutput);
	    foreach (SimDescription cur in ghostSimDescriptions)
	    {
		if (!descriptionDictionaryInTheWorld.ContainsKey(cur.SimDescriptionId))
		{
		    descriptionDictionaryInTheWorld[cur.SimDescriptionId] = cur;
		}
	    }
	}

	private static void LogSimDescriptionInformation(Dictionary<ulong, SimDescription> descriptionDict,
	    ref uint ghosts, ref uint townies, ref uint serviceNPCs, ref uint regularDudes)
	{
	    string householdId;
	    string classification;
	    string comments;

	    foreach (SimDescription simDescription in descriptionDict.Values)
	    {
		householdId = (simDescription.Household != null) ? simDescription.Household.HouseholdId.ToString() : "null";
		comments = "None";

		// Classification is applied in order: ghost first, then service NPC, then townie for a
		// household with no lot. Each Sim is counted once.
		if (simDescription.CreatedSim != null && simDescription.CreatedSim.WorldBuilderDeath != null)
		{
		    ghosts++;
		    classification = "Ghost";
		}
		else if (simDescription.Household != null && simDescription.Household.IsServiceNpcHousehold)
		{
		    serviceNPCs++;
		    classification = "Service NPC";
		    if (simDescription.CreatedByService != null)
		    {
			comments = simDescription.CreatedByService.ServiceType.ToString();
		    }
		}
		else if (simDescription.Household != null && simDescription.Household.LotHome == null)
		{
		    townies++;
		    classification = "Townie";
		}
		else
		{
		    regularDudes++;
		    classification = "Regular Dude";
		}

		StringBuilder builder = new StringBuilder();
		builder.AppendFormat("Sim Name: {0,-30}", simDescription.FullName);
		builder.AppendFormat("Sim Description ID: {0,-25}", simDescription.SimDescriptionId);
		builder.AppendFormat("Household: {0,-8}", householdId);
		builder.AppendFormat("Class: {0,-14}", classification);
		builder.AppendFormat("Comments: {0,-30}", comments);

	        if (simDescription.FirstNameUnlocalized != null)
	        {
		    builder.AppendFormat("FirstName: {0,-50}", simDescription.FirstNameUnlocalized);
		    builder.AppendFormat("FirstNameLocalized: {0, -5}", Localization.HasLocalizationString(simDescription.FirstNameUnlocalized));
		}
	        if (simDescription.LastNameUnlocalized != null)
	        {
		    builder.AppendFormat("LastName: {0,-50}", simDescription.LastNameUnlocalized);
		    builder.AppendFormat("LastNameLocalized: {0, -5}", Localization.HasLocalizationString(simDescription.LastNameUnlocalized));
		}
	        if (simDescription.BioUnlocalized != null)
	        {
		    builder.AppendFormat("Bio: {0,-60}", simDescription.BioUnlocalized);
		    builder.AppendFormat("BioLocalized: {0, -5}", Localization.HasLocalizationString(simDescription.BioUnlocalized));
		}
	    }
	}

	/// <summary>
	/// Export all the instantiated and visible Sims in the game to an xml file.
	/// </summary>
	private static void ExportVisibleSimsToFile()
	{
	    // Create the xml file.
	    uint pool = 0;
	    string fileDirectory = Simulator.CreateCharacterExportFile(ref pool);
	    // A zero pool means the export file could not be created, so nothing is written.
	    if (pool != 0)
	    {
		// Setup a writer for the export.
		CustomXmlWriter xmlWriter = new CustomXmlWriter(pool);
		xmlWriter.WriteStartDocument();
		xmlWriter.WriteStartElement("CharacterExport");

		List<Sim> actors = new List<Sim>(LotManager.Actors);
		// The sort dereferences Household.Name, so every actor must have a household with a
		// non-null name.
		actors.Sort(delegate(Sim x, Sim y) { return x.Household.Name.CompareTo(y.Household.Name); });

		// Export all the Actors in the game.
		foreach (Sim sim in actors)
		{
		    sim.CharacterExport(xmlWriter);
		}

		// Grab the non-ghost only Households and export them.
		List<Household> households = GetNonGhostOnlyHouseholds();
		foreach (Household household in households)
		{
		    household.CharacterExport(xmlWriter);
		}

		xmlWriter.WriteEndElement();
		xmlWriter.WriteEndDocument();

		StyledNotification.Format notification = new StyledNotification.Format("Visible sim export written to '" + 
		    fileDirectory + "'.", StyledNotification.NotificationStyle.kGameMessagePositive);
		StyledNotification.Show(notification);
	    }
	}

	private static void ExportInvisibleSimsToFile(uint households, uint simDescriptionCount, uint urnstones, uint ghosts)
	{
	    // Create the xml file.
	    uint pool = 0;
	    string fileDirectory = Simulator.CreateCharacterExportFile(ref pool);
	    if (pool != 0)
	    {
		// Setup a writer for the export.
		CustomXmlWriter xmlWriter = new CustomXmlWriter(pool);
		xmlWriter.WriteStartDocument();
		xmlWriter.WriteStartElement("OverallInformation");

		xmlWriter.WriteElementString("NumberOfHouseholds", households.ToString());
		xmlWriter.WriteElementString("NumberOfInstantiatedSims", LotManager.Actors.Count.ToString());
		xmlWriter.WriteElementString("NumberOfSimDescriptions", simDescriptionCount.ToString());
		xmlWriter.WriteElementString("NumberOfUrnstones", urnstones.ToString());
		xmlWriter.WriteElementString("NumberOfGhosts", ghosts.ToString());
		xmlWriter.WriteEndElement();

		// This second root element follows OverallInformation at the top level. The output has two
		// roots.
		xmlWriter.WriteStartElement("CharacterExport");

		// Export the Actors not in the LotManager.
		// The games Service NPCs are stored as households in the Household.sHouseholdList.
		foreach (Household household in Household.sHouseholdList)
		{
		    // Only households without a lot are written here. Lot households come from the visible
		    // export.
		    if (household != null && household.LotHome == null)
		    {
			xmlWriter.WriteStartElement("Household");
			xmlWriter.WriteElementString("Name", household.Name);
			xmlWriter.WriteElementString("Biography", household.BioText);
			xmlWriter.WriteElementString("Funds", household.FamilyFunds.ToString());

			// Export the Members of the Household.
			xmlWriter.WriteStartElement("Members");
			foreach (SimDescription s in household.CurrentMembers.SimDescriptionList)
			{
			    xmlWriter.WriteStartElement("Sim");
			    xmlWriter.WriteElementString("FullName", s.FullName);
			    xmlWriter.WriteElementString("IsInstantiated", (s.CreatedSim != null) ? "true" : "false");

			    if (household.IsServiceNpcHousehold)
			    {
				xmlWriter.WriteElementString("Service", ((s.CreatedByService != null) ? s.CreatedByService.ServiceType.ToString() : "None! (ERROR condition)"));
				xmlWriter.WriteElementString("CurrentlyServing", ((s.Service != null) ? "true" : "false"));
			    }

			    // Export the traits.
			    s.TraitManager.DnPExport(xmlWriter);

			    xmlWriter.WriteEndElement(); // /Sim
			}
			xmlWriter.WriteEndElement(); // /Members
			xmlWriter.WriteEndElement(); // /Household
		    }
		}

		xmlWriter.WriteEndElement();
		xmlWriter.WriteEndDocument();

		StyledNotification.Format notification = new StyledNotification.Format("Invisible sim export written to '" +
		    fileDirectory + "'.", StyledNotification.NotificationStyle.kGameMessagePositive);
		StyledNotification.Show(notification);
	    }
	}
	#endregion
	#region Delegate Definitions

	static int CompareByHouseholdName(Sim x, Sim y)
	{
	    return x.Household.Name.CompareTo(y.Household.Name);
	}
	#endregion
    }
}
