/*
 * Stateless static predicates that decide whether a conversation topic is available between two
 * sims, each receiving a parameter description and an active description. Each test reads only one
 * side, or both, through traits, skills, buffs, career type and level, lot contents, boarding
 * school records or running situations. They share no state, so call order does not matter. Many
 * return false when the relevant description has no instantiated sim, but several dereference
 * CreatedSim or the description directly and so require it to be non-null.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.ChildAndTeenUpdates;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Situations;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Controller;
using Opportunity = Sims3.Gameplay.Opportunities.Opportunity;

namespace Sims3.Gameplay.Socializing
{
    public class ActiveTopicTestFunctions
    {
        /// <summary>
        /// True only for a pair who are each other's partner while their long-term relationship is
        /// not yet Spouse. No instantiated active sim, no partner, or no relationship record all
        /// give false.
        /// </summary>
        public static bool HasGettingMarriedTopic(SimDescription parameter, SimDescription active)
        {
            if (active.CreatedSim != null && active.CreatedSim.Partner != null && active.Partner == parameter)
            {
                Relationship relationship = Relationship.Get(active, parameter, false);
                if (relationship != null && relationship.LTR.CurrentLTR != LongTermRelationshipTypes.Spouse)
                    return true;
            }
            return false;
        }

        public static bool IsPregant(SimDescription parameter, SimDescription active)
        {
            // Only the active side is tested; HasPregnancyTopic tests the parameter side instead.
            return active.IsPregnant;
        }
        /// <summary>
        /// Walks the parameter sim's opportunity list and succeeds on the first non-null
        /// opportunity whose target object is the active sim. If the active side has no
        /// instantiated sim, every entry is skipped and the result is false.
        /// </summary>
        public static bool HasOpportunityTopic(SimDescription parameter, SimDescription active)
        {
            Sim sim = parameter.CreatedSim;
            if (sim != null)
            {
                foreach (Opportunity list in sim.OpportunityManager.List)
                {
                    if (list == null || active.CreatedSim == null || list.TargetObject as Sim != active.CreatedSim)
                        continue;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Both party tests look at the active sim only and give false when it is not instantiated.
        /// </summary>
        public static bool HasPartyPreparationTopic(SimDescription parameter, SimDescription active)
        {
            return active.CreatedSim != null && Party.IsPreparingParty(active.CreatedSim);
        }

        public static bool HasPartyHappeningTopic(SimDescription parameter, SimDescription active)
        {
            return active.CreatedSim != null && Party.IsHostAtAParty(active.CreatedSim);
        }

        /// <summary>
        /// An active sim lacking the Athletic skill element returns false.
        /// </summary>
        public static bool CanTrainSim(SimDescription parameter, SimDescription active)
        {
            // The skill level is compared inclusively against the train gate, so a level equal to
            // the gate passes. The parameter is ignored.
            Skill athletic = active.SkillManager.GetElement(SkillNames.Athletic);
            if (athletic != null && athletic.SkillLevel >=
                AthleticGameObject.TrainSim.AthleticSkillLevelGate) return true;
            return false;
        }

        public static bool CanSalute(SimDescription parameter, SimDescription active)
        {
            return active.TraitManager.HasElement(TraitNames.CanSalute);
        }

        public static bool HasTrashcanTopic(SimDescription parameter, SimDescription active)
        {
            // Scans the active sim's current lot and succeeds as soon as any trashcan has at least
            // one trash unit used. An empty lot or all-empty cans give false.
            if (active != null && active.CreatedSim != null)
            {
                foreach (Trashcan trashcan in active.CreatedSim.LotCurrent.GetObjects<Trashcan>())
                {
                    if (trashcan.TrashUnitsUsed > 0) return true;
                }
            }
            return false;
        }

        public static bool HasPregnancyTopic(SimDescription parameter, SimDescription active)
        {
            // A null parameter gives false rather than throwing.
            if (parameter != null && parameter.IsPregnant)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A medical career at level 5 or above qualifies.
        /// </summary>
        public static bool HasCareerDoctorTopic(SimDescription parameter, SimDescription active)
        {
            // Only the parameter side's sim is tested, and a description with no instantiated sim
            // gives false.
            Sim sim = parameter.CreatedSim;
            if (sim != null && sim.CareerManager.Occupation != null && sim.CareerManager.Occupation is Medical && sim.CareerManager.Occupation.Level >= 5)
            {
                return true;
            }
            return false;
        }

        public static bool HasCareerAthleticTopic(SimDescription parameter, SimDescription active)
        {
            Sim sim = parameter.CreatedSim;
            // Needs a pro sports career at or above the worship level whose ShouldBoo check is
            // false. A high-level sim who should be booed is still refused.
            if (sim != null && sim.CareerManager.Occupation != null && sim.CareerManager.Occupation is ProSports &&
                sim.CareerManager.Occupation.Level >= ProSports.WorshipInteractionLevel &&
                !(sim.CareerManager.Occupation as ProSports).ShouldBoo())
            {
                return true;
            }
            return false;
        }

        public static bool HasCareerMusicTopic(SimDescription parameter, SimDescription active)
        {
            Sim sim = parameter.CreatedSim;
            if (sim != null && sim.CareerManager.Occupation != null && sim.CareerManager.Occupation is Music)
            {
                // Each branch has its own threshold, matched by exact branch name. A music sim on
                // any other branch, or below its branch's level, gets false.
                if (sim.CareerManager.Occupation.CurLevelBranchName == "ElectricRock" &&
                    sim.CareerManager.Occupation.Level >= Music.RockWorshipInteractionLevel)
                {
                    return true;
                }

                if (sim.CareerManager.Occupation.CurLevelBranchName == "Symphonic" &&
                    sim.CareerManager.Occupation.Level >= Music.SymphonicWorshipInteractionLevel)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool HasCareerJournalismTopic(SimDescription parameter, SimDescription active)
        {
            Sim sim = parameter.CreatedSim;
            // Uses OccupationAsCareer rather than the career manager and requires the current
            // level's promotion reward data to equal that exact string. A missing career or
            // current level gives false.
            return sim != null && sim.OccupationAsCareer != null && sim.OccupationAsCareer.CurLevel != null &&
                   sim.OccupationAsCareer.CurLevel.PromotionRewardData == "UnlockImpressiveStory";
        }

        public static bool HasCampaignDonationTopic(SimDescription parameter, SimDescription active)
        {
            Sim sim = parameter.CreatedSim;
            // Both political tests share the same shape but use different level thresholds, so a
            // sim can qualify for one and not the other.
            if (sim != null && sim.CareerManager.Occupation != null && sim.CareerManager.Occupation is Political &&
                sim.CareerManager.Occupation.Level >= Political.CampaignDonationLevel)
                return true;
            return false;
        }

        public static bool HasInspirationalSpeechTopic(SimDescription parameter, SimDescription active)
        {
            Sim sim = parameter.CreatedSim;
            if (sim != null && sim.CareerManager.Occupation != null && sim.CareerManager.Occupation is Political &&
                sim.CareerManager.Occupation.Level >= Political.InspirationalSpeechLevel)
                return true;
            return false;
        }

        public static bool HasGiveGreatLectureTopic(SimDescription parameter, SimDescription active)
        {
            Sim sim = parameter.CreatedSim;
            // Requires an Education career at or above the lecture level on the parameter's sim.
            if (sim != null && sim.CareerManager.Occupation != null && sim.CareerManager.Occupation is Education &&
                sim.CareerManager.Occupation.Level >= Education.GiveGreatLectureLevel)
                return true;
            return false;
        }

        public static bool HasGiveExperimentalDrugsTopic(SimDescription parameter, SimDescription active)
        {
            // Returns false for every input, so this topic is never offered.
            return false;
        }

        public static bool HasGetToKnowTopic(SimDescription parameter, SimDescription active)
        {
            Sim sim = parameter.CreatedSim;
            // Charisma 3 or more. Any sim that passes the smooth recovery test, at 5 or more, also
            // passes this one.
            return sim != null && sim.SkillManager.GetSkillLevel(SkillNames.Charisma) >= 3;
        }

        public static bool HasSmoothRecoveryTopic(SimDescription parameter, SimDescription active)
        {
            Sim sim = parameter.CreatedSim;
            return sim != null && sim.SkillManager.GetSkillLevel(SkillNames.Charisma) >= 5;
        }

        public static bool HasVisitTopic(SimDescription parameter, SimDescription active)
        {
            Sim sim = parameter.CreatedSim;
            // True when the parameter's sim is a visitor or is the host of a visit situation.
            return sim != null && (VisitSituation.IsVisiting(sim) || VisitSituation.FindVisitSituationInvolvingHost(sim) != null);
        }

        public static bool IsGhost(SimDescription parameter, SimDescription active)
        {
            return parameter.IsGhost;
        }

        public static bool HasJournalismCareer(SimDescription parameter, SimDescription active)
        {
            // Both career tests dereference the parameter's CreatedSim without a check, so the
            // parameter must have an instantiated sim. The 'as' cast makes this a plain type test.
            Sim sim = parameter.CreatedSim;
            return (sim.CareerManager.Occupation as Journalism != null);
        }

        public static bool HasLawEnforcementCareer(SimDescription parameter, SimDescription active)
        {
            Sim sim = parameter.CreatedSim;
            return (sim.CareerManager.Occupation as LawEnforcement != null);
        }

        public static bool HasInteriorDesignerOccupation(SimDescription parameter, SimDescription active)
        {
            // These four occupation tests read the description's own Occupation and never touch
            // CreatedSim.
            return (parameter.Occupation as InteriorDesigner != null);
        }

        public static bool HasFirefighterOccupation(SimDescription parameter, SimDescription active)
        {
            return (parameter.Occupation as ActiveFireFighter != null);
        }

        public static bool HasGhostHunterOccupation(SimDescription parameter, SimDescription active)
        {
            return (parameter.Occupation as GhostHunter != null);
        }

        public static bool HasLifeguardOccupation(SimDescription parameter, SimDescription active)
        {
            return (parameter.Occupation as Lifeguard != null);
        }

        public static bool IsCurrentlyScuba(SimDescription parameter, SimDescription active)
        {
            // Needs an instantiated parameter sim; the test is on its current posture type.
            return parameter.CreatedSim.Posture is Sims3.Gameplay.Scuba.ScubaDiving;
        }

        public static bool IsCelebrityOnCurrentLot(SimDescription parameter, SimDescription active)
        {
            // Looks on the parameter sim's lot for a celebrity who is neither of the two sims. A
            // world lot is never scanned, and either side lacking an instantiated sim gives false.
            Sim sim = active.CreatedSim;
            Sim sim2 = parameter.CreatedSim;
            if (sim != null && sim2 != null)
            {
                Lot lotCurrent = sim2.LotCurrent;
                if (!lotCurrent.IsWorldLot)
                {
                    foreach (Sim sim3 in lotCurrent.GetSims())
                    {
                        if (sim3 != sim && sim3 != sim2 && sim3.SimDescription.IsCelebrity)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public static bool IsGoingToProm(SimDescription parameter, SimDescription active)
        {
            if (PromSituation.IsGoingToProm(active))
            {
                return true;
            }
            return false;
        }

        public static bool HasGraduatedFromPrepSchool(SimDescription parameter, SimDescription active)
        {
            // Each graduation test checks the active side against one boarding school type and
            // ignores the parameter.
            return BoardingSchool.DidSimGraduate(active, BoardingSchool.BoardingSchoolTypes.Prep, false);
        }
        public static bool HasGraduatedFromMilitarySchool(SimDescription parameter, SimDescription active)
        {
            return BoardingSchool.DidSimGraduate(active, BoardingSchool.BoardingSchoolTypes.Military, false);
        }
        public static bool HasGraduatedFromArtSchool(SimDescription parameter, SimDescription active)
        {
            return BoardingSchool.DidSimGraduate(active, BoardingSchool.BoardingSchoolTypes.Art, false);
        }
        public static bool HasGraduatedFromSportsAcademy(SimDescription parameter, SimDescription active)
        {
            return BoardingSchool.DidSimGraduate(active, BoardingSchool.BoardingSchoolTypes.Sports, false);
        }
        public static bool HasGraduatedFromHippySchool(SimDescription parameter, SimDescription active)
        {
            return BoardingSchool.DidSimGraduate(active, BoardingSchool.BoardingSchoolTypes.Hippy, false);
        }

        public static bool HasActiveRomance(SimDescription parameter, SimDescription active)
        {
            // Returns false when the active side has no instantiated sim.
            Sim sim = active.CreatedSim;
            return sim != null && sim.HasActiveRomance();
        }

        public static bool HasConqueredTheBullBuff(SimDescription parameter, SimDescription active)
        {
            // No null check, so the active side must have an instantiated sim with a buff manager.
            return active.CreatedSim.BuffManager.HasElement(BuffNames.ConqueredTheBull);
        }

        public static bool CanHavePerformenceDuel(SimDescription parameter, SimDescription active)
        {
            // A non-performance occupation rejects at once, while a sim with no occupation falls
            // through to the lot check. The null checks here guard only the occupation test; the
            // lookup below still dereferences active.CreatedSim.
            if (active != null && active.CreatedSim != null && active.CreatedSim.Occupation != null)
            {
                if (!(active.CreatedSim.Occupation is PerformanceCareer))
                {
                    return false;
                }
            }
            // Succeeds when the active sim's current lot holds at least one show controller
            // object.
            var targetsIShows = active.CreatedSim.LotCurrent.GetObjects<IShowController>();
            return targetsIShows.Length > 0;
        }

        public static bool TalkAboutTourTest(SimDescription parameter, SimDescription active)
        {
            // Null-safe on every step; true only when the active sim carries the big deal buff.
            return active != null && active.CreatedSim != null && active.CreatedSim.BuffManager != null && active.CreatedSim.BuffManager.HasElement(BuffNames.ImKindOfABigDeal);
        }

        public static bool IsPerformanceArtists(SimDescription parameter, SimDescription active)
        {
            // Null-safe type test on the active sim's occupation.
            return active != null && active.CreatedSim != null && active.CreatedSim.Occupation != null && active.CreatedSim.Occupation is PerformanceArtistCareer;
        }

        public static bool IsActorToad(SimDescription parameter, SimDescription active)
        {
            // Like the tour test, this is null-safe on every step and looks for the toad buff on
            // the active sim.
            return active != null && active.CreatedSim != null && active.CreatedSim.BuffManager != null && active.CreatedSim.BuffManager.HasElement(BuffNames.ToadSim);
        }

        public static bool IsAlien(SimDescription parameter, SimDescription active)
        {
            // Reads the active description's evolved-alien flag; the parameter is ignored.
            return active.IsAlienEvolved;
        }
    }
}
