using System;
using System.Collections.Generic;
using System.Linq;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Route=Sims3.SimIFace.Route;
using Slot=Sims3.SimIFace.Slot;
using RadialRangeDestination=Sims3.SimIFace.RouteDestinations.RadialRangeDestination;

namespace Sims3.Gameplay.ActorSystems
{
	/// <summary>
	/// This class allows a collection of Sims to wait their turn to "use" an object, one at a time.  Sims use it by entering it into a "queue."
	/// At any time, only one Sim is being serviced in the queue while others are waiting for their turn.  The serviced Sim remains so  for a
	/// amount of time based on an intelligent guess of how long it will take to complete the object's interaction.  Depending on behavior
	/// flags (explained below) Sims will either wait in a straight queueing line, or around the object in attempt to use the object when it
	/// gets open.  Lines on lots are saved out to disk and recreated when the game is reloaded.
	/// </summary>
	
	[Persistable]
	public class SimQueue
	{
		/// <summary>
		/// A "record" is kept for each Sim in a queue.  The record contains information about the state of the Sim in the queue.
		/// </summary>
		[Persistable]
		protected class QueueRecord
		{
			/// <summary>
			/// The Sim is the identity of the record; the queue holds at most one record per Sim,
			/// and WaitForTurn enforces this.
			/// </summary>
			public Sim Sim;
			public float Timeout;
			public WaitBehavior Behavior;
			public bool IsRouting;
			/// <summary>
			/// Set when a cut-in pushes this record past capacity. The record stays until its
			/// owning WaitForTurn loop notices the flag and removes it.
			/// </summary>
			public bool Evicted;

			private QueueRecord()
			{
			}

			public QueueRecord(Sim sim, float timeout, WaitBehavior behavior)
			{
				Sim = sim;
				Timeout = timeout;
				Behavior = behavior;
			}
		};

		public const int kMinQueueSize = 2;

		[Tunable]
		[TunableComment("Range: Positive floats.  " +
		        "Description: Minimum radial distance from door to route if using Door Routing Type.")]
		private static float kMinimumRadialDistanceFromDoor = 0.5f;

		[TunableComment("Range: Positive floats.  " +
		        "Description: Maximum radial distance from door to route if using Door Routing Type.")]
		[Tunable]
		private static float kMaximumRadialDistanceFromDoor = 2.5f;

		[Tunable]
		[TunableComment("Range: Positive floats.  " +
		        "Description: Minimum radial distance from Sim to route if using Door Routing Type.")]
		private static float kMinimumRadialDistanceFromSim = 1.0f;

		[TunableComment("Range: Positive floats.  " +
		        "Description: Maximum radial distance from Sim to route if using Door Routing Type.")]
		[Tunable]
		private static float kMaximumRadialDistanceFromSim = 2.5f;

		[TunableComment("Range: Positive floats.  " +
		        "Description: Minimum radial distance to route from object if hanging out by object, or no door found.")]
		[Tunable]
		private static float kMinimumRadialDistanceFromObject = 1.2f;

		[TunableComment("Range: Positive floats.  " +
		        "Description: Maximum radial distance to route from object if hanging out by object, or no door found.")]
		[Tunable]
		private static float kMaximumRadialDistanceFromObject = 3.0f;

		[Tunable]
		[TunableComment("Range: Positive floats.  " +
		        "Description: How long in Sim minutes the Sim should wait between line checks.")]
		private static float kCheckPeriodInMinutes = 1f;

		/// <summary>
		/// The maximum number of Sims that this line holds.
		/// </summary>
		private int mMaxLength;

		/// <summary>
		/// An internally managed list of Sims currently in the queue.  Never expose this information.
		/// </summary>
		protected List<QueueRecord> mQueue;

		/// <summary>
		/// Where Sims should circulate while waiting in this queue.
		/// </summary>
		private WaitLocation mWaitLocation;

		/// <summary>
		/// A bool that is set to true if lines that append to the end of the line (have a QueueRecord that has its IsRouting bool equal
		/// to false) in the LowerPriority will prevent an upgrading SimQueueBehindSlot from routing.  This is only needed in 
		/// SimQueueBehindSlot and should never be another value elsewhere.
		/// </summary>
		protected bool mRequireRouteFinishedBeforeMoving;

		protected SimQueue()
		{
		}

		/// <summary>
		/// Creates a new queue that holds maxLength Sims.
		/// </summary>
		/// <param name="waitLocation">Where Sims should circulate while waiting in this queue.</param>
		/// <param name="maxLength">The maximum number of Sims that this line holds.</param>
		public SimQueue(WaitLocation waitLocation, int maxLength)
		{
			mMaxLength = maxLength;
			mQueue = new List<QueueRecord>(maxLength);
			mWaitLocation = waitLocation;
			// With this true, a waiter does not route behind a Sim that is still routing. Only
			// SimQueueBehindSlot turns it off.
			mRequireRouteFinishedBeforeMoving = true; //SimQueueBehindSlot will override and set to false.  Others can't shuffle without respect to order.
		}

		/// <summary>
		/// Waits in line for a turn with the object.  Will wait forever if never adds exit reasons.
		/// </summary>
		/// <param name="interaction">The InteractionInstance from which this routine is called.</param>
		/// <param name="behavior">Determines how the Sim should behave while waiting (cut line, kick out Sims with lower priorities, etc.).  See SimQueue.WaitBehavior for more info.</param>
		/// <param name="exitReasons">What exit reasons will cause the Sim to return from this routine.</param>
		/// <param name="timeoutInMinutes">How long the Sim is willing to wait in line.  This is measured in Sim minutes, where 1 is about 1 real minute and one Sim hour is about an hour in game.</param>
		/// <returns>True if successful, false if not.</returns>
		/// <remarks>
		/// Sims using WaitForTurn will continue to wait for a turn until one of the following happens:
		/// 1.  They are serviced and can return true.
		/// 2.  They time out, remove themselves from the line, add the ObjectInUse and TimedOut exit reasons, and return false.
		/// 3.  They get an exit reason from exitTypes and remove themselves from the line and return false.
		/// Sims in a queue who get evicted will not attempt to wait their turn.
		/// </remarks>
		public bool WaitForTurn(InteractionInstance interaction, WaitBehavior behavior, ExitReason exitReasons, float timeoutInMinutes)
		{
			// If Target is not a GameObject, target is null. The routing helpers then dereference
			// it when the Sim is behind the head.
			IGameObject objTarget = interaction.Target as GameObject;
			return WaitForTurn(interaction, objTarget, behavior, exitReasons, timeoutInMinutes);
		}

