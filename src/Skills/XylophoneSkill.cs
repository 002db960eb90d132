/*
 * Xylophone skill built on the toddler skill. It shows its own notification at the top level and
 * maps levels 0 to 3 onto the animation graph's skill parameter. When first added, it raises the
 * owner's xylophone gain rate for the Artistic and Virtuoso traits before the base addition runs.
 */
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.TuningValues;
using Sims3.UI;
using Sims3.Gameplay.Visa;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Skills
{
    public class XylophoneSkill : Sims3.Gameplay.Skills.ToddlerSkill
    {
        // Methods
        static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/Skills/XylophoneSkill:" + name, parameters);
        }
        static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, "Gameplay/Skills/XylophoneSkill:" + name, parameters);
        }

        private const string sLocalizationKey = "Gameplay/Skills/XylophoneSkill";
        private const uint kHashXylophoneSkillSkill = 0xD0C05BF3u;
        public XylophoneSkill(SkillNames guid)
            : base(guid)
        {
        }
        private XylophoneSkill() { }
        protected override void SkillLevelUpText()
        {
            // Below the cap, the toddler skill's per-level strings are used instead.
            if (SkillLevel == MaxSkillLevel)
            {
                string name = LocalizeString(mSkillOwner.IsFemale, "SkillMaxTNSText", new object[] { mSkillOwner.CreatedSim });
                ShowTNSWindow(name);
            }
            else
            {
                base.SkillLevelUpText();
            }
        }

        public override SkillLevel GetSkillLevelParameterForJazzGraph()
        {
            // Level 0 maps to One and level 3 to Four; any other value, including anything above
            // 3, also falls back to One.
            switch (SkillLevel)
            {
                case 0:
                    return Sims3.SimIFace.Enums.SkillLevel.One;
                case 1:
                    return Sims3.SimIFace.Enums.SkillLevel.Two;
                case 2:
                    return Sims3.SimIFace.Enums.SkillLevel.Three;
                case 3:
                    return Sims3.SimIFace.Enums.SkillLevel.Four;
                default:
                    return Sims3.SimIFace.Enums.SkillLevel.One;
            }
        }

        public override void OnSkillAddition(bool suppressTNS)
        {
            if (SkillOwner.TraitManager.HasElement(TraitNames.Artistic))
            {
                // Tuning holds a multiplier, so subtracting 1 stores only the extra: a multiplier
                // of 1.5 adds 0.5. The two traits add up when a Sim has both.
                SkillOwner.SkillManager.AddToSkillGainModifier(SkillNames.Xylophone, TraitTuning.ArtisticTraitSimXylophoneSkillMultiplier - 1);
            }

            if (SkillOwner.TraitManager.HasElement(TraitNames.Virtuoso))
            {
                SkillOwner.SkillManager.AddToSkillGainModifier(SkillNames.Xylophone, TraitTuning.VirtuosoTraitSimXylophoneSkillMultiplier - 1);
            }
            base.OnSkillAddition(suppressTNS);
        }

        public override uint GetSkillHash()
        {
            return kHashXylophoneSkillSkill;
        }
    }
}
