/*
 * Borrows NPCs from other services' pools and, within a daytime window, sends up to
 * kMaxNumAssignedSims of them to a random community venue through a FakeMetaAutonomySituation.
 * FindAssignment chooses the lot, and the situation's constructor picks the first child state. The
 * children then move from routing to hanging around or a rabbit hole, and on to Leave or an Exit.
 * AssignOwnership grows the pool; once it passes kMaxPoolSize, the Sims with the weakest
 * relationships are culled into the static mToDestroy queue. Simulate disposes at most one queued
 * Sim per tick, and Destroy drains the whole queue before releasing the singleton.
 */
using System; using System.Collections.Generic; using System.Text;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Services
{
	internal class FakeMetaAutonomy : Service
	{
		/// <summary>
		/// Orders cull candidates by ascending relationship score and breaks ties by
		/// SimDescriptionId, so two different Sims never compare equal; SortedList rejects
		/// duplicate keys, and this tie-break lets equal scores sit side by side.
		/// </summary>
		struct SimRecord : IComparable<SimRecord>
		{
			public SimDescription Sim;
			public float Score;

			public SimRecord(SimDescription sim, float score)
			{
				Sim = sim;
				Score = score;
			}

			/// <summary>
			/// Example: scores 5 and 40 give -1, so 5 comes first; two records both scoring 12 with
			/// ids 3 and 7 put id 3 first. Only the same score with the same id returns 0.
			/// </summary>
			public int CompareTo(SimRecord other)
			{
				if (Score < other.Score)
				{
					return -1;
				}
				else if (Score > other.Score)
				{
					return 1;
				}

				if (Sim.SimDescriptionId < other.Sim.SimDescriptionId)
				{
					return -1;
				}
				else if (Sim.SimDescriptionId > other.Sim.SimDescriptionId)
				{
					return 1;
				}
				return 0;
			}

			public override string ToString()
			{
				return Sim + " / " + Score;
			}
		}

		/// <summary>
		/// Culled Sims wait here until ProcessDisposeQueue handles them; the attribute marks the
		/// list for persistence with the game's static state.
		/// </summary>
		[PersistableStatic]
		private static List<SimDescription> mToDestroy = new List<SimDescription>();

		static FakeMetaAutonomy sFakeMetaAutonomy;

		Service.ServiceTuning mServiceTuning = new Service.ServiceTuning(int.MaxValue, 0, false, true, false);

		[Tunable, TunableComment("Max num assigned NPCs at once running fake meta-autonomy")]
		static int kMaxNumAssignedSims = 1;

		/// <summary>
		/// CullLeastSignificantSims runs once the pool count passes this value, e.g. on the 21st
		/// Sim with default tuning.
		/// </summary>
		[Tunable, TunableComment("Maximum retired NPCs in the fake meta-autonomy pool")]
		static int kMaxPoolSize = 20;

		[Tunable, TunableComment("Total retired NPCs in the fake meta-autonomy pool after culling")]
		static int kTargetPoolSize = 15;

		[Tunable, TunableComment("Multiplier on relationships with active Sims when culling")]
		static float kActiveRelationshipMultiplier = 10;

		[Tunable, TunableComment("Bonus for significant relationship states")]
		static float kSignificantRelationshipBonus = 30;

		/// <summary>
		/// FindAssignment checks both this bound and kEndTime inclusively against SimClock.Hours24.
		/// </summary>
		[Tunable, TunableComment("Time in hours when fake meta-autonomy starts")]
		static int kStartTime = 9;

		[Tunable, TunableComment("Time in hours at which fake meta-autonomy ends")]
		static int kEndTime = 18;

		/// <summary>
		/// This bound and kMaxHangOutTime go to a Gaussian random draw for the HangAroundAtLot
		/// alarm.
		/// </summary>
		[Tunable, TunableComment("Min time (in hours) NPC sims will hang out at venues during FakeMetaAutonomy")]
		static float kMinHangOutTime = 1.5f;

		[Tunable, TunableComment("Max time (in hours) NPC sims will hang out at venues during FakeMetaAutonomy")]
		static float kMaxHangOutTime = 2.5f;

		public FakeMetaAutonomy()
		{
			sFakeMetaAutonomy = this;
		}

		/// <summary>
		/// The first call constructs the service, which registers itself in its constructor; any
		/// later call while the instance exists runs PostLoadFixup on it instead.
		/// </summary>
		public static void Create()
		{
			if (sFakeMetaAutonomy == null)
			{
				new FakeMetaAutonomy();
			}
			else
			{
				sFakeMetaAutonomy.PostLoadFixup();
			}
		}

		/// <summary>
		/// ProcessDisposeQueue removes at most one entry per call, so the loop repeats until the
		/// queue is empty; the singleton is then nulled so the next Create builds a new one.
		/// </summary>
		public static void Destroy()
		{
			while (mToDestroy.Count > 0)
			{
				ProcessDisposeQueue();
			}

			Destroy(sFakeMetaAutonomy);
			sFakeMetaAutonomy = null;
		}

		public static FakeMetaAutonomy Instance
		{
			get
			{
				return sFakeMetaAutonomy;
			}
		}

		public override void Simulate()
		{
			ProcessDisposeQueue();
			base.Simulate();
		}

		public override ServiceType ServiceType
		{
			get
			{
				return ServiceType.FakeMetaAutonomy;
			}
		}

		/// <summary>
		/// A Sim already in the pool is not added twice; the cull runs whenever the count is above
		/// kMaxPoolSize after the add.
		/// </summary>
		public void AssignOwnership(SimDescription sim)
		{
			if (!mPool.Contains(sim))
			{
				AddSimToPool(sim);
			}

			if (mPool.Count > kMaxPoolSize)
			{
				CullLeastSignificantSims();
			}
		}

		/// <summary>
		/// Sums, over all of a candidate's relationships, the absolute Liking plus
		/// kSignificantRelationshipBonus for friends, romance or enemies, times
		/// kActiveRelationshipMultiplier when the other Sim is in the active household; the lowest
		/// totals are queued for disposal. Example: an enemy at Liking -40 in the active household
		/// adds (40 + 30) × 10 = 700, while a plain acquaintance elsewhere at Liking 20 adds 20.
		/// </summary>
		void CullLeastSignificantSims()
		{
			List<SimDescription> sims = FindRemovalCandadites();
			// The limit is tested against removable candidates, not the whole pool, so a pool
			// whose extra Sims are instantiated or shared with other services stays as it is.
			if (sims.Count <= kMaxPoolSize)
			{
				return;
			}

			// Example: 23 candidates with a target of 15 remove the 8 lowest-scoring Sims.
			int numToRemove = sims.Count - kTargetPoolSize;
			if (numToRemove <= 0)
			{
				return;
			}

			Household active = Household.ActiveHousehold;
			SortedList<SimRecord, bool> scores = new SortedList<SimRecord, bool>();
			foreach (SimDescription sim in sims)
			{
				float score = 0;

				Relationship[] relationships = Relationship.GetRelationships(sim);
				foreach (Relationship relationship in relationships)
				{
					// The absolute value makes strong dislike weigh as much as strong liking.
					float relationshipScore = Math.Abs(relationship.LTR.Liking);
					if (relationship.AreFriendsOrRomantic() || relationship.AreEnemies())
					{
						relationshipScore += kSignificantRelationshipBonus;
					}

					SimDescription other = relationship.GetOtherSimDescription(sim);
					// The multiplier is applied after the bonus, so the bonus is multiplied too.
					if (other.Household == active)
					{
						relationshipScore *= kActiveRelationshipMultiplier;
					}

					score += relationshipScore;
				}

				scores.Add(new SimRecord(sim, score), true);
			}

			// Keys iterate in ascending order, so the weakest-connected Sims go first; they leave
			// the pool now but are disposed later from mToDestroy.
			foreach (SimRecord record in scores.Keys)
			{
				mPool.Remove(record.Sim);
				mToDestroy.Add(record.Sim);

				if (--numToRemove <= 0)
				{
					break;
				}
			}

		}

		/// <summary>
		/// First strips duplicate entries from mPool, then returns the pooled Sims that have no
		/// instantiated Sim and appear in no other service's pool.
		/// </summary>
		List<SimDescription> FindRemovalCandadites()
		{
			for (int a = 0; a < (mPool.Count - 1); a++)
			{
				// Walking b down from the end means RemoveAt(b) only shifts entries that were
				// already compared with a.
				for (int b = mPool.Count - 1; b > a; b--)
				{
					if (mPool[a] == mPool[b])
					{
						mPool.RemoveAt(b);
					}
				}
			}

			List<SimDescription> results = new List<SimDescription>();
			foreach (SimDescription sim in mPool)
			{
				// Sims currently in the world are never candidates, and a Sim still in another
				// service's pool is kept out of the results because culling disposes it.
				if (sim.CreatedSim == null)
				{
					bool foundInOtherPool = false;
					foreach (Service service in Services.AllServices)
					{
						if (service.ServiceType != ServiceType.FakeMetaAutonomy)
						{
							foreach (SimDescription otherSim in service.Pool)
							{
								if (sim == otherSim)
								{
									foundInOtherPool = true;
									break;
								}
							}

							if (foundInOtherPool)
							{
								break;
							}
						}
					}

					if (!foundInOtherPool)
					{
						results.Add(sim);
					}
				}
			}

			return results;
		}

		/// <summary>
		/// Returns true when another service has the Sim assigned and holds it in its pool;
		/// otherwise it keeps only Sims whose household exists and is a service NPC household.
		/// </summary>
		protected override bool ShouldSimBeRemovedFromService(SimDescription sim)
		{
			foreach (Service service in Services.AllServices)
			{
				if (service != this)
				{
					if (service.IsServiceAssigned(sim))
					{
						foreach (SimDescription otherSim in service.Pool)
						{
							if (otherSim == sim)
							{
								return true;
							}
						}
					}
				}
			}

			return ((sim.Household == null) || (!sim.Household.IsServiceNpcHousehold));
		}

		/// <summary>
		/// Instead of generating a Sim, picks one at random from other services' pools. It skips
		/// GrimReaper pools, Sims already here, Sims their own service has assigned, and ghosts,
		/// and returns null when nothing qualifies.
		/// </summary>
		protected override SimDescription CreateNewNPCForPool(Lot lot)
		{
			List<SimDescription> availableNPCs = new List<SimDescription>();
			foreach (Service service in Services.AllServices)
			{
				if (!(service is GrimReaper))
				{
					foreach (SimDescription available in service.Pool)
					{
						if (!mPool.Contains(available))
						{
							if (!service.IsServiceAssigned(available))
							{
								if (!available.IsGhost)
								{
									availableNPCs.Add(available);
								}
							}
						}
					}
				}
			}

			if (availableNPCs.Count > 0)
			{
				return RandomUtil.GetRandomObjectFromList(availableNPCs);
			}

			return null;
		}

		/// <summary>
		/// Lets the service that originally created the Sim apply its own setup, then marks the Sim
		/// as not fireable.
		/// </summary>
		public override void UpdateCreatedSim(Sim sim)
		{
			sim.SimDescription.CreatedByService.UpdateCreatedSim(sim);
			sim.CanBeFired = false;
		}

		/// <summary>
		/// Returns false outside the hour window, when kMaxNumAssignedSims Sims are already out, or
		/// when no venue qualifies; otherwise it picks a venue at random and hands it to the base
		/// FindAssignmentOnLot.
		/// </summary>
		protected override bool FindAssignment(ref ServiceSituation situation, ref Lot assignedLot, ref Sim createdSim)
		{
			// This boils down to "During the day Sims may or may not decide to do work-like things"
			if ((SimClock.Hours24 >= kStartTime) && (SimClock.Hours24 <= kEndTime))
			{
				if (NumAssignedSims < kMaxNumAssignedSims)
				{
					// Find all community lots that have active meta-autonomy RabbitHoles
					List<Lot> venueLots = new List<Lot>();

					foreach (Lot lot in LotManager.AllLots)
					{
						// World lots are skipped, and a park is added only when no qualifying
						// rabbit hole added it already, so each lot appears in venueLots at most
						// once.
						if (!lot.IsWorldLot)
						{
							if (lot.IsCommunityLot)
							{
								bool hasMetaAutonomyRabbitHole = false;

								foreach (RabbitHole rabbitHole in lot.GetObjects<RabbitHole>())
								{
									foreach (Autonomy.InteractionObjectPair pair in rabbitHole.Interactions)
									{
										if (pair.InteractionDefinition is IMetaRabbitHoleInteraction)
										{
											hasMetaAutonomyRabbitHole = true;
											break;
										}
									}

									if (hasMetaAutonomyRabbitHole)
									{
										venueLots.Add(lot);

										// Once we confirmed one rabbit hole has meta-autonomy, we
										// don't need to consider the other RabbitHoles on the lot
										break;
									}
								}

								if (!hasMetaAutonomyRabbitHole)
								{
									// If we are on a park lot then just add this once even if there is no rabbitHole at all
									if (lot.IsParkVenueType)
									{
										venueLots.Add(lot);
									}
								}
							}
						}
					}

					if (venueLots.Count > 0)
					{
						Lot venueLot = RandomUtil.GetRandomObjectFromList(venueLots);
						return FindAssignmentOnLot(venueLot, ref situation, ref assignedLot, ref createdSim);
					}
				}
			}

			return false;
		}

		protected override bool NeedsAssignment(Lot lot)
		{
			// We've already done the filtering for eligible lots in FindAssignment(), so we do no more
			// filtering for the specific lot for which this method is called.

			return true;
		}

		/// <summary>
		/// Building the situation starts the Sim at once, since the constructor sets the first
		/// child state.
		/// </summary>
		protected override ServiceSituation InternalCreateSituation(Lot assignedLot, Sim createdSim, int cost, ObjectGuid requestingSim)
		{
			return new FakeMetaAutonomySituation(this, assignedLot, createdSim, cost);
		}

		public override string GetServiceTopic(Sim serviceSim)
		{
			return null;
		}

		protected override void SetServiceNPCProperties(SimDescription simDescription)
		{
			simDescription.ShowSocialsOnSim = true;
		}

		protected override void SetTraits(SimDescription simDescription)
		{
		}

		protected override ServiceTuning Tuning
		{
			get
			{
				return mServiceTuning;
			}
		}

		/// <summary>
		/// Takes the oldest queued Sim, detaches it from its household, marks it not contactable
		/// and disposes it, and only then drops it from the queue.
		/// </summary>
		private static void ProcessDisposeQueue()
		{
			if (mToDestroy.Count > 0)
			{
				SimDescription sim = mToDestroy[0];
				if (sim.Household != null)
				{
					sim.Household.Remove(sim);
				}
				sim.Contactable = false;
				sim.Dispose(true, false, true);
				mToDestroy.RemoveAt(0);
			}
		}

		#region Tunables
		public static float MinHangOutTime
		{
			get
			{
				return kMinHangOutTime;
			}
		}

		public static float MaxHangOutTime
		{
			get
			{
				return kMaxHangOutTime;
			}
		}
		#endregion
	}

	/// <summary>
	/// Drives one borrowed Sim through a venue visit; every child state ends in Leave or in an
	/// Exit.
	/// </summary>
	public class FakeMetaAutonomySituation : ServiceSituation
	{
		/// <summary>
		/// Only consulted on park lots; on other lots with a qualifying rabbit hole, the Sim always
		/// routes into one.
		/// </summary>
		[Tunable, TunableComment("Chance (0-1) that fake metaautonomy will go into  the rabbithole on a park instead of just hanging out")]
		static float kFakeAutonomyEnterRabbithole = 0.3f;

		public FakeMetaAutonomySituation()
		{
		}

		public FakeMetaAutonomySituation(Service service, Lot lot, Sim worker, int cost)
			: base(service, lot, worker, cost)
		{
			worker.AssignRole(this);
			// During this case we don't want anything decaying but the social need.  This
			// should keep Sims from making social but keep most other motives still.
			Worker.Autonomy.Motives.FreezeDecayEverythingExcept(CommodityKind.Social);

			// We don't want Socializing to be part of the version of autonomy
			// hacked by this service because the Sim is on vacation mode
			// NOTE: We have to disable meta-autonomy *before* OnServiceStarting() else
			// the Sim will exit the lot immediatedly.
			Worker.Autonomy.AllowedToRunMetaAutonomy = false;

			OnServiceStarting();

			// After the setup above, the first state is chosen. A 6x8 beach lot gets the generic
			// RouteToLot, which moves on to HangAroundAtLot. A non-park lot with a qualifying
			// rabbit hole gets RouteToRabbitHole. A park with one gets it with chance 0.3 by
			// default, else RouteToLot. Lots without one get RouteToLot.
			bool isPark = lot.IsParkVenueType;

			if (lot.CommercialLotSubType == CommercialLotSubType.kBeachLot_6x8)
			{
				SetState(new RouteToLot<FakeMetaAutonomySituation, HangAroundAtLot>(this));
			}
			else
			{
				if (lot.GetObjects<RabbitHole>(HasMetaAutonomyCheck).Count > 0)
				{
					if (!isPark || RandomUtil.RandomChance01(kFakeAutonomyEnterRabbithole))
					{
						SetState(new RouteToRabbitHole(this));
					}
					else
					{
						SetState(new RouteToLot(this));
					}
				}
				else
				{
					SetState(new RouteToLot(this));
				}
			}

			ScheduleSwitchWorkerToServiceOutfit();
		}

		/// <summary>
		/// Skips the switch when already leaving, so repeated calls do not restart the exit route.
		/// </summary>
		public override void EndService()
		{
			if (!(Child is FakeMetaAutonomySituation.Leave))
			{
				SetState(new FakeMetaAutonomySituation.Leave(this));
			}
		}

		/// <summary>
		/// Used as a GetObjects predicate by the constructor and RouteToRabbitHole; it applies the
		/// same test FindAssignment uses inline to qualify a lot.
		/// </summary>
		public bool HasMetaAutonomyCheck(RabbitHole rabbitHole)
		{
			foreach (Autonomy.InteractionObjectPair pair in rabbitHole.Interactions)
			{
				if (pair.InteractionDefinition is IMetaRabbitHoleInteraction)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Pushes VisitCommunityLot toward the situation's lot; arrival switches to
		/// HangAroundAtLot, and failure ends the situation.
		/// </summary>
		public class RouteToLot : ChildSituation<FakeMetaAutonomySituation>
		{
			private RouteToLot()
			{
			}

			public RouteToLot(FakeMetaAutonomySituation parent)
				: base(parent)
			{
			}

			public override void Init(FakeMetaAutonomySituation parent)
			{
				Sim sim = parent.Worker;
				if (Lot != null)
				{
					InteractionInstance interaction = CreateSituationSpecificInteraction(parent.Lot, sim,
						VisitCommunityLot.Singleton,
						sim.ForcePushPriority(), null,
						OnRoute, OnRouteFailed);
					interaction.SetPosturePrecondition(CommodityKind.Standing);
					ForceSituationSpecificInteraction(sim, interaction);
				}
			}

			private void OnRoute(Sim actor, float x)
			{
				// We end up here if the Sim ends up on the lot somewhere.
				Parent.SetState(new FakeMetaAutonomySituation.HangAroundAtLot(Parent));
			}

			private void OnRouteFailed(Sim actor, float x)
			{
				// We can't decide if not routing to a venue should stop the objective, so we
				// just end the situation and let metaautonomy pick something new for the Sim.
				Exit();
			}
		}

		/// <summary>
		/// Keeps the Sim on the lot until its alarm fires, then moves to Leave.
		/// </summary>
		public class HangAroundAtLot : ChildSituation<FakeMetaAutonomySituation>
		{
			AlarmHandle mHandle;

			private HangAroundAtLot()
			{
			}

			public HangAroundAtLot(FakeMetaAutonomySituation parent)
				: base(parent)
			{
			}

			public override void Init(FakeMetaAutonomySituation parent)
			{
				// With default tuning, drawn between 1.5 and 2.5 hours.
				float time = RandomUtil.RandomFloatGaussianDistribution(FakeMetaAutonomy.MinHangOutTime, FakeMetaAutonomy.MaxHangOutTime);
				mHandle = AlarmManager.AddAlarm(time, TimeUnit.Hours, TimeToLeave,
					"Time for fake meta-autonomy NPC to leave", AlarmType.AlwaysPersisted, Parent.Worker);
			}

			protected override void CleanUp()
			{
				// Removing the alarm here keeps TimeToLeave from firing after the state has
				// changed.
				AlarmManager.RemoveAlarm(mHandle);

				base.CleanUp();
			}

			/// <summary>
			/// Postponing re-arms the same handle, so CleanUp still removes the alarm whenever the
			/// state ends.
			/// </summary>
			private void TimeToLeave()
			{
				foreach (Situation situation in Parent.Worker.Autonomy.SituationComponent.Situations)
				{
					if (situation.ShouldPauseFakeMetaAutonomy)
					{
						// Sim is currently running something important, so check again in 18 minutes.
						AlarmManager.SetNewAlarmTime(mHandle, 0.3f, TimeUnit.Hours);
						return;
					}
				}

				Parent.SetState(new FakeMetaAutonomySituation.Leave(Parent));
			}
		}

		/// <summary>
		/// Pushes EnterAndExitRabbitHole on a random qualifying rabbit hole; success goes to Leave,
		/// and failure ends the situation.
		/// </summary>
		public class RouteToRabbitHole : ChildSituation<FakeMetaAutonomySituation>
		{
			RabbitHole ChosenRabbitHole;

			private RouteToRabbitHole()
			{
			}

			public RouteToRabbitHole(FakeMetaAutonomySituation parent)
				: base(parent)
			{
			}

			public override void Init(FakeMetaAutonomySituation parent)
			{
				Sim sim = parent.Worker;
				if (Lot != null)
				{
					List<RabbitHole> LotVenues = Lot.GetObjects<RabbitHole>(Parent.HasMetaAutonomyCheck);
					// With no qualifying rabbit hole, no interaction is pushed and this state does
					// not advance by itself.
					if (LotVenues.Count > 0)
					{
						int venuechoice = RandomUtil.GetInt(LotVenues.Count - 1);
						ChosenRabbitHole = LotVenues[venuechoice];

						InteractionInstance interaction = CreateSituationSpecificInteraction(ChosenRabbitHole, sim,
							RabbitHole.EnterAndExitRabbitHole.Singleton,
							sim.ForcePushPriority(), null,
							OnRoute, OnRouteFailed);
						interaction.SetPosturePrecondition(CommodityKind.Standing);
						ForceSituationSpecificInteraction(sim, interaction);
					}
				}
			}

			private void OnRoute(Sim actor, float x)
			{
				// If he gets all the way to his chosen spot, just leave
				Parent.SetState(new FakeMetaAutonomySituation.Leave(Parent));
			}

			private void OnRouteFailed(Sim actor, float x)
			{
				// We can't decide if not routing to a venue should stop the objective, so we
				// just end the situation and let meatautonomy pick something new for the Sim.
				Exit();
			}
		}

		/// <summary>
		/// Waits PizzaDelivery.ServiceLength hours on a persisted alarm, then moves to Leave;
		/// CleanUp removes the alarm.
		/// </summary>
		public class Waiting : ChildSituation<FakeMetaAutonomySituation>
		{
			AlarmHandle mHandle;

			private Waiting()
			{
			}

			public Waiting(FakeMetaAutonomySituation parent)
				: base(parent)
			{
			}

			public override void Init(FakeMetaAutonomySituation parent)
			{
				mHandle = AlarmManager.AddAlarm(PizzaDelivery.ServiceLength, TimeUnit.Hours, TimeToLeave,
					"Time for babysitter to leave", AlarmType.AlwaysPersisted, Parent.Worker);
			}

			protected override void CleanUp()
			{
				AlarmManager.RemoveAlarm(mHandle);

				base.CleanUp();
			}

			private void TimeToLeave()
			{
				Parent.SetState(new FakeMetaAutonomySituation.Leave(Parent));
			}
		}

		/// <summary>
		/// Enters a random resort tower on the lot if one exists. Otherwise it routes to a lot from
		/// FindLotForServiceNPCToDisappearInto, or exits at once if none is found. Arrival and
		/// failure both end the situation.
		/// </summary>
		public class Leave : ChildSituation<FakeMetaAutonomySituation>
		{
			public Leave()
			{
			}

			public Leave(FakeMetaAutonomySituation parent)
				: base(parent)
			{
			}

			public override void Init(FakeMetaAutonomySituation parent)
			{
				IResortTower[] venuesOnLot = Parent.Lot.GetObjects<IResortTower>();
				if (venuesOnLot.Length > 0)
				{
					IResortTower tower = RandomUtil.GetRandomObjectFromList(venuesOnLot);
					ForceSituationSpecificInteraction(tower, Parent.Worker, tower.GetEnterTowerDefinition(),
						null, OnRoute, OnRouteFailed);
				}
				else
				{
					Lot lot = Service.FindLotForServiceNPCToDisappearInto(Lot);
					if (lot != null)
					{
						ForceSituationSpecificInteraction(lot, parent.Worker, GoToLot.Singleton,
							null, OnRoute, OnRouteFailed);
					}
					else
					{
						Exit();
					}
				}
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
	}
}
