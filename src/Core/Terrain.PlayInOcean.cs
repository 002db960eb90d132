/*
 * Lets a human Sim play in shallow ocean water alone, with another Sim, or with a carried toddler.
 * Each play interaction places a two-person social jig at the chosen water point with TryPlaceJig,
 * routes the Sim to one of the jig's slots with GetSucceededPlanRouteToOcean, then runs a timed
 * animation loop, sends play-in-ocean events and raises liking in proportion to the hours spent.
 * In the two-Sim case, PlayWithInOcean is the lead and pushes a linked JoinPlayInOcean onto the
 * partner, who routes to the other slot and waits for the lead to finish. The jig is handed to
 * that partner interaction, and each interaction's Cleanup destroys whatever jig it still holds.
 */
using System.Collections.Generic;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using ObjectPicker = Sims3.UI.ObjectPicker;
namespace Sims3.Gameplay.Core
{
	public partial class Terrain : GameObject, ICanHaveInvalidObjectId
	{
		public partial class PlayInOcean : TerrainInteraction, ITransitionForcesGetOutIntoWater
		{
			/// <summary>
			/// Returns a jig added to the world near destination, or null. The jig is created out
			/// of the world and positioned at destination. A location search then looks for water
			/// between the minimum and maximum jig depth, skipping the objects in objsToIgnore. The
			/// caller owns a non-null result and must destroy it; the Cleanup methods below do
			/// this.
			/// </summary>
			public static SocialJigTwoPerson TryPlaceJig(Vector3 destination, params ObjectGuid[] objsToIgnore)
			{
				SocialJigTwoPerson socialJigTwoPerson = null;
				Vector3 facing = Vector3.UnitX;
				Vector3 position = destination;
				// The cast yields null if the created object is not a SocialJigTwoPerson, and the
				// following calls assume it is one.
				socialJigTwoPerson = (GlobalFunctions.CreateObjectOutOfWorld("playingInOcean_jig", ProductVersion.EP10) as SocialJigTwoPerson);
				socialJigTwoPerson.SetPosition(position);
				socialJigTwoPerson.SetForward(facing);
				World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(destination);
				fglParams.BooleanConstraints |= (FindGoodLocationBooleans)2359312;
				// On success, position and facing are overwritten with the found spot. On failure
				// the jig is destroyed at the bottom of the method.
				if (GlobalFunctions.FindGoodLocationOnWorldAtCustomDepth(socialJigTwoPerson, objsToIgnore, fglParams, Terrain.kPlayInOceanMinJigDepth, Terrain.kPlayInOceanMaxJigDepth, out position, out facing))
				{
					// A spot at or above sea level is dropped onto the terrain surface, so the jig
					// rests on the ground rather than floating at the water line.
					if (position.y >= World.GetSeaLevel())
					{
						position.y = World.GetTerrainHeight(position.x, position.z, false);
					}
					// Distances are compared squared to avoid a square root. For example, with a
					// route distance of 5 the limit is 25, so a spot 4 away (16) is kept and a
					// spot 6 away (36) is rejected.
					if ((destination - position).LengthSqr() < Terrain.kPlayInOceanRouteDist * Terrain.kPlayInOceanRouteDist)
					{
						socialJigTwoPerson.SetPosition(position);
						socialJigTwoPerson.SetForward(facing);
						socialJigTwoPerson.AddToWorld();
					}
					else
					{
						// A spot too far from the clicked point counts as a failure: the jig is
						// destroyed and null is returned.
						socialJigTwoPerson.Destroy();
						socialJigTwoPerson = null;
					}
					return socialJigTwoPerson;
				}
				socialJigTwoPerson.Destroy();
				socialJigTwoPerson = null;
				return null;
			}

