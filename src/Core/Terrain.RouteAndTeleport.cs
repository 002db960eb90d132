/*
 * Part of the Terrain partial class: route adjustment, teleporting, a teleport permission test and
 * several interactions that act on a clicked terrain point. ModifyRouteForSpecies runs on a
 * planned route. When the sim faces away from where the path starts, it places a temporary jig to
 * find a spot where the sim can turn, walks a short helper route there, and replans the original
 * route from the new position; if no spot is found, it marks the route to be walked backwards.
 * Every Teleport overload passes its arguments to the ten-argument version, which moves the actor
 * with optional effects, fades, camera moves and clothing swaps. CreateObject keeps a static
 * history of entered strings, seeded from the command line and updated by each Run.
 */
using System;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Core;
using static Sims3.Gameplay.Pools.Ocean;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Routing;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Objects.Vehicles;
using Queries = Sims3.Gameplay.Queries;
using Sims3.UI;

namespace Sims3.Gameplay.Core
{
	// <summary>
	// The terrain object interaction target. Useful for dev only interactions that target regions.
	// </summary>
	public partial class Terrain : GameObject, ICanHaveInvalidObjectId
	{
		#region Fields
		/// <summary>
		/// Tunable values; the Tunable attribute lets game tuning data replace these defaults.
		/// </summary>
		[TunableComment("Min depth in meters lowest depth the Jig can be in.  GPE default 0.2.")]
		[Tunable]
		static float kPlayInOceanMinJigDepth = 0.2f;
		[TunableComment("Max depth in meters lowest depth the Jig can be in.  GPE default 1.")]
		[Tunable]
		static float kPlayInOceanMaxJigDepth = 1.0f;
		[TunableComment("Time in sim minutes for play in water animation to loop.  GPE default 20.0.")]
		[Tunable]
		static float kPlayInOceanLoopLength = 20;
		[TunableComment("Amount of Water commodity a plant sim gains per hour while playing in the ocean.")]
		[Tunable]
		static float kPlayInOceanPlantSimWaterGain = 30f;

		[Tunable]
		[TunableComment("Distance a sim will route to the jig once it is placed. if the jig is placed further than this distance from the click point then the sim will route fail.")]
		static float kPlayInOceanRouteDist = 15;

		/// <summary>
		/// One-element menu paths, so interactions can group under a "Create..." or "Island..."
		/// submenu.
		/// </summary>
		public static readonly string kCreateName = "Create...";
		public static readonly string[] kCreatePath = new string[] { kCreateName };
		public static readonly string kIslandName = "Island...";
		public static readonly string[] kIslandPath = new string[] { kIslandName };
		#endregion

