/*
 * Story progression action that adds a human child to a household, or forces a baby. The
 * constructor picks a household and chooses parents among its members, first demanding eligible
 * couples and then accepting singles. A missing parent may be filled by a partner found through
 * relationships. The constructor also adjusts the age on vacation or in a university world.
 * Multiplier raises the weight when the two parents are partners, and IsValid needs both parents
 * to still pass CanParticipateInPregnancy. Execute either starts a real pregnancy or instantiates
 * the child directly into the household. If the parents are not partners, it then starts a romance
 * between them.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace;

namespace Sims3.Gameplay.StoryProgression
{
    class AddSim : StoryAction
    {
        /// <summary>
        /// Applied in Multiplier only when the chosen mom's Partner is the chosen dad.
        /// </summary>
        [Tunable, TunableComment("[Range: [0,Inf] Multiplier for adding Sims to households with more than one parent")]
        static float kMultiplierForTwoParents = 1.5f;

        ulong mHouseholdId;
        CAS.SimUtils.SimCreationSpec mSim;
        /// <summary>
        /// These ids stay zero when no parent was found. IsValid then fails because
        /// SimDescription.Find gives no match.
        /// </summary>
        ulong mMom;
        ulong mDad;

        protected override bool IsMajorAction
        {
            get { return false; }
        }

        public AddSim(bool bForceBaby, ActionTuning tuning)
            : base(tuning)
        {
            List<Household> candidateHouseholds = new List<Household>();
            // Unlike the pet actions, this reads sHouseholdList. It skips null entries and the
            // travel household as well as special, active or full households.
            foreach (Household household in Household.sHouseholdList)
            {
                if (household != null && !household.IsSpecialHousehold && !household.IsActive  && household != GameStates.TravelHousehold && household.CanAddSpeciesToHousehold(CASAgeGenderFlags.Human))
                    candidateHouseholds.Add(household);
            }
            Household selectedHousehold = null;
            if (candidateHouseholds.Count > 0)
                selectedHousehold = RandomUtil.GetRandomObjectFromList<Household>(candidateHouseholds);
            
            if (selectedHousehold != null)
            {
                mHouseholdId = selectedHousehold.HouseholdId;

                mSim = new CAS.SimUtils.SimCreationSpec();

                List<SimDescription> eligibleParents = new List<SimDescription>();
                foreach (SimDescription parent in selectedHousehold.SimDescriptions)
                {
                    // The first pass accepts only members whose partner is also eligible. If that
                    // finds nobody, the second pass also accepts members with no partner.
                    if (CanParticipateInPregnancy(parent, true, true))
                        eligibleParents.Add(parent);
                }

                if (eligibleParents.Count < 1)
                {
                    foreach (SimDescription parent in selectedHousehold.SimDescriptions)
                    {
                        if (CanParticipateInPregnancy(parent, true, false))
                            eligibleParents.Add(parent);
                    }
                }

                SimDescription dad, mom;
                CAS.SimUtils.SimCreationSpec.ChooseParents(eligibleParents, out dad, out mom);

                // An outside partner is searched for only when the single chosen parent has no
                // partner. FindPartner can return null, which leaves a parent missing so that
                // IsValid rejects the action.
                if (mom == null && dad != null && dad.Partner == null)
                    mom = FindPartner(dad);

                if (dad == null && mom != null && mom.Partner == null)
                    dad = FindPartner(mom);

                // A forced Baby is set before the world checks, so vacation and university rules
                // can still override it.
                if (bForceBaby)
                    mSim.Age = CASAgeGenderFlags.Baby;

                if (GameUtils.IsOnVacation())
                {
                    bForceBaby = false;

                    // On vacation the Baby and Toddler bits are cleared. If no age bit is left,
                    // Child is used. For example, a forced Baby becomes 0 after clearing and then
                    // becomes Child.
                    mSim.Age &= ~(CASAgeGenderFlags.Baby | CASAgeGenderFlags.Toddler);
                    if ((mSim.Age & CASAgeGenderFlags.AgeMask) == 0)
                        mSim.Age |= CASAgeGenderFlags.Child;
                }
                else if (GameUtils.IsUniversityWorld())
                {
                    bForceBaby = false;
                    // In a university world the age is overwritten to YoungAdult, whatever was set
                    // before.
                    mSim.Age = CASAgeGenderFlags.YoungAdult;
                }

                mSim.Normalize();

                if (mom != null)
                    mMom = mom.SimDescriptionId;
                if (dad != null)
                    mDad = dad.SimDescriptionId;
            }
        }

        /// <summary>
        /// Unlike the pet actions, every demographic gets Modify and then Add, with none skipped.
        /// </summary>
        public override void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics)
        {
            Household household = Household.Find(mHouseholdId);
            if (household != null && mSim != null)
            {
                CAS.SimUtils.HouseholdCreationSpec householdSpec = CAS.SimUtils.HouseholdCreationSpec.MakeFromHousehold(household);
                householdSpec.Sims.Add(mSim);

                foreach (Demographics.Demographic demographic in demographics)
                    demographic.Modify(household, householdSpec);

                foreach (Demographics.Demographic demographic in demographics)
                    demographic.Add(mSim);
            }
        }

        /// <summary>
        /// Decides whether a sim can be a parent. The household must exist, not be active or the
        /// travel household, and be able to take a human. Mummies and EP11 bots are excluded. With
        /// checkPartner, an existing partner must also pass, and forcePartner rejects sims without
        /// one. Females must also not be pregnant and not be mid-aging.
        /// </summary>
        static bool CanParticipateInPregnancy(SimDescription sim, bool checkPartner, bool forcePartner)
        {
            Household household = sim.Household;

            if (household == null || household.IsActive || household == GameStates.TravelHousehold || !household.CanAddSpeciesToHousehold(CASAgeGenderFlags.Human))
                return false;

            if (sim.IsMummy || sim.IsEP11Bot)
                return false;

            if (checkPartner)
            {
                if (sim.Partner != null)
                {
                    // The partner is checked with checkPartner false, so the check goes only one
                    // level deep and never loops back to the original sim.
                    if (!CanParticipateInPregnancy(sim.Partner, false, false))
                        return false;
                }
                else if (forcePartner)
                {
                    return false;
                }
            }

            bool isAdult = false;
            // The age rules differ by world. In a university world, males must be Adult or older
            // and females must be exactly Adult. Elsewhere, males must be YoungAdult or older and
            // females must be YoungAdult or Adult, which leaves out female elders.
            if (GameUtils.IsUniversityWorld())
            {
                if (sim.IsMale)
                    isAdult = sim.AdultOrAbove;
                else
                    isAdult = sim.Adult;
            }
            else if (sim.IsMale)
                isAdult = sim.YoungAdultOrAbove;
            else
                isAdult = sim.YoungAdultOrAdult;

            if (sim.IsMale)
                return isAdult;

            return (isAdult && !sim.IsPregnant && !sim.AgingState.IsAgingInProgress());
        }

        public override float Multiplier()
        {
            float multiplier = base.Multiplier();

            SimDescription mom = SimDescription.Find(mMom);
            SimDescription dad = SimDescription.Find(mDad);
            if (mom != null && dad != null && mom.Partner == dad)
                multiplier *= kMultiplierForTwoParents;

            return multiplier;            
        }

        public override bool IsValid()
        {
            SimDescription mom = SimDescription.Find(mMom);
            SimDescription dad = SimDescription.Find(mDad);

            // Both parents must still resolve and must still pass the eligibility check with the
            // partner test off at the time of validation.
            if (mHouseholdId == 0 || mSim == null || mom == null || dad == null)
                return false;
            if (CanParticipateInPregnancy(mom, false, false) && CanParticipateInPregnancy(dad, false, false))
                return true;
            return false;
        }

        public override void Execute()
        {
            Household household = Household.Find(mHouseholdId);
            SimDescription mom = SimDescription.Find(mMom);
            SimDescription dad = SimDescription.Find(mDad);
            // The pregnancy path is taken only for an exact Baby age with both parents in the
            // world. The mom must also not be pregnant, have a home lot, and be YoungAdult or
            // Adult. Vacation and university ages never equal Baby, so those worlds always use the
            // direct path.
            if (mSim.Age == CASAgeGenderFlags.Baby && mom != null && dad != null && mom.CreatedSim != null
                && dad.CreatedSim != null && !mom.IsPregnant && mom.LotHome != null && mom.YoungAdultOrAdult)
            {
                // The mom's last name is stored on the spec before the pregnancy starts, and it is
                // reused as the family name for the romance.
                mSim.FamilyName = mom.LastName;

                // A romance is started only if the pregnancy actually began and the mom is not
                // already partnered with this dad.
                if (Pregnancy.Start(mom.CreatedSim, dad.CreatedSim) && mom.Partner != dad)
                    CAS.SimUtils.HouseholdCreationSpec.InitializeRomance(mom, dad, null, mSim.FamilyName);
            }
            else
            {
                // The household is checked only on this path, because the pregnancy path never
                // uses it.
                if (household == null)
                    return;
                // The child is built from both parents. A null result skips the rest of the path.
                SimDescription child = mSim.Instantiate(dad, mom);
                if (child != null)
                {
                    MidlifeCrisisManager.OnHadChild(mom);
                    MidlifeCrisisManager.OnHadChild(dad);
                    household.Add(child);
                    child.SendSimHome();

                    // Only a baby triggers the kNewBaby event, but romance setup also covers the
                    // vacation Child and the university YoungAdult below.
                    if (child.Age == CASAgeGenderFlags.Baby)
                    {
                        EventTracker.SendEvent(new SimDescriptionEvent(EventTypeId.kNewBaby, child));
                        if (mom != null && dad != null && mom.Partner != dad)
                            CAS.SimUtils.HouseholdCreationSpec.InitializeRomance(mom, dad, child, child.LastName);
                    }
                    else if (GameUtils.IsOnVacation() && child.Age == CASAgeGenderFlags.Child || GameUtils.IsUniversityWorld() && child.Age == CASAgeGenderFlags.YoungAdult)
                    {
                        // Reached for a vacation Child or a university YoungAdult. Because &&
                        // binds tighter than ||, each world is paired with its own age.
                        if (mom != null && dad != null && mom.Partner != dad)
                            CAS.SimUtils.HouseholdCreationSpec.InitializeRomance(mom, dad, child, child.LastName);
                    }
                }
            }
        }

        /// <summary>
        /// Looks for a partner among opposite-gender sims with no partner of their own who have a
        /// household and are neither mummy nor EP11 bot. Sims in a romantic relationship are
        /// collected and win, with one picked at random. Otherwise the sim with the highest liking
        /// who passes CanHaveAutonomousRomance is returned, and that liking must exceed -100. The
        /// result is null if nobody qualifies.
        /// </summary>
        SimDescription FindPartner(SimDescription parent)
        {
            Relationship[] relationships = Relationship.GetRelationships(parent);

            SimDescription bestPartner = null;
            float bestLikeForPartner = -100;
            List<SimDescription> bestInvisiblePartners = new List<SimDescription>();
            foreach (Relationship relationship in relationships)
            {
                SimDescription otherSim = relationship.GetOtherSimDescription(parent);
                if (parent.Gender != otherSim.Gender && otherSim.Partner == null && otherSim.Household != null && !otherSim.IsMummy && !otherSim.IsEP11Bot)
                {
                    if (relationship.AreRomantic())
                    {
                        bestInvisiblePartners.Add(otherSim);
                    }
                    else
                    {
                        if (parent.CanHaveAutonomousRomance(otherSim) == true)
                        {
                            if (relationship.LTR.Liking > bestLikeForPartner)
                            {
                                bestLikeForPartner = relationship.LTR.Liking;
                                bestPartner = otherSim;
                            }
                        }
                    }
                }
            }

            if (bestInvisiblePartners.Count > 0)
            {
                // The random index is drawn with Count - 1 as the bound, so that it falls within
                // the list.
                return bestInvisiblePartners[RandomUtil.GetInt(bestInvisiblePartners.Count - 1)];
            }
            else
            {
                return bestPartner;
            }
        }


        public override string ToString()
        {
            Household household = Household.Find(mHouseholdId);
            return base.ToString() + ": " + (mSim != null ? mSim.ToString() : "???") + " to " + (household != null ? household.ToString() : "???");
        }


        private class Factory : StoryActionFactory
        {
            /// <summary>
            /// "Add Sim" leaves the age to the spec, while "Have Baby" forces Baby. Any other key
            /// makes CreateAction return null.
            /// </summary>
            const string kAddSimKey = "Add Sim";
            const string kHaveBabyKey = "Have Baby";

            public override string[] GetActionKeys()
            {
                return new string[] { kAddSimKey, kHaveBabyKey };
            }

            public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
            {
                if (actionParams.ActionKey == kAddSimKey)
                {
                    return new AddSim(false, tuning);
                }
                else if (actionParams.ActionKey == kHaveBabyKey)
                {
                    return new AddSim(true, tuning);
                }

                return null;
            }
        }
    }
}