			/// <summary>
			/// Plans a route for routingActor to the jig's SimA slot when isLeadingSim is true, or
			/// to its SimB slot otherwise. It returns the route only if planning succeeds, and null
			/// otherwise. The jig itself is ignored so that it does not block the path into its own
			/// slots.
			/// </summary>
			public static Route GetSucceededPlanRouteToOcean(Sim routingActor, SocialJigTwoPerson routingJig, bool isLeadingSim)
			{
				Route route = routingActor.CreateRoute();
				route.SetOption(Route.RouteOption.AddGoalAtNearestPointOnWater, true);
				route.SetOption2((Route.RouteOption2)2L, false);
				route.AddObjectToIgnoreForRoute(routingJig.ObjectId);
				if (route.PlanToSlot(routingJig, isLeadingSim ? SocialJigTwoPerson.RoutingSlots.SimA : SocialJigTwoPerson.RoutingSlots.SimB).Succeeded())
				{
					return route;
				}
				return null;
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			public class Definition : InteractionDefinition<Sim, Terrain, PlayInOcean>
			{
				/// <summary>
				/// When set, Test skips the ocean-hit and depth checks and keeps only the human
				/// check. This allows the interaction to be tested without a clicked ocean point.
				/// </summary>
				public bool mAutonomyCall;

				protected override string GetInteractionName(Sim actor, Terrain target, InteractionObjectPair iop)
				{
					return Terrain.LocalizeString(actor.IsFemale, "PlaySolo", new object[0]);
				}

				/// <summary>
				/// Always passes; the real gating happens in the parameter-based Test below.
				/// </summary>
				protected override bool Test(Sim s, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				/// <summary>
				/// Fails for non-humans, when there is no ocean, or when the click did not hit the
				/// ocean. It also fails when the water at the hit point is not between 0 and
				/// kPlayInOceanMaxJigDepth deep.
				/// </summary>
				public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (!parameters.Actor.SimDescription.IsHuman)
					{
						return InteractionTestResult.GenericFail;
					}
					if (this.mAutonomyCall)
					{
						return base.Test(ref parameters, ref greyedOutTooltipCallback);
					}
					if (Ocean.Singleton == null)
					{
						return InteractionTestResult.GenericFail;
					}
					GameObjectHit hit = parameters.Hit;
					if (hit.mType != GameObjectHitType.Ocean)
					{
						return InteractionTestResult.GenericFail;
					}
					float terrainHeight = World.GetTerrainHeight(hit.mPoint.x, hit.mPoint.z, false);
					// Depth is sea level minus ground height. For example, sea level 10 and ground
					// 8.5 give 1.5, which passes if the maximum jig depth is at least 1.5. Ground
					// above the sea gives a negative depth, which fails.
					float num = World.GetSeaLevel() - terrainHeight;
					if (num < 0f || num > Terrain.kPlayInOceanMaxJigDepth)
					{
						return InteractionTestResult.GenericFail;
					}
					return base.Test(ref parameters, ref greyedOutTooltipCallback);
				}
			}
		}

		public class PlayWithInOcean : TerrainInteraction
		{
			/// <summary>
			/// Guards the put-the-toddler-down retry so that it happens at most once. The requeued
			/// copy sets this to false, so a second encounter with a carried toddler fails instead
			/// of looping.
			/// </summary>
			private bool mTryPutChildDown = true;

			/// <summary>
			/// The jig shared with the partner's JoinPlayInOcean. It is set in Run and destroyed in
			/// Cleanup.
			/// </summary>
			public SocialJigTwoPerson mJig;

			[Tunable, TunableComment("Distance around sim to allow play in ocean with")]
			private static float kPlayInOceanWithDistance = 15f;

			[TunableComment("Amount of LTR gain per hour sims recieve when playing in the ocean with another sim."), Tunable]
			public static float kPlayInOceanWithLTRGain = 20f;

			public static readonly InteractionDefinition Singleton = new PlayWithInOcean.Definition();

			public override void Init(ref InteractionInstanceParameters parameters)
			{
				// The clicked point becomes the default play destination. Run replaces it with the
				// partner's position for join interactions.
				this.Destination = parameters.Hit.mPoint;
				base.Init(ref parameters);
			}