		#region Methods
		/// <summary>
		/// Used to tweak the route to specific speciest.
		/// </summary>
		/// <param name="r">The route.</param>
		/// <param name="routingSim">The sim doing the routing.</param>
		public static void ModifyRouteForSpecies(Route r, Sim routingSim)
		{
			// Either argument missing leaves the route untouched.
			if(r == null || routingSim == null)
			{
				return;
			}

			// When ShouldSkipTurnJigChecks reports true, the route is used exactly as planned.
			if(ShouldSkipTurnJigChecks(routingSim, false))
			{
				return;
			}

			// The current position and facing are captured before any search, because the
			// placement calls below take them by ref and overwrite them with the turn target.
			Vector3 position = routingSim.Position;
			Vector3 forwardVector = routingSim.ForwardVector;

			Boat boat = null;

			SittingInBoat sitPosture = routingSim.Posture as SittingInBoat;
			if(sitPosture != null)
			{
				boat = sitPosture.Container as Boat;
			}

			// boats handle the turn internally.
			if(boat != null)
			{
				return;
			}

			// Adjustments need a successful plan with at least one path; other routes are left as
			// they are.
			RoutePlanResult pr = r.PlanResult;
			// We don't need to move through this path if it's a single point route.
			if(pr.Succeeded() && r.GetNumPaths() > 0)
			{
				// Only want to adjust routes on the open ocean.
				// Jigs can't be placed inside ponds, so we don't do checks
				// for routing into ponds.
				if (!routingSim.LotCurrent.IsWorldLot || boat != null)
				{
					// Short-route shortcut: the route must not already allow routing anywhere, and
					// the straight-line distance must be no more than the walkstyle minimum while
					// the planned path is longer. If the 2D blocker check between the endpoints
					// returns 0, the route is replanned with CanRouteAnywhere. For example, with
					// endpoints 1.5 m apart, a minimum of 2 m and a 4 m planned path, the route
					// qualifies. If that replan fails, the option is cleared and the route
					// replanned again.
					if(!r.GetOption(Route.RouteOption.CanRouteAnywhere))
					{
						Vector3 diff = r.GetDestPoint() - r.GetCurrentStartPoint();
						float diffLength = diff.Length();
						ObjectGuid objectToIgnore = ObjectGuid.InvalidObjectGuid;

						// A ridden sim carries its rider, so the rider is excluded from the
						// blocker check.
						if(routingSim.IsInBeingRiddenPosture)
						{
							objectToIgnore = routingSim.BeingRiddenPosture.Rider.ObjectId;
						}

						if(diffLength <= SimWalkStyleRules.CalculateMinimumLengthRouteForWalkstyle(routingSim.SimWalkStyle, routingSim) &&
							r.GetRouteLength() > diffLength &&
							Route.RoutingBlockerCheck2d(r.GetDestPoint(), r.GetCurrentStartPoint(), Route.RouteOption.CanRouteAnywhere, routingSim.ObjectId, objectToIgnore, routingSim.SimDescription.AgeGenderSpecies) == 0)
						{
							r.SetOption(Route.RouteOption.CanRouteAnywhere, true);
							r.Replan();
							pr = r.PlanResult;
							if(!pr.Succeeded())
							{
								r.SetOption(Route.RouteOption.CanRouteAnywhere, false);
								r.Replan();
							}
						}
					}

					// The first path's start direction, seeded with +Z before the call fills it
					// in.
					Vector3 pathDirection = new Vector3(0, 0, 1);
					r.GetPathStartDirection(0, ref pathDirection);

					if(boat != null)
					{
						if(boat.UsesTurnHelperFootprint())
						{
							int num = 0;
							r.GetPointAtDistanceOnPathway(0.4f, ref pathDirection, ref num);
						}
					}

					// Product of the sim's forward vector and the path start direction. For unit
					// vectors this is the cosine of the angle between them, so a sim facing +Z
					// with a path starting toward -Z gives -1.
					float facingDirection = routingSim.ForwardVector * pathDirection;

					//Sims tend not to bump into walls as often during seek route to jig
					//This helps sims look less cross-eyed when they do bump into a wall.
					bool flag = World.IsOnPlatform(routingSim.Position);
					// HACK: There's no way to pass this value around, so use this to see if we are on the platform.
					float turnAroundAngle = flag ? -0.35f : 0;
					// Off a platform any negative value, meaning a path leading behind the sim,
					// triggers a turn. On a platform the threshold is -0.35, so only paths more
					// than about 110 degrees off the facing trigger one.
					if(facingDirection < turnAroundAngle)
					{
						// The sim's own dynamic footprint is switched off while the jig is tested,
						// so it does not collide with the jig. Every path below turns it back on.
						routingSim.SimRoutingComponent.DisableDynamicFootprint();

						Jig jig = null;
						if(boat != null)
						{
							jig = boat.GetTurnInPlaceJigForBoat();
						}
						else
						{
							jig = GetTurnInPlaceJigForAnimal(routingSim, position, forwardVector);
						}

						// Without a jig there is nothing to test, so the footprint is restored and
						// the route is left as planned.
						if(jig == null)
						{
							routingSim.SimRoutingComponent.EnableDynamicFootprint();
							return;
						}

						bool placed = false;

						// For the water route helper we try to find a spot right along the route,
						// otherwise we consult FindGoodLocation.
						if(boat != null)
						{
							placed = GlobalFunctions.FindGoodTurnAroundLocationAlongBoatRoute(jig, r, ref position, ref forwardVector);
						}
						else
						{
							// Line-of-sight ignore list: the sim itself, its rider if it has one,
							// and whatever the route already ignores.
							List<ObjectGuid> objectsToIgnoreLOS = new List<ObjectGuid>();

							objectsToIgnoreLOS.Add(routingSim.ObjectId);

							if(routingSim.IsInBeingRiddenPosture)
							{
								objectsToIgnoreLOS.Add(routingSim.BeingRiddenPosture.Rider.ObjectId);
							}

							ObjectGuid[] routeObjects = r.GetObjectsToIgnoreForRoute();
							if(routeObjects != null)
							{
								objectsToIgnoreLOS.AddRange(routeObjects);
							}

							// First the jig is tested at the sim's own position and facing. If it
							// fits there, the route is left unchanged and the jig and footprint
							// are cleaned up.
							placed = World.TestObjectPlacement(
								jig.ObjectId,
								TestObjectPlacementBooleans.TestForWater | TestObjectPlacementBooleans.UseAlternativeFootprint | TestObjectPlacementBooleans.TestForSimCollisions,
								objectsToIgnoreLOS.ToArray(), position, forwardVector);

							if(placed)
							{
								jig.Destroy();
								routingSim.SimRoutingComponent.EnableDynamicFootprint();
								return;
							}

							// Otherwise the search runs along the route first, then nearby. On a
							// platform the nearby search is limited to the same position or room,
							// and open-ocean neighbour finding is disallowed.
							FindGoodLocationBooleans fglb = FindGoodLocationBooleans.EnsureFlat | FindGoodLocationBooleans.EnsureLineOfSight | FindGoodLocationBooleans.UseRaytrace | FindGoodLocationBooleans.SkipPlanarConstraintForObject;
							GlobalFunctions.FindGoodLocationStrategies strategies = GlobalFunctions.FindGoodLocationStrategies.All;
							if (flag)
							{

								fglb |= FindGoodLocationBooleans.DisallowOpenOceanGoodNeighborFinding;
								strategies = GlobalFunctions.FindGoodLocationStrategies.SamePosition | GlobalFunctions.FindGoodLocationStrategies.SameRoom;
							}

							// Adult horses and deer search at least 3 m along the route; other
							// sims search at least 1 m.
							float minDistance = ((routingSim.IsHorse && routingSim.SimDescription.AdultOrAbove) || routingSim.IsDeer) ? 3.0f : 1.0f;
							placed = GlobalFunctions.FindGoodLocationAlongRoute(jig, r, objectsToIgnoreLOS.ToArray(), ref position, ref forwardVector, true, minDistance, 1.0f, fglb);
							if(!placed)
							{
								placed = GlobalFunctions.FindGoodLocationNearby(jig, objectsToIgnoreLOS.ToArray(), ref position, ref forwardVector, 0, strategies, fglb);
							}
						}

						// The jig is only a placement probe, so it is destroyed, and the footprint
						// restored, whatever the result.
						jig.Destroy();
						routingSim.SimRoutingComponent.EnableDynamicFootprint();

						// With no turn spot found, the sim walks the route backwards instead of
						// turning.
						if(!placed)
						{
							r.RouteBackwards = true;
						}

						if(placed)
						{
							// The helper route that moves the sim to the turn spot.
							Route turnRoute = null;
							if(boat == null)
							{
								turnRoute = routingSim.CreateRoute();
								turnRoute.SetOption(Route.RouteOption.DisallowCrouchedTransitions, false);
							}
							else
							{
								turnRoute = boat.CreateRoute();
								turnRoute.SetOption2(global::Sims3.SimIFace.Route.RouteOption2.PassThroughDoor, true);
								turnRoute.SetOption2(global::Sims3.SimIFace.Route.RouteOption2.CheckSteepSlopeThreshold, false);
								turnRoute.SetOption2(global::Sims3.SimIFace.Route.RouteOption2.RollPointsRotationStartAlignment, false);
								turnRoute.SetOption2(global::Sims3.SimIFace.Route.RouteOption2.RollPointsRotationEndAlignment, true);
								turnRoute.SetOption2(global::Sims3.SimIFace.Route.RouteOption2.RollPointsRotationFinalAlignment, true);
							}

							turnRoute.ExecutionFromNonSimTaskIsSafe = true;

							// If the helper route cannot be planned, or has no paths, the original
							// route falls back to backwards walking.
							turnRoute.PlanToPoint(position);
							if(turnRoute.PlanResult.Succeeded() && turnRoute.GetNumPaths() > 0)
							{
								if(boat != null && turnRoute.GetDistanceRemaining() > r.GetDistanceRemaining())
								{
									r.RouteBackwards = true;
								}
								else
								{
									Vector3 pathDir2 = new Vector3(0, 0, 1);
									turnRoute.GetPathStartDirection(0, ref pathDir2);

									if(boat != null)
									{
										if(boat.UsesTurnHelperFootprint())
										{
											int num2 = 0;
											turnRoute.GetPointAtDistanceOnPathway(0.4f, ref pathDir2, ref num2);
										}
									}

									// If the helper route itself starts behind the sim, it is
									// walked backwards, using the same sign test as above.
									float forwardDirection = routingSim.ForwardVector * pathDir2;
									if(forwardDirection < 0)
									{
										turnRoute.RouteBackwards = true;
									}

									turnRoute.DoRouteFail = false;
									routingSim.DoRoute(turnRoute);

									// Replan since this new route probably moved us out of the original routes footprint.
									// This also adjusts the route from the current position to avoid stuttering.
									r.ReplanFromPoint(routingSim.Position);
								}
							}
							else
							{
								r.RouteBackwards = true;
							}
						}

						// A route barred from reaching a different world that ends up backwards
						// gets a NoPath plan result, so callers treat it as a failed plan.
						if(r.GetOption(Route.RouteOption.PreventRouteToDifferentWorld) && r.RouteBackwards)
						{
							r.PlanResult = new RoutePlanResult() { mType = RoutePlanResultType.NoPath };
						}
					}
				}
			}
		}

