/*
 * Adds the interior designer's renovation-mode flow: tuning values, a saved list of pending job
 * specs, and interactions that accept a renovation job, clear its lot, open Buy Mode on it and
 * later hand the finished job back to the client. EnterRenovationMode finds the designer's
 * renovation for a lot and, if the job isn't accepted yet, first runs ShowOpportunityDialog, which
 * reads its job from a field on its shared Singleton definition. It then queues WatchRenovation on
 * every other Sim on the lot; each of those reports back through ParentInteraction.OnSucceeded or
 * the OnFailed callback. After waiting, it removes the remaining Sims from the world and sets the
 * career's ActiveRenovation, and its Cleanup undoes both. CompleteRenovation routes to the
 * client's lot, may phone a distant client first, and then pushes CompleteRenovationSocial.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Visa;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
	public partial class InteriorDesigner : PortfolioActiveCareer
	{
		[Tunable]
		[TunableComment("Range:  0 - 10 Description: career level when the Discuss Renovation interaction becomes available.")]
		private static int kMinLevelForDiscussRenovation = 0;

		[Tunable]
		[TunableComment("Range:  true or false  Description:  Allows player to use the active household's family funds to cover going over-budget on a renovation.")]
		private static bool kAllowPlayerToUseFamilyFundsToGoOverBudget = true;

		/// <summary>
		/// With both this and kTaskTypeCountMax at 5, the range collapses to exactly five task
		/// types.
		/// </summary>
		[Tunable]
		[TunableComment("Range:  0 - 5  Description:  Minimum number of task types assigned for a job.")]
		private static int kTaskTypeCountMin = 5;

		[Tunable]
		[TunableComment("Range:  kTaskCountMin - 5  Description:  Maximum number of task types assigned for a job.")]
		private static int kTaskTypeCountMax = 5;

		[Tunable]
		[TunableComment("Range:  number of days  Description:  How long a job should be able to remain valid before it is given as an option.")]
		private static float kMinimumJobValidityLength = 2f;

		[Tunable]
		[TunableComment("Maximum number of story-progression related possible jobs to remember before forgetting old ones.")]
		private static int kMaximumLengthOfPendingEventDrivenJobQueue = 20;

		/// <summary>
		/// Checked on each pass of the wait loop in EnterRenovationMode.Run; the notification is
		/// shown at most once per run.
		/// </summary>
		[Tunable]
		[TunableComment("Time in minutes for the Sim to wait for people to exit a lot before showing the explanatory TNS.")]
		private static int kMaximumSimWaitTimeInMinutesBeforeShowingTNS = 5;

		/// <summary>
		/// Once this many minutes pass, Sims still walking away have their WatchRenovation
		/// cancelled and count as stragglers, and anyone left on the lot is then removed from the
		/// world anyway.
		/// </summary>
		[Tunable]
		[TunableComment("Time in minutes for the Sim to wait for people to exit a lot before entering renovation mode.")]
		private static int kMaximumSimWaitTimeInMinutes = 30;

		[Tunable]
		[TunableComment("Buyback value factor to apply to object prices when selling objects owned by the client if they have never depreciated. Range: 0 (existing objects are worthless when sold) to 1 (no fake depreciation at all).")]
		public static float kBuybackValueFactor = 0.4f;

		[Tunable]
		[TunableComment("At this level the Sim will get a tunable bonus to the value of homemade objects. Range: 1-10.")]
		private static int kLevelToGetHomemadeObjectBonus = 1;

		[Tunable]
		[TunableComment("Metric Tuning: Special Items: Bonus Simoleons awarded per home-made object if Sim's career level is high enough.")]
		public static int kHomemadeObjectBonusSimoleonsAwardedPerHomeMadeObject = 10;

		[Tunable]
		[TunableComment("Metric Tuning: Special Items: Bonus Simoleons awarded per personal object if Sim's career level is high enough.")]
		public static int kHomemadeObjectBonusSimoleonsAwardedPerPersonalObject = 90;

		[Tunable]
		[TunableComment("At this level the Sim will get a tunable discount to build & buy purchases. Range: 1-10.")]
		private static int kLevelToGetBuildBuyDiscount = 6;

		[Tunable]
		[TunableComment("Discount factor applied to Buy Mode prices when Sim is at or above kLevelToGetBuildBuyDiscount. Range: 0 (no discount) to 1 (free).")]
		public static float kBuyModeDiscountFactor = 0.4f;

		[Tunable]
		[TunableComment("Discount factor applied to Build Mode prices when Sim is at or above kLevelToGetBuildBuyDiscount. Range: 0 (no discount) to 1 (free).")]
		public static float kBuildModeDiscountFactor = 0.4f;

		/// <summary>
		/// Saved with the game because of PersistableStatic; the constructor argument only sets the
		/// starting capacity and does not cap the list's length.
		/// </summary>
		[PersistableStatic]
		private static List<RenovationCreationSpec> sPendingJobData = new List<RenovationCreationSpec>(kMaximumLengthOfPendingEventDrivenJobQueue);

		/// <summary>
		/// Shows the job offer for one renovation to the designer. The caller must set
		/// Singleton.Renovation before running it, and Run copies that value into an instance field
		/// so the notification buttons keep acting on the same job even if the shared field is
		/// later overwritten.
		/// </summary>
		private sealed class ShowOpportunityDialog : ImmediateInteraction<Sim, Sim>
		{
			[DoesntRequireTuning]
			public sealed class Definition : ActorlessInteractionDefinition<Sim, Sim, ShowOpportunityDialog>
			{
				/// <summary>
				/// Lives on the single shared Definition, so it holds whichever renovation was set
				/// last.
				/// </summary>
				public Renovation Renovation;

				protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
				{
					return LocalizeString(actor, kShowOpportunityDialogKeySuffix);
				}

				/// <summary>
				/// Always passes; the only caller shown, EnterRenovationMode.Run, runs this after
				/// its own checks.
				/// </summary>
				protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			[Tunable]
			[TunableComment("STC delta for accepting renovation")]
			private static float kRelationshipDeltaSTC = 50f;

			[Tunable]
			[TunableComment("LTR delta for accepting renovation")]
			private static float kRelationshipDeltaLTR = 1f;

			public static readonly Definition Singleton = new Definition();

			private Renovation renovation;

			protected override bool Run()
			{
				renovation = Singleton.Renovation;
				Sim createdSim = renovation.Occupation.OwnerDescription.CreatedSim;
				OpportunityDialog.MaptagObjectInfo mapTagInfo;
				mapTagInfo.mLotId = renovation.Lot.LotId;
				mapTagInfo.mMapTag = null;
				mapTagInfo.mObjectGuid = renovation.Client.ObjectId;
				mapTagInfo.mHouseholdLotId = ulong.MaxValue;
				string text = null;
				// Counts repeated task ids so each task type appears once in the objectives text;
				// for example PendingTasks [A, A, B] gives {A: 2, B: 1}, and A is localized in its
				// plural form.
				Dictionary<TaskId, int> dictionary = new Dictionary<TaskId, int>(0);
				foreach (TaskId pendingTask in renovation.PendingTasks)
				{
					if (dictionary.ContainsKey(pendingTask))
					{
						dictionary[pendingTask]++;
					}
					else
					{
						dictionary.Add(pendingTask, 1);
					}
				}
				foreach (KeyValuePair<TaskId, int> item in dictionary)
				{
					string arg = Occupation.LocalizeTrackedAsString(OccupationNames.InteriorDesigner, item.Key, item.Value > 1);
					string text2 = LocalizeString(renovation.Client, "BulletItem", arg);
					// Joins the bullet lines with newlines; with no pending tasks the text stays
					// null.
					if (text == null)
					{
						text = text2;
					}
					else
					{
						text = text + "\n" + text2;
					}
				}
				ThumbnailKey createdSimPortrait = ThumbnailKey.kInvalidThumbnailKey;
				ObjectGuid creatorGuid = createdSim.ObjectId;
				ObjectGuid subjectGuid = renovation.Client.ObjectId;
				string displayName = renovation.Client.Name;
				OpportunityDialog.OpportunityType opportunityType = OpportunityDialog.OpportunityType.WhimRequest;
				string localizedJobTitle = renovation.JobStaticData.LocalizedJobTitle;
				string description = LocalizeString(renovation.Client, "OppDialogDescriptionFormat", LocalizeJobDescription(renovation.Client.SimDescription, renovation.Id));
				string requirementsGoals = LocalizeString(renovation.Client, "OppDialogObjectiveFormat", LocalizeJobRequirementPreamble(renovation.Id), text);
				string reward = LocalizeString(renovation.Client, "OppDialogRewardFormat", renovation.JobStaticData.Budget, renovation.Fee);
				bool flag = OpportunityDialog.Show(createdSimPortrait, creatorGuid, subjectGuid, displayName, opportunityType, localizedJobTitle, description, requirementsGoals, reward, mapTagInfo);
				// Only an accepted dialog raises the relationship, accepts the job and may offer
				// the follow-up notification; a declined dialog returns false.
				if (flag)
				{
					createdSim.SocialComponent.AddRelationshipUpdate(renovation.Client, CommodityTypes.Friendly, kRelationshipDeltaSTC, kRelationshipDeltaLTR);
					renovation.AcceptJob();
					// The enter-or-visit choice is skipped while the designer is running
					// EnterRenovationMode, since that interaction goes on into renovation mode
					// itself.
					if (!(createdSim.CurrentInteraction is EnterRenovationMode))
					{
						StyledNotification styledNotification = createdSim.ShowTNSIfSelectable(TNSNames.InteriorDesignerAcceptRenovation, null, createdSim, AcceptJobEnterRenovationModeButtonPressed, AcceptJobVisitLotModeButtonPressed, createdSim.IsFemale, createdSim.IsFemale, new object[0]);
						if (styledNotification != null)
						{
							// The renovation keeps this notification so that the button handlers
							// and EnterRenovationMode.Run can close it, and the Closed handler
							// lets the renovation react when it goes away.
							styledNotification.Closed += renovation.OnAcceptedJobNotificationClosed;
							renovation.AcceptedJobNotification = styledNotification;
						}
					}
				}
				return flag;
			}

			/// <summary>
			/// Closes the notification, then queues EnterRenovationMode on the job's lot at
			/// user-directed priority.
			/// </summary>
			private void AcceptJobEnterRenovationModeButtonPressed()
			{
				renovation.CloseAcceptedJobNotification();
				Sim createdSim = renovation.Occupation.OwnerDescription.CreatedSim;
				EnterRenovationMode enterRenovationMode = EnterRenovationMode.Singleton.CreateInstance(renovation.Lot, createdSim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true) as EnterRenovationMode;
				createdSim.InteractionQueue.Add(enterRenovationMode);
			}

			/// <summary>
			/// Same as the enter button, but queues a plain VisitLot to the job's lot.
			/// </summary>
			private void AcceptJobVisitLotModeButtonPressed()
			{
				renovation.CloseAcceptedJobNotification();
				Sim createdSim = renovation.Occupation.OwnerDescription.CreatedSim;
				VisitLot visitLot = VisitLot.Singleton.CreateInstance(renovation.Lot, createdSim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true) as VisitLot;
				createdSim.InteractionQueue.Add(visitLot);
			}
		}

		/// <summary>
		/// Clears the renovation lot and puts the designer into Buy Mode on it; ICountsAsWorking
		/// marks it as work time.
		/// </summary>
		public class EnterRenovationMode : InteractionGameObjectHit<Sim, GameObject>, ICountsAsWorking
		{
			public sealed class Definition : InteractionDefinition<Sim, GameObject, EnterRenovationMode>, IAlwaysUseAutonomousOffLotToddlerRoutingRules
			{
				/// <summary>
				/// The label follows the job state: no renovation or accepted-but-not-started shows
				/// the begin text, not yet accepted shows the opportunity-dialog text, and a
				/// started job shows the continue text.
				/// </summary>
				public override string GetInteractionName(ref InteractionInstanceParameters parameters)
				{
					if (!TryGetCareerAndRenovationForLot(parameters.Actor as Sim, GetLotHit(ref parameters), out var _, out var job))
					{
						return LocalizeString(parameters.Actor, "BeginRenovation");
					}
					if (!job.Accepted)
					{
						return LocalizeString(parameters.Actor, kShowOpportunityDialogKeySuffix);
					}
					if (!job.Started)
					{
						return LocalizeString(parameters.Actor, "BeginRenovation");
					}
					return LocalizeString(parameters.Actor, "ContinueRenovation");
				}

				/// <summary>
				/// Not offered while the player has a travel request pending.
				/// </summary>
				protected override bool Test(Sim actor, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (TravelUtil.PlayerMadeTravelRequest)
					{
						return false;
					}
					return true;
				}

				public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					InteractionTestResult interactionTestResult = base.Test(ref parameters, ref greyedOutTooltipCallback);
					if (!InteractionDefinitionUtilities.IsPass(interactionTestResult))
					{
						return interactionTestResult;
					}
					return InteriorDesigner.Test(ref parameters, ref greyedOutTooltipCallback, out var _, out var _);
				}
			}

			/// <summary>
			/// Sims whose WatchRenovation was queued but who haven't yet reached their spot;
			/// OnSucceeded moves them to mSimsWatching, while OnFailed and the timeout move them to
			/// mSimStragglers.
			/// </summary>
			private List<Sim> mSimsWaitingFor = new List<Sim>();

			private List<Sim> mSimStragglers = new List<Sim>();

			private List<Sim> mSimsWatching = new List<Sim>();

			/// <summary>
			/// Every Sim taken out of the world here, so that Cleanup can put each one back.
			/// </summary>
			private List<Sim> mSimsRemovedFromWorld = new List<Sim>();

			/// <summary>
			/// True only after this instance set ActiveRenovation, so Cleanup clears only a value
			/// it set itself.
			/// </summary>
			private bool mSetRenovation;

			private static ulong kIconNameHash = ResourceUtils.HashString64("hud_iq_begincontinue_renovations");

			public static readonly Definition Singleton = new Definition();

			/// <summary>
			/// The actor's own off-lot spot, chosen in Run; while it is still Vector3.Empty,
			/// GetTargetPosition falls back to the base position.
			/// </summary>
			public Vector3 WatchPosition = Vector3.Empty;

			public override ThumbnailKey GetIconKey()
			{
				return new ThumbnailKey(new ResourceKey(kIconNameHash, 796721156u, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP13)), ThumbnailSize.Small);
			}

			public override Vector3 GetTargetPosition()
			{
				if (WatchPosition == Vector3.Empty)
				{
					return base.GetTargetPosition();
				}
				return WatchPosition;
			}

			public override Lot GetTargetLot()
			{
				if (Target is Lot lot)
				{
					return lot;
				}
				return base.GetTargetLot();
			}

			protected override bool Run()
			{
				if (!TryGetCareerAndRenovationForLot(Actor, GetTargetLot(), out var designer, out var renovation))
				{
					return false;
				}
				// An unaccepted job is offered first; declining ends this interaction. The
				// Singleton field is set before RunInteraction because that is when the dialog
				// reads it.
				if (!renovation.Accepted)
				{
					ShowOpportunityDialog showOpportunityDialog = ShowOpportunityDialog.Singleton.CreateInstance(Actor, Actor, GetPriority(), false, true) as ShowOpportunityDialog;
					ShowOpportunityDialog.Singleton.Renovation = renovation;
					if (!showOpportunityDialog.RunInteraction())
					{
						return false;
					}
				}
				// From here on the renovation is whatever the career reports as its current job
				// after the location is set, not the one looked up above; if that is not a
				// Renovation, the run ends.
				designer.SetCurrentJobLocation(GetTargetLot());
				renovation = designer.CurrentJob as Renovation;
				if (renovation == null)
				{
					return false;
				}
				if (Actor.LotCurrent != renovation.Lot && !Actor.RouteToLot(renovation.Lot.LotId))
				{
					return false;
				}
				// The actor is added so the road spot search below reserves a place for the
				// designer too.
				List<Sim> list = new List<Sim>(Queries.GetObjects<Sim>(renovation.Lot));
				if (!list.Contains(Actor))
				{
					list.Add(Actor);
				}
				// Asks for one road spot per Sim near the lot entry; for example 3 occupants plus
				// the actor requests 4 spots. If the search fails, everyone shares the entry
				// point.
				if (!World.FindPlacesOnRoad(Actor.Proxy, new ObjectGuid[0], renovation.Lot.EntryPoint(), FindPlaceOnRoadOption.GetFOV, (uint)list.Count, 3f, out var places, out var _))
				{
					places = new Vector3[1] { renovation.Lot.EntryPoint() };
				}
				// The spot index moves forward only when a WatchRenovation is actually queued and
				// wraps with the modulo, so Sims share spots when fewer are returned than asked
				// for; the actor takes the next spot after the last one handed out.
				int num = 0;
				foreach (Sim item in list)
				{
					if (item != Actor)
					{
						WatchRenovation watchRenovation = WatchRenovation.Singleton.CreateInstanceWithCallbacks(renovation.Lot, item, GetPriority(), Autonomous, CancellableByPlayer, null, null, OnFailed) as WatchRenovation;
						watchRenovation.WatchPosition = places[num];
						watchRenovation.ParentInteraction = this;
						if (item.InteractionQueue.AddNextIfPossible(watchRenovation))
						{
							num = (num + 1) % places.Length;
							mSimsWaitingFor.Add(item);
						}
						else if (item.SimDescription.ChildOrAbove)
						{
							if (item.LotCurrent == renovation.Lot)
							{
								item.RemoveFromWorld();
								mSimsRemovedFromWorld.Add(item);
							}
						}
						else
						{
							mSimStragglers.Add(item);
						}
					}
				}
				WatchPosition = places[num];
				if (!RouteOffLot(Actor, WatchPosition, renovation.Lot))
				{
					return false;
				}
				DateAndTime dateAndTime = SimClock.CurrentTime();
				bool flag = false;
				// Polls until every queued Sim has reached its spot or failed, with the two time
				// limits measured from dateAndTime.
				while (mSimsWaitingFor.Count > 0)
				{
					float num2 = SimClock.ElapsedTime(TimeUnit.Minutes, dateAndTime);
					if (num2 > (float)kMaximumSimWaitTimeInMinutesBeforeShowingTNS && !flag)
					{
						flag = true;
						Actor.ShowTNSIfSelectable(TNSNames.InteriorDesignerWaitingForClientsToExitLot, Actor, renovation.Lot);
					}
					if (num2 > (float)kMaximumSimWaitTimeInMinutes)
					{
						while (mSimsWaitingFor.Count > 0)
						{
							Sim sim = mSimsWaitingFor[0];
							sim.InteractionQueue.CancelAllInteractionsByType(WatchRenovation.Singleton);
							// Cancelling may already have run OnFailed, which moves the Sim, so it
							// is moved here only if still listed; either way each pass shrinks the
							// list and the loop ends.
							if (mSimsWaitingFor.Contains(sim))
							{
								mSimsWaitingFor.Remove(sim);
								mSimStragglers.Add(sim);
							}
						}
						break;
					}
					// An exit request or a travel request ends the interaction before the lot is
					// taken over.
					if (Actor.WaitForExitReason(1f) || TravelUtil.PlayerMadeTravelRequest)
					{
						return false;
					}
				}
				if (TravelUtil.PlayerMadeTravelRequest)
				{
					return false;
				}
				// Whoever is still on the lot is removed and tracked for restoring; they are
				// dropped from the stragglers because Cleanup will restore them.
				foreach (Sim item2 in Queries.GetObjects<Sim>(renovation.Lot))
				{
					item2.RemoveFromWorld();
					mSimsRemovedFromWorld.Add(item2);
					mSimStragglers.Remove(item2);
				}
				ActiveRenovation = renovation;
				mSetRenovation = true;
				Lot lot = ActiveRenovation.Lot;
				// The lot shows the level best suited to the actor while Buy Mode opens, and its
				// previous display level is restored after one yield.
				int lastDisplayedLevel = lot.LastDisplayedLevel;
				lot.LastDisplayedLevel = LotManager.GetBestLevelToDisplayForSim(Actor, lot);
				renovation.CloseAcceptedJobNotification();
				// Only a lot with a household switches into Buy Mode; on any other lot Run still
				// returns true with ActiveRenovation set.
				if (lot.Household != null)
				{
					GameStates.TransitionToBuyMode(lot, new EventArgs());
					Simulator.Sleep(0u);
				}
				lot.LastDisplayedLevel = lastDisplayedLevel;
				return true;
			}

			/// <summary>
			/// Called by WatchRenovation once its Sim has reached its spot and turned to face the
			/// lot.
			/// </summary>
			public void OnSucceeded(Sim sim)
			{
				mSimsWaitingFor.Remove(sim);
				mSimsWatching.Add(sim);
			}

			/// <summary>
			/// Registered as the failure callback for each WatchRenovation; the float argument is
			/// unused.
			/// </summary>
			private void OnFailed(Sim sim, float x)
			{
				mSimsWaitingFor.Remove(sim);
				mSimStragglers.Add(sim);
			}

			/// <summary>
			/// Undoes Run: clears ActiveRenovation if this instance set it, puts removed Sims back
			/// (resetting any that land somewhere unsafe), and cancels WatchRenovation on waiting
			/// and watching Sims, which ends their endless wait. The lists are copied with ToArray
			/// because they are changed inside the loops or by the cancel callbacks.
			/// </summary>
			public override void Cleanup()
			{
				if (mSetRenovation)
				{
					ActiveRenovation = null;
					mSetRenovation = false;
				}
				foreach (Sim item in mSimsRemovedFromWorld.ToArray())
				{
					item.AddToWorld();
					if (!item.IsInSafeLocation())
					{
						item.SetObjectToReset();
					}
					mSimsRemovedFromWorld.Remove(item);
				}
				foreach (Sim item2 in mSimsWaitingFor.ToArray())
				{
					if (item2.InteractionQueue != null)
					{
						item2.InteractionQueue.CancelAllInteractionsByType(WatchRenovation.Singleton);
					}
				}
				foreach (Sim item3 in mSimsWatching.ToArray())
				{
					if (item3.InteractionQueue != null)
					{
						item3.InteractionQueue.CancelAllInteractionsByType(WatchRenovation.Singleton);
					}
				}
				// Leaves the designer as a guest on the target lot.
				if (VisitSituation.FindVisitSituationInvolvingGuest(Actor) == null)
				{
					VisitSituation.Create(Actor, GetTargetLot());
				}
				base.Cleanup();
			}
		}

		public partial class CompleteRenovation : InteractionGameObjectHit<Sim, GameObject>
		{
			/// <summary>
			/// A client who is off the lot and farther than 20 units away is phoned before the
			/// hand-over social.
			/// </summary>
			private const float kMaxNoPhoneDistance = 20f;

			/// <summary>
			/// Set once the phone call is pushed, so when PhoneCallback pushes this interaction
			/// again, Run skips straight to the social.
			/// </summary>
			public bool PushedFromPhone;

			public bool ClientArrived;

			public Renovation Renovation;

			private static ulong kIconNameHash = ResourceUtils.HashString64("hud_iq_begincontinue_renovations_complete");

			public static readonly Definition Singleton = new Definition();

			/// <summary>
			/// Runs after the call ends: shows the on-my-way message and pushes this same
			/// interaction again as a continuation.
			/// </summary>
			private void PhoneCallback()
			{
				Actor.ShowTNSIfSelectable(TNSNames.RenovationCompleteOnMyWayMessage, Renovation.Client, null, null);
				Actor.InteractionQueue.PushAsContinuation(this, true);
			}

			public override bool Test()
			{
				InteractionTestResult x = TestHelper(Actor, GetTargetLot(), GetInteractionParameters().Target as Sim, false, GetInteractionName());
				return x.IsPass();
			}

			public override ThumbnailKey GetIconKey()
			{
				return new ThumbnailKey(new ResourceKey(kIconNameHash, 796721156u, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP13)), ThumbnailSize.Small);
			}

			/// <summary>
			/// A Sim target maps to that Sim's home lot, a Lot target to itself, and anything else
			/// to the base lot.
			/// </summary>
			public override Lot GetTargetLot()
			{
				if (Target is Sim sim)
				{
					return sim.LotHome;
				}
				return Target as Lot ?? base.GetTargetLot();
			}

			public override Vector3 GetTargetPosition()
			{
				if (Target is Lot)
				{
					return Target.Position;
				}
				return base.GetTargetPosition();
			}

			protected override bool Run()
			{
				if (!TryGetCareerAndRenovationForLot(Actor, GetTargetLot(), out var designer, out Renovation))
				{
					return false;
				}
				designer.SetCurrentJobLocation(GetTargetLot());
				Renovation = designer.CurrentJob as Renovation;
				if (Renovation == null)
				{
					return false;
				}
				// The route result isn't checked here; the exit-reason test below decides whether
				// to stop.
				if (Actor.LotCurrent != Renovation.Lot)
				{
					Actor.RouteToLot(Renovation.Lot.LotId);
				}
				// A route failure alone doesn't stop the hand-over; any other default exit reason
				// does.
				if (Actor.HasExitReason(ExitReason.Default) && !Actor.HasExitReason(ExitReason.RouteFailed))
				{
					return false;
				}
				if (VisitSituation.FindVisitSituationInvolvingGuest(Actor) == null)
				{
					VisitSituation.Create(Actor, Renovation.Lot);
				}
				// The client's role is removed before the hand-over.
				Role assignedRole = Renovation.Client.SimDescription.AssignedRole;
				if (assignedRole != null)
				{
					assignedRole.RemoveSimFromRole();
				}
				// Without a phone, or if the call can't be created, the code falls through and
				// pushes the social directly.
				if (Renovation.Client.LotCurrent != Renovation.Lot && Actor.GetDistanceToObject(Renovation.Client) > 20f && !PushedFromPhone)
				{
					IPhone iPhone = Actor.Inventory.Find<IPhone>();
					if (iPhone != null)
					{
						InteractionDefinition callGenericSingleton = iPhone.GetCallGenericSingleton();
						if (callGenericSingleton.CreateInstance(iPhone, Actor, new InteractionPriority(InteractionPriorityLevel.High), Autonomous, CancellableByPlayer) is ICallGeneric callGeneric)
						{
							callGeneric.CallbackGetInteractionName = GetInteractionName;
							callGeneric.CallbackOnCompletion = PhoneCallback;
							PushedFromPhone = true;
							return Actor.InteractionQueue.PushAsContinuation(callGeneric as InteractionInstance, true);
						}
					}
				}
				// The social targets the client and carries the renovation so it can complete the
				// job.
				CompleteRenovationSocial completeRenovationSocial = CompleteRenovationSocial.Singleton.CreateInstance(Renovation.Client, Actor, new InteractionPriority(InteractionPriorityLevel.High), Autonomous, CancellableByPlayer) as CompleteRenovationSocial;
				completeRenovationSocial.Renovation = Renovation;
				return Actor.InteractionQueue.PushAsContinuation(completeRenovationSocial, true);
			}
		}

		/// <summary>
		/// Queued by EnterRenovationMode on each other Sim: walks to WatchPosition off the lot,
		/// faces the lot, reports success to the parent, then waits until cancelled by the parent's
		/// timeout or Cleanup.
		/// </summary>
		private sealed class WatchRenovation : Interaction<Sim, Lot>
		{
			private sealed class Definition : InteractionDefinition<Sim, Lot, WatchRenovation>, IAlwaysUseAutonomousOffLotToddlerRoutingRules, InteractionDefinition
			{
				protected override string GetInteractionName(Sim actor, Lot target, InteractionObjectPair iop)
				{
					return LocalizeString(actor, "WatchRenovation");
				}

				protected override bool Test(Sim actor, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			/// <summary>
			/// Typed as the base InteractionDefinition because Definition is private to this class.
			/// </summary>
			public static readonly InteractionDefinition Singleton = new Definition();

			public EnterRenovationMode ParentInteraction;

			public Vector3 WatchPosition = Vector3.Empty;

			public override Vector3 GetTargetPosition()
			{
				return WatchPosition;
			}

			/// <summary>
			/// Reports the world lot so the spot is treated as off the renovation lot.
			/// </summary>
			public override Lot GetTargetLot()
			{
				return LotManager.GetWorldLot();
			}

			protected override bool Run()
			{
				// Fails only when routing fails and the Sim is still on the lot; a Sim already off
				// the lot counts as done. Returning here skips OnSucceeded, so the Sim stays in
				// the parent's waiting list until its failure callback or the timeout.
				if (!RouteOffLot(Actor, WatchPosition, Target) && Actor.LotCurrent == Target)
				{
					return false;
				}
				Actor.RouteTurnToFace(Target.Position);
				ParentInteraction.OnSucceeded(Actor);
				// Waits indefinitely; only a cancel or another exit reason ends this wait.
				Actor.WaitForExitReason(float.MaxValue);
				return true;
			}
		}
	}
}
