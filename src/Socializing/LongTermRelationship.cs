using System;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.StoreSystems;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.CelebritySystem;
using Sims3.UI.Hud;
using Sims3.Gameplay.CAS;

namespace Sims3.Gameplay.Socializing {
    /// <summary>
    /// A pair of SimDescriptions' Long Term Relationship (LTR).  This object can be created even
    /// if the SimDescriptions aren't created!
    /// </summary>
    [Persistable]
    public class LongTermRelationship : IExportableContent {
        #region Localization

        /// <summary>
        /// Every key is prefixed with this path and a colon, for example
        /// "Gameplay/Socializing/LongTermRelationship:BFFLost".
        /// </summary>
        private const string sLocalizationKey = "Gameplay/Socializing/LongTermRelationship";

        private static string LocalizeString(string name, params object[] parameters)
        {
            return Sims3.Gameplay.Utilities.Localization.LocalizeString(LongTermRelationship.sLocalizationKey + ":" + name, parameters);
        }

        #endregion // Localization

        public const float kMaxLTRLiking = 100f;
        public const float kMinLTRLiking = -100f;

        #region Import/Export

        private const uint kHashLiking = 1730364821u; // mLiking
        private const uint kHashLastLikingChangeWhen = 1218769037u; // mLastLikingChangeWhen
        private const uint kHashLastChange = 2842422297u; // mLastChange
        private const uint kHashHighestLiking = 2842422304u; // mHighestLiking
        private const uint kHashWhenStateStarted = 2228626419u; // mWhenStateStarted
        private const uint kHashCurrentLTR = 413140402u; // mCurrentLTR
        private const uint kHashInteractionBits = 1868716923u; // mInteraction

        #endregion // Import/Export

        #region Tuning
        /// <summary>
        /// Range:  float  Description:  Liking Base before pet can consider sim as BFF
        /// </summary>
        [TunableComment("Range:  float  Description:  Liking Base before pet can consider sim as BFF")]
        [Tunable]
        static float kPetBaseBFFLtrValueThreshold = 50f;

        /// <summary>
        /// Range:  float  Description:  Delta LTR BFF liking value will be changed if sim is friendly or loyal pet to be considered as BFF
        /// </summary>
        [TunableComment("Range:  float  Description:  Delta LTR BFF liking value will be changed if sim is friendly or loyal pet to be considered as BFF")]
        [Tunable]
        static float kPetFriendlyLoyalDeltaLtr = -20f;

        /// <summary>
        /// Range:  float  Description:  Delta LTR val
        /// </summary>
        [Tunable]
        [TunableComment("Range:  float  Description:  Delta LTR val")]
        static float kPetRequireHigherLtrThreshold = 20f;

        /// <summary>
        /// Range:  0-1  Description:  Chance after reaching LTR threshold that Pet Becomes BFF
        /// </summary>
        [TunableComment("Range:  0-1  Description:  Chance after reaching LTR threshold that Pet Becomes BFF")]
        [Tunable]
        static float kChanceToBecomeBff = .25f;

        /// <summary>
        /// Range:  Liking value.  Description:  Liking value that drops when a teen chooses a new BFF.
        /// </summary>
        [TunableComment("Range:  Liking value.  Description:  Liking value that drops when a teen chooses a new BFF.")]
        [Tunable]
        static float kBFFLostLikingPenalty = -20f;

        /// <summary>
        /// Range: Liking value.  Description: Liking threshold below which a pet will consider this an enemy relationship.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Liking value.  Description: Liking threshold below which a pet will consider this an enemy relationship.")]
        static float kPetEnemyThreshold = -60f;

        #endregion

        /// <summary>
        /// Trait ids looked up on SimDescriptions when applying trait specific multipliers.
        /// </summary>
        private const ulong kNurturingTraitId = 15630868647917566385ul;
        private const ulong kSuperNannyTraitId = 13069727838963642403ul;

        #region Variables Stored In Persistable -> don't change version

        float mLiking;                  // liking between these two sims
        int mLastLikingChangeWhen = 0;  // game time in minutes that this LTR last changed (see SimClock.CurrentTime())
        float mLastChange;              // how much the last change was in this relationship
        /// <summary>
        /// The highest liking starts at the minimum so that the first liking value always becomes
        /// the highest.
        /// </summary>
        float mHighestLiking = kMinLTRLiking;    // the highest value the liking has even been with this relationship
        DateAndTime mWhenStateStarted;       // when the current state started

        LongTermRelationshipTypes mCurrentLtr;  // the actual object that represents the current state of this LTR (based on liking and interaction bits)

        // store interactions of the sims in a collection of bits, that way the sims can't get an LTR score twice for the same interaction
        [Flags]
        public enum InteractionBits : int {
            None = 0,
            HasMet = 1 << 0,
            Romantic = 1 << 1,
            Date = 1 << 2,
            Propose = 1 << 3,
            Marry = 1 << 4,
            BreakUp = 1 << 5,
            Divorce = 1 << 6,
            WooHoo = 1 << 7,
            MakeCommitment = 1 << 8,
            BreakEngagement = 1 << 9,
            BreakOffFriendship = 1 << 10,
            MakeEnemy = 1 << 11,
            HaveBeenFriends = 1 << 12,
            Kissed = 1 << 13,
            HaveLostFriendship = 1 << 14,
            CelebrityImpressed = 1 << 15,
            /// <summary>
            /// The bits from 16 to 19 are unused. New flags must stay below bit 31 so that the uint
            /// export round-trips.
            /// </summary>
            BFF = 1 << 20,
            HaveBeenPartners = 1 << 21,
            DistantFriends = 1 << 22,
            HaveBeenBestFriends = 1 << 23,
            HaveParentsBlessed = 1 << 24,
            AreLitterMates = 1 << 25,
            HumanParentPetRel = 1 << 26
        }

        InteractionBits mInteraction = InteractionBits.None;    // stores the bits representing what interactions this relationship has had between its sims

        Relationship mParent;

        #endregion // Stored variables that you can't change ever

        #region Additional Variables Stored In Persistable -> it's fine to change version

        public uint ImpressCelebrityPoints;

        DateAndTime mSimAWasBetrayed = new DateAndTime(0);
        DateAndTime mSimBWasBetrayed = new DateAndTime(0);

        #endregion // Additional Variables Stored In Persistable

        #region Constructors

