/*
 * Map tag for a venue lot. Besides the usual name, address and occupant queries, it works out
 * filter flags, opening hours and a hotspot glow. FilterType stacks several independent flags, and
 * Hours reads ShowHotSpotGlow to choose between plain bar hours and a hotspot tooltip. IsActive
 * gives way to the owner's work tag when both point at the same lot.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;

namespace Sims3.Gameplay.MapTags
{
	public class VenueMapTag : MapTag
	{
		public override bool IsActive
		{
			get
			{
				// Hides this tag while the owner's active work tag has the same lot id. With no
				// tag manager or no work tag, the base state stands.
				if (Owner.MapTagManager != null)
				{
					MapTag workMapTag = Owner.MapTagManager.WorkMapTag;
					if (workMapTag != null && workMapTag.IsActive && workMapTag.LotId == LotId)
					{
						return false;
					}
				}
				return base.IsActive;
			}
		}

		public override MapTagFilterType FilterType
		{
			get
			{
				MapTagFilterType mapTagFilterType = base.FilterType;
				// Each check ORs in its own flag, so a lot can be Family, Any, PurchaseableVenue,
				// CareerLocation and NightlifeVenue at once. Any is added here only in map view
				// mode, and PurchaseableVenue only in the owner's home world.
				if (ContainsNonActiveHouseholdSims)
				{
					mapTagFilterType |= MapTagFilterType.Family;
				}
				if (ShouldShowActiveSimPlumbob && SimIFace.CameraController.IsMapViewModeEnabled())
				{
					mapTagFilterType |= MapTagFilterType.Any;
				}
				if (GameUtils.GetCurrentWorld() == Owner.SimDescription.HomeWorld && RealEstateData.IsPurchaseableVenue(Target as Lot))
				{
					mapTagFilterType |= MapTagFilterType.PurchaseableVenue;
				}
				Lot lot = Target as Lot;
				if (Occupation.IsLotAnActiveCareerLocation(lot))
				{
					mapTagFilterType |= MapTagFilterType.CareerLocation;
				}
				if (Bartending.IsVenueNightlifeVenue(lot.GetMetaAutonomyType))
				{
					mapTagFilterType |= MapTagFilterType.NightlifeVenue;
				}
				return mapTagFilterType;
			}
		}

		public override string Hours
		{
			get
			{
				Lot lot = Target as Lot;
				if (lot != null)
				{
					// Bar venues use the bartending hours, wrapped in the hotspot tooltip text
					// while ShowHotSpotGlow holds. Other lots give their own hours, and non-Lot
					// targets give the base value.
					if (Bartending.IsBarVenue(lot))
					{
						if (ShowHotSpotGlow)
						{
							return Localization.LocalizeString("Gameplay/Skills/Bartending:HotspotTooltip", Bartending.GetHoursOfOperation(lot));
						}
						return Bartending.GetHoursOfOperation(lot);
					}
					return lot.GetHoursOfOperation();
				}
				return base.Hours;
			}
		}

		public override string LotName
		{
			get
			{
				Lot lot = Target as Lot;
				if (lot != null)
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
							// Needs a household member besides the selected Sim, so the selected
							// Sim alone gives false.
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
				Occupation.IsLotAPerformanceCareerLocation(lot);
				if (lot != null && selectedActor != null && selectedActor.Household != null)
				{
					List<Sim> sims = lot.GetSims();
					using (List<Sim>.Enumerator enumerator = sims.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							// Includes the selected Sim when present; household animals from
							// GetAnimals follow the Sims.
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

		public override bool ShowHotSpotGlow
		{
			get
			{
				Lot lot = Target as Lot;
				if (lot == null)
				{
					return false;
				}
				// Each test below can veto the glow. The lot must be a hotspot, have bartending
				// hours, be inside them at the current hour of the day, and have a hotspot
				// notification other than None recorded for it.
				if (lot.GetHotSpotStatus() != HotSpotStatus.HotSpot)
				{
					return false;
				}
				// Both start at 0 and are filled by TryGetHoursOfOperation; a failed lookup
				// returns false before they are used.
				float startingTime = 0f;
				float endingTime = 0f;
				if (!Bartending.TryGetHoursOfOperation(lot, ref startingTime, ref endingTime))
				{
					return false;
				}
				if (!SimClock.IsTimeBetweenTimes(SimClock.HoursPassedOfDay, startingTime, endingTime))
				{
					return false;
				}
				if (MetaAutonomyManager.sHotSpots != null && MetaAutonomyManager.sHotSpots.TryGetValue(lot, out var value) && value != HotSpotNotification.None)
				{
					return true;
				}
				return false;
			}
		}

		protected VenueMapTag()
		{
		}

		public VenueMapTag(Lot targetLot, Sim owner)
			: base(targetLot, owner)
		{
			mType = MapTagType.Venue;
		}
	}
}
