/*
 * Decides whether an opportunity can be turned in, whether it is complete, timed out, failed or
 * lost, and can push a Sim's state until the opportunity's requirements hold. IsValid,
 * IsWithinTimeWindow and IsComplete read the same listener list, time window and day mask that the
 * opportunity keeps. IsFailed, IsTimeout and IsLoss all go through CheckTimeoutCondition, using
 * either the timeout or the loss settings. TryForceRequirements walks the shared requirement list
 * and changes careers, skills, traits, relationships and other game state, stopping at the first
 * requirement it cannot meet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Pools;
using Sims3.SimIFace.RouteDestinations;
using Sims3.UI.Controller;

namespace Sims3.Gameplay.Opportunities
{
    public partial class Opportunity : IHasGuid<OpportunityNames>, IPersistPostLoad
	{
		/// <summary>
		/// Runs its checks in a fixed order and returns false at the first one that fails, so only
		/// that check's tooltip is set. Failures on the role and world checks return false without
		/// setting greyedOutTooltip, so callers may see false with the tooltip unchanged.
		/// </summary>
		public bool IsValid(Sim actor, GameObject target, bool bCheckTime, bool bCheckAllListeners, ref GreyedOutTooltipCallback greyedOutTooltip)
		{
			// When TargetObject is set, differs from target and TargetInteractionIgnoreTarget is
			// false, every check below is skipped and the method returns true.
			if (TargetObject == target || TargetObject == null || TargetInteractionIgnoreTarget)
			{
				foreach (EventListener listener in mListenerList)
				{
					if (listener.IsCompleted == false)
					{
						// Unless all listeners are checked, incomplete rabbit-hole-visit and
						// delivered-to-Sim listeners do not block validity; any other incomplete
						// listener does.
						if ((bCheckAllListeners == false) && ((listener.EventId == EventTypeId.kVisitedRabbitHole) || (listener.EventId == EventTypeId.kDeliveredToSim)))
						{
							continue;
						}

						// Chained opportunities use a different localization key for the same
						// "steps not complete" condition.
						if (IsChainedOpportunity)
						{
							greyedOutTooltip = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(actor.IsFemale, "Gameplay/Opportunities:StepsNotCompleteChain", new object[] { } ));
						}
						else
						{
							greyedOutTooltip = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(actor.IsFemale, "Gameplay/Opportunities:StepsNotComplete", new object[] { } ));
						}
						return false;
					}
				}

				{
					// Applies only when completion needs the setup object and a destination
					// inventory exists: the object must be non-null, inside that inventory and
					// pass IsSetupObjectInProperState.
					if (SetupObjectRequiredOnCompletion && (DestinationInventory != null))
					{
						if ((SetupObject == null) || (DestinationInventory.Contains(SetupObject) == false) || (IsSetupObjectInProperState() == false))
						{
							greyedOutTooltip = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(actor.IsFemale, "Gameplay/Opportunities:NeedItems", new object[]{}));
							return false;
						}
					}
				}

                // A required role means the target must be a Sim whose assigned role has exactly
                // that type; a non-Sim target or a Sim with no role fails.
                if (TargetRoleRequired != Role.RoleType.kNone)
                {
                    Sim targetSim = target as Sim;

                    if ((targetSim == null) || (targetSim.SimDescription.AssignedRole == null) || (targetSim.SimDescription.AssignedRole.Type != TargetRoleRequired))
                    {
                        return false;
                    }
                }

                // UserCreated is treated specially: the actor's home world must be the current
                // world. Any other value must equal the current world exactly.
                if (TargetWorldRequired != WorldName.Undefined)
                {
                    if (TargetWorldRequired == WorldName.UserCreated)
                    {
                        if (actor.SimDescription.HomeWorld != GameUtils.GetCurrentWorld())
                        {
                            return false;
                        }
                    }
                    else if (GameUtils.GetCurrentWorld() != TargetWorldRequired)
                    {
                        return false;
                    }
                }

                // The delegate gets the actor, the target and this opportunity; a false result
                // shows the same "need items" tooltip as the inventory checks.
                if (TargetProceduralTestDelegate != null)
                {
                    if (TargetProceduralTestDelegate(actor, target, this) == false)
                    {
                        greyedOutTooltip = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(actor.IsFemale, "Gameplay/Opportunities:NeedItems", new object[] { }));
                        return false;
                    }
                }

				if (mSharedData.mRequiredItems != null)
				{
					if (HasRequiredTurnInItemsInInventory() == false)
					{
						greyedOutTooltip = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(actor.IsFemale, "Gameplay/Opportunities:NeedItems", new object[]{}));
						return false;
					}
				}

				// Both the hour range and the day mask must pass. The current day is ANDed with
				// the ValidDays flags, so a Tuesday with ValidDays covering only weekends gives
				// None and fails. The tooltip is filled with the start time, end time and day
				// list.
				if (bCheckTime)
				{
					if (!SimClock.IsTimeBetweenTimes(SimClock.HoursPassedOfDay, TargetInteractionStartTime, TargetInteractionEndTime) ||
						((SimClock.CurrentDayOfWeek & ValidDays) == DaysOfTheWeek.None))
					{
						greyedOutTooltip = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(actor.IsFemale, "Gameplay/Opportunities:ComeBackLater", new object[]{SimClockUtils.GetText(TargetInteractionStartTime), SimClockUtils.GetText(TargetInteractionEndTime), ParserFunctions.ParseDayEnumToString(ValidDays)}));
						return false;
					}
				}
                // For a completion event that needs the source Sim inside the rabbit hole,
                // validity fails only when the target is a RabbitHole, SourceObject is a Sim, and
                // that Sim is not currently in that rabbit hole; if either cast gives null, the
                // check passes.
                if (CompletionEvent != null)
                {
                    if (CompletionEvent.mEventId == EventTypeId.kVisitedRabbitHole)
                    {
                        if (CompletionEvent is OpportunitySharedData.RequresSourceSimInRHEventInfo)
                        {
                            RabbitHole targetHole = target as RabbitHole;
                            Sim sourceSim = SourceObject as Sim;
                            if (targetHole != null && sourceSim != null)
                            {
                                if (sourceSim.RabbitHoleCurrent != targetHole)
                                {
                                    greyedOutTooltip = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(actor.IsFemale, "Gameplay/Opportunities:WaitForSimToGetHere", new object[] { sourceSim }));
                                    return false;
                                }
                            }
                        }
                    }
                }
			}

			return true;
		}

		/// <summary>
		/// Gig opportunities compare absolute times, strictly after mStartTime and strictly before
		/// mTimeoutTime. Every other timeout type uses the same daily hour range and day mask that
		/// IsValid checks when bCheckTime is set.
		/// </summary>
		public bool IsWithinTimeWindow()
		{
            if (Timeout == OpportunitySharedData.TimeoutCondition.Gig)
            {
                DateAndTime now = SimClock.CurrentTime();
                return (now > mStartTime) && (now < mTimeoutTime);
            }
            else
            {
                return (SimClock.IsTimeBetweenTimes(SimClock.HoursPassedOfDay, TargetInteractionStartTime, TargetInteractionEndTime) &&
                ((SimClock.CurrentDayOfWeek & ValidDays) != DaysOfTheWeek.None));
            }
		}

		/// <summary>
		/// True only when every listener in mListenerList is completed and, if a completion
		/// listener exists, it is completed too; an empty list with no completion listener counts
		/// as complete.
		/// </summary>
		public virtual bool IsComplete()
		{
			foreach (EventListener listener in mListenerList)
			{
				if (listener.IsCompleted == false)
				{
					return false;
				}
			}

            if (mCompletionListener != null)
            {
                if (mCompletionListener.IsCompleted == false)
                {
                    return false;
                }
            }

			return true;
		}

		/// <summary>
		/// Reports failure exactly when IsTimeout does, with an extra step for the
		/// SetupObjectDeleted timeout.
		/// </summary>
		public virtual bool IsFailed()
		{
			if (IsTimeout())
			{
                if (Timeout == OpportunitySharedData.TimeoutCondition.SetupObjectDeleted)
				{
					// Charges TimeoutData as a penalty, capped at the family's funds so the charge
					// never exceeds what they have: with TimeoutData 500 and funds 300,
					// ModifyFunds receives -300.
					Actor.ModifyFunds(-Math.Min((int)TimeoutData, Actor.FamilyFunds));
					SetupObject = null;
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Evaluates the timeout condition with the timeout listener and timeout time.
		/// </summary>
		public virtual bool IsTimeout()
		{
            return CheckTimeoutCondition(Timeout, mTimeoutListener, mTimeoutTime);
		}

		/// <summary>
		/// Same evaluation as IsTimeout, but driven by the Loss condition, loss listener and loss
		/// time.
		/// </summary>
		public virtual bool IsLoss()
		{            
            if (CheckTimeoutCondition(Loss, mLossListener, mLossTime))
            {
                return true;
            }

            return false;
		}

        /// <summary>
        /// Maps each condition type to a test. Event-driven conditions depend only on the given
        /// listener; time-based ones compare the current time with the given time and exempt
        /// certain interactions the actor is in.
        /// </summary>
        public virtual bool CheckTimeoutCondition(OpportunitySharedData.TimeoutCondition condition, EventListener listener, DateAndTime time)
        {
            switch (condition)
            {
                // These conditions are met only once their listener has completed; with a null
                // listener they never trigger.
                case OpportunitySharedData.TimeoutCondition.NextWorkShift:
                case OpportunitySharedData.TimeoutCondition.SetupObjectDeleted:
                case OpportunitySharedData.TimeoutCondition.WorkCanceled:
                case OpportunitySharedData.TimeoutCondition.PartyOver:
                case OpportunitySharedData.TimeoutCondition.GameLost:
                case OpportunitySharedData.TimeoutCondition.GameMissed:
                    {
                        if (listener != null)
                        {
                            if (listener.IsCompleted == true)
                            {
                                return true;
                            }
                        }

                        return false;
                    }
                // A gig times out only after the given time has passed and only while the actor is
                // not in a gig interaction, so a gig running past the deadline does not time out.
                case OpportunitySharedData.TimeoutCondition.Gig:
                    {
                        return (((Actor.CurrentInteraction is IGigInteraction) == false) && (SimClock.CurrentTime() > time));
                    }
                // No timeout while the actor's current interaction reports that it satisfies this
                // opportunity's Guid; otherwise the deadline alone decides.
                case OpportunitySharedData.TimeoutCondition.AfterschoolRecitalOrAudition:
                    {
                        ICanSatisfyAfterschoolRecitalOrAuditionOpportunity storytellerContestInteraction = Actor.CurrentInteraction as ICanSatisfyAfterschoolRecitalOrAuditionOpportunity;
                        if (storytellerContestInteraction != null)
                        {
                            if (storytellerContestInteraction.SatisfiesOpportunity(Guid))
                            {
                                return false;
                            }
                        }

                        return (SimClock.CurrentTime() > time);
                    }
                // The deadline is waived while the actor is turning this same opportunity in at a
                // rabbit hole; a turn-in for another opportunity, or any other interaction, does
                // not stop the timeout.
                case OpportunitySharedData.TimeoutCondition.SimDays:
                case OpportunitySharedData.TimeoutCondition.SimHours:
                case OpportunitySharedData.TimeoutCondition.SimTime:
                    {
                        RabbitHole.TurnInAtRabbitHole rabbitHoleInteraction = Actor.CurrentInteraction as RabbitHole.TurnInAtRabbitHole;
                        return ((rabbitHoleInteraction == null || (rabbitHoleInteraction != null && rabbitHoleInteraction.CurrentOpportunity != Guid)) && (SimClock.CurrentTime() > time));
                    }
                // None and any unlisted condition never time out.
                case OpportunitySharedData.TimeoutCondition.None:
                    {
                        return false;
                    }
                default:		// Unexpected case
                    {
                        return false;
                    }
            }
        }

		/// <summary>
		/// The base opportunity has no map tag and returns Vector3.Invalid; derived classes can
		/// override this.
		/// </summary>
		public virtual Vector3 GetMapTagPosition()
		{
			return Vector3.Invalid;
		}

        /// <summary>
        /// Returns the Guid of the first Skill requirement, cast to SkillNames, or SkillNames.None
        /// when the requirement list has no skill entry.
        /// </summary>
        public SkillNames GetSkillFromRequirement()
        {
            foreach (OpportunitySharedData.RequirementInfo info in mSharedData.mRequirementList)
            {
                if (info.mType == RequirementType.Skill)
                {
                   return (SkillNames)info.mGuid;
                }
            }

            return SkillNames.None;
        }

		/// <summary>
		/// Works through each requirement in turn and changes the Sim or the world so it holds. It
		/// returns false at the first requirement that could not be forced, with changes from
		/// earlier requirements left in place. An empty requirement list returns true.
		/// </summary>
		public bool TryForceRequirements(Sim s, GameObject target)
		{
            // The relationship type from the first LTR-changed event narrows the Sim searches
            // below; with no such event it stays at the enum default.
            LongTermRelationshipTypes ltrType = default(LongTermRelationshipTypes);

            foreach (OpportunitySharedData.EventInfo eventInfo in EventList)
            {
                if (eventInfo.mEventId == EventTypeId.kRelationshipLTRChanged)
                {
                    ltrType = Relationship.GetLtrEnumValue(eventInfo.mData);
                    break;
                }
            }

			foreach (OpportunitySharedData.RequirementInfo info in mSharedData.mRequirementList)
			{
				bool forced = false;

				switch (info.mType)
				{
				    // Keeps the current job if it already matches the required occupation.
				    // Otherwise it leaves any current job with the kDebug reason and acquires the
				    // required one.
				    case RequirementType.Career:
                        {
                            if ((s.Occupation != null) && (s.Occupation.Guid == (OccupationNames) info.mGuid))
                            {
                                forced = true;
                            }
                            else
                            {
                                if (s.Occupation != null)
                                {
                                    s.Occupation.LeaveJob(false, Career.LeaveJobReason.kDebug);
                                }

                                OccupationNames occupationName = (OccupationNames)info.mGuid;

                                AcquireOccupationParameters acquireOccupationParams = new AcquireOccupationParameters(occupationName, false, true);

                                forced = s.AcquireOccupation(acquireOccupationParams);
                            }

                            Occupation occupation = s.Occupation;

                            // Promotes until Level reaches mMinLevel: from level 1 with mMinLevel
                            // 4, promotion repeats while Level is 1, 2 or 3.
                            if ((forced) && (occupation != null))
                            {
                                while (occupation.Level < info.mMinLevel)
                                {
                                    occupation.PromoteSim();
                                }
                            }
                        }
                        break;
                    // Any existing skill is removed first, so progress is reset rather than added
                    // to. The skill is re-added and raised to mMinLevel only when mMinLevel is at
                    // least zero; a negative value leaves the skill removed. Either way the
                    // requirement counts as forced.
                    case RequirementType.Skill:
                        {
                            SkillNames skill = (SkillNames) info.mGuid;

						    if (s.SkillManager.HasElement(skill))
						    {
                                s.SkillManager.RemoveElement(skill);
						    }

                            if (info.mMinLevel >= 0)
                            {
                                Skill opportunitySkill = s.SkillManager.AddElement(skill);

                                if (opportunitySkill != null)
                                {
                                    opportunitySkill.ForceSkillLevelUp(info.mMinLevel);
                                }
                            }

						    forced = true;
                        }
						break;
					// Success is whatever the trait manager reports when adding the trait.
					case RequirementType.Trait:
						{
							forced = s.TraitManager.AddElement((TraitNames)info.mGuid);
						}
						break;
					// Ensures the Sim has the Cooking skill. For a recipe the Sim does not know,
					// the recipe is looked up by the name in mData. If it is learnable, cooking
					// points are forced until the skill reaches the recipe's required level, and
					// then the recipe is learned. An unlearnable recipe fails the requirement.
					case RequirementType.KnowsRecipe:
						{
							Cooking cookingSkill = s.SkillManager.AddElement(SkillNames.Cooking) as Cooking;

							if (!cookingSkill.KnownRecipes.Contains(info.mData))
							{
								Recipe recipe = Recipe.NameToRecipeHash[info.mData as string];

								if (recipe.Learnable)
								{
									while (cookingSkill.SkillLevel < recipe.CookingSkillLevelRequired)
									{
										cookingSkill.ForceGainPointsForLevelUp();
									}

									forced = recipe.Learn(s);
								}
								else
								{
									forced = false;
								}
							}
						}
						break;
					// Uses the career or the school. The first coworker who can be made an
					// acquaintance and given a live Sim satisfies the requirement; coworkers tried
					// before that keep the acquaintance change.
					case RequirementType.HasNonFriendCoworker:
						{
                            if (s.OccupationOrSchool != null)
                            {
                                SimDescription simDesc = s.SimDescription;

                                foreach (SimDescription coworkerSimDesc in s.OccupationOrSchool.Coworkers)
                                {
                                    if (ForceAcquaintanceAndInstantiateOffScreen(simDesc, coworkerSimDesc))
                                    {
                                        forced = true;
                                        break;
                                    }
                                }
                            }
						}
						break;
					// Succeeds only if the social component finds a proprietor Sim, searching with
					// mData and the LTR type found above.
					case RequirementType.HasProprietorAtGig:
						{
                            forced = s.SocialComponent.FindSimOfRelationshipType(OpportunityRelationshipTypes.Proprietor, new object[] { info.mData }, ltrType) != null;
						}
						break;
                    // Looks for a human Sim outside the actor's household who can be a celebrity.
                    // Each such candidate is set to celebrity level 1 before the acquaintance
                    // attempt, so candidates that fail to instantiate keep that level. The search
                    // stops at the first one that yields a live Sim.
                    case RequirementType.WorldHasCelebrityThatIsNotAFriend:
                        {
                            SimDescription mainSimDesc = s.SimDescription;

                            Household mainSimHousehold = mainSimDesc.Household;

                            foreach (SimDescription celebritySimDesc in Household.EveryHumanSimDescription())
                            {
                                if (celebritySimDesc == mainSimDesc)
                                {
                                    continue;
                                }

                                if (celebritySimDesc.Household == mainSimHousehold)
                                {
                                    continue;
                                }

                                if (celebritySimDesc.CanBeCelebrity == false)
                                {
                                    continue;
                                }

                                celebritySimDesc.CelebrityManager.ForceSetLevel(1);

                                if (ForceAcquaintanceAndInstantiateOffScreen(mainSimDesc, celebritySimDesc))
                                {
                                    forced = true;
                                    break;
                                }
                            }
                        }
                        break;
					// Both variants search for a social-network contact matching the LTR type and
					// make the two Sims acquaintances; when no contact is found the requirement
					// fails.
					case RequirementType.HasAcquaintanceOrHigher:
                    case RequirementType.HasYAAcquaintanceOrHigher:
					{
						Sim acquaintance = s.SocialComponent.FindSimOfRelationshipType(OpportunityRelationshipTypes.SocialNetworkContact, null, ltrType);

                        if (acquaintance != null)
                        {
                            Relationship relationship = Relationship.Get(s, acquaintance, true);

                            relationship.MakeAcquaintances();
							forced = true;
                        }
					}
					break;
                    // This requirement is never forced, so TryForceRequirements always returns
                    // false once it reaches one.
                    case RequirementType.HasGhostAcquaintanceOrHigher:
                        {
                            forced = false;
                        }
                        break;
					// Finds a contact with no LTR filter and forces their relationship to
					// Strangers. When mData parses as a skill name, that Sim's skill is reset and,
					// for a non-negative mMinLevel, raised to that level; an unparseable name
					// leaves skills alone. Success depends only on a stranger being found.
					case RequirementType.HasStrangers:
					{
						Sim stranger = s.SocialComponent.FindSimOfRelationshipType(OpportunityRelationshipTypes.SocialNetworkContact);

                        if (stranger != null)
                        {
							Relationship relationship = Relationship.Get(s, stranger, true);

							relationship.ForceChangeState(LongTermRelationshipTypes.Strangers);

                            if (string.IsNullOrEmpty(info.mData) == false)
                            {
                                int skillLevel = info.mMinLevel;

                                SkillNames skill;
                                if (ParserFunctions.TryParseEnum(info.mData, out skill, SkillNames.None))
                                {
                                    stranger.SkillManager.RemoveElement(skill);

                                    if (skillLevel >= 0)
                                    {
                                        Skill opportunitySkill = stranger.SkillManager.AddElement(skill);

                                        if (opportunitySkill != null)
                                        {
                                            opportunitySkill.ForceSkillLevelUp(skillLevel);
                                        }
                                    }
                                }
                            }

							forced = true;
					    }
					}
					break;
                    // Puts a found contact into the career at the closest matching location, then
                    // makes them an acquaintance whose liking is set to the house-party invite
                    // minimum. Success comes from the occupation change alone, and no matching
                    // location fails the requirement.
                    case RequirementType.WorldHasInvitableSimInCareer:
                        {
                            Sim sim = s.SocialComponent.FindSimOfRelationshipType(OpportunityRelationshipTypes.SocialNetworkContact);

                            CareerLocation location = Career.FindClosestCareerLocation(sim, info.mGuid);

                            if (location != null)
                            {
                                AcquireOccupationParameters acquireOccupationParams = new AcquireOccupationParameters(location, false, true);

                                forced = sim.AcquireOccupation(acquireOccupationParams);

                                Relationship relationship = Relationship.Get(s, sim, true);

                                relationship.ForceChangeState(LongTermRelationshipTypes.Acquaintances);

                                relationship.LTR.SetLiking(HouseParty.kLTRMinToInvite);
                            }
                        }
                        break;
                    // Same career placement as the invitable case, filtered by the LTR type, with
                    // no relationship change.
                    case RequirementType.WorldHasSimInCareer:
                        {
                            Sim stranger = s.SocialComponent.FindSimOfRelationshipType(OpportunityRelationshipTypes.SocialNetworkContact, null, ltrType);

                            CareerLocation location = Career.FindClosestCareerLocation(stranger, info.mGuid);

                            if (location != null)
                            {
                                AcquireOccupationParameters acquireOccupationParams = new AcquireOccupationParameters(location, false, true);

                                forced = stranger.AcquireOccupation(acquireOccupationParams);
                            }
                        }
                        break;
                    // Same placement, and the Sim is also given the Logic skill.
                    case RequirementType.WorldHasSkillTutorableSimInCareer:
                        {
                            Sim stranger = s.SocialComponent.FindSimOfRelationshipType(OpportunityRelationshipTypes.SocialNetworkContact, null, ltrType);

                            CareerLocation location = Career.FindClosestCareerLocation(stranger, info.mGuid);

                            if (location != null)
                            {
                                AcquireOccupationParameters acquireOccupationParams = new AcquireOccupationParameters(location, false, true);

                                forced = stranger.AcquireOccupation(acquireOccupationParams);

                                stranger.SkillManager.AddElement(SkillNames.Logic);
                            }
                        }
                        break;
                    // Skips coworkers in the actor's own household. Each coworker tried is made an
                    // acquaintance with liking at the invite minimum, then instantiated on the
                    // actor's current lot, or on the home lot when the current lot is the world
                    // lot. The first coworker with a live Sim ends the search.
                    case RequirementType.HasInvitableCoworker:
                        {
                            if (s.Occupation != null)
                            {
                                foreach (SimDescription coworkerDesc in s.Occupation.Coworkers)
                                {
                                    if (coworkerDesc.Household == s.Household)
                                    {
                                        continue;
                                    }

                                    Relationship relationship = Relationship.Get(s.SimDescription, coworkerDesc, true);

                                    relationship.ForceChangeState(LongTermRelationshipTypes.Acquaintances);

                                    relationship.LTR.SetLiking(HouseParty.kLTRMinToInvite);

                                    if (coworkerDesc.CreatedSim == null)
                                    {
                                        Lot currentLot = s.LotCurrent;
                                        if (currentLot.IsWorldLot)
                                        {
                                            currentLot = s.LotHome;
                                        }

                                        coworkerDesc.Instantiate(currentLot);
                                    }

                                    if (coworkerDesc.CreatedSim != null)
                                    {
                                        forced = true;
                                        break;
                                    }
                                }
                            }
                        }
                        break;
                    // The grade is read from mMinLevel, and performance is moved to exactly that
                    // grade's threshold by adding the difference. With a threshold of 60 and
                    // performance 35, 25 is added; with performance 80, -20 is added. Grade D
                    // targets one point above its threshold.
                    case RequirementType.HasGrade:
                        {
                            if (s.School != null)
                            {
                                School.Grade grade = (School.Grade)info.mMinLevel;

                                float threshold = 0f;

                                switch (grade)
                                {
                                    case School.Grade.A:
                                        threshold = s.School.SchoolTuning.GradeThresholdA;
                                        break;
                                    case School.Grade.B:
                                        threshold = s.School.SchoolTuning.GradeThresholdB;
                                        break;
                                    case School.Grade.C:
                                        threshold = s.School.SchoolTuning.GradeThresholdC;
                                        break;
                                    case School.Grade.D:
                                        threshold = s.School.SchoolTuning.GradeThresholdD + 1;
                                        break;
                                    case School.Grade.F:
                                        threshold = s.School.SchoolTuning.GradeThresholdF;
                                        break;
                                    case School.Grade.None:
                                        forced = false;
                                        break;
                                }

                                float points = threshold - s.School.Performance;

                                s.School.AddPerformance(points);
                                forced = true;
                            }
                        }
                        break;
                    // Takes the first child or teen among lot actors who has a household that is
                    // not the actor's, and makes them acquaintances.
                    case RequirementType.HasChildOrTeenAcquaintanceOrHigher:
                        {
                            ICollection<Sim> actors = LotManager.Actors;

                            foreach (Sim a in actors)
                            {
                                if ((a.Household != null) && (a.Household != s.Household) && (a != s))
                                {
                                    if (a.SimDescription.Child || a.SimDescription.Teen)
                                    {
                                        Relationship relationship = Relationship.Get(s, a, true);

                                        relationship.MakeAcquaintances();

                                        forced = true;
                                        break;
                                    }
                                }
                            }
                        }
                        break;
                    // Marks the opportunity in mGuid as not complete through the opportunity
                    // manager; always counts as forced.
                    case RequirementType.OpportunityNotComplete:
                        {
                            s.OpportunityManager.DEBUG_ForceNotCompleteOpportunity((OpportunityNames)info.mGuid);
                            forced = true;
                        }
                        break;
                    // Marks the opportunity in mGuid as complete; always counts as forced.
                    case RequirementType.OpportunityComplete:
                        {
                            s.OpportunityManager.DEBUG_ForceCompleteOpportunity((OpportunityNames)info.mGuid);
                            forced = true;
                        }
                        break;
                    // Ensures the Gardening skill and records the plant named in mData as planted;
                    // success is the skill's reported result.
                    case RequirementType.HasPlanted:
                        {
                            Gardening gardeningSkill = s.SkillManager.AddElement(SkillNames.Gardening) as Gardening;
                            if (gardeningSkill != null)
                            {
                                forced = gardeningSkill.DEBUG_SetHasPlanted(info.mData as string);
                            }
                        }
                        break;
                    // Leaves the current job with the kDebug reason; success is set only when the
                    // Sim had an occupation.
                    case RequirementType.Unemployed:
                        {
                            if (s.Occupation != null)
                            {
                                s.Occupation.LeaveJob(false, Career.LeaveJobReason.kDebug);
                                forced = true;
                            }
                        }
                        break;
                    // Leaves the job only if it is the career named in mGuid; any other job is
                    // kept, and any current occupation counts as success.
                    case RequirementType.NotInCareer:
                        {
                            if (s.Occupation != null)
                            {
                                OccupationNames occupation = (OccupationNames)info.mGuid;
                                if (s.Occupation.Guid == occupation)
                                {
                                    s.Occupation.LeaveJob(Career.LeaveJobReason.kDebug);
                                }

                                forced = true;
                            }
                        }
                        break;
					// The visa level comes from mGuid. The world is the current one unless mData
					// parses as a WorldName, in which case the parsed world is used.
					case RequirementType.VisaLevel:
						{
							int level = (int)info.mGuid;
							WorldName world = GameUtils.GetCurrentWorld();
							if (!String.IsNullOrEmpty(info.mData))
							{
                                ParserFunctions.TryParseEnum<WorldName>(info.mData, out world, GameUtils.GetCurrentWorld());
							}
							s.VisaManager.SetVisaLevel(world, level);
							forced = true;
							break;
						}
                    // The level is changed only when outside the range: with min 2 and max 4,
                    // level 5 is set to 2 while level 3 stays.
                    case RequirementType.Celebrity:
                        {
                            uint level = s.CelebrityManager.Level;
                            if (level < info.mMinLevel || level > info.mMaxLevel)
                            {
                                s.CelebrityManager.ForceSetLevel((uint)info.mMinLevel);
                            }
                            forced = true;
                        }
                        break;
                    // Ensures the Sim has a RockBand skill. If it has no band yet, a member is
                    // added from the first source that works: a young-adult-or-older household
                    // member, then any such Sim in the world, then a new random Sim with the
                    // actor's age and gender at the actor's position.
                    case RequirementType.HasActiveRockBand:
                    case RequirementType.HasCompletedNGigs:
                        {
                            SimDescription simDescription = s.SimDescription;

                            SkillManager skillManager = simDescription.SkillManager;

                            RockBand rockBandSkill = skillManager.GetSkill<RockBand>(SkillNames.RockBand);
                            if (rockBandSkill == null)
                            {
                                skillManager.AddAutomaticSkill(SkillNames.RockBand);

                                rockBandSkill = skillManager.GetSkill<RockBand>(SkillNames.RockBand);
                            }

                            bool success = rockBandSkill.HasBandInfo();

                            if (!success)
                            {
                                List<SimDescription> householdSimDescs = simDescription.Household.SimDescriptions;

                                foreach (SimDescription bandMemberDesc in householdSimDescs)
                                {
                                    if ((bandMemberDesc != simDescription) && (bandMemberDesc.YoungAdultOrAbove == true))
                                    {
                                        rockBandSkill.AddBandMember(bandMemberDesc);
                                        success = true;
                                        break;
                                    }
                                }
                            }

                            if (!success)
                            {
                                Sim[] simActors = Queries.GetObjects<Sim>();

                                foreach (Sim bandMemberActor in simActors)
                                {
                                    SimDescription bandMemberDesc = bandMemberActor.SimDescription;

                                    if ((bandMemberDesc != simDescription) && (bandMemberDesc.YoungAdultOrAbove == true))
                                    {
                                        rockBandSkill.AddBandMember(bandMemberDesc);
                                        success = true;
                                        break;
                                    }
                                }
                            }

                            if (!success)
                            {
                                Sim tempActor = Sim.MakeRandomSim(s.Position, simDescription.Age, simDescription.Gender);
                                if (tempActor != null)
                                {
                                    rockBandSkill.AddBandMember(tempActor.SimDescription);
                                    success = true;
                                }
                            }

                            // Only the gig-count variant then sets the number of played gigs to
                            // mMinLevel.
                            if (success && (info.mType == RequirementType.HasCompletedNGigs))
                            {
                                rockBandSkill.ForceNumPlayedGigs(info.mMinLevel);
                            }

                            forced = success;
                        }
                        break;
					// Requirement types with no case here count as met without any change.
					default:
						{
							forced = true;
							break;
						}
				}

				// Later requirements are not attempted once one fails.
				if (!forced)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Forces owner and desc to Acquaintances, then, if desc has no live Sim, instantiates it
		/// on the owner's current lot, or on the owner's home lot when the current lot is the world
		/// lot. Returns whether desc has a live Sim afterwards; the relationship change stays even
		/// when that is false. The owner must have a created Sim whenever desc needs instantiating,
		/// because its current lot is read.
		/// </summary>
		private static bool ForceAcquaintanceAndInstantiateOffScreen(SimDescription owner, SimDescription desc)
		{
			Relationship relationship = Relationship.Get(owner, desc, true);

			relationship.ForceChangeState(LongTermRelationshipTypes.Acquaintances);

			if (desc.CreatedSim == null)
			{
				Lot currentLot = owner.CreatedSim.LotCurrent;
				if (currentLot.IsWorldLot)
				{
					currentLot = owner.LotHome;
				}

				desc.Instantiate(currentLot);
			}

			if (desc.CreatedSim != null)
			{
				return true;
			}

			return false;
		}
	}
}
