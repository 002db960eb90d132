/*
 * Turns parsed data rows into opportunity requirement records, keeps a queue of pending
 * opportunities, times phone calls, wraps the actor's opportunity history, and answers queries
 * about active opportunities, which mValues stores with one slot per OpportunityCategory.
 * UpdateOpportunities is the per-tick driver: it sweeps the active opportunities, removes every
 * one that finished, was lost, failed or lost its target, records completions in history, and only
 * afterwards starts any chained follow-up opportunities. AddOpportunityFromTravel rebuilds an
 * exported opportunity after a world change. When the source or target is missing in the current
 * world, it queues the opportunity on mOppsRemovedDuringTravelBecauseOfNullSourceOrTarget, and the
 * next UpdateOpportunities call drains that list through OnTargetDeleted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Skills;

namespace Sims3.Gameplay.Opportunities
{
    public partial class OpportunityManager : GenericManager<OpportunityNames, Opportunity, Opportunity>
    {
        #region Event Handling
        /// <summary>
        /// Both accessors are marked MethodImplOptions.Synchronized, so on this instance event
        /// subscription and unsubscription hold a lock and cannot interleave across threads.
        /// </summary>
        public event NotifyAcceptRejectPending AcceptRejectPending
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { mg += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { mg -= value; }
        }
        #endregion

        #region Parse Methods

        /// <summary>
        /// Needs exactly two fields: a leading field that is not read here, and the opportunity
        /// name in entry[1]. The name becomes mGuid through its enum value. Any other field count
        /// returns null.
        /// </summary>
        private static Opportunity.OpportunitySharedData.RequirementInfo ParseOpportunityNotCompleteRequirement(List<string> entry)
        {
            if (entry.Count == 2)
            {
                Opportunity.OpportunitySharedData.RequirementInfo req
                    = new Opportunity.OpportunitySharedData.RequirementInfo();

                req.mType = RequirementType.OpportunityNotComplete;
                OpportunityNames opEnum;
                // The bool from TryParseEnum is discarded, so a requirement is returned whatever
                // entry[1] holds.
                ParserFunctions.TryParseEnum<OpportunityNames>(entry[1], out opEnum, OpportunityNames.Undefined);
                req.mGuid = (ulong)opEnum;

                return req;
            }

            return null;
        }

        /// <summary>
        /// Same shape as the not-complete variant, but tagged OpportunityComplete. The
        /// opportunity's enum value is still stored in mGuid.
        /// </summary>
        private static Opportunity.OpportunitySharedData.RequirementInfo ParseOpportunityCompleteRequirement(List<string> entry)
        {
            if (entry.Count == 2)
            {
                Opportunity.OpportunitySharedData.RequirementInfo req
                    = new Opportunity.OpportunitySharedData.RequirementInfo();

                req.mType = RequirementType.OpportunityComplete;
                OpportunityNames opEnum;
                ParserFunctions.TryParseEnum<OpportunityNames>(entry[1], out opEnum, OpportunityNames.Undefined);
                req.mGuid = (ulong)opEnum;

                return req;
            }

            return null;
        }

        /// <summary>
        /// Three fields: the genre text goes to mData and the book count to mMinLevel. int.Parse
        /// throws a FormatException on a non-numeric count rather than returning null.
        /// </summary>
        private static Opportunity.OpportunitySharedData.RequirementInfo ParseHasWrittenXBooksOfGenreRequirement(List<string> entry)
        {
            if (entry.Count == 3)
            {
                return new Opportunity.OpportunitySharedData.RequirementInfo()
                {
                    mType = RequirementType.HasWrittenXBooksOfGenre,
                    mData = entry[1],
                    mMinLevel = int.Parse(entry[2])
                };
            }

            return null;
        }

        /// <summary>
        /// Two fields. The planted item's name is kept as raw text in mData with no enum check.
        /// </summary>
        private static Opportunity.OpportunitySharedData.RequirementInfo ParseHasPlantedRequirement(List<string> entry)
        {
            if (entry.Count == 2)
            {
                return new Opportunity.OpportunitySharedData.RequirementInfo()
                {
                    mType = RequirementType.HasPlanted,
                    mData = entry[1]
                };
            }

            return null;
        }

        /// <summary>
        /// Unlike most parsers here, this one checks the enum parse. An unrecognised grade returns
        /// null instead of a half-filled record.
        /// </summary>
        private static Opportunity.OpportunitySharedData.RequirementInfo ParseHasGradeRequirement(List<string> entry)
        {
            if (entry.Count == 2)
            {
                Opportunity.OpportunitySharedData.RequirementInfo req
                    = new Opportunity.OpportunitySharedData.RequirementInfo();

                req.mType = RequirementType.HasGrade;
                School.Grade grade;

                if (ParserFunctions.TryParseEnum<School.Grade>(entry[1], out grade, School.Grade.None))
                {
                    // The grade's enum value is stored as mMinLevel, so any comparison made on it
                    // follows the order of the School.Grade values.
                    req.mMinLevel = (int)grade;
                    return req;
                }
            }

            return null;
        }

        /// <summary>
        /// Two fields. The required coworker count goes to mMinLevel through int.Parse, which
        /// throws on bad text.
        /// </summary>
        private static Opportunity.OpportunitySharedData.RequirementInfo ParseHasInvitableCoworkerRequirement(List<string> entry)
        {
            if (entry.Count == 2)
            {
                return new Opportunity.OpportunitySharedData.RequirementInfo()
                {
                    mType = RequirementType.HasInvitableCoworker,
                    mMinLevel = int.Parse(entry[1])
                };
            }

            return null;
        }

        /// <summary>
        /// Two fields. The occupation parsed from entry[1] is stored in mGuid, and the parse result
        /// is not checked.
        /// </summary>
        private static Opportunity.OpportunitySharedData.RequirementInfo ParseWorldHasSimInCareerRequirement(List<string> entry)
        {
            if (entry.Count == 2)
            {
                Opportunity.OpportunitySharedData.RequirementInfo req
                    = new Opportunity.OpportunitySharedData.RequirementInfo();

                OccupationNames occEnum;
                ParserFunctions.TryParseEnum<OccupationNames>(entry[1], out occEnum, OccupationNames.Undefined);
                req.mGuid = (ulong)occEnum;

                return req;
            }

            return null;
        }

        /// <summary>
        /// Two fields. The adult count goes to mMinLevel, and int.Parse throws on non-numeric
        /// input.
        /// </summary>
        private static Opportunity.OpportunitySharedData.RequirementInfo ParseHasNonHouseholdAdultSimsRequirement(List<string> entry)
        {
            if (entry.Count == 2)
            {
                return new Opportunity.OpportunitySharedData.RequirementInfo()
                {
                    mType = RequirementType.HasNonHouseholdAdultSims,
                    mMinLevel = int.Parse(entry[1])
                };
            }

            return null;
        }

        private static Opportunity.OpportunitySharedData.RequirementInfo ParseHasStrangersRequirement(List<string> entry)
        {
            if (entry.Count == 2 || entry.Count == 5) // with 2, this is just StrangerCount. with 5, it has additional skills minAge, and maxAge
            {
                Opportunity.OpportunitySharedData.RequirementInfo req
                    = new Opportunity.OpportunitySharedData.RequirementInfo();

                req.mType = RequirementType.HasStrangers;
                int strangerCount = 0;
                // A count that fails to parse leaves strangerCount at 0. The count is stored in
                // mGuid, not in mMinLevel, because the five-field form uses mMinLevel and
                // mMaxLevel for its range.
                int.TryParse(entry[1], out strangerCount);
                req.mGuid = (ulong)strangerCount;

                if (entry.Count == 2)
                {
                    return req;                    
                }
                else
                {
                    // Five-field form: entry[2] is kept as skill text in mData, and entries 3 and
                    // 4 fill mMinLevel and mMaxLevel. Either number falls back to 0 when it fails
                    // to parse, e.g. "x" gives 0 instead of rejecting the row.
                    req.mData = entry[2];
                    int minLevel;
                    int maxLevel;


                    int.TryParse(entry[3], out minLevel);
                    req.mMinLevel = minLevel;

                    int.TryParse(entry[4], out maxLevel);
                    req.mMaxLevel = maxLevel;
                    
                    // Validation
                    if (sDoValidation)
                    {
                        SkillNames skillEnum;
                        ParserFunctions.TryParseEnum<SkillNames>(req.mData, out skillEnum, SkillNames.None);
                    }

                    return req;
                }


            }

            return null;
        }

        /// <summary>
        /// Two fields. The invention name is stored verbatim in mData.
        /// </summary>
        private static Opportunity.OpportunitySharedData.RequirementInfo ParseKnownInventionRequirement(List<string> entry)
        {
            if (entry.Count == 2)
            {
                return new Opportunity.OpportunitySharedData.RequirementInfo()
                {
                    mType = RequirementType.KnowsInvention,
                    mData = entry[1]
                };
            }

            return null;
        }

        /// <summary>
        /// Two fields. The sculpture name is stored verbatim in mData.
        /// </summary>
        private static Opportunity.OpportunitySharedData.RequirementInfo ParseKnownSculptureRequirement(List<string> entry)
        {
            if (entry.Count == 2)
            {
                return new Opportunity.OpportunitySharedData.RequirementInfo()
                {
                    mType = RequirementType.KnowsSculpture,
                    mData = entry[1]
                };
            }

            return null;
        }

        /// <summary>
        /// Two fields. The recipe name is stored verbatim in mData.
        /// </summary>
        private static Opportunity.OpportunitySharedData.RequirementInfo ParseKnowsRecipeRequirement(List<string> entry)
        {
            if (entry.Count == 2)
            {
                return new Opportunity.OpportunitySharedData.RequirementInfo()
                {
                    mType = RequirementType.KnowsRecipe,
                    mData = entry[1]
                };
            }

            return null;
        }

        /// <summary>
        /// Three fields, joined into one comma-separated mData string. For example, fields "A" and
        /// "B" give "A,B", so anything reading it must split on the first comma.
        /// </summary>
        private static Opportunity.OpportunitySharedData.RequirementInfo ParseObjectRequirement(List<string> entry)
        {
            if (entry.Count == 3)
            {
                return new Opportunity.OpportunitySharedData.RequirementInfo()
                {
                    mData = entry[1] + "," + entry[2]
                };
            }

            return null;
        }

        /// <summary>
        /// At least two fields. The rabbit hole type goes into mGuid, and an optional third field
        /// goes into mData. Fields past the third are ignored.
        /// </summary>
        private static Opportunity.OpportunitySharedData.RequirementInfo ParseWorldHasRabbitHoleRequirement(List<string> entry)
        {
            if (entry.Count >= 2)
            {
                Opportunity.OpportunitySharedData.RequirementInfo req
                        = new Opportunity.OpportunitySharedData.RequirementInfo();

                req.mType = RequirementType.WorldHasRabbitHoleType;

                RabbitHoleType type;
                ParserFunctions.TryParseEnum<RabbitHoleType>(entry[1], out type, RabbitHoleType.None);
                req.mGuid = (ulong)type;
                if (entry.Count > 2)
                {
                    req.mData = entry[2];
                }

                return req;
            }

            return null;
        }

        /// <summary>
        /// Three fields: the trait goes into mGuid, and entry[2], parsed as a bool, decides whether
        /// the trait must be present or absent.
        /// </summary>
        private static Opportunity.OpportunitySharedData.RequirementInfo ParseTraitRequirements(List<string> entry)
        {
            if (entry.Count == 3)
            {
                Opportunity.OpportunitySharedData.RequirementInfo req
                    = new Opportunity.OpportunitySharedData.RequirementInfo();

                req.mType = RequirementType.Trait;

                TraitNames traitEnum;
                ParserFunctions.TryParseEnum<TraitNames>(entry[1], out traitEnum, TraitNames.Unknown);
                req.mGuid = (ulong)traitEnum;
                req.MustHaveTrait = ParserFunctions.ParseBool(entry[2]);

                return req;
            }

            return null;
        }

        /// <summary>
        /// Four fields: skill, minimum level and maximum level. Both levels are parsed straight
        /// into the record, and the record is returned only if both parse. The skill name itself is
        /// not checked.
        /// </summary>
        private static Opportunity.OpportunitySharedData.RequirementInfo ParseSkillRequirements(List<string> entry)
        {
            if (entry.Count == 4)
            {
                Opportunity.OpportunitySharedData.RequirementInfo req 
                    = new Opportunity.OpportunitySharedData.RequirementInfo();

                req.mType = RequirementType.Skill;
                SkillNames skillEnum;
                ParserFunctions.TryParseEnum<SkillNames>(entry[1], out skillEnum, SkillNames.None);
                req.mGuid = (ulong)skillEnum;
                bool worked = int.TryParse(entry[2], out req.mMinLevel);
                bool worked2 = int.TryParse(entry[3], out req.mMaxLevel);
                if (worked && worked2)
                {
                    return req;
                }
            }

            return null;
        }

        /// <summary>
        /// Same four-field layout as skill requirements, with an occupation in mGuid and a career
        /// level range. A bad level number yields null.
        /// </summary>
        private static Opportunity.OpportunitySharedData.RequirementInfo ParseCareerRequirements(List<string> entry)
        {
            if (entry.Count == 4)
            {
                Opportunity.OpportunitySharedData.RequirementInfo req 
                    = new Opportunity.OpportunitySharedData.RequirementInfo();

                req.mType = RequirementType.Career;
                OccupationNames careerEnum;
                ParserFunctions.TryParseEnum<OccupationNames>(entry[1], out careerEnum, OccupationNames.Undefined);
                req.mGuid = (ulong)careerEnum;
                bool worked = int.TryParse(entry[2], out req.mMinLevel);
                bool worked2 = int.TryParse(entry[3], out req.mMaxLevel);
                if (worked && worked2)
                {
                    return req;
                }
            }

            return null;
        }
        /// <summary>
        /// Three fields giving a celebrity level range. It returns null unless both bounds parse as
        /// integers.
        /// </summary>
        private static Opportunity.OpportunitySharedData.RequirementInfo ParseCelebrityRequirements(List<string> entry)
        {
            if (entry.Count == 3)
            {
                Opportunity.OpportunitySharedData.RequirementInfo req
                    = new Opportunity.OpportunitySharedData.RequirementInfo();

                req.mType = RequirementType.Celebrity;
                bool worked = int.TryParse(entry[1], out req.mMinLevel);
                bool worked2 = int.TryParse(entry[2], out req.mMaxLevel);
                if (worked && worked2)
                {
                    return req;
                }
            }
            return null;
        }

        /// <summary>
        /// Three fields giving a gig-count range in mMinLevel and mMaxLevel. Both bounds must
        /// parse, or null is returned.
        /// </summary>
        private static Opportunity.OpportunitySharedData.RequirementInfo ParseHasCompletedNGigsRequirements(List<string> entry)
        {
            if (entry.Count == 3)
            {
                Opportunity.OpportunitySharedData.RequirementInfo req
                    = new Opportunity.OpportunitySharedData.RequirementInfo();

                req.mType = RequirementType.HasCompletedNGigs;
                bool worked = int.TryParse(entry[1], out req.mMinLevel);
                bool worked2 = int.TryParse(entry[2], out req.mMaxLevel);
                if (worked && worked2)
                {
                    return req;
                }
            }
            return null;
        }

        private static Opportunity.OpportunitySharedData.RequirementInfo ParseHasPetRequirement(List<string> entry)
        {
            Opportunity.OpportunitySharedData.RequirementInfo req
                   = new Opportunity.OpportunitySharedData.RequirementInfo();

            req.mType = RequirementType.HasPet;
            // Works on a copy so removing the leading field does not change the caller's list.
            // Every remaining field is handed to ParseAllowableAgeSpecies, and its result is
            // stored in mGuid.
            List<string> entryCopy = new List<string>(entry);
            entryCopy.RemoveAt(0);
            req.mGuid = (ulong) ParserFunctions.ParseAllowableAgeSpecies(entryCopy.ToArray());
            return req;
        }

        /// <summary>
        /// Stores entry[1] as mData with no field-count check before the index.
        /// </summary>
        private static Opportunity.OpportunitySharedData.RequirementInfo ParseProprietorAtGig(List<string> entry)
        {
               return new Opportunity.OpportunitySharedData.RequirementInfo()
                {
                    mType = RequirementType.HasProprietorAtGig,
                    mData = entry[1]
                }; 
        }
        #endregion

        #region New Pending Opportunity Methods
        /// <summary>
        /// Keyed by the opportunity's name, so PopPending can later find it from a numeric id.
        /// </summary>
        private void PushPending(Opportunity opp)
        {
            mPending.Add(opp.Guid, opp);
        }

        /// <summary>
        /// The ulong id is cast back to OpportunityNames to look up the entry. A hit is removed and
        /// returned, so each pending opportunity can be popped once; a miss returns null.
        /// </summary>
        private Opportunity PopPending(ulong oppID)
        {
            Opportunity opp = null;

            if (mPending.TryGetValue((OpportunityNames)oppID, out opp))
            {
                mPending.Remove((OpportunityNames)oppID);
                return opp;
            }

            return null;
        }

        public int NumPending
        {
            get { return mPending.Count; }
        }

        public bool HasPending
        {
            get { return mPending.Count > 0; }
        }
        #endregion

        #region Call timing util
        public static float GetMinutesFromNowToPlaceOpportunityCall(int numberOfDays)
        {
            // Picks a random minute of the day inside the phone service's calling window. The
            // upper bound stops one minute short of the too-late hour.
            float timeOfDayCall = RandomUtil.GetFloat((PhoneService.HourItsTooEarlyToCall * 60f), (PhoneService.HourItsTooLateToCall * 60f) - 1);
            float tomorrow = SimClock.HoursPassedOfDay * 60f;
            // Minutes from now equal the chosen minute, minus the minutes already passed today,
            // plus whole days. For example, at 20:00 (1200) with a pick of 600 and numberOfDays 0,
            // this gives -600. The check below adds 1440, giving 840 minutes, which lands at 10:00
            // the next day.
            float result = timeOfDayCall - tomorrow + (numberOfDays * 24f * 60f);
            // If they call within half an hour, don't do it
            if (result < 30)
            {
                result += 1440f;
            }

            return result;
        }
        #endregion

        #region OpportunityHistory Methods
        public OpportunityNames GetLastOpportunity(OpportunityCategory cat)
        {
            return OpportunityHistory.GetLastOpportunity(cat);
        }
        /// <summary>
        /// Returns false when the opportunity may not be offered again. Never and OncePerHousehold
        /// both block once this actor has completed it. OncePerHousehold also blocks while any
        /// other household member currently holds it. Every other repeat level returns true.
        /// </summary>
        public bool CheckRepeatOpportunity(Repeatability repeatLevel, OpportunityNames guid)
        {
            OpportunityHistory oppHistory = OpportunityHistory;
            
            if (repeatLevel == Repeatability.Never || repeatLevel == Repeatability.OncePerHousehold)
            {
                if (oppHistory.HasCompletedOpportunity(mActor, guid) == true)
                {
                    return false;
                }
            }

            if (repeatLevel == Repeatability.OncePerHousehold)
            {
                // The actor is skipped here because their own completion was already checked
                // above.
                foreach (Sim member in Actor.Household.AllActors)
                {
                    if (member != Actor)
                    {
                        if (member.SimDescription.OpportunityHistory.HasCurrentOpportunity(guid) == true)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        public void ClearLastOpportunity(OpportunityCategory cat)
        {
            OpportunityHistory.ClearLastOpportunity(cat);
        }

        public void ClearOpportunity(OpportunityCategory cat, OpportunityNames name)
        {
            OpportunityHistory.ClearOpportunity(cat, name);
        }

        /// <summary>
        /// Only this manager's actor is passed, so only that actor's history entries are cleared.
        /// </summary>
        public void ClearOpportunityHistory()
        {
            OpportunityHistory.ClearOpportunityHistory(mActor);
        }
        #endregion

        #region Accessors
        /// <summary>
        /// True if any category slot is occupied, whatever the world.
        /// </summary>
        public bool HasOpportunity()
        {
            return (mValues.Count > 0);
        }

        /// <summary>
        /// China, Egypt and France map to their adventure categories. Any other world falls back to
        /// asking whether any opportunity at all is active.
        /// </summary>
        public bool HasOpportunity(WorldName world)
        {
            switch (world)
            {
                case WorldName.China:
                    return HasOpportunity(OpportunityCategory.AdventureChina);

                case WorldName.Egypt:
                    return HasOpportunity(OpportunityCategory.AdventureEgypt);

                case WorldName.France:
                    return HasOpportunity(OpportunityCategory.AdventureFrance);
            }

            return HasOpportunity();
        }

        public bool HasOpportunity(OpportunityCategory category)
        {
            // mValues is keyed by the category cast to ulong, so each category holds at most one
            // active opportunity.
            return mValues.ContainsKey((ulong)category);
        }

        public bool HasOpportunity(OpportunityNames guid)
        {
            // Linear scan over all slots, because mValues is keyed by category rather than by
            // opportunity name.
            foreach (Opportunity opp in mValues.Values)
            {
                if (opp.Guid == guid)
                {
                    return true;
                }
            }

            return false;
        }

        public Opportunity GetOpportunity(OpportunityNames guid)
        {
            // Returns the first active opportunity whose name matches, or null if none does.
            foreach (Opportunity opp in mValues.Values)
            {
                if (opp.Guid == guid)
                {
                    return opp;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null when the category slot is empty, because TryGetValue leaves the out value
        /// at null.
        /// </summary>
        public Opportunity GetActiveOpportunity(OpportunityCategory category)
        {
            Opportunity opp = null;
            mValues.TryGetValue((ulong)category, out opp);

            return opp;
        }
        #endregion

        #region Updating
        public void UpdateOpportunities()
        {
            bool removed = false;
            bool beenCompleted = false;

            // The six lists from opportunitiesCompleted to completeWorlds are parallel. They are
            // filled together in the completion branch, so index i in each describes the same
            // follow-up opportunity when it is started later.
            List<Opportunity> removeList = new List<Opportunity>();
            List<OpportunityNames> opportunitiesCompleted = new List<OpportunityNames>();
            List<bool> foreignCompleting = new List<bool>();
            List<OpportunityManager.OpportunityPropagateInfo> oppSources = new List<OpportunityPropagateInfo>();
            List<OpportunityManager.OpportunityPropagateInfo> oppTargets = new List<OpportunityPropagateInfo>();
            List<List<OpportunityNames>> oppChains = new List<List<OpportunityNames>>();
            List<WorldName> completeWorlds = new List<WorldName>();

            // Drains opportunities that AddOpportunityFromTravel rejected because their source or
            // target could not be resolved, running their target-deleted handling first.
            while (mOppsRemovedDuringTravelBecauseOfNullSourceOrTarget.Count > 0)
            {
                mOppsRemovedDuringTravelBecauseOfNullSourceOrTarget[0].OnTargetDeleted();
                mOppsRemovedDuringTravelBecauseOfNullSourceOrTarget.RemoveAt(0);
            }

            // The checks run in a fixed order: complete, loss, failed, target deleted, silent
            // delivery, then a normal Update. An opportunity that matches an earlier check never
            // reaches the later ones in the same pass.
            foreach (Opportunity opp in List)
            {
                if (opp.IsComplete())
                {
                    OpportunityNames nextId;
                    opp.OnCompletion(out nextId);

                    //If this Opportunity Completition triggers the next opp...
                    if(nextId != OpportunityNames.Undefined)
                    {
                        Opportunity nextOpp = GetStaticOpportunity(nextId);
                        opportunitiesCompleted.Add(nextId);

                        OpportunityManager.OpportunityPropagateInfo sourceInfo = null;
                        OpportunityManager.OpportunityPropagateInfo targetInfo = null;

                        // The finished opportunity's source and target are captured now so the
                        // follow-up can inherit them after this one is removed.
                        sourceInfo = new OpportunityManager.OpportunityPropagateInfo(opp.SourceObject, opp.SourceData, opp.SourceType, opp.CustomSource, opp.OriginalSource);
                        targetInfo = new OpportunityManager.OpportunityPropagateInfo(opp.TargetObject, opp.TargetData, opp.TargetType, opp.CustomTarget, opp.OriginalTarget);

                        oppSources.Add(sourceInfo);
                        oppTargets.Add(targetInfo);
                        // TriggerQuietly is later negated into the allowReject argument, so a
                        // quiet trigger starts its follow-up without offering a reject choice.
                        foreignCompleting.Add(opp.TriggerQuietly);

                        // The chain is the parent list plus this opportunity, so each follow-up
                        // carries its full ancestry.
                        List<OpportunityNames> chain = new List<OpportunityNames>(opp.ParentOpportunities);
                        chain.Add(opp.Guid);
                        oppChains.Add(chain);
                        completeWorlds.Add(opp.WorldStartedIn);
                    }
                    //If this Opportunity Completition does not trigger the next opp, it was a one time thing
                    else
                    {
                        if (opp.RepeatLevel == Repeatability.Always)
                        {
                            // This is one flag for the whole pass: once any Always-repeat
                            // opportunity finishes without a follow-up, it changes how every
                            // completed removal in this pass is recorded below.
                            beenCompleted = true;
                        }
                    }
                    removeList.Add(opp);
                    removed = true;
                }
                else if (opp.IsLoss())
                {
                    opp.OnLoss();
                    removeList.Add(opp);
                    removed = true;
                }
                else if (opp.IsFailed())
                {
                    opp.OnFailed();
                    removeList.Add(opp);
                    removed = true;
                }
                else if (opp.IsTargetDeleted() && (opp.TargetData != null && !opp.TargetData.Equals("TimeTraveler")))
                {
                    opp.OnTargetDeleted();
                    removeList.Add(opp);
                    removed = true;
                }
                else if (opp.CompletionEvent != null && opp.CompletionEvent.mEventId == EventTypeId.kDeliveredToSim 
                    && opp.TargetObject == null && opp.TargetSimDescription == null)
                {
                    if (!opp.CompletionListener.IsCompleted)
                    {
                        // The event is sent only while the completion listener is still open and
                        // every listener from GetEventListeners already reports completed.
                        bool stealthyComplete = true;
                        // check all listeners to see if we should send the event
                        foreach (EventListener listen in opp.GetEventListeners())
                        {
                            if (!listen.IsCompleted)
                            {
                                stealthyComplete = false;
                                break;
                            }
                        }
                        // send the  event
                        if (stealthyComplete)
                        {
                            // The delivery event is raised on the actor with no target object,
                            // carrying this opportunity's name.
                            EventTracker.SendEvent(new GuidEvent<OpportunityNames>(EventTypeId.kDeliveredToSim, Actor, null, opp.Guid));
                        }
                    }
                }
                else
                {
                    // Only opportunities that matched none of the checks above get their regular
                    // Update.
                    opp.Update();
                }
            }
            // Removal runs after the sweep so the collection enumerated above is not changed while
            // it is being iterated.
            foreach (Opportunity removableOpp in removeList)
            {
                OpportunityHistory.RemoveCurrentOpportunity(removableOpp.OpportunityCategory);

                RemoveElement((ulong)removableOpp.OpportunityCategory);
                if (Actor.MapTagManager != null)
                {
                    Actor.MapTagManager.OpportunityRemoved(removableOpp);
                }

                // Failed, lost and target-deleted removals are excluded here, so only completed
                // opportunities are written to completion history.
                if (removableOpp.IsFailed() == false && removableOpp.IsLoss() == false && removableOpp.IsTargetDeleted() == false)
                {
                    if (beenCompleted == false)
                    {
                        OpportunityHistory.AddCompletedOpportunity(mActor, removableOpp.RepeatLevel, removableOpp.Guid, removableOpp.IsChainedOpportunity);
                    }
                    //infinitely repeated with different source/targets across repeats of, so don't add it to 
                    //completed opportunity history otherwise the category will be disabled after the first pass through
                    else
                    {
                        // Instead of recording this opportunity, every ancestor in its chain has
                        // its completion entry removed.
                        foreach(OpportunityNames oppName in removableOpp.ParentOpportunities)
                        {
                            OpportunityHistory.RemoveCompletedOpportunity(oppName);
                        }
                    }
                }
            }

            // Follow-ups start only after all finished opportunities have left their category
            // slots. A failed add skips that follow-up and leaves the rest of the loop running.
            for (int i = 0; i < opportunitiesCompleted.Count; i++)
            {
                Opportunity newOpp = null;
                if (Actor.OpportunityManager.AddOpportunityNow(opportunitiesCompleted[i], 
                    oppSources[i],
                    oppTargets[i],
                    oppChains[i],
                    !foreignCompleting[i], out newOpp))
                {
                    // The follow-up keeps the world its predecessor started in, not the current
                    // world.
                    newOpp.WorldStartedIn = completeWorlds[i];
                }
            }
            // Runs on every call, whether or not anything was removed.
            Actor.SimDescription.OpportunityHistory.UpdateRejectedOpportunities();

            if (removed == true)
            {
                // Listeners are notified only when at least one opportunity was removed in this
                // pass.
                OpportunityTrackerModel.FireOpportunitiesChanged();
            }
        }

        /// <summary>
        /// Starts from the opportunity's target object and overrides it as the event needs. A
        /// went-to-work event whose actor has a school or occupation location returns early, so the
        /// target-type rules below never apply to it.
        /// </summary>
        GameObject GetTargetForEvent(Opportunity op, Opportunity.OpportunitySharedData.EventInfo eventInfo)
        {
            GameObject target = op.TargetObject;

            // If this is a kWentToWork event, we want to set the target as their workplace
            if (eventInfo.mEventId == EventTypeId.kWentToWork)
            {
                // Teens and younger use the school's career location, and older sims use their
                // occupation's. If that location is missing, the code falls through to the
                // target-type rules.
                if (op.Actor.SimDescription.TeenOrBelow)
                {
                    if (op.Actor.School != null && op.Actor.School.CareerLoc != null)
                    {
                        return op.Actor.School.CareerLoc.Owner;
                    }
                }
                else
                {
                    if (op.Actor.Occupation != null && op.Actor.Occupation.CareerLoc != null)
                    {
                        return op.Actor.Occupation.CareerLoc.Owner;
                    }
                }
            }

            // If the event targets the setup object, we want to set the object being setup as the target
            if (eventInfo.mTargetType == Opportunity.OpportunitySharedData.TargetType.SetupObject)
            {
                target = op.SetupObject;
            }
            else if (eventInfo.mTargetType == Opportunity.OpportunitySharedData.TargetType.IgnoreTarget)
            {
                target = null;
            }

            return target;
        }
        #endregion

        #region Traveling Code

        /// <summary>
        /// Rebuilds an exported opportunity in the current world. It returns true if the
        /// opportunity ends up active, either by reusing the one already in its category slot or by
        /// accepting a fresh clone. It returns false on any failed check.
        /// </summary>
        public bool AddOpportunityFromTravel(OpportunityHistory.OpportunityExportInfo exportInfo, OpportunityNames guid, 
            OpportunityManager.OpportunityPropagateInfo source, OpportunityManager.OpportunityPropagateInfo target, List<OpportunityNames> opportunityChain, bool allowReject)
        {
            Opportunity template = null;
            // sDictionary holds the static templates keyed by opportunity name. A template is
            // cloned rather than used directly further down.
            sDictionary.TryGetValue((ulong)guid, out template);

            // Can't find this opportunity. This shouldn't happen
            if (template == null)
            {
                return false;
            }

            Opportunity currentOpp;
            if (mValues.TryGetValue((ulong)template.OpportunityCategory, out currentOpp) == true)
            {
                // Only cancel if this is a new opportunity. If it's the same opportunity
                // the user has arleady received, we should just load that
                if (exportInfo.Guid != currentOpp.Guid)
                {
                    RemoveElement((ulong)currentOpp.OpportunityCategory);
                    currentOpp.OnCanceled(true, false);
                }
                else
                {
                    // Saved listener states are matched by index, so exportInfo.ListenerStates
                    // must be in the same order as GetEventListeners returns them.
                    ArrayList listeners = currentOpp.GetEventListeners();
                    for (int i = 0; i < listeners.Count; i++)
                    {
                        EventListener listener = listeners[i] as EventListener;

                        if (listener != null)
                        {
                            listener.RestoreState(exportInfo.ListenerStates[i]);
                        }
                    }

                    // The setup object may be a new instance after travel. This searches the
                    // destination inventory for an object whose setup component names this
                    // opportunity.
                    GameObject oldSetupObject = currentOpp.SetupObject;
                    GameObject newSetupObject = null;
                    if (oldSetupObject != null)
                    {
                        Inventory inventory = currentOpp.DestinationInventory;
                        if (inventory != null)
                        {
                            if (currentOpp.SetupObjectType != OpportunityObjectTypes.Undefined)
                            {
                                List<GameObject> objects = inventory.FindAll<GameObject>(false);
                                foreach (GameObject obj in objects)
                                {
                                    OpportunitySetupObjectComponent setupObject = obj.OpportunitySetupObjectComponent;
                                    if (setupObject != null)
                                    {
                                        if (setupObject.Opportunity == currentOpp.Guid)
                                        {
                                            newSetupObject = obj;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                   
                    // Listeners, SetupObject and TargetObject are repointed only when both the old
                    // and the found object exist. Otherwise the old references stay.
                    if (oldSetupObject != null && newSetupObject != null)
                    {
                        ArrayList setupListeners = currentOpp.GetAllSetupObjectListeners();
                        for (int i = 0; i < setupListeners.Count; i++)
                        {
                            EventListener listener = setupListeners[i] as EventListener;

                            if (listener != null && listener.TargetObject == oldSetupObject)
                            {
                                listener.SetTargetObject(newSetupObject);
                            }
                        }

                        currentOpp.SetupObject = newSetupObject;

                        if (currentOpp.TargetObject == oldSetupObject)
                        {
                            currentOpp.TargetObject = newSetupObject;
                        }                
                    }
                    // Reusing the existing opportunity skips the world, repeat, source and target
                    // checks.
                    return true;
                }
            }
                       
            // Validate that the world is right for this opportunity
            if (template.TargetWorldRequired != WorldName.Undefined)
            {
                // Opportunities that listen for entering or returning from a vacation world skip
                // the world check, because their events themselves involve changing worlds.
                bool hasKSimEnteredVacationWorld = false;
                foreach (Opportunity.OpportunitySharedData.EventInfo eventInfo in template.EventList)
                {
                    if (eventInfo.mEventId == EventTypeId.kSimReturnedFromVacationWorld || eventInfo.mEventId == EventTypeId.kSimEnteredVacationWorld)
                    {
                        hasKSimEnteredVacationWorld = true;
                        break;
                    }
                }

                if (!hasKSimEnteredVacationWorld)
                {
                    // HomeWorld means the actor's own home world, which is compared with the
                    // current world rather than with a fixed world name.
                    if (template.TargetWorldRequired == WorldName.HomeWorld)
                    {
                        if (Actor.SimDescription.HomeWorld != GameUtils.GetCurrentWorld())
                        {
                            return false;
                        }
                    }
                    else if (template.TargetWorldRequired != GameUtils.GetCurrentWorld())
                    {
                        return false;
                    }
                }
            }

            // Validate that the repeat chance is right
            if (CheckRepeatOpportunity(template.RepeatLevel, template.Guid) == false)
            {
                return false;
            }

            // The clone takes the saved world, target name, original source and target, and
            // localization index from the export record.
            Opportunity opp = template.Clone();
            opp.Actor = Actor;
            opp.WorldStartedIn = exportInfo.WorldStartedIn;
            opp.SavedTargetName = exportInfo.SavedTargetName;
            opp.OriginalSource = exportInfo.OriginalSource;
            opp.OriginalTarget = exportInfo.OriginalTarget;                      
            opp.SetLocalizationIndex(exportInfo.LocalizationIndex);
            

            if (opportunityChain != null)
            {
                opp.ParentOpportunities = opportunityChain;
            }

            // Validate the source
            if (opp.OriginalSource.ObjectId != ObjectGuid.InvalidObjectGuid && GameUtils.GetCurrentWorld() == opp.OriginalSource.WorldId)
            {
                opp.SourceObject = GlobalFunctions.ConvertGuidToObject<GameObject>(opp.OriginalSource.ObjectId);
                opp.SourceData = template.SourceData;
                opp.SourceType = template.SourceType;
            }
            else if (source != null)
            {
                opp.SourceObject = source.Obj;
                opp.SourceData = source.Data;
                opp.SourceType = source.Type;
                opp.CustomSource = source.CustomObj;
                opp.OriginalSource = source.Info;
            }

            // SetupSource runs only when no source was propagated and none was resolved. Its
            // failure rejects the opportunity.
            if (source == null && opp.SourceObject == null)
            {
                if (SetupSource(opp) == false)
                {
                    return false;
                }
            }

            // If the source is invalid, let's fail accepting this opportunity
            if (opp.SourceData != null)
            {
                // This condition reduces to: skip validation only for a "TimeTraveler" source
                // while in PleasantviewCemetery. Every other source with data is checked below.
                if (!opp.SourceData.Equals("TimeTraveler") || 
                    (opp.SourceData.Equals("TimeTraveler") && WorldName.PleasantviewCemetery != GameUtils.GetCurrentWorld()))
                {
                    // The original source lives in this world but could not be found, so the
                    // opportunity is queued for target-deleted handling on the next update rather
                    // than accepted.
                    if (opp.SourceObject == null && opp.OriginalSource.ObjectId != ObjectGuid.InvalidObjectGuid &&
                        opp.OriginalSource.WorldId == GameUtils.GetCurrentWorld())
                    {
                        mOppsRemovedDuringTravelBecauseOfNullSourceOrTarget.Add(opp);
                        return false;
                    }
                    else if (opp.SourceObject == null && opp.SourceType != OpportunityTargetTypes.Void &&
                        opp.SourceType != OpportunityTargetTypes.PreviousSource && opp.SourceType != OpportunityTargetTypes.PreviousTarget &&
                        opp.OriginalSource.WorldId != GameUtils.GetCurrentWorld() && opp.IsChainedOpportunity == false)
                    {
                        return false;
                    }
                }
            }

            // Validate Target
            if (opp.OriginalTarget.ObjectId != ObjectGuid.InvalidObjectGuid && GameUtils.GetCurrentWorld() == opp.OriginalTarget.WorldId)
            {
                opp.TargetObject = GlobalFunctions.ConvertGuidToObject<GameObject>(opp.OriginalTarget.ObjectId);
                opp.TargetData = template.TargetData;
                opp.TargetType = template.TargetType;
                
                // Setup Target Days
                SetupTargetDays(opp);
            }
            else if (target != null)
            {
                opp.TargetObject = target.Obj;
                opp.TargetData = target.Data;
                opp.TargetType = target.Type;
                opp.CustomTarget = target.CustomObj;
                opp.OriginalTarget = target.Info;

                // Setup Target Days
                SetupTargetDays(opp);
            }

            // SetupTargets runs only when no target was propagated and none was resolved. Its
            // failure rejects the opportunity.
            if (target == null && opp.TargetObject == null)
            {
                if (SetupTargets(opp) == false)
                {
                    return false;
                }
            }

            // Applied before target validation, so the count is set even on an opportunity that is
            // about to be rejected.
            opp.SetTargetInteractionNumberItemsRequired(exportInfo.TargetInteractionNumberItemsRequired);

            // If the target is invalid, let's fail accepting this opportunity
            if (opp.TargetObject == null && opp.OriginalTarget.ObjectId != ObjectGuid.InvalidObjectGuid &&
                opp.OriginalTarget.WorldId == GameUtils.GetCurrentWorld() && 
                template.TargetData != null && !template.TargetData.Equals("TimeTraveler"))
            {
                mOppsRemovedDuringTravelBecauseOfNullSourceOrTarget.Add(opp);
                return false;
            }
            else if (opp.TargetObject == null && opp.TargetType != OpportunityTargetTypes.Void &&
                opp.TargetType != OpportunityTargetTypes.PreviousSource && opp.TargetType != OpportunityTargetTypes.PreviousTarget &&
                opp.OriginalTarget.WorldId != GameUtils.GetCurrentWorld() && opp.IsChainedOpportunity == false)
            {
                return false;
            }

            // Reached only after every check passes. Final acceptance is handed to
            // AcceptOpportunityFromTravel with the export record.
            AcceptOpportunityFromTravel(exportInfo, opp);
            return true;
        }
        #endregion
    }
}