		/// <summary>
		/// Waits in line for a turn with the object.  Will wait forever if never adds exit reasons.
		/// </summary>
		/// <param name="interaction">The InteractionInstance from which this routine is called.</param>
		/// <param name="behavior">How the Sim should behave while waiting (cut line, kick out Sims with lower priorities, etc.).  See SimQueue.WaitBehavior for more info.</param>
		/// <param name="target">An alternate target for routing.  Because Autonomy can share InteractionInstances between GameObjects with the same definition, the target may be incorrect.  Always pass in the intended target if called from Autonomy.  If
		/// called from another interaction, then pass in interaction.Target (or null for placement interactions).</param>
		/// <param name="exitReasons">The exit reasons will cause the Sim to return from this routine.</param>
		/// <param name="timeoutInMinutes">How long the Sim is willing to wait in line.  This is measured in Sim minutes, where 1 is about 1 real minute and one Sim hour is about an hour in game.</param>
		/// <returns>True if successful, false if not.</returns>
		/// <remarks>
		/// Sims using WaitForTurn will continue to wait for a turn until one of the following happens:
		/// 1.  They are serviced and can return true.
		/// 2.  They time out, remove themselves from the line, add the ObjectInUse and TimedOut exit reasons, and return false.
		/// 3.  They get an exit reason from exitReasons and remove themselves from the line and return false.
		/// Sims in a queue who get evicted will not attempt to wait their turn.
		/// </remarks>
		public bool WaitForTurn(InteractionInstance interaction, IGameObject target, WaitBehavior behavior, ExitReason exitReasons, float timeoutInMinutes)
		{
			if (interaction == null)
			{
				return false;
			}

			Sim sim = interaction.InstanceActor;

			int placeInLine = -1;
			for (int i = 0; i < mQueue.Count; i++)
			{
				if (mQueue[i].Sim == sim)
				{
					placeInLine = i;
					break;
				}
			}

			// Index 0 means this Sim is being serviced, so a repeat call succeeds without
			// re-queuing or routing.
			if (placeInLine == 0)
			{
				return true; // You are in line and your turn is up, proceed!
			}
			else if (placeInLine > 0)
			{
				if ((behavior & WaitBehavior.DontPlayRouteFail) == 0)
				{
					sim.PlayRouteFailure();
				}
				return false; // Phantom interactions, just return false since they shouldn't be added to the line.
			}

			// If not already in queue, are created just for this method (memory churn) and does not persist.
			QueueRecord record = new QueueRecord(sim, SimClock.ElapsedTime(TimeUnit.Minutes) + timeoutInMinutes, behavior);

			// Sort them in the lines, if necesary, otherwise return the end of the line.
			placeInLine = FindNewPlaceInLine(interaction, record, target);

			/* Kinda weird.  Keep in mind you add in the line at "placeInLine", not "placeInLine+1" (unless placeInLine==mQueue.Count, in which
			 * case it's the end of the line, then the two are the same). */
			if (placeInLine >= mMaxLength)
			{
				sim.AddExitReason(ExitReason.ObjectInUse);
				PlayRouteFail(behavior, target, sim);
				return false; // Well, can't sit in the queue.  That's full.  We don't provide "kick out the last sim" feature :)
			}

			// Insert at placeInLine pushing others out that are aren't ahead of this Sim.
			// Insert returns the location in line where the Sim should go (potentially cutting)
			mQueue.Insert(placeInLine, record); // Put me in!
			// The over-capacity Sim is only flagged here, not removed. It leaves the line through
			// its own WaitForTurn loop, so mQueue can hold mMaxLength + 1 records for a while.
			if (mQueue.Count > mMaxLength)
			{
				mQueue[mQueue.Count - 1].Evicted = true; // Put him out!
			}

			bool tryAnotherObjectCheck = false;
			int lastRoutingPlaceInLine = -1;

			// If cutting line or head of the line, start moving.  If placeInLine != 0 then Sim had to wait at least checkPeriodInMinutes minutes.
			while (placeInLine > 0 && !record.Evicted)
			{
				// Routing happens once on entry, and again only when the place changes and
				// RerouteWhenPlaceChanges is set. Without that flag a Sim keeps its first waiting
				// spot however far it moves up.
				if (lastRoutingPlaceInLine == -1 || lastRoutingPlaceInLine != placeInLine && (behavior & WaitBehavior.RerouteWhenPlaceChanges) != 0) // If no routing has occured or WaitLocation place has changed
				{
					if (placeInLine == 1)
					{
						if (!RouteToHeadOfLine(record, target, exitReasons))
						{
							break;
						}
					}
					else
					{
						QueueRecord otherRecord = mQueue[placeInLine - 1];

						// The behind the slot line,(which is the only route for which the route must be complete Late 
						// Priority) can't move up if the Sim is routing but the routing is not complete and the Late 
						// Priority Sim who moved ahead their place in the queue isn't routing.
						// OR
						// Sim couldn't route to line position.
						if ((!otherRecord.IsRouting || !mRequireRouteFinishedBeforeMoving) && !RouteBehindSim(record, target, mQueue[placeInLine - 1], exitReasons))
						{
							break;
						}
					}

					if (lastRoutingPlaceInLine == -1)
					{
						// The timeout is reset once, when the first routing pass succeeds, so time
						// spent walking to the line is not charged against the wait. Later
						// reroutes do not extend it again.
						record.Timeout = SimClock.ElapsedTime(TimeUnit.Minutes) + timeoutInMinutes; // Now that we're moving, extend the time-out
					}

					lastRoutingPlaceInLine = placeInLine;  
				}
			
				if ((behavior & WaitBehavior.OrderByProximity) != 0)
				{
					SortLineByDistance(target);
				}

				// We don't presume to stop routing just because we've made it to the head of the queue.
				placeInLine = GetCurrentPlaceInLine(record);

				// The replacement check runs only on the first pass, after the first route and
				// sort. A Sim that is already waiting never switches objects later.
				if (!tryAnotherObjectCheck) // "tryAnotherObjectCheck" always equals true in the second time through the loop.
				{
					tryAnotherObjectCheck = true;
					// interaction.Target == target limits switching to calls where the intended
					// target matches the interaction's own. Autonomy calls that pass a different
					// target never switch.
					if (interaction.Target == target && placeInLine != 0 && (behavior & (WaitBehavior.TryAnotherObjectIfLineExists | WaitBehavior.TryAnotherObjectIfNewLineExists)) != 0)
					{
						// TryAnotherObjectIfNewLineExists alone permits a switch only when
						// interaction.WasInUse is false. TryReplacementInteraction sets that flag
						// on the new interaction, so a Sim switches at most once through that
						// flag.
						if ((behavior & WaitBehavior.TryAnotherObjectIfLineExists) != 0 || !interaction.WasInUse)
						{
							if (TryReplacementInteraction(interaction))
							{
								// After a successful replacement placeInLine is nonzero, so the
								// cleanup below removes the record and adds ObjectInUse and
								// TimedOut on top of FailedToStart.
								break;
							}
						}
					}
				}

				// An evicted record stays in mQueue with placeInLine nonzero. The cleanup after
				// the loop removes it, so the evicted Sim returns false.
				if (placeInLine == 0 || record.Evicted)
				{
					break; // We've made it! Or we were evicted...
				}
				else if ((behavior & WaitBehavior.NeverWait) != 0 && placeInLine > 0)
				{
					break; // The debug SimQueueNoWait behavior terminates here if can't start immediately.
				}
				else if ((behavior & WaitBehavior.OnlyWaitAtHeadOfLine) != 0 && placeInLine > 1)
				{
					break; // Certain objects may prefer this behavior
				}
				else if ((behavior & WaitBehavior.KickOutLowerPrioritySimInObject) != 0 && placeInLine == 1)
				{
					// Get ahead of the Sim and exit immediately
					InteractionPriority priority = interaction.GetPriority();
					Sim otherSim = mQueue[0].Sim; // We don't know the target sim yet.  We're routing to line so get head of line.
					// This compares against the serviced Sim's current interaction. If that is
					// null, PriorityExceeds returns false, so nobody is kicked out, and
					// GiveUpIfSimCannotBeKickedOut then gives up.
					if (PriorityExceeds(priority, otherSim.CurrentInteraction))
					{
						// Adding the exit reason does not reorder the queue. This Sim reaches
						// index 0 only once the serviced Sim's record is removed from the line.
						otherSim.AddExitReason(ExitReason.PriorityOverride);
					}
					else if ((behavior & WaitBehavior.GiveUpIfSimCannotBeKickedOut) != 0)
					{
						break;
					}
				}

				// If you want something to happen (like looping) while waiting add the LoopIdle code here.
				sim.LoopIdle();

				// Do an incremental wait.  This little chunk keeps us checking to see if we need to reroute.
				if (WaitForExitReasonOnSim(sim, kCheckPeriodInMinutes, exitReasons))
				{
					break; // Means that one of the exit reasons was received.
				}

				// The line is re-sorted after the wait, so distance changes during the wait are
				// seen before the place and timeout checks. Sorting never moves this Sim ahead of
				// the Sim being serviced at index 0.
				if ((behavior & WaitBehavior.OrderByProximity) != 0)
				{
					SortLineByDistance(target);
				}

				placeInLine = GetCurrentPlaceInLine(record);

				float now = SimClock.ElapsedTime(TimeUnit.Minutes);
				// The timeout is checked only after a full check period, so a Sim can overrun it
				// by up to kCheckPeriodInMinutes.
				if (now > record.Timeout) // Bummer!
				{
					break;
				}
			}

			// If removed by 'break' and still in line, remove youself from the queue and return false.
			if (placeInLine != 0)
			{
				RemoveFromQueue(record);

				sim.AddExitReason(ExitReason.ObjectInUse);
				sim.AddExitReason(ExitReason.TimedOut);
				PlayRouteFail(behavior, target, sim);
				return false;
			}

			return true; // You've made it!
		}

