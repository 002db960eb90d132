/*
 * Describes a vehicle on the map. Its label is the target's tooltip text, and its filter flags,
 * plumbob flag and passenger list come from scanning the vehicle's seats against the selected Sim.
 * FilterType checks ShouldShowActiveSimPlumbob before ContainsNonActiveHouseholdSims, so the
 * selected Sim being aboard outranks relatives being aboard. In all three scans, a child carried
 * by an occupant counts as aboard.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.MapTags
{
	public class CarMapTag : MapTag
	{
		public override string LotName
		{
			get
			{
				return Target.ToTooltipString();
			}
		}

		public override MapTagFilterType FilterType
		{
			get
			{
				MapTagFilterType mapTagFilterType = base.FilterType;
				// Outside map view mode the base flags come back untouched. Inside it, at most one
				// extra flag is added, chosen in the order below.
				if (SimIFace.CameraController.IsMapViewModeEnabled())
				{
					if (ShouldShowActiveSimPlumbob)
					{
						mapTagFilterType |= MapTagFilterType.Any;
					}
					else if (ContainsNonActiveHouseholdSims)
					{
						mapTagFilterType |= MapTagFilterType.Family;
					}
					else
					{
						// A truck with no one from the selected household aboard gets Any when the
						// selected Sim is a child, and SimsSocializing otherwise. Other vehicles
						// get nothing extra.
						IceCreamTruck iceCreamTruck = Target as IceCreamTruck;
						if (iceCreamTruck != null)
						{
							// With no selected character the truck falls through to the
							// socializing filter.
							if (PlumbBob.SelectedActor != null && PlumbBob.SelectedActor.SimDescription.Child)
							{
								mapTagFilterType |= MapTagFilterType.Any;
							}
							else
							{
								mapTagFilterType |= MapTagFilterType.SimsSocializing;
							}
						}
					}
				}
				return mapTagFilterType;
			}
		}

		public override bool ShouldShowActiveSimPlumbob
		{
			get
			{
				Vehicle vehicle = Target as Vehicle;
				Sim selectedActor = PlumbBob.SelectedActor;
				if (vehicle != null && selectedActor != null)
				{
					// A Sim counts as aboard if it sits in a seat or is the child carried by
					// whoever sits there.
					for (int i = 0; i < vehicle.Occupants.Length; i++)
					{
						if (vehicle.Occupants[i] == selectedActor)
						{
							return true;
						}
						if (vehicle.Occupants[i] != null && vehicle.Occupants[i].CarryingChildPosture != null && vehicle.Occupants[i].CarryingChildPosture.Child == selectedActor)
						{
							return true;
						}
					}
				}
				return false;
			}
		}

		public override bool ContainsNonActiveHouseholdSims
		{
			get
			{
				bool result = false;
				Vehicle vehicle = Target as Vehicle;
				Sim selectedActor = PlumbBob.SelectedActor;
				if (vehicle != null && selectedActor != null && selectedActor.Household != null)
				{
					for (int i = 0; i < vehicle.Occupants.Length; i++)
					{
						if (vehicle.Occupants[i] == null)
						{
							continue;
						}
						// Example: with seats [selected Sim carrying nobody, empty, sibling], the
						// first seat fails both tests, the empty seat is skipped, and the sibling
						// returns true.
						if (vehicle.Occupants[i] != selectedActor && vehicle.Occupants[i].Household == selectedActor.Household)
						{
							result = true;
							break;
						}
						if (vehicle.Occupants[i].CarryingChildPosture != null && vehicle.Occupants[i].CarryingChildPosture.Child != selectedActor && vehicle.Occupants[i].CarryingChildPosture.Child.Household == selectedActor.Household)
						{
							result = true;
							break;
						}
					}
				}
				return result;
			}
		}

		public override List<ObjectGuid> SimsInside
		{
			get
			{
				List<ObjectGuid> list = new List<ObjectGuid>();
				Vehicle vehicle = Target as Vehicle;
				Sim selectedActor = PlumbBob.SelectedActor;
				if (vehicle != null && selectedActor != null && selectedActor.Household != null)
				{
					for (int i = 0; i < vehicle.Occupants.Length; i++)
					{
						if (vehicle.Occupants[i] != null)
						{
							// The selected Sim is listed too when aboard. A carried child's id
							// comes right after its carrier's, so the list follows seat order.
							if (vehicle.Occupants[i].Household == selectedActor.Household)
							{
								list.Add(vehicle.Occupants[i].ObjectId);
							}
							if (vehicle.Occupants[i].CarryingChildPosture != null && vehicle.Occupants[i].CarryingChildPosture.Child.Household == selectedActor.Household)
							{
								list.Add(vehicle.Occupants[i].CarryingChildPosture.Child.ObjectId);
							}
						}
					}
				}
				return list;
			}
		}

		protected CarMapTag()
		{
		}

		public CarMapTag(Vehicle vehicle, Sim owner)
			: base(vehicle, owner)
		{
			mType = MapTagType.Car;
		}
	}
}
