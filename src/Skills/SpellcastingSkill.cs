/*
 * A skill that tracks how many dark and light magic spells its owner has cast and carries those
 * counts through travel. Each Used…Spell call raises its counter and sends a matching event to the
 * event tracker. When the skill is added, the SupernaturalSkeptic trait adjusts the gain modifier
 * before the base addition runs. ExportContent, ImportContent and MergeTravelData move the two
 * counters under their own keys; FavoriteWand is not part of that data.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace.CAS;


namespace Sims3.Gameplay.Skills
{
    public class SpellcastingSkill : Skill
    {
        public MagicWand FavoriteWand;

        #region Travel Data

        /// <summary>
        /// Keys for this skill's travel block and for its two counters, shared by ExportContent and
        /// ImportContent.
        /// </summary>
        const uint kHashSpellcastingSkill = 0x641F9DB3;

        const uint kHashDarkMagicSpells = 0x84491BCF;
        const uint kHashLightMagicSpells = 0xAAFA34A1;

        int mDarkMagicSpells;
        int mLightMagicSpells;

        public int DarkMagicSpells
        {
            get { return mDarkMagicSpells; }
            set { mDarkMagicSpells = value; }
        }
        public int LightMagicSpells
        {
            get { return mLightMagicSpells; }
            set { mLightMagicSpells = value; }
        }

        #endregion

        #region construction
        public SpellcastingSkill()
            : base()
        { }

        public SpellcastingSkill(SkillNames skill)
            : base(skill)
        {
        }
        #endregion

        #region methods
        public override void OnSkillAddition(bool suppressTNS)
        {
            if (SkillOwner.TraitManager.HasElement(TraitNames.SupernaturalSkeptic))
            {
                // Adds multiplier - 1 to the gain modifier; e.g. a multiplier of 0.8 lowers the
                // modifier by 0.2.
                SkillOwner.SkillManager.AddToSkillGainModifier(SkillNames.Spellcasting, TraitTuning.SupernaturalSkepticTraitSpellcraftingSkillMultiplier - 1f);
            }

            base.OnSkillAddition(suppressTNS);
        }

        public void UsedDarkMagicSpell(Sim sim, IGameObject obj)
        {
            // The counter is raised before the event is sent.
            DarkMagicSpells++;
            EventTracker.SendEvent(EventTypeId.kMasterOfTheDarkArts, sim, obj);
            
        }

        public void UsedLightMagicSpell(Sim sim, IGameObject obj)
        {
            LightMagicSpells++;
            EventTracker.SendEvent(EventTypeId.kMasterOfTheLightArts, sim, obj);
        }
        #endregion

        #region travel methods

        public override uint GetSkillHash()
        {
            return kHashSpellcastingSkill;
        }

        public override bool ExportContent(IPropertyStreamWriter writer)
        {
            base.ExportContent(writer);
            writer.WriteInt32(kHashDarkMagicSpells, mDarkMagicSpells);
            writer.WriteInt32(kHashLightMagicSpells, mLightMagicSpells);

            return true;
        }

        public override bool ImportContent(IPropertyStreamReader reader)
        {
            base.ImportContent(reader);

            // Missing values import as 0; base data is read first.
            reader.ReadInt32(kHashDarkMagicSpells, out mDarkMagicSpells, 0);
            reader.ReadInt32(kHashLightMagicSpells, out mLightMagicSpells, 0);


            return true;
        }

        /// <summary>
        /// The skill passed in must be a SpellcastingSkill, as the cast result is used unchecked;
        /// both counters overwrite this skill's values.
        /// </summary>
        public override void MergeTravelData(Skill skill)
        {
            base.MergeTravelData(skill);

            SpellcastingSkill grt = skill as SpellcastingSkill;

            mDarkMagicSpells = grt.mDarkMagicSpells;
            mLightMagicSpells = grt.mLightMagicSpells;
        }
        #endregion

    }
}
