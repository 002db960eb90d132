/*
 * A service NPC's visit to a lot runs as a root situation that owns one Worker, one Lot and one
 * Service. Its nested child situations form a state machine: each child does its work in Init,
 * then calls Parent.SetState with the next child. The usual order is an optional wait alarm,
 * driving or walking to the lot, the NextSituation type argument, hanging around, and then leaving
 * with payment. Routes and other actions are pushed as forced situation interactions, and their
 * success and failure callbacks choose the next step. CleanUp releases the worker, alarms and car,
 * and can change the game state.
 */
namespace Sims3.Gameplay.Services
{
	/// <summary>
	/// Subclasses must implement EndService and decide which children to use. Worker, Service and
	/// Cost are readonly and are set only by the constructors that take a service, so the
	/// parameterless constructor leaves them null or zero.
	/// </summary>
	public abstract class ServiceSituation : Sims3.Gameplay.Autonomy.RootSituation
	{
		/// <summary>
		/// Inherits RouteToLot's success, failure and retry handling but replaces Init. Unlike
		/// RouteToLot.Init, it calls neither OnServiceStarting nor DoRouteToLot, so no fade-in
		/// alarm is set and no car is used. A retry from RouteToLot.OnRouteFailed calls this Init
		/// again through the virtual call.
		/// </summary>
		public class WalkToLot<ParentSituation, NextSituation> : Sims3.Gameplay.Services.ServiceSituation.RouteToLot<ParentSituation, NextSituation>
		where ParentSituation : Sims3.Gameplay.Services.ServiceSituation
		where NextSituation : Sims3.Gameplay.Autonomy.ChildSituation<ParentSituation>
		{
			public class DoWalkToLot : Sims3.Gameplay.Interactions.Interaction<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Core.Lot>
			{
				[Sims3.Gameplay.Autonomy.DoesntRequireTuning]
				private sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Core.Lot, DoWalkToLot>
				{
					/// <summary>
					/// Uses the lot's own name with the VisitNamedLot string. If the lot name is
					/// null or empty, the key is instead built from the enum name that
					/// GetMetaAutonomyVenueType returns, with no parameters.
					/// </summary>
					protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim actor, Sims3.Gameplay.Core.Lot target, Sims3.Gameplay.Autonomy.InteractionObjectPair iop)
					{
						string lotName = target.Name;
						if (string.IsNullOrEmpty(lotName))
						{
							return DoWalkToLot.LocalizeString(actor.IsFemale, target.GetMetaAutonomyVenueType().ToString(), new object[0x0]);
						}
						return DoWalkToLot.LocalizeString(actor.IsFemale, "VisitNamedLot", new object[] { lotName });
					}
					protected override bool Test(Sims3.Gameplay.Actors.Sim a, Sims3.Gameplay.Core.Lot target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
					{
						// Availability is not tested here, because only the situation pushes this
						// interaction.
						return true;
					}
				}
				private const string sLocalizationKey = "Gameplay/Core/VisitCommunityLot";
				public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Definition();
				/// <summary>
				/// Every key is prefixed as sLocalizationKey + ":" + name before lookup.
				/// </summary>
				private static string LocalizeString(bool isFemale, string name, params object[] parameters)
				{
					return Sims3.Gameplay.Utilities.Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
				}
				/// <summary>
				/// Turning off car planning makes the route a walk. The bool from DoRoute becomes
				/// the interaction's result, and that result chooses between the OnRouteSucceeded
				/// and OnRouteFailed callbacks given in Init.
				/// </summary>
				protected override bool Run()
				{
					Sims3.SimIFace.Route route = Actor.CreateRoute();
					route.SetOption(Sims3.SimIFace.Route.RouteOption.EnablePlanningAsCar, false);
					Target.PlanToLot(route);
					return Actor.DoRoute(route);
				}
			}

			protected WalkToLot()
			{
			}

			public WalkToLot(ParentSituation parent)
				: base(parent)
			{
			}

			public override void Init(ParentSituation parent)
			{
				// The target is the situation's Lot and the actor is the parent's Worker. No start
				// callback is passed.
				base.ForceSituationSpecificInteraction(base.Lot, base.Parent.Worker, DoWalkToLot.Singleton, null, base.OnRouteSucceeded, base.OnRouteFailed);
			}
		}

		/// <summary>
		/// Waits Tuning.DelayBeforeArriving game hours, then replaces itself with a RouteToLot for
		/// the same parent and PostRouteSituation. Tuning comes only from the two-argument
		/// constructor.
		/// </summary>
		public class WaitToRoute<ParentSituation, PostRouteSituation> : Sims3.Gameplay.Autonomy.ChildSituation<ParentSituation>
		where ParentSituation : Sims3.Gameplay.Services.ServiceSituation
		where PostRouteSituation : Sims3.Gameplay.Autonomy.ChildSituation<ParentSituation>
		{
			private Tuning Tuning;

			/// <summary>
			/// Removed in CleanUp so that a state left early does not later fire TimeToRoute and
			/// overwrite the parent's newer state.
			/// </summary>
			private Sims3.Gameplay.Utilities.AlarmHandle mAlarmHandle;

			/// <summary>
			/// Virtual so that WaitToWalk can switch to walking while reusing the same alarm.
			/// </summary>
			protected virtual void TimeToRoute()
			{
				base.Parent.SetState(new RouteToLot<ParentSituation, PostRouteSituation>(base.Parent));
			}

			protected override void CleanUp()
			{
				AlarmManager.RemoveAlarm(mAlarmHandle);
				base.CleanUp();
			}

			public override void Init(ParentSituation parent)
			{
				// For example, a DelayBeforeArriving of 1.5 fires TimeToRoute 1.5 game hours after
				// Init. The alarm is tied to the worker and is deleted on reset.
				mAlarmHandle = AlarmManager.AddAlarm(Tuning.DelayBeforeArriving, Sims3.Gameplay.Utilities.TimeUnit.Hours, TimeToRoute, "Service Sim waiting to route", Sims3.Gameplay.Utilities.AlarmType.DeleteOnReset, parent.Worker);
			}

			protected WaitToRoute()
			{
			}

			public WaitToRoute(ParentSituation parent, Tuning tuning)
				: base(parent)
			{
				Tuning = tuning;
			}
		}

