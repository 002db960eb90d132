/*
 * Adds jogging and puddle interactions to the terrain. GoJogging runs the sim along four 20-unit
 * legs in turn, with a repeating one-minute alarm that logs jogging time and can send the sim back
 * to where it started once it tires. PuddleInteraction chooses the nearest usable puddle tile in
 * the start point's room and level, then routes there. Subclasses decide which tiles count. The
 * pet drink and play interactions use that routing, loop an animation, and may then remove or
 * spread the puddle. AbsorbPuddle absorbs one puddle tile after another until none are left near
 * the clicked point.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Core
{
	public partial class Terrain : GameObject, ICanHaveInvalidObjectId
	{
		public partial class GoJogging : Interaction<Sim, Sim>
		{
			public new static readonly ISoloInteractionDefinition Singleton = new Definition();

			/// <summary>
			/// Hash of the jog icon name, computed once and used by GetIconKey.
			/// </summary>
			private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_jog");

			private sealed class Definition : SoloSimInteractionDefinition<GoJogging>
			{
				/// <summary>
				/// The trait checks are ordered, so a sim who is both a Natural Born Performer and
				/// a Daredevil gets the performer name. The Blizzard buff selects the Daredevil
				/// name even without that trait.
				/// </summary>
				protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
				{
					if (actor.TraitManager.HasElement(TraitNames.NaturalBornPerformer))
					{
						return LocalizeString(actor.IsFemale, "NBPInteractionName");
					}
					if (actor.TraitManager.HasElement(TraitNames.Daredevil) || actor.BuffManager.HasElement(BuffNames.Blizzard))
					{
						return LocalizeString(actor.IsFemale, "DaredevilInteractionName");
					}
					return LocalizeString(actor.IsFemale, "InteractionName");
				}

				/// <summary>
				/// Below the athletic level the interaction is hidden, with no tooltip. At or above
				/// it, a fatigued sim or a vampire barred from fast running sees it greyed out with
				/// a tooltip.
				/// </summary>
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (a.SkillManager.GetSkillLevel(SkillNames.Athletic) >= JogHere.AthleticSkillLevelToJog)
					{
						if (a.BuffManager.HasElement(BuffNames.Fatigued) || !OccultVampire.IsNotVampireOrAllowedToFastRun(a))
						{
							greyedOutTooltipCallback = () => JogHere.JoggingGreyedOutTooltip(a);

							return false;
						}

						return true;
					}

					return false;
				}
			}

			/// <summary>
			/// Only the no-sweat tone gets the hygiene pause and resume callbacks, passed in as
			/// delegates.
			/// </summary>
			public override void ConfigureInteraction()
			{
				Athletic.HygienePauseCallback hygienePause = HygienePauseFunction;
				Athletic.HygieneResumeCallback hygieneResume = HygieneResumeFunction;

				List<Tone> tones = new List<Tone>
				{
					new Athletic.GoodPacingTone(),
					new Athletic.NoSweatTone(hygienePause, hygieneResume),
					new Athletic.PushSelfTone(),
					new Athletic.QuickBurstTone()
				};

				SetAvailableTones(tones);
			}

			/// <summary>
			/// Must run before StopFitness, which measures elapsed hours from the RunningStartTime
			/// recorded here.
			/// </summary>
			protected void StartFitness(Sim actor)
			{
				actor.AddCardioDelta(JogHere.DaysToReachCardioShape);
				RunningStartTime = SimClock.CurrentTime();
			}

			/// <summary>
			/// Credits the hours since StartFitness to mAthleticSkill, so Run must assign that
			/// field first. The stopped-working-out event carries the same hours.
			/// </summary>
			protected void StopFitness(Sim actor)
			{
				actor.ResetShapeDelta();
				var timeElapsed = SimClock.ElapsedTime(TimeUnit.Hours, RunningStartTime);

				mAthleticSkill.AddJoggingTime(timeElapsed);
				EventTracker.SendEvent(new IncrementalEvent(EventTypeId.kStoppedWorkingOut, Actor, null, timeElapsed));
			}

			protected override void AddExcludedDreams(ICollection<DreamNames> excludedDreams)
			{
				base.AddExcludedDreams(excludedDreams);

				excludedDreams.Add(DreamNames.workout);
				excludedDreams.Add(DreamNames.do_a_cardio_workout);
				excludedDreams.Add(DreamNames.go_jogging);
			}

			/// <summary>
			/// Run fires this every game minute. Once the sim is fatigued or may not fast run, it
			/// ends the jog and queues a GoHere to Destination. Run sets Destination to the jog's
			/// start point, so the sim walks back there. Time is still logged for the last minute.
			/// </summary>
			public void JogLoop()
			{
				// If the sim is fatigued or may not run, stop jogging and walk to the destination instead.
				if (Actor.BuffManager.HasElement(BuffNames.Fatigued) || !OccultVampire.IsNotVampireOrAllowedToFastRun(Actor))
				{
					Actor.AddExitReason(ExitReason.CanceledByScript);

					var goHere = GoHere.GetSingleton(Actor, Destination).CreateInstance(Target, Actor, GetPriority(), false, true) as GoHere;

					goHere.SetDestination(Destination, DestinationIsOnRoad);
					Actor.InteractionQueue.AddNext(goHere);
				}

				// Returns the minutes since mLastTime, which Run sets before the alarm starts.
				// That same amount goes to mTimeJogging and to the three time events below.
				var timeElapsed = SimClock.ElapsedTimeInMinutes(ref mLastTime);

				mTimeJogging += timeElapsed;
				EventTracker.SendEvent(new TimePassedEvent(EventTypeId.kJogged, Actor, null, timeElapsed));
				EventTracker.SendEvent(new TimePassedEvent(EventTypeId.kCardioTimeAdded, Actor, null, timeElapsed));
				EventTracker.SendEvent(new TimePassedEvent(EventTypeId.kWorkedOut, Actor, null, timeElapsed));
			}

			protected override bool Run()
			{
				var walkStyle = Actor.SimWalkStyle;

				mAthleticSkill = Actor.SkillManager.GetSkill<Athletic>(SkillNames.Athletic);

				// Skill at or above the fast-jog level picks the faster walk style. Otherwise the
				// plain jog style is used.
				if (mAthleticSkill.SkillLevel >= JogHere.AthleticSkillLevelToFastJog)
				{
					RequestWalkStyle(Sim.WalkStyle.FastJog);
				}
				else
				{
					RequestWalkStyle(Sim.WalkStyle.Jog);
				}

				// Records where the jog begins, so JogLoop can route the sim back to it.
				Destination = Actor.Position;
				mLastTime = SimClock.ElapsedTime(TimeUnit.Minutes);

				// First fires one minute after the jog starts, then every minute. The removal
				// calls at the end of Run stop it, and a reset deletes it.
				var jogTimer = Actor.AddAlarmRepeating(1, TimeUnit.Minutes, JogLoop, 1, TimeUnit.Minutes, "Jog Here: Check for Fatigued Buff", AlarmType.DeleteOnReset);
				// One-shot alarm that adds the Pumped buff after the tuned number of minutes.
				var pumpedTimer = Actor.AddAlarm(JogHere.AthleticTuning.MinsToAddPumped, TimeUnit.Minutes, AddPumped, "AthleticGameObject: Pumped", AlarmType.DeleteOnReset);
				// Each skill level lowers the fatigue rate by the tuned percentage. For example, a
				// per-level value of 0.08 at level 10 gives 1 - 0.8 = 0.2. Any result at or below
				// zero is clamped to 0.
				var fatigue = 1 - JogHere.AthleticTuning.DelayFatiguePercentagePerAthleticSkillLevel * mAthleticSkill.SkillLevel;
				if (fatigue <= 0) fatigue = 0.0f;
				// Fun gains at the normal rate unless the sim has the Athletic trait, which
				// applies its destress multiplier.
				var fun = 1.0f;
				if (Actor.TraitManager.HasElement(TraitNames.Athletic))
				{
					fun = JogHere.AthleticTuning.AthleticTraitDestressMultiplier;
				}

				StandardEntry();
				BeginCommodityUpdate(CommodityKind.Fun, fun);
				if (mAthleticSkill.IsFitnessNut())
				{
					// Fitness nuts lose no energy while jogging
					fatigue = 0.0f;
				}

				// The trait multipliers stack, so a sim with both traits gets their product
				// applied to the fatigue rate.
				var fatigueMultiplyer = 1.0f;
				if (Actor.TraitManager.HasElement(TraitNames.Athletic))
				{
					fatigueMultiplyer *= TraitTuning.AthleticTraitSimFatigueMultiplier;
				}

				if (Actor.TraitManager.HasElement(TraitNames.LycanthropyHuman))
				{
					fatigueMultiplyer *= TraitTuning.LycanthropyHumanTraitSimFatigueMultiplier;
				}

				// Registers the final fatigue rate, then starts every commodity update registered
				// so far.
				BeginCommodityUpdate(CommodityKind.Fatigue, fatigue * fatigueMultiplyer);
				BeginCommodityUpdates();

				StartFitness(Actor);

				// Four legs of 20 units: +x, +z, -x, then -z. Each leg is planned from wherever
				// the previous one ended. Because && short-circuits, no later leg runs once a leg
				// fails.
				var route = Actor.CreateRoute();

				route.PlanToPoint(new Vector3(Actor.Position.x + 20, Actor.Position.y, Actor.Position.z));

				var result = Actor.DoRoute(route);

				route = Actor.CreateRoute();
				route.PlanToPoint(new Vector3(Actor.Position.x, Actor.Position.y, Actor.Position.z + 20));
				result = result && Actor.DoRoute(route);

				route = Actor.CreateRoute();
				route.PlanToPoint(new Vector3(Actor.Position.x - 20, Actor.Position.y, Actor.Position.z));
				result = result && Actor.DoRoute(route);

				route = Actor.CreateRoute();
				route.PlanToPoint(new Vector3(Actor.Position.x, Actor.Position.y, Actor.Position.z - 20));
				result = result && Actor.DoRoute(route);

				// Runs whether or not the routes succeeded, so jogging time and the shape reset
				// are always applied.
				StopFitness(Actor);

				EndCommodityUpdates(result);
				StandardExit();

				// Removing both alarms here stops JogLoop and the pending Pumped buff once the jog
				// ends.
				Actor.RemoveAlarm(jogTimer);
				Actor.RemoveAlarm(pumpedTimer);
				Actor.BuffManager.UnpauseBuff(BuffNames.Pumped);

				return result;
			}

			public override ThumbnailKey GetIconKey()
			{
				return new ThumbnailKey(new ResourceKey(kIconNameHash, 0x2F7D0004, 0u), ThumbnailSize.Medium);
			}
		}

		/// <summary>
		/// Subclasses supply which tiles are candidates and how one is tested. This base chooses
		/// the closest candidate and routes the actor to it.
		/// </summary>
		public abstract class PuddleInteraction : TerrainInteraction
		{
			protected PuddleInteraction()
			{ }

			protected abstract bool TestTile(Vector3 pos);

			protected abstract Vector3[] GetValidTiles(ulong lotId, Vector3 startPos);

			/// <summary>
			/// Only tiles in the same room and on the same level as startPos, and passing TestTile,
			/// are considered. A tile with no objects within 0.7 units wins over any tile that has
			/// them. For example, an empty tile at distance 3 is chosen over a cluttered one at
			/// distance 1. The result is Vector3.Invalid when no tile qualifies.
			/// </summary>
			protected Vector3 GetClosestPuddle(ulong lotId, Vector3 startPos)
			{
				var defaultMin = float.MaxValue;
				var closestWater = Vector3.Invalid;
				var clearMin = float.MaxValue;
				var closestClear = Vector3.Invalid;
				var validTiles = GetValidTiles(lotId, startPos);
				var startLoc = default(LotLocation);

				World.GetLotLocationAtFloor(startPos, ref startLoc);
				foreach (var pos in validTiles)
				{
					var loc = default(LotLocation);

					World.GetLotLocationAtFloor(pos, ref loc);
					if (loc.mRoom != startLoc.mRoom || loc.mLevel != startLoc.mLevel || !TestTile(pos)) continue;
					var hor = pos.x - startPos.x;
					var ver = pos.z - startPos.z;
					// Squared distance on the x/z plane; height is ignored. Skipping the square
					// root does not change which tile is closest.
					var curMin = hor * hor + ver * ver;
					var objs = Queries.GetObjects<IGameObject>(pos, 0.7f);

					if (objs.Length == 0)
					{
						if (curMin < defaultMin)
						{
							defaultMin = curMin;
							closestWater = pos;
						}
					}
					else if (curMin < clearMin)
					{
						clearMin = curMin;
						closestClear = pos;
					}
				}

				if (closestWater == Vector3.Invalid)
				{
					return closestClear;
				}

				return closestWater;
			}

			/// <summary>
			/// Reads puddleMask as a 4x4 grid of sub-cells within the tile. Bit i maps to column i
			/// % 4 and row i / 4, and each set bit yields the sub-cell's center. For example, bit 6
			/// gives x = 2, z = 1, offsets 0.625 and 0.375. Points are computed in lot space,
			/// mapped to world space, then given the floor height of the tile's level.
			/// </summary>
			private List<Vector3> GetMiniPuddleLocations(ulong lotId, LotLocation loc, ushort puddleMask)
			{
				const ushort bit = 1;
				var miniPuddleLocations = new List<Vector3>();
				var currentLot = LotManager.GetLot(lotId);
				var inverseTransform = currentLot.WorldToLotTransform;
				int tile;

				for (tile = 0; tile < 16; tile++)
				{
					if ((puddleMask >> tile & bit) == 0) continue;
					var x = tile % 4;
					var z = tile / 4;
					var xDelta = 0.25f * x + 0.125f;
					var zDelta = 0.25f * z + 0.125f;
					var tmpPos = new Vector3(loc.mX + xDelta, 0, loc.mZ + zDelta);
					var pos = inverseTransform.InverseTransformPoint(tmpPos);

					pos.y = World.GetLevelHeight(pos.x, pos.z, loc.mLevel);
					miniPuddleLocations.Add(pos);
				}

				return miniPuddleLocations;
			}

			/// <summary>
			/// If the tile's mask lacks any bit of full, the target is moved to a random set
			/// sub-cell. With no bits set, the original point is kept.
			/// </summary>
			protected bool RouteToPuddle(ulong lotId, Vector3 pos, bool mopPuddle)
			{
				var loc = default(LotLocation);

				World.GetLotLocationAtFloor(pos, ref loc);
				var puddleMask = World.GetPuddleMask(lotId, loc);
				const ushort full = 0x0660;

				if ((puddleMask & full) != full)
				{
					var miniPuddleLocations = GetMiniPuddleLocations(lotId, loc, puddleMask);

					if (miniPuddleLocations.Count > 0)
					{
						pos = RandomUtil.GetRandomObjectFromList(miniPuddleLocations);
					}
				}

				var route = Actor.CreateRoute();
				var destination = new RouteDestinations.RadialRangeDestination { mCenterPoint = pos };

				// Mopping stands the actor at least one unit away, facing the puddle. Otherwise
				// the actor stands within 0.3 units of the puddle itself.
				if (mopPuddle)
				{
					destination.mFacingPreference = RouteOrientationPreference.TowardsObject;
					destination.mfMinRadius = 1.0f;
				}
				else
				{
					destination.mFacingPreference = RouteOrientationPreference.Default;
					destination.mfMinRadius = 0f;
					destination.mfMaxRadius = .3f;
					destination.ScoreFunctionWeights[2] = 1;
				}

				destination.mfPreferredSpacing = .1f;
				route.AddDestination(destination);
				// Limits the route to the puddle's room and to inside areas only.
				route.SetValidRooms(lotId, new[] { loc.mRoom });
				route.SetOption(Route.RouteOption.AllowOnlyInside, true);
				route.Plan();

				// Only a mopping route gets a second plan, with the unframed-destination
				// preference turned off. A failed non-mopping plan goes straight to DoRoute.
				if (!route.PlanResult.Succeeded() && mopPuddle)
				{
					route.SetOption(Route.RouteOption.UnframedDestinationIsPreferred, false);
					route.Plan();
				}

				return Actor.DoRoute(route);
			}

			public void SetDestination(Vector3 destination)
			{
				Destination = destination;
			}
		}

		public abstract class PetPuddleInteraction : PuddleInteraction
		{
			/// <summary>
			/// The actor and target test always passes. Filtering comes from the hit-point check in
			/// the parameter test, which reports a bad terrain type.
			/// </summary>
			public class PetPuddleInteractionDefinition<T> : InteractionDefinition<Sim, Terrain, T> where T : InteractionInstance, new()
			{
				protected override bool Test(Sim actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (!SplashInPuddle.IsHitPointValid(parameters.Hit, false))
					{
						return InteractionTestResult.Gen_BadTerrainType;
					}

					return base.Test(ref parameters, ref greyedOutTooltipCallback);
				}
			}

			public override ThumbnailKey GetIconKey()
			{
				const string thumbKey = "iq_puddle_interactions";
				var resourceKey = ResourceKey.CreatePNGKey(thumbKey, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP3));
				var thumb = new ThumbnailKey(resourceKey, ThumbnailSize.Medium);

				return thumb;
			}


			protected override bool TestTile(Vector3 pos)
			{
				return SplashInPuddle.IsPuddleValid(pos, false, false);
			}

			/// <summary>
			/// Starts from the lot's rain puddle positions and appends the world position of each
			/// non-rain puddle. The startPos argument plays no part.
			/// </summary>
			protected override Vector3[] GetValidTiles(ulong lotId, Vector3 pos)
			{
				var locs = SplashInPuddle.GetNonRainPuddlesOnLot(lotId);
				var tiles = World.GetRainPuddles(lotId);

				foreach (var loc in locs)
				{
					var result = Vector3.Invalid;

					World.GetWorldPosition(lotId, loc, ref result);
					tiles.Add(result);
				}

				return tiles.ToArray();
			}
		}

		public class DrinkPuddle : PetPuddleInteraction
		{
			/// <summary>
			/// Drink duration for dogs. LoopDelegate compares it with the loop lifetime.
			/// </summary>
			[Tunable, TunableComment("Description:  Minutes it takes a dog to drink the puddle")]
			private static float kDogDrinkTime = 3f;

			[Tunable, TunableComment("Description:  Minutes it taskes a cat to drink the puddle")]
			private static float kCatDrinkTime = 5f;

			public static readonly InteractionDefinition Singleton = new Definition();

			private sealed class Definition : PetPuddleInteractionDefinition<DrinkPuddle> { }

			/// <summary>
			/// A lot id of 0 or ulong.MaxValue means the hit is not on a normal lot. That case uses
			/// world-lot routing, and no tile removal happens later.
			/// </summary>
			protected override bool Run()
			{
				var loc = default(LotLocation);
				var lotId = World.GetLotLocation(Hit.mPoint, ref loc);
				var pos = Hit.mPoint;

				if (lotId == ulong.MaxValue || lotId == 0)
				{
					if (!SplashInPuddle.RouteToWorldLotPuddle(Actor, pos)) return false;
				}
				else
				{
					pos = GetClosestPuddle(lotId, pos);

					if (!RouteToPuddle(lotId, pos, false)) return false;
				}

				// Checks the spot reached. If an object blocks it, the actor shows that object in
				// a route-failure balloon before quitting.
				if (!SplashInPuddle.IsPuddleValid(pos, true, false, out GameObject failingActor))
				{
					if (failingActor != null)
					{
						Actor.PlayRouteFailure(failingActor.GetThoughtBalloonThumbnailKey());
					}

					Actor.AddExitReason(ExitReason.RouteFailed);

					return false;
				}

				EnterStateMachine("Puddle", "Enter", "x");
				Actor.LookAtManager.DisableLookAts();
				BeginCommodityUpdates();
				AnimateSim("Loop Drink");

				var success = DoLoop(ExitReason.Default, LoopDelegate, mCurrentStateMachine);

				// Removes the puddle at the clicked tile, not the tile routed to, whether or not
				// the loop succeeded.
				if (lotId != ulong.MaxValue && lotId != 0 && World.HasPuddle(lotId, loc))
				{
					PuddleManager.RemovePuddle(lotId, loc);
				}

				EndCommodityUpdates(success);
				AnimateSim("Exit");
				Actor.LookAtManager.EnableLookAts();

				return success;
			}

			/// <summary>
			/// The loop ends once the loop lifetime passes the species drink time (cat, or
			/// otherwise dog), or once the puddle under the actor stops being valid.
			/// </summary>
			private void LoopDelegate(StateMachineClient smc, LoopData ld)
			{
				var maxTime = Actor.IsCat ? kCatDrinkTime : kDogDrinkTime;

				if (ld.mLifeTime > maxTime)
				{
					Actor.AddExitReason(ExitReason.Finished);
				}

				if (!SplashInPuddle.IsPuddleValid(Actor.Position, true, false))
				{
					Actor.AddExitReason(ExitReason.Finished);
				}
			}
		}

		public class PlayInPuddle : PetPuddleInteraction
		{
			[Tunable, TunableComment("Description:  Chance that the puddle will spread after being played in")]
			private static float kSpreadChance = 25f;

			[Tunable, TunableComment("Description:  Chance that the puddle will dissapear after being played in")]
			private static float kDisappearChance = 25f;

			[Tunable, TunableComment("Description:  Max amount of time (in minutes) to play in the puddle")]
			private static float kMaxPlayTime = 30f;

			public static readonly InteractionDefinition Singleton = new Definition();

			private sealed class Definition : PetPuddleInteractionDefinition<PlayInPuddle>
			{
				/// <summary>
				/// Neat pets never choose this on their own, but the player can still direct them
				/// to it.
				/// </summary>
				protected override bool Test(Sim actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (isAutonomous && actor.TraitManager.HasElement(TraitNames.NeatPet))
					{
						return false;
					}

					return base.Test(actor, target, isAutonomous, ref greyedOutTooltipCallback);
				}
			}

			protected override bool Run()
			{
				var loc = default(LotLocation);
				var lotId = World.GetLotLocation(Hit.mPoint, ref loc);
				var pos = Hit.mPoint;

				if (lotId == ulong.MaxValue || lotId == 0)
				{
					if (!SplashInPuddle.RouteToWorldLotPuddle(Actor, pos)) return false;
				}
				else
				{
					pos = GetClosestPuddle(lotId, pos);

					if (!RouteToPuddle(lotId, pos, false)) return false;
				}

				if (!SplashInPuddle.IsPuddleValid(pos, true, false, out GameObject failingActor))
				{
					if (failingActor != null)
					{
						Actor.PlayRouteFailure(failingActor.GetThoughtBalloonThumbnailKey());
					}

					Actor.AddExitReason(ExitReason.RouteFailed);

					return false;
				}

				EnterStateMachine("Puddle", "Enter", "x");
				BeginCommodityUpdates();
				EventTracker.SendEvent(EventTypeId.kPlayInPuddle, Actor);
				AnimateSim("Loop Play");

				var success = DoLoop(ExitReason.Default, LoopDelegate, mCurrentStateMachine);

				if (lotId != ulong.MaxValue && lotId != 0 && World.HasPuddle(lotId, loc))
				{
					// With the default values the weights are 25, 25 and 50. Index 0 spreads a new
					// puddle at the actor, index 1 removes the clicked tile's puddle only if the
					// loop succeeded, and index 2 changes nothing.
					var leftOverChance = 100f - kSpreadChance - kDisappearChance;
					var index = RandomUtil.GetWeightedIndex(new[] { kSpreadChance, kDisappearChance, leftOverChance });

					switch (index)
					{
						case 0:
							PuddleManager.AddPuddle(Actor.Position);
							break;
						case 1:
							if (success)
							{
								PuddleManager.RemovePuddle(lotId, loc);
							}
							break;
					}
				}

				EndCommodityUpdates(success);
				AnimateSim("Exit");

				return success;
			}

			/// <summary>
			/// Same exit rules as drinking, with a single maximum play time for every pet.
			/// </summary>
			private void LoopDelegate(StateMachineClient smc, LoopData ld)
			{
				if (ld.mLifeTime > kMaxPlayTime)
				{
					Actor.AddExitReason(ExitReason.Finished);
				}

				if (!SplashInPuddle.IsPuddleValid(Actor.Position, true, false))
				{
					Actor.AddExitReason(ExitReason.Finished);
				}
			}
		}

		private sealed partial class AbsorbPuddle : PuddleInteraction
		{
			/// <summary>
			/// Jig created at the start of Run. It is destroyed at the end of Run, or in Cleanup if
			/// Run never reaches its end.
			/// </summary>
			private IGameObject mJig;

			public override ThumbnailKey GetIconKey()
			{
				var thumb = new ThumbnailKey(ResourceKey.CreatePNGKey("w_absorb_puddle", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7)), ThumbnailSize.Large);

				return thumb;
			}

			/// <summary>
			/// Absorbs the nearest puddle tile repeatedly. It stops when no tile passes TestTile or
			/// when the actor gets an exit reason. success only becomes true after one pass
			/// completes without an exit reason, while Run itself always returns true.
			/// </summary>
			protected override bool Run()
			{
				mJig = GlobalFunctions.CreateJigFromObject("TrashPileIndoor");
				AcquireStateMachine("AbsorbPuddle");
				SetActor("x", Actor);

				var loc = default(LotLocation);
				var lotId = World.GetLotLocation(Hit.mPoint, ref loc);
				var pos = Hit.mPoint;

				StandardEntry();
				BeginCommodityUpdates();

				var success = false;

				while (true)
				{
					// Every pass searches again from the original hit point, not from the tile
					// just absorbed.
					pos = Hit.mPoint;
					pos = GetClosestPuddle(lotId, pos);

					if (pos == Vector3.Invalid)
					{
						break;
					}

					AbsorbTile(lotId, pos, mJig);

					if (Actor.HasExitReason())
					{
						break;
					}

					success = true;
				}

				// Nulling the field after Destroy keeps Cleanup from destroying the jig a second
				// time.
				if (mJig != null)
				{
					mJig.Destroy();
					mJig = null;
				}

				EndCommodityUpdates(success);
				StandardExit();

				return true;
			}
			public override void Cleanup()
			{
				if (mJig != null)
				{
					mJig.Destroy();
					mJig = null;
				}

				base.Cleanup();
			}

			/// <summary>
			/// Candidates are the puddles World.GetPuddles reports for the start point's lot
			/// location, each turned into a world position.
			/// </summary>
			protected override Vector3[] GetValidTiles(ulong lotId, Vector3 pos)
			{
				var loc = new LotLocation();

				World.GetLotLocationAtFloor(pos, ref loc);

				var puddles = World.GetPuddles(lotId, loc);
				var puddlePositions = new List<Vector3>();

				foreach (var puddle in puddles)
				{
					var result = Vector3.Invalid;

					World.GetWorldPosition(lotId, puddle, ref result);
					puddlePositions.Add(result);
				}

				return puddlePositions.ToArray();
			}

			protected override bool TestTile(Vector3 pos)
			{
				return TestTargetTile(pos);
			}

			/// <summary>
			/// Static, so it can be called without an interaction. It is false whenever the point's
			/// lot id is 0.
			/// </summary>
			public static bool TestTargetTile(Vector3 pos)
			{
				var loc = LotLocation.Invalid;
				var lotId = World.GetLotLocation(pos, ref loc);

				return lotId != 0 && World.HasPuddle(lotId, loc);
			}
		}
	}
}
