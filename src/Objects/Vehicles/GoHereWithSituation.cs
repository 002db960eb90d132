/*
 * Moves a leader and a group of followers together along one planned route, as a situation that
 * steps through child states in a fixed order. The first states sort out who carries or rides
 * whom: they pick up toddlers, then small pets, then mount horses. A move state then splits the
 * route into legs at car, boat and rabbit-hole segments and sends the followers to a meet-up point
 * for each leg. Every child state queues interactions through PushInteraction and counts them in
 * mInteractionsLeft, and completion callbacks count them back down until the state can hand over
 * through GoToNextState. A repeating alarm ends the situation when no progress resets the
 * timestamp for too long. When a fail behavior is set, sims that fail are collected and are later
 * teleported or removed after a fade-out.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Visa;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.Objects.Vehicles
{
	public class GoHereWithSituation : RootSituation
	{
		/// <summary>
		/// Signals the end of one sim's route to a meeting point.
		/// GoToPointState.RouteCompleteCallback receives it, and the success flag decides whether
		/// the sim goes on or is dropped as failed.
		/// </summary>
		public delegate void RouteCompleteDelegate(Sim sim, bool success);

		/// <summary>
		/// Read in this class only through the MintuesToStart property.
		/// </summary>
		[Tunable]
		[TunableComment("Time to wait for the situation to start, in minutes.")]
		private static float kMinutesToStart = 60f;

		/// <summary>
		/// TimeoutTimerCallback compares the minutes elapsed since the last ResetTimeoutTimer call
		/// against this value.
		/// </summary>
		[TunableComment("Time to wait for the situation to stall, in minutes.")]
		[Tunable]
		private static float kMinutesToTimeout = 60f;

		/// <summary>
		/// Also applied when a horse or a swim-here group is present. With the defaults, the stall
		/// limit becomes 60 × 3 = 180 minutes.
		/// </summary>
		[TunableComment("kMinutesToTimeout is multiplied by this amount if there is a mummy in the list of followers.  Mummies walk really slow.")]
		[Tunable]
		private static float kMinutesToTimeoutMummyMultiplier = 3f;

		/// <summary>
		/// RiderCanRideHorse compares this against the rider's current liking of the horse. A
		/// negative value also lets riders with no relationship ride.
		/// </summary>
		[TunableComment("Range:  0 - 100  Description:  Min LTR value between sim and horse to be able to be ridden")]
		[Tunable]
		private static float kLTRMinForRidingHorse = 20f;

		[Tunable]
		[TunableComment("Number of times for a following sim to try a route as part of this interaction.")]
		private static int kNumberOfTimesToRoute = 3;

		[Tunable]
		[TunableComment("Min radius to use when routing followers to meet up points.")]
		private static float kMinFollowerRadius = 1f;

		[Tunable]
		[TunableComment("Max radius to use when routing followers to meet up points.")]
		private static float kMaxFollowerRadius = 3.5f;

		[TunableComment("Defines the cone in which followers will group up in behind the leader.")]
		[Tunable]
		public static float kFollowerArcDegs = 60f;

		[Tunable]
		[TunableComment("Defines the amount [0..1] of randomness followers will use when choosing meet up points.")]
		public static float kFollowerRandomWeighting = 0.7f;

		[TunableComment("Amount of time (secs) for followers to pause before routing - this helps the leader not be blocked.")]
		[Tunable]
		public static float kSecondsToPauseBeforeRoutingMin = 20f;

		[Tunable]
		[TunableComment("Amount of time (secs) for followers to pause before routing - this helps the leader not be blocked.")]
		public static float kSecondsToPauseBeforeRoutingMax = 50f;

		[TunableComment("Amount of time (secs) for followers to pause before being released from the situation - this helps the leader not be blocked.")]
		[Tunable]
		public static float kSecondsToPauseBeforeReleasingMin = 20f;

		[TunableComment("Amount of time (secs) for followers to pause before being released from the situation - this helps the leader not be blocked.")]
		[Tunable]
		public static float kSecondsToPauseBeforeReleasingMax = 125f;

		[Tunable]
		[TunableComment("If there are more followers than this (including the leader), the randomness, the follower radius, and the number of cones increases.")]
		public static int kLargeNumberOfFollowers = 4;

		[TunableComment("The randomness increases additively this amount per follower over kLargeNumberOfFollowers (capping at 1.0f)")]
		[Tunable]
		public static float kRandomnessIncreasePerFollowerOverLarge = 0.1f;

		[Tunable]
		[TunableComment("The max follower radius increases additively this amount per follower over kLargeNumberOfFollowers.")]
		public static float kMaxFollowerRadiusIncreasePerFollowerOverLarge = 0.375f;

		/// <summary>
		/// Sim that started the situation. It may be the same sim as Leader; when it differs, it is
		/// also queued and given a role as a follower.
		/// </summary>
		public Sim Owner;

		/// <summary>
		/// Owner's own meet-up interaction, assigned outside this class. It receives meeting points
		/// the same way follower interactions do.
		/// </summary>
		public SlaveLeaderGoHereWith OwnerInteraction;

		/// <summary>
		/// Sim whose route everyone follows. AddPerson refuses it, so it never appears in
		/// Followers.
		/// </summary>
		public Sim Leader;

		/// <summary>
		/// Assigned outside this class. It supplies Priority, and it must be set before the move
		/// state starts, because GoToPointState.Init calls StartRoute on it.
		/// </summary>
		public LeaderGoHereWith LeaderInteraction;

		/// <summary>
		/// Route that is split into legs for the meet-up points. It is replanned whenever the
		/// leader's carrying or riding changes.
		/// </summary>
		public Route RouteToFollow;

		public GreyedOutTooltipCallback FollowerInteractionName;

		/// <summary>
		/// Filled only by AddPerson. It may contain Owner, but never Leader.
		/// </summary>
		public List<Sim> Followers = new List<Sim>();

		/// <summary>
		/// Filled by ReserveFollowers. A value is null when the created instance does not cast to
		/// FollowerMeetUpAtPoint, so readers check for null.
		/// </summary>
		public Dictionary<Sim, FollowerMeetUpAtPoint> FollowerInteractions = new Dictionary<Sim, FollowerMeetUpAtPoint>();

		/// <summary>
		/// These three flags describe the current leg only. GetMeetUpPointFromRoute rewrites them,
		/// and a pre-vehicle callback clears its flag when the leader turns out not to be in that
		/// vehicle.
		/// </summary>
		public bool CarWillBeUsed;

		public bool BoatWillBeUsed;

		public bool HoverTrainWillBeUsed;

		public ExitReason FollowerExitReasons = ExitReason.Default;

		/// <summary>
		/// Set the first time a rabbit-hole constraint is scanned. Followers who arrive while it is
		/// set are sent into the rabbit hole stored in mMeetUpStationId.
		/// </summary>
		public bool StandingOutsideRabbitHole;

		/// <summary>
		/// Object id taken from the sub-path two before a rabbit-hole constraint. It is read both
		/// as a hover-train station and as a rabbit hole.
		/// </summary>
		public ObjectGuid mMeetUpStationId = ObjectGuid.InvalidObjectGuid;

		/// <summary>
		/// Called at most once, with LeaderInteraction, when all followers have arrived and only
		/// one routing sim is left. It is cleared after the call and on cleanup.
		/// </summary>
		private GoHereWithSituation.AtMeetupPointCallback mMeetupPointCallback;

		/// <summary>
		/// Walk style given to horses by GetWalkStyleForActor after a vehicle leg.
		/// GoToNextMeetingPoint sets it to the slowest gait found in a pet group.
		/// </summary>
		public Sim.WalkStyle mWalkStyleOverride;

		private bool mbHasStarted;

		private bool mbRunning;

		private bool mbSuccess;

		/// <summary>
		/// Used only when mOnFailBehavior is Teleport.
		/// </summary>
		private Vector3 mTeleportDestination = Vector3.Invalid;

		private GoHereWithSituation.OnFailBehavior mOnFailBehavior;

		private AlarmHandle mTimeoutAlarm;

		/// <summary>
		/// Time of the last recorded progress. Every state transition, routing event and completion
		/// callback resets it.
		/// </summary>
		private DateAndTime mTimeoutTimestamp;

		/// <summary>
		/// Sims that already have an interaction from this situation in their queue. Their first
		/// push is a must-run Add, and every later push, from any child state, goes on as a
		/// continuation.
		/// </summary>
		private List<Sim> mSimsQueued = new List<Sim>();

		/// <summary>
		/// Keyed by ObjectId so that HandleGoHereFailure acts at most once per sim, even when both
		/// the timeout and a deletion report the same sim.
		/// </summary>
		private Dictionary<ObjectGuid, bool> mFailureHandledSims = new Dictionary<ObjectGuid, bool>();

		/// <summary>
		/// Counts followers whose meet-up interaction has started. Owner is counted as soon as
		/// ReserveFollowers runs. The vehicle waits compare this count against Followers.Count.
		/// </summary>
		private int mFollowersStarted;

		/// <summary>
		/// Sims whose later deletion should trigger failure handling. AddToFailedSimList leaves it
		/// empty when the fail behavior is None.
		/// </summary>
		private List<Sim> mFailedSims = new List<Sim>();

		private bool mMummyPresent;

		/// <summary>
		/// Bit set built by SetFlagsForSim and the horse state. Nothing in this class clears a bit.
		/// </summary>
		GoHereWithSituation.GoHereWithSituationFlags mGoHereWithFlags;

		public static int NumberOfTimesToRoute
		{
			get
			{
				return GoHereWithSituation.kNumberOfTimesToRoute;
			}
		}

		public static float MinFollowerRadius
		{
			get
			{
				return GoHereWithSituation.kMinFollowerRadius;
			}
		}

		public static float MaxFollowerRadius
		{
			get
			{
				return GoHereWithSituation.kMaxFollowerRadius;
			}
		}

		/// <summary>
		/// Exposes kMinutesToStart under the name as spelled.
		/// </summary>
		public static float MintuesToStart
		{
			get
			{
				return GoHereWithSituation.kMinutesToStart;
			}
		}

		/// <summary>
		/// Invoked with the leader's interaction once the followers have reached the current
		/// meet-up point.
		/// </summary>
		public delegate void AtMeetupPointCallback(InteractionInstance instance);

		/// <summary>
		/// Bit values that can be combined. HasFlag is true when any bit of its argument is set.
		/// </summary>
		public enum GoHereWithSituationFlags : byte
		{
			None = 0,
			HorseInGroup = 1,
			PuppyKittenInGroup = 2,
			NoneHorsePetInGroup = 4,
			PetInGroup = 8,
			HorseUseHorseLane = 16,
			SwimHereWith = 32
		}

		/// <summary>
		/// GoToNextState handles every value except None. The usual order is PickupPutDown, then
		/// PickupPutDownPuppyKitten if there is a puppy or kitten, then RideHorse if there is a
		/// horse, then MoveToPoint, then Done.
		/// </summary>
		public enum ChildStates
		{
			None,
			PickupPutDown,
			MoveToPoint,
			PickupPutDownPuppyKitten,
			RideHorse,
			Done
		}

		/// <summary>
		/// None leaves the failed list empty. Teleport fades a sim out and teleports it to
		/// mTeleportDestination. RemoveFromWorld fades a sim out and removes it.
		/// </summary>
		public enum OnFailBehavior
		{
			None,
			Teleport,
			RemoveFromWorld
		}

		/// <summary>
		/// Shared base of the child states. It records every interaction it pushed, per sim, so
		/// they can be pulled from the queues when a participant is deleted or the state is cleaned
		/// up.
		/// </summary>
		protected abstract class GoHereWithChildSituation : ChildSituation<GoHereWithSituation>
		{
			/// <summary>
			/// Number of pushed interactions that have not yet ended. Each push adds one, and the
			/// End callbacks subtract one. The push phases also bracket themselves with ++ and --
			/// so the count cannot reach zero partway through a loop.
			/// </summary>
			protected int mInteractionsLeft;

			protected Dictionary<Sim, List<InteractionInstance>> mPushedInteractions = new Dictionary<Sim, List<InteractionInstance>>();

			/// <summary>
			/// True while CleanUp runs, so callbacks fired by removing queued interactions do not
			/// start another transition.
			/// </summary>
			protected bool mbCleaningUp;

			protected GoHereWithChildSituation()
			{
			}

			public GoHereWithChildSituation(GoHereWithSituation parent)
				: base(parent)
			{
			}

			/// <summary>
			/// The entry is removed before its interactions are cancelled, so any callbacks that
			/// run during the removal no longer find it.
			/// </summary>
			protected override void OnParticipantDeleted(Sim participant)
			{
				List<InteractionInstance> list;
				if (this.mPushedInteractions.TryGetValue(participant, out list))
				{
					this.mPushedInteractions.Remove(participant);
					if (list.Count > 0 && participant.InteractionQueue != null)
					{
						foreach (InteractionInstance current in list)
						{
							participant.InteractionQueue.RemoveInteractionByRef(current);
						}
					}
				}
				base.OnParticipantDeleted(participant);
			}

			/// <summary>
			/// The entries are copied and the dictionary is cleared first, so the removals below,
			/// which may run callbacks, never happen while the dictionary is being enumerated.
			/// </summary>
			protected override void CleanUp()
			{
				try
				{
					this.mbCleaningUp = true;
					List<KeyValuePair<Sim, List<InteractionInstance>>> list = new List<KeyValuePair<Sim, List<InteractionInstance>>>();
					foreach (KeyValuePair<Sim, List<InteractionInstance>> current in this.mPushedInteractions)
					{
						if (current.Value.Count > 0 && current.Key.InteractionQueue != null)
						{
							list.Add(current);
						}
					}
					this.mPushedInteractions.Clear();
					foreach (KeyValuePair<Sim, List<InteractionInstance>> current2 in list)
					{
						foreach (InteractionInstance current3 in current2.Value)
						{
							current2.Key.InteractionQueue.RemoveInteractionByRef(current3);
						}
					}
				}
				finally
				{
					// Runs even if a removal throws, so the flag is reset and base cleanup still
					// happens.
					this.mbCleaningUp = false;
					base.CleanUp();
				}
			}

			/// <summary>
			/// Records the interaction for later removal and queues it. The first push for a sim
			/// not yet in mSimsQueued is added as must-run; non-leaders also get priority +2, so a
			/// base value of p becomes p + 2. Later pushes are continuations of what that sim
			/// already has queued.
			/// </summary>
			protected void PushInteraction(Sim sim, InteractionInstance interaction)
			{
				this.mInteractionsLeft++;
				List<InteractionInstance> list;
				if (!this.mPushedInteractions.TryGetValue(sim, out list))
				{
					list = new List<InteractionInstance>();
					this.mPushedInteractions.Add(sim, list);
				}
				list.Add(interaction);
				// Marks the interaction as belonging to this situation.
				interaction.PartOfGoHereSituation = true;
				if (this.Parent.mSimsQueued.Contains(sim))
				{
					sim.InteractionQueue.PushAsContinuation(interaction, true);
					return;
				}
				this.Parent.mSimsQueued.Add(sim);
				// Raising the priority of non-leaders lets their queued interaction take
				// precedence over whatever else is in their queue.
				if (sim != this.Parent.Leader)
				{
					InteractionPriority priority = interaction.GetPriority();
					priority.Value += 2f;
					interaction.SetPriority(priority);
				}
				interaction.MustRun = true;
				sim.InteractionQueue.Add(interaction);
			}

			public abstract void OnRouteReplan();
		}

		/// <summary>
		/// Sorts the group into carried sims and their carriers for human toddlers, and builds both
		/// putting-down and picking-up interactions. Subclasses change only the sorting rules, the
		/// commodities and the next state, so pets and horses reuse this flow.
		/// </summary>
		protected class PutDownPickUpSimsState : GoHereWithSituation.GoHereWithChildSituation
		{
			/// <summary>
			/// Snapshot taken at construction. IsValidChildAndCarrier uses it to decide who counts
			/// as a group member.
			/// </summary>
			protected List<Sim> mFollowersAndLeader;

			/// <summary>
			/// Carried sim mapped to the sim assigned to carry it. For the horse state, the horse
			/// is mapped to its rider.
			/// </summary>
			protected Dictionary<Sim, Sim> mChildrenToCarriers = new Dictionary<Sim, Sim>();

			/// <summary>
			/// Sims that must first set down what they hold, or get off what they ride.
			/// </summary>
			protected List<Sim> mSimsToPutDownKids = new List<Sim>();

			/// <summary>
			/// Free teen-or-older sims that can still be assigned as carriers. Each one is removed
			/// once it is assigned.
			/// </summary>
			protected List<Sim> mPotentialCarriers = new List<Sim>();

			/// <summary>
			/// Carried sims that have no valid carrier yet.
			/// </summary>
			protected List<Sim> mChildrenWhoNeedCarriers = new List<Sim>();

			/// <summary>
			/// Set when the leader picks something up or puts it down, so that GoToNextState
			/// replans the leader's route before moving on.
			/// </summary>
			protected bool mbReplanLeaderRoute;

			/// <summary>
			/// True once PushPhaseTwo has run, so GoToNextState does not push it a second time.
			/// </summary>
			private bool mbInitialPush;

			/// <summary>
			/// Humans already holding a household pet. They are a fallback carrier pool for
			/// toddlers and must put the pet down first.
			/// </summary>
			private List<Sim> mPetCarryingPotentialCarriers = new List<Sim>();

			private List<Sim> mFollowersToRemove = new List<Sim>();

			protected PutDownPickUpSimsState()
			{
			}

			public PutDownPickUpSimsState(GoHereWithSituation parent)
				: base(parent)
			{
				this.mFollowersAndLeader = new List<Sim>(parent.Followers);
				this.mFollowersAndLeader.Add(parent.Leader);
			}

			/// <summary>
			/// If phase one queued nothing, phase two runs at once, and if that also queued nothing
			/// the state advances immediately. Otherwise the End callbacks drain the count and
			/// GoToNextState pushes phase two later.
			/// </summary>
			public override void Init(GoHereWithSituation parent)
			{
				this.BuildLists();
				this.PushPhaseOne();
				if (this.mInteractionsLeft <= 0)
				{
					this.PushPhaseTwo();
				}
				if (this.mInteractionsLeft <= 0)
				{
					this.NextState();
				}
			}

			public override void OnRouteReplan()
			{
			}

			/// <summary>
			/// Toddlers and pets are looked at from the held side, and everyone else from the
			/// holding side, because Posture.Container points at the partner in either direction.
			/// Each toddler without a carrier then gets the nearest valid one.
			/// </summary>
			protected virtual void BuildLists()
			{
				foreach (Sim current in this.mFollowersAndLeader)
				{
					bool flag = current.IsHuman;
					// Toddlers and every non-human are treated as the carried party.
					if (current.SimDescription.ToddlerOrBelow || !flag)
					{
						Sim sim = current.Posture.Container as Sim;
						if (sim != null && sim != current)
						{
							if (flag)
							{
								if (this.IsValidChildAndCarrier(current, sim))
								{
									this.mChildrenToCarriers[current] = sim;
								}
								else
								{
									this.mSimsToPutDownKids.Add(sim);
									this.mChildrenWhoNeedCarriers.Add(current);
								}
							}
							else if (sim.IsHuman && sim.SimDescription.TeenOrAbove)
							{
								if (this.IsValidChildAndCarrier(current, sim))
								{
									if (!this.mPetCarryingPotentialCarriers.Contains(sim))
									{
										this.mPetCarryingPotentialCarriers.Add(sim);
									}
								}
								else
								{
									this.mSimsToPutDownKids.Add(sim);
								}
							}
						}
						else if (flag)
						{
							this.mChildrenWhoNeedCarriers.Add(current);
						}
					}
					else
					{
						// For an older human, the container is the sim they are holding.
						Sim sim2 = current.Posture.Container as Sim;
						if (sim2 != null && sim2 != current)
						{
							if (this.IsValidChildAndCarrier(sim2, current))
							{
								if (sim2.IsHuman)
								{
									this.mChildrenToCarriers[sim2] = current;
								}
								else if (!this.mPetCarryingPotentialCarriers.Contains(current))
								{
									this.mPetCarryingPotentialCarriers.Add(current);
								}
							}
							else
							{
								this.mSimsToPutDownKids.Add(current);
								if (current.SimDescription.TeenOrAbove)
								{
									this.mPotentialCarriers.Add(current);
								}
							}
						}
						else if (current.SimDescription.TeenOrAbove)
						{
							this.mPotentialCarriers.Add(current);
						}
					}
				}
				// Makes sure the "too many" notification is shown at most once per build.
				bool flag2 = false;
				// Chooses the valid carrier with the smallest squared distance. For example,
				// carriers at distances 2 and 3 give 4 < 9, so the nearer one wins. Squaring keeps
				// the order without a square root.
				foreach (Sim current2 in this.mChildrenWhoNeedCarriers)
				{
					float num = float.MaxValue;
					Sim sim3 = null;
					foreach (Sim current3 in this.mPotentialCarriers)
					{
						if (this.IsValidChildAndCarrier(current2, current3))
						{
							float num2 = (current3.Position - current2.Position).LengthSqr();
							if (num2 < num)
							{
								num = num2;
								sim3 = current3;
							}
						}
					}
					// With no free carrier left, the nearest human already holding a pet is used
					// instead. If that human still holds a pet, it is queued to put the pet down
					// first.
					if (sim3 == null)
					{
						foreach (Sim current4 in this.mPetCarryingPotentialCarriers)
						{
							float num3 = (current4.Position - current2.Position).LengthSqr();
							if (num3 < num)
							{
								num = num3;
								sim3 = current4;
							}
						}
						if (sim3 != null)
						{
							this.mPetCarryingPotentialCarriers.Remove(sim3);
							Sim sim4 = sim3.Posture.Container as Sim;
							if (sim4 != null && sim4.IsPet)
							{
								this.mSimsToPutDownKids.Add(sim3);
							}
						}
					}
					// Taking the carrier out of the pool means each carrier is assigned at most
					// one toddler.
					if (sim3 != null)
					{
						this.mPotentialCarriers.Remove(sim3);
						this.mChildrenToCarriers[current2] = sim3;
					}
					else
					{
						// A toddler left without a carrier is dropped from the situation. With a
						// fail behavior it is also marked as failed; otherwise the Owner, or else
						// the Leader, is notified once.
						if (this.Parent.mOnFailBehavior != GoHereWithSituation.OnFailBehavior.None)
						{
							this.Parent.AddToFailedSimList(current2);
						}
						else if (!flag2)
						{
							Sim sim5 = (this.Parent.Owner != null) ? this.Parent.Owner : this.Parent.Leader;
							sim5.ShowTNSIfSelectable(Localization.LocalizeString(sim5.IsFemale, "Gameplay/ActorSystems/Children:TooManyTns", new object[]
							{
								sim5
							}), StyledNotification.NotificationStyle.kGameMessageNegative);
							flag2 = true;
						}
						this.Parent.NotifyParticipantDeleted(current2);
					}
				}
			}

			/// <summary>
			/// The puppy-and-kitten state comes before the horse state, because that state's own
			/// NextState goes only to horses or moving.
			/// </summary>
			protected virtual void NextState()
			{
				GoHereWithSituation.ChildStates nextState = GoHereWithSituation.ChildStates.MoveToPoint;
				if (this.Parent.HasFlag(GoHereWithSituation.GoHereWithSituationFlags.PuppyKittenInGroup))
				{
					nextState = GoHereWithSituation.ChildStates.PickupPutDownPuppyKitten;
				}
				else if (this.Parent.HasFlag(GoHereWithSituation.GoHereWithSituationFlags.HorseInGroup))
				{
					nextState = GoHereWithSituation.ChildStates.RideHorse;
				}
				this.GoToNextState(nextState);
			}

			/// <summary>
			/// Resets the stall timer on every call. If phase two has not been pushed yet, it is
			/// pushed now and the method returns while interactions are pending, so the last End
			/// callback calls back in. The route replan and the reservation of followers happen
			/// only while the parent is running and no cleanup is in progress.
			/// </summary>
			protected void GoToNextState(GoHereWithSituation.ChildStates nextState)
			{
				this.Parent.ResetTimeoutTimer();
				if (!this.mbInitialPush)
				{
					this.PushPhaseTwo();
					if (this.mInteractionsLeft > 0)
					{
						return;
					}
				}
				if (this.Parent.IsRunning && !this.mbCleaningUp)
				{
					if (this.mbReplanLeaderRoute)
					{
						this.mbReplanLeaderRoute = false;
						if (this.Parent.RouteToFollow != null)
						{
							bool flag = true;
							// When the Owner leads while riding, the mount is added to the route's
							// ignore list only for the duration of this one replan.
							if (this.Parent.Owner == this.Parent.Leader && this.Parent.Leader != null && this.Parent.Leader.IsHuman)
							{
								RidingPosture ridingPosture = this.Parent.Leader.RidingPosture;
								if (ridingPosture != null)
								{
									ObjectGuid objectId = ridingPosture.Mount.ObjectId;
									this.Parent.RouteToFollow.AddObjectToIgnoreForRoute(objectId);
									this.Parent.RouteToFollow.Replan();
									this.Parent.RouteToFollow.RemoveObjectToIgnoreForRoute(objectId);
									flag = false;
								}
							}
							if (flag)
							{
								this.Parent.RouteToFollow.Replan();
							}
						}
					}
					// The follower meet-up interactions must be queued before GoToPointState
					// starts sending meeting points to them.
					if (nextState == GoHereWithSituation.ChildStates.MoveToPoint)
					{
						this.Parent.ReserveFollowers();
					}
					// Cleaning up before the parent switches removes any interactions this state
					// still has queued.
					this.CleanUp();
					this.Parent.GoToNextState(nextState);
				}
			}

			protected virtual CommodityKind CommodityForPickUp
			{
				get
				{
					return CommodityKind.CarryingChild;
				}
			}

			protected virtual CommodityKind CommodityForPostureContainer
			{
				get
				{
					return CommodityKind.BeingCarried;
				}
			}

			/// <summary>
			/// Only the carrier's group membership and the shared household are checked, not
			/// whether the child is in the group.
			/// </summary>
			protected bool IsValidChildAndCarrier(Sim child, Sim carrier)
			{
				return carrier.Household == child.Household && this.mFollowersAndLeader.Contains(carrier);
			}

			private void EndingCallbackSuccess(Sim s, float x)
			{
				this.End(s, true);
			}

			/// <summary>
			/// A failure callback for an interaction that exited with Finished is still counted as
			/// a success.
			/// </summary>
			private void EndingCallbackFailure(Sim s, float x)
			{
				if (s.HasExitReason(ExitReason.Finished))
				{
					this.End(s, true);
				}
				else
				{
					this.End(s, false);
				}
			}

			/// <summary>
			/// Ignores callbacks from a state that is no longer current. A failure drops the
			/// carrier and the first child mapped to it. A success for a non-owner follower queues
			/// a priority -1 wait interaction, which holds the new posture until the next state.
			/// The state advances when the count reaches zero.
			/// </summary>
			private void End(Sim s, bool success)
			{
				if (this.Parent.Child != this)
				{
					return;
				}
				this.Parent.ResetTimeoutTimer();
				this.mInteractionsLeft--;
				if (!success)
				{
					// The loop breaks right after removing an entry, so the enumerator is never
					// advanced over the changed dictionary.
					using (Dictionary<Sim, Sim>.Enumerator enumerator = this.mChildrenToCarriers.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							KeyValuePair<Sim, Sim> current = enumerator.Current;
							if (current.Value == s)
							{
								this.mChildrenToCarriers.Remove(current.Key);
								this.Parent.AddToFailedSimList(current.Key);
								this.Parent.NotifyParticipantDeleted(current.Key);
								break;
							}
						}
						this.Parent.AddToFailedSimList(s);
						this.Parent.NotifyParticipantDeleted(s);
					}
				}
				// Clears the exit reasons the finished interaction left behind, so they do not
				// stop the wait interaction queued next.
				s.RemoveExitReason(ExitReason.Finished | ExitReason.CanceledByScript);
				if (success && this.Parent.Owner != s && this.Parent.Followers.Contains(s))
				{
					InteractionPriority priority = this.Parent.Priority;
					priority.Value = -1f;
					InteractionInstance interactionInstance = null;
					// s is the carrier here and sim is the partner it now holds.
					Sim sim = s.Posture.Container as Sim;
					if (sim != null)
					{
						// Each of the pair gets a wait interaction targeting the other: the held
						// sim's carries the being-carried precondition, pushed onto its own queue,
						// and the carrier's carries the pick-up precondition.
						if (sim != this.Parent.Owner && sim != this.Parent.Leader)
						{
							interactionInstance = base.CreateSituationSpecificInteraction(s, sim, FollowerWaitForPickUpPutDown.Singleton, priority, null, null, null);
							ChildUtils.SetPosturePrecondition(interactionInstance, this.CommodityForPostureContainer, new CommodityKind[]
							{
								CommodityKind.IsTarget
							});
							interactionInstance.PartOfGoHereSituation = true;
							sim.InteractionQueue.PushAsContinuation(interactionInstance, false);
							interactionInstance = base.CreateSituationSpecificInteraction(sim, s, FollowerWaitForPickUpPutDown.Singleton, priority, null, null, null);
							ChildUtils.SetPosturePrecondition(interactionInstance, this.CommodityForPickUp, new CommodityKind[]
							{
								CommodityKind.IsTarget
							});
							interactionInstance.PartOfGoHereSituation = true;
						}
						else
						{
							// A follower holding the Leader or the Owner waits on itself, keeping
							// only the pick-up precondition.
							interactionInstance = base.CreateSituationSpecificInteraction(s, s, FollowerWaitForPickUpPutDown.Singleton, priority, null, null, null);
							ChildUtils.SetPosturePrecondition(interactionInstance, this.CommodityForPickUp, new CommodityKind[]
							{
								CommodityKind.IsTarget
							});
							interactionInstance.PartOfGoHereSituation = true;
						}
					}
					else
					{
						// A follower holding nobody gets a plain wait with no posture
						// precondition.
						interactionInstance = base.CreateSituationSpecificInteraction(s, s, FollowerWaitForPickUpPutDown.Singleton, priority, null, null, null);
						interactionInstance.PartOfGoHereSituation = true;
					}
					s.InteractionQueue.PushAsContinuation(interactionInstance, false);
				}
				if (this.mInteractionsLeft <= 0)
				{
					this.NextState();
				}
			}

			/// <summary>
			/// The outer ++ and -- keep mInteractionsLeft above zero while callbacks complete
			/// during the loops, so NextState cannot fire until every put-down is queued.
			/// </summary>
			private void PushPhaseOne()
			{
				this.mInteractionsLeft++;
				// Assigned carriers who still hold something else, such as a pet, put it down
				// first.
				List<Sim> list = new List<Sim>(this.mChildrenToCarriers.Values);
				foreach (Sim current in list)
				{
					if (this.mSimsToPutDownKids.Contains(current))
					{
						this.mSimsToPutDownKids.Remove(current);
						Sim sim = current.Posture.Container as Sim;
						if (sim == null || !this.CreatePutDownInteraction(current, sim))
						{
							this.Parent.AddToFailedSimList(current);
							this.Parent.NotifyParticipantDeleted(current);
						}
					}
				}
				// Put-downs are pushed now only for sims holding a toddler that has been
				// reassigned, and for the leader. The rest wait for phase two.
				foreach (Sim current2 in this.mSimsToPutDownKids)
				{
					Sim sim2 = current2.Posture.Container as Sim;
					if ((sim2 != null && this.mChildrenToCarriers.ContainsKey(sim2)) || current2 == this.Parent.Leader)
					{
						this.mFollowersToRemove.Add(current2);
						if (!this.CreatePutDownInteraction(current2, sim2))
						{
							this.Parent.AddToFailedSimList(sim2);
							this.Parent.NotifyParticipantDeleted(sim2);
						}
					}
				}
				// The sims handled here are removed so that phase two does not put them down
				// again.
				foreach (Sim current3 in this.mFollowersToRemove)
				{
					this.mSimsToPutDownKids.Remove(current3);
				}
				this.mInteractionsLeft--;
			}

			/// <summary>
			/// Pushes the pick-ups, then the remaining put-downs, using the same ++ and -- guard as
			/// phase one.
			/// </summary>
			private void PushPhaseTwo()
			{
				this.mInteractionsLeft++;
				// Loops over a copy because failures notify the parent while the loop is running.
				List<KeyValuePair<Sim, Sim>> list = new List<KeyValuePair<Sim, Sim>>(this.mChildrenToCarriers);
				foreach (KeyValuePair<Sim, Sim> current in list)
				{
					// A pick-up is skipped only when the child is already held by its assigned
					// carrier and that carrier is the Leader or the Owner.
					if (current.Key.Posture.Container != current.Value || (current.Value != this.Parent.Leader && current.Value != this.Parent.Owner))
					{
						if (!this.CreatePickUpInteraction(current.Value, current.Key))
						{
							this.Parent.AddToFailedSimList(current.Key);
							this.Parent.NotifyParticipantDeleted(current.Key);
						}
					}
				}
				foreach (Sim current2 in this.mSimsToPutDownKids)
				{
					Sim sim = current2.Posture.Container as Sim;
					if (sim == null || !this.CreatePutDownInteraction(current2, sim))
					{
						this.Parent.AddToFailedSimList(current2);
						this.Parent.NotifyParticipantDeleted(current2);
					}
				}
				this.mbInitialPush = true;
				this.mInteractionsLeft--;
			}

			/// <summary>
			/// Returns false when no interaction could be built, and callers then mark the child as
			/// failed.
			/// </summary>
			private bool CreatePickUpInteraction(Sim parentSim, Sim childSim)
			{
				InteractionPriority priority = this.Parent.Priority;
				InteractionInstance interactionInstance;
				// The Leader and the Owner get the pick-up through their own posture transition,
				// and the Leader's route is flagged for a replan.
				if (parentSim == this.Parent.Leader || parentSim == this.Parent.Owner)
				{
					if (parentSim == this.Parent.Leader)
					{
						this.mbReplanLeaderRoute = true;
					}
					interactionInstance = PostureTransitionProxyInteraction.Singleton.CreateInstance(childSim, parentSim, priority, parentSim.InteractionQueue.IsHeadInteractionAutonomous(), false);
					ChildUtils.SetPosturePrecondition(interactionInstance, this.CommodityForPickUp, new CommodityKind[]
					{
						CommodityKind.IsTarget
					});
					// GetTransition can return null, and in that case the method returns false.
					interactionInstance = parentSim.Posture.GetTransition(interactionInstance);
					if (interactionInstance != null)
					{
						interactionInstance = base.CreateSituationSpecificInteraction(interactionInstance.Target, interactionInstance.InstanceActor, interactionInstance.InteractionDefinition, priority, null, new Callback(this.EndingCallbackSuccess), new Callback(this.EndingCallbackFailure));
					}
				}
				else
				{
					// Followers use the follower pick-up proxy with the state's pick-up commodity
					// as its precondition.
					interactionInstance = base.CreateSituationSpecificInteraction(childSim, parentSim, FollowerPickUpPostureTransitionProxyInteraction.Singleton, priority, null, new Callback(this.EndingCallbackSuccess), new Callback(this.EndingCallbackFailure));
					ChildUtils.SetPosturePrecondition(interactionInstance, this.CommodityForPickUp, new CommodityKind[]
					{
						CommodityKind.IsTarget
					});
				}
				if (interactionInstance != null)
				{
					this.PushInteraction(parentSim, interactionInstance);
					return true;
				}
				return false;
			}

			/// <summary>
			/// Builds the standing transition from the sim's current posture. It returns false when
			/// the posture offers no such transition.
			/// </summary>
			private bool CreatePutDownInteraction(Sim parentSim, Sim childSim)
			{
				if (parentSim == this.Parent.Leader)
				{
					this.mbReplanLeaderRoute = true;
				}
				InteractionPriority priority = this.Parent.Priority;
				InteractionInstance interactionInstance = parentSim.Posture.GetStandingTransition();
				if (interactionInstance != null)
				{
					interactionInstance = base.CreateSituationSpecificInteraction(interactionInstance.Target, interactionInstance.InstanceActor, interactionInstance.InteractionDefinition, priority, null, new Callback(this.EndingCallbackSuccess), new Callback(this.EndingCallbackFailure));
					this.PushInteraction(parentSim, interactionInstance);
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Same flow as for toddlers, applied to small pets. Carriers may be as young as Child, and
		/// only human carriers are considered.
		/// </summary>
		protected class PutDownPickUpPetState : GoHereWithSituation.PutDownPickUpSimsState
		{
			private GoHereWithSituation.ChildStates mChildStateId;

			protected PutDownPickUpPetState()
			{
			}

			public PutDownPickUpPetState(GoHereWithSituation.ChildStates childStateId, GoHereWithSituation parent)
				: base(parent)
			{
				this.mChildStateId = childStateId;
			}

			/// <summary>
			/// Every cat and little dog qualifies, but a dog only at Child age.
			/// </summary>
			private bool CheckSimIfValidForThisState(Sim sim)
			{
				SimDescription simDescription = sim.SimDescription;
				switch (simDescription.Species)
				{
				case CASAgeGenderFlags.Dog:
					return simDescription.Child;
				case CASAgeGenderFlags.Cat:
				case CASAgeGenderFlags.LittleDog:
					return true;
				default:
					return false;
				}
			}

			/// <summary>
			/// A child-age pet already held by a household member stays with that carrier. An older
			/// pet that is held is put down, and its holder becomes a possible carrier. A pet held
			/// by someone outside the household is put down and, if it is child age, needs a new
			/// carrier.
			/// </summary>
			protected override void BuildLists()
			{
				foreach (Sim current in this.mFollowersAndLeader)
				{
					if (this.CheckSimIfValidForThisState(current))
					{
						SimDescription simDescription = current.SimDescription;
						Sim sim = current.Posture.Container as Sim;
						if (sim != null && sim != current)
						{
							if (this.IsValidChildAndCarrier(current, sim))
							{
								if (simDescription.Child)
								{
									if (!this.mChildrenToCarriers.ContainsKey(current))
									{
										this.mChildrenToCarriers.Add(current, sim);
									}
								}
								else
								{
									if (!this.mSimsToPutDownKids.Contains(sim))
									{
										this.mSimsToPutDownKids.Add(sim);
									}
									if (!this.mPotentialCarriers.Contains(sim))
									{
										this.mPotentialCarriers.Add(sim);
									}
								}
							}
							else
							{
								if (!this.mSimsToPutDownKids.Contains(sim))
								{
									this.mSimsToPutDownKids.Add(sim);
								}
								if (simDescription.Child && !this.mChildrenWhoNeedCarriers.Contains(current))
								{
									this.mChildrenWhoNeedCarriers.Add(current);
								}
							}
						}
						else if (simDescription.Child)
						{
							this.mChildrenWhoNeedCarriers.Add(current);
						}
					}
					else if (current.IsHuman)
					{
						// From the holder's side, the same rules are applied to the pet this human
						// is holding.
						Sim sim2 = current.Posture.Container as Sim;
						if (sim2 != null && sim2 != current)
						{
							if (this.CheckSimIfValidForThisState(sim2))
							{
								if (this.IsValidChildAndCarrier(current, sim2))
								{
									if (sim2.SimDescription.Child)
									{
										if (!this.mChildrenToCarriers.ContainsKey(sim2))
										{
											this.mChildrenToCarriers.Add(sim2, current);
										}
									}
									else if (!this.mSimsToPutDownKids.Contains(current))
									{
										this.mSimsToPutDownKids.Add(current);
									}
								}
								else
								{
									this.mSimsToPutDownKids.Add(current);
									this.mPotentialCarriers.Add(current);
								}
							}
						}
						else if (current.SimDescription.ChildOrAbove)
						{
							this.mPotentialCarriers.Add(current);
						}
					}
				}
				// Nearest valid carrier, as in the base class. A pet left without a carrier is
				// marked failed only when there is a fail behavior, and no notification is shown.
				using (List<Sim>.Enumerator enumerator2 = this.mChildrenWhoNeedCarriers.GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						Sim current2 = enumerator2.Current;
						float num = float.MaxValue;
						Sim sim3 = null;
						foreach (Sim current3 in this.mPotentialCarriers)
						{
							if (this.IsValidChildAndCarrier(current2, current3))
							{
								float num2 = (current3.Position - current2.Position).LengthSqr();
								if (num2 < num)
								{
									num = num2;
									sim3 = current3;
								}
							}
						}
						if (sim3 != null)
						{
							this.mPotentialCarriers.Remove(sim3);
							this.mChildrenToCarriers[current2] = sim3;
						}
						else if (this.Parent.mOnFailBehavior != GoHereWithSituation.OnFailBehavior.None)
						{
							this.Parent.AddToFailedSimList(current2);
						}
					}
				}
			}

			/// <summary>
			/// After pets, the next state is horses if any are present, otherwise moving.
			/// </summary>
			protected override void NextState()
			{
				GoHereWithSituation.ChildStates nextState = GoHereWithSituation.ChildStates.MoveToPoint;
				if (this.Parent.HasFlag(GoHereWithSituation.GoHereWithSituationFlags.HorseInGroup))
				{
					nextState = GoHereWithSituation.ChildStates.RideHorse;
				}
				this.GoToNextState(nextState);
			}

			/// <summary>
			/// Pick-ups in this state use the pet-carrying commodity.
			/// </summary>
			protected override CommodityKind CommodityForPickUp
			{
				get
				{
					return CommodityKind.CarryingPet;
				}
			}
		}

		/// <summary>
		/// Reuses the carrying flow with horses as the carried party and riders as carriers. Riders
		/// are chosen by riding skill rather than by distance.
		/// </summary>
		protected class RideHorsesState : GoHereWithSituation.PutDownPickUpSimsState
		{
			protected RideHorsesState()
			{
			}

			public RideHorsesState(GoHereWithSituation parent)
				: base(parent)
			{
			}

			/// <summary>
			/// The horse pairs are built first. The first leg of the route then decides whether
			/// riding is allowed at all.
			/// </summary>
			protected override void BuildLists()
			{
				this.BuildHorseList();
				uint lastSubPath = 0u;
				this.Parent.GetMeetUpPointFromRoute(this.Parent.RouteToFollow, out Vector3 point, out Vector3 v, out bool useCar, out bool useBoat, out bool useHoverTrain, ref lastSubPath);
				// A human leader with a non-horse pet cannot stay on a horse for a car or boat
				// leg. The leader dismounts and the horse is put back into the pool that needs a
				// rider.
				if (this.Parent.Leader != null && this.Parent.HasFlag(GoHereWithSituation.GoHereWithSituationFlags.NoneHorsePetInGroup) && this.Parent.Leader.IsHuman && (useCar || useBoat))
				{
					this.mPotentialCarriers.Remove(this.Parent.Leader);
					Sim sim = this.Parent.Leader.Posture.Container as Sim;
					if (sim != null && sim != this.Parent.Leader && sim.IsHorse && !this.mSimsToPutDownKids.Contains(this.Parent.Leader))
					{
						this.mSimsToPutDownKids.Add(this.Parent.Leader);
						this.mChildrenToCarriers.Remove(sim);
						this.mChildrenWhoNeedCarriers.Add(sim);
					}
				}
				// Riding is ruled out for a boat leg, and when the meet-up point lies on a
				// houseboat lot.
				bool flag = !useBoat;
				if (flag)
				{
					Lot lotAtPoint = LotManager.GetLotAtPoint(point);
					if (lotAtPoint != null)
					{
						flag = !lotAtPoint.IsHouseboatLot();
					}
				}
				foreach (Sim current in this.mChildrenWhoNeedCarriers)
				{
					// Starting below every possible level means any eligible rider, even one at
					// skill 0, beats having no rider.
					int num = int.MinValue;
					Sim sim2 = null;
					// Only adult-or-older horses without the untrained trait get a new rider.
					if (flag && !current.HasTrait(TraitNames.UntrainedHorse) && current.SimDescription.AdultOrAbove)
					{
						foreach (Sim current2 in this.mPotentialCarriers)
						{
							if (this.IsValidChildAndCarrier(current, current2) && GoHereWithSituation.RiderCanRideHorse(current2, current))
							{
								int skillLevel = current2.SkillManager.GetSkillLevel(SkillNames.Riding);
								if (skillLevel > num)
								{
									num = skillLevel;
									sim2 = current2;
								}
							}
						}
					}
					if (sim2 != null)
					{
						this.mPotentialCarriers.Remove(sim2);
						this.mChildrenToCarriers[current] = sim2;
					}
					else if (this.Parent.mOnFailBehavior != GoHereWithSituation.OnFailBehavior.None)
					{
						this.Parent.AddToFailedSimList(current);
					}
				}
			}

			/// <summary>
			/// If anyone ends up being ridden, the horse-lane flag is set and the route is
			/// replanned with sidewalk options for horses before moving on.
			/// </summary>
			protected override void NextState()
			{
				if (this.Parent.Leader != null && this.Parent.Leader.IsInBeingRiddenPosture)
				{
					this.Parent.SetFlag(GoHereWithSituation.GoHereWithSituationFlags.HorseUseHorseLane);
				}
				else
				{
					foreach (Sim current in this.Parent.Followers)
					{
						if (current.IsInBeingRiddenPosture)
						{
							this.Parent.SetFlag(GoHereWithSituation.GoHereWithSituationFlags.HorseUseHorseLane);
							break;
						}
					}
				}
				if (this.Parent.Leader != null && this.Parent.RouteToFollow != null && this.Parent.HasFlag(GoHereWithSituation.GoHereWithSituationFlags.HorseUseHorseLane))
				{
					this.mbReplanLeaderRoute = true;
					if (this.Parent.Leader.IsHorse)
					{
						// A horse leader may use the horse sidewalk mesh but is not forced onto
						// it.
						this.Parent.RouteToFollow.SetOption(Route.RouteOption.AllowHorseMeshHSidewalk, true);
						this.Parent.RouteToFollow.SetOption(Route.RouteOption.ForceHorseMeshHSidewalk, false);
					}
					else if (this.Parent.Leader.IsInRidingPosture)
					{
						// A riding leader is kept off the sim sidewalk mesh.
						this.Parent.RouteToFollow.SetOption(Route.RouteOption.AllowSimMeshHSidewalk, false);
					}
				}
				GoHereWithSituation.ChildStates nextState = GoHereWithSituation.ChildStates.MoveToPoint;
				this.GoToNextState(nextState);
			}

			protected override CommodityKind CommodityForPickUp
			{
				get
				{
					return CommodityKind.Riding;
				}
			}

			protected override CommodityKind CommodityForPostureContainer
			{
				get
				{
					return CommodityKind.BeingRidden;
				}
			}

			/// <summary>
			/// Pairs each horse with a rider from the group, looked at from both sides. A pair is
			/// kept only if RiderCanRideHorse passes; otherwise the rider dismounts and the horse
			/// waits for a new rider.
			/// </summary>
			protected void BuildHorseList()
			{
				foreach (Sim current in this.mFollowersAndLeader)
				{
					SimDescription simDescription = current.SimDescription;
					// Horses are the carried party here.
					if (simDescription.IsHorse)
					{
						Sim sim = current.Posture.Container as Sim;
						if (sim != null && sim != current)
						{
							if (this.IsValidChildAndCarrier(current, sim))
							{
								if (GoHereWithSituation.RiderCanRideHorse(sim, current))
								{
									if (!this.mChildrenToCarriers.ContainsKey(current))
									{
										this.mChildrenToCarriers.Add(current, sim);
									}
								}
								else
								{
									if (!this.mSimsToPutDownKids.Contains(sim))
									{
										this.mSimsToPutDownKids.Add(sim);
									}
									if (!this.mChildrenWhoNeedCarriers.Contains(current))
									{
										this.mChildrenWhoNeedCarriers.Add(current);
									}
								}
							}
							else
							{
								this.mSimsToPutDownKids.Add(sim);
								this.mChildrenWhoNeedCarriers.Add(current);
							}
						}
						else
						{
							this.mChildrenWhoNeedCarriers.Add(current);
						}
					}
					else if (simDescription.IsHuman && simDescription.TeenOrAbove)
					{
						// Teen-or-older humans are looked at from the rider's side.
						Sim sim2 = current.Posture.Container as Sim;
						if (sim2 != null && sim2 != current)
						{
							if (sim2.IsHorse)
							{
								if (this.IsValidChildAndCarrier(current, sim2))
								{
									if (GoHereWithSituation.RiderCanRideHorse(current, sim2))
									{
										if (!this.mChildrenToCarriers.ContainsKey(sim2))
										{
											this.mChildrenToCarriers.Add(sim2, current);
										}
									}
									else
									{
										if (!this.mSimsToPutDownKids.Contains(current))
										{
											this.mSimsToPutDownKids.Add(current);
										}
										if (!this.mChildrenWhoNeedCarriers.Contains(sim2))
										{
											this.mChildrenWhoNeedCarriers.Add(sim2);
										}
									}
								}
								else
								{
									this.mSimsToPutDownKids.Add(current);
									this.mPotentialCarriers.Add(current);
								}
							}
						}
						else if (current.SimDescription.TeenOrAbove)
						{
							this.mPotentialCarriers.Add(current);
						}
					}
				}
			}
		}

		/// <summary>
		/// Sends the leader along the route and the followers to one meet-up point per leg. For
		/// car, boat and hover-train legs it hooks the leader's routing events, boards the
		/// followers before departure, and then goes on to the next leg.
		/// </summary>
		protected class GoToPointState : GoHereWithSituation.GoHereWithChildSituation
		{
			private Vector3 mMeetUpPoint;

			private bool mSnapToSidewalk;

			private Vector3 mMeetUpConeDir;

			/// <summary>
			/// Index of the first sub-path to scan for the next leg. GetMeetUpPointFromRoute
			/// advances it.
			/// </summary>
			private uint mSubPathIndex;

			/// <summary>
			/// Sims still on their way, the leader included. A count of 1 therefore means every
			/// follower has arrived.
			/// </summary>
			private List<Sim> mSimsRouting = new List<Sim>();

			/// <summary>
			/// Followers who arrived before the leader's car was known. The pre-car callback boards
			/// them once the car appears. The boat and hover-train lists work the same way.
			/// </summary>
			private List<Sim> mSimsToPutInCar = new List<Sim>();

			private List<Sim> mSimsToPutInBoat = new List<Sim>();

			private List<Sim> mSimsToPutInHoverTrain = new List<Sim>();

			/// <summary>
			/// These pre and post flags record which leader event handlers are hooked, so
			/// OnRouteReplan can hook them again.
			/// </summary>
			private bool mbPreCar;

			private bool mbPostCar;

			/// <summary>
			/// Vehicle the leader is sitting in during the current leg. It is null when there is
			/// none or after the leg ends.
			/// </summary>
			private Car mCar;

			private bool mbPreBoat;

			private bool mbPostBoat;

			private Boat mBoat;

			private bool mbPreHoverTrain;

			private bool mbPostHoverTrain;

			private HoverTrain mHoverTrain;

			protected GoToPointState()
			{
			}

			public GoToPointState(GoHereWithSituation parent)
				: base(parent)
			{
			}

			/// <summary>
			/// A deleted participant still in the car is taken out of it. During cleanup, or once
			/// the parent has stopped, a get-out interaction is queued instead of calling GetOut
			/// directly.
			/// </summary>
			protected override void OnParticipantDeleted(Sim participant)
			{
				base.OnParticipantDeleted(participant);
				if (this.mCar != null && this.mCar.IsActorUsingMe(participant))
				{
					if (this.mbCleaningUp || this.Parent == null || !this.Parent.IsRunning)
					{
						InteractionInstance interaction = Vehicle.GetOutOfVehicle.Singleton.CreateInstance(this.mCar, participant, participant.InheritedPriority(), false, false);
						participant.InteractionQueue.AddNext(interaction);
					}
					else
					{
						this.mCar.GetOut(participant, !Simulator.CheckYieldingContext(false));
					}
				}
				this.mSimsRouting.Remove(participant);
				this.mSimsToPutInCar.Remove(participant);
			}

			/// <summary>
			/// Each handler is removed before it is added, so a replan leaves at most one
			/// subscription of each.
			/// </summary>
			public override void OnRouteReplan()
			{
				this.Parent.ResetTimeoutTimer();
				if (this.mbPreCar && this.Parent.Leader != null)
				{
					this.Parent.Leader.SimRoutingComponent.OnPreCarFollowRoute -= new SimRoutingComponent.CarSequenceEvent(this.PreCarRouteCallback);
					this.Parent.Leader.SimRoutingComponent.OnPreCarFollowRoute += new SimRoutingComponent.CarSequenceEvent(this.PreCarRouteCallback);
				}
				if (this.mbPostCar && this.Parent.Leader != null)
				{
					this.Parent.Leader.SimRoutingComponent.OnCarSequenceFinished -= new SimRoutingComponent.CarSequenceEvent(this.PostCarRouteCallback);
					this.Parent.Leader.SimRoutingComponent.OnCarSequenceFinished += new SimRoutingComponent.CarSequenceEvent(this.PostCarRouteCallback);
				}
				if (this.mbPreBoat && this.Parent.Leader != null)
				{
					this.Parent.Leader.SimRoutingComponent.OnPreBoatFollowRoute -= new SimRoutingComponent.BoatSequenceEvent(this.PreBoatRouteCallback);
					this.Parent.Leader.SimRoutingComponent.OnPreBoatFollowRoute += new SimRoutingComponent.BoatSequenceEvent(this.PreBoatRouteCallback);
				}
				if (this.mbPostBoat && this.Parent.Leader != null)
				{
					this.Parent.Leader.SimRoutingComponent.OnBoatSequenceFinished -= new SimRoutingComponent.BoatSequenceEvent(this.PostBoatRouteCallback);
					this.Parent.Leader.SimRoutingComponent.OnBoatSequenceFinished += new SimRoutingComponent.BoatSequenceEvent(this.PostBoatRouteCallback);
				}
				if (this.mbPreHoverTrain && this.Parent.Leader != null)
				{
					this.Parent.Leader.SimRoutingComponent.OnPreHoverTrainFollowRoute -= new SimRoutingComponent.HoverTrainSequenceEvent(this.PreHoverTrainRouteCallback);
					this.Parent.Leader.SimRoutingComponent.OnPreHoverTrainFollowRoute += new SimRoutingComponent.HoverTrainSequenceEvent(this.PreHoverTrainRouteCallback);
				}
				if (this.mbPostHoverTrain && this.Parent.Leader != null)
				{
					this.Parent.Leader.SimRoutingComponent.OnHoverTrainSequenceFinished -= new SimRoutingComponent.HoverTrainSequenceEvent(this.PostHoverTrainRouteCallback);
					this.Parent.Leader.SimRoutingComponent.OnHoverTrainSequenceFinished += new SimRoutingComponent.HoverTrainSequenceEvent(this.PostHoverTrainRouteCallback);
				}
			}

			/// <summary>
			/// A failed route with a fail behavior fails the leader, which ends the whole situation
			/// through the parent's deletion handling. If no meet-up point is found, this state
			/// exits.
			/// </summary>
			public override void Init(GoHereWithSituation parent)
			{
				if (!this.Parent.RouteToFollow.PlanResult.Succeeded() && this.Parent.mOnFailBehavior != GoHereWithSituation.OnFailBehavior.None)
				{
					this.Parent.AddToFailedSimList(this.Parent.Leader);
					this.Parent.NotifyParticipantDeleted(parent.Leader);
					return;
				}
				if (!this.GoToNextMeetingPoint())
				{
					this.Exit();
					return;
				}
				// The leader counts as routing until its own route-complete callback arrives.
				if (this.ShouldAddInteraction(this.Parent.Leader))
				{
					this.mSimsRouting.Add(this.Parent.Leader);
					this.Parent.LeaderInteraction.StartRoute(new GoHereWithSituation.RouteCompleteDelegate(this.RouteCompleteCallback));
				}
			}

			/// <summary>
			/// Sets the override only for non-unicorn horses, so the group keeps its slowest gait.
			/// PetRun always wins; PetGallopFaster replaces anything but PetRun. A horse without
			/// the racing skill counts as PetRun. Returns true when the override changed.
			/// </summary>
			private bool UpdateWalkStyleOverride(Sim s, ref Sim.WalkStyle walkStyleOverride)
			{
				if (s != null && s.IsHorse)
				{
					if (s.SimDescription.IsUnicorn)
					{
						return false;
					}
					Sim.WalkStyle walkStyle = Sim.WalkStyle.PetRun;
					Racing skill = s.SkillManager.GetSkill<Racing>(SkillNames.Racing);
					if (skill != null)
					{
						walkStyle = skill.GallopWalkStyleAvailable();
					}
					// For example: start at PetGallopFastest, a horse offering PetGallopFaster
					// lowers it to that, and a later PetRun horse lowers it to PetRun, which stops
					// the scan.
					switch (walkStyle)
					{
					case Sim.WalkStyle.PetRun:
						walkStyleOverride = walkStyle;
						return true;
					case Sim.WalkStyle.PetGallopFaster:
						if (walkStyleOverride != Sim.WalkStyle.PetRun)
						{
							walkStyleOverride = walkStyle;
							return true;
						}
						break;
					}
				}
				return false;
			}

			/// <summary>
			/// Returns false when the route has no sub-paths or the situation stopped while routing
			/// the followers. On success a pre-vehicle handler may be hooked on the leader.
			/// </summary>
			private bool GoToNextMeetingPoint()
			{
				this.Parent.ResetTimeoutTimer();
				// A child leader, unless using a hover-train station, skips vehicle legs and sends
				// everyone straight to the end of the route.
				bool flag = this.Parent.Leader != null && this.Parent.Leader.SimDescription.ChildOrBelow;
				if (flag && !(this.Parent.Leader.CurrentInteraction is IHoverTrainStationInteraction))
				{
					this.Parent.CarWillBeUsed = false;
					this.mSnapToSidewalk = false;
					this.Parent.GetRouteDestination(this.Parent.RouteToFollow, out this.mMeetUpPoint, out this.mMeetUpConeDir);
					this.RouteFollowersToMeetingPoint();
					return true;
				}
				if (!this.Parent.GetMeetUpPointFromRoute(this.Parent.RouteToFollow, out this.mMeetUpPoint, out this.mMeetUpConeDir, out this.Parent.CarWillBeUsed, out this.Parent.BoatWillBeUsed, out this.Parent.HoverTrainWillBeUsed, ref this.mSubPathIndex))
				{
					return false;
				}
				// The walk style is worked out only when the group has both a pet and a non-horse
				// pet.
				if (this.Parent.HasFlag(GoHereWithSituation.GoHereWithSituationFlags.PetInGroup) && this.Parent.HasFlag(GoHereWithSituation.GoHereWithSituationFlags.NoneHorsePetInGroup))
				{
					Sim.WalkStyle walkStyle = Sim.WalkStyle.PetGallopFastest;
					this.UpdateWalkStyleOverride(this.Parent.Leader, ref walkStyle);
					if (walkStyle != Sim.WalkStyle.PetRun)
					{
						foreach (Sim current in this.Parent.Followers)
						{
							if (this.UpdateWalkStyleOverride(current, ref walkStyle) && walkStyle == Sim.WalkStyle.PetRun)
							{
								break;
							}
						}
					}
					this.Parent.mWalkStyleOverride = walkStyle;
				}
				// Followers snap to the sidewalk only on car legs.
				this.mSnapToSidewalk = this.Parent.CarWillBeUsed;
				this.RouteFollowersToMeetingPoint();
				if (!this.Parent.IsRunning)
				{
					return false;
				}
				if (this.Parent.Leader != null)
				{
					// A car leg is hooked only if ShouldCarBeUsed agrees, and a boat leg only if
					// ShouldBoatBeUsed agrees; a hover-train leg is always hooked.
					if (this.Parent.CarWillBeUsed && this.Parent.ShouldCarBeUsed())
					{
						this.mbPreCar = true;
						this.Parent.Leader.SimRoutingComponent.OnPreCarFollowRoute += new SimRoutingComponent.CarSequenceEvent(this.PreCarRouteCallback);
					}
					else if (this.Parent.BoatWillBeUsed && this.Parent.ShouldBoatBeUsed())
					{
						this.mbPreBoat = true;
						this.Parent.Leader.SimRoutingComponent.OnPreBoatFollowRoute += new SimRoutingComponent.BoatSequenceEvent(this.PreBoatRouteCallback);
					}
					else if (this.Parent.HoverTrainWillBeUsed)
					{
						this.mbPreHoverTrain = true;
						this.Parent.Leader.SimRoutingComponent.OnPreHoverTrainFollowRoute += new SimRoutingComponent.HoverTrainSequenceEvent(this.PreHoverTrainRouteCallback);
					}
				}
				return true;
			}

			/// <summary>
			/// Sends the Owner and each eligible follower to the shared meet-up point, with a
			/// spacing value that grows per entry.
			/// </summary>
			private void RouteFollowersToMeetingPoint()
			{
				bool useHoverTrainMesh = false;
				ObjectGuid meetUpStationId = ObjectGuid.InvalidObjectGuid;
				// A zero or invalid point ends this state instead of routing anyone.
				if (this.mMeetUpPoint == Vector3.Zero || this.mMeetUpPoint == Vector3.Invalid)
				{
					this.Exit();
					return;
				}
				// The station id is passed on only when the stored object really is a hover-train
				// station.
				if (this.Parent.HoverTrainWillBeUsed)
				{
					IHoverTrainStation hoverTrainStation = GameObject.GetObject(this.Parent.mMeetUpStationId) as IHoverTrainStation;
					if (hoverTrainStation != null)
					{
						useHoverTrainMesh = true;
						meetUpStationId = hoverTrainStation.ObjectId;
					}
				}
				bool flag = true;
				float num = 1f;
				// The Owner uses spacing 1, and each follower entry adds 0.5: 1.5, 2.0, and so on.
				if (this.Parent.OwnerInteraction != null && this.ShouldAddInteraction(this.Parent.Owner))
				{
					this.mSimsRouting.Add(this.Parent.Owner);
					this.Parent.OwnerInteraction.SetMeetingPoint(this.mMeetUpPoint, this.mMeetUpConeDir, flag, this.mSnapToSidewalk, num, useHoverTrainMesh, meetUpStationId, new GoHereWithSituation.RouteCompleteDelegate(this.RouteCompleteCallback));
				}
				using (Dictionary<Sim, FollowerMeetUpAtPoint>.Enumerator enumerator = this.Parent.FollowerInteractions.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						KeyValuePair<Sim, FollowerMeetUpAtPoint> current = enumerator.Current;
						// The increment comes before the eligibility check, so skipped followers
						// still take up a spacing slot.
						num += 0.5f;
						FollowerMeetUpAtPoint value = current.Value;
						if (this.ShouldAddInteraction(current.Key) && value != null)
						{
							this.mSimsRouting.Add(current.Key);
							value.SetMeetingPoint(this.mMeetUpPoint, this.mMeetUpConeDir, flag, this.mSnapToSidewalk, num, useHoverTrainMesh, meetUpStationId, new GoHereWithSituation.RouteCompleteDelegate(this.RouteCompleteCallback));
						}
					}
				}
			}

			private void EndingCallbackSuccess(Sim s, float x)
			{
				this.End(s, true);
			}

			private void EndingCallbackFailure(Sim s, float x)
			{
				this.End(s, false);
			}

			/// <summary>
			/// Counts down boarding interactions and fails the sim on failure. It never advances
			/// the state: RouteCompleteCallback and the vehicle waits check the count.
			/// </summary>
			private void End(Sim s, bool success)
			{
				if (this.Parent.Child != this)
				{
					return;
				}
				this.Parent.ResetTimeoutTimer();
				this.mInteractionsLeft--;
				if (!success)
				{
					this.Parent.AddToFailedSimList(s);
					this.Parent.NotifyParticipantDeleted(s);
				}
				s.RemoveExitReason(ExitReason.Finished | ExitReason.CanceledByScript);
			}

			/// <summary>
			/// Runs when the leader is about to drive. The leader's container becomes the car, the
			/// callback sleeps until every follower has started and arrived, boarding each arrival
			/// as it comes, then boards the rest and waits for all of them. Finally it hooks the
			/// end-of-drive handler.
			/// </summary>
			private void PreCarRouteCallback(Sim sim)
			{
				sim.SimRoutingComponent.OnPreCarFollowRoute -= new SimRoutingComponent.CarSequenceEvent(this.PreCarRouteCallback);
				this.mbPreCar = false;
				if (!this.Parent.IsRunning || this.Parent.Child != this)
				{
					return;
				}
				// A null result means the leader is not in a car, and everyone walks to the end of
				// the route instead.
				this.mCar = (sim.Posture.Container as Car);
				// The loop keeps going while Count > 1 because the leader stays in mSimsRouting
				// until its own route completes.
				while ((this.mSimsRouting.Count > 1 || this.Parent.FollowersStarted < this.Parent.Followers.Count) && this.Parent.IsRunning)
				{
					Simulator.Sleep(0u);
					if (this.mCar != null)
					{
						// Arrived followers are taken from the end of the list.
						while (this.mSimsToPutInCar.Count > 0)
						{
							int index = this.mSimsToPutInCar.Count - 1;
							Sim sim2 = this.mSimsToPutInCar[index];
							this.mSimsToPutInCar.RemoveAt(index);
							InteractionInstance interaction = base.CreateSituationSpecificInteraction(this.mCar, sim2, GetInCarPassenger.Singleton, this.Parent.Priority, null, new Callback(this.EndingCallbackSuccess), new Callback(this.EndingCallbackFailure));
							this.PushInteraction(sim2, interaction);
						}
					}
				}
				if (this.mCar == null)
				{
					this.Parent.CarWillBeUsed = false;
					this.mSnapToSidewalk = false;
					this.Parent.GetRouteDestination(this.Parent.RouteToFollow, out this.mMeetUpPoint, out this.mMeetUpConeDir);
					this.RouteFollowersToMeetingPoint();
				}
				else
				{
					// Subscribed before the event is triggered below, so the handler runs for this
					// car.
					sim.SimRoutingComponent.OnAllSimsEnteredCar += new SimRoutingComponent.CarSequenceEvent(this.PostAllSimsEnteredCar);
					foreach (Sim current in this.Parent.Followers)
					{
						if (this.ShouldAddInteraction(current))
						{
							InteractionInstance interaction2 = base.CreateSituationSpecificInteraction(this.mCar, current, GetInCarPassenger.Singleton, this.Parent.Priority, null, new Callback(this.EndingCallbackSuccess), new Callback(this.EndingCallbackFailure));
							this.PushInteraction(current, interaction2);
						}
					}
					// Sleeps until every boarding interaction has ended or the situation stops.
					while (this.mInteractionsLeft > 0 && this.Parent.IsRunning)
					{
						Simulator.Sleep(0u);
					}
					sim.SimRoutingComponent.TriggerOnAllSimsEnteredCarEvent();
				}
				// Hooked even when no car was found, so the post-car callback runs when the
				// leader's car sequence finishes.
				this.mbPostCar = true;
				sim.SimRoutingComponent.OnCarSequenceFinished += new SimRoutingComponent.CarSequenceEvent(this.PostCarRouteCallback);
			}

			/// <summary>
			/// After everyone has boarded, a travel request from the player switches the camera and
			/// ends the sims' current travel interaction. Otherwise horses, which
			/// ShouldAddInteraction keeps out of the car, are routed on their own to the end of the
			/// route.
			/// </summary>
			private void PostAllSimsEnteredCar(Sim sim)
			{
				sim.SimRoutingComponent.OnAllSimsEnteredCar -= new SimRoutingComponent.CarSequenceEvent(this.PostAllSimsEnteredCar);
				if (TravelUtil.PlayerMadeTravelRequest)
				{
					TravelUtil.SitInCarToTriggerTravel sitInCarToTriggerTravel = sim.CurrentInteraction as TravelUtil.SitInCarToTriggerTravel;
					if (sitInCarToTriggerTravel != null)
					{
						Camera.SetView(CameraView.SimCam, false, true);
						sitInCarToTriggerTravel.AddExitReasonToAllSims();
					}
				}
				else if (this.Parent.HasFlag(GoHereWithSituation.GoHereWithSituationFlags.HorseInGroup))
				{
					// Horses are spaced from 1 upward in steps of 0.5, like the regular followers.
					this.Parent.GetRouteDestination(this.Parent.RouteToFollow, out Vector3 mMeetUpPoint, out Vector3 mMeetUpConeDir);
					if (!(mMeetUpPoint == Vector3.Zero) && !(mMeetUpConeDir == Vector3.Invalid))
					{
						bool snapToSidewalk = true;
						float num = 1f;
						if (this.Parent.OwnerInteraction != null && this.Parent.Owner.IsHorse)
						{
							this.mSimsRouting.Add(this.Parent.Owner);
							this.Parent.OwnerInteraction.SetMeetingPoint(mMeetUpPoint, mMeetUpConeDir, snapToSidewalk, false, num, false, ObjectGuid.InvalidObjectGuid, new GoHereWithSituation.RouteCompleteDelegate(this.RouteCompleteCallback));
						}
						using (Dictionary<Sim, FollowerMeetUpAtPoint>.Enumerator enumerator = this.Parent.FollowerInteractions.GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								KeyValuePair<Sim, FollowerMeetUpAtPoint> current = enumerator.Current;
								FollowerMeetUpAtPoint value = current.Value;
								if (value != null && current.Key.IsHorse)
								{
									num += 0.5f;
									this.mSimsRouting.Add(current.Key);
									value.SetMeetingPoint(mMeetUpPoint, mMeetUpConeDir, snapToSidewalk, false, num, false, ObjectGuid.InvalidObjectGuid, new GoHereWithSituation.RouteCompleteDelegate(this.RouteCompleteCallback));
								}
							}
						}
					}
				}
			}

			/// <summary>
			/// The leader has finished driving. If this state is still current and the leg used a
			/// car, the leader's walk style is restored and the next leg starts from mSubPathIndex.
			/// </summary>
			private void PostCarRouteCallback(Sim sim)
			{
				sim.SimRoutingComponent.OnCarSequenceFinished -= new SimRoutingComponent.CarSequenceEvent(this.PostCarRouteCallback);
				this.mbPostCar = false;
				this.mCar = null;
				if (!this.Parent.IsRunning || this.Parent.Child != this)
				{
					return;
				}
				// Returns without advancing if the car leg was cancelled, for example because no
				// car was found.
				if (!this.Parent.CarWillBeUsed)
				{
					return;
				}
				base.ReplaceWalkStyle(sim, this.Parent.GetWalkStyleForActor(sim));
				this.GoToNextMeetingPoint();
			}

			/// <summary>
			/// Same sequence as the car leg, for boats, without an all-boarded event.
			/// </summary>
			private void PreBoatRouteCallback(Sim sim)
			{
				sim.SimRoutingComponent.OnPreBoatFollowRoute -= new SimRoutingComponent.BoatSequenceEvent(this.PreBoatRouteCallback);
				this.mbPreBoat = false;
				if (!this.Parent.IsRunning || this.Parent.Child != this)
				{
					return;
				}
				// A null boat means everyone walks to the end of the route instead.
				this.mBoat = (sim.Posture.Container as Boat);
				while ((this.mSimsRouting.Count > 1 || this.Parent.FollowersStarted < this.Parent.Followers.Count) && this.Parent.IsRunning)
				{
					Simulator.Sleep(0u);
					if (this.mBoat != null)
					{
						while (this.mSimsToPutInBoat.Count > 0)
						{
							int index = this.mSimsToPutInBoat.Count - 1;
							Sim sim2 = this.mSimsToPutInBoat[index];
							this.mSimsToPutInBoat.RemoveAt(index);
							InteractionInstance interaction = base.CreateSituationSpecificInteraction(this.mBoat, sim2, Boat.GetInBoatPassenger.Singleton, this.Parent.Priority, null, new Callback(this.EndingCallbackSuccess), new Callback(this.EndingCallbackFailure));
							this.PushInteraction(sim2, interaction);
						}
					}
				}
				if (this.mBoat == null)
				{
					this.Parent.BoatWillBeUsed = false;
					this.mSnapToSidewalk = false;
					this.Parent.GetRouteDestination(this.Parent.RouteToFollow, out this.mMeetUpPoint, out this.mMeetUpConeDir);
					this.RouteFollowersToMeetingPoint();
				}
				else
				{
					foreach (Sim current in this.Parent.Followers)
					{
						if (this.ShouldAddInteraction(current))
						{
							InteractionInstance interaction2 = base.CreateSituationSpecificInteraction(this.mBoat, current, Boat.GetInBoatPassenger.Singleton, this.Parent.Priority, null, new Callback(this.EndingCallbackSuccess), new Callback(this.EndingCallbackFailure));
							this.PushInteraction(current, interaction2);
						}
					}
					while (this.mInteractionsLeft > 0 && this.Parent.IsRunning)
					{
						Simulator.Sleep(0u);
					}
				}
				this.mbPostBoat = true;
				sim.SimRoutingComponent.OnBoatSequenceFinished += new SimRoutingComponent.BoatSequenceEvent(this.PostBoatRouteCallback);
			}

			private void PostBoatRouteCallback(Sim sim)
			{
				sim.SimRoutingComponent.OnBoatSequenceFinished -= new SimRoutingComponent.BoatSequenceEvent(this.PostBoatRouteCallback);
				this.mbPostBoat = false;
				this.mBoat = null;
				if (!this.Parent.IsRunning || this.Parent.Child != this)
				{
					return;
				}
				if (!this.Parent.BoatWillBeUsed)
				{
					return;
				}
				// A leader still sitting in the boat does not move on to the next leg yet.
				if (sim.Posture is SittingInBoat)
				{
					return;
				}
				base.ReplaceWalkStyle(sim, this.Parent.GetWalkStyleForActor(sim));
				this.GoToNextMeetingPoint();
			}

			/// <summary>
			/// Same sequence as the car leg, for hover trains. A missing train sends everyone to
			/// the end of the route, without changing the sidewalk setting.
			/// </summary>
			private void PreHoverTrainRouteCallback(Sim sim)
			{
				sim.SimRoutingComponent.OnPreHoverTrainFollowRoute -= new SimRoutingComponent.HoverTrainSequenceEvent(this.PreHoverTrainRouteCallback);
				this.mbPreHoverTrain = false;
				if (!this.Parent.IsRunning || this.Parent.Child != this)
				{
					return;
				}
				// The hover train is taken from the posture container of the sim that raised the
				// event.
				this.mHoverTrain = (sim.Posture.Container as HoverTrain);
				while ((this.mSimsRouting.Count > 1 || this.Parent.FollowersStarted < this.Parent.Followers.Count) && this.Parent.IsRunning)
				{
					Simulator.Sleep(0u);
					if (this.mHoverTrain != null)
					{
						while (this.mSimsToPutInHoverTrain.Count > 0)
						{
							int index = this.mSimsToPutInHoverTrain.Count - 1;
							Sim sim2 = this.mSimsToPutInHoverTrain[index];
							this.mSimsToPutInHoverTrain.RemoveAt(index);
							InteractionInstance interaction = base.CreateSituationSpecificInteraction(this.mHoverTrain, sim2, GetInHoverTrainPassenger.Singleton, this.Parent.Priority, null, new Callback(this.EndingCallbackSuccess), new Callback(this.EndingCallbackFailure));
							this.PushInteraction(sim2, interaction);
						}
					}
				}
				// A null hover train clears the flag, so the later post callback returns early.
				if (this.mHoverTrain == null)
				{
					this.Parent.HoverTrainWillBeUsed = false;
					this.Parent.GetRouteDestination(this.Parent.RouteToFollow, out this.mMeetUpPoint, out this.mMeetUpConeDir);
					this.RouteFollowersToMeetingPoint();
				}
				else
				{
					foreach (Sim current in this.Parent.Followers)
					{
						if (this.ShouldAddInteraction(current))
						{
							InteractionInstance interaction2 = base.CreateSituationSpecificInteraction(this.mHoverTrain, current, GetInHoverTrainPassenger.Singleton, this.Parent.Priority, null, new Callback(this.EndingCallbackSuccess), new Callback(this.EndingCallbackFailure));
							this.PushInteraction(current, interaction2);
						}
						// Every follower is also hooked to the end of the hover-train leg, not
						// only the leader. Whichever sim finishes first advances to the next
						// meeting point, and that handler unhooks the leader and every follower.
						current.SimRoutingComponent.OnHoverTrainSequenceFinished += new SimRoutingComponent.HoverTrainSequenceEvent(this.PostHoverTrainRouteCallback);
					}
					while (this.mInteractionsLeft > 0 && this.Parent.IsRunning)
					{
						Simulator.Sleep(0u);
					}
				}
				this.mbPostHoverTrain = true;
				sim.SimRoutingComponent.OnHoverTrainSequenceFinished += new SimRoutingComponent.HoverTrainSequenceEvent(this.PostHoverTrainRouteCallback);
			}

			/// <summary>
			/// Whichever hooked sim finishes first runs this. The leader and every follower are
			/// unhooked before the flag is checked, so it runs once per leg.
			/// </summary>
			private void PostHoverTrainRouteCallback(Sim sim)
			{
				sim.SimRoutingComponent.OnHoverTrainSequenceFinished -= new SimRoutingComponent.HoverTrainSequenceEvent(this.PostHoverTrainRouteCallback);
				if (this.Parent.Leader != null)
				{
					this.Parent.Leader.SimRoutingComponent.OnHoverTrainSequenceFinished -= new SimRoutingComponent.HoverTrainSequenceEvent(this.PostHoverTrainRouteCallback);
				}
				foreach (Sim current in this.Parent.Followers)
				{
					current.SimRoutingComponent.OnHoverTrainSequenceFinished -= new SimRoutingComponent.HoverTrainSequenceEvent(this.PostHoverTrainRouteCallback);
				}
				this.mbPostHoverTrain = false;
				this.mHoverTrain = null;
				if (!this.Parent.IsRunning || this.Parent.Child != this)
				{
					return;
				}
				if (!this.Parent.HoverTrainWillBeUsed)
				{
					return;
				}
				base.ReplaceWalkStyle(sim, this.Parent.GetWalkStyleForActor(sim));
				this.GoToNextMeetingPoint();
			}

			private void RouteCompleteCallback(Sim sim, bool success)
			{
				// Ignores callbacks from a state that is no longer current.
				if (this.Parent.Child != this)
				{
					return;
				}
				this.Parent.ResetTimeoutTimer();
				bool flag = false;
				if (!success)
				{
					// A failed route drops the sim and marks it as failed.
					flag = this.mSimsRouting.Remove(sim);
					this.Parent.AddToFailedSimList(sim);
					this.Parent.NotifyParticipantDeleted(sim);
				}
				else if (sim != this.Parent.Leader)
				{
					// When the leg ends outside a rabbit hole, an arriving follower that is not
					// already inside one is sent into it.
					if (this.Parent.StandingOutsideRabbitHole && sim.RabbitHoleCurrent == null)
					{
						RabbitHole rabbitHole = GameObject.GetObject(this.Parent.mMeetUpStationId) as RabbitHole;
						if (rabbitHole != null)
						{
							rabbitHole.RouteNearEntranceAndEnterRabbitHole(sim, null, null, false, Route.RouteMetaType.GoCommunityLot, false);
						}
					}
					flag = this.mSimsRouting.Remove(sim);
					// A count of 1 means only one sim, normally the leader, is still routing, so
					// the meet-up callback fires once and is then cleared.
					if (this.mSimsRouting.Count == 1 && this.Parent.mMeetupPointCallback != null)
					{
						this.Parent.mMeetupPointCallback(this.Parent.LeaderInteraction);
						this.Parent.mMeetupPointCallback = null;
					}
					// Boarding happens only if the sim was still tracked as routing, so a repeated
					// completion does not board it twice. Without the vehicle yet, the sim is held
					// for the pre-vehicle wait.
					if (flag && this.ShouldAddInteraction(sim))
					{
						if (this.Parent.CarWillBeUsed)
						{
							if (this.mCar != null)
							{
								InteractionPriority priority = this.Parent.Priority;
								InteractionInstance interaction = base.CreateSituationSpecificInteraction(this.mCar, sim, GetInCarPassenger.Singleton, priority, null, new Callback(this.EndingCallbackSuccess), new Callback(this.EndingCallbackFailure));
								this.PushInteraction(sim, interaction);
							}
							else
							{
								this.mSimsToPutInCar.Add(sim);
							}
						}
						else if (this.Parent.BoatWillBeUsed)
						{
							if (this.mBoat != null)
							{
								InteractionPriority priority2 = this.Parent.Priority;
								InteractionInstance interaction2 = base.CreateSituationSpecificInteraction(this.mBoat, sim, Boat.GetInBoatPassenger.Singleton, priority2, null, new Callback(this.EndingCallbackSuccess), new Callback(this.EndingCallbackFailure));
								this.PushInteraction(sim, interaction2);
							}
							else
							{
								this.mSimsToPutInBoat.Add(sim);
							}
						}
						else if (this.Parent.HoverTrainWillBeUsed)
						{
							if (this.mHoverTrain != null)
							{
								InteractionPriority priority3 = this.Parent.Priority;
								InteractionInstance interaction3 = base.CreateSituationSpecificInteraction(this.mHoverTrain, sim, GetInHoverTrainPassenger.Singleton, priority3, null, new Callback(this.EndingCallbackSuccess), new Callback(this.EndingCallbackFailure));
								this.PushInteraction(sim, interaction3);
							}
							else
							{
								this.mSimsToPutInHoverTrain.Add(sim);
							}
						}
					}
				}
				else
				{
					// The leader's own arrival only removes it from the routing list.
					this.mSimsRouting.Remove(sim);
				}
				// The state is done only when no boardings are pending and nobody is still
				// routing.
				if (this.mInteractionsLeft <= 0 && this.mSimsRouting.Count == 0)
				{
					this.NextState();
				}
			}

			/// <summary>
			/// Excludes sims that move with someone else: toddlers and below, carried pets and
			/// riders. Horses are also excluded on car legs and when they are already routing.
			/// </summary>
			private bool ShouldAddInteraction(Sim sim)
			{
				if (sim == null || sim.SimDescription == null)
				{
					return false;
				}
				if (sim.SimDescription.ToddlerOrBelow)
				{
					return false;
				}
				if (sim.IsPet && sim.Posture is BeingCarriedPetPosture)
				{
					return false;
				}
				// Riders travel on their mount, so they get no routing or boarding of their own.
				if (sim.Posture is RidingPosture)
				{
					return false;
				}
				// Horses never board a car, and a horse already routing is not added a second
				// time.
				if (sim.IsHorse)
				{
					if (this.Parent.CarWillBeUsed || this.mSimsRouting.Contains(sim))
					{
						return false;
					}
				}
				return true;
			}

			/// <summary>
			/// The cleanup flag stops this from running again while CleanUp removes the queued
			/// interactions.
			/// </summary>
			private void NextState()
			{
				if (this.Parent.IsRunning && !this.mbCleaningUp)
				{
					this.CleanUp();
					this.Parent.GoToNextState(GoHereWithSituation.ChildStates.Done);
				}
			}
		}

		/// <summary>
		/// Holds what the fade-out alarm needs to finish failure handling for one sim. It either
		/// teleports the sim or removes it.
		/// </summary>
		[Persistable]
		internal class GoHereFailureHelper
		{
			private Sim mSim;

			private Vector3 mTeleportDestination;

			private InteractionPriority mPriority;

			/// <summary>
			/// Set only by the one-argument constructor, which is used for the RemoveFromWorld
			/// behavior.
			/// </summary>
			private bool mHideSim;

			private GoHereFailureHelper()
			{
			}

			public GoHereFailureHelper(Sim sim, Vector3 teleportDestination, InteractionPriority priority)
			{
				this.mSim = sim;
				this.mTeleportDestination = teleportDestination;
				this.mPriority = priority;
			}

			public GoHereFailureHelper(Sim sim)
			{
				this.mSim = sim;
				this.mHideSim = true;
			}

			/// <summary>
			/// Runs after the fade-out. It removes the sim, or queues a hidden teleport next in its
			/// queue.
			/// </summary>
			public void Callback()
			{
				if (this.mHideSim)
				{
					this.mSim.RemoveFromWorld();
					return;
				}
				InteractionInstance interaction = GoHereWithSituation.CreateTeleportInteractionInstance(this.mSim, this.mTeleportDestination, this.mPriority);
				this.mSim.InteractionQueue.AddNext(interaction);
			}
		}

		/// <summary>
		/// Holds the sim for the fade-out alarm that resets it and sends it home.
		/// </summary>
		[Persistable]
		internal class PlaceSimHelper
		{
			private Sim mSim;

			private PlaceSimHelper()
			{
			}

			public PlaceSimHelper(Sim sim)
			{
				this.mSim = sim;
			}

			public void Callback()
			{
				this.mSim.SetToResetAndSendHome();
			}
		}

		/// <summary>
		/// Sets up the group, a repeating stall check and a route-replan listener. Nothing moves
		/// until Begin is called. AddPerson skips the leader and any sim already in another
		/// situation of this type.
		/// </summary>
		public GoHereWithSituation(Sim owner, Sim leader, List<Sim> followers, Route route, GoHereWithSituation.AtMeetupPointCallback meetupCallback, GoHereWithSituation.OnFailBehavior failBehavior, Vector3 teleportDest) : base(owner.LotCurrent)
		{
			this.Owner = owner;
			this.Leader = leader;
			// The leader counts as queued from the start, so its first pushed interaction becomes
			// a continuation.
			this.mSimsQueued.Add(this.Leader);
			this.mMeetupPointCallback = meetupCallback;
			// A separate Owner becomes a follower and is queued like the leader.
			if (this.Leader != this.Owner)
			{
				this.mSimsQueued.Add(this.Owner);
				this.AddPerson(this.Owner);
			}
			this.SetFlagsForSim(this.Leader);
			this.RouteToFollow = route;
			if (followers != null)
			{
				foreach (Sim current in followers)
				{
					this.AddPerson(current);
				}
			}
			this.mOnFailBehavior = failBehavior;
			this.mTeleportDestination = teleportDest;
			this.mTimeoutTimestamp = SimClock.CurrentTime();
			// Checks every 5 game minutes, first after 5 minutes. The alarm is not persisted, so
			// PostLoad creates a new one.
			this.mTimeoutAlarm = AlarmManager.AddAlarmRepeating(5f, TimeUnit.Minutes, new AlarmTimerCallback(this.TimeoutTimerCallback), 5f, TimeUnit.Minutes, "GoHereWith_TimeoutAlarm", AlarmType.NeverPersisted, this);
			// Removing before adding keeps a single subscription on the static route event.
			Route.PostPlanCallback -= new Route.PostPlanDelegate(this.UpdateFollowersOnReplan);
			Route.PostPlanCallback += new Route.PostPlanDelegate(this.UpdateFollowersOnReplan);
		}

		protected GoHereWithSituation()
		{
		}

		public override void Initialize(Situation parent)
		{
		}

		/// <summary>
		/// Restores what is not saved: the replan listener and the alarm. The stall timer restarts
		/// from now, and a route that cannot be replanned ends the situation.
		/// </summary>
		public override void PostLoad()
		{
			base.PostLoad();
			Route.PostPlanCallback -= new Route.PostPlanDelegate(this.UpdateFollowersOnReplan);
			Route.PostPlanCallback += new Route.PostPlanDelegate(this.UpdateFollowersOnReplan);
			this.mTimeoutTimestamp = SimClock.CurrentTime();
			this.mTimeoutAlarm = AlarmManager.AddAlarmRepeating(5f, TimeUnit.Minutes, new AlarmTimerCallback(this.TimeoutTimerCallback), 5f, TimeUnit.Minutes, "GoHereWith_TimeoutAlarm", AlarmType.NeverPersisted, this);
			// A null route skips the replan and the situation keeps running.
			if (this.RouteToFollow != null && !this.RouteToFollow.Replan().Succeeded())
			{
				this.Exit();
			}
		}

		/// <summary>
		/// Deletion of the Leader or the Owner ends the whole situation; a follower is only
		/// removed. A sim on the failed list that is not dying gets failure handling first.
		/// </summary>
		protected override void OnParticipantDeleted(Sim s)
		{
			// Sims that are not part of this group are ignored.
			if (s != this.Leader && s != this.Owner && !this.Followers.Contains(s))
			{
				return;
			}
			// Removing the sim from the list means a later deletion of the same sim does not
			// handle the failure again.
			bool flag = this.mFailedSims.Contains(s);
			this.mFailedSims.Remove(s);
			if (flag && !s.IsDying())
			{
				this.HandleGoHereFailure(s);
			}
			// Every other follower is notified before the situation exits, and the route
			// interaction of the lost Leader or Owner is pulled from its queue.
			if (s == this.Leader || s == this.Owner)
			{
				List<Sim> list = new List<Sim>(this.Followers);
				foreach (Sim current in list)
				{
					if (current != s)
					{
						base.NotifyParticipantDeleted(current);
					}
				}
				if (s == this.Leader)
				{
					if (this.LeaderInteraction != null && !this.LeaderInteraction.Exiting)
					{
						this.LeaderInteraction.Exiting = true;
						s.InteractionQueue.RemoveInteractionByRef(this.LeaderInteraction);
					}
				}
				else if (this.OwnerInteraction != null && !this.OwnerInteraction.Exiting)
				{
					this.OwnerInteraction.Exiting = true;
					s.InteractionQueue.RemoveInteractionByRef(this.OwnerInteraction);
				}
				this.Exit();
				return;
			}
			// The failure flag is passed on so that a partner this follower held or rode is also
			// marked as failed.
			this.RemoveFollower(s, flag);
		}

		/// <summary>
		/// Stops the situation, removes roles, the alarm and the event subscription, and clears the
		/// group lists. The base cleanup runs even if a step throws.
		/// </summary>
		protected override void CleanUp()
		{
			try
			{
				// Cleared first, so callbacks that arrive during cleanup see IsRunning as false
				// and stop.
				this.mbRunning = false;
				if (this.Leader != null)
				{
					if (this.LeaderInteraction != null)
					{
						this.LeaderInteraction.Exiting = true;
					}
					this.Leader.RemoveRole(this);
				}
				if (this.Owner != this.Leader)
				{
					if (this.OwnerInteraction != null)
					{
						this.OwnerInteraction.Exiting = true;
					}
					this.Owner.RemoveRole(this);
				}
				// Loops over a copy because setting Exiting may change the dictionary.
				List<KeyValuePair<Sim, FollowerMeetUpAtPoint>> list = new List<KeyValuePair<Sim, FollowerMeetUpAtPoint>>(this.FollowerInteractions);
				foreach (KeyValuePair<Sim, FollowerMeetUpAtPoint> current in list)
				{
					if (current.Value != null)
					{
						current.Value.Exiting = true;
					}
				}
				foreach (Sim current2 in this.Followers)
				{
					current2.RemoveRole(this);
				}
				AlarmManager.RemoveAlarm(this.mTimeoutAlarm);
				this.Leader = (this.Owner = null);
				this.Followers.Clear();
				this.FollowerInteractions.Clear();
				this.mSimsQueued.Clear();
				// Unsubscribes the static event so a finished situation no longer receives route
				// replans.
				Route.PostPlanCallback -= new Route.PostPlanDelegate(this.UpdateFollowersOnReplan);
				this.mMeetupPointCallback = null;
			}
			finally
			{
				base.CleanUp();
			}
		}

		/// <summary>
		/// Exceptions are caught and ignored, so a failed add does not reach the caller.
		/// </summary>
		public override void AddPerson(Sim s)
		{
			try
			{
				if (s == this.Leader)
				{
					return;
				}
				SituationComponent situationComponent = s.Autonomy.SituationComponent;
				// A sim can be in only one situation of this type at a time.
				if (situationComponent.InSituationOfType(typeof(GoHereWithSituation)))
				{
					return;
				}
				situationComponent.AssignRole(this);
				this.Followers.Add(s);
				this.SetFlagsForSim(s);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Parses the sim type and sets appropriate flags.
		/// </summary>
		private void SetFlagsForSim(Sim s)
		{
			// Mummies lengthen the stall limit in TimeoutTimerCallback.
			if (s.SimDescription.IsMummy)
			{
				this.mMummyPresent = true;
			}
			// Swimming together also lengthens the stall limit.
			if (s.InteractionQueue.GetHeadInteraction() is SwimHereWith)
			{
				this.SetFlag(GoHereWithSituation.GoHereWithSituationFlags.SwimHereWith);
			}
			// For a pet, the flags come from the pet itself. For a human, they come from the
			// animal it holds or rides. A human holding nobody, or another human, adds no species
			// flags.
			Sim sim = s;
			if (s.IsPet)
			{
				this.SetFlag(GoHereWithSituation.GoHereWithSituationFlags.PetInGroup);
			}
			else
			{
				sim = (s.Posture.Container as Sim);
				if (sim == null || sim.IsHuman)
				{
					return;
				}
			}
			// A horse sets HorseInGroup. A cat, dog or little dog sets NoneHorsePetInGroup, and
			// also PuppyKittenInGroup when it is child age.
			switch (sim.SimDescription.Species)
			{
			case CASAgeGenderFlags.Horse:
				this.SetFlag(GoHereWithSituation.GoHereWithSituationFlags.HorseInGroup);
				return;
			case CASAgeGenderFlags.Cat:
			case CASAgeGenderFlags.Dog:
			case CASAgeGenderFlags.LittleDog:
				this.SetFlag(GoHereWithSituation.GoHereWithSituationFlags.NoneHorsePetInGroup);
				if (sim.SimDescription.Child)
				{
					this.SetFlag(GoHereWithSituation.GoHereWithSituationFlags.PuppyKittenInGroup);
				}
				return;
			}
		}

		/// <summary>
		/// Uses the leader's interaction priority, or user-directed when there is no leader
		/// interaction.
		/// </summary>
		public InteractionPriority Priority
		{
			get
			{
				if (this.LeaderInteraction != null)
				{
					return this.LeaderInteraction.GetPriority();
				}
				return new InteractionPriority(InteractionPriorityLevel.UserDirected);
			}
		}

		public bool IsRunning
		{
			get
			{
				return this.mbRunning;
			}
		}

		public bool HasStarted
		{
			get
			{
				return this.mbHasStarted;
			}
		}

		public int FollowersStarted
		{
			get
			{
				return this.mFollowersStarted;
			}
		}

		public bool Success
		{
			get
			{
				return this.mbSuccess;
			}
		}

		public void SetFlag(GoHereWithSituation.GoHereWithSituationFlags setFlag)
		{
			this.mGoHereWithFlags |= setFlag;
		}

		public bool HasFlag(GoHereWithSituation.GoHereWithSituationFlags flag)
		{
			return (this.mGoHereWithFlags & flag) != GoHereWithSituation.GoHereWithSituationFlags.None;
		}

		/// <summary>
		/// For example, with the defaults and no slow sims, the check passes until more than 60
		/// minutes go by without a reset. Since it runs every 5 minutes, the exit comes within 5
		/// minutes after that.
		/// </summary>
		protected void TimeoutTimerCallback()
		{
			float minutes = GoHereWithSituation.kMinutesToTimeout;
			// A mummy, a horse or a swim-here group triples the limit with the defaults.
			if (this.mMummyPresent || (this.mGoHereWithFlags & GoHereWithSituation.GoHereWithSituationFlags.HorseInGroup) != GoHereWithSituation.GoHereWithSituationFlags.None || (this.mGoHereWithFlags & GoHereWithSituation.GoHereWithSituationFlags.SwimHereWith) != GoHereWithSituation.GoHereWithSituationFlags.None)
			{
				minutes *= GoHereWithSituation.kMinutesToTimeoutMummyMultiplier;
			}
			if (SimClock.ElapsedTime(TimeUnit.Minutes, this.mTimeoutTimestamp) <= minutes)
			{
				return;
			}
			// With a fail behavior, every follower and the leader get failure handling, whether or
			// not they had failed individually.
			if (this.mOnFailBehavior != GoHereWithSituation.OnFailBehavior.None)
			{
				foreach (Sim current in this.Followers)
				{
					this.HandleGoHereFailure(current);
				}
				this.HandleGoHereFailure(this.Leader);
			}
			// Success stays false, because only the Done state sets it.
			this.Exit();
		}

		/// <summary>
		/// Counts up as each follower's meet-up interaction starts. The vehicle waits compare the
		/// count against Followers.Count.
		/// </summary>
		private void StartingCallback(Sim s, float x)
		{
			this.mFollowersStarted++;
		}

		/// <summary>
		/// A follower whose meet-up interaction completes leaves the situation.
		/// </summary>
		private void EndingCallbackSuccess(Sim s, float x)
		{
			base.NotifyParticipantDeleted(s);
		}

		/// <summary>
		/// The sim is marked as failed before the deletion, so the deletion handling applies the
		/// fail behavior to it.
		/// </summary>
		private void EndingCallbackFailure(Sim s, float x)
		{
			this.AddToFailedSimList(s);
			base.NotifyParticipantDeleted(s);
		}

		/// <summary>
		/// Called on every kind of progress, so the stall check measures only idle time.
		/// </summary>
		public void ResetTimeoutTimer()
		{
			this.mTimeoutTimestamp = SimClock.CurrentTime();
		}

		/// <summary>
		/// Queues a meet-up interaction on the terrain for each follower, except the Owner, who is
		/// counted as started at once. Priority is the leader's plus 2, and the leader's cancel
		/// setting is copied.
		/// </summary>
		public void ReserveFollowers()
		{
			// Nothing is queued when the followers and the Owner already share a boat.
			if (Boat.AreSimsUsingTheSameBoat(new List<Sim>(this.Followers)
			{
				this.Owner
			}))
			{
				return;
			}
			// Reset so that the started count only reflects this reservation.
			this.mFollowersStarted = 0;
			using (List<Sim>.Enumerator enumerator = new List<Sim>(this.Followers).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Sim current = enumerator.Current;
					if (current != this.Owner)
					{
						InteractionPriority priority = this.Priority;
						priority.Value += 2f;
						InteractionInstance interactionInstance = base.CreateSituationSpecificInteraction(Terrain.Singleton, current, new FollowerMeetUpAtPoint.Definition(this), priority, new Callback(this.StartingCallback), new Callback(this.EndingCallbackSuccess), new Callback(this.EndingCallbackFailure));
						if (this.LeaderInteraction != null)
						{
							interactionInstance.CancellableByPlayer = this.LeaderInteraction.CancellableByPlayer;
						}
						this.FollowerInteractions[current] = (interactionInstance as FollowerMeetUpAtPoint);
						if (!this.mSimsQueued.Contains(current))
						{
							this.mSimsQueued.Add(current);
						}
						// Tracks whether the mount already had HigherPriorityNext before the add.
						// If it did not, any HigherPriorityNext on the mount after the add is
						// removed.
						bool flag = true;
						RidingPosture ridingPosture = current.Posture as RidingPosture;
						if (ridingPosture != null && ridingPosture.Mount.HasExitReason(ExitReason.HigherPriorityNext))
						{
							flag = false;
						}
						current.InteractionQueue.Add(interactionInstance);
						if (flag && ridingPosture != null)
						{
							ridingPosture.Mount.RemoveExitReason(ExitReason.HigherPriorityNext);
						}
					}
					else
					{
						this.mFollowersStarted++;
					}
				}
			}
		}

		/// <summary>
		/// Replaces the current child state. Done marks success and exits, and None does nothing.
		/// </summary>
		internal void GoToNextState(GoHereWithSituation.ChildStates nextState)
		{
			GoHereWithSituation.ChildStates childStates = nextState;
			switch (childStates)
			{
			case GoHereWithSituation.ChildStates.PickupPutDown:
				if (this.RouteToFollow.PlanResult.Succeeded())
				{
					this.RouteToFollow.GetSegmentAtDistanceBeforeEnd(1f, true);
				}
				base.SetState(new GoHereWithSituation.PutDownPickUpSimsState(this));
				return;
			case GoHereWithSituation.ChildStates.PickupPutDownPuppyKitten:
				base.SetState(new GoHereWithSituation.PutDownPickUpPetState(GoHereWithSituation.ChildStates.PickupPutDownPuppyKitten, this));
				return;
			case GoHereWithSituation.ChildStates.RideHorse:
				base.SetState(new GoHereWithSituation.RideHorsesState(this));
				return;
			case GoHereWithSituation.ChildStates.MoveToPoint:
				base.SetState(new GoHereWithSituation.GoToPointState(this));
				return;
			case GoHereWithSituation.ChildStates.Done:
				this.mbSuccess = true;
				this.Exit();
				return;
			}
		}

		/// <summary>
		/// Cancels the follower's meet-up interaction and drops it from the group. A partner it
		/// held or was held by that is also in the group is removed too, and marked as failed when
		/// bShouldTeleport is set. Returns false if the sim was not a follower; its queue entries
		/// are cleared anyway.
		/// </summary>
		public bool RemoveFollower(Sim s, bool bShouldTeleport)
		{
			this.mSimsQueued.Remove(s);
			FollowerMeetUpAtPoint followerMeetUpAtPoint;
			if (this.FollowerInteractions.TryGetValue(s, out followerMeetUpAtPoint))
			{
				if (followerMeetUpAtPoint != null)
				{
					followerMeetUpAtPoint.Exiting = true;
					s.InteractionQueue.RemoveInteractionByRef(followerMeetUpAtPoint);
				}
				this.FollowerInteractions.Remove(s);
			}
			// IndexOf returns -1 when the sim is not a follower.
			int num = this.Followers.IndexOf(s);
			if (num <= -1)
			{
				return false;
			}
			this.Followers.RemoveAt(num);
			s.RemoveRole(this);
			if (s.Posture != null)
			{
				Sim sim = s.Posture.Container as Sim;
				if (sim != s && sim != null && (sim == this.Leader || sim == this.Owner || this.Followers.Contains(sim)))
				{
					if (bShouldTeleport)
					{
						this.AddToFailedSimList(sim);
					}
					base.NotifyParticipantDeleted(sim);
				}
			}
			// The mummy flag is worked out again from the followers who remain.
			if (s.SimDescription.IsMummy)
			{
				this.mMummyPresent = false;
				using (List<Sim>.Enumerator enumerator = this.Followers.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						if (enumerator.Current.SimDescription.IsMummy)
						{
							this.mMummyPresent = true;
							break;
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Starts the state sequence. Without a Leader or an Owner it leaves the situation stopped
		/// and unsuccessful.
		/// </summary>
		public void Begin()
		{
			if (this.Leader == null || this.Owner == null || this.Followers == null)
			{
				this.mbRunning = false;
				this.mbSuccess = false;
				return;
			}
			this.mbHasStarted = true;
			this.mbRunning = true;
			this.GoToNextState(GoHereWithSituation.ChildStates.PickupPutDown);
		}

		/// <summary>
		/// True when the leader's usable vehicle is a car, or when there is none and the leader can
		/// drive or call a taxi. Any other kind of vehicle gives false.
		/// </summary>
		private bool ShouldCarBeUsed()
		{
			Vehicle ownedAndUsableVehicle = this.Leader.GetOwnedAndUsableVehicle(this.Leader.LotCurrent, false, false, false, true);
			bool result = ownedAndUsableVehicle is Car || (ownedAndUsableVehicle == null && this.Leader.CanDriveOrCallTaxi());
			// A vehicle flagged to be destroyed on release is destroyed right after the check.
			if (ownedAndUsableVehicle != null && ownedAndUsableVehicle.DestroyOnRelease)
			{
				ownedAndUsableVehicle.Destroy();
			}
			return result;
		}

		/// <summary>
		/// True when the leader has a usable boat for the group, or can drive or call a boat taxi.
		/// A boat flagged to be destroyed on release is destroyed after the check.
		/// </summary>
		private bool ShouldBoatBeUsed()
		{
			bool flag = false;
			Boat ownedAndUsableBoat = this.Leader.GetOwnedAndUsableBoat(this.Leader.LotCurrent, false, this.Followers, ref flag);
			bool result = ownedAndUsableBoat != null || (ownedAndUsableBoat == null && this.Leader.CanDriveOrCallTaxiBoat());
			if (ownedAndUsableBoat != null && ownedAndUsableBoat.DestroyOnRelease)
			{
				ownedAndUsableBoat.Destroy();
			}
			return result;
		}

		/// <summary>
		/// The event is static and fires for every route, so only this situation's route is passed
		/// on to the current child state.
		/// </summary>
		private void UpdateFollowersOnReplan(Route r, string routeType, string result)
		{
			if (r == this.RouteToFollow)
			{
				GoHereWithSituation.GoHereWithChildSituation goHereWithChildSituation = this.Child as GoHereWithSituation.GoHereWithChildSituation;
				if (goHereWithChildSituation != null)
				{
					goHereWithChildSituation.OnRouteReplan();
				}
			}
		}

		/// <summary>
		/// The default is the plan's destination facing +X. With two or more sub-paths it is the
		/// end of the last sub-path, facing along the line from the previous end to it: with 3
		/// sub-paths, from the end of path 1 to the end of path 2.
		/// </summary>
		private void GetRouteDestination(Route route, out Vector3 meetUpPoint, out Vector3 meetUpConeDir)
		{
			meetUpPoint = route.PlanResult.mDestination;
			meetUpConeDir = new Vector3(1f, 0f, 0f);
			uint num = route.GetNumPaths();
			if (num > 1u)
			{
				num -= 1u;
				Vector3 point = Vector3.Empty;
				Vector3 point2 = Vector3.Empty;
				route.GetPathEndPoint(num, ref point2);
				route.GetPathEndPoint(num - 1u, ref point);
				meetUpPoint = point2;
				meetUpConeDir = point2 - point;
				meetUpConeDir.Normalize();
			}
		}

		/// <summary>
		/// Scans forward from lastSubPath for the next car, boat or rabbit-hole sub-path and
		/// returns the point where walking stops before it. For example, with paths walk, walk,
		/// drive, walk and lastSubPath 0, it meets drive at index 2, sets lastSubPath to 3, and
		/// returns the end of path 1.
		/// </summary>
		private bool GetMeetUpPointFromRoute(Route route, out Vector3 meetUpPoint, out Vector3 meetUpConeDir, out bool useCar, out bool useBoat, out bool useHoverTrain, ref uint lastSubPath)
		{
			useCar = false;
			useBoat = false;
			useHoverTrain = false;
			uint numPaths = route.GetNumPaths();
			meetUpPoint = new Vector3(0f, 0f, 0f);
			meetUpConeDir = new Vector3(0f, 0f, 0f);
			// With no sub-paths, the point is the leader's own position, the direction is
			// perpendicular to where it faces, and the method returns false.
			if (numPaths == 0u)
			{
				meetUpPoint = this.Leader.Position;
				Vector3 v = Vector3.CrossProduct(this.Leader.ForwardVector, Vector3.UnitY);
				meetUpConeDir = v.Normalize();
				return false;
			}
			bool flag = false;
			// A child leader using a hover-train station does not treat drive sub-paths as car
			// legs.
			if (this.Leader != null && this.Leader.SimDescription.ChildOrBelow && this.Leader.CurrentInteraction != null)
			{
				flag = (this.Leader.CurrentInteraction is IHoverTrainStationInteraction);
			}
			// A later call that starts at index 3 in the example above finds no vehicle, sets
			// lastSubPath to the path count, and returns the route destination.
			uint num = lastSubPath;
			while (num < numPaths)
			{
				PathData pathData = route.GetPathData(num);
				if (((PathNodeType)pathData.PathType == PathNodeType.DrivePath || (PathNodeType)pathData.PathType == PathNodeType.VehicleDrivePath) && !flag)
				{
					useCar = true;
					break;
				}
				if ((PathNodeType)pathData.PathType == PathNodeType.PondBoatPath)
				{
					useBoat = true;
					break;
				}
				// The first rabbit-hole constraint marks StandingOutsideRabbitHole and places the
				// meet-up point at the sub-path two before it. A later scan that reaches one once
				// the flag is set stops with the zero point.
				if ((PathNodeType)pathData.PathType == PathNodeType.RabbitHoleConstraint)
				{
					useHoverTrain = true;
					if (this.StandingOutsideRabbitHole)
					{
						break;
					}
					this.StandingOutsideRabbitHole = true;
					// Two preceding sub-paths are needed for the station lookup. Otherwise the
					// rabbit-hole sub-path's own start point and direction are used.
					if (num >= 2u)
					{
						lastSubPath = num + 1u;
						this.mMeetUpStationId = route.GetPathData(num - 2u).ObjectId;
						route.GetPathEndPoint(num - 2u, ref meetUpPoint);
						route.GetPathEndDirection(num - 2u, ref meetUpConeDir);
						break;
					}
					lastSubPath = num + 1u;
					route.GetPathStartPoint(num, ref meetUpPoint);
					route.GetPathStartDirection(num, ref meetUpConeDir);
					break;
				}
				else
				{
					num += 1u;
				}
			}
			// When the vehicle sub-path is the very first one, its start point is used because
			// there is no earlier sub-path to end at.
			if (useCar || useBoat)
			{
				lastSubPath = num + 1u;
				if (num > 0u)
				{
					num -= 1u;
					route.GetPathEndPoint(num, ref meetUpPoint);
					route.GetPathEndDirection(num, ref meetUpConeDir);
				}
				else
				{
					route.GetPathStartPoint(num, ref meetUpPoint);
					route.GetPathStartDirection(num, ref meetUpConeDir);
				}
			}
			else if (!useHoverTrain)
			{
				// With no vehicle leg left, the scan is marked complete and the meet-up point is
				// the route's destination.
				lastSubPath = numPaths;
				this.GetRouteDestination(route, out meetUpPoint, out meetUpConeDir);
			}
			return true;
		}

		/// <summary>
		/// Does nothing when the fail behavior is None. A sim is listed at most once.
		/// </summary>
		public void AddToFailedSimList(Sim s)
		{
			if (this.mOnFailBehavior == GoHereWithSituation.OnFailBehavior.None || this.mFailedSims.Contains(s))
			{
				return;
			}
			this.mFailedSims.Add(s);
		}

		/// <summary>
		/// Acts at most once per sim. The sim fades out and is then teleported or removed through
		/// GoHereFailureHelper.
		/// </summary>
		private void HandleGoHereFailure(Sim s)
		{
			if (this.mFailureHandledSims.ContainsKey(s.ObjectId))
			{
				return;
			}
			this.mFailureHandledSims.Add(s.ObjectId, true);
			GoHereWithSituation.GoHereFailureHelper goHereFailureHelper;
			if (this.mOnFailBehavior == GoHereWithSituation.OnFailBehavior.Teleport)
			{
				// For Teleport, a toddler that is not standing is reset and sent home instead of
				// teleported.
				if (s.SimDescription.ToddlerOrBelow && !(s.Posture is Sim.StandingPosture))
				{
					GoHereWithSituation.PlaceSimInSafeLocation(s, 0f);
					return;
				}
				goHereFailureHelper = new GoHereWithSituation.GoHereFailureHelper(s, this.mTeleportDestination, this.Priority);
			}
			else
			{
				goHereFailureHelper = new GoHereWithSituation.GoHereFailureHelper(s);
			}
			s.FadeOut(false, GameObject.kGlobalObjectFadeTime, new AlarmTimerCallback(goHereFailureHelper.Callback));
		}

		/// <summary>
		/// Builds a hidden, must-run teleport for the sim. Its destination is a reserved
		/// placeholder placed near teleportDestination, on an empty tile if possible, or exactly at
		/// the destination otherwise.
		/// </summary>
		public static InteractionInstance CreateTeleportInteractionInstance(Sim s, Vector3 teleportDestination, InteractionPriority priority)
		{
			IGameObject gameObject = GlobalFunctions.CreateObjectOutOfWorld("ReservedTile");
			World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(teleportDestination);
			fglParams.BooleanConstraints |= FindGoodLocationBooleans.PreferEmptyTiles;
			// If no good location is found, the placeholder is set exactly at the requested
			// destination.
			bool flag = GlobalFunctions.PlaceAtGoodLocation(gameObject, fglParams, false);
			if (!flag)
			{
				gameObject.SetPosition(teleportDestination);
			}
			gameObject.AddToWorld();
			GameObjectHit hit = new GameObjectHit(GameObjectHitType.FromChildSituationInteraction);
			hit.mPoint = s.Position;
			Terrain.TeleportMeHere.Definition definition = new Terrain.TeleportMeHere.Definition(false);
			// PlaceSimInSafeLocation is registered as a callback on the teleport, and the hit
			// point is the sim's current position.
			InteractionInstanceParameters parameters = new InteractionInstanceParameters(new IopWithCallbacks(definition, Terrain.Singleton, null, null, new Callback(GoHereWithSituation.PlaceSimInSafeLocation)), s, priority, false, true, hit);
			Terrain.TeleportMeHere teleportMeHere = ((InteractionDefinition)definition).CreateInstanceFromParameters(ref parameters) as Terrain.TeleportMeHere;
			// The teleport reserves the placeholder as its destination and starts its own timeout.
			teleportMeHere.SetAndReserveDestination(gameObject);
			teleportMeHere.StartTimeout();
			teleportMeHere.MustRun = true;
			teleportMeHere.Hidden = true;
			return teleportMeHere;
		}

		/// <summary>
		/// Its signature matches the interaction Callback type, so it can also be registered as the
		/// teleport's callback.
		/// </summary>
		public static void PlaceSimInSafeLocation(Sim sim, float x)
		{
			GoHereWithSituation.PlaceSimHelper placeSimHelper = new GoHereWithSituation.PlaceSimHelper(sim);
			sim.FadeOut(false, GameObject.kGlobalObjectFadeTime, new AlarmTimerCallback(placeSimHelper.Callback));
		}

		/// <summary>
		/// Returns true for every human. For a pet it returns false for a horse being dismounted or
		/// released, and for a social whose target is the leader or a follower.
		/// </summary>
		public bool ShouldNullNextInteraction(Sim actor, InteractionInstance nextInteraction)
		{
			if (actor.IsPet)
			{
				if (actor.IsHorse)
				{
					if (nextInteraction is Sim.BeingDismounted)
					{
						return false;
					}
					if (nextInteraction is Sim.ReleaseHorse)
					{
						return false;
					}
				}
				// This check applies only to pets, because humans return true before reaching it.
				SocialInteractionB socialInteractionB = nextInteraction as SocialInteractionB;
				if (socialInteractionB != null)
				{
					Sim target = socialInteractionB.Target;
					if (target != null && (this.Leader == target || (this.Followers != null && this.Followers.Contains(target))))
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// For example, with the default threshold of 20, a rider liking the horse at 25 passes
		/// unless the horse stands on a houseboat lot.
		/// </summary>
		public static bool RiderCanRideHorse(Sim rider, Sim horse)
		{
			if (!RidingSkill.CanHorseBeingRiddenGallop(rider.SimDescription))
			{
				return false;
			}
			Relationship relationship = Relationship.Get(rider, horse, false);
			if (relationship == null)
			{
				// With no relationship at all, riding is allowed only if the threshold is
				// negative.
				return GoHereWithSituation.kLTRMinForRidingHorse < 0f;
			}
			return GoHereWithSituation.kLTRMinForRidingHorse <= relationship.CurrentLTRLiking && !horse.LotCurrent.IsHouseboatLot();
		}

		/// <summary>
		/// Only horses get the group override. Everyone else auto-selects a walk style.
		/// </summary>
		public Sim.WalkStyle GetWalkStyleForActor(Sim s)
		{
			if (s.IsHorse)
			{
				return this.mWalkStyleOverride;
			}
			return Sim.WalkStyle.AutoSelect;
		}

		/// <summary>
		/// Runs an interaction inline instead of through the queue, and fires its success or
		/// failure callback. The interaction is then removed from the actor's queue.
		/// </summary>
		public static void RunInteraction(InteractionInstance interaction, Sim actor)
		{
			GreyedOutTooltipCallback callback = null;
			InteractionInstanceParameters interactionParameters = interaction.GetInteractionParameters();
			// If the target is invalid or the definition test does not pass, the interaction never
			// runs. It gets a route-failed exit reason and a failure callback.
			if (interaction.IsTargetValid() && interaction.InteractionDefinition.Test(ref interactionParameters, ref callback) == InteractionTestResult.Pass)
			{
				bool flag = false;
				try
				{
					flag = interaction.RunInteractionWithoutCleanup();
				}
				finally
				{
					if (flag)
					{
						interaction.CallCallbackOnCompletion(actor);
					}
					else
					{
						interaction.CallCallbackOnFailure(actor);
					}
					interaction.Cleanup();
				}
			}
			else
			{
				actor.AddExitReason(ExitReason.RouteFailed);
				interaction.CallCallbackOnFailure(actor);
			}
			// A pet that finished a social keeps it in its queue, and only its Finished exit
			// reason is cleared.
			if (actor.IsPet && interaction is SocialInteraction && actor.HasExitReason(ExitReason.Finished))
			{
				actor.RemoveExitReason(ExitReason.Finished);
				return;
			}
			actor.InteractionQueue.RemoveInteractionByRef(interaction);
		}
	}
}