        /// <summary>
        /// The state starts at the enum default until an update runs.
        /// </summary>
        public LongTermRelationship(Relationship parent) {
            mParent = parent;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        public LongTermRelationship(LongTermRelationship copy) {
            // The copy constructor copies the state and then the start time, so it makes no
            // ChangeState call and has no side effects.
            CopyLtr(copy);
            mWhenStateStarted = copy.mWhenStateStarted;
            mParent = copy.mParent;
        }

        #endregion // Constructors

        /// <summary>
        /// Based on the current liking, update the state by trying to change states
        /// </summary>
        public void UpdateLTR() {
            LongTermRelationshipTypes newState = UpdateState();
            ChangeState(newState);
            UpdateUI(); // update the UI

            // Negative liking between partners re-adds the worry topic after each update, since
            // reaching a new status may have removed it.
            if (mLiking < 0) {
                if (mParent.SimDescriptionA.Partner == mParent.SimDescriptionB) {
                    // "Worry About Relationship" could get removed from a Sim when he starts dating/proposing etc,
                    // even though the other Sim's liking to him may keep decreasing.

                    // Therefore we should add "Worry About Relationship" to their active topic list again
                    // if someone keeps taking the LTR down after reaching a new status.
                    if (mParent.SimDescriptionA.CreatedSim != null) {
                        ActiveTopic.AddToSim(mParent.SimDescriptionA.CreatedSim, "Worry About Relationship");
                    }

                    if (mParent.SimDescriptionB.CreatedSim != null) {
                        ActiveTopic.AddToSim(mParent.SimDescriptionB.CreatedSim, "Worry About Relationship");
                    }
                }
            }

            //If the LTR is super positive, attempt to remove any Betrayed buffs from this relationship.
            if (mLiking >= RomanceVisibilityState.kLtrLikingThresholdToReduceBetrayedTimeout) {
                mParent.UpdateBetrayedBuffIfNecessary(WaysToFixBetrayedBuff.ImproveLongTermRelationship);
            }

            // The pet BFF roll runs after the state update, so it reads the updated liking.
            ShouldChangeStateToBFF();
        }

        /// <summary>
        /// Given an LTR, makes a change in the liking of the LTR
        /// </summary>
        /// <param name="a">SimDescription to get LTR of</param>
        /// <param name="b">SimDescription to get LTR of</param>
        public static void UpdateLiking(SimDescription a, SimDescription b, float change) {
            Relationship relationship = Relationship.Get(a, b, true);

            if (relationship != null) {
                relationship.LTR.UpdateLiking(change);
            }
        }

        public void UpdateLiking(float change) {
            //  update the relationship (in case it is not known)
            mParent.UpdateKnown();

            SimDescription simDescriptionA = mParent.SimDescriptionA;
            SimDescription simDescriptionB = mParent.SimDescriptionB;
            Occupation occ = simDescriptionA.Occupation;

            // The sign is taken before any multiplier, so a negative modifier cannot switch a gain
            // into the loss branch.
            bool isPositiveChange = change > 0;

            // check for special traits/occults and modify the relationship change accordingly.
            change *= GetCrossSpeciesRelationshipModifier(isPositiveChange, simDescriptionA.Species, simDescriptionB.Species);

            TraitManager managerA = simDescriptionA.TraitManager;
            TraitManager managerB = simDescriptionB.TraitManager;

            // Office hero only applies from A's side, and only to a coworker in A's occupation.
            if ((occ != null) && managerA.HasElement(TraitNames.OfficeHero) && (occ.Coworkers != null) &&
                occ.Coworkers.Contains(simDescriptionB)) {
                if (isPositiveChange) {
                    change *= TraitTuning.OfficeHeroRelationshipMultiplier;
                } else {
                    change *= TraitTuning.OfficeHeroRelationshipMultiplierLoss;
                }
            }

            if (managerA.HasElement(TraitNames.Shy) || managerB.HasElement(TraitNames.Shy)) {
                // Shy scaling applies only while the pair are not yet friends.
                if (!mParent.AreFriends()) { // Shy sims gain and lose LTR differently with non-Friends
                    if (isPositiveChange) {
                        change *= TraitTuning.ShyTraitLtrGainMultiplier;
                    } else {
                        change *= TraitTuning.ShyTraitLtrLossMultiplier;
                    }
                }
            }

            if (managerA.HasElement(TraitNames.Diva) || managerB.HasElement(TraitNames.Diva)) {
                if (isPositiveChange) {
                    change *= TraitTuning.DivaTraitLtrGainMultiplier;
                } else {
                    change *= TraitTuning.DivaTraitLtrLossMultiplier;
                }
            }

            bool bShouldApplyNurturingMultipler = false;
            bool bShouldApplySuperNannyMultiplier = false;

            CheckForTraitSpecificMultiplers(simDescriptionA, simDescriptionB, ref bShouldApplyNurturingMultipler, ref bShouldApplySuperNannyMultiplier);
            // The check runs both ways so that either sim's trait counts. Each multiplier is
            // applied once even if both sims qualify.
            CheckForTraitSpecificMultiplers(simDescriptionB, simDescriptionA, ref bShouldApplyNurturingMultipler, ref bShouldApplySuperNannyMultiplier);


            if (bShouldApplyNurturingMultipler) {
                change *= TraitTuning.kNurturingTraitLtrGainMultiplier;
            }

            if (bShouldApplySuperNannyMultiplier) {
                change *= Daycare.kSuperNannyLikingMultipler;
            }

            if (managerA.HasElement(TraitNames.BotFan) && simDescriptionB.IsEP11Bot) {
                change *= TraitTuning.BotFanRelationshipMultiplier;
            }

            Sim actor = simDescriptionA.CreatedSim;
            float setMultiplier;
            // The set bonus depends on A's current lot and room, and only when A exists.
            if ((actor != null) && SetObjectHelper.TryGetLTRBonusForSets(actor.LotCurrent, actor.RoomId, out setMultiplier)) {
                change *= setMultiplier;
            }

            // The pet, riding, unicorn, robotics and attraction multipliers only ever increase
            // gains. Losses are never scaled by them.
            if (isPositiveChange) {
                float multiplier = 1f;
                if (RidingSkill.CheckForRidingSkillMultiplier(simDescriptionA, simDescriptionB, out multiplier)) {
                    change *= multiplier;
                }
                if (OccultUnicorn.CheckForUnicornMultiplier(simDescriptionA, simDescriptionB, out multiplier)) {
                    change *= multiplier;
                }
                if (ParentOfRoboticsRecordData.CheckForRoboticistMultiplier(simDescriptionA, simDescriptionB, out multiplier)) {
                    change *= multiplier;
                }
                if (mParent.AreAttracted) {
                    change *= Relationship.kAttractedLTRChangeMultiplier;
                }
                if (mParent.IsPetToHumanRelationship) {
                    TraitManager petTraitManager;
                    TraitManager humanTraitManager;
                    CASAgeGenderFlags petSpecies;
                    if (simDescriptionA.IsHuman) {
                        humanTraitManager = managerA;
                        petTraitManager = managerB;
                        petSpecies = simDescriptionB.Species;
                    } else {
                        humanTraitManager = managerB;
                        petTraitManager = managerA;
                        petSpecies = simDescriptionA.Species;
                    }

                    if (petTraitManager.HasElement(TraitNames.FriendlyPet)) {
                        change *= TraitTuning.FriendlyPetTraitWithHumansLtrGainMultiplier;
                    }

                    if (humanTraitManager.HasElement(TraitNames.Brave) && petTraitManager.HasElement(TraitNames.BravePet)) {
                        change *= TraitTuning.BravePetTraitLtrGainMultiplier;
                    }

                    if (humanTraitManager.HasElement(TraitNames.Neurotic) && petTraitManager.HasElement(TraitNames.NervousPet)) {
                        change *= TraitTuning.NervousPetTraitLtrGainMultiplier;
                    }

                    if (humanTraitManager.HasAnyElement(TraitNames.AbsentMinded, TraitNames.EasilyImpressed) && petTraitManager.HasElement(TraitNames.CluelessPet)) {
                        change *= TraitTuning.CluelessPetTraitLtrGainMultiplier;
                    }

                    if (humanTraitManager.HasAnyElement(TraitNames.Friendly, TraitNames.Good) && petTraitManager.HasElement(TraitNames.GentlePet)) {
                        change *= TraitTuning.GentlePetTraitLtrGainMultiplier;
                    }

                    if (humanTraitManager.HasAnyElement(TraitNames.Evil, TraitNames.MeanSpirited) && petTraitManager.HasElement(TraitNames.MeanPet)) {
                        change *= TraitTuning.OrneryPetTraitLtrGainMultiplier;
                    }

                    if (humanTraitManager.HasElement(TraitNames.Genius) && petTraitManager.HasElement(TraitNames.GeniusPet)) {
                        change *= TraitTuning.GeniusPetTraitLtrGainMultiplier;
                    }

                    if (petTraitManager.HasElement(TraitNames.BelovedPet)) {
                        change *= TraitTuning.BelovedPetLtrMultiplier;
                    }

                    // An animal lover gets the general multiplier and never the species-specific
                    // one.
                    if (humanTraitManager.HasElement(TraitNames.AnimalLover)) {
                        change *= TraitTuning.kAnimalLoverLtrMultiplier;
                    } else {
                        // Cat-Person and Cat (or) Equestrian and Horse (or) Dog-Person and Dog.
                        switch (petSpecies) {
                            case CASAgeGenderFlags.Cat:
                                if (humanTraitManager.HasElement(TraitNames.CatPerson)) {
                                    change *= TraitTuning.kPreferredPetLtrMultiplier;
                                }
                                break;
                            case CASAgeGenderFlags.Dog:
                            case CASAgeGenderFlags.LittleDog:
                                if (humanTraitManager.HasElement(TraitNames.DogPerson)) {
                                    change *= TraitTuning.kPreferredPetLtrMultiplier;
                                }
                                break;
                            case CASAgeGenderFlags.Horse:
                                if (humanTraitManager.HasElement(TraitNames.Equestrian)) {
                                    change *= TraitTuning.kPreferredPetLtrMultiplier;
                                }
                                break;
                        }
                    }
                } else if (mParent.IsPetToPetRelationship) {
                    if (managerA.HasElement(TraitNames.FriendlyPet) || managerB.HasElement(TraitNames.FriendlyPet)) {
                        change *= TraitTuning.FriendlyPetTraitOtherPetsLtrGainMultiplier;
                    }

                    if (managerA.HasElement(TraitNames.CluelessPet) && managerB.HasElement(TraitNames.CluelessPet)) {
                        change *= TraitTuning.CluelessPetTraitLtrGainMultiplier;
                    }

                    if (managerA.HasElement(TraitNames.GeniusPet) && managerB.HasElement(TraitNames.GeniusPet)) {
                        change *= TraitTuning.GeniusPetTraitLtrGainMultiplier;
                    }
                }

                if ((simDescriptionA.IsADogSpecies && managerA.HasElement(TraitNames.LoyalPet)) ||
                    (simDescriptionB.IsADogSpecies && managerB.HasElement(TraitNames.LoyalPet))) {
                    // Loyal traits only apply if the pair is interaction with other partners who are
                    // living in the same household.
                    if (simDescriptionA.Household == simDescriptionB.Household) {
                        change *= TraitTuning.LoyalDogTraitLtrGainMultiplier;
                    }
                }
            }

            if (managerA.HasElement(TraitNames.LycanthropyHuman) && managerB.HasElement(TraitNames.LycanthropyHuman)) {
                if (isPositiveChange) {
                    change *= TraitTuning.LycanthropyHumanTraitSimLTRMultiplier;
                }
            }

            // The liking is clamped to the range -100 to 100 after the change is added. For
            // example, 95 plus 12 stores 100, while mLastChange still records 12.
            mLiking += change;

            if (mLiking < kMinLTRLiking) {
                mLiking = kMinLTRLiking;
            }

            if (mLiking > kMaxLTRLiking) {
                mLiking = kMaxLTRLiking;
            }

            // The change time is updated only for a non-zero change, in whole elapsed game
            // minutes.
            if (change != 0) {
                // if the value changed, record the time it changed
                mLastLikingChangeWhen = (int)SimClock.ElapsedTime(TimeUnit.Minutes);
            }

            // do this so that it can never get below 0 again; doing that would make it impossible to
            // make enemies
            if (mLiking >= 0) {
                // Once liking is zero or above, the MakeEnemy bit is dropped, so a later fall
                // below zero can earn it again.
                RemoveInteractionBit(InteractionBits.MakeEnemy);
            }

            mLastChange = change;

            // mHighestLiking only rises. UpdateCelebrityPoints compares against it.
            if (mHighestLiking < mLiking) {
                mHighestLiking = mLiking;
            }

            UpdateLTR();       // check to see if a state change has occurred

            UpdateHauntedSimGhostRelationship(simDescriptionA.CreatedSim, simDescriptionB.CreatedSim);

            // If a married couple's liking has dropped low, let listeners know the marriage is on the rocks.
            if(mCurrentLtr == LongTermRelationshipTypes.Married && mLiking < -30f && !this.mParent.IsPetToPetRelationship ) {
                EventTracker.SendEvent(EventTypeId.kMarriageOnTheRocks, mParent.SimDescriptionA.CreatedSim, simDescriptionB.CreatedSim);
            }
        }

        public void UpdateLikingAndShowLikingVFX(float change, Sim Actor1, Sim Actor2) {
            this.UpdateLiking(change);

            VisualEffect effect1 = null;
            VisualEffect effect2 = null;

            // Show VFX on liking change.
            if (change > 0) {
                effect1 = VisualEffect.Create("socialPlusFx");
                effect2 = VisualEffect.Create("socialPlusFx");
            } else if (change < 0) {
                effect1 = VisualEffect.Create("socialMinusFx");
                effect1.SetEffectColorScale(1, 0, 0);

                effect2 = VisualEffect.Create("socialMinusFx");
                effect2.SetEffectColorScale(1, 0, 0);
            }

            if (effect1 != null && effect2 != null) {
                Actor1.ParentHeadlineFx(effect1);
                effect1.SubmitOneShotEffect(VisualEffect.TransitionType.HardTransition);
                Actor2.ParentHeadlineFx(effect2);
                effect2.SubmitOneShotEffect(VisualEffect.TransitionType.HardTransition);
            }
        }

        public void UpdateLikingWithVFXForOneSim(float change, Sim vfxActor) {
            this.UpdateLiking(change);

            VisualEffect effect = null;

            // Show VFX on liking change.
            if (change > 0) {
                effect = VisualEffect.Create("socialPlusFx");
            } else if (change < 0) {
                effect = VisualEffect.Create("socialMinusFx");
                effect.SetEffectColorScale(1, 0, 0);
            }

            if (effect != null) {
                vfxActor.ParentHeadlineFx(effect);
                effect.SubmitOneShotEffect(VisualEffect.TransitionType.HardTransition);
            }
        }

        /// <summary>
        /// used to see if we need to do any trait specific LTR multipliers
        /// </summary>
        /// <param name="simA">Sim that is changing LTR for some reason</param>
        /// <param name="simB">Sim that is getting the liking change</param>
        /// <param name="bApplyNurturingMultipler">used in out, sets true if the Sim tuned for bApplyNurturingMultipler has the Nuturing Trait, else remains unchanged</param>
        /// <param name="bApplySuperNannyMultiplier">used in out, sets true if the Sim tuned for bApplyNurturingMultipler has the Super Nanny Trait, else remains unchanged</param>
        private static void CheckForTraitSpecificMultiplers(SimDescription simA, SimDescription simB, ref bool bApplyNurturingMultipler, ref bool bApplySuperNannyMultiplier) {
            // Only a teen-or-younger target triggers either multiplier, and only from the other
            // sim's trait.
            if (simB.TeenOrBelow) {
                if (simA.HasTrait(kNurturingTraitId)) {
                    bApplyNurturingMultipler = true;
                }

                if (simA.HasTrait(kSuperNannyTraitId)) {
                    bApplySuperNannyMultiplier = true;
                }
            }
        }

        /// <summary>
        /// Update the liking based on current state of contexts
        /// </summary>
        public void UpdateLikingFromSTC(ShortTermContextTypes shortTermContext, float multiplier) {
            // The contribution from the short-term context scales with the current liking inside
            // STCData, and is then multiplied by the caller's multiplier.
            float change = GetLikingChange(shortTermContext) * multiplier;
            UpdateLiking(change);
        }

        /// <summary>
        /// Adds the given interaction bit to this relationship.
        /// </summary>
        public void AddInteractionBit(InteractionBits bit) {
            SimDescription SimA = mParent.SimDescriptionA;
            SimDescription SimB = mParent.SimDescriptionB;

            // remove any bits that are already added
            bit -= (bit & mInteraction);

            if (bit != InteractionBits.None) { // only add bits that the sim doesn't have
                // The human/pet parent bit is dropped unless this is a pet relationship with at
                // least one human.
                if ((bit & InteractionBits.HumanParentPetRel) != 0) {
                    // Human/pet parent bit is only allowed for human/pet relationships
                    if (!mParent.IsPetRelationship || (!SimA.IsHuman && !SimB.IsHuman)) {
                        bit &= ~InteractionBits.HumanParentPetRel;
                    }
                }

                Sim simA = SimA.CreatedSim;
                Sim simB = SimB.CreatedSim;

                // let listeners know that a new relationship bit was added
                EventTracker.SendEvent(new InteractionBitAddedEvent(EventTypeId.kRelationshipInteractionBitAdded, simA, simB, bit));
                EventTracker.SendEvent(new InteractionBitAddedEvent(EventTypeId.kRelationshipInteractionBitAdded, simB, simA, bit));

                mInteraction |= bit;

                // if we've become friends or bff, increment those counters here in one place
                if ((bit & InteractionBits.HaveBeenFriends) != 0) {
                    SimA.CharismaStats.FriendSims++;
                    Charisma.CheckForNewLifetimeOpp(SimA);

                    SimB.CharismaStats.FriendSims++;
                    Charisma.CheckForNewLifetimeOpp(SimB);
                } else if ((bit & InteractionBits.HaveBeenBestFriends) != 0) {
                    SimA.CharismaStats.BestFriendSims++;
                    Charisma.CheckForNewLifetimeOpp(SimA);

                    SimB.CharismaStats.BestFriendSims++;
                    Charisma.CheckForNewLifetimeOpp(SimB);

                    //Since it's not guaranteed both create Sims or the Ride on skill are initialized, we'll check here first
                    if (SimA.IsHuman && SimB.IsHorse) {

                        RidingSkill skill = SimA.SkillManager.GetSkill<RidingSkill>(SkillNames.Riding);
                        if (skill != null) {
                            skill.AddBestFriendHorse();
                            skill.TestForNewLifetimeOpp();
                        }
                    } else if (SimB.IsHuman && SimA.IsHorse) {

                        RidingSkill skill = SimB.SkillManager.GetSkill<RidingSkill>(SkillNames.Riding);
                        if (skill != null) {
                            skill.AddBestFriendHorse();
                            skill.TestForNewLifetimeOpp();
                        }
                    }
                }

                // UpdateLTR runs only when a new bit was actually added.
                UpdateLTR();       // check for a state change
            }
        } // AddInteractionBit

        /// <summary>
        /// Returns if this relationship has the interaction bit given.
        /// </summary>
        public bool HasInteractionBit(InteractionBits bit) {
            return ((mInteraction & bit) != 0);
        }

        /// <summary>
        /// Removes the interaction bit from this relationship.
        /// </summary>
        public void RemoveInteractionBit(InteractionBits bit) {
            // UpdateLTR runs only when a bit that was present is removed.
            if ((mInteraction & bit) != 0) {
                mInteraction &= ~bit;
                UpdateLTR();       // check for a state change
            }
        }

        #region Accessors

        /// <summary>
        /// Clears all interaction bits.
        /// </summary>
        public void ClearAllInteractionBits()
        {
            // Clearing all bits can drop every bit-gated state on the next update.
            mInteraction = InteractionBits.None;
            UpdateLTR(); // check for state change
        }

        /// <summary>
        /// Gets how long ago (in game minutes) the liking with this LTR last changed.
        /// See SimClock.CurrentTime()
        /// </summary>
        public int LastLikingChangeWhen {
            get {
                return mLastLikingChangeWhen;
            }
        }

        public DateAndTime WhenStateStarted
        {
            get
            {
                return mWhenStateStarted;
            }
        }

        public float LastChange {
            get {
                return mLastChange;
            }
        }

        public float HighestLiking {
            get {
                return mHighestLiking;
            }
        }

        public bool IsPositive {
            get {
                return (mLiking >= 0);
            }
        }

        public float Liking {
            get {
                return mLiking;
            }
        }

        public InteractionBits LTRInteractionBits
        {
            get
            {
                return mInteraction;
            }
        }

        public void SetLiking(float value)
        {
            // SetLiking clamps the value but does not touch mLastChange, mHighestLiking or the
            // change time.
            mLiking = MathUtils.Clamp(value, kMinLTRLiking, kMaxLTRLiking);
            UpdateLTR();
        }

        public void UndoCurrentLTR(InteractionBits bits, float LTRLiking)
        {
            // The bits are replaced whole and then the state is recalculated from them.
            mInteraction = bits;

            mLiking = MathUtils.Clamp(LTRLiking, kMinLTRLiking, kMaxLTRLiking);

            UpdateLTR();
        }

        public static void ForceIncreaseState(SimDescription actor, SimDescription target, LongTermRelationshipTypes state)
        {
            Relationship relationship = Relationship.Get(actor, target, true);
            // The state is only ever raised here. A target at or below the current state is
            // ignored, which relies on the enum order ranking the states.
            if (relationship != null && relationship.CurrentLTR < state)
            {
                relationship.ForceChangeState(state);
            }
        }

        /// <summary>
        /// Forces the change to the specified state.
        /// </summary>
        public void ForceChangeState(LongTermRelationshipTypes newState)
        {
            LTRData data = LTRData.Get(newState);

            // The check runs against the current state, so a forced state can be refused. When
            // refused, nothing changes, not even liking.
            if (RelationshipIsInappropriate(data))
            {
                return;
            }

            // Liking is rerolled inside the state's CAS default range. As a result, the next
            // UpdateLTR tends to settle back on the forced state.
            mLiking = RandomUtil.GetFloat(data.MinDefaultLikingFromCAS, data.MaxDefaultLikingFromCAS);

            if (newState == LongTermRelationshipTypes.Neutral)
            {
                // Forcing Neutral wipes every bit, including HasMet.
                mInteraction = InteractionBits.None;
            }
            else
            {
                // Only the HasMet and Kissed bits survive a forced change to a non-neutral state.
                // Every other history bit is dropped before the new state's own bits are added.
                mInteraction = mInteraction & InteractionBits.HasMet | mInteraction & InteractionBits.Kissed;
            }

            // The bits are set before ChangeState. AddInteractionBit calls UpdateLTR, so the state
            // may already have moved before the forced ChangeState below runs.
            ChangeBitsForState(newState);

            ChangeState(newState);
            UpdateUI();
        }

        public void ForceRomanticInterest()
        {
            // RomanticInterest is set without the appropriateness check that ForceChangeState
            // applies.
            ChangeState(LongTermRelationshipTypes.RomanticInterest);
            UpdateUI();
        }

        /// <summary>
        /// Gets the current LTR for this relationship
        /// </summary>
        public LongTermRelationshipTypes CurrentLTR {
            get {
                return mCurrentLtr;
            }
        }

        #endregion // accessors

        #region Private Functions

        public override string ToString() {
            return "LTR[" + mParent.SimDescriptionA.FirstName + "/" + mParent.SimDescriptionB.FirstName + ":" + CurrentLTR + "]";
        }

        /// <summary>
        /// Determines if the provided Sim has been Betrayed recently. This is tracked using internal
        /// date-stamps and is intended to prevent update spam
        /// </summary>
        public bool SimWasBetrayed(Sim sim) {
            if (sim.SimDescription == mParent.SimDescriptionA) {
                // The betrayal memory counts only while the time is within the window and the sim
                // still has a HeartBroken or Betrayed buff. A zero timestamp means never betrayed.
                if (mSimAWasBetrayed.Ticks != 0 && (SimClock.ElapsedTime(TimeUnit.Hours, mSimAWasBetrayed) < SocialComponent.JealousyBetrayalMemoryDurationInHours) &&
                   (sim.BuffManager.HasElement(BuffNames.HeartBroken) || sim.BuffManager.HasElement(BuffNames.Betrayed))) {
                    return true;
                }
            } else {
                if (mSimBWasBetrayed.Ticks != 0 && (SimClock.ElapsedTime(TimeUnit.Hours, mSimBWasBetrayed) < SocialComponent.JealousyBetrayalMemoryDurationInHours)) {
                    if (sim.BuffManager.HasElement(BuffNames.HeartBroken) || sim.BuffManager.HasElement(BuffNames.Betrayed)) {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Call this function when Sim 'A' in this LTR has an option to register a Betrayal against the other sim.
        /// After this function is called, the Betrayed party will no longer be as Jealous because the condition
        /// will return false for a time.
        /// </summary>
        public void OnIHaveBeenBetrayed(SimDescription sim) {
            // Any sim that is not A is recorded as B, with no check that it belongs to this
            // relationship.
            if (sim == mParent.SimDescriptionA) {
                mSimAWasBetrayed = SimClock.CurrentTime();
            } else {
                mSimBWasBetrayed = SimClock.CurrentTime();
            }
        }

        #region Miscellaneous Object Functions

        // copies the liking, state and interaction bits of another LTR
        internal void CopyLtr(LongTermRelationship ltr) {
            // The copy clamps liking but copies the state and bits as they are, without running
            // ChangeState or UpdateLTR.
            mLiking = MathUtils.Clamp(ltr.mLiking, kMinLTRLiking, kMaxLTRLiking);
            mLastLikingChangeWhen = ltr.mLastLikingChangeWhen;
            mLastChange = ltr.mLastChange;
            mHighestLiking = ltr.mHighestLiking;

            mCurrentLtr = ltr.mCurrentLtr;
            mInteraction = ltr.mInteraction;
        }

        internal void UpdateFromMiniRelationship(MiniRelationship mr) {
            mLiking = MathUtils.Clamp(mr.CurrentLTRLiking, kMinLTRLiking, kMaxLTRLiking);
            mLastChange = mr.LastChange;
            mHighestLiking = mr.HighestLtrLiking;

            // See if we have been divorced or broken up.
            if ((mr.InteractionBits & InteractionBits.Divorce) == InteractionBits.Divorce && (mInteraction & InteractionBits.Divorce) == 0) {
                MidlifeCrisisManager.OnHaveDivorce(mParent.SimDescriptionA, mParent.SimDescriptionB);
            }

            if ((mr.InteractionBits & InteractionBits.BreakUp) == InteractionBits.BreakUp && (mInteraction & InteractionBits.BreakUp) == 0) {
                MidlifeCrisisManager.OnHaveBreakup(mParent.SimDescriptionA, mParent.SimDescriptionB);
            }

            // The state and bits are overwritten directly, so none of the ChangeState side effects
            // run.
            mCurrentLtr = mr.CurrentLTR;
            mInteraction = mr.InteractionBits;
        }

        // removes the BFF status the actor has with anyone other than the new BFF
        public static void FindAndRemoveBFF(Sim actor, Sim newBFF, bool isPetBFF)
        {
            // Each relationship is checked only if it is the same kind, pet or human, as the new
            // BFF. Only the first matching old BFF is removed.
            foreach (Relationship rel in Relationship.Get(actor))
            {
                // We need to resolve both human bffs and pet bffs separately.  However,
                // we should look at pets and humans separately so that the relationship lookup
                // is only as broad as necessary
                bool thisRelIsPet = rel.IsPetRel;
                if (isPetBFF && !thisRelIsPet)
                {
                    // We're searching for pets only, so don't worry about non-pet relationships
                    continue;
                }

                if (!isPetBFF && thisRelIsPet)
                {
                    // We're searching for non-pets only, so don't worry about pet relationships
                    continue;
                }

                SimDescription otherActor = rel.GetOtherSimDescription(actor.SimDescription);

                if ((rel.LTR.LTRInteractionBits & InteractionBits.BFF) != 0 && otherActor.CreatedSim != newBFF)
                {
                    rel.LTR.RemoveInteractionBit(InteractionBits.BFF);

                    // Pet BFFs are removed without any liking penalty, social change or notice.
                    if (isPetBFF)
                    {
                        // We should have only one pet BFF, so we don't have to keep looking for more
                        break;
                    }

                    //Only decrease liking and social for human bffs, not pet bffs
                    rel.LTR.UpdateLiking(kBFFLostLikingPenalty);
                    otherActor.HasBFF = false;
                    rel.STC.Update(actor.SimDescription, otherActor, CommodityTypes.Social, 50);

                    // TNS about losing the BFF
                    if (otherActor.CreatedSim != null)
                    {
                        actor.ShowTNSIfSelectable(LocalizeString("GaveUpBFF", new object[] { otherActor.CreatedSim, actor }),
                            StyledNotification.NotificationStyle.kSimTalking, ObjectGuid.InvalidObjectGuid, actor.ObjectId);

                        // A Betrayed buff and a jealous reaction happen only if the old BFF is
                        // near the actor and in the same room or able to see them.
                        if (GlobalFunctions.ObjectsWithinRadiusOfEachOther(otherActor.CreatedSim, actor, SocialComponent.BFFDistanceForJealousy) &&
                            (otherActor.CreatedSim.RoomId == actor.RoomId || otherActor.CreatedSim.CanSeeObject(actor)))
                        {
                            otherActor.CreatedSim.BuffManager.AddElement(BuffNames.Betrayed, Origin.FromBFFBetrayal);
                            otherActor.CreatedSim.PlayReaction(ReactionTypes.JealousIntense, actor, ReactionSpeed.AfterInteraction);
                        }
                    }

                    // We should have only one human BFF, so we don't have to keep looking for more
                    break;
                }
            }
        }
        #endregion //Miscellaneous Object Functions
        #region State Change Functions
        private LongTermRelationship()
        { }
        /// <summary>
        /// Given the new state, sets up the data structures to reflect the new state
        /// </summary>
        private void ChangeState(LongTermRelationshipTypes newState) {
            bool travelling = GameStates.IsTravelling;
            bool shouldForceChangeToBestBestFriend = false;
            // An unchanged state returns before any side effect. A caller that needs those effects
            // must change mCurrentLtr first, as ImportContent does.
            if (newState == mCurrentLtr) {
                return;
            }

            SimDescription simDescriptionA = mParent.SimDescriptionA;
            SimDescription simDescriptionB = mParent.SimDescriptionB;
            SimDescription simDescriptionAPartner = simDescriptionA.Partner;
            SimDescription simDescriptionBPartner = simDescriptionB.Partner;
            Genealogy simAGenealogy = simDescriptionA.Genealogy;
            Genealogy simBGenealogy = simDescriptionB.Genealogy;
            ulong simASimDescriptionId = simDescriptionA.SimDescriptionId;
            ulong simBSimDescriptionId = simDescriptionB.SimDescriptionId;
            Sim simA = simDescriptionA.CreatedSim;
            Sim simB = simDescriptionB.CreatedSim;
            // The buff managers stay null when no sim exists. The helpers below rely on that to
            // skip buff changes for descriptions without a sim.
            BuffManager simABuffManager = simA != null && simA != null ? simA.BuffManager : null;
            BuffManager simBBuffManager = simB != null && simB != null ? simB.BuffManager : null;

            bool petRelationship = simDescriptionA.IsPet || simDescriptionB.IsPet;

            // check for changing to/away from FianceeStatus
            if (!petRelationship)
            {
                AddFianceeActiveTopics(newState, travelling, simDescriptionAPartner, simDescriptionBPartner, simA, simB);
            }

            LearnAboutRelationshipDecay(newState, travelling, simDescriptionA, simDescriptionB, simA, simB);

            LongTermRelationshipTypes oldState = mCurrentLtr;               // the pervious state
            int change = 0;                 // the change (new score - old score)
            LTRData newStateLtrData = LTRData.Get(newState);
            LTRData oldStateLtrData = LTRData.Get(oldState);

            // A change in score is only counted for a real change. It is skipped while travelling
            // and when leaving Stranger, the placeholder state used while descriptions are
            // rebuilt, and left at 0 in those cases.
            if (!(travelling) && (mCurrentLtr != LongTermRelationshipTypes.Stranger)) {                          // don't change the state when we are just recreating the SimDescriptions
                int newScore = newStateLtrData.Score;
                int oldScore = oldStateLtrData.Score;
                change = newScore - oldScore;

                // Procedure to check if bff relationship need to be forced to relationship state Best of Best Friend.
                //
                // Q: Does this relationship change result in a positive LTR gain?Does one of the participants
                //  already have a relationship marked as Best Best Friend?
                // A: Force the change the relationship to Best of Best Friend.

                if (!petRelationship && mParent.EitherSimIsPlayerSim() && change > 0 && newState == LongTermRelationshipTypes.BBF)
                {
                    Charisma charismaForSimA = simDescriptionA.SkillManager.GetSkill<Charisma>(SkillNames.Charisma);
                    Charisma charismaForSimB = simDescriptionB.SkillManager.GetSkill<Charisma>(SkillNames.Charisma);
                    if ((charismaForSimA != null && charismaForSimA.IsBestBestFriend()) || (charismaForSimB != null && charismaForSimB.IsBestBestFriend()))
                    {
                        shouldForceChangeToBestBestFriend = true;
                    }
                }
            }

            // The start time is kept when the old and new states share a group, so moving within a
            // group does not reset time-based states that read how long the state has lasted.
            if (oldStateLtrData == null || newStateLtrData == null || oldStateLtrData.Group != newStateLtrData.Group) {
                // If the old AND the new score have the same group, they should not reset their time together.
                mWhenStateStarted = SimClock.CurrentTime();
            }

            // make the changes that should be kept just in case this doesn't get recreated later
            if (!travelling) {
                // Partnering and break-ups are written to the descriptions even when no sim
                // exists. A break-up fires only when A's partner was B and the new state does not
                // set a partner; pet pairs are never broken up here.
                if (newStateLtrData.SetsPartner) {
                    // need to set the spouse/significant other stored
                    simDescriptionA.SetPartner(simDescriptionB);
                } else if (!petRelationship && simDescriptionAPartner == simDescriptionB) {
                    // the sims where partners but are no longer, so break them up
                    if (oldState == LongTermRelationshipTypes.Married) {
                        MidlifeCrisisManager.OnHaveDivorce(simDescriptionA, simDescriptionB);
                    } else {
                        MidlifeCrisisManager.OnHaveBreakup(simDescriptionA, simDescriptionB);
                    }

                    SocialCallback.BreakUpDescriptionsShared(simDescriptionA, simDescriptionB);
                }
            } else {
                // When the world is built, these partners are often not set, due to how some
                // world events are being processed.  In this case, we need to resolve the
                // partnerships.
                if (travelling && newStateLtrData.SetsPartner && GameUtils.IsFutureWorld())
                {
                    simDescriptionA.SetPartner(simDescriptionB);
                }
            }
            
            // The new state is stored before the early travel return, so the value is kept even
            // when the side effects below are skipped.
            mCurrentLtr = newState;

            //In most cases when the game is travelling, we don't update the LTR. The one exception is if we are returning to the founder world.
            //and this is the case when we are travelling (true) *and* (we are visiting the FW or we are in the process of returning
            //from the WW to the FW). Note that the code also handles our 'in the bay' travel from the FW to the WW, but true travel from 
            //Downtown to Apts., for example, doesn't include this logic (which affects findability). 
            bool isSpecialWorldReturn = false;
            // The side effects below still run while travelling when the destination or the source
            // is the future world.
            if(GameStates.DestinationTravelWorld == WorldName.FutureWorld 
                || GameStates.ReturningFromWorld == WorldType.FutureWorld)
            {
                isSpecialWorldReturn = true;
            }

            if (travelling && !isSpecialWorldReturn)
            {
                return;
            }

            RomanceAndMarriageRelatedLtrUpdates(newStateLtrData, simDescriptionA, simDescriptionB, simAGenealogy, simBGenealogy,
                                                simA, simB, simABuffManager, simBBuffManager);
            FriendlyAndNonRomanticLtrUpdates(newState, simAGenealogy, simBGenealogy, simASimDescriptionId, simBSimDescriptionId,
                                             simA, simB, simABuffManager, simBBuffManager, newStateLtrData);

            // Romance visibility is reset only when the change crosses the romantic/non-romantic
            // line. Leaving romance clears the point; entering it restarts the timer.
            if (!petRelationship && !CharacterImportOnGameLoad.InProgress && mParent.RomanceVisibilityState != null)
            {
                if (oldStateLtrData != null && newStateLtrData != null && oldStateLtrData.IsRomantic != newStateLtrData.IsRomantic)
                {
                    if (oldStateLtrData.IsRomantic)
                    {
                        mParent.RomanceVisibilityState.CleanVisibilityPoint();
                    }
                    else
                    {
                        mParent.RomanceVisibilityState.RestartStartTime();
                        mParent.UpdateRomanceVisibilityForRecreatingRomance();
                    }

                    RomanceVisibilityState.UpdateSimReputation(simDescriptionA, true);
                    RomanceVisibilityState.UpdateSimReputation(simDescriptionB, true);
                }  
            }

            // A charisma update fires only for a real rise in score, which requires the change
            // value computed above.
            if (change > 0 && !petRelationship) {
                UpdateCharismaSkill(oldState);
            }

            SendRelationshipChangedEvents(oldState);
            if (shouldForceChangeToBestBestFriend)
            {
                ForceChangeState(LongTermRelationshipTypes.BestBestFriend);
            }

            // The BFF loss check runs after the new state is stored, so it judges the BFF bit
            // against the new state's data.
            CheckForLossOfBff(simDescriptionA, simDescriptionB, simA, simB, newStateLtrData);

            // OK celebrity-ness gets set after the ltr is updated so the points are properly accounted.
            // Then all new points are added to the pool and the sims spawned.
            if (!petRelationship) {
                // Celebrity points are added last, after the state and liking are settled, so that
                // the points use the final values.
                UpdateCelebrityPoints(simDescriptionA, simDescriptionB, simA, simB);
            }
        } // ChangeState

        /// <summary>
        /// Once the liking of a pet and human passes the pet's BFF threshold, gives a random chance
        /// for the pet to become the human's BFF
        /// </summary>
        private void ShouldChangeStateToBFF()
        {
            // This applies only to pet-to-human pairs that are not yet BFF and not in the
            // BestFriend state.
            if (!GameStates.IsTravelling && mParent.IsPetRelationship && !mParent.IsPetToPetRelationship && !HasInteractionBit(InteractionBits.BFF) &&
                CurrentLTR != LongTermRelationshipTypes.BestFriend)
            {
                SimDescription simA = mParent.SimDescriptionA;
                SimDescription simB = mParent.SimDescriptionB;

                bool isSimAAPet = simA.IsPet;

                TraitManager petTraitManager;
                if (isSimAAPet)
                {
                    // check to see if there is already a BFF through interaction set.  if so, don't process the
                    // full relationship logic.  however, we want to keep the pet trait logic active.
                    if (simA.PetManager != null && simA.PetManager.HasABFFThroughInteraction)
                    {
                        return;
                    }

                    petTraitManager = simA.TraitManager;
                }
                else
                {
                    // check to see if there is already a BFF through interaction set.  if so, don't process the
                    // full relationship logic.  however, we want to keep the pet trait logic active.
                    if (simB.PetManager != null && simB.PetManager.HasABFFThroughInteraction)
                    {
                        return;
                    }

                    petTraitManager = simB.TraitManager;
                }

                // The threshold starts at kPetBaseBFFLtrValueThreshold. With the defaults of 50,
                // -20 and 20, a friendly pet needs liking above 30, an independent pet above 70,
                // and a pet with both traits above 50.
                float cutOffThreshold = kPetBaseBFFLtrValueThreshold;
                if (petTraitManager.HasElement(TraitNames.FriendlyPet))
                {
                    cutOffThreshold += kPetFriendlyLoyalDeltaLtr;
                }

                if (petTraitManager.HasElement(TraitNames.IndependentPet))
                {
                    cutOffThreshold += kPetRequireHigherLtrThreshold;
                }
                
                // A chance is rolled every time UpdateLTR runs above the threshold. At the default
                // 0.25, the BFF is usually reached within a few updates.
                if (Liking > cutOffThreshold && RandomUtil.RandomChance01(kChanceToBecomeBff))
                {
                    Actors.Sim actorA = simA.CreatedSim;
                    Actors.Sim actorB = simB.CreatedSim;

                    // The old pet BFF is replaced and the notice shown only when both sims exist,
                    // but the bit below is added either way.
                    if (actorA != null && actorB != null)
                    {
                        FindAndRemoveBFF(actorA, actorB, true);

                        actorA.ShowTNSAndPlayStingIfSelectable("sting_pet_best_friends_forever",
                            TNSNames.PetAutonomousBFFTNS, actorA, actorB, null, null, actorA.IsFemale, actorB.IsFemale, 
                            new object[] { actorA.SimDescription, actorB.SimDescription } );
                    }

                    // Adding the bit calls UpdateLTR, which calls this method again. The
                    // HasInteractionBit test at the top stops the recursion.
                    AddInteractionBit(InteractionBits.BFF);
                }
            }
        }

        /// <summary>
        /// Add active topic and event types for the conditions when SimDescription A and B become Fiancee Status.
        /// </summary>
        private static void AddFianceeActiveTopics(LongTermRelationshipTypes newState, bool isTravelling, SimDescription simAPartner, SimDescription simBPartner, Sim simA, Sim simB) {
            switch (newState) {
                case LongTermRelationshipTypes.Fiancee:
                    if (!isTravelling) {
                        EventTracker.SendEvent(EventTypeId.kEngaged, simA, simB);
                    }
                    if (simA != null) {
                        ActiveTopic.AddToSim(simA, "Getting Married", simAPartner);
                        ActiveTopic.AddToSim(simA, "Announce Engagement", simAPartner);
                    }

                    if (simB != null) {
                        ActiveTopic.AddToSim(simB, "Getting Married", simBPartner);
                        ActiveTopic.AddToSim(simB, "Announce Engagement", simBPartner);
                    }

                    break;
                case LongTermRelationshipTypes.Divorced:
                case LongTermRelationshipTypes.BrokenUp:
                    if (!isTravelling) {
                        EventTracker.SendEvent(EventTypeId.kSplitUp, simA, simB);
                    }
                    break;
                case LongTermRelationshipTypes.Enemy:
                    if (!isTravelling) {
                        EventTracker.SendEvent(EventTypeId.kBecameEnemies, simA, simB);
                    }
                    break;
            }
        }

        /// <summary>
        /// Add active topic when sim A/B lost a relationship with sim B/A, and the sim is lost as well
        /// </summary>
        private void LearnAboutRelationshipDecay(LongTermRelationshipTypes newState, bool isTravelling, SimDescription simDescriptionA, SimDescription simDescriptionB, Sim simA, Sim simB) {

            // No decay notice is shown while travelling, leaving Stranger, or when either sim is
            // dead and not a playable ghost.
            if (isTravelling || mCurrentLtr == LongTermRelationshipTypes.Stranger) { // don't change the state when we are just recreating the SimDescriptions
                return;
            }

            LTRData oldlData = LTRData.Get(mCurrentLtr);

            bool simSelectableA = simA != null ? simA.IsSelectable : false;
            bool simSelectableB = simB != null ? simB.IsSelectable : false;
            bool simsSocializeWith = (simA != null && simB != null) ? simA.IsSocializingWith(simB) : false;
            bool isDead = ((simDescriptionA.DeathStyle != SimDescription.DeathType.None) && !simDescriptionA.IsPlayableGhost) ||
                          ((simDescriptionB.DeathStyle != SimDescription.DeathType.None) && !simDescriptionB.IsPlayableGhost);

            if (isDead) {
                return;
            }

            LTRData newlData = LTRData.Get(newState);
            // A notice is shown only when a friendly state other than OldFriend drops to OldFriend
            // or to a state that is neither friendly nor romantic.
            if ((oldlData.IsFriendly) && (mCurrentLtr != LongTermRelationshipTypes.OldFriend)) {
                if ((newState == LongTermRelationshipTypes.OldFriend) || (newlData.IsFriendly == false && newlData.IsRomantic == false)) {
                    // The notice shows only when exactly one side is selectable and the two are
                    // not socialising. It names the non-selectable sim first, and never fires
                    // about a ghost.
                    if (simSelectableA && !simSelectableB) {
                        if (!simsSocializeWith && simDescriptionB.IsGhost == false) {
                            string text = Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Socializing/Learn:RelationshipDecayed", new object[] { simDescriptionB, simDescriptionA });
                            StyledNotification.Format format;
                            if (simB != null) {
                                format = new StyledNotification.Format(text, ObjectGuid.InvalidObjectGuid, simB.ObjectId, StyledNotification.NotificationStyle.kSimTalking);
                            } else {
                                format = new StyledNotification.Format(text, ObjectGuid.InvalidObjectGuid, StyledNotification.NotificationStyle.kSimTalking);
                            }
                            StyledNotification.Show(format);
                        }
                    } else if (!simSelectableA) {
                        if (simSelectableB && !simsSocializeWith && simDescriptionA.IsGhost == false) {
                            string text = Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Socializing/Learn:RelationshipDecayed", new object[] { simDescriptionA, simDescriptionB });
                            StyledNotification.Format format;
                            if (simA != null) {
                                format = new StyledNotification.Format(text, ObjectGuid.InvalidObjectGuid, simA.ObjectId, StyledNotification.NotificationStyle.kSimTalking);
                            } else {
                                format = new StyledNotification.Format(text, ObjectGuid.InvalidObjectGuid, StyledNotification.NotificationStyle.kSimTalking);
                            }
                            StyledNotification.Show(format);
                        }
                    }
                }
            }
        } // LearnAboutRelationshipDecay

        /// <summary>
        /// Dramatic sims cry with joy.
        /// </summary>
        private static void PlayDramaticSimReaction(Sim simA, Sim simB) {
            if (simA != null && simA.HasTrait(TraitNames.Dramatic)) {
                simA.PlayReaction(ReactionTypes.JoyousCrying, new InteractionPriority(InteractionPriorityLevel.High), simB, Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonAxis.kLike,
                    ReactionSpeed.NowOrLater);
            }
            if (simB != null && simB.HasTrait(TraitNames.Dramatic)) {
                simB.PlayReaction(ReactionTypes.JoyousCrying, new InteractionPriority(InteractionPriorityLevel.High), simA, Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonAxis.kLike,
                    ReactionSpeed.NowOrLater);
            }
        }

        /// <summary>
        /// This function updates all the pretty LongTermRelationshipTypes that are marriage and romance related
        /// </summary>
        private void RomanceAndMarriageRelatedLtrUpdates(LTRData ltrData
            , SimDescription simDescriptionA, SimDescription simDescriptionB
            , Genealogy simAGenealogy, Genealogy simBGenealogy
            , Sim simA, Sim simB
            , BuffManager simABuffManager, BuffManager simBBuffManager) {
            if (ltrData.IsRomantic) { // update genealogy
                // For two pets, an adult pair is marked married in genealogy and the method
                // returns early, so pets never get first-romance or marriage events.
                if (simDescriptionA.IsPet && simDescriptionB.IsPet) {
                    if (simDescriptionA.AdultOrAbove && simDescriptionB.AdultOrAbove) {
                        simAGenealogy.Marry(simDescriptionB.Genealogy);
                    }
                    return;
                }

                simDescriptionA.SetFirstRomance(simDescriptionB);
                simDescriptionB.SetFirstRomance(simDescriptionA);

                // This switch reads mCurrentLtr, which ChangeState set to the new state before
                // calling this method.
                switch (mCurrentLtr) {
                    case LongTermRelationshipTypes.Married:
                        PlayDramaticSimReaction(simA, simB);
                        EventTracker.SendEvent(new SimDescriptionEvent(EventTypeId.kMarriage, simDescriptionA, simB));
                        EventTracker.SendEvent(new SimDescriptionEvent(EventTypeId.kMarriage, simDescriptionB, simA));
                        EventTracker.SendEvent(new SawMarriedSimEvent(simA, simB, true));
                        EventTracker.SendEvent(new SawMarriedSimEvent(simB, simA, true));

                        simAGenealogy.Marry(simDescriptionB.Genealogy);
                        break;

                    case LongTermRelationshipTypes.Fiancee:
                        PlayDramaticSimReaction(simA, simB);
                        EventTracker.SendEvent(EventTypeId.kEngaged, simA, simB);
                        EventTracker.SendEvent(EventTypeId.kEngaged, simB, simA);
                        simAGenealogy.Marry(simBGenealogy);
                        simAGenealogy.PartnerType = PartnerType.SignificantOther;
                        break;

                    case LongTermRelationshipTypes.FriendsWithBenefits:
                        // Friends with benefits is only recorded as a partnership when both are
                        // young adult or older.
                        if (simDescriptionA.YoungAdultOrAbove && simDescriptionB.YoungAdultOrAbove) {
                            simAGenealogy.Marry(simBGenealogy);
                            simAGenealogy.PartnerType = PartnerType.RomanticPartner;
                        }
                        break;
                }

                mParent.UpdateRomanceVisibilityForBrandNewRomance();
            } else {
                if (simABuffManager != null) {
                    simABuffManager.RemoveElement(BuffNames.FirstRomance);
                }

                if (simBBuffManager != null) {
                    simBBuffManager.RemoveElement(BuffNames.FirstRomance);
                }
            }
        } // RomanceAndMarriageRelatedLtrUpdates

        /// <summary>
        /// This function updates friendly and non romantic LongTermRelationshipTypes states.
        /// </summary>
        private void FriendlyAndNonRomanticLtrUpdates(LongTermRelationshipTypes newState
            , Genealogy simAGenealogy, Genealogy simBGenealogy
            , ulong simASimDescriptionId, ulong simBSimDescriptionId
            , Sim simA, Sim simB
            , BuffManager simABuffManager, BuffManager simBBuffManager 
            , LTRData newStateLtrData) 
        {
            Origin brokenUpOrigin;
            if (newStateLtrData.IsFriendly) {
                // A NewFriend buff is given only on the first friendship and never between blood
                // relatives. A friendship that is regained instead clears the LostAFriend buff.
                if ((mInteraction & InteractionBits.HaveBeenFriends) == 0) {
                    if (simAGenealogy.IsBloodRelated(simBGenealogy) == false) {
                        if (simABuffManager != null) {
                            simABuffManager.AddElement(BuffNames.NewFriend, Origin.FromSocialization, simBSimDescriptionId);
                            // Tutorialette Trigger Code put here
                            Tutorialette.TriggerLesson(Lessons.Relationships, simA);
                        }

                        if (simBBuffManager != null) {
                            simBBuffManager.AddElement(BuffNames.NewFriend, Origin.FromSocialization, simASimDescriptionId);
                            // Tutorialette Trigger Code put here
                            Tutorialette.TriggerLesson(Lessons.Relationships, simB);
                        }
                    }
                } else {
                    if (simABuffManager != null) {
                        simABuffManager.RemoveElement(BuffNames.LostAFriend, simBSimDescriptionId);
                    }

                    if (simBBuffManager != null) {
                        simBBuffManager.RemoveElement(BuffNames.LostAFriend, simASimDescriptionId);
                    }
                }
                // The bit is added after the test above, which still saw the old bits.
                // AddInteractionBit then counts friends once, because a bit already present is
                // filtered out.
                AddInteractionBit(InteractionBits.HaveBeenFriends);
                switch (newState) {
                    case LongTermRelationshipTypes.BestBestFriend:
                    case LongTermRelationshipTypes.BestFriend:
                        AddInteractionBit(InteractionBits.HaveBeenBestFriends);
                        break;

                    case LongTermRelationshipTypes.DistantFriend:
                        break;
                }
            } else if (newStateLtrData.IsRomantic == false) {
                // A friendship is marked lost only once. The HaveLostFriendship bit stops repeated
                // LostAFriend buffs on later drops.
                if ((mInteraction & InteractionBits.HaveBeenFriends) != 0 && (mInteraction & InteractionBits.HaveLostFriendship) == 0) {
                    brokenUpOrigin = Origin.FromSocialization;
                    if (simA != null) {
                        // The loss counts as neglect unless the two are in a conversation together
                        // at that moment.
                        if (simA.Conversation == null || !simA.Conversation.ContainsSim(simB)) {
                            brokenUpOrigin = Origin.FromNeglect;
                        }

                        simABuffManager.AddElement(BuffNames.LostAFriend, brokenUpOrigin, simBSimDescriptionId);
                        simABuffManager.RemoveElement(BuffNames.NewFriend, simBSimDescriptionId);

                        TraitManager manager = simA.TraitManager;
                        if (manager.HasElement(TraitNames.BroodingTrait)) {
                            // A Brooding sim's Social motive is set to the tuned value when a
                            // friend is lost.
                            simA.Motives.SetValue(CommodityKind.Social, TraitTuning.kBroodingSocialValueOnLoseFriend, 0.01f);
                            simABuffManager.AddElement(BuffNames.Misunderstood, brokenUpOrigin);
                        }
                    }

                    if (simBBuffManager != null) {
                        simBBuffManager.AddElement(BuffNames.LostAFriend, brokenUpOrigin, simASimDescriptionId);
                        simBBuffManager.RemoveElement(BuffNames.NewFriend, simASimDescriptionId);

                        TraitManager manager = simB.TraitManager;
                        if (manager.HasElement(TraitNames.BroodingTrait)) {
                            simB.Motives.SetValue(CommodityKind.Social, TraitTuning.kBroodingSocialValueOnLoseFriend, 0.01f);
                            simBBuffManager.AddElement(BuffNames.Misunderstood, brokenUpOrigin);
                        }
                    }

                    AddInteractionBit(InteractionBits.HaveLostFriendship);
                }
            }
        } // FriendlyAndNonRomanticLtrUpdates

        private void UpdateHauntedSimGhostRelationship(Sim simA, Sim simB) {
            if ((simA != null) && (simB != null)) {
                if (simA.BuffManager.HasElement(BuffNames.Haunted)) {
                    BuffHaunted.BuffInstanceHaunted buffHaunted = simA.BuffManager.GetElement(BuffNames.Haunted) as BuffHaunted.BuffInstanceHaunted;
                    if ((buffHaunted != null) && (buffHaunted.mUrnStone != null) && (buffHaunted.mUrnStone.MyGhost == simB) && (buffHaunted.AreHauntedNewlyFriends())) {
                        simA.BuffManager.RemoveElement(BuffNames.Haunted);
                    }
                } else if (simB.BuffManager.HasElement(BuffNames.Haunted)) {
                    BuffHaunted.BuffInstanceHaunted buffHaunted = simB.BuffManager.GetElement(BuffNames.Haunted) as BuffHaunted.BuffInstanceHaunted;
                    if ((buffHaunted != null) && (buffHaunted.mUrnStone != null) && (buffHaunted.mUrnStone.MyGhost == simA) && (buffHaunted.AreHauntedNewlyFriends())) {
                        simB.BuffManager.RemoveElement(BuffNames.Haunted);
                    }
                }
            }
        }

        /// <summary>
        /// Checks if the Sim's BFF status has been removed.
        /// </summary>
        private void CheckForLossOfBff(SimDescription simDescriptionA, SimDescription simDescriptionB, Sim simA, Sim simB, LTRData newStateLtrData) {
            if ((mInteraction & InteractionBits.BFF) != 0) {
                // BFF is removed when the new state is negative, or when it is non-romantic and
                // not in the High class, so a romantic state keeps the BFF.
                if (!newStateLtrData.IsPositive || (!newStateLtrData.IsRomantic && newStateLtrData.RelationshipClass != LTRData.RelationshipClassification.High)) {
                    RemoveInteractionBit(InteractionBits.BFF);

                    // Pets clear their interaction-BFF flag and get no notice. Humans clear HasBFF
                    // on both sides and are told about it.
                    bool isPetRelationship = simDescriptionA.IsPet || simDescriptionB.IsPet;
                    if (isPetRelationship) {
                        if (simDescriptionA.IsPet) {
                            simDescriptionA.PetManager.HasABFFThroughInteraction = false;
                        }

                        if (simDescriptionB.IsPet) {
                            simDescriptionB.PetManager.HasABFFThroughInteraction = false;
                        }
                    } else {
                        simDescriptionA.HasBFF = false;
                        simDescriptionB.HasBFF = false;

                        if (simA != null) {
                            simA.ShowTNSIfSelectable(LocalizeString("BFFLost", new object[] { simDescriptionB, simDescriptionA }),
                                StyledNotification.NotificationStyle.kSimTalking, ObjectGuid.InvalidObjectGuid, simA.ObjectId);
                        }

                        if (simB != null) {
                            simB.ShowTNSIfSelectable(LocalizeString("BFFLost", new object[] { simDescriptionA, simDescriptionB }),
                                StyledNotification.NotificationStyle.kSimTalking, ObjectGuid.InvalidObjectGuid, simB.ObjectId);
                        }
                    }
                }
            }
        } // CheckForLossOfBff

        private void UpdateCelebrityPoints(SimDescription simDescriptionA, SimDescription simDescriptionB, Sim simA, Sim simB) {
            if ((simA == null) || (simB == null) || CharacterImportOnGameLoad.InProgress) {
                return;
            }

            // Only allow positive points to be accrued.
            if (mLiking < mHighestLiking) {
                return;
            }

            // Check LTR and it's bonus points
            uint points;
            if (!CelebrityManager.TryGetBonusCelebrityPoints(mCurrentLtr, out points)) {
                return;
            }

            uint effectivePoints;
            // Points go to a selectable sim for a relationship with a celebrity, in each direction
            // on its own.
            if (simDescriptionB.IsCelebrity && simA.IsSelectable && CelebrityManager.TryGetEffectiveCelebrityPointsForLtrUpdate(simDescriptionA, simDescriptionB, points, out effectivePoints)) {
                simA.CelebrityManager.AddPoints(effectivePoints);
            }

            if (simDescriptionA.IsCelebrity && simB.IsSelectable && CelebrityManager.TryGetEffectiveCelebrityPointsForLtrUpdate(simDescriptionB, simDescriptionA, points, out effectivePoints)) {
                simB.CelebrityManager.AddPoints(effectivePoints);
            }
        }

        /// <summary>
        /// Checks if we made a new friend, and awards skillpoints to both parties based on the reason.
        /// </summary>
        private void UpdateCharismaSkill(LongTermRelationshipTypes oldState) {
            SimDescription simDescriptionA = mParent.SimDescriptionA;
            SimDescription simDescriptionB = mParent.SimDescriptionB;

            switch (oldState) {
                case LongTermRelationshipTypes.Stranger:
                case LongTermRelationshipTypes.Neutral:
                    // Known-sim counts and the celebrity boost happen only on the step from
                    // Stranger or Neutral straight to Friends.
                    if (mCurrentLtr == LongTermRelationshipTypes.Friends) {
                        simDescriptionA.CharismaStats.KnownSims++;
                        Charisma.CheckForNewLifetimeOpp(simDescriptionA);

                        simDescriptionB.CharismaStats.KnownSims++;
                        Charisma.CheckForNewLifetimeOpp(simDescriptionB);

                        Charisma charismaForSimA = simDescriptionA.SkillManager.GetSkill<Charisma>(SkillNames.Charisma);
                        Charisma charismaForSimB = simDescriptionB.SkillManager.GetSkill<Charisma>(SkillNames.Charisma);
                        if ((charismaForSimA != null && charismaForSimA.IsCelebrity()) || (charismaForSimB != null && charismaForSimB.IsCelebrity())) {
                            // The celebrity boost is added directly without clamping, so liking
                            // can pass kMaxLTRLiking here. It is also not recorded in mLastChange
                            // or mHighestLiking.
                            mLiking += Charisma.kLtrBoostForCelebrity;
                        }
                    }
                    break;
            }

            simDescriptionA.SkillManager.UpdateSkillProgress(SkillNames.Charisma);
            simDescriptionB.SkillManager.UpdateSkillProgress(SkillNames.Charisma);
            Sim simA = simDescriptionA.CreatedSim;
            Sim simB = simDescriptionB.CreatedSim;

            if (simA != null) {
                simA.RemoveExitReason(ExitReason.MaxSkillPointsReached);
            }

            if (simB != null) {
                simB.RemoveExitReason(ExitReason.MaxSkillPointsReached);
            }
        } // UpdateCharismaSkill

        /// <summary>
        /// Sends events to let quests know a relationship has changed.
        /// </summary>
        private void SendRelationshipChangedEvents(LongTermRelationshipTypes oldState) {
            Sim simA = mParent.SimDescriptionA.CreatedSim;
            if (simA != null) {
                EventTracker.SendEvent(new RelationshipLTRChangedEvent(EventTypeId.kRelationshipLTRChanged, simA, mParent.SimDescriptionB, mParent, oldState));
            }

            Sim simB = mParent.SimDescriptionB.CreatedSim;
            if (simB != null) {
                EventTracker.SendEvent(new RelationshipLTRChangedEvent(EventTypeId.kRelationshipLTRChanged, simB, mParent.SimDescriptionA, mParent, oldState));
            }
        }

        /// <summary>
        /// checks out any fishy business involved with setting a Sim into a relationship
        /// </summary>
        /// <param name="data">The long term relationship data for the new state</param>
        /// <returns> Returns true if failure </returns>
        private bool RelationshipIsInappropriate(LTRData data) {
            // The current state is passed in so that the Teen/YoungAdult rule can allow staying in
            // it.
            return RelationshipIsInappropriate(data, mParent.SimDescriptionA, mParent.SimDescriptionB, CurrentLTR);
        }

        /// <summary>
        /// This is the real static method for checking relationship validity.  This
        /// same code is used for both miniSimDescriptions and simDescriptions.
        /// </summary>
        private static bool RelationshipIsInappropriate(LTRData data, IMiniSimDescription a, IMiniSimDescription b, LongTermRelationshipTypes currentLTR) {
            // The pet check runs first, so a state not allowed for pets is rejected for any mixed
            // or pet pair, whether or not it is romantic.
            if (!(data.IsAllowedForPets)) {
                if (a.Species != CASAgeGenderFlags.Human || b.Species != CASAgeGenderFlags.Human) {
                    return true;
                }
            }

            // Every rule below concerns romance only, so any non-romantic state that passed the
            // species check is allowed.
            if (!data.IsRomantic) {
                return false;
            }

            // teen stuff
            if (((a.Age == CASAgeGenderFlags.Teen && b.Age != CASAgeGenderFlags.Teen) && (b.Age != CASAgeGenderFlags.YoungAdult)) ||
                ((b.Age == CASAgeGenderFlags.Teen && a.Age != CASAgeGenderFlags.Teen) && (a.Age != CASAgeGenderFlags.YoungAdult))) {
                return true;
            }

            // A Teen with a YoungAdult may keep a romantic state they are already in, but may not
            // newly enter one. The result is true, meaning inappropriate, for any state other than
            // the current one.
            if ((a.Age == CASAgeGenderFlags.Teen && b.Age == CASAgeGenderFlags.YoungAdult) ||
                (b.Age == CASAgeGenderFlags.Teen && a.Age == CASAgeGenderFlags.YoungAdult)) {
                return currentLTR != data.Name;
            }

            // any sim that is teen or below and  YoungAdult+
            if ((a.TeenOrBelow && b.YoungAdultOrAbove) || (b.TeenOrBelow && a.YoungAdultOrAbove)) {
                return true;
            }

            // child or below
            if (a.ChildOrBelow || b.ChildOrBelow) {
                return true;
            }

            return false;
        }

        #region GetChange-related Functions
        /// <summary>
        /// Gets the current LTR for this relationship
        /// </summary>
        private LongTermRelationshipTypes UpdateState() {
            return CalculateLTRState(mInteraction, mLiking, mCurrentLtr, mWhenStateStarted, mParent.SimDescriptionA.Genealogy, mParent.SimDescriptionB.Genealogy);
        }

        public static LongTermRelationshipTypes CalculateLTRState(InteractionBits interactionBits, float currentLiking, LongTermRelationshipTypes currentLTR,
            DateAndTime whenStateStarted, Genealogy simAGenealogy, Genealogy simBGenealogy) {
            IMiniSimDescription simAImini = simAGenealogy.IMiniSimDescription;
            IMiniSimDescription simBImini = simBGenealogy.IMiniSimDescription;

            bool notBothHuman = simAImini.Species != CASAgeGenderFlags.Human || simBImini.Species != CASAgeGenderFlags.Human;

            // The pet enemy rule is checked before any table state, so a non-human pair below
            // kPetEnemyThreshold (default -60) is always Enemy, regardless of its interaction
            // bits.
            if (notBothHuman && currentLiking < kPetEnemyThreshold) {
                // Exempt all pets and "Enemy" all those who are not human and also have a low relationship score
                return LongTermRelationshipTypes.Enemy;
            }

            // States are tried in LTRData.AllStates order and the first one whose rules all pass
            // wins. The order of that list is therefore the priority between states whose
            // conditions overlap.
            foreach (LongTermRelationshipTypes type in LTRData.AllStates) {
                LTRData data = LTRData.Get(type);

                if (RelationshipIsInappropriate(data, simAImini, simBImini, currentLTR)) {
                    continue;
                }

                // The threshold is truncated to int while the current liking stays float, so a
                // tuned 59.7 behaves as 59.
                int liking = (int)data.Liking;
                if (liking != 0) {

                    if (type == LongTermRelationshipTypes.BestFriend) {
                        // relationships involving a non-human use the liking of HighFriends for this state
                        if (notBothHuman) {
                            LTRData newData = LTRData.Get(LongTermRelationshipTypes.HighFriends);
                            liking = (int)newData.Liking;
                        }
                    }

                    // A positive threshold is a minimum and a negative threshold is a maximum. For
                    // example, a state with Liking 60 is skipped at liking 59.9, and a state with
                    // Liking -50 is skipped at -40. A threshold of 0 means the state does not
                    // depend on liking.
                    if ((liking < 0 && currentLiking > liking) || (liking > 0 && currentLiking < liking)) {
                        continue;
                    }
                }

                if (data.InteractionBits != InteractionBits.None) {
                    // A state needing bits passes if any one of its bits is present, not all of
                    // them.
                    if ((interactionBits & data.InteractionBits) == 0) {
                        continue;
                    }
                }

                if (data.RelationshipLength != 0) {
                    // Days are truncated to whole days since the state began. A state needing a
                    // length of 3 passes only once 3 full days have elapsed.
                    int daysTogether = (int)SimClock.ElapsedTime(TimeUnit.Days, whenStateStarted);
                    if (data.RelationshipLength > daysTogether) {
                        continue;
                    }
                }

                // the relationship is blood related, it can't be DistantFriend
                if (type == LongTermRelationshipTypes.DistantFriend && simAGenealogy.IsBloodRelated(simBGenealogy)) {
                    continue;
                }

                return type;
            }

            // Neutral is the result when no state's rules are met.
            return LongTermRelationshipTypes.Neutral;
        } // CalculateLTRState

        private void ChangeBitsForState(LongTermRelationshipTypes newState) {
            LTRData newData = LTRData.Get(newState);
            if (newData.InteractionBits != InteractionBits.None) {
                AddInteractionBit(newData.InteractionBits);
            }
        }

        /// <summary>
        /// Calculates how much the long term liking should change as a result of the short term relationship between the sims
        /// </summary>
        /// <param name="shortTermContext">the relationship context between the two sims</param>
        /// <returns>the change in the long term liking between the two sims</returns>
        private float GetLikingChange(ShortTermContextTypes shortTermContext) {
            return STCData.GetCommodityChange(shortTermContext, mLiking);
        }
        #endregion

        /// <summary>
        /// Updates the UI for Known and LTR.
        /// </summary>
        private void UpdateUI() {
            mParent.UpdateSocializingUI();
        }
        #endregion // State Change

        #endregion // Private Functions

        #region Cross Species Relationships

        /// <summary>
        /// Enum used to uniquely identify each species so it can be used in a pair of keys for a dictionary.
        /// </summary>
        private enum CrossSpeciesType : long {
            /// <summary>
            /// The member values only need to be distinct. They are compared for equality and never
            /// used for arithmetic.
            /// </summary>
            None = 0L,
            Human = 6888440282150465556L,
            AllDogs = 1917988361076207745L,
            Cat = 1303796767758218250L,
            Horse = 1722750280351084703L
        }

        /// <summary>
        /// Dictionary that will be loaded that contains the ltr change modifiers for cross species relationships.  A pair of keys are used to look up
        /// the appropriate modifier.
        /// </summary>
        static PairedListDictionary<CrossSpeciesKey, float> sCrossSpeciesPositiveModData;
        static PairedListDictionary<CrossSpeciesKey, float> sCrossSpeciesNegativeModData;

        /// <summary>
        /// The CrossSpeciesKey is designed to provide unique identification of species relationships.  It ignores ordering on the assumption that A with B is
        /// the same as B with A.
        /// </summary>
        class CrossSpeciesKey {
            // masks of the age/species availability flags belonging to each species
            const long kHumanFlagsMask = 127L;
            /// <summary>
            /// These masks are bit ranges of CASAGSAvailabilityFlags. Any age bit of a species
            /// inside its mask maps the whole value to that species.
            /// </summary>
            const long kCatFlagsMask = 229376L;
            const long kDogFlagsMask = 1835008L;
            const long kHorseFlagsMask = 28672L;

            CrossSpeciesType speciesA;
            CrossSpeciesType speciesB;

            public CrossSpeciesKey(CASAGSAvailabilityFlags a, CASAGSAvailabilityFlags b) {
                speciesA = GetCrossSpeciesTypeFromFlags(a);
                speciesB = GetCrossSpeciesTypeFromFlags(b);
            }

            public CrossSpeciesKey(CASAgeGenderFlags a, CASAgeGenderFlags b) {
                speciesA = GetCrossSpeciesTypeFromFlags(a);
                speciesB = GetCrossSpeciesTypeFromFlags(b);
            }

            /// <summary>
            /// Helper function that maps CASAGSAvailabilityFlags to one of the CrossSpeciesType enum values.
            /// </summary>
            CrossSpeciesType GetCrossSpeciesTypeFromFlags(CASAGSAvailabilityFlags flags) {
                // Human is tested first and returned at once. A flag set that also has pet bits is
                // therefore still treated as human.
                if (((long)flags & kHumanFlagsMask) != 0L) {
                    return CrossSpeciesType.Human;
                }

                CrossSpeciesType key = CrossSpeciesType.None;

                // For pets the order is cat, then dog, then horse, so a flag set touching several
                // pet masks resolves to the first match. Flags matching no mask give None.
                if (((long)flags & kCatFlagsMask) != 0L) {
                    key = CrossSpeciesType.Cat;
                } else if (((long)flags & kDogFlagsMask) != 0L) {
                    key = CrossSpeciesType.AllDogs;
                } else if (((long)flags & kHorseFlagsMask) != 0L) {
                    key = CrossSpeciesType.Horse;
                }

                return key;
            }

            /// <summary>
            /// Helper function that maps CASAGeGenderFlags to one of the CrossSpeciesType enum values.
            /// </summary>
            CrossSpeciesType GetCrossSpeciesTypeFromFlags(CASAgeGenderFlags flags) {
                switch (flags) {
                    case CASAgeGenderFlags.Human: return CrossSpeciesType.Human;
                    // Dog and LittleDog fold into AllDogs so that both share one table row.
                    case CASAgeGenderFlags.Dog:
                    case CASAgeGenderFlags.LittleDog:
                        return CrossSpeciesType.AllDogs;
                    case CASAgeGenderFlags.Cat: return CrossSpeciesType.Cat;
                    case CASAgeGenderFlags.Horse: return CrossSpeciesType.Horse;
                    default: return CrossSpeciesType.None;
                }
            }

            public override bool Equals(object obj) {
                CrossSpeciesKey key = obj as CrossSpeciesKey;

                if (key != null) {
                    // Since we're not concerned about the order of the species, to be equal either A == A and B == B or A == B and B == A.
                    if ((speciesA == key.speciesA && speciesB == key.speciesB) || (speciesA == key.speciesB && speciesB == key.speciesA)) {
                        return true;
                    }
                }

                return false;
            }

            public override int GetHashCode() {
                return base.GetHashCode();
            }
        }

        public static void LoadCrossSpeciesRelationshipData() {
            sCrossSpeciesPositiveModData = new PairedListDictionary<CrossSpeciesKey, float>();
            sCrossSpeciesNegativeModData = new PairedListDictionary<CrossSpeciesKey, float>();

            // The positive and negative tables are kept separate because gains and losses are
            // scaled independently. UpdateLiking picks one using the sign of the raw change.
            ParseCrossSpeciesRelationshipData("Positive", sCrossSpeciesPositiveModData);
            ParseCrossSpeciesRelationshipData("Negative", sCrossSpeciesNegativeModData);
        }

        private static void ParseCrossSpeciesRelationshipData(string tabName, PairedListDictionary<CrossSpeciesKey, float> crossSpeciesDictionary) {
             // The same XML resource is read once per tab, so loading both tabs reads it twice.
             XmlDbData data = XmlDbData.ReadData("CrossSpeciesRelationships");
                if (data == null) {
                    return;
                }

                XmlDbTable table;
                data.Tables.TryGetValue(tabName, out table);

                // Rows are appended in file order. Adding a second row for the same unordered
                // species pair means the lookup returns whichever entry the dictionary finds
                // first.
                foreach (XmlDbRow row in table.Rows) {
                    CASAGSAvailabilityFlags speciesA = ParserFunctions.ParseAllowableAgeSpecies(row, "SpeciesA");
                    CASAGSAvailabilityFlags speciesB = ParserFunctions.ParseAllowableAgeSpecies(row, "SpeciesB");
                    CrossSpeciesKey key = new CrossSpeciesKey(speciesA, speciesB);
                    // A row without a Modifier column gets 1, which leaves the liking change
                    // unscaled for that pair.
                    float value = row.GetFloat("Modifier", 1f);

                    crossSpeciesDictionary.Add(new KeyValuePair<CrossSpeciesKey, float>(key, value));
                }
        }

        public static float GetCrossSpeciesRelationshipModifier(bool isPositiveChange, CASAgeGenderFlags speciesA, CASAgeGenderFlags speciesB) {
            // Without that product installed, every pair gets a neutral multiplier of 1, and the
            // dictionaries are never read.
            if (GameUtils.IsInstalled(ProductVersion.EP9)) {
                float value;
                PairedListDictionary<CrossSpeciesKey, float> crossSpeciesDictionary = isPositiveChange ? sCrossSpeciesPositiveModData : sCrossSpeciesNegativeModData;
                // The key ignores order, so (Human, Cat) and (Cat, Human) find the same modifier.
                // The lookup builds a fresh key on every call, so it relies on
                // CrossSpeciesKey.Equals rather than reference identity.
                if (crossSpeciesDictionary.TryGetValue(new CrossSpeciesKey(speciesA, speciesB), out value)) {
                    return value;
                }
            }
            // A pair with no row in the table also gets 1, leaving the change unscaled.
            return 1;
        }
        #endregion
        [LoadField("mCurrentLTR")]
        private void LoadFieldCurrentLTR(string ltr) {
            // Saved data stores the state under its old field name as a string, and this maps it
            // back to the enum.
            mCurrentLtr = Relationship.GetLtrEnumValue(ltr);
        }
        #region IExportableContent Members

        /// <summary>
        /// Keep this write list and the reads in ImportContent in step. Each field is keyed by its
        /// hash constant, and a field written here but not read back is dropped on import.
        /// </summary>
        public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer) {
            writer.WriteFloat(kHashLiking, mLiking);
            writer.WriteInt32(kHashLastLikingChangeWhen, mLastLikingChangeWhen);
            writer.WriteFloat(kHashLastChange, mLastChange);
            writer.WriteFloat(kHashHighestLiking, mHighestLiking);
            writer.WriteInt64(kHashWhenStateStarted, mWhenStateStarted.Ticks);
            // The state is exported by enum name, not by number, so reordering
            // LongTermRelationshipTypes does not corrupt saved content. Renaming a member would.
            writer.WriteString(kHashCurrentLTR, mCurrentLtr.ToString());
            // The bits are written as uint and read back as uint, then cast to the int-based enum.
            // Every defined flag fits below bit 31, so the cast round-trips exactly.
            writer.WriteUint32(kHashInteractionBits, (uint)mInteraction);

            return true;
        }

        public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader) {

            reader.ReadFloat(kHashLiking, out mLiking, 0);
            reader.ReadInt32(kHashLastLikingChangeWhen, out mLastLikingChangeWhen, 0);
            reader.ReadFloat(kHashLastChange, out mLastChange, 0);
            // The default for a missing highest liking matches the field initializer,
            // kMinLTRLiking, so any real liking will raise it on the next change.
            reader.ReadFloat(kHashHighestLiking, out mHighestLiking, kMinLTRLiking);
            // Ticks is read straight into the stored DateAndTime field. When the key is absent the
            // value is 0, which makes the state look as if it started at time zero.
            reader.ReadInt64(kHashWhenStateStarted, out mWhenStateStarted.Ticks, 0);
            
            string currentState;
            // A missing state string defaults to the empty string and is handed to
            // Relationship.GetLtrEnumValue, so what a missing value maps to is decided there.
            reader.ReadString(kHashCurrentLTR, out currentState, "");
            mCurrentLtr = Relationship.GetLtrEnumValue(currentState);

            uint interactionBits;
            reader.ReadUint32(kHashInteractionBits, out interactionBits, 0);
            mInteraction = (InteractionBits)interactionBits;

            // The state is recalculated from the imported liking, bits and start time rather than
            // trusted as stored. The stored state is still needed first, because CalculateLTRState
            // uses the current state to decide the Teen/YoungAdult romance case.
            LongTermRelationshipTypes newState = UpdateState();

            // The state is reset to Stranger before applying the recalculated state so that
            // ChangeState never returns early when the imported state equals the new one. It also
            // skips the score-difference and relationship-decay handling, which both ignore a
            // Stranger old state, so an import does not count as a real state change.
            mCurrentLtr = LongTermRelationshipTypes.Stranger;

            ChangeState(newState);

            return true;
        }


        #endregion
    }
}