		/// <summary>
		/// Same delay as WaitToRoute, but then the worker walks through WalkToLot instead of using
		/// DoRouteToLot.
		/// </summary>
		public class WaitToWalk<ParentSituation, PostRouteSituation> : Sims3.Gameplay.Services.ServiceSituation.WaitToRoute<ParentSituation, PostRouteSituation>
		where ParentSituation : Sims3.Gameplay.Services.ServiceSituation
		where PostRouteSituation : Sims3.Gameplay.Autonomy.ChildSituation<ParentSituation>
		{
			protected WaitToWalk()
			{
			}

			public WaitToWalk(ParentSituation parent, Tuning tuning)
				: base(parent, tuning)
			{
			}

			protected override void TimeToRoute()
			{
				base.Parent.SetState(new WalkToLot<ParentSituation, PostRouteSituation>(base.Parent));
			}
		}

		/// <summary>
		/// Init starts the service and asks the parent to route. Failure can lead to a retry, to a
		/// success when the sim is already on the lot, or to an exit. Success moves the parent, or
		/// every grouped worker, into a new NextSituation.
		/// </summary>
		public class RouteToLot<ParentSituation, NextSituation> : Sims3.Gameplay.Autonomy.ChildSituation<ParentSituation>
		where ParentSituation : Sims3.Gameplay.Services.ServiceSituation
		where NextSituation : Sims3.Gameplay.Autonomy.ChildSituation<ParentSituation>
		{
			/// <summary>
			/// The counter starts at 0. Failures seen at 0, 1 and 2 raise it to 1, 2 and 3 and call
			/// Init again. A failure at 3 is no longer below 3, so it goes to OnRouteFailed. That
			/// gives up to four attempts in all.
			/// </summary>
			private const int kAttemptsToRouteToLot = 3;

			protected int mAttemptsToRouteToLot;

			/// <summary>
			/// Passed as routeTime to DoRouteToLot, which forwards it only to the car-drive
			/// definitions.
			/// </summary>
			private float mRouteTime = 30f;

			/// <summary>
			/// Looked up once for each closed generic type. NextSituation must declare a public
			/// constructor that takes exactly one ParentSituation; otherwise GetConstructor returns
			/// null.
			/// </summary>
			private static System.Reflection.ConstructorInfo sNewNextSituation = typeof(NextSituation).GetConstructor(new System.Type[] { typeof(ParentSituation) });

			protected RouteToLot()
			{
			}

			public RouteToLot(ParentSituation parent)
				: base(parent)
			{
			}

			/// <summary>
			/// Presets the retry count. For example, a previousRouteCount of 2 allows only one more
			/// retry before giving up.
			/// </summary>
			public RouteToLot(ParentSituation parent, int previousRouteCount)
				: this(parent)
			{
				mAttemptsToRouteToLot = previousRouteCount;
			}

			public override void Init(ParentSituation parent)
			{
				parent.OnServiceStarting();
				parent.DoRouteToLot(null, OnRouteSucceeded, OnRouteFailed, mRouteTime);
			}

			/// <summary>
			/// Takes effect on the next Init, including any retry that Init starts.
			/// </summary>
			public void SetRouteTime(float routeTime)
			{
				mRouteTime = routeTime;
			}

			protected virtual void OnRouteSucceeded(Sims3.Gameplay.Actors.Sim actor, float x)
			{
				OnRouteSucceeded();
			}

			protected virtual void OnRouteFailed(Sims3.Gameplay.Actors.Sim actor, float x)
			{
				// If the callback runs outside a context that can yield, the situation exits
				// rather than retrying or advancing.
				if (!Sims3.SimIFace.Simulator.CheckYieldingContext(false))
				{
					Exit();
					return;
				}
				// A failed route still counts as a success when the actor already stands on the
				// target lot.
				if (actor.LotCurrent == base.Lot)
				{
					OnRouteSucceeded();
					return;
				}
				if (mAttemptsToRouteToLot < kAttemptsToRouteToLot)
				{
					mAttemptsToRouteToLot++;
					Init(base.Parent);
					return;
				}
				OnRouteFailed();
			}

			/// <summary>
			/// First makes the worker an acquaintance of the household. When the service routes
			/// workers together, every worker assigned to this lot gets its own new NextSituation,
			/// built for that worker's service situation. Otherwise only this parent advances.
			/// </summary>
			protected virtual void OnRouteSucceeded()
			{
				base.Parent.AddRelationshipWithEverySimInHousehold();
				if (base.Parent.Service.ShouldMultipleWorkersRouteTogether)
				{
					System.Collections.Generic.List<Sims3.Gameplay.Actors.Sim> workers = base.Parent.Service.GetSimsAssignedToLot(base.Lot);
					if (workers != null)
					{
						foreach (Sims3.Gameplay.Actors.Sim worker in workers)
						{
							ServiceSituation situation = FindServiceSituationInvolving(worker);
							situation.SetState(sNewNextSituation.Invoke(new object[] { situation }) as NextSituation);
						}
					}
					return;
				}
				base.Parent.SetState(ConstructNextSituation());
			}

			protected virtual void OnRouteFailed()
			{
				Exit();
			}

			/// <summary>
			/// Overridable so that subclasses can build a next situation that needs other
			/// constructor arguments.
			/// </summary>
			protected virtual NextSituation ConstructNextSituation()
			{
				return sNewNextSituation.Invoke(new object[1] { Parent }) as NextSituation;
			}
		}

