/*
 * Dancing skill that takes a boost from the Ballet skill when initialised and carries a spring
 * dance king or queen flag through travel merges and export or import.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Skills
{
	public class DancingSkill : Skill
	{
		public DancingSkill(SkillNames guid)
			: base(guid)
		{
		}

		private DancingSkill()
		{
		}

		public override void InitSkill()
		{
			base.InitSkill();
			// Runs after base initialisation so that the boost from Ballet applies to the
			// initialised skill.
			DoSkillBoostFromPreviousSkill(SkillNames.Ballet);
		}

		public override void MergeTravelData(Skill skill)
		{
			base.MergeTravelData(skill);
			DancingSkill dancingSkill = skill as DancingSkill;
			IsSpringDanceKingQueen = dancingSkill.IsSpringDanceKingQueen;
		}

		public override bool ExportContent(IPropertyStreamWriter writer)
		{
			// The flag is written under its own key before the base content and read back under
			// the same key in ImportContent.
			writer.WriteBool(kExportGuidIsSpringDanceKingQueen, IsSpringDanceKingQueen);
			return base.ExportContent(writer);
		}

		public override bool ImportContent(IPropertyStreamReader reader)
		{
			reader.ReadBool(kExportGuidIsSpringDanceKingQueen, out IsSpringDanceKingQueen, false);
			return base.ImportContent(reader);
		}

		private const uint kExportGuidIsSpringDanceKingQueen = 232478595u;
		public bool IsSpringDanceKingQueen;
	}
}
