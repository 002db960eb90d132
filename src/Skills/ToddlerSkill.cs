/*
 * Toddler skill base that hides itself from every non-toddler age and from the UI. It picks
 * level-up notification text from per-level localized strings and falls back to the base skill's
 * text only when it has nothing of its own to handle.
 */
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.UI;
using Sims3.Gameplay.Visa;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Skills
{
    public class ToddlerSkill : Skill
    {
        private const uint kHashToddlerSkillSkill = 0x4ED9D45u;

        // Methods
        public ToddlerSkill(SkillNames guid)
            : base(guid)
        {
        }
        protected ToddlerSkill() { }
        /// <summary>
        /// True for any age other than a human toddler; for toddlers the base rule decides.
        /// </summary>
        public override bool IsHiddenSkill(CASAGSAvailabilityFlags ageSpecies)
        {
            return (ageSpecies != CASAGSAvailabilityFlags.HumanToddler)
                || base.IsHiddenSkill(ageSpecies);
        }
        public override bool IsVisibleInUI()
        {
            return false;
        }
        public void PlayStingAndShowLevelUpText()
        {
            PlayLevelUpSting(ReachedMaxLevel());
            ShowSkillLevelUpText(true);
        }
        /// <summary>
        /// Returns true whenever it has handled the notification, even when the entry is empty and
        /// nothing is shown, so the caller then skips the base text. Level 0, or level 1 when the
        /// max is above 1, returns false.
        /// </summary>
        private bool ShowSkillLevelUpText(bool showLevelUpTextEvenIfNotSelectable)
        {
            if (SkillLevel == 1 && MaxSkillLevel == 1)
            {
                ShowTNSWindow(Localization.LocalizeString(mSkillOwner.IsFemale, "Gameplay/Skills/ToddlerSkill:Learned" + mSkillGuid, new object[] { mSkillOwner }), showLevelUpTextEvenIfNotSelectable);
                return true;
            }
            if (SkillLevel > 1)
            {
                // Level-up strings are indexed from zero, so level 3 reads entry 2.
                string stringresult = mNonPersistableData.LevelUpStrings[SkillLevel - 1];
                if (string.IsNullOrEmpty(stringresult))
                    return true;
                ShowTNSWindow(Localization.LocalizeString(mSkillOwner.IsFemale, stringresult, new object[] { mSkillOwner }), showLevelUpTextEvenIfNotSelectable);
                return true;
            }
            return false;
        }
        protected override void SkillLevelUpText()
        {
            if (!ShowSkillLevelUpText(false))
                base.SkillLevelUpText();
        }

        public override uint GetSkillHash()
        {
            return kHashToddlerSkillSkill;
        }
    }
}
