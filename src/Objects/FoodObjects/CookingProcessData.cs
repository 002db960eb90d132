/*
 * Maps named cooking processes to an ordered list of steps and the type of appliance that does the
 * main cooking, and reads a recipe's sheet to choose which processes it supports. Appliance types
 * are first registered per CookingTarget. InitCookingProcesses then builds the shared
 * sAllCookingProcesses table from them, so the fridge, grill, stove and microwave targets must all
 * be registered before it runs. Each instance reads one sheet: its first row fills the shared
 * model and material set, and any row may add a process, from which the UsesA flags are set.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;

namespace Sims3.Gameplay.Objects.FoodObjects
{
    public class CookingProcessData
    {
        private const string kNoPrep = "No Prep";

        private const string kGrill = "Grill";

        private const string kBake = "Bake";

        private const string kJustCuttingBoard = "Just Cutting Board";

        private const string kFryBroil = "Fry/Broil";

        private const string kMixBake = "Mix, Bake";

        private const string kFry = "Fry";

        private const string kMixFryBroil = "Mix, Fry/Broil";

        private const string kMixFry = "Mix, Fry";

        private const string kCookInPot = "Cook in Pot";

        private const string kJustMix = "Just Mix in Big Bowl";

        private const string kMicrowave = "Microwave";

        private const string kMicrowaveBigBowl = "Microwave in Big Bowl";

        private const string kMicrowaveOnPlate = "Microwave on Plate";

        /// <summary>
        /// Dictionary.Add throws if the same target is registered twice, so
        /// UnregisterCookingTargetType must run before a target is registered again.
        /// </summary>
        public static void RegisterCookingTargetType(CookingTarget target, Type type)
		{
			CookingProcessData.sCookingTargetTypes.Add(target, type);
		}

	    /// <summary>
	    /// Removing a target that is not registered does nothing, but any lookup of a removed
	    /// target in InitCookingProcesses or SetUsedObjects then throws.
	    /// </summary>
	    public static void UnregisterCookingTargetType(CookingTarget target)
		{
			CookingProcessData.sCookingTargetTypes.Remove(target);
		}

	    /// <summary>
	    /// Builds a new table on each call, replacing any earlier one. Its keys are matched exactly
	    /// against the Cooking_Processes column in LoadRow.
	    /// </summary>
	    public static void InitCookingProcesses()
		{
			CookingProcessData.sAllCookingProcesses = new Dictionary<string, CookingStepsAndTargetPair>();
			// Processes that cook nothing, such as this one, use the fridge type, so
			// SetUsedObjects sets no appliance flag for them.
			CookingProcessData.sAllCookingProcesses.Add("No Prep", new CookingStepsAndTargetPair(CookingProcessData.sCookingTargetTypes[CookingTarget.kFridgeType], new List<CookingStep>(new CookingStep[]
			{
				CookingStep.Done
			})));
			CookingProcessData.sAllCookingProcesses.Add("Grill", new CookingStepsAndTargetPair(CookingProcessData.sCookingTargetTypes[CookingTarget.kGrillType], new List<CookingStep>(new CookingStep[]
			{
				CookingStep.PrepOnCuttingBoard,
				CookingStep.PutInFoodTray,
				CookingStep.CookOnGrill
			})));
			CookingProcessData.sAllCookingProcesses.Add("Bake", new CookingStepsAndTargetPair(CookingProcessData.sCookingTargetTypes[CookingTarget.kStoveType], new List<CookingStep>(new CookingStep[]
			{
				CookingStep.PrepOnCuttingBoard,
				CookingStep.PutInBakingTray,
				CookingStep.CookInOven
			})));
			CookingProcessData.sAllCookingProcesses.Add("Just Cutting Board", new CookingStepsAndTargetPair(CookingProcessData.sCookingTargetTypes[CookingTarget.kFridgeType], new List<CookingStep>(new CookingStep[]
			{
				CookingStep.PrepOnCuttingBoard
			})));
			// The Fry/Broil variants end in CookOnStoveWithChanceOfOven rather than CookOnStove,
			// though both use the stove type.
			CookingProcessData.sAllCookingProcesses.Add("Fry/Broil", new CookingStepsAndTargetPair(CookingProcessData.sCookingTargetTypes[CookingTarget.kStoveType], new List<CookingStep>(new CookingStep[]
			{
				CookingStep.PrepOnCuttingBoard,
				CookingStep.PutInFryingPan,
				CookingStep.CookOnStoveWithChanceOfOven
			})));
			CookingProcessData.sAllCookingProcesses.Add("Fry", new CookingStepsAndTargetPair(CookingProcessData.sCookingTargetTypes[CookingTarget.kStoveType], new List<CookingStep>(new CookingStep[]
			{
				CookingStep.PrepOnCuttingBoard,
				CookingStep.PutInFryingPan,
				CookingStep.CookOnStove
			})));
			CookingProcessData.sAllCookingProcesses.Add("Mix, Fry/Broil", new CookingStepsAndTargetPair(CookingProcessData.sCookingTargetTypes[CookingTarget.kStoveType], new List<CookingStep>(new CookingStep[]
			{
				CookingStep.PrepOnCuttingBoard,
				CookingStep.StirInBowl,
				CookingStep.PutInFryingPan,
				CookingStep.CookOnStoveWithChanceOfOven
			})));
			CookingProcessData.sAllCookingProcesses.Add("Mix, Fry", new CookingStepsAndTargetPair(CookingProcessData.sCookingTargetTypes[CookingTarget.kStoveType], new List<CookingStep>(new CookingStep[]
			{
				CookingStep.PrepOnCuttingBoard,
				CookingStep.StirInBowl,
				CookingStep.PutInFryingPan,
				CookingStep.CookOnStove
			})));
			CookingProcessData.sAllCookingProcesses.Add("Mix, Bake", new CookingStepsAndTargetPair(CookingProcessData.sCookingTargetTypes[CookingTarget.kStoveType], new List<CookingStep>(new CookingStep[]
			{
				CookingStep.PrepOnCuttingBoard,
				CookingStep.StirInBowl,
				CookingStep.PutInBakingTray,
				CookingStep.CookInOven
			})));
			CookingProcessData.sAllCookingProcesses.Add("Cook in Pot", new CookingStepsAndTargetPair(CookingProcessData.sCookingTargetTypes[CookingTarget.kStoveType], new List<CookingStep>(new CookingStep[]
			{
				CookingStep.PrepOnCuttingBoard,
				CookingStep.StirInBowl,
				CookingStep.PutInPot,
				CookingStep.CookOnStove
			})));
			CookingProcessData.sAllCookingProcesses.Add("Just Mix in Big Bowl", new CookingStepsAndTargetPair(CookingProcessData.sCookingTargetTypes[CookingTarget.kFridgeType], new List<CookingStep>(new CookingStep[]
			{
				CookingStep.PrepOnCuttingBoard,
				CookingStep.StirInBowl
			})));
			// Among the microwave processes, only this one lacks PrepOnCuttingBoard, so it alone
			// leaves UsesACounter unset.
			CookingProcessData.sAllCookingProcesses.Add("Microwave", new CookingStepsAndTargetPair(CookingProcessData.sCookingTargetTypes[CookingTarget.kMicrowaveType], new List<CookingStep>(new CookingStep[]
			{
				CookingStep.Microwave
			})));
			CookingProcessData.sAllCookingProcesses.Add("Microwave in Big Bowl", new CookingStepsAndTargetPair(CookingProcessData.sCookingTargetTypes[CookingTarget.kMicrowaveType], new List<CookingStep>(new CookingStep[]
			{
				CookingStep.PrepOnCuttingBoard,
				CookingStep.StirInBowl,
				CookingStep.Microwave
			})));
			CookingProcessData.sAllCookingProcesses.Add("Microwave on Plate", new CookingStepsAndTargetPair(CookingProcessData.sCookingTargetTypes[CookingTarget.kMicrowaveType], new List<CookingStep>(new CookingStep[]
			{
				CookingStep.PrepOnCuttingBoard,
				CookingStep.PutOnPlateServing,
				CookingStep.Microwave
			})));
		}

		/// <summary>
		/// Clears the table without nulling it, so later LoadRow calls find no keys and add nothing
		/// until InitCookingProcesses runs again.
		/// </summary>
		public static void ShutdownCookingProcesses()
		{
			CookingProcessData.sAllCookingProcesses.Clear();
		}

		/// <summary>
		/// Requires InitCookingProcesses to have run, since LoadRow reads sAllCookingProcesses. The
		/// first row goes to both LoadFirstRow and LoadRow, so it can also name a process. An empty
		/// sheet leaves the set unchanged and the list empty.
		/// </summary>
		public CookingProcessData(XmlDbTable sheet, RecipeModelAndMaterialSet modelsAndMaterials)
		{
			bool firstRow = false;
			foreach (XmlDbRow row in sheet.Rows)
			{
				if (!firstRow)
				{
					LoadFirstRow(row, modelsAndMaterials);
					firstRow = true;
				}
				LoadRow(row);
			}
		}

		/// <summary>
		/// Each field is read only when its Load_ flag column is non-empty and otherwise keeps what
		/// it held; lists are split on commas.
		/// </summary>
		private void LoadFirstRow(XmlDbRow row, RecipeModelAndMaterialSet modelsAndMaterials)
		{
			if (row.GetIsNonEmpty("Load_Models"))
			{
				modelsAndMaterials.CookingProcessModels = row.GetStringList("Models", ',');
			}
			if (row.GetIsNonEmpty("Load_Pot_Materials"))
			{
				modelsAndMaterials.PotMaterials = row.GetStringList("Pot_Materials", ',');
			}
			// The all-materials flag wins: the single Large_Bowl_Material is read only when
			// Load_All_Large_Bowl_Materials is empty.
			if (row.GetIsNonEmpty("Load_All_Large_Bowl_Materials"))
			{
				modelsAndMaterials.LargeBowlMaterials = row.GetStringList("Large_Bowl_Materials", ',');
			}
			else if (row.GetIsNonEmpty("Load_Large_Bowl_Material"))
			{
				modelsAndMaterials.LargeBowlMaterials = new List<string>();
				modelsAndMaterials.LargeBowlMaterials.Add(row.GetString("Large_Bowl_Material"));
			}
			if (row.GetIsNonEmpty("Load_Grill_Models"))
			{
				modelsAndMaterials.GrillModels = row.GetStringList("Grill_Models", ',');
			}
			if (row.GetIsNonEmpty("Load_PlateServing_Model"))
			{
				modelsAndMaterials.PlateServingModel = row.GetString("PlateServing_Model");
			}
		}

		private void LoadRow(XmlDbRow row)
		{
			string type = row.GetString("Cooking_Processes");
			// A row adds a process only if it names one, marks it supported and the name is in the
			// table; a repeated name adds the same pair again.
			if (!(type == string.Empty) && row.GetIsNonEmpty("Supported_Processes") && CookingProcessData.sAllCookingProcesses.ContainsKey(type))
			{
				// The pair added is the shared table entry, so changing its Steps would affect
				// every recipe that uses it.
				this.OrderOfStepsList.Add(CookingProcessData.sAllCookingProcesses[type]);
				this.SetUsedObjects(CookingProcessData.sAllCookingProcesses[type]);
			}
		}

		/// <summary>
		/// The flags are only ever set and never cleared, so they accumulate over all rows, and the
		/// appliance check picks at most one flag per process by exact Type. For example,
		/// "Microwave on Plate" sets UsesAMicrowave and UsesACounter, while "Microwave" sets only
		/// UsesAMicrowave.
		/// </summary>
		private void SetUsedObjects(CookingStepsAndTargetPair pair)
		{
			if (pair.PrimaryCookObjectType == CookingProcessData.sCookingTargetTypes[CookingTarget.kStoveType])
			{
				this.UsesAStove = true;
			}
			else if (pair.PrimaryCookObjectType == CookingProcessData.sCookingTargetTypes[CookingTarget.kMicrowaveType])
			{
				this.UsesAMicrowave = true;
			}
			else if (pair.PrimaryCookObjectType == CookingProcessData.sCookingTargetTypes[CookingTarget.kGrillType])
			{
				this.UsesAGrill = true;
			}
			if (pair.Steps.Contains(CookingStep.PrepOnCuttingBoard))
			{
				this.UsesACounter = true;
			}
		}

		public static Dictionary<string, CookingStepsAndTargetPair> sAllCookingProcesses = null;

		public List<CookingStepsAndTargetPair> OrderOfStepsList = new List<CookingStepsAndTargetPair>();

		public string ThingToRemoveFromFridge = string.Empty;

		public bool UsesAStove;

		public bool UsesAGrill;

		public bool UsesACounter;

		public bool UsesAMicrowave;

		private static Dictionary<CookingTarget, Type> sCookingTargetTypes = new Dictionary<CookingTarget, Type>();
	}
}
