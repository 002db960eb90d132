/*
 * Classifies CommodityKind values by reading tag fields packed into the high bits of their integer
 * value, with one explicit range check for physical motives.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.PetObjects;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Autonomy
{
	public class CommodityTest
	{
		private const int MotiveBits = 1;

		private const int SkillBits = 2;

		private const int PostureBits = 4;

		private const int PostureCheckBits = 5;

		private const int TraitBits = 1;

		public static bool IsMotive(CommodityKind k)
		{
			// Masks bits 24–27 only, so the top nibble may hold anything; for example, 0x21000000
			// yields 0x21 & 15 = 1 and counts as a motive.
			return ((int)k >> 24 & 15) == 1;
		}

		public static bool IsTrait(CommodityKind k)
		{
			return (int)k >> 28 == 1;
		}

		public static bool IsSkill(CommodityKind k)
		{
			return (int)k >> 28 == 2;
		}

		public static bool IsPosture(CommodityKind k)
		{
			// Compares the whole top byte, not a masked nibble, so any value with bits 28–31 set
			// fails.
			return (int)k >> 24 == 4;
		}

		public static bool IsPostureCheck(CommodityKind k)
		{
			return (int)k >> 24 == 5;
		}

		public static bool IsPhysicalMotive(CommodityKind k)
		{
			// Inclusive range covering five consecutive values, checked before Social.
			if ((int)k >= 17774806 && (int)k <= 17774810)
			{
				return true;
			}
			if (k == CommodityKind.Social)
			{
				return true;
			}
			return false;
		}
	}
}
