/*
 * Sets up an opportunity's timing, source and targets, and searches the world for target sims and
 * lots that meet its requirements. CreateTimeoutListener either builds an event listener for an
 * opportunity's timeout or sets its deadline straight on the clock. GetSimOfRelationshipType
 * parses a requirement string array and hands off either to the social component's relationship
 * search or to the career searches. FindOrCreateSimInCareer tries three steps in turn: existing
 * workers, then a jobless sim given the career, then a newly created household. GetLotTarget picks
 * a random lot meeting an opportunity's lot requirement, and CheckTargetLotRequirement tests one
 * given lot against that same requirement.
 */
namespace Sims3.Gameplay.Opportunities
{
    using Sims3.Gameplay;
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.Autonomy;
    using Sims3.Gameplay.Careers;
    using Sims3.Gameplay.CAS;
    using Sims3.Gameplay.Controllers;
    using Sims3.Gameplay.Core;
    using Sims3.Gameplay.EventSystem;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.Roles;
    using Sims3.Gameplay.Socializing;
    using Sims3.Gameplay.StoryProgression;
    using Sims3.Gameplay.Utilities;
    using Sims3.SimIFace;
    using Sims3.SimIFace.CAS;
    using Sims3.UI.Controller;
    using System;
    using System.Collections.Generic;
    using Queries = Sims3.Gameplay.Queries;

