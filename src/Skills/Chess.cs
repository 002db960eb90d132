/*
 * Holds the chess skill along with its win and loss counts. Genius owners get a boost to their
 * gain rate when the skill is added. Both counts are saved and loaded under fixed hash keys, and
 * when a sim travels they are copied from the incoming skill.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.UI;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;

namespace Sims3.Gameplay.Skills
{
    public class Chess : Skill
    {
        private const uint kHashChessSkill = 3931166262u;
        private const uint kHashNumberOfWins = 3480335524u;
        private const uint kHashNumberOfLosses = 2650747020u;
        /// <summary>
        /// Both counts are persisted by ExportContent and restored by ImportContent.
        /// </summary>
        public int NumberOfWins;
        public int NumberOfLosses;

        public Chess(SkillNames guid)
            : base(guid)
        {
        }

        private Chess()
        {
        }

        public override void OnSkillAddition(bool suppressTNS)
        {
            // The modifier is added before base handling. The amount is the multiplier minus one;
            // for example, a multiplier of 1.5 adds 0.5.
            if (SkillOwner.TraitManager.HasElement(TraitNames.Genius))
            {
                SkillOwner.SkillManager.AddToSkillGainModifier(SkillNames.Chess, TraitTuning.GeniusTraitSimSkillMultiplier - 1f);
            }
            base.OnSkillAddition(suppressTNS);
        }

        public override uint GetSkillHash() => kHashChessSkill;

        public override bool ExportContent(IPropertyStreamWriter writer)
        {
            base.ExportContent(writer);
            writer.WriteInt32(kHashNumberOfWins, NumberOfWins);
            writer.WriteInt32(kHashNumberOfLosses, NumberOfLosses);
            return true;
        }

        public override bool ImportContent(IPropertyStreamReader reader)
        {
            base.ImportContent(reader);
            // When a key is missing, the count defaults to 0.
            reader.ReadInt32(kHashNumberOfWins, out NumberOfWins, 0);
            reader.ReadInt32(kHashNumberOfLosses, out NumberOfLosses, 0);
            return true;
        }

        public override void MergeTravelData(Skill skill)
        {
            base.MergeTravelData(skill);
            // The incoming counts replace the local ones rather than being added to them.
            Chess chess = skill as Chess;
            NumberOfWins = chess.NumberOfWins;
            NumberOfLosses = chess.NumberOfLosses;
        }
    }
}
