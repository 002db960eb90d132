/*
 * Map tag for another household's lot. It repeats the home lot tag's name, address and occupant
 * queries and adds its own tag type and filter flags. The tag type depends on whether the lot is a
 * celebrity lot. FilterType turns ContainsNonActiveHouseholdSims and ShouldShowActiveSimPlumbob
 * into the Family and Any flags.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.MapTags
{
	public class NeighborLotMapTag : MapTag
	{
		public override MapTagType TagType
		{
			get
			{
				// Recomputed from the lot on each read instead of returning mType, so a lot that
				// becomes or stops being a celebrity lot changes type. Non-Lot targets get the NPC
				// lot type.
				if (Target is Lot)
				{
					Lot lot = (Lot)Target;
					if (lot.IsCelebrityLot)
					{
						return MapTagType.NeighbourHomeFriendLot;
					}
				}
				return MapTagType.NeighbourHomeNPCLot;
			}
		}

		public override MapTagFilterType FilterType
		{
			get
			{
				MapTagFilterType mapTagFilterType = base.FilterType;
				// Family is added whenever selected-household Sims other than the selected Sim are
				// here, in map view or not. Any needs both the selected Sim on the lot and map
				// view mode. Example: the selected Sim and a sibling on the lot in map view gives
				// base | Family | Any.
				if (ContainsNonActiveHouseholdSims)
				{
					mapTagFilterType |= MapTagFilterType.Family;
				}
				if (ShouldShowActiveSimPlumbob && SimIFace.CameraController.IsMapViewModeEnabled())
				{
					mapTagFilterType |= MapTagFilterType.Any;
				}
				return mapTagFilterType;
			}
		}

		public override List<ObjectGuid> SimsAtHomeOnLot
		{
			get
			{
				List<ObjectGuid> list = new List<ObjectGuid>();
				Lot lot = Target as Lot;
				if (lot != null)
				{
					List<Sim> sims = lot.GetSims();
					using (List<Sim>.Enumerator enumerator = sims.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							// Counts residents present on the lot, not visitors, and needs no
							// selected Sim.
							if (enumerator.Current.LotHome == lot)
							{
								list.Add(enumerator.Current.ObjectId);
							}
						}
					}
				}
				return list;
			}
		}

		public override string HouseholdName
		{
			get
			{
				Lot lot = Target as Lot;
				if (lot != null && lot.Household != null)
				{
					return lot.Household.Name;
				}
				return string.Empty;
			}
		}

		public override string LotName
		{
			get
			{
				Lot lot = Target as Lot;
				if (lot != null && lot.Name != null)
				{
					// A null name becomes an empty string.
					return lot.Name;
				}
				return string.Empty;
			}
		}

		public override string LotAddress
		{
			get
			{
				Lot lot = Target as Lot;
				if (lot != null)
				{
					return lot.Address;
				}
				return string.Empty;
			}
		}

		public override bool ShouldShowActiveSimPlumbob
		{
			get
			{
				Lot lot = Target as Lot;
				Sim selectedActor = PlumbBob.SelectedActor;
				return lot != null && selectedActor != null && lot.DoesActorExistOnLot(selectedActor);
			}
		}

		public override bool ContainsNonActiveHouseholdSims
		{
			get
			{
				bool result = false;
				Lot lot = Target as Lot;
				Sim selectedActor = PlumbBob.SelectedActor;
				if (lot != null && selectedActor != null && selectedActor.Household != null)
				{
					List<Sim> sims = lot.GetSims();
					using (List<Sim>.Enumerator enumerator = sims.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							// Stops at the first other member of the selected household, so the
							// selected Sim alone gives false.
							if (enumerator.Current != selectedActor && enumerator.Current.Household == selectedActor.Household)
							{
								result = true;
								break;
							}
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
				Lot lot = Target as Lot;
				Sim selectedActor = PlumbBob.SelectedActor;
				if (lot != null && selectedActor != null && selectedActor.Household != null)
				{
					List<Sim> sims = lot.GetSims();
					using (List<Sim>.Enumerator enumerator = sims.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							// Includes the selected Sim when present, followed by household
							// animals from GetAnimals.
							if (enumerator.Current.Household == selectedActor.Household)
							{
								list.Add(enumerator.Current.ObjectId);
							}
						}
					}
					List<Sim> animals = lot.GetAnimals();
					using (List<Sim>.Enumerator enumerator = animals.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							if (enumerator.Current.Household == selectedActor.Household)
							{
								list.Add(enumerator.Current.ObjectId);
							}
						}
					}
				}
				return list;
			}
		}

		protected NeighborLotMapTag()
		{
		}

		public NeighborLotMapTag(Lot targetLot, Sim owner)
			: base(targetLot, owner)
		{
			// Applies the same celebrity rule as TagType, but only once, to mType at construction.
			if (targetLot.IsCelebrityLot)
			{
				mType = MapTagType.NeighbourHomeFriendLot;
			}
			else
			{
				mType = MapTagType.NeighbourHomeNPCLot;
			}
		}
	}
}
