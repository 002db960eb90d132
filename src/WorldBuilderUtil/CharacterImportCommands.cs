/*
 * Imports character data from an XML workbook into the loaded world, and exports world character
 * data back out. ImportFromXml reads six named tables and maps each spreadsheet unique ID to a
 * description already in the world by SimDescriptionId. It then disposes every living or ghost
 * description the spreadsheet does not map. Next it rewrites names, households, relationships,
 * traits, skills, careers and other attributes in a fixed order, and resets the instantiated sims
 * last. OutputInfo walks the same world data to classify sims, fills a static table of rabbit-hole
 * career locations and writes two XML exports. The cheat commands at the end hand off to
 * CharacterImportOnGameLoad, PetPoolManager or a delayed notification.
 */
namespace Sims3.Gameplay.WorldBuilderUtil
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using Sims3.Gameplay;
	using Sims3.Gameplay.Abstracts;
	using Sims3.Gameplay.Actors;
	using Sims3.Gameplay.ActorSystems;
	using Sims3.Gameplay.Careers;
	using Sims3.Gameplay.CAS;
	using Sims3.Gameplay.Core;
	using Sims3.Gameplay.DreamsAndPromises;
	using Sims3.Gameplay.Objects;
	using static Sims3.Gameplay.Objects.TownieMaker;
	using Sims3.Gameplay.PetSystems;
	using Sims3.Gameplay.Rewards;
	using Sims3.Gameplay.Services;
	using Sims3.Gameplay.Skills;
	using Sims3.Gameplay.Socializing;
	using Sims3.Gameplay.UI;
	using Sims3.Gameplay.Utilities;
	using Sims3.SimIFace;
	using Sims3.SimIFace.CAS;
	using Sims3.SimIFace.Enums;
	using Sims3.UI;
	using Sims3.UI.Controller;
	using Sims3.UI.CAS;
	using Queries = Sims3.Gameplay.Queries;
	using OneShotFunctionTask = Sims3.Gameplay.OneShotFunctionTask;
	using Function = Sims3.Gameplay.Function;

	/// <summary>
	/// Static helpers for character import, world information export and game-load cheat commands.
	/// The only shared state is the career-location table; every other value travels through
	/// parameters and out arguments.
	/// </summary>
	class CharacterImportCommands
	{
		/// <summary>
		/// Maps each occupation key from a rabbit hole's CareerLocations to the distinct object ids
		/// of the rabbit holes that offer it. It stays null until UpdateCareerLocationsInWorld sees
		/// its first location. Because it is static and only ever created and added to here, its
		/// entries build up over repeated OutputInfo calls.
		/// </summary>
		static Dictionary<ulong, List<ulong>> sCareerLocationsInTheWorld;

		#region Character Import
		/// <summary>
		/// Returns only the household half of GetNonGhostSimDescriptions and discards the
		/// description list it builds.
		/// </summary>
		static List<Household> GetNonGhostOnlyHouseholds()
		{
			List<Household> nonGhostHouseholds;

			GetNonGhostSimDescriptions(out nonGhostHouseholds);

			return nonGhostHouseholds;
		}

		/// <summary>
		/// Returns the living descriptions and discards the household list.
		/// </summary>
		static List<SimDescription> GetNonGhostSimDescriptions()
		{
			List<Household> nonGhostHouseholds;

			return GetNonGhostSimDescriptions(out nonGhostHouseholds);
		}

		/// <summary>
		/// A member counts as a ghost when it has an instantiated sim carrying WorldBuilderDeath.
		/// Every other member, instantiated or not, goes into the result once, even if it appears
		/// in several households. A household is kept unless all its members are ghosts. With 3
		/// members and 1 ghost, the household is kept and its 2 others are listed. With 2 members
		/// and 2 ghosts, it is dropped. A household whose NumMembers is 0 is dropped too, because
		/// its ghost count of 0 equals it.
		/// </summary>
		static List<SimDescription> GetNonGhostSimDescriptions(out List<Household> nonGhostHouseholds)
		{
			List<SimDescription> descriptions = new List<SimDescription>();

			nonGhostHouseholds = new List<Household>();

			for (int i = 0; i < Household.sHouseholdList.Count; i++)
			{
				int numberOfGhosts = 0;

				Household household = Household.sHouseholdList[i];

				foreach (SimDescription description in household.AllSimDescriptions)
				{
					if ((description.CreatedSim != null) && (description.CreatedSim.WorldBuilderDeath != null))
					{
						numberOfGhosts++;
					}
					else
					{
						if (descriptions.Contains(description) == false)
						{
							descriptions.Add(description);
						}
					}
				}

				if (numberOfGhosts != household.NumMembers)
				{
					nonGhostHouseholds.Add(household);
				}
			}

			return descriptions;
		}

		/// <summary>
		/// Scans every instantiated Sim rather than households, so ghosts are found whatever
		/// household they sit in. A ghost with no description reports its grave id and cause of
		/// death through the first callback. A description seen a second time reports its id and
		/// name through the second callback. Either callback may be null, in which case that case
		/// is just skipped. Only first-seen descriptions are returned.
		/// </summary>
		static List<SimDescription> GetGhostSimDescriptions(ImportCallback nullSimDescription, ImportCallback duplicateSimDescription)
		{
			Sim[] ghosts = Queries.GetObjects<Sim>();

			List<SimDescription> descriptions = new List<SimDescription>();

			foreach (Sim sim in ghosts)
			{
				if ((sim != null) && (sim.WorldBuilderDeath != null))
				{
					SimDescription description = sim.SimDescription;

					if (description == null)
					{
						if (nullSimDescription != null)
						{
							nullSimDescription(sim.WorldBuilderDeath.ClaimedGrave.mValue, sim.WorldBuilderDeath.CauseOfDeath.ToString());
						}
					}
					else if (descriptions.Contains(description))
					{
						if (duplicateSimDescription != null)
						{
							duplicateSimDescription(description.SimDescriptionId, description.FullName);
						}
					}
					else
					{
						descriptions.Add(description);
					}
				}
			}

			return descriptions;
		}

		/// <summary>
		/// Builds three maps: world households by id, world descriptions by id, and spreadsheet
		/// unique ID to world description. The sim tables are read in the order Sims, DeadSims,
		/// TownieSims, ServiceNPCSims. PopulateSimDescriptionDictionary keeps the first mapping for
		/// a unique ID, so a Sims row wins over a later table that reuses the same ID.
		/// </summary>
		static void SetupDictionaries(
			XmlDbTable simsTable,
			XmlDbTable deadSimsTable,
			XmlDbTable townieSimsTable,
			XmlDbTable serviceNPCTable,
			out Dictionary<ulong, Household> householdDictionary,
			out Dictionary<ulong, SimDescription> descriptionDictionary,
			out Dictionary<string, SimDescription> simDictionary)
		{
			// World Information
			householdDictionary = new Dictionary<ulong, Household>();
			descriptionDictionary = new Dictionary<ulong, SimDescription>();

			GatherSimDescriptionsInTheWorld(householdDictionary, descriptionDictionary);

			// Spreadsheet Information
			simDictionary = new Dictionary<string, SimDescription>();

			PopulateSimDescriptionDictionary(simsTable, descriptionDictionary, simDictionary);
			PopulateSimDescriptionDictionary(deadSimsTable, descriptionDictionary, simDictionary);
			PopulateSimDescriptionDictionary(townieSimsTable, descriptionDictionary, simDictionary);
			PopulateSimDescriptionDictionary(serviceNPCTable, descriptionDictionary, simDictionary);
		}

		/// <summary>
		/// Living descriptions go in first, and ghosts are added only under ids not already
		/// present, so an id found both ways keeps its living entry. Households use Dictionary.Add,
		/// which throws ArgumentException if two non-ghost households share a HouseholdId.
		/// </summary>
		static void GatherSimDescriptionsInTheWorld(Dictionary<ulong, Household> householdDictionary, Dictionary<ulong, SimDescription> descriptionDictionary)
		{
			List<Household> nonGhostHouseholds;
			List<SimDescription> descriptions = GetNonGhostSimDescriptions(out nonGhostHouseholds);

			foreach (SimDescription description in descriptions)
			{
				// Add them all, if they are duplicates, they will just override.
				descriptionDictionary[description.SimDescriptionId] = description;
			}

			foreach (Household household in nonGhostHouseholds)
			{
				householdDictionary.Add(household.HouseholdId, household);
			}

			// NullSimDescription and DuplicateDeadSimDescription have empty bodies, so such ghosts
			// are simply left out of the map.
			List<SimDescription> ghostDescriptions = GetGhostSimDescriptions(NullSimDescription, DuplicateDeadSimDescription);

			foreach (SimDescription description in ghostDescriptions)
			{
				if (descriptionDictionary.ContainsKey(description.SimDescriptionId) == false)
				{
					descriptionDictionary[description.SimDescriptionId] = description;
				}
			}
		}

		/// <summary>
		/// Returns every world description, living or ghost, whose LotHome is null; the household
		/// map it fills along the way is thrown away.
		/// </summary>
		static List<SimDescription> GatherHomelessSimDescriptionsInTheWorld()
		{
			Dictionary<ulong, Household> householdDictionary = new Dictionary<ulong, Household>();
			Dictionary<ulong, SimDescription> descriptionDictionary = new Dictionary<ulong, SimDescription>();

			GatherSimDescriptionsInTheWorld(householdDictionary, descriptionDictionary);

			List<SimDescription> homelessDescriptions = new List<SimDescription>();

			foreach (SimDescription description in descriptionDictionary.Values)
			{
				if (description.LotHome == null)
				{
					homelessDescriptions.Add(description);
				}
			}

			return homelessDescriptions;
		}

		/// <summary>
		/// Handler for a ghost sim that has no description; it takes no action.
		/// </summary>
		static void NullSimDescription(ulong urnstoneObjectId, string deathType)
		{
		}

		/// <summary>
		/// Handler for a ghost description met a second time; it takes no action.
		/// </summary>
		static void DuplicateDeadSimDescription(ulong simDescriptionId, string simName)
		{
		}

		/// <summary>
		/// For each row, looks up the SimDescriptionId column among the world descriptions. Rows
		/// naming an id not in the world are skipped, so no spreadsheet row can create a sim. A
		/// match is stored under the row's SpreadSheetUniqueID unless that unique ID is already
		/// mapped.
		/// </summary>
		static void PopulateSimDescriptionDictionary(XmlDbTable table, Dictionary<ulong, SimDescription> simDescriptionDictionary, Dictionary<string, SimDescription> simDictionary)
		{
			foreach (XmlDbRow dr in table.Rows)
			{
				ulong simDescriptionId = dr.GetUlong("SimDescriptionId");

				SimDescription description;
				if (simDescriptionDictionary.TryGetValue(simDescriptionId, out description))
				{
					string uniqueID = dr.GetString("SpreadSheetUniqueID");
					if (simDictionary.ContainsKey(uniqueID) == false)
					{
						simDictionary.Add(uniqueID, description);
					}
				}
			}
		}

		/// <summary>
		/// Every out table is nulled first, so callers see null for anything not found. The six
		/// ReadTable calls are joined with &amp;= rather than &amp;&amp;, so each one runs and
		/// assigns its table even after an earlier one fails. The result is true only when the file
		/// loads and all six tabs exist. Note the out order: serviceNPC, then relationship, then
		/// household last.
		/// </summary>
		static bool SetupTables(string fileName, out XmlDbTable simTable, out XmlDbTable deadSimTable, out XmlDbTable townieSimTable, out XmlDbTable serviceNPCTable, out XmlDbTable relationshipTable, out XmlDbTable householdTable)
		{
			simTable = null;
			deadSimTable = null;
			townieSimTable = null;
			householdTable = null;
			serviceNPCTable = null;
			relationshipTable = null;

			XmlDbData data = XmlDbData.ReadData(fileName);

			if (data == null)
			{
				return false;
			}

			bool worked = true;

			worked &= ReadTable(data, fileName, "Sims", out simTable);
			worked &= ReadTable(data, fileName, "DeadSims", out deadSimTable);
			worked &= ReadTable(data, fileName, "TownieSims", out townieSimTable);
			worked &= ReadTable(data, fileName, "Households", out householdTable);
			worked &= ReadTable(data, fileName, "ServiceNPCSims", out serviceNPCTable);
			worked &= ReadTable(data, fileName, "Relationships", out relationshipTable);

			return worked;
		}

		static bool ReadTable(XmlDbData xmlData, string fileName, string tabName, out XmlDbTable table)
		{
			// TryGetValue leaves table null when the tab name is missing, which is what the check
			// below tests.
			xmlData.Tables.TryGetValue(tabName, out table);

			if (table == null)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Calls Relationship.ClearRelationships, then disposes each living or ghost description
		/// that no spreadsheet unique ID maps to. Both lists are built before any Dispose call, so
		/// disposal cannot change which descriptions the ghost query finds. Ghosts are gathered
		/// with null callbacks, so unnamed or duplicate ghosts are skipped silently.
		/// </summary>
		static void PreImportCleanup(Dictionary<string, SimDescription> simDictionary)
		{
			Relationship.ClearRelationships();

			List<SimDescription> descriptionsToDispose = new List<SimDescription>();

			List<SimDescription> descriptions = GetNonGhostSimDescriptions();

			foreach (SimDescription description in descriptions)
			{
				if (!simDictionary.ContainsValue(description))
				{
					descriptionsToDispose.Add(description);
				}
			}

			List<SimDescription> ghosts = GetGhostSimDescriptions(null, null);

			foreach (SimDescription ghost in ghosts)
			{
				if (!simDictionary.ContainsValue(ghost))
				{
					descriptionsToDispose.Add(ghost);
				}
			}

			foreach (SimDescription dispose in descriptionsToDispose)
			{
				dispose.Dispose();
			}
		}

		/// <summary>
		/// Resets only the count kept on SimDescription itself. Each sim's own preference is set
		/// neutral in ResetSimDescriptionInformation and raised again from the GenderPreference
		/// column.
		/// </summary>
		static void ResetGameSpecificAttributes()
		{
			// This might no longer be necessary, it will be handled when the sim description attributes are set.
			// However the reset below needs to happen just in case there are sims that are no longer in the world.
			SimDescription.ResetUserDirectedCountOfSameSexGenderPreference();
		}

		/// <summary>
		/// Walks only the Sims table. Each row mapped to a world description has its names and
		/// tracked statistics reset with visibleSim set to true, which keeps its age. Instantiated
		/// sims are returned so ImportFromXml can cancel their interactions and reset them after
		/// every table has been applied.
		/// </summary>
		static List<Sim> ResetVisibleSimAttributes(XmlDbTable simTable, Dictionary<string, SimDescription> simDictionary)
		{
			List<Sim> visibleSims = new List<Sim>();

			foreach (XmlDbRow dr in simTable.Rows)
			{
				string uniqueID = dr.GetString("SpreadSheetUniqueID");

				SimDescription description = null;
				if (simDictionary.TryGetValue(uniqueID, out description))
				{
					ResetSimDescriptionInformation(description, dr, true);

					if ((description != null) && (description.CreatedSim != null))
					{
						visibleSims.Add(description.CreatedSim);
					}
				}
			}

			return visibleSims;
		}

		/// <summary>
		/// Does nothing when either argument is null. Names are copied straight from the row, even
		/// when empty. Non-visible sims (dead, townie and service NPC rows) also have their age set
		/// to 0. This uses the same DEBUG_SetSimAge call that
		/// InitialSetMiscellaneousSimDescriptionAttributes feeds from the
		/// PercentageAgeStateComplete column for visible sims.
		/// </summary>
		static void ResetSimDescriptionInformation(SimDescription s, XmlDbRow dr, bool visibleSim)
		{
			if ((s != null) && (dr != null))
			{
				string firstName = dr.GetString("FirstName");
				string lastName = dr.GetString("LastName");

				// Caste/celeb systems are deprecated so don't bother handling here.

				s.FirstName = firstName;
				s.LastName = lastName;

				s.ResetLifetimeHappinessStatistics();
				s.ClearPregnancyData();
				s.CharismaStats.ResetTrackedStatistics();
				s.SetNeutralGenderPreference();
				s.ClearSpecialFlags();

				if (!visibleSim)
				{
					AgingManager.Singleton.DEBUG_SetSimAge(s, 0f);
				}
			}
		}

		/// <summary>
		/// Returns false, without touching the world, only when the file or one of its six tabs is
		/// missing. Once the tables are read, every later step runs and the method returns true;
		/// rows that match nothing are skipped. The ID maps must exist before cleanup disposes
		/// unmapped descriptions. Names are reset before households, relationships and per-sim
		/// attributes are applied. The collected sims are reset last.
		/// </summary>
		public static bool ImportFromXml(string fileName)
		{
			XmlDbTable simTable;
			XmlDbTable deadSimTable;
			XmlDbTable townieSimTable;
			XmlDbTable householdTable;
			XmlDbTable serviceNPCTable;
			XmlDbTable relationshipTable;

			if (SetupTables(fileName, out simTable, out deadSimTable, out townieSimTable, out serviceNPCTable, out relationshipTable, out householdTable) == false)
			{
				return false;
			}

			Dictionary<ulong, Household> householdDictionary;
			Dictionary<ulong, SimDescription> descriptionDictionary;
			Dictionary<string, SimDescription> simDictionary;

			// Gathers all the references to all descriptions and households.
			SetupDictionaries(simTable, deadSimTable, townieSimTable, serviceNPCTable, out householdDictionary, out descriptionDictionary, out simDictionary);

			// Clean Up based on the given input CAS and spreadsheet.
			PreImportCleanup(simDictionary);

			// Reset some Game Specific Attributes (SimDescription stuff)
			ResetGameSpecificAttributes();

			// Reset Visible Sim Attributes.
			List<Sim> visibleSimsToResetImmediately = ResetVisibleSimAttributes(simTable, simDictionary);

			// Update our Household Info from the spreadsheet.
			SetHouseholdAttributes(householdTable, householdDictionary);

			// Forge Relationships and Genealogies.
			SetRelationships(relationshipTable, simDictionary);

			// Look through the given visible and invisible Sims in the File and set them up.
			SetSimAttributes(simTable, householdDictionary, simDictionary);

			SetNonVisibleSimAttributes(deadSimTable, townieSimTable, serviceNPCTable, simDictionary);

			// Each visible sim first drops its queued interactions and is then flagged for reset;
			// the Sleep(0) below lets that reset run.
			foreach (Sim sim in visibleSimsToResetImmediately)
			{
				sim.InteractionQueue.CancelAllInteractions();
				sim.SetObjectToReset();
			}

			// Loop the Simulator, so all those resets above will happen now, so that if the user was going to save it, will happen during that save.
			Simulator.Sleep(0);

			// Schedules NotificationTask to run once, 5 seconds of clock time later.
			OneShotFunctionTask task = new OneShotFunctionTask(NotificationTask, StopWatch.TickStyles.ClockTime, 5f);
			Simulator.AddObject(task);

			return true;
		}

		/// <summary>
		/// Shows the completion message as a system notification.
		/// </summary>
		static void NotificationTask()
		{
			StyledNotification.Format format = new StyledNotification.Format("Character Import is done! Happiness!", StyledNotification.NotificationStyle.kSystemMessage);
			StyledNotification.Show(format);
		}

		/// <summary>
		/// Handles each Sims row mapped to a world description. An instantiated sim loses its buffs
		/// and inventory, except that a Diploma is taken out first and put back after DestroyItems.
		/// If the Diploma cannot be removed, the reference is dropped, so it is destroyed with the
		/// rest and never renamed or re-added. The sim is then moved to its row's household. Age,
		/// body, gender preference and bio come before traits, skills and career, with pregnancy
		/// and lifetime wish last.
		/// </summary>
		static void SetSimAttributes(XmlDbTable simTable, Dictionary<ulong, Household> householdDictionary, Dictionary<string, SimDescription> simDictionary)
		{
			foreach (XmlDbRow dr in simTable.Rows)
			{
				string uniqueID = dr.GetString("SpreadSheetUniqueID");

				SimDescription s;

				if (simDictionary.TryGetValue(uniqueID, out s))
				{
					Sim sim = s.CreatedSim;

					Diploma diploma = null;

					if (sim != null)
					{
						sim.BuffManager.RemoveAllElements();

						diploma = sim.Inventory.Find<Diploma>();
						if (diploma != null)
						{
							if (!sim.Inventory.TryToRemove(diploma))
							{
								diploma = null;
							}
						}

						sim.Inventory.DestroyItems();

						if (diploma != null)
						{
							sim.Inventory.TryToAdd(diploma);
						}
					}

					// Move them around as they go.
					VerifySimHousehold(householdDictionary, dr, s);

					InitialSetMiscellaneousSimDescriptionAttributes(dr, s);

					// Must be done after the other names are set.
					if (diploma != null)
					{
						diploma.UpdateName(s.FullName);
					}

					SetSimTraits(dr, uniqueID, s);
					SetSimSkills(dr, uniqueID, s);
					SetSimCareer(dr, uniqueID, s);

					FinalSetMiscellaneousSimDescriptionAttributes(dr, s, simDictionary);

					// Only instantiated sims get AddInitialObjects, after all their attributes are
					// written.
					if (sim != null)
					{
						sim.AddInitialObjects(true);
					}
				}
			}
		}

		/// <summary>
		/// Reads the HouseHoldId column of the Sims row. If that id names a non-ghost world
		/// household other than the sim's current one, the sim leaves its household through
		/// RemoveSimKeepHousehold and joins the target. An unknown id leaves the sim where it is.
		/// </summary>
		static void VerifySimHousehold(Dictionary<ulong, Household> householdDictionary, XmlDbRow dr, SimDescription s)
		{
			ulong householdID = dr.GetUlong("HouseHoldId");

			Household h;
			if (householdDictionary.TryGetValue(householdID, out h))
			{
				if (s.Household != h)
				{
					s.Household.RemoveSimKeepHousehold(s);
					h.Add(s);
				}
			}
		}

		/// <summary>
		/// For each Households row whose HouseholdId is a world household, sets funds, name and bio
		/// from the row. Unlike a sim's Description cell, an empty name or bio is written as it is.
		/// Rows for unknown households are ignored.
		/// </summary>
		static void SetHouseholdAttributes(XmlDbTable householdTable, Dictionary<ulong, Household> householdDictionary)
		{
			foreach (XmlDbRow dr in householdTable.Rows)
			{
				ulong householdId = dr.GetUlong("HouseholdId");

				Household h;
				if (householdDictionary.TryGetValue(householdId, out h))
				{
					int funds = dr.GetInt("Funds");

					h.SetFamilyFunds(funds);

					string householdName = dr.GetString("HouseholdName");

					h.Name = householdName;

					string householdBio = dr.GetString("HouseholdBio");

					h.BioText = householdBio;
				}
			}
		}

		static void InitialSetMiscellaneousSimDescriptionAttributes(XmlDbRow dr, SimDescription s)
		{
			string firstName = s.FirstName;
			string lastName = s.LastName;

			// Must be before Body Types
			float percentAge = dr.GetFloat("PercentageAgeStateComplete", -1f);

			// Only values from 0 to 99 inclusive pass. A missing cell reads as the -1 default and,
			// like 120, is replaced by 0, while 50 is passed on as 50.
			bool validPercentPerAge = (percentAge >= 0) && (percentAge <= 99);
			AgingManager.Singleton.DEBUG_SetSimAge(s, validPercentPerAge ? percentAge : 0f);

			// Body Type / Weight information from the new System
			float fitness = dr.GetFloat("Fitness", -100f);

			float weight = dr.GetFloat("Weight", -100f);

			// -100 is the default returned for a missing cell, so these flags are false when a
			// column is absent. The shape is changed only when both values are present; a lone
			// fitness or weight leaves the body as it was.
			bool fitnessSet = (fitness != -100f);
			bool weightSet = (weight != -100f);

			// Force set the body shape based on the spreadsheet.
			if (fitnessSet && weightSet)
			{
				bool isValidFitness = (fitness >= 0) && (fitness <= 1);
				bool isValidWeight = (weight >= -1) && (weight <= 1);

				// Fitness must lie in 0 to 1 and weight in -1 to 1. If either is out of range,
				// both are replaced, so fitness 0.5 with weight 1.5 yields ForceSetBodyShape(0,
				// 0.25).
				if (isValidFitness && isValidWeight)
				{
					s.ForceSetBodyShape(weight, fitness);
				}
				else
				{
					s.ForceSetBodyShape(0f, 0.25f);
				}
			}

			// Gender Preference from the spreadsheet.
			string genderPref = dr.GetString("GenderPreference");

			// Matching is case-insensitive. "n" keeps the neutral preference set in
			// ResetSimDescriptionInformation, and any value other than n, m or f is ignored the
			// same way.
			switch (genderPref.ToLower())
			{
				case "n":
					break;

				case "m":
					s.InternalIncreaseGenderPreferenceMale();
					break;

				case "f":
					s.InternalIncreaseGenderPreferenceFemale();
					break;
			}

			string descriptionText = dr.GetString("Description");

			// An empty Description cell leaves the existing bio untouched.
			if (!string.IsNullOrEmpty(descriptionText))
			{
				s.Bio = descriptionText;
			}
		}

		/// <summary>
		/// Sets pregnancy and lifetime wish, the last attributes SetSimAttributes writes for a sim.
		/// </summary>
		static void FinalSetMiscellaneousSimDescriptionAttributes(XmlDbRow dr, SimDescription s, Dictionary<string, SimDescription> spreadsheetSimIdDictionary)
		{
			string firstName = s.FirstName;
			string lastName = s.LastName;

			float percentagePregnant = dr.GetFloat("PercentagePregnant");

			// Pregnancy starts only when PercentagePregnant is between 0 and 99 inclusive,
			// PregnancyPartner holds a unique ID present in the spreadsheet map, and both the sim
			// and that partner are instantiated. Any other combination leaves the sim as
			// ClearPregnancyData in ResetSimDescriptionInformation left it.
			if ((percentagePregnant >= 0) && (percentagePregnant <= 99))
			{
				string pregnantPartnerUniqueID = dr.GetString("PregnancyPartner");

				bool pregnant = ((pregnantPartnerUniqueID != null) && (pregnantPartnerUniqueID != string.Empty) && spreadsheetSimIdDictionary.ContainsKey(pregnantPartnerUniqueID));

				if (pregnant)
				{
					SimDescription partner = spreadsheetSimIdDictionary[pregnantPartnerUniqueID];

					Sim sim = s.CreatedSim;
					Sim partnerSim = partner.CreatedSim;

					if ((sim != null) && (partnerSim != null))
					{
						Pregnancy.Start(sim, partnerSim);

						// The percentage is scaled to hours and truncated. With a
						// kHoursOfPregnancy of 72, a value of 25 gives (int)(72 * 0.25) = 18, and
						// a value of 0 starts at hour 0.
						int hour = (int)(Pregnancy.kHoursOfPregnancy * (percentagePregnant * 0.01f));

						s.Pregnancy.SetHourOfPregnancy(hour);

						// Must be after the set hour, otherwise there is no way to get it to be at the correct progress.

						s.Pregnancy.Continue(sim, false);
					}
				}
			}

			DreamNames wish;
			// A missing or unparsable LifetimeWish reads as DreamNames.none and leaves the current
			// wish unchanged.
			dr.TryGetEnum("LifetimeWish", out wish, DreamNames.none);

			if (wish != DreamNames.none)
			{
				// That wish must be available to all.
				bool allowedWish = DreamsAndPromisesManager.sMajorWishes.ContainsKey((uint)wish);

				if (allowedWish)
				{
					s.LifetimeWish = (uint)wish;
				}
			}
		}

		/// <summary>
		/// Replaces all traits with the comma-separated Traits list, skipping names that do not
		/// parse. A trait whose CasGroup is 0 is added as hidden. Any other trait is added only if
		/// IsVisible, so a trait with a non-zero group that is not visible is dropped.
		/// </summary>
		static void SetSimTraits(XmlDbRow dr, string uniqueID, SimDescription s)
		{
			s.TraitManager.RemoveAllElements();

			List<string> traits = dr.GetStringList("Traits", ',');

			foreach (string traitString in traits)
			{
				TraitNames passedInTrait;

				if (ParserFunctions.TryParseEnum(traitString, out passedInTrait, TraitNames.Unknown))
				{
					Trait trait = TraitManager.GetTraitFromDictionary(passedInTrait);

					if (trait.CasGroup == 0)
					{
						s.TraitManager.AddHiddenElement(passedInTrait);
					}
					else if (trait.IsVisible)
					{
						s.TraitManager.AddElement(passedInTrait);
					}
				}
			}
		}

		/// <summary>
		/// Clears all skills, then reads Skills as space-separated pairs of name and level joined
		/// by a comma, so "X,5 Y,3" yields two skills. A pair without exactly one comma, such as
		/// "X" or "X,5,1", is skipped, as is an unknown skill name. An unparsable level leaves
		/// int.TryParse's 0, so "X,abc" adds the skill at level 0. An empty cell leaves the sim
		/// with no skills.
		/// </summary>
		static void SetSimSkills(XmlDbRow dr, string uniqueID, SimDescription s)
		{
			s.SkillManager.RemoveAllElements();

			string skillString = dr.GetString("Skills");

			if (string.IsNullOrEmpty(skillString))
			{
				return;
			}

			string[] skillPairs = skillString.Split(' ');

			foreach (string pair in skillPairs)
			{
				string[] values = pair.Split(',');

				if (values.Length == 2)
				{
					SkillNames parsedName;

					if (ParserFunctions.TryParseEnum(values[0], out parsedName, SkillNames.None))
					{
						SkillNames skillName = parsedName;

						int skillLevel;

						int.TryParse(values[1], out skillLevel);

						Skill skill = s.SkillManager.AddElement(skillName);

						skill.ForceSkillLevelUp(skillLevel);
					}
				}
			}
		}

		/// <summary>
		/// The current occupation is left and quit careers are cleared before anything is read, so
		/// an empty or unknown CareerName leaves the sim with no job. CareerLocation holds a rabbit
		/// hole's object id. The career is assigned only if one of the static career's locations is
		/// owned by that object; otherwise nothing is assigned and no career attributes are set.
		/// </summary>
		static void SetSimCareer(XmlDbRow dr, string uniqueID, SimDescription s)
		{
			if (s.CareerManager.Occupation != null)
			{
				s.CareerManager.Occupation.LeaveJob(false, Career.LeaveJobReason.kDebug);
			}

			s.CareerManager.QuitCareers.Clear();

			string occupationString = dr.GetString("CareerName");

			if (!string.IsNullOrEmpty(occupationString))
			{
				OccupationNames occupationName;

				if (ParserFunctions.TryParseEnum(occupationString, out occupationName, OccupationNames.Undefined))
				{
					Career staticCareer = CareerManager.GetStaticCareer(occupationName);

					ulong locationId = dr.GetUlong("CareerLocation");

					RabbitHole rabbit = GameObject.GetObject(new ObjectGuid(locationId)) as RabbitHole;

					CareerLocation location = null;

					foreach (CareerLocation branch in staticCareer.Locations)
					{
						if (branch.Owner == rabbit)
						{
							location = branch;
							break;
						}
					}

					if (location != null)
					{
						string levelString = dr.GetString("CareerBranch");
						int levelInt = dr.GetInt("CareerLevel");

						// CareerBranch selects the branch and CareerLevel indexes into its levels.
						// This lookup runs before the school check, so the row must name a branch
						// and index that exist in CareerLevels even for a school.
						CareerLevel level = staticCareer.CareerLevels[levelString][levelInt];

						// A school is assigned to the matched location directly and does not use
						// the looked-up level. Any other career is acquired through
						// AcquireOccupationParameters with the jump-start fields set to that
						// level.
						School isSchool = staticCareer as School;
						if (isSchool != null)
						{
							s.AssignSchool(location, true);
						}
						else
						{
							AcquireOccupationParameters parameters = new AcquireOccupationParameters(location, false, true);
							parameters.CharacterImportRequest = true;
							parameters.JumpStartJob = true;

							parameters.GiftPromotionAwards = true;
							parameters.JumpStartLevel = level;

							// This sets Highest Level Obtained as well during the Acquire Flow.
							s.AcquireOccupation(parameters);
						}

						SetSimCareerAttributes(dr, uniqueID, s, staticCareer, (isSchool != null));
					}
				}
			}
		}

		/// <summary>
		/// Reads the school or the occupation, depending on the flag, and does nothing if the sim
		/// has none. Performance is reset before the CareerPerformance value is added, so earlier
		/// performance is discarded first. The AgeWhenStartedRetiredJob age is applied only when it
		/// parses. Retire is called only when HasRetired is exactly 1, the parsed age is not Elder
		/// and the career is not a school.
		/// </summary>
		static void SetSimCareerAttributes(XmlDbRow dr, string uniqueID, SimDescription s, Career staticCareer, bool isSchool)
		{
			Career occupation = isSchool ? s.CareerManager.School : s.CareerManager.OccupationAsCareer;

			if (occupation != null)
			{
				// Is not necessary, however the tool did this already, this shouldnt hit on promote.
				occupation.ResetPerformance();

				float performance = dr.GetFloat("CareerPerformance");

				occupation.AddPerformance(performance);

				CASAgeGenderFlags age = CASAgeGenderFlags.None;
				string ageRetiredString = dr.GetString("AgeWhenStartedRetiredJob");

				if (ParserFunctions.TryParseEnum(ageRetiredString, out age, CASAgeGenderFlags.None))
				{
					// Invalid age handles properly of none.
					occupation.DebugSetAgeWhenJobFirstStarted(age);
				}

				bool hasRetired = (dr.GetInt("HasRetired") == 1);

				// If they are an Elder, the based data caste/celeb will retire, so leave him alone.
				if (hasRetired && (age != CASAgeGenderFlags.Elder) && !isSchool)
				{
					occupation.Retire();
				}
			}
		}

		/// <summary>
		/// Every mapped description has its genealogy and relationships removed before the table is
		/// read, so the table fully replaces them. For each even row whose ThisSimSpreadSheetID is
		/// mapped, every other mapped sim is looked up by using its unique ID as a column name. The
		/// count of friend-level states becomes that sim's CharismaStats.FriendSims.
		/// </summary>
		static void SetRelationships(XmlDbTable relationshipTable, Dictionary<string, SimDescription> simDictionary)
		{
			foreach (SimDescription simDescription in simDictionary.Values)
			{
				simDescription.Genealogy.ClearAllGenealogyInformation();
				Relationship.RemoveSimDescriptionRelationships(simDescription);
			}

			// Rows are read in pairs from row 0: each even row holds the relationship states for
			// one sim, and the row after it (i + 1) holds that sim's genealogy. A trailing row
			// with no partner row is left unread.
			for (int i = 0; i + 1 < relationshipTable.Rows.Count; i += 2)
			{
				string simA = relationshipTable.Rows[i].GetString("ThisSimSpreadSheetID");

				SimDescription descriptionA;
				if (simDictionary.TryGetValue(simA, out descriptionA))
				{
					int friends = 0;

					foreach (string key in simDictionary.Keys)
					{
						SimDescription descriptionB = simDictionary[key];

						if (descriptionA != descriptionB)
						{
							SetRelationshipAndGenealogy(relationshipTable, i, descriptionA, key, descriptionB, ref friends);
						}
					}

					descriptionA.CharismaStats.FriendSims = friends;
				}
			}
		}

		/// <summary>
		/// Row i holds the state from simA toward simB in column key, and row i + 1 holds the
		/// family link in the same column. Acquaintance and Neutral create nothing. Any other state
		/// gets or creates the relationship and forces it, and Friend, DatingSteadily and Spouse
		/// each add 1 to friends.
		/// </summary>
		static void SetRelationshipAndGenealogy(XmlDbTable relationshipTable, int i, SimDescription simA, string key, SimDescription simB, ref int friends)
		{
			LongTermRelationshipTypes ltrType = Relationship.GetLtrEnumValue(relationshipTable.Rows[i].GetString(key));

			if ((ltrType != LongTermRelationshipTypes.Acquaintance) && (ltrType != LongTermRelationshipTypes.Neutral))
			{
				Relationship rel = Relationship.Get(simA, simB, true);

				rel.ForceChangeState(ltrType);

				switch (ltrType)
				{
					case LongTermRelationshipTypes.Friend:
					case LongTermRelationshipTypes.DatingSteadily:
					case LongTermRelationshipTypes.Spouse:
						friends++;
						break;
				}
			}

			string genealogicalText = relationshipTable.Rows[i + 1].GetString(key);

			if (!string.IsNullOrEmpty(genealogicalText))
			{
				genealogicalText = genealogicalText.ToLower();

				// Matching is case-insensitive. "parentof" adds simB as a child of simA, and
				// "siblingof" and "spouseof" link the two. "childof" or any other text makes no
				// call from this row.
				switch (genealogicalText)
				{
					case "childof":
						break;

					case "parentof":
						simA.Genealogy.AddChild(simB.Genealogy);
						break;

					case "siblingof":
						simA.Genealogy.AddSibling(simB.Genealogy);
						break;

					case "spouseof":
						simA.Genealogy.Marry(simB.Genealogy);
						break;
				}
			}
		}

		/// <summary>
		/// Resets names and statistics for dead, townie and service NPC rows, in that order.
		/// Because they count as non-visible, this also sets their age to 0. It runs after the
		/// visible sims are fully set up.
		/// </summary>
		static void SetNonVisibleSimAttributes(XmlDbTable deadSims, XmlDbTable townieSims, XmlDbTable serviceNPCSims, Dictionary<string, SimDescription> simDictionary)
		{
			SetNonVisibleSimDescriptionInformation(deadSims, simDictionary);
			SetNonVisibleSimDescriptionInformation(townieSims, simDictionary);
			SetNonVisibleSimDescriptionInformation(serviceNPCSims, simDictionary);
		}

		static void SetNonVisibleSimDescriptionInformation(XmlDbTable table, Dictionary<string, SimDescription> simDictionary)
		{
			foreach (XmlDbRow dr in table.Rows)
			{
				string uniqueID = dr.GetString("SpreadSheetUniqueID");

				SimDescription s;

				// Rows whose unique ID is not mapped are skipped.
				if (simDictionary.TryGetValue(uniqueID, out s))
				{
					ResetSimDescriptionInformation(s, dr, false);
				}
			}
		}
		#endregion

		#region Information Import ExPort

		/// <summary>
		/// Null-description handler for the output pass; its empty body records nothing.
		/// </summary>
		static void NullSimDescriptionForOutput(ulong urnstoneObjectId, string deathType)
		{
		}

		/// <summary>
		/// Duplicate-ghost handler for the output pass; its empty body records nothing.
		/// </summary>
		static void DuplicateDeadSimDescriptionForOutput(ulong simDescriptionId, string name)
		{
		}

		/// <summary>
		/// Gathers the world's living and ghost descriptions and the urnstone count, then
		/// classifies each description. It checks them against the import file, fills the static
		/// career-location table and writes the visible and invisible exports. The ghost tally and
		/// the non-ghost household count are passed into the invisible export's summary.
		/// </summary>
		public static void OutputInfo(string worldImportXmlFile)
		{
			uint theUrnstoneCount;
			uint ghosts = 0;
			uint townies = 0;
			uint serviceNPCs = 0;
			uint regularDudes = 0;
			List<Sims3.Gameplay.CAS.Household> nonGhostHouseholds;
			Dictionary<ulong, SimDescription> descriptionDictionaryInTheWorld = new Dictionary<ulong, SimDescription>();
			GatherSimDescriptionsAndLogHouseholdInformation(descriptionDictionaryInTheWorld, out nonGhostHouseholds, out theUrnstoneCount);

			LogSimDescriptionInformation(descriptionDictionaryInTheWorld, ref ghosts, ref townies, ref serviceNPCs, ref regularDudes);

			CompareSimDescriptionsInWorldVersusImportSpreadsheet(worldImportXmlFile, descriptionDictionaryInTheWorld);

			OutputRabbitHoleBasedCareerLocationIds();

			StyledNotification.Format format = new StyledNotification.Format("WorldBuilderUtil Info log written to Worldbuilder.log (same directory as your game executables)", StyledNotification.NotificationStyle.kSystemMessage);
			StyledNotification.Show(format);

			ExportVisibleSimsToFile();

			ExportInvisibleSimsToFile((uint)nonGhostHouseholds.Count, (uint)descriptionDictionaryInTheWorld.Count, theUrnstoneCount, ghosts);
		}

		/// <summary>
		/// Adds the career locations of every RabbitHole object to sCareerLocationsInTheWorld.
		/// </summary>
		static void OutputRabbitHoleBasedCareerLocationIds()
		{
			RabbitHole[] rabbitHoles = Queries.GetObjects<RabbitHole>();

			foreach (RabbitHole rabbitHole in rabbitHoles)
			{
				UpdateCareerLocationsInWorld(rabbitHole);
			}
		}

		/// <summary>
		/// Rabbit holes with no CareerLocations map are skipped. Each location adds its owner's
		/// object id under the occupation key without duplicates, so two rabbit holes offering one
		/// occupation give one key with two ids.
		/// </summary>
		static void UpdateCareerLocationsInWorld(RabbitHole rabbitHole)
		{
			Dictionary<ulong, CareerLocation> locationsForRabbitHole = rabbitHole.CareerLocations;

			if (locationsForRabbitHole != null)
			{
				foreach (KeyValuePair<ulong, CareerLocation> pair in locationsForRabbitHole)
				{
					if (sCareerLocationsInTheWorld == null)
					{
						sCareerLocationsInTheWorld = new Dictionary<ulong, List<ulong>>();
					}

					List<ulong> locationIds;

					ulong occupation = pair.Key;
					ulong locationId = pair.Value.Owner.ObjectId.Value;

					if (sCareerLocationsInTheWorld.TryGetValue(occupation, out locationIds))
					{
						if (locationIds.Contains(locationId) == false)
						{
							locationIds.Add(locationId);
						}
					}
					else
					{
						locationIds = new List<ulong>();
						locationIds.Add(locationId);
						sCareerLocationsInTheWorld.Add(occupation, locationIds);
					}
				}
			}
		}

		/// <summary>
		/// Returns false for a null file name or missing tabs. Otherwise it copies the world map
		/// and removes from the copy every description the spreadsheet maps to, which leaves the
		/// world descriptions that no row names. It returns true whenever the tables could be read.
		/// SetupDictionaries gathers world data afresh rather than reading the passed map.
		/// </summary>
		static bool CompareSimDescriptionsInWorldVersusImportSpreadsheet(string worldImportXmlFile, Dictionary<ulong, SimDescription> originalDescriptionDictionaryInWorld)
		{
			if (worldImportXmlFile == null)
			{
				return false;
			}

			XmlDbTable simTable;
			XmlDbTable deadSimTable;
			XmlDbTable townieSimTable;
			XmlDbTable householdTable;
			XmlDbTable serviceNPCTable;
			XmlDbTable relationshipTable;

			if (SetupTables(worldImportXmlFile, out simTable, out deadSimTable, out townieSimTable, out serviceNPCTable, out relationshipTable, out householdTable) == false)
			{
				return false;
			}

			Dictionary<ulong, SimDescription> colorfulDescriptions = new Dictionary<ulong, SimDescription>(originalDescriptionDictionaryInWorld);

			Dictionary<ulong, Sims3.Gameplay.CAS.Household> householdDictionary;
			Dictionary<ulong, SimDescription> descriptionDictionary;
			Dictionary<string, SimDescription> simDictionary;

			SetupDictionaries(simTable, deadSimTable, townieSimTable, serviceNPCTable, out householdDictionary, out descriptionDictionary, out simDictionary);

			foreach (string uniqueId in simDictionary.Keys)
			{
				if (colorfulDescriptions.ContainsValue(simDictionary[uniqueId]))
				{
					colorfulDescriptions.Remove(simDictionary[uniqueId].SimDescriptionId);
				}
			}

			return true;
		}

		/// <summary>
		/// Fills the map with living descriptions and then ghosts, keeping the first entry for each
		/// id. It outputs the non-ghost households and the number of Urnstone objects. For each
		/// household it builds a text line with name, id, member count and localization flags.
		/// </summary>
		static void GatherSimDescriptionsAndLogHouseholdInformation(Dictionary<ulong, SimDescription> descriptionDictionaryInTheWorld, out List<Sims3.Gameplay.CAS.Household> nonGhostHouseholds, out uint urnstones)
		{
			List<SimDescription> descriptions = GetNonGhostSimDescriptions(out nonGhostHouseholds);

			foreach (SimDescription description in descriptions)
			{
				// Not going to manufacture duplicates here or anything.
				if (descriptionDictionaryInTheWorld.ContainsKey(description.SimDescriptionId) == false)
				{
					descriptionDictionaryInTheWorld[description.SimDescriptionId] = description;
				}
			}

			foreach (Sims3.Gameplay.CAS.Household household in nonGhostHouseholds)
			{
				StringBuilder line = new StringBuilder();

				line.AppendFormat("HouseName: {0},", household.Name);
				line.AppendFormat("Household ID: {0},", household.HouseholdId);
				line.AppendFormat("Member Strength: {0},", household.NumMembers);

				// LOCALIZATION
				if (household.NameUnlocalized != null)
				{
					line.AppendFormat("Name: {0},", household.NameUnlocalized);

					line.AppendFormat("NameLocalized: {0},", Localization.HasLocalizationString(household.NameUnlocalized));
				}

				// LOCALIZATION
				if (household.BioTextUnlocalized != null)
				{
					line.AppendFormat("BioText: {0},", household.BioTextUnlocalized);

					line.AppendFormat("BioTextLocalized: {0}", Localization.HasLocalizationString(household.BioTextUnlocalized));
				}
			}

			urnstones = Queries.CountObjects<Urnstone>();

			List<SimDescription> ghostDescriptions = GetGhostSimDescriptions(NullSimDescriptionForOutput, DuplicateDeadSimDescriptionForOutput);
			foreach (SimDescription description in ghostDescriptions)
			{
				if (descriptionDictionaryInTheWorld.ContainsKey(description.SimDescriptionId) == false)
				{
					descriptionDictionaryInTheWorld[description.SimDescriptionId] = description;
				}
			}
		}

		/// <summary>
		/// Each description falls into exactly one class, checked in this order: an instantiated
		/// ghost, a member of a service NPC household, a member of a household without a LotHome,
		/// and otherwise "Regular Dude". A description whose Household is null fails both household
		/// tests and is counted as a regular dude. The matching counter is incremented through its
		/// ref argument.
		/// </summary>
		static void LogSimDescriptionInformation(Dictionary<ulong, SimDescription> descriptionDict, ref uint ghosts, ref uint townies, ref uint serviceNPCs, ref uint regularDudes)
		{
			foreach (SimDescription def in descriptionDict.Values)
			{
				string householdId = def.Household != null ? def.Household.HouseholdId.ToString() : "null";

				string type;

				string comments = "None";

				if (def.CreatedSim != null && def.CreatedSim.WorldBuilderDeath != null)
				{
					ghosts++;

					type = "Ghost";
				}
				else if (def.Household != null && def.Household.IsServiceNpcHousehold)
				{
					serviceNPCs++;

					type = "Service NPC";

					if (def.CreatedByService != null)
					{
						comments = def.CreatedByService.ServiceType.ToString();
					}
				}
				else if (def.Household != null && def.Household.LotHome == null)
				{
					townies++;

					type = "Townie";
				}
				else
				{
					regularDudes++;

					type = "Regular Dude";
				}

				StringBuilder line = new StringBuilder();

				line.AppendFormat("Sim Name: {0},", def.FullName);
				line.AppendFormat("Sim Description ID: {0},", def.SimDescriptionId);
				line.AppendFormat("Household: {0},", householdId);
				line.AppendFormat("Class: {0},", type);
				line.AppendFormat("Comments: {0},", comments);
				line.AppendFormat("Age: {0},", def.Age);

				// Localization
				if (def.FirstNameUnlocalized != null)
				{
					line.AppendFormat("FirstName: {0},", def.FirstNameUnlocalized);

					line.AppendFormat("FirstNameLocalized: {0},", Localization.HasLocalizationString(def.FirstNameUnlocalized));
				}

				// Localization
				if (def.LastNameUnlocalized != null)
				{
					line.AppendFormat("LastName: {0},", def.LastNameUnlocalized);

					line.AppendFormat("LastNameLocalized: {0},", Localization.HasLocalizationString(def.LastNameUnlocalized));
				}

				// Localization
				if (def.BioUnlocalized != null)
				{
					line.AppendFormat("Bio: {0},", def.BioUnlocalized);

					line.AppendFormat("BioLocalized: {0}", Localization.HasLocalizationString(def.BioUnlocalized));
				}
			}
		}

		/// <summary>
		/// CreateExportFile reports a version through its out argument; when it is 0, nothing is
		/// written. Sims are exported from a copy of LotManager.Actors sorted by household name, so
		/// LotManager.Actors keeps its own order. Every non-ghost household follows.
		/// </summary>
		static void ExportVisibleSimsToFile()
		{
			uint version = 0;

			string fileName = Simulator.CreateExportFile(out version, "Character");

			if (version != 0)
			{
				CustomXmlWriter writer = new CustomXmlWriter(version);

				writer.WriteStartDocument();
				writer.WriteStartElement("CharacterExport");
				List<Sims3.Gameplay.Actors.Sim> actors = new List<Sims3.Gameplay.Actors.Sim>(LotManager.Actors);
				actors.Sort((Sims3.Gameplay.Actors.Sim x, Sims3.Gameplay.Actors.Sim y) => {
					return x.Household.Name.CompareTo(y.Household.Name);
				});
				foreach (Sims3.Gameplay.Actors.Sim sim in actors)
				{
					sim.CharacterExport(writer);
				}

				List<Sims3.Gameplay.CAS.Household> nonGhostHouseholds = GetNonGhostOnlyHouseholds();
				foreach (Sims3.Gameplay.CAS.Household h in nonGhostHouseholds)
				{
					h.CharacterExport(writer);
				}

				writer.WriteEndElement();
				writer.WriteEndDocument();

				StyledNotification.Format format = new StyledNotification.Format("Visible sim export written to '" + fileName + "'.", StyledNotification.NotificationStyle.kSystemMessage);
				StyledNotification.Show(format);
			}
		}

		/// <summary>
		/// Uses the same version gate. Writes an OverallInformation block with the passed counts
		/// plus the current number of instantiated actors. A CharacterExport block follows, listing
		/// each member's full name, instantiation state, service details for service NPC
		/// households, and traits through DnPExport.
		/// </summary>
		static void ExportInvisibleSimsToFile(uint households, uint simDescriptionCount, uint urnstones, uint ghosts)
		{
			uint version = 0;

			string fileName = Simulator.CreateExportFile(out version, "Character");

			if (version != 0)
			{
				CustomXmlWriter writer = new CustomXmlWriter(version);

				writer.WriteStartDocument();
				writer.WriteStartElement("OverallInformation");
				writer.WriteElementString("NumberOfHouseholds", households.ToString());
				writer.WriteElementString("NumberOfInstantiatedSims", LotManager.Actors.Count.ToString());
				writer.WriteElementString("NumberOfSimDescriptions", simDescriptionCount.ToString());
				writer.WriteElementString("NumberOfUrnstones", urnstones.ToString());
				writer.WriteElementString("NumberOfGhosts", ghosts.ToString());
				writer.WriteEndElement();

				writer.WriteStartElement("CharacterExport");

				// sHouseholdList is walked directly, so every household without a LotHome is
				// written, including ones whose members are all ghosts.
				foreach (Sims3.Gameplay.CAS.Household household in Sims3.Gameplay.CAS.Household.sHouseholdList)
				{
					if ((household != null) && (household.LotHome == null))
					{
						writer.WriteStartElement("Household");
						writer.WriteElementString("Name", household.Name);
						writer.WriteElementString("Biography", household.BioText);
						writer.WriteElementString("Funds", household.FamilyFunds.ToString());

						writer.WriteStartElement("Members");
						foreach (SimDescription description in household.AllSimDescriptions)
						{
							writer.WriteStartElement("Sim");
							writer.WriteElementString("FullName", description.FullName);
							writer.WriteElementString("IsInstantiated", (description.CreatedSim != null) ? "true" : "false");

							if (household.IsServiceNpcHousehold)
							{
								writer.WriteElementString("Service", (description.CreatedByService != null) ? (description.CreatedByService.ServiceType.ToString()) : ("None! (ERROR condition)"));
								writer.WriteElementString("CurrentlyServing", (description.Service != null) ? "true" : "false");
							}

							description.TraitManager.DnPExport(writer);

							writer.WriteEndElement();
						}
						writer.WriteEndElement();

						writer.WriteEndElement();
					}
				}

				writer.WriteEndElement();

				writer.WriteEndDocument();

				StyledNotification.Format format = new StyledNotification.Format("Invisible sim export written to '" + fileName + "'.", StyledNotification.NotificationStyle.kSystemMessage);
				StyledNotification.Show(format);
			}
		}

		#endregion

		#region GameLoad Cheat Commands
		/// <summary>
		/// Runs only when the environment has the edit-in-game mode switch. Consistency setup and
		/// the delayed notification run only if the XML tables load. The dictionaries and the
		/// services on every non-world lot are cleared either way. An exception thrown inside the
		/// try is caught and shown as a notification with its message instead of reaching the
		/// caller.
		/// </summary>
		public static void NukeCruftySimsDescriptionsAndHouseholds()
		{
			if (!Sims3.SimIFace.Environment.HasEditInGameModeSwitch)
			{
				return;
			}

			try
			{
				if (CharacterImportOnGameLoad.SetupXmlTables())
				{
					CharacterImportOnGameLoad.PerformInitialSetupAndVerifyConsistency();

					ShowDelayedNotification("Kaboom! nukecruftysims is done. Please ensure that the game loads fine before checking in.");
				}

				CharacterImportOnGameLoad.ClearAllDictionaries();

				foreach (Lot lot in LotManager.AllLots)
				{
					if (!lot.IsWorldLot)
					{
						Services.ClearServicesForLot(lot);
					}
				}
			}
			catch (Exception e)
			{
				StyledNotification.Format format = new StyledNotification.Format("nukecruftysims did not finish: " + e.Message, StyledNotification.NotificationStyle.kSystemMessage);
				StyledNotification.Show(format);
			}
		}

		/// <summary>
		/// Applies the outfits only when CharacterImportOnGameLoad loads its XML tables.
		/// </summary>
		public static void ApplyPlumbotOutifts()
		{
			if (CharacterImportOnGameLoad.SetupXmlTables())
			{
				CharacterImportOnGameLoad.ApplyPlumbotOutfits();
			}
		}

		/// <summary>
		/// Runs PetPoolManager.FixupPools only when GameUtils reports ProductVersion.EP5 as
		/// installed.
		/// </summary>
		public static void FixupPetPools()
		{
			if (GameUtils.IsInstalled(ProductVersion.EP5))
			{
				PetPoolManager.FixupPools();
			}
		}

		/// <summary>
		/// Wraps the message in a NotificationHelper and schedules its
		/// ShowNotificationAndLogCharacterImportSummary to run once, after 5 seconds of clock time.
		/// </summary>
		public static void ShowDelayedNotification(string message)
		{
			NotificationHelper notificationHelper = new NotificationHelper(message);
			OneShotFunctionTask task = new OneShotFunctionTask(new Function(notificationHelper.ShowNotificationAndLogCharacterImportSummary), StopWatch.TickStyles.ClockTime, 5f);
			Simulator.AddObject(task);
		}

		#endregion
	}
}