			/// <summary>
			/// The partner comes from the pie-menu picker. A toddler partner is handed off to
			/// PlayInOceanWToodler. Any other partner gets a shared jig, a linked JoinPlayInOcean,
			/// and a synchronized loop that this Sim leads.
			/// </summary>
			protected override bool Run()
			{
				Sim sim = this.SelectedObjects[0] as Sim;
				if (sim == null)
				{
					return false;
				}
				CarryingChildPosture carryingChildPosture = this.Actor.Posture as CarryingChildPosture;
				// Carrying a toddler who is not the chosen partner blocks playing. The actor must
				// first put the toddler down.
				if (carryingChildPosture != null && carryingChildPosture.Child.SimDescription.ToddlerOrBelow && sim != carryingChildPosture.Child)
				{
					if (!this.mTryPutChildDown)
					{
						this.Actor.PlayRouteFailure(carryingChildPosture.Child);
						return false;
					}
					// Queues the put-down transition, then a fresh copy of this interaction with
					// the same selection and the retry flag cleared. This instance then ends with
					// the result of that push.
					InteractionInstance standingTransition = carryingChildPosture.GetStandingTransition();
					if (!this.Actor.InteractionQueue.TryPushAsContinuation(this, standingTransition))
					{
						this.Actor.PlayRouteFailure(carryingChildPosture.Child);
						return false;
					}
					InteractionInstanceParameters interactionParameters = this.GetInteractionParameters();
					PlayWithInOcean playWithInOcean = this.InteractionDefinition.CreateInstanceFromParameters(ref interactionParameters) as PlayWithInOcean;
					playWithInOcean.mTryPutChildDown = false;
					playWithInOcean.SelectedObjects = this.SelectedObjects;
					return this.Actor.InteractionQueue.TryPushAsContinuation(this, playWithInOcean);
				}
				else
				{
					// Playing with a toddler goes through PlayInOceanWToodler, which targets the
					// toddler and receives this destination.
					if (sim.SimDescription.Toddler)
					{
						PlayInOceanWToodler playInOceanWToodler = PlayInOceanWToodler.Singleton.CreateInstance(sim, this.Actor, base.GetPriority(), this.Autonomous, this.CancellableByPlayer) as PlayInOceanWToodler;
						playInOceanWToodler.SetDestination(this.Destination);
						if (this.Actor.InteractionQueue.PushAsContinuation(playInOceanWToodler, false))
						{
							// If the toddler is not already carried, a posture proxy is also
							// pushed, with the precondition that the actor carry that toddler.
							if (carryingChildPosture == null)
							{
								InteractionInstance postureTransitionProxyInteraction = PostureTransitionProxyInteraction.Singleton.CreateInstance(sim, this.Actor, base.GetPriority(), this.Autonomous, this.CancellableByPlayer);
								ChildUtils.SetPosturePrecondition(postureTransitionProxyInteraction, CommodityKind.CarryingChild, new CommodityKind[]
								{
									CommodityKind.IsTarget
								});
								return this.Actor.InteractionQueue.PushAsContinuation(postureTransitionProxyInteraction, false);
							}
							return true;
						}
						return false;
					}
					else
					{
						Vector3 destination;
						PlayWithInOcean.Definition definition = this.InteractionDefinition as PlayWithInOcean.Definition;
						// A join interaction plays where the partner already stands; otherwise the
						// clicked point is used.
						if (definition != null && definition.mJoinInteraction)
						{
							destination = sim.Position;
						}
						else
						{
							destination = this.Destination;
						}
						// Both Sims are ignored so that their bodies do not block placement of the
						// jig.
						this.mJig = Terrain.PlayInOcean.TryPlaceJig(destination, new ObjectGuid[]
						{
							this.Actor.ObjectId,
							sim.ObjectId
						});
						if (this.mJig == null)
						{
							this.Actor.ShowTNSIfSelectable(TNSNames.CouldNotPlaceJigInOcean, this.Actor, this.Actor, new object[]
							{
								this.Actor
							});
							this.Actor.PlayRouteFailure(Ocean.Singleton);
							return false;
						}
						// The actor first moves to the water at the destination. The sync check
						// and the SimA slot route follow.
						if (!FishHere.RouteToFishingLocation(destination, this.Actor, GameObjectHitType.Ocean, 0uL))
						{
							return false;
						}
						if (!base.SafeToSync())
						{
							return false;
						}
						Route succeededRoute = Terrain.PlayInOcean.GetSucceededPlanRouteToOcean(this.Actor, this.mJig, true);
						if (succeededRoute == null)
						{
							this.Actor.ShowTNSIfSelectable(TNSNames.CouldNotPlaceJigInOcean, this.Actor, this.Actor, new object[]
							{
								this.Actor
							});
							this.Actor.PlayRouteFailure(Ocean.Singleton);
							return false;
						}
						// From here on, failures must call StandardExit to balance this
						// StandardEntry.
						this.StandardEntry(false);
						// The partner's join interaction shares this jig and is linked to this
						// one. It is put next in the partner's queue, so the two interactions can
						// synchronize.
						JoinPlayInOcean joinPlayInOcean = Terrain.JoinPlayInOcean.Singleton.CreateInstance(this.Actor, sim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true) as JoinPlayInOcean;
						joinPlayInOcean.SetJigInstance(this.mJig);
						this.LinkedInteractionInstance = joinPlayInOcean;
						sim.InteractionQueue.AddNext(joinPlayInOcean);
						this.Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToSwim);
						// Exterior steering stays on until Cleanup turns it off again.
						this.Actor.SimRoutingComponent.SetSteeringOption(Route.SteeringOptions.AllowExterior, true);
						if (!this.Actor.DoRoute(succeededRoute))
						{
							base.StandardExit(false, false);
							return false;
						}
						// Sim bots enter water, short out, and the play is abandoned.
						if (this.Actor.IsSimBot)
						{
							base.StandardExit(false, false);
							OccultFrankenstein.PushFrankensteinShortOut(this.Actor);
							return false;
						}
						// Starts the sync as the lead. The partner's JoinPlayInOcean starts its
						// side as follower.
						if (!base.StartSync(true))
						{
							base.StandardExit(false, false);
							return false;
						}
						// The start time is kept so the liking gain can be scaled by the hours
						// played.
						long currentTicks = SimClock.CurrentTicks;
						base.BeginCommodityUpdates();
						if (this.Actor.SimDescription.IsPlantSim)
						{
							base.AddMotiveDelta(CommodityKind.Hygiene, Terrain.kPlayInOceanPlantSimWaterGain);
						}
						// The actor is bound as "x" and the partner as "y" in the shared state
						// machine, and both enter together.
						base.EnterStateMachine("playwithinocean", "EnterSocial", "x");
						this.SetActor("y", sim);
						base.EnterState("y", "EnterSocial");
						this.AnimateJoinSims("PlayTogether");
						// Loops until PlayWithOceanDelegate adds a Finished exit reason.
						base.DoLoop(ExitReason.Default, new InteractionInstance.InsideLoopFunction(this.PlayWithOceanDelegate), this.mCurrentStateMachine);
						// Each Sim gets its own play event, and each direction of the pair gets a
						// play-with event.
						EventTracker.SendEvent(EventTypeId.kPlayInOcean, this.Actor);
						EventTracker.SendEvent(EventTypeId.kPlayInOcean, sim);
						EventTracker.SendEvent(EventTypeId.kPlayInOceanWith, this.Actor, sim);
						EventTracker.SendEvent(EventTypeId.kPlayInOceanWith, sim, this.Actor);
						this.AnimateJoinSims("ExitSocial");
						base.EndCommodityUpdates(true);
						base.RemoveMotiveDelta(CommodityKind.Hygiene);
						// Finishing the linked interaction releases the partner, who is waiting
						// for this master to finish.
						base.FinishLinkedInteraction(true);
						base.StandardExit(false);
						base.WaitForSyncComplete();
						// For example, 1.5 hours of play with the default gain of 20 adds 30
						// liking. The gain comes from this actor's relationship with the partner.
						float time = SimClock.ConvertFromTicks(SimClock.CurrentTicks - currentTicks, TimeUnit.Hours);
						Relationship relationship = this.Actor.GetRelationship(sim, true);
						relationship.LTR.UpdateLikingAndShowLikingVFX(time * PlayWithInOcean.kPlayInOceanWithLTRGain, this.Actor, sim);
						return true;
					}
				}
			}

