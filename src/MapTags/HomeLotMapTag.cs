/*
 * Map tag for the home lot. It reads names, address and occupant lists from the target Lot, and
 * returns empty strings or empty lists when the target is not a Lot. The occupant queries compare
 * Sims on the lot with the selected Sim's household. SimsAtHomeOnLot needs no selected Sim and
 * looks only at who lives there.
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
	public class HomeLotMapTag : MapTag
	{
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
							// Keeps Sims present on the lot whose home is this lot, whatever their
							// household; visitors are left out.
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
				// A null lot name becomes an empty string rather than null.
				if (lot != null && lot.Name != null)
				{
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
				// True when the selected Sim is on this lot; false when there is no selected Sim.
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
							// Looks for a second member of the selected household, so the selected
							// Sim alone on the lot gives false.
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
							// Unlike ContainsNonActiveHouseholdSims, this list includes the
							// selected Sim, and household pets from GetAnimals are appended after
							// the Sims.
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

		protected HomeLotMapTag()
		{
		}

		public HomeLotMapTag(Lot targetLot, Sim owner)
			: base(targetLot, owner)
		{
			// The type is fixed here; no getter in this class overrides it.
			mType = MapTagType.Home;
		}
	}
}