		/// <summary>
		/// Charges first. A Sim who is teen or above and is a resort worker enters a random resort
		/// tower on the lot. Other teen-or-above Sims, or those with no tower to enter, drive away
		/// in the service car. A younger Sim exits directly.
		/// </summary>
		public class LeaveLot<ParentSituation> : Sims3.Gameplay.Autonomy.ChildSituation<ParentSituation>
		where ParentSituation : Sims3.Gameplay.Services.ServiceSituation
		{
			protected LeaveLot()
			{
			}

			public LeaveLot(ParentSituation parent)
				: base(parent)
			{
			}

			public override void Init(ParentSituation parent)
			{
				// OnServiceDone is the completion callback. If funds are short, it runs only after
				// the steal attempts end.
				parent.ChargeForService(OnServiceDone);
			}

			private void OnServiceDone(Sims3.Gameplay.Actors.Sim s, float x)
			{
				// A destroyed worker cannot route away, so the situation just exits.
				if (s.HasBeenDestroyed)
				{
					Exit();
					return;
				}
				if (s.SimDescription.TeenOrAbove)
				{
					if (Sims3.Gameplay.Controllers.ResortManager.IsResortWorker(s))
					{
						Sims3.Gameplay.Controllers.IResortTower[] towers = base.Parent.Lot.GetObjects<Sims3.Gameplay.Controllers.IResortTower>();
						if (towers.Length > 0)
						{
							Sims3.Gameplay.Controllers.IResortTower tower = Sims3.Gameplay.Core.RandomUtil.GetRandomObjectFromList<Sims3.Gameplay.Controllers.IResortTower>(towers);
							// Entering the tower leads to Exit. A failure falls back to driving
							// away.
							base.ForceSituationSpecificInteraction((Sims3.Gameplay.Interfaces.IGameObject)tower, base.Parent.Worker, tower.GetEnterTowerDefinition(), null, OnRouteSucceeded, OnEnterFailed);
							return;
						}
					}
					OnEnterFailed();
					return;
				}
				// Sims younger than teen do not drive; they skip straight to Exit.
				OnRouteSucceeded();
			}

			protected virtual void OnRouteSucceeded(Sims3.Gameplay.Actors.Sim actor, float x)
			{
				OnRouteSucceeded();
			}

			protected virtual void OnRouteFailed(Sims3.Gameplay.Actors.Sim actor, float x)
			{
				OnRouteFailed();
			}

			protected virtual void OnEnterFailed(Sims3.Gameplay.Actors.Sim actor, float x)
			{
				OnEnterFailed();
			}

			protected virtual void OnRouteSucceeded()
			{
				Exit();
			}

			protected virtual void OnRouteFailed()
			{
				Exit();
			}

			/// <summary>
			/// The walk style is reset to a normal walk before the drive-away interaction with
			/// Parent.Car is pushed. Success and failure both end in Exit.
			/// </summary>
			protected virtual void OnEnterFailed()
			{
				RequestWalkStyle(base.Parent.Worker, Sims3.Gameplay.Actors.Sim.WalkStyle.Walk);
				base.ForceSituationSpecificInteraction(base.Parent.Lot, base.Parent.Worker, new Sims3.Gameplay.Core.DriveAwayInServiceCar.Definition(base.Parent.Car), null, OnRouteSucceeded, OnRouteFailed);
			}
		}

		/// <summary>
		/// Waits Tuning.DelayBeforeLeaving game hours after the service and then switches to
		/// LeaveLot. OnSocializedWith can lengthen the wait.
		/// </summary>
		public class HangAroundBeforeLeaving<ParentSituation> : Sims3.Gameplay.Autonomy.ChildSituation<ParentSituation>
		where ParentSituation : Sims3.Gameplay.Services.ServiceSituation
		{
			private Tuning Tuning;

			private Sims3.Gameplay.Utilities.AlarmHandle mAlarmHandle;

			private HangAroundBeforeLeaving()
			{
			}

			public HangAroundBeforeLeaving(ParentSituation parent, Tuning tuning)
				: base(parent)
			{
				Tuning = tuning;
			}

			public override void Init(ParentSituation parent)
			{
				mAlarmHandle = AlarmManager.AddAlarm(Tuning.DelayBeforeLeaving, Sims3.Gameplay.Utilities.TimeUnit.Hours, TimeToRoute, "Service Sim waiting to leave", Sims3.Gameplay.Utilities.AlarmType.DeleteOnReset, parent.Worker);
			}

			private void TimeToRoute()
			{
				base.Parent.SetState(new LeaveLot<ParentSituation>(base.Parent));
			}

			protected override void CleanUp()
			{
				AlarmManager.RemoveAlarm(mAlarmHandle);
				base.CleanUp();
			}

			/// <summary>
			/// Works out the shortfall between the time left and the extra delay. For example, with
			/// ExtraDelayBeforeLeavingAfterSocializing at 2 and 0.5 hours left, alarmTime is 1.5.
			/// If 2 or more hours remain, the alarm is left unchanged.
			/// </summary>
			public override void OnSocializedWith(Sims3.Gameplay.Actors.Sim sim)
			{
				float num = AlarmManager.GetTimeLeft(mAlarmHandle, Sims3.Gameplay.Utilities.TimeUnit.Hours);
				if (num < Tuning.ExtraDelayBeforeLeavingAfterSocializing)
				{
					float alarmTime = Tuning.ExtraDelayBeforeLeavingAfterSocializing - num;
					AlarmManager.UpdateAlarmTime(mAlarmHandle, alarmTime, Sims3.Gameplay.Utilities.TimeUnit.Hours);
				}
			}
		}

		/// <summary>
		/// Pushes one farewell social from the worker toward the Sim who fired them, then leaves
		/// the lot and is fired from the service.
		/// </summary>
		public class NPCIsFired<ParentSituation> : Sims3.Gameplay.Autonomy.ChildSituation<ParentSituation>
		where ParentSituation : Sims3.Gameplay.Services.ServiceSituation
		{
			private Sims3.Gameplay.Actors.Sim mFirer;

			private NPCIsFired()
			{
			}

			public NPCIsFired(Sims3.Gameplay.Actors.Sim firer, ParentSituation parent)
				: base(parent)
			{
				mFirer = firer;
			}

			public override void Init(ParentSituation parent)
			{
				Sims3.Gameplay.Socializing.Relationship relationship = Sims3.Gameplay.Socializing.Relationship.Get(parent.Worker, mFirer, true);
				string socialName;
				// Liking of 20 or less gives Insult. Liking of 50 or more, or a romantic LTR,
				// gives Cry on Shoulder. Anything else gives Chat. For example, liking 35 gives
				// Chat, but with a romantic LTR it gives Cry on Shoulder.
				if (relationship.LTR.Liking <= 20f)
				{
					socialName = "Insult";
				}
				else if (relationship.LTR.Liking >= 50f || Sims3.Gameplay.Socializing.LTRData.Get(relationship.LTR.CurrentLTR).IsRomantic)
				{
					socialName = "Cry on Shoulder";
				}
				else
				{
					socialName = "Chat";
				}
				Sims3.Gameplay.Autonomy.SituationSocial.Definition definition = new Sims3.Gameplay.Autonomy.SituationSocial.Definition(socialName, new string[0], null, false);
				// OnFinished is both the success and the failure callback, so the firing goes
				// ahead whether or not the social happens.
				base.ForceSituationSpecificInteraction(mFirer, parent.Worker, definition, null, OnFinished, OnFinished);
			}

			/// <summary>
			/// The parent moves to LeaveLot first, and then the Service fires the actor that the
			/// callback passes back.
			/// </summary>
			public void OnFinished(Sims3.Gameplay.Actors.Sim actor, float x)
			{
				ParentSituation parent = base.Parent;
				parent.SetState(new LeaveLot<ParentSituation>(base.Parent));
				base.Parent.Service.FireSim(actor);
			}
		}

