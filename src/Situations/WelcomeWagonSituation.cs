using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.Situations
{
	public class WelcomeWagonSituation : RootSituation
	{
		[Tunable]
		[TunableComment("The length of time, in Sim hours, from startup until the wagon arrives")]
		static float TimeUntilWagonArrives = 3f;

		[Tunable]
		[TunableComment("The minumum number of Sims that make up a Welcome Wagon")]
		static int kMinumumNumberOfWagoners = 2;

		[Tunable]
		[TunableComment("The maximum number of Sims that make up a Welcome Wagon")]
		static int kMaximumNumberOfWagoners = 3;

		[Tunable]
		[TunableComment("The amount of time, in Sim hours, after which the welcome wagon gives up")]
		static float kMaximumWaitTime = 2f;

		[Tunable]
		[TunableComment("The maximum radius to consider when finding suitable neighbors")]
		static float kMaximumNeighborRadius = 150f;

		[TunableComment("Range:  0 - 5  Description:  The maximum celebrity level for Sims participating in the Welcome Wagon")]
		[Tunable]
		static int kMaximumCelebrityLevel = 2;

		public static bool IsEnabled = true;

		/// <summary>
		/// (so we don’t need to guard against NULL Sims when saving)
		/// </summary>
		public List<Sim> Wagon = new List<Sim>();

		public bool mbSomeoneRangDoorbell;

		private WelcomeWagonSituation()
		{
		}

		/// <summary>
		/// We cannot create these from another class!
		/// </summary>
		/// <param name="lot"></param>
		private WelcomeWagonSituation(Lot lot)
			: base(lot)
		{
			// Every new wagon begins in WaitToStart; Create is the only way to reach this
			// constructor.
			SetState(new WaitToStart(this));
		}

		/// <summary>
		/// Factory method to advertise the welcome wagon on the parent lot.
		/// </summary>
		/// <param name="lot">The parent lot</param>
		public static WelcomeWagonSituation Create(Lot lot)
		{
			// Only one welcome wagon runs at a time. The first one found is exited before a new
			// one is made, even if the new one ends up disabled.
			foreach (Situation situation in Situation.sAllSituations)
			{
				if (situation is WelcomeWagonSituation)
				{
					situation.Exit();
					break;
				}
			}

			// With the wagon disabled or in edit-in-game mode, any old wagon is still exited and
			// null is returned.
			if (IsEnabled && !Sims3.SimIFace.Environment.HasEditInGameModeSwitch)
			{
				return new WelcomeWagonSituation(lot);
			}

			return null;
		}

		public override void PostLoad()
		{
			// The index moves forward only when nothing is removed, so two nulls next to each
			// other are both dropped.
			for (int i = 0; i < Wagon.Count; )
			{
				if (Wagon[i] == null)
				{
					Wagon.RemoveAt(i);
				}
				else
				{
					i++;
				}
			}
			base.PostLoad();
		}

		protected override void OnParticipantDeleted(Sim participant)
		{
			if (Wagon.Contains(participant))
			{
				// Members get meta autonomy back as they leave, so a deleted Sim is not left
				// locked out of it.
				if (participant != null && participant.Autonomy != null)
				{
					participant.Autonomy.AllowedToRunMetaAutonomy = true;
				}

				Wagon.Remove(participant);

				// Losing the last member ends the whole situation. Losing fewer leaves the wagon
				// running, even if it drops below the minimum size.
				if (Wagon.Count == 0)
				{
					Exit();
				}
			}
		}

		protected override void CleanUp()
		{
			foreach (Sim sim in Wagon)
			{
				// There is an initial race condition when the situation is created
				// during sim instantiation.  If the wagon arrives before the sims 
				// object has been initialized, it will have a null Autonomy object.
				// so let's just leave them in this state, and do it again here to 
				// make sure we clean that up properly.
				if (sim != null && sim.Autonomy != null)
				{
					sim.Autonomy.AllowedToRunMetaAutonomy = true;
				}
			}

			base.CleanUp();
		}

		public class WaitToStart : ChildSituation<WelcomeWagonSituation>
		{
			/// <summary>
			/// An alarm to fire when the TimeUntilWagonArrives passes from startup
			/// </summary>
			private AlarmHandle mAlarmHandle;

			protected WaitToStart()
			{
			}

			public WaitToStart(WelcomeWagonSituation parent)
				: base(parent)
			{
			}

			public override void Init(WelcomeWagonSituation parent)
			{
				// This sim world apparently needs time to load in.  If we create the alarm
				// from the situation create method, it will not work, so we use the
				// same time span from the world start and set the alarm here in
				// the WaitToStart state
				mAlarmHandle = AlarmManager.AddAlarm(WelcomeWagonSituation.TimeUntilWagonArrives,
					TimeUnit.Hours, Start, "Start WelcomeWagon", AlarmType.AlwaysPersisted,
					Sim.ActiveActor);
			}

			protected override void CleanUp()
			{
				// Removing the alarm stops Start from firing after this state has been left.
				AlarmManager.RemoveAlarm(mAlarmHandle);
				base.CleanUp();
			}

			/// <summary>
			/// Start preparing the wagon
			/// </summary>
			private void Start()
			{
				// parent is the welcome wagon situation object
				Parent.SetState(new Prepare(Parent));
			}
		}

		private class Prepare : ChildSituation<WelcomeWagonSituation>
		{
			private Abstracts.Door mFrontDoor;

			protected Prepare()
			{
			}

			public Prepare(WelcomeWagonSituation parent)
				: base(parent)
			{
			}

			public override void Init(WelcomeWagonSituation parent)
			{
				base.Init(parent);

				List<Lot> allNeighbors = LotManager.LotsWithinRadialRange(parent.Lot.PositionXZ, kMaximumNeighborRadius);

				List<Sim> possibleWagoners = new List<Sim>();

				// Find all of the Sims in all neighboring lots
				// that are adults, at home, and not involved in any other
				// situations that might rule out them participating in 
				// the welcome wagon.
				int maximumCount = RandomUtil.GetInt(kMinumumNumberOfWagoners, kMaximumNumberOfWagoners);

				foreach (Lot neighbor in allNeighbors)
				{
					// The player's home lot and the active lot are skipped, so visitors always
					// come from other homes.
					if (neighbor.IsResidentialLot &&
						(neighbor.Household != null) &&
						!neighbor.IsPlayerHomeLot &&
						!neighbor.IsActive)
					{
						foreach (Sim sim in neighbor.Household.Sims)
						{
							if (sim.SimDescription.YoungAdultOrAbove &&
								sim.IsAtHome &&
								!sim.IsSimInSituationWhichRulesOutMetaAutonomy &&
								sim.SimDescription.CelebrityLevel <= kMaximumCelebrityLevel)
							{
								possibleWagoners.Add(sim);
							}
						}
					}
				}

				// Each pick is removed from the pool, so no Sim is added twice. The loop stops
				// early if the pool runs out.
				while (parent.Wagon.Count < maximumCount && possibleWagoners.Count > 0)
				{
					Sim selectedWagoner = RandomUtil.GetRandomObjectFromList(possibleWagoners);
					possibleWagoners.Remove(selectedWagoner);
					parent.Wagon.Add(selectedWagoner);
				}

				// Too few candidates cancels the visit, rather than sending a smaller group than
				// the minimum.
				if (parent.Wagon.Count < kMinumumNumberOfWagoners)
				{
					Exit();
					return;
				}

				foreach (Sim sim in parent.Wagon)
				{
					// Meta autonomy is turned off so the visitors are not pulled into other
					// situations on the way. CleanUp and OnParticipantDeleted turn it back on.
					sim.Autonomy.AllowedToRunMetaAutonomy = false;

					ForceSituationSpecificInteraction(
						parent.Lot,
						sim,
						WelcomeWagonVisitLot.WelcomeWagonSingleton,
						null,
					// When the sim arrives, make sure that the lot is in the proper state
					// and determine if we should activate the Wait State yet.
						OnSimRoutedToLot,
						OnRouteFailure,
						new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior));
				}
			}

			/// <summary>
			/// Create a LeaderGoHereWith interaction for the welcome wagon object
			/// </summary>
			/// <returns></returns>
			private InteractionInstance CreateWelcomeWagonInteractionInstance()
			{
				Route route = null;

				List<Sim> followers = new List<Sim>(Parent.Wagon);
				// Wagon[0] leads and the rest follow, so this assumes the wagon is not empty.
				followers.RemoveAt(0);

				if (!Parent.Lot.RouteToFrontDoor(
					Parent.Wagon[0],
					Sim.MinDistanceFromDoorWhenVisiting,
					Sim.MaxDistanceFromDoorWhenVisiting,
					ref mFrontDoor,
					true,
					ref route,
					false))
				{
					// A null result means no route to the front door could be planned.
					return null;
				}

				LeaderGoHereWith interaction = CreateSituationSpecificInteraction(
					Terrain.Singleton,
					Parent.Wagon[0],
					LeaderGoHereWith.Singleton,
					new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior),
					null,
					// This callback works fine as well...
					OnSimRoutedToLot,
					OnRouteFailure) as LeaderGoHereWith;

				interaction.SetOwner(Parent.Wagon[0]);
				interaction.SetRouteToFollow(route);
				interaction.SetFollowers(followers);

				return interaction;
			}

			private void OnSimRoutedToLot(Sim actor, float x)
			{
				// The first Sim to arrive moves the situation to Wait, so the wait timer starts
				// from the earliest arrival.
				Parent.SetState(new Wait(Parent));
			}

			private void OnRouteFailure(Sim actor, float x)
			{
			}
		}

		private class Wait : ChildSituation<WelcomeWagonSituation>
		{
			private AlarmHandle mWaitAlarm;

			protected Wait()
			{
			}

			public Wait(WelcomeWagonSituation parent)
				: base(parent)
			{
			}

			public override void Init(WelcomeWagonSituation parent)
			{
				base.Init(parent);

				// After kMaximumWaitTime (2 hours by default) the visitors give up.
				mWaitAlarm = AlarmManager.AddAlarm(kMaximumWaitTime, TimeUnit.Hours, OnWaitTimeOver, "Welcome Wagon Wait", AlarmType.AlwaysPersisted, this);
			}

			private void OnWaitTimeOver()
			{
				// iterate over a copy of the wagon list, so we can modify the original
				List<Sim> wagon = new List<Sim>(Parent.Wagon);

				foreach (Sim wagoner in wagon)
				{
					// Only visitors still on the lot and not yet greeted are sent home. The ones
					// who were greeted stay.
					if (wagoner.Household != null &&
					     wagoner.IsGreetedOnLot(Parent.Lot) == false && 
						 wagoner.LotCurrent == Parent.Lot)
					{
						// this call ends the route and removes the situation specific interaction
						Sim.MakeSimGoHome(wagoner, false);
					}
				}

				Exit();
			}

			protected override void CleanUp()
			{
				// Removing the alarm stops OnWaitTimeOver from firing after this state has ended.
				AlarmManager.RemoveAlarm(mWaitAlarm);
				base.CleanUp();
			}
		}

		public class WelcomeWagonVisitLot : VisitLot
		{
			public static readonly InteractionDefinition WelcomeWagonSingleton = new WelcomeWagonDefinition();
			public static readonly InteractionDefinition WelcomeWagonNoBellSingleton = new WelcomeWagonDefinition(false);

			/// <summary>
			/// Definition that creates a <see cref="WelcomeWagonVisitLot"/> instance.
			/// </summary>
			[DoesntRequireTuning]
			public class WelcomeWagonDefinition : VisitLot.Definition
			{

				public WelcomeWagonDefinition()
					: base()
				{
				}

				public WelcomeWagonDefinition(bool bRingBell)
				{
					bRingDoorbell = bRingBell;
				}

				protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
				{
					InteractionInstance instance = new WelcomeWagonVisitLot();
					instance.Init(ref parameters);

					return instance;
				}
			}

			/// <summary>
			/// The visitors stand 1 to 2 units from the mailbox.
			/// </summary>
			private const int kMinDistanceFromMailbox = 1;
			private const int kMaxDistanceFromMailbox = 2;

			protected override bool Run()
			{
				Sim actor = Actor;

				Route r = null;

				if (!Target.RouteToMailbox(
					Actor,
					kMinDistanceFromMailbox,
					kMaxDistanceFromMailbox,
					ref r,
					false))
				{
					// The mailbox is blocked, but we still want
					// them to get to the lot.
					r = actor.CreateRoute();
					// If the mailbox can't be reached, the Sim is still routed onto the lot, so
					// the visit can go ahead.
					Target.PlanToLot(r);
				}

				BeginCommodityUpdates();

				bool success = actor.DoRoute(r);

				EndCommodityUpdates(success);

				WelcomeWagonSituation situation = null;

				// The first WelcomeWagonSituation is used; Create keeps at most one alive.
				foreach (Situation s in Situation.sAllSituations)
				{
					if (s is WelcomeWagonSituation)
					{
						situation = s as WelcomeWagonSituation;
						break;
					}
				}

				bool isActorAtDeliveryLot = actor.LotCurrent == Target;

				if (situation != null)
				{
					if (isActorAtDeliveryLot)
					{
						// do we want this in the script?   probably not, but this is where it was posted (yuck!)
						SimArrivedAtLot(null);

						// The first visitor to arrive runs the base visit, which rings the
						// doorbell and shows one notification. The flag stops later visitors from
						// doing either again.
						if (!situation.mbSomeoneRangDoorbell)
						{
							situation.mbSomeoneRangDoorbell = true;
							base.Run();

							// The notification is shown only when there is a selectable active Sim
							// to see it.
							if (Sim.ActiveActor != null && Sim.ActiveActor.IsSelectable)
							{
								string formatString = Localization.LocalizeString("Gameplay/Core/Lot:WelcomeWagonTNS", new object[0]);
								StyledNotification.Format format = new StyledNotification.Format(formatString, StyledNotification.NotificationStyle.kSystemMessage);
								StyledNotification.Show(format, "w_home");
							}
						}
						else
						{
							// I think we really want the current front door, because the sim is traveling to it
							Door argFrontDoor = null;
							Route argRoute = null;
							bool rezFrontDoor = Target.RouteToFrontDoor(
								Actor,
								Sim.MinStandBackFromDoorDistance,
								Sim.MaxStandBackFromDoorDistance,
								ref argFrontDoor,
								true,
								ref argRoute,
								true);

							// Later visitors only turn to face the front door, and only when a
							// door was found.
							if (rezFrontDoor && argFrontDoor != null)
							{
								Actor.RouteTurnToFace(argFrontDoor.Position);
							}
						}
					}
				}

				// We don't delay resetting the TimeOfLastVisit because other 
				// sims might visit after this sim, and we don't want them to try
				// visiting too.
				Target.TimeOfLastVisit = SimClock.CurrentTime();

				// The return value reports whether this Sim actually reached the lot, whatever
				// happened with the doorbell.
				return isActorAtDeliveryLot;
			}
		}
	}
}
