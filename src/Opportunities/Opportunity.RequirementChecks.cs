/*
 * Decides whether one requirement entry from an opportunity's shared data holds for a given sim.
 * It switches on the requirement's type and reads mGuid, mData, mMinLevel and mMaxLevel
 * differently in each case. Before the switch it looks through the opportunity's EventList for a
 * relationship-LTR-changed event, and most relationship searches receive the long-term
 * relationship value found there. The checks query the sim's occupation, skills, traits, buffs,
 * social component and household, or scan every lot and rabbit hole in the world. A case either
 * returns directly or breaks, and a break or an unlisted type ends in false.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3;
using Sims3.Gameplay;
using Sims3.UI;
using Sims3.SimIFace.CAS;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Sims3.UI.CAS;
using Sims3.UI.GameEntry;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Moving;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.ObjectComponents;
using static Sims3.Gameplay.Objects.BookData;

namespace Sims3.Gameplay.Opportunities
{
	public partial class Opportunity : IHasGuid<OpportunityNames>, IPersistPostLoad
	{
		/// <summary>
		/// Returns true when the sim meets this one requirement. The data argument is read only by
		/// the rock band case, which compares it with what other band members have active or have
		/// completed.
		/// </summary>
		private bool CheckRequirement(Opportunity.OpportunitySharedData.RequirementInfo requirement, Sim s, Opportunity.OpportunitySharedData data)
		{
			ulong mGuid;
			int skillLevel;
			// Stays at its default value when EventList has no LTR-changed event. When there are
			// several, the loop's break means only the first one sets it.
			LongTermRelationshipTypes ltr = default(LongTermRelationshipTypes);
			foreach (Opportunity.OpportunitySharedData.EventInfo item in EventList)
			{
				if (item.mEventId == EventTypeId.kRelationshipLTRChanged)
				{
					ltr = Relationship.GetLtrEnumValue(item.mData);
					break;
				}
			}
			switch (requirement.mType)
			{
			case RequirementType.Career:
			{
				// mGuid is read as an occupation id. The level range includes both ends: with min
				// 3 and max 5, level 5 passes, while level 6 breaks and falls through to false.
				OccupationNames chkNm = (OccupationNames)requirement.mGuid;
				Occupation occupation = s.Occupation;
				if (occupation != null && occupation.Guid == chkNm)
				{
					int level = occupation.Level;
					if (level >= requirement.mMinLevel && level <= requirement.mMaxLevel)
					{
						return true;
					}
				}
				break;
			}
			case RequirementType.Skill:
				// mGuid is a scratch copy that several cases reuse, each casting it to its own
				// enum.
				mGuid = requirement.mGuid;
				skillLevel = s.SkillManager.GetSkillLevel((SkillNames)mGuid);
				if (skillLevel >= requirement.mMinLevel && skillLevel <= requirement.mMaxLevel)
				{
					return true;
				}
				break;
			case RequirementType.Trait:
			{
				mGuid = requirement.mGuid;
				bool hasTrait = s.TraitManager.HasElement((TraitNames)mGuid);
				// Passes whenever having the trait matches MustHaveTrait. With MustHaveTrait
				// false, a sim that lacks the trait passes and a sim that has it fails.
				if ((hasTrait && requirement.MustHaveTrait) || (!hasTrait && !requirement.MustHaveTrait))
				{
					return true;
				}
				break;
			}
			case RequirementType.WorldHasRabbitHoleType:
			{
				List<RabbitHole> rabbitHoles = RabbitHole.GetRabbitHolesOfType((RabbitHoleType)requirement.mGuid);
				// The sim's own workplace is taken out of the candidates, so if that workplace is
				// the only rabbit hole of the type, the count drops to 0 and the check fails. An
				// unemployed sim does not take this branch and goes on to the later conditions.
				if (requirement.mData == "NotWorkplace" && s.Occupation != null)
				{
					if (rabbitHoles.Contains(s.Occupation.CareerLoc.Owner))
					{
						rabbitHoles.Remove(s.Occupation.CareerLoc.Owner);
					}
				}
				else if (requirement.mData == "University")
				{
					rabbitHoles.RemoveAll(IsNotUniversityRabbitHole);
				}
				else if (requirement.mGuid == 7 && !string.IsNullOrEmpty(requirement.mData))
				{
					rabbitHoles.RemoveAll(delegate(RabbitHole r)
					{
						if (r.GetType().Name != requirement.mData)
						{
							return true;
						}
						return false;
					});
				}
				// True when at least one rabbit hole is left after filtering.
				return rabbitHoles.Count > 0;
			}
			case RequirementType.LearnableRecipeExists:
			{
				// Passes only when the sim has the Cooking skill and a next recipe book is
				// available to it.
				Cooking cooking = s.SkillManager.GetElement(SkillNames.Cooking) as Cooking;
				if (cooking != null && cooking.GetNextRecipeBook() != null)
				{
					return true;
				}
				return false;
			}
			// Each of these cases calls FindSimOfRelationshipType with a different relationship
			// kind and the ltr found above, and passes as soon as any matching sim is found.
			case RequirementType.HasAcquaintanceOrHigher:
				return s.SocialComponent.FindSimOfRelationshipType(OpportunityRelationshipTypes.Acquaintance, null, ltr) != null;
			case RequirementType.HasGhostAcquaintanceOrHigher:
				return s.SocialComponent.FindSimOfRelationshipType(OpportunityRelationshipTypes.GhostAcquaintance, null, ltr) != null;
			case RequirementType.HasYAAcquaintanceOrHigher:
				return s.SocialComponent.FindSimOfRelationshipType(OpportunityRelationshipTypes.YoungAdultAcquaintance, null, ltr) != null;
			case RequirementType.HasNonFriendCoworker:
				return s.SocialComponent.FindSimOfRelationshipType(OpportunityRelationshipTypes.NonFriendCoworker, null, ltr) != null;
			case RequirementType.HasProprietorAtGig:
				// The gig's mData is passed as the search's only extra argument.
				return s.SocialComponent.FindSimOfRelationshipType(OpportunityRelationshipTypes.GigProprietor, new object[] { requirement.mData }, ltr) != null;
			case RequirementType.WorldHasCelebrityThatIsNotAFriend:
				return s.SocialComponent.FindSimOfRelationshipType(OpportunityRelationshipTypes.CelebrityAcquaintance, null, ltr) != null;
			case RequirementType.WorldHasPregnantSim:
				return s.SocialComponent.FindSimOfRelationshipType(OpportunityRelationshipTypes.WorldPregnantSim, null, ltr) != null;
			case RequirementType.WorldHasMaleSimWithGirlfriend:
				// These two searches also filter by gender and pass an extra true flag.
				return s.SocialComponent.FindSimOfRelationshipType(OpportunityRelationshipTypes.WorldMaleSimWithGirlfriend, null, ltr, null, CASAgeGenderFlags.Male, true) != null;
			case RequirementType.WorldHasFemaleSimWithBoyfriend:
				return s.SocialComponent.FindSimOfRelationshipType(OpportunityRelationshipTypes.WorldFemaleSimWithBoyfriend, null, ltr, null, CASAgeGenderFlags.Female, true) != null;
			case RequirementType.HasObjectOnHomeLot:
				if (s.LotHome != null)
				{
					// mData must be a type name that Type.GetType can resolve. An unknown name
					// gives null and the case returns false, as does a sim with no home lot.
					Type type = Type.GetType(requirement.mData);
					if (type != null)
					{
						return Queries.CountObjects(type, s.LotHome.LotId) > 0u;
					}
				}
				return false;
			case RequirementType.WorldHasLotWith:
			{
				Type objectType = Type.GetType(requirement.mData);
				if (objectType != null)
				{
					foreach (Lot lotWithObject in LotManager.AllLots)
					{
						// Counts a lot only when it is a community lot that is not an active
						// career location and holds at least one object of the type.
						if (lotWithObject.IsCommunityLot && !Occupation.IsLotAnActiveCareerLocation(lotWithObject) && Queries.CountObjects(objectType, lotWithObject.LotId) > 0)
						{
							return true;
						}
					}
				}
				return false;
			}
			case RequirementType.WorldHasCommunityLot:
				// Returns on the first community lot found, and returns false when the world has
				// none.
				foreach (Lot communityLot in LotManager.AllLots)
				{
					if (communityLot.IsCommunityLot)
					{
						return true;
					}
				}
				return false;
			case RequirementType.WorldHasCommunityLotType:
			case RequirementType.WorldHasCommunityLotTypeForGig:
			case RequirementType.WorldHasCommunityLotTypeForGigWithBartender:
			case RequirementType.WorldHasCommunityLotTypeForGigWithProprietor:
			{
				string[] args;
				// Data that cannot be split breaks to the final false. Venue names that do not
				// parse are skipped. If none parse, the list stays empty, no lot can match, and
				// the result is false.
				if (!ParserFunctions.ParseCommaSeparatedString(requirement.mData, out args))
				{
					break;
				}
				List<MetaAutonomyVenueType> venueTypes = new List<MetaAutonomyVenueType>();
				foreach (string venueName in args)
				{
					MetaAutonomyVenueType venueType;
					if (ParserFunctions.TryParseEnum(venueName, out venueType, MetaAutonomyVenueType.None))
					{
						venueTypes.Add(venueType);
					}
				}
				// The flags follow from the type. The plain lot type needs nothing extra. ForGig
				// needs instruments. WithBartender needs instruments and a bartender.
				// WithProprietor needs a proprietor but no instruments.
				bool isGig = requirement.mType != RequirementType.WorldHasCommunityLotType;
				bool needsInstruments = isGig && requirement.mType != RequirementType.WorldHasCommunityLotTypeForGigWithProprietor;
				bool needsBartender = requirement.mType == RequirementType.WorldHasCommunityLotTypeForGigWithBartender;
				bool needsProprietor = requirement.mType == RequirementType.WorldHasCommunityLotTypeForGigWithProprietor;
				{
					foreach (Lot venueLot in LotManager.AllLots)
					{
						if (venueLot.IsCommunityLot && venueTypes.Contains(venueLot.GetMetaAutonomyVenueType()))
						{
							// A gig venue with fewer than four band instruments is skipped, and
							// the loop moves to the next lot.
							if (needsInstruments && venueLot.CountObjects<IBandInstrument>() < 4)
							{
								continue;
							}
							if (needsBartender)
							{
								bool hasBartender = false;
								{
									// A bartender counts only when a bar role giver has a current
									// role that a sim is actually filling.
									foreach (IRoleGiver roleGiver in venueLot.GetObjects<IRoleGiver>())
									{
										if (roleGiver is IBarAdvanced)
										{
											Role currentRole = roleGiver.CurrentRole;
											if (currentRole != null && currentRole.SimInRole != null)
											{
												hasBartender = true;
												break;
											}
										}
									}
									if (!hasBartender)
									{
										continue;
									}
								}
							}
							if (needsProprietor)
							{
								bool hasProprietor = false;
								{
									// The same occupied-role test is applied to show controllers
									// to find a proprietor.
									foreach (IRoleGiver showRoleGiver in venueLot.GetObjects<IRoleGiver>())
									{
										if (showRoleGiver is IShowController)
										{
											Role currentRole2 = showRoleGiver.CurrentRole;
											if (currentRole2 != null && currentRole2.SimInRole != null)
											{
												hasProprietor = true;
												break;
											}
										}
									}
									if (!hasProprietor)
									{
										continue;
									}
								}
							}
							// The first lot that passes every required check ends the search with
							// true.
							return true;
						}
					}
					return false;
				}
			}
			case RequirementType.KnowsRecipe:
			{
				Cooking cooking2 = s.SkillManager.GetElement(SkillNames.Cooking) as Cooking;
				// True only when the sim has the Cooking skill and mData is among its known
				// recipes.
				return cooking2 != null && cooking2.KnownRecipes.Contains(requirement.mData);
			}
			case RequirementType.HasStrangers:
			{
				SocialComponent socialComponent = s.SocialComponent;
				OpportunityRelationshipTypes relationType = OpportunityRelationshipTypes.Stranger;
				mGuid = requirement.mGuid;
				// mGuid is passed as an int and mData, min and max are passed as strings. The case
				// succeeds when at least mMinLevel sims are found: with min 2, finding one
				// stranger fails.
				return socialComponent.FindSimsOfRelationshipType(relationType, (int)mGuid, new object[] { requirement.mData, requirement.mMinLevel.ToString(), requirement.mMaxLevel.ToString() }, ltr, null).Count >= requirement.mMinLevel;
			}
			case RequirementType.HasNonHouseholdAdultSims:
				// mMinLevel serves both as the count passed to the search and as the threshold the
				// result must reach.
				return s.SocialComponent.FindSimsOfRelationshipType(OpportunityRelationshipTypes.TargetSimToRelateTo, requirement.mMinLevel, null, ltr, null).Count >= requirement.mMinLevel;
			case RequirementType.WorldHasInvitableSimInCareer:
				// Finds a sim in the career that mGuid names, filtered by the given predicate,
				// here invitability.
				return OpportunityManager.FindSimInCareer(requirement.mGuid, s, OpportunityManager.IsInvitable, ltr) != null;
			case RequirementType.WorldHasSimInCareer:
				return true;
			case RequirementType.WorldHasSkillTutorableSimInCareer:
				return OpportunityManager.FindSimInCareer(requirement.mGuid, s, OpportunityManager.IsSkillTutorable, ltr) != null;
			case RequirementType.WorldHasStrangerInCareer:
				return true;
			case RequirementType.HasInvitableCoworker:
				return s.SocialComponent.FindSimsOfRelationshipType(OpportunityRelationshipTypes.Coworker, requirement.mMinLevel, null, ltr, null).Count >= requirement.mMinLevel;
			case RequirementType.HasGrade:
				// The grade must equal mMinLevel exactly; mMaxLevel is not read. A sim with no
				// School fails.
				return s.School != null && requirement.mMinLevel == (int)s.School.CurrentGrade();
			case RequirementType.HasChildOrTeenAcquaintanceOrHigher:
				// These two searches use the shorter overload and do not pass the ltr value.
				return s.SocialComponent.FindSimOfRelationshipType(OpportunityRelationshipTypes.TeenAcquaintance) != null;
			case RequirementType.HasChild:
				return s.SocialComponent.FindSimOfRelationshipType(OpportunityRelationshipTypes.Child) != null;
			case RequirementType.HasPlanted:
			{
				Gardening gardening = s.SkillManager.GetElement(SkillNames.Gardening) as Gardening;
				return gardening != null && gardening.HasPlanted(requirement.mData);
			}
			case RequirementType.HasWrittenXBooksOfGenre:
			{
				BookGenres genre = BookGenres.None;
				// When mData does not parse as a genre, the case breaks and the result is false.
				// Otherwise the sim's completed writings in that genre must number at least
				// mMinLevel.
				if (ParserFunctions.TryParseEnum(requirement.mData, out genre, BookGenres.None))
				{
					return Writing.NumCompleteWritingsOfGenre(s, genre) >= requirement.mMinLevel;
				}
				break;
			}
			case RequirementType.IsElder:
				return s.SimDescription.Elder;
			case RequirementType.OpportunityNotComplete:
				// mGuid is read as an opportunity id, and the check is inverted so that it passes
				// while that opportunity has not been completed.
				return !s.OpportunityManager.HasCompletedOpportunity((OpportunityNames)requirement.mGuid);
			case RequirementType.OpportunityComplete:
				return s.OpportunityManager.HasCompletedOpportunity((OpportunityNames)requirement.mGuid);
			case RequirementType.CanWriteGenre:
			{
				BookGenres genre = BookGenres.None;
				if (ParserFunctions.TryParseEnum(requirement.mData, out genre, BookGenres.None))
				{
					return Writing.CanWriteGenre(s, genre);
				}
				break;
			}
			case RequirementType.WorldHasSpecificSim:
				// Unlike the other searches, this one passes a default long-term relationship
				// value instead of ltr.
				return s.SocialComponent.FindSimOfRelationshipType(OpportunityRelationshipTypes.SpecificSim, new object[] { requirement.mData }, default(LongTermRelationshipTypes)) != null;
			case RequirementType.HasHighRelationshipWithDeadSim:
			{
				Household household = s.Household;
				// A full household fails at once, before any relationships are scanned.
				if (household.IsFull)
				{
					return false;
				}
				{
					foreach (Relationship relationship in s.SocialComponent.Relationships)
					{
						// A relationship counts only if its liking is at least the ghost-restore
						// threshold and the other sim has a death style other than None.
						if (relationship.LTR.Liking < Sim.kMinRelationshipToRestoreGhost)
						{
							continue;
						}
						SimDescription otherSimDescription = relationship.GetOtherSimDescription(s.SimDescription);
						if (otherSimDescription == null || otherSimDescription.DeathStyle == SimDescription.DeathType.None)
						{
							continue;
						}
						Urnstone urnstone = Urnstone.FindGhostsGrave(otherSimDescription);
						// The dead sim also needs a grave that can become playable, must not
						// already be a playable ghost, and must be of a species the household can
						// add.
						if (urnstone != null && urnstone.CanBecomePlayable && !otherSimDescription.IsPlayableGhost && household.CanAddSpeciesToHousehold(otherSimDescription.Species))
						{
							return true;
						}
					}
					return false;
				}
			}
			case RequirementType.Unemployed:
				return s.Occupation == null;
			case RequirementType.NotInCareer:
			{
				OccupationNames occupationNames = (OccupationNames)requirement.mGuid;
				// Passes when the sim is unemployed or has an occupation other than the one mGuid
				// names.
				return s.Occupation == null || s.Occupation.Guid != occupationNames;
			}
			case RequirementType.HasVacationLocal:
				// Built the same way as the stranger search: the count of vacationing sims found
				// must reach mMinLevel.
				return s.SocialComponent.FindSimsOfRelationshipType(OpportunityRelationshipTypes.Vacationing, (int)requirement.mGuid, new object[] { requirement.mData, requirement.mMinLevel.ToString(), requirement.mMaxLevel.ToString() }, ltr, null).Count >= requirement.mMinLevel;
			case RequirementType.WorldHasSimInRole:
				// The role type from mGuid is passed as its enum name string, together with mData.
				return s.SocialComponent.FindSimOfRelationshipType(OpportunityRelationshipTypes.SimInRoleType, new object[] { ((Role.RoleType)requirement.mGuid).ToString(), requirement.mData }, ltr) != null;
			case RequirementType.HasSingleSim:
				return s.SocialComponent.FindSimOfRelationshipType(OpportunityRelationshipTypes.Single, null, ltr) != null;
			case RequirementType.WorldHasSimOnSpecificLot:
				return s.SocialComponent.FindSimOfRelationshipType(OpportunityRelationshipTypes.SimOnSpecificLot, new object[] { requirement.mData }, ltr) != null;
			case RequirementType.WorldHasEmptyTreasureSpawner:
				// mData is the key into AdventureKeys. A missing key, or an object without a
				// treasure component, breaks to false. Otherwise the case passes when the spawner
				// holds no adventure treasure.
				if (AdventureComponent.AdventureKeys.TryGetValue(requirement.mData, out var treasureKey))
				{
					GameObject gameObject = treasureKey.ObjectFromId<GameObject>();
					if (gameObject.TreasureComponent != null)
					{
						return !gameObject.TreasureComponent.HasAdventureTreasure();
					}
				}
				break;
			case RequirementType.VisaLevel:
			{
				mGuid = requirement.mGuid;
				// The world defaults to the current one. A non-empty mData names another world,
				// and when it does not parse, TryParseEnum's fallback keeps the current world.
				// With mGuid 2, a visa level of 3 passes.
				WorldName world = GameUtils.GetCurrentWorld();
				if (!string.IsNullOrEmpty(requirement.mData))
				{
					ParserFunctions.TryParseEnum(requirement.mData, out world, GameUtils.GetCurrentWorld());
				}
				return s.VisaManager.GetVisaLevel(world) >= (int)mGuid;
			}
			case RequirementType.HasBuff:
			{
				mGuid = requirement.mGuid;
				BuffNames buffName = (BuffNames)mGuid;
				return s.BuffManager.HasElement(buffName);
			}
			case RequirementType.KnowsInvention:
			{
				InventingSkill inventingSkill = s.SkillManager.GetElement(SkillNames.Inventing) as InventingSkill;
				// An empty mData, or a sim without the Inventing skill, breaks to false.
				if (inventingSkill != null && !string.IsNullOrEmpty(requirement.mData))
				{
					return inventingSkill.KnownInventions.Contains(requirement.mData);
				}
				break;
			}
			case RequirementType.KnowsSculpture:
			{
				SculptingSkill sculptingSkill = s.SkillManager.GetElement(SkillNames.Sculpting) as SculptingSkill;
				if (sculptingSkill != null)
				{
					return sculptingSkill.DoesKnowSculpture(requirement.mData);
				}
				break;
			}
			case RequirementType.Celebrity:
			{
				uint level = s.CelebrityManager.Level;
				// The uint celebrity level is widened to long so it can be compared with the
				// range. Both ends are inclusive.
				if ((long)level >= requirement.mMinLevel && (long)level <= requirement.mMaxLevel)
				{
					return true;
				}
				break;
			}
			case RequirementType.HasActiveRockBand:
			case RequirementType.HasCompletedNGigs:
			{
				RockBand skill = s.SkillManager.GetSkill<RockBand>(SkillNames.RockBand);
				// A sim without the RockBand skill or without band info fails both band cases.
				if (skill == null || !skill.HasBandInfo())
				{
					return false;
				}
				if (requirement.mType == RequirementType.HasActiveRockBand)
				{
					// The check fails if any band member that has a created sim already has this
					// same opportunity active in its category. For Never and OncePerHousehold
					// repeatability it also fails if any such member has completed it. Members
					// with no created sim or no manager are skipped.
					foreach (SimDescription bandMember in skill.GetBandMembers())
					{
						Sim createdSim = bandMember.CreatedSim;
						if (createdSim == null)
						{
							continue;
						}
						OpportunityManager opportunityManager = createdSim.OpportunityManager;
						if (opportunityManager == null)
						{
							continue;
						}
						Opportunity activeOpportunity = opportunityManager.GetActiveOpportunity(OpportunityTypeAsCategory(data.mOpportunityType));
						if (activeOpportunity != null && activeOpportunity.Guid == data.mGuid)
						{
							return false;
						}
						switch (data.mRepeatLevel)
						{
						case Repeatability.Never:
						case Repeatability.OncePerHousehold:
							if (opportunityManager.HasCompletedOpportunity(data.mGuid))
							{
								return false;
							}
							break;
						}
					}
					return true;
				}
				int totalGigsPlayed = skill.GetTotalGigsPlayed();
				// For HasCompletedNGigs the total gigs played must lie within min to max,
				// inclusive.
				return requirement.mMinLevel <= totalGigsPlayed && totalGigsPlayed <= requirement.mMaxLevel;
			}
			case RequirementType.QualifiesForImaginaryFriendPotion:
			{
				// The sim needs a doll with a live form, and its relationship liking with that
				// form must reach the threshold for turning the friend real.
				IImaginaryDoll dollForSim = OccultImaginaryFriend.GetDollForSim(s);
				if (dollForSim == null)
				{
					return false;
				}
				SimDescription liveFormSimDescription = dollForSim.GetLiveFormSimDescription();
				if (liveFormSimDescription == null)
				{
					return false;
				}
				Relationship relationship = Relationship.Get(s.SimDescription, liveFormSimDescription, false);
				if (relationship == null || relationship.CurrentLTRLiking < OccultImaginaryFriend.kRelationshipThresholdBeforeCanTurnFriendReal)
				{
					return false;
				}
				return true;
			}
			case RequirementType.QualifiesForImaginaryFriendOffspring:
			{
				// The sim's imaginary friend occult must exist and be real, and there must be at
				// least one valid partner. A null or empty partner list fails.
				if (!OccultImaginaryFriend.TryGetOccultFromSim(s, out var occultIF))
				{
					return false;
				}
				if (!occultIF.IsReal)
				{
					return false;
				}
				List<Sim> validPartnersForCreatingOffspring = OccultImaginaryFriend.GetValidPartnersForCreatingOffspring(s);
				if (validPartnersForCreatingOffspring == null || validPartnersForCreatingOffspring.Count == 0)
				{
					return false;
				}
				return true;
			}
			case RequirementType.HasPet:
			{
				// Looks at the active household, not the sim's own household. mGuid is read as
				// age-gender-species flags.
				Household activeHousehold = Household.ActiveHousehold;
				CASAGSAvailabilityFlags ageGender = (CASAGSAvailabilityFlags)requirement.mGuid;
				if (activeHousehold == null || activeHousehold.GetSimsOfType(ageGender).Count == 0)
				{
					return false;
				}
				return true;
			}
			case RequirementType.HasDegree:
				// When either the career manager or the degree manager is missing, the case breaks
				// to false.
				if (s.CareerManager != null && s.CareerManager.DegreeManager != null)
				{
					return s.CareerManager.DegreeManager.HasCompletedDegree((AcademicDegreeNames)requirement.mGuid);
				}
				break;
			case RequirementType.DegreeProgess:
			{
				AcademicCareer occupationAsAcademicCareer = s.OccupationAsAcademicCareer;
				if (occupationAsAcademicCareer != null)
				{
					// The percentage is divided by 100, so min and max are fractions. A grade of
					// 85 becomes 0.85 and passes a range of 0.8 to 1.
					float gradeFraction = occupationAsAcademicCareer.GetGradeAsPercentage() / 100f;
					if (gradeFraction >= requirement.mMinLevel && gradeFraction <= requirement.mMaxLevel)
					{
						return true;
					}
				}
				return false;
			}
			case RequirementType.InMajor:
			{
				AcademicCareer occupationAsAcademicCareer2 = s.OccupationAsAcademicCareer;
				if (occupationAsAcademicCareer2 != null)
				{
					AcademicDegree degreeInformation = occupationAsAcademicCareer2.DegreeInformation;
					// The degree name and mGuid are compared as long. Degree progress must fall
					// within min to max, inclusive.
					if (degreeInformation != null && (long)degreeInformation.AcademicDegreeName == (long)requirement.mGuid && degreeInformation.Progress >= requirement.mMinLevel && degreeInformation.Progress <= requirement.mMaxLevel)
					{
						return true;
					}
				}
				return false;
			}
			case RequirementType.CanChangeOutfit:
				// Either the occult manager or the buff manager can block outfit changes. When
				// neither exists or blocks, the case passes.
				if (s.OccultManager != null && s.OccultManager.DisallowClothesChange())
				{
					return false;
				}
				if (s.BuffManager != null && s.BuffManager.DisallowClothesChange())
				{
					return false;
				}
				return true;
			case RequirementType.NotPregnant:
				return !s.SimDescription.IsPregnant;
			case RequirementType.HasTimeTraveler:
			{
				SocialComponent socialComponent = s.SocialComponent;
				OpportunityRelationshipTypes relationType = OpportunityRelationshipTypes.TimeTraveler;
				mGuid = requirement.mGuid;
				return socialComponent.FindSimsOfRelationshipType(relationType, (int)mGuid, new object[] { requirement.mData, requirement.mMinLevel.ToString(), requirement.mMaxLevel.ToString() }, ltr, null).Count >= requirement.mMinLevel;
			}
			case RequirementType.CanLearnHarpSong:
			{
				LaserHarpSkill laserHarpSkill = s.SkillManager.GetElement(SkillNames.LaserHarp) as LaserHarpSkill;
				// Passes when the sim has no LaserHarp skill, or when sheet music it does not know
				// yet exists.
				if (laserHarpSkill == null || laserHarpSkill.UnknownSheetMusicExists())
				{
					return true;
				}
				return false;
			}
			case RequirementType.IsInRainbowWorld:
				// Both world-state cases require the Rainbow world type plus a matching future
				// state. IsInFuture checks only the world type.
				return GameUtils.GetCurrentWorldType() == WorldType.Rainbow && TimeTravel.CauseEffectService.CurrentFutureWorldState == CauseEffectWorldState.Rainbow;
			case RequirementType.IsInDystopiaWorld:
				return GameUtils.GetCurrentWorldType() == WorldType.Rainbow && TimeTravel.CauseEffectService.CurrentFutureWorldState == CauseEffectWorldState.Dystopia;
			case RequirementType.IsInFuture:
				return GameUtils.GetCurrentWorldType() == WorldType.Rainbow;
			case RequirementType.IsNotServoBot:
				return !s.IsEP11Bot;
			case RequirementType.IsBotMechanic:
				// The sim must hold the BotArena occupation in its career manager and be on the
				// mechanic branch.
				if (s.CareerManager != null && s.CareerManager.HasElement((ulong)OccupationNames.BotArena))
				{
					Occupation element = s.CareerManager.GetElement(OccupationNames.BotArena);
					return (element as BotArenaCareer).IsMechanicBranch();
				}
				return false;
			case RequirementType.IsSpaceExplorer:
				// Only a current Astronomer occupation qualifies, and the outcome depends on
				// whether light travel to SimulonV is possible.
				if (s.CareerManager != null && s.CareerManager.Occupation is Astronomer)
				{
					Occupation occupation2 = s.CareerManager.Occupation;
					return (occupation2 as Astronomer).CanPerformLightTravelToSimulonV();
				}
				return false;
			}
			// Reached by every case that breaks and by any requirement type the switch does not
			// list.
			return false;
		}
	}
}
