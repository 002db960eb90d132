/*
 * Adds three debug terrain interactions that create a crystal plant, a time statue posed from the
 * active sim, or every time statue at once, and defines the GoHere terrain interaction that moves
 * an actor to a clicked point. GoHere's Init records the destination from the hit point and hit
 * type, raises priority when the actor's lot is on fire, and offers walk-style tones. Run may then
 * adjust the destination or hand off to another interaction before RouteActorToDestination plans
 * and follows a route. SharedGoHereTests and FireFighterEmergencyTest are static availability
 * checks on the hit and its lot. The time statue keeps a temporary copy of the active sim in
 * fields, and CleanupLODSim releases it.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Routing;
using Sims3.Gameplay.Scuba;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.RouteDestinations;

namespace Sims3.Gameplay.Core
{
	public partial class Terrain : GameObject, ICanHaveInvalidObjectId
	{
		/// <summary>
		/// Places a crystal flower at the clicked point and fades it in.
		/// </summary>
		private sealed class DEBUG_CreateCrystalPlant : ImmediateInteractionGameObjectHit<Sim, IGameObject>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				// The as cast gives null when the created object is not a CrystalFlower, and Run
				// then reports failure without placing anything.
				CrystalFlower crystalFlower = GlobalFunctions.CreateObjectOutOfWorld("crystalFlower", ProductVersion.EP11) as CrystalFlower;
				if (crystalFlower == null)
				{
					return false;
				}
				crystalFlower.SetPosition(base.Hit.mPoint);
				crystalFlower.AddToWorld();
				crystalFlower.FadeIn();
				return true;
			}

			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, IGameObject, DEBUG_CreateCrystalPlant>
			{
				/// <summary>
				/// Uses kCreatePath, as the other two debug definitions here do, so all three
				/// appear under one menu path.
				/// </summary>
				public override string[] GetPath(bool isFemale)
				{
					return kCreatePath;
				}

				protected override string GetInteractionName(Sim actor, IGameObject target, InteractionObjectPair iop)
				{
					return "DEBUG: Create Crystal Plant";
				}

				/// <summary>
				/// No conditions: offered on any target.
				/// </summary>
				protected override bool Test(Sim actor, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
		}

		/// <summary>
		/// The pedestal is created first because the statue is positioned from the pedestal's
		/// statue slot. mLODDescSim and mLODModelSim hold a temporary invisible copy of the active
		/// sim, and only the low-quality capture path uses it.
		/// </summary>
		private sealed class DEBUG_CreateTimeStatue : ImmediateInteractionGameObjectHit<Sim, IGameObject>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			private GameObject mStatue;

			private Sim mLODModelSim;

			private SimDescription mLODDescSim;

			private GameObject mPedestal;

			protected override bool Run()
			{
				mPedestal = (GlobalFunctions.CreateObjectOutOfWorld("StatueCauseEffect", ProductVersion.EP11) as GameObject);
				if (mPedestal == null)
				{
					return false;
				}
				mPedestal.SetPosition(base.Hit.mPoint);
				mPedestal.AddToWorld();
				mPedestal.FadeIn();
				mStatue = (GlobalFunctions.CreateObjectOutOfWorld("HumanStatueBuff", ProductVersion.BaseGame, null, null) as GameObject);
				// A FailureObject counts as a failed creation, as null does.
				if (mStatue == null || mStatue is FailureObject)
				{
					return false;
				}
				// The active sim takes the pose before any mesh capture, so both capture paths see
				// the posed body.
				Sim.ActiveActor.PlaySoloAnimation("a_timeStatue_pose_evilMastermind_x", true, ProductVersion.EP11, false);
				// The copied description is added temporarily to the NPC household before
				// Instantiate, and CleanupLODSim later removes it.
				mLODDescSim = new SimDescription(Sim.ActiveActor.SimDescription);
				Household.NpcHousehold.AddTemporary(mLODDescSim);
				mLODModelSim = mLODDescSim.Instantiate(Sim.ActiveActor.Position, mLODDescSim.DefaultOutfitKey, true, true);
				// Opacity 0 hides the copy while it exists.
				mLODModelSim.SetOpacity(0f, 0f);
				uint simQuality = 0u;
				DeviceConfig.GetOption("SimQuality", out simQuality);
				// With SimQuality 1 the mesh comes from the hidden copy through a sculpture build
				// task. Otherwise it is captured straight from the active sim, and the copy is
				// thrown away unused.
				if (simQuality == 1)
				{
					LowLODPose();
				}
				else
				{
					HighLODPose();
					CleanupLODSim();
				}
				// The statue stands in the pedestal's statue slot and faces the same way as the
				// pedestal.
				mStatue.SetPosition(mPedestal.GetSlotPosition(Slot.ContainmentSlot_Statue));
				mStatue.SetForward(mPedestal.ForwardVector);
				mStatue.AddToWorld();
				mStatue.SetOpacity(1f, 0f);
				return true;
			}

			/// <summary>
			/// Runs a sculpture build for the hidden copy and polls once per simulator tick until
			/// the build ends or the deadline passes. The mesh and SculptureComponent are applied
			/// only when the task reports Done and the wait has not timed out. The task is stopped
			/// and the copy is cleaned up in every outcome.
			/// </summary>
			public void LowLODPose()
			{
				bool timedOut = false;
				ModelGrab modelGrab = null;
				SimBuilderTaskSculpture simBuilderTaskSculpture = new SimBuilderTaskSculpture(Sim.ActiveActor.SimDescription, mLODModelSim.ObjectId, 1);
				Simulator.AddObject(simBuilderTaskSculpture);
				long now = SimClock.CurrentTicks;
				// The deadline is five minutes in SimClock ticks, measured from the start of the
				// wait.
				long deadline = now + SimClock.ConvertToTicks(5f, TimeUnit.Minutes);
				while (!simBuilderTaskSculpture.CreatingEnded)
				{
					if (now >= deadline)
					{
						timedOut = true;
						break;
					}
					Simulator.Sleep(1u);
					now = SimClock.CurrentTicks;
				}
				// Stop runs even after a timeout, so an unfinished build is not left running.
				simBuilderTaskSculpture.Stop();
				if (!timedOut && simBuilderTaskSculpture.Done)
				{
					if (!timedOut)
					{
						ResourceKey key = World.CaptureMeshForSculpture(mLODModelSim.ObjectId);
						modelGrab = new ModelGrab(key);
						mStatue.SetModel(key);
					}
					mStatue.AddComponent<SculptureComponent>();
					mStatue.SculptureComponent.SetSculptureInfo(Sim.ActiveActor, SculptureComponent.SculptureMaterial.Stone, 0f, SculptingSkill.SculptureQuality.Masterpiece, mLODModelSim);
					mStatue.SculptureComponent.MedatorInstanceName = "HumanStatueBuff";
					mStatue.SculptureComponent.SetModelGrab(modelGrab);
				}
				// Cleanup also runs after a timeout or an unfinished build, so the copy is never
				// left in the NPC household.
				CleanupLODSim();
			}

			/// <summary>
			/// Tries up to 10 captures of the active sim's mesh and keeps the first valid key. If
			/// all 10 attempts return kInvalidResourceKey, the statue keeps its default model and
			/// gets no SculptureComponent.
			/// </summary>
			public void HighLODPose()
			{
				ResourceKey resourceKey = ResourceKey.kInvalidResourceKey;
				for (int i = 0; i < 10; i++)
				{
					resourceKey = World.CaptureMeshForSculpture(Sim.ActiveActor.ObjectId);
					if (resourceKey != ResourceKey.kInvalidResourceKey)
					{
						break;
					}
				}
				if (!(resourceKey == ResourceKey.kInvalidResourceKey))
				{
					mStatue.SetModel(resourceKey);
					ModelGrab modelGrab = new ModelGrab(resourceKey);
					mStatue.AddComponent<SculptureComponent>();
					mStatue.SculptureComponent.SetSculptureInfo(Sim.ActiveActor, SculptureComponent.SculptureMaterial.Stone, 10f, SculptingSkill.SculptureQuality.Masterpiece, Sim.ActiveActor);
					mStatue.SculptureComponent.SetModelGrab(modelGrab);
				}
			}

			/// <summary>
			/// The description leaves the household before the instance is destroyed and the
			/// description disposed. Each field is nulled afterwards, so a second call does
			/// nothing.
			/// </summary>
			public void CleanupLODSim()
			{
				if (mLODDescSim != null && Household.NpcHousehold.Contains(mLODDescSim))
				{
					Household.NpcHousehold.RemoveTemporary(mLODDescSim);
				}
				if (mLODModelSim != null)
				{
					mLODModelSim.Destroy();
					mLODModelSim = null;
				}
				if (mLODDescSim != null)
				{
					mLODDescSim.Dispose();
					mLODDescSim = null;
				}
			}

			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, IGameObject, DEBUG_CreateTimeStatue>
			{
				public override string[] GetPath(bool isFemale)
				{
					return kCreatePath;
				}

				protected override string GetInteractionName(Sim actor, IGameObject target, InteractionObjectPair iop)
				{
					return "DEBUG: Create Time Statue";
				}

				protected override bool Test(Sim actor, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Run reads Sim.ActiveActor throughout, so the interaction is offered only
					// while one exists.
					return Sim.ActiveActor != null;
				}
			}
		}

		/// <summary>
		/// Hands all the work to CauseEffectService.BuildTimeStatues and always reports success.
		/// </summary>
		private sealed class DEBUG_CreateAllTimeStatues : ImmediateInteractionGameObjectHit<Sim, IGameObject>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				CauseEffectService.GetInstance().BuildTimeStatues();
				return true;
			}

			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, IGameObject, DEBUG_CreateAllTimeStatues>
			{
				public override string[] GetPath(bool isFemale)
				{
					return kCreatePath;
				}

				protected override string GetInteractionName(Sim actor, IGameObject target, InteractionObjectPair iop)
				{
					return "DEBUG: Create All Time Statues";
				}

				protected override bool Test(Sim actor, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
		}

		public partial class GoHere : TerrainInteraction
		{
			/// <summary>
			/// The LocalizeString helpers build keys as this prefix plus ':' plus the name. For
			/// example, "BlockedByWindowFire" becomes
			/// "Gameplay/Core/Terrain/GoHere:BlockedByWindowFire".
			/// </summary>
			private const string sLocalizationKey = "Gameplay/Core/Terrain/GoHere";

			public Sim.WalkStyle CurrentWalkStyle;

			/// <summary>
			/// Set only through SetDestination. Run reads it to adjust road destinations and passes
			/// it on to GoHereWith.
			/// </summary>
			protected DestinationType mDestinationType;

			/// <summary>
			/// Holds the planned route until the routing loop in RouteActorToDestination takes it.
			/// If the field is set again while a route runs, the loop follows the new route as
			/// well.
			/// </summary>
			private Route mRoute;

			protected static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString("Gameplay/Core/Terrain/GoHere:" + name, parameters);
			}

			protected static string LocalizeString(bool isFemale, string name, params object[] parameters)
			{
				return Localization.LocalizeString(isFemale, "Gameplay/Core/Terrain/GoHere:" + name, parameters);
			}

			/// <summary>
			/// Chooses the definition by comparing the destination's lot id with the actor's
			/// current lot: the same lot gives SameLotSingleton, any other gives OtherLotSingleton.
			/// </summary>
			public static InteractionDefinition GetSingleton(IActor actor, Vector3 Destination)
			{
				LotLocation location = default(LotLocation);
				ulong lotId = World.GetLotLocation(Destination, ref location);
				if (lotId == ((IGameObject)actor).LotCurrent.LotId)
				{
					return SameLotSingleton;
				}
				return OtherLotSingleton;
			}

			/// <summary>
			/// Recomputed from Destination on every read.
			/// </summary>
			public ulong LotIdOfDestination
			{
				get
				{
					LotLocation location = default(LotLocation);
					return World.GetLotLocation(Destination, ref location);
				}
			}

			/// <summary>
			/// True only when the definition is one of the two lot singletons. A null interaction
			/// gives false.
			/// </summary>
			internal static bool IsInstance(InteractionInstance interaction)
			{
				if (interaction != null)
				{
					InteractionDefinition interactionDefinition = interaction.InteractionDefinition;
					if (interactionDefinition == SameLotSingleton || interactionDefinition == OtherLotSingleton)
					{
						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// A riding or ridden actor passes only through RideHere or GoHereWith. Lot hits pass
			/// outside rooms (room 0) and fail inside closed community venues. In a residential
			/// room the owner passes. With virtual residential slots, a level below 1 or a public
			/// room also passes, and otherwise greeting on the lot decides. Any other hit type
			/// falls through to the water, fishing-spot and final type checks.
			/// </summary>
			public static bool SharedGoHereTests(ref InteractionInstanceParameters parameters)
			{
				Posture posture = parameters.Actor.Posture;
				if (posture is RidingPosture || posture is BeingRiddenPosture)
				{
					if (parameters.InteractionDefinition != RideHere.Singleton && parameters.InteractionDefinition != GoHereWith.Singleton)
					{
						return false;
					}
				}
				GameObjectHitType mType = parameters.Hit.mType;
				Vector3 mPoint = parameters.Hit.mPoint;
				if (mType == GameObjectHitType.Lot)
				{
					LotLocation location = LotLocation.Invalid;
					ulong lotId = World.GetLotLocation(mPoint, ref location);
					Lot lot = LotManager.GetLot(lotId);
					if (location.mRoom != 0)
					{
						if (lot.IsResidentialLot)
						{
							IActor actor = parameters.Actor;
							if (lot.IsResidentialOwnedBy(actor as Sim))
							{
								return true;
							}
							if (lot.HasVirtualResidentialSlots)
							{
								if (location.mLevel < 1)
								{
									return true;
								}
								if (lot.IsRoomPublic(location.mRoom))
								{
									return true;
								}
							}
							return (actor as Sim).IsGreetedOnLot(lot);
						}
						if (lot.IsCommunityLot && !lot.IsOpenVenue())
						{
							return false;
						}
					}
					return true;
				}
				if (mType == GameObjectHitType.ObjectWater)
				{
					// A water hit fails where the terrain under it lies below sea level. Water
					// over ground at or above sea level reaches the final check and passes.
					float terrainHeight = World.GetTerrainHeight(mPoint.x, mPoint.z, false);
					if (terrainHeight < World.GetSeaLevel())
					{
						return false;
					}
				}
				else if (mType == GameObjectHitType.GameObject)
				{
					// Clicking a fishing spot never offers GoHere.
					FishingSpot fishingSpot = GetObject(new ObjectGuid(parameters.Hit.mId)) as FishingSpot;
					if (fishingSpot != null)
					{
						return false;
					}
				}
				// Accepted types are water, road, fishable ocean bottom, and game objects whose
				// point is not in a pool. For example, a GameObject hit inside a pool returns
				// false, as does any unlisted hit type.
				if (mType == GameObjectHitType.ObjectWater || mType == GameObjectHitType.Road || mType == GameObjectHitType.OceanBottomFishable || (mType == GameObjectHitType.GameObject && !World.IsInPool(mPoint)))
				{
					return true;
				}
				return false;
			}

			/// <summary>
			/// Blocks only an active firefighter who clicks an indoor point on a residential lot
			/// during an emergency fire with major window fires, and then sets the window-fire
			/// tooltip. A null sim and every other case pass.
			/// </summary>
			public static bool FireFighterEmergencyTest(Sim s, Lot lot, ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				if (s != null && s.IsActiveFirefighter && parameters.Hit.mType == GameObjectHitType.Lot)
				{
					Vector3 mPoint = parameters.Hit.mPoint;
					if (lot.IsResidentialLot && !World.IsPositionOutside(mPoint))
					{
						FireManager fireManager = lot.FireManager;
						if (fireManager.EmergencyFireSituation != FireManager.FireSituationTypes.None)
						{
							if (fireManager.HasMajorWindowFires())
							{
								greyedOutTooltipCallback = (() => LocalizeString("BlockedByWindowFire"));
								return false;
							}
						}
					}
				}
				return true;
			}

			/// <summary>
			/// Example: if kMaxRadius is 5, maxRadiusSqr is 25. The toddler must be within 10 units
			/// of the point (4 × 25 = 100), and some teen-or-older household member must be within
			/// 5 units of it.
			/// </summary>
			private static bool ToddlerGoHereTest(InteractionInstanceParameters parameters)
			{
				float maxRadiusSqr = CaregiverRoutingMonitor.kMaxRadius * CaregiverRoutingMonitor.kMaxRadius;
				Vector3 offset = ((IGameObject)parameters.Actor).Position - parameters.Hit.mPoint;
				if (offset.LengthSqr() < 4f * maxRadiusSqr)
				{
					foreach (Sim sim in parameters.Actor.Household.Sims)
					{
						if (sim.SimDescription.TeenOrAbove && (sim.Position - parameters.Hit.mPoint).LengthSqr() < maxRadiusSqr)
						{
							return true;
						}
					}
				}
				return false;
			}

			/// <summary>
			/// Replaces only another GoHere of the same priority. Any other interaction gives
			/// false, because isGoHere is false.
			/// </summary>
			public override bool ShouldReplace(InteractionInstance interaction)
			{
				bool isGoHere = interaction is GoHere;
				if (isGoHere)
				{
					return interaction.GetPriority().CompareTo(GetPriority()) == 0;
				}
				return isGoHere;
			}

			/// <summary>
			/// The actor is used as a Sim without a null check. On a burning lot the priority
			/// becomes Fire at 9 for a sim that is on fire and Fire at 3 otherwise. Tones are set
			/// up before base.Init, and LowerPriority runs after it.
			/// </summary>
			public override void Init(ref InteractionInstanceParameters parameters)
			{
				Sim sim = parameters.Actor as Sim;
				SetDestination(parameters.Hit.mPoint, parameters.Hit.mType);
				if (sim.LotCurrent != null && sim.LotCurrent.IsFireOnLot())
				{
					if (FirefighterSituation.IsSimOnFire(sim))
					{
						parameters.Priority = new InteractionPriority(InteractionPriorityLevel.Fire, 9f);
					}
					else
					{
						parameters.Priority = new InteractionPriority(InteractionPriorityLevel.Fire, 3f);
					}
				}
				ConfigureTones(sim);
				base.Init(ref parameters);
				LowerPriority();
			}

			/// <summary>
			/// true maps to OnRoad and false to OnTerrain.
			/// </summary>
			public virtual void SetDestination(Vector3 dest, bool onRoad)
			{
				if (onRoad)
				{
					SetDestination(dest, DestinationType.OnRoad);
				}
				else
				{
					SetDestination(dest, DestinationType.OnTerrain);
				}
			}

			/// <summary>
			/// Road maps to OnRoad and OceanSurface to OnSeaWater. Every other hit type, lots and
			/// water included, maps to OnTerrain.
			/// </summary>
			public virtual void SetDestination(Vector3 newDestination, GameObjectHitType destinationType)
			{
				DestinationType mappedType;
				switch (destinationType)
				{
				case GameObjectHitType.Road:
					mappedType = DestinationType.OnRoad;
					break;
				case GameObjectHitType.OceanSurface:
					mappedType = DestinationType.OnSeaWater;
					break;
				default:
					mappedType = DestinationType.OnTerrain;
					break;
				}
				SetDestination(newDestination, mappedType);
			}

			/// <summary>
			/// Every SetDestination overload ends here.
			/// </summary>
			public virtual void SetDestination(Vector3 newDestination, DestinationType destinationType)
			{
				mDestinationType = destinationType;
				Destination = newDestination;
			}

			protected override bool Run()
			{
				if (InteractionDefinition is GoHere.DefinitionInCostume)
				{
					RequestWalkStyle(GoHere.DefinitionInCostume.GetWalkStyleForSim(Actor));
				}
				Vector3 position = Actor.Position;
				
				LeadingHorsePosture leadingHorsePosture = Actor.Posture as LeadingHorsePosture;
				// A horse cannot be led to a point that land does not connect. The horse is
				// released, and a GoHereWith carrying the horse, the same destination, destination
				// type and hit is pushed as a continuation. Its push result is returned without
				// routing.
				if (leadingHorsePosture != null && !ArePointsConnectedByLand(position, Destination))
				{
					Sim horse = leadingHorsePosture.Horse;
					LeadingHorsePosture.ReleaseHorseFromLeadingPosture(Actor, horse, false);
					GoHereWith goHereWith =
						GoHereWith.Singleton.CreateInstance(Target, Actor, GetPriority(), Autonomous,
							CancellableByPlayer) as GoHereWith;
					goHereWith.SelectedObjects = new List<object> { horse };
					goHereWith.SetDestination(Destination, mDestinationType);
					goHereWith.Hit = Hit;
					return Actor.InteractionQueue.TryPushAsContinuation(this, goHereWith);
				}
				if (InteractionDefinition is GoHere.DefinitionImaginaryFriendStrut &&
				    OccultImaginaryFriend.TryGetOccultFromSim(Actor, out OccultImaginaryFriend occultImaginaryFriend))
				{
					occultImaginaryFriend.ForceImaginaryFriendWalkStyles = true;
				}
				// A road destination farther away than the minimum driving distance is moved to a
				// spot that FindPlaceOnRoad finds near it. A closer one keeps its point. Either
				// way the type becomes OnTerrain before routing.
				if (mDestinationType == DestinationType.OnRoad)
				{
					Vector3 offset = position - Destination;
					Vector3 roadDestination = Destination;
					if (offset.Length() > Car.GetWorldDrivingMinimumDistance())
					{
						Vector3 translation = Vector3.Zero;
						Quaternion rotation = Quaternion.Identity;
						if (World.FindPlaceOnRoad(Actor.Proxy, Destination, 2u, ref translation, ref rotation))
						{
							roadDestination = translation;
						}
					}
					SetDestination(roadDestination, GoHere.DestinationType.OnTerrain);
				}
				LotLocation location = LotLocation.Invalid;
				ulong lotId = World.GetLotLocation(Destination, ref location);
				Lot lot = LotManager.GetLot(lotId);
				// Only community-lot destinations can trigger the formal outfit switch.
				if (lot != null && lot.IsCommunityLot)
				{
					Sim.SwitchToFormalOutfitIfCocktail(Actor, lot);
				}
				// The tone is active only while the route runs.
				ActivateTone();
				bool routed = RouteActorToDestination();
				DeactivateTone();
				// After a successful route that ends swimming, the lounge definition needs a
				// PoolLounger in the inventory and uses the first one found. Without one, Run
				// returns false even though the route succeeded. The snorkel definition pushes
				// Snorkeling on the posture's container.
				if (routed && Actor.Posture.Satisfies(CommodityKind.SwimmingInPool, null))
				{
					if (InteractionDefinition is SwimHere.LoungeDefinition)
					{
						List<PoolLounger> list = Actor.Inventory.FindAll<PoolLounger>(true);
						if (list.Count > 0)
						{
							InteractionInstance interaction = PoolLounger.EnterRelaxing.Singleton.CreateInstance(list[0], Actor, GetPriority(), Autonomous, CancellableByPlayer);
							return Actor.InteractionQueue.TryPushAsContinuation(Actor.CurrentInteraction, interaction);
						}
						return false;
					}
					if (InteractionDefinition is SwimHere.SnorkelDefinition)
					{
						InteractionInstance snorkelInteraction = Snorkeling.Singleton.CreateInstance(Actor.Posture.Container, Actor, GetPriority(), Autonomous, CancellableByPlayer);
						return Actor.InteractionQueue.TryPushAsContinuation(Actor.CurrentInteraction, snorkelInteraction);
					}
				}
				return routed;
			}

			/// <summary>
			/// Returns false without routing when leading a horse cannot start.
			/// </summary>
			protected virtual bool RouteActorToDestination()
			{
				if (!LeadingHorsePosture.StartLeadingInteractionWithHorse(Actor, this))
				{
					return false;
				}
				mRoute = Actor.CreateRoute();
				mRoute.SetOption(Route.RouteOption.CanUseSidewalk, true);
				mRoute.SetOption(Route.RouteOption.CanWadeWaterWithoutSticking, true);
				mRoute.SetOption(Route.RouteOption.CanUseRoads, true);
				// Room 0 is outdoors, so an outdoor destination forces a route that stays outside.
				if (World.GetRoomId(Destination) == 0)
				{
					mRoute.SetOption(Route.RouteOption.MustBeOutside, true);
				}
				// Any point within 2 units of the destination counts as arrival, with spacing 0.15
				// between candidate points.
				RadialRangeDestination radialRangeDestination = new RadialRangeDestination();
				radialRangeDestination.mCenterPoint = Destination;
				radialRangeDestination.mfMinRadius = 0f;
				radialRangeDestination.mfMaxRadius = 2f;
				radialRangeDestination.mfPreferredSpacing = 0.15f;
				radialRangeDestination.ScoreFunctionWeights[2u] = 1f;
				mRoute.AddDestination(radialRangeDestination);
				if (!SimWalkStyleRules.ShouldEnablePlanningAsCarForGoHere(Actor.SimWalkStyle))
				{
					mRoute.SetOption(Route.RouteOption.CanWalkAndDrive, false);
				}
				// Subclasses add their options here, before Plan.
				SetSpecialRouteOptions(mRoute);
				mRoute.Plan();
				bool result = false;
				// The field is cleared before each DoRoute, so the loop repeats only when a new
				// route is assigned during the run. The result of the last DoRoute is returned.
				while (mRoute != null)
				{
					Route route = mRoute;
					mRoute = null;
					result = Actor.DoRoute(route);
				}
				// Runs whether routing succeeded or not, but not after the early return above.
				LeadingHorsePosture.FinishInteractionWithLeadingHorse(this);
				return result;
			}

			/// <summary>
			/// Restricted-area checking is turned on according to
			/// OccultMermaid.IsEveryOneGroupedWithMeATeenOrAboveMermaid for the actor.
			/// </summary>
			protected virtual void SetSpecialRouteOptions(Route r)
			{
				r.SetOption2(Route.RouteOption2.CheckToSeeIfRestrictedAreaRoute, OccultMermaid.IsEveryOneGroupedWithMeATeenOrAboveMermaid(Actor));
			}

			/// <summary>
			/// Always true; availability is decided by the definitions and the shared static tests.
			/// </summary>
			public override bool Test()
			{
				return true;
			}

			public override ThumbnailKey GetIconKey()
			{
				return new ThumbnailKey(new ResourceKey(kIconNameHash, 796721156u, 0u), ThumbnailSize.Small);
			}

			/// <summary>
			/// Leaves tones unset for special movers and postures: swim, boat and group variants,
			/// sims on fire, mummies, non-Frankenstein ghosts, pregnant sims, vampires not allowed
			/// to run fast, cane walkers, horse leading, boats, scuba and pools. Pets get pet
			/// tones, and non-pets below child age get none.
			/// </summary>
			private void ConfigureTones(Sim sim)
			{
				Posture posture = sim.Posture;
				if (this is SwimHere || this is GoHereWith || this is DoggySwimHere || this is BoatHere || FirefighterSituation.IsSimOnFire(sim) || sim.SimDescription.IsMummy || (sim.SimDescription.IsGhost && !sim.SimDescription.IsFrankenstein) || sim.SimDescription.IsPregnant || !OccultVampire.IsNotVampireOrAllowedToFastRun(sim) || Cane.SimRequiresCaneWalk(sim, Sim.WalkStyle.Run) || posture is LeadingHorsePosture || posture is SittingInBoat || posture is ScubaDiving || posture is SwimmingInPool)
				{
					return;
				}
				if (sim.IsPet)
				{
					Tone[] tonesForPet = GetTonesForPet(sim);
					SetAvailableTones(tonesForPet);
				}
				else if (sim.SimDescription.ChildOrAbove)
				{
					Tone[] tones = new Tone[4]
					{
						new GoHereTone(sim, Sim.WalkStyle.Walk),
						new GoHereTone(sim, Sim.WalkStyle.Run),
						new GoHereTone(sim, Sim.WalkStyle.StrollerWalk),
						new GoHereTone(sim, Sim.WalkStyle.LifeguardRun)
					};
					SetAvailableTones(tones);
				}
			}

			/// <summary>
			/// Example: a child dog gets walk and run, while a child horse or any adult pet gets
			/// walk, trot and run.
			/// </summary>
			public static Tone[] GetTonesForPet(Sim sim)
			{
				List<Tone> list = new List<Tone> { new GoHereTone(sim, Sim.WalkStyle.PetWalk) };
				if (sim.IsHorse || sim.SimDescription.Age != CASAgeGenderFlags.Child)
				{
					list.Add(new GoHereTone(sim, Sim.WalkStyle.PetTrot));
				}
				list.Add(new GoHereTone(sim, Sim.WalkStyle.PetRun));
				return list.ToArray();
			}
		}
	}
}
