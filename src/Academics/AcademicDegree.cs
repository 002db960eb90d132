/*
 * Tracks one Sim's progress in a single academic degree: earned credits, two bonus-credit pools
 * capped against a cutoff, a GPA weighted by earned credits, and one-way valedictorian and rewards
 * flags. The shared per-degree definition (required credits, traits, name text, icon) is held by
 * reference and looked up by the degree name, which also serves as the Guid. ExportContent and
 * ImportContent move the persisted fields under fixed keys, and MergeTravelData copies them from a
 * matching instance. Neither import path sets the static data, so OnLoadFixup has to run before
 * any member that divides by the required credits or reads the definition. MiniDegree is a plain
 * holder for a subset of the same fields, with no static data and no caps.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI.Hud;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Academics
{
    [Persistable]
    public class AcademicDegree : IHasGuid<AcademicDegreeNames>, IExportableContent, IDegreeEntry
    {
        #region Localization

        /// <summary>
        /// Every lookup key is this prefix, a colon, then the entry name, e.g.
        /// "Gameplay/Academics/AcademicDegree:Name".
        /// </summary>
        private const string sLocalizationKey = "Gameplay/Academics/AcademicDegree";

        private static String LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Same as the overload above, but passes the gender flag through to
        /// Localization.LocalizeString.
        /// </summary>
        private static String LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }

        #endregion

        #region Key strings

        /// <summary>
        /// Property keys shared by ExportContent, ImportContent and GetDegreeNameFromReader; each
        /// field is read back under the key it was written with, so changing a value breaks that
        /// match.
        /// </summary>
        private const uint kAcademicDegreeName = 0x57BD698;
        private const uint kNumCreditsEarned = 0x4E5BE723;
        private const uint kGeneralBonusCredits = 0x7A733B41;
        private const uint kSUATBonusCredits = 0xB8A2C66A;
        private const uint kGpa = 0x78CB83C2;
        private const uint kValedictorian = 0x589F3C2B;
        private const uint kRewardsGranted = 0xD2A12AD5;

        #endregion

        #region Export Accessors

        public AcademicDegreeNames AcademicDegreeName
        {
            get { return mAcademicDegreeName; }
        }

        public AcademicDegreeStaticData AcademicDegreeStaticData
        {
            get { return mAcademicDegreeStaticData; }
        }

        /// <summary>
        /// The total used by IsDegreeCompleted, HasEarnedDegree and Progress counts both bonus
        /// pools as well as earned credits.
        /// </summary>
        public int NumberOfCreditsTowardDegree
        {
            get { return EarnedNumberOfCreditsTowardDegree + BonusNumberOfCreditsTowardDegree; }
        }

        public int BonusNumberOfCreditsTowardDegree
        {
            get { return mGeneralsBonusCreditsTowardDegree + mSUATBonusCreditsTowardDegree; }
        }

        public int EarnedNumberOfCreditsTowardDegree
        {
            get { return mEarnedNumberOfCreditsTowardDegree; }
            set { mEarnedNumberOfCreditsTowardDegree = value; }
        }

        public int SUATBonusCreditsTowardDegree
        {
            get { return mSUATBonusCreditsTowardDegree; }
        }

        public int GeneralsBonusCreditsTowardDegree
        {
            get { return mGeneralsBonusCreditsTowardDegree; }
        }


        /// <summary>
        /// Counts earned credits only, unlike Progress; the cast to float avoids integer division,
        /// so 30 earned of 120 required gives 0.25 rather than 0.
        /// </summary>
        public float DegreeCompleteRatioUsingEarnedCredit
        {
            get { return (float)EarnedNumberOfCreditsTowardDegree / AcademicDegreeStaticData.RequiredNumberOfCredit; }
        }

        /// <summary>
        /// Reads the static data without a null check; HasEarnedDegree gives the same answer but
        /// returns false when the data is missing.
        /// </summary>
        public bool IsDegreeCompleted
        {
            get { return NumberOfCreditsTowardDegree >= AcademicDegreeStaticData.RequiredNumberOfCredit; }
        }

        public float CurrentGpaAsFloat
        {
            get { return mGpa; }
        }

        public AcademicsUtility.AcademicGrade CurrentGpaAsLetterGrade
        {
            get { return AcademicsUtility.CalculateGrade(mGpa); }
        }

        public bool IsValedictorian
        {
            get { return mIsValedictorian; }
        }

        public bool IsRewardsGranted
        {
            get { return mRewardsGranted; }
        }

        public int RequiredNumberOfCredit
        {
            get { return mAcademicDegreeStaticData.RequiredNumberOfCredit; }
        }
        #endregion Export Accessors

        #region Variables For Persistance
        protected AcademicDegreeNames mAcademicDegreeName;   //The name of the degree this is
        /// <summary>
        /// Not persisted by ExportContent; it is rebuilt from the degree name by OnLoadFixup.
        /// </summary>
        protected AcademicDegreeStaticData mAcademicDegreeStaticData;
        protected int mEarnedNumberOfCreditsTowardDegree;
        protected int mGeneralsBonusCreditsTowardDegree;
        protected int mSUATBonusCreditsTowardDegree;
        /// <summary>
        /// Blended per earned credit in CommitCreditsAndGpaEarnedForTerm and turned into a letter
        /// by AcademicsUtility.CalculateGrade.
        /// </summary>
        protected float mGpa;
        protected bool mIsValedictorian;
        protected bool mRewardsGranted;
        #endregion Variables For Persistance

        /// <summary>
        /// Leaves every field at its default, including null static data, until the fields are
        /// filled in and OnLoadFixup resolves the definition.
        /// </summary>
        private AcademicDegree()
        {
        }

        public AcademicDegree(AcademicDegreeNames degreeName, AcademicDegreeStaticData degreeStaticData)
        {
            InitAcademicDegree(degreeName, degreeStaticData, 0);
        }

        public AcademicDegree(AcademicDegreeNames degreeName, AcademicDegreeStaticData degreeStaticData, int numberOfCreditsEarnedTowardDegree)
        {
            InitAcademicDegree(degreeName, degreeStaticData, numberOfCreditsEarnedTowardDegree);
        }

        /// <summary>
        /// Only the name, static data and earned credits are set; both bonus pools, the GPA and the
        /// flags keep their defaults.
        /// </summary>
        protected void InitAcademicDegree(AcademicDegreeNames degreeName, AcademicDegreeStaticData degreeStaticData, int numberOfCreditsEarnedTowardDegree)
        {
            mAcademicDegreeName = degreeName;
            mAcademicDegreeStaticData = degreeStaticData;
            EarnedNumberOfCreditsTowardDegree = numberOfCreditsEarnedTowardDegree;
        }

        /// <summary>
        /// Replaces the generals pool rather than adding to it, and does nothing once Progress is
        /// past the cutoff. Progress already includes the current generals pool, so the check sees
        /// the old value. Otherwise the new amount is clipped so earned plus SUAT plus generals
        /// stays within the cap: with a cap of 60, 40 earned and 10 SUAT, a request for 20 is
        /// stored as 10.
        /// </summary>
        public void SetGeneralsBonusCredit(int credits)
        {
            if (Progress > AcademicDegreeManager.kBonusCreditCuttoff)
            {
                return;
            }

            // The cast truncates the product toward zero.
            int maxBonus = (int)(RequiredNumberOfCredit * AcademicDegreeManager.kBonusCreditCuttoff);
            int maxAdditional = maxBonus - (EarnedNumberOfCreditsTowardDegree + SUATBonusCreditsTowardDegree);
            credits = System.Math.Min(credits, maxAdditional);
            mGeneralsBonusCreditsTowardDegree = credits;
        }

        /// <summary>
        /// Mirrors SetGeneralsBonusCredit with the two pools swapped, so each pool's cap leaves
        /// room for the other's current amount.
        /// </summary>
        public void SetSUATBonusCredit(int credits)
        {
            if (Progress > AcademicDegreeManager.kBonusCreditCuttoff)
            {
                return;
            }

            int maxBonus = (int)(RequiredNumberOfCredit * AcademicDegreeManager.kBonusCreditCuttoff);
            int maxAdditional = maxBonus - (EarnedNumberOfCreditsTowardDegree + GeneralsBonusCreditsTowardDegree);
            credits = System.Math.Min(credits, maxAdditional);
            mSUATBonusCreditsTowardDegree = credits;
        }

        /// <summary>
        /// A null-safe form of IsDegreeCompleted: a missing definition counts as not earned.
        /// </summary>
        public bool HasEarnedDegree()
        {
            if (mAcademicDegreeStaticData != null)
            {
                if (NumberOfCreditsTowardDegree >= mAcademicDegreeStaticData.RequiredNumberOfCredit)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The first-term check looks at earned credits only, bonuses excluded. If only bonus credits
        /// are present, the term's GPA is stored as it is.
        /// </summary>
        public void CommitCreditsAndGpaEarnedForTerm(int numberOfCreditsEarned, float gpaPercentForTerm)
        {
            if (EarnedNumberOfCreditsTowardDegree == 0)
            {
                //First term, gpa is just whatever came out of the term
                EarnedNumberOfCreditsTowardDegree = numberOfCreditsEarned;
                mGpa = gpaPercentForTerm;
            }
            else
            {
                //Some prior terms, we have to take the prior gpa, and blend it with the gpa gotten during the term
                float previousGpaTotal = mGpa * EarnedNumberOfCreditsTowardDegree;
                float thisTermGpaTotal = gpaPercentForTerm * numberOfCreditsEarned;
                // Earned credits must be increased before the division so the divisor includes
                // this term. The earned total is above zero here, so the divisor is never zero.
                EarnedNumberOfCreditsTowardDegree += numberOfCreditsEarned;
                mGpa = (previousGpaTotal + thisTermGpaTotal) / (EarnedNumberOfCreditsTowardDegree);
            }
        }

        /// <summary>
        /// Overwrites the GPA directly, bypassing blending; a later commit weights this value by
        /// the credits already earned.
        /// </summary>
        public void SetGpa(float gpa)
        {
            mGpa = gpa;
        }

        /// <summary>
        /// The flag is only ever set here, never cleared, except by ImportContent or
        /// MergeTravelData overwriting it.
        /// </summary>
        public void SetValedictorian()
        {
            mIsValedictorian = true;
        }

        public void SetRewardsGranted()
        {
            mRewardsGranted = true;
        }

        /// <summary>
        /// Looks the definition up again by Guid after load; returns false when the manager has
        /// none for this name, leaving the static data null.
        /// </summary>
        public bool OnLoadFixup()
        {
            mAcademicDegreeStaticData = AcademicDegreeManager.GetStaticElement(Guid);
            return (mAcademicDegreeStaticData != null);
        }

        /// <summary>
        /// Creates the diploma out of the world with this degree in its init parameters, then moves
        /// it into the Sim's inventory; if that fails the object is destroyed so none is left lying
        /// out of the world. If creation returns null nothing further happens.
        /// </summary>
        public void GiveUniversityDiploma(Sim sim, string schoolName)
        {
            UniversityDiplomaInitParameters ini = new UniversityDiplomaInitParameters(schoolName, sim, this);

            IGameObject diploma = GlobalFunctions.CreateObject("sculptureWallDiplomaEP09",
                ProductVersion.EP9, Vector3.OutOfWorld, 0, Vector3.UnitZ, "Sims3.Gameplay.Rewards.UniversityDiploma", ini);

            if ( diploma != null
                && sim.TryAddObjectToInventory( diploma ) == false )
            {
                diploma.Destroy();
                diploma = null;
            }
        }

        [Tunable, TunableComment("Float. For each beneficial trait the Sim has, this multiplier is added to the other academic performance multipliers")]
        private static float kPerformanceMultiplierPerBeneficialTrait = 0.05f;

        [Tunable, TunableComment("Float. For each detrimental trait the Sim has, this multiplier is subtracted from the other academic performance multipliers")]
        private static float kPerformanceMultiplierPerDetrimentalTrait = 0.05f;

        /// <summary>
        /// Returns a net adjustment starting at 0: with both tunables at 0.05, two beneficial
        /// traits and one detrimental trait give 0.05. A null description gives 0. Needs the static
        /// data for its trait lists.
        /// </summary>
        public float GetPerformanceMultiplier(SimDescription simDescription)
        {
            float multiplier = 0;

            if (simDescription != null)
            {
                TraitManager manager = simDescription.TraitManager;
                foreach (TraitNames beneficialTrait in mAcademicDegreeStaticData.BeneficialTraits)
                {
                    if (manager.HasElement(beneficialTrait))
                    {
                        multiplier += kPerformanceMultiplierPerBeneficialTrait;
                    }
                }

                foreach (TraitNames detrimentTrait in mAcademicDegreeStaticData.DetrimentalTraits)
                {
                    if (manager.HasElement(detrimentTrait))
                    {
                        multiplier -= kPerformanceMultiplierPerDetrimentalTrait;
                    }
                }
            }

            return multiplier;
        }

        /// <summary>
        /// A read-only projection that includes bonus credits: 90 of 120 plus 15 new credits gives
        /// 0.875. Nothing is stored.
        /// </summary>
        public float AnticipatedDegreeProgressAfterCompletingTerm(int creditsEarned)
        {
            int newAmount = NumberOfCreditsTowardDegree + creditsEarned;
            return (float) newAmount / mAcademicDegreeStaticData.RequiredNumberOfCredit;
        }

        #region IHasGuid<AcademicDegreeNames> Members

        /// <summary>
        /// The degree name doubles as the Guid; setting it does not re-resolve the static data,
        /// which OnLoadFixup does.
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


        #region IExportableContent Members

        /// <summary>
        /// Writes the seven persisted fields and always returns true; the static data is not
        /// written because it is rebuilt from the name.
        /// </summary>
        public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            writer.WriteUint64(kAcademicDegreeName, (UInt64) mAcademicDegreeName);
            writer.WriteInt32(kNumCreditsEarned, mEarnedNumberOfCreditsTowardDegree);
            writer.WriteInt32(kGeneralBonusCredits, mGeneralsBonusCreditsTowardDegree);
            writer.WriteInt32(kSUATBonusCredits, mSUATBonusCreditsTowardDegree);
            writer.WriteFloat(kGpa, mGpa);
            writer.WriteBool(kValedictorian, mIsValedictorian);
            writer.WriteBool(kRewardsGranted, mRewardsGranted);
            return true;
        }

        /// <summary>
        /// Reads the same seven keys back, passing 0 or false as each read's default, and always
        /// returns true. It leaves the static data untouched, so OnLoadFixup has to follow.
        /// </summary>
        public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            ulong impDegreeName;
            reader.ReadUint64(kAcademicDegreeName, out impDegreeName, 0);
            mAcademicDegreeName = (AcademicDegreeNames)impDegreeName;
            reader.ReadInt32(kNumCreditsEarned, out mEarnedNumberOfCreditsTowardDegree, 0);
            reader.ReadInt32(kGeneralBonusCredits, out mGeneralsBonusCreditsTowardDegree, 0);
            reader.ReadInt32(kSUATBonusCredits, out mSUATBonusCreditsTowardDegree, 0);
            reader.ReadFloat(kGpa, out mGpa, 0);
            reader.ReadBool(kValedictorian, out mIsValedictorian, false);
            reader.ReadBool(kRewardsGranted, out mRewardsGranted, false);
            return true;
        }

        /// <summary>
        /// Copies every persisted field from another instance only when the degree names match;
        /// otherwise nothing changes. The local static data reference is kept either way.
        /// </summary>
        public void MergeTravelData(AcademicDegree degree)
        {
            if (mAcademicDegreeName == degree.mAcademicDegreeName)
            {
                mEarnedNumberOfCreditsTowardDegree = degree.mEarnedNumberOfCreditsTowardDegree;
                mGeneralsBonusCreditsTowardDegree = degree.mGeneralsBonusCreditsTowardDegree;
                mSUATBonusCreditsTowardDegree = degree.mSUATBonusCreditsTowardDegree;
                mGpa = degree.mGpa;
                mIsValedictorian = degree.mIsValedictorian;
                mRewardsGranted = degree.mRewardsGranted;
            }
        }

        #endregion

        /// <summary>
        /// Reads just the name key, so a caller can tell which degree a stream holds without
        /// importing the rest.
        /// </summary>
        public static AcademicDegreeNames GetDegreeNameFromReader(IPropertyStreamReader reader)
        {
            ulong impDegreeName;
            reader.ReadUint64(kAcademicDegreeName, out impDegreeName, 0);
            return (AcademicDegreeNames)impDegreeName;
        }

        #region IDegreeEntry Members

        /// <summary>
        /// Gets the degree guid (incase you need to request something of this
        /// object). It is cast to be a simple uint.
        /// </summary>
        public uint DegreeGuid
        {
            // Narrows the enum to uint, although ExportContent writes it as a 64-bit value.
            get { return (uint)AcademicDegreeName; }
        }

        /// <summary>
        /// Gets the degree name (to be used in UI).
        /// </summary>
        public string DegreeName
        {
            get { 
                return mAcademicDegreeStaticData.DegreeName; 
            }
        }

        /// <summary>
        /// Gets the progress towards completing the degree.
        /// </summary>
        public float Progress
        {
            // Includes bonus credits, so it can pass 1: 110 earned plus 20 bonus of 120 required
            // gives about 1.08. It also gates both bonus setters against the cutoff.
            get { return ((float)(NumberOfCreditsTowardDegree) / (float)(RequiredNumberOfCredit)); }
        }

        /// <summary>
        /// Gets a string representing the icon name at the GFX path for this degree.
        /// </summary>
        public string DegreeIcon
        {
            get
            {
                return mAcademicDegreeStaticData.DegreeIcon;
            }
        }

        /// <summary>
        /// Gets a string representing your current GPA with this degree
        /// (UI only please)
        /// </summary>
        public string CurrentGpaAsString
        {
            // Uses the name of the letter-grade enum value as the display text.
            get { return CurrentGpaAsLetterGrade.ToString(); }
        }

        /// <summary>
        /// Gets a string of the description key. The full text can be obtained
        /// by doing: Localization.LocalizeString(DegreeDescriptionKey).
        /// To get a descriptive string of how much you earned for this degree,
        /// and how much left to go, use the same function with new parameters:
        /// Localization.LocalizeString(DegreeDescriptionKey, Earned, (required-earned));
        /// </summary>
        public string DegreeDescriptionKey
        {
            get
            {
                return mAcademicDegreeStaticData.DegreeDescKey;
            }
        }

        #endregion
    }
    /// <summary>
    /// Unlike AcademicDegree, every credit pool has a public setter with no cap and there is no
    /// static data or completion check.
    /// </summary>
    [Persistable]
    public class MiniDegree
    {
        protected AcademicDegreeNames mAcademicDegreeName;   //The name of the degree this is
        protected int mEarnedNumberOfCreditsTowardDegree;
        protected int mSUATBonusCreditsTowardDegree;
        protected int mGeneralsBonusCreditsTowardDegree;
        protected float mGpa;

        /// <summary>
        /// Get/Set The name of the degree this is
        /// </summary>
        public AcademicDegreeNames AcademicDegreeName
        {
            get { return mAcademicDegreeName; }
            set { mAcademicDegreeName = value; }
        }

        /// <summary>
        /// Get the sum of all the credits toward this degree
        /// </summary>
        public int NumberOfCreditsTowardDegree
        {
            get { return EarnedNumberOfCreditsTowardDegree + BonusNumberOfCreditsTowardDegree; }
        }

        /// <summary>
        /// Get the sum of bonus credits towards this degree
        /// </summary>
        public int BonusNumberOfCreditsTowardDegree
        {
            get { return mGeneralsBonusCreditsTowardDegree + mSUATBonusCreditsTowardDegree; }
        }

        /// <summary>
        /// Get the number of earned credits towards this degree
        /// </summary>
        public int EarnedNumberOfCreditsTowardDegree
        {
            get { return mEarnedNumberOfCreditsTowardDegree; }
            set { mEarnedNumberOfCreditsTowardDegree = value; }
        }

        /// <summary>
        /// Get/Set The number of bonus credits received for being a Summer U Alum
        /// </summary>
        public int SUATBonusCreditsTowardDegree
        {
            get { return mSUATBonusCreditsTowardDegree; }
            set { mSUATBonusCreditsTowardDegree = value; }
        }

        /// <summary>
        /// Get/Set The number of bonus credits received for being a general sim
        /// </summary>
        public int GeneralsBonusCreditsTowardDegree
        {
            get { return mGeneralsBonusCreditsTowardDegree; }
            set { mGeneralsBonusCreditsTowardDegree = value; }
        }

        /// <summary>
        /// Get/Set the gpa of this degree
        /// </summary>
        public float GpaAsFloat
        {
            get { return mGpa; }
            set { mGpa = value; }
        }

    }
}
