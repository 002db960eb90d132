/*
 * Drives where a Sim's head and torso point by keeping one look-at task per slot (interaction,
 * reaction, environment, routing, group talk), each built by CreateLookAt with species tuning.
 * Callers fill the interaction, reaction, routing and group-talk slots directly.
 * ProcessEnvironmentLookAts checks those slots against the head interaction and the owner's room.
 * When neither an interaction nor a reaction look-at is active, it scores every object in the room
 * and picks one by weighted random. Scores combine interestingness, a behind-you cut, a
 * recently-seen penalty and a distance falloff. The priority threshold set by SetInteractionLookAt
 * gates every look-at and every environment candidate.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
#endregion

namespace Sims3.Gameplay.ActorSystems
{
	#region LookAt Manager

	/// <summary>
	/// Each instance serves one Sim held in mOwner; most methods dereference mOwner without a null
	/// check.
	/// </summary>
	[Persistable]
	public class LookAtManager
	{
		/// <summary>
		/// SetLookAt and environment candidates both need a priority at or above this value;
		/// SetInteractionLookAt sets it, and ClearInteractionLookAt resets it to 0.
		/// </summary>
		private float mLookAtPriorityThreshold;
		private Sim mOwner;

		/// <summary>
		/// Each value indexes mLookAt, and NumTypes is the array length, so any new slot has to go
		/// before NumTypes.
		/// </summary>
		private enum Type { Interaction, Reaction, Environment, Routing, GroupTalk, NumTypes };

		/// <summary>
		/// While false, interaction, reaction and group-talk look-ats are not created and
		/// environment scanning is skipped; SetRoutingLookAt does not check it.
		/// </summary>
		private bool mEnabled = true;

		// array that holds what we are looking at.
		private ILookAtTask[] mLookAt = new ILookAtTask[(int)Type.NumTypes];

		/// <summary>
		/// A new reaction must have a strictly higher priority than this to replace the current
		/// one; ClearReactionData resets it to 0.
		/// </summary>
		private int mReactionPriority = 0;

		private int mEnvironmentPriority = 0;

		/// <summary>
		/// Pending alarm that removes the reaction look-at; kInvalidHandle when none is scheduled.
		/// </summary>
		private AlarmHandle mReactionHandle = AlarmHandle.kInvalidHandle;

		/// <summary>
		/// ObjectId of the current environment target, or InvalidObjectGuid when there is none.
		/// </summary>
		private ObjectGuid mEnvironmentLookAt = ObjectGuid.InvalidObjectGuid;

		/// <summary>
		/// Sim-minute timestamp at which the current environment look-at began; 0 after clearing.
		/// </summary>
		public float mEnvironmentLookAtStarted = 0;
		/// <summary>
		/// Time of the first clear since the last environment pick, 0 meaning unset;
		/// ClearEnvironmentLookAt uses it to decide when to forget mLastEnvironmentLookAt.
		/// </summary>
		private float mWhenStoppedEnvironmentLookAt = 0;

		/// <summary>
		/// Remembers when recent targets were picked, so LookAtPriority can penalise objects seen
		/// lately.
		/// </summary>
		private ForgetfulList<LookAtObjectWhen> mRecentlyLookedAt =
			new ForgetfulList<LookAtObjectWhen>(sNumRememberedLookAts, true);

		/// <summary>
		/// Previous environment target; it survives clearing until
		/// sNumMinutesBeforeReturningToLookAt has passed, and LookAtPriority compares candidates
		/// against it.
		/// </summary>
		private ObjectGuid mLastEnvironmentLookAt = ObjectGuid.InvalidObjectGuid;
		/// <summary>
		/// While a valid current look-at is younger than this many minutes, only a pick scoring at
		/// least kInterruptInterestingness replaces it.
		/// </summary>
		private float mLookAtLengthBeforeTimeDecayInMinutes;
		/// <summary>
		/// Set during a scan when the current target is missing from the room list, in another room
		/// or level, or behind the Sim; lets any positive pick replace it.
		/// </summary>
		private bool mCurrentObjectIsInvalid = false;

		/// <summary>
		/// Room of the routing target, written by SetRoutingLookAt; the routing look-at is paused
		/// while the owner is in another room.
		/// </summary>
		private int mRoutingLookAtRoomId = 36863;

		/// <summary>
		/// Time this Sim last reacted to each other Sim; ReactToSim skips anyone reacted to within
		/// kTimeNotSeenForWave minutes.
		/// </summary>
		private Dictionary<SimDescription, DateAndTime> mLastReactTime = new Dictionary<SimDescription, DateAndTime>();

		/// <summary>
		/// When set, only that Sim runs environment scanning.
		/// </summary>
		public static Sim DebugOnlyActor;
		public static bool DebugDisplayLookAtScores;


		// tuning
		[Tunable, TunableComment("The interestingness which is added to an object when you are routing towards it")]
		private static int kRoutingTargetLookAtInterestingness = 50;
		/// <summary>
		/// Also used in CalculateLookAtDuration to decide whether a Sim target earns the longer
		/// object duration range.
		/// </summary>
		[Tunable, TunableComment("The interestingness threshold which things have to be above before they interrupt the current lookat")]
		private static int kInterruptInterestingness = 45;
		/// <summary>
		/// DistanceMultiplier falls linearly between this and kUnacceptableDistance; with the
		/// defaults, 12 m gives (12-8)/(16-8)=0.5 and a multiplier of 0.5.
		/// </summary>
		[TunableComment("The distance (in meters) below which lookat distance multiplier is 1")]
		[Tunable]
			private static float kAcceptableDistance = 8.0f;
		[TunableComment("The distance (in meters) above which lookat distance multiplier is 0")]
		[Tunable]
			private static float kUnacceptableDistance = 16.0f;
		/// <summary>
		/// Each Min/Max pair below bounds a RandomUtil.GetFloat draw for
		/// mLookAtLengthBeforeTimeDecayInMinutes; CalculateLookAtDuration chooses the pair.
		/// </summary>
		[Tunable, TunableComment("Min time (in minutes) that the interestingness of the LookAt on a Sim will remain constant before it will a time-decay")]
		private static float sMinLookAtSimLengthBeforeTimeDecayInMinutes = 1f;
		[Tunable, TunableComment("Max time (in minutes) that the interestingness of the LookAt in a Sim will remain constant before it will a time-decay")]
		private static float sMaxLookAtSimLengthBeforeTimeDecayInMinutes = 2f;
		[TunableComment("Min time (in minutes) that the interestingness of the LookAt on an object will remain constant before it will a time-decay")]
		[Tunable]
		private static float sMinLookAtLengthBeforeTimeDecayInMinutes = 5f;
		[TunableComment("Max time (in minutes) that the interestingness of the LookAt on an object will remain constant before it will a time-decay")]
		[Tunable]
		private static float sMaxLookAtLengthBeforeTimeDecayInMinutes = 10f;
		[TunableComment("Min time (in minutes) that the interestingness of the LookAt will remain constant before it will a time-decay for neurotic Sims")]
		[Tunable]
		private static float sMinLookAtLengthBeforeTimeDecayInMinutesForNeuroticSims = 1f;
		[Tunable, TunableComment("Max time (in minutes) that the interestingness of the LookAt will remain constant before it will a time-decay for neurotic Sims")]
		private static float sMaxLookAtLengthBeforeTimeDecayInMinutesForNeuroticSims = 3f;
		[TunableComment("Min time (in minutes) that the interestingness of the LookAt will remain constant before it will a time-decay for Sims who are walking")]
		[Tunable]
		private static float sMinLookAtLengthBeforeTimeDecayInMinutesForWalkingSims = 1f;
		[TunableComment("Max time (in minutes) that the interestingness of the LookAt will remain constant before it will a time-decay for Sims who are walking")]
		[Tunable]
		private static float sMaxLookAtLengthBeforeTimeDecayInMinutesForWalkingSims = 3f;

		/// <summary>
		/// Capacity of mRecentlyLookedAt, read when each manager's field initializer runs.
		/// </summary>
		[Tunable, TunableComment("How many LookAts the Sim will remember seeing")]
		private static int sNumRememberedLookAts = 5;

		/// <summary>
		/// With the default 0.25, something picked just now loses a quarter of its interestingness,
		/// so 80 drops to 60 before distance is applied.
		/// </summary>
		[TunableComment("Proportion (between 0 and 1) of the Interestingness that can be lost if the object has been seen recently")]
		[Tunable]
			private static float sProportionOfScoreLostIfRecentlySeen = 0.25f;

		/// <summary>
		/// With the default 0.7, an object behind an owner that can look behind keeps 30% of its
		/// interestingness; otherwise it scores 0.
		/// </summary>
		[TunableComment("Proportion (between 0 and 1) of the score that is lost if the object is behind you (if the Sim is idling - if he isn't idling, he cannot look at things behind him)")]
		[Tunable]
			private static float sProportionLostForObjectsBehindYou = 0.7f;

		/// <summary>
		/// Elapsed time since last seen is clamped to this; at 15 of 30 minutes the penalty is
		/// (1-0.5)*0.25 = 0.125 of interestingness.
		/// </summary>
		[Tunable, TunableComment("The time after which the LookAt counts as if it had never been seen (and hence time penalty is 0)")]
		private static float sNumMinutesBeforeLookAtCountsAsNeverSeen = 30;
		/// <summary>
		/// Used by ClearEnvironmentLookAt: once this many minutes pass between clears, the previous
		/// target is forgotten.
		/// </summary>
		[Tunable, TunableComment("The min time before a Sim can return to look at the same object (in minutes)")]
		private static float sNumMinutesBeforeReturningToLookAt = 2;


		/// <summary>
		/// One tuning set per species group, chosen in GetLookAtTunable.
		/// </summary>
		[Tunable]
			private static LookAtTunable kHumanLookAt = new LookAtTunable();
		[Tunable]
			private static LookAtTunable kDogLookAt = new LookAtTunable();
		[Tunable]
			private static LookAtTunable kLittleDogLookAt = new LookAtTunable();
		[Tunable]
		private static LookAtTunable kCatLookAt = new LookAtTunable();
		[Tunable]
		private static LookAtTunable kHorseLookAt = new LookAtTunable();
		/// <summary>
		/// Range:  Sim minutes.  Description:  Number of Sim minutes if two Sims haven't seen each other
		/// that they will wave to each other.
		/// </summary>
		[Tunable, TunableComment("Range:  Sim minutes.  Description:  Number of Sim minutes if two Sims haven't seen each other that they will wave to each other.")]
		private static float kTimeNotSeenForWave = 1440f;

		#region SETUP
		/// <summary>
		/// Draws the initial decay length from the object range, since no target has been picked
		/// yet.
		/// </summary>
		public LookAtManager(Sim sim)
		{
			mOwner = sim;
			mLookAtLengthBeforeTimeDecayInMinutes =
				RandomUtil.GetFloat(sMinLookAtLengthBeforeTimeDecayInMinutes, sMaxLookAtLengthBeforeTimeDecayInMinutes);
		}

		/// <summary>
		/// Leaves mOwner null.
		/// </summary>
		public LookAtManager()
		{
		}

		/// <summary>
		/// Passes a null target, so no task is created; only the threshold changes, and the
		/// previous one is returned so the caller can restore it.
		/// </summary>
		public int SetInteractionLookAtThreshold(int priority)
		{
			return SetInteractionLookAt(null, priority, LookAtJointFilter.TorsoBones);
		}

		/// <summary>
		/// The look-at is checked against the old threshold inside SetLookAt, and the new threshold
		/// is stored afterwards, even when disabled or the target is null. Returns the previous
		/// threshold truncated to int.
		/// </summary>
		public int SetInteractionLookAt(GameObject target, int priority, LookAtJointFilter jointFilter)
		{
			int previousPriorityThreshold = (int)mLookAtPriorityThreshold;

			if (mEnabled)
			{
				// look at!
				if (target != null)
					SetLookAt(Type.Interaction, target, priority, jointFilter);
			}

			// set the priority threshold
			mLookAtPriorityThreshold = priority;

			// return
			return previousPriorityThreshold;
		}

		/// <summary>
		/// Dropping the threshold to 0 lets any positive-scoring environment candidate through
		/// again.
		/// </summary>
		public void ClearInteractionLookAt()
		{
			mLookAtPriorityThreshold = 0f;
			ClearLookAt((int)Type.Interaction);
		}
		#endregion

		#region Reactions
		/// <summary>
		/// Accepts only a target in front of the owner (dot product above the species threshold)
		/// with a priority strictly above the current reaction. On success the old reaction alarm
		/// is cancelled and a new 5-minute alarm calls RemoveReactionLookAt.
		/// </summary>
		public bool ConsiderReactionLookAt(GameObject target, int priority, LookAtJointFilter jointFilter)
		{
			if (target != null && mEnabled && priority > mReactionPriority)
			{
				float doProduct = mOwner.GetDotProductToObject(target);
				LookAtTunable lookAtTunable;
				lookAtTunable = GetLookAtTunable();
				if (doProduct > lookAtTunable.DotProductThresholdForBehindObjects)
				{
					// Must run before mReactionPriority is set, because it resets the priority to
					// 0 and removes the pending alarm, which would otherwise clear this new
					// look-at early.
					ClearReactionData();
					mReactionPriority = priority;
					SetLookAt(Type.Reaction, target, priority, jointFilter);
					mReactionHandle = AlarmManager.AddAlarm(5f, TimeUnit.Minutes, RemoveReactionLookAt,
						"Remove Reaction LookAt", AlarmType.AlwaysPersisted, mOwner);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Records now as the last reaction time, replacing any older entry for the same Sim.
		/// </summary>
		public void AddSimToReactedList(SimDescription person)
		{
			if (mLastReactTime.ContainsKey(person))
			{
				mLastReactTime[person] = SimClock.CurrentTime();
			}
			else
				mLastReactTime.Add(person, SimClock.CurrentTime());
		}

		/// <summary>
		/// Makes the owner react to another Sim at most once per kTimeNotSeenForWave minutes (1440
		/// by default) per Sim. Returns without acting for a null, uninstantiated, dead or
		/// rabbit-hole Sim. With pushOnOther the other Sim reacts back with pushOnOther false, so
		/// the exchange bounces only once.
		/// </summary>
		public void ReactToSim(SimDescription person, ReactionTypes reaction, ThoughtBalloonAxis axis, int priority,
			ReactionSpeed speed, bool pushOnOther)
		{
			if (person == null)
				return;
			Sim reactTo = person.CreatedSim;
			if (reactTo == null)
				return;
			// Don't wave if the man is a ghost
			if (person.DeathStyle != SimDescription.DeathType.None)
				return;
			if (reactTo.RabbitHoleCurrent != null)
				return;
			// Example: last reaction 1000 minutes ago is skipped; 1441 minutes ago goes ahead.
			if (mLastReactTime.ContainsKey(person)
				&& SimClock.ElapsedTime(TimeUnit.Minutes, mLastReactTime[person]) <= kTimeNotSeenForWave)
				return;
			if (ConsiderReactionLookAt(reactTo, priority, LookAtJointFilter.HeadBones))
			{
				// The time is recorded only when PlayReaction returns true; SimReactCallback
				// removes the entry again if the reaction later fails.
				if (mOwner.PlayReaction(reaction, new InteractionPriority(InteractionPriorityLevel.Autonomous),
					reactTo, "",
					ResourceKey.kInvalidResourceKey, axis, speed,
					null, new Sim.PlayReactionCallback(SimReactCallback), false,
					mOwner.ReactionDefaultTimeout))
				{
					if (mLastReactTime.ContainsKey(person))
					{
						mLastReactTime[person] = SimClock.CurrentTime();
					}
					else
						mLastReactTime.Add(person, SimClock.CurrentTime());
				}
				// Runs whenever the look-at was accepted, whether or not PlayReaction returned
				// true.
				if (pushOnOther)
				{
					// The other Sim should wave back.
					reactTo.LookAtManager.ReactToSim(mOwner.SimDescription, reaction, ThoughtBalloonAxis.kNeutral,
						priority, speed, false);
				}
			}
		}

		/// <summary>
		/// On failure the entry is dropped so the next ReactToSim call for that Sim is not blocked
		/// by the cooldown.
		/// </summary>
		void SimReactCallback(Sim reactor, GameObject target, ReactionTypes reactionType,
			ReactionSpeed speed, bool succeeded)
		{
			if (succeeded == false)
			{
				// Remove from the last reacted list since the wave just failed
				Sim targetSim = target as Sim;
				if (targetSim != null)
				{
					if (mLastReactTime.ContainsKey(targetSim.SimDescription))
					    mLastReactTime.Remove(targetSim.SimDescription);
				}
			}
		}

		/// <summary>
		/// Keys are collected first, because removing from a Dictionary while enumerating its Keys
		/// throws.
		/// </summary>
		public void CleanOldReactEntries()
		{
			List<SimDescription> removeList = new List<SimDescription>();
			foreach (SimDescription person in mLastReactTime.Keys)
			{
				if (SimClock.ElapsedTime(TimeUnit.Minutes, mLastReactTime[person]) > kTimeNotSeenForWave)
					removeList.Add(person);
			}
			foreach (SimDescription person in removeList)
			{
				mLastReactTime.Remove(person);
			}
		}
		#endregion

		#region Tick
		/// <summary>
		/// Sets the environment slot from the objects in the owner's room; when no candidate scores
		/// above the threshold, or SetLookAt refuses, the environment look-at is cleared.
		/// </summary>
		public void ProcessEnvironmentLookAts()
		{
			// Drop the interaction look at once the head interaction no longer targets it
			if (mLookAt[(int)Type.Interaction] != null)
			{
				// Cleared when there is no head interaction or it targets something else;
				// soft-stopped while its target is in another room; re-enabled otherwise.
				InteractionInstance headInteraction = mOwner.InteractionQueue.GetHeadInteraction();
				if (headInteraction == null)
				{
					ClearInteractionLookAt();
				}
				else if (headInteraction.Target == null
					|| headInteraction.Target.ObjectId.Value != mLookAt[(int)Type.Interaction].TargetObjectId)
				{
					ClearInteractionLookAt();
				}
				else if (headInteraction.Target.RoomId != mOwner.RoomId)
					mLookAt[(int)Type.Interaction].StopIt(true);
				else
					mLookAt[(int)Type.Interaction].EnableIt();
			}

			// Same room rule as the interaction slot, using the room recorded in SetRoutingLookAt.
			if (mLookAt[(int)Type.Routing] != null)
			{
				if (mRoutingLookAtRoomId != mOwner.RoomId)
					mLookAt[(int)Type.Routing].StopIt(true);
				else
					mLookAt[(int)Type.Routing].EnableIt();
			}

			// Perform specific duty for Group Talk Lookat
			if (mLookAt[(int)Type.GroupTalk] != null && !mOwner.CanGroupTalk)
			{
				ClearGroupTalkLookAt();
			}

			// Interaction and reaction look-ats take precedence: the environment slot is cleared
			// and scanning is skipped.
			if (mLookAt[(int)Type.Interaction] != null || mLookAt[(int)Type.Reaction] != null)
			{
				ClearEnvironmentLookAt();
				return;
			}

			// Ghost, sleeping and horse Sims skip scanning and keep any environment look-at they
			// already have.
			if (mOwner != null)
			{
				// Don't process for ghost Sims.
				if (mOwner.SimDescription.DeathStyle != SimDescription.DeathType.None)
					return;
				// Don't process if Sim is asleep.
				if (mOwner.IsSleeping)
					return;
				// Don't process if Sim is a horse.
				if (mOwner.IsHorse)
					return;
			}


			if (mEnabled)
			{
				if (DebugOnlyActor != null && DebugOnlyActor != mOwner)
					return;

				if (mOwner.LotCurrent != null)
				{
					// Reset at the start of each scan; LookAtPriority may set it again while
					// scoring.
					mCurrentObjectIsInvalid = false;

					bool reason = false;

					// objectsInterest stays index-aligned with listOfObjects, so every candidate,
					// including destroyed ones, adds exactly one entry for the weighted pick.
					List<float> objectsInterest = new List<float>();
					List<GameObject> listOfObjects = mOwner.LotCurrent.ObjectsToLookAtInRoom(mOwner.RoomId);

					if (listOfObjects != null)

					{
						bool canLookBehind = mOwner.CanLookBehind;

						bool currentObjectFound = false;

						foreach (GameObject candidate in listOfObjects)
						{
							if (candidate.HasBeenDestroyed)
							{
								objectsInterest.Add(0);
								continue;
							}
							else if (candidate.ObjectId == mEnvironmentLookAt)
							{
								currentObjectFound = true;
							}

							// LookAtPriority returns 0 for the current target, so it can never be
							// re-picked by this scan.
							float priority = LookAtPriority(candidate, canLookBehind);
							if (priority > 0 && priority >= mLookAtPriorityThreshold)
							{
								objectsInterest.Add(priority);
								reason = true;
							}
							else
							{
								objectsInterest.Add(0);
							}
						}

						// A current target that is absent from the room list counts as invalid.
						if (!currentObjectFound)
							mCurrentObjectIsInvalid = true;

						// everything was below the threshold - leave it as is.
						if (listOfObjects.Count > 0)
						{
							if (reason)
							{
								// pick the most interesting thing
								float bestScore;
								// Weighted random: higher scores are more likely but not certain
								// to win; bestScore is the chosen object's weight.
								GameObject bestCandidate = RandomUtil.GetWeightedRandomObjectFromList<GameObject>(objectsInterest, listOfObjects, out bestScore);

								// now, we can decide to randomly not interrupt the existing LookAt if the new candidate isn't that much more interesting
								float elapsedTimeSinceLookedAtInMinutes = SimClock.ElapsedTime(TimeUnit.Minutes) - mEnvironmentLookAtStarted;
								float minScoreRequiredToInterrupt = 0;
								// Example: 2 minutes into a valid 7-minute look, a pick scoring 30
								// is below 45, so the current look-at stays; once 7 minutes pass
								// or the target is invalid, any positive pick wins.
								if (!mCurrentObjectIsInvalid && elapsedTimeSinceLookedAtInMinutes < mLookAtLengthBeforeTimeDecayInMinutes)
								{
									minScoreRequiredToInterrupt = kInterruptInterestingness;
								}

								if (bestScore < minScoreRequiredToInterrupt)
								{
									return;
								}

								// so, in the end, we've found the most interesting thing
								// or maybe a less interesting thing, if they have the tag that they'll look at anything
								if (SetLookAt(Type.Environment, bestCandidate, (int)bestScore, LookAtJointFilter.HeadBones | LookAtJointFilter.TorsoBones))
								{
                                    // Only target the Sim when looking at the GameObject if the Object is behind 
                                    // him otherwise the Sim turns his entire body around.
                                    float doProduct = mOwner.GetDotProductToObject(bestCandidate);
                                    if (doProduct < GetLookAtTunable().DotProductThresholdForBehindObjects)
                                    {				
									// Queued at InteractionPriorityLevel.Zero.
									Sim.TurnToFace turnToLoc = Sim.TurnToFace.Singleton.CreateInstance(bestCandidate, mOwner, 
										new InteractionPriority(InteractionPriorityLevel.Zero), false, true) as Sim.TurnToFace;

									mOwner.InteractionQueue.Add(turnToLoc);
                                    }
									// mLastEnvironmentLookAt and mEnvironmentPriority feed the
									// re-pick check in LookAtPriority.
									mEnvironmentLookAt = bestCandidate.ObjectId;
									mLastEnvironmentLookAt = bestCandidate.ObjectId;
									mEnvironmentPriority = (int)bestScore;
									mEnvironmentLookAtStarted = SimClock.ElapsedTime(TimeUnit.Minutes);

									// Updates the remembered time, so this object carries the full
									// recently-seen penalty in later scans.
									SetMostRecentlyLookedAt(bestCandidate, mEnvironmentLookAtStarted);

									mLookAtLengthBeforeTimeDecayInMinutes = CalculateLookAtDuration(bestCandidate, bestScore);

									// Resetting to 0 makes the next clear start a fresh return
									// timer.
									mWhenStoppedEnvironmentLookAt = 0;

									return;
								}
							}
						}

						// if we get to here, we couldn't find a suitable new look at
						ClearEnvironmentLookAt();
					}
				}
			}
		}

		/// <summary>
		/// Ranges are tried in order: walking owner, Neurotic owner, Sim target, other object. For
		/// a Sim target, an Inappropriate owner or a score above 45 while the other Sim is not
		/// looking back gets the longer object range; otherwise the shorter Sim range.
		/// </summary>
		private float CalculateLookAtDuration(GameObject bestCandidate, float bestScore)
		{
			bool isWalking = mOwner.IsRouting;
			if (isWalking)
			    return RandomUtil.GetFloat(sMinLookAtLengthBeforeTimeDecayInMinutesForWalkingSims,
			                     		   sMaxLookAtLengthBeforeTimeDecayInMinutesForWalkingSims);

			if (mOwner.TraitManager.HasElement(TraitNames.Neurotic))
				return RandomUtil.GetFloat(sMinLookAtLengthBeforeTimeDecayInMinutesForNeuroticSims,
				                           sMaxLookAtLengthBeforeTimeDecayInMinutesForNeuroticSims);

			if (bestCandidate is Sim)
			{
				if (mOwner.TraitManager.HasElement(TraitNames.Inappropriate))
				    return RandomUtil.GetFloat(sMinLookAtLengthBeforeTimeDecayInMinutes,
				                               sMaxLookAtLengthBeforeTimeDecayInMinutes);

				Sim otherSim = bestCandidate as Sim;
				if (bestScore > kInterruptInterestingness && otherSim.LookAtManager.EnvironmentLookAt != mOwner.ObjectId)
				    return RandomUtil.GetFloat(sMinLookAtLengthBeforeTimeDecayInMinutes,
				                               sMaxLookAtLengthBeforeTimeDecayInMinutes);

				return RandomUtil.GetFloat(
					sMinLookAtSimLengthBeforeTimeDecayInMinutes, sMaxLookAtSimLengthBeforeTimeDecayInMinutes);
			}

			return RandomUtil.GetFloat(sMinLookAtLengthBeforeTimeDecayInMinutes, sMaxLookAtLengthBeforeTimeDecayInMinutes);
		}

		#endregion

		#region TYPE SPECIFIC
		public void EnableLookAts()
		{
			mEnabled = true;
		}

		public bool IsEnabled { get { return mEnabled; } }

		/// <summary>
		/// Clears with a soft stop before disabling; EnableLookAts does not bring cleared look-ats
		/// back.
		/// </summary>
		public void DisableLookAts()
		{
			ClearAllLookAts(false);
			mEnabled = false;
		}

		/// <summary>
		/// Clears every slot, including routing and group talk, and cancels any pending reaction
		/// alarm.
		/// </summary>
		public void ClearAllLookAts(bool hardStop)
		{
			for (int i = 0; i < (int)Type.NumTypes; i++)
			{
				ClearLookAt(i, hardStop);
			}

			ClearReactionData();
		}

		/// <summary>
		/// While disabled, a null target leaves the existing group-talk look-at in place.
		/// </summary>
		public void SetGroupTalkLookAt(GameObject target, int priority)
		{
			if (mEnabled)
			{
				if (target != null)
				{
					this.SetLookAt(Type.GroupTalk, target, priority, LookAtJointFilter.HeadBones | LookAtJointFilter.TorsoBones);
				}
				else
				{
					ClearLookAt((int)Type.GroupTalk);
				}
			}
		}

		public void ClearGroupTalkLookAt()
		{
			ClearLookAt((int)Type.GroupTalk);
		}

		/// <summary>
		/// Ignores mEnabled; the priority is fixed, but still has to pass the threshold. The room
		/// is recorded even if SetLookAt refuses.
		/// </summary>
		public void SetRoutingLookAt(GameObject x)
		{
			if (x == null)
			{
				ClearLookAt((int)Type.Routing);
				return;
			}

			// look at with higher priority, with head and body
			SetLookAt(Type.Routing, x, kRoutingTargetLookAtInterestingness, LookAtJointFilter.HeadBones | LookAtJointFilter.TorsoBones);
			mRoutingLookAtRoomId = x.RoomId;
		}

		/// <summary>
		/// Sets an upcoming look at. Returns "true" if the look at is set.
		/// </summary>
		bool SetLookAt(Type type, GameObject target, int priority, LookAtJointFilter jointFilter)
		{
			// Global cheat switch that refuses every new look-at.
			if (Cheats.sLooksAtsTurnedOff)
				return false;

			// Equal to the threshold passes: with a threshold of 50, priority 50 is accepted and
			// 49 is refused; 0 or less is always refused.
			if (priority > 0 && priority >= mLookAtPriorityThreshold)
			{
				int typeIndex = (int)type;

				ILookAtTask lookat = mLookAt[typeIndex];

				// Only this slot's old task is soft-stopped and replaced; other slots are
				// untouched.
				if (lookat != null)
					lookat.StopIt(false);

				Sim sim = target as Sim;
				if (sim != null)
				{
					// A Friendly target Sim who is routing or standing idle plays a happy facial
					// reaction toward the owner.
					if (sim.OverlayComponent != null && sim.HasTrait(TraitNames.Friendly))
					{
						if (sim.IsRouting || sim.IsStandingIdle)
						    sim.OverlayComponent.PlayReaction(ReactionTypes.FacialHappy, mOwner, false);
					}
				}

				mLookAt[typeIndex] = CreateLookAt(target, priority, jointFilter);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Builds a task on the owner's proxy, copies the species tuning, sets fixed torso and
		/// blend values, and enables it at once.
		/// </summary>
		ILookAtTask CreateLookAt(GameObject target, int priority, LookAtJointFilter jointFilter)
		{
			// now create it
			ILookAtTask lookat = LookAt.CreateLookAtTask(mOwner.Proxy, priority, jointFilter);

			// set the target
			lookat.TargetObjectId = target.ObjectId.mValue;
			lookat.TargetSlotNameHash = target.GetSlotNameHashToLookAt();

			// set tuning
			LookAtTunable lookatTunable = GetLookAtTunable();
			lookat.RightTiltness = lookatTunable.RightTiltness;
			lookat.LookTowardsCurveRate = lookatTunable.LookTowardsCurveRate;
			lookat.LookTowardsSpeed = lookatTunable.LookTowardsSpeed;
			lookat.LookAwaySpeed = lookatTunable.LookAwaySpeed;
			lookat.AttenuatorPitch = lookatTunable.AttenuatorPitch;
			lookat.AttenuatorYaw = lookatTunable.AttenuatorYaw;

			lookat.TorsoThreshold = 5.0f;
			lookat.TorsoPercent = 0.3f;

			lookat.BlendInFrames = 5;

			lookat.EnableIt();

			// return it
			return lookat;
		}

		/// <summary>
		/// Raccoons share cat tuning and deer share horse tuning; any unlisted species gets the
		/// human set.
		/// </summary>
		private LookAtTunable GetLookAtTunable()
		{
			switch (mOwner.SimDescription.Species)
			{
				case CASAgeGenderFlags.Dog:
					return kDogLookAt;
				case CASAgeGenderFlags.LittleDog:
					return kLittleDogLookAt;
				case CASAgeGenderFlags.Cat:
				case CASAgeGenderFlags.Raccoon:
					return kCatLookAt;
				case CASAgeGenderFlags.Horse:
				case CASAgeGenderFlags.Deer:
					return kHorseLookAt;
				case CASAgeGenderFlags.Human:
				default:
					return kHumanLookAt;
			}
		}

		/// <summary>
		/// Alarm callback; ClearReactionData also resets the stored handle and the reaction
		/// priority.
		/// </summary>
		private void RemoveReactionLookAt()
		{
			ClearLookAt((int)Type.Reaction);
			ClearReactionData();
		}

		void ClearLookAt(int i)
		{
			ClearLookAt(i, false);
		}

		/// <summary>
		/// Soft stop unless hardStop; the slot is nulled so later checks see it as empty.
		/// </summary>
		void ClearLookAt(int i, bool hardStop)
		{
			if (mLookAt[i] != null)
			{
				mLookAt[i].StopIt(hardStop);
				mLookAt[i] = null;
			}
		}

		void ClearReactionData()
		{
			mReactionPriority = 0;

			if (mReactionHandle != AlarmHandle.kInvalidHandle)
			{
				AlarmManager.RemoveAlarm(mReactionHandle);
				mReactionHandle = AlarmHandle.kInvalidHandle;
			}
		}
		#endregion

		#region Environment
		/// <summary>
		/// Calls such as AlarmManager.AddAlarm in this class resolve to AlarmManager.Global through
		/// this property.
		/// </summary>
		AlarmManager AlarmManager
		{
			get
			{
				return AlarmManager.Global;
			}
		}

		/// <summary>
		/// Returns 0 to exclude a candidate. Otherwise the score is interestingness times the
		/// behind factor, minus the recently-seen penalty, times the distance multiplier.
		/// </summary>
		float LookAtPriority(GameObject candidate, bool canLookBehind)
		{
			// forget matches to myself
			if (candidate == mOwner)
			{
				return 0f;
			}

			Sim simToBeLookedAt = candidate as Sim;
			Relationship simToSimRelationship =
				(simToBeLookedAt != null) ? Relationship.Get(mOwner, simToBeLookedAt, false) : null;

			// Loner owners give every Sim a score of 0.
			if (mOwner.HasTrait(TraitNames.Loner))
			{
				if (simToBeLookedAt != null)
				{
					return 0;
				}
			}

			// A non-Sim candidate has a null relationship, so Shy owners also score every object 0
			// and only friends pass.
			if (mOwner.HasTrait(TraitNames.Shy))
			{
				if (simToSimRelationship == null || !simToSimRelationship.AreFriends())
				{
					return 0;
				}
			}

			// forget anything that's not in our room and level
			if (candidate.RoomId != mOwner.RoomId)
			{
				if (candidate.ObjectId == mEnvironmentLookAt)
					mCurrentObjectIsInvalid = true;
				return 0f;
			}

			if (candidate.Level != mOwner.Level)
			{
				if (candidate.ObjectId == mEnvironmentLookAt)
					mCurrentObjectIsInvalid = true;
				return 0f;
			}

			// The object the owner's posture uses as its container scores 0 unless that container
			// is a Sim.
			if(mOwner.Posture != null)
			{
				if( mOwner.Posture.Container == candidate && !( mOwner.Posture.Container is Sim ) ) 
				return 0.0f;
			}
			
			float lostScore = 1f;

			float doProduct = mOwner.GetDotProductToObject(candidate);
			float threshold = GetLookAtTunable().DotProductThresholdForBehindObjects;
			// If this is the look at that we are currently doing, and he's behind,
			// remove the look at - so we don't look at things which are behind (specifically, the TV)
			if (candidate.ObjectId == mEnvironmentLookAt)
			{
				if (doProduct < threshold)
				{
					mCurrentObjectIsInvalid = true;
				}

				// return 0f to say we're not going to consider it anymore
				return 0f;
			}
			// otherwise if it's a new look at, we want to forget it
			else
			{
				// there might still be a reason to include it, but if the stuff behind <> you tag isn't on it, and the dot
				// product is bad,
				// we'll forget it
				if (doProduct < threshold)
				{
					// A new object behind the owner keeps 1-0.7 = 0.3 of its interestingness if
					// the owner can look behind; otherwise it is excluded.
					if (canLookBehind)
						lostScore = 1f - sProportionLostForObjectsBehindYou;
					else
						return 0f;
				}
			}

			// Unseen objects return float.MinValue, so the elapsed time is clamped to the full 30
			// minutes and they take no penalty.
			float timeLastSeen = WhenLastSeen(candidate);

			float timePenaltyInMinutes =
				SimClock.ElapsedTime(TimeUnit.Minutes) - timeLastSeen;

			if (timePenaltyInMinutes > sNumMinutesBeforeLookAtCountsAsNeverSeen)
			{
				timePenaltyInMinutes = sNumMinutesBeforeLookAtCountsAsNeverSeen;
			}

			float lookAtInterestingness = candidate.GetLookAtInterestingness(mOwner);

			lookAtInterestingness *= lostScore;

			float distanceMultiplier = this.DistanceMultiplier(candidate);

			float retVal;

			// Example: interestingness 80, seen 15 minutes ago, 4 m away: proportion 0.5, penalty
			// 0.125, 10 points off, so the score is 70; at 12 m it is 35.
			float proportionTimeSinceSeenObject =
				timePenaltyInMinutes / sNumMinutesBeforeLookAtCountsAsNeverSeen;

			// If the timePenaltyInMinutes is 0, this function returns 0 - it means it's just been seen, so it takes
			// sProportionOfScoreLostIfRecentlySeen of the interestingness off
			float penalty = (1 - proportionTimeSinceSeenObject) * sProportionOfScoreLostIfRecentlySeen;
			float penaltyToApply = penalty * lookAtInterestingness;

			retVal = (lookAtInterestingness - penaltyToApply) * distanceMultiplier;

			// If we're already looking at it, and it was before the time until it can time decay,
			// don't return a value (unless, of course, the score is greater than we are already looking at it by)
			if (candidate.ObjectId == mLastEnvironmentLookAt
				&& retVal <= mEnvironmentPriority
				&& timePenaltyInMinutes > mLookAtLengthBeforeTimeDecayInMinutes)
			{
				return 0f;
			}

			return retVal;
		}

		/// <summary>
		/// Returns 1 within kAcceptableDistance, 0 at or beyond kUnacceptableDistance, and falls
		/// linearly in between.
		/// </summary>
		float DistanceMultiplier(GameObject candidate)
		{
			float distance = mOwner.GetDistanceToObject(candidate);
			if (distance <= kAcceptableDistance)
			{
				return 1f;
			}

			if (distance >= kUnacceptableDistance)
			{
				return 0f;
			}

			float proportionThroughRange = ( distance - kAcceptableDistance ) / ( kUnacceptableDistance - kAcceptableDistance );

			return (1f - proportionThroughRange );
		}

		/// <summary>
		/// Empties the environment slot and target. The first clear stamps the time; a later clear
		/// more than sNumMinutesBeforeReturningToLookAt after that stamp forgets the previous
		/// target and resets the stamp.
		/// </summary>
		void ClearEnvironmentLookAt()
		{
			ClearLookAt((int)Type.Environment);
			mEnvironmentLookAt = ObjectGuid.InvalidObjectGuid;
			mEnvironmentPriority = 0;
			mEnvironmentLookAtStarted = 0;
			if (mWhenStoppedEnvironmentLookAt == 0)
				mWhenStoppedEnvironmentLookAt = SimClock.ElapsedTime(TimeUnit.Minutes);
			else
			{
				float elapsedTimeSinceLookedAtInMinutes = SimClock.ElapsedTime(TimeUnit.Minutes) -
					mWhenStoppedEnvironmentLookAt;
				if (elapsedTimeSinceLookedAtInMinutes > sNumMinutesBeforeReturningToLookAt)
				{
					mWhenStoppedEnvironmentLookAt = 0f;
					mLastEnvironmentLookAt = ObjectGuid.InvalidObjectGuid;
				}
			}
		}

		/// <summary>
		/// Linear scan of the remembered list by ObjectId; float.MinValue means not remembered.
		/// </summary>
		float WhenLastSeen(GameObject candidate)
		{
			foreach (LookAtObjectWhen when in mRecentlyLookedAt)
			{
				if (when.GameObject == candidate.ObjectId)
					return when.WhenSeen;
			}

			return float.MinValue;
		}

		/// <summary>
		/// Updates the time of an existing entry in place; otherwise adds a new entry.
		/// </summary>
		void SetMostRecentlyLookedAt(GameObject candidate, float when)
		{
			foreach (LookAtObjectWhen when2 in mRecentlyLookedAt)
			{
				if (when2.GameObject == candidate.ObjectId)
				{
					when2.WhenSeen = when;
					return;
				}
			}

			mRecentlyLookedAt.Add(new LookAtObjectWhen(candidate, when));
		}

        #endregion

        #region Properties

        /// <summary>
        /// Read by other Sims' managers in CalculateLookAtDuration to tell whether they are being
        /// looked back at.
        /// </summary>
        public ObjectGuid EnvironmentLookAt { get { return mEnvironmentLookAt; } }

        public float LookAtLengthBeforeTimeDecayInMinutes { get { return mLookAtLengthBeforeTimeDecayInMinutes; } }
        #endregion

        #region LootAt Tunables

        /// <summary>
        /// Copied onto each task in CreateLookAt; DotProductThresholdForBehindObjects is also used
        /// in scoring, reactions and the turn-to-face check.
        /// </summary>
        public class LookAtTunable
		{
			[TunableComment("Degrees of rotation that the head can turn (in the z axis) while turning to a LookAt target")]
			public float RightTiltness;
			[TunableComment("Degrees of rotation that the head can dip while turning to a LookAt target")]
			public float LookTowardsCurveRate = 7f;
			[TunableComment("Speed of turn towards LookAt target (in degrees per second)")]
			public float LookTowardsSpeed = 150f;
			[TunableComment("Speed of turn away from LookAt target (in degrees per second)")]
			public float LookAwaySpeed = 150f;
			[TunableComment("The proportion of the joint limit max that will be used (between 0 and 1)")]
			public float AttenuatorPitch = 1.0f;
			[TunableComment("The proportion of the joint limit max that will be used (between 0 and 1)")]
			public float AttenuatorYaw = 1.0f;
			[TunableComment("If the dot product to the target is below this, it counts as behind you")]
			public float DotProductThresholdForBehindObjects = 0.3f;
		}
		#endregion
	}
	#endregion
}