		/// <summary>
		/// Each value is read with TimeUnit.Hours by the alarms in WaitToRoute and
		/// HangAroundBeforeLeaving.
		/// </summary>
		[Sims3.SimIFace.Persistable]
		public class Tuning
		{
			[Sims3.SimIFace.TunableComment("Number of hours to delay before arriving.")]
			public float DelayBeforeArriving;

			[Sims3.SimIFace.TunableComment("Number of hours to delay before leaving after the service is finished.")]
			public float DelayBeforeLeaving;

			[Sims3.SimIFace.TunableComment("Number of hours to delay before leaving after the service is finished if the service Sim is socialized with.")]
			public float ExtraDelayBeforeLeavingAfterSocializing;
		}

		/// <summary>
		/// Held in the static sGotoFamilySelectionReason, which every CleanUp resets to NoGo.
		/// </summary>
		public enum FamilySelectionReason
		{
			NoGo = 1,
			SocialWorker = 2,
			Reaper = 3
		}

		/// <summary>
		/// Chooses what CleanUp does to the game state after the worker and car are released.
		/// CleanUp resets it to None.
		/// </summary>
		public enum ServiceCleanupBehavior
		{
			None,
			GameEntry,
			MainMenu
		}

		/// <summary>
		/// When the household cannot pay, the worker picks an object through
		/// RepomanSituation.FindObjectToRepossess, using the lot and the cost. The worker routes
		/// within 1 unit of it, swipes it, fades it out and destroys it. An object that cannot be
		/// reached or is in use is added to mObjectsFailedToSteal and is passed to later searches.
		/// </summary>
		private sealed class ServiceNPCSteal : Sims3.Gameplay.Interactions.Interaction<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Actors.Sim>
		{
			[Sims3.Gameplay.Autonomy.DoesntRequireTuning]
			public class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Actors.Sim, ServiceNPCSteal>
			{
				/// <summary>
				/// Carries the situation into the interaction. The parameterless constructor leaves
				/// it null.
				/// </summary>
				public ServiceSituation ParentSituation;

				public Definition()
				{
				}

				public Definition(ServiceSituation parentSituation)
				{
					ParentSituation = parentSituation;
				}

				protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim a, Sims3.Gameplay.Actors.Sim target, Sims3.Gameplay.Autonomy.InteractionObjectPair interaction)
				{
					// The name is a fixed, non-localized string.
					return "ServiceNPCSteal";
				}

				protected override bool Test(Sims3.Gameplay.Actors.Sim a, Sims3.Gameplay.Actors.Sim target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			private ServiceSituation mParentSituation;

			private int mCost;

			private bool mbStolenObjectDisabled;

			private Sims3.Gameplay.Abstracts.GameObject mStolenObject;

			/// <summary>
			/// The cost is read once, when the interaction is configured, and that value is used
			/// for the object search.
			/// </summary>
			public override void ConfigureInteraction()
			{
				base.ConfigureInteraction();
				Definition definition = InteractionDefinition as Definition;
				mParentSituation = definition.ParentSituation;
				mCost = mParentSituation.CostTotal();
			}

			private Sims3.Gameplay.Abstracts.GameObject FindObjectToSteal()
			{
				// The functor receives the situation's shared failed-object list, which Run
				// appends to.
				GetRepoCandidatesFunctor functor = new GetRepoCandidatesFunctor(mParentSituation.mObjectsFailedToSteal);
				return RepomanSituation.FindObjectToRepossess(mParentSituation.Lot, mCost, functor);
			}

			/// <summary>
			/// DoRouteFail is turned off for this route. The method succeeds only if the route
			/// completes and the object is not in use when the worker arrives.
			/// </summary>
			private bool RouteToSteal(Sims3.Gameplay.Actors.Sim Actor, Sims3.Gameplay.Abstracts.GameObject destObj, float radius)
			{
				Sims3.SimIFace.Route route = Actor.CreateRoute();
				route.PlanToPointRadius(destObj, destObj.Position, radius);
				route.DoRouteFail = false;
				if (Actor.DoRoute(route))
				{
					if (destObj.InUse)
					{
						Actor.AddExitReason(Sims3.Gameplay.Actors.ExitReason.ObjectInUse);
						return false;
					}
					return true;
				}
				return false;
			}

			protected override bool Run()
			{
				// Counted before the search, so an attempt that finds no object also counts toward
				// kMaxStealAttempts.
				mParentSituation.mNumStealAttempts++;
				Sims3.Gameplay.Abstracts.GameObject objectToSteal = FindObjectToSteal();
				if (objectToSteal == null)
				{
					Actor.AddExitReason(Sims3.Gameplay.Actors.ExitReason.FailedToStart);
					return false;
				}
				// Current users are cancelled so that the object can be freed for the swipe.
				foreach (Sims3.Gameplay.Actors.Sim user in objectToSteal.ActorsUsingMe)
				{
					user.AddExitReason(Sims3.Gameplay.Actors.ExitReason.CanceledByScript);
				}
				// InUse is checked again after RouteToSteal in case someone started using the
				// object.
				if (!RouteToSteal(Actor, objectToSteal, 1f) || objectToSteal.InUse)
				{
					mParentSituation.mObjectsFailedToSteal.Add(objectToSteal);
					Actor.AddExitReason(Sims3.Gameplay.Actors.ExitReason.FailedToStart);
					return false;
				}
				mStolenObject = objectToSteal;
				// Interactions are disabled and the flag is set so that Cleanup can re-enable them
				// if the interaction stops before Destroy.
				objectToSteal.DisableInteractions();
				mbStolenObjectDisabled = true;
				objectToSteal.AddToUseList(Actor);
				Actor.RouteTurnToFace(objectToSteal.Position);
				BeginCommodityUpdates();
				Actor.PlayReaction(Sims3.Gameplay.ActorSystems.ReactionTypes.Swipe, Sims3.Gameplay.ActorSystems.ReactionSpeed.ImmediateWithoutOverlay);
				objectToSteal.FadeOut(true);
				EndCommodityUpdates(true);
				objectToSteal.RemoveFromUseList(Actor);
				// Once destroyed, Cleanup's HasBeenDestroyed check skips re-enabling the object.
				objectToSteal.Destroy();
				return true;
			}

			public override void Cleanup()
			{
				base.Cleanup();
				if (mbStolenObjectDisabled && mStolenObject != null && !mStolenObject.HasBeenDestroyed)
				{
					mbStolenObjectDisabled = false;
					mStolenObject.EnableInteractions();
				}
			}
		}