		protected virtual bool WaitForExitReasonOnSim(Sim sim, float minutesToWait, ExitReason exitReasons)
		{
			return sim.WaitForExitReason(minutesToWait, exitReasons);
		}


		private void PlayRouteFail(WaitBehavior behavior, IGameObject target, Sim sim)
		{
			if ((behavior & WaitBehavior.DontPlayRouteFail) == 0)
			{
				GameObject obj = target as GameObject;
				if (obj != null && obj.ActorsUsingMe.Count > 0)
				{
					sim.PlayRouteFailure(obj.ActorsUsingMe[0].GetThoughtBalloonThumbnailKey());
				}
				else
				{
					sim.PlayRouteFailure();
				}
			}
		}

		/// <summary>
		/// Goes in line via WaitForTurn, but never waits if the Sim cannot start immediately.
		/// </summary>
		/// <returns>True if completes, false if aborted.</returns>
		public bool RouteAndOnlyUseIfLineIsEmpty(InteractionInstance interaction, ExitReason exitReasons)
		{
			Sim sim = interaction.InstanceActor;
			QueueRecord record = GetRecord(sim);
			
			if(record != null)
			{
				// An existing record is never re-queued. Only a Sim already at the head succeeds.
				int currentPlace = GetCurrentPlaceInLine(record);
				if(currentPlace == 0)
				{
					return true;
				}
				return false;
			}
			else
			{
				// NeverWait together with a zero timeout makes WaitForTurn return true only when
				// the Sim lands at index 0, which happens only with an empty line.
				if (WaitForTurn(interaction, SimQueue.WaitBehavior.NeverWait, exitReasons, 0f))
				{
					// The record is removed right after success, so the caller uses the object
					// without holding the line. Later callers see an empty queue again.
					RemoveFromQueue(sim);
					return true;
				}
				return false;
			}
		}

		public void RemoveFromQueue(Sim sim)
		{
			QueueRecord record = GetRecord(sim);
			if (record != null)
			{
				RemoveFromQueue(record);
			}
		}

		/// <summary>
		/// Tells you if there are Sims in the line.
		/// </summary>
		/// <returns>True if there is at least one Sim in the queue.  False othwerise.</returns>
		public bool HasMembers()
		{
			return (mQueue.Count > 0);
		}

		/// <summary>
		/// Returns the number of Sims in the line currently.
		/// </summary>
		/// <returns>An int >= 0.</returns>
		public int MemberCount()
		{
			return (mQueue.Count);
		}

		/// <summary>
		/// The first Sim in the queue.
		/// </summary>
		public Sim FirstSim
		{
			get 
			{
				if (mQueue.Count > 0)
				{
					return mQueue[0].Sim;
				}

				return null;
			}
		}

		public List<Sim> SimsInQueue
		{
			get
			{
				if (mQueue == null)
					return null;

				List<Sim> list = null;
				foreach (QueueRecord record in mQueue)
				{
					// Lazy.Add creates the list on first use, so an empty queue yields null, not
					// an empty list.
					Lazy.Add(ref list, record.Sim);
				}

				return list;
			}
		}

		public void DoReset()
		{
			// Clearing drops the records but does not change any Evicted flags. Sims still inside
			// WaitForTurn find themselves missing from the line (place -1) and leave through the
			// failure path.
			mQueue.Clear();
		}

		/******************************PRIVATE************************/

		private void RemoveFromQueue(QueueRecord record)
		{
			// Removal is by record reference, so a stale record does nothing.
			mQueue.Remove(record);
		}

		/// <summary>
		/// Returns the record where sim = sim.
		/// </summary>
		/// <param name="sim">The sim you're searching for.</param>
		/// <returns>The record for that Sim.  If it's not there, returns null.</returns>
		private QueueRecord GetRecord(Sim sim)
		{
			foreach (QueueRecord record in mQueue)
			{
				if (record.Sim == sim)
				{
					return record;
				}
			}

			return null;
		}

		/// <summary>
		/// Sorts the queue records by closest to the target.
		/// </summary>
		/// <param name="target">The object/location that we're basing our sort upon.</param>
		protected virtual void SortLineByDistance(IGameObject target)
		{
			// List.Sort is not stable: Sims at equal distance may swap places between sorts. Index
			// 0 is pinned, so the Sim being serviced keeps the head.
			if (mQueue.Count < 2)
			{
				return;
			}
			QueueRecord head = mQueue[0];
			mQueue.RemoveAt(0);
			mQueue.Sort(
				delegate(QueueRecord a, QueueRecord b)
				{
					float aDistance = a.Sim.GetDistanceToObjectSquared(target);
					float bDistance = b.Sim.GetDistanceToObjectSquared(target);
					return aDistance.CompareTo(bDistance);
				});
			mQueue.Insert(0, head);
		}

