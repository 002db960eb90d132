/*
 * Map tag for a household Sim, labelled with the Sim's full name, that reports whether the Sim is
 * inside something the map already tags.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.UI;
using Sims3.UI;

namespace Sims3.Gameplay.MapTags
{
	public class FamilySimMapTag : MapTag
	{
		public override bool IsSimInContainer
		{
			get
			{
				// Without an active tag manager, both this check and the rabbit-hole check report
				// false.
				if (MapTagManager.ActiveMapTagManager == null)
				{
					return false;
				}
				Sim sim = Target as Sim;
				Sim sim2 = ((sim.Posture != null) ? (sim.Posture.Container as Sim) : null);
				// A Sim on a lot with its own tag counts as contained. Elsewhere it counts only
				// when it is in a tagged rabbit hole, seated in a vehicle, or held by a Sim seated
				// in a vehicle.
				if (sim.LotCurrent == null || sim.LotCurrent == LotManager.GetWorldLot() || !MapTagManager.ActiveMapTagManager.HasTag(sim.LotCurrent))
				{
					if (!IsSimInRabbithole && !(sim.Posture is SittingInVehicle))
					{
						if (sim2 != null)
						{
							return sim2.Posture is SittingInVehicle;
						}
						return false;
					}
					return true;
				}
				return true;
			}
		}

		public override bool IsSimInRabbithole
		{
			get
			{
				if (MapTagManager.ActiveMapTagManager == null)
				{
					return false;
				}
				Sim sim = Target as Sim;
				if (sim.RabbitHoleCurrent != null && MapTagManager.ActiveMapTagManager.HasTag(sim.RabbitHoleCurrent))
				{
					return true;
				}
				return false;
			}
		}

		public override string HoverText
		{
			get
			{
				Sim sim = Target as Sim;
				return sim.SimDescription.FullName;
			}
		}

		protected FamilySimMapTag()
		{
		}

		public FamilySimMapTag(Sim target, Sim owner)
			: base(target, owner)
		{
			mType = MapTagType.Sim;
		}
	}
}