		/// <summary>
		/// ChargeForService resets the count to 0, and each Run adds one. After failed attempts 1
		/// and 2, StealFailed pushes another steal. After the third failure, it calls the
		/// completion callback instead, so there are at most three steal attempts for each charge.
		/// </summary>
		private const int kMaxStealAttempts = 0x3;

		public readonly int Cost;

		/// <summary>
		/// Set by SetToSocializingState. While true, IsSimOnJob returns false.
		/// </summary>
		public bool IsSocializing;

		/// <summary>
		/// When true, DoRouteToLot places the worker inside the lot instead of driving or walking
		/// there.
		/// </summary>
		public bool Immediate;

		public readonly Sims3.Gameplay.Actors.Sim Worker;

		public readonly Sims3.Gameplay.Services.Service Service;

		/// <summary>
		/// Length of the alarm that OnServiceStarting sets before MakeServiceSimVisible runs.
		/// </summary>
		[Sims3.SimIFace.TunableComment("Time After Starting their travel to the Lot the Sim Fades in(Minutes)")]
		public float kMinutesUntilNPCAppears = 5f;

		private Sims3.Gameplay.Objects.Vehicles.CarService mCar;

		protected Sims3.Gameplay.Services.ServiceSituation.ServiceCleanupBehavior mCleanupBehavior;

		/// <summary>
		/// Static, so it is shared by all service situations, and any CleanUp resets it.
		/// </summary>
		protected static Sims3.Gameplay.Services.ServiceSituation.FamilySelectionReason sGotoFamilySelectionReason = Sims3.Gameplay.Services.ServiceSituation.FamilySelectionReason.NoGo;

		/// <summary>
		/// Starts as the invalid handle so that CleanUp can call RemoveAlarm even if
		/// OnServiceStarting never ran.
		/// </summary>
		private Sims3.Gameplay.Utilities.AlarmHandle mAlarmShowSim = Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle;

		protected bool mbServiceStarted;

		/// <summary>
		/// CleanUp reads these flags. Clearing them keeps the worker or the car after the situation
		/// ends.
		/// </summary>
		protected bool mDestroyWorkerOnExit = true;

		protected bool mDestroyCarOnExit = true;

		private System.Collections.Generic.List<Sims3.Gameplay.Abstracts.GameObject> mObjectsFailedToSteal;

		private int mNumStealAttempts;

		private Sims3.Gameplay.Autonomy.Callback mCallbackOnStealCompletion;

		/// <summary>
		/// Stops a second deduction. Set by ChargeForService on every path except the one where a
		/// steal is pushed.
		/// </summary>
		private bool mbHasCharged;

		/// <summary>
		/// Limits the situation to one leaving message, and makes IsSimOnJob return false once that
		/// message has been sent.
		/// </summary>
		private bool mbTriggeredLeavingMessage;

		public Sims3.Gameplay.Objects.Vehicles.CarService Car
		{
			get
			{
				return mCar;
			}
			set
			{
				mCar = value;
			}
		}

		public static Sims3.Gameplay.Services.ServiceSituation.FamilySelectionReason LeavingToFamilySelection => sGotoFamilySelectionReason;

		public ServiceSituation()
		{
		}

		public ServiceSituation(Sims3.Gameplay.Services.Service service, Sims3.Gameplay.Core.Lot lot, Sims3.Gameplay.Actors.Sim worker, int cost)
			: this(service, lot, worker, cost, false)
		{
		}

		public ServiceSituation(Sims3.Gameplay.Services.Service service, Sims3.Gameplay.Core.Lot lot, Sims3.Gameplay.Actors.Sim worker, int cost, bool bImmediate)
			: base(lot)
		{
			Service = service;
			Worker = worker;
			Cost = cost;
			Immediate = bImmediate;
		}

		public abstract void EndService();

		/// <summary>
		/// The outfit change runs later, on a one-shot simulator task, rather than inside the
		/// caller.
		/// </summary>
		protected void ScheduleSwitchWorkerToServiceOutfit()
		{
			Sims3.SimIFace.Simulator.AddObject(new OneShotFunctionTask(SwitchWorkerToServiceOutfit));
		}

		/// <summary>
		/// Ordinary workers change to their Career outfit. IsEP11Bot workers instead receive a
		/// robot uniform chosen by service type name, gender and age. FakeMetaAutonomySituation
		/// instances skip both the robot uniform and the thumbnail refresh.
		/// </summary>
		public virtual void SwitchWorkerToServiceOutfit()
		{
			if (!Worker.SimDescription.IsEP11Bot)
			{
				Worker.SwitchToOutfitWithoutSpin(Sims3.SimIFace.CAS.OutfitCategories.Career);
			}
			else if (!(this is FakeMetaAutonomySituation))
			{
				Sims3.SimIFace.ResourceKey uniformKey;
				string uniformName;
				ServiceNPCSpecifications.GetRobotUniform(Service.ServiceType.ToString(), Worker.SimDescription.Gender, Worker.SimDescription.Age, out uniformKey, out uniformName);
				Sims3.Gameplay.ActorSystems.OccultRobot.AddRobotOutfit(Worker.SimDescription, uniformKey);
			}
			if (!(this is FakeMetaAutonomySituation))
			{
				Sims3.SimIFace.ThumbnailManager.InvalidateThumbnail(Worker.GetThumbnailKey());
			}
		}

