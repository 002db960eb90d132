/*
 * Runs the repo-man service visit: a Sim arrives at a lot and repossesses objects until the
 * household's delinquent funds are covered or nothing is left to take, then drives away.
 * RepomanSituation holds the shared state, and a chain of child situations set through SetState
 * drives it: WaitToRoute, then RouteToLot, then InitialRepomanNotifications, then a loop of
 * RepoWithRegularRouting, RepoWhileRoutingThrough and RepoTeleport, then Leave. Each repossession
 * is a forced Repossess interaction whose success and failure callbacks choose the next state.
 * Objects that could not be taken are collected in a shared failed list so later searches can
 * exclude them.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.PetSystems;

using Sims3.UI;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Services
{
	/// <summary>
	/// Parent situation for one repo-man visit; its child situations read and write its fields
	/// directly, so the gun, broadcaster, failed list and reset alarm outlive any single state.
	/// </summary>
	public class RepomanSituation : LimitedAutonomyServiceSituation
	{
		[Tunable, TunableComment("Broadcaster for repoman reactions.")]
		private static ReactionBroadcasterParams kRepomanReactionBroadcastParams = new ReactionBroadcasterParams();
		/// <summary>
		/// Length of the repossession loop after the Sim reaches the object; Repossess.Run adds it
		/// to the current sim time to get the deadline LoopDelegate checks.
		/// </summary>
		[TunableComment("Time spent animating in front of an object being repossessed. Units: Sim Minutes. Positive float. Initial GPE default: 10.0f"), Tunable]
		private static float kTimeSpentAnimatingoneRepossession = 10f;
		[TunableComment("Min distance from object before repossessing it. Positive float. Initial GPE Default: 2.0f"), Tunable]
		public static float kMinRaduisToRoute = 2f;
		[TunableComment("Max distance from object before repossessing it. Positive float. Constraints: Greater than min counterpart. Initial GPE Default: 4.0f"), Tunable]
		public static float kMaxRaduisToRoute = 4f;

		/// <summary>
		/// Reads the household captured in the constructor, not the lot's current household, and
		/// drops as each object's value is subtracted in LoopDelegate.
		/// </summary>
		public int DelinquencyValue
		{
			get
			{
				return this.mHouseholdToReproFrom.DelinquentFunds;
			}
		}

		public List<GameObject> FailedRepossessions
		{
			get
			{
				return mFailedRepossessions;
			}
		}

		/// <summary>
		/// Objects whose teleport repossession failed; every candidate search wraps this list in a
		/// GetRepoCandidatesFunctor, and RepoTeleport adds each object at most once.
		/// </summary>
		private List<GameObject> mFailedRepossessions = new List<GameObject>();

		ReactionBroadcaster mReactToRepoman;
		/// <summary>
		/// Created lazily by the first Repossess that reaches its target and destroyed at the end
		/// of that Run, so it is non-null only during one repossession animation.
		/// </summary>
		RepomanGun mRepomanGun;
		/// <summary>
		/// Set when the visit is rescheduled; RepoWithRegularRouting then stops pushing the fire
		/// reaction.
		/// </summary>
		bool mbRescheduledVisit;
		Household mHouseholdToReproFrom;

		/// <summary>
		/// Set by RepoWithRegularRouting.OnReset and cleared by its callbacks, so a reset during a
		/// repossession can restart the loop after the reload.
		/// </summary>
		Sims3.Gameplay.Utilities.AlarmHandle mResetRepomanOnLoad = Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle
;

		public RepomanSituation() { }
		/// <summary>
		/// Makes the worker a non-interacting NPC: motives are maxed and frozen and meta autonomy
		/// is disabled, then the broadcaster makes nearby Sims react and the first state waits
		/// before routing.
		/// </summary>
		public RepomanSituation(Service service, Lot lot, Sim worker, int cost)
			: base(service, lot, worker, cost)
		{
			
			worker.AssignRole(this);

			//Don't let repoman Sims do any interactions
			Worker.Autonomy.Motives.MaxEverything();
			Worker.Autonomy.Motives.FreezeDecayEverythingExcept();
			Worker.Autonomy.AllowedToRunMetaAutonomy = false;

			mHouseholdToReproFrom = lot.Household;

			mReactToRepoman = new ReactionBroadcaster(worker, kRepomanReactionBroadcastParams,
				new ReactionBroadcaster.BroadcastCallback(ReactToRepomanCallback));

			SetState(new WaitToRoute(this));
			
			ScheduleSwitchWorkerToServiceOutfit();
		}

		public override void SetToLeave()
		{
			SetState(new Leave(this));
		}

		public override void Destructor()
		{
			RemoveBroadcaster();
			base.Destructor();
		}
		public override void EndService()
		{
			RestoreMotives();
			Worker.Service = null; // So we get uniforms off when not working.
			// Keeps the worker Sim alive when Exit runs, unlike a normal service exit.
			mDestroyWorkerOnExit = false;
			Exit();
		}

		protected override void CleanUp()
		{
			RemoveBroadcaster();
			base.CleanUp();
		}

		public override void OnReset(Sim s)
		{
			if (Child != null)
			{
				Child.OnReset(s);
			}

			base.OnReset(s);
		}

		public override void PostLoad()
		{
			base.PostLoad();

			// Only rebuilt when missing and a worker exists; Leave removes the broadcaster, so a
			// load after leaving has nothing to restore.
			if ((mReactToRepoman == null) && (Worker != null))
			{
				mReactToRepoman = new ReactionBroadcaster(Worker, kRepomanReactionBroadcastParams,
					new ReactionBroadcaster.BroadcastCallback(ReactToRepomanCallback));
			}
		}

		/// <summary>
		/// Called for each Sim the broadcaster reaches. Humans either flee (cowards, by chance) or
		/// freak out; pets get a high-priority negative reaction queued next.
		/// </summary>
		private void ReactToRepomanCallback(Sim s, ReactionBroadcaster rb)
		{
			if (!s.IsPet)
			{
				// Handle coward traits...
				if (s.HasTrait(TraitNames.Coward) && RandomUtil.RandomChance01(TraitTuning.CowardTraitRunAwayFromRepomanChance))
				{
					TraitFunctions.CowardTraitPushRunAwayInteraction(s, rb.BroadcastingObject as GameObject);
					return;
				}
				
				// Cancels the sleep so the reaction below can run.
				if (s.IsSleeping)
				{
					s.AddExitReason(ExitReason.CanceledByScript);
				}

				// React to repoman
				GameObject go = rb.BroadcastingObject as GameObject;

				// Skips the freak-out if a reaction to this same repo man is already queued, so
				// repeated broadcasts don't stack reactions.
				if (!s.InteractionQueue.HasInteractionOfTypeAndTarget(ReactionInteraction.Singleton, go))
				{
					s.PlayReaction(ReactionTypes.FreakOut, new InteractionPriority(InteractionPriorityLevel.High), go, ReactionSpeed.AfterInteraction);
				}
			}
			// This is for pets
			else
			{
				s.InteractionQueue.AddNext(PetReactions.ReactNegativePet.Singleton.CreateInstance(rb.BroadcastingObject as GameObject,
							s, new InteractionPriority(InteractionPriorityLevel.High), true, false));
			}
		}

		private void RemoveBroadcaster()
		{
			if (mReactToRepoman != null)
			{
				mReactToRepoman.Dispose();
				mReactToRepoman = null;
			}
		}

		/// <summary>
		/// True when a search that excludes the failed list still finds a candidate for the current
		/// delinquency.
		/// </summary>
		private bool CanRepossessMore()
		{
			GetRepoCandidatesFunctor repoCandidates = new GetRepoCandidatesFunctor(mFailedRepossessions);
			return FindObjectToRepossess(Lot, DelinquencyValue, repoCandidates) == null ? false : true;
		}

		/// <summary>
		/// Picks the positive-value candidate whose value is closest to the desired amount.
		/// Example: desired 300, values 500, 350, 200, 0 checks 500 (off 200), then 350 (off 50,
		/// kept), then 200 (off 100, rejected), and 0 is skipped, so 350 is returned. Returns null
		/// when the amount is zero or negative or no candidate has a positive value.
		/// </summary>
		public static GameObject FindObjectToRepossess(Lot lot, int desiredPriceOfObj, GetRepoCandidatesFunctor repoFunctor)
		{
			if (desiredPriceOfObj <= 0)
				return null;

			List<GameObject> candidates = repoFunctor.GetRepoCandidates(lot);
			// Sorts highest value first; because the comparison below is strict, a tie keeps the
			// pricier object, e.g. desired 300 with 400 and 200 returns 400.
			candidates.Sort(delegate(GameObject x, GameObject y)
		    {
				return y.Value.CompareTo(x.Value);
		    });

			GameObject gameobject = null;

			int difference = int.MaxValue;
			foreach (GameObject go in candidates)
			{
				// Zero- or negative-value objects would never reduce the debt, so they are never
				// chosen.
				if (go.Value <= 0)
					continue;

				int candidateDiff = go.Value - desiredPriceOfObj;

				// compare math: abs(x) < abs(y)
				if (Math.Abs(candidateDiff) < Math.Abs(difference))
				{
					// Stores the absolute gap, so later candidates are compared by distance alone.
					difference = Math.Abs(candidateDiff);
					gameobject = go;

					// An exact match cannot be beaten, so the search stops early.
					if (difference == 0)
						break;
				}
			}

			return gameobject;
		}

		public bool RouteRepomanToObject(GameObject gameobject)
		{
			if (gameobject != null)
			{
				bool obsProclaimedInPool = false;

				// For a pool lounger, the flag is true when it sits outside the water, so it is
				// routed to normally even in a pool room.
				if (gameobject is PoolLounger)
				{
					obsProclaimedInPool = !World.IsInPool(gameobject.Position);
				}

				// 2048 is the pool room flag
				if (obsProclaimedInPool || (gameobject.RoomTypeFlags & 2048u) == 0)
				{
					// Plans a ring route around the object inside its own room and lot, ending
					// facing the object.
					Route route = Worker.CreateRoute();
					route.PlanToPointRadialRange(gameobject, gameobject.Position, kMinRaduisToRoute, kMaxRaduisToRoute,
						RouteDistancePreference.PreferNearestToRouteDestination, RouteOrientationPreference.TowardsObject, gameobject.LotCurrent.LotId,
						new int[] { gameobject.RoomId });

					// Failure is reported through the return value instead of the default
					// route-fail behaviour, so callers can fall back.
					route.DoRouteFail = false;
					return Worker.DoRoute(route);
				}
				// Try to route to the edge of a pool or hot tub.
				List<Pool> listOfPools = gameobject.LotCurrent.GetObjectsInRoom<Pool>(gameobject.RoomId);
				// Objects inside a pool room are reached from the edge of the first pool found in
				// that room; with no pool there, the method returns false.
				if (listOfPools.Count > 0)
				{
					//never look in a pool
					return listOfPools[0].RouteToEdge(Worker);
				}
			}

			return false;
		}

		/// <summary>
		/// Moves the Sim instantly to a good spot near the object, hidden by effects and a fade,
		/// then tries the normal route and only turns to face the object if that fails. Returns
		/// true whenever a spot was found, even if the route failed; false only when
		/// FindGoodLocation finds none.
		/// </summary>
		public bool TeleportRepomanToObject(GameObject gameobject)
		{
			Vector3 goodLocation, goodForward;

			World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(gameobject.Position);
			fglParams.BooleanConstraints |= FindGoodLocationBooleans.PreferEmptyTiles;
			if (GlobalFunctions.FindGoodLocation(Worker, fglParams, out goodLocation, out goodForward ))
			{
				// Sim is way too slow, so teleport him.
				Repoman.FireTeleportEffect(Worker);
				Worker.FadeOut(true);
				Worker.SetPosition(goodLocation);
				if (!RouteRepomanToObject(gameobject))
				{
					Worker.RouteTurnToFace(gameobject.Position);
				}
				Repoman.FireTeleportEffect(Worker);
				Worker.FadeIn();

				return true;
			}

			return false;
		}

		public void RescheduleRepossessionThenLeave()
		{
			SetState(new RescheduleRepossession(this));
		}

		/// <summary>
		/// Base repossession interaction; subclasses supply only how the Sim reaches the target and
		/// which exit reasons end the loop.
		/// </summary>
		public abstract class Repossess : Interaction<Sim, GameObject>
		{
			VisualEffect mGhostbusterEffect = null;
			float mTimeToDestroyObject;
			public RepomanSituation RepomanSituation = null;
			/// <summary>
			/// Records that this instance disabled the target, so Cleanup re-enables only what it
			/// turned off.
			/// </summary>
			bool mTargetDisabled = false;

			protected abstract bool RouteToRepossess();
			protected virtual ExitReason GetValidExitReasons()
			{
				return Sims3.Gameplay.Actors.ExitReason.Default;
			}

			public override void Cleanup()
			{
				if (mGhostbusterEffect != null)
				{
					mGhostbusterEffect.Stop(VisualEffect.TransitionType.HardTransition);
					mGhostbusterEffect.Dispose();
					mGhostbusterEffect = null;
				}

				// Cleanup also runs when Run returns early, e.g. after a failed route, so the
				// effect and the disabled target must be undone here as well.
				if (mTargetDisabled && Target.InteractionsDisabled)
				{
					Target.EnableInteractions();
					mTargetDisabled = false;
				}

				base.Cleanup();
			}

			protected override bool Run()
			{

				// Sims using the target, or anything held in its containment slots, are cancelled
				// first so nothing is mid-use when the object is removed.
				foreach (Sim sim in Target.ActorsUsingMe)
				{
					sim.AddExitReason(ExitReason.CanceledByScript);
				}

				Slot[] slots = Target.GetContainmentSlots();
				if (slots != null)
				{
					List<GameObject> containedObs = Target.GetContainedObjectList<GameObject>(slots);
					if (containedObs != null)
					{
						foreach (GameObject ob in containedObs)
						{
							foreach (Sim sim in ob.ActorsUsingMe)
							{
								sim.AddExitReason(ExitReason.CanceledByScript);
							}
						}
					}
				}

				// Closes the user's tool and any open secondary inventory, so the player cannot
				// act on the object while it is being taken.
				Target.DisableInteractions();
				mTargetDisabled = true;

				UserToolUtils.OnClose();
				Responder.Instance.HudModel.CloseSecondaryInventory();


				if (!RouteToRepossess())
				{
					return false;
				}

				// The gun lives on the parent situation and is parented to the worker's right
				// hand; the VFX attractor below reads its slot position, so it must exist before
				// that.
				if (RepomanSituation.mRepomanGun == null)
				{
					RepomanSituation.mRepomanGun = GlobalFunctions.CreateObjectOutOfWorld("RepomanGun") as RepomanGun;
					Actor.ParentToRightHand(RepomanSituation.mRepomanGun);
				}

				// The effect sits at the target and is drawn toward the gun's VFX slot; it only
				// plays when event 100 arrives and stops on 101.
				mGhostbusterEffect = VisualEffect.Create("repoGunWorld");
				mGhostbusterEffect.SetPosAndOrient(Target.Position, Target.ForwardVector, Target.UpVector);

				Vector3 attractorPosition = RepomanSituation.mRepomanGun.GetSlotPosition(Slot.VFXAttatcher);

				mGhostbusterEffect.SetAttractorLocation(attractorPosition, 1.0f);

				StandardEntry();
				EnterStateMachine("repoman", "Enter", "x");

				SetActor("repomangun", RepomanSituation.mRepomanGun);

				AddPersistentScriptEventHandler(100, StartStopVFX);
				AddPersistentScriptEventHandler(101, StartStopVFX);


				BeginCommodityUpdates();


				AnimateSim("idle");

				// In this animation, repoman makes the animation with his gun
				// we handle the event that triggers the vfx
				AnimateSim("Repo Loop");

				// Deadline in sim minutes; with the default of 10, a loop entered at minute 600
				// removes the object on the first tick after minute 610.
				mTimeToDestroyObject = SimClock.ElapsedTime(TimeUnit.Minutes) + kTimeSpentAnimatingoneRepossession;

				ExitReason validExitReasons = GetValidExitReasons();
				// Blocks here while LoopDelegate runs each tick; for teleport repossessions a
				// route failure also ends the loop.
				DoLoop(validExitReasons, LoopDelegate, mCurrentStateMachine);

				AnimateSim("Exit");

				EndCommodityUpdates(true);

				if (mGhostbusterEffect != null)
				{
					mGhostbusterEffect.Stop();
					mGhostbusterEffect.Dispose();
					mGhostbusterEffect = null;
				}
				// The gun is destroyed after every repossession and recreated by the next Run.
				RepomanSituation.mRepomanGun.UnParent();
				RepomanSituation.mRepomanGun.Destroy();
				RepomanSituation.mRepomanGun = null;

				StandardExit();

				return true;
			}

			/// <summary>
			/// This handles the repossesion and animation timing.
			/// </summary>
			private void LoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				// Nothing happens until the deadline passes; then the object is taken in one tick.
				float currentTime = SimClock.ElapsedTime(TimeUnit.Minutes);
				if (currentTime > mTimeToDestroyObject)
				{
					// Lowers the debt by the object's value. Example: delinquency 500 and a 350
					// object leave 150, which the next FindObjectToRepossess call uses as its
					// target.
					Target.LotCurrent.Household.DelinquentFunds -= Target.Value;
					TraitFunctions.ItemStolenCallback(Target.LotCurrent.Household, Origin.FromRepossession);

					Target.UnParent(); //remove from family functions sidebar
					Target.OnHandToolMovement();
					Target.RemoveFromWorld();

					// Create a ComeAndSeeObject for OutOfWorld Items
					ComeAndSeeObject.CreateComeAndSeeObject(Target, ComeAndSeeType.RepoMan);

					// add the target to the household's list of out-of-world objects
					RepomanSituation.Lot.Household.ComeAndSeeOutOfWorldObjects.Add(Target);

					// Marks the interaction finished so the loop started in Run ends and the
					// success callback runs.
					Actor.AddExitReason(ExitReason.Finished);
				}
			}

			/// <summary>
			/// Event 100 starts both the world effect and the gun's effect, and 101 stops both,
			/// matching the timing of the Repo Loop animation.
			/// </summary>
			private void StartStopVFX(StateMachineClient sender, IEvent evt)
			{
				// look at event and see if we're suppose to start or stop vfx

				switch (evt.EventId)
				{
					case 100:
						mGhostbusterEffect.Start();
						RepomanSituation.mRepomanGun.StartFx();
						break;
					case 101:
						mGhostbusterEffect.Stop();
						RepomanSituation.mRepomanGun.StopFx();
						break;
				}
			}
		}

		/// <summary>
		/// Repossession that reaches its target by normal routing.
		/// </summary>
		public sealed class RepossessRoute : Repossess
		{
			public static readonly InteractionDefinition Singleton = new Definition();
			sealed class Definition : InteractionDefinition<Sim, GameObject, RepossessRoute>
			{
				protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return target.CanBeRepossessed(true);
				}
			}
			protected override bool RouteToRepossess()
			{
				if (RepomanSituation != null)
				{
					return RepomanSituation.RouteRepomanToObject(Target);
				}

				return false;
			}
		}

		/// <summary>
		/// Repossession used once normal routing has failed; it teleports the Sim next to the
		/// target.
		/// </summary>
		private sealed class RepossessTeleport : Repossess
		{
			public static readonly InteractionDefinition Singleton = new Definition();
			sealed class Definition : InteractionDefinition<Sim, GameObject, RepossessTeleport>
			{
				protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return target.CanBeRepossessed(true);
				}
			}

			protected override bool RouteToRepossess()
			{
				if (RepomanSituation != null)
				{
					return RepomanSituation.TeleportRepomanToObject(Target);
				}

				return false;
			}

			/// <summary>
			/// Adds RouteFailed, so a failed route after the teleport also ends the loop instead of
			/// leaving it running.
			/// </summary>
			protected override ExitReason GetValidExitReasons()
			{
				return base.GetValidExitReasons() | ExitReason.RouteFailed;
			}
		}

		/// <summary>
		/// Walks the repo man to the target, which Leave sets to the lot mailbox, before he drives
		/// away.
		/// </summary>
		private sealed class RouteRepomanOutOfHouse : Interaction<Sim, GameObject>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			[DoesntRequireTuning]
			sealed class Definition : InteractionDefinition<Sim, GameObject, RouteRepomanOutOfHouse>
			{
				protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair interaction)
				{
					return LocalizeString("LeaveLot");
				}

				protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
			private const string sLocalizationKey = "Gameplay/Services/RepomanSituation/RouteRepomanOutOfHouse";
			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
			}
			public RepomanSituation RepomanSituation = null;

			protected override bool Run()
			{
				Route r = Actor.CreateRoute();
				// Ends within 3 units of the target, facing away from it.
				r.PlanToPointRadius(Target.Position, 3.0f, RouteOrientationPreference.AwayFromObject, Target.LotCurrent.LotId, new int[] { Target.RoomId });
				r.DoRouteFail = false;

				if (Actor.DoRoute(r))
				{
					return true;
				}
				else if (RepomanSituation != null)
                {
                    // If walking fails, teleports next to the target instead; the result is what
                    // Leave's callback receives.
                    return RepomanSituation.TeleportRepomanToObject(Target);
                }

                return false;
			}
		}


		/// <summary>
		/// First state: holds the repo man until he is due to head for the lot.
		/// </summary>
		public class WaitToRoute : ChildSituation<RepomanSituation>
		{
			Sims3.Gameplay.Utilities.AlarmHandle mAlarmHandle = AlarmHandle.kInvalidHandle;

			private WaitToRoute()
			{
			}

			public WaitToRoute(RepomanSituation parent)
				: base(parent)
			{
			}

			public override void Init(RepomanSituation parent)
			{
				parent.Worker.SimDescription.ShowSocialsOnSim = false;

				if (Lot != parent.Worker.LotCurrent)
				{
					// The delay is Repoman.DelayBeforeArriving game hours; the alarm is deleted on
					// reset.
					mAlarmHandle = AlarmManager.AddAlarm(Repoman.DelayBeforeArriving, TimeUnit.Hours, TimeToRoute, "Repoman waiting to route", AlarmType.DeleteOnReset, parent.Worker);
				}
				else
				{
					// If the repoman's already there (because he was delayed by a trash call, most likely), just skip right to the routing.
					TimeToRoute();
				}
			}

			private void TimeToRoute()
			{
				Parent.SetState(new RouteToLot<RepomanSituation, InitialRepomanNotifications>(Parent));
			}

			/// <summary>
			/// Removes the alarm if this state ends before it fires.
			/// </summary>
			protected override void CleanUp()
			{
				if (mAlarmHandle != AlarmHandle.kInvalidHandle)
				{
					AlarmManager.RemoveAlarm(mAlarmHandle);
				}

				base.CleanUp();
			}
		}

		/// <summary>
		/// Alerts an active household that the repo man has arrived, then always moves on to the
		/// first repossession.
		/// </summary>
		public class InitialRepomanNotifications : ChildSituation<RepomanSituation>
		{
			private InitialRepomanNotifications()
			{
			}

			public InitialRepomanNotifications(RepomanSituation parent)
				: base(parent)
			{
			}

			/// <summary>
			/// Normal speed, a sound and a camera notification are used only for the active
			/// household, and the notification only when the camera is not already on the lot.
			/// </summary>
			public override void Init(RepomanSituation parent)
			{
				if (Parent.Lot.Household.IsActive)
				{
					Gameflow.SetGameSpeed(Gameflow.GameSpeed.Normal, Gameflow.SetGameSpeedContext.Gameplay);
					Audio.StartSound("sting_repoman_arrive");

					if (!Camera.CameraTargetWithInLot(Parent.Lot))
					{
						Camera.CameraNotification.ShowNotificationAndFocusOnSim(Parent.Worker.ObjectId, RepoWithRegularRouting.LocalizeString("RepomanOnLot"), Parent.Worker);
					}
				}
				Parent.SetState(new RepoWithRegularRouting(Parent));
			}
		}

		/// <summary>
		/// Core repossession state: picks a target and forces a routed repossession. Success sets a
		/// fresh copy of this state with the next target already chosen; failure escalates to
		/// RepoWhileRoutingThrough and then RepoTeleport, both of which return here.
		/// </summary>
		public class RepoWithRegularRouting : ChildSituation<RepomanSituation>
		{
			const string sLocalizationKey = "Gameplay/Services/RepomanSituation/RepoWithRegularRouting";
			/// <summary>
			/// Delay in sim minutes before the reset alarm in OnReset fires.
			/// </summary>
			const float kResetAlarmTime = 5f;

			/// <summary>
			/// Set beforehand when CheckIfRepossessedEnough builds this state, so Init skips the
			/// search.
			/// </summary>
			GameObject mObjectToRepossess;

			Sims3.Gameplay.Utilities.AlarmHandle mTriggerDelayedRepossession;

			public static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
			}

			private RepoWithRegularRouting()
			{
			}

			public RepoWithRegularRouting(RepomanSituation parent)
				: base(parent)
			{
			}

			/// <summary>
			/// With no fire on the lot, either a repossession is forced or the repo man leaves;
			/// with a fire he reacts to it unless the visit was rescheduled.
			/// </summary>
			public override void Init(RepomanSituation parent)
			{
				Sim actor = parent.Worker;

				if (Lot.FireManager.NoFire)
				{
					//pick an object to repo
					if (mObjectToRepossess == null)
					{
						GetRepoCandidatesFunctor repoCandidates = new GetRepoCandidatesFunctor(parent.FailedRepossessions);
						mObjectToRepossess = FindObjectToRepossess(Lot, parent.DelinquencyValue, repoCandidates);
					}

					//if we found an object to repo, rout to it
					if (mObjectToRepossess != null)
					{
						foreach (Sim sim in Lot.Household.Sims)
						{
							// Make residents in the household lose fame when they see it happens
							DisgracefulActionEvent failRepomanEvent = new DisgracefulActionEvent(EventTypeId.kSimCommittedDisgracefulAction, sim, DisgracefulActionType.SimFailedRepomanRepo);
							EventTracker.SendEvent(failRepomanEvent);
						}

						// The first callback runs when the repossession succeeds and the second
						// when it fails.
						Repossess repossessInstance = ForceSituationSpecificInteraction(mObjectToRepossess, actor, RepossessRoute.Singleton, null, CheckIfRepossessedEnough, CheckIfUberRoutingNeeded,
							InteractionPriorityLevel.CriticalNPCBehavior) as Repossess;
						repossessInstance.RepomanSituation = Parent;

					}

					// otherwise, set state to leave
					else
					{
						SetStateToLeave();
					}

				}
				else
				{
					// This state still performs no repossession while the fire lasts.
					if (!parent.mbRescheduledVisit)
					{
						Lot.FireManager.PushReactToFire(actor);
					}
				}

			}

			protected override void CleanUp()
			{
				AlarmManager.RemoveAlarm(mTriggerDelayedRepossession);
				base.CleanUp();
			}


			/// <summary>
			/// A reset would lose the running interaction, so a persisted 5-minute alarm resumes
			/// the repossession through CheckIfUberRoutingNeeded.
			/// </summary>
			public override void OnReset(Sim s)
			{
				Parent.mResetRepomanOnLoad = AlarmManager.AddAlarm(kResetAlarmTime, Sims3.Gameplay.Utilities.TimeUnit.Minutes,
					ResetAlarmCallback, "Repoman-ResetAlarm", AlarmType.AlwaysPersisted, Parent.Worker);
				base.OnReset(s);	
			}

			private void ResetAlarmCallback()
			{
				Parent.mResetRepomanOnLoad = Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle;
				CheckIfUberRoutingNeeded(Parent.Worker,1f);
			}

			private void SetStateToLeave()
			{
				Sims3.Gameplay.Core.LotManager.SetAutoGameSpeed(ServiceType.Repoman);
				Parent.SetState(new RepomanSituation.Leave(Parent));
			}

			/// <summary>
			/// Success callback. Clears the reset alarm first so it cannot also fire, then searches
			/// with the debt already reduced; with nothing left it settles the remaining debt and
			/// leaves.
			/// </summary>
			private void CheckIfRepossessedEnough(Sim s, float x)
			{
				AlarmManager.RemoveAlarm(Parent.mResetRepomanOnLoad);
				Parent.mResetRepomanOnLoad = Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle
	;
				//pick an object to repo
				GetRepoCandidatesFunctor repoCandidates = new GetRepoCandidatesFunctor(Parent.FailedRepossessions);
				GameObject pickAnObject = FindObjectToRepossess(Lot, Parent.DelinquencyValue, repoCandidates);

				// if there are no more things to repo, abort mission and exit
				if (pickAnObject == null)
				{
					CheckIfHouseholdIsPathetic();
					SetStateToLeave();
				}
				else
				{
					// A new state object is used with the chosen object stored in it, so its Init
					// forces a repossession of that object.
					RepoWithRegularRouting regularRouting = new RepoWithRegularRouting(Parent);
					// save the object that we're going to repo
					regularRouting.mObjectToRepossess = pickAnObject;

					// do similar logic to what we did
					Parent.SetState(regularRouting);
				}
			}


			/// <summary>
			/// Failure callback, also used after a reset. With an object still to take, it waits
			/// one sim minute, then switches to RepoWhileRoutingThrough for that object.
			/// </summary>
			private void CheckIfUberRoutingNeeded(Sim s, float x)
			{
				AlarmManager.RemoveAlarm(Parent.mResetRepomanOnLoad);
				Parent.mResetRepomanOnLoad = Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle
	;
				//pick an object to repo
				if (mObjectToRepossess == null)
				{
					GetRepoCandidatesFunctor repoCandidates = new GetRepoCandidatesFunctor(Parent.mFailedRepossessions);
					mObjectToRepossess = FindObjectToRepossess(Lot, Parent.DelinquencyValue, repoCandidates);
				}

				// if we can't find anything to repo, then set state to leave
				if (mObjectToRepossess == null)
				{
					CheckIfHouseholdIsPathetic();
					SetStateToLeave();
				}
				else
				{
					mTriggerDelayedRepossession = AlarmManager.AddAlarm(1f, Sims3.Gameplay.Utilities.TimeUnit.Minutes, DoneDoneOnToTheNextOne,
						"Repoman delaying RepoWhileRoutingThrough", AlarmType.DeleteOnReset, Parent.Worker);
				}
			}

			/// <summary>
			/// Carries the same target into the routing-through state so the search is not
			/// repeated.
			/// </summary>
			private void DoneDoneOnToTheNextOne()
			{
				// make a new repossess whileRouting state and pass in our object to repossess
				RepoWhileRoutingThrough repoWhileRoutingTo = new RepoWhileRoutingThrough(Parent);
				repoWhileRoutingTo.mObjectToRepossess = mObjectToRepossess;

				// set the parent state to the new repossessState
				Parent.SetState(repoWhileRoutingTo);
			}

			/// <summary>
			/// Settles whatever debt the repossessions did not cover. Example: 150 owed and 1000 in
			/// funds leaves 850 and shows the money-taken message; 150 owed and 100 in funds takes
			/// nothing and shows the other message.
			/// </summary>
			private void CheckIfHouseholdIsPathetic()
			{
				if (Lot.Household == null)
					return;

				int rentOnFurniture = Lot.Household.DelinquentFunds;
				if (rentOnFurniture > 0)
				{
					if (Lot.Household.IsActive)
					{
						StyledNotification.Format format;

						// Money is taken only when the funds can cover the whole remaining debt.
						if (Lot.Household.FamilyFunds - rentOnFurniture >= 0)
						{
							format = new StyledNotification.Format(
								LocalizeString("MoneyTakenFromFamily", rentOnFurniture),
								ObjectGuid.InvalidObjectGuid,
								Parent.Worker.ObjectId,
								StyledNotification.NotificationStyle.kGameMessageNegative
							);
							Lot.Household.ModifyFamilyFunds(-rentOnFurniture);
						}
						else
						{
							format = new StyledNotification.Format(
								LocalizeString("YouSuck"),
								Parent.Worker.ObjectId,
								StyledNotification.NotificationStyle.kSimTalking
								);
						}
						StyledNotification.Show(format);
					}

					// The debt is cleared for any household with debt left, active or not, whether
					// or not money was taken.
					Lot.Household.DelinquentFunds = 0;
				}
			}
		}

		/// <summary>
		/// Second attempt at a target after a normal route failed: retries the routed repossession
		/// with the Repoman service's NeedsSpecialRouting flag set for the length of this state.
		/// </summary>
		public class RepoWhileRoutingThrough : ChildSituation<RepomanSituation>
		{
			public GameObject mObjectToRepossess;
			Sims3.Gameplay.Utilities.AlarmHandle mTriggerDelayedRepossession;

			private RepoWhileRoutingThrough()
			{
			}

			public RepoWhileRoutingThrough(RepomanSituation parent)
				: base(parent)
			{
			}

			public override void Init(RepomanSituation parent)
			{
				Repoman repoman = Parent.Service as Repoman;
				if (repoman != null)
				{
					// Reset to false in CleanUp when this state ends.
					repoman.NeedsSpecialRouting = true;

					if ((parent.Lot.Household != null) && (mObjectToRepossess != null))
					{
						// just like the repossessRouting step we made at before,
						// we use the interaction forceSituationSpecificInteraction and use our new repossessRouting Singleton
						Repossess repossess = ForceSituationSpecificInteraction(mObjectToRepossess, parent.Worker, RepossessRoute.Singleton, null,
							CheckIfMoreStuffShudBeRepoed, SetUpUltraUberTeleporting, InteractionPriorityLevel.CriticalNPCBehavior) as Repossess;
						repossess.RepomanSituation = Parent;
					}
				}
			}

			/// <summary>
			/// On success, control returns to the normal loop, which searches again.
			/// </summary>
			private void CheckIfMoreStuffShudBeRepoed(Sim actor, float x)
			{
				Parent.SetState(new RepoWithRegularRouting(Parent));
			}

			/// <summary>
			/// On failure, waits one sim minute, then switches to the teleport state for the same
			/// object.
			/// </summary>
			private void SetUpUltraUberTeleporting(Sim actor, float x)
			{
				// By calling the following code, we will set repoman into teleport
				mTriggerDelayedRepossession = AlarmManager.AddAlarm(1f, Sims3.Gameplay.Utilities.TimeUnit.Minutes, DoneDoneOnToTheNextOne,
					"Repoman delaying RepoTeleport", AlarmType.DeleteOnReset, Parent.Worker);
			}

			private void DoneDoneOnToTheNextOne()
			{
				// make a new teleport state and pass in our object to repossess
				if (mObjectToRepossess != null)
				{
					RepoTeleport repoUber = new RepoTeleport(Parent);
					repoUber.mObjectToRepossess = mObjectToRepossess;

					// set the parent state to the new repossessState
					Parent.SetState(repoUber);
				}
			}

			/// <summary>
			/// Clears the special-routing flag and any pending alarm whenever this state ends.
			/// </summary>
			protected override void CleanUp()
			{
				Repoman repoman = Parent.Service as Repoman;
				if (repoman != null)
				{
					repoman.NeedsSpecialRouting = false;
				}
				AlarmManager.RemoveAlarm(mTriggerDelayedRepossession);
				base.CleanUp();
			}
		}

		/// <summary>
		/// Last attempt at a target: teleports next to it. Whatever the outcome, control goes back
		/// to RepoWithRegularRouting after one minute, so the cycle continues until no candidate
		/// remains.
		/// </summary>
		public class RepoTeleport : ChildSituation<RepomanSituation>
		{
			public GameObject mObjectToRepossess;
			Sims3.Gameplay.Utilities.AlarmHandle mTriggerDelayedRepossession;

			private RepoTeleport()
			{
			}

			public RepoTeleport(RepomanSituation parent)
				: base(parent)
			{
			}

			public override void Init(RepomanSituation parent)
			{
				// if there is a household and an mObjectToRepossess
				if ((parent.Lot.Household != null) && (mObjectToRepossess != null))
				{
					// This is similar to RepoWithRegularRouting.
					// it takes the mObjectToRepossess, passes in our repoman, runs the interaction repossessUber,
					// and then handles their callbacks. 
					// Difference is that it checkIfMoreRepossessionIsNeeded is called when it successfully finishes while
					// failedRepossession is called when it fails.
					RepossessTeleport repossess = ForceSituationSpecificInteraction(mObjectToRepossess, parent.Worker, RepossessTeleport.Singleton, null,
						CheckIfMoreRepossessionNeeded, FailedRepossession, InteractionPriorityLevel.CriticalNPCBehavior) as RepossessTeleport;
					repossess.RepomanSituation = Parent;
				}
			}

			protected override void CleanUp()
			{
				AlarmManager.RemoveAlarm(mTriggerDelayedRepossession);
				base.CleanUp();
			}

			/// <summary>
			/// Used for both outcomes; the one-minute alarm is removed in CleanUp if the state ends
			/// first.
			/// </summary>
			private void CheckIfMoreRepossessionNeeded(Sim actor, float x)
			{
				mTriggerDelayedRepossession = AlarmManager.AddAlarm(1f, Sims3.Gameplay.Utilities.TimeUnit.Minutes, DoneDoneOnToTheNextOne,
					"Repoman delaying next repossession", AlarmType.DeleteOnReset, Parent.Worker);
			}

			private void DoneDoneOnToTheNextOne()
			{
				// This sets the state back to regular routing, and since we work off the cycle
				// of the repoState->regularRouting->whileRouting that should let us handle everything correctly.
				Parent.SetState(new RepoWithRegularRouting(Parent));
			}

			/// <summary>
			/// Adds the object to the shared failed list so later searches can pass over it, which
			/// keeps the loop from retrying the same object.
			/// </summary>
			private void FailedRepossession(Sim actor, float x)
			{
				// remember the object as failed so we don't try to repo it again
				if (!Parent.mFailedRepossessions.Contains(mObjectToRepossess))
					Parent.mFailedRepossessions.Add(mObjectToRepossess);
				CheckIfMoreRepossessionNeeded(actor, x);
			}
		}


		/// <summary>
		/// Final state: removes the reaction broadcaster, walks the repo man to the mailbox, then
		/// drives him off.
		/// </summary>
		public class Leave : ChildSituation<RepomanSituation>
		{
			public Leave()
			{
			}

			public Leave(RepomanSituation parent)
				: base(parent)
			{
			}

			public override void Init(RepomanSituation parent)
			{
				parent.RemoveBroadcaster();

				//routing back to mailbox from regular routing
				Mailbox lotMailBox = Mailbox.GetMailboxOnLot(Lot);
				// With no mailbox on the lot, Init forces no interaction.
				if (lotMailBox != null)
				{
					RouteRepomanOutOfHouse routeMan = ForceSituationSpecificInteraction(lotMailBox, parent.Worker, RouteRepomanOutOfHouse.Singleton, null, OnRouteOutOfHouse, OnRouteOutOfHouse) as RouteRepomanOutOfHouse;
					routeMan.RepomanSituation = parent;
				}
			}

			/// <summary>
			/// Runs after both success and failure of the walk, so the drive away always follows.
			/// </summary>
			private void OnRouteOutOfHouse(Sim actor, float x)
			{
				ForceSituationSpecificInteraction(Lot, Parent.Worker, new DriveAwayInServiceCar.Definition(Parent.Car), null, OnRoute, OnRouteFailed);
			}

			private void OnRoute(Sim actor, float x)
			{
				Exit();
			}

			private void OnRouteFailed(Sim actor, float x)
			{
				Exit();
			}
		}

		/// <summary>
		/// Ends a visit early and arranges a later one.
		/// </summary>
		public class RescheduleRepossession : ChildSituation<RepomanSituation>
		{
			const string sLocalizationKey = "Gameplay/Services/RepomanSituation/RescheduleRepossession";

			private static string LocalizeString(bool isFemale, string name, params object[] parameters)
			{
				return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
			}

			public RescheduleRepossession() { }

			public RescheduleRepossession(RepomanSituation parent)
				: base(parent)
			{
			}

			public override void Init(RepomanSituation parent)
			{
				Household household = Lot.Household;
				Sim worker = parent.Worker;

				if ((household != null) && household.IsActive && worker != null)
				{
					// Marking the visit as rescheduled stops RepoWithRegularRouting from pushing
					// the fire reaction.
					parent.mbRescheduledVisit = true;
					StyledNotification.Format format = new StyledNotification.Format(
						LocalizeString(worker.IsFemale, "RescheduledRepossessionText"),
						worker.ObjectId,
						StyledNotification.NotificationStyle.kSimTalking
					);
					StyledNotification.Show(format);

					household.SetRepomanRevisitTrigger();
				}

				// The repo man always leaves, even when no notification or revisit trigger was
				// set.
				parent.SetToLeave();
			}
		}
	}
}
