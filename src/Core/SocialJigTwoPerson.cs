/*
 * Implements the two-person jig: it picks a jig model from the two participants' species, ages and
 * social distance, then places it, hidden, near the Sims and plans each Sim's route to its slot.
 * Creation by name returns an out-of-world jig, so the caller places it next with PlaceJig or one
 * of the other placement methods. Placement clears the old pair and registers the new one. The A
 * and B route planners work the same way: they set the pair field, carry the jig's lock key,
 * ignore the jig itself, run a subclass hook, plan to the slot and replan once if the plan fails.
 */
using System;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using static Sims3.SimIFace.Simulator;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Socializing;


namespace Sims3.Gameplay.Core
{
	/// <summary>
	/// <para>SocialJigTwoPerson is a standard jig that derives from SocialJig adding information about two participants. These are
	/// called the A Slot and the B Slot. </para>
	/// <para>For a Social that is defined by the teams as being A to B, the A is the first slot and B is the
	/// second slot. In other words, "sim A waves to sim B"</para>
	/// <para>Slots are used to register which Sim stands at which position around the Jig, establishing with Sims3.SimIFace.Slot.</para>
	/// </summary>
	public class SocialJigTwoPerson : SocialJig
	{
		// Fields
		public struct RoutingSlots
		{
			/// <summary>
			/// Slot identifiers on the jig model. GetSlotForActor and PlaceJigAlongRoute use SimA
			/// and SimB.
			/// </summary>
			public static Slot SimA = (Slot)3794648706u;
			public static Slot SimB = (Slot)3794648705u;
			public static Slot SimToddlerA = (Slot)1531164009u;
			public static Slot SimToddlerB = (Slot)1531164010u;
			public static Slot SimChildA = (Slot)357806795u;
			public static Slot SimChildB = (Slot)357806792u;
			public static Slot SimAUmbrella = (Slot)2766531798u;
			public static Slot SimBUmbrella = (Slot)834158305u;
			public static Slot SimAPuppyKitten = (Slot)2158360408u;
			public static Slot SimAFoal = (Slot)1516316303u;
			public static Slot SimASmallPet = (Slot)1555301314u;
			public static Slot SimADog = (Slot)2401208775u;
			public static Slot SimAHorse = (Slot)1489622664u;
			public static Slot SimBPuppyKitten = (Slot)2158360411u;
			public static Slot SimBFoal = (Slot)1516316300u;
			public static Slot SimBSmallPet = (Slot)1555301313u;
			public static Slot SimBDog = (Slot)2401208772u;
			public static Slot SimBHorse = (Slot)1489622667u;
		}

		/// <summary>
		/// Create and CreateOutOfWorld build from this key, while CreateJigForTwoPersonSocial
		/// builds from a model name instead.
		/// </summary>
		private static readonly ResourceKey createKey = GlobalFunctions.CreateProductKey("SocialJigTwoPerson");

		// Methods
		public static SocialJigTwoPerson Create(Vector3 position, int level, Vector3 forward)
		{
			return GlobalFunctions.CreateObject(createKey, position, level, forward) as SocialJigTwoPerson;
		}

		public static SocialJigTwoPerson CreateOutOfWorld()
		{
			return GlobalFunctions.CreateObjectOutOfWorld(createKey, null, null) as SocialJigTwoPerson;
		}