		/// <summary>
		/// Teleports an actor to a specified position, with no special consideration for
		/// Sims with multi-tile footprints or groups of Sims on cars that need to be together.
		/// </summary>
		/// <param name="actor">Actor being moved</param>
		/// <param name="destination">Desired destination</param>
		public static void Teleport(Sim actor, Vector3 destination)
		{
			// Defaults: facing unchanged (Vector3.Invalid), no teleporter, no camera lerp and no
			// clothing change, with effects, idle and fading all on.
			Teleport(actor, destination, Vector3.Invalid, null, false, false, true, true, true);
		}
		/// <summary>
		/// Same defaults as the two-argument overload, except that the sim is turned to face fwd
		/// after the move.
		/// </summary>
		public static void Teleport(Sim actor, Vector3 destination, Vector3 fwd)
		{
			Teleport(actor, destination, fwd, null, false, false, true, true, true);
		}
		public static void Teleport(Sim actor, Vector3 destination, ITeleporter teleporter, bool lerpCamera, bool changeClothingToNaked)
		{
			Teleport(actor, destination, Vector3.Invalid, teleporter, lerpCamera, changeClothingToNaked, true, true, true);
		}
		public static void Teleport(Sim actor, Vector3 destination, ITeleporter teleporter, bool lerpCamera, bool changeClothingToNaked, bool bPlayVFX, bool playIdle, bool fadeSim)
		{
			Teleport(actor, destination, Vector3.Invalid, teleporter, lerpCamera, changeClothingToNaked, bPlayVFX, playIdle, fadeSim);
		}
		public static void Teleport(Sim actor, Vector3 destination, ITeleporter teleporter, bool lerpCamera, bool changeClothingToNaked, bool bPlayVFX, bool playIdle, bool fadeSim, string teleportVfxSuffix)
		{
			Teleport(actor, destination, Vector3.Invalid, teleporter, lerpCamera, changeClothingToNaked, bPlayVFX, playIdle, fadeSim, teleportVfxSuffix);
		}
		public static void Teleport(Sim actor, Vector3 destination, Vector3 fwd, ITeleporter teleporter, bool lerpCamera, bool changeClothingToNaked, bool bPlayVFX, bool playIdle, bool fadeSim)
		{
			Teleport(actor, destination, fwd, teleporter, lerpCamera, changeClothingToNaked, bPlayVFX, playIdle, fadeSim, null);
		}
		/// <summary>
		/// Full teleport; every other overload ends here. When the actor is riding, the mount is
		/// moved instead, and the clothing change and idle are dropped for it.
		/// </summary>
		public static void Teleport(Sim actor, Vector3 destination, Vector3 fwd, ITeleporter teleporter, bool lerpCamera, bool changeClothingToNaked, bool bPlayVFX, bool playIdle, bool fadeSim, string teleportVfxSuffix)
		{
			RidingPosture ridingPosture = actor.Posture as RidingPosture;
			if (ridingPosture != null)
			{
				actor = ridingPosture.Mount;
				changeClothingToNaked = false;
				playIdle = false;
			}

			// Swimming and pond or ocean postures are popped first, so the actor does not keep a
			// water posture at a dry destination.
			if (actor.Posture is SwimmingInPool || actor.Posture is PondAndOceanRoutingPosture)
			{
				actor.PopPosture();
			}
			if(playIdle)
			{
				actor.LoopIdle();
			}

			// The effect name is chosen by species and age; the default case covers species not
			// listed. When a suffix is given it is appended, so "repoTeleport" plus a suffix "X"
			// becomes "repoTeleportX".
			string vfxName = null;
			if (bPlayVFX)
			{
				switch (actor.SimDescription.Species)
				{
					case CASAgeGenderFlags.Dog:
						vfxName = actor.SimDescription.AdultOrAbove ? "ep5TeleportDog" : "ep5TeleportBaby";
						break;
					case CASAgeGenderFlags.Cat:
					case CASAgeGenderFlags.LittleDog:
						vfxName = actor.SimDescription.AdultOrAbove ? "ep5TeleportSmall" : "ep5TeleportBaby";
						break;
					case CASAgeGenderFlags.Raccoon:
						vfxName = "ep5TeleportSmall";
						break;
					case CASAgeGenderFlags.Deer:
						vfxName = "ep5TeleportFoal";
						break;
					case CASAgeGenderFlags.Horse:
						vfxName = actor.SimDescription.AdultOrAbove ? "ep5TeleportHorse" : "ep5TeleportFoal";
						break;
					default:
						vfxName = "repoTeleport";
						break;
				}

				if (teleportVfxSuffix != null)
				{
					vfxName += teleportVfxSuffix;
				}

				// The first effect plays at the old position, before the move.
				VisualEffect teleportVFX1 = VisualEffect.Create(vfxName);
				teleportVFX1.SetPosAndOrient(actor.Position, actor.ForwardVector, actor.UpVector);
				teleportVFX1.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
			}
			if(fadeSim)
			{
				actor.FadeOut();
			}
			// The dynamic footprint is off while the position is set and is enabled again right
			// after.
			actor.SimRoutingComponent.DisableDynamicFootprint();
			actor.SetPosition(destination);
			// Vector3.Invalid means the current facing is kept.
			if (fwd != Vector3.Invalid)
			{
				actor.SetForward(fwd);
			}
			actor.SimRoutingComponent.EnableDynamicFootprint();
			// The naked clothing switch happens only when a teleporter is given, and it is
			// switched back at the end of this same call.
			if(teleporter != null)
			{
				if(changeClothingToNaked)
				{
					teleporter.SwitchToNakedClothing(actor);
				}
			}
			if(lerpCamera)
			{
				// TeleportMeHere.kCameraLerpDuration sets the camera lerp time, after which the
				// camera keeps following the actor.
				Camera.FocusOnSim(actor,-100f, -100f, TeleportMeHere.kCameraLerpDuration);
				Camera.FollowSim(actor);
			}

			// The second effect uses the same name, placed at the new position.
			if (bPlayVFX)
			{
				VisualEffect teleportVFX2 = VisualEffect.Create(vfxName);
				teleportVFX2.SetPosAndOrient(actor.Position, actor.ForwardVector, actor.UpVector);
				teleportVFX2.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
			}

			// When the moved actor is a mount carrying a rider, the rider is faded in too, with
			// false, before the mount fades in with true.
			if(fadeSim)
			{
				BeingRiddenPosture ridden = actor.Posture as BeingRiddenPosture;
				if(ridden != null)
				{
					ridden.Rider.FadeIn(false);
				}
				actor.FadeIn(true);
			}
			if(teleporter != null)
			{
				if(changeClothingToNaked)
				{
					teleporter.SwitchBackToPreviousClothing(actor);
				}
			}
		}

