/*
 * Runs a pool water slide that takes Sims from the deck into the nearest swimming pool. Slide
 * checks a cached routing test, changes outfits, waits in the line queue, routes to the outside
 * slot and calls GetIn. When a Sim enters, the slide picks a Scared, Normal or NoFear animation
 * weighted by traits, hooks a landing snap and a matching sound, clears Sims off overlapping
 * loungers and enables a landing footprint, which PostPostureChange disables. vfxHandle holds one
 * water effect that is shared by the on/off interactions, Slide, reset and disposal. The route
 * test result is kept in non-persisted fields until build/buy mode marks it stale.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Pools
{
	public class WaterSlide : PoolPortalObject, IPortalConnectionObject, IResortPoolObject, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent, IBuildBuyListener
	{
		private static string LocalizeString(Sim actor, string name, params object[] parameters)
		{
			// A null actor gets the male form of the string.
			return Localization.LocalizeString(actor != null && actor.IsFemale, sLocalizationKey + ":" + name, parameters);
		}

		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
		}

		public class RoutingSlots
		{
			public const Slot Pool_Outside0 = (Slot)1986264130u;

			public const Slot Pool_Inside0 = (Slot)2918633207u;

			public const Slot Pool_Inside0Child = (Slot)4119089567u;
		}

		public void OnEnterBuildBuyMode()
		{
		}

		public void OnExitBuildBuyMode()
		{
			// Objects may have moved in build/buy, so the cached route result is marked stale and
			// the six-attempt budget starts over.
			mIsRouteSafeDirtyCache = true;
			mRouteAttempts = 0;
		}

		public class TurnOnWater : ImmediateInteraction<Sim, WaterSlide>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, WaterSlide, TurnOnWater>
			{
				protected override string GetInteractionName(Sim actor, WaterSlide target, InteractionObjectPair iop)
				{
					return WaterSlide.LocalizeString(actor, "TurnOnWater", new object[0]);
				}

				protected override bool Test(Sim a, WaterSlide target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Both water toggles are hidden while the slide is in use. Otherwise exactly
					// one of them is offered, depending on whether an effect handle exists.
					if (target.InUse)
					{
						return false;
					}
					return target.vfxHandle == null;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				Target.StartEffects();
				return true;
			}
		}

		public class TurnOffWater : ImmediateInteraction<Sim, WaterSlide>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, WaterSlide, TurnOffWater>
			{
				protected override string GetInteractionName(Sim actor, WaterSlide target, InteractionObjectPair iop)
				{
					return WaterSlide.LocalizeString(actor, "TurnOffWater", new object[0]);
				}

				protected override bool Test(Sim a, WaterSlide target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.InUse)
					{
						return false;
					}
					return target.vfxHandle != null;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				Target.StopEffects();
				return true;
			}
		}

		public override SimQueue SimLine => Line;

		public override void OnStartup()
		{
			base.OnStartup();
			AddInteraction(Slide.Singleton);
			AddInteraction(TurnOnWater.Singleton);
			AddInteraction(TurnOffWater.Singleton);
		}

		public void StartEffects()
		{
			// Any running effect is stopped and disposed before a new one is made, so the slide
			// never holds two handles.
			if (vfxHandle != null)
			{
				vfxHandle.Stop();
				vfxHandle.Dispose();
			}
			vfxHandle = VisualEffect.Create("ep10PoolSlide");
			vfxHandle.ParentTo(this, (Slot)831137836u);
			vfxHandle.Start();
		}

		public void StopEffects()
		{
			// Does nothing when no effect exists. Setting the handle to null is what makes
			// TurnOnWater available again.
			if (vfxHandle != null)
			{
				vfxHandle.Stop();
				vfxHandle.Dispose();
				vfxHandle = null;
			}
		}

		protected override void DoReset(ResetInformation resetInformation)
		{
			StopEffects();
			base.DoReset(resetInformation);
		}

		public override void Dispose()
		{
			StopEffects();
			base.Dispose();
		}

		public override PortalComponent.AddPortalsCallback AddPortalsCallback => WaterSlideAddPortalsCallback;

		public void WaterSlideAddPortalsCallback()
		{
			Route.AddWaterSlidePortals(base.ObjectId);
		}

		public override StateMachineClient GetStateMachine(Sim s)
		{
			StateMachineClient stateMachineClient = StateMachineClient.Acquire(s, "PoolWaterSlide");
			Pool.SetInterestsForStateMachine(stateMachineClient);
			stateMachineClient.SetActor("waterSlide", this);
			return stateMachineClient;
		}

		private void PlayWaterSlideSound(StateMachineClient sender, IEvent evt)
		{
			// True for the WaterSlideExpensive subclass, which picks the _exp sounds instead of
			// the _cheap ones.
			bool num = this is WaterSlideExpensive;
			string text = string.Empty;
			// The ids 1001, 1002 and 1003 are the ones registered for NoFear, Normal and Scared
			// when a Sim enters. Any other id plays nothing.
			switch (evt.EventId)
			{
			case 1001u:
				text = (num ? "pool_wslide_carefree_exp" : "pool_wslide_carefree_cheap");
				break;
			case 1002u:
				text = (num ? "pool_wslide_cautious_exp" : "pool_wslide_cautious_cheap");
				break;
			case 1003u:
				text = (num ? "pool_wslide_terror_exp" : "pool_wslide_terror_cheap");
				break;
			}
			if (text != string.Empty)
			{
				// The sound plays on the Sim recorded in mSlidingSimObjectGuid, not on the slide
				// itself.
				Audio.StartObjectSound(mSlidingSimObjectGuid, text, false);
			}
		}

		public override string GetStateAndConfigureSMCForSimEnteringPool(Sim s, StateMachineClient smc, Slot insideSlot, Slot outsideSlot, Posture targetPosture)
		{
			// The insideSlot argument is overwritten. Teens and older use Pool_Inside0, and
			// younger Sims use Pool_Inside0Child.
			insideSlot = (Slot)(s.SimDescription.TeenOrAbove ? 2918633207u : 4119089567u);
			Vector3 positionOfSlot = GetPositionOfSlot(insideSlot);
			Vector3 forwardOfSlot = GetForwardOfSlot(insideSlot);
			float[] dstArr = new float[3];
			// The weights are copied into a new array, so the trait multipliers never change the
			// tunable kSlideTypeWeights.
			kSlideTypeWeights.CopyTo(dstArr, 0);
			TraitManager traitManager = s.TraitManager;
			int num = traitManager.HasHowManyElements(kScaredTraits);
			int num2 = traitManager.HasHowManyElements(kBraveTraits);
			// The multiplier is the trait count times the tunable, and a count of zero leaves the
			// weight alone. With default [1,1,1], a Sim with two scared traits gets Scared weight
			// 1×2×2 = 4. The weights become [4,1,1], so Scared is chosen 4 times in 6. Brave
			// traits raise only the NoFear weight in the same way.
			dstArr[0] *= ((num > 0) ? ((float)num * kScaredTraitMultiplier) : 1f);
			dstArr[2] *= ((num2 > 0) ? ((float)num2 * kBraveTraitMultiplier) : 1f);
			bool flag = false;
			string result = string.Empty;
			uint eventId = 0u;
			switch (RandomUtil.GetWeightedIndex(dstArr))
			{
			case 0:
				result = "Scared";
				flag = true;
				eventId = 1003u;
				break;
			case 1:
				result = "Normal";
				eventId = 1002u;
				break;
			case 2:
				result = "NoFear";
				eventId = 1001u;
				break;
			}
			if (flag)
			{
				smc.SetParameter("isScared", true);
			}
			// Script event 401 snaps the Sim to the inside slot's position and facing. The sound
			// handler is keyed to the event id chosen above.
			PoolPortalObject.PoolSnapHandler eventHandler = new PoolPortalObject.PoolSnapHandler(s, positionOfSlot, forwardOfSlot, s.GetDefaultPoseResourceKey(targetPosture));
			smc.AddSynchronousOneShotScriptEventHandler(401u, eventHandler.SacsEventHandler);
			smc.AddOneShotScriptEventHandler(eventId, PlayWaterSlideSound);
			// PlayWaterSlideSound uses this guid when the chosen sound event fires.
			mSlidingSimObjectGuid = s.ObjectId;
			smc.RequestState("x", "Idle");
			if (flag)
			{
				// Only scared Sims pause at the top, for a random number of ticks drawn from
				// kScaredLingerTimeRange (120 to 300 by default).
				Simulator.Sleep((uint)RandomUtil.GetInt(kScaredLingerTimeRange[0], kScaredLingerTimeRange[1]));
			}
			// Loungers overlapping the slide are polled every 3 ticks, and relaxing Sims on them
			// are made to get up. The loop ends once no Sim uses an intersecting lounger.
			for (GameObject[] array = Queries.GetObjectsIntersectingObject(ObjectId); array != null && array.Length > 0; array = Queries.GetObjectsIntersectingObject(ObjectId))
			{
				bool flag2 = false;
				GameObject[] array2 = array;
				foreach (GameObject gameObject in array2)
				{
					if (!(gameObject is PoolLounger))
					{
						continue;
					}
					foreach (Sim actorsUsingMe in gameObject.ActorsUsingMe)
					{
						flag2 = true;
						if (actorsUsingMe.Posture is PoolLounger.RelaxingPosture)
						{
							actorsUsingMe.Posture.CancelPosture(actorsUsingMe);
						}
					}
				}
				if (!flag2)
				{
					break;
				}
				Simulator.Sleep(3u);
			}
			// The footprint is enabled only after the loungers are clear, and it pushes Sims away
			// from the landing. PostPostureChange disables it.
			EnableFootprintAndPushSims(kLandingJigPathingFootprintHash, s, true);
			return result;
		}

		public override string GetStateAndConfigureSMCForSimExitingPool(Sim s, StateMachineClient smc, Slot insideSlot, Slot outsideSlot, Posture targetPosture)
		{
			// Returns null for every Sim, so the slide offers no state for leaving the pool.
			return null;
		}

		public override void PostPostureChange(Sim s, Slot insideSlot, Slot outsideSlot, Posture targetPosture)
		{
			DisableFootprint(kLandingJigPathingFootprintHash);
			EventTracker.SendEvent(EventTypeId.kSlideDownWaterslide, s);
		}

		public override Pool GetSwimmingPool()
		{
			// The slide keeps no pool reference and looks up the pool nearest its own position on
			// each call.
			return Pool.GetPoolNearestPoint(base.Position);
		}

		public int GetAdjoiningRoom(int roomId)
		{
			// The room of the outside slot maps to the room of the inside slot, and any other room
			// id maps to the room of the outside slot.
			int roomIdOfSlot = GetRoomIdOfSlot((Slot)1986264130u);
			if (roomId == roomIdOfSlot)
			{
				return GetRoomIdOfSlot((Slot)2918633207u);
			}
			return roomIdOfSlot;
		}

		public int[] GetRoomConnections()
		{
			return new int[2]
			{
				GetRoomIdOfSlot((Slot)1986264130u),
				GetRoomIdOfSlot((Slot)2918633207u)
			};
		}

		public Vector3[] GetPortalOpenings()
		{
			return new Vector3[2]
			{
				GetSlotPosition((Slot)1986264130u),
				GetSlotPosition((Slot)2918633207u)
			};
		}

		public PortalRestriction IsAllowedThrough(int srcRoomId, int destRoomId, Sim actor)
		{
			PortalRestriction result = PortalRestriction.None;
			// Toddlers and younger, visibly pregnant Sims, and Sims not yet greeted on a
			// residential lot are always blocked. Other Sims are blocked only when they are on the
			// slide's own lot and the route test fails.
			bool flag = actor.SimDescription.ToddlerOrBelow || actor.SimDescription.IsVisuallyPregnant;
			bool flag2 = actor.LotCurrent != null && actor.LotCurrent.IsResidentialLot && !actor.IsGreetedOnLot(actor.LotCurrent);
			if (flag || flag2)
			{
				result = PortalRestriction.DoorRestriction;
			}
			else
			{
				bool flag3 = actor.LotCurrent == LotCurrent && !TestRoutabilitySafety(actor);
				if (flag3)
				{
					result = PortalRestriction.DoorRestriction;
				}
			}
			return result;
		}

		/// <summary>
		/// Plans a route from the Sim's position using the inside slot and a radial range of 2 to
		/// 4, and ignores every object overlapping the slide. While the cache is dirty it re-plans
		/// on every call. It stops after the first success or after the sixth failure, when
		/// mRouteAttempts reaches 6. The cached answer is shared by all Sims until build/buy marks
		/// it dirty again.
		/// </summary>
		private bool TestRoutabilitySafety(Sim sim)
		{
			if (mIsRouteSafeDirtyCache)
			{
				Route route = sim.CreateRoute();
				GameObject[] objectsIntersectingObject = Queries.GetObjectsIntersectingObject(ObjectId);
				GameObject[] array = objectsIntersectingObject;
				foreach (GameObject gameObject in array)
				{
					route.AddObjectToIgnoreForRoute(gameObject.ObjectId);
				}
				RoutePlanResult routePlanResult = route.PlanToPointRadialRangeFromPoint(GetPositionOfSlot((Slot)2918633207u), sim.Position, 2f, 4f);
				mIsRouteSafe = routePlanResult.Succeeded();
				mRouteAttempts++;
				if (mIsRouteSafe || mRouteAttempts > 5)
				{
					mIsRouteSafeDirtyCache = false;
				}
			}
			return mIsRouteSafe;
		}

		public sealed class Slide : Interaction<Sim, WaterSlide>
		{
			private sealed class Definition : InteractionDefinition<Sim, WaterSlide, Slide>, IOverridesCalculateScore
			{
				public float CalculateScore(InteractionObjectPair interactionObjectPair, Autonomy.Autonomy autonomy)
				{
					float num = 1f;
					if (autonomy.Actor.Posture is SwimmingInPool)
					{
						// Sims already swimming score the slide kAlreadySwimmingScoreMultiplier
						// times higher, 3 by default.
						num = kAlreadySwimmingScoreMultiplier;
					}
					return autonomy.CalculateScoreForObjectInteraction(interactionObjectPair) * num;
				}

				protected override bool Test(Sim a, WaterSlide target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Hydrophobic Sims avoid the slide only autonomously, so the player can still
					// direct them to use it.
					if (isAutonomous && a.HasTrait(TraitNames.Hydrophobic))
					{
						return false;
					}
					if (a.CurrentOutfitCategory == OutfitCategories.SkinnyDippingTowel)
					{
						// Sims in the skinny-dipping towel see the option greyed out with a
						// tooltip rather than hidden.
						greyedOutTooltipCallback = new GrayedOutTooltipHelper(a.IsFemale, "ClothesStolenTooltip", null).GetTooltip;
						return false;
					}
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				// The route test runs before any outfit change or queueing, so a failing slide
				// ends the interaction right away with a route failure.
				if (!Target.TestRoutabilitySafety(Actor))
				{
					Actor.PlayRouteFailure(Target.GetSwimmingPool().GetThumbnailKey());
					Actor.AddExitReason(ExitReason.RouteFailed);
					return false;
				}
				// Sliding turns the water on if it is off, and nothing here turns it off
				// afterwards.
				if (Target.vfxHandle == null)
				{
					Target.StartEffects();
				}
				// Sims not in swimwear change into it, except an Insane Sim already swimming or a
				// mature mermaid who is already swimming in her tail.
				bool num = Actor.GetCurrentOutfitCategoryFromOutfitInGameObject() == OutfitCategories.Swimwear;
				if (!num)
				{
					bool obj = Actor.Posture is SwimmingInPool;
					bool flag = obj && Actor.HasTrait(TraitNames.Insane);
					bool flag2 = obj && OccultMermaid.IsMatureMermaidAndWearingTail(Actor);
					if (!flag && !flag2)
					{
						Actor.SwitchToOutfitWithSpin(global::Sims3.Gameplay.Actors.Sim.ClothesChangeReason.GoingToSwim);
					}
				}
				// Waiting times out after kTimeToWaitInLine Sim minutes. The Sim may cut ahead of
				// lower-priority Sims and re-routes when its place in line changes.
				if (!Target.Line.WaitForTurn(this, SimQueue.WaitBehavior.CutAheadOfLowerPrioritySims | SimQueue.WaitBehavior.RerouteWhenPlaceChanges, ExitReason.Default, kTimeToWaitInLine))
				{
					return false;
				}
				bool result = false;
				StandardEntry();
				// If routing to the outside slot fails or an exit reason appears, result stays
				// false, but StandardExit still runs.
				if (Target.PoolPortalComponent.RouteToSlotGroup(Actor, PoolPortalComponent.RoutingSlotGroup.Outside) && !Actor.HasExitReason())
				{
					BeginCommodityUpdates();
					result = Target.GetIn(Actor, (Slot)1986264130u, (Slot)(Actor.SimDescription.TeenOrAbove ? 2918633207u : 4119089567u));
					if (result)
					{
						// If the Sim was cancelled during the slide, the new posture is cancelled.
						// Otherwise a SwimAround at autonomous priority is queued next, so the Sim
						// keeps swimming in the pool.
						if (Actor.HasExitReason(ExitReason.Canceled))
						{
							Actor.Posture.CancelPosture(Actor);
						}
						else
						{
							InteractionInstance interactionInstance = SwimAround.Singleton.CreateInstance(Target.GetSwimmingPool(), Actor, new InteractionPriority(InteractionPriorityLevel.Autonomous, -1f), true, true);
							Actor.InteractionQueue.AddNextIfPossible(interactionInstance);
						}
					}
					EndCommodityUpdates(result);
				}
				StandardExit();
				return result;
			}
		}

		private static readonly string sLocalizationKey = "Gameplay/Pools/WaterSlide";

		/// <summary>
		/// The landing footprint that a Sim's entry enables and PostPostureChange disables.
		/// </summary>
		private static readonly uint kLandingJigPathingFootprintHash = ResourceUtils.HashString32("slidePool_ftp_discourageToggleDeck");

		[TunableComment("Range: Positive integers.  Description:  Maximum number of Sims that can wait in line.")]
		[Tunable]
		private static int kMaximumNumberOfSimsInLine = 4;

		/// <summary>
		/// The line forms behind the outside slot and holds at most kMaximumNumberOfSimsInLine
		/// Sims. Each slide reads the line tunables when it is constructed.
		/// </summary>
		private SimQueueBehindSlotLine Line = new SimQueueBehindSlotLine(SimQueue.WaitLocation.HangAroundNearObject, kMaximumNumberOfSimsInLine, (Slot)1986264130u, kLineSlotMinDistance, kLineSlotMaxDistance, kLineStartAngle, kLineStartSpacingFactor);

		[Tunable]
		[TunableComment("Range: Positive floats.  Description: Amount of Sim minutes a Sim will wait in line before timing out and exiting.")]
		private static float kTimeToWaitInLine = 15f;

		[Tunable]
		[TunableComment("Distance from the water slide's entry routing slot to the beginning of the head of the line. Initial GPE value: 1.0f")]
		private static float kLineSlotMinDistance = 1f;

		[Tunable]
		[TunableComment("Distance from the water slide's entry routing slot to the end of the head of the line.  Initial GPE value: 2.0f")]
		private static float kLineSlotMaxDistance = 2f;

		[TunableComment("The angle (width in radians) of the cone shape that represents the head of the line. Initial GPE value: 2.356194 (Pi *3 / 4).")]
		[Tunable]
		private static float kLineStartAngle = (float)Math.PI * 3f / 4f;

		[Tunable]
		[TunableComment("Spacing factor of routing options for line head. Positive float. Init GPE default: 2.0f")]
		private static float kLineStartSpacingFactor = 2f;

		[Tunable]
		[TunableComment("Range: Positive floats.  Description: Score multiplier when already swimming")]
		private static float kAlreadySwimmingScoreMultiplier = 3f;

		private ObjectGuid mSlidingSimObjectGuid = ObjectGuid.InvalidObjectGuid;

		/// <summary>
		/// One weight per slide type, in the order the weighted pick returns: index 0 Scared, 1
		/// Normal, 2 NoFear.
		/// </summary>
		[TunableComment("Positive floats. Weighting for each type of slide: [Scared, Normal, NoFear]")]
		[Tunable]
		private static float[] kSlideTypeWeights = new float[3]
		{
			1f,
			1f,
			1f
		};

		[TunableComment("Traits that increase the chance of doing a No Fear slide animation, and decrease the chance of a Scared slide animation.")]
		[Tunable]
		private static TraitNames[] kBraveTraits = new TraitNames[4]
		{
			TraitNames.Adventurous,
			TraitNames.Brave,
			TraitNames.Athletic,
			TraitNames.Daredevil
		};

		[TunableComment("Traits that increase the chance of doing a Scared slide animation, and decrease the chance of a No Fear slide animation.")]
		[Tunable]
		private static TraitNames[] kScaredTraits = new TraitNames[3]
		{
			TraitNames.Hydrophobic,
			TraitNames.Clumsy,
			TraitNames.CouchPotato
		};

		[Tunable]
		[TunableComment("Range: Positive floats. Description: Weight multiplier for each brave trait the sim has. e.g. base weight is 1.0. Sim has 3 brave traits. Weight is now 6.0.")]
		private static float kBraveTraitMultiplier = 2f;

		[Tunable]
		[TunableComment("Range: Positive floats. Description: Weight multiplier for each scared trait the sim has. e.g. base weight is 1.0. Sim has 3 scared traits. Weight is now 6.0.")]
		private static float kScaredTraitMultiplier = 2f;

		[TunableComment("Range: Positive ints. Description: Random range of time in ticks (30 per sim minute/real time second) that a sim will pause at the top of the slide if scared.")]
		[Tunable]
		private static int[] kScaredLingerTimeRange = new int[2]
		{
			120,
			300
		};

		private VisualEffect vfxHandle;

		/// <summary>
		/// These fields are not persisted, so a loaded slide starts with a dirty cache, no safe
		/// route and zero attempts, and plans again.
		/// </summary>
		[Persistable(false)]
		private bool mIsRouteSafeDirtyCache = true;

		[Persistable(false)]
		private bool mIsRouteSafe;

		[Persistable(false)]
		private int mRouteAttempts;
	}
}
