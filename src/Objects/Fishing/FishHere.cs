/*
 * Runs the terrain interaction in which a Sim fishes at a clicked water point. Definition checks
 * the hit surface and the Sim's posture. Run then takes one of four paths to reach the water: a
 * pool slot, a shoreline spot, a houseboat edge, or a seat in a boat. It sets up the state
 * machine, effects and bait, then hands control to LoopFunc through DoLoop. On each tick, LoopFunc
 * compares the loop lifetime with mLoopLengthForNextFish; when the time is reached, it rolls for
 * nothing, a box item weighted from the parallel lists sBoxData and sBoxChances, or a fish. Every
 * fish caught increments mNumberFishCaught, which CountedFishStage reads, and Cleanup releases the
 * bait, the effects and the boat.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.Island;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;

namespace Sims3.Gameplay.Objects.Fishing
{
	using Fishing = Sims3.Gameplay.Skills.Fishing;
	using BaitInfo = Sims3.Gameplay.Skills.Fishing.BaitInfo;

	/// <summary>
	/// Pointer-based fishing interaction on terrain; one instance lives for one fishing session and
	/// holds its routing result, bait and catch timing.
	/// </summary>
	public class FishHere : TerrainInteraction, IPondInteraction, ICannotStartInPool
	{
		public static readonly InteractionDefinition Singleton = new Definition();
		/// <summary>
		/// Distance moved back from a pool slot along the slot's facing in CreateRouteToPool; for a
		/// slot at (10,0,5) facing +x the Sim aims for (9.5,0,5).
		/// </summary>
		private const float kSlotPosOffset = 0.5f;
		/// <summary>
		/// Offset applied to the three ray end points in CanPlayFishingAnimFromPos, giving one
		/// point 0.15 above the raised position and two points 0.15 to each side and 0.15 lower.
		/// </summary>
		private const float kRayCastSpread = 0.15f;
		[Tunable]
		private static int kEstimatedTimeToCatchOneFish = 50;
		[Tunable, TunableComment("Range:  Positive intergers  Description:  The amount of fish to catch in the medium stage")]
		private static int kNumberOfFishToCatchInMediumStage = 5;
		[TunableComment("Time in Sim Minutes before we show a TNS about come back to fish here later.")]
		[Tunable] private static float kTimeToShowFishingTns = 60;
		[TunableComment("Chance your Sim will play the reel in animation and catch nothing.")]
		[Tunable]
		new public static float kChanceOfPlayingLostFishAnim = 0.5f;
		[Tunable,TunableComment("Design intent wwas to make this more often than for normal sims.  Please tune relative.")]
		new public static float kChanceOfPlayingLostFishAnimIfClumsy = 0.7f;
		static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_fish");
		/// <summary>
		/// Incremented once per fish in LoopFunc; boxes and empty reels do not count.
		/// CountedFishStage divides it by its goal.
		/// </summary>
		int mNumberFishCaught;
		/// <summary>
		/// Kept so that ShouldReplace can tell whether another FishHere is still in its first,
		/// open-ended stage.
		/// </summary>
		Stage mIndefiniteStage;
		/// <summary>
		/// Set in Run from the fishing data. While it is true, LoopFunc forces every roll to
		/// FishType.None; it is cleared once the notification has been shown.
		/// </summary>
		bool mShowTns=false;
		[TunableComment("Time after the No Fish TNS shows before it is possible a fish can be caught.")]
		[Tunable]
		private static float kTimeToCatchPostTns = 30f;
		/// <summary>
		/// Marked in use in the inventory by FindProperBait and released both after DoLoop in Run
		/// and in Cleanup.
		/// </summary>
		IFishBait BaitInUse; // Can be null if no bait is to be used.
		[Tunable]
		private static float kAnglerFunPerHour = 10f;
		[Tunable]
		[TunableComment("Chance your bait is lost when you catch a fish with it.")]
		private static float kPercentChanceBaitLost = 10f;

		[TunableComment("Level in which no bait used lesson will be triggered.")]
		[Tunable]
		private static int kNoBaitUsedLesson = 5;

		[Tunable]
		[TunableComment("Threshold for distance checking, (Note: It's square distance.)")]
		private static float kDistanceThreshold = 160000f;

		[TunableComment("Maximum distance you will effectively fish from houseboat (Note: Not a squared distance)")]
		[Tunable]
		private static float kMaxDistanceFromHouseboat = 10f;

		/// <summary>
		/// When this is false, Run takes the bait remembered on the skill from the previous session
		/// and ignores BaitInfoSelected.
		/// </summary>
		public bool BaitSelected=false;
		public BaitInfo BaitInfoSelected=null;
		bool mIsAngler;

		/// <summary>
		/// Relative weights kept parallel to sBoxData: entry i weights box i. ParseBoxData adds to
		/// both lists together so the indices stay aligned.
		/// </summary>
		private static List<int> sBoxChances = new List<int>();

		struct BoxData
		{
			public string ItemName;
			public bool Happy;
			/// <summary>
			/// Falls back to (WorldType)(-1) when the column does not parse. LoopFunc skips the box
			/// only when this is neither Undefined nor the current world type.
			/// </summary>
			public WorldType AllowedWorldType;
			/// <summary>
			/// A null or empty list, or one that contains WorldName.Undefined, lets the box appear
			/// in any world.
			/// </summary>
			public List<WorldName> AllowedWorlds;
		}

		private static List<BoxData> sBoxData = new List<BoxData>();
		/// <summary>
		/// Filled by PrepFishing from the spot and hit type; it supplies the timing of each catch,
		/// the catch rolls and the decision to show the notification.
		/// </summary>
		protected FishingData mFishingData = null;

		protected VisualEffect mFishingLineVfx;
		protected VisualEffect mBobberVfx;

		/// <summary>
		/// An absolute loop lifetime, not an interval: LoopFunc rolls once it is passed and then
		/// adds the next interval to it.
		/// </summary>
		protected float mLoopLengthForNextFish = 0;

		/// <summary>
		/// Set when the Sim starts on a houseboat lot. It selects houseboat routing, a state
		/// machine parameter and the houseboat splash effects.
		/// </summary>
		bool mIsHouseboat = false;
		/// <summary>
		/// Non-null when the Sim fishes from a boat seat; this switches the state machine, exit
		/// animation and box handling to the boat variants.
		/// </summary>
		SittingInBoat mSittingInBoatPosture = null;

		#region TerrainInteraction Overrides
		/// <summary>
		/// Decides whether the hit surface allows fishing. Ocean is allowed unless the Sim is
		/// swimming in ocean water. Ponds, and terrain holding a FishingSpot, also require
		/// PondManager.ArePondsLiquid. Pool water, reached through a portal hit or through terrain
		/// inside a pool, is allowed only for children and Childish or Insane Sims who are not
		/// swimming. Every other hit type fails.
		/// </summary>
		public static bool FishTestTerrain(ref InteractionInstanceParameters parameters)
		{
			Sim actor = (parameters.Actor as Sim);

			GameObjectHit hit = parameters.Hit;

			bool isTerrainWater = false;
			SwimmingInPool pool = actor.Posture as SwimmingInPool;
			switch (hit.mType)
			{
				case GameObjectHitType.WaterOcean:
					return pool == null || !pool.ContainerIsOcean;
				case GameObjectHitType.WaterPond:
					return PondManager.ArePondsLiquid() && (pool == null || !pool.ContainerIsOcean);
				case GameObjectHitType.WaterPortal:
					isTerrainWater = true;
					break;
				case GameObjectHitType.Terrain:
					// A fishing spot object placed on terrain is treated like a pond and skips the
					// pool check below.
					FishingSpot spot = GameObject.GetObject(new ObjectGuid(hit.mId)) as FishingSpot;
					if (spot != null)
					{
						return PondManager.ArePondsLiquid() && (pool == null || !pool.ContainerIsOcean);
					}
					isTerrainWater = World.IsInPool(hit.mPoint);
					break;
			}
			if (isTerrainWater)
			{
				// Only these Sims may fish in pool water, and a Sim already in a swimming posture
				// is still refused.
				if (actor.SimDescription.Age == CASAgeGenderFlags.Child || actor.TraitManager.HasElement(TraitNames.Childish) || actor.TraitManager.HasElement(TraitNames.Insane))
				{
					return pool == null;
				}
			}

			return false;
		}

		/// <summary>
		/// Captures the Sim and the bait kind so that the greyed-out tooltip delegate can build its
		/// localized text later, when the UI asks for it.
		/// </summary>
		class FishingGreyedOutHelper
		{
			bool mLiveBait;
			Sim mSim;
			public FishingGreyedOutHelper(Sim sim, bool liveBait)
			{
				mSim = sim;
				mLiveBait = liveBait;
			}
			public string GreyedOutTip()
			{
				if (mLiveBait)
				{
					return Localization.LocalizeString("Gameplay/Objects/Fishing:NoValidLiveBait", new object[] { mSim });
				}
				else
				{
					return Localization.LocalizeString("Gameplay/Objects/Fishing:NoValidBait", new object[] { mSim });
				}
			}
		};


		//Returns true if they have the bait they are looking for.
		public static bool FishTestBait(ref InteractionInstanceParameters parameters, ItemTestFunction baitTest, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			Sim actor = (parameters.Actor as Sim);
			// Needs at least one bait that is not in use and passes baitTest. A null test selects
			// the live-bait wording of the tooltip.
			if (!parameters.Actor.Inventory.ContainsTypeNotInUse(typeof(IFishBait), 1, baitTest))
			{
				FishingGreyedOutHelper helper = new FishingGreyedOutHelper(actor, (baitTest==null));
				greyedOutTooltipCallback = new GreyedOutTooltipCallback(helper.GreyedOutTip);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Inventory item test that matches bait by Key alone; customData must be a BaitInfo, as
		/// every caller here supplies.
		/// </summary>
		private static bool SameBaitType(IGameObject obj, object customData)
		{
			IFishBait bait = obj as IFishBait;
			if (bait == null)
			{
				return false;
			}
			BaitInfo info = customData as BaitInfo;
			return (bait.Key == info.Key);
		}

		/// <summary>
		/// Stricter item test that matches both Key and quality; FindProperBait tries this one
		/// first.
		/// </summary>
		private static bool SameBaitTypeAndQuality(IGameObject obj, object customData)
		{
			IFishBait bait = obj as IFishBait;
			if (bait == null)
			{
				return false;
			}
			BaitInfo info = customData as BaitInfo;
			return (bait.Key == info.Key && bait.GetQuality() == info.Quality);
		}

		/// <summary>
		/// Adds one box entry per row whose ProductVersion parses and is installed; other rows are
		/// skipped. Each kept row appends to sBoxData and sBoxChances together, with the weight
		/// defaulting to 1 when RelativeProbability does not parse. The lists are appended to and
		/// never cleared here, so parsing the same table twice duplicates every entry.
		/// </summary>
		public static void ParseBoxData(XmlDbTable table)
		{
			if (table != null)
			{
				ProductVersion prodVersion;
				foreach (XmlDbRow row in table.Rows)
				{
					if(ParserFunctions.TryParseEnum<ProductVersion>(row["ProductVersion"], out prodVersion, ProductVersion.Undefined)
						&& GameUtils.IsInstalled(prodVersion))
					{
						BoxData box = new BoxData();
						box.ItemName = row["ItemDbName"];
						box.Happy = ParserFunctions.ParseBool(row["Happy"]);
						ParserFunctions.TryParseEnum<WorldType>(row["AllowedWorldType"], out box.AllowedWorldType, (WorldType)(-1));
						ParserFunctions.TryParseCommaSeparatedList<WorldName>(row["AllowedWorldNames"], out box.AllowedWorlds, (WorldName)(-1));
						sBoxData.Add(box);
						int chance = ParserFunctions.ParseInt(row["RelativeProbability"], 1);
						sBoxChances.Add(chance);
					}
				}
			}
		}

		public static void ValidateFishingBoxItems()
		{
		}

		/// <summary>
		/// Sets up three stages in order: fish indefinitely, catch a fixed number of fish, and a
		/// skill-based stage for Fishing.
		/// </summary>
		public override void ConfigureInteraction()
		{
			List<Stage> stageList = new List<Stage>();
			mIndefiniteStage = new IndefiniteStage(Localization.LocalizeString("Gameplay/Objects/Fishing:FishIndefiniteStage"), true);
			stageList.Add(mIndefiniteStage);

			stageList.Add(CountedFishStage.MakeCountedStage(kNumberOfFishToCatchInMediumStage));

			stageList.Add(new SkillStage(Localization.LocalizeString("Gameplay/Objects/Fishing:FishSkillStage"), SkillNames.Fishing, Actor, GetCommodityUpdate(CommodityKind.SkillFishing), false, true));
			SetStages(stageList);
		}

		/// <summary>
		/// Stage whose progress is the fraction of the goal caught, capped at 1; with a goal of 5,
		/// 3 fish give 0.6 and 7 fish give 1.
		/// </summary>
		class CountedFishStage : SimpleStage
		{
			int mGoalCount;

			public static CountedFishStage MakeCountedStage(int count)
			{
				return new CountedFishStage(Localization.LocalizeString("Gameplay/Objects/Fishing:FishCountedStage", new object[] { count }), count);
			}

			private CountedFishStage()
			{
			}

			/// <summary>
			/// The estimated duration is the goal count times the per-fish estimate; progress
			/// itself comes from CountedComplete.
			/// </summary>
			public CountedFishStage(string name, int count)
				: base(name, count * (float)kEstimatedTimeToCatchOneFish, null, false, true, true)
			{
				mGoalCount = count;
				mCompletionTest = new CompletionTest(CountedComplete);
			}

			float CountedComplete(InteractionInstance inst)
			{
				// Both counts are cast to float before dividing, so the result is not truncated to
				// 0 by integer division.
				float timeDistanceRatio = (float)(inst as FishHere).mNumberFishCaught / (float)mGoalCount;
				timeDistanceRatio = Math.Min(timeDistanceRatio, 1);
				return timeDistanceRatio;
			}

			public override ResourceKey GetIconKey()
			{
				return ResourceKey.CreatePNGKey("hud_interactions_stage_x5", 0);
			}
		};

		/// <summary>
		/// Reports zero progress for any instance.
		/// </summary>
		private float IndefiniteCompletion (InteractionInstance inst) {
			return 0;
		}

		/// <summary>
		/// Releases the bait only if the inventory still marks it in use, disposes both effects,
		/// and tells a boat that the Sim stopped fishing, all before the base cleanup.
		/// </summary>
		public override void Cleanup()
		{
			if (BaitInUse != null && Actor.Inventory.GetInUse(BaitInUse))
			{
				Actor.Inventory.SetNotInUse(BaitInUse);
			}
			if (mFishingLineVfx != null)
			{
				mFishingLineVfx.Dispose();
				mFishingLineVfx = null;
			}
			if (mBobberVfx != null)
			{
				mBobberVfx.Dispose();
				mBobberVfx = null;
			}
			if (mSittingInBoatPosture != null)
			{
				Boat boat = mSittingInBoatPosture.Container as Boat;
				if (boat != null)
				{
					boat.SimStoppedFishing(Actor);
				}
			}

			base.Cleanup();
		}

		/// <summary>
		/// Routes to a point just outside the nearest pool. It plans to the pool's outside routing
		/// slots, reads which slot was chosen, and replans to a point half a unit back from it. If
		/// that point fails, the slot is dropped and the rest are tried. It returns false if there
		/// is no pool, if slot planning fails, or once every slot is exhausted; on success r holds
		/// the plan to the point.
		/// </summary>
		public static bool CreateRouteToPool(Route r, ulong lotId, Vector3 worldPos)
		{
			Pool pool = Pool.GetPoolNearestPoint(worldPos);
			bool shouldPlanToPoint = false;
			if (pool != null)
			{
				List<Slot> slotList = new List<Slot>(pool.PoolPortalComponent.GetRoutingSlotsForGroup(PoolPortalComponent.RoutingSlotGroup.Outside));

				while (slotList.Count > 0)
				{
					RoutePlanResult result = r.PlanToSlot(pool, slotList.ToArray());
					if (!result.Succeeded())
					{
						return false;
					}

					// The route planner records the chosen slot as a name hash, which is cast back
					// to a Slot here.
					Slot slot = (Slot)r.PlanResult.mDestSlotNameHash;

					Matrix44 slotMatrix = pool.GetMatrixOfSlot(slot);

					Vector3 goodPos = slotMatrix.pos.V3 - slotMatrix.at.V3 * FishHere.kSlotPosOffset;
					if (r.PlanToPoint(goodPos).Succeeded())
					{
						shouldPlanToPoint = true;
						break;
					}

					// Dropping the rejected slot makes the next plan choose among the slots that
					// remain.
					slotList.Remove(slot);
				}
			}
			return shouldPlanToPoint;
		}

        /// <summary>
        /// Checks that the casting animation has a clear line of sight. The actor position is
        /// raised by a fixed 1.0676, and the pond point is flattened to that height, so comingDir
        /// is horizontal and points from the water toward the actor. Each of three rays starts 3
        /// units from the actor toward the water and ends at one of the spread points around the
        /// raised position. The check fails on the first blocked ray.
        /// </summary>
        public static bool CanPlayFishingAnimFromPos(Vector3 candidateActorPos, Vector3 pointInPond)
        {
            candidateActorPos.y += 1.0676f;

            Vector3 vecActorToPoint = new Vector3(pointInPond.x, candidateActorPos.y, pointInPond.z);
            Vector3 comingDir = (candidateActorPos - vecActorToPoint).Normalize();
            Vector3 upDir = Vector3.UnitY;
            Vector3 left = Vector3.CrossProduct(comingDir, upDir);

            Vector3[] rayCheckFromTargetPos = new Vector3[3]
            {
                candidateActorPos + Vector3.UnitY * kRayCastSpread,
                candidateActorPos + (-left - Vector3.UnitY) * kRayCastSpread,
                candidateActorPos + (left - Vector3.UnitY) * kRayCastSpread,
            };

            bool allOk = true;
            for (int i = 0; allOk && i < rayCheckFromTargetPos.Length; i++)
            {
                if (!World.CanSeePoint(candidateActorPos - (comingDir * 3), rayCheckFromTargetPos[i], ObjectGuid.InvalidObjectGuid))
                {
                    allOk = false;
                }
            }

            return allOk;
        }

		/// <summary>
		/// Picks a fishing spot on a houseboat. trySpot arrives in houseboat display coordinates
		/// and is converted to world space. A target farther than kMaxDistanceFromHouseboat from
		/// the lot edge is pulled in along the same line: a target 25 units out becomes one 10
		/// units out, and both trySpot and newTargetPos are updated. A location is then searched
		/// near a point 1.5 units inside the edge, routed to, and faced.
		/// </summary>
		public static bool RouteToFishingLocationOnHouseboat(Sim sim, ref Vector3 trySpot, Sim Actor, GameObjectHitType hitType, ulong hitObjectId, ref Vector3 newTargetPos )
		{
			Lot lot = Actor.LotCurrent;
			Houseboat houseboat = lot.GetHouseboat();
			if (houseboat == null)
			{
				sim.PlayRouteFailure();
				return false;
			}

			Vector3 worldTarget;
			if (!World.GetHouseboatDisplayToWorldPosition(lot.LotId, trySpot, out worldTarget))
			{
				sim.PlayRouteFailure();
				return false;
			}

			Vector3 closestPoint, normal;
			lot.GetClosestPointOnLotBoundary(worldTarget, out closestPoint, out normal);

			Vector3 edgeDiff = closestPoint - worldTarget;
			if (edgeDiff.LengthSqr() > kMaxDistanceFromHouseboat * kMaxDistanceFromHouseboat)
			{
				edgeDiff = edgeDiff.Normalize();
				worldTarget = closestPoint - edgeDiff * kMaxDistanceFromHouseboat;

				if (!World.GetWorldToHouseboatDisplayPosition(lot.LotId, worldTarget, out trySpot))
				{
					sim.PlayRouteFailure();
					return false;
				}

				newTargetPos = trySpot;
			}

            // The helper keeps the world target and the edge start point for the placement
            // callbacks; the second search pass may overwrite its target.
            FglOnHouseboatTestFuncHelper testFuncHelper = new FglOnHouseboatTestFuncHelper(lot, sim, worldTarget, closestPoint);

            // The fishing animation is pretty long and different from normal routing convention.
			closestPoint -= 1.5f * normal;

			// The first pass keeps the original target. If it fails, a second pass lets each
			// candidate choose its own target out over the water, and newTargetPos is converted
			// from that target.
			World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(closestPoint);
			fglParams.RequiredRoomID = 0;
			fglParams.PlacementCheckFunc = new ValidatePlacementDelegate(testFuncHelper.IsValidSpot);

			Vector3 actOut;
			Vector3 actDir;
			if (!GlobalFunctions.FindGoodLocation(sim, fglParams, out actOut, out actDir))
			{
				fglParams.PlacementCheckFunc = new ValidatePlacementDelegate(testFuncHelper.IsValidSpotWithNewTarget);

				if ((!GlobalFunctions.FindGoodLocation(sim, fglParams, out actOut, out actDir)) ||
					(!World.GetWorldToHouseboatDisplayPosition(lot.LotId, testFuncHelper.TargetPos, out newTargetPos)))
				{
					sim.PlayRouteFailure();
					return false;
				}
			}

			if (!Actor.RouteToPoint(actOut))
			{
				return false;
			}

			if (!Actor.RouteTurnToFace(testFuncHelper.TargetPos)) 
			{
				return false;
			}

			return true;
		}

        /// <summary>
        /// Holds the state that FindGoodLocation placement callbacks need. IsValidSpotWithNewTarget
        /// rewrites mTargetPos, so TargetPos reflects the most recent candidate that reached that
        /// step.
        /// </summary>
        [PersistableAttribute(false)]
        private class FglOnHouseboatTestFuncHelper
        {
            Lot mLot;
            Sim mSim;
            Vector3 mTargetPos;
            Vector3 mStartEdgePosition;

            public Vector3 TargetPos
            {
                get { return mTargetPos; }
            }

            public FglOnHouseboatTestFuncHelper(Lot lot, Sim sim, Vector3 targetPos, Vector3 startEdgePosition)
            {
                mLot = lot;
                mSim = sim;
                mTargetPos = targetPos;
                mStartEdgePosition = startEdgePosition;
            }

            /// <summary>
            /// A candidate must be safely routable on the lot and must pass the line-of-sight check
            /// toward the current target.
            /// </summary>
            private bool IsValidSpotInternal(Vector3 pos)
            {
                if (!mSim.IsPointInLotSafelyRoutable(mLot, pos))
                {
                    return false;
                }
                if (!FishHere.CanPlayFishingAnimFromPos(pos, mTargetPos))
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Accepts only candidates within 2 units of the lot boundary.
            /// </summary>
            public bool IsCloseEnoughToNearestLotEdge(Vector3 pos)
            {
                float edgeDist = mLot.GetDistanceToLotBoundary(pos);
                if (edgeDist > 2f)
                {
                    return false;
                }

                return true;
            }

            public bool IsValidSpot(float posX, float posY, float posZ, float absAngle)
            {
                Vector3 pos = new Vector3(posX, posY, posZ);

                if (!IsCloseEnoughToNearestLotEdge(pos))
                {
                    return false;
                }

                // 9 is a squared length, so candidates must also lie within 3 units of the edge
                // point found first.
                if ((pos - mStartEdgePosition).LengthSqr() > 9)
                {
                    return false;
                }

                return IsValidSpotInternal(pos);
            }

            public bool IsValidSpotWithNewTarget(float posX, float posY, float posZ, float absAngle)
            {
                Vector3 pos = new Vector3(posX, posY, posZ);

                if (!IsCloseEnoughToNearestLotEdge(pos))
                {
                    return false;
                }

                Vector3 closestPoint, normal;
                mLot.GetClosestPointOnLotBoundary(pos, out closestPoint, out normal);
                // The target becomes a point 3 units beyond the nearest edge along the boundary
                // normal, out over the water.
                mTargetPos = closestPoint + 3 * normal;

                Vector3 trySpot;
                // If the conversion to display coordinates fails, the water-type check is skipped
                // and only the routability and sight tests apply.
                if (World.GetWorldToHouseboatDisplayPosition(mLot.LotId, mTargetPos, out trySpot))
                {
                    GameObjectHit tmpHit = InteractionInstance.CreateFakeGameObjectHit(trySpot);
                    // Ocean targets pass, pond targets pass only while ponds are liquid, and any
                    // other surface rejects the candidate.
                    switch (tmpHit.mType)
                    {
                        case GameObjectHitType.WaterOcean:
                            break;
                        case GameObjectHitType.WaterPond:
                            if(!PondManager.ArePondsLiquid())
                            {
                                return false;
                            }
                            break;
                        default:
                            return false;
                    }
                }

                return IsValidSpotInternal(pos);
            }
        }

		/// <summary>
		/// Routes to a shoreline or pool position that faces trySpot. FindPlacesOnShoreline must
		/// succeed first, and its positions feed the natural-water route. Portal hits route beside
		/// a pool. Other hits may skip routing entirely when the Sim is already near the shoreline
		/// with a clear cast; otherwise they build a natural-water route filtered by
		/// CanPlayFishingAnimFromPos. Every successful path ends by turning to face trySpot.
		/// </summary>
		public static bool RouteToFishingLocation(Vector3 trySpot, Sim Actor, GameObjectHitType hitType, ulong hitObjectId)
		{
			Vector3[] positions;
			Quaternion[] rotations;
			if (!World.FindPlacesOnShoreline(Actor.Proxy, trySpot, 24, true, out positions, out rotations))
			{
				return false;
			}

			Route r = Actor.CreateRoute();
			// Keeps the planner from snapping the destination into pooled water, so the Sim ends
			// up beside the water.
			r.SetOption(Route.RouteOption.DoNotSnapToPooledWater, true);
			LotLocation lotLoc = LotLocation.Invalid;
			ulong lotId = World.GetLotLocation(trySpot, ref lotLoc);

			bool useRoutePlanAndDoRoute = true;
			if (hitType == GameObjectHitType.WaterPortal)
			{
				if (!CreateRouteToPool(r, lotId, trySpot))
				{
					return false;
				}
			}
			else
			{
				lotLoc.mLevel = 0;

				// Ocean hits, and pond hits on lot id 0, count as hitOnLot for the natural-water
				// route.
				bool hitOnLot = ((hitType == GameObjectHitType.WaterOcean) || (lotId == 0 && hitType == GameObjectHitType.WaterPond));

                // Standing still is allowed only when hitOnLot is false, the Sim is near the
                // shoreline and the cast from the current position is clear.
                if (!hitOnLot && World.IsSimNearShoreline(Actor.Proxy, trySpot) && CanPlayFishingAnimFromPos(Actor.Position, trySpot))
                {
                    useRoutePlanAndDoRoute = false;
                }
                else
                {
                    Route.CreateRouteToNaturalWaterBody(hitOnLot, r, trySpot, positions, lotId, lotLoc, CanPlayFishingAnimFromPos);
                }
			}

			if (useRoutePlanAndDoRoute)
			{
				r.Plan();
				if (!Actor.DoRoute(r))
				{
					return false;
				}
			}

			if (!Actor.RouteTurnToFace(trySpot))
			{
				return false;
			}
			return true;
		}
		#endregion TerrainInteraction Overrides

		#region Stages

		/// <summary>
		/// Sets up the animation and effects for the session. A standing Sim enters the Fishing
		/// state machine with the houseboat flag and trait interests. A seated Sim first waits for
		/// the boat's sit idle, then enters the boat's own machine, with an extra flag for
		/// rowboats. The effects are attached only after a state machine exists. The line and
		/// bobber are anchored at alternateTrySpot, and the bobber starts when the machine raises
		/// script event 200.
		/// </summary>
		protected void PrepFishing(Vector3 trySpot, Vector3 alternateTrySpot)
		{
			mFishingData = FishingSpot.GetFishingData(trySpot, this.Hit.mType);
			if (mSittingInBoatPosture == null)
			{
				EnterStateMachine("Fishing", "Enter", "x");
				mCurrentStateMachine.SetParameter("isHouseboat", mIsHouseboat);
				mCurrentStateMachine.AddInterest(TraitNames.Childish);
				mCurrentStateMachine.AddInterest(TraitNames.Clumsy);
				mCurrentStateMachine.AddInterest(TraitNames.HatesOutdoors);
			}
			else
			{
				Boat boat = mSittingInBoatPosture.Container as Boat;
				if (boat != null)
				{
					boat.WaitForSimToFinishIdle(mSittingInBoatPosture.CurrentStateMachine, "Sit");
					this.EnterStateMachine(boat.GetObjectStateMachineName(), "EnterFishing", "x");
					this.SetActor("boat", boat);
					BoatRowBoat row = boat as BoatRowBoat;
					if (row != null)
					{
						row.SetStateMachineParameters(Actor, mCurrentStateMachine, mSittingInBoatPosture.SeatSlot, true);
					}
					else
					{
						boat.SetStateMachineParameters(Actor, mCurrentStateMachine, mSittingInBoatPosture.SeatSlot);
					}
					boat.SimStartedFishing(Actor);
				}
			}

            mFishingLineVfx = VisualEffect.Create("fishingLine");
            mFishingLineVfx.SetAttractorLocation(alternateTrySpot, 1f);
            this.mCurrentStateMachine.SetEffectActor("fishingLine", mFishingLineVfx);
            this.mBobberVfx = VisualEffect.Create("fishingBobber");
            mBobberVfx.SetPosAndOrient(alternateTrySpot, Vector3.UnitZ, Vector3.UnitY);
            this.mCurrentStateMachine.SetEffectActor("fishingBobber", mBobberVfx);
            this.AddPersistentScriptEventHandler(200u, this.StartBobber);

			StandardEntry(false);
		}

		/// <summary>
		/// Finds the nearest ordinary lot to the point, excluding world lots, multi-island hotels
		/// and houseboats, by squared distance to the lot position. The point counts as near only
		/// if that lot has an uncharted island marker and lies inside kDistanceThreshold.
		/// </summary>
		public static bool IsNearHiddenIsland(Vector3 point) 
		{
			Lot nearestLot = null;
			float shortestDistSqr = float.MaxValue;
			foreach (Lot lot in LotManager.AllLots)
			{
				if (!lot.IsWorldLot && !lot.IsCommunityLotOfType(CommercialLotSubType.kHotel_Multi_Island) && !lot.IsHouseboatLot())
				{
					Vector3 d = point - lot.Position;
					float distSqr = d.LengthSqr();
					if (distSqr < shortestDistSqr)
					{
						nearestLot = lot;
						shortestDistSqr = distSqr;
					}
				}
			}
			return (UnchartedIslandMarker.DoesLotHaveUnchartedIslandMarker(nearestLot) && shortestDistSqr < kDistanceThreshold);
		}

		/// <summary>
		/// Another FishHere replaces this one only while that other instance is still in its
		/// indefinite stage; any other interaction never does.
		/// </summary>
		public override bool ShouldReplace(InteractionInstance interaction)
		{
			FishHere other = interaction as FishHere;
			if (other == null)
			{
				return false;
			}
			if (other.ActiveStage == other.mIndefiniteStage)
			{
				return true;
			}
			return false;
		}
		#endregion Stages

		/// <summary>
		/// Names the interaction after the bait in use, and adds the target fish once the skill
		/// knows what that bait attracts.
		/// </summary>
		public override string GetInteractionName()
		{
			if (BaitInUse != null)
			{
				Fishing skill = Actor.SkillManager.GetSkill<Fishing>(SkillNames.Fishing);
				FishData data;
				FishType type;
				if ((skill != null) && (skill.BaitForFishKnown(BaitInUse, out type, out data)))
				{
					return Localization.LocalizeString("Gameplay/Objects/Fishing:FishHereWithKnownBait", new object[] { BaitInUse.GetLocalizedName(), data.IngredientData.Name });
				}
				else
				{
					return Localization.LocalizeString("Gameplay/Objects/Fishing:FishHereWith", new object[] { BaitInUse.GetLocalizedName() });
				}
			}
			return base.GetInteractionName();
		}

		public override ThumbnailKey GetIconKey()
		{
			return new ThumbnailKey(new ResourceKey(kIconNameHash, 0x2F7D0004, 0), ThumbnailSize.Medium);
		}

		protected override void AddExcludedDreams(ICollection<DreamNames> excludedDreams)
		{
			base.AddExcludedDreams(excludedDreams);
			excludedDreams.Add(DreamNames.go_fishing);
		}

		/// <summary>
		/// Drives the session. It routes according to posture and lot type, prepares the animation,
		/// records the water type on the skill, picks bait and runs DoLoop with LoopFunc. It then
		/// exits the animation, removes the Angler delta and ends commodity updates with DoLoop's
		/// result. A Sim in a boat may start only over shallow water and while the boat is not
		/// routing.
		/// </summary>
		protected override bool Run()
		{
			if (Actor.LotCurrent.IsHouseboatLot())
			{
				mIsHouseboat = true;
			}
			mSittingInBoatPosture = Actor.Posture as SittingInBoat;
			Vector3 trySpot = this.Hit.mPoint;
			Vector3 alternateTrySpot = trySpot;
			if (mSittingInBoatPosture == null)
			{
				if (mIsHouseboat)
				{
					// Actor is passed as both Sim arguments; alternateTrySpot receives any
					// adjusted display-space target, which is used later for the effects.
					if (!RouteToFishingLocationOnHouseboat(Actor, ref trySpot, Actor, Hit.mType, Hit.mId, ref alternateTrySpot))
					{
						return false;
					}
				}
				else
				{
					if (IsNearHiddenIsland(trySpot))
					{
						Vector3 closestPoolPoint = Vector3.Invalid;
						// Near an uncharted island, trySpot is replaced by the nearest swimming
						// point before routing.
						World.GetNearestSwimmingPoint(Actor.Position, ref closestPoolPoint, ref trySpot);
					}
					if (!RouteToFishingLocation(trySpot, Actor, Hit.mType, Hit.mId))
					{
						Actor.PlayRouteFailure(new ThumbnailKey(ResourceKey.CreatePNGKey("w_fishing_skill", ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame)), ThumbnailSize.Medium));
						return false;
					}
				}
			}
			else
			{
				Boat boat = mSittingInBoatPosture.Container as Boat;
				if (boat != null)
				{
					trySpot = boat.GetFishingPosition(mSittingInBoatPosture);
					TerrainType terrain = (TerrainType)World.GetTerrainType(trySpot.x, trySpot.z, boat.Level);
					if (terrain != TerrainType.WaterShallow)
					{
						return false;
					}
					RoutingComponent component = boat.RoutingComponent;
					if (component == null || component.IsRouting)
					{
						return false;
					}
				}
			}
			if (mIsHouseboat)
			{
				Vector3 worldAlternateTrySpot;
				// On a houseboat, the effects need the world position of the display-space target;
				// if the conversion fails, the routed spot is used instead.
				if (World.GetHouseboatDisplayToWorldPosition(Actor.LotCurrent.LotId, alternateTrySpot, out worldAlternateTrySpot))
				{
					PrepFishing(trySpot, worldAlternateTrySpot);
				}
				else
				{
					PrepFishing(trySpot, trySpot);
				}
			}
			else
			{
				PrepFishing(trySpot, trySpot);
			}

			WaterTypes w = FishingSpot.GetWaterType(this.Hit.mType);
			Fishing skill = Actor.SkillManager.AddElement(SkillNames.Fishing) as Fishing;
			// ORing keeps the water types fished in before, so fishing in a pond after the ocean
			// leaves both recorded.
			skill.TypesOfWaterFishedIn = (w | skill.TypesOfWaterFishedIn);

			if (!BaitSelected)
			{
				BaitInfoSelected = skill.mBaitInfo;
			}
			if (BaitInfoSelected != null)
			{
				BaitInUse = FindProperBait(BaitInfoSelected);
				// Refreshes the queue so that it can show the bait-specific name from
				// GetInteractionName.
				Actor.InteractionQueue.FireQueueChanged();
			}
			else if (skill.SkillLevel > kNoBaitUsedLesson)
			{
				Tutorialette.TriggerLesson(Lessons.FishingSkill, Actor);
			}
			base.BeginCommodityUpdates();
			StartStages();

			MotiveDelta anglerForRemoval = null;
			if (Actor.TraitManager.HasElement(TraitNames.Angler))
			{
				mIsAngler = true;
				anglerForRemoval = AddMotiveDelta(CommodityKind.Fun, kAnglerFunPerHour);
			}

			// Sets the first catch time; LoopFunc extends it cumulatively after each roll.
			mLoopLengthForNextFish = mFishingData.GetNextFishTimeLength(mIsAngler, skill.IsFisherman());
			mShowTns = mFishingData.ShouldShowFishingTns(Actor, BaitInUse);
			mCurrentStateMachine.SetParameter("skillLevel", skill.GetSkillLevelParameterForJazzGraph());
			if (BaitInUse != null)
			{
				// Remembers the bait used, or its absence, so the next session and the
				// Definition's name start from it.
				skill.mBaitInfo = new BaitInfo(BaitInUse);
			}
			else
			{
				skill.mBaitInfo = null;
			}

			AnimateSim("Fish");

			Actor.RegisterGroupTalk();

			bool ret = DoLoop(ExitReason.Default, new InsideLoopFunction(LoopFunc), mCurrentStateMachine);
			
			Actor.UnregisterGroupTalk();

			// Releases the bait before the exit animation so it is free again in the inventory.
			if (BaitInUse != null)
			{
				Actor.Inventory.SetNotInUse(BaitInUse);
			}
			if (mSittingInBoatPosture == null)
			{
				AnimateSim("Exit");
			}
			else
			{
				AnimateSim("ExitFishing");
				mSittingInBoatPosture.CurrentStateMachine.RequestState("x", "SimIdle");
			}
			base.StandardExit(false, false);
			if (mIsAngler)
			{
				base.RemoveMotiveDelta(anglerForRemoval);
			}
			base.EndCommodityUpdates(ret);
			return ret;
		}

		/// <summary>
		/// Marks and returns matching bait, preferring an exact key and quality and falling back to
		/// any bait with the same key; it returns null if neither exists.
		/// </summary>
		private IFishBait FindProperBait(BaitInfo BaitInfoSelected)
		{
			IFishBait bait = Actor.Inventory.SetInUse(typeof(IFishBait), new ItemTestFunction(SameBaitTypeAndQuality), BaitInfoSelected) as IFishBait;
			if (bait == null)
			{
				bait = Actor.Inventory.SetInUse(typeof(IFishBait), new ItemTestFunction(SameBaitType), BaitInfoSelected) as IFishBait;
			}
			return bait;
		}

		/// <summary>
		/// Runs on each loop tick. It reports the fishing event, lets the Sim group talk and sing,
		/// and shows the no-fish notification once after kTimeToShowFishingTns. When the lifetime
		/// passes mLoopLengthForNextFish, the target moves forward one interval before the roll, so
		/// each interval yields at most one roll.
		/// </summary>
		private void LoopFunc(StateMachineClient smc, LoopData ld)
		{
			WaterTypes w = FishingSpot.GetWaterType(this.Hit.mType);
			EventTracker.SendEvent(new FishingLoopEvent(EventTypeId.kWentFishing, Actor, w, ld.mLifeTime));

			Actor.TryGroupTalk();
			Actor.TrySinging();

			Fishing skill = Actor.SkillManager.GetSkill<Fishing>(SkillNames.Fishing);
			if (mShowTns && ld.mLifeTime > kTimeToShowFishingTns)
			{
				string tns;
				if (BaitInUse != null)
				{
					tns = Localization.LocalizeString("Gameplay/Objects/Fishing:NoFishWithBait");
				}
				else
				{
					tns = Localization.LocalizeString("Gameplay/Objects/Fishing:NoFishNoBait");
				}
				Actor.ShowTNSIfSelectable(tns, StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid);

				// With the next catch due at 70 and the notification shown at lifetime 61, only 9
				// remain, so the catch moves to 91.
				if (mLoopLengthForNextFish - ld.mLifeTime < kTimeToCatchPostTns)
				{
					mLoopLengthForNextFish = ld.mLifeTime + kTimeToCatchPostTns;
				}

				mShowTns = false;
			}

			if (ld.mLifeTime > mLoopLengthForNextFish)
			{
				mLoopLengthForNextFish += mFishingData.GetNextFishTimeLength(mIsAngler, skill.IsFisherman());

				FishType fishType = FishType.None;
				string baitType = null;

				if (BaitInUse != null)
				{
					baitType = BaitInUse.Key;
				}

				// Until the notification has been shown, every roll stays None.
				if (!mShowTns)
				{
					fishType = mFishingData.GetFishCaught(Actor, baitType);
				}

				// if we are in a boat then don't show clams, driftwood, etc.
				// fake the roll being regular fish.
				if (mSittingInBoatPosture != null && fishType == FishType.Box)
				{
					fishType = FishType.None;
				}

				switch (fishType)
				{
					case FishType.None:
						bool playLostFishAnim = false;
						if (Actor.TraitManager.HasElement(TraitNames.Clumsy))
						{
							playLostFishAnim = RandomUtil.RandomChance01(kChanceOfPlayingLostFishAnimIfClumsy);
						}
						else
						{
							playLostFishAnim = RandomUtil.RandomChance01(kChanceOfPlayingLostFishAnim);
						}

						// Without the lost-fish animation, the method returns before the stage
						// check and before re-entering the Fish state.
						if (!playLostFishAnim)
						{
							return;
						}

						AnimateSim("CatchNothing");
						break;
					case FishType.Box:
						{
							float TotalProb = 0;
							WorldType worldType = GameUtils.GetCurrentWorldType();
							WorldName worldName = GameUtils.GetCurrentWorld();

							List<int> validBoxes = new List<int>();
							// Keeps the boxes allowed in this world and sums their weights. With
							// weights 3 and 1, a roll of 2 picks the first box, and a roll of 3 is
							// reduced to 0 and picks the second.
							for (int i = 0; i < sBoxData.Count; i++)
							{
								BoxData boxData = sBoxData[i];
								if (boxData.AllowedWorldType != WorldType.Undefined && boxData.AllowedWorldType != worldType)
								{
									continue;
								}
								if (boxData.AllowedWorlds != null && boxData.AllowedWorlds.Count > 0)
								{
									if (!boxData.AllowedWorlds.Contains(worldName) && !boxData.AllowedWorlds.Contains(WorldName.Undefined))
									{
										continue;
									}
								}
								TotalProb += sBoxChances[i];
								validBoxes.Add(i);
							}
							int randomRoll = RandomUtil.GetInt((int)TotalProb - 1);
							int boxIndex = 0;
							foreach (int i in validBoxes)
							{
								boxIndex = i;
								if (randomRoll < sBoxChances[i])
								{
									break;
								}
								randomRoll -= sBoxChances[i];
							}
							// The item is created out of the world and then moved into the
							// inventory; if the inventory refuses it, the item is destroyed and no
							// notification is shown.
							IGameObject obj = GlobalFunctions.CreateObject(sBoxData[boxIndex].ItemName, Vector3.OutOfWorld, 1, Vector3.UnitZ);
							if (obj == null)
							{
								return;
							}
							bool isGoodBox = sBoxData[boxIndex].Happy;
							// Insane Sims react the opposite way, which flips both the animation
							// and the happy or sad choice.
							if (Actor.TraitManager.HasElement(TraitNames.Insane))
							{
								isGoodBox = !isGoodBox;
							}

							SetSplashAndDripEffects(EffectSize.Small);

							if (isGoodBox)
							{
								AnimateSim("CatchBoxHappy");

								if (!Actor.Inventory.TryToAdd(obj))
								{
									obj.Destroy();
									break;
								}
							}
							else
							{
								AnimateSim("CatchBoxSad");
								if (!Actor.Inventory.TryToAdd(obj))
								{
									obj.Destroy();
									break;
								}
							}
							string TNS = Localization.LocalizeString(Actor.IsFemale, "Gameplay/Objects/Fishing:CaughtBox", new object[] { Actor, obj });
							Actor.ShowTNSIfSelectable(TNS, StyledNotification.NotificationStyle.kGameMessagePositive, obj.ObjectId, Actor.ObjectId);
							break;
						}
					default:	// We caught a fish
						{
							string TNSText;
							int reaction;
							// Creates the fish with the skill and bait, and returns the reaction
							// sign that drives the catch animation and optional notification text.
							Fish fish = Fish.CreateFish(fishType, Actor, skill, BaitInUse, out reaction, out TNSText);
							mNumberFishCaught++;

							fish.UpdateVisualState(CatHuntingComponent.CatHuntingModelState.Hunting);

							SetActor("fish", fish);

							SetSplashAndDripEffects(fish.EffectSize);

							PlayFishCatchAnimation(reaction);
							if (TNSText != null)
							{
								StyledNotification.Format tns = new StyledNotification.Format(TNSText, fish.ObjectId, Actor.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
								StyledNotification.Show(tns);
							}
							EventTracker.SendEvent(new CaughtFishEvent(EventTypeId.kCaughtFish, Actor, fish, baitType));

							Actor.Inventory.TryToAdd(fish);
							// The lost bait is removed and destroyed, and a replacement with the
							// same key is sought. If none exists, the Sim shows a dislike balloon
							// and the notification.
							if (BaitInUse != null && RandomUtil.RandomChance(kPercentChanceBaitLost))
							{
								Actor.Inventory.SetNotInUse(BaitInUse);
								Actor.Inventory.RemoveByForce(BaitInUse);
								IFishBait oldBait = BaitInUse;
								// The BaitInfo is built from the old bait while it still exists,
								// before oldBait.Destroy runs below.
								BaitInUse = FindProperBait(new BaitInfo(oldBait));
								if (BaitInUse == null)
								{
									ThoughtBalloonManager.BalloonData bd = new ThoughtBalloonManager.BalloonData(oldBait.GetThoughtBalloonThumbnailKey());
									bd.mCoolDown = ThoughtBalloonCooldown.Medium;
									bd.LowAxis = ThoughtBalloonAxis.kDislike;
									Actor.ThoughtBalloonManager.ShowBalloon(bd);
									Actor.InteractionQueue.FireQueueChanged();
									string TNS = Localization.LocalizeString(Actor.IsFemale, "Gameplay/Objects/Fishing:NoMoreBait", new object[] { Actor, oldBait.GetLocalizedName() });
									Actor.ShowTNSIfSelectable(TNS, StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, Actor.ObjectId);
								}

								oldBait.Destroy();
							}
							break;
						}
				}
				// Re-enters the Fish state with the current skill level unless the active stage
				// has just completed.
				if (!ActiveStage.IsComplete(this))
				{
					mCurrentStateMachine.SetParameter("skillLevel", skill.GetSkillLevelParameterForJazzGraph());
					AnimateSim("Fish");
				}
			}
		}

		/// <summary>
		/// Excitable Sims always look happy and also gain Excited on a positive reaction.
		/// EasilyImpressed Sims, or those with GleefulGrape, always look happy. Otherwise the
		/// reaction sign decides, with Insane inverting positive and negative; a zero reaction
		/// looks neutral on land and happy in a boat.
		/// </summary>
		private void PlayFishCatchAnimation(int reaction)
		{
			TraitManager traits = Actor.TraitManager;
            if (traits.HasElement(TraitNames.Excitable))
			{
				if (reaction > 0)
				{
					Actor.BuffManager.AddElement(BuffNames.Excited, Origin.FromCatchingFish);
				}
				AnimateSim("CatchHappy");
			}
			else if (traits.HasElement(TraitNames.EasilyImpressed) || Actor.BuffManager.HasElement(BuffNames.GleefulGrape))
			{
				AnimateSim("CatchHappy");
			}
			else
			{
				if (reaction < 0)
				{
					if (traits.HasElement(TraitNames.Insane))
					{
						AnimateSim("CatchHappy");
						return;
					}
					AnimateSim("CatchSad");
					return;
				}
				if (reaction == 0)
				{
					AnimateSim(mSittingInBoatPosture != null ? "CatchHappy" : "CatchNeutral");
					return;
				}
				if (traits.HasElement(TraitNames.Insane))
				{
					AnimateSim("CatchSad");
					return;
				}
				AnimateSim("CatchHappy");
			}
		}

		protected void StartBobber(StateMachineClient sender, IEvent evt)
		{
			mBobberVfx.Start();
		}

		/// <summary>
		/// Houseboats use their own splash variants while the drip effect is shared; sizes other
		/// than the three listed set no effects.
		/// </summary>
		protected void SetSplashAndDripEffects(EffectSize size)
		{
			switch (size)
			{
				case EffectSize.Small:
					{
						this.SetEffectActor("Splash", ((mIsHouseboat) ? "ep10FishReelInSplashSmall" : "fishReelInSplashSmall"));
						this.SetEffectActor("Drips", "fishReelInDripsSmall");
						return;
					}
				case EffectSize.Medium:
					{
						this.SetEffectActor("Splash", ((mIsHouseboat) ? "ep10FishReelInSplashMed" : "fishReelInSplashMed"));
						this.SetEffectActor("Drips", "fishReelInDripsMed");
						return;
					}
				case EffectSize.Large:
					{
						this.SetEffectActor("Splash", ((mIsHouseboat) ? "ep10FishReelInSplashLarge" : "fishReelInSplashLarge"));
						this.SetEffectActor("Drips", "fishReelInDripsLarge");
						return;
					}
			}
		}

		#region ICannotStartInPool

		public bool TerrainIsWaterPond
		{
			get
			{
				return (Hit.mType == GameObjectHitType.WaterPond);
			}
		}

		#endregion

		#region Definition

		/// <summary>
		/// Definition that names the interaction from the remembered bait, restricts boat postures,
		/// and applies the terrain test before the base tests.
		/// </summary>
		private sealed class Definition : InteractionDefinition<Sim, Core.Terrain, FishHere>, IOverridesVisualType, IRequiresCheckinTerrainInteraction
		{
			protected override string GetInteractionName(Sim a, Core.Terrain target, InteractionObjectPair interaction)
			{
				Fishing skill = a.SkillManager.GetSkill<Fishing>(SkillNames.Fishing);
				if (skill != null && skill.mBaitInfo!= null)
				{
					// Matches by key only, so any quality of the remembered bait can supply the
					// name.
					IFishBait bait = a.Inventory.Find<IFishBait>(new ItemTestFunction(FishHere.SameBaitType), skill.mBaitInfo);
					if (bait != null)
					{
						FishData data;
						FishType type;
						if (skill.BaitForFishKnown(bait, out type, out data))
						{
							return Localization.LocalizeString("Gameplay/Objects/Fishing:FishHereWithKnownBait", new object[] { bait.GetLocalizedName(), data.IngredientData.Name });
						}
						else
						{
							return Localization.LocalizeString("Gameplay/Objects/Fishing:FishHereWith", new object[] { bait.GetLocalizedName() });
						}
					}
				}
				return Localization.LocalizeString("Gameplay/Objects/Fishing:Fish");
			}

			/// <summary>
			/// A Sim seated in a container that is not a fishing-capable boat is refused, as is one
			/// whose boat has no routing component or is routing; other postures pass.
			/// </summary>
			protected override bool Test(Sim a, Core.Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				SittingInBoat sitting = a.Posture as SittingInBoat;
				if (sitting != null)
				{
					Boat b = sitting.Container as Boat;
					if (b is IFishingCapableBoat)
					{
						RoutingComponent b2 = b.RoutingComponent;
						if (b2 == null || b2.IsRouting)
						{
							return false;
						}
					}
					else
					{
						return false;
					}
				}
				return true;
			}

			public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				if (FishHere.FishTestTerrain(ref parameters))
				{
					return base.Test(ref parameters, ref greyedOutTooltipCallback);
				}
				else
				{
					return InteractionTestResult.Gen_BadTerrainType;
				}
			}

			/// <summary>
			/// Shows the opportunity style only when the active Sim's career opportunity belongs to
			/// a PrivateEye and lists kWentFishing as an event or as its completion event;
			/// otherwise it shows the trait style.
			/// </summary>
			public InteractionVisualTypes GetVisualType
			{
				get
				{
					if (Sim.ActiveActor.HasOpportunity(OpportunityCategory.Career))
					{
						if (Sim.ActiveActor.Occupation is PrivateEye)
						{
							Opportunity opportunity = Sim.ActiveActor.OpportunityManager.GetActiveOpportunity(OpportunityCategory.Career);
							foreach (Opportunity.OpportunitySharedData.EventInfo info in opportunity.EventList)
							{
								if (info.mEventId == EventTypeId.kWentFishing)
								{
									return InteractionVisualTypes.Opportunity;
								}
							}
							if ((opportunity.CompletionEvent != null) && (opportunity.CompletionEvent.mEventId == EventTypeId.kWentFishing))
							{
								return InteractionVisualTypes.Opportunity;
							}
						}
					}
					return InteractionVisualTypes.Trait;
				}
			}

			public Definition()
			{
			}
		}
		#endregion Definition
	}
}
