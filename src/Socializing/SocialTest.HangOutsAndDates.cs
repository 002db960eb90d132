/*
 * Social-interaction availability and outcome tests for celebrity talk, group outings and dates,
 * rock bands, daycare, bar and vampire socials. Each public test shares one signature: actor,
 * target, topic, autonomy flag and a ref tooltip callback. Each returns whether the social may be
 * offered or which response it gets, and sets the tooltip only on some failing paths. Accept tests
 * are paired with RejectNice and RejectMean tests that re-run the accept check and split the
 * rejections by whether the target has any trait in CelebrityManager.kTraitsForRejectMean.
 * TestLetsHangOut and TestLetsGoOnDate share one group-start routine, and the band tests share one
 * target-eligibility check.
 */
using System.Collections.Generic;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Socializing
{
	public partial class SocialTest
	{
		/// <summary>
		/// Must run while the actor's current interaction uses a TalkAboutOccupation definition,
		/// since the definition is used without a null check. An auto-reject from CelebrityManager
		/// fails at once. Otherwise impress points come from the unemployment or the occupation
		/// scoring, based on the definition's Unemployment flag, and CelebrityManager decides
		/// whether those points accept.
		/// </summary>
		public static bool IsTalkAboutOccupationAccept(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			TalkAboutOccupation.Definition definition = actor.CurrentInteraction.InteractionDefinition as TalkAboutOccupation.Definition;
			OccupationNames occupation = definition.Occupation;
			if (CelebrityManager.AutoRejectOccupation(actor, target) != null)
			{
				return false;
			}
			float points = 0f;
			if (definition.Unemployment)
			{
				points = CelebrityManager.GetCelebrityImpressPointsForTalkAboutUnemployment(actor, target, false);
			}
			else
			{
				points = CelebrityManager.GetCelebrityImpressPointsForTalkAboutOccupation(actor, target, occupation, false);
			}
			return CelebrityManager.DoImpressPointsTriggerAcceptingSocial(actor, target, points);
		}

		/// <summary>
		/// Together with the accept test and RejectMean, this splits every talk-about-occupation
		/// into three outcomes: accepted, rejected by a target with none of the reject-mean traits,
		/// or rejected by a target with at least one.
		/// </summary>
		public static bool IsTalkAboutOccupationRejectNice(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return !IsTalkAboutOccupationAccept(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback) && !target.TraitManager.HasAnyElement(CelebrityManager.kTraitsForRejectMean);
		}

		public static bool IsTalkAboutOccupationRejectMean(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return !IsTalkAboutOccupationAccept(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback) && target.TraitManager.HasAnyElement(CelebrityManager.kTraitsForRejectMean);
		}

		/// <summary>
		/// The name-dropped sim comes from the actor's current interaction's selected object. If
		/// that object is not a SimDescription, the social is never accepted and falls to one of
		/// the two reject tests below.
		/// </summary>
		public static bool IsNameDropAccept(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			SimDescription simDescription = actor.CurrentInteraction.GetSelectedObject() as SimDescription;
			if (simDescription != null)
			{
				float points = CelebrityManager.GetCelebrityImpressPointsForNameDrop(actor, target, simDescription, false);
				return CelebrityManager.DoImpressPointsTriggerAcceptingSocial(actor, target, points);
			}
			return false;
		}

		/// <summary>
		/// The reject split matches the occupation pair: it is nice or mean by the target's
		/// reject-mean traits, and both are false whenever the name-drop is accepted.
		/// </summary>
		public static bool IsNameDropRejectNice(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return !IsNameDropAccept(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback) && !target.TraitManager.HasAnyElement(CelebrityManager.kTraitsForRejectMean);
		}

		public static bool IsNameDropRejectMean(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return !IsNameDropAccept(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback) && target.TraitManager.HasAnyElement(CelebrityManager.kTraitsForRejectMean);
		}

		/// <summary>
		/// Same flow as the occupation test without the definition lookup: an auto-reject result
		/// fails at once, otherwise wealth impress points decide the outcome.
		/// </summary>
		public static bool IsTalkAboutWealthAccept(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (CelebrityManager.AutoRejectWealth(actor, target) != null)
			{
				return false;
			}
			float points = CelebrityManager.GetCelebrityImpressPointsForTalkAboutWealth(actor, target, false);
			return CelebrityManager.DoImpressPointsTriggerAcceptingSocial(actor, target, points);
		}

		public static bool IsTalkAboutWealthRejectNice(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return !IsTalkAboutWealthAccept(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback) && !target.TraitManager.HasAnyElement(CelebrityManager.kTraitsForRejectMean);
		}

		public static bool IsTalkAboutWealthRejectMean(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return !IsTalkAboutWealthAccept(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback) && target.TraitManager.HasAnyElement(CelebrityManager.kTraitsForRejectMean);
		}

		/// <summary>
		/// Unlike the other reject-nice tests there is no accept check here, so this holds whenever
		/// the target lacks every reject-mean trait.
		/// </summary>
		public static bool IsAskForAutographRejectNice(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return !target.TraitManager.HasAnyElement(CelebrityManager.kTraitsForRejectMean);
		}

		/// <summary>
		/// Three gates in order: the actor must be publicly disgraced, an existing relationship
		/// with positive long-term standing must exist, and the per-relationship cooldown must have
		/// passed. Only the cooldown failure shows a tooltip.
		/// </summary>
		public static bool TestDispelRumors(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (!actor.BuffManager.HasElement(BuffNames.PubliclyDisgraced))
			{
				return false;
			}
			// createIfNotFound is false, so testing never creates a relationship; a missing one
			// counts as a failure.
			Relationship relationship = actor.GetRelationship(target, createIfNotFound: false);
			if (relationship == null || !relationship.LTR.IsPositive)
			{
				return false;
			}
			// If the cooldown were 24 sim hours and 10 had passed since the last attempt on this
			// relationship, this greys the social out with the cooldown text; at 24 or more hours
			// it passes.
			if (SimClock.ElapsedTime(TimeUnit.Hours, relationship.WhenLastTriedToDispelRumor) < CelebrityManager.kDispelRumorsCooldownTimeInSimHours)
			{
				greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(CelebrityManager.LocalizeString(actor.IsFemale, "DispelRumorsCooldownFail", actor));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Shared by hang-out and date. Target and actor exclusions come first, then the path
		/// splits on whether the actor already belongs to a GroupingSituation. An actor in a group
		/// can only add the target to it, and never as a date. An actor with no group may join a
		/// same-household target's group, or start a new group unless another household member
		/// already leads one. Dates that get through then face the bad-date cooldown.
		/// </summary>
		public static bool TestLetsStartGroup(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback, bool isDate)
		{
			// The two service types are combined into one mask, so the target is excluded if
			// performing either.
			if (target.IsPerformingAnyServiceOfType(ServiceType.GrimReaper | ServiceType.Butler))
			{
				return false;
			}
			// The cast number is passed to HasOccultType as it stands; a target with that occult
			// type cannot be grouped.
			if (target.OccultManager != null && target.OccultManager.HasOccultType((OccultTypes)8192))
			{
				return false;
			}
			if (target.IsNPC && target.SimDescription.IsGhost)
			{
				return false;
			}
			// An imaginary friend that has not become real cannot join a group.
			if (OccultImaginaryFriend.TryGetOccultFromSim(target, out var imaginaryFriend) && !imaginaryFriend.IsReal)
			{
				return false;
			}
			if (ChildAndTeenUpdates.Punishment.IsSimGrounded(actor) || ChildAndTeenUpdates.Punishment.IsSimGrounded(target))
			{
				return false;
			}
			// A proprietor role on either sim blocks the social.
			if ((actor.SimDescription.HasActiveRole && actor.SimDescription.AssignedRole.Type == Role.RoleType.Proprietor) || (target.SimDescription.HasActiveRole && target.SimDescription.AssignedRole.Type == Role.RoleType.Proprietor))
			{
				return false;
			}
			GroupingSituation actorGrouping = actor.GetSituationOfType<GroupingSituation>();
			if (actorGrouping != null)
			{
				if (actorGrouping.IsSimInGroup(target))
				{
					return false;
				}
				// A loner actor whose group already holds kNumSimBeforeLonerQuits or more sims is
				// greyed out with an explanatory tooltip instead of failing silently.
				if (actor.HasTrait(TraitNames.Loner) && actorGrouping.Count >= GroupingSituation.kNumSimBeforeLonerQuits)
				{
					greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(GroupingSituation.LocalizeString("FormDisabledForLoner"));
					return false;
				}
				// A romantic group cannot grow, and a date cannot be started from inside any
				// existing group.
				if (actorGrouping.RomanticGrouping)
				{
					return false;
				}
				if (isDate)
				{
					return false;
				}
				if (!IsValidDateOrGroup(actor, target, isDate))
				{
					return false;
				}
				if (actorGrouping.MaxGroupSizedReached())
				{
					return false;
				}
			}
			else
			{
				// A same-household target's group can be joined. This path returns directly, and
				// because dates already fail here, the bad-date cooldown below is never needed on
				// it.
				if (actor.Household == target.Household)
				{
					actorGrouping = target.GetSituationOfType<GroupingSituation>();
					if (actorGrouping != null)
					{
						if (actorGrouping.RomanticGrouping || isDate)
						{
							return false;
						}
						if (!IsValidDateOrGroup(actor, target, isDate))
						{
							return false;
						}
						return !actorGrouping.MaxGroupSizedReached();
					}
				}
				Sim groupLeader = null;
				List<Sim> sims = actor.Household.Sims;
				// Finds the first other household member who leads a GroupingSituation; the loop
				// stops at that sim.
				foreach (Sim sim in sims)
				{
					if (sim != actor)
					{
						actorGrouping = sim.GetSituationOfType<GroupingSituation>();
						if (actorGrouping != null && actorGrouping.Leader == sim)
						{
							groupLeader = sim;
							break;
						}
					}
				}
				// The date validity check runs before the leader check, so an invalid date fails
				// without the "already started" tooltip.
				if (!IsValidDateOrGroup(actor, target, isDate))
				{
					return false;
				}
				if (groupLeader != null)
				{
					// The tooltip names the household member who already leads a group.
					greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(actor.IsFemale, "Gameplay/Excel/Notifications/Notifications:GroupingAlreadyStarted", groupLeader));
					return false;
				}
			}
			TraitManager traitManager = actor.TraitManager;
			// Only dates reach the cooldown. The HopelessRomantic trait or the RaspberryRomance
			// buff skips it, and so does a null trait manager.
			if (isDate && traitManager != null && !traitManager.HasElement(TraitNames.HopelessRomantic) && !actor.BuffManager.HasElement(BuffNames.RaspberryRomance))
			{
				Relationship relationship = Relationship.Get(actor, target, false);
				// With no relationship on record there is no bad-date time to compare, so the date
				// passes.
				if (relationship != null && SimClock.ElapsedTime(TimeUnit.Hours, relationship.WhenLastHadBadDate) < GroupingSituation.kBadDateCooldownTime)
				{
					greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(GroupingSituation.LocalizeString("BadDateCooldownTooltip"));
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Hang-outs always pass; dates defer to GroupingSituation.CanGoOnDate.
		/// </summary>
		private static bool IsValidDateOrGroup(Sim actor, Sim target, bool isDate)
		{
			if (isDate && !GroupingSituation.CanGoOnDate(actor, target))
			{
				return false;
			}
			return true;
		}

		public static bool TestLetsHangOut(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return TestLetsStartGroup(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback, isDate: false);
		}

		public static bool TestLetsGoOnDate(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return TestLetsStartGroup(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback, isDate: true);
		}

		/// <summary>
		/// A soft or hard reject fails acceptance. A loner target also declines when a group it
		/// would be in already has kNumSimBeforeLonerQuits or more sims. For example, with a limit
		/// of 3, an actor's group of 3 is declined.
		/// </summary>
		public static bool TestLetsHangOutAccept(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (GroupingSituation.ShouldSoftReject(actor, target) || GroupingSituation.ShouldHardReject(actor, target))
			{
				return false;
			}
			if (target.HasTrait(TraitNames.Loner))
			{
				GroupingSituation situationOfType = actor.GetSituationOfType<GroupingSituation>();
				if (situationOfType != null && situationOfType.Count >= GroupingSituation.kNumSimBeforeLonerQuits)
				{
					return false;
				}
				// The target's own group is checked only when the target is selectable.
				if (target.IsSelectable)
				{
					situationOfType = target.GetSituationOfType<GroupingSituation>();
					if (situationOfType != null && situationOfType.Count >= GroupingSituation.kNumSimBeforeLonerQuits)
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Passes whenever the hard-reject rule does not apply, so a soft reject is offered for
		/// every refusal short of a hard one.
		/// </summary>
		public static bool TestLetsHangOutSoftReject(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return !GroupingSituation.ShouldHardReject(actor, target);
		}

		/// <summary>
		/// The actor must have the RockBand skill and list the target as a band member.
		/// </summary>
		public static bool TestQuitBand(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			RockBand skill = actor.SkillManager.GetSkill<RockBand>(SkillNames.RockBand);
			return skill != null && skill.IsBandMember(target.SimDescription);
		}

		/// <summary>
		/// Household members always pass. Otherwise the actor's celebrity level minus the target's
		/// must reach RockBand.kCelebrityLevelToFormBand. For example, levels 4 and 1 give 3, so
		/// this passes when the constant is 3 or less. A target ranked above the actor gives a
		/// negative difference and fails.
		/// </summary>
		public static bool TestLHSOnAskToFormBand(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.Household == target.Household)
			{
				return true;
			}
			// The subtraction happens before the int cast, so a lower-level actor yields a
			// negative difference.
			int levelDifference = (int)(actor.CelebrityManager.Level - target.CelebrityManager.Level);
			if (levelDifference >= RockBand.kCelebrityLevelToFormBand)
			{
				return true;
			}
			return false;
		}

		public static bool TestAskToFormBand(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			SkillManager skillManager = actor.SkillManager;
			// The actor needs a level above zero in at least one of guitar, bass guitar, drums or
			// piano.
			if (skillManager.GetSkillLevel(SkillNames.Guitar) <= 0 && skillManager.GetSkillLevel(SkillNames.BassGuitar) <= 0 && skillManager.GetSkillLevel(SkillNames.Drums) <= 0 && skillManager.GetSkillLevel(SkillNames.Piano) <= 0)
			{
				return false;
			}
			if (!CanTargetBeInActorsBand(actor, target))
			{
				return false;
			}
			RockBand skill = skillManager.GetSkill<RockBand>(SkillNames.RockBand);
			// With no RockBand skill the actor has no band yet, so forming one is allowed. An
			// actor whose skill already has band info cannot form another.
			if (skill == null)
			{
				return true;
			}
			if (skill.HasBandInfo())
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// This is the reverse of forming: the actor must already have band info. The target must
		/// be eligible and not already a member. A full band greys the social out with a tooltip.
		/// </summary>
		public static bool TestAskToJoinBand(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			RockBand skill = actor.SkillManager.GetSkill<RockBand>(SkillNames.RockBand);
			if (skill == null || !skill.HasBandInfo())
			{
				return false;
			}
			if (!CanTargetBeInActorsBand(actor, target))
			{
				return false;
			}
			if (skill.IsBandMember(target.SimDescription))
			{
				return false;
			}
			if (skill.IsBandFull())
			{
				greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(RockBand.LocalizeString("FullBand"));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Passes only when the actor's RockBand skill exists and lists the target as a member.
		/// </summary>
		public static bool TestKickOutBandMember(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			RockBand skill = actor.SkillManager.GetSkill<RockBand>(SkillNames.RockBand);
			if (skill == null || !skill.IsBandMember(target.SimDescription))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Shared eligibility for forming and joining a band: both sims must share a home world,
		/// the target must not be doing either excluded service, and an imaginary friend must be
		/// real.
		/// </summary>
		private static bool CanTargetBeInActorsBand(Sim actor, Sim target)
		{
			if (actor.SimDescription.HomeWorld != target.SimDescription.HomeWorld)
			{
				return false;
			}
			if (target.IsPerformingAnyServiceOfType(ServiceType.GrimReaper | ServiceType.Butler))
			{
				return false;
			}
			if (OccultImaginaryFriend.TryGetOccultFromSim(target, out var imaginaryFriend) && !imaginaryFriend.IsReal)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// A target that still has the Admonished buff cannot be admonished again. Otherwise the
		/// Daycare active career decides whether the actor may perform this interaction.
		/// </summary>
		public static bool TestAdmonishChild(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (target.BuffManager.HasElement(BuffNames.Admonished))
			{
				return false;
			}
			return ActiveCareer.ActiveCareers.Daycare.CanSimPerformInteraction(actor, ActiveCareer.ActiveCareers.Daycare.DaycareInteractions.AdmonishChild);
		}

		/// <summary>
		/// Allowed only when Daycare permits it and the target is not selectable.
		/// </summary>
		public static bool TestJoysOfChildren(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (ActiveCareer.ActiveCareers.Daycare.CanSimPerformInteraction(actor, ActiveCareer.ActiveCareers.Daycare.DaycareInteractions.JoysOfChildren))
			{
				return !target.IsSelectable;
			}
			return false;
		}

		public static bool TestGoPlayWithOthers(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return ActiveCareer.ActiveCareers.Daycare.CanSimPerformInteraction(actor, ActiveCareer.ActiveCareers.Daycare.DaycareInteractions.GoPlay);
		}

		/// <summary>
		/// The result depends only on the target's stress test; the actor plays no part.
		/// </summary>
		public static bool TestTargetStressExit(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return target.Motives.StressInteractionTest();
		}

		/// <summary>
		/// True only for a snob or celebrity target who does not accept the named drink. For any
		/// other target both this and the accepted test are false.
		/// </summary>
		public static bool IsNameDrinkAfterForCelebrityRejected(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if ((target.HasTrait(TraitNames.Snob) || target.SimDescription.IsCelebrity) && !IsNameDrinkAfterForCelebrityAccepted(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// The named-drink check runs only when the actor has the Bartending skill; an actor
		/// without it is never accepted.
		/// </summary>
		public static bool IsNameDrinkAfterForCelebrityAccepted(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (target.HasTrait(TraitNames.Snob) || target.SimDescription.IsCelebrity)
			{
				Bartending skill = actor.SkillManager.GetSkill<Bartending>(SkillNames.Bartending);
				if (skill != null)
				{
					return skill.IsNamedDrinkAcceptableForSim(target);
				}
			}
			return false;
		}

		/// <summary>
		/// The restriction applies only while the actor's posture container is a treehouse;
		/// anywhere else the target is never treated as restricted.
		/// </summary>
		public static bool IsRestrictedFromTreehouse(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			ITreehouse treehouse = actor.Posture.Container as ITreehouse;
			if (treehouse != null)
			{
				return treehouse.IsRestricted(target);
			}
			return false;
		}

		public static bool TestBarBrawl(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Both sims must fall on the same side of the teen-or-below line, and the social fails
			// when the target's Genealogy reports the actor as parent or step-parent.
			if (actor.SimDescription.TeenOrBelow != target.SimDescription.TeenOrBelow || target.Genealogy.IsParentOrStepParent(actor.Genealogy))
			{
				return false;
			}
			// Brawls need a nightlife venue. Autonomous brawls happen only at dive bars, while
			// directed brawls are allowed at any nightlife venue.
			if (target.LotCurrent != null && Bartending.IsVenueNightlifeVenue(target.LotCurrent.GetMetaAutonomyType))
			{
				if (isAutonomous)
				{
					return Bartending.IsVenueDiveBar(target.LotCurrent.GetMetaAutonomyType);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Residential lots always pass; other lots must be an open venue. The target's current lot
		/// is used without a null check.
		/// </summary>
		public static bool TestOrderADrinkFor(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (!target.LotCurrent.IsResidentialLot)
			{
				return target.LotCurrent.IsOpenVenue();
			}
			return true;
		}

		/// <summary>
		/// Both sims must be on the same lot and neither may already be in a skinny-dipping
		/// posture. Both outfits must allow it, and the target must not be visibly pregnant. At
		/// least one pool on the lot must be a place where the actor can skinny dip.
		/// </summary>
		public static bool TestAskToGoSkinnyDipping(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.LotCurrent != target.LotCurrent)
			{
				return false;
			}
			if (target.Posture is ISkinnyDippingPosture || actor.Posture is ISkinnyDippingPosture)
			{
				return false;
			}
			// The outfit checks receive the tooltip reference, so they can supply their own
			// greyed-out text.
			if (!Pool.SimOutfitSupportsSkinnyDipping(actor, ref greyedOutTooltipCallback) || !Pool.SimOutfitSupportsSkinnyDipping(target, ref greyedOutTooltipCallback))
			{
				return false;
			}
			if (target.SimDescription.IsVisuallyPregnant)
			{
				greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(target.IsFemale, "Gameplay/Actors/Sim:PregnantFailure"));
				return false;
			}
			Pool[] objects = actor.LotCurrent.GetObjects<Pool>();
			// The first pool whose position passes the location check makes the test succeed; if
			// none do, it fails.
			foreach (Pool pool in objects)
			{
				if (Pool.CanSkinnyDipAtLocation(actor, pool.Position, ref greyedOutTooltipCallback))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The target must be a vampire. A vampire actor may ask only when insane. A non-vampire
		/// actor must know a vampire: a vampire in the household, or any relationship whose liking
		/// is at least 75.
		/// </summary>
		public static bool TestAskIfVampire(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (!target.SimDescription.IsVampire)
			{
				return false;
			}
			if (actor.SimDescription.IsVampire)
			{
				return actor.TraitManager.HasAnyElement(new TraitNames[1] { TraitNames.Insane });
			}
			List<Sim> sims = actor.Household.Sims;
			foreach (Sim sim in sims)
			{
				if (sim.SimDescription.IsVampire)
				{
					return true;
				}
			}
			foreach (Relationship relationship in Relationship.GetRelationships(actor))
			{
				// Relationships with liking below 75 are skipped; for example, 80 with a vampire
				// returns true, while 74.9 never does.
				if (relationship.LTR.Liking < 75f)
				{
					continue;
				}
				SimDescription otherSimDescription = relationship.GetOtherSimDescription(actor.SimDescription);
				if (otherSimDescription != null && otherSimDescription.IsVampire)
				{
					return true;
				}
			}
			return false;
		}

		public static bool TestVampireDrink(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Selectable actors never choose this autonomously, and the social fails when
			// OccultVampire says the target cannot provide plasma. A genie target also gets the
			// genie tooltip.
			if ((isAutonomous && actor.IsSelectable) || !OccultVampire.CanSimProvidePlasma(actor, target, false))
			{
				if (target.SimDescription.IsGenie)
				{
					greyedOutTooltipCallback = () => Localization.LocalizeString("Gameplay/ActorSystems/OccultGenie/MakeWish:GenieNoPlasma");
				}
				return false;
			}
			return true;
		}

		public static bool TestAskToTurn(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// A vampire genie or plant sim target is refused with the genie tooltip. Otherwise a
			// vampire target may be asked when the actor can become a vampire and lacks the
			// VampireBite buff.
			if (target.SimDescription.IsVampire && (target.SimDescription.IsGenie || target.SimDescription.IsPlantSim))
			{
				greyedOutTooltipCallback = () => Localization.LocalizeString("Gameplay/ActorSystems/OccultGenie/MakeWish:GenieNoPlasma");
				return false;
			}
			if (target.SimDescription.IsVampire && OccultVampire.CanBecomeVampire(actor.SimDescription, true))
			{
				return !actor.BuffManager.HasElement(BuffNames.VampireBite);
			}
			return false;
		}

		public static bool TestVampireOfferToTurn(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// This mirrors TestAskToTurn with the roles swapped: the actor is the vampire and the
			// target is checked. Here the tooltip is set only for a genie target.
			if (actor.SimDescription.IsVampire && (target.SimDescription.IsGenie || target.SimDescription.IsPlantSim))
			{
				if (target.SimDescription.IsGenie)
				{
					greyedOutTooltipCallback = () => Localization.LocalizeString("Gameplay/ActorSystems/OccultGenie/MakeWish:GenieNoPlasma");
				}
				return false;
			}
			if (actor.SimDescription.IsVampire && OccultVampire.CanBecomeVampire(target.SimDescription, true))
			{
				return !target.BuffManager.HasElement(BuffNames.VampireBite);
			}
			return false;
		}

		/// <summary>
		/// This and VampireCannotTurnSim test the same crowd check with opposite results, so for
		/// any given state exactly one of them is true.
		/// </summary>
		public static bool VampireCanTurnSim(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (OccultVampire.AskToTurnTooManySimsCloseBy(actor, target))
			{
				return false;
			}
			return true;
		}

		public static bool VampireCannotTurnSim(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (!OccultVampire.AskToTurnTooManySimsCloseBy(actor, target))
			{
				return false;
			}
			return true;
		}
	}
}
