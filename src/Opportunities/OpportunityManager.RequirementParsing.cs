/*
 * Turns the comma-separated text of an opportunity's XmlDbRow into listener descriptors
 * (EventInfo) and requirement descriptors (RequirementInfo). ParseOneEvent trims one tokenised
 * event entry and chooses a branch by its event id, or by a keyword or number in the second token.
 * It sets the guid, data, listener type, target type or delegate, and for some forms swaps in a
 * subclass instance. ParseDelegatePair resolves a public static method by reflection for those
 * entries. ParseRequirements reads each requirement column, dispatches on the first token to a
 * per-type parser and keeps only non-null results. The visa parser reads sDictionary, so the
 * opportunity should already be registered there when its requirements are parsed.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Collections; // for NonGeneric ArrayLists
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Visa;
using Sims3.SimIFace;
using Sims3.UI.Hud;
using Sims3.Metadata;
using Type = System.Type;
using ArrayList = System.Collections.ArrayList;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.Objects.Entertainment;
using Sims3.UI;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.SimIFace.BuildBuy;

namespace Sims3.Gameplay.Opportunities
{
	public partial class OpportunityManager : GenericManager<OpportunityNames, Opportunity, Opportunity>
	{
		/// <summary>
		/// Builds one event descriptor from an already split entry whose first token names the
		/// EventTypeId. The entry must hold at least that token, or entry[0] throws. Branches are
		/// tested in order, so an event id with its own branch never reaches the generic keyword
		/// and numeric forms further down.
		/// </summary>
		private static Opportunity.OpportunitySharedData.EventInfo ParseOneEvent(List<string> entry, XmlDbRow dr,
			OpportunityNames opportunityName)
		{
			// trim all entries first
			for (int i = 0; i < entry.Count; i++)
			{
				// Trims in place, so the caller's list also ends up holding trimmed tokens; every
				// later comparison depends on there being no stray spaces.
				entry[i] = entry[i].Trim();
			}
				
			Opportunity.OpportunitySharedData.EventInfo eventInfo = new Opportunity.OpportunitySharedData.EventInfo();
			// Parsing ignores case, and kEventNone is passed as the fallback; the branch chain
			// below runs on whatever value ends up in mEventId.
			bool temp = ParserFunctions.TryParseEnum<EventTypeId>(entry[0], out eventInfo.mEventId, EventTypeId.kEventNone, true);
			
			// Shared scratch value for the int.TryParse checks in the alchemy branch and the
			// generic numeric branch.
			int tempGuid = 0;
			
			if (eventInfo.mEventId == EventTypeId.kSkillLevelUp)
			{
				// first parameter is skillnames, parse them here
				SkillNames skName;
				// This branch and the career and buff branches index entry[1] without a count
				// check, so those entries need at least two tokens.
				ParserFunctions.TryParseEnum<SkillNames>(entry[1], out skName, SkillNames.None);
				eventInfo.mGuid = (ulong)skName;
			}
			else if (eventInfo.mEventId == EventTypeId.kEventCareerHired)
			{
				// first parameter is careername, parse them here
				OccupationNames careerName;
				ParserFunctions.TryParseEnum<OccupationNames>(entry[1], out careerName, OccupationNames.Undefined);
				eventInfo.mGuid = (ulong)careerName;
			}
			else if (eventInfo.mEventId == EventTypeId.kObjectMovedToTreasureComponent)
			{
				// The string listener is only chosen when exactly one argument follows; any other
				// count keeps the default listener type and leaves mData unset.
				if (entry.Count == 2)
				{
					eventInfo.mData = entry[1];
					eventInfo.mListenerType = Opportunity.OpportunitySharedData.ListenerType.StringListener;
				}
			}
			else if (eventInfo.mEventId == EventTypeId.kGotBuff)
			{
				// first parameter is buffname, parse them here
				BuffNames buffName;
				ParserFunctions.TryParseEnum<BuffNames>(entry[1], out buffName, BuffNames.Undefined);
				eventInfo.mGuid = (ulong)buffName;

				// add optional string match to the end
				if(entry.Count == 3) {
					eventInfo.mData = entry[2];
				}
			}
			else if (eventInfo.mEventId == EventTypeId.kRelationshipLTRChanged)
			{
				eventInfo.mData = entry[1];
			}
			else if(eventInfo.mEventId == EventTypeId.kWroteBookOfGenre)
			{
				eventInfo.mData = entry[1];
			}
			else if(eventInfo.mEventId == EventTypeId.kSimEnterSpecificTombRoom)
			{
				eventInfo.mData = entry[1];
			}
			else if(eventInfo.mEventId == EventTypeId.kSimEnterTombRoomOnSpecificLot || eventInfo.mEventId == EventTypeId.kSimEnterSpecificLot)
			{
				eventInfo.mData = entry[1];
			}
			else if (eventInfo.mEventId == EventTypeId.kSimTookPhotograph)
			{
				{
					eventInfo.mData = entry[1];
					// The literal Any is stored as an empty string instead of the word itself.
					if(entry[1] == "Any")
					{
						eventInfo.mData = string.Empty;
					}
					// mGuid stays 0 unless the third token is exactly one of the three names
					// below; any other third token also leaves 0.
					eventInfo.mGuid = 0;
					if( entry.Count == 3 )
					{
						switch(entry[2])
						{
							case "Source":
								eventInfo.mGuid = (ulong)ObjectOnLotType.ObjectSourceOnly;
								break;
								
							case "Target":
								eventInfo.mGuid = (ulong)ObjectOnLotType.ObjectTargetOnly;
								break;
								
							case "SourceAndTarget":
								eventInfo.mGuid = (ulong)ObjectOnLotType.ObjectSourceAndTarget;
								break;
						}
					}
				}
			}
			else if(eventInfo.mEventId == EventTypeId.kTombObjectTrigger)
			{
				eventInfo.mData = entry[1];
			}
			else if (eventInfo.mEventId == EventTypeId.kInventoryObjectAdded)
			{
			}
			else if (eventInfo.mEventId == EventTypeId.kUniqueObjectTaken)
			{
				// Starts at None, so a missing or unparsable key still writes a defined value into
				// mGuid.
				UniqueObjectKey key = UniqueObjectKey.None;
				if (entry.Count == 2)
				{
					ParserFunctions.TryParseEnum<UniqueObjectKey>(entry[1], out key, UniqueObjectKey.None);
				}
				eventInfo.mGuid = (ulong)key;
			}
			else if (eventInfo.mEventId == EventTypeId.kEventSimMovedToLotOfType)
			{
				if (entry.Count == 2)
				{
					CommercialLotSubType lotSubType;
					if (ParserFunctions.TryParseEnum<CommercialLotSubType>(entry[1], out lotSubType, CommercialLotSubType.kInvalid))
					{
						// The guid is only written when the lot sub-type parses; otherwise mGuid
						// keeps its default.
						eventInfo.mGuid = (uint)lotSubType;
					}
				}
				
			}
			else if (eventInfo.mEventId== EventTypeId.kSimMeditatedAtLot ||
					 eventInfo.mEventId == EventTypeId.kSimBrokeBoulderOnLot)
			{
				// Two forms are accepted. With two tokens the second becomes mData. With four
				// tokens, and only when the row's IsTotaled column is true, a totaled listener is
				// used: for example, third token "3" gives mGuid 3, and the fourth token becomes
				// mData.
				if (entry.Count == 2)
				{
					eventInfo.mData = entry[1];
				}
				else if (entry.Count == 4 && dr.GetBool("IsTotaled"))
				{
					eventInfo.mListenerType = Opportunity.OpportunitySharedData.ListenerType.TotaledListener;
					ulong.TryParse(entry[2], out eventInfo.mGuid);
					eventInfo.mData = entry[3];
				}
			}
			else if (eventInfo.mEventId == EventTypeId.kSimOrderedDrinkFromBar)
			{
				if (entry.Count == 2)
				{
					// Same pattern as the lot-type branch: the guid is set only on a successful
					// parse.
					Lot.MetaAutonomyType lotSubType;
					if (ParserFunctions.TryParseEnum<Lot.MetaAutonomyType>(entry[1], out lotSubType, Lot.MetaAutonomyType.None))
					{
						eventInfo.mGuid = (ulong)lotSubType;
					}
				}
			}
			else if (eventInfo.mEventId == EventTypeId.kSimEnteredVacationWorld)
			{
				WorldName lotSubType;
				// Reads entry[1] without a count check, so this event needs an argument.
				if (ParserFunctions.TryParseEnum<WorldName>(entry[1], out lotSubType, Sims3.SimIFace.WorldName.Undefined))
				{
					eventInfo.mGuid = (ulong)lotSubType;
				}
				
			}
			else if (eventInfo.mEventId == EventTypeId.kInteractionSuccess)
			{
				// Matching is exact and case-sensitive. The stakeout form defaults to 1..1
				// repetitions and the WitnessCrime result. A third token of PrevTarget forces the
				// previous target; any other third token is read as a required occupation, with
				// Any as the fallback. An optional fourth token overrides the result, with
				// SelectRandom as the fallback.
				if (entry.Count > 1 && "Stakeout".Equals(entry[1]))
				{
					Opportunity.OpportunitySharedData.StakeoutInteractionCompleteEventInfo stakeoutEventInfo = new Opportunity.OpportunitySharedData.StakeoutInteractionCompleteEventInfo();
					stakeoutEventInfo.mEventId = eventInfo.mEventId;
					stakeoutEventInfo.mInteractionDefinitionType = PrivateEyeInteractions.Stakeout.Singleton.GetType();
					stakeoutEventInfo.mMinRandTimes = 1;
					stakeoutEventInfo.mMaxRandTimes = 1;
					stakeoutEventInfo.mResult = PrivateEyeInteractions.StakeoutResult.WitnessCrime;
					
					if (entry.Count > 2)
					{
						stakeoutEventInfo.mForcePrevTarget = "PrevTarget".Equals(entry[2]);
						if (!stakeoutEventInfo.mForcePrevTarget)
						{
							ParserFunctions.TryParseEnum<OccupationNames>(entry[2], out stakeoutEventInfo.mRequiredOccupation, OccupationNames.Any);
						}
					}
					if (entry.Count > 3)
					{
						ParserFunctions.TryParseEnum<PrivateEyeInteractions.StakeoutResult>(entry[3], out stakeoutEventInfo.mResult, PrivateEyeInteractions.StakeoutResult.SelectRandom);
					}
					
					// Replacing eventInfo hands the subclass instance back to the caller; the base
					// instance built above is dropped.
					eventInfo = stakeoutEventInfo;
				}
				else if (entry.Count > 3)
				{
					Opportunity.OpportunitySharedData.InteractionCompleteEventInfo interEventInfo = new Opportunity.OpportunitySharedData.InteractionCompleteEventInfo();
					interEventInfo.mEventId = eventInfo.mEventId;
					// Joined with a comma to make an assembly-qualified name, so entry[1] must be
					// the type name and entry[2] the assembly. Type.GetType returns null when it
					// cannot resolve the name.
					string assemblyName_ClassTypeName = entry[1] + "," + entry[2];
					if (!string.IsNullOrEmpty(assemblyName_ClassTypeName))
					{
						interEventInfo.mInteractionDefinitionType = Type.GetType(assemblyName_ClassTypeName);
					}
					// A non-numeric count falls back to 1. The maximum is only set when a fifth
					// token exists.
					interEventInfo.mMinRandTimes = ParserFunctions.ParseInt(entry[3], 1);
					if (entry.Count > 4)
					{
						interEventInfo.mMaxRandTimes = ParserFunctions.ParseInt(entry[4], 1);
					}
					if (entry.Count > 5)
					{
						// The sixth token sets at most one of these three flags, because each
						// compares against a different literal; any other text leaves all three
						// false.
						interEventInfo.mAnyTargetValid = ("Any".Equals(entry[5]));
						interEventInfo.mOnlyMainMatters = ("MainTarget".Equals(entry[5]));
						interEventInfo.mOnlyOnTargetLot = ("OnlyTargetLot".Equals(entry[5]));
					}
					if (entry.Count > 6)
					{
						interEventInfo.mNoEffects = "NoEffects".Equals(entry[6]);
					}
					eventInfo = interEventInfo;
				}
			}
			else if (eventInfo.mEventId == EventTypeId.kUseAlchemyObject)
			{
				// alchemy object GUID
				if (entry.Count > 1 && int.TryParse(entry[1], out tempGuid))
				{
					eventInfo.mGuid = (ulong)tempGuid;
				}
				if (entry.Count > 2)
				{
					eventInfo.mData = entry[2];
				}
			}
			else if (entry.Count > 1 && int.TryParse(entry[1], out tempGuid))
			{
				if (entry.Count == 3 && entry[2] == "Distinct")
				{
					eventInfo.mListenerType = Opportunity.OpportunitySharedData.ListenerType.CountListenerDistinct;
				}
				else
				{
					eventInfo.mListenerType = Opportunity.OpportunitySharedData.ListenerType.CountListener;
				}
				// Parsed again as ulong; a negative number passes int.TryParse above but fails
				// here, leaving mGuid 0.
				ulong.TryParse(entry[1], out eventInfo.mGuid);

				eventInfo.mTargetType = Opportunity.OpportunitySharedData.TargetType.IgnoreTarget;
				Opportunity.OpportunitySharedData.TargetType tempTargetType = Opportunity.OpportunitySharedData.TargetType.IgnoreTarget;
				// Only a third token other than Distinct is tried as a target type, so a distinct
				// count always keeps IgnoreTarget.
				if (entry.Count == 3 &&
					entry[2] != "Distinct" &&
					ParserFunctions.TryParseEnum<Opportunity.OpportunitySharedData.TargetType>(entry[2], out tempTargetType, (Opportunity.OpportunitySharedData.TargetType)0))
				{
					eventInfo.mTargetType = tempTargetType;
				}
			}
			else if (entry.Count > 1 && entry[1] == "Totaled")
			{
				eventInfo.mListenerType = Opportunity.OpportunitySharedData.ListenerType.TotaledListener;
				ulong.TryParse(entry[2], out eventInfo.mGuid);

				Opportunity.OpportunitySharedData.TargetType tempTargetType = Opportunity.OpportunitySharedData.TargetType.OpportunityTarget;
				if (entry.Count == 4 &&
					ParserFunctions.TryParseEnum<Opportunity.OpportunitySharedData.TargetType>(entry[3], out tempTargetType, (Opportunity.OpportunitySharedData.TargetType)0))
				{
					eventInfo.mTargetType = tempTargetType;
				}
			}
			else if (entry.Count > 1 && entry[1] == "TotaledOneShot")
			{
				eventInfo.mListenerType = Opportunity.OpportunitySharedData.ListenerType.TotaledListenerOneShot;
				ulong.TryParse(entry[2], out eventInfo.mGuid);

				Opportunity.OpportunitySharedData.TargetType tempTargetType = Opportunity.OpportunitySharedData.TargetType.OpportunityTarget;
				if (entry.Count == 4 &&
					ParserFunctions.TryParseEnum<Opportunity.OpportunitySharedData.TargetType>(entry[3], out tempTargetType, (Opportunity.OpportunitySharedData.TargetType)0))
				{
					eventInfo.mTargetType = tempTargetType;
				}
			}
			else if (entry.Count > 1 && entry[1] == "AtParty")
			{
				eventInfo.mListenerType = Opportunity.OpportunitySharedData.ListenerType.PartyListener;
				Opportunity.OpportunitySharedData.TargetType tempTargetType = Opportunity.OpportunitySharedData.TargetType.OpportunityTarget;
				if (entry.Count == 3 &&
					ParserFunctions.TryParseEnum<Opportunity.OpportunitySharedData.TargetType>(entry[2], out tempTargetType, (Opportunity.OpportunitySharedData.TargetType)0))
				{
					eventInfo.mTargetType = tempTargetType;
				}
			}
			else if(entry.Count > 2 && "ElapsedTime".Equals(entry[1]))
			{
				eventInfo.mListenerType = Opportunity.OpportunitySharedData.ListenerType.ElapsedTimeListener;
				ulong.TryParse(entry[2], out eventInfo.mGuid);
			}
			else if(eventInfo.mEventId == EventTypeId.kVisitedRabbitHole && entry.Count > 1 && "RequireSourceInRH".Equals(entry[1]))
			{
				eventInfo = new Opportunity.OpportunitySharedData.RequresSourceSimInRHEventInfo(){mEventId = eventInfo.mEventId,
                    mEventDelegate = new ProcessEventDelegate(Opportunity.DefaultDelegate)};
			}
			else if (entry.Count == 3)
			{
				// Any other three-token entry is read as method name then class name. The cast
				// yields null when resolution fails or the delegate type differs.
				eventInfo.mEventDelegate = ParseDelegatePair(entry[1], entry[2], typeof(ProcessEventDelegate)) as ProcessEventDelegate;
			}
			else
			{
				// Fallback for every remaining shape. An optional second token may set the target
				// type, and the default delegate is always attached here.
				Opportunity.OpportunitySharedData.TargetType tempTargetType = Opportunity.OpportunitySharedData.TargetType.OpportunityTarget;
				if (entry.Count == 2 &&
					ParserFunctions.TryParseEnum<Opportunity.OpportunitySharedData.TargetType>(entry[1], out tempTargetType, (Opportunity.OpportunitySharedData.TargetType)0))
				{
					eventInfo.mTargetType = tempTargetType;
				}
				
				eventInfo.mEventDelegate = new ProcessEventDelegate(Opportunity.DefaultDelegate);
			}
			
			return eventInfo;
		}
		
		/// <summary>
		/// Resolves className with Type.GetType, then looks up a public static method named
		/// functionName and binds it to delegateType. Returns null if either lookup finds nothing.
		/// CreateDelegate throws if the method's signature does not fit delegateType.
		/// </summary>
		private static Delegate ParseDelegatePair(string functionName, string className, Type delegateType)
		{
			Type type = Type.GetType(className);
			if (type != null)
			{
				MethodInfo mi = type.GetMethod(functionName, BindingFlags.Public | BindingFlags.Static);
				if (mi != null)
				{
					Delegate d = Delegate.CreateDelegate(delegateType, mi);
					return d;
				}
				
			}
			return null;
		}
		
		/// <summary>
		/// Reads the first kNumRequirements requirement columns in order. An empty column is
		/// skipped. A first token that is not a known RequirementType, or a per-type parser
		/// returning null, adds nothing, so the list keeps column order but may be shorter than
		/// kNumRequirements.
		/// </summary>
		private static ArrayList ParseRequirements(XmlDbRow dr, OpportunityNames opportunityKey) 
		{
			ArrayList requirements = new ArrayList();
			for(int i = 0; i < kNumRequirements; i++)
			{
				List<string> entry = dr.GetStringList(OpportunityManager.sRequirementColumns[i], ',', false);
				if (entry.Count > 0)
				{
					RequirementType requirementType;
					ParserFunctions.TryParseEnum<RequirementType>(entry[0], out requirementType, RequirementType.None);
					Opportunity.OpportunitySharedData.RequirementInfo requirementInfo = null;
					switch (requirementType)
					{
						case RequirementType.Career: requirementInfo = ParseCareerRequirements(entry); break;
						case RequirementType.Skill: requirementInfo = ParseSkillRequirements(entry); break;
						case RequirementType.Trait: requirementInfo = ParseTraitRequirements(entry); break;
						case RequirementType.WorldHasRabbitHoleType: requirementInfo = ParseWorldHasRabbitHoleRequirement(entry); break;
						case RequirementType.HasObjectOnHomeLot:
						// Both types share one parser, so the result is retagged with the actual
						// requirement type after parsing.
						case RequirementType.WorldHasLotWith: requirementInfo = ParseObjectRequirement(entry); requirementInfo.mType = requirementType; break;
						case RequirementType.KnowsRecipe: requirementInfo = ParseKnowsRecipeRequirement(entry); break;
						case RequirementType.HasStrangers: requirementInfo = ParseHasStrangersRequirement(entry); break;
						case RequirementType.HasNonHouseholdAdultSims: requirementInfo = ParseHasNonHouseholdAdultSimsRequirement(entry); break;
						case RequirementType.WorldHasInvitableSimInCareer:
						case RequirementType.WorldHasSimInCareer:
						case RequirementType.WorldHasSkillTutorableSimInCareer:
						// The four career-based world checks share one parser and are told apart
						// only by this retag.
						case RequirementType.WorldHasStrangerInCareer: requirementInfo = ParseWorldHasSimInCareerRequirement(entry); requirementInfo.mType = requirementType; break;
						case RequirementType.HasInvitableCoworker: requirementInfo = ParseHasInvitableCoworkerRequirement(entry); break;
						case RequirementType.HasGrade: requirementInfo = ParseHasGradeRequirement(entry); break;
						case RequirementType.HasPlanted: requirementInfo = ParseHasPlantedRequirement(entry); break;
						case RequirementType.HasWrittenXBooksOfGenre: requirementInfo = ParseHasWrittenXBooksOfGenreRequirement(entry); break;
						case RequirementType.OpportunityNotComplete: requirementInfo = ParseOpportunityNotCompleteRequirement(entry); break;
						case RequirementType.OpportunityComplete: requirementInfo = ParseOpportunityCompleteRequirement(entry); break;
						case RequirementType.WorldHasSpecificSim: requirementInfo = ParseWorldHasSpecificSimRequirement(entry); break;
						case RequirementType.WorldHasCommunityLotType:
						case RequirementType.WorldHasCommunityLotTypeForGig:
						case RequirementType.WorldHasCommunityLotTypeForGigWithBartender:
						// These four lot types pass their own type in, so no retag is needed.
						case RequirementType.WorldHasCommunityLotTypeForGigWithProprietor: requirementInfo = ParseWorldHasCommunityLotTypeRequirement(entry, requirementType); break;
						case RequirementType.CanWriteGenre: requirementInfo = ParseCanWriteGenreRequirement(entry); break;
						case RequirementType.NotInCareer: requirementInfo = ParseNotInCareerRequirement(entry); break;
						case RequirementType.WorldHasSimInRole: requirementInfo = WorldHasSimInRoleRequirement(entry); break;
						case RequirementType.WorldHasSimOnSpecificLot: requirementInfo = WorldHasSimOnSpecificLot(entry); break;
						case RequirementType.WorldHasEmptyTreasureSpawner: requirementInfo = WorldHasEmptyTreasureSpawner(entry); break;
						case RequirementType.HasVacationLocal: requirementInfo = ParseHasVacationLocalRequirement(entry); break;
	
						// stateless requirements
						case RequirementType.LearnableRecipeExists:
						// The requirement types in this group take no arguments; a bare
						// RequirementInfo carrying only mType is enough, and any extra tokens are
						// ignored.
						case RequirementType.HasAcquaintanceOrHigher:
						case RequirementType.HasYAAcquaintanceOrHigher:
						case RequirementType.HasNonFriendCoworker:
						case RequirementType.WorldHasPregnantSim:
						case RequirementType.HasChildOrTeenAcquaintanceOrHigher:
						case RequirementType.IsElder:
						case RequirementType.WorldHasCommunityLot:
						case RequirementType.HasHighRelationshipWithDeadSim:
						case RequirementType.Unemployed:
						case RequirementType.HasSingleSim:
						case RequirementType.HasChild:
						case RequirementType.HasGhostAcquaintanceOrHigher:
						case RequirementType.WorldHasFemaleSimWithBoyfriend:
						case RequirementType.WorldHasMaleSimWithGirlfriend:
						case RequirementType.WorldHasCelebrityThatIsNotAFriend:
						case RequirementType.HasActiveRockBand:
						case RequirementType.QualifiesForImaginaryFriendPotion:
						case RequirementType.QualifiesForImaginaryFriendOffspring:
						case RequirementType.CanChangeOutfit:
						case RequirementType.NotPregnant:
						case RequirementType.HasTimeTraveler:
						case RequirementType.CanLearnHarpSong:
						case RequirementType.IsInRainbowWorld:
						case RequirementType.IsInDystopiaWorld:
						case RequirementType.IsInFuture:
						case RequirementType.IsNotServoBot:
						case RequirementType.IsBotMechanic:
						case RequirementType.IsSpaceExplorer: requirementInfo = new Opportunity.OpportunitySharedData.RequirementInfo(); requirementInfo.mType = requirementType; break;
						
						// Receives the opportunity key because, without an explicit world token,
						// the world is taken from the opportunity's category.
						case RequirementType.VisaLevel: requirementInfo = ParseVisaLevelRequirements(entry, opportunityKey); break;
						case RequirementType.HasBuff: requirementInfo = ParseBuffRequirements(entry); break;
						case RequirementType.KnowsInvention: requirementInfo = ParseKnownInventionRequirement(entry); break;
						case RequirementType.KnowsSculpture: requirementInfo = ParseKnownSculptureRequirement(entry); break;
						case RequirementType.Celebrity: requirementInfo = ParseCelebrityRequirements(entry); break;
						case RequirementType.HasCompletedNGigs: requirementInfo = ParseHasCompletedNGigsRequirements(entry); break;
						case RequirementType.HasPet: requirementInfo = ParseHasPetRequirement(entry); break;
						case RequirementType.HasProprietorAtGig: requirementInfo = ParseProprietorAtGig(entry); break;
						case RequirementType.HasDegree: requirementInfo = ParseHasDegreeRequirements(entry); break;
						case RequirementType.DegreeProgess: requirementInfo = ParseDegreeProgressRequirements(entry); break;
						case RequirementType.InMajor: requirementInfo = ParseInMajorRequirements(entry); break;
					}
					
					if (requirementInfo != null)
					{
						requirements.Add(requirementInfo);
					}
				}
			}
			return requirements;
		}

		private static Opportunity.OpportunitySharedData.RequirementInfo ParseInMajorRequirements(List<string> entry)
		{
			// Expects degree, min and max after the type token; fewer tokens, an Undefined degree
			// or a non-integer level each yield null.
			if (entry.Count < 4)
			{
				return null;
			}

			Opportunity.OpportunitySharedData.RequirementInfo retval = new Opportunity.OpportunitySharedData.RequirementInfo();
			retval.mType = RequirementType.InMajor;

			AcademicDegreeNames degree;
			ParserFunctions.TryParseEnum<AcademicDegreeNames>(entry[1], out degree, AcademicDegreeNames.Undefined);
			if (degree == AcademicDegreeNames.Undefined)
			{
				return null;
			}
			retval.mGuid = (ulong)degree;

			bool success = int.TryParse(entry[2], out retval.mMinLevel);
			// The &= operator does not short-circuit, so both TryParse calls always run and
			// mMaxLevel is written even when the min fails. For example, degree name, 2, 4 gives
			// mMinLevel 2 and mMaxLevel 4.
			success &= int.TryParse(entry[3], out retval.mMaxLevel);
			if (!success)
			{
				return null;
			}

			return retval;
		}

		private static Opportunity.OpportunitySharedData.RequirementInfo ParseDegreeProgressRequirements(List<string> entry)
		{
			if (entry.Count < 3)
			{
				return null;
			}

			Opportunity.OpportunitySharedData.RequirementInfo retval = new Opportunity.OpportunitySharedData.RequirementInfo();
			retval.mType = RequirementType.DegreeProgess;
			// The guid is fixed at 1 for this type; only the level range comes from the tokens.
			retval.mGuid = 1;

			bool success = int.TryParse(entry[1], out retval.mMinLevel);
			success &= int.TryParse(entry[2], out retval.mMaxLevel);
			if (!success)
			{
				return null;
			}

			return retval;
		}

		private static Opportunity.OpportunitySharedData.RequirementInfo ParseHasDegreeRequirements(List<string> entry)
		{
			// Any tokens after the degree name are ignored; only an Undefined degree is rejected.
			if (entry.Count < 2) return null;

			Opportunity.OpportunitySharedData.RequirementInfo retval = new Opportunity.OpportunitySharedData.RequirementInfo();
			retval.mType = RequirementType.HasDegree;

			AcademicDegreeNames degree;
			ParserFunctions.TryParseEnum<AcademicDegreeNames>(entry[1], out degree, AcademicDegreeNames.Undefined);
			if (degree == AcademicDegreeNames.Undefined)
			{
				return null;
			}
			retval.mGuid = (ulong)degree;
			return retval;
		}

		private static Opportunity.OpportunitySharedData.RequirementInfo ParseHasVacationLocalRequirement(List<string> entry)
		{
			if (entry.Count < 1) return null;

			Opportunity.OpportunitySharedData.RequirementInfo retval = new Opportunity.OpportunitySharedData.RequirementInfo();
			retval.mType = RequirementType.HasVacationLocal;
			// Defaults to 1. With two tokens the number replaces it, or 0 if it is not numeric.
			// With four tokens, a skill name plus a min and max level is read and mGuid stays 1.
			// Other counts keep just the default.
			retval.mGuid = 1;
			if (entry.Count == 2)
			{
				int minLevel;
				int.TryParse(entry[1], out minLevel);
				retval.mGuid = (ulong)minLevel;
			}
			else if (entry.Count == 4)
			{
				//set mData as skillname, mMinLevel as min skill level, mMaxLevel as max
				retval.mData = entry[1];
				int minLevel;
				int.TryParse(entry[2], out minLevel);
				retval.mMinLevel = minLevel;
				int maxLevel;
				int.TryParse(entry[3], out maxLevel);
				retval.mMaxLevel = maxLevel;
				if (sDoValidation)
				{
					SkillNames skName;
					// The parse result is thrown away; the skill name is only checked when
					// sDoValidation is set.
					ParserFunctions.TryParseEnum<SkillNames>(retval.mData, out skName, SkillNames.None);
				}
			}
			return retval;
		}

		private static Opportunity.OpportunitySharedData.RequirementInfo ParseVisaLevelRequirements(List<string> entry, OpportunityNames opportunity)
		{
			if (entry.Count < 2) return null;

			Opportunity.OpportunitySharedData.RequirementInfo retval = new Opportunity.OpportunitySharedData.RequirementInfo();
			retval.mType = RequirementType.VisaLevel;
			int visaLevel;
			// A non-numeric level gives 0.
			int.TryParse(entry[1], out visaLevel);
			retval.mGuid = (ulong)visaLevel;

			// An explicit third token is stored as the world name. Every other token count falls
			// back to the opportunity's category.
			if (entry.Count == 3)
			{
				retval.mData = entry[2];
				if (sDoValidation)
				{
					WorldName worldName;
					ParserFunctions.TryParseEnum<WorldName>(entry[2], out worldName, WorldName.Undefined);
				}
			}
			else
			{
				Opportunity opp;
				// Only the three adventure categories map to a world name. Any other category, or
				// an opportunity not yet in sDictionary, leaves mData unset.
				if (OpportunityManager.sDictionary.TryGetValue((ulong)opportunity, out opp))
				{
					switch (opp.OpportunityCategory)
					{
						case OpportunityCategory.AdventureChina:
							retval.mData = "China";
							break;
						case OpportunityCategory.AdventureEgypt:
							retval.mData = "Egypt";
							break;
						case OpportunityCategory.AdventureFrance:
							retval.mData = "France";
							break;
					}
				}
			}

			return retval;
		}

		private static Opportunity.OpportunitySharedData.RequirementInfo ParseNotInCareerRequirement(List<string> entry)
		{
			// Exactly one occupation token is allowed. Unlike the degree parsers, the parsed value
			// is stored without checking for Undefined.
			if (entry.Count != 2) return null;

			Opportunity.OpportunitySharedData.RequirementInfo retval = new Opportunity.OpportunitySharedData.RequirementInfo();
			retval.mType = RequirementType.NotInCareer;
			OccupationNames occ;
			ParserFunctions.TryParseEnum<OccupationNames>(entry[1], out occ, OccupationNames.Undefined);
			retval.mGuid = (ulong)occ;
			return retval;
		}

		private static Opportunity.OpportunitySharedData.RequirementInfo WorldHasSimInRoleRequirement(List<string> entry)
		{
			// A third token is only valid for LocationMerchant, and it must parse to a
			// RegisterType other than None. It is kept in mData as the raw string, not as the enum
			// value.
			if (entry.Count != 2 && entry.Count != 3) return null;

			Opportunity.OpportunitySharedData.RequirementInfo retval = new Opportunity.OpportunitySharedData.RequirementInfo();
			retval.mType = RequirementType.WorldHasSimInRole;

			Role.RoleType roleType;
			ParserFunctions.TryParseEnum<Role.RoleType>(entry[1], out roleType, Role.RoleType.None);
			retval.mGuid = (ulong)roleType;
			
			if (entry.Count == 3)
			{
				if (roleType != Role.RoleType.LocationMerchant)
				{
					return null;
				}
				RegisterType registerType;
				ParserFunctions.TryParseEnum<RegisterType>(entry[2], out registerType, RegisterType.None);
				if (registerType == RegisterType.None)
				{
					return null;
				}
				retval.mData = entry[2];
			}
			return retval;
		}

		private static Opportunity.OpportunitySharedData.RequirementInfo ParseBuffRequirements(List<string> entry)
		{
			// check to make sure we only have 2 parameters
			if (entry.Count != 2) return null;

			Opportunity.OpportunitySharedData.RequirementInfo retval = new Opportunity.OpportunitySharedData.RequirementInfo();
			retval.mType = RequirementType.HasBuff;

			// parse the buff name
			BuffNames buffName;
			ParserFunctions.TryParseEnum<BuffNames>(entry[1], out buffName, BuffNames.Undefined);
			// An unknown buff name rejects the whole requirement, so nothing is added for this
			// column.
			if (buffName == BuffNames.Undefined) return null;

			// success
			retval.mGuid = (ulong)buffName;
			return retval;
		}

		private static Opportunity.OpportunitySharedData.RequirementInfo WorldHasSimOnSpecificLot(List<string> entry)
		{
			// This and the next three parsers accept exactly one argument and store it unparsed in
			// mData; any other count yields null.
			if (entry.Count == 2)
			{
				return new Opportunity.OpportunitySharedData.RequirementInfo()
				{
					mType = RequirementType.WorldHasSimOnSpecificLot,
					mData = entry[1]
				};
			}
			return null;
		}

		private static Opportunity.OpportunitySharedData.RequirementInfo WorldHasEmptyTreasureSpawner(List<string> entry)
		{
			if (entry.Count == 2)
			{
				return new Opportunity.OpportunitySharedData.RequirementInfo()
				{
					mType = RequirementType.WorldHasEmptyTreasureSpawner,
					mData = entry[1]
				};
			}
			return null;
		}

		private static Opportunity.OpportunitySharedData.RequirementInfo ParseCanWriteGenreRequirement(List<string> entry)
		{
			if (entry.Count == 2)
			{
				return new Opportunity.OpportunitySharedData.RequirementInfo()
				{
					mType = RequirementType.CanWriteGenre,
					mData = entry[1]
				};
			}
			return null;
		}

		private static Opportunity.OpportunitySharedData.RequirementInfo ParseWorldHasCommunityLotTypeRequirement(List<string> entry, RequirementType type)
		{
			if (entry.Count < 2) return null;
			
			Opportunity.OpportunitySharedData.RequirementInfo retval = new Opportunity.OpportunitySharedData.RequirementInfo();
			retval.mType = type;
			retval.mData = entry[1];
			// Joins the tokens back together with commas to undo the column split, so tokens
			// [type, A, B] give mData "A,B".
			for (int i = 2; i < entry.Count; i++)
			{
				retval.mData = retval.mData + "," + entry[i];
			}
			return retval;
		}

		private static Opportunity.OpportunitySharedData.RequirementInfo ParseWorldHasSpecificSimRequirement(List<string> entry)
		{
			// Same one-argument rule as the other raw-string parsers: anything else returns null
			// and the column adds no requirement.
			if (entry.Count == 2)
			{
				return new Opportunity.OpportunitySharedData.RequirementInfo()
				{
					mType = RequirementType.WorldHasSpecificSim,
					mData = entry[1]
				};
			}
			return null;
		}
	}
}
