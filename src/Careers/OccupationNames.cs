/*
 * Identifies occupations by fixed 64-bit unsigned values instead of declaration order. Because
 * every member's number is explicit, reordering or adding members leaves existing values
 * unchanged, and stored numbers keep mapping to the same names.
 */
using Sims3.Gameplay.Careers;

namespace Sims3.Gameplay.Careers
{
	public enum OccupationNames : ulong
	{
		/// <summary>
		/// Zero is the enum default, so an unset occupation field reads as Undefined.
		/// </summary>
		Undefined = 0,
		/// <summary>
		/// Any is ulong.MaxValue, with every bit set, and no other member here uses that value.
		/// </summary>
		Any = 18446744073709551615,
		Medical = 13271263761804595296,
		Criminal = 13271263761804595312,
		Political = 13271263761804595328,
		Culinary = 13271263761804595344,
		LawEnforcement = 12751098019227194704,
		Music = 12751098019227194688,
		Military = 12751098019227194672,
		/// <summary>
		/// Science through SchoolHigh step by 16 each, and the two PTDaySpa members continue that
		/// run at 824 and 840.
		/// </summary>
		Science = 18577451861959728,
		PTBookstoreClerk = 18577451861959744,
		PTGroceryStoreClerk = 18577451861959760,
		SchoolElementary = 18577451861959776,
		SchoolHigh = 18577451861959792,
		Business = 18577463460458704,
		Education = 15346297404171343488,
		Journalism = 8118019919118981904,
		ProfessionalSports = 8118019919118981920,
		PTDaySpaReceptionist = 18577451861959824,
		PTDaySpaSpecialist = 18577451861959840,
		PTMausoleum = 7794042236053943744,
		Firefighter = 18577542249709024,
		PrivateEye = 18577542249709040,
		InteriorDesigner = 18577542249709056,
		Stylist = 18577542249709088,
		GhostHunter = 18577542249709104,
		MagicianCareer = 18577542249709120,
		SingerCareer = 18577542249709136,
		PerformanceArtistCareer = 18577542249709152,
		Lifeguard = 18577542249709168,
		Writer = 15904462286832338608,
		Painter = 15904462286832338624,
		Gardener = 15904462286832338640,
		Fisher = 15904462286832338656,
		Inventor = 15904462286832338672,
		Sculptor = 15904462286832338688,
		Photographer = 15904462286832338704,
		NectarMaker = 15904462286832338720,
		RockBand = 329889992742084208,
		/// <summary>
		/// Rider through BotBuilder follow RockBand one apart, so RockBand plus 4 is BotBuilder.
		/// </summary>
		Rider = 329889992742084209,
		SpellCrafter = 329889992742084210,
		ScubaDiver = 329889992742084211,
		BotBuilder = 329889992742084212,
		Film = 15904462303006038768,
		PTFilm = 15904462303006038944,
		Daycare = 15630868649013150848,
		FortuneTeller = 7533960636634892464,
		/// <summary>
		/// This value fits in 32 bits, but the member is still a ulong like the rest.
		/// </summary>
		PTAlienTestSubject = 34338208,
		AcademicCareer = 8593712847083822016,
		GameDeveloper = 13822674597670329712,
		SportsAgent = 1059472154200416000,
		ArtAppraiser = 14364512829566634720,
		Astronomer = 14920707418245567568,
		BotArena = 7551411052997753728
	}
}
