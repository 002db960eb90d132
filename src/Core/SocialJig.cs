/*
 * Defines the abstract base for jigs that hold an A and a B participant. Subclasses supply slot
 * choice, placement and route planning to each slot. RegisterParticipants stores the pair before
 * calling the subclass hook. EnsurePlacement places the jig only while it is out of the world.
 * OnStartup registers the jig's own id as a footprint lock key, which routes planned to the jig
 * later carry.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using static Sims3.SimIFace.Simulator;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;


namespace Sims3.Gameplay.Core
{
	public abstract class SocialJig : Jig
	{
		// Fields

		protected Sim SimA;
		protected Sim SimB;
		public bool RouteComplete;
		public bool SocialSupportsUmbrellas;

		/// <summary>
		/// Each name's ToString form is an object name; SocialJigTwoPerson passes these names to
		/// CreateObjectOutOfWorld to pick a jig model.
		/// </summary>
		public enum SocialJigMedatorNames
		{
			SocialJigOnePerson,
			SocialJigTwoPerson,
			SocialJigTwoPerson_1Unit,
			SocialJigTwoPerson_1_25Unit,
			SocialJigTwoPerson_1_68Unit,
			SocialJigTwoPerson_0_35Unit,
			SocialJigTwoPerson_Dog_GrowlJig,
			UnderwaterSocial_Jig
		}

		// Methods
		public abstract Slot GetSlotForActor(Sim actor, bool isInitiator);
		public abstract bool PlaceJig(Sim actorA, Sim actorB);
		public abstract bool PlaceJigAlongRoute(Sim actorA, Sim actorB, Route routeToActorB);
		public abstract Route PlanRouteToJigA(Route r, Sim actorA);
		public abstract Route RouteToJigA(Sim actorA);
		public abstract Route RouteToJigA(Sim actorA, ObjectGuid simObjIdToIgnore);
		public abstract Route RouteToJigA(Sim actorA, ObjectGuid simObjIdToIgnore, Vector3 routeFromPoint);
		public abstract Route RouteToJigB(Sim actorB);
		public abstract Route RouteToJigB(Sim actorB, ObjectGuid simObjIdToIgnore);
		public abstract Route RouteToJigB(Sim actorB, ObjectGuid simObjIdToIgnore, Vector3 routeFromPoint);
		public void RegisterParticipants(Sim simA, Sim simB)
		{
			SimA = simA;
			SimB = simB;
			// Runs after both fields are set, so an override can read SimA and SimB.
			OnRegisterParticipants(simA, simB);
		}

		public void ClearParticipants()
		{
			SimA = null;
			SimB = null;
		}

		/// <summary>
		/// A jig already in the world keeps its position and reports success; otherwise the result
		/// is whatever PlaceJig returns.
		/// </summary>
		public bool EnsurePlacement(Sim simA, Sim simB)
		{
			if (InWorld)
			{
				return true;
			}
			else
			{
				return PlaceJig(simA, simB);
			}
		}

		protected virtual void OnRegisterParticipants(Sim simA, Sim simB)
		{
		}

		public override void OnStartup()
		{
			// The key value is the jig's own id, the same value SocialJigTwoPerson passes to
			// Route.SetLockKeys when it plans routes to its slots.
			RoutingFootprintLocking.AddLockKey(ObjectId, RoutingFootprintLocking.LockType.NormalFootprint, ObjectId.mValue);
			base.OnStartup();
		}
	}
}