		/// <summary>
		/// Gets the place in line for a particular QueueRecord.  0 is at the head of the line.
		/// </summary>
		/// <param name="record">The line in which we're looking for a specific record.</param>
		/// <returns>The index of the location in line for this record.  0 is the front of the line.</returns>
		private int GetCurrentPlaceInLine(QueueRecord record)
		{
			int place = 0;
			foreach (QueueRecord testRecord in mQueue)
			{
				if (record == testRecord)
				{
					return place;
				}
				place++;
			}
			// -1 means the record is no longer in the line, for example after DoReset or removal.
			// WaitForTurn treats any nonzero value as failure.
			return -1;
		}


		/// <summary>
		/// Gets the last Sim in the queue.
		/// </summary>
		/// <returns>The last Sim in the queue.  If the queue is empty, it returns null.</returns>
		private QueueRecord GetEndOfLine()
		{
			if (mQueue.Count > 0)
			{
				return mQueue[mQueue.Count - 1];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Checks to see if priority is greater that otherInteraction's priority.
		/// </summary>
		/// <param name="priority">The InteractionPriority we're comparing against.</param>
		/// <param name="otherInteraction">The otherInteraction we're comparing with.</param>
		/// <returns>True if the interaction's priority passed in exceeds the otherInteraction's priority passed in, false otherwise.</returns>
		private bool PriorityExceeds(InteractionPriority priority, InteractionInstance otherInteraction)
		{
			if (otherInteraction != null)
			{
				InteractionPriority otherPriority = otherInteraction.GetPriority();
				// Strictly greater: equal priority does not count as exceeding, so equal-priority
				// Sims keep their order and are not kicked out.
				return (priority.CompareTo(otherPriority) > 0);
			}

			return false;
		}

		/// <summary>
		/// Sorts or inserts record in the queue appropriately.
		/// </summary>
		/// <param name="interaction">The Sim who just entered their line "record."</param>
		/// <param name="record">The so-named sorting SimQueue item</param>
		/// <param name="target">The object for which the Sim wants to go in line.</param>
		private int FindNewPlaceInLine(InteractionInstance interaction, QueueRecord record, IGameObject target)
		{
			// The result ranges from 0 to mQueue.Count. The loops below stop at 1, so index 0, the
			// Sim being serviced, is never displaced on insertion.
			int place = mQueue.Count; // Going to put you at the end of the line for now.
			if (place == 0)
			{
				return 0; // Queue curently empty, we'll start it here, end of the line is head of the line today. 
			}

			if ((record.Behavior & WaitBehavior.CutToHeadOfLine) != 0)
			{
				// CutToHeadOfLine is checked before the other flags and returns at once, so
				// priority and proximity ordering are ignored when it is set.
				return 1; // Pushing to the front of the queue, behind Sim being serviced currently (index 0).
			}

			if ((record.Behavior & WaitBehavior.CutAheadOfLowerPrioritySims) != 0)
			{
				InteractionPriority priority = interaction.GetPriority();
				while (place > 1)
				{
					QueueRecord lastRecord = mQueue[place - 1];
					InteractionInstance heldInteraction = lastRecord.Sim.CurrentInteraction;
					// Waiters with no current interaction are passed over, as if lower priority.
					// Example: priorities [serviced, High, null, Low] with a Normal newcomer give
					// place 2.
					if (heldInteraction != null && !PriorityExceeds(priority, heldInteraction))
					{
						// Found a point where there's an interaction with at least equal priority as we
						// currently have, so break out of the loop.
						break;
					}

					// decrement place so new record goes ahead of last
					--place;
				}
			}
			else if ((record.Behavior & WaitBehavior.OrderByProximity) != 0)
			{
				float distanceToObject = record.Sim.GetDistanceToObjectSquared(target);
				while (place > 1) // Don't need to look at 1st element to know that we can go behind it.
				{
					QueueRecord lastRecord = mQueue[place - 1];
					float distance = lastRecord.Sim.GetDistanceToObjectSquared(target);
					// Only a strictly closer Sim stops the scan, so a newcomer at equal distance
					// goes ahead of it.
					if (distance < distanceToObject)
					{
						// Found a point where distance is greater, so break out of the loop.
						break;
					}

					// decrement place so new record goes ahead of last
					--place;
				}
			}
			return place;
		}

		/// <summary>
		/// Routes a Sim to the head of the line.  If that can't be done, then it tries OrientAndRouteNearBehindObject.
		/// </summary>
		/// <param name="target">The object the Sim want to use.</param>
		/// <param name="exitReasons">Any exit reasons during the routing.</param>
		/// <returns>True if successful, false otherwise.</returns>
		/// <remarks>Must override this in any WaitLocation other than DoorOutsideRoomOfTarget, HangAroundNearObject or StayAtCurrentLocation.</remarks>
		protected virtual bool RouteToHeadOfLine(QueueRecord record, IGameObject target, ExitReason exitReasons)
		{
			bool success = false;
			try
			{
				// IsRouting stays true for the whole route, and the finally block clears it even
				// if routing throws. Sims behind read this flag to decide whether to skip moving.
				record.IsRouting = true;
				// WaitLocation values with no case here leave success false, so the Sim gives up
				// unless a subclass overrides this.
				switch (GetWaitLocation(record))
				{
					case WaitLocation.DoorOutsideRoomOfTarget:
						success = RouteNearDoorForObject(record.Sim, target, exitReasons);
						break;
					case WaitLocation.HangAroundNearObject:
						success = RouteNearObject(record.Sim, target, exitReasons);
						break;
					case WaitLocation.StayAtCurrentLocation:
						success = true;
						break;
				}
			}
			finally
			{
				record.IsRouting = false;
			}
			return success;
		}

		private WaitLocation GetWaitLocation(QueueRecord record)
		{
			WaitLocation location = mWaitLocation;

			// Check Posture to make sure the Sim isn't in an Invisible body state.
			if (!record.Sim.Posture.AllowsRouting())
			{
				// A posture that cannot route forces StayAtCurrentLocation, which reports success
				// without moving.
				location = WaitLocation.StayAtCurrentLocation;
			}

			return location;
		}

		/// <summary>
		/// Routes a Sim to immediately behind another Sim.  If that route is unsuccessful it routes to no closer than kMinimumRadialDistanceFromSim from the
		/// Sim in front of the Sim.
		/// </summary>
		/// <param name="otherSim">The Sim in front of the target.</param>
		/// <param name="exitReasons">Any exit reasons during the routing.</param>
		/// <returns>True if successful, false otherwise.</returns>
		/// <remarks>Must override this in any WaitLocation other than DoorOutsideRoomOfTarget, HangAroundNearObject or StayAtCurrentLocation.</remarks>
		protected virtual bool RouteBehindSim(QueueRecord record, IGameObject target, QueueRecord otherRecord, ExitReason exitReasons)
		{
			bool success = false;
			try
			{
				record.IsRouting = true;
				switch (GetWaitLocation(record))
				{
					case WaitLocation.DoorOutsideRoomOfTarget:
						// Both wait locations route toward the Sim ahead; the door logic is used
						// only for the head of the line.
						success = RouteNearSim(record.Sim, otherRecord.Sim, exitReasons);
						break;
					case WaitLocation.HangAroundNearObject:
						success = RouteNearSim(record.Sim, otherRecord.Sim, exitReasons);
						break;
					case WaitLocation.StayAtCurrentLocation:
						success = true;
						break;
				}
			}
			finally
			{
				record.IsRouting = false;
			}
			return success;
		}

		/// <summary>
		/// Routes to target near kMinimumRadialDistanceFromSim and no farther than  kMaximumRadialDistanceFromSim.
		/// </summary>
		/// <param name="sim">The Sim we're routing.</param>
		/// <param name="target">The Sim we're routing to.</param>
		/// <param name="exitReasons">Any exitReasons that might occur during routing.</param>
		/// <returns>True if successful, false otherwise.</returns>
		private bool RouteNearSim(Sim sim, Sim target, ExitReason exitReasons)
		{
			// Do the route and return the results.
			Route route = sim.CreateRoute();
			// The valid room is the room the Sim ahead is in, so a Sim waiting outside a door
			// keeps its followers in that outside room.
			RoutePlanResult result = route.PlanToPointRadialRange(target.Position, kMinimumRadialDistanceFromSim, kMaximumRadialDistanceFromSim, RouteDistancePreference.PreferNearestToRouteDestination, RouteOrientationPreference.NoPreference, target.LotCurrent.LotId, new int[] { target.RoomId });
			if (result.Succeeded())
			{
				route.ExitReasonsInterrupt = (int)exitReasons;
				return sim.DoRoute(route);
			}
			return false;
		}

		/// <summary>
		/// Routes to target near kMinimumRadialDistanceFromObject and no farther than  kMaximumRadialDistanceFromObject.
		/// </summary>
		/// <param name="sim">The Sim we're routing.</param>
		/// <param name="target">The object we're routing to.</param>
		/// <param name="exitReasons">Any exitReasons that might occur during routing.</param>
		/// <returns>True if successful, false otherwise.</returns>
		private bool RouteNearObject(Sim sim, IGameObject target, ExitReason exitReasons)
		{
			// Do the route and return the results.
			Route route = sim.CreateRoute();
			RoutePlanResult result = route.PlanToPointRadialRange(target.Position, kMinimumRadialDistanceFromObject, kMaximumRadialDistanceFromObject, RouteDistancePreference.PreferNearestToRouteDestination, RouteOrientationPreference.NoPreference, target.LotCurrent.LotId, new int[] { target.RoomId });
			if (result.Succeeded())
			{
				route.ExitReasonsInterrupt = (int)exitReasons;
				return sim.DoRoute(route);
			}
			return false;
		}

		/// <summary>
		/// Routes to target near kMinimumRadialDistanceFromDoor or kMinimumRadialDistanceFromObject, 
		/// and no farther than kMaximumRadialDistanceFromDoor or kMaximumRadialDistanceFromObject.
		/// </summary>
		/// <param name="sim">The Sim we're routing.</param>
		/// <param name="target">The object we're routing to.</param>
		/// <param name="exitReasons">Any exitReasons that might occur during routing.</param>
		/// <returns>True if successful, false otherwise.</returns>
		private bool RouteNearDoorForObject(Sim sim, IGameObject target, ExitReason exitReasons)
		{
			// Do the route and return the results.
			// Get all doors of the room we're in, then do a limited computation.
			int targetRoom = target.RoomId;
			List<Door> doors = Door.GetDoorsEnclosingObject(target);

			if (doors != null && doors.Count > 0)
			{
				Route route = null;
				float shortestDistance = float.MaxValue;

				// Check in all directions, and make sure if the Sim is close to a door when they
				// are in line.
				foreach (Door door in doors)
				{
					int adjoiningRoom = door.GetAdjoiningRoom(targetRoom);
					// A Sim already in a room next to the target, and within the maximum radius of
					// a door into it, counts as routed without moving.
					if (sim.RoomId == adjoiningRoom)
					{
						if (GlobalFunctions.ObjectsWithinRadiusOfEachOther(sim, door, kMaximumRadialDistanceFromDoor))
						{
							return true;
						}
					}
				}

				// Otherwise get the shortest distance door and route to it.
				foreach (Door door in doors)
				{
					int adjoiningRoom = door.GetAdjoiningRoom(targetRoom);
					Route testRoute = sim.CreateRoute();
					RoutePlanResult routePlanResult = testRoute.PlanToPointRadialRange(door.Position, kMinimumRadialDistanceFromDoor, kMaximumRadialDistanceFromDoor, RouteDistancePreference.PreferNearestToRouteDestination, RouteOrientationPreference.NoPreference, door.LotCurrent.LotId, new int[] { adjoiningRoom });
					// Only the candidate with the shortest planned distance is kept; others are
					// disposed. A route that was best earlier but is later beaten is disposed
					// here.
					if (routePlanResult.Succeeded() && routePlanResult.mDistanceTotal < shortestDistance)
					{
						if (route != null)
						{
							route.Dispose();
						}
						shortestDistance = routePlanResult.mDistanceTotal;
						route = testRoute;
					}
					else
					{
						testRoute.Dispose();
					}
				}

				if (route == null)
				{
					return false;
				}

				route.ExitReasonsInterrupt = (int)exitReasons;
				return sim.DoRoute(route);
			}
			else
			{
				// With no enclosing doors, for example outdoors, the Sim waits near the object.
				return RouteNearObject(sim, target, exitReasons);
			}
		}

		/// <summary>
		/// Checks to see if the Sim has an AI action that fills the same need as the object that they gave up on.
		/// </summary>
		/// <param name="instance">The interaction instance.</param>
		/// <returns>True if there is an interaction replacing the old one, false otherwise.</returns>
		private bool TryReplacementInteraction(InteractionInstance instance)
		{
			Sim Sim = instance.InstanceActor;
			Tradeoff tradeoff = instance.InteractionObjectPair.Tradeoff;

			if (tradeoff != null)
			{
				// Only the single most positive motive is tried. None means no replacement.
				CommodityKind commodity = tradeoff.GetMostPositiveMotive();
				if (commodity != CommodityKind.None)
				{
					InteractionInstance possibleInteraction = Sim.Autonomy.FindBestActionForCommodityOnLot(commodity, instance.Target.LotCurrent, AutonomySearchType.RequiredForSocialStateOnly);
					if (possibleInteraction != null && possibleInteraction.Target != instance.Target)
					{
						// The switch happens only to an object with no line. Its WasInUse is set
						// so that, under TryAnotherObjectIfNewLineExists alone, the new
						// interaction will not switch again.
						if (possibleInteraction.Target.SimLine == null || !possibleInteraction.Target.SimLine.HasMembers())
						{
							Sim.InteractionQueue.PushAsContinuation(possibleInteraction, false);
							possibleInteraction.WasInUse = true;
							// FailedToStart ends the current interaction so the pushed
							// continuation can run.
							Sim.AddExitReason(ExitReason.FailedToStart);
							return true;
						}
					}
				}
			}

			return false;
		}
		
		/// <summary>
		/// These flags determine the behavior of a Sim while they wait in line.
		/// </summary>
		[Flags]
		public enum WaitBehavior
		{
			/// <summary>
			/// Has no behaviors attached to it.
			/// </summary>
			BasicWaiting = 0,

			/// <summary>
			/// Allows the Sim in line to switch to the head of the line without blocking others from routing.
			/// </summary>
			CutToHeadOfLine = 0x0001,

			/// <summary>
			/// Allows the Sim in line to bypass Sims with lower priorities.  It's basically CutToHeadOfLine bounded by the priorites
			/// of Sims in line.
			/// </summary>
			CutAheadOfLowerPrioritySims = 0x0002,

			/// <summary>
			/// Low priority Sims using this object may be thrown out to make room for this Sim.
			/// </summary>
			KickOutLowerPrioritySimInObject = 0x0004,

			/// <summary>
			/// Lets the Sim consider another (SimQueued) object if their "default" target is already in use.
			/// </summary>
			TryAnotherObjectIfLineExists = 0x0008,

			/// <summary>
			/// Lets the Sim consider another object only if the object does not have a line at the moment the Sim begins
			/// to route.  Additional Sims can then form a line at this object.
			/// </summary>
			TryAnotherObjectIfNewLineExists = 0x0010,
			
			/// <summary>
			/// Don't use this.  It's for debugging only.
			/// </summary>
			NeverWait = 0x0020,

			/// <summary>
			/// The Sim only keeps waiting while next in line; further back in the line, the Sim gives up.
			/// </summary>
			OnlyWaitAtHeadOfLine = 0x0040,

			/// <summary>
			/// The Sim will reroute whenever the place in line changes.  The Sim must meet the minimum wait time before rerouting again.  (Basically, the Sim can
			/// only reroute at abritrary interval when in line.)
			/// </summary>
			RerouteWhenPlaceChanges = 0x0080,

			/// <summary>
			/// If true, the Sim gives up when the Sim using the object cannot be kicked out.
			/// </summary>
			GiveUpIfSimCannotBeKickedOut = 0x0100,

			/// <summary>
			/// If true, the Sim's route failure (in which they complain about not being able to route to the object) will not play.
			/// </summary>
			DontPlayRouteFail = 0x0200,

			/// <summary>
			/// Orders the line by closest Sims to the object.
			/// </summary>
			OrderByProximity = 0x0400,

			/*
			 *   Behavior flag combinations used throughout Sim queues...
			 */

			/// <summary>
			/// Basically the default queue behavior--cut up ahead of the Sims with lower priority interactions.
			/// </summary>
			Default = (CutAheadOfLowerPrioritySims),

			/// <summary>
			/// Basic behavior of Sim, cut ahead of lower priority Sims and try other objects if no line exists there yet.
			/// </summary>
			DefaultAllowSubstitution = (CutAheadOfLowerPrioritySims | TryAnotherObjectIfNewLineExists),

			/// <summary>
			/// Very aggressive behavior in the queue.
			/// </summary>
			DefaultEvict = (CutAheadOfLowerPrioritySims | KickOutLowerPrioritySimInObject | OnlyWaitAtHeadOfLine | GiveUpIfSimCannotBeKickedOut),
		};

		/// <summary>
		/// Describes where in the world the Sims should circle.  For routing reasons, Sims only circle in one location; then they assume their
		/// intended behaviors.
		/// </summary>
		public enum WaitLocation
		{
			/// <summary>
			/// Circle around a door near the object in a room adjacent to the object.
			/// </summary>
			DoorOutsideRoomOfTarget,

			/// <summary>
			/// Circle near the target object.
			/// </summary>
			HangAroundNearObject,

			/// <summary>
			/// Circle right where they are already standing.
			/// </summary>
			StayAtCurrentLocation
		};
	}


	/// <summary>
	/// This is a custom queue class for Sims.  It allows Sims in the queue to circle the target object in an attempt to use the object whenever
	/// the object becomes open.  The "CONE" of location look like this:
	/// 
	///										(mLineStartRoutingSlot)
	///												  |
	///       ........................................V
	///       .            X           MAXIMUM RESERVED QUEUE ZONE
	///       .           /|\\
	///       .     (Slot Front)
	///       .           |
	///       .           |
	///       . mLineConeAngle/2.0  (Slot Line Start Forward)
	///       .           |
	///       .           |mLineLength
	///       .           |
	///       .           |
	///       .           |
	///       .           |
	///       .           |   (Slot Forward)
	///       ^           V
	///       ...........................           lineStartConeAngle/2.0
	///       .     .
	/// MINIMUM RESERVED 
	///    QUEUE ZONE 
	///                     .
	///                     .     .    .        .
	///                     mLineStartMinRadius
	///       . . ._._ . . o . . . . . . . . . . ._._.  .  .
	///                    ^
	///                    mLineStartMaxRadius
	///
	///      The points are centered at the forward vector of the routingSlot (pieMenuSlot).  Spacing each side of the forward 
	///      vector are angles of mLineStartConeAngle/2.0 degrees.  The length of the cone (from near to far) is mLineLength.
	///      mLineStartMinRadius and mLineStartMaxRadius determine how big the section "behind" the slot will be.
	/// </summary>
	/// <remarks>
	/// One important note, the mLineStartSpacingFactor and mLineSpacingFactor determine how spread out the Sims will be.
	/// The refrence calculation for the mLineStartSpacingFactor is:
	///              mLineStartMinRadius * Math.Sin(lineStartConeAngle)/(mLineStartSpacingFactor*mMaxLength)
	///              
	/// The mLineSpacingFactor is similar, the line begins at mLineStartMaxRadius and extends (mLineLength from that point).  
	/// This makes the "long" spacing.
	/// </remarks>
	/// <remarks>
	/// The values for mLineStartMinRadius and mLineStartMaxRadius have some constraints:
	///   mMaxLength * Math.Sin(mLineStartConeAngle)/(mLineStartSpacingFactor*mLineStartMinRadius) should be 1 or less
	///   mMaxLength * Math.Sin(mLineConeAngle)/(mLineSpacingFactor*mLineLength) should be 1 or less
	///       --> These ensure that people won't get so spread out near the door that it's impossible for them to fit
	///       on the other side of the point.
	/// </remarks>
	public class SimQueueBehindSlotLine : SimQueue
	{
		/// <summary>
		/// The slot of the object that the Sims are lining up behind.
		/// </summary>
		protected Slot mLineStartRoutingSlot;
		/// <summary>
		/// The minimum distance from the object.
		/// </summary>
		private float mLineStartMinRadius;
		/// <summary>
		/// The maximum distance from the object that the Sims wait.
		/// </summary>
		protected float mLineStartMaxRadius;
		/// <summary>
		/// The angle of the cone with which Sims are located from the forward vector of the routingSlot.
		/// </summary>
		private float mLineStartConeAngle;
		/// <summary>
		/// 1f is a recommendation.
		/// </summary>
		private float mLineStartSpacingFactor; // must be < 1.0f.  This makes the lower limit of the angles in degrees kMaxNumberAllowed/(1/MinDistance*pi/180)
		
		/// <summary>
		/// Parameterless constructor for derived classes.
		/// </summary>
		protected SimQueueBehindSlotLine() { }

		/// <summary>
		/// Constructs a new SimQueue object that keeps Sims between two cones based on the orientation vector of
		/// the routingSlot.  The slot is the "rear-most position" for where a Sim can see the object.  That is, the slots 
		/// orientation vector points towards the place where a Simfirst sees it, opposite the slot's forward orientation.
		/// </summary>
		/// <param name="waitLocation">The typical WaitLocation of the Sims.</param>
		/// <param name="maxLength">The maximum capacity of the queue.</param>
		/// <param name="routingSlot">The slot on the object that the Sims are routing behind.</param>
		/// <param name="minRadius">The minimum distance from the object that the Sims should route.</param>
		/// <param name="maxRadius">The maximum distance from the object that the Sims should route.</param>
		/// <param name="lineStartConeAngle">The angle of the spread of unchanged.</param>
		/// <param name="lineStartSpacingFactor">The factor where Sims will be separated by.</param>
		/// <remarks>This Queue can be used for two separate ocassions, hence there's upside compatability for forward 
		/// shifting queues.  Just name it properly.</remarks>
		public SimQueueBehindSlotLine(WaitLocation waitLocation, int maxLength, Slot routingSlot, float minRadius, float maxRadius, float lineStartConeAngle, float lineStartSpacingFactor)
			: base(waitLocation, maxLength)
		{
			mLineStartRoutingSlot = routingSlot;
			mLineStartMinRadius = minRadius;
			mLineStartMaxRadius = maxRadius;
			mLineStartConeAngle = lineStartConeAngle;
			mLineStartSpacingFactor = lineStartSpacingFactor;
		}

		/// <summary>
		/// Recommended: Nothing bad is likely to happen.  Just follows the normal routing practices.
		/// </summary>
		/// <param name="record">The queue record of the sim.</param>
		/// <param name="target">The object that the Sim is lining up near.</param>
		/// <param name="exitReasons">The possible exit reasons.</param>
		/// <returns>True if the route is successful.</returns>
		protected override bool RouteToHeadOfLine(QueueRecord record, IGameObject target, ExitReason exitReasons)
		{			
			return RouteCloseToSlot(record.Sim, target, mLineStartRoutingSlot, exitReasons);
		}

		/// <summary>
		/// Recommended: Nothing bad is likely to happen.
		/// </summary>
		/// <param name="sim">The Sim to be routed.</param>
		/// <param name="slot">The slot on the object to route to.</param>
		/// <param name="exitReasons">The exit reasons for the route.</param>
		/// <returns>True if route was a success.  False otherwise.</returns>
		private bool RouteCloseToSlot(Sim sim, IGameObject target, Slot slot, ExitReason exitReasons)
		{
			return RouteToCone(sim, target, slot, exitReasons, mLineStartConeAngle, mLineStartMinRadius, mLineStartMaxRadius, mLineStartSpacingFactor, true);
		}

		protected virtual void AlterRadialRangeDestination(IGameObject target, RadialRangeDestination destination, bool proximityWeighting)
		{
			if (proximityWeighting)
			{
				// Index 2 is raised only when proximityWeighting is true; other weights keep their
				// defaults. Subclasses may override this.
				destination.ScoreFunctionWeights[2] = 1.0f;
			}
		}

		/// <summary>
		/// Recommended: It's a routine that might otherwise have crashed, it's less buggy now and it's used only in SimQueueBehindSlotLine 
		/// and SimQueueBehindSlotSpecified.  SimQueueBehindSlotLine likes true for proximityWeighting, SimQueueBehindSlotSpecified likes
		/// false.
		/// </summary>
		/// <param name="sim">The Sim to be routed.</param>
		/// <param name="target">The game object around which we route.</param>
		/// <param name="slot">The slot on which to center the routing pattern.</param>
		/// <param name="exitReasons">Exit reasons that cause the route to abort.</param>
		/// <param name="coneAngle">How spread out the Sims should be.</param>
		/// <param name="minRadius">How close Sims should be (compared to the state before this method is called) to the object.</param>
		/// <param name="maxRadius">How close Sims should be (compared to the state before this method is called) to the object.</param>
		/// <param name="spacingFactor">Smaller values give a larger maximum possible distance between positioned Sims (Sims at MaxRadius
		/// distance from the object).</param>
		/// <param name="proximityWeighting">Dictates whether Sims who are closer should try to distribute themeselves more to the Min
		/// Radius.</param>
		/// <returns>True if a path is created successfully, false otherwise.</returns>
		protected bool RouteToCone(Sim sim, IGameObject target, Slot slot, ExitReason exitReasons, float coneAngle, float minRadius, float maxRadius, float spacingFactor, bool proximityWeighting)
		{
			RadialRangeDestination destination = new RadialRangeDestination();
			destination.mCenterPoint = target.GetSlotPosition(slot);

			// Rotate away from the slot's forward vector about the up axis and place each Sim.
			Vector3 forward = target.GetForwardOfSlot(slot) * -1.0f;
			destination.mConeVector = forward.Normalize();

			destination.mfConeAngle = coneAngle;
			destination.mfMinRadius = minRadius;
			destination.mfMaxRadius = maxRadius;
			
			// Spacing scales with the inner radius and the cone angle. Example: minRadius 1,
			// coneAngle 0.5, spacingFactor 0.5 gives spacing 1. A spacingFactor of zero divides by
			// zero.
			destination.mfPreferredSpacing = destination.mfMinRadius * destination.mfConeAngle / spacingFactor;
			
			// Orient Sims to face the object nicely, not awkwardly.
			destination.mFacingPreference = RouteOrientationPreference.TowardsObject;
			
			AlterRadialRangeDestination(target, destination, proximityWeighting);

			// Route find to my appointed position.
			Route route = sim.CreateRoute();
			route.SetOption(Route.RouteOption.IsRouteToQueueSlot, true);
			route.AddDestination(destination);
			// The lot we're currently at, and also my room (the room this slot is in)
			// Note - Changed to use pieSlot info as Sims were awkwardly trying to go into a neighboring room to perform this request

			// Use the found slot if available!
			int roomId = target.RoomId;
			GameObject gameObject = target as GameObject;
			if (gameObject != null)
			{
				// The slot's own room is preferred over the object's room, so Sims are not routed
				// into a neighboring room.
				roomId = gameObject.GetRoomIdOfSlot(slot);
			}
			route.SetValidRooms(target.LotCurrent.LotId, new int[] { roomId });

			RoutePlanResult result = route.Plan();

			// Do the route and return the results!
			if (result.Succeeded())
			{
				route.ExitReasonsInterrupt = (int)exitReasons;
				return sim.DoRoute(route);
			}
			else
			{
				return false;
			}
		}
	}


	/// <summary>
	/// This is a custom queue class for Sims.  It allows Sims in the queue to circle the target object in an attempt to use the object 
	/// whenever the object becomes open.  The "CONE" of location look like this:
	/// 
	///										(mLineStartRoutingSlot)
	///												  |
	///       ........................................V
	///       .            X           MAXIMUM RESERVED QUEUE ZONE
	///       .           /|\\
	///       .     (Slot Front)
	///       .           |
	///       .           |
	///       . mLineConeAngle/2.0  (Slot Line Start Forward)
	///       .           |
	///       .           |mLineLength
	///       .           |
	///       .           |
	///       .           |
	///       ^           |   (Slot Forward)
	///       ^           |
	///       ^           |
	///       ^           |
	///NOT POSSIBLE POINTS|
	///       .           |
	///       v           |
	///       v           |
	///       v           |
	///       v           V
	///       ...........................           lineStartConeAngle/2.0
	///       .     .
	/// MINIMUM RESERVED 
	///    QUEUE ZONE 
	///                     .
	///                     .     .    .        .
	///                     mLineStartMinRadius
	///       . . ._._ . . o . . . . . . . . . . ._._.  .  .
	///                    ^
	///                    mLineStartMaxRadius
	///
	///      The points are centered at the forward vector of the routingSlot (pieMenuSlot).  Spacing each side of the forward 
	///      vector are angles of mLineStartConeAngle/2.0 degrees.  The length of the cone (from near to far) is mLineLength.
	///      mLineStartMinRadius and mLineStartMaxRadius determine how big the section "behind" the slot will be.
	/// </summary>
	/// <remarks>
	/// One important note, the mLineStartSpacingFactor and mLineSpacingFactor determine how spread out the Sims will be.
	/// The refrence calculation for the mLineStartSpacingFactor is:
	///              mLineStartMinRadius * Math.Sin(lineStartConeAngle)/(mLineStartSpacingFactor*mMaxLength)
	///              
	/// The mLineSpacingFactor is similar, the line begins at mLineStartMaxRadius and extends (mLineLength from that point).  This 
	/// makes the "long" spacing.
	/// </remarks>
	/// <remarks>
	/// The values for mLineStartMinRadius and mLineStartMaxRadius have some constraints:
	///   mMaxLength * Math.Sin(mLineStartConeAngle)/(mLineStartSpacingFactor*mLineStartMinRadius) should be 1 or less
	///   mMaxLength * Math.Sin(mLineConeAngle)/(mLineSpacingFactor*mLineLength) should be 1 or less
	///       --> These ensure that people won't get so spread out near the door that it's impossible for them to fit on the other
	///       side of the point.
	/// </remarks>
	public class SimQueueBehindSlot : SimQueueBehindSlotLine
	{
		/// <summary>
		/// The length of the line (works with slot lines).
		/// </summary>
		protected float mLineLength;
		/// <summary>
		/// The angle of the cone with which Sims are located from the forward vector of the routingSlot.
		/// </summary>
		private float mLineConeAngle;
		/// <summary>
		/// 1f is a recommendation.
		/// </summary>
		private float mLineSpacingFactor; // must be < 1.0f.  This makes the lower limit of the mLineConeAngle in degrees kMaxNumberAllowed/(1/MinDistance*pi/180).
		
		/// <summary>
		/// Used by an override in SimQueueBehindSlotSpecified.
		/// </summary>
		protected SimQueueBehindSlot() { }

		/// <summary>
		/// Constructs a new SimQueue object that keeps Sims between two cones based on the orientation vector of the routingSlot.  
		/// This Queue is very special to make room for more Sims.  When a Sim arrives, it tries to get in line and stays an 
		/// appropriate distance from the object while it waits.  The slot is the "rear-most position" for where a Simfirst sees it,
		/// that is the slots orientation vector points towards the place where a Sim first sees it, opposite the slot's forward orientation.
		/// </summary>
		/// <param name="waitLocation">The typical WaitLocation of the Sims.</param>
		/// <param name="maxLength">The maximum capacity of the queue.</param>
		/// <param name="routingSlot">The slot on the object that the Sims are routing behind.</param>
		/// <param name="minRadius">The minimum distance from the object that the Sims should route.</param>
		/// <param name="maxRadius">The maximum distance from the object that the Sims should route.</param>
		/// <param name="lineLength">The length of line the Sims should form perpendicularly from the routingSlot.</param>
		/// <param name="lineStartConeAngle">The angle of the spread of the line.</param>
		/// <param name="lineConeAngle">The angle of spread w.r.t. slot before series of Sims perpendicular to the slot forward.</param>
		/// <param name="lineStartSpacingFactor">The factor where Sims will be separated by.</param>
		/// <param name="lineSpacingFactor">Smaller values give a larger maximum possible distance between positioned Sims (Sims at 
		/// the end furthest from routingSlot).</param>
		public SimQueueBehindSlot(WaitLocation waitLocation, int maxLength, Slot routingSlot, float minRadius, float maxRadius, float lineLength, float lineStartConeAngle, float lineConeAngle, float lineStartSpacingFactor, float lineSpacingFactor)
			: base(waitLocation, maxLength, routingSlot, minRadius, maxRadius, lineStartConeAngle, lineStartSpacingFactor)
		{
			// Sims behind are allowed to route even while the Sim ahead is still routing, because
			// RouteBehindSim here targets the shared far cone, not the Sim ahead.
			mRequireRouteFinishedBeforeMoving = false; // Set this to false so that Sims who are not yet routing or plotting are allowed to move ahead.
			mLineLength = lineLength;
			mLineConeAngle = lineConeAngle;
			mLineSpacingFactor = lineSpacingFactor;
		}

		/// <summary>
		/// Routes a Sim towards the other sim in the series.  This is essentially the same as the SimQueueBehindSlotLine, but the occurs at 
		/// increasingly farther distances from the target.  Hence, the lines stay in the roughly the same locations since Sims wait longer for
		/// objects farther away.  
		/// 
		/// Remember that the implementation is also different if the queueRecord that a Sim passes in ahead of them has its 
		/// RequiresRouteFinishedBeforeMoving member set to false.  In those cases, the Sim won't check to see if it's a Late Priority sim and hasn't 
		/// fully calculated its path yet before deciding to route to a preferred location.  Don't use a method based on this Class without 
		/// understanding how the mechanics of that work.  An example of such a class would be SimQueueBehindSlotLine.
		/// </summary>
		/// <param name="record">The queue record of the sim.</param>
		/// <param name="target">The object near which the Sim are routing.</param>
		/// <param name="otherRecord">The Sim that this Sim will route to.</param>
		/// <param name="exitReasons">Exit reasons that can cause the route to be aborted.</param>
		/// <returns>True if a path if successful, false if any errors occur in route finding.</returns>
		protected override bool RouteBehindSim(QueueRecord record, IGameObject target, QueueRecord otherRecord, ExitReason exitReasons)
		{			
			// otherRecord is ignored: every waiter behind the head routes into the same band
			// behind the slot.
			return RouteToConeBehindSlot(record.Sim, target, mLineStartRoutingSlot, exitReasons);
		}

		/// <summary>
		/// Recommended: Nothing bad is likely to happen.
		/// </summary>
		/// <param name="sim">The Sim to be routed.</param>
		/// <param name="slot">The slot on the object to route to.</param>
		/// <param name="exitReasons">The exit reasons for the route.</param>
		/// <returns>True if route was a success.  False otherwise.</returns>
		private bool RouteToConeBehindSlot(Sim sim, IGameObject target, Slot slot, ExitReason exitReasons)
		{
			// The band starts where the head-of-line cone ends, at mLineStartMaxRadius, and
			// reaches mLineLength further out. Example: maxRadius 2 and lineLength 3 give a band
			// from 2 to 5.
			return RouteToCone(sim, target, slot, exitReasons, mLineConeAngle, mLineStartMaxRadius, mLineStartMaxRadius + mLineLength, mLineSpacingFactor, false);
		}
	}

}
