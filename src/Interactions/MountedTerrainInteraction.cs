/*
 * Runs a mounted interaction aimed at a point on the terrain rather than at an object. The
 * destination defaults to the pick hit point during Init unless SetDestination set it first. Both
 * the target position and the target lot are taken from that destination.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Interactions
{
	public class MountedTerrainInteraction : MountedInteraction
	{
		protected Vector3 Destination = Vector3.Invalid;

		public override void Init(ref InteractionInstanceParameters parameters)
		{
			base.Init(ref parameters);
			// Vector3.Invalid marks an unset destination, so a destination set before Init is
			// kept.
			if (Destination == Vector3.Invalid)
			{
				Destination = Hit.mPoint;
			}
		}

		public sealed override Vector3 GetTargetPosition()
		{
			return Destination;
		}

		public override Lot GetTargetLot()
		{
			return LotManager.GetLotAtPoint(Destination);
		}

		public void SetDestination(Vector3 destination)
		{
			Destination = destination;
		}
	}
}
