/*
 * Represents a raked leaf pile and every interaction that creates, uses or removes one. Raking
 * clears a 3x3 block of leaf tiles around an invisible jig and then either grows the nearest free
 * pile or places a new one. Raking repeats tile by tile until no reachable leaves remain. A pile's
 * trash-unit count sets its Small, Medium or Large state, and that state gates burning, playing,
 * pet play and WooHoo. WooHoo is a two-sim chain: an initiator interaction and a receiver
 * interaction coordinate through sync levels and the pile's SimQueue. A season transition turns a
 * pile rotten, which changes its material, stink effect, environment score and the pests that
 * clean-up can spawn.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Objects.Insect;
using Sims3.UI;
using ObjectPicker = Sims3.UI.ObjectPicker;

namespace Sims3.Gameplay.Objects.Environment
{
	/// <summary>
	/// The pile's size state always follows mNumTrashUnits through UpdateVisualStateIfNeeded,
	/// except when the debug size interaction forces it. mBeingBurned and mIsRotten switch extra
	/// behaviour on top of the size.
	/// </summary>
	public class LeafPile : GameObject, IWooHooPileStackObject
	{
		#region Inner Classes

		/// <summary>
		/// The target is a terrain hit point, not a LeafPile. The prop guid, the jig and the
		/// current tile are kept as fields because they must outlive each pass of the raking loop
		/// in Run and must be released in Cleanup.
		/// </summary>
		public class Rake : Interactions.InteractionGameObjectHit<Sim, GameObject>
		{
			#region Definition

			private sealed class Definition : InteractionDefinition<Sim, GameObject, LeafPile.Rake>
			{
				/// <summary>
				/// Only autonomous attempts are filtered by trait, using
				/// kTraitsNotAllowedAutonomousRake. A player-directed rake passes this check for
				/// every sim.
				/// </summary>
				protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (isAutonomous)
					{
						if (a.TraitManager.HasAnyElement(kTraitsNotAllowedAutonomousRake))
						{
							return false;
						}
					}

					return true;
				}

				/// <summary>
				/// Each check returns early, so a hit is accepted only if all of these hold: it is
				/// terrain or lot terrain, it is not on the world lot, the tile has leaves, the
				/// point is routable and the tile holds no pool. Only then is the base test
				/// consulted.
				/// </summary>
				public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					GameObjectHitType type = parameters.Hit.mType;
					if (type != GameObjectHitType.Terrain && type != GameObjectHitType.LotTerrain)
					{
						return InteractionTestResult.Def_TestFailed;
					}

					Vector3 rakepos = parameters.Hit.mPoint;
					Lot lot = LotManager.GetLotAtPoint(rakepos);
					// A null lot is not rejected here, so a point outside any lot can still pass
					// to the leaf check.
					if ((lot != null) && lot.IsWorldLot)
					{
						return InteractionTestResult.Gen_BadTerrainType;
					}

					LotLocation tileLoc = LotLocation.Invalid;
					// The tile is written into tileLoc by ref and the lot id is returned, and both
					// are needed for the leaf and pool queries below.
					ulong lotid = World.GetLotLocationAtFloor(rakepos, ref tileLoc);
					if (!World.HasLeaves(lotid, tileLoc))
					{
						return InteractionTestResult.Def_TestFailed;
					}

					// The route is built only to test reachability and is never executed.
					Route route = parameters.Actor.CreateRoute();
					if (!route.IsPointRoutable(rakepos))
					{
						return InteractionTestResult.Gen_BadTerrainType;
					}

					if (World.HasPool(lotid, tileLoc))
					{
						return InteractionTestResult.Gen_BadTerrainType;
					}

					return base.Test(ref parameters, ref greyedOutTooltipCallback);
				}
			}

			#endregion

			/// <summary>
			/// AutonomousRake also uses this shared definition to create Rake instances directly.
			/// </summary>
			public static readonly InteractionDefinition Singleton = new LeafPile.Rake.Definition();

			public override ThumbnailKey GetIconKey()
			{
				ulong instance = ResourceUtils.ProductVersionToGroupId(ProductVersion.EP8);
				return new ThumbnailKey(ResourceKey.CreatePNGKey("iq_rake", instance), ThumbnailSize.Large);
			}

			#region Members

			//item for the actor to carry around, the finished rake
			ObjectGuid mRakeGuid = ObjectGuid.InvalidObjectGuid;

			//jig to manager actor position and state
			Jig mJig;

			//location of leaf pile puddle that we are currently raking
			LotLocation mCurrentPuddleLotLoc = LotLocation.Invalid;
			/// <summary>
			/// Paired with mCurrentPuddleLotLoc. CreateAndPlaceJig and
			/// TryFindNextLeafPuddleAndRoute write this pair, and RemoveLeavesFromArea reads it to
			/// know which lot's tiles to clear.
			/// </summary>
			ulong mCurrentPuddleLotID = 0x0;

			#endregion

			#region Overrides

			/// <summary>
			/// The order matters. The jig must exist before the sim can route to it, and the state
			/// machine must be acquired before the prop can be attached. Each loop pass animates
			/// one rake, clears leaves, feeds a pile and then moves to the next leaf tile.
			/// </summary>
			protected override bool Run()
			{
				//create jig and place in world where middle rake slot is
				if (!CreateAndPlaceJig())
				{
					// Any jig that was created but not destroyed is still released by Cleanup.
					return false;
				}

				//try to route sim to outside rake slot to start interaction
				if (!Actor.RouteToSlot(mJig, (Slot)824351308, false, mJig.ObjectId) )		
				{
					// The sim routes to the same slot value on the jig that kRoutingSlots[0] holds
					// on a pile.
					return false;
				}
				
				//enter sm already has all the animations
				mCurrentStateMachine = StateMachineClient.Acquire(Actor, "LeafPile");
				// "x" is the actor name used by every state in the LeafPile state machine
				// throughout this file.
				SetActor("x", Actor);

				//create the rake prop
				String accessoryRakeName = Actor.SimDescription.ChildOrBelow ? "accessoryRakeChild" : "accessoryRakeAdult";						
				// The prop is spawned out of world and a child or adult model is chosen. If
				// creation fails, raking still runs, just without a prop bound to "rake".
				mRakeGuid = GlobalFunctions.CreateProp(accessoryRakeName, ProductVersion.EP8, Vector3.OutOfWorld, 0, Vector3.UnitZ);
				if (mRakeGuid != ObjectGuid.InvalidObjectGuid)
				{
					mCurrentStateMachine.SetPropActor("rake", mRakeGuid);
				}

				// Holds the result of the last timed loop, which also becomes Run's return value.
				bool didUseActorState = false;

				//outer loop to handle raking in more than 1 leaf puddle
				while (true)
				{
					// Each pass opens and closes its own commodity update bracket, so needs change
					// only while a pass is running.
					BeginCommodityUpdates();

					//enter sim into state, play intro anim
					mCurrentStateMachine.EnterState("x", "Enter");

					AnimateSim("Loop Rake");

					// Runs the rake loop for kRakeTime sim minutes (5 by default). A false result
					// means the loop did not finish, and the pass stops before any leaves are
					// removed.
					didUseActorState = DoTimedLoop(kRakeTime);

					AnimateSim("Exit");

					EndCommodityUpdates(didUseActorState);

					// An interrupted pass breaks out here, so an unfinished rake clears no tiles
					// and grows no pile.
					if (!didUseActorState)
					{
						break;
					}

					// One event is sent per completed pass, so raking three tiles sends it three
					// times.
					EventTracker.SendEvent(EventTypeId.kRakeLeafPile, Actor );

					//remove leaves from the world -- only the rake jig knows what tile is being raked by sim
					RemoveLeavesFromArea();

					//try to create or increment pile size
					CreateOrIncreaseLeafPile();

					//try to find closest puddle and route to it
					if (!TryFindNextLeafPuddleAndRoute())
					{
						// The loop also ends when no further leaf tile can be found, or when the
						// jig cannot be moved or reached.
						break;
					}
				}

				return didUseActorState;
			}

			//destroy the rake prop the sim holds in his hand
			public override void Cleanup()
			{
				// The guid is reset after destroying, so a repeated Cleanup does not destroy the
				// prop twice.
				if (mRakeGuid != ObjectGuid.InvalidObjectGuid)
				{
					Simulator.DestroyObject(mRakeGuid);
					mRakeGuid = ObjectGuid.InvalidObjectGuid;
				}

				// mJig is null if creation failed or if CreateAndPlaceJig already destroyed it.
				// DestroyJig expects it to be non-null.
				if (mJig != null)
				{
					DestroyJig();
				}

				base.Cleanup();
			}

			#endregion

			#region Helper Methods

			//use the lot tile to remove leaves
			private void RemoveLeavesFromArea()
			{
				// Starts one tile back on both axes, keeping the current level and room. For a
				// current tile of (10, 20), the loops clear x 9..11 by z 19..21, which is nine
				// tiles.
				LotLocation start = new LotLocation(mCurrentPuddleLotLoc.mX - 1, mCurrentPuddleLotLoc.mZ - 1, mCurrentPuddleLotLoc.mLevel, mCurrentPuddleLotLoc.mRoom);

				//3 rows
				for (int row = 0; row < 3; row++)
				{
					//that have 3 columns
					for (int col = 0; col < 3; col++)
					{
						//remove leaves
						World.SetLeaves(mCurrentPuddleLotID, start, false);

						//increment column
						start.mZ++;
					}
			
					//increment to the next x and set z back to beginning
					start.mZ = mCurrentPuddleLotLoc.mZ - 1;
					// z is rewound to the first column before x advances, which makes this a
					// row-major walk over the 3x3 block.
					start.mX++;
				}
			}

			//if the closest pile is over 4 meters away, create a new one. Else expand that pile size
			private void CreateOrIncreaseLeafPile()
			{
				// The sim's own position is used, not the raked tile, so the pile lands where the
				// sim stands.
				Vector3 rakePosition = Actor.Position;

				//get the closest one if possible to add on top of it
				LeafPile leafPile = FindClosestPile(rakePosition);
				// An existing free pile within kDistanceToCreateNewPile gains one trash unit,
				// which may change its visual size.
				if (leafPile != null)
				{
					leafPile.IncreasePileSize();
					return;
				}

				//need to create a new one since no other found within a given distance
				leafPile = GlobalFunctions.CreateObject("pileLeaves", ProductVersion.EP8, Vector3.OutOfWorld, 0, Vector3.UnitZ, null, null) as LeafPile;
				if (leafPile != null)
				{
					Vector3 forward = Actor.ForwardVector;

					// The pile may be placed off the lot and only on a routable spot. The sim and
					// the jig are ignored as obstacles during the search.
					FindGoodLocationBooleans findGoodLocationFlags = Sims3.SimIFace.FindGoodLocationBooleans.Routable |
																	 Sims3.SimIFace.FindGoodLocationBooleans.AllowOffLot |
																	 Sims3.SimIFace.FindGoodLocationBooleans.TemporaryPlacement;

					//if all good, hide it until playing its fade in
					if (GlobalFunctions.FindGoodLocationNearby(leafPile, new ObjectGuid[] { Actor.ObjectId, mJig.ObjectId }, ref rakePosition, ref forward, .5f, GlobalFunctions.FindGoodLocationStrategies.All, findGoodLocationFlags))
					{
						leafPile.SetPosition(rakePosition);
						leafPile.SetForward(forward);
						// The pile is made fully transparent before it is added to the world, so
						// FadeIn can reveal it smoothly.
						leafPile.SetOpacity(0, 0);
						leafPile.AddToWorld();
						leafPile.FadeIn(false);
						return;
					}

					// The leaves have already been cleared by this point, so when no spot is found
					// the raked tiles produce no pile at all.
					leafPile.Destroy();
					leafPile = null;
				}
			}

			//finds the closest leaf puddle that is not inuse given a position. Null means all are in use
			private LeafPile FindClosestPile(Vector3 pos)
			{
				// Only piles on the lot at pos are considered. The cutoff is compared against
				// squared lengths: with the default of 4, the limit is 16. A pile 3 m away (9)
				// qualifies, and one 5 m away (25) does not.
				LeafPile closestPile = null;

				Lot currLot = LotManager.GetLotAtPoint(pos);
				LeafPile[] piles = Queries.GetObjects<LeafPile>(currLot);
				if ((piles != null) && (piles.Length > 0))
				{
					//set current distance to the right in case we dont make it into that one piece of logic
					float currDist = kDistanceToCreateNewPile * kDistanceToCreateNewPile;

					//iterate over every pile
					foreach (LeafPile pile in piles)
					{
						//aviod being used or destroyed
						if (!pile.InUse)
						{
							//find the distance between is and set as the current closest if shorter then what it was
							Vector3 toPile = pos - pile.Position;
							float length = toPile.LengthSqr();
							if (length < currDist)
							{
								closestPile = pile;
								currDist = length;
							}
						}
					}
				}

				return closestPile;
			}

			//create the jig that holds all the rake routing slots.
			private bool CreateAndPlaceJig()
			{
				// The jig is created first so that TryPlaceJig has an object to position.
				if (!TryCreateJig())
				{
					return false;
				}

				//get the rake location
				Vector3 rakePosition = Hit.mPoint;

				//get the lot loc so we can figure out when to stop raking
				mCurrentPuddleLotID = World.GetLotLocationAtFloor(rakePosition, ref mCurrentPuddleLotLoc);
				// If the tile is invalid, this returns without destroying the jig. Cleanup then
				// destroys it because mJig is still set.
				if (mCurrentPuddleLotLoc == LotLocation.Invalid)
				{
					return false;
				}

				if (!TryPlaceJig(rakePosition))
				{
					// A jig that cannot be placed is destroyed at once, and mJig is cleared.
					DestroyJig();
					return false;
				}

				return true;
			}

			//create the rake jig
			private bool TryCreateJig()
			{
				//create the rake jig
				mJig = GlobalFunctions.CreateObject("rakeJig", ProductVersion.EP8, Vector3.OutOfWorld, 0, Vector3.UnitZ, null, null) as Jig;
				// The jig is created out of world and then made invisible while in the world, so
				// the sim can route to its slots without anything being seen.
				if (mJig == null)
				{
					return false;
				}

				mJig.SetOpacity(0, 0);					
				mJig.AddToWorld();

				return true;
			}

			//place the jig in the world on a position where a pile is or near previous leaf pile and a free clean spot
			//That is where the sim should always get routed to so the jig should always be found
			//Prefer clean route locations over previous leaf pile locations.
			private bool TryPlaceJig(Vector3 pos)
			{
				//start with temporary placement. A preference is added when a pile is nearby
				FindGoodLocationBooleans findRakeLoc = FindGoodLocationBooleans.TemporaryPlacement;
		
				// When no pile is nearby, the jig keeps the sim's facing.
				Vector3 forward = Actor.ForwardVector;

				//face away from the closest pile
				LeafPile closestPile = FindClosestPile(pos);
				if (closestPile != null)
				{
					// The jig faces from the nearby pile toward the rake point, and the placement
					// prefers spots that touch the pile's footprint.
					forward = pos - closestPile.Position;
					forward.Normalize();

					findRakeLoc |= FindGoodLocationBooleans.IsObjectPreferredToNeighborFootprints;
				}

				//try to find a good valid location around leaf to put rake
				if (!GlobalFunctions.FindGoodLocationNearby(mJig, new ObjectGuid[] { Actor.ObjectId }, ref pos, ref forward, 0, GlobalFunctions.FindGoodLocationStrategies.All, findRakeLoc))
				{
					//did not work so if there is a pile nearby, try again with different FGLParams to it so the jig can be placed at any valid tile around
					if (closestPile != null)
					{
						//remove pref to neighbor jig
						findRakeLoc = FindGoodLocationBooleans.TemporaryPlacement;

						// This retry runs only when a pile is nearby. It drops both the footprint
						// preference and the actor exclusion. With no pile nearby, the first
						// failure is final.
						if (!GlobalFunctions.FindGoodLocationNearby(mJig, ref pos, ref forward, 0, GlobalFunctions.FindGoodLocationStrategies.All, findRakeLoc))
						{
							return false;
						}					
					}
					else
					{
						return false;
					}
				}
				
				//put rake jig on top of a leaf tile
				mJig.SetPosition(pos);
				mJig.SetForward(forward);
				return true;
			}

			//destory the rake jig
			private void DestroyJig()
			{
				// Callers must check mJig for null first, because this dereferences it without a
				// check.
				mJig.Destroy();
				mJig = null; 
			}

			//called on creation to get closest leaft puddle routing slot to put the rake
			public static LotLocation GetClosestLeafPuddle(ulong lotId, LotLocation startLocation)
			{
				// Picks the leaf tile with the smallest squared tile distance that shares the
				// start tile's room and level. Starting from (5,5), a tile at (7,5) scores 4 and
				// one at (6,6) scores 2, so (6,6) wins. On a tie, the first one seen is kept. The
				// result is Invalid if nothing matches.
				int shortestRange = int.MaxValue;
				LotLocation closestLoc = LotLocation.Invalid;

				LotLocation[] aroundTile = World.GetLeavesTiles(lotId, startLocation);

				foreach (LotLocation tileLoc in aroundTile)
				{
					//must be in same room and level of sim 
					if ((tileLoc.mRoom == startLocation.mRoom) && (tileLoc.mLevel == startLocation.mLevel))
					{
						Vector3 pos = Vector3.Empty;
						World.GetWorldPosition(lotId, tileLoc, ref pos);

						int xrange = (tileLoc.mX - startLocation.mX);
						int zrange = (tileLoc.mZ - startLocation.mZ);
						int range = (xrange * xrange) + (zrange * zrange);
						// Strict less-than is used, so later tiles at an equal distance never
						// replace the first.
						if (range < shortestRange)
						{
							shortestRange = range;
							closestLoc = tileLoc;
						}
					}
				}

				return closestLoc;
			}

			//move jig to new position and have the sim route to it to continue raking
			private bool TryFindNextLeafPuddleAndRoute()
			{
				//get the current rake location
				mCurrentPuddleLotID = World.GetLotLocationAtFloor( Actor.Position, ref mCurrentPuddleLotLoc );

				//now find getting the closest lot location that has leaves
				mCurrentPuddleLotLoc = GetClosestLeafPuddle(mCurrentPuddleLotID, mCurrentPuddleLotLoc);
				// No leaf tile left in this room and level ends raking normally.
				if (mCurrentPuddleLotLoc == LotLocation.Invalid)
				{
					return false;
				}

				//convert lot loc to world position
				Vector3 rakePosition = Vector3.Invalid;
				// The world position of the chosen tile becomes the new target point for placing
				// the jig.
				World.GetWorldPosition(mCurrentPuddleLotID, mCurrentPuddleLotLoc, ref rakePosition);

				//updated jig location and see if that going to fail
				if (!TryPlaceJig(rakePosition))
				{
						return false;
				}

				// The sim routes to the same jig slot as in Run, so every pass starts from the
				// same pose relative to the jig.
				return Actor.RouteToSlot(mJig, (Slot)824351308, false, mJig.ObjectId);
			}

			#endregion
		}

		/// <summary>
		/// An immediate self-interaction. It only decides whether there is rakeable ground near the
		/// sim, then hands off to a Rake instance.
		/// </summary>
		public class AutonomousRake : ImmediateInteraction<Sim, Sim>
		{
			private class Definition : SoloSimInteractionDefinition<LeafPile.AutonomousRake>
			{
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Rule - no actions in in snow
					if (SeasonsManager.Enabled)
					{
						// Medium and deep snow block autonomous raking. Light snow, or no seasons
						// at all, lets the leaf check run.
						switch (SeasonsManager.CurrentSnowLevel)
						{
							case SnowLevel.Medium:
							case SnowLevel.Deep:
								return false;
						}
					}

					Lot lot = a.LotCurrent;
					ulong id = lot.LotId;
					// An Invalid start location asks for the leaf tiles of the whole lot. The test
					// passes as soon as one tile is allowed and routable.
					LotLocation[] leavesTiles = World.GetLeavesTiles(id, LotLocation.Invalid);
					if (leavesTiles.Length > 0)
					{
						for ( int i = 0; i < leavesTiles.Length; i++ )
						{
							if ( LeafPile.AutonomousRake.CanLocationBeRakedBySim(a, lot, leavesTiles[i]) )
							{
								return true;
							}
						}
					}

					return false;
				}
			}

			public static Sims3.Gameplay.Interactions.ISoloInteractionDefinition Singleton = new LeafPile.AutonomousRake.Definition();

			public override ThumbnailKey GetIconKey()
			{
				ulong instance = ResourceUtils.ProductVersionToGroupId(ProductVersion.EP8);
				return new ThumbnailKey(ResourceKey.CreatePNGKey("iq_rake", instance), ThumbnailSize.Large);
			}

			protected override bool Run()
			{
				LotLocation tileLoc = LotLocation.Invalid;
				ulong lotId = World.GetLotLocationAtFloor(Actor.Position, ref tileLoc);
				// The sim's own tile is the starting point. Unlike the test, this search is
				// limited to the sim's room and level.
				LotLocation closestLoc = LeafPile.Rake.GetClosestLeafPuddle(lotId, tileLoc);

				
				if(closestLoc != LotLocation.Invalid)
				{
					// Rake is created against the terrain singleton, carrying over this
					// interaction's priority, autonomy and cancel flags.
					LeafPile.Rake rakeSingleton = LeafPile.Rake.Singleton.CreateInstance(Terrain.Singleton, Actor, this.GetPriority(), this.Autonomous, this.CancellableByPlayer) as LeafPile.Rake;
				
					// The hit is filled in by hand because Rake.CreateAndPlaceJig reads Hit.mPoint
					// as its first rake point.
					rakeSingleton.Hit = new GameObjectHit(GameObjectHitType.Terrain);
					World.GetWorldPosition(lotId, closestLoc, ref rakeSingleton.Hit.mPoint);

					// The Rake is queued as a continuation of this interaction, and the result of
					// that push is the result of Run.
					return Actor.InteractionQueue.TryPushAsContinuation(this, rakeSingleton);
				}
				return false;
			}

			//true if the sim may rake the location and can route to it
			private static bool CanLocationBeRakedBySim(Sim actor, Lot targetLot, LotLocation location)
			{
				//Don't allow service sims to rake public residential tiles of the active household's lot
				if (actor.SimDescription.IsServicePerson)
				{
					// The active household's home lot, or null when there is no active household.
					Lot simLot = (CAS.Household.ActiveHousehold != null ? CAS.Household.ActiveHousehold.LotHome : null);

					//If we found a lot to check and the lot is the lot we're interacting with and it's residential
					if( simLot == targetLot )
					{
						// Service sims may not rake public residential tiles on the active
						// household's home lot. All other sims skip this rule.
						if( targetLot.LotLocationIsPublicResidential(location) )
						{
							return false;
						}
					}
				}

				Vector3 world = Vector3.Invalid;
				World.GetWorldPosition(targetLot.LotId, location, ref world);

				Route route = actor.CreateRoute();
				// The tile must be reachable by the actor. The route is only tested, never run.
				if (!route.IsPointRoutable(world))
				{
					return false;
				}

				return true;
			}
		}

		private sealed class Burn : Interaction<Sim, LeafPile>
		{
			private sealed class Definition : InteractionDefinition<Sim, LeafPile, LeafPile.Burn>
			{
				protected override bool Test(Sim a, LeafPile target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Only Medium or Large piles that are not already burning can be burned.
					if( (target.mPileSize == PileSize.Small) || target.mBeingBurned )
					{
						return false;
					}

					if (isAutonomous)
					{
						// Autonomous burning requires one of kTraitsAllowedAutonomousBurn. With
						// the default tuning, this is the same list that bars autonomous raking.
						if ( !a.TraitManager.HasAnyElement(LeafPile.kTraitsAllowedAutonomousBurn) )
						{
							return false;
						}
					}

					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new LeafPile.Burn.Definition();

			public override ThumbnailKey GetIconKey()
			{
				ulong instance = ResourceUtils.ProductVersionToGroupId(ProductVersion.EP8);
				return new ThumbnailKey(ResourceKey.CreatePNGKey("w_burn_leaf_pile", instance), ThumbnailSize.Large);
			}

			protected override bool Run()
			{
				int index;
				// index receives which of the four pile slots was reached. It later picks the
				// matching IK suffix.
				if (!Actor.RouteToSlot(Target, kRoutingSlots, Slot.None, out index, false, Target.ObjectId))
				{
					return false;
				}

				// The pile is checked again after routing, since another sim may have started
				// using it while this sim walked.
				if (Target.InUse)
				{
					Actor.PlayRouteFailure(Target);
					return false;
				}

				StandardEntry();
				// Setting mBeingBurned makes InUse true and fails the tests of Burn, PlayIn,
				// PetPlayIn, CleanUp and WooHoo for this pile.
				Target.mBeingBurned = true;
				EnterStateMachine("LeafPile", "Enter", "x");
				SetActor("leafPile", Target);

				// kIKSuffixes runs parallel to kRoutingSlots: slot 0 maps to "" and slot 2 maps to
				// "2".
				SetParameter("IkSuffix", kIKSuffixes[index]);

				BeginCommodityUpdates();
				AnimateSim("Burn");
				EndCommodityUpdates(true);

				// The fire is started only after the burn animation has played and commodity
				// updates have closed.
				FireManager.AddFire(Target);

				AnimateSim("Exit");

				EventTracker.SendEvent(EventTypeId.kBurnLeafPile, Actor);

				StandardExit();
				return true;
			}
		}

		private sealed class PlayIn : Interaction<Sim, LeafPile>
		{
			private sealed class Definition : InteractionDefinition<Sim, LeafPile, LeafPile.PlayIn>, Sim.IAskToJoinCustomTest
			{
				protected override bool Test(Sim a, LeafPile target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Sims play only in Medium or Large piles. Small piles are left to PetPlayIn.
					return (target.mPileSize != PileSize.Small) && !target.mBeingBurned;
				}

				public bool AskToJoinTest(Sim actor, Sim target, InteractionObjectPair interaction, bool isAskToJoin)
				{
					LeafPile pile = interaction.Target as LeafPile;
					if (pile == null)
					{
						return false;
					}

					//Only available on large piles in ask to join
					return (pile.mPileSize == PileSize.Large);
				}
			}

			public static readonly InteractionDefinition Singleton = new LeafPile.PlayIn.Definition();

			public override ThumbnailKey GetIconKey()
			{
				ulong instance = ResourceUtils.ProductVersionToGroupId(ProductVersion.EP8);
				return new ThumbnailKey(ResourceKey.CreatePNGKey("w_play_in_leaf_pile", instance), ThumbnailSize.Large);
			}

			int mPlayTime = 0;

			protected override bool Run()
			{
				int routingSlot;
				if (!Actor.RouteToSlot(Target, kRoutingSlots, Slot.None, out routingSlot, false, Target.ObjectId))
				{
					return false;
				}

				if (Target.mBeingBurned)
				{
					return false;
				}

				// Two users already fill the pile.
				if (2 == Target.UseCount)
				{
					return false;
				}

				//Already a sim playing so fail if not large pile
				if (1 == Target.UseCount && Target.mPileSize != PileSize.Large)
				{
					Actor.PlayRouteFailure(Target);
					return false;
				}

				StandardEntry();
				EnterStateMachine("LeafPile", "Enter", "x");

				SetActor("leafPile", Target);
				// Tells the animation whether a second sim is present. It is refreshed on every
				// loop tick in LoopCallback.
				SetParameter("hasMoreThanOneSim", Target.UseCount > 1);
				SetParameter("IkSuffix", kIKSuffixes[routingSlot]);
				// The session length is picked once, between the two kPlayTimeMinMax values in sim
				// minutes.
				mPlayTime = RandomUtil.GetInt(kPlayTimeMinMax[0], kPlayTimeMinMax[1]);
				
				AnimateSim("Loop Play");

				BeginCommodityUpdates();
				// The loop has no fixed length. It runs until LoopCallback adds Finished or the
				// sim is interrupted, and the result feeds both EndCommodityUpdates and Run's
				// return.
				bool success = DoLoop(ExitReason.Default, LoopCallback, mCurrentStateMachine);
				EndCommodityUpdates(success);

				AnimateSim("Exit");

				EventTracker.SendEvent(EventTypeId.kPlayInLeafPile, Actor);

				StandardExit();
				return success;
			}

			private void LoopCallback(StateMachineClient smc, LoopData loopData)
			{
				// Once the loop's lifetime passes the chosen play time, the loop is asked to
				// finish.
				if (loopData.mLifeTime > mPlayTime)
				{
					Actor.AddExitReason(ExitReason.Finished);
				}

				// Updating this every tick lets the animation switch when a partner joins or
				// leaves partway through.
				SetParameter("hasMoreThanOneSim", Target.UseCount > 1);
			}
		}

		private sealed class PetPlayIn : Interaction<Sim, LeafPile>
		{
			private sealed class Definition : InteractionDefinition<Sim, LeafPile, LeafPile.PetPlayIn>
			{
				protected override bool Test(Sim a, LeafPile target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// The interaction is unavailable unless the EP5 product version is installed.
					if (!GameUtils.IsInstalled(ProductVersion.EP5))
					{
						return false;
					}

					// Well-behaved pets don't play in leaf piles autonomously.
					if (isAutonomous)
					{
						// Pets with BestBehaviorPet are excluded only from autonomous use.
						if (a.TraitManager.HasElement(TraitNames.BestBehaviorPet))
						{
							return false;
						}
					}

					if (target.mBeingBurned)
					{
						return false;
					}

					// Pets use only Small piles, which is the opposite of PlayIn.
					return (target.mPileSize == PileSize.Small);
				}
			}

			public static readonly InteractionDefinition Singleton = new LeafPile.PetPlayIn.Definition();
			protected override bool Run()
			{
				if (!RouteToLeafPileAndCheckInUse())
				{
					return false;
				}

				StandardEntry();
				EnterStateMachine("LeafPile", "Enter", "x");

				SetActor("leafPile", Target);
				SetParameter("hasMoreThanOneSim", false);
				AnimateSim("Loop Play");

				BeginCommodityUpdates();
				// Pet play uses a fixed random length drawn from kPetPlayTimeMinMax, rather than
				// the callback loop that PlayIn uses.
				bool success = DoTimedLoop(RandomUtil.GetInt(kPetPlayTimeMinMax[0], kPetPlayTimeMinMax[1]));
				EndCommodityUpdates(success);

				EventTracker.SendEvent(EventTypeId.kPlayInLeafPile, Actor);

				AnimateSim("Exit");

				StandardExit();
				return success;
			}

			/// <summary>
			/// Routes straight to the pile's centre rather than to a slot. The pile is ignored as
			/// an obstacle and the line-of-sight check is turned off. InUse is checked only after
			/// arrival.
			/// </summary>
			private bool RouteToLeafPileAndCheckInUse()
			{
				Route route = Actor.CreateRoute();
				route.AddObjectToIgnoreForRoute(Target.ObjectId);
				route.SetOption(Route.RouteOption.DoLineOfSightCheckUserOverride, false);
				route.PlanToPoint(Target.Position);

				return ( Actor.DoRoute(route) && !Target.InUse );
			}
		}

		private class CleanUp : CleanUpBase<LeafPile>
		{
			protected class Definition : CleanUpDefinition<CleanUp>
			{
				protected override bool Test(Sim a, LeafPile target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{					
					// A burning pile cannot be cleaned up. All other checks are left to the base
					// test.
					if (target.mBeingBurned)
					{
						return false;
					}

					return base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback);
				}
			}

			public static readonly InteractionDefinition Singleton = new LeafPile.CleanUp.Definition();

			protected override bool RouteToObjectAndCheckInUse()
			{
				int index;
				// Uses the same four pile slots as Burn and PlayIn, then refuses the pile if
				// another sim took it during the route.
				if (!Actor.RouteToSlot(Target, kRoutingSlots, Slot.None, out index, false, Target.ObjectId) )
				{
					return false;
				}

				return !Target.InUse;
			}

			protected override bool RouteToNextPile(LeafPile nextPile)
			{
				int index;
				// Pests are rolled for each later pile only after the sim reaches it. A failed
				// route spawns nothing.
				bool routeSucceeded = Actor.RouteToSlot(nextPile, kRoutingSlots, Slot.None, out index, false, nextPile.ObjectId);
				if (routeSucceeded)
				{
					SpawnPests(nextPile);
				}
				return routeSucceeded;
			}

			protected override int GetTrashUnits(LeafPile pile)
			{
				// The trash units the pile has gathered from raking, starting at 1.
				return pile.mNumTrashUnits;
			}

			protected override void OnTrashPickedUp()
			{
				base.OnTrashPickedUp();
				// The base handling runs first, then pests are rolled for the current target pile.
				SpawnPests(Target);
			}

			protected override int MaxNumPilesToPickUp
			{
				get
				{
					// Tunable limit on how many piles are picked up in a row, 5 by default.
					return kMaxNumPilesToPickUp;
				}
			}

			protected override string PileName
			{
				get
				{
					return "TrashPileOutdoor";
				}
			}
        
			private void SpawnPests(LeafPile pile)
			{
				IGameObject obj = null;
				// A rotten pile can only spawn roaches (kChanceSpawnRoaches, 80 by default). A
				// fresh pile can only spawn a rodent, and only when EP5 is installed.
				if (pile.mIsRotten)
				{
					if ( RandomUtil.RandomChance(kChanceSpawnRoaches) )
					{
						InsectInitParameters insectInit = new InsectInitParameters(InsectType.BeetleCockroach); 
						obj = GlobalFunctions.CreateObjectOutOfWorld("InsectJig", null, insectInit);
					}
				}
				//starts EP5
				else if ( GameUtils.IsInstalled(ProductVersion.EP5) && RandomUtil.RandomChance(kChanceSpawnRodent) )
				{
					// A coin flip chooses between the two rat species.
					MinorPetSpecies species = RandomUtil.CoinFlip() ? MinorPetSpecies.WebsterRat : MinorPetSpecies.TitusRat;
					obj = MinorPet.Make(species, false, true);
				}

				//all set to add to the world so find good location check is needed
				if (obj != null)
				{
					// The pest is placed near the sim, not near the pile.
					Vector3 position = Actor.Position;
					Vector3 forward = Actor.ForwardVector;

					if (GlobalFunctions.FindGoodLocationNearby(obj, ref position, ref forward, 0, GlobalFunctions.FindGoodLocationStrategies.All, FindGoodLocationBooleans.TemporaryPlacement))
					{
						obj.SetPosition(position);
						obj.SetForward(forward);
						// The pest appears fully transparent and fades in, the same way new piles
						// do.
						obj.SetOpacity(0, 0);
						obj.AddToWorld();
						obj.FadeIn(false);
						return;
					}

					// A pest with no valid spot is destroyed rather than left out of world.
					obj.Destroy();
				}
			}
		}

		public class WooHooSocialInteraction : Sims3.Gameplay.Socializing.SocialInteractionA, Sims3.Gameplay.Interfaces.IWooHooSocialInteraction
		{
			[DoesntRequireTuning]
			public class Definition : SocialInteractionA.Definition
			{
				private Definition()
				{
				}

				public Definition(string social)
					: base(social, new string[0], null, false)
				{
					// Procedural tests are skipped for these socials.
					this.ChecksToSkip |= ActionData.ChecksToSkip.ProceduralTests;
				}

				protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
				{
					InteractionInstance result = new WooHooSocialInteraction();
					result.Init(ref parameters);
					return result;
				}
			}

			/// <summary>
			/// PushWoohooInLeafPile.Run chooses among these three: a target with HatesOutdoors gets
			/// AutoReject, otherwise the choice depends on whether the request is TryForBaby.
			/// </summary>
			public static readonly Definition SingletonWooHoo = new Definition("WooHoo");
			public static readonly Definition SingletonTryForBaby = new Definition("Try For Baby");
			public static readonly Definition SingletonWooHooAutoReject = new Definition("WooHoo AutoReject");

			public IWooHooPileStackObject WoohooObject;

			public void PushWooHoo(Sim actor, Sim target)
			{
				PushWooHooOrTryForBaby(actor, target, false);
			}

			public void PushTryForBaby(Sim actor, Sim target)
			{
				PushWooHooOrTryForBaby(actor, target, true);
			}

			private void PushWooHooOrTryForBaby(Sim actor, Sim target, bool tryForBaby)
			{
				// If the pile was destroyed in the meantime, nothing is pushed.
				if (WoohooObject.HasBeenDestroyed)
				{
					return;
				}

				// The follow-up keeps the same target, priority and flags. It receives the pile
				// and the try-for-baby flag before it is queued.
				WoohooInPileOrStack interaction = WoohooInPileOrStack.Singleton.CreateInstance(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer) as WoohooInPileOrStack;
				interaction.WoohooObject = WoohooObject;
				interaction.TryForBaby = tryForBaby;
				// The true argument is named doNotRemove.
				Actor.InteractionQueue.PushAsContinuation(interaction, true /*doNotRemove*/);
			}
		}

		public class PushWoohooInLeafPile : Interaction<Sim, LeafPile>
		{
			private sealed class Definition : InteractionDefinition<Sim, LeafPile, LeafPile.PushWoohooInLeafPile>
			{
				/// <summary>
				/// Set only by the two-argument constructor. It selects the menu name, the tooltip
				/// behaviour and the social pushed in Run.
				/// </summary>
				public bool TryForBaby;

				public Definition()
				{
				}

				public Definition(bool tryForBaby)
				{
					this.TryForBaby = tryForBaby;
				}

				protected override bool Test(Sim a, LeafPile target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Sims who hate the outdoors, piles that are not Large, and burning piles are
					// rejected outright.
					if ((a.HasTrait(TraitNames.HatesOutdoors) || target.mPileSize != PileSize.Large || target.mBeingBurned))
					{
						return false;
					}

					if (!IsRomanticInterestOnLot(a, target.LotCurrent, TryForBaby))
					{
						// The "no romantic interest" tooltip is set only for plain WooHoo. The
						// try-for-baby variant fails without one.
						if (!TryForBaby)
						{
							greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LeafPile.LocalizeString(a.IsFemale, "NoRomanticInterest"));
						}
						return false;
					}

					return true;
				}

				protected override string GetInteractionName(Sim actor, LeafPile target, InteractionObjectPair iop)
				{
					if (this.TryForBaby)
					{
						return LeafPile.LocalizeString(actor.IsFemale, "TryForBabyWith", new object[] { actor });
					}

					return LeafPile.LocalizeString(actor.IsFemale, "WooHooWith", new object[] { actor });
				}

				public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
				{
					// Exactly one sim can be picked, from the same viable list the test uses.
					NumSelectableRows = 1;
					List<Sim> allSimsViableForWooHoo = GetRomanticInterestsOnLot(parameters.Actor as Sim, parameters.Target.LotCurrent, this.TryForBaby);

					PopulateSimPicker(ref parameters, out listObjs, out headers, allSimsViableForWooHoo, false);
				}
			}

			public static readonly InteractionDefinition WoohooSingleton = new LeafPile.PushWoohooInLeafPile.Definition(false);
			public static readonly InteractionDefinition TryForBabySingleton = new LeafPile.PushWoohooInLeafPile.Definition(true);

			protected override bool Run()
			{
				// The sim picked from the pie menu becomes the WooHoo partner. With no selection,
				// Run returns false.
				Sim sim = GetSelectedObject() as Sim;
				if (sim != null)
				{
					InteractionDefinition interDef = LeafPile.WooHooSocialInteraction.SingletonWooHoo;
					if (sim.HasTrait(TraitNames.HatesOutdoors))
					{
						// A partner who hates the outdoors gets the auto-reject social, even when
						// try-for-baby was requested.
						interDef = LeafPile.WooHooSocialInteraction.SingletonWooHooAutoReject;
					}
					else if (((Definition)this.InteractionDefinition).TryForBaby)
					{
						interDef = LeafPile.WooHooSocialInteraction.SingletonTryForBaby;
					}

					// The social targets the chosen partner, with this actor as initiator. It
					// carries the pile so the WooHoo that follows knows where to go.
					LeafPile.WooHooSocialInteraction interaction = interDef.CreateInstance(sim, Actor, GetPriority(), Autonomous, CancellableByPlayer) as LeafPile.WooHooSocialInteraction;
					interaction.WoohooObject = Target;
					return Actor.InteractionQueue.Add(interaction);
				}
				return false;
			}
		}

		public class WoohooInPileOrStack : Interaction<Sim, Sim>
		{
			private sealed class Definition : InteractionDefinition<Sim, Sim, LeafPile.WoohooInPileOrStack>
			{
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			public static Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new WoohooInPileOrStack.Definition();

			/// <summary>
			/// Created once each and disposed in Cleanup. They broadcast the jealousy reaction for
			/// the actor and the target.
			/// </summary>
			Autonomy.ReactionBroadcaster mReactToSocialBroadcasterActor;
			Autonomy.ReactionBroadcaster mReactToSocialBroadcasterTarget;
			/// <summary>
			/// The pile slot the actor entered through. Effects and the exit facing for the actor
			/// use it.
			/// </summary>
			Slot mActorXRoutingSlot;
			/// <summary>
			/// The slot the partner routed to, copied from B's RoutedSlot after the sync.
			/// </summary>
			Slot mActorYRoutingSlot;

			public IWooHooPileStackObject WoohooObject;
			public bool TryForBaby;

			public override string GetInteractionName()
			{
				if (this.TryForBaby)
				{
					return Localization.LocalizeString(WoohooObject.TryForBabyLocKey, new object[] { Actor, Target });
				}

				return Localization.LocalizeString(WoohooObject.WooHooLocKey, new object[] { Actor, Target });
			}

			protected override bool Run()
			{
				// The pile must still be Large when Run starts. This check is repeated after
				// routing.
				if (WoohooObject == null || !WoohooObject.CanWooHooIn())
				{
					return false;
				}

				if (this.SafeToSync())
				{
					// The partner's half is linked back to this instance, so B can reach
					// WoohooObject and A can read B's routed slot.
					WoohooInPileOrStackB interactionB = LeafPile.WoohooInPileOrStackB.Singleton.CreateInstance(Actor, Target, GetPriority(), Autonomous, CancellableByPlayer) as WoohooInPileOrStackB;
					interactionB.InteractionLocKey = WoohooObject.SimBWooHooLocKey;
					interactionB.LinkedInteractionInstance = this;
					Target.InteractionQueue.Add(interactionB);

					Actor.SynchronizationLevel = Sim.SyncLevel.Started;
					Actor.SynchronizationTarget = Target;
					Actor.SynchronizationRole = Sim.SyncRole.Initiator;

					// The actor waits up to 10 for its turn in the pile's line and may cut ahead
					// of lower-priority sims.
					if (!WoohooObject.SimLine.WaitForTurn(this, SimQueue.WaitBehavior.CutAheadOfLowerPrioritySims, ExitReason.Default, 10f))
					{
						return false;
					}

					int index;
					Slot[] slots = WoohooObject.GetRoutingSlots();
					// index identifies which of the pile's routing slots was reached, and it
					// becomes the actor's slot.
					if (!Actor.RouteToSlotListAndCheckInUse(WoohooObject, slots, out index))
					{
						return false;
					}

					//the pile may have changed while routing
					if (!WoohooObject.CanWooHooIn())
					{
						return false;
					}

					mActorXRoutingSlot = slots[index];

					StandardEntry();
					// Both sims are registered as users before any animation, so other
					// interactions see the pile as in use.
					WoohooObject.AddToUseList(Actor);
					WoohooObject.AddToUseList(Target);

					BeginCommodityUpdates();
					EnterStateMachine(WoohooObject.JazzFileName, "Enter", "x");

					// Event 101 plays the enter effect at the actor's slot. Event 120 hides the
					// actor, because SetSimVisibility(true) fades the sim out.
					AddOneShotScriptEventHandler(101U, new SacsEventHandler(PlayEffectsHandlerX));
					AddOneShotScriptEventHandler(120U, new SacsEventHandler(AnimCallbackSimX));

					SetActor(WoohooObject.JazzObjectName, WoohooObject);

					Animate("x", "GetInStackX");

					// The actor leaves the line once inside, which frees the queue for the
					// partner.
					WoohooObject.SimLine.RemoveFromQueue(Actor);

					// If the partner has not reached Routed within 30, the actor climbs back out,
					// the exit effect plays (102), the sim turns (110) and shows again (121), and
					// then Run unregisters both sims and fails.
					if (!Actor.WaitForSynchronizationLevelWithSim(Target, Sim.SyncLevel.Routed, 30))
					{
						AddOneShotScriptEventHandler(101U, new SacsEventHandler(PlayEffectsHandlerX));
						AddOneShotScriptEventHandler(102U, new SacsEventHandler(PlayEffectsHandlerX));

						AddOneShotScriptEventHandler(110U, new SacsEventHandler(AnimCallbackSimX));
						AddOneShotScriptEventHandler(121U, new SacsEventHandler(AnimCallbackSimX));

						Animate("x", "GetOut");
						Animate("x", "Exit");

						WoohooObject.RemoveFromUseList(Actor);
						WoohooObject.RemoveFromUseList(Target);

						EndCommodityUpdates(false);
						StandardExit();
						return false;
					}

					//record the slot the sim is being routed into for the sim jig as well
					mActorYRoutingSlot = (Slot)(LinkedInteractionInstance as WoohooInPileOrStackB).RoutedSlot;

					// This call, MoreWoohoo, is paired with the LessWoohoo call once the animation
					// ends.
					Abstracts.RockGemMetalBase.HandleNearbyWoohoo(Actor, RockGemMetalBase.HowMuchWooHoo.MoreWoohoo);

					SetActor("y", Target);
					EnterState("y", "Enter");

					AddOneShotScriptEventHandler(101U, new SacsEventHandler(PlayEffectsHandlerY));
					AddOneShotScriptEventHandler(120U, new SacsEventHandler(AnimCallbackSimY));

					Animate("y", "GetInStackY");

					// The null checks keep each broadcaster, and its cheating events, to one per
					// instance.
					if (mReactToSocialBroadcasterActor == null)
					{
						mReactToSocialBroadcasterActor = new Autonomy.ReactionBroadcaster(Actor, Conversation.ReactToSocialParams, new Autonomy.ReactionBroadcaster.BroadcastCallback(SocialComponent.ReactToJealousEventHigh));
						SocialComponent.SendCheatingEvents(Actor, Target, true);
					}
					if (mReactToSocialBroadcasterTarget == null)
					{
						mReactToSocialBroadcasterTarget = new Autonomy.ReactionBroadcaster(Target, Conversation.ReactToSocialParams, new Autonomy.ReactionBroadcaster.BroadcastCallback(SocialComponent.ReactToJealousEventHigh));
						SocialComponent.SendCheatingEvents(Target, Actor, true);
					}

					AnimateJoinSims("Woohoo");

					//replace sim physics jig with collision
					((GameObject)WoohooObject).PushSimsFromFootprint((uint)mActorXRoutingSlot, Actor, null, true);

					AddOneShotScriptEventHandler(101U, new SacsEventHandler(PlayEffectsHandlerX));
					AddOneShotScriptEventHandler(102U, new SacsEventHandler(PlayEffectsHandlerX));

					AddOneShotScriptEventHandler(110U, new SacsEventHandler(AnimCallbackSimX));
					AddOneShotScriptEventHandler(121U, new SacsEventHandler(AnimCallbackSimX));

					AnimateJoinSims("GetOutX");

					//tell Y that X will be the one in the way so iterate over him first since X starts hidden
					List<Sim> forwardSkip = new List<Sim>();
					forwardSkip.Add(Actor);
					((GameObject)WoohooObject).PushSimsFromFootprint((uint)mActorYRoutingSlot, Target, forwardSkip, false);

					//if they both are going to the same spot because open slots, and going out the front, move X out of the way
					if (mActorYRoutingSlot == mActorXRoutingSlot)
					{
						Actor.Wander(1.0f, 2.0f, false, RouteDistancePreference.NoPreference, true);
					}

					AddOneShotScriptEventHandler(101U, new SacsEventHandler(PlayEffectsHandlerY));
					AddOneShotScriptEventHandler(102U, new SacsEventHandler(PlayEffectsHandlerY));

					AddOneShotScriptEventHandler(110U, new SacsEventHandler(AnimCallbackSimY));
					AddOneShotScriptEventHandler(121U, new SacsEventHandler(AnimCallbackSimY));

					AnimateJoinSims("GetOutY");
					AnimateJoinSims("Exit");

					RockGemMetalBase.HandleNearbyWoohoo(Actor, RockGemMetalBase.HowMuchWooHoo.LessWoohoo);

					SocialCallback.RunPostWoohoo(Actor, Target, WoohooObject);

					// All three conditions must hold, and Pregnancy.Start is only called after
					// ShouldImpregnate succeeds.
					if (TryForBaby && Pregnancy.ShouldImpregnate(Actor, Target, WoohooObject.BabyMadeChance) && Pregnancy.Start(Actor, Target) )
					{
						Sim sim = Actor;
						// Whichever sim now has a Pregnancy gets the forced trait, and the actor
						// is the default.
						if (Target.SimDescription.Pregnancy != null)
						{
							sim = Target;
						}

						if ( RandomUtil.RandomChance(WoohooObject.ChanceBabyGetsLovesOutdoorsTrait) )
						{
							sim.SimDescription.Pregnancy.SetForcedBabyTrait(TraitNames.LovesTheOutdoors);
						}

						Audio.StartSound("sting_baby_conception");
					}

					WoohooObject.RemoveFromUseList(Actor);
					WoohooObject.RemoveFromUseList(Target);

					EndCommodityUpdates(true);
					StandardExit();

					VisitSituation situation = VisitSituation.FindVisitSituationInvolvingGuest(Actor);
					VisitSituation situation2 = VisitSituation.FindVisitSituationInvolvingGuest(Target);
					if (situation != null && situation2 != null)
					{
						// Both sims must be guests in visit situations for the
						// inappropriate-action offset to apply.
						float durationOffset = 3.5f;
						situation.GuestStartingInappropriateAction(Actor, durationOffset);
						situation2.GuestStartingInappropriateAction(Target, durationOffset);
					}

					// The leaf pile returns 0 for this chance.
					if( RandomUtil.RandomChance(WoohooObject.ChanceGetRollInHayBuff) )
					{
						Actor.BuffManager.AddElement( BuffNames.RolledInTheHay, Origin.FromWooHooInHayStack );
						Target.BuffManager.AddElement( BuffNames.RolledInTheHay, Origin.FromWooHooInHayStack );
					}

					Relationship relation = Relationship.Get(Actor, Target, true);
					relation.LTR.UpdateLiking(WoohooObject.LTRGain);

					// The event is sent twice with the roles swapped, so each sim is credited
					// once.
					EventTracker.SendEvent(WoohooObject.WooHooEventID, Actor, Target);
					EventTracker.SendEvent(WoohooObject.WooHooEventID, Target, Actor);
					return true;
				}
				return false;
			}

			private void PlayEffectsHandler(Slot fxSlot, IEvent evt)
			{
				// Event 101 plays the enter effect, and any other event id plays the exit effect.
				// Each effect is parented to the given slot on the pile.
				switch (evt.EventId)
				{
					case 101U:
						{
							VisualEffect effect = VisualEffect.Create(WoohooObject.EnterEffect);
							effect.ParentTo(WoohooObject, fxSlot);
							effect.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition, false);
						}
						break;
					case 102U:
					default:
						{
							VisualEffect effect = VisualEffect.Create(WoohooObject.ExitEffect);
							effect.ParentTo(WoohooObject, fxSlot);
							effect.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition, false);
						}
						break;
				}
			}

			private void PlayEffectsHandlerX(StateMachineClient sender, IEvent evt)
			{
				PlayEffectsHandler((Slot)mActorXRoutingSlot, evt);
			}

			private void PlayEffectsHandlerY(StateMachineClient sender, IEvent evt)
			{
				PlayEffectsHandler((Slot)mActorYRoutingSlot, evt);
			}

			//turn the sim to face away from the exit slot
			private void RotateSimOnExit(Sim s, Slot exitSlot)
			{
				// The sim is turned to face the reverse of the slot's forward vector.
				Vector3 forwardVector = Sims3.SimIFace.Slots.GetForwardOfSlot(WoohooObject.ObjectId, exitSlot);
				// Flip directions
				forwardVector = -forwardVector;
				// Set the Sim's direction
				s.SetForward(forwardVector);
			}
        
			private void AnimCallbackSimX(StateMachineClient sender, IEvent evt)
			{
				// Event 110 turns the actor at its exit slot, 120 fades the actor out, and 121
				// fades it back in.
				switch (evt.EventId)
				{
					case 110:
						RotateSimOnExit(Actor, mActorXRoutingSlot);
						break;
					case 120:
						SetSimVisibility(Actor, true);
						break;
					case 121:
						SetSimVisibility(Actor, false);
						break;
				}
			}

			private void AnimCallbackSimY(StateMachineClient sender, IEvent evt)
			{
				// Same event mapping as for X, applied to the partner and the Y slot.
				switch (evt.EventId)
				{
					case 110:
						RotateSimOnExit(Target, mActorYRoutingSlot);
						break;
					case 120:
						SetSimVisibility(Target, true);
						break;
					case 121:
						SetSimVisibility(Target, false);
						break;
				}
			}

			private void SetSimVisibility(Sim s, bool hide)
			{
				// hide == true fades the sim out and false fades it in, both with zero duration.
				if (hide)
				{
					s.FadeOut(false, false, 0f);
				}
				else
				{
					s.FadeIn(false, 0f);
				}
			}

			public override void Cleanup()
			{
				// Cleanup undoes whatever part of Run was reached. Use-list entries are removed
				// only if present, so an early exit is handled the same way as a full run.
				if (mReactToSocialBroadcasterActor != null)
				{
					mReactToSocialBroadcasterActor.Dispose();
					mReactToSocialBroadcasterActor = null;
				}

				if (mReactToSocialBroadcasterTarget != null)
				{
					mReactToSocialBroadcasterTarget.Dispose();
					mReactToSocialBroadcasterTarget = null;
				}

				if (WoohooObject != null)
				{
					if (((GameObject)WoohooObject).ActorsUsingMe.Contains(Actor))
					{
						WoohooObject.RemoveFromUseList(Actor);
					}
					if (((GameObject)WoohooObject).ActorsUsingMe.Contains(Target))
					{
						WoohooObject.RemoveFromUseList(Target);
					}
					// Both sims are taken out of the pile's line, whichever of them is still
					// waiting.
					if (WoohooObject.SimLine != null)
					{
						WoohooObject.SimLine.RemoveFromQueue( Actor );
						WoohooObject.SimLine.RemoveFromQueue( Target );
					}
				}
				// Once StandardEntry has run, either sim may have been left hidden, so both are
				// faded back in.
				if (StandardEntryCalled)
				{
					Actor.FadeIn(false, 0f);
					Target.FadeIn(false, 0f);
				}
				base.Cleanup();
			}
		}

		private sealed class WoohooInPileOrStackB : Interaction<Sim, Sim>
		{
			private sealed class Definition : InteractionDefinition<Sim, Sim, LeafPile.WoohooInPileOrStackB>
			{
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new LeafPile.WoohooInPileOrStackB.Definition();

			public string InteractionLocKey;

			public override string GetInteractionName()
			{
				return Localization.LocalizeString(Actor.IsFemale, InteractionLocKey);
			}

			public uint RoutedSlot;
			protected override bool Run()
			{
				LeafPile.WoohooInPileOrStack interactionA = LinkedInteractionInstance as LeafPile.WoohooInPileOrStack;
				if (LinkedInteractionInstance == null)
				{
					return false;
				}

				Actor.SynchronizationLevel = Sim.SyncLevel.Started;
				Actor.SynchronizationTarget = Target;
				// Receiver role, paired with the Initiator role that A sets on its own actor.
				Actor.SynchronizationRole = Sim.SyncRole.Receiver;

				// The partner first walks to a 90-degree cone 1 to 2 m from the pile to wait.
				if (!Actor.RouteToCone((GameObject)interactionA.WoohooObject, 90f, 1.0f, 2.0f))
				{
					return false;
				}

				// Waits up to 60 for the line, which is longer than the initiator's 10.
				if (!interactionA.WoohooObject.SimLine.WaitForTurn(this, SimQueue.WaitBehavior.CutAheadOfLowerPrioritySims, ExitReason.Default, 60f))
				{
					return false;
				}

				interactionA.WoohooObject.SimLine.RemoveFromQueue(Actor);

				Route route = Actor.CreateRoute();
				route.AddObjectToIgnoreForRoute(Target.ObjectId);

				// The slot hash is taken from the plan before the route runs, so A can read it as
				// soon as Routed is set.
				RoutePlanResult result = route.PlanToSlot(interactionA.WoohooObject, interactionA.WoohooObject.GetRoutingSlots());

				RoutedSlot = result.mDestSlotNameHash;

				if (!Actor.DoRoute(route))
				{
					return false;
				}

				// This level releases A's WaitForSynchronizationLevelWithSim.
				Actor.SynchronizationLevel = Sim.SyncLevel.Routed;
				BeginCommodityUpdates();
				WaitForMasterInteractionToFinish();
				EndCommodityUpdates(true);

				return true;
			}
		}

		private sealed class DEBUG_SetPileSize : ImmediateInteraction<Sim, LeafPile>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, LeafPile, LeafPile.DEBUG_SetPileSize>
			{
				public Definition()
				{
				}

				public Definition(PileSize size)
				{
					ChosenSize = size;
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[]
					{
						LeafPile.LocalizeString(isFemale, "DebugSetPileSize", new object[0])
					};
				}

				protected override string GetInteractionName(Sim a, LeafPile target, InteractionObjectPair interaction)
				{
					return LeafPile.LocalizeString(a.IsFemale, "DebugSize" + ChosenSize.ToString());
				}

				protected override bool Test(Sim a, LeafPile target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				/// <summary>
				/// One menu entry is added for each size other than the current one, so a Medium
				/// pile offers Small and Large.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, LeafPile target, List<InteractionObjectPair> results)
				{
					for (int i = (int)PileSize.Small; i <= (int)PileSize.Large; i++)
					{
						if (target.mPileSize != (PileSize)i)
						{
							InteractionObjectPair item = new InteractionObjectPair(new LeafPile.DEBUG_SetPileSize.Definition((PileSize)i), iop.Target);
							results.Add(item);
						}
					}
				}

				public PileSize ChosenSize;
			}

			public static readonly InteractionDefinition Singleton = new LeafPile.DEBUG_SetPileSize.Definition();
			protected override bool Run()
			{
				Definition def = this.InteractionDefinition as Definition;

				// Only the visuals change, not mNumTrashUnits. A pile with 1 unit forced to Large
				// drops back to Small the next time it is raked, because UpdateVisualStateIfNeeded
				// sees 2, which is below both 8 and 4.
				Target.SetVisualState((PileSize)def.ChosenSize, false);

				return true;
			}
		}

		private sealed class DEBUG_ToggleRotten : ImmediateInteraction<Sim, LeafPile>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, LeafPile, LeafPile.DEBUG_ToggleRotten>
			{
				public Definition()
				{
				}

				protected override string GetInteractionName(Sim a, LeafPile target, InteractionObjectPair interaction)
				{
					return LeafPile.LocalizeString(a.IsFemale, "ToggleRotten", new object[0]);
				}

				protected override bool Test(Sim a, LeafPile target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new LeafPile.DEBUG_ToggleRotten.Definition();
			protected override bool Run()
			{
				// Flips rotten both ways, unlike OnSeasonTransitioned, which only sets it.
				Target.mIsRotten = !Target.mIsRotten;

				if (Target.mIsRotten)
				{
					Target.SetMaterial(kMaterialStates[1]);
					Target.StartStinkFX();
				}
				else
				{
					Target.SetMaterial(kMaterialStates[0]);
					Target.CleanupStinkFX();
				}

				return true;
			}
		}
		#endregion

		#region Enums

		/// <summary>
		/// The values 0 to 2 are used as indices into kModelNames, kTrashUnitsPerPileSize and both
		/// environment score arrays, so their order must match those arrays.
		/// </summary>
		private enum PileSize
		{
			Small,
			Medium,
			Large,
		}

		#endregion

		#region constants

		private static readonly string sLocalizationKey = "Gameplay/Objects/Environment/LeafPile:";

		//keep name spot count consitent so js scripting works
		private static string[] kModelNames = new string[]{ "pileLeavesSmall", "pileLeavesMedium", "pileLeavesLarge"};

		/// <summary>
		/// Parallel to kIKSuffixes, so an index from RouteToSlot selects both the slot and its
		/// animation suffix.
		/// </summary>
		private static Slot[] kRoutingSlots = new Slot[] { (Slot)824351308, (Slot)824351309, (Slot)824351310, (Slot)824351311 };

		//keep animation praamter string names consitent when using IkSuffix
		private static string[] kIKSuffixes = new string[] { "", "1", "2", "3" };							

		/// <summary>
		/// Index 0 is the normal material and index 1 the rotten material.
		/// </summary>
		private static string[] kMaterialStates = new string[] { "default", "rotten" };

		/// <summary>
		/// Thresholds for size: with 1, 4 and 8, a pile is Small at 1 to 3 units, Medium at 4 to 7
		/// and Large at 8 or more. The Small entry is never read as a threshold.
		/// </summary>
		[Tunable]
		[TunableComment("[Small,Medium,Large] Number of Trash units per visual state assuming newly created pile = l trash unit")]
		private static int[] kTrashUnitsPerPileSize = new int[] { 1, 4, 8 };

		[Tunable]
		[TunableComment("[Min,Max] Num Sim Mins a sim will play in the leaf pile. Actual will be randomly picked between the 2")]
		private static int[] kPlayTimeMinMax = new int[]{ 30, 45 };

		[Tunable]
		[TunableComment("[Min,Max] Num Sim Mins a pet will play in the leaf pile. Actual will be randomly picked between the 2")]
		private static int[] kPetPlayTimeMinMax = new int[] { 10, 15 };

		/// <summary>
		/// Exposed to CleanUp through MaxNumPilesToPickUp.
		/// </summary>
		[Tunable]
		[TunableComment("int > 0 Max number of leaf piles sim should pick up in a row when doing dispose interaction")]
		private static int kMaxNumPilesToPickUp = 5;

		[Tunable]
		[TunableComment("Only Sims with these traits are allowed to autonomously burn leaf piles")]
		private static TraitNames[] kTraitsAllowedAutonomousBurn = new TraitNames[] { TraitNames.Evil, TraitNames.Insane, TraitNames.Daredevil, TraitNames.Pyromaniac };

		[Tunable]
		[TunableComment("Sims with these traits are NOT allowed to autonomously rake leaf piles")]
		private static TraitNames[] kTraitsNotAllowedAutonomousRake = new TraitNames[] { TraitNames.Evil, TraitNames.Insane, TraitNames.Daredevil, TraitNames.Pyromaniac };

		[Tunable]
		[TunableComment("Num Sim Mins it takes to rake a puddle of leafs into a pile")]
		private static int kRakeTime = 5;

		[Tunable]
		[TunableComment("0-100, Chance of fire spreading to a tile with a leaf pile on it.  This chance used instead of existing tunable kObjectSpreadChance")]
		public static float kLeafPileSpreadChance = 60.0f;

		[Tunable]
		[TunableComment("0-100, Chance of fire on a leaf pile spreading to other tiles.")]
		public static float kLeafPileSpreadToOtherTilesChance = 10.0f;

		[Tunable]
		[TunableComment("Range: 0-100. Chance of Sim getting Pregnant on TryForBaby.")]
		private static float kBabyMadeChance = 50.0f;

		[Tunable]
		[TunableComment("Range:  0 - 100  Description:  Chance of baby being born with the loves outdoors trait.")]
		private static float kChanceOfLovesOutdoors = 75.0f;

		[Tunable]
		[TunableComment("LTR bump from woohoo in Leaf Pile.")]
		private static float kLTRGainFromWoohooInLeafPile = 5.0f;

		/// <summary>
		/// Used in FindClosestPile, which compares it squared against squared distances.
		/// </summary>
		[Tunable]
		[TunableComment("int > 0, If the distance between sim and nearest existing leaf pile is greater than this, a new pile will be created instead of making the existing one bigger")]
		private static float kDistanceToCreateNewPile = 4;

		[Tunable]
		[TunableComment("Range[0-100] When sim picks up non decomposed pile, chance of spawning a rodent if EP5 is installed")]
		private static int kChanceSpawnRodent = 50;

		[Tunable]
		[TunableComment("Range[0-100] When sim picks up decomposing pile, chance of spawning roaches")]
		private static int kChanceSpawnRoaches = 80;

		/// <summary>
		/// Indexed by PileSize. GetEnvironmentScore chooses this array or the rotten one based on
		/// mIsRotten.
		/// </summary>
		[Tunable]
		[TunableComment("[Small,Medium,Large] Environment score for UnRotten Leaf piles per pile size")]
		private static float[] kEnvironmentPerPileSize = new float[] { -5.0f, -7f, -10.0f };

		[Tunable]
		[TunableComment("[Small,Medium,Large] Environment score for Rotten Leaf piles per pile size")]
		private static float[] kEnvironmentPerRottenPileSize = new float[] { -10.0f, -20.0f, -30.0f };

		#endregion

		#region Members

		/// <summary>
		/// A new pile counts as one unit. IncreasePileSize adds one for each rake pass.
		/// </summary>
		private int mNumTrashUnits = 1;

		private PileSize mPileSize;

		/// <summary>
		/// Set by Burn. It makes InUse true and fails most of the interaction tests.
		/// </summary>
		private bool mBeingBurned = false;

		private bool mIsRotten = false;
		private VisualEffect mStinkEffect = null;

		private EventListener mOnSeasonTransitionEvent = null;

		/// <summary>
		/// The line that the WooHoo initiator and receiver wait in before they use the pile.
		/// </summary>
		private SimQueue mLine = new SimQueue(SimQueue.WaitLocation.HangAroundNearObject, 2);

		#endregion

		#region Properties

		public override SimQueue SimLine
		{
			get
			{
				return mLine;
			}
		}

		#endregion

		#region Overrides

		public LeafPile()
		{
		}

		public override void OnCreation()
		{
			base.OnCreation();
			// bForce is needed because mPileSize already defaults to Small, and an unforced call
			// would skip setting the model.
			SetVisualState(PileSize.Small, true);
			UpdateFootprint();
		}

		//setup interactions and events
		public override void OnStartup()
		{
			// Rake and AutonomousRake are not registered on the pile. Rake targets a terrain hit
			// instead.
			AddInteraction(LeafPile.Burn.Singleton);
			AddInteraction(LeafPile.PlayIn.Singleton);
			AddInteraction(LeafPile.PetPlayIn.Singleton);
			AddInteraction(LeafPile.CleanUp.Singleton);
			AddInteraction(LeafPile.PushWoohooInLeafPile.TryForBabySingleton);
			AddInteraction(LeafPile.PushWoohooInLeafPile.WoohooSingleton);

			// The season listener is registered only if seasons are enabled when the pile starts
			// up.
			if (SeasonsManager.Enabled)
			{
				mOnSeasonTransitionEvent = EventTracker.AddListener(EventTypeId.kSeasonTransition, OnSeasonTransitioned);
			}
		}

		public override void Dispose()
		{
			// The listener and the stink effect are released before the base dispose.
			if (mOnSeasonTransitionEvent != null)
			{
				EventTracker.RemoveListener(mOnSeasonTransitionEvent);
				mOnSeasonTransitionEvent = null;
			}

			CleanupStinkFX();

			base.Dispose();
		}

		protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
		{
			base.AddDebugInteractions(debugInteractions);
			debugInteractions.Add(LeafPile.DEBUG_SetPileSize.Singleton);
			debugInteractions.Add(LeafPile.DEBUG_ToggleRotten.Singleton);
		}

		#endregion

		#region IWooHooPileStackObject    

		public string WooHooLocKey
		{
			get
			{
				return sLocalizationKey + "WooHooWith";
			}
		}

		public string TryForBabyLocKey
		{
			get
			{
				return sLocalizationKey + "TryForBabyWith";
			}
		}

		public bool CanWooHooIn()
		{
			// Only Large piles allow WooHoo. The initiator checks this both before and after
			// routing.
			return (mPileSize == PileSize.Large);
		}

		public string JazzFileName
		{
			get
			{
				return "LeafPile";
			}
		}

		public string JazzObjectName
		{
			get
			{
				return "leafPile";
			}
		}

		public float BabyMadeChance
		{
			get
			{
				return kBabyMadeChance;
			}
		}

		public float ChanceBabyGetsLovesOutdoorsTrait
		{
			get
			{
				return kChanceOfLovesOutdoors;
			}
		}

		public float ChanceGetRollInHayBuff
		{
			get
			{
				// Zero chance for the hay buff roll in WoohooInPileOrStack.
				return 0f;
			}
		}            

		public float LTRGain
		{
			get
			{
				return kLTRGainFromWoohooInLeafPile;
			}
		}
        
		public EventTypeId WooHooEventID
		{
			get
			{
				return EventTypeId.kWoohooInLeafPile;
			}
		}

		public string EnterEffect
		{
			get
			{
				return "ep8SimLeafWoohooEnter";
			}
		}

		public string ExitEffect
		{
			get
			{
				return "ep8SimLeafWoohooExit";
			}
		}

		public string SimBWooHooLocKey
		{
			get
			{
				// The receiver's name uses the same key as the initiator's WooHoo name.
				return sLocalizationKey + "WooHooWith";
			}
		}

		#endregion

		//decomposing decreases the environmental score
		public override float GetEnvironmentScore(Sim sim)
		{
			// Slob and StinkySim sims are unaffected by leaf piles. For everyone else the score
			// depends on size and rot: a rotten Medium pile scores -20, and a fresh one -7.
			if (sim.TraitManager.HasElement(TraitNames.Slob) || sim.TraitManager.HasElement(TraitNames.StinkySim))
			{
				return 0;
			}

			switch (mPileSize)
			{
				case PileSize.Small:
				{
					if (!mIsRotten)
					{
						return kEnvironmentPerPileSize[(int)PileSize.Small];
					}
					return kEnvironmentPerRottenPileSize[(int)PileSize.Small];
				}
				case PileSize.Medium:
				{
					if (!mIsRotten)
					{
						return kEnvironmentPerPileSize[(int)PileSize.Medium];
					}
					return kEnvironmentPerRottenPileSize[(int)PileSize.Medium];
				}
				case PileSize.Large:
				{
					if (!mIsRotten)
					{
						return kEnvironmentPerPileSize[(int)PileSize.Large];
					}
					return kEnvironmentPerRottenPileSize[(int)PileSize.Large];
				}
				default:
					return base.GetEnvironmentScore(sim);
			}
		}

		public override bool InUse
		{
			get
			{
				// Burning counts as in use even when no sim is registered on the pile.
				return (mBeingBurned || base.InUse);
			}
		}

		private void SetVisualState(LeafPile.PileSize size, bool bForce)
		{
			// A size change swaps the model, reapplies the material for the current rot state and
			// updates the footprint.
			if (bForce || mPileSize != size)
			{
				mPileSize = size;
				SetModel(kModelNames[(int)size], ProductVersion.EP8);
				SetMaterial(mIsRotten ? kMaterialStates[1] : kMaterialStates[0]);
				UpdateFootprint();

				//rotten piles need their stink effect for the new size
				if( mIsRotten )
				{
					// The stink effect is restarted so its size variant matches the new model.
					StartStinkFX();
				}
			}
		}

		//small turns pathing off, others make it active
		private void UpdateFootprint()
		{
			// A Small pile has no pathing footprint, so sims walk through it. Medium and Large
			// piles block pathing.
			if (mPileSize == PileSize.Small)
			{
				DisableFootprint("leafPile_ftp_pathingShape");
				return;
			}
			EnableFootprint("leafPile_ftp_pathingShape");
		}

		private void UpdateVisualStateIfNeeded()
		{
			// Larger thresholds are checked first. With 8 units the pile becomes Large, with 5
			// units Medium, and a Medium pile that is left with 3 units goes back to Small.
			if (mNumTrashUnits >= LeafPile.kTrashUnitsPerPileSize[(int)PileSize.Large])
			{
				SetVisualState(PileSize.Large, false);
				return;
			}

			if (mNumTrashUnits >= LeafPile.kTrashUnitsPerPileSize[(int)PileSize.Medium])
			{
				SetVisualState(PileSize.Medium, false);
				return;
			}

			if (mPileSize != PileSize.Small)
			{
				SetVisualState(PileSize.Small, false);
			}
		}

		//play the stink effect matching the pile size
		private void StartStinkFX()
		{
			// The previous effect is stopped first, so at most one stink effect runs at a time.
			CleanupStinkFX();

			string fxName = null;
			switch (mPileSize)
			{
				case PileSize.Small:
					fxName = "ep8LeafPileStinkSmall";
					break;
				case PileSize.Medium:
					fxName = "ep8LeafPileStinkMed";
					break;
				case PileSize.Large:
				default:
					fxName = "ep8LeafPileStinkLarge";
					break;
			}

			if (fxName != null)
			{
				mStinkEffect = VisualEffect.Create(fxName);
				// The effect is attached to a fixed slot on the pile model.
				mStinkEffect.ParentTo(this, (Slot)831137836);
				mStinkEffect.Start();
			}
		}

		private void CleanupStinkFX()
		{
			if (mStinkEffect != null)
			{
				mStinkEffect.Stop();
				mStinkEffect.Dispose();
				mStinkEffect = null;
			}
		}

		private void IncreasePileSize()
		{
			mNumTrashUnits++;
			// Grows the count by one and resizes only if a threshold is crossed.
			UpdateVisualStateIfNeeded();
		}

		public static bool IsRomanticInterestOnLot(Sim actor, Lot lot, bool tryForBaby)
		{
			//get a list of all sims
			List<Sim> allSimsOnLot = lot.GetAllActors();

			//iterate over every one and try and see if they can iteract with list
			foreach (Sim sim in allSimsOnLot)
			{
				if (CanWoohooWith(actor, sim, tryForBaby))
				{
					return true;
				}
			}
			return false;
		}

		//nice to have fun utility to get all actors effected
		public static List<Sim> GetRomanticInterestsOnLot(Sim actor, Lot lot, bool tryForBaby)
		{
			// Same filter as IsRomanticInterestOnLot, but every qualifying sim is collected for
			// the picker.
			List<Sim> allSimsOnLot = lot.GetAllActors();
			List<Sim> allSimsWooHoobal = new List<Sim>();

			foreach (Sim sim in allSimsOnLot)
			{
				if (CanWoohooWith(actor, sim, tryForBaby))
				{
					allSimsWooHoobal.Add(sim);
				} 
			}

			return allSimsWooHoobal;
		}

		// Return whether the actor can get romantic with the target (and try for baby if asked).
		private static bool CanWoohooWith(Sim actor, Sim target, bool tryForBaby)
		{
			GreyedOutTooltipCallback greyedOutTooltipCallback = null;
			// Romance is required. Try-for-baby adds the pregnancy check. The tooltip it fills is
			// thrown away.
			if (actor.CanGetRomantic(target, true) && (!tryForBaby || Pregnancy.CanTryForBaby(actor, target, ref greyedOutTooltipCallback)))
			{
				return true;
			}
			return false;
		}


		//when the season has transitioned, make the pile turn colors and be smelly
		private ListenerAction OnSeasonTransitioned(Event e)
		{
			// Any season transition makes the pile rotten.
			mIsRotten = true;
			SetMaterial(kMaterialStates[1]);
			StartStinkFX();
			// Returning Remove makes this a one-time handler, so a pile turns rotten at most once
			// through this path.
			return ListenerAction.Remove;
		}
   

		#region Helper Methods

		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			// Adds the pile's key prefix to the name, so callers pass only the final key segment.
			return Sims3.Gameplay.Utilities.Localization.LocalizeString(isFemale, LeafPile.sLocalizationKey + name, parameters);
		}

		#endregion
	}
}