			public override ThumbnailKey GetIconKey()
			{
				return new ThumbnailKey(ResourceKey.CreatePNGKey("w_play_in_ocean", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP10)), ThumbnailSize.Medium);
			}

			/// <summary>
			/// Ends the loop once its lifetime reaches kPlayInOceanLoopLength, or as soon as the
			/// partner's interaction has a Default exit reason.
			/// </summary>
			private void PlayWithOceanDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				if (loopData.mLifeTime >= Terrain.kPlayInOceanLoopLength || base.LinkedInteractionInstance.InstanceActor.HasExitReason(ExitReason.Default))
				{
					this.Actor.AddExitReason(ExitReason.Finished);
				}
			}

			/// <summary>
			/// Turns off the exterior steering enabled before routing, and destroys any jig this
			/// interaction still holds.
			/// </summary>
			public override void Cleanup()
			{
				this.Actor.SimRoutingComponent.SetSteeringOption(Route.SteeringOptions.AllowExterior, false);
				if (this.mJig != null)
				{
					this.mJig.Destroy();
					this.mJig = null;
				}
				base.Cleanup();
			}

			public class Definition : InteractionDefinition<Sim, Terrain, Terrain.PlayWithInOcean>
			{
				/// <summary>
				/// Marks the join variant. Test then skips the ocean-hit checks, and Run plays at
				/// the partner's position.
				/// </summary>
				public bool mJoinInteraction;

