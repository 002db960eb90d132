/*
 * Tabs backed by short, numbered 0–9 from None to Academics; Invalid is -1.
 */
namespace Sims3.Gameplay.WorldBuilderUtil
{
	internal enum SpreadsheetTab : short
	{
		None,
		Sims,
		DeadSims,
		TownieSims,
		ServiceNPCSims,
		Households,
		Relationships,
		PetPoolSims,
		SupernaturalData,
		Academics,
		Invalid = -1
	}
}