		public void AddRelationshipWithEverySimInHousehold()
		{
			// Runs only for a residential lot that has an effective household, and only when the
			// Service says the household gets to know the worker on arrival.
			if (Lot != null && Lot.IsResidentialLot && Lot.EffectiveHousehold != null && Service.GetToKnowWorkerWhenHeArrivesOnLot(Lot))
			{
				foreach (Sims3.Gameplay.Actors.Sim member in Lot.EffectiveHousehold.AllActors)
				{
					Sims3.Gameplay.Socializing.Relationship relationship = Sims3.Gameplay.Socializing.Relationship.Get(Worker, member, true);
					if (relationship != null)
					{
						relationship.MakeAcquaintances();
					}
				}
			}
		}

		public virtual void SwitchWorkerToEverydayOutfit()
		{
			Worker.PushSwitchToOutfitInteraction(Sims3.Gameplay.Actors.Sim.ClothesChangeReason.GoingToRabbitHole, Sims3.SimIFace.CAS.OutfitCategories.Everyday);
		}

		public virtual void RestoreMotives()
		{
			Worker.Motives.RestoreDecays();
			Worker.SimDescription.MotivesDontDecay = false;
		}

		public virtual int CostTotal()
		{
			return Cost;
		}

		/// <summary>
		/// Charges only when the cost is above 0, the lot has an active effective household and
		/// nothing has been charged yet. For example, with a cost of 150 and funds of 200, funds
		/// drop to 50 and the callback runs with 0f. With funds of 100, the optional message is
		/// shown and stealing starts. If any condition fails, the flag is still set and the
		/// callback runs without a charge.
		/// </summary>
		public virtual void ChargeForService(Sims3.Gameplay.Autonomy.Callback callbackOnCompletion)
		{
			int cost = CostTotal();
			if (cost > 0 && Lot.EffectiveHousehold != null && !mbHasCharged && Lot.EffectiveHousehold.IsActive)
			{
				if (Lot.EffectiveHousehold.FamilyFunds < cost)
				{
					string messageKey = NotEnoughFundsMessage();
					if (messageKey != null)
					{
						string message = Sims3.Gameplay.Utilities.Localization.LocalizeString(messageKey, new object[0]);
						Sims3.UI.StyledNotification.Format format = new Sims3.UI.StyledNotification.Format(message, Sims3.UI.StyledNotification.NotificationStyle.kSystemMessage);
						Sims3.UI.StyledNotification.Show(format);
					}
					mNumStealAttempts = 0;
					mObjectsFailedToSteal = new System.Collections.Generic.List<Sims3.Gameplay.Abstracts.GameObject>();
					mCallbackOnStealCompletion = callbackOnCompletion;
					// Pushed at High priority. A successful steal calls the stored completion
					// callback, and a failure goes to StealFailed.
					base.ForceSituationSpecificInteraction(Worker, Worker, new ServiceNPCSteal.Definition(this), null, mCallbackOnStealCompletion, StealFailed, new Sims3.Gameplay.Interactions.InteractionPriority(Sims3.Gameplay.Interactions.InteractionPriorityLevel.High));
					return;
				}
				Lot.EffectiveHousehold.ModifyFamilyFunds(-cost);
			}
			mbHasCharged = true;
			if (callbackOnCompletion != null)
			{
				callbackOnCompletion(Worker, 0f);
			}
		}

		public void NPCLeavingMessage(Sims3.Gameplay.Services.LeavingReason reason)
		{
			NPCLeavingMessage(reason, CostTotal());
		}

		/// <summary>
		/// Skipped if a message was already shown, if costToCharge is 0 or less, if there is no
		/// household, or if an active household exists that is not the lot's household. When no
		/// household is active at all, the message is still shown.
		/// </summary>
		public void NPCLeavingMessage(Sims3.Gameplay.Services.LeavingReason reason, int costToCharge)
		{
			if (mbTriggeredLeavingMessage || costToCharge <= 0 || Lot.EffectiveHousehold == null || (Sims3.Gameplay.CAS.Household.ActiveHousehold != null && Lot.EffectiveHousehold != Sims3.Gameplay.CAS.Household.ActiveHousehold))
			{
				return;
			}
			mbTriggeredLeavingMessage = true;
			string message;
			switch (reason)
			{
			case Sims3.Gameplay.Services.LeavingReason.NPCSelfTerminated:
				message = Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Services/ServiceQuit:Butler", new object[0]);
				break;
			case Sims3.Gameplay.Services.LeavingReason.NPCDismissed:
				message = Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Services/Dismissed:NPC", new object[] { costToCharge });
				break;
			case Sims3.Gameplay.Services.LeavingReason.NPCFired:
				message = Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Services/Fired:NPC", new object[] { costToCharge });
				break;
			default:
				message = Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Services/ServiceDone:NPC", new object[] { costToCharge });
				break;
			}
			// Shown as the worker speaking, attached to the worker's object id.
			Sims3.UI.StyledNotification.Format format = new Sims3.UI.StyledNotification.Format(message, Worker.ObjectId, Sims3.UI.StyledNotification.NotificationStyle.kSimTalking);
			Sims3.UI.StyledNotification.Show(format);
		}

		/// <summary>
		/// Sleep(0) yields before deciding. Retries are pushed without the High priority of the
		/// first attempt. Once the count reaches 3, the stored completion callback runs with the
		/// failing sim.
		/// </summary>
		private void StealFailed(Sims3.Gameplay.Actors.Sim sim, float x)
		{
			Sims3.SimIFace.Simulator.Sleep(0u);
			if (mNumStealAttempts >= kMaxStealAttempts)
			{
				if (mCallbackOnStealCompletion != null)
				{
					mCallbackOnStealCompletion(sim, x);
				}
			}
			else
			{
				base.ForceSituationSpecificInteraction(Worker, Worker, new ServiceNPCSteal.Definition(this), null, mCallbackOnStealCompletion, StealFailed);
			}
		}

		public virtual string NotEnoughFundsMessage()
		{
			return null;
		}

		/// <summary>
		/// Only the worker's deletion ends the situation; other participants being deleted are
		/// ignored.
		/// </summary>
		protected override void OnParticipantDeleted(Sims3.Gameplay.Actors.Sim participant)
		{
			if (participant == Worker)
			{
				Exit();
			}
		}

		/// <summary>
		/// True only when the sim has a service situation that is neither socializing nor past its
		/// leaving message.
		/// </summary>
		public static bool IsSimOnJob(Sims3.Gameplay.Actors.Sim sim)
		{
			ServiceSituation situation = FindServiceSituationInvolving(sim);
			return situation != null && !situation.IsSocializing && !situation.mbTriggeredLeavingMessage;
		}

