/*
 * Runs one interaction for each Sim in a group and reports when they are done. The constructor
 * records a pending interaction per Sim, arms a give-up alarm that calls Exit, and starts in the
 * idle child state. Begin switches to the running child state, which forces every pending
 * interaction and counts them down through the success and failure callbacks until it switches
 * back to idle. A Sim passed to Begin is moved to the yielding map instead, and its interaction
 * runs directly on the calling thread through a YieldingSimHelper. SetStateRecord remembers the
 * previous state, so entering idle after running fires OnFinishedRunning and
 * OnInteractionsFinished.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Situations
{
	public class GroupInteractionSituation : RootSituation
	{
		public delegate void InteractionsCompletedCallback(GroupInteractionSituation situation);

		public delegate void SimFinishedCallback(GroupInteractionSituation situation, Sim s, bool success);

		/// <summary>
		/// Pending interactions keyed by Sim. The running state forces every entry left here, and
		/// Begin or MoveToYieldingSims takes a Sim out of it.
		/// </summary>
		protected Dictionary<ObjectGuid, InteractionObjectPair> mSimToInteractionDictionary;

		/// <summary>
		/// Sims whose interaction Begin runs itself rather than forcing it. The map is cleared, and
		/// those Sims lose their role, when the idle state is entered.
		/// </summary>
		private Dictionary<ObjectGuid, InteractionObjectPair> mYieldingSimToInteractionDictionary;

		/// <summary>
		/// One helper per yielding Sim. Each is created once and reused across passes of Begin's
		/// loop, then stopped and emptied when the running state cleans up.
		/// </summary>
		private Dictionary<ObjectGuid, GroupInteractionRunningState.YieldingSimHelper> mSimToYieldingHelperDictionary = new Dictionary<ObjectGuid, GroupInteractionRunningState.YieldingSimHelper>();

		private AlarmHandle mGiveupTimer;

		public SimFinishedCallback OnSimFinished;

		public InteractionsCompletedCallback OnInteractionsFinished;

		/// <summary>
		/// Leaf of the child state that was active before the latest SetStateRecord. IsFinished and
		/// OnEnterIdleState test whether it was the running state.
		/// </summary>
		protected Situation mPreviousState;

		/// <summary>
		/// Non-null only while SetStateRecord is switching states. This stops an ending or cleanup
		/// during the switch from starting a second switch to idle.
		/// </summary>
		protected Situation mNextState;

		/// <summary>
		/// Entering this state clears the yielding Sims and, if it follows the running state,
		/// reports completion.
		/// </summary>
		protected class GroupInteractionIdleState : ChildSituation<GroupInteractionSituation>
		{
			private GroupInteractionIdleState()
			{
			}

			public GroupInteractionIdleState(GroupInteractionSituation parent)
				: base(parent)
			{
			}

			public override void Init(GroupInteractionSituation parent)
			{
				Parent.OnEnterIdleState();
			}
		}

		/// <summary>
		/// Forces the pending interactions on entry and returns to idle once every counted
		/// interaction has ended.
		/// </summary>
		protected class GroupInteractionRunningState : ChildSituation<GroupInteractionSituation>
		{
			[Persistable]
			public class YieldingSimHelper
			{
				public enum eState
				{
					NotStarted,
					Running,
					Interrupted,
					Completed
				}

				private GroupInteractionRunningState mGroupSituation;

				private Callback mCallbackOnSuccess;

				private Callback mCallbackOnFailure;

				private ObjectGuid mSimGuid;

				private InteractionObjectPair mIop;

				private eState mState;

				public eState State => mState;

				private YieldingSimHelper()
				{
				}

				public YieldingSimHelper(GroupInteractionRunningState situation, ObjectGuid simGuid, InteractionObjectPair iop)
				{
					mGroupSituation = situation;
					mCallbackOnSuccess = situation.EndingCallbackSuccess;
					mCallbackOnFailure = situation.EndingCallbackFailure;
					mSimGuid = simGuid;
					mIop = iop;
					mState = eState.NotStarted;
				}

				/// <summary>
				/// Runs synchronously. The state is Running while RunInteraction executes, and it
				/// is always Completed on return, whether or not the test passed. The interaction's
				/// own completion or failure callback then reaches End.
				/// </summary>
				public void Callback()
				{
					mState = eState.Running;
					Sim actor = GameObject.GetObject<Sim>(mSimGuid);
					InteractionInstance interactionInstance = mGroupSituation.CreateInteraction(actor, mIop);
					InteractionInstanceParameters parameters = interactionInstance.GetInteractionParameters();
					GreyedOutTooltipCallback tooltipCallback = null;
					if (mIop.InteractionDefinition.Test(ref parameters, ref tooltipCallback) == InteractionTestResult.Pass)
					{
						bool success = interactionInstance.RunInteraction();
						actor.ClearExitReasons();
						// Stop sets Interrupted while RunInteraction is still executing, so a
						// cancel by script is not also marked FailedToStart. Exit reasons are
						// cleared first, so any earlier reason is dropped.
						if (!success && mState != eState.Interrupted)
						{
							actor.AddExitReason(ExitReason.FailedToStart);
						}
						mState = eState.Completed;
						if (success)
						{
							interactionInstance.CallCallbackOnCompletion(actor);
						}
						else
						{
							interactionInstance.CallCallbackOnFailure(actor);
						}
					}
					else
					{
						mState = eState.Completed;
						actor.AddExitReason(ExitReason.FailedToStart);
						interactionInstance.CallCallbackOnFailure(actor);
					}
				}

				/// <summary>
				/// Only a helper whose interaction is currently executing is affected. A helper
				/// that has not started, or has completed, is left as it is.
				/// </summary>
				public void Stop()
				{
					if (mState == eState.Running)
					{
						mState = eState.Interrupted;
						Sim objectToCancel = GameObject.GetObject<Sim>(mSimGuid);
						objectToCancel.AddExitReason(ExitReason.CanceledByScript);
					}
				}
			}

			/// <summary>
			/// Interactions still outstanding: one per forced pending Sim plus one per helper run.
			/// Each success or failure callback subtracts one.
			/// </summary>
			private int mSimsLeft;

			private bool mRemovingFromQueues;

			private GroupInteractionRunningState()
			{
			}

			public GroupInteractionRunningState(GroupInteractionSituation parent)
				: base(parent)
			{
			}

			public override void Init(GroupInteractionSituation parent)
			{
				foreach (KeyValuePair<ObjectGuid, InteractionObjectPair> item in parent.mSimToInteractionDictionary)
				{
					Sim objectToForce = GameObject.GetObject<Sim>(item.Key);
					ForceSituationSpecificInteraction(item.Value.Target, objectToForce, item.Value.InteractionDefinition, null, EndingCallbackSuccess, EndingCallbackFailure);
					mSimsLeft++;
				}
			}

			public void EndingCallbackSuccess(Sim s, float x)
			{
				End(s, success: true);
			}

			public void EndingCallbackFailure(Sim s, float x)
			{
				End(s, success: false);
			}

			/// <summary>
			/// With three Sims, the third callback takes the count from 1 to 0 and switches to
			/// idle, unless SetStateRecord is already switching. OnSimFinished is told of every Sim
			/// before the count changes.
			/// </summary>
			private void End(Sim s, bool success)
			{
				if (Parent.OnSimFinished != null)
				{
					Parent.OnSimFinished(Parent, s, success);
				}
				mSimsLeft--;
				if (mSimsLeft <= 0 && Parent.mNextState == null)
				{
					GroupInteractionIdleState child = new GroupInteractionIdleState(Parent);
					Parent.SetStateRecord(child);
				}
			}

			protected override void ClearSituationSpecificInteractions()
			{
				foreach (InteractionInstance interactionInstance in mInteractions)
				{
					interactionInstance.InstanceActor.InteractionQueue.RemoveInteractionByRef(interactionInstance);
				}
				base.ClearSituationSpecificInteractions();
			}

			protected override void CleanUp()
			{
				// Removes this state's interactions from the Sims' queues, then stops the yielding
				// helpers.
				mRemovingFromQueues = true;
				long ticks = SimClock.CurrentTime().Ticks;
				// Iterates a snapshot so the loop does not walk mInteractions directly while
				// interactions are removed.
				List<InteractionInstance> l = new List<InteractionInstance>(mInteractions);
				foreach (InteractionInstance interactionInstance in l)
				{
					if (interactionInstance.InstanceActor.InteractionQueue != null)
					{
						interactionInstance.InstanceActor.InteractionQueue.RemoveInteractionByRef(interactionInstance);
					}
				}
				mRemovingFromQueues = false;
				ClearSituationSpecificInteractions();
				ClearYieldingSimHelpers();
				// When the situation ends without a switch to a new state (for example, through
				// the give-up alarm), the idle-entry work still runs here.
				if (Parent.mNextState == null)
				{
					Parent.OnEnterIdleState();
				}
				base.CleanUp();
			}

			/// <summary>
			/// Counts a yielding Sim toward mSimsLeft, so End waits for it as well.
			/// </summary>
			public void AddSimHelper(ObjectGuid simGuid, YieldingSimHelper helper)
			{
				mSimsLeft++;
			}

			private void ClearYieldingSimHelpers()
			{
				foreach (YieldingSimHelper value in Parent.mSimToYieldingHelperDictionary.Values)
				{
					value.Stop();
				}
				Parent.mSimToYieldingHelperDictionary.Clear();
			}

			/// <summary>
			/// Builds the interaction a yielding helper runs itself. It uses High priority and the
			/// same ending callbacks as the forced interactions.
			/// </summary>
			protected InteractionInstance CreateInteraction(Sim s, InteractionObjectPair iop)
			{
				return CreateSituationSpecificInteraction(iop.Target, s, iop.InteractionDefinition, new InteractionPriority(InteractionPriorityLevel.High), null, EndingCallbackSuccess, EndingCallbackFailure);
			}
		}

		protected GroupInteractionSituation()
		{
		}

		/// <summary>
		/// sims and iops are paired by index, so iops needs at least sims.Count entries. A Sim
		/// listed twice keeps its first pair.
		/// </summary>
		protected GroupInteractionSituation(List<Sim> sims, List<InteractionObjectPair> iops, Lot lot, float giveupTimeInMinutes)
			: base(lot)
		{
			int count = sims.Count;
			mSimToInteractionDictionary = new Dictionary<ObjectGuid, InteractionObjectPair>(count);
			for (int i = 0; i < count; i++)
			{
				AddSim(sims[i], iops[i]);
			}
			mYieldingSimToInteractionDictionary = new Dictionary<ObjectGuid, InteractionObjectPair>();
			mGiveupTimer = AlarmManager.AddAlarm(giveupTimeInMinutes, TimeUnit.Minutes, Exit, "GroupInteraction giveupAlarm", AlarmType.NeverPersisted, lot);
			SetState(new GroupInteractionIdleState(this));
		}

		/// <summary>
		/// Gives every Sim the same interaction pair.
		/// </summary>
		public static GroupInteractionSituation Create(List<Sim> sims, InteractionObjectPair iop, Lot lot, float giveupTimeInMinutes)
		{
			List<InteractionObjectPair> list = new List<InteractionObjectPair>(sims.Count);
			foreach (Sim sim in sims)
			{
				list.Add(iop);
			}
			return new GroupInteractionSituation(sims, list, lot, giveupTimeInMinutes);
		}

		public static GroupInteractionSituation Create(List<Sim> sims, List<InteractionObjectPair> iops, Lot lot, float giveupTimeInMinutes)
		{
			return new GroupInteractionSituation(sims, iops, lot, giveupTimeInMinutes);
		}

		/// <summary>
		/// Duplicate Sims are ignored, so the role is assigned only once per Sim.
		/// </summary>
		public virtual void AddSim(Sim sim, InteractionObjectPair interaction)
		{
			if (!mSimToInteractionDictionary.ContainsKey(sim.ObjectId))
			{
				sim.AssignRole(this);
				mSimToInteractionDictionary.Add(sim.ObjectId, interaction);
			}
		}

		/// <summary>
		/// Only a pending entry is dropped; a Sim already in the yielding map keeps its entry
		/// there.
		/// </summary>
		protected override void OnParticipantDeleted(Sim participant)
		{
			if (mSimToInteractionDictionary.ContainsKey(participant.ObjectId))
			{
				mSimToInteractionDictionary.Remove(participant.ObjectId);
				participant.RemoveRole(this);
			}
		}

		/// <summary>
		/// True when there is no child state, or when idle was entered from running. The idle state
		/// set by the constructor has no running predecessor, so a situation that has not begun is
		/// not finished.
		/// </summary>
		public bool IsFinished()
		{
			if (base.Child != null && (!(base.Child is GroupInteractionIdleState) || !(mPreviousState is GroupInteractionRunningState)))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Roles are removed from pending and yielding Sims that still exist, and the give-up alarm
		/// is removed.
		/// </summary>
		protected override void CleanUp()
		{
			foreach (KeyValuePair<ObjectGuid, InteractionObjectPair> item in mSimToInteractionDictionary)
			{
				Sim objectToUse = GameObject.GetObject<Sim>(item.Key);
				if (objectToUse != null)
				{
					objectToUse.RemoveRole(this);
				}
			}
			foreach (KeyValuePair<ObjectGuid, InteractionObjectPair> item2 in mYieldingSimToInteractionDictionary)
			{
				Sim objectToUse2 = GameObject.GetObject<Sim>(item2.Key);
				if (objectToUse2 != null)
				{
					objectToUse2.RemoveRole(this);
				}
			}
			AlarmManager.RemoveAlarm(mGiveupTimer);
			base.CleanUp();
		}

		/// <summary>
		/// The previous leaf is captured before SetState replaces the child, so the new state's
		/// Init can already see it.
		/// </summary>
		protected void SetStateRecord(Situation child)
		{
			mPreviousState = null;
			if (base.Child != null)
			{
				mPreviousState = base.Child.GetLeaf();
			}
			mNextState = child;
			SetState(child);
			mNextState = null;
		}

		public virtual void Begin(Sim sim)
		{
			// Sims still yielding from an earlier Begin stay yielding only if they are pending
			// again; otherwise their entry is dropped.
			ObjectGuid[] yieldingGuids = new ObjectGuid[mYieldingSimToInteractionDictionary.Keys.Count];
			mYieldingSimToInteractionDictionary.Keys.CopyTo(yieldingGuids, 0);
			mYieldingSimToInteractionDictionary.Clear();
			foreach (ObjectGuid objGuid in yieldingGuids)
			{
				MoveToYieldingSims(objGuid);
			}
			ObjectGuid simGuid = ObjectGuid.InvalidObjectGuid;
			if (sim != null)
			{
				simGuid = sim.ObjectId;
				MoveToYieldingSims(simGuid);
			}
			// The running state forces whatever is still pending, so the yielding Sim must already
			// be out of the pending map here.
			GroupInteractionRunningState groupInteractionRunningState = new GroupInteractionRunningState(this);
			SetStateRecord(groupInteractionRunningState);
			if (!(simGuid != ObjectGuid.InvalidObjectGuid))
			{
				return;
			}
			if (!mYieldingSimToInteractionDictionary.TryGetValue(simGuid, out InteractionObjectPair value))
			{
				return;
			}
			// The first pass runs the helper. Later passes find it Completed and sleep in steps of
			// 30 until the other Sims finish and the child state is no longer running.
			do
			{
				if (!mSimToYieldingHelperDictionary.ContainsKey(simGuid))
				{
					mSimToYieldingHelperDictionary.Add(simGuid, new GroupInteractionRunningState.YieldingSimHelper(groupInteractionRunningState, simGuid, value));
				}
				if (mSimToYieldingHelperDictionary[simGuid].State != GroupInteractionRunningState.YieldingSimHelper.eState.Completed)
				{
					groupInteractionRunningState.AddSimHelper(simGuid, mSimToYieldingHelperDictionary[simGuid]);
					mSimToYieldingHelperDictionary[simGuid].Callback();
				}
				else
				{
					Simulator.Sleep(30u);
				}
				groupInteractionRunningState = (base.Child as GroupInteractionRunningState);
			}
			while (groupInteractionRunningState != null);
		}

		/// <summary>
		/// Returns false and changes nothing when the Sim has no pending interaction.
		/// </summary>
		protected bool MoveToYieldingSims(ObjectGuid guid)
		{
			if (mSimToInteractionDictionary.TryGetValue(guid, out InteractionObjectPair value))
			{
				mYieldingSimToInteractionDictionary.Add(guid, value);
				mSimToInteractionDictionary.Remove(guid);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns null when sim is null or has no pending pair.
		/// </summary>
		protected InteractionObjectPair PopSimInteraction(Sim sim)
		{
			InteractionObjectPair result = null;
			if (sim != null && mSimToInteractionDictionary.TryGetValue(sim.ObjectId, out result))
			{
				mSimToInteractionDictionary.Remove(sim.ObjectId);
			}
			return result;
		}

		/// <summary>
		/// Reached from the idle state's Init, and from the running state's CleanUp when no switch
		/// is under way.
		/// </summary>
		public void OnEnterIdleState()
		{
			foreach (ObjectGuid yieldingGuid in mYieldingSimToInteractionDictionary.Keys)
			{
				Sim yieldingSim = GameObject.GetObject<Sim>(yieldingGuid);
				if (yieldingSim != null)
				{
					yieldingSim.RemoveRole(this);
				}
			}
			mYieldingSimToInteractionDictionary.Clear();
			if (mPreviousState is GroupInteractionRunningState)
			{
				OnFinishedRunning();
				if (OnInteractionsFinished != null)
				{
					OnInteractionsFinished(this);
				}
			}
		}

		/// <summary>
		/// Hook for subclasses, called just before OnInteractionsFinished.
		/// </summary>
		protected virtual void OnFinishedRunning()
		{
		}
	}
}
