/*
 * Adds opportunities to a Sim's active set, either new ones offered from the shared template table
 * or ones carried back from travel. A template is looked up by its guid in sDictionary, and a
 * cloned instance is filled with source, target, listeners, timeout and loss handling. The
 * instance is then stored in mValues keyed by its category, so a Sim holds at most one opportunity
 * per category. AddOpportunityNow builds the instance and may show the accept dialog; the private
 * AcceptOpportunity then wires it into EventTracker, the history, map tags and the mg callback.
 * Pending offers go through PopPending and are either accepted or rejected.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.EventSystem;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.UI.CAS;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.ObjectComponents;

namespace Sims3.Gameplay.Opportunities
{
	public partial class OpportunityManager : GenericManager<OpportunityNames, Opportunity, Opportunity>
	{
		/// <summary>
		/// Rebuilds a travelled opportunity from its export record, restoring listener progress
		/// rather than starting fresh. If the template is unknown or the category slot is already
		/// taken, nothing is added, but an expired record still fails the guid.
		/// </summary>
		private void AcceptOpportunityFromTravel(OpportunityHistory.OpportunityExportInfo exportInfo, Opportunity toAdd)
		{
			Opportunity opportunity = null;
			OpportunityManager.sDictionary.TryGetValue((ulong)toAdd.Guid, out opportunity);
			// Checking the category rather than the guid enforces one active opportunity per
			// category.
			bool flag = opportunity == null || this.mValues.ContainsKey((ulong)toAdd.OpportunityCategory);
			if (!flag)
			{
				if (opportunity.CompletionEvent != null)
				{
					// No previous target is passed here, because travel restores carry no
					// propagate info.
					EventListener eventListener = this.SetupOneListener(this.Actor, toAdd, opportunity.CompletionEvent, null);
					bool flag2 = eventListener != null;
					if (flag2)
					{
						toAdd.AddCompletionListener(eventListener);
						EventTracker.AddListener(eventListener);
					}
				}
				// The destination inventory must be set first, because the setup-object search
				// below reads it.
				toAdd.SetDestinationInventory();
				// The search for a setup object looks first in the destination inventory and only
				// falls back to scanning every GameObject in the world if nothing matches there. A
				// match is an object whose setup component names this opportunity's guid, and the
				// first match wins.
				bool flag3 = toAdd.SetupObjectType != 0;
				if (flag3)
				{
					bool flag4 = toAdd.DestinationInventory != null;
					if (flag4)
					{
						foreach (GameObject gameObject in toAdd.DestinationInventory.FindAll<GameObject>(false))
						{
							OpportunitySetupObjectComponent opportunitySetupObjectComponent = gameObject.OpportunitySetupObjectComponent;
							bool flag5 = opportunitySetupObjectComponent != null && opportunitySetupObjectComponent.Opportunity == toAdd.Guid;
							if (flag5)
							{
								toAdd.SetupObject = gameObject;
								break;
							}
						}
					}
					bool flag6 = toAdd.SetupObject == null;
					if (flag6)
					{
						foreach (GameObject gameObject2 in Queries.GetObjects<GameObject>())
						{
							OpportunitySetupObjectComponent opportunitySetupObjectComponent2 = gameObject2.OpportunitySetupObjectComponent;
							bool flag7 = opportunitySetupObjectComponent2 != null && opportunitySetupObjectComponent2.Opportunity == toAdd.Guid;
							if (flag7)
							{
								toAdd.SetupObject = gameObject2;
								break;
							}
						}
					}
				}
				// When no target was restored, the setup object becomes the target, so the
				// target-deleted listener added below watches it.
				bool flag8 = toAdd.TargetObject == null && toAdd.SetupObject != null;
				if (flag8)
				{
					toAdd.TargetObject = toAdd.SetupObject;
				}
				this.SetupTimeout(toAdd);
				this.SetupLoss(toAdd);
				toAdd.AddTargetDeletedListener();
				// This indexes exportInfo.ListenerStates and advances only when a listener is
				// created. The saved states must therefore line up, one for one and in EventList
				// order, with the non-null listeners built here. For example, if the second event
				// yields no listener, the third listener takes ListenerStates[1].
				int num = 0;
				foreach (Opportunity.OpportunitySharedData.EventInfo opportunitySharedData in opportunity.EventList)
				{
					EventListener eventListener2 = this.SetupOneListener(this.Actor, toAdd, opportunitySharedData, null);
					bool flag9 = eventListener2 != null;
					if (flag9)
					{
						EventListenerExportInfo eventListenerExportInfo = exportInfo.ListenerStates[num++];
						eventListener2.CompletionDelegate = new OnCompletion(OpportunityTrackerModel.FireOpportunitiesChanged);
						eventListener2.RestoreState(eventListenerExportInfo);
						toAdd.AddListener(eventListener2);
						// A listener that restored as already completed is kept on the opportunity
						// for progress display but is not registered with EventTracker again.
						bool flag10 = !eventListener2.IsCompleted;
						if (flag10)
						{
							EventTracker.AddListener(eventListener2);
						}
					}
				}
				// The opportunity is stored before OnAdded and the re-sent events, so handlers
				// that look up the manager can find it.
				this.mValues.Add((ulong)toAdd.OpportunityCategory, toAdd);
				toAdd.OnAdded();
				bool flag11 = toAdd.SetupObject != null;
				if (flag11)
				{
					// If the setup object is already in its completion state, the matching repair
					// or upgrade event is sent again. This lets the restored listeners observe
					// progress that happened before travel.
					bool flag12 = toAdd.SharedData.mSetupObjectCompletionState > OpportunityObjectState.NotPresent && toAdd.IsSetupObjectInProperState();
					if (flag12)
					{
						bool flag13 = toAdd.SharedData.mSetupObjectCompletionState == OpportunityObjectState.Repaired;
						if (flag13)
						{
							EventTracker.SendEvent(EventTypeId.kRepairedObject, this.mActor, toAdd.SetupObject);
						}
						else
						{
							bool flag14 = toAdd.SharedData.mSetupObjectCompletionState == OpportunityObjectState.HasUpgrade;
							if (flag14)
							{
								EventTracker.SendEvent(EventTypeId.kUpgradedObject, this.mActor, toAdd.SetupObject);
								EventTracker.SendEvent(EventTypeId.kSoupedUpSpeakers, this.mActor, toAdd.SetupObject);
							}
						}
					}
				}
				bool flag15 = this.Actor.MapTagManager != null && toAdd.MapTagDisplayType == Opportunity.OpportunitySharedData.MapTagOppDisplayType.NoMapTag;
				if (flag15)
				{
					this.Actor.MapTagManager.OpportunityAdded(toAdd);
				}
				// mg is an optional callback; true marks an addition, and RejectOpportunity passes
				// false.
				bool flag16 = this.mg != null;
				if (flag16)
				{
					this.mg(toAdd, true);
				}
				Tutorialette.TriggerLesson(Lessons.Opportunities, this.Actor);
				// HasHadAdventure makes the first-adventure HUD state appear only once per
				// history.
				bool flag17 = toAdd.IsAdventure && !this.OpportunityHistory.HasHadAdventure;
				if (flag17)
				{
					this.OpportunityHistory.HasHadAdventure = true;
					HudController.SetInfoState(InfoState.FirstOpportunity);
				}
				// A target destroyed during travel is reported through the same delegate that a
				// disposal event would use, so the normal deletion handling runs.
				bool flag18 = toAdd.TargetObject != null && toAdd.TargetObject.HasBeenDestroyed;
				if (flag18)
				{
					toAdd.TargetDeletedDelegate(new Sims3.Gameplay.EventSystem.Event(EventTypeId.kEventObjectDisposed, null, toAdd.TargetObject));
				}
				OpportunityTrackerModel.FireOpportunitiesChanged();
				// The expiry check runs only after the opportunity is fully added, so
				// FailOpportunity finds it in mValues.
				bool flag19 = exportInfo.ExpirationTime < SimClock.CurrentTime();
				if (flag19)
				{
					this.FailOpportunity(toAdd.Guid);
				}
			}
			else
			{
				bool flag20 = exportInfo.ExpirationTime < SimClock.CurrentTime();
				if (flag20)
				{
					this.FailOpportunity(toAdd.Guid);
				}
			}
		}

		/// <summary>
		/// Creates, sets up and optionally offers an opportunity by guid, returning true only when
		/// it is accepted and added. prevSource and prevTarget let a follow-up opportunity reuse
		/// the previous one's source or target, and opportunityChain overrides the computed parent
		/// list.
		/// </summary>
		public bool AddOpportunityNow(OpportunityNames guid, OpportunityManager.OpportunityPropagateInfo prevSource, OpportunityManager.OpportunityPropagateInfo prevTarget, List<OpportunityNames> opportunityChain, bool allowReject, out Opportunity opAdded)
		{
			opAdded = null;
			// When the player may reject, a modal dialog is required, so the call gives up if one
			// cannot be started now.
			bool flag = allowReject && !UIUtils.IsOkayToStartModalDialog(true);
			bool result;
			if (flag)
			{
				result = false;
			}
			else
			{
				Opportunity opportunity = null;
				OpportunityManager.sDictionary.TryGetValue((ulong)guid, out opportunity);
				bool flag2 = opportunity == null || this.mValues.ContainsKey((ulong)opportunity.OpportunityCategory);
				if (flag2)
				{
					result = false;
				}
				else
				{
					// A required world of Downtown is met when the Sim is in its own home world;
					// any other required world must equal the current world.
					bool flag3 = opportunity.TargetWorldRequired != WorldName.UndefinedWorld;
					if (flag3)
					{
						WorldName worldName = opportunity.TargetWorldRequired;
						if (worldName != WorldName.Downtown)
						{
							bool flag4 = worldName != GameUtils.GetCurrentWorld();
							if (flag4)
							{
								return false;
							}
						}
						else
						{
							bool flag5 = this.Actor.SimDescription.HomeWorld != GameUtils.GetCurrentWorld();
							if (flag5)
							{
								return false;
							}
						}
					}
					// Both the repeat rules in the history and the template's own availability
					// test for this Sim must pass.
					bool flag6 = !this.CheckRepeatOpportunity(opportunity.RepeatLevel, opportunity.Guid) || !opportunity.IsAvailable(this.Actor);
					if (flag6)
					{
						result = false;
					}
					else
					{
						// The template in sDictionary is shared, so all per-Sim state is set on a
						// clone.
						Opportunity opportunity2 = opportunity.Clone();
						opportunity2.Actor = this.Actor;
						opportunity2.WorldStartedIn = GameUtils.GetCurrentWorld();
						bool flag7 = opportunityChain != null;
						if (flag7)
						{
							opportunity2.ParentOpportunities = opportunityChain;
						}
						else
						{
							// Without an explicit chain, the ancestors are collected by following
							// mParentOpportunity links. For example, if A's parent is B, B's
							// parent is C and C has none, A gets the list [B, C]. A parent missing
							// from sDictionary is still added, and the walk then stops.
							bool flag8 = opportunity2.SharedData.mParentOpportunity != OpportunityNames.Undefined;
							if (flag8)
							{
								opportunity2.ParentOpportunities = new List<OpportunityNames>();
								OpportunityNames opportunityNames = opportunity2.SharedData.mParentOpportunity;
								do
								{
									opportunity2.ParentOpportunities.Add(opportunityNames);
									Opportunity opportunity3;
									bool flag9 = !OpportunityManager.sDictionary.TryGetValue((ulong)opportunityNames, out opportunity3);
									if (flag9)
									{
										opportunityNames = OpportunityNames.Undefined;
									}
									else
									{
										opportunityNames = opportunity3.SharedData.mParentOpportunity;
									}
								}
								while (opportunityNames != OpportunityNames.Undefined);
							}
						}
						// A PreviousSource or PreviousTarget source type copies all five source
						// fields from the propagate info. If that info is null, the code falls
						// through to the normal SetupSource path, and a failure there aborts the
						// offer.
						bool flag10 = opportunity2.SharedData.mSourceType == OpportunityTargetTypes.PreviousSource && prevSource != null;
						if (flag10)
						{
							opportunity2.SourceObject = prevSource.Obj;
							opportunity2.SourceData = prevSource.Data;
							opportunity2.SourceType = prevSource.Type;
							opportunity2.CustomSource = prevSource.CustomObj;
							opportunity2.OriginalSource = prevSource.Info;
						}
						else
						{
							bool flag11 = opportunity2.SharedData.mSourceType == OpportunityTargetTypes.PreviousTarget && prevTarget != null;
							if (flag11)
							{
								opportunity2.SourceObject = prevTarget.Obj;
								opportunity2.SourceData = prevTarget.Data;
								opportunity2.SourceType = prevTarget.Type;
								opportunity2.CustomSource = prevTarget.CustomObj;
								opportunity2.OriginalSource = prevTarget.Info;
							}
							else
							{
								bool flag12 = !this.SetupSource(opportunity2);
								if (flag12)
								{
									return false;
								}
							}
						}
						// A target taken from propagate info skips SetupTargets, so days and
						// required items are set up separately here.
						bool flag13 = opportunity2.SharedData.mTargetType == OpportunityTargetTypes.PreviousTarget && prevTarget != null;
						if (flag13)
						{
							opportunity2.TargetObject = prevTarget.Obj;
							opportunity2.TargetData = prevTarget.Data;
							opportunity2.TargetType = prevTarget.Type;
							opportunity2.CustomTarget = prevTarget.CustomObj;
							opportunity2.OriginalTarget = prevTarget.Info;
							this.SetupTargetDays(opportunity2);
							this.SetupTargetItemsRequired(opportunity2);
						}
						else
						{
							bool flag14 = opportunity2.SharedData.mTargetType == OpportunityTargetTypes.PreviousSource && prevSource != null;
							if (flag14)
							{
								opportunity2.TargetObject = prevSource.Obj;
								opportunity2.TargetData = prevSource.Data;
								opportunity2.TargetType = prevSource.Type;
								opportunity2.CustomTarget = prevSource.CustomObj;
								opportunity2.OriginalTarget = prevSource.Info;
								this.SetupTargetDays(opportunity2);
								this.SetupTargetItemsRequired(opportunity2);
							}
							else
							{
								bool flag15 = !this.SetupTargets(opportunity2);
								if (flag15)
								{
									return false;
								}
							}
						}
						this.SetupLocalization(opportunity2);
						// The last-given record is written before the dialog, so it holds even
						// when the player then rejects.
						this.OpportunityHistory.SetLastOpportunityGiven(opportunity.Guid, opportunity.OpportunityCategory);
						// Adventure takes precedence over Case, and Case applies only to career
						// opportunities for a Sim whose occupation is PrivateEye.
						OpportunityDialog.OpportunityType opportunityType = OpportunityDialog.OpportunityType.Normal;
						bool isAdventure = opportunity2.IsAdventure;
						if (isAdventure)
						{
							opportunityType = OpportunityDialog.OpportunityType.Adventure;
						}
						else
						{
							bool flag16 = opportunity2.IsCareer && this.Actor.Occupation is PrivateEye;
							if (flag16)
							{
								opportunityType = OpportunityDialog.OpportunityType.Case;
							}
						}
						// The dialog's Sim portrait guid stays invalid unless the source object is
						// a Sim.
						ObjectGuid guid2 = ObjectGuid.InvalidObjectGuid;
						GameObject gameObject = opportunity2.SourceObject;
						bool flag17 = gameObject == null && opportunity2.SourceObject != null;
						if (flag17)
						{
							gameObject = opportunity2.SourceObject;
						}
						bool flag18 = gameObject != null && gameObject is Sim;
						if (flag18)
						{
							guid2 = gameObject.ObjectId;
						}
						OpportunityDialog.MaptagObjectInfo maptagObjectInfo = default(OpportunityDialog.MaptagObjectInfo);
						GameObject gameObject2 = opportunity2.MapTagTarget;
						GameObject gameObject3 = gameObject2;
						maptagObjectInfo.mObjectGuid = ((gameObject2 != null) ? gameObject2.ObjectId : ObjectGuid.InvalidObjectGuid);
						// ulong.MaxValue in mLotId and mHouseholdLotId means no lot. The map tag
						// object becomes the lot itself when the target is a lot, or the target
						// Sim's home lot when the template asks for a special targeted lot.
						maptagObjectInfo.mLotId = ulong.MaxValue;
						Lot lot = gameObject2 as Lot;
						bool flag19 = lot != null;
						if (flag19)
						{
							maptagObjectInfo.mLotId = lot.LotId;
							gameObject3 = lot;
						}
						maptagObjectInfo.mHouseholdLotId = ulong.MaxValue;
						Sim sim = gameObject2 as Sim;
						bool flag20 = opportunity.MapTagDisplayType == Opportunity.OpportunitySharedData.MapTagOppDisplayType.SpecialTargetedLot && sim != null && sim.LotHome != null;
						if (flag20)
						{
							Lot lotHome = sim.LotHome;
							maptagObjectInfo.mHouseholdLotId = lotHome.LotId;
							gameObject3 = lotHome;
						}
						MapTagType type = MapTagType.Mission_Complete;
						bool bForceHighPriority = false;
						// The hack interaction type is resolved by name at run time, so it can be
						// compared against the interaction types in event data.
						Type typeFromHandle = Type.GetType("Sims3.Gameplay.Objects.Electronics.Computer+OpportunityHack+Definition,Sims3GameplayObjects");
						// Private eye cases use the Case map tag. The dialog is forced to high
						// priority for the three listed cases, or when the completion event or any
						// listed event is an interaction-success on the hack interaction. The
						// event list is scanned only when the completion event is not an
						// interaction-success.
						bool isPrivateEyeCase = opportunity2.IsPrivateEyeCase;
						if (isPrivateEyeCase)
						{
							type = MapTagType.Case;
							switch (opportunity2.Guid)
							{
							case OpportunityNames.EP2_Case_MissingFlamingoA3:
							case OpportunityNames.EP2_Case_MissingBook3:
							case OpportunityNames.EP2_Case_Spa4:
								bForceHighPriority = true;
								break;
							}
							bool flag21 = !bForceHighPriority;
							if (flag21)
							{
								bool flag22 = opportunity2.CompletionEvent != null && opportunity2.CompletionEvent.mEventId == EventTypeId.kInteractionSuccess;
								if (flag22)
								{
									Opportunity.OpportunitySharedData.InteractionCompleteEventInfo interactionCompleteEventInfo = opportunity2.CompletionEvent as Opportunity.OpportunitySharedData.InteractionCompleteEventInfo;
									bool flag23 = interactionCompleteEventInfo != null && interactionCompleteEventInfo.mInteractionDefinitionType == typeFromHandle;
									if (flag23)
									{
										bForceHighPriority = true;
									}
								}
								else
								{
									foreach (Opportunity.OpportunitySharedData.EventInfo eventInfo in opportunity2.EventList)
									{
										bool flag24 = eventInfo != null && eventInfo.mEventId == EventTypeId.kInteractionSuccess;
										if (flag24)
										{
											Opportunity.OpportunitySharedData.InteractionCompleteEventInfo interactionCompleteEventInfo = eventInfo as Opportunity.OpportunitySharedData.InteractionCompleteEventInfo;
											bool flag25 = interactionCompleteEventInfo != null && interactionCompleteEventInfo.mInteractionDefinitionType == typeFromHandle;
											if (flag25)
											{
												bForceHighPriority = true;
												break;
											}
										}
									}
								}
							}
						}
						maptagObjectInfo.mMapTag = new OpportunityDialogMapTag(gameObject3, this.Actor, type);
						string rewardText = Opportunity.GetRewardText(opportunity2.SharedData, this.Actor, opportunity2.TargetObject, opportunity2.SourceObject);
						// When allowReject is false, the dialog is never shown because of the
						// short circuit, and the opportunity is accepted directly.
						bool flag26 = allowReject && !OpportunityDialog.Show(opportunity2.IconImage, this.Actor.ObjectId, guid2, this.Actor.Name, opportunityType, opportunity2.Name, opportunity2.Description, opportunity2.Hint, rewardText, maptagObjectInfo, allowReject, opportunity2.SharedData.mAcceptDialogDescriptionBackground, false, bForceHighPriority);
						bool flag27 = flag26;
						if (flag27)
						{
							// A rejection is recorded in the history, and the clone is cleaned up
							// since it was never registered.
							this.OpportunityHistory.AddRejectedOpportunity(opportunity.Guid);
							opportunity2.Cleanup(false);
							result = false;
						}
						else
						{
							this.AcceptOpportunity(opportunity2, prevSource, prevTarget);
							opAdded = opportunity2;
							result = true;
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Offers by guid with no propagate info. When suppression is allowed and the option is set
		/// to 1, nothing is added at all and false is returned.
		/// </summary>
		public bool AddOpportunityNow(OpportunityNames guid, bool allowReject, bool allowSuppression)
		{
			uint num = 0u;
			bool flag = allowSuppression && OptionsModel.GetOptionSetting("SupressOpportunityDialogs", out num) && num == 1u;
			bool result;
			if (flag)
			{
				result = false;
			}
			else
			{
				Opportunity opportunity;
				result = this.AddOpportunityNow(guid, null, null, null, allowReject, out opportunity);
			}
			return result;
		}

		/// <summary>
		/// Refreshes the adventure collectible map tags after a removal, when the Sim has a map tag
		/// manager.
		/// </summary>
		protected override void OnRemoved(Opportunity value)
		{
			bool flag = this.Actor.MapTagManager != null;
			if (flag)
			{
				this.Actor.MapTagManager.UpdateAdventureCollectibleTags();
			}
		}

		/// <summary>
		/// Removes a pending offer by id, records it as last given and reports it to mg with false.
		/// An unknown id does nothing.
		/// </summary>
		public void RejectOpportunity(ulong oppID)
		{
			Opportunity opportunity = this.PopPending(oppID);
			bool flag = opportunity != null;
			if (flag)
			{
				this.OpportunityHistory.SetLastOpportunityGiven(opportunity.Guid, opportunity.OpportunityCategory);
				bool flag2 = this.mg != null;
				if (flag2)
				{
					this.mg(opportunity, false);
				}
			}
		}

		/// <summary>
		/// Removes a pending offer by id and accepts it with no propagate info. An unknown id does
		/// nothing.
		/// </summary>
		public void AcceptOpportunity(ulong oppID)
		{
			Opportunity opportunity = this.PopPending(oppID);
			bool flag = opportunity == null;
			if (!flag)
			{
				this.OpportunityHistory.SetLastOpportunityGiven(opportunity.Guid, opportunity.OpportunityCategory);
				this.AcceptOpportunity(opportunity, null, null);
			}
		}

		/// <summary>
		/// Picks the object a completion event points at. For a went-to-work event, teens and
		/// younger use the owner of their school's career location, and older Sims use their
		/// occupation's. Delivered-to-Sim and rabbit-hole-visit events use the target object, and
		/// every other case, or a missing location, gives null.
		/// </summary>
		private GameObject GetCompletionEventTarget(Opportunity toAdd)
		{
			switch (toAdd.CompletionEvent.mEventId)
			{
			case EventTypeId.kWentToWork:
				if (toAdd.Actor.SimDescription.TeenOrBelow)
				{
					bool flag = toAdd.Actor.School != null && toAdd.Actor.School.CareerLoc != null;
					if (flag)
					{
						return toAdd.Actor.School.CareerLoc.Owner;
					}
				}
				else
				{
					bool flag2 = toAdd.Actor.Occupation != null && toAdd.Actor.Occupation.CareerLoc != null;
					if (flag2)
					{
						return toAdd.Actor.Occupation.CareerLoc.Owner;
					}
				}
				break;
			case EventTypeId.kDeliveredToSim:
			case EventTypeId.kVisitedRabbitHole:
				return toAdd.TargetObject;
			}
			return null;
		}

		/// <summary>
		/// Registers a set-up clone as active, wiring its listeners and recording it in the
		/// history. The protection for source and target Sims is applied before the category check,
		/// so it is applied even if the opportunity is then not added.
		/// </summary>
		private void AcceptOpportunity(Opportunity toAdd, OpportunityManager.OpportunityPropagateInfo prevSource, OpportunityManager.OpportunityPropagateInfo prevTarget)
		{
			bool flag = toAdd.SourceObject is Sim;
			if (flag)
			{
				(toAdd.SourceObject as Sim).SimDescription.GetMiniSimForProtection().AddProtection(MiniSimDescription.ProtectionFlag.FullFromOpportunities);
			}
			bool flag2 = toAdd.TargetObject is Sim;
			if (flag2)
			{
				(toAdd.TargetObject as Sim).SimDescription.GetMiniSimForProtection().AddProtection(MiniSimDescription.ProtectionFlag.FullFromOpportunities);
			}
			Opportunity opportunity = null;
			OpportunityManager.sDictionary.TryGetValue((ulong)toAdd.Guid, out opportunity);
			// The same one-per-category rule as the travel path applies, and a clash exits
			// silently.
			bool flag3 = opportunity == null || this.mValues.ContainsKey((ulong)opportunity.OpportunityCategory);
			if (!flag3)
			{
				if (opportunity.CompletionEvent != null)
				{
					// prevTarget is passed on so listeners can be aimed at a target inherited from
					// the previous opportunity.
					EventListener eventListener = this.SetupOneListener(this.Actor, toAdd, opportunity.CompletionEvent, prevTarget);
					bool flag4 = eventListener != null;
					if (flag4)
					{
						toAdd.AddCompletionListener(eventListener);
						EventTracker.AddListener(eventListener);
					}
				}
				toAdd.SetDestinationInventory();
				// Unlike the travel path, new acceptances set up objects and interactions here,
				// and every created listener is registered fresh with EventTracker.
				this.SetupObjectsPostAcceptance(toAdd);
				this.SetupTimeout(toAdd);
				this.SetupLoss(toAdd);
				this.SetupInteractions(toAdd);
				toAdd.AddTargetDeletedListener();
				foreach (Opportunity.OpportunitySharedData.EventInfo opportunitySharedData in opportunity.EventList)
				{
					EventListener eventListener2 = this.SetupOneListener(this.Actor, toAdd, opportunitySharedData, prevTarget);
					bool flag5 = eventListener2 != null;
					if (flag5)
					{
						eventListener2.CompletionDelegate = new OnCompletion(OpportunityTrackerModel.FireOpportunitiesChanged);
						toAdd.AddListener(eventListener2);
						EventTracker.AddListener(eventListener2);
					}
				}
				// A Sim id of 0 means no Sim. The id comes from a Sim object if there is one,
				// otherwise from the custom source or target as a MiniSimDescription.
				ulong sourceSimId = 0UL;
				ulong targetSimId = 0UL;
				bool flag6 = toAdd.SourceObject is Sim;
				if (flag6)
				{
					sourceSimId = (toAdd.SourceObject as Sim).SimDescription.SimDescriptionId;
				}
				else
				{
					bool flag7 = toAdd.CustomSource != null;
					if (flag7)
					{
						sourceSimId = (toAdd.CustomSource as MiniSimDescription).SimDescriptionId;
					}
				}
				bool flag8 = toAdd.TargetObject is Sim;
				if (flag8)
				{
					targetSimId = (toAdd.TargetObject as Sim).SimDescription.SimDescriptionId;
				}
				else
				{
					bool flag9 = toAdd.CustomTarget != null;
					if (flag9)
					{
						targetSimId = (toAdd.CustomTarget as MiniSimDescription).SimDescriptionId;
					}
				}
				// The history gets the current-opportunity entry before the instance enters
				// mValues.
				this.Actor.SimDescription.OpportunityHistory.AddCurrentOpportunity(toAdd.OpportunityCategory, toAdd.Guid, sourceSimId, targetSimId, toAdd.ParentOpportunities, toAdd.TargetInteractionNumberItemsRequiredList(), toAdd.Name, toAdd.Description, toAdd.DeadlineString);
				this.mValues.Add((ulong)toAdd.OpportunityCategory, toAdd);
				toAdd.OnAdded();
				bool flag10 = this.Actor.MapTagManager != null && toAdd.MapTagDisplayType == Opportunity.OpportunitySharedData.MapTagOppDisplayType.NoMapTag;
				if (flag10)
				{
					this.Actor.MapTagManager.OpportunityAdded(toAdd);
				}
				bool flag11 = this.mg != null;
				if (flag11)
				{
					this.mg(toAdd, true);
				}
				Tutorialette.TriggerLesson(Lessons.Opportunities, this.Actor);
				bool flag12 = toAdd.IsAdventure && !this.OpportunityHistory.HasHadAdventure;
				if (flag12)
				{
					this.OpportunityHistory.HasHadAdventure = true;
					HudController.SetInfoState(InfoState.FirstOpportunity);
				}
				// A target that is already destroyed is routed through the deletion delegate at
				// once, so the opportunity reacts as if it had just been disposed.
				bool flag13 = toAdd.TargetObject != null && toAdd.TargetObject.HasBeenDestroyed;
				if (flag13)
				{
					toAdd.TargetDeletedDelegate(new Sims3.Gameplay.EventSystem.Event(EventTypeId.kEventObjectDisposed, null, toAdd.TargetObject));
				}
				OpportunityTrackerModel.FireOpportunitiesChanged();
			}
		}
	}
}
