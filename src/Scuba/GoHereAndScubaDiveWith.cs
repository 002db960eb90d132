/*
 * Sends the actor and any companions to a point on sea water, then starts a scuba dive for all of
 * them. The definition shows the action only for hits that the scuba hit test accepts. The actor
 * must also be in a grouping situation or have at least one eligible companion from
 * GetValidDivers, and the picker lists those companions. Run swims or boats depending on distance
 * and pushes that travel as a continuation with Completed as its callback. Completed then queues
 * ScubaDive for each selected follower and for the actor.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI.Hud;
using Sims3.UI.ObjectPicker;
using System.Collections.Generic;

namespace Sims3.Gameplay.Scuba
{
	public sealed class GoHereAndScubaDiveWith : TerrainInteraction, ITransitionForcesGetOutIntoWater
	{
		public sealed class Definition : InteractionDefinition<Sim, Terrain, GoHereAndScubaDiveWith>
		{
			/// <summary>
			/// The typed overload always passes; all of the filtering is done in the
			/// parameter-based overload below.
			/// </summary>
			protected override bool Test(Sim actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return true;
			}

			/// <summary>
			/// The checks run in this order: scuba hit test, base test, lot and companion check,
			/// then the tooltip test. A failing base result is returned unchanged so its reason is
			/// kept. Every other failure becomes Def_TestFailed. This includes a hit with no lot at
			/// its point, or an actor that is not a Sim. It also covers an actor who is outside any
			/// group and has no valid divers.
			/// </summary>
			public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				if (ScubaDiving.ScubaHitTest(parameters.Actor as Sim, parameters.Hit))
				{
					InteractionTestResult interactionTestResult = base.Test(ref parameters, ref greyedOutTooltipCallback);
					if (InteractionDefinitionUtilities.IsPass(interactionTestResult))
					{
                        Lot lotAtPoint = LotManager.GetLotAtPoint(parameters.Hit.mPoint);
                        Sim sim = parameters.Actor as Sim;
						// A sim in a grouping situation passes without a companion list, because
						// its group supplies the followers. Any other sim needs at least one valid
						// diver for the lot under the hit point.
						if (lotAtPoint != null && sim != null && (sim.IsInGroupingSituation() || GetValidDivers(sim, lotAtPoint).Count > 0))
						{
							if (!ScubaDiving.ScubaHitTestTooltips(parameters.Actor as Sim, parameters.Hit, ref greyedOutTooltipCallback))
							{
								return InteractionTestResult.Def_TestFailed;
							}
							return InteractionTestResult.Pass;
						}
					}
					else
					{
						return interactionTestResult;
					}
				}
				return InteractionTestResult.Def_TestFailed;
			}

			/// <summary>
			/// Mature mermaids get their own label before any group check is made. Inside a group
			/// or date, a date takes precedence over a pack, and a pack over a plain group. Outside
			/// both, the generic label is used.
			/// </summary>
			protected override string GetInteractionName(Sim actor, Terrain target, InteractionObjectPair iop)
			{
				if (actor.SimDescription.IsMatureMermaid)
				{
					return ScubaDiving.LocalizeString("MermaidDiveWith", new object[0]) + Localization.Ellipsis;
				}
				bool flag = false;
				bool flag2 = false;
				string localKey = string.Empty;
				// Only the out value is used from this call: it marks a pack, so the branch below
				// can pick the pack label.
				actor.IsInGroupOrPackSituation(out flag2);
				if (actor.IsInGroupOrDateSituation(out flag))
				{
					if (flag)
					{
						localKey = "ScubaDiveWithDate";
					}
					else if (flag2)
					{
						localKey = "ScubaDiveWithPack";
					}
					else
					{
						localKey = "ScubaDiveWithGroup";
					}
					return GroupingSituation.LocalizeString(actor.IsFemale, localKey, new object[0]);
				}
				return Localization.LocalizeString("Gameplay/Actors/Sim/ScubaDiveWith:InteractionName", new object[0]) + Localization.Ellipsis;
			}

			/// <summary>
			/// Exposes the protected name builder to callers outside the definition's hierarchy.
			/// </summary>
			public string PublicGetInteractionName(Sim actor, Terrain target, InteractionObjectPair iop)
			{
				return GetInteractionName(actor, target, iop);
			}

			/// <summary>
			/// A picker is filled only when the actor is not in a grouping situation and the hit
			/// lies on a lot. In every other case the outputs are null with zero selectable rows.
			/// </summary>
			public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
			{
				Sim sim = parameters.Actor as Sim;
				if (!sim.IsInGroupingSituation())
				{
					Lot lot = LotManager.GetLotAtPoint(parameters.Hit.mPoint);
					if (lot != null)
					{
						NumSelectableRows = -1;
						List<Sim> sims = GetValidDivers(sim, lot);
						PopulateSimPicker(ref parameters, out listObjs, out headers, sims, false);
						return;
					}
				}
				listObjs = null;
				headers = null;
				NumSelectableRows = 0;
			}

			/// <summary>
			/// Starts from the actor's household and adds each sim whose liking is above the
			/// GoHereWith threshold, skipping duplicates. A candidate is then removed unless it
			/// passes every condition below. It must not be the actor and must not be in a
			/// rabbit-hole posture. It must be on the actor's lot or within the GoHereWith
			/// distance. It must pass both scuba tests for the dive lot and have no service. It
			/// must have no user-directed-only role and must not be in a grouping situation.
			/// Finally, it must not be a non-real imaginary friend or grounded.
			/// </summary>
			public static List<Sim> GetValidDivers( Sim sim, Lot diveLot )
			{
				List<Sim> sims = new List<Sim>(sim.Household.AllActors);
				
				foreach(Sim friend in sim.SocialComponent.GetRelationshipsWithLikingAbove( Terrain.GoHereWith.kLikingValueToBeEligibleForGoHereWith ) )
				{
					if ( false == sims.Contains(friend) )
						sims.Add(friend);
				}

				// The tooltip callback exists only to satisfy the ref parameter; its value is
				// discarded.
				GreyedOutTooltipCallback unusedCallback = null;
				for (int i = 0; i < sims.Count; i++)
				{
					Sim other = sims[i];
					if( other != sim
						&& !other.SimInRabbitHolePosture
						&& (other.LotCurrent == sim.LotCurrent || sim.GetDistanceToObject(other) <= Terrain.GoHereWith.kMaxDistanceForGoHereWith)
						&& ScubaDiving.ScubaTest(other, diveLot)
						&& ScubaDiving.ScubaTestTooltips(other, diveLot, ref unusedCallback)
						&& other.Service == null
						&& (!other.SimDescription.HasActiveRole || !other.SimDescription.AssignedRole.TestForUserDirectedOnly())
						&& !other.IsInGroupingSituation()
						&& !(OccultImaginaryFriend.TryGetOccultFromSim(other, out OccultImaginaryFriend unusedChild) && (unusedChild.IsReal == false))
						&& !ChildAndTeenUpdates.Punishment.IsSimGrounded(other) )
					{
						continue;
					}

					// After a removal, the next candidate shifts into index i. Stepping i back
					// makes sure that candidate is still checked; without it, the sim after each
					// removed one would be skipped.
					sims.RemoveAt( i );
					i--;
				}

				return sims;
			}
		}

		public static readonly InteractionDefinition Singleton = new Definition();

		public override ThumbnailKey GetIconKey()
		{
			ResourceKey key = ResourceKey.CreatePNGKey("w_go_scuba_diving", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5));
			return new ThumbnailKey(key, ThumbnailSize.Medium);
		}

		/// <summary>
		/// Stores the sea point that Run measures its distance against and forwards to the travel
		/// interaction.
		/// </summary>
		public void SetDestination(Vector3 dest)
		{
			Destination = dest;
		}

		/// <summary>
		/// Compares squared lengths to avoid a square root. For example, a boat threshold of 10
		/// gives 100, so an actor 8 units away (64) swims, and one 12 units away (144) boats.
		/// </summary>
		protected override bool Run()
		{
			Vector3 value = Actor.Position - Destination;
			float lengthSqr = value.LengthSqr();
			float num = Boat.kDistanceToDestinationSoSimWillBoat;
			num *= num;
			InteractionDefinition interactionDefinition;
			if (lengthSqr < num)
			{
				interactionDefinition = SwimHereWith.SwimWithSingleton;
			}
			else
			{
				// A sim already sitting in a boat gets a plain BoatHere carrying the same
				// selection and hit. Completed is still its callback, so the dive starts on
				// arrival.
				if (Actor.Posture is SittingInBoat)
				{
					BoatHere boatHere = BoatHere.BoatSingleton.CreateInstanceWithCallbacks(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer, null, Completed, null) as BoatHere;
					boatHere.SetDestination(Destination, Terrain.GoHere.DestinationType.OnSeaWater);
					boatHere.Hit = Hit;
					boatHere.SelectedObjects = SelectedObjects;
					return Actor.InteractionQueue.TryPushAsContinuation(this, boatHere);
				}
				interactionDefinition = BoatHereWith.BoatHereSingleton;
			}
			// The swim and boat definitions both create Terrain.GoHereWith instances. These
			// receive the selection, sea-water destination type and hit before being pushed as a
			// continuation.
			Terrain.GoHereWith goHereWith = interactionDefinition.CreateInstanceWithCallbacks(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer, null, Completed, null) as Terrain.GoHereWith;
			goHereWith.SelectedObjects = SelectedObjects;
			goHereWith.SetDestination(Destination, Terrain.GoHere.DestinationType.OnSeaWater);
			goHereWith.Hit = Hit;
			return Actor.InteractionQueue.TryPushAsContinuation(this, goHereWith);
		}

		/// <summary>
		/// Completion callback of the travel interaction; both parameters are unused. Followers are
		/// read from SelectedObjects. Each one gets ScubaDive targeting itself, because ScubaDive's
		/// test requires the actor to be its own target. AddNext places each dive next in that
		/// sim's queue, and the actor's own dive is queued last.
		/// </summary>
		private void Completed(Sim s, float x)
		{
			List<Sim> followersFromSelectedObjects = Terrain.GoHereWith.GetFollowersFromSelectedObjects(Actor, SelectedObjects);
			foreach (Sim current in followersFromSelectedObjects)
			{
				InteractionInstance interaction = ScubaDive.Singleton.CreateInstance(current, current, GetPriority(), Autonomous, CancellableByPlayer);
				current.InteractionQueue.AddNext(interaction);
			}
			InteractionInstance interaction2 = ScubaDive.Singleton.CreateInstance(Actor, Actor, GetPriority(), Autonomous, CancellableByPlayer);
			Actor.InteractionQueue.AddNext(interaction2);
		}
	}
}
