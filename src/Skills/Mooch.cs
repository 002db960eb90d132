/*
 * Defines two skills. The first loads one mooch amount per data row into a static array shared by
 * every instance, and raises its gain rate for Genius sims when the skill is added. The second
 * stays hidden from the UI and shows no level-up text.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.EventSystem;

namespace Sims3.Gameplay.Skills
{
	public class Mooch : Skill
	{
        public Mooch(SkillNames guid)
            : base(guid)
        {

        }

        private Mooch() { } 

		public override void OnSkillAddition(bool suppressTNS)
		{
			if (SkillOwner.TraitManager.HasElement(TraitNames.Genius))
			{
				// The multiplier is added less one, so a multiplier of 1.5 adds 0.5 on top of the
				// normal gain.
				SkillOwner.SkillManager.AddToSkillGainModifier(SkillNames.Mooch, TraitTuning.GeniusTraitSimSkillMultiplier - 1);
			}

			base.OnSkillAddition(suppressTNS);
		}

		#region Skill

		public override bool ParseSkillData(XmlDbTable skillData)
		{
            // The array has MaxSkillLevel + 3 slots, so the table may hold at most that many rows.
            // Any slot without a row stays 0.
            MoochAmounts = new int[MaxSkillLevel + 3];
            if (skillData != null)
            {
                int rowIndex = 0;
                foreach (XmlDbRow row in skillData.Rows)
                {
                    // Row order decides the index: the first row fills slot 0, and a row with no
                    // MoochAmount value stores 0.
                    MoochAmounts[rowIndex] = row.GetInt("MoochAmount", 0);

                    ++rowIndex;
                }
                return true;
            }

			// A null table still leaves a fresh all-zero array in place and reports failure.
			return false;
		}

        public override uint GetSkillHash()
        {
            return kHashMoochSkill;
        }
		#endregion
        private const uint kHashMoochSkill = 359146524;
		/// <summary>
		/// The array is static, so each call to ParseSkillData replaces it for every Mooch
		/// instance.
		/// </summary>
		public static int[] MoochAmounts;
	}


	public class DartSkill : Skill
	{
        public DartSkill(SkillNames guid)
			: base(guid)
		{
		}

        private DartSkill() { } 
		/// <summary>
		/// The skill is hidden for every age and species flag passed in.
		/// </summary>
		public override bool IsHiddenSkill(Sims3.SimIFace.CAS.CASAGSAvailabilityFlags ageSpecies)
		{
			return true;
		}
		public override bool IsVisibleInUI()
		{
			return false;
		}

		/// <summary>
		/// The empty override shows no text when the skill levels up.
		/// </summary>
		protected override void SkillLevelUpText()
		{
		}

	}

}
