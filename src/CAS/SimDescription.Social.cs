/*
 * Adds social state to SimDescription: a two-way partner link, relationship lookups,
 * family-relation labels, romance eligibility driven by two gender-preference counters, reputation
 * counters and one-time "first" milestones. SetPartner and ClearPartner keep the partner link
 * two-sided by editing the other description's mPartner directly. IsMarried and IsEngaged read the
 * long-term relationship with that partner. Gender-preference counters only grow through the
 * Internal increase methods or drop back to zero, while one static counter tracks increases toward
 * a sim's own gender. First kiss and first romance store the other sim's id once and raise an
 * event only when this description has an instantiated sim.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.CAS
{
    public partial class SimDescription
    {
        /// <summary>
        /// Static, so one count is shared by all descriptions. It rises whenever a sim's preference
        /// for its own gender is increased and returns to zero only through
        /// ResetUserDirectedCountOfSameSexGenderPreference.
        /// </summary>
        private static int sUserDirectedCountOfSameSexGenderPreference;

        /// <summary>
        /// These two counters are compared against each other rather than used as absolute values.
        /// Both at zero means no preference, which NotOpposedToRomanceWithGender treats as open to
        /// either gender.
        /// </summary>
        private int mGenderPreferenceMale;
        private int mGenderPreferenceFemale;
        private Reputation mReputation = Reputation.None;
        private int mNumberOfRomanticBetrayals;
        private int mNumberOfCheatingRelationships;
        /// <summary>
        /// Zero means nothing is recorded. HadFirstKiss and HadFirstRomance test for zero, so an id
        /// of zero would read as no first.
        /// </summary>
        private ulong mFirstKissSimId;
        private ulong mFirstRomanceSimId;
        private bool mHadFirstWooHoo;

        // Partner
        public SimDescription Partner
        {
            get { return mPartner; }
            set { mPartner = value; }
        }

        public ulong PartnerId
        {
            get { return mPartner != null ? mPartner.SimDescriptionId : 0; }
        }

        public bool HasPartner
        {
            get { return mPartner != null; }
        }

        /// <summary>
        /// Links both directions. If the current partner still points back here and is being
        /// replaced, that back-link is cleared first. Example: A is partnered with B, and
        /// A.SetPartner(C) sets B.mPartner to null, A.mPartner to C and C.mPartner to A. Passing
        /// null only detaches.
        /// </summary>
        public void SetPartner(SimDescription partner)
        {
            if (mPartner != null && mPartner != partner && mPartner.mPartner == this)
            {
                mPartner.mPartner = null;
            }
            mPartner = partner;
            if (partner != null)
            {
                partner.mPartner = this;
            }
        }

        /// <summary>
        /// The cast gives null for any ISimDescription that is not a SimDescription. Such a call
        /// therefore just detaches the current partner.
        /// </summary>
        public void SetPartner(ISimDescription partner)
        {
            SetPartner(partner as SimDescription);
        }

        public void ClearPartner()
        {
            // The partner's link is cleared only if it still points here, so a partner already
            // linked to someone else keeps that link.
            if (mPartner != null && mPartner.mPartner == this)
            {
                mPartner.mPartner = null;
            }
            mPartner = null;
        }

        /// <summary>
        /// Returns Undefined when there is no partner or no relationship with it. Passing false
        /// means the lookup never creates a relationship.
        /// </summary>
        private LongTermRelationshipTypes PartnerLtr
        {
            get
            {
                if (mPartner == null)
                {
                    return LongTermRelationshipTypes.Undefined;
                }
                Relationship relationship = Relationship.Get(this, mPartner, false);
                return relationship != null ? relationship.LTR.CurrentLTR : LongTermRelationshipTypes.Undefined;
            }
        }

        public bool IsMarried
        {
            get { return PartnerLtr == LongTermRelationshipTypes.Spouse; }
        }

        public bool IsEngaged
        {
            get { return PartnerLtr == LongTermRelationshipTypes.Fiancee; }
        }

        // Relationships
        public Relationship GetRelationship(SimDescription other, bool createIfNone)
        {
            return Relationship.Get(this, other, createIfNone);
        }

        public Relationship GetRelationship(SimDescription other, bool createIfNone, bool checkForAttraction)
        {
            return Relationship.Get(this, other, createIfNone, checkForAttraction);
        }

        /// <summary>
        /// Tries the argument as a full description first, then looks one up by id. A found
        /// description gives the existing relationship without creating one. Otherwise the call
        /// falls back to this sim's own mini description, and returns null if there is none.
        /// </summary>
        public IMiniRelationship GetMiniRelationship(IMiniSimDescription other)
        {
            if (other == null)
            {
                return null;
            }
            SimDescription otherDesc = other as SimDescription;
            if (otherDesc == null)
            {
                otherDesc = Find(other.SimDescriptionId);
            }
            if (otherDesc != null)
            {
                return Relationship.Get(this, otherDesc, false);
            }
            MiniSimDescription mine = MiniSimDescription.Find(mSimDescriptionId);
            return mine != null ? mine.GetMiniRelationship(other) : null;
        }

        public bool IsBloodRelated(SimDescription other)
        {
            // Returns false whenever either genealogy is missing.
            return other != null && mGenealogy != null && other.Genealogy != null && mGenealogy.IsBloodRelated(other.Genealogy);
        }

        public int NumNonFamilyRelationships()
        {
            int count = 0;
            // Relationships whose other description resolves to null are skipped.
            foreach (Relationship relationship in Relationship.Get(this))
            {
                SimDescription other = relationship.GetOtherSimDescription(this);
                if (other != null && !IsBloodRelated(other))
                {
                    count++;
                }
            }
            return count;
        }

        public int NumNonFamilyFriends()
        {
            int count = 0;
            foreach (Relationship relationship in Relationship.Get(this))
            {
                SimDescription other = relationship.GetOtherSimDescription(this);
                // Counts the same set as NumNonFamilyRelationships, but also requires AreFriends
                // to hold.
                if (other != null && !IsBloodRelated(other) && relationship.AreFriends())
                {
                    count++;
                }
            }
            return count;
        }

        public string GetMyFamilialDescriptionFor(IMiniSimDescription other)
        {
            Genealogy mine = mGenealogy;
            Genealogy theirs = other != null ? other.CASGenealogy as Genealogy : null;
            // Returns empty when either genealogy is missing or when both are the same object,
            // which is the self case.
            if (mine == null || theirs == null || mine == theirs)
            {
                return string.Empty;
            }
            string key = null;
            // The first test that holds picks the key, so the order decides the label when more
            // than one relation applies. Unmatched pairs keep key null.
            if (Genealogy.IsParent(mine, theirs)) key = "Parent";
            else if (Genealogy.IsChild(mine, theirs)) key = "Child";
            else if (Genealogy.IsSibling(mine, theirs)) key = "Sibling";
            else if (Genealogy.IsHalfSibling(mine, theirs)) key = "HalfSibling";
            else if (Genealogy.IsGrandparent(mine, theirs)) key = "Grandparent";
            else if (Genealogy.IsGrandchild(mine, theirs)) key = "Grandchild";
            else if (Genealogy.IsGreatGrandparent(mine, theirs)) key = "GreatGrandparent";
            else if (Genealogy.IsGreatGrandchild(mine, theirs)) key = "GreatGrandchild";
            else if (Genealogy.IsUncle(mine, theirs)) key = "Uncle";
            else if (Genealogy.IsNephew(mine, theirs)) key = "Nephew";
            else if (Genealogy.IsCousin(mine, theirs)) key = "Cousin";
            else if (Genealogy.IsStepParent(mine, theirs)) key = "StepParent";
            else if (Genealogy.IsStepChild(mine, theirs)) key = "StepChild";
            else if (Genealogy.IsStepSibling(mine, theirs)) key = "StepSibling";
            else if (Genealogy.IsParentInLaw(mine, theirs)) key = "ParentInLaw";
            else if (Genealogy.IsChildInLaw(mine, theirs)) key = "ChildInLaw";
            else if (Genealogy.IsSiblingInLaw(mine, theirs)) key = "SiblingInLaw";
            // The key is appended to "Gameplay/Socializing:" and localized with this sim's
            // IsFemale flag.
            return key == null ? string.Empty : Localization.LocalizeString(IsFemale, "Gameplay/Socializing:" + key);
        }

        // Romance and gender preference
        public bool CanHaveRomanceWith(SimDescription other)
        {
            // Requires two distinct human descriptions.
            if (other == null || other == this || !IsHuman || !other.IsHuman)
            {
                return false;
            }
            // Both sims must be teen or older and must agree on being teens. A teen paired with an
            // adult fails because Teen differs.
            if (!TeenOrAbove || !other.TeenOrAbove || Teen != other.Teen)
            {
                return false;
            }
            // A missing genealogy on either side does not block romance.
            return mGenealogy == null || other.Genealogy == null || !mGenealogy.IsSufficientlyRelatedToRuleOutRomance(other.Genealogy);
        }

        public bool NotOpposedToRomanceWithGender(CASAgeGenderFlags gender)
        {
            // With no preference recorded, every gender is accepted.
            if (mGenderPreferenceMale == 0 && mGenderPreferenceFemale == 0)
            {
                return true;
            }
            // Ties count as not opposed. With male 2 and female 2 both genders pass; with male 3
            // and female 1 only Male passes. Any flag other than Male goes through the female
            // comparison.
            return gender == CASAgeGenderFlags.Male ? mGenderPreferenceMale >= mGenderPreferenceFemale : mGenderPreferenceFemale >= mGenderPreferenceMale;
        }

        public bool CanAutonomouslyBeRomanticWithGender(CASAgeGenderFlags gender)
        {
            // Unlike NotOpposedToRomanceWithGender, this needs a positive count: both at zero
            // gives false. Male 1 and female 1 allows both genders; male 0 and female 2 allows
            // only females.
            int preference = gender == CASAgeGenderFlags.Male ? mGenderPreferenceMale : mGenderPreferenceFemale;
            int other = gender == CASAgeGenderFlags.Male ? mGenderPreferenceFemale : mGenderPreferenceMale;
            return preference > 0 && preference >= other;
        }

        public bool CanAutonomouslyBeRomanticWithMales
        {
            get { return CanAutonomouslyBeRomanticWithGender(CASAgeGenderFlags.Male); }
        }

        public bool CanAutonomouslyBeRomanticWithFemales
        {
            get { return CanAutonomouslyBeRomanticWithGender(CASAgeGenderFlags.Female); }
        }

        public bool CheckAutonomousGenderPreference(SimDescription other)
        {
            return other != null && CanAutonomouslyBeRomanticWithGender(other.Gender);
        }

        public bool CanHaveAutonomousRomance(SimDescription other)
        {
            // Needs general eligibility plus autonomous gender preference in both directions.
            return CanHaveRomanceWith(other) && CheckAutonomousGenderPreference(other) && other.CheckAutonomousGenderPreference(this);
        }

        public bool GenderPreferenceIsFemale()
        {
            // The comparison is strict, so ties give false.
            return mGenderPreferenceFemale > mGenderPreferenceMale;
        }

        public void InternalIncreaseGenderPreferenceMale()
        {
            mGenderPreferenceMale++;
            // The shared same-sex counter moves only when the sim's own gender matches the
            // preference being raised.
            if (IsMale)
            {
                sUserDirectedCountOfSameSexGenderPreference++;
            }
        }

        public void InternalIncreaseGenderPreferenceFemale()
        {
            mGenderPreferenceFemale++;
            if (IsFemale)
            {
                sUserDirectedCountOfSameSexGenderPreference++;
            }
        }

        /// <summary>
        /// The shared static counter is not rolled back.
        /// </summary>
        public void SetNeutralGenderPreference()
        {
            mGenderPreferenceMale = 0;
            mGenderPreferenceFemale = 0;
        }

        public static void ResetUserDirectedCountOfSameSexGenderPreference()
        {
            sUserDirectedCountOfSameSexGenderPreference = 0;
        }

        // Reputation
        public Reputation Reputation
        {
            get { return mReputation; }
        }

        public void SetReputation(Reputation reputation)
        {
            mReputation = reputation;
        }

        public int NumberOfRomanticBetrayals
        {
            get { return mNumberOfRomanticBetrayals; }
        }

        public int NumberOfCheatingRelationships
        {
            get { return mNumberOfCheatingRelationships; }
        }

        public void IncrementNumberOfRomanticBetrayals()
        {
            mNumberOfRomanticBetrayals++;
        }

        public void IncrementNumberOfCheatingRelationships()
        {
            mNumberOfCheatingRelationships++;
        }

        /// <summary>
        /// Restores the initial values: Reputation.None and both counters at zero.
        /// </summary>
        public void ResetReputationStatistics()
        {
            mReputation = Reputation.None;
            mNumberOfRomanticBetrayals = 0;
            mNumberOfCheatingRelationships = 0;
        }

        // Firsts
        public bool HadFirstKiss
        {
            get { return mFirstKissSimId != 0; }
        }

        public bool HadFirstRomance
        {
            get { return mFirstRomanceSimId != 0; }
        }

        public bool HadFirstWooHoo
        {
            get { return mHadFirstWooHoo; }
        }

        public void SetFirstKiss(SimDescription other)
        {
            // Only the first call with a non-null sim records anything; later calls are ignored.
            if (HadFirstKiss || other == null)
            {
                return;
            }
            mFirstKissSimId = other.SimDescriptionId;
            // The id is stored even when this description has no instantiated sim, but then no
            // event is sent.
            if (mSim != null)
            {
                EventTracker.SendEvent(EventTypeId.kHadFirstKiss, mSim, other.CreatedSim);
            }
        }

        public void SetFirstRomance(SimDescription other)
        {
            if (HadFirstRomance || other == null)
            {
                return;
            }
            mFirstRomanceSimId = other.SimDescriptionId;
            if (mSim != null)
            {
                EventTracker.SendEvent(EventTypeId.kHadFirstRomance, mSim, other.CreatedSim);
            }
        }

        /// <summary>
        /// Unlike the other firsts, this has no guard and sends no event.
        /// </summary>
        public void SetFirstWooHoo()
        {
            mHadFirstWooHoo = true;
        }
    }
}