		// Social Jig for Two Person Sim to Sim Socials
		private static void GetJigMedatorNameForTwoPersonSocial(CASAgeGenderFlags simASpecies, CASAgeGenderFlags simAAge, CASAgeGenderFlags simBSpecies, CASAgeGenderFlags simBAge, float socialDist, out string jigName, out ProductVersion productVersion)
		{
			// These defaults stand unless a branch below replaces them.
			jigName = (SocialJigMedatorNames.SocialJigTwoPerson).ToString();
			productVersion = ProductVersion.BaseGame;

			// None counts as human here, so a pair with no species flags gets a human jig.
			if ((simASpecies == CASAgeGenderFlags.None || simASpecies == CASAgeGenderFlags.Human) &&
				(simBSpecies == CASAgeGenderFlags.None || simBSpecies == CASAgeGenderFlags.Human))
			{
				// The distances must match exactly; any other value, including the 0 passed by the
				// two-Sim overload, keeps the plain SocialJigTwoPerson name.
				if (socialDist == 1f)
				{
					jigName = SocialJigMedatorNames.SocialJigTwoPerson_1Unit.ToString();
				}
				else if (socialDist == 1.25f)
				{
					jigName = SocialJigMedatorNames.SocialJigTwoPerson_1_25Unit.ToString();
				}
				else if (socialDist == 1.68f)
				{
					jigName = SocialJigMedatorNames.SocialJigTwoPerson_1_68Unit.ToString();
				}
			}
			else
			{
				// A pair that includes a non-human is marked EP5; only the outer default branch
				// sets the version back to BaseGame.
				productVersion = ProductVersion.EP5;
				// A deer on either side takes the Foal jig, whatever the other species or any age.
				if (simASpecies == CASAgeGenderFlags.Deer || simBSpecies == CASAgeGenderFlags.Deer)
				{
					jigName = "SocialJigTwoPerson_Foal";
					return;
				}
				// The choice keys first on B's species, then on A's species and the ages. For
				// example, A Human with B a child Cat reaches the inner default and gets
				// PuppyKitten with EP5.
				switch (simBSpecies)
				{
					case CASAgeGenderFlags.None:
					case CASAgeGenderFlags.Human:
						// This inner switch has no default, so with B human and an A species not
						// listed, the name stays SocialJigTwoPerson but the version stays EP5.
						switch (simASpecies)
						{
							case CASAgeGenderFlags.Horse:
								if (simAAge == CASAgeGenderFlags.Child)
								{
									jigName = "SocialJigTwoPerson_Foal";
								}
								else
								{
									jigName = "SocialJigTwoPerson_Horse2Horse";
								}
								break;
							case CASAgeGenderFlags.Dog:
								if (simAAge == CASAgeGenderFlags.Child)
								{
									jigName = "SocialJigTwoPerson_PuppyKitten";
								}
								else
								{
									jigName = "SocialJigTwoPerson_Dog2Dog";
								}
								break;
							case CASAgeGenderFlags.Cat:
							case CASAgeGenderFlags.LittleDog:
							case CASAgeGenderFlags.Raccoon:
								if (simAAge == CASAgeGenderFlags.Child)
								{
									jigName = "SocialJigTwoPerson_PuppyKitten";
								}
								else
								{
									jigName = "SocialJigTwoPerson_SmallPet2SmallPet";
								}
								break;
						}
						break;
					case CASAgeGenderFlags.Horse:
						// With B a horse, A's species only counts when A is also a horse; a child
						// horse on either side selects Foal.
						if (simBAge == CASAgeGenderFlags.Child || (simASpecies == CASAgeGenderFlags.Horse && simAAge == CASAgeGenderFlags.Child))
						{
							jigName = "SocialJigTwoPerson_Foal";
						}
						else
						{
							jigName = "SocialJigTwoPerson_Horse2Horse";
						}
						break;
					case CASAgeGenderFlags.Dog:
						switch (simASpecies)
						{
							case CASAgeGenderFlags.Horse:
								if (simAAge == CASAgeGenderFlags.Child)
								{
									jigName = "SocialJigTwoPerson_Foal";
								}
								else
								{
									jigName = "SocialJigTwoPerson_Horse2Horse";
								}
								break;
							case CASAgeGenderFlags.Dog:
								// Here both dogs must be children for the PuppyKitten jig; one
								// adult dog gives Dog2Dog.
								if (simAAge == CASAgeGenderFlags.Child && simBAge == CASAgeGenderFlags.Child)
								{
									jigName = "SocialJigTwoPerson_PuppyKitten";
								}
								else
								{
									jigName = "SocialJigTwoPerson_Dog2Dog";
								}
								break;
							case CASAgeGenderFlags.Cat:
							case CASAgeGenderFlags.LittleDog:
							case CASAgeGenderFlags.Raccoon:
							// This covers A as a small pet and any unlisted A species, such as a
							// human with a dog; only B's age then decides.
							default:
								if (simBAge == CASAgeGenderFlags.Child)
								{
									jigName = "SocialJigTwoPerson_PuppyKitten";
								}
								else
								{
									jigName = "SocialJigTwoPerson_Dog2Dog";
								}
								break;
						}
						break;
					case CASAgeGenderFlags.Cat:
					case CASAgeGenderFlags.LittleDog:
					case CASAgeGenderFlags.Raccoon:
						switch (simASpecies)
						{
							case CASAgeGenderFlags.Horse:
								if (simAAge == CASAgeGenderFlags.Child)
								{
									jigName = "SocialJigTwoPerson_Foal";
								}
								else
								{
									jigName = "SocialJigTwoPerson_Horse2Horse";
								}
								break;
							case CASAgeGenderFlags.Dog:
								if (simAAge == CASAgeGenderFlags.Child)
								{
									jigName = "SocialJigTwoPerson_PuppyKitten";
								}
								else
								{
									jigName = "SocialJigTwoPerson_Dog2Dog";
								}
								break;
							case CASAgeGenderFlags.Cat:
							case CASAgeGenderFlags.LittleDog:
							case CASAgeGenderFlags.Raccoon:
								// Two small pets use PuppyKitten if either one is a child.
								if (simBAge == CASAgeGenderFlags.Child || simAAge == CASAgeGenderFlags.Child)
								{
									jigName = "SocialJigTwoPerson_PuppyKitten";
								}
								else
								{
									jigName = "SocialJigTwoPerson_SmallPet2SmallPet";
								}
								break;
							default:
								if (simBAge == CASAgeGenderFlags.Child)
								{
									jigName = "SocialJigTwoPerson_PuppyKitten";
								}
								else
								{
									jigName = "SocialJigTwoPerson_SmallPet2SmallPet";
								}
								break;
						}
						break;
					// A B species not listed here falls back to the plain base-game jig.
					default:
						jigName = SocialJigMedatorNames.SocialJigTwoPerson.ToString();
						productVersion = ProductVersion.BaseGame;
						break;
				}
			}
		}