				protected override string GetInteractionName(Sim actor, Terrain target, InteractionObjectPair iop)
				{
					return Terrain.LocalizeString(actor.IsFemale, "PlayWith", new object[0]);
				}

				protected override bool Test(Sim s, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// The action is only offered when at least one valid partner is nearby.
					return this.GetValidSimsToPlayWith(s).Count != 0;
				}

				/// <summary>
				/// Uses the same ocean-hit and depth checks as PlayInOcean, without the human
				/// check. The join variant bypasses them.
				/// </summary>
				public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (this.mJoinInteraction)
					{
						return base.Test(ref parameters, ref greyedOutTooltipCallback);
					}
					if (Ocean.Singleton == null)
					{
						return InteractionTestResult.GenericFail;
					}
					GameObjectHit hit = parameters.Hit;
					if (hit.mType != GameObjectHitType.Ocean)
					{
						return InteractionTestResult.GenericFail;
					}
					float terrainHeight = World.GetTerrainHeight(hit.mPoint.x, hit.mPoint.z, false);
					float num = World.GetSeaLevel() - terrainHeight;
					if (num < 0f || num > Terrain.kPlayInOceanMaxJigDepth)
					{
						return InteractionTestResult.GenericFail;
					}
					return base.Test(ref parameters, ref greyedOutTooltipCallback);
				}

				/// <summary>
				/// Fills the picker with nearby valid partners, and exactly one of them can be
				/// picked. With no candidates, all outputs are null or zero.
				/// </summary>
				public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
				{
					Sim actorSim = parameters.Actor as Sim;
					List<Sim> validSimsToPlayWith = this.GetValidSimsToPlayWith(actorSim);
					if (validSimsToPlayWith.Count > 0)
					{
						NumSelectableRows = 1;
						base.PopulateSimPicker(ref parameters, out listObjs, out headers, validSimsToPlayWith, false);
						return;
					}
					listObjs = null;
					headers = null;
					NumSelectableRows = 0;
				}