		/// <summary>
		/// Called from RouteToLot.Init, including each retry. The alarm counts in minutes, not
		/// hours.
		/// </summary>
		public virtual void OnServiceStarting()
		{
			mbServiceStarted = true;
			mAlarmShowSim = AlarmManager.AddAlarm(kMinutesUntilNPCAppears, Sims3.Gameplay.Utilities.TimeUnit.Minutes, MakeServiceSimVisible, "Make Service Sim Visible after already coming", Sims3.Gameplay.Utilities.AlarmType.DeleteOnReset, Worker);
		}

		/// <summary>
		/// Unhides the worker, lowers the disabled-autonomy count, enables socials and fades the
		/// worker in. This is the point where the worker appears on the lot.
		/// </summary>
		protected void MakeServiceSimVisible()
		{
			Worker.SetHiddenFlags(Sims3.SimIFace.HiddenFlags.Nothing);
			Worker.Autonomy.DecrementAutonomyDisabled();
			Worker.EnableSocialsOnSim();
			Worker.FadeIn(false);
		}

		/// <summary>
		/// Base cleanup runs first. Then the worker's flags, role and Service link are cleared and
		/// the show alarm is removed. The worker is disposed of only when it is still alive and
		/// belongs to a service NPC household. With no virtual lot home it is reset and faded out;
		/// otherwise it is sent home. The game-state transition runs last, and then both the
		/// behavior and the static reason are reset.
		/// </summary>
		protected override void CleanUp()
		{
			base.CleanUp();
			Worker.SimDescription.ClearSpecialFlags();
			Worker.RemoveRole(this);
			Worker.Service = null;
			AlarmManager.RemoveAlarm(mAlarmShowSim);
			if (mDestroyWorkerOnExit && !Worker.HasBeenDestroyed && Worker.Household != null && Worker.Household.IsServiceNpcHousehold)
			{
				if (Worker.SimDescription.VirtualLotHome == null)
				{
					Worker.ResetParentingHierarchy(true);
					Worker.FadeOut(false, true);
				}
				else
				{
					Sims3.Gameplay.Actors.Sim.MakeSimGoHome(Worker, false);
				}
			}
			if (mDestroyCarOnExit && Car != null)
			{
				Car.Destroy();
			}
			switch (mCleanupBehavior)
			{
			case ServiceCleanupBehavior.GameEntry:
				// In a travel-based world, returning to the home world is queued as a one-shot
				// task. Otherwise play flow starts only if no state change is already pending.
				if (Sims3.SimIFace.GameUtils.IsAnyTravelBasedWorld())
				{
					Sims3.SimIFace.Simulator.AddObject(new OneShotFunctionTask(GameStates.UpdateTelemetryAndTriggerTravelBackToHomeWorld));
				}
				else if (!GameStates.HasPendingState())
				{
					GameStates.TransitionToPlayFlow();
				}
				break;
			case ServiceCleanupBehavior.MainMenu:
				GameStates.TransitionToLeaveInWorld();
				break;
			}
			mCleanupBehavior = ServiceCleanupBehavior.None;
			sGotoFamilySelectionReason = FamilySelectionReason.NoGo;
		}

		/// <summary>
		/// Returns the first ServiceSituation in the sim's situation list. It returns null for a
		/// null sim, a missing Autonomy or SituationComponent, or when no service situation is
		/// found.
		/// </summary>
		public static Sims3.Gameplay.Services.ServiceSituation FindServiceSituationInvolving(Sims3.Gameplay.Actors.Sim actor)
		{
			if (actor != null && actor.Autonomy != null && actor.Autonomy.SituationComponent != null)
			{
				foreach (Sims3.Gameplay.Autonomy.Situation situation in actor.Autonomy.SituationComponent.Situations)
				{
					ServiceSituation serviceSituation = situation as ServiceSituation;
					if (serviceSituation != null)
					{
						return serviceSituation;
					}
				}
			}
			return null;
		}

		public static void SetToSocializingState(Sims3.Gameplay.Actors.Sim actor)
		{
			ServiceSituation situation = FindServiceSituationInvolving(actor);
			if (situation != null)
			{
				situation.IsSocializing = true;
				situation.SetToSocializing();
			}
		}

		/// <summary>
		/// Returns true whenever a situation is found, even though the base SetToLeave does
		/// nothing.
		/// </summary>
		public static bool SetToLeavingState(Sims3.Gameplay.Actors.Sim actor)
		{
			ServiceSituation situation = FindServiceSituationInvolving(actor);
			if (situation != null)
			{
				situation.SetToLeave();
				return true;
			}
			return false;
		}

		public static void Fire(Sims3.Gameplay.Actors.Sim serviceSim, Sims3.Gameplay.Actors.Sim firer)
		{
			ServiceSituation situation = FindServiceSituationInvolving(serviceSim);
			if (situation != null)
			{
				situation.SetToFire(serviceSim, firer);
			}
		}

		/// <summary>
		/// Order matters: the job-done message and charge come before EndService. The null callback
		/// means nothing continues after the charge.
		/// </summary>
		public virtual void SetToSocializing()
		{
			NPCLeavingMessage(Sims3.Gameplay.Services.LeavingReason.NPCJobDone);
			ChargeForService(null);
			EndService();
		}

		public virtual void SetToLeave()
		{
		}

		/// <summary>
		/// The base version only sends the kServiceNPCFired event, with the firer as actor and the
		/// service Sim as target.
		/// </summary>
		public virtual void SetToFire(Sims3.Gameplay.Actors.Sim serviceSim, Sims3.Gameplay.Actors.Sim firer)
		{
			Sims3.Gameplay.EventSystem.EventTracker.SendEvent(Sims3.Gameplay.EventSystem.EventTypeId.kServiceNPCFired, firer, serviceSim);
		}

		/// <summary>
		/// Creates the car on first use and caches it in mCar. The Car setter can supply one in
		/// advance.
		/// </summary>
		protected Sims3.Gameplay.Objects.Vehicles.CarService GetCar()
		{
			if (mCar == null)
			{
				mCar = CreateServiceCar();
			}
			return mCar;
		}