		/// <summary>
		/// Passes a distance of 0, so human pairs always get the plain jig from this overload.
		/// </summary>
		public static SocialJig CreateJigForTwoPersonSocial(Sim simA, Sim simB)
		{
			return CreateJigForTwoPersonSocial(simA.SimDescription.Species, simA.SimDescription.Age, simB.SimDescription.Species, simB.SimDescription.Age, 0);
		}

		public static SocialJig CreateJigForTwoPersonSocial(Sim simA, Sim simB, float socialdist)
		{
			return CreateJigForTwoPersonSocial(simA.SimDescription.Species, simA.SimDescription.Age, simB.SimDescription.Species, simB.SimDescription.Age, socialdist);
		}

		/// <summary>
		/// The result is null if the created object is not a SocialJig, and it starts out of the
		/// world, so the caller must place it.
		/// </summary>
		public static SocialJig CreateJigForTwoPersonSocial(CASAgeGenderFlags simASpecies, CASAgeGenderFlags simAAge, CASAgeGenderFlags simBSpecies, CASAgeGenderFlags simBAge, float socialdist)
		{
			string text;
			ProductVersion productVersion;

			GetJigMedatorNameForTwoPersonSocial(simASpecies, simAAge, simBSpecies, simBAge, socialdist, out text, out productVersion);
			return GlobalFunctions.CreateObjectOutOfWorld(text, productVersion) as SocialJig;
		}

