/*
 * Fills in each already-registered opportunity's shared data from the OpportunitiesSetup and
 * OpportunitiesCompletion tables of the parsed opportunity XML. Both parsers match each row to an
 * entry in sDictionary by the row's GUID, skip rows with no entry, and overwrite fields, flags and
 * reflection-bound delegates on that entry's SharedData. ParseOpportunityCompletion also links
 * opportunities into trigger chains. Only after every row is read does it resolve the original
 * source and target types for opportunities that point back to a previous one. The validation
 * helpers map relationship types onto requirement types and scan an opportunity's requirement
 * list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Opportunities
{
	public partial class OpportunityManager : GenericManager<OpportunityNames, Opportunity, Opportunity>
	{

		/// <summary>
		/// Does a linear scan of the requirement list and returns on the first entry whose type
		/// matches. A null list counts as having no requirements, so the result is false.
		/// </summary>
		private static bool HasRequirementOfType(RequirementType reqType, Opportunity.OpportunitySharedData sharedData)
		{
			if (sharedData.mRequirementList != null)
			{
				foreach (Opportunity.OpportunitySharedData.RequirementInfo requirementInfo in sharedData.mRequirementList)
				{
					if (requirementInfo.mType == reqType)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Translates a relationship type used for sim selection into the world or household
		/// requirement that guarantees such a sim exists. Any relationship type without a case
		/// here, Undefined included, maps to RequirementType.Undefined.
		/// </summary>
		private static RequirementType GetCorrespondingRequirement(OpportunityRelationshipTypes relType)
		{
			switch (relType)
			{
				case OpportunityRelationshipTypes.AcquaintanceOrHigher:
					return RequirementType.HasAcquaintanceOrHigher;
				case OpportunityRelationshipTypes.ChildOrTeenAcquaintanceOrHigher:
					return RequirementType.HasChildOrTeenAcquaintanceOrHigher;
				case OpportunityRelationshipTypes.InRole:
					return RequirementType.WorldHasSimInRole;
				case OpportunityRelationshipTypes.InvitableCoworker:
					return RequirementType.HasInvitableCoworker;
				case OpportunityRelationshipTypes.InvitableInCareer:
					return RequirementType.WorldHasInvitableSimInCareer;
				case OpportunityRelationshipTypes.NonFriendCoworker:
					return RequirementType.HasNonFriendCoworker;
				case OpportunityRelationshipTypes.ProprietorAtGig:
					return RequirementType.HasProprietorAtGig;
				case OpportunityRelationshipTypes.CelebrityThatIsNotAFriend:
					return RequirementType.WorldHasCelebrityThatIsNotAFriend;
				case OpportunityRelationshipTypes.Pregnant:
					return RequirementType.WorldHasPregnantSim;
				case OpportunityRelationshipTypes.SimOnSpecificLot:
					return RequirementType.WorldHasSimOnSpecificLot;
				case OpportunityRelationshipTypes.SpecificSim:
					return RequirementType.WorldHasSpecificSim;
				case OpportunityRelationshipTypes.Stranger:
					return RequirementType.HasStrangers;
				case OpportunityRelationshipTypes.VacationLocal:
					return RequirementType.HasVacationLocal;
				case OpportunityRelationshipTypes.YAAcquaintanceOrHigher:
					return RequirementType.HasYAAcquaintanceOrHigher;
				case OpportunityRelationshipTypes.Single:
					return RequirementType.HasSingleSim;
				case OpportunityRelationshipTypes.Child:
					return RequirementType.HasChild;
				case OpportunityRelationshipTypes.StrangerInCareer:
					return RequirementType.WorldHasStrangerInCareer;
				case OpportunityRelationshipTypes.GhostAcquaintanceOrHigher:
					return RequirementType.HasGhostAcquaintanceOrHigher;
				case OpportunityRelationshipTypes.TimeTraveler:
					return RequirementType.HasTimeTraveler;
				default:
					return RequirementType.Undefined;
			}
		}

		/// <summary>
		/// Only relationship types that map to a real requirement are looked up in the requirement
		/// list.
		/// </summary>
		private static void ValidateSimRequirement(Opportunity.OpportunitySharedData sharedData, OpportunityRelationshipTypes relationshipType)
		{
			if (GetCorrespondingRequirement(relationshipType) != RequirementType.Undefined)
			{
				HasRequirementOfType(GetCorrespondingRequirement(relationshipType), sharedData);
			}
		}

		/// <summary>
		/// The cell is a comma list such as "Female,Stranger". When the first token is exactly
		/// Female or Male, the relationship type is read from the second token instead of the
		/// first.
		/// </summary>
		private static void ValidateSourceOrTargetSim(Opportunity.OpportunitySharedData opportunityData, string stringData)
		{
			string[] array;
			ParserFunctions.ParseCommaSeparatedString(stringData, out array);
			if (array.Length >= 1)
			{
				int num = 0;
				if (array[0] == "Female")
				{
					num = 1;
				}
				else if (array[0] == "Male")
				{
					num = 1;
				}
				OpportunityRelationshipTypes relationshipType;
				if (ParserFunctions.TryParseEnum<OpportunityRelationshipTypes>(array[num], out relationshipType, OpportunityRelationshipTypes.Undefined))
				{
					ValidateSimRequirement(opportunityData, relationshipType);
				}
			}
		}

		/// <summary>
		/// Handles the OpportunitiesSetup table. Each row configures the setup object, source,
		/// target, target interaction, required items, map tag and scheduled event of one
		/// registered opportunity, then mirrors the source and target onto the Opportunity
		/// instance.
		/// </summary>
		private static void ParseOpportunitySetup(XmlDbData opportunitiesData)
		{
			XmlDbTable setupTable = null;
			opportunitiesData.Tables.TryGetValue("OpportunitiesSetup", out setupTable);
			foreach (XmlDbRow row in setupTable.Rows)
			{
				// Rows whose GUID is not in sDictionary are skipped. Only opportunities that are
				// already registered are updated.
				OpportunityNames guid = (OpportunityNames)ParseGuid(row["GUID"]);
				if (!sDictionary.ContainsKey((ulong)guid))
				{
					continue;
				}

				Opportunity opportunity = sDictionary[(ulong)guid];
				Opportunity.OpportunitySharedData sharedData = opportunity.SharedData;

				string setupObject = row.GetString("Object");
				if (setupObject != string.Empty)
				{
					ParserFunctions.TryParseEnum<OpportunityObjectTypes>(setupObject, out sharedData.mSetupObjectType, OpportunityObjectTypes.Undefined);
				}
				sharedData.mSetupObjectData = row.GetString("ObjectData");
				// Keystone setup objects record their object data as a key in
				// sKeystonesThatComeFromAdventures. A repeated key simply stays true.
				if (sharedData.mSetupObjectType == OpportunityObjectTypes.Keystone)
				{
					sKeystonesThatComeFromAdventures[sharedData.mSetupObjectData] = true;
				}
				sharedData.mSetupObjectTreasureSpawner = row.GetString("ObjectTreasureSpawner");
				sharedData.SetFlags(Opportunity.OpportunitySharedData.FlagField.SetupObjectRequiredOnCompletion, row.GetBool("RequiredOnCompletion"));
				sharedData.SetFlags(Opportunity.OpportunitySharedData.FlagField.DeleteSetupObjectOnCompletion, row.GetBool("DeleteOnCompletion"));
				// An empty DeleteOnFailure cell inherits the DeleteOnCompletion value just set.
				// Objects deleted on completion are then also deleted on failure unless the sheet
				// says otherwise.
				if (!string.IsNullOrEmpty(row.GetString("DeleteOnFailure")))
				{
					sharedData.SetFlags(Opportunity.OpportunitySharedData.FlagField.DeleteSetupObjectOnFailure, row.GetBool("DeleteOnFailure"));
				}
				else
				{
					sharedData.SetFlags(Opportunity.OpportunitySharedData.FlagField.DeleteSetupObjectOnFailure, sharedData.HasFlags(Opportunity.OpportunitySharedData.FlagField.DeleteSetupObjectOnCompletion));
				}

				// The completion state is "State" or "State,Data". For example, "Broken,3" sets
				// the state from "Broken" and the state data to "3". The data is kept only when
				// there are exactly two parts.
				string completionState = row.GetString("ObjectStateForCompletion");
				if (completionState != string.Empty)
				{
					string[] completionStateParts = null;
					if (ParserFunctions.ParseCommaSeparatedString(completionState, out completionStateParts))
					{
						ParserFunctions.TryParseEnum<OpportunityObjectState>(completionStateParts[0], out sharedData.mSetupObjectCompletionState, OpportunityObjectState.Undefined);
						if (completionStateParts.Length == 2)
						{
							sharedData.mSetupObjectCompletionStateData = completionStateParts[1];
						}
					}
				}

				// Rows without a parsable value fall back to an Info completion notification and
				// to the sim's inventory as the destination.
				row.TryGetEnum<OpportunityCompletionTNSType>("CompletionTNSType", out sharedData.mCompletionTNSType, OpportunityCompletionTNSType.Info);
				Opportunity.OpportunitySharedData.DestinationInventoryType destinationInventory;
				row.TryGetEnum<Opportunity.OpportunitySharedData.DestinationInventoryType>("DestinationInventory", out destinationInventory, Opportunity.OpportunitySharedData.DestinationInventoryType.SimInventory);
				sharedData.mDestinationInventoryType = destinationInventory;

				// An explicit Target wins. Without one, an opportunity that has a setup object
				// targets that object. Otherwise mTargetType keeps whatever value it already had.
				string target = row.GetString("Target");
				if (target != string.Empty)
				{
					ParserFunctions.TryParseEnum<OpportunityTargetTypes>(target, out sharedData.mTargetType, OpportunityTargetTypes.Undefined);
				}
				else if (setupObject != string.Empty)
				{
					sharedData.mTargetType = OpportunityTargetTypes.SetupObject;
				}
				sharedData.mTargetData = row.GetString("TargetData");

				string source = row.GetString("Source");
				if (source != string.Empty)
				{
					ParserFunctions.TryParseEnum<OpportunityTargetTypes>(source, out sharedData.mSourceType, OpportunityTargetTypes.Undefined);
				}
				sharedData.mSourceData = row.GetString("SourceData");

				string interactionName = row.GetString("TargetInteractionName");
				if (interactionName != string.Empty)
				{
					// The interaction name is stored as a key under the OpportunitiesSetup string
					// table path rather than as raw text.
					sharedData.mTargetInteractionName = "Gameplay/Excel/Opportunities/OpportunitiesSetup:" + interactionName;
				}
				sharedData.mSocialTextKeys = row.GetStringList("TargetSocialTextKeys", ',');
				sharedData.SetFlags(Opportunity.OpportunitySharedData.FlagField.TargetInteractionIgnoreTarget, row.GetBool("TargetInteractionIgnoreTarget"));
				sharedData.mTargetInteractionLikingToAccept = row.GetFloat("TargetInteractionLikingToAccept");
				ParserFunctions.TryParseEnum<Role.RoleType>(row.GetString("TargetRoleRequired"), out sharedData.mTargetRoleRequired, Role.RoleType.None);

				// Base-game opportunities and those marked HomeWorld always require SunsetValley,
				// whatever the column holds. Any other text is parsed as a WorldName, with
				// Undefined as the fallback.
				string worldRequired = row.GetString("TargetWorldRequired");
				if (worldRequired == "HomeWorld" || sharedData.mProductVersion == ProductVersion.BaseGame)
				{
					sharedData.mTargetWorldRequired = WorldName.SunsetValley;
				}
				else
				{
					ParserFunctions.TryParseEnum<WorldName>(worldRequired, out sharedData.mTargetWorldRequired, WorldName.Undefined);
				}

				sharedData.mTargetInteractionLength = row.GetFloat("TargetInteractionLength");
				sharedData.mTargetInteractionDays = row.GetString("TargetInteractionDays");
				sharedData.mTargetInteractionStartTime = ParserFunctions.ParseTime(row.GetString("TargetInteractionStartTime"));
				sharedData.mTargetInteractionEndTime = ParserFunctions.ParseTime(row.GetString("TargetInteractionEndTime"));

				// The commodity cell must be exactly "Kind,Value", such as "Fun,50". Any other
				// shape leaves the commodity fields untouched.
				string commodity = row.GetString("TargetInteractionCommodity");
				if (!string.IsNullOrEmpty(commodity))
				{
					string[] commodityParts = null;
					if (ParserFunctions.ParseCommaSeparatedString(commodity, out commodityParts) && commodityParts.Length == 2)
					{
						ParserFunctions.TryParseEnum<CommodityKind>(commodityParts[0], out sharedData.mTargetCommodity, CommodityKind.None);
						float.TryParse(commodityParts[1], out sharedData.mTargetCommodityDesiredValue);
					}
				}

				// Item requirements are semicolon-separated entries, each a comma list of fields.
				// Every field is trimmed before ParseTargetInteractionItemInfo receives the array.
				// The entry order sets the index that the sort-function and item-count columns
				// below use for mRequiredItems.
				string itemsRequired = row.GetString("TargetInteractionItemRequired");
				if (itemsRequired != string.Empty)
				{
					string[] itemEntries = null;
					if (ParserFunctions.ParseSemicolonSeparatedString(itemsRequired, out itemEntries, false))
					{
						for (int i = 0; i < itemEntries.Length; i++)
						{
							string[] itemInfo = null;
							if (ParserFunctions.ParseCommaSeparatedString(itemEntries[i].Trim(), out itemInfo, false))
							{
								for (int j = 0; j < itemInfo.Length; j++)
								{
									itemInfo[j] = itemInfo[j].Trim();
								}
								ParseTargetInteractionItemInfo(itemInfo, ref sharedData);
							}
						}
					}
				}

				sharedData.SetFlags(Opportunity.OpportunitySharedData.FlagField.UseCollectibleProgressText, row.GetBool("TargetUseCollectibleProgressText"));

				string sortingFunctions = row.GetString("TargetDeletionSortingFunction");
				string[] sortingNames;
				// The i-th name in TargetDeletionSortingFunction becomes the sort delegate of the
				// i-th required item. Names are resolved as public static methods on
				// sOpportunitiesSortClassType, and a name that finds no method leaves that item's
				// sort function unset.
				if (!string.IsNullOrEmpty(sortingFunctions) && sOpportunitiesSortClassType != null && ParserFunctions.ParseSemicolonSeparatedString(sortingFunctions, out sortingNames))
				{
					for (int i = 0; i < sortingNames.Length; i++)
					{
						MethodInfo sortMethod = sOpportunitiesSortClassType.GetMethod(sortingNames[i], BindingFlags.Static | BindingFlags.Public);
						if (sortMethod != null)
						{
							sharedData.mRequiredItems[i].mInventorySortFn = Delegate.CreateDelegate(typeof(InventoryItemSortDelegate), sortMethod) as InventoryItemSortDelegate;
						}
					}
				}

				string numberItemsRequired = row.GetString("TargetInteractionNumberItemsRequired");
				string[] itemCounts;
				// Each semicolon entry gives the count range for the required item at the same
				// index. One number sets min and max alike. Two numbers are ordered, so "5,2"
				// gives a minimum of 2 and a maximum of 5. Any other amount of numbers leaves both
				// at 0.
				if (ParserFunctions.ParseSemicolonSeparatedString(numberItemsRequired, out itemCounts))
				{
					for (int i = 0; i < itemCounts.Length; i++)
					{
						int minCount = 0;
						int maxCount = 0;
						List<int> counts;
						ParserFunctions.ParseCommaSeperatedInt(itemCounts[i], out counts);
						if (counts.Count == 1)
						{
							minCount = maxCount = counts[0];
						}
						else if (counts.Count == 2)
						{
							minCount = Math.Min(counts[0], counts[1]);
							maxCount = Math.Max(counts[0], counts[1]);
						}
						sharedData.mRequiredItems[i].mTargetInteractionNumberItemsRequiredMin = minCount;
						sharedData.mRequiredItems[i].mTargetInteractionNumberItemsRequiredMax = maxCount;
					}
				}
				// Collectible progress text is switched off when there are no required items, or
				// when there is a single item whose minimum count is zero or less. This overrides
				// the column value read above.
				if (sharedData.mRequiredItems == null || (sharedData.mRequiredItems.Count == 1 && sharedData.mRequiredItems[0].mTargetInteractionNumberItemsRequiredMin <= 0))
				{
					sharedData.SetFlags(Opportunity.OpportunitySharedData.FlagField.UseCollectibleProgressText, false);
				}

				sharedData.SetFlags(Opportunity.OpportunitySharedData.FlagField.TargetInteractionItemsDeleted, row.GetBool("TargetInteractionItemsDeleted"));

				string deletionFunction = row.GetString("TargetProceduralDeletionFunction");
				// The procedural deletion function is bound by name to a public static method of
				// sOpportunitiesDeletionDelegateClassType. An unknown name leaves the delegate
				// unset.
				if (!string.IsNullOrEmpty(deletionFunction) && sOpportunitiesDeletionDelegateClassType != null)
				{
					MethodInfo deletionMethod = sOpportunitiesDeletionDelegateClassType.GetMethod(deletionFunction, BindingFlags.Static | BindingFlags.Public);
					if (deletionMethod != null)
					{
						sharedData.mTargetProceduralDeletionDelegate = Delegate.CreateDelegate(typeof(OpportunityTargetProceduralDeletionDelegate), deletionMethod) as OpportunityTargetProceduralDeletionDelegate;
					}
				}

				string mapTagTarget = row.GetString("AdventureMapTagTarget");
				// The map tag cell must be "Type,Target". The target string is stored only when
				// the type parses to something other than None.
				if (!string.IsNullOrEmpty(mapTagTarget))
				{
					string[] mapTagParts;
					ParserFunctions.ParseCommaSeparatedString(mapTagTarget, out mapTagParts);
					if (mapTagParts.Length == 2)
					{
						ParserFunctions.TryParseEnum<AdventureMapTagTargetType>(mapTagParts[0], out sharedData.mAdventureMapTagTargetType, AdventureMapTagTargetType.None);
						if (sharedData.mAdventureMapTagTargetType != AdventureMapTagTargetType.None)
						{
							sharedData.mAdventureMapTagTarget = mapTagParts[1];
						}
					}
				}

				string mapTagDisplayType = row.GetString("OppMapDagDisplayType");
				if (!string.IsNullOrEmpty(mapTagDisplayType))
				{
					ParserFunctions.TryParseEnum<Opportunity.OpportunitySharedData.MapTagOppDisplayType>(mapTagDisplayType, out sharedData.MapTagDisplayType, Opportunity.OpportunitySharedData.MapTagOppDisplayType.Normal);
				}

				DaysOfTheWeek eventDay;
				// The event start and end times and the setup string are read only when EventDay
				// parses. Rows without a day leave all event fields unchanged.
				if (row.TryGetEnum<DaysOfTheWeek>("EventDay", out eventDay, DaysOfTheWeek.None))
				{
					sharedData.mEventDay = eventDay;
					sharedData.mEventStartTime = ParserFunctions.ParseTime(row.GetString("EventStartTime"));
					sharedData.mEventEndTime = ParserFunctions.ParseTime(row.GetString("EventEndTime"));
					sharedData.mEventSetup = row.GetString("EventSetup");
				}

				// The Opportunity instance keeps its own copies of source and target. These copies
				// are refreshed from the shared data after the row is fully parsed.
				opportunity.SourceData = sharedData.mSourceData;
				opportunity.SourceType = sharedData.mSourceType;
				opportunity.TargetData = sharedData.mTargetData;
				opportunity.TargetType = sharedData.mTargetType;
			}
		}

		/// <summary>
		/// Handles the OpportunitiesCompletion table. It reads trigger links, reward and modifier
		/// lists, the win chance and custom completion delegates. A second pass over all
		/// opportunities then resolves the original type behind any PreviousSource or
		/// PreviousTarget reference.
		/// </summary>
		private static void ParseOpportunityCompletion(XmlDbData opportunitiesData)
		{
			XmlDbTable completionTable = null;
			opportunitiesData.Tables.TryGetValue("OpportunitiesCompletion", out completionTable);
			foreach (XmlDbRow row in completionTable.Rows)
			{
				OpportunityNames guid = (OpportunityNames)ParseGuid(row["GUID"]);
				// The trigger GUID is parsed before the membership check. It is stored even when
				// it names an opportunity that is not registered.
				OpportunityNames triggerOpportunity = (OpportunityNames)ParseGuid(row["TriggerOpportunityOnCompletion"]);
				if (!sDictionary.ContainsKey((ulong)guid))
				{
					continue;
				}

				Opportunity.OpportunitySharedData sharedData = sDictionary[(ulong)guid].SharedData;
				sharedData.mCompletionTriggerOpportunity = triggerOpportunity;
				// The trigger link is mirrored backwards: the triggered opportunity records this
				// one as its parent, which lets the chain be walked in both directions.
				if (triggerOpportunity != OpportunityNames.Undefined && sDictionary.ContainsKey((ulong)triggerOpportunity))
				{
					sDictionary[(ulong)triggerOpportunity].SharedData.mParentOpportunity = guid;
				}
				sharedData.SetFlags(Opportunity.OpportunitySharedData.FlagField.TriggerQuietly, row.GetBool("TriggerQuietly"));
				sharedData.SetFlags(Opportunity.OpportunitySharedData.FlagField.ShowRewardText, row.GetBool("ShowRewardText"));
				row.TryGetEnum<OpportunityNames>("ShowRewardForOpp", out sharedData.mShowRewardForOpp, OpportunityNames.Undefined);
				sharedData.mCompletionWinChance = row.GetFloat("CompletionWinChance");
				// Win, loss and failure rewards and the modifiers each come from their own fixed
				// column sets, capped at kNumRewards and kNumModifiers entries respectively.
				sharedData.mWinRewardsList = RewardsManager.ParseRewards(row, sCompletionWinRewardColumns, kNumRewards);
				sharedData.mLossRewardsList = RewardsManager.ParseRewards(row, sCompletionLossRewardColumns, kNumRewards);
				sharedData.mFailureRewardsList = RewardsManager.ParseRewards(row, sFailureRewardColumns, kNumRewards);
				sharedData.mModifierList = RewardsManager.ParseModifiers(row, sCompletionModifierColumns, kNumModifiers);

				List<string> winFunction = row.GetStringList("CustomOnWinCompletionFunction", ',');
				// Only the first name in the win function list is used. It is looked up as a
				// public static method on sOpportunitiesWinCompletionType, and nothing is bound
				// when no method matches.
				if (winFunction.Count > 0)
				{
					MethodInfo winMethod = sOpportunitiesWinCompletionType.GetMethod(winFunction[0], BindingFlags.Static | BindingFlags.Public);
					if (winMethod != null)
					{
						sharedData.mWinCompletionDelegate = Delegate.CreateDelegate(typeof(OpportunityCompletionDelegate), winMethod) as OpportunityCompletionDelegate;
					}
				}

				List<string> lossFunction = row.GetStringList("CustomOnLossCompletionFunction", ',');
				if (lossFunction.Count > 0)
				{
					// The loss function is given as two comma-separated names, which
					// ParseDelegatePair combines into one completion delegate.
					sharedData.mLossCompletionDelegate = (OpportunityCompletionDelegate)ParseDelegatePair(lossFunction[0], lossFunction[1], typeof(OpportunityCompletionDelegate));
				}
			}

			// This pass runs after every completion row has been applied, so all trigger and
			// parent links exist before any original source or target is looked up. Only the
			// resolved type is kept; when the lookup returns null, the original type is left as it
			// was.
			foreach (Opportunity opportunity in sDictionary.Values)
			{
				if (opportunity.SharedData.mSourceType == OpportunityTargetTypes.PreviousSource || opportunity.SharedData.mSourceType == OpportunityTargetTypes.PreviousTarget)
				{
					OpportunityTargetTypes originalSourceType;
					string originalSourceData;
					if (FindOriginalSourceOrTarget(opportunity, opportunity.SharedData.mSourceType, out originalSourceType, out originalSourceData) != null)
					{
						opportunity.SharedData.mOriginalSourceType = originalSourceType;
					}
				}
				if (opportunity.SharedData.mTargetType == OpportunityTargetTypes.PreviousSource || opportunity.SharedData.mTargetType == OpportunityTargetTypes.PreviousTarget)
				{
					OpportunityTargetTypes originalTargetType;
					string originalTargetData;
					if (FindOriginalSourceOrTarget(opportunity, opportunity.SharedData.mTargetType, out originalTargetType, out originalTargetData) != null)
					{
						opportunity.SharedData.mOriginalTargetType = originalTargetType;
					}
				}
			}
		}

		/// <summary>
		/// Reads up to kNumEventListenerInfo event listener columns of one row in column order.
		/// Empty columns and events that ParseOneEvent rejects with null are skipped. The returned
		/// list is never null, but it can be empty.
		/// </summary>
		private static ArrayList ParseEvents(XmlDbRow dr, OpportunityNames opportunityName)
		{
			ArrayList events = new ArrayList();
			for (int i = 0; i < kNumEventListenerInfo; i++)
			{
				List<string> eventData = dr.GetStringList(sEventListenerColumns[i], ',', false);
				if (eventData.Count != 0)
				{
					Opportunity.OpportunitySharedData.EventInfo eventInfo = ParseOneEvent(eventData, dr, opportunityName);
					if (eventInfo != null)
					{
						events.Add(eventInfo);
					}
				}
			}
			return events;
		}
	}
}
