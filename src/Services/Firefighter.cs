/*
 * Runs the firefighter service NPC through one static instance and a per-lot table of
 * FirefighterInformation marked as persistable. Create builds or refreshes both, but only when the
 * world supports the service; otherwise it tears them down. MakeServiceRequest records who called
 * and whether a fire exists or has just been put out. NeedsAssignment then sets how many
 * firefighters to send from the lot's fire count. InternalCreateSituation gives each created NPC a
 * situation, and Create must run first, because the request and assignment paths read the table
 * without checking it for null.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;
using Sims3.UI.Hud;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Objects;
using OccupationNames = Sims3.Gameplay.Careers.OccupationNames;

namespace Sims3.Gameplay.Services
{
	public class Firefighter : Service
	{
		/// <summary>
		/// Set by the constructor and cleared by DestroyFirefighter, so Instance returns null
		/// before Create or after Destroy.
		/// </summary>
		private static Firefighter sFirefighter;

		/// <summary>
		/// One record per lot, keyed by LotId in sFirefighterDictionary and added on that lot's
		/// first active request.
		/// </summary>
		[Persistable]
		public class FirefighterInformation
		{
			/// <summary>
			/// Set by MakeServiceRequest to true when a fire exists on the lot now, or when the
			/// last fire went out within kFirePutOutLeewayTime hours.
			/// </summary>
			public bool ValidFirefighterRequest = false;
			public bool RainAssisted = false;
			/// <summary>
			/// Set on the first active request. It lets NeedsAssignment keep assigning firefighters
			/// even when IsServiceRequested returns false for the lot.
			/// </summary>
			public bool HasBeenRequestedOnce = false;
			public Sim SimThatRequestedService = null;
			public List<Sim> SimsThatAreBurning = new List<Sim>();
			public List<Sim> SimsThatAreBeingExtinguished = new List<Sim>();
			public List<Sim> FirefightersActiveOnLot = new List<Sim>();
			public bool KnownUnreachableFiresLeftOnLot = false;
			public DateAndTime LastFailTNSTimeStamp = new DateAndTime(0);
		}

		/// <summary>
		/// Null until Create runs and set back to null by DestroyFirefighter, which drops every
		/// lot's record.
		/// </summary>
		[PersistableStatic]
		public static Dictionary<ulong, FirefighterInformation> sFirefighterDictionary;

		public List<CommodityKind> ValidServiceMotives = new List<CommodityKind>();

		public static Firefighter Instance
		{
			get
			{
				return sFirefighter;
			}
		}

		/// <summary>
		/// The constructor registers itself as the static instance, which is why Create can discard
		/// the new object.
		/// </summary>
		public Firefighter()
		{
			sFirefighter = this;
		}

		/// <summary>
		/// When an instance already exists, PostLoadFixup runs instead of building a new one. An
		/// existing table is kept, so stored per-lot records carry over.
		/// </summary>
		public static void Create()
		{
			if (ServiceNPCSpecifications.ValidForCurrentWorld(ServiceType.Firefighter) == true)
			{
				if (sFirefighterDictionary == null)
				{
					sFirefighterDictionary = new Dictionary<ulong, FirefighterInformation>();
				}

				if (sFirefighter == null)
				{
					new Firefighter();
				}
				else
				{
					sFirefighter.PostLoadFixup();
				}
			}
			else
			{
				DestroyFirefighter();
			}
		}

		public static void Destroy()
		{
			DestroyFirefighter();
		}

		private static void DestroyFirefighter()
		{
			Service.Destroy(sFirefighter);
			sFirefighter = null;
			sFirefighterDictionary = null;
		}

		/// <summary>
		/// Divisor in NeedsAssignment. A value of zero turns off assignment entirely.
		/// </summary>
		[Tunable,
		TunableComment("Number of tiles that we think a Firefighter will extinguish. Positive integer. Higher number means lower number of Firefighters will appear.")]
		private static int kNumTilesPerFirefighter = 3;

		[Tunable]
		private static ServiceTuning kServiceTuning = new ServiceTuning(5, 500, true, false, false);

		protected override ServiceTuning Tuning
		{
			get { return kServiceTuning; }
		}

		/// <summary>
		/// The fine is the service's kCost tuning value, so changing the service cost also changes
		/// the false-call fine.
		/// </summary>
		public static int FineForFalseCall
		{
			get
			{
				return kServiceTuning.kCost;
			}
		}
		
		// Length of time (in hours) that repairman waits before leaving the lot, after his work is done. 0.5f
		[Tunable,
		TunableComment("Length of time (in hours) that repairman waits before leaving the lot, after his work is done. Default 0.5f")]
		private static float kDelayBeforeLeaving = 0.5f;
		public static float DelayBeforeLeaving
		{
			get { return kDelayBeforeLeaving; }
		}

		[Tunable,
		TunableComment("Extra time (in hours) to wait before leaving if the service NPC is socialized with.")]
		private static float kExtraWaitTimeAfterSocializing = 0.5f;
		public static float ExtraWaitTimeAfterSocializing
		{
			get { return kExtraWaitTimeAfterSocializing; }
		}

		[Tunable,
		TunableComment("Minimum amount of time (in ticks) in between displaying a 'Cannot reach burning object' TNS.  Default is 600 ticks.")]
		private static long kMinimumFailTNSDelayTime = 600;
		public static long MinimumFailTNSDelayTime
		{
			get { return kMinimumFailTNSDelayTime; }
		}

		[Tunable,
		TunableComment("Amount of time (in hours) to allow after a fire is put out and still have the service be free.  Default is half an hour.")]
		private static float kFirePutOutLeewayTime = 0.5f;
		public static float FirePutOutLeewayTime
		{
			get { return kFirePutOutLeewayTime; }
		}

		public override ServiceType ServiceType
		{
			get { return ServiceType.Firefighter; }
		}

		public override void UpdateCreatedSim(Sim sim)
		{
			sim.RequestWalkStyle(Sim.WalkStyle.FastRun);
		}

		/// <summary>
		/// Only lots with a record qualify. The required count is the fire count divided by
		/// kNumTilesPerFirefighter, rounded up: 7 fires with 3 tiles per firefighter gives
		/// ceil(2.33) = 3. The currentlyOnLot == 0 test sends one firefighter even when the fire
		/// count is 0. The pool size caps the total.
		/// </summary>
		protected override bool NeedsAssignment(Lot lot)
		{
			bool serviceRequested = IsServiceRequested(lot);
			FirefighterInformation firefighterInfo = null;
			if (sFirefighterDictionary.TryGetValue(lot.LotId, out firefighterInfo) == true)
			{
				if (serviceRequested || firefighterInfo.HasBeenRequestedOnce == true)
				{
					if (kNumTilesPerFirefighter != 0)
					{
						int requiredAmount = (int)System.Math.Ceiling((double)lot.FireManager.FireCount / kNumTilesPerFirefighter);
						int currentlyOnLot = NumSimsAssignedToLot(lot);
						if (currentlyOnLot < requiredAmount || currentlyOnLot == 0)
						{
							if (currentlyOnLot < GetMaxNumNPCsInPool())
							{
								return true;
							}
						}					
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Rejects sims that already hold a task, and any lot with an emergency fire situation
		/// under way, before the base checks run.
		/// </summary>
		protected override bool CanSimBeAssignedToLot(SimDescription simDescription, Lot lot)
		{
			if (IsSimAssignedTask(simDescription) == true)
			{
				return false;
			}

			if (lot.FireManager.EmergencyFireSituation != FireManager.FireSituationTypes.None)
			{
				return false;
			}

			return base.CanSimBeAssignedToLot(simDescription, lot);
		}

		/// <summary>
		/// A FireDamage move-in scenario is cleared after its first use. Only the first firefighter
		/// gets the scenario's situation, and later ones get a FirefighterSituation.
		/// </summary>
		protected override ServiceSituation InternalCreateSituation(Lot assignedLot, Sim createdSim, int cost, ObjectGuid requestingSim)
		{
			if (assignedLot.MoveInScenario is Scenarios.FireDamage)
			{
				// We create a slightly different situation if we're attempting to put out fires caused by an FireDamage scenario
				createdSim.SimDescription.ShowSocialsOnSim = true;
				ServiceSituation situation = assignedLot.MoveInScenario.SetupSituation(this, createdSim);
				assignedLot.MoveInScenario = null;
				return situation;
			}
			else
			{
				createdSim.CanBeFired = true;
				return new FirefighterSituation(this, assignedLot, createdSim, cost);
			}
		}
		
		protected override void SetServiceNPCProperties(SimDescription simDescription)
		{
			simDescription.ShowSocialsOnSim = false;
			simDescription.MotivesDontDecay = true;
			simDescription.CanBeKilledOnJob = false;
			simDescription.Marryable = true;
			simDescription.Contactable = true;
		}

		/// <summary>
		/// ImmuneToFire is always added as a hidden trait. A random count of visible traits
		/// follows, bounded by RandomUtil.GetInt(1, 4).
		/// </summary>
		protected override void SetTraits(SimDescription simDescription)
		{
			simDescription.TraitManager.AddHiddenElement(TraitNames.ImmuneToFire);
			List<TraitNames> possibleTraits = new List<TraitNames>(new TraitNames[]
				{
					TraitNames.Brave, 
					TraitNames.Clumsy, 
					TraitNames.Handy, 
					TraitNames.Lucky
				});

			// The count i is drawn once, before any removal. Each chosen trait is removed from the
			// list, so no trait is added twice.
			for (int i = RandomUtil.GetInt(1, possibleTraits.Count), j = 0; j < i; j++)
			{
				TraitNames trait = RandomUtil.GetRandomObjectFromList(possibleTraits);
				simDescription.TraitManager.AddElement(trait);
				possibleTraits.Remove(trait);
			}
		}
		
		/// <summary>
		/// Returns ValidServiceMotives, which starts empty.
		/// </summary>
		public override List<CommodityKind> ServiceMotives
		{
			get { return ValidServiceMotives; }
		}

		/// <summary>
		/// An active request is dropped when firefighters are already active on the lot, and any
		/// request is dropped during an emergency fire situation. Only active requests create or
		/// update the lot's record.
		/// </summary>
		public override void MakeServiceRequest(Lot lot, bool active, ObjectGuid simRequestingService)
		{
			FirefighterInformation firefighterInfo;
			bool inFirefighterDictionaryAlready = sFirefighterDictionary.TryGetValue(lot.LotId, out firefighterInfo);
			if (inFirefighterDictionaryAlready == true)
			{
				if (active == true && firefighterInfo.FirefightersActiveOnLot.Count > 0)
				{
					return;
				}
			}

			if (lot.FireManager.EmergencyFireSituation != FireManager.FireSituationTypes.None)
			{
				return;
			}

			base.MakeServiceRequest(lot, active, simRequestingService);

			if (active == true)
			{
				if (inFirefighterDictionaryAlready == false)
				{
					firefighterInfo = new FirefighterInformation();

					sFirefighterDictionary.Add(lot.LotId, firefighterInfo);
					inFirefighterDictionaryAlready = true;
				}

				firefighterInfo.SimThatRequestedService = GlobalFunctions.ConvertGuidToObject<Sim>(simRequestingService);
				firefighterInfo.HasBeenRequestedOnce = true;
				firefighterInfo.ValidFirefighterRequest = FirefighterSituation.DoesFireExistOnLot(lot);
				if (firefighterInfo.ValidFirefighterRequest == false)
				{
					DateAndTime lastFireTime = lot.FireManager.GetTimeOfLastFire();
					// Worked example: a fire that went out 20 minutes ago gives 0.33 hours, which
					// is within the 0.5-hour leeway, so the request still counts as valid.
					float hours = SimClock.ElapsedTime(TimeUnit.Hours, lastFireTime);
					if (hours <= kFirePutOutLeewayTime)
					{
						firefighterInfo.ValidFirefighterRequest = true;						
					}											
				}
			}
		}

		public override string GetServiceTopic(Sim serviceSim)
		{
			return "Firefighter Service";
		}

		/// <summary>
		/// Firefighters start near a corner of the lot.
		/// </summary>
		protected override Vector3 GetNPCStartPosition(Lot lot)
		{
			return GetPositionNearLotCorners(lot);
		}

		/// <summary>
		/// A firefighter NPC that joins the active household is given the Firefighter occupation.
		/// </summary>
		public override void OnMoveInActiveHousehold(Sim sim)
		{
			sim.AcquireOccupation(new AcquireOccupationParameters(OccupationNames.Firefighter, false, false));
		}
	}
}