		/// <summary>
		/// Decides whether the actor may teleport to a clicked point. The hit must be a position,
		/// terrain, model or world object, and the point must be routable for the actor. Terrain
		/// hits add lot rules: an actor in a daycare transport situation always passes. For points
		/// inside a room of a residential lot, the home lot passes, an active firefighter's job lot
		/// fails, and a lot the actor is greeted on passes; any other such lot fails. Every other
		/// routable point passes.
		/// </summary>
		public static InteractionTestResult CanSimTeleport(GameObjectHit gameObjectHit, Sim actor)
		{
			if (actor == null)
			{
				return InteractionTestResult.GenericFail;
			}
			switch (gameObjectHit.mType)
			{
				case GameObjectHitType.Position:
				case GameObjectHitType.Terrain:
				case GameObjectHitType.Model:
				case GameObjectHitType.WorldObject:
					{
						Route r = actor.CreateRoute();
						if (r.IsPointRoutable(gameObjectHit.mPoint) == false)
						{
							return InteractionTestResult.GenericFail;
						}						
						//in EP6 you cannot teleport to a daycare when you are running the daycare situation
						if (gameObjectHit.mType == GameObjectHitType.Terrain)
						{
							DaycareTransportSituation ds = DaycareSituation.GetDaycareSituationForSim(actor) as DaycareTransportSituation;
							if (ds != null)
							{
								return InteractionTestResult.Pass;
							}							
							Vector3 position = gameObjectHit.mPoint;
							LotLocation lotLoc = LotLocation.Invalid;
							ulong lot = World.GetLotLocation(position, ref lotLoc);
							Lot hitLot = LotManager.GetLot(lot);
							// A room value of 0 counts as outside, so lot rules apply only to
							// points inside rooms of residential lots.
							if ((hitLot.IsResidentialLot) && (lotLoc.mRoom != 0))
							{
								if (actor.LotHome == hitLot)
								{
									return InteractionTestResult.Pass;
								}
								if (actor.IsActiveFirefighter)
								{
									Job job = actor.Occupation.CurrentJob;
									if (job != null)
									{
										Lot jobLot = job.Lot;
										if (jobLot == hitLot)
										{
											return InteractionTestResult.GenericFail;
										}
									}
								}
								if (actor.IsGreetedOnLot(hitLot))
								{
									return InteractionTestResult.Pass;
								}
								return InteractionTestResult.GenericFail;
							}
						}
						return InteractionTestResult.Pass;
					}
				default:
					return InteractionTestResult.GenericFail;
			}
		}

