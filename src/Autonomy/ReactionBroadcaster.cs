/*
 * Finds Sims near a broadcasting object and gives them enter and exit reactions, either autonomy
 * interactions or custom callbacks. Init registers the broadcaster with the object's lot, or the
 * world lot. Simulate adds up elapsed time and calls PulseSims each time the total passes
 * kSimulateFrequencyMinutes. PulseSims collects the Sims in radius into a backlog, works through a
 * limited number per call, records each Sim that reacted in SimsAlreadyConsidered, and on the call
 * that refilled the backlog sends exits to recorded Sims now outside the radius. mSimsReacting and
 * the lot's active-broadcaster list change together. Dispose sends exits to all recorded Sims and
 * unregisters.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;

namespace Sims3.Gameplay.Autonomy
{
    [Persistable]
	public class ReactionBroadcaster
	{
		/// <summary>
		/// When set, DrawDebug draws the pulse circle around the broadcaster.
		/// </summary>
		public static bool sDebugDraw = false;
		/// <summary>
		/// Only the spatial query is widened by this amount. The exact distance test in
		/// GetInRadiusSims uses the unbuffered radius, so a Sim in the buffer band counts only if
		/// it is already reacting.
		/// </summary>
		[Tunable]
		[TunableComment("Extra distance to consider a sim inside the radius of the broadcaster.  Should be a small value (less than .1).")]
		private static float kBroadcasterRadiusBuffer = 0.01f;

		/// <summary>
		/// Simulate pulses only when the accumulated deltaTime is strictly greater than this value.
		/// </summary>
		private const float kSimulateFrequencyMinutes = 1f;

		/// <summary>
		/// Set by EndBroadcast. PulseSims stops its loop when it sees the flag, and Simulate
		/// disposes the broadcaster at the end of the same call.
		/// </summary>
		private bool bReadyToDispose = false;

		/// <summary>
		/// Becomes true when either interaction pair is not an IImmediateInteraction. It is passed
		/// to RespondToEvent through RequiresScoring.
		/// </summary>
		private bool mUseScoring = false;
		private IGameObject mBroadcastingObject;
		private InteractionObjectPair mOnEnterInteraction;
		private Overlay mOnEnterOverlay;
		/// <summary>
		/// The interaction constructors set this to BaseEnterCallback. CallOnEnterCallback invokes
		/// it after the base bookkeeping.
		/// </summary>
		[Persistable]
		private BroadcastCallback mOnEnterCallback;
		private InteractionObjectPair mOnExitInteraction;
		private Overlay mOnExitOverlay;
		[Persistable]
		private BroadcastCallback mOnExitCallback;

		// New broadcast object behaviors/settings.
		public ReactionBroadcasterParams BroadcasterParams = null;

		/// <summary>
		/// Used as a set: each key maps to itself. Holds Sims that have entered and not yet exited.
		/// When its count drops to zero, the broadcaster is removed from the lot's active list.
		/// </summary>
		private Dictionary<Sim, Sim> mSimsReacting = new Dictionary<Sim, Sim>();

		// Used to track times each Sim has reacted to the broadcast object.
		[Persistable]
		private class BroadcastTargetRecord
		{
			/// <summary>
			/// Stamps the current time when created. PulseSims creates one the first time a Sim
			/// reacts.
			/// </summary>
			public BroadcastTargetRecord()
			{
				UpdateTime();
			}

			public void UpdateTime()
			{
				TimePulsed = SimClock.CurrentTime();
			}

			/// <summary>
			/// ReadyForRepeatTimePulse measures from this time, and UpdateTime moves it forward
			/// after each repeat.
			/// </summary>
			public DateAndTime TimePulsed; // Time the Sim was pulsed by the object.
		}

		/// <summary>
		/// Keyed by Sim ObjectId. An entry means the Sim has already had its enter reaction.
		/// Dispose sets this to null, and Simulate and PulseSims treat null as meaning the
		/// broadcaster is cancelled.
		/// </summary>
		private Dictionary<ObjectGuid, BroadcastTargetRecord> SimsAlreadyConsidered = new Dictionary<ObjectGuid, BroadcastTargetRecord>();

		/// <summary>
		/// Total deltaTime seen by Simulate. It drives pulse-radius growth and CheckEndCondition.
		/// </summary>
		private float mLifetime = 0.0f;

		public bool RequiresScoring
		{
			get { return mUseScoring; }
		}

		public IGameObject BroadcastingObject
		{
			get { return mBroadcastingObject; }
		}

		public InteractionObjectPair OnEnterInteraction
		{
			get { return mOnEnterInteraction; }
		}

		public Overlay OnEnterOverlay
		{
			get { return mOnEnterOverlay; }
		}

		public InteractionObjectPair OnExitInteraction
		{
			get { return mOnExitInteraction; }
		}

		public Overlay OnExitOverlay
		{
			get { return mOnExitOverlay; }
		}

		public ReactionBroadcaster.BroadcastCallback OnEnterCallback
		{
			set { this.mOnEnterCallback = value; }
			get { return this.mOnEnterCallback; }
		}

		public ReactionBroadcaster.BroadcastCallback OnExitCallback
		{
			set { this.mOnExitCallback = value; }
			get { return this.mOnExitCallback; }
		}

		public int NumSimsReacting
		{
			get { return mSimsReacting.Count; }
		}

		/// <summary>
		/// Holds the time left over after each pulse, so the pulse timing does not drift.
		/// </summary>
		float mTimeSinceLastSimulate = 0.0f;

		// When pulsing these guys are sorted out.
		Dictionary<ObjectGuid, Sim> mInRadiusSims = null;

		protected ReactionBroadcaster()
		{ }

		/// <summary>
		/// The interaction constructors install the base callbacks, which route Sims to autonomy.
		/// The callback-only constructors skip InitInteraction, so mUseScoring stays false and no
		/// interaction pair is set.
		/// </summary>
		public ReactionBroadcaster(IGameObject broadcaster, ReactionBroadcasterParams broadcasterParams, InteractionDefinition onEnterInteraction)
		{
			Init(broadcaster, broadcasterParams);
			InitInteraction(broadcaster, onEnterInteraction, null, null, null);
		}

		public ReactionBroadcaster(IGameObject broadcaster, ReactionBroadcasterParams broadcasterParams, InteractionDefinition onEnterInteraction, InteractionDefinition onExitInteraction)
		{
			Init(broadcaster, broadcasterParams);
			InitInteraction(broadcaster, onEnterInteraction, onExitInteraction, null, null);
		}

		public ReactionBroadcaster(IGameObject broadcaster, ReactionBroadcasterParams broadcasterParams, ReactionBroadcaster.BroadcastCallback onEnterCallback)
		{
			Init(broadcaster, broadcasterParams);
			this.mOnEnterCallback = onEnterCallback;
		}

		public ReactionBroadcaster(IGameObject broadcaster, ReactionBroadcasterParams broadcasterParams, ReactionBroadcaster.BroadcastCallback onEnterCallback, ReactionBroadcaster.BroadcastCallback OnExitCallback)
		{
			Init(broadcaster, broadcasterParams);
			this.mOnEnterCallback = onEnterCallback;
			this.mOnExitCallback = OnExitCallback;
		}

		/// <summary>
		/// True only when the Sim has no entry in SimsAlreadyConsidered.
		/// </summary>
		public bool IsFirstTime(Sim sim)
		{
			return SimsAlreadyConsidered.ContainsKey(sim.ObjectId) ? false : true;
		}

		/// <summary>
		/// Pulses once with full simulation and then disposes. Dispose sends exit callbacks to
		/// every Sim that just entered, so each Sim gets both its enter and its exit in this one
		/// call. Because mLifetime is still 0, the radius is 0 whenever TimeToFullPulseExpansion is
		/// positive.
		/// </summary>
		public static void CreateOneShotPulse(IGameObject broadcastingObject, ReactionBroadcasterParams broadcasterParams, InteractionDefinition reactionInteraction)
		{
			ReactionBroadcaster interactionReaction = new ReactionBroadcaster(broadcastingObject, broadcasterParams, reactionInteraction);
			interactionReaction.PulseSims(interactionReaction.GetPulseRadius(), true);
			interactionReaction.Dispose();
		}

		public static void CreateOneShotPulse(IGameObject broadcastingObject, ReactionBroadcasterParams broadcasterParams, ReactionBroadcaster.BroadcastCallback onEnterCallback)
		{
			ReactionBroadcaster callbackReaction = new ReactionBroadcaster(broadcastingObject, broadcasterParams, onEnterCallback);
			callbackReaction.PulseSims(callbackReaction.GetPulseRadius(), true);
			callbackReaction.Dispose();
		}

		private void Init(IGameObject broadcaster, ReactionBroadcasterParams broadcasterParams)
		{
			// A negative radius leaves the broadcaster unregistered, with no broadcasting object,
			// so Simulate returns immediately.
			if (broadcasterParams.PulseRadius < 0)
				return;

			Lot lot = broadcaster.LotCurrent;

			// If the object isn't on a lot then assume it's part of the world.  The world 
			// is a valid place to place a reaction broadcaster.
			if (lot == null)
			{
				lot = LotManager.GetWorldLot();
			}

			this.mBroadcastingObject = broadcaster;
			lot.AddReaction(this);
			this.BroadcasterParams = broadcasterParams;
			this.mTimeSinceLastSimulate = 0.0f;
		}

		private void InitInteraction(IGameObject interactionTarget, InteractionDefinition onEnterInteraction, InteractionDefinition onExitInteraction, Overlay onEnterOverlay, Overlay onExitOverlay)
		{
			if (onEnterInteraction != null)
			{
				this.mOnEnterInteraction = new InteractionObjectPair(onEnterInteraction, interactionTarget);
			}
			if (onEnterOverlay != null)
			{
				this.mOnEnterOverlay = onEnterOverlay as Overlay;
			}
			// The base callbacks are installed even when no interaction is given. In that case
			// they only handle the bookkeeping.
			this.mOnEnterCallback = new ReactionBroadcaster.BroadcastCallback(BaseEnterCallback);

			if (onExitInteraction != null)
			{
				this.mOnExitInteraction = new InteractionObjectPair(onExitInteraction, interactionTarget);
			}
			if (onExitOverlay != null)
			{
				this.mOnExitOverlay = onExitOverlay as Overlay;
			}
			this.mOnExitCallback = new ReactionBroadcaster.BroadcastCallback(BaseExitCallback);

			if (this.mOnEnterInteraction != null && (this.mOnEnterInteraction as IImmediateInteraction) == null)
			{
				this.mUseScoring = true;
			}
			if (this.mOnExitInteraction != null && (this.mOnExitInteraction as IImmediateInteraction) == null)
			{
				this.mUseScoring = true;
			}
		}

		public void EndBroadcast()
		{
			bReadyToDispose = true;
		}

		/// <summary>
		/// A negative TimeDuration means the broadcast never ends. For example, with TimeDuration
		/// 60 this becomes true once mLifetime reaches 60.
		/// </summary>
		public bool CheckEndCondition()
		{
			return BroadcasterParams.TimeDuration >= 0 && mLifetime >= BroadcasterParams.TimeDuration;
		}

		/// <summary>
		/// For example, calls with deltaTime 0.4 add up to 0.4, 0.8 and 1.2. Only the third call
		/// pulses, and it keeps the remainder of 0.2. The radius is read before mLifetime grows, so
		/// each pulse uses the previous lifetime.
		/// </summary>
		public void Simulate(float deltaTime, bool fullSimulation)
		{
			if (mBroadcastingObject == null || SimsAlreadyConsidered == null)
			{
				return;
			}

			Sim broadcastSim = mBroadcastingObject as Sim;
			if (broadcastSim != null)
			{
				// Don't broadcast if the Sim is sitting in a vehicle, such as on the toilet.
				if (broadcastSim.Posture is SittingInVehicle)
					return;
				SimDescription simDescription = broadcastSim.SimDescription;
				if (simDescription != null && Sim.SculptingTemporarySimDescriptionIDs.Contains(simDescription.SimDescriptionId))
					return;
			}

			// Computed here so that the pulse and the debug circle use the same value.
			float currentPulseRadius = GetPulseRadius();
			mTimeSinceLastSimulate += deltaTime;

			if (mTimeSinceLastSimulate > kSimulateFrequencyMinutes)
			{
				mTimeSinceLastSimulate -= kSimulateFrequencyMinutes;
				PulseSims(currentPulseRadius, fullSimulation);
			}
			else
			{
				DrawDebug(currentPulseRadius, false);
			}

			mLifetime += deltaTime;
			if (bReadyToDispose)
			{
				// Disposal comes after the pulse, so a Sim handled in this call still gets its
				// exit callback.
				Dispose();
			}
		}

		/// <summary>
		/// Runs a fresh query and calls the enter path for each Sim found except simToIgnore, which
		/// must not be null. Nothing is recorded in SimsAlreadyConsidered, so later pulses still
		/// treat these Sims as new.
		/// </summary>
		public void ExecuteOnEnterCallbackOnSimsInRadius(Sim simToIgnore)
		{
			Dictionary<ObjectGuid, Sim> reactingSims = GetInRadiusSims(GetPulseRadius());
			reactingSims.Remove(simToIgnore.ObjectId);
			foreach (Sim sim in reactingSims.Values)
			{
				CallOnEnterCallback(sim);
			}
		}

		private void PulseSims(float pulseRadius, bool fullSimulation)
		{
			bool needToDraw = false;
			bool needPickupTargetOutOfRadius = false;

			Dictionary<ObjectGuid, Sim> currentInRadius = null;

			// mInRadiusSims is a backlog of Sims still waiting to be processed. It is refilled
			// only once empty, and only then are the exit snapshot and the exit pass done. Exits
			// are therefore checked once per round, not once per call.
			if (mInRadiusSims == null || mInRadiusSims.Count == 0)
			{
				mInRadiusSims = GetInRadiusSims(pulseRadius);
				currentInRadius = new Dictionary<ObjectGuid, Sim>(mInRadiusSims);
				needPickupTargetOutOfRadius = true;
			}

			// Now process the next chunk
			int chunkSize = 0;
			// For example, with MaxSimsToProcessPerTick 2 and five Sims gathered, three calls
			// handle 2, 2 and 1 Sims. Only the first of those calls checks for exits.
			while (chunkSize < BroadcasterParams.MaxSimsToProcessPerTick && mInRadiusSims.Count > 0)
			{
				if (bReadyToDispose)
				{
					return;
				}

				chunkSize++;
				// Each step takes the first entry and removes it below, so the dictionary is used
				// as a queue. The enumerator is never advanced after the removal.
				Dictionary<ObjectGuid, Sim>.Enumerator itr = mInRadiusSims.GetEnumerator();
				if (itr.MoveNext())
				{
					Sim sim = itr.Current.Value;

					if (sim != null && !sim.HasBeenDestroyed)
					{
						bool shouldReactNonMounted = false;
						bool shouldReactMounted = false;
						// Index 0 holds the mounted reaction for entering and index 1 the one for
						// exiting.
						MountedReactionType mountedReactionOnEnter = this.BroadcasterParams.MountedReactionTypes[0];
						var bFirstTime = this.IsFirstTime(sim);

						// A rider follows the non-mounted rules when
						// MountedSimsDoNonMountedBehavior is set. Otherwise it gets a mounted
						// reaction only if the enter type is not None; if it is None, the rider
						// gets nothing.
						RidingPosture sittingMounted = sim.Posture as RidingPosture;
						if (sittingMounted != null)
						{
							if (this.BroadcasterParams.MountedSimsDoNonMountedBehavior)
							{
								// When ReactToMultiplePulses is set, Sims already recorded can go
								// on to the repeat-time check. Otherwise only first-time Sims
								// pass.
								shouldReactNonMounted = (BroadcasterParams.ReactToMultiplePulses == true) ? true : bFirstTime;
							}
							else if (mountedReactionOnEnter != MountedReactionType.None)
							{
								shouldReactMounted = (BroadcasterParams.MountedReactToMultiplePulses == true) ? true : bFirstTime;
							}
						}
						else
						{
							shouldReactNonMounted = (BroadcasterParams.ReactToMultiplePulses == true) ? true : bFirstTime;
						}

						if (shouldReactNonMounted || shouldReactMounted)
						{
							BroadcastTargetRecord targetRecord = GetBroadcastTargetRecord(sim.ObjectId);
							// A null record means first contact. When fullSimulation is false, no
							// reaction is sent and no record is made, but the Sim still leaves the
							// backlog.
							bool isAddingToConsideredList = targetRecord == null;

							// Should we trigger this target
							if (fullSimulation)
							{
								if (isAddingToConsideredList)
								{
									// It's a new target.  Send it.
									if (shouldReactMounted)
									{
										PushOnEnterMountedReaction(sim);
									}
									else
									{
										CallOnEnterCallback(sim);
									}

									// The simulation was canceled while we were calling OnEnterCallback
									if (SimsAlreadyConsidered == null)
									{
										// A callback disposed the broadcaster, which set
										// SimsAlreadyConsidered to null. Returning here avoids
										// using it.
										return;
									}
									SimsAlreadyConsidered.Add(sim.ObjectId, new BroadcastTargetRecord());
									needToDraw = true;
								}
								else if (ReadyForRepeatTimePulse(targetRecord.TimePulsed))
								{
									// It's a already reacted Sim.  Resend it.
									if (shouldReactMounted)
									{
										PushOnEnterMountedReaction(sim);
									}
									else
									{
										CallOnEnterCallback(sim);
									}

									// The simulation was canceled while we were calling OnEnterCallback
									if (SimsAlreadyConsidered == null)
									{
										return;
									}
									// Restarting the stamp means the next repeat needs another
									// full PulseRepeatTime.
									targetRecord.UpdateTime();
									needToDraw = true;
								}
							}
						}
					}
					// Null, destroyed and non-reacting Sims leave the backlog as well, so the loop
					// always makes progress.
					mInRadiusSims.Remove(itr.Current.Key);
				}
			}

			// After the simulation we need to know what Sims were no longer within the radius
			if (needPickupTargetOutOfRadius == true)
			{
				// The keys are copied first because the loop below can remove entries.
				ObjectGuid[] guids = new ObjectGuid[SimsAlreadyConsidered.Keys.Count];
				SimsAlreadyConsidered.Keys.CopyTo(guids, 0);

				for (int j = 0; j < guids.Length; j++)
				{
					ObjectGuid currentGuid = guids[j];
					if (!currentInRadius.ContainsKey(currentGuid))
					{
						// A Sim that can no longer be found gets no exit callback, but its record
						// can still be dropped below.
						Sim outRadiusSim = GameObject.GetObject<Sim>(currentGuid);
						if (outRadiusSim != null)
						{
							if ((outRadiusSim.Posture as RidingPosture) != null && this.BroadcasterParams.MountedReactionTypes[1] != MountedReactionType.None)
							{
								PushOnExitMountedReaction(outRadiusSim);
							}
							else
							{
								CallOnExitCallback(outRadiusSim);
							}

                            // The simulation was canceled while we were calling OnExitCallback
                            if (SimsAlreadyConsidered == null)
                            {
                                return;
                            }
                            needToDraw = true;
						}

						// Without this flag the record stays. The Sim never counts as first-time
						// again, and it gets the exit path on every later round while it stays
						// outside the radius.
						if (BroadcasterParams.ReactOnRepeatedEntry)
						{
							// Get back considering a Sim to react to this callback.
							SimsAlreadyConsidered.Remove(currentGuid);
						}
					}
				}
			}

			// Some times we need to tell a Sim to stop broadcasting.  This can happen when an object is resold.
			// The Sim change solves a problem when the sim active broadcasters list hasn't been purged but
			// it's still broadcasting through the simsToBroadcast array.
			List<Sim> sims = null;
			// Destroyed Sims are collected first and removed afterwards, because removing from a
			// Dictionary while enumerating its keys throws.
			foreach (Sim sim in mSimsReacting.Keys)
			{
				if (sim.HasBeenDestroyed)
				{
					if (sims == null)
					{
						sims = new List<Sim>();
					}
					sims.Add(sim);
				}
			}
			if (sims != null)
			{
				foreach (Sim sim in sims)
				{
					mSimsReacting.Remove(sim);
				}
			}
			DrawDebug(pulseRadius, needToDraw);
		}

		// Implement this callback if you need to consider something else other than rooms for who to pulse.
		protected virtual bool RoomCheck(Sim sim, IGameObject broadcastingObject)
		{
			// Subclasses can override this to change which Sims count as sharing the broadcaster's
			// room.
			return Lot.AreInSameRoom(sim, broadcastingObject);
		}

		/// <summary>
		/// Builds a fresh set of candidate Sims keyed by ObjectId. Sims are skipped if they are
		/// outside the world, in a rabbit hole, Bonehilda, of an unlisted species, in a different
		/// tomb room on the same lot, the broadcaster itself, blocked by the optional room and
		/// sight checks, unable to react at the required autonomy level, or sitting in a vehicle.
		/// </summary>
		private Dictionary<ObjectGuid, Sim> GetInRadiusSims(float pulseRadius)
		{
			List<CASAgeGenderFlags> specificSpecies = new List<CASAgeGenderFlags>(BroadcasterParams.SpeciesToEffect);

			Dictionary<ObjectGuid, Sim> currentInRadius = new Dictionary<ObjectGuid, Sim>();
			foreach (Sim sim in Queries.GetObjects<Sim>(mBroadcastingObject.Position, pulseRadius + ReactionBroadcaster.kBroadcasterRadiusBuffer))
			{
				if (!sim.InWorld || sim.RabbitHoleCurrent != null || sim.SimDescription.IsBonehilda || !(specificSpecies.Contains(sim.SimDescription.Species)))
					continue;

				if (TombRoomManager.IsObjectInATombRoom(sim) && sim.LotCurrent == mBroadcastingObject.LotCurrent && mBroadcastingObject.RoomId != sim.RoomId)
					continue;

				bool sameRoom = BroadcasterParams.AffectBroadcasterRoomOnly ? this.RoomCheck(sim, mBroadcastingObject) : true;
				bool lineOfSight = BroadcasterParams.ReactorLineOfSight ? sim.CanSeeObject(this.BroadcastingObject) : true;
				bool couldSee = BroadcasterParams.ReactorCouldSeeCheck ? sim.CouldSeeObject(this.BroadcastingObject, sim.Position) : true;

				// Never consider yourself in the broadcaster radius.
				if (sim == mBroadcastingObject)
					continue;

				if (!sameRoom)
					continue;

				if (!lineOfSight)
					continue;

				if (!couldSee)
					continue;

				if (!sim.CanReact(BroadcasterParams.AutonomyLevelToReact))
					continue;

				// This guards against the query returning the same Sim twice, since Add would
				// throw on a duplicate key.
				if (currentInRadius.ContainsKey(sim.ObjectId))
					continue;

				if (sim.Posture is SittingInVehicle)
					continue;

				// A sim that's already reacting is always considered in the radius (even if they've walked to the middle
				// of nowhere).  This prevents sims from running away when they are simulated.
				if (mSimsReacting.ContainsKey(sim))
				{
					// A Sim that is already reacting skips the exact distance test. It still has
					// to be returned by the position query within the radius plus the buffer.
					currentInRadius.Add(sim.ObjectId, sim);
				}
				else if (mBroadcastingObject.GetDistanceToObject(sim) <= pulseRadius)
				{
					// A sim only reacts when inside the radius.
					currentInRadius.Add(sim.ObjectId, sim);
				}
			}
			return currentInRadius;
		}

		/// <summary>
		/// When reached through CallOnEnterCallback, the Sim was already added by
		/// DoBaseOnEnterFunctionality. The ContainsKey check prevents a second Add, which would
		/// throw.
		/// </summary>
		private static void BaseEnterCallback(Sim s, ReactionBroadcaster broadcaster)
		{
			// Put in to chase a crash where the player was asleep when one of these messages was being handled.
			// Hour change, the broadcaster refreshes, hasn't been destroyed, 
			// so we try to execute an interaction that fails.
			if (s == null || broadcaster == null || broadcaster.BroadcasterParams == null || s.HasBeenDestroyed || s.Autonomy == null ||
				broadcaster.BroadcastingObject == null || broadcaster.BroadcastingObject.LotCurrent == null)
				return;

			if (broadcaster.mSimsReacting.ContainsKey(s) == false)
			{
				broadcaster.mSimsReacting.Add(s, s);
				broadcaster.BroadcastingObject.LotCurrent.AddActiveBroadcaster(broadcaster);
			}

			if (broadcaster.mOnEnterInteraction != null)
			{
				s.Autonomy.RespondToEvent(broadcaster.mOnEnterInteraction, broadcaster.mOnEnterOverlay, broadcaster.BroadcasterParams.InteractionProhibitsOverlay, broadcaster.RequiresScoring, InteractionFlags.FromReactionBroadcaster);
			}
		}

		private static void BaseExitCallback(Sim s, ReactionBroadcaster broadcaster)
		{
			// This may repeat a removal already done by DoBaseOnExitFunctionality. Remove on a
			// missing key just returns false.
			broadcaster.mSimsReacting.Remove(s);
			if (broadcaster.mSimsReacting.Count == 0 && broadcaster.BroadcastingObject != null && broadcaster.BroadcastingObject.LotCurrent != null)
				broadcaster.BroadcastingObject.LotCurrent.RemoveActiveBroadcaster(broadcaster);

			if (broadcaster.mOnExitInteraction != null)
			{
				s.Autonomy.RespondToEvent(broadcaster.mOnExitInteraction, broadcaster.mOnExitOverlay, broadcaster.BroadcasterParams.InteractionProhibitsOverlay, broadcaster.RequiresScoring, InteractionFlags.FromReactionBroadcaster);
			}
		}

		/// <summary>
		/// Adds the broadcaster to the lot's active list only when the Sim is newly added to the
		/// reacting set.
		/// </summary>
		private void DoBaseOnEnterFunctionality(Sim s)
		{
			if (this.mSimsReacting.ContainsKey(s) == false)
			{
				this.mSimsReacting.Add(s, s);
				if (this.BroadcastingObject.LotCurrent != null)
				{
					this.BroadcastingObject.LotCurrent.AddActiveBroadcaster(this);
				}
			}
		}

		/// <summary>
		/// The broadcaster leaves the lot's active list only when its last reacting Sim exits.
		/// </summary>
		private void DoBaseOnExitFunctionality(Sim s)
		{
			this.mSimsReacting.Remove(s);
			if (mSimsReacting.Count == 0 && BroadcastingObject != null && BroadcastingObject.LotCurrent != null)
			{
				this.BroadcastingObject.LotCurrent.RemoveActiveBroadcaster(this);
			}
		}

		/// <summary>
		/// The bookkeeping runs even when OnEnterCallback is null.
		/// </summary>
		private void CallOnEnterCallback(Sim s)
		{
			this.DoBaseOnEnterFunctionality(s);
			if (this.OnEnterCallback != null)
			{
				this.OnEnterCallback(s, this);
			}
		}

		private void CallOnExitCallback(Sim s)
		{
			this.DoBaseOnExitFunctionality(s);
			if (this.OnExitCallback != null)
			{
				this.OnExitCallback(s, this);
			}
		}

		/// <summary>
		/// Does the enter bookkeeping, then queues a MountedReaction built from the enter type,
		/// with the rider and its mount, at the front of the mount's interaction queue at
		/// user-directed priority. A rider whose posture container is not a Sim gets only the
		/// bookkeeping.
		/// </summary>
		private void PushOnEnterMountedReaction(Sim s)
		{
			this.DoBaseOnEnterFunctionality(s);
			RidingPosture posture = s.Posture as RidingPosture;

			if (posture != null)
			{
				Sim container = posture.Container as Sim;
				if (container != null)
				{
					Sim.MountedReaction.Definition interaction = new Sim.MountedReaction.Definition(BroadcasterParams.MountedReactionTypes[0], this.BroadcastingObject as GameObject);
					InteractionInstance instance = interaction.CreateInstance(s, container, new InteractionPriority(InteractionPriorityLevel.UserDirected), true, false);
					container.InteractionQueue.AddNext(instance);
				}
			}
		}

		private void PushOnExitMountedReaction(Sim s)
		{
			this.DoBaseOnExitFunctionality(s);
			RidingPosture posture = s.Posture as RidingPosture;

			if (posture != null)
			{
				Sim container = posture.Container as Sim;
				if (container != null)
				{
					Sim.MountedReaction.Definition interaction = new Sim.MountedReaction.Definition(BroadcasterParams.MountedReactionTypes[1], this.BroadcastingObject as GameObject);
					InteractionInstance instance = interaction.CreateInstance(s, container, new InteractionPriority(InteractionPriorityLevel.UserDirected), true, false);
					container.InteractionQueue.AddNext(instance);
				}
			}
		}

		/// <summary>
		/// A negative PulseRepeatTime turns repeats off. The comparison is strict: with
		/// PulseRepeatTime 30, a Sim pulsed 31 minutes ago is ready and one pulsed exactly 30
		/// minutes ago is not.
		/// </summary>
		protected bool ReadyForRepeatTimePulse(DateAndTime lastTime)
		{
			return BroadcasterParams.PulseRepeatTime >= 0 && SimClock.ElapsedTime(TimeUnit.Minutes, lastTime) > BroadcasterParams.PulseRepeatTime;
		}

		/// <summary>
		/// The radius grows linearly with lifetime and is capped at the full value. For example,
		/// with PulseRadius 10 and TimeToFullPulseExpansion 20, mLifetime 5 gives 2.5, and 20 or
		/// more gives 10.
		/// </summary>
		public float GetPulseRadius()
		{
			if (BroadcasterParams.TimeToFullPulseExpansion > 0.0f)
			{
				float percent = mLifetime / BroadcasterParams.TimeToFullPulseExpansion;
				if (percent > 1.0f)
				{
					percent = 1.0f;
				}

				return percent * BroadcasterParams.PulseRadius;
			}
			return BroadcasterParams.PulseRadius;
		}

		// Helper to reduce code.
		private BroadcastTargetRecord GetBroadcastTargetRecord(ObjectGuid guid)
		{
			// Returns null when no record exists, which PulseSims reads as first contact.
			BroadcastTargetRecord record;
			if (SimsAlreadyConsidered.TryGetValue(guid, out record) == true)
			{
				return record;
			}
			return null;
		}

		/// <summary>
		/// A pulse that triggered a Sim is drawn in magenta, slightly higher, for 1.0. Otherwise a
		/// cyan circle is drawn for 0.1.
		/// </summary>
		private void DrawDebug(float pulseRadius, bool targetPulsed)
		{
			if (ReactionBroadcaster.sDebugDraw)
			{
				if (mBroadcastingObject != null)
				{
					Vector3 v = mBroadcastingObject.Position;
					v.y += (targetPulsed) ? 0.25f : 0.2f;
					DebugDraw.DrawCircleTimed(v, pulseRadius, (Color)((targetPulsed) ? Color.Preset.Magenta : Color.Preset.Cyan), (targetPulsed) ? 1.0f : 0.1f);
				}
			}
		}

		public override string ToString()
		{
			if (BroadcastingObject == null)
			{
				return "Broadcaster null";
			}
			else
			{
				string str = this.BroadcastingObject.ToString();
				// Delegate equality compares method and target, so this matches whenever the base
				// static callback is installed.
				if (OnEnterCallback == new ReactionBroadcaster.BroadcastCallback(BaseEnterCallback))
				{
					str += " OnEnter: " + this.OnEnterInteraction + " / " + this.OnEnterOverlay;
				}
				else if (OnEnterCallback != null)
				{
					str += " OnEnter: " + this.OnEnterCallback.ToString();
				}
				if (OnExitCallback == new ReactionBroadcaster.BroadcastCallback(BaseExitCallback))
				{
					str += ", OnExit: " + this.OnExitInteraction + " / " + this.OnExitOverlay;
				}
				else if (OnExitCallback != null)
				{
					str += ", OnExit: " + this.OnExitCallback.ToString();
				}
				return str;
			}
		}

		public void Dispose()
		{
			Dispose(false);
		}

		~ReactionBroadcaster()
		{
			Dispose(true);
		}

		/// <summary>
		/// Sends exits to every recorded Sim that can still be found, then sets
		/// SimsAlreadyConsidered to null, which makes any running pulse return and later Simulate
		/// calls do nothing. After that it unregisters from the lot. A second call finds both
		/// fields null and only clears the interactions.
		/// </summary>
		private void Dispose(bool fromDtor)
		{
			// Note: This clears the reactions only.  The reaction is still active in the broadcaster
			if (SimsAlreadyConsidered != null)
			{
				foreach (ObjectGuid guid in SimsAlreadyConsidered.Keys)
				{
					Sim sim = GameObject.GetObject<Sim>(guid);
					if (sim != null)
					{
						// Tell the sim the broadcast is going away, but only if the target is supposed to be in the radius
						if ((sim.Posture as RidingPosture) != null && this.BroadcasterParams.MountedReactionTypes[1] != MountedReactionType.None)
						{
							PushOnExitMountedReaction(sim);
						}
						else
						{
							CallOnExitCallback(sim);
						}
					}
				}
				// Cleared and set to null only after the loop, so the enumeration over its keys
				// finishes first.
				SimsAlreadyConsidered.Clear();
				SimsAlreadyConsidered = null;
			}
			if (mBroadcastingObject != null)
			{
				// Unregistering uses the object's current lot, or the world lot if the object has
				// no lot.
				Lot lot = mBroadcastingObject.LotCurrent;
				if (lot == null)
				{
					lot = LotManager.GetWorldLot();
				}
				lot.RemoveReaction(this);
				lot.RemoveActiveBroadcaster(this);
				mBroadcastingObject = null;
			}
			mOnEnterInteraction = null;
			mOnExitInteraction = null;
			bReadyToDispose = false;
			// The finalizer is suppressed after an explicit Dispose, so the cleanup does not run
			// again.
			if (fromDtor == false)
			{
				System.GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// The callback receives the broadcaster so that static callbacks can reach its instance
		/// state.
		/// </summary>
		public delegate void BroadcastCallback(Sim s, ReactionBroadcaster broadcaster);



	}
}
