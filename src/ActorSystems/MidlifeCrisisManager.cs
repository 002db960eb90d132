/*
 * Tracks a sim's life history and uses it to decide, when the sim becomes an adult, whether a
 * midlife crisis starts. The history covers marriage timing, timing of the first child, moving,
 * breakups, divorces and relatives' deaths. Static event handlers find the per-sim manager on the
 * SimDescription and update its counters; OnBecomeAdult turns them into a probability through
 * CalculateOdds and, on a successful roll, adds the crisis motive and buff. The crisis state lives
 * only in two buffs: IsHavingMidlifeCrisis checks for either one, and UpdateCrisisType swaps
 * between them depending on whether a crisis wish is promised. OnDayPassed and GetMinutesLeft
 * compare days spent in the current age with kCrisisLength to end the crisis, and SuccessfulEnding
 * rewards the sim by the number of wishes fulfilled. ExportContent and ImportContent carry the
 * eight history fields under fixed keys; the wish count and last update date are not among them.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;

namespace Sims3.Gameplay.ActorSystems
{
    [Persistable]
    public class MidlifeCrisisManager : IExportableContent
    {
        /// <summary>
        /// Most tunables below are odds terms added into CalculateOdds. Pairs named for 0 and 10,
        /// 0% and 100%, or -100 and 100 are the two endpoints that Scale interpolates between.
        /// Single mods are added once when their condition holds, and per-event mods are multiplied
        /// by the matching counter.
        /// </summary>
        [Tunable, TunableComment("Base chance of midlife crisis")]
        public static float kCrisisBaseChance = 0.01f;
        [Tunable, TunableComment("chance mod at career level 0")]
        public static float kCareerLevel0Chance = 0.10f;
        [Tunable, TunableComment("chance mod at career level 10")]
        public static float kCareerLevel10Chance = 0.01f;
        [Tunable, TunableComment("chance mod married at 0% of YA")]
        public static float kMarriageAge0Chance = 0.10f;
        [Tunable, TunableComment("chance mod married at 100% of YA")]
        public static float kMarriageAge100Chance = 0.01f;
        [Tunable, TunableComment("chance mod never Married")]
        public static float kNeverMarriedChance = 0.05f;
        [Tunable, TunableComment("chance mod kids at 0% of YA")]
        public static float kKidsAge0Chance = 0.10f;
        [Tunable, TunableComment("chance mod kids at 100% of YA")]
        public static float kKidsAge100Chance = 0.01f;
        [Tunable, TunableComment("chance mod average skills at 1")]
        public static float kSkills1Chance = 0.10f;
        [Tunable, TunableComment("chance mod average skills at 10")]
        public static float kSkills10Chance = 0.01f;
        [Tunable, TunableComment("chance mod never moved")]
        public static float kNeverMovedChance = 0.05f;
        [Tunable, TunableComment("chance mod per breakup")]
        public static float kPerBreakupChance = 0.01f;
        [Tunable, TunableComment("chance mod per divorce")]
        public static float kPerDivorceChance = 0.01f;
        [Tunable, TunableComment("chance mod per death")]
        public static float kPerDeathChance = 0.02f;
        [Tunable, TunableComment("chance mod average family relationship at -100")]
        public static float kMinRelationshipChance = 0.10f;
        [Tunable, TunableComment("chance mod average family relationship at 100")]
        public static float kMaxRelationshipChance = 0.01f;
        [Tunable, TunableComment("chance mod commitment issues")]
        public static float kCommitmentIssuesChance = 0.10f;
        [Tunable, TunableComment("chance mod ambitious")]
        public static float kAmbitiousChance = 0.01f;
        /// <summary>
        /// The summed odds are clamped into the range from kMinChance to kMaxChance, so the default
        /// roll chance always lies between 1% and 100%.
        /// </summary>
        [Tunable, TunableComment("Max total chance")]
        public static float kMaxChance = 1f;
        [Tunable, TunableComment("Min total chance")]
        public static float kMinChance = 0.010f;
        /// <summary>
        /// The crisis lasts this fraction of the current age stage, measured in sim days. For
        /// example, 0.25 of a 40-day stage gives 10 days.
        /// </summary>
        [Tunable, TunableComment("% length of crisis")]
        public static float kCrisisLength = 0.25f;
        /// <summary>
        /// SuccessfulEnding compares the wish count to these three thresholds with a strict
        /// greater-than. With the defaults, 16 or more wishes reaches Supreme, 11–15 reaches
        /// Pleasant and 6–10 reaches Barely.
        /// </summary>
        [Tunable, TunableComment("Supremely Fulfilled required wishes")]
        public static int kWishesForSupreme = 15;
        [Tunable, TunableComment("Pleasant Fulfilled required wishes")]
        public static int kWishesForPleasant = 10;
        [Tunable, TunableComment("Barely Fulfilled required wishes")]
        public static int kWishesForBarely = 5;
        [Tunable, TunableComment("Supremely Fulfilled lifetime point bonus")]
        public static float kPointsForSupreme = 1000;
        [Tunable, TunableComment("Pleasant Fulfilled lifetime point bonus")]
        public static float kPointsForPleasant = 500;
        [Tunable, TunableComment("Barely Fulfilled lifetime point bonus")]
        public static float kPointsForBarely = 250;
        /// <summary>
        /// A car counts only if it costs at least this much and belongs to the sim's home lot.
        /// Motorcycles count at any price.
        /// </summary>
        [Tunable, TunableComment("Car value neccessarily for it to cause feeling alive moodlet")]
        public static float kFeelingAliveMinCarValue = 500000;
        
        #region Stings

        const string kBeginCrisisSting = "sting_midlife_crisis";

        #endregion
        
        #region Persistable Members

        /// <summary>
        /// These are the property-stream keys used by ExportContent and ImportContent. Data written
        /// under a different key is not read back, and ImportContent then falls back to its
        /// defaults.
        /// </summary>
        const uint kGotMarried = 0xAD4E889;
        const uint kMarriageAgePercent = 0xAD4E88F;
        const uint kHadKids = 0xAD51B61;
        const uint kHadKidsAgePercent = 0xAD4E895;
        const uint kHasMoved = 0xAD4E89C;
        const uint kNumberBreakups = 0xAD4E8A3;
        const uint kNumberDivorces = 0xAD4E8AA;
        const uint kFamilyMembersDied = 0xAD4E8B0;

        #endregion
        
        #region Private Vars

        /// <summary>
        /// This is the sim whose history is tracked. Nearly every method reads its CreatedSim, so
        /// most behavior is skipped while no sim is instantiated.
        /// </summary>
        SimDescription mOwnerDescription;

        bool mGotMarried;
        /// <summary>
        /// This is the fraction of the young adult stage that had passed at the first marriage: 0
        /// if married before young adult, 1 if married as an adult or older. It defaults to 1 until
        /// a marriage is recorded.
        /// </summary>
        float mMarriageAgePercent = 1f;
        bool mHadKids;
        /// <summary>
        /// This is the same fraction for the first child, with the same 0 and 1 rules. It is read
        /// only when mHadKids is set.
        /// </summary>
        float mHadKidsAgePercent = 1f;
        bool mHasMoved;

        uint mNumberBreakups;
        uint mNumberDivorces;
        uint mFamilyMembersDied;
        /// <summary>
        /// This counts crisis wishes completed during the current crisis. It is reset when a crisis
        /// starts and when ForceEndCrisis runs with a sim present.
        /// </summary>
        uint mWishesFulfilled;

        /// <summary>
        /// This is stamped when a crisis starts and on each daily update during a crisis.
        /// GetMinutesLeft compares its weekday with today's.
        /// </summary>
        DateAndTime mLastUpdatedDate;

        #endregion

        #region Public Properties

        public uint WishesFulfilled
        {
            get { return mWishesFulfilled; }
        }

        #endregion
        
        #region Constructor

        /// <summary>
        /// When createInitialState is true, CreateInitialState reads the owner's CreatedSim
        /// relationships, so the owner must have an instantiated sim at that point.
        /// </summary>
        public MidlifeCrisisManager(SimDescription simDescription, bool createInitialState)
        {
            mOwnerDescription = simDescription;

            if ( createInitialState )
            {
                CreateInitialState();
            }
        }

        /// <summary>
        /// The parameterless constructor leaves mOwnerDescription null and every other field at its
        /// initializer default.
        /// </summary>
        MidlifeCrisisManager()
        { }

        #endregion
        
        #region Events Handlers

        /// <summary>
        /// A sim with no manager never rolls for a crisis. The roll itself happens in the instance
        /// OnBecomeAdult.
        /// </summary>
        public static void OnBecameAdult(SimDescription simDescription)
        {
            if (simDescription.MidlifeCrisisManager != null)
            {
                simDescription.MidlifeCrisisManager.OnBecomeAdult();
            }
        }

        /// <summary>
        /// Aging into elder ends an ongoing crisis through the normal reward path rather than the
        /// forced one.
        /// </summary>
        public static void OnBecameElder(SimDescription simDescription)
        {
            if (simDescription.MidlifeCrisisManager != null && simDescription.MidlifeCrisisManager.IsHavingMidlifeCrisis())
            {
                simDescription.MidlifeCrisisManager.SuccessfulEnding();
            }
        }

        /// <summary>
        /// Each spouse is handled the same way. An existing manager records only the first
        /// marriage, because later marriages see mGotMarried already set. When a spouse has no
        /// manager, one is created only if the other spouse is a selectable sim; that new manager
        /// rebuilds history from current relationships and then records this marriage as a real
        /// one.
        /// </summary>
        public static void OnBecameMarried(SimDescription simDescriptionA, SimDescription simDescriptionB)
        {
            if (simDescriptionA.MidlifeCrisisManager != null)
            {
                MidlifeCrisisManager manager = simDescriptionA.MidlifeCrisisManager;
                if (manager.mGotMarried == false)
                {
                    manager.SetInitialMarriedAge(false);
                }
            }
            else
            {
                if (simDescriptionB.CreatedSim != null && simDescriptionB.CreatedSim.IsSelectable == true)
                {
                    simDescriptionA.MidlifeCrisisManager = new MidlifeCrisisManager(simDescriptionA, true);
                    simDescriptionA.MidlifeCrisisManager.SetInitialMarriedAge(false);
                }
            }
            if (simDescriptionB.MidlifeCrisisManager != null)
            {
                MidlifeCrisisManager manager = simDescriptionB.MidlifeCrisisManager;
                if(manager.mGotMarried == false)
                {
                    manager.SetInitialMarriedAge(false);
                }
            }
            else
            {
                if (simDescriptionA.CreatedSim != null && simDescriptionA.CreatedSim.IsSelectable == true)
                {
                    simDescriptionB.MidlifeCrisisManager = new MidlifeCrisisManager(simDescriptionB, true);
                    simDescriptionB.MidlifeCrisisManager.SetInitialMarriedAge(false);
                }
            }
        }

        /// <summary>
        /// Only the first child sets the timing. For a young adult, the fraction is years in the
        /// stage divided by the stage length; for example, 10 years into a 20-year stage gives 0.5.
        /// Adults and older record 1, and anyone younger records 0.
        /// </summary>
        public static void OnHadChild(SimDescription simDesc)
        {
            if (simDesc != null)
            {
                MidlifeCrisisManager manager = simDesc.MidlifeCrisisManager;
                if (manager != null)
                {
                    if (manager.mHadKids == false)
                    {
                        manager.mHadKids = true;
                        if (simDesc.YoungAdult)
                        {
                            float length = AgingManager.Singleton.GetCurrentAgingStageLength(simDesc);
                            float years = simDesc.AgingYearsSinceLastAgeTransition;
                            manager.mHadKidsAgePercent = (years / length);
                        }
                        else if (simDesc.AdultOrAbove)
                        {
                            manager.mHadKidsAgePercent = 1f;
                        }
                        else
                        {
                            manager.mHadKidsAgePercent = 0f;
                        }
                    }
                }
            }
        }

        public static void OnMoved(SimDescription simDesc)
        {
            if (simDesc.MidlifeCrisisManager != null)
            {
                simDesc.MidlifeCrisisManager.mHasMoved = true;
            }
        }

        /// <summary>
        /// Nothing is counted if either sim is dead and not a playable ghost. Otherwise each side
        /// that has a manager is incremented independently.
        /// </summary>
        public static void OnHaveBreakup(SimDescription simDescA, SimDescription simDescB)
        {
            if ((simDescA.IsDead && !simDescA.IsPlayableGhost) || (simDescB.IsDead && !simDescB.IsPlayableGhost))
            {
                return;
            }

            if (simDescA.MidlifeCrisisManager != null)
            {
                simDescA.MidlifeCrisisManager.mNumberBreakups++;
            }
            if (simDescB.MidlifeCrisisManager != null)
            {
                simDescB.MidlifeCrisisManager.mNumberBreakups++;
            }
        }

        public static void OnHaveDivorce(SimDescription simDescA, SimDescription simDescB)
        {
            if ((simDescA.IsDead && !simDescA.IsPlayableGhost) || (simDescB.IsDead && !simDescB.IsPlayableGhost))
            {
                return;
            }

            if (simDescA.MidlifeCrisisManager != null)
            {
                simDescA.MidlifeCrisisManager.mNumberDivorces++;
            }
            if (simDescB.MidlifeCrisisManager != null)
            {
                simDescB.MidlifeCrisisManager.mNumberDivorces++;
            }
        }

        /// <summary>
        /// The argument comes from an 'as SimDescription' cast and can be null, so null input is
        /// ignored here.
        /// </summary>
        private static void OnSimRelativeDied(SimDescription simDesc)
        {
            if (simDesc != null && simDesc.MidlifeCrisisManager != null)
            {
                simDesc.MidlifeCrisisManager.mFamilyMembersDied++;
            }
        }

        /// <summary>
        /// Nothing is counted in travel-based worlds. The spouse's counter rises only when the
        /// partner type is Spouse. Every parent, sibling and child of the deceased also gets one
        /// more family death, provided that relative resolves to a full SimDescription with a
        /// manager.
        /// </summary>
        public static void OnSimDied(IMiniSimDescription simDesc)
        {
            if (!GameUtils.IsAnyTravelBasedWorld())
            {
                if(simDesc.CASGenealogy != null)
                {
                    IGenealogy spouse = simDesc.CASGenealogy.ISpouse;
                    if (spouse != null)
                    {
                        if (simDesc.CASGenealogy.PartnerType == PartnerType.Spouse)
                        {
                            OnSimRelativeDied(spouse.IMiniSimDescription as SimDescription);
                        }
                    }

                    foreach (IGenealogy parent in simDesc.CASGenealogy.IParents)
                    {
                        OnSimRelativeDied(parent.IMiniSimDescription as SimDescription);
                    }

                    foreach (IGenealogy sibling in simDesc.CASGenealogy.ISiblings)
                    {
                        OnSimRelativeDied(sibling.IMiniSimDescription as SimDescription);
                    }

                    foreach (IGenealogy child in simDesc.CASGenealogy.IChildren)
                    {
                        OnSimRelativeDied(child.IMiniSimDescription as SimDescription);
                    }
                }
            }
        }

        public static void OnDayPassed(SimDescription simDesc)
        {
            if (simDesc != null && simDesc.MidlifeCrisisManager != null)
            {
                simDesc.MidlifeCrisisManager.OnDayPassed();
            }
        }

        public static bool IsHavingMidlifeCrisis(SimDescription simDesc)
        {
            return simDesc != null && simDesc.MidlifeCrisisManager != null && simDesc.MidlifeCrisisManager.IsHavingMidlifeCrisis();
        }

        /// <summary>
        /// The FeelingAlive moodlet is added paused, and only during a crisis. Any motorcycle
        /// qualifies; other vehicles must cost at least kFeelingAliveMinCarValue and belong to the
        /// sim's home lot.
        /// </summary>
        public static void AddFeelingAliveIfAppropriate(SimDescription simDesc, Vehicle vehicle)
        {
            if (simDesc != null && simDesc.CreatedSim != null)
            {
                if (IsHavingMidlifeCrisis(simDesc))
                {
                    if ((vehicle is Motorcycle || (vehicle.Cost >= kFeelingAliveMinCarValue && vehicle.GetOwnerLot() == simDesc.LotHome)))
                    {
                        simDesc.CreatedSim.BuffManager.AddElementPaused(BuffNames.FeelingAlive, Origin.FromNiceRide);
                    }
                }
            }
        }

        public static void UpdateCrisisType(SimDescription simDesc)
        {
            if (simDesc != null && simDesc.MidlifeCrisisManager != null )
            {
                simDesc.MidlifeCrisisManager.UpdateCrisisType();
            }
        }

        /// <summary>
        /// Each call adds one wish toward the tier chosen in SuccessfulEnding.
        /// </summary>
        public static void MidlifeCrisisPromiseCompleted(SimDescription simDesc)
        {
            if(simDesc != null && simDesc.MidlifeCrisisManager != null)
            {
                simDesc.MidlifeCrisisManager.mWishesFulfilled++;
            }
        }

        public static uint GetWishesFulfilled(SimDescription simDesc)
        {
            if (simDesc != null && simDesc.MidlifeCrisisManager != null)
            {
                return simDesc.MidlifeCrisisManager.mWishesFulfilled;
            }
            return 0;
        }

        /// <summary>
        /// The same cleanup as SuccessfulEnding, but crisis dreams are cancelled with true and no
        /// tier reward is given. The treatment notification is shown unless silent. Without an
        /// instantiated sim, nothing changes, including the wish count.
        /// </summary>
        public void ForceEndCrisis(bool silent)
        {
            Sim sim = this.mOwnerDescription.CreatedSim;
            if (sim != null)
            {
                sim.Motives.RemoveMotive(CommodityKind.MidlifeCrisis);
                BuffManager buffManager = sim.BuffManager;
                DreamsAndPromisesManager dnpManger = sim.DreamsAndPromisesManager;

                dnpManger.CancelMidlifeCrisisDreams(true);

                buffManager.ForceRemoveBuff(BuffNames.HavingAMidlifeCrisisWithPromise);
                buffManager.ForceRemoveBuff(BuffNames.HavingAMidlifeCrisis);
                dnpManger.SetToUpdate(true, true);

                // show the TNS cancel
                if (silent == false)
                {
                    sim.ShowTNSIfSelectable(TNSNames.MidLifeCrisisEndByTreatment, null, sim, sim, this.mWishesFulfilled);
                }

                // The count is cleared so that a later crisis starts from zero.
                this.mWishesFulfilled = 0;
            }
        }

        /// <summary>
        /// Calling this can end the crisis as a side effect, because the instance version runs
        /// SuccessfulEnding once time has run out.
        /// </summary>
        public static float GetMinutesLeft(SimDescription simDesc)
        {
            if (simDesc != null && simDesc.MidlifeCrisisManager != null)
            {
                return simDesc.MidlifeCrisisManager.GetMinutesLeft();
            }

            return 0f;
        }

        #endregion
        
        #region private Methods

        /// <summary>
        /// This rebuilds history for a sim that gains a manager mid-life. It derives marriage and
        /// breakup data from current long-term relationships, counts dead parents, siblings and
        /// children, and reconstructs when the oldest child was born. Marriages found this way go
        /// through SetInitialMarriedAge(true), which halves the young adult fraction.
        /// </summary>
        private void CreateInitialState()
        {
            mNumberBreakups = 0;
            mNumberDivorces = 0;
            mFamilyMembersDied = 0;
            mHasMoved = false;
            mHadKidsAgePercent = 1f;

            // At this point, the value holds the owner's years in the current stage. The walk at
            // the end of this method reuses it to hold the length of each earlier stage.
            float daysInYoungAdult = mOwnerDescription.AgingYearsSinceLastAgeTransition;

            foreach (Relationship relationship in mOwnerDescription.CreatedSim.SocialComponent.Relationships)
            {
                switch (relationship.CurrentLTR)
                {
                    case LongTermRelationshipTypes.Engaged:
                    {
                        SetInitialMarriedAge(true);
                    }
                    break;
                    case LongTermRelationshipTypes.Married:
                    {
                        SetInitialMarriedAge(true);
                        if (relationship.GetOtherSimDescription(mOwnerDescription).IsDead == false)
                        {
                            this.mNumberDivorces++;
                        }
                        else
                        {
                            this.mFamilyMembersDied++;
                        }
                    }
                    break;
                    case LongTermRelationshipTypes.Divorced:
                    {
                        if (relationship.GetOtherSimDescription(mOwnerDescription).IsDead == false)
                        {
                            this.mNumberBreakups++;
                        }
                    }
                    break;
                    default:
                    {
                        // For any other current relationship that was a marriage in game, a
                        // marriage and a breakup are both recorded.
                        if (relationship.MarriedInGame == true)
                        {
                            SetInitialMarriedAge(true);
                            this.mNumberBreakups++;
                        }
                    }
                    break;
                }
            }

            foreach (Genealogy geneologyParent in mOwnerDescription.Genealogy.Parents)
            {
                if (geneologyParent.IMiniSimDescription != null && geneologyParent.IMiniSimDescription.IsDead == true)
                {
                    this.mFamilyMembersDied++;
                }
            }

            foreach (Genealogy geneologyParent in mOwnerDescription.Genealogy.GetSiblings())
            {
                if (geneologyParent.IMiniSimDescription != null && geneologyParent.IMiniSimDescription.IsDead == true)
                {
                    this.mFamilyMembersDied++;
                }
            }

            {
                CASAgeGenderFlags agingAge = CASAgeGenderFlags.Baby;
                float agingYearsFromStart = 0.0f;
                foreach (Genealogy child in this.mOwnerDescription.Genealogy.Children)
                {
                    // Any entry in Children marks the sim as a parent, even one without a
                    // description.
                    this.mHadKids = true;
                    IMiniSimDescription description = child.IMiniSimDescription;
                    if (description != null)
                    {
                        if (description.IsDead == true)
                        {
                            this.mFamilyMembersDied++;
                        }

                        if (agingAge < description.Age)
                        {
                            agingAge = description.Age;
                            agingYearsFromStart = description.YearsSinceLastAgeTransition;
                        }
                        else if (agingAge == description.Age && agingYearsFromStart < description.YearsSinceLastAgeTransition)
                        {
                            agingYearsFromStart = description.YearsSinceLastAgeTransition;
                        }
                    }
                }

                if (agingAge > CASAgeGenderFlags.Baby)
                {
                    agingYearsFromStart += AgingManager.GetAgingStageLength(CASAgeGenderFlags.Human, CASAgeGenderFlags.Baby);
                }
                if (agingAge > CASAgeGenderFlags.Toddler)
                {
                    agingYearsFromStart += AgingManager.GetAgingStageLength(CASAgeGenderFlags.Human, CASAgeGenderFlags.Toddler);
                }
                if (agingAge > CASAgeGenderFlags.Child)
                {
                    agingYearsFromStart += AgingManager.GetAgingStageLength(CASAgeGenderFlags.Human, CASAgeGenderFlags.Child);
                }
                if (agingAge > CASAgeGenderFlags.Teen)
                {
                    agingYearsFromStart += AgingManager.GetAgingStageLength(CASAgeGenderFlags.Human, CASAgeGenderFlags.Teen);
                }
                if (agingAge > CASAgeGenderFlags.YoungAdult)
                {
                    agingYearsFromStart += AgingManager.GetAgingStageLength(CASAgeGenderFlags.Human, CASAgeGenderFlags.YoungAdult);
                }
                if (agingAge > CASAgeGenderFlags.Adult)
                {
                    agingYearsFromStart += AgingManager.GetAgingStageLength(CASAgeGenderFlags.Human, CASAgeGenderFlags.Adult);
                }

                {
                    CASAgeGenderFlags sdRunningAge = mOwnerDescription.Age;
                    while (agingYearsFromStart > 0)
                    {
                        if (daysInYoungAdult > agingYearsFromStart )
                        {
                            if (sdRunningAge == CASAgeGenderFlags.YoungAdult)
                            {
                                mHadKidsAgePercent = (daysInYoungAdult - agingYearsFromStart) / AgingManager.GetAgingStageLength(CASAgeGenderFlags.Human, CASAgeGenderFlags.YoungAdult);
                                return;
                            }
                            else
                            {
                                mHadKidsAgePercent = 1;
                                return;
                            }
                        }
                        else
                        {
                            agingYearsFromStart -= daysInYoungAdult;
                            switch (sdRunningAge)
                            {
                                case CASAgeGenderFlags.Elder:
                                {
                                    sdRunningAge = CASAgeGenderFlags.Adult;
                                    daysInYoungAdult = AgingManager.GetAgingStageLength(CASAgeGenderFlags.Human, CASAgeGenderFlags.Adult);
                                    break;
                                }
                                case CASAgeGenderFlags.Adult:
                                {
                                    sdRunningAge = CASAgeGenderFlags.YoungAdult;
                                    daysInYoungAdult = AgingManager.GetAgingStageLength(CASAgeGenderFlags.Human, CASAgeGenderFlags.YoungAdult);
                                    break;
                                }
                                default:
                                {
                                    {
                                        mHadKidsAgePercent = 0f;
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This requires the EP4 product to be installed, and the sim to be instantiated,
        /// selectable and not a mummy. The odds are rolled once, and on success the crisis motive
        /// and plain crisis buff are added.
        /// </summary>
        private void OnBecomeAdult()
        {
            if(GameUtils.IsInstalled(ProductVersion.EP4) == false)
            {
                return;
            }

            Sim sim = mOwnerDescription.CreatedSim;
            if (sim == null || sim.IsSelectable == false || mOwnerDescription.IsMummy == true)
            {
                return;
            }

            BuffManager manager = mOwnerDescription.CreatedSim.BuffManager;
            if (manager == null)
            {
                return;
            }

            // An empty string turns off debug text in CalculateOdds. Only the two capped-total
            // lines are appended, and they are discarded.
            string debugInfo = string.Empty;
            if (RandomUtil.RandomChance01(CalculateOdds(ref debugInfo)))
            {
                sim.Motives.CreateMotive(CommodityKind.MidlifeCrisis);

                manager.AddElement(BuffNames.HavingAMidlifeCrisis, Origin.None);
                // This swaps to the with-promise buff if a crisis wish is already promised.
                UpdateCrisisType();

                EventTracker.SendEvent(EventTypeId.kStartMidlifeCrisis, sim);

                this.mWishesFulfilled = 0;
                this.mLastUpdatedDate = SimClock.CurrentTime();

                sim.ShowTNSAndPlayStingIfSelectable(kBeginCrisisSting, TNSNames.MidLifeCrisisStart, null, sim, null, null, mOwnerDescription.IsFemale, mOwnerDescription.IsFemale, new object[] { sim });

                // start the tutorial
                Tutorialette.TriggerLesson(Lessons.MidlifeCrisis, sim);
            }
        }

        /// <summary>
        /// When faked is true, the young adult fraction is halved; for example, 0.6 becomes 0.3.
        /// That path is used when a marriage is inferred from existing relationships instead of
        /// observed.
        /// </summary>
        private void SetInitialMarriedAge(bool faked)
        {
            mGotMarried = true;
            if (mOwnerDescription.YoungAdult)
            {
                float length = AgingManager.Singleton.GetCurrentAgingStageLength(mOwnerDescription);
                float years = mOwnerDescription.AgingYearsSinceLastAgeTransition;
                this.mMarriageAgePercent = (years / length);
                if (faked == true)
                {
                    this.mMarriageAgePercent /= 2;
                }
            }
            else if (mOwnerDescription.AdultOrAbove)
            {
                mMarriageAgePercent = 1f;
            }
            else
            {
                mMarriageAgePercent = 0f;
            }
        }

        /// <summary>
        /// This is linear interpolation from min at percent 0 to max at percent 1, with no
        /// clamping. For example, Scale(0.10, 0.01, 0.5) is 0.055.
        /// </summary>
        private float Scale(float min, float max, float percent)
        {
            return (max - min)*percent + min;
        }

        /// <summary>
        /// This maps liking from -100 to 100 onto 0 to 1, so a liking of 0 gives 0.5. It returns -1
        /// when the relative has no description or relationship, and callers skip negative values.
        /// </summary>
        private float GetRelationshipValue(Genealogy geneology)
        {
            if (geneology.IMiniSimDescription != null)
            {
                IMiniRelationship relationship = mOwnerDescription.GetMiniRelationship(geneology.IMiniSimDescription);
                if (relationship != null)
                {
                    return (relationship.CurrentLTRLiking + 100) / 200;
                }
            }
            return -1;
        }

        /// <summary>
        /// The terms are summed in this order: base, career, marriage, kids, skills, moves,
        /// breakups, divorces, deaths, family relationship and traits. The total is then clamped.
        /// For example, a sim with career level 0, never married, no children, no shown skills and
        /// never moved scores 0.01 + 0.10 + 0.05 + 0.10 + 0.05 = 0.31. Debug text is appended only
        /// when debugInfo arrives non-empty.
        /// </summary>
        private float CalculateOdds(ref string debugInfo)
        {
            bool generateDebug = (string.IsNullOrEmpty(debugInfo) == false);
            float totalScore = kCrisisBaseChance;

            if (generateDebug)
            {
                debugInfo += ("Base Chance: " + kCrisisBaseChance + "\n");
            }

            Sim sim = mOwnerDescription.CreatedSim;

            // Without an occupation, the level stays 0 and the career term takes its full level-0
            // value. Part-time careers keep a max level of 10 instead of their highest level.
            int level = 0;
            float maxLevel = 10;
            if (mOwnerDescription.CareerManager != null)
            {
                Occupation occupation = mOwnerDescription.CareerManager.Occupation;
                if (occupation != null)
                {
                    Career career = mOwnerDescription.CareerManager.OccupationAsCareer;
                    if (career == null || career.IsPartTime == false)
                    {
                        maxLevel = occupation.HighestLevel;
                    }

                    level = occupation.Level;
                }
            }

            float tempVal = Scale(kCareerLevel0Chance, kCareerLevel10Chance, level / maxLevel);
            totalScore += tempVal;
            if (generateDebug)
            {
                debugInfo += "CareerLevel: " + level.ToString() +", mod: " + tempVal.ToString() + "\n";
            }

            if (mGotMarried == true)
            {
                tempVal = Scale(kMarriageAge0Chance, kMarriageAge100Chance, mMarriageAgePercent);
                totalScore += tempVal;

                if (generateDebug)
                {
                    debugInfo += "Marriage Age: " + mMarriageAgePercent + ", mod: " + tempVal + "\n";
                }
            }
            else
            {
                totalScore += kNeverMarriedChance;
                if (generateDebug)
                {
                    debugInfo += "Never Married Mod: " + kNeverMarriedChance + "\n";
                }
            }

            if (mHadKids == true)
            {
                tempVal = Scale(kKidsAge0Chance, kKidsAge100Chance, mHadKidsAgePercent);
                totalScore += tempVal;
                if (generateDebug)
                {
                    debugInfo += "Had Kids Age: " + mHadKidsAgePercent + ", mod: " + tempVal + "\n";
                }
            }

            // Only learned, visible skills count. Each one contributes (level − 1) / (max − 1), so
            // level 1 gives 0 and max gives 1. For example, level 6 of 10 gives 5/9, about 0.56.
            // With no such skills, the average is 0 and the term takes its full low-skill value.
            float averageSkill = 0;
            float skillCount = 0;

            foreach (var skill in mOwnerDescription.SkillManager.List)
            {
                float skillLevel = skill.SkillLevel;
                if (skillLevel > 0 && skill.IsHiddenSkill() == false)
                {
                    // value = how close to high. -1 because levels start at 1
                    averageSkill += (skillLevel - 1) / (skill.MaxSkillLevel - 1);
                    skillCount++;
                }
            }

            float averageSkillPercent = 0f;
            if (skillCount != 0)
            {
                averageSkillPercent = (averageSkill / skillCount);
            }

            tempVal = Scale(kSkills1Chance, kSkills10Chance, averageSkillPercent);
            totalScore += tempVal;
            if (generateDebug)
            {
                debugInfo += "Skills average: " + averageSkillPercent + ", mod: " + tempVal + "\n";
            }

            if (mHasMoved == false)
            {
                totalScore += kNeverMovedChance;
                if (generateDebug)
                {
                    debugInfo += "Never Moved Mod: " + kNeverMovedChance + "\n";
                }
            }

            tempVal = mNumberBreakups * kPerBreakupChance;
            totalScore += tempVal;
            if (generateDebug)
            {
                debugInfo += "Breakups: " + mNumberBreakups + ", mod: " + tempVal + "\n";
            }

            tempVal = mNumberDivorces * kPerDivorceChance;
            totalScore += tempVal;
            if (generateDebug)
            {
                debugInfo += "Divorces: " + mNumberDivorces + ", mod: " + tempVal + "\n";
            }

            tempVal = mFamilyMembersDied * kPerDeathChance;
            totalScore += tempVal;
            if (generateDebug)
            {
                debugInfo += "Family deaths: " + mFamilyMembersDied + ", mod: " + tempVal + "\n";
            }

            // The two skill accumulators are reused here to average relationship values with the
            // spouse, parents, siblings and children.
            averageSkillPercent = 0;
            skillCount = 0;

            // The spouse counts only while the partner type is Spouse. Relatives without a
            // readable relationship are skipped, and if none remain, no relationship term is
            // added.
            Genealogy geneology = mOwnerDescription.Genealogy.Spouse;
            if (geneology != null)
            {
                if (mOwnerDescription.Genealogy.PartnerType == PartnerType.Spouse)
                {
                    float relationshipValue = GetRelationshipValue(geneology);
                    if (relationshipValue >= 0)
                    {
                        averageSkillPercent += relationshipValue;
                        skillCount++;
                    }
                }
            }

            foreach (Genealogy parent in mOwnerDescription.Genealogy.Parents)
            {
                float relationshipValue = GetRelationshipValue(parent);
                if (relationshipValue >= 0)
                {
                    averageSkillPercent += relationshipValue;
                    skillCount++;
                }
            }

            foreach (Genealogy parent in mOwnerDescription.Genealogy.GetSiblings())
            {
                float relationshipValue = GetRelationshipValue(parent);
                if (relationshipValue >= 0)
                {
                    averageSkillPercent += relationshipValue;
                    skillCount++;
                }
            }

            foreach (Genealogy child in mOwnerDescription.Genealogy.Children)
            {
                float relationshipValue = GetRelationshipValue(child);
                if (relationshipValue >= 0)
                {
                    averageSkillPercent += relationshipValue;
                    skillCount++;
                }
            }
            if (skillCount > 0)
            {
                float averageValue = averageSkillPercent / skillCount;
                tempVal = Scale(kMinRelationshipChance, kMaxRelationshipChance, averageValue);
                totalScore += tempVal;

                if (generateDebug)
                {
                    debugInfo += "Relationship Average: " + averageValue + ", mod: " + tempVal + "\n";
                }
            }

            if (mOwnerDescription.TraitManager.HasElement(TraitNames.CommitmentIssues) == true)
            {
                totalScore += kCommitmentIssuesChance;
                if (generateDebug)
                {
                    debugInfo += "Commitment Issue Mod: " + kCommitmentIssuesChance + "\n";
                }
            }
            if (mOwnerDescription.TraitManager.HasElement(TraitNames.Ambitious) == true)
            {
                totalScore += kAmbitiousChance;
                if (generateDebug)
                {
                    debugInfo += "Ambitious Issue Mod: " + kAmbitiousChance + "\n";
                }
            }

            // These two lines are appended even when debug output is off.
            debugInfo += "Uncapped final mod: " + totalScore + "\n";

            totalScore = Math.Min(kMaxChance, Math.Max(kMinChance, totalScore));
            
            debugInfo += "Capped final mod: " + totalScore;

            return totalScore;
        }

        /// <summary>
        /// This runs daily and only during a crisis. It ends the crisis once the days spent in the
        /// current age exceed kCrisisLength of the stage. For example, in a 40-day stage with 0.25,
        /// the crisis ends when day 11 is reached.
        /// </summary>
        private void OnDayPassed()
        {
            if (IsHavingMidlifeCrisis())
            {
                int dayInAge = mOwnerDescription.UserDaysInCurrentAge;

                mLastUpdatedDate = SimClock.CurrentTime();

                Sim sim = mOwnerDescription.CreatedSim;
                if (sim != null)
                {
                    float ageLength = AgingManager.Singleton.AgingYearsToSimDays(AgingManager.Singleton.GetCurrentAgingStageLength(mOwnerDescription));
                    if (dayInAge / ageLength > kCrisisLength)
                    {
                        SuccessfulEnding();
                    }
                }
            }
        }

        /// <summary>
        /// The motive, the crisis dreams and both buff variants are removed. One tier is then
        /// chosen by strict greater-than comparisons: Supreme, Pleasant or Barely each give a
        /// notification, lifetime happiness points and a fulfilled buff. Lower counts get only a
        /// notification, with separate text for exactly one wish.
        /// </summary>
        private void SuccessfulEnding()
        {
            Sim sim = mOwnerDescription.CreatedSim;

            if (sim != null)
            {
                sim.Motives.RemoveMotive(CommodityKind.MidlifeCrisis);
                BuffManager buffManager = sim.BuffManager;
                DreamsAndPromisesManager dnpManger = sim.DreamsAndPromisesManager;

                dnpManger.CancelMidlifeCrisisDreams(false);

                buffManager.ForceRemoveBuff(BuffNames.HavingAMidlifeCrisisWithPromise);
                buffManager.ForceRemoveBuff(BuffNames.HavingAMidlifeCrisis);
                dnpManger.SetToUpdate(true, true);

                if (mWishesFulfilled > kWishesForSupreme)
                {
                    sim.ShowTNSIfSelectable(TNSNames.MidLifeCrisisSupreme, null, sim, sim, mWishesFulfilled);
                    mOwnerDescription.IncrementLifetimeHappiness(kPointsForSupreme);
                    buffManager.AddElement(BuffNames.SupremelyFulfilled, Origin.FromCompletingMidlifeCrisis);
                }
                else if (mWishesFulfilled > kWishesForPleasant)
                {
                    sim.ShowTNSIfSelectable(TNSNames.MidLifeCrisisPleasant, null, sim, sim, mWishesFulfilled);
                    mOwnerDescription.IncrementLifetimeHappiness(kPointsForPleasant);
                    buffManager.AddElement(BuffNames.PleasantlyFulfilled, Origin.FromCompletingMidlifeCrisis);
                }
                else if (mWishesFulfilled > kWishesForBarely)
                {
                    sim.ShowTNSIfSelectable(TNSNames.MidLifeCrisisBarely, null, sim, sim, mWishesFulfilled);
                    mOwnerDescription.IncrementLifetimeHappiness(kPointsForBarely);
                    buffManager.AddElement(BuffNames.BarelyFulfilled, Origin.FromCompletingMidlifeCrisis);
                }
                else
                {
                    if (mWishesFulfilled == 1)
                    {
                        sim.ShowTNSIfSelectable(TNSNames.MidLifeCrisisUnfulfilledOneWish, null, sim, sim, mWishesFulfilled);
                    }
                    else
                    {
                        sim.ShowTNSIfSelectable(TNSNames.MidLifeCrisisUnfulfilled, null, sim, sim, mWishesFulfilled);
                    }
                }
            }
        }

        /// <summary>
        /// This switches between the two crisis buffs based on whether any promised dream is a
        /// crisis dream. A swap happens only when the opposite buff is present, so a sim not in a
        /// crisis gains no buff here.
        /// </summary>
        private void UpdateCrisisType()
        {
            if (mOwnerDescription.CreatedSim == null)
            {
                return;
            }

            BuffManager manager = mOwnerDescription.CreatedSim.BuffManager;
            if (manager == null)
            {
                return;
            }

            bool hasCrisisWish = false;
            if (mOwnerDescription.CreatedSim.DreamsAndPromisesManager != null)
            {
                foreach (ActiveDreamNode node in mOwnerDescription.CreatedSim.DreamsAndPromisesManager.GetPromisedNodes())
                {
                    if (node != null && node.IsMLCrisisDream == true)
                    {
                        hasCrisisWish = true;
                        break;
                    }
                }
            }

            if (hasCrisisWish)
            {
                if (manager.HasElement(BuffNames.HavingAMidlifeCrisis))
                {
                    manager.ForceRemoveBuff(BuffNames.HavingAMidlifeCrisis);
                    manager.ForceAddBuff(BuffNames.HavingAMidlifeCrisisWithPromise, Origin.None);
                }
            }
            else
            {
                if (manager.HasElement(BuffNames.HavingAMidlifeCrisisWithPromise))
                {
                    manager.ForceRemoveBuff(BuffNames.HavingAMidlifeCrisisWithPromise);
                    manager.ForceAddBuff(BuffNames.HavingAMidlifeCrisis, Origin.None);
                }
            }
        }

        /// <summary>
        /// The end day is ceil(stage days × kCrisisLength). One day is subtracted when today's
        /// weekday differs from that of the last daily update. The days already spent in the age
        /// are then subtracted, and the result is converted to minutes minus the current hour. For
        /// example, with 10 end days on day 7 at 14:00, the result is 3 × 1440 − 840 = 3480. A
        /// negative result ends the crisis and is still returned.
        /// </summary>
        private float GetMinutesLeft()
        {
            if (IsHavingMidlifeCrisis())
            {
                float ageLength = AgingManager.Singleton.AgingYearsToSimDays(AgingManager.Singleton.GetCurrentAgingStageLength(mOwnerDescription));
                float endAgeLength = ageLength * kCrisisLength;
                float endDays = (float)Math.Ceiling(endAgeLength);

                DateAndTime now = SimClock.CurrentTime();
                if (now.DayOfWeek != mLastUpdatedDate.DayOfWeek)
                {
                    endDays--;
                }

                endDays -= mOwnerDescription.UserDaysInCurrentAge;

                float endMinutes = (endDays * 24 * 60);
                float nowMinutes = now.Hour * 60;

                if (endMinutes < nowMinutes)
                {
                    SuccessfulEnding();
                }

                return endMinutes - nowMinutes;
            }

            return 0f;
        }

        /// <summary>
        /// The crisis exists only as one of two buffs on an instantiated sim, so this returns false
        /// whenever no sim is present.
        /// </summary>
        private bool IsHavingMidlifeCrisis()
        {
            if (mOwnerDescription.CreatedSim == null || mOwnerDescription.CreatedSim.BuffManager == null)
            {
                return false;
            }

            return mOwnerDescription.CreatedSim.BuffManager.HasAnyElement(BuffNames.HavingAMidlifeCrisis, BuffNames.HavingAMidlifeCrisisWithPromise);
        }

        #endregion
        
        #region Public Methods

        /// <summary>
        /// A non-empty header switches on full debug output in CalculateOdds. The resulting
        /// breakdown is shown as a debug alert and has no effect on state.
        /// </summary>
        public void DisplayTestTNS()
        {
            string debugInfo = "Midlife Crisis Stats\n";
            CalculateOdds(ref debugInfo);

            StyledNotification.Format tns = new StyledNotification.Format(debugInfo, StyledNotification.NotificationStyle.kDebugAlert);
            StyledNotification.Show(tns);
        }

        public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            writer.WriteBool(kGotMarried, mGotMarried);
            writer.WriteFloat(kMarriageAgePercent, mMarriageAgePercent);
            writer.WriteBool(kHadKids, mHadKids);
            writer.WriteFloat(kHadKidsAgePercent, mHadKidsAgePercent);
            writer.WriteBool(kHasMoved, mHasMoved);
            writer.WriteUint32(kNumberBreakups, mNumberBreakups);
            writer.WriteUint32(kNumberDivorces, mNumberDivorces);
            writer.WriteUint32(kFamilyMembersDied, mFamilyMembersDied);
            return true;
        }

        /// <summary>
        /// The fallback defaults match the field initializers: never married, no kids, never moved,
        /// zero counts, and both fractions at 1.
        /// </summary>
        public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            reader.ReadBool(kGotMarried, out mGotMarried, false);
            reader.ReadFloat(kMarriageAgePercent, out mMarriageAgePercent, 1f);
            reader.ReadBool(kHadKids, out mHadKids, false);
            reader.ReadFloat(kHadKidsAgePercent, out mHadKidsAgePercent, 1f);
            reader.ReadBool(kHasMoved, out mHasMoved, false);
            reader.ReadUint32(kNumberBreakups, out mNumberBreakups, 0);
            reader.ReadUint32(kNumberDivorces, out mNumberDivorces, 0);
            reader.ReadUint32(kFamilyMembersDied, out mFamilyMembersDied, 0);
            return true;
        }

        #endregion
    }
}
