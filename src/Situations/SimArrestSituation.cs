/*
 * Runs a police arrest as a chain of child states on a root situation. A free cop from the police
 * service pool drives to the lot of the rabbit hole holding the target sim and arrests them there.
 * The cop then takes them in a service car to a randomly chosen police station and drives away.
 * Each state's Init forces one high-priority interaction, and that interaction's callbacks pick
 * the next state or exit. The states and the two nested interactions share the cop, car, station
 * and target through the parent's public fields, so the first state must fill the station and car
 * before later states read them.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.ActorSystems;
namespace Sims3.Gameplay.Situations
{
	public class SimArrestSituation : RootSituation
	{
		/// <summary>
		/// Target of the arrest, set at creation; ThrowInJail later queues the station's go-to-jail
		/// interaction on this sim.
		/// </summary>
		public Sim SimToArrest;

		/// <summary>
		/// Rabbit hole holding the target; its lot is the cop's destination, and its ActorsUsingMe
		/// list decides whether the arrest is attempted.
		/// </summary>
		public RabbitHole SimsLocation;

		/// <summary>
		/// Filled in CreateCopAndRoute, either with a sim that already exists for the pooled
		/// description or with one spawned at its home lot; deleting this sim ends the situation.
		/// </summary>
		public Sim Cop;
		/// <summary>
		/// Created in the first state and destroyed in Dispose, so the car does not outlive the
		/// situation.
		/// </summary>
		public CarService CopCar;

		/// <summary>
		/// Picked at random from all police stations in the first state; ThrowInJail uses it as an
		/// interaction target and GetInPoliceCar casts it to RabbitHole.
		/// </summary>
		public IPoliceStation Station;

		#region RootSituation
		private SimArrestSituation()
		{ }

		private SimArrestSituation(Lot lot, Sim simToArrest, RabbitHole rabbitHole)
			:
			base(lot)
		{
			this.SimToArrest = simToArrest;
			this.SimsLocation = rabbitHole;

			// Entering the first state here means Create alone starts the arrest, with no further
			// call needed.
			SetState(new CreateCopAndRoute(this));
		}

		public static SimArrestSituation Create(Lot lot, Sim simToArrest, RabbitHole simsLocation)
		{
			return new SimArrestSituation(lot, simToArrest, simsLocation);
		}

		/// <summary>
		/// Gathers every pool description the police service has not already assigned and returns
		/// one at random. It returns null when the service is missing or every member is assigned;
		/// a pool of three with two assigned always yields the remaining one.
		/// </summary>
		public static SimDescription CreateNewCopFromPool()
		{
			List<SimDescription> list = new List<SimDescription>();
			Police instance = Police.Instance;
			if (instance != null)
			{
				foreach (SimDescription sim in instance.Pool)
				{
					if (!Police.Instance.IsServiceAssigned(sim))
					{
						list.Add(sim);
					}
				}
			}
			if (list.Count > 0)
			{
				return RandomUtil.GetRandomObjectFromList<SimDescription>(list);
			}
			return null;
		}

		/// <summary>
		/// Only the cop's deletion ends the situation, since every state drives the cop.
		/// </summary>
		protected override void OnParticipantDeleted(Sim participant)
		{
			if (participant == Cop)
			{
				Exit();
			}
		}

		/// <summary>
		/// The car field is cleared after destruction, so a second Dispose skips it.
		/// </summary>
		public override void Dispose()
		{
			if (CopCar != null)
			{
				CopCar.Destroy();
				CopCar = null;
			}
			base.Dispose();
		}

		#region Scopes

		private class CreateCopAndRoute : ChildSituation<SimArrestSituation>
		{
			protected CreateCopAndRoute()
			{ }

			public CreateCopAndRoute(SimArrestSituation parent)
				: base(parent)
			{ }

			public override void Init(SimArrestSituation parent)
			{

				IPoliceStation[] allStations = Queries.GetObjects<IPoliceStation>();
				// With no station the arrest has nowhere to end, so the situation exits before any
				// cop or car is created.
				if (allStations.Length == 0)
				{
					Exit();
					return;
				}
				else
				{
					IPoliceStation station = RandomUtil.GetRandomObjectFromList<IPoliceStation>(allStations);
					parent.Station = station;
				}
				SimDescription copDescription = CreateNewCopFromPool();

				if (copDescription == null)
				{
					Exit();
					return;
				}
				// A live sim for the description is reused and re-dressed; otherwise one is
				// spawned at its home lot, in its first police outfit when it has one.
				if (copDescription.CreatedSim != null)
				{
					parent.Cop = copDescription.CreatedSim;
					parent.Cop.SwitchToOutfitWithoutSpin(OutfitCategories.Police);
				}
				else
				{
					SimOutfit outfit = copDescription.GetOutfit(OutfitCategories.Police, 0);
					if (outfit == null)
					{
						parent.Cop = copDescription.Instantiate(copDescription.LotHome);
					}
					else
					{
						parent.Cop = copDescription.Instantiate(copDescription.LotHome, outfit.Key);
					}
				}

				// The car must exist before the drive is forced, because GoToCulpritsLocation
				// returns false when CopCar is null.
				parent.CopCar = CarNpcManager.Singleton.CreateServiceCar(ServiceType.Police);
				// The cop is both actor and target; the destination comes from the situation held
				// in the definition.
				ForceSituationSpecificInteraction(parent.Cop, parent.Cop, new GoToCulpritsLocation.Definition(this.Parent), null, OnCompletion, OnFailure, new InteractionPriority(InteractionPriorityLevel.High));
			}

			private void OnCompletion(Sim actor, float x)
			{
				Parent.SetState(new MakeArrest(Parent));
			}

			private void OnFailure(Sim actor, float x)
			{
				Exit();
			}
		}

		private class MakeArrest : ChildSituation<SimArrestSituation>
		{
			protected MakeArrest()
			{ }

			public MakeArrest(SimArrestSituation parent)
				: base(parent)
			{ }

			public override void Init(SimArrestSituation parent)
			{
				Sim cop = parent.Cop;
				RabbitHole lotIgor = parent.SimsLocation;

				// Run is requested here and released in both callbacks, so either outcome undoes
				// it.
				RequestWalkStyle(cop, Sim.WalkStyle.Run);

				InteractionDefinition arrest = new RabbitHole.ArrestSimInRabbitHole.Definition(parent, true);

				// The arrest is attempted only while the target is still inside the rabbit hole;
				// otherwise the cop goes straight to driving away.
				if (lotIgor.ActorsUsingMe.Contains(Parent.SimToArrest))
				{
					ForceSituationSpecificInteraction(lotIgor, cop, arrest, null, ArrestFinished, ArrestFailure, new InteractionPriority(InteractionPriorityLevel.High));
				}
				else
				{
					Parent.SetState(new RideOffIntoTheSunset(Parent));
				}
			}

			private void ArrestFinished(Sim actor, float x)
			{
				UnrequestWalkStyle(actor, Sim.WalkStyle.Run);

				Parent.SetState(new GetCulpritInCar(Parent));
			}

			private void ArrestFailure(Sim actor, float x)
			{
				UnrequestWalkStyle(actor, Sim.WalkStyle.Run);

				Parent.SetState(new RideOffIntoTheSunset(Parent));
			}
		}

		private class GetCulpritInCar : ChildSituation<SimArrestSituation>
		{
			protected GetCulpritInCar()
			{ }

			public GetCulpritInCar(SimArrestSituation parent)
				: base(parent)
			{ }

			public override void Init(SimArrestSituation parent)
			{
				// The car is the target; GetInPoliceCar's Run branches on whether its actor is the
				// target sim.
				ForceSituationSpecificInteraction(Parent.CopCar, Parent.Cop, new GetInPoliceCar.Definition(Parent), null, OnCompletion, OnFailure, new InteractionPriority(InteractionPriorityLevel.High));
			}

			private void OnCompletion(Sim actor, float x)
			{
				Parent.SetState(new ThrowInJail(Parent));
			}

			private void OnFailure(Sim actor, float x)
			{
				// Failure here exits at once instead of going through RideOffIntoTheSunset, unlike
				// MakeArrest and ThrowInJail.
				Exit();
			}
		}

		private class ThrowInJail : ChildSituation<SimArrestSituation>
		{
			protected ThrowInJail()
			{ }

			public ThrowInJail(SimArrestSituation parent)
				: base(parent)
			{ }

			public override void Init(SimArrestSituation parent)
			{
				Sim sim = parent.SimToArrest;
				Sim cop = parent.Cop;
				CarService copCar = parent.CopCar;
				IPoliceStation station = parent.Station;

				InteractionDefinition goToJail = station.GetGoToJailDefinition();
				InteractionInstance thrownInJail = goToJail.CreateInstance(station, sim,
			                                                           new InteractionPriority(InteractionPriorityLevel.High), false, false);
				// The target's current interaction is marked as canceled by script while the jail
				// interaction is placed next in its queue.
				sim.AddExitReason(ExitReason.CanceledByScript);
				sim.InteractionQueue.AddNext(thrownInJail);

				// The cop leaves the car before being sent into the station with an
				// ArrestSimInRabbitHole built with false rather than true.
				copCar.GetOut(cop);
				InteractionDefinition arrest = new RabbitHole.ArrestSimInRabbitHole.Definition(parent, false);
				ForceSituationSpecificInteraction(station as IGameObject, cop, arrest, null, OnCompletion, OnFailure, new InteractionPriority(InteractionPriorityLevel.High));
			}

			private void OnCompletion(Sim actor, float x)
			{
				Parent.SetState(new RideOffIntoTheSunset(Parent));
			}

			private void OnFailure(Sim actor, float x)
			{
				Parent.SetState(new RideOffIntoTheSunset(Parent));
			}
		}

		private class RideOffIntoTheSunset : ChildSituation<SimArrestSituation>
		{
			protected RideOffIntoTheSunset()
			{ }

			public RideOffIntoTheSunset(SimArrestSituation parent)
				: base(parent)
			{ }

			public override void Init(SimArrestSituation parent)
			{
				// Both callbacks exit, so this is the last state whether the drive succeeds or
				// fails.
				ForceSituationSpecificInteraction(parent.Lot, parent.Cop, new DriveAwayInServiceCar.Definition(parent.CopCar), null, ExitSituation, ExitSituation);
			}

			private void ExitSituation(Sim actor, float x)
			{
				Exit();
			}
		}
		#endregion
		#endregion

		#region Policing Interactions

		/// <summary>
		/// Make the sim travel to the culprit's location in a police car and then get out.
		/// </summary>
		public sealed class GoToCulpritsLocation : Interaction<Sim, IGameObject>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// Drives the cop in the situation's car to the lot of the target's rabbit hole,
			/// passing 10 and true to the timed drive, then gets the cop out. It returns false when
			/// the car is missing or the drive does not succeed.
			/// </summary>
			protected override bool Run()
			{
				GoToCulpritsLocation.Definition definition = InteractionDefinition as GoToCulpritsLocation.Definition;

				Sim cop = definition.arrestSituation.Cop;
				CarService copCar = definition.arrestSituation.CopCar;

				Lot thugHome = definition.arrestSituation.SimsLocation.LotCurrent;

				if (copCar == null || !CarNpcManager.Singleton.DriveToLotInServiceCarWithinTime(copCar, cop, thugHome, 10, true))
				{
					return false;
				}
				copCar.GetOut(cop);
				return true;
			}

			[DoesntRequireTuning]
			public sealed class Definition : InteractionDefinition<Sim, IGameObject, GoToCulpritsLocation>
			{
				public SimArrestSituation arrestSituation;

				public Definition()
				{ }

				public Definition(SimArrestSituation situation)
				{
					this.arrestSituation = situation;
				}

				protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
				{
					// Returned as a raw string, not looked up through Localization as
					// GetInPoliceCar's name is.
					return "PickUpCulprit";
				}

				protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
		}

		/// <summary>
		/// Get in the police car.
		/// </summary>
		public sealed class GetInPoliceCar : Interaction<Sim, IGameObject>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			public override void ConfigureInteraction()
			{
				// The player cannot cancel this interaction.
				CancellableByPlayer = false;
			}

			protected override bool Run()
			{
				GetInPoliceCar.Definition definition = InteractionDefinition as GetInPoliceCar.Definition;
				SimArrestSituation sit = definition.ArrestSituation;

				CarService copCar = sit.CopCar;
				Sim thug = sit.SimToArrest;

				// One interaction serves both riders. The target routes into the car with false
				// and, if that succeeds, gets PoliceSituation's Wait pushed as a continuation. Any
				// other actor routes in with true and drives to the station's lot.
				if (Actor == thug)
				{
					Actor.PopCanePostureIfNecessary();
					if (copCar.RouteToAndGetIn(thug, false))
					{
						InteractionInstance wait = PoliceSituation.Wait.Singleton.CreateInstance(thug, thug,
				                                                           new InteractionPriority(InteractionPriorityLevel.High), false, false);
						thug.InteractionQueue.PushAsContinuation(wait, true);
					}
				}
				else
				{
					copCar.RouteToAndGetIn(sit.Cop, true);
					// The station is cast to RabbitHole to reach its proxy's lot as the
					// destination.
					RabbitHole station = sit.Station as RabbitHole;
					CarNpcManager.Singleton.DriveToLotInCar(copCar, sit.Cop, station.RabbitHoleProxy.LotCurrent, false);
				}
				// Returns true even when getting in or driving does not succeed.
				return true;
			}

			[DoesntRequireTuning]
			public sealed class Definition : InteractionDefinition<Sim, IGameObject, GetInPoliceCar>
			{
				public SimArrestSituation ArrestSituation;

				public Definition()
				{ }

				public Definition(SimArrestSituation situation)
				{
					ArrestSituation = situation;
				}

				protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
				{
					return Localization.LocalizeString(a.IsFemale, "Gameplay/Objects/RabbitHoles/PoliceStation/GoToJail:InteractionName", new object[0x0]);
				}

				protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
		}
		#endregion
	}
}
