/*
 * Models a fire engine whose engine can be improved in timed stages, and a small car that lowers
 * bills and can be viewed. The ImproveHoresPower interaction routes a Sim to the improvement slot.
 * It then loops, feeding elapsed minutes into UpdateImprovementTime, which raises
 * CurrentEngineLevel once that level's entry in kImprovementTimes is reached. The level selects
 * the car tuning and the engine sound, and it is saved and loaded with exported content. A
 * maintenance component scales speed and acceleration and switches to a worn engine sound when
 * maintenance is low. CommunityVehicle, fixed the first time an owner lot is set, makes the engine
 * park on a lot of a set commercial subtype after each route, or be destroyed if it cannot park.
 * CarTwizy reports a fixed bill reduction and shows the money saved when a selectable Sim views
 * it.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Objects.Vehicles
{
	/// <summary>
	/// Siren vehicle that has an upgradable engine level and a separate community mode, which
	/// changes how it is released, placed, used and parked.
	/// </summary>
	public class FireEngine : SirenEnabledVehicle, ICantBeDetonated
	{
		/// <summary>
		/// The numeric values 0–2 index kImprovementTimes. Level3 is the cap and has no entry in
		/// that table.
		/// </summary>
		public enum ImprovementLevel
		{
			None,
			Level1,
			Level2,
			Level3
		}

		/// <summary>
		/// Sim works on the engine at its improvement slot, adding time until the engine gains a
		/// level.
		/// </summary>
		sealed class ImproveHoresPower : Interaction<Sim, FireEngine>
		{
			public static readonly InteractionDefinition Singleton = new Definition();
			
			public override string GetInteractionName()
			{
				return LocalizeString("ImproveHorsepowerEmpty", new object[0]);
			}

			public override void ConfigureInteraction()
			{
				// The stage length is the minutes left in the current level plus 2. For example,
				// 120 needed with 30 already done gives 92.
				TimedStage timedStage = new TimedStage(GetInteractionName(), Target.CompletionTime(), false, true, true);
				Stages = new List<Interactions.Stage>(new Interactions.Stage[]
				{
					timedStage
				});
			}

			public override void Cleanup()
			{
				base.Cleanup();
				// Hides the meter again at cleanup, which covers exits that never reached the hide
				// call in Run.
				ProgressMeter.HideProgressMeter(Actor, false);
			}

			protected override bool Run()
			{
				// Captured before any work so that the level change can be detected after the
				// loop.
				ImprovementLevel oldLevel = Target.CurrentEngineLevel;
				bool flag = false;

				// PendingUse blocks a start while another use is queued. The route also fails if
				// the engine is in use when the Sim arrives.
				if (!Target.PendingUse && Target.RouteToImprovementSlot(Actor))
				{
					StandardEntry();
					BeginCommodityUpdates();
					StartStages();
					// Start time is kept so that the Handiness gain matches the minutes actually
					// spent.
					float startTime = SimClock.ElapsedTime(TimeUnit.Minutes);
					EnterStateMachine("ImproveFireEngine", "Enter", "x", "fireEngine");
					ProgressMeter.ShowProgressMeter(Actor, Target.GetPerecentComplete(), ProgressMeter.GlowType.Weak);
					AnimateSim("Improve");
					// LoopDel runs each tick until an exit reason is added. The result flag is
					// reused to hide the meter, to end commodity updates and as the return value
					// of Run.
					flag = DoLoop(ExitReason.Default, new InsideLoopFunction(LoopDel), null);
					ProgressMeter.HideProgressMeter(Actor, flag);

					// If the timed stage ends before a level was gained, time is added in 5-minute
					// steps until the level rises. For example, Level1 at 118 of 120 becomes
					// Level2 after one step.
					if (Actor.HasExitReason(ExitReason.StageComplete))
					{
						while (oldLevel == Target.CurrentEngineLevel)
						{
							Target.UpdateImprovementTime(5);
						}
					}

					AnimateSim("Exit");
					// Gain is elapsed minutes times kHandinessSkillGainRate, so 30 minutes at rate
					// 2 gives 60 points.
					Skill skill = Actor.SkillManager.AddElement(SkillNames.Handiness);
					float num = SimClock.ElapsedTimeInMinutes(ref startTime);
					skill.AddPoints(num * kHandinessSkillGainRate, kIsSkillMeterVisible);

					// Finished is added only by LoopDel, on a level change or when the cap is
					// reached.
					if (Actor.HasExitReason(ExitReason.Finished))
					{
						EventTracker.SendEvent(EventTypeId.kFirefighterImproveFireEngine, Actor);
					}

					EndCommodityUpdates(flag);
					StandardExit();
				}
				return flag;
			}

			/// <summary>
			/// Adds each tick's delta time. Ends the loop when the level changed or Level3 is
			/// reached, since UpdateImprovementTime returns false at Level3. Otherwise it refreshes
			/// the meter.
			/// </summary>
			void LoopDel(StateMachineClient smc, LoopData loopData)
			{
				ImprovementLevel oldLevel = Target.CurrentEngineLevel;

				if (!Target.UpdateImprovementTime(loopData.mDeltaTime) || oldLevel != Target.CurrentEngineLevel)
				{
					Actor.AddExitReason(ExitReason.Finished);
				}
				else
				{
					ProgressMeter.UpdateProgressMeter(Actor, Target.GetPerecentComplete(), ProgressMeter.GlowType.Weak);
				}
			}

			sealed class Definition : InteractionDefinition<Sim, FireEngine, ImproveHoresPower>
			{
				/// <summary>
				/// Offered only while the engine is parented to a ParkingSpace and below Level3. If
				/// it has a maintenance component, maintenance must also be above its minimum
				/// level; otherwise the option is greyed out with a generic tooltip.
				/// </summary>
				protected override bool Test(Sim a, FireEngine target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.Parent is ParkingSpace && target.CurrentEngineLevel < ImprovementLevel.Level3)
					{
						MaintenanceComponent maintenceComponent = target.MaintenenceComponent;

						if (maintenceComponent == null || maintenceComponent.IsMaintenanceAboveMinTnsLevel())
						{
							return true;
						}

						greyedOutTooltipCallback = CreateTooltipCallback(Localization.LocalizeString("Gameplay/Dreams/099a1059:GenericName"));
					}

					return false;
				}

				public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					InteractionTestResult interactionTestResult = base.Test(ref parameters, ref greyedOutTooltipCallback);

					// Replaces the skill-too-low result's tooltip with a Handiness message, but
					// only for an engine that still has levels left.
					if (interactionTestResult == InteractionTestResult.Tuning_SkillTooLow)
					{
						FireEngine fireEngine = parameters.Target as FireEngine;

						if (fireEngine != null && fireEngine.CurrentEngineLevel < ImprovementLevel.Level3)
						{
							greyedOutTooltipCallback = delegate
							{
								return LocalizeString("InsufficientHandinessSkill", new object[0]);
							};
						}
					}

					return interactionTestResult;
				}

				protected override string GetInteractionName(Sim actor, FireEngine target, InteractionObjectPair iop)
				{
					// The menu name comes from the engine, so it shows the target level and
					// progress.
					return target.GetInteractionName();
				}
			}
		}

		/// <summary>
		/// Sends the Sim to a lot through a VisitCommunityLot interaction.
		/// </summary>
		sealed class ReturnToStation : Interaction<Sim, FireEngine>
		{
			public static readonly InteractionDefinition Singleton = new Definition();
			
			protected override bool Run()
			{
				Lot lot = null;

				// Goes to the occupation's carpool end lot when the Sim has an occupation, else to
				// the engine's owner lot. With no lot, nothing runs, yet Run still returns true.
				if (Actor.Occupation != null)
				{
					lot = Actor.Occupation.CarpoolLotEndLocation;
				}
				else
				{
					lot = Target.GetOwnerLot();
				}

				if (lot != null)
				{
					InteractionInstance interactionInstance = Sims3.Gameplay.Core.VisitCommunityLot.Singleton.CreateInstance(lot, Actor, GetPriority(), Autonomous, CancellableByPlayer);
					interactionInstance.RunInteraction();
				}

				return true;
			}

			sealed class Definition : InteractionDefinition<Sim, FireEngine, ReturnToStation>
			{
				protected override bool Test(Sim a, FireEngine target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Rejected when the engine's current lot exists and its LotId is not
					// ulong.MaxValue.
					Lot lotCurrent = target.LotCurrent;

					if (lotCurrent != null && lotCurrent.LotId != ulong.MaxValue)
					{
						return false;
					}

					ActiveFireFighter activeFireFighter = a.Occupation as ActiveFireFighter;

					if (activeFireFighter == null)
					{
						return false;
					}

					// Only the firefighter whose emergency vehicle id matches this engine may use
					// it.
					if (activeFireFighter.mEmergencyVehicleGuid != target.ObjectId)
					{
						return false;
					}

					return true;
				}
			}
		}

		[TunableComment("This is the tuning when car yet to be improved")]
		[Tunable]
		static Vehicle.CarTunables kCarLevel0Tuning = new Vehicle.CarTunables();

		[TunableComment("This is the tuning when car is Improved to level 1")]
		[Tunable]
		static Vehicle.CarTunables kCarLevel1Tuning = new Vehicle.CarTunables();

		[TunableComment("This is the tuning when car is Improved to level 2")]
		[Tunable]
		static Vehicle.CarTunables kCarLevel2Tuning = new Vehicle.CarTunables();

		[TunableComment("This is the tuning when car is Improved to the max")]
		[Tunable]
		static Vehicle.CarTunables kCarLevel3Tuning = new Vehicle.CarTunables();

		/// <summary>
		/// Indexed by (int)CurrentEngineLevel, so it needs one entry for each level below Level3.
		/// Each entry is the minutes needed to reach the next level.
		/// </summary>
		[TunableComment("Range:  float  Description:  Minutes required foreach improvement level")]
		[Tunable]
		static float[] kImprovementTimes = new float[]
		{
			60f,
			120f,
			240f
		};

		[TunableComment("Range:  0+  Description:  The Handiness gain per Sim minute.")]
		[Tunable]
		static float kHandinessSkillGainRate = 2f;

		[TunableComment("Range:  true/false  Description:  True, to show the skill meter, false otherwise.")]
		[Tunable]
		static bool kIsSkillMeterVisible = false;

		[TunableComment("Range:  0 - 100  Description:  When the fire engine's maintenence falls below this it starts making the crappy engine sound")]
		[Tunable]
		static float kPoorlyMaintainedEngineSoundThreshold = 50f;

		[TunableComment("This mutliplier affects the speed of the fire engine relative to its maintenece.  If it's at 0, then it's multiplied biy this, 100, then it's normal speed. In between it's lerped between the two")]
		[Tunable]
		static float kMainteneceSpeedMultiplier = 0.5f;

		[TunableComment("This mutliplier affects the acceleration of the fire engine relative to its maintenece.  If it's at 0, then it's multiplied biy this, 100, then it's normal acceleration. In between it's lerped between the two")]
		[Tunable]
		static float kMainteneceAccelerationMultiplier = 0.5f;

		[Tunable]
		static MaintenanceComponent.Tuning kMaintenanceTuning = new MaintenanceComponent.Tuning();

		/// <summary>
		/// CurrentEngineLevel is exported. CurrentImprovementTime holds the minutes toward the next
		/// level and resets to 0 on each level-up. CommunityVehicle is set in SetOwnerLot.
		/// </summary>
		public ImprovementLevel CurrentEngineLevel;
		public float CurrentImprovementTime;
		public bool CommunityVehicle;
		static Slot[] mPassengerSlots = new Slot[]
		{
			(Slot)0xA820F8A4u,
			(Slot)0xA820F8A5u,
			(Slot)0xA820F8A2u
		};
		const string mSirenSoundName = "siren_fireengine_lp";
		static Slot mFxSlot = (Slot)ResourceUtils.HashString32("_FX_2");
		const string mSirenEffectName = "ep2firetrucksirenlights";
		static Slot mHeadLight1FxSlot = (Slot)ResourceUtils.HashString32("_FX_0");
		static Slot mHeadLight2FxSlot = (Slot)ResourceUtils.HashString32("_FX_1");
		const string mSirenHeadlightEffectName = "ep2firetruckheadlight";
		/// <summary>
		/// These effects exist only between StartSiren and StopSiren and are null otherwise.
		/// </summary>
		VisualEffect mSirenHeadlight1Effect;
		VisualEffect mSirenHeadlight2Effect;
		static readonly string sLocalizationKey = "Gameplay/Objects/Vehicles/FireEngine:";
		const string kBaseFireEngineSound = "fireengine";
		/// <summary>
		/// Same value as the key that ExportContent and ImportContent use for the engine level.
		/// </summary>
		const uint kExportGuidEngineLevel = 153259308u;

		public override Vehicle.CarTunables CarTuning
		{
			get
			{
				// None, and any value outside Level1–Level3, falls back to level 0 tuning.
				switch (CurrentEngineLevel)
				{
					case ImprovementLevel.Level3:
						return kCarLevel3Tuning;
					case ImprovementLevel.Level2:
						return kCarLevel2Tuning;
					case ImprovementLevel.Level1:
						return kCarLevel1Tuning;
					default:
						return kCarLevel0Tuning;
				}
			}
		}

		static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + name, parameters);
		}

		public override void OnStartup()
		{
			// The slot and animation names match the ones RouteToImprovementSlot and
			// ImproveHoresPower use. The hooks block routing while use is pending and handle decay
			// alarms.
			AddComponent<MaintenanceComponent>(new object[]
			{
				kMaintenanceTuning, 
				new MaintenanceComponent.MaintenenceData((Slot)0x31229A48u, "ImproveFireEngine", "Improve", "fireEngine", new MaintenanceComponent.PreRouteTestDelegate(PreRouteCheck), new MaintenanceComponent.OnDecayAlarmDelgate(OnMaintainenceDecayAlarm), null, "Gameplay/ObjectComponents/MaintenanceComponent:FireEngineTNS")
			});

			base.OnStartup();
			AddInteraction(ImproveHoresPower.Singleton);
			AddInteraction(ReturnToStation.Singleton);
			AddInteraction(Sims3.Gameplay.ActiveCareer.ActiveCareers.ActiveFireFighter.GoToJob.Singleton);
			AddInteraction(Sims3.Gameplay.ActiveCareer.ActiveCareers.ActiveFireFighter.GoToJobWith.SingletonWithOthers);
			// Takes effect only if CommunityVehicle is already true; SetOwnerLot calls it again
			// once the flag is set.
			ClearUnusedInteractions();
		}

		public override void SetOwnerLot(Lot lot)
		{
			// The community flag is decided only on the first owner-lot assignment, never from
			// base-camp or dormitory lots, and later assignments keep it.
			if (mOwnerLot == null && lot != null && !lot.IsBaseCampLotType && !lot.IsDormitoryLot)
			{
				CommunityVehicle = lot.IsCommunityLot;
				ClearUnusedInteractions();
			}
			
			base.SetOwnerLot(lot);
		}

		public override Slot[] GetPassengerSlots()
		{
			return mPassengerSlots;
		}

		protected override string GetInChirpSoundName
		{
			get
			{
				return "veh_keys_car_open_police";
			}
		}

		protected override string GetOutChirpSoundName
		{
			get
			{
				return "veh_keys_car_close_police";
			}
		}

		protected override bool ShouldAddNewCarSmell
		{
			get
			{
				return true;
			}
		}

		protected override string CarAudioSuffix
		{
			get
			{
				string soundSuffix = "a";

				// A component below the threshold (50 by default) gives "e" at any level.
				// Otherwise "a"–"d" follow None–Level3, so Level2 at maintenance 80 gives
				// "fireenginec". A missing component counts as well maintained.
				if (MaintenenceComponent == null || MaintenenceComponent.MaintenanceLevel >= kPoorlyMaintainedEngineSoundThreshold)
				{
					switch (CurrentEngineLevel)
					{
						case ImprovementLevel.Level3:
							soundSuffix = "d";
							break;
						case ImprovementLevel.Level2:
							soundSuffix = "c";
							break;
						case ImprovementLevel.Level1:
							soundSuffix = "b";
							break;
					}
				}
				else
				{
					soundSuffix = "e";
				}

				return kBaseFireEngineSound + soundSuffix;
			}
		}

		public override uint NumParkingSpotsOccupied
		{
			get
			{
				// Takes two spots, and parking searches only LargeParkingSpace objects.
				return 2u;
			}
		}

		protected override ParkingSpace[] GetParkingSpaces(Lot targetlot)
		{
			return Queries.GetObjects<LargeParkingSpace>(targetlot);
		}

		protected override bool ShouldRelease()
		{
			// Community engines are never released.
			if (CommunityVehicle)
			{
				return false;
			}

			return base.ShouldRelease();
		}

		public override void PlaceAt(Vector3 carPos, Vector3 carFwd, Sim sim)
		{
			// Places directly when the engine is a community vehicle, or when it is on a world lot
			// while the given Sim sits in it. Otherwise base placement is used.
			if (CommunityVehicle || (LotCurrent != null && LotCurrent.IsWorldLot && sim.Posture.Container == this))
			{
				PlaceVehicleAt(carPos, carFwd);
			}
			else
			{
				base.PlaceAt(carPos, carFwd, sim);
			}
		}

		public override bool CanBeUsedBy(Sim s, bool bIgnoreCanDrive)
		{
			if (CommunityVehicle)
			{
				return OwnableCarCanBeUsedBy(s, bIgnoreCanDrive);
			}
			
			return base.CanBeUsedBy(s, bIgnoreCanDrive);
		}

		public override void OnRouteFinished(Route r, bool routeSuccess, bool atDestination)
		{
			if (CommunityVehicle)
			{
				// On arrival, a community engine unloads every occupant, first clearing the first
				// occupant's emergency vehicle link if that Sim is a firefighter.
				if (Occupants.Length > 0)
				{
					Sim sim = Occupants[0];
					ActiveFireFighter activeFireFighter = sim.Occupation as ActiveFireFighter;

					if (activeFireFighter != null)
					{
						activeFireFighter.mEmergencyVehicleGuid = ObjectGuid.InvalidObjectGuid;
					}

					GetOut(Occupants);
				}

				Lot ownerLot = GetOwnerLot();

				// If the owner lot is not of this subtype, each lot of the subtype is tried in
				// turn, and the first where Park sets a Parent becomes the owner. If the owner lot
				// matches, the engine parks there. Any failure falls through to Destroy.
				if (ownerLot == null || ownerLot.CommercialLotSubType != (CommercialLotSubType)31u)
				{
					List<Lot> list = LotManager.GetCommercialLots((CommercialLotSubType)31u);
					
					if (list != null)
					{
						foreach (Lot lot in list)
						{
							Park(lot, null);

							if (Parent != null)
							{
								SetOwnerLot(lot);
								return;
							}
						}
					}
				}
				else
				{
					Park(ownerLot, null);

					if (Parent != null)
					{
						return;
					}
				}

				Destroy();
			}
			else
			{
				base.OnRouteFinished(r, routeSuccess, atDestination);
			}
		}

		protected override bool SetReservedVehicle()
		{
			// Community engines are not reserved.
			return !CommunityVehicle;
		}

		public override float CarSpeed
		{
			get
			{
				float speed = base.CarSpeed;
				// The factor goes from the multiplier at maintenance 0 to 1 at 100. With 0.5 and
				// maintenance 40 the factor is 0.7, so base speed 20 becomes 14.
				float speedMaintenenceFactor = MathHelpers.LinearInterpolate(0f, 100f, kMainteneceSpeedMultiplier, 1f, MaintenenceComponent.MaintenanceLevel);
				return speed * speedMaintenenceFactor;
			}
		}

		public override float CarAcceleration
		{
			get
			{
				float accel = base.CarAcceleration;
				// Same interpolation as CarSpeed, but using the acceleration multiplier.
				float accelMaintenenceFactor = MathHelpers.LinearInterpolate(0f, 100f, kMainteneceAccelerationMultiplier, 1f, MaintenenceComponent.MaintenanceLevel);
				return accel * accelMaintenenceFactor;
			}
		}

		public override bool AddWastingNaturalResourcesBuff
		{
			get
			{
				return false;
			}
		}

		protected override string GetSirenSound()
		{
			return mSirenSoundName;
		}

		protected override Slot FxSlot
		{
			get
			{
				return mFxSlot;
			}
		}

		protected override string SirenEffectName
		{
			get
			{
				return mSirenEffectName;
			}
		}


		/// <summary>
		/// Adds two headlight effects on the _FX_0 and _FX_1 slots on top of the base siren.
		/// StopSiren stops and disposes them.
		/// </summary>
		public override void StartSiren()
		{
			base.StartSiren();
			mSirenHeadlight1Effect = VisualEffect.Create(mSirenHeadlightEffectName);
			mSirenHeadlight1Effect.ParentTo(this, mHeadLight1FxSlot);
			mSirenHeadlight1Effect.Start();
			mSirenHeadlight2Effect = VisualEffect.Create(mSirenHeadlightEffectName);
			mSirenHeadlight2Effect.ParentTo(this, mHeadLight2FxSlot);
			mSirenHeadlight2Effect.Start();
		}

		public override void StopSiren()
		{
			base.StopSiren();
			
			if (mSirenHeadlight1Effect != null)
			{
				mSirenHeadlight1Effect.Stop();
				mSirenHeadlight1Effect.Dispose();
				mSirenHeadlight1Effect = null;
			}

			if (mSirenHeadlight2Effect != null)
			{
				mSirenHeadlight2Effect.Stop();
				mSirenHeadlight2Effect.Dispose();
				mSirenHeadlight2Effect = null;
			}
		}

		/// <summary>
		/// For community engines, removes the ownable-car interactions for going home, shopping,
		/// visiting lots and going to work or school.
		/// </summary>
		public void ClearUnusedInteractions()
		{
			if (CommunityVehicle)
			{
				RemoveInteractionByType(Sims3.Gameplay.Objects.Vehicles.CarOwnable.GoHome.Singleton);
				RemoveInteractionByType(Sims3.Gameplay.Objects.Vehicles.CarOwnable.GoShopping.Singleton);
				RemoveInteractionByType(Sims3.Gameplay.Objects.Vehicles.CarOwnable.VisitLot.Singleton);
				RemoveInteractionByType(Sims3.Gameplay.Objects.Vehicles.CarOwnable.VisitLotWith.Singleton);
				RemoveInteractionByType(Sims3.Gameplay.Objects.Vehicles.CarOwnable.VisitCommunityLot.Singleton);
				RemoveInteractionByType(Sims3.Gameplay.Objects.Vehicles.CarOwnable.VisitCommunityLotWith.Singleton);
				RemoveInteractionByType(Sims3.Gameplay.Objects.Vehicles.CarOwnable.GoToWorkOrSchoolProxy.Singleton);
			}
		}

		/// <summary>
		/// Reaching the slot counts only if the engine is not in use on arrival; otherwise
		/// ObjectInUse is added and false returned.
		/// </summary>
		bool RouteToImprovementSlot(Sim actor)
		{
			Route route = actor.CreateRoute();
			route.SetOption((Route.RouteOption)0x80000L, true);
			route.PlanToSlot(this, (Slot)0x31229A48u);

			if (actor.DoRoute(route))
			{
				if (InUse)
				{
					actor.AddExitReason(ExitReason.ObjectInUse);
					return false;
				}

				return true;
			}

			return false;
		}

		public float GetPerecentComplete()
		{
			// Level3 has no table entry, so 0 is returned. For example, 30 of 120 minutes gives
			// 0.25.
			if (CurrentEngineLevel == ImprovementLevel.Level3)
			{
				return 0f;
			}
			
			return CurrentImprovementTime / kImprovementTimes[(int)CurrentEngineLevel];
		}

		public string GetInteractionName()
		{
			// Shows the next level's number, plus the floored percent once time has started. For
			// example, 0.257 shows 25.
			ImprovementLevel improvementsAfter = (ImprovementLevel)(CurrentEngineLevel + 1);

			if (CurrentImprovementTime == 0f)
			{
				return LocalizeString("ImproveHorsepower", new object[]
				{
					(int)improvementsAfter
				});
			}
			
			return LocalizeString("ImproveHorsepowerPercent", new object[]
			{
				(int)improvementsAfter,
				(int)MathUtils.Floor(GetPerecentComplete() * 100f)
			});
		}

		/// <summary>
		/// Raises the level by at most one per call and discards any excess minutes. Level0 at 55
		/// plus 10 gives 65 ≥ 60, so the engine becomes Level1 with 0. Returns false when already
		/// at Level3 or once it is reached.
		/// </summary>
		public bool UpdateImprovementTime(float time)
		{
			if (CurrentEngineLevel == ImprovementLevel.Level3)
			{
				return false;
			}

			CurrentImprovementTime += time;

			float perLevelImprovementTime = kImprovementTimes[(int)CurrentEngineLevel];

			if (CurrentImprovementTime >= perLevelImprovementTime)
			{
				CurrentEngineLevel++;
				CurrentImprovementTime = 0f;
				UpdateCarSoundSpec();
			}

			if (CurrentEngineLevel == ImprovementLevel.Level3)
			{
				return false;
			}

			return true;
		}

		public float CompletionTime()
		{
			// The extra 2 minutes leave a margin past the remaining time.
			return kImprovementTimes[(int)CurrentEngineLevel] - CurrentImprovementTime + 2f;
		}

		bool PreRouteCheck()
		{
			return !PendingUse;
		}

		/// <summary>
		/// Returns true when the active household has a firefighter with a job on the lot.
		/// Otherwise maintenance is reset to 100 and false is returned.
		/// </summary>
		bool OnMaintainenceDecayAlarm(List<MaintenanceComponent> decayedObjs)
		{
			if (MaintenenceComponent.DoesActiveHouseholdHaveFirefighterWithJobOnLot())
			{
				return true;
			}

			MaintenenceComponent.MaintenanceLevel = 100f;
			return false;
		}
		
		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			bool result = base.ExportContent(resKeyTable, objIdTable, writer);
			writer.WriteInt32(153259308u, (int)CurrentEngineLevel);
			return result;
		}

		/// <summary>
		/// The read defaults to 0, and only a defined ImprovementLevel is applied, so any other
		/// number leaves the current level.
		/// </summary>
		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			bool result = base.ImportContent(resKeyTable, objIdTable, reader);
			int num;
			reader.ReadInt32(153259308u, out num, 0);

			if (Enum.IsDefined(typeof(ImprovementLevel), num))
			{
				CurrentEngineLevel = (ImprovementLevel)num;
			}

			return result;
		}
	}
	
	/// <summary>
	/// Owned car with no passenger slots that gives a fixed bill reduction and can be viewed.
	/// </summary>
	public class CarTwizy : CarOwnable, IViewable, IReduceBills
	{
		public static string kCarAudioSuffix = "twizy";

		[Tunable]
		public static Vehicle.CarTunables kCarTuning = new Vehicle.CarTunables();

		[Tunable]
		[TunableComment("Range:  0 - 1  Description:  Percent reduction of bills.  We only use the upgrade or the normal.  They do not work together. (.05 will reduce your total bills by 5%)")]
		static float kBillReductionPercentage = 0.05f;

		[Tunable]
		[TunableComment("Range:  0 - ?  Description:  Min view distance")]
		static float kMinViewDistance = 2f;

		[Tunable]
		[TunableComment("Range:  0 - ?  Description:  Max view distance")]
		static float kMaxViewDistance = 5f;

		static Slot[] kEmptySlots = new Sims3.SimIFace.Slot[0];

		protected override string CarAudioSuffix
		{
			get
			{
				return kCarAudioSuffix;
			}
		}

		public override Vehicle.CarTunables CarTuning
		{
			get
			{
				return kCarTuning;
			}
		}

		public override void OnStartup()
		{
			base.OnStartup();
			AddInteraction(ViewObjects.Singleton);
		}

		public override Slot[] GetPassengerSlots()
		{
			return kEmptySlots;
		}

		protected override string GetInChirpSoundName
		{
			get
			{
				return "veh_keys_car_open_twizy";
			}
		}

		protected override string GetOutChirpSoundName
		{
			get
			{
				return "veh_keys_car_close_twizy";
			}
		}

		protected override bool ShouldAddNewCarSmell
		{
			get
			{
				return true;
			}
		}

		public float PercentageReduction()
		{
			return kBillReductionPercentage;
		}

		public string TnsTextWhenPlaced()
		{
			return Localization.LocalizeString("Gameplay/Objects/Vehicles/CarTwizy:TnsPlacementText", kBillReductionPercentage);
		}

		/// <summary>
		/// Contributes once, at reduction array index 0, the same index OnView uses to look up the
		/// money saved.
		/// </summary>
		public int MaxNumberContributions()
		{
			return 1;
		}

		public int ReductionArrayIndex()
		{
			return 0;
		}

		/// <summary>
		/// Checked in order. GreenThumb or LovesTheOutdoors gives "0" and true; otherwise Frugal
		/// gives "1" and true. HatesOutdoors sets "5" but returns false, and with no matching trait
		/// jazzState is unchanged.
		/// </summary>
		public bool ArtisticObjectSpecificEffects(Sim actor, ref string jazzState)
		{
			if (actor.TraitManager.HasAnyElement(new TraitNames[]
			    {
			    	TraitNames.GreenThumb, 
			    	TraitNames.LovesTheOutdoors
			    }))
			{
				jazzState = "0";
				return true;
			}

			if (actor.TraitManager.HasAnyElement(new TraitNames[]
			    {
			    	TraitNames.Frugal
			    }))
			{
				jazzState = "1";
				return true;
			}

			if (actor.TraitManager.HasAnyElement(new TraitNames[]
			    {
			    	TraitNames.HatesOutdoors
			    }))
			{
				jazzState = "5";
			}

			return false;
		}

		public string GetViewInteractionName(Actors.Sim actor)
		{
			return Localization.LocalizeString("Gameplay/Objects/Environment/CarTwizy:ViewInteractionName", new object[0]);
		}

		public float MinDistanceFromObjectToView
		{
			get
			{
				return kMinViewDistance;
			}
		}

		public float MaxDistanceFromObjectToView
		{
			get
			{
				return kMaxViewDistance;
			}
		}

		public bool IsViewable(Actors.Sim viewingSim)
		{
			return true;
		}

		/// <summary>
		/// Notifies only for a selectable Sim not in an autonomous interaction, showing the
		/// household's total saved for index 0.
		/// </summary>
		public void OnView(Actors.Sim viewingSim)
		{
			if (viewingSim.IsSelectable)
			{
				if (!viewingSim.IsInAutonomousInteraction())
				{
					Sims3.UI.StyledNotification.Format format = new Sims3.UI.StyledNotification.Format(Localization.LocalizeString("Gameplay/Objects/Environment/CarTwizy:OnView",
					                                                                                                   new object[]
					{
						viewingSim.Household.TotalMoneySaved(ReductionArrayIndex())
					}), Sims3.UI.StyledNotification.NotificationStyle.kGameMessagePositive);

					Sims3.UI.StyledNotification.Show(format);
				}
			}
		}

		public Abstracts.GameObject GetViewRouteTarget()
		{
			return this;
		}
	}
}
