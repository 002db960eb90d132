/*
 * Lets pets, by species and age, jump onto a game object, sit or sleep on it, and jump back off.
 * Each spot on the object is a part record. RouteToForEntry picks a usable part and walks the pet
 * to it: it uses routing slots, a bed path for dogs, or radial routes around the nearest
 * containment slot. PostReserveRouteToForEntry then fixes a dog's final approach to a bed.
 * StateMachineAcquireAndInit builds the "pet_surface" animation client that
 * StateMachineEnterAndJumpUp and StateMachineJumpOffAndExit drive. Each part's StartPosition is
 * shared state: it is read on jump up and cleared on jump off and on reset.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Seating;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;

namespace Sims3.Gameplay.ObjectComponents
{
	/// <summary>
	/// Part component whose parts are PetSurfaceData. The owner object is the object pets jump
	/// onto.
	/// </summary>
	public class PetSurfaceComponent : PartComponent<PetSurfaceData>, IPetSurface, ISmashableObjectWhileBurning
	{
		protected PetSurfaceComponent()
		{
		}

		/// <summary>
		/// The species and age flags are kept for CanUsePetSurface, which rejects any sim whose own
		/// flags share no bit with them.
		/// </summary>
		public PetSurfaceComponent(GameObject o, List<PetSurfaceData> partList, CASAGSAvailabilityFlags speciesAvailability)
			: base(o, partList)
		{
			mSpeciesAvailability = speciesAvailability;
		}

		/// <summary>
		/// Builds one part for each seat in the group that has a routing slot with the Towards
		/// direction (see GetPetSurfaceDataListFromSeatingGroup).
		/// </summary>
		public PetSurfaceComponent(GameObject o, SeatingGroup group, CASAGSAvailabilityFlags speciesAvailability)
			: this(o, GetPetSurfaceDataListFromSeatingGroup(group), speciesAvailability)
		{
		}

		/// <summary>
		/// Wraps a single part in a one-element list so that every constructor ends in the list
		/// overload.
		/// </summary>
		public PetSurfaceComponent(GameObject o, PetSurfaceData part, CASAGSAvailabilityFlags speciesAvailability)
			: this(o, new List<PetSurfaceData>(new PetSurfaceData[1]
			{
				part
			}), speciesAvailability)
		{
		}
		/// <summary>
		/// Passed back to callers as the opaque sitContext. It records the part matched to the
		/// caller's preferred slot.
		/// </summary>
		[Persistable]
		public class SurfaceContext
		{
			public PetSurfaceData PreferredPart;
		}

		/// <summary>
		/// Index 0 is the minimum radius and index 1 the maximum. Both go into the radial
		/// destination in RouteToForEntry.
		/// </summary>
		[TunableComment("When performing a radial route to jump on an object, this is the minimum and maximum distance from the containment slot to try to route to.")]
		[Tunable]
		private static float[] kRadialRouteRange = new float[2]
		{
			1f,
			2f
		};

		[Tunable]
		[TunableComment("When performing a radial route to jump on an object, this is the granularity for the route.  Lower numbers will mean the cat will route closer to the object, but increase the chance of clipping.  Higher numbers mean the cat might not be able to route to a slot even though it appears that there's enough space.")]
		private static float kRadialRoutePreferedSpacing = 0.5f;

		/// <summary>
		/// Indexed as lower, normal, higher. Higher-chance traits are tested first, so a pet with
		/// traits from both lists gets index 2.
		/// </summary>
		[Tunable]
		[TunableComment("Chance of performing the jump off fail animation for {lower chance traits, normal pets, high chance traits}.  Pets with higher chance traits and lower chance traits, will always use the higher chance of failure.")]
		private static float[] kChanceForFailureAnimation = new float[3]
		{
			0.05f,
			0.3f,
			0.7f
		};

		/// <summary>
		/// Traits that select index 0 of kChanceForFailureAnimation when the pet jumps off.
		/// </summary>
		[Tunable]
		[TunableComment("When performing a radial route to jump on an object, this is the minimum and maximum distance from the containment slot to try to route to.")]
		private static TraitNames[] kLowerChanceOfFailTraits = new TraitNames[3]
		{
			TraitNames.AdventurousPet,
			TraitNames.IndependentPet,
			TraitNames.AgilePet
		};

		/// <summary>
		/// Traits that select index 2 of kChanceForFailureAnimation. They are checked before the
		/// lower-chance list.
		/// </summary>
		[TunableComment("When performing a radial route to jump on an object, this is the minimum and maximum distance from the containment slot to try to route to.")]
		[Tunable]
		private static TraitNames[] kHigherChanceOfFailTraits = new TraitNames[3]
		{
			TraitNames.LazyPet,
			TraitNames.CluelessPet,
			TraitNames.SkittishPet
		};

		/// <summary>
		/// Index 0 is the minimum and index 1 the maximum radius for large dogs in
		/// RouteToBedForEntry. Little dogs use zero for both.
		/// </summary>
		[TunableComment("When the large dog is pre routing to the bed, this is the minimum and maximum radius to route to in order to prevent turn clipping with the bed.")]
		[Tunable]
		private static float[] kLargeDogBedRoutingMinMaxRadius = new float[2]
		{
			0.7f,
			2f
		};

		[Tunable]
		[TunableComment("When the large dog is pre routing to the bed, this is the cone angle from the routing slot to radially route to in order to prevent turn clipping with the bed.")]
		private static float kLargeDogBedRoutingConeAngle = 0.7f;
		/// <summary>
		/// Combined flag masks that callers can pass as speciesAvailability.
		/// </summary>
		public static CASAGSAvailabilityFlags kAdultAndElderCats = CASAGSAvailabilityFlags.CatAdult | CASAGSAvailabilityFlags.CatElder;
		public static CASAGSAvailabilityFlags kAdultAndElderDogs = CASAGSAvailabilityFlags.DogAdult | CASAGSAvailabilityFlags.DogElder;
		public static CASAGSAvailabilityFlags kAdultAndElderLittleDogs = CASAGSAvailabilityFlags.LittleDogAdult | CASAGSAvailabilityFlags.LittleDogElder;
		private const float kSitOnOtherSeatThreshold = 6f;
		private const float kCatJumpOffOffset = 0.25f;
		/// <summary>
		/// Bit mask of the species and ages allowed on this surface. It is compared with a bitwise
		/// AND, so one shared bit is enough.
		/// </summary>
		private CASAGSAvailabilityFlags mSpeciesAvailability;
		public override Type BaseType => typeof(PetSurfaceComponent);

		public PartComponent PartComponent => this;
		/// <summary>
		/// True as soon as any single part is in use. False when there are no parts.
		/// </summary>
		public bool BeingUsed
		{
			get
			{
				foreach (PetSurfaceData value in PartDataList.Values)
				{
					if (value.InUse)
					{
						return true;
					}
				}
				return false;
			}
		}
		public int ComfyScore => 1;

		/// <summary>
		/// One-shot script event handler that snaps the actor to a stored position and facing. A
		/// value equal to Vector3.Invalid skips that step.
		/// </summary>
		[Persistable]
		private class DogJumpHelper
		{
			private Sim mActor;
			private Vector3 mLocation;
			private Vector3 mForward;
			private DogJumpHelper()
			{
			}

			public DogJumpHelper(Sim actor, Vector3 location, Vector3 forward)
			{
				mActor = actor;
				mLocation = location;
				mForward = forward;
			}

			public void Helper(StateMachineClient smc, IEvent evt)
			{
				if (mLocation != Vector3.Invalid)
				{
					mActor.SetPosition(mLocation);
				}
				if (mForward != Vector3.Invalid)
				{
					mActor.SetForward(mForward);
				}
			}
		}

		/// <summary>
		/// One-shot script event handler that nudges the cat along its own facing axis when the
		/// animation event fires.
		/// </summary>
		[Persistable]
		private class CatJumpHelper
		{
			private Sim mActor;
			private bool mJumpUp;
			private CatJumpHelper()
			{
			}

			public CatJumpHelper(Sim actor, bool jumpingOn)
			{
				mActor = actor;
				mJumpUp = jumpingOn;
			}

			public void Helper(StateMachineClient smc, IEvent evt)
			{
				// The fixed local offset is rotated into the sim's facing frame. Its sign is
				// flipped for jumping off, so the nudge goes the opposite way from jumping on.
				Vector3 vector = new Vector3(0f, 0f, -0.165f);
				if (!mJumpUp)
				{
					vector.z *= -1f;
				}
				Quaternion q = Quaternion.MakeFromForwardVector(mActor.ForwardVector);
				Vector3 vector2 = Quaternion.VRotate(q, vector);
				Vector3 v = mActor.Position + vector2;
				mActor.SetPosition(v);
			}
		}
		/// <summary>
		/// Chooses a part and routes the sim to it. Parts with RoutingSlot jump style are tried as
		/// a group; if there are none, radial routes to containment slots are tried nearest first.
		/// Returns false after a fallback route to the owner's routing slots and a failure
		/// animation, or when the chosen part became unusable.
		/// </summary>
		public bool RouteToForEntry(Sim s, Slot preferredSlot, out PetSurfaceData partToUse, out Slot routingSlot, out object sitContext)
		{
			SurfaceContext surfaceContext = new SurfaceContext();
			sitContext = surfaceContext;
			partToUse = null;
			IEnumerable<PetSurfaceData> values = PartDataList.Values;
			List<PetSurfaceData> list = new List<PetSurfaceData>();
			foreach (PetSurfaceData item in values)
			{
				// Candidates are parts of this object, or parts of another container whose squared
				// distance to the owner is under 6, which is about 2.45 units.
				if (item.Container == Owner || item.Container.GetDistanceToObjectSquared(Owner) < 6f)
				{
					if (item.CanUse(s))
					{
						list.Add(item);
						// A preferred containment slot on this object is swapped for that part's
						// first routing slot before the GetPart lookup below.
						if (item.GetContainmentSlot() == preferredSlot && item.Container == Owner)
						{
							preferredSlot = item.RoutingSlot[0];
						}
					}
				}
			}
			values = null;
			surfaceContext.PreferredPart = GetPart(preferredSlot);
			bool flag = false;
			routingSlot = default(Slot);
			if (list.Count > 0)
			{
				PartData partData = null;
				List<PartData> list2 = new List<PartData>();
				foreach (PetSurfaceData item2 in list)
				{
					if (item2.MyJumpStyle == PetSurfaceData.JumpStyle.RoutingSlot)
					{
						list2.Add(item2);
					}
				}
				if (list2.Count > 0)
				{
					// Only the first part's container is checked for a bed. A dog sends every
					// routing-slot part down the bed path.
					if (s.IsADogSpecies && list2[0].Container is IBed)
					{
						flag = RouteToBedForEntry(s, list2, out routingSlot, out partData);
					}
					else
					{
						flag = s.RouteToUnusedPart(list2, surfaceContext.PreferredPart, out routingSlot, out partData);
					}
					if (partData != null)
					{
						// The part is looked up on the container that was actually reached, using
						// the routing slot the route ended at.
						partToUse = partData.Container.PetSurfaceComponent.GetPart(routingSlot);
					}
					if (!flag)
					{
						s.PlayRouteFailure();
					}
				}
				else
				{
					// Each pass tries the candidate whose containment slot is nearest the sim and
					// then removes it. With squared distances 1.0 and 4.0, the 1.0 part is tried
					// first; if its route fails, the 4.0 part is tried next. Parts with a
					// non-radial jump style are removed without routing.
					List<PetSurfaceData> list3 = new List<PetSurfaceData>(list);
					while (!flag && list3.Count > 0)
					{
						PetSurfaceData petSurfaceData = new PetSurfaceData(list3[0]);
						float num = float.MaxValue;
						foreach (PetSurfaceData item3 in list3)
						{
							GameObject container = item3.Container;
							float num2 = (container.GetPositionOfSlot(item3.GetContainmentSlot()) - s.Position).LengthSqr();
							if (num2 < num)
							{
								num = num2;
								petSurfaceData = item3;
							}
						}
						if (petSurfaceData != null && (petSurfaceData.MyJumpStyle == PetSurfaceData.JumpStyle.RadialRoute || petSurfaceData.MyJumpStyle == PetSurfaceData.JumpStyle.RadialRouteContainmentForwardOnly))
						{
							GameObject container2 = petSurfaceData.Container;
							Route route = s.CreateRoute();
							// A ring between kRadialRouteRange radii around the containment slot,
							// facing the slot.
							RouteDestinations.RadialRangeDestination radialRangeDestination = new RouteDestinations.RadialRangeDestination();
							radialRangeDestination.mCenterPoint = container2.GetPositionOfSlot(petSurfaceData.GetContainmentSlot());
							radialRangeDestination.mFacingPreference = RouteOrientationPreference.TowardsTarget;
							radialRangeDestination.mfConeAngle = 0f;
							radialRangeDestination.mfMinRadius = kRadialRouteRange[0];
							radialRangeDestination.mfMaxRadius = kRadialRouteRange[1];
							radialRangeDestination.mfPreferredSpacing = kRadialRoutePreferedSpacing;
							radialRangeDestination.mTargetObject = container2;
							radialRangeDestination.ScoreFunctionWeights[2u] = 1f;
							radialRangeDestination.ScoreFunctionWeights[0u] = 1f;
							switch (petSurfaceData.MyJumpStyle)
							{
							// The one destination object is added four times, with its cone vector
							// set in turn to front, back and both sides of the container.
							case PetSurfaceData.JumpStyle.RadialRoute:
								radialRangeDestination.mConeVector = container2.ForwardVector;
								route.AddDestination(radialRangeDestination);
								radialRangeDestination.mConeVector = -container2.ForwardVector;
								route.AddDestination(radialRangeDestination);
								radialRangeDestination.mConeVector = container2.SideVector;
								route.AddDestination(radialRangeDestination);
								radialRangeDestination.mConeVector = -container2.SideVector;
								route.AddDestination(radialRangeDestination);
								break;
							case PetSurfaceData.JumpStyle.RadialRouteContainmentForwardOnly:
								radialRangeDestination.mConeVector = container2.GetForwardOfSlot(petSurfaceData.GetContainmentSlot());
								route.AddDestination(radialRangeDestination);
								break;
							}
							route.SetOption(Route.RouteOption.Unk_25, true);
							route.SetOption(Route.RouteOption.ShouldRoute, true);
							route.SetOption(Route.RouteOption.Unk_26, true);
							// The sim itself and any appliance held by a counter are left out of
							// obstacle checks, so they don't block the route.
							route.AddObjectToIgnoreForRoute(s.ObjectId);
							ICounter counter = container2 as ICounter;
							if (counter != null && counter.ContainedApplianceAsGameObject != null)
							{
								route.AddObjectToIgnoreForRoute(counter.ContainedApplianceAsGameObject.ObjectId);
							}
							// The part is checked again after the walk, since the route can take
							// time. Only then is the sim turned to the slot and success recorded.
							if (route.Plan().Succeeded() && s.DoRoute(route) && petSurfaceData.CanUse(s))
							{
								s.RouteTurnToFace(container2.GetPositionOfSlot(petSurfaceData.GetContainmentSlot()));
								partToUse = petSurfaceData;
								routingSlot = petSurfaceData.RoutingSlot[0];
								flag = true;
							}
						}
						list3.Remove(petSurfaceData);
					}
				}
			}
			// On failure the sim still routes to the owner's routing slots before the failure
			// animation plays.
			if (!flag)
			{
				int numSlots = 0;
				s.RouteToSlotList(Owner, Owner.GetRoutingSlots(), out numSlots);
				s.PlayRouteFailure();
			}
			else if (!partToUse.CanUse(s))
			{
				s.PlayRouteFailure();
				flag = false;
			}
			return flag;
		}

		/// <summary>
		/// Uses a hidden helper object, created off-world and always destroyed in finally, to get
		/// approach points. For each free part it sits at the part's routing slot facing the bed,
		/// and one of its slots becomes the destination centre. Whatever the route result, the part
		/// returned is the one nearest the sim's final position.
		/// </summary>
		private bool RouteToBedForEntry(Sim s, List<PartData> parts, out Slot routingSlot, out PartData partRoutedTo)
		{
			partRoutedTo = null;
			routingSlot = default(Slot);
			GameObject container = parts[0].Container;
			bool result = false;
			IGameObject gameObject = GlobalFunctions.CreateObject("dogJumpOnBed", ProductVersion.EP5, Vector3.OutOfWorld, container.Level, Vector3.UnitZ);
			try
			{
				Route route = s.CreateRoute();
				route.DoRouteFail = false;
				route.SetOption(Route.RouteOption.Unk_45, false);
				gameObject.SetHiddenFlags(HiddenFlags.Unknown1);
				foreach (PartData part in parts)
				{
					if (!part.InUse)
					{
						gameObject.SetPosition(container.GetPositionOfSlot(part.RoutingSlot[0]));
						gameObject.SetForward(container.ForwardVector);
						Slot slot = (Slot)824351308u;
						// Which helper slot is used depends only on whether the part is Part_0.
						if (part.Area == PartArea.Part_0)
						{
							slot = (Slot)824351309u;
						}
						RouteDestinations.RadialRangeDestination radialRangeDestination = new RouteDestinations.RadialRangeDestination();
						radialRangeDestination.mTargetObject = container;
						radialRangeDestination.mCenterPoint = gameObject.GetSlotPosition(slot);
						// Zero radius makes little dogs route to the exact centre point. Large
						// dogs get a cone in front of the bed with the tuned radii.
						if (s.IsLittleDog)
						{
							radialRangeDestination.mfMinRadius = 0f;
							radialRangeDestination.mfMaxRadius = 0f;
						}
						else
						{
							radialRangeDestination.mConeVector = container.ForwardVector;
							radialRangeDestination.mfConeAngle = kLargeDogBedRoutingConeAngle;
							radialRangeDestination.mfMinRadius = kLargeDogBedRoutingMinMaxRadius[0];
							radialRangeDestination.mfMaxRadius = kLargeDogBedRoutingMinMaxRadius[1];
							radialRangeDestination.mfPreferredSpacing = 0.1f;
							radialRangeDestination.mFacingPreference = RouteOrientationPreference.TowardsTarget;
							radialRangeDestination.ScoreFunctionWeights[2u] = 1f;
							radialRangeDestination.ScoreFunctionWeights[0u] = 0.1f;
						}
						route.AddDestination(radialRangeDestination);
					}
				}
				route.Plan();
				result = s.DoRoute(route);
				// Read even when the route failed, so partRoutedTo and routingSlot always describe
				// the part nearest where the sim stopped.
				partRoutedTo = container.PartComponent.GetNearestPart(s.Position);
				routingSlot = partRoutedTo.RoutingSlot[0];
				return result;
			}
			finally
			{
				gameObject.Destroy();
			}
		}

		/// <summary>
		/// Only dogs on beds need this second, exact approach. Every other case returns true
		/// without routing.
		/// </summary>
		public bool PostReserveRouteToForEntry(Sim s, PetSurfaceData surfaceData)
		{
			if (s.IsADogSpecies && surfaceData.Container is IBed)
			{
				GameObject container = surfaceData.Container;
				IGameObject gameObject = GlobalFunctions.CreateObject("dogJumpOnBed", ProductVersion.EP5, Vector3.OutOfWorld, container.Level, Vector3.UnitZ);
				try
				{
					// The part is taken from the sim's current position, not from surfaceData. The
					// helper object is placed as in RouteToBedForEntry, and its chosen slot gives
					// both the point and the facing.
					PartData nearestPart = container.PartComponent.GetNearestPart(s.Position);
					Slot slot = nearestPart.RoutingSlot[0];
					gameObject.SetPosition(container.GetPositionOfSlot(slot));
					gameObject.SetForward(container.ForwardVector);
					Slot slot2 = (Slot)824351308u;
					if (nearestPart.Area == PartArea.Part_0)
					{
						slot2 = (Slot)824351309u;
					}
					RouteDestinations.PointDestination pointDestination = new RouteDestinations.PointDestination();
					pointDestination.mPoint = gameObject.GetSlotPosition(slot2);
					pointDestination.mFacingDirection = gameObject.GetForwardOfSlot(slot2);
					Route route = s.CreateRoute();
					route.SetOption(Route.RouteOption.Unk_45, false);
					route.SetOption(Route.RouteOption.Unk_54, true);
					route.AddDestination(pointDestination);
					route.Plan();
					return s.DoRoute(route);
				}
				finally
				{
					gameObject.Destroy();
				}
			}
			return true;
		}

		/// <summary>
		/// Returns null when the sim, its proxy or the acquired client is missing. The surface and
		/// sitTemplate actors and all parameters here are defaults; StateMachineEnterAndJumpUp
		/// overwrites them for the chosen part's container.
		/// </summary>
		public StateMachineClient StateMachineAcquireAndInit(Sim s)
		{
			if (s == null || s.Proxy == null)
			{
				return null;
			}
			StateMachineClient stateMachineClient = StateMachineClient.Acquire(s.Proxy.ObjectId, "pet_surface");
			if (stateMachineClient == null)
			{
				return null;
			}
			stateMachineClient.SetActor("x", s);
			stateMachineClient.SetActor("surface", Owner);
			stateMachineClient.SetActor("sitTemplate", Owner);
			stateMachineClient.SetParameter("IsFloor", false);
			stateMachineClient.SetParameter("petSurfaceType", PetSurfaceType.Generic);
			stateMachineClient.SetParameter("IsMirrored", false);
			stateMachineClient.SetParameter("UseSoftSoundCatJumpAnimations", false);
			return stateMachineClient;
		}

		/// <summary>
		/// Adds a discourage footprint keyed by the sim's id, centred on StartPosition and aligned
		/// with the sim. It is 0.5 wide and 0.4 long. With forward (0,0,1), side (1,0,0) and start
		/// at the origin, the corners are (0.25,0,0.2), (−0.25,0,0.2), (−0.25,0,−0.2) and
		/// (0.25,0,−0.2). StateMachineJumpOffAndExit removes it.
		/// </summary>
		private void TurnOnFootDiscouragmentArea(PetSurfaceData area, PetSurfacePosture posture)
		{
			if (Owner == null)
			{
				return;
			}
			Sim containedSim = area.ContainedSim;
			Vector3 startPosition = area.StartPosition;
			Vector3 forwardVector = containedSim.ForwardVector;
			Vector3 leftVector = containedSim.SideVector;
			Vector3[] array = new Vector3[4];
			for (int i = 0; i < array.Length; i++)
			{
				array[i] = startPosition;
			}
			Vector3 vector = leftVector * 0.25f;
			Vector3 vector2 = forwardVector * 0.2f;
			array[0] += (vector2 + vector);
			array[1] += (vector2 - vector);
			array[2] += (-vector2 - vector);
			array[3] += (-vector2 + vector);
			Route.AddDiscourageFootprint(containedSim.ObjectId.Value, array, false, false);
		}

		/// <summary>
		/// Returns false only for a null client or posture. The enter state is entered first, then
		/// actors, parameters and event helpers are set. The cat animation plays before the bridge
		/// state is requested.
		/// </summary>
		public bool StateMachineEnterAndJumpUp(Sim sim, StateMachineClient smc, PetSurfacePosture surfacePosture, Slot routingSlot, object sitContext, bool mirrored)
		{
			if (smc == null || surfacePosture == null)
			{
				return false;
			}
			PetSurfaceData target = surfacePosture.Part.Target;
			Vector3 startPosition = target.StartPosition;
			Vector3 sittingPosition = target.SittingPosition;
			Vector3 forwardVector = sim.ForwardVector;
			TurnOnFootDiscouragmentArea(target, surfacePosture);
			bool flag = target.Container is IBed;
			smc.EnterState("x", GetEnterStateName(routingSlot));
			smc.SetActor("surface", target.Container);
			smc.SetActor("sitTemplate", target.Container);
			// Beds use the Bed surface type. Beds and multi-seat objects both use the soft-sound
			// jump clips.
			PetSurfaceType value = flag ? PetSurfaceType.Bed : PetSurfaceType.Generic;
			smc.SetParameter("petSurfaceType", value);
			bool flag2 = flag || target.Container is MultiSeatObject;
			smc.SetParameter("UseSoftSoundCatJumpAnimations", flag2);
			smc.SetParameter("IsMirrored", mirrored);
			// Little dogs on non-bed surfaces are snapped to the offset sitting position, turned
			// to face away from their current forward, when event 101 fires. Cats get the nudge
			// helper on event 107.
			if (!flag && sim.IsLittleDog)
			{
				Vector3 forward = CalculateOffset(sim, sittingPosition);
				DogJumpHelper o = new DogJumpHelper(sim, forward, -forwardVector);
				smc.AddSynchronousOneShotScriptEventHandler(101u, o.Helper);
			}
			else if (sim.IsCat)
			{
				CatJumpHelper o2 = new CatJumpHelper(sim, jumpingOn: true);
				smc.AddSynchronousOneShotScriptEventHandler(107u, o2.Helper);
			}
			ISittable sittable = target.Sittable;
			if (sittable != null && sittable.PartComponent.GetPart(target.RoutingSlot[0]) is SitData sitData)
			{
				smc.SetParameter("suffixX", sitData.IKSuffix);
			}
			surfacePosture.IsMirrored = mirrored;
			PlayJumpAnimation(sim, smc, target, startPosition, sittingPosition, true, mirrored, false, flag2);
			smc.RequestState("x", PetSurfacePosture.kJazzStateBridgeOrigin);
			return true;
		}

		/// <summary>
		/// Only cats animate here. The second clip is played with procedural motion from startPos
		/// to endPos, and the first and third clips use a computed speed multiplier.
		/// </summary>
		private void PlayJumpAnimation(Sim sim, StateMachineClient smc, PetSurfaceData part, Vector3 startPos, Vector3 endPos, bool jumpingUp, bool mirrored, bool funnyFail, bool useSoftAudio)
		{
			if (!sim.IsCat)
			{
				return;
			}
			string[] array = new string[0];
			string startStateName = string.Empty;
			if (jumpingUp)
			{
				startStateName = GetJumpUpStartStateName();
				array = (useSoftAudio ? new string[3]
				{
					"ac2o_catSurface_jumpUp_bed_jumpPt1_x",
					"ac2o_catSurface_jumpUp_bed_jumpPt2_x",
					"ac2o_catSurface_jumpUp_bed_jumpPt3_x"
				} : new string[3]
				{
					"ac2o_catSurface_jumpUp_jumpPt1_x",
					"ac2o_catSurface_jumpUp_jumpPt2_x",
					"ac2o_catSurface_jumpUp_jumpPt3_x"
				});
			}
			else
			{
				startStateName = GetJumpDownStartStateName();
				array = (useSoftAudio ? new string[3]
				{
					"ac2o_catSurface_jumpDown_bed_jumpPt1_x",
					"ac2o_catSurface_jumpDown_bed_jumpPt2_x",
					"ac2o_catSurface_jumpDown_bed_jumpPt3_x"
				} : new string[3]
				{
					"ac2o_catSurface_jumpDown_jumpPt1_x",
					"ac2o_catSurface_jumpDown_jumpPt2_x",
					"ac2o_catSurface_jumpDown_jumpPt3_x"
				});
				if (funnyFail)
				{
					// The failure variant replaces only the third clip of the jump down.
					array[2] = "ac2o_catSurface_jumpDown_jumpPt3_funnyFail_x";
				}
			}
			smc.RequestState(true, "x", startStateName);
			ResourceKey key = new ResourceKey(0uL, 1797309683u, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5));
			key.InstanceId = Animation.GetClipInstanceIdForAges(array[0], 605084422u, 0u);
			ResourceKey key2 = new ResourceKey(0uL, 1797309683u, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5));
			key2.InstanceId = Animation.GetClipInstanceIdForAges(array[1], 605084422u, 0u);
			// The second clip's own controller travel is measured so the real jump can be compared
			// with it.
			Vector3 v = Animation.MeasureControllerDistanceTravelled(sim.ObjectId, key2);
			ResourceKey key3 = new ResourceKey(0uL, 1797309683u, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5));
			key3.InstanceId = Animation.GetClipInstanceIdForAges(array[2], 605084422u, 0u);
			Vector3 v2 = endPos - startPos;
			// The multiplier is the ratio of real to clip distance, scaled by the inverse square
			// root of the height ratio. Real length 2 against clip length 1 with equal heights
			// gives 2. The same lengths with the real height four times the clip height give 2 ×
			// 0.5 = 1.
			float speedMultiplier = v2.Length() / v.Length() * (1f / (float)Math.Sqrt(v2.y / v.y));
			Animation.PlayAnimation(sim.ObjectId, 10000u, key, speedMultiplier, allowOrphan: true);
			Animation.PlayProcedurallyMotionAccumulatedAnimation(sim.ObjectId, 10000u, key2, startPos, endPos);
			Animation.PlayAnimation(sim.ObjectId, 10000u, key3, speedMultiplier, allowOrphan: true);
		}

		/// <summary>
		/// Returns false, and resets the sim, when it is in no part. It also returns false, before
		/// any state changes, when sims can't be pushed off the landing footprints. Once past that
		/// check, the finally block always clears StartPosition, disables the slot footprint and
		/// removes the discourage footprint.
		/// </summary>
		public bool StateMachineJumpOffAndExit(Sim sim, StateMachineClient smc)
		{
			PetSurfaceData partSimIsIn = GetPartSimIsIn(sim);
			if (partSimIsIn == null)
			{
				sim.SetObjectToReset();
				return false;
			}
			Slot slot = partSimIsIn.RoutingSlot[0];
			Vector3 position = sim.Position;
			Vector3 startPosition = partSimIsIn.StartPosition;
			PetSurfacePosture petSurfacePosture = sim.Posture as PetSurfacePosture;
			if (!petSurfacePosture.PushSimsFromLandingFootprints())
			{
				return false;
			}
			try
			{
				Owner.EnableFootprintAndPushSims((uint)slot, sim, true);
				bool flag = partSimIsIn.Container is IBed;
				smc.SetActor("surface", partSimIsIn.Container);
				smc.SetActor("sitTemplate", partSimIsIn.Container);
				PetSurfaceType value = flag ? PetSurfaceType.Bed : PetSurfaceType.Generic;
				smc.SetParameter("petSurfaceType", value);
				bool flag2 = flag || partSimIsIn.Container is MultiSeatObject;
				smc.SetParameter("UseSoftSoundCatJumpAnimations", flag2);
				smc.SetParameter("IsMirrored", petSurfacePosture.IsMirrored);
				// Example: a pet with both LazyPet and AgilePet gets 0.7, because the higher list
				// is checked first. A pet with neither gets 0.3.
				float num = kChanceForFailureAnimation[1];
				if (sim.TraitManager.HasAnyElement(kHigherChanceOfFailTraits))
				{
					num = kChanceForFailureAnimation[2];
				}
				else if (sim.TraitManager.HasAnyElement(kLowerChanceOfFailTraits))
				{
					num = kChanceForFailureAnimation[0];
				}
				bool flag3 = RandomUtil.RandomChance01(num);
				smc.SetParameter("x:FunnyFail", flag3);
				if (!flag && sim.IsLittleDog)
				{
					Vector3 pos = CalculateOffset(sim, startPosition);
					DogJumpHelper o = new DogJumpHelper(sim, pos, -sim.ForwardVector);
					smc.AddSynchronousOneShotScriptEventHandler(110u, o.Helper);
				}
				else if (sim.IsCat)
				{
					// Only x and z are scaled, so the cat's landing point moves 0.25 of its
					// forward vector in the horizontal plane while keeping its height.
					Vector3 vector = sim.ForwardVector;
					vector.x *= 0.25f;
					vector.z *= 0.25f;
					startPosition += vector;
					CatJumpHelper o2 = new CatJumpHelper(sim, jumpingOn: false);
					smc.AddSynchronousOneShotScriptEventHandler(200u, o2.Helper);
				}
				ISittable sittable = partSimIsIn.Sittable;
				if (sittable != null && sittable.PartComponent.GetPart(partSimIsIn.RoutingSlot[0]) is SitData sitData)
				{
					smc.SetParameter("suffixX", sitData.IKSuffix);
				}
				// The jump goes from the current position to the adjusted start position. The exit
				// state is requested next, and the posture is popped last.
				PlayJumpAnimation(sim, smc, partSimIsIn, position, startPosition, false, petSurfacePosture.IsMirrored, flag3, flag2);
				smc.RequestState("x", GetExitStateName(slot));
				sim.PopPosture();
				return true;
			}
			finally
			{
				partSimIsIn.StartPosition = Vector3.Invalid;
				Owner.DisableFootprint((uint)slot);
				Route.RemoveDiscourageFootprint(sim.ObjectId.Value);
			}
		}

		/// <summary>
		/// Rotates a fixed local offset into the sim's facing and subtracts it. Only little dogs
		/// have a non-zero offset, so for any other sim the position comes back unchanged.
		/// </summary>
		private Vector3 CalculateOffset(Sim sim, Vector3 position)
		{
			Vector3 zero = Vector3.Zero;
			if (sim.IsLittleDog)
			{
				zero = new Vector3(0f, -0.01f, -0.047f);
			}
			Quaternion q = Quaternion.MakeFromForwardVector(sim.ForwardVector);
			Vector3 a = Quaternion.VRotate(q, zero);
			return position - a;
		}

		/// <summary>
		/// The same state name is returned for every routing slot.
		/// </summary>
		public string GetEnterStateName(Slot routingSlot)
		{
			return "Enter";
		}

		public string GetExitStateName(Slot routingSlot)
		{
			return "Exit";
		}

		public string GetJumpUpStartStateName()
		{
			return "Cat Jump Up Start";
		}

		public string GetJumpDownStartStateName()
		{
			return "Cat Jump Down Start";
		}

		/// <summary>
		/// Registers the jump, sleep, nap and stretch interactions on the owner when the component
		/// starts.
		/// </summary>
		public override void OnStartup()
		{
			Owner.AddInteraction(JumpOnObject.Singleton);
			Owner.AddInteraction(SleepAndNapOnObject.Singleton);
			Owner.AddInteraction(SleepAndNapOnObject.NapSingleton);
			Owner.AddInteraction(StretchOnObject.Singleton);
		}

		/// <summary>
		/// StartPosition is cleared on every part before the base reset, matching what
		/// StateMachineJumpOffAndExit does in its finally block.
		/// </summary>
		public override void OnReset()
		{
			foreach (PetSurfaceData value in PartDataList.Values)
			{
				value.StartPosition = Vector3.Invalid;
			}
			base.OnReset();
		}

		/// <summary>
		/// Checks in order: species and age flags, that a Murphy bed is open, the object's
		/// CanPetJumpOn, then whether at least one part can be used. Example: with
		/// kAdultAndElderCats, an adult dog's flags AND to 0, so the result is false.
		/// </summary>
		public bool CanUsePetSurface(Sim sim)
		{
			CASAGSAvailabilityFlags cASAGSAvailabilityFlags = sim.SimDescription.GetCASAGSAvailabilityFlags();
			if ((mSpeciesAvailability & cASAGSAvailabilityFlags) == 0)
			{
				return false;
			}
			if (mScriptObject is IMurphyBed)
			{
				IMurphyBed murphyBed = mScriptObject as IMurphyBed;
				if (!murphyBed.IsOpen)
				{
					return false;
				}
			}
			if (!mScriptObject.CanPetJumpOn)
			{
				return false;
			}
			bool result = false;
			List<PartData> parts = GetParts();
			foreach (PartData item2 in parts)
			{
				if (item2 is PetSurfaceData petSurfaceData && petSurfaceData.CanUse(sim))
				{
					result = true;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Each seat contributes at most one part, built from its first routing slot facing
		/// Towards. Areas are numbered consecutively from Part_0 over the added parts only. With
		/// three seats where the middle one has no Towards slot, the result is Part_0 and Part_1.
		/// </summary>
		public static List<PetSurfaceData> GetPetSurfaceDataListFromSeatingGroup(SeatingGroup group)
		{
			PartArea partArea = PartArea.Part_0;
			List<PetSurfaceData> list = new List<PetSurfaceData>();
			SitData[] sitDataArray = group.SitDataArray;
			foreach (SitData sitData in sitDataArray)
			{
				Slot[] routingSlot = sitData.RoutingSlot;
				foreach (Slot slot in routingSlot)
				{
					if (sitData.GetSitDirection(slot) == SitDirection.Towards)
					{
						List<PetSurfaceData> list2 = list;
						PartArea partArea2 = partArea;
						partArea = (PartArea)((int)partArea2 + 1);
						list2.Add(new PetSurfaceData(partArea2, slot, sitData.GetContainmentSlot(), PetSurfaceData.JumpStyle.RoutingSlot));
						break;
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Replaces all parts with ones rebuilt from the group, each owned by this object. Areas
		/// from the builder are unique, so keying the dictionary by area adds no duplicate keys.
		/// </summary>
		public void UpdatePartList(SeatingGroup group)
		{
			List<PetSurfaceData> petSurfaceDataListFromSeatingGroup = GetPetSurfaceDataListFromSeatingGroup(group);
			mPartDataList.Clear();
			foreach (PetSurfaceData item in petSurfaceDataListFromSeatingGroup)
			{
				item.Container = Owner;
				mPartDataList.Add(item.Area, item);
			}
		}
	}
}
