/*
 * Declares the value sets shared in the ObjectComponents namespace: part areas, pile sizes,
 * planting sources, portal kinds and restrictions, relic cultures and textures, sit directions and
 * styles, surface flags, triggers, upgrades and upgrade results. The enums only name values and
 * carry no behavior. Several fix their underlying type to uint or byte, so every stored value must
 * fit that type; for example, an Upgrade can never exceed 255.
 */
using System;
using Sims3.SimIFace;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Environment;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Pools;
using Sims3.UI.Hud;
using Sims3.UI;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Misc;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Objects.Entertainment;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Objects.Insect;
using Sims3.Gameplay.ActiveCareer;

namespace Sims3.Gameplay.ObjectComponents
{
	/// <summary>
	/// The first eight names cover fixed areas. After them, Part_n equals n + 8, so Part_0 is 8,
	/// Part_10 is 18 and Part_63 is 71. That gives 64 numbered parts with no gaps.
	/// </summary>
	public enum PartArea : int
	{
		Left = 0,
		Right = 1,
		Middle = 2,
		Top = 3,
		Bottom = 4,
		SitLeft = 5,
		SitRight = 6,
		SitMiddle = 7,
		Part_0 = 8,
		Part_1 = 9,
		Part_2 = 10,
		Part_3 = 11,
		Part_4 = 12,
		Part_5 = 13,
		Part_6 = 14,
		Part_7 = 15,
		Part_8 = 16,
		Part_9 = 17,
		Part_10 = 18,
		Part_11 = 19,
		Part_12 = 20,
		Part_13 = 21,
		Part_14 = 22,
		Part_15 = 23,
		Part_16 = 24,
		Part_17 = 25,
		Part_18 = 26,
		Part_19 = 27,
		Part_20 = 28,
		Part_21 = 29,
		Part_22 = 30,
		Part_23 = 31,
		Part_24 = 32,
		Part_25 = 33,
		Part_26 = 34,
		Part_27 = 35,
		Part_28 = 36,
		Part_29 = 37,
		Part_30 = 38,
		Part_31 = 39,
		Part_32 = 40,
		Part_33 = 41,
		Part_34 = 42,
		Part_35 = 43,
		Part_36 = 44,
		Part_37 = 45,
		Part_38 = 46,
		Part_39 = 47,
		Part_40 = 48,
		Part_41 = 49,
		Part_42 = 50,
		Part_43 = 51,
		Part_44 = 52,
		Part_45 = 53,
		Part_46 = 54,
		Part_47 = 55,
		Part_48 = 56,
		Part_49 = 57,
		Part_50 = 58,
		Part_51 = 59,
		Part_52 = 60,
		Part_53 = 61,
		Part_54 = 62,
		Part_55 = 63,
		Part_56 = 64,
		Part_57 = 65,
		Part_58 = 66,
		Part_59 = 67,
		Part_60 = 68,
		Part_61 = 69,
		Part_62 = 70,
		Part_63 = 71,
	}

	/// <summary>
	/// Values rise with size from 0 to 3, so comparing two sizes numerically matches the order of
	/// their names.
	/// </summary>
	public enum PileTuningSizes : int
	{
		kVerySmallSize = 0,
		kSmallSize = 1,
		kLargeSize = 2,
		kVeryLargeSize = 3,
	}

	public enum PlantInteractionType : int
	{
		FromInventory = 0,
		FromInventoryPlantMany = 1,
		FromWorldPlantHere = 2,
	}

	public enum PortalObjectType : int
	{
		RouteThroughPortalObject = 0,
		AnimateThroughPortalObject = 1,
	}

	/// <summary>
	/// The named values are powers of two, so DoorRestriction | RoomRestriction gives 6, which has
	/// no name of its own. The value 1 is not named.
	/// </summary>
	public enum PortalRestriction : int
	{
		None = 0,
		DoorRestriction = 2,
		RoomRestriction = 4,
	}

	/// <summary>
	/// The underlying type is uint, so InvalidWorld at 4294967295 equals uint.MaxValue.
	/// CurrentWorld at 99 sits apart from the 0 to 2 run of named cultures.
	/// </summary>
	public enum RelicCultureType : uint
	{
		Egypt = 0,
		China = 1,
		France = 2,
		CurrentWorld = 99,
		InvalidWorld = 4294967295,
	}

	/// <summary>
	/// Towards at 5 follows the five compass names. Those run 0 to 4 in the order N, NE, NW, E, W
	/// rather than around the compass.
	/// </summary>
	public enum SitDirection : int
	{
		N = 0,
		NE = 1,
		NW = 2,
		E = 3,
		W = 4,
		Towards = 5
	}