		/// <summary>
		/// The localization key is sLocalizationKey with name appended.
		/// </summary>
		protected static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
		}
		#endregion

		#region Interactions
		/// <summary>
		/// Clicking the terrain offers one entry per age and gender pair; running an entry makes a
		/// random sim of that age and gender at the clicked point and selects it when it exists.
		/// </summary>
		private sealed class MakeSim : ImmediateInteractionGameObjectHit<IActor, IGameObject>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			[DoesntRequireTuningAttribute]
			private sealed class Definition : ActorlessInteractionDefinition<IActor, IGameObject, Terrain.MakeSim>
			{
				private static CASAgeGenderFlags[] kAges = new CASAgeGenderFlags[7] 
				{ 
					CASAgeGenderFlags.Baby, 
					CASAgeGenderFlags.Toddler, 
					CASAgeGenderFlags.Child, 
					CASAgeGenderFlags.Teen, 
					CASAgeGenderFlags.YoungAdult, 
					CASAgeGenderFlags.Adult, 
					CASAgeGenderFlags.Elder
				};

				private static CASAgeGenderFlags[] kGenders = new CASAgeGenderFlags[2] 
				{
					CASAgeGenderFlags.Male, 
					CASAgeGenderFlags.Female
				};


				public CASAgeGenderFlags Age;
				public CASAgeGenderFlags Gender;

