/*
 * Career identifiers stored as 64-bit unsigned values; Undefined is zero and Any has every bit
 * set.
 */
namespace Sims3.Gameplay.Careers
{
	public enum CareerNames : ulong
	{
		/// <summary>
		/// Zero, so it is the value an uninitialised CareerNames field holds by default.
		/// </summary>
		Undefined = 0UL,
		/// <summary>
		/// All 64 bits are set, the largest ulong, which differs from every named career below.
		/// </summary>
		Any = 0xffffffffffffffffUL,
		Medical = 13271263761804595296UL,
		Criminal = 13271263761804595312UL,
		Political = 13271263761804595328UL,
		Culinary = 13271263761804595344UL,
		LawEnforcement = 12751098019227194704UL,
		Music = 12751098019227194688UL,
		Military = 12751098019227194672UL,
		Science = 18577451861959728UL,
		PTBookstoreClerk = 18577451861959744UL,
		PTGroceryStoreClerk = 18577451861959760UL,
		SchoolElementary = 18577451861959776UL,
		SchoolHigh = 18577451861959792UL,
		Business = 18577463460458704UL,
		Journalism = 8118019919118981904UL,
		ProfessionalSports = 8118019919118981920UL,
		PTDaySpaReceptionist = 18577451861959824UL,
		PTDaySpaSpecialist = 18577451861959840UL,
		PTMausoleum = 7794042236053943744UL
	}
}