    public partial class OpportunityManager : GenericManager<OpportunityNames, Opportunity, Opportunity>
    {
        /// <summary>
        /// Event-driven conditions return a new DelegateListener. Clock-driven conditions (Gig,
        /// SimDays, AfterschoolRecitalOrAudition, SimHours, SimTime) instead write times onto the
        /// opportunity and return null, as does any condition not listed. The data argument is a
        /// day count or an hour value, depending on the condition.
        /// </summary>
        private EventListener CreateTimeoutListener(Opportunity toAdd, Opportunity.OpportunitySharedData.TimeoutCondition timeoutCondition, float data, bool bTimeout)
        {
            EventListener result = null;
            Opportunity.OpportunitySharedData.TimeoutCondition condition = timeoutCondition;
            switch (condition)
            {
                case Opportunity.OpportunitySharedData.TimeoutCondition.NextWorkShift:
                    // Fires on the start of the actor's next work shift.
                    result = new DelegateListener(EventTypeId.kNextShiftStarted, Opportunity.DefaultDelegate, toAdd.Actor, null);
                    break;

                case Opportunity.OpportunitySharedData.TimeoutCondition.SetupObjectDeleted:
                    // Both branches listen for disposal of the opportunity's SetupObject; bTimeout
                    // only picks which delegate handles it.
                    if (bTimeout)
                    {
                        result = new DelegateListener(EventTypeId.kEventObjectDisposed, Opportunity.DefaultDelegate, (ScriptObject)null, toAdd.SetupObject);
                    }
                    else
                    {
                        result = new DelegateListener(EventTypeId.kEventObjectDisposed, toAdd.ObjectDeletedDelegate, (ScriptObject)null, toAdd.SetupObject);
                    }
                    break;

                case Opportunity.OpportunitySharedData.TimeoutCondition.Gig:
                    {
                        DateAndTime time = SimClock.CurrentTime();
                        long ticks = time.Ticks;
                        float eventStartTime = toAdd.EventStartTime;
                        // Start of the next whole game day. Example: at 3.4 days elapsed, Floor
                        // gives 3, so nextDay is 4; with data 2 the gig lands on day 6, at
                        // EventStartTime hours into that day.
                        float nextDay = 1f + ((float)Math.Floor((double)SimClock.ConvertFromTicks(ticks, TimeUnit.Days)));
                        float targetDay = nextDay + data;
                        long dayTicks = SimClock.ConvertToTicks(targetDay, TimeUnit.Days);
                        long startHourTicks = SimClock.ConvertToTicks(eventStartTime, TimeUnit.Hours);
                        long startTicks = dayTicks + startHourTicks;
                        DateAndTime start = new DateAndTime(startTicks);
                        toAdd.SetStartTime(start);
                        // Worked example: a gig starting at 20 and ending at 2 gives -18, and
                        // adding 24 makes it 6 hours because the end falls on the next day.
                        float duration = toAdd.EventEndTime - eventStartTime;
                        if (duration < 0f)
                        {
                            duration += 24f;
                        }
                        DateAndTime end = new DateAndTime(startTicks + SimClock.ConvertToTicks(duration, TimeUnit.Hours));
                        // For gigs the end time is always set with true, whatever bTimeout is, and
                        // no listener is returned.
                        toAdd.SetTime(end, true);
                        break;
                    }
                case Opportunity.OpportunitySharedData.TimeoutCondition.SimDays:
                case Opportunity.OpportunitySharedData.TimeoutCondition.AfterschoolRecitalOrAudition:
                    {
                        DateAndTime now = SimClock.CurrentTime();
                        // TimeoutEnd is read as an hour of the day. Example: TimeoutEnd 17 at hour
                        // 20 gives -3 hours, so a day is added to reach 21 hours, the next 17:00.
                        // The data days are then added on top.
                        long hoursLeftTicks = SimClock.ConvertToTicks(toAdd.TimeoutEnd - now.Hour, TimeUnit.Hours);
                        if (hoursLeftTicks < 0L)
                        {
                            hoursLeftTicks += SimClock.ConvertToTicks(1f, TimeUnit.Days);
                        }
                        long daysTicks = SimClock.ConvertToTicks(data, TimeUnit.Days);
                        toAdd.SetTime(new DateAndTime(now.Ticks + daysTicks + hoursLeftTicks), bTimeout);
                        break;
                    }
                case Opportunity.OpportunitySharedData.TimeoutCondition.SimHours:
                    {
                        // Deadline is the current time plus data hours.
                        long ticks = SimClock.ConvertToTicks(data, TimeUnit.Hours);
                        toAdd.SetTime(new DateAndTime(SimClock.CurrentTime().Ticks + ticks), bTimeout);
                        break;
                    }
                case Opportunity.OpportunitySharedData.TimeoutCondition.SimTime:
                    {
                        // The data value is handed to SimClock.HoursUntil, and the deadline is the
                        // current time plus the hours it returns.
                        long untilTicks = SimClock.ConvertToTicks(SimClock.HoursUntil(data), TimeUnit.Hours);
                        toAdd.SetTime(new DateAndTime(SimClock.CurrentTime().Ticks + untilTicks), bTimeout);
                        break;
                    }
                case Opportunity.OpportunitySharedData.TimeoutCondition.WorkCanceled:
                    result = new DelegateListener(EventTypeId.kWorkCanceled, Opportunity.DefaultDelegate, toAdd.Actor, null);
                    break;

                // Scoped to the target object alone, with no actor.
                case Opportunity.OpportunitySharedData.TimeoutCondition.PartyOver:
                    result = new DelegateListener(EventTypeId.kPartyOver, Opportunity.DefaultDelegate, toAdd.TargetObject);
                    break;

                case Opportunity.OpportunitySharedData.TimeoutCondition.GameLost:
                    // This case and GameMissed listen for events tied to both the actor and the
                    // target object.
                    result = new DelegateListener(EventTypeId.kLostProSportsGame, Opportunity.DefaultDelegate, toAdd.Actor, toAdd.TargetObject);
                    break;

                case Opportunity.OpportunitySharedData.TimeoutCondition.GameMissed:
                    result = new DelegateListener(EventTypeId.kMissedProSportsGame, Opportunity.DefaultDelegate, toAdd.Actor, toAdd.TargetObject);
                    break;
            }
            return result;
        }

        private void SetupLocalization(Opportunity toAdd)
        {
            toAdd.SetLocalizationIndex();
            SetupObjectsPreAcceptance(toAdd);
        }

        /// <summary>
        /// A missing relationship is not created here (false argument), and it gives false.
        /// Otherwise liking must reach the house party invite minimum.
        /// </summary>
        public static bool IsInvitable(SimDescription sim, SimDescription other)
        {
            Relationship relationship = Relationship.Get(sim, other, false);
            return ((relationship != null) && (relationship.LTR.Liking >= Sims3.Gameplay.Situations.HouseParty.kLTRMinToInvite));
        }

