/*
 * Decorates a rabbit hole building on the map. Its accessors read the target rabbit hole and the
 * currently selected Sim to decide visibility, filter flags, hover and hours text, the plumbob,
 * and which household members are inside. The tag reports itself inactive while the owner's active
 * work tag points at the same object.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.UI;
using Sims3.Gameplay;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Localization = Sims3.Gameplay.Utilities.Localization;

namespace Sims3.Gameplay.MapTags
{
    /// <summary>
    /// Specialized maptag for rabbit holes.
    /// </summary>
    public class RabbitHoleMapTag : MapTag
    {
        protected RabbitHoleMapTag() { }
        public RabbitHoleMapTag(GameObject obj, Sim owner)
            : base(obj, owner)
        {
            mType = MapTagType.Location;
        }

        /// <summary>
        /// Returns false when the owner's work tag is active and has the same ObjectGuid, leaving
        /// the work tag to represent the building; otherwise the base rule applies.
        /// </summary>
        public override bool IsActive
        {
            get
            {
                if (Owner.MapTagManager != null)
                {
                    MapTag wmt = Owner.MapTagManager.WorkMapTag;
                    if ((wmt != null) && (wmt.IsActive) && (wmt.ObjectGuid == this.ObjectGuid))
                    {
                        return false;
                    }
                }
                
                return base.IsActive;
            }
        }

		/// <summary>
		/// Forces the tag visible in two cases, each only for a target in the world. The first is a
		/// hospital while the owner has the BabyIsComing buff. The second is a science lab while
		/// the owner carries a Sim or pet clone-me voucher and has no occult type.
		/// </summary>
		public override bool AlwaysShow
		{
			get
			{
				if ((Target is IHospital) && Target.InWorld)
				{
					if (Owner.BuffManager.HasElement(BuffNames.BabyIsComing))
					{
						return true;
					}
				}
				if ((Target is IScienceLab) && Target.InWorld)
				{
					if ((Owner.Inventory.Find<IVoucherCloneMe>() != null) || (Owner.Inventory.Find<IPetVoucherCloneMe>() != null))
					{
						if (!Owner.OccultManager.HasAnyOccultType())
						{
							return true;
						}
					}
				}
				return base.AlwaysShow;
			}
		}

        /// <summary>
        /// Starts from the rabbit hole's tuned filter and adds flags. PeopleDot is added when other
        /// household members are inside. FilterEverything is added when the selected Sim is inside
        /// while map view is on. FilterInvestments is added in the owner's home world when tuning
        /// allows investing. A target that is not a rabbit hole falls back to FilterHomes.
        /// </summary>
        public override MapTagFilterType FilterType
        {
            get
            {
                RabbitHole rh = Target as RabbitHole;
                if (rh != null)
                {
                    MapTagFilterType filterTypes = rh.RabbitHoleTuning.MapTagFilterType;
                    if (ContainsNonActiveHouseholdSims)
                    {
                        filterTypes |= MapTagFilterType.PeopleDot;
                    }

                    if (ShouldShowActiveSimPlumbob && CameraController.IsMapViewModeEnabled())
                    {
                        filterTypes |= MapTagFilterType.FilterEverything;
                    }

					if ((GameUtils.GetCurrentWorld() == Owner.SimDescription.HomeWorld) && rh.RabbitHoleTuning.kCanInvestHere)
					{
						filterTypes |= MapTagFilterType.FilterInvestments;
					}

                    return filterTypes;
                }

                return MapTagFilterType.FilterHomes;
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
                    return String.Empty;
                }
            }
        }

        public override string LotAddress
        {
            get
            {
                if (Target != null)
                {
                    Lot lot = Target.LotCurrent;
                    if (lot != null)
                    {                        
                        return lot.Address;
                    }
                }

                return String.Empty;
            }
        }

        public override string Hours
        {
            get
            {
                RabbitHole rh = Target as RabbitHole;
                if (rh != null)
                {
					string description = rh.RabbitHoleMapTagDescriptionText;
					// Shopping rabbit holes with a sale running get the localized sale notice
					// appended on a new line.
					if ((rh is ShoppingRabbitHole) && ((ShoppingRabbitHole)rh).SaleHappening)
					{
						description = description + "\n" + Localization.LocalizeString("Gameplay/MapTags/MapTag:SaleOngoing");
					}
					return description;
                }

                return base.Hours;
            }
        }

        public override bool ShouldShowActiveSimPlumbob
        {
            get
            {
                RabbitHole rh = Target as RabbitHole;
                Sim selectedSim = PlumbBob.SelectedActor;
                if ((rh != null) && (selectedSim != null))
                {
                    // Compares against the selected Sim, not the tag's owner.
                    return rh.ActorsUsingMe.Contains(selectedSim);
                }
                
                return false;
            }
        }

        /// <summary>
        /// True when at least one Sim other than the selected one, from the selected Sim's
        /// household, is using the rabbit hole; the loop stops at the first match.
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
        /// Unlike ContainsNonActiveHouseholdSims, this list includes the selected Sim when it is
        /// inside. The list is empty, never null, when the rabbit hole, selected Sim or household
        /// is missing.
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
