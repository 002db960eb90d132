/*
 * Runs the police service NPC as a single shared instance: Create builds it, re-fixes a loaded
 * one, or tears it down when the current world does not allow police. Requests come in through the
 * base Service's MakeServiceRequest. NeedsAssignment lets a lot get an officer only when police
 * were requested there and none is assigned yet. InternalCreateSituation then builds a
 * PoliceSituation and tells it whether a burglar is active on the lot. CurfewCheck rolls a chance
 * for each unsupervised teen of the active household to call police to that teen's lot. The
 * tunables are exposed through static read-only properties.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using Sims3.UI;
using Sims3.Gameplay.Routing;
using Queries = Sims3.Gameplay.Queries;

namespace Sims3.Gameplay.Services
{
	public class Police : Service
	{
		public Police() 
			: base()
		{
			// The constructor stores itself as the shared instance, which is why Create can
			// discard the result of new Police().
			sPolice = this;
		}

		const string sLocalizationKey = "Gameplay/Services/Police";

		private static string LocalizeString(string name, params object[] parameters) 
		{
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}

		[Tunable]
		static Service.ServiceTuning kServiceTuning = new Service.ServiceTuning(1, 100, true, false, false);

		//Policeman Tunables
		[Tunable, TunableComment("Length of time (in hours) that policeman waits before leaving the lot, after his work is done")]
		static float kDelayBeforeLeaving = 0.5f;
		[Tunable, TunableComment("Should be between 0 and 1. The amount to skew the chance the policeman will win a fight with a burglar.")]
		static float kPoliceFightModifier = 0.35f;
		[Tunable, TunableComment("The max number of rooms the policeman will 'search' when looking for the burglar.")]
		static int kMaxNumRooms = 5;
		[Tunable, TunableComment("The reward in simoleans that the sim gets for defeating a burglar.")]
		static int kRewardAmount = 250;
		[Tunable, TunableComment("The delay in sim minutes before the police follows the burglar " +
			"to his car after arresting him.")]
		static int kFollowDelay = 4;
		[Tunable, TunableComment("DESIGNER NOTE: If you tune this to 3 or above - talk to the nearest friendly GPE! GPE NOTE: In case the Fight social fails all the time, a high value for this tunable will cause a stack overflow. Description: The max number of fight failures before the policeman gives up and leaves. Positive int. Initial GPE Default: 2.")]
		public static int kMaxNumFightFailures = 2;

		//Policeman Curfew tweaks
        [Tunable, TunableComment("How often in sim minutes we do a curfew check where we may spawn a police officer to round up the hooligans.")]
		static int kTimeBetweenCurfewChecks = 30; //Sim minutes
		[Tunable, TunableComment("The chance a police officer will spawn during the tunable time (kTimeBetweenCurfewChecks) period for a rebellious Sim. Range: [0,1]")]
		static float kChanceOfPoliceSpawnAfterCurfewRebellious = 0.1f; //0 to 1 - chance to spawn event
		[Tunable, TunableComment("The chance a police officer will spawn during the tunable time (kTimeBetweenCurfewChecks) period. Range: [0,1]")]
		static float kChanceOfPoliceSpawnAfterCurfew = 0.3f; //0 to 1 - chance to spawn event
		[Tunable, TunableComment("The max distance the police will try to round up teens when he is called to the world lot.")]
		static float kDistanceToGetTeensOnWorldLot = 10f; //meters
		[Tunable, TunableComment("Extra time (in hours) to wait before leaving if the service NPC is socialized with.")]
		static float kExtraWaitTimeAfterSocializing = 0.5f; //hours

		//Burglar Tuning
		[Tunable, TunableComment("Time in sim minutes it takes for the police to get to your lot when there is a burglar.")]
		public static float kPoliceDriveTime = 5; //Sim Minutes

		/// <summary>
		/// Shared instance returned by Instance. It is null until Create runs in a valid world and
		/// again after DestroyPolice.
		/// </summary>
		private static Police sPolice;

		#region Construction / Destruction / Loading
		public static void Create()
		{
			//Make sure all methods regarding the Police are in seperate methods to allow for specific saves to disable the Police 
			//being loaded/processed on saves deemed incompatible or outside of the Police service's area/saves that should never instantiate the Police Service
			if (ServiceNPCSpecifications.ValidForCurrentWorld(ServiceType.Police))
			{
				// Only build a new service when none exists, so a second instance never replaces
				// the first.
				if (sPolice == null)
				{
					new Police();
				}
				else
				{
					// An instance already exists, so it is fixed up in place instead of being
					// recreated.
					sPolice.PostLoadFixup();
				}
			}
			else
			{
				// Police are not valid for this world, so any existing instance is destroyed.
				DestroyPolice();
			}
		}

		public static void Destroy()
		{
			DestroyPolice();
		}

		static void DestroyPolice()
		{
			// The instance is passed to Service.Destroy before the field is cleared. Clearing it
			// makes Instance return null, so CurfewCheck stops requesting officers.
			Service.Destroy(sPolice);
			sPolice = null;
		}
		#endregion

		#region Client Interface
		public static Police Instance
		{
			get { return sPolice; }
		}

		public override ServiceType ServiceType
		{
			get { return ServiceType.Police; }
		}

		protected override bool NeedsAssignment(Lot lot)
		{
			// This prevents a second officer being sent to a lot that already has one assigned,
			// even if another request arrives.
			return IsServiceRequested(lot) && !IsAnySimAssignedToLot(lot);
		}

		protected override ServiceSituation InternalCreateSituation(Lot assignedLot, Sim createdSim, int cost,
																	ObjectGuid requestingSim)
		{
			bool burglarDetected = false;
			bool lotOwnerWasBurglarized = false;

			//Check and see if there is a burglar
			Burglar burglar = Burglar.Instance;
			if (burglar != null)
			{
				// A burglar counts only if the burglar service exists and has a sim active on this
				// same lot.
				burglarDetected = burglar.IsAnySimActiveOnLot(assignedLot);
			}

			if (!burglarDetected)
			{
				// Checked only when no burglar was found. The flag is set when an active sim with
				// a household exists and that household does not own the assigned lot as its
				// residence.
				if (Sim.ActiveActor != null &&
					Sim.ActiveActor.Household != null && !Sim.ActiveActor.HouseholdOwnsResidentialLot(assignedLot))
				{
					lotOwnerWasBurglarized = true;
				}
			}

			// Each situation gets its own police service car from the car manager.
			CarService service = CarNpcManager.Singleton.CreateServiceCar(ServiceType.Police);
			return new PoliceSituation(this, assignedLot, createdSim, cost, burglarDetected,
									   lotOwnerWasBurglarized, service, requestingSim);
		}

		protected override void SetServiceNPCProperties(SimDescription simDescription)
		{
			// The officer's motives do not decay while on the job, so the officer needs no
			// self-care.
			simDescription.MotivesDontDecay = true;

			simDescription.CanBeKilledOnJob = false;
			simDescription.Marryable = true;
			simDescription.Contactable = true;
		}

		protected override void SetTraits(SimDescription simDescription)
		{
			List<TraitNames> randomTraitNames = new List<TraitNames>(
				new TraitNames[] { TraitNames.Brave, TraitNames.Clumsy, TraitNames.Lucky, TraitNames.Handy });

			// Picks how many random traits to give, at least one and bounded by the four
			// candidates.
			int numRandomTraits = RandomUtil.GetInt(1, randomTraitNames.Count);
			for (int i = 0; i < numRandomTraits; i++)
			{
				TraitNames trait = RandomUtil.GetRandomObjectFromList(randomTraitNames);
				simDescription.TraitManager.AddElement(trait);
				// Removing each chosen trait keeps the same trait from being drawn twice.
				randomTraitNames.Remove(trait);
			}

			// Every officer gets this hidden trait, whatever random traits were picked.
			simDescription.TraitManager.AddHiddenElement(TraitNames.CanApprehendBurglar);
		}

		public override string GetServiceTopic(Sim serviceSim)
		{
			PoliceSituation service = ServiceSituation.FindServiceSituationInvolving(serviceSim) as PoliceSituation;
			// A topic is offered only while the officer's situation is in its
			// HangAroundBeforeLeaving child state; otherwise null is returned.
			if (service.Child is PoliceSituation.HangAroundBeforeLeaving)
			{
				return "Police Service";
			}
			return null;
		}

		protected override bool CanSimBeAssignedToLot(SimDescription simDescription, Lot lot)
		{
			//any policeman can arrest a burglar!
			return true;
		}

		public override bool CanRequestServiceFromPhone(Lot lot)
		{
			// Base-camp lots cannot phone for police, even when the base checks pass.
			return base.CanRequestServiceFromPhone(lot) && !lot.IsBaseCampLotType;
		}

		public static void CurfewCheck() 
		{
			// Without an active sim and household there are no teens to check.
			if (Sim.ActiveActor == null || Sim.ActiveActor.Household == null) return;
			//Check to see if any young sims are out and about (are walking)

			foreach (Sim sim in Sim.ActiveActor.Household.Sims)
			{
				if (sim.SimDescription.Age == CASAgeGenderFlags.Teen)
				{
					if (!sim.IsSupervised()) //Just ignore supervised teens
					{
						// Teens with a routing parent, meaning inside an object, are skipped.
						if (sim.RoutingComponent.RoutingParent == null)  //If this sim is not in an object, 
						{
							Police policeInst = Police.Instance;
							if (policeInst != null)
							{
								// Rebellious teens use their own chance. With the defaults a check
								// spawns an officer 10% of the time for a rebellious teen and 30%
								// otherwise.
								float chanceToSpawn = (sim.HasTrait(TraitNames.Rebellious))
														  ? Police.kChanceOfPoliceSpawnAfterCurfewRebellious
														  : Police.kChanceOfPoliceSpawnAfterCurfew;

								// All three must hold: the roll succeeds, no officer is already
								// active on the teen's current lot, and the teen is not already
								// being caught. This keeps duplicate officers from piling onto one
								// teen.
								if (RandomUtil.RandomChance01(chanceToSpawn) && !policeInst.IsAnySimActiveOnLot(sim.LotCurrent)
									&& !PoliceSituation.IsTeenBeingCaught(sim))
								{ //chance to spawn cop	
									// The request targets the teen's current lot and carries the
									// teen's ObjectId.
									policeInst.MakeServiceRequest(sim.LotCurrent, true, sim.ObjectId);
								}
							}
						}
					}
				}
			}
		}

		protected override Service.ServiceTuning Tuning
		{
			get { return kServiceTuning; }
		}
		#endregion

		#region kTunables
		public static int PoliceFine
		{
			// The fine is the cost field of kServiceTuning, not a separate tunable.
			get { return kServiceTuning.kCost; }
		}

		public static float DelayBeforeLeaving
		{
			get { return kDelayBeforeLeaving; }
		}

		public static float PoliceFightModifier
		{
			get { return kPoliceFightModifier; }
		}

		public static int MaxNumRooms
		{
			get { return kMaxNumRooms; }
		}

		public static int RewardAmount
		{
			get { return kRewardAmount; }
		}

		public static int FollowDelay
		{
			get { return kFollowDelay; }
		}
		 

	    public static int TimeBetweenCurfewChecks
		{ 
			get { return kTimeBetweenCurfewChecks; }
		}

		public static float ChanceOfPoliceSpawnAfterCurfewRebellious
		{
            get { return kChanceOfPoliceSpawnAfterCurfewRebellious; }
		}
		 
		
		public static float ChanceOfPoliceSpawnAfterCurfew 
		{
            get { return kChanceOfPoliceSpawnAfterCurfew; }
		}
		
		public static float DistanceToGetTeensOnWorldLot 
		{
		    get { return kDistanceToGetTeensOnWorldLot; }
		}
		
		public static float ExtraWaitTimeAfterSocializing
		{
			get { return kExtraWaitTimeAfterSocializing; }
		}
		#endregion kTunables

	}
}
