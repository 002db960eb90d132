/*
 * Turns the counters, timers and household snapshots gathered during a session into a long series
 * of short text events, each passed to LogTelemetryEvent together with a group id. A single method
 * walks this state in a fixed order: world and installed packs, play timers, then household and
 * per-sim data for the selected sim's household. Career and skill tallies, interaction counters,
 * creation counters, display and option settings, camera and build counts, social-feature
 * counters, opportunities and the action queue histogram follow. Each event is a prefix followed
 * by colon-separated fields, and prefixes such as L:, A: and Opp: recur under different groups, so
 * the prefix only identifies a record together with its group. Some counters are skipped when zero
 * or when their collection is null, while others are written unconditionally.
 */
using System;
using System.Collections.Generic;

using Sims3;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ChildAndTeenUpdates;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Misc;
using Sims3.Gameplay.Objects.Miscellaneous;
using static Sims3.Gameplay.Passport.PassportChallenges;
using static Sims3.UI.BuildController;
using Sims3.Gameplay.DynamicChallenges;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Seasons;

namespace Sims3.Gameplay.Telemetry
{
    public partial class TelemetryStats
    {
        /// <summary>
        /// Emits the cumulative measurements as text events in one synchronous pass and returns
        /// nothing. The order of the calls is the order of the events, so moving a block changes
        /// the sequence a reader of the log sees. The household-specific blocks depend on
        /// PlumbBob.SelectedActor at the moment of the call, while the global tallies are written
        /// whether or not a sim is selected.
        /// </summary>
        private void ReportCumulativeMeasurements()
        {
            #region Misc

            // Only the world line uses this local; every later event names its group explicitly,
            // so changing it affects just that one event.
            TelemetryGroupId groupId = TelemetryGroupId.kMisc;

            #region World data

            // Prefix W: followed by the current world and its world type, joined by a colon.
            LogTelemetryEvent(groupId, "W:" + GameUtils.GetCurrentWorld() + ":" + GameUtils.GetCurrentWorldType());

            #endregion

            #region Installed Expansions/GamePacks

            // Collects a comma-separated list of installed pack names; it stays empty when none
            // qualify, and the empty string is still logged below.
            String strInstalledPacks = "";

            // Enum.GetValues yields every declared ProductVersion value, so a value added to the
            // enum is picked up here unless the switch excludes it.
            foreach (ProductVersion pv in Enum.GetValues(typeof(ProductVersion)))
            {
                switch (pv)
                {
                    // EP0 and EP11 fall through to break, so neither appears in the list even when
                    // installed.
                    case ProductVersion.EP0:
                    case ProductVersion.EP11:
                        break;

                    default:
                        // Invalid is filtered out by value, and each remaining pack is appended
                        // only when GameUtils.IsInstalled reports it, followed by a comma and a
                        // space.
                        if (pv != ProductVersion.Invalid && GameUtils.IsInstalled(pv))
                            strInstalledPacks += pv.ToString() + ", ";
                        break;
                }
            }

            // Trims the trailing separator: for "EP1, EP2, " (length 10), Substring(0, 8) gives
            // "EP1, EP2". The length check skips the trim on an empty string, where Substring with
            // a negative length would throw.
            if (strInstalledPacks.Length > 2)
                strInstalledPacks = strInstalledPacks.Substring(0, strInstalledPacks.Length - 2);

            // Logged under its own group even when the list is empty.
            LogTelemetryEvent(TelemetryGroupId.kMiscInstalledPacks, strInstalledPacks);

            #endregion

            #region Play data

            // Play timers follow, each written as prefix plus the timer's Elapsed() value
            // converted to text, all in the kMiscTimes group.
            LogTelemetryEvent(TelemetryGroupId.kMiscTimes, "T:" + mTimerUpTime.Elapsed());
            LogTelemetryEvent(TelemetryGroupId.kMiscTimes, "H:" + mTimerSpentAtHome.Elapsed());
            LogTelemetryEvent(TelemetryGroupId.kMiscTimes, "B:" + mTimerBuildBuyMode.Elapsed());
            LogTelemetryEvent(TelemetryGroupId.kMiscTimes, "Bd:" + mTimerBuildMode.Elapsed());
            // Not a timer of its own: the buy-only figure is total build/buy time minus build
            // time. If those timers report 600 and 200, the event is By:400.
            LogTelemetryEvent(TelemetryGroupId.kMiscTimes, "By:" + (mTimerBuildBuyMode.Elapsed() - mTimerBuildMode.Elapsed()));
            LogTelemetryEvent(TelemetryGroupId.kMiscTimes, "L:" + mTimerLiveMode.Elapsed());
            LogTelemetryEvent(TelemetryGroupId.kMiscTimes, "C:" + mTimerCasMode.Elapsed());
            LogTelemetryEvent(TelemetryGroupId.kMiscTimes, "E:" + mTimerEditTown.Elapsed());
            // One controlled-time line per sim life stage, from TCB through TCE, followed by TSR
            // for the riding posture timer.
            LogTelemetryEvent(TelemetryGroupId.kMiscTimes, "TCB:" + mTimeControllingBaby.Elapsed());
            LogTelemetryEvent(TelemetryGroupId.kMiscTimes, "TCP:" + mTimeControllingToddler.Elapsed());
            LogTelemetryEvent(TelemetryGroupId.kMiscTimes, "TCC:" + mTimeControllingChild.Elapsed());
            LogTelemetryEvent(TelemetryGroupId.kMiscTimes, "TCT:" + mTimeControllingTeen.Elapsed());
            LogTelemetryEvent(TelemetryGroupId.kMiscTimes, "TCY:" + mTimeControllingYoungAdult.Elapsed());
            LogTelemetryEvent(TelemetryGroupId.kMiscTimes, "TCA:" + mTimeControllingAdult.Elapsed());
            LogTelemetryEvent(TelemetryGroupId.kMiscTimes, "TCE:" + mTimeControllingElder.Elapsed());
            LogTelemetryEvent(TelemetryGroupId.kMiscTimes, "TSR:" + mTimeInRidingPosture.Elapsed());
            // Pet timers are stored per species key. The ContainsKey guard keeps the indexer from
            // throwing KeyNotFoundException for a species that was never tracked; in that case its
            // three lines are simply absent.
            if (mPetTimers.ContainsKey(CASAgeGenderFlags.Cat) != false)
            {
                // Each pet species reports child, adult and elder controlled time, using the
                // species prefix plus C, A or E.
                LogTelemetryEvent(TelemetryGroupId.kMiscTimes, "CatC:" + mPetTimers[CASAgeGenderFlags.Cat].mTimeControllingChild.Elapsed());
                LogTelemetryEvent(TelemetryGroupId.kMiscTimes, "CatA:" + mPetTimers[CASAgeGenderFlags.Cat].mTimeControllingAdult.Elapsed());
                LogTelemetryEvent(TelemetryGroupId.kMiscTimes, "CatE:" + mPetTimers[CASAgeGenderFlags.Cat].mTimeControllingElder.Elapsed());
            }
            if (mPetTimers.ContainsKey(CASAgeGenderFlags.Dog) != false)
            {
                LogTelemetryEvent(TelemetryGroupId.kMiscTimes, "DogC:" + mPetTimers[CASAgeGenderFlags.Dog].mTimeControllingChild.Elapsed());
                LogTelemetryEvent(TelemetryGroupId.kMiscTimes, "DogA:" + mPetTimers[CASAgeGenderFlags.Dog].mTimeControllingAdult.Elapsed());
                LogTelemetryEvent(TelemetryGroupId.kMiscTimes, "DogE:" + mPetTimers[CASAgeGenderFlags.Dog].mTimeControllingElder.Elapsed());
            }
            if (mPetTimers.ContainsKey(CASAgeGenderFlags.LittleDog) != false)
            {
                LogTelemetryEvent(TelemetryGroupId.kMiscTimes, "LDogC:" + mPetTimers[CASAgeGenderFlags.LittleDog].mTimeControllingChild.Elapsed());
                LogTelemetryEvent(TelemetryGroupId.kMiscTimes, "LDogA:" + mPetTimers[CASAgeGenderFlags.LittleDog].mTimeControllingAdult.Elapsed());
                LogTelemetryEvent(TelemetryGroupId.kMiscTimes, "LDogE:" + mPetTimers[CASAgeGenderFlags.LittleDog].mTimeControllingElder.Elapsed());
            }
            // Horses follow the same three-stage pattern. Only the four species keys checked here
            // are read from mPetTimers.
            if (mPetTimers.ContainsKey(CASAgeGenderFlags.Horse) != false)
            {
                LogTelemetryEvent(TelemetryGroupId.kMiscTimes, "HorseC:" + mPetTimers[CASAgeGenderFlags.Horse].mTimeControllingChild.Elapsed());
                LogTelemetryEvent(TelemetryGroupId.kMiscTimes, "HorseA:" + mPetTimers[CASAgeGenderFlags.Horse].mTimeControllingAdult.Elapsed());
                LogTelemetryEvent(TelemetryGroupId.kMiscTimes, "HorseE:" + mPetTimers[CASAgeGenderFlags.Horse].mTimeControllingElder.Elapsed());
            }

            #endregion

            #region Player actions counts

            // I: is the interaction cancellation count and D: the design mode count; both are
            // logged even when zero.
            LogTelemetryEvent(TelemetryGroupId.kActions, "I:" + mInteractionCancelationCount);
            LogTelemetryEvent(TelemetryGroupId.kActions, "D:" + mDesignModeCount);

            #endregion

            #region Home data

            // The residency group starts here. Birth and selectable-sim death counts are written
            // unconditionally.
            LogTelemetryEvent(TelemetryGroupId.kResidency, "B:" + mBirthCount);
            LogTelemetryEvent(TelemetryGroupId.kResidency, "D:" + mSelectableSimDeathCount);
            // Three purchase figures: the total, the count on furnished lots, and the remainder as
            // their difference. With 10 purchases, 4 of them on furnished lots, the event is
            // P:10:4:6.
            LogTelemetryEvent(TelemetryGroupId.kResidency, "P:" + mObjectPurchaseCount + ":" + mObjectPurchaseOnFurnishedLotCount + ":" + (mObjectPurchaseCount - mObjectPurchaseOnFurnishedLotCount));

            // One O: line per object key with its purchase count, in the dictionary's enumeration
            // order.
            foreach (KeyValuePair<string, int> kvp in mObjectPurchaseCounts)
                LogTelemetryEvent(TelemetryGroupId.kResidency, "O:" + kvp.Key + ":" + kvp.Value);

            // Each recorded household size becomes its own C: line, so a list of 3, 2, 4 yields
            // three events. The same list is logged again later under kSims with prefix S:.
            foreach (int i in mNumberOfSimsInHouseHold)
                LogTelemetryEvent(TelemetryGroupId.kResidency, "C:" + i);

            // Pet counts mirror the sim counts with prefix PC:, and are likewise repeated later
            // under kSims.
            foreach (int i in mNumberOfPetsInHouseHold)
                LogTelemetryEvent(TelemetryGroupId.kResidency, "PC:" + i);

            #endregion

            #region Player

            // All per-household data hangs on the currently selected sim. With no selection, the
            // whole player block and the final celebrity levels are skipped, while the global
            // tallies after it still run.
            Sim mainActor = PlumbBob.SelectedActor;
            if (mainActor != null)
            {
                Household playerHousehold = mainActor.Household;
                // The household's sim descriptions drive the per-sim loop below, and L: reports
                // how many there are.
                List<SimDescription> listSimDescriptions = playerHousehold.SimDescriptions;

                // X8 formats the telemetry id as eight uppercase hex digits with zero padding; for
                // example, 255 becomes 000000FF.
                LogTelemetryEvent(TelemetryGroupId.kResidency, "H:" + playerHousehold.mHouseholdTelemetryId.ToString("X8"));
                // W: carries the household's net worth as returned by NetWorth().
                LogTelemetryEvent(TelemetryGroupId.kResidency, "W:" + playerHousehold.NetWorth());
                LogTelemetryEvent(TelemetryGroupId.kResidency, "L:" + listSimDescriptions.Count);

                // The global relationship map is keyed first by sim description, then by the other
                // sim; it is looked up once per household member below.
                Dictionary<SimDescription, Dictionary<SimDescription, Relationship>> dictAllRel = Relationship.sAllRelationships;

                // For each member, writes a fixed sequence of events keyed by the hex sim id: bio,
                // skills, career, relationships, reputation, betrayals and, when present, midlife
                // crisis wishes.
                foreach (SimDescription descHousehold in listSimDescriptions)
                {
                    #region Get common data

                    ulong simId = descHousehold.SimDescriptionId;
                    // X16 pads the 64-bit id to sixteen uppercase hex digits; for example, 26
                    // becomes 000000000000001A. Every per-sim event therefore carries an id of
                    // fixed width.
                    string simIdAsHex = simId.ToString("X16");

                    #endregion

                    #region Bio

                    // A  = age
                    // G  = gender
                    // SP = species
                    // T  = trait
                    LogTelemetryEvent(TelemetryGroupId.kResidency, "A:" + simIdAsHex + ":" + descHousehold.Age);
                    LogTelemetryEvent(TelemetryGroupId.kResidency, "G:" + simIdAsHex + ":" + descHousehold.Gender);
                    LogTelemetryEvent(TelemetryGroupId.kResidency, "SP:" + simIdAsHex + ":" + descHousehold.Species);
                    // One T: line per trait the sim has, carrying the trait's Guid; a sim with no
                    // traits gets no T: lines.
                    foreach (Trait trait in descHousehold.TraitManager.List)
                        LogTelemetryEvent(TelemetryGroupId.kResidency, "T:" + simIdAsHex + ":" + trait.Guid);

                    // Occult data is optional: a null manager, or one that reports no occult type,
                    // produces no Oc: lines.
                    OccultManager simOccultComponent = descHousehold.OccultManager;
                    if (simOccultComponent != null && simOccultComponent.HasAnyOccultType() != false)
                    {
                        // Every OccultTypes value is tested in turn, so a single sim can yield
                        // several Oc: lines, each carrying the type's name.
                        foreach (OccultTypes occultType in Enum.GetValues(typeof(OccultTypes)))
                        {
                            if (simOccultComponent.HasOccultType(occultType) != false
                                && simOccultComponent.HasOccultType(OccultTypes.Werecreature) != true)
                                LogTelemetryEvent(TelemetryGroupId.kResidency, "Oc:" + simIdAsHex + ":" + occultType.ToString());
                        }
                    }

                    #endregion

                    #region Skills

                    // [sim id, skill guid, initial level, initial points, final level, final points]
                    // K = skills
                    bool bSkillUsed = false;
                    // Skill snapshot taken earlier for this sim, if any. TryGetValue leaves it
                    // null when the sim has no entry, and the null check inside the loop handles
                    // that case.
                    PairedListDictionary<SkillNames, LevelPointPair> dictSkills = null;
                    mInitialSkillState.TryGetValue(simId, out dictSkills);

                    // Each skill the sim currently has produces one K: line with six fields: sim
                    // id, skill, initial level, initial points, current level and current points.
                    foreach (Skill skill in descHousehold.SkillManager.List)
                    {
                        // Marks that at least one skill line was written, so the zero-filled
                        // placeholder below is not emitted.
                        bSkillUsed = true;
                        SkillNames skillGuid = skill.Guid;
                        // -1 is the sentinel for no recorded starting value. It is used when no
                        // snapshot exists for the sim, or when the snapshot lacks this particular
                        // skill.
                        int initialLevel = -1;
                        float initialPoints = -1;
                        LevelPointPair pair;
                        if (dictSkills != null && dictSkills.TryGetValue(skillGuid, out pair))
                        {
                            initialLevel = pair.mLevel;
                            initialPoints = pair.mPoints;
                        }

                        // For example, a skill with no snapshot entry, at level 3 with 120.5
                        // points, logs K:<id>:<skill>:-1:-1:3:120.5.
                        LogTelemetryEvent(TelemetryGroupId.kResidency, "K:" + simIdAsHex + ":" + skillGuid + ":" + initialLevel + ":" + initialPoints + ":" + skill.SkillLevel + ":" + skill.SkillPoints);
                    }

                    // A sim with no skills still gets a K: line with zeros in all five value
                    // fields, so each household member has at least one K: record.
                    if (!bSkillUsed)
                        LogTelemetryEvent(TelemetryGroupId.kResidency, "K:" + simIdAsHex + ":0:0:0:0:0");

                    #endregion

                    #region Career

                    // [sim id, career guid, initial level, initial points, final level, final points]
                    // J = career
                    PairedListDictionary<OccupationNames, LevelPointPair> dictCareers = null;
                    // The career snapshot lookup mirrors the skill one: a missing entry leaves
                    // dictCareers null.
                    mInitialCareerState.TryGetValue(simId, out dictCareers);
                    // Only the sim's current occupation is reported, as a single J: line. Its
                    // initial values come from the snapshot only when the snapshot holds the same
                    // occupation guid.
                    Occupation careerSim = descHousehold.CareerManager.Occupation;
                    if (careerSim != null)
                    {
                        OccupationNames careerGuid = careerSim.Guid;
                        int initialLevel = -1;
                        // The -1 sentinels remain when there is no snapshot, or when the snapshot
                        // lacks the current occupation's guid.
                        float initialPoints = -1;
                        LevelPointPair pair;
                        if (dictCareers != null && dictCareers.TryGetValue(careerGuid, out pair))
                        {
                            initialLevel = pair.mLevel;
                            initialPoints = pair.mPoints;
                        }

                        // The final fields are CareerLevel and Performance, in the same six-field
                        // layout as K:. A sim without an occupation gets a zero-filled J: line
                        // instead, keeping one J: per sim.
                        LogTelemetryEvent(TelemetryGroupId.kResidency, "J:" + simIdAsHex + ":" + careerGuid + ":" + initialLevel + ":" + initialPoints + ":" + careerSim.CareerLevel + ":" + careerSim.Performance);
                    }
                    else
                        LogTelemetryEvent(TelemetryGroupId.kResidency, "J:" + simIdAsHex + ":0:0:0:0:0");

                    #endregion

                    #region Relationships

                    // R = rel count
                    // I = int tags
                    Dictionary<SimDescription, Relationship> rels = null;
                    // A sim missing from the global map counts as having zero relationships, so R:
                    // is emitted for every member.
                    dictAllRel.TryGetValue(descHousehold, out rels);
                    int numRel = (rels == null) ? 0 : rels.Count;

                    LogTelemetryEvent(TelemetryGroupId.kResidency, "R:" + simIdAsHex + ":" + numRel);

                    if (rels != null)
                    {
                        // Counts, per interaction bit, how many of this sim's relationships have
                        // that bit set. Bits that are never set get no entry and produce no I:
                        // line.
                        PairedListDictionary<LongTermRelationship.InteractionBits, int> dictIB = new PairedListDictionary<LongTermRelationship.InteractionBits, int>();

                        foreach (Relationship relationship in rels.Values)
                        {
                            // Every enum value is tested against every relationship, so the work
                            // grows with the number of relationships times the number of bit
                            // values.
                            foreach (LongTermRelationship.InteractionBits ib in Enum.GetValues(typeof(LongTermRelationship.InteractionBits)))
                            {
                                if (relationship.HasInteractionBitSet(ib))
                                {
                                    // The first hit creates the entry with 1, and later hits add
                                    // 1. With three relationships where two have a given bit set,
                                    // the result is I:<id>:<bit>:2.
                                    if (dictIB.ContainsKey(ib) == false)
                                        dictIB[ib] = 1;
                                    else
                                        dictIB[ib] += 1;
                                }
                            }
                        }

                        foreach (KeyValuePair<LongTermRelationship.InteractionBits, int> kvp in dictIB)
                            LogTelemetryEvent(TelemetryGroupId.kResidency, "I:" + simIdAsHex + ":" + kvp.Key + ":" + kvp.Value);
                    }

                    #endregion

                    #region Reputation

                    // Rep = reputation
                    LogTelemetryEvent(TelemetryGroupId.kResidency, "Rep:" + simIdAsHex + ":" + descHousehold.Reputation);

                    #endregion

                    #region Betrayals

                    // Reputation above and the romantic betrayal count here are logged for every
                    // member, without a zero check.
                    LogTelemetryEvent(TelemetryGroupId.kResidency, "Betr:" + simIdAsHex + ":" + descHousehold.NumberOfRomanticBetrayals);

                    #endregion

                    #region Midlife Crisis

                    // Midlife crisis wishes are reported only for sims whose manager exists.
                    if (descHousehold.MidlifeCrisisManager != null)
                        LogTelemetryEvent(TelemetryGroupId.kResidency, "MLCWish:" + simIdAsHex + ":" + descHousehold.MidlifeCrisisManager.WishesFulfilled);

                    #endregion
                }
            }

            #region Lot Data
            // [lot id, number of times chosen]
            if (mChosenLotCounts != null)
            {
                // Keys are lot ids, written in decimal here rather than hex; each entry gives how
                // many times that lot was chosen.
                foreach (KeyValuePair<ulong, int> kvp in mChosenLotCounts)
                    LogTelemetryEvent(TelemetryGroupId.kResidency, "Lot:" + kvp.Key + ":" + kvp.Value);
            }

            #endregion

            #region Adoptions

            // From here, several counters are logged only when non-zero, so an absent prefix for
            // them means a zero count.
            if (mAdoptionCount != 0)
                LogTelemetryEvent(TelemetryGroupId.kResidency, "Ad:" + mAdoptionCount);

            #endregion

            #region Children Born

            if (mChildrenBorn != 0)
                LogTelemetryEvent(TelemetryGroupId.kResidency, "Cb:" + mChildrenBorn);

            #endregion

            #region MagicGnome

            if (mMagicGnomesCollected != 0)
                LogTelemetryEvent(TelemetryGroupId.kResidency, "MG:" + mMagicGnomesCollected);

            #endregion

            #region Kids Taken By Social Worker

            if (mChildrenTakenBySocialWorker != 0)
                LogTelemetryEvent(TelemetryGroupId.kResidency, "CTBSW:" + mChildrenTakenBySocialWorker);

            #endregion

            #region Pets Taken By Social Worker
            if (mPetTakenBySocialWorker != 0)
                LogTelemetryEvent(TelemetryGroupId.kResidency, "PTBSW:" + mPetTakenBySocialWorker);
            #endregion

            #region After School Activities

            // ASA = after school activity
            if (mAfterSchoolActivityCounts != null)
            {
                // Afterschool activity counts are logged by activity type name; a null collection
                // writes nothing.
                foreach (KeyValuePair<AfterschoolActivityType, int> asa in mAfterSchoolActivityCounts)
                    LogTelemetryEvent(TelemetryGroupId.kResidency, "ASA:" + asa.Key.ToString() + ":" + asa.Value);
            }

            #endregion

            #region Trait Reinforcement

            // TR = trait reinforcement
            if (mTraitReinforced != null)
            {
                // Three trait tallies follow with the same key:value layout: reinforced (TR),
                // gained (GRT) and lost (LRT), each guarded against a null dictionary.
                foreach (KeyValuePair<TraitNames, int> trait in mTraitReinforced)
                    LogTelemetryEvent(TelemetryGroupId.kResidency, "TR:" + trait.Key.ToString() + ":" + trait.Value);
            }

            // GRT = gained reinforcement trait
            if (mGainReinforcementTrait != null)
            {
                foreach (KeyValuePair<TraitNames, int> trait in mGainReinforcementTrait)
                    LogTelemetryEvent(TelemetryGroupId.kResidency, "GRT:" + trait.Key.ToString() + ":" + trait.Value);
            }

            // LRT = lost reinforcement trait
            if (mLoseReinforcementTrait != null)
            {
                foreach (KeyValuePair<TraitNames, int> trait in mLoseReinforcementTrait)
                    LogTelemetryEvent(TelemetryGroupId.kResidency, "LRT:" + trait.Key.ToString() + ":" + trait.Value);
            }

            #endregion

            #region Prank
            // The counters from here use > 0 rather than != 0; for non-negative counts the effect
            // is the same.
            if (mPranksPulled > 0)
                LogTelemetryEvent(TelemetryGroupId.kResidency, "Pranks:" + mPranksPulled);
            #endregion

            #region SimTravel House Moved
            if (mHouseholdMoved > 0)
                LogTelemetryEvent(TelemetryGroupId.kResidency, "MovedHouses:" + mHouseholdMoved);
            #endregion

            #region Pet Adoption
            if(mNumPetsAdopted > 0)
                LogTelemetryEvent(TelemetryGroupId.kResidency, "PetAdop:" + mNumPetsAdopted);
            #endregion

            #region Pet Offspring
            if (mPetHadOffspring > 0)
                LogTelemetryEvent(TelemetryGroupId.kResidency, "PetOff:" + mPetHadOffspring);
            #endregion

            #region Passport Login Dialog
            // The login dialog and featured-item counters use the kHousehold group, although they
            // sit inside the residency section.
            if (mLoginDialogCancelClicked > 0)
                LogTelemetryEvent(TelemetryGroupId.kHousehold, "LoginDialogCancelClicked:" + mLoginDialogCancelClicked);
            if (mLoginDialogOKClicked > 0)
                LogTelemetryEvent(TelemetryGroupId.kHousehold, "LoginDialogOKClicked:" + mLoginDialogOKClicked);
            #endregion

            #region IGS FeaturedItem

            if (mBuyFeaturedItemClicked > 0)
                LogTelemetryEvent(TelemetryGroupId.kHousehold, "BuyFeaturedItemClicked:" + mBuyFeaturedItemClicked);
            if (mBuyFeaturedItemDialogCanceled > 0)
                LogTelemetryEvent(TelemetryGroupId.kHousehold, "BuyFeaturedItemDialogCanceled:" + mBuyFeaturedItemDialogCanceled);
            if (mBuyFeaturedItemSuccess > 0)
                LogTelemetryEvent(TelemetryGroupId.kHousehold, "BuyFeaturedItemSuccess:" + mBuyFeaturedItemSuccess);
            if (mBuyFeaturedItemNotEnoughSimPoints > 0)
                LogTelemetryEvent(TelemetryGroupId.kHousehold, "BuyFeaturedItemNotEnoughSimPoints:" + mBuyFeaturedItemNotEnoughSimPoints);
            if (mBuyFeaturedItemAlreadyOwned > 0)
                LogTelemetryEvent(TelemetryGroupId.kHousehold, "BuyFeaturedItemAlreadyOwned:" + mBuyFeaturedItemAlreadyOwned);
            if (mBuyFeaturedItemUnknownFailure > 0)
                LogTelemetryEvent(TelemetryGroupId.kHousehold, "BuyFeaturedItemUnknownFailure:" + mBuyFeaturedItemUnknownFailure);
            if (mBuySimPointsOkClicked > 0)
                LogTelemetryEvent(TelemetryGroupId.kHousehold, "BuySimPointsOkClicked:" + mBuySimPointsOkClicked);
            if (mBuySimPointsCancelClicked > 0)
                LogTelemetryEvent(TelemetryGroupId.kHousehold, "BuySimPointsCancelClicked:" + mBuySimPointsCancelClicked);
            // Per-item click and view tallies require a non-null dictionary; the Count check only
            // skips an empty loop.
            if (mFeaturedItemsClicked != null && mFeaturedItemsClicked.Count > 0)
            {
                foreach (KeyValuePair<string, int> kvp in mFeaturedItemsClicked)
                    LogTelemetryEvent(TelemetryGroupId.kHousehold, "FeaturedItemsClicked:" + kvp.Key + ":" + kvp.Value);
            }
            if (mFeaturedItemsViewed != null && mFeaturedItemsViewed.Count > 0)
            {
                foreach (KeyValuePair<string, int> kvp in mFeaturedItemsViewed)
                    LogTelemetryEvent(TelemetryGroupId.kHousehold, "FeaturedItemsViewed:" + kvp.Key + ":" + kvp.Value);
            }

            #endregion

            #endregion

            #region Career Data

            // [occ guid, #]
            // C = career freq
            foreach (KeyValuePair<OccupationNames, int> kvp in mCareerSelections)
                LogTelemetryEvent(TelemetryGroupId.kCareers, "C:" + kvp.Key + ":" + kvp.Value);

            // [occ guid, level]
            // L = career level

            foreach (KeyValuePair<OccupationNames, Dictionary<ulong, int>> occEntry in mCareerLevels)
            {
                // Only the stored value is logged, and the inner ulong key is dropped. Several
                // entries under one occupation therefore produce several L:<occupation>:<value>
                // lines with no distinguishing id.
                foreach (KeyValuePair<ulong, int> kvp in occEntry.Value)
                    LogTelemetryEvent(TelemetryGroupId.kCareers, "L:" + occEntry.Key + ":" + kvp.Value);
            }

            #region Job data

            if (mNumJobsCompleted != null)
            {
                // Job keys pair an occupation with a job id, written as
                // JC:<occupation>:<job>:<count>; missed jobs use the same layout with JM:.
                foreach (KeyValuePair<Pair<OccupationNames, JobId>, int> kvp in mNumJobsCompleted)
                    LogTelemetryEvent(TelemetryGroupId.kCareers, "JC:" + kvp.Key.First + ":" + kvp.Key.Second + ":" + kvp.Value);
            }
            if (mNumJobsMissed != null)
            {
                foreach (KeyValuePair<Pair<OccupationNames, JobId>, int> kvp in mNumJobsMissed)
                    LogTelemetryEvent(TelemetryGroupId.kCareers, "JM:" + kvp.Key.First + ":" + kvp.Key.Second + ":" + kvp.Value);
            }
            #endregion

            #region Day Countdown

            // Missed-day, quit and fired counts per occupation share the prefix:occupation:count
            // form, and each is skipped when its dictionary is null.
            if (mCareerMissedDayCounts != null)
            {
                foreach (KeyValuePair<OccupationNames, int> kvp in mCareerMissedDayCounts)
                    LogTelemetryEvent(TelemetryGroupId.kCareers, "CMD:" + kvp.Key + ":" + kvp.Value);
            }

            #endregion

            #region Career Quits

            if (mCareerQuitCounts != null)
            {
                foreach (KeyValuePair<OccupationNames, int> kvp in mCareerQuitCounts)
                    LogTelemetryEvent(TelemetryGroupId.kCareers, "CQC:" + kvp.Key + ":" + kvp.Value);
            }

            #endregion

            #region Career Firings

            if (mCareerFiredCounts != null)
            {
                foreach (KeyValuePair<OccupationNames, int> kvp in mCareerFiredCounts)
                    LogTelemetryEvent(TelemetryGroupId.kCareers, "CFC:" + kvp.Key + ":" + kvp.Value);
            }

            #endregion

            #region Check Late For Work

            if (mOccupationWorkDayEndedCounts != null)
            {
                // The key pairs an occupation with an integer, and both are written before the
                // count, as CLD:<occupation>:<n>:<count>.
                foreach (KeyValuePair<Pair<OccupationNames, int>, int> kvp in mOccupationWorkDayEndedCounts)
                    LogTelemetryEvent(TelemetryGroupId.kCareers, "CLD:" + kvp.Key.First + ":" + kvp.Key.Second + ":" + kvp.Value);
            }

            #endregion

            #region Boarding School
            if (mBoardingSchoolCounts != null)
            {
                // Boarding school counts are logged by type name under the careers group.
                foreach (KeyValuePair<BoardingSchool.BoardingSchoolTypes, int> kvp in mBoardingSchoolCounts)
                    LogTelemetryEvent(TelemetryGroupId.kCareers, "BRD:" + kvp.Key.ToString() + ":" + kvp.Value);

            }
            #endregion

            #endregion

            #region Skill Data

            // [skill guid, level]
            // L = skills

            foreach (KeyValuePair<SkillNames, Dictionary<ulong, int>> skillEntry in mSkillLevels)
            {
                // Same flattening as the career levels: one L: line per stored value under each
                // skill, without the inner ulong key.
                foreach (KeyValuePair<ulong, int> kvp in skillEntry.Value)
                    LogTelemetryEvent(TelemetryGroupId.kSkills, "L:" + skillEntry.Key + ":" + kvp.Value);
            }

            #endregion

            #region Misc Objects

            #region Buffs

            // B = buff
            foreach (KeyValuePair<BuffNames, int> kvp in mBuffs)
                LogTelemetryEvent(TelemetryGroupId.kInteractions, "B:" + kvp.Key + ":" + kvp.Value);

            #endregion

            #region Services

            // S = service
            foreach (KeyValuePair<ServiceType, int> kvp in mServiceHireCounts)
                LogTelemetryEvent(TelemetryGroupId.kInteractions, "S:" + kvp.Key + ":" + kvp.Value);

            #endregion

            #region RabbitHoles

            // R = rabbit hole visits
            foreach (KeyValuePair<RabbitHoleType, int> kvp in mRabbitHoleVisits)
                LogTelemetryEvent(TelemetryGroupId.kInteractions, "R:" + kvp.Key + ":" + kvp.Value);

            #endregion

            #region Fame

            // [sim id, celeb level]
            // CI/CF = initial/final celebrity level
            foreach (KeyValuePair<UInt64, uint> fame in mInitialCelebrityLevels)
                LogTelemetryEvent(TelemetryGroupId.kInteractions, "CI:" + fame.Key + ":" + fame.Value);

            // Final celebrity levels need a household, so they are gathered and logged only when a
            // sim is selected; the initial levels above are logged regardless.
            if (mainActor != null)
            {
                // Called with the selected sim's household immediately before
                // mFinalCelebrityLevels is enumerated.
                GetFinalCelebrityLevels(mainActor.Household);
                foreach (KeyValuePair<UInt64, uint> fame in mFinalCelebrityLevels)
                    LogTelemetryEvent(TelemetryGroupId.kInteractions, "CF:" + fame.Key + ":" + fame.Value);
            }

            #endregion

            #region GoHome Shortcut

            // GHS = go home shortcut
            LogTelemetryEvent(TelemetryGroupId.kInteractions, "GHS:" + mGoHomeShortcutUsed);

            #endregion

            #region Autonomy Interaction Stats

            // AI = autonomous interactions
            LogTelemetryEvent(TelemetryGroupId.kInteractions, "AI:" + mNumberOfAutonomousInteractionsCancelled + "/" + mTotalNumberofAutonomousInteractions);

            #endregion

            #region Last Interaction tracking for CAP

            // LI = last interaction
            LogTelemetryEvent(TelemetryGroupId.kInteractions, "LI:" + mLastInteractionInstance + ":" + mLastInteractionInstanceName);

            #endregion

            #region Lessons

            // Lesson - log of name, number seen, total lessons
            foreach (KeyValuePair<string, Pair<int, int>> kvp in mLessonInformation)
                LogTelemetryEvent(TelemetryGroupId.kInteractions, "Lesson:" + kvp.Key + ":" + (kvp.Value.First + 1) + "/" + kvp.Value.Second);

            #endregion

            #region Dreams

            // Drm = completed dreams
            foreach (Pair<DreamNames, Pair<string, DateAndTime>> dream in mDreamsCompleted)
                LogTelemetryEvent(TelemetryGroupId.kInteractions, "Drm:" + dream.First.ToString() + ":" + dream.Second.First + ":" + dream.Second.Second);

            #endregion

            #region Death

            // Death:[type]:[#]
            foreach (KeyValuePair<SimDescription.DeathType, int> kvp in mDeathTypeCounts)
                LogTelemetryEvent(TelemetryGroupId.kInteractions, "Death:" + kvp.Key + ":" + kvp.Value);

            #endregion

            #region Unique Venues

            // Ven:[type]:[#]
            foreach (KeyValuePair<MetaAutonomyVenueType, int> kvp in mVenueVisitCounts)
                LogTelemetryEvent(TelemetryGroupId.kInteractions, "Ven:" + kvp.Key + ":" + kvp.Value);
            #endregion

            #region MapView
            // Map view entries are logged even when zero.
            LogTelemetryEvent(TelemetryGroupId.kInteractions, "MV:" + mMapViewEnteredCount);
            #endregion

            #region Service NPC Relations
            //Fired
            if(mServiceNPCFiredCounts != null)
            {
                // Service NPC relations are keyed by string and split into fired (SF), kissed (SK)
                // and married (SM) tallies, each null-guarded.
                foreach (KeyValuePair<string, int> kvp in mServiceNPCFiredCounts)
                    LogTelemetryEvent(TelemetryGroupId.kInteractions, "SF:" + kvp.Key + ":" + kvp.Value);
            }

            //Kissed
            if (mServiceNPCKissedCounts != null)
            {
                foreach (KeyValuePair<string, int> kvp in mServiceNPCKissedCounts)
                    LogTelemetryEvent(TelemetryGroupId.kInteractions, "SK:" + kvp.Key + ":" + kvp.Value);
            }

            //Married
            if (mServiceNPCMarriedCounts != null)
            {
                foreach (KeyValuePair<string, int> kvp in mServiceNPCMarriedCounts)
                    LogTelemetryEvent(TelemetryGroupId.kInteractions, "SM:" + kvp.Key + ":" + kvp.Value);
            }
            #endregion

            #region Supernatural

            if (mRewardsPurchased != null)
            {
                // One RP: line per reward trait enumerated from the collection.
                foreach (TraitNames reward in mRewardsPurchased)
                    LogTelemetryEvent(TelemetryGroupId.kInteractions, "RP:" + reward);
            }

            #endregion

            #region Tombs

            if (mTombEntryCounts != null)
            {
                // Tomb keys are string pairs. Entries use TE: and completions use TC:, both in
                // first:second:count form.
                foreach (KeyValuePair<Pair<string, string>, int> kvp in mTombEntryCounts)
                    LogTelemetryEvent(TelemetryGroupId.kInteractions, "TE:" + kvp.Key.First + ":" + kvp.Key.Second + ":" + kvp.Value);
            }
            if (mTombCompletionCounts != null)
            {
                foreach (KeyValuePair<Pair<string, string>, int> kvp in mTombCompletionCounts)
                    LogTelemetryEvent(TelemetryGroupId.kInteractions, "TC:" + kvp.Key.First + ":" + kvp.Key.Second + ":" + kvp.Value);
            }

            #endregion

            #region Vacations

            if (mVacationInfo != null)
            {
                foreach (VacationTelemetryInfo info in mVacationInfo)
                {
                    // Each vacation record yields one V: line with the LeavingHomeWorld value, the
                    // world id, household size, sims able to travel, sims that travelled, and the
                    // travel date and time.
                    LogTelemetryEvent(TelemetryGroupId.kInteractions, "V:" + info.LeavingHomeWorld + ":" + info.WorldId
                        + ":" + info.NumberOfSimsInHoushold + ":" + info.NumberOfSimsAbleToTravel + ":" + info.NumberOfSimsThatDidTravel
                        + ":" + info.TravelDateAndTime);
                    // A null visa map is reported explicitly as VV:null. This distinguishes it
                    // from an empty map, which writes no VV: line at all.
                    if (info.VisaLevels == null)
                    {
                        LogTelemetryEvent(TelemetryGroupId.kInteractions, "VV:null");
                    }
                    else
                    {
                        foreach (KeyValuePair<ulong, int> entry in info.VisaLevels)
                            LogTelemetryEvent(TelemetryGroupId.kInteractions, "VV:" + entry.Key + ":" + entry.Value);
                    }
                }
            }

            #endregion

            #region Parties
            if (mPartyInfo != null)
            {
                // Each party record gives its type name and its Guests value.
                foreach(PartyTelemetryInfo info in mPartyInfo)
                    LogTelemetryEvent(TelemetryGroupId.kInteractions, "Pa:" + info.Type.ToString() + ":" + info.Guests);
            }

            #endregion

            #region Collected Objects

            // Bug and rock collections are keyed by ulong id with counts; the relic total is a
            // single number written even when zero.
            foreach (KeyValuePair<ulong, int> kvp in mCaughtBugCounts)
                LogTelemetryEvent(TelemetryGroupId.kInteractions, "CLCT:Bug:" + kvp.Key + ":" + kvp.Value);

            foreach (KeyValuePair<ulong, int> kvp in mCollectedRockCounts)
                LogTelemetryEvent(TelemetryGroupId.kInteractions, "CLCT:Rock:" + kvp.Key + ":" + kvp.Value);

            LogTelemetryEvent(TelemetryGroupId.kInteractions, "CLCT:Relic:" + mCollectedRelicCount);

            #endregion

            #region Minor Pet Species Caught
            // Minor pet catches are null-guarded and logged by species name.
            if (mMinorPetSpeciesCaught != null)
                foreach (KeyValuePair<MinorPetSpecies, int> pair in mMinorPetSpeciesCaught)
                    LogTelemetryEvent(TelemetryGroupId.kInteractions, "MinPet:" + pair.Key.ToString() + ":" + pair.Value);

            #endregion

            #region Tutorette
            // The lesson response totals LY, LC and LN are unconditional; per-tutorial responses
            // follow as L:ID:<id>:<value>.
            LogTelemetryEvent(TelemetryGroupId.kInteractions, "LY:" + mLessonYesCount);
            LogTelemetryEvent(TelemetryGroupId.kInteractions, "LC:" + mLessonClosedCount);
            LogTelemetryEvent(TelemetryGroupId.kInteractions, "LN:" + mLessonNeverCount);

            foreach (KeyValuePair<int, int> kvp in mTutorialResponseByID)
                LogTelemetryEvent(TelemetryGroupId.kInteractions, "L:ID:" + kvp.Key + ":" + kvp.Value);
            #endregion

            #region Adopt Pet dialog
            if (mPetPutUpForAdoption > 0)
                LogTelemetryEvent(TelemetryGroupId.kInteractions, "PetPutAdop:" + mPetPutUpForAdoption);
            #endregion

            #endregion

            #region CAS

            #region Age

            // Age option changes are stored under a combined flags key, with a list of float
            // values for each key.
            if (mAgeOptionChanges != null)
            {
                foreach (KeyValuePair<CASAgeGenderFlags, List<float>> ageOption in mAgeOptionChanges)
                {
                    // The key mixes species and age bits. Masking with SpeciesMask and AgeMask
                    // separates them, so each part prints as its own field.
                    CASAgeGenderFlags ageOptionSpecies = ageOption.Key & CASAgeGenderFlags.SpeciesMask;
                    CASAgeGenderFlags ageOptionAge = ageOption.Key & CASAgeGenderFlags.AgeMask;

                    // One AgeOpt: line per recorded float, so a key with an empty list writes
                    // nothing.
                    foreach (float age in ageOption.Value)
                        LogTelemetryEvent(TelemetryGroupId.kInteractions, "AgeOpt:" + ageOptionSpecies.ToString() + ":" + ageOptionAge.ToString() + ":" + age);
                }
            }

            #endregion

            #region Sim

            // Cas = cas mode count
            LogTelemetryEvent(TelemetryGroupId.kSims, "Cas:" + mCasModeCount);

            // A = Age
            foreach (KeyValuePair<CASAgeGenderFlags, int> age in mAges)
                LogTelemetryEvent(TelemetryGroupId.kSims, "A:" + age.Key + ":" + age.Value);

            // G = gender
            foreach (KeyValuePair<CASAgeGenderFlags, int> gender in mGenders)
                LogTelemetryEvent(TelemetryGroupId.kSims, "G:" + gender.Key + ":" + gender.Value);

            // SP = species
            foreach (KeyValuePair<CASAgeGenderFlags, int> species in mSpecies)
                LogTelemetryEvent(TelemetryGroupId.kSims, "SP:" + species.Key + ":" + species.Value);

            // T = traits
            foreach (KeyValuePair<TraitNames, int> trait in mTraits)
                LogTelemetryEvent(TelemetryGroupId.kSims, "T:" + trait.Key + ":" + trait.Value);

            // P = parts
            foreach (KeyValuePair<ResourceKey, int> part in mParts)
                LogTelemetryEvent(TelemetryGroupId.kSims, "P:" + part.Key + ":" + part.Value);

            // Re-emits the household size list already logged under kResidency, here in the kSims
            // group with prefix S:.
            foreach (int i in mNumberOfSimsInHouseHold)
                LogTelemetryEvent(TelemetryGroupId.kSims, "S:" + i);

            // Pet counts likewise repeat under kSims, keeping the PC: prefix.
            foreach (int i in mNumberOfPetsInHouseHold)
                LogTelemetryEvent(TelemetryGroupId.kSims, "PC:" + i);

            #endregion

            #endregion

            #region TSX Systems

            #region RWS Settings

            bool bFull;
            // GetCurrentResolution returns the width and height and reports fullscreen through the
            // out flag; F:, X: and Y: follow.
            Resolution rs = DeviceConfig.GetCurrentResolution(out bFull);
            LogTelemetryEvent(TelemetryGroupId.kSyst, "F:" + bFull);
            LogTelemetryEvent(TelemetryGroupId.kSyst, "X:" + rs.mWidth);
            LogTelemetryEvent(TelemetryGroupId.kSyst, "Y:" + rs.mHeight);

            #endregion

            #region Options

            // Each option is read by its setting name into a uint and logged as the raw number.
            uint automonyLevel = 0;
            OptionsModel.GetOptionSetting("AutonomyLevel", out automonyLevel);
            LogTelemetryEvent(TelemetryGroupId.kOptions, "A:" + automonyLevel);

            uint ageInterval = 0;
            OptionsModel.GetOptionSetting("AgingInterval", out ageInterval);
            LogTelemetryEvent(TelemetryGroupId.kOptions, "G:" + ageInterval);
            // AgingOn reflects the aging manager's Enabled flag, separate from the interval option
            // above.
            LogTelemetryEvent(TelemetryGroupId.kOptions, "AgingOn:" + AgingManager.Singleton.Enabled);

            uint storyProgress = 0;
            OptionsModel.GetOptionSetting("EnableStoryProgression", out storyProgress);
            LogTelemetryEvent(TelemetryGroupId.kOptions, "S:" + storyProgress);

            uint opp = 0;
            OptionsModel.GetOptionSetting("SupressOpportunityDialogs", out opp);
            LogTelemetryEvent(TelemetryGroupId.kOptions, "Opp:" + opp);

            // Tutorial tip state is read from Tutorialette rather than from the options model.
            LogTelemetryEvent(TelemetryGroupId.kOptions, "TutorOn:" + Tutorial.Tutorialette.AreTutorialTipsEnabled());

            uint igsOn = 0;
            OptionsModel.GetOptionSetting("EnableInGameStore", out igsOn);
            LogTelemetryEvent(TelemetryGroupId.kOptions, "Igs:" + igsOn);

            OptionsModel.GetMemoryMode();
            LogTelemetryEvent(TelemetryGroupId.kOptions, "Mem:" + OptionsModel.GetMemoryMode());

            #endregion

            #region Play data

            // Camera distance timers are logged in kMiscTimes even though they sit after the
            // options block.
            LogTelemetryEvent(TelemetryGroupId.kMiscTimes, "Cn:" + mTimerCameraNear.Elapsed());
            LogTelemetryEvent(TelemetryGroupId.kMiscTimes, "Cm:" + mTimerCameraMedium.Elapsed());
            LogTelemetryEvent(TelemetryGroupId.kMiscTimes, "Cf:" + mTimerCameraFar.Elapsed());

            #endregion

            #region Camera

            // Each camera counter array needs at least three elements; the three entries are
            // joined with colons, so counts 4, 0 and 9 give Cp:4:0:9.
            LogTelemetryEvent(TelemetryGroupId.kBuildMode, "Cp:" + mCameraPitchCount[0] + ":" + mCameraPitchCount[1] + ":" + mCameraPitchCount[2]);
            LogTelemetryEvent(TelemetryGroupId.kBuildMode, "Cz:" + mCameraZoomCount[0] + ":" + mCameraZoomCount[1] + ":" + mCameraZoomCount[2]);
            LogTelemetryEvent(TelemetryGroupId.kBuildMode, "Cr:" + mCameraRotateCount[0] + ":" + mCameraRotateCount[1] + ":" + mCameraRotateCount[2]);

            #endregion

            #region BuildMode

            // Build mode panel activations come from Session, with one BdP: line per ItemState
            // key.
            foreach (KeyValuePair<ItemState, int> kvp in Session.mBuildModePanelActivated)
                LogTelemetryEvent(TelemetryGroupId.kBuildMode, "BdP:" + kvp.Key + ":" + kvp.Value);

            // Mode entry, undo and redo counts, where the d suffix marks build and the y suffix
            // marks buy, matching the Bd and By prefixes.
            LogTelemetryEvent(TelemetryGroupId.kBuildMode, "Bd:" + mBuildModeCount);
            LogTelemetryEvent(TelemetryGroupId.kBuildMode, "By:" + mBuyModeCount);
            LogTelemetryEvent(TelemetryGroupId.kBuildMode, "Ud:" + mBuildUndoCount);
            LogTelemetryEvent(TelemetryGroupId.kBuildMode, "Uy:" + mBuyUndoCount);
            LogTelemetryEvent(TelemetryGroupId.kBuildMode, "Rd:" + mBuildRedoCount);
            LogTelemetryEvent(TelemetryGroupId.kBuildMode, "Ry:" + mBuyRedoCount);

            // N: logs the motive panel timer under kBuildMode.
            LogTelemetryEvent(TelemetryGroupId.kBuildMode, "N:" + mTimerMotivePanel.Elapsed());

            #endregion

            #region FRED

            // Friend-list actions, each a plain counter emitted even when zero.
            LogTelemetryEvent(TelemetryGroupId.kFRED, "FB:" + mFriendsBlockFriendCount);
            LogTelemetryEvent(TelemetryGroupId.kFRED, "FU:" + mFriendsUnblockFriendCount);
            LogTelemetryEvent(TelemetryGroupId.kFRED, "FI:" + mFriendsInviteFriendCount);
            LogTelemetryEvent(TelemetryGroupId.kFRED, "FA:" + mFriendsAcceptFriendCount);
            LogTelemetryEvent(TelemetryGroupId.kFRED, "FRJ:" + mFriendsRejectFriendCount);
            LogTelemetryEvent(TelemetryGroupId.kFRED, "FRM:" + mFriendsRemoveFriendCount);
            LogTelemetryEvent(TelemetryGroupId.kFRED, "FSF:" + mSearchedForFriendCount);

            // Paired wall counters share one event, with the general count first and the to-self
            // count second; for example, WSP:5:2.
            LogTelemetryEvent(TelemetryGroupId.kFRED, "WSP:" + mWallSendPostCount + ":" + mWallSendPostToSelfCount);
            LogTelemetryEvent(TelemetryGroupId.kFRED, "WCF:" + mWallPlayerConnectToFriendOnTheirWallCount);
            LogTelemetryEvent(TelemetryGroupId.kFRED, "WPS:" + mWallPostToFacebookCount + ":" + mWallPostToTwitterCount);
            LogTelemetryEvent(TelemetryGroupId.kFRED, "WSC:" + mWallSendCommentCount + ":" + mWallSendCommentToSelfCount);
            LogTelemetryEvent(TelemetryGroupId.kFRED, "WPI:" + mWallSendPostImageCount + ":" + mWallSendPostImageToSelfCount);
            LogTelemetryEvent(TelemetryGroupId.kFRED, "WHP:" + mWallHidePostCount);
            LogTelemetryEvent(TelemetryGroupId.kFRED, "WFP:" + mWallFlagPostCount);
            LogTelemetryEvent(TelemetryGroupId.kFRED, "WDP:" + mWallDeletePostCount);
            LogTelemetryEvent(TelemetryGroupId.kFRED, "WFC:" + mWallFlagCommentCount);
            LogTelemetryEvent(TelemetryGroupId.kFRED, "WDC:" + mWallDeleteCommentCount);
            LogTelemetryEvent(TelemetryGroupId.kFRED, "WC:" + mWallLikeCommentCount);
            LogTelemetryEvent(TelemetryGroupId.kFRED, "WP:" + mWallLikePostCount);

            LogTelemetryEvent(TelemetryGroupId.kFRED, "PCP:" + mPassportCancelPassportCount);
            LogTelemetryEvent(TelemetryGroupId.kFRED, "SPL:" + mLikeSystemPostCount);
            LogTelemetryEvent(TelemetryGroupId.kFRED, "PCC:" + mProfileChallengeCompletedCount);
            // Each completed challenge gives a CC: line with the id cast to ChallengeIds, so a
            // defined id prints by name and an undefined one as its number. Times completed, venue
            // and required career follow.
            if (mChallengeCompleteEventArgs != null)
            {
                foreach (ChallengeCompleteEventArgs args in mChallengeCompleteEventArgs)
                {
                    uint ChallengeId = args.mStatus.challengeId;
                    LogTelemetryEvent(TelemetryGroupId.kFRED, "CC:" + (ChallengeIds)ChallengeId
                            + ":" + args.mStatus.timesCompleted + ":" + args.mChallenge.GetVenueForChallenge(ChallengeId)
                            + ":" + args.mChallenge.GetCareerRequiredForChallenge(ChallengeId));
                }
            }

            // SS: is unconditional. Error codes follow as E: lines, each cast to
            // CROSSROADSRETURNVALUE for the same name-or-number printing.
            LogTelemetryEvent(TelemetryGroupId.kFRED, "SS:" + mSimsSentAway);
            if (mSimportErrors != null)
            {
                foreach (uint error in mSimportErrors)
                    LogTelemetryEvent(TelemetryGroupId.kFRED, "E:" + (CROSSROADSRETURNVALUE)error);
            }
            if (mPassportAcceptHostMySimInviteArgs != null)
            {
                // Accepted host invites and rejected passport invites each give one line per
                // entry, with the time and the post type name.
                foreach (SocialFeatures.Passport.PassportPostingEventArgs args in mPassportAcceptHostMySimInviteArgs)
                    LogTelemetryEvent(TelemetryGroupId.kFRED, "PAI:" + (args.mTime) + ":" + (CROSSROADSWALLPOSTTYPE)args.mPostType);
            }
            if (mPassportRejectPassportInviteArgs != null)
            {
                foreach (SocialFeatures.Passport.PassportPostingEventArgs args in mPassportRejectPassportInviteArgs)
                    LogTelemetryEvent(TelemetryGroupId.kFRED, "PRI:" + (args.mTime) + ":" + (CROSSROADSWALLPOSTTYPE)args.mPostType);
            }
            // Six passport slots, 0 through 5, each cast to PASSPORTSLOT. The slot number is part
            // of the prefix, giving SL0: through SL5:.
            for (uint status = 0; status < 6; status++)
                LogTelemetryEvent(TelemetryGroupId.kFRED, "SL" + status + ":" + SocialFeatures.Passport.GetPassportStatus((PASSPORTSLOT)status));

            if (mSessionCompletedAchievementGuids != null)
            {
                // Each completed achievement Guid is turned into its default string form and
                // converted by SocialFeatures before formatting.
                foreach (Guid session in mSessionCompletedAchievementGuids)
                    LogTelemetryEvent(TelemetryGroupId.kFRED, string.Format("AchvC:{0}", SocialFeatures.ConvertCSharpGuidToXRGuid(session.ToString())));
            }
            // Offline achievement upload outcomes and the challenge tier totals use string.Format
            // with a single placeholder.
            LogTelemetryEvent(TelemetryGroupId.kFRED, string.Format("AchvUF:{0}", mOfflineAchievementUploadFails));
            LogTelemetryEvent(TelemetryGroupId.kFRED, string.Format("AchvUS:{0}", mOfflineAchievementUploadSucesses));
            LogTelemetryEvent(TelemetryGroupId.kFRED, string.Format("AchvOff:{0}", mSessionAchievementCompletedOffline));
            LogTelemetryEvent(TelemetryGroupId.kFRED, string.Format("AchvCBr:{0}", DynamicChallengeDatabase.Instance.GetNumBronzeCompleted()));
            LogTelemetryEvent(TelemetryGroupId.kFRED, string.Format("AchvCSi:{0}", DynamicChallengeDatabase.Instance.GetNumSilverCompleted()));
            LogTelemetryEvent(TelemetryGroupId.kFRED, string.Format("AchvCGo:{0}", DynamicChallengeDatabase.Instance.GetNumGoldCompleted()));
            LogTelemetryEvent(TelemetryGroupId.kFRED, string.Format("AchvCPl:{0}", DynamicChallengeDatabase.Instance.GetNumPlatinumCompleted()));
            // MemShare is fetched once and reused, and CustMem is the custom-memory total minus
            // it. If the custom call returns 12 and memShare is 5, the event is CustMem:7.
            uint memShare = OnlineFeatures.GetNumberOfMemoriesShared();
            LogTelemetryEvent(TelemetryGroupId.kInteractions, "MemShare:" + memShare);
            LogTelemetryEvent(TelemetryGroupId.kInteractions, "CustMem:" + (OnlineFeatures.GetNumberOfCustomMemoriesShared() - memShare));
            // Audio settings are logged through a separate helper at this point in the sequence.
            LogAudioSettings();

            string userId = String.Empty;
            userId = OnlineFeatures.GetUserID();
            // The user id is logged only when non-empty; a null or empty id skips NID: entirely.
            if (!String.IsNullOrEmpty(userId))
            {
                LogTelemetryEvent(TelemetryGroupId.kHousehold, "NID:" + userId);
            }
            #endregion

            #region Opportunities

            // Tracked opportunities are keyed by opportunity and event type, written as both names
            // plus the count.
            foreach (KeyValuePair<Pair<OpportunityNames, OpportunityEventType>, int> kvp in Session.mOpportunitiesTracked)
            {
                OpportunityNames name = kvp.Key.First;
                OpportunityEventType eventType = kvp.Key.Second;

                LogTelemetryEvent(TelemetryGroupId.kInteractions, "Opp:" + name.ToString() + ":" + eventType.ToString() + ":" + kvp.Value);
            }

            #endregion

            #region Action Queue Size During Add Operation

            // Writes all nine entries of the action queue array in one event, so the array needs
            // at least nine elements or the indexer throws IndexOutOfRangeException.
            LogTelemetryEvent(TelemetryGroupId.kBuildMode, "AQ:" + mActionQueueSizeAtAdd[0] + ":" + mActionQueueSizeAtAdd[1] + ":" + mActionQueueSizeAtAdd[2]
                + ":" + mActionQueueSizeAtAdd[3] + ":" + mActionQueueSizeAtAdd[4] + ":" + mActionQueueSizeAtAdd[5]
                + ":" + mActionQueueSizeAtAdd[6] + ":" + mActionQueueSizeAtAdd[7] + ":" + mActionQueueSizeAtAdd[8]);

            #endregion

            #endregion

            #endregion
        }
    }
}