	public enum SitStyle : int
	{
		Dining = 0,
		Living = 1,
		Stool = 2,
	}

	/// <summary>
	/// Marked Flags with one bit per surface. A surface that allows both eating and prep stores
	/// Eating | Prep = 2 + 4 = 6, and None at 0 means no bit is set.
	/// </summary>
	[Flags()]
	public enum SurfaceType : int
	{
		None = 0,
		Normal = 1,
		Eating = 2,
		Prep = 4,
		Baby = 8,
		Toddler = 16,
		Homework = 32,
		Computer = 64,
		Tray = 128,
		Sink = 256,
	}

	public enum TrashRelicTextureType : uint
	{
		Copper = 0,
		Jade = 1,
		Gold = 2,
		Stone = 3,
		RedPottery = 4,
		BrownPottery = 5,
		Egypt1 = 6,
		Egypt2 = 7,
		China1 = 8,
		China2 = 9,
		France1 = 10,
		France2 = 11,
	}

	/// <summary>
	/// Values 0 to 9, 12 and 13 run in small steps, while the rest are large and out of order, so
	/// the enum cannot serve as a dense index. Out0 to Out7 are consecutive, so Out0 + n gives Outn
	/// for n from 0 to 7; for example, Out0 146171217 plus 3 is Out3 146171220.
	/// </summary>
	public enum Trigger : uint
	{
		None = 0,
		InsertKeystone = 1,
		Open = 2,
		HiddenSwitch = 3,
		StepOn = 4,
		StepOff = 5,
		RubbleCleared = 6,
		PlacedItem = 7,
		ReadInscription = 8,
		PullLever = 9,
		ObjectRemovedFromInventory = 145016580,
		ObjectAddedToInventory = 145016581,
		Mourn = 12,
		WalkThrough = 13,
		Pushed = 145016582,
		Pulled = 145016583,
		Moved = 145016584,
		ActivatedSomethingElse = 145016746,
		PhoneRang = 145036595,
		TurnOn = 145036601,
		TurnOff = 145036607,
		ChangeChannel = 145036611,
		Hacked = 145036615,
		LightTurnOn = 145446848,
		LightTurnOff = 145446856,
		Kick = 145642845,
		StandUp = 145642854,
		RemovedItem = 145053223,
		Out0 = 146171217,
		Out1 = 146171218,
		Out2 = 146171219,
		Out3 = 146171220,
		Out4 = 146171221,
		Out5 = 146171222,
		Out6 = 146171223,
		Out7 = 146171224,
	}

	/// <summary>
	/// Stored as a byte. Values run from 0 to 44 without gaps, and None at 0 is the default value
	/// of a field of this type.
	/// </summary>
	public enum Upgrade : byte
	{
		None = 0,
		Unbreakable = 1,
		SelfCleaning = 2,
		ChangeFireColor = 3,
		AutoLight = 4,
		ImprovedCrushing = 5,
		Fireproof = 6,
		ImprovedCookingQuality = 7,
		FasterCooking = 8,
		Silent = 9,
		BoostedChannelsOnTV = 10,
		CustomDoorbellSound = 11,
		Graphics = 12,
		SoupUpSpeakers = 13,
		WireHouseWithSpeakers = 14,
		AutoWater = 15,
		ImprovedMemory = 16,
		PerfectTeleportation = 17,
		ImprovedPressing = 18,
		FlavorEnhancement = 19,
		AlwaysGoodFortune = 20,
		MoreEffecient = 21,
		Inkinization = 22,
		ImprovedFireAlarm = 23,
		PolymerInjection = 24,
		LookGoodMirrors = 25,
		UpgradedExtinguisher = 26,
		ImprovedJets = 27,
		NeverLoses = 28,
		AutoFillWater = 29,
		ImproveSpeaker = 30,
		SingingSynthesizer = 31,
		InertialStabilizer = 32,
		DimensionalGate = 33,
		SpaceTravel = 34,
		LaserCannons = 35,
		Glow = 36,
		CosmicBowling = 37,
		BrainEnhancementLevel2 = 38,
		BrainEnhancementLevel3 = 39,
		AutoFillKeg = 40,
		HouseboatAutoPilot = 41,
		HouseboatEngineSpeed = 42,
		HouseboatFoghorn = 43,
		PowerCleanse = 44,
	}

	/// <summary>
	/// UpgradeComplete is an alias for Success, so both compare equal at 0 and a switch cannot list
	/// both as case labels.
	/// </summary>
	public enum UpgradeResult : byte
	{
		Success = 0,
		Failure = 1,
		BadFailure = 2,
		Cancelled = 3,
		Shocked = 4,
		UpgradeComplete = Success
	}
}