				/// <summary>
				/// The parameterless constructor builds the Singleton, which only serves to expand
				/// into the per-pair definitions in AddInteractions.
				/// </summary>
				public Definition()
				{ }

				private Definition(CASAgeGenderFlags age, CASAgeGenderFlags gender)
				{
					Age = age;
					Gender = gender;
				}

				protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
				{
					return Gender.ToString(); 
				}

				protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				/// <summary>
				/// Adds 7 ages times 2 genders, 14 pairs in all, each with its own Definition
				/// carrying Age and Gender.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, IActor actor, IGameObject target, List<InteractionObjectPair> results)
				{
					Definition def = null;
					for (int i = 0; i < kAges.Length; i++)
					{
						for (int j = 0; j < kGenders.Length; j++)
						{
							def = new Terrain.MakeSim.Definition(kAges[i], kGenders[j]);
							results.Add(new InteractionObjectPair(def, target));
						}
					}
				}


				/// <summary>
				/// Entries are grouped by age under "Make Sim...", and GetInteractionName labels
				/// each entry by gender, so a female child shows under "Make Sim..." then
				/// "Child..." as "Female".
				/// </summary>
				public override string[] GetPath(bool isFemale)
				{
					return new string[] { "Make Sim...", string.Concat(Age, "...") };
				}
			}