				/// <summary>
				/// Collects Sims within kPlayInOceanWithDistance of the actor, excluding the actor.
				/// A candidate must be a human who is not a baby, not in service, not dead, not a
				/// playable ghost, not holding an active role, not asleep, and not a passport Sim.
				/// An empty list is returned when the query finds nothing.
				/// </summary>
				private List<Sim> GetValidSimsToPlayWith(Sim actorSim)
				{
					List<Sim> list = new List<Sim>();
					SimDescription simDescription = actorSim.SimDescription;
					Sim[] objects = Queries.GetObjects<Sim>(actorSim.Position, PlayWithInOcean.kPlayInOceanWithDistance);
					if (objects != null)
					{
						for (int i = 0; i < objects.Length; i++)
						{
							Sim sim = objects[i];
							if (actorSim != sim)
							{
								SimDescription simDescription2 = sim.SimDescription;
								if (!simDescription2.Baby && !sim.IsPerformingAService && sim.SimDescription.DeathStyle == SimDescription.DeathType.None && !sim.SimDescription.IsPlayableGhost && !sim.SimDescription.HasActiveRole && !sim.IsSleeping && sim.IsHuman && !Sims3.Gameplay.Passport.Passport.IsPassportSim(sim))
								{
									// These two checks reject toddler–child pairs in either
									// direction. A toddler can still pair with an older Sim, such
									// as a teen or adult.
									if (!simDescription2.Toddler || !simDescription.Child)
									{
										if (!simDescription.Toddler || !simDescription2.Child)
										{
											list.Add(sim);
										}
									}
								}
							}
						}
					}
					return list;
				}
			}
		}

		private sealed class JoinPlayInOcean : Interaction<Sim, Sim>
		{
			/// <summary>
			/// Set by the lead through SetJigInstance before this runs. Run reads its position and
			/// plans to its SimB slot.
			/// </summary>
			public SocialJigTwoPerson mJig;

			public static readonly InteractionDefinition Singleton = new JoinPlayInOcean.Definition();

			/// <summary>
			/// Runs as the follower side of PlayWithInOcean. It routes to the water at the jig,
			/// then to the SimB slot. It then joins the lead's sync and waits for the master to
			/// finish before cleaning up.
			/// </summary>
			protected override bool Run()
			{
				Vector3 position = this.mJig.Position;
				// The route target is the jig's horizontal position at sea level.
				position.y = World.GetSeaLevel();
				if (this.mJig != null && FishHere.RouteToFishingLocation(position, this.Actor, GameObjectHitType.Ocean, 0uL))
				{
					Route succeededRoute = Terrain.PlayInOcean.GetSucceededPlanRouteToOcean(this.Actor, this.mJig, false);
					if (succeededRoute == null)
					{
						this.Actor.PlayRouteFailure(Ocean.Singleton);
						return false;
					}
					this.Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToSwim);
					this.Actor.SimRoutingComponent.SetSteeringOption(Route.SteeringOptions.AllowExterior, true);
					if (!this.Actor.DoRoute(succeededRoute))
					{
						return false;
					}
					if (this.Actor.IsSimBot)
					{
						OccultFrankenstein.PushFrankensteinShortOut(this.Actor);
						return false;
					}
					if (this.Actor.SimDescription.IsPlantSim)
					{
						base.AddMotiveDelta(CommodityKind.Hygiene, Terrain.kPlayInOceanPlantSimWaterGain);
					}
					base.BeginCommodityUpdates();
					// Follower side of the sync. If the sync cannot start, the interaction skips
					// waiting and goes straight to removing its deltas.
					if (base.StartSync(false))
					{
						base.WaitForMasterInteractionToFinish();
						base.EndCommodityUpdates(true);
						base.StandardExit(false, false);
						base.WaitForSyncComplete();
					}
					base.EndCommodityUpdates(true);
					base.RemoveMotiveDelta(CommodityKind.Hygiene);
					return true;
				}
				return false;
			}

			public override ThumbnailKey GetIconKey()
			{
				return new ThumbnailKey(ResourceKey.CreatePNGKey("w_play_in_ocean", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP10)), ThumbnailSize.Medium);
			}

			/// <summary>
			/// Must be called before Run, because Run reads mJig without setting it.
			/// </summary>
			public void SetJigInstance(SocialJigTwoPerson jig)
			{
				this.mJig = jig;
			}

			/// <summary>
			/// Turns exterior steering back off and destroys the jig this instance holds.
			/// </summary>
			public override void Cleanup()
			{
				this.Actor.SimRoutingComponent.SetSteeringOption(Route.SteeringOptions.AllowExterior, false);
				if (this.mJig != null)
				{
					this.mJig.Destroy();
					this.mJig = null;
				}
				base.Cleanup();
			}

			public sealed class Definition : InteractionDefinition<Sim, Sim, Terrain.JoinPlayInOcean>
			{
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
				{
					return Terrain.LocalizeString(actor.IsFemale, "JoinPlayInOcean", new object[0]);
				}
			}
		}

		public partial class PlayInOceanWToodler : SocialInteraction
		{
			private const FindGoodLocationBooleans kFglFlags = (FindGoodLocationBooleans)16;

			private const GlobalFunctions.FindGoodLocationStrategies kFglStrategies = GlobalFunctions.FindGoodLocationStrategies.All;

			/// <summary>
			/// kSocialDistance gives the toddler's offset in front of the carrier; Run uses it
			/// for this.
			/// </summary>
			private const float kSocialDistance = 0.7f;

			/// <summary>
			/// The water point to play at, received from PlayWithInOcean through SetDestination.
			/// </summary>
			private Vector3 mDestination;

			/// <summary>
			/// Created and owned by this interaction. It is only used for routing and for the
			/// toddler's facing.
			/// </summary>
			public SocialJigTwoPerson mJig;

			/// <summary>
			/// The actor carries the toddler into the water, sets them down facing the actor for
			/// the loop, and then picks them up again. The toddler never routes on its own. Liking
			/// is added by elapsed hours, in the same way as in PlayWithInOcean.
			/// </summary>
			protected override bool Run()
			{
				if (!ChildUtils.StartInteractionWithCarriedChild(this, "PlayInOcean"))
				{
					return false;
				}
				long currentTicks = SimClock.CurrentTicks;
				// Only the actor is ignored, because the carried toddler moves with them.
				this.mJig = Terrain.PlayInOcean.TryPlaceJig(this.mDestination, new ObjectGuid[]
				{
					this.Actor.ObjectId
				});
				if (this.mJig == null)
				{
					this.Actor.ShowTNSIfSelectable(TNSNames.CouldNotPlaceJigInOcean, this.Actor, this.Actor, new object[]
					{
						this.Actor
					});
					this.Actor.PlayRouteFailure();
					return false;
				}
				if (!FishHere.RouteToFishingLocation(this.mDestination, this.Actor, GameObjectHitType.Ocean, 0uL))
				{
					return false;
				}
				Route succeededRoute = Terrain.PlayInOcean.GetSucceededPlanRouteToOcean(this.Actor, this.mJig, true);
				if (succeededRoute == null)
				{
					this.Actor.ShowTNSIfSelectable(TNSNames.CouldNotPlaceJigInOcean, this.Actor, this.Actor, new object[]
					{
						this.Actor
					});
					this.Actor.PlayRouteFailure(Ocean.Singleton);
					return false;
				}
				this.Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToSwim);
				this.Actor.SimRoutingComponent.SetSteeringOption(Route.SteeringOptions.AllowExterior, true);
				if (!this.Actor.DoRoute(succeededRoute))
				{
					return false;
				}
				if (this.Actor.IsSimBot)
				{
					OccultFrankenstein.PushFrankensteinShortOut(this.Actor);
					return false;
				}
				base.BeginCommodityUpdates();
				if (this.Actor.SimDescription.IsPlantSim)
				{
					base.AddMotiveDelta(CommodityKind.Hygiene, Terrain.kPlayInOceanPlantSimWaterGain);
				}
				// The linked toddler side receives the same fun rate as this side, plus hygiene if
				// it is a plant Sim. Its hygiene delta is removed after the loop.
				if (base.LinkedInteractionInstance != null)
				{
					if (this.Target.SimDescription.IsPlantSim)
					{
						base.LinkedInteractionInstance.AddMotiveDelta(CommodityKind.Hygiene, Terrain.kPlayInOceanPlantSimWaterGain);
					}
					base.LinkedInteractionInstance.AddMotiveDelta(CommodityKind.Fun, base.GetCommodityUpdate(CommodityKind.Fun));
				}
				// The toddler is detached from the carry slot and placed kSocialDistance in front
				// of the actor, facing the same way as the jig's SimB slot.
				this.Target.UnParent();
				base.AcquireStateMachine("playwithinocean", AnimationPriority.kAPHuge);
				base.SetActor("x", this.Actor);
				base.SetActor("y", this.Target);
				Vector3 vector = this.Actor.Position + this.Actor.ForwardVector * kSocialDistance;
				this.Target.SetPosition(vector);
				this.Target.SetForward(this.mJig.GetForwardOfSlot(SocialJigTwoPerson.RoutingSlots.SimB));
				base.EnterState("x", "EnterSocial");
				this.AnimateSim("PlayTogether");
				base.DoLoop(ExitReason.Default, new Interaction<Sim, Sim>.InsideLoopFunction(this.PlayWToddlerDelegate), this.mCurrentStateMachine);
				this.AnimateSim("ExitSocial");
				EventTracker.SendEvent(EventTypeId.kPlayInOcean, this.Actor);
				EventTracker.SendEvent(EventTypeId.kPlayInOcean, this.Target);
				EventTracker.SendEvent(EventTypeId.kPlayInOceanWith, this.Actor, this.Target);
				EventTracker.SendEvent(EventTypeId.kPlayInOceanWith, this.Target, this.Actor);
				// Reattaches the toddler to the carry slot before the carried-child interaction is
				// finished.
				Slots.AttachToSlot(this.Target.ObjectId, this.Actor.ObjectId, (uint)ChildUtils.ToddlerCarrySlot, true, false);
				ChildUtils.FinishInteractionWithCarriedChild(this);
				base.EndCommodityUpdates(true);
				base.RemoveMotiveDelta(CommodityKind.Hygiene);
				if (base.LinkedInteractionInstance != null)
				{
					base.LinkedInteractionInstance.RemoveMotiveDelta(CommodityKind.Hygiene);
				}
				float time = SimClock.ConvertFromTicks(SimClock.CurrentTicks - currentTicks, TimeUnit.Hours);
				Relationship relationship = this.Actor.GetRelationship(this.Target, true);
				relationship.LTR.UpdateLikingAndShowLikingVFX(time * PlayWithInOcean.kPlayInOceanWithLTRGain, this.Actor, this.Target);
				// If the actor's posture is no longer CarryingChildPosture, a new one is built
				// from the CarryToddler state machine. This ensures the actor ends up holding the
				// toddler.
				if (!(this.Actor.Posture is CarryingChildPosture))
				{
					StateMachineClient stateMachine = StateMachineClient.Acquire(this.Actor, "CarryToddler");
					stateMachine.SetActor("x", this.Actor);
					stateMachine.SetActor("y", this.Target);
					stateMachine.EnterState("x", "Enter");
					stateMachine.EnterState("y", "Enter");
					CarryingChildPosture posture = new CarryingChildPosture(this.Actor, this.Target, stateMachine);
					this.Actor.Posture = posture;
				}
				return true;
			}

			public override ThumbnailKey GetIconKey()
			{
				return new ThumbnailKey(ResourceKey.CreatePNGKey("w_play_in_ocean", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP10)), ThumbnailSize.Medium);
			}

			/// <summary>
			/// When the expansion content for this interaction is missing on load, both Sims are
			/// reset and the interaction is dropped.
			/// </summary>
			public override bool OnLoadFixup()
			{
				if (!GameUtils.IsInstalled(ProductVersion.EP10))
				{
					if (this.Actor != null)
					{
						this.Actor.SetObjectToReset();
					}
					if (this.Target != null)
					{
						this.Target.SetObjectToReset();
					}
					return false;
				}
				return base.OnLoadFixup();
			}
		}
	}
}