        /// <summary>
        /// True when the first sim has any UI-visible skill other than Charisma and Athletic at a
        /// higher level than the other sim's level in the same skill. The other sim must already
        /// have that skill. Example: Cooking 5 against Cooking 3 is true, but Cooking 5 against no
        /// Cooking skill at all is not counted.
        /// </summary>
        public static bool IsSkillTutorable(SimDescription sim, SimDescription other)
        {
            foreach (Sims3.Gameplay.Skills.Skill skill in sim.SkillManager.List)
            {
                if (skill.IsVisibleInUI() && ((skill.Guid != Sims3.Gameplay.Skills.SkillNames.Charisma) && (skill.Guid != Sims3.Gameplay.Skills.SkillNames.Athletic)))
                {
                    Sims3.Gameplay.Skills.Skill element = other.SkillManager.GetElement(skill.Guid);
                    if ((element != null) && (skill.SkillLevel > element.SkillLevel))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static GameObject FindSimInCareer(ulong c, Sim sim, InCareerDelegate testFn, LongTermRelationshipTypes targetLTR)
        {
            // The raw numeric occupation id is cast to OccupationNames and passed on with no
            // disallowed sim and no extra data.
            return FindSimInCareer((OccupationNames)c, sim, testFn, targetLTR, null, null);
        }

        public static GameObject FindSimInCareer(OccupationNames c, Sim sim, InCareerDelegate testFn, LongTermRelationshipTypes targetLTR)
        {
            return FindSimInCareer(c, sim, testFn, targetLTR, null, null);
        }

        /// <summary>
        /// Searches only the career location nearest to sim. A worker qualifies when it is not
        /// disallowedSim, is outside sim's household, is instantiated, has no relationship with sim
        /// or one that is not the wrong LTR for targetLTR, and passes testFn. A null testFn accepts
        /// all. The function returns null when there is no location, no workers or no qualifying
        /// worker.
        /// </summary>
        public static GameObject FindSimInCareer(OccupationNames c, Sim sim, InCareerDelegate testFn, LongTermRelationshipTypes targetLTR, Sim disallowedSim, string extraData)
        {
            CareerLocation location = Career.FindClosestCareerLocation(sim, c);
            if ((location != null) && (location.Workers.Count > 0))
            {
                List<SimDescription> candidates = new List<SimDescription>();
                foreach (SimDescription description in location.Workers)
                {
                    Sim createdSim = description.CreatedSim;
                    if (createdSim != disallowedSim)
                    {
                        if (description.Household != sim.Household)
                        {
                            // Uninstantiated workers are skipped, so every candidate has a
                            // CreatedSim.
                            if (createdSim != null)
                            {
                                Relationship relationship = Relationship.Get(createdSim, sim, false);
                                // testFn receives the searching sim's description first and the
                                // worker second, matching the IsInvitable and IsSkillTutorable
                                // parameter order.
                                if (((relationship == null) || !sim.SocialComponent.IsWrongLTR(relationship.LTR, targetLTR)) && ((testFn == null) || testFn(sim.SimDescription, description)))
                                {
                                    candidates.Add(description);
                                }
                            }
                        }
                    }
                }
                if (candidates.Count > 0)
                {
                    // With "Boss" extra data the target becomes a random, de-duplicated boss of
                    // the candidates. The boss's CreatedSim is returned even when it is null. If
                    // no candidate has a boss, a plain candidate is picked instead.
                    if (extraData == "Boss")
                    {
                        List<SimDescription> bosses = new List<SimDescription>();
                        foreach (SimDescription candidate in candidates)
                        {
                            SimDescription boss = candidate.Occupation.Boss;
                            if ((boss != null) && !bosses.Contains(boss))
                            {
                                bosses.Add(boss);
                            }
                        }
                        if (bosses.Count > 0)
                        {
                            return RandomUtil.GetRandomObjectFromList<SimDescription>(bosses).CreatedSim;
                        }
                    }
                    return RandomUtil.GetRandomObjectFromList<SimDescription>(candidates).CreatedSim;
                }
            }
            return null;
        }

        /// <summary>
        /// Only two relationship types carry an extra test; every other type gets null, so
        /// FindSimInCareer applies no test for them.
        /// </summary>
        private static InCareerDelegate GetCareerDelegate(OpportunityRelationshipTypes relType)
        {
            switch (relType)
            {
                case OpportunityRelationshipTypes.InvitableInCareer:
                    return new InCareerDelegate(OpportunityManager.IsInvitable);

                case OpportunityRelationshipTypes.SkillTutorableInCareer:
                    return new InCareerDelegate(OpportunityManager.IsSkillTutorable);
            }
            return null;
        }

        /// <summary>
        /// Data layout: an optional "Female" or "Male", then a relationship type name. Career types
        /// then take an occupation name and optional extra data, such as {"Male",
        /// "StrangerInCareer", occupation, "Boss"}. Non-career types pass any remaining entries on
        /// as arguments.
        /// </summary>
        private static GameObject GetSimOfRelationshipType(Sim sim, string[] data, LongTermRelationshipTypes targetLTR, Sim disallowedSim, Opportunity toAdd)
        {
            // Without a gender entry, both sexes are allowed and the relationship type sits at
            // index 0.
            CASAgeGenderFlags defaultAgeGender = CASAgeGenderFlags.Male | CASAgeGenderFlags.Female;
            int offset = 0;
            if (data[0] == "Female")
            {
                defaultAgeGender = CASAgeGenderFlags.Female;
                offset = 1;
            }
            else if (data[0] == "Male")
            {
                defaultAgeGender = CASAgeGenderFlags.Male;
                offset = 1;
            }
            OpportunityRelationshipTypes relationshipType = OpportunityRelationshipTypes.Undefined;
            // A name that fails to parse becomes Undefined, which falls into the non-career branch
            // below.
            ParserFunctions.TryParseEnum<OpportunityRelationshipTypes>(data[offset], out relationshipType, OpportunityRelationshipTypes.Undefined);
            if (((relationshipType != OpportunityRelationshipTypes.InvitableInCareer) && (relationshipType != OpportunityRelationshipTypes.InCareer)) && ((relationshipType != OpportunityRelationshipTypes.SkillTutorableInCareer) && (relationshipType != OpportunityRelationshipTypes.StrangerInCareer)))
            {
                bool bAllowAllFamily = true;
                // Only the gender and type entries are present, so no extra arguments are passed.
                if (data.Length <= (1 + offset))
                {
                    return sim.SocialComponent.FindSimOfRelationshipType(relationshipType, null, targetLTR, disallowedSim, defaultAgeGender, bAllowAllFamily);
                }
                List<object> args = new List<object>(data);
                // Removes offset plus one leading entries, meaning the type and any gender.
                // Example: with offset 1, two entries go and only the trailing arguments remain.
                for (int i = offset; i >= 0; i--)
                {
                    args.RemoveAt(0);
                }
                return sim.SocialComponent.FindSimOfRelationshipType(relationshipType, args.ToArray(), targetLTR, disallowedSim, defaultAgeGender, bAllowAllFamily);
            }
            OccupationNames occupation = OccupationNames.Undefined;
            string extraData = null;
            // Career types expect an occupation entry right after the relationship type; an entry
            // after that becomes extraData.
            ParserFunctions.TryParseEnum<OccupationNames>(data[1 + offset], out occupation, OccupationNames.Undefined);
            if (data.Length > (2 + offset))
            {
                extraData = data[2 + offset];
            }
            // Only these two types may fall back to hiring or creating a sim. Invitable and
            // skill-tutorable searches use only existing workers, with the caller's targetLTR.
            if ((relationshipType == OpportunityRelationshipTypes.StrangerInCareer) || (relationshipType == OpportunityRelationshipTypes.InCareer))
            {
                return FindOrCreateSimInCareer(occupation, sim, disallowedSim, relationshipType, defaultAgeGender, extraData);
            }
            return FindSimInCareer(occupation, sim, GetCareerDelegate(relationshipType), targetLTR, disallowedSim, extraData);
        }

        /// <summary>
        /// The caller passes no LTR; it is derived from the relationship type. A sim is returned
        /// from the first step that succeeds: a matching worker, then a jobless sim who acquires
        /// the occupation, then a young adult or older member of a newly created household who
        /// acquires it.
        /// </summary>
        private static GameObject FindOrCreateSimInCareer(OccupationNames careerGuid, Sim sim, Sim disallowedSim, OpportunityRelationshipTypes relationshipType, CASAgeGenderFlags genderRequirement, string extraData)
        {
            LongTermRelationshipTypes ltr;
            OpportunityRelationshipTypes joblessType;
            // Strangers are searched with the Stranger LTR and fall back to jobless strangers.
            // InCareer uses the Default LTR and any jobless sim.
            if (relationshipType == OpportunityRelationshipTypes.StrangerInCareer)
            {
                ltr = LongTermRelationshipTypes.Stranger;
                joblessType = OpportunityRelationshipTypes.JoblessStranger;
            }
            else
            {
                ltr = LongTermRelationshipTypes.Default;
                joblessType = OpportunityRelationshipTypes.JoblessSim;
            }
            // GetCareerDelegate returns null for both of these types, so workers are filtered only
            // by household, disallowed sim and LTR.
            GameObject found = FindSimInCareer(careerGuid, sim, GetCareerDelegate(relationshipType), ltr, disallowedSim, extraData);
            if (found != null)
            {
                return found;
            }
            Sim targetSim = sim.SocialComponent.FindSimOfRelationshipType(joblessType, null, ltr, disallowedSim, genderRequirement, true);
            if (targetSim != null)
            {
                CareerLocation closestCareerLocation = Career.FindClosestCareerLocation(targetSim, careerGuid);
                AcquireOccupationParameters parameters = new AcquireOccupationParameters(closestCareerLocation, false, true);
                // The jobless sim is returned only if the occupation is actually acquired;
                // otherwise a new household is tried.
                if (targetSim.AcquireOccupation(parameters))
                {
                    return targetSim;
                }
            }
            // Creates a household through the story progression service. The move-in test flag is
            // set before IsValid and Execute run.
            CreateAndMoveIn action = StoryProgressionService.CreateAction(new StoryProgressionService.StoryActionCreationParams("Create and Move In")) as CreateAndMoveIn;
            if (action != null)
            {
                (action.ActionB as MoveInHousehold).IgnoreStoryProgressionMoveInTest = true;
            }
            if ((action != null) && action.IsValid())
            {
                action.Execute();
                // After Execute, the new household is looked up by the id the MoveInHousehold part
                // recorded.
                Household household = Household.Find((action.ActionB as MoveInHousehold).HouseholdId);
                if (household != null)
                {
                    // The dictionary serves as a set of the household's young adult or older
                    // members. Each pass tries one random remaining member and removes it on
                    // failure, so each is tried at most once and the loop ends.
                    Dictionary<SimDescription, bool> candidates = new Dictionary<SimDescription, bool>();
                    foreach (SimDescription description in household.SimDescriptions)
                    {
                        if (description.YoungAdultOrAbove)
                        {
                            candidates.Add(description, true);
                        }
                    }
                    while (candidates.Count > 0)
                    {
                        SimDescription candidate = RandomUtil.GetRandomObjectFromList<SimDescription>(new List<SimDescription>(candidates.Keys));
                        Sim createdSim = candidate.CreatedSim;
                        if (createdSim != null)
                        {
                            CareerLocation location = Career.FindClosestCareerLocation(createdSim, careerGuid);
                            // A member is given the occupation only if its nearest location for
                            // that career exists and the career accepts it as a coworker.
                            if ((location != null) && location.Career.ShouldConsiderAsCoworker(candidate))
                            {
                                AcquireOccupationParameters candidateParameters = new AcquireOccupationParameters(location, false, true);
                                if (candidate.AcquireOccupation(candidateParameters))
                                {
                                    return createdSim;
                                }
                            }
                        }
                        candidates.Remove(candidate);
                    }
                }
            }
            // found is null at this point, so null is returned when all three steps fail.
            return found;
        }

        /// <summary>
        /// Builds a candidate list according to the opportunity's lot requirement type and returns
        /// a random entry. Lots in alreadyChosenLots are skipped, and a null list excludes nothing.
        /// Null is returned when there is no requirement, no matching lot, or a requirement type
        /// other than the four handled here.
        /// </summary>
        public static Lot GetLotTarget(Opportunity op, List<Lot> alreadyChosenLots)
        {
            List<Lot> lots = new List<Lot>();
            Opportunity.OpportunitySharedData.RequirementInfo lotTargetRequirement = op.GetLotTargetRequirement();
            if (lotTargetRequirement == null)
            {
                return null;
            }
            switch (lotTargetRequirement.mType)
            {
                case RequirementType.WorldHasLotWith:
                    {
                        // TargetData names a type; if it cannot be resolved, no lots are gathered.
                        Type type = Type.GetType(op.TargetData);
                        if (type != null)
                        {
                            // For the chess mastery opportunity, nightlife venues are never
                            // chosen.
                            bool isChessMastery = op.Guid == OpportunityNames.Location_ChessMastery;
                            foreach (Lot lot in LotManager.AllLots)
                            {
                                if (isChessMastery)
                                {
                                    if (Sims3.Gameplay.Skills.Bartending.IsVenueNightlifeVenue(lot.GetMetaAutonomyType))
                                    {
                                        continue;
                                    }
                                }
                                // A lot qualifies when it is a community lot, is not an active
                                // career location, and holds at least one object of the named
                                // type.
                                if (((alreadyChosenLots == null) || !alreadyChosenLots.Contains(lot)) && ((lot.IsCommunityLot && !Occupation.IsLotAnActiveCareerLocation(lot)) && (Queries.CountObjects(type, lot.LotId) > 0)))
                                {
                                    lots.Add(lot);
                                }
                            }
                        }
                        break;
                    }
                case RequirementType.WorldHasCommunityLot:
                    foreach (Lot communityLot in LotManager.AllLots)
                    {
                        if (((alreadyChosenLots == null) || !alreadyChosenLots.Contains(communityLot)) && (communityLot.IsCommunityLot && !Occupation.IsLotAnActiveCareerLocation(communityLot)))
                        {
                            lots.Add(communityLot);
                        }
                    }
                    break;

                case RequirementType.WorldHasCommunityLotType:
                    {
                        MetaAutonomyVenueType venueType = MetaAutonomyVenueType.None;
                        // TargetData must parse as a venue type; if it does not, no lots are
                        // gathered.
                        if (ParserFunctions.TryParseEnum<MetaAutonomyVenueType>(op.TargetData, out venueType, MetaAutonomyVenueType.None))
                        {
                            foreach (Lot venueLot in LotManager.AllLots)
                            {
                                if (((alreadyChosenLots == null) || !alreadyChosenLots.Contains(venueLot)) && ((venueLot.IsCommunityLot && (venueLot.GetMetaAutonomyVenueType() == venueType)) && !Occupation.IsLotAnActiveCareerLocation(venueLot)))
                                {
                                    lots.Add(venueLot);
                                }
                            }
                        }
                        break;
                    }
                case RequirementType.WorldHasRabbitHoleType:
                    {
                        // The requirement's mGuid is read as a rabbit hole type. Each rabbit hole
                        // contributes the lot its proxy stands on.
                        List<RabbitHole> rabbitHolesOfType = RabbitHole.GetRabbitHolesOfType((RabbitHoleType)((uint)lotTargetRequirement.mGuid));
                        foreach (RabbitHole hole in rabbitHolesOfType)
                        {
                            Lot holeLot = hole.RabbitHoleProxy.LotCurrent;
                            // World lots are excluded, and lots.Contains stops a lot holding
                            // several matching rabbit holes from being added twice.
                            if (((alreadyChosenLots == null) || !alreadyChosenLots.Contains(holeLot)) && (!holeLot.IsWorldLot && !lots.Contains(holeLot)))
                            {
                                lots.Add(holeLot);
                            }
                        }
                        break;
                    }
            }
            if (lots.Count <= 0)
            {
                return null;
            }
            return RandomUtil.GetRandomObjectFromList<Lot>(lots);
        }

        /// <summary>
        /// Tests a single lot against the same requirement GetLotTarget uses, but also handles the
        /// three gig venue variants. No requirement, or an unhandled type, gives false.
        /// </summary>
        public static bool CheckTargetLotRequirement(Opportunity op, Lot lot)
        {
            Opportunity.OpportunitySharedData.RequirementInfo lotTargetRequirement = op.GetLotTargetRequirement();
            if (lotTargetRequirement == null)
            {
                return false;
            }
            switch (lotTargetRequirement.mType)
            {
                case RequirementType.WorldHasLotWith:
                    {
                        Type type = Type.GetType(op.TargetData);
                        // Needs a resolvable type, a community lot and at least one object of that
                        // type on the lot.
                        if (((type != null) && lot.IsCommunityLot) && (Queries.CountObjects(type, lot.LotId) > 0))
                        {
                            return true;
                        }
                        return false;
                    }
                case RequirementType.WorldHasCommunityLot:
                    if (lot.IsCommunityLot)
                    {
                        return true;
                    }
                    return false;

                case RequirementType.WorldHasCommunityLotType:
                case RequirementType.WorldHasCommunityLotTypeForGig:
                case RequirementType.WorldHasCommunityLotTypeForGigWithBartender:
                case RequirementType.WorldHasCommunityLotTypeForGigWithProprietor:
                    {
                        MetaAutonomyVenueType venueType = MetaAutonomyVenueType.None;
                        if (ParserFunctions.TryParseEnum<MetaAutonomyVenueType>(op.TargetData, out venueType, MetaAutonomyVenueType.None))
                        {
                            // Worked cases: plain CommunityLotType needs no band; ForGig and
                            // ForGigWithBartender need one; ForGigWithProprietor needs none but
                            // needs a proprietor instead.
                            bool needsBand = (lotTargetRequirement.mType != RequirementType.WorldHasCommunityLotType) && (lotTargetRequirement.mType != RequirementType.WorldHasCommunityLotTypeForGigWithProprietor);
                            bool needsBartender = lotTargetRequirement.mType == RequirementType.WorldHasCommunityLotTypeForGigWithBartender;
                            bool needsProprietor = lotTargetRequirement.mType == RequirementType.WorldHasCommunityLotTypeForGigWithProprietor;
                            // Every variant needs a community lot of the parsed venue type. Band
                            // variants also fail with fewer than 4 band instruments on the lot.
                            if ((!lot.IsCommunityLot || (lot.GetMetaAutonomyVenueType() != venueType)) || (needsBand && (lot.CountObjects<IBandInstrument>() < 4)))
                            {
                                return false;
                            }
                            if (needsBartender)
                            {
                                bool hasBartender = false;
                                // A bartender counts when any advanced bar's current role has a
                                // sim filling it.
                                foreach (IBarAdvanced advanced in lot.GetObjects<IBarAdvanced>())
                                {
                                    Role currentRole = advanced.CurrentRole;
                                    if ((currentRole != null) && (currentRole.SimInRole != null))
                                    {
                                        hasBartender = true;
                                        break;
                                    }
                                }
                                if (!hasBartender)
                                {
                                    return false;
                                }
                            }
                            if (needsProprietor)
                            {
                                bool hasProprietor = false;
                                foreach (IRoleGiver giver in lot.GetObjects<IRoleGiver>())
                                {
                                    // Only role givers that are also show controllers can supply
                                    // the proprietor.
                                    if (!(giver is IShowController))
                                    {
                                        continue;
                                    }
                                    Role role = giver.CurrentRole;
                                    if ((role != null) && (role.SimInRole != null))
                                    {
                                        hasProprietor = true;
                                        break;
                                    }
                                }
                                if (!hasProprietor)
                                {
                                    return false;
                                }
                            }
                            return true;
                        }
                        return false;
                    }
                case RequirementType.WorldHasRabbitHoleType:
                    {
                        // True when any rabbit hole on the lot has a Guid equal to the
                        // requirement's type. Otherwise execution falls through to false.
                        RabbitHole[] objects = lot.GetObjects<RabbitHole>();
                        RabbitHoleType guid = (RabbitHoleType)((uint)lotTargetRequirement.mGuid);
                        foreach (RabbitHole hole in objects)
                        {
                            if (hole.Guid == guid)
                            {
                                return true;
                            }
                        }
                        break;
                    }
            }
            return false;
        }

        /// <summary>
        /// Copies source settings from the shared data onto the instance before SetupHelper reads
        /// them. The true flag marks this as the source, and CustomSource is filled by reference.
        /// </summary>
        private bool SetupSource(Opportunity toAdd)
        {
            toAdd.SourceData = toAdd.SharedData.mSourceData;
            toAdd.SourceType = toAdd.SharedData.mSourceType;
            return this.SetupHelper(toAdd, toAdd.SourceType, toAdd.SourceData, true, ref toAdd.CustomSource);
        }

        /// <summary>
        /// Target settings are copied and resolved the same way as the source, with the flag false
        /// and CustomTarget filled by reference. Day and required-item setup still run when
        /// SetupHelper fails, and its result is returned afterward.
        /// </summary>
        private bool SetupTargets(Opportunity toAdd)
        {
            toAdd.TargetData = toAdd.SharedData.mTargetData;
            toAdd.TargetType = toAdd.SharedData.mTargetType;
            bool result = this.SetupHelper(toAdd, toAdd.TargetType, toAdd.TargetData, false, ref toAdd.CustomTarget);
            this.SetupTargetDays(toAdd);
            this.SetupTargetItemsRequired(toAdd);
            return result;
        }
    }
}
