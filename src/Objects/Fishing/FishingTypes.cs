/*
 * Defines the fishing value sets (effect sizes, fish kinds, sea-life rarity and water types) plus
 * the IFishBait contract. A bait object fulfills that contract by giving a key, a model name, a
 * live flag and its Quality. FishType and SeaLifeRarity use large fixed values, so they work as
 * identifiers to compare by name rather than by arithmetic.
 */
using Sims3.SimIFace;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.ActorSystems;
using Sims3.UI.Hud;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;

namespace Sims3.Gameplay.Objects.Fishing
{
	public enum EffectSize : int
	{
		Small = 0,
		Medium = 1,
		Large = 2,
	}

	/// <summary>
	/// NumberOfNonFishElements at 3 is a count stored among the kinds and names no fish, and None
	/// is 0. The other values are spread widely and out of order, so FishType is not a dense index
	/// and ordering by value says nothing about the fish.
	/// </summary>
	public enum FishType : ulong
	{
		NumberOfNonFishElements = 3,
		None = 0,
		Minnow = 6412845608331141792,
		Anchovy = 6412844508819514032,
		Goldfish = 6412844508819514048,
		AlleyCatfish = 6412844508819514064,
		Jellyfish = 6412844508819514080,
		RainbowTrout = 6412844508819514096,
		RedHerring = 6412844508819514112,
		Tuna = 6412844508819514128,
		TragicClownfish = 6412844508819514144,
		Piranha = 6412844508819514160,
		SiameseCatfish = 6412844508819514176,
		Blowfish = 6412844508819514192,
		Salmon = 6412844508819514208,
		BlackGoldfish = 6412844508819514224,
		Shark = 6412844508819514240,
		Swordfish = 6412844508819514352,
		AngelFish = 6412844508819514256,
		VampireFish = 6412844508819514272,
		RobotFish = 6412844508819514288,
		Lobster = 6412844508819514304,
		Deathfish = 6412844508819514320,
		Box = 6412844508819514336,
		MummyFish = 329888847718483968,
		Crocodile = 329888847718483984,
		Crawfish = 329888847718484000,
		Frogs = 329888847718484016,
		DragonFish = 329888847718484032,
		DoitsuKoi = 329888847718484048,
		KawarimonoKoi = 329888847718484064,
		OchibaKoi = 329888847718484080,
		TanchoKoi = 329888847718484096,
		Snails = 12672286212231124288,
		KissingGourami = 12672286212231124304,
		SewerTrilobite = 12672286212231124320,
		SeaSludge = 12672286212231124336,
		StarFishPurple = 13589330689645848960,
		StarFishOrange = 13589330689645848976,
		StarFishSilver = 13589330689645848992,
		Toad = 16434198303611293424,
		LuminousSalamander = 15414977413745944528,
		FairyDamsel = 15414977413745944560,
		SeaUrchin = 15414977413745944561,
		Anemone = 15414977413745944562,
		HermitCrab = 15414977413745944563,
		Octopus = 15414977413745944564,
		Squid = 15414977413745944565,
		Eel = 15414977413745944566,
		Seahorse = 15414977413745944567,
		MinnowSchoolA = 3641725621363125944,
		MinnowSchoolB = 3641725621363125945,
		MinnowSchoolC = 3641725621363125953,
		LightRay = 3641725621363125955,
		Polyp = 14273034580888408816,
		ThreeEyedFish = 1059472177963299328,
		RainbowSnail = 15414977473458233968,
	}

	[Persistable()]
	public interface IFishBait : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		// Properties
		string Key { get; }

		bool IsLiveBait { get; }

		string ModelName { get; }

		// Methods
		Quality GetQuality();
	}

	/// <summary>
	/// Values rise from Common to ExtraordinarilyUnusual, so a greater value sorts as rarer, but
	/// the gaps between them are uneven.
	/// </summary>
	public enum SeaLifeRarity : int
	{
		Common = 122274904,
		Uncommon = 126957904,
		Rare = 131073904,
		ExtraordinarilyUnusual = 135630904,
	}

	/// <summary>
	/// Pool 1, Pond 2 and Ocean 4 are single bits, and the other values are their unions:
	/// FreshWater is Pool | Pond = 3, OceanPool is 5, OceanPond is 6 and All is 7. A test such as
	/// (types &amp; WaterTypes.Pond) != 0 therefore works even though the enum is not marked Flags.
	/// </summary>
	public enum WaterTypes : int
	{
		None = 0,
		Pool = 1,
		Pond = 2,
		Ocean = 4,
		FreshWater = 3,
		OceanPond = 6,
		OceanPool = 5,
		All = 7,
	}
}
