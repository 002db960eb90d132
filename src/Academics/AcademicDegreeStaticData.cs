/*
 * Holds the fixed description of one academic degree, and the class is marked as not persistable.
 * The constructor stores most values as given. It turns the name and responsibilities keys into
 * localized strings at once, but keeps the description as a full, unlocalized key. The skill table
 * starts empty, and AddSkill fills it after construction. The enum value is exposed both as
 * AcademicDegreeName and as the IHasGuid key Guid.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.Academics
{
    [Persistable(false)]
    public class AcademicDegreeStaticData : IHasGuid<AcademicDegreeNames>
    {
        /// <summary>
        /// Backing field for both AcademicDegreeName and Guid, so assigning Guid also changes what
        /// AcademicDegreeName returns.
        /// </summary>
        protected AcademicDegreeNames mAcademicDegreeName;
        protected string mDegreeName;
        /// <summary>
        /// Unlike mDegreeName and mDegreeResponsibilitiesTooltip, this holds the prefixed key
        /// rather than localized text, so whoever displays the description must localize it.
        /// </summary>
        protected string mDegreeDescKey;
        protected string mDegreeResponsibilitiesTooltip;
        protected string mDegreeIcon;

        protected int mRequiredNumberOfCredit;
        protected float mCostPerCredit;
        protected JobId mDefaultCourse;
        protected JobId mDefaultLecture;
        protected JobId mDefaultLab;
        protected List<OccupationNames> mAssociatedOccupations;
	    protected OccupationNames mUnlockedOccupation;
        protected List<TraitNames> mBeneficialTraits;
        protected List<TraitNames> mDetrimentalTraits;

        protected List<TraitNames> mSuggestedTraits;
        /// <summary>
        /// Built here, unlike the list fields, so it is never null and starts empty; only AddSkill
        /// puts entries into it.
        /// </summary>
        protected Dictionary<SkillNames, float> mSkillsThatGrantXP = new Dictionary<SkillNames,float>();
        public AcademicDegreeNames AcademicDegreeName { get { return mAcademicDegreeName; } }
        public string DegreeName { get { return mDegreeName; } }
        public string DegreeDescKey { get { return mDegreeDescKey; } }
        public string DegreeIcon { get { return mDegreeIcon; } }
        public string DegreeResponsibilitiesTooltip { get { return mDegreeResponsibilitiesTooltip; } }

        public int RequiredNumberOfCredit { get { return mRequiredNumberOfCredit; } }
        public float CostPerCredit { get { return mCostPerCredit; } }
        public JobId DefaultCourse { get { return mDefaultCourse; } }
        public JobId DefaultLecture { get { return mDefaultLecture; } }
        public JobId DefaultLab { get { return mDefaultLab; } }
        /// <summary>
        /// Returns the same list object the constructor received, so changes made through this
        /// getter or by the original caller show up in both places; if null was passed, null comes
        /// back.
        /// </summary>
        public List<OccupationNames> AssociatedOccupations { get { return mAssociatedOccupations; } }
	    public OccupationNames UnlockedOccupation { get { return mUnlockedOccupation; } }
        public Dictionary<SkillNames, float> SkillsThatGrantXP { get { return mSkillsThatGrantXP; } }
        public List<TraitNames> BeneficialTraits { get { return mBeneficialTraits; } }
        public List<TraitNames> DetrimentalTraits { get { return mDetrimentalTraits; } }
        public List<TraitNames> SuggestedTraits { get { return mSuggestedTraits; } }
        public AcademicDegreeStaticData(AcademicDegreeNames academicDegreeName, string degreeNameKey
            , string degreeDescKey, string degreeResponsibilitiesKey, string degreeIcon, int requiredNumberOfCredit, float costPerCredit
            , JobId defaultCourse, JobId defaultLecture, JobId defaultLab, List<OccupationNames> associatedOccupations
            , OccupationNames unlockedOccupation, List<TraitNames> beneficialTraits
            , List<TraitNames> detrimentalTraits, List<TraitNames> suggestedTraits)
        {
            mAcademicDegreeName = academicDegreeName;
            // Each key gets the same table prefix; for example, a degreeNameKey of "X" is looked
            // up as "Gameplay/Excel/AcademicDegrees/AcademicDegrees:X". Localization happens once,
            // here, and the result is stored.
            mDegreeName = Localization.LocalizeString("Gameplay/Excel/AcademicDegrees/AcademicDegrees:" + degreeNameKey); // Localized defines don't work at compile time
            mDegreeDescKey = "Gameplay/Excel/AcademicDegrees/AcademicDegrees:" + degreeDescKey;
            mDegreeResponsibilitiesTooltip = Localization.LocalizeString("Gameplay/Excel/AcademicDegrees/AcademicDegrees:" + degreeResponsibilitiesKey);
            mDegreeIcon = degreeIcon;
            mRequiredNumberOfCredit = requiredNumberOfCredit;
            mCostPerCredit = costPerCredit;
            mDefaultCourse = defaultCourse;
            mDefaultLecture = defaultLecture;
            mDefaultLab = defaultLab;
            // The lists are kept by reference, not copied.
            mAssociatedOccupations = associatedOccupations;
            mUnlockedOccupation = unlockedOccupation;
            mBeneficialTraits = beneficialTraits;
            mDetrimentalTraits = detrimentalTraits;
            mSuggestedTraits = suggestedTraits;
        }

        /// <summary>
        /// Uses the indexer rather than Add, so adding a skill that is already present replaces its
        /// old multiplier instead of throwing.
        /// </summary>
        public void AddSkill(SkillNames skill, float multiplier)
        {
            mSkillsThatGrantXP[skill] = multiplier;
        }

        /// <summary>
        /// Returns 0 for any skill never passed to AddSkill, so multiplying XP by the result gives
        /// nothing for unlisted skills.
        /// </summary>
        public float GetSkillMultiplier(SkillNames skill)
        {
            float mult;
            if (mSkillsThatGrantXP.TryGetValue(skill, out mult))
            {
                return mult;
            } 
            return 0f;
        }

        #region IHasGuid<AcademicDegreeNames> Members

        /// <summary>
        /// IHasGuid key for this degree; it reads and writes mAcademicDegreeName directly.
        /// </summary>
        public AcademicDegreeNames Guid
        {
            get
            {
                return mAcademicDegreeName;
            }
            set
            {
                mAcademicDegreeName = value;
            }
        }

        #endregion

    }
}
