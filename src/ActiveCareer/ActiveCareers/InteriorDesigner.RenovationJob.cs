/*
 * Tracks one interior design renovation job from offer to completion. The constructor sets the
 * budget, balance, fee, worker and clients, groups the chosen tasks into Requirement objects, and
 * registers listeners that end the job when a client triggers an invalidating event. AcceptJob
 * records baseline room scores, the room count and the pool sizes of the lot. Changes to objects
 * are kept as Action entries, and each new or changed action is passed to every Requirement. The
 * IRenovationModel members feed the renovation UI, and OnCompletion turns the report tone into XP,
 * events and any charge to family funds.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Core;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Socializing;
using Sims3.UI.InteriorDesigner;
using Sims3.UI.Controller;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
    public partial class InteriorDesigner : PortfolioActiveCareer
    {

		#region Renovation classes
		public partial class Renovation : Job, IRenovationModel
		{
			/// <summary>
			/// Not saved with the job: filled by RegisterEventListeners in the constructor and
			/// again in PersistPostLoad, and emptied from the tracker in Cleanup.
			/// </summary>
			[Persistable(false)]
			private List<EventListener> mEventListeners = new List<EventListener>();

			/// <summary>
			/// Does no setup beyond the base constructor, so the fields keep their initializers and
			/// no listeners are registered here.
			/// </summary>
			private Renovation() : base() { }

			internal Renovation(RenovationCreationSpec spec) : base(spec)
			{
				// Budget and balance start equal, so Started turns true as soon as any spending
				// moves the balance.
				mBudget = JobStaticData.Budget;
				mBalance = JobStaticData.Budget;
				float xp;
				// The XP value is thrown away; only the cash amount is kept, as the fee.
				Occupation.TryGetXpAndCash(Id, out xp, out mFee);
				mSim = spec.mOccupation.OwnerDescription.CreatedSim;
				// Either client can be null when the spec has none; the listener registration
				// skips null clients.
				mPrimaryClient = (spec.PrimaryClient == null) ? null : spec.PrimaryClient.CreatedSim;
				mSecondaryClient = (spec.SecondaryClient == null) ? null : spec.SecondaryClient.CreatedSim;

				// The task list can repeat ids; the loop below turns each run of equal ids into
				// one Requirement with a count.
				mTasks = InteriorDesigner.ChooseTasksForJob(JobStaticData);
				mPendingTasks = new List<TaskId>(mTasks);

				// build the requirement objects looking at the tasks
				TaskId lastTaskId = TaskId.Invalid;
				Requirement lastRequirement = null;
				// Only neighbouring equal ids merge, because each id is compared with the previous
				// one only. For example, tasks [A, A, B, A] give A(2), B(1), A(1).
				foreach (TaskId taskId in mTasks)
				{
					if (lastTaskId != taskId)
					{
						lastTaskId = taskId;
						lastRequirement = new Requirement(taskId);
						mRequirements.Add(lastRequirement);
					}

					// Runs for every task, including the one that created the requirement, so a
					// single task gives a count of 1.
					lastRequirement.IncrementTaskCount();
				}

				RegisterEventListeners();
			}

			private void RegisterEventListeners()
			{
				RegisterEventListeners(mPrimaryClient, kUniversalInvalidatingEvents);
				RegisterEventListeners(mSecondaryClient, kUniversalInvalidatingEvents);

				// For these child-related jobs, an age transition of the secondary client also
				// makes the job invalid.
				switch (Id)
				{
					case JobId.NewBabyRedesign:
					case JobId.ToddlerRoomRedesign:
					case JobId.ChildRoomAddition:
					case JobId.ToddlerRoomAddition:
					case JobId.ChildBedroomRemodel:
						RegisterEventListeners(mSecondaryClient, EventTypeId.kSimAgeTransition);
						break;
				}
			}

			private void RegisterEventListeners(Sim actor, params EventTypeId[] eventTypeIds)
			{
				if (null == actor)
				{
					return;
				}

				foreach (EventTypeId eventTypeId in eventTypeIds)
				{
					// Each listener is limited to the given actor and calls JobBecameInvalid; the
					// handle is kept so Cleanup can remove it.
					mEventListeners.Add(EventTracker.AddListener(eventTypeId, JobBecameInvalid, actor));
				}
			}

			/// <summary>
			/// For events that carry a sim description, the job ends only if the description
			/// belongs to the primary or the secondary client; otherwise the listener is kept. Any
			/// other event type ends the job at once.
			/// </summary>
			private ListenerAction JobBecameInvalid(Event evt)
			{
				SimDescriptionEvent sde = (evt as SimDescriptionEvent);
				if (null != sde)
				{
					if (sde.SimDescription == null)
					{
						return ListenerAction.Keep;
					}

					if ((null == mPrimaryClient || sde.SimDescription != mPrimaryClient.SimDescription) && (null == mSecondaryClient || sde.SimDescription != mSecondaryClient.SimDescription))
					{
						return ListenerAction.Keep;
					}
				}

				this.LeaveJob(Career.LeaveJobReason.kJobBecameInvalid);

				// The listener removes itself because the job has already been left.
				return ListenerAction.Remove;
			}

			public bool Accepted
			{
				get
				{
					return mAccepted;
				}
			}

			public bool Started
			{
				get
				{
					// True once any action has been recorded or the balance differs from the
					// budget.
					return mActions.Count > 0 || mBalance != mBudget;
				}
			}

			public Sim Worker
			{
				get
				{
					return mSim;
				}
			}

			public Sim Client
			{
				get
				{
					return mPrimaryClient;
				}
			}

			public JobStaticData JobStaticData
			{
				get
				{
					// Looked up on first use and cached for later calls.
					if (null == mJobStaticData)
					{
						mJobStaticData = Occupation.GetJobStaticData(OccupationNames.InteriorDesigner, Id);
					}

					return mJobStaticData;
				}
			}

			public override bool UseSecondayMapTagColor
			{
				get	{ return mAccepted; }
			}

			public StyledNotification AcceptedJobNotification
			{
				set { mAcceptedJobNotification = value; }
			}

			public int Fee
			{
				get { return mFee; }
			}

			private List<RoomScore> mInitialEnvironmentScores = new List<RoomScore>();

			private List<Requirement> mRequirements = new List<Requirement>();

			private List<Action> mActions = new List<Action>();

			private List<GameObject> mObjectsMovedToFamilyInventory = new List<GameObject>();

			[Persistable(false)]
			private List<GameObject> mTintedObjects = new List<GameObject>();

			private int mPreviousRoomCount = -1;

			private int mPreviousPoolCount = -1;

			private int mPreviousPoolSize = -1;

			private List<GameObject> mReservedItems = new List<GameObject>();

			private List<string> mLocalizedMissingObjectNames = new List<string>();

			protected override void PushPerformJob()
			{
				Sim obj = Occupation.OwnerDescription.CreatedSim;
				// The same sim is both actor and target. The job is handed over through the
				// Renovation property of the shared Singleton, not the created instance.
				ShowOpportunityDialog foo = InteriorDesigner.ShowOpportunityDialog.Singleton.CreateInstance(obj, obj, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true) as ShowOpportunityDialog;
				ShowOpportunityDialog.Singleton.Renovation = this;
				obj.InteractionQueue.AddAfterCheckingForDuplicates(foo);
			}

			public override string JobInteractionName
			{
				get
				{
					return InteriorDesigner.LocalizeString(null, kShowOpportunityDialogKeySuffix);
				}
			}

			public void CloseAcceptedJobNotification()
			{
				// Null after OnAcceptedJobNotificationClosed runs, so calling this twice does
				// nothing.
				if (null != mAcceptedJobNotification)
				{
					mAcceptedJobNotification.CloseNow();
				}
			}

			public void OnAcceptedJobNotificationClosed()
			{
				mAcceptedJobNotification = null;
			}

			internal void AcceptJob()
			{
				mAccepted = true;

				CloseNewJobNotification();

				// The primary client is the sim used to score the rooms; these scores are the
				// baseline captured when the job is accepted.
				CalculateRoomEnvironmentScores(mPrimaryClient, mInitialEnvironmentScores);

				// The room count and the sorted pool sizes are saved here, at acceptance, as the
				// starting state of the lot.
				mInitialRoomCount = CountRooms();
				mInitialPoolSizes = GetPoolSizes();

				Occupation.RefreshMapTagForOccupation();
			}

			internal void DiscussRenovation()
			{
				++mDiscussedRenovationCount;
			}

			internal void TakeMeasurement()
			{
				++mTookMeasurementsCount;
			}

			internal bool TakeMeasurementsMaxedOut
			{
				get
				{
					// max the int index
					return mTookMeasurementsCount >= (kMetricTakeMeasurementsPointsAwardedForTakingMeasurements.Length - 1);
				}
			}

			internal bool TestTakeMeasurements(IGameObject target)
			{
				// Rugs never qualify for measurements.
				if (target is IRug)
				{
					return false;
				}

				// Builds a pretend action, as if the target had been bought and moved, and asks
				// each requirement whether such an action could count toward it; the first match
				// returns true.
				Action action = new Action(target as GameObject, Origin.Bought, ActionType.Moved);
				foreach (Requirement requirement in mRequirements)
				{
					if (requirement.CouldBeSatisfiedBy(action))
					{
						return true;
					}
				}

				return false;
			}

			private int CountRooms()
			{
				int count = 0;
				// Walks every display level from the minimum to the maximum, both included.
				LotDisplayLevelInfo info = World.LotGetDisplayLevelInfo(Lot.LotId);
				for (int level = info.mMin; level <= info.mMax; level++)
				{
					int[] roomIds = World.GetInsideRoomsAtLevel(Lot.LotId, level);
					foreach (int roomId in roomIds)
					{
						EnvironmentRoomInfo room = World.GetInformationAboutRoom(Lot.LotId, roomId);
						// Counts only rooms with a nonzero area and none of the flag bits in mask
						// 7 set.
						if (room.roomData.sizeInTileQuadrants > 0 && (room.roomData.flags & 7u) == 0u)
						{
							++count;
						}
					}
				}

				return count;
			}

			/// <summary>
			/// Returns the nonzero areas of the pool rooms, in tile quadrants.
			/// </summary>
			private List<int> GetPoolSizes()
			{
				List<int> poolSizes = new List<int>();

				int[] roomIds = World.GetPoolRooms(Lot.LotId);
				foreach (int roomId in roomIds)
				{
					EnvironmentRoomInfo room = World.GetInformationAboutRoom(Lot.LotId, roomId);
					if (room.roomData.sizeInTileQuadrants > 0)
					{
						poolSizes.Add((int)room.roomData.sizeInTileQuadrants);
					}
				}

				// Sorting in ascending order makes the result independent of the order in which
				// the rooms are returned.
				poolSizes.Sort();

				return poolSizes;
			}

			/// <summary>
			/// The parameter mSim hides the field of the same name. The result list is indexed by
			/// room id, and ids without a room hold InvalidRoomScore.
			/// </summary>
			private void CalculateRoomEnvironmentScores(Sim mSim, List<RoomScore> roomEnvironmentScores)
			{
				roomEnvironmentScores.Clear();

				// first make a list of rooms and a list of numbers.  the numbers are their ids.  the lists are list
				// of objects in them. also, the lists are so we can create a dictionary later per roomId.
				Dictionary<int, List<GameObject>> rooms = new Dictionary<int, List<GameObject>>();
				Dictionary<int, int> roomIdsToLevels = new Dictionary<int, int>();

				LotDisplayLevelInfo info = World.LotGetDisplayLevelInfo(Lot.LotId);
				for (int level = info.mMin; level <= info.mMax; level++)
				{
					int[] roomIds = World.GetInsideRoomsAtLevel(Lot.LotId, level);
					foreach (int roomId in roomIds)
					{
						// One object list for each inside room, plus its level, which is needed
						// later for the floor check.
						rooms[roomId] = new List<GameObject>();

						roomIdsToLevels[roomId] = level;
					}
				}

				// outside room is always a valid place to store objects.
				rooms[0] = new List<GameObject>();
				// Room 0 is given level 0, so its floor coverage is still checked.
				roomIdsToLevels[0] = 0;

				// add our objects into place
				foreach (GameObject obj in Queries.GetObjects<GameObject>(Lot))
				{
					// Objects with a negative room id are skipped. An object in a room not found
					// above adds a new entry for that room, and that room has no recorded level.
					int roomId = World.GetRoomId(Lot.LotId, obj.Position);
					if (roomId >= 0)
					{
						List<GameObject> objects;
						if (!rooms.TryGetValue(roomId, out objects))
						{
							rooms[roomId] = objects = new List<GameObject>();
						}

						objects.Add(obj);
					}
				}

				// do room calculations
				foreach (KeyValuePair<int, List<GameObject>> kvp in rooms)
				{
					RoomScore score = new RoomScore();
					int roomId = kvp.Key;
					// Pads the list so that the index roomId exists. For example, rooms {0, 3}
					// give a list of length 4 in which slots 1 and 2 stay invalid.
					while (roomEnvironmentScores.Count <= roomId)
					{
						roomEnvironmentScores.Add(RoomScore.InvalidRoomScore);
					}

					EnvironmentRoomInfo room = World.GetInformationAboutRoom(Lot.LotId, roomId);
					float lotArea = (float)room.roomData.sizeInTileQuadrants;
					if (0.0f == lotArea || (room.roomData.flags & 6u) != 0u)
					{
						// exteriors and pools (zero or really big) don't get bonuses
						score = RoomScore.InvalidRoomScore;
					}
					else
					{
						List<float> objectScoreList = new List<float>();
						float contributingObjectScore = 0.0f;
						float focalObjectScore = 0.0f;
						bool outside = LotManager.RoomIdIsOutside(roomId);

						foreach (GameObject obj in kvp.Value)
						{
							// Collects the score of each object and adds into the running
							// contributing and focal totals; score.IsLit is updated by reference.
							SimUpdate.CalculateObjectEnvironmentScore(mSim, obj, objectScoreList, ref contributingObjectScore, ref focalObjectScore, ref score.IsLit);
						}

						// Combines the per-object scores with the room area and whether the room
						// is outside.
						SimUpdate.CalculateContributingObjectScore(objectScoreList, ref contributingObjectScore, ref focalObjectScore, lotArea, outside);

						// Both values are missing fractions. For example, walls 0.8 covered and
						// floor 0.9 covered give 0.2 + 0.1 = 0.3 missing, and the room counts as
						// decorated only if that is below the unfinished-room threshold.
						float percentWallsMissing = 1f - World.GetPercentageOfWallsCovered(Lot.LotId, roomId);
						float percentFloorMissing = 1f - room.roomData.percentageOfCoveredFloorTiles;

						int level;
						// Rooms with no recorded level, such as those added only through objects,
						// are treated like upper floors and skip the floor check.
						if (!roomIdsToLevels.TryGetValue(roomId, out level) || level >= 1)
						{
							// upstairs don't have floors (at least not actiave or xml enclosed ones)
							percentFloorMissing = 0;
						}

						score.IsDecorated = (percentFloorMissing + percentWallsMissing) < BuffUnfinishedRoom.PercentMissingForBuff;

						score.EnvironmentScore = contributingObjectScore + focalObjectScore;

					}

					// Written by index, so the order in which the dictionary is walked does not
					// matter.
					roomEnvironmentScores[roomId] = score;
				}
			}

			public override bool SetupTasks()
			{
				// No per-task setup is needed; this only starts the music.
				StartMusic();

				return true;
			}

			protected override bool SetupTask(TaskId task)
			{
				return true;
			}

			protected override void CleanupTask(TaskId taskId)
			{
			}

			protected override bool IsComplete()
			{
				// Completion is not reported through this check; Complete calls OnCompletion
				// directly.
				return false;
			}

			protected override void ModifyXPAndCash(ref float xp, ref int cash)
			{
				// Only the three listed tones scale the XP; any other tone leaves it unchanged.
				// The bonus is added to the cash whatever the tone.
				switch (mReportTone)
				{
					case ReportTone.Bad:
						xp *= Renovation.kBadReviewXPMultiplier;
						break;

					case ReportTone.Neutral:
						xp *= Renovation.kNeutralReviewXPMultiplier;
						break;

					case ReportTone.Great:
						xp *= Renovation.kGoodReviewXPMultiplier;
						break;
				}

				cash += mBonusAwarded;
			}

			protected override void OnCompletion()
			{

				switch (mReportTone)
				{
					case ReportTone.Bad:
						EventTracker.SendEvent(EventTypeId.kInteriorDesignBadReview, mSim, mPrimaryClient);
						break;

					case ReportTone.Neutral:
						// A neutral report sends the good-review event.
						EventTracker.SendEvent(EventTypeId.kInteriorDesignGoodReview, mSim, mPrimaryClient);
						break;

					case ReportTone.Great:
						EventTracker.SendEvent(EventTypeId.kInteriorDesignGreatReview, mSim, mPrimaryClient);
						break;
				}

				if (mbDirtyObjectsPlaced || mbBrokenObjectsPlaced)
				{
					EventTracker.SendEvent(EventTypeId.kInteriorDesignPlacedDirtyBrokenObject, mSim, mPrimaryClient);
				}

				if (mbSpecialHandmadeObjectsUsed)
				{
					EventTracker.SendEvent(EventTypeId.kInteriorDesignPlacedHomemadeObject, mSim, mPrimaryClient);
				}

				if (mbSpecialPersonalizedObjectsUsed)
				{
					EventTracker.SendEvent(EventTypeId.kInteriorDesignPlacedPersonalizedObject, mSim, mPrimaryClient);
				}

				// The value is the bonus plus the fee. For example, a fee of 500 and a bonus of
				// 200 give 700.
				EventTracker.SendEvent(new IncrementalEvent(EventTypeId.kInteriorDesignAssignmentCompleted, mSim, mPrimaryClient, (float)(mBonusAwarded + mFee)));

				IPortfolioDigital portfolio = (Occupation as PortfolioActiveCareer).Portfolio;
				// A photo is offered only after a report that is not bad, and only when the
				// portfolio has no photo of this job yet.
				if (ReportTone.Bad != mReportTone && null != portfolio && !portfolio.HasPhotographOfJob(Id))
				{
					(Occupation as PortfolioActiveCareer).TryPushTakePhoto(this);
				}

				base.OnCompletion();

				// A negative balance is charged once. For example, a balance of -300 removes 300
				// from the family funds and stores -300, so a second call with the same balance
				// charges nothing.
				if (mBalance < 0 && mBalance != mDebitToFamilyFunds)
				{
					Actor.ModifyFunds(mBalance);
					mDebitToFamilyFunds = mBalance;
				}
			}

			public void Complete()
			{
				OnCompletion();
			}

			public override void LeaveJob(Career.LeaveJobReason leaveJobReason)
			{
				// The job stays open when its owner becomes inactive.
				if (leaveJobReason == Career.LeaveJobReason.kOwnerBecameInactive)
				{
					return;
				}

				base.LeaveJob(leaveJobReason);
			}

			public override void Cleanup()
			{
				base.Cleanup();

				foreach (EventListener eventListener in mEventListeners)
				{
					EventTracker.RemoveListener(eventListener);
				}
			}

			public override void PersistPostLoad()
			{
				base.PersistPostLoad();

				// The listeners are not saved, so they must be registered again after a load.
				RegisterEventListeners();
			}

			/// <summary>
			/// Tries three matches for each recorded action, in this order: the same instance; two
			/// interior-designer-aware objects that each see as equal to the other in either
			/// direction; or a dragged placeholder with an invalid id, the same catalog name and a
			/// position close to the last known one. In the last case the action is moved over to
			/// the live object.
			/// </summary>
			private bool TryGetAction(GameObject obj, out Action action)
			{
				foreach (Action act in mActions)
				{
					GameObject actObject = act.Item;

					if (actObject == obj)
					{
						action = act;
						return true;
					}

					// find object that is pre and post project
					IInteriorDesignerAwareObject actIDAO = obj as IInteriorDesignerAwareObject;
					IInteriorDesignerAwareObject objIDAO = actObject as IInteriorDesignerAwareObject;
					if (null != actIDAO && null != objIDAO)
					{
						if (actIDAO.EqualsForPurposesOfRenovation(objIDAO) || objIDAO.EqualsForPurposesOfRenovation(actIDAO))
						{
							action = act;
							return true;
						}
					}

					// find object with same id that hasn't been instantiated nor moved yet because it's just dragged.
					if (act.Change == ActionType.Moved && actObject.ObjectId == ObjectGuid.InvalidObjectGuid && act.LastKnownPosition.IsSimilarTo(obj.Position) && actObject.CatalogName == obj.CatalogName)
					{
						action = act;
						action.Item = obj;
						return true;
					}
				}

				action = null;
				return false;
			}

			private void UpdateOrCreateAction(GameObject obj, Origin origin, ActionType change)
			{
				Action action;

				// An object not seen before becomes a new action with the given origin. A known
				// object keeps its origin and only has its change type updated, and requirements
				// are told only when that type actually changes.
				if (!TryGetAction(obj, out action))
				{
					// it's new to us, so folks weren't supposed to have it.
					action = new Action(obj, origin, change);
					mActions.Add(action);
					ActionTaken(action);
				}
				else if (action.Change != change)
				{
					action.Change = change;
					ActionTaken(action);
				}

				if (action.Change == ActionType.Moved)
				{
					// this has to be added here and not just the TryGetAction method to
					// avoid bizarre race conditions.
					action.LastKnownPosition = new Vector3(obj.Position);
				}
			}

			/// <summary>
			/// Same as UpdateOrCreateAction, but objects with no recorded action are ignored.
			/// </summary>
			private void UpdateAction(GameObject obj, ActionType change)
			{
				Action action;

				if (!TryGetAction(obj, out action))
				{
					return;
				}

				if (action.Change != change)
				{
					action.Change = change;
					ActionTaken(action);
				}

				if (action.Change == ActionType.Moved)
				{
					// this has to be added here and not just the TryGetAction method to
					// avoid bizarre race conditions.
					action.LastKnownPosition = new Vector3(obj.Position);
				}
			}

			/// <summary>
			/// Every requirement is told about the action and decides on its own whether it counts.
			/// </summary>
			private void ActionTaken(Action action)
			{
				foreach (Requirement requirement in mRequirements)
				{
					requirement.ActionTaken(action);
				}
			}

			/// <summary>
			/// Backing delegate for the ModelUpdated event.
			/// </summary>
			private VoidEventHandler OnUpdate;

			public event VoidEventHandler ModelUpdated
			{
				add { OnUpdate += value; }
				remove { OnUpdate -= value; }
			}

			public string GetLabelText(Labels label)
			{
				// The key is the label's enum name added to the prefix. The amount labels pass
				// their value as a format argument, Title comes from the job data, and any other
				// label returns its name followed by " MISSING!".
				string key = "Ui/Caption/BuildBuy/InteriorDesigner:" + label;

				switch (label)
				{
					// IRenovationModel
					case Labels.Title:
						return this.JobStaticData.LocalizedJobTitle;

					case Labels.JobInteractionName:
					case Labels.Executive:
					case Labels.Remaining:
					case Labels.Budget:
					case Labels.Fee:
					case Labels.Client:
						return Sims3.Gameplay.Utilities.Localization.LocalizeString(key);

					case Labels.Balance:
						return Sims3.Gameplay.Utilities.Localization.LocalizeString(key, mBalance);

					case Labels.BudgetAmount:
						return Sims3.Gameplay.Utilities.Localization.LocalizeString(key, mBudget);

					case Labels.FeeAmount:
						return Sims3.Gameplay.Utilities.Localization.LocalizeString(key, mFee);

					case Labels.ClientName:
						return Sims3.Gameplay.Utilities.Localization.LocalizeString(key, mPrimaryClient);

					default:
						return label + " MISSING!";
				}
			}

			public List<ITraitEntryInfo> GetKnownTraits()
			{
				List<ITraitEntryInfo> knownTraits = new List<ITraitEntryInfo>();
				// A trait is listed only if it is visible, has a modifier, and the worker already
				// knows it through the relationship with that client.
				foreach (Trait trait in mPrimaryClient.TraitManager.List)
				{
					TraitNames traitName = trait.Guid;

					if (trait.IsVisible && TraitHasModifier(traitName))
					{
						Relationship rel = mSim.GetRelationship(mPrimaryClient, true);
						if (null != rel)
						{
							if (rel.KnownTraitsContains(mSim.SimDescription, (ulong)traitName))
							{
								knownTraits.Add(trait);
							}
						}
					}
				}

				if (null != mSecondaryClient)
				{
					foreach (Trait trait in mSecondaryClient.TraitManager.List)
					{
						TraitNames traitName = trait.Guid;

						if (trait.IsVisible && TraitHasModifier(traitName) && mSim.GetRelationship(mSecondaryClient, true).KnownTraitsContains(mSim.SimDescription, (ulong)traitName))
						{
							knownTraits.Add(trait);
						}
					}
				}

				return knownTraits;
			}

			public List<IRequirementModel> GetRequirements()
			{
				// Copies the items into a new list, so callers cannot change mRequirements.
				List<IRequirementModel> requirements = new List<IRequirementModel>(mRequirements.Count);
				foreach (IRequirementModel requirementModel in mRequirements)
				{
					requirements.Add(requirementModel);
				}
				return requirements;
			}

			public int AvailableFunds
			{
				get
				{
					// With this option set, family funds add to the balance. For example, a
					// balance of 1000 and funds of 5000 give 6000.
					if (InteriorDesigner.kAllowPlayerToUseFamilyFundsToGoOverBudget)
					{
						return mBalance + mSim.FamilyFunds;
					}

					return mBalance;
				}
			}
			
			public IInventory FamilyInventory
			{
				get
				{
					return mSim.Household.SharedFamilyInventory.InventoryComp.InventoryUIModel;
				}
			}

			// for the tinting and untinting code:
			//  history: Renovation Window -> Renovation Window option -> Row -> Requirement Item

			public void UserMousedOverRenovationWindow()
			{
				// TintObject skips actions that were not significantly changed.
				foreach (Action action in ScoringActions)
				{
					TintObject(action);
				}
			}

			public void UserMousedOverRequirementRow(IRequirementModel iRequirement)
			{
				// Old tints are cleared first, then only actions that could satisfy this row are
				// tinted; objects that were already on the lot are left out.
				ClearObjectTints();

				Requirement requirement = (Requirement)iRequirement;

				foreach (Action action in ScoringActions)
				{
					if ((action.Origin != Origin.Existed) && requirement.CouldBeSatisfiedBy(action))
					{
						TintObject(action);
					}
				}
			}

			public void UserMousedOverSceneWindow()
			{
				ClearObjectTints();
			}

			public void TurnIn()
			{
				// Only sets a flag; nothing is completed at this point.
				mPushCompleteOnExitBuildBuy = true;
			}

			private void TintObject(Action action)
			{
				if (action.SignificantlyChanged)
				{
					GameObject obj = action.Item;

					// Recorded so that ClearObjectTints can remove the highlight later.
					mTintedObjects.Add(obj);

					World.SetObjectHighlight(obj.ObjectId, true);
				}
			}

			private void ClearObjectTints()
			{
				foreach (GameObject obj in mTintedObjects)
				{
					World.SetObjectHighlight(obj.ObjectId, false);

					IInteriorDesignerAwareObject idAwareObject = obj as IInteriorDesignerAwareObject;
					if (null != idAwareObject)
					{
						// The canonical object can differ from the tinted one, so its highlight is
						// cleared as well.
						GameObject theObjToHighlight = idAwareObject.GetCanonicalObjectForRenovation();

						World.SetObjectHighlight(theObjToHighlight.ObjectId, false);
					}
				}

				mTintedObjects.Clear();
			}

			#region Metric Scoring : Special Objects

			internal bool ShouldApplyDefaultBuybackFactor(GameObject obj)
			{
				Action action;
				if (TryGetAction(obj, out action))
				{
					// True only for objects that were already on the lot; objects with no recorded
					// action return false.
					return (action.Origin == Origin.Existed);
				}

				return false;
			}

			#endregion

			/// <summary>
			/// Returns null when no proxy exists, when the target is a sub-object, or when the
			/// target is not a GameObject.
			/// </summary>
			private static GameObject GetObject(ObjectGuid guid)
			{
				IScriptProxy proxy = Simulator.GetProxyPreInit(guid);

				if (null != proxy)
				{
					if (proxy.Target is ISubObject)
					{
						return null;
					}

					return proxy.Target as GameObject;
				}

				return null;
			}
		}
		#endregion
    }
}