			public override string GetInteractionName()
			{
				return "Make Sim";
			}

			protected override bool Run()
			{				
				Definition def = InteractionDefinition as Definition;
				
				Sim sim = Sim.MakeRandomSim(Hit.mPoint, def.Age, def.Gender);
				if (sim != null) { PlumbBob.ForceSelectActor(sim); }
				
				return true;
			}
		}

		/// <summary>
		/// Picks actors in random order and queues TeleportMeHere, at high priority, toward the
		/// clicked point. It stops at the first one whose queue accepts it and returns false if
		/// none does.
		/// </summary>
		private sealed class TeleportSomeNpc : ImmediateInteractionGameObjectHit<IActor, IGameObject>
		{
			// Methods
			protected override bool Run()
			{
				List<Sim> allActors = new List<Sim>(LotManager.Actors);
				RandomUtil.RandomizeListOfObjects<Sim>(allActors);

				Vector3 pt = Hit.mPoint;
				InteractionPriority priority = new InteractionPriority(InteractionPriorityLevel.High);
				foreach (Sim actor in allActors)
				{
					// Skip players.
					if (actor.IsNPC == true &&
						 actor.SimDescription.HasActiveRole == false &&
						 actor.Household.IsServiceNpcHousehold == false
						)
					{
						// A new interaction is built for each candidate, and its destination is
						// reserved before it is offered to the queue.
						TeleportMeHere interaction = TeleportMeHere.Singleton.CreateInstance(Terrain.Singleton, actor, priority, false, false) as TeleportMeHere;
						interaction.SetAndReserveDestination(pt);

						if (actor.InteractionQueue.AddAfterCheckingForDuplicates(interaction))
						{
							return true;
						}
					}
				}
				return false;
			}

			// Fields
			public static readonly InteractionDefinition Singleton = new Definition();

			[DoesntRequireTuningAttribute]
			private sealed class Definition : ActorlessInteractionDefinition<IActor, IGameObject, Terrain.TeleportSomeNpc>
			{
				// Methods
				protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
				{
					return Localization.LocalizeString("Gameplay/DebugInteraction:TeleportSomeNpc");
				}

				protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
		}

		// Interaction "Move Sim to Specific Location".
		private sealed class MoveSimToSpecificLocation : ImmediateInteractionGameObjectHit<Sim, IGameObject>
		{
			protected override bool Run()
			{
				// Just blatently whomp the Sim position without checking routability or anything.
				Actor.SetPosition(Hit.mPoint);
				return true;
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			[DoesntRequireTuningAttribute]
			private sealed class Definition : ImmediateInteractionDefinition<Sim, IGameObject, Terrain.MoveSimToSpecificLocation>
			{
				protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
				{
					return Localization.LocalizeString("Gameplay/DebugInteraction:MoveSimToSpecificLocation");
				}

				/// <summary>
				/// Offered only when the edit-in-game mode switch is set.
				/// </summary>
				protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return Sims3.SimIFace.Environment.HasEditInGameModeSwitch;
				}
			}
		}

		// Interaction "Create..."
		private sealed partial class CreateObject : ImmediateInteraction<IActor, IGameObject>
		{
			public static readonly InteractionDefinition Singleton = new Definition();
			Vector3 mPosition;
			int mLevel;
			/// <summary>
			/// History of entered strings; each successfully created entry is added once.
			/// </summary>
			static List<string> sMedatorInstances = new List<string>();
			/// <summary>
			/// The last string entered, used as the default text of the next prompt.
			/// </summary>
			static string sMedatorInstance = "";

			[DoesntRequireTuning]
			public sealed partial class Definition : ActorlessInteractionDefinition<IActor, IGameObject, Terrain.CreateObject>
			{
				public string Instance = null;
			}
			/// <summary>
			/// The clicked point and its lot level are captured here for Run to create the object
			/// at.
			/// </summary>
			public override void Init(ref InteractionInstanceParameters parameters)
			{
				base.Init(ref parameters);
				mPosition = parameters.Hit.mPoint;

				LotLocation loc = new LotLocation();
				World.GetLotLocation(mPosition, ref loc);
				mLevel = (int)loc.mLevel;
			}

			/// <summary>
			/// The createObjectDefault switch is read as a comma-separated list that seeds the
			/// history, and its last item becomes the default prompt text.
			/// </summary>
			static CreateObject()
			{
				string[] createObjectDefault;
				if (ParserFunctions.ParseCommaSeparatedString(CommandLine.FindSwitch("createObjectDefault"), out createObjectDefault, true))
				{
					sMedatorInstances = new List<string>(createObjectDefault);
				}
				if (sMedatorInstances.Count > 0)
				{
					sMedatorInstance = sMedatorInstances[sMedatorInstances.Count - 1];
				}
			}

			/// <summary>
			/// A definition with a preset Instance skips the prompt. Otherwise the dialog result
			/// becomes the new default, even when it is empty. An empty or null string returns
			/// false.
			/// </summary>
			protected override bool Run()
			{
				CreateObject.Definition obj = InteractionDefinition as CreateObject.Definition;
				string text = obj.Instance;
				if (text == null)
				{
					sMedatorInstance = text = StringInputDialog.Show("Create Object", "Format: MedatorInstance[,ProductVersion=BaseGame][,Script] e.g. RubberDucky,EP1,Sims3.Gameplay.Core.Null", sMedatorInstance, false, 512);

				}

				if (!string.IsNullOrEmpty(text))
				{
					// Commas and colons both separate fields: instance name, optional product
					// version and optional script. For example "Foo:EP1" gives two fields, with
					// the version parsed from "EP1" and the script left null. A version that fails
					// to parse falls back to BaseGame.
					string[] members = text.Split(',', ':');
					IGameObject created = null;

					ProductVersion version = ProductVersion.BaseGame;
					string script = (members.Length >= 3 ? members[2] : null);
					if (members.Length >= 2)
					{
						ParserFunctions.TryParseEnum(members[1], out version, ProductVersion.BaseGame, true);
					}

					created = GlobalFunctions.CreateObject(members[0], version, mPosition, mLevel, Vector3.UnitZ, script);
					if (created != null)
					{
						created.AddToWorld();

						if (sMedatorInstances.Contains(text) == false)
						{
							sMedatorInstances.Add(text);
						}

						// When the object refuses hand-tool placement and the active actor's
						// inventory accepts it, it goes to that inventory. The player is told by a
						// dialog in build/buy mode and by a notification otherwise.
						string verifyLocationFunction = null;
						if (!created.HandToolAllowPlacementBase(ref verifyLocationFunction) && Sim.ActiveActor != null && Sim.ActiveActor.Inventory.TryToAdd(created))
						{
							if (LotManager.sIsBuildBuyModeOn)
							{
								SimpleMessageDialog.Show("Create Object", created + " was placed in " + Sim.ActiveActor + "'s inventory.");
							}
							else
							{
								Sim.ActiveActor.ShowTNSIfSelectable("Create Object: " + created + " was placed in " + Sim.ActiveActor + "'s inventory.", StyledNotification.NotificationStyle.kGameMessageNegative);
							}
						}
					}
					// True for any non-empty text, whether or not an object was created.
					return true;
				}
				return false;
			}
		}
		#endregion
	}
}
