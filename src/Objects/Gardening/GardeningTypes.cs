/*
 * Defines the gardening value sets (growth regions and thresholds, plant growth state, health,
 * height, rarity, disclosure and soil dampness). It also declares contracts for harvestable items
 * and for objects that can feed an omni plant. Several enums give extra names to existing values,
 * so two different names may compare equal.
 */
using Sims3.SimIFace;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.UI;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Objects.FireFightingObjects;
using Sims3.SimIFace.BuildBuy;
using Sims3.Gameplay.Objects.Environment;
using Sims3.UI.CAS;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;

namespace Sims3.Gameplay.Objects.Gardening
{
	public enum GrowthPerformanceRegion : int
	{
		Average = 0,
		Good = 1,
		Great = 2,
	}

	/// <summary>
	/// Two thresholds separate the three GrowthPerformanceRegion values: AverageToGood lies between
	/// Average and Good, and GoodToGreat lies between Good and Great.
	/// </summary>
	public enum GrowthPerformanceThreshold : int
	{
		AverageToGood = 0,
		GoodToGreat = 1,
	}

	public interface IHarvestable : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{

		// Properties
		string Key { get; }

		bool IsSeed { get; }


		// Methods
		Quality GetQuality();
	}

	[Persistable()]
	public interface IOmniPlantFeedable : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{

		// Methods

		bool IsFeedable();
		IGameObject CloneForOmniPlant();
	}

	/// <summary>
	/// Seed is an alias of Planted; both are 0, so a switch can list only one of them.
	/// </summary>
	public enum PlantGrowthState : int
	{
		Planted = 0,
		Mycelium = 1,
		Sprout = 2,
		Growing = 3,
		Mature = 4,
		Harvest = 5,
		Seed = Planted
	}

	public enum PlantHealth : int
	{
		Healthy = 0,
		Wilted = 1,
	}

	public enum PlantHeight : int
	{
		Low = 0,
		Medium = 1,
		High = 2,
		// Names the gardening animation uses for the same heights (e.g. building a snowman).
		ShortFacingCamera = Low,
		Tall = High,
	}

	public enum PlantRarity : int
	{
		Common = 0,
		Uncommon = 1,
		Rare = 2,
		Special = 3,
		kCommon = Common
	}

	/// <summary>
	/// Only two values exist. Whole, MarkAsSeedDisclosure and Exposed are all 0, while Hidden,
	/// Undiscovered, UnknownSeedDisclosure and Concealed are all 1.
	/// </summary>
	public enum PlayerDisclosure : int
	{
		Exposed = 0,
		Concealed = 1,
		Whole = Exposed,
		MarkAsSeedDisclosure = Exposed,
		Hidden = Concealed,
		Undiscovered = Concealed,
		UnknownSeedDisclosure = Concealed
	}

	public enum SoilDampness : int
	{
		Dry = 0,
		Neutral = 1,
		Wet = 2,
	}
}
