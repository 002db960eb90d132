/*
 * Routes a Sim to a clicked water point in a pool, the ocean or a world pond, with plain, skinny
 * dipping, lounging and snorkeling variants set by which definition singleton created the
 * interaction. The definition's Test decides availability from the hit type, outfit, age, stress,
 * pregnancy and current world, and CreateInstance stores a localization key so the queued name is
 * fixed when the instance is made. RouteActorToDestination plans either an ocean route with a
 * widening radius or a terrain route that daredevils may redirect through a free diving board.
 * Ghosts that arrive without a swimming posture are dropped into the water, and a Sim that was on
 * fire is routed back out to a pool's outside slot.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Pools
{
	/// <summary>
	/// This is the GoTo interaction used to get a Sim to a swimming location using a aiming camera.
	/// </summary>
	internal sealed class SwimHere : Terrain.GoHere, IPondInteraction, ITransitionForcesGetOutIntoWater
	{
		/// <summary>
		/// Stored in Definition.mSwimHereType; None is the plain swim, and GetInteractionNameKey
		/// maps each other value to its own name key.
		/// </summary>
		public enum SwimHereType : ushort
		{
			None = 0,
			SkinnyDipping,
			Lounging,
			Snorkeling,
			Scuba
		}

		/// <summary>
		/// Subtracted from a diving-board route's total distance before it is compared with the
		/// best route so far, so with 20 a board route of 28 scores 8 and beats a direct route of
		/// 15.
		/// </summary>
		[Tunable]
		[TunableComment("Description:  how much a path through a divingboard is reduced for daredevils")]
		private static float kDareDevilDivingBoardDelta = 20.0f;

		/// <summary>
		/// Singleton uses SwimHereType.None; the other three fix their type through their subclass
		/// constructors.
		/// </summary>
		public static readonly InteractionDefinition Singleton = new Definition();
		public static readonly InteractionDefinition SkinnyDipSingleton = new SkinnyDipDefinition();
		public static readonly InteractionDefinition LoungeSingleton = new LoungeDefinition();
		public static readonly InteractionDefinition SnorkelSingleton = new SnorkelDefinition();

		private const string sLocalizationKey = "Gameplay/Pools/SwimHere";
		/// <summary>
		/// Used by GetIconKey whenever the destination is not sea water or no Ocean singleton
		/// exists.
		/// </summary>
		private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_object_swimmingpool");

		/// <summary>
		/// Set once in Definition.CreateInstance and localized by GetInteractionName, so the
		/// displayed name stays what it was when the interaction was created.
		/// </summary>
		private string mInteractionQueueNameKey;

		public static float DareDevilDivingBoardDelta
		{
			get
			{
				return kDareDevilDivingBoardDelta;
			}
		}

		/// <summary>
		/// Prepends this interaction's localization path and a colon to name, so "Foo" becomes
		/// "Gameplay/Pools/SwimHere:Foo".
		/// </summary>
		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString("Gameplay/Pools/SwimHere:" + name, parameters);
		}

		/// <summary>
		/// Naked Sims fail here before the base test runs.
		/// </summary>
		public override bool Test()
		{
			if (Actor.CurrentOutfitCategory == OutfitCategories.Naked)
			{
				return false;
			}
			return base.Test();
		}

		public override string GetInteractionName()
		{
			return Localization.LocalizeString(mInteractionQueueNameKey, new object[0]);
		}

		/// <summary>
		/// Only stores both values; mDestinationType later picks the ocean or terrain branch in
		/// RouteActorToDestination and the icon in GetIconKey.
		/// </summary>
		public override void SetDestination(Vector3 newDestination, DestinationType newDestinationType)
		{
			Destination = newDestination;
			mDestinationType = newDestinationType;
		}

		public Pool GetDestinationPool()
		{
			// Can return null when no pool is near; callers in this class check for that.
			return Pool.GetPoolNearestPoint(Destination);
		}

		/// <summary>
		/// Returns the planned route only when planning succeeded, otherwise null, so callers can
		/// retry or play a failure. Water is considered only for the snorkel definition.
		/// </summary>
		private Route GetSucceededPlanRouteToOcean(bool disallowGoalsOnBridges, bool firstTry)
		{
			Route route = Actor.CreateRoute();
			if (disallowGoalsOnBridges)
			{
				route.SetOption(Route.RouteOption.DisallowGoalsOnBridges, true);
			}
			route.SetOption(Route.RouteOption.PermitUnlicensedBridgeTraversal, true);

			route.SetOption2(Route.RouteOption2.PermitSwimmingOnLot, true);
			route.SetOption2(Route.RouteOption2.ConsiderWater, this.InteractionDefinition is SnorkelDefinition);

			RoutePlanResult routePlanResult;
			float maxRadius = 20.0f;
			if (firstTry)
			{
				// First try hugs the goal: distance 6 gives min(5, 10) = 5; distance 1.5 gives
				// 0.5, clamped up to 1; distance 30 is capped at 10. Later tries keep 20.
				maxRadius = Math.Max(Math.Min((Destination - Actor.Position).Length() - 1, 10.0f), 1.0f);
			}
			routePlanResult = route.PlanToPointRadialRange(Destination, 
				0, maxRadius, RouteDistancePreference.PreferNearestToGoal, 
				RouteOrientationPreference.None, 0ul, null);
			if (routePlanResult.Succeeded())
			{
				return route;
			}
			else
			{
				return null;
			}
		}

		protected override bool RouteActorToDestination()
		{
			// Read before routing so the fire handling at the end uses the state the Sim started
			// in.
			bool isOnFire = FirefighterSituation.IsSimOnFire(Actor);
			// Only shows a dislike balloon; routing still goes ahead.
			if (Actor.HasTrait(TraitNames.Hydrophobic))
			{
				ThoughtBalloonManager.BalloonData balloon = new ThoughtBalloonManager.BalloonData("balloon_swimmingpool");
				balloon.LowAxis = ThoughtBalloonAxis.kDislike;
				Actor.ThoughtBalloonManager.ShowBalloon(balloon);
			}
			bool flag = false;
			Route r;
			if (mDestinationType == DestinationType.OnSeaWater)
			{
				bool isLounging = (this.InteractionDefinition is LoungeDefinition);
				// Lounging disallows goals on bridges; a failed tight-radius plan is retried once
				// with the 20 radius.
				r = GetSucceededPlanRouteToOcean(isLounging, true);
				if (r == null)
				{
					r = GetSucceededPlanRouteToOcean(isLounging, false);
				}
				if (r == null)
				{
					Actor.PlayRouteFailure();
				}
				else
				{
					// The finally clears the water steering option even if DoRoute throws, so it
					// never stays set on the routing component.
					try
					{
						Actor.SimRoutingComponent.SetSteeringOption(Route.SteeringOptions.WaterSteeringOnlyNoReset, true);
						flag = Actor.DoRoute(r);
					}
					finally
					{
						Actor.SimRoutingComponent.SetSteeringOption(Route.SteeringOptions.WaterSteeringOnlyNoReset, false);
					}
				}

				// A ghost (or ghost-buffed Sim) that ended the route without a swimming posture is
				// dropped in through the PoolGetInOut state machine; the swim walk style is
				// requested only if that drop succeeds, and the route result is returned either
				// way.
				if (flag && Actor.IsGhostOrHasGhostBuff && !(Actor.Posture is SwimmingInPool))
				{
					ISwimLocation oceanOrWorldPondAtPosition = Ocean.PondAndOceanRoutingPosture.GetOceanOrWorldPondAtPosition(Actor.Position);
					if (oceanOrWorldPondAtPosition != null)
					{
						StateMachineClient stateMachine = StateMachineClient.Acquire(Actor, "PoolGetInOut");
						if (null != stateMachine)
						{
							Pool.SetInterestsForStateMachine(stateMachine);
							stateMachine.SetParameter("IsGhostJumpInOcean", true);
							stateMachine.SetParameter("IsMermaid", Actor.SimDescription.IsMatureMermaid);
							if (Pool.GhostDropInSwimLocation(Actor, oceanOrWorldPondAtPosition, stateMachine))
							{
								Actor.RequestWalkStyle(Sim.WalkStyle.SwimInPool);
							}
						}
					}
				}
				// Ocean routes return here, so the fire handling below applies only to terrain
				// routes.
				return flag;
			}
			r = Actor.CreateRoute();
			SetSpecialRouteOptions(r);
			// Goal is any point within 1 of Destination, sampled about every 0.15, with score
			// weight slot 2 set to 1.
			RouteDestinations.RadialRangeDestination destination = new RouteDestinations.RadialRangeDestination
			{
				mCenterPoint = base.Destination,
				mfMinRadius = 0f,
				mfMaxRadius = 1f,
				mfPreferredSpacing = 0.15f,
				ScoreFunctionWeights = { [2u] = 1f }
			};
			r.AddDestination(destination);
			RoutePlanResult planResult = r.Plan();
			// Daredevils compare the plain route with routes through each unused diving board on
			// the nearest pool's lot that serves that same pool.
			if (Actor.TraitManager.HasElement(TraitNames.Daredevil))
			{
				Pool poolNearestPoint = Pool.GetPoolNearestPoint(Destination);
				if (poolNearestPoint != null)
				{
					Route r2 = null;
					RoutePlanResult planResult2 = planResult;
					// The best score starts as the plain route's total distance; board routes must
					// beat it.
					float num = planResult.mDistanceTotal;
					List<DivingBoard> list = new List<DivingBoard>();
					foreach (DivingBoard diverBoard in poolNearestPoint.LotCurrent.GetObjects<DivingBoard>())
					{
						if (!diverBoard.InUse)
						{
							if (diverBoard.GetSwimmingPool() == poolNearestPoint)
							{
								list.Add(diverBoard);
							}
						}
					}
					float geometricMean;
					foreach (DivingBoard item in list)
					{
						Route r3 = Actor.CreateRoute();
						SetSpecialRouteOptions(r3);
						r3.SetPreferredPortal(item.ObjectId);
						// The same destination object is reset to the same values and added to
						// each board route.
						destination.mCenterPoint = base.Destination;
						destination.mfMinRadius = 0f;
						destination.mfMaxRadius = 1f;
						destination.mfPreferredSpacing = 0.15f;
						destination.ScoreFunctionWeights[2u] = 1f;
						r3.AddDestination(destination);
						RoutePlanResult routePlanResult2 = r3.Plan();
						// Worked case with delta 20: plain 15, board A 40 scores 20 and loses,
						// board B 30 scores 10 and wins; ties keep the earlier route, and a board
						// route that failed to plan is never chosen.
						geometricMean = routePlanResult2.mDistanceTotal - kDareDevilDivingBoardDelta;
						if (geometricMean < num && routePlanResult2.Succeeded())
						{
							num = geometricMean;
							r2 = r3;
							planResult2 = routePlanResult2;
						}
					}
					// Null means no board route won, so the plain route and its result stay.
					if (r2 != null)
					{
						r = r2;
						planResult = planResult2;
					}
				}
			}
			if (planResult.Succeeded())
			{
				// The MP3 is turned off before the Sim sets out.
				Actor.Inventory.TurnOfMP3();
				flag = Actor.DoRoute(r);
				// This branch checks IsGhost only, while the ocean branch also accepts the ghost
				// buff; a ghost not yet swimming is dropped straight into the nearest pool.
				if (flag && base.Actor.SimDescription.IsGhost && !(base.Actor.Posture is SwimmingInPool))
				{
					Pool poolNearestPoint2 = Pool.GetPoolNearestPoint(this.Destination);
					if (poolNearestPoint2 != null)
					{
						poolNearestPoint2.DropIn(Actor);
					}
				}
			}
			else
			{
				// On a failed plan, a Sim not already swimming walks to an unobstructed outside
				// slot of the nearest pool, and the failure is played with that pool's thumbnail;
				// the result stays false.
				Pool poolNearestPoint3 = Pool.GetPoolNearestPoint(base.Destination);
				if (poolNearestPoint3 != null)
				{
					if (!(Actor.Posture is SwimmingInPool))
					{
						List<Slot> list2 = new List<Slot>();
						foreach (Slot routingSlot in poolNearestPoint3.PoolPortalComponent.GetRoutingSlotsForGroup(PoolPortalComponent.RoutingSlotGroup.Outside))
						{
							if (Route.IsSlotUnobstructed(Actor.ObjectId, poolNearestPoint3.ObjectId, routingSlot, false, Route.RouteOption.None, ObjectGuid.InvalidObjectGuid, Actor.SimDescription.AgeGenderSpecies, false) == BlockedStatus.Unblocked)
							{
								list2.Add(routingSlot);
							}
						}

						r = Actor.CreateRoute();
						if (r.PlanToSlot(poolNearestPoint3, list2.ToArray(), null, true).Succeeded())
						{
							Actor.RouteToPoint(poolNearestPoint3.GetPositionOfSlot((Slot)r.PlanResult.mDestSlotNameHash, Actor.SimDescription.AgeGenderSpecies, false));
						}
					}
					Actor.PlayRouteFailure(poolNearestPoint3.GetThoughtBalloonThumbnailKey());
				}
			}
			// A Sim that was on fire at the start and reached the water is then routed to one of
			// the pool's outside slots, without the obstruction filter used above; the result
			// becomes that second route's outcome, or false if there is no pool or the plan fails.
			if (flag && isOnFire)
			{
				flag = false;
				Pool poolNearestPoint4 = Pool.GetPoolNearestPoint(Destination);
				if (poolNearestPoint4 != null)
				{
					Slot[] routingSlotsForGroup = poolNearestPoint4.PoolPortalComponent.GetRoutingSlotsForGroup(PoolPortalComponent.RoutingSlotGroup.Outside);
					RoutePlanResult routePlanResult = (r = Actor.CreateRoute()).PlanToSlot(poolNearestPoint4, routingSlotsForGroup, null, true);
					if (routePlanResult.Succeeded())
					{
						flag = Actor.RouteToPoint(poolNearestPoint4.GetPositionOfSlot((Slot)r.PlanResult.mDestSlotNameHash, Actor.SimDescription.AgeGenderSpecies, true));
					}
				}
			}
			return flag;
		}

		protected override bool Run()
		{
			// The Sim leaves any grouping situation before the base run starts.
			if (Actor.IsInGroupingSituation())
			{
				GroupingSituation.RemoveSimFromGroupSituation(Actor);
			}
			return base.Run();
		}

		/// <summary>
		/// Terrain routes ignore water, unlike ocean routes where ConsiderWater follows the snorkel
		/// definition; routing prints are left on the lot and not cut where objects overlap them.
		/// </summary>
		protected override void SetSpecialRouteOptions(Route r)
		{
			base.SetSpecialRouteOptions(r);
			r.SetOption(Route.RouteOption.PermitUnlicensedBridgeTraversal, true);
			r.SetOption(Route.RouteOption.LeaveSimRoutingPrintsOnLot, true);
			r.SetOption(Route.RouteOption.CutOverSimRoutingPrintsOverlappedByObjects, false);
			r.SetOption(Route.RouteOption.PermitUnmotorcyclistMotorcycleRoute, true);
			r.SetOption2(Route.RouteOption2.ConsiderWater, false);
		}

		public override ThumbnailKey GetIconKey()
		{
			// Sea-water destinations use the ocean's thumbnail when an Ocean singleton exists.
			if (mDestinationType == DestinationType.OnSeaWater && Ocean.Singleton != null)
			{
				return Ocean.Singleton.GetThumbnailKey();
			}

			return new ThumbnailKey(new ResourceKey(kIconNameHash, 0x2F7D0004u, 0), ThumbnailSize.Large);
		}

		/// <summary>
		/// Returns whether the hit target of this GoHere object is pond water
		/// </summary>
		public bool TerrainIsWaterPond
		{
			get
			{
				// True only when the hit came from pond liquid.
				return Hit.mType == GameObjectHitType.PondLiquid;
			}
		}

		/// <summary>
		/// Shared by all four singletons; mSwimHereType selects the name key and the skinny dipping
		/// and snorkeling rules in Test.
		/// </summary>
		internal class Definition : InteractionDefinition<Sim, Terrain, SwimHere>, IUsableWhileOnFire, IUsableDuringFire, IRequiresCheckinTerrainInteraction
		{
			private SwimHereType mSwimHereType = SwimHereType.None;

			public Definition()
			{
			}

			public Definition(SwimHereType swimHereType)
			{
				mSwimHereType = swimHereType;
			}

			public bool IsSkinnyDipping
			{
				get { return mSwimHereType == SwimHereType.SkinnyDipping; }
			}

			public bool IsSnorkeling
			{
				get { return mSwimHereType == SwimHereType.Snorkeling; }
			}

			protected override bool Test(Sim actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// Frankenstein Sims may still choose this interaction themselves; only autonomous
				// use is refused.
				if (isAutonomous && actor.SimDescription.IsFrankenstein)
				{
					return false;
				}

				return true;
			}

			public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				GreyedOutTooltipCallback callback = null;
				// The base result and its tooltip are kept aside so they can win over this
				// method's own result further down.
				InteractionTestResult result = base.Test(ref parameters, ref callback);
				// The water checks run only when the base passed or produced a greyed-out tooltip;
				// a bare base failure is returned as is.
				if (result == InteractionTestResult.Pass || callback != null)
				{
					Sim actor = parameters.Actor as Sim;
					// Toddlers and younger fail outright.
					if (actor != null && actor.SimDescription.ToddlerOrBelow)
					{
						return InteractionTestResult.GenericFail;
					}
					GameObjectHit hit = parameters.Hit;
					// A point inside a pool counts even when the hit type is not pool liquid, but
					// fountain liquid never counts.
					bool isPool = ((hit.mType == GameObjectHitType.PoolLiquid) || World.IsInPool(hit.mPoint)) && (hit.mType != GameObjectHitType.FountainLiquid);

					WorldName worldName = GameUtils.GetCurrentWorld();
					// Snorkeling outside a pool is refused in the listed worlds and in the Lunar
					// Lakes world file.
					if (IsSnorkeling && !isPool && 
						((worldName == WorldName.GlassLakeWorld) || (worldName == WorldName.OasisSpringsWorld) || (worldName == WorldName.GlacierCap) ||
						(World.GetWorldFileName() == "Lunar Lakes.world")))
					{
						return InteractionTestResult.GenericFail;
					}

					// Stays false for any hit that is neither pool water nor ocean or liquid pond
					// water.
					bool passToGoTo = false;
					if ((hit.mType == GameObjectHitType.PoolLiquid) || World.IsInPool(hit.mPoint))
					{
						// snorkeling is special
						if (IsSnorkeling)
						{
							// Snorkeling is refused when either stress test returns true; those
							// tests may set the tooltip.
							if (actor.MoodManager.StressInteractionTest(ref greyedOutTooltipCallback) || 
							    actor.Motives.StressInteractionTest(ref greyedOutTooltipCallback, null))
							{
								return InteractionTestResult.GenericFail;
							}
						}
						bool isFountainWater = hit.mType == GameObjectHitType.FountainLiquid;
						// For an object hit, the nearest pool being a buildable fountain marks the
						// water as fountain water.
						if (hit.mType == GameObjectHitType.ObjectHitTest)
						{
							Pool pool = Pool.GetPoolNearestPoint(parameters.Hit.mPoint);
							isFountainWater = (pool is Interfaces.IBuildableFountain);
						}
						// Humans in fountain water fail with no tooltip.
						if (isFountainWater && actor.IsHuman)
						{
							passToGoTo = false;
						}
						else if (actor.CurrentOutfitCategory == OutfitCategories.Naked)
						{
							greyedOutTooltipCallback = new GrayedOutTooltipHelper(actor.IsFemale, "ClothesStolenTooltip", null).GetTooltip;
							passToGoTo = false;
						}
						else if (IsSkinnyDipping)
						{
							// Already skinny dipping in the same pool that was clicked fails.
							if (actor.IsSkinnyDipping())
							{
								SwimmingInPool swimmingInPool = actor.Posture as SwimmingInPool;
								if (swimmingInPool != null)
								{
									Pool pool2 = Pool.GetPoolNearestPoint(parameters.Hit.mPoint);
									if (swimmingInPool.ContainerPool == pool2)
									{
										return InteractionDefinitionUtilities.FromBool(false);
									}
								}
							}
							// Otherwise the location check decides and may set its own tooltip.
							passToGoTo = Pool.CanSkinnyDipAtLocation(actor, parameters.Hit.mPoint, ref greyedOutTooltipCallback);
						}
						else
						{
							passToGoTo = true;
						}
					}
					else if ((hit.mType == GameObjectHitType.OceanLiquid) || 
						((hit.mType == GameObjectHitType.PondLiquid) && PondManager.ArePondsLiquid()))
					{
						// snorkeling is special
						if (IsSnorkeling)
						{
							if (actor.MoodManager.StressInteractionTest(ref greyedOutTooltipCallback) ||
								actor.Motives.StressInteractionTest(ref greyedOutTooltipCallback, null))
							{
								return InteractionTestResult.GenericFail;
							}
						}
						// Ocean hits need only a camera-routable point; pond hits also need the
						// point to lie on a world lot.
						bool canRouteTo = false;
						Vector3 worldNotTerrain = hit.mPoint;
						if (World.IsCameraRoutable(worldNotTerrain.x, worldNotTerrain.z))
						{
							if (hit.mType == GameObjectHitType.PondLiquid)
							{
								Lot lotAtPoint = LotManager.GetLotAtPoint(hit.mPoint);
								if (lotAtPoint != null && lotAtPoint.IsWorldLot)
								{
									canRouteTo = true;
								}
							}
							else
							{
								canRouteTo = true;
							}
						}
						if (canRouteTo)
						{
							if (actor.CurrentOutfitCategory == OutfitCategories.Naked && !IsSkinnyDipping)
							{
								greyedOutTooltipCallback = new GrayedOutTooltipHelper(actor.IsFemale, 
									"ClothesStolenTooltip", null).GetTooltip;
								passToGoTo = false;
							}
							else
							{
								// Skinny dipping never passes for ocean or pond water; it is
								// offered only in pools.
								passToGoTo = !IsSkinnyDipping;
							}
						}
					}
					// If this method passed or set a tooltip and the base gave a callback, the
					// base result and callback are returned instead; for example, a greyed-out
					// base result with a pass here still returns greyed out.
					if (passToGoTo || greyedOutTooltipCallback != null)
					{
						if (callback != null)
						{
							greyedOutTooltipCallback = callback;
							return result;
						}
					}
					return InteractionDefinitionUtilities.FromBool(passToGoTo);
				}
				return result;
			}

			public override string GetInteractionName(ref InteractionInstanceParameters parameters)
			{
				return Localization.LocalizeString(GetInteractionNameKey(ref parameters));
			}

			/// <summary>
			/// The key is picked at creation, so later changes in fire state, traits or hour do not
			/// rename the queued interaction.
			/// </summary>
			protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
			{
				SwimHere interaction = base.CreateInstance(ref parameters) as SwimHere;
				interaction.mInteractionQueueNameKey = GetInteractionNameKey(ref parameters);
				return interaction;
			}

			/// <summary>
			/// Order of precedence: on fire first, then the fixed swim type, then the plain swim
			/// name, which depends on whether the Sim is already in the clicked water.
			/// </summary>
			private string GetInteractionNameKey(ref InteractionInstanceParameters parameters)
			{
				if (FirefighterSituation.IsSimOnFire(parameters.Actor))
				{
					string name = "Gameplay/Objects/TombObjects/DiveWell/ExtinguishSelf:ExtinguishSelfInteractionName";
					if (parameters.Actor.IsFemale)
					{
						name += "_Female";
					}
					return name;
				}
				switch (mSwimHereType)
				{
				case SwimHereType.SkinnyDipping:
					if ((parameters.Actor.TraitManager.HasElement(TraitNames.Daredevil)) ||
						(parameters.Actor.BuffManager.HasElement(BuffNames.Blizzard)))
					{
						return "Gameplay/Pools/SkinnyDipHere:ExtremeInteractionName";
					}
					return "Gameplay/Pools/SkinnyDipHere:InteractionName";
				case SwimHereType.Lounging:
					return "Gameplay/Pools/LoungeHere:InteractionName";
				case SwimHereType.Snorkeling:
					return "Gameplay/Pools/SnorkelHere:InteractionName";
				case SwimHereType.Scuba:
					return "Gameplay/Pools/ScubaHere:InteractionName";
				}
				SwimmingInPool swimmingInPool = parameters.Actor.Posture as SwimmingInPool;
				bool isInPool = false;
				if (swimmingInPool != null)
				{
					// Swimming in the ocean counts as already in the water for an ocean or pond
					// hit; in a pool, only when the clicked point's nearest pool is that same
					// pool.
					if (swimmingInPool.ContainerIsOcean)
					{
						isInPool = ((parameters.Hit.mType == GameObjectHitType.OceanLiquid) || 
									(parameters.Hit.mType == GameObjectHitType.PondLiquid));
					}
					else
					{
						isInPool = (swimmingInPool.Container == Pool.GetPoolNearestPoint(parameters.Hit.mPoint));
					}
				}
				if (isInPool)
				{
					if (parameters.Actor.TraitManager.HasElement(TraitNames.NaturalBornPerformer))
					{
						return "Gameplay/Pools/SwimHere:NBPInteractionName";
					}
					if ((parameters.Actor.TraitManager.HasElement(TraitNames.PartyAnimal) ||
						(parameters.Actor.BuffManager.HasElement(BuffNames.Blizzard))) && Party.IsInvolvedInAnyTypeOfParty(parameters.Actor as Sim))
					{
						// The hour of day modulo 3 rotates the name: hour 14 gives 2, so the
						// Rampaging name is used.
						switch ((int)SimClock.HoursPassedOfDay % 3)
						{
						case 0:
							return "Gameplay/Pools/SwimHere:SweetInteractionName";
						case 1:
							return "Gameplay/Pools/SwimHere:KickingInteractionName";
						default:
							return "Gameplay/Pools/SwimHere:RampagingInteractionName";
						}
					}
					if ((parameters.Actor.TraitManager.HasElement(TraitNames.Daredevil)) ||
						(parameters.Actor.BuffManager.HasElement(BuffNames.Blizzard)))
					{
						return "Gameplay/Pools/SwimHere:ExtremeInteractionName";
					}
					return "Gameplay/Pools:SwimHere";
				}
				if (parameters.Actor.TraitManager.HasElement(TraitNames.NaturalBornPerformer))
				{
					return "Gameplay/Pools:NBPInteractionName";
				}
				if ((parameters.Actor.TraitManager.HasElement(TraitNames.PartyAnimal) ||
					(parameters.Actor.BuffManager.HasElement(BuffNames.Blizzard))) && Party.IsInvolvedInAnyTypeOfParty(parameters.Actor as Sim))
				{
					// Same rotation with different names for Sims not yet in the water: hour 12
					// gives 0, the Awesome name.
					switch ((int)SimClock.HoursPassedOfDay % 3)
					{
					case 0:
						return "Gameplay/Pools/SwimHere:AwesomeInteractionName";
					case 1:
						return "Gameplay/Pools/SwimHere:SweetInteractionName";
					default:
						return "Gameplay/Pools/SwimHere:EpicInteractionName";
					}
				}
				if ((parameters.Actor.TraitManager.HasElement(TraitNames.Daredevil)) ||
					(parameters.Actor.BuffManager.HasElement(BuffNames.Blizzard)))
				{
					return "Gameplay/Pools:ExtremeSwimInPool";
				}
				return "Gameplay/Pools:SwimInPool";
			}
		}

		private class SkinnyDipDefinition : Definition
		{
			public SkinnyDipDefinition()
				: base(SwimHereType.SkinnyDipping)
			{
			}

			public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// The pregnancy check runs only when the shared test passed, replacing the pass
				// with Tuning_Pregnant and a tooltip.
				InteractionTestResult interactionTestResult = base.Test(ref parameters, ref greyedOutTooltipCallback);
				if (interactionTestResult == InteractionTestResult.Pass)
				{
					Sim sim = parameters.Actor as Sim;
					if (sim.SimDescription.IsVisuallyPregnant)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(sim.IsFemale, "Gameplay/Actors/Sim:PregnantFailure", new object[0]));
						interactionTestResult = InteractionTestResult.Tuning_Pregnant;
					}
				}
				return interactionTestResult;
			}
		}
		
		internal class LoungeDefinition : Definition
		{
			public LoungeDefinition()
				: base(SwimHereType.Lounging)
			{
			}

			public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				Sim sim = parameters.Actor as Sim;
				// Without a pool lounger in the inventory the test fails before any other check
				// runs.
				if (!sim.Inventory.ContainsType(typeof(PoolLounger), 1))
				{
					return InteractionTestResult.GenericFail;
				}
				return base.Test(ref parameters, ref greyedOutTooltipCallback);
			}
		}

		internal class SnorkelDefinition : Definition
		{
			public SnorkelDefinition()
				: base(SwimHereType.Snorkeling)
			{
			}

			public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// Sims on fire fail before the shared test runs.
				if (FirefighterSituation.IsSimOnFire(parameters.Actor))
				{
					return InteractionTestResult.GenericFail;
				}
				InteractionTestResult interactionTestResult = base.Test(ref parameters, ref greyedOutTooltipCallback);
				if (interactionTestResult == InteractionTestResult.Pass)
				{
					Sim sim = parameters.Actor as Sim;
					// Already snorkeling yields Def_TestFailed, but a visible pregnancy checked
					// next replaces that with Tuning_Pregnant and its tooltip.
					if (sim.CurrentInteraction is Snorkeling)
					{
						interactionTestResult = InteractionTestResult.Def_TestFailed;
					}
					if (sim.SimDescription.IsVisuallyPregnant)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(sim.IsFemale, "Gameplay/Actors/Sim:PregnantFailure", new object[0]));
						interactionTestResult = InteractionTestResult.Tuning_Pregnant;
					}
				}
				return interactionTestResult;
			}
		}
	}
}
