/*
 * Declares value sets for gameplay abstracts and academics: combinable unique-object keys, rock,
 * gem, metal and seashell identifiers, rabbit hole kinds, degree, aid, mascot and credit choices,
 * plus a pair of a shopping item and a count. Several enums give two names to one value, so code
 * written with either name gets the same number.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.UI;

namespace Sims3.Gameplay.Abstracts
{
	/// <summary>
	/// Each key holds its own bit, so keys combine with bitwise or: LeftEyeOfHorus | PanguAxe is
	/// 0x1 | 0x8 = 0x9, and HasFlag(LeftEyeOfHorus) on it is true. No member uses 0x2.
	/// </summary>
	[global::System.Flags]
	public enum UniqueObjectKey : ulong
	{
		None = 0x0UL,
		LeftEyeOfHorus = 0x1UL,
		RightEyeOfHorus = 0x4UL,
		PanguAxe = 0x8UL
	}

	/// <summary>
	/// The underlying type is ulong because several values are too big for long; FluoritePalmstone,
	/// for one, turns negative if cast to long.
	/// </summary>
	public enum RockGemMetal : ulong
	{
		Undefined = 0x0UL,
		Diamond = 6412845623139794208UL,
		Emerald = 6412845623139794209UL,
		Ruby = 6412845623139794210UL,
		Tanzanite = 6412845623139794211UL,
		Aqua = 6412845623139794212UL,
		Smoky = 6412845623139794213UL,
		Pink = 6412845623139794214UL,
		Yellow = 6412845623139794215UL,
		Rainbow = 6412845623139794216UL,
		Crazy = 6412845623139794217UL,
		Iron = 6412845623139794218UL,
		Silver = 6412845623139794219UL,
		Gold = 6412845623139794220UL,
		Palladium = 6412845623139794221UL,
		Plutonium = 6412845623139794222UL,
		SpaceRockSmall = 6412845623139794223UL,
		SpaceRockMedium = 6412845623139794224UL,
		SpaceRockLarge = 6412845623139794225UL,
		Alabaster = 4146126581537942000UL,
		Turquoise = 4146126581537942001UL,
		Jade = 4146126581537942002UL,
		Lazuli = 4146126581537942003UL,
		Citrine = 4146126581537942004UL,
		Amethyst = 4146126581537942005UL,
		Opal = 4146126581537942006UL,
		Soulpeace = 4146126581537942007UL,
		Geode = 4146126581537942008UL,
		Septarian = 4146126581537942009UL,
		Quartz = 4146126581537942010UL,
		Tiberium = 4146126581537942011UL,
		Mercury = 4146126581537942012UL,
		Platinum = 4146126581537942013UL,
		Copper = 4146126581537942014UL,
		Mummitomium = 4146126581537942015UL,
		Titanium = 4146126581537942016UL,
		Iridium = 4146126581537942017UL,
		Supernovium = 4146126581537942018UL,
		Compendium = 4146126581537942019UL,
		/// <summary>
		/// These five values are far apart rather than one step apart, so no code can reach the
		/// next member by adding 1.
		/// </summary>
		FluoritePalmstone = 18247741471585900192UL,
		Woohooium = 18247741471585900208UL,
		Smithsonite = 18247741471586948768UL,
		VampiresEye = 18247741471587997360UL,
		TungstenCarbide = 18247741471589045920UL,
		CarbonSteel = 18247741471590094512UL,
		Bloodstone = 15414977413643356784UL,
		Sunstone = 15414977413643356785UL,
		Moonstone = 15414977413643356786UL
	}

	public enum SeashellRarity : ulong
	{
		Common = 122274904UL,
		Uncommon = 126957904UL,
		Rare = 131073904UL,
		ExtraordinarilyUnusual = 135630904UL
	}

	/// <summary>
	/// Undefined is 0, so a default SeashellTypes field names no shell.
	/// </summary>
	public enum SeashellTypes : ulong
	{
		Undefined = 0x0UL,
		Abalone = 241886232UL,
		Conch = 451904UL,
		Cowry = 1784776UL,
		Eyes = 10925776UL,
		Nautilus = 83560776UL,
		Scallop = 96203776UL,
		SharkTooth = 85326904UL,
		Spiny = 112789776UL,
		MessageInABottle = 158170872UL,
		MessageInABottleMapFrag = 216661280UL,
		MessageInABottlePlumbobIsland = 256761379UL
	}

	public enum RaidRabitHoleObjects
	{
		VampireJuice,
		VampireFruit
	}

	/// <summary>
	/// The enum has no Flags attribute, so Any is a value of its own and not the union of the
	/// others.
	/// </summary>
	public enum RabbitHoleType : ulong
	{
		None = 0x0UL,
		/// <summary>
		/// Any is 0xFFFFFFFF, that is 4294967295, which lies far above every named kind.
		/// </summary>
		Any = 0xFFFFFFFFUL,
		Bookstore = 0x1UL,
		CityHall = 0x2UL,
		Grocery = 0x3UL,
		Hospital = 0x4UL,
		MilitaryBase = 0x5UL,
		PoliceStation = 0x6UL,
		Restaurant = 0x7UL,
		ScienceLab = 0x8UL,
		Theatre = 0x9UL,
		/// <summary>
		/// 0x10 is 16, so School sits between DaySpa (0xF) and MovieSet (0x11) by value, not next
		/// to Theatre (0x9).
		/// </summary>
		School = 0x10UL,
		Clothing = 0xAUL,
		Hideout = 0xBUL,
		BusinessAndJournalism = 0xCUL,
		Stadium = 0xDUL,
		Mausoleum = 0xEUL,
		DaySpa = 0xFUL,
		MovieSet = 0x11UL,
		Subway = 0x12UL,
		ComboBookstoreDaySpa = 0x13UL,
		ComboCityhallPoliceMilitary = 0x14UL,
		ComboBusinessRestaurant = 0x15UL,
		EquestrianCenter = 0x16UL,
		GypsyCaravan = 0x17UL,
		ComboCriminalTheatre = 0x18UL,
		Arboretum = 0x19UL,
		ResortTower = 0x1AUL,
		VaultOfAntiquity = 0x20UL,
		AdminstrationCenter = 0x21UL,
		Annex = 0x22UL,
		CollegeOfArts = 0x23UL,
		CollegeOfBusiness = 0x24UL,
		CollegeOfScience = 0x25UL,
		ServoBotArena = 0x26UL,
		HoverTrainStation = 0x27UL,
		StellarObservatory = 0x28UL,
		// Short names some callers use for the same rabbit holes; each equals the full name's value.
		Business = BusinessAndJournalism,
		Criminal = Hideout,
		Military = MilitaryBase,
		MovieTheater = Theatre,
		Equestrian = EquestrianCenter
	}

	/// <summary>
	/// A default instance has a null Item and a Count of 0.
	/// </summary>
	public struct ToBuyItems
	{
		public IShoppingUIItem Item;

		public int Count;
	}
}

namespace Sims3.Gameplay.Academics
{
	public enum FinancialAidtype
	{
		None,
		Grant,
		PartialScholarship,
		FullScholarship,
		HonorsScholarship
	}

	/// <summary>
	/// Business to PhysEd take 1 to 6 in order, so MaxDegreeNames is 7, and 7 - 1 gives 6 real
	/// degrees when looping from Undefined + 1 up to MaxDegreeNames.
	/// </summary>
	public enum AcademicDegreeNames : ulong
	{
		Undefined = 0x0UL,
		Business,
		Technology,
		Science,
		FineArts,
		Communications,
		PhysEd,
		MaxDegreeNames,

		// Other names the files use for the same degrees.
		BaDegree = Business,
		Engineering = Technology,
		BEngineeringDegree = Technology,
		BScienceDegree = Science,
		Arts = FineArts,
		Fine_Art = FineArts,
		FineArtsDegree = FineArts,
		Communication = Communications,
		JournalismDegree = Communications,
		Physical_Education = PhysEd,
		PhysicalEducation = PhysEd,
		PhysicalEducationDegree = PhysEd,

		/// <summary>
		/// No degree of the game has this value, so a Sim never studies it. It lies outside
		/// Undefined..MaxDegreeNames so that it does not change the count.
		/// </summary>
		Psychology = 0x100UL
	}

	public enum MascotOutfitType
	{
		Gnome,
		Llama,
		/// <summary>
		/// kMascotCostume is another name for Gnome, value 0.
		/// </summary>
		kMascotCostume = Gnome
	}

	public enum CreditAwardtype
	{
		/// <summary>
		/// None is -1 so that the two awards stay 0 and 1; PartialCredit and FullCredit below share
		/// those two values.
		/// </summary>
		None = -1,
		LowCreditAward,
		HighCreditAward,
		PartialCredit = LowCreditAward,
		FullCredit = HighCreditAward
	}
}