		/// <summary>
		/// The slot depends only on isInitiator: the initiator stands at A and the other Sim at B.
		/// </summary>
		public override Slot GetSlotForActor(Sim actor, bool isInitiator)
		{
			if (!isInitiator)
			{
				return RoutingSlots.SimB;
			}
			return RoutingSlots.SimA;
		}

		/// <summary>
		/// The jig may overlap its two participants, and the discourage footprint of a conversation
		/// that holds both; it refuses any other object.
		/// </summary>
		public override bool HandToolAllowIntersection(IGameObject objectToIntersect, Matrix44 testMatrix, bool bThisObjectShifted)
		{
			if (objectToIntersect == SimA || objectToIntersect == SimB)
			{
				return true;
			}

			if ((SimA != null) && (SimB != null))
			{
				Conversation conv = SimA.Conversation;
				if ((conv != null) && conv.ContainsSim(SimB))
				{
					if (conv.DiscourageRegion != null)
					{
						if (objectToIntersect == conv.DiscourageRegion.DynamicFootprint)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		public override bool PlaceJig(Sim actorA, Sim actorB)
		{
			// Fails before touching the registered pair, so a null actor leaves the old
			// participants in place.
			if ((actorA == null) || (actorB == null))
			{
				return false;
			}
			Slot slotA = GetSlotForActor(actorA, true);
			Slot slotB = GetSlotForActor(actorB, false);

			// Clearing first and then registering means the OnRegisterParticipants hook runs for
			// the new pair.
			ClearParticipants();
			RegisterParticipants(actorA, actorB);

			Vector3 positionOfSlotA = GetPositionOfSlot(slotA);
			Vector3 positionOfSlotB = GetPositionOfSlot(slotB);

			// The negative of this distance is later passed as the offset to
			// FindGoodLocationNearby.
			float distanceToSlotB = (positionOfSlotB - Position).Length();
			// The default facing is opposite to B's facing.
			Vector3 initialForward = -actorB.ForwardVector;

			// This is the squared spacing of the two slots, not a plain distance.
			float distanceBetweenSims = (positionOfSlotB - positionOfSlotA).LengthSqr();
			// Only applies when B is child or above, and only when the Sims stand more than about
			// 1.41 times the slot spacing apart (the squared distance is more than twice the
			// squared spacing). For example, a slot spacing of 1 means a gap of more than about
			// 1.41.
			if (SimB.SimDescription.ChildOrAbove)
			{
				if (((SimA.Position - SimB.Position).LengthSqr() > (2f * distanceBetweenSims)))
				{
					Route r = actorA.CreateRoute();
					float routeRadius = (float)Math.Sqrt(distanceBetweenSims);
					// Plans A's route to within one slot spacing of B, and uses the last stretch
					// of that route to judge the direction A arrives from.
					if (r.PlanToPointRadius(actorB.Position, routeRadius).Succeeded())
					{
						// Picks the route segment found one unit before the route's end.
						uint segmentAtDistanceBeforeEnd = r.GetSegmentAtDistanceBeforeEnd(1f, true);
						Vector3 segmentStartPoint;
						r.GetSegmentStartPoint(segmentAtDistanceBeforeEnd, out segmentStartPoint);
						Vector3 segmentEndPoint;
						r.GetSegmentEndPoint(segmentAtDistanceBeforeEnd, out segmentEndPoint);
						segmentStartPoint = (segmentEndPoint - segmentStartPoint);
						// The segment's direction is measured on the horizontal plane only; the
						// threshold skips a near-zero vector that could not be normalized.
						if (((segmentStartPoint.x * segmentStartPoint.x) + (segmentStartPoint.z * segmentStartPoint.z)) > 0.00001f)
						{
							// The facing is replaced only when the segment points against B's
							// reversed forward, so the jig lines up with the direction A
							// approaches from.
							if (((segmentStartPoint.x * initialForward.x) + (segmentStartPoint.z * initialForward.z)) < 0f)
							{
								segmentStartPoint.Normalize();
								initialForward = segmentStartPoint;
							}
						}
					}
				}
			}

			// The search starts at B's position snapped to the floor; FindGoodLocationNearby may
			// move both the position and the forward.
			Vector3 position = actorB.Position;
			position = World.SnapToFloor(position);

			if (!GlobalFunctions.FindGoodLocationNearby(this, ref position, ref initialForward, -distanceToSlotB,
				GlobalFunctions.FindGoodLocationStrategies.All, FindGoodLocationBooleans.AllowOnSlopes | FindGoodLocationBooleans.AllowInFrontOfDoors | FindGoodLocationBooleans.AllowOffLot))
			{
				return false;
			}

			SetPosition(position);
			SetForward(initialForward);
			// The jig is fully transparent, so only its slots and footprint matter once it is
			// added to the world.
			SetOpacity(0f, 0f);
			AddToWorld();
			return true;
		}

		/// <summary>
		/// Makes the same null check and then delegates to PlaceJig.
		/// </summary>
		public override bool PlaceJigAlongRoute(Sim actorA, Sim actorB, Route routeToActorB)
		{
			if ((actorA == null) || (actorB == null))
			{
				return false;
			}
			return PlaceJig(actorA, actorB);
		}

		public bool PlaceJigAlongRoute(Route currentRoute, Vector3 targetPosition)
		{
			// Passes both slots, the target point and the proxy's object id to the route's
			// PlaceSocialFootprint and returns its result.
			return currentRoute.PlaceSocialFootprint(RoutingSlots.SimA, targetPosition, RoutingSlots.SimB, ((ITask)base.Proxy).ObjectId);
		}

		/// <summary>
		/// Unlike PlaceJig, this starts at A's own position with a zero offset and faces along the
		/// line from A to B, with no route check.
		/// </summary>
		public bool PlaceJigNearActorAFacingActorB(Sim actorA, Sim actorB)
		{
			if ((actorA == null) || (actorB == null))
			{
				return false;
			}
			ClearParticipants();
			RegisterParticipants(actorA, actorB);
			Vector3 position = actorA.Position;
			Vector3 initialForward = (actorB.Position - actorA.Position).Normalize();
			position = World.SnapToFloor(position);
			if (!GlobalFunctions.FindGoodLocationNearby(this, ref position, ref initialForward, 0f, GlobalFunctions.FindGoodLocationStrategies.All, FindGoodLocationBooleans.AllowOnSlopes | FindGoodLocationBooleans.AllowInFrontOfDoors | FindGoodLocationBooleans.AllowOffLot))
			{
				return false;
			}
			SetPosition(position);
			SetForward(initialForward);
			SetOpacity(0f, 0f);
			AddToWorld();
			return true;
		}

		/// <summary>
		/// All RouteToJigA overloads create a route from actor A and share one planner; an invalid
		/// guid or point means that option is unused.
		/// </summary>
		public override Route RouteToJigA(Sim actorA, ObjectGuid simObjIdToIgnore, Vector3 routeFromPoint)
		{
			Route r = actorA.CreateRoute();
			return PlanRouteToJigA(r, actorA, simObjIdToIgnore, routeFromPoint);
		}

		public override Route RouteToJigA(Sim actorA, ObjectGuid simObjIdToIgnore)
		{
			Route r = actorA.CreateRoute();
			return PlanRouteToJigA(r, actorA, simObjIdToIgnore, Vector3.Invalid);
		}

		public override Route RouteToJigA(Sim actorA)
		{
			Route r = actorA.CreateRoute();
			return PlanRouteToJigA(r, actorA, ObjectGuid.InvalidObjectGuid, Vector3.Invalid);
		}

		public override Route PlanRouteToJigA(Route r, Sim actorA)
		{
			return PlanRouteToJigA(r, actorA, ObjectGuid.InvalidObjectGuid, Vector3.Invalid);
		}

		/// <summary>
		/// Returns the route even when planning fails, so callers must check PlanResult; only a
		/// null actor returns null.
		/// </summary>
		public Route PlanRouteToJigA(Route r, Sim actorA, ObjectGuid simObjIdToIgnore, Vector3 routeFromPoint)
		{
			if (actorA == null)
			{
				return null;
			}
			
			// Planning a route to slot A also records this Sim as the A participant.
			SimA = actorA;
			r.SetOption(Route.RouteOption.DisallowObjectCrossing, false);
			// The lock key is the jig's own id value, matching the key registered in OnStartup.
			r.SetLockKeys(new ulong[] { ObjectId.mValue });
			r.AddObjectToIgnoreForRoute(ObjectId);
			// The hook runs after the shared options, so an override can add to or override them
			// before planning.
			AddRouteOptionsToJigA(r);

			// A valid point makes the plan start there instead of at the Sim's current position.
			if (routeFromPoint != Vector3.Invalid)
			{
				r.PlanToSlotFromPoint(routeFromPoint, this, GetSlotForActor(actorA, true));
			}
			else
			{
				r.PlanToSlot(this, GetSlotForActor(actorA, true));
			}
			// Replans only once, and only if the caller named an object to ignore; replanning
			// keeps the same start choice as the first plan.
			if (!r.PlanResult.Succeeded() && simObjIdToIgnore != ObjectGuid.InvalidObjectGuid)
			{
				r.AddObjectToIgnoreForRoute(simObjIdToIgnore);
				if (routeFromPoint != Vector3.Invalid)
				{
					r.ReplanFromPoint(routeFromPoint);
				}
				else
				{
					r.Replan();
				}
			}
			return r;
		}

		/// <summary>
		/// The base version adds no options.
		/// </summary>
		protected virtual void AddRouteOptionsToJigA(Route r)
		{
		}

		public override Route RouteToJigB(Sim actorB)
		{
			return RouteToJigB(actorB, ObjectGuid.InvalidObjectGuid, Vector3.Invalid);
		}

		public override Route RouteToJigB(Sim actorB, ObjectGuid simObjIdToIgnore)
		{
			return RouteToJigB(actorB, simObjIdToIgnore, Vector3.Invalid);
		}

		/// <summary>
		/// The B planner repeats the A planner's steps but builds its own route, since there is no
		/// overload that takes a route.
		/// </summary>
		public override Route RouteToJigB(Sim actorB, ObjectGuid simObjIdToIgnore, Vector3 routeFromPoint)
		{
			if (actorB == null)
			{
				return null;
			}
			
			// Planning a route to slot B also records this Sim as the B participant.
			SimB = actorB;
			Route r = actorB.CreateRoute();
			r.SetOption(Route.RouteOption.DisallowObjectCrossing, false);
			r.SetLockKeys(new ulong[] { ObjectId.mValue });
			r.AddObjectToIgnoreForRoute(ObjectId);
			AddRouteOptionsToJigB(r);
			
			if (routeFromPoint != Vector3.Invalid)
			{
				r.PlanToSlotFromPoint(routeFromPoint, this, GetSlotForActor(actorB, false));
			}
			else
			{
				r.PlanToSlot(this, GetSlotForActor(actorB, false));
			}
			
			// As with A, a failed plan with no object to ignore comes back unreplanned for the
			// caller to check.
			if (!r.PlanResult.Succeeded() && simObjIdToIgnore != ObjectGuid.InvalidObjectGuid)
			{
				r.AddObjectToIgnoreForRoute(simObjIdToIgnore);
				if (routeFromPoint != Vector3.Invalid)
				{
					r.ReplanFromPoint(routeFromPoint);
				}
				else
				{
					r.Replan();
				}
			}
			
			return r;
		}

		/// <summary>
		/// The base version adds no options.
		/// </summary>
		protected virtual void AddRouteOptionsToJigB(Route r)
		{
		}
	}
}
