/*
 * Points the owner's workplace out on the map. The tag is built without a target. On each read,
 * Target resolves the workplace from the owner's occupation, preferring the rabbit hole proxy of
 * the career location and otherwise the active career's lot. IsActive is true whenever Target is
 * not null. Filter flags, lot name and address, hover text and the occupancy accessors all build
 * on Target, so they change when the owner's occupation changes.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.UI;

namespace Sims3.Gameplay.MapTags
{
    /// <summary>
    /// Specialized work MapTag that positions the tag
    /// at the sim's career location.
    /// </summary>
    public class WorkMapTag : MapTag
    {
		#region Localization
		/// <summary>
		/// Prefix for this class's string keys; LocalizeString joins it to a name with a colon.
		/// </summary>
		private const string sLocalizationKey = "Gameplay/MapTags/WorkMapTag";
		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}
		#endregion

		protected WorkMapTag() { }
        public WorkMapTag(Sim owner)
            : base(null, owner)
        {
            mType = MapTagType.Workplace;
        }

        public override MapTagFilterType FilterType
        {
            get
            {
                // Keeps the base flags, then adds the rabbit hole's tuned flags, plus
                // FilterEverything when the selected Sim is present and map view is on.
                MapTagFilterType filterTypes = base.FilterType;

                RabbitHole rh = Target as RabbitHole;
                if (rh != null)
                {
                    filterTypes |= rh.RabbitHoleTuning.MapTagFilterType;
                }

                if (ShouldShowActiveSimPlumbob && CameraController.IsMapViewModeEnabled())
                {
                    filterTypes |= MapTagFilterType.FilterEverything;
                }

                return filterTypes;
            }
        }

        public override bool IsActive
        {
            get
            {
                // Active whenever Target resolves to an object; no other state is checked.
                return (Target != null);
            }
        }
        
        public override string LotName
        {
            get
            {
                // An active career target is itself a Lot, so its name is used directly; a rabbit
                // hole target falls back to the base name.
                Lot lot = Target as Lot;
                if (lot != null)
                {
                    return lot.Name;
                }
                else
                {
                    return base.LotName;
                }
            }
        }

        public override string LotAddress
        {
            get
            {
                // The address comes from the target when it is a Lot, otherwise from the lot the
                // target stands on, otherwise from the base tag.
                Lot lot = Target as Lot;
                if (lot != null)
                {
                    return lot.Address;
                }

                if (Target != null)
                {
                    lot = Target.LotCurrent;
                    if (lot != null)
                    {
                        return lot.Address;
                    }
                }

                return base.LotAddress;
            }
        }

        public override GameObject Target
        {
            get
            {
                // The career location is checked first, so a Sim with both a career location and
                // an active career lot id gets the rabbit hole proxy. A lot id of zero means there
                // is no active career lot.
                if ((Owner.Occupation != null) && (Owner.Occupation.CareerLoc != null))
                {
                    return Owner.Occupation.CareerLoc.Owner.RabbitHoleProxy;
                }

                if ((Owner.Occupation != null) && (Owner.Occupation.ActiveCareerLotID != 0ul))
                {
                    return LotManager.GetLot(Owner.Occupation.ActiveCareerLotID);
                }

                return base.Target;
            }
        }

        public override ulong LotId
        {
            get
            {
                // Only active careers supply a lot id; other occupations use the base value.
                ActiveCareer.ActiveCareer ac = Owner.OccupationAsActiveCareer;
                if (ac != null)
                {
                    return ac.ActiveCareerLotID;
                }

                return base.LotId;
            }
        }

        public override string HoverText
        {
            get
            {
                if (Target != null)
                {
                    return Target.CatalogName;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

		public override string Hours
		{
			get
			{
				// Shown only for a Career with a current level. ShowRockStarUI selects the
				// RockStarText entry with just the owner's name; otherwise HoverText receives the
				// name, start time and the level's finish time.
				Career occupation = Owner.OccupationAsCareer;
				if (occupation != null && occupation.CurLevel != null)
				{
					if (occupation.ShowRockStarUI)
					{
						return LocalizeString("RockStarText", Owner.GetLocalizedName());
					}
					else
					{
						return LocalizeString("HoverText", Owner.GetLocalizedName(), occupation.StartTime, occupation.CurLevel.FinishTime());
					}
				}
				return base.Hours;
			}
		}

        public override bool ShouldShowActiveSimPlumbob
        {
            get
            {
                Sim selectedSim = PlumbBob.SelectedActor;
                if (selectedSim != null)
                {
                    // A rabbit hole counts the selected Sim among its users, and a lot checks
                    // whether the Sim is on it; any other target gives false.
                    RabbitHole rh = Target as RabbitHole;
                    if (rh != null)
                    {
                        return rh.ActorsUsingMe.Contains(selectedSim);
                    }
                    else
                    {
                        Lot lot = Target as Lot;
                        if (lot != null)
                        {
                            return lot.DoesActorExistOnLot(selectedSim);
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Household members other than the selected Sim are looked for only in a rabbit hole
        /// target, so an active career lot never reports any.
        /// </summary>
        public override bool ContainsNonActiveHouseholdSims
        {
            get
            {
                bool flag = false;

                RabbitHole rh = Target as RabbitHole;
                Sim selectedSim = PlumbBob.SelectedActor;
                if ((rh != null) && (selectedSim != null) && (selectedSim.Household != null))
                {
                    foreach (Sim s in rh.ActorsUsingMe)
                    {
                        if ((s != selectedSim) && (s.Household == selectedSim.Household))
                        {
                            flag = true;
                            break;
                        }
                    }
                }

                return flag;
            }
        }

        /// <summary>
        /// Collects only from a rabbit hole target; a lot target yields an empty list.
        /// </summary>
        public override List<ObjectGuid> SimsInside
        {
            get
            {
                List<ObjectGuid> simIDList = new List<ObjectGuid>();

                RabbitHole rh = Target as RabbitHole;
                Sim selectedSim = PlumbBob.SelectedActor;
                if ((rh != null) && (selectedSim != null) && (selectedSim.Household != null))
                {
                    foreach (Sim s in rh.ActorsUsingMe)
                    {
                        if (s.Household == selectedSim.Household)
                        {
                            simIDList.Add(s.ObjectId);
                        }
                    }
                }

                return simIDList;
            }
        }
    }
}