		protected virtual Sims3.Gameplay.Objects.Vehicles.CarService CreateServiceCar()
		{
			return Sims3.Gameplay.Objects.Vehicles.CarNpcManager.Singleton.CreateServiceCar(Service.ServiceType);
		}

		/// <summary>
		/// A world lot gets no route and no callback. Immediate places the worker inside the lot,
		/// then walks with GoToLot. Resort or FakeMetaAutonomy workers on a lot with towers exit a
		/// random tower. Grouped workers share one car, provided one of them is teen or above. A
		/// lone worker who is teen or above drives, and anyone else walks.
		/// </summary>
		protected void DoRouteToLot(Sims3.Gameplay.Autonomy.Callback callbackOnStart, Sims3.Gameplay.Autonomy.Callback callbackOnCompletion, Sims3.Gameplay.Autonomy.Callback callbackOnFailure, float routeTime)
		{
			if (Lot.IsWorldLot)
			{
				return;
			}
			if (Immediate)
			{
				Sims3.SimIFace.Vector3 pointInside = Sims3.SimIFace.World.LotGetPtInside(Lot.LotId);
				Sims3.SimIFace.World.FindGoodLocationParams locationParams = new Sims3.SimIFace.World.FindGoodLocationParams(pointInside);
				locationParams.PlacementCheckFunc = IsGoodSpawnPoint;
				// Placement tries three ways in turn: first with the default constraints and the
				// routability check, then with no boolean constraints, and finally at the lot's
				// first corner.
				if (!GlobalFunctions.PlaceAtGoodLocation(Worker, locationParams, false))
				{
					locationParams.BooleanConstraints = Sims3.SimIFace.FindGoodLocationBooleans.None;
					if (!GlobalFunctions.PlaceAtGoodLocation(Worker, locationParams, true))
					{
						Worker.SetPosition(Lot.Corners[0]);
					}
				}
				base.ForceSituationSpecificInteraction(Lot, Worker, Sims3.Gameplay.Core.GoToLot.Singleton, callbackOnStart, callbackOnCompletion, callbackOnFailure);
				return;
			}
			if (Sims3.Gameplay.Controllers.ResortManager.IsResortWorker(Worker) || Worker.Service is FakeMetaAutonomy)
			{
				Sims3.Gameplay.Controllers.IResortTower[] towers = Lot.GetObjects<Sims3.Gameplay.Controllers.IResortTower>();
				if (towers.Length > 0)
				{
					Sims3.Gameplay.Controllers.IResortTower tower = Sims3.Gameplay.Core.RandomUtil.GetRandomObjectFromList<Sims3.Gameplay.Controllers.IResortTower>(towers);
					base.ForceSituationSpecificInteraction((Sims3.Gameplay.Interfaces.IGameObject)tower, Worker, tower.GetExitTowerDefinition(), callbackOnStart, callbackOnCompletion, callbackOnFailure);
					return;
				}
			}
			System.Collections.Generic.List<Sims3.Gameplay.Actors.Sim> assignedSims = Service.GetSimsAssignedToLot(Lot);
			if (assignedSims != null && assignedSims.Count > 1 && Service.ShouldMultipleWorkersRouteTogether)
			{
				bool hasDriver = false;
				foreach (Sims3.Gameplay.Actors.Sim assignedSim in assignedSims)
				{
					Sims3.Gameplay.Interactions.InteractionInstance head = assignedSim.InteractionQueue.GetHeadInteraction();
					if (head != null && head.InteractionDefinition is Sims3.Gameplay.Core.DriveToLotInServiceCar.Definition)
					{
						// Another assigned Sim already has a service-car drive at the head of its
						// queue, so nothing is pushed for this worker and none of its callbacks
						// run.
						return;
					}
					if (assignedSim.SimDescription.TeenOrAbove)
					{
						hasDriver = true;
					}
				}
				if (hasDriver)
				{
					// The worker fades in only when it has no VirtualLotHome. The full
					// assignedSims list is passed so that the car carries the group.
					bool fadeIn = Worker.SimDescription.VirtualLotHome == null;
					base.ForceSituationSpecificInteraction(Lot, Worker, new Sims3.Gameplay.Core.DriveToLotInServiceCar.Definition(GetCar(), fadeIn, true, true, assignedSims, routeTime), callbackOnStart, callbackOnCompletion, callbackOnFailure);
					return;
				}
				base.ForceSituationSpecificInteraction(Lot, Worker, Sims3.Gameplay.Core.GoToLot.Singleton, callbackOnStart, callbackOnCompletion, callbackOnFailure);
				return;
			}
			if (Worker.SimDescription.TeenOrAbove)
			{
				bool fadeIn = Worker.SimDescription.VirtualLotHome == null;
				base.ForceSituationSpecificInteraction(Lot, Worker, new Sims3.Gameplay.Core.DriveToLotInServiceCar.Definition(GetCar(), fadeIn, true, true, null, routeTime), callbackOnStart, callbackOnCompletion, callbackOnFailure);
				return;
			}
			base.ForceSituationSpecificInteraction(Lot, Worker, Sims3.Gameplay.Core.GoToLot.Singleton, callbackOnStart, callbackOnCompletion, callbackOnFailure);
		}

		/// <summary>
		/// Used as the PlacementCheckFunc for Immediate placement. The angle is ignored.
		/// </summary>
		public bool IsGoodSpawnPoint(float posX, float posY, float posZ, float absAngle)
		{
			return Worker.IsPointInLotSafelyRoutable(Lot, new Sims3.SimIFace.Vector3(posX, posY, posZ));
		}

		/// <summary>
		/// Acts only on a world lot with a worker who is teen or above. In every other case nothing
		/// is pushed and no callback runs.
		/// </summary>
		protected void DoRouteToWorldPosition(Sims3.SimIFace.Vector3 position, Sims3.Gameplay.Autonomy.Callback callbackOnStart, Sims3.Gameplay.Autonomy.Callback callbackOnCompletion, Sims3.Gameplay.Autonomy.Callback callbackOnFailure)
		{
			if (Lot.IsWorldLot && Worker.SimDescription.TeenOrAbove)
			{
				base.ForceSituationSpecificInteraction(Lot, Worker, new Sims3.Gameplay.Core.DriveToWorldLotPositionInServiceCar.Definition(GetCar(), position), callbackOnStart, callbackOnCompletion, callbackOnFailure);
			}
		}
	}
}
