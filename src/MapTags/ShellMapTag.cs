/*
 * Decorates a shell object's lot on the map. Its accessors read the shell, the lot it stands on
 * and the selected Sim to build filter flags, the lot name, address and opening hours, a hotspot
 * glow for bar venues, and the list of the selected household's Sims inside. Hours and
 * ShowHotSpotGlow share the same bar-venue test, and the hours text becomes a hotspot tooltip when
 * the glow is on.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Skills;
using Sims3.UI;
using Sims3.Gameplay;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.MapTags
{
    /// <summary>
    /// Specialized maptag for shell objects
    /// </summary>
    public class ShellMapTag : MapTag
    {
        protected ShellMapTag() { }
        public ShellMapTag(GameObject obj, Sim owner)
            : base(obj, owner)			
		{
            mType = MapTagType.Visited;
        }

        /// <summary>
        /// Starts from FilterRelationships and adds PeopleDot, FilterEverything, FilterNightlife
        /// and FilterInvestments as the shell's occupants and lot allow. A target that is not a
        /// shell yields FilterRelationships alone.
        /// </summary>
        public override MapTagFilterType FilterType
        {
            get
            {
                Shell shell = Target as Shell;
                if (shell != null)
                {
                    MapTagFilterType filterTypes = MapTagFilterType.FilterRelationships;
                    if (ContainsNonActiveHouseholdSims)
                    {
                        filterTypes |= MapTagFilterType.PeopleDot;
                    }

                    if (ShouldShowActiveSimPlumbob && CameraController.IsMapViewModeEnabled())
                    {
                        filterTypes |= MapTagFilterType.FilterEverything;
                    }

                    // The nightlife flag follows the lot's meta autonomy type, while the
                    // investments flag follows whether the venue can be purchased.
                    if (Bartending.IsVenueNightlifeVenue(shell.LotCurrent.GetMetaAutonomyType))
                    {
                        filterTypes |= MapTagFilterType.FilterNightlife;
                    }

					if (shell.LotCurrent.IsPurchaseableVenue)
					{
						filterTypes |= MapTagFilterType.FilterInvestments;
					}

                    return filterTypes;
                }

                return MapTagFilterType.FilterRelationships;
            }
        }

        public override string LotName
        {
            get
            {
                if (Target != null)
                {
                    Lot lot = Target.LotCurrent;
                    if (lot != null)
                    {
                        return lot.Name;
                    }
                }

                return String.Empty;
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
                Shell shell = Target as Shell;
                if (shell != null)
                {
                    Lot lot = shell.LotCurrent;
                    if (lot != null)
                    {
                        // Bar venues use the Bartending hours, which are wrapped in the localized
                        // hotspot tooltip when the glow is showing. Other lots report their own
                        // hours of operation.
                        if (Bartending.IsBarVenue(lot))
                        {
                            if (ShowHotSpotGlow)
                            {
                                return Localization.LocalizeString("Gameplay/Skills/Bartending:HotspotTooltip", Bartending.GetHoursOfOperation(lot));
                            }
                            else
                            {
                                return Bartending.GetHoursOfOperation(lot);
                            }
                        }
                        else
                        {
                            return lot.GetHoursOfOperation();
                        }
                    }
                }
                // Reached when the target is not a shell or has no lot.
                return base.Hours;
            }
        }

        public override bool ShouldShowActiveSimPlumbob
        {
            get
            {
                Shell shell = Target as Shell;
                Sim selectedSim = PlumbBob.SelectedActor;
                if ((shell != null) && (selectedSim != null))
                {
                    // True only when the selected Sim is among the shell's current users.
                    return shell.ActorsUsingMe.Contains(selectedSim);
                }
                
                return false;
            }
        }

        /// <summary>
        /// Looks for any Sim besides the selected one, from the selected Sim's household, among the
        /// shell's users; stops at the first match.
        /// </summary>
        public override bool ContainsNonActiveHouseholdSims
        {
            get
            {
                bool flag = false;

                Shell shell = Target as Shell;
                Sim selectedSim = PlumbBob.SelectedActor;
                if ((shell != null) && (selectedSim != null) && (selectedSim.Household != null))
                {
                    foreach (Sim s in shell.ActorsUsingMe)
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
        /// Lists the object ids of every shell user in the selected Sim's household, the selected
        /// Sim included. Returns an empty list when the shell, selected Sim or household is
        /// missing.
        /// </summary>
        public override List<ObjectGuid> SimsInside
        {
            get
            {
                List<ObjectGuid> simIDList = new List<ObjectGuid>();

                Shell shell = Target as Shell;
                Sim selectedSim = PlumbBob.SelectedActor;
                if ((shell != null) && (selectedSim != null) && (selectedSim.Household != null))
                {
                    foreach (Sim s in shell.ActorsUsingMe)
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

        public override ulong LotId
        {
            get
            {
                // Taken from the target's current lot rather than from the shell itself.
                return Target.LotCurrent.LotId;
            }
        }

        /// <summary>
        /// Glows only when every check passes, in this order: the lot is a bar venue; its status is
        /// HotSpot; Bartending can supply its opening hours; the current hour of the day falls
        /// between them; and MetaAutonomyManager.sHotSpots holds an entry for the lot other than
        /// None.
        /// </summary>
        public override bool ShowHotSpotGlow
        {
            get
            {
                Shell shell = Target as Shell;
                if (shell != null)
                {
                    Lot venue = shell.LotCurrent;
                    if (venue != null)
                    {
                        if (!Bartending.IsBarVenue(venue))
                        {
                            return false;
                        }
                        if (venue.GetHotSpotStatus() != HotSpotStatus.HotSpot)
                        {
                            return false;
                        }
                        // Both bounds start at zero and are filled in by TryGetHoursOfOperation; a
                        // failed lookup ends the check.
                        float timeBegin = 0f;
                        float timeEnd = 0f;
                        if (!Bartending.TryGetHoursOfOperation(venue, ref timeBegin, ref timeEnd))
                        {
                            return false;
                        }
                        // Outside opening hours the glow stays off, even for a lot registered as a
                        // hotspot.
                        if (SimClock.IsTimeBetweenTimes(SimClock.HoursPassedOfDay, timeBegin, timeEnd))
                        {
                            HotSpotNotification type;
                            // A null table, or a lot missing from sHotSpots, means no glow.
                            if ((MetaAutonomyManager.sHotSpots != null) && MetaAutonomyManager.sHotSpots.TryGetValue(venue, out type))
                            {
                                return type != HotSpotNotification.None;
                            }
                        }
                    }
                }
                return false;
            }
        }
    }
}
